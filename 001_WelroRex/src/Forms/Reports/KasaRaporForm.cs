/*
 * Builds a cash report screen on the base report form, with a date range, a cash box, a view mode
 * and a currency filter above a read-only grid. When the form loads, it fills the cash box lookup
 * from the database, limited to the active company and the active data scope, and lays out detail
 * columns so the grid shows headers before any run. The Generate button rebuilds the columns for
 * the chosen mode and then passes the same mode to LoadData, with a loading indicator kept up
 * around both steps. A cell-style handler colours positive in and out amounts, but only for rows
 * that are CashRow objects.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace WelroRex.Forms.Reports
{
    /// <summary>
    /// Kasa Raporu formu
    /// </summary>
    public partial class KasaRaporForm : BaseReportForm
    {
        // Filtreler
        private DevExpress.XtraEditors.DateEdit _filterStartDate;
        private DevExpress.XtraEditors.DateEdit _filterEndDate;
        private DevExpress.XtraEditors.SearchLookUpEdit _filterKasa;
        private DevExpress.XtraEditors.ComboBoxEdit _filterViewMode;
        private DevExpress.XtraEditors.SearchLookUpEdit _filterCurrency;

        // Grid
        private readonly DevExpress.XtraGrid.GridControl _gridControl;
        private readonly DevExpress.XtraGrid.Views.Grid.GridView _gridView;

        public KasaRaporForm()
        {
            Width  = 1200;
            Height = 750;

            SetReportTitle(Localization.LanguageManager.T("Report.CashReport.Title"));

            // Filtreler
            _filterStartDate = AddDateFilter(Localization.LanguageManager.T("Report.StartDate"),
                                              new DateTime(DateTime.Now.Year, 1, 1));
            // With the start date set to 1 January of the current year, the default range covers
            // the year so far.
            _filterEndDate   = AddDateFilter(Localization.LanguageManager.T("Report.EndDate"), DateTime.Now);
            // The lookup is created with no data source. LoadFilters fills it during Load, showing
            // KasaName and using ID as the value.
            _filterKasa      = AddSearchLookupFilter(Localization.LanguageManager.T("Report.CashReport.Kasa"), null, "KasaName", "ID");
            // The order of the items matters. Index 0 is the detail view and index 1 the monthly
            // view, which matches the viewMode branches in ConfigureGrid.
            _filterViewMode  = AddComboFilter(Localization.LanguageManager.T("Report.CashReport.ViewMode"),
                                               new[] { Localization.LanguageManager.T("Report.CashReport.ViewDetail"), Localization.LanguageManager.T("Report.CashReport.ViewMonthly") }, 0);
            _filterCurrency  = AddCurrencyFilter(null);

            AddFilterSeparator();
            AddExecuteButton(Localization.LanguageManager.T("Report.Generate"), (s, e) => ExecuteReport());

            // Grid
            _gridControl = new DevExpress.XtraGrid.GridControl { Dock = DockStyle.Fill };
            _gridView = new DevExpress.XtraGrid.Views.Grid.GridView(_gridControl)
            {
                Name = "gridViewKasa"
            };
            // The view is set as the main view and also added to ViewCollection, so the grid
            // control both shows it and owns it.
            _gridControl.MainView = _gridView;
            _gridControl.ViewCollection.Add(_gridView);

            ReportContentPanel.Controls.Add(_gridControl);
            // Registers the grid and its view with the base report form.
            SetReportGrid(_gridControl, _gridView);

            // Database work waits for the Load event, so building the form itself runs no query.
            Load += OnFormLoad;
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            LoadFilters();
            ConfigureGrid(viewMode: 0);
        }

        private void LoadFilters()
        {
            try
            {
                // The context is disposed at the end of the using block. ToList has already read
                // the rows into memory, so the list stays usable as the lookup's data source after
                // that.
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Takes active cash boxes of the active company, narrows them by BranchId
                    // through ApplyBranchScope, and sorts them by name. The projection keeps only
                    // the two fields the lookup binds to.
                    var kasaList = context.cashBoxes
                        .Where(k => k.Status == true && k.CompanyId == MainForm.ActiveCompanyId)
                        .ApplyBranchScope(MainForm.ActiveDataScope, k => k.BranchId)
                        .OrderBy(k => k.KasaName)
                        .Select(k => new { k.ID, k.KasaName })
                        .ToList();

                    _filterKasa.Properties.DataSource    = kasaList;
                    _filterKasa.Properties.DisplayMember = "KasaName";
                    _filterKasa.Properties.ValueMember   = "ID";
                }
            }
            catch (Exception ex)
            {
                // On failure the lookup is left without data and the form stays open.
                ShowError(Localization.LanguageManager.T("BaseProcess.OperationError") + "\n" + ex.Message, null);
            }
        }

        private void ExecuteReport()
        {
            // HideLoading runs in finally, so the indicator is cleared even if ConfigureGrid or
            // LoadData throws. The exception itself is not caught here.
            ShowLoading(null);
            try
            {
                // SelectedIndex is -1 when nothing is selected, and that case falls back to 0, the
                // detail view.
                int viewMode = _filterViewMode.SelectedIndex >= 0 ? _filterViewMode.SelectedIndex : 0;
                ConfigureGrid(viewMode);
                LoadData(viewMode);
            }
            finally
            {
                HideLoading();
            }
        }

        private void ConfigureGrid(int viewMode)
        {
            // Clearing the columns first makes each call replace the previous layout. For example,
            // switching from monthly to detail removes the YearMonth column.
            _gridView.Columns.Clear();
            _gridView.OptionsBehavior.Editable  = false;
            _gridView.OptionsBehavior.ReadOnly  = true;
            _gridView.OptionsView.ShowGroupPanel  = false;
            _gridView.OptionsView.ShowIndicator   = false;
            // With auto width off, the fixed column widths set below are kept, and a wide layout
            // scrolls sideways instead of being squeezed.
            _gridView.OptionsView.ColumnAutoWidth = false;
            _gridView.OptionsView.ShowAutoFilterRow = true;
            _gridView.OptionsView.ShowFooter        = true;

            // Every mode other than 0 takes the monthly branch.
            if (viewMode == 0)
            {
                // DETAY
                var colDate = _gridView.Columns.AddVisible("MovementDate", Localization.LanguageManager.T("Report.CashReport.Date"));
                // Shows a two-digit day and month and a four-digit year, separated by dots, with
                // no time part.
                colDate.DisplayFormat.FormatType   = FormatType.DateTime;
                colDate.DisplayFormat.FormatString = "dd.MM.yyyy";
                colDate.Width = 100;

                _gridView.Columns.AddVisible("KasaName",     Localization.LanguageManager.T("Report.CashReport.Kasa")).Width = 130;
                _gridView.Columns.AddVisible("MovementType", Localization.LanguageManager.T("Report.CashReport.MovementType")).Width = 100;
                _gridView.Columns.AddVisible("FirmName",     Localization.LanguageManager.T("Report.CashReport.FirmName")).Width = 200;
                _gridView.Columns.AddVisible("Description",  Localization.LanguageManager.T("Report.CashReport.Description")).Width = 200;
                _gridView.Columns.AddVisible("CurrencyCode", Localization.LanguageManager.T("Common.Currency")).Width = 60;

                var colCashIn = _gridView.Columns.AddVisible("CashIn", Localization.LanguageManager.T("Report.CashReport.CashIn"));
                colCashIn.DisplayFormat.FormatType   = FormatType.Numeric;
                colCashIn.DisplayFormat.FormatString = "N2";
                // Right-aligning the cell and the header lines up the decimal amounts.
                colCashIn.AppearanceCell.TextOptions.HAlignment   = DevExpress.Utils.HorzAlignment.Far;
                colCashIn.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
                colCashIn.Width = 120;
                // The footer total appears because ShowFooter is on. N2 formats it with two
                // decimals, so in an en-US culture 1234.5 shows as 1,234.50.
                colCashIn.SummaryItem.SummaryType    = DevExpress.Data.SummaryItemType.Sum;
                colCashIn.SummaryItem.DisplayFormat  = "{0:N2}";

                var colCashOut = _gridView.Columns.AddVisible("CashOut", Localization.LanguageManager.T("Report.CashReport.CashOut"));
                colCashOut.DisplayFormat.FormatType   = FormatType.Numeric;
                colCashOut.DisplayFormat.FormatString = "N2";
                colCashOut.AppearanceCell.TextOptions.HAlignment   = DevExpress.Utils.HorzAlignment.Far;
                colCashOut.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
                colCashOut.Width = 120;
                colCashOut.SummaryItem.SummaryType   = DevExpress.Data.SummaryItemType.Sum;
                colCashOut.SummaryItem.DisplayFormat = "{0:N2}";
            }
            else
            {
                // AYLIK
                _gridView.Columns.AddVisible("YearMonth",    Localization.LanguageManager.T("Report.CashReport.YearMonth")).Width = 100;
                // The monthly layout drops the date, movement type, firm and description columns
                // and shows only per-period totals per cash box and currency.
                _gridView.Columns.AddVisible("KasaName",     Localization.LanguageManager.T("Report.CashReport.Kasa")).Width = 150;
                _gridView.Columns.AddVisible("CurrencyCode", Localization.LanguageManager.T("Common.Currency")).Width = 60;

                var colCashIn = _gridView.Columns.AddVisible("CashIn", Localization.LanguageManager.T("Report.CashReport.CashIn"));
                colCashIn.DisplayFormat.FormatType   = FormatType.Numeric;
                colCashIn.DisplayFormat.FormatString = "N2";
                colCashIn.AppearanceCell.TextOptions.HAlignment   = DevExpress.Utils.HorzAlignment.Far;
                colCashIn.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
                colCashIn.Width = 130;
                colCashIn.SummaryItem.SummaryType    = DevExpress.Data.SummaryItemType.Sum;
                colCashIn.SummaryItem.DisplayFormat  = "{0:N2}";

                var colCashOut = _gridView.Columns.AddVisible("CashOut", Localization.LanguageManager.T("Report.CashReport.CashOut"));
                colCashOut.DisplayFormat.FormatType   = FormatType.Numeric;
                colCashOut.DisplayFormat.FormatString = "N2";
                colCashOut.AppearanceCell.TextOptions.HAlignment   = DevExpress.Utils.HorzAlignment.Far;
                colCashOut.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
                colCashOut.Width = 130;
                colCashOut.SummaryItem.SummaryType   = DevExpress.Data.SummaryItemType.Sum;
                colCashOut.SummaryItem.DisplayFormat = "{0:N2}";
            }

            // Removing the handler before adding it keeps exactly one subscription, however many
            // times ConfigureGrid runs (once on load and once per Generate). Otherwise each call
            // would add another copy of the handler.
            _gridView.RowCellStyle -= GridView_RowCellStyle;
            _gridView.RowCellStyle += GridView_RowCellStyle;
        }

        private void GridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            // GetRow returns the object bound to the row handle. Handles that give no CashRow,
            // such as the auto-filter row, keep the default style.
            if (!(_gridView.GetRow(e.RowHandle) is CashRow row)) return;
            // Only amounts above zero are highlighted. For example, a row with CashIn 250 and
            // CashOut 0 turns only the CashIn cell bold green.
            if (e.Column.FieldName == "CashIn" && row.CashIn > 0)
            {
                e.Appearance.ForeColor = System.Drawing.Color.SeaGreen;
                e.Appearance.Font = new System.Drawing.Font("Tahoma", 8.5f, System.Drawing.FontStyle.Bold);
            }
            else if (e.Column.FieldName == "CashOut" && row.CashOut > 0)
            {
                e.Appearance.ForeColor = System.Drawing.Color.Firebrick;
                e.Appearance.Font = new System.Drawing.Font("Tahoma", 8.5f, System.Drawing.FontStyle.Bold);
            }
        }

        /// <summary>
        /// Holds the fields of both layouts, and each property name must match a column FieldName
        /// string, because the grid binds by name. The detail view uses MovementDate through
        /// CashOut, and the monthly view uses YearMonth, KasaName, CurrencyCode, CashIn and
        /// CashOut.
        /// </summary>
        private class CashRow
        {
            public DateTime MovementDate { get; set; }
            public string KasaName { get; set; }
            public string MovementType { get; set; }
            public string FirmName { get; set; }
            public string Description { get; set; }
            public string CurrencyCode { get; set; }
            public decimal CashIn { get; set; }
            public decimal CashOut { get; set; }
            /// <summary>
            /// Filled only for the monthly layout, where it is the first column.
            /// </summary>
            public string YearMonth { get; set; }
        }
    }
}
