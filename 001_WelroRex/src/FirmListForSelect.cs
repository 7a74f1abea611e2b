/*
 * Modal picker for a current account. It loads the active company's active accounts into a grid,
 * filters them from a search box, and returns the chosen row's ID and name through two properties
 * with DialogResult.OK. The constructor builds every control in code, while data loading and
 * column setup wait for the Load event. Double click, Enter in the grid, Enter in the search box
 * and the Select button all end in SelectFirm, which does nothing unless the focused row is an
 * account row.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Data;
using WelroRex.Data.ViewModels;
using WelroRex.Localization;

namespace WelroRex
{
    /// <summary>
    /// Cari hesap seçim listesi: aktif şirketin aktif carileri (kod, ünvan, yetkili, GSM, bakiye); arama kutusu,
    /// çift tıklama / Enter / Seç ile seçilen carinin ID ve ünvanı döner.
    /// </summary>
    public class FirmListForSelect : XtraForm
    {
        /// <summary>Seçilen carinin ID'si (DialogResult.OK sonrası dolu olur).</summary>
        public int SeciliFirmaID { get; private set; }

        /// <summary>Seçilen carinin ünvanı.</summary>
        public string SeciliFirmaAdi { get; private set; }

        private readonly TextEdit _txtSearch;
        private readonly GridControl gridControlList;
        private readonly GridView gridView1;
        private readonly SimpleButton _btnSelect;
        private readonly SimpleButton _btnCancel;

        public FirmListForSelect()
        {
            Text = LanguageManager.T("Validation.SelectAccount");
            Size = new Size(800, 500);
            StartPosition = FormStartPosition.CenterParent;
            KeyPreview = true;

            var panelTop = new PanelControl { Dock = DockStyle.Top, Height = 44, BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder };
            var lblSearch = new LabelControl { Text = LanguageManager.T("Common.Search") + ":", Location = new Point(8, 12) };
            _txtSearch = new TextEdit { Name = "txtSearch", Location = new Point(60, 8), Width = 350 };
            _txtSearch.Properties.NullValuePrompt = LanguageManager.T("Common.Code") + " / " + LanguageManager.T("Entity.CariHesap.Definition") + "...";
            _txtSearch.Properties.NullValuePromptShowForEmptyValue = true;
            // Each text change reapplies the grid's find filter with the trimmed text; null text
            // is passed through as null.
            _txtSearch.EditValueChanged += (s, e) => gridView1.ApplyFindFilter(_txtSearch.Text?.Trim());
            _txtSearch.KeyDown += (s, e) =>
            {
                // Enter in the search box takes the first row of the filtered list, handle 0. When
                // the filter leaves no data rows, nothing happens and the key is not marked
                // handled.
                if (e.KeyCode == Keys.Enter && gridView1.DataRowCount > 0)
                {
                    gridView1.FocusedRowHandle = 0;
                    SelectFirm();
                    e.Handled = true;
                }
            };
            panelTop.Controls.Add(lblSearch);
            panelTop.Controls.Add(_txtSearch);

            gridControlList = new GridControl { Name = "gridControlList", Dock = DockStyle.Fill };
            gridView1 = new GridView(gridControlList) { Name = "gridView1" };
            gridControlList.MainView = gridView1;
            gridView1.OptionsBehavior.Editable = false;
            gridView1.OptionsView.ShowGroupPanel = false;
            gridView1.DoubleClick += (s, e) => SelectFirm();
            gridView1.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    SelectFirm();
                    e.Handled = true;
                }
            };

            var panelBottom = new PanelControl { Dock = DockStyle.Bottom, Height = 44, BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder };
            _btnSelect = new SimpleButton { Name = "btnSelect", Text = LanguageManager.T("Common.Select"), Width = 100, Height = 30, Dock = DockStyle.Right };
            // The cancel button carries DialogResult.Cancel and is also the form's CancelButton,
            // so clicking it or pressing Escape closes the form with Cancel and leaves both
            // selection properties at their defaults.
            _btnCancel = new SimpleButton { Name = "btnCancel", Text = LanguageManager.T("Common.Cancel"), Width = 100, Height = 30, Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };
            _btnSelect.Click += (s, e) => SelectFirm();
            panelBottom.Controls.Add(_btnSelect);
            panelBottom.Controls.Add(_btnCancel);
            CancelButton = _btnCancel;

            // Because the filling grid is added first, it gets the lowest child index. WinForms
            // docks the two panels before it, and the grid takes only the space between them.
            Controls.Add(gridControlList);
            Controls.Add(panelTop);
            Controls.Add(panelBottom);

            Load += FirmListForSelect_Load;
        }

        private void FirmListForSelect_Load(object sender, EventArgs e)
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // The company ID is read once, and only rows of that company with Status true are
                // kept. ToList runs the query before the context is disposed.
                var companyId = MainForm.ActiveCompanyId;
                var firms = db.cariHesapListViews
                    .Where(f => f.CompanyId == companyId && f.Status)
                    .OrderBy(f => f.Code)
                    .ToList();
                gridControlList.DataSource = new BindingList<CariHesapListViewModel>(firms);
            }

            foreach (DevExpress.XtraGrid.Columns.GridColumn column in gridView1.Columns)
                column.Visible = false;
            ShowColumn("Code", LanguageManager.T("Common.Code"), 110, 0);
            ShowColumn("Definition", LanguageManager.T("Entity.CariHesap.Definition"), 300, 1);
            ShowColumn("ContactPerson", LanguageManager.T("Form.CariHesap.ContactPerson"), 140, 2);
            ShowColumn("GSM", LanguageManager.T("Form.CariHesap.GSM"), 110, 3);
            ShowColumn("BalanceDisplay", LanguageManager.T("Common.Balance"), 120, 4);
            // Focus goes to the search box, so the user can start filtering by typing as soon as
            // the form opens.
            _txtSearch.Focus();
        }

        private void ShowColumn(string fieldName, string caption, int width, int index)
        {
            var column = gridView1.Columns[fieldName];
            // A field name that the view model lacks is skipped silently instead of failing.
            if (column == null) return;
            column.Caption = caption;
            column.Width = width;
            column.Visible = true;
            column.VisibleIndex = index;
        }

        private void SelectFirm()
        {
            var row = gridView1.GetFocusedRow() as CariHesapListViewModel;
            if (row == null) return;
            // Both properties are filled before DialogResult is set, so a caller that reads them
            // after ShowDialog returns OK sees this row's values.
            SeciliFirmaID = row.ID;
            SeciliFirmaAdi = row.Definition;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
