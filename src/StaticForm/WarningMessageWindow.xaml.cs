/*
 * General message dialog. The caller's title and message fill the two text blocks, and the detail
 * text is reachable only as the message's tooltip. OK closes it with DialogResult true, and the
 * close button closes it with false.
 */
using System.Windows;

namespace DaltaDor.StaticForm
{
    public enum WarningMessageType
    {
        Warning
    }

    /// <summary>
    /// 提示窗口
    /// </summary>
    public partial class WarningMessageWindow : Window
    {
        public WarningMessageWindow(WarningMessageType type, string title, string message, string detail)
        {
            InitializeComponent();
            TbkTitle.Text = title;
            TbkMessage.Text = message;
            // The detail is never shown inline, so long text stays out of the layout.
            TbkMessage.ToolTip = detail;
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
