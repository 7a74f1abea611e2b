/*
 * Lets the user fill order detail rows in the grid with a product, a service or a product variant,
 * and inserts discount and expense rows beneath item rows. A row gets its item in one of three
 * ways: through a picker dialog opened by the button or a key, by matching the typed code, or by
 * matching the typed name, with the picker as a fallback when no name matches. Each path opens its
 * own short-lived SuiteDbContext, fills the focused OrderDetail and refreshes that grid row.
 * Adjustment rows are inserted into detailsList at a computed index, after which line numbers and
 * totals are recalculated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Controls.Lookup;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Services;

namespace WelroRex.Forms
{
    public partial class OrderProcessForm : BaseProcessForm
    {
        private OrderDetail CreateNewDetailRow(int currentCount)
        {
            int nextLineNr = detailsList.Count > 0 ? detailsList.Max(d => d.LineNr) + 1 : 1;
            return new OrderDetail
            {
                LineNr = nextLineNr,
                ItemType = 1,
                Quantity = 1m,
                VatRate = ParameterHelper.GetDefaultVatRate(),
                UnitPrice = 0m,
            };
        }

        /// <summary>
        /// Shared by the editor button, by the KeyDown handler (which passes null args) and by any
        /// caller that wants the picker. It never reads e, so a null argument is fine.
        /// </summary>
        private void RepoButtonEdit_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            var view = gridControlDetails.MainView as GridView;
            if (view == null) return;

            // Called first so that a click on the grid's new-item row turns it into a real list
            // entry, built by CreateNewDetailRow, before the focused row is read.
            GridHelper.EnsureRealRow(gridControlDetails, view, detailsList,
                CreateNewDetailRow);

            var detail = view.GetFocusedRow() as OrderDetail;
            if (detail == null) return;

            // Hesap detayında ürün/hizmet seçimi engelle
            if (IsAdjustment(detail.ItemType))
            {
                // Adjustment rows (discount or expense) carry a rate and amount, not an item, so
                // selection is refused for them.
                BravatixMessageBox.ShowWarning(LanguageManager.T("Common.AdjustmentNoItemSelect"));
                return;
            }

            // Commits any pending cell edit before the modal picker takes focus, so the typed
            // value is not lost or applied to the wrong row.
            view.CloseEditor();
            using (var productSelectForm = new ProductListForSelect())
            {
                // ItemType'a göre filtre belirle: 1=Ürün, 2=Hizmet
                int filterItemType = detail.ItemType == 2 ? 2 : 1;
                // Any ItemType other than 2 is treated as a product here, so the picker only lists
                // the kind of item the row already has.
                productSelectForm.ForcedItemType = filterItemType;
                productSelectForm.StartPosition = FormStartPosition.CenterParent;
                productSelectForm.Text = LanguageManager.T("Common.ItemSelect");

                // Nothing is changed if the picker is cancelled or returns no id.
                if (productSelectForm.ShowDialog(this) == DialogResult.OK)
                {
                    using (var context = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        // A service is taken only when the picker reports type 2 and a service id.
                        // Otherwise the product id is used, if one is present.
                        if (productSelectForm.SelectedItemType == 2
                            && productSelectForm.SelectedServiceId.HasValue)
                        {
                            // The service lookup is limited to the active company.
                            var service = context.services.FirstOrDefault(s => s.ID == productSelectForm.SelectedServiceId.Value && s.CompanyId == MainForm.ActiveCompanyId);
                            if (service != null)
                            {
                                FillDetailFromService(detail, service, context);
                                view.RefreshRow(view.FocusedRowHandle);
                                view.UpdateCurrentRow();
                            }
                        }
                        else if (productSelectForm.SelectedProductId.HasValue)
                        {
                            var product = context.products.Find(productSelectForm.SelectedProductId.Value);
                            if (product != null)
                            {
                                FillDetailFromProduct(detail, product, context);
                                // Loading units after the fill lets the unit editor offer the
                                // units of the newly chosen product.
                                LoadProductUnits(product.ID);
                                view.RefreshRow(view.FocusedRowHandle);
                                view.UpdateCurrentRow();
                            }
                        }
                    }
                }
            }
        }

        private void RepoButtonEdit_KeyDown(object sender, KeyEventArgs e)
        {
            LogEvent($"RepoButtonEdit_KeyDown Key={e.KeyCode}");
            // F3, Enter and F4 all open the picker. Marking the key as handled stops the grid from
            // also moving to the next cell on Enter.
            if (e.KeyCode == Keys.F3 || e.KeyCode == Keys.Return || e.KeyCode == Keys.F4)
            {
                RepoButtonEdit_ButtonClick(sender, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Resolves a typed code on leaving the cell. A code with no match leaves the row unchanged
        /// and never cancels validation, so the user can always leave the cell.
        /// </summary>
        private void RepoButtonEditCode_Validating(object sender, CancelEventArgs e)
        {
            var buttonEdit = sender as ButtonEdit;
            if (buttonEdit == null) return;
            string productCode = buttonEdit.Text?.Trim();
            // Empty or whitespace-only text skips the lookup, leaving whatever item the row
            // already has.
            if (string.IsNullOrEmpty(productCode)) return;

            var view = gridControlDetails.MainView as GridView;
            if (view == null) return;
            var detail = view.GetFocusedRow() as OrderDetail;
            if (detail == null) return;
            if (IsAdjustment(detail.ItemType)) return; // Hesap detayı → ürün kodu ile işlem yapma

            int filterItemType = detail.ItemType == 2 ? 2 : 1;

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                if (filterItemType == 1)
                {
                    // Product codes are matched exactly within the active company, and the first
                    // match wins if codes repeat. No active-status condition is applied here,
                    // unlike the service branch.
                    var product = context.products.FirstOrDefault(p => p.Code == productCode && p.CompanyId == MainForm.ActiveCompanyId);
                    if (product != null)
                    {
                        FillDetailFromProduct(detail, product, context);
                        LoadProductUnits(product.ID);
                        view.RefreshRow(view.FocusedRowHandle);
                    }
                }
                else
                {
                    // Services must also have Status set to be matched by code.
                    var service = context.services.FirstOrDefault(s => s.Code == productCode && s.Status && s.CompanyId == MainForm.ActiveCompanyId);
                    if (service != null)
                    {
                        FillDetailFromService(detail, service, context);
                        view.RefreshRow(view.FocusedRowHandle);
                    }
                }
            }
        }

        /// <summary>
        /// Matches the typed name exactly first. If no product or service has that name, it opens
        /// the picker pre-filtered with the text, and cancelling that picker blocks leaving the
        /// cell.
        /// </summary>
        private void RepoButtonEditName_Validating(object sender, CancelEventArgs e)
        {
            var buttonEdit = sender as ButtonEdit;
            if (buttonEdit == null) return;
            string productName = buttonEdit.Text?.Trim();
            var view = gridControlDetails.MainView as GridView;
            if (view == null) return;
            var detail = view.GetFocusedRow() as OrderDetail;
            if (detail == null) return;

            // Hesap detayı ise isim doğrulama yapma
            if (IsAdjustment(detail.ItemType))
            {
                return;
            }

            // Empty text returns without a lookup and without cancelling, so a blank name is
            // accepted as is.
            if (!string.IsNullOrEmpty(productName))
            {
                int filterItemType = detail.ItemType == 2 ? 2 : 1;
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Önce tam eşleşme dene
                    if (filterItemType == 1)
                    {
                        var product = context.products.FirstOrDefault(p => p.Name == productName && p.CompanyId == MainForm.ActiveCompanyId);
                        if (product != null)
                        {
                            FillDetailFromProduct(detail, product, context);
                            LoadProductUnits(product.ID);
                            view.RefreshRow(view.FocusedRowHandle);
                            view.UpdateCurrentRow();
                            return;
                        }
                    }
                    else
                    {
                        var service = context.services.FirstOrDefault(s => s.Name == productName && s.Status && s.CompanyId == MainForm.ActiveCompanyId);
                        if (service != null)
                        {
                            FillDetailFromService(detail, service, context);
                            view.RefreshRow(view.FocusedRowHandle);
                            view.UpdateCurrentRow();
                            return;
                        }
                    }

                    // Eşleşme yok → ItemSelect formu aç
                    view.CloseEditor();
                    // Pumps pending messages so the editor close is processed before the modal
                    // picker appears.
                    Application.DoEvents();

                    var productSelectForm = new ProductListForSelect();
                    productSelectForm.ForcedItemType = filterItemType;
                    // The unmatched text seeds the picker's search box, and the title adds the
                    // not-found wording around it.
                    productSelectForm.SearchText = productName;
                    productSelectForm.StartPosition = FormStartPosition.CenterParent;
                    productSelectForm.Text = LanguageManager.T("Common.ItemSelect") + " - '" + productName + "' " + LanguageManager.T("Common.NotFound");
                    if (productSelectForm.ShowDialog(this) == DialogResult.OK)
                    {
                        using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                        {
                            if (productSelectForm.SelectedItemType == 2 && productSelectForm.SelectedServiceId.HasValue)
                            {
                                // This second lookup uses Find by key and applies no company or
                                // status condition.
                                var service = ctx.services.Find(productSelectForm.SelectedServiceId.Value);
                                if (service != null)
                                {
                                    FillDetailFromService(detail, service, ctx);
                                    view.RefreshRow(view.FocusedRowHandle);
                                    view.UpdateCurrentRow();
                                }
                            }
                            else if (productSelectForm.SelectedProductId.HasValue)
                            {
                                var product = ctx.products.Find(productSelectForm.SelectedProductId.Value);
                                if (product != null)
                                {
                                    FillDetailFromProduct(detail, product, ctx);
                                    LoadProductUnits(product.ID);
                                    view.RefreshRow(view.FocusedRowHandle);
                                    view.UpdateCurrentRow();
                                }
                            }
                        }
                        // An OK result lets focus leave even if the returned id no longer resolves
                        // to a record.
                        e.Cancel = false;
                    }
                    else
                    {
                        // Cancelling keeps focus in the name cell, so the unmatched text cannot be
                        // left in place silently.
                        e.Cancel = true;
                    }
                }
            }
        }

        /// <summary>Ürünün varyantları varsa kullanıcıya sor, seçilen varyantı detaya uygula</summary>
        private void AskVariantIfNeeded(OrderDetail detail, Product product, SuiteDbContext context)
        {
            // Returns at once unless the product is flagged as having variants, or when it has no
            // active variants. In either case the detail keeps its product-level price and no
            // VariantId.
            if (!product.HasVariants) return;

            // Bu ürüne ait aktif varyantları al
            var variants = context.productVariants
                .Where(v => v.ProductId == product.ID && v.IsActive)
                .OrderBy(v => v.Code)
                .ToList();

            // A product flagged with variants but with none active shows no dialog.
            if (variants.Count == 0) return;

            // Varyant grupları ve değer isimlerini yükle
            var groupIds = context.productVariantGroups
                .Where(g => g.ProductId == product.ID)
                .Select(g => g.ID)
                .ToList();

            // Maps value id to display text for all groups of this product. It stays empty when
            // there are no groups, so the labels fall back to the raw ids.
            var valueMap = new Dictionary<int, string>();
            if (groupIds.Count > 0)
            {
                valueMap = context.productVariantGroupValues
                    .Where(gv => groupIds.Contains(gv.GroupId))
                    .ToDictionary(gv => gv.ID, gv => gv.Value);
            }

            // Varyant kombinasyonlarını etiket haline getir
            var comboItems = variants.Select(v =>
            {
                string label = BuildVariantCombinationLabel(v.ValueCombination, valueMap);
                // Joins the code and label with a dash, or uses whichever one is not empty. For
                // example, code TS-01 with label Red / XL shows as "TS-01  —  Red / XL".
                string display = string.IsNullOrEmpty(v.Code) ? label : (string.IsNullOrEmpty(label) ? v.Code : v.Code + "  —  " + label);
                return new KeyValuePair<int, string>(v.ID, display);
            }).ToList();

            // LookUpEdit ile varyant seçimi
            int? selectedVariantId = null;
            // A dialog built in code: a label, a lookup and OK/Cancel buttons, with Enter and Esc
            // mapped to them through AcceptButton and CancelButton.
            using (var form = new XtraForm())
            {
                form.Text = "Varyant Seçimi";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.ClientSize = new System.Drawing.Size(400, 180);

                var label = new LabelControl
                {
                    Text = "'" + product.Name + "' için varyant seçin:",
                    Location = new System.Drawing.Point(12, 12),
                    AutoSizeMode = LabelAutoSizeMode.Horizontal,
                    Size = new System.Drawing.Size(376, 20)
                };

                var lookup = new LookUpEdit();
                lookup.Location = new System.Drawing.Point(12, 38);
                lookup.Size = new System.Drawing.Size(376, 24);
                lookup.Properties.DataSource = comboItems;
                lookup.Properties.DisplayMember = "Value";
                lookup.Properties.ValueMember = "Key";
                lookup.Properties.NullText = "";
                lookup.Properties.ShowHeader = false;
                lookup.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
                // Caps the visible drop-down at ten rows, so 14 variants show ten rows and a
                // scroll bar, while 3 variants show 3.
                lookup.Properties.DropDownRows = Math.Min(comboItems.Count, 10);
                lookup.Properties.Columns.Clear();
                lookup.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Value", "", 360));

                // Sadece açılır ok butonu olsun
                lookup.Properties.Buttons.Clear();
                lookup.Properties.Buttons.Add(new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.DropDown));

                // The first variant is preselected, so pressing OK straight away picks it.
                if (comboItems.Count > 0)
                    lookup.EditValue = comboItems[0].Key;

                var btnOk = new SimpleButton
                {
                    Text = LanguageManager.T("Common.OK"),
                    DialogResult = DialogResult.OK,
                    Size = new System.Drawing.Size(100, 30),
                    Location = new System.Drawing.Point(176, 140)
                };

                var btnCancel = new SimpleButton
                {
                    Text = LanguageManager.T("Common.Cancel"),
                    DialogResult = DialogResult.Cancel,
                    Size = new System.Drawing.Size(100, 30),
                    Location = new System.Drawing.Point(288, 140)
                };

                form.Controls.Add(label);
                form.Controls.Add(lookup);
                form.Controls.Add(btnOk);
                form.Controls.Add(btnCancel);

                form.AcceptButton = btnOk;
                form.CancelButton = btnCancel;

                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    var editVal = lookup.EditValue;
                    // The pattern match guards against a null or non-int EditValue. Only an int
                    // key yields a selection.
                    if (editVal is int selInt) selectedVariantId = selInt;
                }
            }

            // Cancel, or OK with no value, leaves the detail untouched.
            if (!selectedVariantId.HasValue) return;

            detail.VariantId = selectedVariantId.Value;

            // Seçilen varyantı sakla (grid'de gösterim için)
            var selectedItem = comboItems.FirstOrDefault(x => x.Key == selectedVariantId.Value);
            // Caches the display text by variant id for the grid. The default KeyValuePair has a
            // null Value, so the id text is the fallback.
            _variantDisplayCache[selectedVariantId.Value] = selectedItem.Value ?? selectedVariantId.Value.ToString();

            // Seçilen varyantın fiyatı varsa fiyatı güncelle
            var variant = variants.FirstOrDefault(v => v.ID == selectedVariantId.Value);
            // The variant price overrides the unit price only when the variant has one. Otherwise
            // the price already on the detail stays.
            if (variant != null && variant.Price.HasValue)
                detail.UnitPrice = variant.Price.Value;
        }

        /// <summary>
        /// Turns a comma-separated list of value ids into readable text joined by " / ". Ids
        /// missing from the map, or not numeric, are kept as trimmed raw text, and empty parts are
        /// dropped. With map {3:Red, 7:XL}, "3, 7,x" gives "Red / XL / x".
        /// </summary>
        private static string BuildVariantCombinationLabel(string valueCombination, Dictionary<int, string> valueMap)
        {
            if (string.IsNullOrEmpty(valueCombination)) return "";
            var valueIds = valueCombination.Split(',');
            var parts = valueIds.Select(p =>
            {
                int valId;
                return int.TryParse(p.Trim(), out valId) && valueMap.ContainsKey(valId) ? valueMap[valId] : p.Trim();
            }).Where(s => !string.IsNullOrEmpty(s)).ToList();
            return string.Join(" / ", parts);
        }

        /// <summary>Cari firma EU-3rd ise SatışVergiKurallari'deki kuralı uygular — rate, taxRuleId, invoiceText, reverseCharge</summary>
        private void ApplyEuTaxIfNeeded(OrderDetail detail)
        {
            // Needs both a selected firm and an active company. Without either, the detail keeps
            // its current VAT fields.
            if (lookUpFirmCode.SelectedId == null || MainForm.ActiveCompanyId == null) return;

            try
            {
                var taxService = new EuTaxService(MainForm.ConnectionString);
                var result = taxService.DetermineTax(
                    detail.ProductId,
                    detail.ServiceId,
                    lookUpFirmCode.SelectedId.Value,
                    MainForm.ActiveCompanyId.Value);

                detail.VatRate = result.Rate;
                // A rule id is stored only when the service found a specific rule. On fallback to
                // the default it is cleared, while the returned rate is still applied.
                detail.TaxRuleId = result.FallbackToDefault ? null : result.TaxRuleId;
                detail.InvoiceTaxText = result.InvoiceText;
                detail.IsReverseCharge = result.IsReverseCharge;
            }
            catch (Exception ex)
            {
                // Errors are handled silently, so a failed tax lookup never interrupts editing. In
                // that case the detail keeps whatever VAT fields were set before the failing step.
                AppErrorHandler.HandleSilent(ex, "OrderApplyEuTax");
            }
        }

        #region Right-Click Context Menu (Hesaplar)

        /// <summary>
        /// Builds a new menu on each right-click over a data row. Non-negative handles exclude
        /// group rows and the new-item row.
        /// </summary>
        private void GridViewDetails_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;

            var view = sender as GridView;
            if (view == null) return;

            var hitInfo = view.CalcHitInfo(e.Location);
            if (!hitInfo.InRow || hitInfo.RowHandle < 0) return;

            // Moves focus to the clicked row first, because AddAdjustmentRow works from the
            // focused row and not from the click position.
            view.FocusedRowHandle = hitInfo.RowHandle;

            var detail = view.GetRow(hitInfo.RowHandle) as OrderDetail;
            if (detail == null) return;

            bool isProductOrService = IsProductOrService(detail.ItemType);
            // A row has a parent when FindAnchorRowHandle returns a handle of zero or more. The
            // sequential entries depend only on that.
            bool hasParent = FindAnchorRowHandle(view, hitInfo.RowHandle) >= 0;

            var menu = new ContextMenuStrip();

            // ItemType 3 is a discount and 4 an expense. A plain adjustment is enabled only when
            // the clicked row is itself a product or service.
            var mnuDiscount = new ToolStripMenuItem(LanguageManager.T("Common.Discount"), SystemIcons.Information.ToBitmap(),
                (s, a) => AddAdjustmentRow(3, false))
            {
                Enabled = isProductOrService
            };

            var mnuExpense = new ToolStripMenuItem(LanguageManager.T("Common.Expense"), SystemIcons.Warning.ToBitmap(),
                (s, a) => AddAdjustmentRow(4, false))
            {
                Enabled = isProductOrService
            };

            var mnuSeqDiscount = new ToolStripMenuItem(LanguageManager.T("Common.SeqDiscount"), SystemIcons.Information.ToBitmap(),
                (s, a) => AddAdjustmentRow(3, true))
            {
                Enabled = hasParent
            };

            var mnuSeqExpense = new ToolStripMenuItem(LanguageManager.T("Common.SeqExpense"), SystemIcons.Warning.ToBitmap(),
                (s, a) => AddAdjustmentRow(4, true))
            {
                Enabled = hasParent
            };

            menu.Items.Add(mnuDiscount);
            menu.Items.Add(mnuExpense);
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(mnuSeqDiscount);
            menu.Items.Add(mnuSeqExpense);
            menu.Show(gridControlDetails, e.Location);
        }

        /// <summary>
        /// Inserts one plain adjustment directly under the anchor item, or one or more sequential
        /// ones after the anchor's last adjustment. Line numbers, the grid and totals are then
        /// refreshed in that order.
        /// </summary>
        private void AddAdjustmentRow(int itemType, bool sequential)
        {
            var view = gridControlDetails.MainView as GridView;
            if (view == null || view.FocusedRowHandle < 0) return;

            int anchorHandle = FindAnchorRowHandle(view, view.FocusedRowHandle);
            if (anchorHandle < 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Common.AdjustmentOnlyUnderItem"));
                return;
            }

            // A plain adjustment must be added from the anchor row itself. Sequential ones may
            // start from any row under it.
            if (!sequential && view.FocusedRowHandle != anchorHandle)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Common.AdjustmentSelectMainRow"));
                return;
            }

            // Row handles are used as list indexes, which assumes grid order matches detailsList
            // order. For example, anchor 2 gives index 3, and a sequential insert whose last
            // adjustment is at 5 gives 6. The result is clamped to Count so the insert cannot go
            // past the end.
            int insertIndex = (sequential ? FindLastAdjustmentHandle(view, anchorHandle) : anchorHandle) + 1;
            insertIndex = Math.Min(insertIndex, detailsList.Count);
            List<SequentialAdjustmentValue> adjustmentValues = new List<SequentialAdjustmentValue>();

            if (sequential)
            {
                string title = itemType == 3
                    ? LanguageManager.T("Common.SeqDiscount")
                    : LanguageManager.T("Common.SeqExpense");
                adjustmentValues = SequentialAdjustmentInputDialog.ShowValues(this, title);
                // A cancelled or empty input dialog adds nothing.
                if (adjustmentValues == null || adjustmentValues.Count == 0) return;
            }
            else
            {
                // A plain adjustment starts as a single row with zero rate and zero amount, which
                // the user fills in later.
                adjustmentValues.Add(new SequentialAdjustmentValue { Rate = 0m, Amount = 0m });
            }

            foreach (SequentialAdjustmentValue item in adjustmentValues)
            {
                // Adjustment rows keep the rate in Quantity and the amount in UnitPrice, with zero
                // VAT and nothing shipped.
                var adjustmentDetail = new OrderDetail
                {
                    ItemType = itemType,
                    Quantity = item.Rate,
                    ShippedQuantity = 0m,
                    UnitPrice = item.Amount,
                    VatRate = 0m,
                    Description = itemType == 3 ? LanguageManager.T("Common.Discount") : LanguageManager.T("Common.Expense")
                };

                detailsList.Insert(insertIndex, adjustmentDetail);
                // Advancing the index keeps several sequential values in the order they were
                // entered.
                insertIndex++;
            }

            // Renumbering comes before the refresh, so the grid shows consistent line numbers.
            ReorderLineNumbers();
            gridControlDetails.RefreshDataSource();
            // insertIndex now points one past the last inserted row, so focus lands on that row.
            // For example, inserting two rows at 6 leaves the index at 8 and focuses 7.
            view.FocusedRowHandle = Math.Max(0, insertIndex - 1);
            CalculateTotals();
        }

        #endregion
    }
}
