/*
 * Renders SVG text into a WPF DrawingImage with SharpVectors, using one shared settings object.
 * The drawing is left unfrozen, so its users can recolour it in place. Unsupported content,
 * out-of-memory and XML errors give null. Any other exception triggers another try, up to five in
 * all, before it is logged and rethrown.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using Velvotro.Core;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;

namespace Velvotro.Common
{
    public class SvgToDrawingProvider
    { 
        /// <summary>
        /// The settings are shared by every call and are passed to each new reader.
        /// </summary>
        public static readonly WpfDrawingSettings Settings = new WpfDrawingSettings
        {
            IncludeRuntime = false,
            TextAsGeometry = false,
            OptimizePath = true,
            IgnoreRootViewbox = false,
            PixelWidth = 100,
            PixelHeight = 100,
            CultureInfo = System.Globalization.CultureInfo.InvariantCulture,
            DefaultFontName = "Arial"
        };

        /// <summary>
        /// key names the icon (its app id) in the log when its SVG cannot be drawn.
        /// </summary>
        public static DrawingImage GetDrawingImage(string key, string svg, int attempt = 0)
        {
            if (svg == null)
                return null;

            try
            {
                var reader = new FileSvgReader(Settings);
                return new DrawingImage(reader.Read(new StringReader(svg)));
            }
            catch (NotSupportedException)
            {
            }
            catch (OutOfMemoryException)
            {
            }
            catch (XmlException)
            {
            }
            catch (Exception e)
            {
                // attempt starts at 0, so the fifth failure takes it to 5 and rethrows. The throw
                // happens inside the outer calls' catch blocks, so it passes up through all of
                // them to the first caller.
                attempt++;
                if (attempt < 5)
                    return GetDrawingImage(key, svg, attempt);
                Icons8Core.Log.Error(e, "Failure to draw the SVG of " + key);
                throw;
            }

            return null;
        }

        /// <summary>
        /// The drawing of an SVG file the user chose; null when it cannot be read.
        /// </summary>
        public static DrawingImage GetSvgIconDrawing(string svg)
        {
            return GetDrawingImage("a user file", svg);
        }
    }

    public static class DrawingExtensions
    {
        /// <summary>
        /// Gives every solid fill and outline of the drawing the colour.
        /// </summary>
        public static void FillDrawingGroup(this DrawingGroup drawing, Color color)
        {
            Icons8Core.Svg.FillColor(Icons8Core.Svg.GetDrawings(drawing), color);
        }

        /// <summary>
        /// Puts the image on the clipboard as a bitmap of that size.
        /// </summary>
        public static void CopyToClipboard(this ImageSource image, int width, int height)
        {
            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                context.DrawImage(image, new Rect(0, 0, width, height));
            }
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            Clipboard.SetImage(bitmap);
        }
    }
}
