/*
 * Picks a translation file from the system default locale and looks up UI strings in it.
 * IniInitial must run first because it sets the static m_LanguageFile that Translate reads, and
 * one call serves every later Translate call. Language files sit at <exe folder>\<gadget
 * folder>\LangFiles\<name>\<name>.ini, with the name read from the Languages section of
 * AsMultiLang.ini.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;

namespace LCD
{
    class Multi_Language
    {
        private const string _MainSection_ = "Languages";
        private const string _Translations_ = "Translations";
        private const string _DefaultLanguage_ = "English";

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 GetPrivateProfileString(
        string lpAppName,
        string lpKeyName,
        string lpDefault,
        System.Text.StringBuilder lpReturnedString,
        UInt32 nSize,
        string lpFileName);

        [DllImport("kernel32.dll")]
        public static extern int GetSystemDefaultLCID();

        private static string m_LanguageFile;
        private string m_DefaultlanguageFile;

        public int g_iLCID;
        public string g_szLCID;
        public string g_szCountryName;  //語系名稱

        public void IniInitial(string szGadgetFolder)
        {
            string m_MainFolder = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            string m_LanguageFolder = m_MainFolder + "\\" + szGadgetFolder + "\\LangFiles";
            string m_MultiLanguagefile = m_LanguageFolder + "\\AsMultiLang.ini";
            m_DefaultlanguageFile = m_LanguageFolder + "\\English\\English.ini";
            try
            {
                g_iLCID = GetSystemDefaultLCID();
                // The LCID is turned into hex and padded to four digits: 0x409 gives "409", then
                // "0409", and the fallback key is its last two digits, "09". If anything throws,
                // the empty catch leaves the language file and country name as they were.
                g_szLCID = Convert.ToString(g_iLCID, 16);
                if (g_szLCID.Length < 4)
                    g_szLCID = "0" + g_szLCID;
                string szTwoWord = g_szLCID.Substring(2, 2);

                System.Text.StringBuilder temp = new System.Text.StringBuilder(255);
                // The full key is tried first, then the two-digit key, then English. A missing key
                // returns the empty default with a count of 0, which moves the lookup on to the
                // next fallback.
                if (0 != GetPrivateProfileString(_MainSection_, g_szLCID, "", temp, 255, m_MultiLanguagefile))
                {
                    m_LanguageFile = m_LanguageFolder + '\\' + temp + '\\' + temp + ".ini";
                    g_szCountryName = temp.ToString();
                }
                else if (0 != GetPrivateProfileString(_MainSection_, szTwoWord, "", temp, 255, m_MultiLanguagefile))
                {
                    m_LanguageFile = m_LanguageFolder + '\\' + temp + '\\' + temp + ".ini";
                    g_szCountryName = temp.ToString();
                }
                else
                {
                    m_LanguageFile = m_DefaultlanguageFile;
                    g_szCountryName = _DefaultLanguage_;
                }
            }
            catch (Exception)
            {
            }
        }

        public static string Translate(string szString)
        {
            System.Text.StringBuilder temp = new System.Text.StringBuilder(255);
            // The key doubles as the default, so a string with no entry comes back untranslated.
            // Results are limited by the 255-character buffer.
            GetPrivateProfileString(_Translations_, szString, szString, temp, 255, m_LanguageFile);
            return temp.ToString();
        }

    }


}
