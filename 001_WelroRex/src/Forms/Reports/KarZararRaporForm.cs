/*
 * Builds a profit-and-loss report from sales invoices in a date range, optionally narrowed by
 * warehouse, by currency and by the user's allowed warehouses. ExecuteReport first rebuilds the
 * grid columns for the chosen grouping. LoadData then reads invoices, their product lines, product
 * average costs and firm names, converts line prices into the company currency, and binds a list
 * of ProfitRow either per product or per invoice. UpdateChart, the base form's chart hook, copies
 * the bound rows into three chart series. GetFilterValues and SetFilterValues save and restore the
 * filters as a dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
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
    /// Kar-Zarar Raporu - Satış maliyeti vs satış tutarı analizi.
    /// Ürün ortalama maliyeti (AverageCost) + satış faturası detay tutarları birleştirilir.
    /// Ürün bazlı veya fatura bazlı gruplayabilme.
    /// </summary>
    public class KarZararRaporForm : BaseReportForm
    {
        /// <summary>
        /// The filter editors are created by the base form's Add*Filter helpers in the constructor
        /// and are only assigned there; each report run reads their current values.
        /// </summary>
        private DateEdit _filterStartDate;
        private DateEdit _filterEndDate;
        private ComboBoxEdit _filterGroupBy;
        private SearchLookUpEdit _filterWarehouse;
        private SearchLookUpEdit _filterCurrency;

        /// <summary>
        /// One grid serves both groupings: its columns are rebuilt on every run, and its DataSource
        /// holds the BindingList that UpdateChart reads back.
        /// </summary>
        private readonly GridControl _gridControl;
        private readonly GridView _gridView;

        /// <summary>
        /// Returns true so the base form shows its chart panel, which UpdateChart fills.
        /// </summary>
        protected override bool ShowChartPanel => true;

        /// <summary>
        /// Invoice types counted as sales. The invoice query keeps only the types in this array, so
        /// adding a type here widens the report.
        /// </summary>
        private static readonly InvoiceType[] SalesTypes = { InvoiceType.Satis };

        /// <summary>
        /// Filters are added in display order. In the group-by combo, index 0 is per product and
        /// index 1 is per invoice, matching the index checks in LoadData, ConfigureGrid and
        /// UpdateChart.
        /// </summary>
        public KarZararRaporForm()
        {
            Width = 1200;
            Height = 750;

            SetReportTitle(LanguageManager.T("Report.ProfitLoss.Title"));

            AddFilterHeader(LanguageManager.T("Report.ProfitLoss.Title"));
            // Defaults to the first day of the current year, and the end date defaults to today.
            _filterStartDate = AddDateFilter(LanguageManager.T("Report.StartDate"), new DateTime(DateTime.Now.Year, 1, 1));
            _filterEndDate = AddDateFilter(LanguageManager.T("Report.EndDate"), DateTime.Now);
            _filterGroupBy = AddComboFilter(LanguageManager.T("Report.GroupBy"),
                new[] { LanguageManager.T("Report.GroupByProduct"), LanguageManager.T("Report.ProfitLoss.GroupByInvoice") }, 0);
            // The data source starts as null. LoadFilters fills it on Load with warehouse rows
            // that show Name and use ID as the value.
            _filterWarehouse = AddSearchLookupFilter(LanguageManager.T("Report.Warehouse"), null, "Name", "ID");
            _filterCurrency = AddCurrencyFilter();
            AddFilterSeparator();
            AddExecuteButton(LanguageManager.T("Report.Generate"), (s, e) => ExecuteReport());

            _gridControl = new GridControl { Dock = DockStyle.Fill };
            // The view is set as MainView and also added to ViewCollection, so the grid both owns
            // it and displays it.
            _gridView = new GridView(_gridControl) { Name = "gridViewProfitLoss" };
            _gridControl.MainView = _gridView;
            _gridControl.ViewCollection.Add(_gridView);

            ReportContentPanel.Controls.Add(_gridControl);
            SetReportGrid(_gridControl, _gridView);

            // Warehouse choices are loaded when the form's Load event fires rather than in the
            // constructor.
            Load += OnFormLoad;
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            LoadFilters();
        }

        /// <summary>
        /// Fills the warehouse lookup with active warehouses sorted by name. If the active data
        /// scope lacks full access and has an allowed list, only those IDs are offered; a null
        /// scope or a null list means no restriction. Any exception is shown as an error and leaves
        /// the lookup without data.
        /// </summary>
        private void LoadFilters()
        {
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var warehouses = context.warehouses.Where(w => w.IsActive);
                    var scope = MainForm.ActiveDataScope;
                    if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds != null)
                    {
                        var allowedIds = scope.AllowedWarehouseIds;
                        warehouses = warehouses.Where(w => allowedIds.Contains(w.ID));
                    }
                    var warehouseData = warehouses.OrderBy(w => w.Name)
                        .Select(w => new { w.ID, w.Name }).ToList();
                    _filterWarehouse.Properties.DataSource = warehouseData;
                    _filterWarehouse.Properties.DisplayMember = "Name";
                    _filterWarehouse.Properties.ValueMember = "ID";
                }
            }
            catch (Exception ex)
            {
                ShowError(LanguageManager.T("BaseProcess.OperationError") + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// Columns are configured before data is bound, so their field names match the ProfitRow
        /// properties filled for the chosen grouping. The chart is refreshed last, from the bound
        /// rows. HideLoading sits in finally so the indicator closes even when the query throws;
        /// the exception itself is not caught here.
        /// </summary>
        private void ExecuteReport()
        {
            ShowLoading();
            try
            {
                var groupByIndex = _filterGroupBy.SelectedIndex;
                ConfigureGrid(groupByIndex);
                LoadData(groupByIndex);
                RefreshChart();
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Runs the whole query pipeline in one context: filtered invoices, then their product
        /// lines, price conversion into the company currency, lookups for products and firms, and
        /// finally grouping into ProfitRow objects bound to the grid. Profit is the sales amount
        /// minus quantity times the product's current AverageCost.
        /// </summary>
        private void LoadData(int groupByIndex)
        {
            var startDate = _filterStartDate.DateTime.Date;
            // Makes the end date inclusive: midnight of the chosen day becomes 23:59:59 of that
            // day, so invoices dated during that last day are kept.
            var endDate = _filterEndDate.DateTime.Date.AddDays(1).AddSeconds(-1);
            // A null or DBNull lookup value means all warehouses.
            var warehouseId = _filterWarehouse.EditValue != null && _filterWarehouse.EditValue != DBNull.Value
                ? Convert.ToInt32(_filterWarehouse.EditValue)
                : (int?)null;

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var selectedCurrencyId = GetSelectedCurrencyId(_filterCurrency);

                // 1) Satış faturalarını getir
                var invoicesQuery = context.invoices
                    .Where(inv => SalesTypes.Contains(inv.InvoiceType) && inv.InvoiceDate >= startDate && inv.InvoiceDate <= endDate);
                if (warehouseId.HasValue)
                    invoicesQuery = invoicesQuery.Where(inv => inv.WarehouseId == warehouseId.Value);
                // Filters on the invoice's currency id, so with a currency chosen only invoices
                // issued in that currency are summed.
                if (selectedCurrencyId.HasValue)
                    invoicesQuery = invoicesQuery.Where(inv => inv.Currency == selectedCurrencyId.Value);

                var scope = MainForm.ActiveDataScope;
                // Same scope rule as in LoadFilters. When restricted, invoices with no warehouse
                // are excluded as well.
                if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds != null)
                {
                    var allowedIds = scope.AllowedWarehouseIds;
                    invoicesQuery = invoicesQuery.Where(inv => inv.WarehouseId != null && allowedIds.Contains((int)inv.WarehouseId));
                }

                // Firma para birimi bazlı toplama icin para birimi dönüşüm bilgileri
                var convertToBase = true;
                // Maps active, non-deleted fixed definitions of type 3 from Id to Code. An
                // invoice's Currency id is looked up here to get the code compared with the
                // company code.
                var currencyLookup = convertToBase
                    ? context.fixedDefinitions
                        .Where(fd => fd.Type == 3 && fd.IsActive && !fd.IsDeleted)
                        .ToDictionary(fd => fd.Id, fd => fd.Code)
                    : null;
                // Company currency code, falling back to "TRY" when the active company is not
                // found or has no code.
                var baseCurrencyCode = context.companies.Find(MainForm.ActiveCompanyId)?.CurrencyCode ?? "TRY";
                // Shared by all lines in this run and passed to every ConvertToBase call.
                var rateCache = new Dictionary<string, decimal>();

                var invoices = invoicesQuery
                    .Select(inv => new { inv.ID, inv.InvoiceNumber, inv.InvoiceDate, inv.FirmId, inv.Currency, inv.ExchangeRate })
                    .ToList();

                // The id list is materialized so the detail query can filter on it with Contains.
                var invoiceIds = invoices.Select(x => x.ID).ToList();

                // 2) Satış fatura detayları (ürün bazlı)
                var details = context.invoiceDetails
                    .Where(d => invoiceIds.Contains(d.InvoiceId) && d.ItemType == 1 && d.ProductId.HasValue)
                    .Select(d => new { d.InvoiceId, d.ProductId, d.Quantity, d.UnitPrice })
                    .ToList();

                // Para birimi dönüşümü — toplamadan once birim fiyati fatura para biriminden firma para birimine cevir
                if (convertToBase)
                {
                    // For each line, its invoice is found in the in-memory list. Only the unit
                    // price changes; quantity and ids are carried over. Lines whose invoice has no
                    // currency keep their price, and so do lines whose currency id is not in the
                    // lookup, since it is treated as the company currency. The projection repeats
                    // the original property names and types, which gives the same anonymous type,
                    // so the result can be assigned back to details.
                    details = details.Select(d =>
                    {
                        var inv = invoices.Find(x => x.ID == d.InvoiceId);
                        decimal convertedPrice = d.UnitPrice;
                        if (inv != null && inv.Currency.HasValue && currencyLookup != null)
                        {
                            var invoiceCurrencyCode = currencyLookup.ContainsKey(inv.Currency.Value)
                                ? currencyLookup[inv.Currency.Value]
                                : baseCurrencyCode;
                            // The comparison ignores case, so codes differing only in letter case
                            // count as the company currency and skip conversion.
                            if (!string.Equals(invoiceCurrencyCode, baseCurrencyCode, StringComparison.OrdinalIgnoreCase))
                            {
                                convertedPrice = ConvertToBase(d.UnitPrice, invoiceCurrencyCode, baseCurrencyCode,
                                    inv.ExchangeRate, inv.InvoiceDate, rateCache, context);
                            }
                        }
                        return new { d.InvoiceId, d.ProductId, d.Quantity, UnitPrice = convertedPrice };
                    }).ToList();
                }

                // 3) Ürünler (AverageCost)
                var productIds = details.Select(d => d.ProductId.Value).Distinct().ToList();
                // Keyed by product ID. Products missing here show "-" in the product grouping and
                // add zero cost.
                var productLookup = context.products
                    .Where(p => productIds.Contains(p.ID))
                    .Select(p => new { p.ID, p.Code, p.Name, p.AverageCost })
                    .ToDictionary(p => p.ID);

                // 4) Cariler
                var firmIds = invoices.Where(x => x.FirmId.HasValue).Select(x => x.FirmId.Value).Distinct().ToList();
                var companyId = MainForm.ActiveCompanyId;
                // Only firms of the active company are looked up. An invoice whose firm belongs
                // elsewhere, or has no firm, shows "-".
                var firmLookup = context.firms
                    .Where(f => firmIds.Contains(f.ID) && f.CompanyId == companyId)
                    .Select(f => new { f.ID, f.Definition })
                    .ToDictionary(f => f.ID);

                // Invoice lookup by ID, used by the per-invoice grouping for number, date and
                // firm.
                var invoiceMap = invoices.ToDictionary(x => x.ID);

                // Index 0 groups by product; any other index groups by invoice.
                if (groupByIndex == 0)
                {
                    // ===== ÜRÜN BAZLI: Ürün bazlı gruplama =====
                    var results = details
                        .Where(d => d.ProductId.HasValue)
                        .GroupBy(d => d.ProductId.Value)
                        .Select(g =>
                        {
                            var product = productLookup.ContainsKey(g.Key) ? productLookup[g.Key] : null;
                            var salesQty = g.Sum(x => x.Quantity);
                            var salesAmount = g.Sum(x => x.Quantity * x.UnitPrice);
                            // A missing product or a null AverageCost counts as zero cost, so the
                            // whole sales amount appears as profit.
                            var avgCost = product?.AverageCost ?? 0m;
                            var costAmount = g.Sum(x => x.Quantity * avgCost);
                            var profit = salesAmount - costAmount;
                            // Margin is a percentage of sales. It is 0 when sales are zero or
                            // negative, which avoids dividing by zero.
                            var margin = salesAmount > 0 ? (profit / salesAmount * 100) : 0;

                            return new ProfitRow
                            {
                                ProductCode = product?.Code ?? "-",
                                ProductName = product?.Name ?? "-",
                                SalesQty = salesQty,
                                SalesAmount = salesAmount,
                                CostAmount = costAmount,
                                Profit = profit,
                                ProfitMargin = margin
                            };
                        })
                        .OrderByDescending(x => x.Profit)
                        .ToList();

                    // Bound as BindingList<ProfitRow>; UpdateChart casts the DataSource back to
                    // that exact type.
                    _gridControl.DataSource = new BindingList<ProfitRow>(results);
                    if (results.Count == 0)
                        ShowInfo(LanguageManager.T("Report.NoData"));
                }
                else
                {
                    // ===== FATURA BAZLI: Fatura bazlı gruplama =====
                    var results = details
                        .GroupBy(d => d.InvoiceId)
                        .Select(g =>
                        {
                            // Fallbacks of "-" and DateTime.MinValue cover an invoice id not found
                            // in the map.
                            var inv = invoiceMap.ContainsKey(g.Key) ? invoiceMap[g.Key] : null;
                            var firmName = "-";
                            if (inv != null && inv.FirmId.HasValue && firmLookup.ContainsKey(inv.FirmId.Value))
                                firmName = firmLookup[inv.FirmId.Value].Definition;

                            var salesAmount = g.Sum(x => x.Quantity * x.UnitPrice);
                            // Cost is summed per line using each line's own product cost, so an
                            // invoice with mixed products is costed correctly. Lines without a
                            // known product add zero.
                            var costAmount = g.Sum(x =>
                                x.ProductId.HasValue && productLookup.ContainsKey(x.ProductId.Value)
                                    ? x.Quantity * (productLookup[x.ProductId.Value].AverageCost ?? 0)
                                    : 0);
                            var profit = salesAmount - costAmount;
                            // Same margin rule as the product grouping: profit over sales times
                            // 100, or 0 when sales are not positive.
                            var margin = salesAmount > 0 ? (profit / salesAmount * 100) : 0;

                            return new ProfitRow
                            {
                                InvoiceNo = inv?.InvoiceNumber ?? "-",
                                InvoiceDate = inv?.InvoiceDate ?? DateTime.MinValue,
                                FirmName = firmName,
                                SalesAmount = salesAmount,
                                CostAmount = costAmount,
                                Profit = profit,
                                ProfitMargin = margin
                            };
                        })
                        .OrderByDescending(x => x.Profit)
                        .ToList();

                    _gridControl.DataSource = new BindingList<ProfitRow>(results);
                    if (results.Count == 0)
                        ShowInfo(LanguageManager.T("Report.NoData"));
                }
            }
        }

        /// <summary>
        /// Clears the columns and re-adds them for the chosen grouping. Field names must match the
        /// ProfitRow property names or the cells stay empty. The grid is read-only and shows an
        /// auto-filter row and a footer. Footer sums come only from columns added through
        /// AddNumericColumn, so SalesQty and ProfitMargin have no total.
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

            // Index 0 adds the product columns, matching the grouping chosen in LoadData.
            if (groupByIndex == 0)
            {
                // ===== ÜRÜN BAZLI GRID KOLONLARI =====
                _gridView.Columns.AddVisible("ProductCode", LanguageManager.T("Report.ProfitLoss.ProductCode")).Width = 100;
                _gridView.Columns.AddVisible("ProductName", LanguageManager.T("Report.ProfitLoss.ProductName")).Width = 250;

                var colQty = _gridView.Columns.AddVisible("SalesQty", LanguageManager.T("Report.ProfitLoss.SalesQty"));
                colQty.DisplayFormat.FormatType = FormatType.Numeric;
                colQty.DisplayFormat.FormatString = "N2";
                colQty.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
                colQty.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
                colQty.Width = 100;

                AddNumericColumn("SalesAmount", LanguageManager.T("Report.ProfitLoss.SalesAmount"));
                AddNumericColumn("CostAmount", LanguageManager.T("Report.ProfitLoss.CostAmount"));
                AddNumericColumn("Profit", LanguageManager.T("Report.ProfitLoss.Profit"));

                var colMargin = _gridView.Columns.AddVisible("ProfitMargin", LanguageManager.T("Report.ProfitLoss.ProfitMargin"));
                colMargin.DisplayFormat.FormatType = FormatType.Numeric;
                colMargin.DisplayFormat.FormatString = "N1";
                colMargin.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
                colMargin.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
                colMargin.Width = 90;
            }
            else
            {
                // ===== FATURA BAZLI GRID KOLONLARI =====
                _gridView.Columns.AddVisible("InvoiceNo", LanguageManager.T("Report.ProfitLoss.InvoiceNo")).Width = 130;

                var colDate = _gridView.Columns.AddVisible("InvoiceDate", LanguageManager.T("Report.ProfitLoss.InvoiceDate"));
                colDate.DisplayFormat.FormatType = FormatType.DateTime;
                colDate.DisplayFormat.FormatString = "dd.MM.yyyy";
                colDate.Width = 95;

                _gridView.Columns.AddVisible("FirmName", LanguageManager.T("Report.ProfitLoss.FirmName")).Width = 250;

                AddNumericColumn("SalesAmount", LanguageManager.T("Report.ProfitLoss.SalesAmount"));
                AddNumericColumn("CostAmount", LanguageManager.T("Report.ProfitLoss.CostAmount"));
                AddNumericColumn("Profit", LanguageManager.T("Report.ProfitLoss.Profit"));

                var colMargin = _gridView.Columns.AddVisible("ProfitMargin", LanguageManager.T("Report.ProfitLoss.ProfitMargin"));
                colMargin.DisplayFormat.FormatType = FormatType.Numeric;
                colMargin.DisplayFormat.FormatString = "N1";
                colMargin.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
                colMargin.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
                colMargin.Width = 90;
            }

            // Attaches the handler that colours Profit cells by their sign.
            _gridView.RowCellStyle += GridView_RowCellStyle;
        }

        /// <summary>
        /// Styles only the Profit column: positive values are bold SeaGreen, negative values are
        /// bold Firebrick, and zero keeps the default look.
        /// </summary>
        private void GridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            if (e.Column?.FieldName != "Profit") return;

            // GetRow returns null for handles that are not data rows, such as the auto-filter row,
            // and those are skipped.
            var row = _gridView.GetRow(e.RowHandle) as ProfitRow;
            if (row == null) return;

            if (row.Profit > 0)
            {
                e.Appearance.ForeColor = System.Drawing.Color.SeaGreen;
                e.Appearance.Font = new System.Drawing.Font("Tahoma", 8.5f, System.Drawing.FontStyle.Bold);
            }
            else if (row.Profit < 0)
            {
                e.Appearance.ForeColor = System.Drawing.Color.Firebrick;
                e.Appearance.Font = new System.Drawing.Font("Tahoma", 8.5f, System.Drawing.FontStyle.Bold);
            }
        }

        /// <summary>
        /// Adds a right-aligned column with two decimals and a footer Sum summary in the same
        /// format. It is used for the amount, cost and profit columns of both groupings.
        /// </summary>
        private void AddNumericColumn(string fieldName, string caption)
        {
            var col = _gridView.Columns.AddVisible(fieldName, caption);
            col.DisplayFormat.FormatType = FormatType.Numeric;
            col.DisplayFormat.FormatString = "N2";
            col.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            col.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            col.Width = 130;
            col.SummaryItem.SummaryType = SummaryItemType.Sum;
            col.SummaryItem.DisplayFormat = "{0:N2}";
        }

        /// <summary>
        /// Needs at least three series: series 0 is sales, 1 is cost and 2 is profit. Points are
        /// cleared before the data check, so an empty result leaves an empty chart. Each bound row
        /// adds one point to each series under the same label.
        /// </summary>
        protected override void UpdateChart(ChartControl chart)
        {
            if (chart.Series.Count < 3) return;

            // Tüm serilerin noktalarını temizle
            for (int si = 0; si < chart.Series.Count; si++)
                chart.Series[si].Points.Clear();

            var data = _gridControl.DataSource as BindingList<ProfitRow>;
            if (data == null || data.Count == 0) return;

            var groupByIndex = _filterGroupBy.SelectedIndex;
            foreach (var row in data)
            {
                // The label follows the current group-by selection. A product name longer than 20
                // characters is cut to its first 20 plus "...", so a 25-character name shows 23
                // characters. A null name falls back to the product code; in the invoice grouping
                // the invoice number is used.
                string label = groupByIndex == 0
                    ? (row.ProductName?.Length > 20 ? row.ProductName.Substring(0, 20) + "..." : row.ProductName ?? row.ProductCode)
                    : (row.InvoiceNo ?? "-");

                chart.Series[0].Points.Add(new SeriesPoint(label, (double)row.SalesAmount));
                chart.Series[1].Points.Add(new SeriesPoint(label, (double)row.CostAmount));
                chart.Series[2].Points.Add(new SeriesPoint(label, (double)row.Profit));
            }
        }

        /// <summary>
        /// Dates are stored as yyyy-MM-dd strings, which drops the time part. SetFilterValues
        /// parses them back.
        /// </summary>
        protected override Dictionary<string, object> GetFilterValues()
        {
            return new Dictionary<string, object>
            {
                { "StartDate", _filterStartDate.DateTime.ToString("yyyy-MM-dd") },
                { "EndDate", _filterEndDate.DateTime.ToString("yyyy-MM-dd") },
                { "GroupBy", _filterGroupBy.SelectedIndex },
                { "WarehouseId", _filterWarehouse.EditValue },
                { "CurrencyId", _filterCurrency.EditValue }
            };
        }

        /// <summary>
        /// A missing date or group-by key leaves that editor unchanged. A missing or null warehouse
        /// or currency key clears that editor. DateTime.Parse throws if a stored date string cannot
        /// be parsed.
        /// </summary>
        protected override void SetFilterValues(Dictionary<string, object> values)
        {
            if (values.TryGetValue("StartDate", out var v1)) _filterStartDate.DateTime = DateTime.Parse(v1.ToString());
            if (values.TryGetValue("EndDate", out var v2)) _filterEndDate.DateTime = DateTime.Parse(v2.ToString());
            if (values.TryGetValue("GroupBy", out var v3)) _filterGroupBy.SelectedIndex = Convert.ToInt32(v3);
            if (values.TryGetValue("WarehouseId", out var v4) && v4 != null) _filterWarehouse.EditValue = Convert.ToInt32(v4);
            else _filterWarehouse.EditValue = null;
            if (values.TryGetValue("CurrencyId", out var v5) && v5 != null) _filterCurrency.EditValue = Convert.ToInt32(v5);
            else _filterCurrency.EditValue = null;
        }

        /// <summary>
        /// One row shape serves both groupings. Product rows leave the invoice fields at their
        /// defaults, and invoice rows leave the product fields null and SalesQty at zero. Property
        /// names double as the grid column field names.
        /// </summary>
        private class ProfitRow
        {
            public string ProductCode { get; set; }
            public string ProductName { get; set; }
            public string InvoiceNo { get; set; }
            public string FirmName { get; set; }
            public DateTime InvoiceDate { get; set; }
            public decimal SalesQty { get; set; }
            public decimal SalesAmount { get; set; }
            public decimal CostAmount { get; set; }
            public decimal Profit { get; set; }
            public decimal ProfitMargin { get; set; }
        }
    }
}
