using System;
using System.Runtime.InteropServices;
using LCD;

namespace IniTool
{
    /// <summary>
    /// INI access under the names its callers use, read through LCD's IniFileName. A missing or
    /// empty file has no section names and no key names.
    /// </summary>
    public class IniFile
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern bool WritePrivateProfileString(string Section, string Key, string Value, string FileName);

        private readonly IniFileName m_Ini;

        public IniFile(string INIPath)
        {
            m_Ini = new IniFileName(INIPath);
        }

        /// <summary>
        /// IniFileName gives one empty name for a missing or empty file or section; it is dropped.
        /// </summary>
        public string[] GetSectionNames()
        {
            return Array.FindAll(m_Ini.GetSectionNames(), name => name.Length > 0);
        }

        public string[] GetKeyNames(string section)
        {
            return Array.FindAll(m_Ini.GetEntryNames(section), name => name.Length > 0);
        }

        /// <summary>
        /// Gives def when the key is missing or its value is empty.
        /// </summary>
        public string GetString(string section, string key, string def)
        {
            string value = (string)m_Ini.GetEntryValue(section, key);
            return value.Length > 0 ? value : def;
        }

        public void WriteValue(string section, string key, string value)
        {
            WritePrivateProfileString(section, key, value, m_Ini.path);
        }
    }
}
