/*
 * A product list screen that fills a read-only grid with one row per product of the active
 * company, combining product fields, joined category names, the base-unit code, a current price
 * and a stock total summed from stock balances. LoadData builds the whole DataTable at once, while
 * RefreshSingleRow rebuilds or inserts only one row after a new, edit or set-passive action, so
 * the full list is not reloaded. Both write the same eight column names that ConfigureGridColumns
 * styles and that the menu and record handlers read back from the focused row. Extra menu items
 * open a stock-by-depot dialog and a stock-movement report for the focused product.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Security;
using WelroRex.Localization;

namespace WelroRex
{
    /// <summary>
    /// Permission, toolbar flags and grid wiring are handed to BaseListForm; this class supplies
    /// the data, the column layout and the record actions.
    /// </summary>
    public class MalListForm : BaseListForm
    {
        protected override AppPermission? FormModule => AppPermission.Products;

        /// <summary>
        /// Parent item whose two sub-items open the stock-movement report with and without
        /// variants.
        /// </summary>
        private readonly ToolStripMenuItem _menuItemStokHareketleri;
        private readonly ToolStripMenuItem _menuItemDepoStok;
        public MalListForm()
        {
            InitializeComponent();
            // Registers the designer grid with the base class, which exposes it as mainGridControl
            // and mainGridView in the methods below.
            SetGridControl(gridControl1, gridView1);

            // Every insert goes to index 0, so the item added last ends up first: the final order
            // is the stock-movement item, the depot item, this separator, then cgi's existing
            // items.
            cgi.Items.Insert(0, new ToolStripSeparator());
            _menuItemDepoStok = new ToolStripMenuItem("Depo Durumunu Göster");
            _menuItemDepoStok.Click += MenuItemDepoStok_Click;
            cgi.Items.Insert(0, _menuItemDepoStok);

            _menuItemStokHareketleri = new ToolStripMenuItem(LanguageManager.T("Form.StokHareket.ReportTitle"));
            // Both sub-items lead to OpenStokHareketRapor and differ only in the showVariants flag
            // their handlers pass.
            var menuItemWithoutVariants = new ToolStripMenuItem(LanguageManager.T("Form.StokHareket.WithoutVariants"));
            menuItemWithoutVariants.Click += MenuItemStokHareketleri_Click;
            var menuItemWithVariants = new ToolStripMenuItem(LanguageManager.T("Form.StokHareket.WithVariants"));
            menuItemWithVariants.Click += MenuItemStokHareketleriVariant_Click;
            _menuItemStokHareketleri.DropDownItems.Add(menuItemWithoutVariants);
            _menuItemStokHareketleri.DropDownItems.Add(menuItemWithVariants);
            cgi.Items.Insert(0, _menuItemStokHareketleri);

            FormTitle = LanguageManager.T("Form.Product.ListTitle");

            ShowAutoFilterRow = true;
            MultiSelect = false;

            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;
        }

        /// <summary>
        /// Opens the depot stock dialog modally for the focused product, or warns and returns when
        /// no row is focused.
        /// </summary>
        private void MenuItemDepoStok_Click(object sender, EventArgs e)
        {
            var row = mainGridView.GetFocusedRow() as DataRowView;
            if (row == null) { ShowWarning(LanguageManager.T("Form.Product.SelectProduct")); return; }
            // ID is stored as int in the DataTable, so this unboxing cast matches the column type
            // set in LoadData.
            int productId = (int)row["ID"];
            string productName = row["Name"]?.ToString();
            using (var form = new StokDepoForm(productId, productName))
            {
                form.StartPosition = FormStartPosition.CenterParent;
                form.ShowDialog(this);
            }
        }

        private void MenuItemStokHareketleri_Click(object sender, EventArgs e)
        {
            OpenStokHareketRapor(false);
        }

        private void MenuItemStokHareketleriVariant_Click(object sender, EventArgs e)
        {
            OpenStokHareketRapor(true);
        }

        /// <summary>
        /// Shared by both report menu items; the dialog is created in a using block, so it is
        /// disposed once ShowDialog returns.
        /// </summary>
        private void OpenStokHareketRapor(bool showVariants)
        {
            var row = mainGridView.GetFocusedRow() as DataRowView;
            if (row == null)
            {
                ShowWarning(LanguageManager.T("Form.Product.SelectProduct"));
                return;
            }

            int productId = (int)row["ID"];
            string productName = row["Name"]?.ToString();

            using (var form = new StokHareketRaporForm(productId, productName, showVariants))
            {
                form.StartPosition = FormStartPosition.CenterParent;
                form.ShowDialog(this);
            }
        }

        /// <summary>
        /// Rebuilds the whole grid source: stock totals first, then products, units, categories and
        /// prices, each loaded once as a dictionary keyed by product ID and merged row by row.
        /// </summary>
        protected override void LoadData()
        {
            int? companyId = MainForm.ActiveCompanyId;

            // Balances are keyed by a tuple whose first item is the product ID; the loop below
            // adds up every entry for the same product, so keys (5, a) = 3 and (5, b) = 2 give
            // stockByProduct[5] = 5.
            var balances = StockHelper.GetStockBalances(MainForm.ConnectionString, companyId);
            var stockByProduct = new Dictionary<int, decimal>();
            foreach (var kvp in balances)
            {
                int productId = kvp.Key.Item1;
                if (!stockByProduct.ContainsKey(productId))
                    stockByProduct[productId] = 0;
                stockByProduct[productId] += kvp.Value;
            }

            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Maps each product to the code of its base unit; ToDictionary needs at most one
                // base-unit row per product, or it throws on the duplicate key.
                var unitMap = ctx.productUnits
                    .Where(pu => pu.IsBaseUnit)
                    .Join(ctx.units, pu => pu.UnitId, u => u.ID, (pu, u) => new { pu.ProductId, u.Code })
                    .ToDictionary(x => x.ProductId, x => x.Code);

                // Newest products first, which is also where RefreshSingleRow inserts a product it
                // does not find.
                var list = ctx.products
                    .Where(p => p.CompanyId == companyId)
                    .OrderByDescending(p => p.ID)
                    .Select(p => new { p.ID, p.Code, p.Name, p.Status })
                    .ToList();

                // AsEnumerable moves grouping and string.Join into memory; a product in two
                // categories, "A" and "B", gets "A, B", and one with none has no key.
                var catMap = ctx.productCategories
                    .Join(ctx.categories, pc => pc.CategoryId, c => c.ID, (pc, c) => new { pc, c })
                    .Where(x => x.pc.CompanyId == companyId)
                    .Select(x => new { x.pc.ProductId, x.c.Name })
                    .AsEnumerable()
                    .GroupBy(x => x.ProductId)
                    .ToDictionary(g => g.Key, g => string.Join(", ", g.Select(x => x.Name)));

                // Products with no category entry get an empty string rather than a missing value.
                var result = list.Select(p => new {
                    p.ID,
                    p.Code,
                    p.Name,
                    CategoryName = catMap.ContainsKey(p.ID) ? catMap[p.ID] : string.Empty,
                    p.Status
                }).ToList();

                var priceService = new PriceListService(MainForm.ConnectionString);
                // One price lookup for all products; a product absent from the result is shown
                // with price 0.
                var prices = priceService.GetCurrentPricesForProducts(DateTime.Now, 2);

                // Column names here must match those used by ConfigureGridColumns,
                // RefreshSingleRow and the handlers that read "ID" and "Name".
                var dt = new DataTable();
                dt.Columns.Add("ID", typeof(int));
                dt.Columns.Add("Code", typeof(string));
                dt.Columns.Add("Name", typeof(string));
                dt.Columns.Add("CategoryName", typeof(string));
                dt.Columns.Add("Unit", typeof(string));
                dt.Columns.Add("CurrentPrice", typeof(decimal));
                dt.Columns.Add("TotalStock", typeof(decimal));
                dt.Columns.Add("Status", typeof(bool));

                foreach (var p in result)
                {
                    var row = dt.NewRow();
                    row["ID"] = p.ID;
                    // Null code or name is stored as DBNull, which the DataTable uses for empty
                    // cells.
                    row["Code"] = (object)p.Code ?? DBNull.Value;
                    row["Name"] = (object)p.Name ?? DBNull.Value;
                    row["CategoryName"] = p.CategoryName;
                    row["Unit"] = unitMap.ContainsKey(p.ID) ? unitMap[p.ID] : string.Empty;
                    row["CurrentPrice"] = prices.ContainsKey(p.ID) ? prices[p.ID] : 0m;
                    // Products without any balance entry show 0 stock.
                    row["TotalStock"] = stockByProduct.ContainsKey(p.ID) ? stockByProduct[p.ID] : 0;
                    row["Status"] = p.Status;
                    dt.Rows.Add(row);
                }

                // Replacing the DataSource swaps the whole table; RefreshSingleRow later edits
                // this same table in place.
                mainGridControl.DataSource = dt;
            }
        }

        /// <summary>
        /// Every block checks that its column exists first, so a missing column is skipped instead
        /// of throwing.
        /// </summary>
        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();

            if (mainGridView.Columns["ID"] != null)
            {
                mainGridView.Columns["ID"].Caption = "ID";
                mainGridView.Columns["ID"].Width = 60;
            }
            if (mainGridView.Columns["Code"] != null)
            {
                mainGridView.Columns["Code"].Caption = LanguageManager.T("Entity.Product.Code");
                mainGridView.Columns["Code"].Width = 110;
            }
            if (mainGridView.Columns["Name"] != null)
            {
                mainGridView.Columns["Name"].Caption = LanguageManager.T("Entity.Product.Name");
                mainGridView.Columns["Name"].Width = 260;
            }
            if (mainGridView.Columns["CategoryName"] != null)
            {
                mainGridView.Columns["CategoryName"].Caption = LanguageManager.T("Form.Product.CategoryName");
                mainGridView.Columns["CategoryName"].Width = 170;
            }
            if (mainGridView.Columns["Unit"] != null)
            {
                mainGridView.Columns["Unit"].Caption = LanguageManager.T("Entity.Product.Unit");
                mainGridView.Columns["Unit"].Width = 70;
            }
            if (mainGridView.Columns["CurrentPrice"] != null)
            {
                // Price and stock use the "n2" numeric format, bold text and right alignment;
                // stock is also pinned to the right edge so it stays visible while scrolling
                // sideways.
                mainGridView.Columns["CurrentPrice"].Caption = "Güncel Fiyat";
                mainGridView.Columns["CurrentPrice"].DisplayFormat.FormatType = FormatType.Numeric;
                mainGridView.Columns["CurrentPrice"].DisplayFormat.FormatString = "n2";
                mainGridView.Columns["CurrentPrice"].Width = 110;
                mainGridView.Columns["CurrentPrice"].AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
                mainGridView.Columns["CurrentPrice"].AppearanceCell.ForeColor = System.Drawing.Color.DarkGreen;
                mainGridView.Columns["CurrentPrice"].AppearanceCell.Font = new System.Drawing.Font(
                    mainGridView.Appearance.Row.Font, System.Drawing.FontStyle.Bold);
            }
            if (mainGridView.Columns["TotalStock"] != null)
            {
                mainGridView.Columns["TotalStock"].Caption = LanguageManager.T("Entity.Product.TotalStock");
                mainGridView.Columns["TotalStock"].Width = 110;
                mainGridView.Columns["TotalStock"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                mainGridView.Columns["TotalStock"].DisplayFormat.FormatString = "n2";
                mainGridView.Columns["TotalStock"].AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
                mainGridView.Columns["TotalStock"].AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
                mainGridView.Columns["TotalStock"].Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Right;
                mainGridView.Columns["TotalStock"].AppearanceCell.Font = new System.Drawing.Font(
                    mainGridView.Appearance.Row.Font, System.Drawing.FontStyle.Bold);
                mainGridView.Columns["TotalStock"].AppearanceCell.ForeColor = System.Drawing.Color.DarkBlue;
            }
            if (mainGridView.Columns["Status"] != null)
            {
                mainGridView.Columns["Status"].Caption = LanguageManager.T("Common.Status");
                mainGridView.Columns["Status"].Width = 80;
            }
        }

        /// <summary>
        /// Table name returned to the base class for its audit lookup.
        /// </summary>
        protected override string GetAuditTableNameFromForm() => "Bravatix_Products";

        protected override void ApplyLocalization()
        {
            Text = LanguageManager.T("Form.Product.ListTitle");
        }

        /// <summary>
        /// The process form's ID is read after the dialog closes; only a confirmed save that
        /// produced a positive ID adds the row.
        /// </summary>
        protected override void OnNewRecord()
        {
            var frm = new ProductProcessForm();
            var result = frm.ShowDialog(this);
            if (result == DialogResult.OK && frm.ID > 0)
            {
                RefreshSingleRow(frm.ID);
            }
        }

        /// <summary>
        /// Edits the focused product in ProductProcessForm and, on OK, refreshes just that row with
        /// the current data.
        /// </summary>
        protected override void OnEditRecord()
        {
            var row = mainGridView.GetFocusedRow() as DataRowView;
            if (row == null) return;
            int id = (int)row["ID"];
            var frm = new ProductProcessForm { ID = id };
            var result = frm.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                RefreshSingleRow(frm.ID);
            }
        }

        /// <summary>
        /// Does not remove the product: after confirmation it sets Status to false, and the row
        /// stays in the grid with its status updated.
        /// </summary>
        protected override void OnDeleteRecord()
        {
            var row = mainGridView.GetFocusedRow() as DataRowView;
            if (row == null) return;
            int id = (int)row["ID"];
            string name = row["Name"]?.ToString();
            if (!BravatixMessageBox.AskDelete(string.Format(LanguageManager.T("Validation.ConfirmSetPassive"), name)))
                return;
            // TryExecute receives the error text to show if the database work fails.
            TryExecute(() =>
            {
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var item = ctx.products.FirstOrDefault(x => x.ID == id);
                    // The return leaves only the lambda, so no success message or row refresh
                    // follows a missing record.
                    if (item == null) { ShowWarning(LanguageManager.T("Validation.RecordNotFound")); return; }
                    item.Status = false;
                    ctx.SaveChanges();
                }
                ShowInfo(LanguageManager.T("Form.Product.SetPassive"));
                RefreshSingleRow(id);
            }, LanguageManager.T("Form.Product.SetPassiveError"));
        }

        /// <summary>
        /// Reloads one product and either updates its existing grid row or inserts a new row at the
        /// top, then focuses it; IDs of zero or below are ignored.
        /// </summary>
        private void RefreshSingleRow(int productId)
        {
            if (productId <= 0) return;
            int? companyId = MainForm.ActiveCompanyId;

            // All balances are loaded again, but only entries whose first key item equals
            // productId are added up.
            var balances = StockHelper.GetStockBalances(MainForm.ConnectionString, companyId);
            decimal totalStock = 0;
            foreach (var kvp in balances)
            {
                if (kvp.Key.Item1 == productId)
                    totalStock += kvp.Value;
            }

            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                var p = ctx.products.FirstOrDefault(x => x.ID == productId);
                var catNames = ctx.productCategories
                    .Join(ctx.categories, pc => pc.CategoryId, c => c.ID, (pc, c) => new { pc, c })
                    .Where(x => x.pc.ProductId == productId)
                    .Select(x => x.c.Name)
                    .ToList();

                var item = p == null ? null : new
                {
                    p.ID,
                    p.Code,
                    p.Name,
                    CategoryName = string.Join(", ", catNames),
                    p.Status
                };
                // A product that no longer exists leaves the grid unchanged and skips the focus
                // step.
                if (item == null) return;

                var unitCode = ctx.productUnits
                    .Where(pu => pu.ProductId == productId && pu.IsBaseUnit)
                    .Join(ctx.units, pu => pu.UnitId, u => u.ID, (pu, u) => new { pu, u })
                    .Select(x => x.u.Code).FirstOrDefault() ?? string.Empty;

                // Only a DataTable source can be edited in place; any other source leaves the row
                // untouched.
                var dt = mainGridControl.DataSource as DataTable;
                if (dt == null) return;

                DataRow target = null;
                foreach (DataRow r in dt.Rows)
                {
                    // Reading a field of a row in the Deleted state throws, so such rows are
                    // skipped in the search.
                    if (r.RowState == DataRowState.Deleted) continue;
                    if ((int)r["ID"] == productId) { target = r; break; }
                }

                var priceService = new PriceListService(MainForm.ConnectionString);
                var prices = priceService.GetCurrentPricesForProducts(DateTime.Now, 2);
                decimal currentPrice = prices.ContainsKey(productId) ? prices[productId] : 0m;

                if (target != null)
                {
                    target["Code"] = (object)item.Code ?? DBNull.Value;
                    target["Name"] = (object)item.Name ?? DBNull.Value;
                    target["CategoryName"] = item.CategoryName;
                    target["Unit"] = unitCode;
                    // The price is written only when the table has a CurrentPrice column, which
                    // the table from LoadData always has.
                    if (dt.Columns.Contains("CurrentPrice"))
                        target["CurrentPrice"] = currentPrice;
                    target["TotalStock"] = totalStock;
                    target["Status"] = item.Status;
                }
                else
                {
                    var row = dt.NewRow();
                    row["ID"] = item.ID;
                    row["Code"] = (object)item.Code ?? DBNull.Value;
                    row["Name"] = (object)item.Name ?? DBNull.Value;
                    row["CategoryName"] = item.CategoryName;
                    row["Unit"] = unitCode;
                    if (dt.Columns.Contains("CurrentPrice"))
                        row["CurrentPrice"] = currentPrice;
                    row["TotalStock"] = totalStock;
                    row["Status"] = item.Status;
                    // Index 0 puts a newly created product at the top, matching the newest-first
                    // order of LoadData.
                    dt.Rows.InsertAt(row, 0);
                }
            }

            // Runs after the using block, once the row exists in the table, so the base class can
            // find and focus it by ID.
            FocusRowById(productId);
        }

        /// <summary>
        /// Disposes the designer container before the base form disposes its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        #endregion

        #region Designer
        /// <summary>
        /// Designer layout: the grid fills the client area below the toolbar, editing is off and
        /// the group panel is hidden, while the base toolbar buttons only receive a Tahoma 9 pt
        /// font.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolbarPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();

            this.toolbarPanel.Size = new System.Drawing.Size(1200, 60);

            this.btnNew.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNew.Appearance.Options.UseFont = true;

            this.btnEdit.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEdit.Appearance.Options.UseFont = true;

            this.btnDelete.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnDelete.Appearance.Options.UseFont = true;

            this.btnRefresh.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnRefresh.Appearance.Options.UseFont = true;

            this.btnPrint.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnPrint.Appearance.Options.UseFont = true;

            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.Location = new System.Drawing.Point(0, 60);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(1200, 540);
            this.gridControl1.TabIndex = 1;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});

            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";

            this.gridView1.OptionsBehavior.Editable = false;
            gridView1.OptionsView.ShowGroupPanel = false;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1200, 600);
            this.Controls.Add(this.gridControl1);
            this.Name = "MalListForm";
            this.Text = "Malzeme Listesi";
            this.Controls.SetChildIndex(this.toolbarPanel, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
