/*
 * A Windows Forms report that builds a statement for one firm over a date range and shows it in a
 * read-only grid. The filter panel holds a code prefix, a firm status and a firm lookup, followed
 * by start and end dates and a currency picker. Changing the code or status clears the chosen firm
 * and rebuilds the lookup from the database. On load the form fills the lookup, sets up the grid
 * columns and, if it was opened for a specific firm, selects that firm and runs the report at
 * once. Static helpers turn invoice and cheque records into signed amounts and format balances,
 * where a positive value raises what the firm owes.
 */
using System;
using System.Data.Entity;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Data;
using WelroRex.Core.Entities;
using WelroRex.Forms.Base;
using WelroRex.Localization;

namespace WelroRex.Forms.Reports
{
    /// <summary>
    /// Filtrelenebilir cari ekstre raporu.
    /// Seçilen firma + tarih aralığına göre devir bakiyesini hesaplar,
    /// sonra hareketleri kronolojik listeler ve yürüyen bakiye gösterir.
    /// Yalnızca seçili para birimindeki hareketler alınır;
    /// böylece ekstre tek para biriminde kapanır ve döviz dönüşümü yapılmaz.
    /// </summary>
    public partial class CariEkstreRaporForm : WelroRex.Forms.Base.BaseReportForm
    {
        #region Controls

        private TextEdit _filterCode;
        private ComboBoxEdit _filterFirmStatus;
        private SearchLookUpEdit _filterFirm;
        private DevExpress.XtraEditors.DateEdit _filterStartDate;
        private DevExpress.XtraEditors.DateEdit _filterEndDate;
        private SearchLookUpEdit _filterCurrency;

        private readonly GridControl _gridControl;
        private readonly GridView _gridView;

        #endregion

        /// <summary>
        /// Set only by the two-argument constructor. It is applied in OnFormLoad, after the lookup
        /// has a data source that can resolve the ID.
        /// </summary>
        private int? _preselectedFirmId;

        #region Internal Types

        /// <summary>
        /// Direction is carried by the sign of SignedAmount, where positive raises the balance.
        /// EkstreRow instead splits an amount into separate Debit and Credit columns.
        /// </summary>
        private class MovementEntry
        {
            public int SortOrder { get; set; }
            public DateTime MovementDate { get; set; }
            public string MovementType { get; set; }
            public string DocumentNo { get; set; }
            public string Description { get; set; }
            public decimal SignedAmount { get; set; }
            public string CurrencyCode { get; set; }
        }

