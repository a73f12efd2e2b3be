/*
 * Login record that LoginWindow and OpenVIPVM serialise to JSON, pass through
 * EncryptionHelperBase.Encrypt and save with UserConfigHelperBase; isreg 1 marks a member and
 * logintype "4" a guest created after payment.
 */
namespace DaltaDor.MvvM.Models
{
    /// <summary>
    /// 保存的登录信息
    /// </summary>
    public class UserConfingModel
    {
        public string? username { get; set; }
        public string? logintype { get; set; }
        public string? openid { get; set; }
        public string? code { get; set; }
        public int isreg { get; set; }
        public string? expiretime { get; set; }
    }
}
