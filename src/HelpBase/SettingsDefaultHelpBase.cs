/*
 * In-memory state for the run: the guest id, loaded once from OpenVipGuidHelperBase when the class
 * is first used, and a login flag.
 */
namespace DaltaDor
{
    /// <summary>
    /// 运行时状态
    /// </summary>
    public static class SettingsDefaultHelpBase
    {
        /// <summary>
        /// 拥有会员的游客id，启动时读取
        /// </summary>
        public static string? OpenVipGuid { get; set; } = OpenVipGuidHelperBase.GetOpenVipGuidData();

        public static bool IsLogin { get; set; }
    }
}
