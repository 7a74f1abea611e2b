/*
 * Builds a purchase-invoice analysis report and shows it in a read-only grid and a chart. Users
 * pick a date range, a grouping (month, supplier or product/service), an optional warehouse and
 * currency, and whether to compare with the preceding period. When the form loads, the warehouse
 * list is filled within the user's data scope. The generate button rebuilds the grid columns for
 * the chosen grouping, then runs QueryPurchaseData once, or twice when comparing, and binds the
 * resulting PurchaseRow list. GetFilterValues and SetFilterValues turn the filter state into a
 * dictionary and back, so the base report form can save and restore it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex.Forms.Reports
{
    /// <summary>
    /// Alış Analizi Raporu
    /// Alış fatura bazlı analiz: tedarikçi bazlı, tarih aralığı, karşılaştırmalı
    /// </summary>
    public class AlisAnaliziRaporForm : BaseReportForm
    {
        /// <summary>
        /// Filter editors created by the base form's Add*Filter helpers in the constructor;
        /// ExecuteReport, LoadData and the filter save/restore methods read them later.
        /// </summary>
        private DateEdit _filterStartDate;
        private DateEdit _filterEndDate;
        private ComboBoxEdit _filterGroupBy;
        private SearchLookUpEdit _filterWarehouse;
        private SearchLookUpEdit _filterCurrency;
        private CheckEdit _filterCompare;

        /// <summary>
        /// The grid is created once in the constructor; ConfigureGrid rebuilds its columns on every
        /// run and LoadData replaces its data source.
        /// </summary>
        private readonly GridControl _gridControl;
        private readonly GridView _gridView;

        // Grafikte gorunsun
        protected override bool ShowChartPanel => true;

        /// <summary>
        /// Alış fatura tipleri
        /// </summary>
        private static readonly InvoiceType[] PurchaseTypes = new[]
        {
            InvoiceType.Alis // 11
        };

        /// <summary>
        /// One aggregated grid row. GroupKey1 and GroupKey2 hold year and two-digit month, firm
        /// code and name, or product code and name, depending on the grouping. The Prev and Change
        /// fields are filled only when comparison is on and a matching previous-period row exists;
        /// otherwise they stay 0.
        /// </summary>
        private class PurchaseRow
        {
            public string GroupKey1 { get; set; }
            public string GroupKey2 { get; set; }
            public int InvoiceCount { get; set; }
            public decimal TotalQuantity { get; set; }
            public decimal TotalAmount { get; set; }
            public decimal VatAmount { get; set; }
            public decimal GrandTotal { get; set; }
            public decimal PrevGrandTotal { get; set; }
            public decimal ChangeAmount { get; set; }
            public decimal ChangePercent { get; set; }
        }

        /// <summary>
        /// Filter defaults are January 1 of the current year through today, grouping by period, no
        /// warehouse, no currency and comparison off.
        /// </summary>
        public AlisAnaliziRaporForm()
        {
            Width = 1200;
            Height = 750;

            SetReportTitle(LanguageManager.T("Report.PurchaseAnalysis.Title"));

            // === FİLTRE PANELİ ===
            AddFilterHeader(LanguageManager.T("Report.PurchaseAnalysis.Title"));

            // The date editors return dates with their time parts; LoadData normalises them to
            // whole days.
            _filterStartDate = AddDateFilter(LanguageManager.T("Report.StartDate"),
                new DateTime(DateTime.Now.Year, 1, 1));
            _filterEndDate = AddDateFilter(LanguageManager.T("Report.EndDate"),
                DateTime.Now);
            _filterGroupBy = AddComboFilter(LanguageManager.T("Report.GroupBy"), new[]
            {
                LanguageManager.T("Report.GroupByPeriod"),
                LanguageManager.T("Report.PurchaseAnalysis.GroupBySupplier"),
                LanguageManager.T("Report.GroupByProduct")
            }, 0);
            // The data source is left null here and supplied by LoadFilters once the form has
            // loaded.
            _filterWarehouse = AddSearchLookupFilter(LanguageManager.T("Report.Warehouse"),
                null, "Name", "ID");
            _filterCurrency = AddCurrencyFilter(null);
            _filterCompare = AddCheckFilter(LanguageManager.T("Report.PurchaseAnalysis.CompareWithPrevious"), false);

            AddFilterSeparator();

            AddExecuteButton(LanguageManager.T("Report.Generate"), (s, e) => ExecuteReport());

            // === GRİD ===
            _gridControl = new GridControl { Dock = System.Windows.Forms.DockStyle.Fill };
            // A view must be both the MainView and part of ViewCollection before the grid can
            // display through it.
            _gridView = new GridView(_gridControl) { Name = "gridViewPurchase" };
            _gridControl.MainView = _gridView;
            _gridControl.ViewCollection.Add(_gridView);

            ReportContentPanel.Controls.Add(_gridControl);

            // Registers the grid with the base report form, which can then use it for its own
            // report features.
            SetReportGrid(_gridControl, _gridView);

            // Warehouse loading is deferred to the Load event, so the database is not queried
            // while the form is being constructed.
            Load += OnFormLoad;
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            LoadFilters();
        }

        /// <summary>
        /// Fills the warehouse lookup with active warehouses sorted by name. Any failure is shown
        /// to the user and swallowed, which leaves the lookup empty without closing the form.
        /// </summary>
        private void LoadFilters()
        {
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var query = context.warehouses.Where(w => w.IsActive);
                    var scope = MainForm.ActiveDataScope;
                    // A scope without full access but with an allowed-ID list narrows the choices;
                    // a null scope, full access or a null list shows every active warehouse.
                    if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds != null)
                    {
                        var allowedIds = scope.AllowedWarehouseIds;
                        query = query.Where(w => allowedIds.Contains(w.ID));
                    }
                    var warehouses = query.OrderBy(w => w.Name)
                        .Select(w => new { w.ID, w.Name })
                        .ToList();

                    _filterWarehouse.Properties.DataSource = warehouses;
                    _filterWarehouse.Properties.DisplayMember = "Name";
                    _filterWarehouse.Properties.ValueMember = "ID";
                }
            }
            catch (Exception ex)
            {
                ShowError(LanguageManager.T("BaseProcess.OperationError") + "\n" + ex.Message, null);
            }
        }

        /// <summary>
        /// Columns are configured before the data is loaded, so the bound fields and their footer
        /// sums exist when the data source is set. The finally block hides the loading indicator
        /// even if a query throws.
        /// </summary>
        private void ExecuteReport()
        {
            ShowLoading(null);
            try
            {
                int groupByIndex = _filterGroupBy.SelectedIndex;
                // Kolon yapisini tanimla
                ConfigureGrid(groupByIndex);

                // Verileri yukle
                LoadData(groupByIndex);

                // === GRAFİK VERİSİ ===
                RefreshChart();
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Reads the filters, queries the current period, adds comparison figures when requested,
        /// and binds the rows to the grid.
        /// </summary>
        private void LoadData(int groupByIndex)
        {
            var startDate = _filterStartDate.DateTime.Date;
            // Moves the end to the last second of the chosen day, so the inclusive <= test in the
            // query covers the whole day: 2024-03-31 becomes 2024-03-31 23:59:59.
            var endDate = _filterEndDate.DateTime.Date.AddDays(1).AddSeconds(-1);
            bool compare = _filterCompare.Checked;
            // A null or DBNull editor value means no warehouse filter.
            int? warehouseId = _filterWarehouse.EditValue != null && _filterWarehouse.EditValue != DBNull.Value
                ? Convert.ToInt32(_filterWarehouse.EditValue)
                : (int?)null;

            // Karşılaştırma dönemi hesapla
            var periodLength = endDate - startDate;
            // The previous period has the same length and ends one second before startDate. For
            // 2024-01-01..2024-03-31 23:59:59 the span is just under 91 days, so prevStartDate is
            // 2023-10-02 and prevEndDate is 2023-12-31 23:59:59. The expression after the comment
            // gives monthShift = (2024-2023)*12 + 3 - 12 = 3.
            var prevStartDate = startDate.AddDays(-periodLength.TotalDays).Date;
            var prevEndDate = startDate.AddSeconds(-1);
            // Aylık gruplamada önceki dönemin ayları, karşılık geldikleri bu dönem aylarıyla eşleşir.
            var monthShift = (endDate.Year - prevEndDate.Year) * 12 + endDate.Month - prevEndDate.Month;

            // A null currency id means no currency filter; QueryPurchaseData then converts every
            // amount to the company's base currency.
            var currencyId = GetSelectedCurrencyId(_filterCurrency);
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var results = QueryPurchaseData(context, startDate, endDate, warehouseId, groupByIndex, currencyId);

                // The previous period is queried only when the current period returned rows,
                // because there is nothing to compare against otherwise.
                if (compare && results.Count > 0)
                {
                    var prevResults = QueryPurchaseData(context, prevStartDate, prevEndDate, warehouseId, groupByIndex, currencyId);
                    // In month grouping, each previous month is moved forward by monthShift and
                    // keyed as "yyyy|MM", so 2023-10 becomes "2024|01" and lines up with January.
                    // Other groupings key on the two group keys unchanged. GroupBy and Sum merge
                    // any rows that end up with the same key.
                    var prevLookup = prevResults.GroupBy(x => groupByIndex == 0
                            ? new DateTime(int.Parse(x.GroupKey1), int.Parse(x.GroupKey2), 1).AddMonths(monthShift).ToString("yyyy|MM")
                            : x.GroupKey1 + "|" + x.GroupKey2)
                        .ToDictionary(g => g.Key, g => new PurchaseRow { GrandTotal = g.Sum(x => x.GrandTotal) });

                    foreach (var row in results)
                    {
                        // Builds the same "key1|key2" form as the lookup; the month's "D2" format
                        // keeps "2024|01" matching.
                        var key = row.GroupKey1 + "|" + row.GroupKey2;
                        if (prevLookup.TryGetValue(key, out var prev))
                        {
                            row.PrevGrandTotal = prev.GrandTotal;
                            row.ChangeAmount = row.GrandTotal - prev.GrandTotal;
                            // The percentage is rounded to two decimals and is set to 0 when the
                            // previous total is 0, which avoids dividing by zero. Example: 1,200
                            // against 1,000 gives a change of 200 and 20.00.
                            row.ChangePercent = prev.GrandTotal != 0
                                ? Math.Round((row.GrandTotal - prev.GrandTotal) / prev.GrandTotal * 100, 2)
                                : 0;
                        }
                    }
                }

                // Binding a BindingList lets the grid pick up the row list as its data source.
                // Rows with no previous match keep zero comparison values.
                _gridControl.DataSource = new System.ComponentModel.BindingList<PurchaseRow>(results);

                // An empty result is still bound, which clears the grid before the notice is
                // shown.
                if (results.Count == 0)
                {
                    ShowInfo(LanguageManager.T("Report.NoData"), null);
                }
            }
        }

        /// <summary>
        /// Returns the aggregated rows for one date range. Matching purchase-invoice headers and
        /// their detail lines are loaded in separate queries, and the firm, product and service
        /// names are fetched in bulk into dictionaries. Line amounts are computed, and converted
        /// when no currency is selected, before the rows are grouped in memory.
        /// </summary>
        private List<PurchaseRow> QueryPurchaseData(SuiteDbContext context, DateTime startDate,
            DateTime endDate, int? warehouseId, int groupByIndex, int? currencyId = null)
        {
            // 1. Invoice query: header fields only
            var invoicesQuery = context.invoices.Where(inv =>
                PurchaseTypes.Contains(inv.InvoiceType) &&
                inv.InvoiceDate >= startDate && inv.InvoiceDate <= endDate);
            // The warehouse and currency filters apply only when a value is given; a null means
            // all.
            if (warehouseId.HasValue) invoicesQuery = invoicesQuery.Where(inv => inv.WarehouseId == warehouseId.Value);
            if (currencyId.HasValue) invoicesQuery = invoicesQuery.Where(inv => inv.Currency == currencyId.Value);
            var scopedFn = MainForm.ActiveDataScope;
            // Restricted scopes exclude invoices with no warehouse as well as those outside the
            // allowed list.
            if (scopedFn != null && !scopedFn.HasFullAccess &&
                scopedFn.AllowedWarehouseIds != null)
            {
                var allowedIds = scopedFn.AllowedWarehouseIds;
                invoicesQuery = invoicesQuery.Where(inv => inv.WarehouseId != null && allowedIds.Contains(inv.WarehouseId.Value));
            }

            // 2. Currency değiştirme hazırlığı
            bool convertToBase = !currencyId.HasValue;
            var cdl = context.companies.Find(MainForm.ActiveCompanyId);
            // If the active company is not found or has no currency code, the base code falls back
            // to "TRY".
            var baseCurrencyCode = cdl?.CurrencyCode ?? "TRY";
            // Maps currency definition ids to codes, and is built only when conversion is needed.
            Dictionary<int, string> currencyLookup2 = convertToBase ? context.fixedDefinitions
                .Where(fd => fd.Type == 3 && fd.IsActive && !fd.IsDeleted)
                .ToDictionary(fd => fd.Id, fd => fd.Code) : null;
            // Shared across every line of this query, so ConvertToBase can reuse rates it has
            // already looked up.
            var rateCache = new Dictionary<string, decimal>();


            // 3. Invoices as projected list (no navigation collections)
            var invoices = invoicesQuery.Select(inv => new
            {
                inv.ID,
                inv.InvoiceDate,
                inv.FirmId,
                inv.Currency,
                inv.ExchangeRate
            }).ToList();
            // Only invoice ids leave memory; they become the Contains filter of the detail query.
            var invoiceIds = invoices.Select(x => x.ID).ToList();

            // 4. Details via independent DbSet<InvoiceDetail> query
            var details = context.invoiceDetails
                .Where(d => invoiceIds.Contains(d.InvoiceId) &&
                            (d.ItemType == 1 || d.ItemType == 2))
                .Select(d => new
                {
                    d.InvoiceId,
                    d.ProductId,
                    d.ServiceId,
                    d.ItemType,
                    d.Quantity,
                    d.UnitPrice,
                    d.VatRate
                })
                .ToList();

            // Firms are limited to the active company, so a firm id from another company finds no
            // entry and shows as "-" in supplier grouping.
            var firmIds = invoices.Where(x => x.FirmId.HasValue).Select(x => x.FirmId.Value).Distinct().ToList(); var comId = MainForm.ActiveCompanyId; var firms = context.firms.Where(f => firmIds.Contains(f.ID) && f.CompanyId == comId).Select(f => new { f.ID, f.Code, f.Definition }).ToList(); var firmLookup = firms.ToDictionary(f => f.ID);
            // The id lists are distinct, so ToDictionary cannot hit a duplicate key; each lookup
            // holds only the entities these lines refer to.
            var productIds = details.Where(x => x.ProductId.HasValue).Select(x => x.ProductId.Value).Distinct().ToList(); var products = context.products.Where(p => productIds.Contains(p.ID)).Select(p => new { p.ID, p.Code, p.Name }).ToList(); var productLookup = products.ToDictionary(p => p.ID);
            var serviceIds = details.Where(x => x.ServiceId.HasValue).Select(x => x.ServiceId.Value).Distinct().ToList(); var services = context.services.Where(s => serviceIds.Contains(s.ID)).Select(s => new { s.ID, s.Name }).ToList(); var serviceLookup = services.ToDictionary(s => s.ID);
            // Each detail line's invoice id came from this list, so the indexer below always finds
            // an entry.
            var invoiceMap = invoices.ToDictionary(x => x.ID);

            var joinedData = details.Select(d =>
            {
                var inv = invoiceMap[d.InvoiceId];
                // The net line total is quantity times unit price, and VAT is a percentage of it:
                // 10 x 25 = 250, and 20% VAT = 50, giving a grand total of 300.
                decimal lineTotal = d.Quantity * d.UnitPrice;
                decimal vatAmount = lineTotal * (d.VatRate / 100m);

                // EUR/USD ile fatura yapıldıysa TL'ye çevir
                if (convertToBase && inv.Currency.HasValue && currencyLookup2 != null)
                {
                    // A currency id missing from the lookup is treated as the base currency, so
                    // that line is not converted. Invoices with no currency are also left as they
                    // are.
                    var invCcy = currencyLookup2.ContainsKey(inv.Currency.Value)
                        ? currencyLookup2[inv.Currency.Value] : baseCurrencyCode;
                    if (!string.Equals(invCcy, baseCurrencyCode, StringComparison.OrdinalIgnoreCase))
                    {
                        // The net amount and the VAT are converted separately with the invoice's
                        // own rate and date, and the grand total is their converted sum.
                        lineTotal = ConvertToBase(lineTotal, invCcy, baseCurrencyCode, inv.ExchangeRate, inv.InvoiceDate, rateCache, context);
                        vatAmount = ConvertToBase(vatAmount, invCcy, baseCurrencyCode, inv.ExchangeRate, inv.InvoiceDate, rateCache, context);
                    }
                }

                // Carries the invoice date and firm onto each line so that all three groupings can
                // work from this flat list.
                return new
                {
                    d.InvoiceId,
                    inv.InvoiceDate,
                    inv.FirmId,
                    d.ProductId,
                    d.ServiceId,
                    d.ItemType,
                    d.Quantity,
                    LineTotal = lineTotal,
                    VatAmount = vatAmount,
                    GrandTotal = lineTotal + vatAmount
                };
            }).ToList();

            // Tarih gruplama (0) - Yıl/Ay bazlı
            if (groupByIndex == 0)
            {
                // Month groups are ordered by time. GroupKey2 is zero-padded (3 becomes "03") so
                // the comparison keys in LoadData match. Each invoice is counted once per group
                // however many lines it has.
                return joinedData
                    .GroupBy(x => new { Year = x.InvoiceDate.Year, Month = x.InvoiceDate.Month })
                    .OrderBy(g => g.Key.Year).ThenBy(g => g.Key.Month)
                    .Select(g => new PurchaseRow
                    {
                        GroupKey1 = g.Key.Year.ToString(),
                        GroupKey2 = g.Key.Month.ToString("D2"),
                        InvoiceCount = g.Select(x => x.InvoiceId).Distinct().Count(),
                        TotalQuantity = g.Sum(x => x.Quantity),
                        TotalAmount = g.Sum(x => x.LineTotal),
                        VatAmount = g.Sum(x => x.VatAmount),
                        GrandTotal = g.Sum(x => x.GrandTotal)
                    })
                    .ToList();
            }

            // Tedarikçi gruplama (1)
            if (groupByIndex == 1)
            {
                // Lines whose invoice has no firm are left out of supplier grouping; the remaining
                // groups are sorted by grand total, largest first.
                return joinedData
                    .Where(x => x.FirmId.HasValue)
                    .GroupBy(x => x.FirmId.Value)
                    .Select(g =>
                    {
                        // A firm missing from the lookup gives "-" for both code and name.
                        var firm = firmLookup.ContainsKey(g.Key) ? firmLookup[g.Key] : null;
                        return new PurchaseRow
                        {
                            GroupKey1 = firm?.Code ?? "-",
                            GroupKey2 = firm?.Definition ?? "-",
                            InvoiceCount = g.Select(x => x.InvoiceId).Distinct().Count(),
                            TotalQuantity = g.Sum(x => x.Quantity),
                            TotalAmount = g.Sum(x => x.LineTotal),
                            VatAmount = g.Sum(x => x.VatAmount),
                            GrandTotal = g.Sum(x => x.GrandTotal)
                        };
                    })
                    .OrderByDescending(x => x.GrandTotal)
                    .ToList();
            }

            // Ürün/Hizmet bazlı gruplama (2)
            return joinedData
                .GroupBy(x => new { x.ProductId, x.ServiceId, x.ItemType })
                .Select(g =>
                {
                    // Lines whose product or service is not found, or whose ItemType matches
                    // neither branch, keep "-" for code and name.
                    string code = "-", name = "-";
                    if (g.Key.ItemType == 1 && g.Key.ProductId.HasValue && productLookup.ContainsKey(g.Key.ProductId.Value))
                    {
                        var prod = productLookup[g.Key.ProductId.Value];
                        code = prod.Code;
                        name = prod.Name;
                    }
                    else if (g.Key.ItemType == 2 && g.Key.ServiceId.HasValue && serviceLookup.ContainsKey(g.Key.ServiceId.Value))
                    {
                        var service = serviceLookup[g.Key.ServiceId.Value];
                        // Services have no code column here, so their code is left empty.
                        code = "";
                        name = service.Name;
                    }
                    // Product and service groups are sorted by grand total, largest first, the
                    // same as supplier groups.
                    return new PurchaseRow
                    {
                        GroupKey1 = code,
                        GroupKey2 = name,
                        InvoiceCount = g.Select(x => x.InvoiceId).Distinct().Count(),
                        TotalQuantity = g.Sum(x => x.Quantity),
                        TotalAmount = g.Sum(x => x.LineTotal),
                        VatAmount = g.Sum(x => x.VatAmount),
                        GrandTotal = g.Sum(x => x.GrandTotal)
                    };
                })
                .OrderByDescending(x => x.GrandTotal)
                .ToList();
        }

        /// <summary>
        /// Clears and rebuilds the columns each run, because captions and the comparison columns
        /// depend on the current filters. It reads the same compare checkbox that LoadData reads
        /// during that run.
        /// </summary>
        private void ConfigureGrid(int groupByIndex = 0)
        {
            _gridView.Columns.Clear();
            _gridView.OptionsBehavior.Editable = false;
            _gridView.OptionsBehavior.ReadOnly = true;
            _gridView.OptionsView.ShowGroupPanel = false;
            _gridView.OptionsView.ShowIndicator = false;
            _gridView.OptionsView.ColumnAutoWidth = false;
            _gridView.OptionsView.ShowAutoFilterRow = true;
            _gridView.OptionsView.ShowFooter = true;

            string col1Caption, col2Caption;
            // Index 1 shows firm captions and 2 product captions; any other index, including -1
            // with nothing selected, uses year and month captions.
            if (groupByIndex == 1)
            {
                col1Caption = LanguageManager.T("Report.PurchaseAnalysis.FirmCode");
                col2Caption = LanguageManager.T("Report.PurchaseAnalysis.FirmName");
            }
            else if (groupByIndex == 2)
            {
                col1Caption = LanguageManager.T("Report.PurchaseAnalysis.ProductCode");
                col2Caption = LanguageManager.T("Report.PurchaseAnalysis.ProductName");
            }
            else
            {
                col1Caption = LanguageManager.T("Report.PurchaseAnalysis.Year");
                col2Caption = LanguageManager.T("Report.PurchaseAnalysis.Month");
            }

            // The first two columns are bound to GroupKey1 and GroupKey2, whatever the grouping.
            _gridView.Columns.AddVisible("GroupKey1", col1Caption).Width = 100;
            _gridView.Columns.AddVisible("GroupKey2", col2Caption).Width = 250;

            // Invoice count and quantity are right-aligned with no footer sum; the monetary
            // columns added below get N2 sums.
            var colInvCount = _gridView.Columns.AddVisible("InvoiceCount",
                LanguageManager.T("Report.PurchaseAnalysis.InvoiceCount"));
            colInvCount.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colInvCount.DisplayFormat.FormatString = "N0";
            colInvCount.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colInvCount.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colInvCount.Width = 90;

            var colQuantity = _gridView.Columns.AddVisible("TotalQuantity",
                LanguageManager.T("Report.PurchaseAnalysis.TotalQuantity"));
            colQuantity.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colQuantity.DisplayFormat.FormatString = "N2";
            colQuantity.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colQuantity.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colQuantity.Width = 110;

            AddNumericColumn("TotalAmount", LanguageManager.T("Report.PurchaseAnalysis.TotalAmount"));
            AddNumericColumn("VatAmount", LanguageManager.T("Report.PurchaseAnalysis.VatAmount"));
            AddNumericColumn("GrandTotal", LanguageManager.T("Report.PurchaseAnalysis.GrandTotal"));

            // Karşılaştırma kolonları
            if (_filterCompare.Checked)
            {
                // Comparison columns exist only when the checkbox is on, matching the values
                // LoadData fills.
                AddNumericColumn("PrevGrandTotal", LanguageManager.T("Report.PurchaseAnalysis.PrevGrandTotal"));
                var colChange = _gridView.Columns.AddVisible("ChangeAmount",
                    LanguageManager.T("Report.PurchaseAnalysis.ChangeAmount"));
                colChange.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                colChange.DisplayFormat.FormatString = "N2";
                colChange.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
                colChange.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
                colChange.Width = 130;
                // The change amount is summed in the footer; the percentage column has no summary.
                colChange.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
                colChange.SummaryItem.DisplayFormat = "{0:N2}";

                var colPercent = _gridView.Columns.AddVisible("ChangePercent",
                    LanguageManager.T("Report.PurchaseAnalysis.ChangePercent"));
                colPercent.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                colPercent.DisplayFormat.FormatString = "N2";
                colPercent.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
                colPercent.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
                colPercent.Width = 100;

                // Artış/Düşüş renklendirme
                _gridView.RowCellStyle += (s, e) =>
                {
                    // Only the two change columns are coloured. Positive values (higher purchases)
                    // are red and negative values are green, while zero keeps the default colour.
                    if (e.Column.FieldName == "ChangeAmount" || e.Column.FieldName == "ChangePercent")
                    {
                        var val = _gridView.GetRowCellValue(e.RowHandle, e.Column);
                        if (val is decimal d)
                        {
                            if (d > 0) e.Appearance.ForeColor = System.Drawing.Color.FromArgb(198, 40, 40);    // Kırmızı: artış
                            else if (d < 0) e.Appearance.ForeColor = System.Drawing.Color.FromArgb(46, 125, 50); // Yeşil: azalma
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Adds a right-aligned N2 monetary column with a footer sum in the same format.
        /// </summary>
        private void AddNumericColumn(string fieldName, string caption)
        {
            var col = _gridView.Columns.AddVisible(fieldName, caption);
            col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            col.DisplayFormat.FormatString = "N2";
            col.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            col.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            col.Width = 130;

            col.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            col.SummaryItem.DisplayFormat = "{0:N2}";
        }

        // === FİLTRE DEĞERLERİ ===

        protected override Dictionary<string, object> GetFilterValues()
        {
            // Dates are stored as yyyy-MM-dd text, which SetFilterValues parses back; the other
            // values are stored as they are.
            return new Dictionary<string, object>
            {
                ["StartDate"] = _filterStartDate.DateTime.ToString("yyyy-MM-dd"),
                ["EndDate"] = _filterEndDate.DateTime.ToString("yyyy-MM-dd"),
                ["GroupBy"] = _filterGroupBy.SelectedIndex,
                ["WarehouseId"] = _filterWarehouse.EditValue,
                ["CurrencyId"] = _filterCurrency.EditValue,
                ["Compare"] = _filterCompare.Checked
            };
        }

        /// <summary>
        /// Restores saved filters. A missing date, grouping or compare key leaves that editor
        /// unchanged, while a missing or null warehouse or currency clears that editor.
        /// </summary>
        protected override void SetFilterValues(Dictionary<string, object> values)
        {
            if (values.TryGetValue("StartDate", out var sd))
                _filterStartDate.DateTime = DateTime.Parse(sd.ToString());
            if (values.TryGetValue("EndDate", out var ed))
                _filterEndDate.DateTime = DateTime.Parse(ed.ToString());
            if (values.TryGetValue("GroupBy", out var gb))
                _filterGroupBy.SelectedIndex = Convert.ToInt32(gb);
            // Convert.ToInt32 accepts the id whether it comes back as an int or as another numeric
            // or string form.
            if (values.TryGetValue("WarehouseId", out var wid) && wid != null)
                _filterWarehouse.EditValue = Convert.ToInt32(wid);
            else
                _filterWarehouse.EditValue = null;
            if (values.TryGetValue("CurrencyId", out var cid) && cid != null)
                _filterCurrency.EditValue = Convert.ToInt32(cid);
            else
                _filterCurrency.EditValue = null;
            if (values.TryGetValue("Compare", out var cmp))
                _filterCompare.Checked = Convert.ToBoolean(cmp);
        }
    }
}
