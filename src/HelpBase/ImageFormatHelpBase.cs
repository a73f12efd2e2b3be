/*
 * Image format lists and Magick.NET helpers. The extension strings feed file dialogs and filters,
 * and DCGSArray and DPIArray feed output option lists. The methods read image dimensions, make a
 * downscaled PNG copy in a temp folder, or run the external dcraw tool to turn a RAW file into a
 * TIFF. Failures return null or an empty string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ImageMagick;

namespace DaltaDor
{
    /// <summary>
    /// 图片基本信息
    /// </summary>
    public class ImageBasicInfo
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }

    /// <summary>
    /// 图片格式相关
    /// </summary>
    public static partial class ImageFormatHelpBase
    {
        /// <summary>
        /// 需要 dcraw 解码的 RAW 格式
        /// </summary>
        public static string ImageFileDcrawFormat => "*.dng;*.cr2;*.crw;*.nef;*.nrw;*.arw;*.srf;*.sr2;*.orf;*.rw2;*.raf;*.pef;*.srw;*.3fr;*.erf;*.kdc;*.dcr;*.mrw;*.x3f";

        /// <summary>
        /// 可添加的全部格式
        /// </summary>
        public static string ImageFileFormat => "*.jpg;*.jpeg;*.jfif;*.png;*.bmp;*.gif;*.tif;*.tiff;*.webp;*.ico;*.heic;*.heif;*.avif;*.tga;*.psd;*.livp;" + ImageFileDcrawFormat;

        /// <summary>
        /// RAW 解码工作目录
        /// </summary>
        public static string ImageFileDcrawPath => Path.Combine(Path.GetTempPath(), AssemblyInfoHelpBase.Title, "dcraw");

        /// <summary>
        /// 输出格式
        /// </summary>
        public static List<GlobalComboBox> DCGSArray { get; } = new List<GlobalComboBox>
        {
            new GlobalComboBox("JPG", "jpg"),
            new GlobalComboBox("PNG", "png"),
            new GlobalComboBox("BMP", "bmp"),
            new GlobalComboBox("GIF", "gif"),
            new GlobalComboBox("TIFF", "tif"),
            new GlobalComboBox("WEBP", "webp"),
            new GlobalComboBox("ICO", "ico")
        };

        /// <summary>
        /// Name and Value carry the same number as text.
        /// </summary>
        public static List<GlobalComboBox> DPIArray { get; } = new List<GlobalComboBox>
        {
            new GlobalComboBox("72", "72"),
            new GlobalComboBox("96", "96"),
            new GlobalComboBox("150", "150"),
            new GlobalComboBox("300", "300"),
            new GlobalComboBox("600", "600")
        };

        /// <summary>
        /// 读取图片宽高，读不了时返回 null；buffer 为文件内容，读不了文件时为 null
        /// </summary>
        public static ImageBasicInfo? GetImageInfo(string path, out byte[]? buffer)
        {
            try
            {
                // Read separately from the size query. So buffer can be null while a size is still
                // returned, or filled while the result is null.
                buffer = File.ReadAllBytes(path);
            }
            catch
            {
                buffer = null;
            }
            try
            {
                var info = new MagickImageInfo(path);
                // The width and height from MagickImageInfo are cast to int for ImageBasicInfo.
                return new ImageBasicInfo { Width = (int)info.Width, Height = (int)info.Height };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 按比例缩小到指定范围内，副本写入工作目录并返回其路径，读不了时返回空字符串
        /// </summary>
        public static string SafeLoadAndResize(string path, out int originalWidth, out int originalHeight, int maxWidth, int maxHeight)
        {
            originalWidth = 0;
            originalHeight = 0;
            try
            {
                using var image = new MagickImage(path);
                // Orientation is applied before the size is taken, so the reported original size
                // follows the EXIF orientation. A photo stored as 4000x3000 with a rotation tag
                // reports 3000x4000.
                image.AutoOrient();
                originalWidth = (int)image.Width;
                originalHeight = (int)image.Height;
                // Only shrinks; an image already inside the box keeps its size.
                if (image.Width > maxWidth || image.Height > maxHeight)
                {
                    // Resize keeps the aspect ratio inside the box, so a 4000x3000 image fitted to
                    // 800x800 becomes 800x600.
                    image.Resize((uint)maxWidth, (uint)maxHeight);
                }
                var folder = Path.Combine(Path.GetTempPath(), AssemblyInfoHelpBase.Title, "resize");
                Directory.CreateDirectory(folder);
                // A new GUID per call keeps copies from overwriting each other. The copy is always
                // PNG, whatever the source format.
                var outPath = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".png");
                image.Write(outPath, MagickFormat.Png);
                return outPath;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// dcraw -T 在原文件旁生成 TIFF，失败返回空字符串
        /// </summary>
        public static string SetDcraw(string rawPath)
        {
            try
            {
                // -T makes dcraw write a TIFF. The tool path is read from the ini on every call; a
                // blank path makes Process.Start throw, which returns "".
                var startInfo = new ProcessStartInfo(AssemblyInfoHelpBase.DcrawToolPath, "-T \"" + rawPath + "\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using var process = Process.Start(startInfo);
                // Blocks with no timeout until dcraw exits.
                process!.WaitForExit();
                // The TIFF is expected beside the RAW file with the extension swapped, so "a.nef"
                // gives "a.tiff". Success needs both a zero exit code and that file.
                var tiffPath = Path.ChangeExtension(rawPath, ".tiff");
                return process.ExitCode == 0 && File.Exists(tiffPath) ? tiffPath : "";
            }
            catch
            {
                return "";
            }
        }
    }
}
