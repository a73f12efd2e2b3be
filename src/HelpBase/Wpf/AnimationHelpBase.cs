/*
 * Shows a TextBlock and collapses it again after a delay, using a DispatcherTimer so the hide runs
 * on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DaltaDor
{
    public static class AnimationHelpBase
    {
        /// <summary>
        /// 显示文本，seconds 秒后隐藏
        /// </summary>
        public static void ShowAutoHideTextBlock(TextBlock textBlock, int seconds)
        {
            textBlock.Visibility = Visibility.Visible;
            // Each call gets its own timer, and stopping it in the first Tick makes it fire once;
            // with seconds = 3 the text is collapsed three seconds after this call.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                textBlock.Visibility = Visibility.Collapsed;
            };
            timer.Start();
        }
    }
}
