/*
 * Lists the files that were already in the list by binding the caller's list straight to ListFile.
 * OK closes the dialog with DialogResult true, and the close button closes it with false.
 */
using System.Collections.Generic;
using System.Windows;

namespace DaltaDor.StaticForm
{
    /// <summary>
    /// 已在列表中的文件
    /// </summary>
    public partial class WarningMessage3Window : Window
    {
        public WarningMessage3Window(List<string> fileList)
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
