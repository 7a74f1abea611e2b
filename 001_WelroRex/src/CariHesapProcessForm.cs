/*
 * Edits one firm record on a tabbed form: a header with code, name and status, then general,
 * contact, tax/address, commercial and user-defined-info tabs. The constructor lays out the
 * designer controls, then builds several things in code: an address grid, VAT and tax category
 * editors, a tax registration grid and the user-defined-info grid's editors. LoadData takes one of
 * two paths. For a new record (FirmID of zero or less) it fills defaults; otherwise it reads the
 * firm through FirmService and its address, tax registration and user-defined-info rows from
 * SuiteDbContext into BindingLists that back the grids. SaveRecord copies the controls into a
 * fresh Firm and saves it to get FirmID, and only then rewrites the three child tables by deleting
 * the firm's stored rows and inserting the current grid rows. FirmID is the base form's RecordId,
 * so the ID set after saving is the one the child saves use.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using DevExpress.XtraTab;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex
{
    /// <summary>
    /// Overrides the base process form's localization, load, validation and save hooks; every
    /// database call here uses MainForm.ConnectionString, and firm and address rows are tied to
    /// MainForm.ActiveCompanyId.
    /// </summary>
    public class CariHesapProcessForm : WelroRex.Forms.Base.BaseProcessForm
    {
        /// <summary>
        /// Cache of active lookup entries for the select dialog, loaded by LoadUdiLookupData and
        /// extended by SyncUdiLookupList; LoadUdiAssignments resolves stored IDs against it, so it
        /// must be loaded first.
        /// </summary>
        private List<UdiLookupItem> _udiLookupList;
        /// <summary>
        /// Created in SetupEuTaxFields rather than InitializeComponent, as are the tax category
        /// editor, both layout items and the tax registration grid and view.
        /// </summary>
        private TextEdit txtVatId;
        private LookUpEdit cmbCustomerTaxCategory;
        private LayoutControlItem layoutItemVatId;
        private LayoutControlItem layoutItemCustomerTaxCategory;
        private GridControl gridTaxRegistrations;
        private GridView gridViewTaxRegistrations;
        /// <summary>
        /// Rows of the tax registration grid; filled by LoadData and written back by
        /// SaveTaxRegistrations, which replaces all of the firm's stored registrations with these.
        /// </summary>
        private BindingList<FirmTaxRegistration> _taxRegistrations;
        private GridControl gridAddresses;
        private GridView gridViewAddresses;
        /// <summary>
        /// Address rows bound to gridAddresses; created in SetupAddressGrid, so LoadData depends on
        /// the constructor having run it first.
        /// </summary>
        private BindingList<FirmAddress> _addresses;
        /// <summary>
        /// Countries for the address grid's country lookup, ordered by name; an empty list if the
        /// query throws.
        /// </summary>
        private List<Country> _countryList;
        /// <summary>
        /// Rows of the user-defined-info grid; a row's UserDefinedInfoId is 0 until a value is
        /// picked, and only rows with a positive ID are saved.
        /// </summary>
        private BindingList<UdiGridItem> _udiItems = new BindingList<UdiGridItem>();

        private IContainer components;
        private XtraTabControl tabControlMain;
        private XtraTabPage tabGeneral;
        private XtraTabPage tabContact;
        private XtraTabPage tabFinanceAddress;
        private XtraTabPage tabCommercial;
        private TextEdit txtCode;
        private TextEdit txtFirmName;
        private ToggleSwitch toggleSwitchStatus;
        private TextEdit txtShortName;
        private TextEdit txtContactPerson;
        private TextEdit txtAuthorizedPerson;
        private TextEdit txtAuthorizedTitle;
        private TextEdit txtPhone1;
        private TextEdit txtPhone2;
        private TextEdit txtGsm;
        private TextEdit txtFax;
        private TextEdit txtEmail;
        private TextEdit txtWebAddress;
        private TextEdit txtTaxOffice;
        private TextEdit txtTaxNumber;
        private TextEdit txtTckn;
        private TextEdit txtTradeRegistryNo;
        private TextEdit txtMersisNo;
        private TextEdit txtCurrencyCode;
        private SpinEdit spinPaymentTermDays;
        private SpinEdit spinRiskLimit;
        private CheckEdit chkRiskControl;
        private CheckEdit chkEFatura;
        private CheckEdit chkEArsiv;
        private TextEdit txtEDocumentReceiverAlias;
        private MemoEdit memoDescription;
        private LayoutControl layoutControlHeader;
        private LayoutControlGroup lcgHeaderRoot;
        private LayoutControlItem layoutItemCode;
        private LayoutControlItem layoutItemFirmName;
        private LayoutControlItem layoutItemStatus;
        private LayoutControl layoutControlGeneral;
        private LayoutControlGroup lcgGeneralRoot;
        private LayoutControlItem layoutItemContactPerson;
        private LayoutControlItem layoutItemAuthorizedPerson;
        private LayoutControlItem layoutItemAuthorizedTitle;
        private LayoutControlItem layoutItemShortName;
        private EmptySpaceItem emptySpaceGeneral;
        private LayoutControl layoutControlContact;
        private LayoutControlGroup lcgContactRoot;
        private LayoutControlItem layoutItemPhone1;
        private LayoutControlItem layoutItemPhone2;
        private LayoutControlItem layoutItemGsm;
        private LayoutControlItem layoutItemFax;
        private LayoutControlItem layoutItemEmail;
        private LayoutControlItem layoutItemWeb;
        private EmptySpaceItem emptySpaceContact;
        private LayoutControl layoutControlFinance;
        private LayoutControlGroup lcgFinanceRoot;
        private LayoutControlGroup layoutGroupTax;
        private LayoutControlItem layoutItemTaxOffice;
        private LayoutControlItem layoutItemTaxNumber;
        private LayoutControlItem layoutItemTckn;
        private LayoutControlItem layoutItemTradeRegistryNo;
        private LayoutControlItem layoutItemMersisNo;
        private LayoutControlGroup layoutGroupAddress;
        private LayoutControl layoutControlCommercial;
        private LayoutControlGroup lcgCommercialRoot;
        private LayoutControlItem layoutItemCurrency;
        private LayoutControlItem layoutItemPaymentTerm;
        private LayoutControlItem layoutItemRiskControl;
        private LayoutControlItem layoutItemRiskLimit;
        private LayoutControlItem layoutItemEFatura;
        private LayoutControlItem layoutItemEArsiv;
        private LayoutControlItem layoutItemEDocAlias;
        private LayoutControlItem layoutItemDescription;
        private XtraTabPage tabUserDefinedInfo;
        private GridControl gridControlUdi;
        private GridView gridViewUdi;
        private GridColumn colUdiCode;
        private GridColumn colUdiDescription;

        /// <summary>
        /// Key handed to the base form to find this form's help entry.
        /// </summary>
        protected override string FormHelpKey => "CariHesapProcess";

        /// <summary>
        /// Alias for the base form's RecordId; zero or less means a new record, and SaveRecord
        /// overwrites it with the ID that FirmService.SaveFirm returns.
        /// </summary>
        public int FirmID
        {
            get { return RecordId; }
            set { RecordId = value; }
        }

        /// <summary>
        /// InitializeComponent must run first because the three setup methods attach to controls it
        /// creates (gridControlUdi, layoutControlFinance, layoutGroupAddress); SetupAddressGrid
        /// also creates _addresses, which LoadData fills later.
        /// </summary>
        public CariHesapProcessForm()
        {
            InitializeComponent();
            FormTitle = LanguageManager.T("Form.CariHesap.Title");
            SetupUdiGrid();
            SetupAddressGrid();
            SetupEuTaxFields();
        }

        /// <summary>
        /// Opens an existing firm; chaining to the parameterless constructor means every control
        /// and list exists before FirmID is set.
        /// </summary>
        public CariHesapProcessForm(int firmId) : this()
        {
            FirmID = firmId;
        }

        /// <summary>
        /// Replaces the designer's fixed captions with LanguageManager texts for layout items, tab
        /// pages, check boxes, the status toggle and the user-defined-info columns.
        /// </summary>
        protected override void ApplyLocalization()
        {
            // Hesap Bilgileri sekmesi
            layoutItemCode.Text = LanguageManager.T("Form.CariHesap.AccountCode");
            layoutItemFirmName.Text = LanguageManager.T("Form.CariHesap.AccountName");
            layoutItemStatus.Text = LanguageManager.T("Common.Status");

            // Sekme başlıkları
            tabGeneral.Text = LanguageManager.T("Form.CariHesap.TabGeneral");
            tabContact.Text = LanguageManager.T("Form.CariHesap.TabContact");
            tabFinanceAddress.Text = LanguageManager.T("Form.CariHesap.TabFinanceAddress");
            tabCommercial.Text = LanguageManager.T("Form.CariHesap.TabCommercial");
            tabUserDefinedInfo.Text = LanguageManager.T("Form.CariHesap.UserDefinedInfo");

            // Genel sekmesi
            layoutItemContactPerson.Text = LanguageManager.T("Form.CariHesap.ContactPerson");
            layoutItemShortName.Text = LanguageManager.T("Form.CariHesap.ShortName");
            layoutItemAuthorizedPerson.Text = LanguageManager.T("Form.CariHesap.AuthorizedPerson");
            layoutItemAuthorizedTitle.Text = LanguageManager.T("Form.CariHesap.AuthorizedTitle");

            // İletişim sekmesi
            layoutItemPhone1.Text = LanguageManager.T("Form.CariHesap.Phone1");
            layoutItemPhone2.Text = LanguageManager.T("Form.CariHesap.Phone2");
            layoutItemGsm.Text = LanguageManager.T("Form.CariHesap.GSM");
            layoutItemFax.Text = LanguageManager.T("Form.CariHesap.Fax");
            layoutItemEmail.Text = LanguageManager.T("Form.CariHesap.Email");
            layoutItemWeb.Text = LanguageManager.T("Form.CariHesap.Web");

            // Vergi sekmesi
            layoutItemTaxOffice.Text = LanguageManager.T("Form.CariHesap.TaxOffice");
            layoutItemTaxNumber.Text = LanguageManager.T("Form.CariHesap.TaxNumber");
            layoutItemTckn.Text = LanguageManager.T("Form.CariHesap.TCKN");
            layoutItemTradeRegistryNo.Text = LanguageManager.T("Form.CariHesap.TradeRegistryNo");
            layoutItemMersisNo.Text = LanguageManager.T("Form.CariHesap.MersisNo");
            layoutGroupTax.Text = LanguageManager.T("Form.CariHesap.TaxGroupTitle");
            layoutGroupAddress.Text = LanguageManager.T("Form.CariHesap.AddressGroupTitle");

            // Ticari sekme
            layoutItemCurrency.Text = LanguageManager.T("Form.CariHesap.CurrencyCode");
            layoutItemPaymentTerm.Text = LanguageManager.T("Form.CariHesap.PaymentTermDays");
            layoutItemRiskControl.Text = " "; // CheckEdit kendi caption'ını gösteriyor
            chkRiskControl.Properties.Caption = LanguageManager.T("Form.CariHesap.RiskControl");
            layoutItemRiskLimit.Text = LanguageManager.T("Form.CariHesap.RiskLimit");
            layoutItemDescription.Text = LanguageManager.T("Form.CariHesap.Description");
            layoutItemEDocAlias.Text = LanguageManager.T("Form.CariHesap.EDocumentReceiverURN");
            chkEFatura.Properties.Caption = LanguageManager.T("Form.CariHesap.EFaturaTaxpayer");
            chkEArsiv.Properties.Caption = LanguageManager.T("Form.CariHesap.EArsivUser");

            // Durum toggle metinleri
            toggleSwitchStatus.Properties.OnText = LanguageManager.T("Form.CariHesap.StatusActive");
            toggleSwitchStatus.Properties.OffText = LanguageManager.T("Form.CariHesap.StatusInactive");

            // UDI grid
            colUdiCode.Caption = LanguageManager.T("Common.Code");
            colUdiDescription.Caption = LanguageManager.T("Common.Description");
        }

        /// <summary>
        /// New records (FirmID &lt;= 0) get defaults and return early; otherwise each control and
        /// the three child lists are filled from stored data. Both of these paths bind
        /// gridControlUdi to _udiItems as their last step.
        /// </summary>
        protected override void LoadData()
        {
            // Firma kartı kolonlarının şemada bulunmasını sağla
            CompanySchema.EnsureFirmCardColumns(MainForm.ConnectionString);

            // Loaded before either path so the cache is ready for the select dialog and for
            // LoadUdiAssignments.
            LoadUdiLookupData();

            // Yeni kayıt
            if (FirmID <= 0)
            {
                // New firms start in the active state of the toggle.
                toggleSwitchStatus.EditValue = true;

                // Aktif firmanın ülke kodu ve para birimi varsayılan olarak alınır.
                string defaultCountry = "TR";
                // Null means the company gave no currency; the TaxModeHelper fallback below then
                // decides.
                string defaultCurrency = null;
                try
                {
                    using (var ctxInit = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        // Company values replace the defaults only when non-empty; e.g.
                        // CountryCode "DE" with an empty CurrencyCode gives country DE for the
                        // starter address and leaves currency to the fallback ("TRY" in TR mode,
                        // otherwise "EUR").
                        var activeCompany = ctxInit.companies
                            .FirstOrDefault(c => c.ID == MainForm.ActiveCompanyId);
                        if (activeCompany != null)
                        {
                            if (!string.IsNullOrEmpty(activeCompany.CountryCode))
                                defaultCountry = activeCompany.CountryCode;
                            if (!string.IsNullOrEmpty(activeCompany.CurrencyCode))
                                defaultCurrency = activeCompany.CurrencyCode;
                        }
                    }
                }
                catch { /* Okunamazsa varsayılanlar kalır */ }

                // Firma para birimi yoksa TR modunda TRY, diğer modda EUR.
                // UI'da düzenlenebilir.
                txtCurrencyCode.Text = defaultCurrency
                    ?? (TaxModeHelper.IsTrMode() ? "TRY" : "EUR");

                // Varsayılan olarak bir adres satırı ekle
                _addresses.Add(new FirmAddress
                {
                    AddressType = AddressType.Legal,
                    CountryCode = defaultCountry,
                    IsDefault = true,
                    Status = true,
                });
                // The starter legal address goes into _addresses, already bound to gridAddresses
                // in SetupAddressGrid, so only the user-defined-info grid needs binding here.
                gridControlUdi.DataSource = _udiItems;
                return;
            }

            // Reads the firm by both FirmID and the active company; a null result returns before
            // any control or grid is filled.
            var firm = new FirmService(MainForm.ConnectionString).LoadFirm(FirmID, MainForm.ActiveCompanyId);
            if (firm == null) return;

            // Hesap Bilgileri
            txtCode.Text = firm.Code;
            // Each firm field is copied into its control one by one; a field added to Firm needs a
            // matching line here and in SaveRecord.
            txtFirmName.Text = firm.Definition;
            txtShortName.Text = firm.ShortName;

            // Genel
            txtContactPerson.Text = firm.ContactPerson;
            txtAuthorizedPerson.Text = firm.AuthorizedPerson;
            txtAuthorizedTitle.Text = firm.AuthorizedTitle;

            // İletişim
            txtPhone1.Text = firm.Phone1;
            txtPhone2.Text = firm.Phone2;
            txtEmail.Text = firm.Email;
            txtGsm.Text = firm.GSM;
            txtFax.Text = firm.Fax;
            txtWebAddress.Text = firm.WebAddress;

            // Vergi
            txtTaxOffice.Text = firm.TaxOffice;
            txtTaxNumber.Text = firm.TaxNumber;
            txtTckn.Text = firm.Tckn;
            txtTradeRegistryNo.Text = firm.TradeRegistryNo;
            txtMersisNo.Text = firm.MersisNo;

            // Adresler grid'i
            LoadAddresses();

            // Vergi Kimligi & EU Vergi Alani
            if (txtVatId != null) txtVatId.Text = firm.VatId;
            // EditValue takes the stored category ID directly; null leaves the lookup showing its
            // null text.
            if (cmbCustomerTaxCategory != null) cmbCustomerTaxCategory.EditValue = firm.CustomerTaxCategoryId;

            // Cross-Border Design v3 Faz 4: TaxRegistration grid'i
            if (_taxRegistrations != null && FirmID > 0)
            {
                // Registrations are read ordered by country code and copied into the existing
                // list, so gridTaxRegistrations keeps its binding to the same BindingList.
                using (var ctx = new WelroRex.Data.SuiteDbContext(MainForm.ConnectionString))
                {
                    var regs = ctx.firmTaxRegistrations
                        .Where(r => r.FirmId == FirmID)
                        .OrderBy(r => r.CountryCode)
                        .ToList();
                    _taxRegistrations.Clear();
                    foreach (var r in regs) _taxRegistrations.Add(r);
                }
            }

            // Ticari
            txtCurrencyCode.Text = firm.CurrencyCode;
            // A stored null payment term shows as 0, and SaveRecord writes the spinner value back,
            // so it becomes 0 after the next save.
            spinPaymentTermDays.EditValue = firm.PaymentTermDays ?? 0;
            // The risk box mirrors whether a limit exists: RiskLimit null gives unchecked, 0 and a
            // read-only spinner, while 5000 gives checked, 5000 and an editable one.
            chkRiskControl.Checked = firm.RiskLimit.HasValue;
            spinRiskLimit.EditValue = firm.RiskLimit ?? 0;
            // Set explicitly as well, since CheckedChanged updates ReadOnly only when the checked
            // state actually changes.
            spinRiskLimit.Properties.ReadOnly = !firm.RiskLimit.HasValue;
            chkEFatura.Checked = firm.IsEFaturaUser;
            chkEArsiv.Checked = firm.IsEArsivUser;
            txtEDocumentReceiverAlias.Text = firm.EDocumentReceiverAlias;
            memoDescription.Text = firm.Description;

            // Durum
            toggleSwitchStatus.EditValue = firm.Status;

            // Runs after LoadUdiLookupData, whose cache it uses to turn stored IDs into code and
            // description rows.
            LoadUdiAssignments();
            gridControlUdi.DataSource = _udiItems;
        }

        /// <summary>
        /// Only the firm name is required; a blank or whitespace name shows a warning, focuses the
        /// field and blocks the save.
        /// </summary>
        protected override bool ValidateForm()
        {
            if (string.IsNullOrWhiteSpace(txtFirmName.Text))
            {
                ShowWarning(LanguageManager.T("Form.CariHesap.TitleRequired"));
                txtFirmName.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a new Firm from the controls instead of editing a loaded entity; the ID is set
        /// only for an existing record, and FirmID is then taken from what SaveFirm returns.
        /// </summary>
        protected override bool SaveRecord()
        {
            var firm = new Firm();

            if (FirmID > 0)
                firm.ID = FirmID;

            // Hesap Bilgileri
            firm.Code = txtCode.Text?.Trim();
            firm.Definition = txtFirmName.Text?.Trim();
            firm.ShortName = txtShortName.Text?.Trim();

            // Genel
            firm.ContactPerson = txtContactPerson.Text?.Trim();
            firm.AuthorizedPerson = txtAuthorizedPerson.Text?.Trim();
            firm.AuthorizedTitle = txtAuthorizedTitle.Text?.Trim();

            // İletişim
            firm.Phone1 = txtPhone1.Text?.Trim();
            firm.Phone2 = txtPhone2.Text?.Trim();
            firm.Email = txtEmail.Text?.Trim();
            firm.GSM = txtGsm.Text?.Trim();
            firm.Fax = txtFax.Text?.Trim();
            firm.WebAddress = txtWebAddress.Text?.Trim();

            // Vergi
            firm.TaxOffice = txtTaxOffice.Text?.Trim();
            firm.TaxNumber = txtTaxNumber.Text?.Trim();
            firm.Tckn = txtTckn.Text?.Trim();
            firm.TradeRegistryNo = txtTradeRegistryNo.Text?.Trim();
            firm.MersisNo = txtMersisNo.Text?.Trim();

            // Vergi Kimligi & EU Vergi Alani
            if (txtVatId != null) firm.VatId = txtVatId.Text?.Trim();
            // "as int?" turns any EditValue that is not a boxed int, including null, into null.
            if (cmbCustomerTaxCategory != null) firm.CustomerTaxCategoryId = cmbCustomerTaxCategory.EditValue as int?;

            // Ticari
            firm.CurrencyCode = txtCurrencyCode.Text?.Trim();
            // The spinner value is cast to int; its N00 mask and IsFloatValue false keep it whole
            // in the editor.
            firm.PaymentTermDays = (int)spinPaymentTermDays.Value;
            // An unchecked risk box stores null rather than 0, which LoadData reads back as
            // unchecked.
            firm.RiskLimit = chkRiskControl.Checked ? spinRiskLimit.Value : (decimal?)null;
            firm.IsEFaturaUser = chkEFatura.Checked;
            firm.IsEArsivUser = chkEArsiv.Checked;
            firm.EDocumentReceiverAlias = txtEDocumentReceiverAlias.Text?.Trim();
            firm.Description = memoDescription.Text?.Trim();

            // Durum
            firm.Status = (bool)toggleSwitchStatus.EditValue;
            firm.CompanyId = MainForm.ActiveCompanyId;

            var service = new FirmService(MainForm.ConnectionString);
            // Order matters: SaveFirm must supply the firm's ID before the child saves run,
            // because all three key their rows by FirmID and the address and tax registration
            // saves return early when it is zero or less. Each child save opens its own context
            // and commits separately.
            FirmID = service.SaveFirm(firm);
            SaveAddresses();
            SaveTaxRegistrations();
            SaveUdiAssignments();

            // Returns true whenever no exception escapes; the address and tax registration saves
            // rethrow their errors.
            return true;
        }

        // ── UDI iş mantığı ──

        private void SetupUdiGrid()
        {
            // The code column gets a button editor that opens the select dialog on click or on F3,
            // Return or F4; the description column is read-only because it is filled from the
            // chosen item.
            var repoButton = GridHelper.CreateButtonEditRepository(
                (s, e) => UdiRepoButtonEdit_ButtonClick(s, e),
                (s, e) => UdiRepoButtonEdit_KeyDown(s, e));
            gridControlUdi.RepositoryItems.Add(repoButton);
            colUdiCode.ColumnEdit = repoButton;

            var repoReadOnly = GridHelper.CreateReadOnlyTextRepo();
            gridControlUdi.RepositoryItems.Add(repoReadOnly);
            colUdiDescription.ColumnEdit = repoReadOnly;

            // Hooked on the view so Delete keys in this grid follow the Shift+Delete rule.
            gridViewUdi.KeyDown += UdiGridView_KeyDown;
        }

        /// <summary>
        /// Fills the focused row from the select dialog. GridHelper.EnsureRealRow is called first
        /// with a factory for empty UdiGridItem rows, and the handler returns if the focused row is
        /// still not a UdiGridItem.
        /// </summary>
        private void UdiRepoButtonEdit_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            GridHelper.EnsureRealRow(gridControlUdi, gridViewUdi, _udiItems, i => new UdiGridItem());
            var row = gridViewUdi.GetFocusedRow() as UdiGridItem;
            if (row == null) return;
            // Closes the active editor before the row's fields are overwritten below.
            gridViewUdi.CloseEditor();

            // IDs held by other rows are excluded from the choices, but the current row's own ID
            // is not, so it can be re-picked; e.g. rows holding 4 and 7 with the 7 row focused
            // offer everything except 4.
            var existingIds = _udiItems
                .Where(x => x != row && x.UserDefinedInfoId > 0)
                .Select(x => x.UserDefinedInfoId)
                .ToHashSet();

            var available = _udiLookupList.Where(x => !existingIds.Contains(x.Id)).ToList();
            using (var selectForm = new UdiSelectForm(available, 1))
            {
                // OK with a selection writes ID, code and description into the row, then refreshes
                // and commits it.
                if (selectForm.ShowDialog(this) == DialogResult.OK && selectForm.SelectedItem != null)
                {
                    row.UserDefinedInfoId = selectForm.SelectedItem.Id;
                    row.Code = selectForm.SelectedItem.Code;
                    row.Description = selectForm.SelectedItem.Description;
                    gridViewUdi.RefreshRow(gridViewUdi.FocusedRowHandle);
                    gridViewUdi.UpdateCurrentRow();
                    // Merges the dialog's Items into the cache so entries it knows about stay
                    // available on later opens.
                    SyncUdiLookupList(selectForm.Items);
                }
                else if (row.UserDefinedInfoId == 0)
                {
                    // Cancelling on a row that never got a value removes it, so no empty rows are
                    // left; a row with an earlier pick keeps that value.
                    _udiItems.Remove(row);
                }
            }
        }

        /// <summary>
        /// F3, Return and F4 open the same dialog as the button; the click handler never reads its
        /// event argument, so null is passed.
        /// </summary>
        private void UdiRepoButtonEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F3 || e.KeyCode == Keys.Return || e.KeyCode == Keys.F4)
            {
                UdiRepoButtonEdit_ButtonClick(sender, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Plain Delete is marked handled and suppressed, so it does nothing. Only Shift+Delete
        /// removes the focused row, after pending edits are committed and the user confirms. The
        /// new-item row is ignored.
        /// </summary>
        private void UdiGridView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Delete) return;
            if (!e.Shift) { e.Handled = true; e.SuppressKeyPress = true; return; }

            var view = sender as GridView;
            if (view == null) return;
            view.CloseEditor();
            view.UpdateCurrentRow();
            if (view.FocusedRowHandle == GridControl.NewItemRowHandle) return;
            var row = view.GetFocusedRow() as UdiGridItem;
            if (row == null) return;
            if (!BravatixMessageBox.AskDelete(LanguageManager.T("Common.DeleteRowConfirm"))) return;
            _udiItems.Remove(row);
            e.Handled = true;
        }

        /// <summary>
        /// Caches active, non-deleted entries ordered by code, filtered by the same EntityType
        /// value 1 that the assignment load and save use.
        /// </summary>
        private void LoadUdiLookupData()
        {
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                _udiLookupList = ctx.userDefinedInfos
                    .Where(x => x.EntityType == 1 && !x.IsDeleted && x.IsActive)
                    .OrderBy(x => x.Code)
                    .Select(x => new UdiLookupItem { Id = x.Id, Code = x.Code, Description = x.Description })
                    .ToList();
            }
        }

        /// <summary>
        /// Clears the grid rows, then adds one row for each assignment of this firm whose ID is in
        /// the cache; assigned IDs absent from the cache produce no row.
        /// </summary>
        private void LoadUdiAssignments()
        {
            _udiItems.Clear();
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                var assignedIds = ctx.userDefinedInfoAssignments
                    .Where(x => x.EntityType == 1 && x.EntityId == FirmID)
                    .Select(x => x.UserDefinedInfoId)
                    .ToList();

                foreach (var id in assignedIds)
                {
                    var lookup = _udiLookupList.FirstOrDefault(x => x.Id == id);
                    if (lookup != null)
                        _udiItems.Add(new UdiGridItem { UserDefinedInfoId = lookup.Id, Code = lookup.Code, Description = lookup.Description });
                }
            }
        }

        /// <summary>
        /// Replaces the firm's assignments: stored rows are removed and one row per picked grid
        /// item is added, both committed by a single SaveChanges. Rows with UserDefinedInfoId 0 are
        /// skipped.
        /// </summary>
        private void SaveUdiAssignments()
        {
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                var existing = ctx.userDefinedInfoAssignments
                    .Where(x => x.EntityType == 1 && x.EntityId == FirmID)
                    .ToList();
                ctx.userDefinedInfoAssignments.RemoveRange(existing);

                foreach (var item in _udiItems.Where(x => x.UserDefinedInfoId > 0))
                {
                    ctx.userDefinedInfoAssignments.Add(new UserDefinedInfoAssignment
                    {
                        EntityType = 1,
                        EntityId = FirmID,
                        UserDefinedInfoId = item.UserDefinedInfoId,
                        CreatedDate = System.DateTime.Now
                    });
                }

                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Adds only items whose ID is not yet cached; e.g. cache IDs {3, 5} and dialog items {3,
        /// 5, 8} add just 8.
        /// </summary>
        private void SyncUdiLookupList(List<UdiLookupItem> formItems)
        {
            foreach (var item in formItems)
            {
                if (!_udiLookupList.Any(x => x.Id == item.Id))
                    _udiLookupList.Add(item);
            }
        }

        // ---- Adres alt tablası (Cari Kart Faz 2) ----
        private void SetupAddressGrid()
        {
            // The list is bound as the grid's DataSource here, so rows added later by LoadData or
            // LoadAddresses appear without rebinding.
            _addresses = new BindingList<FirmAddress>();
            try
            {
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // A failed country query falls back to an empty list so the country lookup
                    // still has a data source.
                    _countryList = ctx.countries.OrderBy(c => c.Name).ToList();
                }
            }
            catch { _countryList = new List<Country>(); }

            gridAddresses = new GridControl();
            gridViewAddresses = new GridView();
            gridAddresses.MainView = gridViewAddresses;
            gridAddresses.DataSource = _addresses;

            gridViewAddresses.OptionsView.ShowGroupPanel = false;
            gridViewAddresses.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridViewAddresses.OptionsBehavior.Editable = true;

            // TR modunda Street/BuildingNumber/CountrySubentity/CountryCode gizli, District görünür;
            // diğer modda tam tersi.
            bool isTr = TaxModeHelper.IsTrMode();
            // Columns are cleared and added explicitly so only the listed FirmAddress fields
            // appear, in this order.
            gridViewAddresses.Columns.Clear();

            var colType = gridViewAddresses.Columns.AddVisible("AddressType", LanguageManager.T("Form.CariHesap.Addr.Type"));
            var repo = new RepositoryItemLookUpEdit();
            // The type lookup stores the AddressType value and shows its localized name.
            var typeList = new[]
            {
                new { Value = AddressType.Legal,    Display = LanguageManager.T("Form.CariHesap.Addr.Legal") },
                new { Value = AddressType.Billing,  Display = LanguageManager.T("Form.CariHesap.Addr.Billing") },
                new { Value = AddressType.Shipping, Display = LanguageManager.T("Form.CariHesap.Addr.Shipping") },
                new { Value = AddressType.Branch,   Display = LanguageManager.T("Form.CariHesap.Addr.Branch") }
            };
            repo.DataSource = typeList;
            repo.ValueMember = "Value";
            repo.DisplayMember = "Display";
            repo.ShowHeader = false;
            repo.NullText = "";
            // The dropdown shows only the display name column.
            repo.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Display", LanguageManager.T("Form.CariHesap.Addr.Type")));
            gridAddresses.RepositoryItems.Add(repo);
            colType.ColumnEdit = repo;
            colType.Width = 100;

            var colAddrTitle = gridViewAddresses.Columns.AddVisible("Title", LanguageManager.T("Form.CariHesap.Addr.Title"));
            colAddrTitle.Width = 100;
            var colStreet = gridViewAddresses.Columns.AddVisible("StreetName", LanguageManager.T("Form.CariHesap.Addr.Street"));
            colStreet.Width = 150; colStreet.Visible = !isTr;
            var colBuilding = gridViewAddresses.Columns.AddVisible("BuildingNumber", LanguageManager.T("Form.CariHesap.Addr.BuildingNo"));
            colBuilding.Width = 50; colBuilding.Visible = !isTr;
            // In TR mode the address line uses the general address caption and a 250-pixel width;
            // otherwise it is a narrower 120-pixel column beside street and building number.
            gridViewAddresses.Columns.AddVisible("AddressLine",
                isTr ? LanguageManager.T("Form.CariHesap.Address") : LanguageManager.T("Form.CariHesap.Addr.AddressLine")).Width = isTr ? 250 : 120;
            var colDistrict = gridViewAddresses.Columns.AddVisible("District", LanguageManager.T("Form.CariHesap.Addr.District"));
            colDistrict.Width = 80; colDistrict.Visible = isTr;
            gridViewAddresses.Columns.AddVisible("CityName", LanguageManager.T("Form.CariHesap.Addr.City")).Width = 80;
            gridViewAddresses.Columns.AddVisible("PostalCode", LanguageManager.T("Form.CariHesap.Addr.PostalCode")).Width = 60;
            var colSubentity = gridViewAddresses.Columns.AddVisible("CountrySubentity", LanguageManager.T("Form.CariHesap.Addr.Subentity"));
            colSubentity.Width = 80; colSubentity.Visible = !isTr;

            // The country column stores Code and shows Name from _countryList.
            var colCountry = gridViewAddresses.Columns.AddVisible("CountryCode", LanguageManager.T("Form.CariHesap.Addr.Country"));
            var repoCountry = new RepositoryItemLookUpEdit();
            repoCountry.DataSource = _countryList;
            repoCountry.ValueMember = "Code";
            repoCountry.DisplayMember = "Name";
            repoCountry.ShowHeader = false;
            repoCountry.NullText = "";
            // The dropdown lists code (40 wide) and name, and BestFitResizePopup sizes the popup
            // to fit them.
            repoCountry.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Code", LanguageManager.T("Common.Code"), 40));
            repoCountry.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name", LanguageManager.T("Common.Description")));
            repoCountry.BestFitMode = DevExpress.XtraEditors.Controls.BestFitMode.BestFitResizePopup;
            gridAddresses.RepositoryItems.Add(repoCountry);
            colCountry.ColumnEdit = repoCountry;
            colCountry.Width = 80; colCountry.Visible = !isTr;

            gridViewAddresses.Columns.AddVisible("IsDefault", LanguageManager.T("Form.CariHesap.Addr.Default")).Width = 50;

            gridViewAddresses.KeyDown += AddressGridView_KeyDown;
            // New rows start as Legal, active and not default. In TR mode they also get
            // CountryCode "TR", because the country column is hidden there and cannot be picked.
            gridViewAddresses.InitNewRow += (s, e) =>
            {
                var v = s as GridView;
                v.SetRowCellValue(e.RowHandle, "AddressType", AddressType.Legal);
                v.SetRowCellValue(e.RowHandle, "Status", true);
                v.SetRowCellValue(e.RowHandle, "IsDefault", false);

                // Ülke kodu: TR modunda otomatik TR; diğer modda kullanıcı LookUpEdit'ten seçer.
                if (TaxModeHelper.IsTrMode())
                    v.SetRowCellValue(e.RowHandle, "CountryCode", "TR");
            };

            // The grid is kept between 180 and 400 pixels high and placed in the empty
            // layoutGroupAddress from InitializeComponent; the control joins layoutControlFinance
            // before its item joins the group.
            var layoutItem = new LayoutControlItem { Control = gridAddresses, TextVisible = false };
            layoutItem.SizeConstraintsType = SizeConstraintsType.Custom;
            layoutItem.MinSize = new Size(0, 180);
            layoutItem.MaxSize = new Size(0, 400);
            layoutControlFinance.Controls.Add(gridAddresses);
            layoutGroupAddress.AddItem(layoutItem);
        }

        /// <summary>
        /// Same Shift+Delete rule as UdiGridView_KeyDown, applied to _addresses.
        /// </summary>
        private void AddressGridView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Delete) return;
            if (!e.Shift) { e.Handled = true; e.SuppressKeyPress = true; return; }
            var view = sender as GridView;
            if (view == null) return;
            view.CloseEditor();
            view.UpdateCurrentRow();
            if (view.FocusedRowHandle == GridControl.NewItemRowHandle) return;
            var row = view.GetFocusedRow() as FirmAddress;
            if (row == null) return;
            if (!BravatixMessageBox.AskDelete(WelroRex.Localization.LanguageManager.T("Common.DeleteRowConfirm"))) return;
            _addresses.Remove(row);
            e.Handled = true;
        }

        /// <summary>
        /// A new record leaves the list empty. Existing addresses are ordered by type, with the
        /// default address first within each type.
        /// </summary>
        private void LoadAddresses()
        {
            _addresses.Clear();
            if (FirmID <= 0) return;

            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                foreach (var a in ctx.firmAddresses.Where(a => a.FirmId == FirmID)
                                                    .OrderBy(a => a.AddressType)
                                                    .ThenByDescending(a => a.IsDefault)
                                                    .ToList())
                {
                    _addresses.Add(a);
                }
            }
        }

        /// <summary>
        /// Commits the grid's pending edit, then replaces the firm's stored addresses with one
        /// SaveChanges. Rows are copied into new FirmAddress entities with trimmed text, this
        /// FirmID and the active company ID. Errors are logged by AppErrorHandler.HandleSilent and
        /// rethrown, so SaveRecord fails too.
        /// </summary>
        private void SaveAddresses()
        {
            if (_addresses == null || FirmID <= 0) return;
            try
            {
                gridViewAddresses.CloseEditor();
                gridViewAddresses.UpdateCurrentRow();
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var existing = ctx.firmAddresses.Where(a => a.FirmId == FirmID).ToList();
                    ctx.firmAddresses.RemoveRange(existing);

                    foreach (var a in _addresses)
                    {
                        // A row is skipped when city, street, address line and district are all
                        // blank; e.g. a row holding only a title and postal code is not saved.
                        if (string.IsNullOrWhiteSpace(a.CityName) && string.IsNullOrWhiteSpace(a.StreetName)
                            && string.IsNullOrWhiteSpace(a.AddressLine) && string.IsNullOrWhiteSpace(a.District))
                            continue;

                        ctx.firmAddresses.Add(new FirmAddress
                        {
                            FirmId = FirmID,
                            AddressType = a.AddressType,
                            Title = a.Title?.Trim(),
                            StreetName = a.StreetName?.Trim(),
                            BuildingNumber = a.BuildingNumber?.Trim(),
                            AddressLine = a.AddressLine?.Trim(),
                            District = a.District?.Trim(),
                            CityName = a.CityName?.Trim(),
                            PostalCode = a.PostalCode?.Trim(),
                            CountrySubentity = a.CountrySubentity?.Trim(),
                            CountryCode = a.CountryCode?.Trim(),
                            IsDefault = a.IsDefault,
                            Status = a.Status,
                            CompanyId = MainForm.ActiveCompanyId
                        });
                    }
                    ctx.SaveChanges();
                }
            }
            catch (Exception ex) { AppErrorHandler.HandleSilent(ex, "SaveAddresses"); throw; }
        }

        /// <summary>
        /// Keeps the limit editable only while the box is checked; unchecking also resets it to 0,
        /// in line with the null that SaveRecord stores for an unchecked box.
        /// </summary>
        private void chkRiskControl_CheckedChanged(object sender, EventArgs e)
        {
            spinRiskLimit.Properties.ReadOnly = !chkRiskControl.Checked;
            if (!chkRiskControl.Checked)
                spinRiskLimit.EditValue = 0m;
        }

        // ===== EU Fatura Faz 1 — VAT ID + TaxCategory + TaxRegistration alanları =====
        private void SetupEuTaxFields()
        {
            // MaxLength 20 caps the VAT ID, and NullText shows a sample format while the field is
            // empty.
            txtVatId = new TextEdit();
            txtVatId.Properties.MaxLength = 20;
            txtVatId.Properties.NullText = "ör. DE123456789";

            // Categories are ordered by ID, shown by Name and stored by ID; if the query throws,
            // the lookup stays without a data source and shows nothing to pick.
            cmbCustomerTaxCategory = new LookUpEdit();
            try
            {
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var cats = ctx.customerTaxCategories.OrderBy(c => c.ID).ToList();
                    cmbCustomerTaxCategory.Properties.DataSource = cats;
                    cmbCustomerTaxCategory.Properties.DisplayMember = "Name";
                    cmbCustomerTaxCategory.Properties.ValueMember = "ID";
                    // Sütun başlığı gizli
                    cmbCustomerTaxCategory.Properties.ShowHeader = false;
                    cmbCustomerTaxCategory.Properties.NullText = "(Otomatik Algıla)";
                    cmbCustomerTaxCategory.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name", "Kategori"));
                }
            }
            catch { /* DB hazır değilse edit boş kalır */ }

            // The editors join layoutControlFinance's controls before their layout items are added
            // to its root group.
            layoutControlFinance.Controls.Add(txtVatId);
            layoutControlFinance.Controls.Add(cmbCustomerTaxCategory);

            layoutItemVatId = new LayoutControlItem
            {
                Control = txtVatId,
                Text = "KDV Kimlik No (VAT ID)",
                TextSize = new Size(80, 13)
            };
            layoutItemCustomerTaxCategory = new LayoutControlItem
            {
                Control = cmbCustomerTaxCategory,
                Text = "Vergi Kategorisi",
                TextSize = new Size(80, 13)
            };

            var rootFinance = layoutControlFinance.Root;
            rootFinance.AddItem(layoutItemVatId);
            rootFinance.AddItem(layoutItemCustomerTaxCategory);

            // Cross-Border Design v3 Faz 4: TaxRegistration sub-grid
            _taxRegistrations = new BindingList<FirmTaxRegistration>();
            // The tax registration grid follows the address grid's pattern: bound to a list
            // created here, with the new-item row at the bottom and editable cells.
            gridTaxRegistrations = new GridControl();
            gridViewTaxRegistrations = new GridView();
            gridTaxRegistrations.MainView = gridViewTaxRegistrations;
            gridTaxRegistrations.DataSource = _taxRegistrations;
            gridTaxRegistrations.Height = 150;

            gridViewTaxRegistrations.OptionsView.ShowGroupPanel = false;
            gridViewTaxRegistrations.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridViewTaxRegistrations.OptionsBehavior.Editable = true;

            // Kolonlar açıkça ekleniyor (Id/CreatedDate görünmesin)
            gridViewTaxRegistrations.Columns.Clear();
            gridViewTaxRegistrations.Columns.AddVisible("CountryCode",
                WelroRex.Localization.LanguageManager.T("Form.CariHesap.TaxReg.CountryCode"));
            gridViewTaxRegistrations.Columns.AddVisible("VatId",
                WelroRex.Localization.LanguageManager.T("Form.CariHesap.TaxReg.VatId"));
            gridViewTaxRegistrations.Columns.AddVisible("TaxNumber",
                WelroRex.Localization.LanguageManager.T("Form.CariHesap.TaxReg.TaxNumber"));
            gridViewTaxRegistrations.Columns.AddVisible("ValidFrom",
                WelroRex.Localization.LanguageManager.T("Form.CariHesap.TaxReg.ValidFrom"));
            gridViewTaxRegistrations.Columns.AddVisible("IsActive",
                WelroRex.Localization.LanguageManager.T("Form.CariHesap.TaxReg.IsActive"));

            // Same Shift+Delete rule as the other two grids.
            gridViewTaxRegistrations.KeyDown += TaxRegistrationsGridView_KeyDown;

            // Layout — çerçeveli grup + başlık
            var layoutGroupTaxReg = new DevExpress.XtraLayout.LayoutControlGroup
            {
                Text = WelroRex.Localization.LanguageManager.T("Form.CariHesap.TaxRegistrationsGroup"),
                Padding = new DevExpress.XtraLayout.Utils.Padding(4, 4, 4, 4)
            };
            // The grid is kept between 180 and 300 pixels high; the framed group joins the root
            // before the grid's item joins the group.
            var layoutItemTaxReg = new LayoutControlItem { Control = gridTaxRegistrations, TextVisible = false };
            layoutItemTaxReg.SizeConstraintsType = SizeConstraintsType.Custom;
            layoutItemTaxReg.MinSize = new Size(0, 180);
            layoutItemTaxReg.MaxSize = new Size(0, 300);
            layoutControlFinance.Controls.Add(gridTaxRegistrations);
            rootFinance.AddItem(layoutGroupTaxReg);
            layoutGroupTaxReg.AddItem(layoutItemTaxReg);
        }

        /// <summary>
        /// Same Shift+Delete rule as UdiGridView_KeyDown, applied to _taxRegistrations.
        /// </summary>
        private void TaxRegistrationsGridView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Delete) return;
            if (!e.Shift) { e.Handled = true; e.SuppressKeyPress = true; return; }
            var view = sender as GridView;
            if (view == null) return;
            view.CloseEditor();
            view.UpdateCurrentRow();
            if (view.FocusedRowHandle == GridControl.NewItemRowHandle) return;
            var row = view.GetFocusedRow() as FirmTaxRegistration;
            if (row == null) return;
            if (!BravatixMessageBox.AskDelete(LanguageManager.T("Common.DeleteRowConfirm"))) return;
            _taxRegistrations.Remove(row);
            e.Handled = true;
        }

        /// <summary>
        /// Same replace pattern as SaveAddresses. Rows with a blank CountryCode are skipped, and
        /// the code is trimmed and upper-cased, e.g. " de " becomes "DE". Errors are logged and
        /// rethrown.
        /// </summary>
        private void SaveTaxRegistrations()
        {
            if (_taxRegistrations == null || FirmID <= 0) return;
            try
            {
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Bulk replace — eski kayıtları sil, yenileri ekle
                    var existing = ctx.firmTaxRegistrations.Where(r => r.FirmId == FirmID).ToList();
                    ctx.firmTaxRegistrations.RemoveRange(existing);
                    foreach (var r in _taxRegistrations)
                    {
                        if (string.IsNullOrWhiteSpace(r.CountryCode)) continue;
                        ctx.firmTaxRegistrations.Add(new FirmTaxRegistration
                        {
                            FirmId = FirmID,
                            CountryCode = r.CountryCode.Trim().ToUpperInvariant(),
                            VatId = r.VatId?.Trim(),
                            TaxNumber = r.TaxNumber?.Trim(),
                            ValidFrom = r.ValidFrom,
                            IsActive = r.IsActive
                        });
                    }
                    ctx.SaveChanges();
                }
            }
            catch (Exception ex) { AppErrorHandler.HandleSilent(ex, "SaveTaxRegistrations"); throw; }
        }

        /// <summary>
        /// Disposes the components container when present, then lets the base form dispose the
        /// rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Every control is created first, then BeginInit and SuspendLayout hold updates while
        /// properties are set, and the matching EndInit and ResumeLayout calls at the end apply
        /// them. The header is docked to the top and the tab control fills the rest. The address
        /// group is left empty here and filled by SetupAddressGrid.
        /// </summary>
        private void InitializeComponent()
        {
            tabControlMain = new XtraTabControl();
            tabGeneral = new XtraTabPage();
            tabContact = new XtraTabPage();
            tabFinanceAddress = new XtraTabPage();
            tabCommercial = new XtraTabPage();
            tabUserDefinedInfo = new XtraTabPage();
            gridControlUdi = new GridControl();
            gridViewUdi = new GridView();
            colUdiCode = new GridColumn();
            colUdiDescription = new GridColumn();
            txtCode = new TextEdit();
            txtFirmName = new TextEdit();
            toggleSwitchStatus = new ToggleSwitch();
            txtShortName = new TextEdit();
            txtContactPerson = new TextEdit();
            txtAuthorizedPerson = new TextEdit();
            txtAuthorizedTitle = new TextEdit();
            txtPhone1 = new TextEdit();
            txtPhone2 = new TextEdit();
            txtGsm = new TextEdit();
            txtFax = new TextEdit();
            txtEmail = new TextEdit();
            txtWebAddress = new TextEdit();
            txtTaxOffice = new TextEdit();
            txtTaxNumber = new TextEdit();
            txtTckn = new TextEdit();
            txtTradeRegistryNo = new TextEdit();
            txtMersisNo = new TextEdit();
            txtCurrencyCode = new TextEdit();
            spinPaymentTermDays = new SpinEdit();
            spinRiskLimit = new SpinEdit();
            chkRiskControl = new CheckEdit();
            chkEFatura = new CheckEdit();
            chkEArsiv = new CheckEdit();
            txtEDocumentReceiverAlias = new TextEdit();
            memoDescription = new MemoEdit();
            layoutControlHeader = new LayoutControl();
            lcgHeaderRoot = new LayoutControlGroup();
            layoutItemCode = new LayoutControlItem();
            layoutItemFirmName = new LayoutControlItem();
            layoutItemStatus = new LayoutControlItem();
            layoutControlGeneral = new LayoutControl();
            lcgGeneralRoot = new LayoutControlGroup();
            layoutItemContactPerson = new LayoutControlItem();
            layoutItemAuthorizedPerson = new LayoutControlItem();
            layoutItemAuthorizedTitle = new LayoutControlItem();
            layoutItemShortName = new LayoutControlItem();
            emptySpaceGeneral = new EmptySpaceItem();
            layoutControlContact = new LayoutControl();
            lcgContactRoot = new LayoutControlGroup();
            layoutItemPhone1 = new LayoutControlItem();
            layoutItemPhone2 = new LayoutControlItem();
            layoutItemGsm = new LayoutControlItem();
            layoutItemFax = new LayoutControlItem();
            layoutItemEmail = new LayoutControlItem();
            layoutItemWeb = new LayoutControlItem();
            emptySpaceContact = new EmptySpaceItem();
            layoutControlFinance = new LayoutControl();
            lcgFinanceRoot = new LayoutControlGroup();
            layoutGroupTax = new LayoutControlGroup();
            layoutItemTaxOffice = new LayoutControlItem();
            layoutItemTaxNumber = new LayoutControlItem();
            layoutItemTckn = new LayoutControlItem();
            layoutItemTradeRegistryNo = new LayoutControlItem();
            layoutItemMersisNo = new LayoutControlItem();
            layoutGroupAddress = new LayoutControlGroup();
            layoutControlCommercial = new LayoutControl();
            lcgCommercialRoot = new LayoutControlGroup();
            layoutItemCurrency = new LayoutControlItem();
            layoutItemPaymentTerm = new LayoutControlItem();
            layoutItemRiskControl = new LayoutControlItem();
            layoutItemRiskLimit = new LayoutControlItem();
            layoutItemEFatura = new LayoutControlItem();
            layoutItemEArsiv = new LayoutControlItem();
            layoutItemEDocAlias = new LayoutControlItem();
            layoutItemDescription = new LayoutControlItem();
            ((ISupportInitialize)tabControlMain).BeginInit();
            tabControlMain.SuspendLayout();
            ((ISupportInitialize)txtCode.Properties).BeginInit();
            ((ISupportInitialize)txtFirmName.Properties).BeginInit();
            ((ISupportInitialize)toggleSwitchStatus.Properties).BeginInit();
            ((ISupportInitialize)txtShortName.Properties).BeginInit();
            ((ISupportInitialize)txtContactPerson.Properties).BeginInit();
            ((ISupportInitialize)txtAuthorizedPerson.Properties).BeginInit();
            ((ISupportInitialize)txtAuthorizedTitle.Properties).BeginInit();
            ((ISupportInitialize)txtPhone1.Properties).BeginInit();
            ((ISupportInitialize)txtPhone2.Properties).BeginInit();
            ((ISupportInitialize)txtGsm.Properties).BeginInit();
            ((ISupportInitialize)txtFax.Properties).BeginInit();
            ((ISupportInitialize)txtEmail.Properties).BeginInit();
            ((ISupportInitialize)txtWebAddress.Properties).BeginInit();
            ((ISupportInitialize)txtTaxOffice.Properties).BeginInit();
            ((ISupportInitialize)txtTaxNumber.Properties).BeginInit();
            ((ISupportInitialize)txtTckn.Properties).BeginInit();
            ((ISupportInitialize)txtTradeRegistryNo.Properties).BeginInit();
            ((ISupportInitialize)txtMersisNo.Properties).BeginInit();
            ((ISupportInitialize)txtCurrencyCode.Properties).BeginInit();
            ((ISupportInitialize)spinPaymentTermDays.Properties).BeginInit();
            ((ISupportInitialize)spinRiskLimit.Properties).BeginInit();
            ((ISupportInitialize)chkRiskControl.Properties).BeginInit();
            ((ISupportInitialize)chkEFatura.Properties).BeginInit();
            ((ISupportInitialize)chkEArsiv.Properties).BeginInit();
            ((ISupportInitialize)txtEDocumentReceiverAlias.Properties).BeginInit();
            ((ISupportInitialize)memoDescription.Properties).BeginInit();
            ((ISupportInitialize)gridControlUdi).BeginInit();
            ((ISupportInitialize)gridViewUdi).BeginInit();
            ((ISupportInitialize)layoutControlHeader).BeginInit();
            layoutControlHeader.SuspendLayout();
            ((ISupportInitialize)lcgHeaderRoot).BeginInit();
            ((ISupportInitialize)layoutItemCode).BeginInit();
            ((ISupportInitialize)layoutItemFirmName).BeginInit();
            ((ISupportInitialize)layoutItemStatus).BeginInit();
            ((ISupportInitialize)layoutControlGeneral).BeginInit();
            layoutControlGeneral.SuspendLayout();
            ((ISupportInitialize)lcgGeneralRoot).BeginInit();
            ((ISupportInitialize)layoutItemContactPerson).BeginInit();
            ((ISupportInitialize)layoutItemAuthorizedPerson).BeginInit();
            ((ISupportInitialize)layoutItemAuthorizedTitle).BeginInit();
            ((ISupportInitialize)layoutItemShortName).BeginInit();
            ((ISupportInitialize)emptySpaceGeneral).BeginInit();
            ((ISupportInitialize)layoutControlContact).BeginInit();
            layoutControlContact.SuspendLayout();
            ((ISupportInitialize)lcgContactRoot).BeginInit();
            ((ISupportInitialize)layoutItemPhone1).BeginInit();
            ((ISupportInitialize)layoutItemPhone2).BeginInit();
            ((ISupportInitialize)layoutItemGsm).BeginInit();
            ((ISupportInitialize)layoutItemFax).BeginInit();
            ((ISupportInitialize)layoutItemEmail).BeginInit();
            ((ISupportInitialize)layoutItemWeb).BeginInit();
            ((ISupportInitialize)emptySpaceContact).BeginInit();
            ((ISupportInitialize)layoutControlFinance).BeginInit();
            layoutControlFinance.SuspendLayout();
            ((ISupportInitialize)lcgFinanceRoot).BeginInit();
            ((ISupportInitialize)layoutGroupTax).BeginInit();
            ((ISupportInitialize)layoutItemTaxOffice).BeginInit();
            ((ISupportInitialize)layoutItemTaxNumber).BeginInit();
            ((ISupportInitialize)layoutItemTckn).BeginInit();
            ((ISupportInitialize)layoutItemTradeRegistryNo).BeginInit();
            ((ISupportInitialize)layoutItemMersisNo).BeginInit();
            ((ISupportInitialize)layoutGroupAddress).BeginInit();
            ((ISupportInitialize)layoutControlCommercial).BeginInit();
            layoutControlCommercial.SuspendLayout();
            ((ISupportInitialize)lcgCommercialRoot).BeginInit();
            ((ISupportInitialize)layoutItemCurrency).BeginInit();
            ((ISupportInitialize)layoutItemPaymentTerm).BeginInit();
            ((ISupportInitialize)layoutItemRiskControl).BeginInit();
            ((ISupportInitialize)layoutItemRiskLimit).BeginInit();
            ((ISupportInitialize)layoutItemEFatura).BeginInit();
            ((ISupportInitialize)layoutItemEArsiv).BeginInit();
            ((ISupportInitialize)layoutItemEDocAlias).BeginInit();
            ((ISupportInitialize)layoutItemDescription).BeginInit();
            SuspendLayout();
            //
            // editors
            //
            txtCode.Name = "txtCode";
            txtCode.TabIndex = 0;
            txtFirmName.Name = "txtFirmName";
            txtFirmName.TabIndex = 1;
            toggleSwitchStatus.EditValue = true;
            toggleSwitchStatus.Name = "toggleSwitchStatus";
            toggleSwitchStatus.Properties.OffText = "Kullanım Dışı";
            toggleSwitchStatus.Properties.OnText = "Kullanımda";
            toggleSwitchStatus.TabIndex = 2;
            txtContactPerson.Name = "txtContactPerson";
            txtContactPerson.TabIndex = 3;
            txtAuthorizedPerson.Name = "txtAuthorizedPerson";
            txtAuthorizedPerson.TabIndex = 4;
            txtAuthorizedTitle.Name = "txtAuthorizedTitle";
            txtAuthorizedTitle.TabIndex = 5;
            txtShortName.Name = "txtShortName";
            txtShortName.TabIndex = 6;
            txtPhone1.Name = "txtPhone1";
            txtPhone1.TabIndex = 0;
            txtPhone2.Name = "txtPhone2";
            txtPhone2.TabIndex = 1;
            txtGsm.Name = "txtGsm";
            txtGsm.TabIndex = 2;
            txtFax.Name = "txtFax";
            txtFax.TabIndex = 3;
            txtEmail.Name = "txtEmail";
            txtEmail.TabIndex = 4;
            txtWebAddress.Name = "txtWebAddress";
            txtWebAddress.TabIndex = 5;
            txtTaxOffice.Name = "txtTaxOffice";
            txtTaxOffice.TabIndex = 0;
            txtTaxNumber.Name = "txtTaxNumber";
            txtTaxNumber.TabIndex = 1;
            txtTckn.Name = "txtTckn";
            txtTckn.TabIndex = 2;
            txtTradeRegistryNo.Name = "txtTradeRegistryNo";
            txtTradeRegistryNo.TabIndex = 3;
            txtMersisNo.Name = "txtMersisNo";
            txtMersisNo.TabIndex = 4;
            txtCurrencyCode.Name = "txtCurrencyCode";
            txtCurrencyCode.TabIndex = 0;
            spinPaymentTermDays.EditValue = new decimal(new int[] { 0, 0, 0, 0 });
            spinPaymentTermDays.Name = "spinPaymentTermDays";
            spinPaymentTermDays.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            spinPaymentTermDays.Properties.IsFloatValue = false;
            spinPaymentTermDays.Properties.MaskSettings.Set("mask", "N00");
            spinPaymentTermDays.TabIndex = 1;
            spinRiskLimit.EditValue = new decimal(new int[] { 0, 0, 0, 0 });
            spinRiskLimit.Name = "spinRiskLimit";
            spinRiskLimit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            spinRiskLimit.Properties.MaskSettings.Set("mask", "n2");
            spinRiskLimit.Properties.ReadOnly = true;
            spinRiskLimit.TabIndex = 2;
            chkRiskControl.Name = "chkRiskControl";
            chkRiskControl.Properties.Caption = "Risk Kontrolü";
            chkRiskControl.TabIndex = 3;
            chkRiskControl.CheckedChanged += chkRiskControl_CheckedChanged;
            chkEFatura.Name = "chkEFatura";
            chkEFatura.Properties.Caption = "E-Fatura Mükellefi";
            chkEFatura.TabIndex = 3;
            chkEArsiv.Name = "chkEArsiv";
            chkEArsiv.Properties.Caption = "E-Arşiv Kullanıcısı";
            chkEArsiv.TabIndex = 4;
            txtEDocumentReceiverAlias.Name = "txtEDocumentReceiverAlias";
            txtEDocumentReceiverAlias.TabIndex = 6;
            memoDescription.Name = "memoDescription";
            memoDescription.TabIndex = 7;
            //
            // layoutControlHeader
            //
            layoutControlHeader.Controls.Add(txtCode);
            layoutControlHeader.Controls.Add(txtFirmName);
            layoutControlHeader.Controls.Add(toggleSwitchStatus);
            layoutControlHeader.Dock = DockStyle.Top;
            layoutControlHeader.Location = new Point(0, 0);
            layoutControlHeader.Name = "layoutControlHeader";
            layoutControlHeader.Root = lcgHeaderRoot;
            layoutControlHeader.Size = new Size(920, 80);
            layoutControlHeader.TabIndex = 1;
            lcgHeaderRoot.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            lcgHeaderRoot.GroupBordersVisible = false;
            lcgHeaderRoot.Items.AddRange(new BaseLayoutItem[] { layoutItemCode, layoutItemFirmName, layoutItemStatus });
            lcgHeaderRoot.Name = "Root";
            lcgHeaderRoot.Padding = new DevExpress.XtraLayout.Utils.Padding(10, 10, 10, 10);
            lcgHeaderRoot.Size = new Size(920, 80);
            lcgHeaderRoot.TextVisible = false;
            layoutItemCode.Control = txtCode;
            layoutItemCode.Location = new Point(0, 0);
            layoutItemCode.Name = "layoutItemCode";
            layoutItemCode.Size = new Size(450, 26);
            layoutItemCode.Text = "Cari Kodu";
            layoutItemCode.TextSize = new Size(80, 13);
            layoutItemFirmName.Control = txtFirmName;
            layoutItemFirmName.Location = new Point(0, 26);
            layoutItemFirmName.Name = "layoutItemFirmName";
            layoutItemFirmName.Size = new Size(700, 26);
            layoutItemFirmName.Text = "Ünvan";
            layoutItemFirmName.TextSize = new Size(80, 13);
            layoutItemStatus.Control = toggleSwitchStatus;
            layoutItemStatus.Location = new Point(700, 26);
            layoutItemStatus.Name = "layoutItemStatus";
            layoutItemStatus.Size = new Size(200, 26);
            layoutItemStatus.Text = "Durum";
            layoutItemStatus.TextSize = new Size(80, 13);
            //
            // tabControlMain
            //
            tabControlMain.Dock = DockStyle.Fill;
            tabControlMain.Location = new Point(0, 80);
            tabControlMain.Name = "tabControlMain";
            tabControlMain.SelectedTabPage = tabGeneral;
            tabControlMain.Size = new Size(920, 373);
            tabControlMain.TabIndex = 6;
            tabControlMain.TabPages.AddRange(new XtraTabPage[] { tabGeneral, tabContact, tabFinanceAddress, tabCommercial, tabUserDefinedInfo });
            //
            // tabGeneral
            //
            tabGeneral.Controls.Add(layoutControlGeneral);
            tabGeneral.Name = "tabGeneral";
            tabGeneral.Size = new Size(918, 348);
            tabGeneral.Text = "Genel";
            layoutControlGeneral.Controls.Add(txtContactPerson);
            layoutControlGeneral.Controls.Add(txtAuthorizedPerson);
            layoutControlGeneral.Controls.Add(txtAuthorizedTitle);
            layoutControlGeneral.Controls.Add(txtShortName);
            layoutControlGeneral.Dock = DockStyle.Fill;
            layoutControlGeneral.Location = new Point(0, 0);
            layoutControlGeneral.Name = "layoutControlGeneral";
            layoutControlGeneral.Root = lcgGeneralRoot;
            layoutControlGeneral.Size = new Size(918, 348);
            layoutControlGeneral.TabIndex = 0;
            lcgGeneralRoot.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            lcgGeneralRoot.GroupBordersVisible = false;
            lcgGeneralRoot.Items.AddRange(new BaseLayoutItem[] { layoutItemContactPerson, layoutItemAuthorizedPerson, layoutItemAuthorizedTitle, layoutItemShortName, emptySpaceGeneral });
            lcgGeneralRoot.Name = "Root";
            lcgGeneralRoot.Size = new Size(918, 348);
            lcgGeneralRoot.TextVisible = false;
            layoutItemContactPerson.Control = txtContactPerson;
            layoutItemContactPerson.Location = new Point(0, 0);
            layoutItemContactPerson.Name = "layoutItemContactPerson";
            layoutItemContactPerson.Size = new Size(898, 26);
            layoutItemContactPerson.Text = "İlgili Kişi";
            layoutItemContactPerson.TextSize = new Size(80, 13);
            layoutItemAuthorizedPerson.Control = txtAuthorizedPerson;
            layoutItemAuthorizedPerson.Location = new Point(0, 26);
            layoutItemAuthorizedPerson.Name = "layoutItemAuthorizedPerson";
            layoutItemAuthorizedPerson.Size = new Size(898, 26);
            layoutItemAuthorizedPerson.Text = "Yetkili";
            layoutItemAuthorizedPerson.TextSize = new Size(80, 13);
            layoutItemAuthorizedTitle.Control = txtAuthorizedTitle;
            layoutItemAuthorizedTitle.Location = new Point(0, 52);
            layoutItemAuthorizedTitle.Name = "layoutItemAuthorizedTitle";
            layoutItemAuthorizedTitle.Size = new Size(898, 26);
            layoutItemAuthorizedTitle.Text = "Yetkili Görevi";
            layoutItemAuthorizedTitle.TextSize = new Size(80, 13);
            layoutItemShortName.Control = txtShortName;
            layoutItemShortName.Location = new Point(0, 78);
            layoutItemShortName.Name = "layoutItemShortName";
            layoutItemShortName.Size = new Size(898, 26);
            layoutItemShortName.Text = "Kısa Ad";
            layoutItemShortName.TextSize = new Size(80, 13);
            emptySpaceGeneral.AllowHotTrack = false;
            emptySpaceGeneral.Location = new Point(0, 104);
            emptySpaceGeneral.Name = "emptySpaceGeneral";
            emptySpaceGeneral.Size = new Size(898, 224);
            emptySpaceGeneral.TextSize = new Size(0, 0);
            //
            // tabContact
            //
            tabContact.Controls.Add(layoutControlContact);
            tabContact.Name = "tabContact";
            tabContact.Size = new Size(918, 348);
            tabContact.Text = "İletişim";
            layoutControlContact.Controls.Add(txtPhone1);
            layoutControlContact.Controls.Add(txtPhone2);
            layoutControlContact.Controls.Add(txtGsm);
            layoutControlContact.Controls.Add(txtFax);
            layoutControlContact.Controls.Add(txtEmail);
            layoutControlContact.Controls.Add(txtWebAddress);
            layoutControlContact.Dock = DockStyle.Fill;
            layoutControlContact.Location = new Point(0, 0);
            layoutControlContact.Name = "layoutControlContact";
            layoutControlContact.Root = lcgContactRoot;
            layoutControlContact.Size = new Size(918, 348);
            layoutControlContact.TabIndex = 0;
            lcgContactRoot.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            lcgContactRoot.GroupBordersVisible = false;
            lcgContactRoot.Items.AddRange(new BaseLayoutItem[] { layoutItemPhone1, layoutItemPhone2, layoutItemGsm, layoutItemFax, layoutItemEmail, layoutItemWeb, emptySpaceContact });
            lcgContactRoot.Name = "Root";
            lcgContactRoot.Size = new Size(918, 348);
            lcgContactRoot.TextVisible = false;
            layoutItemPhone1.Control = txtPhone1;
            layoutItemPhone1.Location = new Point(0, 0);
            layoutItemPhone1.Name = "layoutItemPhone1";
            layoutItemPhone1.Size = new Size(898, 26);
            layoutItemPhone1.Text = "Telefon 1";
            layoutItemPhone1.TextSize = new Size(80, 13);
            layoutItemPhone2.Control = txtPhone2;
            layoutItemPhone2.Location = new Point(0, 26);
            layoutItemPhone2.Name = "layoutItemPhone2";
            layoutItemPhone2.Size = new Size(898, 26);
            layoutItemPhone2.Text = "Telefon 2";
            layoutItemPhone2.TextSize = new Size(80, 13);
            layoutItemGsm.Control = txtGsm;
            layoutItemGsm.Location = new Point(0, 52);
            layoutItemGsm.Name = "layoutItemGsm";
            layoutItemGsm.Size = new Size(898, 26);
            layoutItemGsm.Text = "Telefon";
            layoutItemGsm.TextSize = new Size(80, 13);
            layoutItemFax.Control = txtFax;
            layoutItemFax.Location = new Point(0, 78);
            layoutItemFax.Name = "layoutItemFax";
            layoutItemFax.Size = new Size(898, 26);
            layoutItemFax.Text = "Fax";
            layoutItemFax.TextSize = new Size(80, 13);
            layoutItemEmail.Control = txtEmail;
            layoutItemEmail.Location = new Point(0, 104);
            layoutItemEmail.Name = "layoutItemEmail";
            layoutItemEmail.Size = new Size(898, 26);
            layoutItemEmail.Text = "E-Mail";
            layoutItemEmail.TextSize = new Size(80, 13);
            layoutItemWeb.Control = txtWebAddress;
            layoutItemWeb.Location = new Point(0, 130);
            layoutItemWeb.Name = "layoutItemWeb";
            layoutItemWeb.Size = new Size(898, 26);
            layoutItemWeb.Text = "Web";
            layoutItemWeb.TextSize = new Size(80, 13);
            emptySpaceContact.AllowHotTrack = false;
            emptySpaceContact.Location = new Point(0, 156);
            emptySpaceContact.Name = "emptySpaceContact";
            emptySpaceContact.Size = new Size(898, 172);
            emptySpaceContact.TextSize = new Size(0, 0);
            //
            // tabFinanceAddress
            //
            tabFinanceAddress.Controls.Add(layoutControlFinance);
            tabFinanceAddress.Name = "tabFinanceAddress";
            tabFinanceAddress.Size = new Size(918, 348);
            tabFinanceAddress.Text = "Vergi / Adres";
            layoutControlFinance.Controls.Add(txtTaxOffice);
            layoutControlFinance.Controls.Add(txtTaxNumber);
            layoutControlFinance.Controls.Add(txtTckn);
            layoutControlFinance.Controls.Add(txtTradeRegistryNo);
            layoutControlFinance.Controls.Add(txtMersisNo);
            layoutControlFinance.Dock = DockStyle.Fill;
            layoutControlFinance.Location = new Point(0, 0);
            layoutControlFinance.Name = "layoutControlFinance";
            layoutControlFinance.Root = lcgFinanceRoot;
            layoutControlFinance.Size = new Size(918, 348);
            layoutControlFinance.TabIndex = 0;
            lcgFinanceRoot.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            lcgFinanceRoot.GroupBordersVisible = false;
            lcgFinanceRoot.Items.AddRange(new BaseLayoutItem[] { layoutGroupTax, layoutGroupAddress });
            lcgFinanceRoot.Name = "Root";
            lcgFinanceRoot.Size = new Size(918, 348);
            lcgFinanceRoot.TextVisible = false;
            layoutGroupTax.Items.AddRange(new BaseLayoutItem[] { layoutItemTaxOffice, layoutItemTaxNumber, layoutItemTckn, layoutItemTradeRegistryNo, layoutItemMersisNo });
            layoutGroupTax.Location = new Point(0, 0);
            layoutGroupTax.Name = "layoutGroupTax";
            layoutGroupTax.Size = new Size(898, 156);
            layoutGroupTax.Text = "Vergi Bilgileri";
            layoutItemTaxOffice.Control = txtTaxOffice;
            layoutItemTaxOffice.Location = new Point(0, 0);
            layoutItemTaxOffice.Name = "layoutItemTaxOffice";
            layoutItemTaxOffice.Size = new Size(874, 26);
            layoutItemTaxOffice.Text = "Vergi Dairesi";
            layoutItemTaxOffice.TextSize = new Size(80, 13);
            layoutItemTaxNumber.Control = txtTaxNumber;
            layoutItemTaxNumber.Location = new Point(0, 26);
            layoutItemTaxNumber.Name = "layoutItemTaxNumber";
            layoutItemTaxNumber.Size = new Size(874, 26);
            layoutItemTaxNumber.Text = "Vergi No";
            layoutItemTaxNumber.TextSize = new Size(80, 13);
            layoutItemTckn.Control = txtTckn;
            layoutItemTckn.Location = new Point(0, 52);
            layoutItemTckn.Name = "layoutItemTckn";
            layoutItemTckn.Size = new Size(874, 26);
            layoutItemTckn.Text = "TCKN";
            layoutItemTckn.TextSize = new Size(80, 13);
            layoutItemTradeRegistryNo.Control = txtTradeRegistryNo;
            layoutItemTradeRegistryNo.Location = new Point(0, 78);
            layoutItemTradeRegistryNo.Name = "layoutItemTradeRegistryNo";
            layoutItemTradeRegistryNo.Size = new Size(874, 26);
            layoutItemTradeRegistryNo.Text = "Ticaret Sicil No";
            layoutItemTradeRegistryNo.TextSize = new Size(80, 13);
            layoutItemMersisNo.Control = txtMersisNo;
            layoutItemMersisNo.Location = new Point(0, 104);
            layoutItemMersisNo.Name = "layoutItemMersisNo";
            layoutItemMersisNo.Size = new Size(874, 26);
            layoutItemMersisNo.Text = "Mersis No";
            layoutItemMersisNo.TextSize = new Size(80, 13);
            layoutGroupAddress.Location = new Point(0, 156);
            layoutGroupAddress.Name = "layoutGroupAddress";
            layoutGroupAddress.Size = new Size(898, 220);
            layoutGroupAddress.Text = "Adres Bilgileri";
            //
            // tabCommercial
            //
            tabCommercial.Controls.Add(layoutControlCommercial);
            tabCommercial.Name = "tabCommercial";
            tabCommercial.Size = new Size(918, 348);
            tabCommercial.Text = "Ticari";
            layoutControlCommercial.Controls.Add(txtCurrencyCode);
            layoutControlCommercial.Controls.Add(spinPaymentTermDays);
            layoutControlCommercial.Controls.Add(spinRiskLimit);
            layoutControlCommercial.Controls.Add(chkRiskControl);
            layoutControlCommercial.Controls.Add(chkEFatura);
            layoutControlCommercial.Controls.Add(chkEArsiv);
            layoutControlCommercial.Controls.Add(txtEDocumentReceiverAlias);
            layoutControlCommercial.Controls.Add(memoDescription);
            layoutControlCommercial.Dock = DockStyle.Fill;
            layoutControlCommercial.Location = new Point(0, 0);
            layoutControlCommercial.Name = "layoutControlCommercial";
            layoutControlCommercial.Root = lcgCommercialRoot;
            layoutControlCommercial.Size = new Size(918, 348);
            layoutControlCommercial.TabIndex = 0;
            lcgCommercialRoot.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            lcgCommercialRoot.GroupBordersVisible = false;
            lcgCommercialRoot.Items.AddRange(new BaseLayoutItem[] { layoutItemCurrency, layoutItemPaymentTerm, layoutItemRiskControl, layoutItemRiskLimit, layoutItemEFatura, layoutItemEArsiv, layoutItemEDocAlias, layoutItemDescription });
            lcgCommercialRoot.Name = "Root";
            lcgCommercialRoot.Size = new Size(918, 348);
            lcgCommercialRoot.TextVisible = false;
            layoutItemCurrency.Control = txtCurrencyCode;
            layoutItemCurrency.Location = new Point(0, 0);
            layoutItemCurrency.Name = "layoutItemCurrency";
            layoutItemCurrency.Size = new Size(898, 26);
            layoutItemCurrency.Text = "Para Birimi";
            layoutItemCurrency.TextSize = new Size(80, 13);
            layoutItemPaymentTerm.Control = spinPaymentTermDays;
            layoutItemPaymentTerm.Location = new Point(0, 26);
            layoutItemPaymentTerm.Name = "layoutItemPaymentTerm";
            layoutItemPaymentTerm.Size = new Size(898, 26);
            layoutItemPaymentTerm.Text = "Vade Günü";
            layoutItemPaymentTerm.TextSize = new Size(80, 13);
            layoutItemRiskControl.Control = chkRiskControl;
            layoutItemRiskControl.Location = new Point(0, 52);
            layoutItemRiskControl.Name = "layoutItemRiskControl";
            layoutItemRiskControl.Size = new Size(200, 26);
            layoutItemRiskControl.Text = "Risk Kontrolü";
            layoutItemRiskControl.TextSize = new Size(80, 13);
            layoutItemRiskLimit.Control = spinRiskLimit;
            layoutItemRiskLimit.Location = new Point(200, 52);
            layoutItemRiskLimit.Name = "layoutItemRiskLimit";
            layoutItemRiskLimit.Size = new Size(698, 26);
            layoutItemRiskLimit.Text = "Risk Limiti";
            layoutItemRiskLimit.TextSize = new Size(80, 13);
            layoutItemEFatura.Control = chkEFatura;
            layoutItemEFatura.Location = new Point(0, 78);
            layoutItemEFatura.Name = "layoutItemEFatura";
            layoutItemEFatura.Size = new Size(898, 26);
            layoutItemEFatura.Text = "E-Fatura";
            layoutItemEFatura.TextSize = new Size(80, 13);
            layoutItemEArsiv.Control = chkEArsiv;
            layoutItemEArsiv.Location = new Point(0, 104);
            layoutItemEArsiv.Name = "layoutItemEArsiv";
            layoutItemEArsiv.Size = new Size(898, 26);
            layoutItemEArsiv.Text = "E-Arşiv";
            layoutItemEArsiv.TextSize = new Size(80, 13);
            layoutItemEDocAlias.Control = txtEDocumentReceiverAlias;
            layoutItemEDocAlias.Location = new Point(0, 130);
            layoutItemEDocAlias.Name = "layoutItemEDocAlias";
            layoutItemEDocAlias.Size = new Size(898, 26);
            layoutItemEDocAlias.Text = "E-Belge Alıcı URN";
            layoutItemEDocAlias.TextSize = new Size(80, 13);
            layoutItemDescription.Control = memoDescription;
            layoutItemDescription.Location = new Point(0, 156);
            layoutItemDescription.Name = "layoutItemDescription";
            layoutItemDescription.Size = new Size(898, 172);
            layoutItemDescription.Text = "Açıklama";
            layoutItemDescription.TextSize = new Size(80, 13);
            //
            // tabUserDefinedInfo
            //
            tabUserDefinedInfo.Controls.Add(gridControlUdi);
            tabUserDefinedInfo.Name = "tabUserDefinedInfo";
            tabUserDefinedInfo.Size = new Size(918, 348);
            tabUserDefinedInfo.Text = "Kullanıcı Tanımlı Bilgi";
            gridControlUdi.Dock = DockStyle.Fill;
            gridControlUdi.Location = new Point(0, 0);
            gridControlUdi.MainView = gridViewUdi;
            gridControlUdi.Name = "gridControlUdi";
            gridControlUdi.Size = new Size(918, 348);
            gridControlUdi.TabIndex = 0;
            gridControlUdi.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridViewUdi });
            gridViewUdi.Columns.AddRange(new GridColumn[] { colUdiCode, colUdiDescription });
            gridViewUdi.GridControl = gridControlUdi;
            gridViewUdi.Name = "gridViewUdi";
            gridViewUdi.OptionsView.ShowGroupPanel = false;
            gridViewUdi.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridViewUdi.OptionsBehavior.Editable = true;
            gridViewUdi.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseUp;
            colUdiCode.Caption = "Kod";
            colUdiCode.FieldName = "Code";
            colUdiCode.Name = "colUdiCode";
            colUdiCode.Visible = true;
            colUdiCode.VisibleIndex = 0;
            colUdiCode.Width = 200;
            colUdiDescription.Caption = "Açıklama";
            colUdiDescription.FieldName = "Description";
            colUdiDescription.Name = "colUdiDescription";
            colUdiDescription.Visible = true;
            colUdiDescription.VisibleIndex = 1;
            colUdiDescription.OptionsColumn.AllowEdit = false;
            //
            // CariHesapProcessForm
            //
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1000, 750);
            Controls.Add(tabControlMain);
            Controls.Add(layoutControlHeader);
            Icon = WelroRex.Properties.Resources.AppIcon;
            Name = "CariHesapProcessForm";
            Text = "Cari Hesap Kartı";
            ((ISupportInitialize)tabControlMain).EndInit();
            tabControlMain.ResumeLayout(false);
            ((ISupportInitialize)txtCode.Properties).EndInit();
            ((ISupportInitialize)txtFirmName.Properties).EndInit();
            ((ISupportInitialize)toggleSwitchStatus.Properties).EndInit();
            ((ISupportInitialize)txtShortName.Properties).EndInit();
            ((ISupportInitialize)txtContactPerson.Properties).EndInit();
            ((ISupportInitialize)txtAuthorizedPerson.Properties).EndInit();
            ((ISupportInitialize)txtAuthorizedTitle.Properties).EndInit();
            ((ISupportInitialize)txtPhone1.Properties).EndInit();
            ((ISupportInitialize)txtPhone2.Properties).EndInit();
            ((ISupportInitialize)txtGsm.Properties).EndInit();
            ((ISupportInitialize)txtFax.Properties).EndInit();
            ((ISupportInitialize)txtEmail.Properties).EndInit();
            ((ISupportInitialize)txtWebAddress.Properties).EndInit();
            ((ISupportInitialize)txtTaxOffice.Properties).EndInit();
            ((ISupportInitialize)txtTaxNumber.Properties).EndInit();
            ((ISupportInitialize)txtTckn.Properties).EndInit();
            ((ISupportInitialize)txtTradeRegistryNo.Properties).EndInit();
            ((ISupportInitialize)txtMersisNo.Properties).EndInit();
            ((ISupportInitialize)txtCurrencyCode.Properties).EndInit();
            ((ISupportInitialize)spinPaymentTermDays.Properties).EndInit();
            ((ISupportInitialize)spinRiskLimit.Properties).EndInit();
            ((ISupportInitialize)chkRiskControl.Properties).EndInit();
            ((ISupportInitialize)chkEFatura.Properties).EndInit();
            ((ISupportInitialize)chkEArsiv.Properties).EndInit();
            ((ISupportInitialize)txtEDocumentReceiverAlias.Properties).EndInit();
            ((ISupportInitialize)memoDescription.Properties).EndInit();
            ((ISupportInitialize)gridViewUdi).EndInit();
            ((ISupportInitialize)gridControlUdi).EndInit();
            ((ISupportInitialize)layoutItemDescription).EndInit();
            ((ISupportInitialize)layoutItemEDocAlias).EndInit();
            ((ISupportInitialize)layoutItemEArsiv).EndInit();
            ((ISupportInitialize)layoutItemEFatura).EndInit();
            ((ISupportInitialize)layoutItemRiskLimit).EndInit();
            ((ISupportInitialize)layoutItemRiskControl).EndInit();
            ((ISupportInitialize)layoutItemPaymentTerm).EndInit();
            ((ISupportInitialize)layoutItemCurrency).EndInit();
            ((ISupportInitialize)lcgCommercialRoot).EndInit();
            ((ISupportInitialize)layoutControlCommercial).EndInit();
            layoutControlCommercial.ResumeLayout(false);
            ((ISupportInitialize)layoutGroupAddress).EndInit();
            ((ISupportInitialize)layoutItemMersisNo).EndInit();
            ((ISupportInitialize)layoutItemTradeRegistryNo).EndInit();
            ((ISupportInitialize)layoutItemTckn).EndInit();
            ((ISupportInitialize)layoutItemTaxNumber).EndInit();
            ((ISupportInitialize)layoutItemTaxOffice).EndInit();
            ((ISupportInitialize)layoutGroupTax).EndInit();
            ((ISupportInitialize)lcgFinanceRoot).EndInit();
            ((ISupportInitialize)layoutControlFinance).EndInit();
            layoutControlFinance.ResumeLayout(false);
            ((ISupportInitialize)emptySpaceContact).EndInit();
            ((ISupportInitialize)layoutItemWeb).EndInit();
            ((ISupportInitialize)layoutItemEmail).EndInit();
            ((ISupportInitialize)layoutItemFax).EndInit();
            ((ISupportInitialize)layoutItemGsm).EndInit();
            ((ISupportInitialize)layoutItemPhone2).EndInit();
            ((ISupportInitialize)layoutItemPhone1).EndInit();
            ((ISupportInitialize)lcgContactRoot).EndInit();
            ((ISupportInitialize)layoutControlContact).EndInit();
            layoutControlContact.ResumeLayout(false);
            ((ISupportInitialize)emptySpaceGeneral).EndInit();
            ((ISupportInitialize)layoutItemShortName).EndInit();
            ((ISupportInitialize)layoutItemAuthorizedTitle).EndInit();
            ((ISupportInitialize)layoutItemAuthorizedPerson).EndInit();
            ((ISupportInitialize)layoutItemContactPerson).EndInit();
            ((ISupportInitialize)lcgGeneralRoot).EndInit();
            ((ISupportInitialize)layoutControlGeneral).EndInit();
            layoutControlGeneral.ResumeLayout(false);
            ((ISupportInitialize)layoutItemStatus).EndInit();
            ((ISupportInitialize)layoutItemFirmName).EndInit();
            ((ISupportInitialize)layoutItemCode).EndInit();
            ((ISupportInitialize)lcgHeaderRoot).EndInit();
            ((ISupportInitialize)layoutControlHeader).EndInit();
            layoutControlHeader.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
