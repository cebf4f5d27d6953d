/*
 * Checks OperImage's image helpers on local files and streams. It covers captcha size, compression
 * by rate, to a fixed size and by JPEG quality, thumbnails, a text watermark, and the extension
 * and image-type checks. Source images come from ImageUploadTests.Png, and results are decoded
 * again to read their size and format.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Allevik.FrameWorkCore.FileEx;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Storage
{
    public class OperImageTests
    {
        /// <summary>
        /// Rewinds first so decoding starts at byte zero, whatever position the returned stream was
        /// left at.
        /// </summary>
        private static Image Load(Stream stream)
        {
            stream.Position = 0;
            return Image.FromStream(stream);
        }

        [Fact]
        public void Images_come_out_at_the_asked_sizes()
        {
            using (var captcha = OperImage.GenVerifyCodeImage("a1b2", 80, 30))
            {
                Assert.Equal(new Size(80, 30), captcha.Size);
            }
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var from = Path.Combine(dir, "from.png");
            File.WriteAllBytes(from, ImageUploadTests.Png(400, 200).ToArray());
            // From 400x200, the arguments 50 and 25 give 200x50, so the width and height rates
            // apply separately as percentages. The .jpg target yields JPEG.
            OperImage.CompressByRate(from, Path.Combine(dir, "rate.jpg"), 50, 25);
            using (var image = Image.FromFile(Path.Combine(dir, "rate.jpg")))
            {
                Assert.Equal(new Size(200, 50), image.Size);
                Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
            }
            using (var fs = File.OpenRead(from))
            using (var image = Load(OperImage.CompressToSpecifySize(fs, 120, 90)))
            {
                Assert.Equal(new Size(120, 90), image.Size);
            }
            // A tall 100x400 source, fitted into the 140x100 box, ends at 25x100, a quarter of its
            // size.
            using (var image = Load(OperImage.CreateThumbnail(".png", ImageUploadTests.Png(100, 400))))
            {
                Assert.Equal(new Size(25, 100), image.Size);
            }
            // Scaled to 140 wide the height would be 105, so it is scaled again into the 140x100 box.
            using (var image = Load(OperImage.CreateThumbnail(".png", ImageUploadTests.Png(400, 300))))
            {
                Assert.Equal(new Size(133, 100), image.Size);
            }
            // A 50x40 source already fits 140x100 and keeps its size; the .jpg name makes the
            // output JPEG even from PNG input.
            using (var image = Load(OperImage.CreateThumbnailWithWidthHeight("x.jpg", ImageUploadTests.Png(50, 40), 140, 100)))
            {
                Assert.Equal(new Size(50, 40), image.Size);
                Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
            }
        }

        [Fact]
        public void Watermark_draws_on_the_image_and_quality_changes_the_jpeg_size()
        {
            using (var image = new Bitmap(300, 100))
            {
                OperImage.AddWatermarkText(image, "Allevik", OperImage.WatermarkPosition.BOTTOM_RIGHT);
                Assert.Equal(new Size(300, 100), image.Size);
                // A pixel near the bottom middle must differ from the new bitmap's transparent
                // black, which shows the text was drawn there.
                Assert.NotEqual(Color.FromArgb(0, 0, 0, 0).ToArgb(), image.GetPixel(150, 95).ToArgb());
            }
            var jpeg = new MemoryStream();
            using (var noisy = new Bitmap(200, 200))
            {
                // Fixed-seed noise is hard to compress, so the two quality settings give clearly
                // different sizes on every run.
                var random = new Random(1);
                for (int x = 0; x < 200; x++)
                    for (int y = 0; y < 200; y++)
                        noisy.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
                noisy.Save(jpeg, ImageFormat.Jpeg);
            }
            jpeg.Position = 0;
            var low = OperImage.CompressionImageByQuality(jpeg, 10);
            // Rewound again because both compressions read the same stream.
            jpeg.Position = 0;
            var high = OperImage.CompressionImageByQuality(jpeg, 95);
            Assert.True(low.Length < high.Length);
            using (var image = Image.FromStream(new MemoryStream(low)))
            {
                Assert.Equal(new Size(200, 200), image.Size);
            }
        }

        [Theory]
        [InlineData("a.b.PNG", ".png", true)]
        [InlineData("photo.jpeg", ".jpeg", true)]
        [InlineData("scan.TIF", ".tif", true)]
        [InlineData("report.pdf", ".pdf", false)]
        [InlineData("README", "", false)]
        public void File_ext_and_image_test(string name, string ext, bool isImage)
        {
            // The extension is lower-cased and taken after the last dot, and a name without a dot
            // gives an empty string. PDF is not counted as an image.
            Assert.Equal(ext, OperImage.GetFileExt(name));
            Assert.Equal(isImage, OperImage.IsImage(name));
        }
    }
}
