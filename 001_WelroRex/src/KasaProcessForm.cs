/*
 * Creates and edits a single cash box record in a form that lays out labelled editors, offers the
 * currency codes of active, non-deleted definitions whose Type is 3, and fills the editors from
 * the stored row when an ID is given. LoadData, ValidateForm and SaveRecord are overrides of
 * base-form hooks, and each opens its own database context. After saving, the record's ID is
 * exposed in KasaID. A separate static method brings the cash movement schema up to date once per
 * connection string, using a lock on a shared set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraLayout;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex
{
    /// <summary>
    /// Kasa kartı (yeni / düzenle). KasaListForm'un Yeni/Düzenle düğmeleri ve kasa lookup'ının
    /// Yeni/Düzenle işlemleri açar; kaydedilen kaydın ID'si KasaID'dedir.
    /// </summary>
    public class KasaProcessForm : BaseProcessForm
    {
        /// <summary>
        /// Holds the connection strings whose schema has already been ensured. Because it is
        /// static, every form instance and thread shares it, and every read and write of it happens
        /// inside the lock.
        /// </summary>
        private static readonly HashSet<string> _schemaEnsured = new HashSet<string>();

        private LayoutControl layoutControl;
        private TextEdit txtKasaCode;
        private TextEdit txtKasaName;
        private ComboBoxEdit cmbCurrency;
        private SpinEdit spinOpeningBalance;
        private TextEdit txtAccountCode;
        private MemoEdit memoDescription;
        private CheckEdit chkStatus;

        /// <summary>
        /// Ties this form to the Cash permission, which LicenseModuleMap places in the Finance
        /// module.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.Cash;

        /// <summary>Kaydedilen (veya düzenlenen) kasanın ID'si.</summary>
        public int KasaID { get; private set; }

        public KasaProcessForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Seeds KasaID with the edited ID, so a caller sees the right ID even if the user never
        /// saves.
        /// </summary>
        public KasaProcessForm(int id) : base(id)
        {
            KasaID = id;
            InitializeComponent();
        }

        /// <summary>Aktif bağlantıda kasa hareket tablosunun güncel olduğundan emin olur (bağlantı başına bir kez).</summary>
        public static void EnsureSchemaForActiveConnection()
        {
            var connectionString = MainForm.ConnectionString;
            // With no active connection, nothing is ensured or recorded, so a later call made
            // after a connection is set still does the work.
            if (string.IsNullOrEmpty(connectionString)) return;

            // The lock makes concurrent callers wait, so the schema routine runs only once for a
            // given connection string.
            lock (_schemaEnsured)
            {
                if (_schemaEnsured.Contains(connectionString)) return;
                CompanySchema.EnsureKasaMovements(connectionString);
                // The string is recorded only after EnsureKasaMovements returns, so if that call
                // throws, the next call tries again.
                _schemaEnsured.Add(connectionString);
            }
        }

        private void InitializeComponent()
        {
            layoutControl = new LayoutControl { Dock = DockStyle.Fill };
            txtKasaCode = new TextEdit { Name = "txtKasaCode" };
            txtKasaName = new TextEdit { Name = "txtKasaName" };
            cmbCurrency = new ComboBoxEdit { Name = "cmbCurrency" };
            spinOpeningBalance = new SpinEdit { Name = "spinOpeningBalance" };
            txtAccountCode = new TextEdit { Name = "txtAccountCode" };
            memoDescription = new MemoEdit { Name = "memoDescription" };
            chkStatus = new CheckEdit { Name = "chkStatus", Checked = true };

            txtKasaCode.Properties.MaxLength = 50;
            txtKasaName.Properties.MaxLength = 100;
            cmbCurrency.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            spinOpeningBalance.Properties.MinValue = -999999999;
            spinOpeningBalance.Properties.MaxValue = 999999999;
            spinOpeningBalance.Properties.Mask.EditMask = "N2";

            layoutControl.Controls.Add(txtKasaCode);
            layoutControl.Controls.Add(txtKasaName);
            layoutControl.Controls.Add(cmbCurrency);
            layoutControl.Controls.Add(spinOpeningBalance);
            layoutControl.Controls.Add(txtAccountCode);
            layoutControl.Controls.Add(memoDescription);
            layoutControl.Controls.Add(chkStatus);

            var group = layoutControl.Root;
            group.TextVisible = false;
            group.AddItem(LanguageManager.T("Form.Kasa.KasaCode"), txtKasaCode);
            group.AddItem(LanguageManager.T("Form.Kasa.KasaName"), txtKasaName);
            group.AddItem(LanguageManager.T("Common.Currency"), cmbCurrency);
            group.AddItem(LanguageManager.T("Form.Kasa.OpeningBalance"), spinOpeningBalance);
            group.AddItem(LanguageManager.T("Form.Kasa.AccountCode"), txtAccountCode);
            group.AddItem(LanguageManager.T("Common.Description"), memoDescription);
            group.AddItem(LanguageManager.T("Common.Active"), chkStatus);

            Controls.Add(layoutControl);
            layoutControl.BringToFront();

            FormTitle = LanguageManager.T("Form.Kasa.ProcessTitle");
            StartPosition = FormStartPosition.CenterParent;
            Width = 520;
            Height = 400;
        }

        protected override void LoadData()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Builds the currency list from definitions with Type 3 that are active and not
                // deleted, sorted by code.
                var codes = db.fixedDefinitions
                    .Where(fd => fd.Type == 3 && fd.IsActive && !fd.IsDeleted)
                    .OrderBy(fd => fd.Code)
                    .Select(fd => fd.Code)
                    .ToList();
                cmbCurrency.Properties.Items.AddRange(codes.ToArray());
                // The default is "TRY" when it is in the list, otherwise the first code, and null
                // when the list is empty. For example, codes [EUR, USD] give EUR.
                cmbCurrency.EditValue = codes.Contains("TRY") ? "TRY" : codes.FirstOrDefault();

                // A new record stops here, leaving blank editors, the Status box checked and the
                // default currency selected.
                if (IsNewRecord) return;

                var kasa = db.cashBoxes.Find(RecordId);
                if (kasa == null)
                {
                    ShowWarning(LanguageManager.T("Common.RecordNotFound"));
                    return;
                }

                txtKasaCode.Text = kasa.KasaCode;
                txtKasaName.Text = kasa.KasaName;
                // The stored currency replaces the default chosen above.
                cmbCurrency.EditValue = kasa.Currency;
                spinOpeningBalance.Value = kasa.OpeningBalance;
                txtAccountCode.Text = kasa.AccountCode;
                memoDescription.Text = kasa.Description;
                chkStatus.Checked = kasa.Status;
            }
        }

        protected override bool ValidateForm()
        {
            // The code is checked before the name, so only the first empty field is reported and
            // focused; saving is refused until both are filled.
            if (IsNullOrEmpty(txtKasaCode.Text, LanguageManager.T("Form.Kasa.KasaCode")))
            {
                txtKasaCode.Focus();
                return false;
            }
            if (IsNullOrEmpty(txtKasaName.Text, LanguageManager.T("Form.Kasa.KasaName")))
            {
                txtKasaName.Focus();
                return false;
            }
            return true;
        }

        protected override bool SaveRecord()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                CashBox kasa;
                if (IsNewRecord)
                {
                    // A new cash box is stamped with the active company, while an edit keeps the
                    // company it already has.
                    kasa = new CashBox { CompanyId = MainForm.ActiveCompanyId };
                    db.cashBoxes.Add(kasa);
                }
                else
                {
                    kasa = db.cashBoxes.Find(RecordId);
                    if (kasa == null)
                    {
                        ShowWarning(LanguageManager.T("Common.RecordNotFound"));
                        return false;
                    }
                }

                // The code and name were validated as non-empty, so they are trimmed directly; the
                // optional account code and description use ?. so that null stays null.
                kasa.KasaCode = txtKasaCode.Text.Trim();
                kasa.KasaName = txtKasaName.Text.Trim();
                // The `as` cast yields null when nothing is selected.
                kasa.Currency = cmbCurrency.EditValue as string;
                kasa.OpeningBalance = spinOpeningBalance.Value;
                kasa.AccountCode = txtAccountCode.Text?.Trim();
                kasa.Description = memoDescription.Text?.Trim();
                kasa.Status = chkStatus.Checked;

                db.SaveChanges();
                // The ID is read after SaveChanges, so a new record returns the key the database
                // generated for it.
                KasaID = kasa.ID;
            }
            return true;
        }
    }
}
