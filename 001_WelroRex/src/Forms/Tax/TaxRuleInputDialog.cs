/*
 * A modal form that collects one tax rule through three lookup lists (zones, classes, customer
 * categories), a rate spinner, a reverse-charge check box and an invoice text box. The constructor
 * builds and lays out every control. The save handler is the only other code: it copies the
 * editors' values into the read-only Selected properties and then closes the dialog with OK.
 * Callers should read those properties only after ShowDialog returns OK, because after Cancel they
 * hold their defaults or values left from an incomplete save attempt.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using WelroRex.Core.Entities;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WelroRex.Forms.Tax
{
    internal class TaxRuleInputDialog : XtraForm
    {
        private LookUpEdit cmbZone;
        private LookUpEdit cmbClass;
        private LookUpEdit cmbCategory;
        private SpinEdit txtRate;
        private CheckEdit chkReverseCharge;
        private TextEdit txtInvoiceText;

        /// <summary>
        /// Only the save handler sets these properties, so they stay zero, false or null until it
        /// runs.
        /// </summary>
        public int SelectedZoneId { get; private set; }
        public int SelectedClassId { get; private set; }
        public int SelectedCategoryId { get; private set; }
        public decimal SelectedRate { get; private set; }
        public bool SelectedIsReverseCharge { get; private set; }
        public string? SelectedInvoiceText { get; private set; }

        /// <summary>
        /// Each list becomes a lookup data source as it is. The first item of each non-empty list
        /// is preselected, and an empty list leaves its editor without a value, which then blocks
        /// saving.
        /// </summary>
        public TaxRuleInputDialog(List<TaxZone> zones, List<TaxClass> classes, List<CustomerTaxCategory> categories)
        {
            this.Text = "Yeni Vergi Kuralı";
            this.ClientSize = new System.Drawing.Size(500, 320);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimizeBox = false;
            this.MaximizeBox = false;

            var layoutControl = new LayoutControl { Dock = DockStyle.Fill };
            cmbZone = new LookUpEdit();
            cmbZone.Properties.DataSource = zones;
            cmbZone.Properties.DisplayMember = "Name";
            cmbZone.Properties.ValueMember = "ID";
            cmbZone.Properties.ShowHeader = false;
            cmbZone.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name", "Bölge"));
            // EditValue takes the ID to match ValueMember, so the editor shows the first zone's
            // Name.
            if (zones.Count > 0) cmbZone.EditValue = zones[0].ID;

            cmbClass = new LookUpEdit();
            cmbClass.Properties.DataSource = classes;
            cmbClass.Properties.DisplayMember = "Name";
            cmbClass.Properties.ValueMember = "ID";
            cmbClass.Properties.ShowHeader = false;
            cmbClass.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name", "Sınıf"));
            if (classes.Count > 0) cmbClass.EditValue = classes[0].ID;

            cmbCategory = new LookUpEdit();
            cmbCategory.Properties.DataSource = categories;
            cmbCategory.Properties.DisplayMember = "Name";
            cmbCategory.Properties.ValueMember = "ID";
            cmbCategory.Properties.ShowHeader = false;
            cmbCategory.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name", "Kategori"));
            if (categories.Count > 0) cmbCategory.EditValue = categories[0].ID;

            // The rate is a percentage kept between 0 and 100 and changes in steps of 1.
            txtRate = new SpinEdit();
            txtRate.Properties.MinValue = 0;
            txtRate.Properties.MaxValue = 100;
            txtRate.Properties.Increment = 1.0M;
            txtRate.EditValue = 19.0M; // Default VAT

            chkReverseCharge = new CheckEdit();
            txtInvoiceText = new TextEdit();

            layoutControl.Controls.AddRange(new Control[] { cmbZone, cmbClass, cmbCategory, txtRate, chkReverseCharge, txtInvoiceText });

            // Layout
            var root = layoutControl.Root;
            root.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            root.GroupBordersVisible = false;
            // Clearing the root's items first means only the six items added below appear, in this
            // top-to-bottom order.
            root.Items.Clear();

            root.AddItem(new LayoutControlItem { Control = cmbZone, Text = "Bölge", TextLocation = DevExpress.Utils.Locations.Left });
            root.AddItem(new LayoutControlItem { Control = cmbClass, Text = "Sınıf", TextLocation = DevExpress.Utils.Locations.Left });
            root.AddItem(new LayoutControlItem { Control = cmbCategory, Text = "Müşteri Tipi", TextLocation = DevExpress.Utils.Locations.Left });
            root.AddItem(new LayoutControlItem { Control = txtRate, Text = "Oran (%)", TextLocation = DevExpress.Utils.Locations.Left });
            root.AddItem(new LayoutControlItem { Control = chkReverseCharge, Text = "Ters Yükleme" });
            root.AddItem(new LayoutControlItem { Control = txtInvoiceText, Text = "Fatura Metni", TextLocation = DevExpress.Utils.Locations.Left });

            var btnSave = new SimpleButton { Text = "Kaydet" };
            // Cancel closes the form through its own DialogResult without running the save logic.
            // Save has none, so its handler decides whether the form closes.
            var btnCancel = new SimpleButton { Text = "İptal", DialogResult = DialogResult.Cancel };

            btnSave.Click += (s, e) => {
                // Each lookup must hold an int ID. Otherwise the handler returns without setting
                // DialogResult and the form stays open, but the IDs checked before it stay
                // assigned. For example, with zone 3 chosen and the class empty, SelectedZoneId
                // becomes 3 and the dialog remains open.
                if (cmbZone.EditValue is not int zoneId) return;
                SelectedZoneId = zoneId;
                if (cmbClass.EditValue is not int classId) return;
                SelectedClassId = classId;
                if (cmbCategory.EditValue is not int catId) return;
                SelectedCategoryId = catId;

                // The spinner's boxed value is converted to decimal, so the default 19.0M gives a
                // rate of 19.0.
                SelectedRate = Convert.ToDecimal(txtRate.EditValue);
                SelectedIsReverseCharge = chkReverseCharge.Checked;
                // Surrounding spaces are trimmed, so "  note  " becomes "note". An empty box gives
                // an empty string rather than null.
                SelectedInvoiceText = txtInvoiceText.Text?.Trim();
                
                // Setting DialogResult on the modal form closes it, and ShowDialog returns OK.
                this.DialogResult = DialogResult.OK;
            };

            var panel = new PanelControl() { Dock = DockStyle.Bottom, Height = 50, BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder };
            // The buttons use absolute positions in the bottom panel. Save starts at x 240 and
            // Cancel at x 370, each 120 wide, so the right edge lands at 490 inside the 500-pixel
            // client width.
            btnSave.Location = new System.Drawing.Point(240, 10);
            btnSave.Size = new System.Drawing.Size(120, 30);
            btnCancel.Location = new System.Drawing.Point(370, 10);
            btnCancel.Size = new System.Drawing.Size(120, 30);
            
            panel.Controls.Add(btnSave);
            panel.Controls.Add(btnCancel);

            this.Controls.Add(layoutControl);
            this.Controls.Add(panel);
            // Enter runs the same Save click handler and Esc acts as Cancel.
            this.AcceptButton = btnSave;
            this.CancelButton = btnCancel;
        }
    }
}
