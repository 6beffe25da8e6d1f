/*
 * Saves an icon as PDF: asks for a path when none is given, then renders through the base pipeline
 * at the platform size.
 */
using System;
using System.Windows.Media;
using Velvotro.Interfaces;
using Microsoft.Win32;

namespace Velvotro.Exporters
{
    public class PdfExporter : BaseExporter
    {
        #region IExporter Members

        public override FormatType Type => FormatType.Pdf;

        public override string FileExtension => ".pdf";

        public override string MimeType => "application/pdf";

        public override int Size { get; protected set; }

        public PdfExporter() : base()
        {
            
        }

        public PdfExporter(string name, int size, SizeUnits units) : this()
        {
            Name = name;
            Size = size;
            Units = units;
        }

        public override bool ExportIcon(Icon icon, Color color, string exportPath = null)
        {
            // Resolves Size into pixels for this icon's platform.
            var size = GetPlatformSize(icon.Platform);

            if (string.IsNullOrEmpty(exportPath))
            {
                var saveFileDialog = new SaveFileDialog
                {
                    FileName = icon.Name,
                    DefaultExt = ".pdf",
                    Filter = "Pdf images (.pdf)|*.pdf"
                };

                var dialogResult = saveFileDialog.ShowDialog();
                // A cancelled dialog returns false and writes nothing.
                if (dialogResult == true)
                    exportPath = saveFileDialog.FileName;
                else
                    return false;
            }

            // The same pixel size is used for width and height, since icons are square.
            return ExportIcon(exportPath, "pdf", icon, color, size, size);
        }

        #endregion
    }
}
