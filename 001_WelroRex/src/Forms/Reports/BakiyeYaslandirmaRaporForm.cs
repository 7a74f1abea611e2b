/*
 * Builds a per-firm balance aging report from filters for reference date, firm type, minimum
 * balance and currency; the execute button runs LoadData under a loading indicator. LoadData reads
 * firms, invoices with detail lines and header expenses and discounts, cash box and bank movements
 * and account slips, all dated on or before the reference date. Signed invoice totals are spread
 * into 0-30, 31-60, 61-90 and 90+ day buckets by age, while movements and slips change only the
 * total balance. Rows passing the minimum balance test are sorted by absolute balance and bound to
 * a grid configured once on Load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Extensions;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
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
    /// <summary>
    /// Bakiye Yaşlandırma Raporu
    /// Cari Hesaplar (Firms) bakiyelerinin özet tablosunda 0-30, 31-60, 61-90 ve 90+ gün vadelere yaşlandırılmasını hesaplar.
    /// Pozitif bakiyeler borçlu, negatif bakiyeler alacaklı kabul edilir.
    /// </summary>
    public class BakiyeYaslandirmaRaporForm : BaseReportForm
    {
        // ============================================================
        // Form controls
        // ============================================================
        private DateEdit _filterRefDate;
        /// <summary>
        /// Selected index drives the firm filter in LoadData: 0 keeps every active firm, 1 keeps
        /// firms with a sales invoice and 2 keeps firms with a purchase invoice, both up to the
        /// reference date.
        /// </summary>
        private ComboBoxEdit _filterFirmType;
        /// <summary>
        /// Compared against the absolute total balance, so the same threshold applies to debit
        /// (positive) and credit (negative) balances.
        /// </summary>
        private SpinEdit _filterMinBalance;
        /// <summary>
        /// Supplies both a currency id, used for invoices and cheques, and a currency code, used
        /// for cash, bank and account slip data.
        /// </summary>
        private SearchLookUpEdit _filterCurrency;

        /// <summary>
        /// Created once in the constructor and reused; each report run replaces only its
        /// DataSource.
        /// </summary>
        private readonly GridControl _gridControl;
        private readonly GridView _gridView;

        // ============================================================
        // Constructor
        // ============================================================
        public BakiyeYaslandirmaRaporForm()
        {
            Width = 1200;
            Height = 750;

            SetReportTitle(LanguageManager.T("Report.AgingBalance.Title"));

            // Filter controls
            AddFilterHeader(LanguageManager.T("Report.AgingBalance.Title"));
            // Defaults to today; LoadData strips the time with .Date, so the whole chosen day
            // counts as the reference day.
            _filterRefDate = AddDateFilter(LanguageManager.T("Report.ReferenceDate"), DateTime.Now);
            _filterFirmType = AddComboFilter(
                LanguageManager.T("Report.FirmType"),
                new[] { LanguageManager.T("Report.FirmTypeAll"), LanguageManager.T("Report.FirmTypeCustomer"), LanguageManager.T("Report.FirmTypeSupplier") },
                0);
            _filterMinBalance = AddSpinFilter(LanguageManager.T("Report.MinBalance"), 0, 0, decimal.MaxValue);
            _filterCurrency = AddCurrencyFilter();

            AddFilterSeparator();
            // The handler ignores its arguments and simply runs the report with the current filter
            // values.
            AddExecuteButton(LanguageManager.T("Report.Generate"), (s, e) => ExecuteReport());

            // Grid
            _gridControl = new GridControl { Dock = DockStyle.Fill };
            // The view is attached to the control both as MainView and in ViewCollection, and is
            // also handed to the base class through SetReportGrid.
            var gridView = new GridView(_gridControl) { Name = "gridViewAging" };
            _gridView = gridView;

            _gridControl.MainView = _gridView;
            _gridControl.ViewCollection.Add(_gridView);

            // Docking Fill inside ReportContentPanel lets the grid take all space left beside the
            // filter area.
            ReportContentPanel.Controls.Add(_gridControl);
            SetReportGrid(_gridControl, _gridView);

            // Column setup waits for the Load event, so the grid has no columns until the form is
            // shown; LoadData only sets DataSource and depends on the field names created there.
            Load += OnFormLoad;
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            ConfigureGrid();
        }

        // ============================================================
        // Execute Report
        // ============================================================
        private void ExecuteReport()
        {
            // The finally block hides the indicator even when LoadData throws; the exception
            // itself still propagates to the caller.
            ShowLoading();
            try
            {
                LoadData();
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Yaşlandırma hesaplama: refDate itibarıyla fatura/kasa/banka/fiş hareketlerini kümülatif yaşa göre yığarak firma bazlı satır üretir.
        /// </summary>
        private void LoadData()
        {
            // Only the date part is kept, so every ≤ refDate test below compares against midnight
            // of the chosen day.
            var refDate = _filterRefDate.DateTime.Date;
            var typeIdx = _filterFirmType.SelectedIndex;
            var minBalance = _filterMinBalance.Value;

            var rows = new List<AgingRow>();

            // The context is disposed at the end of this block; every query inside is materialized
            // with ToList or ToDictionary before then.
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                var companyId = MainForm.ActiveCompanyId;

                // Firms
                var firmsRaw = db.firms
                    .Where(f => f.Status == true && f.CompanyId == companyId)
                    .Select(f => new { f.ID, f.Code, f.Definition })
                    .ToList();

                // InvoiceGeneralExpense / Discount maps InvoiceId -> total
                var invoiceExpenseMap = db.invoiceGeneralExpenses
                    .GroupBy(x => x.InvoiceId)
                    .Select(g => new { InvoiceId = g.Key, Total = g.Sum(x => (decimal?)x.ExpenseAmount) ?? 0m })
                    .ToDictionary(x => x.InvoiceId, x => x.Total);

                // Grouping by InvoiceId gives one entry per invoice, so ToDictionary cannot meet
                // duplicate keys; the nullable Sum with ?? 0m turns a null sum into zero.
                var invoiceDiscountMap = db.invoiceGeneralDiscounts
                    .GroupBy(x => x.InvoiceId)
                    .Select(g => new { InvoiceId = g.Key, Total = g.Sum(x => (decimal?)x.DiscountAmount) ?? 0m })
                    .ToDictionary(x => x.InvoiceId, x => x.Total);

                // Invoices
                var selectedCurrencyId = GetSelectedCurrencyId(_filterCurrency);
                // Invoices without a firm are excluded here, which later lets FirmId.Value be read
                // without a null check.
                var invoicesQuery = db.invoices
                    .Where(inv => inv.FirmId != null && inv.InvoiceDate <= refDate);
                if (selectedCurrencyId.HasValue)
                    invoicesQuery = invoicesQuery.Where(inv => inv.Currency == selectedCurrencyId.Value);

                var invoicesList = invoicesQuery
                    .Select(inv => new
                    {
                        inv.ID,
                        inv.FirmId,
                        inv.InvoiceDate,
                        inv.InvoiceType
                    })
                    .ToList();

                // Debit set
                var debitInvoiceIds = new HashSet<int>(
                    invoicesList
                        .Where(x => x.InvoiceType == InvoiceType.Satis && x.FirmId.HasValue)
                        .Select(x => x.FirmId.Value));
                // Like the set above, this holds firm ids rather than invoice ids; a firm with
                // both sales and purchase invoices appears in both sets.
                var creditInvoiceIds = new HashSet<int>(
                    invoicesList
                        .Where(x => x.InvoiceType == InvoiceType.Alis && x.FirmId.HasValue)
                        .Select(x => x.FirmId.Value));

                // Invoice details map
                var invoiceIds = invoicesList.Select(x => x.ID).ToList();
                // Ordering by InvoiceId and LineNr matters: the look-ahead below treats type 3 and
                // 4 lines as belonging to the nearest preceding type 1 or 2 line, so line order
                // decides which item a discount or expense applies to.
                var allDetails = db.invoiceDetails
                    .Where(d => invoiceIds.Contains(d.InvoiceId))
                    .OrderBy(d => d.InvoiceId)
                    .ThenBy(d => d.LineNr)
                    .Select(d => new { d.InvoiceId, d.ItemType, d.Quantity, d.UnitPrice, d.VatRate })
                    .ToList();

                // GroupBy in LINQ to Objects keeps source order inside each group, so each list
                // stays sorted by LineNr.
                var detailsByInvoice = allDetails
                    .GroupBy(d => d.InvoiceId)
                    .ToDictionary(g => g.Key, g => g.ToList());

                var invoiceInfoMap = new Dictionary<int, InvoiceInfo>();
                foreach (var inv in invoicesList)
                {
                    decimal subtotal = 0m;
                    decimal vatTotal = 0m;

                    if (detailsByInvoice.TryGetValue(inv.ID, out var details))
                    {
                        // Lines of type 3 or 4 that do not follow a type 1 or 2 line are passed
                        // over, as are lines of any other type.
                        for (int i = 0; i < details.Count; i++)
                        {
                            var d = details[i];
                            if (d.ItemType == 1 || d.ItemType == 2)
                            {
                                // Example: Quantity 10 and UnitPrice 20 give a lineTotal of 200
                                // before any following discount or expense lines.
                                decimal lineTotal = d.Quantity * d.UnitPrice;

                                int lookahead = i + 1;
                                // İndirim/Masraf adımları
                                while (lookahead < details.Count && (details[lookahead].ItemType == 3 || details[lookahead].ItemType == 4))
                                {
                                    var expLine = details[lookahead];
                                    // On these lines Quantity is read as a percentage and
                                    // UnitPrice as a fixed amount, with negatives treated as 0.
                                    // Example: rate 10, fixed 5 on a 200 line gives amt = 200 × 10
                                    // / 100 + 5 = 25.
                                    decimal rate = expLine.Quantity < 0 ? 0 : expLine.Quantity;
                                    decimal fixedAmt = expLine.UnitPrice < 0 ? 0 : expLine.UnitPrice;
                                    decimal amt = (lineTotal * rate / 100m) + fixedAmt;

                                    // Type 3 lowers the line and type 4 raises it; with several
                                    // steps each percentage is taken from the already adjusted
                                    // lineTotal, so 10% then 10% off 200 gives 180 then 162.
                                    if (expLine.ItemType == 3) lineTotal -= amt;
                                    else lineTotal += amt;

                                    lookahead++;
                                }

                                subtotal += lineTotal;
                                // VAT is taken from the line after its discounts and expenses.
                                // Example: 175 at VatRate 18 adds 31.5.
                                vatTotal += lineTotal * (d.VatRate / 100m);

                                // The for loop's i++ then lands on the first line after the
                                // consumed discount/expense run, so those lines are not revisited
                                // as items.
                                i = lookahead - 1; // Skip processed discounts/expenses
                            }
                        }
                    }

                    decimal expenseTotal = invoiceExpenseMap.ContainsKey(inv.ID) ? invoiceExpenseMap[inv.ID] : 0m;
                    decimal discountTotal = invoiceDiscountMap.ContainsKey(inv.ID) ? invoiceDiscountMap[inv.ID] : 0m;
                    // Invoice-level expenses are added and discounts subtracted after VAT, so
                    // header amounts carry no VAT here.
                    decimal grand = subtotal + vatTotal + expenseTotal - discountTotal;

                    invoiceInfoMap[inv.ID] = new InvoiceInfo
                    {
                        FirmId = inv.FirmId.Value,
                        InvoiceDate = inv.InvoiceDate,
                        InvoiceType = inv.InvoiceType,
                        GrandTotal = grand
                    };
                }

                // Cheques
                var selectedCurrencyCode = GetSelectedCurrencyCode(_filterCurrency);
                if (selectedCurrencyId.HasValue)
                {
                    var currencyMap = db.fixedDefinitions
                        .Where(fd => fd.Type == 3 && fd.IsActive && !fd.IsDeleted)
                        .ToDictionary(fd => fd.Id, fd => fd.Code);
                }

                var companyEntity = db.companies.Find(companyId);
                // Account slips are counted only when no currency is selected or the selected code
                // equals this base code; a missing company or null code falls back to "TRY".
                string baseCurrencyCode = companyEntity?.CurrencyCode ?? "TRY";

                // Cheques are filtered by currency id, like invoices, and summed per firm; a null
                // FirmId key would become 0, but the null filter above keeps such rows out.
                var chequesQuery = db.cheques
                    .Where(c => c.FirmId != null && c.IssueDate <= refDate);
                if (selectedCurrencyId.HasValue)
                    chequesQuery = chequesQuery.Where(c => c.Currency == selectedCurrencyId.Value);

                var chequesList = chequesQuery
                    .GroupBy(c => c.FirmId)
                    .Select(g => new
                    {
                        FirmId = g.Key,
                        Total = g.Sum(x => (decimal?)x.Amount) ?? 0m
                    })
                    .ToDictionary(x => x.FirmId.GetValueOrDefault(), x => x.Total);

                // CashBox Movements
                var movementsQuery = db.cashBoxMovements
                    .Join(db.cashBoxes, km => km.KasaId, k => k.ID, (km, k) => new { km, k })
                    .Where(x => x.km.FirmId != null && x.km.MovementDate <= refDate)
                    .Select(x => new
                    {
                        FirmId = x.km.FirmId,
                        MovementType = x.km.MovementType,
                        Amount = x.km.Amount,
                        Currency = x.k.Currency
                    });

                if (!string.IsNullOrEmpty(selectedCurrencyCode))
                    movementsQuery = movementsQuery.Where(x => x.Currency == selectedCurrencyCode);

                // Grouping by firm and movement type keeps at most one total per pair, so the
                // per-firm loops below see at most one row per type.
                var movementList = movementsQuery
                    .GroupBy(x => new { x.FirmId, x.MovementType })
                    .Select(g => new
                    {
                        FirmId = g.Key.FirmId,
                        MovementType = g.Key.MovementType,
                        Total = g.Sum(x => (decimal?)x.Amount) ?? 0m
                    })
                    .ToList();

                // Bank Movements
                var bankMovementsQuery = db.bankMovements
                    .Where(bm => bm.FirmId != null && bm.MovementDate <= refDate);
                if (!string.IsNullOrEmpty(selectedCurrencyCode)) 
                    bankMovementsQuery = bankMovementsQuery.Where(bm => bm.Currency == selectedCurrencyCode);

                var bankMovementsList = bankMovementsQuery
                    .GroupBy(bm => new { bm.FirmId, bm.MovementType })
                    .Select(g => new
                    {
                        FirmId = g.Key.FirmId,
                        MovementType = g.Key.MovementType,
                        Total = g.Sum(x => (decimal?)x.Amount) ?? 0m
                    })
                    .ToList();

                // Account Slips
                Dictionary<int, decimal> accountSlipBalanceByFirm;
                // Slips carry no currency filter, so they are used only when the chosen currency
                // is none or the base currency; for any other currency the dictionary is left
                // empty and slips add nothing.
                if (string.IsNullOrEmpty(selectedCurrencyCode) || string.Equals(selectedCurrencyCode, baseCurrencyCode, StringComparison.OrdinalIgnoreCase))
                {
                    accountSlipBalanceByFirm = db.accountSlipLines
                        .Join(db.accountSlips, asl => asl.SlipId, ash => ash.ID, (asl, ash) => new { asl, ash })
                        .Where(x => x.asl.FirmId != 0 && x.ash.SlipDate <= refDate)
                        .GroupBy(x => x.asl.FirmId)
                        .Select(g => new
                        {
                            FirmId = g.Key,
                            Debit = g.Sum(x => (decimal?)x.asl.DebitAmount) ?? 0m,
                            Credit = g.Sum(x => (decimal?)x.asl.CreditAmount) ?? 0m
                        })
                        .ToList()
                        .ToDictionary(x => x.FirmId, x => x.Debit - x.Credit);
                }
                else
                {
                    accountSlipBalanceByFirm = new Dictionary<int, decimal>();
                }

                // Aging calculation per firm
                foreach (var firm in firmsRaw)
                {
                    // Firm-type filtering relies on the invoice sets built above, so a firm with
                    // only movements or slips is dropped when type 1 or 2 is chosen.
                    if (typeIdx == 1 && !debitInvoiceIds.Contains(firm.ID)) continue;
                    if (typeIdx == 2 && !creditInvoiceIds.Contains(firm.ID)) continue;

                    decimal totalBal = 0;
                    decimal bucket0_30 = 0;
                    decimal bucket31_60 = 0;
                    decimal bucket61_90 = 0;
                    decimal bucket90Plus = 0;

                    // Invoice contributions
                    var firmInvoices = invoiceInfoMap.Values.Where(x => x.FirmId == firm.ID);
                    foreach (var pinvoice in firmInvoices)
                    {
                        decimal signedAmt;
                        switch (pinvoice.InvoiceType)
                        {
                            // Sales and purchase returns count as receivables (positive); sales
                            // returns and purchases count as payables (negative); any other type
                            // contributes 0 to both total and buckets.
                            case InvoiceType.Satis:
                            case InvoiceType.AlisIade:
                                signedAmt = pinvoice.GrandTotal;
                                break;
                            case InvoiceType.SatisIade:
                            case InvoiceType.Alis:
                                signedAmt = -pinvoice.GrandTotal;
                                break;
                            default:
                                signedAmt = 0;
                                break;
                        }

                        totalBal += signedAmt;

                        // Example: refDate 31 March and invoice date 1 March give 30 days, which
                        // lands in 0-30; 31 days falls in 31-60, and 91 or more in 90+. The bounds
                        // are inclusive upper limits.
                        int days = (refDate - pinvoice.InvoiceDate).Days;
                        if (days <= 30) bucket0_30 += signedAmt;
                        else if (days <= 60) bucket31_60 += signedAmt;
                        else if (days <= 90) bucket61_90 += signedAmt;
                        else bucket90Plus += signedAmt;
                    }

                    // Movements (Cash, Bank, Account Slips)
                    decimal movBalance = 0;

                    // Cash box
                    foreach (var mov in movementList.Where(x => x.FirmId.GetValueOrDefault() == firm.ID))
                    {
                        // Type 1 decreases and type 2 increases the balance; any other movement
                        // type is ignored. The same rule is used for bank movements.
                        if (mov.MovementType == 1) movBalance -= mov.Total;
                        else if (mov.MovementType == 2) movBalance += mov.Total;
                    }

                    // Bank
                    foreach (var mov in bankMovementsList.Where(x => x.FirmId.GetValueOrDefault() == firm.ID))
                    {
                        if (mov.MovementType == 1) movBalance -= mov.Total;
                        else if (mov.MovementType == 2) movBalance += mov.Total;
                    }

                    // AccountSlips
                    if (accountSlipBalanceByFirm.ContainsKey(firm.ID))
                        movBalance += accountSlipBalanceByFirm[firm.ID];

                    // Movement and slip amounts change only the total, not any age bucket, so the
                    // buckets add up to the invoice part of the balance alone.
                    totalBal += movBalance;

                    // Skip zero balances and those under minBalance.
                    if (Math.Abs(totalBal) < minBalance || totalBal == 0)
                        continue;

                    rows.Add(new AgingRow
                    {
                        FirmCode = firm.Code,
                        FirmName = firm.Definition,
                        TotalBalance = totalBal,
                        Bucket0_30   = bucket0_30,
                        Bucket31_60  = bucket31_60,
                        Bucket61_90  = bucket61_90,
                        Bucket90Plus = bucket90Plus
                    });
                }
            }

            // Sorting by absolute value puts the largest debit and credit balances at the top
            // together.
            rows = rows.OrderByDescending(x => Math.Abs(x.TotalBalance)).ToList();

            // The grid columns from ConfigureGrid bind to AgingRow properties by name, so renaming
            // a property requires the matching field name change in ConfigureGrid and in
            // GridView_RowCellStyle.
            _gridControl.DataSource = new BindingList<AgingRow>(rows);

            // An empty list is still bound first, so stale rows from an earlier run are cleared
            // before the message appears.
            if (rows.Count == 0)
                ShowInfo(LanguageManager.T("Report.NoData"));
        }

        // ============================================================
        // Grid Configuration
        // ============================================================
        private void ConfigureGrid()
        {
            // Clearing first lets the column list be built from nothing; the RowCellStyle handler
            // added at the end is subscribed again on each call.
            _gridView.Columns.Clear();

            _gridView.OptionsBehavior.Editable = false;
            _gridView.OptionsBehavior.ReadOnly = true;
            _gridView.OptionsView.ShowGroupPanel = false;
            _gridView.OptionsView.ShowIndicator = false;
            _gridView.OptionsView.ColumnAutoWidth = false;
            // The footer must be visible for the Sum summary items on the amount columns to be
            // displayed.
            _gridView.OptionsView.ShowAutoFilterRow = true;
            _gridView.OptionsView.ShowFooter = true; // Show summaries

            _gridView.Columns.AddVisible("FirmCode", LanguageManager.T("Report.AgingBalance.FirmCode")).Width = 100;
            _gridView.Columns.AddVisible("FirmName", LanguageManager.T("Report.AgingBalance.FirmName")).Width = 250;
            
            var totalCol = _gridView.Columns.AddVisible("TotalBalance", LanguageManager.T("Report.AgingBalance.TotalBalance"));
            totalCol.DisplayFormat.FormatType = FormatType.Numeric;
            totalCol.DisplayFormat.FormatString = "N2";
            totalCol.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            totalCol.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            totalCol.Width = 130;
            // The footer sums the rows currently shown, so auto-filter row filtering changes the
            // totals.
            totalCol.SummaryItem.SummaryType = SummaryItemType.Sum;
            totalCol.SummaryItem.DisplayFormat = "{0:N2}";

            AddBucketColumn("Bucket0_30", LanguageManager.T("Report.AgingBalance.Col0_30"));
            AddBucketColumn("Bucket31_60", LanguageManager.T("Report.AgingBalance.Col31_60"));
            AddBucketColumn("Bucket61_90", LanguageManager.T("Report.AgingBalance.Col61_90"));
            AddBucketColumn("Bucket90Plus", LanguageManager.T("Report.AgingBalance.Col90Plus"));

            _gridView.RowCellStyle += GridView_RowCellStyle;
        }

        /// <summary>
        /// Gives bucket columns the same N2 format, right alignment and footer sum as the total
        /// column, with a narrower width.
        /// </summary>
        private void AddBucketColumn(string fieldName, string caption)
        {
            var col = _gridView.Columns.AddVisible(fieldName, caption);
            col.DisplayFormat.FormatType = FormatType.Numeric;
            col.DisplayFormat.FormatString = "N2";
            col.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            col.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            col.Width = 110;
            col.SummaryItem.SummaryType = SummaryItemType.Sum;
            col.SummaryItem.DisplayFormat = "{0:N2}";
        }

        private void GridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            // Row handles that do not map to an AgingRow, such as the auto-filter row, leave the
            // cell style unchanged.
            if (!(_gridView.GetRow(e.RowHandle) is AgingRow row)) return;

            // Highlight > 90 days in Red
            if (e.Column?.FieldName == "Bucket90Plus" && row.Bucket90Plus != 0)
            {
                e.Appearance.ForeColor = Color.Firebrick;
                // A new Font is created for each matching cell on every paint event.
                e.Appearance.Font = new Font("Tahoma", 8.5f, FontStyle.Bold);
            }
            // Highlight 61-90 days in Orange
            else if (e.Column?.FieldName == "Bucket61_90" && row.Bucket61_90 != 0)
            {
                e.Appearance.ForeColor = Color.DarkOrange;
                e.Appearance.Font = new Font("Tahoma", 8.5f, FontStyle.Bold);
            }
        }

        // ============================================================
        // Internal Structures
        // ============================================================
        private class InvoiceInfo
        {
            public int FirmId { get; set; }
            public DateTime InvoiceDate { get; set; }
            public InvoiceType InvoiceType { get; set; }
            public decimal GrandTotal { get; set; }
        }

        /// <summary>
        /// One grid row per firm; TotalBalance includes movements and slips, while the four buckets
        /// hold invoice amounts only.
        /// </summary>
        private class AgingRow
        {
            public string FirmCode { get; set; }
            public string FirmName { get; set; }
            public decimal TotalBalance { get; set; }
            public decimal Bucket0_30 { get; set; }
            public decimal Bucket31_60 { get; set; }
            public decimal Bucket61_90 { get; set; }
            public decimal Bucket90Plus { get; set; }
        }
    }
}
