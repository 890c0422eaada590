/*
 * Reads an INI file through the ANSI GetPrivateProfileString to get all section names, all key
 * names in one section, or a single value. Each method retries with a doubled buffer until the
 * API's returned count shows that nothing was cut off.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;


namespace LCD
{
    public class IniFileName
    {
        public string path;
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string Section, string Key, string Value, StringBuilder Result, int Size, string FileName);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string Section, int Key, string Value, byte[] Result, int Size, string FileName);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(int Section, string Key, string Value, byte[] Result, int Size, string FileName);
        public IniFileName(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// Section名稱列表
        /// </summary>
        public string[] GetSectionNames()
        {
            int size = 500;
            for (; ; )
            {
                byte[] buffer = new byte[size];
                // Passing 0 as the section asks for every section name as null-terminated strings.
                // A full buffer is reported as size - 2, so the loop doubles from 500 until n is
                // smaller. For "a\0b\0\0" n is 4; dropping the last byte leaves "a\0b", which
                // splits into two names. An empty file gives n = 0 and a one-element array holding
                // an empty string.
                int n = GetPrivateProfileString(0, "", "", buffer, size, path);
                if (n < size - 2)
                {
                    string s = Encoding.Default.GetString(buffer, 0, n - (n > 0 ? 1 : 0));
                    return s.Split(new char[] { '\0' });
                }
                size *= 2;
            }
        }

        /// <summary>
        /// 條目名稱列表
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        public string[] GetEntryNames(string section)
        {
            int size = 500;
            for (; ; )
            {
                byte[] buffer = new byte[size];
                // Works like GetSectionNames; key 0 lists the keys of the given section.
                int n = GetPrivateProfileString(section, 0, "", buffer, size, path);
                if (n < size - 2)
                {
                    string s = Encoding.Default.GetString(buffer, 0, n - (n > 0 ? 1 : 0));
                    return s.Split(new char[] { '\0' });
                }
                size *= 2;
            }
        }

        /// <summary>
        /// 條目對應的值
        /// </summary>
        /// <param name="section"></param>
        /// <param name="entry"></param>
        /// <returns></returns>
        public object GetEntryValue(string section, string entry)
        {
            int size = 250;
            for (; ; )
            {
                StringBuilder buffer = new StringBuilder(size);
                int n = GetPrivateProfileString(section, entry, "", buffer, size, path);
                // A cut-off value is reported as size - 1 characters, so the buffer doubles from
                // 250 until the value fits. A missing key returns the empty default.
                if (n < size - 1)
                {
                    return buffer.ToString();
                }
                size *= 2;
            }
        }
    }
}
