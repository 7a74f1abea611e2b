/*
 * Shows the active user's notifications from the Bravatix_Notifications table in a grid and lets
 * the user mark them read or soft-delete them. LoadData reads every non-deleted row for
 * MainForm.ActiveUserLogin into _allRows, the in-memory list the rest of the form shares.
 * ApplyFilter binds the grid to either that list or an unread-only copy, and UpdateCount shows
 * counts taken from it. Each action writes to the database first, then either updates _allRows in
 * place (read) or reloads everything (delete), and raises NotificationsChanged afterwards. Data is
 * loaded on the form's Load event, after BuildUI has created every control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Helpers;
using WelroRex.Localization;

namespace WelroRex.Forms.Notification
{
    public class NotificationCenterForm : XtraForm
    {
        private GridControl _gridControl;
        private GridView _gridView;
        private SimpleButton _btnMarkAllRead;
        private SimpleButton _btnDeleteAll;
        private SimpleButton _btnRefresh;
        private ToggleSwitch _toggleShowAll;
        private LabelControl _lblToggle;
        private LabelControl _lblCount;
        /// <summary>
        /// Newest-first list of the user's non-deleted notifications; null until the first
        /// successful LoadData, which is why filtering, counting and the bulk buttons return early
        /// on null. The grid is bound either to this list or to a filtered copy holding the same
        /// row objects, so a change to a row's IsRead is seen by both.
        /// </summary>
        private BindingList<NotificationRow> _allRows;

        /// <summary>
        /// Raised only after a successful database change (mark one read, delete one, mark all
        /// read, delete all), never after a plain load or refresh, so subscribers can update their
        /// own notification state.
        /// </summary>
        public event Action NotificationsChanged;

        public NotificationCenterForm()
        {
            Text = LanguageManager.T("Notification.CenterTitle");
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            MinimumSize = new Size(900, 500);
            Size = new Size(1050, 650);
            BuildUI();
            // Positioning and loading wait for Load so the buttons are placed against the laid-out
            // panel width and the grid exists before data is bound.
            Load += (s, e) => { RepositionButtons(); LoadData(); };
        }

        private void BuildUI()
        {
            SuspendLayout();

            // Top panel with toggle and action buttons
            var topPanel = new PanelControl { Dock = DockStyle.Top, Height = 50, Padding = new Padding(8) };

            _lblToggle = new LabelControl
            {
                Text = LanguageManager.T("Notification.ShowAllToggle"),
                Location = new Point(12, 16)
            };

            // Empty on/off texts leave just the switch, with the label to its left giving its
            // meaning; starting off means the first view lists only unread rows.
            _toggleShowAll = new ToggleSwitch
            {
                Location = new Point(140, 13),
                Properties = { OffText = "", OnText = "" },
                IsOn = false
            };
            // Toggling only re-binds the grid from _allRows; no database query is made.
            _toggleShowAll.Toggled += (s, e) => ApplyFilter();

            _lblCount = new LabelControl
            {
                Location = new Point(210, 16),
                AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Default
            };

            // The right-anchored buttons get no Location here; RepositionButtons places them.
            _btnMarkAllRead = new SimpleButton
            {
                Text = LanguageManager.T("Notification.MarkAllRead"),
                Size = new Size(140, 30),
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            _btnMarkAllRead.Click += BtnMarkAllRead_Click;

            _btnDeleteAll = new SimpleButton
            {
                Text = LanguageManager.T("Notification.DeleteAll"),
                Size = new Size(120, 30),
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            _btnDeleteAll.Click += BtnDeleteAll_Click;

            _btnRefresh = new SimpleButton
            {
                Text = LanguageManager.T("Common.Refresh"),
                Size = new Size(100, 30),
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            _btnRefresh.Click += (s, e) => LoadData();

            topPanel.Controls.Add(_lblToggle);
            topPanel.Controls.Add(_toggleShowAll);
            topPanel.Controls.Add(_lblCount);
            topPanel.Controls.Add(_btnMarkAllRead);
            topPanel.Controls.Add(_btnDeleteAll);
            topPanel.Controls.Add(_btnRefresh);

            // Grid
            _gridControl = new GridControl { Dock = DockStyle.Fill };
            _gridView = new GridView(_gridControl);
            _gridControl.MainView = _gridView;
            _gridControl.ViewCollection.Add(_gridView);
            SetupGrid();

            // The Fill grid is added before the Top panel because WinForms docks later-added
            // controls first, so the panel takes the top 50 pixels and the grid fills what
            // remains.
            Controls.Add(_gridControl);
            Controls.Add(topPanel);

            Resize += (s, e) => RepositionButtons();
            ResumeLayout(false);
        }

        /// <summary>
        /// Lays the three buttons out right to left from the panel's right edge with a 12px margin
        /// and 8px gaps. For a panel 1000 wide: Refresh at 1000-100-12=888, Delete all at
        /// 888-120-8=760, Mark all read at 760-140-8=612, all at y=10. It returns early while the
        /// button has no parent.
        /// </summary>
        private void RepositionButtons()
        {
            var p = _btnRefresh.Parent;
            if (p == null) return;
            int y = 10;
            _btnRefresh.Location = new Point(p.Width - _btnRefresh.Width - 12, y);
            _btnDeleteAll.Location = new Point(_btnRefresh.Left - _btnDeleteAll.Width - 8, y);
            _btnMarkAllRead.Location = new Point(_btnDeleteAll.Left - _btnMarkAllRead.Width - 8, y);
        }

        private void SetupGrid()
        {
            _gridView.OptionsView.ShowGroupPanel = false;
            _gridView.OptionsView.ShowAutoFilterRow = true;
            // The grid cannot edit cells, so double-click and the context menu are the only
            // per-row actions.
            _gridView.OptionsBehavior.Editable = false;
            _gridView.OptionsBehavior.ReadOnly = true;
            _gridView.OptionsView.RowAutoHeight = true;

            var colID = new GridColumn { Caption = "ID", FieldName = "ID", Visible = true, VisibleIndex = 0, Width = 50 };
            var colSeverity = new GridColumn { Caption = "", FieldName = "SeverityIcon", Visible = true, VisibleIndex = 1, Width = 30 };
            var colTitle = new GridColumn { Caption = LanguageManager.T("Notification.ColTitle"), FieldName = "Title", Visible = true, VisibleIndex = 2, Width = 200 };
            var colMessage = new GridColumn { Caption = LanguageManager.T("Notification.ColMessage"), FieldName = "Message", Visible = true, VisibleIndex = 3, Width = 350 };
            var colType = new GridColumn { Caption = LanguageManager.T("Notification.ColType"), FieldName = "TypeName", Visible = true, VisibleIndex = 4, Width = 140 };
            var colDate = new GridColumn { Caption = LanguageManager.T("Common.Date"), FieldName = "CreatedDate", Visible = true, VisibleIndex = 5, Width = 130 };
            colDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            colDate.DisplayFormat.FormatString = "dd.MM.yyyy HH:mm";
            var colRead = new GridColumn { Caption = LanguageManager.T("Notification.ColRead"), FieldName = "IsRead", Visible = true, VisibleIndex = 6, Width = 70 };

            _gridView.Columns.AddRange(new[] { colID, colSeverity, colTitle, colMessage, colType, colDate, colRead });

            // Only the IsRead column is rewritten, to localized Yes/No text; other columns keep
            // their default display text.
            _gridView.CustomColumnDisplayText += (s, e) =>
            {
                if (e.Column.FieldName == "IsRead")
                {
                    if (e.Value is bool b)
                        e.DisplayText = b ? LanguageManager.T("Common.Yes") : LanguageManager.T("Common.No");
                }
            };

            // Row styling for unread rows and severity
            _gridView.RowCellStyle += (s, e) =>
            {
                // Runs for each cell: every cell of an unread row is bold, and only the icon and
                // title cells are coloured by severity, red for 2, orange-red for 1 and blue for
                // any other value such as 0.
                var row = _gridView.GetRow(e.RowHandle) as NotificationRow;
                if (row == null) return;
                if (!row.IsRead)
                    e.Appearance.Font = new Font(e.Appearance.Font, FontStyle.Bold);
                if (e.Column.FieldName == "SeverityIcon" || e.Column.FieldName == "Title")
                {
                    switch (row.Severity)
                    {
                        case 2: e.Appearance.ForeColor = Color.Red; break;
                        case 1: e.Appearance.ForeColor = Color.OrangeRed; break;
                        default: e.Appearance.ForeColor = Color.FromArgb(33, 150, 243); break;
                    }
                }
            };

            // Double-click to mark as read
            _gridView.DoubleClick += (s, e) => MarkSelectedAsRead();

            // Right-click context menu
            var contextMenu = new ContextMenuStrip();
            var menuMarkRead = new ToolStripMenuItem(LanguageManager.T("Notification.MarkAsRead"));
            menuMarkRead.Click += (s, e) => MarkSelectedAsRead();
            var menuDelete = new ToolStripMenuItem(LanguageManager.T("Common.Delete"));
            menuDelete.Click += (s, e) => DeleteSelected();
            contextMenu.Items.Add(menuMarkRead);
            contextMenu.Items.Add(menuDelete);

            // A right-click over a row first focuses that row, because both menu actions work on
            // the focused row; clicks outside any row show no menu.
            _gridView.MouseUp += (s, e) =>
            {
                if (e.Button == MouseButtons.Right)
                {
                    var hitInfo = _gridView.CalcHitInfo(e.Location);
                    if (hitInfo.InRow)
                    {
                        _gridView.FocusedRowHandle = hitInfo.RowHandle;
                        contextMenu.Show(Control.MousePosition);
                    }
                }
            };
        }

        /// <summary>
        /// Reads with the login as a parameter; NULL titles or messages become empty strings. On
        /// success it replaces _allRows with a new list, dropping earlier row objects and any
        /// filtered copy, then rebinds and recounts. On failure AppErrorHandler handles the
        /// exception and the previous list and grid stay as they were.
        /// </summary>
        private void LoadData()
        {
            try
            {
                var list = new List<NotificationRow>();
                using (var conn = new SqlConnection(MainForm.ConnectionString))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand(@"
                        SELECT ID, NotificationType, Title, Message, Severity, IsRead, CreatedDate
                        FROM Bravatix_Notifications
                        WHERE UserLogin = @login AND IsDeleted = 0
                        ORDER BY ID DESC", conn))
                    {
                        cmd.Parameters.AddWithValue("@login", MainForm.ActiveUserLogin);
                        using (var r = cmd.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                // The ordinals 0 to 6 follow the column order of the SELECT, so
                                // reordering its columns means changing these reads too; the
                                // stored integer type is cast directly to the enum.
                                var type = (NotificationType)r.GetInt32(1);
                                var severity = r.GetInt32(4);
                                list.Add(new NotificationRow
                                {
                                    ID = r.GetInt32(0),
                                    NotificationType = type,
                                    TypeName = NotificationRuleListForm.GetNotificationTypeName(type),
                                    Title = r.IsDBNull(2) ? "" : r.GetString(2),
                                    Message = r.IsDBNull(3) ? "" : r.GetString(3),
                                    Severity = severity,
                                    SeverityIcon = severity == 2 ? "⚠" : (severity == 1 ? "⚠" : "ℹ"),
                                    IsRead = r.GetBoolean(5),
                                    CreatedDate = r.GetDateTime(6)
                                });
                            }
                        }
                    }
                }
                _allRows = new BindingList<NotificationRow>(list);
                ApplyFilter();
                UpdateCount();
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Common.ErrorLoadingData"));
            }
        }

        /// <summary>
        /// With the toggle on the grid is bound to _allRows itself; with it off it gets a new list
        /// of the rows unread at the moment of the call, and that list does not shrink later when
        /// its rows become read.
        /// </summary>
        private void ApplyFilter()
        {
            if (_allRows == null) return;
            if (_toggleShowAll.IsOn)
                _gridControl.DataSource = _allRows;
            else
            {
                var filtered = _allRows.Where(r => !r.IsRead).ToList();
                _gridControl.DataSource = new BindingList<NotificationRow>(filtered);
            }
        }

        private void UpdateCount()
        {
            if (_allRows == null) return;
            // Passes the unread count first and the total second to the localized format, e.g. 3
            // and 10 when 3 of 10 loaded rows are unread.
            int unread = _allRows.Count(r => !r.IsRead);
            _lblCount.Text = string.Format(LanguageManager.T("Notification.UnreadCount"), unread, _allRows.Count);
        }

        /// <summary>
        /// Acts only on a focused unread row. After the UPDATE by ID it sets IsRead on the
        /// in-memory object rather than reloading, and RefreshData redraws it without bold and with
        /// Yes. The filter is not reapplied, so in the unread-only view the row stays listed until
        /// the toggle changes or data is reloaded.
        /// </summary>
        private void MarkSelectedAsRead()
        {
            var row = _gridView.GetFocusedRow() as NotificationRow;
            if (row == null || row.IsRead) return;
            try
            {
                using (var conn = new SqlConnection(MainForm.ConnectionString))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand("UPDATE Bravatix_Notifications SET IsRead = 1 WHERE ID = @id", conn))
                    {
                        cmd.Parameters.AddWithValue("@id", row.ID);
                        cmd.ExecuteNonQuery();
                    }
                }
                // The in-memory flag changes only after ExecuteNonQuery returns, so a database
                // failure leaves the row shown as unread.
                row.IsRead = true;
                _gridView.RefreshData();
                UpdateCount();
                NotificationsChanged?.Invoke();
            }
            catch (Exception ex) { AppErrorHandler.Handle(ex, LanguageManager.T("Common.ErrorDuringOperation")); }
        }

        /// <summary>
        /// Sets the IsDeleted flag instead of removing the record, then reloads; LoadData's
        /// IsDeleted = 0 condition is what drops the row from the grid. Unlike delete-all, no
        /// confirmation is asked.
        /// </summary>
        private void DeleteSelected()
        {
            var row = _gridView.GetFocusedRow() as NotificationRow;
            if (row == null) return;
            try
            {
                using (var conn = new SqlConnection(MainForm.ConnectionString))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand("UPDATE Bravatix_Notifications SET IsDeleted = 1 WHERE ID = @id", conn))
                    {
                        cmd.Parameters.AddWithValue("@id", row.ID);
                        cmd.ExecuteNonQuery();
                    }
                }
                LoadData();
                NotificationsChanged?.Invoke();
            }
            catch (Exception ex) { AppErrorHandler.Handle(ex, LanguageManager.T("Common.ErrorDuringOperation")); }
        }

        /// <summary>
        /// Returns before any database call when no loaded row is unread. The UPDATE covers every
        /// unread, undeleted row of the user in the database, which can include rows created after
        /// the last load, while the loop marks every loaded row read in memory.
        /// </summary>
        private void BtnMarkAllRead_Click(object sender, EventArgs e)
        {
            if (_allRows == null || !_allRows.Any(r => !r.IsRead)) return;
            try
            {
                using (var conn = new SqlConnection(MainForm.ConnectionString))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand("UPDATE Bravatix_Notifications SET IsRead = 1 WHERE UserLogin = @login AND IsRead = 0 AND IsDeleted = 0", conn))
                    {
                        cmd.Parameters.AddWithValue("@login", MainForm.ActiveUserLogin);
                        cmd.ExecuteNonQuery();
                    }
                }
                foreach (var r in _allRows) r.IsRead = true;
                _gridView.RefreshData();
                UpdateCount();
                NotificationsChanged?.Invoke();
            }
            catch (Exception ex) { AppErrorHandler.Handle(ex, LanguageManager.T("Common.ErrorDuringOperation")); }
        }

        /// <summary>
        /// Needs at least one loaded row and a confirmed question; it then soft-deletes all of the
        /// user's undeleted rows, and the reload that follows normally leaves an empty grid and
        /// counts of 0 unread of 0.
        /// </summary>
        private void BtnDeleteAll_Click(object sender, EventArgs e)
        {
            if (_allRows == null || _allRows.Count == 0) return;
            if (!BravatixMessageBox.AskQuestion(LanguageManager.T("Notification.DeleteAllConfirm"), null)) return;
            try
            {
                using (var conn = new SqlConnection(MainForm.ConnectionString))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand("UPDATE Bravatix_Notifications SET IsDeleted = 1 WHERE UserLogin = @login AND IsDeleted = 0", conn))
                    {
                        cmd.Parameters.AddWithValue("@login", MainForm.ActiveUserLogin);
                        cmd.ExecuteNonQuery();
                    }
                }
                LoadData();
                NotificationsChanged?.Invoke();
            }
            catch (Exception ex) { AppErrorHandler.Handle(ex, LanguageManager.T("Common.ErrorDuringOperation")); }
        }
    }

    /// <summary>
    /// Grid row model; its property names match the FieldName strings in SetupGrid, so renaming a
    /// property leaves that column empty. Severity drives the colour, SeverityIcon is the
    /// precomputed text for the icon column, and IsRead is the only property changed after loading.
    /// </summary>
    public class NotificationRow
    {
        public int ID { get; set; }
        public NotificationType NotificationType { get; set; }
        public string TypeName { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public int Severity { get; set; }
        public string SeverityIcon { get; set; }
        public bool IsRead { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
