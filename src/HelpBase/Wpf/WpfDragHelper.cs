/*
 * Lets an elevated WPF window accept files dropped from Explorer through WM_DROPFILES instead of
 * OLE drag and drop. The caller sets HwndSource, then calls AddHook, which opens the message
 * filter, revokes the window's OLE drop target, registers for file drops and installs WndProc. On
 * each drop WndProc fills DropFilePaths and then raises DragDrop, so handlers read the property
 * inside the event. RemoveHook detaches WndProc.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Interop;

namespace IMG360_Compress
{
    /// <summary>
    /// 管理员权限下接收资源管理器拖入的文件（WM_DROPFILES）
    /// </summary>
    public class WpfDragHelper
    {
        private const int WM_DROPFILES = 0x0233;
        private const int WM_COPYDATA = 0x004A;
        private const int WM_COPYGLOBALDATA = 0x0049;
        private const uint MSGFLT_ALLOW = 1;

        [DllImport("shell32.dll")]
        private static extern void DragAcceptFiles(IntPtr hWnd, bool fAccept);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern uint DragQueryFile(IntPtr hDrop, uint iFile, StringBuilder? lpszFile, uint cch);

        [DllImport("shell32.dll")]
        private static extern void DragFinish(IntPtr hDrop);

        [DllImport("ole32.dll")]
        private static extern int RevokeDragDrop(IntPtr hwnd);

        [DllImport("user32.dll")]
        private static extern bool ChangeWindowMessageFilterEx(IntPtr hWnd, uint message, uint action, IntPtr pChangeFilterStruct);

        public HwndSource? HwndSource { get; set; }

        public string[]? DropFilePaths { get; private set; }

        public event EventHandler? DragDrop;

        public void AddHook()
        {
            // With no HwndSource nothing is registered and no drop events will arrive.
            if (HwndSource == null)
            {
                return;
            }
            IntPtr hwnd = HwndSource.Handle;
            // 允许低权限进程（资源管理器）发送拖放消息
            ChangeWindowMessageFilterEx(hwnd, WM_DROPFILES, MSGFLT_ALLOW, IntPtr.Zero);
            ChangeWindowMessageFilterEx(hwnd, WM_COPYDATA, MSGFLT_ALLOW, IntPtr.Zero);
            ChangeWindowMessageFilterEx(hwnd, WM_COPYGLOBALDATA, MSGFLT_ALLOW, IntPtr.Zero);
            // WPF 注册的 OLE 拖放目标会让资源管理器走 OLE 拖放（跨权限被拦截），撤销后才会收到 WM_DROPFILES
            RevokeDragDrop(hwnd);
            // Registering after RevokeDragDrop makes dropped files arrive as WM_DROPFILES in
            // WndProc.
            DragAcceptFiles(hwnd, true);
            HwndSource.AddHook(WndProc);
        }

        public void RemoveHook()
        {
            HwndSource?.RemoveHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DROPFILES)
            {
                // Index 0xFFFFFFFF asks DragQueryFile for the number of dropped files rather than
                // a name.
                uint count = DragQueryFile(wParam, 0xFFFFFFFF, null, 0);
                var paths = new string[count];
                for (uint i = 0; i < count; i++)
                {
                    // With a null buffer the call returns the path length without the terminator,
                    // so one is added; a 20-character path gets capacity 21.
                    var path = new StringBuilder((int)DragQueryFile(wParam, i, null, 0) + 1);
                    DragQueryFile(wParam, i, path, (uint)path.Capacity);
                    paths[i] = path.ToString();
                }
                // DragFinish releases the drop handle, so it comes after every name has been
                // copied out.
                DragFinish(wParam);
                DropFilePaths = paths;
                handled = true;
                // Raised after DropFilePaths is replaced, so handlers see this drop's paths.
                DragDrop?.Invoke(this, EventArgs.Empty);
            }
            // Other messages pass through with handled left false.
            return IntPtr.Zero;
        }
    }
}
