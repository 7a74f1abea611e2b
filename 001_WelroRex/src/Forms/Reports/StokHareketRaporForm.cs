/*
 * Builds a stock movement report. The user picks a date range and, optionally, one product and one
 * warehouse, and a single SQL query gathers the quantities that invoices and stock vouchers moved
 * in and out, shown in a read-only grid. The constructor lays out the filter controls and the grid
 * through the base report form. The Load event then fills the product and warehouse lookups and
 * defines the grid columns. The generate button runs ExecuteReport, which wraps LoadData in a
 * loading indicator; LoadData reads the filters, builds the query text and binds the resulting
 * rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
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
    /// Stok Hareket Tablosu Raporu.
    /// Tarih aralığı + ürün + depo filtresiyle:
    /// - Alım ve satış faturalarından giren/çıkan miktarlar
    /// - Stok fişlerinden sayım farkı, fire, üretimden giriş, depo aktarım hareketleri
    /// Tüm satırlar tek bir birleşik liste ile raporlanıyor; "Giriş Miktarı" (+) ve
    /// "Çıkış Miktarı" (−) sütunları ayrı olarak gösterilerek signum netlenmiyor.
    /// </summary>
    public class StokHareketRaporForm : BaseReportForm
    {
        /// <summary>
        /// The base form helpers create these four filter editors in the constructor; the two
        /// lookups start without data and LoadFilters fills them on Load.
        /// </summary>
        private DateEdit _filterStartDate;
        private DateEdit _filterEndDate;
        private SearchLookUpEdit _filterProduct;
        private SearchLookUpEdit _filterWarehouse;
        /// <summary>
        /// The grid and its single view are built once in the constructor; each run of LoadData
        /// replaces only the DataSource.
        /// </summary>
        private readonly GridControl _gridControl;
        private readonly GridView _gridView;

        /// <summary>
        /// Only builds controls here; nothing touches the database until the Load event fires.
        /// </summary>
        public StokHareketRaporForm()
        {
            Width = 1200;
            Height = 750;
            SetReportTitle(LanguageManager.T("Report.StockMovement.Title"));
            AddFilterHeader(LanguageManager.T("Report.StockMovement.Title"));

            // The start defaults to the first day of the current year and the end to the current
            // moment, so a first run covers the year to date.
            _filterStartDate = AddDateFilter(
                LanguageManager.T("Report.StartDate"),
                new DateTime(DateTime.Now.Year, 1, 1));
            _filterEndDate = AddDateFilter(
                LanguageManager.T("Report.EndDate"),
                DateTime.Now);
            _filterProduct = AddSearchLookupFilter(
                LanguageManager.T("Report.StockMovement.Product"),
                null, "Name", "ID");
            _filterWarehouse = AddSearchLookupFilter(
                LanguageManager.T("Report.Warehouse"),
                null, "Name", "ID");

            AddFilterSeparator();
            AddExecuteButton(LanguageManager.T("Report.Generate"), (s, e) => ExecuteReport());

            _gridControl = new GridControl
            {
                Dock = DockStyle.Fill
            };
            // Passing the control to the view constructor, then setting MainView and adding the
            // view to ViewCollection, makes this view the one the grid displays.
            _gridView = new GridView(_gridControl)
            {
                Name = "gridViewStockMove"
            };
            _gridControl.MainView = _gridView;
            _gridControl.ViewCollection.Add(_gridView);
            ReportContentPanel.Controls.Add(_gridControl);

            // Hands the grid and view to the base form, so it works on the same grid that LoadData
            // fills.
            SetReportGrid(_gridControl, _gridView);

            Load += OnFormLoad;
        }

        /// <summary>
        /// Runs when the form loads: lookups are filled first, then the columns are defined; no
        /// report rows are loaded until the generate button is pressed.
        /// </summary>
        private void OnFormLoad(object sender, EventArgs e)
        {
            LoadFilters();
            ConfigureGrid();
        }

        /// <summary>
        /// Fills both lookups from the database; any failure is shown in an error message and
        /// leaves the lookups without data instead of closing the form.
        /// </summary>
        private void LoadFilters()
        {
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Offers only active products of the active company, sorted by name;
                    // projecting to ID and Name matches the "ID" and "Name" members set below.
                    var products = context.products
                        .Where(p => p.CompanyId == MainForm.ActiveCompanyId && p.Status == true)
                        .OrderBy(p => p.Name)
                        .Select(p => new { p.ID, p.Name })
                        .ToList();
                    _filterProduct.Properties.DataSource = products;
                    _filterProduct.Properties.DisplayMember = "Name";
                    _filterProduct.Properties.ValueMember = "ID";

                    // Warehouses are limited to active ones; a restricted data scope narrows them
                    // further to its allowed ids, while full access or a null id list leaves every
                    // active warehouse.
                    var warehousesQuery = context.warehouses.Where(w => w.IsActive);
                    var dataScope = MainForm.ActiveDataScope;
                    if (dataScope != null && !dataScope.HasFullAccess && dataScope.AllowedWarehouseIds != null)
                    {
                        var allowedIds = dataScope.AllowedWarehouseIds;
                        warehousesQuery = warehousesQuery.Where(w => allowedIds.Contains(w.ID));
                    }
                    var warehouses = warehousesQuery.OrderBy(w => w.Name).Select(w => new { w.ID, w.Name }).ToList();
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
        /// The finally block hides the indicator even when LoadData throws; the exception itself is
        /// not caught here.
        /// </summary>
        private void ExecuteReport()
        {
            ShowLoading(null);
            try
            {
                LoadData();
            }
            finally
            {
                HideLoading();
            }
        }

        private void LoadData()
        {
            // The start is cut to midnight and the end is pushed to the last second of the chosen
            // day, so an end picked at 10:00 becomes 23:59:59 of that day and later movements that
            // day are included.
            var start = _filterStartDate.DateTime.Date;
            var end   = _filterEndDate.DateTime.Date.AddDays(1).AddSeconds(-1);
            // An empty lookup gives null or DBNull; either means no filter, and the matching SQL
            // parameter is then never added.
            int? warehouseId = _filterWarehouse.EditValue == null || _filterWarehouse.EditValue == DBNull.Value
                ? (int?)null : Convert.ToInt32(_filterWarehouse.EditValue);
            int? productId = _filterProduct.EditValue == null || _filterProduct.EditValue == DBNull.Value
                ? (int?)null : Convert.ToInt32(_filterProduct.EditValue);

            var dataScope = MainForm.ActiveDataScope;
            string invoiceWareFilter = "";
            string voucherWareFilter = "";
            string voucherTargetWareFilter = "";
            // A picked warehouse takes priority, so the data scope is not applied on top of it.
            // Three fragments exist because invoices, voucher sources and transfer targets each
            // match the warehouse through a different column.
            if (warehouseId.HasValue)
            {
                invoiceWareFilter = " AND i.WarehouseId = @WarehouseId";
                voucherWareFilter = " AND v.WarehouseId = @WarehouseId";
                voucherTargetWareFilter = " AND v.TargetWarehouseId = @WarehouseId";
            }
            else if (dataScope != null && !dataScope.HasFullAccess && dataScope.AllowedWarehouseIds != null)
            {
                // Allowed ids are written into the SQL text as a comma list, so ids 3 and 7 give
                // "IN (3,7)"; an empty list gives "IN (NULL)", which matches no row, and a
                // restricted user without warehouses gets an empty report.
                var allowedStr = dataScope.AllowedWarehouseIds.Any() ? string.Join(",", dataScope.AllowedWarehouseIds) : "NULL";
                invoiceWareFilter = " AND i.WarehouseId IN (" + allowedStr + ")";
                voucherWareFilter = " AND v.WarehouseId IN (" + allowedStr + ")";
                voucherTargetWareFilter = " AND v.TargetWarehouseId IN (" + allowedStr + ")";
            }

            // Both voucher branches alias the line table as l, so the two voucher product
            // fragments hold the same text.
            string invoiceProdFilter = productId.HasValue ? " AND d.ProductId = @ProductId" : "";
            string voucherLineProdFilter = productId.HasValue ? " AND l.ProductId = @ProductId" : "";
            string voucherTargetLineProdFilter = productId.HasValue ? " AND l.ProductId = @ProductId" : "";

            var filteredRows = new List<StockMoveRow>();

            // InvoiceMoves labels each invoice type and puts the line quantity into QtyIn for
            // types 11 and 2 or into QtyOut for 1 and 12; VoucherMoves does the same for slip
            // types, 2 and 4 in, 1, 3 and 5 out. A type missing from a CASE still returns, with a
            // null label and zero in both columns. The second voucher branch reads slip type 5
            // again as an entry on TargetWarehouseId, so one transfer appears as an exit from the
            // source and an entry into the target. Inner joins drop movements without a matching
            // product or warehouse row.
            string sql = @"
;WITH InvoiceMoves AS (
    SELECT i.InvoiceDate AS MovementDate,
           CASE WHEN i.InvoiceType = 1 THEN N'Satış Faturası'
                WHEN i.InvoiceType = 2 THEN N'Satış İade Faturası'
                WHEN i.InvoiceType = 11 THEN N'Alış Faturası'
                WHEN i.InvoiceType = 12 THEN N'Alış İade Faturası'
           END AS DocumentType,
           i.InvoiceNumber AS DocumentNo,
           d.ProductId, i.WarehouseId,
           CASE WHEN i.InvoiceType IN (11,2) THEN d.Quantity ELSE 0 END AS QtyIn,
           CASE WHEN i.InvoiceType IN (1,12) THEN d.Quantity ELSE 0 END AS QtyOut
    FROM Bravatix_InvoiceDetails d
    INNER JOIN Bravatix_Invoices i ON d.InvoiceId = i.ID
    WHERE d.ProductId IS NOT NULL AND i.WarehouseId IS NOT NULL
          AND i.InvoiceDate >= @StartDate AND i.InvoiceDate <= @EndDate
          AND (@CompanyId IS NULL OR i.CompanyId = @CompanyId)
          " + invoiceWareFilter + invoiceProdFilter + @"
),
VoucherMoves AS (
    SELECT v.VoucherDate AS MovementDate,
           CASE WHEN v.SlipType = 1 THEN N'Sayım Eksiği'
                WHEN v.SlipType = 2 THEN N'Sayım Fazlası'
                WHEN v.SlipType = 3 THEN N'Fire Fişi'
                WHEN v.SlipType = 4 THEN N'Üretimden Giriş'
                WHEN v.SlipType = 5 THEN N'Depo Aktarım (Çıkış)'
           END AS DocumentType,
           v.VoucherNo AS DocumentNo,
           l.ProductId, v.WarehouseId,
           CASE WHEN v.SlipType IN (2,4) THEN l.Quantity ELSE 0 END AS QtyIn,
           CASE WHEN v.SlipType IN (1,3,5) THEN l.Quantity ELSE 0 END AS QtyOut
    FROM Bravatix_StockVoucherLines l
    INNER JOIN Bravatix_StockVouchers v ON l.VoucherId = v.ID
    WHERE v.VoucherDate >= @StartDate AND v.VoucherDate <= @EndDate
          AND (@CompanyId IS NULL OR v.CompanyId = @CompanyId)
          " + voucherWareFilter + voucherLineProdFilter + @"

    UNION ALL

    SELECT v.VoucherDate, N'Depo Aktarım (Giriş)', v.VoucherNo,
           l.ProductId, v.TargetWarehouseId,
           l.Quantity, 0
    FROM Bravatix_StockVoucherLines l
    INNER JOIN Bravatix_StockVouchers v ON l.VoucherId = v.ID
    WHERE v.SlipType = 5 AND v.TargetWarehouseId IS NOT NULL
          AND v.VoucherDate >= @StartDate AND v.VoucherDate <= @EndDate
          AND (@CompanyId IS NULL OR v.CompanyId = @CompanyId)
          " + voucherTargetWareFilter + voucherTargetLineProdFilter + @"
)
SELECT m.MovementDate, m.DocumentType, m.DocumentNo,
       p.Code AS ProductCode, p.Name AS ProductName,
       w.Name AS WarehouseName,
       m.QtyIn, m.QtyOut
FROM (SELECT * FROM InvoiceMoves UNION ALL SELECT * FROM VoucherMoves) m
INNER JOIN Bravatix_Products p ON m.ProductId = p.ID
INNER JOIN Bravatix_Warehouses w ON m.WarehouseId = w.ID
ORDER BY m.MovementDate, m.DocumentType";

            using (var conn = new System.Data.SqlClient.SqlConnection(MainForm.ConnectionString))
            {
                conn.Open();
                using (var cmd = new System.Data.SqlClient.SqlCommand(sql, conn))
                {
                    // When ActiveCompanyId is null, DBNull is sent and the "@CompanyId IS NULL"
                    // test in every branch lets rows of all companies through.
                    cmd.Parameters.AddWithValue("@CompanyId", (object)MainForm.ActiveCompanyId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@StartDate", start);
                    cmd.Parameters.AddWithValue("@EndDate", end);
                    // The warehouse and product parameters are added only when a fragment above
                    // refers to them.
                    if (warehouseId.HasValue) cmd.Parameters.AddWithValue("@WarehouseId", warehouseId.Value);
                    if (productId.HasValue) cmd.Parameters.AddWithValue("@ProductId", productId.Value);
                    cmd.CommandTimeout = 30;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Quantity columns fall back to zero on a database null; the date
                            // column is read directly with GetDateTime.
                            filteredRows.Add(new StockMoveRow
                            {
                                MovementDate  = reader.GetDateTime(reader.GetOrdinal("MovementDate")),
                                DocumentType  = reader["DocumentType"]?.ToString(),
                                DocumentNo    = reader["DocumentNo"]?.ToString(),
                                ProductCode   = reader["ProductCode"]?.ToString(),
                                ProductName   = reader["ProductName"]?.ToString(),
                                WarehouseName = reader["WarehouseName"]?.ToString(),
                                QtyIn         = reader.IsDBNull(reader.GetOrdinal("QtyIn"))  ? 0m : reader.GetDecimal(reader.GetOrdinal("QtyIn")),
                                QtyOut        = reader.IsDBNull(reader.GetOrdinal("QtyOut")) ? 0m : reader.GetDecimal(reader.GetOrdinal("QtyOut"))
                            });
                        }
                    }
                }
            }

            // A new BindingList replaces the previous result on each run, so repeated runs never
            // add onto old rows.
            _gridControl.DataSource = new BindingList<StockMoveRow>(filteredRows);

            if (filteredRows.Count == 0)
            {
                ShowInfo(LanguageManager.T("Report.NoData"), null);
            }
        }

        /// <summary>
        /// Field names here must match the StockMoveRow property names exactly, because the grid
        /// binds columns by name; Clear first removes any columns the view already holds.
        /// </summary>
        private void ConfigureGrid()
        {
            _gridView.Columns.Clear();
            _gridView.OptionsBehavior.Editable = false;
            _gridView.OptionsBehavior.ReadOnly = true;
            _gridView.OptionsView.ShowGroupPanel = false;
            _gridView.OptionsView.ShowIndicator = false;
            _gridView.OptionsView.ColumnAutoWidth = false;
            _gridView.OptionsView.ShowAutoFilterRow = true;
            // The footer shows the Sum summaries defined on the two quantity columns, and with the
            // auto filter row those totals follow the rows currently shown.
            _gridView.OptionsView.ShowFooter = true;

            var colDate = _gridView.Columns.AddVisible("MovementDate", LanguageManager.T("Report.StockMovement.MovementDate"));
            colDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            colDate.DisplayFormat.FormatString = "dd.MM.yyyy";
            colDate.Width = 95;

            var colDocType = _gridView.Columns.AddVisible("DocumentType", LanguageManager.T("Report.StockMovement.DocumentType"));
            colDocType.Width = 150;

            var colDocNo = _gridView.Columns.AddVisible("DocumentNo", LanguageManager.T("Report.StockMovement.DocumentNo"));
            colDocNo.Width = 130;

            var colCode = _gridView.Columns.AddVisible("ProductCode", LanguageManager.T("Report.StockMovement.ProductCode"));
            colCode.Width = 100;

            var colName = _gridView.Columns.AddVisible("ProductName", LanguageManager.T("Report.StockMovement.ProductName"));
            colName.Width = 200;

            var colWare = _gridView.Columns.AddVisible("WarehouseName", LanguageManager.T("Report.StockMovement.WarehouseName"));
            colWare.Width = 120;

            var colIn = _gridView.Columns.AddVisible("QtyIn", LanguageManager.T("Report.StockMovement.QtyIn"));
            colIn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colIn.DisplayFormat.FormatString = "N2";
            colIn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colIn.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            // In and out are summed separately; the net change is their difference, which the grid
            // does not display.
            colIn.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            colIn.SummaryItem.DisplayFormat = "{0:N2}";
            colIn.Width = 100;

            var colOut = _gridView.Columns.AddVisible("QtyOut", LanguageManager.T("Report.StockMovement.QtyOut"));
            colOut.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colOut.DisplayFormat.FormatString = "N2";
            colOut.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colOut.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colOut.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            colOut.SummaryItem.DisplayFormat = "{0:N2}";
            colOut.Width = 100;

            _gridView.RowCellStyle += GridView_RowCellStyle;
        }

        /// <summary>
        /// Colours only positive quantities, QtyIn green and QtyOut red; zero cells and any handle
        /// that yields no StockMoveRow keep the default look.
        /// </summary>
        private void GridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            if (!(_gridView.GetRow(e.RowHandle) is StockMoveRow row)) return;

            if (e.Column.FieldName == "QtyIn" && row.QtyIn > 0)
                e.Appearance.ForeColor = Color.SeaGreen;
            else if (e.Column.FieldName == "QtyOut" && row.QtyOut > 0)
                e.Appearance.ForeColor = Color.Firebrick;
        }

        /// <summary>
        /// Each instance is one query row; for types listed in the query's CASE expressions, at
        /// most one of QtyIn and QtyOut is nonzero.
        /// </summary>
        private class StockMoveRow
        {
            public DateTime MovementDate { get; set; }
            public string DocumentType { get; set; }
            public string DocumentNo { get; set; }
            public string ProductCode { get; set; }
            public string ProductName { get; set; }
            public string WarehouseName { get; set; }
            public decimal QtyIn { get; set; }
            public decimal QtyOut { get; set; }
        }
    }
}
