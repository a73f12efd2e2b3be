/*
 * Keeps a single guest id in a small file in the user data folder. SetOpenVipGuidData overwrites
 * it, ignoring write failures. GetOpenVipGuidData returns the trimmed content, or an empty string
 * when the file is missing or unreadable.
 */
using System.IO;

namespace DaltaDor
{
    /// <summary>
    /// 保存拥有会员的游客id
    /// </summary>
    public static class OpenVipGuidHelperBase
    {
        private static string FilePath => Path.Combine(AssemblyInfoHelpBase.UserDataPath, "OpenVipGuid.dat");

        public static void SetOpenVipGuidData(string guid)
        {
            try
            {
                File.WriteAllText(FilePath, guid);
            }
            catch { }
        }

        public static string GetOpenVipGuidData()
        {
            try
            {
                return File.Exists(FilePath) ? File.ReadAllText(FilePath).Trim() : "";
            }
            catch
            {
                return "";
            }
        }
    }
}
