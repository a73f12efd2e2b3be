/*
 * Confirmation dialog for clearing the list. OK sets DialogResult to true and Cancel sets it to
 * false, which also closes the window when it was opened with ShowDialog.
 */
using System.Windows;

namespace DaltaDor.StaticForm
{
    /// <summary>
    /// 清空列表确认
    /// </summary>
    public partial class RemovedFileWindow2 : Window
    {
        public RemovedFileWindow2()
        {
            InitializeComponent();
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
