/*
 * Add panel shown while the list is empty. A left click opens the image file dialog and passes the
 * chosen paths to OnOpenFileChanged subscribers.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace DaltaDor.UC
{
    /// <summary>
    /// 列表为空时的添加面板
    /// </summary>
    public partial class EmptyUC : UserControl
    {
        public EmptyUC()
        {
            InitializeComponent();
        }

        public event Action<string[]>? OnOpenFileChanged;

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var openFileArray = ImageFormatHelpBase.OpenFileImageDialog();
            // A cancelled dialog (null) or an empty choice raises nothing.
            if (openFileArray == null || openFileArray.Length == 0)
            {
                return;
            }
            OnOpenFileChanged?.Invoke(openFileArray);
        }
    }
}
