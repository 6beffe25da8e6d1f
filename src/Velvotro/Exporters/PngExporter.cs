/*
 * Saves an icon as PNG, and for free-category icons also lets the save dialog pick SVG, PDF, EPS,
 * XAML or ICO by the chosen extension: the first three through the base pipeline, ICO and XAML
 * through their own exporters.
 */
using System;
using System.Linq;
using Velvotro.Core;
using Velvotro.Interfaces;
using Microsoft.Win32;
using System.Windows.Media;

namespace Velvotro.Exporters
{
    public class PngExporter : BaseExporter
    {
        public PngExporter() : base()
        {

        }

        public PngExporter(int size, SizeUnits units) : this()
        {
            Size = size;
            Units = units;
        }

        public PngExporter(string name, int size, SizeUnits units) : this(size, units)
        {
            Name = name;
        }

        public override FormatType Type => FormatType.Png;

        public override string FileExtension => ".png";

        public override string MimeType => "image/png";

        public override int Size { get; protected set; }

        /// <summary>
        /// With a path supplied, the output is always PNG, whatever that path's extension is.
        /// </summary>
        public override bool ExportIcon(Icon icon, Color color, string exportPath = null)
        {
            var size = GetPlatformSize(icon.Platform);

            var fileExtension = "png";
            if (!string.IsNullOrEmpty(exportPath))
            {
                return ExportIcon(exportPath, fileExtension, icon, color, size, size);
            }

            var saveFileDialog = new SaveFileDialog
            {
                FileName = icon.Name + "_" + size + "px",
                DefaultExt = ".png",
                Filter = @"Png images|*.png",
            };

            // Only free-category icons get the extra formats in the dialog's filter list.
            if (Icons8Core.IsFreeCategory(icon.Category))
            {
                saveFileDialog.Filter += @"|Svg images|*.svg|Pdf files|*.pdf|Eps files|*.eps|Xaml files|*.xaml|Ico files|*.ico";
            }

            var dialogResult = saveFileDialog.ShowDialog();
            if (dialogResult == true)
            {
                exportPath = saveFileDialog.FileName;
                // The text after the last '.' chooses the format passed to the base exporter. The
                // comparison is case-sensitive, so "HOME.SVG" is still treated as png.
                if (exportPath.Split('.').Last() == "svg")
                {
                    fileExtension = "svg";
                }

                if (exportPath.Split('.').Last() == "pdf")
                {
                    fileExtension = "pdf";
                }

                if (exportPath.Split('.').Last() == "eps")
                {
                    fileExtension = "eps";
                }

                // The converter makes neither ICO nor XAML, so their own exporters write those.
                if (exportPath.Split('.').Last() == "ico")
                {
                    return new IcoExporter("ICO").ExportIcon(icon, color, exportPath);
                }

                if (exportPath.Split('.').Last() == "xaml")
                {
                    return new XamlExporter(size).ExportIcon(icon, color, exportPath);
                }
            }
            else
            {
                return false;
            }

            return ExportIcon(exportPath, fileExtension, icon, color, size, size);
        }
    }
}
