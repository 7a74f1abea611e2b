/*
 * Builds a cheque maturity report screen on top of BaseReportForm. The constructor creates a
 * reference date, cheque type choice, minimum balance and currency filters, a generate button and
 * a read-only grid registered with the base form. Columns are built once on Load, and each
 * generate click calls LoadData between ShowLoading and HideLoading. A RowCellStyle handler
 * colours the remaining-days and amount cells by how close or past the due date each cheque is,
 * and a helper folds text to trimmed, lowercase ASCII for comparisons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;

namespace WelroRex.Forms.Reports
{
    public partial class CekVadeRaporForm : BaseReportForm
    {
        private DateEdit       _filterRefDate;
        private ComboBoxEdit   _filterChequeType;
        private SpinEdit       _filterMinBalance;
        private SearchLookUpEdit _filterCurrency;

        private readonly GridControl _gridControl;
        private readonly GridView    _gridView;

        public CekVadeRaporForm()
        {
            Width  = 1200;
            Height = 750;

            SetReportTitle(LanguageManager.T("Report.ChequeMaturity.Title"));

            // The reference date defaults to now.
            _filterRefDate     = AddDateFilter(LanguageManager.T("Report.ReferenceDate"), DateTime.Now);
            // The cheque type choice offers all, incoming and outgoing, with index 0 (all)
            // selected by default.
            _filterChequeType  = AddComboFilter(LanguageManager.T("Report.ChequeMaturity.ChequeType"), new[]
            {
                LanguageManager.T("Report.ChequeMaturity.ChequeTypeAll"),
                LanguageManager.T("Report.ChequeMaturity.ChequeTypeIncoming"),
                LanguageManager.T("Report.ChequeMaturity.ChequeTypeOutgoing")
            }, 0);
            // Minimum balance starts at 0 and accepts any value from 0 up to decimal.MaxValue.
            _filterMinBalance  = AddSpinFilter(LanguageManager.T("Report.MinBalance"), 0, 0, decimal.MaxValue);
            _filterCurrency    = AddCurrencyFilter(null);

            AddFilterSeparator();
            AddExecuteButton(LanguageManager.T("Report.Generate"), (s, e) => ExecuteReport());

            _gridControl = new GridControl { Dock = DockStyle.Fill };
            _gridView    = new GridView(_gridControl) { Name = "gridViewChequeMaturity" };
            _gridControl.MainView = _gridView;
            _gridControl.ViewCollection.Add(_gridView);
            ReportContentPanel.Controls.Add(_gridControl);

            SetReportGrid(_gridControl, _gridView);

            Load += OnFormLoad;
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            ConfigureGrid();
        }

        private void ExecuteReport()
        {
            ShowLoading();
            try
            {
                // HideLoading in finally clears the loading indicator even when LoadData throws.
                LoadData();
            }
            finally
            {
                HideLoading();
            }
        }

        private void ConfigureGrid()
        {
            // Clearing first rebuilds the column set from scratch; the grid is read-only, with an
            // auto-filter row and a footer for the amount sum.
            _gridView.Columns.Clear();
            _gridView.OptionsBehavior.Editable    = false;
            _gridView.OptionsBehavior.ReadOnly    = true;
            _gridView.OptionsView.ShowGroupPanel     = false;
            _gridView.OptionsView.ShowIndicator      = false;
            _gridView.OptionsView.ColumnAutoWidth    = false;
            _gridView.OptionsView.ShowAutoFilterRow  = true;
            _gridView.OptionsView.ShowFooter         = true;

            var colDate = _gridView.Columns.AddVisible("DueDate", LanguageManager.T("Common.DueDate"));
            colDate.DisplayFormat.FormatType   = FormatType.DateTime;
            colDate.DisplayFormat.FormatString = "dd.MM.yyyy";
            colDate.Width = 100;

            _gridView.Columns.AddVisible("ChequeNo",  LanguageManager.T("Common.ChequeNumber")).Width = 130;
            _gridView.Columns.AddVisible("FirmName",  LanguageManager.T("Common.FirmName")).Width = 250;

            var colAmount = _gridView.Columns.AddVisible("Amount", LanguageManager.T("Common.Amount"));
            colAmount.DisplayFormat.FormatType   = FormatType.Numeric;
            colAmount.DisplayFormat.FormatString = "N2";
            colAmount.AppearanceCell.TextOptions.HAlignment   = HorzAlignment.Far;
            colAmount.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            colAmount.Width = 130;
            colAmount.SummaryItem.SummaryType    = SummaryItemType.Sum;
            colAmount.SummaryItem.DisplayFormat  = "{0:N2}";

            _gridView.Columns.AddVisible("CurrencyCode", LanguageManager.T("Common.Currency")).Width = 60;
            _gridView.Columns.AddVisible("TypeName",     LanguageManager.T("Common.Type")).Width = 130;
            _gridView.Columns.AddVisible("StatusName",   LanguageManager.T("Common.Status")).Width = 130;

            // Remaining days are shown as whole numbers, right-aligned like the amount column.
            var colRemaining = _gridView.Columns.AddVisible("RemainingDays", LanguageManager.T("Common.RemainingDays"));
            colRemaining.DisplayFormat.FormatType   = FormatType.Numeric;
            colRemaining.DisplayFormat.FormatString = "N0";
            colRemaining.AppearanceCell.TextOptions.HAlignment   = HorzAlignment.Far;
            colRemaining.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            colRemaining.Width = 100;

            _gridView.RowCellStyle += GridView_RowCellStyle;
        }

        private void GridView_RowCellStyle(object sender, DevExpress.XtraGrid.Views.Grid.RowCellStyleEventArgs e)
        {
            // Only rows bound to ChequeRow objects are styled; anything else keeps the default
            // appearance.
            var row = _gridView.GetRow(e.RowHandle) as ChequeRow;
            if (row == null) return;

            // The null-conditional check skips cells with no column.
            if (e.Column?.FieldName == "RemainingDays")
            {
                // Negative days mean overdue and turn bold red; 0 to 7 days turn bold orange; for
                // example -3 is red, 5 is orange and 8 stays default.
                if (row.RemainingDays < 0)
                {
                    e.Appearance.ForeColor = Color.Firebrick;
                    e.Appearance.Font      = new Font("Tahoma", 8.5F, FontStyle.Bold);
                }
                else if (row.RemainingDays <= 7)
                {
                    e.Appearance.ForeColor = Color.DarkOrange;
                    e.Appearance.Font      = new Font("Tahoma", 8.5F, FontStyle.Bold);
                }
            }
            else if (e.Column?.FieldName == "Amount" && row.RemainingDays < 0)
            {
                // The amount of an overdue cheque is shown in red without bold.
                e.Appearance.ForeColor = Color.Firebrick;
            }
        }

        /// <summary>
        /// Returns an empty string for null, empty or whitespace input.
        /// </summary>
        private static string NormalizeText(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return string.Empty;
            // Trims, lowercases with the invariant culture, then maps the Turkish letters to
            // ASCII; for example "  Şişli " becomes "şişli" after trimming and lowering, then
            // "sisli".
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

        /// <summary>
        /// Property names match the grid column FieldNames, and the cell styling reads
        /// RemainingDays and Amount from this type.
        /// </summary>
        private class ChequeRow
        {
            public DateTime DueDate      { get; set; }
            public string   ChequeNo     { get; set; }
            public string   FirmName     { get; set; }
            public decimal  Amount       { get; set; }
            public string   CurrencyCode { get; set; }
            public string   TypeName     { get; set; }
            public string   StatusName   { get; set; }
            public int      RemainingDays { get; set; }
        }
    }
}
