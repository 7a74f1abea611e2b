/*
 * Lets the user back up the SQL Server database named by MainForm.ConnectionString to .bak files,
 * list the .bak files in a chosen folder, restore one of them over that database, or delete one.
 * The constructor builds the controls in code and picks a default folder. The Load event applies
 * localized texts, sizes the grid, shows the folder and fills the history grid. Backup and restore
 * send T-SQL on a background task while SetBusy locks the buttons; the worker thread updates the
 * progress bar through BeginInvoke. The folder in txtBackupPath is the shared state: backups are
 * written there and the history lists it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Helpers;
using WelroRex.Localization;

namespace WelroRex.Forms.Settings
{
    public class DatabaseBackupForm : XtraForm
    {
        private SimpleButton btnBackup;
        private SimpleButton btnRestore;
        private SimpleButton btnBrowse;
        private SimpleButton btnRefresh;
        private SimpleButton btnDelete;
        private TextEdit txtBackupPath;
        private LabelControl lblPath;
        private LabelControl lblHistory;
        private GridControl gridBackups;
        private GridView gridViewBackups;
        private ProgressBarControl progressBar;
        private LabelControl lblStatus;
        private PanelControl panelTop;
        private PanelControl panelBottom;

        /// <summary>
        /// Set by SetupDefaultBackupFolder and replaced by BtnBrowse_Click. It is copied into
        /// txtBackupPath on Load and read by LoadBackupHistory only when the box or its text is
        /// null.
        /// </summary>
        private string _defaultBackupFolder;

        public DatabaseBackupForm()
        {
            InitializeComponent();
            SetupDefaultBackupFolder();
        }

        /// <summary>
        /// Controls are placed at fixed pixel positions, and the texts set here are replaced later
        /// by ApplyLocalization. The grid gets no size here; AdjustGridBounds sets it.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();

            this.Text = "Veritabanı Yedekleme";
            this.Size = new System.Drawing.Size(750, 550);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Icon = Properties.Resources.AppIcon;

            // Panel top - buttons
            panelTop = new PanelControl
            {
                Dock = DockStyle.Top,
                Height = 90,
                Padding = new Padding(12, 10, 12, 5)
            };

            lblPath = new LabelControl
            {
                Text = "Yedek Klasörü:",
                Location = new System.Drawing.Point(16, 16),
                AutoSizeMode = LabelAutoSizeMode.Horizontal
            };
            lblPath.Appearance.Font = new System.Drawing.Font("Segoe UI", 9.5f);

            txtBackupPath = new TextEdit
            {
                Location = new System.Drawing.Point(16, 38),
                Size = new System.Drawing.Size(560, 24)
            };
            txtBackupPath.Properties.ReadOnly = true;

            btnBrowse = new SimpleButton
            {
                Text = "...",
                Location = new System.Drawing.Point(584, 37),
                Size = new System.Drawing.Size(36, 26)
            };
            btnBrowse.Click += BtnBrowse_Click;

            btnBackup = new SimpleButton
            {
                Text = "Yedekle",
                Location = new System.Drawing.Point(628, 14),
                Size = new System.Drawing.Size(95, 50)
            };
            btnBackup.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 10f);
            btnBackup.Appearance.BackColor = System.Drawing.Color.FromArgb(39, 174, 96);
            btnBackup.Appearance.ForeColor = System.Drawing.Color.White;
            btnBackup.Appearance.Options.UseBackColor = true;
            btnBackup.Appearance.Options.UseForeColor = true;
            btnBackup.Appearance.Options.UseFont = true;
            btnBackup.Click += BtnBackup_Click;

            panelTop.Controls.AddRange(new Control[] { lblPath, txtBackupPath, btnBrowse, btnBackup });

            // Panel bottom - progress + restore/delete
            panelBottom = new PanelControl
            {
                Dock = DockStyle.Bottom,
                Height = 90,
                Padding = new Padding(12, 5, 12, 10)
            };

            progressBar = new ProgressBarControl
            {
                Location = new System.Drawing.Point(16, 10),
                Size = new System.Drawing.Size(700, 22)
            };
            progressBar.Properties.ShowTitle = true;

            lblStatus = new LabelControl
            {
                Text = "",
                Location = new System.Drawing.Point(16, 38),
                AutoSizeMode = LabelAutoSizeMode.Vertical,
                Size = new System.Drawing.Size(500, 20)
            };
            lblStatus.Appearance.Font = new System.Drawing.Font("Segoe UI", 9f);

            btnRestore = new SimpleButton
            {
                Text = "Geri Yükle",
                Location = new System.Drawing.Point(520, 38),
                Size = new System.Drawing.Size(95, 34)
            };
            btnRestore.Appearance.Font = new System.Drawing.Font("Segoe UI", 9f);
            btnRestore.Click += BtnRestore_Click;

            btnDelete = new SimpleButton
            {
                Text = "Sil",
                Location = new System.Drawing.Point(622, 38),
                Size = new System.Drawing.Size(95, 34)
            };
            btnDelete.Appearance.Font = new System.Drawing.Font("Segoe UI", 9f);
            btnDelete.Appearance.ForeColor = System.Drawing.Color.FromArgb(192, 57, 43);
            btnDelete.Appearance.Options.UseForeColor = true;
            btnDelete.Click += BtnDelete_Click;

            panelBottom.Controls.AddRange(new Control[] { progressBar, lblStatus, btnRestore, btnDelete });

            // History section
            lblHistory = new LabelControl
            {
                Text = "Yedek Geçmişi:",
                Location = new System.Drawing.Point(16, 98),
                AutoSizeMode = LabelAutoSizeMode.Horizontal
            };
            lblHistory.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 9.5f);

            btnRefresh = new SimpleButton
            {
                Text = "Yenile",
                Location = new System.Drawing.Point(648, 94),
                Size = new System.Drawing.Size(75, 24)
            };
            btnRefresh.Click += (s, e) => LoadBackupHistory();

            gridBackups = new GridControl
            {
                Location = new System.Drawing.Point(16, 120),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            gridViewBackups = new GridView(gridBackups);
            gridBackups.MainView = gridViewBackups;
            gridViewBackups.OptionsBehavior.Editable = false;
            gridViewBackups.OptionsView.ShowGroupPanel = false;
            gridViewBackups.OptionsSelection.EnableAppearanceFocusedCell = false;

            Controls.AddRange(new Control[] { panelTop, panelBottom, lblHistory, btnRefresh, gridBackups });

            this.Load += DatabaseBackupForm_Load;
            ResumeLayout(false);
        }

        /// <summary>
        /// LoadBackupHistory reads the folder from txtBackupPath, so the path must be assigned
        /// before the history loads.
        /// </summary>
        private void DatabaseBackupForm_Load(object sender, EventArgs e)
        {
            ApplyLocalization();
            AdjustGridBounds();
            txtBackupPath.Text = _defaultBackupFolder;
            LoadBackupHistory();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            AdjustGridBounds();
        }

        private void AdjustGridBounds()
        {
            // OnResize can run while InitializeComponent is still setting Size, before these
            // controls exist, so the method returns early in that case.
            if (gridBackups == null || panelTop == null || panelBottom == null) return;
            int gridTop = 120;
            int gridBottom = panelBottom.Top;
            // The top of 120 matches the grid's Location, and 8 pixels are left above the bottom
            // panel. For example, a client height of 511 puts panelBottom.Top at 421 (511 − 90),
            // giving a height of 421 − 120 − 8 = 293. Subtracting 32 from the width leaves 16
            // pixels on each side.
            int gridHeight = gridBottom - gridTop - 8;
            gridBackups.Size = new System.Drawing.Size(this.ClientSize.Width - 32, gridHeight);
        }

        /// <summary>
        /// Only the title, labels and buttons are translated; lblStatus and the browse button keep
        /// their own texts.
        /// </summary>
        private void ApplyLocalization()
        {
            this.Text = LanguageManager.T("Backup.Title");
            lblPath.Text = LanguageManager.T("Backup.FolderLabel");
            btnBackup.Text = LanguageManager.T("Backup.BackupButton");
            btnRestore.Text = LanguageManager.T("Backup.RestoreButton");
            btnDelete.Text = LanguageManager.T("Common.Delete");
            btnRefresh.Text = LanguageManager.T("Common.Refresh");
            lblHistory.Text = LanguageManager.T("Backup.History");
        }

        private void SetupDefaultBackupFolder()
        {
            try
            {
                var builder = new SqlConnectionStringBuilder(MainForm.ConnectionString);
                string dbName = builder.InitialCatalog;

                // Default: MyDocuments\WelroRex Backups
                _defaultBackupFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    "WelroRex Backups");

                // The folder is created up front so that the browse dialog and the first backup
                // have a place to start.
                if (!Directory.Exists(_defaultBackupFolder))
                    Directory.CreateDirectory(_defaultBackupFolder);
            }
            catch
            {
                // Any exception, such as an unparsable connection string or a failed
                // CreateDirectory, falls back to the documents folder itself, without the
                // subfolder.
                _defaultBackupFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }

        // ===== BROWSE =====

        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            using var dlg = new FolderBrowserDialog
            {
                SelectedPath = txtBackupPath.Text,
                Description = LanguageManager.T("Backup.SelectFolder")
            };

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                txtBackupPath.Text = dlg.SelectedPath;
                // Picking a folder also updates the default and reloads the history, so the grid
                // always lists the folder shown in the box.
                _defaultBackupFolder = dlg.SelectedPath;
                LoadBackupHistory();
            }
        }

        // ===== BACKUP =====

        private async void BtnBackup_Click(object sender, EventArgs e)
        {
            // Only blank input is rejected here. A folder that doesn't exist makes the BACKUP
            // command fail, and that is reported in the catch below.
            if (string.IsNullOrWhiteSpace(txtBackupPath.Text))
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Backup.SelectFolderFirst"));
                return;
            }

            try
            {
                SetBusy(true);
                lblStatus.Text = LanguageManager.T("Backup.BackupInProgress");
                progressBar.Properties.Maximum = 100;
                progressBar.EditValue = 0;

                var builder = new SqlConnectionStringBuilder(MainForm.ConnectionString);
                string dbName = builder.InitialCatalog;
                // The name is placed inside a bracketed identifier in the SQL text, and doubling
                // "]" keeps a name like a]b intact as [a]]b].
                string safeDbName = dbName.Replace("]", "]]");

                string timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                // The name has the pattern <database>_yyyy-MM-dd_HH-mm-ss.bak. Colons are left out
                // because Windows file names can't contain them, and the per-second stamp gives
                // each backup its own file.
                string fileName = $"{dbName}_{timestamp}.bak";
                string fullPath = Path.Combine(txtBackupPath.Text, fileName);

                // The command runs off the UI thread. The await resumes on the UI thread, so the
                // code after it can touch controls directly.
                await Task.Run(() =>
                {
                    using var conn = new SqlConnection(MainForm.ConnectionString);
                    conn.Open();

                    // With STATS = 10 the server sends progress messages. Any message containing
                    // "percent" sets the bar to a fixed 50; the reported value is not parsed. The
                    // event is raised on the worker thread, which is why BeginInvoke is used.
                    conn.InfoMessage += (s2, e2) =>
                    {
                        if (e2.Message.Contains("percent"))
                        {
                            this.BeginInvoke(new Action(() => progressBar.EditValue = 50));
                        }
                    };

                    // The file path and the backup name go in as parameters; only the database
                    // name is written into the text. FORMAT writes a new media header into the
                    // target file.
                    string sql = $@"
                            BACKUP DATABASE [{safeDbName}]
                            TO DISK = @path
                            WITH FORMAT,
                                 MEDIANAME = 'WelroRexBackup',
                                 NAME = @name,
                                 STATS = 10";

                    using var cmd = new SqlCommand(sql, conn);
                    // A 600-second limit, so large databases are not cut off by the default
                    // command timeout.
                    cmd.CommandTimeout = 600; // 10 dakika
                    cmd.Parameters.AddWithValue("@path", fullPath);
                    cmd.Parameters.AddWithValue("@name",
                        $"WelroRex Full Backup - {DateTime.Now:yyyy-MM-dd HH:mm}");
                    // Any SQL error throws here and travels through the await into the catch
                    // below.
                    cmd.ExecuteNonQuery();
                });

                progressBar.EditValue = 100;

                // The size is read from the local file system at the path built above.
                var fileInfo = new FileInfo(fullPath);
                string sizeText = FormatFileSize(fileInfo.Length);

                // The Backup.BackupSuccess text is a format string that takes the file name as {0}
                // and the size as {1}.
                lblStatus.Text = string.Format(LanguageManager.T("Backup.BackupSuccess"), fileName, sizeText);
                BravatixMessageBox.ShowSuccess(
                    string.Format(LanguageManager.T("Backup.BackupSuccess"), fileName, sizeText));

                LoadBackupHistory();
            }
            catch (Exception ex)
            {
                lblStatus.Text = LanguageManager.T("Backup.BackupFailed");
                BravatixMessageBox.ShowError(LanguageManager.T("Backup.BackupFailed") + "\n\n" + ex.Message);
                AppLogger.Error("DatabaseBackupForm.Backup", ex);
            }
            finally
            {
                SetBusy(false);
            }
        }

        // ===== RESTORE =====

        private async void BtnRestore_Click(object sender, EventArgs e)
        {
            // A negative handle means no data row is focused, for example when the grid is empty.
            if (gridViewBackups.FocusedRowHandle < 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Backup.SelectBackupFirst"));
                return;
            }

            // Rows come back as DataRowView because LoadBackupHistory binds a DataTable. The
            // column names used here must match the ones it creates.
            var row = gridViewBackups.GetRow(gridViewBackups.FocusedRowHandle) as DataRowView;
            if (row == null) return;

            string filePath = row["FullPath"]?.ToString();
            string fileName = row["FileName"]?.ToString();

            // The file is checked again because it can disappear after the list was loaded.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Backup.FileNotFound"));
                return;
            }

            // Two separate confirmations are required; answering no to either one cancels the
            // restore.
            if (!BravatixMessageBox.AskQuestion(
                string.Format(LanguageManager.T("Backup.RestoreConfirm"), fileName)))
                return;

            // İkinci onay
            if (!BravatixMessageBox.AskQuestion(LanguageManager.T("Backup.RestoreDoubleConfirm")))
                return;

            try
            {
                SetBusy(true);
                lblStatus.Text = LanguageManager.T("Backup.RestoreInProgress");
                progressBar.EditValue = 0;

                var builder = new SqlConnectionStringBuilder(MainForm.ConnectionString);
                string dbName = builder.InitialCatalog;
                string safeDbName = dbName.Replace("]", "]]");

                // master DB'ye bağlan (restore yapmak için)
                var masterBuilder = new SqlConnectionStringBuilder(MainForm.ConnectionString);
                // RESTORE cannot replace a database while this connection is using it, so the
                // commands run from master.
                masterBuilder.InitialCatalog = "master";
                string masterConnStr = masterBuilder.ConnectionString;

                await Task.Run(() =>
                {
                    using var conn = new SqlConnection(masterConnStr);
                    conn.Open();

                    // SINGLE_USER moda al — tüm aktif connection'lar kapatılır
                    using var setSingleCmd = new SqlCommand(
                        $@"
                            IF EXISTS (SELECT 1 FROM sys.databases WHERE name = @dbName)
                            BEGIN
                                ALTER DATABASE [{safeDbName}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;
                            END", conn);
                    setSingleCmd.CommandTimeout = 60;
                    // The existence check uses the parameter. If the database is missing, this
                    // step is skipped and RESTORE creates it. ROLLBACK IMMEDIATE rolls back and
                    // disconnects every other session on the database, including the application's
                    // own connections.
                    setSingleCmd.Parameters.AddWithValue("@dbName", dbName);
                    setSingleCmd.ExecuteNonQuery();

                    // Marks 20% once the database is in single-user mode.
                    this.BeginInvoke(new Action(() => progressBar.EditValue = 20));

                    // Restore
                    string restoreSql = $@"
                            RESTORE DATABASE [{safeDbName}]
                            FROM DISK = @path
                            WITH REPLACE, STATS = 10";

                    // REPLACE lets the restore overwrite the existing database. No InfoMessage
                    // handler is attached, so the STATS messages don't move the bar.
                    using var restoreCmd = new SqlCommand(restoreSql, conn);
                    restoreCmd.CommandTimeout = 600;
                    restoreCmd.Parameters.AddWithValue("@path", filePath);
                    restoreCmd.ExecuteNonQuery();

                    this.BeginInvoke(new Action(() => progressBar.EditValue = 80));

                    // MULTI_USER moda geri al
                    using var setMultiCmd = new SqlCommand(
                        $@"ALTER DATABASE [{safeDbName}] SET MULTI_USER;", conn);
                    // Multi-user access is switched back on only after a successful restore; the
                    // catch block covers the failure path.
                    setMultiCmd.CommandTimeout = 30;
                    setMultiCmd.ExecuteNonQuery();
                });

                progressBar.EditValue = 100;
                lblStatus.Text = LanguageManager.T("Backup.RestoreSuccess");
                BravatixMessageBox.ShowSuccess(LanguageManager.T("Backup.RestoreSuccess"));
            }
            catch (Exception ex)
            {
                // MULTI_USER moda geri dön (hata olsa bile)
                try
                {
                    // The worker's connection is already disposed, so a new connection to master
                    // is opened. Any error here is swallowed, so the user sees the original
                    // restore error instead.
                    var builder = new SqlConnectionStringBuilder(MainForm.ConnectionString);
                    string dbName = builder.InitialCatalog;
                    string safeDbName = dbName.Replace("]", "]]");
                    builder.InitialCatalog = "master";
                    using var conn = new SqlConnection(builder.ConnectionString);
                    conn.Open();
                    using var cmd = new SqlCommand(
                        $"ALTER DATABASE [{safeDbName}] SET MULTI_USER;", conn);
                    cmd.ExecuteNonQuery();
                }
                catch { }

                lblStatus.Text = LanguageManager.T("Backup.RestoreFailed");
                BravatixMessageBox.ShowError(LanguageManager.T("Backup.RestoreFailed") + "\n\n" + ex.Message);
                AppLogger.Error("DatabaseBackupForm.Restore", ex);
            }
            finally
            {
                SetBusy(false);
            }
        }

        // ===== DELETE =====

        private void BtnDelete_Click(object sender, EventArgs e)
        {
            // Uses the same selection rules as restore.
            if (gridViewBackups.FocusedRowHandle < 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Backup.SelectBackupFirst"));
                return;
            }

            var row = gridViewBackups.GetRow(gridViewBackups.FocusedRowHandle) as DataRowView;
            if (row == null) return;

            string filePath = row["FullPath"]?.ToString();
            string fileName = row["FileName"]?.ToString();

            if (!BravatixMessageBox.AskDelete(
                string.Format(LanguageManager.T("Backup.DeleteConfirm"), fileName)))
                return;

            try
            {
                // A file that is already gone is not an error: the grid is still reloaded and
                // success is reported.
                if (File.Exists(filePath))
                    File.Delete(filePath);

                LoadBackupHistory();
                lblStatus.Text = string.Format(LanguageManager.T("Backup.DeleteSuccess"), fileName);
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Backup.DeleteFailed") + "\n\n" + ex.Message);
            }
        }

        // ===== LOAD HISTORY =====

        private void LoadBackupHistory()
        {
            try
            {
                // Each call builds a fresh table. Its column names are the keys that the restore
                // and delete handlers read.
                var dt = new DataTable();
                dt.Columns.Add("FileName", typeof(string));
                dt.Columns.Add("Size", typeof(string));
                dt.Columns.Add("CreatedDate", typeof(DateTime));
                dt.Columns.Add("FullPath", typeof(string));

                string folder = txtBackupPath?.Text ?? _defaultBackupFolder;
                if (Directory.Exists(folder))
                {
                    // Only .bak files directly in the folder are listed, newest first by creation
                    // time. A missing folder gives an empty grid.
                    var files = Directory.GetFiles(folder, "*.bak")
                        .Select(f => new FileInfo(f))
                        .OrderByDescending(f => f.CreationTime);

                    foreach (var file in files)
                    {
                        // Size is stored as formatted text, so sorting on that column orders
                        // strings, not byte counts.
                        dt.Rows.Add(
                            file.Name,
                            FormatFileSize(file.Length),
                            file.CreationTime,
                            file.FullName);
                    }
                }

                gridBackups.DataSource = dt;
                // PopulateColumns regenerates the columns from the table on every load, so the
                // captions, visibility and formats below must be set again each time.
                gridViewBackups.PopulateColumns();

                // FullPath stays in each row for restore and delete but is hidden from view.
                if (gridViewBackups.Columns["FullPath"] != null)
                    gridViewBackups.Columns["FullPath"].Visible = false;

                if (gridViewBackups.Columns["FileName"] != null)
                {
                    gridViewBackups.Columns["FileName"].Caption = LanguageManager.T("Backup.ColFileName");
                    gridViewBackups.Columns["FileName"].Width = 300;
                }

                if (gridViewBackups.Columns["Size"] != null)
                {
                    gridViewBackups.Columns["Size"].Caption = LanguageManager.T("Backup.ColSize");
                    gridViewBackups.Columns["Size"].Width = 100;
                }

                if (gridViewBackups.Columns["CreatedDate"] != null)
                {
                    gridViewBackups.Columns["CreatedDate"].Caption = LanguageManager.T("Backup.ColDate");
                    gridViewBackups.Columns["CreatedDate"].DisplayFormat.FormatType = FormatType.DateTime;
                    gridViewBackups.Columns["CreatedDate"].DisplayFormat.FormatString = "dd.MM.yyyy HH:mm:ss";
                    gridViewBackups.Columns["CreatedDate"].Width = 160;
                }

                // Runs last, so widths measured from the content are computed after the fixed
                // widths above.
                gridViewBackups.BestFitColumns();
            }
            catch (Exception ex)
            {
                // Errors are only logged; the grid keeps whatever it showed before.
                AppLogger.Error("DatabaseBackupForm.LoadBackupHistory", ex);
            }
        }

        /// <summary>
        /// All five buttons are locked during work. Clearing the busy state resets the bar to 0, so
        /// a finished run's 100 does not carry over.
        /// </summary>
        private void SetBusy(bool busy)
        {
            btnBackup.Enabled = !busy;
            btnRestore.Enabled = !busy;
            btnDelete.Enabled = !busy;
            btnBrowse.Enabled = !busy;
            btnRefresh.Enabled = !busy;
            Cursor = busy ? Cursors.WaitCursor : Cursors.Default;
            if (!busy) progressBar.EditValue = 0;
        }

        /// <summary>
        /// Thresholds are powers of 1024. For example, 1023 gives "1023 B", 1,572,864 gives "1.5
        /// MB" and 2,147,483,648 gives "2.00 GB". The decimal separator follows the current
        /// culture.
        /// </summary>
        private static string FormatFileSize(long bytes)
        {
            if (bytes < 1024) return $"{bytes} B";
            if (bytes < 1048576) return $"{bytes / 1024.0:F1} KB";
            if (bytes < 1073741824) return $"{bytes / 1048576.0:F1} MB";
            return $"{bytes / 1073741824.0:F2} GB";
        }
    }
}
