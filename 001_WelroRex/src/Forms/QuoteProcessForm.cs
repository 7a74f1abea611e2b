// Ortak teklif düzenleme ekranı; yeni / görüntüle / düzenle akışının tek kaynağı.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Business.Services;
using WelroRex.Controls.Lookup;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Core.Models;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;
using WelroRex.Services;

namespace WelroRex.Forms
{
    /// <summary>
    /// Edits one quote: a header (number, dates, document type, status, firm, representative,
    /// currency and rate), a detail grid of item lines with discount and expense rows attached
    /// under them, a footer grid of document-level expenses and discounts, and a read-only totals
    /// grid. The Load handler builds lookups and grids, then either fills a new quote with a
    /// generated number or reads an existing one through QuoteService. Grid edits flow through
    /// CellValueChanged and the unbound-column handlers into CalculateTotals, which rebuilds
    /// totalsList from detailsList and expensesDiscountsList. Saving writes the header, replaces
    /// every stored line, expense and discount of the quote, then submits it for approval with the
    /// grand total.
    /// </summary>
    public class QuoteProcessForm : BaseProcessForm
    {
        /// <summary>
        /// Zero means a new quote; btnSave_Click sets it to the row's database ID right after the
        /// header is saved, and the detail, expense and discount rows written next are keyed by it.
        /// </summary>
        public int QuoteID = 0;
        /// <summary>
        /// Set for the whole of btnSave_Click so a second click is dropped while a save runs, and
        /// also briefly by the two firm lookup handlers so that copying a selection from one lookup
        /// to the other does not echo back.
        /// </summary>
        private bool _isProcessing = false;
        /// <summary>
        /// Set only by the second constructor for new quotes; QuoteProcessForm_Load looks the value
        /// up in _documentTypeValues and falls back to the first combo item when it is -1 or not
        /// found.
        /// </summary>
        private int _initialDocumentType = -1; // -1: None/Unknown, 0+: DocumentType value
        
        /// <summary>
        /// Created in QuoteProcessForm_Load and used only by LoadQuoteAsync to read an existing
        /// quote together with its lines, expenses and discounts.
        /// </summary>
        private QuoteService _quoteService;
        /// <summary>
        /// Holds the representative selection; btnSave_Click stores its SelectedRepresentativeId,
        /// and the code lookup's handler reloads the firm's primary representative through it
        /// whenever the firm changes.
        /// </summary>
        private RepresentativeLookupHelper _repHelper;

        // Binding Lists
        private BindingList<QuoteDetail> detailsList;
        /// <summary>
        /// Footer rows whose Type is the localized Expense or Discount text; rows with any other
        /// Type add nothing in CalculateTotals and are not saved.
        /// </summary>
        private BindingList<ExpenseDiscountItem> expensesDiscountsList;
        /// <summary>
        /// Cleared and refilled by every CalculateTotals call; btnSave_Click reads the grand total
        /// back from it by its localized label.
        /// </summary>
        private BindingList<TotalItem> totalsList;

        // Repositories
        private RepositoryItemLookUpEdit _repoUnitLookup;
        /// <summary>
        /// Shared read-only editor that GridView_CustomRowCellEdit swaps in for cells that do not
        /// apply to a row's item type, such as Unit on a discount row or AdjustmentRate on an item
        /// line.
        /// </summary>
        private RepositoryItemTextEdit _repoReadOnlyText;
        private RepositoryItemLookUpEdit _repoItemType;
        /// <summary>
        /// Item type chosen on the grid's new-item row before that row exists as a list object; the
        /// InitNewRow handler applies it once and then clears it.
        /// </summary>
        private int? _pendingNewRowItemType;
        /// <summary>
        /// True while GridView_CellValueChanged writes the paired rate or price of an adjustment
        /// row, so that this write is not synced back a second time.
        /// </summary>
        private bool _isSyncingAdjustment;
        /// <summary>
        /// All active units as (ID, name) pairs; GridView_CustomColumnDisplayText uses it to show a
        /// unit name for the unit ID stored on a line.
        /// </summary>
        private List<KeyValuePair<int, string>> _unitList;
        
        // Caches
        private Dictionary<int, List<KeyValuePair<int, string>>> _productUnitsCache = new Dictionary<int, List<KeyValuePair<int, string>>>();
        /// <summary>
        /// Code and name per product ID for the unbound ProductCode and ProductName columns; filled
        /// in bulk when a quote loads and one entry at a time when a product is picked.
        /// </summary>
        private Dictionary<int, ProductDisplayInfo> _productDisplayCache = new Dictionary<int, ProductDisplayInfo>();
        /// <summary>
        /// Same as the product cache but keyed by service ID; GridView_CustomUnboundColumnData
        /// checks the product cache first and this one only when the line has no cached product.
        /// </summary>
        private Dictionary<int, ProductDisplayInfo> _serviceDisplayCache = new Dictionary<int, ProductDisplayInfo>();
        /// <summary>
        /// Display text per variant ID, built from the variant code and its value combination
        /// label, read by the unbound VariantCode column.
        /// </summary>
        private Dictionary<int, string> _variantDisplayCache = new Dictionary<int, string>();

        // Exchange Rate Controls
        private SpinEdit _spnExchangeRate;
        /// <summary>
        /// The label and spin editor are created in code and placed to the right of cmbCurrency;
        /// both stay hidden while the selected currency is the company's base currency.
        /// </summary>
        private LabelControl _lblExchangeRate;

        /// <summary>
        /// Filled by LoadComboBoxes in the same order as the combo items, so a combo index maps to
        /// its enum value even when the enum's values are not 0, 1, 2 in sequence.
        /// </summary>
        private DocumentType[] _documentTypeValues; // Stores Enum values corresponding to ComboBox index

        // Designer Controls
        private System.ComponentModel.IContainer components = null;
        private PanelControl panelTop;
        private LabelControl lblQuoteNumber;
        private TextEdit txtQuoteNumber;
        private LabelControl lblQuoteDate;
        private DateEdit dateQuoteDate;
        private LabelControl lblValidUntil;
        private DateEdit dateValidUntil;
        private LabelControl lblDocumentType;
        private ComboBoxEdit cmbDocumentType;
        private LabelControl lblFirm;
        /// <summary>
        /// Two firm lookups, one searching by code and one by name, mirror each other's SelectedId;
        /// btnSave_Click and ApplyEuTaxIfNeeded read the firm only from the code lookup.
        /// </summary>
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
        /// <summary>
        /// Bound to detailsList; its columns, editors and event handlers are set up in
        /// ConfigureDetailGrid rather than in the designer code.
        /// </summary>
        private GridControl gridControlDetails;
        private GridView gridViewDetails;
        private PanelControl panelFooter;
        private SplitContainerControl splitContainerFooter;
        private GridControl gridControlExpensesDiscounts;
        private GridView gridViewExpensesDiscounts;
        private GridControl gridControlTotals;
        private GridView gridViewTotals;

        // Module + Help Key
        protected override AppPermission? FormModule => AppPermission.Quotes;
        protected override string FormHelpKey => "QuoteProcess";

        // Constructor 1: Designer geri uyumluluğu (QuoteID = 0, yeni kayıt)
        public QuoteProcessForm()
        {
            // Used without arguments the form opens as a new quote with no preset document type,
            // so the first document type is selected on load.
            InitializeComponent();
            this.QuoteID = 0;
        }

        // Constructor 2: Belge türü parametresi ile yeni kayıt ya da ID ile mevcut kayıt
        public QuoteProcessForm(int documentTypeOrId, bool isNewWithType = true)
        {
            // The integer is read as a DocumentType value when isNewWithType is true and as an
            // existing quote ID otherwise; for example (5, false) opens quote 5, while (5) starts
            // a new quote whose type has the value 5.
            InitializeComponent();
            if (isNewWithType)
            {
                this.QuoteID = 0;
                this._initialDocumentType = documentTypeOrId;
            }
            else
            {
                this.QuoteID = documentTypeOrId;
            }
        }

        protected override void ApplyLocalization()
        {
            base.ApplyLocalization();
            // UpdateWindowTitle later replaces this text with FormTitle plus the document type and
            // number once both are known.
            this.Text = LanguageManager.T("Form.Document.FormTitle");
            lblDescription.Text = LanguageManager.T("Form.Document.Description");
            lblDocumentType.Text = LanguageManager.T("Form.Document.Type");
            lblQuoteNumber.Text = LanguageManager.T("Form.Document.ReceiptNo");
            lblValidUntil.Text = LanguageManager.T("Form.Document.ValidUntil");

            splitContainerFooter.Panel1.Text = LanguageManager.T("Form.Document.ExpensesAndDiscounts");
            splitContainerFooter.Panel2.Text = LanguageManager.T("Form.Document.Totals");
        }

        /// <summary>
        /// Order matters: combos and lookups are filled before the grids are bound, the grids are
        /// configured before data arrives, and an existing quote is loaded last so the currency
        /// handler, unit list and caches are in place when its values are set. Any failure is
        /// reported as a load error and leaves the form open.
        /// </summary>
        private async void QuoteProcessForm_Load(object sender, EventArgs e)
        {
            try
            {
                _quoteService = new QuoteService(MainForm.ConnectionString);
                // LoadComboBoxes selects the default currency before InitializeExchangeRateControl
                // attaches CmbCurrency_SelectedIndexChanged, so that first selection does not show
                // or fill the rate editor.
                LoadComboBoxes();
                InitializeExchangeRateControl();
                InitializeFirmLookup();
                InitializeRepresentativeLookup();

                // Empty lists are bound first so the Configure methods and CalculateTotals always
                // have lists to read; LoadQuoteAsync later replaces detailsList with the loaded
                // lines.
                detailsList = new BindingList<QuoteDetail>();
                gridControlDetails.DataSource = detailsList;

                expensesDiscountsList = new BindingList<ExpenseDiscountItem>();
                gridControlExpensesDiscounts.DataSource = expensesDiscountsList;

                totalsList = new BindingList<TotalItem>();
                gridControlTotals.DataSource = totalsList;

                ConfigureDetailGrid();
                ConfigureExpensesDiscountsGrid();
                ConfigureTotalsGrid();

                if (QuoteID > 0)
                {
                    await LoadQuoteAsync();
                }
                else
                {
                    // A new quote gets today's date and a validity 30 days ahead; the date is set
                    // before GenerateQuoteNumber because that method passes it to the numerator as
                    // the document date.
                    dateQuoteDate.EditValue = DateTime.Now;
                    dateValidUntil.EditValue = DateTime.Now.AddDays(30);
                    
                    if (_initialDocumentType >= 0)
                    {
                        // IndexOf returns -1 when the requested value is not among the enum
                        // values, in which case the first document type is used instead.
                        int typeIndex = Array.IndexOf(_documentTypeValues, (DocumentType)_initialDocumentType);
                        cmbDocumentType.SelectedIndex = typeIndex >= 0 ? typeIndex : 0;
                    }
                    else
                        cmbDocumentType.SelectedIndex = 0;
                        
                    // Index 0 is the first QuoteStatus value in enum order, which btnSave_Click
                    // casts straight back to the enum.
                    cmbStatus.SelectedIndex = 0;
                    GenerateQuoteNumber();

                    // Run once so the totals grid shows a zero subtotal, VAT and grand total
                    // before any line is entered.
                    CalculateTotals();
                }

                // Locked for both new and existing quotes after the initial type is applied;
                // btnSave_Click still reads the selected index.
                cmbDocumentType.Properties.ReadOnly = true; // Belge türü değiştirilemez

                UpdateWindowTitle();
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Form.Quote.LoadError"));
            }
        }

        /// <summary>
        /// Appends the type and number to FormTitle only when both are non-blank; any exception is
        /// swallowed, so a title problem never interrupts loading.
        /// </summary>
        private void UpdateWindowTitle()
        {
            try
            {
                string docTypeText = cmbDocumentType.SelectedItem != null ? cmbDocumentType.SelectedItem.ToString() : cmbDocumentType.Text;
                string docNo = txtQuoteNumber.Text?.Trim();
                
                if (!string.IsNullOrWhiteSpace(docTypeText) && !string.IsNullOrWhiteSpace(docNo))
                {
                    this.Text = FormTitle + $" ({docTypeText} - {docNo})";
                }
            }
            catch { }
        }

        private void GenerateQuoteNumber()
        {
            try
            {
                // Without an active company no number is requested and the field stays blank,
                // which btnSave_Click then rejects as a missing number.
                if (MainForm.ActiveCompanyId == null)
                    return;

                // Teklif için "QUOTE" belge anahtarı kullan
                var docKey = "QUOTE";
                var quoteDate = dateQuoteDate.EditValue is DateTime dt ? dt : DateTime.Now;
                
                // Requests the next number for the QUOTE key in the GLOBAL scope of the active
                // company, with a yearly reset policy, start 1 and step 1; how the template and
                // counter are applied is up to SqlServerDocumentNumberator.
                var numerator = new WelroRex.Core.Numbering.SqlServerDocumentNumberator();
                var result = numerator.GetNext(
                    MainForm.ConnectionString,
                    new WelroRex.Core.Numbering.DocumentNumberRequest
                    {
                        DocumentKey = docKey,
                        CompanyId = MainForm.ActiveCompanyId,
                        ScopeKey = "GLOBAL",
                        DocumentDate = quoteDate,
                        ResetPolicy = WelroRex.Core.Numbering.DocumentNumberResetPolicy.Yearly,
                        DefaultTemplate = "TKL-{YYYY}-{SEQ:6}",
                        StartNumber = 1,
                        Step = 1
                    });

                txtQuoteNumber.Text = result.Number;
            }
            catch (Exception ex)
            {
                // On failure the number is cleared rather than left stale, so the required-number
                // check in btnSave_Click blocks saving until a number is typed.
                txtQuoteNumber.Text = string.Empty;
                AppErrorHandler.Handle(ex, ex.Message);
            }
        }

