using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace SupportUI                   
{
    /// <summary>
    /// Resolves the language file from the system default LCID and translates keys from it; all
    /// state is static, so every caller shares the language picked by the last IniInitial call.
    /// </summary>
    class Multi_Language
    {
        // ini heading group (square bracket contained)
        private const string _MainSection_ = "Languages";

        // storing 'translation' keywords
        private const string _Translations_ = "Translations";

        // language file used when English
        private const string _DefaultLanguage_ = "English";

        // store the name of the current laguage file
        private static string m_LanguageFile = null;
        public static string g_szLCID = null;
        public static string g_szCountryName = null;

        // call 'GetPrivateProfileString' API in kernel32.dll
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);

        [DllImport("shell32.dll")]
        private static extern Int32 SHGetFolderPath(IntPtr hwndOwner, Int32 nFolder, IntPtr hToken, UInt32 dwFlags, [Out] StringBuilder pszPath);

        /// <summary>
        ///    To use when unit is initialized so that the language file is set
        ///    The language file is looked up in AsMultiLang.ini based on LCID
        /// </summary>
        public static bool IniInitial()
        {
            StringBuilder szCULTURE_File = new StringBuilder(260);
            // Folder id 42 is passed to SHGetFolderPath with a 260-char buffer; if the call fails
            // the buffer stays empty and the paths below become relative.
            SHGetFolderPath(System.IntPtr.Zero, 42, System.IntPtr.Zero, 0, szCULTURE_File);
            string CurrentPath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string szOSD_Directory = szCULTURE_File + "\\BRIVERIA\\BRIVERIA Manager\\Support\\LangFiles";
            string szMultiLanguageIni = szOSD_Directory + "\\AsMultiLang.ini";

            //Get Default System Language LCID.
            try
            {
                int lcid = GetSystemDefaultLCID();
                // The LCID is kept as lowercase hex without prefix, e.g. 1033 becomes "409",
                // padded below to "0409" so it matches four-digit keys in the ini.
                g_szLCID = Convert.ToString(lcid, 16);
                if (g_szLCID.Length < 4)
                    g_szLCID = "0" + g_szLCID;

                // Takes the last two hex digits as the fallback key, e.g. "0409" gives "09"; this
                // assumes at least four characters, which the padding above only ensures for LCIDs
                // of three or more hex digits.
                string szLCID = g_szLCID.Substring(2, 2);

                StringBuilder szLanguageIni = new StringBuilder(255);

                //First Search File base on LCID.
                if (GetPrivateProfileString(_MainSection_, g_szLCID, "", szLanguageIni, 255, szMultiLanguageIni) != 0)
                {
                    // The language name names both a subfolder and its file, e.g. "English" gives
                    // LangFiles\English\English.ini.
                    m_LanguageFile = szOSD_Directory + "\\" + szLanguageIni + "\\" + szLanguageIni + ".ini";
                    g_szCountryName = szLanguageIni.ToString();
                }
                else
                {
                    //Second Search File base on Language.
                    if (GetPrivateProfileString(_MainSection_, szLCID, "", szLanguageIni, 255, szMultiLanguageIni) != 0)
                    {
                        m_LanguageFile = szOSD_Directory + "\\" + szLanguageIni + "\\" + szLanguageIni + ".ini";
                        g_szCountryName = szLanguageIni.ToString();
                    }
                }
                //Check File exit.
                if (!File.Exists(m_LanguageFile))
                {
                    return false;
                }


            }
            catch (Exception)
            {
                // Any failure leaves m_LanguageFile as it was; Translate still works and falls
                // back to the key text.
                return false;
            }

            return true;
        }
        /// <summary>
        ///    Calls the GetPrivateProfileString kernel API to find the 
        ///    translation requested in the language file selected
        /// </summary>
        /// <param name="szString">
        ///    Requested string keyword being searched in the current language file
        /// </param>
        public static string Translate(string szString)
        {
            // instantiate the object that will store the text returned from kernel
            StringBuilder szTranslate = new StringBuilder(255);


            // The key itself is the default, so an unset file or missing entry shows the English
            // key; values longer than 254 chars are cut off.
            GetPrivateProfileString(_Translations_, szString, szString, szTranslate, 255, m_LanguageFile);

            return szTranslate.ToString();
        }

        // call 'GetSystemDefaultLCID' API in kernel32.dll
        [DllImport("kernel32.dll")]
        public static extern int GetSystemDefaultLCID();
    }

}
