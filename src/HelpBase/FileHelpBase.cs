/*
 * File-system helpers: revealing a path in Explorer, checking whether a path can serve as an
 * output folder, choosing a free folder name, and collecting files by extension recursively. All
 * methods except GetFiles and ReFoleName swallow exceptions and report failure through a return
 * value or by doing nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DaltaDor
{
    /// <summary>
    /// 文件与文件夹相关
    /// </summary>
    public static partial class FileHelpBase
    {
        /// <summary>
        /// 打开文件所在文件夹并选中它，或打开文件夹
        /// </summary>
        public static void OpenFolderProcessStart(string? path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path))
                {
                    return;
                }
                // On Windows, a file opens Explorer with that file selected. Elsewhere, or for a
                // folder, the containing folder is opened through the shell. A path that is
                // neither a file nor a folder does nothing.
                bool isFile = File.Exists(path);
                if (isFile && Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    Process.Start("explorer.exe", "/select,\"" + path + "\"");
                    return;
                }
                var folder = isFile ? Path.GetDirectoryName(path) : path;
                if (Directory.Exists(folder))
                {
                    Process.Start(new ProcessStartInfo(folder!) { UseShellExecute = true });
                }
            }
            catch
            {
            }
        }

        public static bool IsValidPath(string? path)
        {
            try
            {
                // Requires a non-blank, rooted path with no invalid path characters. If
                // GetFullPath throws on a malformed path, the catch returns false.
                return !string.IsNullOrWhiteSpace(path)
                    && path!.IndexOfAny(Path.GetInvalidPathChars()) < 0
                    && Path.IsPathRooted(path)
                    && Path.GetFullPath(path) != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 能否在文件夹中创建并删除文件
        /// </summary>
        public static bool CheckFolderAccess(string path)
        {
            try
            {
                // A random name avoids touching existing files. Any failure to create or delete
                // the test file means no access.
                var testFile = Path.Combine(path, Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(testFile, "");
                File.Delete(testFile);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 路径所在的盘是否存在
        /// </summary>
        public static bool CheckDriveExists(string path)
        {
            try
            {
                // For "D:\out" this checks that "D:\" exists, so a path on a removed drive gives
                // false.
                return Directory.Exists(Path.GetPathRoot(Path.GetFullPath(path)));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 文件夹已存在时返回第一个不存在的 path(n)
        /// </summary>
        public static string ReFoleName(string path)
        {
            var newPath = path;
            // If "C:\a" and "C:\a(1)" both exist, this returns "C:\a(2)". The suffix is always
            // appended to the original path, not to the previous candidate.
            for (int i = 1; Directory.Exists(newPath); i++)
            {
                newPath = path + "(" + i + ")";
            }
            return newPath;
        }

        /// <summary>
        /// 文件夹及子文件夹下扩展名匹配 "*.ext" 的文件，patterns 为 null 时取全部
        /// </summary>
        public static List<string> GetFiles(string folder, List<string>? patterns)
        {
            // Extensions are lower-cased and prefixed with "*", so "photo.JPG" matches "*.jpg".
            // Patterns must therefore be lower-case to match, and a file with no extension becomes
            // "*".
            var files = Directory.EnumerateFiles(folder)
                .Where(f => patterns == null || patterns.Contains("*" + Path.GetExtension(f).ToLower()))
                .ToList();
            foreach (var sub in Directory.EnumerateDirectories(folder))
            {
                try
                {
                    // Only subfolders that throw UnauthorizedAccessException are skipped; an error
                    // in the top folder itself reaches the caller.
                    files.AddRange(GetFiles(sub, patterns));
                }
                catch (UnauthorizedAccessException)
                {
                    //跳过无权访问的子文件夹
                }
            }
            return files;
        }
    }
}
