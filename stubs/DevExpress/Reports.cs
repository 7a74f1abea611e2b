// Part of the DevExpress stand-in (stubs/DevExpress): reports (DevExpress.XtraReports.UI). A report is a set of bands
// holding labels, tables and page numbers placed in hundredths of an inch; it is laid out over the rows of its data
// source (expression bindings "[Field]" fill the texts), exported to PDF (PDFsharp) or shown in a print preview, and
// saved to / loaded from an XML layout file (.repx of this stand-in's own format). The designer shows the preview.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.Drawing.Printing;
using DevExpress.XtraPrinting;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace DevExpress.Drawing.Printing
{
    /// <summary>Paper sizes (the values of System.Drawing.Printing.PaperKind).</summary>
    public enum DXPaperKind { Custom = 0, Letter = 1, Legal = 5, A3 = 8, A4 = 9, A5 = 11 }
}

namespace DevExpress.XtraPrinting
{
    public enum PageInfo { None, Number, NumberOfTotal, RomNumber, DateTime, UserName }
}

namespace DevExpress.XtraReports.UI
{
    /// <summary>Binds a property of a control to an expression, "[Field]" being a field of the current row.</summary>
    public partial class ExpressionBinding
    {
        public ExpressionBinding()
        {
        }

        public ExpressionBinding(string propertyName, string expression) : this("BeforePrint", propertyName, expression)
        {
        }

        public ExpressionBinding(string eventName, string propertyName, string expression)
        {
            EventName = eventName;
            PropertyName = propertyName;
            Expression = expression;
        }

        public string EventName { get; set; } = "BeforePrint";
        public string PropertyName { get; set; }
        public string Expression { get; set; }
    }

    public partial class ExpressionBindingCollection : Collection<ExpressionBinding>
    {
    }

    /// <summary>Controls, rows or cells of a report element: each added one gets the element as its Parent.</summary>
    public partial class XRCollection<T> : Collection<T> where T : XRControl
    {
        private readonly XRControl owner;

        internal XRCollection(XRControl owner)
        {
            this.owner = owner;
        }

        public void AddRange(T[] items)
        {
            foreach (var item in items) Add(item);
        }

        protected override void InsertItem(int index, T item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }
    }

    public partial class XRControlCollection : XRCollection<XRControl>
    {
        internal XRControlCollection(XRControl owner) : base(owner)
        {
        }
    }

    /// <summary>Base of everything placed on a report: bounds in report units (hundredths of an inch) and a text.</summary>
    public partial class XRControl : Component
    {
        public XRControl()
        {
            Controls = new XRControlCollection(this);
        }

        public string Name { get; set; } = string.Empty;
        public virtual string Text { get; set; } = string.Empty;
        public PointF LocationF { get; set; }
        public SizeF SizeF { get; set; } = new SizeF(100f, 23f);
        public float WidthF { get { return SizeF.Width; } set { SizeF = new SizeF(value, SizeF.Height); } }
        public virtual float HeightF { get { return SizeF.Height; } set { SizeF = new SizeF(SizeF.Width, value); } }
        public RectangleF BoundsF { get { return new RectangleF(LocationF, SizeF); } set { LocationF = value.Location; SizeF = value.Size; } }
        public Font Font { get; set; }
        public Color ForeColor { get; set; } = Color.Empty;
        public Color BackColor { get; set; } = Color.Empty;
        public Color BorderColor { get; set; } = Color.Black;
        public BorderSide Borders { get; set; }
        /// <summary>
        /// BorderWidth is stored and kept, but the canvases always draw borders 0.5 pt wide.
        /// DevExpress draws a control's borders at its BorderWidth.
        /// </summary>
        public float BorderWidth { get; set; } = 1f;
        public TextAlignment TextAlignment { get; set; } = TextAlignment.TopLeft;
        public string TextFormatString { get; set; } = string.Empty;
        public bool Visible { get; set; } = true;
        public object Tag { get; set; }
        public XRControlCollection Controls { get; }
        public ExpressionBindingCollection ExpressionBindings { get; } = new ExpressionBindingCollection();
        public XRControl Parent { get; internal set; }

        /// <summary>The font in effect: the control's, else its parent's, else Arial 9.75.</summary>
        internal Font EffectiveFont => Font ?? Parent?.EffectiveFont ?? new Font("Arial", 9.75f);
    }

    public partial class XRLabel : XRControl
    {
        /// <summary>
        /// Multiline and WordWrap are stored, but layout and drawing never read them. On the
        /// printed page, text is wrapped inside its bounds and trimmed with an ellipsis whatever
        /// these say, while DevExpress follows them.
        /// </summary>
        public bool Multiline { get; set; }
        public bool WordWrap { get; set; } = true;
    }

