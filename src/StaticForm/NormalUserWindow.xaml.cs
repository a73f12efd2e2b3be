/*
 * Dialog shown after conversion that can open the output folder or the membership window; members
 * do not see the membership prompt. Each button ends the dialog through DialogResult, which is
 * true only when the membership window was opened.
 */
using System;
using System.Windows;

namespace DaltaDor.StaticForm
{
    /// <summary>
    /// 转换完成窗口
    /// </summary>
    public partial class NormalUserWindow : Window
    {
        private readonly string outFilePath;

        public NormalUserWindow(string outFilePath)
        {
            InitializeComponent();
            this.outFilePath = outFilePath;
            // 会员不显示开通会员
            if (AssemblyInfoHelpBase.UserConfig?.isreg == 1)
            {
                // isreg 1 in the current UserConfig counts as a member; a null config keeps the
                // prompt visible.
                TbkVIP.Visibility = Visibility.Collapsed;
                btnOpenVIP.Visibility = Visibility.Collapsed;
            }
        }

        public event Action? OnOpenVIPChanged;
        public event Action? OnCloseVIPChanged;

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            OnCloseVIPChanged?.Invoke();
            // DialogResult false closes the window after OnCloseVIPChanged has run.
            this.DialogResult = false;
        }

        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            // FileHelpBase.OpenFolderProcessStart receives the output file path.
            FileHelpBase.OpenFolderProcessStart(outFilePath);
            this.DialogResult = false;
        }

        private void btnOpenVIP_Click(object sender, RoutedEventArgs e)
        {
            OnOpenVIPChanged?.Invoke();
            // Opened modeless so it outlives this dialog, which closes below with DialogResult
            // true.
            OpenVIPWindow openVIPWindow = new OpenVIPWindow(0);
            try
            {
                // Any exception from setting the owner is ignored and the window opens without
                // one.
                openVIPWindow.Owner = MainWindow.Pub_Initialize;
            }
            catch { }
            // Reactivates the main window when the membership window closes.
            openVIPWindow.Closed += (s, ee) => MainWindow.Pub_Initialize?.Activate();
            openVIPWindow.Show();
            this.DialogResult = true;
        }
    }
}
