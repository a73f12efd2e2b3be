/*
 * Progress window for adding files: SetIndexData starts an entry with title, status and total,
 * SetData updates the file name, bar and counter, and the cancel button only raises
 * OnCancelChanged.
 */
using System;
using System.IO;
using System.Windows;

namespace DaltaDor.StaticForm
{
    /// <summary>
    /// 添加文件进度窗口，由调用方关闭
    /// </summary>
    public partial class AddFileProgressWindow : Window
    {
        private int total;

        public AddFileProgressWindow()
        {
            InitializeComponent();
        }

        public event Action? OnCancelChanged;

        public void SetIndexData(string title, string file, string status, int total, int index)
        {
            this.total = total;
            TbkTitle.Text = title;
            TbkStatus.Text = status;
            // Progress resets to 0; with total 10 and index 3 the counter shows "3/10".
            SetData(file, 0, index);
        }

        public void SetData(string file, double percent, int index)
        {
            // Only the file name part of the path is shown.
            TbkFileName.Text = Path.GetFileName(file);
            PrgFile.Value = percent;
            // Uses the total from the last SetIndexData, or 0 if there was none yet.
            TbkIndex.Text = $"{index}/{total}";
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            OnCancelChanged?.Invoke();
        }
    }
}
