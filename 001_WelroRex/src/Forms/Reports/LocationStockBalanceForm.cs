/*
 * Builds a per-location stock balance report for warehouses: filter controls at the top, a
 * read-only grid below. On load, the warehouse list is filled, with the active data scope applied,
 * and the grid columns are set up. After that, each warehouse choice reloads the location list.
 * The Generate button runs one SQL query that nets approved voucher lines per product and
 * location. The query then narrows the results by the chosen warehouse, location, scope and the
 * in-stock option. The rows are copied into LocationStockRow objects and bound to the grid, which
 * groups them by warehouse.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;

namespace WelroRex.Forms.Reports
{
    /// <summary>
    /// Depends on BaseReportForm for the filter header, the loading and message helpers, and
    /// ReportContentPanel; the grid is registered with SetReportGrid.
    /// </summary>
    public class LocationStockBalanceForm : BaseReportForm
    {
        /// <summary>
        /// Both lookups start with a null data source; LoadFilters and RefreshLocationFilter fill
        /// them later, after the form has loaded.
        /// </summary>
        private SearchLookUpEdit _filterWarehouse;
        private SearchLookUpEdit _filterLocation;
        /// <summary>
        /// Created checked, so a first run leaves out locations whose net stock is zero.
        /// </summary>
        private CheckEdit _filterOnlyInStock;
        private readonly GridControl _gridControl;
        private readonly GridView _gridView;

        public LocationStockBalanceForm()
        {
            this.Width = 1200;
            this.Height = 750;
            SetReportTitle(LanguageManager.T("Report.LocationStock.Title"));

            AddFilterHeader(LanguageManager.T("Report.LocationStock.Title"));
            _filterWarehouse = AddSearchLookupFilter(LanguageManager.T("Report.Warehouse"), null, "Name", "ID");
            _filterLocation = AddSearchLookupFilter(LanguageManager.T("Common.Location"), null, "FullPath", "ID");
            _filterOnlyInStock = AddCheckFilter(LanguageManager.T("Report.OnlyInStock"), true);
            AddFilterSeparator();
            // The button is the only path to ExecuteReport, so nothing is queried until it is
            // clicked.
            AddExecuteButton(LanguageManager.T("Report.Generate"), (s, e) => ExecuteReport());

            _gridControl = new GridControl { Dock = DockStyle.Fill };
            _gridView = new GridView(_gridControl) { Name = "gridViewLocStock" };
            _gridControl.MainView = _gridView;
            _gridControl.ViewCollection.Add(_gridView);
            ReportContentPanel.Controls.Add(_gridControl);
            // Passes the grid and view to the base form, which keeps its own reference to them.
            SetReportGrid(_gridControl, _gridView);

            // Data loading waits for Load so that construction itself opens no database
            // connection.
            this.Load += OnFormLoad;
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            LoadFilters();
            ConfigureGrid();

            // Subscribed only after LoadFilters has set the warehouse data source, so filling the
            // list does not reload locations.
            _filterWarehouse.EditValueChanged += (s, ev) => RefreshLocationFilter();
        }

        /// <summary>
        /// On any exception, the error is shown and the warehouse lookup keeps no data source; the
        /// form stays open.
        /// </summary>
        private void LoadFilters()
        {
            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var warehouseQuery = db.warehouses
                        .Where(w => w.IsActive && !w.IsDeleted);

                    // Veri kapsamı (sube bazli depo filtreleme)
                    var scope = MainForm.ActiveDataScope;
                    // A null scope, full access or a null id list means no restriction. Only a
                    // non-null id list for a limited user narrows the query.
                    if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds != null)
                    {
                        // With an empty id list, Contains matches nothing, so the dropdown is
                        // empty.
                        warehouseQuery = warehouseQuery.Where(w => scope.AllowedWarehouseIds.Contains(w.ID));
                    }

                    var warehouses = warehouseQuery
                        .OrderBy(w => w.Name)
                        .Select(w => new { w.ID, w.Name })
                        .ToList();
                    _filterWarehouse.Properties.DataSource = warehouses;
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
        /// Runs on every warehouse change and lists only active, undeleted locations of that
        /// warehouse. These locations are not checked against the data scope.
        /// </summary>
        private void RefreshLocationFilter()
        {
            // Clearing first stops a location from the earlier warehouse staying selected under
            // the new one.
            _filterLocation.EditValue = null;
            // A cleared lookup can report either null or DBNull, so both count as no warehouse
            // chosen.
            if (_filterWarehouse.EditValue == null || _filterWarehouse.EditValue == DBNull.Value)
            {
                _filterLocation.Properties.DataSource = null;
                return;
            }

            int warehouseId = Convert.ToInt32(_filterWarehouse.EditValue);
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                var locations = db.warehouseLocations
                    .Where(l => l.WarehouseId == warehouseId && !l.IsDeleted && l.IsActive)
                    .OrderBy(l => l.FullPath)
                    .Select(l => new { l.ID, l.FullPath })
                    .ToList();
                _filterLocation.Properties.DataSource = locations;
                _filterLocation.Properties.DisplayMember = "FullPath";
                _filterLocation.Properties.ValueMember = "ID";
            }
        }

        /// <summary>
        /// The finally block hides the loading indicator even when the query or the binding throws.
        /// </summary>
        private void ExecuteReport()
        {
            ShowLoading();
            try
            {
                LoadData();
            }
            catch (Exception ex)
            {
                ShowError(LanguageManager.T("BaseProcess.OperationError") + "\n" + ex.Message);
            }
            finally
            {
                HideLoading();
            }
        }

        private void LoadData()
        {
            int? warehouseId = _filterWarehouse.EditValue != null && _filterWarehouse.EditValue != DBNull.Value
                ? Convert.ToInt32(_filterWarehouse.EditValue) : (int?)null;
            int? locationId = _filterLocation.EditValue != null && _filterLocation.EditValue != DBNull.Value
                ? Convert.ToInt32(_filterLocation.EditValue) : (int?)null;
            bool onlyInStock = _filterOnlyInStock.Checked;

            var scope = MainForm.ActiveDataScope;
            string scopeFilter = "";
            // Unlike LoadFilters, an empty allowed list adds "AND 1 = 0", so the report returns no
            // rows rather than every warehouse.
            if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds != null)
            {
                // For example, allowed ids 3 and 7 give "AND w.ID IN (3,7)" in the final WHERE
                // clause.
                scopeFilter = scope.AllowedWarehouseIds.Any()
                    ? "      AND w.ID IN (" + string.Join(",", scope.AllowedWarehouseIds) + ")\n"
                    : "      AND 1 = 0\n";
            }

            // The first CTE branch signs approved lines by slip type, for each product at its own
            // location: types 2 and 4 add, while 1, 3, 6 and 5 subtract. The second branch adds
            // type 5 lines again at TargetWarehouseLocationId. For example, receipts of 10 (type
            // 2), an issue of 3 (type 1) and a type 5 move of 4 give source 10-3-4=3 and target
            // +4. The two branches are summed in LocationBalance. The first branch filters on the
            // voucher's warehouse, while the final WHERE filters on the warehouse that owns the
            // location. The in-stock option keeps negative balances, since it tests "<> 0".
            string sql = @"
;WITH SlipLocationStock AS (
    SELECT l.ProductId, l.WarehouseLocationId,
           SUM(CASE WHEN v.SlipType IN (2,4) THEN l.Quantity
                    WHEN v.SlipType IN (1,3,6) THEN -l.Quantity
                    WHEN v.SlipType = 5 THEN -l.Quantity
                    ELSE 0 END) AS Qty
    FROM Bravatix_StockVoucherLines l
    INNER JOIN Bravatix_StockVouchers v ON l.VoucherId = v.ID
    WHERE l.WarehouseLocationId IS NOT NULL
          AND v.IsApproved = 1
          AND (@CompanyId IS NULL OR v.CompanyId = @CompanyId)
          AND (@WarehouseId IS NULL OR v.WarehouseId = @WarehouseId)
    GROUP BY l.ProductId, l.WarehouseLocationId

    UNION ALL

    -- Depo aktarımda hedef lokasyona giriş
    SELECT l.ProductId, l.TargetWarehouseLocationId AS WarehouseLocationId,
           SUM(l.Quantity) AS Qty
    FROM Bravatix_StockVoucherLines l
    INNER JOIN Bravatix_StockVouchers v ON l.VoucherId = v.ID
    WHERE v.SlipType = 5 AND l.TargetWarehouseLocationId IS NOT NULL
          AND v.IsApproved = 1
          AND (@CompanyId IS NULL OR v.CompanyId = @CompanyId)
    GROUP BY l.ProductId, l.TargetWarehouseLocationId
),
LocationBalance AS (
    SELECT ProductId, WarehouseLocationId, SUM(Qty) AS TotalStock
    FROM SlipLocationStock
    GROUP BY ProductId, WarehouseLocationId
)
SELECT p.Code AS ProductCode, p.Name AS ProductName,
       w.Name AS WarehouseName,
       wl.FullPath AS LocationPath, wl.Name AS LocationName,
       lb.TotalStock
FROM LocationBalance lb
INNER JOIN Bravatix_Products p ON p.ID = lb.ProductId
INNER JOIN Bravatix_WarehouseLocations wl ON wl.ID = lb.WarehouseLocationId
INNER JOIN Bravatix_Warehouses w ON w.ID = wl.WarehouseId
WHERE p.Status = 1 AND wl.IsDeleted = 0
      AND (@WarehouseId IS NULL OR w.ID = @WarehouseId)
      AND (@LocationId IS NULL OR wl.ID = @LocationId)
" + scopeFilter + (onlyInStock ? "      AND lb.TotalStock <> 0" : "") + @"
ORDER BY w.Name, wl.FullPath, p.Name";

            var rows = new List<LocationStockRow>();
            using (var conn = new SqlConnection(MainForm.ConnectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(sql, conn))
                {
                    // ActiveCompanyId null leaves the company unrestricted in both CTE branches.
                    cmd.Parameters.AddWithValue("@CompanyId", (object)MainForm.ActiveCompanyId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@WarehouseId", (object)warehouseId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@LocationId", (object)locationId ?? DBNull.Value);
                    // A query running longer than 30 seconds throws, and ExecuteReport shows that
                    // as an operation error.
                    cmd.CommandTimeout = 30;
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A NULL TotalStock is read as 0. The text columns come through as
                            // strings; NULL values become empty strings, because DBNull.ToString()
                            // returns "".
                            rows.Add(new LocationStockRow
                            {
                                ProductCode = reader["ProductCode"]?.ToString(),
                                ProductName = reader["ProductName"]?.ToString(),
                                WarehouseName = reader["WarehouseName"]?.ToString(),
                                LocationPath = reader["LocationPath"]?.ToString(),
                                LocationName = reader["LocationName"]?.ToString(),
                                TotalStock = reader["TotalStock"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["TotalStock"])
                            });
                        }
                    }
                }
            }
            // Replaces the whole data source on each run, so no rows from an earlier run remain.
            _gridControl.DataSource = new BindingList<LocationStockRow>(rows);
            // The empty grid is still bound before the no-data message is shown.
            if (rows.Count == 0) ShowInfo(LanguageManager.T("Report.NoData"));
        }

        /// <summary>
        /// Called once on load; clearing the columns first means running it again would not add
        /// duplicates.
        /// </summary>
        private void ConfigureGrid()
        {
            _gridView.Columns.Clear();
            _gridView.OptionsBehavior.Editable = false;
            _gridView.OptionsBehavior.ReadOnly = true;
            _gridView.OptionsView.ShowGroupPanel = true;
            _gridView.OptionsView.ShowIndicator = false;
            _gridView.OptionsView.ColumnAutoWidth = false;
            _gridView.OptionsView.ShowAutoFilterRow = true;
            _gridView.OptionsView.ShowFooter = true;

            _gridView.Columns.AddVisible("ProductCode", LanguageManager.T("Report.StockStatus.ProductCode")).Width = 100;
            _gridView.Columns.AddVisible("ProductName", LanguageManager.T("Report.StockStatus.ProductName")).Width = 250;
            _gridView.Columns.AddVisible("WarehouseName", LanguageManager.T("Report.StockStatus.WarehouseName")).Width = 130;
            _gridView.Columns.AddVisible("LocationPath", LanguageManager.T("Report.LocationStock.LocationPath")).Width = 130;
            _gridView.Columns.AddVisible("LocationName", LanguageManager.T("Report.LocationStock.LocationName")).Width = 150;

            var colStock = _gridView.Columns.AddVisible("TotalStock", LanguageManager.T("Report.StockStatus.CurrentStock"));
            colStock.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colStock.DisplayFormat.FormatString = "N2";
            colStock.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colStock.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colStock.Width = 110;
            // The footer sum covers the rows that pass the grid's auto-filter row, so it can
            // differ from the full query total.
            colStock.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            colStock.SummaryItem.DisplayFormat = "Toplam: {0:N2}";

            // Depoya gore grupla
            _gridView.Columns["WarehouseName"].GroupIndex = 0;
        }
    }

    /// <summary>
    /// Flat row for grid binding; its property names must match the column field names set in
    /// ConfigureGrid.
    /// </summary>
    public class LocationStockRow
    {
        [DisplayName("\u00dcr\u00fcn Kodu")]
        public string ProductCode { get; set; }
        [DisplayName("\u00dcr\u00fcn Ad\u0131")]
        public string ProductName { get; set; }
        [DisplayName("Depo")]
        public string WarehouseName { get; set; }
        [DisplayName("Lokasyon")]
        public string LocationPath { get; set; }
        [DisplayName("Lokasyon Ad\u0131")]
        public string LocationName { get; set; }
        [DisplayName("Stok")]
        public decimal TotalStock { get; set; }
    }
}
