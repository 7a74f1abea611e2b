/*
 * Builds a report screen at run time from a definition row found by menu key. Its JSON filter list
 * becomes editor controls, its JSON column list shapes the result grid, and its SQL text runs when
 * the generate button is clicked. The constructor loads the definition and builds the filters. The
 * form's Load event then fills lookup editors from their own SQL and configures the columns, so
 * neither exists until the form is shown. On execution, editor values become SQL parameters and
 * positional conditions that replace "AND 1=1" markers; the SQL is then scoped to the user's data
 * access, and the returned table is post-processed and post-filtered before binding.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.Data;
using DevExpress.Utils;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Security;
using WelroRex.Core.Entities;
using WelroRex.Core.Models;
using WelroRex.Data;
using Newtonsoft.Json;

namespace WelroRex.Forms.Reports
{
    /// <summary>
    /// Metadata-driven dynamic report form.
    /// Built from ReportDefinition stored in database.
    /// </summary>
    public class ReportWizardForm : BaseReportForm
    {
        /// <summary>
        /// Matched against MenuKey of an active report definition; it is set once and used only by
        /// LoadDefinition.
        /// </summary>
        private readonly string _menuKey;
        /// <summary>
        /// Stays null when no active row matches or when loading or deserializing throws; the
        /// constructor then builds a small form that warns and closes itself on Load.
        /// </summary>
        private ReportDefinition _definition;
        /// <summary>
        /// Deserialized from FiltersJson, or an empty list when that text is empty; assigned only
        /// when a definition was found.
        /// </summary>
        private List<ReportFilterDef> _filters;
        /// <summary>
        /// Deserialized from ColumnsJson, or an empty list when that text is empty; read both by
        /// ConfigureGridColumns and by the cell-style handler.
        /// </summary>
        private List<ReportColumnDef> _columns;

        private readonly GridControl _gridControl;
        private readonly GridView _gridView;
        /// <summary>
        /// Maps each filter Key to the editor created for it. A filter whose Type matches no case
        /// in BuildFilters gets no entry, and every later step skips filters missing here; a second
        /// filter with the same Key replaces the first one's entry.
        /// </summary>
        private readonly Dictionary<string, BaseEdit> _filterEditors = new Dictionary<string, BaseEdit>();

        public ReportWizardForm(string menuKey)
        {
            _menuKey = menuKey;

            // Load metadata
            LoadDefinition();

            // Fallback path when no usable definition exists: the readonly grid fields can only be
            // assigned here, so bare objects are created and never added to the panel.
            if (_definition == null)
            {
                Width = 400;
                Height = 200;
                SetReportTitle(LanguageManager.T("Report.Wizard.Title"));
                // The warning and Close are deferred to Load, so they run only once the form is
                // actually shown.
                Load += (s, e) =>
                {
                    ShowWarning(LanguageManager.T("Report.Wizard.NoDefinition"));
                    Close();
                };
                _gridControl = new GridControl();
                _gridView = new GridView(_gridControl);
                return;
            }

            Width = 1200;
            Height = 750;
            // The definition's Name is used as a localization key for the title.
            string reportTitle = LanguageManager.T(_definition.Name);
            // Eğer çeviri bulunamadıysa (aynı isim dönerse), DB'deki orijinal Türkçe ismini kullan
            if (reportTitle == _definition.Name && !string.IsNullOrEmpty(_definition.Description))
                reportTitle = _definition.Name;
            SetReportTitle(reportTitle);

            // Build filter controls from metadata
            BuildFilters();

            // Setup grid
            _gridControl = new GridControl { Dock = DockStyle.Fill };
            // The view is created, made the main view and registered in the view collection before
            // the grid is added to the content panel and handed to the base form.
            _gridView = new GridView(_gridControl) { Name = "gridViewWizard" };
            _gridControl.MainView = _gridView;
            _gridControl.ViewCollection.Add(_gridView);
            ReportContentPanel.Controls.Add(_gridControl);
            SetReportGrid(_gridControl, _gridView);

            // Lookup data and column layout are deferred until Load, so they run after
            // construction finishes rather than inside the constructor.
            Load += OnFormLoad;
        }

        /// <summary>
        /// Runs the two Load-time steps; they are independent, one binding lookup editors and the
        /// other laying out the result grid.
        /// </summary>
        private void OnFormLoad(object sender, EventArgs e)
        {
            LoadLookupData();
            ConfigureGridColumns();
        }

        /// <summary>
        /// Takes the first active definition whose MenuKey equals _menuKey. Any exception, whether
        /// from the database or from malformed JSON, is swallowed and leaves _definition null,
        /// which the constructor treats the same as "not found".
        /// </summary>
        private void LoadDefinition()
        {
            try
            {
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    _definition = ctx.reportDefinitions
                        .FirstOrDefault(r => r.MenuKey == _menuKey && r.IsActive);
                }

                // Leaves _filters and _columns null; the constructor returns before anything reads
                // them.
                if (_definition == null) return;

                _filters = !string.IsNullOrEmpty(_definition.FiltersJson)
                    ? JsonConvert.DeserializeObject<List<ReportFilterDef>>(_definition.FiltersJson)
                    : new List<ReportFilterDef>();

                _columns = !string.IsNullOrEmpty(_definition.ColumnsJson)
                    ? JsonConvert.DeserializeObject<List<ReportColumnDef>>(_definition.ColumnsJson)
                    : new List<ReportColumnDef>();
            }
            catch (Exception)
            {
                _definition = null;
            }
        }

        /// <summary>
        /// Creates one editor per filter in list order, followed by a separator and the generate
        /// button, which are always the last controls.
        /// </summary>
        private void BuildFilters()
        {
            AddFilterHeader(Text);

            foreach (var filter in _filters)
            {
                BaseEdit editor = null;

                // Type is matched as an exact, case-sensitive string; unknown types produce no
                // editor and are ignored from then on.
                switch (filter.Type)
                {
                    case "DateEdit":
                        editor = AddDateFilter(
                            LanguageManager.T(filter.Label),
                            ResolveDefaultDate(filter.DefaultValue));
                        break;

                    // Created with no data; LoadLookupData binds rows on Load. Without a
                    // LookupSource, "Name" and "ID" serve as the display and value members.
                    case "SearchLookup":
                        var lookupS = filter.LookupSource;
                        editor = AddSearchLookupFilter(
                            LanguageManager.T(filter.Label),
                            null,
                            lookupS?.DisplayMember ?? "Name",
                            lookupS?.ValueMember ?? "ID");
                        break;

                    case "CheckDropDown":
                        var lookupC = filter.LookupSource;
                        editor = AddCheckedComboFilter(
                            LanguageManager.T(filter.Label),
                            lookupC?.DisplayMember ?? "Name",
                            lookupC?.ValueMember ?? "ID");
                        break;

                    case "ComboBox":
                        // Combo items are localization keys that are translated here. DefaultValue
                        // is read as an item index, e.g. "2" selects the third item; when parsing
                        // fails, TryParse leaves the index at 0.
                        string[] items = filter.ComboItems?.Select(k => LanguageManager.T(k)).ToArray() ?? new string[0];
                        int defaultIdx = 0;
                        int.TryParse(filter.DefaultValue, out defaultIdx);
                        editor = AddComboFilter(
                            LanguageManager.T(filter.Label),
                            items,
                            defaultIdx);
                        break;

                    case "SpinEdit":
                        decimal defaultNum = 0;
                        // Invariant culture makes "1.5" parse as one and a half on any locale; on
                        // failure the default becomes 0.
                        decimal.TryParse(filter.DefaultValue, NumberStyles.Any, CultureInfo.InvariantCulture, out defaultNum);
                        editor = AddSpinFilter(
                            LanguageManager.T(filter.Label),
                            defaultNum,
                            filter.MinValue,
                            filter.MaxValue);
                        break;

                    case "CheckEdit":
                        // Only "true", in any letter case, starts the box checked; null or any
                        // other text leaves it unchecked.
                        bool defaultCheck = string.Equals(filter.DefaultValue, "true", StringComparison.OrdinalIgnoreCase);
                        editor = AddCheckFilter(LanguageManager.T(filter.Label), defaultCheck);
                        break;

                    case "TextEdit":
                        editor = AddTextFilter(
                            LanguageManager.T(filter.Label),
                            filter.Placeholder);
                        break;
                }

                if (editor != null)
                {
                    // Registered only when an editor was actually created.
                    _filterEditors[filter.Key] = editor;
                }
            }

            AddFilterSeparator();
            // The button is wired straight to ExecuteReport, so each click runs the full validate,
            // query and bind cycle.
            AddExecuteButton(LanguageManager.T("Report.Generate"), (s, e) => ExecuteReport());
        }

        /// <summary>
        /// Turns a default-value token into a date. "Today" gives midnight, "YearStart" gives
        /// January 1 of the current year, and "MonthStart" gives day 1 of the current month (in
        /// March, March 1 at 00:00). Other text is parsed with the current culture. Empty or
        /// unparsable text gives the current moment, including the time of day.
        /// </summary>
        private static DateTime ResolveDefaultDate(string defaultValue)
        {
            if (string.IsNullOrEmpty(defaultValue)) return DateTime.Now;

            switch (defaultValue)
            {
                case "Today":
                    return DateTime.Now.Date;
                case "YearStart":
                    return new DateTime(DateTime.Now.Year, 1, 1);
                case "MonthStart":
                    return new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                default:
                    DateTime result;
                    if (DateTime.TryParse(defaultValue, out result))
                        return result;
                    return DateTime.Now;
            }
        }

        /// <summary>
        /// Only SearchLookup and CheckDropDown filters that have a LookupSource, a registered
        /// editor and non-empty lookup SQL are loaded. Each query runs on its own connection with a
        /// 30-second timeout.
        /// </summary>
        private void LoadLookupData()
        {
            foreach (var filter in _filters)
            {
                if (filter.LookupSource == null) continue;
                if (filter.Type != "SearchLookup" && filter.Type != "CheckDropDown") continue;
                if (!_filterEditors.ContainsKey(filter.Key)) continue;

                try
                {
                    string sql = filter.LookupSource.Sql;
                    if (string.IsNullOrEmpty(sql)) continue;

                    // Apply data scope filter for warehouse-level access
                    sql = ApplyDataScopeToLookup(sql, filter.LookupSource.DataScopeFilter);

                    DataTable dt;
                    using (var conn = new SqlConnection(MainForm.ConnectionString))
                    {
                        conn.Open();
                        dt = new DataTable();
                        using (var cmd = new SqlCommand(sql, conn))
                        {
                            cmd.CommandTimeout = 30;
                            using (var da = new SqlDataAdapter(cmd))
                            {
                                da.Fill(dt);
                            }
                        }
                    }

                    // The LookupSource members overwrite the "Name"/"ID" fallbacks used at
                    // creation, because LookupSource is known to be non-null here.
                    if (filter.Type == "SearchLookup")
                    {
                        var editor = _filterEditors[filter.Key] as SearchLookUpEdit;
                        if (editor == null) continue;
                        editor.Properties.DataSource = dt;
                        editor.Properties.DisplayMember = filter.LookupSource.DisplayMember;
                        editor.Properties.ValueMember = filter.LookupSource.ValueMember;

                        // When the lookup lists columns, the popup's generated columns are cleared
                        // and only the listed fields are shown, with translated captions and an
                        // auto-filter row. A Width of 0 or less keeps the default width.
                        if (filter.LookupSource.Columns != null)
                        {
                            editor.Properties.View.Columns.Clear();
                            editor.Properties.View.OptionsView.ShowAutoFilterRow = true;
                            editor.Properties.View.OptionsView.ShowGroupPanel = false;
                            foreach (var col in filter.LookupSource.Columns)
                            {
                                var gridCol = editor.Properties.View.Columns
                                    .AddVisible(col.Field, LanguageManager.T(col.Caption));
                                if (col.Width > 0) gridCol.Width = col.Width;
                            }
                        }
                    }
                    else if (filter.Type == "CheckDropDown")
                    {
                        // If the stored editor is not a CheckedComboBoxEdit, the cast yields null
                        // and the filter is skipped.
                        var editor = _filterEditors[filter.Key] as CheckedComboBoxEdit;
                        if (editor == null) continue;
                        editor.Properties.DataSource = dt;
                        editor.Properties.DisplayMember = filter.LookupSource.DisplayMember;
                        editor.Properties.ValueMember = filter.LookupSource.ValueMember;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Apply data scope filtering to lookup SQL queries.
        /// E.g., Depot lookups filtered by warehouse ID.
        /// </summary>
        private string ApplyDataScopeToLookup(string sql, string dataScopeFilter)
        {
            // Adds a scope condition to a lookup query. The query is returned unchanged when no
            // scope name is given, there is no active scope, the user has full access, or the
            // scope name is neither "Warehouse" nor "Branch".
            if (string.IsNullOrEmpty(dataScopeFilter)) return sql;

            var scope = MainForm.ActiveDataScope;
            if (scope == null || scope.HasFullAccess) return sql;

            // The condition names the column ID, so lookup SQL has to expose a column by that
            // name. Allowed warehouses 3 and 7 give "ID IN (3,7)". An empty warehouse list gives
            // "ID IN (NULL)", which matches no rows because comparison with NULL is never true.
            if (dataScopeFilter == "Warehouse" && scope.AllowedWarehouseIds != null)
            {
                var whIds = scope.AllowedWarehouseIds.Any() ? string.Join(",", scope.AllowedWarehouseIds) : "NULL";
                sql = InjectWhereCondition(sql, $"ID IN ({whIds})");
            }
            else if (dataScopeFilter == "Branch" && scope.AllowedBranchIds != null &&
                     scope.AllowedBranchIds.Any())
            {
                var brIds = string.Join(",", scope.AllowedBranchIds);
                sql = InjectWhereCondition(sql, $"ID IN ({brIds})");
            }

            return sql;
        }

        /// <summary>
        /// Inject a condition into a SQL query: before ORDER BY if present,
        /// otherwise appended; a WHERE clause is started when none exists.
        /// </summary>
        private static string InjectWhereCondition(string sql, string condition)
        {
            // Uses the first "ORDER BY" anywhere in the text, and looks for "WHERE" only before
            // it; the matches are plain text and case-insensitive. A match at index 0 counts as
            // absent. Example: "SELECT ID, Name FROM Depots ORDER BY Name" with "ID IN (3)"
            // becomes "SELECT ID, Name FROM Depots WHERE ID IN (3) ORDER BY Name".
            int orderByIdx = sql.IndexOf("ORDER BY", StringComparison.OrdinalIgnoreCase);
            if (orderByIdx > 0)
            {
                string keyword = sql.IndexOf("WHERE", 0, orderByIdx, StringComparison.OrdinalIgnoreCase) > 0 ? "AND " : "WHERE ";
                return sql.Insert(orderByIdx, keyword + condition + " ");
            }
            if (sql.IndexOf("WHERE", StringComparison.OrdinalIgnoreCase) > 0)
            {
                return sql + " AND " + condition;
            }
            return sql + " WHERE " + condition;
        }

        /// <summary>
        /// Rebuilds the result columns from _columns in list order on a read-only grid with an
        /// auto-filter row and a footer for summaries.
        /// </summary>
        private void ConfigureGridColumns()
        {
            _gridView.Columns.Clear();
            _gridView.OptionsBehavior.Editable = false;
            _gridView.OptionsBehavior.ReadOnly = true;
            _gridView.OptionsView.ShowGroupPanel = false;
            _gridView.OptionsView.ShowIndicator = false;
            _gridView.OptionsView.ColumnAutoWidth = false;
            _gridView.OptionsView.ShowAutoFilterRow = true;
            _gridView.OptionsView.ShowFooter = true;

            foreach (var colDef in _columns)
            {
                if (!colDef.Visible)
                {
                    // A hidden definition still adds its field as an invisible column, and the
                    // loop moves straight on without applying width, format or summary.
                    _gridView.Columns.AddField(colDef.Field).Visible = false;
                    continue;
                }

                GridColumn col = _gridView.Columns.AddVisible(colDef.Field, LanguageManager.T(colDef.Caption));
                // A width of 0 or less falls back to 100 pixels.
                col.Width = colDef.Width > 0 ? colDef.Width : 100;

                // Only "Numeric" and "DateTime" set a format type. FormatString is applied only
                // inside this block, so it is ignored when FormatType is empty.
                if (!string.IsNullOrEmpty(colDef.FormatType))
                {
                    switch (colDef.FormatType)
                    {
                        case "Numeric":
                            col.DisplayFormat.FormatType = FormatType.Numeric;
                            break;
                        case "DateTime":
                            col.DisplayFormat.FormatType = FormatType.DateTime;
                            break;
                    }
                    if (!string.IsNullOrEmpty(colDef.FormatString))
                        col.DisplayFormat.FormatString = colDef.FormatString;
                }

                if (!string.IsNullOrEmpty(colDef.Alignment))
                {
                    // "Far" and "Center" are recognized; any other text means Near. The same
                    // alignment is applied to both the cell and the header.
                    HorzAlignment align = HorzAlignment.Near;
                    switch (colDef.Alignment)
                    {
                        case "Far": align = HorzAlignment.Far; break;
                        case "Center": align = HorzAlignment.Center; break;
                    }
                    col.AppearanceCell.TextOptions.HAlignment = align;
                    col.AppearanceHeader.TextOptions.HAlignment = align;
                }

                // "Sum", "Count" and "Average" set the footer summary; any other text sets no
                // summary type, though SummaryFormat is still assigned.
                if (!string.IsNullOrEmpty(colDef.SummaryType))
                {
                    switch (colDef.SummaryType)
                    {
                        case "Sum":
                            col.SummaryItem.SummaryType = SummaryItemType.Sum;
                            break;
                        case "Count":
                            col.SummaryItem.SummaryType = SummaryItemType.Count;
                            break;
                        case "Average":
                            col.SummaryItem.SummaryType = SummaryItemType.Average;
                            break;
                    }
                    if (!string.IsNullOrEmpty(colDef.SummaryFormat))
                        col.SummaryItem.DisplayFormat = colDef.SummaryFormat;
                }
            }

            // Color rule: RowCellStyle event
            if (_columns.Where(c => c.ColorRule != null).ToList().Any())
            {
                // Detaching before attaching keeps a second Load from subscribing the handler
                // twice.
                _gridView.RowCellStyle -= GridView_RowCellStyle;
                _gridView.RowCellStyle += GridView_RowCellStyle;
            }
        }

        /// <summary>
        /// Validates required filters, runs the query, then post-processes, post-filters and binds
        /// the result. A value counts as missing when it is null, DBNull or a whitespace string, so
        /// 0 or an unchecked box passes. The first missing value shows a warning, focuses its
        /// editor and stops. Required filters without an editor are not checked.
        /// </summary>
        private void ExecuteReport()
        {
            // Validate required filters
            foreach (var filter in _filters.Where(f => f.Required))
            {
                if (_filterEditors.ContainsKey(filter.Key))
                {
                    var editor = _filterEditors[filter.Key];
                    var val = editor.EditValue;
                    if (val == null || val == DBNull.Value ||
                        (val is string && string.IsNullOrWhiteSpace((string)val)))
                    {
                        ShowWarning($"{LanguageManager.T(filter.Label)}: {LanguageManager.T("Report.NoFirmSelected")}");
                        editor.Focus();
                        return;
                    }
                }
            }

            // The loading indicator is always hidden by the finally block, including on the early
            // return and on an exception.
            ShowLoading();
            DataTable dt = null;
            Exception error = null;

            try
            {
                dt = RunQuery();
                if (dt == null) return;

                // Post-processing
                if (!string.IsNullOrEmpty(_definition.PostProcessType))
                {
                    ApplyPostProcessing(dt);
                }

                // Post-filter (e.g. FirmType filter that operates on aggregated data)
                ApplyPostFilters(dt);

                // Binding happens only after post-processing and post-filtering, so the grid
                // receives the final rows.
                _gridControl.DataSource = dt;
            }
            catch (Exception ex)
            {
                // The exception is kept and reported only after HideLoading has run; the grid then
                // keeps whatever it showed before.
                error = ex;
            }
            finally
            {
                HideLoading();
            }

            if (error != null)
            {
                ShowError($"{LanguageManager.T("Report.Wizard.ExecuteError")}\n{error.Message}");
                return;
            }

            // An empty result is still bound, so the grid shows no rows before the message
            // appears.
            if (dt != null && dt.Rows.Count == 0)
            {
                ShowInfo(LanguageManager.T("Report.NoData"));
            }
        }

        private DataTable RunQuery()
        {
            // 1. Build final SQL by replacing "AND 1=1" markers with filter-driven AND conditions
            var sb = new StringBuilder(_definition.SqlQuery);
            var parameters = new List<SqlParameter>();
            // AND conditions are added per position: the first marker gets position 0, etc.
            // Non-condition filters (templates, bool checkboxes) do NOT consume positions.
            var positionConditions = new Dictionary<int, StringBuilder>();

            foreach (var filter in _filters)
            {
                if (!_filterEditors.ContainsKey(filter.Key)) continue;

                var editor = _filterEditors[filter.Key];
                var value = editor.EditValue;

                // Template replacements (e.g., 'D'/'A' for kebir)
                if (filter.TemplateReplacements != null && filter.TemplateReplacements.Length > 0)
                {
                    // The replacement set is chosen by index: an int EditValue wins, then a
                    // combo's SelectedIndex, otherwise 0. Every key in that set is replaced
                    // throughout the SQL text before the markers are processed. These filters add
                    // no parameter and no condition.
                    int comboIdx = 0;
                    if (value is int) comboIdx = (int)value;
                    else if (editor is ComboBoxEdit) comboIdx = ((ComboBoxEdit)editor).SelectedIndex;

                    // An out-of-range index, such as -1 when nothing is selected, applies no
                    // replacements.
                    if (comboIdx >= 0 && comboIdx < filter.TemplateReplacements.Length)
                    {
                        foreach (var rep in filter.TemplateReplacements[comboIdx])
                        {
                            sb.Replace(rep.Key, rep.Value);
                        }
                    }
                }
                else
                {
                    // Skip filters whose value is unset (null/empty)
                    bool hasValue = value != null && value != DBNull.Value;
                    // A whitespace-only string counts as unset, in the same way as null or DBNull.
                    if (hasValue && value is string && string.IsNullOrWhiteSpace((string)value))
                        hasValue = false;

                    // An unset filter contributes nothing; markers fed only by it are later
                    // replaced with empty text.
                    if (!hasValue) continue;

                    // CheckEdit with ApplyWhenTrue: skip condition when unchecked
                    if (filter.Type == "CheckEdit" && filter.ApplyWhenTrue)
                    {
                        // With ApplyWhenTrue, an unchecked box or a non-bool value adds nothing.
                        // Without it, an unchecked CheckEdit still adds its condition.
                        bool isChecked = false;
                        if (value is bool) isChecked = (bool)value;
                        if (!isChecked) continue;
                    }

                    // Post-filters: operate on aggregated data after query, skip SQL/params
                    if (filter.PostFilter) continue;

                    // CheckDropDown: multiple selection → IN (...) condition with one parameter per value
                    if (filter.Type == "CheckDropDown")
                    {
                        // Values come from the checked items, not from EditValue. With one item,
                        // the @Key parameter is used and the condition stays as written. With
                        // several items, parameters @Key_in0, @Key_in1 and so on are added and "=
                        // @Key" is rewritten: items 3 and 7 for Key depotID turn "AND DpotID =
                        // @depotID" into "AND DpotID IN (@depotID_in0,@depotID_in1)".
                        var checkedEditor = editor as CheckedComboBoxEdit;
                        if (checkedEditor != null)
                        {
                            var checkedItems = GetCheckedValues(checkedEditor);
                            if (checkedItems.Count > 0)
                            {
                                // The IN parameters are created before SqlCondition is checked, so
                                // alternate conditions can use them even when SqlCondition is
                                // empty.
                                string inValues = checkedItems.Count > 1
                                    ? AddInParameters(filter, checkedItems, parameters)
                                    : null;
                                string condition = filter.SqlCondition;
                                if (!string.IsNullOrEmpty(condition))
                                {
                                    string paramName = "@" + filter.Key;
                                    if (checkedItems.Count == 1)
                                    {
                                        var param = CreateSqlParameter(filter, checkedItems[0]);
                                        if (param != null) parameters.Add(param);
                                    }
                                    else
                                    {
                                        // Only the exact spellings "= @Key" and "=@Key" are
                                        // rewritten.
                                        condition = condition.Replace($"= {paramName}", $"IN ({inValues})");
                                        condition = condition.Replace($"={paramName}", $"IN ({inValues})");
                                    }
                                    if (!positionConditions.ContainsKey(0))
                                        positionConditions[0] = new StringBuilder();
                                    positionConditions[0].Append(" ").Append(condition);
                                }
                                // SqlConditionAlt for multi-select: apply IN conditions for checked values
                                if (!string.IsNullOrEmpty(filter.SqlConditionAlt))
                                {
                                    // Alternate conditions fill positions 1 onward, using the same
                                    // IN rewrite when several items are checked.
                                    var altConds = filter.SqlConditionAlt.Split(';');
                                    for (int i = 0; i < altConds.Length; i++)
                                    {
                                        int pos = i + 1;
                                        var altCond = altConds[i];
                                        string altParamName = "@" + filter.Key;
                                        if (checkedItems.Count > 1)
                                        {
                                            altCond = altCond.Replace($"= {altParamName}", $"IN ({inValues})");
                                            altCond = altCond.Replace($"={altParamName}", $"IN ({inValues})");
                                        }
                                        if (!positionConditions.ContainsKey(pos))
                                            positionConditions[pos] = new StringBuilder();
                                        positionConditions[pos].Append(" ").Append(altCond);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                    // Any other filter type gets a single typed parameter named @Key; a null
                    // result from CreateSqlParameter adds no parameter.
                    var param = CreateSqlParameter(filter, value);
                    if (param != null) parameters.Add(param);

                    if (!string.IsNullOrEmpty(filter.SqlCondition))
                    {
                        if (!positionConditions.ContainsKey(0))
                            positionConditions[0] = new StringBuilder();
                        positionConditions[0].Append(" ").Append(filter.SqlCondition);
                    }
                    if (!string.IsNullOrEmpty(filter.SqlConditionAlt))
                    {
                        var altConds = filter.SqlConditionAlt.Split(';');
                        for (int ai = 0; ai < altConds.Length; ai++)
                        {
                            int pos = ai + 1;
                            if (!positionConditions.ContainsKey(pos))
                                positionConditions[pos] = new StringBuilder();
                            positionConditions[pos].Append(" ").Append(altConds[ai]);
                        }
                    }
                    }
                }
            }

            // Replace "AND 1=1" markers sequentially with positional AND conditions
            string finalSql = sb.ToString();
            // The marker is matched exactly and case-sensitively. searchFrom moves past the
            // inserted text, so condition text is never rescanned. Markers beyond the last filled
            // position are removed; with three markers and only position 0 set, the second and
            // third become empty.
            string marker = "AND 1=1";
            int pos2 = 0;
            int searchFrom = 0;
            while (true)
            {
                int found = finalSql.IndexOf(marker, searchFrom, StringComparison.Ordinal);
                if (found < 0) break;
                string cond = "";
                if (positionConditions.ContainsKey(pos2))
                    cond = positionConditions[pos2].ToString();
                finalSql = finalSql.Substring(0, found) + cond + finalSql.Substring(found + marker.Length);
                searchFrom = found + cond.Length;
                pos2++;
            }
            // Scope injection runs after marker replacement, so it works on the final SQL text.
            finalSql = InjectDataScope(finalSql);

            // Inject @CompanyId if present in SQL but not from any filter
            if (finalSql.Contains("@CompanyId"))
            {
                // @CompanyId is added from the active company, or DBNull when there is none, only
                // when the final text contains the name and no filter already supplied it. The
                // check is case-sensitive.
                bool already = parameters.Any(p => p.ParameterName == "@CompanyId");
                if (!already)
                {
                    parameters.Add(new SqlParameter("@CompanyId", MainForm.ActiveCompanyId ?? (object)DBNull.Value));
                }
            }

            // 2. Execute
            var dt = new DataTable();
            using (var conn = new SqlConnection(MainForm.ConnectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(finalSql, conn))
                {
                    // Report queries get 120 seconds, four times the 30-second lookup timeout.
                    cmd.CommandTimeout = 120;
                    cmd.Parameters.AddRange(parameters.ToArray());
                    using (var da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(dt);
                    }
                }
            }

            return dt;
        }

        private string AddInParameters(ReportFilterDef filter, List<object> values, List<SqlParameter> parameters)
        {
            var names = new List<string>();
            for (int i = 0; i < values.Count; i++)
            {
                string name = "@" + filter.Key + "_in" + i;
                var param = values[i] != null ? CreateSqlParameter(filter, values[i]) : null;
                if (param == null) param = new SqlParameter(name, values[i] ?? DBNull.Value);
                param.ParameterName = name;
                parameters.Add(param);
                names.Add(name);
            }
            return string.Join(",", names);
        }

        private SqlParameter CreateSqlParameter(ReportFilterDef filter, object value)
        {
            string paramName = "@" + filter.Key;
            switch (filter.DataType)
            {
                case "datetime":
                    if (value is DateTime)
                        return new SqlParameter(paramName, SqlDbType.DateTime) { Value = (DateTime)value };
                    break;
                case "int":
                    int intVal;
                    if (value != null && int.TryParse(value.ToString(), out intVal))
                        return new SqlParameter(paramName, SqlDbType.Int) { Value = intVal };
                    break;
                case "decimal":
                    decimal decVal;
                    if (value != null && decimal.TryParse(value.ToString(), out decVal))
                        return new SqlParameter(paramName, SqlDbType.Decimal) { Value = decVal };
                    break;
                case "bool":
                    var boolParam = new SqlParameter(paramName, SqlDbType.Bit);
                    boolParam.Value = value is bool && (bool)value;
                    return boolParam;
                case "string":
                default:
                    return new SqlParameter(paramName, SqlDbType.NVarChar)
                    {
                        Value = value.ToString()
                    };
            }
            return null;
        }

        /// <summary>
        /// Collects the Value of every item whose state is Checked, in item order; indeterminate
        /// items are left out.
        /// </summary>
        private List<object> GetCheckedValues(CheckedComboBoxEdit editor)
        {
            var result = new List<object>();
            foreach (CheckedListBoxItem item in editor.Properties.Items)
            {
                if (item.CheckState == CheckState.Checked)
                {
                    result.Add(item.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Inject DataScope WHERE clause into SQL for role-based warehouse access.
        /// Adds warehouse filter only when user hasn't already filtered by a specific warehouse.
        /// </summary>
        private string InjectDataScope(string sql)
        {
            // Acts only when the definition names a scope mode and the user lacks full access;
            // "Warehouse" is the only mode handled.
            if (string.IsNullOrEmpty(_definition.DataScopeMode)) return sql;

            var scope = MainForm.ActiveDataScope;
            if (scope == null || scope.HasFullAccess) return sql;

            if (_definition.DataScopeMode == "Warehouse" && scope.AllowedWarehouseIds != null)
            {
                // Check if user already filtered by a specific warehouse
                var warehouseFilter = _filters.FirstOrDefault(f =>
                    f.LookupSource != null && f.LookupSource.DataScopeFilter == "Warehouse");
                // A value chosen in the warehouse-scoped filter overrides the automatic
                // restriction, and the SQL is returned unchanged.
                if (warehouseFilter != null && _filterEditors.ContainsKey(warehouseFilter.Key))
                {
                    var val = _filterEditors[warehouseFilter.Key].EditValue;
                    if (val != null && val != DBNull.Value)
                        return sql; // User selected specific warehouse, no auto-filter needed
                }

                // Extract existing warehouse SQL condition to build IN clause
                // e.g., "AND DpotID = @depotID" -> need to find the column name and depot list
                var depotFilter = warehouseFilter != null && !string.IsNullOrEmpty(warehouseFilter.SqlCondition)
                    ? Regex.Match(warehouseFilter.SqlCondition, @"AND\s+(\S+)\s*=\s*@")
                    : null;

                if (depotFilter != null && depotFilter.Success)
                {
                    string whParam = depotFilter.Groups[1].Value;
                    string whIds = scope.AllowedWarehouseIds.Any() ? string.Join(",", scope.AllowedWarehouseIds) : "NULL";
                    // The condition goes before the last ORDER BY, or before the last GROUP BY
                    // when that comes after the last WHERE. Example: "... WHERE a=1 GROUP BY
                    // d.DpotID ORDER BY 1" gets " AND d.DpotID IN (3,7) " before GROUP BY. When no
                    // insertion point is found it is appended, and an empty allowed list yields
                    // "IN (NULL)".
                    int orderByIdx = sql.LastIndexOf("ORDER BY", StringComparison.OrdinalIgnoreCase);
                    int groupByIdx = sql.LastIndexOf("GROUP BY", StringComparison.OrdinalIgnoreCase);
                    if (groupByIdx > sql.LastIndexOf("WHERE", StringComparison.OrdinalIgnoreCase))
                        orderByIdx = groupByIdx; // the condition belongs to the outer WHERE, before its GROUP BY
                    string condition = $" AND {whParam} IN ({whIds}) ";

                    if (orderByIdx > 0)
                        sql = sql.Insert(orderByIdx, condition);
                    else
                        sql += condition;
                }
            }

            return sql;
        }

        /// <summary>
        /// Only "RunningBalance" is handled; any other name leaves the table unchanged.
        /// </summary>
        private void ApplyPostProcessing(DataTable dt)
        {
            switch (_definition.PostProcessType)
            {
                case "RunningBalance":
                    ApplyRunningBalance(dt);
                    break;
            }
        }

        /// <summary>
        /// Needs RunningBalance, Debit and Credit columns, and does nothing otherwise. The balance
        /// accumulates in row order, so the query's ORDER BY decides the result, and DBNull counts
        /// as 0. Rows of (100,0), (0,30) and (0,120) give 100, 70 and -50, displayed as "100.00
        /// (B)", "70.00 (B)" and "50.00 (A)" in the current culture; a zero balance gets no suffix.
        /// </summary>
        private void ApplyRunningBalance(DataTable dt)
        {
            if (!dt.Columns.Contains("RunningBalance")) return;
            if (!dt.Columns.Contains("Debit") || !dt.Columns.Contains("Credit")) return;

            bool hasBalanceDisplay = dt.Columns.Contains("BalanceDisplay");
            decimal balance = 0;
            foreach (DataRow row in dt.Rows)
            {
                decimal debit = row["Debit"] != DBNull.Value ? Convert.ToDecimal(row["Debit"]) : 0;
                decimal credit = row["Credit"] != DBNull.Value ? Convert.ToDecimal(row["Credit"]) : 0;
                balance += debit - credit;
                row["RunningBalance"] = balance;

                if (hasBalanceDisplay)
                {
                    string suffix = balance > 0 ? " (B)" : (balance < 0 ? " (A)" : "");
                    row["BalanceDisplay"] = Math.Abs(balance).ToString("N2") + suffix;
                }
            }
        }

        /// <summary>
        /// Post-filters were skipped by RunQuery, so they act only on the returned rows. Only Key
        /// "FirmType" has an effect; other post-filters are ignored.
        /// </summary>
        private void ApplyPostFilters(DataTable dt)
        {
            foreach (var filter in _filters.Where(f => f.PostFilter))
            {
                if (!_filterEditors.ContainsKey(filter.Key)) continue;

                var editor = _filterEditors[filter.Key];
                var value = editor.EditValue;

                if (value == null || value == DBNull.Value) continue;

                // FirmType post-filter (operates on aggregated TotalBalance)
                if (filter.Key == "FirmType")
                {
                    ApplyFirmTypeFilter(dt, value);
                }
            }
        }

        /// <summary>
        /// FirmType post-filter: filter rows by TotalBalance > 0 (B/Borçlular) or TotalBalance &lt; 0 (A/Alacaklılar).
        /// Combo: 0=Tümü, 1=Borçlular (TotalBalance > 0), 2=Alacaklılar (TotalBalance &lt; 0)
        /// </summary>
        private void ApplyFirmTypeFilter(DataTable dt, object value)
        {
            // The mode comes from an int value, from a string value parsed when the FirmType
            // editor is not a combo, or otherwise from the combo's selected index.
            int mode = 0;
            if (value is int) mode = (int)value;
            else if (value is string && !(_filterEditors.ContainsKey("FirmType") && _filterEditors["FirmType"] is ComboBoxEdit)) int.TryParse((string)value, out mode);
            else if (_filterEditors.ContainsKey("FirmType"))
            {
                var c = _filterEditors["FirmType"] as ComboBoxEdit;
                if (c != null) mode = c.SelectedIndex;
            }

            // Mode 1 keeps only rows with TotalBalance above 0 and mode 2 keeps only rows below 0.
            // A zero balance or DBNull is removed in both modes, and any other mode keeps every
            // row.
            if (mode == 0) return; // Tümü — no filter

            // Rows are collected first and removed afterwards, because removing rows while
            // enumerating dt.Rows throws InvalidOperationException.
            var toRemove = new List<DataRow>();
            foreach (DataRow row in dt.Rows)
            {
                // Without a TotalBalance column the loop stops at once and no rows are removed.
                if (!dt.Columns.Contains("TotalBalance")) break;
                decimal bal = row["TotalBalance"] != DBNull.Value ? Convert.ToDecimal(row["TotalBalance"]) : 0;

                if (mode == 1 && bal <= 0) // Borçlular: only positive balance
                    toRemove.Add(row);
                else if (mode == 2 && bal >= 0) // Alacaklılar: only negative balance
                    toRemove.Add(row);
            }

            foreach (DataRow row in toRemove)
                dt.Rows.Remove(row);
        }

        /// <summary>
        /// Styles a cell from the first column definition whose Field matches and which has a
        /// ColorRule. The number is read from SourceField when given, otherwise from the cell's own
        /// field, and parsed in the current culture. A positive number uses the Positive style and
        /// a negative one the Negative style; zero, DBNull or unparsable text leaves the cell
        /// unchanged.
        /// </summary>
        private void GridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            var colDef = _columns.FirstOrDefault(c => c.Field == e.Column?.FieldName && c.ColorRule != null);
            if (colDef == null) return;

            var rule = colDef.ColorRule;
            // Use SourceField if specified, otherwise compare with this column's own value
            var row = _gridView.GetDataRow(e.RowHandle);
            // GetDataRow gives null for grid rows with no backing DataRow, and those cells are
            // left unstyled.
            if (row == null) return;

            string sourceF = !string.IsNullOrEmpty(rule.SourceField) ? rule.SourceField : colDef.Field;
            if (!row.Table.Columns.Contains(sourceF)) return;

            object val = row[sourceF];
            if (val == DBNull.Value) return;

            decimal num;
            if (!decimal.TryParse(val.ToString(), out num)) return;

            ReportColorStyle style = null;
            if (num > 0 && rule.Positive != null) style = rule.Positive;
            else if (num < 0 && rule.Negative != null) style = rule.Negative;

            if (style == null) return;

            if (!string.IsNullOrEmpty(style.ForeColor))
            {
                // The colour is looked up by name, and any exception from the lookup is ignored.
                try { e.Appearance.ForeColor = Color.FromName(style.ForeColor); } catch { }
            }
            if (style.Bold)
            {
                // Bold is applied on top of the cell's current font, or on the system default font
                // when the cell has none.
                e.Appearance.Font = new Font(e.Appearance.Font ?? SystemFonts.DefaultFont, FontStyle.Bold);
            }
        }
    }
}
