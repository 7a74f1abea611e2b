/*
 * Builds a sales analysis grid from sales invoices, grouped by month, by customer or by product,
 * with an optional comparison against the period just before. The constructor builds the filter
 * panel and the grid. On Load, the warehouse lookup is filled, limited to the warehouses the
 * active data scope allows. Each run calls ConfigureGrid, then LoadData, then RefreshChart.
 * QuerySalesData fetches invoices, their lines, firms, products and services in separate queries
 * and joins them in memory. When no currency is chosen it converts amounts to the company's base
 * currency, then groups the lines into SalesRow objects; LoadData fills the comparison fields and
 * binds the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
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
    /// <summary>
    /// Satış Analizi — Satış faturaları (InvoiceType=1) üzerinden
    /// tarih, müşteri, ürün bazlı satış analizi + önceki dönemle karşılaştırma.
    /// </summary>
    public partial class SatisAnaliziRaporForm : BaseReportForm
    {
        /// <summary>
        /// The filter editors are created by the base form helpers in the constructor. They are
        /// read again on every report run and by the saved-filter methods.
        /// </summary>
        private DateEdit _filterStartDate;
        private DateEdit _filterEndDate;
        private ComboBoxEdit _filterGroupBy;
        private SearchLookUpEdit _filterWarehouse;
        private SearchLookUpEdit _filterCurrency;
        private CheckEdit _filterCompare;

        /// <summary>
        /// The grid is built once in the constructor; ConfigureGrid rebuilds its columns on every
        /// run.
        /// </summary>
        private readonly GridControl _gridControl;
        private readonly GridView _gridView;

        protected override bool ShowChartPanel => true;

        /// <summary>
        /// Only invoices whose type is in this array count as sales; QuerySalesData filters on it
        /// with Contains.
        /// </summary>
        private static readonly InvoiceType[] SalesTypes = new[] { InvoiceType.Satis };

        public SatisAnaliziRaporForm()
        {
            Width = 1200;
            Height = 750;

            SetReportTitle(LanguageManager.T("Report.SalesAnalysis.Title"));

            AddFilterHeader(LanguageManager.T("Report.SalesAnalysis.Title"));
            // The default range runs from January 1 of the current year through today.
            _filterStartDate = AddDateFilter(LanguageManager.T("Report.StartDate"), new DateTime(DateTime.Now.Year, 1, 1));
            _filterEndDate = AddDateFilter(LanguageManager.T("Report.EndDate"), DateTime.Now);
            // The selected index decides the grouping everywhere: 0 is monthly, 1 is customer, and
            // any other value falls through to product grouping in QuerySalesData.
            _filterGroupBy = AddComboFilter(LanguageManager.T("Report.GroupBy"),
                new[] { LanguageManager.T("Report.GroupByPeriod"), LanguageManager.T("Report.GroupByCustomer"), LanguageManager.T("Report.GroupByProduct") }, 0);
            // The data source starts null and is set by LoadFilters once the form has loaded.
            _filterWarehouse = AddSearchLookupFilter(LanguageManager.T("Report.Warehouse"), null, "Name", "ID");
            _filterCurrency = AddCurrencyFilter(null);
            _filterCompare = AddCheckFilter(LanguageManager.T("Report.SalesAnalysis.CompareWithPrevious"), false);
            AddFilterSeparator();
            AddExecuteButton(LanguageManager.T("Report.Generate"), (s, e) => ExecuteReport());

            _gridControl = new GridControl { Dock = System.Windows.Forms.DockStyle.Fill };
            _gridView = new GridView(_gridControl) { Name = "gridViewSales" };
            _gridControl.MainView = _gridView;
            _gridControl.ViewCollection.Add(_gridView);
            ReportContentPanel.Controls.Add(_gridControl);
            SetReportGrid(_gridControl, _gridView);

            // The warehouse lookup is filled when the form loads, and LoadFilters reports any
            // failure there through ShowError.
            Load += OnFormLoad;
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            LoadFilters();
        }

        private void LoadFilters()
        {
            try
            {
                // A short-lived context is used only for the lookup; ToList materializes the list
                // before the context is disposed.
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // ── Scope filtresi: sadece yetkili depolar listelenmeli
                    var warehouseQ = context.warehouses.Where(w => w.IsActive);
                    var scope = MainForm.ActiveDataScope;
                    // A null scope, full access or a null id list leaves every active warehouse
                    // listed; otherwise only the allowed ids remain.
                    if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds != null)
                    {
                        var allowedIds = scope.AllowedWarehouseIds;
                        warehouseQ = warehouseQ.Where(w => allowedIds.Contains(w.ID));
                    }
                    // Only ID and Name are projected, which match the display and value members
                    // set below.
                    var warehouses = warehouseQ.OrderBy(w => w.Name).Select(w => new { w.ID, w.Name }).ToList();
                    _filterWarehouse.Properties.DataSource = warehouses;
                    _filterWarehouse.Properties.DisplayMember = "Name";
                    _filterWarehouse.Properties.ValueMember = "ID";
                }
            }
            catch (Exception ex)
            {
                // A failure is shown in a message rather than thrown, so the form still opens
                // without the new data source.
                ShowError(LanguageManager.T("BaseProcess.OperationError") + "\n" + ex.Message);
            }
        }

        private void ExecuteReport()
        {
            ShowLoading();
            try
            {
                // The index is read once and passed to both steps, so the column captions and the
                // row keys follow the same grouping.
                var groupByIndex = _filterGroupBy.SelectedIndex;
                // Columns are rebuilt before data is bound. ConfigureGrid also reads the compare
                // check box to decide whether the comparison columns exist.
                ConfigureGrid(groupByIndex);
                LoadData(groupByIndex);
                RefreshChart();
            }
            finally
            {
                // This runs even when a query throws, so the loading indicator is always hidden;
                // the exception itself is not caught here.
                HideLoading();
            }
        }

        private void LoadData(int groupByIndex)
        {
            var startDate = _filterStartDate.DateTime.Date;
            // Stretches the end to the last second of the chosen day, so that 31 Mar becomes 31
            // Mar 23:59:59 and the inclusive <= test in QuerySalesData takes in the whole day.
            var endDate = _filterEndDate.DateTime.Date.AddDays(1).AddSeconds(-1);
            var compare = _filterCompare.Checked;

            // An empty lookup, given as null or DBNull, means no warehouse filter.
            int? warehouseId = _filterWarehouse.EditValue == null || _filterWarehouse.EditValue == DBNull.Value
                ? (int?)null : Convert.ToInt32(_filterWarehouse.EditValue);

            // Önceki dönem aralığı (seçilen dönemin hemen öncesi).
            var periodDays = (endDate - startDate).Days;
            // Example: 1 Jan to 31 Mar 23:59:59 in a non-leap year spans 89 whole days, so
            // prevStart is 90 days earlier, 3 Oct of the prior year, and prevEnd is 31 Dec
            // 23:59:59. Both windows then cover 90 calendar days.
            var prevStart = startDate.AddDays(-periodDays - 1).Date;
            var prevEnd = startDate.AddSeconds(-1);
            // Aylık gruplamada önceki dönemin ayları, karşılık geldikleri bu dönem aylarıyla eşleşir.
            var monthShift = (endDate.Year - prevEnd.Year) * 12 + endDate.Month - prevEnd.Month;

            // Null when no currency is chosen, which makes QuerySalesData convert amounts to the
            // company base currency.
            var currencyId = GetSelectedCurrencyId(_filterCurrency);

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // The same context serves both the current-period and the previous-period queries.
                var data = QuerySalesData(context, startDate, endDate, warehouseId, groupByIndex, currencyId);

                // The previous period is queried only when comparing and when the current period
                // returned rows.
                if (compare && data.Count > 0)
                {
                    // Previous rows are keyed like current rows, as GroupKey1|GroupKey2. For
                    // monthly grouping, each previous month is first shifted by monthShift. With
                    // the end in March and prevEnd in December of the prior year, the shift is
                    // 1*12 + 3 - 12 = 3. December's total is then stored under the current year's
                    // March key, November's under February, and October's under January. GroupBy
                    // sums any previous rows that land on the same key.
                    var prevData = QuerySalesData(context, prevStart, prevEnd, warehouseId, groupByIndex, currencyId)
                        .GroupBy(x => groupByIndex == 0
                            ? new DateTime(int.Parse(x.GroupKey1), int.Parse(x.GroupKey2), 1).AddMonths(monthShift).ToString("yyyy|MM")
                            : x.GroupKey1 + "|" + x.GroupKey2)
                        .ToDictionary(g => g.Key, g => new SalesRow { GrandTotal = g.Sum(x => x.GrandTotal) });
                    foreach (var row in data)
                    {
                        // Current keys match the shifted ones because the monthly GroupKey2 is
                        // padded to two digits, giving keys like year|03.
                        var key = row.GroupKey1 + "|" + row.GroupKey2;
                        // Rows with no previous match keep zero in all three comparison fields.
                        if (prevData.TryGetValue(key, out var prev))
                        {
                            row.PrevGrandTotal = prev.GrandTotal;
                            row.ChangeAmount = row.GrandTotal - prev.GrandTotal;
                            // Example: 1500 now against 1200 before gives a ChangeAmount of 300
                            // and a ChangePercent of 25.00. A previous total of zero yields a
                            // percent of 0 instead of dividing by zero.
                            row.ChangePercent = prev.GrandTotal != 0
                                ? Math.Round((row.GrandTotal - prev.GrandTotal) / prev.GrandTotal * 100m, 2)
                                : 0;
                        }
                    }
                }

                // A BindingList is bound even when it is empty, so the rows from an earlier run
                // are replaced.
                _gridControl.DataSource = new BindingList<SalesRow>(data);

                if (data.Count == 0)
                {
                    ShowInfo(LanguageManager.T("Report.NoData"));
                }
            }
        }

        private List<SalesRow> QuerySalesData(
            SuiteDbContext context,
            DateTime startDate,
            DateTime endDate,
            int? warehouseId,
            int groupByIndex,
            int? currencyId = null)
        {
            // Dates are compared inclusively at both ends; the callers pass an end of 23:59:59 or
            // one second before the next start.
            var invQuery = context.invoices.Where(inv =>
                SalesTypes.Contains(inv.InvoiceType) &&
                inv.InvoiceDate >= startDate &&
                inv.InvoiceDate <= endDate);

            if (warehouseId.HasValue)
            {
                var wid = warehouseId.Value;
                invQuery = invQuery.Where(inv => inv.WarehouseId == wid);
            }

            if (currencyId.HasValue)
            {
                var cid = currencyId.Value;
                // Choosing a currency keeps only invoices in that currency, and their amounts are
                // left unconverted below.
                invQuery = invQuery.Where(inv => inv.Currency == cid);
            }

            // ── Scope filtresi: operatör/mali müşavir kendi depoları dışındaki
            //    faturaları görmemeli.
            var scopeForData = MainForm.ActiveDataScope;
            if (scopeForData != null && !scopeForData.HasFullAccess
                && scopeForData.AllowedWarehouseIds != null)
            {
                var allowedIds = scopeForData.AllowedWarehouseIds;
                // With a restricted scope, invoices without a warehouse are dropped, as well as
                // invoices from warehouses outside the allowed list.
                invQuery = invQuery.Where(inv => inv.WarehouseId != null && allowedIds.Contains(inv.WarehouseId.Value));
            }

            // Para birimi seçilmemişse tutarlar şirketin baz para biriminde (varsayılan TRY) raporlanır.
            // Farklı para biriminde fatura varsa kendi kaydındaki ExchangeRate ile dönüştürülür.
            var convertToBase = !currencyId.HasValue;
            // The base currency code comes from the active company record; if the record or its
            // code is missing, the fallback code is used.
            var cdl = context.companies.Find(MainForm.ActiveCompanyId);
            var baseCurrencyCode = cdl?.CurrencyCode ?? "TRY";
            // The id-to-code map is loaded only when converting. It holds the active, non-deleted
            // currency definitions.
            Dictionary<int, string> currencyLookup = convertToBase
                ? context.fixedDefinitions
                    .Where(fd => fd.Type == (int)FixedDefinitionType.Currency && fd.IsActive && !fd.IsDeleted)
                    .ToDictionary(fd => fd.Id, fd => fd.Code)
                : null;
            // A new cache is created on each call and handed to every ConvertToBase call below, so
            // the current-period and previous-period queries each build their own.
            var rateCache = new Dictionary<string, decimal>();

            // Only the fields needed later are projected and materialized; their ids drive the
            // detail query.
            var invoices = invQuery
                .Select(inv => new
                {
                    inv.ID, inv.InvoiceDate, inv.FirmId,
                    inv.Currency, inv.ExchangeRate
                }).ToList();

            // This id list is sent with Contains, so only lines of the invoices selected above are
            // fetched, and only products (1) and services (2).
            var invoiceIds = invoices.Select(x => x.ID).ToList();

            // Detayları getir (1 = ürün, 2 = hizmet)
            var details = context.invoiceDetails
                .Where(d => invoiceIds.Contains(d.InvoiceId) &&
                            (d.ItemType == 1 || d.ItemType == 2))
                .Select(d => new { d.InvoiceId, d.ProductId, d.ServiceId, d.ItemType, d.Quantity, d.UnitPrice, d.VatRate })
                .ToList();

            // Firma adlarını getir
            var firmIds = invoices.Where(x => x.FirmId.HasValue).Select(x => x.FirmId.Value).Distinct().ToList();
            var companyId = MainForm.ActiveCompanyId;
            // Firms belonging to another company are not looked up, so their lines show "-" under
            // customer grouping.
            var firmLookup = context.firms
                .Where(f => firmIds.Contains(f.ID) && f.CompanyId == companyId)
                .Select(f => new { f.ID, f.Code, f.Definition })
                .ToDictionary(f => f.ID);

            // Ürün/hizmet bilgilerini getir
            var productIds = details.Where(d => d.ProductId.HasValue).Select(d => d.ProductId.Value).Distinct().ToList();
            // Product and service names are fetched in bulk, one query each, and matched to lines
            // in memory.
            var productLookup = context.products
                .Where(p => productIds.Contains(p.ID))
                .Select(p => new { p.ID, p.Code, p.Name })
                .ToDictionary(p => p.ID);

            var serviceIds = details.Where(d => d.ServiceId.HasValue).Select(d => d.ServiceId.Value).Distinct().ToList();
            var serviceLookup = context.services
                .Where(s => serviceIds.Contains(s.ID))
                .Select(s => new { s.ID, s.Name })
                .ToDictionary(s => s.ID);

            // Fatura bilgisini detaya birleştir
            var invoiceMap = invoices.ToDictionary(x => x.ID);

            var flat = details.Select(d =>
            {
                // Every detail has an entry in invoiceMap, because the detail query was filtered
                // by these invoice ids.
                var inv = invoiceMap[d.InvoiceId];
                var lineTotal = d.Quantity * d.UnitPrice;
                // Example: 3 × 200 = 600 net; at a VAT rate of 20 that adds 120, so GrandTotal
                // becomes 720.
                var vatAmount = lineTotal * (d.VatRate / 100m);

                // Conversion runs only when no currency is chosen and the invoice has a currency
                // set. An id missing from the lookup is treated as the base currency and left as
                // is.
                if (convertToBase && inv.Currency.HasValue && currencyLookup != null)
                {
                    var curCode = currencyLookup.ContainsKey(inv.Currency.Value)
                        ? currencyLookup[inv.Currency.Value] : baseCurrencyCode;
                    // A code equal to the base code, ignoring case, skips conversion.
                    if (!string.Equals(curCode, baseCurrencyCode, StringComparison.OrdinalIgnoreCase))
                    {
                        // Net and VAT are converted separately with the invoice's own exchange
                        // rate and date, and GrandTotal is the sum of the converted values.
                        lineTotal = ConvertToBase(lineTotal, curCode, baseCurrencyCode, inv.ExchangeRate, inv.InvoiceDate, rateCache, context);
                        vatAmount = ConvertToBase(vatAmount, curCode, baseCurrencyCode, inv.ExchangeRate, inv.InvoiceDate, rateCache, context);
                    }
                }

                return new
                {
                    inv.InvoiceDate,
                    inv.FirmId,
                    d.InvoiceId,
                    d.ProductId,
                    d.ServiceId,
                    d.ItemType,
                    d.Quantity,
                    LineTotal = lineTotal,
                    VatAmount = vatAmount,
                    GrandTotal = lineTotal + vatAmount
                };
            }).ToList();

            // Grupla
            if (groupByIndex == 0) // Tarih bazlı (aylık)
            {
                // Monthly groups are ordered by year, then month. InvoiceCount counts distinct
                // invoices, so an invoice with several lines in a group counts once.
                return flat
                    .GroupBy(x => new { Year = x.InvoiceDate.Year, Month = x.InvoiceDate.Month })
                    .OrderBy(g => g.Key.Year).ThenBy(g => g.Key.Month)
                    .Select(g => new SalesRow
                    {
                        GroupKey1 = g.Key.Year.ToString(),
                        GroupKey2 = g.Key.Month.ToString("D2"),
                        InvoiceCount = g.Select(x => x.InvoiceId).Distinct().Count(),
                        TotalQuantity = g.Sum(x => x.Quantity),
                        TotalAmount = g.Sum(x => x.LineTotal),
                        VatAmount = g.Sum(x => x.VatAmount),
                        GrandTotal = g.Sum(x => x.GrandTotal)
                    }).ToList();
            }

            if (groupByIndex == 1) // Müşteri bazlı
            {
                // Lines without a firm are left out of customer grouping, and groups are sorted by
                // GrandTotal, highest first.
                return flat
                    .Where(x => x.FirmId.HasValue)
                    .GroupBy(x => x.FirmId.Value)
                    .Select(g =>
                    {
                        // A firm missing from the lookup yields "-" for both code and name, so
                        // several such firms merge into one compare key.
                        var firm = firmLookup.ContainsKey(g.Key) ? firmLookup[g.Key] : null;
                        return new SalesRow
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

            // Ürün bazlı
            return flat
                .GroupBy(x => new { x.ProductId, x.ServiceId, x.ItemType })
                .Select(g =>
                {
                    // This path is reached for any index other than 0 or 1. Groups key on product,
                    // service and item type together, and an unresolved item keeps "-" as its code
                    // and name.
                    string code = "-", name = "-";
                    if (g.Key.ItemType == 1 && g.Key.ProductId.HasValue && productLookup.ContainsKey(g.Key.ProductId.Value))
                    {
                        code = productLookup[g.Key.ProductId.Value].Code;
                        name = productLookup[g.Key.ProductId.Value].Name;
                    }
                    else if (g.Key.ItemType == 2 && g.Key.ServiceId.HasValue && serviceLookup.ContainsKey(g.Key.ServiceId.Value))
                    {
                        // Services get an empty code, which sets them apart from unresolved items
                        // that show "-".
                        code = "";
                        name = serviceLookup[g.Key.ServiceId.Value].Name;
                    }

                    // As with customers, the rows are sorted by GrandTotal, highest first, after
                    // grouping.
                    return new SalesRow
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

        private void ConfigureGrid(int groupByIndex = 0)
        {
            // Columns are cleared first so that switching the grouping between runs leaves no old
            // columns behind.
            _gridView.Columns.Clear();
            _gridView.OptionsBehavior.Editable = false;
            _gridView.OptionsBehavior.ReadOnly = true;
            _gridView.OptionsView.ShowGroupPanel = false;
            _gridView.OptionsView.ShowIndicator = false;
            _gridView.OptionsView.ColumnAutoWidth = false;
            _gridView.OptionsView.ShowAutoFilterRow = true;
            _gridView.OptionsView.ShowFooter = true;

            // Kolon başlıkları grup tipine göre değişir
            string key1Caption, key2Caption;
            // Captions follow the same index as QuerySalesData; any index other than 1 or 2 gets
            // the year and month captions.
            switch (groupByIndex)
            {
                case 1:
                    key1Caption = LanguageManager.T("Report.SalesAnalysis.FirmCode");
                    key2Caption = LanguageManager.T("Report.SalesAnalysis.FirmName");
                    break;
                case 2:
                    key1Caption = LanguageManager.T("Report.SalesAnalysis.ProductCode");
                    key2Caption = LanguageManager.T("Report.SalesAnalysis.ProductName");
                    break;
                default:
                    key1Caption = LanguageManager.T("Report.SalesAnalysis.Year");
                    key2Caption = LanguageManager.T("Report.SalesAnalysis.Month");
                    break;
            }

            _gridView.Columns.AddVisible("GroupKey1", key1Caption).Width = 100;
            _gridView.Columns.AddVisible("GroupKey2", key2Caption).Width = 250;

            // Invoice counts use N0 with no decimals, while the quantity column below uses N2.
            var col1 = _gridView.Columns.AddVisible("InvoiceCount", LanguageManager.T("Report.SalesAnalysis.InvoiceCount"));
            col1.DisplayFormat.FormatType = FormatType.Numeric;
            col1.DisplayFormat.FormatString = "N0";
            col1.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            col1.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            col1.Width = 90;

            var col2 = _gridView.Columns.AddVisible("TotalQuantity", LanguageManager.T("Report.SalesAnalysis.TotalQuantity"));
            col2.DisplayFormat.FormatType = FormatType.Numeric;
            col2.DisplayFormat.FormatString = "N2";
            col2.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            col2.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            col2.Width = 110;

            AddNumericColumn("TotalAmount", LanguageManager.T("Report.SalesAnalysis.TotalAmount"));
            AddNumericColumn("VatAmount", LanguageManager.T("Report.SalesAnalysis.VatAmount"));
            AddNumericColumn("GrandTotal", LanguageManager.T("Report.SalesAnalysis.GrandTotal"));

            // Önceki dönem karşılaştırması: ek kolonlar (PrevGrandTotal, ChangeAmount, ChangePercent)
            if (_filterCompare.Checked)
            {
                // Comparison columns are added only when the check box is ticked at the moment the
                // grid is configured, which is before LoadData reads it again.
                AddNumericColumn("PrevGrandTotal", LanguageManager.T("Report.SalesAnalysis.PrevGrandTotal"));

                var col3 = _gridView.Columns.AddVisible("ChangeAmount", LanguageManager.T("Report.SalesAnalysis.ChangeAmount"));
                col3.DisplayFormat.FormatType = FormatType.Numeric;
                col3.DisplayFormat.FormatString = "N2";
                col3.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
                col3.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
                col3.Width = 130;
                // No footer summary is computed for the change columns; only a display format is
                // set.
                col3.SummaryItem.SummaryType = SummaryItemType.None;
                col3.SummaryItem.DisplayFormat = "{0:N2}";

                var col4 = _gridView.Columns.AddVisible("ChangePercent", LanguageManager.T("Report.SalesAnalysis.ChangePercent"));
                col4.DisplayFormat.FormatType = FormatType.Numeric;
                col4.DisplayFormat.FormatString = "N2";
                col4.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
                col4.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
                col4.Width = 100;

                // Artış/azalış için koşullu renkler
                _gridView.RowCellStyle += (s, e) =>
                {
                    // Only the two change columns are colored, with one color above zero and
                    // another below; zero keeps the default color.
                    if (e.Column.FieldName == "ChangeAmount" || e.Column.FieldName == "ChangePercent")
                    {
                        var val = _gridView.GetRowCellValue(e.RowHandle, e.Column);
                        // The value is read back from the bound row and colored only when it is a
                        // decimal.
                        if (val is decimal d)
                        {
                            if (d > 0) e.Appearance.ForeColor = Color.FromArgb(46, 125, 50);
                            else if (d < 0) e.Appearance.ForeColor = Color.FromArgb(198, 40, 40);
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Shared setup for money columns: two decimals, right-aligned, 130 wide, with no summary
        /// computed.
        /// </summary>
        private void AddNumericColumn(string fieldName, string caption)
        {
            var col = _gridView.Columns.AddVisible(fieldName, caption);
            col.DisplayFormat.FormatType = FormatType.Numeric;
            col.DisplayFormat.FormatString = "N2";
            col.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            col.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            col.Width = 130;
            col.SummaryItem.SummaryType = SummaryItemType.None;
            col.SummaryItem.DisplayFormat = "{0:N2}";
        }

        /// <summary>
        /// Dates are stored as yyyy-MM-dd text and parsed back by SetFilterValues, so the time of
        /// day is dropped; LoadData uses only the date part anyway.
        /// </summary>
        protected override Dictionary<string, object> GetFilterValues()
        {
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

        protected override void SetFilterValues(Dictionary<string, object> values)
        {
            // A missing key leaves that editor as it is, except for warehouse and currency, which
            // are cleared when their key is absent or null.
            if (values.TryGetValue("StartDate", out var v1)) _filterStartDate.DateTime = DateTime.Parse(v1.ToString());
            if (values.TryGetValue("EndDate", out var v2)) _filterEndDate.DateTime = DateTime.Parse(v2.ToString());
            if (values.TryGetValue("GroupBy", out var v3)) _filterGroupBy.SelectedIndex = Convert.ToInt32(v3);
            if (values.TryGetValue("WarehouseId", out var v4) && v4 != null) _filterWarehouse.EditValue = Convert.ToInt32(v4);
            else _filterWarehouse.EditValue = null;
            if (values.TryGetValue("CurrencyId", out var v5) && v5 != null) _filterCurrency.EditValue = Convert.ToInt32(v5);
            else _filterCurrency.EditValue = null;
            if (values.TryGetValue("Compare", out var v6)) _filterCompare.Checked = Convert.ToBoolean(v6);
        }

        /// <summary>
        /// One grid row per group. PrevGrandTotal, ChangeAmount and ChangePercent stay zero unless
        /// LoadData finds a previous-period match.
        /// </summary>
        private class SalesRow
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
    }
}
