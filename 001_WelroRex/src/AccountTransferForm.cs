/*
 * Records a money transfer between cash boxes and bank accounts in one of four directions, chosen
 * by a combo box index: 0 cash to bank, 1 bank to cash, 2 bank to bank, 3 cash to cash. That index
 * drives the whole form. UpdateLookupVisibility shows the matching source and target lookup pairs,
 * GetSelectedSourceId and GetSelectedTargetId read the matching controls, and SaveTransfer hands
 * off to one of four writers. Each account kind has a code lookup and a name lookup, kept on the
 * same id through SyncLookups and the shared _isSyncing flag. SaveRecord validates the inputs,
 * then SaveTransfer writes two movement records inside one database transaction, with slip numbers
 * taken from the document numberer.
 */
using DevExpress.XtraEditors;
using WelroRex.Data;
using WelroRex.Controls.Lookup;
using WelroRex.Core.Entities;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using System;
using System.Data.Entity;

namespace WelroRex
{
    public class AccountTransferForm : BaseProcessForm
    {
        /// <summary>
        /// Re-entry guard shared by all four code/name pairs. While one handler copies an id
        /// across, the partner's handler returns without echoing it back.
        /// </summary>
        private bool _isSyncing = false;

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraLayout.LayoutControl layoutControl1;
        private ComboBoxEdit cmbTransferType;
        private LookupButtonEdit<CashBox> kasaSourceCode;
        private LookupButtonEdit<CashBox> kasaSourceName;
        private LookupButtonEdit<Bank> bankSourceCode;
        private LookupButtonEdit<Bank> bankSourceName;
        private LookupButtonEdit<CashBox> kasaTargetCode;
        private LookupButtonEdit<CashBox> kasaTargetName;
        private LookupButtonEdit<Bank> bankTargetCode;
        private LookupButtonEdit<Bank> bankTargetName;
        private DateEdit dateTransferDate;
        private SpinEdit spinAmount;
        private MemoEdit memoDescription;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemType;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemKasaSourceCode;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemKasaSourceName;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemBankSourceCode;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemBankSourceName;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemKasaTargetCode;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemKasaTargetName;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemBankTargetCode;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemBankTargetName;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemDate;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemAmount;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemDesc;

        /// <summary>
        /// Reports AccountTransfer to BaseProcessForm as the permission module of this form.
        /// </summary>
        protected override Security.AppPermission? FormModule 
        {
            get { return Security.AppPermission.AccountTransfer; }
        }

        /// <summary>
        /// InitializeLookups runs before RegisterEvents, so the SelectedIndex = 0 it sets does not
        /// yet reach the SelectedIndexChanged handler. For that reason it calls
        /// UpdateLookupVisibility itself.
        /// </summary>
        public AccountTransferForm()
        {
            InitializeComponent();
            InitializeLookups();
            RegisterEvents();
            // Sets the title once more after the events are wired; with index 0 this gives the
            // cash-to-bank title and its new or edit suffix.
            SetTransferFormTitle(cmbTransferType.SelectedIndex);
        }

        /// <summary>
        /// Accepts only the four combo indices 0 to 3; any other value keeps index 0. Events are
        /// wired by this point, so a change of index fires SelectedIndexChanged and refreshes the
        /// lookups and title. Passing 0 changes nothing, because index 0 is already selected.
        /// </summary>
        public AccountTransferForm(int initialTransferType) : this()
        {
            if (initialTransferType >= 0 && initialTransferType <= 3)
                cmbTransferType.SelectedIndex = initialTransferType;
        }

        /// <summary>
        /// Captions the form and the four fixed layout items. The source and target captions are
        /// set separately by the Show methods each time the transfer type changes.
        /// </summary>
        protected override void ApplyLocalization()
        {
            base.ApplyLocalization();

            Text = LanguageManager.T("Form.AccountTransfer.Title");

            layoutControlItemType.Text = LanguageManager.T("Form.AccountTransfer.TransferType");
            layoutControlItemDate.Text = LanguageManager.T("Form.AccountTransfer.TransactionDate");
            layoutControlItemAmount.Text = LanguageManager.T("Form.AccountTransfer.Amount");
            layoutControlItemDesc.Text = LanguageManager.T("Form.AccountTransfer.Description");
        }

        #region Lookup Init

