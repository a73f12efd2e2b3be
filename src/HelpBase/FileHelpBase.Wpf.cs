/*
 * Wraps the Windows Forms folder picker so WPF code gets the chosen folder path, or null when the
 * dialog is cancelled.
 */
namespace DaltaDor
{
    public static partial class FileHelpBase
    {
        /// <summary>
        /// 选择文件夹，取消时返回 null
        /// </summary>
        public static string? OpenFolder(string title)
        {
            using var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = title };
            return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
        }
    }
}
