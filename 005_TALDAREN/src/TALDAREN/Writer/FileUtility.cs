/*
 * Reads and writes INI-style settings files in two ways: through the kernel32 private-profile
 * functions (GetAllKeyNames, GetAllSections, GetKeyValue, SetKeyValue) or by parsing the file line
 * by line with a StreamReader (GetAllKey, GetAllKeyValues, GetKeyValuePairs). The list-filling
 * methods write into a collection the caller owns. The three parsers clear it once the file has
 * opened, while the kernel32-based readers only append to it. Errors inside the parsers are caught
 * and logged through Logger instead of being thrown. Apart from the file itself, no state is kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Data;
using System.Runtime;
using System.Runtime.InteropServices;

namespace TALDAREN.Writer
{
    /// <summary>
    /// 提供INI文件读取
    /// </summary>
    public static class FileUtility
    {
        /// <summary>
        /// Declared without a CharSet, so the ANSI forms of the profile functions are bound and
        /// strings cross as bytes in the system code page.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string section, string key, string val, string filepath);
        /// <summary>
        /// With a null key, or a null section and key, retVal is filled with names that each end in
        /// a zero byte. The return value counts the bytes copied, not counting the final
        /// terminator, and size is the capacity in bytes.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, byte[] retVal, int size, string filePath);

        /// <summary>
        /// 浏览文件目录，获得文件目录下所有的文件列表
        /// </summary>
        /// <param name="directory">目录</param> 
        /// <param name="pattern">文件名匹配方式</param> 
        /// <param name="iterative">是否包含子目录</param> 
        /// <returns>list of file path which is found</returns> 
        public static List<string> SearchDirectory(string directory, string pattern, bool iterative)
        {
            List<string> _fileController = new List<string>();
            // Directory.GetFiles returns paths built on directory. With iterative true, every
            // subdirectory is searched too, and an empty match gives an empty list.
            _fileController.AddRange(Directory.GetFiles(directory, pattern, iterative == true ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
            return _fileController;
        }

        /// <summary>
        /// 检测指定文件是否存在
        /// </summary>
        /// <param name="filePath">文件的绝对路径</param>
        /// <returns>是否存在</returns>
        public static bool FileIsExist(string filePath)
        {
            bool result = true;
            // A missing file returns false and is logged as an error. An existing file logs
            // nothing.
            if (!File.Exists(filePath))
            {
                result = false;
                string alterInfo =filePath+" not exist!";
                Logger.Instance.WriteLog(alterInfo, LogType.Error);
            }
            return result;
        }

        /// <summary>
        /// 读指定Ini文件中指定section的，所有的Key.
        /// </summary>
        /// <param name="section">节点名</param>
        /// <param name="filePath">Ini文件绝对路径</param>
        /// <returns>本段落中所有的key值</returns>
        public static void GetAllKey(string section, string filePath, List<string> keyList)
        {

            // Each non-empty line of the section is added whole after comment stripping and
            // trimming, so "Name=Foo" goes in as "Name=Foo" rather than "Name".
            try
            {
                using (StreamReader sr = new StreamReader(filePath, System.Text.Encoding.Default))
                {
                    bool inBlock = false;
                    int index=0;
                    // Cleared only after the file has opened, so if opening fails the caller's
                    // list keeps its earlier contents.
                    keyList.Clear();

                    while (sr.Peek() >= 0)
                    {
                        string data = sr.ReadLine();
                        // Any ';' cuts the rest of the line; a line that starts with ';' becomes
                        // empty and is skipped.
                        index = data.IndexOf(';');
                        if (index >= 0)
                        {
                            data = data.Substring(0, index);
                        }
                        data = data.Trim();

                        // Headers are matched after comments are cut and whitespace trimmed, so "
                        // [Main] ; note" selects Main. String.Equals here is ordinal and
                        // case-sensitive.
                        if (data.StartsWith("[") && data.EndsWith("]"))
                        {
                            if (section.Equals(data.Substring(1, data.Length - 2)))
                            {
                                // A later header with the same name switches inBlock back on, so
                                // lines from a repeated section are appended to the same list.
                                inBlock = true;
                            }
                            else
                            {
                                inBlock = false;
                            }
                        }
                        else
                        {
                            if (inBlock && data.Length > 0)
                            {
                                // Lines beginning with "*" inside the section are passed over.
                                if (data.StartsWith("*"))
                                {
                                    continue;
                                }
                                keyList.Add(data);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After a read error, the list keeps whatever was added before the failure.
                String str = "The process failed: " + ex.Message;
                Logger.Instance.WriteLog(str, LogType.Error);
            }
        }

        /// <summary>
        /// Passes a null key so that kernel32 returns every key name of the section, then splits
        /// the zero-separated buffer.
        /// </summary>
        public static void GetAllKeyNames(string section, string filePath, List<string> keyList)
        {
            int CharCount = 0;
            byte[] buf = new byte[2048];
            // GetUpperBound(0) is 2047, which is the size passed for this 2048-byte buffer.
            CharCount = GetPrivateProfileString(section, null, null, buf, buf.GetUpperBound(0), filePath);
            string s = System.Text.Encoding.GetEncoding(0).GetString(buf).Substring(0, CharCount).Trim();
            if (CharCount > 0)
            {
                int i = 0;
                int j = 0;
                // Each zero byte ends one name, whose bytes run from j to i-1. For example, the
                // buffer "ab\0c\0" gives CharCount 5: "ab" is read at i=2 and j moves to 3, then
                // "c" is read at i=4.
                for (i = 0; i < CharCount; i++)
                {
                    if (buf[i] == 0)
                    {
                        string key = System.Text.Encoding.Default.GetString(buf, j, i - j).Trim();
                        j = i + 1;
                        // Names that are blank after trimming are skipped. The list is appended
                        // to, never cleared.
                        if (key != "")
                        {
                            keyList.Add(key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 读指定Ini文件中指定section的，所有的Value.
        /// </summary>
        /// <param name="section">节点名</param>
        /// <param name="filePath">Ini文件绝对路径</param>
        /// <returns>本段落中所有的value值</returns>
        public static void GetAllKeyValues(string section, string filePath, List<string> keyList)
        {

            try
            {
                // Opening the file and any parse step sit inside the try, so a failure goes to the
                // catch below and the list keeps the values gathered so far.
                using (StreamReader sr = new StreamReader(filePath, System.Text.Encoding.Default))
                {
                    bool inBlock = false;
                    keyList.Clear();

                    while (sr.Peek() >= 0)
                    {
                        string data = sr.ReadLine();
                        int lastSquare = data.LastIndexOf("]");
                        int dataLength = data.Length;
                        // The header test trims the line. The section name is then compared with
                        // == (ordinal, case-sensitive).
                        if (data.Trim().StartsWith("[") && data.Trim().EndsWith("]"))
                        {
                            if (section == data.Substring(1, data.Length - 2))
                            {
                                inBlock = true;
                            }
                            else
                            {
                                inBlock = false;
                            }
                        }
                        else
                        {
                            if (inBlock && data.Length > 0)
                            {
                                // Only the text between the first and second "=" is kept, and the
                                // key is dropped. So "Port=80" adds "80" and "a=b=c" adds "b". No
                                // comment stripping is done on these lines.
                                string[] s = data.Split(new char[] { '=' });
                                keyList.Add(s[1]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                String str = "The process failed: " + ex.Message;
                // The exception object itself is handed to WriteException.
                Logger.Instance.WriteException(ex);
            }
        }

        /// <summary>
        /// 读指定Ini文件中的所有Section，并填充到sectionList中
        /// </summary>
        /// <param name="filePath">Ini文件绝对路径</param>
        /// <param name="sectionList">表，内含 待填充的集合</param>
        public static void GetAllSections(string filePath, List<string> sectionList)
        {
            int CharCount = 0;
            byte[] buf = new byte[1024];
            // A null section and key make the API list every section name. GetUpperBound(0) gives
            // 1023 as the size for the 1024-byte buffer.
            CharCount = GetPrivateProfileString(null, null, null, buf, buf.GetUpperBound(0), filePath);
            if (CharCount > 0)
            {
                int i = 0;
                int j = 0;
                // Uses the same zero-byte split as GetAllKeyNames. Empty names are skipped, and
                // sectionList is appended to without being cleared.
                for (i = 0; i < CharCount; i++)
                {
                    if (buf[i] == 0)
                    {
                        string key = System.Text.Encoding.Default.GetString(buf, j, i - j).Trim();
                        j = i + 1;
                        if (key != "")
                        {
                            sectionList.Add(key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 读取一个指定的INI文件中的某Section节点下的某Key的值
        /// 失败时返回空字符串
        /// </summary>
        /// <param name="section">INI文件中的段落</param>
        /// <param name="key">INI文件中的key</param>
        /// <param name="filePath">INI文件名</param>
        /// <returns>具体值</returns>
        public static string GetKeyValue(string section, string key, string filePath)
        {
            int CharCount = 0;
            byte[] buf = new byte[128];
            // With a null default, a missing section or key yields CharCount 0, so an empty value
            // and an absent key both come back as string.Empty.
            CharCount = GetPrivateProfileString(section, key, null, buf, buf.GetUpperBound(0), filePath);
            if (CharCount == 0)
            {
                return string.Empty;
            }
            else
            {
                // The whole 128-byte buffer is decoded in the system ANSI code page, cut to
                // CharCount to drop the zero-filled tail, then trimmed. Values longer than 127
                // bytes arrive truncated by the API.
                return System.Text.Encoding.GetEncoding(0).GetString(buf).Substring(0, CharCount).Trim();
            }
        }

        /// <summary>
        /// 读取指定INI文件中的所有key和value对, kvp 为 key-value 键值对
        /// </summary>
        /// <param name="section">section</param>
        /// <param name="filePath">INI file path</param>
        /// <returns>key value collection</returns> 
        public static void GetKeyValuePairs(string section, string filePath, Dictionary<string,string> kvp)
        {

            try
            {
                using (StreamReader sr = new StreamReader(filePath, System.Text.Encoding.Default))
                {
                    bool inBlock = false;
                    // Cleared only after the file has opened, so a failed open leaves the
                    // dictionary as it was.
                    kvp.Clear();

                    while (sr.Peek() >= 0)
                    {
                        string data = sr.ReadLine();
                        int lastSquare = data.LastIndexOf("]");
                        int dataLength = data.Length;
                        // Unlike the other parsers, reading stops at the first other header once
                        // any pair has been collected, so a section that repeats later in the file
                        // is not merged in.
                        if (data.Trim().StartsWith("[") && data.Trim().EndsWith("]"))
                        {
                            if (section == data.Substring(1, data.Length - 2))
                            {
                                inBlock = true;
                                continue;
                            }
                            else
                            {
                                inBlock = false;
                                if (kvp.Count > 0)
                                {
                                    break;
                                }
                                continue;
                            }
                        }

                        if (inBlock && data.Length > 0)
                        {
                            // Only a ";" in the first column marks a comment. Lines are not
                            // trimmed, so an indented ";" line is split like any other.
                            if (data[0] == ';')//是否注释
                                continue;
                            // The key is the text before the first "=" and the value is the text
                            // between the first and second "=", both kept untrimmed: "Port = 80"
                            // stores key "Port " and value " 80". A key seen twice makes
                            // Dictionary.Add throw, and the catch below logs it with the pairs
                            // read so far kept.
                            string[] s = data.Split(new char[] { '=' });
                            kvp.Add(s[0], s[1]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                String str = "The process failed: " + ex.Message;
                Logger.Instance.WriteException(ex);
            }
        }

        /// <summary>
        /// 写INI文件
        /// </summary>
        /// <param name="section">段落</param>
        /// <param name="key">键</param>
        /// <param name="keyValue">值</param>
        /// <param name="filePath">文件名</param>
        public static void SetKeyValue(string section, string key, string keyValue, string filePath)
        {
            //如果文件不存在则创建
            if (!File.Exists(filePath))
            {
                try
                {
                    // File.Create returns an open stream. Closing it at once releases the handle
                    // before WritePrivateProfileString opens the file. A failed create is ignored,
                    // and the write is still attempted.
                    File.Create(filePath).Close();
                }
                catch (Exception)
                {
                }
            }
            // Adds or replaces key under section, creating the section if it is absent.
            WritePrivateProfileString(section, key, keyValue, filePath);
        }
    }
}