        /// <summary>
        /// Each lookup gets its own data source instance, built from the current connection string
        /// and active company id. The code and name controls of a pair therefore hold separate
        /// sources and stay aligned only through SyncLookups.
        /// </summary>
        private void InitializeLookups()
        {
            // Kasa lookups
            kasaSourceCode.DataSource = new KasaLookupDataSource(
                MainForm.ConnectionString, MainForm.ActiveCompanyId);
            kasaSourceCode.DisplayMode = LookupDisplayMode.Code;

            kasaSourceName.DataSource = new KasaLookupDataSource(
                MainForm.ConnectionString, MainForm.ActiveCompanyId);
            kasaSourceName.DisplayMode = LookupDisplayMode.Name;

            kasaTargetCode.DataSource = new KasaLookupDataSource(
                MainForm.ConnectionString, MainForm.ActiveCompanyId);
            kasaTargetCode.DisplayMode = LookupDisplayMode.Code;

            kasaTargetName.DataSource = new KasaLookupDataSource(
                MainForm.ConnectionString, MainForm.ActiveCompanyId);
            kasaTargetName.DisplayMode = LookupDisplayMode.Name;

            // Bank lookups
            bankSourceCode.DataSource = new BankLookupDataSource(
                MainForm.ConnectionString, MainForm.ActiveCompanyId);
            bankSourceCode.DisplayMode = LookupDisplayMode.Code;

            bankSourceName.DataSource = new BankLookupDataSource(
                MainForm.ConnectionString, MainForm.ActiveCompanyId);
            bankSourceName.DisplayMode = LookupDisplayMode.Name;

            bankTargetCode.DataSource = new BankLookupDataSource(
                MainForm.ConnectionString, MainForm.ActiveCompanyId);
            bankTargetCode.DisplayMode = LookupDisplayMode.Code;

            bankTargetName.DataSource = new BankLookupDataSource(
                MainForm.ConnectionString, MainForm.ActiveCompanyId);
            bankTargetName.DisplayMode = LookupDisplayMode.Name;

            // 4 lookup çifti için kod↔isim senkronizasyonu
            SyncLookups(kasaSourceCode, kasaSourceName);
            SyncLookups(kasaTargetCode, kasaTargetName);
            SyncLookups(bankSourceCode, bankSourceName);
            SyncLookups(bankTargetCode, bankTargetName);

            // This selection happens before RegisterEvents attaches the change handler, so the
            // visibility is applied by the explicit call that follows.
            cmbTransferType.SelectedIndex = 0;
            UpdateLookupVisibility();
        }

        /// <summary>
        /// Wires both directions of one pair: a change in either lookup copies its SelectedId into
        /// the other when the two differ. Example: picking id 7 in the code lookup while the name
        /// lookup is empty sets the flag and assigns 7 to the name lookup. If that assignment
        /// raises the name lookup's SelectedValueChanged, its handler sees the flag and returns, so
        /// no loop forms. A null id is copied the same way.
        /// </summary>
        private void SyncLookups<T>(LookupButtonEdit<T> codeLookup, LookupButtonEdit<T> nameLookup) where T : class
        {
            codeLookup.SelectedValueChanged += (s, e) =>
            {
                if (_isSyncing) return;
                // Skips the assignment when both already hold the same id, which also stops a
                // second round of events.
                if (codeLookup.SelectedId != nameLookup.SelectedId)
                {
                    _isSyncing = true;
                    nameLookup.SelectedId = codeLookup.SelectedId;
                    _isSyncing = false;
                }
            };

            nameLookup.SelectedValueChanged += (s, e) =>
            {
                if (_isSyncing) return;
                if (nameLookup.SelectedId != codeLookup.SelectedId)
                {
                    _isSyncing = true;
                    codeLookup.SelectedId = nameLookup.SelectedId;
                    _isSyncing = false;
                }
            };
        }

        #endregion

        #region UI State — Dinamik Kaynak/Hedef Gösterimi

        /// <summary>
        /// Hides all eight lookup items, then shows exactly one source pair and one target pair for
        /// indices 0 to 3. Any other index leaves all eight hidden and falls through to the default
        /// title. BeginUpdate holds back layout updates until EndUpdate, and the finally block
        /// makes EndUpdate run even if a caption lookup throws.
        /// </summary>
        private void UpdateLookupVisibility()
        {
            layoutControl1.BeginUpdate();
            try
            {
                // Tüm lookup'ları gizle
                layoutItemKasaSourceCode.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                layoutItemKasaSourceName.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                layoutItemBankSourceCode.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                layoutItemBankSourceName.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                layoutItemKasaTargetCode.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                layoutItemKasaTargetName.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                layoutItemBankTargetCode.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                layoutItemBankTargetName.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;

                // Hidden lookups keep their selections. Only the pair matching this index is read
                // later by GetSelectedSourceId and GetSelectedTargetId.
                var transferType = cmbTransferType.SelectedIndex;

                switch (transferType)
                {
                    case 0: // Kasadan Bankaya
                        ShowKasaSource(LanguageManager.T("Form.AccountTransfer.SourceCash"));
                        ShowBankTarget(LanguageManager.T("Form.AccountTransfer.DestBank"));
                        break;

                    case 1: // Bankadan Kasaya
                        ShowBankSource(LanguageManager.T("Form.AccountTransfer.SourceBank"));
                        ShowKasaTarget(LanguageManager.T("Form.AccountTransfer.DestCash"));
                        break;

                    case 2: // Bankadan Bankaya
                        ShowBankSource(LanguageManager.T("Form.AccountTransfer.SourceBank"));
                        ShowBankTarget(LanguageManager.T("Form.AccountTransfer.DestBank"));
                        break;

                    case 3: // Kasadan Kasaya
                        // Cash-to-cash uses its own caption keys, distinct from the SourceCash and
                        // DestCash keys used by types 0 and 1.
                        ShowKasaSource(LanguageManager.T("Form.AccountTransfer.SourceCashBox"));
                        ShowKasaTarget(LanguageManager.T("Form.AccountTransfer.DestCashBox"));
                        break;
                }

                SetTransferFormTitle(transferType);
            }
            finally
            {
                layoutControl1.EndUpdate();
            }
        }

        /// <summary>
        /// Only the code item carries a caption. The name items were given TextVisible false in the
        /// designer, so the label appears once per row.
        /// </summary>
        private void ShowKasaSource(string label)
        {
            layoutItemKasaSourceCode.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            layoutItemKasaSourceName.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            layoutItemKasaSourceCode.Text = label;
        }

