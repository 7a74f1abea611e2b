/*
 * Lists audit log entries in a read-only grid, in one of two modes fixed at construction: the
 * history of a single record, or a list filtered by date range, action and user login. LoadData
 * builds an IQueryable over a new SuiteDbContext and hands it to a LinqServerModeSource, so the
 * grid pulls rows from the database on demand. That context is kept in _listContext until the next
 * load or until the form closes. The filter editors are read only inside LoadData. Double-clicking
 * a row opens a dialog with the entry's fields and its old and new values shown as indented JSON.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.Data.Linq;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex.Forms.Security
{
    /// <summary>
    /// Denetim kaydi listeleme formu.
    /// AuditLog — server-mode LinqServerModeSource.
    /// </summary>
    public class AuditLogListForm : BaseListForm
    {
        #region Components

        /// <summary>
        /// Grid and view built in code here; the constructor passes them to SetGridControl so the
        /// base list form works with them.
        /// </summary>
        private DevExpress.XtraGrid.GridControl gridControl1;
        private GridView gridView1;
        /// <summary>
        /// Context behind the server-mode source. It must stay open while the grid is bound,
        /// because the source keeps querying through it when the user scrolls, sorts or filters.
        /// </summary>
        private SuiteDbContext _listContext;

        // Filter panel
        private System.Windows.Forms.Panel pnlFilters;
        private DateEdit deStart;
        private DateEdit deEnd;
        private ComboBoxEdit cbeAction;
        private ComboBoxEdit cbeTable;
        private TextEdit txtUser;
        private SimpleButton btnFilter;

        #endregion

        /// <summary>
        /// Record-history mode needs both a non-empty table name and a record id; if either is
        /// missing, the form falls back to the filter-based list.
        /// </summary>
        private readonly string _filterTableName;
        private readonly int? _filterRecordId;

        protected override AppPermission? FormModule => AppPermission.AuditLog;

        /// <summary>
        /// Genel denetim kaydi listesi.
        /// </summary>
        public AuditLogListForm() : this(null, null) { }

        /// <summary>
        /// Belirli bir kayit icin denetim gecmisi.
        /// </summary>
        public AuditLogListForm(string tableName, int? recordId)
        {
            _filterTableName = tableName;
            _filterRecordId = recordId;
            InitializeAuditLogComponents();
            SetGridControl(gridControl1, gridView1);

            // Same test as in LoadData, so the title, the hidden panel and the query always agree
            // on the mode.
            if (!string.IsNullOrEmpty(_filterTableName) && _filterRecordId.HasValue)
            {
                // For example, table "Orders" and id 42 give "<localized title> — Orders #42".
                FormTitle = string.Format("{0} — {1} #{2}",
                    LanguageManager.T("Form.AuditLog.Title"), _filterTableName, _filterRecordId);
                // In record mode the date, action and user filters would not affect the query, so
                // the panel is hidden.
                pnlFilters.Visible = false;
                CloseBox = true;
            }
            else
            {
                FormTitle = LanguageManager.T("Form.AuditLog.Title");
            }

            // Only viewing and refreshing are offered; new, edit and delete are hidden because
            // audit rows are not edited from this list.
            ShowAutoFilterRow = true;
            MultiSelect = false;
            ShowToolbar = true;
            ShowNewButton = false;
            ShowEditButton = false;
            ShowDeleteButton = false;
            ShowRefreshButton = true;
            ShowPrintButton = false;
        }

        #region InitializeComponents

        /// <summary>
        /// Builds the filter panel and the grid in code, in the style of designer output; it must
        /// run before SetGridControl, which receives the controls created here.
        /// </summary>
        private void InitializeAuditLogComponents()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new GridView();

            // --- Filter panel ---
            this.pnlFilters = new System.Windows.Forms.Panel();
            this.deStart = new DateEdit();
            this.deEnd = new DateEdit();
            this.cbeAction = new ComboBoxEdit();
            this.cbeTable = new ComboBoxEdit();
            this.txtUser = new TextEdit();
            this.btnFilter = new SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.deStart.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.deEnd.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbeAction.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbeTable.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtUser.Properties)).BeginInit();
            // The BeginInit calls and SuspendLayout batch the property changes until the matching
            // EndInit and ResumeLayout at the end.
            this.SuspendLayout();

            // 
            // pnlFilters
            // 
            this.pnlFilters.Dock = DockStyle.Top;
            this.pnlFilters.Height = 45;
            this.pnlFilters.Padding = new System.Windows.Forms.Padding(8, 8, 8, 4);

            // Date range
            var lblDate = new LabelControl
            {
                Text = LanguageManager.T("Form.AuditLog.Timestamp") + ":",
                AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None,
                Size = new Size(60, 20),
                Location = new Point(8, 14)
            };
            this.deStart.Location = new Point(70, 10);
            this.deStart.Size = new Size(110, 22);
            this.deStart.Properties.DisplayFormat.FormatString = "dd.MM.yyyy";
            this.deStart.Properties.DisplayFormat.FormatType = FormatType.DateTime;
            this.deStart.Properties.EditFormat.FormatString = "dd.MM.yyyy";
            this.deStart.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.DateTime;
            this.deStart.Properties.Mask.EditMask = "dd.MM.yyyy";
            // The default window is the last seven days; LoadData uses the same defaults when an
            // editor holds no date.
            this.deStart.EditValue = DateTime.Today.AddDays(-7);

            var lblDash = new LabelControl { Text = "-", Location = new Point(184, 14), Size = new Size(10, 20) };

            this.deEnd.Location = new Point(196, 10);
            this.deEnd.Size = new Size(110, 22);
            this.deEnd.Properties.DisplayFormat.FormatString = "dd.MM.yyyy";
            this.deEnd.Properties.DisplayFormat.FormatType = FormatType.DateTime;
            this.deEnd.Properties.EditFormat.FormatString = "dd.MM.yyyy";
            this.deEnd.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.DateTime;
            this.deEnd.Properties.Mask.EditMask = "dd.MM.yyyy";
            this.deEnd.EditValue = DateTime.Today;

            // Action filter
            var lblAction = new LabelControl
            {
                Text = LanguageManager.T("Form.AuditLog.Action") + ":",
                Location = new Point(320, 14),
                Size = new Size(50, 20)
            };
            this.cbeAction.Location = new Point(372, 10);
            this.cbeAction.Size = new Size(100, 22);
            // Item order matters: the index picked here selects the stored action name from the
            // array in LoadData, and index 0 means no action filter.
            this.cbeAction.Properties.Items.AddRange(new object[] {
                LanguageManager.T("Form.AuditLog.AllActions"),
                LanguageManager.T("Form.AuditLog.Insert"),
                LanguageManager.T("Form.AuditLog.Update"),
                LanguageManager.T("Form.AuditLog.Delete")
            });
            this.cbeAction.SelectedIndex = 0;
            // Text typing is disabled, so SelectedIndex always points to one of the four items.
            this.cbeAction.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;

            // User filter
            var lblUser = new LabelControl
            {
                Text = LanguageManager.T("Form.AuditLog.UserLogin") + ":",
                Location = new Point(486, 14),
                Size = new Size(60, 20)
            };
            this.txtUser.Location = new Point(548, 10);
            this.txtUser.Size = new Size(110, 22);
            // The prompt shows while the box is empty; an empty or blank entry applies no user
            // filter.
            this.txtUser.Properties.NullValuePrompt = LanguageManager.T("Form.AuditLog.AllUsers");

            // Filter button
            this.btnFilter.Text = LanguageManager.T("Common.Refresh");
            this.btnFilter.Location = new Point(672, 8);
            this.btnFilter.Size = new Size(90, 26);
            // The button takes the localized "Refresh" caption and calls the base form's
            // RefreshData; the editor values take effect only when LoadData reads them.
            this.btnFilter.Click += (s, e) => RefreshData();

            this.pnlFilters.Controls.AddRange(new System.Windows.Forms.Control[] {
                lblDate, deStart, lblDash, deEnd, lblAction, cbeAction,
                lblUser, txtUser, btnFilter
            });

            // 
            // gridControl1
            // 
            this.gridControl1.Dock = DockStyle.Fill;
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new Size(1200, 540);
            this.gridControl1.TabIndex = 1;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { this.gridView1 });

            // 
            // gridView1
            // 
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            this.gridView1.DoubleClick += new System.EventHandler(this.GridView1_DoubleClick);

            // 
            // AuditLogListForm
            // 
            this.ClientSize = new Size(1200, 650);
            this.Controls.Add(this.gridControl1);
            this.Controls.Add(this.pnlFilters);
            // Both controls are moved to index 0 in turn, which leaves the grid at index 0 and the
            // panel at index 1. WinForms docks controls from the highest index down, so the panel
            // docks to the top first and the grid fills the space left.
            this.Controls.SetChildIndex(this.pnlFilters, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.Name = "AuditLogListForm";
            this.Text = LanguageManager.T("Form.AuditLog.Title");
            ((System.ComponentModel.ISupportInitialize)(this.txtUser.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbeTable.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbeAction.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.deEnd.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.deStart.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Re-reads the window text from the language resources each time localization is applied,
        /// so a language switch updates the caption.
        /// </summary>
        protected override void ApplyLocalization()
        {
            base.ApplyLocalization();
            this.Text = LanguageManager.T("Form.AuditLog.Title");
        }

        /// <summary>
        /// Builds the query for the current mode and binds it through a server-mode source; the
        /// query runs in the database when the grid asks for rows.
        /// </summary>
        protected override void LoadData()
        {
            // Each load disposes the previous context before creating a new one, so only one
            // context is open at a time.
            if (_listContext != null)
            {
                _listContext.Dispose();
                _listContext = null;
            }
            _listContext = new SuiteDbContext(MainForm.ConnectionString);

            IQueryable<AuditLog> query;

            if (!string.IsNullOrEmpty(_filterTableName) && _filterRecordId.HasValue)
            {
                // Record-specific history
                var tbl = _filterTableName;
                // The field values are copied into locals, so the query expression captures plain
                // values and not the form's fields.
                var rid = _filterRecordId.Value;
                query = _listContext.auditLogs
                    .Where(a => a.TableName == tbl && a.RecordId == rid);
            }
            else
            {
                // Filter-based
                var startDate = deStart.EditValue as DateTime? ?? DateTime.Today.AddDays(-7);
                // One day is added to the end date and compared with "<", so the whole end day is
                // included. For example, a range of 01.03 to 07.03 keeps timestamps from 01.03
                // 00:00 up to, but not including, 08.03 00:00.
                var endDate = (deEnd.EditValue as DateTime? ?? DateTime.Today).AddDays(1); // inclusive

                query = _listContext.auditLogs
                    .Where(a => a.Timestamp >= startDate && a.Timestamp < endDate);

                // Action filter
                if (cbeAction.SelectedIndex > 0)
                {
                    // Element 0 is a placeholder that keeps the indexes aligned with the combo
                    // items; it is never used because index 0 skips this branch. The localized
                    // item text is shown to the user, while these fixed names are what is compared
                    // with Action.
                    var actions = new[] { "", "Insert", "Update", "Delete" };
                    var selectedAction = actions[cbeAction.SelectedIndex];
                    query = query.Where(a => a.Action == selectedAction);
                }

                // User filter
                var userFilter = txtUser.Text?.Trim();
                if (!string.IsNullOrEmpty(userFilter))
                {
                    // Substring match: for example, "adm" matches every login that contains "adm".
                    query = query.Where(a => a.UserLogin.Contains(userFilter));
                }
            }

            // Server mode fetches pages, sorting and filtering from the database instead of
            // loading all matching rows.
            var serverModeSource = new LinqServerModeSource();
            // The key must name a unique member of AuditLog so the source can identify rows; ID is
            // the same column that ConfigureGridColumns hides.
            serverModeSource.KeyExpression = "ID";
            // Newest entries come first by default.
            serverModeSource.QueryableSource = query.OrderByDescending(a => a.Timestamp);
            mainGridControl.DataSource = serverModeSource;
        }

        /// <summary>
        /// Sets up the columns generated from the AuditLog members: keys and the bulky old and new
        /// value columns are hidden, since the detail dialog shows them, and the rest get localized
        /// captions and fixed widths.
        /// </summary>
        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();

            SetColumn("ID", visible: false);
            SetColumn("CompanyId", visible: false);
            SetColumn("OldValues", visible: false);
            SetColumn("NewValues", visible: false);

            SetColumnCaption("Timestamp", LanguageManager.T("Form.AuditLog.Timestamp"), 140);

            SetColumnCaption("UserLogin", LanguageManager.T("Form.AuditLog.UserLogin"), 100);
            SetColumnCaption("Action", LanguageManager.T("Form.AuditLog.Action"), 80);
            SetColumnCaption("TableName", LanguageManager.T("Form.AuditLog.TableName"), 140);
            SetColumnCaption("RecordId", LanguageManager.T("Form.AuditLog.RecordId"), 80);

            SetColumnCaption("ChangedColumns", LanguageManager.T("Form.AuditLog.ChangedColumns"), 250);

            // Timestamp gorunum
            var col = mainGridView.Columns["Timestamp"];
            if (col != null)
            {
                col.DisplayFormat.FormatString = "dd.MM.yyyy HH:mm:ss";
                col.DisplayFormat.FormatType = FormatType.DateTime;
                // Marks Timestamp as sorted descending, matching the order of the query.
                col.SortOrder = DevExpress.Data.ColumnSortOrder.Descending;
            }
        }

        /// <summary>
        /// Field names with no matching column are ignored, so a missing member does not throw.
        /// </summary>
        private void SetColumn(string fieldName, bool visible)
        {
            var col = mainGridView.Columns[fieldName];
            if (col != null) col.Visible = visible;
        }

        /// <summary>
        /// As with SetColumn, a missing column is skipped silently.
        /// </summary>
        private void SetColumnCaption(string fieldName, string caption, int width)
        {
            var col = mainGridView.Columns[fieldName];
            if (col != null)
            {
                col.Caption = caption;
                col.Width = width;
            }
        }

        #region Events

        /// <summary>
        /// Opens the detail dialog only when the focused row can be read as an AuditLog; otherwise
        /// the double-click does nothing.
        /// </summary>
        private void GridView1_DoubleClick(object sender, EventArgs e)
        {
            var entry = mainGridView.GetFocusedRow() as AuditLog;
            if (entry == null) return;
            ShowAuditDetail(entry);
        }

        /// <summary>
        /// Builds a plain-text report: the fixed fields first, then sections for changed columns,
        /// old values and new values, each added only when it is not empty. The report is shown in
        /// a modal read-only memo.
        /// </summary>
        private void ShowAuditDetail(AuditLog entry)
        {
            var sb = new StringBuilder();
            sb.AppendLine(LanguageManager.T("Form.AuditLog.Action") + ": " + entry.Action);
            sb.AppendLine(LanguageManager.T("Form.AuditLog.TableName") + ": " + entry.TableName);
            sb.AppendLine(LanguageManager.T("Form.AuditLog.RecordId") + ": " + entry.RecordId);
            sb.AppendLine(LanguageManager.T("Form.AuditLog.UserLogin") + ": " + entry.UserLogin);
            sb.AppendLine(LanguageManager.T("Form.AuditLog.Timestamp") + ": " + entry.Timestamp.ToString("dd.MM.yyyy HH:mm:ss"));
            sb.AppendLine();

            // For an entry with empty ChangedColumns, OldValues and NewValues, the dialog shows
            // only the five header lines.
            if (!string.IsNullOrEmpty(entry.ChangedColumns))
            {
                sb.AppendLine(LanguageManager.T("Form.AuditLog.ChangedColumns") + ": " + entry.ChangedColumns);
                sb.AppendLine();
            }

            if (!string.IsNullOrEmpty(entry.OldValues))
            {
                sb.AppendLine("── " + LanguageManager.T("Form.AuditLog.OldValues") + " ──");
                sb.AppendLine(FormatJson(entry.OldValues));
                sb.AppendLine();
            }

            if (!string.IsNullOrEmpty(entry.NewValues))
            {
                sb.AppendLine("── " + LanguageManager.T("Form.AuditLog.NewValues") + " ──");
                sb.AppendLine(FormatJson(entry.NewValues));
            }

            // The using block disposes the dialog and the memo it contains after ShowDialog
            // returns.
            using (var dlg = new XtraForm())
            {
                dlg.Text = LanguageManager.T("Form.AuditLog.DetailTitle");
                dlg.Size = new Size(600, 500);
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.MinimizeBox = false;
                dlg.MaximizeBox = true;

                var memo = new MemoEdit
                {
                    Dock = DockStyle.Fill,
                    ReadOnly = true
                };
                memo.Properties.WordWrap = true;
                memo.Properties.ScrollBars = System.Windows.Forms.ScrollBars.Both;
                memo.Text = sb.ToString();
                // A fixed-width font keeps the indented JSON columns lined up.
                memo.Font = new Font("Consolas", 9.5f);

                dlg.Controls.Add(memo);
                dlg.ShowDialog(this);
            }
        }

        /// <summary>
        /// Parses the text and writes it back with indentation.
        /// </summary>
        private static string FormatJson(string json)
        {
            try
            {
                var parsed = Newtonsoft.Json.JsonConvert.DeserializeObject(json);
                return Newtonsoft.Json.JsonConvert.SerializeObject(parsed, Newtonsoft.Json.Formatting.Indented);
            }
            catch
            {
                // If the text does not parse as JSON, it is shown exactly as stored instead of
                // failing the dialog.
                return json;
            }
        }

        #endregion

        /// <summary>
        /// Closes the context created by the last LoadData once the form is closing, after the base
        /// handling has run.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            _listContext?.Dispose();
            _listContext = null;
        }
    }
}
