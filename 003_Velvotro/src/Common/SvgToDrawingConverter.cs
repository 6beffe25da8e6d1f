/*
 * Renders SVG text into a frozen WPF ImageSource with SharpVectors, using one shared settings
 * object. The cancellation token is checked after every step, and a cancelled render returns null
 * instead of throwing. Unsupported content, out-of-memory and XML errors also give null. Any other
 * exception triggers another try, up to five in all, before it is rethrown.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Media;
using System.Xml;
using Velvotro.Core;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;

namespace Velvotro.Common
{
    public class SvgToDrawingConverter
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

        public static ImageSource GetDrawingImage(bool multiColor, string svg, CancellationToken token, int attempt = 0)
        {
            if (svg == null || token.IsCancellationRequested)
                return null;

            try
            {
                var reader = new FileSvgReader(Settings);
                if (token.IsCancellationRequested)
                    return null;

                var drawing = reader.Read(new StringReader(svg));
                if (token.IsCancellationRequested)
                    return null;

                // Single-color icons are refilled with Icons8Core.CurrentColor; multi-color icons
                // keep the colors in their SVG.
                if (!multiColor)
                    drawing.FillDrawingGroup(Icons8Core.CurrentColor);
                if (token.IsCancellationRequested)
                    return null;

                var result = new DrawingImage(drawing);
                if (token.IsCancellationRequested)
                    return null;

                // A frozen DrawingImage can no longer change and, as with any frozen WPF object,
                // can be used from threads other than the one that built it.
                result.Freeze();
                if (token.IsCancellationRequested)
                    return null;

                return result;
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
            catch (Exception)
            {
                // attempt starts at 0, so the fifth failure takes it to 5 and rethrows. The throw
                // happens inside the outer calls' catch blocks, so it passes up through all of
                // them to the first caller.
                attempt++;
                if (attempt < 5)
                    return GetDrawingImage(multiColor, svg, token, attempt);
                throw;
            }

            return null;
        }
    }
}
