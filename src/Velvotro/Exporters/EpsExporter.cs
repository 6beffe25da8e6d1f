/*
 * Saves an icon as EPS: asks for a path when none is given, then renders through the base pipeline
 * at the platform size.
 */
using Velvotro.Interfaces;
using Velvotro.Properties;
using Microsoft.Win32;
using System;
using System.IO.MemoryMappedFiles;
using System.Windows.Media;

namespace Velvotro.Exporters
{
    public class EpsExporter : BaseExporter
    {
        
        public override FormatType Type => FormatType.Eps;

        public override string FileExtension => ".eps";

        public override string MimeType => "application/eps";

        public override int Size { get; protected set; }

        #region Constructors

        public EpsExporter():base()
        {
            
        }

        public EpsExporter(string name, int size, SizeUnits units) : this()
        {
            Name = name;
            Size = size;
            Units = units;
        }

        #endregion Contructors

        #region Methods

        #region IExporter Members

        public override bool ExportIcon(Icon icon, Color color, string exportPath=null)
        {
            // Resolves Size into pixels for this icon's platform before any dialog opens.
            var size = GetPlatformSize(icon.Platform);

            if (string.IsNullOrEmpty(exportPath))
            {
                var saveFileDialog = new SaveFileDialog
                {
                    FileName = icon.Name,
                    DefaultExt = ".eps",
                    Filter = "Eps images (.eps)|*.eps",
                };

                var dialogResult = saveFileDialog.ShowDialog();
                // A cancelled dialog returns false and nothing is written.
                if (dialogResult == true)
                    exportPath = saveFileDialog.FileName;
                else
                    return false;
            }

            // Icons are square, so the same pixel size is used as both width and height for the
            // renderer.
            return ExportIcon(exportPath, "eps", icon, color, size, size);
        }

        #endregion

        #endregion Methods
    }
}
