/*
 * Builds a multi-size ICO file. Each size in Sizes is rendered to its own PNG through the base
 * pipeline, in parallel, and IcoEncoder then reads those PNGs back and packs them into one ICO
 * container. Images below 256 wide are stored as 32-bit bitmaps with an AND mask, and wider ones
 * as embedded PNG data.
 */
using Velvotro.Interfaces;
using Velvotro.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Windows.Media;

namespace Velvotro.Exporters
{
    public class IcoExporter : BaseExporter
    {
        
        public override FormatType Type => FormatType.Ico;

        public override string FileExtension => ".ico";

        public override string MimeType => "image/x-icon";

        public override int Size { get; protected set; }

        #region Constructors

        public IcoExporter() : base()
        {
            
        }

        /// <summary>
        /// sizes must be non-empty; Size takes its first entry, and that entry is also used to
        /// strip the size suffix from file names.
        /// </summary>
        public IcoExporter(int[] sizes) : this()
        {
            Size = sizes[0];
            Sizes = sizes;
        }

        /// <summary>
        /// The export menu names the format only; the file then holds the usual Windows icon
        /// sizes below the paid 128 pixels, as the licence checks an ICO by its first size.
        /// </summary>
        public IcoExporter(string name) : this(new[] { 16, 32, 48 })
        {
            Name = name;
        }

        #endregion Contructors

        #region Methods

        #region IExporter Members

        public override bool ExportIcon(Icon icon, Color color, string exportPath=null)
        {
            if (string.IsNullOrEmpty(exportPath))
            {
                // Spaces become underscores in the suggested name, for example
                // "velvotro_home_page".
                var iconName = icon.Name.Replace(' ','_');
                var saveFileDialog = new SaveFileDialog
                {
                    FileName = "velvotro_" + iconName,
                    DefaultExt = ".ico",
                    Filter = "ICO files (.ico)|*.ico",
                };

                var dialogResult = saveFileDialog.ShowDialog();
                if (dialogResult == true)
                    exportPath = saveFileDialog.FileName;
                else
                    return false;
            }


            // Only '\\' is treated as a separator when taking the file name.
            var fileName = exportPath.Split('\\').Last();
            // With Size 32, "velvotro_home_32px.ico" becomes "velvotro_home". Then ".ico" is
            // removed and spaces become underscores, giving the stem for the PNG names.
            var pngName= fileName.Replace($"_{Size}px.ico", "");
            pngName = pngName.Replace(".ico", "");
            pngName = pngName.Replace(" ", "_");
           
            // For example, "C:\out\velvotro_home_32px.ico" gives "C:\out\velvotro_home", and the
            // PNGs become "C:\out\velvotro_home_16.png" and so on.
            var pngPath = exportPath.Replace(fileName, pngName);

            // Duplicate sizes would give duplicate keys, and ToDictionary throws on those.
            var pngSizes = Sizes.ToDictionary(s => $"{pngPath}_{s}.png", s => s);
            // ToDictionary forces the parallel query to finish, so every PNG has been rendered
            // before the encoder reads the files.
            pngSizes.AsParallel().ToDictionary(f => f, f => ExportIcon(f.Key, "png", icon, color, f.Value, f.Value));

            return EncodeIco(pngSizes.Keys.ToArray(), exportPath);
        }

        /// <summary>
        /// Returns true whenever the encoder does not throw; a missing or unreadable PNG raises an
        /// exception from AddImage.
        /// </summary>
        private static bool EncodeIco(string[] pngFiles, string icoFile)
        {
            var encoder = new IcoEncoder();
            foreach (var f in pngFiles)
            {
                encoder.AddImage(f);
            }

            encoder.Save(icoFile);

            return true;
        }

        #endregion
        #endregion Methods
    }

    /// <summary>
    /// Collects bitmap frames through AddImage, then Save writes the ICO header, one directory
    /// entry per frame, and the image data.
    /// </summary>
    public sealed class IcoEncoder
    {
        /// <summary>
        /// List of BitmapSources that will become the various sizes packed into the ICO file
        /// </summary>
        private readonly List<System.Windows.Media.Imaging.BitmapSource> _Images = new List<System.Windows.Media.Imaging.BitmapSource>();

        public IcoEncoder() { }

        /// <summary>
        /// The name becomes a Uri, so it must be an absolute path. Only the first frame is kept,
        /// and a file with no frames adds nothing.
        /// </summary>
        public void AddImage(string fileName)
        {
            var iconFile = System.Windows.Media.Imaging.BitmapDecoder.Create(
                                new Uri(fileName),
                                System.Windows.Media.Imaging.BitmapCreateOptions.None,
                                System.Windows.Media.Imaging.BitmapCacheOption.None);

            if (iconFile.Frames.Count > 0)
            {
                var firstFrame = iconFile.Frames[0];
                _Images.Add(firstFrame);
            }
        }

