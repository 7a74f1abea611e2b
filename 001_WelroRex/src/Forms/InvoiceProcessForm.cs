/*
 * Drives an invoice entry form: each constructor chains to the parameterless one, which builds the
 * designer controls and an InvoiceService, and then records either a preset invoice type, an
 * invoice id to edit, or a source waybill id. While the form is creating a new invoice (InvoiceID
 * is 0), changing the date or the invoice type asks a SQL Server numerator for the next number,
 * with a counter chosen by the invoice type, and writes it into the number box. UpdateWindowTitle
 * builds the caption from that number and the selected type. AddNewDetailRow appends a detail line
 * to detailsList with the next line number and then recalculates totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DevExpress.XtraEditors;
using System.Windows.Forms;
using WelroRex.Forms.Base;
using WelroRex.Core.Entities;
using WelroRex.Services;
using WelroRex.Helpers;
using WelroRex.Security;
using System.ComponentModel;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraLayout;
using System.Data.Entity;
using WelroRex.Controls.Lookup;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;

namespace WelroRex.Forms
{
    public partial class InvoiceProcessForm : BaseProcessForm
    {
        // === GENEL DÜZEY ===
        public int InvoiceID = 0;
        private bool _isProcessing;


        // === YENİ: Yardımcı sınıflar ===
        private Helpers.RepresentativeLookupHelper _repHelper;


        // Detay grid için BindingList
        private BindingList<InvoiceDetail> detailsList;
        /// <summary>
        /// Besides the detail list, these two lists hold the expense/discount rows and the totals
        /// rows that the matching grids show.
        /// </summary>
        private BindingList<ExpenseDiscountItem> expensesDiscountsList;
        private BindingList<TotalItem> totalsList;

        // Dışarıdan gelebilecek parametreler
        private InvoiceType? _initialInvoiceType = null;

        // *** YENİ EKLENEN PARAMETRELER ***
        private int? _sourceWaybillId = null;
        private int? _selectedWarehouseId = null; // Gelecekte kullanmak için

        // Business Services
        private InvoiceService _invoiceService;

        protected override AppPermission? FormModule => AppPermission.Invoices;
        protected override string FormHelpKey => "InvoiceProcess";
        private SpinEdit _spnExchangeRate;
        private LayoutControlItem _layoutExchangeRate;

        // Editor durumu için
        private BaseEdit _detailsActiveEditor;
        private RepositoryItemTextEdit _repoReadOnlyText;
        private RepositoryItemLookUpEdit _repoItemType; // <<< YENİ (Editör için)
                                                        // **** YENİ: Yeni satır eklenirken ItemType'ı geçici olarak tutan alan ****
        private int? _pendingNewRowItemType = null;
        private bool _isSyncingAdjustment = false;
        // Birim Sözlüğü (Reposity için)
        private List<KeyValuePair<int, string>> _unitList;
        // Yeni oluşturma sırasında verileri invoiceye işleme çakışmasın diye tutuyoruz.
        private Dictionary<int, ProductDisplayInfo> _productDisplayCache = new Dictionary<int, ProductDisplayInfo>();
        private Dictionary<int, ProductDisplayInfo> _serviceDisplayCache = new Dictionary<int, ProductDisplayInfo>();
        private Dictionary<int, List<KeyValuePair<int, string>>> _productUnitsCache = new Dictionary<int, List<KeyValuePair<int, string>>>();
        private Dictionary<int, string> _variantDisplayCache = new Dictionary<int, string>();
        private Dictionary<int, ProductTrackingType> _productTrackingCache = new Dictionary<int, ProductTrackingType>();
        private Dictionary<int, InvoiceSerialLotPickerData> _invoiceSerialLotData = new Dictionary<int, InvoiceSerialLotPickerData>();
        private RepositoryItemLookUpEdit repoUnitLookup;

        // Tasarımcı kontrolleri
        private IContainer components;
        private LayoutControl layoutControl1;
        private LayoutControlGroup layoutControlGroup1;
        private TextEdit txtInvoiceNumber;
        private TextEdit txtDocumentNumber;
        private DateEdit dateInvoiceDate;
        private ComboBoxEdit cmbInvoiceType;
        private LookUpEdit _lookUpWarehouse;
        private WelroRex.Controls.Lookup.FirmLookupButtonEdit lookUpFirmCode;
        private WelroRex.Controls.Lookup.FirmLookupButtonEdit lookUpFirmName;
        private LookUpEdit lookUpRepresentative;
        private ComboBoxEdit cmbCurrency;
        private MemoEdit txtDescription;
        private SimpleButton btnRemoveDetail;
        private GridControl gridControlDetails;
        private GridView gridViewDetails;
        private GridControl gridControlExpensesDiscounts;
        private GridView gridViewExpensesDiscounts;
        private GridControl gridControlTotals;
        private GridView gridViewTotals;
        private TextEdit txtTotalAmount;
        private TextEdit txtVatTotal;
        private TextEdit txtGrandTotal;
        private LayoutControlItem layoutControlItem1;
        private LayoutControlItem layoutControlItem2;
        private LayoutControlItem layoutControlItem3;
        private LayoutControlItem _layoutWarehouseItem;
        private LayoutControlItem layoutControlItem4;
        private LayoutControlItem layoutControlItem5;
        private LayoutControlItem layoutControlItemRepresentative;
        private LayoutControlItem layoutControlItem6;
        private LayoutControlItem layoutControlItem7;
        private LayoutControlItem layoutControlItem17;
        private LayoutControlItem layoutControlItem18;
        private LayoutControlItem layoutControlItemExpensesDiscounts;
        private LayoutControlItem layoutControlItemTotals;
        private LayoutControlItem layoutControlItem19;
        private LayoutControlItem layoutControlItem20;
        private LayoutControlItem layoutControlItem21;
        private ComboBoxEdit cmbPaymentMethod;
        private SpinEdit spnPaymentDueDays;
        private LayoutControlItem layoutControlItemPaymentMethod;
        private LayoutControlItem layoutControlItemPaymentDueDays;
        private LayoutControlItem layoutControlItemDocumentNumber;
        private EmptySpaceItem emptySpaceItem1;

        // =========================================================================
        // CONSTRUCTORS (KURUCULAR)
        // =========================================================================

        // 1. Boş Constructor (Çalışma Zamanı / Tasarımcı)
        public InvoiceProcessForm()
        {
            // Runs first in every constructor, because the other overloads chain here with this()
            // and depend on the controls and the service already existing when they set their own
            // fields.
            InitializeComponent();
            InvoiceID = 0;
            // The service is bound to the connection string that MainForm exposes at construction
            // time, and the form keeps it for its whole lifetime.
            _invoiceService = new InvoiceService(MainForm.ConnectionString);
        }
      

        // 2. Belirli Fatura Tipi ile Constructor
        public InvoiceProcessForm(InvoiceType invoiceType) : this()
        {
            // Only stores the type here; this constructor does not select it in cmbInvoiceType.
            _initialInvoiceType = invoiceType;
        }

        // 3. Fatura ID ile Constructor (Düzenleme Modu)
        public InvoiceProcessForm(int invoiceId) : this()
        {
            // A non-zero InvoiceID marks the form as editing, so the date and type handlers stop
            // generating new numbers and the stored number is kept.
            InvoiceID = invoiceId;
        }

        // 4. İrsaliyeden Fatura Oluşturma Constructor'ı
        // 3 parametre alır - dummy parametresi imza çakışmasını önler
        public InvoiceProcessForm(int waybillId, bool isFromWaybill, bool dummy) : this()
        {
            // The dummy argument is never read, and InvoiceID stays 0, so a form opened from a
            // waybill still counts as a new invoice for numbering.
            _sourceWaybillId = waybillId;
            // _isFromWaybill is declared further down, next to the event handlers, but it is an
            // ordinary instance field and is already usable here.
            _isFromWaybill = isFromWaybill;
        }

        // =========================================================================
        // FORM EVENT HANDLERS
        // =========================================================================
        private bool _isFromWaybill = false;

        /// <summary>
        /// Header bilgisini günceller - Fatura başlığı üzerinde gösterilir.
        /// Format: "FATURA (Fatura Tipi - Fatura No)"
        /// </summary>
        private void UpdateWindowTitle()
        {
            // Any exception is swallowed and the previous caption stays, so a title refresh can
            // never break the form.
            try
            {
                // SelectedItem is used when an item is chosen; otherwise the typed Text is used,
                // which may be empty.
                string invoiceType = cmbInvoiceType.SelectedItem != null 
                    ? cmbInvoiceType.SelectedItem.ToString() 
                    : cmbInvoiceType.Text;
                
                // With null Text this gives null, which the IsNullOrWhiteSpace check below
                // handles.
                string invoiceNo = txtInvoiceNumber.Text?.Trim();
                
                // Eğer fatura tipi ve fatura numarası varsa
                if (!string.IsNullOrWhiteSpace(invoiceType) && !string.IsNullOrWhiteSpace(invoiceNo))
                {
                    // Header formatı: "Fatura (Fatura Tipi - Fatura No)"
                    this.Text = $"{FormTitle} ({invoiceType} - {invoiceNo})";
                }
            }
            catch
            {
                // Hata durumunda sessizce devam et
            }
        }

        // Başlık tarihi değiştiğinde numara sıradaki tarihe göre güncellensin (tarihle uyumlu kullan)
        private void DateInvoiceDate_EditValueChanged(object sender, EventArgs e)
        {
            // Only new invoices are renumbered, because the yearly counter depends on the document
            // date. A cleared date does nothing here.
            if (InvoiceID == 0 && dateInvoiceDate.EditValue != null)
            {
                GenerateInvoiceNumber();
            }
        }
        private void CmbInvoiceType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The same rule applies to the type, since each type has its own counter key; edited
            // invoices keep their number.
            if (InvoiceID == 0)
            {
                GenerateInvoiceNumber();
            }
        }


        // Fatura numarası üretimi SqlServerDocumentNumberator üzerinden.
        private void GenerateInvoiceNumber()
        {
            try
            {
                // With no active company there is nothing to scope the counter to, so the number
                // box is left unchanged.
                if (!MainForm.ActiveCompanyId.HasValue) return;
                // SelectedIndex -1 means no type is chosen, so no counter key can be chosen yet.
                if (cmbInvoiceType.SelectedIndex < 0) return;

                // The type handler can reach this line with an empty date, so the current time is
                // used instead to choose the year.
                DateTime docDate = Convert.ToDateTime(dateInvoiceDate.EditValue ?? DateTime.Now);

                // Fatura tipine göre sayaç anahtarı
                InvoiceType selectedInvoiceType = GetSelectedInvoiceType();
                // Each invoice type maps to its own key, so different types keep separate
                // numbering sequences.
                string documentKey = GetInvoiceDocumentKey(selectedInvoiceType);

                var numerator = new WelroRex.Core.Numbering.SqlServerDocumentNumberator();
                // The request asks for a per-company counter with scope "GLOBAL", a yearly reset,
                // the FAT-{YYYY}-{SEQ:6} default template, and a start and step of 1.
                var result = numerator.GetNext(
                    MainForm.ConnectionString,
                    new WelroRex.Core.Numbering.DocumentNumberRequest
                    {
                        DocumentKey = documentKey,
                        CompanyId = MainForm.ActiveCompanyId,
                        ScopeKey = "GLOBAL",
                        DocumentDate = docDate,
                        ResetPolicy = WelroRex.Core.Numbering.DocumentNumberResetPolicy.Yearly,
                        DefaultTemplate = "FAT-{YYYY}-{SEQ:6}",
                        StartNumber = 1,
                        Step = 1
                    });

                // Overwrites whatever number the user typed, every time the date or the type
                // changes on a new invoice.
                txtInvoiceNumber.Text = result.Number;
            }
            catch (Exception ex)
            {
                // Hata durumunda sessizce devam et
                Helpers.AppErrorHandler.HandleSilent(ex, "GenerateInvoiceNumber");
            }
        }

        // Yeni detay satırı eklemeden ÖNCE LineNr hesaplanıyor
        private void AddNewDetailRow()
        {
            // Hesaplama (Eklenmeden önce)
            int nextLineNr = detailsList.Count > 0 ? detailsList.Max(d => d.LineNr) + 1 : 1;
            LogEvent($"AddNewDetailRow nextLineNr={nextLineNr}");

            // The new line starts as item type 1 with quantity 1, the default VAT rate from
            // parameters and a unit price of 0, so its amounts are zero until a price is entered.
            detailsList.Add(new InvoiceDetail
            {
                LineNr = nextLineNr,
                ItemType = 1,
                Quantity = 1,
                VatRate = ParameterHelper.GetDefaultVatRate(),
                UnitPrice = 0
            });

            // Tutarları otomatik hesapla (Hata çökmelere meydan vermemek için try-catch)
            try
            {
                // Refreshes the totals after the row is added. If calculation fails, the error is
                // reported silently and the new row stays in the list.
                CalculateTotals();
            }
            catch (Exception ex)
            {
                // Logged under the name "CalculateTotals", not "AddNewDetailRow", so the log entry
                // points at the calculation that failed.
                Helpers.AppErrorHandler.HandleSilent(ex, "CalculateTotals");
            }
        }
    }
}
