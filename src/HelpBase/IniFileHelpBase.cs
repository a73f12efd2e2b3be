/*
 * Reads and writes key=value lines in an INI file, scanning the whole file on every call and
 * matching section and key names case-insensitively. A per-instance lock serializes reads and
 * writes through this object. Each write rewrites the whole file as UTF-8 without a BOM. A missing
 * file reads as empty and is created by the first write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DaltaDor
{
    /// <summary>
    /// ini配置文件读写
    /// </summary>
    public class IniFileHelpBase
    {
        private readonly object _lock = new object();

        public string FilePath { get; }

        public IniFileHelpBase(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// 读取节点下的键值，没有时返回空字符串
        /// </summary>
        public string Read_ini(string key, string section)
        {
            lock (_lock)
            {
                // Lines before any header belong to section "", so they never match a named
                // section.
                string currentSection = "";
                foreach (var line in ReadLines())
                {
                    var text = line.Trim();
                    if (text.StartsWith("[") && text.EndsWith("]"))
                    {
                        currentSection = text.Substring(1, text.Length - 2).Trim();
                        continue;
                    }
                    // index > 0 requires a key before the "=", so "=x" and lines without "=" are
                    // skipped. Only the first matching line counts.
                    int index = text.IndexOf('=');
                    if (index > 0 && string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(text.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        // The value is everything after the first "=", trimmed, so "Path = a=b "
                        // returns "a=b".
                        return text.Substring(index + 1).Trim();
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// 写入节点下的键值，节点或键不存在时添加
        /// </summary>
        public void Write_ini(string key, string value, string section)
        {
            lock (_lock)
            {
                var lines = ReadLines();
                string currentSection = "";
                int sectionEnd = -1;
                for (int i = 0; i < lines.Count; i++)
                {
                    var text = lines[i].Trim();
                    if (text.StartsWith("[") && text.EndsWith("]"))
                    {
                        currentSection = text.Substring(1, text.Length - 2).Trim();
                        continue;
                    }
                    if (!string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    // Tracks the line after the last line seen in the section. A new key is
                    // therefore appended after the section's existing entries, not directly under
                    // the header.
                    sectionEnd = i + 1;
                    int index = text.IndexOf('=');
                    if (index > 0 && string.Equals(text.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        // Replacing the whole line drops its original spacing. Later duplicates of
                        // the key are left as they are.
                        lines[i] = key + "=" + value;
                        File.WriteAllLines(FilePath, lines, new UTF8Encoding(false));
                        return;
                    }
                }
                // Reached when no lines followed the header, or the section is missing. It finds
                // the header, or appends one at the end, and inserts the key right after it.
                if (sectionEnd < 0)
                {
                    // This lookup needs the exact text "[section]" after trimming, while the scan
                    // above also trims spaces inside the brackets.
                    int header = lines.FindIndex(l => string.Equals(l.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase));
                    if (header < 0)
                    {
                        lines.Add("[" + section + "]");
                        header = lines.Count - 1;
                    }
                    sectionEnd = header + 1;
                }
                lines.Insert(sectionEnd, key + "=" + value);
                File.WriteAllLines(FilePath, lines, new UTF8Encoding(false));
            }
        }

        private List<string> ReadLines()
        {
            // A missing file gives an empty list, which is why the first Write_ini creates the
            // file.
            return File.Exists(FilePath) ? new List<string>(File.ReadAllLines(FilePath, Encoding.UTF8)) : new List<string>();
        }
    }
}