        /// <summary>
        /// Grid row type. Its property names must match the field names passed to AddVisible in
        /// ConfigureGrid. GridView_RowCellStyle reads RunningBalance, while the grid shows the
        /// BalanceDisplay text.
        /// </summary>
        private class EkstreRow
        {
            public DateTime MovementDate { get; set; }
            public string MovementType { get; set; }
            public string DocumentNo { get; set; }
            public string Description { get; set; }
            /// <summary>Borç (artar, +)</summary>
            public decimal Debit { get; set; }
            /// <summary>Alacak (azalır, -)</summary>
            public decimal Credit { get; set; }
            public decimal RunningBalance { get; set; }
            public string BalanceDisplay { get; set; }
            public string CurrencyCode { get; set; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Chaining to the parameterless constructor builds every filter and the grid first. The
        /// title set there is then overwritten with the firm name appended.
        /// </summary>
        public CariEkstreRaporForm(int firmId, string firmName) : this()
        {
            _preselectedFirmId = firmId;
            SetReportTitle(LanguageManager.T("Report.CariEkstre.Title") + " - " + firmName);
        }

        public CariEkstreRaporForm()
        {
            Width = 1200;
            Height = 750;

            SetReportTitle(LanguageManager.T("Report.CariEkstre.Title"));

            AddFilterHeader(LanguageManager.T("Report.CariEkstre.Title"));
            _filterCode = AddTextFilter(LanguageManager.T("Report.CariEkstre.CodeFilter"), "34...");
            // Any text change rebuilds the firm list and drops the current selection.
            _filterCode.EditValueChanged += (s, e) => ReloadFirmList();
            // Default index 1 means the first list holds only active firms. LoadFirmList falls
            // back to the same index when the combo is still null.
            _filterFirmStatus = AddComboFilter(
                LanguageManager.T("Report.CariEkstre.FirmStatus"),
                new[]
                {
                    LanguageManager.T("Report.CariEkstre.StatusAll"),
                    LanguageManager.T("Report.CariEkstre.StatusActive"),
                    LanguageManager.T("Report.CariEkstre.StatusPassive")
                },
                1);
            _filterFirmStatus.SelectedIndexChanged += (s, e) => ReloadFirmList();
            // The data source is null here and is filled by LoadFirmList when the form loads.
            _filterFirm = AddSearchLookupFilter(LanguageManager.T("Report.CariEkstre.Firm"), null, "Definition", "ID");
            // The range defaults to January 1 of the current year through today.
            _filterStartDate = AddDateFilter(LanguageManager.T("Report.StartDate"), new DateTime(DateTime.Now.Year, 1, 1));
            _filterEndDate = AddDateFilter(LanguageManager.T("Report.EndDate"), DateTime.Now);
            _filterCurrency = AddCurrencyFilter(null);
            AddFilterSeparator();
            AddExecuteButton(LanguageManager.T("Report.Generate"), (s, e) => ExecuteReport());

            // Grid
            _gridControl = new GridControl { Dock = DockStyle.Fill };
            _gridView = new GridView(_gridControl) { Name = "gridViewEkstre" };
            _gridControl.MainView = _gridView;
            _gridControl.ViewCollection.Add(_gridView);
            ReportContentPanel.Controls.Add(_gridControl);

            SetReportGrid(_gridControl, _gridView);

            Load += OnFormLoad;
        }

        #endregion

        #region Data

        /// <summary>
        /// LoadFirmList must run before EditValue is set, so the preselected ID exists in the
        /// lookup's data source when the report reads it.
        /// </summary>
        private void OnFormLoad(object sender, EventArgs e)
        {
            LoadFirmList();
            ConfigureGrid();

            if (_preselectedFirmId.HasValue)
            {
                // Firma preselected — hemen rapor çalıştır
                _filterFirm.EditValue = _preselectedFirmId.Value;
                ExecuteReport();
            }
        }

        /// <summary>
        /// Kod filtresi değiştiğinde dropdown listesini filtreli yeniden yükle.
        /// Eski seçimi temizler.
        /// </summary>
        private void ReloadFirmList()
        {
            // Clearing first stops an ID that the new filtered list may not contain from staying
            // selected.
            _filterFirm.EditValue = null;
            LoadFirmList();
        }

        /// <summary>
        /// Kod prefix ve durum filtresiyle firma listesini yükler.
        /// Hiç veri yüklü değilse dropdown boş kalır (kullanıcı düzeltip yeniden denesin).
        /// </summary>
        private void LoadFirmList()
        {
            try
            {
                // A new context is used for each load. ToList materializes the rows before
                // disposal, so the lookup holds in-memory objects rather than a live query.
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var companyId = MainForm.ActiveCompanyId;
                    var query = db.firms.Where(f => f.CompanyId == companyId);

                    // Durum filtresi (0=Tümü, 1=Aktif, 2=Pasif)
                    var statusFilter = _filterFirmStatus?.SelectedIndex ?? 1;
                    if (statusFilter == 1)
                        query = query.Where(f => f.Status == true);
                    else if (statusFilter == 2)
                        query = query.Where(f => f.Status == false);

                    // Kod prefix filtresi (boşsa tümü)
                    var codePrefix = _filterCode?.Text?.Trim();
                    // The Code null check drops firms without a code whenever a prefix is given.
                    // For example, "34" matches "3401" but not "1234".
                    if (!string.IsNullOrEmpty(codePrefix))
                        query = query.Where(f => f.Code != null && f.Code.StartsWith(codePrefix));

                    // Only ID, Code and Definition are fetched, sorted by Definition, which is
                    // also the text shown in the lookup.
                    var firms = query
                        .OrderBy(f => f.Definition)
                        .Select(f => new { f.ID, f.Code, f.Definition })
                        .ToList();

                    // DataSource is assigned only after the query succeeds, so on an exception the
                    // lookup keeps its previous list.
                    _filterFirm.Properties.DataSource = firms;
                    _filterFirm.Properties.DisplayMember = "Definition";
                    _filterFirm.Properties.ValueMember = "ID";

                    var view = _filterFirm.Properties.View;
                    // Columns are cleared before adding, so repeated reloads do not stack
                    // duplicate Code and Definition columns.
                    view.Columns.Clear();
                    view.Columns.AddVisible("Code", LanguageManager.T("Entity.Firm.Code")).Width = 80;
                    view.Columns.AddVisible("Definition", LanguageManager.T("Entity.Firm.Definition")).Width = 200;
                }
            }
            catch (Exception ex)
            {
                ShowError(LanguageManager.T("BaseProcess.OperationError") + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// Seçili firma ve tarih aralığı için ekstreyi yükler.
        /// </summary>
        private void ExecuteReport()
        {
            // A null value appears after ReloadFirmList clears the selection. The editor may also
            // report DBNull.
            if (_filterFirm.EditValue == null || _filterFirm.EditValue == DBNull.Value)
            {
                ShowWarning(LanguageManager.T("Report.NoFirmSelected"));
                return;
            }

            var firmId = Convert.ToInt32(_filterFirm.EditValue);
            var startDate = _filterStartDate.DateTime.Date;
            // The end moves to 23:59:59 of the chosen day so movements stamped later that day are
            // included. For example, an end date of 15.03 becomes 15.03 23:59:59.
            var endDate = _filterEndDate.DateTime.Date.AddDays(1).AddSeconds(-1);

            // HideLoading sits in finally so an exception from LoadData does not leave the
            // indicator on screen. The exception still propagates, and the no-data message is
            // skipped.
            ShowLoading();
            int loadedCount;
            try
            {
                loadedCount = LoadData(firmId, startDate, endDate);
            }
            finally
            {
                HideLoading();
            }

            // The count returned by LoadData is the only thing that decides whether the no-data
            // notice is shown.
            if (loadedCount == 0)
            {
                ShowInfo(LanguageManager.T("Report.NoData"));
            }
        }

        #endregion

        #region Grid Configuration

        private void ConfigureGrid()
        {
            _gridView.Columns.Clear();

            // The grid is display-only. The auto filter row lets users narrow rows, and the footer
            // carries the Debit and Credit sums.
            _gridView.OptionsBehavior.Editable = false;
            _gridView.OptionsBehavior.ReadOnly = true;
            _gridView.OptionsView.ShowGroupPanel = false;
            _gridView.OptionsView.ShowIndicator = false;
            _gridView.OptionsView.ColumnAutoWidth = false;
            _gridView.OptionsView.ShowAutoFilterRow = true;
            _gridView.OptionsView.ShowFooter = true;

            var colDate = _gridView.Columns.AddVisible("MovementDate", LanguageManager.T("Common.Date"));
            colDate.DisplayFormat.FormatType = FormatType.DateTime;
            colDate.DisplayFormat.FormatString = "dd.MM.yyyy";
            colDate.Width = 95;

            _gridView.Columns.AddVisible("MovementType", LanguageManager.T("Form.CariHareketRapor.MovementType")).Width = 170;
            _gridView.Columns.AddVisible("DocumentNo", LanguageManager.T("Form.CariHareketRapor.DocumentNo")).Width = 140;
            _gridView.Columns.AddVisible("CurrencyCode", LanguageManager.T("Common.Currency")).Width = 60;
            _gridView.Columns.AddVisible("Description", LanguageManager.T("Common.Description")).Width = 250;

            // Borç kolonu
            var colDebit = _gridView.Columns.AddVisible("Debit", LanguageManager.T("Form.CariHareketRapor.Debit"));
            colDebit.DisplayFormat.FormatType = FormatType.Numeric;
            colDebit.DisplayFormat.FormatString = "N2";
            colDebit.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            colDebit.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            colDebit.Width = 120;
            // The footer adds up the Debit values of the rows in the view, formatted with two
            // decimals.
            colDebit.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            colDebit.SummaryItem.DisplayFormat = "{0:N2}";

            // Alacak kolonu
            var colCredit = _gridView.Columns.AddVisible("Credit", LanguageManager.T("Form.CariHareketRapor.Credit"));
            colCredit.DisplayFormat.FormatType = FormatType.Numeric;
            colCredit.DisplayFormat.FormatString = "N2";
            colCredit.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            colCredit.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            colCredit.Width = 120;
            colCredit.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            colCredit.SummaryItem.DisplayFormat = "{0:N2}";

            // Bakiye kolonu (transient - BalanceDisplay field is computed per-row)
            var colBalance = _gridView.Columns.AddVisible("BalanceDisplay", LanguageManager.T("Common.Balance"));
            colBalance.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            colBalance.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            colBalance.Width = 150;

            // Running balance coloring
            _gridView.RowCellStyle += GridView_RowCellStyle;
        }

        /// <summary>
        /// Only balance cells are restyled. A positive balance (debt) turns bold firebrick, a
        /// negative one (credit) bold sea green, and zero keeps the default look.
        /// </summary>
        private void GridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            if (e.Column?.FieldName != "BalanceDisplay")
                return;

            // Handles that do not carry an EkstreRow, such as the auto filter row, yield null and
            // keep the default style.
            var row = _gridView.GetRow(e.RowHandle) as EkstreRow;
            if (row == null)
                return;

            if (row.RunningBalance > 0)
            {
                e.Appearance.ForeColor = Color.Firebrick;
                e.Appearance.Font = new Font("Tahoma", 8.5f, FontStyle.Bold);
            }
            else if (row.RunningBalance < 0)
            {
                e.Appearance.ForeColor = Color.SeaGreen;
                e.Appearance.Font = new Font("Tahoma", 8.5f, FontStyle.Bold);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Fatura tipinden cari bakiyesine etki eden işaretli tutarı döndürür.
        /// Satış ve alış iade faturaları bakiyeyi ARTIRIR (+).
        /// Alış ve satış iade faturaları bakiyeyi AZALTIR (-).
        /// </summary>
        private static decimal GetSignedInvoiceAmount(InvoiceType type, decimal grandTotal)
        {
            // For example, a sale invoice with a grand total of 1000 returns +1000 and raises the
            // balance, while a purchase of 1000 returns -1000. Any other invoice type contributes
            // nothing.
            switch (type)
            {
                case InvoiceType.Satis:
                case InvoiceType.AlisIade:
                    return grandTotal;
                case InvoiceType.Alis:
                case InvoiceType.SatisIade:
                    return -grandTotal;
                default:
                    return 0m;
            }
        }

        /// <summary>
        /// Returns the cheque's effect on the balance. Incoming types reduce it, while given or
        /// outgoing types raise it.
        /// </summary>
        private static decimal GetSignedChequeAmount(string typeName, string statusName, decimal amount)
        {
            if (amount == 0)
                return 0;

            // If the normalized status contains return, bounced, cancelled, protested or lost, the
            // cheque returns 0 and does not move the balance.
            var normalizedStatus = NormalizeText(statusName);
            if (new[] { "iade", "karsiliksiz", "iptal", "protesto", "zayi" }.Any(x => normalizedStatus.Contains(x)))
                return 0;

            var normalizedType = NormalizeText(typeName);

            // "gelen" is checked first. For example, "Gelen Çek" normalizes to "gelen cek" and
            // returns -amount.
            if (normalizedType.Contains("gelen")) return -amount;
            if (normalizedType.Contains("verilen") || normalizedType.Contains("giden")) return amount;

            // A type matching none of the words yields 0, so unrecognized cheque types leave the
            // balance unchanged.
            return 0;
        }

        /// <summary>
        /// Bakiye değerini Borç/Alacak etiketiyle gösterir.
        /// Pozitif = Borç, Negatif = Alacak.
        /// </summary>
        private static string FormatBalance(decimal balance)
        {
            // Zero gets a fixed string with no label. Other values show the absolute amount in
            // current-culture N2 plus a label, so -1234.5 shows as "1,234.50" under an English
            // culture, followed by the Common.Credit text.
            if (balance == 0) return "0,00";
            var absVal = Math.Abs(balance).ToString("N2");
            var label = balance > 0 ? LanguageManager.T("Common.Debt") : LanguageManager.T("Common.Credit");
            return absVal + " (" + label + ")";
        }

        /// <summary>
        /// Null or whitespace becomes an empty string, so the Contains checks in
        /// GetSignedChequeAmount never see null. Turkish letters are folded to ASCII, so
        /// "Karşılıksız" becomes "karsiliksiz" and matches the status list.
        /// </summary>
        private static string NormalizeText(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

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

        #endregion
    }
}
