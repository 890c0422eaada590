/*
 * Picks a translation INI file from the system default locale ID and looks up UI strings in it.
 * IniInitial maps the LCID through a master INI to a language folder, falling back to English, and
 * stores the chosen path in static fields. Translate reads from that path, so IniInitial must run
 * first.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Power_Manager.Controls {
	public class Multi_Language {
		const string _MainSection_ = "Languages";
		const string _Translations_ = "Translations";
		const string _DefaultLanguage_ = "English";

        static string m_LanguageFile;
		static string m_DefaultlanguageFile;

		public static string g_szLCID;
		public static string g_szCountryName;


		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		private static extern uint GetPrivateProfileString(
			[MarshalAs(UnmanagedType.LPWStr)] string lpAppName,
			[MarshalAs(UnmanagedType.LPWStr)] string lpKeyName,
			[MarshalAs(UnmanagedType.LPWStr)] string lpDefault,
			[MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpReturnedString,
			uint nSize,
			[MarshalAs(UnmanagedType.LPWStr)]
			string lpFileName);

		[DllImport("kernel32.dll")]
		public static extern int GetSystemDefaultLCID();

		public static bool IniInitial() {
			string szPlugInsDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			// Language files are found relative to the entry assembly's folder, not the working
			// directory.
			string szLangFileDir = szPlugInsDir + "\\Power Manager\\LangFiles";
			string szMultiLangFile = szLangFileDir + "\\AsMultiLang.ini";
			m_DefaultlanguageFile = szLangFileDir + "\\English\\English.ini";
			try {
				int nLCID = GetSystemDefaultLCID();
				// The LCID becomes hex text padded to four digits: 0x409 gives "409", then "0409",
				// and the suffix taken below is "09".
				g_szLCID = Convert.ToString(nLCID, 16);
				if (g_szLCID.Length < 4) {
					g_szLCID = "0" + g_szLCID;
				}
				string szLanguageId = g_szLCID.Substring(2, 2);

				StringBuilder lpReturnedString = new StringBuilder(255);
				// The call returns the number of characters copied, and the empty default makes a
				// missing key return 0. The full LCID is tried first, then the two-character
				// suffix, then English.
				if (GetPrivateProfileString(_MainSection_, g_szLCID, "", lpReturnedString, 255u, szMultiLangFile) != 0u) {
					m_LanguageFile = szLangFileDir + "\\" + lpReturnedString + "\\" + lpReturnedString + ".ini";
					g_szCountryName = lpReturnedString.ToString();
				}
				else if (GetPrivateProfileString(_MainSection_, szLanguageId, "", lpReturnedString, 255u, szMultiLangFile) != 0u) {
					m_LanguageFile = szLangFileDir + "\\" + lpReturnedString + "\\" + lpReturnedString + ".ini";
					g_szCountryName = lpReturnedString.ToString();
				}
				else {
					m_LanguageFile = m_DefaultlanguageFile;
					g_szCountryName = _DefaultLanguage_;
				}

				// Only the chosen file is checked; on false, m_LanguageFile still holds that path.
				if (!File.Exists(m_LanguageFile)) return false;
			}
			catch (Exception) {
				return false;
			}
			return true;
		}

		public static string Translate(string szString) {
			StringBuilder szRetString = new StringBuilder(512);
			// The key is also the default, so text with no translation comes back unchanged.
			GetPrivateProfileString(_Translations_, szString, szString, szRetString, 512, m_LanguageFile);
			return (szRetString.ToString());
		}
	}
}
