/*
 * Confirmation dialog for removing one file. It shows only the file's name, keeps the full path in
 * the tooltip, and reports the answer through DialogResult: true for OK, false for Cancel.
 */
using System.IO;
using System.Windows;

namespace DaltaDor.StaticForm
{
    /// <summary>
    /// 移除文件确认
    /// </summary>
    public partial class RemovedFileWindow : Window
    {
        public RemovedFileWindow(string filePath)
        {
            InitializeComponent();
            TbkFileName.Text = Path.GetFileName(filePath);
            TbkFileName.ToolTip = filePath;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
