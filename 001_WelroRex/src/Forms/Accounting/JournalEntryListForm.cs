/*
 * Lists the active company's journal entries in a DevExpress grid, with filters, and sends new,
 * edit and delete actions to the entry editor or the database. The constructor builds a top filter
 * panel and a fill-docked grid and hands the grid to the base form. LoadData reads the date range
 * and both combo indexes and queries a context kept in _listContext. It then binds a projected
 * list in which type and source codes become localized names. ConfigureGridColumns rebuilds the
 * columns from that projection after every bind. LoadData runs again after an editor dialog
 * returns OK or a delete succeeds.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Security;
using System;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex.Forms.Accounting
{
    /// <summary>
    /// J01: Yevmiye Fişi Liste Formu.
    /// </summary>
    public class JournalEntryListForm : BaseListForm
    {
        private DateEdit deStartDate, deEndDate;
        private ComboBoxEdit cmbEntryType, cmbSourceType;
        private SimpleButton btnFilter;
        /// <summary>
        /// Context behind the currently bound list; it lives from one LoadData to the next and is
        /// disposed when a new one is created or the form closes.
        /// </summary>
        private SuiteDbContext _listContext;

        protected override AppPermission? FormModule => AppPermission.JournalEntries;

        public JournalEntryListForm()
        {
            Text = LanguageManager.T("Form.JournalEntry.ListTitle");
            FormTitle = Text;

            var grid = new GridControl { Dock = DockStyle.Fill };
            var view = new GridView(grid);
            grid.MainView = view;
            grid.ViewCollection.Add(view);

            // The panel is added and brought to front first, then the grid is brought to front, so
            // the grid docks last and fills the space the top panel leaves.
            InitializeFilterPanel();
            Controls.Add(grid);
            grid.BringToFront();
            SetGridControl(grid, view);

            // Null-conditional because the form may close before LoadData has ever created a
            // context.
            FormClosing += (s, e) => { _listContext?.Dispose(); };
        }

        private void InitializeFilterPanel()
        {
            var panel = new PanelControl { Dock = DockStyle.Top, Height = 40 };
            Controls.Add(panel);
            panel.BringToFront();

            // x is a running left offset: each step adds a label or editor width plus a gap, e.g.
            // 10 for the first label, then 75 for the start date editor, then 195 for the next
            // label.
            int x = 10;
            panel.Controls.Add(new LabelControl { Text = LanguageManager.T("Form.JournalEntry.StartDate"), Location = new System.Drawing.Point(x, 12) });
            x += 65;
            deStartDate = new DateEdit { Location = new System.Drawing.Point(x, 8), Width = 110 };
            // The default range covers the last 90 days through today.
            deStartDate.DateTime = DateTime.Now.AddDays(-90);
            panel.Controls.Add(deStartDate);
            x += 120;

            panel.Controls.Add(new LabelControl { Text = LanguageManager.T("Form.JournalEntry.EndDate"), Location = new System.Drawing.Point(x, 12) });
            x += 40;
            deEndDate = new DateEdit { Location = new System.Drawing.Point(x, 8), Width = 110 };
            deEndDate.DateTime = DateTime.Now;
            panel.Controls.Add(deEndDate);
            x += 120;

            // Tip filtresi
            panel.Controls.Add(new LabelControl { Text = LanguageManager.T("Form.JournalEntry.EntryTypeFilter"), Location = new System.Drawing.Point(x, 12) });
            x += 30;
            cmbEntryType = new ComboBoxEdit { Location = new System.Drawing.Point(x, 8), Width = 120 };
            // Item order is the code mapping: indexes 1 to 5 equal the stored EntryType values
            // that LoadData filters on and GetEntryTypeName reads, and index 0 means no type
            // filter.
            cmbEntryType.Properties.Items.AddRange(new object[] {
                LanguageManager.T("Form.JournalEntry.TypeAll"),
                LanguageManager.T("Form.JournalEntry.TypeMahsup"),
                LanguageManager.T("Form.JournalEntry.TypeTahsil"),
                LanguageManager.T("Form.JournalEntry.TypeTediye"),
                LanguageManager.T("Form.JournalEntry.TypeOpening"),
                LanguageManager.T("Form.JournalEntry.TypeClosing")
            });
            cmbEntryType.SelectedIndex = 0;
            // Typing is disabled, so SelectedIndex always points at a listed item and never at -1
            // from free text.
            cmbEntryType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            panel.Controls.Add(cmbEntryType);
            x += 130;

            // Kaynak filtresi
            panel.Controls.Add(new LabelControl { Text = LanguageManager.T("Form.JournalEntry.SourceFilter"), Location = new System.Drawing.Point(x, 12) });
            x += 50;
            cmbSourceType = new ComboBoxEdit { Location = new System.Drawing.Point(x, 8), Width = 120 };
            // Index 0 means no filter, and index n (1 to 6) maps to SourceType n-1, so Manual at
            // index 1 is code 0, matching GetSourceTypeName.
            cmbSourceType.Properties.Items.AddRange(new object[] {
                LanguageManager.T("Form.JournalEntry.SourceAll"),
                LanguageManager.T("Form.JournalEntry.SourceManual"),
                LanguageManager.T("Form.JournalEntry.SourceInvoice"),
                LanguageManager.T("Form.JournalEntry.SourceCash"),
                LanguageManager.T("Form.JournalEntry.SourceBank"),
                LanguageManager.T("Form.JournalEntry.SourceCheque"),
                LanguageManager.T("Form.JournalEntry.SourceAccountSlip")
            });
            cmbSourceType.SelectedIndex = 0;
            cmbSourceType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            panel.Controls.Add(cmbSourceType);
            x += 130;

            btnFilter = new SimpleButton { Text = LanguageManager.T("Form.JournalEntry.Filter"), Location = new System.Drawing.Point(x, 7), Width = 80 };
            btnFilter.Click += (s, e) => LoadData();
            panel.Controls.Add(btnFilter);
        }

        protected override void LoadData()
        {
            // The previous context is disposed before a new one is made, because the rows it
            // loaded are replaced by this call.
            _listContext?.Dispose();
            _listContext = new SuiteDbContext(MainForm.ConnectionString);

            DateTime startDate = deStartDate.DateTime.Date;
            // The end bound is the next midnight and is compared with <, so an end day D matches
            // everything before D+1 00:00 and the whole last day is included.
            DateTime endDate = deEndDate.DateTime.Date.AddDays(1);
            // Without an active company, 0 is used, so only entries stored with CompanyId 0 match.
            int companyId = MainForm.ActiveCompanyId ?? 0;

            // Only rows with Status set are listed; the type and source filters that follow narrow
            // this only when their combo index is above 0.
            var q = _listContext.journalEntries
                .Where(e => e.CompanyId == companyId
                         && e.Status
                         && e.EntryDate >= startDate
                         && e.EntryDate < endDate);

            // Tip filtresi
            if (cmbEntryType.SelectedIndex > 0)
                q = q.Where(e => e.EntryType == cmbEntryType.SelectedIndex);

            // Kaynak filtresi
            if (cmbSourceType.SelectedIndex > 0)
                q = q.Where(e => e.SourceType == cmbSourceType.SelectedIndex - 1);

            // The first projection is part of the database query and ToList loads its rows. The
            // second projection runs on the loaded list, where the two name helpers turn codes
            // into localized text. Rows come newest first, with ties broken by descending entry
            // number.
            var data = q.OrderByDescending(e => e.EntryDate).ThenByDescending(e => e.EntryNumber)
                        .Select(e => new
                        {
                            e.ID,
                            e.EntryNumber,
                            e.EntryDate,
                            e.EntryType,
                            e.Description,
                            e.SourceType,
                            e.TotalDebit,
                            e.TotalCredit,
                            e.IsApproved,
                            e.CreatedBy
                        }).ToList()
                        .Select(e => new
                        {
                            e.ID,
                            e.EntryNumber,
                            e.EntryDate,
                            EntryTypeName = GetEntryTypeName(e.EntryType),
                            e.Description,
                            SourceTypeName = GetSourceTypeName(e.SourceType),
                            e.TotalDebit,
                            e.TotalCredit,
                            e.IsApproved,
                            e.CreatedBy
                        }).ToList();

            mainGridControl.DataSource = data;
            // Columns are rebuilt after every bind because PopulateColumns derives them from the
            // new data source.
            ConfigureGridColumns();
        }

        protected override void ConfigureGridColumns()
        {
            // Returns early when the base form has not yet provided a view.
            if (mainGridView == null) return;
            mainGridView.PopulateColumns();

            // Every column is made read-only, and fields not named in the switch keep their
            // default caption and width.
            foreach (DevExpress.XtraGrid.Columns.GridColumn col in mainGridView.Columns)
            {
                col.OptionsColumn.AllowEdit = false;
                // Cases must match the property names of the second projection in LoadData; a
                // renamed property loses its caption and format without error.
                switch (col.FieldName)
                {
                    case "ID":
                        col.Visible = false;
                        break;
                    case "EntryNumber":
                        col.Caption = LanguageManager.T("Form.JournalEntry.ColEntryNumber");
                        col.Width = 140;
                        break;
                    case "EntryDate":
                        col.Caption = LanguageManager.T("Form.JournalEntry.ColEntryDate");
                        col.Width = 100;
                        col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                        col.DisplayFormat.FormatString = "dd.MM.yyyy";
                        break;
                    case "EntryTypeName":
                        col.Caption = LanguageManager.T("Form.JournalEntry.ColEntryType");
                        col.Width = 90;
                        break;
                    case "Description":
                        col.Caption = LanguageManager.T("Form.JournalEntry.ColDescription");
                        col.Width = 250;
                        break;
                    case "SourceTypeName":
                        col.Caption = LanguageManager.T("Form.JournalEntry.ColSource");
                        col.Width = 90;
                        break;
                    case "TotalDebit":
                        col.Caption = LanguageManager.T("Form.JournalEntry.ColTotalDebit");
                        col.Width = 120;
                        col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                        col.DisplayFormat.FormatString = "N2";
                        break;
                    case "TotalCredit":
                        col.Caption = LanguageManager.T("Form.JournalEntry.ColTotalCredit");
                        col.Width = 120;
                        col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                        col.DisplayFormat.FormatString = "N2";
                        break;
                    case "IsApproved":
                        col.Caption = LanguageManager.T("Form.JournalEntry.ColApproved");
                        col.Width = 60;
                        break;
                    case "CreatedBy":
                        col.Caption = LanguageManager.T("Form.JournalEntry.ColCreatedBy");
                        col.Width = 100;
                        break;
                }
            }
        }

        /// <summary>
        /// Dialogs are owned by the MDI parent when this form is an MDI child, otherwise by the
        /// form itself.
        /// </summary>
        private Form DialogOwner => MdiParent ?? this;

        protected override void OnNewRecord()
        {
            // The list reloads only when the editor closes with OK.
            using (var f = new JournalEntryProcessForm())
            {
                if (f.ShowDialog(DialogOwner) == DialogResult.OK)
                    LoadData();
            }
        }

        protected override void OnEditRecord()
        {
            // Nothing happens unless there is a focused row with an ID.
            if (mainGridView.GetFocusedRowCellValue("ID") == null) return;
            int id = Convert.ToInt32(mainGridView.GetFocusedRowCellValue("ID"));
            using (var f = new JournalEntryProcessForm(id))
            {
                if (f.ShowDialog(DialogOwner) == DialogResult.OK)
                    LoadData();
            }
        }

        protected override void OnDeleteRecord()
        {
            if (mainGridView.GetFocusedRowCellValue("ID") == null) return;
            int id = Convert.ToInt32(mainGridView.GetFocusedRowCellValue("ID"));

            // Otomatik fişlerin silinmesine izin verme
            string source = mainGridView.GetFocusedRowCellValue("SourceTypeName")?.ToString();
            // The guard compares the displayed source name with the localized Manual label, so
            // only rows with SourceType 0 pass. It depends on GetSourceTypeName and this check
            // using the same translation key.
            if (source != LanguageManager.T("Form.JournalEntry.SourceManual"))
            {
                WelroRex.Helpers.BravatixMessageBox.ShowWarning(LanguageManager.T("Form.JournalEntry.CannotDeleteAuto"));
                return;
            }

            // Deletion goes ahead only after the user confirms.
            if (!WelroRex.Helpers.BravatixMessageBox.AskDelete(LanguageManager.T("Form.JournalEntry.DeleteConfirm"))) return;

            // A short-lived context separate from _listContext is used for the delete.
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                var entry = ctx.journalEntries.Find(id);
                // If the entry no longer exists, nothing is removed and the grid is not reloaded.
                if (entry != null)
                {
                    ctx.journalEntries.Remove(entry);
                    ctx.SaveChanges();
                    LoadData();
                }
            }
        }

        // --- Yardımcı ---

        private static string GetEntryTypeName(int type)
        {
            // Codes 1 to 5 match combo indexes 1 to 5 of the type filter; any other code,
            // including 0, shows "-".
            switch (type)
            {
                case 1: return LanguageManager.T("Form.JournalEntry.TypeMahsup");
                case 2: return LanguageManager.T("Form.JournalEntry.TypeTahsil");
                case 3: return LanguageManager.T("Form.JournalEntry.TypeTediye");
                case 4: return LanguageManager.T("Form.JournalEntry.TypeOpening");
                case 5: return LanguageManager.T("Form.JournalEntry.TypeClosing");
                default: return "-";
            }
        }

        private static string GetSourceTypeName(int type)
        {
            // Codes 0 to 5 match source combo indexes 1 to 6. Any other code shows "-", and such
            // rows fail the delete guard because "-" differs from the Manual label.
            switch (type)
            {
                case 0: return LanguageManager.T("Form.JournalEntry.SourceManual");
                case 1: return LanguageManager.T("Form.JournalEntry.SourceInvoice");
                case 2: return LanguageManager.T("Form.JournalEntry.SourceCash");
                case 3: return LanguageManager.T("Form.JournalEntry.SourceBank");
                case 4: return LanguageManager.T("Form.JournalEntry.SourceCheque");
                case 5: return LanguageManager.T("Form.JournalEntry.SourceAccountSlip");
                default: return "-";
            }
        }
    }
}
