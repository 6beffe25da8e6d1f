/*
 * Stand-in for SharpVectors, which no registry serves: only the members the app calls. The reader
 * turns SVG text into a WPF DrawingGroup: path, rect, circle, ellipse, line, polyline and polygon,
 * their fill, stroke and opacity from attributes or the style attribute (inherited through g),
 * transform on groups and shapes, and the root viewBox. Gradients, text, CSS classes and <use>
 * are not read; an unknown paint is drawn black, as SVG's default fill.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using SharpVectors.Renderers.Wpf;

namespace SharpVectors.Renderers.Wpf
{
    /// <summary>
    /// Of these settings this stub reads only IgnoreRootViewbox. PixelWidth, CultureInfo and the
    /// rest have no effect, and numbers always parse with the invariant culture. SharpVectors
    /// applies them; TextAsGeometry, for one, decides whether text is drawn as path geometry.
    /// </summary>
    public class WpfDrawingSettings
    {
        public bool IncludeRuntime { get; set; }
        public bool TextAsGeometry { get; set; }
        public bool OptimizePath { get; set; }
        public bool IgnoreRootViewbox { get; set; }
        public int PixelWidth { get; set; }
        public int PixelHeight { get; set; }
        public CultureInfo CultureInfo { get; set; }
        public string DefaultFontName { get; set; }
    }
}

namespace SharpVectors.Converters
{
    public class FileSvgReader
    {
        private static readonly Regex Numbers = new Regex(@"[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?");
        private static readonly Regex Transforms = new Regex(@"(\w+)\s*\(([^)]*)\)");
        private readonly WpfDrawingSettings _settings;

        public FileSvgReader(WpfDrawingSettings settings)
        {
            _settings = settings;
        }

        public DrawingGroup Read(TextReader reader)
        {
            var xml = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore });
            var root = XDocument.Load(xml).Root;
            if (root == null || root.Name.LocalName != "svg")
                throw new NotSupportedException("Not an SVG document");

            var style = new Dictionary<string, string> { { "fill", "black" } };
            var drawing = ReadGroup(root, style);
            var viewBox = Nums(Attr(root, "viewBox"));
            if (viewBox.Length == 4 && !_settings.IgnoreRootViewbox)
            {
                var box = new Rect(viewBox[0], viewBox[1], viewBox[2], viewBox[3]);
                drawing.ClipGeometry = new RectangleGeometry(box);
                // Paints nothing, and no recolouring touches it, but keeps the whole view box in
                // the drawing's bounds, so an icon keeps its margins.
                drawing.Children.Add(new GeometryDrawing(new DrawingBrush(), null, new RectangleGeometry(box)));
            }
            return drawing;
        }

        private DrawingGroup ReadGroup(XElement element, Dictionary<string, string> inherited)
        {
            var group = new DrawingGroup { Transform = ReadTransform(Attr(element, "transform")) };
            var style = ReadStyle(element, inherited);
            group.Opacity = Num(Get(style, "opacity"), 1);
            style.Remove("opacity");
            foreach (var child in element.Elements())
            {
                var name = child.Name.LocalName;
                if (name == "g" || name == "svg" || name == "a")
                {
                    group.Children.Add(ReadGroup(child, style));
                    continue;
                }
                var geometry = ReadGeometry(child);
                if (geometry == null)
                    continue;
                var shapeStyle = ReadStyle(child, style);
                // A parsed path comes back frozen; its copy takes the shape's transform.
                if (geometry.IsFrozen)
                    geometry = geometry.Clone();
                geometry.Transform = ReadTransform(Attr(child, "transform"));
                var opacity = Num(Get(shapeStyle, "opacity"), 1);
                var brush = Paint(Get(shapeStyle, "fill"), opacity * Num(Get(shapeStyle, "fill-opacity"), 1));
                var strokeBrush = Paint(Get(shapeStyle, "stroke"), opacity * Num(Get(shapeStyle, "stroke-opacity"), 1));
                var pen = strokeBrush == null ? null : new Pen(strokeBrush, Num(Get(shapeStyle, "stroke-width"), 1))
                {
                    StartLineCap = Cap(Get(shapeStyle, "stroke-linecap")),
                    EndLineCap = Cap(Get(shapeStyle, "stroke-linecap")),
                    LineJoin = Get(shapeStyle, "stroke-linejoin") == "round" ? PenLineJoin.Round
                        : Get(shapeStyle, "stroke-linejoin") == "bevel" ? PenLineJoin.Bevel : PenLineJoin.Miter
                };
                if (brush != null || pen != null)
                    group.Children.Add(new GeometryDrawing(brush, pen, geometry));
            }
            return group;
        }

        private Geometry ReadGeometry(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "path":
                    var d = Attr(e, "d");
                    if (string.IsNullOrWhiteSpace(d))
                        return null;
                    // F0 is the even-odd rule, F1 SVG's default non-zero rule.
                    var evenOdd = (Attr(e, "fill-rule") ?? Get(ReadStyle(e, new Dictionary<string, string>()), "fill-rule")) == "evenodd";
                    return Geometry.Parse((evenOdd ? "F0 " : "F1 ") + d);
                case "rect":
                    var rx = Num(Attr(e, "rx"), Num(Attr(e, "ry"), 0));
                    return new RectangleGeometry(new Rect(Num(Attr(e, "x"), 0), Num(Attr(e, "y"), 0), Num(Attr(e, "width"), 0), Num(Attr(e, "height"), 0)),
                        rx, Num(Attr(e, "ry"), rx));
                case "circle":
                    var r = Num(Attr(e, "r"), 0);
                    return new EllipseGeometry(new Point(Num(Attr(e, "cx"), 0), Num(Attr(e, "cy"), 0)), r, r);
                case "ellipse":
                    return new EllipseGeometry(new Point(Num(Attr(e, "cx"), 0), Num(Attr(e, "cy"), 0)), Num(Attr(e, "rx"), 0), Num(Attr(e, "ry"), 0));
                case "line":
                    return new LineGeometry(new Point(Num(Attr(e, "x1"), 0), Num(Attr(e, "y1"), 0)), new Point(Num(Attr(e, "x2"), 0), Num(Attr(e, "y2"), 0)));
                case "polyline":
                case "polygon":
                    var p = Nums(Attr(e, "points"));
                    if (p.Length < 4)
                        return null;
                    var figure = new PathFigure { StartPoint = new Point(p[0], p[1]), IsClosed = e.Name.LocalName == "polygon" };
                    for (var i = 2; i + 1 < p.Length; i += 2)
                        figure.Segments.Add(new LineSegment(new Point(p[i], p[i + 1]), true));
                    return new PathGeometry(new[] { figure });
                default:
                    return null;
            }
        }

        private static Dictionary<string, string> ReadStyle(XElement e, Dictionary<string, string> inherited)
        {
            var style = new Dictionary<string, string>(inherited);
            foreach (var name in new[] { "fill", "stroke", "stroke-width", "stroke-linecap", "stroke-linejoin", "opacity", "fill-opacity", "stroke-opacity", "fill-rule" })
            {
                var value = Attr(e, name);
                if (value != null)
                    style[name] = value.Trim();
            }
            foreach (var declaration in (Attr(e, "style") ?? "").Split(';'))
            {
                var pair = declaration.Split(':');
                if (pair.Length == 2)
                    style[pair[0].Trim()] = pair[1].Trim();
            }
            return style;
        }

        private Transform ReadTransform(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return Transform.Identity;
            var matrix = Matrix.Identity;
            foreach (Match m in Transforms.Matches(text))
            {
                var a = Nums(m.Groups[2].Value);
                var step = Matrix.Identity;
                switch (m.Groups[1].Value)
                {
                    case "matrix" when a.Length == 6:
                        step = new Matrix(a[0], a[1], a[2], a[3], a[4], a[5]);
                        break;
                    case "translate" when a.Length > 0:
                        step.Translate(a[0], a.Length > 1 ? a[1] : 0);
                        break;
                    case "scale" when a.Length > 0:
                        step.Scale(a[0], a.Length > 1 ? a[1] : a[0]);
                        break;
                    case "rotate" when a.Length == 3:
                        step.RotateAt(a[0], a[1], a[2]);
                        break;
                    case "rotate" when a.Length > 0:
                        step.Rotate(a[0]);
                        break;
                    case "skewX" when a.Length > 0:
                        step.Skew(a[0], 0);
                        break;
                    case "skewY" when a.Length > 0:
                        step.Skew(0, a[0]);
                        break;
                }
                // SVG applies the rightmost transform first.
                matrix = step * matrix;
            }
            return new MatrixTransform(matrix);
        }

        private Brush Paint(string value, double opacity)
        {
            if (string.IsNullOrEmpty(value) || value == "none")
                return null;
            Color color;
            var rgb = Regex.Match(value, @"^rgb\(([^)]*)\)$");
            if (rgb.Success)
            {
                var c = Nums(rgb.Groups[1].Value);
                color = c.Length == 3 ? Color.FromRgb((byte)c[0], (byte)c[1], (byte)c[2]) : Colors.Black;
            }
            else
            {
                try
                {
                    color = (Color)ColorConverter.ConvertFromString(value);
                }
                catch (FormatException)
                {
                    color = Colors.Black;
                }
            }
            return new SolidColorBrush(color) { Opacity = opacity };
        }

        private static PenLineCap Cap(string value)
        {
            return value == "round" ? PenLineCap.Round : value == "square" ? PenLineCap.Square : PenLineCap.Flat;
        }

        private static string Attr(XElement e, string name)
        {
            return e.Attribute(name)?.Value;
        }

        private static string Get(Dictionary<string, string> style, string name)
        {
            string value;
            return style.TryGetValue(name, out value) ? value : null;
        }

        private double Num(string text, double fallback)
        {
            var all = Nums(text);
            return all.Length > 0 ? all[0] : fallback;
        }

        private double[] Nums(string text)
        {
            if (text == null)
                return new double[0];
            return Numbers.Matches(text).Cast<Match>().Select(m => double.Parse(m.Value, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
