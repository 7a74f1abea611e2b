// Part of the DevExpress stand-in (stubs/DevExpress): what the shelf labels (RetailLabelForm) and the report designer
// they open (ReportDesignerForm) call on reports (issue 14). In the shape issue 19 (report parameters kept in the layout
// file and read by expressions "[Parameters.X]", Concat/FormatString, margins given as System.Drawing.Printing.Margins,
// the preview window, ReportPrintTool) and issue 15 (a report's pages, to which other reports' pages are added) give
// them; added here: a control's BeforePrint event and DevExpress.Drawing's DXFont. No DevExpress code is used.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.Drawing.Printing;
using DevExpress.XtraEditors;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Parameters;

namespace DevExpress.XtraReports.Parameters
{
    /// <summary>A named value of a report, read by expressions as [Parameters.Name].</summary>
    public partial class Parameter
    {
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public Type Type { get; set; } = typeof(string);
        public object Value { get; set; }
        public bool Visible { get; set; } = true;
    }

    public partial class ParameterCollection : Collection<Parameter>
    {
        /// <summary>The parameter of that name, or null.</summary>
        public Parameter this[string name] => this.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.Ordinal));

        public void AddRange(Parameter[] parameters)
        {
            foreach (var parameter in parameters) Add(parameter);
        }
    }
}

namespace DevExpress.XtraPrinting
{
    /// <summary>One laid-out page of a report's document.</summary>
    public partial class Page
    {
        internal Page(DevExpress.XtraReports.UI.LaidPage laid)
        {
            Laid = laid;
        }

        internal DevExpress.XtraReports.UI.LaidPage Laid { get; }
    }

    /// <summary>The pages of a report's document: its own, laid out over its data, then those added from others.</summary>
    public partial class PageList : IEnumerable<Page>
    {
        private readonly DevExpress.XtraReports.UI.XtraReport owner;
        private readonly List<Page> added = new List<Page>();

        internal PageList(DevExpress.XtraReports.UI.XtraReport owner)
        {
            this.owner = owner;
        }

        internal IEnumerable<DevExpress.XtraReports.UI.LaidPage> Added => added.Select(p => p.Laid);

        public int Count => this.Count();

        public Page this[int index] => this.ElementAt(index);

        public void Add(Page page) => added.Add(page);

        /// <summary>Adds the given pages (taken as they are now) after this document's pages.</summary>
        public void AddRange(IEnumerable<Page> pages) => added.AddRange(pages.ToList());

