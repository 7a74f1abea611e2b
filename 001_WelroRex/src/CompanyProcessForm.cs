/*
 * Edits one company record in a DevExpress layout built entirely in code. The country lookup is
 * filled from the countries table and the tax-mode lookup from a fixed two-entry list. The
 * overrides share state through RecordId and the editor fields. LoadData either copies a stored
 * company into the editors (RecordId > 0) or fills in defaults. ValidateForm checks that the name
 * is present, and SaveRecord reads the editors back, writes the row with AddOrUpdate, stores the
 * resulting key in RecordId and then clears the tax-mode cache.
 */
using System;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;

namespace WelroRex
{
    /// <summary>
    /// Firma işlem formu
    /// </summary>
    public class CompanyProcessForm : BaseProcessForm
    {
        /// <summary>
        /// Hosts all six editors; its Root group holds one layout item per editor, and each item
        /// supplies that editor's label.
        /// </summary>
        private LayoutControl layoutControl;
        private LayoutControlGroup layoutControlGroup;
        private TextEdit txtCode;
        private TextEdit txtName;
        /// <summary>
        /// Bound to a fixed list, so its EditValue is one of the code strings "TR" or "EU" and
        /// never the display text.
        /// </summary>
        private LookUpEdit cmbTaxMode;
        /// <summary>
        /// Bound to the countries table with Code as the value member, so EditValue holds a country
        /// code string.
        /// </summary>
        private LookUpEdit cmbCountryCode;
        private TextEdit txtCurrencyCode;
        private CheckEdit checkIsActive;
        private LayoutControlItem layoutItemCode;
        private LayoutControlItem layoutItemName;
        private LayoutControlItem layoutItemTaxMode;
        private LayoutControlItem layoutItemCountryCode;
        private LayoutControlItem layoutItemCurrencyCode;
        private LayoutControlItem layoutItemIsActive;

        /// <summary>
        /// Used for a new company: LoadData's default branch runs whenever RecordId is not greater
        /// than zero.
        /// </summary>
        public CompanyProcessForm()
        {
            InitializeCompanyComponents();
            FormTitle = LanguageManager.T("Form.Company.Title");
        }

        /// <summary>
        /// companyId reaches the base class and comes back as RecordId; a positive value makes
        /// LoadData read that row and SaveRecord update it.
        /// </summary>
        public CompanyProcessForm(int companyId) : base(companyId)
        {
            InitializeCompanyComponents();
            FormTitle = LanguageManager.T("Form.Company.Title");
        }

        /// <summary>
        /// Built in designer style: BeginInit and SuspendLayout on every part, then configuration,
        /// then EndInit in reverse order and ResumeLayout. This lets property changes apply as one
        /// batch instead of relaying out after each setting.
        /// </summary>
        private void InitializeCompanyComponents()
        {
            layoutControl = new LayoutControl();
            layoutControlGroup = new LayoutControlGroup();
            txtCode = new TextEdit();
            txtName = new TextEdit();
            cmbTaxMode = new LookUpEdit();
            cmbCountryCode = new LookUpEdit();
            txtCurrencyCode = new TextEdit();
            checkIsActive = new CheckEdit();
            layoutItemCode = new LayoutControlItem();
            layoutItemName = new LayoutControlItem();
            layoutItemTaxMode = new LayoutControlItem();
            layoutItemCountryCode = new LayoutControlItem();
            layoutItemCurrencyCode = new LayoutControlItem();
            layoutItemIsActive = new LayoutControlItem();

            ((System.ComponentModel.ISupportInitialize)(this.layoutControl)).BeginInit();
            this.layoutControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCode.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbTaxMode.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbCountryCode.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCurrencyCode.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkIsActive.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemCode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemTaxMode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemCountryCode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemCurrencyCode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemIsActive)).BeginInit();
            this.SuspendLayout();

            // layoutControl
            this.layoutControl.Controls.Add(this.txtCode);
            this.layoutControl.Controls.Add(this.txtName);
            this.layoutControl.Controls.Add(this.cmbTaxMode);
            this.layoutControl.Controls.Add(this.cmbCountryCode);
            this.layoutControl.Controls.Add(this.txtCurrencyCode);
            this.layoutControl.Controls.Add(this.checkIsActive);
            // Fill docking makes the layout control take the whole client area, so the editors
            // resize with the form.
            this.layoutControl.Dock = DockStyle.Fill;
            this.layoutControl.Name = "layoutControl";
            this.layoutControl.Root = this.layoutControlGroup;
            this.layoutControl.TabIndex = 0;

