/*
 * Imports SVG icons from disk. A file dialog collects the chosen .svg paths, and GetIconFromFile
 * turns one path into an Icon once its SVG content converts to a drawing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Model;
using Microsoft.Win32;

namespace Velvotro.Common
{
    public static class FileSystemHelper
    {
        /// <summary>
        /// Throws for a missing file or one over 1 MiB (1,048,576 bytes). Returns null when the SVG
        /// yields no drawing, and otherwise returns a new Icon that holds the raw SVG text.
        /// </summary>
        public static Icon GetIconFromFile(string filePath)
        {
            var info = new FileInfo(filePath);
            if (!info.Exists) throw new FileNotFoundException("Icon file not found", filePath);
            if (info.Length > 1024 * 1024) throw new ArgumentException("Icon is too large in file: " + filePath);

            var content = File.ReadAllText(filePath);

            var drawing = SvgToDrawingProvider.GetSvgIconDrawing(content);
            if (drawing == null) return null;

            // A new Guid on every call means importing the same file twice gives two separate
            // icons.
            return new Icon
            {
                Id = Guid.NewGuid().ToString(),
                Category = null,
                Platform = PlatformType.ADesktop,
                Bitmap = true,
                Vector = true,
                CreatedDate = DateTime.UtcNow,
                Name = Path.GetFileNameWithoutExtension(info.Name),
                Svg = content,
                Tags = null,
                Popularity = 1000
            };
        }

        /// <summary>
        /// Returns an empty sequence when the dialog is cancelled or throws. On success the
        /// FileInfo objects are created lazily as the caller enumerates.
        /// </summary>
        public static IEnumerable<FileInfo> GetSvgFilesByDialog()
        {
            try
            {
                var dlg = new OpenFileDialog
                {
                    Filter = "SVG files (*.svg)|*.svg",
                    Multiselect = true
                };

                if (dlg.ShowDialog() == true)
                    return dlg.FileNames.Select(f => new FileInfo(f));
                return new FileInfo[0];
            }
            catch (Exception)
            {
                return new FileInfo[0];
            }
        }
    }
}
