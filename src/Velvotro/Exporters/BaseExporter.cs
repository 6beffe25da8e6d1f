/*
 * Exports an icon by turning its SVG into the target file. GetIconSvg loads the data if needed,
 * picks the simplified variant for SVG output, recolours single-colour artwork through ApplyColor
 * and adds the SVG namespace. SVG text is written straight to disk. Every other format is written
 * to a temp file and rendered by the bundled rsvg-convert process into a file of its own, whose
 * bytes are saved. Subclasses supply the format metadata and a public ExportIcon that chooses the
 * path and pixel size, then call the protected ExportIcon.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Velvotro.Core;
using Velvotro.Interfaces;
using Velvotro.Messages;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Velvotro.Exporters
{
    public abstract class BaseExporter: IIconExporter
    {

        /// <summary>
        /// Matches each brace-delimited block, braces included, so each CSS rule body inside a
        /// &lt;style&gt; element can be recoloured separately.
        /// </summary>
        private static readonly Regex StyleRegex = new Regex(@"\{([^\}]+)\}", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>
        /// Matches only a value that is '#' plus six hex digits with nothing but whitespace around
        /// it, or the closing brace of a rule's last declaration after it, so short forms, named
        /// colours and rgb() values are left as they are.
        /// </summary>
        private static readonly Regex ColorRegex = new Regex(@"(?<=^\s*)#[a-fA-F0-9]{6}(?=\s*\}?\s*$)", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);


        public abstract FormatType Type { get; }

        public abstract string FileExtension { get; }

        public abstract string MimeType { get; }

        /// <summary>
        /// Values below 9 are read by GetPlatformSize as a one-based position in the platform's
        /// size list; larger values are pixel sizes.
        /// </summary>
        public abstract int Size { get; protected set; }

        private string _name;

        /// <summary>
        /// The format, a space and the size, such as "PNG 50", unless a constructor names it.
        /// </summary>
        public string Name
        {
            get { return _name ?? $"{Type.ToString().ToUpperInvariant()} {Size}"; }
            protected set { _name = value; }
        }

        public SizeUnits Units { get; protected set; }


        public abstract bool ExportIcon(Icon icon, Color color, string exportPath = null);

        /// <summary>
        /// The list of pixel sizes an ICO export renders, one image per entry.
        /// </summary>
        public int[] Sizes { get; protected set; }

        /// <summary>
        /// The sizes array must be non-empty, because Size is taken from its first entry; an empty
        /// array throws IndexOutOfRangeException.
        /// </summary>
        public static T Create<T>(int[] sizes, SizeUnits units) where T : BaseExporter, new()
        {
            return new T() { Sizes = sizes, Size = sizes[0], Units = units };

        }

        #region Properties

        public int SizeIndex { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Always recolours icon.Svg, even for multicolour icons, and returns the text as UTF-8
        /// bytes from the StreamWriter's default encoding.
        /// </summary>
        public byte[] GetIconSvgData(Icon icon, Color color)
        {
            using (var stream = new MemoryStream())
            using (var writer = new StreamWriter(stream))
            {
                writer.Write(ApplyColor(icon.Svg, color));
                // The writer buffers its output, so it must be flushed before the stream's bytes
                // are read.
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// outputFormat is passed to rsvg-convert as its -f value, and a width or height of 0
        /// leaves that dimension out of the arguments. Any exception is logged and becomes false,
        /// so callers only ever see a bool.
        /// </summary>
        protected virtual bool ExportIcon(string destPath, string outputFormat, Icon icon, Color color, int width = 0, int height = 0)
        {
            try
            {
                var svg = GetIconSvg(outputFormat, icon, color);

                // SVG needs no renderer, so it bypasses the converter and the rating counter.
                if (outputFormat == "svg")
                {
                    File.WriteAllText(destPath, svg);
                    return true;
                }

                // Checks for the converter before any temp file is made and reports the problem to
                // the UI through the messenger.
                if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "RsvgConvert", "rsvg-convert.exe")))
                {
                    Messenger.Default.Send(new ErrorMessage("Export Failed", "Export component not found. Antiviruses usually block it.", "Add rsvg-convert.exe to the white list and reinstall Pichon."));
                    return false;
                }

                // GetTempFileName creates an empty file; the writer below overwrites it because
                // append is false.
                var tempFile = Path.GetTempFileName();
                using (var writer = new StreamWriter(tempFile, false))
                {
                    writer.Write(svg);
                }

                byte[] data;
                try
                {
                    data = ConvertFromSvg(tempFile, outputFormat, width, height);
                }
                finally
                {
                    // Both temp files go, whether the conversion worked or not.
                    File.Delete(tempFile);
                    File.Delete(tempFile + "." + outputFormat);
                }

                if (data == null || data.Length == 0)
                {
                    return false;
                }

                File.WriteAllBytes(destPath, data);
                return true;
            }
            catch (Exception e)
            {
                Icons8Core.Log.Error(e, "Failed to export icon");
                return false;
            }
        }

        private string GetIconSvg(string outputFormat, Icon icon, Color color)
        {
            var svg = icon.Svg;
            var settingsService = SimpleIoc.Default.GetInstance<ISettingsService>();
            // The simplified variant is used only for SVG files, when the setting is on and such a
            // variant exists; rendered formats always start from the full Svg.
            if (outputFormat == "svg" && settingsService.SimplifiedSvg && icon.SvgS != null)
            {
                svg = icon.SvgS;
            }

            // Multicolour icons keep their own colours; the chosen colour is applied only to
            // single-colour artwork.
            if (!icon.IsMulticolor)
            {
                svg = ApplyColor(svg, color);
            }

            // Every "<svg " in the text gets the default namespace, so XML tools and the renderer
            // read the elements as SVG.
            if (!svg.Contains(@"xmlns=""http://www.w3.org/2000/svg"))
            {
                svg = svg.Replace("<svg ", @"<svg xmlns=""http://www.w3.org/2000/svg"" ");
            }

            return svg;
        }

        /// <summary>
        /// Black returns the input text untouched, without parsing it. Any other colour parses the
        /// SVG, so malformed markup throws XmlException, which the protected ExportIcon catches.
        /// </summary>
        protected static string ApplyColor(string svg, Color color)
        {
            if (color == Colors.Black)
            {
                return svg;
            }

            var doc = XDocument.Parse(svg);
            var nm = new XmlNamespaceManager(new NameTable());
            nm.AddNamespace("svg", "http://www.w3.org/2000/svg");

            // Alpha is dropped. For example, R=255, G=128, B=0 gives "#FF8000".
            var hexColor = "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");

            if (doc.Root==null)
            {
                return doc.ToString();
            }

            // Fill attributes that are empty or "none" (any case) are kept, so holes and unfilled
            // shapes stay unfilled.
            foreach (var element in doc.Root.XPathSelectElements(@"//*[@fill]"))
            {
                var attribute = element.Attribute("fill");
                if (!string.IsNullOrEmpty(attribute.Value) &&
                    string.Compare(attribute.Value, "none", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    attribute.Value = hexColor;
                }
            }

            // Any non-empty stroke value is replaced, whatever it was.
            foreach (var element in doc.Root.XPathSelectElements(@"//*[@stroke]"))
            {
                var attribute = element.Attribute("stroke");
                if (!string.IsNullOrEmpty(attribute.Value))
                {
                    attribute.Value = hexColor;
                }
            }

            // Colour values in inline style declarations are rewritten through
            // ReplaceColorInStyle.
            foreach (var element in doc.Root.XPathSelectElements(@"//*[@style]"))
            {
                var attribute = element.Attribute("style");
                if (!string.IsNullOrEmpty(attribute.Value))
                {
                    attribute.Value = ReplaceColorInStyle(attribute.Value, hexColor);
                }
            }

            // An element with no fill or stroke attribute, and with no fill: or stroke: in its
            // style, gets an explicit fill. Otherwise it would fall back to the renderer's default
            // black.
            foreach (var element in doc.Root.XPathSelectElements(@"//*", nm))
            {
                if (element.Name == "style" || element.Name == "g" || element.Name == "svg" || element.Attribute("fill") != null || element.Attribute("stroke") != null)
                {
                    continue;
                }

                var style = element.Attribute("style")?.Value;
                if (style == null || (!style.Contains("fill:") && !style.Contains("stroke:")))
                {
                    element.SetAttributeValue("fill", hexColor);
                }
            }

            // The svg prefix is resolved through nm, so this finds only <style> elements in the
            // SVG namespace; each {…} rule body is recoloured separately.
            foreach (var element in doc.Root.XPathSelectElements(@"//svg:style", nm))
            {
                if (!string.IsNullOrEmpty(element.Value))
                {
                    element.Value = StyleRegex.Replace(element.Value, match => ReplaceColorInStyle(match.Value, hexColor));
                }
            }

            return doc.ToString();
        }


        /// <summary>
        /// Splits on ';' and then on ':', and replaces any value that is #rrggbb, whatever the
        /// property. For example, "fill:#112233;opacity:0.5" becomes
        /// "fill:#FF8000;opacity:0.5". Declarations that do not split into exactly two parts are
        /// kept unchanged, and empty segments are dropped, so a trailing ';' disappears.
        /// </summary>
        private static string ReplaceColorInStyle(string style, string newColor)
        {
            var parts = style.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                var keyValue = parts[i].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (keyValue.Length != 2)
                {
                    continue;
                }

                var key = keyValue[0];
                var value = ColorRegex.Replace(keyValue[1], newColor);
                parts[i] = key + ":" + value;
            }

            return string.Join(";", parts);
        }

        /// <summary>
        /// Returns null when the process produced nothing.
        /// </summary>
        private static byte[] ConvertFromSvg(string svgFile, string outputFormat, int width = 0, int height = 0)
        {
            var data = RunProcess(svgFile, outputFormat, width, height);
            if (data == null || data.Length == 0)
            {
                return null;
            }

            return data;
        }

        /// <summary>
        /// For width 32, height 32 and format png, the arguments are -w 32 -h 32 -f png -o and the
        /// quoted output path (the temp file's path plus ".png"), then the quoted temp file path. The
        /// converter writes that file itself, so no converter's text-mode output can alter the bytes.
        /// Data is returned only when the process exits with code 0; otherwise the result is null.
        /// </summary>
        private static byte[] RunProcess(string svgFile, string outputFormat, int width = 0, int height = 0)
        {
            Icons8Core.Log.Debug($"Starting svg export process. SourceFile: '{svgFile}', OutputFormat: '{outputFormat}', Width: '{width}', Height: '{height}'");

            byte[] data = null;
            using (var stream = new MemoryStream())
            {
                using (var process = new Process())
                {
                    var sizeArgs = string.Empty;
                    if (width > 0)
                    {
                        sizeArgs = "-w " + width.ToString();
                    }

                    if (height > 0)
                    {
                        sizeArgs += " -h " + height;
                    }

                    process.StartInfo.Arguments = sizeArgs + " -f " + outputFormat + " -o \"" + svgFile + "." + outputFormat + "\" \"" + svgFile + "\"";
                    process.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "RsvgConvert", "rsvg-convert.exe");
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;
                    process.Start();

                    // Stdout is read to its end before waiting. If the process were waited on
                    // first, it could block on a full pipe and never exit.
                    process.StandardOutput.BaseStream.CopyTo(stream);

                    // Waits at most 5000 ms, then tries to kill the process; a failed kill is only
                    // logged.
                    if (!process.WaitForExit(5000))
                    {
                        Icons8Core.Log.Error($"rsvg-convert.exe process didn't exit after '{5000}' milliseconds. Going to kill it. SourceFile: '{svgFile}', OutputFormat: '{outputFormat}', Width: '{width}', Height: '{height}'");
                        try
                        {
                            process.Kill();
                        }
                        catch (Exception e)
                        {
                            Icons8Core.Log.Error(e, $"Failed to kill rsvg-convert.exe process. SourceFile: '{svgFile}', OutputFormat: '{outputFormat}', Width: '{width}', Height: '{height}'");
                        }

                    }

                    if (process.ExitCode == 0)
                    {
                        data = File.ReadAllBytes(svgFile + "." + outputFormat);
                        Icons8Core.Log.Debug($"Succesully exported svg. SourceFile: '{svgFile}', OutputFormat: '{outputFormat}', Width: '{width}', Height: '{height}'");
                    }
                    else
                    {
                        Icons8Core.Log.Error($"Failed to export svg. ExitCode: '{process.ExitCode}', SourceFile: '{svgFile}', OutputFormat: '{outputFormat}', Width: '{width}', Height: '{height}'");
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// When Size is below 9 it is a one-based position in the platform's export sizes. For
        /// example, Size 3 with five sizes gives sizes[2], and a position past the end gives the
        /// last size.
        /// </summary>
        public virtual int GetPlatformSize(PlatformType platform)
        {
            if (Size < 9)
            {
                var sizes = platform.GetExportSizes();
                return sizes.Length > Size ? sizes[Size - 1] : sizes.Last();
            }

            return Size;
        }

        #endregion Methods
    }
}
