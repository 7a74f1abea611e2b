/*
 * Shows a form for creating or editing one service record: its code, name, unit, unit price and
 * active status, stored per company. The constructor builds the layout and can prefill fields from
 * a text. LoadData fills the unit list and, when RecordId is positive, loads the existing service
 * into the editors. ValidateForm checks the required fields and that the code is unique within the
 * active company. SaveRecord inserts or updates the record and copies its ID into both
 * SavedServiceId and RecordId. Each database step opens and disposes its own SuiteDbContext.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Core.Entities;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex
{
    public class ServiceProcessForm : BaseProcessForm
    {
        private readonly LayoutControl layoutControl;
        private readonly TextEdit txtCode;
        private readonly TextEdit txtName;
        private readonly LookUpEdit lookUpUnit;
        private readonly SpinEdit spinPrice;
        private readonly ToggleSwitch toggleStatus;

        protected override string FormHelpKey
        {
            get
            {
                return "ServiceProcess";
            }
        }

        /// <summary>
        /// Set when an existing service is loaded or a save succeeds; stays null if the requested
        /// record was not found and nothing has been saved yet.
        /// </summary>
        public int? SavedServiceId
        {
            get;
            private set;
        }

        /// <summary>
        /// Chains to the text constructor with null so the whole layout is built with no prefill,
        /// then sets RecordId for LoadData to use.
        /// </summary>
        public ServiceProcessForm(int serviceId)
            : this((string)null)
        {
            RecordId = serviceId;
        }

        /// <summary>
        /// Builds the editors and a single-column layout; the optional text prefills the new
        /// record, as handled at the end.
        /// </summary>
        public ServiceProcessForm(string initialCodeOrName = null)
        {
            FormTitle = LanguageManager.T("Form.Service.CardTitle");
            Size = new Size(600, 380);

            layoutControl = new LayoutControl
            {
                Dock = DockStyle.Fill
            };
            Controls.Add(layoutControl);

            txtCode = new TextEdit();
            txtName = new TextEdit();
            lookUpUnit = new LookUpEdit();
            // The lookup shows each unit's Name and stores its ID, matching the anonymous rows
            // produced in LoadUnits.
            lookUpUnit.Properties.DisplayMember = "Name";
            lookUpUnit.Properties.ValueMember = "ID";
            lookUpUnit.Properties.NullText = "";

            spinPrice = new SpinEdit();
            spinPrice.Properties.EditMask = "n2";
            spinPrice.Properties.DisplayFormat.FormatType = FormatType.Numeric;
            spinPrice.Properties.DisplayFormat.FormatString = "n2";
            spinPrice.Properties.IsFloatValue = true;
            spinPrice.Properties.MaxValue = decimal.MaxValue;  // max fiyat
            spinPrice.Properties.MinValue = 0;

            toggleStatus = new ToggleSwitch();
            toggleStatus.IsOn = true;
            toggleStatus.Properties.OnText = LanguageManager.T("Common.Active");
            toggleStatus.Properties.OffText = LanguageManager.T("Common.Passive");

            layoutControl.Controls.Add(txtCode);
            layoutControl.Controls.Add(txtName);
            layoutControl.Controls.Add(lookUpUnit);
            layoutControl.Controls.Add(spinPrice);
            layoutControl.Controls.Add(toggleStatus);

            var rootGroup = new LayoutControlGroup
            {
                EnableIndentsWithoutBorders = DefaultBoolean.False,
                GroupBordersVisible = false
            };
            layoutControl.Root = rootGroup;

            var layoutCode = new LayoutControlItem
            {
                Control = txtCode,
                Text = LanguageManager.T("Entity.Service.Code") + ":"
            };

            var layoutName = new LayoutControlItem
            {
                Control = txtName,
                Text = LanguageManager.T("Entity.Service.Name") + ":"
            };

            var layoutUnit = new LayoutControlItem
            {
                Control = lookUpUnit,
                Text = LanguageManager.T("Entity.Service.Unit") + ":"
            };

            var layoutPrice = new LayoutControlItem
            {
                Control = spinPrice,
                Text = LanguageManager.T("Common.UnitPrice") + ":"
            };

            var layoutStatus = new LayoutControlItem
            {
                Control = toggleStatus,
                Text = LanguageManager.T("Common.Status") + ":"
            };

            var emptyItem = new EmptySpaceItem
            {
                AllowHotTrack = false,
                SizeConstraintsType = SizeConstraintsType.Custom
            };

            // All labels get the same 76-pixel width so the editors line up in one column.
            layoutCode.TextSize = new Size(76, 13);
            layoutName.TextSize = new Size(76, 13);
            layoutUnit.TextSize = new Size(76, 13);
            layoutPrice.TextSize = new Size(76, 13);
            layoutStatus.TextSize = new Size(76, 13);
            // The empty item at the bottom keeps at least 60 pixels of space below the last field.
            emptyItem.MinSize = new Size(0, 60);

            rootGroup.Add(layoutCode);
            rootGroup.Add(layoutName);
            rootGroup.Add(layoutUnit);
            rootGroup.Add(layoutPrice);
            rootGroup.Add(layoutStatus);
            rootGroup.Add(emptyItem);

            // A text containing a space goes only into the name; a single token such as "SRV01"
            // goes into both code and name.
            if (!string.IsNullOrWhiteSpace(initialCodeOrName))
            {
                if (initialCodeOrName.Contains(" "))
                {
                    txtName.Text = initialCodeOrName;
                }
                else
                {
                    txtCode.Text = initialCodeOrName;
                    txtName.Text = initialCodeOrName;
                }
            }
        }

        protected override void LoadData()
        {
            // Units are loaded before the service so that the unit ID set in LoadService can be
            // matched against the lookup's data source.
            LoadUnits();

            if (RecordId <= 0)
                return;

            LoadService(RecordId);
        }

        private void LoadService(int serviceId)
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // The company filter means an ID belonging to another company loads nothing, and
                // the editors keep their initial values.
                var service = context.services.FirstOrDefault(x => x.ID == serviceId && x.CompanyId == MainForm.ActiveCompanyId);

                if (service == null)
                    return;

                txtCode.Text = service.Code;
                txtName.Text = service.Name;

                if (service.UnitId.HasValue)
                    lookUpUnit.EditValue = service.UnitId.Value;

                // A missing price is shown as 0.
                spinPrice.Value = service.Price ?? 0;
                toggleStatus.IsOn = service.Status;
                SavedServiceId = service.ID;
            }
        }

        private void LoadUnits()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Only active units are listed, sorted by name.
                var units = context.units
                    .Where(x => x.IsActive)
                    .OrderBy(x => x.Name)
                    .Select(x => new
                    {
                        x.ID,
                        x.Name
                    })
                    .ToList();

                lookUpUnit.Properties.DataSource = units;
                // Only a brand-new record (RecordId exactly 0) gets a default; the unit named
                // "ADET" is preselected if it exists, otherwise the lookup stays empty.
                if (RecordId == 0)
                {
                    var defaultUnitId = units
                        .Where(x => x.Name == "ADET")
                        .Select(x => (int?)x.ID)
                        .FirstOrDefault();

                    if (defaultUnitId.HasValue)
                        lookUpUnit.EditValue = defaultUnitId.Value;
                }
            }
        }

        protected override bool ValidateForm()
        {
            // Values are trimmed here and in SaveRecord in the same way, so the checks apply to
            // the text that is actually stored.
            var code = txtCode.Text?.Trim();
            var name = txtName.Text?.Trim();

            if (string.IsNullOrWhiteSpace(code))
            {
                ShowWarning(LanguageManager.T("Form.Service.CodeRequired"));
                txtCode.Focus();
                return false;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                ShowWarning(LanguageManager.T("Form.Service.NameRequired"));
                txtName.Focus();
                return false;
            }

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Excluding RecordId stops an edited record from clashing with its own code; for a
                // new record with RecordId 0, any row with the same code in the company counts as
                // a duplicate.
                var duplicate = context.services.Any(x =>
                    x.Code == code &&
                    x.ID != RecordId &&
                    x.CompanyId == MainForm.ActiveCompanyId);

                if (duplicate)
                {
                    ShowWarning(LanguageManager.T("Form.Service.CodeUsed"));
                    txtCode.Focus();
                    return false;
                }
            }

            return true;
        }

        protected override bool SaveRecord()
        {
            var code = txtCode.Text?.Trim();
            var name = txtName.Text?.Trim();
            // EditValue may hold a boxed int or some other type; as a fallback its text is parsed,
            // so "5" becomes 5. Anything else leaves the unit null.
            int? unitId = lookUpUnit.EditValue as int?;
            if (!unitId.HasValue &&
                lookUpUnit.EditValue != null &&
                int.TryParse(lookUpUnit.EditValue.ToString(), out var parsedUnitId))
            {
                unitId = parsedUnitId;
            }

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                Service entity;

                // For a positive RecordId the existing row is updated; if no row has that ID, a
                // new Service is added and inserted instead.
                if (RecordId > 0)
                {
                    entity = context.services.FirstOrDefault(x => x.ID == RecordId) ?? new Service();
                    if (entity.ID == 0)
                        context.services.Add(entity);
                }
                else
                {
                    entity = new Service();
                    context.services.Add(entity);
                }

                entity.Code = code;
                entity.Name = name;
                entity.UnitId = unitId;
                entity.Price = spinPrice.Value;
                entity.Status = toggleStatus.IsOn;
                // CompanyId is overwritten with the active company on every save.
                entity.CompanyId = MainForm.ActiveCompanyId;

                context.SaveChanges();

                // The ID is read after SaveChanges. Storing it in RecordId means a second save
                // from the same form goes through the update branch instead of inserting another
                // row.
                SavedServiceId = entity.ID;
                RecordId = entity.ID;
                return true;
            }
        }
    }
}