        /// <summary>
        /// Returns the specified BitmapSource as a byte array, PNG-compressed for
        /// large images and as an uncompressed bitmap otherwise
        /// </summary>
        /// <param name="image">The image to convert to a byte array</param>
        /// <returns>The image as a byte array</returns>
        private static byte[] GetImageData(System.Windows.Media.Imaging.BitmapSource image)
        {
            byte[] data;

            using (var stream = new MemoryStream())
            {
                var wrtr = new BinaryWriter(stream);

                // The choice uses Width, which is in device-independent units, not PixelWidth.
                if (image.Width >= 256)
                {
                    //Vista Icon, compress to PNG
                    var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder()
                    {
                        Frames = {System.Windows.Media.Imaging.BitmapFrame.Create(image)}
                    };
                    encoder.Save(stream);
                }
                else
                {
                    //Regular icon, use uncompressed bitmaps
                    var width = image.PixelWidth;
                    // The image is treated as square, so the pixel count is width squared; 32
                    // gives 1024.
                    var imageSize = width * width;

                    var lineAdd = width / 8;
                    if ((lineAdd % 4) != 0)
                        lineAdd += 4 - lineAdd % 4;

                    //header
                    wrtr.Write(40); //fixed
                    wrtr.Write(width); //width
                    wrtr.Write(width * 2); //heigth x2
                    wrtr.Write((short)1); //fixed
                    wrtr.Write((short)32); //32 bit
                    wrtr.Write(0); //compression type
                    wrtr.Write((imageSize * 4) + (lineAdd * width)); //size including AND lines
                    wrtr.Write(new byte[16]); //this doesn't need to be filled unless someone wants to show off

                    //Convert to 32bpp BGRA
                    var pixelArray = new uint[imageSize];
                    // The stride is width*4 bytes, one uint per pixel, and the loops below read
                    // alpha from the top byte.
                    image.CopyPixels(pixelArray, width * 4, 0);

                    //Write from bottom up
                    for (var y = width - 1; y >= 0; y--)
                        for (var x = 0; x < width; x++)
                        {
                            // Bitmap rows are stored bottom-up, so y runs from the last row to the
                            // first.
                            uint pixel = pixelArray[(y * width + x)];
                            //Write fully transparent pixels as zero
                            if ((pixel >> 24) == 0)
                                wrtr.Write(0U);
                            else
                                wrtr.Write(pixel);
                        }

                    //AND lines
                    for (var y = width - 1; y >= 0; y--)
                    {
                        // Each mask byte covers 8 pixels, with the most significant bit first. A
                        // bit is set where alpha is below 128; for example, xx=0 sets 0x80.
                        for (var x = 0; x < (width / 8); x++)
                        {
                            byte pix = 0;
                            for (var xx = 0; xx < 8; xx++)
                                if ((pixelArray[(y * width + x * 8 + xx)] >> 24) < 128)
                                    pix |= (byte)(1 << (7 - (xx & 0x7)));

                            wrtr.Write(pix);
                        }

                        //Line add
                        for (var x = 0; x < lineAdd - width / 8; x++)
                            wrtr.Write((byte)0);
                    }
                }

                data = stream.ToArray();
            }

            return data;
        }

        /// <summary>
        /// Saves the images as an .ICO file to disk
        /// </summary>
        /// <param name="fileName">Filename to save the .ICO file as</param>
        public void Save(string fileName)
        {
            // File.Create replaces any existing file.
            if (fileName == null) throw new ArgumentNullException("fileName");
            using (var file = File.Create(fileName))
            {
                Save(file);
            }
        }

        /// <summary>
        /// Saves the images as an .ICO format to the specified Stream
        /// </summary>
        /// <param name="stream">Stream to save the .ICO file to</param>
        public void Save(Stream stream)
        {
            // The writer is not disposed, so the caller's stream stays open.
            var wrtr = new BinaryWriter(stream);
            var imageEntries = new Dictionary<int, byte[]>();

            //ICONDIR
            var iconDirSize = _Images.Count * 16 + 6;

            wrtr.Write((ushort)0x0000); //idReserved, must be 0
            wrtr.Write((ushort)0x0001); //idType, 1=ICON
            wrtr.Write((ushort)_Images.Count); //idCount, number of icons in the file

            //ICONDIRENTRY, in the ascending order the data is written in
            foreach (var bmpFrame in _Images.OrderBy(i => i.PixelWidth))
            {
                var data = GetImageData(bmpFrame);

                //Add to our icon image list
                imageEntries.Add(bmpFrame.PixelWidth, data);

                // A width of 256 wraps to 0 in the byte, which is how ICO stores 256.
                wrtr.Write((byte)(bmpFrame.PixelWidth)); //bWidth, width of image
                wrtr.Write((byte)(bmpFrame.PixelHeight)); //bWidth, height of image
                wrtr.Write((byte)0); //bColorCount, number of colours in the colour palette
                wrtr.Write((byte)0); //bReserved, must be 0
                wrtr.Write((ushort)0x0001); //wPlanes, color planes
                wrtr.Write((ushort)32); //wBitCount, bits per pixel
                wrtr.Write(data.Length); //lBytesInRes, length of the DIB or PNG data
                wrtr.Write(iconDirSize); //lImageOffset, Location of the DIB or PNG data

                iconDirSize += data.Length;
            }

            //Write out all of our image data (in ascending order)
            foreach (var icon in imageEntries.OrderBy(kvp => kvp.Key).Select(i => i.Value))
                wrtr.Write(icon);
        }
    }
}
