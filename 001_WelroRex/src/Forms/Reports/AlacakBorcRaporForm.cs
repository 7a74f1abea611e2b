/*
 * Defines a receivable/payable balance report form. The constructor builds three filters and a
 * Generate button through the base report form's helpers, creates the grid and registers it with
 * the base form. Columns are built when the form loads. Generate wraps LoadData in the base
 * loading indicator. Rows of RPRow bind to columns by property name, and the NetBalance cells are
 * coloured by sign. Static helpers turn cheque type and status text into a signed amount after
 * folding Turkish letters to ASCII.
 */
using System;
using System.Drawing;
using System.Data.Entity;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;

namespace WelroRex.Forms.Reports
{
    public partial class AlacakBorcRaporForm : BaseReportForm
    {
        /// <summary>
        /// Direction choice, with items in the order all, receivable, payable; index 0 (all) is
        /// preselected.
        /// </summary>
        private ComboBoxEdit _filterDirection;
        /// <summary>
        /// Minimum balance filter, starting at 0 and limited to the range 0 through
        /// decimal.MaxValue, so negative thresholds cannot be entered.
        /// </summary>
        private SpinEdit _filterMinBalance;
        private SearchLookUpEdit _filterCurrency;
        private readonly GridControl _gridControl;
        private readonly GridView _gridView;

        public AlacakBorcRaporForm()
        {
            this.Width = 1100;
            this.Height = 700;
            SetReportTitle(LanguageManager.T("Report.ReceivablePayable.Title"));

            _filterDirection = AddComboFilter(LanguageManager.T("Report.ReceivablePayable.BalanceDirection"), new[]
            {
                LanguageManager.T("Report.ReceivablePayable.DirectionAll"),
                LanguageManager.T("Report.ReceivablePayable.DirectionReceivable"),
                LanguageManager.T("Report.ReceivablePayable.DirectionPayable")
            }, 0);
            _filterMinBalance = AddSpinFilter(
                LanguageManager.T("Report.MinBalance"), 0m, 0m, decimal.MaxValue);
            _filterCurrency = AddCurrencyFilter(null);

            AddFilterSeparator();
            AddExecuteButton(LanguageManager.T("Report.Generate"), (s2, e2) => ExecuteReport());

            // The grid is created here but its columns are added only in ConfigureGrid on Load.
            _gridControl = new GridControl { Dock = DockStyle.Fill };
            _gridView = new GridView(_gridControl) { Name = "gridViewReceivablePayable" };
            _gridControl.MainView = _gridView;
            _gridControl.ViewCollection.Add(_gridView);

            ReportContentPanel.Controls.Add(_gridControl);
            // Hands the grid and view to the base form.
            SetReportGrid(_gridControl, _gridView);

            this.Load += OnFormLoad;
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            ConfigureGrid();
        }

        private void ExecuteReport()
        {
            // HideLoading runs in finally, so the loading indicator is cleared even when LoadData
            // throws.
            ShowLoading(null);
            try
            {
                LoadData();
            }
            finally { HideLoading(); }
        }

        private void ConfigureGrid()
        {
            // Clearing first means any columns already on the view are replaced rather than
            // duplicated.
            _gridView.Columns.Clear();
            _gridView.OptionsBehavior.Editable = false;
            _gridView.OptionsBehavior.ReadOnly = true;
            _gridView.OptionsView.ShowGroupPanel = false;
            _gridView.OptionsView.ShowIndicator = false;
            _gridView.OptionsView.ColumnAutoWidth = false;
            _gridView.OptionsView.ShowAutoFilterRow = true;
            _gridView.OptionsView.ShowFooter = true;

            // Column field names must match RPRow property names exactly, because the view reads
            // row values by these strings.
            var colCode = _gridView.Columns.AddVisible("FirmCode", LanguageManager.T("Report.AgingBalance.FirmCode"));
            colCode.Width = 100;

            var colName = _gridView.Columns.AddVisible("FirmName", LanguageManager.T("Report.AgingBalance.FirmName"));
            colName.Width = 250;

            var colReceivable = _gridView.Columns.AddVisible("Receivable", LanguageManager.T("Report.ReceivablePayable.DirectionReceivable"));
            colReceivable.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colReceivable.DisplayFormat.FormatString = "N2";
            colReceivable.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colReceivable.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colReceivable.Width = 130;
            // Footer sums use the same N2 format as the cells, so totals line up with the row
            // values.
            colReceivable.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            colReceivable.SummaryItem.DisplayFormat = "{0:N2}";

            var colPayable = _gridView.Columns.AddVisible("Payable", LanguageManager.T("Report.ReceivablePayable.DirectionPayable"));
            colPayable.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colPayable.DisplayFormat.FormatString = "N2";
            colPayable.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colPayable.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colPayable.Width = 130;
            colPayable.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            colPayable.SummaryItem.DisplayFormat = "{0:N2}";

            var colNetBalance = _gridView.Columns.AddVisible("NetBalance", LanguageManager.T("Common.Balance"));
            colNetBalance.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colNetBalance.DisplayFormat.FormatString = "N2";
            colNetBalance.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colNetBalance.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colNetBalance.Width = 130;
            colNetBalance.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            colNetBalance.SummaryItem.DisplayFormat = "{0:N2}";

            var colType = _gridView.Columns.AddVisible("BalanceType", LanguageManager.T("Common.Type"));
            colType.Width = 100;

            _gridView.RowCellStyle += GridView_RowCellStyle;
        }

