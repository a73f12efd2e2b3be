/*
 * Counts free-trial uses in a plain-text number file in the user data folder. UsedTimes reads the
 * count. SetFreeTimesData increments it under a lock and raises the in-memory counter on
 * AssemblyInfoHelpBase to at least the saved value. GetFreeTimesData reports the count, or "-1"
 * for members.
 */
using System;
using System.IO;

namespace DaltaDor
{
    /// <summary>
    /// 免费试用次数
    /// </summary>
    public static class FreeTimesHelperBase
    {
        private static readonly object _lock = new object();

        private static string FilePath => Path.Combine(AssemblyInfoHelpBase.UserDataPath, "FreeTimes.dat");

        /// <summary>
        /// 已用的免费次数
        /// </summary>
        internal static int UsedTimes
        {
            get
            {
                try
                {
                    // Missing, unreadable or non-numeric content counts as 0.
                    return File.Exists(FilePath) && int.TryParse(File.ReadAllText(FilePath).Trim(), out var n) ? n : 0;
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// 会员返回"-1"，否则返回已用的免费次数
        /// </summary>
        public static string GetFreeTimesData()
        {
            // Membership is judged from the cached UserConfig only; no server call is made.
            return AssemblyInfoHelpBase.UserConfig?.isreg == 1 ? "-1" : UsedTimes.ToString();
        }

        /// <summary>
        /// 记录一次免费使用
        /// </summary>
        public static void SetFreeTimesData()
        {
            lock (_lock)
            {
                try
                {
                    // Reading, adding one and writing happen under one lock, so two callers in
                    // this process cannot both write the same count. If the write fails, the
                    // in-memory counter is left unchanged.
                    int used = UsedTimes + 1;
                    File.WriteAllText(FilePath, used.ToString());
                    //本次运行的计数不低于保存的次数
                    AssemblyInfoHelpBase.FreeTimesNumBer = Math.Max(AssemblyInfoHelpBase.FreeTimesNumBer, used);
                }
                catch { }
            }
        }
    }
}
