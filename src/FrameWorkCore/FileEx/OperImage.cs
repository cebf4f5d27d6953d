/*
 * Provides GDI+ image helpers: a small, randomly styled verification-code bitmap, and resizing by
 * percentage or to a fixed size, saved as JPEG to a file or a memory stream. It also covers
 * extension-based image detection, text watermarks, bounded thumbnails and quality re-encoding.
 * Thumbnail creation runs IsImage on the caller's name to get the extension, maps it to an
 * ImageFormat through isImg, scales with ZoomAuto and rewinds the result. The static arrays in the
 * Fields region feed only the verification-code generator. The resizing, thumbnail and quality
 * methods each load their own Image from the given path or stream and dispose it before returning;
 * returned Bitmaps and MemoryStreams belong to the caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;



namespace Allevik.FrameWorkCore.FileEx
{
    /// <summary>
    /// 简化的图片处理类
    /// </summary>
    public class OperImage
    {
        /// <summary>
        /// 生成验证码图片
        /// </summary>
        /// <param name="verifyCode">当前图片验证码</param>
        /// <param name="width">生成的图片的宽度</param>
        /// <param name="height">生成的图片的长度</param>
        /// <returns>验证码图片</returns>
        public static Bitmap GenVerifyCodeImage(string verifyCode,int width,int height)
        {
            // A non-positive width or height falls back to 52x21. The same fallback is repeated
            // for the noise pixels and the border so they stay inside the bitmap. Only the
            // Graphics is disposed here; the caller owns the returned Bitmap and must dispose it.
            Bitmap image = new Bitmap(width<=0?DefaultWidth:width, height<=0?DefaultHeight:height);
            Graphics graphics = Graphics.FromImage(image);
            Random random = new Random();
            try
            {
                //清空图片背景色
                graphics.Clear(OperImage.BackColor);
                // The text is drawn at (3,1) in 12-point type, with the font name, style and brush
                // each picked at random, so two images of the same code differ.
                graphics.DrawString(verifyCode, new Font(FontNameItems[random.Next(0, FontNameItems.Length)], 12, FontStyleItems[random.Next(0, FontStyleItems.Length)]), BrushItems[random.Next(0, BrushItems.Length)], 3, 1);
                //画干扰线
                for (int i = 0; i < 30; i++)
                {
                    // Thirty noise pixels are placed at random positions, each coloured by a name
                    // from BrushName resolved through Color.FromName.
                    int x = random.Next(width<=0?DefaultWidth:width);
                    int y = random.Next( height<=0?DefaultHeight:height);
                    image.SetPixel(x, y, Color.FromName(BrushName[random.Next(0, BrushName.Length)]));
                }
                // Drawing to width-1 and height-1 keeps the one-pixel border exactly on the
                // bitmap's outer edge.
                graphics.DrawRectangle(OperImage.BorderColor, 0, 0, (width<=0?DefaultWidth:width) - 1, (height<=0?DefaultHeight:height) - 1);
                return image;
            }
            finally
            {
                graphics.Dispose();
            }
        }

        /// <summary>  
        /// 按比例缩放图片  
        /// </summary>  
        /// <param name="fromPath">原始图片文件中的完全路径</param>  
        /// <param name="toPath">缩放后得到的图片保存为的文件的完全路径</param>  
        /// <param name="widthRate">宽度缩放的百分比</param>  
        /// <param name="heightRate">高度缩放的百分比</param>  
        public static void CompressByRate(string fromPath, string toPath, int widthRate, int heightRate)
        {
            
            //按原始文件创建一个副本  
            Image fImage = Image.FromFile(fromPath);
            //通过与缩放的百分比计算缩放后的大小
            var widthSize = Convert.ToInt32(fImage.Width * widthRate/100.0d);
            // Rates are percentages of the source size, rounded by Convert.ToInt32 (to even on
            // .5): 800x600 at rates 50 and 25 gives 400x150. A result of 0 or less, for example
            // from a rate of 0, keeps the source size for that side. The two rates are applied
            // independently, so the aspect ratio changes unless they match.
            var heightSize = Convert.ToInt32(fImage.Height * heightRate/100.0d);
            //根据要求缩放的大小创建一个空的图板  
            Bitmap dBitmap = new Bitmap(widthSize <= 0 ? fImage.Width : widthSize, heightSize <= 0 ? fImage.Height : heightSize);
            //初始化类Graphics的一个实例  
            Graphics g = Graphics.FromImage(dBitmap);
            // The output is always JPEG, whatever the source format or the extension of toPath.
            try
            {
                //设置插补算法  
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                //在指定的范围内（图板范围）绘制原图  
                g.DrawImage(fImage, new Rectangle(0, 0, (widthSize <= 0 ? fImage.Width : widthSize), (heightSize <= 0 ? fImage.Height : heightSize)));
                //保存图片  
                dBitmap.Save(toPath, ImageFormat.Jpeg);
            }
            finally
            {
                //释放空间  
                dBitmap.Dispose();
                fImage.Dispose();
                g.Dispose();
            }
        }

        /// <summary>  
        /// 按比例缩放图片,并返回流
        /// </summary>  
        /// <param name="fileStream">原始图片文件流</param>  
        /// <param name="widthRate">宽度缩放的百分比</param>  
        /// <param name="heightRate">高度缩放的百分比</param>  
        public static MemoryStream CompressByRate(FileStream fileStream, int widthRate, int heightRate)
        {

            //按原始文件创建一个副本  
            Image fImage = Image.FromStream(fileStream);
            //通过与缩放的百分比计算缩放后的大小
            var widthSize = Convert.ToInt32(fImage.Width * widthRate / 100.0d);
            // Sizing is the same as in the path overload. The input stream is read from its
            // current position and is neither rewound nor closed here.
            var heightSize = Convert.ToInt32(fImage.Height * heightRate / 100.0d);
            //根据要求缩放的大小创建一个空的图板  
            Bitmap dBitmap = new Bitmap(widthSize <= 0 ? fImage.Width : widthSize, heightSize <= 0 ? fImage.Height : heightSize);
            //初始化类Graphics的一个实例  
            Graphics g = Graphics.FromImage(dBitmap);
            // After Save the returned stream is positioned at the end of the JPEG data, so a
            // caller must set Position to 0 before reading it.
            MemoryStream stream = new MemoryStream();
            try
            {
                //设置插补算法  
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                //在指定的范围内（图板范围）绘制原图  
                g.DrawImage(fImage, new Rectangle(0, 0, (widthSize <= 0 ? fImage.Width : widthSize), (heightSize <= 0 ? fImage.Height : heightSize)));
                //保存图片  
                dBitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                return stream;
            }
            finally
            {
                //释放空间  
                dBitmap.Dispose();
                fImage.Dispose();
                g.Dispose();
            }
        }

        /// <summary>  
        /// 按指定的长度与宽度缩放图片  
        /// </summary>  
        /// <param name="fromPath">原始图片文件中的完全路径</param>  
        /// <param name="toPath">缩放后得到的图片保存为的文件的完全路径</param>  
        /// <param name="widthPixs">目标宽度（像素）</param>  
        /// <param name="heightPixs">目标高度（像素）</param>  
        public static void CompressToSpecifySize(string fromPath, string toPath,int widthPixs,int heightPixs)
        {
            //按原始文件创建一个副本  
            Image fImage = Image.FromFile(fromPath);
            //根据要求缩放的大小创建一个空的图板  
            Bitmap dBitmap = new Bitmap(widthPixs <= 0?fImage.Width:widthPixs, heightPixs <= 0?fImage.Height:heightPixs);
            //初始化类Graphics的一个实例  
            Graphics g = Graphics.FromImage(dBitmap);
            // Sizes are exact pixels with no aspect-ratio preservation, so 800x600 to 200x200
            // stretches to a square. A size of 0 or less keeps that side of the source, so (200,
            // 0) gives 200x600. The output is JPEG.
            try
            {
                //设置插补算法  
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                //在指定的范围内（图板范围）绘制原图  
                g.DrawImage(fImage, new Rectangle(0, 0, widthPixs <= 0?fImage.Width:widthPixs, heightPixs <= 0?fImage.Height:heightPixs));
                //保存图片  
                dBitmap.Save(toPath, ImageFormat.Jpeg);
            }
            finally
            {
                //释放空间  
                dBitmap.Dispose();
                fImage.Dispose();
                g.Dispose();
            }
        }

        /// <summary>  
        /// 按指定的长度与宽度缩放图片,并返回流
        /// </summary>  
        /// <param name="fileStream">原始图片文件流</param>  
        /// <param name="widthPixs">目标宽度（像素）</param>  
        /// <param name="heightPixs">目标高度（像素）</param>  
        public static MemoryStream CompressToSpecifySize(FileStream fileStream, int widthPixs, int heightPixs)
        {
            //按原始文件创建一个副本  
            Image fImage = Image.FromStream(fileStream);
            //根据要求缩放的大小创建一个空的图板  
            Bitmap dBitmap = new Bitmap(widthPixs <= 0 ? fImage.Width : widthPixs, heightPixs <= 0 ? fImage.Height : heightPixs);
            //初始化类Graphics的一个实例  
            Graphics g = Graphics.FromImage(dBitmap);
            // As in the rate overload, the result stream's position is at the end after Save.
            MemoryStream stream = new MemoryStream();
            try
            {
                //设置插补算法  
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                //在指定的范围内（图板范围）绘制原图  
                g.DrawImage(fImage, new Rectangle(0, 0, widthPixs <= 0 ? fImage.Width : widthPixs, heightPixs <= 0 ? fImage.Height : heightPixs));
                //保存图片  
                dBitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                return stream;
            }
            finally
            {
                //释放空间  
                dBitmap.Dispose();
                fImage.Dispose();
                g.Dispose();
            }
        }

        /// <summary>
        /// 获取文件扩展名
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <returns>小写的扩展名（含点），无扩展名时为空</returns>
        public static string GetFileExt(string fileName)
        {
            // Returns everything from the last dot, lower-cased: "a.b.JPG" gives ".jpg" and
            // "name." gives ".". A name without a dot yields an empty string, and a null name
            // throws.
            var ext = "";
            if ( fileName.Contains('.') )
            {
                ext = fileName.Substring(fileName.LastIndexOf('.')).ToLower();
            }
            return ext;
        }

        /// <summary>
        /// 判断文件名是否表示图片
        /// </summary>
        /// <param name="fileName">文件名</param>
        public static bool IsImage(string fileName)
        {
            // Convenience overload that discards the extension and the base name.
            string fileExt;
            string partName;
            return IsImage(fileName, out fileExt, out partName);
        }

        /// <summary>
        /// 判断文件名是否表示图片
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="fileExt">小写的扩展名（含点）</param>
        /// <param name="partName">不含扩展名的文件名</param>
        public static bool IsImage(string fileName, out string fileExt, out string partName)
        {
            // Both outputs are set to empty first, so they are defined when the name has no dot.
            // "Photo.PNG" gives fileExt ".png", partName "Photo" and true; "archive.tar.gz" gives
            // ".gz" and false, because only the last dot counts.
            fileExt = "";
            partName = "";
            if ( !fileName.Contains('.') )
            {
                return false;
            }

            fileExt = fileName.Substring(fileName.LastIndexOf('.')).ToLower();
            partName = fileName.Substring(0, fileName.LastIndexOf('.'));
            ImageFormat format = null;
            return isImg(fileExt, out format);
        }

        /// <summary>
        /// 判断文件扩展名是否表示图片
        /// </summary>
        private static bool isImg(string fileExt, out System.Drawing.Imaging.ImageFormat imgType)
        {
            // Lower-cased again so that callers need not do it. Five formats are recognised, with
            // .jpg/.jpeg and .tif/.tiff as synonyms; any other extension sets imgType to null and
            // returns false.
            switch ( fileExt.ToLower() )
            {
                case ".gif":
                    imgType = System.Drawing.Imaging.ImageFormat.Gif;
                    return true;

                case ".jpg":
                case ".jpeg":
                    imgType = System.Drawing.Imaging.ImageFormat.Jpeg;
                    return true;

                case ".png":
                    imgType = System.Drawing.Imaging.ImageFormat.Png;
                    return true;

                case ".tiff":
                case ".tif":
                    imgType = System.Drawing.Imaging.ImageFormat.Tiff;
                    return true;

                case ".bmp":
                    imgType = System.Drawing.Imaging.ImageFormat.Bmp;
                    return true;

                default:
                    imgType = null;
                    return false;
            }
        }

        /// <summary>
        /// 获取文件扩展名对应的图片格式
        /// </summary>
        private static System.Drawing.Imaging.ImageFormat getImgType(string fileExt)
        {
            // Returns null for an unrecognised extension; its callers only reach it after IsImage
            // has returned true.
            System.Drawing.Imaging.ImageFormat format = null;
            isImg(fileExt, out format);
            return format;
        }

        /// <summary>
        /// 获取全部文件流
        /// </summary>
        public static byte[] GetFileAllBytes(Stream stream)
        {
            // Copies from the stream's current position to its end, so bytes before that position
            // are not included. The source stream is left at its end and is not closed.
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        #region 图片添加水印

        #region   Fields

        /// <summary>
        /// A font name is picked at random from this list for the captcha. BrushName lists the same
        /// thirteen colours as BrushItems, by name, so Color.FromName yields matching pixel
        /// colours. The Brushes and Pens used here are shared system instances and are not
        /// disposed.
        /// </summary>
        private static readonly string[] FontNameItems = new String[] { "Arial", "Helvetica", "Geneva", "sans-serif", "Verdana" };
        private static readonly System.Drawing.Brush[] BrushItems = new System.Drawing.Brush[] { Brushes.OliveDrab, Brushes.ForestGreen, 
			Brushes.DarkCyan, Brushes.LightSlateGray, Brushes.RoyalBlue, Brushes.SlateBlue, Brushes.DarkViolet, Brushes.MediumVioletRed,
			Brushes.IndianRed, Brushes.Firebrick, Brushes.Chocolate, Brushes.Peru, Brushes.Goldenrod };
        private static readonly String[] BrushName = new String[] { "OliveDrab", "ForestGreen", 
			"DarkCyan", "LightSlateGray", "RoyalBlue", "SlateBlue", "DarkViolet", "MediumVioletRed",
			"IndianRed", "Firebrick", "Chocolate", "Peru", "Goldenrod" };
        private static readonly FontStyle[] FontStyleItems = new FontStyle[] { FontStyle.Bold, FontStyle.Italic, FontStyle.Regular };
        private static readonly Color BackColor = System.Drawing.Color.White;
        private static readonly Pen BorderColor = System.Drawing.Pens.DarkGray;
        /// <summary>
        /// Fallback size used when GenVerifyCodeImage gets a width or height of 0 or less.
        /// </summary>
        private const int DefaultWidth = 52;
        private const int DefaultHeight = 21;
        #endregion

        #region   Elements

        /// <summary>   
        /// 水印位置   
        /// </summary>   
        public enum WatermarkPosition
        {
            TOP_LEFT,
            TOP_RIGHT,
            BOTTOM_RIGHT,
            BOTTOM_LEFT,
        }
        #endregion



        #region   Methods


        ///<summary>  
        /// 给图片添加文字水印（支持带中文） 
        ///</summary>  
        ///<param name="image">Image对象</param>  
        ///<param name="_watermarkText">水印文字</param> 
        ///<param name="_watermarkPosition">水印位置</param>  
        public static void AddWatermarkText(Image image, string _watermarkText, WatermarkPosition _watermarkPosition)
        {
            // Draws on the given image in place. Graphics.FromImage throws for indexed-pixel
            // formats, so palette-based images cannot be watermarked directly.
            int _imageWidth = image.Width;
            int _imageHeight = image.Height;
            using (Graphics graphic = Graphics.FromImage(image))
            {
                // Tries 12, 10, 8, 6 and 4 point bold Arial and keeps the first whose measured
                // text width is less than the image width. If none fits, the 4-point font from the
                // last pass is used.
                int[] sizes = new int[] { 12, 10, 8, 6, 4 };
                Font crFont = null;
                SizeF crSize = new SizeF();
                for (int i = 0; i < sizes.Length; i++)
                {
                    crFont = new Font("arial", sizes[i], FontStyle.Bold);
                    crSize = graphic.MeasureString(_watermarkText, crFont);
                    if ((ushort)crSize.Width < (ushort)_imageWidth)
                        break;
                }
                float xpos = 0;
                float ypos = 0;
                switch (_watermarkPosition)
                {
                    // The text is drawn centre-aligned (StrFormat below), so xpos is the centre of
                    // the text. For a 400-pixel-wide image and 100-pixel-wide text, TOP_LEFT gives
                    // 4 + 50 = 54 (text spans 4..104) and TOP_RIGHT gives 396 - 50 = 346 (text
                    // spans 296..396). Top rows start at 1% of the height, and bottom rows end at
                    // 99% of it.
                    case WatermarkPosition.TOP_LEFT:
                        xpos = (((float)_imageWidth * (float).01) + (crSize.Width / 2));
                        ypos = (float)_imageHeight * (float).01;
                        break;
                    case WatermarkPosition.TOP_RIGHT:
                        xpos = ((float)_imageWidth * (float).99) - (crSize.Width / 2);
                        ypos = (float)_imageHeight * (float).01;
                        break;
                    case WatermarkPosition.BOTTOM_RIGHT:
                        xpos = ((float)_imageWidth * (float).99) - (crSize.Width / 2);
                        ypos = ((float)_imageHeight * (float).99) - crSize.Height;
                        break;
                    case WatermarkPosition.BOTTOM_LEFT:
                        xpos = (((float)_imageWidth * (float).01) + (crSize.Width / 2));
                        ypos = ((float)_imageHeight * (float).99) - crSize.Height;
                        break;
                    // Values outside the four enum members, for example from a cast integer,
                    // throw.
                    default:
                        throw new ArgumentOutOfRangeException("_watermarkPosition");
                }
                StringFormat StrFormat = new StringFormat();
                StrFormat.Alignment = StringAlignment.Center;

                SolidBrush semiTransBrush2 = new SolidBrush(Color.FromArgb(153, 255, 255, 255));     /*白色透明*/

                // Draws a black rectangle across the full image width with a pen as thick as the
                // font height, giving a dark band behind the text row; the yellow text is drawn
                // over it.
                graphic.DrawRectangle(new Pen(new SolidBrush(Color.Black), crFont.Height), 0, ypos, _imageWidth, crFont.Height);

                SolidBrush crBrush = new SolidBrush(Color.Yellow);
                graphic.DrawString(_watermarkText, crFont, crBrush, xpos, ypos, StrFormat);

                crBrush.Dispose();
                semiTransBrush2.Dispose();
            }
        }

        ///<summary>  
        ///创建文件缩略图  
        ///</summary>  
        ///<param name="fileExt">文件类别</param>
        ///<param name="file">旧文件流</param>
        public static MemoryStream CreateThumbnail(string fileExt, Stream file)
        {
            // fileExt goes through IsImage as a file name, so it needs a dot: ".jpg" or "pic.jpg"
            // work, while a bare "jpg" returns null. Non-image extensions also return null without
            // reading the stream.
            string partName, imgExt;
            if (IsImage(fileExt, out imgExt, out partName))
            {
                System.Drawing.Imaging.ImageFormat imgType = getImgType(imgExt);
                // Bounds the thumbnail to 140x100 while keeping the aspect ratio. The stream is
                // rewound so callers can read it at once.
                var ms = ZoomAuto(file, 140, 100, imgType);

                if (ms != null)
                {
                    if (ms.CanSeek)
                    {
                        ms.Position = 0;
                    }
                }

                return ms;
            }
            else
            {

                return null;
            }
        }


        ///<summary>  
        ///创建指定宽高的缩略图  
        ///</summary>  
        ///<param name="fileExt">文件类别</param>
        ///<param name="file">旧文件流</param>
        public static MemoryStream CreateThumbnailWithWidthHeight(string fileExt, Stream file, double width, double height)
        {
            string partName, imgExt;
            if (IsImage(fileExt, out imgExt, out partName))
            {
                System.Drawing.Imaging.ImageFormat imgType = getImgType(imgExt);
                // Same as CreateThumbnail but with caller-supplied bounds; the image is encoded in
                // the format matching the extension.
                var ms = ZoomAuto(file, width, height, imgType);

                if (ms != null)
                {
                    if (ms.CanSeek)
                    {
                        ms.Position = 0;
                    }
                }

                return ms;
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region 私有方法部分
        /// <summary>   
        /// 按比例缩放生成缩略图   
        /// </summary>   
        /// <param name="fromFile">图片流</param>   
        /// <param name="targetWidth">需要生成的宽度</param>   
        /// <param name="targetHeight">需要生成的高度</param>  
        private static MemoryStream ZoomAuto(Stream fromFile, double targetWidth, double targetHeight, System.Drawing.Imaging.ImageFormat imgExt)
        {
            //从图片流创建一个图片  
            Image fromFileImage = Image.FromStream(fromFile);


            /*如果原图片宽高都小于生成的缩略图尺寸则不处理 直接保存*/
            if( fromFileImage.Width <= targetWidth && fromFileImage.Height <= targetHeight )
            {
                // Images that already fit within both bounds are re-encoded at their own size in
                // the requested format and are never enlarged.
                try
                {
                    var ms = new MemoryStream();
                    fromFileImage.Save(ms, imgExt);
                    return ms;
                }
                catch( Exception fileEx )
                {
                    throw fileEx;
                }
                finally
                {
                    fromFileImage.Dispose();
                }
            }

            
            // Scaling starts from the source size, and each step only shrinks while keeping the
            // aspect ratio. For example, 400x300 into 140x100 first becomes 140x105 by width; then
            // 105 > 100, so it becomes 133.3x100, truncated to 133x100. A 300x600 portrait becomes
            // 50x100 in the height step alone.
            double objWidth = fromFileImage.Width;
            double objHeight = fromFileImage.Height;


            // Square and landscape images are scaled by width first, portrait by height first;
            // the other side is then brought within its target as well.
            if((fromFileImage.Width > fromFileImage.Height)  
                  || fromFileImage.Width == fromFileImage.Height)
            {
                if (fromFileImage.Width > targetWidth)
                {
                    objWidth = targetWidth;
                    objHeight = fromFileImage.Height * (targetWidth / fromFileImage.Width);
                }
            }
            else
            {
                if (fromFileImage.Height > targetHeight)
                {
                    objHeight = targetHeight;
                    objWidth = fromFileImage.Width * (targetHeight / fromFileImage.Height);
                }
            }
            // This second pass catches the side the first branch did not look at, such as a wide
            // image whose height still exceeds the target after the width was fitted.
            if (objHeight > targetHeight)
            {
                objWidth = objWidth * (targetHeight / objHeight);
                objHeight = targetHeight;
            }
            if (objWidth > targetWidth)
            {
                objHeight = objHeight * (targetWidth / objWidth);
                objWidth = targetWidth;
            }
            


            //生成Bitmap对象，并指定其宽高  
            Image objImage = new Bitmap((int)objWidth, (int)objHeight);
            // The Bitmap above uses truncated sizes. An extreme ratio such as 1000x1 into 140x100
            // gives 140x0, and the Bitmap constructor throws ArgumentException for a zero side.
            Graphics g = Graphics.FromImage(objImage);

            //设置图形样式  
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            // The white fill makes transparent areas of PNG or GIF sources come out white in the
            // thumbnail.
            g.Clear(System.Drawing.Color.White);
            // The source rectangle is the whole image and the destination is the whole bitmap, so
            // the picture is stretched exactly to the computed size.
            g.DrawImage(fromFileImage,
                                new Rectangle(0, 0, objImage.Width, objImage.Height),
                                new Rectangle(0, 0, fromFileImage.Width, fromFileImage.Height),
                                GraphicsUnit.Pixel);

            try
            {
                // The returned stream's position is at the end; CreateThumbnail and
                // CreateThumbnailWithWidthHeight rewind it.
                var ms = new MemoryStream();
                objImage.Save(ms, imgExt);
                return ms;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                g.Dispose();
                objImage.Dispose();
                fromFileImage.Dispose();
            }
        }

        /// <summary>
        /// 单纯使用改变Quality的方式来压缩图片文件大小
        /// </summary>
        /// <param name="fileStream">原图片流</param>
        /// <param name="quality"> 压缩质量 (1-100)</param>
        /// <returns>压缩后的图片数据</returns>
        public static byte[] CompressionImageByQuality(Stream fileStream,long quality)
        {
            // Decodes the stream and re-encodes it with the encoder for the source's own format
            // and the given Quality parameter, so the output keeps the input format.
            using (var fromImage = System.Drawing.Image.FromStream(fileStream))
            {
                using (var bitmap = new Bitmap(fromImage))
                {
                    // GetEncoder returns null when no installed encoder matches the source
                    // RawFormat.
                    var imageCodecInfo = GetEncoder(fromImage.RawFormat);
                    var param = System.Drawing.Imaging.Encoder.Quality;
                    EncoderParameters ep = new EncoderParameters(1);
                    EncoderParameter ep1 = new EncoderParameter(param, quality);
                    ep.Param[0] = ep1;
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        bitmap.Save(memoryStream, imageCodecInfo, ep);
                        ep.Dispose();
                        ep1.Dispose();
                        return memoryStream.ToArray();

                    }
                }
            }
        }

        

        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // Searches the installed GDI+ encoders one by one by format GUID and returns null when
            // none match.
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }
        #endregion
        #endregion
    }
}
