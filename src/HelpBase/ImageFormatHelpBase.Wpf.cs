/*
 * WPF entry points for picking images: a multi-select file dialog, a folder picker that collects
 * images recursively, and a drag-drop check. All filter by ImageFileFormat, the same ";"-separated
 * string used as both dialog filter and match pattern.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;

namespace DaltaDor
{
    public static partial class ImageFormatHelpBase
    {
        /// <summary>
        /// 选择图片文件，取消时返回 null
        /// </summary>
        public static string[]? OpenFileImageDialog()
        {
            var dialog = new OpenFileDialog
            {
                Multiselect = true,
                Filter = "图片文件|" + ImageFileFormat
            };
            // With Multiselect on, FileNames holds every selected file.
            return dialog.ShowDialog() == true ? dialog.FileNames : null;
        }

        /// <summary>
        /// 选择文件夹，返回其中的图片文件
        /// </summary>
        public static List<string>? OpenFolderImage()
        {
            var folder = FileHelpBase.OpenFolder("选择图片文件夹");
            if (folder == null)
            {
                return null;
            }
            // Splitting on ";" yields patterns like "*.jpg", the form that GetFiles compares
            // against.
            return FileHelpBase.GetFiles(folder, ImageFileFormat.Split(';').ToList());
        }

        /// <summary>
        /// 拖入的是文件且扩展名都在 formats 中
        /// </summary>
        public static bool IsValidImageFile(DragEventArgs e, string formats)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetData(DataFormats.FileDrop) is not string[] paths || paths.Length == 0)
            {
                return false;
            }
            var formatArray = formats.Split(';');
            // One file with any other extension rejects the whole drop. Extensions are lower-cased
            // first, so upper-case entries in formats would never match.
            return paths.All(p => formatArray.Contains("*" + Path.GetExtension(p).ToLower()));
        }
    }
}
