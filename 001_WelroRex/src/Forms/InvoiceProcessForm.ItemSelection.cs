/*
 * Fills invoice detail lines with products or services and picks a warehouse for an operation.
 * OpenItemSearch runs from the item editor's button or from F3, Enter or F4. It makes sure a real
 * row exists, opens ProductListForSelect and loads the chosen entity through a new SuiteDbContext.
 * RepoButtonEditCode_Validating does the same lookup by exact code when the typed text is
 * committed. Both paths end in FillDetailFromProduct or FillDetailFromService, which set the
 * line's fields and fill the shared _productDisplayCache and _serviceDisplayCache before totals
 * are recalculated. The product paths then refresh _productUnitsCache. GetOrAskWarehouseId only
 * reads context and the MainForm company and scope state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex.Forms
{
    public partial class InvoiceProcessForm : BaseProcessForm
    {
        // ── Warehouse selection ───────────────────────────────────────────────

        private int? GetOrAskWarehouseId(SuiteDbContext context, int? currentWarehouseId)
        {
            // With no active company there is nothing to filter by, so null is returned before any
            // query runs.
            if (!MainForm.ActiveCompanyId.HasValue) return null;

            int companyId = MainForm.ActiveCompanyId.Value;

            // The anonymous projection is materialised first, so the code-or-name text is built in
            // memory. For example, Code "W1" and Name "Main" gives "W1 - Main", while a blank code
            // gives just "Main".
            var warehouses = context.warehouses
                .Where(w => !w.IsDeleted && w.IsActive && w.CompanyId == companyId)
                .OrderBy(w => w.Name)
                .Select(w => new
                {
                    ID = w.ID,
                    Code = w.Code,
                    Name = w.Name
                })
                .ToList()
                .Select(w => new WarehouseSelectionItem
                {
                    ID = w.ID,
                    DisplayText = string.IsNullOrWhiteSpace(w.Code)
                        ? w.Name
                        : w.Code + " - " + w.Name
                })
                .ToList();

            // The scope filter runs in memory. A restricted scope with an empty
            // AllowedWarehouseIds list filters nothing and keeps every company warehouse.
            var scope = MainForm.ActiveDataScope;
            if (scope != null
                && !scope.HasFullAccess
                && scope.AllowedWarehouseIds.Count > 0)
            {
                warehouses = warehouses
                    .Where(w => scope.AllowedWarehouseIds.Contains(w.ID))
                    .ToList();
            }

            // After filtering, an empty list means there is nothing to choose, so the user is
            // warned and the caller gets null.
            if (warehouses.Count == 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.NoActiveWarehouse"));
                return null;
            }

            // A current warehouse that is still in the allowed list wins over every other rule, so
            // an existing choice is kept without a prompt.
            if (currentWarehouseId.HasValue &&
                warehouses.Any(x => x.ID == currentWarehouseId.Value))
            {
                return currentWarehouseId;
            }

            // A single candidate is returned at once, so the dialog only appears for two or more
            // choices.
            if (warehouses.Count == 1)
            {
                return warehouses[0].ID;
            }

            // The dialog is built in code. The using block disposes the form together with the
            // label, lookup and buttons added to it.
            using (var frm = new DevExpress.XtraEditors.XtraForm())
            {
                frm.Text = LanguageManager.T("Form.Invoice.WarehouseSelection");
                frm.FormBorderStyle = FormBorderStyle.FixedDialog;
                frm.StartPosition = FormStartPosition.CenterParent;
                frm.MinimizeBox = false;
                frm.MaximizeBox = false;
                frm.Width = 430;
                frm.Height = 180;

                Label lbl = new Label
                {
                    Left = 20,
                    Top = 20,
                    Width = 360,
                    Text = LanguageManager.T("Form.Invoice.SelectWarehouseForOperation")
                };

                LookUpEdit lookup = new LookUpEdit
                {
                    Left = 20,
                    Top = 50,
                    Width = 370
                };
                lookup.Properties.DataSource = warehouses;
                lookup.Properties.DisplayMember = "DisplayText";
                lookup.Properties.ValueMember = "ID";
                lookup.Properties.NullText = LanguageManager.T("Form.Invoice.SelectWarehouse");
                lookup.Properties.ShowHeader = false;
                // Hiding the text editor limits the lookup to picking from the dropdown, so no
                // free text can become EditValue.
                lookup.Properties.TextEditStyle = TextEditStyles.HideTextEditor;
                // The first warehouse in name order is preselected, so pressing OK without
                // touching the lookup returns that ID.
                lookup.EditValue = warehouses.First().ID;

                Button btnOK = new Button
                {
                    Text = LanguageManager.T("Common.OK"),
                    Left = 225,
                    Top = 95,
                    Width = 80,
                    DialogResult = DialogResult.OK
                };

                Button btnCancel = new Button
                {
                    Text = LanguageManager.T("Common.Cancel"),
                    Left = 310,
                    Top = 95,
                    Width = 80,
                    DialogResult = DialogResult.Cancel
                };

                frm.Controls.Add(lbl);
                frm.Controls.Add(lookup);
                frm.Controls.Add(btnOK);
                frm.Controls.Add(btnCancel);

                // Enter and Esc close the dialog through these buttons with their DialogResult
                // values.
                frm.AcceptButton = btnOK;
                frm.CancelButton = btnCancel;

                if (frm.ShowDialog(this) != DialogResult.OK)
                    return null;

                // If the user clears the lookup, EditValue is no longer a boxed int, and null is
                // returned even after OK.
                return lookup.EditValue is int ? (int)lookup.EditValue : (int?)null;
            }
        }

        // ── Product / service display cache ──────────────────────────────────

        private void LoadProductUnits(int productId)
        {
            // Active units are ordered with the base unit first and then by name. On any failure
            // an empty list is cached, so later reads for this product still find an entry.
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var units = context.productUnits
                        .Where(x => x.ProductId == productId && x.IsActive)
                        .Join(context.units,
                            pu => pu.UnitId,
                            u => u.ID,
                            (pu, u) => new
                            {
                                UnitId = pu.UnitId,
                                Name = u.Name,
                                IsBaseUnit = pu.IsBaseUnit
                            })
                        .OrderByDescending(x => x.IsBaseUnit)
                        .ThenBy(x => x.Name)
                        .ToList()
                        .Select(x => new KeyValuePair<int, string>(x.UnitId, x.Name))
                        .ToList();

                    // Assigning through the indexer replaces any earlier list for the same
                    // product.
                    _productUnitsCache[productId] = units;
                }
            }
            catch
            {
                _productUnitsCache[productId] = new List<KeyValuePair<int, string>>();
            }
        }

        private void FillDetailFromProduct(InvoiceDetail detail, Product product, SuiteDbContext context)
        {
            // ItemType 1 marks a product line and 2 a service line throughout this code. The
            // service ID and unit are cleared so nothing from an earlier choice stays on the row.
            detail.ItemType = 1;
            detail.ProductId = product.ID;
            detail.ServiceId = null;
            detail.Unit = null;

            // The price is only overwritten when the product has one. Otherwise the row keeps its
            // current UnitPrice, such as the 0 given to a new row.
            if (product.Price.HasValue)
                detail.UnitPrice = product.Price.Value;

            _productDisplayCache[product.ID] = new ProductDisplayInfo
            {
                Code = product.Code,
                Name = product.Name
            };

            CacheProductTrackingType(product);

            // The unit is chosen in this order. A single active product unit is used directly.
            // With several, the base unit is used, or else the first in query order. With none,
            // the product's unit text is matched to an active unit name.
            var productUnits = context.productUnits
                .Where(x => x.ProductId == product.ID && x.IsActive)
                .Select(x => new
                {
                    UnitId = x.UnitId,
                    IsBaseUnit = x.IsBaseUnit
                })
                .ToList();

            if (productUnits.Count == 1)
            {
                detail.Unit = productUnits[0].UnitId;
            }
            else if (productUnits.Count > 1)
            {
                var baseUnit = productUnits.FirstOrDefault(x => x.IsBaseUnit);
                if (baseUnit != null)
                    detail.Unit = baseUnit.UnitId;
                else
                    detail.Unit = productUnits[0].UnitId;
            }
            else if (!string.IsNullOrEmpty(product.Unit))
            {
                int unitId = context.units
                    .Where(u => u.Name == product.Unit && u.IsActive)
                    .Select(u => u.ID)
                    .FirstOrDefault();

                // FirstOrDefault yields 0 when no unit name matches, and in that case Unit stays
                // null.
                if (unitId > 0)
                    detail.Unit = unitId;
            }

            // The variant prompt and the EU tax run after the ID, price and unit are set, and
            // totals are calculated last so they see the final values.
            AskVariantIfNeeded(detail, product, context);
            ApplyEuTaxIfNeeded(detail);

            // Errors from the totals calculation are reported silently, so the selection itself
            // still completes.
            try
            {
                CalculateTotals();
            }
            catch (Exception ex)
            {
                AppErrorHandler.HandleSilent(ex, "CalculateTotals");
            }
        }

        private void FillDetailFromService(InvoiceDetail detail, Service service, SuiteDbContext context)
        {
            // Service lines take their unit straight from the service. They get no variant prompt,
            // tracking cache or units cache.
            detail.ItemType = 2;
            detail.ProductId = null;
            detail.ServiceId = service.ID;
            detail.Unit = null;

            if (service.Price.HasValue)
                detail.UnitPrice = service.Price.Value;

            if (service.UnitId.HasValue)
                detail.Unit = service.UnitId.Value;

            _serviceDisplayCache[service.ID] = new ProductDisplayInfo
            {
                Code = service.Code,
                Name = service.Name
            };

            ApplyEuTaxIfNeeded(detail);

            try
            {
                CalculateTotals();
            }
            catch (Exception ex)
            {
                AppErrorHandler.HandleSilent(ex, "CalculateTotals");
            }
        }

        private void OpenItemSearch()
        {
            // Only a GridView main view is handled. The focused row is given a new real row when
            // needed so there is a detail object to fill.
            if (!(gridControlDetails.MainView is GridView gv))
                return;

            GridHelper.EnsureRealRow(gridControlDetails, gv, detailsList,
                i => new InvoiceDetail
                {
                    LineNr = detailsList.Count > 0
                        ? detailsList.Max(d => d.LineNr) + 1
                        : 1,
                    ItemType = 1,
                    Quantity = 1m,
                    VatRate = ParameterHelper.GetDefaultVatRate(),
                    UnitPrice = 0m
                });

            var detail = gv.GetFocusedRow() as InvoiceDetail;
            if (detail == null)
                return;

            // Adjustment lines cannot carry an item, so the search is refused for them.
            if (IsAdjustment(detail.ItemType))
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.DiscountNoItemSelect"));
                return;
            }

            // The typed text is read before CloseEditor, because closing the editor ends the edit
            // session.
            string typedSearchText = (gv.ActiveEditor as ButtonEdit)?.Text ?? string.Empty;
            gv.CloseEditor();

            using (ProductListForSelect productSelectForm = new ProductListForSelect())
            {
                // Any type other than 2 is searched as a product.
                int forcedItemType = detail.ItemType == 2 ? 2 : 1;
                productSelectForm.ForcedItemType = forcedItemType;

                // The typed text is only used as a search filter when the code column has focus.
                if (gv.FocusedColumn.FieldName == "ProductCode")
                {
                    productSelectForm.SearchText = typedSearchText;
                }

                productSelectForm.StartPosition = FormStartPosition.CenterParent;
                productSelectForm.Text = LanguageManager.T("Form.Invoice.ItemSelection");

                if (productSelectForm.ShowDialog(this) == DialogResult.OK)
                {
                    using (SuiteDbContext dbContext = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        // The service branch needs both type 2 and a service ID. Otherwise the
                        // product ID is checked. Services are matched on the active company, and
                        // products are loaded by primary key.
                        if (productSelectForm.SelectedItemType == 2 && productSelectForm.SelectedServiceId.HasValue)
                        {
                            var service = dbContext.services.FirstOrDefault(s =>
                                s.ID == productSelectForm.SelectedServiceId.Value
                                && s.CompanyId == MainForm.ActiveCompanyId);

                            if (service != null)
                            {
                                FillDetailFromService(detail, service, dbContext);
                                // RefreshRow redraws the row from the changed object, and
                                // UpdateCurrentRow commits it in the view.
                                gv.RefreshRow(gv.FocusedRowHandle);
                                gv.UpdateCurrentRow();
                            }
                        }
                        else if (productSelectForm.SelectedProductId.HasValue)
                        {
                            var product = dbContext.products.Find(productSelectForm.SelectedProductId.Value);

                            if (product != null)
                            {
                                FillDetailFromProduct(detail, product, dbContext);
                                // The units list is reloaded through its own context after the row
                                // is filled.
                                LoadProductUnits(product.ID);
                                gv.RefreshRow(gv.FocusedRowHandle);
                                gv.UpdateCurrentRow();
                            }
                        }
                    }
                }
            }
        }

        private void RepoButtonEdit_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            var focusedView = gridControlDetails.MainView as GridView;

            // The focused column and row are logged before the search opens.
            LogEvent($"RepoButtonEdit_ButtonClick FocusedColumn={focusedView?.FocusedColumn?.FieldName} FocusedRow={focusedView?.FocusedRowHandle}");
            OpenItemSearch();
        }

        private void RepoButtonEdit_KeyDown(object sender, KeyEventArgs e)
        {
            LogEvent($"RepoButtonEdit_KeyDown Key={e.KeyCode}");

            // F3, Enter and F4 all open the search. Handled keeps the editor from processing the
            // key itself.
            if (e.KeyCode == Keys.F3
                || e.KeyCode == Keys.Return
                || e.KeyCode == Keys.F4)
            {
                OpenItemSearch();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Resolves a typed code on commit without a dialog. An empty code, a missing row or an
        /// adjustment line leaves the row unchanged.
        /// </summary>
        private void RepoButtonEditCode_Validating(object sender, CancelEventArgs e)
        {
            var btn = sender as ButtonEdit;

            LogEvent("RepoButtonEditCode_Validating Text=" + btn?.Text);

            if (btn == null)
                return;

            string productCode = btn.Text?.Trim();

            if (string.IsNullOrEmpty(productCode))
                return;

            var focusedView = gridControlDetails.MainView as GridView;
            if (focusedView == null)
                return;

            var detail = focusedView.GetFocusedRow() as InvoiceDetail;
            if (detail == null)
                return;

            if (IsAdjustment(detail.ItemType))
                return;

            // As in the search, any type other than 2 is treated as a product.
            int focusedItemType = detail.ItemType == 2 ? 2 : 1;

            using (SuiteDbContext dbContext = new SuiteDbContext(MainForm.ConnectionString))
            {
                if (focusedItemType == 1)
                {
                    // Only exact, active codes of the active company match. When nothing matches,
                    // the row is left as it was and e.Cancel is never set, so focus can still
                    // leave.
                    var product = dbContext.products.FirstOrDefault(p =>
                        p.Code == productCode
                        && p.Status == true
                        && p.CompanyId == MainForm.ActiveCompanyId);

                    if (product != null)
                    {
                        FillDetailFromProduct(detail, product, dbContext);
                        LoadProductUnits(product.ID);
                        // Unlike the search path, only RefreshRow is called here, and
                        // UpdateCurrentRow is not.
                        focusedView.RefreshRow(focusedView.FocusedRowHandle);
                    }
                }
                else
                {
                    var service = dbContext.services.FirstOrDefault(s =>
                        s.Code == productCode
                        && s.Status == true
                        && s.CompanyId == MainForm.ActiveCompanyId);

                    if (service != null)
                    {
                        FillDetailFromService(detail, service, dbContext);
                        focusedView.RefreshRow(focusedView.FocusedRowHandle);
                    }
                }
            }
        }
    }
}
