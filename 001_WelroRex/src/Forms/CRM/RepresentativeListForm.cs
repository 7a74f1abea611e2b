/*
 * Lists representatives in a read-only grid and lets the user add, edit or delete them. The
 * constructor hands the designer-built grid to the base list form and sets its toolbar options.
 * LoadData builds a LinqServerModeSource over a context held in _listContext, filtered to the
 * active company when there is one; the grid fetches rows through that query as it needs them, so
 * the context stays open until the next load or the form closes. ConfigureGridColumns then hides,
 * orders and labels the columns. New and edit open RepresentativeProcessForm modally and reload
 * only on OK; delete asks first, then removes the row through its own short-lived context.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data.Linq;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex.Forms.CRM
{
    /// <summary>Temsilci listesi formu — liste görünümü, yeni / düzenle / sil.</summary>
    public class RepresentativeListForm : BaseListForm
    {
        /// <summary>
        /// Context behind the live server-mode query; replaced on each load and released on close.
        /// </summary>
        private SuiteDbContext _listContext;
        private IContainer components;
        private DevExpress.XtraGrid.GridControl gridControlList;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;

        /// <summary>Yetki modülü: Temsilciler.</summary>
        protected override AppPermission? FormModule => AppPermission.Representatives;

        public RepresentativeListForm()
        {
            InitializeComponent();

            // Runs after InitializeComponent because it passes the grid and view the designer just
            // created.
            SetGridControl(gridControlList, gridView1);

            // Liste başlık çerçevesi.
            FormTitle = LanguageManager.T("Form.Representative.ListTitle");
            ShowAutoFilterRow = true;
            MultiSelect = false;
            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;

            FormClosing += RepresentativeListForm_FormClosing;
        }

        private void RepresentativeListForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Frees the connection the server-mode source still holds; clearing the field keeps a
            // later dispose from touching it again.
            _listContext?.Dispose();
            _listContext = null;
        }

        /// <summary>
        /// Left empty: captions are set through LanguageManager in the constructor and in
        /// ConfigureGridColumns.
        /// </summary>
        protected override void ApplyLocalization() { }

        /// <summary>Veritabanından temsilcileri liste kaynağına çek.</summary>
        protected override void LoadData()
        {
            // The previous context is disposed before a new one replaces it, so repeated refreshes
            // do not leave old contexts open.
            _listContext?.Dispose();
            _listContext = new SuiteDbContext(MainForm.ConnectionString);

            IQueryable<Representative> query = _listContext.representatives;

            // Aktif firma varsa yalnızca o firmanın temsilcilerini getir.
            if (MainForm.ActiveCompanyId.HasValue)
            {
                // Becomes part of the server-side query; with no active company every
                // representative is listed.
                query = query.Where(r => r.CompanyId == MainForm.ActiveCompanyId.Value);
            }

            // KeyExpression tells the source which property identifies a row, so it must name
            // Representative's key.
            var linqSource = new LinqServerModeSource
            {
                KeyExpression = "ID",
                QueryableSource = query
            };

            mainGridControl.DataSource = linqSource;
        }

        /// <summary>İş mantığına uygun kolon görünürlüğü ve başlık etiketleri.</summary>
        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();

            // Gösterilecek kolon sırası.
            string[] showOrder = new[] { "ID", "Code", "Name", "Phone", "GSM", "Email", "CommissionRate", "Status" };
            int idx = 0;

            // Yalnızca listedeki kolonlar görünür olsun.
            foreach (GridColumn col in mainGridView.Columns)
                col.Visible = showOrder.Contains(col.FieldName);

            foreach (string fieldName in showOrder)
            {
                var col = mainGridView.Columns[fieldName];
                if (col != null)
                {
                    // Absent fields are skipped without using up a position: if "GSM" has no
                    // column, Email gets index 4 instead of 5.
                    col.VisibleIndex = idx++;
                }
            }

            // ID kolonu geniş tutulmasın.
            var idCol = mainGridView.Columns["ID"];
            if (idCol != null)
            {
                idCol.Width = 60;
                idCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            }

            var codeCol = mainGridView.Columns["Code"];
            if (codeCol != null)
            {
                codeCol.Caption = LanguageManager.T("Form.Representative.Code");
                codeCol.Width = 100;
            }

            var nameCol = mainGridView.Columns["Name"];
            if (nameCol != null)
            {
                nameCol.Caption = LanguageManager.T("Form.Representative.Name");
                nameCol.Width = 200;
            }

            var commCol = mainGridView.Columns["CommissionRate"];
            if (commCol != null)
            {
                commCol.Caption = LanguageManager.T("Form.Representative.CommissionRate");
                commCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                // N2 shows two decimals, so a rate of 12.5 reads as 12.50 with the current
                // culture's separator.
                commCol.DisplayFormat.FormatString = "N2";
                commCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
                commCol.Width = 100;
            }

            var statusCol = mainGridView.Columns["Status"];
            if (statusCol != null)
            {
                statusCol.Caption = LanguageManager.T("Form.Representative.Status");
                statusCol.Width = 70;
            }
        }

        /// <summary>Yeni temsilci kaydı için süreç formunu aç.</summary>
        protected override void OnNewRecord()
        {
            // ID 0 opens the form for a new record; the using block disposes it after the dialog
            // closes.
            using (var frm = new RepresentativeProcessForm(0))
            {
                frm.StartPosition = FormStartPosition.CenterParent;
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    // Reloads only on OK, so a cancelled dialog leaves the list as it was.
                    RefreshData();
                }
            }
        }

        /// <summary>Seçili temsilciyi düzenleme formunda aç.</summary>
        protected override void OnEditRecord()
        {
            var selected = GetSelectedRecord<Representative>();
            // Nothing is selected, so the user is warned and no form opens.
            if (selected == null)
            {
                ShowWarning(LanguageManager.T("Form.Representative.SelectRecord"), null);
                return;
            }

            using (var frm = new RepresentativeProcessForm(selected.ID))
            {
                frm.StartPosition = FormStartPosition.CenterParent;
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        /// <summary>Seçili temsilciyi veritabanından sil.</summary>
        protected override void OnDeleteRecord()
        {
            var rep = GetSelectedRecord<Representative>();
            if (rep == null)
            {
                ShowWarning(LanguageManager.T("Form.Representative.SelectRecord"), null);
                return;
            }

            // Stops when the user does not confirm; the prompt includes the representative's name.
            if (!WelroRex.Helpers.BravatixMessageBox.AskDelete(
                    LanguageManager.T("Form.Representative.DeleteConfirm", rep.Name), null)) return;

            TryExecute(() =>
            {
                // A separate context does the delete, so the list's server-mode context is not
                // used to save changes.
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // The entity is fetched again by ID because the selected row is not tracked by
                    // this context.
                    var entity = ctx.representatives.FirstOrDefault(x => x.ID == rep.ID);
                    // If the row is already gone, nothing is removed and the list is not
                    // refreshed.
                    if (entity != null)
                    {
                        ctx.representatives.Remove(entity);
                        ctx.SaveChanges();
                        // Errors from the lookup, the save or the refresh go to TryExecute along
                        // with the DeleteError text.
                        RefreshData();
                    }
                }
            }, LanguageManager.T("Form.Representative.DeleteError"));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // The base form is disposed in every case, after the components container.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a 1200×600 window, the toolbar 60 high and a read-only grid filling the
        /// rest, with the find panel always shown and the group panel hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridControlList = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolbarPanel.SuspendLayout();
            ((ISupportInitialize)(this.gridControlList)).BeginInit();
            ((ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // toolbarPanel
            // 
            this.toolbarPanel.Size = new Size(1200, 60);
            // 
            // btnNew
            // 
            this.btnNew.Appearance.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnNew.Appearance.Options.UseFont = true;
            // 
            // btnEdit
            // 
            this.btnEdit.Appearance.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnEdit.Appearance.Options.UseFont = true;
            // 
            // btnDelete
            // 
            this.btnDelete.Appearance.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnDelete.Appearance.Options.UseFont = true;
            // 
            // btnRefresh
            // 
            this.btnRefresh.Appearance.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnRefresh.Appearance.Options.UseFont = true;
            // 
            // btnPrint
            // 
            this.btnPrint.Appearance.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnPrint.Appearance.Options.UseFont = true;
            // 
            // gridControlList
            // 
            this.gridControlList.Dock = DockStyle.Fill;
            this.gridControlList.Location = new Point(0, 60);
            this.gridControlList.MainView = this.gridView1;
            this.gridControlList.Name = "gridControlList";
            this.gridControlList.Size = new Size(1200, 540);
            this.gridControlList.TabIndex = 1;
            this.gridControlList.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.GridControl = this.gridControlList;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsBehavior.ReadOnly = true;
            this.gridView1.OptionsFind.AlwaysVisible = true;
            this.gridView1.OptionsView.ShowAutoFilterRow = true;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            // 
            // RepresentativeListForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1200, 600);
            this.Controls.Add(this.gridControlList);
            this.Icon = WelroRex.Properties.Resources.AppIcon;
            this.Name = "RepresentativeListForm";
            this.Text = "Temsilci Listesi";
            this.Controls.SetChildIndex(this.toolbarPanel, 0);
            this.Controls.SetChildIndex(this.gridControlList, 0);
            this.toolbarPanel.ResumeLayout(false);
            ((ISupportInitialize)(this.gridControlList)).EndInit();
            ((ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
