/*
 * Runs image conversions one at a time on the thread pool with ImageMagick. Enqueue counts the
 * item, marks it started and chains a Run onto the previous task, so items convert in enqueue
 * order. Run picks the success, cancel or error event from how Convert ends, decrements the
 * counter and then raises that event. Convert loads RealPath, applies orientation, scale, icon
 * size, quality and DPI, and writes a uniquely named file into SaveFilePath.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ImageMagick;

namespace DaltaDor.MvvM.VM.ImageFormatVM
{
    /// <summary>
    /// 转换队列：后台逐个转换，事件在后台线程触发
    /// </summary>
    public static class FfmpegTaskManager1
    {
        /// <summary>
        /// 排队中与转换中的数量
        /// </summary>
        public static int activeTasks;

        public static event Action<ImageFormatConversionItem>? OnSuccessChanged;
        public static event Action<ImageFormatConversionItem>? OnErrorChanged;
        public static event Action<ImageFormatConversionItem>? OnCancelTheTaskChanged;

        private static readonly object _lock = new object();
        private static Task _last = Task.CompletedTask;

        public static void Enqueue(ImageFormatConversionItem item)
        {
            // Counted before queuing, so the count is never low while an item waits; Run
            // decrements it once per item.
            Interlocked.Increment(ref activeTasks);
            //排队时即为转换中，转换完成前不能移除
            item.ConversionState = SwitchingStateType.开始转换;
            lock (_lock)
            {
                // ContinueWith runs whether or not the previous task faulted, and Run catches its
                // own exceptions, so one failing item never blocks the ones behind it.
                _last = _last.ContinueWith(_ => Run(item), TaskScheduler.Default);
            }
        }

        private static void Run(ImageFormatConversionItem item)
        {
            Action<ImageFormatConversionItem>? done;
            try
            {
                var token = item.Cts?.Token ?? CancellationToken.None;
                // An item cancelled while still waiting in the queue ends here and raises the
                // cancel event without loading the file.
                token.ThrowIfCancellationRequested();
                item.IsIndeterminate = true;
                item.Progress = 0;
                item.OutFilePath = Convert(item, token);
                done = OnSuccessChanged;
            }
            catch (OperationCanceledException)
            {
                done = OnCancelTheTaskChanged;
            }
            catch (Exception ex)
            {
                LogHelpBase.LogException(ex, "error_log");
                done = OnErrorChanged;
            }
            // Decremented before the event, so the handler for the last queued item sees 0.
            Interlocked.Decrement(ref activeTasks);
            // A throwing handler is logged instead of escaping, so the chain's tasks do not fault.
            try
            {
                done?.Invoke(item);
            }
            catch (Exception ex)
            {
                LogHelpBase.LogException(ex, "error_log");
            }
        }

        private static string Convert(ImageFormatConversionItem item, CancellationToken token)
        {
            var output = item.OutputFormat!;
            var ext = output.CmbDCGSItem.Value;
            // The extension string selects the format ignoring case, e.g. "jpg" gives
            // MagickFormat.Jpg; an unknown extension throws and the item goes to the error event.
            var format = (MagickFormat)Enum.Parse(typeof(MagickFormat), ext, true);
            using var image = new MagickImage(item.RealPath);
            token.ThrowIfCancellationRequested();
            image.AutoOrient();
            // 0 and 100 both leave the size unchanged; 50 halves width and height.
            if (output.ScalePercent > 0 && output.ScalePercent != 100)
            {
                image.Resize(new Percentage(output.ScalePercent));
            }
            // ICO 最大 256x256
            if (format == MagickFormat.Ico && (image.Width > 256 || image.Height > 256))
            {
                // Applied after scaling; ImageMagick keeps the aspect ratio, so 1024x512 becomes
                // 256x128.
                image.Resize(256, 256);
            }
            if (output.Quality > 0)
            {
                image.Quality = (uint)output.Quality;
            }
            // A missing or non-numeric DPI choice is skipped and the source density kept.
            if (int.TryParse(output.CmbDpiItem?.Value, out int dpi) && dpi > 0)
            {
                image.Density = new Density(dpi, dpi, DensityUnit.PixelsPerInch);
            }
            token.ThrowIfCancellationRequested();

            var folder = AssemblyInfoHelpBase.SaveFilePath;
            Directory.CreateDirectory(folder);
            // The output takes FilePath's name, falling back to RealPath, so a converted copy is
            // still named after the file the user added.
            var name = Path.GetFileNameWithoutExtension(string.IsNullOrEmpty(item.FilePath) ? item.RealPath : item.FilePath);
            var outPath = Path.Combine(folder, name + "." + ext);
            // Taken names get a counter: if photo.png exists, photo(1).png is tried, then
            // photo(2).png.
            for (int i = 1; File.Exists(outPath); i++)
            {
                outPath = Path.Combine(folder, name + "(" + i + ")." + ext);
            }
            image.Write(outPath, format);
            // Cancellation during the write deletes the finished file before throwing, so a
            // cancelled item leaves no output.
            if (token.IsCancellationRequested)
            {
                File.Delete(outPath);
                token.ThrowIfCancellationRequested();
            }
            return outPath;
        }
    }
}
