/*
 * Records a cash-box collection or payment against a firm and links the amount to that firm's open
 * invoices. LoadData creates the payment service, sets defaults and wires the firm lookups and
 * invoice grid; in edit mode it then loads the stored movement. Choosing a firm or a movement type
 * reloads `_openInvoices`. That one list is shared by the grid, the FIFO and clear buttons, the
 * cell-edit clamp, the summary labels and SaveRecord. SaveRecord writes the CashBoxMovement first,
 * then tries an accounting slip for new records, removes earlier invoice links in edit mode, and
 * writes the new links as one batch.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using WelroRex.Localization;

namespace WelroRex
{
    /// <summary>
    /// Kasa Tahsilat / Ödeme Formu — İlişkili (Faturaya Bağlı) Model
    /// =================================================================
    /// 
    /// FIFO dağıtım algoritması ile otomatik eşleştirme desteği.
    /// 
    /// Features:
    /// - Firmanın açık faturaları listelenir
    /// - FIFO otomatik dağıtım
    /// - Batch eşleştirme
    /// - Avans (overpayment) senaryosu desteği
    /// </summary>
    public class KasaTahsilatOdemeForm : BaseProcessForm
    {
        /// <summary>
        /// Cash box id. It is stamped on new movements and used to find the cash box that is passed
        /// to the accounting slip.
        /// </summary>
        private readonly int _kasaId;
        private readonly string _kasaName;
        /// <summary>
        /// A value of 2 selects combo index 1 (Ödeme). Any other value selects index 0 (Tahsilat).
        /// </summary>
        private readonly int _defaultMovementType;
        /// <summary>
        /// Set while one firm lookup copies its id into the other. If that assignment raises the
        /// other lookup's SelectedValueChanged, that handler returns at once instead of copying
        /// back and calling OnFirmChanged a second time.
        /// </summary>
        private bool _isProcessing = false;
        /// <summary>
        /// Created in LoadData and null before it. LoadOpenInvoices treats a null service like a
        /// missing firm and shows an empty list.
        /// </summary>
        private WelroRex.Services.InvoicePaymentService _paymentService;

        /// <summary>Menü bağlama için constructor.</summary>
        public KasaTahsilatOdemeForm(int kasaId, string kasaName, int defaultMovementType)
        {
            InitializeComponent();
            _kasaId = kasaId;
            // A null name becomes an empty string, so the read-only text box never receives null.
            _kasaName = kasaName ?? string.Empty;
            _defaultMovementType = defaultMovementType;
            FormTitle = LanguageManager.T("Form.KasaTahsilatOdeme.Title");
        }

        /// <summary>Düzenleme modu için constructor.</summary>
        public KasaTahsilatOdemeForm(int recordId, int kasaId, string kasaName, int movementType)
            : this(kasaId, kasaName, movementType)
        {
            // The edit-mode path sets RecordId. LoadExistingRecord, LoadOpenInvoices and
            // SaveRecord use it to find the stored movement and its invoice links.
            RecordId = recordId;
        }

        /// <summary>
        /// Replaces the fixed designer captions of the layout items with localized texts. The grid
        /// column captions and button texts keep their designer values.
        /// </summary>
        protected override void ApplyLocalization()
        {
            layoutControlItem1.Text = LanguageManager.T("Form.KasaTahsilatOdeme.Kasa");
            layoutControlItem8.Text = LanguageManager.T("Form.KasaTahsilatOdeme.FirmCode");
            layoutControlItem9.Text = LanguageManager.T("Form.KasaTahsilatOdeme.FirmTitle");
            layoutControlItem2.Text = LanguageManager.T("Form.KasaTahsilatOdeme.MovementType");
            layoutControlItem3.Text = LanguageManager.T("Form.KasaTahsilatOdeme.TransactionDate");
            layoutControlItem4.Text = LanguageManager.T("Form.KasaTahsilatOdeme.Amount");
            layoutControlItem5.Text = LanguageManager.T("Form.KasaTahsilatOdeme.Description");
            layoutControlItemSlipNumber.Text = LanguageManager.T("Form.KasaTahsilatOdeme.SlipNumber");
        }

        protected override void LoadData()
        {
            // Built before anything else so the invoice loading, FIFO and save paths can rely on
            // it. The designer-mode return below comes after this line, so the service exists even
            // in designer mode.
            _paymentService = new InvoicePaymentService(MainForm.ConnectionString);

            // Kasa adı readonly bilgi
            txtKasaName.Text = _kasaName;

            // MovementType: 1 = Giriş (Tahsilat), 2 = Çıkış (Ödeme)
            cmbMovementType.SelectedIndex = _defaultMovementType == 2 ? 1 : 0;

            // Tarih default
            dateMovementDate.EditValue = DateTime.Today;

            // Tutar default
            spinAmount.Value = 0;

            // Fiş No: otomatik başlar — kullanıcı değiştirebilir
            txtSlipNumber.Text = "(Otomatik)";

            // In the designer the method stops after the defaults, so no firm lookups, grid events
            // or database reads happen.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return;

            // Firma lookup'ları
            InitializeFirmLookup();

            // Fatura eşleme grid
            InitializeInvoiceGrid();

            // Düzenleme modunda mevcut kaydı yükle
            if (!IsNewRecord)
            {
                // This runs after InitializeInvoiceGrid. Setting the combo and amount in
                // LoadExistingRecord therefore already goes through the wired change handlers.
                LoadExistingRecord();
            }
        }

        /// <summary>
        /// Opens its own short-lived context and copies the stored movement into the controls. If
        /// the id is not found, it warns and leaves the new-record defaults in place.
        /// </summary>
        private void LoadExistingRecord()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var movement = context.cashBoxMovements.Find(RecordId);
                if (movement == null)
                {
                    ShowWarning(LanguageManager.T("Common.RecordNotFound"));
                    return;
                }

                txtSlipNumber.Text = movement.SlipNumber ?? string.Empty;
                // Same mapping as LoadData: a stored type of 2 selects index 1 and anything else
                // selects index 0. Changing the index raises SelectedIndexChanged, which reloads
                // invoices.
                cmbMovementType.SelectedIndex = movement.MovementType == 2 ? 1 : 0;
                dateMovementDate.EditValue = movement.MovementDate;
                // Setting the value raises EditValueChanged, so the summary labels are recomputed
                // against this amount.
                spinAmount.Value = movement.Amount;
                memoDescription.Text = movement.Description;

                if (movement.FirmId.HasValue)
                {
                    // Both lookups get the same id. Whichever change handler runs second finds the
                    // ids equal and returns, so the sync and OnFirmChanged are not repeated for
                    // that handler.
                    lookUpFirmCode.SelectedId = movement.FirmId.Value;
                    lookUpFirmName.SelectedId = movement.FirmId.Value;
                }
            }
        }

        #region Firma Arama

        /// <summary>
        /// Gives each lookup a firm data source scoped to the active company, one searched by code
        /// and one by name. It then wires the two to keep each other in step.
        /// </summary>
        private void InitializeFirmLookup()
        {
            try
            {
                lookUpFirmCode.DataSource = new WelroRex.Controls.Lookup.FirmLookupDataSource(
                    MainForm.ConnectionString, WelroRex.Controls.Lookup.FirmSearchMode.Code, MainForm.ActiveCompanyId);
                lookUpFirmCode.DisplayMode = WelroRex.Controls.Lookup.LookupDisplayMode.Code;

                lookUpFirmName.DataSource = new WelroRex.Controls.Lookup.FirmLookupDataSource(
                    MainForm.ConnectionString, WelroRex.Controls.Lookup.FirmSearchMode.Name, MainForm.ActiveCompanyId);
                lookUpFirmName.DisplayMode = WelroRex.Controls.Lookup.LookupDisplayMode.Name;
            }
            catch (Exception ex)
            {
                // On failure the method returns before attaching handlers. The lookups then
                // neither sync nor load invoices.
                BravatixMessageBox.ShowError(LanguageManager.T("Form.Kasa.LookupError") + ": " + ex.Message);
                return;
            }

            // Removing the handler before adding it keeps a single subscription even if this
            // method runs more than once.
            lookUpFirmCode.SelectedValueChanged -= LookUpFirmCode_SelectedValueChanged;
            lookUpFirmCode.SelectedValueChanged += LookUpFirmCode_SelectedValueChanged;
            lookUpFirmName.SelectedValueChanged -= LookUpFirmName_SelectedValueChanged;
            lookUpFirmName.SelectedValueChanged += LookUpFirmName_SelectedValueChanged;
        }

        private void LookUpFirmCode_SelectedValueChanged(object sender, EventArgs e)
        {
            // Returns while a sync is in progress or when both lookups already hold the same id.
            // This is what ends the code/name ping-pong.
            if (_isProcessing || lookUpFirmCode.SelectedId == lookUpFirmName.SelectedId)
                return;

            _isProcessing = true;
            lookUpFirmName.SelectedId = lookUpFirmCode.SelectedId;
            _isProcessing = false;

            // Called after the guard is cleared, so invoices load once per user change.
            OnFirmChanged();
        }

        private void LookUpFirmName_SelectedValueChanged(object sender, EventArgs e)
        {
            if (_isProcessing || lookUpFirmName.SelectedId == lookUpFirmCode.SelectedId)
                return;

            _isProcessing = true;
            lookUpFirmCode.SelectedId = lookUpFirmName.SelectedId;
            _isProcessing = false;

            OnFirmChanged();
        }

        #endregion

        #region Invoice Grid

        /// <summary>
        /// Makes the grid editable and hooks the buttons, amount, movement type and cell edits to
        /// the shared invoice list. It then binds the list, which is still empty at this point.
        /// </summary>
        private void InitializeInvoiceGrid()
        {
            gridViewOpenInvoices.OptionsBehavior.Editable = true;
            btnAutoDistribute.Click += BtnAutoDistribute_Click;
            btnClearDistribution.Click += BtnClearDistribution_Click;
            spinAmount.EditValueChanged += SpinAmount_EditValueChanged;
            cmbMovementType.SelectedIndexChanged += CmbMovementType_SelectedIndexChanged;

            gridViewOpenInvoices.CellValueChanged += GridViewOpenInvoices_CellValueChanged;

            // Binds the field's initial empty list so the grid and labels start at zero before any
            // firm is chosen.
            gridOpenInvoices.DataSource = _openInvoices;
            UpdateSummaryLabels();
        }

        /// <summary>
        /// Reloading replaces `_openInvoices`, so any allocations already typed for the previous
        /// firm are dropped.
        /// </summary>
        private void OnFirmChanged()
        {
            LoadOpenInvoices();
        }

        /// <summary>
        /// The reload replaces the list, so allocations entered under the other movement type are
        /// lost.
        /// </summary>
        private void CmbMovementType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Tahsilat (0) = Satış faturaları
            // Ödeme (1) = Satın alma faturaları
            LoadOpenInvoices();
        }

        /// <summary>
        /// Only the labels change. Existing allocations are not redistributed to the new amount.
        /// </summary>
        private void SpinAmount_EditValueChanged(object sender, EventArgs e)
        {
            UpdateSummaryLabels();
        }

        /// <summary>
        /// Fetches the selected firm's open invoices for the active company into `_openInvoices`.
        /// With no firm or no service it shows an empty list instead.
        /// </summary>
        private void LoadOpenInvoices()
        {
            if (!lookUpFirmCode.SelectedId.HasValue || _paymentService == null)
            {
                _openInvoices = new List<OpenInvoiceDto>();
                gridOpenInvoices.DataSource = _openInvoices;
                gridOpenInvoices.RefreshDataSource();
                UpdateSummaryLabels();
                return;
            }

            int firmId = lookUpFirmCode.SelectedId.Value;
            int companyId = MainForm.ActiveCompanyId.GetValueOrDefault();
            // Any index other than 1, including -1 for no selection, is treated as sales.
            bool isSales = cmbMovementType.SelectedIndex != 1; // 0 = Tahsilat, 1 = Ödeme

            try
            {
                if (!IsNewRecord)
                {
                    // In edit mode this record's own source type and id are passed, so the
                    // movement being edited can be matched again to the invoices.
                    _openInvoices = _paymentService.GetOpenInvoicesByFirmExcludingSource(
                        firmId, companyId, isSales, PaymentSourceType.CashBox, RecordId);
                }
                else
                {
                    _openInvoices = _paymentService.GetOpenInvoicesByFirm(firmId, companyId, isSales);
                }
                // BindingList kullanarak grid'in değişiklikleri takip etmesini sağla
                gridOpenInvoices.DataSource = new BindingList<OpenInvoiceDto>(_openInvoices);
                // The BindingList wraps `_openInvoices` itself, so grid edits change the same
                // OpenInvoiceDto objects that the buttons, labels and SaveRecord read.
                gridOpenInvoices.RefreshDataSource();
                UpdateSummaryLabels();
            }
            catch (Exception ex)
            {
                // On error the failure is logged and an empty grid is shown. The labels are not
                // recomputed here.
                AppLogger.Error("KasaTahsilatOdemeForm.LoadOpenInvoices", ex);
                _openInvoices = new List<OpenInvoiceDto>();
                gridOpenInvoices.DataSource = _openInvoices;
                gridOpenInvoices.RefreshDataSource();
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// Requires at least one open invoice and a positive amount, then lets the service split
        /// the amount over `_openInvoices`.
        /// </summary>
        private void BtnAutoDistribute_Click(object sender, EventArgs e)
        {
            if (_openInvoices == null || _openInvoices.Count == 0)
            {
                BravatixMessageBox.ShowWarning("Eşleştirilecek açık fatura bulunamadı.");
                return;
            }

            decimal amount = spinAmount.Value;
            if (amount <= 0)
            {
                BravatixMessageBox.ShowWarning("Lütfen önce tahsilat/ödeme tutarını girin.");
                spinAmount.Focus();
                return;
            }

            // Distribution works on `_openInvoices` directly, which the grid then redraws from.
            _paymentService.DistributeFIFO(_openInvoices, amount);
            gridOpenInvoices.RefreshDataSource();
            UpdateSummaryLabels();
        }

        /// <summary>
        /// Sets every allocation to zero. Because SaveRecord treats a zero total as "not
        /// distributed", saving right after this runs FIFO over the full amount.
        /// </summary>
        private void BtnClearDistribution_Click(object sender, EventArgs e)
        {
            if (_openInvoices == null)
                return;

            foreach (var inv in _openInvoices)
            {
                inv.AllocateAmount = 0;
            }
            gridOpenInvoices.RefreshDataSource();
            UpdateSummaryLabels();
        }

        /// <summary>
        /// Keeps a typed allocation between 0 and the invoice's RemainingAmount. For example, with
        /// 500 remaining, 700 becomes 500 and -20 becomes 0.
        /// </summary>
        private void GridViewOpenInvoices_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column == colAllocateAmount)
            {
                // GetRow returns the bound DTO, so the clamp writes straight into `_openInvoices`.
                var inv = gridViewOpenInvoices.GetRow(e.RowHandle) as OpenInvoiceDto;
                if (inv != null)
                {
                    // Edge case: negatif değer → sıfıra çek
                    if (inv.AllocateAmount < 0)
                    {
                        inv.AllocateAmount = 0;
                    }
                    // Edge case: kalan tutardan fazla → max kalan tutara çek
                    else if (inv.AllocateAmount > inv.RemainingAmount)
                    {
                        inv.AllocateAmount = inv.RemainingAmount;
                    }
                }
                // BindingList olduğu için refresh gerekse de, grid'i yeniden çiz
                gridOpenInvoices.RefreshDataSource();
                UpdateSummaryLabels();
            }
        }

        /// <summary>
        /// Kalan is the amount minus the sum of allocations, with a ±0.01 band treated as balanced.
        /// With an amount of 1,000: allocations of 750 give 250 in orange-red, 1,000 gives 0 in
        /// green, and 1,200 gives -200 in red.
        /// </summary>
        private void UpdateSummaryLabels()
        {
            decimal allocatedTotal = _openInvoices?.Sum(x => x.AllocateAmount) ?? 0;
            decimal unallocated = spinAmount.Value - allocatedTotal;

            lblAllocatedTotal.Text = $"Dağıtılan: {allocatedTotal:N2}";
            lblUnallocated.Text = $"Kalan: {unallocated:N2}";

            // Kalan tutara göre renk (pozitif kalan / fazla dağıtım / tam)
            if (unallocated > 0.01m)
            {
                lblUnallocated.Appearance.ForeColor = System.Drawing.Color.OrangeRed;
            }
            else if (unallocated < -0.01m)
            {
                lblUnallocated.Appearance.ForeColor = System.Drawing.Color.Red;
            }
            else
            {
                // Green is shown when the difference lies within ±0.01.
                lblUnallocated.Appearance.ForeColor = System.Drawing.Color.FromArgb(35, 140, 65);
            }
        }

        #endregion

        #region Validation & Save

        /// <summary>
        /// Blocks saving for a non-positive amount, a missing firm, a date in a closed period, or
        /// allocations above the amount.
        /// </summary>
        protected override bool ValidateForm()
        {
            if (spinAmount.Value <= 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.AmountMustBePositive"));
                spinAmount.Focus();
                return false;
            }

            // SaveRecord reads `SelectedId.Value` without a check and depends on this test.
            if (!lookUpFirmCode.SelectedId.HasValue)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.SelectCariHesap"));
                lookUpFirmCode.Focus();
                return false;
            }

            // Dönem açık mı?
            var transDate = dateMovementDate.DateTime == DateTime.MinValue ? DateTime.Today : dateMovementDate.DateTime;
            // The period is checked against the same date SaveRecord will store. An empty date
            // editor falls back to today, matching SaveRecord.
            if (!WelroRex.Business.Services.FiscalYearService.IsPeriodOpenForDate(
                MainForm.ConnectionString, transDate, MainForm.ActiveCompanyId.GetValueOrDefault()))
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.PeriodClosed"));
                return false;
            }

            // Faturalara dağıtılan toplam, tutarı aşamaz
            decimal totalAllocated = _openInvoices?.Sum(x => x.AllocateAmount) ?? 0;
            // A 0.01 tolerance allows rounding: with an amount of 1,000, allocations of 1,000.01
            // pass and 1,000.02 are rejected.
            if (totalAllocated > spinAmount.Value + 0.01m)
            {
                BravatixMessageBox.ShowWarning("Faturalara dağıtılan toplam tutar, tahsilat tutarından büyük olamaz.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores the movement, then handles the accounting slip, then the invoice links. The
        /// movement is already saved before the link steps run.
        /// </summary>
        protected override bool SaveRecord()
        {
            // MovementType: 1 = Giriş (Tahsilat), 2 = Çıkış (Ödeme)
            int movementType = cmbMovementType.SelectedIndex == 1 ? 2 : 1;
            // Same date fallback as ValidateForm, so the validated date and the stored date agree.
            var transDate = dateMovementDate.DateTime == DateTime.MinValue ? DateTime.Today : dateMovementDate.DateTime;
            // Relies on ValidateForm having ensured a firm is selected.
            int firmId = lookUpFirmCode.SelectedId.Value;

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                CashBoxMovement movement;

                if (IsNewRecord)
                {
                    // Yeni tahsilat/ödeme kaydı
                    movement = new CashBoxMovement
                    {
                        SlipNumber = string.IsNullOrWhiteSpace(txtSlipNumber.Text) || txtSlipNumber.Text == "(Otomatik)"
                            ? GenerateCashSlipNumber(transDate)
                            : txtSlipNumber.Text.Trim(),
                        KasaId = _kasaId,
                        CreateDate = DateTime.Now,
                        CreatedBy = Environment.UserName
                    };
                    // A blank field or the "(Otomatik)" placeholder gets a generated number; any
                    // other text is trimmed and kept.
                    context.cashBoxMovements.Add(movement);
                }
                else
                {
                    // Mevcut kaydı bul
                    movement = context.cashBoxMovements.Find(RecordId);
                    if (movement == null)
                    {
                        ShowWarning(LanguageManager.T("Common.RecordNotFound"));
                        return false;
                    }
                    // In edit mode, blank or placeholder text keeps the stored number. A number is
                    // generated only when the stored one is also blank.
                    movement.SlipNumber = (!string.IsNullOrWhiteSpace(txtSlipNumber.Text) && txtSlipNumber.Text != "(Otomatik)")
                        ? txtSlipNumber.Text.Trim()
                        : movement.SlipNumber;
                    if (string.IsNullOrWhiteSpace(movement.SlipNumber))
                        movement.SlipNumber = GenerateCashSlipNumber(transDate);
                }

                // Ortak alanlar
                movement.MovementDate = transDate;
                movement.MovementType = movementType;
                movement.Amount = spinAmount.Value;
                movement.FirmId = firmId;
                movement.Description = memoDescription.Text?.Trim();

                // Saved here so the new movement has its database ID, which the accounting slip
                // and the invoice links use as their source id.
                context.SaveChanges();

                // === Kasa Hareketi → Muhasebe Fişi Oluştur ===
                if (IsNewRecord)
                {
                    // Only new records get an automatic accounting slip. A failure is logged as a
                    // warning and the save continues.
                    try
                    {
                        var kasa = context.cashBoxes.Find(_kasaId);
                        var accountingService = new WelroRex.Services.AccountingService(MainForm.ConnectionString);
                        accountingService.CreateFromCashMovement(context, movement, kasa, firmId);
                    }
                    catch (Exception accEx)
                    {
                        WelroRex.Helpers.AppLogger.Warning("Accounting",
                            "Otomatik muhasebe fişi oluşturulamadı: " + accEx.Message);
                    }
                }

                // === FATURA EŞLEŞTİRMELERİ (Edit modunda eski eşleştirmeleri temizle) ===
                if (!IsNewRecord)
                {
                    // Every existing CashBox link of this movement is released first. The links
                    // rebuilt below then replace them.
                    var existingPayments = _paymentService.GetPaymentsBySource(
                        PaymentSourceType.CashBox, movement.ID);
                    foreach (var payment in existingPayments)
                    {
                        _paymentService.DeallocatePayment(payment.ID);
                    }
                }

                // === YENİ EŞLEŞTİRMELERİ KAYDET (Batch) ===
                // Eğer kullanıcı FIFO butonuna basmadıysa otomatik dağıt
                if (_openInvoices?.Sum(x => x.AllocateAmount) <= 0 && _openInvoices?.Count > 0)
                {
                    // Runs when the list has rows whose allocations sum to zero or less. With a
                    // null list both lifted comparisons are false, so this is skipped.
                    _paymentService.DistributeFIFO(_openInvoices, spinAmount.Value);
                }

                // One payment model per invoice with a positive allocation, all sourced from this
                // movement's ID.
                var allocations = _openInvoices?
                    .Where(x => x.AllocateAmount > 0)
                    .Select(x => new InvoicePaymentModel
                    {
                        InvoiceId = x.InvoiceId,
                        SourceType = PaymentSourceType.CashBox,
                        SourceId = movement.ID,
                        Amount = x.AllocateAmount,
                        Description = "Kasa tahsilat: " + movement.SlipNumber
                    })
                    .ToList();

                if (allocations != null && allocations.Count > 0)
                {
                    // Batch errors are only logged, and SaveRecord still returns true.
                    var result = _paymentService.AllocatePaymentsBatch(allocations);
                    if (!result.Success)
                    {
                        string failures = string.Join("\n", result.Errors);
                        WelroRex.Helpers.AppLogger.Warning("InvoicePayment", "Eşleştirme uyarıları: " + failures);
                    }
                    // An unallocated remainder above 0.01 is only traced here.
                    if (result.UnallocatedAmount > 0.01m)
                    {
                        // Avans: kaydedilmiş ama henüz kapanmayan ödeme
                        Trace.WriteLine(
                            $"[KasaTahsilatOdeme] Avans: {result.UnallocatedAmount:N2} (cari hesapta alacak bakiyesi)");
                    }
                }

                // Writes a one-line trace of the save: mode, cash box, firm, type, amount, date
                // and link count.
                Trace.WriteLine(string.Format(
                    "[KasaTahsilatOdeme] {0} KasaId={1}, FirmaId={2}, Tip={3}, Tutar={4:N2}, Tarih={5:yyyy-MM-dd}, Eşleştirme={6} fatura",
                    IsNewRecord ? "Yeni" : "Güncelle", _kasaId, firmId, movementType, movement.Amount, transDate,
                    allocations?.Count ?? 0));
            }

            // True is returned even when the accounting slip or some invoice links failed, because
            // those failures were only logged.
            return true;
        }

        /// <summary>
        /// Requests the next CASH_SLIP number for the active company in the GLOBAL scope, using the
        /// given template and the yearly reset policy, dated by `dt`.
        /// </summary>
        private string GenerateCashSlipNumber(DateTime dt)
        {
            try
            {
                var generator = new WelroRex.Core.Numbering.SqlServerDocumentNumberator();
                return generator.GetNext(MainForm.ConnectionString, new WelroRex.Core.Numbering.DocumentNumberRequest
                {
                    DocumentKey = "CASH_SLIP",
                    CompanyId = MainForm.ActiveCompanyId,
                    ScopeKey = "GLOBAL",
                    DocumentDate = dt,
                    ResetPolicy = WelroRex.Core.Numbering.DocumentNumberResetPolicy.Yearly,
                    DefaultTemplate = "KF-{YYYY}-{SEQ:6}",
                    StartNumber = 1,
                    Step = 1
                }).Number;
            }
            catch
            {
                // On any numbering failure the number is built from the year and time of `dt`. For
                // a midnight date such as DateTime.Today the time part is 000000.
                return $"KF-{dt:yyyy}-{dt:HHmmss}";
            }
        }
        #endregion

        /// <summary>
        /// Disposes the designer components container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds the layout. The combo items are in Tahsilat, Ödeme order, matching the
        /// index-to-type mapping. Only the AllocateAmount column is editable, and the amount spin
        /// is capped at 999999999 with an N2 mask.
        /// </summary>
        private void InitializeComponent()
        {
            this.layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            this.txtSlipNumber = new DevExpress.XtraEditors.TextEdit();
            this.txtKasaName = new DevExpress.XtraEditors.TextEdit();
            this.lookUpFirmCode = new WelroRex.Controls.Lookup.FirmLookupButtonEdit();
            this.lookUpFirmName = new WelroRex.Controls.Lookup.FirmLookupButtonEdit();
            this.cmbMovementType = new DevExpress.XtraEditors.ComboBoxEdit();
            this.dateMovementDate = new DevExpress.XtraEditors.DateEdit();
            this.spinAmount = new DevExpress.XtraEditors.SpinEdit();
            this.memoDescription = new DevExpress.XtraEditors.MemoEdit();

            // Açık faturalar grid
            this.gridOpenInvoices = new DevExpress.XtraGrid.GridControl();
            this.gridViewOpenInvoices = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.colInvoiceNumber = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colInvoiceDate = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colDueDate = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colGrandTotal = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colPaidAmount = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colRemainingAmount = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colAllocateAmount = new DevExpress.XtraGrid.Columns.GridColumn();

            // Butonlar
            this.btnAutoDistribute = new DevExpress.XtraEditors.SimpleButton();
            this.btnClearDistribution = new DevExpress.XtraEditors.SimpleButton();
            this.lblAllocatedTotal = new DevExpress.XtraEditors.LabelControl();
            this.lblUnallocated = new DevExpress.XtraEditors.LabelControl();

            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItemSlipNumber = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem8 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem9 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem2 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem3 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem4 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem5 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemGrid = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemAutoDistribute = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemClearDistribution = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemAllocatedTotal = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemUnallocated = new DevExpress.XtraLayout.LayoutControlItem();

            // Fatura Eşleştirme Grup
            this.layoutGroupInvoices = new DevExpress.XtraLayout.LayoutControlGroup();
            this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();

            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
            this.layoutControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtSlipNumber.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtKasaName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpFirmCode.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpFirmName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbMovementType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateMovementDate.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateMovementDate.Properties.CalendarTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinAmount.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.memoDescription.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridOpenInvoices)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewOpenInvoices)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemSlipNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem9)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemAutoDistribute)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemClearDistribution)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemAllocatedTotal)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemUnallocated)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutGroupInvoices)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
            this.SuspendLayout();

            // layoutControl1
            this.layoutControl1.Controls.Add(this.txtSlipNumber);
            this.layoutControl1.Controls.Add(this.txtKasaName);
            this.layoutControl1.Controls.Add(this.lookUpFirmCode);
            this.layoutControl1.Controls.Add(this.lookUpFirmName);
            this.layoutControl1.Controls.Add(this.cmbMovementType);
            this.layoutControl1.Controls.Add(this.dateMovementDate);
            this.layoutControl1.Controls.Add(this.spinAmount);
            this.layoutControl1.Controls.Add(this.memoDescription);
            this.layoutControl1.Controls.Add(this.gridOpenInvoices);
            this.layoutControl1.Controls.Add(this.btnAutoDistribute);
            this.layoutControl1.Controls.Add(this.btnClearDistribution);
            this.layoutControl1.Controls.Add(this.lblAllocatedTotal);
            this.layoutControl1.Controls.Add(this.lblUnallocated);
            this.layoutControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutControl1.Location = new System.Drawing.Point(0, 0);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.Root = this.layoutControlGroup1;
            this.layoutControl1.Size = new System.Drawing.Size(784, 611);
            this.layoutControl1.TabIndex = 0;
            this.layoutControl1.Text = "layoutControl1";

            // txtSlipNumber
            this.txtSlipNumber.Location = new System.Drawing.Point(89, 12);
            this.txtSlipNumber.Name = "txtSlipNumber";
            this.txtSlipNumber.Properties.MaxLength = 50;
            this.txtSlipNumber.Size = new System.Drawing.Size(683, 20);
            this.txtSlipNumber.StyleController = this.layoutControl1;
            this.txtSlipNumber.TabIndex = 0;

            // txtKasaName
            this.txtKasaName.Location = new System.Drawing.Point(89, 36);
            this.txtKasaName.Name = "txtKasaName";
            this.txtKasaName.Properties.ReadOnly = true;
            this.txtKasaName.Size = new System.Drawing.Size(683, 20);
            this.txtKasaName.StyleController = this.layoutControl1;
            this.txtKasaName.TabIndex = 1;

            // lookUpFirmCode
            this.lookUpFirmCode.Location = new System.Drawing.Point(89, 60);
            this.lookUpFirmCode.Name = "lookUpFirmCode";
            this.lookUpFirmCode.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Ellipsis)});
            this.lookUpFirmCode.Size = new System.Drawing.Size(180, 20);
            this.lookUpFirmCode.StyleController = this.layoutControl1;
            this.lookUpFirmCode.TabIndex = 2;

            // lookUpFirmName
            this.lookUpFirmName.Location = new System.Drawing.Point(89, 84);
            this.lookUpFirmName.Name = "lookUpFirmName";
            this.lookUpFirmName.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Ellipsis)});
            this.lookUpFirmName.Size = new System.Drawing.Size(683, 20);
            this.lookUpFirmName.StyleController = this.layoutControl1;
            this.lookUpFirmName.TabIndex = 3;

            // cmbMovementType
            this.cmbMovementType.Location = new System.Drawing.Point(89, 108);
            this.cmbMovementType.Name = "cmbMovementType";
            this.cmbMovementType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbMovementType.Properties.Items.AddRange(new object[] { "Tahsilat", "Ödeme" });
            this.cmbMovementType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cmbMovementType.Size = new System.Drawing.Size(683, 20);
            this.cmbMovementType.StyleController = this.layoutControl1;
            this.cmbMovementType.TabIndex = 4;

            // dateMovementDate
            this.dateMovementDate.EditValue = null;
            this.dateMovementDate.Location = new System.Drawing.Point(89, 132);
            this.dateMovementDate.Name = "dateMovementDate";
            this.dateMovementDate.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.dateMovementDate.Properties.CalendarTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.dateMovementDate.Size = new System.Drawing.Size(683, 20);
            this.dateMovementDate.StyleController = this.layoutControl1;
            this.dateMovementDate.TabIndex = 5;

            // spinAmount
            this.spinAmount.EditValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.spinAmount.Location = new System.Drawing.Point(89, 156);
            this.spinAmount.Name = "spinAmount";
            this.spinAmount.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.spinAmount.Properties.IsFloatValue = false;
            this.spinAmount.Properties.MaskSettings.Set("mask", "N2");
            this.spinAmount.Properties.MaxValue = new decimal(new int[] { 999999999, 0, 0, 0 });
            this.spinAmount.Size = new System.Drawing.Size(683, 20);
            this.spinAmount.StyleController = this.layoutControl1;
            this.spinAmount.TabIndex = 6;

            // memoDescription
            this.memoDescription.Location = new System.Drawing.Point(89, 180);
            this.memoDescription.Name = "memoDescription";
            this.memoDescription.Size = new System.Drawing.Size(683, 40);
            this.memoDescription.StyleController = this.layoutControl1;
            this.memoDescription.TabIndex = 7;

            // gridOpenInvoices
            this.gridOpenInvoices.Location = new System.Drawing.Point(24, 248);
            this.gridOpenInvoices.MainView = this.gridViewOpenInvoices;
            this.gridOpenInvoices.Name = "gridOpenInvoices";
            this.gridOpenInvoices.Size = new System.Drawing.Size(736, 250);
            this.gridOpenInvoices.TabIndex = 8;
            this.gridOpenInvoices.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewOpenInvoices});

            // gridViewOpenInvoices
            this.gridViewOpenInvoices.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colInvoiceNumber, this.colInvoiceDate, this.colDueDate, this.colGrandTotal, this.colPaidAmount, this.colRemainingAmount, this.colAllocateAmount});
            this.gridViewOpenInvoices.GridControl = this.gridOpenInvoices;
            this.gridViewOpenInvoices.Name = "gridViewOpenInvoices";
            this.gridViewOpenInvoices.OptionsView.ShowGroupPanel = false;
            this.gridViewOpenInvoices.OptionsView.ShowIndicator = false;
            this.gridViewOpenInvoices.OptionsView.ColumnAutoWidth = true;
            this.gridViewOpenInvoices.OptionsView.ShowFooter = true;

            // colInvoiceNumber
            this.colInvoiceNumber.Caption = "Fatura No";
            this.colInvoiceNumber.FieldName = "InvoiceNumber";
            this.colInvoiceNumber.Name = "colInvoiceNumber";
            this.colInvoiceNumber.Visible = true;
            this.colInvoiceNumber.VisibleIndex = 0;
            this.colInvoiceNumber.Width = 120;
            this.colInvoiceNumber.OptionsColumn.AllowEdit = false;

            // colInvoiceDate
            this.colInvoiceDate.Caption = "Fatura Tarihi";
            this.colInvoiceDate.FieldName = "InvoiceDate";
            this.colInvoiceDate.Name = "colInvoiceDate";
            this.colInvoiceDate.Visible = true;
            this.colInvoiceDate.VisibleIndex = 1;
            this.colInvoiceDate.Width = 90;
            this.colInvoiceDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.colInvoiceDate.DisplayFormat.FormatString = "dd.MM.yyyy";
            this.colInvoiceDate.OptionsColumn.AllowEdit = false;

            // colDueDate
            this.colDueDate.Caption = "Vade Tarihi";
            this.colDueDate.FieldName = "DueDate";
            this.colDueDate.Name = "colDueDate";
            this.colDueDate.Visible = true;
            this.colDueDate.VisibleIndex = 2;
            this.colDueDate.Width = 90;
            this.colDueDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.colDueDate.DisplayFormat.FormatString = "dd.MM.yyyy";
            this.colDueDate.OptionsColumn.AllowEdit = false;

            // colGrandTotal
            this.colGrandTotal.Caption = "Toplam";
            this.colGrandTotal.FieldName = "GrandTotal";
            this.colGrandTotal.Name = "colGrandTotal";
            this.colGrandTotal.Visible = true;
            this.colGrandTotal.VisibleIndex = 3;
            this.colGrandTotal.Width = 100;
            this.colGrandTotal.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.colGrandTotal.DisplayFormat.FormatString = "N2";
            this.colGrandTotal.OptionsColumn.AllowEdit = false;
            this.colGrandTotal.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            this.colGrandTotal.SummaryItem.DisplayFormat = "{0:N2}";

            // colPaidAmount
            this.colPaidAmount.Caption = "Ödenen";
            this.colPaidAmount.FieldName = "PaidAmount";
            this.colPaidAmount.Name = "colPaidAmount";
            this.colPaidAmount.Visible = true;
            this.colPaidAmount.VisibleIndex = 4;
            this.colPaidAmount.Width = 100;
            this.colPaidAmount.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.colPaidAmount.DisplayFormat.FormatString = "N2";
            this.colPaidAmount.OptionsColumn.AllowEdit = false;
            this.colPaidAmount.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            this.colPaidAmount.SummaryItem.DisplayFormat = "{0:N2}";

            // colRemainingAmount
            this.colRemainingAmount.Caption = "Kalan";
            this.colRemainingAmount.FieldName = "RemainingAmount";
            this.colRemainingAmount.Name = "colRemainingAmount";
            this.colRemainingAmount.Visible = true;
            this.colRemainingAmount.VisibleIndex = 5;
            this.colRemainingAmount.Width = 100;
            this.colRemainingAmount.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.colRemainingAmount.DisplayFormat.FormatString = "N2";
            this.colRemainingAmount.OptionsColumn.AllowEdit = false;
            this.colRemainingAmount.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            this.colRemainingAmount.SummaryItem.DisplayFormat = "{0:N2}";

            // colAllocateAmount
            this.colAllocateAmount.Caption = "Eşleştir";
            this.colAllocateAmount.FieldName = "AllocateAmount";
            this.colAllocateAmount.Name = "colAllocateAmount";
            this.colAllocateAmount.Visible = true;
            this.colAllocateAmount.VisibleIndex = 6;
            this.colAllocateAmount.Width = 100;
            this.colAllocateAmount.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.colAllocateAmount.DisplayFormat.FormatString = "N2";
            this.colAllocateAmount.OptionsColumn.AllowEdit = true;
            this.colAllocateAmount.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            this.colAllocateAmount.SummaryItem.DisplayFormat = "{0:N2}";
            this.colAllocateAmount.AppearanceHeader.ForeColor = System.Drawing.Color.FromArgb(0, 100, 180);
            this.colAllocateAmount.AppearanceHeader.Options.UseForeColor = true;

            // btnAutoDistribute
            this.btnAutoDistribute.ImageOptions.SvgImageSize = new System.Drawing.Size(16, 16);
            this.btnAutoDistribute.Location = new System.Drawing.Point(24, 502);
            this.btnAutoDistribute.Name = "btnAutoDistribute";
            this.btnAutoDistribute.Size = new System.Drawing.Size(140, 22);
            this.btnAutoDistribute.StyleController = this.layoutControl1;
            this.btnAutoDistribute.TabIndex = 9;
            this.btnAutoDistribute.Text = "Otomatik Dağıt (FIFO)";

            // btnClearDistribution
            this.btnClearDistribution.Location = new System.Drawing.Point(168, 502);
            this.btnClearDistribution.Name = "btnClearDistribution";
            this.btnClearDistribution.Size = new System.Drawing.Size(100, 22);
            this.btnClearDistribution.StyleController = this.layoutControl1;
            this.btnClearDistribution.TabIndex = 10;
            this.btnClearDistribution.Text = "Temizle";

            // lblAllocatedTotal
            this.lblAllocatedTotal.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.lblAllocatedTotal.Appearance.Options.UseFont = true;
            this.lblAllocatedTotal.Location = new System.Drawing.Point(24, 528);
            this.lblAllocatedTotal.Name = "lblAllocatedTotal";
            this.lblAllocatedTotal.Size = new System.Drawing.Size(120, 13);
            this.lblAllocatedTotal.StyleController = this.layoutControl1;
            this.lblAllocatedTotal.TabIndex = 11;
            this.lblAllocatedTotal.Text = "Dağıtılan: 0,00";

            // lblUnallocated
            this.lblUnallocated.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.lblUnallocated.Appearance.ForeColor = System.Drawing.Color.OrangeRed;
            this.lblUnallocated.Appearance.Options.UseFont = true;
            this.lblUnallocated.Appearance.Options.UseForeColor = true;
            this.lblUnallocated.Location = new System.Drawing.Point(350, 528);
            this.lblUnallocated.Name = "lblUnallocated";
            this.lblUnallocated.Size = new System.Drawing.Size(120, 13);
            this.lblUnallocated.StyleController = this.layoutControl1;
            this.lblUnallocated.TabIndex = 12;
            this.lblUnallocated.Text = "Kalan: 0,00";

            // layoutControlGroup1
            this.layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlGroup1.GroupBordersVisible = false;
            this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItemSlipNumber,
            this.layoutControlItem1,
            this.layoutControlItem8,
            this.layoutControlItem9,
            this.layoutControlItem2,
            this.layoutControlItem3,
            this.layoutControlItem4,
            this.layoutControlItem5,
            this.layoutGroupInvoices});
            this.layoutControlGroup1.Name = "Root";
            this.layoutControlGroup1.Size = new System.Drawing.Size(784, 611);
            this.layoutControlGroup1.TextVisible = false;

            // layoutControlItemSlipNumber
            this.layoutControlItemSlipNumber.Control = this.txtSlipNumber;
            this.layoutControlItemSlipNumber.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItemSlipNumber.Name = "layoutControlItemSlipNumber";
            this.layoutControlItemSlipNumber.Size = new System.Drawing.Size(764, 24);
            this.layoutControlItemSlipNumber.Text = "Fiş No";
            this.layoutControlItemSlipNumber.TextSize = new System.Drawing.Size(65, 13);

            // layoutControlItem1
            this.layoutControlItem1.Control = this.txtKasaName;
            this.layoutControlItem1.Location = new System.Drawing.Point(0, 24);
            this.layoutControlItem1.Name = "layoutControlItem1";
            this.layoutControlItem1.Size = new System.Drawing.Size(764, 24);
            this.layoutControlItem1.Text = "Kasa";
            this.layoutControlItem1.TextSize = new System.Drawing.Size(65, 13);

            // layoutControlItem8
            this.layoutControlItem8.Control = this.lookUpFirmCode;
            this.layoutControlItem8.Location = new System.Drawing.Point(0, 48);
            this.layoutControlItem8.Name = "layoutControlItem8";
            this.layoutControlItem8.Size = new System.Drawing.Size(764, 24);
            this.layoutControlItem8.Text = "Cari Kodu";
            this.layoutControlItem8.TextSize = new System.Drawing.Size(65, 13);

            // layoutControlItem9
            this.layoutControlItem9.Control = this.lookUpFirmName;
            this.layoutControlItem9.Location = new System.Drawing.Point(0, 72);
            this.layoutControlItem9.Name = "layoutControlItem9";
            this.layoutControlItem9.Size = new System.Drawing.Size(764, 24);
            this.layoutControlItem9.Text = "Cari Ünvan";
            this.layoutControlItem9.TextSize = new System.Drawing.Size(65, 13);

            // layoutControlItem2
            this.layoutControlItem2.Control = this.cmbMovementType;
            this.layoutControlItem2.Location = new System.Drawing.Point(0, 96);
            this.layoutControlItem2.Name = "layoutControlItem2";
            this.layoutControlItem2.Size = new System.Drawing.Size(764, 24);
            this.layoutControlItem2.Text = "İşlem Tipi";
            this.layoutControlItem2.TextSize = new System.Drawing.Size(65, 13);

            // layoutControlItem3
            this.layoutControlItem3.Control = this.dateMovementDate;
            this.layoutControlItem3.Location = new System.Drawing.Point(0, 120);
            this.layoutControlItem3.Name = "layoutControlItem3";
            this.layoutControlItem3.Size = new System.Drawing.Size(764, 24);
            this.layoutControlItem3.Text = "İşlem Tarihi";
            this.layoutControlItem3.TextSize = new System.Drawing.Size(65, 13);

            // layoutControlItem4
            this.layoutControlItem4.Control = this.spinAmount;
            this.layoutControlItem4.Location = new System.Drawing.Point(0, 144);
            this.layoutControlItem4.Name = "layoutControlItem4";
            this.layoutControlItem4.Size = new System.Drawing.Size(764, 24);
            this.layoutControlItem4.Text = "Tutar";
            this.layoutControlItem4.TextSize = new System.Drawing.Size(65, 13);

            // layoutControlItem5
            this.layoutControlItem5.Control = this.memoDescription;
            this.layoutControlItem5.Location = new System.Drawing.Point(0, 168);
            this.layoutControlItem5.Name = "layoutControlItem5";
            this.layoutControlItem5.Size = new System.Drawing.Size(764, 44);
            this.layoutControlItem5.Text = "Açıklama";
            this.layoutControlItem5.TextSize = new System.Drawing.Size(65, 13);

            // layoutGroupInvoices (Fatura Eşleştirme)
            this.layoutGroupInvoices.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItemGrid,
            this.layoutControlItemAutoDistribute,
            this.layoutControlItemClearDistribution,
            this.emptySpaceItem1,
            this.layoutControlItemAllocatedTotal,
            this.layoutControlItemUnallocated});
            this.layoutGroupInvoices.Location = new System.Drawing.Point(0, 212);
            this.layoutGroupInvoices.Name = "layoutGroupInvoices";
            this.layoutGroupInvoices.Size = new System.Drawing.Size(764, 379);
            this.layoutGroupInvoices.Text = "Fatura Eşleştirme";

            // layoutControlItemGrid
            this.layoutControlItemGrid.Control = this.gridOpenInvoices;
            this.layoutControlItemGrid.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItemGrid.Name = "layoutControlItemGrid";
            this.layoutControlItemGrid.Size = new System.Drawing.Size(740, 254);
            this.layoutControlItemGrid.TextVisible = false;

            // layoutControlItemAutoDistribute
            this.layoutControlItemAutoDistribute.Control = this.btnAutoDistribute;
            this.layoutControlItemAutoDistribute.Location = new System.Drawing.Point(0, 254);
            this.layoutControlItemAutoDistribute.Name = "layoutControlItemAutoDistribute";
            this.layoutControlItemAutoDistribute.Size = new System.Drawing.Size(160, 26);
            this.layoutControlItemAutoDistribute.TextVisible = false;

            // layoutControlItemClearDistribution
            this.layoutControlItemClearDistribution.Control = this.btnClearDistribution;
            this.layoutControlItemClearDistribution.Location = new System.Drawing.Point(160, 254);
            this.layoutControlItemClearDistribution.Name = "layoutControlItemClearDistribution";
            this.layoutControlItemClearDistribution.Size = new System.Drawing.Size(120, 26);
            this.layoutControlItemClearDistribution.TextVisible = false;

            // emptySpaceItem1
            this.emptySpaceItem1.AllowHotTrack = false;
            this.emptySpaceItem1.Location = new System.Drawing.Point(280, 254);
            this.emptySpaceItem1.Name = "emptySpaceItem1";
            this.emptySpaceItem1.Size = new System.Drawing.Size(460, 26);
            this.emptySpaceItem1.TextVisible = false;

            // layoutControlItemAllocatedTotal
            this.layoutControlItemAllocatedTotal.Control = this.lblAllocatedTotal;
            this.layoutControlItemAllocatedTotal.Location = new System.Drawing.Point(0, 280);
            this.layoutControlItemAllocatedTotal.Name = "layoutControlItemAllocatedTotal";
            this.layoutControlItemAllocatedTotal.Size = new System.Drawing.Size(370, 17);
            this.layoutControlItemAllocatedTotal.Text = "Dağıtılan:";
            this.layoutControlItemAllocatedTotal.TextSize = new System.Drawing.Size(65, 13);

            // layoutControlItemUnallocated
            this.layoutControlItemUnallocated.Control = this.lblUnallocated;
            this.layoutControlItemUnallocated.Location = new System.Drawing.Point(370, 280);
            this.layoutControlItemUnallocated.Name = "layoutControlItemUnallocated";
            this.layoutControlItemUnallocated.Size = new System.Drawing.Size(370, 17);
            this.layoutControlItemUnallocated.Text = "Kalan:";
            this.layoutControlItemUnallocated.TextSize = new System.Drawing.Size(65, 13);

            // KasaTahsilatOdemeForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 670);
            this.Controls.Add(this.layoutControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.MaximizeBox = true;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(700, 550);
            this.Name = "KasaTahsilatOdemeForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Kasa Tahsilat / Ödeme";

            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
            this.layoutControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.txtSlipNumber.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtKasaName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpFirmCode.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpFirmName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbMovementType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateMovementDate.Properties.CalendarTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateMovementDate.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinAmount.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.memoDescription.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridOpenInvoices)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewOpenInvoices)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemSlipNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem9)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemAutoDistribute)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemClearDistribution)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemAllocatedTotal)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemUnallocated)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutGroupInvoices)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraLayout.LayoutControl layoutControl1;
        private DevExpress.XtraEditors.TextEdit txtSlipNumber;
        private DevExpress.XtraEditors.TextEdit txtKasaName;
        /// <summary>
        /// Firm lookup searched by code. Its SelectedId is the firm id used for loading invoices,
        /// validation and saving.
        /// </summary>
        private WelroRex.Controls.Lookup.FirmLookupButtonEdit lookUpFirmCode;
        /// <summary>
        /// Firm lookup searched by name, kept equal to lookUpFirmCode by the two change handlers.
        /// </summary>
        private WelroRex.Controls.Lookup.FirmLookupButtonEdit lookUpFirmName;
        private DevExpress.XtraEditors.ComboBoxEdit cmbMovementType;
        private DevExpress.XtraEditors.DateEdit dateMovementDate;
        /// <summary>
        /// Holds the movement amount. Its value drives the summary labels, FIFO distribution,
        /// validation and the stored Amount.
        /// </summary>
        private DevExpress.XtraEditors.SpinEdit spinAmount;
        private DevExpress.XtraEditors.MemoEdit memoDescription;

        // Fatura Eşleştirme
        private DevExpress.XtraGrid.GridControl gridOpenInvoices;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewOpenInvoices;
        private DevExpress.XtraGrid.Columns.GridColumn colInvoiceNumber;
        private DevExpress.XtraGrid.Columns.GridColumn colInvoiceDate;
        private DevExpress.XtraGrid.Columns.GridColumn colDueDate;
        private DevExpress.XtraGrid.Columns.GridColumn colGrandTotal;
        private DevExpress.XtraGrid.Columns.GridColumn colPaidAmount;
        private DevExpress.XtraGrid.Columns.GridColumn colRemainingAmount;
        /// <summary>
        /// The only editable column. CellValueChanged compares against it to decide when to clamp.
        /// </summary>
        private DevExpress.XtraGrid.Columns.GridColumn colAllocateAmount;

        private DevExpress.XtraEditors.SimpleButton btnAutoDistribute;
        private DevExpress.XtraEditors.SimpleButton btnClearDistribution;
        private DevExpress.XtraEditors.LabelControl lblAllocatedTotal;
        /// <summary>
        /// Its colour is set by UpdateSummaryLabels according to the unallocated difference.
        /// </summary>
        private DevExpress.XtraEditors.LabelControl lblUnallocated;

        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemSlipNumber;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem8;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem9;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem2;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem3;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem4;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem5;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemGrid;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemAutoDistribute;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemClearDistribution;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemAllocatedTotal;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemUnallocated;
        private DevExpress.XtraLayout.LayoutControlGroup layoutGroupInvoices;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;

        #endregion

        /// <summary>
        /// Filtrelenmiş açık faturalar listesi.
        /// </summary>
        private List<OpenInvoiceDto> _openInvoices = new List<OpenInvoiceDto>();
    }
}
