/*
 * Builds a stock status report that totals stock per product and warehouse, optionally per
 * variant, from invoice lines and stock voucher lines, and shows it in a read-only DevExpress
 * grid. The constructor lays out the filter bar and the empty grid. The Load event fills the
 * warehouse and category lookups and defines the columns. The Generate button runs ExecuteReport,
 * which wraps LoadData in a loading indicator and an error message. LoadData reads the filters,
 * composes one of two SQL texts, reads the rows into StockRow objects and binds them to the grid,
 * with the active data scope limiting warehouses in both the lookup and the query.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using DevExpress.Utils;
using DevExpress.XtraGrid.Views.Base;

namespace WelroRex.Forms.Reports
{
    public class StokDurumRaporForm : BaseReportForm
    {
        /// <summary>
        /// Filter editors come from the base form's helpers; LoadData reads their current values on
        /// each run.
        /// </summary>
        private SearchLookUpEdit _filterWarehouse;
        private SearchLookUpEdit _filterCategory;
        private CheckEdit _filterOnlyInStock;
        private CheckEdit _filterShowVariants;

        /// <summary>
        /// Grid and view are built once in the constructor, but their columns are only defined by
        /// ConfigureGrid on Load.
        /// </summary>
        private readonly GridControl _gridControl;
        private readonly GridView _gridView;

        public StokDurumRaporForm()
        {
            Width = 1200;
            Height = 750;
            SetReportTitle(LanguageManager.T("Report.StockStatus.Title"));

            AddFilterHeader(LanguageManager.T("Report.StockStatus.Title"));

            // Both lookups start with no data source; LoadFilters binds them on Load, and the
            // "Name"/"ID" pair matches the anonymous objects it projects.
            _filterWarehouse = AddSearchLookupFilter(LanguageManager.T("Report.Warehouse"), null, "Name", "ID");
            _filterCategory = AddSearchLookupFilter(LanguageManager.T("Report.Category"), null, "Name", "ID");
            _filterOnlyInStock = AddCheckFilter(LanguageManager.T("Report.OnlyInStock"), true);
            _filterShowVariants = AddCheckFilter(LanguageManager.T("Report.ShowVariants"), false);

            AddFilterSeparator();
            // The button is the only caller of ExecuteReport, so the report runs only when the
            // user asks for it.
            AddExecuteButton(LanguageManager.T("Report.Generate"), (s, e) => ExecuteReport());

            _gridControl = new GridControl { Dock = DockStyle.Fill };
            _gridView = new GridView(_gridControl) { Name = "gridViewStock" };
            _gridControl.MainView = _gridView;
            _gridControl.ViewCollection.Add(_gridView);
            ReportContentPanel.Controls.Add(_gridControl);

            SetReportGrid(_gridControl, _gridView);
            // Work needing the database or the column layout is deferred to Load, after the base
            // form has built its panels.
            Load += OnFormLoad;
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            // ConfigureGrid must run before any LoadData call so that the VariantCode column
            // exists when LoadData toggles its visibility.
            LoadFilters();
            ConfigureGrid();
        }

        private void LoadFilters()
        {
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var wq = context.warehouses.Where(w => w.IsActive);
                    var scope = MainForm.ActiveDataScope;
                    // The lookup is narrowed only when a scope exists, lacks full access and
                    // carries an ID list; an empty list leaves the warehouse lookup empty.
                    if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds != null)
                    {
                        var allowedIds = scope.AllowedWarehouseIds;
                        wq = wq.Where(w => allowedIds.Contains(w.ID));
                    }
                    // The projected property names ID and Name must match the DisplayMember and
                    // ValueMember strings set just below.
                    var warehouses = wq.OrderBy(w => w.Name)
                        .Select(w => new { w.ID, w.Name }).ToList();
                    _filterWarehouse.Properties.DataSource = warehouses;
                    _filterWarehouse.Properties.DisplayMember = "Name";
                    _filterWarehouse.Properties.ValueMember = "ID";

                    // Categories are limited to active ones of the active company, so the lookup
                    // changes with the selected company.
                    var categories = context.categories.Where(c => c.Status == true && c.CompanyId == MainForm.ActiveCompanyId).OrderBy(c => c.Name)
                        .Select(c => new { c.ID, c.Name }).ToList();
                    _filterCategory.Properties.DataSource = categories;
                    _filterCategory.Properties.DisplayMember = "Name";
                    _filterCategory.Properties.ValueMember = "ID";
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a connection or query error, is shown as a message and the
                // lookups stay unbound.
                ShowError(LanguageManager.T("BaseProcess.OperationError") + "\n" + ex.Message);
            }
        }

        private void ExecuteReport()
        {
            // HideLoading sits in finally so the indicator is cleared even when LoadData throws.
            ShowLoading();
            try { LoadData(); }
            catch (Exception ex) { ShowError(LanguageManager.T("BaseProcess.OperationError") + "\n" + ex.Message); }
            finally { HideLoading(); }
        }

        private void LoadData()
        {
            // An empty lookup (null or DBNull) means no filter; otherwise the selected key is
            // converted to an int.
            int? warehouseId = _filterWarehouse.EditValue != null && _filterWarehouse.EditValue != DBNull.Value
                ? Convert.ToInt32(_filterWarehouse.EditValue) : (int?)null;
            int? categoryId = _filterCategory.EditValue != null && _filterCategory.EditValue != DBNull.Value
                ? Convert.ToInt32(_filterCategory.EditValue) : (int?)null;
            // onlyInStock keeps every non-zero balance, so a balance of -3 is still listed; only
            // exact zeros are dropped.
            bool onlyInStock = _filterOnlyInStock.Checked;
            bool showVariants = _filterShowVariants.Checked;

            // The null check covers a run before ConfigureGrid has added the column.
            if (_gridView.Columns["VariantCode"] != null)
                _gridView.Columns["VariantCode"].Visible = showVariants;

            var scope = MainForm.ActiveDataScope;

            // SQL'deki WarehouseId filtreleri: InvoiceStock (i.), SlipStock (v.), SlipStock target (v.TargetWarehouseId)
            string invoiceFilter = "";
            string slipFilter = "";
            // warehouseScopeFilter narrows the cross-joined warehouse list in the non-variant
            // query, so out-of-scope warehouses yield no zero-stock rows there.
            string warehouseScopeFilter = "";
            // An explicit warehouse choice takes precedence over the scope and is passed as the
            // @WarehouseId parameter.
            if (warehouseId.HasValue)
            {
                invoiceFilter = " AND i.WarehouseId = @WarehouseId";
                slipFilter = " AND v.WarehouseId = @WarehouseId";
            }
            else if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds != null)
            {
                // The allowed integer IDs are joined into the text, e.g. [3, 7] gives " AND
                // i.WarehouseId IN (3,7)"; an empty list gives IN (NULL), which matches no row, so
                // a scope without warehouses returns an empty report.
                var ids = scope.AllowedWarehouseIds.Any() ? string.Join(",", scope.AllowedWarehouseIds) : "NULL";
                invoiceFilter = $" AND i.WarehouseId IN ({ids})";
                slipFilter = $" AND v.WarehouseId IN ({ids})";
                warehouseScopeFilter = $" AND w.ID IN ({ids})";
            }

            // The EXISTS test keeps products linked to the category through the link table without
            // a join, so a product in several categories still appears once.
            string categoryJoin = categoryId.HasValue
                ? " AND EXISTS (SELECT 1 FROM Bravatix_ProductCategories pc WHERE pc.ProductId = p.ID AND pc.CategoryId = @CategoryId)"
                : "";

            // Both query texts share the stock arithmetic: invoice types 11 and 2 add the line
            // quantity and 1 and 12 subtract it; voucher types 2 and 4 add, 1 and 3 subtract, and
            // type 5 subtracts at WarehouseId while a second UNION ALL branch adds it at
            // TargetWarehouseId. A type 5 voucher moving 4 units from warehouse 1 to 2 thus gives
            // -4 for 1 and +4 for 2. Other types count 0, and the Replace applies the warehouse
            // filter to the target column in that branch.
            string sql;
            if (showVariants)
            {
                // Variant mode also groups by VariantId and starts from AllStock with inner joins,
                // so only combinations with movements appear and ConsignmentQty is always 0. When
                // a variant's Code is empty or null, VariantCode falls back to its group values
                // joined by " / " in group SortOrder. ValueCombination is a comma list of value
                // IDs, and wrapping both sides in commas makes ID 4 match ",4,7," but not ",14,".
                // STUFF strips the leading " / ", so values Red and L give "Red / L".
                sql = $@"
;WITH InvoiceStock AS (
    SELECT d.ProductId, d.VariantId, i.WarehouseId,
           SUM(CASE WHEN i.InvoiceType IN (11,2) THEN d.Quantity
                    WHEN i.InvoiceType IN (1,12) THEN -d.Quantity
                    ELSE 0 END) AS Qty
    FROM Bravatix_InvoiceDetails d
    INNER JOIN Bravatix_Invoices i ON d.InvoiceId = i.ID
    WHERE d.ProductId IS NOT NULL AND i.WarehouseId IS NOT NULL
          AND (@CompanyId IS NULL OR i.CompanyId = @CompanyId){invoiceFilter}
    GROUP BY d.ProductId, d.VariantId, i.WarehouseId
),
SlipStock AS (
    SELECT l.ProductId, l.VariantId, v.WarehouseId,
           SUM(CASE WHEN v.SlipType IN (2,4) THEN l.Quantity
                    WHEN v.SlipType IN (1,3) THEN -l.Quantity
                    WHEN v.SlipType = 5 THEN -l.Quantity
                    ELSE 0 END) AS Qty
    FROM Bravatix_StockVoucherLines l
    INNER JOIN Bravatix_StockVouchers v ON l.VoucherId = v.ID
    WHERE (@CompanyId IS NULL OR v.CompanyId = @CompanyId){slipFilter}
    GROUP BY l.ProductId, l.VariantId, v.WarehouseId

    UNION ALL

    SELECT l.ProductId, l.VariantId, v.TargetWarehouseId AS WarehouseId,
           SUM(l.Quantity) AS Qty
    FROM Bravatix_StockVoucherLines l
    INNER JOIN Bravatix_StockVouchers v ON l.VoucherId = v.ID
    WHERE v.SlipType = 5 AND v.TargetWarehouseId IS NOT NULL
          AND (@CompanyId IS NULL OR v.CompanyId = @CompanyId){slipFilter.Replace("v.WarehouseId", "v.TargetWarehouseId")}
    GROUP BY l.ProductId, l.VariantId, v.TargetWarehouseId
),
AllStock AS (
    SELECT ProductId, VariantId, WarehouseId, SUM(Qty) AS TotalStock
    FROM (
        SELECT ProductId, VariantId, WarehouseId, Qty FROM InvoiceStock
        UNION ALL
        SELECT ProductId, VariantId, WarehouseId, Qty FROM SlipStock
    ) x
    GROUP BY ProductId, VariantId, WarehouseId
)
SELECT p.ID, p.Code, p.Name AS ProductName,
       ISNULL(NULLIF(pv.Code, ''),
           (SELECT STUFF((
               SELECT ' / ' + gv.Value
               FROM Bravatix_ProductVariantGroupValues gv
               INNER JOIN Bravatix_ProductVariantGroups g ON gv.GroupId = g.ID
               WHERE CHARINDEX(',' + CAST(gv.ID AS VARCHAR(10)) + ',', ',' + pv.ValueCombination + ',') > 0
               ORDER BY g.SortOrder
               FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 3, ''))
       ) AS VariantCode,
       w.Name AS WarehouseName,
       ISNULL(s.TotalStock, 0) AS CurrentStock,
       p.MinimumStock, p.AverageCost,
       ISNULL(s.TotalStock, 0) * ISNULL(p.AverageCost, 0) AS StockValue,
       0 AS ConsignmentQty
FROM AllStock s
INNER JOIN Bravatix_Products p ON p.ID = s.ProductId
LEFT JOIN Bravatix_ProductVariants pv ON pv.ID = s.VariantId
INNER JOIN Bravatix_Warehouses w ON w.ID = s.WarehouseId
WHERE p.Status = 1 AND w.IsActive = 1{categoryJoin}
      {(warehouseId.HasValue ? "AND w.ID = @WarehouseId" : "")}
      {(onlyInStock ? "AND ISNULL(s.TotalStock, 0) <> 0" : "")}
ORDER BY p.Name, pv.Code, w.Name";
            }
            else
            {
                // Without variants, every active product is cross-joined with every active
                // warehouse and stock is left-joined, so a pair with no movements shows 0 unless
                // onlyInStock drops it. ConsignmentBalance is received minus delivered quantity
                // per product, excluding receipts with status 3. Deliveries are summed per receipt
                // line first so each ReceivedQty is counted once, and the product total repeats on
                // every warehouse row of that product.
                sql = $@"
;WITH InvoiceStock AS (
    SELECT d.ProductId, i.WarehouseId,
           SUM(CASE WHEN i.InvoiceType IN (11,2) THEN d.Quantity
                    WHEN i.InvoiceType IN (1,12) THEN -d.Quantity
                    ELSE 0 END) AS Qty
    FROM Bravatix_InvoiceDetails d
    INNER JOIN Bravatix_Invoices i ON d.InvoiceId = i.ID
    WHERE d.ProductId IS NOT NULL AND i.WarehouseId IS NOT NULL
          AND (@CompanyId IS NULL OR i.CompanyId = @CompanyId){invoiceFilter}
    GROUP BY d.ProductId, i.WarehouseId
),
SlipStock AS (
    SELECT l.ProductId, v.WarehouseId,
           SUM(CASE WHEN v.SlipType IN (2,4) THEN l.Quantity
                    WHEN v.SlipType IN (1,3) THEN -l.Quantity
                    WHEN v.SlipType = 5 THEN -l.Quantity
                    ELSE 0 END) AS Qty
    FROM Bravatix_StockVoucherLines l
    INNER JOIN Bravatix_StockVouchers v ON l.VoucherId = v.ID
    WHERE (@CompanyId IS NULL OR v.CompanyId = @CompanyId){slipFilter}
    GROUP BY l.ProductId, v.WarehouseId

    UNION ALL

    SELECT l.ProductId, v.TargetWarehouseId AS WarehouseId,
           SUM(l.Quantity) AS Qty
    FROM Bravatix_StockVoucherLines l
    INNER JOIN Bravatix_StockVouchers v ON l.VoucherId = v.ID
    WHERE v.SlipType = 5 AND v.TargetWarehouseId IS NOT NULL
          AND (@CompanyId IS NULL OR v.CompanyId = @CompanyId){slipFilter.Replace("v.WarehouseId", "v.TargetWarehouseId")}
    GROUP BY l.ProductId, v.TargetWarehouseId
),
AllStock AS (
    SELECT ProductId, WarehouseId, SUM(Qty) AS TotalStock
    FROM (
        SELECT ProductId, WarehouseId, Qty FROM InvoiceStock
        UNION ALL
        SELECT ProductId, WarehouseId, Qty FROM SlipStock
    ) x
    GROUP BY ProductId, WarehouseId
),
ConsignmentBalance AS (
    SELECT crl.ProductId,
           ISNULL(SUM(crl.ReceivedQty), 0) - ISNULL(SUM(cdl_sum.DeliveredQty), 0) AS RemainingQty
    FROM Bravatix_ConsignmentReceiptLines crl
    INNER JOIN Bravatix_ConsignmentReceipts cr ON cr.ID = crl.ConsignmentReceiptId
    LEFT JOIN (
        SELECT cdl.ConsignmentReceiptLineId, SUM(cdl.DeliveredQty) AS DeliveredQty
        FROM Bravatix_ConsignmentDeliveryLines cdl
        GROUP BY cdl.ConsignmentReceiptLineId
    ) cdl_sum ON cdl_sum.ConsignmentReceiptLineId = crl.ID
    WHERE cr.Status <> 3
          AND (@CompanyId IS NULL OR cr.CompanyId = @CompanyId)
    GROUP BY crl.ProductId
)
SELECT p.ID, p.Code, p.Name AS ProductName, '' AS VariantCode, w.Name AS WarehouseName,
       ISNULL(s.TotalStock, 0) AS CurrentStock,
       p.MinimumStock, p.AverageCost,
       ISNULL(s.TotalStock, 0) * ISNULL(p.AverageCost, 0) AS StockValue,
       ISNULL(cb.RemainingQty, 0) AS ConsignmentQty
FROM Bravatix_Products p
CROSS JOIN Bravatix_Warehouses w
LEFT JOIN AllStock s ON s.ProductId = p.ID AND s.WarehouseId = w.ID
LEFT JOIN ConsignmentBalance cb ON cb.ProductId = p.ID
WHERE p.Status = 1 AND w.IsActive = 1{categoryJoin}{warehouseScopeFilter}
      {(warehouseId.HasValue ? "AND w.ID = @WarehouseId" : "")}
      {(onlyInStock ? "AND ISNULL(s.TotalStock, 0) <> 0" : "")}
ORDER BY p.Name, w.Name";
            }

            // All rows are read into memory before binding, so the grid is replaced in one step.
            var data = new System.Collections.Generic.List<StockRow>();

            using (var conn = new System.Data.SqlClient.SqlConnection(MainForm.ConnectionString))
            {
                conn.Open();
                using (var cmd = new System.Data.SqlClient.SqlCommand(sql, conn))
                {
                    // A null company id is sent as DBNull, which the SQL's @CompanyId IS NULL
                    // tests turn into no company filter.
                    cmd.Parameters.AddWithValue("@CompanyId", (object)MainForm.ActiveCompanyId ?? DBNull.Value);
                    // The warehouse and category parameters are added only when set, matching the
                    // SQL text, which names them only in those cases.
                    if (warehouseId.HasValue) cmd.Parameters.AddWithValue("@WarehouseId", warehouseId.Value);
                    if (categoryId.HasValue) cmd.Parameters.AddWithValue("@CategoryId", categoryId.Value);
                    // The query must finish within 30 seconds or the command throws, and
                    // ExecuteReport shows the error.
                    cmd.CommandTimeout = 30;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A DBNull text column becomes an empty string through ToString, while
                            // a DBNull numeric column is mapped to 0; the selected ID column is
                            // not read.
                            data.Add(new StockRow
                            {
                                ProductCode = reader["Code"]?.ToString(),
                                ProductName = reader["ProductName"]?.ToString(),
                                VariantCode = reader["VariantCode"]?.ToString(),
                                WarehouseName = reader["WarehouseName"]?.ToString(),
                                CurrentStock = reader["CurrentStock"] == DBNull.Value ? 0m : Convert.ToDecimal(reader["CurrentStock"]),
                                MinStock = reader["MinimumStock"] == DBNull.Value ? 0m : Convert.ToDecimal(reader["MinimumStock"]),
                                AverageCost = reader["AverageCost"] == DBNull.Value ? 0m : Convert.ToDecimal(reader["AverageCost"]),
                                StockValue = reader["StockValue"] == DBNull.Value ? 0m : Convert.ToDecimal(reader["StockValue"]),
                                ConsignmentQty = reader["ConsignmentQty"] == DBNull.Value ? 0m : Convert.ToDecimal(reader["ConsignmentQty"])
                            });
                        }
                    }
                }
            }

            // Each run binds a fresh list, discarding the previous result.
            _gridControl.DataSource = new System.ComponentModel.BindingList<StockRow>(data);

            // An empty result still replaces the grid's rows before the notice is shown.
            if (data.Count == 0)
                ShowInfo(LanguageManager.T("Report.NoData"));
        }

        private void ConfigureGrid()
        {
            // Field names added here must match StockRow property names exactly, or the column
            // binds to nothing.
            _gridView.Columns.Clear();
            _gridView.OptionsBehavior.Editable = false;
            _gridView.OptionsBehavior.ReadOnly = true;
            _gridView.OptionsView.ShowGroupPanel = false;
            _gridView.OptionsView.ShowIndicator = false;
            _gridView.OptionsView.ColumnAutoWidth = false;
            _gridView.OptionsView.ShowAutoFilterRow = true;
            _gridView.OptionsView.ShowFooter = true;

            _gridView.Columns.AddVisible("ProductCode", LanguageManager.T("Report.StockStatus.ProductCode")).Width = 100;
            _gridView.Columns.AddVisible("ProductName", LanguageManager.T("Report.StockStatus.ProductName")).Width = 250;
            // VariantCode starts hidden; LoadData shows it only when the variants box is checked.
            var colVariantCode = _gridView.Columns.AddVisible("VariantCode", LanguageManager.T("Report.StockStatus.VariantCode")); colVariantCode.Width = 120; colVariantCode.Visible = false;
            _gridView.Columns.AddVisible("WarehouseName", LanguageManager.T("Report.StockStatus.WarehouseName")).Width = 130;

            var colStock = _gridView.Columns.AddVisible("CurrentStock", LanguageManager.T("Report.StockStatus.CurrentStock"));
            colStock.DisplayFormat.FormatType = FormatType.Numeric;
            colStock.DisplayFormat.FormatString = "N2";
            colStock.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            colStock.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            colStock.Width = 110;

            var colMinStock = _gridView.Columns.AddVisible("MinStock", LanguageManager.T("Report.StockStatus.MinStock"));
            colMinStock.DisplayFormat.FormatType = FormatType.Numeric;
            colMinStock.DisplayFormat.FormatString = "N2";
            colMinStock.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            colMinStock.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            colMinStock.Width = 100;

            var colCost = _gridView.Columns.AddVisible("AverageCost", LanguageManager.T("Report.StockStatus.AverageCost"));
            colCost.DisplayFormat.FormatType = FormatType.Numeric;
            colCost.DisplayFormat.FormatString = "N2";
            colCost.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            colCost.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            colCost.Width = 110;

            var colConsignment = _gridView.Columns.AddVisible("ConsignmentQty", LanguageManager.T("Report.StockStatus.ConsignmentQty"));
            colConsignment.DisplayFormat.FormatType = FormatType.Numeric;
            colConsignment.DisplayFormat.FormatString = "N2";
            colConsignment.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            colConsignment.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            colConsignment.Width = 110;

            var colValue = _gridView.Columns.AddVisible("StockValue", LanguageManager.T("Report.StockStatus.StockValue"));
            colValue.DisplayFormat.FormatType = FormatType.Numeric;
            colValue.DisplayFormat.FormatString = "N2";
            colValue.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            colValue.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
            colValue.Width = 130;
            // Only StockValue has a footer total, shown because ShowFooter is on.
            colValue.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            colValue.SummaryItem.DisplayFormat = "{0:N2}";

            // The handler is attached once, because ConfigureGrid runs only from the Load handler.
            _gridView.RowCellStyle += GridView_RowCellStyle;
        }

        private void GridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            // Only CurrentStock cells are styled; all other columns keep the default look.
            if (e.Column?.FieldName != "CurrentStock") return;

            var row = _gridView.GetRow(e.RowHandle) as StockRow;
            if (row == null) return;

            // Rows without a minimum (0 or less) are never flagged; with a minimum of 10, a stock
            // of 10 or -2 is shown bold red, and 11 is not.
            if (row.MinStock > 0 && row.CurrentStock <= row.MinStock)
            {
                e.Appearance.ForeColor = System.Drawing.Color.Firebrick;
                e.Appearance.Font = new System.Drawing.Font("Tahoma", 8.5f, System.Drawing.FontStyle.Bold);
            }
        }

        /// <summary>
        /// Read-only row model bound to the grid; its property names are the column FieldNames set
        /// in ConfigureGrid.
        /// </summary>
        private class StockRow
        {
            public string ProductCode { get; set; }
            public string ProductName { get; set; }
            public string VariantCode { get; set; }
            public string WarehouseName { get; set; }
            public decimal CurrentStock { get; set; }
            public decimal MinStock { get; set; }
            public decimal AverageCost { get; set; }
            public decimal StockValue { get; set; }
            public decimal ConsignmentQty { get; set; }
        }
    }
}