    public partial class XRPageInfo : XRControl
    {
        public PageInfo PageInfo { get; set; } = PageInfo.NumberOfTotal;
    }

    public partial class XRTableCell : XRControl
    {
        public XRTableCell()
        {
            SizeF = new SizeF(100f, 25f);
        }
    }

    public partial class XRTableCellCollection : XRCollection<XRTableCell>
    {
        internal XRTableCellCollection(XRTableRow owner) : base(owner)
        {
        }
    }

    public partial class XRTableRow : XRControl
    {
        public XRTableRow()
        {
            Cells = new XRTableCellCollection(this);
        }

        public XRTableCellCollection Cells { get; }
    }

    public partial class XRTableRowCollection : XRCollection<XRTableRow>
    {
        internal XRTableRowCollection(XRTable owner) : base(owner)
        {
        }
    }

    /// <summary>Rows of cells side by side; the rows share the table's height, the cells keep their widths.</summary>
    public partial class XRTable : XRControl
    {
        public XRTable()
        {
            Rows = new XRTableRowCollection(this);
        }

        public XRTableRowCollection Rows { get; }

        /// <summary>
        /// BeginInit and EndInit are empty here. Rows and cells added between them take effect at
        /// once, and EndInit does nothing with them, whereas DevExpress uses the pair to bracket
        /// the table's initialization.
        /// </summary>
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public partial class Band : XRControl
    {
        public Band()
        {
            SizeF = new SizeF(0f, 100f);
        }

        public override float HeightF { get { return SizeF.Height; } set { SizeF = new SizeF(SizeF.Width, value); } }
    }

    public partial class DetailBand : Band
    {
    }

    public partial class ReportHeaderBand : Band
    {
    }

    public partial class ReportFooterBand : Band
    {
    }

    public partial class PageHeaderBand : Band
    {
    }

    public partial class PageFooterBand : Band
    {
    }

    public partial class GroupHeaderBand : Band
    {
        /// <summary>Printed again at the top of each page (after the page header).</summary>
        public bool RepeatEveryPage { get; set; }
    }

    public partial class GroupFooterBand : Band
    {
    }

    public partial class TopMarginBand : Band
    {
    }

    public partial class BottomMarginBand : Band
    {
    }

    public partial class BandCollection : XRCollection<Band>
    {
        internal BandCollection(XtraReport owner) : base(owner)
        {
        }

        public T GetBandByType<T>() where T : Band => this.OfType<T>().FirstOrDefault();
    }

    /// <summary>Page margins in report units (hundredths of an inch).</summary>
    public partial class DXMargins
    {
        public DXMargins()
        {
        }

        public DXMargins(int left, int right, int top, int bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        public int Left { get; set; } = 100;
        public int Right { get; set; } = 100;
        public int Top { get; set; } = 100;
        public int Bottom { get; set; } = 100;
    }

    /// <summary>A report: bands over the rows of DataSource, on pages of PaperKind (Landscape turns them).</summary>
    public partial class XtraReport : XRControl
    {
        public XtraReport()
        {
            Bands = new BandCollection(this);
        }

        public BandCollection Bands { get; }
        public object DataSource { get; set; }
        public string DataMember { get; set; } = string.Empty;
        public DXPaperKind PaperKind { get; set; } = DXPaperKind.Letter;
        public bool Landscape { get; set; }
        public DXMargins Margins { get; set; } = new DXMargins();
        public string DisplayName { get; set; } = string.Empty;

        /// <summary>Paper width in report units (hundredths of an inch), turned when Landscape.</summary>
        public int PageWidth { get { return Landscape ? PaperSize.Height : PaperSize.Width; } set { SetPageSize(value, PageHeight); } }

        public int PageHeight { get { return Landscape ? PaperSize.Width : PaperSize.Height; } set { SetPageSize(PageWidth, value); } }

        private Size PaperSize
        {
            get
            {
                switch (PaperKind)
                {
                    case DXPaperKind.A3: return new Size(1169, 1654);
                    case DXPaperKind.A4: return new Size(827, 1169);
                    case DXPaperKind.A5: return new Size(583, 827);
                    case DXPaperKind.Legal: return new Size(850, 1400);
                    default: return PaperKind == DXPaperKind.Custom && customPaperSize.HasValue ? customPaperSize.Value : new Size(850, 1100);
                }
            }
        }

        // ---- output ----

        /// <summary>Writes the report, laid out over its data, to a PDF file.</summary>
        public void ExportToPdf(string path)
        {
            GridExporter.EnsureFolder(path);
            using (var stream = File.Create(path)) ExportToPdf(stream);
        }

