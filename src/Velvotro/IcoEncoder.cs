/*
 * Builds a Windows .ico file from image files. AddImage decodes each file and keeps only its first
 * frame. Save writes the icon header, one 16-byte directory entry per image, and then each image's
 * encoded data. Images 256 pixels or wider are stored as PNG. Smaller ones are stored as a 32-bit
 * bitmap with an XOR color mask and a 1-bit AND transparency mask.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Velvotro
{
    public sealed class IcoEncoder
    {
        /// <summary>
        /// Kept in the order images were added; Save writes the directory entries and data in
        /// ascending width order.
        /// </summary>
        private readonly List<BitmapSource> _Images = new List<BitmapSource>();

        public IcoEncoder()
        {
        }

        public void AddImage(string fileName)
        {
            var decoder = BitmapDecoder.Create(
                new Uri(fileName),
                BitmapCreateOptions.None,
                BitmapCacheOption.None);
            if (decoder.Frames.Count > 0)
            {
                var bitmap = decoder.Frames[0];
                _Images.Add(bitmap);
            }
        }

        /// <summary>
        /// The bitmap branch expects a square image whose width is divisible by 8. Height is taken
        /// from the width, and the AND mask packs 8 pixels into each byte.
        /// </summary>
        private static byte[] GetImageData(BitmapSource image)
        {
            byte[] res;
            using (var ms = new MemoryStream())
            {
                var iw = new BinaryWriter(ms);

                if (image.Width >= 256)
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(image));
                    encoder.Save(ms);
                }
                else
                {
                    var width = image.PixelWidth;
                    var size = width*width;
                    // Each AND-mask row holds width/8 bytes, padded up to a multiple of 4. For
                    // width 16, 2 bytes become 4; for width 48, 6 bytes become 8.
                    var stride = width/8;
                    if ((stride%4) != 0)
                        stride += 4 - stride%4;

                    // BITMAPINFOHEADER
                    iw.Write(40); // Header size
                    iw.Write(width); // Width
                    iw.Write(width*2); // Height: double to scale for XOR and AND mask
                    iw.Write((short) 1); // Planes
                    iw.Write((short) 32); // Bits per pixel
                    iw.Write(0); // Compression: none
                    // For width 32 this is 32*32*4 = 4096 bytes of color plus 4*32 = 128 bytes of
                    // mask, 4224 bytes in total.
                    iw.Write(size*4 + stride*width); // Image size
                    iw.Write(new byte[16]); // Unused for Ico files.
                    // BitmapSource.CopyPixels stores the lines from top to
                    // bottom, which is then reversed later while writing.
                    var data = new uint[size];
                    image.CopyPixels(data, width*4, 0);
                    // XOR mask: pixel colors
                    for (var y = width - 1; y >= 0; y--)
                    {
                        for (var x = 0; x < width; x++)
                        {
                            var val = data[y*width + x];
                            // A pixel whose alpha byte is zero is written as all zeros, which
                            // clears any color left in its other channels.
                            if ((val >> 24) == 0) // Alpha = 0?
                                iw.Write((uint) 0);
                            else
                                iw.Write(val);
                        }
                    }
                    for (var y = width - 1; y >= 0; y--)
                    {
                        // AND mask: binary is pixel is transparent or not.
                        for (var x = 0; x < width/8; x++)
                        {
                            byte val = 0;
                            for (var e = 0; e < 8; e++)
                            {
                                // An alpha below 128 sets the bit, marking that pixel transparent.
                                // Bit 7 holds the leftmost of the eight pixels.
                                if ((data[y*width + x*8 + e] >> 24) < 128)
                                    val |= (byte) (1 << (7 - (e & 0x07)));
                            }
                            iw.Write(val);
                        }
                        // Pads the row with zero bytes up to the 4-byte-aligned stride.
                        for (var x = 0; x < stride - width/8; x++)
                            iw.Write((byte) 0);
                    }
                }

                res = ms.ToArray();
            }
            return res;
        }

        public void Save(string fileName)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");
            using (var fs = File.Create(fileName))
                Save(fs);
        }

        public void Save(Stream stream)
        {
            var iw = new BinaryWriter(stream);
            var imgData = new List<byte[]>();

            // ICO header
            var offset = _Images.Count*16 + 6;
            // Writes a reserved 0, then type 1 for icon, then the image count. The first data
            // block starts after the 6-byte header and all 16-byte entries, for example 6 + 3*16 =
            // 54 for three images.
            iw.Write((ushort) 0);
            iw.Write((ushort) 1);
            iw.Write((ushort) _Images.Count);
            foreach (var image in _Images.OrderBy(i => i.PixelWidth))
            {
                var data = GetImageData(image);
                imgData.Add(data);
                // Width and height are written as single bytes, so 256 becomes 0, which the format
                // reads as 256.
                iw.Write((byte) image.PixelWidth);
                iw.Write((byte) image.PixelHeight);
                iw.Write((byte) 0);
                iw.Write((byte) 0);
                iw.Write((ushort) 1);
                iw.Write((ushort) 32);
                iw.Write(data.Length);
                iw.Write(offset);
                offset += data.Length;
            }
            // Data blocks are written in the order of the entries above, whose offsets assume it.
            foreach (var data in imgData)
                iw.Write(data);
        }
    }
}
