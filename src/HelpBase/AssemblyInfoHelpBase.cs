using System;
using System.IO;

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
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Title);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// 输出目录，未设置时为文档下的程序名目录
        /// </summary>
        public static string SaveFilePathArray
        {
            get
            {
                var path = ConfigurationIni.Read_ini("SavePath", "Node");
                return string.IsNullOrWhiteSpace(path) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Title) : path;
            }
        }

        public static void SelectOutPath(string path)
        {
            ConfigurationIni.Write_ini("SavePath", path, "Node");
        }

        public static string _7zToolPath => ConfigurationIni.Read_ini("SevenZipPath", "Node");

        public static string DcrawToolPath => ConfigurationIni.Read_ini("DcrawPath", "Node");
    }
}
