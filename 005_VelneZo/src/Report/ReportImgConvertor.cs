/*
 * Converts images for report use: a WPF BitmapImage becomes a System.Drawing Bitmap through an
 * in-memory BMP encoding, and an image file path becomes a byte array. ImgToByte returns an empty
 * array for a null, empty or nonexistent path, and for any extension other than .svg, .png, .bmp
 * or .jpg. SVG files are rasterized through Utilities.Svg2BitmapConvertor and re-encoded as PNG
 * bytes. PNG, BMP and JPG files are loaded and saved again in the format they were decoded from.
 */
using VelneZo.Class.GraphOxyPlot;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows;

namespace VelneZo.Report
{
    static internal class ReportImgConvertor
    {
        static internal Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            using (var memoryStream = new MemoryStream())
            {
                var encoder = new BmpBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapImage as BitmapSource));
                encoder.Save(memoryStream);

                // Wrapping the stream-backed Bitmap in a second Bitmap copies its pixels, so the
                // result stays usable after the memory stream is disposed at the end of the using
                // block.
                return new Bitmap(new Bitmap(memoryStream));
            }
        }

        static internal byte[] ImgToByte(String imgPath)
        {
            byte[] imgByte;

            switch (imgPath)
            {
                case null:
                    imgByte = new byte[0];
                    break;

                case String ni when ni == string.Empty:
                    imgByte = new byte[0];
                    break;

                case String no when !File.Exists(no):
                    imgByte = new byte[0];
                    break;

                default:
                    // ToLower makes the match case-insensitive, so ".PNG" is handled like ".png";
                    // a path with no extension gives an empty string and falls through to the
                    // empty-array default.
                    switch (Path.GetExtension(imgPath).ToLower())
                    {
                        case ".svg":

                            var imgObj = Utilities.Svg2BitmapConvertor(imgPath);

                            // If the converter returns anything other than a Bitmap, including
                            // null, the method returns an empty array.
                            if (imgObj is Bitmap imgBmp)
                            {
                                using (var imgStream = new MemoryStream())
                                {
                                    imgBmp.Save(imgStream, System.Drawing.Imaging.ImageFormat.Png);
                                    imgStream.Position = 0;

                                    imgByte = imgStream.ToArray();
                                }

                                break;
                            }

                            imgByte = new byte[0];

                            break;

                        case ".png" or ".bmp" or ".jpg":
                            using (var file = System.Drawing.Image.FromFile(imgPath))

                            using (var imgStream = new MemoryStream())
                            {
                                // RawFormat keeps the decoded file's own encoding, so a .jpg
                                // yields JPEG bytes rather than being re-encoded as PNG.
                                file.Save(imgStream, file.RawFormat);
                                imgByte = imgStream.ToArray();
                            }

                            break;

                        default:
                            imgByte = new byte[0];
                            break;
                    }
                    break;
            }

            return imgByte;
        }
    }
}
