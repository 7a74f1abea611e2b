/*
 * Builds a sales profitability report for the active company. It reads sales invoice lines in a
 * date range and compares each line's sale value with the product's average cost. The totals are
 * grouped by product, customer, category or year-month. The constructor builds the filter bar and
 * grid, the Load event fills the warehouse, category and customer lookups, and the execute button
 * runs ConfigureGrid before LoadData so the columns match the chosen grouping. LoadData binds a
 * list of ProfitAnalysisRow to the grid, UpdateChart reads that same list for the chart, and
 * GetFilterValues and SetFilterValues carry the filters to and from a dictionary for favorites.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraCharts;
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
    /// <summary>
    /// Karlılık Analizi Raporu
    /// Açıklama: Satış faturalarından hareket görmüş malzemeleri
    /// ortalama maliyet ile karşılaştırarak satış karlılığı analizi yapar.
    /// </summary>
    public class KarlilikAnaliziRaporForm : BaseReportForm
    {
        /// <summary>
        /// Filter editors created once in the constructor by the base-class helpers; LoadData reads
        /// them on every run and the favorites methods read and write them.
        /// </summary>
        private DateEdit _filterStartDate;
        private DateEdit _filterEndDate;
        private ComboBoxEdit _filterGroupBy;
        private SearchLookUpEdit _filterWarehouse;
        private SearchLookUpEdit _filterCategory;
        private SearchLookUpEdit _filterFirm;
        private SpinEdit _filterTopN;
        private SearchLookUpEdit _filterCurrency;

        /// <summary>
        /// The grid's DataSource is replaced on every run, and both UpdateChart and the
        /// RowCellStyle handler read their rows back from it.
        /// </summary>
        private readonly GridControl _gridControl;
        private readonly GridView _gridView;

        /// <summary>
        /// Only invoices whose type is in this array are treated as sales; LoadData filters with
        /// Contains against it, so adding a type here widens the report.
        /// </summary>
        private static readonly InvoiceType[] SalesTypes = new[] { InvoiceType.Satis };

        /// <summary>
        /// Turns on the base form's chart panel; UpdateChart draws into it and needs at least three
        /// series there.
        /// </summary>
        protected override bool ShowChartPanel => true;

        public KarlilikAnaliziRaporForm()
        {
            Width = 1300;
            Height = 800;
            SetReportTitle(LanguageManager.T("Report.ProfitAnalysis.Title"));

            // ===== Filter Header & Controls =====
            AddFilterHeader(LanguageManager.T("Report.ProfitAnalysis.Title"));

            // Defaults cover the current year to date: the start is January 1 of this year and the
            // end is today.
            _filterStartDate = AddDateFilter(LanguageManager.T("Report.StartDate"), new DateTime(DateTime.Now.Year, 1, 1));
            _filterEndDate   = AddDateFilter(LanguageManager.T("Report.EndDate"), DateTime.Now);

            // The item order matters: the selected index (0 product, 1 customer, 2 category, 3
            // period) is what ConfigureGrid and LoadData switch on, so reordering or inserting
            // items changes which grouping runs.
            _filterGroupBy = AddComboFilter(LanguageManager.T("Report.GroupBy"),
                new[] {
                    LanguageManager.T("Report.GroupByProduct"),
                    LanguageManager.T("Report.ProfitAnalysis.GroupByCustomer"),
                    LanguageManager.T("Report.ProfitAnalysis.GroupByCategory"),
                    LanguageManager.T("Report.GroupByPeriod")
                }, 0);

            // The lookups start with no data; LoadFilters fills them on Load, and the display and
            // value member names here must match the anonymous type properties it binds.
            _filterWarehouse = AddSearchLookupFilter(LanguageManager.T("Report.Warehouse"), null, "Name", "ID");
            _filterCategory  = AddSearchLookupFilter(LanguageManager.T("Report.ProfitAnalysis.Category"), null, "Name", "ID");
            _filterFirm      = AddSearchLookupFilter(LanguageManager.T("Report.ProfitAnalysis.Customer"), null, "Definition", "ID");

            // A value of 0 keeps every row, because LoadData only trims the results when this
            // value is above zero.
            _filterTopN = AddSpinFilter(LanguageManager.T("Report.ProfitAnalysis.TopN"), 0, 0, 500);

            _filterCurrency = AddCurrencyFilter();

            AddFilterSeparator();
            AddExecuteButton(LanguageManager.T("Report.Generate"), (s, e) => ExecuteReport());

            // ===== Grid =====
            _gridControl = new GridControl { Dock = DockStyle.Fill };
            _gridView = new GridView(_gridControl) { Name = "gridViewProfitAnalysis" };
            _gridControl.MainView = _gridView;
            _gridControl.ViewCollection.Add(_gridView);
            ReportContentPanel.Controls.Add(_gridControl);

            SetReportGrid(_gridControl, _gridView);
            // The lookups are filled in the Load handler, after the whole filter bar exists.
            Load += OnFormLoad;
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            LoadFilters();
        }

        #region Filter Loading

        /// <summary>
        /// Fills the three lookups from one database context. Warehouses are active ones limited by
        /// the data scope, categories are active ones of the active company, and customers are all
        /// firms of the active company. Any exception is shown as an error, and the lookups are
        /// left as they were, which is empty on first load.
        /// </summary>
        private void LoadFilters()
        {
            try
            {
                using var context = new SuiteDbContext(MainForm.ConnectionString);

                var warehouses = context.warehouses.Where(w => w.IsActive);
                var scope = MainForm.ActiveDataScope;
                // A null scope, full access or a null allowed-id list means no restriction, so
                // every active warehouse is listed.
                if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds != null)
                {
                    var allowedIds = scope.AllowedWarehouseIds;
                    warehouses = warehouses.Where(w => allowedIds.Contains(w.ID));
                }
                var warehouseList = warehouses.OrderBy(w => w.Name)
                    .Select(w => new { w.ID, w.Name }).ToList();
                _filterWarehouse.Properties.DataSource = warehouseList;
                _filterWarehouse.Properties.DisplayMember = "Name";
                _filterWarehouse.Properties.ValueMember = "ID";

                var companyId = MainForm.ActiveCompanyId;
                var categories = context.categories
                    .Where(c => c.Status && c.CompanyId == companyId)
                    .OrderBy(c => c.Name)
                    .Select(c => new { c.ID, c.Name })
                    .ToList();
                _filterCategory.Properties.DataSource = categories;
                _filterCategory.Properties.DisplayMember = "Name";
                _filterCategory.Properties.ValueMember = "ID";

                var firms = context.firms
                    .Where(f => f.CompanyId == companyId)
                    .OrderBy(f => f.Definition)
                    .Select(f => new { f.ID, f.Definition })
                    .ToList();
                _filterFirm.Properties.DataSource = firms;
                _filterFirm.Properties.DisplayMember = "Definition";
                _filterFirm.Properties.ValueMember = "ID";
            }
            catch (Exception ex)
            {
                // The report can still be run after this error; the empty lookups simply apply no
                // filter.
                ShowError(LanguageManager.T("BaseProcess.OperationError") + "\n" + ex.Message);
            }
        }

        #endregion

        #region Report Execution

        /// <summary>
        /// ConfigureGrid runs before LoadData so the columns bound by field name exist when the new
        /// list is bound. HideLoading sits in finally so the indicator closes even if a query
        /// throws. In that case the exception still leaves the method, and the chart refresh and
        /// no-data message are skipped.
        /// </summary>
        private void ExecuteReport()
        {
            ShowLoading();
            try
            {
                int groupByIndex = _filterGroupBy.SelectedIndex;
                ConfigureGrid(groupByIndex);
                LoadData(groupByIndex);
            }
            finally { HideLoading(); }

            // Called after binding so that UpdateChart sees the list that LoadData just produced.
            RefreshChart();

            if (_gridView.RowCount == 0)
                ShowInfo(LanguageManager.T("Report.NoData"));
        }

        /// <summary>
        /// Runs the report in steps. It filters the sales invoices, then loads their product lines,
        /// the products with their average cost, category links, categories and firms, each as a
        /// separate list or dictionary. It then joins them in memory into per-line sales, cost and
        /// profit, groups them by the selected index and binds the result to the grid.
        /// </summary>
        private void LoadData(int groupByIndex)
        {
            var startDate = _filterStartDate.DateTime.Date;
            // Moves the end to the last second of the chosen day, so a chosen day D becomes D
            // 23:59:59 and invoices dated on D are included.
            var endDate = _filterEndDate.DateTime.Date.AddDays(1).AddSeconds(-1);
            var warehouseId = GetNullableInt(_filterWarehouse.EditValue);
            var categoryId = GetNullableInt(_filterCategory.EditValue);
            var firmId = GetNullableInt(_filterFirm.EditValue);
            int topN = Convert.ToInt32(_filterTopN.Value);

            using var context = new SuiteDbContext(MainForm.ConnectionString);
            // A null currency id applies no currency filter; otherwise only invoices whose
            // Currency equals it are kept.
            var selectedCurrencyId = GetSelectedCurrencyId(_filterCurrency);

            // 1. Satış faturalarını filtrele
            var activeCompany = MainForm.ActiveCompanyId;
            // Both ends of the date range are inclusive, and the company and sales-type conditions
            // always apply before the optional filters below.
            var invoiceQuery = context.invoices
                .Where(inv => inv.CompanyId == activeCompany && SalesTypes.Contains(inv.InvoiceType) &&
                           inv.InvoiceDate >= startDate && inv.InvoiceDate <= endDate);

            if (warehouseId.HasValue)
                invoiceQuery = invoiceQuery.Where(inv => inv.WarehouseId == warehouseId.Value);
            if (firmId.HasValue)
                invoiceQuery = invoiceQuery.Where(inv => inv.FirmId == firmId.Value);
            if (selectedCurrencyId.HasValue)
                invoiceQuery = invoiceQuery.Where(inv => inv.Currency == selectedCurrencyId.Value);

            // Veri kapsamı: izinli depolar dışındaki faturaları dışarıda bırak.
            var scope = MainForm.ActiveDataScope;
            // This scope check is added on top of any warehouse chosen in the filter. When the
            // scope restricts, invoices with no warehouse are dropped as well as those outside the
            // allowed ids.
            if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds != null)
            {
                var allowedIds = scope.AllowedWarehouseIds;
                invoiceQuery = invoiceQuery.Where(inv => inv.WarehouseId != null && allowedIds.Contains(inv.WarehouseId.Value));
            }

            // 2. Hedef para birimi: tutarlar her zaman şirket para birimine çevrilir.
            bool convertToBase = true;
            // If the company is not found or has no currency code, the code falls back to "TRY",
            // and every converted amount is expressed in it.
            var company = context.companies.Find(MainForm.ActiveCompanyId);
            string baseCurrencyCode = company?.CurrencyCode ?? "TRY";
            // Maps fixed-definition Id to currency Code for active, undeleted entries of type 3.
            // Since convertToBase is set to true above, this lookup is always built.
            var currencyLookup = convertToBase
                ? context.fixedDefinitions
                    .Where(fd => fd.Type == 3 && fd.IsActive && !fd.IsDeleted)
                    .ToDictionary(fd => fd.Id, fd => fd.Code)
                : null;
            // One cache for the whole run, handed to every ConvertToBase call made while building
            // the lines.
            var rateCache = new Dictionary<string, decimal>();

            // Only the five invoice fields used later are fetched, and the list is materialized
            // here so the steps below can look invoices up by id in memory.
            var invoices = invoiceQuery
                .Select(inv => new
                {
                    inv.ID,
                    inv.InvoiceDate,
                    inv.FirmId,
                    inv.Currency,
                    inv.ExchangeRate
                })
                .ToList();

            // These ids drive a Contains filter on the details, so lines are loaded only for
            // invoices that passed every filter above; an empty list yields no lines.
            var invoiceIds = invoices.Select(x => x.ID).ToList();

            // 2. İlgili fatura detaylarını getir (ürün faturası satırları)
            var detailQuery = context.invoiceDetails
                .Where(d => invoiceIds.Contains(d.InvoiceId) && d.ItemType == 1 && d.ProductId != null);

            // Only rows with ItemType 1 and a product id are kept, so every remaining line has a
            // non-null ProductId.
            var invoiceDetails = detailQuery
                .Select(d => new
                {
                    d.InvoiceId,
                    d.ProductId,
                    d.Quantity,
                    d.UnitPrice
                })
                .ToList();

            // 3. Ürün ID'lerini topla
            var productIds = invoiceDetails
                .Select(d => d.ProductId.Value)
                .Distinct()
                .ToList();

            // 4. Ürünleri ve ortalama maliyetlerini getir
            var productQuery = context.products
                .Where(p => productIds.Contains(p.ID));

            // Kategori filtresi
            if (categoryId.HasValue)
            {
                // A product linked to the chosen category through any of its category links passes
                // this filter.
                var catProductIds = context.productCategories
                    .Where(pc => pc.CategoryId == categoryId.Value)
                    .Select(pc => pc.ProductId)
                    .ToList();
                productQuery = productQuery.Where(p => catProductIds.Contains(p.ID));
            }

            // Only products that passed the category filter end up here; AverageCost may be null
            // and is counted as 0 when the cost is computed.
            var productLookup = productQuery
                .Select(p => new
                {
                    p.ID,
                    p.Code,
                    p.Name,
                    AverageCost = p.AverageCost
                })
                .ToDictionary(p => p.ID);

            // Kategori filtresi varsa, sadece filtrelenmiş ürünlerin fatura detaylarını al
            if (categoryId.HasValue)
            {
                // Drops lines whose product fell out of the category filter. The enrichment step
                // below also skips lines whose product has no entry in productLookup.
                var validProductIds = productLookup.Keys.ToHashSet();
                invoiceDetails = invoiceDetails
                    .Where(d => d.ProductId.HasValue && validProductIds.Contains(d.ProductId.Value))
                    .ToList();
            }

            // 5. Ürünlere ait kategorileri getir (Group By Category için)
            var validProductIds2 = productLookup.Keys.ToList();
            // Each product is mapped to one category, the first link in its group, so a product
            // with several links is counted under only one category. Products with no link are
            // absent here and get category 0 later.
            var productCategoryMap = context.productCategories
                .Where(pc => validProductIds2.Contains(pc.ProductId))
                .GroupBy(pc => pc.ProductId)
                .ToDictionary(g => g.Key, g => g.First().CategoryId);

            // Limited to the active company, so a category id from another company, or 0, has no
            // entry and is shown as "-".
            var categoryIds = productCategoryMap.Values.Distinct().ToList();
            var activeCompanyId = MainForm.ActiveCompanyId;
            var categoryLookup = context.categories
                .Where(c => categoryIds.Contains(c.ID) && c.CompanyId == activeCompanyId)
                .Select(c => new { c.ID, c.Name })
                .ToDictionary(c => c.ID);

            // 6. Firma bilgilerini getir
            var firmIds = invoices
                .Where(x => x.FirmId.HasValue)
                .Select(x => x.FirmId.Value)
                .Distinct()
                .ToList();

            // Also limited to the active company; a firm missing here is shown as "-" in the
            // customer grouping.
            var firmLookup = context.firms
                .Where(f => firmIds.Contains(f.ID) && f.CompanyId == activeCompanyId)
                .Select(f => new { f.ID, f.Code, f.Definition })
                .ToDictionary(f => f.ID);

            // 7. Faturaları lookup'a al
            var invoiceMap = invoices.ToDictionary(x => x.ID);

            // 3. Fatura detaylarını ürün bilgileriyle zenginleştir
            var enrichedData = invoiceDetails
                .Where(d => d.ProductId.HasValue && productLookup.ContainsKey(d.ProductId.Value))
                .Select(d =>
                {
                    // Every detail's InvoiceId came from invoiceIds, so the indexer always finds
                    // the invoice.
                    var inv = invoiceMap[d.InvoiceId];
                    var prod = productLookup[d.ProductId.Value];
                    // The stored unit price is used as-is unless the invoice has a currency id. An
                    // id missing from currencyLookup falls back to the base code, and a code equal
                    // to the base code (case-insensitive) also means no conversion. Otherwise
                    // ConvertToBase gets the invoice's exchange rate and date.
                    decimal unitPriceBase = d.UnitPrice;
                    if (convertToBase && inv.Currency.HasValue && currencyLookup != null)
                    {
                        var code = currencyLookup.ContainsKey(inv.Currency.Value)
                            ? currencyLookup[inv.Currency.Value]
                            : baseCurrencyCode;
                        if (!string.Equals(code, baseCurrencyCode, StringComparison.OrdinalIgnoreCase))
                            unitPriceBase = ConvertToBase(d.UnitPrice, code, baseCurrencyCode, inv.ExchangeRate, inv.InvoiceDate, rateCache, context);
                    }
                    // Sales uses the converted price and cost uses the stored average cost. For
                    // example, quantity 10, unit price 15 and average cost 12 give sales 150, cost
                    // 120 and profit 30.
                    var salesAmount = d.Quantity * unitPriceBase;
                    var costAmount = d.Quantity * (prod.AverageCost ?? 0);
                    // Lines whose product has no category link get 0 and fall into one shared
                    // category group.
                    var categoryId2 = productCategoryMap.ContainsKey(d.ProductId.Value)
                        ? productCategoryMap[d.ProductId.Value]
                        : 0;

                    return new
                    {
                        inv.InvoiceDate,
                        inv.FirmId,
                        d.ProductId,
                        ProductCode = prod.Code,
                        ProductName = prod.Name,
                        CategoryId = categoryId2,
                        d.Quantity,
                        SalesAmount = salesAmount,
                        CostAmount = costAmount,
                        Profit = salesAmount - costAmount
                    };
                })
                .ToList();

            // 4. Gruplama ve sonuç hesaplama
            List<ProfitAnalysisRow> results;

            // Every case sums quantity, sales, cost and profit per group. The margin is profit /
            // sales × 100, so sales 150 and profit 30 give 20; it is 0 when sales are zero or
            // negative. An index of -1 (nothing selected) falls through to the period grouping.
            switch (groupByIndex)
            {
                case 0: // Product
                    // The code and name come from the group's first line; a null value shows "-".
                    // Rows are sorted by profit, highest first, so Top N keeps the most profitable
                    // products.
                    results = enrichedData
                        .GroupBy(x => x.ProductId)
                        .Select(g => new ProfitAnalysisRow
                        {
                            GroupKey1 = g.First().ProductCode ?? "-",
                            GroupKey2 = g.First().ProductName ?? "-",
                            SalesQty = g.Sum(x => x.Quantity),
                            SalesAmount = g.Sum(x => x.SalesAmount),
                            CostAmount = g.Sum(x => x.CostAmount),
                            Profit = g.Sum(x => x.Profit),
                            ProfitMargin = g.Sum(x => x.SalesAmount) > 0
                                ? (g.Sum(x => x.Profit) / g.Sum(x => x.SalesAmount) * 100)
                                : 0
                        })
                        .OrderByDescending(x => x.Profit)
                        .ToList();
                    break;

                case 1: // Customer
                    // Lines whose invoice has no firm are left out, so totals here can be lower
                    // than in the other groupings.
                    results = enrichedData
                        .Where(x => x.FirmId.HasValue)
                        .GroupBy(x => x.FirmId.Value)
                        .Select(g =>
                        {
                            // A firm missing from firmLookup gives null, and both group keys then
                            // show "-".
                            var firm = firmLookup.ContainsKey(g.Key) ? firmLookup[g.Key] : null;
                            return new ProfitAnalysisRow
                            {
                                GroupKey1 = firm?.Code ?? "-",
                                GroupKey2 = firm?.Definition ?? "-",
                                SalesQty = g.Sum(x => x.Quantity),
                                SalesAmount = g.Sum(x => x.SalesAmount),
                                CostAmount = g.Sum(x => x.CostAmount),
                                Profit = g.Sum(x => x.Profit),
                                ProfitMargin = g.Sum(x => x.SalesAmount) > 0
                                    ? (g.Sum(x => x.Profit) / g.Sum(x => x.SalesAmount) * 100)
                                    : 0
                            };
                        })
                        .OrderByDescending(x => x.Profit)
                        .ToList();
                    break;

                case 2: // Category
                    // GroupKey2 is left empty, which makes UpdateChart label each point with the
                    // category name.
                    results = enrichedData
                        .GroupBy(x => x.CategoryId)
                        .Select(g =>
                        {
                            var cat = categoryLookup.ContainsKey(g.Key) ? categoryLookup[g.Key] : null;
                            return new ProfitAnalysisRow
                            {
                                GroupKey1 = cat?.Name ?? "-",
                                GroupKey2 = "",
                                SalesQty = g.Sum(x => x.Quantity),
                                SalesAmount = g.Sum(x => x.SalesAmount),
                                CostAmount = g.Sum(x => x.CostAmount),
                                Profit = g.Sum(x => x.Profit),
                                ProfitMargin = g.Sum(x => x.SalesAmount) > 0
                                    ? (g.Sum(x => x.Profit) / g.Sum(x => x.SalesAmount) * 100)
                                    : 0
                            };
                        })
                        .OrderByDescending(x => x.Profit)
                        .ToList();
                    break;

                case 3: // Period
                default:
                    // Groups are ordered by year and then month before projection, so rows run
                    // chronologically and Top N keeps the earliest months. The month is
                    // zero-padded, so 3 becomes "03".
                    results = enrichedData
                        .GroupBy(x => new { x.InvoiceDate.Year, x.InvoiceDate.Month })
                        .OrderBy(g => g.Key.Year)
                        .ThenBy(g => g.Key.Month)
                        .Select(g => new ProfitAnalysisRow
                        {
                            GroupKey1 = g.Key.Year.ToString(),
                            GroupKey2 = g.Key.Month.ToString("D2"),
                            SalesQty = g.Sum(x => x.Quantity),
                            SalesAmount = g.Sum(x => x.SalesAmount),
                            CostAmount = g.Sum(x => x.CostAmount),
                            Profit = g.Sum(x => x.Profit),
                            ProfitMargin = g.Sum(x => x.SalesAmount) > 0
                                ? (g.Sum(x => x.Profit) / g.Sum(x => x.SalesAmount) * 100)
                                : 0
                        })
                        .ToList();
                    break;
            }

            // Top N filtresi
            if (topN > 0 && results.Count > topN)
                results = results.Take(topN).ToList();

            // Top N has already been applied to the sorted list above. A new BindingList is bound
            // on each run, and UpdateChart casts DataSource back to this exact type, so binding
            // any other type leaves the chart empty.
            _gridControl.DataSource = new BindingList<ProfitAnalysisRow>(results);
        }

        #endregion

        #region Grid Configuration

        /// <summary>
        /// Rebuilds every column on each run, because the first two columns change caption and
        /// visibility with the grouping. Field names must match ProfitAnalysisRow property names,
        /// or the cells stay empty.
        /// </summary>
        private void ConfigureGrid(int groupByIndex)
        {
            _gridView.Columns.Clear();
            _gridView.OptionsBehavior.Editable = false;
            _gridView.OptionsBehavior.ReadOnly = true;
            _gridView.OptionsView.ShowGroupPanel = false;
            _gridView.OptionsView.ShowIndicator = false;
            _gridView.OptionsView.ColumnAutoWidth = false;
            // The footer shows the sums set up by AddNumericColumn; the auto filter row lets users
            // narrow the rows shown.
            _gridView.OptionsView.ShowAutoFilterRow = true;
            _gridView.OptionsView.ShowFooter = true;

            // Grup sütunları (groupByIndex'e göre dinamik)
            string groupCol1Caption, groupCol2Caption;
            bool showCol2 = true;
            // Only the category grouping has a single key, so it hides the second column and
            // widens the first to 250.
            switch (groupByIndex)
            {
                case 0: // Product
                    groupCol1Caption = LanguageManager.T("Report.ProfitAnalysis.ProductCode");
                    groupCol2Caption = LanguageManager.T("Report.ProfitAnalysis.ProductName");
                    break;
                case 1: // Customer
                    groupCol1Caption = LanguageManager.T("Report.ProfitAnalysis.CustomerCode");
                    groupCol2Caption = LanguageManager.T("Report.ProfitAnalysis.CustomerName");
                    break;
                case 2: // Category
                    groupCol1Caption = LanguageManager.T("Report.ProfitAnalysis.CategoryName");
                    groupCol2Caption = "";
                    showCol2 = false;
                    break;
                default: // Period
                    groupCol1Caption = LanguageManager.T("Report.ProfitAnalysis.Year");
                    groupCol2Caption = LanguageManager.T("Report.ProfitAnalysis.Month");
                    break;
            }

            var c1 = _gridView.Columns.AddVisible("GroupKey1", groupCol1Caption);
            c1.Width = groupByIndex == 2 ? 250 : 120;

            if (showCol2)
            {
                var c2 = _gridView.Columns.AddVisible("GroupKey2", groupCol2Caption);
                c2.Width = 250;
            }

            // Sayısal sütunlar sağa yaslı
            var colQty = _gridView.Columns.AddVisible("SalesQty", LanguageManager.T("Report.ProfitAnalysis.SalesQty"));
            // Quantity uses the same N2 format as the amounts but gets no footer sum.
            colQty.DisplayFormat.FormatType = FormatType.Numeric;
            colQty.DisplayFormat.FormatString = "N2";
            colQty.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            colQty.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            colQty.Width = 100;

            AddNumericColumn("SalesAmount", LanguageManager.T("Report.ProfitAnalysis.SalesAmount"));
            AddNumericColumn("CostAmount", LanguageManager.T("Report.ProfitAnalysis.CostAmount"));
            AddNumericColumn("Profit", LanguageManager.T("Report.ProfitAnalysis.Profit"));

            // The margin shows one decimal and has no footer summary.
            var colMargin = _gridView.Columns.AddVisible("ProfitMargin", LanguageManager.T("Report.ProfitAnalysis.ProfitMargin"));
            colMargin.DisplayFormat.FormatType = FormatType.Numeric;
            colMargin.DisplayFormat.FormatString = "N1";
            colMargin.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            colMargin.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            colMargin.Width = 100;

            // RowCellStyle event: karlılık rengi
            _gridView.RowCellStyle -= GridView_RowCellStyle;
            // Removing the handler first keeps it attached only once, even though ConfigureGrid
            // runs on every report execution.
            _gridView.RowCellStyle += GridView_RowCellStyle;
        }

        /// <summary>
        /// Colors only the Profit and ProfitMargin cells. Profit above zero is green, below zero
        /// red, and exactly zero keeps the default style. Margin is green from 20, gold from 10,
        /// orange from 0 and red below, so 15.3 shows gold and -2 shows red.
        /// </summary>
        private void GridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            var row = _gridView.GetRow(e.RowHandle) as ProfitAnalysisRow;
            if (row == null) return;

            if (e.Column.FieldName == "Profit")
            {
                if (row.Profit > 0)
                {
                    e.Appearance.ForeColor = Color.FromArgb(34, 139, 34); // Yeşil
                    e.Appearance.Font = new Font("Tahoma", 8.5f, FontStyle.Bold);
                }
                else if (row.Profit < 0)
                {
                    e.Appearance.ForeColor = Color.Firebrick; // Kırmızı
                    e.Appearance.Font = new Font("Tahoma", 8.5f, FontStyle.Bold);
                }
            }

            if (e.Column.FieldName == "ProfitMargin")
            {
                e.Appearance.Font = new Font("Tahoma", 8.5f, FontStyle.Bold);
                if (row.ProfitMargin >= 20)
                    e.Appearance.ForeColor = Color.FromArgb(34, 139, 34); // Yüksek karlılık - Yeşil
                else if (row.ProfitMargin >= 10)
                    e.Appearance.ForeColor = Color.FromArgb(184, 134, 11); // Orta - Altın
                else if (row.ProfitMargin >= 0)
                    e.Appearance.ForeColor = Color.DarkOrange; // Düşük - Turuncu
                else
                    e.Appearance.ForeColor = Color.Firebrick; // Negatif - Kırmızı
            }
        }

        /// <summary>
        /// Money columns share the N2 format, right alignment, width 130 and a footer sum over the
        /// bound rows.
        /// </summary>
        private void AddNumericColumn(string fieldName, string caption)
        {
            var col = _gridView.Columns.AddVisible(fieldName, caption);
            col.DisplayFormat.FormatType = FormatType.Numeric;
            col.DisplayFormat.FormatString = "N2";
            col.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far; // Sağa yasla
            col.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far; // Başlığı da sağa yasla
            col.Width = 130;
            col.SummaryItem.SummaryType = SummaryItemType.Sum;
            col.SummaryItem.DisplayFormat = "{0:N2}";
        }

        /// <summary>
        /// An unset lookup gives null here, which LoadData reads as no filter; any other value goes
        /// through Convert.ToInt32.
        /// </summary>
        private static int? GetNullableInt(object value)
        {
            if (value == null || value == DBNull.Value) return null;
            return Convert.ToInt32(value);
        }

        #endregion

        #region Chart Support

        /// <summary>
        /// Returns without clearing anything if the chart has fewer than three series. Otherwise it
        /// clears all points and adds one point per grid row to series 0 (sales), 1 (cost) and 2
        /// (profit), with decimals cast to double.
        /// </summary>
        protected override void UpdateChart(ChartControl chart)
        {
            if (chart.Series.Count < 3) return;

            foreach (Series series in chart.Series)
                series.Points.Clear();

            var data = _gridControl.DataSource as BindingList<ProfitAnalysisRow>;
            if (data == null || data.Count == 0) return;

            foreach (var row in data)
            {
                // Uses GroupKey2 when present, cut to 20 characters plus "..." when longer, so a
                // 25-character product name shows its first 20 characters. For the period grouping
                // the label is the two-digit month, and for categories it is the category name.
                string label = !string.IsNullOrEmpty(row.GroupKey2)
                    ? (row.GroupKey2.Length > 20 ? row.GroupKey2.Substring(0, 20) + "..." : row.GroupKey2)
                    : row.GroupKey1;

                chart.Series[0].Points.Add(new SeriesPoint(label, (double)row.SalesAmount));
                chart.Series[1].Points.Add(new SeriesPoint(label, (double)row.CostAmount));
                chart.Series[2].Points.Add(new SeriesPoint(label, (double)row.Profit));
            }
        }

        #endregion

        #region Filter Values for Favorites

        /// <summary>
        /// Dates are stored as yyyy-MM-dd text, so any time part is lost. Lookup and currency
        /// values are stored as their raw EditValue, which may be null.
        /// </summary>
        protected override Dictionary<string, object> GetFilterValues()
        {
            return new Dictionary<string, object>
            {
                ["StartDate"] = _filterStartDate.DateTime.ToString("yyyy-MM-dd"),
                ["EndDate"] = _filterEndDate.DateTime.ToString("yyyy-MM-dd"),
                ["GroupBy"] = _filterGroupBy.SelectedIndex,
                ["WarehouseId"] = _filterWarehouse.EditValue,
                ["CategoryId"] = _filterCategory.EditValue,
                ["FirmId"] = _filterFirm.EditValue,
                ["TopN"] = _filterTopN.Value,
                ["CurrencyId"] = _filterCurrency.EditValue
            };
        }

        /// <summary>
        /// Missing keys leave the dates, grouping and Top N unchanged, but a missing or null key
        /// clears the warehouse, category, customer and currency filters.
        /// </summary>
        protected override void SetFilterValues(Dictionary<string, object> values)
        {
            if (values.TryGetValue("StartDate", out var sd)) _filterStartDate.DateTime = DateTime.Parse(sd.ToString());
            if (values.TryGetValue("EndDate", out var ed)) _filterEndDate.DateTime = DateTime.Parse(ed.ToString());
            if (values.TryGetValue("GroupBy", out var gb)) _filterGroupBy.SelectedIndex = Convert.ToInt32(gb);
            if (values.TryGetValue("WarehouseId", out var wh) && wh != null) _filterWarehouse.EditValue = Convert.ToInt32(wh); else _filterWarehouse.EditValue = null;
            if (values.TryGetValue("CategoryId", out var catId) && catId != null) _filterCategory.EditValue = Convert.ToInt32(catId); else _filterCategory.EditValue = null;
            if (values.TryGetValue("FirmId", out var fid) && fid != null) _filterFirm.EditValue = Convert.ToInt32(fid); else _filterFirm.EditValue = null;
            if (values.TryGetValue("TopN", out var tn)) _filterTopN.Value = Convert.ToDecimal(tn);
            if (values.TryGetValue("CurrencyId", out var cid) && cid != null) _filterCurrency.EditValue = Convert.ToInt32(cid); else _filterCurrency.EditValue = null;
        }

        #endregion

        #region Report Row Model

        /// <summary>
        /// One grid row per group. GroupKey1 and GroupKey2 hold code and name, category name and an
        /// empty string, or year and month, depending on the grouping. Its property names are
        /// referenced as strings by ConfigureGrid and the RowCellStyle handler, so renaming a
        /// property breaks those columns.
        /// </summary>
        private class ProfitAnalysisRow
        {
            public string GroupKey1 { get; set; }
            public string GroupKey2 { get; set; }
            public decimal SalesQty { get; set; }
            public decimal SalesAmount { get; set; }
            public decimal CostAmount { get; set; }
            public decimal Profit { get; set; }
            public decimal ProfitMargin { get; set; }
        }

        #endregion
    }
}
