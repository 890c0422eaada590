using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;

namespace RalriVo
{
    /// <summary>
    /// Resolves which language INI file to read from the system default LCID, then looks up UI
    /// strings in it.
    /// </summary>
    class Multi_Language
    {
        // **INI FILE CONSTANTS** //
        private const String _MainSection_ = @"Languages";
        private const String _Translations_ = @"Translations";
        private const String _DefaultLanguage_ = @"English";
        // Don't change any of the below //
        private static String m_LanguageFile;
        private static bool bHasLanguageFile = false;
        private String m_DefaultlanguageFile;
        public static int g_iLCID;
        public static String g_szLCID;
        public static String g_szCountryName;

        //INI functions//
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern uint GetPrivateProfileString(
        string lpAppName,
        string lpKeyName,
        string lpDefault,
        System.Text.StringBuilder lpReturnedString,
        uint nSize,
        string lpFileName);
        [DllImport("kernel32.dll", EntryPoint = "GetSystemDefaultLCID")]
        public static extern int GetSystemDefaultLCID();

        /// <summary>
        /// szGadgetFolder is not used; all paths are built from the folder of the entry assembly.
        /// </summary>
        public void IniInitial(string szGadgetFolder)
        {
            string sPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string sPath_LangFile = sPath + "\\LangFiles";
            string sLang_Config = sPath_LangFile + "\\AsMultiLang.ini";
            m_DefaultlanguageFile = sPath_LangFile+"\\English\\English.ini";
            try
            {
                g_iLCID=GetSystemDefaultLCID();
                // LCID in hex without leading zeros, e.g. 1033 becomes "409" and is padded to
                // "0409" below.
                g_szLCID = Convert.ToString(g_iLCID, 16);
                if (g_szLCID.Length < 4) g_szLCID = "0" + g_szLCID;
               
                // The last two hex digits are the primary language, e.g. "0409" gives "09", used
                // as a fallback key when the full LCID has no entry.
                string sPrimaryLang = g_szLCID.Substring(2, 2); // E.g. 09, 0c, etc.
                System.Text.StringBuilder result = new System.Text.StringBuilder(255);

                //Does the full OS language match one of our translation files? If so set it as our language.
                if (GetPrivateProfileString(_MainSection_, g_szLCID, "", result, 255, sLang_Config) != 0)
                {
                    m_LanguageFile = sPath_LangFile+"\\" + result + "\\" + result + ".ini";
                    g_szCountryName = result.ToString();
                }

                else if (GetPrivateProfileString(_MainSection_, sPrimaryLang, "", result, 255, sLang_Config) != 0)
                {
                    m_LanguageFile = sPath_LangFile+"\\" + result + "\\" + result + ".ini";
                    g_szCountryName = result.ToString();
                }

                //The OS language doesn't match the specified translations so revert to the DetaultLanguage
                else
                {
                    m_LanguageFile = m_DefaultlanguageFile;
                    g_szCountryName = _DefaultLanguage_;
                }
               
                // A missing language file falls back to the default English file.
                if (!File.Exists(m_LanguageFile))
                {
                    m_LanguageFile = m_DefaultlanguageFile;
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// This function goes through the ini file and searches for a matching string identifier coresponding to a translation
        /// </summary>
        /// <param name="szString">The string identifier</param>
        /// <returns>returns translated string ready for use</returns>
        
        public static String Translate(String szString)
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder(255);
            // The identifier is also the default, so an absent key or file returns the identifier
            // unchanged. Results are cut at 254 characters.
            GetPrivateProfileString(_Translations_, szString, szString, result, 255, m_LanguageFile);
            return result.ToString();
        }
    }
}
