/*
 * GDI+ bitmap helpers for shrinking images to a size limit, center-cropping to an aspect ratio,
 * resizing, and saving as PNG, GIF or quality-controlled JPEG. CropTo chains CropImage and
 * ResizeImage, while the other methods stand alone. New bitmaps are returned without disposing the
 * input, and the caller owns both.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;

namespace Lorlarix
{
    public static class Image
    {
        public static Bitmap ConstrainImage(Bitmap image, int maxSize)
        {
            // When both sides already fit, the input bitmap itself is returned, not a copy, so
            // disposing the result also disposes the caller's original.
            try
            {
                // check that image requires resize
                if (image.Height <= maxSize && image.Width <= maxSize) return image;

                // get new dimentions
                int width, height;
                // The longer side becomes maxSize and the other scales by the same factor, rounded
                // down: 1200x800 with maxSize 600 gives 600x400. Squares take the width branch.
                if (image.Height > image.Width)
                {
                    height = maxSize;
                    width = (int)Math.Floor(image.Width * ((double)maxSize / image.Height));
                }
                else
                {
                    width = maxSize;
                    height = (int)Math.Floor(image.Height * ((double)maxSize / image.Width));
                }

                // transform image
                Bitmap sizedImage = new Bitmap(width, height);
                // sizedImage was created with the default 32-bit ARGB pixel format, regardless of
                // the source's format.
                using (Graphics graph = Graphics.FromImage(sizedImage))
                {
                    graph.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graph.DrawImage(image, 0, 0, width, height);
                }                
                return sizedImage;
            }
            catch (Exception ex) { throw ex; }            
        }

        /// <summary>
        /// For a 400x300 source and a 100x100 target, the crop keeps the middle 300x300 (X offset
        /// 50) before scaling down.
        /// </summary>
        public static Bitmap CropTo(Bitmap bm, int width, int height)
        {
            try
            {
                // crop image
                using (Bitmap cropped = CropImage(bm, (double)width/height))
                {
                    // resize image
                    bm = ResizeImage(cropped, width, height);
                }
                // bm now refers to the new resized bitmap; the intermediate crop has been disposed
                // and the caller's input is untouched.
                return bm;
            }
            catch (Exception ex) { throw ex; }            
        }

        public static Bitmap CropImage(Bitmap image, double aspectRatio)
        {            
            try
            {                
                Rectangle sourceRectangle = new Rectangle();
                double sourceAspectRatio = (double)image.Width / image.Height;
                // A wider source keeps its full height and trims the sides evenly; a taller or
                // equal source keeps its full width and trims top and bottom.
                if (sourceAspectRatio > aspectRatio)
                {
                    sourceRectangle.Width = (int)Math.Round(aspectRatio * image.Height);
                    sourceRectangle.Height = image.Height;
                    sourceRectangle.Y = 0;
                    sourceRectangle.X = (int)Math.Round(((double)image.Width - sourceRectangle.Width) / 2);
                }
                else
                {
                    sourceRectangle.Width = image.Width;
                    sourceRectangle.Height = (int)Math.Round(image.Width / aspectRatio);
                    sourceRectangle.X = 0;
                    sourceRectangle.Y = (int)Math.Round(((double)image.Height - sourceRectangle.Height) / 2);
                }
                // Clone copies the rectangle into a new bitmap with the source's pixel format.
                return image.Clone(sourceRectangle, image.PixelFormat);
                
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Stretches to the exact size without keeping the aspect ratio.
        /// </summary>
        public static Bitmap ResizeImage(Bitmap image, int width, int height)
        {
            try
            {
                Bitmap dest = new Bitmap(width, height);
                using (Graphics graph = Graphics.FromImage(dest))
                {
                    graph.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graph.DrawImage(image, 0, 0, width, height);
                }
                return dest;
            }
            catch (Exception ex) { throw ex; }
        }

        public static FileInfo SaveBitmap(Bitmap bm, string path, long quality)
        {
            string extension = Path.GetExtension(path).ToLower();
            // Only .png and .gif, matched case-insensitively, are saved in their own format, where
            // quality is ignored; any other extension, including .bmp or none, is written as JPEG.
            if (extension == ".png" || extension == ".gif")
            {
                bm.Save(path, extension == ".png" ? ImageFormat.Png : ImageFormat.Gif);
                return new FileInfo(path);
            }
            ImageCodecInfo jpgEncoder = Image.GetEncoderInfo("image/jpeg");
            System.Drawing.Imaging.Encoder qualityEncoder = System.Drawing.Imaging.Encoder.Quality;
            // quality is the JPEG quality level, which the encoder expects from 0 to 100.
            EncoderParameter encoderParameter = new EncoderParameter(qualityEncoder, quality);
            EncoderParameters encoderParameters = new EncoderParameters(1);
            encoderParameters.Param[0] = encoderParameter;            
            bm.Save(path, jpgEncoder, encoderParameters);
            return new FileInfo(path);
        }

        private static ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            // Null when no installed encoder has that MIME type.
            return null;
        }

        public static int GetImageMaxSize(Bitmap bm)
        {
            // Returns the longer side, or the width on a tie.
            if (bm.Height <= bm.Width) return bm.Width;
            return bm.Height;            
        }
    }
} 