            // layoutControlGroup
            this.layoutControlGroup.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.False;
            this.layoutControlGroup.GroupBordersVisible = false;
            this.layoutControlGroup.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[]
            {
                this.layoutItemCode,
                this.layoutItemName,
                this.layoutItemTaxMode,
                this.layoutItemCountryCode,
                this.layoutItemCurrencyCode,
                this.layoutItemIsActive
            });
            this.layoutControlGroup.Name = "Root";
            // Gives 20 pixels of space on every side between the form edge and the editors.
            this.layoutControlGroup.Padding = new DevExpress.XtraLayout.Utils.Padding(20, 20, 20, 20);

            // txtCode
            this.txtCode.Name = "txtCode";
            // MaxLength only limits what can be typed; SaveRecord trims the text but does not
            // check its length again.
            this.txtCode.Properties.MaxLength = 50;
            this.txtCode.StyleController = this.layoutControl;

            // txtName
            this.txtName.Name = "txtName";
            this.txtName.Properties.MaxLength = 250;
            this.txtName.StyleController = this.layoutControl;

            // cmbTaxMode
            this.cmbTaxMode.Name = "cmbTaxMode";
            // Anonymous objects serve as rows. ValueMember "Value" makes EditValue "TR" or "EU",
            // the same strings LoadData and SaveRecord use as defaults.
            this.cmbTaxMode.Properties.DataSource = new[]
            {
                new { Value = "TR", Display = "TR - Türkiye" },
                new { Value = "EU", Display = "EU - Avrupa Birliği" }
            };
            this.cmbTaxMode.Properties.ValueMember = "Value";
            this.cmbTaxMode.Properties.DisplayMember = "Display";
            this.cmbTaxMode.Properties.ShowHeader = false;
            // With the header hidden, this single Display column is all the drop-down shows, e.g.
            // "TR - Türkiye".
            this.cmbTaxMode.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Display", LanguageManager.T("Form.Company.TaxMode")));
            this.cmbTaxMode.StyleController = this.layoutControl;

            // cmbCountryCode - Ülke kodları veritabanından yüklenir
            this.cmbCountryCode.Name = "cmbCountryCode";
            // Any failure while opening the context or running the query is swallowed. The lookup
            // is then left without data source, members or columns, so the form still opens but
            // the country editor has nothing to look codes up in.
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // ToList runs the query while the context is still open; a deferred query
                    // would fail once the using block disposes the context. Rows are sorted by
                    // Name for the drop-down.
                    var countries = context.countries.OrderBy(c => c.Name).ToList();
                    this.cmbCountryCode.Properties.DataSource = countries;
                    this.cmbCountryCode.Properties.ValueMember = "Code";
                    this.cmbCountryCode.Properties.DisplayMember = "Name";
                    this.cmbCountryCode.Properties.ShowHeader = false;
                    // The Code column is fixed at 40 pixels, and the Name column takes the
                    // remaining width.
                    this.cmbCountryCode.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Code", LanguageManager.T("Common.Code"), 40));
                    this.cmbCountryCode.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name", LanguageManager.T("Common.Description")));
                    this.cmbCountryCode.Properties.BestFitMode = DevExpress.XtraEditors.Controls.BestFitMode.BestFit;
                }
            }
            catch { /* Ülke tablosu henüz oluşturulmamış olabilir */ }
            this.cmbCountryCode.StyleController = this.layoutControl;

            // txtCurrencyCode
            this.txtCurrencyCode.Name = "txtCurrencyCode";
            this.txtCurrencyCode.Properties.MaxLength = 10;
            // Letters are upper-cased as they are typed, so "try" is stored as "TRY".
            this.txtCurrencyCode.Properties.CharacterCasing = CharacterCasing.Upper;
            this.txtCurrencyCode.StyleController = this.layoutControl;

            // checkIsActive
            this.checkIsActive.Name = "checkIsActive";
            this.checkIsActive.StyleController = this.layoutControl;

            // layoutItemCode
            this.layoutItemCode.Control = this.txtCode;
            this.layoutItemCode.Name = "layoutItemCode";
            this.layoutItemCode.Text = LanguageManager.T("Form.Company.Code");
            this.layoutItemCode.TextSize = new System.Drawing.Size(90, 13);

            // layoutItemName
            this.layoutItemName.Control = this.txtName;
            this.layoutItemName.Name = "layoutItemName";
            this.layoutItemName.Text = LanguageManager.T("Form.Company.Name");
            this.layoutItemName.TextSize = new System.Drawing.Size(90, 13);

            // layoutItemTaxMode
            this.layoutItemTaxMode.Control = this.cmbTaxMode;
            this.layoutItemTaxMode.Name = "layoutItemTaxMode";
            this.layoutItemTaxMode.Text = LanguageManager.T("Form.Company.TaxMode");
            this.layoutItemTaxMode.TextSize = new System.Drawing.Size(90, 13);

            // layoutItemCountryCode
            this.layoutItemCountryCode.Control = this.cmbCountryCode;
            this.layoutItemCountryCode.Name = "layoutItemCountryCode";
            this.layoutItemCountryCode.Text = LanguageManager.T("Form.Company.CountryCode");
            this.layoutItemCountryCode.TextSize = new System.Drawing.Size(90, 13);

            // layoutItemCurrencyCode
            this.layoutItemCurrencyCode.Control = this.txtCurrencyCode;
            this.layoutItemCurrencyCode.Name = "layoutItemCurrencyCode";
            this.layoutItemCurrencyCode.Text = LanguageManager.T("Form.Company.CurrencyCode");
            this.layoutItemCurrencyCode.TextSize = new System.Drawing.Size(90, 13);

            // layoutItemIsActive
            this.layoutItemIsActive.Control = this.checkIsActive;
            this.layoutItemIsActive.Name = "layoutItemIsActive";
            // A single space leaves the label area empty; the check box shows its own caption,
            // which ApplyLocalization sets.
            this.layoutItemIsActive.Text = " ";
            this.layoutItemIsActive.TextSize = new System.Drawing.Size(90, 13);

            // CompanyProcessForm
            this.ClientSize = new System.Drawing.Size(550, 350);
            this.Controls.Add(this.layoutControl);
            this.Name = "CompanyProcessForm";

            ((System.ComponentModel.ISupportInitialize)(this.layoutItemIsActive)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemCurrencyCode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemCountryCode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemTaxMode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemCode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkIsActive.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCurrencyCode.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbCountryCode.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbTaxMode.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCode.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl)).EndInit();
            // Passing false skips an immediate layout pass; layout happens when the form is next
            // shown or resized.
            this.layoutControl.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Re-reads every label from LanguageManager, so switching language updates the form. The
        /// check box caption is set only here, not in InitializeCompanyComponents.
        /// </summary>
        protected override void ApplyLocalization()
        {
            layoutItemCode.Text = LanguageManager.T("Form.Company.Code");
            layoutItemName.Text = LanguageManager.T("Form.Company.Name");
            layoutItemTaxMode.Text = LanguageManager.T("Form.Company.TaxMode");
            layoutItemCountryCode.Text = LanguageManager.T("Form.Company.CountryCode");
            layoutItemCurrencyCode.Text = LanguageManager.T("Form.Company.CurrencyCode");
            checkIsActive.Properties.Caption = LanguageManager.T("Common.Active");
        }

        protected override void LoadData()
        {
            if (RecordId > 0)
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Returns null when no row has this ID; the method then exits and the editors
                    // stay empty, without the new-record defaults.
                    var company = context.companies.FirstOrDefault(c => c.ID == RecordId);
                    if (company == null) return;
                    txtCode.Text = company.Code;
                    txtName.Text = company.Name;
                    // A null TaxMode or CountryCode shows as "TR", the same fallback SaveRecord
                    // writes when nothing is selected.
                    cmbTaxMode.EditValue = company.TaxMode ?? "TR";
                    cmbCountryCode.EditValue = company.CountryCode ?? "TR";
                    txtCurrencyCode.Text = company.CurrencyCode;
                    checkIsActive.Checked = company.IsActive;
                }
            }
            else
            {
                // Defaults for a new record: active, Turkish tax mode and country, currency "TRY".
                checkIsActive.Checked = true;
                cmbTaxMode.EditValue = "TR";
                cmbCountryCode.EditValue = "TR";
                txtCurrencyCode.Text = "TRY";
            }
        }

        /// <summary>
        /// Only the name is required; a name made only of spaces (e.g. "   ") is rejected, while
        /// code and currency may be left empty.
        /// </summary>
        protected override bool ValidateForm()
        {
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                ShowWarning(LanguageManager.T("Form.Company.NameRequired"), null);
                txtName.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a new, untracked Company instead of loading the stored one. AddOrUpdate then
        /// decides between insert and update by key.
        /// </summary>
        protected override bool SaveRecord()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var company = new Company();
                if (RecordId > 0)
                {
                    company.ID = RecordId;
                    // The stored CreateDate is copied in because AddOrUpdate overwrites every
                    // column. Without this step an edit would reset it to the default value. If
                    // the row no longer exists, FirstOrDefault also yields that default.
                    company.CreateDate = context.companies.Where(c => c.ID == RecordId).Select(c => c.CreateDate).FirstOrDefault();
                    // UpdateDate is set only on edits; a newly inserted company leaves it unset.
                    company.UpdateDate = DateTime.Now;
                }
                else
                {
                    // ID stays at its default here, so no existing row matches it and AddOrUpdate
                    // inserts.
                    company.CreateDate = DateTime.Now;
                }

                // The null-conditional keeps a null Text as null instead of throwing; other values
                // are stored without leading and trailing spaces.
                company.Code = txtCode.Text?.Trim();
                company.Name = txtName.Text?.Trim();
                // A null EditValue (nothing selected) is saved as "TR".
                company.TaxMode = cmbTaxMode.EditValue?.ToString() ?? "TR";
                company.CountryCode = cmbCountryCode.EditValue?.ToString() ?? "TR";
                company.CurrencyCode = txtCurrencyCode.Text?.Trim();
                company.IsActive = checkIsActive.Checked;

                // AddOrUpdate looks up the row by the entity key: if one is found, all property
                // values are copied onto it, otherwise the entity is added. Nothing is written
                // until SaveChanges.
                context.companies.AddOrUpdate(company);
                context.SaveChanges();

                // After SaveChanges, ID holds the saved row's key, including a database-assigned
                // one for an insert. Storing it in RecordId makes a later save on this form an
                // update instead of a second insert.
                RecordId = company.ID;
            }

            // Cache'i temizle ki yeni degerler uygulansin
            WelroRex.Helpers.TaxModeHelper.ClearCache();
            // Always reports success; a failed save surfaces only as an exception from the code
            // above.
            return true;
        }
    }
}
