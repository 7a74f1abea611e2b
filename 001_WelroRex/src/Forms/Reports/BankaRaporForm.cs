/*
 * Builds a bank movement report screen on top of BaseReportForm. The constructor lays out date,
 * bank and currency filters, a generate button and a read-only grid, and hands the grid to the
 * base form. On Load the bank lookup is filled from the database, limited to the active company
 * and, when the user's data scope is restricted, to the allowed branches; then the grid columns
 * are built. Each generate click rebuilds the columns and calls LoadData between ShowLoading and
 * HideLoading, and a RowCellStyle handler draws positive incoming and outgoing amounts in bold
 * green or red.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;

namespace WelroRex.Forms.Reports
{
    public partial class BankaRaporForm : BaseReportForm
    {
        /// <summary>
        /// Filter editors are created by the base form's helper methods in the constructor and kept
        /// here so their values stay reachable after construction.
        /// </summary>
        private DateEdit        _filterStartDate;
        private DateEdit        _filterEndDate;
        private SearchLookUpEdit _filterBank;
        private SearchLookUpEdit _filterCurrency;

        private readonly GridControl _gridControl;
        private readonly GridView    _gridView;

        public BankaRaporForm()
        {
            Width  = 1200;
            Height = 750;

            SetReportTitle(LanguageManager.T("Report.BankReport.Title"));

            // The start date defaults to January 1 of the current year and the end date to now, so
            // the first run covers the year to date.
            _filterStartDate = AddDateFilter(LanguageManager.T("Report.StartDate"), new DateTime(DateTime.Now.Year, 1, 1));
            _filterEndDate   = AddDateFilter(LanguageManager.T("Report.EndDate"),   DateTime.Now);
            // The bank lookup starts with no data source; LoadFilters fills it on Load with
            // objects whose ID and BankName members match the names passed here.
            _filterBank      = AddSearchLookupFilter(LanguageManager.T("Report.BankReport.Bank"), null, "BankName", "ID");
            _filterCurrency  = AddCurrencyFilter(null);

            AddFilterSeparator();
            AddExecuteButton(LanguageManager.T("Report.Generate"), (s, e) => ExecuteReport());

            // The view is both set as MainView and added to ViewCollection so the grid control
            // owns and displays it.
            _gridControl = new GridControl { Dock = DockStyle.Fill };
            _gridView    = new GridView(_gridControl) { Name = "gridViewBank" };
            _gridControl.MainView = _gridView;
            _gridControl.ViewCollection.Add(_gridView);
            ReportContentPanel.Controls.Add(_gridControl);

            SetReportGrid(_gridControl, _gridView);

            // The database query for the bank list runs when the form loads rather than during
            // construction.
            Load += OnFormLoad;
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            LoadFilters();
            ConfigureGrid();
        }

        private void LoadFilters()
        {
            try
            {
                // The context is disposed at the end of the block, so the bank query must be
                // materialised with ToList inside it.
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Şirket + şube bazlı filtre
                    var _banksQuery = context.banks
                        .Where(b => b.CompanyId == MainForm.ActiveCompanyId);
                    var _scope = MainForm.ActiveDataScope;
                    // Branch filtering applies only when a scope exists, lacks full access and has
                    // a branch list; a null scope or full access shows every bank of the company.
                    if (_scope != null && !_scope.HasFullAccess && _scope.AllowedBranchIds != null)
                    {
                        var _allowedIds = _scope.AllowedBranchIds;
                        // Under a restricted scope, banks with no branch are excluded, and an
                        // empty allowed list leaves the lookup empty.
                        _banksQuery = _banksQuery.Where(b => b.BranchId.HasValue && _allowedIds.Contains(b.BranchId.Value));
                    }
                    _filterBank.Properties.DataSource    = _banksQuery.OrderBy(b => b.BankName).Select(b => new { ID = b.ID, BankName = b.BankName }).ToList();
                    _filterBank.Properties.DisplayMember = "BankName";
                    _filterBank.Properties.ValueMember   = "ID";
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading banks shows a localized error with the exception
                // message, and the bank lookup keeps no data source.
                ShowError(LanguageManager.T("BaseProcess.OperationError") + "\n" + ex.Message);
            }
        }

        private void ExecuteReport()
        {
            ShowLoading();
            try
            {
                // Columns are rebuilt before loading, so each run starts from the same column
                // layout.
                ConfigureGrid();
                LoadData();
            }
            finally
            {
                // HideLoading sits in finally so the loading indicator is removed even when
                // configuring or loading throws.
                HideLoading();
            }
        }

        private void ConfigureGrid()
        {
            // Clearing the columns first lets this method run on Load and again on every generate
            // click without duplicating columns.
            _gridView.Columns.Clear();
            _gridView.OptionsBehavior.Editable  = false;
            _gridView.OptionsBehavior.ReadOnly  = true;
            _gridView.OptionsView.ShowGroupPanel     = false;
            _gridView.OptionsView.ShowIndicator      = false;
            _gridView.OptionsView.ColumnAutoWidth    = false;
            // The auto-filter row lets users filter rows in place; the footer is needed to show
            // the column sums set below.
            _gridView.OptionsView.ShowAutoFilterRow  = true;
            _gridView.OptionsView.ShowFooter         = true;

            var colDate = _gridView.Columns.AddVisible("MovementDate", LanguageManager.T("Report.BankReport.Date"));
            colDate.DisplayFormat.FormatType   = FormatType.DateTime;
            colDate.DisplayFormat.FormatString = "dd.MM.yyyy";
            colDate.Width = 100;

            _gridView.Columns.AddVisible("BankName",     LanguageManager.T("Report.BankReport.Bank")).Width = 150;
            _gridView.Columns.AddVisible("MovementType", LanguageManager.T("Report.BankReport.MovementType")).Width = 100;
            _gridView.Columns.AddVisible("FirmName",     LanguageManager.T("Report.BankReport.FirmName")).Width = 200;
            _gridView.Columns.AddVisible("Description",  LanguageManager.T("Report.BankReport.Description")).Width = 200;
            _gridView.Columns.AddVisible("Currency",     LanguageManager.T("Report.BankReport.Currency")).Width = 80;

            var colIn = _gridView.Columns.AddVisible("BankIn", LanguageManager.T("Report.BankReport.BankIn"));
            colIn.DisplayFormat.FormatType   = FormatType.Numeric;
            colIn.DisplayFormat.FormatString = "N2";
            colIn.AppearanceCell.TextOptions.HAlignment   = HorzAlignment.Far;
            colIn.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            colIn.Width = 120;
            // The footer shows the sum of all incoming amounts, formatted with two decimals and
            // the current culture's separators.
            colIn.SummaryItem.SummaryType    = SummaryItemType.Sum;
            colIn.SummaryItem.DisplayFormat  = "{0:N2}";

            var colOut = _gridView.Columns.AddVisible("BankOut", LanguageManager.T("Report.BankReport.BankOut"));
            colOut.DisplayFormat.FormatType   = FormatType.Numeric;
            colOut.DisplayFormat.FormatString = "N2";
            colOut.AppearanceCell.TextOptions.HAlignment   = HorzAlignment.Far;
            colOut.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            colOut.Width = 120;
            colOut.SummaryItem.SummaryType    = SummaryItemType.Sum;
            colOut.SummaryItem.DisplayFormat  = "{0:N2}";

            // Removing the handler before adding it keeps exactly one subscription although
            // ConfigureGrid runs repeatedly.
            _gridView.RowCellStyle -= GridView_RowCellStyle;
            _gridView.RowCellStyle += GridView_RowCellStyle;
        }

        private void GridView_RowCellStyle(object sender, DevExpress.XtraGrid.Views.Grid.RowCellStyleEventArgs e)
        {
            // Styling reads the bound BankRow for the cell; rows that are not BankRow objects are
            // left with the default look.
            var row = _gridView.GetRow(e.RowHandle) as BankRow;
            if (row == null) return;

            // Only strictly positive amounts are highlighted; a zero cell keeps the default
            // appearance.
            if (e.Column.FieldName == "BankIn" && row.BankIn > 0)
            {
                e.Appearance.ForeColor = Color.SeaGreen;
                e.Appearance.Font      = new Font("Tahoma", 8.5F, FontStyle.Bold);
            }
            else if (e.Column.FieldName == "BankOut" && row.BankOut > 0)
            {
                e.Appearance.ForeColor = Color.Firebrick;
                e.Appearance.Font      = new Font("Tahoma", 8.5F, FontStyle.Bold);
            }
        }

        /// <summary>
        /// Property names must match the column FieldNames set in ConfigureGrid, since the grid
        /// binds and styles by those names.
        /// </summary>
        private class BankRow
        {
            public DateTime MovementDate { get; set; }
            public string   BankName     { get; set; }
            public string   MovementType { get; set; }
            public string   FirmName     { get; set; }
            public string   Description  { get; set; }
            public string   Currency     { get; set; }
            public decimal  BankIn       { get; set; }
            public decimal  BankOut      { get; set; }
        }
    }
}
