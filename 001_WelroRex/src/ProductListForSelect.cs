/*
 * A modal picker that shows the active company's active products and services in one grid so the
 * user can search, pick a row, edit it or create a new card. On Load, button visibility follows
 * ForcedItemType, and LoadItems queries both tables, merges them into rows tagged ItemType 1
 * (product) or 2 (service) and binds them; ConfigureGrid then captions and orders the generated
 * columns. Double-click or Enter on a row sets SelectedItemType and one of SelectedProductId or
 * SelectedServiceId, then closes with DialogResult.OK. The edit and create actions open the
 * matching process form, reload the whole grid and refocus the saved row by both ID and type,
 * because a product and a service can carry the same ID value.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Helpers;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace WelroRex
{
    /// <summary>
    /// Callers read the Selected* properties only after ShowDialog returns OK; before a selection
    /// they keep their defaults (null, null, 1).
    /// </summary>
    public class ProductListForSelect : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Seçilen ürünün ID'si (DialogResult.OK sonrası dolu olur)
        /// Servis seçilirse bu alan null kalır, sadece SelectedServiceId dolar.
        /// </summary>
                public int? SelectedProductId { get; private set; }
        /// <summary>
        /// Set only by SelectProduct when the focused row has ItemType 2; it is reset to null
        /// whenever a product row is picked.
        /// </summary>
        public int? SelectedServiceId { get; private set; }
        /// <summary>
        /// Starts at 1, and SelectProduct stores only 1 or 2: any ItemType other than 2, including
        /// an unparsable one, counts as a product.
        /// </summary>
        public int SelectedItemType { get; private set; } = 1;
        /// <summary>
        /// Açılışta aranacak metin (opsiyonel)
        /// </summary>
        public string SearchText { get; set; }

        /// <summary>
        /// When set, LoadItems keeps only rows of that ItemType and Load hides the other new-card
        /// button. A value other than 1 or 2 leaves the list empty and hides both new buttons.
        /// </summary>
        public int? ForcedItemType { get; set; }

        /// <summary>
        /// The three buttons and the search box are built in BuildTopPanel, not
        /// InitializeComponent, so they exist only once the constructor has called it.
        /// </summary>
        private SimpleButton _btnNewService;
        private SimpleButton _btnNewProduct;
        private DevExpress.XtraEditors.SimpleButton _btnEdit;
        private DevExpress.XtraEditors.TextEdit _txtSearch;
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraGrid.GridControl gridControlList;

        public ProductListForSelect()
        {
            // InitializeComponent must run first because it creates gridView1, which the next
            // handlers attach to.
            InitializeComponent();
            Load += ProductListForSelect_Load;
            gridView1.DoubleClick += GridView1_DoubleClick;
            gridView1.KeyDown += GridView1_KeyDown;
            BuildTopPanel();
        }

        private void BuildTopPanel()
        {
            // The 44-pixel height leaves room for the 30-pixel buttons, which the Resize handler
            // places at y = 7.
            PanelControl panelTop = new PanelControl
            {
                Dock = DockStyle.Top,
                Height = 44,
                BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder
            };

            DevExpress.XtraEditors.LabelControl lblSearch = new DevExpress.XtraEditors.LabelControl()
            {
                Text = Localization.LanguageManager.T("Common.Search") + ":",
                Location = new Point(8, 12)
            };

            _txtSearch = new DevExpress.XtraEditors.TextEdit
            {
                Location = new Point(60, 8),
                Width = 350,
                Height = 28
            };
            _txtSearch.Properties.NullValuePrompt = Localization.LanguageManager.T("Form.Invoice.SearchPrompt");
            _txtSearch.Properties.NullValuePromptShowForEmptyValue = true;
            // Each edit trims the text and pushes it into the grid's find filter. Emptying the box
            // also clears ActiveFilterString, which removes any conditions typed into the auto
            // filter row.
            _txtSearch.EditValueChanged += (s, e) =>
            {
                string searchText = _txtSearch.Text?.Trim();
                if (string.IsNullOrEmpty(searchText))
                {
                    gridView1.ActiveFilterString = "";
                    gridView1.ApplyFindFilter(string.Empty);
                    return;
                }
                gridView1.ApplyFindFilter(searchText);
            };
            // Down moves focus into the grid's first row. Enter picks row 0 at once, which is the
            // first row left after the find filter, so typing and pressing Enter selects the top
            // match.
            _txtSearch.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Down)
                {
                    gridView1.Focus();
                    if (gridView1.DataRowCount > 0)
                        gridView1.FocusedRowHandle = 0;
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.Enter && gridView1.DataRowCount > 0)
                {
                    gridView1.FocusedRowHandle = 0;
                    SelectProduct();
                    e.Handled = true;
                }
            };

            _btnNewService = new SimpleButton
            {
                Text = Localization.LanguageManager.T("Form.Service.NewServiceCard"),
                Width = 120,
                Height = 30,
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            _btnNewService.Click += BtnNewService_Click;

            _btnNewProduct = new SimpleButton
            {
                Text = Localization.LanguageManager.T("Form.Product.NewProductCard"),
                Width = 120,
                Height = 30,
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            // A new product card opens with empty text, while the service button passes the
            // opening SearchText.
            _btnNewProduct.Click += (s, e) => CreateProductCard(string.Empty);

            _btnEdit = new DevExpress.XtraEditors.SimpleButton
            {
                Text = Localization.LanguageManager.T("Form.Lookup.Edit"),
                Width = 80,
                Height = 30,
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            _btnEdit.Click += BtnEdit_Click;

            panelTop.Controls.Add(lblSearch);
            panelTop.Controls.Add(_txtSearch);
            panelTop.Controls.Add(_btnNewService);
            panelTop.Controls.Add(_btnNewProduct);
            panelTop.Controls.Add(_btnEdit);

            Controls.Add(panelTop);
            panelTop.BringToFront();

            // Buttons are laid out right to left with an 8-pixel margin and 4-pixel gaps. With a
            // panel 989 wide, rightEdge starts at 981: the service button goes to x 861, rightEdge
            // becomes 857, the product button to 737, then rightEdge 733 and the edit button to
            // 653. Hidden buttons still reserve their slot.
            Resize += (s, e) =>
            {
                int rightEdge = panelTop.Width - 8;
                _btnNewService.Location = new Point(rightEdge - _btnNewService.Width, 7);
                rightEdge -= _btnNewService.Width + 4;
                _btnNewProduct.Location = new Point(rightEdge - _btnNewProduct.Width, 7);
                rightEdge -= _btnNewProduct.Width + 4;
                _btnEdit.Location = new Point(rightEdge - _btnEdit.Width, 7);
            };
        }

        private void ProductListForSelect_Load(object sender, EventArgs e)
        {
            // A button is shown when no type is forced or the forced type matches its kind.
            _btnNewService.Visible = !ForcedItemType.HasValue || ForcedItemType.Value == 2;
            _btnNewProduct.Visible = !ForcedItemType.HasValue || ForcedItemType.Value == 1;
            OnResize(EventArgs.Empty); // buton konumlarını hemen düzenle
            // LoadItems must run before the search text is set, because setting _txtSearch.Text
            // fires EditValueChanged, which filters the freshly bound rows. hasMatch is read after
            // that filter.
            LoadItems();
            if (!string.IsNullOrEmpty(SearchText))
            {
                _txtSearch.Text = SearchText;
                bool hasMatch = gridView1.DataRowCount > 0;
                if (hasMatch)
                    gridView1.FocusedRowHandle = 0;
                if (!hasMatch)
                {
                    // Forced type 1 offers a product card for the missing text; no forced type or
                    // type 2 offers a service card.
                    if (ForcedItemType.HasValue && ForcedItemType.Value == 1)
                    {
                        if (Helpers.BravatixMessageBox.AskQuestion(string.Format(Localization.LanguageManager.T("Validation.ItemNotFoundCreateProduct"), SearchText), Localization.LanguageManager.T("MsgTitle.ItemNotFound")))
                            CreateProductCard(SearchText);
                    }
                    else
                    {
                        if (Helpers.BravatixMessageBox.AskQuestion(string.Format(Localization.LanguageManager.T("Validation.ItemNotFoundCreateService"), SearchText), Localization.LanguageManager.T("MsgTitle.ItemNotFound")))
                            CreateServiceCard(SearchText);
                    }
                }
            }
            // Focus ends in the search box whether or not a creation dialog was shown.
            _txtSearch.Focus();
        }

        private void LoadItems()
        {
            try
            {
                // Both queries are materialized with ToList, so the bound rows do not depend on
                // the context after it is disposed.
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var products = ctx.products
                        .Where(p => p.CompanyId == MainForm.ActiveCompanyId && p.Status == true)
                        .OrderByDescending(p => p.ID)
                        .Select(p => new { p.ID, p.Code, p.Name, p.Unit, p.Price })
                        .ToList();

                    var services = ctx.services
                        .Where(s => s.Status && s.CompanyId == MainForm.ActiveCompanyId)
                        .OrderByDescending(s => s.ID)
                        .Select(s => new { s.ID, s.Code, s.Name, s.UnitId, s.Price })
                        .ToList();

                    // Loads every unit without a company filter so that service UnitIds can be
                    // turned into names in memory; product rows already carry their Unit value.
                    var unitsMap = ctx.units.ToDictionary(u => u.ID, u => u.Name);

                    // Both projections must produce the same anonymous type, with the same
                    // property names, order and types, for Concat below to compile. A change to
                    // one shape needs the same change in the other.
                    var productRows = products.Select(p => new
                    {
                        p.ID, ItemType = 1, ItemTypeText = Localization.LanguageManager.T("Enum.ItemType.Product"),
                        p.Code, p.Name, Unit = p.Unit ?? null, p.Price
                    }).ToList();

                    var serviceRows = services.Select(s => new
                    {
                        s.ID, ItemType = 2, ItemTypeText = Localization.LanguageManager.T("Enum.ItemType.Service"),
                        s.Code, s.Name,
                        Unit = s.UnitId.HasValue && unitsMap.ContainsKey(s.UnitId.Value) ? unitsMap[s.UnitId.Value] : null,
                        s.Price
                    }).ToList();

                    // Applies the ForcedItemType filter, then sorts products before services and
                    // newest ID first within each. For example, products 5 and 9 and services 3
                    // and 7 end up as P9, P5, S7, S3.
                    var combined = productRows.Concat(serviceRows)
                        .Where(x => !ForcedItemType.HasValue || x.ItemType == ForcedItemType.Value)
                        .OrderBy(x => x.ItemType).ThenByDescending(x => x.ID).ToList();

                    gridControlList.DataSource = combined;
                }
                // Columns are generated from the bound row properties, so configuration must
                // follow binding; each null check skips a column that was not created.
                ConfigureGrid();
            }
            catch (Exception ex)
            {
                // On failure only a message is shown, and the grid keeps whatever data source it
                // had before.
                Helpers.BravatixMessageBox.Show(
                    string.Format(Localization.LanguageManager.T("Validation.LoadItemsError"), ex.Message),
                    Localization.LanguageManager.T("MsgTitle.Error"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }

        private void ConfigureGrid()
        {
            gridView1.OptionsBehavior.Editable = false;
            gridView1.OptionsView.ShowGroupPanel = false;
            // The auto filter row's conditions live in ActiveFilterString, which the search box
            // clears when emptied.
            gridView1.OptionsView.ShowAutoFilterRow = true;
            gridView1.OptionsView.ColumnAutoWidth = false;
            // ID and ItemType are hidden but remain readable through GetRowCellValue, which
            // selection, edit and refocus depend on.
            if (gridView1.Columns["ID"] != null) gridView1.Columns["ID"].Visible = false;
            if (gridView1.Columns["Code"] != null)
            {
                gridView1.Columns["Code"].Caption = Localization.LanguageManager.T("Entity.Product.Code");
                gridView1.Columns["Code"].Width = 120;
                gridView1.Columns["Code"].VisibleIndex = 0;
            }
            if (gridView1.Columns["ItemTypeText"] != null)
            {
                gridView1.Columns["ItemTypeText"].Caption = Localization.LanguageManager.T("Common.Type");
                gridView1.Columns["ItemTypeText"].Width = 80;
                gridView1.Columns["ItemTypeText"].VisibleIndex = 1;
            }
            if (gridView1.Columns["Name"] != null)
            {
                gridView1.Columns["Name"].Caption = Localization.LanguageManager.T("Common.ItemName");
                gridView1.Columns["Name"].Width = 300;
                gridView1.Columns["Name"].VisibleIndex = 2;
            }
            if (gridView1.Columns["Unit"] != null)
            {
                gridView1.Columns["Unit"].Caption = Localization.LanguageManager.T("Entity.Product.Unit");
                gridView1.Columns["Unit"].Width = 80;
                gridView1.Columns["Unit"].VisibleIndex = 3;
            }
            if (gridView1.Columns["Price"] != null)
            {
                gridView1.Columns["Price"].Caption = Localization.LanguageManager.T("Common.UnitPrice");
                gridView1.Columns["Price"].Width = 100;
                gridView1.Columns["Price"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                // "n2" shows prices with group separators and two decimals, for example 1234.5 as
                // 1,234.50 in an en-US culture.
                gridView1.Columns["Price"].DisplayFormat.FormatString = "n2";
                gridView1.Columns["Price"].VisibleIndex = 4;
            }
            if (gridView1.Columns["ItemType"] != null) gridView1.Columns["ItemType"].Visible = false;
        }

        /// <summary>
        /// Focuses and scrolls to the first row whose code equals the text or whose name contains
        /// it, ignoring case, and returns whether one was found. An empty text matches the first
        /// row, because IndexOf of an empty string returns 0.
        /// </summary>
        private bool FocusItem(string searchText)
        {
            for (int i = 0; i < gridView1.DataRowCount; i++)
            {
                string code = gridView1.GetRowCellValue(i, "Code")?.ToString() ?? "";
                string name = gridView1.GetRowCellValue(i, "Name")?.ToString() ?? "";
                
                if (code.Equals(searchText, StringComparison.OrdinalIgnoreCase) ||
                    name.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    gridView1.FocusedRowHandle = i;
                    gridView1.MakeRowVisible(i);
                    return true;
                }
            }
            return false;
        }

        private void GridView1_DoubleClick(object sender, EventArgs e)
        {
            SelectProduct();
        }

        private void GridView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                SelectProduct();
                e.Handled = true;
            }
        }

        /// <summary>
        /// A negative FocusedRowHandle means no data row is focused, for example in an empty grid,
        /// so a warning is shown instead of closing.
        /// </summary>
        private void SelectProduct()
        {
            if (gridView1.FocusedRowHandle >= 0)
            {
                // ID ve ItemType kolonundan seçili değerleri al
                int? selectedId = (int?)gridView1.GetFocusedRowCellValue("ID");
                object itemTypeVal = gridView1.GetFocusedRowCellValue("ItemType");
                int itemType = 1;
                // If parsing fails, TryParse leaves itemType at 0, which the next line treats as a
                // product.
                if (itemTypeVal != null) int.TryParse(itemTypeVal.ToString(), out itemType);

                SelectedItemType = itemType == 2 ? 2 : 1;
                if (SelectedItemType == 2)
                {
                    SelectedServiceId = selectedId;
                    SelectedProductId = null;
                }
                else
                {
                    SelectedProductId = selectedId;
                    SelectedServiceId = null;
                }

                // Setting DialogResult on a modal form already ends the dialog; Close is called
                // after it as well.
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                Helpers.BravatixMessageBox.Show(Localization.LanguageManager.T("Validation.SelectItem"), Localization.LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        // Düzenle — satır tipine göre ilgili form açılır
        private void BtnEdit_Click(object sender, EventArgs e)
        {
            // The method returns quietly when no row is focused or the ID cell is empty, with no
            // warning as in SelectProduct.
            if (gridView1.FocusedRowHandle < 0) return;

            object idVal = gridView1.GetFocusedRowCellValue("ID");
            object ivVal = gridView1.GetFocusedRowCellValue("ItemType");
            if (idVal == null) return;

            int id = Convert.ToInt32(idVal);
            int itemType = ivVal != null ? Convert.ToInt32(ivVal) : 1;

            if (itemType == 2)
            {
                // Opens the existing service. If the form reports no SavedServiceId, the original
                // id is used to refocus.
                using (var frm = new ServiceProcessForm(id))
                {
                    if (frm.ShowDialog(this) == DialogResult.OK)
                    {
                        int newId = frm.SavedServiceId ?? id;
                        // LoadItems replaces the data source and loses the focused row, so
                        // FocusById restores it afterwards.
                        LoadItems();
                        FocusById(newId, 2);
                    }
                }
            }
            else
            {
                using (var frm = new ProductProcessForm(id))
                {
                    // A product edit counts only when the form returns OK and a positive ID.
                    if (frm.ShowDialog(this) == DialogResult.OK && frm.ID > 0)
                    {
                        LoadItems();
                        FocusById(frm.ID, 1);
                    }
                }
            }
        }

        /// <summary>Grid içinde belirli ID ve tipe göre satır bulup odakla</summary>
        private void FocusById(int id, int itemType)
        {
            // Matches on both type and ID because products and services come from separate tables
            // with overlapping IDs. If nothing matches, focus stays where LoadItems left it.
            for (int i = 0; i < gridView1.DataRowCount; i++)
            {
                int rowType = Convert.ToInt32(gridView1.GetRowCellValue(i, "ItemType"));
                int rowId   = Convert.ToInt32(gridView1.GetRowCellValue(i, "ID"));
                if (rowType == itemType && rowId == id)
                {
                    gridView1.FocusedRowHandle = i;
                    gridView1.MakeRowVisible(i);
                    return;
                }
            }
        }

        private void BtnNewService_Click(object sender, EventArgs e)
        {
            // Ignores clicks when a product-only type is forced, in addition to the button being
            // hidden in that case.
            if (ForcedItemType.HasValue && ForcedItemType.Value != 2) return;
            // Passes the opening SearchText, not the current contents of the search box.
            CreateServiceCard(SearchText);
        }

        private void CreateServiceCard(string initialText)
        {
            using (var frm = new ServiceProcessForm(initialText))
            {
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    if (frm.SavedServiceId.HasValue)
                    {
                        LoadItems();
                        // The text match focuses a row first; the loop below then moves focus to
                        // the exact saved service when it is found, otherwise the text match
                        // remains.
                        FocusItem(initialText ?? string.Empty);
                        
                        for (int i = 0; i < gridView1.DataRowCount; i++)
                        {
                            var iv = gridView1.GetRowCellValue(i, "ItemType");
                            var idVal = gridView1.GetRowCellValue(i, "ID");
                            int type = 0, id = 0;
                            // A failed parse leaves 0, which never equals type 2, so such rows are
                            // skipped.
                            int.TryParse(iv?.ToString(), out type);
                            int.TryParse(idVal?.ToString(), out id);

                            if (type == 2 && id == frm.SavedServiceId.Value)
                            {
                                gridView1.FocusedRowHandle = i;
                                gridView1.MakeRowVisible(i);
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void CreateProductCard(string initialText)
        {
            using (var frm = new ProductProcessForm(initialText))
            {
                // The grid is reloaded only when the dialog returns OK and reports a positive
                // product ID.
                if (frm.ShowDialog(this) == DialogResult.OK && frm.ID > 0)
                {
                    LoadItems();
                    FocusItem(initialText ?? string.Empty);
                    
                    for (int i = 0; i < gridView1.DataRowCount; i++)
                    {
                        var iv = gridView1.GetRowCellValue(i, "ItemType");
                        var idVal = gridView1.GetRowCellValue(i, "ID");
                        int type = 0, id = 0;
                        int.TryParse(iv?.ToString(), out type);
                        int.TryParse(idVal?.ToString(), out id);
                        
                        // Type 1 plus the saved ID picks the new product even when a service has
                        // the same ID.
                        if (type == 1 && id == frm.ID)
                        {
                            gridView1.FocusedRowHandle = i;
                            gridView1.MakeRowVisible(i);
                            break;
                        }
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components stays null in this form, so the null check keeps Dispose from failing.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid fills the form and shows its built-in find panel at all times; ApplyFindFilter
        /// from the top search box drives the same find filter.
        /// </summary>
        private void InitializeComponent()
        {
            gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            gridControlList = new DevExpress.XtraGrid.GridControl();
            ((ISupportInitialize)gridView1).BeginInit();
            ((ISupportInitialize)gridControlList).BeginInit();
            SuspendLayout();
            // 
            // gridView1
            // 
            gridView1.GridControl = gridControlList;
            gridView1.Name = "gridView1";
            gridView1.OptionsBehavior.Editable = false;
            gridView1.OptionsBehavior.ReadOnly = true;
            gridView1.OptionsFind.AlwaysVisible = true;
            gridView1.OptionsView.ShowGroupPanel = false;
            // 
            // gridControlList
            // 
            gridControlList.Dock = DockStyle.Fill;
            gridControlList.Location = new Point(0, 0);
            gridControlList.MainView = gridView1;
            gridControlList.Name = "gridControlList";
            gridControlList.Size = new Size(989, 578);
            gridControlList.TabIndex = 2;
            gridControlList.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridView1 });
            // 
            // ProductListForSelect
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(989, 578);
            Controls.Add(gridControlList);
            Icon = Properties.Resources.AppIcon;
            Name = "ProductListForSelect";
            Text = "ProductListForSelect";
            ((ISupportInitialize)gridView1).EndInit();
            ((ISupportInitialize)gridControlList).EndInit();
            ResumeLayout(false);
        }
    }
}
