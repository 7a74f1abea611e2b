/*
 * Gives the finance screens' buttons and labels a StyleController slot, spin editors a
 * MaskSettings that designer code fills by name, and SVG images a small renderer that draws basic
 * shapes into a bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Xml;
using DevExpress.XtraEditors.Mask;

// Members the finance screens (bank and cash slips, cash collection/payment, account transfer) call.

namespace DevExpress.XtraEditors
{
    public partial class SimpleButton
    {
        /// <summary>The layout control whose style the button takes; kept, the stand-in styles each control itself.</summary>
        public object StyleController { get; set; }
    }

    public partial class LabelControl
    {
        /// <summary>The layout control whose style the label takes; kept, the stand-in styles each control itself.</summary>
        public object StyleController { get; set; }
    }
}

namespace DevExpress.XtraEditors.Mask
{
    /// <summary>Mask settings by name, as designer code writes them: Set("mask", "N2") sets the editor's mask.</summary>
    public partial class MaskSettings
    {
        private readonly MaskProperties mask;

        internal MaskSettings(MaskProperties mask)
        {
            this.mask = mask;
        }

        public void Set(string name, object value)
        {
            // Any setting name but mask is ignored here, while DevExpress applies each named mask
            // setting it knows.
            if (!string.Equals(name, "mask", StringComparison.OrdinalIgnoreCase)) return;
            string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
            mask.EditMask = text;
            if (text.Length >= 1 && "NnFfCcPpDd".IndexOf(text[0]) >= 0) mask.MaskType = MaskType.Numeric;
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public partial class RepositoryItemSpinEdit
    {
        private MaskSettings maskSettings;

        public MaskSettings MaskSettings => maskSettings ?? (maskSettings = new MaskSettings(Mask));
    }
}

namespace DevExpress.Utils.Svg
{
    /// <summary>
    /// Draws an SvgImage into a bitmap: the root's viewBox scaled to the asked size, and its rect, circle, ellipse and
    /// line elements stroked and filled with the colours they (or the root) name. Other elements are not drawn.
    /// </summary>
    public partial class SvgBitmap
    {
        private readonly SvgImage image;

        public SvgBitmap(SvgImage image)
        {
            this.image = image;
        }

        public Image Render(Size size)
        {
            var bitmap = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
            var root = image?.Document?.DocumentElement;
            if (root == null) return bitmap;

            // Only the viewBox's width and height are read and its origin is ignored, so an image
            // whose viewBox does not start at 0 0 is drawn shifted, unlike in an SVG renderer.
            var box = (root.GetAttribute("viewBox") ?? string.Empty).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            float boxWidth = box.Length == 4 ? Number(box[2]) : (float)(image.Width > 0 ? image.Width : size.Width);
            float boxHeight = box.Length == 4 ? Number(box[3]) : (float)(image.Height > 0 ? image.Height : size.Height);

            using (var g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                if (boxWidth > 0 && boxHeight > 0) g.ScaleTransform(size.Width / boxWidth, size.Height / boxHeight);
                // Only the root's direct children are visited, so shapes nested inside groups are
                // not drawn either.
                foreach (XmlNode node in root.ChildNodes)
                {
                    if (node is XmlElement element) Draw(g, element, root);
                }
            }
            return bitmap;
        }

        private static void Draw(Graphics g, XmlElement e, XmlElement root)
        {
            var stroke = ColorOf(Attr(e, root, "stroke"));
            var fill = ColorOf(Attr(e, root, "fill"));
            float width = Number(Attr(e, root, "stroke-width"), 1);
            RectangleF bounds;
            switch (e.LocalName)
            {
                case "rect":
                    bounds = new RectangleF(Number(e.GetAttribute("x")), Number(e.GetAttribute("y")), Number(e.GetAttribute("width")), Number(e.GetAttribute("height")));
                    break;
                case "circle":
                    float r = Number(e.GetAttribute("r"));
                    bounds = new RectangleF(Number(e.GetAttribute("cx")) - r, Number(e.GetAttribute("cy")) - r, 2 * r, 2 * r);
                    break;
                case "ellipse":
                    float rx = Number(e.GetAttribute("rx")), ry = Number(e.GetAttribute("ry"));
                    bounds = new RectangleF(Number(e.GetAttribute("cx")) - rx, Number(e.GetAttribute("cy")) - ry, 2 * rx, 2 * ry);
                    break;
                case "line":
                    if (stroke.HasValue)
                    {
                        using (var pen = new Pen(stroke.Value, width))
                            g.DrawLine(pen, Number(e.GetAttribute("x1")), Number(e.GetAttribute("y1")), Number(e.GetAttribute("x2")), Number(e.GetAttribute("y2")));
                    }
                    return;
                default:
                    return;
            }

            bool round = e.LocalName != "rect";
            if (fill.HasValue)
            {
                using (var brush = new SolidBrush(fill.Value))
                {
                    if (round) g.FillEllipse(brush, bounds); else g.FillRectangle(brush, bounds);
                }
            }
            if (stroke.HasValue)
            {
                using (var pen = new Pen(stroke.Value, width))
                {
                    if (round) g.DrawEllipse(pen, bounds); else g.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
                }
            }
        }

        private static string Attr(XmlElement e, XmlElement root, string name)
        {
            return e.HasAttribute(name) ? e.GetAttribute(name) : root.GetAttribute(name);
        }

        private static Color? ColorOf(string text)
        {
            if (string.IsNullOrEmpty(text) || text == "none") return null;
            try
            {
                return ColorTranslator.FromHtml(text);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static float Number(string text, float fallback = 0)
        {
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : fallback;
        }
    }
}
