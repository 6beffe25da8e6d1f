/*
 * Exports an icon as a XAML ResourceDictionary. It first saves an SVG beside the target, converts
 * that SVG into a WPF DrawingImage through SvgToDrawingProvider, and serialises the drawing with
 * XamlWriter. The markup is then indented, trimmed and wrapped with a keyed DrawingImage tag
 * before being written to the chosen path.
 */
using Velvotro.Common;
using Velvotro.Interfaces;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;

namespace Velvotro.Exporters
{
    public class XamlExporter:BaseExporter
    {

       

        #region Constructors

        public XamlExporter() : base()
        {

        }

        public XamlExporter(int size) : this()
        {
            Size = size;
        }

        #endregion Contructors

        public override FormatType Type => FormatType.Xaml;

        public override string FileExtension => ".xaml";

        public override string MimeType => "image/xaml+xml";


        public override int Size { get; protected set; }

        public override bool ExportIcon(Icon icon, Color color, string exportPath=null)
        {
            var size = GetPlatformSize(icon.Platform);

            if (string.IsNullOrEmpty(exportPath))
            {
                var saveFileDialog = new SaveFileDialog
                {
                    FileName = icon.Name,
                    DefaultExt = ".xaml",
                    Filter = "Xaml files (.xaml)|*.xaml",
                };

                var dialogResult = saveFileDialog.ShowDialog();
                if (dialogResult == true)
                    exportPath = saveFileDialog.FileName;
                else
                    return false;
            }

            // For example, "home.xaml" gives the intermediate "home.xaml.svg", which is left next
            // to the output.
            var svgPath = exportPath + ".svg";
            ExportIcon(svgPath, "svg", icon, color, size, size);

            var svg = File.ReadAllText(svgPath);
            var drawing = SvgToDrawingProvider.GetDrawingImage(icon.Id.ToString(), svg);
            var xml = FormatXml(XamlWriter.Save(drawing));

            // Removes the SvgLink attribute that the drawing carries, so the resource can be
            // loaded without that namespace.
            xml = xml.Replace(" svg:SvgLink.Key=\"DrawingLayer\"", "");

            var name = icon.Name.Replace(" ","_");
           
            // Drops the first two lines of the indented markup, which start with the XML
            // declaration from FormatXml, and joins the rest with the '\n' characters removed.
            xml = xml.Split('\n').Skip(2).Aggregate("", (a, i) => a = a + i);

            // The resource key joins the name and id. For example, "home page" with id 42 gives
            // "Velvotro_home_page_42".
            xml = @"<ResourceDictionary xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
    xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""
>

<DrawingImage x:Key=""Velvotro_" + name + "_" + icon.Id + @""">
" + xml + @"

</ResourceDictionary>";

            // File.Create overwrites any existing file at the path.
            using (var writer = new StreamWriter(File.Create(exportPath)))
            {
                writer.Write(xml);
            }
            return true;
        }

        /// <summary>
        /// Re-indents the XAML with two spaces. The UTF-8 writer puts a byte-order mark and the XML
        /// declaration at the start, on the first line that the caller drops.
        /// </summary>
        private string FormatXml(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            using (var ms = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(ms, new XmlWriterSettings() { Indent = true, IndentChars = "  ", NewLineChars = Environment.NewLine, Encoding = Encoding.UTF8 }))
                {
                    doc.Save(writer);
                }

                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        
    }
}
