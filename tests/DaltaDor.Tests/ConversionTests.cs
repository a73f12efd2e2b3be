/*
 * Conversion tests that drive the app's image helpers and the FfmpegTaskManager1 queue on
 * generated files. Each test instance creates its own temp folder, points the app's output folder
 * at an out subfolder, and deletes the whole folder afterwards. Source images are drawn by
 * Magick.NET from a plasma pattern, and a raw DNG is built byte by byte. Convert subscribes to the
 * queue's static success, error and cancel events, enqueues an item, and waits for the event that
 * names that item. It also records the manager's activeTasks at that moment, so tests can check
 * the count has dropped back to zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DaltaDor.MvvM.VM.ImageFormatVM;
using ImageMagick;
using Xunit;

namespace DaltaDor.Tests
{
    public class ConversionTests : IDisposable
    {
        /// <summary>
        /// A random folder name keeps runs from sharing files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "DaltaDorA_" + Guid.NewGuid().ToString("N"));
        private readonly string _outDir;

        public ConversionTests()
        {
            _outDir = Path.Combine(_dir, "out");
            Directory.CreateDirectory(_dir);
            // The conversions below write under this folder, as the OutFilePath assertions check.
            AssemblyInfoHelpBase.SelectOutPath(_outDir);
        }

        public void Dispose()
        {
            try
            {
                // Cleanup failures are ignored, so a locked file does not fail a passing test.
                Directory.Delete(_dir, true);
            }
            catch
            {
            }
        }

        private string Photo(string name, uint width, uint height)
        {
            var path = Path.Combine(_dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // plasma: draws a random colourful image of the given size, enough for a real encode;
            // Write picks the format from the file extension.
            using var image = new MagickImage("plasma:", width, height);
            image.Write(path);
            return path;
        }

        private static ImageFormatConversionItem Item(string path, GlobalComboBox format, int scale = 100, string dpi = "72")
        {
            // FilePath and RealPath are the same source here. The output format carries the scale
            // percent, a fixed 90, and the DPI entry whose Value matches; First throws for a DPI
            // that is not offered.
            return new ImageFormatConversionItem
            {
                FilePath = path,
                RealPath = path,
                Cts = new CancellationTokenSource(),
                OutputFormat = new OutputImageFormatHelpBase(format, scale, 90, ImageFormatHelpBase.DPIArray.First(d => d.Value == dpi))
            };
        }

        /// <summary>
        /// Enqueues the item and returns which event ended it and activeTasks as the handler saw it.
        /// </summary>
        private static (string Event, int ActiveTasks) Convert(ImageFormatConversionItem item)
        {
            var done = new TaskCompletionSource<(string, int)>();
            // Builds one handler per event name. Each handler ignores other items, so an event for
            // another item cannot end the wait.
            Action<ImageFormatConversionItem> Handler(string name) => i =>
            {
                if (i == item)
                {
                    // TrySetResult keeps the first event, so a second event for the same item does
                    // not throw.
                    done.TrySetResult((name, FfmpegTaskManager1.activeTasks));
                }
            };
            var success = Handler("success");
            var error = Handler("error");
            var cancel = Handler("cancel");
            // The events are static, so the handlers are removed in finally to stop them piling up
            // across tests.
            FfmpegTaskManager1.OnSuccessChanged += success;
            FfmpegTaskManager1.OnErrorChanged += error;
            FfmpegTaskManager1.OnCancelTheTaskChanged += cancel;
            try
            {
                FfmpegTaskManager1.Enqueue(item);
                // A queued item is already converting, so it cannot be removed.
                Assert.Equal(SwitchingStateType.开始转换, item.ConversionState);
                Assert.True(done.Task.Wait(TimeSpan.FromSeconds(60)), "no event");
                return done.Task.Result;
            }
            finally
            {
                FfmpegTaskManager1.OnSuccessChanged -= success;
                FfmpegTaskManager1.OnErrorChanged -= error;
                FfmpegTaskManager1.OnCancelTheTaskChanged -= cancel;
            }
        }

        [Fact]
        public void ConvertsToChosenFormatScaleAndDpiWithoutOverwriting()
        {
            var source = Photo("photo.png", 400, 300);
            var jpg = ImageFormatHelpBase.DCGSArray.First(f => f.Value == "jpg");
            // With scale 50 and 300 DPI, the 400 by 300 source should come out 200 by 150.
            var item = Item(source, jpg, 50, "300");

            // An activeTasks value of 0 at the event means the manager had already released this
            // item's slot before signalling.
            Assert.Equal(("success", 0), Convert(item));
            // Only the extension changes to the target format's Value; the base name stays.
            Assert.Equal(Path.Combine(_outDir, "photo.jpg"), item.OutFilePath);
            using (var image = new MagickImage(item.OutFilePath))
            {
                Assert.Equal(MagickFormat.Jpeg, image.Format);
                Assert.Equal((400u / 2, 300u / 2), (image.Width, image.Height));
                Assert.Equal(300, image.Density.X);
                Assert.Equal(DensityUnit.PixelsPerInch, image.Density.Units);
            }

            // the same name again gets a free name; the first file stays
            var first = item.OutFilePath;
            var firstBytes = File.ReadAllBytes(first);
            // A second conversion into the same folder gets a free name. Ordinal sort puts
            // photo(1).jpg before photo.jpg because '(' sorts before '.'.
            Assert.Equal(("success", 0), Convert(Item(source, jpg)));
            Assert.Equal(new[] { "photo(1).jpg", "photo.jpg" }, Directory.GetFiles(_outDir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            // Byte equality shows the first file was not rewritten.
            Assert.Equal(firstBytes, File.ReadAllBytes(first));
        }

        [Fact]
        public void EveryOfferedFormatConvertsAPhoto()
        {
            var source = Photo("photo.jpg", 600, 400);
            // DCGSArray is the list of offered output formats; every one of them must succeed.
            foreach (var format in ImageFormatHelpBase.DCGSArray)
            {
                var item = Item(source, format);
                Assert.Equal(("success", 0), Convert(item));
                Assert.Equal("." + format.Value, Path.GetExtension(item.OutFilePath));
                using var image = new MagickImage(item.OutFilePath);
                // Scale 100 keeps the width at 600, except for ico, which comes out 256 wide.
                Assert.Equal(format.Value == "ico" ? 256u : 600u, image.Width);
            }
        }

        [Fact]
        public void UnreadableFileFailsAndCancelledItemIsCancelled()
        {
            // Text saved with an image extension makes the read fail.
            var broken = Path.Combine(_dir, "broken.jpg");
            File.WriteAllText(broken, "not an image");
            var item = Item(broken, ImageFormatHelpBase.DCGSArray[0]);
            Assert.Equal(("error", 0), Convert(item));
            // A failed conversion leaves no file, whether or not the out folder was created.
            Assert.False(Directory.Exists(_outDir) && Directory.GetFiles(_outDir).Length > 0);

            var cancelled = Item(Photo("photo.png", 100, 100), ImageFormatHelpBase.DCGSArray[0]);
            // The token is cancelled before Enqueue. The item still ends with the cancel event
            // rather than an error, and it writes no output.
            cancelled.Cts!.Cancel();
            Assert.Equal(("cancel", 0), Convert(cancelled));
            Assert.False(Directory.Exists(_outDir) && Directory.GetFiles(_outDir).Length > 0);
        }

        [Fact]
        public void GetObcHashCodeFindsTheItemOfARow()
        {
            // GetObcHashCode looks a row up by its HashCodeStr; an empty list gives null.
            var vm = new ImageFormatConversionVM();
            Assert.Null(vm.GetObcHashCode("x"));
            for (int i = 0; i < 3; i++)
            {
                var item = new ImageFormatConversionItem { FilePath = "f" + i };
                // This call fills HashCodeStr before the item joins Obc. The three items must get
                // three distinct strings.
                item.GetHashCodeStr();
                vm.Obc.Add(item);
            }
            var row = vm.Obc[1];
            Assert.Same(row, vm.GetObcHashCode(row.HashCodeStr));
            Assert.Equal(3, vm.Obc.Select(o => o.HashCodeStr).Distinct().Count());
            Assert.Null(vm.GetObcHashCode("missing"));
        }

        [Fact]
        public void LargeImageIsReadAndScaledToFit()
        {
            // 3000 by 2000 exceeds the 1920 by 1080 limits used below.
            var large = Photo("large.jpg", 3000, 2000);
            var info = ImageFormatHelpBase.GetImageInfo(large, out var buffer);
            Assert.Equal((3000, 2000), (info!.Width, info.Height));
            // GetImageInfo also hands back the file's raw bytes through buffer.
            Assert.Equal(File.ReadAllBytes(large), buffer);

            // The out values report the source size, while the written copy is scaled to fit.
            // 1080/2000 = 0.54, which is below 1920/3000 = 0.64, so height limits the scale and
            // the width becomes 3000 × 0.54 = 1620.
            var copy = ImageFormatHelpBase.SafeLoadAndResize(large, out int width, out int height, maxWidth: 1920, maxHeight: 1080);
            Assert.Equal((3000, 2000), (width, height));
            using (var image = new MagickImage(copy))
            {
                Assert.Equal((1620u, 1080u), (image.Width, image.Height));
            }
            // The copy is a separate file, and the caller removes it.
            File.Delete(copy);

            var text = Path.Combine(_dir, "text.png");
            File.WriteAllText(text, "text");
            // A text file gives null info, but its 4 bytes are still returned. A missing file
            // gives null for both the info and the buffer.
            Assert.Null(ImageFormatHelpBase.GetImageInfo(text, out var textBuffer));
            Assert.Equal(4, textBuffer!.Length);
            // SafeLoadAndResize signals failure with an empty path.
            Assert.Equal("", ImageFormatHelpBase.SafeLoadAndResize(text, out _, out _, 1920, 1080));
            Assert.Null(ImageFormatHelpBase.GetImageInfo(Path.Combine(_dir, "missing.png"), out var missing));
            Assert.Null(missing);
        }

        [Fact]
        public void DcrawDecodesRawToTiff()
        {
            var dng = Path.Combine(_dir, "raw.dng");
            File.WriteAllBytes(dng, Dng(64, 48));
            // SetDcraw writes a TIFF beside the raw file with the same base name and returns its
            // path, or an empty string when the input is not raw.
            var tiff = ImageFormatHelpBase.SetDcraw(dng);
            Assert.Equal(Path.Combine(_dir, "raw.tiff"), tiff);
            using (var image = new MagickImage(tiff))
            {
                Assert.Equal((64u, 48u), (image.Width, image.Height));
            }

            var notRaw = Path.Combine(_dir, "fake.dng");
            File.WriteAllText(notRaw, "not raw");
            Assert.Equal("", ImageFormatHelpBase.SetDcraw(notRaw));
        }

        [Fact]
        public void SevenZipExtractsLivp()
        {
            // The .livp here is a zip holding a HEIC and a MOV. The HEIC bytes need not form a
            // valid image, because only extraction is checked.
            var heic = new byte[] { 1, 2, 3, 4, 5 };
            var livp = Path.Combine(_dir, "live.livp");
            using (var zip = ZipFile.Open(livp, ZipArchiveMode.Create))
            {
                using (var stream = zip.CreateEntry("IMG_0001.heic").Open())
                {
                    stream.Write(heic, 0, heic.Length);
                }
                zip.CreateEntry("IMG_0001.mov").Open().Dispose();
            }
            var outFolder = Path.Combine(_dir, "livp out");
            // The output folder name contains a space.
            Assert.True(SevenZipHelper.ExtractFile(AssemblyInfoHelpBase._7zToolPath, livp, outFolder));
            Assert.Equal(heic, File.ReadAllBytes(Path.Combine(outFolder, "IMG_0001.heic")));

            var notZip = Path.Combine(_dir, "bad.livp");
            File.WriteAllText(notZip, "not an archive");
            // A file that is not an archive returns false rather than throwing.
            Assert.False(SevenZipHelper.ExtractFile(AssemblyInfoHelpBase._7zToolPath, notZip, outFolder));
        }

        [Fact]
        public void GetFilesFindsImagesBelowAFolder()
        {
            var folder = Path.Combine(_dir, "folder");
            // The names mix case, nested folders and one non-image file; only e.txt should be left
            // out.
            var names = new[] { "a.jpg", "sub/b.PNG", "sub/deep/c.dng", "d.livp", "e.txt", "f.tiff" };
            foreach (var name in names)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, name))!);
                File.WriteAllText(Path.Combine(folder, name), "");
            }
            // ImageFileFormat is a semicolon-separated list of patterns.
            var patterns = ImageFormatHelpBase.ImageFileFormat.Split(';').ToList();
            // Paths are made relative and given forward slashes, so the comparison holds on any
            // OS.
            var found = FileHelpBase.GetFiles(folder, patterns).Select(f => Path.GetRelativePath(folder, f).Replace('\\', '/')).OrderBy(f => f, StringComparer.Ordinal);
            // The match on b.PNG shows that the patterns match regardless of case.
            Assert.Equal(new[] { "a.jpg", "d.livp", "f.tiff", "sub/b.PNG", "sub/deep/c.dng" }, found);
            // A null pattern list returns all six files.
            Assert.Equal(names.Length, FileHelpBase.GetFiles(folder, null).Count);
        }

        /// <summary>
        /// A minimal uncompressed 16-bit RGGB DNG.
        /// </summary>
        private static byte[] Dng(int width, int height)
        {
            // Each entry is a tag, a TIFF type, a count and a 4-byte inline value, listed in
            // ascending tag order as TIFF requires. Tag 273's value is replaced when it is
            // written.
            var tags = new List<(ushort Tag, ushort Type, uint Count, uint Value)>
            {
                (254, 4, 1, 0), (256, 4, 1, (uint)width), (257, 4, 1, (uint)height), (258, 3, 1, 16), (259, 3, 1, 1),
                (262, 3, 1, 32803), (273, 4, 1, 0), (277, 3, 1, 1), (278, 4, 1, (uint)height), (279, 4, 1, (uint)(width * height * 2)),
                (33421, 3, 2, 0x00020002), (33422, 1, 4, 0x02010100), (50706, 1, 4, 0x00000401)
            };
            using var stream = new MemoryStream();
            using var writer = new BinaryWriter(stream);
            // Little-endian TIFF header whose first directory starts at byte 8.
            writer.Write(new byte[] { (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0 });
            writer.Write((ushort)tags.Count);
            foreach (var (tag, type, count, value) in tags)
            {
                writer.Write(tag);
                writer.Write(type);
                writer.Write(count);
                // The pixel data follows the directory: 8 header bytes, 2 for the entry count, 12
                // per entry and 4 for the next-directory offset. With 13 entries that is 8 + 2 +
                // 156 + 4 = 170.
                writer.Write(tag == 273 ? (uint)(8 + 2 + tags.Count * 12 + 4) : value);
            }
            // A next-directory offset of zero means there is only one directory.
            writer.Write(0u);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Writes one 16-bit sample per pixel, row by row, for width × height × 2 bytes
                    // in all, which matches the strip byte count in the tags.
                    writer.Write((ushort)(x * 1000 + y * 300));
                }
            }
            return stream.ToArray();
        }
    }
}
