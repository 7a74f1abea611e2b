/*
 * Saves a product's attribute values and manages its variant groups, group values and variants on
 * the product form. Attribute saving replaces every stored value for the product with the
 * non-empty values held in productAttributes. LoadVariantsData reads active groups, their active
 * values and all variants into binding lists bound to the two grids, turning each variant's
 * comma-separated value IDs into readable text. A failed load sets a flag that later blocks
 * saving. SaveVariantsData writes the lists back inside one transaction, first groups, then
 * values, then variants, and stops without committing when removed values or variants are still
 * referenced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using WelroRex.Core.Entities;
using DevExpress.XtraEditors;
using WelroRex.Data;
using WelroRex.Localization;
using WelroRex.Helpers;

namespace WelroRex
{
    public partial class ProductProcessForm : WelroRex.Forms.Base.BaseProcessForm
    {
        /// <summary>
        /// Needs a saved product (nonzero ID). Values are deleted and then reinserted rather than
        /// updated, so an attribute whose value is cleared ends up with no row at all. Errors are
        /// shown and swallowed, so the caller carries on.
        /// </summary>
        private void SaveProductAttributes()
        {
            if (ID == 0 || productAttributes == null) return;

            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var existingValues = context.productAttributeValues
                        .Where(v => v.ProductId == ID)
                        .ToList();
                    
                    // The removals and the new rows below are sent together by the single
                    // SaveChanges at the end.
                    context.productAttributeValues.RemoveRange(existingValues);

                    foreach (var attr in productAttributes)
                    {
                        if (!string.IsNullOrEmpty(attr.Value))
                        {
                            var newVal = new ProductAttributeValue
                            {
                                ProductId = ID,
                                AttributeId = attr.AttributeId,
                                Value = attr.Value
                            };
                            context.productAttributeValues.Add(newVal);
                        }
                    }
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                BravatixMessageBox.Show(WelroRex.Localization.LanguageManager.T("Form.Product.AttrSaveError") + ": " + ex.Message, WelroRex.Localization.LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The management form gets at most one category: the first selected ID, or null when none
        /// is selected. Attributes are reloaded only when the dialog returns OK.
        /// </summary>
        private void btnManageAttributes_Click(object sender, EventArgs e)
        {
            // Pass currently selected category from lookup if available, else null
            var selectedCategoryIds = GetSelectedCategoryIds();
            int? context = (selectedCategoryIds.Count > 0) ? selectedCategoryIds[0] : (int?)null;
            using (var manageForm = new WelroRex.Forms.ProductAttributeManagementForm(context))
            {
                if (manageForm.ShowDialog(this) == DialogResult.OK)
                {
                    // Refresh attributes
                    LoadAttributesForCategory();
                }
            }
        }

        /// <summary>
        /// Maps each AttributeDataType to its Turkish display label. Any value not listed falls
        /// back to the Text label.
        /// </summary>
        private static string GetDataTypeName(WelroRex.Core.Entities.AttributeDataType type)
        {
            switch (type)
            {
                case WelroRex.Core.Entities.AttributeDataType.Text: return "Metin";
                case WelroRex.Core.Entities.AttributeDataType.Number: return "Tam Sayı";
                case WelroRex.Core.Entities.AttributeDataType.Decimal: return "Ondalık";
                case WelroRex.Core.Entities.AttributeDataType.Boolean: return "Evet/Hayır";
                case WelroRex.Core.Entities.AttributeDataType.Date: return "Tarih";
                case WelroRex.Core.Entities.AttributeDataType.List: return "Liste";
                default: return "Metin";
            }
        }

        // ─── Varyant Grubu ve Varyant Yönetim Metodları ─────────────────────────

        private bool _variantsLoadFailed;

        private void LoadVariantsData()
        {
            // Cleared at the start of each load and set only in the catch. SaveVariantsData reads
            // it to refuse saving lists that did not come from the database.
            _variantsLoadFailed = false;
            try
            {
                using (var dbCtx = new Data.SuiteDbContext(MainForm.ConnectionString))
                {
                    // Only active groups are shown, ordered by SortOrder with ID breaking ties.
                    // Inactive groups stay in the database and are kept by SaveVariantsData.
                    var groups = dbCtx.productVariantGroups
                        .Where(g => g.ProductId == ID && g.IsActive)
                        .OrderBy(g => g.SortOrder).ThenBy(g => g.ID).ToList();

                    var groupIds = groups.Select(g => g.ID).ToList();

                    // ValuesText holds the group's active values joined by commas in SortOrder.
                    // For example, S, M and L give "S,M,L", the same format SaveVariantsData
                    // splits back.
                    var values = dbCtx.productVariantGroupValues
                        .Where(v => groupIds.Contains(v.GroupId) && v.IsActive)
                        .OrderBy(v => v.SortOrder).ThenBy(v => v.ID).ToList();

                    _variantGroups = new BindingList<VariantGroupViewModel>(
                        groups.Select(g => new VariantGroupViewModel
                        {
                            ID        = g.ID,
                            Name      = g.Name,
                            ValuesText = string.Join(",", values.Where(v => v.GroupId == g.ID).Select(v => v.Value))
                        }).ToList());

                    // Variants are loaded whether active or not, since the grid edits IsActive.
                    var variants = dbCtx.productVariants
                        .Where(v => v.ProductId == ID)
                        .OrderBy(v => v.ID).ToList();

                    // valueMap holds only active values of active groups. A variant that refers to
                    // any other value therefore shows that value's raw ID.
                    var valueMap = values.ToDictionary(v => v.ID, v => v.Value);

                    _variants = new BindingList<VariantViewModel>(
                        variants.Select(v => new VariantViewModel
                        {
                            ID               = v.ID,
                            ValueCombination = v.ValueCombination,
                            Combination      = BuildCombinationDisplay(v.ValueCombination, valueMap),
                            Code             = v.Code,
                            Barcode          = v.Barcode,
                            Price            = v.Price,
                            IsActive         = v.IsActive
                        }).ToList());
                }
            }
            catch (Exception ex)
            {
                _variantsLoadFailed = true;
                BravatixMessageBox.Show("Varyant yükleme hatası: " + ex.Message, WelroRex.Localization.LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Empty lists are bound after a failure so both grids still get a data source.
                _variantGroups = new BindingList<VariantGroupViewModel>();
                _variants      = new BindingList<VariantViewModel>();
            }

            gridControlVariantGroups.DataSource = _variantGroups;
            gridControlVariants.DataSource      = _variants;
        }

        /// <summary>
        /// ValueCombination is a comma-separated list of group value IDs. With map {12:"Red",
        /// 15:"XL"}, "12,15" gives "Red - XL", and "12,99" gives "Red - 99" because tokens that are
        /// not found are kept as they are.
        /// </summary>
        private static string BuildCombinationDisplay(string valueCombination, Dictionary<int, string> valueMap)
        {
            if (string.IsNullOrEmpty(valueCombination)) return "";
            var parts = valueCombination.Split(',')
                .Select(p => int.TryParse(p, out int id) && valueMap.ContainsKey(id) ? valueMap[id] : p)
                .ToList();
            return string.Join(" - ", parts);
        }

        private void SaveVariantsData()
        {
            // After a failed load the lists are empty. Saving them would delete every active group
            // and every variant, so saving is skipped.
            if (ID == 0 || _variantsLoadFailed) return;

            try
            {
                // Several SaveChanges calls run inside this transaction. Every early return and
                // any exception leave the using block before Commit, so none of the earlier writes
                // is committed.
                using (var dbCtx = new Data.SuiteDbContext(MainForm.ConnectionString))
                using (var tx = dbCtx.Database.BeginTransaction())
                {
                    var existingGroups = dbCtx.productVariantGroups
                        .Where(g => g.ProductId == ID).ToList();
                    // Groups kept are those still in the grid plus all inactive groups, which are
                    // never loaded into the grid and would otherwise be deleted here.
                    var keepGroupIds = new HashSet<int>(_variantGroups.Where(g => g.ID > 0).Select(g => g.ID)
                        .Concat(existingGroups.Where(g => !g.IsActive).Select(g => g.ID)));

                    dbCtx.productVariantGroups.RemoveRange(
                        existingGroups.Where(g => !keepGroupIds.Contains(g.ID)).ToList());

                    // sortOrder advances only for rows that are actually saved. Saved groups get
                    // 0, 1, 2… in grid order, with no gaps for blank or skipped rows.
                    int sortOrder = 0;
                    foreach (var gvm in _variantGroups)
                    {
                        // An existing group whose name was blanked is still in keepGroupIds, so it
                        // is neither deleted nor updated.
                        if (string.IsNullOrWhiteSpace(gvm.Name)) continue;

                        ProductVariantGroup savedGroup;
                        if (gvm.ID > 0)
                        {
                            savedGroup = existingGroups.FirstOrDefault(g => g.ID == gvm.ID);
                            // A grid row whose ID no longer exists in the database is skipped.
                            if (savedGroup == null) continue;
                            savedGroup.Name      = gvm.Name;
                            savedGroup.SortOrder = sortOrder;
                        }
                        else
                        {
                            savedGroup = new ProductVariantGroup
                            {
                                ProductId  = ID,
                                Name       = gvm.Name,
                                SortOrder  = sortOrder,
                                IsActive   = true,
                                CreatedDate = DateTime.Now
                            };
                            dbCtx.productVariantGroups.Add(savedGroup);
                        }
                        sortOrder++;
                    }

                    // Flushes the group changes so new groups receive the IDs used as GroupId
                    // below.
                    dbCtx.SaveChanges();

                    var savedGroups = dbCtx.productVariantGroups
                        .Where(g => g.ProductId == ID && g.IsActive).ToList();
                    var savedGroupIds = savedGroups.Select(g => g.ID).ToList();
                    var allDbValues   = dbCtx.productVariantGroupValues
                        .Where(v => savedGroupIds.Contains(v.GroupId)).ToList();

                    foreach (var gvm in _variantGroups)
                    {
                        if (string.IsNullOrWhiteSpace(gvm.Name)) continue;
                        // Grid rows are matched to saved groups by Name, because new rows still
                        // carry ID 0 after the flush.
                        var savedGroup = savedGroups.FirstOrDefault(g => g.Name == gvm.Name);
                        if (savedGroup == null) continue;

                        // For example, "Red, Blue,,Red" becomes ["Red", "Blue"]. The list index
                        // becomes each value's SortOrder.
                        var newVals = (gvm.ValuesText ?? "").Split(',')
                            .Select(v => v.Trim()).Where(v => !string.IsNullOrEmpty(v)).Distinct().ToList();

                        // existingVals includes inactive values, but only active ones can count as
                        // removed.
                        var existingVals = allDbValues.Where(v => v.GroupId == savedGroup.ID).ToList();
                        var removedVals  = existingVals.Where(ev => ev.IsActive && !newVals.Contains(ev.Value)).ToList();

                        if (removedVals.Count > 0)
                        {
                            var removeValueIds = new HashSet<int>(removedVals.Select(v => v.ID));
                            // ValueCombination is parsed in memory. Every variant of the product
                            // is checked, active or inactive, for a removed value ID.
                            var allVariants    = dbCtx.productVariants.Where(pv => pv.ProductId == ID).AsEnumerable();
                            bool isUsedInVariants = allVariants.Any(pv =>
                                !string.IsNullOrEmpty(pv.ValueCombination) &&
                                pv.ValueCombination.Split(',')
                                    .Select(p => int.TryParse(p.Trim(), out int vid) ? vid : -1)
                                    .Any(vid => removeValueIds.Contains(vid)));

                            if (isUsedInVariants)
                            {
                                var removedNames = string.Join(", ", removedVals.Select(v => v.Value));
                                BravatixMessageBox.ShowWarning(
                                    $"'{savedGroup.Name}' grubundaki bazı değerler ({removedNames}) varyant kombinasyonlarında kullanılıyor ve silinemez.\nÖnce ilgili varyantları pasife alın.");
                                // Returning here skips Commit, so the group changes already
                                // flushed are not kept.
                                return;
                            }
                            dbCtx.productVariantGroupValues.RemoveRange(removedVals);
                        }

                        for (int i = 0; i < newVals.Count; i++)
                        {
                            // An existing value with the same text, active or inactive, only gets
                            // its new SortOrder. Any other text is added as a new active value.
                            var ev = existingVals.FirstOrDefault(v => v.Value == newVals[i]);
                            if (ev != null) { ev.SortOrder = i; }
                            else             { dbCtx.productVariantGroupValues.Add(new ProductVariantGroupValue
                            {
                                GroupId   = savedGroup.ID,
                                Value     = newVals[i],
                                SortOrder = i,
                                IsActive  = true
                            }); }
                        }
                    }

                    // Flushes the value changes before the variants are processed.
                    dbCtx.SaveChanges();

                    var dbVariants      = dbCtx.productVariants.Where(v => v.ProductId == ID).ToList();
                    // Variants with a positive ID that no longer appear in the grid become
                    // deletion candidates.
                    var keepVariantIds  = new HashSet<int>(_variants.Where(v => v.ID > 0).Select(v => v.ID));

                    foreach (var vvm in _variants)
                    {
                        // Only Code, Barcode, Price and IsActive are copied. An existing variant's
                        // ValueCombination is not changed.
                        if (vvm.ID > 0)
                        {
                            var dbVar = dbVariants.FirstOrDefault(v => v.ID == vvm.ID);
                            if (dbVar != null)
                            {
                                dbVar.Code      = vvm.Code;
                                dbVar.Barcode   = vvm.Barcode;
                                dbVar.Price     = vvm.Price;
                                dbVar.IsActive  = vvm.IsActive;
                            }
                        }
                        else
                        {
                            // New variants are always stored as active, whatever the grid row's
                            // IsActive says.
                            dbCtx.productVariants.Add(new ProductVariant
                            {
                                ProductId        = ID,
                                ValueCombination = vvm.ValueCombination,
                                Code             = vvm.Code,
                                Barcode          = vvm.Barcode,
                                Price            = vvm.Price,
                                IsActive         = true,
                                CreatedDate      = DateTime.Now
                            });
                        }
                    }

                    // Deletion is refused if any candidate is referenced by invoice, order,
                    // waybill, quote or stock voucher lines.
                    var removeVariants = dbVariants.Where(v => !keepVariantIds.Contains(v.ID)).ToList();
                    if (removeVariants.Count > 0)
                    {
                        var removeIds     = removeVariants.Select(v => v.ID).ToList();
                        bool usedInDocs   =
                            dbCtx.invoiceDetails.Any(d   => d.VariantId  != null && removeIds.Contains(d.VariantId.Value)) ||
                            dbCtx.orderDetails.Any(d     => d.VariantId  != null && removeIds.Contains(d.VariantId.Value)) ||
                            dbCtx.waybillDetails.Any(d   => d.VariantId  != null && removeIds.Contains(d.VariantId.Value)) ||
                            dbCtx.quoteDetails.Any(d     => d.VariantId  != null && removeIds.Contains(d.VariantId.Value)) ||
                            dbCtx.stockVoucherLines.Any(d => d.VariantId != null && removeIds.Contains(d.VariantId.Value));

                        if (usedInDocs)
                        {
                            BravatixMessageBox.ShowWarning(
                                "Bazı varyantlar fatura, sipariş, irsaliye veya stok fişlerinde kullanılıyor ve silinemez.\nKullanımdaki varyantları silmek yerine pasife alabilirsiniz.");
                            // Returning before Commit also discards the group, value and variant
                            // changes made earlier in this call.
                            return;
                        }
                    }

                    // RemoveRange receives an empty list when nothing was removed. The final
                    // SaveChanges and Commit then make all steps permanent together.
                    dbCtx.productVariants.RemoveRange(removeVariants);
                    dbCtx.SaveChanges();
                    tx.Commit();
                }
            }
            catch (Exception ex)
            {
                // The transaction is disposed without Commit, so no part of this save is kept.
                BravatixMessageBox.Show("Varyant kayıt hatası: " + ex.Message, WelroRex.Localization.LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
