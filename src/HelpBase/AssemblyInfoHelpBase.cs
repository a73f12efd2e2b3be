/*
 * Central static settings. It holds the program title, the paths built from it, and keys read from
 * Configuration.ini beside the executable. It also loads per-user state lazily on first access:
 * the decrypted saved login, the used free-trial count, and two random ids kept in the user data
 * folder. GetUserVIPAndSetUserData ties these together by querying the server for the saved login
 * and writing the updated record back encrypted.
 */
using DaltaDor.MvvM.Models;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace DaltaDor
{
    /// <summary>
    /// 程序信息与全局配置
    /// </summary>
    public static class AssemblyInfoHelpBase
    {
        public static string Title => "IMG360";

        /// <summary>
        /// 程序目录下的 Configuration.ini
        /// </summary>
        public static IniFileHelpBase ConfigurationIni { get; } = new IniFileHelpBase(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration.ini"));

        /// <summary>
        /// 当前用户的数据目录（登录信息、游客id、试用次数、错误日志）
        /// </summary>
        public static string UserDataPath
        {
            get
            {
                // The folder is the roaming AppData folder plus Title. Creating it on every read
                // lets callers write files there without checking.
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), Title);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// 输出目录，未设置时为文档下的程序名目录
        /// </summary>
        public static string SaveFilePath
        {
            get
            {
                // The ini is read on every access, so a value written by SelectOutPath takes
                // effect on the next read. When the value is blank, the Documents fallback folder
                // is created and returned, but it is not written to the ini.
                var path = ConfigurationIni.Read_ini("SavePath", "Node");
                if (string.IsNullOrWhiteSpace(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), Title);
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        public static void SelectOutPath(string path)
        {
            ConfigurationIni.Write_ini("SavePath", path, "Node");
        }

        public static string _7zToolPath => ConfigurationIni.Read_ini("SevenZipPath", "Node");

        public static string DcrawToolPath => ConfigurationIni.Read_ini("DcrawPath", "Node");

        public static string Ptype => "img360";

        public static string OfficialWebsite => "https://www.example.com/img360";

        private static UserConfingModel? _userConfig;
        private static bool _userConfigRead;

        /// <summary>
        /// 保存的登录信息，首次使用时解密读取；没有或为空时为null
        /// </summary>
        public static UserConfingModel? UserConfig
        {
            get
            {
                // The flag is set before the attempt, so a failed decrypt or parse is never
                // retried; UserConfig then stays null until something assigns it.
                if (!_userConfigRead)
                {
                    _userConfigRead = true;
                    try
                    {
                        // Decrypt returns an empty string on bad data, and DeserializeObject turns
                        // that into null. An invalid store therefore yields null rather than an
                        // exception. A record with a blank openid is also treated as logged out.
                        var config = JsonConvert.DeserializeObject<UserConfingModel>(EncryptionHelperBase.Decrypt(UserConfigHelperBase.GetUserData()));
                        _userConfig = string.IsNullOrWhiteSpace(config?.openid) ? null : config;
                    }
                    catch { }
                }
                return _userConfig;
            }
            set
            {
                // Marks the value as read, so a later get returns the assigned value, even null,
                // without reloading from storage.
                _userConfigRead = true;
                _userConfig = value;
            }
        }

        private static int? _freeTimesNumBer;

        /// <summary>
        /// 已用的免费次数，每次启动从保存的次数开始
        /// </summary>
        public static int FreeTimesNumBer
        {
            // Loaded from the trial file on the first read only. After that the in-memory value is
            // used, and SetFreeTimesData raises it.
            get => _freeTimesNumBer ??= FreeTimesHelperBase.UsedTimes;
            set => _freeTimesNumBer = value;
        }

        private static string? _deviceCode;
        private static string? _globaOpenVipGuid;

        /// <summary>
        /// 本机设备码，首次生成后保存
        /// </summary>
        public static string DeviceCode => _deviceCode ??= ReadOrCreateId("DeviceCode.dat");

        /// <summary>
        /// 本机游客id，首次生成后保存
        /// </summary>
        public static string GlobaOpenVipGuid => _globaOpenVipGuid ??= ReadOrCreateId("GuestId.dat");

        public static bool IsRunAsAdministrator()
        {
            try
            {
                // Returns false on non-Windows platforms and whenever the identity query throws.
                return RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                    && new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch
            {
                return false;
            }
        }

        public static LoginStateModel? GetIsVIP(string? openid)
        {
            // A null openid is sent as an empty string.
            return HttpHelper.GetVipState(openid ?? "");
        }

        public static LoginStateModel? GetUserInfo(string openid, string username, string logintype)
        {
            return HttpHelper.GetUserInfo(openid, username, logintype);
        }

        /// <summary>
        /// 向服务器查询当前登录的会员状态并保存，会员有效时返回true
        /// </summary>
        public static bool GetUserVIPAndSetUserData()
        {
            var config = UserConfig;
            // Without a saved login, no request is made.
            if (config == null || string.IsNullOrWhiteSpace(config.openid))
            {
                return false;
            }
            var state = GetUserInfo(config.openid!, config.username ?? "", config.logintype ?? "");
            if (state == null)
            {
                return false;
            }
            // Only isreg and expiretime are copied from the reply; the rest of the saved record
            // keeps its values. config is the same object that UserConfig returns, so the cached
            // login changes too.
            config.isreg = state.isreg;
            config.expiretime = state.expiretime;
            UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(JsonConvert.SerializeObject(config)));
            // An isreg of 1 means active membership. Any other value returns false, even though
            // the record has already been saved.
            return state.isreg == 1;
        }

        /// <summary>
        /// Returns the trimmed content of the named file in the user data folder. If the file is
        /// missing, empty or unreadable, it makes a 32-hex-digit GUID ("N" format), tries to save
        /// it, and returns it even if the write fails. In that case a different id is generated on
        /// the next launch.
        /// </summary>
        private static string ReadOrCreateId(string name)
        {
            var path = Path.Combine(UserDataPath, name);
            try
            {
                var id = File.Exists(path) ? File.ReadAllText(path).Trim() : "";
                if (id.Length > 0)
                {
                    return id;
                }
            }
            catch { }
            var newId = Guid.NewGuid().ToString("N");
            try
            {
                File.WriteAllText(path, newId);
            }
            catch { }
            return newId;
        }
    }
}
