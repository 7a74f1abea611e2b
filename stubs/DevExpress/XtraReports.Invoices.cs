// Part of the DevExpress stand-in (stubs/DevExpress), written from WelroRex's callers: what invoice printing
// (InvoiceListForm.OnPrintRecord) calls: a report's laid-out pages, to which the pages of other reports
// can be added (several invoices printed as one document). No DevExpress code is used.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraPrinting;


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

        /// <summary>
        /// Each enumeration, Count or index lays the report out again into new Page objects;
        /// DevExpress keeps the pages CreateDocument built.
        /// </summary>
        public IEnumerator<Page> GetEnumerator() =>
            DevExpress.XtraReports.UI.ReportLayout.Build(owner).Select(p => new Page(p)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace DevExpress.XtraReports.UI
{
    public partial class XtraReport
    {
        private PageList pages;

        /// <summary>The pages of the document (CreateDocument lays them out), with those added from other reports.</summary>
        public PageList Pages => pages ?? (pages = new PageList(this));

        internal IEnumerable<LaidPage> AddedPages => pages == null ? Enumerable.Empty<LaidPage>() : pages.Added;
    }
}
