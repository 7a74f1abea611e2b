/*
 * Builds a management dashboard window with KPI cards, charts, a cash and bank summary and two
 * grids, and fills it with figures read from the database. The constructor builds the control tree
 * once, and a load starts in three ways: when the form first loads, on activation if the last
 * successful load is five or more minutes old, and from the refresh button. LoadAllDataAsync runs
 * FetchDashboardData on a worker thread, which gathers every figure into one DashboardData object
 * with amounts converted to the base currency. BindDataToUI then writes that object into the
 * labels, chart series and grids on the UI thread. The _isLoading flag and _lastLoadTime are the
 * state shared by these triggers.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms;
using WelroRex.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex.Forms.Dashboard
{
    /// <summary>
    /// ERP ana sayfa (dashboard).
    /// KPI kartları, grafikler, kasa/banka özeti, en yüksek borçlular ve bekleyen onaylar.
    /// </summary>
    public partial class DashboardForm : XtraForm
    {
        // ── KPI Label'ları ──
        private LabelControl _lblTodaySalesValue;
        private LabelControl _lblMonthlySalesValue;
        private LabelControl _lblMonthlyProfitValue;
        private LabelControl _lblReceivableValue;
        private LabelControl _lblPayableValue;
        /// <summary>
        /// Only the monthly sales and monthly profit cards get a delta label; the other cards
        /// discard theirs with out _.
        /// </summary>
        private LabelControl _lblMonthlySalesDelta;
        private LabelControl _lblMonthlyProfitDelta;

        // ── Grafikler ──
        private DevExpress.XtraCharts.ChartControl _chartSalesTrend;
        private DevExpress.XtraCharts.ChartControl _chartTopProducts;
        private DevExpress.XtraCharts.ChartControl _chartCheques;
        /// <summary>
        /// These series get their points only in BindDataToUI, which clears them before each
        /// refill.
        /// </summary>
        private DevExpress.XtraCharts.Series _seriesSales;
        private DevExpress.XtraCharts.Series _seriesPurchase;
        private DevExpress.XtraCharts.Series _seriesTopProducts;
        private DevExpress.XtraCharts.Series _seriesCheques;

        // ── Kasa/Banka ──
        private LabelControl _lblCashInValue;
        private LabelControl _lblCashOutValue;
        private LabelControl _lblBankInValue;
        private LabelControl _lblBankOutValue;

        // ── Tablolar ──
        private GridControl _gridTopReceivables;
        private DevExpress.XtraGrid.Views.Grid.GridView _viewTopReceivables;
        private GridControl _gridPendingApprovals;
        private DevExpress.XtraGrid.Views.Grid.GridView _viewPendingApprovals;

        // ── Kritik Stok ──
        private LabelControl _lblCriticalStockValue;

        // ── E-Belge Widget ──
        private LabelControl _lblEDocPendingSendValue;
        private LabelControl _lblEDocIncomingValue;
        private LabelControl _lblEDocPendingResponseValue;

        // ── Yenile butonu ──
        private SimpleButton _btnRefresh;
        /// <summary>
        /// Guards against overlapping loads from Load, Activated and the button; it is read and
        /// written only on the UI thread, before and after the awaited work.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// DateTime.MinValue makes the five-minute check in Activated true until the first
        /// successful load sets this field.
        /// </summary>
        private DateTime _lastLoadTime = DateTime.MinValue;

        /// <summary>
        /// Sets the window properties, builds all controls, then wires the load triggers; the
        /// controls must exist before any handler can run LoadAllDataAsync.
        /// </summary>
        public DashboardForm()
        {
            this.Text = LanguageManager.T("Dashboard.Title");
            this.ShowInTaskbar = false;
            this.CloseBox = false;
            this.MinimumSize = new System.Drawing.Size(900, 600);

            BuildUI();
            // BeginInvoke queues the load until the Load handler has returned, so the form can
            // paint its "..." placeholders first; exceptions inside the load are caught by
            // LoadAllDataAsync itself.
            this.Load += (s, e) => this.BeginInvoke((System.Action)(async () => await LoadAllDataAsync()));
            this.Activated += async (s, e) =>
            {
                // A failed load leaves _lastLoadTime unchanged, so every later activation retries
                // until one load succeeds.
                if ((DateTime.Now - _lastLoadTime).TotalMinutes >= 5)
                    await LoadAllDataAsync();
            };
        }

        #region UI Kurulumu

        /// <summary>
        /// Assembles the four rows into one scrolling panel; the rows are Top-docked, so the last
        /// one added sits highest.
        /// </summary>
        private void BuildUI()
        {
            // Layout is suspended while the rows are added so docking is worked out once at
            // ResumeLayout rather than after each Add.
            this.SuspendLayout();

            var mainPanel = new PanelControl { Dock = DockStyle.Fill, AutoScroll = true };

            // Added in reverse order because WinForms lays out docked controls from the last added
            // to the first: the toolbar, added last, ends up at the top.
            mainPanel.Controls.Add(BuildBottomRow());   // row 3 (en altta)
            mainPanel.Controls.Add(BuildChartRow());    // row 2
            mainPanel.Controls.Add(BuildKpiRow());      // row 1
            mainPanel.Controls.Add(BuildToolbarRow());  // row 0

            this.Controls.Add(mainPanel);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Title on the left, refresh button on the right, in a fixed 44-pixel strip.
        /// </summary>
        private Panel BuildToolbarRow()
        {
            var pnl = new Panel { Dock = DockStyle.Top, Height = 44, Padding = new Padding(12, 8, 12, 4) };

            var lblTitle = new LabelControl
            {
                Text = LanguageManager.T("Dashboard.Title"),
                Dock = DockStyle.Left,
                AutoSizeMode = LabelAutoSizeMode.Horizontal
            };
            lblTitle.Width = 200;
            lblTitle.Appearance.FontSizeDelta = 5;
            lblTitle.Appearance.FontStyleDelta = System.Drawing.FontStyle.Bold;

            _btnRefresh = new SimpleButton
            {
                Text = LanguageManager.T("Dashboard.RefreshButton"),
                Dock = DockStyle.Right,
                Width = 100
            };
            // The button is disabled during a load by LoadAllDataAsync, and the _isLoading check
            // also ignores clicks that arrive while a load is running.
            _btnRefresh.Click += async (s, e) => await LoadAllDataAsync();

            // The Right-docked button is added before the Fill-free Left label so each keeps its
            // edge when the panel is resized.
            pnl.Controls.Add(_btnRefresh);
            pnl.Controls.Add(lblTitle);
            return pnl;
        }

        /// <summary>
        /// Lays out nine KPI cards in one row of equal percent columns and makes the critical stock
        /// card open the stock alert list.
        /// </summary>
        private Panel BuildKpiRow()
        {
            var pnl = new Panel { Dock = DockStyle.Top, Height = 120, Padding = new Padding(8, 4, 8, 4) };
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 9, RowCount = 1 };
            // Each column gets 100/9 ≈ 11.11 percent, so all nine cards share the width evenly.
            for (int c = 0; c < 9; c++)
                table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / 9));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            // Each call places a card in the given column and returns its value label for
            // BindDataToUI to write into.
            _lblTodaySalesValue = CreateKpiCard(table, 0, LanguageManager.T("Dashboard.KpiTodaySales"),
                Color.FromArgb(41, 182, 246), out _);
            _lblMonthlySalesValue = CreateKpiCard(table, 1, LanguageManager.T("Dashboard.KpiMonthlySales"),
                Color.FromArgb(102, 187, 106), out _lblMonthlySalesDelta);
            _lblMonthlyProfitValue = CreateKpiCard(table, 2, LanguageManager.T("Dashboard.KpiMonthlyProfit"),
                Color.FromArgb(76, 175, 80), out _lblMonthlyProfitDelta);
            _lblReceivableValue = CreateKpiCard(table, 3, LanguageManager.T("Dashboard.KpiTotalReceivable"),
                Color.FromArgb(255, 167, 38), out _);
            _lblPayableValue = CreateKpiCard(table, 4, LanguageManager.T("Dashboard.KpiTotalPayable"),
                Color.FromArgb(239, 83, 80), out _);
            _lblCriticalStockValue = CreateKpiCard(table, 5, LanguageManager.T("Dashboard.CriticalStock"),
                Color.FromArgb(171, 71, 188), out _);
            _lblEDocPendingSendValue = CreateKpiCard(table, 6, LanguageManager.T("Dashboard.EDocPendingSend"),
                Color.FromArgb(255, 112, 67), out _);   // Deep Orange — gönderilecekler
            _lblEDocIncomingValue = CreateKpiCard(table, 7, LanguageManager.T("Dashboard.EDocIncoming"),
                Color.FromArgb(38, 166, 154), out _);   // Teal — Son 30 gün gelen
            _lblEDocPendingResponseValue = CreateKpiCard(table, 8, LanguageManager.T("Dashboard.EDocPendingResponse"),
                Color.FromArgb(255, 202, 40), out _);   // Amber — TicariFatura PENDING (Kabul/Red bekleyen)

            // Kritik Stok paneline tıklayınca stok uyarı listesini aç
            var criticalCard = table.GetControlFromPosition(5, 0);
            if (criticalCard != null)
            {
                EventHandler onCriticalClick = (s, e) =>
                {
                    // The dialog is modal and disposed by using as soon as it closes, so each
                    // click builds a fresh list.
                    using (var f = new StockAlertListForm())
                        f.ShowDialog(this);
                };
                // Clicks on child labels do not reach their container, so the handler and hand
                // cursor are set on every control inside the card.
                SetClickableRecursive(criticalCard, onCriticalClick);
            }

            pnl.Controls.Add(table);
            return pnl;
        }

        /// <summary>
        /// Builds one card as a GroupControl holding an accent strip, a title, a large value label
        /// and a hidden delta label, and places it in the given column of row 0. Returns the value
        /// label and hands out the delta label.
        /// </summary>
        private LabelControl CreateKpiCard(TableLayoutPanel parent, int col, string title,
            Color accentColor, out LabelControl deltaLabel)
        {
            var container = new GroupControl { Dock = DockStyle.Fill, Margin = new Padding(4), ShowCaption = false };

            var pnlAccent = new Panel { Height = 5, Dock = DockStyle.Top, BackColor = accentColor };

            var lblTitle = new LabelControl
            {
                Text = title,
                Dock = DockStyle.Top,
                Padding = new Padding(10, 8, 10, 0),
                AutoSizeMode = LabelAutoSizeMode.Horizontal,
                Height = 22
            };
            lblTitle.Appearance.ForeColor = Color.Gray;

            var lblValue = new LabelControl
            {
                Text = "...",
                Dock = DockStyle.Top,
                Padding = new Padding(10, 4, 10, 0),
                AutoSizeMode = LabelAutoSizeMode.Horizontal,
                Height = 30
            };
            lblValue.Appearance.FontSizeDelta = 8;
            lblValue.Appearance.FontStyleDelta = System.Drawing.FontStyle.Bold;
            lblValue.Appearance.ForeColor = accentColor;

            // Starts hidden; SetDeltaLabel shows it only when a previous-period value exists.
            var lblDelta = new LabelControl
            {
                Text = "",
                Dock = DockStyle.Top,
                Padding = new Padding(10, 0, 10, 4),
                AutoSizeMode = LabelAutoSizeMode.Horizontal,
                Height = 18,
                Visible = false
            };
            lblDelta.Appearance.FontSizeDelta = -1;

            // Top-docked children are added bottom to top, so they appear as accent strip, title,
            // value and delta from the top down.
            container.Controls.Add(lblDelta);
            container.Controls.Add(lblValue);
            container.Controls.Add(lblTitle);
            container.Controls.Add(pnlAccent);
            parent.Controls.Add(container, col, 0);

            deltaLabel = lblDelta;
            return lblValue;
        }

        /// <summary>
        /// Builds the third row: cash and bank summary, top receivables grid and pending approvals
        /// grid, at 30, 35 and 35 percent of the width.
        /// </summary>
        private Panel BuildBottomRow()
        {
            var pnl = new Panel { Dock = DockStyle.Top, Height = 280, Padding = new Padding(8, 4, 8, 4) };
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 1 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30f));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35f));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35f));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            // ── Kasa & Banka Ozeti ──
            var gboxCB = new GroupControl { Text = LanguageManager.T("Dashboard.TableCashBankSummary"), Dock = DockStyle.Fill, Margin = new Padding(4) };
            // Two columns (name 55 percent, value 45 percent) and four rows of 25 percent each,
            // one per cash or bank figure.
            var tblCB = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 4, Padding = new Padding(12, 8, 12, 8) };
            tblCB.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 55f));
            tblCB.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45f));
            for (int i = 0; i < 4; i++) tblCB.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));

            // Green for money in and red for money out; the returned labels stay "..." until the
            // first load binds values.
            _lblCashInValue = AddCashBankRow(tblCB, 0, LanguageManager.T("Dashboard.CashIn"), Color.FromArgb(102, 187, 106));
            _lblCashOutValue = AddCashBankRow(tblCB, 1, LanguageManager.T("Dashboard.CashOut"), Color.FromArgb(239, 83, 80));
            _lblBankInValue = AddCashBankRow(tblCB, 2, LanguageManager.T("Dashboard.BankIn"), Color.FromArgb(102, 187, 106));
            _lblBankOutValue = AddCashBankRow(tblCB, 3, LanguageManager.T("Dashboard.BankOut"), Color.FromArgb(239, 83, 80));

            gboxCB.Controls.Add(tblCB);
            table.Controls.Add(gboxCB, 0, 0);

            // ── En Yüksek Borçlular ──
            var gboxTop = new GroupControl { Text = LanguageManager.T("Dashboard.TableTopReceivables"), Dock = DockStyle.Fill, Margin = new Padding(4) };
            _gridTopReceivables = new GridControl { Dock = DockStyle.Fill };
            _viewTopReceivables = new DevExpress.XtraGrid.Views.Grid.GridView(_gridTopReceivables);
            _gridTopReceivables.MainView = _viewTopReceivables;
            _viewTopReceivables.OptionsBehavior.Editable = false;
            _viewTopReceivables.OptionsView.ShowGroupPanel = false;
            _viewTopReceivables.OptionsView.ShowAutoFilterRow = false;
            _viewTopReceivables.OptionsView.ShowIndicator = false;
            ((ISupportInitialize)_gridTopReceivables).BeginInit();
            ((ISupportInitialize)_viewTopReceivables).BeginInit();
            // The field names passed to AddVisible are matched to TopReceivableItem properties by
            // name when the list is bound, so renaming a property blanks its column.
            _viewTopReceivables.Columns.AddVisible("Definition", LanguageManager.T("Dashboard.ColFirmName"));
            var colBalTop = _viewTopReceivables.Columns.AddVisible("BalanceAmount", LanguageManager.T("Dashboard.ColBalance"));
            colBalTop.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            // N2 shows the balance with group separators and two decimals in the current culture.
            colBalTop.DisplayFormat.FormatString = "N2";
            ((ISupportInitialize)_viewTopReceivables).EndInit();
            ((ISupportInitialize)_gridTopReceivables).EndInit();
            gboxTop.Controls.Add(_gridTopReceivables);
            table.Controls.Add(gboxTop, 1, 0);

            // ── Bekleyen Onaylar ──
            var gboxApprovals = new GroupControl { Text = LanguageManager.T("Dashboard.PendingApprovals"), Dock = DockStyle.Fill, Margin = new Padding(4) };
            _gridPendingApprovals = new GridControl { Dock = DockStyle.Fill };
            _viewPendingApprovals = new DevExpress.XtraGrid.Views.Grid.GridView(_gridPendingApprovals);
            _gridPendingApprovals.MainView = _viewPendingApprovals;
            _viewPendingApprovals.OptionsBehavior.Editable = false;
            _viewPendingApprovals.OptionsView.ShowGroupPanel = false;
            _viewPendingApprovals.OptionsView.ShowAutoFilterRow = false;
            _viewPendingApprovals.OptionsView.ShowIndicator = false;
            ((ISupportInitialize)_gridPendingApprovals).BeginInit();
            ((ISupportInitialize)_viewPendingApprovals).BeginInit();
            // These field names must match the PendingApprovalItem property names for the columns
            // to fill.
            _viewPendingApprovals.Columns.AddVisible("DocumentNumber", LanguageManager.T("Dashboard.ColDocNumber"));
            var colAmt = _viewPendingApprovals.Columns.AddVisible("DocumentAmount", LanguageManager.T("Dashboard.ColAmount"));
            colAmt.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colAmt.DisplayFormat.FormatString = "N2";
            var colDate = _viewPendingApprovals.Columns.AddVisible("RequestDate", LanguageManager.T("Dashboard.ColRequestDate"));
            colDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            // Only the day is shown; any time part of RequestDate is hidden.
            colDate.DisplayFormat.FormatString = "dd.MM.yyyy";
            _viewPendingApprovals.Columns.AddVisible("RequestedBy", LanguageManager.T("Dashboard.ColRequestedBy"));
            ((ISupportInitialize)_viewPendingApprovals).EndInit();
            ((ISupportInitialize)_gridPendingApprovals).EndInit();
            gboxApprovals.Controls.Add(_gridPendingApprovals);
            table.Controls.Add(gboxApprovals, 2, 0);

            pnl.Controls.Add(table);
            return pnl;
        }

        /// <summary>
        /// Adds a name label in column 0 and a bold, right-aligned value label in column 1 of the
        /// given row, and returns the value label.
        /// </summary>
        private LabelControl AddCashBankRow(TableLayoutPanel parent, int row, string title, Color valueColor)
        {
            var lblName = new LabelControl
            {
                Text = title,
                Dock = DockStyle.Fill,
                AutoSizeMode = LabelAutoSizeMode.Horizontal,
                Padding = new Padding(0, 6, 0, 0)
            };
            lblName.Appearance.FontSizeDelta = 2;

            var lblValue = new LabelControl
            {
                Text = "...",
                Dock = DockStyle.Fill,
                AutoSizeMode = LabelAutoSizeMode.Horizontal,
                Padding = new Padding(0, 6, 0, 0)
            };
            lblValue.Appearance.FontSizeDelta = 3;
            lblValue.Appearance.FontStyleDelta = System.Drawing.FontStyle.Bold;
            lblValue.Appearance.ForeColor = valueColor;
            lblValue.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;

            parent.Controls.Add(lblName, 0, row);
            parent.Controls.Add(lblValue, 1, row);
            return lblValue;
        }

        #endregion

        #region Veri Yükleme

        /// <summary>
        /// Plain carrier filled on the worker thread by FetchDashboardData and read on the UI
        /// thread by BindDataToUI. Amounts are in the company base currency. TopProducts and the
        /// other lists are assigned on every successful fetch, and the counts stay 0 when their
        /// queries fail.
        /// </summary>
        private class DashboardData
        {
            public decimal TodaySales { get; set; }
            public decimal MonthlySales { get; set; }
            public decimal PrevMonthlySales { get; set; }
            public decimal MonthlyPurchases { get; set; }
            public decimal PrevMonthlyPurchases { get; set; }
            public decimal TotalReceivable { get; set; }
            public decimal TotalPayable { get; set; }
            public List<MonthTotal> SalesByMonth { get; set; }
            public List<MonthTotal> PurchaseByMonth { get; set; }
            public List<TopProductItem> TopProducts { get; set; }
            public List<WeekTotal> ChequesPerWeek { get; set; }
            public decimal CashIn { get; set; }
            public decimal CashOut { get; set; }
            public decimal BankIn { get; set; }
            public decimal BankOut { get; set; }
            public List<TopReceivableItem> TopReceivables { get; set; }
            public List<PendingApprovalItem> PendingApprovals { get; set; }
            public int CriticalStockCount { get; set; }
            public int EDocPendingSendCount { get; set; }      // Outbox PENDING / QUEUED
            public int EDocIncomingCount { get; set; }         // Son 30 gün gelen
            public int EDocPendingResponseCount { get; set; }  // PENDING answer (Kabul/Red bekleyen)
        }

        /// <summary>
        /// Date is always the first day of a month, so it can be matched exactly against keys built
        /// from year and month.
        /// </summary>
        private class MonthTotal
        {
            public DateTime Date { get; set; }
            public decimal Total { get; set; }
        }

        /// <summary>
        /// Label is the week's first and last day as "dd.MM - dd.MM".
        /// </summary>
        private class WeekTotal
        {
            public string Label { get; set; }
            public decimal Total { get; set; }
        }

        private class TopReceivableItem
        {
            public string Definition { get; set; }
            public decimal BalanceAmount { get; set; }
        }

        private class TopProductItem
        {
            public string ProductName { get; set; }
            public decimal Total { get; set; }
        }

        private class PendingApprovalItem
        {
            public string DocumentNumber { get; set; }
            public decimal DocumentAmount { get; set; }
            public DateTime RequestDate { get; set; }
            public string RequestedBy { get; set; }
        }

        /// <summary>
        /// Runs one full refresh: skips if a refresh is already running, fetches off the UI thread,
        /// binds on it, and re-enables the button however it ends.
        /// </summary>
        private async System.Threading.Tasks.Task LoadAllDataAsync()
        {
            if (_isLoading) return;
            _isLoading = true;
            _btnRefresh.Enabled = false;

            try
            {
                // Task.Run keeps the database work off the UI thread; after the await, the
                // WinForms synchronization context resumes on the UI thread, which BindDataToUI
                // needs to touch controls.
                var data = await System.Threading.Tasks.Task.Run(() => FetchDashboardData());
                BindDataToUI(data);
                // Set only after a successful bind, so the five-minute Activated check retries
                // after a failure.
                _lastLoadTime = DateTime.Now;
            }
            catch (Exception ex)
            {
                // Any error from fetching or binding is passed to the shared handler with a
                // localized message, and the form keeps its previous values.
                Helpers.AppErrorHandler.Handle(ex, LanguageManager.T("Dashboard.LoadingError"));
            }
            finally
            {
                // Runs on success and failure alike, so the guard never stays stuck and the button
                // is always re-enabled.
                _isLoading = false;
                _btnRefresh.Enabled = true;
            }
        }

        /// <summary>
        /// Reads every dashboard figure in one pass and returns them. Invoice figures are filtered
        /// by company and allowed warehouses; cheques and cash by company and allowed branches.
        /// Most amounts are converted to the base currency of the active company.
        /// </summary>
        private DashboardData FetchDashboardData()
        {
            var data = new DashboardData();
            var today = DateTime.Today;
            // Day windows run from midnight today up to but not including midnight tomorrow, so
            // the whole of today is counted.
            var tomorrow = today.AddDays(1);
            var monthStart = new DateTime(today.Year, today.Month, 1);
            var prevMonthStart = monthStart.AddMonths(-1);
            // Goes back eleven months from the first of the current month, giving twelve month
            // buckets including the current one; if today is in March, the window starts on April
            // 1 of the previous year.
            var yearStart = new DateTime(today.Year, today.Month, 1).AddMonths(-11);
            var companyId = MainForm.ActiveCompanyId;
            var scope = MainForm.ActiveDataScope;

            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Şirket ve para birimi
                var company = ctx.companies.Find(companyId ?? 0);
                var baseCurrencyCode = company?.CurrencyCode ?? "TRY";
                // Definitions of Type 3 are used as currencies here and in currIdToCode;
                // FirstOrDefault gives 0 when the base code has no active definition, and then no
                // rate rows match it.
                var baseCurrencyId = ctx.fixedDefinitions
                    .Where(fd => fd.Type == 3 && fd.Code == baseCurrencyCode && fd.IsActive && !fd.IsDeleted)
                    .Select(fd => fd.Id)
                    .FirstOrDefault();

                // Fatura listesini fatura ile JOIN'leyip kur bilgisini al
                var invoiceListQuery = ctx.invoiceListViews
                    .Join(ctx.invoices,
                        v => v.ID,
                        inv => inv.ID,
                        (v, inv) => new
                        {
                            v.ID,
                            v.CompanyId,
                            v.InvoiceType,
                            v.InvoiceDate,
                            v.GrandTotal,
                            v.WarehouseId,
                            inv.ExchangeRate,
                            inv.BaseCurrencyAmount
                        });
                // Without an active company, invoices of all companies are counted.
                if (companyId.HasValue)
                    invoiceListQuery = invoiceListQuery.Where(x => x.CompanyId == companyId.Value);

                // Depo filtresi
                if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds.Count > 0)
                {
                    var allowedWh = scope.AllowedWarehouseIds.ToList();
                    invoiceListQuery = invoiceListQuery.Where(x =>
                        !x.WarehouseId.HasValue || allowedWh.Contains(x.WarehouseId.Value));
                }

                // Arrays are used so Contains becomes an SQL IN test, and more invoice types could
                // be added to either group.
                var salesTypes = new[] { InvoiceType.Satis };
                var purchaseTypes = new[] { InvoiceType.Alis };

                // Bugünkü satışlar — doviz kuruyla tutara cevir
                data.TodaySales = invoiceListQuery
                    .Where(x => salesTypes.Contains(x.InvoiceType)
                        && x.InvoiceDate >= today && x.InvoiceDate < tomorrow)
                    .Select(x => x.BaseCurrencyAmount > 0
                        ? x.BaseCurrencyAmount
                        : x.GrandTotal * (x.ExchangeRate ?? 1m))
                    .Sum() ?? 0;

                // Aylık satışlar
                data.MonthlySales = invoiceListQuery
                    .Where(x => salesTypes.Contains(x.InvoiceType)
                        && x.InvoiceDate >= monthStart && x.InvoiceDate < tomorrow)
                    .Select(x => x.BaseCurrencyAmount > 0
                        ? x.BaseCurrencyAmount
                        : x.GrandTotal * (x.ExchangeRate ?? 1m))
                    .Sum() ?? 0;

                // Önceki ay satış (delta icin)
                data.PrevMonthlySales = invoiceListQuery
                    .Where(x => salesTypes.Contains(x.InvoiceType)
                        && x.InvoiceDate >= prevMonthStart && x.InvoiceDate < monthStart)
                    .Select(x => x.BaseCurrencyAmount > 0
                        ? x.BaseCurrencyAmount
                        : x.GrandTotal * (x.ExchangeRate ?? 1m))
                    .Sum() ?? 0;

                // Aylık alışlar
                data.MonthlyPurchases = invoiceListQuery
                    .Where(x => purchaseTypes.Contains(x.InvoiceType)
                        && x.InvoiceDate >= monthStart && x.InvoiceDate < tomorrow)
                    .Select(x => x.BaseCurrencyAmount > 0
                        ? x.BaseCurrencyAmount
                        : x.GrandTotal * (x.ExchangeRate ?? 1m))
                    .Sum() ?? 0;

                // Önceki ay alış
                data.PrevMonthlyPurchases = invoiceListQuery
                    .Where(x => purchaseTypes.Contains(x.InvoiceType)
                        && x.InvoiceDate >= prevMonthStart && x.InvoiceDate < monthStart)
                    .Select(x => x.BaseCurrencyAmount > 0
                        ? x.BaseCurrencyAmount
                        : x.GrandTotal * (x.ExchangeRate ?? 1m))
                    .Sum() ?? 0;

                // Toplam alacak / borç
                var cariQuery = ctx.cariHesapListViews
                    .Where(x => x.CompanyId == companyId);

                // The cast to decimal? lets Sum return null on no matching rows instead of
                // throwing; ?? then gives 0.
                var totalRec = cariQuery.Where(x => x.BalanceAmount > 0).Select(x => (decimal?)x.BalanceAmount).Sum() ?? 0;
                var totalPay = cariQuery.Where(x => x.BalanceAmount < 0).Select(x => (decimal?)x.BalanceAmount).Sum() ?? 0;
                data.TotalReceivable = totalRec;
                // Payables are summed as negatives and shown as a positive figure: a total of
                // -1500 is stored as 1500.
                data.TotalPayable = Math.Abs(totalPay);

                // Son 12 ay grafikleri — tutarı döviz kuruyla carpıyoruz
                var magicMonthly = invoiceListQuery
                    .Where(x => x.InvoiceDate >= yearStart && x.InvoiceDate < tomorrow)
                    .GroupBy(x => new { x.InvoiceType, Year = x.InvoiceDate.Year, Month = x.InvoiceDate.Month })
                    .Select(g => new
                    {
                        g.Key.InvoiceType,
                        g.Key.Year,
                        g.Key.Month,
                        Total = g.Sum(x => x.BaseCurrencyAmount > 0
                            ? x.BaseCurrencyAmount.Value
                            : x.GrandTotal * (x.ExchangeRate ?? 1m))
                    })
                    .ToList();

                // Son 12 ay sıfır dolgu
                data.SalesByMonth = new List<MonthTotal>();
                data.PurchaseByMonth = new List<MonthTotal>();
                for (int m = 0; m < 12; m++)
                {
                    var d = yearStart.AddMonths(m);
                    data.SalesByMonth.Add(new MonthTotal { Date = new DateTime(d.Year, d.Month, 1) });
                    data.PurchaseByMonth.Add(new MonthTotal { Date = new DateTime(d.Year, d.Month, 1) });
                }
                // Each grouped total is added to the bucket with the same year and month; invoice
                // types outside the sales and purchase groups are skipped.
                foreach (var v in magicMonthly)
                {
                    var key = new DateTime(v.Year, v.Month, 1);
                    if (salesTypes.Contains(v.InvoiceType))
                    {
                        var target = data.SalesByMonth.FirstOrDefault(x => x.Date == key);
                        if (target != null) target.Total += v.Total;
                    }
                    else if (purchaseTypes.Contains(v.InvoiceType))
                    {
                        var target = data.PurchaseByMonth.FirstOrDefault(x => x.Date == key);
                        if (target != null) target.Total += v.Total;
                    }
                }

                // ── En cok satilan urunler — fatura ID'leri cekilir, kalemler ayri sorguda toplanir
                var salesInvoices = invoiceListQuery
                    .Where(x => salesTypes.Contains(x.InvoiceType)
                        && x.InvoiceDate >= monthStart && x.InvoiceDate < tomorrow)
                    .Select(x => new { x.ID, x.ExchangeRate })
                    .ToList();
                var salesInvoiceIds = salesInvoices.Select(x => x.ID).ToList();
                // Maps each invoice ID to its rate, 1 when the rate is null; the line totals below
                // use this rate and not the stored base-currency amount.
                var invoiceRateMap = salesInvoices.ToDictionary(x => x.ID, x => x.ExchangeRate ?? 1m);

                // With no sales this month the detail query is skipped and the chart gets an empty
                // list.
                if (salesInvoiceIds.Count > 0)
                {
                    // Only lines with a product are read; the invoice ID list becomes an SQL IN
                    // test.
                    var topProductsDetails = ctx.invoiceDetails
                        .Where(d => salesInvoiceIds.Contains(d.InvoiceId) && d.ProductId.HasValue)
                        .Select(d => new { d.InvoiceId, d.ProductId, d.Quantity, d.UnitPrice })
                        .ToList();

                    data.TopProducts = topProductsDetails
                        .GroupBy(d => d.ProductId.Value)
                        .Select(g => new
                        {
                            ProductId = g.Key,
                            Total = g.Sum(d => d.Quantity * d.UnitPrice
                                * (invoiceRateMap.ContainsKey(d.InvoiceId)
                                    ? invoiceRateMap[d.InvoiceId] : 1m))
                        })
                        .OrderByDescending(x => x.Total)
                        .Take(5)
                        .ToList()
                        .Select(x =>
                        {
                            var prod = ctx.products.FirstOrDefault(p => p.ID == x.ProductId);

                            return new TopProductItem
                            {
                                ProductName = prod != null ? prod.Name : $"#{x.ProductId}",
                                Total = x.Total
                            };
                        })
                        .ToList();
                }
                else
                {
                    data.TopProducts = new List<TopProductItem>();
                }

                // Kur lookup — DB'den döviz baz kurları al (banka/ödeme tutarları için)
                var rateLookup = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
                // All active currency definitions, id to code; cheque currencies are looked up by
                // id through this map.
                var currIdToCode = ctx.fixedDefinitions
                    .Where(fd => fd.Type == 3 && fd.IsActive && !fd.IsDeleted)
                    .ToDictionary(fd => fd.Id, fd => fd.Code);

                // Her kaynak para birimi icin EN GUNCEL kuru al (bugün veya oncesi)
                var rateRows = ctx.currencyExchangeRates
                    .Where(r => r.TargetCurrencyId == baseCurrencyId && r.RateDate <= today)
                    .GroupBy(r => r.SourceCurrencyId)
                    .Select(g => new { CurrencyId = g.Key, Rate = g.OrderByDescending(r => r.RateDate).FirstOrDefault().Rate })
                    .ToList();
                // Rates whose currency has no active definition are left out of the lookup.
                foreach (var rr in rateRows)
                {
                    if (currIdToCode.ContainsKey(rr.CurrencyId))
                        rateLookup[currIdToCode[rr.CurrencyId]] = rr.Rate;
                }

                // ── Cek Senetleri - Onumuzdeki 28 gun (4 hafta)
                // Hafta bazli: 0-6, 7-13, 14-20, 21-27 gunleri
                var chequeCutoff = today.AddDays(28);
                var chequeQuery = ctx.cheques
                    .Where(x => x.DueDate >= today && x.DueDate < chequeCutoff
                        && x.Status == 0
                        && (!companyId.HasValue || x.CompanyId == companyId.Value));

                // In a restricted scope, cheques with no branch are kept along with those in
                // allowed branches.
                if (scope != null && !scope.HasFullAccess
                    && scope.AllowedBranchIds.Count > 0)
                {
                    var allowedBr = scope.AllowedBranchIds.ToList();
                    chequeQuery = chequeQuery.Where(x =>
                        !x.BranchId.HasValue || allowedBr.Contains(x.BranchId.Value));
                }

                var rawCheques = chequeQuery
                    .Select(x => new { x.DueDate, x.Amount, x.Currency })
                    .ToList();

                // Four seven-day buckets starting today: for week 1, wStart is today + 7, wEnd
                // today + 14, and the label shows today + 7 to today + 13.
                data.ChequesPerWeek = new List<WeekTotal>();
                for (int w = 0; w < 4; w++)
                {
                    var wStart = today.AddDays(w * 7);
                    var wEnd = wStart.AddDays(7);
                    var label = $"{wStart:dd.MM} - {wEnd.AddDays(-1):dd.MM}";
                    data.ChequesPerWeek.Add(new WeekTotal
                    {
                        Label = label,
                        Total = rawCheques
                            .Where(c => c.DueDate >= wStart && c.DueDate < wEnd)
                            .Sum(c =>
                            {
                                // Cheque currency is an id; an unknown id counts as base currency,
                                // and a currency with no rate is counted at 1.
                                var code = currIdToCode.ContainsKey(c.Currency) ? currIdToCode[c.Currency] : baseCurrencyCode;
                                var rate = string.Equals(code, baseCurrencyCode, StringComparison.OrdinalIgnoreCase)
                                    ? 1m
                                    : rateLookup.ContainsKey(code) ? rateLookup[code] : 1m;
                                return c.Amount * rate;
                            })
                    });
                }

                // ── Kasa / Banka ─ kendi para biriminden baz para birimine cevir
                // Kasa hareketleri
                var rawCashMovements = ctx.cashBoxMovements
                    .Join(ctx.cashBoxes, km => km.KasaId, k => k.ID, (km, k) => new { km, k })
                    .Where(x => x.km.MovementDate >= today && x.km.MovementDate < tomorrow
                        && (!companyId.HasValue || x.k.CompanyId == companyId.Value))
                    .Select(x => new
                    {
                        x.km.MovementType,
                        x.km.Amount,
                        x.k.Currency,
                        x.k.BranchId
                    });

                // Unlike the cheque filter, boxes with no branch are dropped here when the scope
                // is restricted to a non-empty branch list.
                if (scope != null && !scope.HasFullAccess && scope.AllowedBranchIds.Count > 0)
                {
                    var allowedBr = scope.AllowedBranchIds.ToList();
                    rawCashMovements = rawCashMovements.Where(x =>
                        x.BranchId.HasValue && allowedBr.Contains(x.BranchId.Value));
                }

                // BranchId was needed only for the filter, so the list read into memory keeps just
                // type, amount and currency.
                var cashList = rawCashMovements
                    .Select(x => new
                    {
                        x.MovementType,
                        x.Amount,
                        x.Currency
                    })
                    .ToList();

                // Type 1 counts as money in and type 2 as money out; other types are ignored. A
                // base or empty currency code uses rate 1, a known code its rate, and an unknown
                // code 1: 100 at rate 32 adds 3200.
                data.CashIn = cashList
                    .Where(m => m.MovementType == 1)
                    .Sum(m => m.Amount * (string.Equals(m.Currency, baseCurrencyCode, StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(m.Currency)
                        ? 1m
                        : rateLookup.ContainsKey(m.Currency) ? rateLookup[m.Currency] : 1m));
                data.CashOut = cashList
                    .Where(m => m.MovementType == 2)
                    .Sum(m => m.Amount * (string.Equals(m.Currency, baseCurrencyCode, StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(m.Currency)
                        ? 1m
                        : rateLookup.ContainsKey(m.Currency) ? rateLookup[m.Currency] : 1m));

                // Banka hareketleri
                var bankQuery = ctx.bankMovements
                    .Where(x => x.MovementDate >= today && x.MovementDate < tomorrow);
                if (companyId.HasValue)
                    bankQuery = bankQuery.Where(x => x.CompanyId == companyId.Value);

                var bankList = bankQuery
                    .Select(x => new { x.MovementType, x.Amount, x.Currency })
                    .ToList();

                // Bank currencies are codes, converted with the same rule as cash.
                data.BankIn = bankList
                    .Where(m => m.MovementType == 1)
                    .Sum(m => m.Amount * (string.Equals(m.Currency, baseCurrencyCode, StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(m.Currency)
                        ? 1m
                        : rateLookup.ContainsKey(m.Currency) ? rateLookup[m.Currency] : 1m));
                data.BankOut = bankList
                    .Where(m => m.MovementType == 2)
                    .Sum(m => m.Amount * (string.Equals(m.Currency, baseCurrencyCode, StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(m.Currency)
                        ? 1m
                        : rateLookup.ContainsKey(m.Currency) ? rateLookup[m.Currency] : 1m));

                // ── En Yuksek Borclular - Top 10 bakiyesi pozitif cariler
                data.TopReceivables = cariQuery
                    .Where(x => x.BalanceAmount > 0)
                    .OrderByDescending(x => x.BalanceAmount)
                    .Take(10)
                    .Select(x => new TopReceivableItem
                    {
                        Definition = x.Definition,
                        BalanceAmount = x.BalanceAmount
                    })
                    .ToList();

                // ── Bekleyen Onaylar - Aktif kullanicinin rol kontrolu ──
                var currentUser = MainForm.ActiveUserLogin;
                // Roles come from a separate SQL connection; any failure gives an empty list,
                // leaving only approvals assigned to the user directly.
                var currentRoles = GetCurrentUserRoles(ctx);

                var approvalQuery = ctx.approvalRequests
                    .Where(x => x.Status == Core.Entities.ApprovalStatus.Pending);

                // Kullanici sadece kendisine veya role atanmis onaylari gorsun
                if (!string.IsNullOrEmpty(currentUser))
                {
                    // A request matches if it names this user or a role the user holds; the role
                    // list becomes an SQL IN test.
                    approvalQuery = approvalQuery.Where(x =>
                        x.ApproverUserLogin == currentUser
                        || (x.ApproverRoleName != null && currentRoles.Contains(x.ApproverRoleName)));
                }

                // Newest ten requests first; a missing amount is shown as 0.
                data.PendingApprovals = approvalQuery
                    .OrderByDescending(x => x.RequestDate)
                    .Take(10)
                    .Select(x => new PendingApprovalItem
                    {
                        DocumentNumber = x.DocumentNumber,
                        DocumentAmount = x.DocumentAmount ?? 0,
                        RequestDate = x.RequestDate,
                        RequestedBy = x.RequestedBy
                    })
                    .ToList();
            }

            // ── Kritik Stoklar (ayrı DbContext) ──
            try
            {
                data.CriticalStockCount = StockAlertListForm.GetCriticalStockCount(
                    MainForm.ConnectionString, companyId);
            }
            catch
            {
                data.CriticalStockCount = 0;
            }

            // ── E-Belge Widget: Gönderilecekler / Gelenler / Bekleyenler ──
            try
            {
                // A fresh context inside its own try: if any of these queries throws, the counts
                // not yet set stay at their default 0.
                using (var ctx = new Data.SuiteDbContext(MainForm.ConnectionString))
                {
                    // 1) Gönderilecekler — EDocumentOutbox PENDING + QUEUED
                    data.EDocPendingSendCount = ctx.eDocumentOutbox.Count(x =>
                        x.CompanyId == companyId &&
                        (x.Status == "PENDING" ||
                         x.Status == "QUEUED"));

                    // 2) Gelenler — Son 30 günde inbox'a gelmiş tüm e-belgeler
                    var thirtyDaysAgo = today.AddDays(-30);
                    // Inbox documents of the active company created from midnight 30 days before
                    // today onward.
                    data.EDocIncomingCount = ctx.eDocumentInbox.Count(x =>
                        x.CompanyId == companyId &&
                        x.CreateDate >= thirtyDaysAgo);

                    // 3) Bekleyenler — TicariFatura PENDING (henüz Kabul/Red cevabı yok)
                    data.EDocPendingResponseCount = ctx.eDocumentInbox.Count(x =>
                        x.CompanyId == companyId &&
                        x.ProfileId == "TICARIFATURA" &&
                        x.ResponseStatus == "PENDING");
                }
            }
            catch
            {
                // E-belge tabloları yoksa sayılar sıfır kalır
            }

            return data;
        }

        /// <summary>
        /// Writes one fetched result into every label, series and grid; it touches controls, so it
        /// must run on the UI thread.
        /// </summary>
        private void BindDataToUI(DashboardData data)
        {
            // KPI degerleri
            _lblTodaySalesValue.Text = data.TodaySales.ToString("N2");
            _lblMonthlySalesValue.Text = data.MonthlySales.ToString("N2");
            _lblReceivableValue.Text = data.TotalReceivable.ToString("N2");
            _lblPayableValue.Text = data.TotalPayable.ToString("N2");
            _lblCriticalStockValue.Text = data.CriticalStockCount.ToString();

            // Monthly profit is sales minus purchases for the month to date; green when zero or
            // more, red when negative.
            var profit = data.MonthlySales - data.MonthlyPurchases;
            _lblMonthlyProfitValue.Text = profit.ToString("N2");
            _lblMonthlyProfitValue.Appearance.ForeColor =
                profit >= 0 ? Color.FromArgb(76, 175, 80) : Color.FromArgb(239, 83, 80);

            SetDeltaLabel(_lblMonthlySalesDelta, data.MonthlySales, data.PrevMonthlySales);
            // Previous month profit uses the same formula so the delta compares like with like.
            var prevProfit = data.PrevMonthlySales - data.PrevMonthlyPurchases;
            SetDeltaLabel(_lblMonthlyProfitDelta, profit, prevProfit);

            // ── Satış/Alış Trend Grafigi
            _seriesSales.Points.Clear();
            _seriesPurchase.Points.Clear();
            foreach (var m in data.SalesByMonth)
                _seriesSales.Points.Add(new DevExpress.XtraCharts.SeriesPoint(m.Date, (double)m.Total));
            foreach (var m in data.PurchaseByMonth)
                _seriesPurchase.Points.Add(new DevExpress.XtraCharts.SeriesPoint(m.Date, (double)m.Total));

            // ── En Cok Satilanlar Grafigi
            _seriesTopProducts.Points.Clear();
            // Points are added in the list's order, which FetchDashboardData already sorted from
            // largest to smallest.
            if (data.TopProducts.Count > 0)
            {
                // Sıralama: En yüksekten en düşüğe
                foreach (var p in data.TopProducts)
                    _seriesTopProducts.Points.Add(new DevExpress.XtraCharts.SeriesPoint(p.ProductName, (double)p.Total));
            }

            // ── Cek Grafigi
            _seriesCheques.Points.Clear();
            foreach (var w in data.ChequesPerWeek)
                _seriesCheques.Points.Add(new DevExpress.XtraCharts.SeriesPoint(w.Label, (double)w.Total));

            // ── Kasa/Banka
            _lblCashInValue.Text = data.CashIn.ToString("N2");
            _lblCashOutValue.Text = data.CashOut.ToString("N2");
            _lblBankInValue.Text = data.BankIn.ToString("N2");
            _lblBankOutValue.Text = data.BankOut.ToString("N2");

            // ── E-Belge Widget (Gönderilecek / Son 30 gün / Bekleyen cevaplar)
            _lblEDocPendingSendValue.Text = data.EDocPendingSendCount.ToString();
            _lblEDocIncomingValue.Text = data.EDocIncomingCount.ToString();
            _lblEDocPendingResponseValue.Text = data.EDocPendingResponseCount.ToString();

            // ── Tablolar
            _gridTopReceivables.DataSource = data.TopReceivables;
            _viewTopReceivables.BestFitColumns();
            _gridPendingApprovals.DataSource = data.PendingApprovals;
            _viewPendingApprovals.BestFitColumns();
        }

        /// <summary>
        /// Shows the percentage change from previous to current with an up or down arrow; dividing
        /// by the absolute previous value keeps the direction right for negative bases.
        /// </summary>
        private void SetDeltaLabel(LabelControl lbl, decimal current, decimal previous)
        {
            // A previous value of 0 has no percentage change, so the label is hidden instead of
            // dividing by zero.
            if (previous == 0)
            {
                lbl.Visible = false;
                return;
            }
            // Current 120 against previous 100 gives (20 / 100) × 100 = 20, shown as "%20.0" with
            // an up arrow; current -50 against previous -100 gives +50 and also goes up.
            var pct = ((current - previous) / Math.Abs(previous)) * 100m;
            bool up = pct >= 0;
            var arrow = up ? "\u25B2" : "\u25BC";
            lbl.Text = $"{arrow} %{Math.Abs(pct):N1}";
            lbl.Appearance.ForeColor = up ? Color.FromArgb(76, 175, 80) : Color.FromArgb(239, 83, 80);
            lbl.Visible = true;
        }

        /// <summary>
        /// Panellerin her yerine tıklanabilir olması için tüm alt kontrollere click handler verir.
        /// </summary>
        private void SetClickableRecursive(System.Windows.Forms.Control control, EventHandler handler)
        {
            // Sets the cursor and handler on this control, then descends depth first; controls
            // added later do not get the handler.
            control.Cursor = System.Windows.Forms.Cursors.Hand;
            control.Click += handler;
            foreach (System.Windows.Forms.Control child in control.Controls)
                SetClickableRecursive(child, handler);
        }

        /// <summary>
        /// Aktif kullanicinin rolleri: SQL'de rol tablosu uzerinden sorgulanir.
        /// </summary>
        private List<string> GetCurrentUserRoles(SuiteDbContext context)
        {
            // Starts empty and is returned as it stands if anything fails, so the caller never
            // receives null.
            var roles = new List<string>();
            try
            {
                // Opens its own connection from the context's connection string instead of using
                // the context, and closes it with using.
                using (var con = new SqlConnection(context.Database.Connection.ConnectionString))
                {
                    con.Open();
                    using (var cmd = new SqlCommand(@"
                        SELECT r.[Name]
                        FROM Bravatix_Roles r
                        JOIN Bravatix_UserRoles ur ON ur.RoleID = r.ID
                        JOIN Bravatix_Users u ON u.ID = ur.UserID
                        WHERE u.Username = @login", con))
                    {
                        // The login is passed as a parameter, not spliced into the SQL text.
                        cmd.Parameters.AddWithValue("@login", MainForm.ActiveUserLogin);
                        using (var reader = cmd.ExecuteReader())
                        {
                            // A role with a null name makes GetString throw; the catch then
                            // returns only the roles read before it.
                            while (reader.Read())
                                roles.Add(reader.GetString(0));
                        }
                    }
                }
            }
            catch { }

            return roles;
        }

        #endregion
    }
}
