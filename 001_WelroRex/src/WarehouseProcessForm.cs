/*
 * Edits one warehouse record. The parameterless constructor is used for a new warehouse. The id
 * constructor passes the id to the base form and also seeds WarehouseID. LoadData copies the
 * stored row into the editors, and ValidateForm requires a code and a name. SaveRecord writes the
 * editors back and then stores the saved key in WarehouseID. LoadData and SaveRecord each open
 * their own SuiteDbContext, so nothing tracked is shared between them, and a row deleted after
 * loading is reported as not found when saving.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex
{
    /// <summary>
    /// Depo kartı (yeni / düzenle). WarehouseListForm'un Yeni/Düzenle düğmeleri açar; kaydedilen deponun ID'si WarehouseID'dedir.
    /// </summary>
    public class WarehouseProcessForm : BaseProcessForm
    {
        private LayoutControl layoutControl;
        private TextEdit txtCode;
        private TextEdit txtName;
        private TextEdit txtPhone;
        private MemoEdit memoAddress;
        private MemoEdit memoDescription;
        private CheckEdit chkIsStore;
        private CheckEdit chkActive;

        /// <summary>
        /// Names the permission module this form belongs to.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.Warehouses;

        /// <summary>Kaydedilen (veya düzenlenen) deponun ID'si.</summary>
        public int WarehouseID { get; private set; }

        public WarehouseProcessForm()
        {
            InitializeComponent();
        }

        public WarehouseProcessForm(int id) : base(id)
        {
            // Set here as well as after saving, so a caller that opened an existing warehouse can
            // read its id even if no save happens.
            WarehouseID = id;
            InitializeComponent();
        }

        /// <summary>
        /// Builds the editors in code: code and name are capped at 50 and 100 characters, and
        /// Active starts checked so a new warehouse defaults to active.
        /// </summary>
        private void InitializeComponent()
        {
            layoutControl = new LayoutControl { Dock = DockStyle.Fill };
            txtCode = new TextEdit { Name = "txtCode" };
            txtName = new TextEdit { Name = "txtName" };
            txtPhone = new TextEdit { Name = "txtPhone" };
            memoAddress = new MemoEdit { Name = "memoAddress" };
            memoDescription = new MemoEdit { Name = "memoDescription" };
            chkIsStore = new CheckEdit { Name = "chkIsStore" };
            chkActive = new CheckEdit { Name = "chkActive", Checked = true };

            txtCode.Properties.MaxLength = 50;
            txtName.Properties.MaxLength = 100;

            layoutControl.Controls.Add(txtCode);
            layoutControl.Controls.Add(txtName);
            layoutControl.Controls.Add(txtPhone);
            layoutControl.Controls.Add(memoAddress);
            layoutControl.Controls.Add(memoDescription);
            layoutControl.Controls.Add(chkIsStore);
            layoutControl.Controls.Add(chkActive);

            var group = layoutControl.Root;
            group.TextVisible = false;
            group.AddItem(LanguageManager.T("Form.Warehouse.WarehouseCode"), txtCode);
            group.AddItem(LanguageManager.T("Form.Warehouse.WarehouseName"), txtName);
            group.AddItem(LanguageManager.T("Form.Warehouse.Phone"), txtPhone);
            group.AddItem(LanguageManager.T("Form.Warehouse.Address"), memoAddress);
            group.AddItem(LanguageManager.T("Common.Description"), memoDescription);
            group.AddItem(LanguageManager.T("Form.Warehouse.IsStore"), chkIsStore);
            group.AddItem(LanguageManager.T("Common.Active"), chkActive);

            Controls.Add(layoutControl);
            layoutControl.BringToFront();

            FormTitle = LanguageManager.T("Form.Warehouse.ProcessTitle");
            StartPosition = FormStartPosition.CenterParent;
            Width = 520;
            Height = 420;
        }

        protected override void LoadData()
        {
            // A new record has nothing to load, so the editors keep their defaults: empty text,
            // Store unchecked and Active checked.
            if (IsNewRecord) return;

            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Find looks the row up by primary key; only plain values are copied out before
                // the context is disposed.
                var warehouse = db.warehouses.Find(RecordId);
                if (warehouse == null)
                {
                    // The editors stay at their defaults and the form stays open; a later save
                    // runs into the same not-found check.
                    ShowWarning(LanguageManager.T("Common.RecordNotFound"));
                    return;
                }

                txtCode.Text = warehouse.Code;
                txtName.Text = warehouse.Name;
                txtPhone.Text = warehouse.Phone;
                memoAddress.Text = warehouse.Address;
                memoDescription.Text = warehouse.Description;
                chkIsStore.Checked = warehouse.IsStore;
                chkActive.Checked = warehouse.IsActive;
            }
        }

        protected override bool ValidateForm()
        {
            // Code is checked before name, so only the first empty field stops validation and
            // receives focus.
            if (IsNullOrEmpty(txtCode.Text, LanguageManager.T("Form.Warehouse.WarehouseCode")))
            {
                txtCode.Focus();
                return false;
            }
            if (IsNullOrEmpty(txtName.Text, LanguageManager.T("Form.Warehouse.WarehouseName")))
            {
                txtName.Focus();
                return false;
            }
            return true;
        }

        protected override bool SaveRecord()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                Warehouse warehouse;
                if (IsNewRecord)
                {
                    // Company and creation stamp are set only on insert; edits never change
                    // CompanyId, so a warehouse stays with the company that created it.
                    warehouse = new Warehouse
                    {
                        CompanyId = MainForm.ActiveCompanyId,
                        CreatedDate = DateTime.Now,
                        CreatedBy = MainForm.ActiveUserLogin
                    };
                    db.warehouses.Add(warehouse);
                }
                else
                {
                    // The row is read again in this context so that the changes below are tracked
                    // and saved as an update.
                    warehouse = db.warehouses.Find(RecordId);
                    if (warehouse == null)
                    {
                        ShowWarning(LanguageManager.T("Common.RecordNotFound"));
                        return false;
                    }
                    warehouse.ModifiedDate = DateTime.Now;
                    warehouse.ModifiedBy = MainForm.ActiveUserLogin;
                }

                // Code and Name use a plain Trim, while the optional fields use ?.Trim, so a null
                // optional text is stored as null instead of throwing.
                warehouse.Code = txtCode.Text.Trim();
                warehouse.Name = txtName.Text.Trim();
                warehouse.Phone = txtPhone.Text?.Trim();
                warehouse.Address = memoAddress.Text?.Trim();
                warehouse.Description = memoDescription.Text?.Trim();
                warehouse.IsStore = chkIsStore.Checked;
                warehouse.IsActive = chkActive.Checked;

                db.SaveChanges();
                // After SaveChanges the generated key is on the entity. For a new record
                // WarehouseID goes from 0 to the new id; for an edit it keeps the same value.
                WarehouseID = warehouse.ID;
            }
            return true;
        }
    }
}
