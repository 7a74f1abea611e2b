/*
 * Fills a waybill grid row when the user picks a product or service. The pick can come from a
 * selection dialog (button, F3, Enter or F4) or from a code or name typed into the cell and
 * matched during validation. Each path opens its own SuiteDbContext and hands the entity to
 * FillDetailFromProduct or FillDetailFromService. These set the item type, IDs, price, unit and
 * display caches, then apply the EU VAT rule for the selected firm. For products they may also
 * show a modal variant dialog, whose price overrides the product price set just before. The
 * focused grid row is then refreshed so the grid shows the new values.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using WelroRex.Controls.Lookup;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Services;

namespace WelroRex.Forms
{
    /// <summary>İrsaliye (Platin) giriş formu — ProcessFormBase paterni</summary>
    public partial class WaybillProcessForm : BaseProcessForm
    {
        /// <summary>Ürün seçildiğinde ilgili alanları otomatik doldur</summary>
        private void FillDetailFromProduct(WaybillDetail detail, Product product, SuiteDbContext context)
        {
            // Type 1 marks a product row; clearing ServiceId keeps a row that was previously a
            // service from holding both IDs.
            detail.ItemType = 1;
            detail.ProductId = product.ID;
            detail.ServiceId = null;
            // With no product price, UnitPrice keeps whatever the row already had, such as 0 from
            // a new row or the price of a previously chosen item.
            if (product.Price.HasValue)
                detail.UnitPrice = product.Price.Value;
            // Stores the product's code and name under its ID; choosing the same product again
            // overwrites the entry.
            _productDisplayCache[product.ID] = new ProductDisplayInfo { Code = product.Code, Name = product.Name };
            CacheProductTrackingType(product);

            // Only active unit links count, projected to the two fields the choice below needs.
            var productUnits = context.productUnits
                .Where(x => x.ProductId == product.ID && x.IsActive)
                .Select(x => new { x.UnitId, x.IsBaseUnit })
                .ToList();

            // Unit choice: exactly one active unit is used as is; with several, the one flagged as
            // base wins, else the first returned; with none, the product's unit text is matched by
            // name among active units.
            if (productUnits.Count == 1)
            {
                detail.Unit = productUnits[0].UnitId;
            }
            else if (productUnits.Count > 1)
            {
                var baseUnit = productUnits.FirstOrDefault(x => x.IsBaseUnit);
                detail.Unit = (baseUnit ?? productUnits[0]).UnitId;
            }
            else if (!string.IsNullOrEmpty(product.Unit))
            {
                var unitId = context.units
                    .Where(u => u.Name == product.Unit && u.IsActive)
                    .Select(u => u.ID)
                    .FirstOrDefault();
                // FirstOrDefault on an int projection yields 0 when no unit matches, so the row's
                // unit is left unchanged in that case.
                if (unitId > 0)
                    detail.Unit = unitId;
            }

            // EU VAT kuralını uygula
            ApplyEuTaxIfNeeded(detail);

            // Varyantlı ürün ise varyant seçimi yaptır
            AskVariantIfNeeded(detail, product, context);
        }

        /// <summary>Servis seçildiğinde ilgili alanları otomatik doldur</summary>
        private void FillDetailFromService(WaybillDetail detail, Service service, SuiteDbContext context)
        {
            detail.ItemType = 2; // Hizmet
            // Clearing ProductId stops a former product row from keeping its product link.
            detail.ProductId = null;
            detail.ServiceId = service.ID;
            if (service.Price.HasValue)
                detail.UnitPrice = service.Price.Value;
            // Without a service unit, the row keeps its previous unit.
            if (service.UnitId.HasValue)
                detail.Unit = service.UnitId.Value;
            _serviceDisplayCache[service.ID] = new ProductDisplayInfo { Code = service.Code, Name = service.Name };

            // EU VAT kuralını uygula
            ApplyEuTaxIfNeeded(detail);
        }

        /// <summary>
        /// The line number is one past the highest existing LineNr, not the row count. For example,
        /// rows numbered 1, 2 and 5 give 6, and an empty list gives 1; gaps left by deleted rows
        /// are not reused.
        /// </summary>
        private WaybillDetail CreateNewDetailRow(int currentCount)
        {
            int lineNr = detailsList.Count > 0 ? detailsList.Max(d => d.LineNr) + 1 : 1;
            return new WaybillDetail
            {
                LineNr = lineNr,
                ItemType = 1,
                Quantity = 1,
                VatRate = ParameterHelper.GetDefaultVatRate(),
                UnitPrice = 0
            };
        }

        /// <summary>
        /// The event args are never read, which lets RepoButtonEdit_KeyDown call this handler with
        /// null.
        /// </summary>
        private void RepoButtonEdit_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            var view = gridControlDetails.MainView as GridView;
            if (view == null) return;

            // CreateNewDetailRow is passed in as the factory for any row this call needs to
            // create.
            GridHelper.EnsureRealRow(gridControlDetails, view, detailsList, i => CreateNewDetailRow(i));
            var detail = view.GetFocusedRow() as WaybillDetail;
            if (detail == null) return;

            // Adjustment satırlarında ürün seçimi YASAK
            if (IsAdjustment(detail.ItemType))
            {
                // Adjustment rows may not carry a product or service, so the user is warned and no
                // dialog opens.
                BravatixMessageBox.ShowWarning(LanguageManager.T("Common.AdjustmentNoItemSelect"));
                return;
            }

            // Event içinden modal açmak için editörü kapat
            view.CloseEditor();

            // The dialog is disposed when the using block ends, whether or not the user confirmed.
            using (var productSelectForm = new ProductListForSelect())
            {
                // Any item type other than 2 opens the dialog restricted to products.
                int forcedType = (detail.ItemType == 2) ? 2 : 1; // 2=Hizmet, 1=Ürün
                productSelectForm.ForcedItemType = forcedType;
                productSelectForm.StartPosition = FormStartPosition.CenterParent;
                productSelectForm.Text = LanguageManager.T("Common.ItemSelect");

                // Anything but OK leaves the row untouched.
                if (productSelectForm.ShowDialog(this) == DialogResult.OK)
                {
                    using (var context = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        // The service branch runs only when the dialog reports type 2 and a
                        // service ID; otherwise a product ID, if any, is used.
                        if (productSelectForm.SelectedItemType == 2 && productSelectForm.SelectedServiceId.HasValue)
                        {
                            // The lookup is limited to the active company, so an ID from another
                            // company finds nothing and changes nothing.
                            var service = context.services.FirstOrDefault(s => s.ID == productSelectForm.SelectedServiceId.Value && s.CompanyId == MainForm.ActiveCompanyId);
                            if (service != null)
                            {
                                FillDetailFromService(detail, service, context);
                                // RefreshRow redraws the focused row; UpdateCurrentRow then
                                // commits its edited values.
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
                                // Only the product paths reload the unit list, since services take
                                // their unit directly from the service record.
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
            // Every key press in the editor is logged, not just the ones handled below.
            LogEvent($"RepoButtonEdit_KeyDown Key={e.KeyCode}");

            // F3, Enter veya F4 tuşlarına basıldığında RepoButtonEdit_ButtonClick metodunu çağır
            if (e.KeyCode == Keys.F3 || e.KeyCode == Keys.Return || e.KeyCode == Keys.F4)
            {
                // Null args are safe here because the click handler does not use them.
                RepoButtonEdit_ButtonClick(sender, null);
                // Marking the key handled keeps the editor from processing it further.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Exact code match within the active company; services must also have Status true. With no
        /// match, nothing changes, e.Cancel is never set, and validation passes with the typed text
        /// left in place.
        /// </summary>
        private void RepoButtonEditCode_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var btnEdit = sender as DevExpress.XtraEditors.ButtonEdit;
            if (btnEdit == null) return;

            // The text is trimmed before the lookup, so "  A100 " searches for "A100".
            string productCode = btnEdit.Text?.Trim();
            if (string.IsNullOrEmpty(productCode))
                return; // Boş değer kontrolünü Validator bileşenlerine bırak

            // Grid'deki mevcut satırı al
            var view = gridControlDetails.MainView as GridView;
            if (view == null) return;

            var detail = view.GetFocusedRow() as WaybillDetail;
            if (detail == null) return;

            // Adjustment rows skip the lookup entirely.
            if (IsAdjustment(detail.ItemType)) return;

            // Whether to search products or services follows the row's current type, not what was
            // typed.
            int itemType = (detail.ItemType == 2) ? 2 : 1;

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                if (itemType == 1)
                {
                    var product = context.products.FirstOrDefault(p => p.Code == productCode && p.CompanyId == MainForm.ActiveCompanyId);
                    if (product != null)
                    {
                        FillDetailFromProduct(detail, product, context);
                        LoadProductUnits(product.ID);
                        view.RefreshRow(view.FocusedRowHandle);
                        return;
                    }
                }
                else
                {
                    var service = context.services.FirstOrDefault(s => s.Code == productCode && s.Status && s.CompanyId == MainForm.ActiveCompanyId);
                    if (service != null)
                    {
                        FillDetailFromService(detail, service, context);
                        view.RefreshRow(view.FocusedRowHandle);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The typed name is matched exactly within the active company. On a miss, a selection
        /// dialog opens pre-filtered by that name; cancelling it sets e.Cancel so focus stays in
        /// the cell.
        /// </summary>
        private void RepoButtonEditName_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var btnEdit = sender as DevExpress.XtraEditors.ButtonEdit;
            if (btnEdit == null) return;

            string productName = btnEdit.Text?.Trim();

            var view = gridControlDetails.MainView as GridView;
            if (view == null) return;
            var detail = view.GetFocusedRow() as WaybillDetail;
            if (detail == null) return;

            if (IsAdjustment(detail.ItemType))
            {
                return;
            }

            // An empty or whitespace name skips all lookups, and validation passes.
            if (!string.IsNullOrEmpty(productName))
            {
                int itemType = (detail.ItemType == 2) ? 2 : 1;

                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    if (itemType == 1)
                    {
                        // When several products share the name, whichever row the query returns
                        // first is used.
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

                    // The editor is closed and pending window messages are processed before the
                    // modal dialog opens inside this Validating handler.
                    view.CloseEditor();
                    Application.DoEvents();

                    // The title joins the select caption, the quoted name and the not-found text.
                    using (var productSelectForm = new ProductListForSelect())
                    {
                        productSelectForm.ForcedItemType = itemType;
                        productSelectForm.SearchText = productName;
                        productSelectForm.StartPosition = FormStartPosition.CenterParent;
                        productSelectForm.Text = LanguageManager.T("Common.ItemSelect") + " - '" + productName + "' " + LanguageManager.T("Common.NotFound");

                        if (productSelectForm.ShowDialog(this) == DialogResult.OK)
                        {
                            // The chosen item is read through a second context opened inside the
                            // first.
                            using (var ctx2 = new SuiteDbContext(MainForm.ConnectionString))
                            {
                                if (productSelectForm.SelectedItemType == 2 && productSelectForm.SelectedServiceId.HasValue)
                                {
                                    var service = ctx2.services.Find(productSelectForm.SelectedServiceId.Value);
                                    if (service != null)
                                    {
                                        FillDetailFromService(detail, service, ctx2);
                                        view.RefreshRow(view.FocusedRowHandle);
                                        view.UpdateCurrentRow();
                                    }
                                }
                                else if (productSelectForm.SelectedProductId.HasValue)
                                {
                                    var product = ctx2.products.Find(productSelectForm.SelectedProductId.Value);
                                    if (product != null)
                                    {
                                        FillDetailFromProduct(detail, product, ctx2);
                                        LoadProductUnits(product.ID);
                                        view.RefreshRow(view.FocusedRowHandle);
                                        view.UpdateCurrentRow();
                                    }
                                }
                            }
                            // Confirming lets validation pass even if the chosen item was not
                            // found and the row stayed unchanged.
                            e.Cancel = false;
                        }
                        else
                        {
                            // Cancelling keeps validation failed, so the user stays in the cell
                            // with the typed name.
                            e.Cancel = true;
                        }
                    }
                }
            }
        }

        // ───── Varyant Seçimi ─────

        /// <summary>Ürün grubu/varyantı varsa kullanıcıya varyant seçimi yaptırır ve detail'e ekler</summary>
        private void AskVariantIfNeeded(WaybillDetail detail, Product product, SuiteDbContext context)
        {
            // Products without variants skip the dialog, keeping the product price.
            if (!product.HasVariants) return;

            var variants = context.productVariants
                .Where(v => v.ProductId == product.ID && v.IsActive)
                .OrderBy(v => v.Code)
                .ToList();

            // A product flagged for variants but with no active ones also skips the dialog.
            if (variants.Count == 0) return;

            // Gruplar ve grup değerlerini map için yükle
            var groupIds = context.productVariantGroups
                .Where(g => g.ProductId == product.ID)
                .Select(g => g.ID)
                .ToList();
            // With no groups the map stays empty, and labels fall back to the raw IDs from the
            // combination string.
            Dictionary<int, string> valueMap = new Dictionary<int, string>();
            if (groupIds.Count > 0)
            {
                valueMap = context.productVariantGroupValues
                    .Where(gv => groupIds.Contains(gv.GroupId))
                    .ToDictionary(gv => gv.ID, gv => gv.Value);
            }

            // Varyantları göster: "Code — Kombinasyon" (tek liste)
            var displayList = variants.Select(v =>
            {
                // Display text joins code and label with a dash. For example, code "TS-01" and
                // combination "1,3" with map {1:"Red",3:"L"} give "TS-01  —  Red / L". With no
                // code the text is the label alone; with no label it is the code alone.
                string combinationLabel = BuildVariantCombinationLabel(v.ValueCombination, valueMap);
                string displayText = string.IsNullOrEmpty(v.Code)
                    ? combinationLabel
                    : (string.IsNullOrEmpty(combinationLabel) ? v.Code : $"{v.Code}  —  {combinationLabel}");
                return new KeyValuePair<int, string>(v.ID, displayText);
            }).ToList();

            // Stays null when the dialog is cancelled or nothing valid is picked.
            int? selectedVariantId = null;
            using (var dialog = new XtraForm())
            {
                dialog.Text = "Varyant Seçimi";
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.MinimizeBox = false;
                dialog.MaximizeBox = false;
                dialog.ShowInTaskbar = false;
                dialog.ClientSize = new Size(400, 180);

                var lblInfo = new LabelControl
                {
                    Text = $"'{product.Name}' için varyant seçin:",
                    Location = new Point(12, 12),
                    AutoSizeMode = LabelAutoSizeMode.Vertical,
                    Size = new Size(376, 20)
                };

                var lookUp = new LookUpEdit();
                lookUp.Location = new Point(12, 38);
                lookUp.Size = new Size(376, 24);
                lookUp.Properties.DataSource = displayList;
                lookUp.Properties.DisplayMember = "Value";
                lookUp.Properties.ValueMember = "Key";
                lookUp.Properties.NullText = "";
                lookUp.Properties.ShowHeader = false;
                lookUp.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
                // The drop-down shows at most 10 rows; for example, 25 variants show 10 with
                // scrolling.
                lookUp.Properties.DropDownRows = Math.Min(displayList.Count, 10);
                lookUp.Properties.Columns.Clear();
                // A single unnamed column holds the display text, and only the combo button
                // remains.
                lookUp.Properties.Columns.Add(new LookUpColumnInfo("Value", "", 360));
                lookUp.Properties.Buttons.Clear();
                lookUp.Properties.Buttons.Add(new EditorButton(ButtonPredefines.Combo));

                // The first variant is preselected, so pressing OK without opening the list picks
                // it.
                if (displayList.Count > 0)
                    lookUp.EditValue = displayList[0].Key;

                // The buttons sit side by side at the bottom right of the 400-wide dialog.
                var btnOk = new SimpleButton { Text = LanguageManager.T("Common.OK"), DialogResult = DialogResult.OK, Size = new Size(100, 30), Location = new Point(176, displayList.Count > 0 ? 140 : 110) };
                var btnCancel = new SimpleButton { Text = LanguageManager.T("Common.Cancel"), DialogResult = DialogResult.Cancel, Size = new Size(100, 30), Location = new Point(288, displayList.Count > 0 ? 140 : 110) };

                dialog.Controls.Add(lblInfo);
                dialog.Controls.Add(lookUp);
                dialog.Controls.Add(btnOk);
                dialog.Controls.Add(btnCancel);
                // Enter confirms and Escape cancels through the accept and cancel buttons.
                dialog.AcceptButton = btnOk;
                dialog.CancelButton = btnCancel;

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    var selected = lookUp.EditValue;
                    // Keys are ints, so a chosen item matches this pattern; a null EditValue does
                    // not.
                    if (selected is int selectedId)
                        selectedVariantId = selectedId;
                }
            }

            // On cancel, VariantId stays as it was and the price stays from the product.
            if (selectedVariantId == null) return;

            detail.VariantId = selectedVariantId;

            // Cache dolduralım — grid'de "Val1 / Val2" gösterilsin
            var selectedDisplay = displayList.FirstOrDefault(x => x.Key == selectedVariantId.Value);
            // If no display entry matched, the default pair's null Value makes the cache fall back
            // to the ID as text.
            _variantDisplayCache[selectedVariantId.Value] = selectedDisplay.Value ?? selectedVariantId.Value.ToString();

            // Varyant bazlı fiyatı öncelik ver
            var selectedVariant = variants.FirstOrDefault(v => v.ID == selectedVariantId.Value);
            if (selectedVariant != null)
            {
                // A variant price overrides the product price set earlier; without one, the
                // product price stays.
                if (selectedVariant.Price.HasValue)
                    detail.UnitPrice = selectedVariant.Price.Value;
            }
        }

        /// <summary>"1,3" gibi ID listesini "Val1 / Val3" biçimine çevirir</summary>
        private static string BuildVariantCombinationLabel(string valueCombination, Dictionary<int, string> valueMap)
        {
            // A null or empty combination yields an empty label.
            if (string.IsNullOrEmpty(valueCombination)) return "";

            // Each comma part is trimmed and mapped to its value when it parses as a known ID;
            // otherwise the raw text is kept, and empty parts are dropped. For example, "1, 3,,x"
            // with map {1:"Red"} becomes "Red / 3 / x".
            var parts = valueCombination
                .Split(',')
                .Select(p => p.Trim())
                .Select(p => int.TryParse(p, out var id) && valueMap.ContainsKey(id) ? valueMap[id] : p)
                .Where(s => !string.IsNullOrEmpty(s));
            return string.Join(" / ", parts);
        }

        // ───── EU VAT Kuralı Uygulama ─────

        /// <summary>Cari ülkesine göre EU VAT kuralını uygular</summary>
        private void ApplyEuTaxIfNeeded(WaybillDetail detail)
        {
            // Without a selected firm or an active company, the row keeps its existing VAT rate,
            // such as the default from CreateNewDetailRow.
            if (!lookUpFirmCode.SelectedId.HasValue || !MainForm.ActiveCompanyId.HasValue) return;

            try
            {
                // A new tax service is created for every call.
                var eu = new EuTaxService(MainForm.ConnectionString);
                var taxResult = eu.DetermineTax(detail.ProductId, detail.ServiceId, lookUpFirmCode.SelectedId.Value, MainForm.ActiveCompanyId.Value);
                detail.VatRate = taxResult.Rate;
                // When the result falls back to the default rate, no tax rule ID is stored.
                detail.TaxRuleId = taxResult.FallbackToDefault ? (int?)null : taxResult.TaxRuleId;
                detail.InvoiceTaxText = taxResult.InvoiceText;
                detail.IsReverseCharge = taxResult.IsReverseCharge;
            }
            catch (Exception ex)
            {
                // Errors are handled silently. If DetermineTax throws, none of the four tax fields
                // are changed.
                AppErrorHandler.HandleSilent(ex, "WaybillApplyEuTax");
            }
        }
    }
}
