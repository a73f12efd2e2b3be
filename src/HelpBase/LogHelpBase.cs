/*
 * Appends each exception, with a timestamp and its full ToString text, to "<name>.log" in the user
 * data folder. A lock keeps writes from this process in order. Any write error is swallowed, so
 * logging never throws.
 */
using System;
using System.IO;

namespace DaltaDor
{
    /// <summary>
    /// 错误日志
    /// </summary>
    public static class LogHelpBase
    {
        private static readonly object _lock = new object();

        public static void LogException(Exception ex, string name)
        {
            try
            {
                lock (_lock)
                {
                    File.AppendAllText(Path.Combine(AssemblyInfoHelpBase.UserDataPath, name + ".log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + ex + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
