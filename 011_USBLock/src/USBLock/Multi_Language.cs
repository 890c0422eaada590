/*
 * Loads user-interface strings from INI files chosen by the system locale. IniInitial must run
 * first. It reads the system default LCID and looks up a language name for it in a master INI
 * beneath the folder that SHGetFolderPath returns. It then stores the path of that language's own
 * INI. Translate looks up each string in that file's Translations section and falls back to the
 * input text.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Reflection;

namespace USBLock
{
    class Multi_Language
    {
        private const string _MainSection_ = "Languages";
        private const string _Translations_ = "Translations";
        private const string _DefaultLanguage_ = "English";
        /// <summary>
        /// Path of the chosen language INI. It stays null until IniInitial finds a matching entry,
        /// and Translate reads from it.
        /// </summary>
        private static string m_LanguageFile;
        public static string g_szLCID;
        public static string g_szCountryName;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern uint GetPrivateProfileString(
           string lpAppName,
           string lpKeyName,
           string lpDefault,
           StringBuilder lpReturnedString,
           uint nSize,
           string lpFileName);

        [DllImport("shell32.dll")]
        private static extern int SHGetFolderPath([In] IntPtr hwndOwner, [In] int nFolder, [In] IntPtr hToken, [In] uint dwFlags, [Out] StringBuilder pszPath);

        [DllImport("kernel32.dll")]
        public static extern int GetSystemDefaultLCID();

        public static bool IniInitial()
        {
            StringBuilder path = new StringBuilder(260);
            SHGetFolderPath(IntPtr.Zero, 0x002a, IntPtr.Zero, 0, path);
            string exePath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string LanguageFolder = path + "\\BRIVERIA\\BRIVERIA Manager\\USB lock\\LangFiles";
            string LanguageIni = LanguageFolder + "\\AsMultiLang.ini";

            try
            {
                int Lcid = GetSystemDefaultLCID();
                // Hex form of the LCID; for example 1033 gives "409", which the next step pads to
                // "0409".
                g_szLCID = Convert.ToString(Lcid, 16);

                if (g_szLCID.Length < 4) g_szLCID = "0" + g_szLCID;

                // The last two hex digits, "09" for "0409", serve as a broader key when the full
                // code has no entry.
                string szShortCountryName = g_szLCID.Substring(2, 2);

                StringBuilder sbRetrunCountryName = new StringBuilder(255);
                // 1. get long name
                if (GetPrivateProfileString(_MainSection_, g_szLCID, "", sbRetrunCountryName, 255, LanguageIni) != 0)
                {
                    // The language name serves as both folder and file name, giving
                    // LangFiles\Name\Name.ini.
                    m_LanguageFile = LanguageFolder + "\\" + sbRetrunCountryName + "\\" + sbRetrunCountryName + ".ini";
                    g_szCountryName = sbRetrunCountryName.ToString();
                }
                else if (GetPrivateProfileString(_MainSection_, szShortCountryName, "", sbRetrunCountryName, 255, LanguageIni) != 0) // 2. get short name
                {
                    m_LanguageFile = LanguageFolder + "\\" + sbRetrunCountryName + "\\" + sbRetrunCountryName + ".ini";
                    g_szCountryName = sbRetrunCountryName.ToString();
                }                

                // Also covers the case where neither key matched, since File.Exists returns false
                // for a null path.
                if (!File.Exists(m_LanguageFile))
                {
                    return false;
                }
            }
            catch
            {
                // Exceptions, such as Substring on a code shorter than four digits, become a false
                // result instead of propagating.
                return false;
            }

            return true;
        }

        //=========================================================================
        // Function   : Translate
        // Parameter  : (In) szString
        //=========================================================================
        public static string Translate(string szString)
        {
            StringBuilder sbRetrun = new StringBuilder(512);

            // The key doubles as the default, so a missing entry returns the input text unchanged.
            // The 512-character buffer cuts values off at 511 characters.
            GetPrivateProfileString(_Translations_, szString, szString, sbRetrun, 512, m_LanguageFile);

            return sbRetrun.ToString();
        }
    }
}
