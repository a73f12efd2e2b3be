/*
 * Hosts the application's main window: it sizes itself to the primary screen and, only when the
 * process runs elevated, accepts image files or a folder dropped onto it. On load it starts a
 * named-pipe listener, restores or checks the stored login and membership state, and then places
 * an ImageConverterView in the content host CC. Login state lives in static members of
 * AssemblyInfoHelpBase and SettingsDefaultHelpBase, which the handlers read and overwrite;
 * SetLoginUIViewItem must run after each change so the header matches that state. Most modal
 * dialogs are owned by Pub_Initialize and shown between SetMaskLayer calls that show and then hide
 * the dim layer. Closing either shuts the application down or first shows an offer dialog that can
 * keep the window open.
 */
using IMG360_Compress;
using Newtonsoft.Json;
using DaltaDor.MvvM.Models;
using DaltaDor.MvvM.Views;
using DaltaDor.MvvM.Views.Logins;
using DaltaDor.StaticForm;
using System;
using System.ComponentModel;
using System.IO.Pipes;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Threading.Tasks;
using System.Threading;

namespace DaltaDor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created once in MainWindow_Loaded and reused after that; until it exists, the drop
        /// handler returns without doing anything.
        /// </summary>
        private DaltaDor.MvvM.Views.ImageConverterView? imageConverterView;
        /// <summary>
        /// Set to this instance in the constructor and used as the Owner of the dialogs; each Owner
        /// assignment is wrapped in an empty try/catch, so a failed assignment leaves the dialog
        /// unowned.
        /// </summary>
        public static MainWindow? Pub_Initialize;
        /// <summary>
        /// Read once in the constructor; only when it is true is the drag helper created and hooked
        /// into the window's messages.
        /// </summary>
        private bool IsRunAsAdministrator;

        /// <summary>
        ///WPF 拖动辅助类
        /// </summary>
        public WpfDragHelper? wpfDragHelper { get; set; }
        public int WpfDragHelperIndex { get; set; }
        public MainWindow()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the width and height it computes replace any size
            // set in XAML.
            SetInitialSize();
            Pub_Initialize = this;
            IsRunAsAdministrator = AssemblyInfoHelpBase.IsRunAsAdministrator();
            if (IsRunAsAdministrator)
            {
                wpfDragHelper = new WpfDragHelper();
                // The hook is attached in SourceInitialized because the window handle exists only
                // from then on; before that WindowInteropHelper.Handle would be zero and there
                // would be no HwndSource to hook.
                this.SourceInitialized += (sender, e) =>
                {
                WindowInteropHelper windowInteropHelper = new(this);
                wpfDragHelper.HwndSource = HwndSource.FromHwnd(windowInteropHelper.Handle);
                wpfDragHelper.AddHook();
                };
                // The drop rule: if every dropped path has an allowed image extension, all of them
                // go to AddFile. Otherwise only the first path is used, and only if it is an
                // existing directory. So a drop that mixes images with other files adds nothing
                // unless its first path is a folder.
                wpfDragHelper.DragDrop += (sender, e) =>
                {
                    var DropFilePaths = wpfDragHelper.DropFilePaths;

                    if (DropFilePaths == null || DropFilePaths.Length == 0)
                        return;

                    if (imageConverterView == null)
                        return;

                    // ImageFileFormat is split on ';', and each file is matched as "*" plus its
                    // lower-cased extension; for example "Photo.JPG" becomes "*.jpg", which must
                    // appear in the split list.
                    string[] allowedExtensions = DaltaDor.ImageFormatHelpBase.ImageFileFormat.Split(';');
                    if (DropFilePaths.All(file => allowedExtensions.Contains("*" + System.IO.Path.GetExtension(file).ToLower())))
                    {
                        imageConverterView.AddFile(DropFilePaths);
                    }
                    else
                    {
                        if (!System.IO.Directory.Exists(DropFilePaths[0]))
                            return;
                        imageConverterView.AddFolder(DropFilePaths[0]);
                    }
                };
            }
            this.Loaded += MainWindow_Loaded;
            this.Closed += MainWindow_Closed;

            // Closing decides whether the window may close; Closed only releases the drag hook.
            this.Closing += MainWindow_Closing;
        }

        /// <summary>
        /// When no OpenVipGuid is stored and the user's isreg is not 1 (or there is no user
        /// config), an OpenVIPWindow2 is shown instead of closing. Every other case calls
        /// Application.Shutdown directly.
        /// </summary>
        private void MainWindow_Closing(object? sender, CancelEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid))
            {
                if (AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig?.isreg != 1)
                {
                    SetMaskLayer(Visibility.Visible);
                    OpenVIPWindow2? openVIP = new OpenVIPWindow2(true, 0d, "3001");
                    try
                    {
                        openVIP.Owner = MainWindow.Pub_Initialize;
                    }
                    catch { }
                    // ShutdownChange is the dialog's way to end the program: it closes the dialog
                    // and shuts down the whole application.
                    openVIP.ShutdownChange += () => {
                        openVIP?.Close();
                        System.Windows.Application.Current?.Shutdown();
                    };
                    // Closed fires while ShowDialog is still blocking inside this Closing handler,
                    // so setting e.Cancel here still cancels the pending close and keeps the main
                    // window open.
                    openVIP.Closed += (s, ee) => {
                        SetMaskLayer(Visibility.Collapsed);
                        e.Cancel = true;
                    };
                    openVIP.ShowDialog();
                    SetMaskLayer(Visibility.Collapsed);
                    return;
                }               
            }
            System.Windows.Application.Current?.Shutdown();
        }

        private void MainWindow_Closed(object? sender, EventArgs e)
        {
            // wpfDragHelper is null when the process is not elevated, so there is only a hook to
            // remove in the elevated case.
            if (wpfDragHelper != null)
                wpfDragHelper.RemoveHook();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Set only when the user picks a new login from OutLoginWindow; that path hides the
            // mask itself through BtnLogin_Click, so the mask is hidden below only when this stays
            // false.
            bool tempIsnewLogin = false;
            // Any exception in the load sequence is logged and shown in a message box; the steps
            // after the failing one are skipped, including setting CC.Content.
            try
            {
                //注册消息管道
                StartPipeServer();

                //判断免费用户直接转石post网检测
                if (AssemblyInfoHelpBase.ConfigurationIni.Read_ini("OCPost","Node") != "1" && !string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.ConfigurationIni.Read_ini("OC", "Node"))&&!string.IsNullOrWhiteSpace(HttpHelper.Post360SEMOcpc()))
                {
                    // The three conditions are: OCPost is not yet "1", an OC value is stored, and
                    // the HttpHelper post returns non-blank text. Writing "1" here stops the post
                    // from being sent again on later starts.
                    AssemblyInfoHelpBase.ConfigurationIni.Write_ini("OCPost", "1", "Node");
                }

                // A stored session counts only when code, username and openid are all non-blank;
                // any blank value falls through to the device-code branch below.
                if (!string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig?.code) && !string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig?.username) && !string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig?.openid))
                {
                    SettingsDefaultHelpBase.IsLogin = true;
                    //先检查openid会员
                    LoginStateModel? isVip = AssemblyInfoHelpBase.GetIsVIP(AssemblyInfoHelpBase.UserConfig.openid);
                    // A null reply from GetIsVIP leaves the stored isreg and expiretime unchanged.
                    if (isVip != null)
                    {
                        AssemblyInfoHelpBase.UserConfig.isreg = isVip.isreg;
                        AssemblyInfoHelpBase.UserConfig.expiretime = isVip.expiretime;
                    }
                    if (AssemblyInfoHelpBase.UserConfig != null)
                    {
                        // The occupancy check runs only for an isreg of 1; other users keep the
                        // IsLogin value set above.
                        if (AssemblyInfoHelpBase.UserConfig?.isreg == 1)
                        {
                            //异地登录判断
                            var IsRepeat = HttpHelper.GetIsoccupy(AssemblyInfoHelpBase.UserConfig?.openid??"-1", AssemblyInfoHelpBase.UserConfig?.username ?? "-1",AssemblyInfoHelpBase.UserConfig?.logintype??"-1");
                            // The server reply is compared as text, so only a value whose ToString
                            // is exactly "1" counts as occupied.
                            if (IsRepeat != null && IsRepeat.ToString() == "1")
                            {
                                //服务器显示 占用 退出当前账号 退出会员
                                btnOutLogin_Click(null,null);

                                // btnOutLogin_Click, just called with null arguments, writes a
                                // blanked config and clears the static login state. If an
                                // OpenVipGuid is stored, it shows LoginWindow instead.
                                SetMaskLayer(Visibility.Visible);
                                OutLoginWindow outLogin = new OutLoginWindow();
                                try
                                {
                                    outLogin.Owner = MainWindow.Pub_Initialize;
                                }
                                catch { }
                                // Choosing a new login marks tempIsnewLogin and runs
                                // BtnLogin_Click. Because the user config was just cleared, that
                                // opens LoginWindow, which hides the mask when it closes.
                                outLogin.OnNewLogChange += () =>
                                {
                                    tempIsnewLogin = true;
                                    BtnLogin_Click(null, null);
                                };
                                outLogin.ShowDialog();
                                if (!tempIsnewLogin)
                                {
                                    SetMaskLayer(Visibility.Collapsed);
                                }
                            }
                            else//服务器显示 不占用
                            {
                                //服务器显示当前账号的状态  标记
                                LoginStateModel? userinfo = AssemblyInfoHelpBase.GetUserInfo(AssemblyInfoHelpBase.UserConfig.openid??"-1", AssemblyInfoHelpBase.UserConfig.username??"-1", AssemblyInfoHelpBase.UserConfig.logintype??"-1");
                                // A null user-info reply sets IsLogin to false, and
                                // SetLoginUIViewItem then leaves the header untouched.
                                if (userinfo != null)
                                {
                                    SettingsDefaultHelpBase.IsLogin = true;
                                    AssemblyInfoHelpBase.UserConfig.isreg = userinfo.isreg;
                                    AssemblyInfoHelpBase.UserConfig.expiretime = userinfo.expiretime;
                                }
                                else
                                {
                                    SettingsDefaultHelpBase.IsLogin = false;
                                }
                            }
                        }
                    }
                    // Refreshes the header from the state settled above; it does nothing when
                    // IsLogin ended up false.
                    SetLoginUIViewItem();
                }
                else
                {
                    //检查是否有上次的设备码
                    LoginStateModel? isVip = AssemblyInfoHelpBase.GetIsVIP(AssemblyInfoHelpBase.GlobaOpenVipGuid);
                    // With no usable stored session, the device GUID is looked up instead. Only an
                    // isreg of 1 creates a logged-in config; any other reply leaves the user
                    // logged out.
                    if (isVip != null)
                    {
                        if (isVip.isreg == 1)
                        {
                            // The new config uses the device GUID as both username and openid and
                            // sets logintype to "4"; SetLoginUIViewItem later shortens usernames
                            // only for that login type.
                            UserConfingModel config = AssemblyInfoHelpBase.UserConfig = new UserConfingModel()
                            {
                                username = AssemblyInfoHelpBase.GlobaOpenVipGuid,
                                logintype = "4",
                                openid = AssemblyInfoHelpBase.GlobaOpenVipGuid,
                                code = AssemblyInfoHelpBase.DeviceCode,
                                isreg = 1,
                                expiretime = null
                            };
                            SettingsDefaultHelpBase.IsLogin = true;
                            //保存登录信息
                            UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(JsonConvert.SerializeObject(config)));

                            //写入indo
                            OpenVipGuidHelperBase.SetOpenVipGuidData(AssemblyInfoHelpBase.GlobaOpenVipGuid);
                            // Setting OpenVipGuid here also makes the check just below open
                            // LoginWindow right away.
                            SettingsDefaultHelpBase.OpenVipGuid = AssemblyInfoHelpBase.GlobaOpenVipGuid;
                            SetLoginUIViewItem();
                        }
                    }
                }
                //如果免费用户
                if (!string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid))
                {
                    // Runs whenever an OpenVipGuid is stored, whichever branch ran above; the
                    // header is refreshed after the dialog closes, because the dialog may change
                    // the login.
                    SetMaskLayer(Visibility.Visible);
                    LoginWindow loginWindow = new LoginWindow();
                    try
                    {
                        loginWindow.Owner = MainWindow.Pub_Initialize;
                    }
                    catch { }
                    loginWindow.ShowDialog();
                    SetLoginUIViewItem();
                    SetMaskLayer(Visibility.Collapsed);
                }

                if (imageConverterView == null)
                    imageConverterView = new DaltaDor.MvvM.Views.ImageConverterView();
                CC.Content = imageConverterView;
            }
            catch (Exception ex)
            {
                DaltaDor.LogHelpBase.LogException(ex, "error_log");
                MessageBox.Show(ex.Message, "加载错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        /// <summary>
        /// 启动从360图库打开的消息通讯管道
        /// </summary>
        private void StartPipeServer()
        {
            // A LongRunning task gets its own thread, which WaitForConnection can block
            // indefinitely. Each loop pass serves a single client and then builds a new server,
            // until App._cancellationTokenSource is cancelled.
            Task.Factory.StartNew(() =>
            {
                while (!App._cancellationTokenSource.IsCancellationRequested)
                {
                    try
                    {
                        // 创建安全设置，允许当前用户访问管道
                        var pipeSecurity = new PipeSecurity();
                        var currentUser = WindowsIdentity.GetCurrent().User;
                        // With no user SID, no rule is added, and the pipe is created with an
                        // empty security object.
                        if (currentUser != null)
                            pipeSecurity.AddAccessRule(new PipeAccessRule(currentUser,
                                PipeAccessRights.FullControl,
                                AccessControlType.Allow));
                        // Settings: one server instance at a time, inbound only, byte mode, and
                        // buffers of 1024 * 64 = 65536 bytes each way.
                        using (var pipeServer = new NamedPipeServerStream(
                                App.PipeName,
                                PipeDirection.In,
                                1,
                                PipeTransmissionMode.Byte,
                                PipeOptions.Asynchronous | PipeOptions.WriteThrough,
                                inBufferSize: 1024 * 64,
                                outBufferSize: 1024 * 64,
                                pipeSecurity))
                        {
                            pipeServer.WaitForConnection();
                            using (var reader = new StreamReader(pipeServer))
                            {
                                // Only the first line is read. Any text other than "Activate" is
                                // ignored, and the connection is dropped when the using blocks
                                // end.
                                var message = reader.ReadLine();
                                if (message == "Activate")
                                {
                                    // 在主线程执行WPF操作
                                    Dispatcher.Invoke(() => Win32_WindowHandle.ShowWindow(this));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A pipe error ends only this pass; the loop waits a second and serves
                        // the next client.
                        LogHelpBase.LogException(ex, "error_log");
                        App._cancellationTokenSource.Token.WaitHandle.WaitOne(1000);
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// The defaults are sizes in device-independent pixels. Multiplying by the scale and later
        /// dividing by it leaves the size unchanged, unless it was clamped to the screen in
        /// between.
        /// </summary>
        private void SetInitialSize(double desiredWidthDip = 1030, double desiredHeightDip = 652)
        {
            // 获取当前DPI缩放比例
            PresentationSource source = PresentationSource.FromVisual(this);
            // If the window has no presentation source yet, both scales stay 1.0 and the sizes are
            // used as given.
            double scaleX = 1.0, scaleY = 1.0;
            if (source != null)
            {
                scaleX = source.CompositionTarget.TransformToDevice.M11;
                scaleY = source.CompositionTarget.TransformToDevice.M22;
            }

            // 计算用户期望的物理像素尺寸
            double desiredPhysicalWidth = desiredWidthDip * scaleX;
            double desiredPhysicalHeight = desiredHeightDip * scaleY;

            // 获取屏幕物理分辨率（注意：这只是主显示器的物理分辨率）
            double screenWidthPhys = SystemParameters.PrimaryScreenWidth * scaleX;
            double screenHeightPhys = SystemParameters.PrimaryScreenHeight * scaleY;

            // 若期望尺寸超出屏幕可用范围，则适当缩放（保证窗口不会超出屏幕）
            if (desiredPhysicalWidth > screenWidthPhys)
                desiredPhysicalWidth = screenWidthPhys * 0.9;
            // Example at scale 1.0 on a screen 1000 units wide: 1030 exceeds 1000, so the width
            // becomes 1000 * 0.9 = 900. A 652 height on a 1080-high screen fits and is kept.
            if (desiredPhysicalHeight > screenHeightPhys)
                desiredPhysicalHeight = screenHeightPhys * 0.9;

            // 设置窗口尺寸，注意：
            // 由于WPF使用的DIP坐标，需要将物理尺寸除以当前缩放比例
            this.Width = desiredPhysicalWidth / scaleX;
            this.Height = desiredPhysicalHeight / scaleY;

            // 居中启动
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// 阴影辅助控件
        /// </summary>
        /// <param name="visible"></param>
        public void SetMaskLayer(Visibility visible)
        {
            try
            {
                // Runs through MaskLayer's dispatcher, so the pipe thread or a timer task may call
                // this; every exception is swallowed.
                MaskLayer.Dispatcher.Invoke(() => { 
                    MaskLayer.Visibility = visible;
                });
            }
            catch { 
            
            }
        }

        /// <summary>
        /// 读取登录状态更新UI显示
        /// </summary>
        public void SetLoginUIViewItem()
        {
            // The method changes nothing when there is no user config or IsLogin is false; callers
            // rely on that after a failed login.
            if (AssemblyInfoHelpBase.UserConfig != null&& SettingsDefaultHelpBase.IsLogin)
            {
                var uconfig = AssemblyInfoHelpBase.UserConfig;
                TbkUserName.Text = AssemblyInfoHelpBase.UserConfig.username;
                BtnLogin.Content = AssemblyInfoHelpBase.UserConfig.username;
                if (uconfig.isreg == 1)
                {
                    RunVipService.Text = "已开通";
                    // A missing or blank expiry shows the same text as the service status instead
                    // of a date.
                    if (uconfig.expiretime == null||string.IsNullOrWhiteSpace(uconfig.expiretime?.ToString()??""))
                    {
                        RunVipMaturityTime.Text = "已开通";
                    }
                    else
                    {
                        RunVipMaturityTime.Text = uconfig.expiretime?.ToString()??"已开通";
                    }
                    BtnOpenVipVis.Visibility = Visibility.Collapsed;

                    // The colours come from application resources; `as Brush` gives null if a
                    // resource key holds something other than a Brush.
                    RunVipMaturityTime.Foreground = Application.Current.FindResource("VipBrush6") as Brush;
                    RunVipService.Foreground = Application.Current.FindResource("VipBrush6") as Brush;
                }
                else
                {
                    RunVipService.Text = "未开通";
                    RunVipMaturityTime.Text = "无";
                    BtnOpenVipVis.Visibility = Visibility.Visible;
                    RunVipMaturityTime.Foreground = Application.Current.FindResource("FontMasterBrush") as Brush;
                    RunVipService.Foreground = Application.Current.FindResource("FontMasterBrush") as Brush;
                }

                if (uconfig.logintype == "2")
                {
                    try
                    {
                        LoginImagePath.Source = new BitmapImage(new Uri($"pack://application:,,,/Images/UserHead.png"));
                    }
                    catch { 
                        LoginImagePath.Source = new BitmapImage(new Uri($"pack://application:,,,/Images/UserHead.png"));
                    }
                }
                else
                {
                    LoginImagePath.Source = new BitmapImage(new Uri($"pack://application:,,,/Images/UserHead.png"));
                }
                //游客页面的登录按钮截断处理
                if (uconfig.logintype == "4")
                {
                    // For logintype "4" the button keeps only the first five characters of
                    // usernames six or more characters long; for example "ABCDEFGH" becomes
                    // "ABCDE", while a five-character name stays whole.
                    if (AssemblyInfoHelpBase.UserConfig.username?.Length>=6) {
                        BtnLogin.Content = AssemblyInfoHelpBase.UserConfig.username.Substring(0,5);
                    }
                }

                TbkUserOpenId.Text = uconfig.openid;
                // The button's Tag carries the avatar image, so the button template can show it.
                BtnLogin.Tag = LoginImagePath.Source;

                if (uconfig.expiretime != null)
                {
                    // The server is asked about expiry only when the stored expiretime parses as a
                    // DateTime; text that does not parse skips this whole check.
                    if (DateTime.TryParse(uconfig.expiretime?.ToString(), out var expireTime))
                    {
                        {
                            //获取并显示新的到期时间
                            string expireDate = HttpHelper.GetExpireDate(uconfig.openid, AssemblyInfoHelpBase.Ptype);
                            // Unless the trimmed, lower-cased reply equals the fixed marker
                            // string, an expiry dialog is shown with that reply.
                            if (expireDate.ToLower().Trim() != "pdf360_null")
                            {
                                SetMaskLayer(Visibility.Visible);
                                VIPExpiredWindow vIPExpired = new VIPExpiredWindow(expireDate);

                                // Accepting the expiry dialog opens OpenVIPWindow, whose Closed
                                // handler hides the mask; declining hides it at once.
                                if (vIPExpired.ShowDialog() == true)
                                {
                                    OpenVIPWindow openVIP = new OpenVIPWindow(0d);
                                    try
                                    {
                                        openVIP.Owner = MainWindow.Pub_Initialize;
                                    }
                                    catch { }
                                    openVIP.Closed += (s, e) =>
                                    {
                                        SetMaskLayer(Visibility.Collapsed);
                                    };
                                    openVIP.ShowDialog();
                                }
                                else
                                {
                                    SetMaskLayer(Visibility.Collapsed);
                                }
                            }
                        }
                    }
                }


                // With an OpenVipGuid stored, the bind button replaces the logout button;
                // otherwise logout is shown.
                if (!string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid))
                {
                    btnBingDing.Visibility = Visibility.Visible;
                    btnOutLogin.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btnBingDing.Visibility = Visibility.Collapsed;
                    btnOutLogin.Visibility = Visibility.Visible;
                }            
            }
        }

        private void Button_OpenVipVisClick(object sender, RoutedEventArgs e)
        {
            try
            {
                SetMaskLayer(Visibility.Visible);
                // The mask is shown before this dialog, but this handler does not hide it
                // afterwards.
                OpenVIPWindow openVIP = new OpenVIPWindow(0d);
                try
                {
                    openVIP.Owner = MainWindow.Pub_Initialize;
                }
                catch { }
                openVIP.ShowDialog();
            }
            catch
            {

            }

        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void BtnMaximize_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the window between Maximized and Normal; a minimized window goes to
            // Maximized.
            this.WindowState = this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same rule as MainWindow_Closing. The mask is hidden by the dialog's Closed
            // handler, and the window stays open unless ShutdownChange fires.
            if (string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid))
            {
                if (AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig?.isreg != 1)
                {
                    SetMaskLayer(Visibility.Visible);
                    OpenVIPWindow2? openVIP = new OpenVIPWindow2(true, 0d, "3001");
                    try
                    {
                        openVIP.Owner = MainWindow.Pub_Initialize;
                    }
                    catch { }
                    openVIP.ShutdownChange += () => {
                        openVIP?.Close();
                        System.Windows.Application.Current?.Shutdown();
                    };
                    openVIP.Closed += (s, ee) => {
                        SetMaskLayer(Visibility.Collapsed);                       
                    };
                    openVIP.ShowDialog();
                    return;
                }
            }
            System.Windows.Application.Current?.Shutdown();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove can throw, for example when the left button is not pressed; the
                // exception is ignored and the window simply does not move.
                DragMove();
            }
            catch { }
        }

        private void btnCopyText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Clipboard.SetDataObject(TbkUserOpenId.Text);
                // The confirmation text block is shown for 3 seconds after the copy succeeds; a
                // failed copy shows nothing.
                AnimationHelpBase.ShowAutoHideTextBlock(TbkCopMsg, 3);
            }
            catch { 
            
            }
        }

        private void btnBingDing_Click(object sender, RoutedEventArgs e)
        {
            // Acts only with an OpenVipGuid stored, opening LoginWindow; otherwise the button just
            // hides itself.
            if (!string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid))
            {
                SetMaskLayer(Visibility.Visible);
                LoginWindow login = new();
                try
                {
                    login.Owner = MainWindow.Pub_Initialize;
                }
                catch { }
                login.ShowDialog();
                SetLoginUIViewItem();
                SetMaskLayer(Visibility.Collapsed);
                return;
            }
            btnBingDing.Visibility = Visibility.Collapsed;
        }

        private void btnOutLogin_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid))
            {
                SetMaskLayer(Visibility.Visible);
                LoginWindow login = new();
                try
                {
                    login.Owner = MainWindow.Pub_Initialize;
                }
                catch { }
                login.ShowDialog();
                SetLoginUIViewItem();
                SetMaskLayer(Visibility.Collapsed);
                return;
            }

            // The saved config is blanked but keeps the previous logintype, with isreg set to 0.
            // OutLogin then clears the static copy in memory.
            UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(JsonConvert.SerializeObject(new UserConfingModel()
            {
                username = string.Empty,
                logintype = AssemblyInfoHelpBase.UserConfig?.logintype,
                openid = string.Empty,
                code = string.Empty,
                isreg = 0,
                expiretime = null
            })));
            OutLogin();
            popupVipInfo.IsOpen = false;
        }
        private void OutLogin()
        {
            //清空静态记录
            AssemblyInfoHelpBase.UserConfig = null;
            SettingsDefaultHelpBase.IsLogin = false;
            BtnLogin.Content = "登录";
            BtnLogin.Tag = "pack://application:,,,/Images/NotLogin.png";
            BtnOpenVipVis.Visibility = Visibility.Visible;
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // No config or a blank openid means not logged in, so the login dialog is shown
                // instead of the membership popup.
                if (AssemblyInfoHelpBase.UserConfig == null || string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig.openid))
                {
                    SetMaskLayer(Visibility.Visible);
                    LoginWindow login = new();
                    try
                    {
                        login.Owner = MainWindow.Pub_Initialize;
                    }
                    catch { }
                    login.ShowDialog();
                    SetLoginUIViewItem();
                    SetMaskLayer(Visibility.Collapsed);
                    return;
                }

                // isreg 0 selects the first set of texts and 1 the second; any other value keeps
                // the previous texts.
                if (AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig.isreg == 0)
                {
                    tbxPopupTitme.Text = "开通会员尊享特权";
                    btnPopupOpenVIP.Content = "开通会员";
                }
                else if (AssemblyInfoHelpBase.UserConfig?.isreg == 1)
                {
                    tbxPopupTitme.Text = "会员尊享特权";
                    btnPopupOpenVIP.Content = "续费";
                }

                // Each click toggles the popup, so a second click closes it.
                popupVipInfo.IsOpen = !popupVipInfo.IsOpen;
            }
            catch (Exception ex)
            {
                DaltaDor.LogHelpBase.LogException(ex, "error_log");
            }

        }
        /// <summary>
        /// Seconds left before BtnRefresh is enabled again; it is written by the background
        /// countdown task.
        /// </summary>
        public int RefreshCountdown { get; private set; } = 180;
        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // If the refresh fails, the button is locked for the countdown; if it succeeds, the
            // header is redrawn.
            if (!AssemblyInfoHelpBase.GetUserVIPAndSetUserData())
            {
                //重新开始执行180秒倒计时显示
                RefreshCountdown = 180;
                BtnRefresh.IsEnabled = false;
                Task.Factory.StartNew(() =>
                {
                    // The pre-decrement runs the loop 179 times from 180 (179 down to 1), so the
                    // button stays disabled for about 179 seconds.
                    while (--RefreshCountdown > 0)
                    {
                        // 使用线程睡眠
                        System.Threading.Thread.Sleep(1000);
                    }

                    // 确保在UI线程中修改按钮状态
                    BtnRefresh.Dispatcher.Invoke(() => BtnRefresh.IsEnabled = true);
                });
            }
            else
            {
                SetLoginUIViewItem();
            }
        }

        private void BtnAuthority_Click(object sender, RoutedEventArgs e)
        {
            var url = DaltaDor.AssemblyInfoHelpBase.OfficialWebsite;
            // Opens the OfficialWebsite address through LinkHelperBase.
            LinkHelperBase.OpenLink(url);
        }
        private void btnAI_MouseEnter(object sender, MouseEventArgs e)
        {
            // The AI popup is open only while the pointer is over the button; MouseLeave closes it
            // again.
            PopupAI.IsOpen = true;
        }

        private void btnAI_MouseLeave(object sender, MouseEventArgs e)
        {
            PopupAI.IsOpen = false;

        }
        /// <summary>
        /// This and the three link handlers below differ only in the fixed address passed to
        /// LinkHelperBase.OpenLink.
        /// </summary>
        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var url = "https://baoku.360.cn/soft/show/appid/2000008225";
            LinkHelperBase.OpenLink(url);
        }

        private void TbxLink2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var url = "https://baoku.360.cn/soft/show/appid/2000008224";
            LinkHelperBase.OpenLink(url);
        }

        private void TbxLink3_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var url = "https://baoku.360.cn/soft/show/appid/2000008201";
            LinkHelperBase.OpenLink(url);
        }

        private void TbxLink4_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var url = "https://baoku.360.cn/soft/show/appid/600001399";
            LinkHelperBase.OpenLink(url);
        }
    }
}
