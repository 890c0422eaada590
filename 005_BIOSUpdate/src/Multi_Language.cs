/*
 * Picks a language file from the system default locale and translates strings from it. IniInitial
 * must run once first, because it sets the static m_LanguageFile that the static Translate reads.
 * It maps the locale through the Languages section of AsMultiLang.ini to a folder and a file of
 * the same name, falling back to English. Translate looks keys up in the Translations section and
 * returns the key itself when no entry is found.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;

namespace BIOSUpdate
{
    class Multi_Language
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern uint GetPrivateProfileString(
           string lpAppName,
           string lpKeyName,
           string lpDefault,
           System.Text.StringBuilder lpReturnedString,
           uint nSize,
           string lpFileName);
        [DllImport("kernel32.dll")]
        public static extern int GetSystemDefaultLCID();

        public void IniInitial(string szGadgetFolder)
        {
            string szExecPath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            string szLangFolder = szExecPath + "\\" + szGadgetFolder + "\\LangFiles";
            string szDefaulttargetPath = szLangFolder + "\\" + "AsMultiLang.ini";

            m_DefaultlanguageFile = szLangFolder + "\\English\\English.ini";
            try
            {
                g_iLCID = GetSystemDefaultLCID();
                // The LCID is written in lower-case hex and padded to four digits. The full code
                // is tried as a key first, then digits three and four: locale 0x040C becomes 40c,
                // then 040c, with 0c as the primary-language key.
                g_szLCID = Convert.ToString(g_iLCID, 16);

                if (g_szLCID.Length < 4)
                    g_szLCID = "0" + g_szLCID;

                string szPrimaryLanguage = g_szLCID.Substring(2, 2);

                StringBuilder strReturnString = new StringBuilder(255);
                uint iReturnLength = GetPrivateProfileString(_MainSection_, g_szLCID, "", strReturnString, 255, szDefaulttargetPath);              //find the full LCID
                if (iReturnLength != 0)
                {
                    // A value such as French yields LangFiles\French\French.ini, since the folder
                    // and the file carry the same name.
                    m_LanguageFile = szLangFolder + "\\" + strReturnString + "\\" + strReturnString + ".ini";
                    g_szCountryName = strReturnString.ToString();
                }
                else
                {
                    iReturnLength = GetPrivateProfileString(_MainSection_, szPrimaryLanguage, "", strReturnString, 255, szDefaulttargetPath);      //find the primary language
                    if (iReturnLength != 0)
                    {
                        m_LanguageFile = szLangFolder + "\\" + strReturnString + "\\" + strReturnString + ".ini";
                        g_szCountryName = strReturnString.ToString();
                    }
                    else
                    {
                        m_LanguageFile = m_DefaultlanguageFile;
                        g_szCountryName = _DefaultLanguage_;
                    }                                                  
                }
                // m_LanguageFile stays set whether or not the chosen file exists; with no file,
                // Translate returns its keys unchanged.
                if (!File.Exists(m_LanguageFile))
                {
                    return;
                }
            }
            catch (Exception)
            {
            }
        }

        public static string Translate(string szString)
        {
            StringBuilder strRuturnString = new StringBuilder(255);

            // The key doubles as the default, so an untranslated string comes back unchanged.
            // Results are cut to 254 characters by the 255-character buffer.
            uint iReturnLength = GetPrivateProfileString(_Translations_, szString, szString, strRuturnString, 255, m_LanguageFile);

            return strRuturnString.ToString();
        }

        public string GetCountryName()
        {
            return g_szCountryName;
        }

        private string m_DefaultlanguageFile;
        private const string _MainSection_ = "Languages";
        private const string _Translations_ = "Translations";
        private static string m_LanguageFile;
        private const string _DefaultLanguage_ = "English";

        public static int g_iLCID;
        public static string g_szLCID;
        public static string g_szCountryName;
    }
}