        public IEnumerator<Page> GetEnumerator() =>
            DevExpress.XtraReports.UI.ReportLayout.Build(owner).Select(p => new Page(p)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace DevExpress.XtraReports.UI
{
    public partial class XtraReport
    {
        private ParameterCollection parameters;
        private PageList pages;

        public ParameterCollection Parameters => parameters ?? (parameters = new ParameterCollection());

        /// <summary>The pages of the document (CreateDocument lays them out), with those added from other reports.</summary>
        public PageList Pages => pages ?? (pages = new PageList(this));

        internal IEnumerable<LaidPage> AddedPages => pages == null ? Enumerable.Empty<LaidPage>() : pages.Added;
    }

    public partial class DXMargins
    {
        public static implicit operator DXMargins(System.Drawing.Printing.Margins margins) =>
            margins == null ? null : new DXMargins(margins.Left, margins.Right, margins.Top, margins.Bottom);
    }

    public partial class ReportDesignTool
    {
        private ReportPreviewForm designForm;

        /// <summary>The designer's window: this stand-in shows the report's preview in it.</summary>
        public ReportPreviewForm DesignForm => designForm ?? (designForm = new ReportPreviewForm(Report));
    }

    /// <summary>Shows a report's preview and prints it.</summary>
    public partial class ReportPrintTool : IDisposable
    {
        public ReportPrintTool(XtraReport report) : this(report, true)
        {
        }

        public ReportPrintTool(XtraReport report, bool createDocument)
        {
            Report = report ?? throw new ArgumentNullException(nameof(report));
            if (createDocument) report.CreateDocument();
        }

        public XtraReport Report { get; }

        public void ShowPreviewDialog() => Report.ShowPreviewDialog();

        public void ShowPreview() => Report.ShowPreviewDialog();

        public void Print() => Report.Print();

        /// <summary>Asks for the printer, then prints; false when the user cancels.</summary>
        public bool? PrintDialog()
        {
            using (var document = Report.CreatePrintDocument())
            using (var dialog = new System.Windows.Forms.PrintDialog { Document = document, UseEXDialog = true })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return false;
                document.Print();
                return true;
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>The preview window of a report: its laid-out pages, an OK and a print button.</summary>
    public partial class ReportPreviewForm : XtraForm
    {
        private readonly System.Drawing.Printing.PrintDocument document;

        public ReportPreviewForm(XtraReport report)
        {
            Report = report;
            Text = string.IsNullOrEmpty(report.DisplayName) ? report.Name : report.DisplayName;
            Width = 900;
            Height = 700;
            StartPosition = FormStartPosition.CenterScreen;
            document = report.CreatePrintDocument();
            var preview = new PrintPreviewControl { Dock = DockStyle.Fill, Document = document, UseAntiAlias = true, Zoom = 0.75 };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 90 };
            PrintButton = new Button { Text = "Yazdır", Width = 90 };
            PrintButton.Click += (s, e) => report.Print();
            buttons.Controls.Add(OkButton);
            buttons.Controls.Add(PrintButton);
            Controls.Add(preview);
            Controls.Add(buttons);
            AcceptButton = OkButton;
        }

        public XtraReport Report { get; }

        public Button OkButton { get; }

        public Button PrintButton { get; }

        /// <summary>The texts of the pages shown.</summary>
        public IList<IList<string>> PageTexts => Report.GetPageTexts();

        protected override void Dispose(bool disposing)
        {
            if (disposing) document.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>The report's parameters and custom page size in the layout file.</summary>
    internal static class ReportXmlExtras
    {
        public static void Save(XtraReport report, XElement root)
        {
            if (report.PaperKind == DXPaperKind.Custom) root.Add(new XAttribute("PageSize", report.PageWidth + "," + report.PageHeight));
            foreach (var p in report.Parameters)
            {
                root.Add(new XElement("Parameter",
                    new XAttribute("Name", p.Name ?? string.Empty),
                    new XAttribute("Description", p.Description ?? string.Empty),
                    new XAttribute("Type", (p.Type ?? typeof(string)).FullName),
                    new XAttribute("Visible", p.Visible),
                    new XAttribute("Value", Convert.ToString(p.Value, CultureInfo.InvariantCulture) ?? string.Empty)));
            }
        }

        public static void Load(XtraReport report, XElement root)
        {
            var size = (string)root.Attribute("PageSize");
            if (!string.IsNullOrEmpty(size))
            {
                var wh = size.Split(',').Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                report.PageWidth = wh[0];
                report.PageHeight = wh[1];
            }
            report.Parameters.Clear();
            foreach (var e in root.Elements("Parameter"))
            {
                var type = Type.GetType((string)e.Attribute("Type") ?? "System.String") ?? typeof(string);
                var text = (string)e.Attribute("Value");
                object value = text;
                try
                {
                    value = string.IsNullOrEmpty(text) && type != typeof(string) ? null : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException)
                {
                }
                report.Parameters.Add(new Parameter
                {
                    Name = (string)e.Attribute("Name") ?? string.Empty,
                    Description = (string)e.Attribute("Description") ?? string.Empty,
                    Type = type,
                    Visible = (bool?)e.Attribute("Visible") ?? true,
                    Value = value
                });
            }
        }
    }

    /// <summary>
    /// Report expressions: 'text', numbers, [Field] of the current row, [Parameters.Name], terms joined with +, and the
    /// functions Concat(a, b, ...) and FormatString('{0:n2}', a, ...).
    /// </summary>
    internal static class ReportExpression
    {
        public static bool IsCall(string expression) =>
            expression.TrimStart().StartsWith("Concat(", StringComparison.OrdinalIgnoreCase)
            || expression.TrimStart().StartsWith("FormatString(", StringComparison.OrdinalIgnoreCase);

        public static object Evaluate(string expression, object row, XtraReport report)
        {
            var position = 0;
            var value = Sum(expression, ref position, row, report);
            return value;
        }

        private static object Sum(string s, ref int i, object row, XtraReport report)
        {
            var value = Term(s, ref i, row, report);
            while (true)
            {
                Skip(s, ref i);
                if (i >= s.Length || s[i] != '+') return value;
                i++;
                var right = Term(s, ref i, row, report);
                if (IsNumber(value) && IsNumber(right)) value = Convert.ToDecimal(value) + Convert.ToDecimal(right);
                else value = Text(value) + Text(right);
            }
        }

        private static object Term(string s, ref int i, object row, XtraReport report)
        {
            Skip(s, ref i);
            if (i >= s.Length) return null;
            var c = s[i];
            if (c == '\'')
            {
                var sb = new StringBuilder();
                i++;
                while (i < s.Length)
                {
                    if (s[i] == '\'' && i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                    if (s[i] == '\'') { i++; break; }
                    sb.Append(s[i++]);
                }
                return sb.ToString();
            }
            if (c == '[')
            {
                var end = s.IndexOf(']', i);
                if (end < 0) end = s.Length;
                var name = s.Substring(i + 1, end - i - 1);
                i = Math.Min(s.Length, end + 1);
                if (name.StartsWith("Parameters.", StringComparison.Ordinal))
                    return report?.Parameters[name.Substring("Parameters.".Length)]?.Value;
                if (row == null) return null;
                return TypeDescriptor.GetProperties(row).Find(name, true)?.GetValue(row);
            }
            if (char.IsDigit(c))
            {
                var start = i;
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                return decimal.Parse(s.Substring(start, i - start), CultureInfo.InvariantCulture);
            }
            if (char.IsLetter(c))
            {
                var start = i;
                while (i < s.Length && char.IsLetterOrDigit(s[i])) i++;
                var function = s.Substring(start, i - start);
                Skip(s, ref i);
                var args = new List<object>();
                if (i < s.Length && s[i] == '(')
                {
                    i++;
                    while (true)
                    {
                        Skip(s, ref i);
                        if (i < s.Length && s[i] == ')') { i++; break; }
                        args.Add(Sum(s, ref i, row, report));
                        Skip(s, ref i);
                        if (i < s.Length && s[i] == ',') { i++; continue; }
                        if (i < s.Length && s[i] == ')') { i++; break; }
                        break;
                    }
                }
                switch (function.ToLowerInvariant())
                {
                    case "concat": return string.Concat(args.Select(Text));
                    case "formatstring":
                        if (args.Count == 0) return string.Empty;
                        try
                        {
                            return string.Format(CultureInfo.CurrentCulture, Text(args[0]), args.Skip(1).ToArray());
                        }
                        catch (FormatException)
                        {
                            return string.Join(" ", args.Skip(1).Select(Text));
                        }
                    default: return function;
                }
            }
            i++;
            return null;
        }

        private static void Skip(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        private static bool IsNumber(object v) => v is decimal || v is int || v is long || v is double || v is float;

        private static string Text(object v) => v == null || v == DBNull.Value ? string.Empty : Convert.ToString(v, CultureInfo.CurrentCulture);
    }
}

namespace DevExpress.XtraReports.UI
{
    public partial class XRControl
    {
        /// <summary>Raised when the control is about to be laid out on a page; Cancel leaves it out.</summary>
        public event CancelEventHandler BeforePrint;

        /// <summary>Raises BeforePrint; true when a handler cancelled the control's printing.</summary>
        internal bool CancelledBeforePrint()
        {
            if (BeforePrint == null) return false;
            var e = new CancelEventArgs();
            BeforePrint(this, e);
            return e.Cancel;
        }
    }
}

namespace DevExpress.Drawing
{
    [Flags]
    public enum DXFontStyle { Regular = 0, Bold = 1, Italic = 2, Underline = 4, Strikeout = 8 }

    /// <summary>A font given by name, size in points and style; it stands for a System.Drawing font.</summary>
    public partial class DXFont
    {
        public DXFont(string name, float size, DXFontStyle style = DXFontStyle.Regular)
        {
            Name = name;
            Size = size;
            Style = style;
        }

        public string Name { get; }
        public float Size { get; }
        public DXFontStyle Style { get; }

        public static implicit operator Font(DXFont font) =>
            font == null ? null : new Font(font.Name, font.Size, (FontStyle)(int)font.Style);
    }
}
