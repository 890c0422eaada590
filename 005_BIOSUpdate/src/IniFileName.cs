/*
 * Reads section names, key names and values from one INI file through the Win32
 * GetPrivateProfileString call, retrying with a doubled buffer until the result fits. The
 * constructor sets the path and keeps it in the public path field, and each read uses that field
 * as it stands at the time of the call.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;    // 加入DllImport方法需要的命名空间

namespace BIOSUpdate
{
    public class IniFileName
    {
        [DllImport("kernel32")]  // 返回取得字符串缓冲区的长度
        private static extern int GetPrivateProfileString(string Section, string Key, string Value, StringBuilder Result, int Size, string FileName);
        
        /// <summary>
        /// Passing 0 for the key or the section hands Win32 a null pointer, which makes it list key
        /// names or section names instead of returning one value.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string Section, int Key, string Value, [MarshalAs(UnmanagedType.LPArray)] byte[] Result, int Size, string FileName);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(int Section, string Key, string Value, [MarshalAs(UnmanagedType.LPArray)] byte[] Result, int Size, string FileName);

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="INIPath">文件路径</param>
        public IniFileName(string INIPath)
        {
            path = INIPath;
        }

        public string[] GetSectionNames() //得到所有段的名字
        {
            // Win32 returns the buffer size minus 2 when a list is cut off, so the loop doubles
            // the buffer from 500 to 1000, 2000 and on until the count is smaller. For sections a
            // and bc it fills a\0bc\0\0 and returns 5; dropping the last NUL leaves a\0bc, which
            // splits into a and bc. An empty file gives one empty string.
            for (int maxsize = 500; true; maxsize *= 2)
            {
                byte[] bytes = new byte[maxsize];
                int size = GetPrivateProfileString(0, "", "", bytes, maxsize, path);
                if (size < maxsize - 2)
                {
                    string names = Encoding.Default.GetString(bytes, 0, size - (size > 0 ? 1 : 0));
                    return names.Split(new char[] { '\0' });
                }
            }
        }

        public string[] GetEntryNames(string section)
        {
            for (int maxsize = 500; true; maxsize *= 2)
            {
                byte[] bytes = new byte[maxsize];
                int size = GetPrivateProfileString(section, 0, "", bytes, maxsize, path);
                if (size < maxsize - 2)
                {
                    string entrys = Encoding.Default.GetString(bytes, 0, size - (size > 0 ? 1 : 0));
                    return entrys.Split(new char[] { '\0' });
                }
            }
        }

        public object GetEntryValue(string section, string entry)
        {
            // For a single value a cut-off result is the buffer size minus 1, so that is the retry
            // test; a missing key returns the empty default.
            for (int maxsize = 250; true; maxsize *= 2)
            {
                StringBuilder stringBuilder = new StringBuilder(maxsize);

                int size = GetPrivateProfileString(section, entry, "", stringBuilder, maxsize, path);
                if (size < maxsize - 1)
                {
                    return stringBuilder.ToString();
                }
            }
        }
        public string path;    // 声明INI文件的位置变量
    }
}
