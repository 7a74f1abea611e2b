/*
 * Builds product variants from option groups that the user types into an editable grid or loads
 * from a stored template. Each group holds comma-separated values. The generate handler forms
 * every combination of those values and calls SaveVariantsData and LoadVariantsData. It then reads
 * the stored groups and values back to turn each combination into a key of value IDs, and appends
 * only keys not already in _variants. The handlers share the _variantGroups and _variants binding
 * lists that feed the two grids. Generation refuses to run until the product itself has an ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;

namespace WelroRex
{
    public partial class ProductProcessForm
    {
        private void btnGenerateVariants_Click(object sender, EventArgs e)
        {
            // Stored groups are looked up by ProductId == ID later on, so an unsaved product (ID
            // 0) could not be matched to any group.
            if (ID == 0)
            {
                BravatixMessageBox.Show(LanguageManager.T("Validation.SaveFirstRequired"), LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Inline editor'daki yazıyi commit et, yoksa VALUES BindingList'te eski değer kalıyordu
            // (kullanıcı yazıyi bırakıp Generate'a basınca yeni sütunlar oluşmuyordu).
            gridViewVariantGroups.PostEditor();
            // PostEditor pushes the editor's text into the row object; UpdateCurrentRow then ends
            // the row edit so _variantGroups holds the new ValuesText before it is read.
            gridViewVariantGroups.UpdateCurrentRow();

            // Geçerli grupları al
            var validGroups = _variantGroups
                .Where(g => !string.IsNullOrWhiteSpace(g.Name) && !string.IsNullOrWhiteSpace(g.ValuesText))
                .Select(g => g.ValuesText
                    .Split(',')
                    .Select(v => v.Trim())
                    .Where(v => v.Length > 0)
                    .ToList())
                .Where(vals => vals.Count > 0)
                .ToList();

            // Groups with a blank name or blank values are dropped; values are split on commas,
            // trimmed, and empty pieces removed, so " S, M,,L " gives [S, M, L] and a group of
            // only commas disappears.
            if (validGroups.Count == 0)
            {
                BravatixMessageBox.Show("Önce varyant grupları ve değerlerini girin.", LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Kartezyen çarpım — tüm kombinasyonları oluştur
            var combinations = new List<List<string>> { new List<string>() };
            // Cartesian product seeded with one empty combination; each group multiplies the list,
            // e.g. [S,M] then [Red,Blue] gives [S,Red], [S,Blue], [M,Red], [M,Blue], so the count
            // is the product of the group sizes.
            foreach (var groupVals in validGroups)
            {
                combinations = combinations.SelectMany(combo => groupVals.Select(val =>
                {
                    var newCombo = new List<string>(combo);
                    newCombo.Add(val);
                    return newCombo;
                })).ToList();
            }

            // Önce değişiklikleri kaydet — sonra ID'leri yeniden çek
            SaveVariantsData();
            LoadVariantsData();

            // Grupları ve değerleri DB'den yeniden çek — ID'ler artık doğru
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Ordered by SortOrder then ID because the loop further down pairs combination
                // position gi with savedGroups[gi]; this order must line up with the order of the
                // grid groups.
                var savedGroups = ctx.productVariantGroups
                    .Where(g => g.ProductId == ID && g.IsActive)
                    .OrderBy(g => g.SortOrder)
                    .ThenBy(g => g.ID)
                    .ToList();

                var savedGroupIds = savedGroups.Select(g => g.ID).ToList();

                var savedValues = ctx.productVariantGroupValues
                    .Where(v => savedGroupIds.Contains(v.GroupId) && v.IsActive)
                    .ToList();

                // Stale (eski transaction'dan kalan) varyantları temizle — ID artık geçerli değil
                var currentValueIds = new System.Collections.Generic.HashSet<int>(savedValues.Select(v => v.ID));

                // Mevcut varyant listesindeki kombinasyon string'lerindeki değer ID'lerinin
                // hâlâ DB'de mevcut olduğunu doğrula.
                var staleVariants = _variants.Where(v =>
                    !string.IsNullOrEmpty(v.ValueCombination) &&
                    v.ValueCombination.Split(',').Select(p => int.TryParse(p.Trim(), out var id) ? id : -1)
                        .Any(id => !currentValueIds.Contains(id))).ToList();

                // A stored key part that fails to parse becomes -1, which is never in
                // currentValueIds, so "12,x" counts as stale just like a key naming a deleted
                // value ID.
                if (staleVariants.Count > 0)
                {
                    // Declining returns before any variant is added or removed, though the save
                    // and reload above have already run.
                    if (!BravatixMessageBox.AskDelete(
                        $"{staleVariants.Count} kombinasyonun ID'leri güncel değil (ürün kaydedilirken oluşan eski veri). " +
                        "Bunlar temizlenip yeniden oluşturulacak.\n\nDevam etmek istiyor musunuz?"))
                        return;
                    foreach (var sv in staleVariants)
                        _variants.Remove(sv);
                }

                // Matching is by exact string, so keys must be built in the same group order every
                // time; "3,7" and "7,3" count as different combinations.
                var existingCombinations = new System.Collections.Generic.HashSet<string>(_variants.Select(v => v.ValueCombination));
                int added = 0;

                foreach (var combo in combinations)
                {
                    var valueIds = new List<int>();
                    bool valid = true;

                    // A value is found by its group's ID and exact text; if any position has no
                    // match, the whole combination is skipped. With S stored as 12 and Red as 31,
                    // [S,Red] yields value IDs [12,31].
                    for (int gi = 0; gi < combo.Count && gi < savedGroups.Count; gi++)
                    {
                        var val = savedValues.FirstOrDefault(v =>
                            v.GroupId == savedGroups[gi].ID &&
                            v.Value == combo[gi]);
                        if (val == null)
                        {
                            valid = false;
                            break;
                        }
                        valueIds.Add(val.ID);
                    }

                    if (!valid) continue;

                    // Comma without spaces, e.g. "12,31"; the stale check above splits on the same
                    // comma and trims each part.
                    var comboKey = string.Join(",", valueIds);

                    if (!existingCombinations.Contains(comboKey))
                    {
                        // ID 0 marks the variant as not yet stored; the message below asks the
                        // user to save.
                        _variants.Add(new VariantViewModel
                        {
                            ID = 0,
                            ValueCombination = comboKey,
                            Combination = string.Join(" - ", combo),
                            Code = "",
                            Barcode = "",
                            Price = null,
                            IsActive = true
                        });
                        existingCombinations.Add(comboKey);
                        added++;
                    }
                }

                // Reassigned so the variants grid is bound to the list after stale rows were
                // removed and new ones added.
                gridControlVariants.DataSource = _variants;

                if (added > 0)
                    BravatixMessageBox.Show($"{added} yeni varyant oluşturuldu. Kaydetmeyi unutmayın.", LanguageManager.T("MsgTitle.Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                else
                    BravatixMessageBox.Show("Tüm kombinasyonlar zaten mevcut.", LanguageManager.T("MsgTitle.Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Creates and binds the group list on first use, then focuses the new empty row for
        /// typing.
        /// </summary>
        private void btnAddVariantGroup_Click(object sender, EventArgs e)
        {
            if (_variantGroups == null)
            {
                _variantGroups = new BindingList<VariantGroupViewModel>();
                gridControlVariantGroups.DataSource = _variantGroups;
            }

            _variantGroups.Add(new VariantGroupViewModel
            {
                ID = 0,
                Name = "",
                ValuesText = ""
            });

            gridViewVariantGroups.FocusedRowHandle = _variantGroups.Count - 1;
        }

        /// <summary>
        /// Removes the group from the grid list only; no database usage check is made for groups.
        /// </summary>
        private void btnDeleteVariantGroup_Click(object sender, EventArgs e)
        {
            if (gridViewVariantGroups.FocusedRowHandle < 0) return;

            var selected = gridViewVariantGroups.GetFocusedRow() as VariantGroupViewModel;
            if (selected != null)
                _variantGroups.Remove(selected);
        }

        /// <summary>
        /// Stored variants (ID &gt; 0) are checked against invoice, order, waybill, quote and stock
        /// voucher lines first; a variant with ID 0 skips that check.
        /// </summary>
        private void btnDeleteVariant_Click(object sender, EventArgs e)
        {
            if (gridViewVariants.FocusedRowHandle < 0) return;

            var selected = gridViewVariants.GetFocusedRow() as VariantViewModel;
            if (selected == null) return;

            if (selected.ID > 0)
            {
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // The ID is copied to a local int that the five queries below compare against.
                    int vid = selected.ID;
                    var isUsed = ctx.invoiceDetails.Any(d => d.VariantId == vid)
                              || ctx.orderDetails.Any(d => d.VariantId == vid)
                              || ctx.waybillDetails.Any(d => d.VariantId == vid)
                              || ctx.quoteDetails.Any(d => d.VariantId == vid)
                              || ctx.stockVoucherLines.Any(d => d.VariantId == vid);

                    // A used variant cannot be removed here; the message points the user to the
                    // active flag instead.
                    if (isUsed)
                    {
                        BravatixMessageBox.ShowWarning("Bu varyant fatura, sipariş, irsaliye veya stok fişlerinde kullanılıyor ve silinemez.\nAktif/Pasif durumunu değiştirerek kullanım dışı bırakabilirsiniz.");
                        return;
                    }
                }
            }

            if (BravatixMessageBox.Show(LanguageManager.T("Common.DeleteConfirmMsg"), LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                return;

            // Removes the row from the in-memory list only.
            _variants.Remove(selected);
        }

        /// <summary>
        /// Enables or disables the variant panels and buttons; existing groups and variants are
        /// left as they are.
        /// </summary>
        private void chkHasVariants_CheckedChanged(object sender, EventArgs e)
        {
            bool enabled = chkHasVariants.Checked;
            groupControlVariantGroups.Enabled = enabled;
            groupControlVariants.Enabled = enabled;
            btnGenerateVariants.Enabled = enabled;
            btnApplyTemplate.Enabled = enabled;
        }

        private void btnApplyTemplate_Click(object sender, EventArgs e)
        {
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Lists active templates that belong to the active company or have no company,
                // taking only ID and Name for the picker.
                var templates = ctx.variantTemplates
                    .Where(t => t.IsActive && (t.CompanyId == MainForm.ActiveCompanyId || t.CompanyId == null))
                    .OrderBy(t => t.Name)
                    .Select(t => new { t.ID, t.Name })
                    .ToList();

                if (templates.Count == 0)
                {
                    BravatixMessageBox.ShowWarning("Henüz tanımlı varyant şablonu yok.\n'Şablonları Yönet' butonundan yeni şablon oluşturabilirsiniz.");
                    return;
                }
                {
                    // Inline popup — şablon seç
                    using (var popup = new XtraForm { Text = "Şablon Seçin", Size = new Size(350, 400), StartPosition = FormStartPosition.CenterParent, MaximizeBox = false, MinimizeBox = false })
                    {
                        var listBox = new ListBoxControl { Dock = DockStyle.Fill };
                        foreach (var t in templates)
                            listBox.Items.Add(new TemplateListItem { ID = t.ID, Name = t.Name });
                        listBox.DisplayMember = "Name";
                        var btnOk = new SimpleButton { Text = "Uygula", Dock = DockStyle.Bottom, Height = 32 };
                        // OK and double-click both close with OK only when an item is selected;
                        // closing the window another way returns a result other than OK and the
                        // handler exits.
                        btnOk.Click += (s2, e2) => { if (listBox.SelectedItem != null) { popup.DialogResult = DialogResult.OK; popup.Close(); } };
                        listBox.DoubleClick += (s2, e2) => { if (listBox.SelectedItem != null) { popup.DialogResult = DialogResult.OK; popup.Close(); } };
                        popup.Controls.Add(listBox);
                        popup.Controls.Add(btnOk);
                        if (popup.ShowDialog(this) != DialogResult.OK) return;
                        var selected = listBox.SelectedItem as TemplateListItem;
                        if (selected == null) return;

                    // Şablon grup ve değerlerini DB'den al
                    var templateGroups = ctx.variantTemplateGroups
                        .Where(g => g.TemplateId == selected.ID)
                        .OrderBy(g => g.SortOrder).ThenBy(g => g.ID)
                        .ToList();

                    // Template values are fetched for all chosen groups at once and ordered by
                    // SortOrder then ID, which sets the order of each group's values text.
                    var groupIds = templateGroups.Select(g => g.ID).ToList();
                    var templateValues = ctx.variantTemplateGroupValues
                        .Where(v => groupIds.Contains(v.TemplateGroupId))
                        .OrderBy(v => v.SortOrder).ThenBy(v => v.ID)
                        .ToList();

                    // Grid'e doldur
                    if (_variantGroups == null)
                    {
                        _variantGroups = new BindingList<VariantGroupViewModel>();
                        gridControlVariantGroups.DataSource = _variantGroups;
                    }

                    // Any groups already in the grid are replaced, not merged.
                    _variantGroups.Clear();

                    foreach (var tg in templateGroups)
                    {
                        // Values are joined with commas, the same separator the generate handler
                        // splits on; groups get ID 0.
                        _variantGroups.Add(new VariantGroupViewModel
                        {
                            ID = 0,
                            Name = tg.Name,
                            ValuesText = string.Join(",", templateValues
                                .Where(v => v.TemplateGroupId == tg.ID)
                                .Select(v => v.Value))
                        });
                    }

                    // If the box was unchecked, this raises chkHasVariants_CheckedChanged, which
                    // enables the variant panels.
                    chkHasVariants.Checked = true;
                    gridControlVariantGroups.RefreshDataSource();

                    }
                }
            }
        }

        /// <summary>
        /// Opens the template list as a modal dialog; nothing on this form is reloaded after it
        /// closes.
        /// </summary>
        private void btnManageTemplates_Click(object sender, EventArgs e)
        {
            using (var frm = new VariantTemplateListForm())
                frm.ShowDialog(this);
        }
    }
}
