/*
 * A modal picker lists products in a read-only grid and narrows them by code or name as the user
 * types. The constructor builds the search box, grid and button panel, binds the full list, then
 * captions, sizes or hides the columns found by field name. Each text change filters the original
 * list and rebinds the grid. The choice is read from the focused row, either on double-click or on
 * the Select button, and callers read it from SelectedProduct.
 */
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex
{
    /// <summary>
    /// Urun secim dialogu - Grid tabanli
    /// Arama + Enter ile secim, cok kolonlu tablo gosterimi
    /// </summary>
    internal class ProductSearchDialog : DevExpress.XtraEditors.XtraForm
    {

        #region Fields

        private readonly GridControl _grid;
        private readonly GridView _view;
        /// <summary>
        /// Every search filters this unfiltered list, not the rows currently shown, so clearing the
        /// box brings back all products.
        /// </summary>
        private readonly List<Product> _allProducts;

        #endregion

        #region Properties

        /// <summary>
        /// Kullanıcının dialog üzerinden seçtiği ürün
        /// </summary>
        public Product SelectedProduct { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Urun arama dialogu olusturur
        /// </summary>
        /// <param name="products">Arama yapilacak urun listesi</param>
        /// <param name="initialSearch">Baslangic arama degeri (opsiyonel)</param>
        public ProductSearchDialog(List<Product> products, string initialSearch)
        {

            _allProducts = products;
            Text = LanguageManager.T("Form.Product.SelectProduct");
            Size = new Size(650, 480);
            StartPosition = FormStartPosition.CenterParent;

            // Arama kutusu
            var searchBox = new DevExpress.XtraEditors.TextEdit
            {
                Dock = DockStyle.Top,
                Height = 28
            };
            searchBox.Properties.NullText = LanguageManager.T("Common.SearchCodeOrName");

            // Grid
            _grid = new GridControl { Dock = DockStyle.Fill };
            _view = new GridView(_grid) { Name = "gv" };
            _grid.MainView = _view;
            _grid.ViewCollection.Add(_view);

            // Alt panel
            var bottomPanel = new Panel { Dock = DockStyle.Bottom, Height = 38 };

            var btnSelect = new DevExpress.XtraEditors.SimpleButton
            {
                Text = LanguageManager.T("Common.Select"),
                Width = 90,
                Height = 28,
                Dock = DockStyle.Right
            };
            // The Click handler below stores the focused product, and this result closes the form
            // with OK even when no row is focused, so callers can get OK with a null
            // SelectedProduct.
            btnSelect.DialogResult = DialogResult.OK;

            var btnCancel = new DevExpress.XtraEditors.SimpleButton
            {
                Text = LanguageManager.T("Common.Cancel"),
                Width = 80,
                Height = 28,
                Dock = DockStyle.Right
            };
            btnCancel.DialogResult = DialogResult.Cancel;

            bottomPanel.Controls.Add(btnSelect);
            bottomPanel.Controls.Add(btnCancel);

            // Kontroller
            Controls.Add(_grid);
            // The grid is added before the top and bottom controls so that, under WinForms
            // docking, it fills only the space they leave.
            Controls.Add(searchBox);
            Controls.Add(bottomPanel);
            AcceptButton = btnSelect;
            CancelButton = btnCancel;

            // Grid konfigurasyonu
            _view.OptionsBehavior.Editable = false;
            _view.OptionsView.ShowGroupPanel = false;
            // Auto width is off so the fixed widths set in ConfigCol are kept.
            _view.OptionsView.ColumnAutoWidth = false;

            _view.DoubleClick += (s, e) =>
            {
                SelectedProduct = GetFocusedProduct();
                // A double-click that hits no data row yields null, and the dialog stays open.
                if (SelectedProduct != null)
                    DialogResult = DialogResult.OK;
            };

            // Sec butonu tiklandiginda SelectedProduct ata + AcceptButton zaten DialogResult=OK
            btnSelect.Click += (s, e) =>
            {
                SelectedProduct = GetFocusedProduct();
            };

            // Grid'i doldur
            LoadGrid(_allProducts);
            // Runs after LoadGrid because it looks columns up by field name, and ConfigCol skips
            // any column it cannot find.
            ConfigureColumns();

            // Canli arama
            searchBox.EditValueChanged += (s, e) =>
            {
                // Matching is a case-insensitive substring test on Code or Name, with null fields
                // skipped; for example, " AB1 " becomes "ab1" and matches code "XAB12". Setting
                // the initial search text below fires this same handler.
                string q = (searchBox.Text ?? string.Empty).Trim().ToLower();
                var filtered = string.IsNullOrEmpty(q)
                    ? _allProducts
                    : _allProducts.Where(p =>
                        (p.Code != null && p.Code.ToLower().Contains(q)) ||
                        (p.Name != null && p.Name.ToLower().Contains(q))).ToList();
                // With an empty query, the original list itself is bound again.
                LoadGrid(filtered);
            };

            // Baslangic arama degeri verildiyse uygula
            if (!string.IsNullOrEmpty(initialSearch))
                searchBox.Text = initialSearch;
        }

        private void LoadGrid(List<Product> items)
        {
            _grid.DataSource = new BindingList<Product>(items);
        }

        private void ConfigureColumns()
        {
            // The ID column, when present, stays bound but hidden.
            var colId = _view.Columns["ID"];
            if (colId != null)
            {
                colId.Visible = false;
            }

            ConfigCol("Code", LanguageManager.T("Entity.Product.Code"), 120, true);
            ConfigCol("Name", LanguageManager.T("Entity.Product.Name"), 320, true);
            // Status is given a caption and width but is hidden.
            ConfigCol("Status", LanguageManager.T("Common.Status"), 60, false);
        }

        private void ConfigCol(string field, string caption, int width, bool visible = true)
        {
            var col = _view.Columns[field];
            if (col == null) return;
            col.Caption = caption;
            col.Width = width;
            col.Visible = visible;
        }

        private Product GetFocusedProduct()
        {
            // With an empty grid the focused handle points at no row, GetRow gives null, and the
            // cast returns null.
            var row = _view.GetRow(_view.FocusedRowHandle);
            return row as Product;
        }

        #endregion
    }
}
