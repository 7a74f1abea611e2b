/*
 * Edits one storage location inside a warehouse, whether new (locationId 0) or existing. The form
 * is built in code at fixed positions. LoadData fills the parent list and the fields through
 * WarehouseLocationService, and the save button turns the fields into a new WarehouseLocation
 * object that the same service stores. The Types array links the type combo's item positions to
 * enum values in both directions, so its order and the combo's item order must match.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Core.Entities;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Services;

namespace WelroRex
{
    /// <summary>
    /// Depo lokasyonu kartı (koridor / raf / bölme / hücre): WarehouseLocationListForm'un Yeni / Düzenle düğmeleri açar.
    /// </summary>
    public class WarehouseLocationProcessForm : XtraForm
    {
        /// <summary>
        /// Both IDs are fixed for the life of the dialog; the warehouse ID limits the parent
        /// choices and is written into the saved location.
        /// </summary>
        private readonly int _warehouseId;
        private readonly int _locationId;
        private readonly WarehouseLocationService _service;

        private LookUpEdit lueParent;
        private ComboBoxEdit cmbType;
        private TextEdit txtCode;
        private TextEdit txtName;
        private SpinEdit seSortOrder;
        private SpinEdit seCapacity;
        private CheckEdit chkActive;
        private SimpleButton btnSave;
        private SimpleButton btnCancel;

        /// <summary>
        /// Index i here is combo item i: Koridor 0, Raf 1, Bolme 2, Hucre 3.
        /// </summary>
        private static readonly WarehouseLocationType[] Types =
        {
            WarehouseLocationType.Koridor, WarehouseLocationType.Raf, WarehouseLocationType.Bolme, WarehouseLocationType.Hucre
        };

        public WarehouseLocationProcessForm(int warehouseId, int locationId)
        {
            _warehouseId = warehouseId;
            _locationId = locationId;
            _service = new WarehouseLocationService(MainForm.ConnectionString);

            Text = LanguageManager.T("Form.WarehouseLocation.ProcessTitle");
            Size = new Size(440, 330);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            // The controls must exist before LoadData writes to them, hence this order.
            InitializeComponents();
            LoadData();
        }

        private void InitializeComponents()
        {
            // Each row advances 32 pixels, and labels sit 3 pixels lower than their editors so
            // their text lines up. The last row adds 42 to leave a gap above the buttons.
            int y = 20;

            var lblParent = new LabelControl { Text = LanguageManager.T("Form.WarehouseLocation.Parent"), Location = new Point(20, y + 3) };
            lueParent = new LookUpEdit { Location = new Point(150, y), Width = 250 };
            // The lookup shows a location's FullPath, but its EditValue is the location ID, which
            // BtnSave_Click reads back as ParentId.
            lueParent.Properties.DisplayMember = "FullPath";
            lueParent.Properties.ValueMember = "ID";
            lueParent.Properties.NullText = string.Empty;
            Controls.Add(lblParent);
            Controls.Add(lueParent);
            y += 32;

            var lblType = new LabelControl { Text = LanguageManager.T("Form.WarehouseLocation.LocationType"), Location = new Point(20, y + 3) };
            cmbType = new ComboBoxEdit { Location = new Point(150, y), Width = 150 };
            cmbType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            cmbType.Properties.Items.AddRange(new object[]
            {
                LanguageManager.T("Form.WarehouseLocation.TypeKoridor"),
                LanguageManager.T("Form.WarehouseLocation.TypeRaf"),
                LanguageManager.T("Form.WarehouseLocation.TypeBolme"),
                LanguageManager.T("Form.WarehouseLocation.TypeHucre")
            });
            cmbType.SelectedIndex = 0;
            Controls.Add(lblType);
            Controls.Add(cmbType);
            y += 32;

            var lblCode = new LabelControl { Text = LanguageManager.T("Form.WarehouseLocation.Code"), Location = new Point(20, y + 3) };
            txtCode = new TextEdit { Location = new Point(150, y), Width = 150 };
            Controls.Add(lblCode);
            Controls.Add(txtCode);
            y += 32;

            var lblName = new LabelControl { Text = LanguageManager.T("Form.WarehouseLocation.Name"), Location = new Point(20, y + 3) };
            txtName = new TextEdit { Location = new Point(150, y), Width = 250 };
            Controls.Add(lblName);
            Controls.Add(txtName);
            y += 32;

            var lblSort = new LabelControl { Text = LanguageManager.T("Form.WarehouseLocation.SortOrder"), Location = new Point(20, y + 3) };
            seSortOrder = new SpinEdit { Location = new Point(150, y), Width = 80 };
            seSortOrder.Properties.IsFloatValue = false;
            Controls.Add(lblSort);
            Controls.Add(seSortOrder);
            y += 32;

            var lblCapacity = new LabelControl { Text = LanguageManager.T("Form.WarehouseLocation.Capacity"), Location = new Point(20, y + 3) };
            seCapacity = new SpinEdit { Location = new Point(150, y), Width = 80 };
            seCapacity.Properties.IsFloatValue = false;
            chkActive = new CheckEdit { Text = LanguageManager.T("Common.Active"), Location = new Point(250, y), Width = 120, Checked = true };
            Controls.Add(lblCapacity);
            Controls.Add(seCapacity);
            Controls.Add(chkActive);
            y += 42;

            btnSave = new SimpleButton { Text = LanguageManager.T("Common.Save"), Location = new Point(190, y), Width = 100 };
            btnSave.Click += BtnSave_Click;
            Controls.Add(btnSave);

            btnCancel = new SimpleButton { Text = LanguageManager.T("Common.Cancel"), Location = new Point(300, y), Width = 100 };
            btnCancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
            Controls.Add(btnCancel);
        }

        private void LoadData()
        {
            // The location being edited is left out of its own parent choices. For a new location
            // (ID 0), every location of the warehouse is offered.
            var parents = _service.GetLocationsByWarehouse(_warehouseId)
                .Where(l => l.ID != _locationId)
                .OrderBy(l => l.FullPath)
                .ToList();
            lueParent.Properties.DataSource = parents;

            if (_locationId == 0) return;

            var location = _service.GetLocation(_locationId);
            if (location == null) return;

            lueParent.EditValue = location.ParentId;
            // A type not found in Types gives IndexOf -1, which Math.Max turns into 0, so such a
            // location shows as Koridor and is saved as Koridor unless changed.
            cmbType.SelectedIndex = Math.Max(0, Array.IndexOf(Types, location.LocationType));
            txtCode.Text = location.Code;
            txtName.Text = location.Name;
            seSortOrder.Value = location.SortOrder;
            // A missing capacity shows as 0. On save, a value above 0 is kept (12 stays 12) and 0
            // becomes null, so an empty capacity and a zero capacity end up the same.
            seCapacity.Value = location.Capacity ?? 0;
            chkActive.Checked = location.IsActive;
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            var code = txtCode.Text?.Trim();
            // Only the code is required; the name may be left blank.
            if (string.IsNullOrEmpty(code))
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.WarehouseLocation.CodeRequired"));
                return;
            }

            try
            {
                // An empty lookup can hold either null or DBNull, and both mean a top-level
                // location with no parent.
                int? parentId = lueParent.EditValue == null || lueParent.EditValue == DBNull.Value ? (int?)null : Convert.ToInt32(lueParent.EditValue);
                // A new object is built on every save, with ID 0 for a new location or the edited
                // location's ID. CreatedDate and CreatedBy are filled here each time, and
                // SaveLocation decides what it keeps of them.
                var location = new WarehouseLocation
                {
                    ID = _locationId,
                    WarehouseId = _warehouseId,
                    CompanyId = MainForm.ActiveCompanyId,
                    ParentId = parentId,
                    LocationType = Types[Math.Max(0, cmbType.SelectedIndex)],
                    Code = code,
                    Name = txtName.Text?.Trim(),
                    SortOrder = (int)seSortOrder.Value,
                    Capacity = seCapacity.Value > 0 ? (int)seCapacity.Value : (int?)null,
                    IsActive = chkActive.Checked,
                    CreatedDate = DateTime.Now,
                    CreatedBy = MainForm.ActiveUserLogin
                };
                _service.SaveLocation(location);

                // The dialog closes with OK only after SaveLocation returns without throwing.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (InvalidOperationException ex)
            {
                // An InvalidOperationException's message is shown as a plain warning, and any
                // other error is shown through the SaveError format. In both cases the dialog
                // stays open for another try.
                BravatixMessageBox.ShowWarning(ex.Message);
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(string.Format(LanguageManager.T("Validation.SaveError"), ex.Message));
            }
        }
    }
}
