/*
 * Turns SVG files picked by the user in a Windows Forms open dialog into icon objects or file
 * handles. GetIconFromFile checks that the file exists and is within a 1 MiB size limit, then
 * reads its text. The SVG-to-drawing conversion both rejects unparsable files and decides whether
 * the icon is multicolor. The dialog methods log any exception and return an empty array instead
 * of throwing.
 */
using System;
using System.IO;
using System.Linq;
using Velvotro.Common;
using Velvotro.Interfaces;
using NLog;
using Velvotro.Core;
using Forms = System.Windows.Forms;

namespace Velvotro
{
    public static class FileSystemHelper
    {
        #region Private

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion

        public static Icon GetIconFromFile(string filePath)
        {
            var fi = new FileInfo(filePath);
            if (!fi.Exists)
                throw new FileNotFoundException("Icon file not found", filePath);

            // 1024 * 1024 bytes is 1 MiB, so a file of exactly 1,048,576 bytes is still accepted.
            if (fi.Length > 1024 * 1024)
                throw new ArgumentException("Icon is too large in file: " + filePath);

            var svg = File.ReadAllText(filePath);
            var drawing = SvgToDrawingProvider.GetSvgIconDrawing(svg);
            if (drawing == null)
                return null;

            // The Id is the current tick count modulo int.MaxValue followed by a comma. Name drops
            // only the extension, so "arrow.left.svg" gives "arrow.left".
            return new Icon
            {
                Id = (DateTime.UtcNow.Ticks % int.MaxValue) + ",",
                Category = null,
                Platform = PlatformType.My,
                Bitmap = true,
                Vector = true,
                CreatedDate = DateTime.UtcNow,
                Name = Path.GetFileNameWithoutExtension(fi.Name),
                Svg = svg,
                Tags = null,
                Popularity = 1000,
                IsMulticolorForce = Icons8Core.Svg.IsColor(drawing)
            };
        }

        public static Icon[] GetUserIconsByDialog()
        {
            var icons = new Icon[0];
            try
            {
                var ofd = new Forms.OpenFileDialog
                {
                    Filter = "SVG files (*.svg)|*.svg",
                    Multiselect = true,
                };

                if (ofd.ShowDialog() != Forms.DialogResult.OK)
                    return icons;

                // If one selected file throws, the exception escapes Select and the catch below
                // returns an empty array, dropping every selected icon, not just the bad one.
                // Files that fail to parse return null, and those nulls stay in the array.
                return ofd.FileNames
                    .Select(GetIconFromFile)
                    .ToArray();
            }
            catch (Exception e)
            {
                Log.Error(e, "Failure to read user icons to collection");
                return icons;
            }
        }

        public static FileInfo[] GetSvgFilesByDialog()
        {
            try
            {
                var ofd = new Forms.OpenFileDialog
                {
                    Filter = "SVG files (*.svg)|*.svg",
                    Multiselect = true,
                };

                if (ofd.ShowDialog() != Forms.DialogResult.OK)
                    return new FileInfo[0];

                return ofd.FileNames
                    .Select(f => new FileInfo(f))
                    .ToArray();
            }
            catch (Exception e)
            {
                Log.Error(e, "Failure to read list of SVG files");
                return new FileInfo[0];
            }
        }
    }
}
