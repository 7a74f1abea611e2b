/*
 * A DevExpress WinForms editor for one accounting journal entry, with header fields in a top
 * panel, a grid of debit and credit lines, and running totals in a bottom panel. The grid is bound
 * to the in-memory list `_lines`, which totals, validation and save all read instead of reading
 * the grid. Cell edits pass through `GridView_CellValueChanged`, which zeroes the opposite amount,
 * resolves typed account codes through the shared account data source, and refreshes the totals.
 * For an existing record, `LoadData` fills the header and rebuilds `_lines` from the service.
 * `ValidateForm` requires at least one line, balanced totals, an account and an amount on each
 * line, and an open fiscal period; `SaveRecord` then maps the lines to DTOs and hands them to the
 * service.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Business.Services;
using WelroRex.Controls.Lookup;
using WelroRex.Core.Entities;
using WelroRex.Core.Models;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex.Forms.Accounting
{
    /// <summary>
    /// Journal Entry (Muhasebe Fişi) Edit/View Form
    /// </summary>
    public class JournalEntryProcessForm : BaseProcessForm
    {
        #region UI Controls

        private TextEdit txtEntryNumber;
        private DateEdit deEntryDate;
        private ComboBoxEdit cmbEntryType;
        private MemoEdit memoDescription;
        private CheckEdit chkIsApproved;

        // Grid for journal entry lines
        private GridControl gridControl;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView;
        /// <summary>
        /// The grid's data source and the single source of truth for lines: totals, validation and
        /// save enumerate this list, so a row counts only once it is in here.
        /// </summary>
        private BindingList<JournalEntryLineViewModel> _lines;

        // Totals display
        private TextEdit txtTotalDebit;
        private TextEdit txtTotalCredit;
        private TextEdit txtDifference;

        #endregion

        #region Private Fields

        private JournalEntryService _service;
        private AccountLookupDataSource _accountLookupDataSource;
        /// <summary>
        /// The in-cell editor that currently has the Shift+Delete handler attached; it is kept so
        /// `GridView_HiddenEditor` unsubscribes from exactly the same instance it subscribed to.
        /// </summary>
        private DevExpress.XtraEditors.BaseEdit _activeEditor;
        /// <summary>
        /// Raised while account fields are written in code, so `GridView_CellValueChanged` does not
        /// treat the programmatic AccountCode write as user input and run the lookup again.
        /// </summary>
        private bool _isApplyingAccount;

        #endregion

        protected override string FormHelpKey => "JournalEntryProcess";
        protected override AppPermission? FormModule => AppPermission.JournalEntries;

        #region Constructor

        /// <summary>
        /// Delegates to the main constructor with record id 0.
        /// </summary>
        public JournalEntryProcessForm() : this(0) { }
        public override string FormTitle { get; set; } = "Muhasebe Fişi";

        public JournalEntryProcessForm(int recordId) : base(recordId)
        {

            _lines = new BindingList<JournalEntryLineViewModel>();
            // Totals recompute on list adds, removals and `Clear`. The list must not change before
            // `InitializeFormControls` runs, because `UpdateTotals` writes to the totals editors
            // that are created there.
            _lines.ListChanged += (s, e) => UpdateTotals();

            _service = new JournalEntryService(MainForm.ConnectionString);
            // One data source serves three callers: exact-code matching on Enter, account lookup
            // by id when lines are loaded, and the lookup dialog.
            _accountLookupDataSource = new AccountLookupDataSource(MainForm.ConnectionString, onlyPostable: true);

            InitializeFormControls();
             
            // Force larger form size
            this.Size = new System.Drawing.Size(950, 600);
        }

        #endregion

        #region Form Initialization

        /// <summary>
        /// Builds three docked regions. The header docks at the top and the totals at the bottom,
        /// and the grid is brought frontmost so its Fill dock is laid out last and takes only the
        /// space between the two panels.
        /// </summary>
        private void InitializeFormControls()
        {
            // Header panel with master fields
            var headerPanel = new PanelControl
            {
                Dock = DockStyle.Top,
                Height = 140
            };
            Controls.Add(headerPanel);
            headerPanel.BringToFront();

            var y1 = 10;

            // Entry Number
            headerPanel.Controls.Add(new LabelControl { Text = LanguageManager.T("Form.JournalEntry.EntryNumber") + ":", Location = new System.Drawing.Point(10, y1 + 3) });
            txtEntryNumber = new TextEdit { Location = new System.Drawing.Point(100, y1), Width = 180, Properties = { ReadOnly = true } };
            headerPanel.Controls.Add(txtEntryNumber);

            // Date
            headerPanel.Controls.Add(new LabelControl { Text = LanguageManager.T("Form.JournalEntry.Date") + ":", Location = new System.Drawing.Point(300, y1 + 3) });
            deEntryDate = new DateEdit { Location = new System.Drawing.Point(350, y1), Width = 120 };
            deEntryDate.DateTime = DateTime.Now;
            headerPanel.Controls.Add(deEntryDate);

            // Type
            headerPanel.Controls.Add(new LabelControl { Text = LanguageManager.T("Form.JournalEntry.Type") + ":", Location = new System.Drawing.Point(490, y1 + 3) });
            cmbEntryType = new ComboBoxEdit { Location = new System.Drawing.Point(520, y1), Width = 130 };
            // Item order is significant: the saved EntryType is `SelectedIndex + 1` and `LoadData`
            // sets `EntryType - 1`, so these five items correspond to stored types 1 through 5.
            cmbEntryType.Properties.Items.AddRange(new object[]
            {
                LanguageManager.T("Form.JournalEntry.TypeMahsupFisi"),
                LanguageManager.T("Form.JournalEntry.TypeTahsilFisi"),
                LanguageManager.T("Form.JournalEntry.TypeTediyeFisi"),
                LanguageManager.T("Form.JournalEntry.TypeOpeningFisi"),
                LanguageManager.T("Form.JournalEntry.TypeClosingFisi")
            });
            cmbEntryType.SelectedIndex = 0;
            // Disabling the text editor limits input to the listed items, which keeps
            // `SelectedIndex` a valid position for the type mapping.
            cmbEntryType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            headerPanel.Controls.Add(cmbEntryType);

            y1 += 30;

            // Description
            headerPanel.Controls.Add(new LabelControl { Text = LanguageManager.T("Form.JournalEntry.Description") + ":", Location = new System.Drawing.Point(10, y1 + 3) });
            memoDescription = new MemoEdit { Location = new System.Drawing.Point(100, y1), Width = 550, Height = 50 };
            headerPanel.Controls.Add(memoDescription);

            y1 += 55;

            // Approved
            chkIsApproved = new CheckEdit { Text = LanguageManager.T("Form.JournalEntry.Approved"), Location = new System.Drawing.Point(100, y1) };
            headerPanel.Controls.Add(chkIsApproved);

            // Grid for journal entry lines
            gridControl = new GridControl { Dock = DockStyle.Fill };
            gridView = new GridView(gridControl);
            gridControl.MainView = gridView;
            Controls.Add(gridControl);
            gridControl.BringToFront();

            // Totals panel
            var totalsPanel = new PanelControl
            {
                Dock = DockStyle.Bottom,
                Height = 80
            };
            Controls.Add(totalsPanel);

            // Offsets are taken from the panel's width before layout, and the Right anchors keep
            // them fixed from the right edge as the panel resizes. If the width is W, each label
            // spans W-310 to W-190 and each value box spans W-180 to W-20, which leaves a 10-pixel
            // gap between them.
            var totLabelX = totalsPanel.Width - 310;
            var totValueX = totalsPanel.Width - 180;
            var totalsLabelWidth = 160;

            // Total Debit
            var lblTotalDebit = new LabelControl
            {
                Text = LanguageManager.T("Form.JournalEntry.TotalDebit") + ":",
                Location = new System.Drawing.Point(totLabelX, 8),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                AutoSizeMode = LabelAutoSizeMode.None,
                Width = 120
            };
            lblTotalDebit.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            totalsPanel.Controls.Add(lblTotalDebit);

            txtTotalDebit = new TextEdit
            {
                Location = new System.Drawing.Point(totValueX, 5),
                Width = totalsLabelWidth,
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            txtTotalDebit.Properties.ReadOnly = true;
            txtTotalDebit.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            txtTotalDebit.Properties.AppearanceReadOnly.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            txtTotalDebit.Properties.AppearanceReadOnly.Font = new System.Drawing.Font(txtTotalDebit.Font.FontFamily, txtTotalDebit.Font.Size, System.Drawing.FontStyle.Bold);
            totalsPanel.Controls.Add(txtTotalDebit);

            // Total Credit
            var lblTotalCredit = new LabelControl
            {
                Text = LanguageManager.T("Form.JournalEntry.TotalCredit") + ":",
                Location = new System.Drawing.Point(totLabelX, 33),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                AutoSizeMode = LabelAutoSizeMode.None,
                Width = 120
            };
            lblTotalCredit.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            totalsPanel.Controls.Add(lblTotalCredit);

            txtTotalCredit = new TextEdit
            {
                Location = new System.Drawing.Point(totValueX, 30),
                Width = totalsLabelWidth,
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            txtTotalCredit.Properties.ReadOnly = true;
            txtTotalCredit.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            txtTotalCredit.Properties.AppearanceReadOnly.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            txtTotalCredit.Properties.AppearanceReadOnly.Font = new System.Drawing.Font(txtTotalCredit.Font.FontFamily, txtTotalCredit.Font.Size, System.Drawing.FontStyle.Bold);
            totalsPanel.Controls.Add(txtTotalCredit);

            // Difference
            var lblDiff = new LabelControl
            {
                Text = LanguageManager.T("Form.JournalEntry.Difference") + ":",
                Location = new System.Drawing.Point(totLabelX, 58),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                AutoSizeMode = LabelAutoSizeMode.None,
                Width = 120
            };
            lblDiff.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            totalsPanel.Controls.Add(lblDiff);

            txtDifference = new TextEdit
            {
                Location = new System.Drawing.Point(totValueX, 55),
                Width = totalsLabelWidth,
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            txtDifference.Properties.ReadOnly = true;
            txtDifference.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            txtDifference.Properties.AppearanceReadOnly.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            txtDifference.Properties.AppearanceReadOnly.Font = new System.Drawing.Font(txtDifference.Font.FontFamily, txtDifference.Font.Size, System.Drawing.FontStyle.Bold);
            totalsPanel.Controls.Add(txtDifference);

            // Configure grid columns
            ConfigureGridColumns();

            // For new records, prefill the entry number
            if (IsNewRecord)
            {
                // preview next entry number readonly
                txtEntryNumber.Text = "(Otomatik)";
                // Bind grid to empty BindingList so boş grid ve kullanıcı isterse ekleme yapabilir
                gridControl.DataSource = _lines;
                // New records bind the empty list here, while existing records are bound in
                // `LoadData` after their lines are filled. This call shows 0.00 in all three
                // totals from the start.
                UpdateTotals();
            }
        }

        /// <summary>
        /// Field names must match the line view model's property names. `VisibleIndex`, not the
        /// order of the `AddField` calls, sets the display order: line number, account code,
        /// account name, description, debit, credit.
        /// </summary>
        private void ConfigureGridColumns()
        {
            // Clear any existing columns
            gridView.Columns.Clear();

            // Hidden columns
            gridView.Columns.AddField("ID").Visible = false;
            // These columns are hidden, but their values stay in the rows and can be addressed by
            // field name, which `SetRowCellValue` does with "AccountId".
            gridView.Columns.AddField("AccountId").Visible = false;
            gridView.Columns.AddField("FirmId").Visible = false;

            var colLineNr = gridView.Columns.AddField("LineNr");
            colLineNr.Caption = LanguageManager.T("Entity.Invoice.LineNr");
            colLineNr.VisibleIndex = 0;
            colLineNr.Width = 45;
            colLineNr.OptionsColumn.FixedWidth = true;
            colLineNr.OptionsColumn.AllowEdit = false;
            colLineNr.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            colLineNr.OptionsFilter.AllowFilter = false;
            colLineNr.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;

            // Account Code - editable (select from Chart of Accounts)
            var colAccountCode = gridView.Columns.AddField("AccountCode");
            colAccountCode.Caption = LanguageManager.T("Form.JournalEntry.AccountCode");
            colAccountCode.VisibleIndex = 1;
            colAccountCode.Width = 120;
            colAccountCode.OptionsColumn.FixedWidth = true;
            colAccountCode.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            colAccountCode.OptionsFilter.AllowFilter = false;
            // The button editor sends its button click to the lookup dialog and F3, F4 and Enter
            // to `RepoAccountCode_KeyDown`.
            var repoAccountCode = GridHelper.CreateButtonEditRepository(RepoAccountCode_ButtonClick, RepoAccountCode_KeyDown);
            gridControl.RepositoryItems.Add(repoAccountCode);
            colAccountCode.ColumnEdit = repoAccountCode;

            // Account Name - read only
            var colAccountName = gridView.Columns.AddField("AccountName");
            colAccountName.Caption = LanguageManager.T("Form.JournalEntry.AccountName");
            colAccountName.VisibleIndex = 2;
            colAccountName.Width = 200;
            colAccountName.OptionsColumn.AllowEdit = false;
            colAccountName.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            colAccountName.OptionsFilter.AllowFilter = false;

            // Debit Amount
            var colDebit = gridView.Columns.AddField("DebitAmount");
            colDebit.Caption = LanguageManager.T("Form.JournalEntry.Debit");
            colDebit.VisibleIndex = 4;
            colDebit.Width = 120;
            colDebit.OptionsColumn.FixedWidth = true;
            colDebit.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colDebit.DisplayFormat.FormatString = "N2";
            colDebit.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;

            // Credit Amount
            var colCredit = gridView.Columns.AddField("CreditAmount");
            colCredit.Caption = LanguageManager.T("Form.JournalEntry.Credit");
            colCredit.VisibleIndex = 5;
            colCredit.Width = 120;
            colCredit.OptionsColumn.FixedWidth = true;
            colCredit.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colCredit.DisplayFormat.FormatString = "N2";
            colCredit.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;

            // Description
            var colDescription = gridView.Columns.AddField("Description");
            colDescription.Caption = LanguageManager.T("Form.JournalEntry.LineDescription");
            colDescription.VisibleIndex = 3;
            colDescription.Width = 220;
            colDescription.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            colDescription.OptionsFilter.AllowFilter = false;

            // Configure grid to match platform defaults
            GridHelper.ConfigureBaseGrid(gridView);
            gridView.OptionsSelection.EnableAppearanceFocusedCell = true;
            gridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            gridView.RowHeight = 25;

            // Handle cell value changed to update totals
            gridView.CellValueChanged += GridView_CellValueChanged;
            
            // Update totals when rows are deleted
            gridView.RowDeleted += (s, e) => UpdateTotals();

            // Handle Delete key to show confirmation
            gridView.KeyDown += GridView_KeyDown;
            
            // Track editor state to handle delete in cell editors
            gridView.ShownEditor += GridView_ShownEditor;
            // `ShownEditor` and `HiddenEditor` are a pair, so at most one editor carries the
            // Shift+Delete handler at any time.
            gridView.HiddenEditor += GridView_HiddenEditor;
            
            // Initialize newly added rows
            gridView.InitNewRow += GridView_InitNewRow;
        }

        /// <summary>
        /// Gives each row created through the grid's new-item row the next line number. The row
        /// itself is excluded from the maximum because it may already be in `_lines`; for example,
        /// existing numbers 1, 2 and 5 give 6. With no other rows, `DefaultIfEmpty(0)` yields 1.
        /// </summary>
        private void GridView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            var view = sender as GridView;
            if (!(view?.GetRow(e.RowHandle) is JournalEntryLineViewModel line))
                return;

            // Ensure LineNr is set for the newly added line so it appears on the grid immediately
            var nextLineNr = _lines.Where(l => l != line).Select(l => l.LineNr).DefaultIfEmpty(0).Max();
            line.LineNr = nextLineNr + 1;

            // Errors raised while refreshing totals are ignored here.
            try { UpdateTotals(); } catch { }
        }

        /// <summary>
        /// Plain Delete is swallowed so it does not clear the focused cell's value. Shift+Delete
        /// first commits any pending edit, then deletes rows through the same confirmation path
        /// that open cell editors use. The new-item row is excluded.
        /// </summary>
        private void GridView_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Shift+Delete deletes rows
            if (e.KeyCode != Keys.Delete)
                return;
            
            if (!e.Shift)
            {
                // Cancel normal delete behavior (DevExpress may call DeleteFocusedCellValue / clear fields)
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }
            
            var view = sender as GridView;
            if (view == null) return;
            
            // Close editor to commit edit
            view.CloseEditor();
            view.UpdateCurrentRow();
            
            // Check if we have a valid focused row
            if (view.FocusedRowHandle == GridControl.NewItemRowHandle)
            {
                // NewItemRow is focused, can't delete it
                return;
            }
            
            if (TryDeleteRows(view))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Keys typed into an open cell editor go to that editor, so this handler, attached in
        /// `GridView_ShownEditor`, covers Shift+Delete during editing.
        /// </summary>
        private void ActiveEditor_KeyDown(object sender, KeyEventArgs e)
        {
            // Shift+Delete while editing a cell
            if (e.KeyCode != Keys.Delete || !e.Shift)
                return;
            
            if (TryDeleteRows(gridView))
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Returns true only after rows are actually deleted. It returns false for a null view,
        /// when nothing deletable is focused or selected, or when the user declines. Negative
        /// handles, such as group rows and the new-item row, are dropped from the selection. For
        /// example, two data rows plus the new-item row give a count of 2 and the plural message;
        /// with no selection, the focused row counts as 1.
        /// </summary>
        private bool TryDeleteRows(GridView view)
        {
            if (view == null)
                return false;

            view.CloseEditor();
            view.UpdateCurrentRow();

            var selectedRows = view.GetSelectedRows().Where(h => h >= 0).ToList();
            int rowCount;
            if (selectedRows.Count == 0)
            {
                if (view.FocusedRowHandle < 0)
                    return false;
                rowCount = 1;
            }
            else
            {
                rowCount = selectedRows.Count;
            }

            // The plural message is a format string that receives the row count as its first
            // argument.
            var confirmMessage = rowCount == 1
                ? LanguageManager.T("Form.JournalEntry.DeleteRowConfirmSingle")
                : string.Format(
                    LanguageManager.T("Form.JournalEntry.DeleteRowConfirmMultiple"),
                    rowCount);

            if (!BravatixMessageBox.AskDelete(confirmMessage))
                return false;

            // Deleting through the view removes the items from `_lines`, which raises
            // `ListChanged` and also the `RowDeleted` totals refresh.
            if (selectedRows.Count > 0)
                view.DeleteSelectedRows();
            else
                view.DeleteRow(view.FocusedRowHandle);

            return true;
        }

        private void GridView_ShownEditor(object sender, EventArgs e)
        {
            // Attach KeyDown to active editor to handle delete
            var view = sender as GridView;
            if (view?.ActiveEditor != null)
            {
                _activeEditor = view.ActiveEditor;
                _activeEditor.KeyDown += ActiveEditor_KeyDown;
            }
        }

        private void GridView_HiddenEditor(object sender, EventArgs e)
        {
            // Detach KeyDown from active editor
            if (_activeEditor != null)
            {
                _activeEditor.KeyDown -= ActiveEditor_KeyDown;
                _activeEditor = null;
            }
        }

        /// <summary>
        /// `OpenAccountLookup` does nothing on the new-item row, so that row is turned into a real
        /// line first.
        /// </summary>
        private void RepoAccountCode_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            EnsureRealRow();
            OpenAccountLookup();
        }

        /// <summary>
        /// F3 and F4 open the lookup dialog. Enter tries an exact code match, fills the row and
        /// moves focus to Debit so the amount can be typed next. If there is no match or the text
        /// is empty, Enter opens the dialog seeded with the typed text.
        /// </summary>
        private void RepoAccountCode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F4 || e.KeyCode == Keys.F3)
            {
                e.Handled = true;
                EnsureRealRow();
                OpenAccountLookup();
                return;
            }

            if (e.KeyCode == Keys.Return)
            {
                e.Handled = true; // Prevent any default handling
                
                // Enter pressed in AccountCode field
                var searchText = (sender as ButtonEdit)?.Text?.Trim();
                if (!string.IsNullOrEmpty(searchText))
                {
                    // Try exact match FIRST
                    var exactMatch = _accountLookupDataSource.GetByExactCode(searchText);
                    if (exactMatch != null)
                    {
                        EnsureRealRow();
                        ApplyAccountToCurrentRow(exactMatch);
                        
                        // Move to next column (Debit) so user can start entering amount
                        var debitColumn = gridView.VisibleColumns.Cast<GridColumn>()
                            .FirstOrDefault(c => c.FieldName == "DebitAmount");
                        if (debitColumn != null)
                        {
                            gridView.FocusedColumn = debitColumn;
                        }
                        return;
                    }
                }

                // No exact match - open lookup
                EnsureRealRow();
                OpenAccountLookup(searchText);
            }
        }

        /// <summary>
        /// Handles an account code committed by typing rather than through Enter or the dialog. An
        /// exact match fills id, code and name under the recursion flag. A blank code is ignored.
        /// Any other code opens the dialog, which writes to the focused row rather than to
        /// `rowHandle`.
        /// </summary>
        private void ProcessAccountCodeChange(int rowHandle, string code)
        {
            if (string.IsNullOrWhiteSpace(code))
                return;

            var matched = _accountLookupDataSource.GetByExactCode(code);
            if (matched != null)
            {
                _isApplyingAccount = true;
                try
                {
                    gridView.SetRowCellValue(rowHandle, "AccountId", matched.ID);
                    gridView.SetRowCellValue(rowHandle, "AccountCode", matched.Code);
                    gridView.SetRowCellValue(rowHandle, "AccountName", matched.Name);
                }
                finally
                {
                    _isApplyingAccount = false;
                }
            }
            else
            {
                // No match: open the account selection screen
                OpenAccountLookup(code);
            }
        }

        private void EnsureRealRow()
        {
            if (gridView.FocusedRowHandle == GridControl.NewItemRowHandle)
            {
                gridView.CloseEditor();

                var nextLineNr = _lines.Count > 0 ? _lines.Max(l => l.LineNr) : 0;
                _lines.Add(new JournalEntryLineViewModel { LineNr = nextLineNr + 1 });
                // Without the refresh the grid does not know about the added item, and
                // `GetRowHandle` would not find it.
                gridControl.RefreshDataSource();

                var newHandle = gridView.GetRowHandle(_lines.Count - 1);
                gridView.FocusedRowHandle = newHandle;
            }
        }

        /// <summary>
        /// Opens the chart-of-accounts dialog for the focused real row. The search text is the
        /// passed text if any, then the cell's current code, then an empty string. The row is
        /// changed only when the dialog returns OK and its result reports success.
        /// </summary>
        private void OpenAccountLookup(string initialSearch = null)
        {
            gridView.CloseEditor();

            var focusedRowHandle = gridView.FocusedRowHandle;
            if (focusedRowHandle < 0 || focusedRowHandle == GridControl.NewItemRowHandle)
                return;

            var searchText = initialSearch ?? gridView.GetFocusedRowCellValue("AccountCode")?.ToString() ?? "";
            using (var lookupForm = new LookupListForm<ChartOfAccount>(_accountLookupDataSource, searchText))
            {
                if (lookupForm.ShowDialog(this) == DialogResult.OK && lookupForm.Result?.Success == true)
                {
                    var selected = lookupForm.Result.SelectedItem;
                    ApplyAccountToCurrentRow(selected);
                    // Redraws the row and commits it so the three account fields show and are
                    // posted to the bound line.
                    gridView.RefreshRow(gridView.FocusedRowHandle);
                    gridView.UpdateCurrentRow();
                }
            }
        }

        /// <summary>
        /// Writes the account's id, code and name into the focused row. A null account or a focus
        /// that is not on a real row leaves everything unchanged.
        /// </summary>
        private void ApplyAccountToCurrentRow(ChartOfAccount account)
        {
            if (account == null)
                return;
                
            var focusedRowHandle = gridView.FocusedRowHandle;
            if (focusedRowHandle < 0 || focusedRowHandle == GridControl.NewItemRowHandle)
                return;

            // Set flag to prevent recursion when updating AccountCode field
            _isApplyingAccount = true;
            try
            {
                gridView.SetRowCellValue(focusedRowHandle, "AccountId", account.ID);
                gridView.SetRowCellValue(focusedRowHandle, "AccountCode", account.Code);
                gridView.SetRowCellValue(focusedRowHandle, "AccountName", account.Name);
            }
            finally
            {
                _isApplyingAccount = false;
            }

        }



        /// <summary>
        /// A debit and a credit on the same line are mutually exclusive. For example, a row holding
        /// credit 50 that gets debit 100 has its credit set to 0; the nested event for that 0 is
        /// not positive, so it only refreshes totals and the chain stops there. A null value counts
        /// as 0, and zero or negative entries leave the opposite side untouched.
        /// </summary>
        private void GridView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // Handle amount field changes - clear opposite field
            if (e.Column.FieldName == "DebitAmount")
            {
                var value = Convert.ToDecimal(e.Value ?? 0m);
                if (value > 0)
                {
                    // If debit entered, clear credit
                    gridView.SetRowCellValue(e.RowHandle, "CreditAmount", 0m);
                }
                UpdateTotals();
                return;
            }
            
            if (e.Column.FieldName == "CreditAmount")
            {
                var value = Convert.ToDecimal(e.Value ?? 0m);
                if (value > 0)
                {
                    // If credit entered, clear debit
                    gridView.SetRowCellValue(e.RowHandle, "DebitAmount", 0m);
                }
                UpdateTotals();
                return;
            }

            // Handle AccountCode change
            if (e.Column.FieldName == "AccountCode" && !_isApplyingAccount)
            {
                var code = e.Value?.ToString()?.Trim();
                ProcessAccountCodeChange(e.RowHandle, code);
            }
        }

        /// <summary>
        /// Sums `_lines`, not the grid, so an edit still open in a cell is not counted until it is
        /// committed. For example, debit 150.00 and credit 100.00 show a difference of 50.00 in
        /// red; only an exact zero difference turns green.
        /// </summary>
        private void UpdateTotals()
        {
            var totalDebit = _lines.Sum(l => l.DebitAmount);
            var totalCredit = _lines.Sum(l => l.CreditAmount);
            var difference = totalDebit - totalCredit;

            txtTotalDebit.Text = totalDebit.ToString("N2");
            txtTotalCredit.Text = totalCredit.ToString("N2");
            txtDifference.Text = difference.ToString("N2");

            // Color code difference
            txtDifference.ForeColor = difference == 0 ? System.Drawing.Color.Green : System.Drawing.Color.Red;
        }

        #endregion

        #region Data Loading

        /// <summary>
        /// New records have nothing to load. If the service returns no header, the form closes.
        /// </summary>
        protected override void LoadData()
        {
            if (IsNewRecord) return;

            var header = _service.LoadJournalEntry(RecordId);
            if (header == null)
            {
                Close();
                return;
            }

            txtEntryNumber.Text = header.EntryNumber;
            deEntryDate.DateTime = header.EntryDate;
            cmbEntryType.SelectedIndex = header.EntryType - 1;
            memoDescription.Text = header.Description;
            chkIsApproved.Checked = header.IsApproved;

            // Check if this is auto-generated entry (SourceType != 0)
            if (header.SourceType != 0)
            {
                // Auto-generated entries cannot be edited
                IsReadOnly = true;
            }

           // Line numbers are reassigned from 1 in the order the service returns the lines. An
           // account id that the data source cannot resolve keeps its id but shows a blank code
           // and name.
           var lines = _service.LoadJournalEntryLines(RecordId);
            
            int lineNr = 1;
            foreach (var line in lines)
            {
                // Lookup account details using DataSource
                var account = _accountLookupDataSource.GetById(line.AccountId);
                _lines.Add(new JournalEntryLineViewModel
                {
                    ID = line.ID,
                    LineNr = lineNr++,
                    AccountId = line.AccountId,
                    AccountCode = account?.Code ?? "",
                    AccountName = account?.Name ?? "",
                    DebitAmount = line.DebitAmount,
                    CreditAmount = line.CreditAmount,
                    Description = line.Description,
                    FirmId = line.FirmId
                });
            }

            // Binding happens after all lines are added, so the grid first shows the complete set,
            // and the totals are then computed once over it.
            gridControl.DataSource = _lines;
            // Force refresh to show all lines including NewItemRow
            gridControl.RefreshDataSource();
            UpdateTotals();
        }



        /// <summary>
        /// The entry number is already read-only from construction. Removing the new-item row and
        /// hiding Save leaves the lines view-only as well.
        /// </summary>
        protected override void SetReadOnlyMode()
        {
            deEntryDate.Properties.ReadOnly = true;
            cmbEntryType.Properties.ReadOnly = true;
            memoDescription.Properties.ReadOnly = true;
            chkIsApproved.Properties.ReadOnly = true;

            gridView.OptionsBehavior.Editable = false;
            gridView.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.None;

            if(btnSave!=null)
            btnSave.Visible = false;
        }

        #endregion

        #region Validation

        protected override bool ValidateForm()
        {
            // Commits any open cell edit so the value being typed takes part in the checks below.
            gridView.CloseEditor();
            gridView.UpdateCurrentRow();

            // Checks run in order and stop at the first failure: at least one line, debit total
            // equal to credit total, every line with an account and a nonzero amount, then an open
            // fiscal period. Balanced totals can still fail later; for example, 100 against 100
            // fails if some third line has both amounts 0.
            if (_lines.Count == 0)
            {
                ShowWarning(LanguageManager.T("Form.JournalEntry.MinOneLine"));
                return false;
            }

            decimal debitTotal = _lines.Sum(l => l.DebitAmount);
            decimal creditTotal = _lines.Sum(l => l.CreditAmount);
            if (debitTotal != creditTotal)
            {
                ShowWarning(LanguageManager.T("Form.JournalEntry.DebitCreditMustMatch"));
                return false;
            }

            foreach (var line in _lines)
            {
                if (line.AccountId <= 0)
                {
                    ShowWarning(LanguageManager.T("Form.JournalEntry.AccountRequired"));
                    return false;
                }
                if (line.DebitAmount == 0 && line.CreditAmount == 0)
                {
                    ShowWarning(LanguageManager.T("Form.JournalEntry.AmountRequired"));
                    return false;
                }
            }

            // A missing active company is passed as 0.
            if (!WelroRex.Business.Services.FiscalYearService.IsPeriodOpenForDate(MainForm.ConnectionString, deEntryDate.DateTime, MainForm.ActiveCompanyId ?? 0))
            {
                ShowWarning(LanguageManager.T("Validation.PeriodClosed"));
                return false;
            }

            return true;
        }

        #endregion

        #region Save and Clear

        /// <summary>
        /// The header carries id 0 for a new record, and the entry number is not sent. Line ids and
        /// line numbers are left out of the DTOs, so each line is saved with only its account,
        /// amounts, description and firm. Any exception from the service propagates to the caller;
        /// otherwise the method returns true.
        /// </summary>
        protected override bool SaveRecord()
        {
            var companyId = MainForm.ActiveCompanyId ?? 0;
            var userLogin = MainForm.ActiveUserLogin;

            var header = new JournalEntry
            {
                ID = IsNewRecord ? 0 : RecordId,
                EntryDate = deEntryDate.DateTime,
                EntryType = cmbEntryType.SelectedIndex + 1,
                Description = memoDescription.Text?.Trim(),
                IsApproved = chkIsApproved.Checked
            };

            var lines = _lines.Select(l => new JournalEntryLineDto
            {
                AccountId = l.AccountId,
                DebitAmount = l.DebitAmount,
                CreditAmount = l.CreditAmount,
                Description = l.Description,
                FirmId = l.FirmId
            }).ToList();

            _service.SaveJournalEntry(header, lines, userLogin, companyId);
            return true;
        }

        /// <summary>
        /// Resets the header fields to their new-record defaults and empties `_lines`. Clearing the
        /// list also raises `ListChanged`, so the totals return to 0.00.
        /// </summary>
        protected override void ClearForm()
        {
            txtEntryNumber.Text = "(Otomatik)";
            deEntryDate.DateTime = DateTime.Now;
            cmbEntryType.SelectedIndex = 0;
            memoDescription.Text = string.Empty;
            chkIsApproved.Checked = false;
            _lines.Clear();
            UpdateTotals();
        }

        #endregion

        protected override void Dispose(bool disposing) { base.Dispose(disposing); }
    }
}
