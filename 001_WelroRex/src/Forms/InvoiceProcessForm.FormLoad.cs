/*
 * Sets up the invoice form when it first loads: it subscribes key handling, fills the lookups,
 * binds three in-memory lists to their grids and then fills the form in one of three ways. It
 * opens an existing invoice when InvoiceID is positive, copies from a waybill when one was given,
 * or otherwise starts a new invoice. Type and date change handlers are attached only after the
 * fields are filled, so filling them does not fire those handlers.
 */
using System;
using WelroRex.Helpers;

namespace WelroRex.Forms
{
    public partial class InvoiceProcessForm : WelroRex.Forms.Base.BaseProcessForm {
        private async void InvoiceProcessForm_Load(Object sender, EventArgs e) {
            try {
                var b = this;
                // With KeyPreview on, the form receives key presses before the focused control
                // does.
                b.KeyPreview = true;
                b.KeyDown += new System.Windows.Forms.KeyEventHandler(b.InvoiceProcessForm_KeyDown);
                System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
                b.LoadComboBoxes();
                b.InitializeExchangeRateControl();
                stopwatch.Restart();
                b.InitializeFirmLookup();
                stopwatch.Restart();
                b.InitializeRepresentativeLookup();
                b.InitializeWarehouseSelectorControl();
                stopwatch.Restart();
                b.detailsList = new System.ComponentModel.BindingList<Core.Entities.InvoiceDetail>();
                // Any add, remove or edit in the detail list recalculates the totals. This is
                // hooked up before the loads below, so loaded lines are totalled too.
                b.detailsList.ListChanged += delegate {
                    b.CalculateTotals();
                } ;
                b.gridControlDetails.DataSource = b.detailsList;
                b.expensesDiscountsList = new System.ComponentModel.BindingList<WelroRex.Forms.InvoiceProcessForm.ExpenseDiscountItem>();
                b.gridControlExpensesDiscounts.DataSource = b.expensesDiscountsList;
                b.totalsList = new System.ComponentModel.BindingList<WelroRex.Forms.InvoiceProcessForm.TotalItem>();
                b.gridControlTotals.DataSource = b.totalsList;
                b.ConfigureDetailGrid();
                stopwatch.Restart();
                b.ConfigureExpensesDiscountsGrid();
                b.ConfigureTotalsGrid();
                // A positive InvoiceID takes priority over a waybill source.
                if (b.InvoiceID > 0) {
                    await b.LoadInvoiceAsync();
                    stopwatch.Restart();
                }
                else if (b._isFromWaybill && b._sourceWaybillId.HasValue) {
                    await b.LoadFromWaybillAsync(b._sourceWaybillId.Value);
                    stopwatch.Restart();
                }
                else {
                    b.dateInvoiceDate.EditValue = System.DateTime.Now;
                    if (b._initialInvoiceType.HasValue) {
                        b.SelectInvoiceTypeInCombo(b._initialInvoiceType.Value);
                    }
                    else {
                        // With no requested type, the first type in the combo is selected.
                        b.cmbInvoiceType.SelectedIndex = 0;
                    }

                    b.GenerateInvoiceNumber();
                    stopwatch.Restart();
                    b.CalculateTotals();
                }

                b.cmbInvoiceType.SelectedIndexChanged += new System.EventHandler(b.CmbInvoiceType_SelectedIndexChanged);
                // The invoice type is locked once the form is loaded.
                b.cmbInvoiceType.Properties.ReadOnly = true;
                b.dateInvoiceDate.EditValueChanged += new System.EventHandler(b.DateInvoiceDate_EditValueChanged);
                b.ApplySelectedWarehouseToUi();
                b.UpdateWindowTitle();
            }
            catch (System.Exception ex) {
                AppErrorHandler.Handle(ex, "Form yüklenirken hata oluştu.");
            }
        }
    }
}
