/*
 * Shows each active product's current stock and last-12-month sales in a read-only grid, together
 * with a turnover rate, days of stock, stock value and a status. The constructor builds the
 * controls. The Load event, the refresh button and a grid double-click (after the edit dialog
 * returns OK) all call LoadDataAsync. LoadDataAsync runs LoadTurnoverRows on a worker thread and
 * then binds the resulting StockTurnoverRow list. LoadTurnoverRows gets stock and yearly sales
 * from one SQL query filtered by the active company, then works out the rate, days, a numeric
 * level and a status text in C#. That level sets the colour of the status column, and the grid can
 * be exported to xlsx.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Helpers;
using WelroRex.Localization;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace WelroRex
{
    /// <summary>
    /// Devir Hızı = Son 12 ay satış miktarı / Mevcut stok
    /// </summary>
    public class StockTurnoverForm : XtraForm
    {
        private GridControl _gridControl;
        private GridView _gridView;
        private SimpleButton _btnRefresh;
        private SimpleButton _btnExport;
        /// <summary>
        /// Replaced with a new list on every load; the grid is rebound to it instead of being
        /// updated row by row.
        /// </summary>
        private BindingList<StockTurnoverRow> _rows;

        public StockTurnoverForm()
        {
            Text = LanguageManager.T("StockTurnover.Title");
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            MinimumSize = new System.Drawing.Size(950, 500);
            Size = new System.Drawing.Size(1100, 650);

            BuildUI();
            // The query runs only when the form loads, not in the constructor. Because the handler
            // is an async lambda, errors must be caught inside LoadDataAsync, which does so.
            Load += async (s, e) => await LoadDataAsync();
        }

        private void BuildUI()
        {
            // Paired with ResumeLayout(false) at the end, so the panel, buttons and grid are added
            // without a layout pass after each one.
            SuspendLayout();

            var topPanel = new PanelControl
            {
                Dock = DockStyle.Top, Height = 45,
                Padding = new Padding(8)
            };

            var lblTitle = new LabelControl
            {
                Text = LanguageManager.T("StockTurnover.Title"),
                Location = new System.Drawing.Point(12, 14)
            };
            lblTitle.Appearance.FontSizeDelta = 2;
            lblTitle.Appearance.FontStyleDelta = System.Drawing.FontStyle.Bold;

            _btnRefresh = new SimpleButton
            {
                Text = LanguageManager.T("Common.Refresh"),
                Size = new System.Drawing.Size(100, 28),
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            _btnRefresh.Click += async (s, e) => await LoadDataAsync();

            _btnExport = new SimpleButton
            {
                Text = LanguageManager.T("Common.Export"),
                Size = new System.Drawing.Size(100, 28),
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            _btnExport.Click += (s, e) =>
            {
                // The file is written only if the user confirms the dialog; the using block
                // disposes the dialog in both cases.
                using (var dlg = new SaveFileDialog
                {
                    Filter = "Excel|*.xlsx",
                    FileName = "StokDevirHizi.xlsx"
                })
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                        _gridView.ExportToXlsx(dlg.FileName);
                }
            };

            topPanel.Controls.Add(lblTitle);
            topPanel.Controls.Add(_btnExport);
            topPanel.Controls.Add(_btnRefresh);

            _gridControl = new GridControl { Dock = DockStyle.Fill };
            _gridView = new GridView(_gridControl);
            _gridControl.MainView = _gridView;
            _gridControl.ViewCollection.Add(_gridView);

            SetupGrid();

            // The grid is added before the top panel. WinForms docks the last-added control first,
            // so the panel claims the top 45 pixels and the grid fills the rest.
            Controls.Add(_gridControl);
            Controls.Add(topPanel);

            // The buttons are positioned by hand from the panel width. For a 1100-pixel panel,
            // refresh lands at x=988 and export at x=868, so export's right edge (968) leaves an
            // 8-pixel gap before refresh.
            Resize += (s, e) =>
            {
                _btnRefresh.Location = new System.Drawing.Point(topPanel.Width - _btnRefresh.Width - 12, 8);
                _btnExport.Location = new System.Drawing.Point(topPanel.Width - _btnRefresh.Width - _btnExport.Width - 20, 8);
            };

            ResumeLayout(false);
        }

        private void SetupGrid()
        {
            _gridView.OptionsView.ShowGroupPanel = false;
            _gridView.OptionsView.ShowAutoFilterRow = true;
            _gridView.OptionsView.ShowFooter = true;
            _gridView.OptionsBehavior.Editable = false;
            _gridView.OptionsBehavior.ReadOnly = true;

            AddColumn("ProductCode", LanguageManager.T("StockTurnover.ColProductCode"), 120, 0);
            AddColumn("ProductName", LanguageManager.T("StockTurnover.ColProductName"), 220, 1);
            AddColumn("HasVariants", "Varyantlı", 70, 2);

            var colStock = AddColumn("CurrentStock", LanguageManager.T("StockTurnover.ColCurrentStock"), 110, 3);
            colStock.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colStock.DisplayFormat.FormatString = "N2";

            var colAnnualQty = AddColumn("AnnualSalesQty", LanguageManager.T("StockTurnover.ColAnnualSales"), 120, 4);
            colAnnualQty.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colAnnualQty.DisplayFormat.FormatString = "N2";

            var colRate = AddColumn("TurnoverRate", LanguageManager.T("StockTurnover.ColTurnoverRate"), 110, 5);
            colRate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colRate.DisplayFormat.FormatString = "N1";

            var colDays = AddColumn("DaysOfStock", LanguageManager.T("StockTurnover.ColDaysOfStock"), 110, 6);
            colDays.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colDays.DisplayFormat.FormatString = "N0";

            var colCost = AddColumn("AverageCost", LanguageManager.T("StockTurnover.ColAvgCost"), 110, 7);
            colCost.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colCost.DisplayFormat.FormatString = "N4";

            var colValue = AddColumn("StockValue", LanguageManager.T("StockTurnover.ColStockValue"), 120, 8);
            colValue.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colValue.DisplayFormat.FormatString = "N2";
            // The footer total counts only positive stock, because LoadTurnoverRows sets
            // StockValue to 0 for rows with zero or negative stock.
            colValue.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            colValue.SummaryItem.DisplayFormat = "{0:N2}";

            AddColumn("StatusText", LanguageManager.T("StockTurnover.ColStatus"), 100, 9);

            // Only the status cell is styled. TurnoverLevel 0 is red, 1 orange-red and 2 dark
            // goldenrod; any other value, including 3, gets green. The text is bold in each case.
            _gridView.RowCellStyle += (s, e) =>
            {
                if (e.Column.FieldName == "StatusText")
                {
                    var row = _gridView.GetRow(e.RowHandle) as StockTurnoverRow;
                    if (row == null) return;
                    if (row.TurnoverLevel == 0) e.Appearance.ForeColor = System.Drawing.Color.Red;
                    else if (row.TurnoverLevel == 1) e.Appearance.ForeColor = System.Drawing.Color.OrangeRed;
                    else if (row.TurnoverLevel == 2) e.Appearance.ForeColor = System.Drawing.Color.DarkGoldenrod;
                    else e.Appearance.ForeColor = System.Drawing.Color.Green;
                    e.Appearance.Font = new System.Drawing.Font(e.Appearance.Font, System.Drawing.FontStyle.Bold);
                }
            };

            // Opens the product editor for the focused row's ProductId. The whole list is reloaded
            // only when the editor returns OK.
            _gridView.DoubleClick += async (s, e) =>
            {
                var row = _gridView.GetFocusedRow() as StockTurnoverRow;
                if (row == null) return;
                using (var form = new ProductProcessForm())
                {
                    form.ID = row.ProductId;
                    if (form.ShowDialog(this) == DialogResult.OK)
                        await LoadDataAsync();
                }
            };
        }

        private GridColumn AddColumn(string fieldName, string caption, int width, int visibleIndex)
        {
            var col = new GridColumn { FieldName = fieldName, Caption = caption, Visible = true, VisibleIndex = visibleIndex, Width = width };
            _gridView.Columns.Add(col);
            return col;
        }

        /// <summary>
        /// Clears the grid and disables refresh while loading. The finally block closes the loading
        /// indicator and re-enables refresh even when the query throws; the error itself goes to
        /// AppErrorHandler with a localized message.
        /// </summary>
        private async System.Threading.Tasks.Task LoadDataAsync()
        {
            try
            {
                _gridControl.DataSource = null;
                _btnRefresh.Enabled = false;
                BravatixLoadingForm.BeginLoading(this, null);

                // The blocking ADO.NET work runs off the UI thread. The await resumes on the
                // form's thread, so the binding below happens there.
                var rows = await System.Threading.Tasks.Task.Run(() => LoadTurnoverRows());

                _rows = new BindingList<StockTurnoverRow>(rows);
                _gridControl.DataSource = _rows;
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("StockTurnover.LoadError"));
            }
            finally
            {
                BravatixLoadingForm.EndLoading();
                _btnRefresh.Enabled = true;
            }
        }

        private System.Collections.Generic.List<StockTurnoverRow> LoadTurnoverRows()
        {
            // The localized status texts are looked up once, before the reader loop, rather than
            // once per row.
            var sTxtDead = LanguageManager.T("StockTurnover.StatusDead");
            var sTxtSlow = LanguageManager.T("StockTurnover.StatusSlow");
            var sTxtNormal = LanguageManager.T("StockTurnover.StatusNormal");
            var sTxtFast = LanguageManager.T("StockTurnover.StatusFast");
            var sTxtNoStock = LanguageManager.T("StockTurnover.StatusNoStock");

            // Rows keep the SQL order: products with positive stock and no sales come first (sort
            // key 0), then those with both positive, by sales-to-stock ratio ascending. All
            // remaining rows get key 999 and come last. Ties are broken by name.
            var result = new System.Collections.Generic.List<StockTurnoverRow>();

            // InvoiceStock nets invoice lines per product: types 11 and 2 add, 1 and 12 subtract,
            // other types count 0. SlipStock does the same for slip types 2 and 4 (add) against 1,
            // 3 and 5 (subtract). A second branch adds type-5 lines back when they have a target
            // warehouse, so such a slip nets to zero. AllStock sums both sources. AnnualSales adds
            // type 1 and subtracts type 2 over the twelve months before GETDATE(). Only products
            // with status 1 and nonzero stock or sales are returned.
            const string sql = @"
;WITH InvoiceStock AS (
    SELECT d.ProductId,
           SUM(CASE WHEN i.InvoiceType IN (11,2) THEN d.Quantity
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
),
AnnualSales AS (
    SELECT d.ProductId,
           SUM(CASE WHEN i.InvoiceType = 2 THEN -d.Quantity ELSE d.Quantity END) AS SalesQty
    FROM Bravatix_InvoiceDetails d
    INNER JOIN Bravatix_Invoices i ON d.InvoiceId = i.ID
    WHERE d.ProductId IS NOT NULL
          AND i.InvoiceType IN (1,2)
          AND i.InvoiceDate >= DATEADD(MONTH, -12, GETDATE())
          AND (@CompanyId IS NULL OR i.CompanyId = @CompanyId)
    GROUP BY d.ProductId
)
SELECT p.ID, p.Code, p.Name, p.HasVariants,
       ISNULL(s.TotalStock, 0) AS CurrentStock,
       ISNULL(a.SalesQty, 0) AS AnnualSalesQty,
       p.AverageCost
FROM Bravatix_Products p
LEFT JOIN AllStock s ON s.ProductId = p.ID
LEFT JOIN AnnualSales a ON a.ProductId = p.ID
WHERE p.Status = 1
  AND (ISNULL(s.TotalStock, 0) <> 0 OR ISNULL(a.SalesQty, 0) <> 0)
ORDER BY
    CASE WHEN ISNULL(s.TotalStock,0) > 0 AND ISNULL(a.SalesQty,0) = 0 THEN 0
         WHEN ISNULL(s.TotalStock,0) > 0 AND ISNULL(a.SalesQty,0) > 0
              THEN ISNULL(a.SalesQty,0) / ISNULL(s.TotalStock,0)
         ELSE 999 END,
    p.Name";

            using (var cn = new SqlConnection(MainForm.ConnectionString))
            {
                cn.Open();
                using (var cmd = new SqlCommand(sql, cn))
                {
                    // A null active company becomes DBNull, so every "@CompanyId IS NULL" test
                    // passes and all companies are included.
                    cmd.Parameters.AddWithValue("@CompanyId", (object)MainForm.ActiveCompanyId ?? DBNull.Value);
                    cmd.CommandTimeout = 30;
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // ISNULL in the query makes both quantities 0 instead of NULL, so
                            // GetDecimal can be used without a null check. AverageCost has no such
                            // guard and falls back to 0 here.
                            var stock = dr.GetDecimal(dr.GetOrdinal("CurrentStock"));
                            var annualQty = dr.GetDecimal(dr.GetOrdinal("AnnualSalesQty"));
                            var avgCost = dr.IsDBNull(dr.GetOrdinal("AverageCost")) ? 0m : dr.GetDecimal(dr.GetOrdinal("AverageCost"));
                            decimal turnoverRate = 0, days = 0;
                            int level;
                            string status;

                            // Example: stock 50 and sales 200 give a rate of 4, which is Normal
                            // (level 2, since 2 ≤ rate < 6), and 91.25 days, shown as 91. Stock of
                            // 0 or below gives level -1 with rate and days 0. Positive stock with
                            // no net sales gives level 0 and 9999 days.
                            if (stock <= 0) { turnoverRate = 0; days = 0; level = -1; status = sTxtNoStock; }
                            else if (annualQty <= 0) { turnoverRate = 0; days = 9999; level = 0; status = sTxtDead; }
                            else
                            {
                                turnoverRate = annualQty / stock;
                                days = (stock / annualQty) * 365m;
                                if (turnoverRate < 2) { level = 1; status = sTxtSlow; }
                                else if (turnoverRate < 6) { level = 2; status = sTxtNormal; }
                                else { level = 3; status = sTxtFast; }
                            }

                            result.Add(new StockTurnoverRow
                            {
                                ProductId = dr.GetInt32(dr.GetOrdinal("ID")),
                                ProductCode = dr.IsDBNull(dr.GetOrdinal("Code")) ? "" : dr.GetString(dr.GetOrdinal("Code")),
                                ProductName = dr.IsDBNull(dr.GetOrdinal("Name")) ? "" : dr.GetString(dr.GetOrdinal("Name")),
                                HasVariants = dr.GetBoolean(dr.GetOrdinal("HasVariants")),
                                CurrentStock = stock,
                                AnnualSalesQty = annualQty,
                                TurnoverRate = turnoverRate,
                                DaysOfStock = days > 9999 ? 9999 : days,
                                AverageCost = avgCost,
                                StockValue = stock > 0 ? stock * avgCost : 0m,
                                TurnoverLevel = level,
                                StatusText = status
                            });
                        }
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// One grid row. Its property names must match the FieldName strings in SetupGrid.
    /// TurnoverLevel is -1 for no stock, 0 for dead, 1 for slow, 2 for normal and 3 for fast.
    /// </summary>
    public class StockTurnoverRow
    {
        public int ProductId { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public bool HasVariants { get; set; }
        public decimal CurrentStock { get; set; }
        public decimal AnnualSalesQty { get; set; }
        public decimal TurnoverRate { get; set; }
        public decimal DaysOfStock { get; set; }
        public decimal AverageCost { get; set; }
        public decimal StockValue { get; set; }
        public int TurnoverLevel { get; set; }
        public string StatusText { get; set; }
    }
}
