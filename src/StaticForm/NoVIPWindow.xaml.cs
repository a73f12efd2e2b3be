/*
 * Shows a membership prompt with three exits, each raising its own event and then closing the
 * dialog through DialogResult. The constructor sizes the window and stores the continue-button
 * label, which reaches the button only when Loaded fires. Choosing membership returns true and
 * opens an OpenVIPWindow whose closing reactivates the main window; the other buttons return
 * false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace DaltaDor.StaticForm
{
    public partial class NoVIPWindow : Window
    {
        public string Btncontinue
        {
            get;
            set;
        }

        public NoVIPWindow(string btncontinue = "继续试用")
        {
            InitializeComponent();
            this.SetInitialSize(650, 595);
            this.Loaded += NoVIPWindow_Loaded;
            this.Btncontinue = btncontinue;
            // Only this exact label also replaces the prompt text; any other label keeps the
            // markup's text.
            if (btncontinue == "再想想")
            {
                this.run.Text = "您的试用次数已用完 开通会员畅享全部功能特权";
            }
        }
        public event Action ShutdownSysEven;
        public event Action CloseChangeEven;
        public event Action ContinueChangeEven;
        public event Action VIPChangeEven;
        private void NoVIPWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Win32_WindowHandle.CenterWindowToTarget(this, 0);
            // Copied here rather than in the constructor, so a Btncontinue value set after
            // construction but before loading still shows.
            this.btnContinue.Content = Btncontinue;
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            // Subscribers run before DialogResult closes the dialog.
            this.ShutdownSysEven?.Invoke();
            this.DialogResult = false;
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            this.ContinueChangeEven?.Invoke();
            this.DialogResult = false;
        }

        private void btnOpenVIP_Click(object sender, RoutedEventArgs e)
        {
            VIPChangeEven?.Invoke();
            OpenVIPWindow openVIPWindow = new OpenVIPWindow(0);
            try
            {
                openVIPWindow.Owner = MainWindow.Pub_Initialize;
            }
            catch { }

            openVIPWindow.Closed += OpenVIP_Closed;
            // Show is non-modal, so this dialog closes straight after opening the membership
            // window instead of waiting for it.
            openVIPWindow.Show();
            this.DialogResult = true;
        }
        private void OpenVIP_Closed(object sender, EventArgs e)
        {
            MainWindow.Pub_Initialize.Activate();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left button is pressed; that exception is ignored.
                DragMove();
            }
            catch {

            }
        }

        private void SetInitialSize(double desiredWidthDip = 650, double desiredHeightDip = 595)
        {
            // 获取 DPI 缩放（当前显示器）
            double horizontalScale = 1.0;
            double verticalScale = 1.0;
            // FromVisual returns null before the window has a handle, as when called from the
            // constructor, so both scales then stay 1.0.
            var source = PresentationSource.FromVisual(this);
            if (source != null)
            {
                horizontalScale = source.CompositionTarget.TransformToDevice.M11;
                verticalScale = source.CompositionTarget.TransformToDevice.M22;
            }

            // 换算成物理像素
            double targetWidthPx = desiredWidthDip * horizontalScale;
            double targetHeightPx = desiredHeightDip * verticalScale;
            double screenWidthPx = SystemParameters.PrimaryScreenWidth * horizontalScale;
            double screenHeightPx = SystemParameters.PrimaryScreenHeight * verticalScale;

            // 防止尺寸过大（例如窗口高度超出屏幕）
            if (targetWidthPx > screenWidthPx) targetWidthPx = screenWidthPx * 0.9;
            if (targetHeightPx > screenHeightPx) targetHeightPx = screenHeightPx * 0.9;

            // 设置窗口尺寸（换算回 DIP 单位）
            this.Width = targetWidthPx / horizontalScale;
            this.Height = targetHeightPx / verticalScale;

            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
        }

    }
}