        private void ShowBankSource(string label)
        {
            layoutItemBankSourceCode.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            layoutItemBankSourceName.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            layoutItemBankSourceCode.Text = label;
        }

        private void ShowKasaTarget(string label)
        {
            layoutItemKasaTargetCode.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            layoutItemKasaTargetName.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            layoutItemKasaTargetCode.Text = label;
        }

        private void ShowBankTarget(string label)
        {
            layoutItemBankTargetCode.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            layoutItemBankTargetName.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            layoutItemBankTargetCode.Text = label;
        }

        /// <summary>
        /// Maps the transfer index to a title key; any other index, including -1 for no selection,
        /// gets the general title. The window text then adds a new or edit suffix based on
        /// IsNewForm. Any exception from that step is swallowed and leaves Text as it was.
        /// </summary>
        private void SetTransferFormTitle(int transferTypeIndex)
        {
            switch (transferTypeIndex)
            {
                case 0: FormTitle = LanguageManager.T("Form.AccountTransfer.CashToBank"); break;
                case 1: FormTitle = LanguageManager.T("Form.AccountTransfer.BankToCash"); break;
                case 2: FormTitle = LanguageManager.T("Form.AccountTransfer.BankToBank"); break;
                case 3: FormTitle = LanguageManager.T("Form.AccountTransfer.CashToCash"); break;
                default:
                    FormTitle = LanguageManager.T("Form.AccountTransfer.Title");
                    break;
            }
            try { Text = FormTitle + (IsNewForm ? " - " + LanguageManager.T("BaseProcess.NewSuffix") : " - " + LanguageManager.T("BaseProcess.EditSuffix")); }
            catch { }
        }

        /// <summary>
        /// Attaches the combo handler after InitializeLookups has run. From then on every index
        /// change refreshes the visible lookups and the title.
        /// </summary>
        private void RegisterEvents()
        {
            Load += AccountTransferForm_Load;
            cmbTransferType.SelectedIndexChanged += (s, e) => UpdateLookupVisibility();
        }

        /// <summary>
        /// DateTime.Today has a midnight time part, which later flows into MovementDate and into
        /// the fallback slip numbers.
        /// </summary>
        private void AccountTransferForm_Load(object sender, EventArgs e)
        {
            dateTransferDate.EditValue = DateTime.Today;
        }

        #endregion

        #region Save

        /// <summary>
        /// Runs its checks in order and stops at the first failure, showing a warning and returning
        /// false. The checks are: active company, positive amount, both ids selected, distinct ids
        /// for same-kind transfers, and an open fiscal period for the chosen date. Only after all
        /// pass does SaveTransfer run. Any exception it throws is shown with its message and turns
        /// into false.
        /// </summary>
        protected override bool SaveRecord()
        {
            if (MainForm.ActiveCompanyId == null)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Common.SelectCompany"), LanguageManager.T("MsgTitle.Warning"));
                return false;
            }

            // The designer starts spinAmount at 0, so a form saved without an amount stops here,
            // as does a negative value.
            if (spinAmount.Value <= 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.AmountMustBePositive"));
                spinAmount.Focus();
                return false;
            }

            var sourceId = GetSelectedSourceId();
            var targetId = GetSelectedTargetId();

            if (sourceId == null || targetId == null)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.SelectSourceAndDest"));
                return false;
            }

            // The same-id check applies only to types 2 and 3, where source and target are the
            // same kind of account. For types 0 and 1, a cash box id and a bank id may hold the
            // same number without naming the same account.
            if (cmbTransferType.SelectedIndex == 2 || cmbTransferType.SelectedIndex == 3)
            {
                if (sourceId == targetId)
                {
                    BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.SourceAndDestSame"));
                    return false;
                }
            }

