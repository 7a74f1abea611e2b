// Part of the DevExpress stand-in (stubs/DevExpress): what the report screens call on reports: report
// parameters (DevExpress.XtraReports.Parameters) kept in the layout file and read by expressions ("[Parameters.X]"),
// expression functions Concat and FormatString, a page size set in report units, margins given as
// System.Drawing.Printing.Margins, the preview window (ReportPreviewForm, also the designer's window), ReportPrintTool
// and XtraInputBox.
using System;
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

namespace DevExpress.XtraReports.UI
{
    public partial class XtraReport
    {
        private ParameterCollection parameters;
        private Size? customPaperSize;

        public ParameterCollection Parameters => parameters ?? (parameters = new ParameterCollection());

        /// <summary>A page size set in report units makes the paper custom.</summary>
        private void SetPageSize(int width, int height)
        {
            customPaperSize = Landscape ? new Size(height, width) : new Size(width, height);
            PaperKind = DXPaperKind.Custom;
        }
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

        /// <summary>
        /// In this stub ShowPreview opens the same modal dialog as ShowPreviewDialog and returns
        /// only when that dialog closes. DevExpress's ShowPreview opens the preview window without
        /// blocking the caller.
        /// </summary>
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

        /// <summary>
        /// Dispose does nothing in this stub. The DevExpress tool releases the preview window it
        /// created.
        /// </summary>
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
            // the pages are drawn here, not through PrintPreviewControl: that one prints through the printing system,
            // which without a printer (Mono without CUPS) fails and shows an error box instead of the pages
            var preview = new ReportPagesView(report) { Dock = DockStyle.Fill, Zoom = 0.75f };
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

    /// <summary>The laid-out pages of a report, one under the other on grey, drawn at a zoom; scrolls.</summary>
    internal sealed class ReportPagesView : ScrollableControl
    {
        private const float Gap = 12f;
        private readonly XtraReport report;
        private readonly List<LaidPage> pages;

        public ReportPagesView(XtraReport report)
        {
            this.report = report;
            pages = ReportLayout.Build(report);
            AutoScroll = true;
            BackColor = Color.Gray;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        public float Zoom { get; set; } = 1f;

        /// <summary>One page in pixels (the page size is in hundredths of an inch).</summary>
        private SizeF PagePixels(float dpi = 96f) => new SizeF(report.PageWidth * Zoom * dpi / 100f, report.PageHeight * Zoom * dpi / 100f);

        protected override void OnLayout(LayoutEventArgs levent)
        {
            var page = PagePixels();
            AutoScrollMinSize = new Size((int)(page.Width + 2 * Gap), (int)(Math.Max(1, pages.Count) * (page.Height + Gap) + Gap));
            base.OnLayout(levent);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var page = PagePixels(e.Graphics.DpiX);
            float x = Math.Max(Gap, (ClientSize.Width - page.Width) / 2f) + AutoScrollPosition.X;
            float y = Gap + AutoScrollPosition.Y;
            foreach (var laid in pages)
            {
                e.Graphics.FillRectangle(Brushes.White, x, y, page.Width, page.Height);
                // the layout is in points; drawn in pixels, each item's bounds and font scaled by the zoom (Mono's
                // libgdiplus loses text drawn into a rectangle when the page unit is not the pixel)
                float k = Zoom * e.Graphics.DpiX / 72f;
                var canvas = new GdiReportCanvas(e.Graphics);
                foreach (var item in laid.Items)
                {
                    using (var font = new Font(item.Font.FontFamily, item.Font.SizeInPoints * Zoom, item.Font.Style, GraphicsUnit.Point))
                    {
                        canvas.Draw(new LaidItem
                        {
                            Bounds = new RectangleF(x + item.Bounds.X * k, y + item.Bounds.Y * k, item.Bounds.Width * k, item.Bounds.Height * k),
                            Text = item.Text,
                            Font = font,
                            ForeColor = item.ForeColor,
                            BackColor = item.BackColor,
                            BorderColor = item.BorderColor,
                            Borders = item.Borders,
                            Alignment = item.Alignment
                        });
                    }
                }
                y += page.Height + Gap;
            }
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
                // Only '+' joins terms in this stub, and any other operator ends the expression.
                // For example, "[A] - [B]" returns the value of [A] alone, while DevExpress
                // subtracts [B] from it.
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
                    // A bare word, or a function this stub does not know, evaluates to its own
                    // name as text. For example, True yields the text "True". DevExpress reads
                    // True and False as boolean constants and rejects unknown functions.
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

namespace DevExpress.XtraEditors
{
    /// <summary>Asks for one line of text; null when cancelled.</summary>
    public static partial class XtraInputBox
    {
        public static string Show(string prompt, string title, string defaultResponse)
        {
            using (var form = new InputBoxForm(prompt, title, defaultResponse))
            {
                return form.ShowDialog() == DialogResult.OK ? form.Editor.Text : null;
            }
        }

        /// <summary>The dialog XtraInputBox shows; a test sets Editor and clicks OkButton.</summary>
        public sealed class InputBoxForm : XtraForm
        {
            public InputBoxForm(string prompt, string title, string defaultResponse)
            {
                Text = title ?? string.Empty;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterScreen;
                MinimizeBox = MaximizeBox = false;
                ClientSize = new Size(420, 120);
                Prompt = prompt ?? string.Empty;
                var label = new Label { Text = Prompt, AutoSize = true, Location = new Point(12, 12) };
                Editor = new TextBox { Text = defaultResponse ?? string.Empty, Location = new Point(12, 40), Width = 396 };
                OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(246, 80), Width = 78 };
                CancelButton2 = new Button { Text = "İptal", DialogResult = DialogResult.Cancel, Location = new Point(330, 80), Width = 78 };
                Controls.AddRange(new Control[] { label, Editor, OkButton, CancelButton2 });
                AcceptButton = OkButton;
                CancelButton = CancelButton2;
            }

            public string Prompt { get; }

            public TextBox Editor { get; }

            public Button OkButton { get; }

            public Button CancelButton2 { get; }
        }
    }
}
