/*
 * Runs the favorite-product buttons on the cashier screen, plus payment-method labels, bank slip
 * numbering and form disposal. CreateFavoriteButtons builds one button per entry in _favoriteSlots
 * and stores the slot index in each button's Tag. A left click on a filled slot adds that product
 * to the cart, and a click on an empty slot opens a product picker. A right click on a filled slot
 * offers to change or clear it. Assigning or clearing a slot updates the in-memory slot, writes
 * the change to Bravatix_POSFavorites for the active company and then redraws that one button.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Management;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Services;
using System.Windows.Forms;

namespace WelroRex.Forms
{
    public partial class POSCashierForm : XtraForm
    {
        #region Favoriler

        /// <summary>
        /// Rebuilds all buttons in slot order after clearing the panel, so the control at index i
        /// always belongs to slot i; RefreshFavoriteButton depends on that order, and clearing
        /// first keeps repeated calls from stacking buttons.
        /// </summary>
        void CreateFavoriteButtons()
        {
            flowFavorites.Controls.Clear();
            int btnWidth = 140;
            int btnHeight = 60;

            for (int i = 0; i < FavoriteSlotCount; i++)
            {
                var slot = _favoriteSlots[i];
                var btn = new SimpleButton();
                btn.Size = new Size(btnWidth, btnHeight);
                // The click handlers unbox this Tag as an int to find the slot again.
                btn.Tag = i;
                btn.Appearance.Font = new Font("Tahoma", 9F);
                btn.Appearance.Options.UseFont = true;
                btn.Appearance.TextOptions.WordWrap = WordWrap.NoWrap;

                // A filled slot shows its product name on light green; an empty slot shows a large
                // gray plus and keeps the default back color.
                if (slot.ProductId.HasValue)
                {
                    btn.Text = slot.ProductName;
                    btn.Appearance.BackColor = Color.FromArgb(230, 245, 230);
                    btn.Appearance.Options.UseBackColor = true;
                }
                else
                {
                    btn.Text = "+";
                    btn.Appearance.Font = new Font("Tahoma", 18F, FontStyle.Bold);
                    btn.Appearance.Options.UseFont = true;
                    btn.Appearance.ForeColor = Color.Gray;
                    btn.Appearance.Options.UseForeColor = true;
                }

                // Click covers the normal press, while MouseUp ignores every button but the right
                // one and is used only for the context menu.
                btn.Click += FavoriteButton_Click;
                btn.MouseUp += FavoriteButton_MouseUp;
                flowFavorites.Controls.Add(btn);
            }
        }

        /// <summary>
        /// Sends a filled slot's product to the cart and lets an empty slot be filled; the cast
        /// assumes Tag was set as an int by CreateFavoriteButtons.
        /// </summary>
        void FavoriteButton_Click(object sender, EventArgs e)
        {
            var btn = sender as SimpleButton;
            if (btn == null) return;

            int slotIndex = (int)btn.Tag;
            var slot = _favoriteSlots[slotIndex];

            if (slot.ProductId.HasValue)
            {
                // Dolu slot tıklanınca ürünü sepete ekle
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // The context lives only for this one add and is disposed right after.
                    AddProductToCart(slot.ProductId.Value, ctx);
                }
                // Focus goes back to the barcode input so scanning can continue without a mouse
                // click.
                FocusBarcode();
            }
            else
            {
                // Boş slot - ürün seçim ekranı aç
                OpenFavoriteProductSelector(slotIndex);
            }
        }

        void FavoriteButton_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;

            var btn = sender as SimpleButton;
            if (btn == null) return;

            int slotIndex = (int)btn.Tag;
            // Empty slots get no menu, because a normal click on them already opens the picker.
            if (!_favoriteSlots[slotIndex].ProductId.HasValue) return;

            // Both menu lambdas capture slotIndex, so each item acts on the slot that was
            // right-clicked.
            var menu = new ContextMenuStrip();
            menu.Items.Add(LanguageManager.T("Form.POS.FavoriteChange"), null, (s2, e2) =>
            {
                OpenFavoriteProductSelector(slotIndex);
            });
            menu.Items.Add(LanguageManager.T("Form.POS.FavoriteClear"), null, (s2, e2) =>
            {
                ClearFavoriteSlot(slotIndex);
            });
            menu.Show(btn, e.Location);
        }

        /// <summary>
        /// Builds a throwaway dialog with a search box over a grid of active products and assigns
        /// the chosen one to the slot. Any exception during loading or selection is shown as an
        /// error, and barcode focus is restored in every case because FocusBarcode sits after the
        /// catch.
        /// </summary>
        void OpenFavoriteProductSelector(int slotIndex)
        {
            try
            {
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Loads active products sorted by name into a list, so the search box later
                    // filters rows in the grid rather than in the database.
                    var products = ctx.products
                        .Where(p => p.Status)
                        .OrderBy(p => p.Name)
                        .Select(p => new { p.ID, p.Code, p.Name, p.Price })
                        .ToList();

                    using (var form = new XtraForm())
                    {
                        form.Text = LanguageManager.T("Form.POS.SearchProductTitle");
                        form.Size = new Size(700, 500);
                        form.StartPosition = FormStartPosition.CenterParent;
                        form.KeyPreview = true;

                        var txtSearch = new DevExpress.XtraEditors.TextEdit();
                        txtSearch.Dock = DockStyle.Top;
                        txtSearch.Properties.NullValuePrompt = LanguageManager.T("Form.POS.SearchProductHint");
                        txtSearch.Properties.Appearance.Font = new Font("Tahoma", 14F);
                        txtSearch.Properties.Appearance.Options.UseFont = true;

                        var gridControl = new DevExpress.XtraGrid.GridControl();
                        var gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
                        gridControl.MainView = gridView;
                        gridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridView });
                        gridControl.Dock = DockStyle.Fill;
                        gridView.OptionsBehavior.Editable = false;
                        gridView.OptionsBehavior.ReadOnly = true;
                        gridView.OptionsView.ShowGroupPanel = false;
                        gridView.OptionsView.ShowIndicator = false;
                        gridView.OptionsView.ColumnAutoWidth = true;
                        gridView.Appearance.Row.Font = new Font("Tahoma", 11F);
                        gridView.Appearance.Row.Options.UseFont = true;
                        gridView.RowHeight = 30;

                        gridView.Columns.Clear();
                        // ID is added as a hidden column so GetFocusedRowCellValue("ID") can still
                        // read it when a row is picked.
                        gridView.Columns.AddField("ID").Visible = false;
                        var colUrunKod = gridView.Columns.AddField("Code");
                        colUrunKod.Caption = LanguageManager.T("Form.POS.SearchProductCode");
                        colUrunKod.VisibleIndex = 0;
                        colUrunKod.Width = 120;
                        var colUrunAd = gridView.Columns.AddField("Name");
                        colUrunAd.Caption = LanguageManager.T("Form.POS.SearchProductName");
                        colUrunAd.VisibleIndex = 1;
                        colUrunAd.Width = 350;
                        var colFiyat = gridView.Columns.AddField("Price");
                        colFiyat.Caption = LanguageManager.T("Form.POS.SearchProductPrice");
                        colFiyat.VisibleIndex = 2;
                        colFiyat.Width = 100;
                        colFiyat.DisplayFormat.FormatType = FormatType.Numeric;
                        // N2 shows the price with two decimal places.
                        colFiyat.DisplayFormat.FormatString = "N2";

                        gridControl.DataSource = products;

                        // The handlers below capture these locals and fill them only when a row is
                        // picked; they are read after ShowDialog returns.
                        int? selectedProductId = null;
                        string selectedCode = null;
                        string selectedName = null;

                        gridView.DoubleClick += (s, ev) =>
                        {
                            // A negative row handle means no data row is focused, so the
                            // double-click is ignored.
                            if (gridView.FocusedRowHandle >= 0)
                            {
                                selectedProductId = (int)gridView.GetFocusedRowCellValue("ID");
                                // A null Code or Name becomes an empty string, so the slot always
                                // gets non-null text.
                                selectedCode = gridView.GetFocusedRowCellValue("Code")?.ToString() ?? "";
                                selectedName = gridView.GetFocusedRowCellValue("Name")?.ToString() ?? "";
                                form.DialogResult = DialogResult.OK;
                                form.Close();
                            }
                        };

                        // KeyPreview lets the form see keys before the focused control does.
                        // Escape cancels, and Enter picks the focused row with the same values a
                        // double-click would read.
                        form.KeyDown += (s, ev) =>
                        {
                            if (ev.KeyCode == Keys.Escape)
                            {
                                form.DialogResult = DialogResult.Cancel;
                                form.Close();
                            }
                            else if (ev.KeyCode == Keys.Return && gridView.FocusedRowHandle >= 0)
                            {
                                selectedProductId = (int)gridView.GetFocusedRowCellValue("ID");
                                selectedCode = gridView.GetFocusedRowCellValue("Code")?.ToString() ?? "";
                                selectedName = gridView.GetFocusedRowCellValue("Name")?.ToString() ?? "";
                                form.DialogResult = DialogResult.OK;
                                form.Close();
                            }
                        };

                        txtSearch.EditValueChanged += (s, ev) =>
                        {
                            // An empty or whitespace-only search removes the filter and shows
                            // every loaded product.
                            var val = (txtSearch.Text ?? "").Trim();
                            if (string.IsNullOrEmpty(val))
                            {
                                gridView.ActiveFilterString = null;
                            }
                            else
                            {
                                // Single quotes are doubled so a typed quote cannot end the
                                // criteria literal; for example, a'b becomes a''b. Typing cola
                                // gives [Code] LIKE '%cola%' OR [Name] LIKE '%cola%', which
                                // matches the text anywhere in either field.
                                var escaped = val.Replace("'", "''");
                                gridView.ActiveFilterString = "[Code] LIKE '%" + escaped + "%' OR [Name] LIKE '%" + escaped + "%'";
                            }
                        };

                        // The Fill grid is added before the Top search box, so docking gives the
                        // search box the top strip and the grid the rest.
                        form.Controls.Add(gridControl);
                        form.Controls.Add(txtSearch);

                        // The slot changes only on OK with a captured ID; closing the window any
                        // other way leaves the slot as it was.
                        if (form.ShowDialog(this) == DialogResult.OK && selectedProductId.HasValue)
                        {
                            AssignFavoriteSlot(slotIndex, selectedProductId.Value, selectedCode, selectedName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Form.POS.ProductSearchError") + ": " + ex.Message, null);
            }
            FocusBarcode();
        }

        /// <summary>
        /// Changes memory first, then the database, then the button. Save errors are swallowed, so
        /// the slot and button change even if the write fails.
        /// </summary>
        void AssignFavoriteSlot(int slotIndex, int productId, string productCode, string productName)
        {
            _favoriteSlots[slotIndex].ProductId = productId;
            _favoriteSlots[slotIndex].ProductCode = productCode;
            _favoriteSlots[slotIndex].ProductName = productName;

            SaveFavoriteSlot(slotIndex, productId);
            RefreshFavoriteButton(slotIndex);
        }

        /// <summary>
        /// Mirrors AssignFavoriteSlot: it empties the slot in memory, deletes its row and redraws
        /// the button as a plus.
        /// </summary>
        void ClearFavoriteSlot(int slotIndex)
        {
            _favoriteSlots[slotIndex].ProductId = null;
            _favoriteSlots[slotIndex].ProductCode = null;
            _favoriteSlots[slotIndex].ProductName = null;

            DeleteFavoriteSlot(slotIndex);
            RefreshFavoriteButton(slotIndex);
        }

        /// <summary>
        /// The bounds check lets this run safely before buttons exist or after the panel has fewer
        /// controls than slots. Both branches set the font, back color and fore color, because a
        /// button may switch from either state to the other.
        /// </summary>
        void RefreshFavoriteButton(int slotIndex)
        {
            if (slotIndex < 0 || slotIndex >= flowFavorites.Controls.Count) return;

            var btn = flowFavorites.Controls[slotIndex] as SimpleButton;
            if (btn == null) return;

            var slot = _favoriteSlots[slotIndex];
            if (slot.ProductId.HasValue)
            {
                btn.Text = slot.ProductName;
                btn.Appearance.Font = new Font("Tahoma", 9F);
                btn.Appearance.Options.UseFont = true;
                btn.Appearance.BackColor = Color.FromArgb(230, 245, 230);
                btn.Appearance.Options.UseBackColor = true;
                btn.Appearance.ForeColor = SystemColors.ControlText;
                btn.Appearance.Options.UseForeColor = true;
            }
            else
            {
                btn.Text = "+";
                btn.Appearance.Font = new Font("Tahoma", 18F, FontStyle.Bold);
                btn.Appearance.Options.UseFont = true;
                btn.Appearance.BackColor = SystemColors.Control;
                // Turning UseBackColor off hands the background back to the skin default, undoing
                // the green of a filled slot.
                btn.Appearance.Options.UseBackColor = false;
                btn.Appearance.ForeColor = Color.Gray;
                btn.Appearance.Options.UseForeColor = true;
            }
        }

        /// <summary>
        /// Saves the slot's product per company, keyed by SlotIndex and CompanyId; with no active
        /// company nothing is written, and any database error is ignored.
        /// </summary>
        void SaveFavoriteSlot(int slotIndex, int productId)
        {
            if (!MainForm.ActiveCompanyId.HasValue) return;

            try
            {
                using (var conn = new System.Data.SqlClient.SqlConnection(MainForm.ConnectionString))
                {
                    conn.Open();
                    // Updates the row if this slot and company already have one, and otherwise
                    // inserts it.
                    var sql = @"
IF EXISTS (SELECT 1 FROM Bravatix_POSFavorites WHERE SlotIndex = @slotIndex AND CompanyId = @companyId)
    UPDATE Bravatix_POSFavorites SET ProductId = @productId WHERE SlotIndex = @slotIndex AND CompanyId = @companyId
ELSE
    INSERT INTO Bravatix_POSFavorites (SlotIndex, ProductId, CompanyId) VALUES (@slotIndex, @productId, @companyId)";
                    using (var cmd = new System.Data.SqlClient.SqlCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@slotIndex", slotIndex);
                        cmd.Parameters.AddWithValue("@productId", productId);
                        cmd.Parameters.AddWithValue("@companyId", MainForm.ActiveCompanyId.Value);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Removes the slot's row for the active company; it does nothing without a company, and
        /// errors are swallowed, so the button can show empty while a row remains.
        /// </summary>
        void DeleteFavoriteSlot(int slotIndex)
        {
            if (!MainForm.ActiveCompanyId.HasValue) return;

            try
            {
                using (var conn = new System.Data.SqlClient.SqlConnection(MainForm.ConnectionString))
                {
                    conn.Open();
                    var sql = "DELETE FROM Bravatix_POSFavorites WHERE SlotIndex = @slotIndex AND CompanyId = @companyId";
                    using (var cmd = new System.Data.SqlClient.SqlCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@slotIndex", slotIndex);
                        cmd.Parameters.AddWithValue("@companyId", MainForm.ActiveCompanyId.Value);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception) { }
        }

        #endregion

        #region Ödeme

        /// <summary>
        /// Returns localized text for the three known methods and falls back to the enum name for
        /// any other value.
        /// </summary>
        string GetPaymentDescription(PaymentMethod method)
        {
            switch (method)
            {
                case PaymentMethod.Nakit: return LanguageManager.T("Form.POS.PaymentCash");
                case PaymentMethod.KrediKarti: return LanguageManager.T("Form.POS.PaymentCard");
                case PaymentMethod.AcikHesap: return LanguageManager.T("Form.POS.PaymentCredit");
                default: return method.ToString();
            }
        }

        #endregion

        #region Banka Fisi

        /// <summary>
        /// Gets the next BANK_TRANSFER number for the active company from the numbering service,
        /// with a yearly reset, the default template BH-{YYYY}-{SEQ:6} and a sequence that starts
        /// at 1 with step 1.
        /// </summary>
        string GenerateBankSlipNumber(DateTime dt)
        {
            try
            {
                var numberator = new WelroRex.Core.Numbering.SqlServerDocumentNumberator();

                var result = numberator.GetNext(
                    MainForm.ConnectionString,
                    new WelroRex.Core.Numbering.DocumentNumberRequest
                    {
                        DocumentKey = "BANK_TRANSFER",
                        CompanyId = MainForm.ActiveCompanyId,
                        ScopeKey = "GLOBAL",
                        DocumentDate = dt,
                        ResetPolicy = WelroRex.Core.Numbering.DocumentNumberResetPolicy.Yearly,
                        DefaultTemplate = "BH-{YYYY}-{SEQ:6}",
                        StartNumber = 1,
                        Step = 1
                    });

                return result.Number;
            }
            catch
            {
                // On any failure it builds a number from dt instead: the four-digit year plus the
                // time, so a dt at 14:07:09 gives the suffix 140709.
                return string.Format("BH-{0:yyyy}-{1:HHmmss}", dt, dt);
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Disposes the designer components container only on an explicit dispose (disposing true),
        /// then always hands off to the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
