/*
 * Lists active products that have a minimum stock or reorder point, works out each one's stock on
 * the fly from invoice lines and stock voucher lines, and flags those at or below a threshold. The
 * constructor builds the controls and hooks Load. LoadDataAsync then runs LoadStockAlertRows on a
 * worker thread and keeps the full result in _allRows, and ApplyFilter chooses what the grid binds
 * to from the toggle. A double click opens the product form and reloads after an OK.
 * GetCriticalStockCount is static and needs no form: it repeats the same stock sum and counts only
 * the rows at or below the minimum.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Helpers;
using WelroRex.Localization;
using System.Data.SqlClient;
using System.Linq;

namespace WelroRex
{
    /// <summary>
    /// Stok Uyarı Listesi - Minimum/Reorder stok altında kalan ürünleri gösterir.
    /// </summary>
    public class StockAlertListForm : XtraForm
    {
        private GridControl _gridControl;
        private GridView _gridView;
        private ToggleSwitch _toggleShowAll;
        private LabelControl _lblToggle;
        private SimpleButton _btnRefresh;
        /// <summary>
        /// Holds the full result of the last successful load, including products with no alert.
        /// ApplyFilter reads it instead of the database, so flipping the toggle never queries
        /// again. It stays null until a load finishes.
        /// </summary>
        private BindingList<StockAlertRow> _allRows;

        public StockAlertListForm()
        {
            Text = LanguageManager.T("StockAlert.Title");
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            MinimumSize = new Size(900, 500);
            Size = new Size(1000, 600);

            BuildUI();
            // Loading starts on Load, after BuildUI has created every control that LoadDataAsync
            // touches.
            Load += async (s, e) => await LoadDataAsync();
        }

        private void BuildUI()
        {
            SuspendLayout();

            // Üst panel: toggle + buton
            var topPanel = new PanelControl { Dock = DockStyle.Top, Height = 45, Padding = new Padding(8) };

            _lblToggle = new LabelControl { Text = LanguageManager.T("StockAlert.ShowAllToggle"), Location = new Point(12, 14) };
            _toggleShowAll = new ToggleSwitch
            {
                Location = new Point(130, 11),
                Properties = { OffText = "", OnText = "" },
                IsOn = false
            };
            // Toggling only rebinds from the rows already loaded; it does not reload.
            _toggleShowAll.Toggled += (s, e) => ApplyFilter();

            _btnRefresh = new SimpleButton
            {
                Text = LanguageManager.T("Common.Refresh"),
                Size = new Size(100, 28),
                Anchor = AnchorStyles.Right | AnchorStyles.Top
            };
            // LoadDataAsync disables this button until it finishes, so a second click cannot start
            // an overlapping load.
            _btnRefresh.Click += async (s, e) => await LoadDataAsync();

            topPanel.Controls.Add(_lblToggle);
            topPanel.Controls.Add(_toggleShowAll);
            topPanel.Controls.Add(_btnRefresh);

            // Grid
            _gridControl = new GridControl { Dock = DockStyle.Fill };
            _gridView = new GridView(_gridControl);
            _gridControl.MainView = _gridView;
            _gridControl.ViewCollection.Add(_gridView);

            SetupGrid();

            Controls.Add(_gridControl);
            // The Fill grid is added before the Top panel because WinForms docks the last-added
            // control first. The panel therefore takes the top strip and the grid fills the rest.
            Controls.Add(topPanel);

            // Buton konumu: resize'da güncelle
            Resize += (s, e) =>
            {
                // Right-aligns the button 12 pixels from the panel edge. With a panel 1000 pixels
                // wide and a 100-pixel button it lands at x = 888, y = 8.
                _btnRefresh.Location = new Point(topPanel.Width - _btnRefresh.Width - 12, 8);
            };

            ResumeLayout(false);
        }

        private void SetupGrid()
        {
            _gridView.OptionsView.ShowGroupPanel = false;
            // The auto filter row lets users narrow columns further, on top of whatever the toggle
            // already filtered.
            _gridView.OptionsView.ShowAutoFilterRow = true;
            _gridView.OptionsBehavior.Editable = false;
            _gridView.OptionsBehavior.ReadOnly = true;

            var colCode = new GridColumn { Caption = LanguageManager.T("StockAlert.ColProductCode"), FieldName = "ProductCode", Visible = true, VisibleIndex = 0, Width = 120 };
            var colName = new GridColumn { Caption = LanguageManager.T("StockAlert.ColProductName"), FieldName = "ProductName", Visible = true, VisibleIndex = 1, Width = 250 };
            var colStock = new GridColumn { Caption = LanguageManager.T("StockAlert.ColCurrentStock"), FieldName = "CurrentStock", Visible = true, VisibleIndex = 2, Width = 120 };
            colStock.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colStock.DisplayFormat.FormatString = "N2";
            var colMinStock = new GridColumn { Caption = LanguageManager.T("StockAlert.ColMinStock"), FieldName = "MinimumStock", Visible = true, VisibleIndex = 3, Width = 120 };
            colMinStock.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colMinStock.DisplayFormat.FormatString = "N2";
            var colReorderPoint = new GridColumn { Caption = LanguageManager.T("StockAlert.ColReorderPoint"), FieldName = "ReorderPoint", Visible = true, VisibleIndex = 4, Width = 120 };
            colReorderPoint.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colReorderPoint.DisplayFormat.FormatString = "N2";
            var colCost = new GridColumn { Caption = LanguageManager.T("Form.Product.LabelAvgCost"), FieldName = "AverageCost", Visible = true, VisibleIndex = 5, Width = 120 };
            colCost.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            // Average cost shows four decimals, while the quantity columns show two.
            colCost.DisplayFormat.FormatString = "N4";
            var colStatus = new GridColumn { Caption = LanguageManager.T("StockAlert.ColStatus"), FieldName = "StatusText", Visible = true, VisibleIndex = 6, Width = 100 };

            _gridView.Columns.AddRange(new[] { colCode, colName, colStock, colMinStock, colReorderPoint, colCost, colStatus });

            // Satır renklendirme
            _gridView.RowCellStyle += (s, e) =>
            {
                // Only the status cell is styled. AlertLevel 2 is red, 1 is orange-red, and any
                // other value is green.
                if (e.Column.FieldName == "StatusText")
                {
                    var row = _gridView.GetRow(e.RowHandle) as StockAlertRow;
                    if (row != null)
                    {
                        if (row.AlertLevel == 2)
                        {
                            e.Appearance.ForeColor = Color.Red;
                        }
                        else if (row.AlertLevel == 1)
                        {
                            e.Appearance.ForeColor = Color.OrangeRed;
                        }
                        else
                        {
                            e.Appearance.ForeColor = Color.Green;
                        }
                        // A new bold Font is built from the cell's current font each time a status
                        // cell is styled.
                        e.Appearance.Font = new Font(e.Appearance.Font, FontStyle.Bold);
                    }
                }
            };

            // Çift tıklama: Ürün kartını aç
            _gridView.DoubleClick += async (s, e) =>
            {
                var row = _gridView.GetFocusedRow() as StockAlertRow;
                if (row == null) return;

                using (var form = new ProductProcessForm())
                {
                    form.ID = row.ProductId;
                    // The list reloads only when the product form returns OK; a cancelled edit
                    // leaves the grid as it is.
                    if (form.ShowDialog(this) == DialogResult.OK)
                    {
                        await LoadDataAsync();
                    }
                }
            };
        }

        private async Task LoadDataAsync()
        {
            try
            {
                // Clearing the binding first empties the grid while the query runs, so rows from
                // the previous load are not shown as current.
                _gridControl.DataSource = null;
                _btnRefresh.Enabled = false;
                BravatixLoadingForm.BeginLoading(this, null);

                // The database work runs on a pool thread. The code after the await then uses the
                // rows to build _allRows and bind the grid.
                var rows = await Task.Run(() => LoadStockAlertRows());

                _allRows = new BindingList<StockAlertRow>(rows);
                ApplyFilter();
            }
            catch (Exception ex)
            {
                // On failure the grid stays cleared and _allRows keeps whatever the previous load
                // stored.
                WelroRex.Helpers.AppErrorHandler.Handle(ex, LanguageManager.T("StockAlert.LoadError"));
            }
            finally
            {
                // The finally block closes the loading overlay and re-enables refresh on both
                // success and failure.
                BravatixLoadingForm.EndLoading();
                _btnRefresh.Enabled = true;
            }
        }

        private List<StockAlertRow> LoadStockAlertRows()
        {
            // The three status texts are resolved once per load and shared by every row.
            string statusCritical = LanguageManager.T("StockAlert.StatusCritical");
            string statusWarning = LanguageManager.T("StockAlert.StatusWarning");
            string statusOk = LanguageManager.T("StockAlert.StatusOk");
            var rows = new List<StockAlertRow>();

            using (var con = new SqlConnection(MainForm.ConnectionString))
            {
                // The query sums signed quantities per product. Invoice types 11 and 2 add, types
                // 1 and 12 subtract, and other types count zero. Voucher types 2 and 4 add and 1
                // and 3 subtract; type 5 subtracts at WarehouseId and adds again at
                // TargetWarehouseId. A product with no movement gets 0 through ISNULL. Only Status
                // = 1 products with at least one threshold come back, ordered critical, then
                // warning, then the rest, each group by name.
                con.Open();

                // Her ürünün toplam stok miktarını hesapla
                string sql = @"
;WITH InvoiceStock AS (
    SELECT d.ProductId, i.WarehouseId,
           SUM(CASE WHEN i.InvoiceType IN (11,2) THEN d.Quantity     -- Alış + Satış İade = giriş
                    WHEN i.InvoiceType IN (1,12) THEN -d.Quantity     -- Satış + Alış İade = çıkış
                    ELSE 0 END) AS Qty
    FROM Bravatix_InvoiceDetails d
    INNER JOIN Bravatix_Invoices i ON d.InvoiceId = i.ID
    WHERE d.ProductId IS NOT NULL AND i.WarehouseId IS NOT NULL
          AND (@CompanyId IS NULL OR i.CompanyId = @CompanyId)
    GROUP BY d.ProductId, i.WarehouseId
),
SlipStock AS (
    SELECT l.ProductId, v.WarehouseId,
           SUM(CASE WHEN v.SlipType IN (2,4) THEN l.Quantity    -- SayımFazlası + Üretim = giriş
                    WHEN v.SlipType IN (1,3) THEN -l.Quantity   -- SayımEksiği + Fire = çıkış
                    WHEN v.SlipType = 5 THEN -l.Quantity        -- DepoAktarım kaynak = çıkış
                    ELSE 0 END) AS Qty
    FROM Bravatix_StockVoucherLines l
    INNER JOIN Bravatix_StockVouchers v ON l.VoucherId = v.ID
    WHERE @CompanyId IS NULL OR v.CompanyId = @CompanyId
    GROUP BY l.ProductId, v.WarehouseId

    UNION ALL

    SELECT l.ProductId, v.TargetWarehouseId AS WarehouseId,
           SUM(l.Quantity) AS Qty    -- DepoAktarım hedef = giriş
    FROM Bravatix_StockVoucherLines l
    INNER JOIN Bravatix_StockVouchers v ON l.VoucherId = v.ID
    WHERE v.SlipType = 5 AND v.TargetWarehouseId IS NOT NULL
          AND (@CompanyId IS NULL OR v.CompanyId = @CompanyId)
    GROUP BY l.ProductId, v.TargetWarehouseId
),
AllStock AS (
    SELECT ProductId, SUM(Qty) AS TotalStock
    FROM (
        SELECT ProductId, Qty FROM InvoiceStock
        UNION ALL
        SELECT ProductId, Qty FROM SlipStock
    ) x
    GROUP BY ProductId
)
SELECT p.ID, p.Code, p.Name, ISNULL(s.TotalStock, 0) AS CurrentStock,
       p.MinimumStock, p.ReorderPoint, p.AverageCost
FROM Bravatix_Products p
LEFT JOIN AllStock s ON s.ProductId = p.ID
WHERE p.Status = 1
  AND (p.MinimumStock IS NOT NULL OR p.ReorderPoint IS NOT NULL)
ORDER BY
    CASE WHEN p.MinimumStock IS NOT NULL AND ISNULL(s.TotalStock,0) <= p.MinimumStock THEN 0
         WHEN p.ReorderPoint IS NOT NULL AND ISNULL(s.TotalStock,0) <= p.ReorderPoint THEN 1
         ELSE 2 END,
    p.Name";

                using (var cmd = new SqlCommand(sql, con))
                {
                    // A null ActiveCompanyId becomes DBNull, which makes every @CompanyId IS NULL
                    // test true and so includes all companies.
                    cmd.Parameters.AddWithValue("@CompanyId", (object)MainForm.ActiveCompanyId ?? DBNull.Value);
                    cmd.CommandTimeout = 30;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // CurrentStock is never NULL here, because the query wraps it in
                            // ISNULL.
                            decimal currentStock = reader.GetDecimal(reader.GetOrdinal("CurrentStock"));

                            // The thresholds stay nullable at this point so that a missing one
                            // cannot trigger an alert.
                            decimal? minStock = reader.IsDBNull(reader.GetOrdinal("MinimumStock"))
                                ? (decimal?)null : reader.GetDecimal(reader.GetOrdinal("MinimumStock"));

                            decimal? reorder = reader.IsDBNull(reader.GetOrdinal("ReorderPoint"))
                                ? (decimal?)null : reader.GetDecimal(reader.GetOrdinal("ReorderPoint"));

                            decimal avgCost = reader.IsDBNull(reader.GetOrdinal("AverageCost"))
                                ? 0m : reader.GetDecimal(reader.GetOrdinal("AverageCost"));

                            int alertLevel = 0;
                            string statusText = statusOk;

                            // Minimum is checked before the reorder point, and both tests use <=.
                            // With min 10 and reorder 20, stock 10 gives level 2, stock 15 gives
                            // 1, and stock 25 gives 0. With no minimum and reorder 8, stock 8
                            // gives 1.
                            if (minStock.HasValue && currentStock <= minStock.Value)
                            {
                                alertLevel = 2;
                                statusText = statusCritical;
                            }
                            else if (reorder.HasValue && currentStock <= reorder.Value)
                            {
                                alertLevel = 1;
                                statusText = statusWarning;
                            }

                            // GetValueOrDefault shows a missing threshold as 0 in the grid; the
                            // alert level above was computed from the nullable values.
                            rows.Add(new StockAlertRow
                            {
                                ProductId = reader.GetInt32(reader.GetOrdinal("ID")),
                                ProductCode = reader.IsDBNull(reader.GetOrdinal("Code")) ? "" : reader.GetString(reader.GetOrdinal("Code")),
                                ProductName = reader.IsDBNull(reader.GetOrdinal("Name")) ? "" : reader.GetString(reader.GetOrdinal("Name")),
                                CurrentStock = currentStock,
                                MinimumStock = minStock.GetValueOrDefault(),
                                ReorderPoint = reorder.GetValueOrDefault(),
                                AverageCost = avgCost,
                                AlertLevel = alertLevel,
                                StatusText = statusText
                            });
                        }
                    }
                }
            }

            return rows;
        }

        private void ApplyFilter()
        {
            // Guards against a toggle before the first load completes, when there is nothing to
            // bind.
            if (_allRows == null) return;

            if (_toggleShowAll.IsOn)
            {
                _gridControl.DataSource = _allRows;
            }
            else
            {
                // Sadece uyarılı ürünleri göster
                var filtered = new BindingList<StockAlertRow>(
                    _allRows.Where(r => r.AlertLevel > 0).ToList());
                // The filtered copy keeps the SQL order, so critical rows still come before
                // warnings.
                _gridControl.DataSource = filtered;
            }
        }

        /// <summary>
        /// Minimum stok altındaki aktif ürün sayısı.
        /// </summary>
        public static int GetCriticalStockCount(string connectionString, int? companyId)
        {
            using (var con = new SqlConnection(connectionString))
            {
                con.Open();
                // Counts the same products that LoadStockAlertRows marks as level 2: summed stock
                // at or below MinimumStock, with the reorder point ignored. Stock is grouped per
                // product only, and voucher type 5 is subtracted in the CASE and added back by the
                // TargetWarehouseId branch. The method opens its own connection from the string it
                // is given, so it does not depend on MainForm.
                string sql = @"
;WITH InvoiceStock AS (
    SELECT d.ProductId, SUM(CASE WHEN i.InvoiceType IN (11,2) THEN d.Quantity
                                 WHEN i.InvoiceType IN (1,12) THEN -d.Quantity ELSE 0 END) AS Qty
    FROM Bravatix_InvoiceDetails d
    INNER JOIN Bravatix_Invoices i ON d.InvoiceId = i.ID
    WHERE d.ProductId IS NOT NULL AND i.WarehouseId IS NOT NULL
          AND (@CompanyId IS NULL OR i.CompanyId = @CompanyId)
    GROUP BY d.ProductId
),
SlipStock AS (
    SELECT l.ProductId,
           SUM(CASE WHEN v.SlipType IN (2,4) THEN l.Quantity
                    WHEN v.SlipType IN (1,3,5) THEN -l.Quantity ELSE 0 END) AS Qty
    FROM Bravatix_StockVoucherLines l
    INNER JOIN Bravatix_StockVouchers v ON l.VoucherId = v.ID
    WHERE @CompanyId IS NULL OR v.CompanyId = @CompanyId
    GROUP BY l.ProductId

    UNION ALL

    SELECT l.ProductId, SUM(l.Quantity) AS Qty
    FROM Bravatix_StockVoucherLines l
    INNER JOIN Bravatix_StockVouchers v ON l.VoucherId = v.ID
    WHERE v.SlipType = 5 AND v.TargetWarehouseId IS NOT NULL
          AND (@CompanyId IS NULL OR v.CompanyId = @CompanyId)
    GROUP BY l.ProductId
),
AllStock AS (
    SELECT ProductId, SUM(Qty) AS TotalStock
    FROM (SELECT ProductId, Qty FROM InvoiceStock UNION ALL SELECT ProductId, Qty FROM SlipStock) x
    GROUP BY ProductId
)
SELECT COUNT(*)
FROM Bravatix_Products p
LEFT JOIN AllStock s ON s.ProductId = p.ID
WHERE p.Status = 1 AND p.MinimumStock IS NOT NULL
  AND ISNULL(s.TotalStock, 0) <= p.MinimumStock";

                using (var cmd = new SqlCommand(sql, con))
                {
                    // A null companyId disables the company filter, as in the list query.
                    cmd.Parameters.AddWithValue("@CompanyId", (object)companyId ?? DBNull.Value);
                    cmd.CommandTimeout = 30;
                    // COUNT(*) returns an SQL int, so ExecuteScalar yields a boxed int and the
                    // direct cast holds.
                    return (int)cmd.ExecuteScalar();
                }
            }
        }
    }

    /// <summary>
    /// A flat row bound to the grid. SetupGrid's columns find these properties by FieldName, so a
    /// renamed property no longer feeds its column.
    /// </summary>
    public class StockAlertRow
    {
        public int ProductId { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public decimal CurrentStock { get; set; }
        public decimal MinimumStock { get; set; }
        public decimal ReorderPoint { get; set; }
        public decimal AverageCost { get; set; }
        /// <summary>
        /// LoadStockAlertRows sets this value, and both the status colouring and ApplyFilter's &gt;
        /// 0 test read it.
        /// </summary>
        public int AlertLevel { get; set; } // 0=normal, 1=reorder altı, 2=minimum altı
        public string StatusText { get; set; }
    }
}
