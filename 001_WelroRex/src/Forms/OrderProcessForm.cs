/*
 * Defines the order entry form's fields, constructors, load sequence and save. The constructors
 * choose between a new blank order, a new order from a quote, and editing an existing order. Load
 * builds the combos and lookups and binds three BindingLists to the detail, expenses/discounts and
 * totals grids. It then loads the order, loads the quote, or prepares a draft with a generated
 * number. The save validates the header, writes the order, replaces all its detail, expense and
 * discount rows, and marks the source quote, all in one transaction; it then submits the order for
 * approval.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Business.Services;
using WelroRex.Controls.Lookup;
using WelroRex.Core;
using WelroRex.Core.Entities;
using WelroRex.Core.Numbering;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

// ⭐ Müşteri Siparişi Formu - Orders tablosu
namespace WelroRex.Forms
{
    public partial class OrderProcessForm : BaseProcessForm
    {
        /// <summary>
        /// 0 marks a new order; the save sets the new row's ID after the first SaveChangesAsync.
        /// </summary>
        public int OrderID;
        private readonly OrderService _orderService;
        /// <summary>
        /// Shared by btnSave_Click as a double-click guard and by the firm pickers to stop their
        /// mutual sync from echoing.
        /// </summary>
        private bool _isProcessing = false;

        /// <summary>
        /// The three lists are created in OrderProcessForm_Load and are null before it, so
        /// CalculateTotals and the grid handlers must not run earlier.
        /// </summary>
        private BindingList<OrderDetail> detailsList;
        private BindingList<ExpenseDiscountItem> expensesDiscountsList;
        private BindingList<TotalItem> totalsList;

        // Order from Quote Functionality
        private int? _sourceQuoteId;

        /// <summary>
        /// Warehouse from the picker or its first-entry default; the save prefers the order's
        /// stored warehouse and writes the final choice back here.
        /// </summary>
        private int? _selectedWarehouseId;
        /// <summary>
        /// Set only by the three-argument constructor; together with _sourceQuoteId it selects
        /// quote loading on open and the quote status update on save.
        /// </summary>
        private bool _isFromQuote;

        // Inline edit icin repository item'lar (constructor init)
        private RepositoryItemLookUpEdit _repoUnitLookup;
        /// <summary>
        /// Read-only editor that GridView_CustomRowCellEdit puts into cells that must not be edited
        /// for the row's item type.
        /// </summary>
        private RepositoryItemTextEdit _repoReadOnlyText;

        // Yeni satirda ItemType package ici UI akisinda dogru gelmeyebildigi icin sakla
        private RepositoryItemLookUpEdit _repoItemType;
        /// <summary>
        /// Set by RepoItemType_CloseUp only while the new-item row is focused.
        /// </summary>
        private int? _pendingNewRowItemType;
        private bool _isSyncingAdjustment;

        private List<KeyValuePair<int, string>> _unitList;

        private RepresentativeLookupHelper _repHelper;

        // Belge kurunu UI uzerinden duzenlemek icin (ana ekranda excrate yerine)
        private SpinEdit _spnExchangeRate;
        private LabelControl _lblExchangeRate;

        /// <summary>
        /// Filled by LoadComboBoxes; item i of cmbDocumentType corresponds to element i here.
        /// </summary>
        private DocumentType[] _documentTypeValues;

        private PanelControl panelTop;
        private LabelControl lblOrderNumber;
        private TextEdit txtOrderNumber;
        private LabelControl lblDocumentNumber;
        private TextEdit txtDocumentNumber;
        private LabelControl _lblWarehouse;
        private LookUpEdit _lookUpWarehouse;
        private LabelControl lblOrderDate;
        private DateEdit dateOrderDate;
        private LabelControl lblDeliveryDate;
        private DateEdit dateDeliveryDate;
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

        protected override AppPermission? FormModule => AppPermission.Orders;
        protected override string FormHelpKey => "OrderProcess";

        protected override ApprovalDocumentType? ApprovalDocType => ApprovalDocumentType.Order;
        /// <summary>
        /// Approval requests use the order's ID, which stays 0 until the first save.
        /// </summary>
        protected override int ApprovalDocumentId => OrderID;

        /// <summary>
        /// -1 means no document type was passed in; Load then selects the first entry.
        /// </summary>
        private int _initialDocumentType = -1;
        /// <summary>
        /// Per-product unit key/text pairs, filled on demand for the Unit column's lookup editor.
        /// </summary>
        private Dictionary<int, List<KeyValuePair<int, string>>> _productUnitsCache = new Dictionary<int, List<KeyValuePair<int, string>>>();
        private Dictionary<int, ProductDisplayInfo> _productDisplayCache = new Dictionary<int, ProductDisplayInfo>();
        private Dictionary<int, ProductDisplayInfo> _serviceDisplayCache = new Dictionary<int, ProductDisplayInfo>();
        private Dictionary<int, string> _variantDisplayCache = new Dictionary<int, string>();

        // Yeni order olusturma
        public OrderProcessForm()
        {
            InitializeComponent();
            _orderService = new OrderService(MainForm.ConnectionString);
            this.OrderID = 0;
        }

        // Mevcut order duzenleme veya yeni order olusturma
        public OrderProcessForm(int idOrType, bool isNew, bool isFromQuote)
        {
            InitializeComponent();
            _orderService = new OrderService(MainForm.ConnectionString);

            _isFromQuote = isFromQuote;

            // idOrType is a quote id when creating from a quote, a DocumentType value for a plain
            // new order, and the order id when editing.
            if (isNew)
            {
                this.OrderID = 0; // Yeni order
                if (isFromQuote)
                {
                    _sourceQuoteId = idOrType;
                }
                else
                {
                    _initialDocumentType = idOrType;
                }
            }
            else
            {
                this.OrderID = idOrType; // Order duzenleme
            }
        }

        protected override void ApplyLocalization()
        {
            base.ApplyLocalization();
            Text = LanguageManager.T("Form.Document.FormTitle");
            lblDescription.Text = LanguageManager.T("Form.Document.Description");
            lblDocumentType.Text = LanguageManager.T("Form.Document.Type");
            lblOrderNumber.Text = LanguageManager.T("Form.Document.ReceiptNo");
            lblDocumentNumber.Text = LanguageManager.T("Form.Document.DocumentNo");
            splitContainerFooter.Panel1.Text = LanguageManager.T("Form.Document.ExpensesAndDiscounts");
            splitContainerFooter.Panel2.Text = LanguageManager.T("Form.Document.Totals");
        }

        /// <summary>
        /// async void because this is an event handler; exceptions from the awaited loads are
        /// caught and reported here. The combos and lookups are set up first, then the lists are
        /// bound and the grids configured, and only then is data loaded, because the loads and
        /// CalculateTotals use those lists.
        /// </summary>
        private async void OrderProcessForm_Load(object sender, EventArgs e)
        {
            try
            {
                LoadComboBoxes();
                InitializeExchangeRateControl();
                InitializeFirmLookup();
                InitializeRepresentativeLookup();
                InitializeWarehouseSelectorControl();

                detailsList = new BindingList<OrderDetail>();
                gridControlDetails.DataSource = detailsList;

                expensesDiscountsList = new BindingList<ExpenseDiscountItem>();
                gridControlExpensesDiscounts.DataSource = expensesDiscountsList;

                totalsList = new BindingList<TotalItem>();
                gridControlTotals.DataSource = totalsList;

                ConfigureDetailGrid();
                ConfigureExpensesDiscountsGrid();
                ConfigureTotalsGrid();

                if (OrderID > 0)
                {
                    await LoadOrderAsync();
                    LoadApprovalStatus();
                }
                else
                {
                    // Yeni order
                    if (_isFromQuote && _sourceQuoteId.HasValue)
                    {
                        await LoadFromQuoteAsync(_sourceQuoteId.Value);
                    }
                    else
                    {
                        // Bos yeni order
                        dateOrderDate.EditValue = DateTime.Now;
                        dateDeliveryDate.EditValue = DateTime.Now.AddDays(7);

                        if (_initialDocumentType >= 0)
                        {
                            // A type missing from the enum makes IndexOf return −1, which falls
                            // back to the first entry.
                            int docTypeIndex = Array.IndexOf(_documentTypeValues, (DocumentType)_initialDocumentType);
                            cmbDocumentType.SelectedIndex = docTypeIndex >= 0 ? docTypeIndex : 0;
                        }
                        else
                        {
                            cmbDocumentType.SelectedIndex = 0; // ORDER
                        }

                        cmbStatus.SelectedIndex = 0; // DRAFT

                        // The number is generated from the order date set just above.
                        GenerateOrderNumber();
                        CalculateTotals();
                    }
                }

                // Belge Türü sabit - sadece goruntulenebilir (kullanici degistiremez)
                cmbDocumentType.Properties.ReadOnly = true;
                ApplySelectedWarehouseToUi();
                UpdateWindowTitle();
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Form.Order.LoadError"));
            }
        }

        /// <summary>
        /// Appends document type and order number to the base title only when both are present; any
        /// exception is ignored so the title cannot stop loading.
        /// </summary>
        private void UpdateWindowTitle()
        {
            try
            {
                string docType = cmbDocumentType.SelectedItem?.ToString() ?? cmbDocumentType.Text;
                string orderNumber = txtOrderNumber.Text?.Trim();
                if (!string.IsNullOrWhiteSpace(docType) && !string.IsNullOrWhiteSpace(orderNumber))
                {
                    this.Text = FormTitle + " (" + docType + " - " + orderNumber + ")";
                }
            }
            catch { }
        }

        /// <summary>
        /// Asks the document numberer for the next ORDER number for the active company, with a
        /// yearly reset and the default template shown, dated by the order date field. Without an
        /// active company the box is left unchanged. On failure the box is cleared, which blocks
        /// saving until a number is entered, because the save requires one.
        /// </summary>
        private void GenerateOrderNumber()
        {
            try
            {
                if (!MainForm.ActiveCompanyId.HasValue) return;

                var generator = new SqlServerDocumentNumberator();
                var request = new DocumentNumberRequest
                {
                    DocumentKey = "ORDER",
                    CompanyId = MainForm.ActiveCompanyId,
                    ScopeKey = "GLOBAL",
                    DocumentDate = dateOrderDate.EditValue as DateTime? ?? DateTime.Now,
                    ResetPolicy = DocumentNumberResetPolicy.Yearly,
                    DefaultTemplate = "SIP-{YYYY}-{SEQ:6}",
                    StartNumber = 1,
                    Step = 1
                };

                var result = generator.GetNext(MainForm.ConnectionString, request);
                txtOrderNumber.Text = result.Number;
            }
            catch (Exception ex)
            {
                txtOrderNumber.Text = string.Empty;
                AppErrorHandler.Handle(ex, ex.Message);
            }
        }

        /// <summary>
        /// A plain Delete is swallowed; only Shift+Delete removes rows, after confirmation,
        /// deleting either the selected data rows or the focused row.
        /// </summary>
        private void OrderGridView_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode != Keys.Delete)
                    return;

                // Delete tek basina: satir silinmez, tus yutulur.
                if (!e.Shift)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    return;
                }

                var gridView = sender as GridView;
                if (gridView == null)
                    return;

                // Closing the editor and posting the current row first commits any pending cell
                // edit before deletion.
                gridView.CloseEditor();
                gridView.UpdateCurrentRow();

                // The new-item row is not a stored row, so nothing is deleted there.
                if (gridView.FocusedRowHandle == GridControl.NewItemRowHandle)
                    return;

                var selectedRows = gridView.GetSelectedRows()
                    .Where(h => h >= 0)
                    .ToList();
                // Negative handles (group and new-item rows) are dropped; with no data row
                // selected, the focused row counts as one.
                int count = selectedRows.Count > 0 ? selectedRows.Count : 1;

                var confirmMsg = count == 1
                    ? LanguageManager.T("Common.DeleteRowConfirm")
                    : string.Format(LanguageManager.T("Common.DeleteRowsConfirm"), count);
                if (!BravatixMessageBox.AskDelete(confirmMsg, null))
                    return;

                if (selectedRows.Count > 0)
                {
                    gridView.DeleteSelectedRows();
                }
                else
                {
                    gridView.DeleteRow(gridView.FocusedRowHandle);
                }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Common.DeleteRowError"));
            }
        }

        /// <summary>
        /// When the ItemType dropdown closes, writes the chosen value into the focused row at once
        /// and remembers it for the new-item row. Non-numeric values and any error are ignored.
        /// </summary>
        private void RepoItemType_CloseUp(object sender, DevExpress.XtraEditors.Controls.CloseUpEventArgs e)
        {
            try
            {
                var gridView = gridControlDetails.MainView as GridView;
                if (gridView == null) return;

                if (gridView.FocusedColumn == null || gridView.FocusedColumn.FieldName != "ItemType")
                    return;

                int selected;
                try { selected = Convert.ToInt32(e.Value); } catch { return; }

                if (gridView.FocusedRowHandle == GridControl.NewItemRowHandle)
                    _pendingNewRowItemType = selected;

                gridView.SetRowCellValue(gridView.FocusedRowHandle, "ItemType", selected);
                gridView.RefreshRow(gridView.FocusedRowHandle);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Saves the order in one database transaction. Checks run in this order: order number,
        /// firm, active company, open fiscal period. Any failing check shows a warning and returns
        /// before anything is written.
        /// </summary>
        protected override async void btnSave_Click(object sender, EventArgs e)
        {
            SaveHandlerWasCalled = true;

            // Blocks a second click while the awaited saves run; the finally block clears the
            // flag.
            if (_isProcessing) return;
            _isProcessing = true;
            // Kept so the catch can restore OrderID if a later step throws after a new order has
            // received a provisional ID.
            int orderIdBeforeSave = OrderID;

            try
            {
                if (string.IsNullOrWhiteSpace(txtOrderNumber.Text))
                {
                    XtraMessageBox.Show(LanguageManager.T("Validation.OrderNumberRequired"), LanguageManager.T("MsgTitle.Warning"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                if (lookUpFirmCode.SelectedId == null)
                {
                    BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.SelectFirm"), null);
                    return;
                }

                if (MainForm.ActiveCompanyId == null)
                {
                    XtraMessageBox.Show(LanguageManager.T("Form.Order.NoActiveCompany"), LanguageManager.T("MsgTitle.Warning"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // === DONEM KONTROLU ===
                DateTime orderDate = dateOrderDate.EditValue as DateTime? ?? DateTime.Now;
                if (!FiscalYearService.IsPeriodOpenForDate(
                        MainForm.ConnectionString, orderDate,
                        MainForm.ActiveCompanyId.GetValueOrDefault()))
                {
                    BravatixMessageBox.ShowWarning(
                        LanguageManager.T("Validation.PeriodClosed"), null);
                    return;
                }

                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                using (var transaction = context.Database.BeginTransaction())
                {
                    Order sip;

                    if (OrderID > 0)
                    {
                        // Editing loads the tracked row and stamps the update time and user; a new
                        // order is added with creation stamps instead.
                        sip = context.orders.Find(OrderID);
                        if (sip == null)
                        {
                            DevExpress.XtraEditors.XtraMessageBox.Show(LanguageManager.T("Form.Order.NotFound"), LanguageManager.T("MsgTitle.Error"),
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        sip.UpdateDate = DateTime.Now;
                        sip.UpdatedBy = Environment.UserName;
                    }
                    else
                    {
                        sip = new Order
                        {
                            CreateDate = DateTime.Now,
                            CreatedBy = Environment.UserName
                        };
                        context.orders.Add(sip);
                    }

                    sip.OrderNumber = txtOrderNumber.Text.Trim();
                    sip.DocumentNumber = txtDocumentNumber.Text?.Trim();
                    sip.OrderDate = dateOrderDate.EditValue as DateTime? ?? DateTime.Now;
                    sip.DeliveryDate = dateDeliveryDate.EditValue as DateTime?;
                    // The index-to-enum mapping relies on LoadComboBoxes having filled both combos
                    // in enum order.
                    sip.DocumentType = _documentTypeValues[cmbDocumentType.SelectedIndex];
                    sip.Status = (OrderStatus)cmbStatus.SelectedIndex;
                    sip.Description = txtDescription.Text;
                    sip.SourceQuoteId = _sourceQuoteId;
                    sip.FirmId = lookUpFirmCode.SelectedId;
                    sip.RepresentativeId = _repHelper?.SelectedRepresentativeId;

                    // WarehouseId - Zorunlu FK
                    var warehouseIdToSave = GetOrAskWarehouseId(context, sip.WarehouseId ?? _selectedWarehouseId);
                    if (!warehouseIdToSave.HasValue)
                    {
                        XtraMessageBox.Show(LanguageManager.T("Form.Order.WarehouseRequired"),
                            LanguageManager.T("MsgTitle.Warning"),
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    sip.CompanyId = MainForm.ActiveCompanyId;
                    sip.WarehouseId = warehouseIdToSave;
                    _selectedWarehouseId = warehouseIdToSave;

                    // The currency Id comes from the selected CurrencyItem, so an unselected combo
                    // stores null.
                    var currency = cmbCurrency.SelectedItem as CurrencyItem;
                    sip.Currency = currency?.Id;
                    // Kur: kullanicinin girdigi degeri kaydet
                    if (_spnExchangeRate?.EditValue != null &&
                        Convert.ToDecimal(_spnExchangeRate.EditValue) > 0)
                        sip.ExchangeRate = Convert.ToDecimal(_spnExchangeRate.EditValue);
                    else
                        sip.ExchangeRate = null;

                    await context.SaveChangesAsync(); // ID'yi al
                // From here OrderID holds the new ID, even though the transaction is not yet
                // committed.
                OrderID = sip.ID;

                    // Detaylar
                    var existingDetails = context.orderDetails.Where(d => d.OrderId == OrderID).ToList();
                    // Detail rows are replaced wholesale, so the save stops if any existing detail
                    // is the SourceOrderDetailId of a waybill detail.
                    var existingDetailIds = existingDetails.Select(d => d.ID).ToList();

                    // Check if details are referenced in other tables
                    var isReferencedInWaybill = context.waybillDetails.Any(w => w.SourceOrderDetailId.HasValue && existingDetailIds.Contains(w.SourceOrderDetailId.Value));

                    if (isReferencedInWaybill)
                    {
                        DevExpress.XtraEditors.XtraMessageBox.Show(LanguageManager.T("Form.Order.CannotDeleteReferencedRows"), LanguageManager.T("MsgTitle.Error"),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // Old rows are removed and the in-memory rows are added back, numbered only
                    // over rows CanPersistDetail accepts; for example, rows A, empty, B get LineNr
                    // 1 and 2.
                    context.orderDetails.RemoveRange(existingDetails);

                    int lineNr = 1;
                    foreach (var detail in detailsList)
                    {
                        if (CanPersistDetail(detail))
                        {
                            detail.OrderId = OrderID;
                            detail.LineNr = lineNr++;
                            context.orderDetails.Add(detail);
                        }
                    }

                    // Masraflar ve İskontolar
                    var existingExpenses = context.orderGeneralExpenses.Where(ex => ex.OrderId == OrderID).ToList();
                    context.orderGeneralExpenses.RemoveRange(existingExpenses);

                    var existingDiscounts = context.orderGeneralDiscounts.Where(disc => disc.OrderId == OrderID).ToList();
                    context.orderGeneralDiscounts.RemoveRange(existingDiscounts);

                    // Rows are matched by their localized Type text, the same strings the grid's
                    // combo offers; rows with any other text are not saved.
                    foreach (var item in expensesDiscountsList)
                    {
                        if (item.Type == LanguageManager.T("Common.Expense"))
                        {
                            context.orderGeneralExpenses.Add(new OrderGeneralExpense
                            {
                                OrderId = OrderID,
                                Description = item.Description,
                                ExpenseAmount = item.Amount
                            });
                        }
                        else if (item.Type == LanguageManager.T("Common.Discount"))
                        {
                            context.orderGeneralDiscounts.Add(new OrderGeneralDiscount
                            {
                                OrderId = OrderID,
                                Description = item.Description,
                                DiscountAmount = item.Amount
                            });
                        }
                    }

                    await context.SaveChangesAsync();

                    // Kaynak teklifin durumunu guncelle (Order'a cevrildi)
                    if (_sourceQuoteId.HasValue && _isFromQuote)
                    {
                        // The quote update runs inside the same transaction, so it is undone
                        // together with the order if a step fails.
                        var quote = context.quotes.Find(_sourceQuoteId.Value);
                        if (quote != null)
                        {
                            quote.Status = QuoteStatus.ConvertedToOrder;
                            quote.UpdateDate = DateTime.Now;
                            quote.UpdatedBy = Environment.UserName;
                            await context.SaveChangesAsync();
                        }
                    }

                    transaction.Commit();
                    // After commit the ID is final, so the catch keeps it if a later step throws.
                    orderIdBeforeSave = OrderID;
                }

                // The grand total is found by its localized label in totalsList; it is null if no
                // such row exists.
                decimal? grandTotal = totalsList.FirstOrDefault(t => t.Label == LanguageManager.T("Common.GrandTotal"))?.Amount;
                ApprovalHelper.TrySubmitForApproval(ApprovalDocumentType.Order, OrderID, txtOrderNumber.Text.Trim(), grandTotal);

                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception ex)
            {
                OrderID = orderIdBeforeSave; // rolled back: a new order has no row yet
                AppErrorHandler.Handle(ex, LanguageManager.T("Form.Order.SaveError"));
            }
            finally
            {
                _isProcessing = false;
            }
        }

        /// <summary>
        /// Only changes the tracked order's status; this method does not call SaveChanges.
        /// </summary>
        protected override void OnApprovalCompleted(SuiteDbContext context, ApprovalRequest request)
        {
            var order = context.orders.Find(request.DocumentId);
            if (order != null)
                order.Status = OrderStatus.Approved;
        }

        protected override void OnApprovalRejected(SuiteDbContext context, ApprovalRequest request)
        {
            // A rejected approval sets the order to Cancelled.
            var order = context.orders.Find(request.DocumentId);
            if (order != null)
                order.Status = OrderStatus.Cancelled;
        }

        protected override void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void LogEvent(string msg)
        {
            try
            {
            }
            catch { }
        }

        // ========== KUR (EXCHANGE RATE) UI ==========
        private void InitializeExchangeRateControl()
        {
            // Creates the exchange-rate label and spin editor next to the currency combo on the
            // same parent, hidden at first. Their positions are read from cmbCurrency, so the
            // combo must already be laid out. CmbCurrency_SelectedIndexChanged, attached at the
            // end, takes over from there.
            _lblExchangeRate = new LabelControl
            {
                Text = LanguageManager.T("Entity.Invoice.ExchangeRate") + ":",
                Location = new Point(cmbCurrency.Right + 10, cmbCurrency.Top + 3)
            };

            _spnExchangeRate = new SpinEdit
            {
                Location = new Point(_lblExchangeRate.Right + 5, cmbCurrency.Top),
                Width = 100
            };
            // Display, editing and the numeric mask all use four decimals. Values are bounded to
            // 0..999999, and the save stores null for 0.
            _spnExchangeRate.Properties.DisplayFormat.FormatString = "N4";
            _spnExchangeRate.Properties.EditFormat.FormatString = "N4";
            _spnExchangeRate.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            _spnExchangeRate.Properties.Mask.EditMask = "N4";
            _spnExchangeRate.Properties.MinValue = 0;
            _spnExchangeRate.Properties.MaxValue = 999999;

            var parent = cmbCurrency.Parent;
            parent.Controls.Add(_lblExchangeRate);
            parent.Controls.Add(_spnExchangeRate);

            _lblExchangeRate.Visible = false;
            _spnExchangeRate.Visible = false;

            cmbCurrency.SelectedIndexChanged += CmbCurrency_SelectedIndexChanged;
        }
    }
}
