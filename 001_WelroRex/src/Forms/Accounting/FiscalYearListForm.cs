/*
 * Lists the active company's fiscal years in a master grid and shows the periods of the focused
 * year in a detail grid below it, with buttons to close or reopen one period. LoadData disposes
 * and rebuilds a form-wide context, queries the years, turns each status into localized text,
 * binds them and then loads the periods. Any focus change in the master grid reloads the periods
 * through a separate short-lived context. New and Edit open FiscalYearProcessForm as a modal
 * dialog and reload on OK. Period close and reopen call FiscalYearService and then refresh only
 * the period grid.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WelroRex.Security;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;


namespace WelroRex.Forms.Accounting
{
    /// <summary>
    /// Master-detail list form with no delete action. The master grid reads focused-row values by
    /// the field names "ID" and "StatusName", so those names must match the anonymous type built in
    /// LoadData.
    /// </summary>
    public class FiscalYearListForm : BaseListForm
    {
        /// <summary>
        /// Context behind the master list. It is replaced on each LoadData and disposed when the
        /// form closes.
        /// </summary>
        private SuiteDbContext _listContext;

        // Period panel controls
        private DevExpress.XtraGrid.GridControl gridPeriods;
        /// <summary>
        /// The detail grid and its view are kept as fields because LoadPeriods and both button
        /// handlers use them after the constructor.
        /// </summary>
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewPeriods;

        /// <summary>
        /// Ties this form to the JournalEntries permission.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.JournalEntries;
        /// <summary>
        /// Starts as false so the base form shows no delete button; this class defines no delete
        /// action.
        /// </summary>
        public override bool ShowDeleteButton { get; set; } = false;

        public FiscalYearListForm()
        {
            Text = Localization.LanguageManager.T("Form.FiscalYear.ListTitle");
            FormTitle = Text;

            // WinForms docks controls from the back of the z-order to the front. Each BringToFront
            // below moves the newest control forward, so the grid claims the top strip first, the
            // splitter docks under it, and the panel fills what is left.
            var gridControl = new DevExpress.XtraGrid.GridControl { Dock = DockStyle.Top, Height = 250 };
            var gridView = new DevExpress.XtraGrid.Views.Grid.GridView(gridControl);
            gridControl.MainView = gridView;
            gridControl.ViewCollection.Add(gridView);
            this.Controls.Add(gridControl);
            gridControl.BringToFront();
            // Hands the master grid and its view to the base form before any data is bound.
            SetGridControl(gridControl, gridView);

            var splitterControl = new DevExpress.XtraEditors.SplitterControl { Dock = DockStyle.Top };
            Controls.Add(splitterControl);
            splitterControl.BringToFront();

            var pnlPeriods = new DevExpress.XtraEditors.PanelControl { Dock = DockStyle.Fill };
            Controls.Add(pnlPeriods);
            pnlPeriods.BringToFront();

            // The label and buttons use fixed pixel positions along the panel's top edge. The
            // period grid is docked to the bottom at 340 px, which keeps this header strip clear.
            var lblPeriods = new DevExpress.XtraEditors.LabelControl
            {
                Text = Localization.LanguageManager.T("Form.FiscalYear.Periods"),
                Location = new System.Drawing.Point(10, 5),
                Font = new System.Drawing.Font("Tahoma", 9f, System.Drawing.FontStyle.Bold)
            };
            pnlPeriods.Controls.Add(lblPeriods);

            var btnClosePeriod = new DevExpress.XtraEditors.SimpleButton
            {
                Text = Localization.LanguageManager.T("Form.FiscalYear.ClosePeriod"),
                Location = new System.Drawing.Point(200, 2),
                Width = 120,
                Height = 24
            };
            btnClosePeriod.Click += BtnClosePeriod_Click;
            pnlPeriods.Controls.Add(btnClosePeriod);

            var btnReopenPeriod = new DevExpress.XtraEditors.SimpleButton
            {
                Text = Localization.LanguageManager.T("Form.FiscalYear.ReopenPeriod"),
                Location = new System.Drawing.Point(330, 2),
                Width = 120,
                Height = 24
            };
            btnReopenPeriod.Click += BtnReopenPeriod_Click;
            pnlPeriods.Controls.Add(btnReopenPeriod);

            // Read-only detail grid with no group panel; it only displays data.
            gridPeriods = new DevExpress.XtraGrid.GridControl { Dock = DockStyle.Bottom, Height = 340 };
            gridViewPeriods = new DevExpress.XtraGrid.Views.Grid.GridView(gridPeriods);
            gridPeriods.MainView = gridViewPeriods;
            gridViewPeriods.OptionsView.ShowGroupPanel = false;
            gridViewPeriods.OptionsBehavior.Editable = false;
            pnlPeriods.Controls.Add(gridPeriods);
            gridPeriods.BringToFront();

            // Load periods when focus changes
            gridView.FocusedRowChanged += (s, e) =>
            {
                // Opens a new context and runs a query on every focus change.
                LoadPeriods();
            };

            this.FormClosing += (s, e) =>
            {
                // Uses the null-conditional because the form can close before LoadData has ever
                // created a context.
                _listContext?.Dispose();
            };
        }

        protected override void LoadData()
        {
            // Disposes the previous context before replacing it, so repeated reloads do not leave
            // open contexts behind.
            _listContext?.Dispose();
            _listContext = new SuiteDbContext(MainForm.ConnectionString);
            // With no active company, the query uses CompanyId 0.
            var companyId = MainForm.ActiveCompanyId ?? 0;
            // Two-stage projection. The first Select runs in the database and ToList materializes
            // it. The second Select then runs in memory, because GetStatusName and the
            // localization call cannot be translated to SQL. Years are ordered newest first.
            var years = _listContext.fiscalYears
                .Where(f => f.CompanyId == companyId)
                .OrderByDescending(f => f.Year)
                .Select(f => new
                {
                    f.ID,
                    f.Year,
                    f.Name,
                    f.StartDate,
                    f.EndDate,
                    f.Status,
                    f.ClosedDate,
                    f.ClosedBy,
                    f.CreatedBy
                })
                .ToList()
                .Select(f => new
                {
                    f.ID,
                    f.Year,
                    f.Name,
                    f.StartDate,
                    f.EndDate,
                    StatusName = GetStatusName(f.Status),
                    f.ClosedDate,
                    f.ClosedBy,
                    f.CreatedBy
                })
                .ToList();

            // Binds a list of anonymous objects; their property names become the grid's
            // FieldNames.
            mainGridControl.DataSource = years;
            ConfigureGridColumns();

            // Load periods for first year
            LoadPeriods();
        }

        protected override void ConfigureGridColumns()
        {
            // Guard for the case where no grid has been set yet.
            if (mainGridView == null)
                return;

            // PopulateColumns rebuilds the columns from the current DataSource, so all captions,
            // widths and formats are set again on every load. Fields not named in the switch keep
            // their default settings.
            mainGridView.PopulateColumns();
            foreach (DevExpress.XtraGrid.Columns.GridColumn col in mainGridView.Columns)
            {
                col.OptionsColumn.AllowEdit = false;
                switch (col.FieldName)
                {
                    case "ID": col.Visible = false; break;
                    case "Year": col.Caption = Localization.LanguageManager.T("Form.FiscalYear.ColYear"); col.Width = 60; break;
                    case "Name": col.Caption = Localization.LanguageManager.T("Form.FiscalYear.ColName"); col.Width = 180; break;
                    case "StartDate": col.Caption = Localization.LanguageManager.T("Form.FiscalYear.ColStartDate"); col.Width = 100; col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime; col.DisplayFormat.FormatString = "dd.MM.yyyy"; break;
                    case "EndDate": col.Caption = Localization.LanguageManager.T("Form.FiscalYear.ColEndDate"); col.Width = 100; col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime; col.DisplayFormat.FormatString = "dd.MM.yyyy"; break;
                    case "StatusName": col.Caption = Localization.LanguageManager.T("Form.FiscalYear.ColStatus"); col.Width = 90; break;
                    case "ClosedDate": col.Caption = Localization.LanguageManager.T("Form.FiscalYear.ColClosedDate"); col.Width = 120; col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime; col.DisplayFormat.FormatString = "dd.MM.yyyy HH:mm"; break;
                    case "ClosedBy": col.Caption = Localization.LanguageManager.T("Form.FiscalYear.ColClosedBy"); col.Width = 100; break;
                    case "CreatedBy": col.Caption = Localization.LanguageManager.T("Form.FiscalYear.ColCreatedBy"); col.Width = 100; break;
                }
            }
        }

        /// <summary>
        /// Fills the detail grid with the periods of the fiscal year focused in the master grid.
        /// </summary>
        private void LoadPeriods()
        {
            // An empty year list or no focused row clears the detail grid instead of showing stale
            // periods.
            if (mainGridView.GetFocusedRowCellValue("ID") == null)
            {
                gridPeriods.DataSource = null;
                return;
            }
            // The cell value arrives as a boxed object, so it is converted to an int for the
            // query.
            var fiscalYearId = Convert.ToInt32(mainGridView.GetFocusedRowCellValue("ID"));
            // Short-lived context. ToList materializes the periods before disposal, so the bound
            // list does not depend on the context afterwards.
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Same two-stage projection as the year list. Here the status is mapped only as
                // Open or, for any other value, Closed.
                var periods = context.fiscalPeriods
                    .Where(p => p.FiscalYearId == fiscalYearId)
                    .OrderBy(p => p.PeriodNumber)
                    .Select(p => new
                    {
                        p.ID,
                        p.PeriodNumber,
                        p.Name,
                        p.StartDate,
                        p.EndDate,
                        p.Status,
                        p.ClosedDate,
                        p.ClosedBy
                    })
                    .ToList()
                    .Select(p => new
                    {
                        p.ID,
                        p.PeriodNumber,
                        p.Name,
                        p.StartDate,
                        p.EndDate,
                        StatusName = p.Status == FiscalPeriodStatus.Open
                            ? Localization.LanguageManager.T("Form.FiscalYear.StatusOpen")
                            : Localization.LanguageManager.T("Form.FiscalYear.StatusClosed"),
                        p.ClosedDate,
                        p.ClosedBy
                    })
                    .ToList();

                gridPeriods.DataSource = periods;
                ConfigurePeriodColumns();
            }
        }

        /// <summary>
        /// Column setup for the period grid, using the same pattern as ConfigureGridColumns.
        /// </summary>
        private void ConfigurePeriodColumns()
        {
            gridViewPeriods.PopulateColumns();
            foreach (DevExpress.XtraGrid.Columns.GridColumn col in gridViewPeriods.Columns)
            {
                col.OptionsColumn.AllowEdit = false;
                switch (col.FieldName)
                {
                    case "ID": col.Visible = false; break;
                    case "PeriodNumber": col.Caption = Localization.LanguageManager.T("Form.FiscalYear.ColPeriodNo"); col.Width = 50; break;
                    case "Name": col.Caption = Localization.LanguageManager.T("Form.FiscalYear.ColPeriodName"); col.Width = 150; break;
                    case "StartDate": col.Caption = Localization.LanguageManager.T("Form.FiscalYear.ColStartDate"); col.Width = 100; col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime; col.DisplayFormat.FormatString = "dd.MM.yyyy"; break;
                    case "EndDate": col.Caption = Localization.LanguageManager.T("Form.FiscalYear.ColEndDate"); col.Width = 100; col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime; col.DisplayFormat.FormatString = "dd.MM.yyyy"; break;
                    case "StatusName": col.Caption = Localization.LanguageManager.T("Form.FiscalYear.ColStatus"); col.Width = 80; break;
                    case "ClosedDate": col.Caption = Localization.LanguageManager.T("Form.FiscalYear.ColClosedDate"); col.Width = 120; col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime; col.DisplayFormat.FormatString = "dd.MM.yyyy HH:mm"; break;
                    case "ClosedBy": col.Caption = Localization.LanguageManager.T("Form.FiscalYear.ColClosedBy"); col.Width = 100; break;
                }
            }
        }

        /// <summary>
        /// Modal dialogs are owned by the MDI parent when this form is an MDI child, and by the
        /// form itself otherwise.
        /// </summary>
        private System.Windows.Forms.Form DialogOwner => MdiParent ?? (System.Windows.Forms.Form)this;

        protected override void OnNewRecord()
        {
            // Passing id 0 opens the dialog for a new fiscal year.
            using (var form = new FiscalYearProcessForm(0))
            {
                if (form.ShowDialog(DialogOwner) == DialogResult.OK)
                {
                    // Reloads only when the dialog returns OK; a cancel leaves the grid untouched.
                    LoadData();
                }
            }
        }

        protected override void OnEditRecord()
        {
            // Nothing to edit when no row is focused.
            if (mainGridView.GetFocusedRowCellValue("ID") == null)
                return;

            var id = Convert.ToInt32(mainGridView.GetFocusedRowCellValue("ID"));

            // Block editing Closed fiscal years
            var statusName = mainGridView.GetFocusedRowCellValue("StatusName")?.ToString();

            // The check compares the localized display text with the same key GetStatusName uses.
            // A Closed year shows T("Form.FiscalYear.StatusClosed") and is blocked with a warning;
            // Open and Closing years go through to the dialog.
            if (statusName == Localization.LanguageManager.T("Form.FiscalYear.StatusClosed"))
            {
                BravatixMessageBox.ShowWarning(Localization.LanguageManager.T("Form.FiscalYear.CannotEditClosed"));
                return;
            }

            using (var form = new FiscalYearProcessForm(id))
            {
                if (form.ShowDialog(DialogOwner) == DialogResult.OK)
                {
                    LoadData();
                }
            }
        }

        /// <summary>
        /// Closes the focused period after confirmation, recording the active user's login.
        /// </summary>
        private void BtnClosePeriod_Click(object sender, EventArgs e)
        {
            if (gridViewPeriods.GetFocusedRowCellValue("ID") == null)
                return;
            var periodId = Convert.ToInt32(gridViewPeriods.GetFocusedRowCellValue("ID"));
            var name = gridViewPeriods.GetFocusedRowCellValue("Name")?.ToString();

            // The period name fills the placeholder in the localized confirmation text. Answering
            // no cancels the action.
            if (!BravatixMessageBox.AskQuestion(string.Format(Localization.LanguageManager.T("Form.FiscalYear.ClosePeriodConfirm"), name)))
                return;

            try
            {
                // Unlike ReopenPeriod, this call also passes the user login.
                FiscalYearService.ClosePeriod(MainForm.ConnectionString, periodId, MainForm.ActiveUserLogin);
                BravatixMessageBox.ShowInfo(Localization.LanguageManager.T("Form.FiscalYear.PeriodClosed"));
                // Refreshes only the period grid; the master grid is not reloaded.
                LoadPeriods(); // Refresh periods
            }
            catch (Exception ex)
            {
                // Any exception from the service is shown by its message alone, and the grid is
                // not refreshed.
                BravatixMessageBox.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Reopens the focused period after confirmation; it follows the same flow as
        /// BtnClosePeriod_Click.
        /// </summary>
        private void BtnReopenPeriod_Click(object sender, EventArgs e)
        {
            if (gridViewPeriods.GetFocusedRowCellValue("ID") == null)
                return;
            var periodId = Convert.ToInt32(gridViewPeriods.GetFocusedRowCellValue("ID"));
            var name = gridViewPeriods.GetFocusedRowCellValue("Name")?.ToString();

            if (!BravatixMessageBox.AskQuestion(string.Format(Localization.LanguageManager.T("Form.FiscalYear.ReopenPeriodConfirm"), name)))
                return;

            try
            {
                FiscalYearService.ReopenPeriod(MainForm.ConnectionString, periodId);
                BravatixMessageBox.ShowInfo(Localization.LanguageManager.T("Form.FiscalYear.PeriodReopened"));
                LoadPeriods();
            }
            catch (Exception ex)
            {
                // Failure path matches the close handler: show the message and skip the refresh.
                BravatixMessageBox.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Maps a year status to localized text for the StatusName column.
        /// </summary>
        private static string GetStatusName(FiscalYearStatus status)
        {
            switch (status)
            {
                case FiscalYearStatus.Open: return Localization.LanguageManager.T("Form.FiscalYear.StatusOpen");
                case FiscalYearStatus.Closing: return Localization.LanguageManager.T("Form.FiscalYear.StatusClosing");
                case FiscalYearStatus.Closed: return Localization.LanguageManager.T("Form.FiscalYear.StatusClosed");
                // A status value outside Open, Closing and Closed is shown as "-".
                default: return "-";
            }
        }
    }
}
