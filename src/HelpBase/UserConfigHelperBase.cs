/*
 * Persists one text blob in UserConfig.dat under the user data folder. Write failures are
 * swallowed, and a missing or unreadable file reads back as an empty string, so callers never see
 * exceptions from here.
 */
using System.IO;

namespace DaltaDor
{
    /// <summary>
    /// 保存的登录信息（已加密）
    /// </summary>
    public static class UserConfigHelperBase
    {
        private static string FilePath => Path.Combine(AssemblyInfoHelpBase.UserDataPath, "UserConfig.dat");

        public static void SetUserData(string text)
        {
            try
            {
                File.WriteAllText(FilePath, text);
            }
            catch { }
        }

        public static string GetUserData()
        {
            try
            {
                return File.Exists(FilePath) ? File.ReadAllText(FilePath) : "";
            }
            catch
            {
                return "";
            }
        }
    }
}
