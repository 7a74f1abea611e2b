/*
 * A window for choosing the stock costing method and for viewing a product's cost layers. The
 * constructor builds the controls and then reads the stored method and the active company's
 * products. Picking a product, pressing Refresh, or finishing a rebuild all lead to
 * LoadLayersForProduct. That method fills the layer grid and the unit-cost and total-value labels
 * from StockCostingService. Saving writes the chosen method to the STOCK_COSTING_METHOD parameter
 * row, and rebuilding asks StockCostingService to regenerate the FIFO layers for the whole active
 * company.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using WelroRex.Helpers;
using WelroRex.Services;
using WelroRex.Data;
using WelroRex.Core.Entities;

namespace WelroRex
{
    public class StockCostingForm : XtraForm
    {
        /// <summary>
        /// The radio group holds the method as an int item value (1 or 2), and the lookup's
        /// EditValue is the selected product ID, or null when nothing is picked.
        /// </summary>
        private RadioGroup _rgMethod;
        private SimpleButton _btnSave;
        private SimpleButton _btnRebuild;
        private SimpleButton _btnRefresh;
        private LookUpEdit _lueProduct;
        private DevExpress.XtraGrid.GridControl _gridLayers;
        private DevExpress.XtraGrid.Views.Grid.GridView _viewLayers;
        private LabelControl _lblTotalValue;
        private LabelControl _lblUnitCost;

        /// <summary>
        /// BuildUI must run before the two loaders, because they write into _rgMethod and
        /// _lueProduct, which BuildUI creates.
        /// </summary>
        public StockCostingForm()
        {
            Text = Localization.LanguageManager.T("StockCosting.Title");
            Size = new System.Drawing.Size(900, 600);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            BuildUI();
            LoadCurrentMethod();
            LoadProducts();
        }

        private void BuildUI()
        {
            SuspendLayout();

            // Method selection panel
            var pnlMethod = new GroupControl
            {
                Text = Localization.LanguageManager.T("StockCosting.CostingMethod"),
                Dock = DockStyle.Top,
                Height = 100,
                Padding = new System.Windows.Forms.Padding(12, 8, 12, 8)
            };

            // The item values 1 and 2 added below are the numbers LoadCurrentMethod selects and
            // BtnSave_Click stores.
            _rgMethod = new RadioGroup
            {
                Dock = DockStyle.Left,
                Width = 350
            };
            _rgMethod.Properties.Items.Add(new DevExpress.XtraEditors.Controls.RadioGroupItem(
                1, Localization.LanguageManager.T("StockCosting.WeightedAverage")));
            _rgMethod.Properties.Items.Add(new DevExpress.XtraEditors.Controls.RadioGroupItem(
                2, Localization.LanguageManager.T("StockCosting.FIFO")));

            // Both buttons are placed at fixed locations inside this right-docked panel, so their
            // positions do not move when the form is resized.
            var pnlButtons = new System.Windows.Forms.Panel { Dock = DockStyle.Right, Width = 320 };
            _btnSave = new SimpleButton
            {
                Text = Localization.LanguageManager.T("StockCosting.SaveMethod"),
                Width = 140,
                Height = 36,
                Location = new System.Drawing.Point(10, 20)
            };
            _btnSave.Click += BtnSave_Click;

            _btnRebuild = new SimpleButton
            {
                Text = Localization.LanguageManager.T("StockCosting.RebuildLayers"),
                Width = 150,
                Height = 36,
                Location = new System.Drawing.Point(160, 20)
            };
            _btnRebuild.Click += BtnRebuild_Click;

            pnlButtons.Controls.AddRange(new System.Windows.Forms.Control[] { _btnSave, _btnRebuild });
            pnlMethod.Controls.Add(pnlButtons);
            pnlMethod.Controls.Add(_rgMethod);

            // Product selection panel
            var pnlProduct = new System.Windows.Forms.Panel
            {
                Dock = DockStyle.Top,
                Height = 50,
                Padding = new System.Windows.Forms.Padding(12, 8, 12, 4)
            };

            var lblProd = new LabelControl
            {
                Text = Localization.LanguageManager.T("StockCosting.Product"),
                Location = new System.Drawing.Point(12, 16),
                AutoSizeMode = LabelAutoSizeMode.None,
                Width = 50
            };

            // ValueMember "ID" makes EditValue the product ID, which LoadLayersForProduct converts
            // to int, and DisplayMember shows the name in the closed editor.
            _lueProduct = new LookUpEdit
            {
                Location = new System.Drawing.Point(70, 12),
                Width = 300
            };
            _lueProduct.Properties.NullText = Localization.LanguageManager.T("StockCosting.SelectProduct");
            _lueProduct.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name", Localization.LanguageManager.T("StockCosting.ProductName")));
            _lueProduct.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Code", Localization.LanguageManager.T("StockCosting.ProductCode")));
            _lueProduct.Properties.DisplayMember = "Name";
            _lueProduct.Properties.ValueMember = "ID";
            _lueProduct.Properties.SearchMode = DevExpress.XtraEditors.Controls.SearchMode.AutoFilter;
            _lueProduct.EditValueChanged += LueProduct_EditValueChanged;

            _btnRefresh = new SimpleButton
            {
                Text = Localization.LanguageManager.T("StockCosting.Refresh"),
                Location = new System.Drawing.Point(385, 12),
                Width = 80,
                Height = 24
            };
            // Refresh reloads the current product without the selection having to change, which is
            // useful after the underlying stock data changes.
            _btnRefresh.Click += (s, e) => LoadLayersForProduct();

            _lblUnitCost = new LabelControl
            {
                Text = "",
                Location = new System.Drawing.Point(490, 8),
                AutoSizeMode = LabelAutoSizeMode.None,
                Width = 180
            };
            _lblUnitCost.Appearance.FontSizeDelta = 1;
            _lblUnitCost.Appearance.FontStyleDelta = System.Drawing.FontStyle.Bold;

            _lblTotalValue = new LabelControl
            {
                Text = "",
                Location = new System.Drawing.Point(490, 28),
                AutoSizeMode = LabelAutoSizeMode.None,
                Width = 180
            };
            _lblTotalValue.Appearance.FontSizeDelta = 1;
            _lblTotalValue.Appearance.ForeColor = System.Drawing.Color.FromArgb(0x29, 0xB6, 0xF6);

            pnlProduct.Controls.AddRange(new System.Windows.Forms.Control[]
            {
                lblProd, _lueProduct, _btnRefresh, _lblUnitCost, _lblTotalValue
            });

            // FIFO Layers Grid
            var grpLayers = new GroupControl
            {
                Text = Localization.LanguageManager.T("StockCosting.CostLayers"),
                Dock = DockStyle.Fill,
                Padding = new System.Windows.Forms.Padding(4)
            };

            _gridLayers = new DevExpress.XtraGrid.GridControl { Dock = DockStyle.Fill };
            _viewLayers = new DevExpress.XtraGrid.Views.Grid.GridView(_gridLayers);
            _gridLayers.MainView = _viewLayers;
            _viewLayers.OptionsBehavior.Editable = false;
            _viewLayers.OptionsView.ShowGroupPanel = false;
            _viewLayers.OptionsView.ShowAutoFilterRow = false;

            // The date format string is set through the Columns indexer because AddVisible's
            // return value is used here only to set the format type.
            _viewLayers.Columns.AddVisible("MovementDate", Localization.LanguageManager.T("StockCosting.ColDate")).DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            ((DevExpress.XtraGrid.Columns.GridColumn)_viewLayers.Columns["MovementDate"]).DisplayFormat.FormatString = "dd.MM.yyyy";
            _viewLayers.Columns.AddVisible("SourceType", Localization.LanguageManager.T("StockCosting.ColSource"));
            _viewLayers.Columns.AddVisible("CurrencyCode", Localization.LanguageManager.T("Common.Currency")).Width = 50;
            var colOrigCost = _viewLayers.Columns.AddVisible("OriginalUnitCost", Localization.LanguageManager.T("StockCosting.ColOrigCost"));
            colOrigCost.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colOrigCost.DisplayFormat.FormatString = "N4";
            var colRate = _viewLayers.Columns.AddVisible("ExchangeRate", Localization.LanguageManager.T("StockCosting.ColRate"));
            colRate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colRate.DisplayFormat.FormatString = "N4";
            var colUnitCost = _viewLayers.Columns.AddVisible("UnitCost", Localization.LanguageManager.T("StockCosting.ColUnitCost"));
            colUnitCost.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colUnitCost.DisplayFormat.FormatString = "N4";
            var colOrigQty = _viewLayers.Columns.AddVisible("OriginalQuantity", Localization.LanguageManager.T("StockCosting.ColOrigQty"));
            colOrigQty.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colOrigQty.DisplayFormat.FormatString = "N2";
            var colRemQty = _viewLayers.Columns.AddVisible("RemainingQuantity", Localization.LanguageManager.T("StockCosting.ColRemQty"));
            colRemQty.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colRemQty.DisplayFormat.FormatString = "N2";
            var colValue = _viewLayers.Columns.AddVisible("LayerValue", Localization.LanguageManager.T("StockCosting.ColValue"));
            colValue.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colValue.DisplayFormat.FormatString = "N2";
            // LayerValue is an unbound column with no matching property on the row, so the grid
            // asks CustomUnboundColumnData for each of its cells.
            colValue.UnboundType = DevExpress.Data.UnboundColumnType.Decimal;

            // Calculated value for the layer value column
            _viewLayers.CustomUnboundColumnData += (s, e) =>
            {
                // The handler reads the row through reflection, so it works with whatever row type
                // GetCostLayers returns. A missing property or a null value counts as 0. For
                // example, RemainingQuantity 12.5 and UnitCost 3.2 give 40.00 after N2 formatting.
                if (e.Column.FieldName == "LayerValue" && e.IsGetData)
                {
                    // RemainingQuantity * UnitCost
                    var dr = (object)e.Row;
                    var repo = dr.GetType().GetProperty("RemainingQuantity")?.GetValue(dr);
                    var uc = dr.GetType().GetProperty("UnitCost")?.GetValue(dr);
                    decimal rq = Convert.ToDecimal(repo ?? 0m);
                    decimal u = Convert.ToDecimal(uc ?? 0m);
                    e.Value = rq * u;
                }
            };

            grpLayers.Controls.Add(_gridLayers);

            // Layout
            Controls.Add(grpLayers);
            Controls.Add(pnlProduct);
            Controls.Add(pnlMethod);
            ResumeLayout(false);
        }

        /// <summary>
        /// The service's method value is cast to int so it matches a RadioGroup item value. A value
        /// that matches neither 1 nor 2 leaves no item selected.
        /// </summary>
        private void LoadCurrentMethod()
        {
            var method = Services.StockCostingService.GetCostingMethod(MainForm.ConnectionString);
            _rgMethod.EditValue = (int)method;
        }

        /// <summary>
        /// When no company is active, the filter uses company ID 0. Only products with a true
        /// Status are listed, sorted by name. The anonymous ID/Name/Code shape supplies the members
        /// the lookup columns bind to.
        /// </summary>
        private void LoadProducts()
        {
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                int companyId = MainForm.ActiveCompanyId ?? 0;
                var products = ctx.products
                    .Where(p => p.Status && p.CompanyId == companyId)
                    .OrderBy(p => p.Name)
                    .Select(p => new { p.ID, p.Name, p.Code })
                    .ToList();
                // The context is disposed after this call, which is fine because ToList has
                // already loaded the rows into memory.
                _lueProduct.Properties.DataSource = products;
            }
        }

        private void LueProduct_EditValueChanged(object sender, EventArgs e)
        {
            LoadLayersForProduct();
        }

        private void LoadLayersForProduct()
        {
            // Clearing the selection empties the grid and both labels, so figures from the
            // previously selected product do not stay on screen.
            if (_lueProduct.EditValue == null || _lueProduct.EditValue == DBNull.Value)
            {
                _gridLayers.DataSource = null;
                _lblUnitCost.Text = "";
                _lblTotalValue.Text = "";
                return;
            }

            // The layers, unit cost and inventory value come from three separate service calls.
            // Each receives the nullable active company ID unchanged, unlike LoadProducts, which
            // turns a null ID into 0.
            int productId = Convert.ToInt32(_lueProduct.EditValue);
            var layers = Services.StockCostingService.GetCostLayers(
                MainForm.ConnectionString, MainForm.ActiveCompanyId, productId);
            _gridLayers.DataSource = layers;
            // Column widths are re-fitted each time because a new data source can change how wide
            // the values are.
            _viewLayers.BestFitColumns();

            decimal unitCost = Services.StockCostingService.GetUnitCost(
                MainForm.ConnectionString, MainForm.ActiveCompanyId, productId);
            decimal totalValue = Services.StockCostingService.GetInventoryValue(
                MainForm.ConnectionString, MainForm.ActiveCompanyId, productId);

            // The unit cost is shown with four decimals to match the grid's cost columns, and the
            // total value with two decimals to match LayerValue.
            _lblUnitCost.Text = $"{Localization.LanguageManager.T("StockCosting.UnitCost")}: {unitCost:N4}";
            _lblTotalValue.Text = $"{Localization.LanguageManager.T("StockCosting.TotalValue")}: {totalValue:N2}";
        }

        /// <summary>
        /// If nothing is selected, the handler returns without saving. The stored value is the
        /// selected item value written as text, "1" or "2".
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs e)
        {
            if (_rgMethod.EditValue == null) return;
            int method = Convert.ToInt32(_rgMethod.EditValue);

            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                // The parameter row is updated if it exists and created otherwise, so repeated
                // saves keep a single row under this code. Only the value and UpdatedDate change
                // on an update.
                var param = ctx.parameters.FirstOrDefault(p => p.Code == "STOCK_COSTING_METHOD");
                if (param != null)
                {
                    param.Value = method.ToString();
                    param.UpdatedDate = DateTime.Now;
                }
                else
                {
                    // A newly created row gets a fixed name, description, data type "int" and
                    // group, and the description spells out the meaning of the values 1 and 2.
                    ctx.parameters.Add(new Core.Entities.Parameter
                    {
                        Code = "STOCK_COSTING_METHOD",
                        Name = "Stok Maliyetlendirme Yöntemi",
                        Value = method.ToString(),
                        Description = "1 = Ağırlıklı Ortalama, 2 = FIFO",
                        DataType = "int",
                        Group = "Stok",
                        IsActive = true,
                        CreatedDate = DateTime.Now
                    });
                }
                ctx.SaveChanges();
            }

            // The confirmation appears only after SaveChanges has returned. The layer grid is not
            // reloaded here, so the displayed layers are left unchanged.
            BravatixMessageBox.ShowInfo(Localization.LanguageManager.T("StockCosting.MethodSaved"));
        }

        private void BtnRebuild_Click(object sender, EventArgs e)
        {
            // Choosing No in the confirmation returns before anything is changed.
            if (!BravatixMessageBox.AskQuestion(Localization.LanguageManager.T("StockCosting.RebuildConfirm")))
                return;

            try
            {
                this.Cursor = Cursors.WaitCursor;
                // The rebuild covers every product of the active company, not only the one
                // selected in the lookup.
                Services.StockCostingService.RebuildFifoLayers(MainForm.ConnectionString, MainForm.ActiveCompanyId);
                BravatixMessageBox.ShowInfo(Localization.LanguageManager.T("StockCosting.RebuildComplete"));
                // Reloading shows the rebuilt layers for the selected product, or clears the
                // display if no product is selected.
                LoadLayersForProduct();
            }
            catch (Exception ex)
            {
                // Any exception from the rebuild or the reload is passed to AppErrorHandler with
                // the rebuild error text, and the form stays open.
                AppErrorHandler.Handle(ex, Localization.LanguageManager.T("StockCosting.RebuildError"));
            }
            finally
            {
                // The finally block restores the normal cursor on success and on failure alike.
                this.Cursor = Cursors.Default;
            }
        }
    }
}