        /// <summary>
        /// Rows are removed only with Shift+Delete; a plain Delete is marked handled and its key
        /// press suppressed, so it never deletes a row.
        /// </summary>
        private void QuoteGridView_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode != Keys.Delete) return;
                if (!e.Shift)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    return;
                }

                var view = sender as GridView;
                if (view == null) return;

                // Pending cell edits are committed first so the selection and the focused handle
                // refer to posted rows.
                view.CloseEditor();
                view.UpdateCurrentRow();

                // The new-item row is not a list row, so nothing is deleted while it has focus.
                if (view.FocusedRowHandle == GridControl.NewItemRowHandle)
                    return;

                // Silinecek satır indeksleri - GridView'dan DataSource indeksleri al
                var selectedRows = view.GetSelectedRows().Where(h => h >= 0).ToList();
                int deleteCount = selectedRows.Count > 0 ? selectedRows.Count : 1;
                bool confirmed = BravatixMessageBox.AskDelete(deleteCount == 1 ? LanguageManager.T("Common.DeleteRowConfirm") : string.Format(LanguageManager.T("Common.DeleteRowsConfirm"), deleteCount), null);
                if (!confirmed) return;

                // Each deleted row raises RowDeleted, whose handler from ConfigureDetailGrid
                // reruns CalculateTotals.
                if (selectedRows.Count > 0)
                    view.DeleteSelectedRows();
                else
                    view.DeleteRow(view.FocusedRowHandle);

                e.Handled = true;
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Common.DeleteRowError"));
            }
        }

        /// <summary>
        /// Fires when the item-type dropdown closes and writes the chosen value into the row at
        /// once instead of waiting for the editor to be posted.
        /// </summary>
        private void RepoItemType_CloseUp(object sender, CloseUpEventArgs e)
        {
            try
            {
                var view = gridControlDetails.MainView as GridView;
                if (view == null) return;
                if (view.FocusedColumn == null || view.FocusedColumn.FieldName != nameof(QuoteDetail.ItemType)) return;

                int itemValue;
                // A value that does not convert to int ends the handler without any change.
                try { itemValue = Convert.ToInt32(e.Value); }
                catch { return; }

                // On the new-item row the value is also kept in _pendingNewRowItemType, because
                // the InitNewRow handler sets ItemType only while it is 0 and would otherwise
                // default it to ProductOrService.
                if (view.FocusedRowHandle == GridControl.NewItemRowHandle)
                    _pendingNewRowItemType = itemValue;
                view.SetRowCellValue(view.FocusedRowHandle, nameof(QuoteDetail.ItemType), itemValue);
                view.RefreshRow(view.FocusedRowHandle);
            }
            catch { }
        }

        /// <summary>
        /// Validates the number, the firm and the accounting period, writes the quote in two
        /// SaveChangesAsync calls, submits it for approval and closes with OK. Each early return
        /// and any exception leave the form open, and the finally block always clears
        /// _isProcessing.
        /// </summary>
        protected override async void btnSave_Click(object sender, EventArgs e)
        {
            // Set before the re-entry check, so it is set even when this click is then ignored as
            // a duplicate.
            SaveHandlerWasCalled = true;
            if (_isProcessing) return;
            _isProcessing = true;

            try
            {
                if (string.IsNullOrWhiteSpace(txtQuoteNumber.Text))
                {
                    XtraMessageBox.Show(LanguageManager.T("Validation.QuoteNumberRequired"), LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                if (lookUpFirmCode.SelectedId == null)
                {
                    BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.SelectFirm"));
                    return;
                }

                var quoteDate = dateQuoteDate.EditValue as DateTime? ?? DateTime.Now;
                // The quote date, or now when the editor is empty, must fall in an open fiscal
                // period of the active company; a missing company is checked as ID 0.
                if (!FiscalYearService.IsPeriodOpenForDate(MainForm.ConnectionString, quoteDate, MainForm.ActiveCompanyId ?? 0))
                {
                    BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.PeriodClosed"));
                    return;
                }

                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    Quote quote;

                    // An existing quote must still be in the database; otherwise the user is told
                    // it is not found and nothing is written.
                    if (QuoteID > 0)
                    {
                        quote = context.quotes.Find(QuoteID);
                        if (quote == null)
                        {
                            XtraMessageBox.Show(LanguageManager.T("Form.Quote.NotFound"), LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        quote.UpdateDate = DateTime.Now;
                        quote.UpdatedBy = Environment.UserName;
                    }
                    else
                    {
                        // A new quote is stamped with the creation time and the Windows user name
                        // and added to the context; an edited quote gets UpdateDate and UpdatedBy
                        // instead.
                        quote = new Quote
                        {
                            CreateDate = DateTime.Now,
                            CreatedBy = Environment.UserName
                        };
                        context.quotes.Add(quote);
                    }

                    quote.QuoteNumber = txtQuoteNumber.Text.Trim();
                    quote.QuoteDate = dateQuoteDate.EditValue as DateTime? ?? DateTime.Now;
                    quote.ValidUntilDate = dateValidUntil.EditValue as DateTime?;
                    // The combo index is mapped through _documentTypeValues rather than cast,
                    // because the enum values need not match item positions.
                    quote.DocumentType = _documentTypeValues[cmbDocumentType.SelectedIndex];
                    // Status is a direct cast of the combo index; LoadComboBoxes adds the
                    // QuoteStatus items in enum value order, and the index is used as the value.
                    quote.Status = (QuoteStatus)cmbStatus.SelectedIndex;
                    quote.Description = txtDescription.Text;

                    quote.FirmId = lookUpFirmCode.SelectedId;
                    quote.RepresentativeId = _repHelper?.SelectedRepresentativeId;

                    var selectedCurrency = cmbCurrency.SelectedItem as CurrencyItem;
                    quote.Currency = selectedCurrency?.Id;
                    // A rate is stored only when the editor holds a value above zero; an empty or
                    // zero rate, as after choosing the base currency, is saved as null.
                    if (_spnExchangeRate?.EditValue != null && Convert.ToDecimal(_spnExchangeRate.EditValue) > 0)
                        quote.ExchangeRate = Convert.ToDecimal(_spnExchangeRate.EditValue);
                    else
                        quote.ExchangeRate = null;

                    // The header is saved on its own first so a new quote has its generated ID
                    // before any line, expense or discount refers to it.
                    await context.SaveChangesAsync();
                    QuoteID = quote.ID;

                    // All stored lines of the quote are removed and the current grid lines added
                    // again, so lines deleted in the grid also disappear from the database.
                    var existingDetails = context.quoteDetails.Where(d => d.QuoteId == QuoteID).ToList();
                    context.quoteDetails.RemoveRange(existingDetails);

                    int lineNr = 1;
                    foreach (var detail in detailsList)
                    {
                        // CanPersistDetail drops item lines with no product or service and
                        // adjustment rows whose rate and amount are both zero.
                        if (!CanPersistDetail(detail))
                            continue;

                        detail.QuoteId = QuoteID;
                        detail.LineNr = lineNr++;
                        context.quoteDetails.Add(detail);
                    }

                    // Expenses and discounts are rebuilt the same way and split into two tables by
                    // the localized Type text; the footer's Type editor offers exactly these two
                    // texts.
                    var existingExpenses = context.quoteGeneralExpenses.Where(ex => ex.QuoteId == QuoteID).ToList();
                    context.quoteGeneralExpenses.RemoveRange(existingExpenses);

                    var existingDiscounts = context.quoteGeneralDiscounts.Where(disc => disc.QuoteId == QuoteID).ToList();
                    context.quoteGeneralDiscounts.RemoveRange(existingDiscounts);

                    foreach (var item in expensesDiscountsList)
                    {
                        if (item.Type == LanguageManager.T("Common.Expense"))
                        {
                            context.quoteGeneralExpenses.Add(new QuoteGeneralExpense
                            {
                                QuoteId = QuoteID,
                                Description = item.Description,
                                ExpenseAmount = item.Amount
                            });
                        }
                        else if (item.Type == LanguageManager.T("Common.Discount"))
                        {
                            context.quoteGeneralDiscounts.Add(new QuoteGeneralDiscount
                            {
                                QuoteId = QuoteID,
                                Description = item.Description,
                                DiscountAmount = item.Amount
                            });
                        }
                    }

                    await context.SaveChangesAsync();
                }

                // Hesaplanan Grand Total'i al (totalsList güncellendi)
                decimal? grandTotal = totalsList.FirstOrDefault(t => t.Label == LanguageManager.T("Common.GrandTotal"))?.Amount;

                // Süreç Yönetimi (Onaya Gönder)
                ApprovalHelper.TrySubmitForApproval(
                    WelroRex.Core.Entities.ApprovalDocumentType.Quote,
                    QuoteID,
                    $"{txtQuoteNumber.Text.Trim()}",
                    grandTotal
                );

                // The dialog result is set only after both saves and the approval call return
                // without an exception; ApprovalHelper receives the quote ID, its number and the
                // grand total read from totalsList, which is null when no total row has the
                // grand-total label.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Form.Quote.SaveError"));
            }
            finally
            {
                _isProcessing = false;
            }
        }

        /// <summary>
        /// Closes with Cancel without writing anything, so all unsaved header and grid edits are
        /// dropped.
        /// </summary>
        protected override void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void LogEvent(string msg)
        {
            try
            {
            }
            catch { }
        }

        /// <summary>
        /// Creates the rate label and spin editor next to cmbCurrency, limited to 0 through 999999
        /// with four decimals and hidden until a non-base currency is chosen.
        /// </summary>
        private void InitializeExchangeRateControl()
        {
            _lblExchangeRate = new LabelControl { Text = LanguageManager.T("Entity.Invoice.ExchangeRate") + ":", Location = new Point(cmbCurrency.Right + 10, cmbCurrency.Top + 3) };
            _spnExchangeRate = new SpinEdit { Location = new Point(_lblExchangeRate.Right + 5, cmbCurrency.Top), Width = 100 };
            _spnExchangeRate.Properties.DisplayFormat.FormatString = "N4";
            _spnExchangeRate.Properties.EditFormat.FormatString = "N4";
            _spnExchangeRate.Properties.Mask.MaskType = MaskType.Numeric;
            _spnExchangeRate.Properties.Mask.EditMask = "N4";
            _spnExchangeRate.Properties.MinValue = 0;
            _spnExchangeRate.Properties.MaxValue = 999999;

            // They are added to cmbCurrency's own parent so the positions computed from its bounds
            // are in the same coordinate space.
            var parent = cmbCurrency.Parent;
            parent.Controls.Add(_lblExchangeRate);
            parent.Controls.Add(_spnExchangeRate);

            _lblExchangeRate.Visible = false;
            _spnExchangeRate.Visible = false;
            // Attached only after the two controls exist, because the handler reads and writes
            // them.
            cmbCurrency.SelectedIndexChanged += CmbCurrency_SelectedIndexChanged;
        }

        /// <summary>
        /// Shows the rate editor only for a currency whose code differs from the company's base
        /// currency code, and fills it with the rate CurrencyService returns for the quote date.
        /// </summary>
        private void CmbCurrency_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selected = cmbCurrency.SelectedItem as CurrencyItem;
            if (selected == null)
            {
                _lblExchangeRate.Visible = false;
                _spnExchangeRate.Visible = false;
                return;
            }

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var company = context.companies.Find(MainForm.ActiveCompanyId);
                // The base code falls back to TRY when the company or its code is missing, and the
                // comparison ignores case.
                string baseCurrencyCode = company?.CurrencyCode ?? "TRY";
                var selectedFixed = context.fixedDefinitions.Where(fd => fd.Id == selected.Id && fd.Type == (int)FixedDefinitionType.Currency).Select(fd => fd.Code).FirstOrDefault();
                bool isBase = string.Equals(selectedFixed, baseCurrencyCode, StringComparison.OrdinalIgnoreCase);

                _lblExchangeRate.Visible = !isBase;
                _spnExchangeRate.Visible = !isBase;
                // For the base currency the rate is cleared, which btnSave_Click then stores as
                // null.
                if (isBase)
                {
                    _spnExchangeRate.EditValue = null;
                    return;
                }

                var baseCurrency = context.fixedDefinitions.FirstOrDefault(fd => fd.Type == (int)FixedDefinitionType.Currency && fd.Code == baseCurrencyCode && fd.IsActive && !fd.IsDeleted);
                // Without an active, undeleted base-currency definition the editor stays visible
                // with whatever value it already had.
                if (baseCurrency == null) return;

                var currencyService = new WelroRex.Services.CurrencyService(MainForm.ConnectionString);
                // An empty date editor yields DateTime.MinValue, which is replaced with today's
                // date.
                var onDate = dateQuoteDate.DateTime.Date;
                if (onDate == DateTime.MinValue) onDate = DateTime.Now.Date;
                // A null result clears the editor, so the user must type a rate or the quote is
                // saved without one.
                var rate = currencyService.GetRateOrLatest(selected.Id, baseCurrency.Id, onDate);
                if (rate.HasValue) _spnExchangeRate.EditValue = rate.Value;
                else _spnExchangeRate.EditValue = null;
            }
        }

        /// <summary>
        /// Loads the unit names, wires the detail-grid events and rebuilds all columns;
        /// ProductCode, ProductName, VariantCode, AdjustmentRate, Amount and AmountWithVat are
        /// unbound and filled by GridView_CustomUnboundColumnData.
        /// </summary>
        private void ConfigureDetailGrid()
        {
            var view = gridControlDetails.MainView as GridView;
            if (view == null) return;

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Loaded before the grid is wired because GridView_CustomColumnDisplayText reads
                // it to turn unit IDs into names.
                _unitList = context.units
                    .Where(x => x.IsActive)
                    .Select(x => new { x.ID, x.Name })
                    .ToList()
                    .Select(x => new KeyValuePair<int, string>(x.ID, x.Name))
                    .ToList();
            }

            GridHelper.ConfigureBaseGrid(view);
            view.OptionsBehavior.EditorShowMode = EditorShowMode.Click;
            view.CustomUnboundColumnData += GridView_CustomUnboundColumnData;
            view.CustomColumnDisplayText += GridView_CustomColumnDisplayText;
            view.CellValueChanged += GridView_CellValueChanged;
            view.CustomRowCellEdit += GridView_CustomRowCellEdit;
            view.MouseUp += GridViewDetails_MouseUp;
            // Deleting a line changes the amounts, so totals are recalculated after every deleted
            // row.
            view.RowDeleted += (s, e) => CalculateTotals();

            view.KeyDown += QuoteGridView_KeyDown;

            view.Columns.Clear();
            view.Columns.AddField(nameof(QuoteDetail.ID)).Visible = false;
            view.Columns.AddField(nameof(QuoteDetail.QuoteId)).Visible = false;
            view.Columns.AddField(nameof(QuoteDetail.ProductId)).Visible = false;
            view.Columns.AddField(nameof(QuoteDetail.ServiceId)).Visible = false;

            // The item-type column comes first; its editor's CloseUp writes the value immediately
            // through RepoItemType_CloseUp.
            var itemTypeCol = view.Columns.AddField(nameof(QuoteDetail.ItemType));
            itemTypeCol.Caption = LanguageManager.T("Common.Type");
            itemTypeCol.VisibleIndex = 0;
            itemTypeCol.Width = 70;
            itemTypeCol.OptionsColumn.FixedWidth = true;
            itemTypeCol.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
            var repoItemType = GridHelper.CreateItemTypeRepository(this.RepoItemType_CloseUp);
            gridControlDetails.RepositoryItems.Add(repoItemType);
            itemTypeCol.ColumnEdit = repoItemType;
            _repoItemType = repoItemType;

            // LineNr is display-only here; it is assigned by the InitNewRow handler,
            // ReorderLineNumbers and btnSave_Click.
            var lineNrCol = view.Columns.AddField(nameof(QuoteDetail.LineNr));
            lineNrCol.Caption = LanguageManager.T("Common.LineNr");
            lineNrCol.VisibleIndex = 1;
            lineNrCol.Width = 45;
            lineNrCol.OptionsColumn.FixedWidth = true;
            lineNrCol.OptionsColumn.AllowEdit = false;
            lineNrCol.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;

            // Code and name cells share RepoButtonEdit_ButtonClick and RepoButtonEdit_KeyDown but
            // validate typed text differently: one by exact code, the other by exact name.
            var productCodeCol = view.Columns.AddField("ProductCode");
            productCodeCol.Caption = LanguageManager.T("Common.ItemCode");
            productCodeCol.VisibleIndex = 2;
            productCodeCol.Width = 80;
            productCodeCol.OptionsColumn.FixedWidth = true;
            productCodeCol.UnboundType = DevExpress.Data.UnboundColumnType.String;
            var repoBtnCode = GridHelper.CreateButtonEditRepository(
                RepoButtonEdit_ButtonClick,
                RepoButtonEdit_KeyDown,
                RepoButtonEditCode_Validating);
            gridControlDetails.RepositoryItems.Add(repoBtnCode);
            productCodeCol.ColumnEdit = repoBtnCode;

            var productNameCol = view.Columns.AddField("ProductName");
            productNameCol.Caption = LanguageManager.T("Common.Item");
            productNameCol.VisibleIndex = 3;
            productNameCol.Width = 250;
            productNameCol.UnboundType = DevExpress.Data.UnboundColumnType.String;
            var repoBtnName = GridHelper.CreateButtonEditRepository(
                RepoButtonEdit_ButtonClick,
                RepoButtonEdit_KeyDown,
                RepoButtonEditName_Validating);
            gridControlDetails.RepositoryItems.Add(repoBtnName);
            productNameCol.ColumnEdit = repoBtnName;

            // Variant text is read-only; a variant is set only through AskVariantIfNeeded when a
            // product with variants is filled in.
            var variantCol = view.Columns.AddField("VariantCode");
            variantCol.Caption = "Varyant";
            variantCol.VisibleIndex = 4;
            variantCol.Width = 90;
            variantCol.OptionsColumn.FixedWidth = true;
            variantCol.UnboundType = DevExpress.Data.UnboundColumnType.String;
            variantCol.OptionsColumn.AllowEdit = false;

            var quantityCol = view.Columns.AddField(nameof(QuoteDetail.Quantity));
            quantityCol.Caption = LanguageManager.T("Common.Quantity");
            quantityCol.VisibleIndex = 5;
            quantityCol.Width = 80;
            quantityCol.DisplayFormat.FormatType = FormatType.Numeric;
            quantityCol.DisplayFormat.FormatString = "n2";
            quantityCol.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;

            var unitCol = view.Columns.AddField(nameof(QuoteDetail.Unit));
            unitCol.Caption = LanguageManager.T("Common.Unit");
            unitCol.VisibleIndex = 5;
            unitCol.Width = 80;
            unitCol.OptionsColumn.FixedWidth = true;
            unitCol.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;

            // The column's default unit editor; GridView_CustomRowCellEdit replaces it per row
            // with the product's own units or with the read-only editor.
            _repoUnitLookup = GridHelper.CreateUnitLookup();
            gridControlDetails.RepositoryItems.Add(_repoUnitLookup);
            unitCol.ColumnEdit = _repoUnitLookup;

            _repoReadOnlyText = GridHelper.CreateReadOnlyTextRepo();
            gridControlDetails.RepositoryItems.Add(_repoReadOnlyText);

            // For discount and expense rows the percentage is stored in QuoteDetail.Quantity; this
            // unbound column reads and writes that field and shows 0 on item lines.
            var adjustmentRateCol = view.Columns.AddField("AdjustmentRate");
            adjustmentRateCol.Caption = "%";
            adjustmentRateCol.VisibleIndex = 6;
            adjustmentRateCol.Width = 70;
            adjustmentRateCol.UnboundType = DevExpress.Data.UnboundColumnType.Decimal;
            adjustmentRateCol.DisplayFormat.FormatType = FormatType.Numeric;
            adjustmentRateCol.DisplayFormat.FormatString = "n2";
            adjustmentRateCol.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;

            var unitPriceCol = view.Columns.AddField(nameof(QuoteDetail.UnitPrice));
            unitPriceCol.Caption = LanguageManager.T("Common.UnitPrice");
            unitPriceCol.VisibleIndex = 7;
            unitPriceCol.Width = 100;
            unitPriceCol.DisplayFormat.FormatType = FormatType.Numeric;
            unitPriceCol.DisplayFormat.FormatString = "n4";
            unitPriceCol.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;

            var vatRateCol = view.Columns.AddField(nameof(QuoteDetail.VatRate));
            vatRateCol.Caption = LanguageManager.T("Common.VatRate");
            vatRateCol.VisibleIndex = 8;
            vatRateCol.Width = 60;
            vatRateCol.OptionsColumn.FixedWidth = true;
            vatRateCol.DisplayFormat.FormatType = FormatType.Numeric;
            vatRateCol.DisplayFormat.FormatString = "n0";
            vatRateCol.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;

            // Amount is the signed line value from GetSignedLineAmount: quantity times price for
            // items, minus or plus the computed adjustment for discount and expense rows.
            var amountCol = view.Columns.AddField("Amount");
            amountCol.Caption = LanguageManager.T("Common.Amount");
            amountCol.VisibleIndex = 9;
            amountCol.Width = 110;
            amountCol.UnboundDataType = typeof(decimal);
            amountCol.OptionsColumn.AllowEdit = false;
            amountCol.DisplayFormat.FormatType = FormatType.Numeric;
            amountCol.DisplayFormat.FormatString = "n2";
            amountCol.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            amountCol.AppearanceCell.BackColor = Color.FromArgb(245, 245, 245);

            var amountWithVatCol = view.Columns.AddField("AmountWithVat");
            amountWithVatCol.Caption = LanguageManager.T("Common.AmountWithVat");
            amountWithVatCol.VisibleIndex = 10;
            amountWithVatCol.Width = 110;
            amountWithVatCol.UnboundDataType = typeof(decimal);
            amountWithVatCol.OptionsColumn.AllowEdit = false;
            amountWithVatCol.DisplayFormat.FormatType = FormatType.Numeric;
            amountWithVatCol.DisplayFormat.FormatString = "n2";
            amountWithVatCol.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            amountWithVatCol.AppearanceCell.BackColor = Color.FromArgb(240, 248, 255);

            var descCol = view.Columns.AddField(nameof(QuoteDetail.Description));
            descCol.Caption = LanguageManager.T("Common.Description");
            descCol.VisibleIndex = 11;
            descCol.Width = 150;

            // Runs when the grid creates a line from its new-item row: the line number is one
            // above the highest of the other lines, and type, quantity and VAT get defaults only
            // where they are still zero.
            view.InitNewRow += (s, e) =>
            {
                var gridView = s as GridView;
                var detail = gridView?.GetRow(e.RowHandle) as QuoteDetail;
                if (detail == null)
                    return;
                // The new object is already in detailsList, so it is left out of the maximum; with
                // no other lines the result is 0 + 1 = 1.
                int nextLineNr = detailsList.Where(d => !ReferenceEquals(d, detail)).Select(d => d.LineNr).DefaultIfEmpty(0).Max() + 1;
                detail.LineNr = nextLineNr;
                if (detail.ItemType == 0)
                {
                    int itemTypeValue = _pendingNewRowItemType.HasValue ? _pendingNewRowItemType.Value : (int)ItemType.ProductOrService;
                    detail.ItemType = itemTypeValue;
                    _pendingNewRowItemType = null;
                }
                if (detail.Quantity == 0)
                    detail.Quantity = 1;
                if (detail.VatRate == 0)
                    detail.VatRate = ParameterHelper.GetDefaultVatRate();
            };
            // Presets the new-item row's type so it shows ProductOrService before the user edits
            // it.
            view.SetRowCellValue(GridControl.NewItemRowHandle, nameof(QuoteDetail.ItemType), (int)ItemType.ProductOrService);
        }

        /// <summary>
        /// Sets up the footer grid where the user types document-level expenses and discounts; any
        /// cell change or row deletion reruns CalculateTotals.
        /// </summary>
        private void ConfigureExpensesDiscountsGrid()
        {
            var view = gridControlExpensesDiscounts.MainView as GridView;
            if (view == null) return;

            view.Columns.Clear();

            var typeCol = view.Columns.AddField(nameof(ExpenseDiscountItem.Type));
            typeCol.Caption = "Tip";
            typeCol.VisibleIndex = 0;
            typeCol.Width = 70;
            typeCol.OptionsColumn.FixedWidth = true;

            var typeRepoComboBox = new RepositoryItemComboBox();
            // The two items are localized texts, and CalculateTotals and btnSave_Click compare
            // against the same texts, so the Type value itself decides the row's kind.
            typeRepoComboBox.Items.AddRange(new[] { LanguageManager.T("Common.Expense"), LanguageManager.T("Common.Discount") });
            // HideTextEditor limits the cell to picking one of the two list items, so no free text
            // can be typed.
            typeRepoComboBox.TextEditStyle = TextEditStyles.HideTextEditor;
            gridControlExpensesDiscounts.RepositoryItems.Add(typeRepoComboBox);
            typeCol.ColumnEdit = typeRepoComboBox;

            var amountCol = view.Columns.AddField(nameof(ExpenseDiscountItem.Amount));
            amountCol.Caption = LanguageManager.T("Common.Amount");
            amountCol.VisibleIndex = 1;
            amountCol.Width = 110;
            amountCol.OptionsColumn.FixedWidth = true;
            amountCol.DisplayFormat.FormatType = FormatType.Numeric;
            amountCol.DisplayFormat.FormatString = "n2";
            amountCol.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;

            var descCol = view.Columns.AddField(nameof(ExpenseDiscountItem.Description));
            descCol.Caption = LanguageManager.T("Common.Description");
            descCol.VisibleIndex = 2;
            descCol.Width = 280;

            view.OptionsView.ShowGroupPanel = false;
            view.OptionsView.ColumnAutoWidth = false;
            view.OptionsView.ShowFooter = false;
            view.OptionsBehavior.Editable = true;
            view.OptionsBehavior.AllowAddRows = DefaultBoolean.True;
            view.OptionsBehavior.AllowDeleteRows = DefaultBoolean.True;
            view.OptionsView.NewItemRowPosition = NewItemRowPosition.Bottom;
            view.RowHeight = 25;

            view.CellValueChanged += (s, e) => CalculateTotals();
            view.RowDeleted += (s, e) => CalculateTotals();
        }

        /// <summary>
        /// Read-only grid without column headers that shows the rows CalculateTotals places in
        /// totalsList.
        /// </summary>
        private void ConfigureTotalsGrid()
        {
            var view = gridControlTotals.MainView as GridView;
            if (view == null) return;

            view.Columns.Clear();

            var labelCol = view.Columns.AddField(nameof(TotalItem.Label));
            labelCol.Caption = LanguageManager.T("Common.Description");
            labelCol.VisibleIndex = 0;
            labelCol.Width = 240;

            var amountCol = view.Columns.AddField(nameof(TotalItem.Amount));
            amountCol.Caption = LanguageManager.T("Common.Amount");
            amountCol.VisibleIndex = 1;
            amountCol.Width = 150;
            amountCol.OptionsColumn.FixedWidth = true;
            amountCol.DisplayFormat.FormatType = FormatType.Numeric;
            amountCol.DisplayFormat.FormatString = "n2";
            amountCol.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;

            view.OptionsView.ShowGroupPanel = false;
            view.OptionsView.ColumnAutoWidth = false;
            view.OptionsView.ShowFooter = false;
            view.OptionsView.ShowColumnHeaders = false;
            view.OptionsView.ShowIndicator = false;
            view.OptionsBehavior.Editable = false;
            view.RowHeight = 25;

            // Rows whose label contains either of these fixed texts are drawn bold on a grey
            // background.
            view.RowStyle += (s, e) =>
            {
                if (e.RowHandle >= 0 && e.RowHandle < totalsList.Count)
                {
                    var total = totalsList[e.RowHandle];
                    if (total.Label.Contains("Genel Toplam") || total.Label.Contains("Net Tutar"))
                    {
                        e.Appearance.Font = new Font("Tahoma", 10, FontStyle.Bold);
                        e.Appearance.BackColor = Color.FromArgb(240, 240, 240);
                    }
                }
            };
        }

        /// <summary>
        /// Supplies the unbound detail columns on demand from the row object and the display
        /// caches; a missing cache entry leaves the cell empty.
        /// </summary>
        private void GridView_CustomUnboundColumnData(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDataEventArgs e)
        {
            var detail = e.Row as QuoteDetail;
            if (detail == null) return;

            if (e.Column.FieldName == "ProductCode" || e.Column.FieldName == "ProductName")
            {
                // A product ID wins over a service ID; the caches must hold the ID before the row
                // is drawn, which BatchPopulateDisplayCacheAsync and the Fill methods ensure.
                if (detail.ProductId.HasValue && _productDisplayCache.TryGetValue(detail.ProductId.Value, out var info))
                {
                    e.Value = e.Column.FieldName == "ProductCode" ? info.Code : info.Name;
                }
                else if (detail.ServiceId.HasValue && _serviceDisplayCache.TryGetValue(detail.ServiceId.Value, out var svc))
                {
                    e.Value = e.Column.FieldName == "ProductCode" ? svc.Code : svc.Name;
                }
            }
            else if (e.Column.FieldName == "VariantCode")
            {
                if (detail.VariantId.HasValue && _variantDisplayCache.TryGetValue(detail.VariantId.Value, out var vCode))
                {
                    e.Value = vCode;
                }
            }
            else if (e.Column.FieldName == "Amount")
            {
                e.Value = GetSignedLineAmount(e.ListSourceRowIndex);
            }
            else if (e.Column.FieldName == "AdjustmentRate")
            {
                // Reads return the rate kept in Quantity for adjustment rows and 0 otherwise;
                // edits are written back to Quantity only on adjustment rows, parsed by ToDecimal.
                if (e.IsGetData)
                    e.Value = IsAdjustment(detail.ItemType) ? detail.Quantity : 0m;
                else if (e.IsSetData && IsAdjustment(detail.ItemType))
                    detail.Quantity = ToDecimal(e.Value);
            }
            else if (e.Column.FieldName == "AmountWithVat")
            {
                // VAT is added only on item lines, at the row's own VatRate on its own amount; for
                // example 2 × 50 at 20% shows 100 and 120, while a discount row shows its signed
                // amount with no VAT.
                decimal lineAmount = GetSignedLineAmount(e.ListSourceRowIndex);
                decimal vatAmount = IsProductOrService(detail.ItemType) ? lineAmount * detail.VatRate / 100m : 0m;
                e.Value = lineAmount + vatAmount;
            }
        }

        /// <summary>
        /// Hides quantities on adjustment rows, where Quantity holds the percentage already shown
        /// in the AdjustmentRate column, and turns stored unit IDs into names.
        /// </summary>
        private void GridView_CustomColumnDisplayText(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventArgs e)
        {
            // Düzeltme satırlarında Quantity boş gösterilir
            if (e.Column.FieldName == nameof(QuoteDetail.Quantity))
            {
                if (e.ListSourceRowIndex >= 0)
                {
                    // ListSourceRowIndex indexes detailsList directly because that list is the
                    // grid's data source.
                    var detail = detailsList[e.ListSourceRowIndex];
                    if (detail != null && IsAdjustment(detail.ItemType))
                    {
                        e.DisplayText = string.Empty;
                        return;
                    }
                }
            }

            // Unit için Name göster
            if (e.Column.FieldName == nameof(QuoteDetail.Unit))
            {
                if (e.Value != null && e.Value != DBNull.Value)
                {
                    // The value may arrive as an int or as text; anything unparsable, zero, or
                    // absent from _unitList keeps the default display text.
                    int unitId = 0;
                    if (e.Value is int intId) unitId = intId;
                    else if (int.TryParse(e.Value.ToString(), out int parsed)) unitId = parsed;

                    if (unitId > 0 && _unitList != null)
                    {
                        var unitName = _unitList.FirstOrDefault(x => x.Key == unitId).Value;
                        if (!string.IsNullOrEmpty(unitName))
                            e.DisplayText = unitName;
                    }
                }
            }
        }

        /// <summary>
        /// Handles three things in order: an item-type change resets the row, a rate or price
        /// change on an adjustment row recomputes its partner field, and finally totals are
        /// recalculated after every edit.
        /// </summary>
        private void GridView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            var view = sender as GridView;
            if (view == null) return;

            if (e.Column.FieldName == nameof(QuoteDetail.ItemType))
            {
                var detail = view.GetRow(e.RowHandle) as QuoteDetail;
                if (detail != null)
                {
                    detail.ItemType = NormalizeItemType(detail.ItemType);
                    // An adjustment needs an item line above it, possibly through other
                    // adjustments; without one the user is warned and the row goes back to
                    // ProductOrService.
                    if (IsAdjustment(detail.ItemType) && FindAnchorRowHandle(view, e.RowHandle) < 0)
                    {
                        BravatixMessageBox.ShowWarning(LanguageManager.T("Common.AdjustmentNeedsAnchor"));
                        detail.ItemType = (int)ItemType.ProductOrService;
                    }
                    // Any type change drops the chosen product or service and its unit, so the
                    // item has to be picked again for the new type.
                    detail.ProductId = null;
                    detail.ServiceId = null;
                    detail.Unit = 0;

                    // Adjustment rows carry no VAT of their own; item lines get quantity 1 and the
                    // default VAT rate where those are still zero.
                    if (IsAdjustment(detail.ItemType))
                    {
                        detail.VatRate = 0;
                    }
                    else
                    {
                        if (detail.Quantity == 0) detail.Quantity = 1;
                        if (detail.VatRate == 0) detail.VatRate = ParameterHelper.GetDefaultVatRate();
                    }

                    view.RefreshRow(e.RowHandle);
                }
            }

            if (!_isSyncingAdjustment &&
                (e.Column.FieldName == "AdjustmentRate" ||
                 e.Column.FieldName == nameof(QuoteDetail.UnitPrice)))
            {
                var detail = view.GetRow(e.RowHandle) as QuoteDetail;
                if (detail != null && IsAdjustment(detail.ItemType))
                {
                    // The base is the anchor item's amount after all adjustments above this row;
                    // with a zero base nothing is synced, which also avoids dividing by zero.
                    decimal baseAmount = GetAdjustmentBaseAmount(view.GetDataSourceRowIndex(e.RowHandle));
                    if (baseAmount != 0)
                    {
                        _isSyncingAdjustment = true;
                        try
                        {
                            if (e.Column.FieldName == "AdjustmentRate")
                            {
                                // Rate to amount: with a base of 90 and a rate of 5 the unit price
                                // becomes 90 × 5 / 100 = 4.5.
                                detail.UnitPrice = baseAmount * detail.Quantity / 100m;
                            }
                            else if (e.Column.FieldName == nameof(QuoteDetail.UnitPrice))
                            {
                                // Amount to rate: with a base of 90 and a unit price of 9 the rate
                                // becomes 9 / 90 × 100 = 10.
                                detail.Quantity = (detail.UnitPrice / baseAmount) * 100m;
                            }
                        }
                        finally
                        {
                            _isSyncingAdjustment = false;
                        }
                    }
                }
            }

            // Refreshing the row updates the unbound Amount and AmountWithVat cells, which depend
            // on these fields.
            if (e.Column.FieldName == nameof(QuoteDetail.Quantity) ||
                e.Column.FieldName == nameof(QuoteDetail.UnitPrice) ||
                e.Column.FieldName == nameof(QuoteDetail.VatRate) ||
                e.Column.FieldName == "AdjustmentRate")
            {
                view.RefreshRow(e.RowHandle);
            }

            CalculateTotals();
        }

        /// <summary>
        /// Chooses a per-cell editor by the row's item type, so fields that do not apply to a row
        /// are shown through the read-only editor.
        /// </summary>
        private void GridView_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            if (e.Column.FieldName == nameof(QuoteDetail.Unit))
            {
                var detail = (sender as GridView)?.GetRow(e.RowHandle) as QuoteDetail;
                if (detail != null && IsAdjustment(detail.ItemType))
                {
                    e.RepositoryItem = _repoReadOnlyText;
                }
                else if (detail != null)
                {
                    if (detail.ProductId.HasValue)
                    {
                        int productId = detail.ProductId.Value;
                        // Units are loaded lazily per product and cached; products with no active
                        // units, and service lines, keep the column's default unit lookup.
                        if (!_productUnitsCache.ContainsKey(productId))
                            LoadProductUnits(productId);

                        if (_productUnitsCache.ContainsKey(productId) && _productUnitsCache[productId].Count > 0)
                        {
                            // A fresh lookup bound to that product's cached unit list is created
                            // on each call, listing the base unit first.
                            var editor = new RepositoryItemLookUpEdit();
                            editor.ValueMember = "Key";
                            editor.DisplayMember = "Value";
                            editor.DataSource = _productUnitsCache[productId];
                            editor.NullText = "";
                            editor.ShowHeader = false;
                            editor.ShowFooter = false;
                            e.RepositoryItem = editor;
                        }
                    }
                }
            }
            if (e.Column.FieldName == nameof(QuoteDetail.Quantity) || e.Column.FieldName == nameof(QuoteDetail.VatRate))
            {
                var detail = (sender as GridView)?.GetRow(e.RowHandle) as QuoteDetail;
                if (detail != null && IsAdjustment(detail.ItemType))
                    e.RepositoryItem = _repoReadOnlyText;
            }
            if (e.Column.FieldName == "AdjustmentRate")
            {
                var detail = (sender as GridView)?.GetRow(e.RowHandle) as QuoteDetail;
                if (detail != null && !IsAdjustment(detail.ItemType))
                    e.RepositoryItem = _repoReadOnlyText;
            }
            if (e.Column.FieldName == "ProductCode" || e.Column.FieldName == "ProductName")
            {
                var detail = (sender as GridView)?.GetRow(e.RowHandle) as QuoteDetail;
                if (detail != null && IsAdjustment(detail.ItemType))
                    e.RepositoryItem = _repoReadOnlyText;
            }
        }

        /// <summary>
        /// Walks detailsList once, grouping each item line with the discount and expense rows
        /// directly below it, then adds the footer rows. For one item of 2 × 50 = 100 followed by a
        /// 10% discount and a fixed expense of 5: discount 10, base 90, expense 5, base 95, VAT at
        /// 20% = 19; subtotal 100, grand total 100 + 19 + 5 − 10 = 114.
        /// </summary>
        private void CalculateTotals()
        {
            decimal subTotal = 0;
            decimal totalVat = 0;
            decimal totalAdjustmentPositive = 0;
            decimal totalAdjustmentNegative = 0;

            for (int index = 0; index < detailsList.Count; index++)
            {
                var detail = detailsList[index];
                // Adjustment rows are counted inside their item's group, so when the loop reaches
                // one directly it is skipped; adjustment rows with no item before them never
                // count.
                if (!IsProductOrService(detail.ItemType))
                    continue;

                decimal lineTotal = detail.Quantity * detail.UnitPrice;
                subTotal += lineTotal;

                decimal runningBase = lineTotal;
                int nextIndex = index + 1;
                // Each adjustment is computed on the running base left by the one before it, so a
                // second 10% discount after a first one takes 10% of 90, not of 100.
                while (nextIndex < detailsList.Count && IsAdjustment(detailsList[nextIndex].ItemType))
                {
                    var adjustmentDetail = detailsList[nextIndex];
                    decimal adjustmentValue = CalculateAdjustmentValue(runningBase, adjustmentDetail);
                    if (adjustmentDetail.ItemType == (int)ItemType.Discount)
                    {
                        totalAdjustmentNegative += adjustmentValue;
                        runningBase -= adjustmentValue;
                    }
                    else
                    {
                        totalAdjustmentPositive += adjustmentValue;
                        runningBase += adjustmentValue;
                    }
                    nextIndex++;
                }

                // VAT uses the item's own rate on its base after all its adjustments.
                totalVat += runningBase * (detail.VatRate / 100m);
                // Jumps past the adjustment rows just consumed; the loop's own increment then
                // lands on the next unprocessed row.
                index = nextIndex - 1;
            }

            decimal totalExpenses = 0;
            decimal totalDiscounts = 0;
            foreach (var item in expensesDiscountsList)
            {
                // Footer rows are told apart by their localized Type text; any other value adds
                // nothing.
                if (item.Type == LanguageManager.T("Common.Expense"))
                    totalExpenses += item.Amount;
                else if (item.Type == LanguageManager.T("Common.Discount"))
                    totalDiscounts += item.Amount;
            }

            // Line-level expenses and footer expenses are shown as one total, and likewise
            // discounts; their rows appear only when above zero, with discounts listed as a
            // negative amount.
            decimal totalDocumentAdjustments = totalAdjustmentPositive + totalExpenses;
            decimal totalDocumentDiscounts = totalAdjustmentNegative + totalDiscounts;
            decimal grandTotal = subTotal + totalVat + totalDocumentAdjustments - totalDocumentDiscounts;

            totalsList.Clear();
            totalsList.Add(new TotalItem { Label = LanguageManager.T("Common.SubTotal"), Amount = subTotal });
            totalsList.Add(new TotalItem { Label = LanguageManager.T("Common.VatTotal"), Amount = totalVat });
            if (totalDocumentAdjustments > 0) totalsList.Add(new TotalItem { Label = LanguageManager.T("Common.ExpensesTotal"), Amount = totalDocumentAdjustments });
            if (totalDocumentDiscounts > 0) totalsList.Add(new TotalItem { Label = LanguageManager.T("Common.DiscountsTotal"), Amount = -totalDocumentDiscounts });
            totalsList.Add(new TotalItem { Label = LanguageManager.T("Common.GrandTotal"), Amount = grandTotal });

            gridControlTotals.RefreshDataSource();
        }

        /// <summary>
        /// ProductOrService and Service lines are the only rows that carry a quantity-times-price
        /// amount and VAT and can anchor adjustments.
        /// </summary>
        private bool IsProductOrService(int itemType)
        {
            return itemType == (int)ItemType.ProductOrService || itemType == (int)ItemType.Service;
        }

        /// <summary>
        /// Discount and Expense rows change the amount of the item line above them rather than
        /// standing alone.
        /// </summary>
        private bool IsAdjustment(int itemType)
        {
            return itemType == (int)ItemType.Discount || itemType == (int)ItemType.Expense;
        }

        /// <summary>
        /// Any value outside the enum range from ProductOrService to Expense becomes
        /// ProductOrService; the check treats that range as contiguous.
        /// </summary>
        private int NormalizeItemType(int itemType)
        {
            if (itemType >= (int)ItemType.ProductOrService && itemType <= (int)ItemType.Expense)
                return itemType;
            return (int)ItemType.ProductOrService;
        }

        /// <summary>
        /// Item lines are saved only when a product or service is chosen, adjustment rows only when
        /// the rate or the amount is non-zero; anything else, including null, is dropped.
        /// </summary>
        private bool CanPersistDetail(QuoteDetail detail)
        {
            if (detail == null)
                return false;
            if (IsProductOrService(detail.ItemType))
                return detail.ProductId.HasValue || detail.ServiceId.HasValue;
            return IsAdjustment(detail.ItemType) && (detail.Quantity != 0 || detail.UnitPrice != 0);
        }

        /// <summary>
        /// Negative rates and amounts count as zero, and a positive rate wins over the amount; for
        /// example base 200 with rate 5 gives 10, while rate 0 with amount 7 gives 7.
        /// </summary>
        private decimal CalculateAdjustmentValue(decimal baseAmount, QuoteDetail detail)
        {
            decimal rate = detail.Quantity < 0 ? 0 : detail.Quantity;
            decimal amount = detail.UnitPrice < 0 ? 0 : detail.UnitPrice;
            return rate > 0 ? baseAmount * rate / 100m : amount;
        }

        /// <summary>
        /// Returns the amount an adjustment row works on: its anchor's quantity times price with
        /// every adjustment between the anchor and this row applied, but not the row itself.
        /// Returns 0 for non-adjustment rows, rows without an anchor and out-of-range indexes.
        /// </summary>
        private decimal GetAdjustmentBaseAmount(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= detailsList.Count)
                return 0;
            if (!IsAdjustment(detailsList[rowIndex].ItemType))
                return 0;

            int anchorIndex = rowIndex;
            while (anchorIndex >= 0 && !IsProductOrService(detailsList[anchorIndex].ItemType))
                anchorIndex--;
            if (anchorIndex < 0)
                return 0;

            decimal baseAmount = detailsList[anchorIndex].Quantity * detailsList[anchorIndex].UnitPrice;
            // With an item of 100, a 10% discount and then this row, the loop applies the discount
            // and returns 90.
            for (int index = anchorIndex + 1; index < rowIndex; index++)
            {
                var detail = detailsList[index];
                if (!IsAdjustment(detail.ItemType))
                    break;

                decimal value = CalculateAdjustmentValue(baseAmount, detail);
                if (detail.ItemType == (int)ItemType.Discount)
                    baseAmount -= value;
                else
                    baseAmount += value;
            }

            return baseAmount;
        }

        /// <summary>
        /// Null, DBNull and text that decimal.TryParse rejects in the current culture all give 0.
        /// </summary>
        private decimal ToDecimal(object value)
        {
            if (value == null || value == DBNull.Value)
                return 0m;
            return decimal.TryParse(value.ToString(), out var parsed) ? parsed : 0m;
        }

        /// <summary>
        /// Walks from the anchor through the adjustments up to this row as CalculateTotals does,
        /// returning the row's own value, negative for a discount and positive for an expense; with
        /// a base of 100, a 10% discount gives −10 and a following 5% expense gives +4.5.
        /// </summary>
        private decimal GetSignedLineAmount(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= detailsList.Count)
                return 0m;

            var detail = detailsList[rowIndex];
            if (IsProductOrService(detail.ItemType))
                return detail.Quantity * detail.UnitPrice;

            if (!IsAdjustment(detail.ItemType))
                return 0m;

            int anchorIndex = rowIndex;
            while (anchorIndex >= 0 && !IsProductOrService(detailsList[anchorIndex].ItemType))
                anchorIndex--;

            if (anchorIndex < 0)
                return 0m;

            decimal baseAmount = detailsList[anchorIndex].Quantity * detailsList[anchorIndex].UnitPrice;
            for (int index = anchorIndex + 1; index <= rowIndex; index++)
            {
                var current = detailsList[index];
                if (!IsAdjustment(current.ItemType))
                    break;

                decimal currentValue = CalculateAdjustmentValue(baseAmount, current);
                if (current.ItemType == (int)ItemType.Discount)
                {
                    baseAmount -= currentValue;
                    if (index == rowIndex)
                        return -currentValue;
                }
                else
                {
                    baseAmount += currentValue;
                    if (index == rowIndex)
                        return currentValue;
                }
            }

            return 0m;
        }

        /// <summary>
        /// Numbers rows 1 to n in list order; used after adjustment rows are inserted in the middle
        /// of the list.
        /// </summary>
        private void ReorderLineNumbers()
        {
            for (int i = 0; i < detailsList.Count; i++)
            {
                detailsList[i].LineNr = i + 1;
            }
        }

        /// <summary>
        /// Fills the document type, status and currency combos; the item positions are what
        /// btnSave_Click and LoadQuoteAsync convert to and from stored values.
        /// </summary>
        private void LoadComboBoxes()
        {
            cmbDocumentType.Properties.Items.Clear();
            _documentTypeValues = (DocumentType[])Enum.GetValues(typeof(DocumentType));
            foreach (var val in _documentTypeValues)
            {
                cmbDocumentType.Properties.Items.Add(LanguageManager.GetEnumText(val));
            }

            cmbStatus.Properties.Items.Clear();
            foreach (QuoteStatus status in Enum.GetValues(typeof(QuoteStatus)))
            {
                var statusEnumType = status.GetType();
                var memberInfo = statusEnumType.GetField(status.ToString());
                // Each status shows its Description attribute text when it has one, otherwise its
                // enum name.
                var descriptionAttribute = (System.ComponentModel.DescriptionAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(System.ComponentModel.DescriptionAttribute));
                cmbStatus.Properties.Items.Add(descriptionAttribute?.Description ?? status.ToString());
            }

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Only active, undeleted currency definitions are offered, sorted by name; a quote
                // whose stored currency is not listed keeps the default selection.
                var currencies = context.fixedDefinitions
                    .Where(fd => fd.Type == (int)FixedDefinitionType.Currency && fd.IsActive && !fd.IsDeleted)
                    .OrderBy(fd => fd.Name)
                    .ToList();

                cmbCurrency.Properties.Items.Clear();
                foreach (var c in currencies)
                {
                    cmbCurrency.Properties.Items.Add(new CurrencyItem { Id = c.Id, Name = c.Name, IsDefault = c.IsDefault });
                }

                // The definition flagged IsDefault is preselected; when none is flagged no
                // currency is selected.
                var defaultCurrency = currencies.FirstOrDefault(c => c.IsDefault);
                if (defaultCurrency != null)
                {
                    for (int i = 0; i < cmbCurrency.Properties.Items.Count; i++)
                    {
                        if (cmbCurrency.Properties.Items[i] is CurrencyItem item && item.Id == defaultCurrency.Id)
                        {
                            cmbCurrency.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binds the code and name firm lookups to their own data sources and makes each one copy
        /// its selection to the other.
        /// </summary>
        private void InitializeFirmLookup()
        {
            try
            {
                var sourceCode = new FirmLookupDataSource(MainForm.ConnectionString, FirmSearchMode.Code, MainForm.ActiveCompanyId);
                lookUpFirmCode.DataSource = sourceCode;
                lookUpFirmCode.DisplayMode = LookupDisplayMode.Code;

                var sourceName = new FirmLookupDataSource(MainForm.ConnectionString, FirmSearchMode.Name, MainForm.ActiveCompanyId);
                lookUpFirmName.DataSource = sourceName;
                lookUpFirmName.DisplayMode = LookupDisplayMode.Name;
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Common.LookupInitError"));
            }

            // _isProcessing is set around the copy so the other lookup's handler sees it and does
            // not copy back; the representative is reloaded from the code lookup, whose handler
            // also runs when the name lookup pushes its selection over.
            lookUpFirmCode.SelectedValueChanged += (s, e) =>
            {
                if (!_isProcessing)
                {
                    if (lookUpFirmCode.SelectedId != lookUpFirmName.SelectedId)
                    {
                        _isProcessing = true;
                        lookUpFirmName.SelectedId = lookUpFirmCode.SelectedId;
                        _isProcessing = false;
                    }
                }
                _repHelper?.LoadPrimaryRepresentativeForFirm(lookUpFirmCode.SelectedId);
            };

            lookUpFirmName.SelectedValueChanged += (s, e) =>
            {
                if (!_isProcessing)
                {
                    if (lookUpFirmName.SelectedId != lookUpFirmCode.SelectedId)
                    {
                        _isProcessing = true;
                        lookUpFirmCode.SelectedId = lookUpFirmName.SelectedId;
                        _isProcessing = false;
                    }
                }
            };
        }
        /// <summary>
        /// The helper owns lookUpRepresentative's data and selection; the form only reads and sets
        /// SelectedRepresentativeId.
        /// </summary>
        private void InitializeRepresentativeLookup()
        {
            _repHelper = new RepresentativeLookupHelper(MainForm.ConnectionString);
            _repHelper.Initialize(lookUpRepresentative);
        }

        /// <summary>
        /// Fills the header from QuoteService, then the lines, then the footer rows, and finally
        /// recomputes totals; when the quote is not found the user is told and the form closes.
        /// </summary>
        private async Task LoadQuoteAsync()
        {
            try
            {
                var result = _quoteService.LoadQuote(QuoteID);
                if (result == null)
                {
                    XtraMessageBox.Show(LanguageManager.T("Form.Quote.NotFound"), LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.Close();
                    return;
                }

                var quote = result.Quote;
                txtQuoteNumber.Text = quote.QuoteNumber;
                dateQuoteDate.EditValue = quote.QuoteDate;
                dateValidUntil.EditValue = quote.ValidUntilDate;
                cmbDocumentType.SelectedIndex = Array.IndexOf(_documentTypeValues, quote.DocumentType);
                cmbStatus.SelectedIndex = (int)quote.Status;
                txtDescription.Text = quote.Description;

                if (quote.FirmId.HasValue)
                {
                    // The stored representative is set after the firm, so it is the last value
                    // applied even if the firm change loads the firm's primary representative.
                    lookUpFirmCode.SelectedId = quote.FirmId;
                }

                if (_repHelper != null)
                {
                    _repHelper.SelectedRepresentativeId = quote.RepresentativeId;
                }

                // When the index changes, CmbCurrency_SelectedIndexChanged may fetch a current
                // rate; the stored rate is applied afterwards so it takes precedence when above
                // zero.
                if (quote.Currency.HasValue)
                {
                    for (int i = 0; i < cmbCurrency.Properties.Items.Count; i++)
                    {
                        if (cmbCurrency.Properties.Items[i] is CurrencyItem item &&
                            item.Id == quote.Currency.Value)
                        {
                            cmbCurrency.SelectedIndex = i;
                            break;
                        }
                    }
                }

                if (quote.ExchangeRate.HasValue)
                {
                    if (quote.ExchangeRate.Value > 0 && _spnExchangeRate != null)
                        _spnExchangeRate.EditValue = quote.ExchangeRate.Value;
                }

                var orderedDetails = result.Details;
                // Lines are sorted by LineNr so each adjustment row sits right below the item it
                // belongs to, which the totals and amount walks depend on.
                orderedDetails.Sort((a, b) => a.LineNr.CompareTo(b.LineNr));

                // Ürün, hizmet ve varyant görüntü bilgileri toplu yüklenir
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Display texts are cached before binding so the unbound code, name and
                    // variant cells have values on first draw.
                    await BatchPopulateDisplayCacheAsync(orderedDetails, context);
                }

                // A new list replaces the one bound at load; the grid handlers read the
                // detailsList field, so they work on the new list.
                detailsList = new BindingList<QuoteDetail>(orderedDetails);
                gridControlDetails.DataSource = detailsList;

                // Footer rows are rebuilt with localized Type texts so CalculateTotals and a later
                // save classify them correctly.
                expensesDiscountsList.Clear();
                foreach (var ex in result.Expenses)
                    expensesDiscountsList.Add(new ExpenseDiscountItem { Type = LanguageManager.T("Common.Expense"), Description = ex.Description, Amount = ex.ExpenseAmount });
                foreach (var d in result.Discounts)
                    expensesDiscountsList.Add(new ExpenseDiscountItem { Type = LanguageManager.T("Common.Discount"), Description = d.Description, Amount = d.DiscountAmount });

                CalculateTotals();
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Form.Quote.LoadError"));
            }
        }

        /// <summary>
        /// Caches the product's active units with the base unit first, then by name; on any error
        /// an empty list is cached, so the load is not retried and the default unit editor is used.
        /// </summary>
        private void LoadProductUnits(int productId)
        {
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var unitList = context.productUnits
                        .Where(x => x.ProductId == productId && x.IsActive)
                        .Join(context.units, pu => pu.UnitId, u => u.ID, (pu, u) =>
                            new { pu.UnitId, u.Name, pu.IsBaseUnit })
                        .OrderByDescending(x => x.IsBaseUnit)
                        .ThenBy(x => x.Name)
                        .ToList()
                        .Select(x => new KeyValuePair<int, string>(x.UnitId, x.Name))
                        .ToList();
                    _productUnitsCache[productId] = unitList;
                }
            }
            catch
            {
                _productUnitsCache[productId] = new List<KeyValuePair<int, string>>();
            }
        }

        // Tüm Ürün/Hizmet/Varyant görüntü bilgilerini satır bazında değil toplu sorgularla yükler
        private async Task BatchPopulateDisplayCacheAsync(List<QuoteDetail> details, SuiteDbContext context)
        {
            // Collect all unique IDs
            var productIds = details.Where(d => d.ProductId.HasValue).Select(d => d.ProductId.Value).Distinct().ToList();
            // Each kind of ID is collected once without duplicates so every kind can be loaded
            // with a single Contains query instead of one query per line.
            var serviceIds = details.Where(d => d.ServiceId.HasValue).Select(d => d.ServiceId.Value).Distinct().ToList();
            var variantIds = details.Where(d => d.VariantId.HasValue).Select(d => d.VariantId.Value).Distinct().ToList();

            // Batch load Products
            if (productIds.Count > 0)
            {
                var products = await context.products
                    .Where(p => productIds.Contains(p.ID))
                    .Select(p => new { p.ID, p.Code, p.Name })
                    .ToListAsync();
                foreach (var p in products)
                    _productDisplayCache[p.ID] = new ProductDisplayInfo { Code = p.Code, Name = p.Name };
            }

            // Batch load Services
            if (serviceIds.Count > 0)
            {
                var services = await context.services
                    .Where(s => serviceIds.Contains(s.ID))
                    .Select(s => new { s.ID, s.Code, s.Name })
                    .ToListAsync();
                foreach (var s in services)
                    _serviceDisplayCache[s.ID] = new ProductDisplayInfo { Code = s.Code, Name = s.Name };
            }

            // Batch load Variants + their product info (variant's product might differ from detail's ProductId)
            if (variantIds.Count > 0)
            {
                var variants = await context.productVariants
                    .Where(v => variantIds.Contains(v.ID))
                    .Select(v => new { v.ID, v.Code, v.ValueCombination, v.ProductId })
                    .ToListAsync();

                // Also load variant groups + values for label building
                var variantProductIds = variants.Select(v => v.ProductId).Distinct().ToList();
                var groupIds = await context.productVariantGroups
                    .Where(g => variantProductIds.Contains(g.ProductId))
                    .Select(g => g.ID)
                    .ToListAsync();
                // Group values for all groups of the variants' products go into one ID-to-text map
                // that BuildVariantCombinationLabel reads.
                var valueMap = new Dictionary<int, string>();
                if (groupIds.Count > 0)
                {
                    var values = await context.productVariantGroupValues
                        .Where(gv => groupIds.Contains(gv.GroupId))
                        .Select(gv => new { gv.ID, gv.Value })
                        .ToListAsync();
                    foreach (var gv in values)
                        valueMap[gv.ID] = gv.Value;
                }

                foreach (var v in variants)
                {
                    string comboLabel = BuildVariantCombinationLabel(v.ValueCombination, valueMap);
                    // The label is the code and the combination joined by a dash, either part
                    // alone when the other is empty, and the variant ID when both are empty.
                    string display = string.IsNullOrEmpty(v.Code) ? (string.IsNullOrEmpty(comboLabel) ? v.ID.ToString() : comboLabel) : (string.IsNullOrEmpty(comboLabel) ? v.Code : v.Code + "  —  " + comboLabel);
                    _variantDisplayCache[v.ID] = display;
                }
            }
        }

        /// <summary>
        /// Turns a line into a product line: clears the service, takes the product price when it
        /// has one, picks a unit, applies the EU tax rule and finally asks for a variant, whose
        /// price overrides the product price.
        /// </summary>
        private void FillDetailFromProduct(QuoteDetail detail, Product product, SuiteDbContext context)
        {
            detail.ItemType = (int)ItemType.ProductOrService;
            detail.ProductId = product.ID;
            detail.ServiceId = null;
            if (product.Price.HasValue)
                detail.UnitPrice = product.Price.Value;
            _productDisplayCache[product.ID] = new ProductDisplayInfo { Code = product.Code, Name = product.Name };

            var productUnits = context.productUnits
                .Where(x => x.ProductId == product.ID && x.IsActive)
                .Select(x => new { x.UnitId, x.IsBaseUnit })
                .ToList();
            // Unit choice: one active product unit is used as is; with several, the base unit or
            // else the first; with none, the product's Unit text is matched to an active unit
            // name, and no match leaves the unit unchanged.
            if (productUnits.Count == 1)
                detail.Unit = productUnits[0].UnitId;
            else if (productUnits.Count > 1)
            {
                var baseUnit = productUnits.FirstOrDefault(x => x.IsBaseUnit);
                detail.Unit = baseUnit != null ? baseUnit.UnitId : productUnits[0].UnitId;
            }
            else if (!string.IsNullOrEmpty(product.Unit))
            {
                var unitId = context.units
                    .Where(u => u.Name == product.Unit && u.IsActive)
                    .Select(u => u.ID)
                    .FirstOrDefault();
                if (unitId > 0)
                    detail.Unit = unitId;
            }

            // Tax is set before the variant dialog; the variant step changes only VariantId and
            // UnitPrice.
            ApplyEuTaxIfNeeded(detail);
            AskVariantIfNeeded(detail, product, context);
        }

        /// <summary>
        /// Service lines take the service's price and unit when present; no variant step or product
        /// unit lookup applies to them.
        /// </summary>
        private void FillDetailFromService(QuoteDetail detail, Service service, SuiteDbContext context)
        {
            detail.ItemType = (int)ItemType.Service;
            detail.ProductId = null;
            detail.ServiceId = service.ID;
            if (service.Price.HasValue)
                detail.UnitPrice = service.Price.Value;
            if (service.UnitId.HasValue)
                detail.Unit = service.UnitId.Value;
            _serviceDisplayCache[service.ID] = new ProductDisplayInfo { Code = service.Code, Name = service.Name };

            ApplyEuTaxIfNeeded(detail);
        }

        /// <summary>
        /// Next line number is one above the current maximum, or 1 for an empty list; the row
        /// starts as a product line with quantity 1, the default VAT rate and zero price.
        /// </summary>
        private QuoteDetail CreateNewDetailRow(int currentCount)
        {
            int nextLineNr = detailsList.Count > 0 ? detailsList.Max(d => d.LineNr) + 1 : 1;
            return new QuoteDetail
            {
                LineNr = nextLineNr,
                ItemType = (int)ItemType.ProductOrService,
                Quantity = 1,
                VatRate = ParameterHelper.GetDefaultVatRate(),
                UnitPrice = 0m
            };
        }

        /// <summary>
        /// Opens the item picker for the focused line; GridHelper.EnsureRealRow is called first
        /// with CreateNewDetailRow as its row factory.
        /// </summary>
        private void RepoButtonEdit_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            var view = gridControlDetails.MainView as GridView;
            if (view == null) return;

            GridHelper.EnsureRealRow(gridControlDetails, view, detailsList, i => CreateNewDetailRow(i));

            var detail = view.GetFocusedRow() as QuoteDetail;
            if (detail == null) return;
            // Adjustment rows hold a rate or amount, not an item, so picking is refused with a
            // warning.
            if (IsAdjustment(detail.ItemType))
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Common.AdjustmentNoItemSelect"));
                return;
            }

            view.CloseEditor();

            using (var productSelectForm = new ProductListForSelect())
            {
                // Service lines open the picker filtered to services; every other line type is
                // filtered to products.
                int filterType = (detail.ItemType == (int)ItemType.Service) ? (int)ItemType.Service : (int)ItemType.ProductOrService;
                productSelectForm.ForcedItemType = filterType;

                productSelectForm.StartPosition = FormStartPosition.CenterParent;
                productSelectForm.Text = LanguageManager.T("Common.ItemSelect");
                if (productSelectForm.ShowDialog(this) == DialogResult.OK)
                {
                    using (var context = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        if (productSelectForm.SelectedItemType == (int)ItemType.Service && productSelectForm.SelectedServiceId.HasValue)
                        {
                            // A picked service is loaded only if it belongs to the active company;
                            // a picked product is loaded by its ID alone.
                            var service = context.services.FirstOrDefault(s => s.ID == productSelectForm.SelectedServiceId.Value && s.CompanyId == MainForm.ActiveCompanyId);
                            if (service != null)
                            {
                                FillDetailFromService(detail, service, context);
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
                                // The product's units are cached right away so the unit cell
                                // offers them as soon as the row is refreshed.
                                LoadProductUnits(product.ID);
                                view.RefreshRow(view.FocusedRowHandle);
                                view.UpdateCurrentRow();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// F3, Enter and F4 open the picker the same way the button does;
        /// RepoButtonEdit_ButtonClick does not read its event args, so passing null is harmless
        /// there.
        /// </summary>
        private void RepoButtonEdit_KeyDown(object sender, KeyEventArgs e)
        {
            LogEvent($"RepoButtonEdit_KeyDown Key={e.KeyCode}");
            if (e.KeyCode == Keys.F3 || e.KeyCode == Keys.Return || e.KeyCode == Keys.F4)
            {
                RepoButtonEdit_ButtonClick(sender, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Typed code is matched exactly within the active company, against products or, on service
        /// lines, against services whose Status is true; a match fills the line, and no match
        /// leaves it as it was without cancelling validation.
        /// </summary>
        private void RepoButtonEditCode_Validating(object sender, CancelEventArgs e)
        {
            var editor = sender as ButtonEdit;
            if (editor == null) return;
            string productCode = editor.Text?.Trim();
            if (string.IsNullOrEmpty(productCode)) return;

            var view = gridControlDetails.MainView as GridView;
            if (view == null) return;
            var detail = view.GetFocusedRow() as QuoteDetail;
            if (detail == null) return;
            if (IsAdjustment(detail.ItemType))
                return;

            int filterType = (detail.ItemType == (int)ItemType.Service)
                ? (int)ItemType.Service
                : (int)ItemType.ProductOrService;

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                if (filterType == (int)ItemType.ProductOrService)
                {
                    var product = context.products.FirstOrDefault(p =>
                        p.Code == productCode &&
                        p.CompanyId == MainForm.ActiveCompanyId);

                    if (product != null)
                    {
                        FillDetailFromProduct(detail, product, context);
                        LoadProductUnits(product.ID);
                        view.RefreshRow(view.FocusedRowHandle);
                        return;
                    }
                }
                else if (filterType == (int)ItemType.Service)
                {
                    var service = context.services.FirstOrDefault(s =>
                        s.Code == productCode && s.Status && s.CompanyId == MainForm.ActiveCompanyId);

                    if (service != null)
                    {
                        FillDetailFromService(detail, service, context);
                        view.RefreshRow(view.FocusedRowHandle);
                    }
                }
            }
        }

        /// <summary>
        /// Typed name is matched exactly, like RepoButtonEditCode_Validating matches codes; when
        /// nothing matches, the picker opens with the typed text as its search text.
        /// </summary>
        private void RepoButtonEditName_Validating(object sender, CancelEventArgs e)
        {
            var editor = sender as ButtonEdit;
            if (editor == null) return;
            string productName = editor.Text?.Trim();
            var view = gridControlDetails.MainView as GridView;
            if (view == null) return;
            var detail = view.GetFocusedRow() as QuoteDetail;
            if (detail == null) return;
            if (IsAdjustment(detail.ItemType))
            {
                return;
            }

            if (!string.IsNullOrEmpty(productName))
            {
                int filterType = (detail.ItemType == (int)ItemType.Service) ? (int)ItemType.Service : (int)ItemType.ProductOrService;

                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    if (filterType == (int)ItemType.ProductOrService)
                    {
                        var product = context.products.FirstOrDefault(p =>
                            p.Name == productName &&
                            p.CompanyId == MainForm.ActiveCompanyId);

                        if (product != null)
                        {
                            FillDetailFromProduct(detail, product, context);
                            LoadProductUnits(product.ID);
                            view.RefreshRow(view.FocusedRowHandle);
                            view.UpdateCurrentRow();
                            return;
                        }
                    }
                    else if (filterType == (int)ItemType.Service)
                    {
                        var service = context.services.FirstOrDefault(s =>
                            s.Name == productName && s.Status && s.CompanyId == MainForm.ActiveCompanyId);

                        if (service != null)
                        {
                            FillDetailFromService(detail, service, context);
                            view.RefreshRow(view.FocusedRowHandle);
                            view.UpdateCurrentRow();
                            return;
                        }
                    }

                    view.CloseEditor();
                    // DoEvents lets pending window messages from closing the editor be processed
                    // before the modal picker opens.
                    Application.DoEvents();
                    using (var productSelectForm = new ProductListForSelect())
                    {
                        productSelectForm.ForcedItemType = filterType;
                        productSelectForm.SearchText = productName;
                        productSelectForm.StartPosition = FormStartPosition.CenterParent;
                        productSelectForm.Text = LanguageManager.T("Common.ItemSelect") + " - '" + productName + "' " + LanguageManager.T("Common.NotFound");
                        if (productSelectForm.ShowDialog(this) == DialogResult.OK)
                        {
                            using (var ctx2 = new SuiteDbContext(MainForm.ConnectionString))
                            {
                                if (productSelectForm.SelectedItemType == (int)ItemType.Service && productSelectForm.SelectedServiceId.HasValue)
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
                            // Choosing in the picker lets focus leave the cell; cancelling sets
                            // e.Cancel, which keeps focus in the name cell.
                            e.Cancel = false;
                        }
                        else
                        {
                            e.Cancel = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only products flagged HasVariants that have active variants get the dialog; Cancel or an
        /// empty choice leaves VariantId and the price unchanged.
        /// </summary>
        private void AskVariantIfNeeded(QuoteDetail detail, Product product, SuiteDbContext context)
        {
            if (!product.HasVariants) return;

            var variants = context.productVariants
                .Where(v => v.ProductId == product.ID && v.IsActive)
                .OrderBy(v => v.Code)
                .ToList();

            if (variants.Count == 0) return;

            // Tüm ValueCombination etiketleri için grup değerleri tek sorguda yüklenir
            var groupIds = context.productVariantGroups
                .Where(g => g.ProductId == product.ID)
                .Select(g => g.ID)
                .ToList();

            var valueMap = new Dictionary<int, string>();
            if (groupIds.Count > 0)
            {
                var groupValues = context.productVariantGroupValues
                    .Where(gv => groupIds.Contains(gv.GroupId))
                    .Select(gv => new { gv.ID, gv.Value })
                    .ToList();
                foreach (var gv in groupValues)
                    valueMap[gv.ID] = gv.Value;
            }

            var dataSource = variants.Select(v =>
            {
                string comboLabel = BuildVariantCombinationLabel(v.ValueCombination, valueMap);
                // A variant without a code shows only its combination label here, which can be
                // empty.
                string display = string.IsNullOrEmpty(v.Code) ? comboLabel : (string.IsNullOrEmpty(comboLabel) ? v.Code : v.Code + "  —  " + comboLabel);
                return new KeyValuePair<int, string>(v.ID, display);
            }).ToList();

            int? selectedVariantId = null;

            using (var form = new DevExpress.XtraEditors.XtraForm())
            {
                form.Text = "Varyant Seçimi";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.ClientSize = new Size(400, 180);

                var lbl = new DevExpress.XtraEditors.LabelControl
                {
                    Text = "'" + product.Name + "' için varyant seçin:",
                    Location = new Point(12, 12),
                    AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical,
                    Size = new Size(376, 20)
                };

                var lookUp = new DevExpress.XtraEditors.LookUpEdit
                {
                    Location = new Point(12, 38),
                    Size = new Size(376, 24)
                };
                lookUp.Properties.DataSource = dataSource;
                lookUp.Properties.DisplayMember = "Value";
                lookUp.Properties.ValueMember = "Key";
                lookUp.Properties.NullText = "";
                lookUp.Properties.ShowHeader = false;
                lookUp.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
                lookUp.Properties.DropDownRows = Math.Min(dataSource.Count, 10);
                lookUp.Properties.Columns.Clear();
                lookUp.Properties.Columns.Add(new LookUpColumnInfo("Value", "", 360));

                lookUp.Properties.Buttons.Clear();
                lookUp.Properties.Buttons.Add(new EditorButton(ButtonPredefines.Combo));
                // The first variant by code is preselected, so pressing OK at once picks it.
                if (dataSource.Count > 0)
                    lookUp.EditValue = dataSource[0].Key;

                var btnOk = new DevExpress.XtraEditors.SimpleButton
                {
                    Text = LanguageManager.T("Common.OK"),
                    DialogResult = DialogResult.OK,
                    Size = new Size(100, 30),
                    Location = new Point(176, 140)
                };
                var btnCancel = new DevExpress.XtraEditors.SimpleButton
                {
                    Text = LanguageManager.T("Common.Cancel"),
                    DialogResult = DialogResult.Cancel,
                    Size = new Size(100, 30),
                    Location = new Point(288, 140)
                };

                form.Controls.Add(lbl);
                form.Controls.Add(lookUp);
                form.Controls.Add(btnOk);
                form.Controls.Add(btnCancel);
                form.AcceptButton = btnOk;
                form.CancelButton = btnCancel;

                // The choice counts only when the dialog returns OK and the lookup holds an int
                // key.
                if (form.ShowDialog(this) == DialogResult.OK && lookUp.EditValue is int v)
                    selectedVariantId = v;
            }

            if (!selectedVariantId.HasValue) return;

            detail.VariantId = selectedVariantId.Value;
            var sel = dataSource.FirstOrDefault(x => x.Key == selectedVariantId.Value);
            // The chosen label is cached for the VariantCode column; the ID as text is used if the
            // label is null.
            _variantDisplayCache[selectedVariantId.Value] = sel.Value ?? selectedVariantId.Value.ToString();

            var variant = variants.FirstOrDefault(v => v.ID == selectedVariantId.Value);
            // A variant price replaces the product price; without one the product price set
            // earlier stays.
            if (variant != null && variant.Price.HasValue)
                detail.UnitPrice = variant.Price.Value;
        }

        /// <summary>
        /// Splits a comma-separated list of group value IDs and joins their mapped texts with " /
        /// "; a token not in valueMap is kept as its trimmed text and empty tokens are dropped. For
        /// example "3, 7" with 3 → Red and 7 → XL gives "Red / XL".
        /// </summary>
        private static string BuildVariantCombinationLabel(string valueCombination, Dictionary<int, string> valueMap)
        {
            if (string.IsNullOrEmpty(valueCombination))
                return "";

            var ids = valueCombination.Split(new[] { ',' });
            var parts = ids.Select(p =>
                int.TryParse(p.Trim(), out int gvId) && valueMap.ContainsKey(gvId)
                    ? valueMap[gvId]
                    : p.Trim())
                .Where(s => !string.IsNullOrEmpty(s));

            return string.Join(" / ", parts);
        }

        /// <summary>
        /// Runs only once both a firm and an active company are known, so a line filled before the
        /// firm is chosen keeps its previous VAT rate. Failures are logged silently and leave the
        /// line's tax fields as they were.
        /// </summary>
        private void ApplyEuTaxIfNeeded(QuoteDetail detail)
        {
            if (lookUpFirmCode.SelectedId == null || MainForm.ActiveCompanyId == null)
                return;

            try
            {
                var svc = new EuTaxService(MainForm.ConnectionString);
                var result = svc.DetermineTax(detail.ProductId, detail.ServiceId, 
                    lookUpFirmCode.SelectedId.Value, MainForm.ActiveCompanyId.Value);

                detail.VatRate = result.Rate;
                // A rule ID is stored only when the result did not fall back to the default rate.
                detail.TaxRuleId = result.FallbackToDefault ? (int?)null : result.TaxRuleId;
                detail.InvoiceTaxText = result.InvoiceText;
                detail.IsReverseCharge = result.IsReverseCharge;
            }
            catch (Exception ex)
            {
                AppErrorHandler.HandleSilent(ex, "QuoteApplyEuTax");
            }
        }

        /// <summary>
        /// A right-click on a data row focuses it and shows a fresh menu: plain discount or expense
        /// only on an item line, sequential ones on any row that has an item line at or above it.
        /// </summary>
        private void GridViewDetails_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;
            
            var view = sender as GridView;
            if (view == null) return;

            var hitInfo = view.CalcHitInfo(e.Location);
            if (!hitInfo.InRow || hitInfo.RowHandle < 0) return;

            view.FocusedRowHandle = hitInfo.RowHandle;
            var detail = view.GetRow(hitInfo.RowHandle) as QuoteDetail;
            if (detail == null) return;

            bool isProductOrService = IsProductOrService(detail.ItemType);
            bool hasAdjustmentAnchor = FindAnchorRowHandle(view, hitInfo.RowHandle) >= 0;

            var contextMenu = new ContextMenuStrip();
            
            var itemDiscount = new ToolStripMenuItem(LanguageManager.T("Common.Discount"), System.Drawing.SystemIcons.Information.ToBitmap(), (s, args) => AddAdjustmentRow((int)ItemType.Discount, false));
            var itemExpense = new ToolStripMenuItem(LanguageManager.T("Common.Expense"), System.Drawing.SystemIcons.Warning.ToBitmap(), (s, args) => AddAdjustmentRow((int)ItemType.Expense, false));
            var itemSeqDiscount = new ToolStripMenuItem(LanguageManager.T("Common.SeqDiscount"), System.Drawing.SystemIcons.Information.ToBitmap(), (s, args) => AddAdjustmentRow((int)ItemType.Discount, true));
            var itemSeqExpense = new ToolStripMenuItem(LanguageManager.T("Common.SeqExpense"), System.Drawing.SystemIcons.Warning.ToBitmap(), (s, args) => AddAdjustmentRow((int)ItemType.Expense, true));

            itemDiscount.Enabled = isProductOrService;
            itemExpense.Enabled = isProductOrService;
            itemSeqDiscount.Enabled = hasAdjustmentAnchor;
            itemSeqExpense.Enabled = hasAdjustmentAnchor;

            contextMenu.Items.Add(itemDiscount);
            contextMenu.Items.Add(itemExpense);
            contextMenu.Items.Add(new ToolStripSeparator());
            contextMenu.Items.Add(itemSeqDiscount);
            contextMenu.Items.Add(itemSeqExpense);

            contextMenu.Show(gridControlDetails, e.Location);
        }

        /// <summary>
        /// Inserts discount or expense rows under the focused item: one plain row right below the
        /// item with zero rate and amount, or the sequential values from
        /// SequentialAdjustmentInputDialog after the last adjustment already under it.
        /// </summary>
        private void AddAdjustmentRow(int itemType, bool sequential)
        {
            var view = gridControlDetails.MainView as GridView;
            if (view == null || view.FocusedRowHandle < 0)
                return;

            int anchorHandle = FindAnchorRowHandle(view, view.FocusedRowHandle);
            if (anchorHandle < 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Common.AdjustmentOnlyUnderItem"));
                return;
            }
            // A plain adjustment must be added from the item line itself, not from one of its
            // adjustment rows.
            if (!sequential && view.FocusedRowHandle != anchorHandle)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Common.AdjustmentSelectMainRow"));
                return;
            }

            // Row handles are used as list positions, which holds while the grid shows detailsList
            // in its own order. For an item at 0 with adjustments at 1 and 2, a sequential add
            // inserts at 3 and a plain add at 1, ahead of the existing ones.
            int insertIndex = sequential ? FindLastAdjustmentHandle(view, anchorHandle) + 1 : anchorHandle + 1;
            insertIndex = Math.Min(insertIndex, detailsList.Count);

            var adjustmentValues = new List<SequentialAdjustmentValue>();
            if (sequential)
            {
                adjustmentValues = SequentialAdjustmentInputDialog.ShowValues(
                    this,
                    itemType == (int)ItemType.Discount ? LanguageManager.T("Common.SeqDiscount") : LanguageManager.T("Common.SeqExpense"));
                // An empty or cancelled dialog adds nothing.
                if (adjustmentValues == null || adjustmentValues.Count == 0)
                    return;
            }
            else
            {
                adjustmentValues.Add(new SequentialAdjustmentValue { Rate = 0m, Amount = 0m });
            }

            foreach (var value in adjustmentValues)
            {
                var newDetail = new QuoteDetail
                {
                    ItemType = itemType,
                    Quantity = value.Rate,
                    UnitPrice = value.Amount,
                    VatRate = 0,
                    Description = itemType == (int)ItemType.Discount ? LanguageManager.T("Common.Discount") : LanguageManager.T("Common.Expense")
                };

                // Each value goes in after the previous one, keeping the dialog's order, which is
                // also the order in which CalculateTotals chains them.
                detailsList.Insert(insertIndex, newDetail);
                insertIndex++;
            }
            ReorderLineNumbers();

            gridControlDetails.RefreshDataSource();
            // Focus moves to the last inserted row, or to row 0 when the insert position was 0.
            view.FocusedRowHandle = Math.Max(0, insertIndex - 1);
            CalculateTotals();
        }

        /// <summary>
        /// Walks upward from rowHandle through adjustment rows to the first item line and returns
        /// its handle, or -1 on reaching the top or any other row type; an item line returns
        /// itself.
        /// </summary>
        private int FindAnchorRowHandle(GridView view, int rowHandle)
        {
            for (int handle = rowHandle; handle >= 0; handle--)
            {
                var detail = view.GetRow(handle) as QuoteDetail;
                if (detail == null)
                    continue;
                if (IsProductOrService(detail.ItemType))
                    return handle;
                if (!IsAdjustment(detail.ItemType))
                    break;
            }
            return -1;
        }

        /// <summary>
        /// Returns the handle of the last adjustment in the unbroken run below the anchor, or the
        /// anchor itself when no adjustment follows.
        /// </summary>
        private int FindLastAdjustmentHandle(GridView view, int anchorHandle)
        {
            int lastHandle = anchorHandle;
            for (int handle = anchorHandle + 1; handle < view.RowCount; handle++)
            {
                var detail = view.GetRow(handle) as QuoteDetail;
                if (detail == null)
                    continue;
                if (!IsAdjustment(detail.ItemType))
                    break;
                lastHandle = handle;
            }
            return lastHandle;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the header panel docked at the top, the footer split with the expenses
        /// and totals grids docked at the bottom, and the detail grid filling the rest; several
        /// captions set here are replaced by ApplyLocalization.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QuoteProcessForm));
            this.panelTop = new DevExpress.XtraEditors.PanelControl();
            this.lookUpRepresentative = new DevExpress.XtraEditors.LookUpEdit();
            this.lblRepresentative = new DevExpress.XtraEditors.LabelControl();
            this.txtDescription = new DevExpress.XtraEditors.MemoEdit();
            this.lblDescription = new DevExpress.XtraEditors.LabelControl();
            this.cmbStatus = new DevExpress.XtraEditors.ComboBoxEdit();
            this.lblStatus = new DevExpress.XtraEditors.LabelControl();
            this.cmbCurrency = new DevExpress.XtraEditors.ComboBoxEdit();
            this.lblCurrency = new DevExpress.XtraEditors.LabelControl();
            this.lookUpFirmCode = new WelroRex.Controls.Lookup.FirmLookupButtonEdit();
            this.lookUpFirmName = new WelroRex.Controls.Lookup.FirmLookupButtonEdit();
            this.lblFirm = new DevExpress.XtraEditors.LabelControl();
            this.cmbDocumentType = new DevExpress.XtraEditors.ComboBoxEdit();
            this.lblDocumentType = new DevExpress.XtraEditors.LabelControl();
            this.dateValidUntil = new DevExpress.XtraEditors.DateEdit();
            this.lblValidUntil = new DevExpress.XtraEditors.LabelControl();
            this.dateQuoteDate = new DevExpress.XtraEditors.DateEdit();
            this.lblQuoteDate = new DevExpress.XtraEditors.LabelControl();
            this.txtQuoteNumber = new DevExpress.XtraEditors.TextEdit();
            this.lblQuoteNumber = new DevExpress.XtraEditors.LabelControl();
            this.gridControlDetails = new DevExpress.XtraGrid.GridControl();
            this.gridViewDetails = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.panelFooter = new DevExpress.XtraEditors.PanelControl();
            this.splitContainerFooter = new DevExpress.XtraEditors.SplitContainerControl();
            this.gridControlExpensesDiscounts = new DevExpress.XtraGrid.GridControl();
            this.gridViewExpensesDiscounts = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridControlTotals = new DevExpress.XtraGrid.GridControl();
            this.gridViewTotals = new DevExpress.XtraGrid.Views.Grid.GridView();
            ((System.ComponentModel.ISupportInitialize)(this.panelTop)).BeginInit();
            this.panelTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpRepresentative.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtDescription.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbStatus.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbCurrency.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpFirmCode.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpFirmName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbDocumentType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateValidUntil.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateValidUntil.Properties.CalendarTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateQuoteDate.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateQuoteDate.Properties.CalendarTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtQuoteNumber.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlDetails)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewDetails)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelFooter)).BeginInit();
            this.panelFooter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerFooter)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerFooter.Panel1)).BeginInit();
            this.splitContainerFooter.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerFooter.Panel2)).BeginInit();
            this.splitContainerFooter.Panel2.SuspendLayout();
            this.splitContainerFooter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlExpensesDiscounts)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewExpensesDiscounts)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlTotals)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewTotals)).BeginInit();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.lookUpRepresentative);
            this.panelTop.Controls.Add(this.lblRepresentative);
            this.panelTop.Controls.Add(this.txtDescription);
            this.panelTop.Controls.Add(this.lblDescription);
            this.panelTop.Controls.Add(this.cmbStatus);
            this.panelTop.Controls.Add(this.lblStatus);
            this.panelTop.Controls.Add(this.cmbCurrency);
            this.panelTop.Controls.Add(this.lblCurrency);
            this.panelTop.Controls.Add(this.lookUpFirmCode);
            this.panelTop.Controls.Add(this.lookUpFirmName);
            this.panelTop.Controls.Add(this.lblFirm);
            this.panelTop.Controls.Add(this.cmbDocumentType);
            this.panelTop.Controls.Add(this.lblDocumentType);
            this.panelTop.Controls.Add(this.dateValidUntil);
            this.panelTop.Controls.Add(this.lblValidUntil);
            this.panelTop.Controls.Add(this.dateQuoteDate);
            this.panelTop.Controls.Add(this.lblQuoteDate);
            this.panelTop.Controls.Add(this.txtQuoteNumber);
            this.panelTop.Controls.Add(this.lblQuoteNumber);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(1331, 124);
            this.panelTop.TabIndex = 0;
            // 
            // lookUpRepresentative
            // 
            this.lookUpRepresentative.Location = new System.Drawing.Point(740, 15);
            this.lookUpRepresentative.Name = "lookUpRepresentative";
            this.lookUpRepresentative.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.lookUpRepresentative.Properties.NullText = "Temsilci";
            this.lookUpRepresentative.Properties.ShowFooter = false;
            this.lookUpRepresentative.Properties.ShowHeader = false;
            this.lookUpRepresentative.Size = new System.Drawing.Size(200, 20);
            this.lookUpRepresentative.TabIndex = 22;
            // 
            // lblRepresentative
            // 
            this.lblRepresentative.Location = new System.Drawing.Point(654, 20);
            this.lblRepresentative.Name = "lblRepresentative";
            this.lblRepresentative.Size = new System.Drawing.Size(40, 13);
            this.lblRepresentative.TabIndex = 21;
            this.lblRepresentative.Text = "Temsilci:";
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new System.Drawing.Point(740, 50);
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.Size = new System.Drawing.Size(457, 49);
            this.txtDescription.TabIndex = 15;
            // 
            // lblDescription
            // 
            this.lblDescription.Location = new System.Drawing.Point(654, 52);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(45, 13);
            this.lblDescription.TabIndex = 14;
            this.lblDescription.Text = "Açıklama:";
            // 
            // cmbStatus
            // 
            this.cmbStatus.Location = new System.Drawing.Point(291, 79);
            this.cmbStatus.Name = "cmbStatus";
            this.cmbStatus.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbStatus.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.cmbStatus.Size = new System.Drawing.Size(161, 20);
            this.cmbStatus.TabIndex = 13;
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(241, 83);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(35, 13);
            this.lblStatus.TabIndex = 12;
            this.lblStatus.Text = "Durum:";
            // 
            // cmbCurrency
            // 
            this.cmbCurrency.Location = new System.Drawing.Point(71, 79);
            this.cmbCurrency.Name = "cmbCurrency";
            this.cmbCurrency.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbCurrency.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.cmbCurrency.Size = new System.Drawing.Size(150, 20);
            this.cmbCurrency.TabIndex = 11;
            // 
            // lblCurrency
            // 
            this.lblCurrency.Location = new System.Drawing.Point(12, 82);
            this.lblCurrency.Name = "lblCurrency";
            this.lblCurrency.Size = new System.Drawing.Size(53, 13);
            this.lblCurrency.TabIndex = 10;
            this.lblCurrency.Text = "Para Birimi:";
            // 
            // lookUpFirmCode
            // 
            this.lookUpFirmCode.Location = new System.Drawing.Point(71, 47);
            this.lookUpFirmCode.Name = "lookUpFirmCode";
            this.lookUpFirmCode.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.lookUpFirmCode.Size = new System.Drawing.Size(150, 20);
            this.lookUpFirmCode.TabIndex = 9;
            // 
            // lookUpFirmName
            // 
            this.lookUpFirmName.Location = new System.Drawing.Point(241, 49);
            this.lookUpFirmName.Name = "lookUpFirmName";
            this.lookUpFirmName.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.lookUpFirmName.Size = new System.Drawing.Size(393, 20);
            this.lookUpFirmName.TabIndex = 20;
            // 
            // lblFirm
            // 
            this.lblFirm.Location = new System.Drawing.Point(12, 50);
            this.lblFirm.Name = "lblFirm";
            this.lblFirm.Size = new System.Drawing.Size(30, 13);
            this.lblFirm.TabIndex = 8;
            this.lblFirm.Text = "Firma:";
            // 
            // cmbDocumentType
            // 
            this.cmbDocumentType.Location = new System.Drawing.Point(494, 79);
            this.cmbDocumentType.Name = "cmbDocumentType";
            this.cmbDocumentType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbDocumentType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.cmbDocumentType.Size = new System.Drawing.Size(140, 20);
            this.cmbDocumentType.TabIndex = 7;
            // 
            // lblDocumentType
            // 
            this.lblDocumentType.Location = new System.Drawing.Point(464, 82);
            this.lblDocumentType.Name = "lblDocumentType";
            this.lblDocumentType.Size = new System.Drawing.Size(20, 13);
            this.lblDocumentType.TabIndex = 6;
            this.lblDocumentType.Text = "Tür:";
            // 
            // dateValidUntil
            // 
            this.dateValidUntil.EditValue = null;
            this.dateValidUntil.Location = new System.Drawing.Point(514, 17);
            this.dateValidUntil.Name = "dateValidUntil";
            this.dateValidUntil.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.dateValidUntil.Properties.CalendarTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.dateValidUntil.Size = new System.Drawing.Size(120, 20);
            this.dateValidUntil.TabIndex = 5;
            // 
            // lblValidUntil
            // 
            this.lblValidUntil.Location = new System.Drawing.Point(459, 20);
            this.lblValidUntil.Name = "lblValidUntil";
            this.lblValidUntil.Size = new System.Drawing.Size(45, 13);
            this.lblValidUntil.TabIndex = 4;
            this.lblValidUntil.Text = "Geçerlilik:";
            // 
            // dateQuoteDate
            // 
            this.dateQuoteDate.EditValue = null;
            this.dateQuoteDate.Location = new System.Drawing.Point(281, 19);
            this.dateQuoteDate.Name = "dateQuoteDate";
            this.dateQuoteDate.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.dateQuoteDate.Properties.CalendarTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.dateQuoteDate.Size = new System.Drawing.Size(120, 20);
            this.dateQuoteDate.TabIndex = 3;
            // 
            // lblQuoteDate
            // 
            this.lblQuoteDate.Location = new System.Drawing.Point(241, 22);
            this.lblQuoteDate.Name = "lblQuoteDate";
            this.lblQuoteDate.Size = new System.Drawing.Size(28, 13);
            this.lblQuoteDate.TabIndex = 2;
            this.lblQuoteDate.Text = "Tarih:";
            // 
            // txtQuoteNumber
            // 
            this.txtQuoteNumber.Location = new System.Drawing.Point(71, 17);
            this.txtQuoteNumber.Name = "txtQuoteNumber";
            this.txtQuoteNumber.Size = new System.Drawing.Size(150, 20);
            this.txtQuoteNumber.TabIndex = 1;
            // 
            // lblQuoteNumber
            // 
            this.lblQuoteNumber.Location = new System.Drawing.Point(12, 20);
            this.lblQuoteNumber.Name = "lblQuoteNumber";
            this.lblQuoteNumber.Size = new System.Drawing.Size(33, 13);
            this.lblQuoteNumber.TabIndex = 0;
            this.lblQuoteNumber.Text = "Fiş No:";
            // 
            // gridControlDetails
            // 
            this.gridControlDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControlDetails.Location = new System.Drawing.Point(0, 124);
            this.gridControlDetails.MainView = this.gridViewDetails;
            this.gridControlDetails.Name = "gridControlDetails";
            this.gridControlDetails.Size = new System.Drawing.Size(1331, 367);
            this.gridControlDetails.TabIndex = 1;
            this.gridControlDetails.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewDetails});
            // 
            // gridViewDetails
            // 
            this.gridViewDetails.GridControl = this.gridControlDetails;
            this.gridViewDetails.Name = "gridViewDetails";
            this.gridViewDetails.OptionsView.ShowGroupPanel = false;
            // 
            // panelFooter
            // 
            this.panelFooter.Controls.Add(this.splitContainerFooter);
            this.panelFooter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelFooter.Location = new System.Drawing.Point(0, 491);
            this.panelFooter.Name = "panelFooter";
            this.panelFooter.Size = new System.Drawing.Size(1331, 200);
            this.panelFooter.TabIndex = 3;
            // 
            // splitContainerFooter
            // 
            this.splitContainerFooter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerFooter.Location = new System.Drawing.Point(2, 2);
            this.splitContainerFooter.Name = "splitContainerFooter";
            this.splitContainerFooter.Panel1.Controls.Add(this.gridControlExpensesDiscounts);
            this.splitContainerFooter.Panel1.Text = "Masraf ve İndirimler";
            this.splitContainerFooter.Panel2.Controls.Add(this.gridControlTotals);
            this.splitContainerFooter.Panel2.Text = "Toplamlar";
            this.splitContainerFooter.Size = new System.Drawing.Size(1327, 196);
            this.splitContainerFooter.SplitterPosition = 550;
            this.splitContainerFooter.TabIndex = 0;
            // 
            // gridControlExpensesDiscounts
            // 
            this.gridControlExpensesDiscounts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControlExpensesDiscounts.Location = new System.Drawing.Point(0, 0);
            this.gridControlExpensesDiscounts.MainView = this.gridViewExpensesDiscounts;
            this.gridControlExpensesDiscounts.Name = "gridControlExpensesDiscounts";
            this.gridControlExpensesDiscounts.Size = new System.Drawing.Size(550, 196);
            this.gridControlExpensesDiscounts.TabIndex = 0;
            this.gridControlExpensesDiscounts.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewExpensesDiscounts});
            // 
            // gridViewExpensesDiscounts
            // 
            this.gridViewExpensesDiscounts.GridControl = this.gridControlExpensesDiscounts;
            this.gridViewExpensesDiscounts.Name = "gridViewExpensesDiscounts";
            this.gridViewExpensesDiscounts.OptionsView.ShowGroupPanel = false;
            // 
            // gridControlTotals
            // 
            this.gridControlTotals.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControlTotals.Location = new System.Drawing.Point(0, 0);
            this.gridControlTotals.MainView = this.gridViewTotals;
            this.gridControlTotals.Name = "gridControlTotals";
            this.gridControlTotals.Size = new System.Drawing.Size(767, 196);
            this.gridControlTotals.TabIndex = 0;
            this.gridControlTotals.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewTotals});
            // 
            // gridViewTotals
            // 
            this.gridViewTotals.GridControl = this.gridControlTotals;
            this.gridViewTotals.Name = "gridViewTotals";
            this.gridViewTotals.OptionsView.ShowGroupPanel = false;
            // 
            // QuoteProcessForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1331, 750);
            this.Controls.Add(this.gridControlDetails);
            this.Controls.Add(this.panelFooter);
            this.Controls.Add(this.panelTop);
            this.FormTitle = "Teklif İşlem";
            this.IconOptions.Image = ((System.Drawing.Image)(resources.GetObject("QuoteProcessForm.IconOptions.Image")));
            this.Name = "QuoteProcessForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Fiş Türü / Fiş No";
            this.Load += new System.EventHandler(this.QuoteProcessForm_Load);
            this.Controls.SetChildIndex(this.panelTop, 0);
            this.Controls.SetChildIndex(this.panelFooter, 0);
            this.Controls.SetChildIndex(this.gridControlDetails, 0);
            ((System.ComponentModel.ISupportInitialize)(this.panelTop)).EndInit();
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpRepresentative.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtDescription.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbStatus.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbCurrency.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpFirmCode.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpFirmName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbDocumentType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateValidUntil.Properties.CalendarTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateValidUntil.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateQuoteDate.Properties.CalendarTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateQuoteDate.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtQuoteNumber.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlDetails)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewDetails)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelFooter)).EndInit();
            this.panelFooter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerFooter.Panel1)).EndInit();
            this.splitContainerFooter.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerFooter.Panel2)).EndInit();
            this.splitContainerFooter.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerFooter)).EndInit();
            this.splitContainerFooter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControlExpensesDiscounts)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewExpensesDiscounts)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlTotals)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewTotals)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// A footer row; Type holds the localized Expense or Discount text, which alone decides how
        /// the row is totalled and saved.
        /// </summary>
        public class ExpenseDiscountItem
        {
            public string Type { get; set; }
            public string Description { get; set; }
            public decimal Amount { get; set; }
        }

        /// <summary>
        /// One row of the totals grid, recreated on every CalculateTotals call.
        /// </summary>
        public class TotalItem
        {
            public string Label { get; set; }
            public decimal Amount { get; set; }
        }

        /// <summary>
        /// Code and name shown for either a product or a service in the unbound code and name
        /// columns.
        /// </summary>
        private class ProductDisplayInfo
        {
            public string Code { get; set; }
            public string Name { get; set; }
        }
    }
}
