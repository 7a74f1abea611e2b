/*
 * Handles the invoice detail grid: turning a typed product or service name into a line, removing
 * lines, choosing a product variant, applying EU tax results to lines, and the right-click menu
 * for adding discount and expense rows. Name validation first looks for an exact match in the
 * active company. Failing that, it opens a selection dialog, and either path fills the focused
 * InvoiceDetail through FillDetailFromProduct or FillDetailFromService before refreshing the row.
 * AskVariantIfNeeded builds its own modal lookup form from the product's active variants, using
 * BuildVariantCombinationLabel to turn value-id combinations into text, and records the choice in
 * _variantDisplayCache. Both tax methods need a selected firm and an active company and write the
 * EuTaxService result into the same four detail fields; the bulk version then refreshes the grid
 * and recomputes totals.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Core.Models;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex.Forms
{
    public partial class InvoiceProcessForm
    {
        /// <summary>
        /// Runs when the name cell editor is validated. An empty or whitespace-only entry passes
        /// without any lookup. Otherwise the trimmed text is matched exactly against names in the
        /// active company, and e.Cancel is set to true only when the fallback selection dialog is
        /// closed without OK.
        /// </summary>
        private void RepoButtonEditName_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DevExpress.XtraEditors.ButtonEdit btnEdit = sender as DevExpress.XtraEditors.ButtonEdit;
            LogEvent("RepoButtonEditName_Validating Text=" + (btnEdit?.Text));
            // A missing editor, view or focused InvoiceDetail ends validation silently and leaves
            // e.Cancel untouched.
            if (btnEdit == null) return;

            string productName = btnEdit.Text?.Trim();
            DevExpress.XtraGrid.Views.Grid.GridView grid = gridControlDetails.MainView as DevExpress.XtraGrid.Views.Grid.GridView;
            if (grid == null) return;

            InvoiceDetail focusedDetail = grid.GetFocusedRow() as InvoiceDetail;
            if (focusedDetail == null) return;

            // Düzeltme kalemlerinde isim girişi devre dışı
            if (IsAdjustment(focusedDetail.ItemType))
            {
                return;
            }

            if (!string.IsNullOrEmpty(productName))
            {
                // 1 = ürün, 2 = hizmet
                int itemType = focusedDetail.ItemType == 2 ? 2 : 1;
                // Any ItemType other than 2 is searched as a product, so a line of type 1 or with
                // an unset type looks in products. The context stays open for the whole lookup and
                // is passed into the fill helpers, so they run while it is still usable.
                using (SuiteDbContext context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // 1) Tam eşleşme: mevcut satır tipine göre ürün veya hizmet ara
                    if (itemType == 1)
                    {
                        // The match uses the exact trimmed text plus the active company; it is not
                        // a partial or prefix search, so "Bolt" does not find "Bolt M8".
                        Product product = context.products.FirstOrDefault(p => p.Name == productName && p.CompanyId == MainForm.ActiveCompanyId);
                        if (product != null)
                        {
                            FillDetailFromProduct(focusedDetail, product, context);
                            // Unit choices are reloaded for the matched product after the line is
                            // filled. The row is then redrawn and committed so the grid shows the
                            // new values.
                            LoadProductUnits(product.ID);
                            grid.RefreshRow(grid.FocusedRowHandle);
                            grid.UpdateCurrentRow();
                            return;
                        }
                    }
                    else
                    {
                        // A service must also have Status set to be matched; products have no such
                        // filter here.
                        Service svc = context.services.FirstOrDefault(s => s.Name == productName && s.Status && s.CompanyId == MainForm.ActiveCompanyId);
                        if (svc != null)
                        {
                            FillDetailFromService(focusedDetail, svc, context);
                            grid.RefreshRow(grid.FocusedRowHandle);
                            grid.UpdateCurrentRow();
                            return;
                        }
                    }

                    // 2) Eşleşme bulunamadı → tipe göre arama formu açılsın
                    InvoiceDetail capturedDetail = focusedDetail;
                    // The focused line and view are kept in locals and used after the modal dialog
                    // returns, so the dialog's choice is written to this same line.
                    DevExpress.XtraGrid.Views.Grid.GridView capturedGrid = grid;
                    grid.CloseEditor();
                    Application.DoEvents();

                    ProductListForSelect form = new ProductListForSelect();
                    // The dialog is limited to the line's item type and prefilled with the typed
                    // text, and its caption repeats that text.
                    form.ForcedItemType = itemType;
                    form.SearchText = productName;
                    form.StartPosition = FormStartPosition.CenterParent;
                    form.Text = LanguageManager.T("Form.Invoice.ItemSelection") + " - '" + productName + "' " + LanguageManager.T("Form.Invoice.NotFoundSuffix");
                    DialogResult result = form.ShowDialog(this);

                    // OK always clears e.Cancel. This holds even when the dialog returned no id or
                    // the id finds no record, in which case the line keeps its earlier values.
                    if (result == DialogResult.OK)
                    {
                        // The chosen record is loaded by primary key through a second context
                        // opened only for the dialog result.
                        using (SuiteDbContext dialogContext = new SuiteDbContext(MainForm.ConnectionString))
                        {
                            // A service is taken only when the dialog reports type 2 together with
                            // a service id. Any other OK result falls through to the product id,
                            // if one is set.
                            if (form.SelectedItemType == 2 && form.SelectedServiceId.HasValue)
                            {
                                Service svc = dialogContext.services.Find(form.SelectedServiceId.Value);
                                if (svc != null)
                                {
                                    FillDetailFromService(capturedDetail, svc, dialogContext);
                                    capturedGrid.RefreshRow(capturedGrid.FocusedRowHandle);
                                    capturedGrid.UpdateCurrentRow();
                                }
                            }
                            else if (form.SelectedProductId.HasValue)
                            {
                                Product product = dialogContext.products.Find(form.SelectedProductId.Value);
                                if (product != null)
                                {
                                    FillDetailFromProduct(capturedDetail, product, dialogContext);
                                    LoadProductUnits(product.ID);
                                    capturedGrid.RefreshRow(capturedGrid.FocusedRowHandle);
                                    capturedGrid.UpdateCurrentRow();
                                }
                            }
                        }
                        e.Cancel = false;
                    }
                    else
                    {
                        // Closing the dialog without OK sets e.Cancel, which marks this validation
                        // as failed.
                        e.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the focused line from detailsList. Negative row handles, which DevExpress uses
        /// for group and new-item rows, are skipped, as is a row that is not an InvoiceDetail.
        /// </summary>
        private void btnRemoveDetail_Click(object sender, EventArgs e)
        {
            DevExpress.XtraGrid.Views.Grid.GridView grid = gridControlDetails.MainView as DevExpress.XtraGrid.Views.Grid.GridView;
            if (grid == null) return;

            int rowHandle = grid.FocusedRowHandle;
            if (rowHandle >= 0)
            {
                InvoiceDetail detail = grid.GetRow(rowHandle) as InvoiceDetail;
                if (detail != null)
                {
                    detailsList.Remove(detail);
                }
            }
        }

        private void btnAddDetail_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Ürünün varyantları varsa kullanıcıya seçim ekranı gösterir.
        /// Ürün kartında HasVariants=false ama DB'de varyant kaydı varsa kullanıcıya uyarır.
        /// </summary>
        private void AskVariantIfNeeded(InvoiceDetail detail, Product product, SuiteDbContext context)
        {
            // A product without HasVariants is never offered a choice. The database is still
            // queried for active variants, but only to warn when the flag and the variant records
            // disagree; either way the line is left without a variant.
            if (!product.HasVariants)
            {
                // Ürün kartı sync edilmemiş olabilir — DB'de aktif varyant var mı kontrol et
                bool hasDbVariants = context.productVariants.Any(v => v.ProductId == product.ID && v.IsActive);
                if (hasDbVariants)
                {
                    // Sync edilmemiş durum: kullanıcıyı bilgilendir ama seçim yaptırma
                    XtraMessageBox.Show(
                        "'" + product.Name + "' ürününe varyantlar tanımlanmış ancak ürün kartında 'Varyant Kullan' seçeneği işaretli değil.\n\n" +
                        "Ürün varyant seçimi yapılmadan eklendi. Ürün kartını kontrol edin.",
                        "Varyant Uyarısı",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return;
            }

            // Only active variants are listed, sorted by Code. The first one in this order becomes
            // the preselected entry in the dialog.
            List<ProductVariant> variants = context.productVariants
                .Where(v => v.ProductId == product.ID && v.IsActive)
                .OrderBy(v => v.Code)
                .ToList();

            // A product flagged for variants but with no active ones returns without a dialog,
            // leaving VariantId unchanged.
            if (variants.Count == 0)
            {
                return; // Aktif varyant yok, varsayılan ile devam
            }

            // Varyant değer etiketlerini önceden yükle (ör: "Tam-Tam", "4/5-3/5")
            List<int> groupIds = context.productVariantGroups
                .Where(g => g.ProductId == product.ID)
                .Select(g => g.ID)
                .ToList();

            // valueMap maps each group value id to its text across all variant groups of this
            // product. With no groups it stays empty, and combination parts are then shown as
            // their raw ids.
            Dictionary<int, string> valueMap = new Dictionary<int, string>();
            if (groupIds.Count > 0)
            {
                // ToDictionary throws on a repeated ID, so each value ID must appear only once in
                // this result.
                valueMap = context.productVariantGroupValues
                    .Where(gv => groupIds.Contains(gv.GroupId))
                    .ToDictionary(gv => gv.ID, gv => gv.Value);
            }

            // Lookup DataSource: Kod + Varyant Etiket birleşik görünüm
            List<KeyValuePair<int, string>> lookupData = variants.Select(v =>
            {
                string combinationLabel = BuildVariantCombinationLabel(v.ValueCombination, valueMap);
                // Code and the combination label are joined with a spaced dash when both exist;
                // otherwise whichever one is non-empty is used. For example, code "A1" with
                // combination "5,7", where 5 maps to X and 7 to Y, gives "A1  —  X / Y"; with no
                // code it gives "X / Y", and with neither it gives an empty string.
                string displayText = string.IsNullOrEmpty(v.Code)
                    ? combinationLabel
                    : string.IsNullOrEmpty(combinationLabel)
                        ? v.Code
                        : v.Code + "  —  " + combinationLabel;
                return new KeyValuePair<int, string>(v.ID, displayText);
            }).ToList();

            // Form oluştur
            int? selectedVariantId = null;
            // The dialog is built in code and disposed by the using block; only the chosen id is
            // carried out of it.
            using (XtraForm varForm = new XtraForm())
            {
                varForm.Text = LanguageManager.T("Form.Invoice.VariantSelection");
                varForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                varForm.StartPosition = FormStartPosition.CenterParent;
                varForm.MinimizeBox = false;
                varForm.MaximizeBox = false;
                varForm.ShowInTaskbar = false;
                // The dialog borrows the icon of the form that contains this control, or gets none
                // if there is no such form.
                varForm.Icon = FindForm()?.Icon;
                varForm.ClientSize = new Size(480, 220);

                // Header paneli — mavi
                PanelControl headerPnl = new PanelControl();
                headerPnl.Location = new Point(0, 0);
                headerPnl.Size = new Size(480, 58);
                headerPnl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                headerPnl.BorderStyle = BorderStyles.NoBorder;
                headerPnl.Appearance.BackColor = Color.FromArgb(37, 99, 201);
                headerPnl.Appearance.Options.UseBackColor = true;

                LabelControl lblTitle = new LabelControl
                {
                    AutoSizeMode = LabelAutoSizeMode.None,
                    Text = LanguageManager.T("Form.Invoice.VariantSelection"),
                    Location = new Point(16, 9),
                    Size = new Size(448, 20)
                };
                lblTitle.Appearance.ForeColor = Color.White;
                lblTitle.Appearance.Font = new Font("Tahoma", 11F, FontStyle.Bold);
                lblTitle.Appearance.Options.UseFont = true;
                lblTitle.Appearance.Options.UseForeColor = true;

                LabelControl lblProduct = new LabelControl
                {
                    AutoSizeMode = LabelAutoSizeMode.None,
                    Text = product.Name,
                    Location = new Point(17, 32),
                    Size = new Size(448, 18)
                };
                lblProduct.Appearance.ForeColor = Color.FromArgb(180, 210, 255);
                lblProduct.Appearance.Font = new Font("Tahoma", 8.5F);
                lblProduct.Appearance.Options.UseFont = true;
                lblProduct.Appearance.Options.UseForeColor = true;

                headerPnl.Controls.Add(lblTitle);
                headerPnl.Controls.Add(lblProduct);

                // "Varyant Seçiniz:" başlık etiketi
                LabelControl lblSelect = new LabelControl
                {
                    AutoSizeMode = LabelAutoSizeMode.None,
                    Text = LanguageManager.T("Form.Invoice.VariantSelection"),
                    Location = new Point(16, 70),
                    Size = new Size(448, 18)
                };
                lblSelect.Appearance.Font = new Font("Tahoma", 8.5F);
                lblSelect.Appearance.Options.UseFont = true;

                // Lookup — tam genişlik, Kod - Varyant bilgisi tek sütunda
                LookUpEdit cmbVariant = new LookUpEdit();
                cmbVariant.Location = new Point(16, 92);
                cmbVariant.Size = new Size(448, 24);
                cmbVariant.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                cmbVariant.Properties.DataSource = lookupData;
                cmbVariant.Properties.DisplayMember = "Value";
                cmbVariant.Properties.ValueMember = "Key";
                cmbVariant.Properties.NullText = "";
                cmbVariant.Properties.ShowHeader = false;
                cmbVariant.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
                // The drop-down shows one row per variant, capped at 10, in a single header-less
                // column of display text keyed by variant id.
                cmbVariant.Properties.DropDownRows = Math.Min(lookupData.Count, 10);

                cmbVariant.Properties.Columns.Clear();
                cmbVariant.Properties.Columns.Add(
                    new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Value", "", 360));

                cmbVariant.Properties.Buttons.Clear();
                cmbVariant.Properties.Buttons.Add(new EditorButton(ButtonPredefines.Combo));

                if (lookupData.Count > 0)
                {
                    // The first variant is preselected, so pressing OK without touching the list
                    // picks it.
                    cmbVariant.EditValue = lookupData[0].Key;
                }

                SimpleButton btnOkV = new SimpleButton { Text = LanguageManager.T("Common.OK") };
                btnOkV.DialogResult = DialogResult.OK;
                btnOkV.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                btnOkV.Size = new Size(120, 39);
                btnOkV.Location = new Point(222, 169);
                btnOkV.Appearance.BackColor = Color.FromArgb(37, 99, 201);
                btnOkV.Appearance.Font = new Font("Tahoma", 9F, FontStyle.Bold);
                btnOkV.Appearance.ForeColor = Color.White;
                btnOkV.Appearance.Options.UseBackColor = true;
                btnOkV.Appearance.Options.UseFont = true;
                btnOkV.Appearance.Options.UseForeColor = true;

                SimpleButton btnCancelV = new SimpleButton { Text = LanguageManager.T("Common.Cancel") };
                btnCancelV.DialogResult = DialogResult.Cancel;
                btnCancelV.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                btnCancelV.Size = new Size(120, 39);
                btnCancelV.Location = new Point(348, 169);
                btnCancelV.Appearance.BackColor = Color.FromArgb(220, 53, 69);
                btnCancelV.Appearance.Font = new Font("Tahoma", 9F);
                btnCancelV.Appearance.ForeColor = Color.White;
                btnCancelV.Appearance.Options.UseBackColor = true;
                btnCancelV.Appearance.Options.UseFont = true;
                btnCancelV.Appearance.Options.UseForeColor = true;

                varForm.Controls.Add(headerPnl);
                varForm.Controls.Add(lblSelect);
                varForm.Controls.Add(cmbVariant);
                varForm.Controls.Add(btnOkV);
                varForm.Controls.Add(btnCancelV);
                // Enter triggers OK and Escape triggers Cancel, through AcceptButton and
                // CancelButton.
                varForm.AcceptButton = btnOkV;
                varForm.CancelButton = btnCancelV;

                // ShowDialog blocks until the dialog closes. Closing it from the title bar returns
                // Cancel, which is handled the same way as the Cancel button.
                if (varForm.ShowDialog(this) == DialogResult.OK)
                {
                    // EditValue holds the Key of the chosen entry. If it is not a boxed int, for
                    // instance when it is null, no variant is taken.
                    object rawVariantValue = cmbVariant.EditValue;
                    if (rawVariantValue is int)
                    {
                        selectedVariantId = (int)rawVariantValue;
                    }
                }
            }

            if (!selectedVariantId.HasValue)
            {
                return; // Kullanıcı İptal → varyantsız devam
            }

            // Varyant seçildi: detail'a varyant bilgisini yaz
            detail.VariantId = selectedVariantId.Value;

            // Varyant gösterim metnini cache'e kaydet (KOD - Varyant etiketi)
            KeyValuePair<int, string> selectedItem = lookupData.FirstOrDefault(x => x.Key == selectedVariantId.Value);
            // The display cache is keyed by variant id. If the id is not in lookupData, the
            // default KeyValuePair has a null Value, and the id's own text is stored instead.
            _variantDisplayCache[selectedVariantId.Value] = selectedItem.Value ?? selectedVariantId.Value.ToString();

            ProductVariant selectedVariant = variants.FirstOrDefault(v => v.ID == selectedVariantId.Value);
            // Only a variant with a Price overwrites UnitPrice; otherwise the price already set on
            // the line is kept.
            if (selectedVariant != null)
            {
                // Varyant fiyatı varsa birim fiyatı otomatik güncelle
                if (selectedVariant.Price.HasValue)
                {
                    detail.UnitPrice = selectedVariant.Price.Value;
                }
            }
        }

        /// <summary>
        /// ValueCombination string'ini insan okunur etikete çevirir.
        /// Örnek: "5,7" → "Tam / Tam" (valueMap üzerinden)
        /// </summary>
        private static string BuildVariantCombinationLabel(string valueCombination, Dictionary<int, string> valueMap)
        {
            // Each comma-separated part that parses as an int and is a key in valueMap becomes
            // that key's text. Other parts stay as trimmed raw text, and empty parts are dropped.
            // For example, "5, 9," with valueMap {5: X} splits into "5", " 9" and "", which gives
            // "X / 9".
            if (string.IsNullOrEmpty(valueCombination))
            {
                return "";
            }
            var parts = valueCombination.Split(',')
                .Select(p =>
                {
                    int vid;
                    return (int.TryParse(p.Trim(), out vid) && valueMap.ContainsKey(vid))
                        ? valueMap[vid]
                        : p.Trim();
                })
                .Where(s => !string.IsNullOrEmpty(s))
                .ToList();
            return string.Join(" / ", parts);
        }

        /// <summary>
        /// ValueCombination string'ini ValueId listesine çevirir.
        /// Örnek: "5,7" → [5, 7]
        /// </summary>
        private static List<int> ParseVariantValueIds(string combination)
        {
            // Parts that are not valid ints, including numbers outside the int range, are dropped.
            // So "5,a,7" gives [5, 7], and null or empty input gives an empty list.
            if (string.IsNullOrEmpty(combination))
                return new List<int>();
            return combination.Split(',')
                .Select(x => x.Trim())
                .Where(x => int.TryParse(x, out _))
                .Select(int.Parse)
                .ToList();
        }

        /// <summary>
        /// Sets the tax fields of one line from EuTaxService for the selected firm and the active
        /// company; if either is missing, the line is untouched. When the result falls back to the
        /// default, TaxRuleId is cleared to null while rate, text and reverse-charge flag are still
        /// copied. Exceptions go to AppErrorHandler.HandleSilent, and if DetermineTax throws, none
        /// of the fields change.
        /// </summary>
        private void ApplyEuTaxIfNeeded(InvoiceDetail detail)
        {
            // Firma ve şirket seçilmediyse hesaplanmaz
            if (!lookUpFirmCode.SelectedId.HasValue) return;
            if (!MainForm.ActiveCompanyId.HasValue) return;

            try
            {
                var euService = new EuTaxService(MainForm.ConnectionString);
                var result = euService.DetermineTax(
                    detail.ProductId,
                    detail.ServiceId,
                    lookUpFirmCode.SelectedId.Value,
                    MainForm.ActiveCompanyId.Value);

                detail.VatRate = result.Rate;
                detail.TaxRuleId = result.FallbackToDefault ? (int?)null : result.TaxRuleId;
                detail.InvoiceTaxText = result.InvoiceText;
                detail.IsReverseCharge = result.IsReverseCharge;
            }
            catch (Exception ex) { AppErrorHandler.HandleSilent(ex, "ApplyEuTaxIfNeeded"); }
        }

        /// <summary>
        /// Applies the same tax determination to every product or service line with one
        /// EuTaxService instance, then refreshes the grid and recomputes totals; adjustment lines
        /// keep their tax fields. If a call throws partway, earlier lines keep their new values and
        /// later lines are not processed. The refresh and totals are then skipped, and the error is
        /// passed to HandleSilent.
        /// </summary>
        internal void RecalculateAllEuTax()
        {
            if (!lookUpFirmCode.SelectedId.HasValue) return;
            if (!MainForm.ActiveCompanyId.HasValue) return;

            try
            {
                var euService = new EuTaxService(MainForm.ConnectionString);
                int firmId = lookUpFirmCode.SelectedId.Value;
                int companyId = MainForm.ActiveCompanyId.Value;

                foreach (var detail in detailsList)
                {
                    // Yalnızca ürün/hizmet kalemleri işlenir
                    if (!IsProductOrService(detail.ItemType)) continue;

                    var result = euService.DetermineTax(
                        detail.ProductId,
                        detail.ServiceId,
                        firmId,
                        companyId);

                    detail.VatRate = result.Rate;
                    detail.TaxRuleId = result.FallbackToDefault ? (int?)null : result.TaxRuleId;
                    detail.InvoiceTaxText = result.InvoiceText;
                    detail.IsReverseCharge = result.IsReverseCharge;
                }

                gridControlDetails.RefreshDataSource();
                CalculateTotals();
            }
            catch (Exception ex) { AppErrorHandler.HandleSilent(ex, "RecalculateAllEuTax"); }
        }

        /// <summary>
        /// Builds a new context menu on each right-button release over a data row. Releases outside
        /// rows, or on negative row handles, show nothing, and the clicked row is made the focused
        /// row before the menu is built.
        /// </summary>
        private void GridViewDetails_MouseUp(object sender, MouseEventArgs e)
        {
            LogEvent("GridViewDetails_MouseUp Button=" + e.Button + " Location=" + e.Location);
            if (e.Button != MouseButtons.Right) return;

            DevExpress.XtraGrid.Views.Grid.GridView gridView = sender as DevExpress.XtraGrid.Views.Grid.GridView;
            if (gridView == null) return;

            DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo hitInfo = gridView.CalcHitInfo(e.Location);
            if (!hitInfo.InRow || hitInfo.RowHandle < 0)
            {
                return;
            }

            gridView.FocusedRowHandle = hitInfo.RowHandle;

            InvoiceDetail detail = gridView.GetRow(hitInfo.RowHandle) as InvoiceDetail;
            if (detail == null) return;

            // İskonto/Masraf: sadece ürün/hizmet kalemleri için aktif
            bool isProductOrSvc = IsProductOrService(detail.ItemType);

            // Kademeli (ardışık) hesaplama: üstte uygun bir iskonto/masraf olmalı
            bool hasAnchor = FindAnchorRowHandle(gridView, hitInfo.RowHandle) >= 0;

            ContextMenuStrip menu = new ContextMenuStrip();

            // 3 = iskonto, 4 = masraf
            ToolStripMenuItem mi_iskonto = new ToolStripMenuItem(
                LanguageManager.T("Form.Invoice.Discount"),
                SystemIcons.Information.ToBitmap(),
                (s, a) => AddAdjustmentRow(3, false));
            ToolStripMenuItem mi_masraf = new ToolStripMenuItem(
                LanguageManager.T("Form.Invoice.Expense"),
                SystemIcons.Warning.ToBitmap(),
                (s, a) => AddAdjustmentRow(4, false));

            // Each menu item calls AddAdjustmentRow with type 3 or 4 and a flag that is true only
            // for the sequential items.
            ToolStripMenuItem mi_iskontoK = new ToolStripMenuItem(
                LanguageManager.T("Form.Invoice.SequentialDiscount"),
                SystemIcons.Information.ToBitmap(),
                (s, a) => AddAdjustmentRow(3, true));
            ToolStripMenuItem mi_masrafK = new ToolStripMenuItem(
                LanguageManager.T("Form.Invoice.SequentialExpense"),
                SystemIcons.Warning.ToBitmap(),
                (s, a) => AddAdjustmentRow(4, true));

            // Plain discount and expense items are enabled only on product or service rows. The
            // sequential ones depend only on FindAnchorRowHandle returning a handle of 0 or more
            // for the clicked row, whatever that row's own type is.
            mi_iskonto.Enabled = isProductOrSvc;
            mi_masraf.Enabled = isProductOrSvc;
            mi_iskontoK.Enabled = hasAnchor;
            mi_masrafK.Enabled = hasAnchor;

            menu.Items.Add(mi_iskonto);
            menu.Items.Add(mi_masraf);
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(mi_iskontoK);
            menu.Items.Add(mi_masrafK);

            menu.Show(gridControlDetails, e.Location);
        }
    }
}
