/*
 * Saves an icon as SVG text, asking for a path when none is given; the recolouring and namespace
 * handling happen in the base exporter.
 */
using Velvotro.Interfaces;
using Microsoft.Win32;
using System;
using System.IO.MemoryMappedFiles;
using System.Windows.Media;

namespace Velvotro.Exporters
{
    public class SvgExporter : BaseExporter
    {
        #region Constructors
        public SvgExporter():base() { }

        public SvgExporter(string name, int size, SizeUnits units) : this()
        {
            Name = name;
            Size = size;
            Units = units;
        }

        #endregion Contructors

        #region Methods

        #region IExporter Members

        public override FormatType Type => FormatType.Svg;

        public override string FileExtension => ".svg";

        public override string MimeType => "image/svg+xml";
        

        public override int Size { get; protected set; }

        public override bool ExportIcon(Icon icon, Color color, string exportPath=null)
        {
            // The size is passed on, but the base exporter's SVG branch writes the text without
            // using it.
            var size = GetPlatformSize(icon.Platform);

            if (string.IsNullOrEmpty(exportPath))
            {
                var saveFileDialog = new SaveFileDialog
                {
                    FileName = icon.Name,
                    DefaultExt = ".svg",
                    Filter = "Svg images (.svg)|*.svg"
                };

                var dialogResult = saveFileDialog.ShowDialog();
                // A cancelled dialog returns false and writes nothing.
                if (dialogResult == true)
                    exportPath = saveFileDialog.FileName;
                else
                    return false;
            }

            return ExportIcon(exportPath, "svg", icon, color, size, size);
        }



        #endregion

        #endregion Methods
    }
}
