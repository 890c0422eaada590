using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace Ai_ChargerII.Controls
{
    /// <summary>
    /// Resolves the UI language once per process from the system LCID and reads translated strings
    /// from per-language ini files; all state is static, so IniInitial must run before Translate.
    /// </summary>
    class Multi_Language
    {
        #region "Main Definition"

        // Configuration file of application and Settings group
        // Declare Key as Country Name OR LCID as default language
        private const string _MainSection_ = "Languages";      // Set as a const value, don't change it !!

        // Declare Settings of Translation group
        private const string _Translations_ = "Translations";  // Set as a const value, don't change it !!

        // Declare default language
        private const string _DefaultLanguage_ = "English";
        #endregion


        #region "Main Global Variables"
        // Define Language File
        static string m_LanguageFile;

        // Define Default Language File
        static string m_DefaultlanguageFile;

        // Storage LCID
        public static string g_szLCID;

        // Storage Country
        public static string g_szCountryName;
        #endregion

        #region Win32 API Methods
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Winapi)]
        private static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, System.Text.StringBuilder lpReturnedString, uint nSize, string lpFileName);
        [DllImport("kernel32.dll", EntryPoint = "GetSystemDefaultLCID")]
        public static extern int GetSystemDefaultLCID();
        #endregion

        #region Over riden Methods
        /// <summary>
        /// Get the Language file according to LCID format.
        /// Using the file to translate according to Format.
        /// </summary>
        /// <returns>bool value, true, need to translate, false, not need to translate</returns>
        public static bool IniInitial()
        {
            // Application Path and Multi-Language File Path
            string szApplicationPath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            string szConfigFile = szApplicationPath + "\\Ai Charger II\\LangFiles";
            string szMultiLangConfigFile = szConfigFile + "\\AsMultiLang.ini";
            m_DefaultlanguageFile = szConfigFile + "\\English\\English.ini";
            try
            {
                // Get OS default LCID
                int lcid = GetSystemDefaultLCID();
                // Hex without padding, e.g. LCID 1033 gives "409", which the next step pads to
                // "0409".
                g_szLCID = Convert.ToString(lcid, 16);
                if (g_szLCID.Length < 4)
                {
                    // Pads to four hex digits so Substring(2, 2) below cannot throw; "409" becomes
                    // "0409".
                    g_szLCID = "0" + g_szLCID;
                }

                // Get substring for language code
                String szLanguage = g_szLCID.Substring(2, 2);

                // Defined StringBuilder for get ini content
                StringBuilder retVal = new StringBuilder(255);

                // Try Get Language File by LCID
                if (GetPrivateProfileString(_MainSection_, g_szLCID, "", retVal, 255, szMultiLangConfigFile) != 0)
                {
                    // The value read from the ini names both the folder and the file, e.g.
                    // "German" maps to LangFiles\German\German.ini.
                    m_LanguageFile = szConfigFile + "\\" + retVal + "\\" + retVal + ".ini";
                    g_szCountryName = retVal.ToString();
                }
                // Try Get Language File by Language, because ignore 1*LCID that Get from Key of Setting
                else if (GetPrivateProfileString(_MainSection_, szLanguage, "", retVal, 255, szMultiLangConfigFile) != 0)
                {
                    // Fallback key is the last two hex digits of the LCID, e.g. "09" from "0409".
                    m_LanguageFile = szConfigFile + "\\" + retVal + "\\" + retVal + ".ini";
                    g_szCountryName = retVal.ToString();
                }
                else
                {
                    // With no match in AsMultiLang.ini the English file is used, but it is still
                    // checked for existence below.
                    m_LanguageFile = m_DefaultlanguageFile;
                    g_szCountryName = _DefaultLanguage_;
                }

                // m_LanguageFile stays set even when false is returned, so Translate then gets the
                // key itself back as the default.
                if (!System.IO.File.Exists(m_LanguageFile))
                    return false;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns szString unchanged when the key is missing, because the key doubles as the
        /// default; results longer than 511 characters are cut off.
        /// </summary>
        public static string Translate(string szString)
        {
            StringBuilder retVal = new StringBuilder(512);
            GetPrivateProfileString(_Translations_, szString, szString, retVal, 512, m_LanguageFile);
            return retVal.ToString();
        }
        #endregion
    }
}
