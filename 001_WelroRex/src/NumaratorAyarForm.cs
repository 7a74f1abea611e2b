/*
 * Edits document numbering rules stored in a SQL Server table through an editable DevExpress grid.
 * Loading first makes sure the table, its added columns and its index exist. It then reads every
 * rule into a binding list, builds lookup lists of firms, scopes and document keys, and lays out
 * columns and attaches editors that read those lists. New rows go in at the top with ID 0. Saving
 * validates all rows, inserts those with no ID and updates the rest in one transaction, then
 * reloads the grid. All database access goes through MainForm.ConnectionString, and loading stops
 * with a warning when it is blank.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Core.Numbering;
using WelroRex.Data;

namespace WelroRex
{
    /// <summary>
    /// Settings window for numbering rules: a button bar on top and a grid filling the rest. Each
    /// Load, Refresh or Save ends by rebuilding the grid from the database.
    /// </summary>
    public sealed class NumaratorAyarForm : XtraForm
    {
        private PanelControl _topPanel;
        private SimpleButton _btnRefresh;
        private SimpleButton _btnNew;
        private SimpleButton _btnSave;
        private GridControl _grid;
        private GridView _view;
        /// <summary>
        /// Bound to the grid, so cell edits change these same objects, and SaveRules writes exactly
        /// them. LoadRules replaces it with a fresh list each time.
        /// </summary>
        private BindingList<DocumentNumberRuleRow> _rows;
        /// <summary>
        /// The three option lists are rebuilt by LoadLookupSources and only read when
        /// ConfigureGridEditors creates the lookup editors, so they must be filled before the
        /// editors are built.
        /// </summary>
        private List<DocumentKeyOption> _documentKeyOptions;
        private List<FirmOption> _firmOptions;
        private List<ScopeOption> _scopeOptions;

        public NumaratorAyarForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the controls in code and wires the buttons and the form's Load event. The grid is
        /// added before the top panel so that, with WinForms docking order, the panel takes the top
        /// strip first and the grid fills what is left. New rows can come only from the New button,
        /// because the grid's own new-item row is turned off.
        /// </summary>
        private void InitializeComponent()
        {
            Text = Localization.LanguageManager.T("Form.Settings.NumberatorTitle");
            StartPosition = FormStartPosition.CenterParent;
            Width = 1100;
            Height = 700;

            _topPanel = new PanelControl { Dock = DockStyle.Top, Height = 52 };
            _btnRefresh = new SimpleButton { Text = Localization.LanguageManager.T("Common.Refresh"), Width = 110, Height = 32, Location = new Point(10, 10) };
            _btnNew = new SimpleButton { Text = Localization.LanguageManager.T("Common.New"), Width = 110, Height = 32, Location = new Point(130, 10) };
            _btnSave = new SimpleButton { Text = Localization.LanguageManager.T("Common.Save"), Width = 110, Height = 32, Location = new Point(250, 10) };
            _btnRefresh.Click += (_, __) => LoadRules();
            _btnNew.Click += (_, __) => AddNewRow();
            _btnSave.Click += (_, __) => SaveRules();
            _topPanel.Controls.Add(_btnRefresh);
            _topPanel.Controls.Add(_btnNew);
            _topPanel.Controls.Add(_btnSave);

            _grid = new GridControl { Dock = DockStyle.Fill };
            _view = new GridView(_grid);
            _grid.MainView = _view;
            _grid.ViewCollection.Add(_view);
            _view.OptionsBehavior.Editable = true;
            _view.OptionsView.ShowGroupPanel = false;
            _view.OptionsView.NewItemRowPosition = NewItemRowPosition.None;
            _view.OptionsSelection.MultiSelect = false;
            _view.OptionsView.ColumnAutoWidth = false;

            Controls.Add(_grid);
            Controls.Add(_topPanel);
            Load += (_, __) => LoadRules();
        }

        /// <summary>
        /// Attaches editors to columns found by field name, so it must run after PopulateColumns
        /// has created them. A column that is absent is skipped. Each call adds new repository
        /// items and reads the current option lists.
        /// </summary>
        private void ConfigureGridEditors()
        {
            var typeEdit = new RepositoryItemComboBox
            {
                TextEditStyle = TextEditStyles.HideTextEditor
            };
            // The combo holds the enum values themselves, so choosing one writes a
            // DocumentNumberResetPolicy straight into the row. The hidden text editor means the
            // user can only pick, not type.
            typeEdit.Items.AddRange(new object[]
            {
                DocumentNumberResetPolicy.None,
                DocumentNumberResetPolicy.Yearly,
                DocumentNumberResetPolicy.Monthly,
                DocumentNumberResetPolicy.Daily
            });
            _grid.RepositoryItems.Add(typeEdit);
            var resetCol = _view.Columns.ColumnByFieldName("ResetPolicy");
            if (resetCol != null)
            {
                resetCol.ColumnEdit = typeEdit;
            }

            // Shows the Display text but stores Key in the row. Unlike the other lookups it keeps
            // the Standard text style, so its text box stays editable.
            var documentKeyLookUp = new RepositoryItemLookUpEdit
            {
                DataSource = _documentKeyOptions ?? new List<DocumentKeyOption>(),
                DisplayMember = "Display",
                ValueMember = "Key",
                ShowHeader = false,
                NullText = string.Empty,
                TextEditStyle = TextEditStyles.Standard
            };
            _grid.RepositoryItems.Add(documentKeyLookUp);
            var documentKeyCol = _view.Columns.ColumnByFieldName("DocumentKey");
            if (documentKeyCol != null)
            {
                documentKeyCol.ColumnEdit = documentKeyLookUp;
            }

            // A null FirmId stands for every company. It matches the first option built in
            // LoadLookupSources, and NullText shows the same caption when no option matches.
            var firmLookUp = new RepositoryItemLookUpEdit
            {
                DataSource = _firmOptions ?? new List<FirmOption>(),
                DisplayMember = "Display",
                ValueMember = "FirmId",
                ShowHeader = false,
                NullText = Localization.LanguageManager.T("Form.Settings.AllCompanies"),
                TextEditStyle = TextEditStyles.HideTextEditor
            };
            _grid.RepositoryItems.Add(firmLookUp);
            var firmCol = _view.Columns.ColumnByFieldName("FirmId");
            if (firmCol != null)
            {
                firmCol.ColumnEdit = firmLookUp;
            }

            // Stores keys such as "GLOBAL" or "WAREHOUSE:5" while showing their Display text.
            var scopeLookUp = new RepositoryItemLookUpEdit
            {
                DataSource = _scopeOptions ?? new List<ScopeOption>(),
                DisplayMember = "Display",
                ValueMember = "ScopeKey",
                ShowHeader = false,
                NullText = string.Empty,
                TextEditStyle = TextEditStyles.HideTextEditor
            };
            _grid.RepositoryItems.Add(scopeLookUp);
            var scopeCol = _view.Columns.ColumnByFieldName("ScopeKey");
            if (scopeCol != null)
            {
                scopeCol.ColumnEdit = scopeLookUp;
            }

            // The minimum of 1 matches ValidateRows, which rejects StartNumber or Step at or below
            // 0. StartNumber and Step share this one editor instance.
            var intEdit = new RepositoryItemSpinEdit
            {
                IsFloatValue = false,
                MinValue = 1,
                MaxValue = int.MaxValue
            };
            _grid.RepositoryItems.Add(intEdit);
            var startCol = _view.Columns.ColumnByFieldName("StartNumber");
            if (startCol != null)
            {
                startCol.ColumnEdit = intEdit;
            }

            var stepCol = _view.Columns.ColumnByFieldName("Step");
            if (stepCol != null)
            {
                stepCol.ColumnEdit = intEdit;
            }
        }

        /// <summary>
        /// Reads every rule and rebuilds the grid. On any failure it shows the error and leaves the
        /// grid as it was before the call.
        /// </summary>
        private void LoadRules()
        {
            if (string.IsNullOrWhiteSpace(MainForm.ConnectionString))
            {
                XtraMessageBox.Show(
                    Localization.LanguageManager.T("Form.Settings.NoDbConnection"),
                    Localization.LanguageManager.T("MsgTitle.Warning"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            try
            {
                // Runs first so the SELECT never meets a missing table or the added FirmId column.
                EnsureSchema();

                var list = new List<DocumentNumberRuleRow>();
                using (var conn = new SqlConnection(MainForm.ConnectionString))
                {
                    conn.Open();
                    // Sorting by ID DESC puts the newest rule first within each DocumentKey,
                    // FirmId and ScopeKey group. SQL Server sorts NULL FirmId (all companies)
                    // before real firm IDs.
                    const string sql = @"
SELECT [ID],[DocumentKey],[FirmId],[ScopeKey],[Template],[ResetPolicy],[StartNumber],[Step],[IsActive],[CreateDate],[UpdateDate]
FROM [dbo].[Bravatix_DocumentNumberRules]
ORDER BY [DocumentKey],[FirmId],[ScopeKey],[ID] DESC;";
                    using (var cmd = new SqlCommand(sql, conn))
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Columns are read by position in the SELECT list, so reordering that
                            // list means changing these indexes. FirmId is the only column read
                            // with a null check. ResetPolicy is cast from its stored int.
                            list.Add(new DocumentNumberRuleRow
                            {
                                ID = dr.GetInt32(0),
                                DocumentKey = dr.GetString(1),
                                FirmId = dr.IsDBNull(2) ? (int?)null : dr.GetInt32(2),
                                ScopeKey = dr.GetString(3),
                                Template = dr.GetString(4),
                                ResetPolicy = (DocumentNumberResetPolicy)dr.GetInt32(5),
                                StartNumber = dr.GetInt32(6),
                                Step = dr.GetInt32(7),
                                IsActive = dr.GetBoolean(8),
                                CreateDate = dr.GetDateTime(9),
                                UpdateDate = dr.GetDateTime(10)
                            });
                        }
                    }
                }

                // Order matters here. The lookup lists must exist before the editors are built,
                // and PopulateColumns must create the columns before the layout and the editors
                // look them up by name.
                LoadLookupSources(list);
                _rows = new BindingList<DocumentNumberRuleRow>(list);
                _grid.DataSource = _rows;
                _view.PopulateColumns();
                ApplyColumnLayout();
                ConfigureGridEditors();
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(
                    Localization.LanguageManager.T("Form.Settings.NumberatorLoadError") + ":\n" + ex.Message,
                    Localization.LanguageManager.T("MsgTitle.Error"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Sets captions, widths and editability. ID and the two dates are read-only because the
        /// database assigns them.
        /// </summary>
        private void ApplyColumnLayout()
        {
            SetColumn("ID", "ID", 60, false);
            SetColumn("DocumentKey", Localization.LanguageManager.T("Form.Settings.DocumentType"), 160, true);
            SetColumn("FirmId", Localization.LanguageManager.T("Form.Settings.Company"), 220, true);
            SetColumn("ScopeKey", "Scope", 160, true);
            SetColumn("Template", Localization.LanguageManager.T("Form.Settings.Template"), 260, true);
            SetColumn("ResetPolicy", "Reset", 90, true);
            SetColumn("StartNumber", Localization.LanguageManager.T("Form.Settings.StartNumber"), 80, true);
            SetColumn("Step", Localization.LanguageManager.T("Form.Settings.Step"), 60, true);
            SetColumn("IsActive", Localization.LanguageManager.T("Common.Active"), 60, true);
            SetColumn("CreateDate", Localization.LanguageManager.T("Common.CreateDate"), 140, false);
            SetColumn("UpdateDate", Localization.LanguageManager.T("Common.UpdateDate"), 140, false);
        }

        /// <summary>
        /// Returns quietly when the grid has no column for fieldName. Any column it finds is made
        /// visible.
        /// </summary>
        private void SetColumn(string fieldName, string caption, int width, bool editable)
        {
            var col = _view.Columns.ColumnByFieldName(fieldName);
            if (col == null)
            {
                return;
            }

            col.Caption = caption;
            col.Width = width;
            col.OptionsColumn.AllowEdit = editable;
            col.Visible = true;
        }

        /// <summary>
        /// Adds an unsaved rule at the top of the list. Its ID of 0 is what makes SaveRules insert
        /// it rather than update it.
        /// </summary>
        private void AddNewRow()
        {
            if (_rows == null)
            {
                _rows = new BindingList<DocumentNumberRuleRow>();
            }

            // Default rule: a global, all-companies purchase invoice sequence that resets yearly,
            // starting at 1 with step 1.
            _rows.Insert(0, new DocumentNumberRuleRow
            {
                ID = 0,
                DocumentKey = "INVOICE_ALIS",
                FirmId = null,
                ScopeKey = "GLOBAL",
                Template = "FAT-{YYYY}-{SEQ:6}",
                ResetPolicy = DocumentNumberResetPolicy.Yearly,
                StartNumber = 1,
                Step = 1,
                IsActive = true
            });
        }

        /// <summary>
        /// Fills the three option lists used by the grid lookups. Database options come first. Any
        /// key already used by a stored rule but missing from the list is then added, so existing
        /// rows never show a blank cell. The fields are replaced only at the end.
        /// </summary>
        private void LoadLookupSources(List<DocumentNumberRuleRow> existingRules)
        {
            // The null entry is always first, so the firm lookup can show and select "all
            // companies".
            var firmOptions = new List<FirmOption>
            {
                new FirmOption
                {
                    FirmId = null,
                    Display = Localization.LanguageManager.T("Form.Settings.AllCompanies")
                }
            };

            // "GLOBAL" is always offered, even when the database queries fail.
            var scopeOptions = new List<ScopeOption>
            {
                new ScopeOption { ScopeKey = "GLOBAL", Display = "GLOBAL" }
            };

            // Any error while reading companies or warehouses is swallowed. The lists keep
            // whatever was added before the failure, and the method goes on to merge existing
            // keys.
            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Only active companies are offered, ordered by code and then name.
                    var companies = db.companies
                        .Where(x => x.IsActive)
                        .OrderBy(x => x.Code)
                        .ThenBy(x => x.Name)
                        .ToList();

                    firmOptions[0].Display = Localization.LanguageManager.T("Form.Settings.AllCompanies");

                    foreach (var c in companies)
                    {
                        // A company with Code "01" and Name "Merkez" shows as "01 - Merkez". With
                        // a blank code only the name is shown, or an empty string if that is null
                        // too.
                        var display = string.IsNullOrWhiteSpace(c.Code)
                            ? (c.Name ?? string.Empty)
                            : c.Code + " - " + c.Name;
                        firmOptions.Add(new FirmOption
                        {
                            FirmId = c.ID,
                            Display = display
                        });
                    }

                    // All warehouses are listed, with no active filter, ordered by code and then
                    // name.
                    var warehouses = db.warehouses
                        .OrderBy(x => x.Code)
                        .ThenBy(x => x.Name)
                        .ToList();

                    foreach (var w in warehouses)
                    {
                        // A warehouse with ID 5, Code "D1" and Name "Ana" becomes ScopeKey
                        // "WAREHOUSE:5", shown as "Depo: D1 - Ana".
                        var display = string.IsNullOrWhiteSpace(w.Code)
                            ? "Depo: " + w.Name
                            : "Depo: " + w.Code + " - " + w.Name;
                        scopeOptions.Add(new ScopeOption
                        {
                            ScopeKey = "WAREHOUSE:" + w.ID,
                            Display = display
                        });
                    }
                }
            }
            catch
            {
            }

            // Stored scopes are trimmed and compared without regard to case. A stored "global"
            // matches "GLOBAL" and is not added again, while an unknown "BRANCH:3" is added with
            // its key as its display text.
            if (existingRules != null)
            {
                foreach (var scopeKey in existingRules
                             .Select(x => x.ScopeKey)
                             .Where(x => !string.IsNullOrWhiteSpace(x))
                             .Select(x => x.Trim())
                             .Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    if (!scopeOptions.Any(o => string.Equals(o.ScopeKey, scopeKey, StringComparison.OrdinalIgnoreCase)))
                    {
                        scopeOptions.Add(new ScopeOption
                        {
                            ScopeKey = scopeKey,
                            Display = scopeKey
                        });
                    }
                }
            }

            // Fixed set of document keys offered in the lookup.
            var documentKeyOptions = new List<DocumentKeyOption>
            {
                new DocumentKeyOption { Key = "INVOICE_ALIS", Display = "INVOICE_ALIS - Alış Faturası" },
                new DocumentKeyOption { Key = "INVOICE_TOPTAN_SATIS", Display = "INVOICE_TOPTAN_SATIS - Toptan Satış" },
                new DocumentKeyOption { Key = "INVOICE_PERAKENDE_SATIS", Display = "INVOICE_PERAKENDE_SATIS - Perakende Satış" },
                new DocumentKeyOption { Key = "INVOICE_IADE", Display = "INVOICE_IADE - İade" },
                new DocumentKeyOption { Key = "QUOTE", Display = "QUOTE - Teklif" },
                new DocumentKeyOption { Key = "CHEQUE", Display = "CHEQUE - Çek" },
                new DocumentKeyOption { Key = "CASH_SLIP", Display = "CASH_SLIP - Kasa" },
                new DocumentKeyOption { Key = "BANK", Display = "BANK - Banka" }
            };

            if (existingRules != null)
            {
                // Same merge as for scopes: trimmed, case-insensitive, added only when absent.
                foreach (var key in existingRules
                             .Select(x => x.DocumentKey)
                             .Where(x => !string.IsNullOrWhiteSpace(x))
                             .Select(x => x.Trim())
                             .Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    if (!documentKeyOptions.Any(o => string.Equals(o.Key, key, StringComparison.OrdinalIgnoreCase)))
                    {
                        documentKeyOptions.Add(new DocumentKeyOption
                        {
                            Key = key,
                            Display = key
                        });
                    }
                }
            }

            // Assigned together at the end, after the firm list has been finished.
            _firmOptions = firmOptions;
            _scopeOptions = scopeOptions;
            _documentKeyOptions = documentKeyOptions;
        }

        /// <summary>
        /// Writes every row in the grid, changed or not, then reloads from the database. Any
        /// exception shows the save error and leaves the grid contents in place.
        /// </summary>
        private void SaveRules()
        {
            // With no rows loaded or added there is nothing to save, and no message is shown.
            if (_rows == null || _rows.Count == 0)
            {
                return;
            }

            try
            {
                EnsureSchema();
                var rows = _rows.ToList();
                // Validation runs before a connection is opened. The first invalid row throws, and
                // nothing is written.
                ValidateRows(rows);

                using (var conn = new SqlConnection(MainForm.ConnectionString))
                {
                    conn.Open();
                    // All inserts and updates share one transaction. If any command throws, Commit
                    // is never reached and disposing the transaction rolls back every change in
                    // this save.
                    using (var tx = conn.BeginTransaction(IsolationLevel.ReadCommitted))
                    {
                        foreach (var row in rows)
                        {
                            // ID 0 marks a row from AddNewRow. The identity the database returns
                            // is written back into the row.
                            if (row.ID <= 0)
                            {
                                row.ID = InsertRule(conn, tx, row);
                            }
                            else
                            {
                                UpdateRule(conn, tx, row);
                            }
                        }

                        tx.Commit();
                    }
                }

                // Reloading replaces the row list, so the dates and IDs assigned by the database
                // appear in the grid.
                LoadRules();
                XtraMessageBox.Show(
                    Localization.LanguageManager.T("Common.Saved"),
                    Localization.LanguageManager.T("MsgTitle.Info"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(
                    Localization.LanguageManager.T("Form.Settings.SaveError") + ":\n" + ex.Message,
                    Localization.LanguageManager.T("MsgTitle.Error"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Checks each row in list order and throws on the first missing DocumentKey, ScopeKey or
        /// Template, or on a StartNumber or Step below 1. It also changes rows: a FirmId of 0 or
        /// less becomes null, meaning all companies.
        /// </summary>
        private static void ValidateRows(List<DocumentNumberRuleRow> rows)
        {
            foreach (var row in rows)
            {
                if (string.IsNullOrWhiteSpace(row.DocumentKey))
                {
                    throw new InvalidOperationException(Localization.LanguageManager.T("Validation.DocumentKeyRequired"));
                }

                if (string.IsNullOrWhiteSpace(row.ScopeKey))
                {
                    throw new InvalidOperationException(Localization.LanguageManager.T("Validation.ScopeKeyRequired"));
                }

                if (string.IsNullOrWhiteSpace(row.Template))
                {
                    throw new InvalidOperationException(Localization.LanguageManager.T("Validation.TemplateRequired"));
                }

                if (row.StartNumber <= 0)
                {
                    throw new InvalidOperationException(Localization.LanguageManager.T("Validation.StartNumberPositive"));
                }

                if (row.Step <= 0)
                {
                    throw new InvalidOperationException(Localization.LanguageManager.T("Validation.StepPositive"));
                }

                if (row.FirmId.HasValue && row.FirmId.Value <= 0)
                {
                    row.FirmId = null;
                }
            }
        }

        /// <summary>
        /// Inserts one rule inside the caller's transaction and returns its new ID. Text values are
        /// trimmed, and both dates come from the server clock.
        /// </summary>
        private static int InsertRule(SqlConnection conn, SqlTransaction tx, DocumentNumberRuleRow row)
        {
            const string sql = @"
INSERT INTO [dbo].[Bravatix_DocumentNumberRules]
    ([DocumentKey],[CompanyId],[FirmId],[ScopeKey],[Template],[ResetPolicy],[StartNumber],[Step],[IsActive],[CreateDate],[UpdateDate])
VALUES
    (@DocumentKey,@CompanyId,@FirmId,@ScopeKey,@Template,@ResetPolicy,@StartNumber,@Step,@IsActive,GETDATE(),GETDATE());
SELECT CAST(SCOPE_IDENTITY() AS int);";
            using (var cmd = new SqlCommand(sql, conn, tx))
            {
                cmd.Parameters.AddWithValue("@DocumentKey", row.DocumentKey.Trim());
                // CompanyId is not a row field. It comes from MainForm.ActiveCompanyId at save
                // time, or NULL when that is null.
                cmd.Parameters.AddWithValue("@CompanyId", (object)MainForm.ActiveCompanyId ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@FirmId", (object)row.FirmId ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@ScopeKey", row.ScopeKey.Trim());
                cmd.Parameters.AddWithValue("@Template", row.Template.Trim());
                cmd.Parameters.AddWithValue("@ResetPolicy", (int)row.ResetPolicy);
                cmd.Parameters.AddWithValue("@StartNumber", row.StartNumber);
                cmd.Parameters.AddWithValue("@Step", row.Step);
                cmd.Parameters.AddWithValue("@IsActive", row.IsActive);
                // SCOPE_IDENTITY returns the identity created by this INSERT in the same batch,
                // cast to int in SQL so the unboxing here matches.
                return (int)cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Overwrites every editable field of the row with this ID and stamps UpdateDate with the
        /// server time. CompanyId and CreateDate are not touched. An ID that matches no row changes
        /// nothing and raises no error.
        /// </summary>
        private static void UpdateRule(SqlConnection conn, SqlTransaction tx, DocumentNumberRuleRow row)
        {
            const string sql = @"
UPDATE [dbo].[Bravatix_DocumentNumberRules]
SET [DocumentKey] = @DocumentKey,
    [FirmId] = @FirmId,
    [ScopeKey] = @ScopeKey,
    [Template] = @Template,
    [ResetPolicy] = @ResetPolicy,
    [StartNumber] = @StartNumber,
    [Step] = @Step,
    [IsActive] = @IsActive,
    [UpdateDate] = GETDATE()
WHERE [ID] = @ID;";
            using (var cmd = new SqlCommand(sql, conn, tx))
            {
                cmd.Parameters.AddWithValue("@ID", row.ID);
                cmd.Parameters.AddWithValue("@DocumentKey", row.DocumentKey.Trim());
                cmd.Parameters.AddWithValue("@FirmId", (object)row.FirmId ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@ScopeKey", row.ScopeKey.Trim());
                cmd.Parameters.AddWithValue("@Template", row.Template.Trim());
                cmd.Parameters.AddWithValue("@ResetPolicy", (int)row.ResetPolicy);
                cmd.Parameters.AddWithValue("@StartNumber", row.StartNumber);
                cmd.Parameters.AddWithValue("@Step", row.Step);
                cmd.Parameters.AddWithValue("@IsActive", row.IsActive);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Makes sure the table exists and has its current shape, using its own connection. It can
        /// be run any number of times: each step checks before it creates or alters.
        /// </summary>
        private static void EnsureSchema()
        {
            using (var conn = new SqlConnection(MainForm.ConnectionString))
            {
                conn.Open();
                // Creates the table when missing. It then adds FirmId and CompanyId to older
                // tables that lack them, so CompanyId exists even though the CREATE does not
                // declare it. Last, it adds the lookup index on DocumentKey, FirmId and ScopeKey
                // if that is missing.
                const string sql = @"
IF OBJECT_ID(N'[dbo].[Bravatix_DocumentNumberRules]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_DocumentNumberRules](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_DocumentNumberRules] PRIMARY KEY,
        [DocumentKey] [nvarchar](64) NOT NULL,
        [FirmId] [int] NULL,
        [ScopeKey] [nvarchar](128) NOT NULL,
        [Template] [nvarchar](256) NOT NULL,
        [ResetPolicy] [int] NOT NULL,
        [StartNumber] [int] NOT NULL,
        [Step] [int] NOT NULL,
        [IsActive] [bit] NOT NULL CONSTRAINT [DF_Bravatix_DocumentNumberRules_IsActive] DEFAULT(1),
        [CreateDate] [datetime] NOT NULL CONSTRAINT [DF_Bravatix_DocumentNumberRules_CreateDate] DEFAULT(GETDATE()),
        [UpdateDate] [datetime] NOT NULL CONSTRAINT [DF_Bravatix_DocumentNumberRules_UpdateDate] DEFAULT(GETDATE())
    );
END

IF OBJECT_ID(N'[dbo].[Bravatix_DocumentNumberRules]', N'U') IS NOT NULL
BEGIN
    IF COL_LENGTH('dbo.Bravatix_DocumentNumberRules', 'FirmId') IS NULL
    BEGIN
        ALTER TABLE [dbo].[Bravatix_DocumentNumberRules] ADD [FirmId] [int] NULL;
    END

    IF COL_LENGTH('dbo.Bravatix_DocumentNumberRules', 'CompanyId') IS NULL
    BEGIN
        ALTER TABLE [dbo].[Bravatix_DocumentNumberRules] ADD [CompanyId] [int] NULL;
    END

    IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_DocumentNumberRules_DocumentKey_FirmId_ScopeKey' AND object_id = OBJECT_ID(N'[dbo].[Bravatix_DocumentNumberRules]'))
    BEGIN
        CREATE INDEX [IX_Bravatix_DocumentNumberRules_DocumentKey_FirmId_ScopeKey]
            ON [dbo].[Bravatix_DocumentNumberRules]([DocumentKey], [FirmId], [ScopeKey]);
    END
END
";
                using (var cmd = new SqlCommand(sql, conn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// One grid row per database rule. Properties are bound by name, so renaming one changes
        /// the column field names that ApplyColumnLayout and ConfigureGridEditors look up.
        /// </summary>
        private sealed class DocumentNumberRuleRow
        {
            public int ID { get; set; }
            public string DocumentKey { get; set; }
            public int? FirmId { get; set; }
            public string ScopeKey { get; set; }
            public string Template { get; set; }
            public DocumentNumberResetPolicy ResetPolicy { get; set; }
            public int StartNumber { get; set; }
            public int Step { get; set; }
            public bool IsActive { get; set; }
            public DateTime CreateDate { get; set; }
            public DateTime UpdateDate { get; set; }
        }

        /// <summary>
        /// Document key lookup item: Key is stored in the rule, Display is shown.
        /// </summary>
        private sealed class DocumentKeyOption
        {
            public string Key { get; set; }
            public string Display { get; set; }
        }

        /// <summary>
        /// Firm lookup item. A null FirmId means the rule applies to all companies.
        /// </summary>
        private sealed class FirmOption
        {
            public int? FirmId { get; set; }
            public string Display { get; set; }
        }

        /// <summary>
        /// Scope lookup item. ScopeKey is the text stored in the rule.
        /// </summary>
        private sealed class ScopeOption
        {
            public string ScopeKey { get; set; }
            public string Display { get; set; }
        }
    }
}