        public void ExportToPdf(Stream stream)
        {
            PdfFontResolver.Ensure();
            var pages = ReportLayout.Build(this);
            using (var document = new PdfDocument())
            {
                document.Info.Title = string.IsNullOrEmpty(DisplayName) ? Name : DisplayName;
                document.Options.NoCompression = true;
                document.Options.CompressContentStreams = false;
                foreach (var page in pages)
                {
                    var pdfPage = document.AddPage();
                    pdfPage.Width = XUnit.FromPoint(PageWidth * 0.72);
                    pdfPage.Height = XUnit.FromPoint(PageHeight * 0.72);
                    using (var gfx = XGraphics.FromPdfPage(pdfPage))
                    {
                        var canvas = new PdfReportCanvas(gfx);
                        foreach (var item in page.Items) canvas.Draw(item);
                    }
                }
                document.Save(stream, false);
            }
        }

        /// <summary>The texts of each laid-out page (what the preview and the PDF show).</summary>
        public IList<IList<string>> GetPageTexts() =>
            ReportLayout.Build(this).Select(p => (IList<string>)p.Items.Where(i => !string.IsNullOrEmpty(i.Text)).Select(i => i.Text).ToList()).ToList();

        /// <summary>
        /// The built pages are thrown away, so every later export, preview, print or GetPageTexts
        /// call lays the report out again. DevExpress keeps the created document for those calls.
        /// </summary>
        public void CreateDocument()
        {
            ReportLayout.Build(this);
        }

        /// <summary>
        /// ShowPreview opens the same modal dialog as ShowPreviewDialog and blocks until it closes,
        /// while in DevExpress ShowPreview opens a preview window that does not block.
        /// </summary>
        public void ShowPreview() => ShowPreviewDialog();

        public void ShowPreviewDialog()
        {
            using (var dialog = new ReportPreviewForm(this))
            {
                dialog.ShowDialog();
            }
        }

