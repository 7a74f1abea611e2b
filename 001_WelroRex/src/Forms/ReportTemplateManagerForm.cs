/*
 * Shows the active report templates from the database in a read-only grid and lets the user act on
 * the focused row. Each button acts on that row: it opens a designer dialog, deactivates the
 * template, or saves its stored layout bytes to a .repx file. After the designer closes or a
 * delete is confirmed, LoadTemplates runs again with a new context, so the grid shows the current
 * database state.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Localization;

namespace WelroRex.Forms
{
    /// <summary>
    /// Rapor Şablonu Yönetim Ekranı
    /// </summary>
    public class ReportTemplateManagerForm : XtraForm
    {
        private GridControl grid;
        private GridView view;
        private SimpleButton btnOpenDesigner;
        private SimpleButton btnDelete;
        private SimpleButton btnExport;

        public ReportTemplateManagerForm()
        {
            InitializeComponent();
            // Loading is tied to the Load event, so the database is first read when the form
            // loads, not when it is constructed.
            this.Load += ReportTemplateManagerForm_Load;
        }

        private void InitializeComponent()
        {
            this.Text = LanguageManager.T("Form.ReportTemplate.Title");
            this.ClientSize = new Size(900, 500);
            this.StartPosition = FormStartPosition.CenterParent;

            // Grid
            grid = new GridControl { Dock = DockStyle.Fill };
            view = new GridView(grid);
            grid.MainView = view;
            grid.ViewCollection.Add(view);
            view.OptionsBehavior.Editable = false;
            view.OptionsSelection.EnableAppearanceFocusedRow = true;
            view.FocusRectStyle = DrawFocusRectStyle.RowFullFocus;

            // Bottom buttons
            var pnlBottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44 };
            
            btnOpenDesigner = new SimpleButton { Text = LanguageManager.T("Form.ReportTemplate.OpenDesigner"), Width = 120 };
            btnExport = new SimpleButton { Text = LanguageManager.T("Form.ReportTemplate.Export"), Width = 140 };
            btnDelete = new SimpleButton { Text = LanguageManager.T("Common.Delete"), Width = 100 };
            
            pnlBottom.Controls.AddRange(new Control[] { btnOpenDesigner, btnExport, btnDelete });

            this.Controls.Add(grid);
            this.Controls.Add(pnlBottom);

            // Events
            btnOpenDesigner.Click += BtnOpenDesigner_Click;
            btnDelete.Click += BtnDelete_Click;
            btnExport.Click += BtnExport_Click;
        }

        private void ReportTemplateManagerForm_Load(object sender, EventArgs e)
        {
            LoadTemplates();
        }

        private void LoadTemplates()
        {
            // Each load opens its own context, so the rows bound to the grid are detached from any
            // later context.
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Sorting descending on a bool puts true first, so default templates come before
                // the others, each group ordered by Type.
                var list = db.reportTemplates
                    .Where(t => t.IsActive)
                    .OrderByDescending(t => t.IsDefault)
                    .ThenBy(t => t.Type)
                    .ToList();
                
                // The column lookups below run after binding, because the grid's columns come from
                // the bound ReportTemplate properties.
                grid.DataSource = list;

                // Kolon başlıklarını çevir
                try
                {
                    // Each column change has its own try block, so one failed lookup does not skip
                    // the other changes.
                    if (view.Columns["ReportLayout"] != null)
                        view.Columns["ReportLayout"].Visible = false;
                }
                catch { }
                try
                {
                    if (view.Columns["Name"] != null)
                        view.Columns["Name"].Caption = LanguageManager.T("Common.Name");
                }
                catch { }
                try
                {
                    if (view.Columns["Type"] != null)
                        view.Columns["Type"].Caption = LanguageManager.T("Common.Type");
                }
                catch { }
                try
                {
                    if (view.Columns["IsDefault"] != null)
                        view.Columns["IsDefault"].Caption = LanguageManager.T("Common.Default");
                }
                catch { }
            }
        }

        private ReportTemplate GetFocusedTemplate()
        {
            int row = view.FocusedRowHandle;
            // A negative handle means no data row is focused, for example when the grid is empty.
            if (row < 0) return null;
            return view.GetRow(row) as ReportTemplate;
        }

        private void BtnOpenDesigner_Click(object sender, EventArgs e)
        {
            var template = GetFocusedTemplate();
            if (template == null) return;

            // The designer gets the template's Type and ID and is shown modally, so the list
            // reload below waits until it closes.
            using (var designer = new ReportDesignerForm(template.Type, template.ID))
            {
                designer.StartPosition = FormStartPosition.CenterParent;
                designer.ShowDialog(this);
            }

            // Refresh list after designer closes
            LoadTemplates();
        }

        private void BtnDelete_Click(object sender, EventArgs e)
        {
            var template = GetFocusedTemplate();
            if (template == null) return;

            var result = XtraMessageBox.Show(
                string.Format(LanguageManager.T("Form.ReportTemplate.DeleteConfirm"), template.Name),
                LanguageManager.T("MsgTitle.Confirm"),
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            // Any answer other than Yes, including closing the box, cancels the delete.
            if (!result.Equals(DialogResult.Yes)) return;

            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // The template is looked up again by ID in a new context because the grid row is
                // detached; Find returns null if the row no longer exists.
                var dbTemplate = db.reportTemplates.Find(template.ID);
                if (dbTemplate != null)
                {
                    // This is a soft delete: the row stays in the table, but LoadTemplates filters
                    // on IsActive, so it drops out of the list.
                    dbTemplate.IsActive = false;
                    db.SaveChanges();
                }
            }

            LoadTemplates();
        }

        private void BtnExport_Click(object sender, EventArgs e)
        {
            var template = GetFocusedTemplate();
            if (template == null) return;

            // A null or zero-length layout has nothing to export, so the user gets a warning and
            // no file is written.
            if (template.ReportLayout == null || template.ReportLayout.Length == 0)
            {
                XtraMessageBox.Show(
                    LanguageManager.T("Form.ReportTemplate.LayoutNotFound"),
                    LanguageManager.T("MsgTitle.Warning"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            using (var dlg = new SaveFileDialog
            {
                Filter = "DevExpress Report (*.repx)|*.repx",
                FileName = template.Name + ".repx"
            })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                // The bytes come from the grid's copy of the template, as read at the last reload,
                // and are written unchanged to the chosen path.
                System.IO.File.WriteAllBytes(dlg.FileName, template.ReportLayout);
                XtraMessageBox.Show(
                    LanguageManager.T("Form.ReportTemplate.Exported"),
                    LanguageManager.T("MsgTitle.Info"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
        }
    }
}
