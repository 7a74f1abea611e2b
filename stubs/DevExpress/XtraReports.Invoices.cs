// Part of the DevExpress stand-in (stubs/DevExpress), written from WelroRex's callers: what invoice printing
// (InvoiceListForm.OnPrintRecord) and the report designer it opens (ReportDesignerForm) call (issue 15): report
// parameters (DevExpress.XtraReports.Parameters), margins given as System.Drawing.Printing.Margins, the designer's
// window, ReportPrintTool, and a report's laid-out pages, to which the pages of other reports can be added (several
// invoices printed as one document). No DevExpress code is used.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Parameters;

namespace DevExpress.XtraReports.Parameters
{
    /// <summary>A named value of a report.</summary>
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
        private Form designForm;

        /// <summary>The designer's window: this stand-in shows the report's print preview in it.</summary>
        public Form DesignForm => designForm ?? (designForm = new PrintPreviewDialog { Document = Report.CreatePrintDocument(), Width = 900, Height = 700, UseAntiAlias = true });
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
}
