/*
 * Shows a dialog for entering or editing a bank transfer (EFT) movement and writes it to the
 * bankMovements table through SuiteDbContext. A constructor fixes the direction and, optionally,
 * the id of a record to edit. InitializeComponent then builds paired bank and firm lookups and
 * loads the existing record, and new records get their slip number from a document numbering
 * service. ValidateForm and SaveRecord override base-form hooks. Validation requires a bank, a
 * positive amount, a date, a firm and a slip number. Saving checks the fiscal period, inserts or
 * updates the row, and for new rows attempts an accounting voucher whose failure is only logged.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using WelroRex.Controls.Lookup;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Security;

namespace WelroRex
{
    /// <summary>
    /// Banka Havale / EFT kaydı formu.
    /// _movementType: 0 = Gelen Havale (Debit/Tahsilat), 1 = Giden Havale (Credit/Ödeme)
    /// </summary>
    public class BankaHavaleForm : BaseProcessForm
    {
        private LayoutControl layoutControl;
        private TextEdit slipNumber;
        private LookupButtonEdit<WelroRex.Core.Entities.Bank> bankNameLookup;
        private LookupButtonEdit<WelroRex.Core.Entities.Bank> bankCodeLookup;
        private SpinEdit amount;
        private DateEdit date;
        private FirmLookupButtonEdit firmNameLookup;
        private FirmLookupButtonEdit firmCodeLookup;
        private MemoEdit memo;

        private bool keyDownAttached = false;
        /// <summary>
        /// Direction chosen by the caller: 1 means outgoing (payment), and any other value is
        /// treated as incoming by both the title and SaveRecord.
        /// </summary>
        private int _movementType;
        /// <summary>
        /// Set only by the editing constructor; having a value switches the title, the initial
        /// load, slip numbering and saving into edit mode.
        /// </summary>
        private int? _movementId;

        // Bu form Banka Senetleri modülünün Read yetkisini gerektirir.
        protected override AppPermission? FormModule => AppPermission.BankSlips;

        /// <summary>
        /// Leaves _movementType at its default 0, so the form opens as a new incoming transfer.
        /// </summary>
        public BankaHavaleForm() : base()
        {
            InitializeComponent();
            AttachKeyDownOnce();
            SetAutoSlipNumber();
        }

        public BankaHavaleForm(int movementType) : base()
        {
            _movementType = movementType;
            InitializeComponent();
            AttachKeyDownOnce();
            SetAutoSlipNumber();
        }

        /// <summary>
        /// Kayıt düzenleme için overload. Unique key ile açılınca kullanılır.
        /// </summary>
        public BankaHavaleForm(int movementType, int movementId) : base()
        {
            // Both fields must be set before InitializeComponent, because it builds the title from
            // them and loads the record when _movementId has a value; SetAutoSlipNumber then sees
            // the id and does not overwrite the slip number.
            _movementType = movementType;
            _movementId = movementId;
            InitializeComponent();
            AttachKeyDownOnce();
            SetAutoSlipNumber();
        }

        /// <summary>
        /// Only turns on KeyPreview, so the form receives key events before its child controls; the
        /// flag makes repeated calls do nothing.
        /// </summary>
        private void AttachKeyDownOnce()
        {
            if (!keyDownAttached)
            {
                KeyPreview = true;
                keyDownAttached = true;
            }
        }

        /// <summary>
        /// Creates the editors in layout order and gives each bank and firm pair separate data
        /// sources, one showing names and one showing codes. The SelectedValueChanged handlers copy
        /// a non-null id from one editor of a pair to the other. The inequality check stops copying
        /// once both hold the same id, so mirrored updates cannot bounce back and forth. Clearing
        /// one editor leaves the other unchanged.
        /// </summary>
        private void InitializeComponent()
        {
            layoutControl = new LayoutControl();
            slipNumber = new TextEdit();
            bankNameLookup = new LookupButtonEdit<WelroRex.Core.Entities.Bank>();
            bankCodeLookup = new LookupButtonEdit<WelroRex.Core.Entities.Bank>();
            amount = new SpinEdit();
            date = new DateEdit();
            firmNameLookup = new FirmLookupButtonEdit();
            firmCodeLookup = new FirmLookupButtonEdit();
            memo = new MemoEdit();
            var layoutControlGroup = new LayoutControlGroup();

            // layoutControl
            layoutControl.Dock = DockStyle.Fill;
            layoutControl.Root = layoutControlGroup;
            layoutControl.Controls.Add(slipNumber);
            layoutControl.Controls.Add(bankNameLookup);
            layoutControl.Controls.Add(bankCodeLookup);
            layoutControl.Controls.Add(amount);
            layoutControl.Controls.Add(date);
            layoutControl.Controls.Add(firmNameLookup);
            layoutControl.Controls.Add(firmCodeLookup);
            layoutControl.Controls.Add(memo);

            // layoutControlGroup
            layoutControlGroup.AddItem(WelroRex.Localization.LanguageManager.T("Form.BankaHavale.SlipNo"), slipNumber);
            layoutControlGroup.AddItem(WelroRex.Localization.LanguageManager.T("Form.BankaHavale.BankTitle"), bankNameLookup);
            layoutControlGroup.AddItem(WelroRex.Localization.LanguageManager.T("Form.BankaHavale.BankCode"), bankCodeLookup);
            layoutControlGroup.AddItem(WelroRex.Localization.LanguageManager.T("Form.BankaHavale.Amount"), amount);
            layoutControlGroup.AddItem(WelroRex.Localization.LanguageManager.T("Form.BankaHavale.TransactionDate"), date);
            layoutControlGroup.AddItem(WelroRex.Localization.LanguageManager.T("Form.BankaHavale.AccountTitle"), firmNameLookup);
            layoutControlGroup.AddItem(WelroRex.Localization.LanguageManager.T("Form.BankaHavale.AccountCode"), firmCodeLookup);
            layoutControlGroup.AddItem(WelroRex.Localization.LanguageManager.T("Form.BankaHavale.Description"), memo);

            bankNameLookup.DataSource = new BankLookupDataSource(MainForm.ConnectionString, MainForm.ActiveCompanyId);
            bankNameLookup.DisplayMode = LookupDisplayMode.Name;
            bankNameLookup.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;

            bankCodeLookup.DataSource = new BankLookupDataSource(MainForm.ConnectionString, MainForm.ActiveCompanyId);
            bankCodeLookup.DisplayMode = LookupDisplayMode.Code;
            bankCodeLookup.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;

            bankCodeLookup.SelectedValueChanged += (s, e) =>
            {
                if (bankCodeLookup.SelectedId != null && bankNameLookup.SelectedId != bankCodeLookup.SelectedId)
                {
                    bankNameLookup.SelectedId = bankCodeLookup.SelectedId;
                }
            };
            bankNameLookup.SelectedValueChanged += (s, e) =>
            {
                if (bankNameLookup.SelectedId != null && bankCodeLookup.SelectedId != bankNameLookup.SelectedId)
                {
                    bankCodeLookup.SelectedId = bankNameLookup.SelectedId;
                }
            };

            firmNameLookup.DataSource = new FirmLookupDataSource(MainForm.ConnectionString, FirmSearchMode.Name, MainForm.ActiveCompanyId);
            firmNameLookup.DisplayMode = LookupDisplayMode.Name;
            firmNameLookup.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;

            firmCodeLookup.DataSource = new FirmLookupDataSource(MainForm.ConnectionString, FirmSearchMode.Code, MainForm.ActiveCompanyId);
            firmCodeLookup.DisplayMode = LookupDisplayMode.Code;
            firmCodeLookup.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;

            firmCodeLookup.SelectedValueChanged += (s, e) =>
            {
                if (firmCodeLookup.SelectedId != null && firmNameLookup.SelectedId != firmCodeLookup.SelectedId)
                {
                    firmNameLookup.SelectedId = firmCodeLookup.SelectedId;
                }
            };
            firmNameLookup.SelectedValueChanged += (s, e) =>
            {
                if (firmNameLookup.SelectedId != null && firmCodeLookup.SelectedId != firmNameLookup.SelectedId)
                {
                    firmCodeLookup.SelectedId = firmNameLookup.SelectedId;
                }
            };

            Controls.Add(layoutControl);
            UpdateFormTitle();
            StartPosition = FormStartPosition.CenterScreen;
            Width = 600;
            Height = 350;

            // Düzenleme modunda kaydı yükle
            if (_movementId.HasValue)
            {
                LoadExistingRecord();
            }
        }

        private void UpdateFormTitle()
        {
            // Example: _movementType 1 with _movementId 5 gives the outgoing title, then " - ",
            // then the localized edit text.
            var prefix = _movementType == 1
                ? WelroRex.Localization.LanguageManager.T("Form.BankaHavale.TitleGiden")
                : WelroRex.Localization.LanguageManager.T("Form.BankaHavale.TitleGelen");
            var modeSuffix = _movementId.HasValue
                ? WelroRex.Localization.LanguageManager.T("Common.Edit")
                : WelroRex.Localization.LanguageManager.T("Common.New");
            Text = $"{prefix} - {modeSuffix}";
        }

        private void LoadExistingRecord()
        {
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var record = context.bankMovements.Find(_movementId.Value);
                    // When the row is missing, a warning is shown and the form stays open with its
                    // editors unfilled, since no slip number was generated in edit mode.
                    if (record == null) { BravatixMessageBox.ShowWarning(WelroRex.Localization.LanguageManager.T("Common.RecordNotFound")); return; }
                    slipNumber.Text = record.SlipNumber;
                    // The slip number is fixed once saved; the update path in SaveRecord never
                    // writes SlipNumber.
                    slipNumber.ReadOnly = true;
                    // Both editors of the pair are set directly instead of relying on the sync
                    // handlers.
                    bankNameLookup.SelectedId = record.BankId;
                    bankCodeLookup.SelectedId = record.BankId;
                    amount.Value = record.Amount;
                    date.DateTime = record.MovementDate;
                    // FirmId is nullable; a record without a firm leaves both firm editors unset,
                    // and ValidateForm will then demand a firm before saving.
                    if (record.FirmId.HasValue)
                    {
                        firmNameLookup.SelectedId = record.FirmId.Value;
                        firmCodeLookup.SelectedId = record.FirmId.Value;
                    }
                    memo.Text = record.Description;
                }
            }
            catch (Exception ex) { BravatixMessageBox.ShowError($"{WelroRex.Localization.LanguageManager.T("Common.ErrorLoadingData")} {ex.Message}"); }
        }

        protected override void ApplyLocalization()
        {
            base.ApplyLocalization();
            // The title is rebuilt after base localization because it combines two localized
            // texts.
            UpdateFormTitle();
        }

        /// <summary>Form-specific validation. Boş alan atlama ile form kapanmasını önler.</summary>
        protected override bool ValidateForm()
        {
            // Checks run in this order and stop at the first failure, which shows a warning and
            // focuses that editor. Only the name-side lookups are checked; the sync handlers keep
            // the code-side ones equal.
            if (!bankNameLookup.SelectedId.HasValue)
            {
                BravatixMessageBox.ShowWarning(WelroRex.Localization.LanguageManager.T("Form.BankaHavale.BankRequired"));
                bankNameLookup.Focus();
                return false;
            }
            // Zero and negative amounts are both rejected.
            if (amount.Value <= 0)
            {
                BravatixMessageBox.ShowWarning(WelroRex.Localization.LanguageManager.T("Validation.AmountMustBePositive"));
                amount.Focus();
                return false;
            }
            if (date.EditValue == null)
            {
                BravatixMessageBox.ShowWarning(WelroRex.Localization.LanguageManager.T("Validation.SelectDateRequired"));
                date.Focus();
                return false;
            }
            if (!firmNameLookup.SelectedId.HasValue)
            {
                BravatixMessageBox.ShowWarning(WelroRex.Localization.LanguageManager.T("Form.BankaHavale.AccountRequired"));
                firmNameLookup.Focus();
                return false;
            }
            if (string.IsNullOrWhiteSpace(slipNumber.Text))
            {
                BravatixMessageBox.ShowWarning(WelroRex.Localization.LanguageManager.T("Validation.SlipNoRequired"));
                slipNumber.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Banka havalesi kaydı ve otomatik muhasebe fişi (Yevmiye)
        /// _movementType: 0 = Gelen (Tahsilat), 1 = Giden (Ödeme)
        /// </summary>
        protected override bool SaveRecord()
        {
            // Dönem kontrolü — açık dönem kontrolü
            if (!WelroRex.Business.Services.FiscalYearService.IsPeriodOpenForDate(
                MainForm.ConnectionString, date.DateTime, MainForm.ActiveCompanyId ?? 0))
            {
                // A date in a closed fiscal period blocks the save before the database is touched;
                // with no active company, 0 is passed as the company id.
                BravatixMessageBox.ShowWarning(WelroRex.Localization.LanguageManager.T("Validation.PeriodClosed"));
                return false;
            }

            try
            {
                // Form direction 0 is stored as MovementType 1 and any other value as 2, while
                // SlipType keeps the raw form value, so the two columns differ by one.
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // "Gelen" = 0 (Borç/Tahsilat) → MovementType 1
                    // "Giden" = 1 (Alacak/Ödeme) → MovementType 2
                    var movementType = _movementType == 0 ? 1 : 2;

                    // Düzenleme: mevcut kaydı güncelle
                    // Yeni: yeni kayıt oluştur
                    WelroRex.Core.Entities.BankMovement movement;
                    if (_movementId.HasValue)
                    {
                        movement = context.bankMovements.Find(_movementId.Value);
                        if (movement == null) { BravatixMessageBox.ShowWarning(WelroRex.Localization.LanguageManager.T("Common.RecordNotFound")); return false; }
                        // The update path overwrites the editable fields but keeps the stored
                        // SlipNumber, CompanyId, CreateDate and CreatedBy.
                        movement.BankId = bankNameLookup.SelectedId.Value;
                        movement.MovementDate = date.DateTime;
                        movement.MovementType = movementType;
                        movement.SlipType = _movementType;
                        movement.Amount = amount.Value;
                        movement.FirmId = firmNameLookup.SelectedId.Value;
                        movement.Description = memo.Text?.Trim();
                    }
                    else
                    {
                        // Company and creator come from MainForm; unlike the period check,
                        // ActiveCompanyId is read with .Value here, with no fallback to 0.
                        movement = new WelroRex.Core.Entities.BankMovement
                        {
                            BankId = bankNameLookup.SelectedId.Value,
                            CompanyId = MainForm.ActiveCompanyId.Value,
                            MovementDate = date.DateTime,
                            MovementType = movementType,
                            SlipType = _movementType,
                            SlipNumber = slipNumber.Text.Trim(),
                            Amount = amount.Value,
                            FirmId = firmNameLookup.SelectedId.Value,
                            Description = memo.Text?.Trim(),
                            CreateDate = DateTime.Now,
                            CreatedBy = MainForm.ActiveUserName
                        };
                        context.bankMovements.Add(movement);
                    }
                    // The movement is committed before any voucher is attempted, so a voucher
                    // failure cannot undo it.
                    context.SaveChanges();
                    // A voucher is created only for new records; editing a movement does not
                    // create or adjust one.
                    if (!_movementId.HasValue)
                    {
                        // Yeni kayıt için muhasebe fişi oluştur
                        try
                        {
                            var bank = context.banks.Find(movement.BankId);
                            var acctService = new WelroRex.Services.AccountingService(MainForm.ConnectionString);
                            acctService.CreateFromBankMovement(context, movement, bank);
                        }
                        catch (Exception acctEx)
                        {
                            // Voucher errors are logged as a warning and swallowed. The movement
                            // is already saved, so SaveRecord still returns true.
                            WelroRex.Helpers.AppLogger.Warning("Accounting", $"Otomatik muhasebe fişi oluşturulamadı: {acctEx.Message}");
                            // Muhasebe fişi hatası kaydı engellemez
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure while reading or saving is shown with its message and returns false,
                // keeping the form open for correction.
                BravatixMessageBox.ShowError($"{WelroRex.Localization.LanguageManager.T("Common.ErrorDuringSave")}\n{ex.Message}");
                return false;
            }
        }

        private void SetAutoSlipNumber()
        {
            // Edit mode keeps the stored slip number, so no sequence number is requested.
            if (_movementId.HasValue) return;
            slipNumber.Text = GenerateSlipNumber(DateTime.Now);
        }

        private string GenerateSlipNumber(DateTime date)
        {
            try
            {
                // Asks for the next BANK_TRANSFER number for the active company. The counter
                // resets each year, and the default template is the year followed by a six-digit
                // sequence starting at 1 with step 1.
                var request = new WelroRex.Core.Numbering.DocumentNumberRequest
                {
                    DocumentKey = "BANK_TRANSFER",
                    CompanyId = MainForm.ActiveCompanyId,
                    ScopeKey = "GLOBAL",
                    DocumentDate = date,
                    ResetPolicy = WelroRex.Core.Numbering.DocumentNumberResetPolicy.Yearly,
                    DefaultTemplate = "BH-{YYYY}-{SEQ:6}",
                    StartNumber = 1,
                    Step = 1
                };

                var resolver = new WelroRex.Core.Numbering.SqlServerDocumentNumberator();
                return resolver.GetNext(MainForm.ConnectionString, request).Number;
            }
            catch
            {
                // On any numbering failure, falls back to "BH-", the year, and the current time as
                // hours, minutes and seconds, so this method always returns a non-empty text.
                return $"BH-{date:yyyy}-{date:HHmmss}";
            }
        }
    }
}