            // GetValueOrDefault is reached only with a company id present, because the null case
            // already returned above.
            if (!WelroRex.Business.Services.FiscalYearService.IsPeriodOpenForDate(MainForm.ConnectionString, dateTransferDate.DateTime, MainForm.ActiveCompanyId.GetValueOrDefault()))
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.PeriodClosed"));
                return false;
            }

            try
            {
                SaveTransfer();
                return true;
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Common.ErrorDuringOperation") + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Indices 0 and 3 start from a cash box; every other index, whether 1, 2 or -1, reads the
        /// bank source lookup. Only the code lookup is read, which holds the same id as its name
        /// partner after SyncLookups.
        /// </summary>
        private int? GetSelectedSourceId()
        {
            if (cmbTransferType.SelectedIndex == 0 || cmbTransferType.SelectedIndex == 3)
                return kasaSourceCode.SelectedId;
            else
                return bankSourceCode.SelectedId;
        }

        /// <summary>
        /// Indices 1 and 3 end in a cash box; 0, 2 and -1 read the bank target lookup.
        /// </summary>
        private int? GetSelectedTargetId()
        {
            if (cmbTransferType.SelectedIndex == 1 || cmbTransferType.SelectedIndex == 3)
                return kasaTargetCode.SelectedId;
            else
                return bankTargetCode.SelectedId;
        }

        /// <summary>
        /// Repeats the fiscal period check before any write; if it fails here, the method shows the
        /// warning and returns without writing or throwing. All records go through one context
        /// under one transaction. The writers call SaveChanges midway to obtain generated IDs, the
        /// final SaveChanges stores the last added record and any link set afterwards, and Commit
        /// makes it all permanent. Any exception rolls back and is rethrown to SaveRecord.
        /// </summary>
        private void SaveTransfer()
        {
            if (!WelroRex.Business.Services.FiscalYearService.IsPeriodOpenForDate(MainForm.ConnectionString, dateTransferDate.DateTime, MainForm.ActiveCompanyId.GetValueOrDefault()))
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.PeriodClosed"));
                return;
            }

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            using (var tran = context.Database.BeginTransaction())
            {
                try
                {
                    var transferDate = dateTransferDate.DateTime;
                    var amount = spinAmount.Value;
                    // A null memo text gives a null description. The writers' concatenation then
                    // stores only the caption followed by ": ".
                    var description = memoDescription.Text?.Trim();
                    // The creator stored on each movement is the Windows account name of the user
                    // running the process.
                    var user = Environment.UserName;

                    // An index outside 0 to 3 matches no case, so nothing is added before
                    // SaveChanges and Commit.
                    switch (cmbTransferType.SelectedIndex)
                    {
                        case 0:
                            SaveKasaToBank(context, transferDate, amount, description, user);
                            break;
                        case 1:
                            SaveBankToKasa(context, transferDate, amount, description, user);
                            break;
                        case 2:
                            SaveBankToBank(context, transferDate, amount, description, user);
                            break;
                        case 3:
                            SaveKasaToKasa(context, transferDate, amount, description, user);
                            break;
                    }

                    context.SaveChanges();
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Kasa → Banka: Kasadan para çekilir, bankaya yatırılır
        /// İki ayrı belge: CashBoxMovement (2) + BankMovement (1)
        /// </summary>
        private void SaveKasaToBank(SuiteDbContext context, DateTime date,
            decimal amount, string desc, string user)
        {
            // SelectedId.Value relies on SaveRecord having rejected null ids for exactly these two
            // lookups, which are the ones GetSelectedSourceId and GetSelectedTargetId read for
            // index 0.
            var sourceKasaId = kasaSourceCode.SelectedId.Value;
            var targetBankId = bankTargetCode.SelectedId.Value;

            var cashSlipNumber = GenerateCashSlipNumber(date);
            var cashSlip = new CashBoxMovement
            {
                SlipNumber = cashSlipNumber,
                KasaId = sourceKasaId,
                MovementDate = date,
                MovementType = 2,
                Amount = amount,
                Description = LanguageManager.T("Form.AccountTransfer.ToBankTransfer") + ": " + desc,
                CreateDate = DateTime.Now,
                CreatedBy = user
            };
            context.cashBoxMovements.Add(cashSlip);
            // This SaveChanges runs inside the open transaction and assigns cashSlip.ID, which the
            // bank movement needs below as RelatedMovementId.
            context.SaveChanges();

            // The bank side is an incoming movement, type 1 against the cash side's 2, with
            // SlipType 3. KasaId records the cash box the money came from. This record is stored
            // by the final SaveChanges in SaveTransfer.
            var bankSlip = new BankMovement
            {
                BankId = targetBankId,
                CompanyId = MainForm.ActiveCompanyId ?? 0,
                MovementDate = date,
                MovementType = 1,
                Amount = amount,
                Description = LanguageManager.T("Form.AccountTransfer.FromCashTransfer") + ": " + desc,
                KasaId = sourceKasaId,
                RelatedMovementId = cashSlip.ID,
                SlipType = 3,
                SlipNumber = GenerateBankSlipNumber(date),
                CreateDate = DateTime.Now,
                CreatedBy = user
            };
            context.bankMovements.Add(bankSlip);
        }

        /// <summary>
        /// Banka → Kasa: Banka hesabından çekilir, kasaya yatırılır
        /// İki ayrı belge: BankMovement (2) + CashBoxMovement (1)
        /// </summary>
        private void SaveBankToKasa(SuiteDbContext context, DateTime date,
            decimal amount, string desc, string user)
        {
            // The reverse of cash to bank: the bank side goes out with type 2 and SlipType 2, and
            // its KasaId names the cash box receiving the money.
            var sourceBankId = bankSourceCode.SelectedId.Value;
            var targetKasaId = kasaTargetCode.SelectedId.Value;

            var bankSlip = new BankMovement
            {
                BankId = sourceBankId,
                CompanyId = MainForm.ActiveCompanyId ?? 0,
                MovementDate = date,
                MovementType = 2,
                Amount = amount,
                Description = LanguageManager.T("Form.AccountTransfer.ToCashTransfer") + ": " + desc,
                KasaId = targetKasaId,
                SlipType = 2,
                SlipNumber = GenerateBankSlipNumber(date),
                CreateDate = DateTime.Now,
                CreatedBy = user
            };
            context.bankMovements.Add(bankSlip);
            // Saving the bank movement first gives it an ID, but it is created without a link; the
            // link is filled in once the cash side exists.
            context.SaveChanges();

            var cashSlip = new CashBoxMovement
            {
                SlipNumber = GenerateCashSlipNumber(date),
                KasaId = targetKasaId,
                MovementDate = date,
                MovementType = 1,
                Amount = amount,
                Description = LanguageManager.T("Form.AccountTransfer.FromBankTransfer") + ": " + desc,
                CreateDate = DateTime.Now,
                CreatedBy = user
            };
            context.cashBoxMovements.Add(cashSlip);
            context.SaveChanges();
            // The bank movement is tracked by the context, so this assignment is written by the
            // final SaveChanges in SaveTransfer. That leaves the bank side pointing at the cash
            // side.
            bankSlip.RelatedMovementId = cashSlip.ID;
        }

        /// <summary>
        /// Banka → Banka: İki banka arasında virman
        /// İki BankMovement: biri çıkış (2), biri giriş (1)
        /// </summary>
        private void SaveBankToBank(SuiteDbContext context, DateTime date,
            decimal amount, string desc, string user)
        {
            var sourceBankId = bankSourceCode.SelectedId.Value;
            var targetBankId = bankTargetCode.SelectedId.Value;
            // Both sides share one BANK_TRANSFER number, so a bank-to-bank transfer draws a single
            // sequence value; both sides also carry SlipType 4.
            var slipNumber = GenerateBankSlipNumber(date);

            var sourceSlip = new BankMovement
            {
                BankId = sourceBankId,
                CompanyId = MainForm.ActiveCompanyId ?? 0,
                MovementDate = date,
                MovementType = 2,
                Amount = amount,
                Description = LanguageManager.T("Form.AccountTransfer.ToBankTarget") + ": " + desc,
                SlipType = 4,
                SlipNumber = slipNumber,
                CreateDate = DateTime.Now,
                CreatedBy = user
            };
            context.bankMovements.Add(sourceSlip);
            // Saves the outgoing side to get its ID before the incoming side refers to it.
            context.SaveChanges();

            var targetSlip = new BankMovement
            {
                BankId = targetBankId,
                CompanyId = MainForm.ActiveCompanyId ?? 0,
                MovementDate = date,
                MovementType = 1,
                Amount = amount,
                Description = LanguageManager.T("Form.AccountTransfer.FromBankTransfer") + ": " + desc,
                RelatedMovementId = sourceSlip.ID,
                SlipType = 4,
                SlipNumber = slipNumber,
                CreateDate = DateTime.Now,
                CreatedBy = user
            };
            context.bankMovements.Add(targetSlip);
            context.SaveChanges();
            // Closes the two-way link: the incoming record already points at the outgoing one, and
            // now the outgoing one points back. This update is stored by the final SaveChanges in
            // SaveTransfer.
            sourceSlip.RelatedMovementId = targetSlip.ID;
        }

        /// <summary>
        /// Kasa → Kasa: İki kasa arasında virman
        /// İki CashBoxMovement: biri çıkış (2), biri giriş (1)
        /// </summary>
        private void SaveKasaToKasa(SuiteDbContext context, DateTime date,
            decimal amount, string desc, string user)
        {
            var sourceKasaId = kasaSourceCode.SelectedId.Value;
            var targetKasaId = kasaTargetCode.SelectedId.Value;
            // One CASH_SLIP number is shared by both sides. That number and the common date are
            // the only values tying the pair together in these records.
            var slipNumber = GenerateCashSlipNumber(date);

            var sourceSlip = new CashBoxMovement
            {
                SlipNumber = slipNumber,
                KasaId = sourceKasaId,
                MovementDate = date,
                MovementType = 2,
                Amount = amount,
                Description = LanguageManager.T("Form.AccountTransfer.ToCashTarget") + ": " + desc,
                CreateDate = DateTime.Now,
                CreatedBy = user
            };
            context.cashBoxMovements.Add(sourceSlip);
            // This intermediate SaveChanges stores the outgoing side. The incoming side added
            // below is stored by the final SaveChanges in SaveTransfer.
            context.SaveChanges();

            var targetSlip = new CashBoxMovement
            {
                SlipNumber = slipNumber,
                KasaId = targetKasaId,
                MovementDate = date,
                MovementType = 1,
                Amount = amount,
                Description = LanguageManager.T("Form.AccountTransfer.FromCashSource") + ": " + desc,
                CreateDate = DateTime.Now,
                CreatedBy = user
            };
            context.cashBoxMovements.Add(targetSlip);
        }

        /// <summary>
        /// Asks the document numberer for the next CASH_SLIP number for the active company in the
        /// GLOBAL scope. The request uses a yearly reset, start 1, step 1, and KF-{YYYY}-{SEQ:6} as
        /// DefaultTemplate. The numberer receives the connection string, not the caller's context.
        /// </summary>
        private string GenerateCashSlipNumber(DateTime dt)
        {
            try
            {
                var result = new WelroRex.Core.Numbering.SqlServerDocumentNumberator().GetNext(
                    MainForm.ConnectionString,
                    new WelroRex.Core.Numbering.DocumentNumberRequest
                    {
                        DocumentKey = "CASH_SLIP",
                        CompanyId = MainForm.ActiveCompanyId,
                        ScopeKey = "GLOBAL",
                        DocumentDate = dt,
                        ResetPolicy = WelroRex.Core.Numbering.DocumentNumberResetPolicy.Yearly,
                        DefaultTemplate = "KF-{YYYY}-{SEQ:6}",
                        StartNumber = 1,
                        Step = 1
                    });

                return result.Number;
            }
            catch
            {
                // Any failure of the numberer falls back to a number built from the date: the
                // four-digit year and the time formatted as HHmmss. With the midnight time that
                // DateTime.Today gives, the time part is 000000.
                return $"KF-{dt:yyyy}-{dt:HHmmss}";
            }
        }

        /// <summary>
        /// Same request shape under the BANK_TRANSFER key with BH-{YYYY}-{SEQ:6}. Each call draws
        /// one value: cash-to-bank and bank-to-cash use one bank number and one cash number, while
        /// bank-to-bank uses one bank number for both sides.
        /// </summary>
        private string GenerateBankSlipNumber(DateTime dt)
        {
            try
            {
                var result = new WelroRex.Core.Numbering.SqlServerDocumentNumberator().GetNext(
                    MainForm.ConnectionString,
                    new WelroRex.Core.Numbering.DocumentNumberRequest
                    {
                        DocumentKey = "BANK_TRANSFER",
                        CompanyId = MainForm.ActiveCompanyId,
                        ScopeKey = "GLOBAL",
                        DocumentDate = dt,
                        ResetPolicy = WelroRex.Core.Numbering.DocumentNumberResetPolicy.Yearly,
                        DefaultTemplate = "BH-{YYYY}-{SEQ:6}",
                        StartNumber = 1,
                        Step = 1
                    });

                return result.Number;
            }
            catch
            {
                // Same fallback shape as the cash number, with the BH prefix.
                return $"BH-{dt:yyyy}-{dt:HHmmss}";
            }
        }

        #endregion

        /// <summary>
        /// Disposes the designer container, when one exists, before the base form cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer

        /// <summary>
        /// The order of the four combo items fixes the indices 0 to 3 that every switch in this
        /// form relies on, and DisableTextEditor limits the combo to picking one of them. Lookup
        /// rows sit 24 pixels apart, with the code lookup on the left and the name lookup on the
        /// right of the same row. spinAmount starts at 0 with an N2 mask. The hard-coded captions
        /// are replaced by ApplyLocalization and the Show methods whenever those run.
        /// </summary>
        private void InitializeComponent()
        {
            this.layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            this.cmbTransferType = new ComboBoxEdit();
            this.kasaSourceCode = new LookupButtonEdit<CashBox>();
            this.kasaSourceName = new LookupButtonEdit<CashBox>();
            this.kasaTargetCode = new LookupButtonEdit<CashBox>();
            this.kasaTargetName = new LookupButtonEdit<CashBox>();
            this.bankSourceCode = new LookupButtonEdit<Bank>();
            this.bankSourceName = new LookupButtonEdit<Bank>();
            this.bankTargetCode = new LookupButtonEdit<Bank>();
            this.bankTargetName = new LookupButtonEdit<Bank>();
            this.dateTransferDate = new DateEdit();
            this.spinAmount = new SpinEdit();
            this.memoDescription = new MemoEdit();
            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItemType = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemKasaSourceCode = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemKasaSourceName = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemBankSourceCode = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemBankSourceName = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemKasaTargetCode = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemKasaTargetName = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemBankTargetCode = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemBankTargetName = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemDate = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemAmount = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemDesc = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
            this.layoutControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbTransferType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateTransferDate.Properties.CalendarTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateTransferDate.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinAmount.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.memoDescription.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutControl1
            // 
            this.layoutControl1.Controls.Add(this.cmbTransferType);
            this.layoutControl1.Controls.Add(this.kasaSourceCode);
            this.layoutControl1.Controls.Add(this.kasaSourceName);
            this.layoutControl1.Controls.Add(this.kasaTargetCode);
            this.layoutControl1.Controls.Add(this.kasaTargetName);
            this.layoutControl1.Controls.Add(this.bankSourceCode);
            this.layoutControl1.Controls.Add(this.bankSourceName);
            this.layoutControl1.Controls.Add(this.bankTargetCode);
            this.layoutControl1.Controls.Add(this.bankTargetName);
            this.layoutControl1.Controls.Add(this.dateTransferDate);
            this.layoutControl1.Controls.Add(this.spinAmount);
            this.layoutControl1.Controls.Add(this.memoDescription);
            this.layoutControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutControl1.Location = new System.Drawing.Point(0, 0);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.Root = this.layoutControlGroup1;
            this.layoutControl1.Size = new System.Drawing.Size(680, 420);
            this.layoutControl1.TabIndex = 0;
            // 
            // cmbTransferType
            // 
            this.cmbTransferType.Name = "cmbTransferType";
            this.cmbTransferType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbTransferType.Properties.Items.AddRange(new object[] {
                "Kasadan Bankaya Aktarım",
                "Bankadan Kasaya Para Aktarımı",
                "Bankadan Bankaya Virman",
                "Kasadan Kasaya Virman"});
            this.cmbTransferType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cmbTransferType.StyleController = this.layoutControl1;
            this.cmbTransferType.TabIndex = 1;
            // 
            // kasaSourceCode
            // 
            this.kasaSourceCode.Name = "kasaSourceCode";
            this.kasaSourceCode.StyleController = this.layoutControl1;
            this.kasaSourceCode.TabIndex = 2;
            // 
            // kasaSourceName
            // 
            this.kasaSourceName.Name = "kasaSourceName";
            this.kasaSourceName.StyleController = this.layoutControl1;
            this.kasaSourceName.TabIndex = 3;
            // 
            // bankSourceCode
            // 
            this.bankSourceCode.Name = "bankSourceCode";
            this.bankSourceCode.StyleController = this.layoutControl1;
            this.bankSourceCode.TabIndex = 4;
            // 
            // bankSourceName
            // 
            this.bankSourceName.Name = "bankSourceName";
            this.bankSourceName.StyleController = this.layoutControl1;
            this.bankSourceName.TabIndex = 5;
            // 
            // kasaTargetCode
            // 
            this.kasaTargetCode.Name = "kasaTargetCode";
            this.kasaTargetCode.StyleController = this.layoutControl1;
            this.kasaTargetCode.TabIndex = 6;
            // 
            // kasaTargetName
            // 
            this.kasaTargetName.Name = "kasaTargetName";
            this.kasaTargetName.StyleController = this.layoutControl1;
            this.kasaTargetName.TabIndex = 7;
            // 
            // bankTargetCode
            // 
            this.bankTargetCode.Name = "bankTargetCode";
            this.bankTargetCode.StyleController = this.layoutControl1;
            this.bankTargetCode.TabIndex = 8;
            // 
            // bankTargetName
            // 
            this.bankTargetName.Name = "bankTargetName";
            this.bankTargetName.StyleController = this.layoutControl1;
            this.bankTargetName.TabIndex = 9;
            // 
            // dateTransferDate
            // 
            this.dateTransferDate.EditValue = null;
            this.dateTransferDate.Name = "dateTransferDate";
            this.dateTransferDate.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.dateTransferDate.Properties.CalendarTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.dateTransferDate.StyleController = this.layoutControl1;
            this.dateTransferDate.TabIndex = 10;
            // 
            // spinAmount
            // 
            this.spinAmount.EditValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.spinAmount.Name = "spinAmount";
            this.spinAmount.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.spinAmount.Properties.MaskSettings.Set("mask", "N2");
            this.spinAmount.StyleController = this.layoutControl1;
            this.spinAmount.TabIndex = 11;
            // 
            // memoDescription
            // 
            this.memoDescription.Name = "memoDescription";
            this.memoDescription.StyleController = this.layoutControl1;
            this.memoDescription.TabIndex = 12;
            // 
            // layoutControlGroup1
            // 
            this.layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlGroup1.GroupBordersVisible = false;
            this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
                this.layoutControlItemType,
                this.layoutItemKasaSourceCode,
                this.layoutItemKasaSourceName,
                this.layoutItemBankSourceCode,
                this.layoutItemBankSourceName,
                this.layoutItemKasaTargetCode,
                this.layoutItemKasaTargetName,
                this.layoutItemBankTargetCode,
                this.layoutItemBankTargetName,
                this.layoutControlItemDate,
                this.layoutControlItemAmount,
                this.layoutControlItemDesc});
            this.layoutControlGroup1.Name = "Root";
            this.layoutControlGroup1.Size = new System.Drawing.Size(680, 420);
            this.layoutControlGroup1.TextVisible = false;
            // 
            // layoutControlItemType
            // 
            this.layoutControlItemType.Control = this.cmbTransferType;
            this.layoutControlItemType.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItemType.Name = "layoutControlItemType";
            this.layoutControlItemType.Size = new System.Drawing.Size(660, 24);
            this.layoutControlItemType.Text = "Aktarım Tipi";
            this.layoutControlItemType.TextSize = new System.Drawing.Size(80, 13);
            // 
            // layoutItemKasaSourceCode
            // 
            this.layoutItemKasaSourceCode.Control = this.kasaSourceCode;
            this.layoutItemKasaSourceCode.Location = new System.Drawing.Point(0, 24);
            this.layoutItemKasaSourceCode.Name = "layoutItemKasaSourceCode";
            this.layoutItemKasaSourceCode.Size = new System.Drawing.Size(280, 24);
            this.layoutItemKasaSourceCode.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutItemKasaSourceCode.MinSize = new System.Drawing.Size(240, 24);
            this.layoutItemKasaSourceCode.MaxSize = new System.Drawing.Size(320, 24);
            this.layoutItemKasaSourceCode.Text = "Kaynak Kasa";
            this.layoutItemKasaSourceCode.TextSize = new System.Drawing.Size(80, 13);
            // 
            // layoutItemKasaSourceName
            // 
            this.layoutItemKasaSourceName.Control = this.kasaSourceName;
            this.layoutItemKasaSourceName.Location = new System.Drawing.Point(280, 24);
            this.layoutItemKasaSourceName.Name = "layoutItemKasaSourceName";
            this.layoutItemKasaSourceName.Size = new System.Drawing.Size(380, 24);
            this.layoutItemKasaSourceName.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutItemKasaSourceName.MinSize = new System.Drawing.Size(200, 24);
            this.layoutItemKasaSourceName.MaxSize = new System.Drawing.Size(0, 24);
            this.layoutItemKasaSourceName.TextVisible = false;
            // 
            // layoutItemBankSourceCode
            // 
            this.layoutItemBankSourceCode.Control = this.bankSourceCode;
            this.layoutItemBankSourceCode.Location = new System.Drawing.Point(0, 48);
            this.layoutItemBankSourceCode.Name = "layoutItemBankSourceCode";
            this.layoutItemBankSourceCode.Size = new System.Drawing.Size(280, 24);
            this.layoutItemBankSourceCode.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutItemBankSourceCode.MinSize = new System.Drawing.Size(240, 24);
            this.layoutItemBankSourceCode.MaxSize = new System.Drawing.Size(320, 24);
            this.layoutItemBankSourceCode.Text = "Kaynak Banka";
            this.layoutItemBankSourceCode.TextSize = new System.Drawing.Size(80, 13);
            // 
            // layoutItemBankSourceName
            // 
            this.layoutItemBankSourceName.Control = this.bankSourceName;
            this.layoutItemBankSourceName.Location = new System.Drawing.Point(280, 48);
            this.layoutItemBankSourceName.Name = "layoutItemBankSourceName";
            this.layoutItemBankSourceName.Size = new System.Drawing.Size(380, 24);
            this.layoutItemBankSourceName.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutItemBankSourceName.MinSize = new System.Drawing.Size(200, 24);
            this.layoutItemBankSourceName.MaxSize = new System.Drawing.Size(0, 24);
            this.layoutItemBankSourceName.TextVisible = false;
            // 
            // layoutItemKasaTargetCode
            // 
            this.layoutItemKasaTargetCode.Control = this.kasaTargetCode;
            this.layoutItemKasaTargetCode.Location = new System.Drawing.Point(0, 72);
            this.layoutItemKasaTargetCode.Name = "layoutItemKasaTargetCode";
            this.layoutItemKasaTargetCode.Size = new System.Drawing.Size(280, 24);
            this.layoutItemKasaTargetCode.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutItemKasaTargetCode.MinSize = new System.Drawing.Size(240, 24);
            this.layoutItemKasaTargetCode.MaxSize = new System.Drawing.Size(320, 24);
            this.layoutItemKasaTargetCode.Text = "Hedef Kasa";
            this.layoutItemKasaTargetCode.TextSize = new System.Drawing.Size(80, 13);
            // 
            // layoutItemKasaTargetName
            // 
            this.layoutItemKasaTargetName.Control = this.kasaTargetName;
            this.layoutItemKasaTargetName.Location = new System.Drawing.Point(280, 72);
            this.layoutItemKasaTargetName.Name = "layoutItemKasaTargetName";
            this.layoutItemKasaTargetName.Size = new System.Drawing.Size(380, 24);
            this.layoutItemKasaTargetName.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutItemKasaTargetName.MinSize = new System.Drawing.Size(200, 24);
            this.layoutItemKasaTargetName.MaxSize = new System.Drawing.Size(0, 24);
            this.layoutItemKasaTargetName.TextVisible = false;
            // 
            // layoutItemBankTargetCode
            // 
            this.layoutItemBankTargetCode.Control = this.bankTargetCode;
            this.layoutItemBankTargetCode.Location = new System.Drawing.Point(0, 96);
            this.layoutItemBankTargetCode.Name = "layoutItemBankTargetCode";
            this.layoutItemBankTargetCode.Size = new System.Drawing.Size(280, 24);
            this.layoutItemBankTargetCode.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutItemBankTargetCode.MinSize = new System.Drawing.Size(240, 24);
            this.layoutItemBankTargetCode.MaxSize = new System.Drawing.Size(320, 24);
            this.layoutItemBankTargetCode.Text = "Hedef Banka";
            this.layoutItemBankTargetCode.TextSize = new System.Drawing.Size(80, 13);
            // 
            // layoutItemBankTargetName
            // 
            this.layoutItemBankTargetName.Control = this.bankTargetName;
            this.layoutItemBankTargetName.Location = new System.Drawing.Point(280, 96);
            this.layoutItemBankTargetName.Name = "layoutItemBankTargetName";
            this.layoutItemBankTargetName.Size = new System.Drawing.Size(380, 24);
            this.layoutItemBankTargetName.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutItemBankTargetName.MinSize = new System.Drawing.Size(200, 24);
            this.layoutItemBankTargetName.MaxSize = new System.Drawing.Size(0, 24);
            this.layoutItemBankTargetName.TextVisible = false;
            // 
            // layoutControlItemDate
            // 
            this.layoutControlItemDate.Control = this.dateTransferDate;
            this.layoutControlItemDate.Location = new System.Drawing.Point(0, 120);
            this.layoutControlItemDate.Name = "layoutControlItemDate";
            this.layoutControlItemDate.Size = new System.Drawing.Size(660, 24);
            this.layoutControlItemDate.Text = "İşlem Tarihi";
            this.layoutControlItemDate.TextSize = new System.Drawing.Size(80, 13);
            // 
            // layoutControlItemAmount
            // 
            this.layoutControlItemAmount.Control = this.spinAmount;
            this.layoutControlItemAmount.Location = new System.Drawing.Point(0, 144);
            this.layoutControlItemAmount.Name = "layoutControlItemAmount";
            this.layoutControlItemAmount.Size = new System.Drawing.Size(660, 24);
            this.layoutControlItemAmount.Text = "Tutar";
            this.layoutControlItemAmount.TextSize = new System.Drawing.Size(80, 13);
            // 
            // layoutControlItemDesc
            // 
            this.layoutControlItemDesc.Control = this.memoDescription;
            this.layoutControlItemDesc.Location = new System.Drawing.Point(0, 168);
            this.layoutControlItemDesc.Name = "layoutControlItemDesc";
            this.layoutControlItemDesc.Size = new System.Drawing.Size(660, 212);
            this.layoutControlItemDesc.Text = "Açıklama";
            this.layoutControlItemDesc.TextSize = new System.Drawing.Size(80, 13);
            // 
            // AccountTransferForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(680, 420);
            this.Controls.Add(this.layoutControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AccountTransferForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Para Aktarım İşlemi";
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
            this.layoutControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cmbTransferType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateTransferDate.Properties.CalendarTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateTransferDate.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinAmount.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.memoDescription.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
