/*
 * One row of the image list: bindable display fields raise change notification through
 * SetProperty, while plain properties carry conversion input and output. FfmpegTaskManager1 reads
 * RealPath, FilePath, OutputFormat and Cts, and writes ConversionState, Progress, IsIndeterminate
 * and OutFilePath. GetHashCodeStr gives the row a stable id.
 */
using System;
using System.Threading;
using Component;

namespace DaltaDor.MvvM.VM.ImageFormatVM
{
    /// <summary>
    /// 列表中的一张图片
    /// </summary>
    public partial class ImageFormatConversionItem : ObservableObject
    {
        private string _fileName = "";
        public string FileName
        {
            get => _fileName;
            set => SetProperty(ref _fileName, value);
        }

        private string _format = "";
        public string Format
        {
            get => _format;
            set => SetProperty(ref _format, value);
        }

        private string _wHValue = "";
        public string WHValue
        {
            get => _wHValue;
            set => SetProperty(ref _wHValue, value);
        }

        private double _progress;
        public double Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        private bool _isIndeterminate;
        public bool IsIndeterminate
        {
            get => _isIndeterminate;
            set => SetProperty(ref _isIndeterminate, value);
        }

        private bool? _isChecked = false;
        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                var last = _isChecked;
                // Last is updated only when the value really changes: going from false to true
                // sets Last to false, and setting true again leaves it there.
                if (SetProperty(ref _isChecked, value))
                {
                    Last = last;
                }
            }
        }

        /// <summary>
        /// 勾选状态变化前的值
        /// </summary>
        public bool? Last { get; set; }

        /// <summary>
        /// Empty until GetHashCodeStr first runs.
        /// </summary>
        public string HashCode { get; set; } = "";

        private string _hashCodeStr = "";
        public string HashCodeStr
        {
            get => _hashCodeStr;
            set => SetProperty(ref _hashCodeStr, value);
        }

        /// <summary>
        /// 生成唯一标识，HashCode 与 HashCodeStr 同值
        /// </summary>
        public string GetHashCodeStr()
        {
            if (string.IsNullOrEmpty(HashCode))
            {
                // The "N" format gives 32 hex digits without hyphens; once set, later calls reuse
                // it instead of creating a new id.
                HashCode = Guid.NewGuid().ToString("N");
            }
            // Assigned on every call, so the first call raises change notification for
            // HashCodeStr.
            HashCodeStr = HashCode;
            return HashCodeStr;
        }

        /// <summary>
        /// FfmpegTaskManager1.Enqueue sets this to 开始转换.
        /// </summary>
        public SwitchingStateType ConversionState { get; set; } = SwitchingStateType.未转换;

        /// <summary>
        /// When null the conversion runs with CancellationToken.None and cannot be cancelled.
        /// </summary>
        public CancellationTokenSource? Cts { get; set; }

        public OutputImageFormatHelpBase? OutputFormat { get; set; }

        public string OutFilePath { get; set; } = "";

        /// <summary>
        /// 实际转换的文件（RAW 解码、livp 解压或缩小后的副本）
        /// </summary>
        public string RealPath { get; set; } = "";

        /// <summary>
        /// Convert names the output after this, or after RealPath when this is empty.
        /// </summary>
        public string FilePath { get; set; } = "";

        public ImageBasicInfo? ImageBasicInfoItem { get; set; }

        public int SourceWidth { get; set; }

        public int SourceHeight { get; set; }

        public long Size { get; set; }

        public byte[]? ImageBuffer { get; set; }
    }
}