        /// <summary>
        /// Styles only NetBalance cells: positive balances are bold firebrick, negative ones bold
        /// sea green, and zero keeps the default look.
        /// </summary>
        private void GridView_RowCellStyle(object sender,
            DevExpress.XtraGrid.Views.Grid.RowCellStyleEventArgs e)
        {
            if (e.Column == null || e.Column.FieldName != "NetBalance") return;

            // Rows that are not RPRow instances yield null here and are left unstyled.
            var row = _gridView.GetRow(e.RowHandle) as RPRow;
            if (row == null) return;

            if (row.NetBalance > 0)
            {
                e.Appearance.ForeColor = Color.Firebrick;
                e.Appearance.Font = new Font("Tahoma", 8.5f, FontStyle.Bold);
            }
            else if (row.NetBalance < 0)
            {
                e.Appearance.ForeColor = Color.SeaGreen;
                e.Appearance.Font = new Font("Tahoma", 8.5f, FontStyle.Bold);
            }
        }

        /// <summary>
        /// One grid row per firm. NetBalance and BalanceType are stored as given; nothing in this
        /// class derives them from Receivable and Payable.
        /// </summary>
        private class RPRow
        {
            public string FirmCode { get; set; }
            public string FirmName { get; set; }
            public decimal Receivable { get; set; }
            public decimal Payable { get; set; }
            public decimal NetBalance { get; set; }
            public string BalanceType { get; set; }
        }

        /// <summary>
        /// Returns 0 for a zero amount or for any status containing a listed word. Otherwise a type
        /// containing "gelen" gives a negative amount, "verilen" or "giden" gives a positive one,
        /// and anything else gives 0. Example: type "Gelen Çek", status "Portföyde", amount 500
        /// normalise to "gelen cek" and "portfoyde", so the result is -500.
        /// </summary>
        private static decimal GetSignedChequeAmount(string typeName, string statusName, decimal amount)
        {
            if (amount == 0m)
            {
                return 0m;
            }

            // Matching is by substring after normalising, so "Karşılıksız" becomes "karsiliksiz"
            // and is caught regardless of case or Turkish letters.
            var normalizedStatus = NormalizeText(statusName);
            var blockedStatuses = new[] { "iade", "karsiliksiz", "iptal", "protesto", "zayi" };
            if (blockedStatuses.Any(x => normalizedStatus.Contains(x)))
            {
                return 0m;
            }

            var normalizedType = NormalizeText(typeName);
            // "gelen" is tested before the outgoing words, so a type containing both words counts
            // as negative.
            if (normalizedType.Contains("gelen"))
            {
                return -amount;
            }
            if (normalizedType.Contains("verilen") || normalizedType.Contains("giden"))
            {
                return amount;
            }

            return 0m;
        }

        /// <summary>
        /// Null, empty or whitespace input becomes an empty string, so callers can use Contains
        /// without null checks.
        /// </summary>
        private static string NormalizeText(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            // The text is lowercased before the letter replacements, so uppercase Turkish letters
            // such as Ş are lowercased first and then mapped by the lowercase rules.
            return value.Trim()
                .ToLowerInvariant()
                .Replace("ı", "i")
                .Replace("İ", "i")
                .Replace("ğ", "g")
                .Replace("ü", "u")
                .Replace("ş", "s")
                .Replace("ö", "o")
                .Replace("ç", "c");
        }
    }
}
