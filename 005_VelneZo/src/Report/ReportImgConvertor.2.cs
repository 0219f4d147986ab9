/*
 * Turns images into forms used by the report templates. ImgToByte reads a file by its extension
 * and returns encoded bytes. SVG files are rendered to a bitmap and stored as PNG. PNG, BMP and
 * JPG files are re-saved in their own format. Every other case returns an empty array.
 * BitmapImage2Bitmap turns a WPF BitmapImage into a GDI+ Bitmap by way of an in-memory BMP.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Drawing;
using System.Drawing.Imaging;

namespace VelneZo.Report
{
    /// <summary>
    /// Class for image conversation
    /// </summary>
    static class ReportImgConvertor
    {
        /// <summary>
        /// Convert BitmapImage to Bitmap type
        /// </summary>
        /// <param name="bitmapImage"> Input image </param>
        /// <returns> Result </returns>
        internal static Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            // The WPF image is encoded as BMP into memory, then read back by System.Drawing.
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(outStream);

                // A GDI+ Bitmap made from a stream needs that stream for its lifetime. The copy
                // made here no longer depends on the stream that the using block disposes.
                return new Bitmap(bitmap);
            }
        }
        /// <summary>
        /// Convert img type to byte array
        /// </summary>
        /// <param name="imgPath"> Input img path </param>
        /// <returns> Result </returns>
        internal static byte[] ImgToByte(string imgPath)
        {
            byte[] result = new byte[0];
            switch (imgPath)
            {
                // A null or empty path returns an empty array without touching the file system.
                case "":
                case null:
                    result = new byte[0];
                    break;
                default:
                    if (File.Exists(imgPath))
                    {
                        // The extension is lowercased, so ".PNG" and ".png" are handled alike.
                        string Extention = Path.GetExtension(imgPath).ToLower();
                        switch (Extention)
                        {
                            case ".svg":
                                {
                                object _img = Utilities.Svg2BitmapConvertor(imgPath);
                                // If the SVG converter returns anything other than a Bitmap, the
                                // result stays empty.
                                if (_img is System.Drawing.Bitmap)
                                {
                                    using (MemoryStream outStream = new MemoryStream())
                                    {
                                        Bitmap img = (_img as System.Drawing.Bitmap);
                                        // SVG output is always encoded as PNG.
                                        img.Save(outStream, ImageFormat.Png);
                                        outStream.Position = 0;
                                        result = outStream.ToArray();
                                    }
                                }
                                }

                                break;
                            case ".png":
                            case ".bmp":
                            case ".jpg":
                                {
                                    using (System.Drawing.Image _img = System.Drawing.Image.FromFile(imgPath))

                                    using (MemoryStream outStream = new MemoryStream())
                                    {
                                        // RawFormat keeps the file's original encoding, so a JPG
                                        // stays JPEG bytes.
                                        _img.Save(outStream, _img.RawFormat);
                                        result = outStream.ToArray();
                                    }
                                }
                                break;
                            // Unlisted extensions such as ".jpeg" or ".gif" give an empty array.
                            default:
                                result = new byte[0];
                                break;
                        }
                    }
                    else
                    {
                        result = new byte[0];
                    }

                    break;
            }

            return result;
        }
    }
}