        /// <summary>Prints on the default printer; with no printer installed the printing system says so and nothing is printed.</summary>
        public void Print()
        {
            using (var document = CreatePrintDocument())
            {
                try
                {
                    document.Print();
                }
                catch (InvalidPrinterException e)
                {
                    XtraEditors.XtraMessageBox.Show(e.Message, DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        internal PrintDocument CreatePrintDocument()
        {
            var pages = ReportLayout.Build(this);
            var document = new PrintDocument { DocumentName = string.IsNullOrEmpty(DisplayName) ? "Report" : DisplayName };
            document.DefaultPageSettings.Landscape = Landscape;
            document.DefaultPageSettings.PaperSize = new System.Drawing.Printing.PaperSize(PaperKind.ToString(), PaperSize.Width, PaperSize.Height);
            document.DefaultPageSettings.Margins = new System.Drawing.Printing.Margins(0, 0, 0, 0);
            var index = 0;
            document.BeginPrint += (s, e) => index = 0;
            document.PrintPage += (s, e) =>
            {
                e.Graphics.PageUnit = GraphicsUnit.Point;
                if (index < pages.Count)
                {
                    var canvas = new GdiReportCanvas(e.Graphics);
                    foreach (var item in pages[index].Items) canvas.Draw(item);
                }
                index++;
                e.HasMorePages = index < pages.Count;
            };
            return document;
        }

        // ---- layout file ----

        public void SaveLayoutToXml(string fileName)
        {
            GridExporter.EnsureFolder(fileName);
            using (var stream = File.Create(fileName)) SaveLayoutToXml(stream);
        }

        public void SaveLayoutToXml(Stream stream) => ReportXml.Save(this, stream);

        public void LoadLayoutFromXml(string fileName)
        {
            using (var stream = File.OpenRead(fileName)) LoadLayoutFromXml(stream);
        }

        public void LoadLayoutFromXml(Stream stream) => ReportXml.Load(this, stream);

        public void LoadLayoutFromXml(Stream stream, bool throwOnError)
        {
            try
            {
                ReportXml.Load(this, stream);
            }
            catch (Exception) when (!throwOnError)
            {
            }
        }

        /// <summary>
        /// loadState is not used. The result is always a plain XtraReport, whatever report class
        /// saved the file, unlike DevExpress, which restores the saved report's own type.
        /// </summary>
        public static XtraReport FromFile(string path, bool loadState)
        {
            var report = new XtraReport();
            report.LoadLayoutFromXml(path);
            return report;
        }
    }

    /// <summary>Opens a report for editing; this stand-in has no designer and shows the report's preview.</summary>
    public partial class ReportDesignTool : IDisposable
    {
        public ReportDesignTool(XtraReport report)
        {
            Report = report ?? throw new ArgumentNullException(nameof(report));
        }

        public XtraReport Report { get; }

        public void ShowRibbonDesignerDialog() => DesignForm.ShowDialog();

        public void ShowDesignerDialog() => DesignForm.ShowDialog();

        /// <summary>
        /// ShowRibbonDesigner and ShowDesigner also call ShowDialog, so they block until the window
        /// closes. In DevExpress only the ...Dialog variants are modal.
        /// </summary>
        public void ShowRibbonDesigner() => DesignForm.ShowDialog();

        public void ShowDesigner() => DesignForm.ShowDialog();

        public void Dispose()
        {
        }
    }

    // ---- layout: bands placed on pages, texts filled from the rows ----

    internal sealed class LaidItem
    {
        public RectangleF Bounds;     // points
        public string Text;
        public Font Font;
        public Color ForeColor;
        public Color BackColor;
        public Color BorderColor;
        public BorderSide Borders;
        public TextAlignment Alignment;
    }

    internal sealed class LaidPage
    {
        public readonly List<LaidItem> Items = new List<LaidItem>();
    }

    internal static class ReportLayout
    {
        private const float Point = 0.72f;   // one report unit (1/100 inch) in points

        public static List<LaidPage> Build(XtraReport report)
        {
            var rows = Rows(report);
            current = report;
            var pages = new List<LaidPage>();
            // the margin bands fill the page's margins (their heights are the margins) and print on every page
            var topMargin = report.Bands.OfType<TopMarginBand>().FirstOrDefault(b => b.Visible);
            var bottomMargin = report.Bands.OfType<BottomMarginBand>().FirstOrDefault(b => b.Visible);
            float top = topMargin?.HeightF ?? report.Margins.Top, bottom = report.PageHeight - (bottomMargin?.HeightF ?? report.Margins.Bottom);
            var pageHeader = report.Bands.OfType<PageHeaderBand>().FirstOrDefault();
            var pageFooter = report.Bands.OfType<PageFooterBand>().FirstOrDefault();
            var repeated = report.Bands.OfType<GroupHeaderBand>().Where(b => b.RepeatEveryPage).ToList();
            LaidPage page = null;
            float y = 0;
            var body = bottom - (pageFooter?.HeightF ?? 0);

            Action newPage = () =>
            {
                page = new LaidPage();
                pages.Add(page);
                if (topMargin != null) Place(page, topMargin, report, 0, null);
                if (bottomMargin != null) Place(page, bottomMargin, report, bottom, null);
                y = top;
                if (pageHeader != null) { Place(page, pageHeader, report, y, null); y += pageHeader.HeightF; }
                if (pages.Count > 1) foreach (var g in repeated) { Place(page, g, report, y, null); y += g.HeightF; }
            };
            Action<Band, object> put = (band, row) =>
            {
                if (band == null || !band.Visible) return;
                if (page == null || (y + band.HeightF > body && y > top)) newPage();
                Place(page, band, report, y, row);
                y += band.HeightF;
            };

            newPage();
            put(report.Bands.OfType<ReportHeaderBand>().FirstOrDefault(), rows.FirstOrDefault());
            // Each group header prints once, before all detail rows, with the first row; each
            // group footer prints once after them, with the last row. Rows are never split into
            // groups, where DevExpress starts a new group whenever its group field values change.
            foreach (var g in report.Bands.OfType<GroupHeaderBand>()) put(g, rows.FirstOrDefault());
            var detail = report.Bands.OfType<DetailBand>().FirstOrDefault();
            if (detail != null)
            {
                if (rows.Count == 0 && report.DataSource == null) put(detail, null);
                foreach (var row in rows) put(detail, row);
            }
            foreach (var g in report.Bands.OfType<GroupFooterBand>()) put(g, rows.LastOrDefault());
            put(report.Bands.OfType<ReportFooterBand>().FirstOrDefault(), rows.LastOrDefault());

            for (var i = 0; i < pages.Count; i++)
            {
                if (pageFooter != null) Place(pages[i], pageFooter, report, body, null);
                foreach (var item in pages[i].Items.Where(t => t.Text == PageInfoMark)) item.Text = string.Empty;
                foreach (var item in pages[i].Items.Where(t => t.Text != null && t.Text.StartsWith(PageInfoMark, StringComparison.Ordinal)))
                    item.Text = string.Format(CultureInfo.CurrentCulture, item.Text.Substring(PageInfoMark.Length), i + 1, pages.Count);
            }
            pages.AddRange(report.AddedPages);
            return pages;
        }

        private const string PageInfoMark = "\u0001page:";

        private static List<object> Rows(XtraReport report)
        {
            var list = new List<object>();
            if (report.DataSource == null) return list;
            var source = ListBindingHelper.GetList(report.DataSource, report.DataMember) as IEnumerable;
            if (source == null) return list;
            foreach (var row in source) list.Add(row);
            return list;
        }

        private static void Place(LaidPage page, Band band, XtraReport report, float y, object row)
        {
            float left = report.Margins.Left;
            foreach (var control in band.Controls) PlaceControl(page, control, left, y, row);
        }

        private static void PlaceControl(LaidPage page, XRControl control, float x, float y, object row)
        {
            if (!control.Visible || control.CancelledBeforePrint()) return;
            var bounds = new RectangleF(x + control.LocationF.X, y + control.LocationF.Y, control.SizeF.Width, control.SizeF.Height);
            if (control is XRTable table)
            {
                // Every row gets an equal share of the table's height, whatever its own HeightF,
                // and each cell keeps its WidthF. For example, a table 75 units high with three
                // rows gives each row 25 units. Each cell becomes one item; the Visible flag of
                // rows and cells and any controls inside a cell are not looked at, unlike
                // DevExpress.
                var rowHeight = table.Rows.Count == 0 ? 0 : bounds.Height / table.Rows.Count;
                var ry = bounds.Y;
                foreach (var tableRow in table.Rows)
                {
                    var cx = bounds.X;
                    foreach (var cell in tableRow.Cells)
                    {
                        Add(page, cell, new RectangleF(cx, ry, cell.WidthF, rowHeight), Evaluate(cell, row));
                        cx += cell.WidthF;
                    }
                    ry += rowHeight;
                }
                return;
            }
            var text = control is XRPageInfo info ? PageText(info) : Evaluate(control, row);
            Add(page, control, bounds, text);
            foreach (var child in control.Controls) PlaceControl(page, child, bounds.X, bounds.Y, row);
        }

        private static void Add(LaidPage page, XRControl control, RectangleF bounds, string text)
        {
            page.Items.Add(new LaidItem
            {
                Bounds = new RectangleF(bounds.X * Point, bounds.Y * Point, bounds.Width * Point, bounds.Height * Point),
                Text = text,
                Font = control.EffectiveFont,
                ForeColor = control.ForeColor.IsEmpty ? Color.Black : control.ForeColor,
                BackColor = control.BackColor,
                BorderColor = control.BorderColor,
                Borders = control.Borders,
                Alignment = control.TextAlignment
            });
        }

        private static string PageText(XRPageInfo info)
        {
            string format;
            switch (info.PageInfo)
            {
                case PageInfo.Number: format = "{0}"; break;
                case PageInfo.NumberOfTotal: format = "{0} / {1}"; break;
                case PageInfo.DateTime: return DateTime.Now.ToString(string.IsNullOrEmpty(info.TextFormatString) ? "g" : info.TextFormatString, CultureInfo.CurrentCulture);
                case PageInfo.UserName: return Environment.UserName;
                case PageInfo.None: return info.Text;
                // RomNumber lands here and prints an ordinary Arabic page number, where DevExpress
                // prints Roman numerals.
                default: format = "{0}"; break;
            }
            if (!string.IsNullOrEmpty(info.TextFormatString)) format = info.TextFormatString;
            return PageInfoMark + format;
        }

        private static readonly Regex Field = new Regex(@"\[([^\]]+)\]");

        /// <summary>The control's text: its "Text" expression binding over the row ("[Field]", joined with +), else Text.</summary>
        [ThreadStatic]
        private static XtraReport current;

        private static string Evaluate(XRControl control, object row)
        {
            // Only a binding whose PropertyName is Text is read, and its EventName is ignored.
            // Bindings for other properties, such as Visible or ForeColor, never take effect here,
            // while DevExpress applies them.
            var binding = control.ExpressionBindings.FirstOrDefault(b => string.Equals(b.PropertyName, "Text", StringComparison.OrdinalIgnoreCase));
            if (binding == null || string.IsNullOrEmpty(binding.Expression)) return control.Text;
            if (ReportExpression.IsCall(binding.Expression) || binding.Expression.Contains("[Parameters."))
                return Format(ReportExpression.Evaluate(binding.Expression, row, current), control.TextFormatString);
            // Outside function calls and parameter references, the expression is split at every
            // '+'. A part that is exactly one [Field] gives that field's value, formatted with the
            // control's TextFormatString. A part in single quotes gives its literal with doubled
            // quotes undone. Any other part is copied as written instead of being evaluated as
            // DevExpress would. For example, "[Code] + ' - ' + [Name]" over a row with Code 7 and
            // Name Box gives "7 - Box".
            var parts = binding.Expression.Split('+').Select(p => p.Trim()).ToList();
            var texts = new List<string>();
            foreach (var part in parts)
            {
                var m = Field.Match(part);
                if (m.Success && m.Value == part)
                {
                    texts.Add(Format(Value(row, m.Groups[1].Value), control.TextFormatString));
                }
                else if (part.Length >= 2 && part[0] == '\'' && part[part.Length - 1] == '\'')
                {
                    texts.Add(part.Substring(1, part.Length - 2).Replace("''", "'"));
                }
                else
                {
                    texts.Add(part);
                }
            }
            return string.Concat(texts);
        }

        private static object Value(object row, string field)
        {
            if (row == null) return null;
            var property = TypeDescriptor.GetProperties(row).Find(field, true);
            return property?.GetValue(row);
        }

        private static string Format(object value, string format)
        {
            if (value == null || value == DBNull.Value) return string.Empty;
            if (string.IsNullOrEmpty(format)) return Convert.ToString(value, CultureInfo.CurrentCulture);
            try
            {
                return format.Contains("{") ? string.Format(CultureInfo.CurrentCulture, format, value) : string.Format(CultureInfo.CurrentCulture, "{0:" + format + "}", value);
            }
            catch (FormatException)
            {
                return Convert.ToString(value, CultureInfo.CurrentCulture);
            }
        }
    }

    internal abstract class ReportCanvas
    {
        public void Draw(LaidItem item)
        {
            if (!item.BackColor.IsEmpty && item.BackColor.A > 0) Fill(item.Bounds, item.BackColor);
            var b = item.Bounds;
            if ((item.Borders & BorderSide.Top) != 0) Line(b.Left, b.Top, b.Right, b.Top, item.BorderColor);
            if ((item.Borders & BorderSide.Bottom) != 0) Line(b.Left, b.Bottom, b.Right, b.Bottom, item.BorderColor);
            if ((item.Borders & BorderSide.Left) != 0) Line(b.Left, b.Top, b.Left, b.Bottom, item.BorderColor);
            if ((item.Borders & BorderSide.Right) != 0) Line(b.Right, b.Top, b.Right, b.Bottom, item.BorderColor);
            if (!string.IsNullOrEmpty(item.Text)) Text(item.Text, new RectangleF(b.X + 2, b.Y, Math.Max(1, b.Width - 4), b.Height), item.Font, item.ForeColor, item.Alignment);
        }

        protected abstract void Fill(RectangleF area, Color color);

        protected abstract void Line(float x1, float y1, float x2, float y2, Color color);

        protected abstract void Text(string text, RectangleF area, Font font, Color color, TextAlignment alignment);

        protected static int Horizontal(TextAlignment a)
        {
            var name = a.ToString();
            return name.EndsWith("Right", StringComparison.Ordinal) ? 2 : name.EndsWith("Center", StringComparison.Ordinal) ? 1 : 0;
        }

        protected static int Vertical(TextAlignment a)
        {
            var name = a.ToString();
            return name.StartsWith("Bottom", StringComparison.Ordinal) ? 2 : name.StartsWith("Middle", StringComparison.Ordinal) ? 1 : 0;
        }
    }

    internal sealed class PdfReportCanvas : ReportCanvas
    {
        private readonly XGraphics gfx;
        private readonly Dictionary<string, XFont> fonts = new Dictionary<string, XFont>();

        public PdfReportCanvas(XGraphics gfx)
        {
            this.gfx = gfx;
        }

        private XFont FontFor(Font font)
        {
            var key = font.Name + "|" + font.SizeInPoints + "|" + font.Style;
            if (!fonts.TryGetValue(key, out var x))
            {
                var style = font.Bold && font.Italic ? XFontStyleEx.BoldItalic : font.Bold ? XFontStyleEx.Bold : font.Italic ? XFontStyleEx.Italic : XFontStyleEx.Regular;
                x = new XFont(font.Name, font.SizeInPoints, style, new XPdfFontOptions(PdfFontEncoding.Unicode));
                fonts[key] = x;
            }
            return x;
        }

        protected override void Fill(RectangleF area, Color color) =>
            gfx.DrawRectangle(new XSolidBrush(XColor.FromArgb(color.A, color.R, color.G, color.B)), area.X, area.Y, area.Width, area.Height);

        protected override void Line(float x1, float y1, float x2, float y2, Color color) =>
            gfx.DrawLine(new XPen(XColor.FromArgb(color.A, color.R, color.G, color.B), 0.5), x1, y1, x2, y2);

        protected override void Text(string text, RectangleF area, Font font, Color color, TextAlignment alignment)
        {
            var h = Horizontal(alignment);
            var v = Vertical(alignment);
            var format = new XStringFormat
            {
                Alignment = h == 2 ? XStringAlignment.Far : h == 1 ? XStringAlignment.Center : XStringAlignment.Near,
                LineAlignment = v == 2 ? XLineAlignment.Far : v == 1 ? XLineAlignment.Center : XLineAlignment.Near
            };
            gfx.DrawString(text, FontFor(font), new XSolidBrush(XColor.FromArgb(color.A, color.R, color.G, color.B)), new XRect(area.X, area.Y, area.Width, area.Height), format);
        }
    }

    internal sealed class GdiReportCanvas : ReportCanvas
    {
        private readonly Graphics graphics;

        public GdiReportCanvas(Graphics graphics)
        {
            this.graphics = graphics;
        }

        protected override void Fill(RectangleF area, Color color)
        {
            using (var brush = new SolidBrush(color)) graphics.FillRectangle(brush, area);
        }

        protected override void Line(float x1, float y1, float x2, float y2, Color color)
        {
            using (var pen = new Pen(color, 0.5f)) graphics.DrawLine(pen, x1, y1, x2, y2);
        }

        protected override void Text(string text, RectangleF area, Font font, Color color, TextAlignment alignment)
        {
            var h = Horizontal(alignment);
            var v = Vertical(alignment);
            using (var brush = new SolidBrush(color))
            using (var format = new StringFormat
            {
                Alignment = h == 2 ? StringAlignment.Far : h == 1 ? StringAlignment.Center : StringAlignment.Near,
                LineAlignment = v == 2 ? StringAlignment.Far : v == 1 ? StringAlignment.Center : StringAlignment.Near,
                Trimming = StringTrimming.EllipsisCharacter
            })
            {
                graphics.DrawString(text, font, brush, area, format);
            }
        }
    }

    // ---- layout file: the report's bands and controls as XML ----

    internal static class ReportXml
    {
        public static void Save(XtraReport report, Stream stream)
        {
            var root = new XElement("XtraReport",
                new XAttribute("Name", report.Name ?? string.Empty),
                new XAttribute("DisplayName", report.DisplayName ?? string.Empty),
                new XAttribute("PaperKind", report.PaperKind),
                new XAttribute("Landscape", report.Landscape),
                new XAttribute("Margins", string.Join(",", report.Margins.Left, report.Margins.Right, report.Margins.Top, report.Margins.Bottom)),
                new XAttribute("DataMember", report.DataMember ?? string.Empty));
            foreach (var band in report.Bands) root.Add(Element(band));
            ReportXmlExtras.Save(report, root);
            new XDocument(root).Save(stream);
        }

        private static XElement Element(XRControl control)
        {
            var e = new XElement("Control",
                new XAttribute("Type", control.GetType().Name),
                new XAttribute("Name", control.Name ?? string.Empty),
                new XAttribute("Text", control.Text ?? string.Empty),
                new XAttribute("Bounds", string.Join(",", new[] { control.LocationF.X, control.LocationF.Y, control.SizeF.Width, control.SizeF.Height }.Select(f => f.ToString(CultureInfo.InvariantCulture)))),
                new XAttribute("TextAlignment", control.TextAlignment),
                new XAttribute("Borders", control.Borders),
                new XAttribute("TextFormatString", control.TextFormatString ?? string.Empty));
            if (control.Font != null) e.Add(new XAttribute("Font", new FontConverter().ConvertToInvariantString(control.Font)));
            if (!control.ForeColor.IsEmpty) e.Add(new XAttribute("ForeColor", ColorTranslator.ToHtml(control.ForeColor)));
            if (!control.BackColor.IsEmpty) e.Add(new XAttribute("BackColor", ColorTranslator.ToHtml(control.BackColor)));
            e.Add(new XAttribute("BorderColor", ColorTranslator.ToHtml(control.BorderColor)));
            if (control is GroupHeaderBand g) e.Add(new XAttribute("RepeatEveryPage", g.RepeatEveryPage));
            if (control is XRPageInfo p) e.Add(new XAttribute("PageInfo", p.PageInfo));
            foreach (var b in control.ExpressionBindings)
                e.Add(new XElement("ExpressionBinding", new XAttribute("EventName", b.EventName ?? string.Empty), new XAttribute("PropertyName", b.PropertyName ?? string.Empty), new XAttribute("Expression", b.Expression ?? string.Empty)));
            if (control is XRTable table) foreach (var r in table.Rows) e.Add(Element(r));
            if (control is XRTableRow row) foreach (var c in row.Cells) e.Add(Element(c));
            foreach (var child in control.Controls) e.Add(Element(child));
            return e;
        }

        public static void Load(XtraReport report, Stream stream)
        {
            var root = XDocument.Load(stream).Root;
            if (root == null || root.Name != "XtraReport") throw new InvalidDataException("Not a report layout.");
            report.Name = (string)root.Attribute("Name") ?? string.Empty;
            report.DisplayName = (string)root.Attribute("DisplayName") ?? string.Empty;
            if (Enum.TryParse((string)root.Attribute("PaperKind"), out DXPaperKind kind)) report.PaperKind = kind;
            report.Landscape = (bool?)root.Attribute("Landscape") ?? false;
            report.DataMember = (string)root.Attribute("DataMember") ?? string.Empty;
            var margins = ((string)root.Attribute("Margins") ?? "100,100,100,100").Split(',').Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            report.Margins = new DXMargins(margins[0], margins[1], margins[2], margins[3]);
            ReportXmlExtras.Load(report, root);
            report.Bands.Clear();
            foreach (var e in root.Elements("Control"))
            {
                if (Create(e) is Band band) report.Bands.Add(band);
            }
        }

        private static XRControl Create(XElement e)
        {
            XRControl control;
            switch ((string)e.Attribute("Type"))
            {
                case nameof(DetailBand): control = new DetailBand(); break;
                case nameof(ReportHeaderBand): control = new ReportHeaderBand(); break;
                case nameof(ReportFooterBand): control = new ReportFooterBand(); break;
                case nameof(PageHeaderBand): control = new PageHeaderBand(); break;
                case nameof(PageFooterBand): control = new PageFooterBand(); break;
                case nameof(GroupHeaderBand): control = new GroupHeaderBand { RepeatEveryPage = (bool?)e.Attribute("RepeatEveryPage") ?? false }; break;
                case nameof(GroupFooterBand): control = new GroupFooterBand(); break;
                case nameof(TopMarginBand): control = new TopMarginBand(); break;
                case nameof(BottomMarginBand): control = new BottomMarginBand(); break;
                case nameof(XRTable): control = new XRTable(); break;
                case nameof(XRTableRow): control = new XRTableRow(); break;
                case nameof(XRTableCell): control = new XRTableCell(); break;
                case nameof(XRPageInfo):
                    var info = new XRPageInfo();
                    if (Enum.TryParse((string)e.Attribute("PageInfo"), out PageInfo pageInfo)) info.PageInfo = pageInfo;
                    control = info;
                    break;
                default: control = new XRLabel(); break;
            }
            control.Name = (string)e.Attribute("Name") ?? string.Empty;
            control.Text = (string)e.Attribute("Text") ?? string.Empty;
            var bounds = ((string)e.Attribute("Bounds") ?? "0,0,100,23").Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            control.LocationF = new PointF(bounds[0], bounds[1]);
            control.SizeF = new SizeF(bounds[2], bounds[3]);
            if (Enum.TryParse((string)e.Attribute("TextAlignment"), out TextAlignment alignment)) control.TextAlignment = alignment;
            if (Enum.TryParse((string)e.Attribute("Borders"), out BorderSide borders)) control.Borders = borders;
            control.TextFormatString = (string)e.Attribute("TextFormatString") ?? string.Empty;
            var font = (string)e.Attribute("Font");
            if (!string.IsNullOrEmpty(font)) control.Font = (Font)new FontConverter().ConvertFromInvariantString(font);
            var fore = (string)e.Attribute("ForeColor");
            if (!string.IsNullOrEmpty(fore)) control.ForeColor = ColorTranslator.FromHtml(fore);
            var back = (string)e.Attribute("BackColor");
            if (!string.IsNullOrEmpty(back)) control.BackColor = ColorTranslator.FromHtml(back);
            var border = (string)e.Attribute("BorderColor");
            if (!string.IsNullOrEmpty(border)) control.BorderColor = ColorTranslator.FromHtml(border);
            foreach (var b in e.Elements("ExpressionBinding"))
                control.ExpressionBindings.Add(new ExpressionBinding((string)b.Attribute("EventName"), (string)b.Attribute("PropertyName"), (string)b.Attribute("Expression")));
            foreach (var child in e.Elements("Control"))
            {
                var c = Create(child);
                if (control is XRTable table && c is XRTableRow row) table.Rows.Add(row);
                else if (control is XRTableRow tableRow && c is XRTableCell cell) tableRow.Cells.Add(cell);
                else control.Controls.Add(c);
            }
            return control;
        }
    }
}
