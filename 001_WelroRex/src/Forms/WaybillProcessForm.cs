/*
 * Edits and saves one waybill: its header fields, detail lines, and general expenses and
 * discounts, with an optional link to a source order. The constructor decides whether the form
 * opens an existing waybill, a new one built from an order, or a new one of a given document type.
 * Saving checks the header first. Then, in one database transaction, it writes the waybill and
 * replaces all of its detail, expense and discount rows. In the same transaction it re-books
 * serial/lot movements and order shipped quantities and recomputes the source order's status.
 * After commit it submits the waybill for approval and closes with OK.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Business.Services;
using WelroRex.Controls.Lookup;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex.Forms
{
    public partial class WaybillProcessForm : BaseProcessForm
    {
        /// <summary>
        /// Permission module that gates this form; the help key selects the help topic.
        /// </summary>
        protected override global::WelroRex.Security.AppPermission? FormModule => global::WelroRex.Security.AppPermission.Waybills;
        protected override string FormHelpKey => "WaybillProcess";
/// <summary>
/// Zero means the waybill has not been saved yet. Save writes the new key back here, and a failed
/// save restores the value it had before.
/// </summary>
public int WaybillID;
        /// <summary>
        /// Re-entry guard for the async save. A second Ctrl+S or click while a save is awaiting
        /// returns at once, and the finally block always clears the flag.
        /// </summary>
        private bool _isProcessing = false;
        private BindingList<WelroRex.Core.Entities.WaybillDetail> detailsList;
        private BindingList<ExpenseDiscountItem> expensesDiscountsList;
        private BindingList<TotalItem> totalsList;
        /// <summary>
        /// Set only when a new waybill is created from an order. It is written to the waybill and
        /// drives the order status update after save.
        /// </summary>
        private int? _sourceOrderId = null;
        /// <summary>
        /// Warehouse chosen earlier in this session. Save uses it only when the stored waybill has
        /// no warehouse, then overwrites it with the resolved id.
        /// </summary>
        private int? _selectedWarehouseId = null;
        private bool _isFromOrder = false;
        /// <summary>
        /// -1 unless the constructor was given a document type for a new, non-order waybill.
        /// </summary>
        private int _initialDocumentType = -1;
        private RepositoryItemLookUpEdit _repoUnitLookup;
        private RepositoryItemTextEdit _repoReadOnlyText;
        private RepositoryItemLookUpEdit _repoItemType;
        private Dictionary<int, List<KeyValuePair<int, string>>> _productUnitsCache = new Dictionary<int, List<KeyValuePair<int, string>>>();
        private Dictionary<int, ProductDisplayInfo> _productDisplayCache = new Dictionary<int, ProductDisplayInfo>();
        private Dictionary<int, ProductDisplayInfo> _serviceDisplayCache = new Dictionary<int, ProductDisplayInfo>();
        private Dictionary<int, string> _variantDisplayCache = new Dictionary<int, string>();
        private Dictionary<int, WelroRex.Core.Entities.ProductTrackingType> _productTrackingCache = new Dictionary<int, WelroRex.Core.Entities.ProductTrackingType>();
        private Dictionary<int, SerialLotPickerData> _waybillSerialLotData = new Dictionary<int, SerialLotPickerData>();
        /// <summary>
        /// Item type picked in the grid's new-item row before that row object exists. It is parked
        /// here until the row is created.
        /// </summary>
        private int? _pendingNewRowItemType = null;
        private bool _isSyncingAdjustment;
        private List<KeyValuePair<int, string>> _unitList;
        private WelroRex.Helpers.RepresentativeLookupHelper _repHelper;
        private WelroRex.Services.WaybillService _waybillService;
        private SpinEdit _spnExchangeRate;
        private LabelControl _lblExchangeRate;
        /// <summary>
        /// Maps the document type combo's SelectedIndex to a DocumentType. The combo items and this
        /// array must stay in the same order, or save stores the wrong type.
        /// </summary>
        private DocumentType[] _documentTypeValues;

        private IContainer components;
        private PanelControl panelTop;
        private LabelControl lblWaybillNumber;
        private TextEdit txtWaybillNumber;
        private LabelControl lblDocumentNumber;
        private TextEdit txtDocumentNumber;
        private LabelControl _lblWarehouse;
        private LookUpEdit _lookUpWarehouse;
        private LabelControl lblWaybillDate;
        private DateEdit dateWaybillDate;
        private LabelControl lblShipmentDate;
        private DateEdit dateShipmentDate;
        private LabelControl lblDocumentType;
        private ComboBoxEdit cmbDocumentType;
        private LabelControl lblFirm;
        private FirmLookupButtonEdit lookUpFirmCode;
        private FirmLookupButtonEdit lookUpFirmName;
        private LabelControl lblCurrency;
        private ComboBoxEdit cmbCurrency;
        private LabelControl lblStatus;
        private ComboBoxEdit cmbStatus;
        private LabelControl lblDescription;
        private MemoEdit txtDescription;
        private LabelControl lblShippingAddress;
        private MemoEdit txtShippingAddress;
        private LabelControl lblRepresentative;
        private LookUpEdit lookUpRepresentative;
        private GridControl gridControlDetails;
        private GridView gridViewDetails;
        private PanelControl panelFooter;
        private SplitContainerControl splitContainerFooter;
        private GridControl gridControlExpensesDiscounts;
        private GridView gridViewExpensesDiscounts;
        private GridControl gridControlTotals;
        private GridView gridViewTotals;
        private PanelControl panelBottom;

        public WaybillProcessForm()
        {
            InitializeComponent();
            WaybillID = 0;
        }
        /// <summary>
        /// The meaning of idOrType depends on the flags. (42, false, _) edits waybill 42. (42,
        /// true, true) starts a new waybill from order 42. (3, true, false) starts a new waybill
        /// with document type 3. _isFromOrder keeps whatever was passed, even in edit mode.
        /// </summary>
        public WaybillProcessForm(int idOrType, bool isNew, bool isFromOrder)
        {
            InitializeComponent();
            _isFromOrder = isFromOrder;

            if (isNew)
            {
                WaybillID = 0;
                if (isFromOrder)
                {
                    _sourceOrderId = idOrType;
                }
                else
                {
                    _initialDocumentType = idOrType;
                }
            }
            else
            {
                WaybillID = idOrType;
            }
        }
        protected override void ApplyLocalization()
        {
            // Base localization runs first, so the texts set below take precedence over anything
            // it assigns.
            base.ApplyLocalization();
            Text = Localization.LanguageManager.T("Form.Document.FormTitle");
            lblDescription.Text = Localization.LanguageManager.T("Form.Document.Description");
            lblDocumentType.Text = Localization.LanguageManager.T("Form.Document.Type");
            lblWaybillNumber.Text = Localization.LanguageManager.T("Form.Document.ReceiptNo");
            lblDocumentNumber.Text = Localization.LanguageManager.T("Form.Document.DocumentNo");
            splitContainerFooter.Panel1.Text = Localization.LanguageManager.T("Form.Document.ExpensesAndDiscounts");
            splitContainerFooter.Panel2.Text = Localization.LanguageManager.T("Form.Document.Totals");
        }
        /// <summary>
        /// Appends the document type and waybill number to the title only when both are non-blank;
        /// otherwise the title is left unchanged.
        /// </summary>
        private void UpdateWindowTitle()
        {
            try
            {
                // Falls back to the combo's free text when no item is selected; the
                // null-conditional chain covers controls that do not exist yet.
                var typeText = cmbDocumentType?.SelectedItem?.ToString() ?? cmbDocumentType?.Text;
                var number = txtWaybillNumber?.Text?.Trim();
                if (!string.IsNullOrWhiteSpace(typeText) && !string.IsNullOrWhiteSpace(number))
                    Text = $"{FormTitle} ({typeText} - {number})";
            }
            catch { }
        }

        // Form kısayolları
        private void WaybillProcessForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+S and Escape reuse the button handlers. SuppressKeyPress keeps the key from
            // also reaching the focused editor.
            if (e.Control && e.KeyCode == Keys.S)
            {
                e.SuppressKeyPress = true;
                btnSave_Click(sender, e);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                btnCancel_Click(sender, e);
            }
        }
        /// <summary>
        /// Deleting grid rows needs Shift+Delete. A plain Delete is swallowed so it cannot remove
        /// rows by accident, and any exception goes to the shared error handler.
        /// </summary>
        private void WaybillGridView_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode != Keys.Delete)
                    return;

                // Shift olmadan Delete tuşu ile silme işlemi yapılamaz
                if (!e.Shift)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    return;
                }

                if (sender is not GridView gridView)
                    return;

                // Cell editörü açıksa önce commit et; DataRowView cast'i bu yüzden patlıyordu
                gridView.CloseEditor();
                gridView.UpdateCurrentRow();

                // The new-item row has no data behind it, so there is nothing to delete.
                if (gridView.FocusedRowHandle == GridControl.NewItemRowHandle)
                    return;

                // Negative handles are not data rows, so they are filtered out. With nothing
                // selected, the count falls back to 1 for the focused row. For example, three
                // selected rows give the plural prompt with 3.
                var selectedHandles = gridView.GetSelectedRows().Where(h => h >= 0).ToList();
                int count = selectedHandles.Count > 0 ? selectedHandles.Count : 1;

                string msg = count == 1
                    ? LanguageManager.T("Common.DeleteRowConfirm")
                    : string.Format(LanguageManager.T("Common.DeleteRowsConfirm"), count);

                if (!WelroRex.Helpers.BravatixMessageBox.AskDelete(msg))
                    return;

                // Deletes the selection when there is one, otherwise only the focused row,
                // matching the count shown in the prompt.
                if (selectedHandles.Count > 0)
                    gridView.DeleteSelectedRows();
                else
                    gridView.DeleteRow(gridView.FocusedRowHandle);

                e.Handled = true;
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Common.DeleteRowError"));
            }
        }
        /// <summary>
        /// Applies an item type chosen from the dropdown as soon as the list closes, instead of
        /// waiting for the editor to lose focus. It acts only on the ItemType column.
        /// </summary>
        private void RepoItemType_CloseUp(object sender, CloseUpEventArgs e)
        {
            try
            {
                if (!(gridControlDetails.MainView is GridView gv)) return;
                if (gv.FocusedColumn == null || gv.FocusedColumn.FieldName != "ItemType") return;

                // Yeni satır handle'ı: value pending'e kaydedilir,
                // DetailsList_ListChanged içinde newRow.ItemType'a uygulanır.
                int newItemType;
                // A value that cannot be converted to an int, such as an empty choice, leaves the
                // row unchanged.
                try { newItemType = Convert.ToInt32(e.Value); } catch { return; }

                if (gv.FocusedRowHandle == GridControl.NewItemRowHandle)
                    _pendingNewRowItemType = newItemType;

                // Writing the cell and refreshing the row makes type-dependent cells redraw at
                // once. Any failure is ignored so the dropdown never throws.
                gv.SetRowCellValue(gv.FocusedRowHandle, "ItemType", newItemType);
                gv.RefreshRow(gv.FocusedRowHandle);
            }
            catch { }
        }
        /// <summary>
        /// Runs the save in a fixed order: validate, write the header, unbook the old lines, write
        /// the new lines, write serial/lot data and order status, commit, then request approval.
        /// Every early return happens before anything is committed.
        /// </summary>
        protected override async void btnSave_Click(object sender, EventArgs e)
        {
            SaveHandlerWasCalled = true;
            if (_isProcessing) return;
            _isProcessing = true;
            // Snapshot used by the catch block. For a new waybill it stays 0 until commit, so a
            // rolled-back insert does not leave a key that was never stored.
            int waybillIdBeforeSave = WaybillID;

            try
            {
                // ========== VALIDASYON 1: İrsaliye No ==========
                if (string.IsNullOrWhiteSpace(txtWaybillNumber.Text))
                {
                    XtraMessageBox.Show(LanguageManager.T("Validation.WaybillNumberRequired"), LanguageManager.T("MsgTitle.Warning"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // ========== VALIDASYON 2: Firma seçimi ==========
                if (lookUpFirmCode.SelectedId == null)
                {
                    WelroRex.Helpers.BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.SelectFirm"));
                    return;
                }

                if (MainForm.ActiveCompanyId == null)
                {
                    XtraMessageBox.Show(LanguageManager.T("Form.Waybill.NoActiveCompany"), LanguageManager.T("MsgTitle.Warning"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // ✅ Belge tarihi kapalı dönem kontrolü
                DateTime waybillDate = (dateWaybillDate.EditValue as DateTime?) ?? DateTime.Now;
                if (!FiscalYearService.IsPeriodOpenForDate(MainForm.ConnectionString, waybillDate, MainForm.ActiveCompanyId.Value))
                {
                    WelroRex.Helpers.BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.PeriodClosed"));
                    return;
                }

                // ========== VALIDASYON 3: Detay satırları (boş satır kontrolü) ==========
                // Sadece geçerli data olan satırları filtrele
                var validDetails = detailsList?.Where(CanPersistDetail).ToList();

                // En az 1 geçerli satır olmalı
                if (validDetails == null || validDetails.Count == 0)
                {
                    // Boş irsaliye uyarısı
                    WelroRex.Helpers.BravatixMessageBox.ShowWarning(LanguageManager.T("Form.Waybill.EmptyWaybill"), LanguageManager.T("Form.Waybill.EmptyWaybillTitle"));
                    return;
                }

                using (SuiteDbContext context = new SuiteDbContext(MainForm.ConnectionString))
                using (var transaction = context.Database.BeginTransaction())
                {
                    Waybill waybill;

                    // An existing waybill is loaded into the context so the header fields below
                    // update it in place. A new one gets creation stamps instead of update stamps.
                    if (WaybillID > 0)
                    {
                        // MEVCUT İRSALİYE
                        waybill = context.waybills.Find(WaybillID);
                        if (waybill == null)
                        {
                            XtraMessageBox.Show(LanguageManager.T("Form.Waybill.NotFound"), LanguageManager.T("MsgTitle.Error"),
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            // Returning inside the using blocks disposes the transaction without a
                            // commit; nothing has been written at this point.
                            return;
                        }
                        waybill.UpdateDate = DateTime.Now;
                        waybill.UpdatedBy = Environment.UserName;
                    }
                    else
                    {
                        // YENİ İRSALİYE
                        waybill = new Waybill
                        {
                            CreateDate = DateTime.Now,
                            CreatedBy = Environment.UserName
                        };
                        context.waybills.Add(waybill);
                    }

                    // Common fields
                    waybill.WaybillNumber = txtWaybillNumber.Text.Trim();
                    waybill.DocumentNumber = txtDocumentNumber.Text?.Trim();
                    waybill.WaybillDate = (dateWaybillDate.EditValue as DateTime?) ?? DateTime.Now;
                    waybill.ShipmentDate = dateShipmentDate.EditValue as DateTime?;
                    // Both combos are read by index. Status is cast straight to the enum, so the
                    // status items must follow the enum's numeric order.
                    waybill.DocumentType = _documentTypeValues[cmbDocumentType.SelectedIndex];
                    waybill.Status = (WaybillStatus)cmbStatus.SelectedIndex;
                    waybill.Description = txtDescription.Text;
                    waybill.ShippingAddress = txtShippingAddress.Text;
                    waybill.SourceOrderId = _sourceOrderId;
                    waybill.FirmId = lookUpFirmCode.SelectedId;
                    waybill.RepresentativeId = _repHelper?.SelectedRepresentativeId;

                    // Depo: edit/order akışında mevcut DB değeri korunur (olmayan depoya fallback yok)
                    int? resolvedWarehouseId = GetOrAskWarehouseId(context, waybill.WarehouseId ?? _selectedWarehouseId);
                    if (resolvedWarehouseId == null)
                    {
                        XtraMessageBox.Show(LanguageManager.T("Form.Waybill.WarehouseRequired"), LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    // ✅ Firma çerçevesi kilidi — irsaliye aktif firmaya kilitlenir
                    waybill.CompanyId = MainForm.ActiveCompanyId;
                    // NOT: Transaction'ları WarehouseId ile DB'den sorguluyoruz
                    // WaybillDetail.WarehouseId bilerek kullanılmıyor (deprecated field)
                    waybill.WarehouseId = resolvedWarehouseId;
                    _selectedWarehouseId = resolvedWarehouseId;

                    // Döviz / kur — formda seçilen para birimi irsaliyeye kaydedilir.
                    CurrencyItem selCurrency = cmbCurrency.SelectedItem as CurrencyItem;
                    waybill.Currency = selCurrency?.Id;

                    // Kur — formdaki SpinEdit'ten, yoksa boşaltılır
                    if (_spnExchangeRate?.EditValue != null && Convert.ToDecimal(_spnExchangeRate.EditValue) > 0)
                    {
                        waybill.ExchangeRate = Convert.ToDecimal(_spnExchangeRate.EditValue);
                    }
                    else
                    {
                        waybill.ExchangeRate = null;
                    }

                    // The first save assigns the new key, which the detail, expense and discount
                    // rows below need as their foreign key.
                    await context.SaveChangesAsync();
                    WaybillID = waybill.ID;

                    // Sadece kalıcı SQL satırlarını eski halleriyle çıkar. Query DetailList'e geri basmıyoruz;
                    // o yolda garbage QueryState satırları kayıtlara tekrar giriyordu.
                    var existingDetails = context.waybillDetails.Where(d => d.WaybillId == WaybillID).ToList();
                    // Serial/lot movements of the old lines are removed and saved before the lines
                    // themselves are replaced.
                    DeleteWaybillSerialLotMovements(context, existingDetails);
                    await context.SaveChangesAsync();

                    // Sipariş bağlantısı olan detayların ShippedQuantity düşümü
                    foreach (var oldDetail in existingDetails)
                    {
                        if (oldDetail.SourceOrderDetailId != null)
                        {
                            var oldOrderDetail = context.orderDetails.Find(oldDetail.SourceOrderDetailId.Value);
                            if (oldOrderDetail != null)
                            {
                                oldOrderDetail.ShippedQuantity -= oldDetail.Quantity;
                                if (oldOrderDetail.ShippedQuantity < 0)
                                    oldOrderDetail.ShippedQuantity = 0;
                            }
                        }
                    }

                    // Existing details temizle
                    context.waybillDetails.RemoveRange(existingDetails);

                    // Yeni detayları ekle
                    int lineNr = 1;
                    foreach (var detail in validDetails)
                    {
                        detail.WaybillId = WaybillID;
                        detail.LineNr = lineNr++;
                        context.waybillDetails.Add(detail);

                        // Only product or service lines linked to an order line are booked.
                        // Continuing the example, remaining is 10 - 2 = 8, so a new quantity of 5
                        // is accepted and shipped becomes 7, while 9 throws. The exception rolls
                        // the whole transaction back.
                        if (IsProductOrService(detail.ItemType) &&
                            detail.SourceOrderDetailId != null)
                        {
                            var orderDetail = context.orderDetails.Find(detail.SourceOrderDetailId.Value);
                            if (orderDetail != null)
                            {
                                decimal remaining = orderDetail.Quantity - orderDetail.ShippedQuantity;
                                if (detail.Quantity > remaining)
                                {
                                    throw new InvalidOperationException(
                                        string.Format(LanguageManager.T("Form.Waybill.ShippedQuantityExceeds"),
                                            detail.LineNr));
                                }
                                orderDetail.ShippedQuantity += detail.Quantity;
                            }
                        }
                    }

                    // General Expenses & Discounts
                    var oldExpenses = context.waybillGeneralExpenses.Where(ex => ex.WaybillId == WaybillID).ToList();
                    context.waybillGeneralExpenses.RemoveRange(oldExpenses);

                    var oldDiscounts = context.waybillGeneralDiscounts.Where(disc => disc.WaybillId == WaybillID).ToList();
                    context.waybillGeneralDiscounts.RemoveRange(oldDiscounts);

                    // Rows are sorted by comparing Type with the translated labels. A row whose
                    // Type matches neither label in the current language is not saved.
                    foreach (var item in expensesDiscountsList)
                    {
                        if (item.Type == LanguageManager.T("Common.Expense"))
                        {
                            context.waybillGeneralExpenses.Add(new WaybillGeneralExpense
                            {
                                WaybillId = WaybillID,
                                Description = item.Description,
                                ExpenseAmount = item.Amount
                            });
                        }
                        else if (item.Type == LanguageManager.T("Common.Discount"))
                        {
                            context.waybillGeneralDiscounts.Add(new WaybillGeneralDiscount
                            {
                                WaybillId = WaybillID,
                                Description = item.Description,
                                DiscountAmount = item.Amount
                            });
                        }
                    }

                    await context.SaveChangesAsync();

                    // Toplama seri/lot seçimleri detaylardan sonra kaydedilir; detay Id'si gerekebilir
                    var savedDetails = context.waybillDetails.Where(d => d.WaybillId == WaybillID).ToList();
                    SaveWaybillSerialLotMovements(context, savedDetails, waybill.WarehouseId);
                    await context.SaveChangesAsync();

                    // Sipariş status güncelle
                    if (_sourceOrderId.HasValue)
                    {
                        var order = context.orders.Find(_sourceOrderId.Value);
                        if (order != null)
                        {
                            var orderDetails = context.orderDetails
                                .Where(d => d.OrderId == _sourceOrderId.Value)
                                .ToList();

                            // Order status follows every line of the order, not just this waybill.
                            // All lines fully shipped gives Shipped, some shipped gives
                            // PartiallyShipped, and none gives Pending. An order with no lines
                            // ends up Pending because allShipped needs at least one line.
                            bool anyShipped = orderDetails.Any(d => d.ShippedQuantity > 0);
                            bool allShipped = orderDetails.Count > 0 &&
                                              orderDetails.All(d => d.ShippedQuantity >= d.Quantity);

                            if (allShipped)
                                order.Status = OrderStatus.Shipped;
                            else if (anyShipped)
                                order.Status = OrderStatus.PartiallyShipped;
                            else
                                order.Status = OrderStatus.Pending;

                            order.UpdateDate = DateTime.Now;
                            order.UpdatedBy = Environment.UserName;
                            await context.SaveChangesAsync();
                        }
                    }

                    transaction.Commit();
                    // After commit the snapshot takes the saved key, so a failure during approval
                    // no longer resets WaybillID.
                    waybillIdBeforeSave = WaybillID;
                }

                // Onay sürecine gönder (soft — ayar kapalıysa no-op).
                // Alt satırdan gelen son toplam: "Genel Toplam" satırı.
                decimal? approvalAmount = totalsList?.FirstOrDefault(t => t.Label == LanguageManager.T("Common.GrandTotal"))?.Amount;
                ApprovalHelper.TrySubmitForApproval(
                    ApprovalDocumentType.Waybill, WaybillID,
                    txtWaybillNumber.Text.Trim(), approvalAmount);

                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                // If the error happens before commit, the transaction is disposed without
                // committing, so the key goes back to its value from before the save.
                WaybillID = waybillIdBeforeSave; // rolled back: a new waybill has no row yet
                AppErrorHandler.Handle(ex, LanguageManager.T("Form.Waybill.SaveError"));
            }
            finally
            {
                _isProcessing = false;
            }
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        private bool HasChanges()
        {
            return detailsList?.Count > 0 || expensesDiscountsList?.Count > 0;
        }
        private void LogEvent(string msg)
        {
            try { }
            catch { }
        }

        /// <summary>
        /// Builds the exchange rate label and spin editor in code, to the right of the currency
        /// combo. It needs cmbCurrency to already be placed in its parent.
        /// </summary>
        private void InitializeExchangeRateControl()
        {
            // UI elementleri oluştur
            _lblExchangeRate = new LabelControl
            {
                Text = LanguageManager.T("Entity.Invoice.ExchangeRate") + ":",
                Location = new System.Drawing.Point(cmbCurrency.Right + 10, cmbCurrency.Top + 3)
            };

            _spnExchangeRate = new SpinEdit
            {
                Location = new System.Drawing.Point(_lblExchangeRate.Right + 5, cmbCurrency.Top),
                Width = 100
            };
            // Display, edit format and mask all use four decimals, and the value is limited to 0
            // through 999999.
            _spnExchangeRate.Properties.DisplayFormat.FormatString = "N4";
            _spnExchangeRate.Properties.EditFormat.FormatString = "N4";
            _spnExchangeRate.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            _spnExchangeRate.Properties.Mask.EditMask = "N4";
            _spnExchangeRate.Properties.MinValue = 0;
            _spnExchangeRate.Properties.MaxValue = 999999;

            // Form'a ekle
            var parent = cmbCurrency.Parent;
            parent.Controls.Add(_lblExchangeRate);
            parent.Controls.Add(_spnExchangeRate);
            _lblExchangeRate.Visible = false;
            _spnExchangeRate.Visible = false;

            // Cmb currency değiştiğinde güncelle
            cmbCurrency.SelectedIndexChanged += CmbCurrency_SelectedIndexChanged;
        }
    }
}
