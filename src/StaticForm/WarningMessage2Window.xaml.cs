/*
 * Lists the files that could not be added by binding the caller's list straight to ListFile. OK
 * closes the dialog with DialogResult true, and the close button closes it with false.
 */
using System.Collections.Generic;
using System.Windows;

namespace DaltaDor.StaticForm
{
    /// <summary>
    /// 添加失败的文件
    /// </summary>
    public partial class WarningMessage2Window : Window
    {
        public WarningMessage2Window(List<string> fileList)
        {
            InitializeComponent();
            ListFile.ItemsSource = fileList;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
