/*
 * Dialog that adds one serial number or one lot to a product, depending on the tracking type
 * passed in. The constructor fixes the product and mode, builds the designer controls, then adapts
 * the caption, label and visible rows and loads the warehouse list. Save checks the number,
 * rejects a duplicate among the product's active records, inserts a single entity and closes with
 * OK. Cancel closes with Cancel and writes nothing.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Localization;

namespace WelroRex
{
    public partial class SerialLotEntryForm : DevExpress.XtraEditors.XtraForm
    {
        #region Private Fields

        /// <summary>
        /// Set once in the constructor; these two values decide the mode and the target product for
        /// the dialog's whole life.
        /// </summary>
        private readonly int _productId;
        private readonly ProductTrackingType _trackingType;

        #endregion

        #region Constructor

        public SerialLotEntryForm(int productId, ProductTrackingType trackingType)
        {
            _productId = productId;
            _trackingType = trackingType;

            // Must run before SetupForm, which writes to controls that only exist after this call.
            InitializeComponent();
            SetupForm();
        }

        #endregion

        #region Setup

        private void SetupForm()
        {
            if (_trackingType == ProductTrackingType.Serial)
            {
                Text = LanguageManager.T("Form.Product.AddSerial");
                lblNumber.Text = LanguageManager.T("Form.Product.ColSerialNumber") + ":";
                // In serial mode the expiry and supplier-lot rows are hidden, leaving number,
                // warehouse and description; the lot branch of the save is the only code that
                // reads those two editors.
                layoutItemExpiry.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                layoutItemSupplierLot.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            }
            else
            {
                Text = LanguageManager.T("Form.Product.AddLot");
                lblNumber.Text = LanguageManager.T("Form.Product.ColLotNumber") + ":";
            }

            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // ToList loads the rows before the context is disposed, so the lookup binds to an
                // in-memory list rather than the closed context.
                var warehouses = db.warehouses
                    .Where(w => w.CompanyId == MainForm.ActiveCompanyId && !w.IsDeleted)
                    .OrderBy(w => w.Name)
                    .ToList();
                lookUpWarehouse.Properties.DataSource = warehouses;
                lookUpWarehouse.Properties.DisplayMember = "Name";
                // With "ID" as value member, the editor's EditValue holds the warehouse key, which
                // the serial save reads as int? and stores as null when nothing is chosen.
                lookUpWarehouse.Properties.ValueMember = "ID";
                lookUpWarehouse.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name", LanguageManager.T("Common.Name")));
            }
        }

        #endregion

        #region Save

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Blank or whitespace-only input is rejected before any database work; the warning
            // text follows the mode.
            if (string.IsNullOrWhiteSpace(txtNumber.Text))
            {
                BravatixMessageBox.Show(
                    _trackingType == ProductTrackingType.Serial
                        ? LanguageManager.T("Form.Product.SerialNumberRequired")
                        : LanguageManager.T("Form.Product.LotNumberRequired"),
                    LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    if (_trackingType == ProductTrackingType.Serial)
                    {
                        // Compares the trimmed text, so "  SN1 " is checked and stored as "SN1";
                        // only active records of this product count, so an inactive one with the
                        // same number does not block the insert.
                        if (db.productSerialNumbers.Any(s => s.ProductId == _productId && s.SerialNumber == txtNumber.Text.Trim() && s.IsActive))
                        {
                            BravatixMessageBox.Show(LanguageManager.T("Form.Product.SerialExists"),
                                LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }

                        db.productSerialNumbers.Add(new ProductSerialNumber
                        {
                            ProductId = _productId,
                            SerialNumber = txtNumber.Text.Trim(),
                            WarehouseId = lookUpWarehouse.EditValue as int?,
                            Status = SerialNumberStatus.InStock,
                            Description = memoDescription.Text?.Trim(),
                            IsActive = true,
                            CompanyId = MainForm.ActiveCompanyId ?? 0,
                            CreatedDate = DateTime.Now,
                            CreatedBy = MainForm.ActiveUserLogin
                        });
                    }
                    else
                    {
                        if (db.productLots.Any(l => l.ProductId == _productId && l.LotNumber == txtNumber.Text.Trim() && l.IsActive))
                        {
                            BravatixMessageBox.Show(LanguageManager.T("Form.Product.LotExists"),
                                LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }

                        db.productLots.Add(new ProductLot
                        {
                            ProductId = _productId,
                            LotNumber = txtNumber.Text.Trim(),
                            ExpiryDate = deExpiry.EditValue as DateTime?,
                            SupplierLotNumber = txtSupplierLot.Text?.Trim(),
                            Description = memoDescription.Text?.Trim(),
                            IsActive = true,
                            CompanyId = MainForm.ActiveCompanyId ?? 0,
                            CreatedDate = DateTime.Now,
                            CreatedBy = MainForm.ActiveUserLogin
                        });
                    }

                    // One commit for the single added entity; if it throws, the catch shows the
                    // message and the dialog stays open so the user can retry.
                    db.SaveChanges();
                }

                // OK tells the caller that a record was written; early returns above leave the
                // dialog open instead.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                BravatixMessageBox.Show(LanguageManager.T("Common.ErrorDuringSave") + ": " + ex.Message,
                    LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Closing with Cancel tells the caller nothing was saved.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        #endregion
    }
}
