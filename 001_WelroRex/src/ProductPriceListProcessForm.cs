/*
 * Creates or edits a product price list: a header with price type, date range and optional firm,
 * plus product prices held in memory in lines. LoadData fills the firm and product lookups with
 * the active company's active records, and when editing it loads the header and its detail rows.
 * The add and remove buttons change only lines. SaveRecord writes the header and replaces all
 * detail rows from lines in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex
{
    /// <summary>
    /// Ürün fiyat listesi (yeni / düzenle): başlık (fiyat türü, tarih aralığı, firma) ve ürün fiyat satırları.
    /// ProductPriceListForm'un Yeni/Düzenle düğmeleri açar.
    /// </summary>
    public class ProductPriceListProcessForm : BaseProcessForm
    {
        /// <summary>Bir fiyat satırı (ekranda ürün adıyla gösterilir).</summary>
        public class PriceLine
        {
            public int ProductId { get; set; }
            public string ProductCode { get; set; }
            public string ProductName { get; set; }
            public decimal Price { get; set; }
        }

        private LayoutControl layoutControl;
        private ComboBoxEdit cmbPriceType;
        private DateEdit deStartDate;
        private DateEdit deEndDate;
        private LookUpEdit lueFirm;
        private LookUpEdit lueProduct;
        private SpinEdit spinPrice;
        private SimpleButton btnAddLine;
        private SimpleButton btnRemoveLine;
        private GridControl gridLines;
        private GridView viewLines;
        /// <summary>
        /// In-memory rows shown by gridLines; nothing reaches the database until SaveRecord copies
        /// them.
        /// </summary>
        private readonly List<PriceLine> lines = new List<PriceLine>();

        protected override AppPermission? FormModule => AppPermission.Products;

        public ProductPriceListProcessForm()
        {
            InitializeComponent();
        }

        public ProductPriceListProcessForm(int id) : base(id)
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            layoutControl = new LayoutControl { Dock = DockStyle.Fill };
            cmbPriceType = new ComboBoxEdit { Name = "cmbPriceType" };
            deStartDate = new DateEdit { Name = "deStartDate" };
            deEndDate = new DateEdit { Name = "deEndDate" };
            lueFirm = new LookUpEdit { Name = "lueFirm" };
            lueProduct = new LookUpEdit { Name = "lueProduct" };
            spinPrice = new SpinEdit { Name = "spinPrice" };
            btnAddLine = new SimpleButton { Name = "btnAddLine", Text = LanguageManager.T("Form.ProductPriceList.AddLine") };
            btnRemoveLine = new SimpleButton { Name = "btnRemoveLine", Text = LanguageManager.T("Form.ProductPriceList.RemoveLine") };
            gridLines = new GridControl { Name = "gridLines" };
            viewLines = new GridView();
            gridLines.MainView = viewLines;
            viewLines.GridControl = gridLines;
            viewLines.OptionsBehavior.Editable = false;
            viewLines.OptionsView.ShowGroupPanel = false;

            cmbPriceType.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            cmbPriceType.Properties.Items.AddRange(new object[] { "Alış", "Satış" });
            lueFirm.Properties.ValueMember = "ID";
            lueFirm.Properties.DisplayMember = "Definition";
            lueFirm.Properties.NullText = string.Empty;
            lueProduct.Properties.ValueMember = "ID";
            lueProduct.Properties.DisplayMember = "Name";
            lueProduct.Properties.NullText = string.Empty;
            spinPrice.Properties.MinValue = 0;
            spinPrice.Properties.MaxValue = 999999999;
            spinPrice.Properties.Mask.EditMask = "N2";
            btnAddLine.Click += btnAddLine_Click;
            btnRemoveLine.Click += btnRemoveLine_Click;

            foreach (Control c in new Control[] { cmbPriceType, deStartDate, deEndDate, lueFirm, lueProduct, spinPrice, btnAddLine, btnRemoveLine, gridLines })
                layoutControl.Controls.Add(c);

            var group = layoutControl.Root;
            group.TextVisible = false;
            group.AddItem(LanguageManager.T("Entity.ProductPriceList.PriceType"), cmbPriceType);
            group.AddItem(LanguageManager.T("Common.StartDate"), deStartDate);
            group.AddItem(LanguageManager.T("Common.EndDate"), deEndDate);
            group.AddItem(LanguageManager.T("Entity.Firm.Name"), lueFirm);
            group.AddItem(LanguageManager.T("Form.ProductPriceList.Product"), lueProduct);
            group.AddItem(LanguageManager.T("Form.ProductPriceList.Price"), spinPrice);
            group.AddItem(string.Empty, btnAddLine);
            group.AddItem(string.Empty, btnRemoveLine);
            group.AddItem(string.Empty, gridLines);

            Controls.Add(layoutControl);
            layoutControl.BringToFront();

            FormTitle = LanguageManager.T("Form.ProductPriceList.ProcessTitle");
            StartPosition = FormStartPosition.CenterParent;
            Width = 640;
            Height = 560;
        }

        protected override void LoadData()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                var companyId = MainForm.ActiveCompanyId;
                // Only firms and products of the active company with Status set are offered.
                lueFirm.Properties.DataSource = db.firms
                    .Where(f => f.CompanyId == companyId && f.Status)
                    .OrderBy(f => f.Definition)
                    .Select(f => new { f.ID, f.Definition })
                    .ToList();
                var products = db.products
                    .Where(p => p.CompanyId == companyId && p.Status)
                    .OrderBy(p => p.Name)
                    .Select(p => new { p.ID, p.Code, p.Name })
                    .ToList();
                lueProduct.Properties.DataSource = products;

                if (IsNewRecord)
                {
                    cmbPriceType.EditValue = "Satış";
                    deStartDate.DateTime = DateTime.Today;
                    // A new list defaults to a sale price valid from today to the same day next
                    // year.
                    deEndDate.DateTime = DateTime.Today.AddYears(1);
                }
                else
                {
                    var list = db.productPriceLists.Find(RecordId);
                    if (list == null)
                    {
                        ShowWarning(LanguageManager.T("Validation.RecordNotFound"));
                        return;
                    }

                    cmbPriceType.EditValue = list.PriceType;
                    deStartDate.DateTime = list.StartDate;
                    deEndDate.DateTime = list.EndDate;
                    lueFirm.EditValue = list.FirmId;

                    var details = db.productPriceListDetails.Where(d => d.PriceListId == RecordId).OrderBy(d => d.ID).ToList();
                    foreach (var d in details)
                    {
                        // Code and name come from the loaded product list, so a detail whose
                        // product is inactive or belongs to another company keeps its price but
                        // shows no code or name.
                        var p = products.FirstOrDefault(x => x.ID == d.ProductId);
                        lines.Add(new PriceLine { ProductId = d.ProductId, ProductCode = p?.Code, ProductName = p?.Name, Price = d.Price });
                    }
                }
            }
            // A plain List raises no change events, which is why RefreshDataSource is called here
            // and after each add or remove.
            gridLines.DataSource = lines;
            gridLines.RefreshDataSource();
        }

        private void btnAddLine_Click(object sender, EventArgs e)
        {
            if (lueProduct.EditValue == null)
            {
                ShowWarning(LanguageManager.T("Form.ProductPriceList.SelectProduct"));
                return;
            }

            var productId = Convert.ToInt32(lueProduct.EditValue);
            // Adding a product that is already listed overwrites its price instead of adding a
            // second row. With product 7 at 10.00, adding product 7 at 12.50 leaves one row at
            // 12.50.
            var line = lines.FirstOrDefault(l => l.ProductId == productId);
            if (line == null)
            {
                // A new row takes its name from the lookup's display text; its code is left unset.
                line = new PriceLine { ProductId = productId, ProductName = lueProduct.Text };
                lines.Add(line);
            }
            line.Price = spinPrice.Value;
            gridLines.RefreshDataSource();
            MarkDirty();
        }

        private void btnRemoveLine_Click(object sender, EventArgs e)
        {
            // Nothing happens when no row is focused.
            if (viewLines.GetFocusedRow() is PriceLine line)
            {
                lines.Remove(line);
                gridLines.RefreshDataSource();
                MarkDirty();
            }
        }

        protected override bool ValidateForm()
        {
            if (IsNullOrEmpty(cmbPriceType.Text, LanguageManager.T("Entity.ProductPriceList.PriceType")))
            {
                cmbPriceType.Focus();
                return false;
            }
            return true;
        }

        protected override bool SaveRecord()
        {
            // Header and detail writes share one transaction, so disposing it without Commit
            // leaves the stored list unchanged.
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            using (var tx = db.Database.BeginTransaction())
            {
                ProductPriceList list;
                if (IsNewRecord)
                {
                    list = new ProductPriceList { CreateDate = DateTime.Now, CreatedBy = MainForm.ActiveUserLogin };
                    db.productPriceLists.Add(list);
                }
                else
                {
                    list = db.productPriceLists.Find(RecordId);
                    if (list == null)
                    {
                        ShowWarning(LanguageManager.T("Validation.RecordNotFound"));
                        return false;
                    }
                    list.UpdateDate = DateTime.Now;
                    // Editing replaces every stored detail row: the old ones are removed here and
                    // rewritten from lines below.
                    db.productPriceListDetails.RemoveRange(db.productPriceListDetails.Where(d => d.PriceListId == RecordId));
                }

                list.PriceType = cmbPriceType.Text;
                // .Date drops the time part, so the range is kept as whole days.
                list.StartDate = deStartDate.DateTime.Date;
                list.EndDate = deEndDate.DateTime.Date;
                list.FirmId = lueFirm.EditValue == null ? (int?)null : Convert.ToInt32(lueFirm.EditValue);
                // This first save gives a new list its ID, which the detail rows below need as
                // PriceListId.
                db.SaveChanges();

                foreach (var line in lines)
                    db.productPriceListDetails.Add(new ProductPriceListDetail { PriceListId = list.ID, ProductId = line.ProductId, Price = line.Price });
                db.SaveChanges();
                tx.Commit();
                RecordId = list.ID;
            }
            return true;
        }
    }
}
