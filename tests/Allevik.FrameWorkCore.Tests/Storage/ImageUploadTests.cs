/*
 * Checks that uploading a PNG through AllevikFtp stores a resized image and a thumbnail beside it,
 * named with a _t suffix, sized from the logged-in user's COMPRESSION_RATIO. Upload sets a logical
 * login user carrying the ratio and uploads a blank PNG. It then reads both files back, returns
 * their sizes, and clears the user so later tests see no login.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.FileEx;
using Allevik.FrameWorkCore.FileEx.AllevikFile;
using Allevik.FrameWorkCore.UserSession;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Storage
{
    [Collection("host")]
    public class ImageUploadTests
    {
        public ImageUploadTests(HostFixture fixture)
        {
            fixture.BeginRequest();
        }

        /// <summary>
        /// Blank bitmap encoded as PNG and rewound so callers read it from the start;
        /// OperImageTests uses it too.
        /// </summary>
        internal static MemoryStream Png(int width, int height)
        {
            var ms = new MemoryStream();
            using (var bitmap = new Bitmap(width, height))
            {
                bitmap.Save(ms, ImageFormat.Png);
            }
            ms.Position = 0;
            return ms;
        }

        private static Size Upload(string ratio, int width, int height, out Size thumbnail)
        {
            // A null ratio sets no user at all, which is how the default-size case is reached.
            UserContext.SetLogicalLoginUser(ratio == null ? null : new DTO_LOGIN_USER_INFO { COMPRESSION_RATIO = ratio }, null);
            try
            {
                var name = "p" + Guid.NewGuid().ToString("N");
                using (var ftp = new AllevikFtp(FtpInfo.GetDefault()))
                {
                    Assert.True(ftp.UpLoad(Png(width, height), name + ".png", AllevikFtp.TempFilePath));
                    using (var thumb = Image.FromStream(new MemoryStream(ftp.DownLoadBytes(AllevikFtp.TempFilePath + "/" + name + "_t.png"))))
                    using (var image = Image.FromStream(new MemoryStream(ftp.DownLoadBytes(AllevikFtp.TempFilePath + "/" + name + ".png"))))
                    {
                        thumbnail = thumb.Size;
                        return image.Size;
                    }
                }
            }
            finally
            {
                UserContext.SetLogicalLoginUser(null, null);
            }
        }

        [Fact]
        public void Image_is_resized_to_the_users_ratio_with_a_thumbnail_beside_it()
        {
            // Fitting 400x200 into a 200x150 box, the width limits the scale to 0.5, giving
            // 200x100. The thumbnail is 140 wide, so 70 high.
            Assert.Equal(new Size(200, 100), Upload("200*150", 400, 200, out Size thumbnail));
            Assert.Equal(new Size(140, 70), thumbnail);
        }

        [Fact]
        public void Notcompress_leaves_the_image_as_it_is()
        {
            Assert.Equal(new Size(400, 200), Upload("notcompress", 400, 200, out Size thumbnail));
            Assert.Equal(new Size(140, 70), thumbnail);
        }

        [Fact]
        public void Without_a_user_the_default_1600_by_1200_applies()
        {
            // Fitting 2000x1000 into 1600x1200, the scale is 0.8, giving 1600x800.
            Assert.Equal(new Size(1600, 800), Upload(null, 2000, 1000, out _));
        }
    }
}
