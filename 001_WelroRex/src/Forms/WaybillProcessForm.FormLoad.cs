/*
 * Prepares the waybill process form when it loads. It hooks key handling, creates the waybill
 * service, fills the combos and lookups, and binds the three grids to fresh lists before
 * configuring them. It then loads a saved waybill, loads an order to convert, or sets defaults for
 * a new waybill. It finishes by locking the document type and refreshing the warehouse display and
 * window title.
 */
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Services;

namespace WelroRex.Forms
{
    public partial class WaybillProcessForm : BaseProcessForm
    {

        /// <summary>İrsaliye formunu yükler — servis ve veriler arasında akışı yönetir.</summary>
        private async void WaybillProcessForm_Load(object sender, EventArgs e)
        {
            // The handler is async void, so this try block is the only place where errors from the
            // awaited loads are caught and passed to AppErrorHandler.
            try
            {
                // KeyPreview makes the form receive key events before the focused control, so
                // WaybillProcessForm_KeyDown also sees keys typed in any editor.
                KeyPreview = true;
                this.KeyDown += WaybillProcessForm_KeyDown;

                _waybillService = new WaybillService(MainForm.ConnectionString);

                LoadComboBoxes();
                InitializeExchangeRateControl();
                InitializeFirmLookup();
                InitializeRepresentativeLookup();
                InitializeWarehouseSelectorControl();

                // Each grid is bound to an empty BindingList before its Configure call, so column
                // setup runs against a bound source.
                detailsList = new BindingList<WaybillDetail>();
                gridControlDetails.DataSource = detailsList;

                expensesDiscountsList = new BindingList<ExpenseDiscountItem>();
                gridControlExpensesDiscounts.DataSource = expensesDiscountsList;

                totalsList = new BindingList<TotalItem>();
                gridControlTotals.DataSource = totalsList;

                ConfigureDetailGrid();
                ConfigureExpensesDiscountsGrid();
                ConfigureTotalsGrid();

                // A positive WaybillID means a saved waybill. An order is used only when both the
                // from-order flag and a source order ID are set. Any other case starts a blank
                // waybill.
                if (WaybillID > 0)
                {
                    await LoadWaybillAsync();
                }
                else if (_isFromOrder && _sourceOrderId.HasValue)
                {
                    await LoadFromOrderAsync(_sourceOrderId.Value);
                }
                else
                {
                    dateWaybillDate.EditValue = DateTime.Now;
                    dateShipmentDate.EditValue = DateTime.Now;

                    if (_initialDocumentType >= 0)
                    {
                        // A negative _initialDocumentType means no preset. A preset at position 2
                        // of _documentTypeValues selects index 2, while a preset missing from the
                        // array makes IndexOf return -1, which falls back to the first entry.
                        int docTypeIndex = Array.IndexOf(_documentTypeValues, (DocumentType)_initialDocumentType);
                        cmbDocumentType.SelectedIndex = docTypeIndex >= 0 ? docTypeIndex : 0;
                    }
                    else
                    {
                        cmbDocumentType.SelectedIndex = 0;
                    }

                    cmbStatus.SelectedIndex = 0;
                    // The number and totals are set up here only for a new waybill.
                    GenerateWaybillNumber();
                    CalculateTotals();
                }

                // The document type is locked after every branch, so it cannot be changed once the
                // form is open.
                cmbDocumentType.Properties.ReadOnly = true;
                ApplySelectedWarehouseToUi();
                UpdateWindowTitle();
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, Localization.LanguageManager.T("Form.Waybill.LoadError"));
            }
        }
    }
}
