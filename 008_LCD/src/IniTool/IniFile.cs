using System;
using System.Runtime.InteropServices;

namespace IniTool
{
    /// <summary>
    /// Reads and writes one INI file through the kernel32 profile calls. A missing or empty file
    /// has no section names and no key names.
    /// </summary>
    public class IniFile
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string Section, string Key, string Default, char[] Result, int Size, string FileName);
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern bool WritePrivateProfileString(string Section, string Key, string Value, string FileName);

        public string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        public string[] GetSectionNames()
        {
            return Read(null, null, "").Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public string[] GetKeyNames(string section)
        {
            return Read(section, null, "").Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public string GetString(string section, string key, string def)
        {
            return Read(section, key, def);
        }

        public void WriteValue(string section, string key, string value)
        {
            WritePrivateProfileString(section, key, value, path);
        }

        /// <summary>
        /// A null section lists the section names and a null key lists a section's key names, each
        /// followed by a NUL. The API reports a cut result as the buffer size less one or two, so
        /// the buffer doubles until the result is shorter than that.
        /// </summary>
        private string Read(string section, string key, string def)
        {
            for (int maxsize = 500; true; maxsize *= 2)
            {
                char[] buffer = new char[maxsize];
                int size = GetPrivateProfileString(section, key, def, buffer, maxsize, path);
                if (size < maxsize - 2)
                    return new string(buffer, 0, size);
            }
        }
    }
}
