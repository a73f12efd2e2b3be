/*
 * Data holder for a membership status reply: a registration flag and an expiry time string.
 */
namespace DaltaDor.MvvM.Models
{
    /// <summary>
    /// 服务器返回的会员状态
    /// </summary>
    public class LoginStateModel
    {
        public int isreg { get; set; }
        public string? expiretime { get; set; }
    }
}
