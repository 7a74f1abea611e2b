/*
 * Handles how items get into the cashier's cart and how they change once there. A scanned code is
 * looked up in the in-memory barcode cache. Manual search loads active products into a filterable
 * pop-up grid and then reads the chosen product's base unit from the database. Both paths either
 * raise the quantity of a matching line or append a new one. Every change to _cartItems is
 * followed by RecalculateTotals, and additions also refresh the per-warehouse stock grid for that
 * product. In-cell editing of quantity and price is blocked; clicking those cells opens a touch
 * keypad dialog instead, and a zero quantity there offers to remove the line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Core.Models;
using WelroRex.Data;
using WelroRex.Helpers;

namespace WelroRex.Forms
{
    public partial class POSCashierForm : XtraForm
    {
        #region Product Search

        /// <summary>
        /// Adds one unit of the product and variant behind a scanned code. A line matches only when
        /// both ProductId and VariantId are equal, so scanning the same variant twice gives one
        /// line with quantity 2. A different variant of the same product gets its own line.
        /// </summary>
        private void ProcessBarcode(string barcode)
        {
            var result = BarcodeHelper.FindFromCache(_barcodeCache, barcode);
            if (result == null)
            {
                // An unknown code shows a warning with the code inserted into the localized text,
                // and leaves the cart, totals and stock grid untouched.
                BravatixMessageBox.ShowWarning(string.Format(Localization.LanguageManager.T("Form.POS.BarcodeNotFound"), barcode));
                return;
            }

            var existing = _cartItems.FirstOrDefault(x => x.ProductId == result.ProductId && x.VariantId == result.VariantId);
            if (existing != null)
            {
                // The existing object is changed in place rather than added, so the grid must be
                // told to re-read its rows to show the new quantity.
                existing.Quantity += 1;
                gridViewCart.RefreshData();
            }
            else
            {
                // The cart name gets the variant code in brackets when there is one, e.g. "Shirt"
                // with variant "XL" becomes "Shirt (XL)", while VariantDisplay keeps the bare
                // code.
                string variantDisplay = result.ProductName ?? "";
                if (!string.IsNullOrEmpty(result.VariantCode))
                    variantDisplay += " (" + result.VariantCode + ")";

                // LineNr is the count before the add plus one, so the first line gets 1. A missing
                // price becomes 0, and the VAT rate comes from the default parameter rather than
                // from the product.
                var item = new POSCartItem
                {
                    LineNr = _cartItems.Count + 1,
                    ProductId = result.ProductId,
                    ProductCode = result.ProductCode ?? "",
                    ProductName = variantDisplay,
                    Quantity = 1,
                    UnitId = result.UnitId,
                    UnitName = result.UnitName ?? "",
                    UnitPrice = result.ProductPrice ?? 0,
                    VatRate = ParameterHelper.GetDefaultVatRate(),
                    VariantId = result.VariantId,
                    VariantDisplay = result.VariantCode
                };
                _cartItems.Add(item);
            }

            RecalculateTotals();
            RefreshStockDisplay(result.ProductId);

            // Focus always moves to the last row, even when the scan raised the quantity of an
            // earlier line.
            if (_cartItems.Count > 0)
                gridViewCart.FocusedRowHandle = _cartItems.Count - 1;
        }

        #endregion

        #region Manual Product Search

        private void BtnManualSearch_Click(object sender, EventArgs e)
        {
            OpenManualProductSearch();
        }

        /// <summary>
        /// Shows a modal picker of active products and adds the chosen one through
        /// AddProductToCart. The DbContext stays open for the whole dialog because AddProductToCart
        /// reads the product and its unit through that same context.
        /// </summary>
        private void OpenManualProductSearch()
        {
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // All active products are loaded once, sorted by name and reduced to ID, code,
                    // name and price. Typing in the search box only filters this in-memory list
                    // inside the grid and runs no further queries.
                    var products = context.products
                        .Where(p => p.Status)
                        .OrderBy(p => p.Name)
                        .Select(p => new
                        {
                            p.ID,
                            p.Code,
                            p.Name,
                            p.Price
                        })
                        .ToList();

                    using (XtraForm form = new XtraForm())
                    {
                        form.Text = Localization.LanguageManager.T("Form.POS.SearchProductTitle");
                        form.Size = new Size(700, 500);
                        form.StartPosition = FormStartPosition.CenterParent;
                        // KeyPreview lets the form's KeyDown handler see Escape and Return even
                        // while the search box or the grid has focus.
                        form.KeyPreview = true;

                        var txtSearch = new DevExpress.XtraEditors.TextEdit();
                        txtSearch.Dock = DockStyle.Top;
                        txtSearch.Properties.NullValuePrompt = Localization.LanguageManager.T("Form.POS.SearchProductHint");
                        txtSearch.Properties.Appearance.Font = new Font("Tahoma", 14F);
                        txtSearch.Properties.Appearance.Options.UseFont = true;

                        var gridProducts = new DevExpress.XtraGrid.GridControl();
                        var viewProducts = new DevExpress.XtraGrid.Views.Grid.GridView();
                        gridProducts.MainView = viewProducts;
                        gridProducts.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { viewProducts });
                        gridProducts.Dock = DockStyle.Fill;

                        viewProducts.OptionsBehavior.Editable = false;
                        viewProducts.OptionsBehavior.ReadOnly = true;
                        viewProducts.OptionsView.ShowGroupPanel = false;
                        viewProducts.OptionsView.ShowIndicator = false;
                        viewProducts.OptionsView.ColumnAutoWidth = true;
                        viewProducts.Appearance.Row.Font = new Font("Tahoma", 11F);
                        viewProducts.Appearance.Row.Options.UseFont = true;
                        viewProducts.RowHeight = 30;

                        viewProducts.Columns.Clear();
                        // ID is kept as a hidden column so the handlers below can read it with
                        // GetFocusedRowCellValue.
                        viewProducts.Columns.AddField("ID").Visible = false;

                        var colCode = viewProducts.Columns.AddField("Code");
                        colCode.Caption = Localization.LanguageManager.T("Form.POS.SearchProductCode");
                        colCode.VisibleIndex = 0;
                        colCode.Width = 120;

                        var colName = viewProducts.Columns.AddField("Name");
                        colName.Caption = Localization.LanguageManager.T("Form.POS.SearchProductName");
                        colName.VisibleIndex = 1;
                        colName.Width = 350;

                        var colPrice = viewProducts.Columns.AddField("Price");
                        colPrice.Caption = Localization.LanguageManager.T("Form.POS.SearchProductPrice");
                        colPrice.VisibleIndex = 2;
                        colPrice.Width = 100;
                        colPrice.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                        colPrice.DisplayFormat.FormatString = "N2";

                        gridProducts.DataSource = products;

                        // Set only by the double-click or Return handlers. It stays null when the
                        // dialog is cancelled, which keeps the add from running.
                        int? selectedProductId = null;

                        // Double-clicking picks the focused row. The null check ignores the click
                        // when no row is focused, e.g. when the filter leaves the grid empty.
                        viewProducts.DoubleClick += (s, ev) =>
                        {
                            if (viewProducts.GetFocusedRow() != null)
                            {
                                selectedProductId = (int)viewProducts.GetFocusedRowCellValue("ID");
                                form.DialogResult = DialogResult.OK;
                                form.Close();
                            }
                        };

                        // Escape cancels. Return picks the focused row only when its handle is 0
                        // or more, which means a data row; an empty or fully filtered grid gives a
                        // negative handle and Return does nothing.
                        form.KeyDown += (s, ev) =>
                        {
                            if (ev.KeyCode == Keys.Escape)
                            {
                                form.DialogResult = DialogResult.Cancel;
                                form.Close();
                            }
                            else if (ev.KeyCode == Keys.Return && viewProducts.FocusedRowHandle >= 0)
                            {
                                selectedProductId = (int)viewProducts.GetFocusedRowCellValue("ID");
                                form.DialogResult = DialogResult.OK;
                                form.Close();
                            }
                        };

                        // Rebuilds the grid filter on every edit. An empty box clears the filter;
                        // otherwise the code or the name must contain the text. Single quotes are
                        // doubled so they stay inside the filter's string literal, e.g. O'Neil
                        // becomes '%O''Neil%'.
                        txtSearch.EditValueChanged += (s, ev) =>
                        {
                            string filter = (txtSearch.Text ?? "").Trim();
                            if (string.IsNullOrEmpty(filter))
                            {
                                viewProducts.ActiveFilterString = null;
                            }
                            else
                            {
                                filter = filter.Replace("'", "''");
                                viewProducts.ActiveFilterString = "[Code] LIKE '%" + filter + "%' OR [Name] LIKE '%" + filter + "%'";
                            }
                        };

                        // Docking is laid out starting from the last added control, so the search
                        // box claims the top strip and the grid fills what is left.
                        form.Controls.Add(gridProducts);
                        form.Controls.Add(txtSearch);

                        // Only an OK result with a captured ID adds anything; closing through the
                        // title bar returns Cancel.
                        if (form.ShowDialog(this) == DialogResult.OK && selectedProductId.HasValue)
                        {
                            AddProductToCart(selectedProductId.Value, context);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading products or adding the chosen one ends here, with the
                // exception message appended; nothing is rethrown.
                BravatixMessageBox.ShowError(Localization.LanguageManager.T("Form.POS.ProductSearchError") + ": " + ex.Message);
            }

            // Called on every way out: after an add, a cancel or an error message.
            FocusBarcode();
        }

        /// <summary>
        /// Adds one unit of a product chosen by ID, without a variant. Only a line whose VariantId
        /// is null counts as a match, so a variant line made by a barcode scan is not merged with
        /// it. The caller must pass an open context.
        /// </summary>
        private void AddProductToCart(int productId, SuiteDbContext context)
        {
            var existing = _cartItems.FirstOrDefault(x => x.ProductId == productId && x.VariantId == null);
            if (existing != null)
            {
                existing.Quantity += 1;
                gridViewCart.RefreshData();
                RecalculateTotals();
                RefreshStockDisplay(productId);
                // This early path neither reloads the product nor moves the focused row.
                return;
            }

            var product = context.products.Find(productId);
            // An ID that no longer resolves leaves the cart unchanged and shows no message.
            if (product == null) return;

            string unitName = "";
            int unitId = 0;

            // Joins the product's base-unit row to its unit to get ID and name. Without such a row
            // the line keeps unit ID 0 and an empty unit name; if several rows are flagged,
            // FirstOrDefault takes one with no order applied.
            var unitInfo = context.productUnits
                .Where(pu => pu.ProductId == productId && pu.IsBaseUnit)
                .Join(context.units, pu => pu.UnitId, u => u.ID, (pu, u) => new { pu.UnitId, u.Name })
                .FirstOrDefault();

            if (unitInfo != null)
            {
                unitId = unitInfo.UnitId;
                unitName = unitInfo.Name;
            }

            // Same shape as a scanned line, except that the variant fields stay unset and the name
            // carries no variant suffix.
            var newItem = new POSCartItem
            {
                LineNr = _cartItems.Count + 1,
                ProductId = product.ID,
                ProductCode = product.Code ?? "",
                ProductName = product.Name ?? "",
                Quantity = 1,
                UnitId = unitId,
                UnitName = unitName,
                UnitPrice = product.Price ?? 0,
                VatRate = ParameterHelper.GetDefaultVatRate()
            };

            _cartItems.Add(newItem);
            RecalculateTotals();
            RefreshStockDisplay(productId);

            if (_cartItems.Count > 0)
                gridViewCart.FocusedRowHandle = _cartItems.Count - 1;
        }

        #endregion

        #region Stock & Totals

        /// <summary>
        /// Shows one product's stock per warehouse in the side grid as pairs of warehouse name and
        /// quantity, then sizes the columns to fit.
        /// </summary>
        private void RefreshStockDisplay(int productId)
        {
            try
            {
                // If this call throws, DataSource is not replaced, so the grid keeps showing the
                // previously displayed stock.
                var stockList = StockHelper.GetProductStockByWarehouse(MainForm.ConnectionString, MainForm.ActiveCompanyId, productId);
                gridStockInfo.DataSource = stockList.Select(s => new
                {
                    WarehouseName = s.WarehouseName,
                    Qty = s.Stock
                }).ToList();
                gridViewStockInfo.BestFitColumns();
            }
            catch (Exception)
            {
                // Stok gösterme hatası sessizce geçilir
            }
        }

        /// <summary>
        /// Treats the sum of line totals as the subtotal and adds VAT per line at that line's own
        /// rate. For example, lines of 100 at 20 and 50 at 10 give a subtotal of 150, VAT of 20 + 5
        /// = 25 and a grand total of 175. Nothing is rounded here; N2 rounds only the displayed
        /// text, and _grandTotal keeps the unrounded sum.
        /// </summary>
        private void RecalculateTotals()
        {
            decimal subTotal = 0, vatTotal = 0;
            foreach (var item in _cartItems)
            {
                subTotal += item.LineTotal;
                vatTotal += item.LineTotal * (item.VatRate / 100m);
            }
            _grandTotal = subTotal + vatTotal;

            lblSubTotal.Text = subTotal.ToString("N2") + " TL";
            lblVatTotal.Text = vatTotal.ToString("N2") + " TL";
            lblGrandTotal.Text = _grandTotal.ToString("N2") + " TL";
        }

        /// <summary>
        /// When a quantity or price cell changes, the grid is refreshed so the row is re-read, then
        /// totals are recomputed. Changes in other columns are ignored.
        /// </summary>
        private void GridViewCart_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName == "Quantity" || e.Column.FieldName == "UnitPrice")
            {
                gridViewCart.RefreshData();
                RecalculateTotals();
            }
        }

        /// <summary>
        /// Cancels the in-cell editor for quantity and price, so those values change only through
        /// the keypad dialog opened by the row click handler below.
        /// </summary>
        private void GridViewCart_ShowingEditor(object sender, CancelEventArgs e)
        {
            string field = gridViewCart.FocusedColumn?.FieldName;
            if (field == "Quantity" || field == "UnitPrice")
                e.Cancel = true;
        }

        private void GridViewCart_RowCellClick(object sender, RowCellClickEventArgs e)
        {
            // Ignores clicks on non-data rows, which have negative handles, and clicks on any
            // column other than quantity or price.
            if (e.RowHandle < 0) return;
            if (e.Column.FieldName != "Quantity" && e.Column.FieldName != "UnitPrice") return;

            var item = gridViewCart.GetRow(e.RowHandle) as POSCartItem;
            if (item == null) return;

            bool isPrice = e.Column.FieldName == "UnitPrice";
            string title = isPrice ? Localization.LanguageManager.T("Form.POS.EnterPrice") : Localization.LanguageManager.T("Form.POS.EnterQuantity");
            // Quantity is handled as a decimal here, so fractional amounts can be entered.
            decimal currentVal = isPrice ? item.UnitPrice : item.Quantity;

            decimal? newVal = ShowNumericInputDialog(title, currentVal, item.ProductName);
            // A cancelled dialog returns null and negative values are rejected; in both cases the
            // item stays as it was. A price of zero is accepted as entered.
            if (newVal.HasValue && newVal.Value >= 0)
            {
                if (isPrice)
                {
                    item.UnitPrice = newVal.Value;
                }
                else
                {
                    // A zero quantity is never stored. Instead the user is asked whether to remove
                    // the line, and declining keeps the old quantity.
                    if (newVal.Value == 0)
                    {
                        if (BravatixMessageBox.AskQuestion(string.Format(Localization.LanguageManager.T("Form.POS.RemoveItemConfirm"), item.ProductName)))
                        {
                            _cartItems.Remove(item);
                            // Renumbering closes the gap in LineNr left by the removed line.
                            RenumberCart();
                        }
                    }
                    else
                    {
                        item.Quantity = newVal.Value;
                    }
                }
                // This also runs when removal was declined, which just redraws unchanged data.
                gridViewCart.RefreshData();
                RecalculateTotals();
            }
            FocusBarcode();
        }

        /// <summary>
        /// Modal keypad for entering a number. It returns the parsed value on the OK button or
        /// Return, and null on Escape or when the window is closed.
        /// </summary>
        private decimal? ShowNumericInputDialog(string title, decimal currentValue, string productName)
        {
            using (var form = new XtraForm())
            {
                form.Text = title;
                form.Size = new Size(420, 420);
                form.StartPosition = FormStartPosition.CenterParent;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MaximizeBox = false;
                form.MinimizeBox = false;
                form.KeyPreview = true;

                var lblProduct = new DevExpress.XtraEditors.LabelControl();
                lblProduct.Text = productName;
                lblProduct.Appearance.Font = new Font("Tahoma", 13F, FontStyle.Bold);
                lblProduct.Appearance.Options.UseFont = true;
                lblProduct.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
                lblProduct.Location = new Point(20, 15);
                lblProduct.Size = new Size(370, 25);

                var txtValue = new DevExpress.XtraEditors.TextEdit();
                txtValue.Location = new Point(20, 50);
                txtValue.Size = new Size(370, 55);
                txtValue.Properties.Appearance.Font = new Font("Tahoma", 32F, FontStyle.Bold);
                txtValue.Properties.Appearance.Options.UseFont = true;
                txtValue.Properties.Appearance.Options.UseTextOptions = true;
                txtValue.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
                // G29 drops trailing zeros, e.g. 2.50 shows as 2.5. Selecting all of the text lets
                // the first typed key replace it.
                txtValue.Text = currentValue.ToString("G29");
                txtValue.SelectAll();

                var keypad = new TableLayoutPanel();
                keypad.Location = new Point(20, 120);
                keypad.Size = new Size(370, 240);
                keypad.ColumnCount = 4;
                keypad.RowCount = 4;
                for (int i = 0; i < 4; i++)
                    keypad.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
                for (int i = 0; i < 4; i++)
                    keypad.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));

                // Labels fill the 4 by 4 grid row by row, so indexes 0 to 3 form the top row (7,
                // 8, 9, C) and OK ends up at the bottom right.
                string[] buttonLabels = { "7", "8", "9", "C", "4", "5", "6", "<", "1", "2", "3", ",", "+1", "0", "-1", "OK" };
                int buttonIndex = 0;
                decimal? result = null;

                for (int row = 0; row < 4; row++)
                {
                    for (int col = 0; col < 4; col++)
                    {
                        string label = buttonLabels[buttonIndex];
                        var btn = new DevExpress.XtraEditors.SimpleButton();
                        btn.Text = label;
                        btn.Dock = DockStyle.Fill;
                        btn.Appearance.Font = new Font("Tahoma", 14F, FontStyle.Bold);
                        btn.Appearance.Options.UseFont = true;
                        btn.Margin = new Padding(2);

                        if (label == "OK")
                        {
                            btn.Appearance.BackColor = Color.FromArgb(35, 140, 65);
                            btn.Appearance.ForeColor = Color.White;
                            btn.Appearance.Options.UseBackColor = true;
                            btn.Appearance.Options.UseForeColor = true;
                        }
                        else if (label == "C")
                        {
                            btn.Appearance.BackColor = Color.FromArgb(220, 53, 69);
                            btn.Appearance.ForeColor = Color.White;
                            btn.Appearance.Options.UseBackColor = true;
                            btn.Appearance.Options.UseForeColor = true;
                        }

                        // Each click handler closes over its own copy of the label and switches on
                        // it.
                        string capturedLabel = label;
                        btn.Click += (s, ev) =>
                        {
                            switch (capturedLabel)
                            {
                                // Clear resets to "0" rather than to empty text, so the next digit
                                // replaces it in the default case.
                                case "C": txtValue.Text = "0"; break;
                                // Backspace turns "12" into "1", and a single remaining character
                                // into "0" rather than empty text.
                                case "<":
                                    if (txtValue.Text.Length > 1)
                                        txtValue.Text = txtValue.Text.Substring(0, txtValue.Text.Length - 1);
                                    else
                                        txtValue.Text = "0";
                                    break;
                                // A comma is added only when the text has no comma or dot yet, so
                                // at most one separator is entered. Whether it parses as a decimal
                                // point depends on the current culture used by decimal.TryParse.
                                case ",":
                                    if (!txtValue.Text.Contains(",") && !txtValue.Text.Contains("."))
                                        txtValue.Text += ",";
                                    break;
                                // Plus and minus one act only on text that parses; minus one stops
                                // at zero, e.g. 0.5 becomes 0.
                                case "+1":
                                    decimal plus;
                                    if (decimal.TryParse(txtValue.Text, out plus))
                                        txtValue.Text = (plus + 1).ToString("G29");
                                    break;
                                case "-1":
                                    decimal minus;
                                    if (decimal.TryParse(txtValue.Text, out minus))
                                        txtValue.Text = Math.Max(0, minus - 1).ToString("G29");
                                    break;
                                // Text that does not parse, such as a lone comma, keeps the dialog
                                // open. result is set before closing so the final return can hand
                                // it back.
                                case "OK":
                                    decimal val;
                                    if (decimal.TryParse(txtValue.Text, out val))
                                    {
                                        result = val;
                                        form.DialogResult = DialogResult.OK;
                                        form.Close();
                                    }
                                    break;
                                // Digits replace a lone "0", so pressing 5 on "0" gives "5", not
                                // "05". Any other text gets the digit appended, so "0," becomes
                                // "0,5".
                                default:
                                    if (txtValue.Text == "0")
                                        txtValue.Text = capturedLabel;
                                    else
                                        txtValue.Text += capturedLabel;
                                    break;
                            }
                        };

                        keypad.Controls.Add(btn, col, row);
                        buttonIndex++;
                    }
                }

                // Mirrors Escape and the OK button for a physical keyboard, with KeyPreview
                // routing keys typed in the text box to this handler. Return on text that does not
                // parse is ignored.
                form.KeyDown += (s, ev) =>
                {
                    if (ev.KeyCode == Keys.Escape)
                    {
                        form.DialogResult = DialogResult.Cancel;
                        form.Close();
                    }
                    else if (ev.KeyCode == Keys.Return)
                    {
                        decimal val;
                        if (decimal.TryParse(txtValue.Text, out val))
                        {
                            result = val;
                            form.DialogResult = DialogResult.OK;
                            form.Close();
                        }
                    }
                };

                form.Controls.Add(lblProduct);
                form.Controls.Add(txtValue);
                form.Controls.Add(keypad);

                // Only the OK paths set both result and the OK dialog result, so every other way
                // of closing yields null.
                return form.ShowDialog() == DialogResult.OK ? result : null;
            }
        }

        /// <summary>
        /// Removes the focused cart line after confirmation, then renumbers the remaining lines and
        /// recomputes totals. Nothing happens when no data row is focused.
        /// </summary>
        private void BtnRemoveItem_Click(object sender, EventArgs e)
        {
            if (gridViewCart.FocusedRowHandle < 0) return;
            var item = gridViewCart.GetRow(gridViewCart.FocusedRowHandle) as POSCartItem;
            if (item == null) return;

            if (BravatixMessageBox.AskQuestion(string.Format(Localization.LanguageManager.T("Form.POS.RemoveItemConfirm"), item.ProductName)))
            {
                _cartItems.Remove(item);
                RenumberCart();
                RecalculateTotals();
            }
            // Called whether or not the removal was confirmed.
            FocusBarcode();
        }

        #endregion
    }
}
