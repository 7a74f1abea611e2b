/*
 * Dialog that lets the user pick one active company. On Load it lists active companies sorted by
 * code, then name, and focuses the row of the currently active company. Double-click, Enter or the
 * Select button all go through SelectCompany. That method fills SelectedCompanyId and
 * SelectedCompanyName from the focused row and closes with OK, or warns when no row is focused.
 * Cancel and Escape close through CancelButton and leave both properties unset.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Data;
using WelroRex.Localization;

namespace WelroRex
{
    /// <summary>
    /// Aktif şirketlerden birini seçtiren liste (MainForm.SwitchActiveCompany açar).
    /// DialogResult.OK sonrası SelectedCompanyId / SelectedCompanyName doludur.
    /// </summary>
    public class CompanyListForSelect : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>Seçilen şirketin ID'si (DialogResult.OK sonrası dolu olur).</summary>
        public int? SelectedCompanyId { get; private set; }

        /// <summary>Seçilen şirketin görünen adı ("Kod - Ad").</summary>
        public string SelectedCompanyName { get; private set; }

        private DevExpress.XtraGrid.GridControl gridControlList;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private SimpleButton btnSelect;
        private SimpleButton btnCancel;

        public CompanyListForSelect()
        {
            InitializeComponent();
            // The data is loaded in the Load event instead of the constructor, so the query runs
            // only when the dialog is shown.
            Load += CompanyListForSelect_Load;
            gridView1.DoubleClick += (s, e) => SelectCompany();
            gridView1.KeyDown += GridView1_KeyDown;
            btnSelect.Click += (s, e) => SelectCompany();
        }

        private void InitializeComponent()
        {
            gridControlList = new DevExpress.XtraGrid.GridControl();
            gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            ((System.ComponentModel.ISupportInitialize)gridControlList).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridView1).BeginInit();
            SuspendLayout();

            gridControlList.Dock = DockStyle.Fill;
            gridControlList.MainView = gridView1;
            gridControlList.Name = "gridControlList";
            gridControlList.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridView1 });
            gridView1.GridControl = gridControlList;
            gridView1.Name = "gridView1";
            gridView1.OptionsBehavior.Editable = false;
            gridView1.OptionsView.ShowGroupPanel = false;

            var panelBottom = new PanelControl { Dock = DockStyle.Bottom, Height = 44 };
            btnSelect = new SimpleButton { Name = "btnSelect", Text = LanguageManager.T("Common.Select"), Size = new Size(100, 30), Anchor = AnchorStyles.Right | AnchorStyles.Top };
            btnCancel = new SimpleButton { Name = "btnCancel", Text = LanguageManager.T("Common.Cancel"), Size = new Size(100, 30), Anchor = AnchorStyles.Right | AnchorStyles.Top, DialogResult = DialogResult.Cancel };
            btnSelect.Location = new Point(panelBottom.Width - 212, 7);
            btnCancel.Location = new Point(panelBottom.Width - 106, 7);
            panelBottom.Controls.Add(btnSelect);
            panelBottom.Controls.Add(btnCancel);

            ClientSize = new Size(560, 380);
            Controls.Add(gridControlList);
            Controls.Add(panelBottom);
            CancelButton = btnCancel;
            Name = "CompanyListForSelect";
            Text = LanguageManager.T("Menu.ChangeCompany");
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            ((System.ComponentModel.ISupportInitialize)gridControlList).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridView1).EndInit();
            ResumeLayout(false);
        }

        private void CompanyListForSelect_Load(object sender, EventArgs e)
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // The anonymous type's properties ID, Code and Name become the grid column names,
                // which the caption setup, the focus loop and SelectCompany all look up by string.
                var companies = db.companies
                    .Where(x => x.IsActive)
                    .OrderBy(x => x.Code)
                    .ThenBy(x => x.Name)
                    .Select(x => new { x.ID, x.Code, x.Name })
                    .ToList();
                gridControlList.DataSource = companies;
            }

            if (gridView1.Columns["ID"] != null) gridView1.Columns["ID"].Visible = false;
            if (gridView1.Columns["Code"] != null) gridView1.Columns["Code"].Caption = LanguageManager.T("Form.Company.Code");
            if (gridView1.Columns["Name"] != null) gridView1.Columns["Name"].Caption = LanguageManager.T("Form.Company.Name");

            // Aktif şirketi odakla
            if (MainForm.ActiveCompanyId.HasValue)
            {
                // Scans the visible rows for the active company's ID. If that company is inactive
                // it is not listed, and the default focus stays.
                for (int i = 0; i < gridView1.RowCount; i++)
                {
                    if (Convert.ToInt32(gridView1.GetRowCellValue(i, "ID")) == MainForm.ActiveCompanyId.Value)
                    {
                        gridView1.FocusedRowHandle = i;
                        break;
                    }
                }
            }
        }

        private void GridView1_KeyDown(object sender, KeyEventArgs e)
        {
            // Marking Enter as handled stops further default processing of the key after the
            // selection.
            if (e.KeyCode == Keys.Enter)
            {
                SelectCompany();
                e.Handled = true;
            }
        }

        private void SelectCompany()
        {
            // A negative FocusedRowHandle means no data row is focused, for example when the list
            // is empty.
            if (gridView1.FocusedRowHandle >= 0)
            {
                var code = Convert.ToString(gridView1.GetFocusedRowCellValue("Code"));
                var name = Convert.ToString(gridView1.GetFocusedRowCellValue("Name"));
                SelectedCompanyId = Convert.ToInt32(gridView1.GetFocusedRowCellValue("ID"));
                // Code "01" with name "Merkez" gives "01 - Merkez". A blank code gives just the
                // name.
                SelectedCompanyName = string.IsNullOrWhiteSpace(code) ? name : $"{code} - {name}";
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                Helpers.BravatixMessageBox.Show(LanguageManager.T("Validation.SelectItem"), LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
