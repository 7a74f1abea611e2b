/*
 * Shows the active company's categories as a tree instead of the designer's grid, and wires
 * toolbar buttons, double-click and keys to dialogs for creating, editing and deleting categories.
 * LoadData fetches the categories and binds them to the tree by ID and ParentId. After any dialog
 * returns OK, or after a delete, RefreshData is called to show the change. Before deleting, the
 * form checks that the category has no children and no linked products. Each lookup and each
 * delete opens its own short-lived SuiteDbContext.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Helpers;
using WelroRex.Security;

namespace WelroRex
{
    /// <summary>
    /// Kategori Liste Formu - TreeList ile hiyerarşik yapı
    /// </summary>
    public partial class CategoryListForm : BaseListForm
    {
        /// <summary>
        /// The tree is created in code and replaces the grid as the list the user works with; each
        /// of its nodes carries the ID, ParentId, Name, ColumnNumber and StatusText values built in
        /// LoadData.
        /// </summary>
        TreeList treeList;
        SimpleButton btnNewChild, btnExpandAll, btnCollapseAll;

        protected override AppPermission? FormModule => AppPermission.Categories;

        /// <summary>
        /// InitializeComponent has to run first because it creates gridControl1, which
        /// InitializeTreeList then hides.
        /// </summary>
        public CategoryListForm()
        {
            InitializeComponent();
            
            // Form başlığını çevir
            FormTitle = LanguageManager.T("Form.Category.ListTitle");
            
            // Grid ayarları
            ShowAutoFilterRow = false; // TreeList'te filter row yok
            MultiSelect = false; // TreeList'te çoklu seçim desteklenmiyor
            
            // Toolbar ayarları - standart butonlar görünsün
            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;
            
            InitializeTreeList();
            InitializeExtraButtons();
        }

        /// <summary>
        /// Builds the tree, hooks its mouse and keyboard events, defines its three columns and
        /// places it on the form above the hidden grid.
        /// </summary>
        void InitializeTreeList()
        {
            // Grid'i gizle ama silme
            if (gridControl1 != null)
            {
                gridControl1.Visible = false;
            }

            // TreeList oluştur
            treeList = new TreeList
            {
                Dock = DockStyle.Fill,
                Name = "treeListCategories"
            };

            // TreeList ayarları
            treeList.OptionsView.ShowIndicator = false;
            treeList.OptionsView.AutoWidth = true;
            // Read-only cells mean double-click and Enter open the edit dialog instead of editing
            // a cell in place.
            treeList.OptionsBehavior.Editable = false;
            
            // Çift tıklama
            treeList.DoubleClick += (s, e) => OnEditRecord();
            
            // Klavye
            treeList.KeyDown += TreeList_KeyDown;

            // Kolonlar
            treeList.Columns.Add(new TreeListColumn
            {
                FieldName = "Name",
                Caption = LanguageManager.T("Form.Category.CategoryName"),
                Width = 300,
                VisibleIndex = 0
            });
            
            treeList.Columns.Add(new TreeListColumn
            {
                FieldName = "ColumnNumber",
                Caption = LanguageManager.T("Form.Category.ColumnNumber"),
                Width = 80,
                VisibleIndex = 1
            });
            
            treeList.Columns.Add(new TreeListColumn
            {
                FieldName = "StatusText",
                Caption = LanguageManager.T("Common.Status"),
                Width = 80,
                VisibleIndex = 2
            });

            // Forma doğrudan ekle
            Controls.Add(treeList);
            // Moving the tree to the front of the z-order means it is drawn over the hidden grid,
            // and as a Fill-docked control it takes the space the toolbar leaves.
            treeList.BringToFront();
        }

        void InitializeExtraButtons()
        {
            // Yeni Alt Kategori butonu
            btnNewChild = new SimpleButton
            {
                Text = LanguageManager.T("Form.Category.NewChild"),
                Width = 130,
                Height = 36
            };
            btnNewChild.Appearance.Font = new Font("Tahoma", 9F);
            btnNewChild.Appearance.Options.UseFont = true;
            // The child button works on whichever node has focus when it is clicked, so the user
            // picks the parent first.
            btnNewChild.Click += (s, e) => OnNewChildCategory();
            
            // Tamamını Aç butonu
            btnExpandAll = new SimpleButton
            {
                Text = LanguageManager.T("Form.Category.ExpandAll"),
                Width = 100,
                Height = 36
            };
            btnExpandAll.Appearance.Font = new Font("Tahoma", 9F);
            btnExpandAll.Appearance.Options.UseFont = true;
            // Expand and collapse act on the whole tree, not only the focused branch.
            btnExpandAll.Click += (s, e) => treeList.ExpandAll();
            
            // Tamamını Kapat butonu
            btnCollapseAll = new SimpleButton
            {
                Text = LanguageManager.T("Form.Category.CollapseAll"),
                Width = 100,
                Height = 36
            };
            btnCollapseAll.Appearance.Font = new Font("Tahoma", 9F);
            btnCollapseAll.Appearance.Options.UseFont = true;
            btnCollapseAll.Click += (s, e) => treeList.CollapseAll();
            
            // Priority list'e ekle - her zaman görünsün
            PriorityToolbarControls.Add(btnNewChild);
            PriorityToolbarControls.Add(btnExpandAll);
            PriorityToolbarControls.Add(btnCollapseAll);
        }

        protected override void ApplyLocalization()
        {
            base.ApplyLocalization(); // Temel elementleri çevir
            // The window text uses the same key as FormTitle, so the title follows a language
            // change.
            this.Text = LanguageManager.T("Form.Category.ListTitle");
        }

        protected override void LoadData()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // The first ToList runs the query, so the Select that calls LanguageManager.T for
                // the status text runs in memory on rows already loaded. Sorting by ColumnNumber
                // and then Name sets the order of sibling nodes.
                var categories = db.categories
                    .Where(c => c.CompanyId == MainForm.ActiveCompanyId)
                    .OrderBy(c => c.ColumnNumber)
                    .ThenBy(c => c.Name)
                    .ToList()
                    .Select(c => new
                    {
                        c.ID,
                        c.ParentId,
                        c.Name,
                        c.ColumnNumber,
                        StatusText = c.Status ? LanguageManager.T("Common.Active") : LanguageManager.T("Common.Passive")
                    })
                    .ToList();

                // The tree nests rows by matching each ParentId to another row's ID. For example,
                // a row with ParentId 4 appears under the row whose ID is 4.
                treeList.DataSource = categories;
                treeList.KeyFieldName = "ID";
                treeList.ParentFieldName = "ParentId";
                treeList.RefreshDataSource();
                // The tree is expanded after every load, so a refresh reopens any branches the
                // user had collapsed.
                treeList.ExpandAll();
            }
        }

        protected override void OnNewRecord()
        {
            using (var form = new CategoryProcessForm())
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    // The list is reloaded only when the dialog returns OK; a cancelled dialog
                    // leaves the tree as it was.
                    RefreshData();
                }
            }
        }

        void OnNewChildCategory()
        {
            var node = treeList.FocusedNode;
            // With no focused node there is no parent to use, so the request falls back to an
            // ordinary new category.
            if (node == null)
            {
                OnNewRecord();
                return;
            }

            int parentId = (int)node.GetValue("ID");
            // Passes 0 in the place where OnEditRecord passes the record ID, together with the
            // focused node's ID as the parent.
            using (var form = new CategoryProcessForm(0, parentId))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        protected override void OnEditRecord()
        {
            var node = treeList.FocusedNode;
            if (node == null) return;

            // Reads the key from the focused node's ID cell, which LoadData fills as an int.
            int id = (int)node.GetValue("ID");
            using (var form = new CategoryProcessForm(id))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        protected override void OnDeleteRecord()
        {
            var node = treeList.FocusedNode;
            if (node == null) return;

            int id = (int)node.GetValue("ID");
            string name = node.GetValue("Name")?.ToString();

            // Both checks run before the user is asked to confirm, so a delete that is not allowed
            // stops with a warning and no confirmation prompt.
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Alt kategorisi varsa silinmesin
                bool hasChildren = db.categories.Any(c => c.ParentId == id && c.CompanyId == MainForm.ActiveCompanyId);
                // Only children in the active company count, matching the filter that LoadData
                // uses.
                if (hasChildren)
                {
                    ShowWarning(LanguageManager.T("Form.Category.HasChildren"));
                    return;
                }
                
                // Ürün atanmışsa silinmesin
                int productCount = db.productCategories.Count(pc => pc.CategoryId == id);
                // Counts every productCategories row that links this category ID; the category
                // name and that count go into the warning text.
                if (productCount > 0)
                {
                    ShowWarning(string.Format(LanguageManager.T("Form.Category.HasProducts"), name, productCount));
                    return;
                }
            }

            if (BravatixMessageBox.AskDelete(string.Format(LanguageManager.T("Form.Category.DeleteConfirm"), name)))
            {
                TryExecute(() =>
                {
                    using (var db = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        // The category is looked up again with the company filter. If it no longer
                        // exists, nothing is removed and no message is shown.
                        var entity = db.categories.FirstOrDefault(c => c.ID == id && c.CompanyId == MainForm.ActiveCompanyId);
                        if (entity != null)
                        {
                            db.categories.Remove(entity);
                            db.SaveChanges();
                            // The success message appears before the reload.
                            ShowInfo(LanguageManager.T("Form.Category.DeleteSuccess"));
                            RefreshData();
                        }
                    }
                }, LanguageManager.T("Form.Category.DeleteError"));
            }
        }

        /// <summary>
        /// Maps F5 to reload, Insert to a new child under the focused node, Enter or F2 to edit,
        /// and Delete to delete. Setting Handled on each mapped key stops the tree from handling
        /// that key itself.
        /// </summary>
        void TreeList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
            {
                RefreshData();
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Insert)
            {
                OnNewChildCategory();
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Return || e.KeyCode == Keys.F2)
            {
                OnEditRecord();
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Delete)
            {
                OnDeleteRecord();
                e.Handled = true;
            }
        }
    }
}
