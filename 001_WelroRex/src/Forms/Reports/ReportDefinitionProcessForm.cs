/*
 * Edits one report definition record through four tabs: general fields, the SQL text, a filter
 * grid and a column grid. LoadData reads the record and expands its FiltersJson and ColumnsJson
 * into flat row objects held in two binding lists that the grids are bound to. SaveRecord commits
 * any open grid edit, turns those rows back into filter and column definitions, serializes them
 * and writes every field through a fresh database context. The column grid can also be filled from
 * the query itself, by asking SQL Server to describe the query's first result set. The Test button
 * validates and saves before opening ReportWizardForm with the menu key.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using DevExpress.XtraTab;
using Newtonsoft.Json;
using WelroRex.Core.Entities;
using WelroRex.Core.Models;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Security;

namespace WelroRex.Forms.Reports
{
    /// <summary>
    /// ReportDefinition kaydı oluşturma/düzenleme formu.
    /// Filters ve Columns alanları grid tabanlı UI ile düzenlenir;
    /// kayıt öncesi List&lt;ReportFilterDef&gt; / List&lt;ReportColumnDef&gt; olarak serileştirilip
    /// ReportDefinition.FiltersJson / ColumnsJson alanlarına yazılır.
    /// </summary>
    public class ReportDefinitionProcessForm : BaseProcessForm
    {
        /// <summary>
        /// Hosts the four tab pages; ValidateForm and BtnGenerateColumns_Click change its selected
        /// page to show the user the tab that matters.
        /// </summary>
        private XtraTabControl tabControl;
        private XtraTabPage tabGeneral, tabSql, tabFilters, tabColumns;

        // General tab controls
        private LayoutControl layoutGeneral;
        /// <summary>
        /// Root group of the General layout; each of its items gives its editor a fixed 110-pixel
        /// label column.
        /// </summary>
        private LayoutControlGroup layoutGroupGeneral;
        private TextEdit txtName, txtDescription, txtCategory, txtMenuKey;
        private SpinEdit spinSortOrder;
        private CheckEdit chkIsActive;
        /// <summary>
        /// Both combos accept only their listed values; the empty entry stands for no value and
        /// SaveRecord stores it as null.
        /// </summary>
        private ComboBoxEdit cmbDataScopeMode, cmbPostProcessType;

        // SQL tab controls
        private MemoEdit memoSqlQuery;

        // Filters grid
        private GridControl gridFilters;
        /// <summary>
        /// View of the filters grid; its FocusedRowHandle is the index that the toolbar's Delete,
        /// Up and Down buttons act on.
        /// </summary>
        private GridView gridViewFilters;
        /// <summary>
        /// Working copy of the filters. LoadData fills it from FiltersJson and SaveRecord rebuilds
        /// FiltersJson from it. The grid is bound to this instance once, so its contents are
        /// changed in place and the field is never reassigned.
        /// </summary>
        private BindingList<FilterGridRow> _filterRows;

        // Columns grid
        private GridControl gridColumns;
        /// <summary>
        /// View of the columns grid; the toolbar buttons use its focused row handle as the list
        /// index.
        /// </summary>
        private GridView gridViewColumns;
        /// <summary>
        /// Working copy of the column definitions, filled by LoadData or by Generate Columns and
        /// turned back into ColumnsJson on save.
        /// </summary>
        private BindingList<ColumnGridRow> _columnRows;

        /// <summary>
        /// Validates, saves the record and opens the report wizard; it sits in the base form's
        /// bottom panel.
        /// </summary>
        private SimpleButton btnTest;

        /// <summary>
        /// Declares the Reports permission as this form's module for the base form.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.Reports;

        /// <summary>
        /// Constructor for a new record; no record id is passed to the base form.
        /// </summary>
        public ReportDefinitionProcessForm()
        {
            InitializeFormComponents();
            FormTitle = Localization.LanguageManager.T("Report.Definition.Title");
        }

        /// <summary>
        /// Constructor for editing an existing record; the id goes to the base form, and LoadData
        /// and SaveRecord use it through RecordId.
        /// </summary>
        public ReportDefinitionProcessForm(int recordId)
            : base(recordId)
        {
            InitializeFormComponents();
            FormTitle = Localization.LanguageManager.T("Report.Definition.Title");
        }

        /// <summary>
        /// Builds every control in code. Each tab page is created, filled by its Build method and
        /// then added, so the tab order is General, SQL, Filters, Columns.
        /// </summary>
        private void InitializeFormComponents()
        {
            this.ClientSize = new Size(1100, 700);
            this.MinimumSize = new Size(900, 550);

            // Create TabControl
            tabControl = new XtraTabControl { Dock = DockStyle.Fill, Name = "tabControl" };

            // === Tab 1: General ===
            tabGeneral = new XtraTabPage { Text = Localization.LanguageManager.T("Report.Definition.TabGeneral") };
            BuildGeneralTab();
            tabControl.TabPages.Add(tabGeneral);

            // === Tab 2: SQL Query ===
            tabSql = new XtraTabPage { Text = Localization.LanguageManager.T("Report.Definition.TabSql") };
            BuildSqlTab();
            tabControl.TabPages.Add(tabSql);

            // === Tab 3: Filters (Grid) ===
            tabFilters = new XtraTabPage { Text = Localization.LanguageManager.T("Report.Definition.TabFilters") };
            BuildFiltersGridTab();
            tabControl.TabPages.Add(tabFilters);

            // === Tab 4: Columns (Grid) ===
            tabColumns = new XtraTabPage { Text = Localization.LanguageManager.T("Report.Definition.TabColumns") };
            BuildColumnsGridTab();
            tabControl.TabPages.Add(tabColumns);

            // "Test Report" button in bottom panel
            btnTest = new SimpleButton
            {
                Text = Localization.LanguageManager.T("Report.Definition.TestReport"),
                Width = 120,
                Height = 36,
                Anchor = AnchorStyles.Top | AnchorStyles.Left
            };
            // The Use* options set below are required by the DevExpress appearance system; without
            // them these colours and the font are not applied.
            btnTest.Appearance.BackColor = Color.FromArgb(0, 122, 204);
            btnTest.Appearance.ForeColor = Color.White;
            btnTest.Appearance.Font = new Font("Tahoma", 9f, FontStyle.Bold);
            btnTest.Appearance.Options.UseBackColor = true;
            btnTest.Appearance.Options.UseForeColor = true;
            btnTest.Appearance.Options.UseFont = true;
            btnTest.Location = new Point(12, 10);
            btnTest.Click += BtnTest_Click;

            // panelBottom belongs to the base form and is checked for null; if it is null, the
            // Test button is created but never shown.
            if (panelBottom != null)
            {
                panelBottom.Controls.Add(btnTest);
            }

            this.Controls.Add(tabControl);

            // Brings the bottom panel to the front of the z-order after the tab control is added,
            // so the panel is drawn above the docked tab control.
            if (panelBottom != null) panelBottom.BringToFront();

            this.Name = "ReportDefinitionProcessForm";
            this.Text = Localization.LanguageManager.T("Report.Definition.Title");
        }

        #region Build Tabs

        /// <summary>
        /// Builds the General tab: eight editors hosted in a LayoutControl. Every BeginInit has a
        /// matching EndInit, called in reverse order once all properties and layout items are set,
        /// so the layout is only computed after setup ends.
        /// </summary>
        private void BuildGeneralTab()
        {
            layoutGeneral = new LayoutControl();
            layoutGroupGeneral = new LayoutControlGroup();
            txtName = new TextEdit { Name = "txtName" };
            txtDescription = new TextEdit { Name = "txtDescription" };
            txtCategory = new TextEdit { Name = "txtCategory" };
            txtMenuKey = new TextEdit { Name = "txtMenuKey" };
            spinSortOrder = new SpinEdit { Name = "spinSortOrder" };
            chkIsActive = new CheckEdit { Name = "chkIsActive" };
            cmbDataScopeMode = new ComboBoxEdit { Name = "cmbDataScopeMode" };
            cmbPostProcessType = new ComboBoxEdit { Name = "cmbPostProcessType" };

            layoutGeneral.BeginInit();
            layoutGeneral.SuspendLayout();
            layoutGroupGeneral.BeginInit();
            txtName.Properties.BeginInit();
            txtDescription.Properties.BeginInit();
            txtCategory.Properties.BeginInit();
            txtMenuKey.Properties.BeginInit();
            spinSortOrder.Properties.BeginInit();
            chkIsActive.Properties.BeginInit();
            cmbDataScopeMode.Properties.BeginInit();
            cmbPostProcessType.Properties.BeginInit();

            // The editors are added to the LayoutControl's own control collection so that the
            // layout items created below can position them.
            layoutGeneral.Controls.AddRange(new Control[] { txtName, txtDescription, txtCategory, txtMenuKey, spinSortOrder, chkIsActive, cmbDataScopeMode, cmbPostProcessType });
            layoutGeneral.Dock = DockStyle.Fill;
            layoutGeneral.Root = layoutGroupGeneral;

            cmbDataScopeMode.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            // The leading empty string lets the user clear the scope; SaveRecord turns it into
            // null and LoadData turns a stored null back into it.
            cmbDataScopeMode.Properties.Items.AddRange(new object[] { "", "Warehouse", "Branch" });
            cmbPostProcessType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            cmbPostProcessType.Properties.Items.AddRange(new object[] { "", "RunningBalance" });
            // Sort order is a whole number from 0 to 999; SaveRecord reads it with
            // Convert.ToInt32.
            spinSortOrder.Properties.MinValue = 0;
            spinSortOrder.Properties.MaxValue = 999;
            spinSortOrder.Properties.IsFloatValue = false;
            chkIsActive.Properties.Caption = Localization.LanguageManager.T("Report.Definition.IsActive");
            // New records start active; for an existing record LoadData overwrites this with the
            // stored value.
            chkIsActive.Checked = true;

            var itemName = new LayoutControlItem { Control = txtName, Text = Localization.LanguageManager.T("Report.Definition.Name"), TextSize = new Size(110, 13) };
            var itemDesc = new LayoutControlItem { Control = txtDescription, Text = Localization.LanguageManager.T("Report.Definition.Description"), TextSize = new Size(110, 13) };
            var itemCat = new LayoutControlItem { Control = txtCategory, Text = Localization.LanguageManager.T("Report.Definition.Category"), TextSize = new Size(110, 13) };
            var itemMenuKey = new LayoutControlItem { Control = txtMenuKey, Text = Localization.LanguageManager.T("Report.Definition.MenuKey"), TextSize = new Size(110, 13) };
            var itemSort = new LayoutControlItem { Control = spinSortOrder, Text = Localization.LanguageManager.T("Report.Definition.SortOrder"), TextSize = new Size(110, 13) };
            // A single space keeps the label column the same width as the other items, so the
            // check box lines up while its own caption carries the label text.
            var itemActive = new LayoutControlItem { Control = chkIsActive, Text = " ", TextSize = new Size(110, 13) };
            var itemScope = new LayoutControlItem { Control = cmbDataScopeMode, Text = Localization.LanguageManager.T("Report.Definition.DataScopeMode"), TextSize = new Size(110, 13) };
            var itemPostProcess = new LayoutControlItem { Control = cmbPostProcessType, Text = Localization.LanguageManager.T("Report.Definition.PostProcessType"), TextSize = new Size(110, 13) };

            layoutGroupGeneral.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            layoutGroupGeneral.GroupBordersVisible = false;
            layoutGroupGeneral.Padding = new DevExpress.XtraLayout.Utils.Padding(20, 20, 20, 20);
            layoutGroupGeneral.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] { itemName, itemDesc, itemCat, itemMenuKey, itemSort, itemActive, itemScope, itemPostProcess });

            cmbPostProcessType.Properties.EndInit();
            cmbDataScopeMode.Properties.EndInit();
            chkIsActive.Properties.EndInit();
            spinSortOrder.Properties.EndInit();
            txtMenuKey.Properties.EndInit();
            txtCategory.Properties.EndInit();
            txtDescription.Properties.EndInit();
            txtName.Properties.EndInit();
            layoutGroupGeneral.EndInit();
            layoutGeneral.EndInit();
            // ResumeLayout(false) ends the suspension without forcing an immediate layout pass.
            layoutGeneral.ResumeLayout(false);

            tabGeneral.Controls.Add(layoutGeneral);
        }

        /// <summary>
        /// Builds the SQL tab: a monospace, non-wrapping editor for the query and a strip at the
        /// bottom holding the Generate Columns button.
        /// </summary>
        private void BuildSqlTab()
        {
            memoSqlQuery = new MemoEdit
            {
                Dock = DockStyle.Fill,
                Name = "memoSqlQuery"
            };
            memoSqlQuery.Properties.Appearance.Font = new Font("Consolas", 10f);
            memoSqlQuery.Properties.Appearance.Options.UseFont = true;
            memoSqlQuery.Properties.ScrollBars = ScrollBars.Both;
            // With word wrap off and both scroll bars on, long SQL lines keep their line breaks as
            // typed.
            memoSqlQuery.Properties.WordWrap = false;

            // "Generate Columns" butonu alt panelde
            var bottomPanel = new PanelControl
            {
                Dock = DockStyle.Bottom,
                Height = 40,
                Padding = new Padding(6, 4, 6, 4)
            };

            var btnGenerateColumns = new SimpleButton
            {
                Text = Localization.LanguageManager.T("Report.Definition.GenerateColumns"),
                Width = 180,
                Height = 28,
                Dock = DockStyle.Left
            };
            btnGenerateColumns.Appearance.BackColor = Color.FromArgb(0, 122, 204);
            btnGenerateColumns.Appearance.ForeColor = Color.White;
            btnGenerateColumns.Appearance.Font = new Font("Tahoma", 8.5f, FontStyle.Bold);
            btnGenerateColumns.Appearance.Options.UseBackColor = true;
            btnGenerateColumns.Appearance.Options.UseForeColor = true;
            btnGenerateColumns.Appearance.Options.UseFont = true;
            // Generate Columns reads the query's output columns from the server and replaces the
            // Columns grid rows.
            btnGenerateColumns.Click += BtnGenerateColumns_Click;

            bottomPanel.Controls.Add(btnGenerateColumns);

            // The memo (Fill) is added before the panel (Bottom). WinForms docks later-added
            // controls first, so the panel takes the bottom 40 pixels and the memo fills what is
            // left; reversing these two adds would let the memo cover the panel.
            tabSql.Controls.Add(memoSqlQuery);
            tabSql.Controls.Add(bottomPanel);
        }

        /// <summary>
        /// Builds the Filters tab. Each column's FieldName must match a FilterGridRow property
        /// name, because the grid binds to _filterRows by name.
        /// </summary>
        private void BuildFiltersGridTab()
        {
            _filterRows = new BindingList<FilterGridRow>();

            gridFilters = new GridControl { Dock = DockStyle.Fill, Name = "gridFilters" };
            gridViewFilters = new GridView();
            gridFilters.BeginInit();
            gridViewFilters.BeginInit();

            gridFilters.MainView = gridViewFilters;
            gridViewFilters.GridControl = gridFilters;
            gridViewFilters.Name = "gridViewFilters";
            gridViewFilters.OptionsView.ShowGroupPanel = false;
            // The new-item row at the bottom and the add/delete options let rows be edited
            // directly in the grid, in addition to the toolbar buttons.
            gridViewFilters.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridViewFilters.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.True;
            gridViewFilters.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.True;
            gridViewFilters.OptionsView.ColumnHeaderAutoHeight = DevExpress.Utils.DefaultBoolean.True;
            gridViewFilters.OptionsView.RowAutoHeight = true;

            // Clears the view's column collection so that it holds only the columns defined below.
            gridViewFilters.Columns.Clear();

            // Key acts as the row's identity: rows whose Key is blank are dropped when the grid is
            // converted back on save.
            AddGridColumn(gridViewFilters, "Key", Localization.LanguageManager.T("Report.Definition.Filter.Key"), 90);
            AddGridColumn(gridViewFilters, "Label", Localization.LanguageManager.T("Report.Definition.Filter.Label"), 100);
            // Type chooses the editor used for the filter; the drop-down accepts only these names.
            AddComboColumn(gridViewFilters, "Type", Localization.LanguageManager.T("Report.Definition.Filter.Type"), 100,
                new[] { "DateEdit", "SearchLookup", "CheckDropDown", "ComboBox", "SpinEdit", "CheckEdit", "TextEdit" });
            AddComboColumn(gridViewFilters, "DataType", Localization.LanguageManager.T("Report.Definition.Filter.DataType"), 80,
                new[] { "datetime", "int", "decimal", "bool", "string" });
            AddCheckColumn(gridViewFilters, "Required", Localization.LanguageManager.T("Report.Definition.Filter.Required"), 60);
            AddGridColumn(gridViewFilters, "DefaultValue", Localization.LanguageManager.T("Report.Definition.Filter.DefaultValue"), 90);
            // The SQL condition text is copied into the definition as typed; this form does not
            // check it.
            AddGridColumn(gridViewFilters, "SqlCondition", Localization.LanguageManager.T("Report.Definition.Filter.SqlCondition"), 180);
            AddGridColumn(gridViewFilters, "SqlConditionAlt", Localization.LanguageManager.T("Report.Definition.Filter.SqlConditionAlt"), 140);
            AddCheckColumn(gridViewFilters, "ApplyWhenTrue", Localization.LanguageManager.T("Report.Definition.Filter.ApplyWhenTrue"), 70);
            AddCheckColumn(gridViewFilters, "PostFilter", Localization.LanguageManager.T("Report.Definition.Filter.PostFilter"), 60);
            AddGridColumn(gridViewFilters, "Placeholder", Localization.LanguageManager.T("Report.Definition.Filter.Placeholder"), 80);
            AddGridColumn(gridViewFilters, "LookupSql", Localization.LanguageManager.T("Report.Definition.Filter.LookupSql"), 180);
            AddGridColumn(gridViewFilters, "LookupDisplayMember", Localization.LanguageManager.T("Report.Definition.Filter.LookupDisplay"), 90);
            AddGridColumn(gridViewFilters, "LookupValueMember", Localization.LanguageManager.T("Report.Definition.Filter.LookupValue"), 90);
            AddComboColumn(gridViewFilters, "LookupDataScopeFilter", Localization.LanguageManager.T("Report.Definition.Filter.LookupScope"), 80,
                new[] { "", "Warehouse", "Branch" });
            // Lookup columns and template replacements are entered as JSON text, and ComboItems as
            // a comma-separated list; GridRowsToFilters parses them on save.
            AddGridColumn(gridViewFilters, "LookupColumnsJson", Localization.LanguageManager.T("Report.Definition.Filter.LookupColumns"), 120);
            AddGridColumn(gridViewFilters, "ComboItems", Localization.LanguageManager.T("Report.Definition.Filter.ComboItems"), 120);
            AddGridColumn(gridViewFilters, "TemplateReplacementsJson", Localization.LanguageManager.T("Report.Definition.Filter.TemplateReplacements"), 120);
            // MinValue and MaxValue are bound but hidden, so values loaded from FiltersJson are
            // carried through a save even though they cannot be edited here.
            AddGridColumn(gridViewFilters, "MinValue", "Min", 50).Visible = false;
            AddGridColumn(gridViewFilters, "MaxValue", "Max", 50).Visible = false;

            // Bound after the columns exist; because the source is a BindingList, rows added,
            // removed or moved from code show up in the grid.
            gridFilters.DataSource = _filterRows;

            gridViewFilters.EndInit();
            gridFilters.EndInit();

            // Toolbar: Add/Remove/Up/Down
            var panel = CreateGridToolbar<FilterGridRow>(gridViewFilters, _filterRows);

            // Grid (Fill) is added before the toolbar (Top) for the same docking-order reason as
            // on the SQL tab, so the toolbar sits above the grid.
            tabFilters.Controls.Add(gridFilters);
            tabFilters.Controls.Add(panel);
        }

        /// <summary>
        /// Builds the Columns tab in the same way, bound to _columnRows; each FieldName must match
        /// a ColumnGridRow property.
        /// </summary>
        private void BuildColumnsGridTab()
        {
            _columnRows = new BindingList<ColumnGridRow>();

            gridColumns = new GridControl { Dock = DockStyle.Fill, Name = "gridColumns" };
            gridViewColumns = new GridView();
            gridColumns.BeginInit();
            gridViewColumns.BeginInit();

            gridColumns.MainView = gridViewColumns;
            gridViewColumns.GridControl = gridColumns;
            gridViewColumns.Name = "gridViewColumns";
            gridViewColumns.OptionsView.ShowGroupPanel = false;
            gridViewColumns.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridViewColumns.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.True;
            gridViewColumns.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.True;
            gridViewColumns.OptionsView.ColumnHeaderAutoHeight = DevExpress.Utils.DefaultBoolean.True;
            gridViewColumns.OptionsView.RowAutoHeight = true;

            gridViewColumns.Columns.Clear();

            AddGridColumn(gridViewColumns, "Field", Localization.LanguageManager.T("Report.Definition.Column.Field"), 120);
            AddGridColumn(gridViewColumns, "Caption", Localization.LanguageManager.T("Report.Definition.Column.Caption"), 120);
            // An empty FormatType means no formatting; Generate Columns fills in DateTime or
            // Numeric from the SQL type.
            AddComboColumn(gridViewColumns, "FormatType", Localization.LanguageManager.T("Report.Definition.Column.FormatType"), 90,
                new[] { "", "DateTime", "Numeric" });
            AddGridColumn(gridViewColumns, "FormatString", Localization.LanguageManager.T("Report.Definition.Column.FormatString"), 80);
            // Width uses an integer spin editor limited to 0 to 9999; GridRowsToColumns saves a
            // width of 0 as 100.
            AddSpinColumn(gridViewColumns, "Width", Localization.LanguageManager.T("Report.Definition.Column.Width"), 60);
            AddComboColumn(gridViewColumns, "Alignment", Localization.LanguageManager.T("Report.Definition.Column.Alignment"), 70,
                new[] { "", "Near", "Far", "Center" });
            AddComboColumn(gridViewColumns, "SummaryType", Localization.LanguageManager.T("Report.Definition.Column.SummaryType"), 80,
                new[] { "", "Sum", "Count", "Average" });
            AddGridColumn(gridViewColumns, "SummaryFormat", Localization.LanguageManager.T("Report.Definition.Column.SummaryFormat"), 90);
            AddCheckColumn(gridViewColumns, "Visible", Localization.LanguageManager.T("Report.Definition.Column.Visible"), 60);
            // ColorRuleJson is raw JSON typed into a plain cell and parsed into a ReportColorRule
            // on save.
            AddGridColumn(gridViewColumns, "ColorRuleJson", Localization.LanguageManager.T("Report.Definition.Column.ColorRule"), 120);

            gridColumns.DataSource = _columnRows;

            gridViewColumns.EndInit();
            gridColumns.EndInit();

            var panel = CreateGridToolbar<ColumnGridRow>(gridViewColumns, _columnRows);

            tabColumns.Controls.Add(gridColumns);
            tabColumns.Controls.Add(panel);
        }

        /// <summary>
        /// Adds a plain bound column and returns it so the caller can adjust it, as is done to hide
        /// the Min and Max columns.
        /// </summary>
        private GridColumn AddGridColumn(GridView view, string fieldName, string caption, int width)
        {
            var col = new GridColumn
            {
                FieldName = fieldName,
                Caption = caption,
                Width = width,
                Visible = true
            };
            view.Columns.Add(col);
            return col;
        }

        /// <summary>
        /// Adds a column edited through a drop-down limited to the given items; HideTextEditor
        /// prevents typing a value that is not in the list.
        /// </summary>
        private void AddComboColumn(GridView view, string fieldName, string caption, int width, string[] items)
        {
            var repo = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            repo.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            repo.Items.AddRange(items);
            var col = new GridColumn
            {
                FieldName = fieldName,
                Caption = caption,
                Width = width,
                Visible = true,
                ColumnEdit = repo
            };
            view.Columns.Add(col);
        }

        /// <summary>
        /// Adds a check-box column for a bool property, with the box centred in the cell.
        /// </summary>
        private void AddCheckColumn(GridView view, string fieldName, string caption, int width)
        {
            var repo = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            var col = new GridColumn
            {
                FieldName = fieldName,
                Caption = caption,
                Width = width,
                Visible = true,
                ColumnEdit = repo
            };
            col.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            view.Columns.Add(col);
        }

        /// <summary>
        /// Adds a whole-number spin column limited to 0 to 9999.
        /// </summary>
        private void AddSpinColumn(GridView view, string fieldName, string caption, int width)
        {
            var repo = new DevExpress.XtraEditors.Repository.RepositoryItemSpinEdit();
            repo.IsFloatValue = false;
            repo.MinValue = 0;
            repo.MaxValue = 9999;
            var col = new GridColumn
            {
                FieldName = fieldName,
                Caption = caption,
                Width = width,
                Visible = true,
                ColumnEdit = repo
            };
            view.Columns.Add(col);
        }

        /// <summary>
        /// Builds the Add, Delete, Up and Down toolbar for one grid. The buttons change the bound
        /// list rather than the view, and they use the focused row handle directly as the list
        /// index, so they depend on the view showing rows in list order. T needs a parameterless
        /// constructor because Add appends new T().
        /// </summary>
        private PanelControl CreateGridToolbar<T>(GridView view, BindingList<T> dataSource) where T : new()
        {
            var panel = new PanelControl
            {
                Dock = DockStyle.Top,
                Height = 40,
                Padding = new Padding(6, 4, 6, 4)
            };

            var btnAdd = new SimpleButton
            {
                Text = Localization.LanguageManager.T("Report.Definition.AddRow"),
                Width = 100,
                Height = 28,
                Dock = DockStyle.Left
            };
            btnAdd.Appearance.BackColor = Color.FromArgb(35, 140, 65);
            btnAdd.Appearance.ForeColor = Color.White;
            btnAdd.Appearance.Options.UseBackColor = true;
            btnAdd.Appearance.Options.UseForeColor = true;
            btnAdd.Click += (s, e) =>
            {
                // The new blank row is last in the list, so its index is Count - 1, and focus
                // moves there so the user can type into it at once.
                dataSource.Add(new T());
                view.FocusedRowHandle = dataSource.Count - 1;
            };

            var btnRemove = new SimpleButton
            {
                Text = Localization.LanguageManager.T("Report.Definition.DeleteRow"),
                Width = 100,
                Height = 28,
                Dock = DockStyle.Left
            };
            btnRemove.Appearance.BackColor = Color.FromArgb(220, 53, 69);
            btnRemove.Appearance.ForeColor = Color.White;
            btnRemove.Appearance.Options.UseBackColor = true;
            btnRemove.Appearance.Options.UseForeColor = true;
            btnRemove.Click += (s, e) =>
            {
                // A negative handle, as when no data row is focused, fails the check and nothing
                // is removed.
                int idx = view.FocusedRowHandle;
                if (idx >= 0 && idx < dataSource.Count)
                    dataSource.RemoveAt(idx);
            };

            var btnUp = new SimpleButton
            {
                Text = "▲",
                Width = 36,
                Height = 28,
                Dock = DockStyle.Left
            };
            btnUp.Click += (s, e) =>
            {
                int idx = view.FocusedRowHandle;
                // Index 0 cannot move up. Example: the row at index 2 is removed and reinserted at
                // index 1, and focus follows it to 1.
                if (idx > 0 && idx < dataSource.Count)
                {
                    var tmp = dataSource[idx];
                    dataSource.RemoveAt(idx);
                    dataSource.Insert(idx - 1, tmp);
                    view.FocusedRowHandle = idx - 1;
                }
            };

            var btnDown = new SimpleButton
            {
                Text = "▼",
                Width = 36,
                Height = 28,
                Dock = DockStyle.Left
            };
            btnDown.Click += (s, e) =>
            {
                int idx = view.FocusedRowHandle;
                // The last row cannot move down: with 5 rows, index 4 fails idx < 4, while index 3
                // moves to 4.
                if (idx >= 0 && idx < dataSource.Count - 1)
                {
                    var tmp = dataSource[idx];
                    dataSource.RemoveAt(idx);
                    dataSource.Insert(idx + 1, tmp);
                    view.FocusedRowHandle = idx + 1;
                }
            };

            // The buttons are added in reverse. With Dock Left the last-added control docks first,
            // so from left to right they read Add, Delete, Up, Down.
            panel.Controls.Add(btnDown);
            panel.Controls.Add(btnUp);
            panel.Controls.Add(btnRemove);
            panel.Controls.Add(btnAdd);

            return panel;
        }

        #endregion

        #region JSON ↔ Grid Dönüşüm

        /// <summary>
        /// Flattens each filter definition into one grid row. The nested lookup source becomes five
        /// columns, its Columns array and the TemplateReplacements become JSON text, and ComboItems
        /// is joined with commas. A null list gives an empty list.
        /// </summary>
        private List<FilterGridRow> FiltersToGridRows(List<ReportFilterDef> filters)
        {
            if (filters == null) return new List<FilterGridRow>();
            return filters.Select(f => new FilterGridRow
            {
                Key = f.Key,
                Label = f.Label,
                Type = f.Type,
                DataType = f.DataType,
                Required = f.Required,
                DefaultValue = f.DefaultValue,
                SqlCondition = f.SqlCondition,
                SqlConditionAlt = f.SqlConditionAlt,
                ApplyWhenTrue = f.ApplyWhenTrue,
                PostFilter = f.PostFilter,
                Placeholder = f.Placeholder,
                LookupSql = f.LookupSource?.Sql,
                LookupDisplayMember = f.LookupSource?.DisplayMember,
                LookupValueMember = f.LookupSource?.ValueMember,
                LookupDataScopeFilter = f.LookupSource?.DataScopeFilter,
                LookupColumnsJson = f.LookupSource?.Columns != null ? JsonConvert.SerializeObject(f.LookupSource.Columns) : null,
                ComboItems = f.ComboItems != null ? string.Join(",", f.ComboItems) : null,
                MinValue = f.MinValue,
                MaxValue = f.MaxValue,
                TemplateReplacementsJson = f.TemplateReplacements != null ? JsonConvert.SerializeObject(f.TemplateReplacements) : null
            }).ToList();
        }

        /// <summary>
        /// Reverses FiltersToGridRows. Rows with an empty or whitespace Key are dropped, so a blank
        /// row left in the grid is not saved. Key is trimmed, and the other text fields are kept as
        /// typed.
        /// </summary>
        private List<ReportFilterDef> GridRowsToFilters(BindingList<FilterGridRow> rows)
        {
            return rows
                .Where(r => !string.IsNullOrWhiteSpace(r.Key))
                .Select(r =>
                {
                    var f = new ReportFilterDef
                    {
                        Key = r.Key?.Trim(),
                        Label = r.Label,
                        Type = r.Type,
                        DataType = r.DataType,
                        Required = r.Required,
                        DefaultValue = r.DefaultValue,
                        SqlCondition = r.SqlCondition,
                        SqlConditionAlt = r.SqlConditionAlt,
                        ApplyWhenTrue = r.ApplyWhenTrue,
                        PostFilter = r.PostFilter,
                        Placeholder = r.Placeholder,
                        MinValue = r.MinValue,
                        MaxValue = r.MaxValue
                    };

                    // SearchLookup kaynağı
                    if (!string.IsNullOrWhiteSpace(r.LookupSql))
                    {
                        // A lookup source is built only when LookupSql has text; display, value,
                        // scope and column settings on a row without lookup SQL are not saved. An
                        // empty scope selection becomes null.
                        f.LookupSource = new ReportLookupDef
                        {
                            Sql = r.LookupSql,
                            DisplayMember = r.LookupDisplayMember,
                            ValueMember = r.LookupValueMember,
                            DataScopeFilter = string.IsNullOrWhiteSpace(r.LookupDataScopeFilter) ? null : r.LookupDataScopeFilter
                        };

                        if (!string.IsNullOrWhiteSpace(r.LookupColumnsJson))
                        {
                            // If the text is not valid JSON for a ReportLookupColumn array, the
                            // exception is discarded and Columns stays unset, while the filter
                            // itself is still saved.
                            try { f.LookupSource.Columns = JsonConvert.DeserializeObject<ReportLookupColumn[]>(r.LookupColumnsJson); }
                            catch { }
                        }
                    }

                    // ComboBox items
                    if (!string.IsNullOrWhiteSpace(r.ComboItems))
                    {
                        // Splits on commas, drops empty pieces and trims each item. Example:
                        // "Open, Closed,,All" gives Open, Closed and All.
                        f.ComboItems = r.ComboItems.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(s => s.Trim()).ToArray();
                    }

                    // Template Replacements
                    if (!string.IsNullOrWhiteSpace(r.TemplateReplacementsJson))
                    {
                        // Expects a JSON array of string-to-string dictionaries; text that does
                        // not parse leaves TemplateReplacements unset and shows no message.
                        try { f.TemplateReplacements = JsonConvert.DeserializeObject<Dictionary<string, string>[]>(r.TemplateReplacementsJson); }
                        catch { }
                    }

                    return f;
                })
                .ToList();
        }

        /// <summary>
        /// Maps each column definition to a grid row, with ColorRule serialized to JSON text; null
        /// input gives an empty list.
        /// </summary>
        private List<ColumnGridRow> ColumnsToGridRows(List<ReportColumnDef> columns)
        {
            if (columns == null) return new List<ColumnGridRow>();
            return columns.Select(c => new ColumnGridRow
            {
                Field = c.Field,
                Caption = c.Caption,
                FormatType = c.FormatType,
                FormatString = c.FormatString,
                Width = c.Width,
                Alignment = c.Alignment,
                SummaryType = c.SummaryType,
                SummaryFormat = c.SummaryFormat,
                Visible = c.Visible,
                ColorRuleJson = c.ColorRule != null ? JsonConvert.SerializeObject(c.ColorRule) : null
            }).ToList();
        }

        /// <summary>
        /// Reverses ColumnsToGridRows; rows without a Field are skipped and the field name is
        /// trimmed.
        /// </summary>
        private List<ReportColumnDef> GridRowsToColumns(BindingList<ColumnGridRow> rows)
        {
            return rows
                .Where(r => !string.IsNullOrWhiteSpace(r.Field))
                .Select(r =>
                {
                    // A width of zero or less is replaced by 100. Example: a row left at width 0
                    // is saved with 100, and a width of 80 is kept.
                    var c = new ReportColumnDef
                    {
                        Field = r.Field?.Trim(),
                        Caption = r.Caption,
                        FormatType = r.FormatType,
                        FormatString = r.FormatString,
                        Width = r.Width > 0 ? r.Width : 100,
                        Alignment = r.Alignment,
                        SummaryType = r.SummaryType,
                        SummaryFormat = r.SummaryFormat,
                        Visible = r.Visible
                    };

                    if (!string.IsNullOrWhiteSpace(r.ColorRuleJson))
                    {
                        // Colour rule text that does not parse leaves ColorRule null, and the
                        // column is still saved.
                        try { c.ColorRule = JsonConvert.DeserializeObject<ReportColorRule>(r.ColorRuleJson); }
                        catch { }
                    }

                    return c;
                })
                .ToList();
        }

        #endregion

        /// <summary>
        /// Fills the controls from the stored record; a new record keeps the control defaults. A
        /// missing record, or FiltersJson or ColumnsJson that fails to parse, shows a warning and
        /// closes the form with Cancel instead of showing partial data.
        /// </summary>
        protected override void LoadData()
        {
            if (IsNewRecord) return;

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // The context is opened only for this read and is disposed when the method ends.
                var rd = context.reportDefinitions.FirstOrDefault(r => r.ID == RecordId);
                if (rd == null)
                {
                    ShowWarning(Localization.LanguageManager.T("Report.Wizard.NoDefinition"));
                    DialogResult = DialogResult.Cancel;
                    Close();
                    return;
                }

                // General
                txtName.Text = rd.Name;
                txtDescription.Text = rd.Description;
                txtCategory.Text = rd.Category;
                txtMenuKey.Text = rd.MenuKey;
                spinSortOrder.EditValue = rd.SortOrder;
                chkIsActive.Checked = rd.IsActive;
                // Null becomes the empty combo entry, which matches SaveRecord storing that entry
                // as null.
                cmbDataScopeMode.Text = rd.DataScopeMode ?? "";
                cmbPostProcessType.Text = rd.PostProcessType ?? "";

                // SQL
                memoSqlQuery.Text = rd.SqlQuery;

                // Filters JSON → Grid Rows
                if (!string.IsNullOrWhiteSpace(rd.FiltersJson))
                {
                    try
                    {
                        // A JSON null literal deserializes to null, which FiltersToGridRows turns
                        // into an empty grid.
                        var filters = JsonConvert.DeserializeObject<List<ReportFilterDef>>(rd.FiltersJson);
                        var rows = FiltersToGridRows(filters);
                        // Rows are copied into the existing list instead of replacing it, because
                        // the grid is bound to this instance.
                        _filterRows.Clear();
                        foreach (var r in rows) _filterRows.Add(r);
                    }
                    catch (Exception ex)
                    {
                        ShowWarning(ex.Message);
                        DialogResult = DialogResult.Cancel;
                        Close();
                        return;
                    }
                }

                // Columns JSON → Grid Rows
                if (!string.IsNullOrWhiteSpace(rd.ColumnsJson))
                {
                    try
                    {
                        // Text that is not a JSON list of column definitions throws, and the catch
                        // below closes the form.
                        var columns = JsonConvert.DeserializeObject<List<ReportColumnDef>>(rd.ColumnsJson);
                        var rows = ColumnsToGridRows(columns);
                        _columnRows.Clear();
                        foreach (var r in rows) _columnRows.Add(r);
                    }
                    catch (Exception ex)
                    {
                        ShowWarning(ex.Message);
                        DialogResult = DialogResult.Cancel;
                        Close();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure, focusing the control to fix.
        /// Name and SQL are required, and a non-empty MenuKey must not belong to any other report
        /// definition.
        /// </summary>
        protected override bool ValidateForm()
        {
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                ShowWarning(Localization.LanguageManager.T("Report.Definition.NameRequired"));
                txtName.Focus();
                return false;
            }

            if (string.IsNullOrWhiteSpace(memoSqlQuery.Text))
            {
                ShowWarning(Localization.LanguageManager.T("Report.Definition.SqlRequired"));
                // Switches to the SQL tab first, because the memo cannot receive focus while
                // another tab is shown.
                tabControl.SelectedTabPage = tabSql;
                memoSqlQuery.Focus();
                return false;
            }

            if (!string.IsNullOrWhiteSpace(txtMenuKey.Text))
            {
                // The key is trimmed before the lookup, just as SaveRecord trims it before
                // storing, so " ABC " and "ABC" count as the same key.
                string menuKey = txtMenuKey.Text.Trim();
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // The r.ID != RecordId condition excludes the record being edited, so saving
                    // it again with its own key passes.
                    var existing = context.reportDefinitions.FirstOrDefault(r => r.MenuKey == menuKey && r.ID != RecordId);
                    if (existing != null)
                    {
                        ShowWarning(Localization.LanguageManager.T("Report.Definition.DuplicateMenuKey"));
                        txtMenuKey.Focus();
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the form back to the database and returns true on success; when an edited record
        /// can no longer be found it warns and returns false. After SaveChanges the generated id
        /// goes into RecordId, so a second save of a new record updates that row instead of
        /// inserting another.
        /// </summary>
        protected override bool SaveRecord()
        {
            // Grid editlerinin tamamlandığından emin ol
            gridViewFilters.CloseEditor();
            // CloseEditor ends an open cell editor and UpdateCurrentRow posts its value to the row
            // object; without these steps the cell still being typed in when Save is pressed would
            // be missing from the JSON.
            gridViewFilters.UpdateCurrentRow();
            gridViewColumns.CloseEditor();
            gridViewColumns.UpdateCurrentRow();

            // Grid Rows → JSON
            var filters = GridRowsToFilters(_filterRows);
            var columns = GridRowsToColumns(_columnRows);
            // An empty list is stored as null rather than []; LoadData skips null or blank JSON,
            // so either way the grid reopens empty.
            string filtersJson = filters.Any() ? JsonConvert.SerializeObject(filters, Formatting.Indented) : null;
            string columnsJson = columns.Any() ? JsonConvert.SerializeObject(columns, Formatting.Indented) : null;

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                ReportDefinition rd;
                // A positive RecordId means an existing record, which is loaded with Find and
                // updated; otherwise a new entity is created.
                if (RecordId > 0)
                {
                    rd = context.reportDefinitions.Find(RecordId);
                    if (rd == null)
                    {
                        ShowWarning(Localization.LanguageManager.T("Report.Wizard.NoDefinition"));
                        return false;
                    }
                    // ModifiedDate is set only on update, and CreatedDate only on insert.
                    rd.ModifiedDate = DateTime.Now;
                }
                else
                {
                    rd = new ReportDefinition
                    {
                        CreatedDate = DateTime.Now
                    };
                }

                rd.Name = txtName.Text.Trim();
                // Optional text fields are trimmed, and blank ones are stored as null instead of
                // as empty strings.
                rd.Description = string.IsNullOrWhiteSpace(txtDescription.Text) ? null : txtDescription.Text.Trim();
                rd.Category = string.IsNullOrWhiteSpace(txtCategory.Text) ? null : txtCategory.Text.Trim();
                rd.MenuKey = string.IsNullOrWhiteSpace(txtMenuKey.Text) ? null : txtMenuKey.Text.Trim();
                // The spin editor allows only whole numbers from 0 to 999, and Convert.ToInt32
                // turns a null EditValue into 0.
                rd.SortOrder = Convert.ToInt32(spinSortOrder.EditValue);
                rd.IsActive = chkIsActive.Checked;
                rd.DataScopeMode = string.IsNullOrWhiteSpace(cmbDataScopeMode.Text) ? null : cmbDataScopeMode.Text;
                rd.PostProcessType = string.IsNullOrWhiteSpace(cmbPostProcessType.Text) ? null : cmbPostProcessType.Text;
                // The SQL is stored untrimmed, exactly as typed.
                rd.SqlQuery = memoSqlQuery.Text;
                rd.FiltersJson = filtersJson;
                rd.ColumnsJson = columnsJson;

                // Only a new entity is added; one returned by Find is already tracked by the
                // context, so SaveChanges updates it.
                if (RecordId == 0)
                {
                    context.reportDefinitions.Add(rd);
                }

                context.SaveChanges();
                RecordId = rd.ID;
            }

            return true;
        }

        /// <summary>
        /// SQL sorgusunun çıktı kolonlarını sp_describe_first_result_set ile okuyup
        /// Columns grid'ini otomatik doldurur.
        /// </summary>
        private void BtnGenerateColumns_Click(object sender, EventArgs e)
        {
            // Blank SQL gives a warning and stops before any database call.
            string sql = memoSqlQuery.Text?.Trim();
            if (string.IsNullOrWhiteSpace(sql))
            {
                ShowWarning(Localization.LanguageManager.T("Report.Definition.SqlRequired"));
                return;
            }

            try
            {
                // DataTable schema'sını sp_describe_first_result_set ile al
                DataTable schemaTable = GetSqlSchema(sql);

                // A null or empty table means SQL Server described no output columns.
                if (schemaTable == null || schemaTable.Rows.Count == 0)
                {
                    ShowWarning(Localization.LanguageManager.T("Report.Definition.NoColumnsFound"));
                    return;
                }

                // Mevcut kolonlar varsa onay al
                if (_columnRows.Count > 0)
                {
                    // The existing column rows are replaced as a whole rather than merged, so the
                    // user must confirm before they are lost; an empty grid skips the question.
                    var overwrite = ShowConfirmation(Localization.LanguageManager.T("Report.Definition.OverwriteColumnsConfirm"));
                    if (!overwrite) return;
                }

                _columnRows.Clear();
                foreach (DataRow sqlRow in schemaTable.Rows)
                {
                    // sp_describe_first_result_set returns one row per output column; a column
                    // without a name, such as an expression without an alias, has a null name and
                    // is skipped.
                    string name = sqlRow["name"]?.ToString();
                    if (string.IsNullOrWhiteSpace(name)) continue;

                    // system_type_name holds the full type text, such as decimal(18,2) or
                    // nvarchar(100); its lowercase prefix picks the defaults below, and the checks
                    // run in order.
                    string sqlType = sqlRow["system_type_name"]?.ToString()?.ToLower() ?? "";
                    string formatType = null;
                    string formatString = null;
                    string align = null;
                    int width = 100;

                    // Prefix match: date, datetime, datetime2 and datetimeoffset all start with
                    // "date", and smalldatetime starts with "smalldate". These get DateTime with
                    // the dd.MM.yyyy format.
                    if (sqlType.StartsWith("date") || sqlType.StartsWith("smalldate"))
                    {
                        formatType = "DateTime";
                        formatString = "dd.MM.yyyy";
                        width = 100;
                    }
                    else if (sqlType.StartsWith("decimal") || sqlType.StartsWith("numeric") || sqlType.StartsWith("money") || sqlType.StartsWith("float") || sqlType.StartsWith("real"))
                    {
                        // Example: decimal(18,2) becomes Numeric with N2, right-aligned (Far) and
                        // 110 pixels wide.
                        formatType = "Numeric";
                        formatString = "N2";
                        align = "Far";
                        width = 110;
                    }
                    else if (sqlType.StartsWith("int") || sqlType.StartsWith("bigint") || sqlType.StartsWith("smallint") || sqlType.StartsWith("tinyint"))
                    {
                        // Whole-number types show no decimals; bigint, smallint and tinyint need
                        // their own checks because they do not start with "int".
                        formatType = "Numeric";
                        formatString = "N0";
                        align = "Far";
                        width = 80;
                    }
                    else if (sqlType.StartsWith("nvarchar") || sqlType.StartsWith("varchar") || sqlType.StartsWith("nchar") || sqlType.StartsWith("char") || sqlType.StartsWith("ntext"))
                    {
                        // Text types only get a wider column. Any type not matched above, such as
                        // bit or uniqueidentifier, keeps no format, no alignment and width 100.
                        width = 150;
                    }

                    // The caption starts equal to the field name, and every generated column is
                    // visible.
                    _columnRows.Add(new ColumnGridRow
                    {
                        Field = name,
                        Caption = name,
                        FormatType = formatType,
                        FormatString = formatString,
                        Width = width,
                        Alignment = align,
                        Visible = true
                    });
                }

                // Columns tabına geç
                tabControl.SelectedTabPage = tabColumns;
                // Reports how many rows were generated; skipped unnamed columns are not counted.
                ShowInfo(string.Format(Localization.LanguageManager.T("Report.Definition.ColumnsGenerated"), _columnRows.Count));
            }
            catch (Exception ex)
            {
                // Errors from describing the query, such as a syntax error or an unknown object,
                // are caught here and shown with their message.
                ShowWarning(Localization.LanguageManager.T("Report.Definition.SqlSchemaError") + "\n\n" + ex.Message);
            }
        }

        /// <summary>
        /// sp_describe_first_result_set ile SQL sorgusunun output column'larını okur.
        /// Placeholder'lar {GROUP_BY} gibi SQL Server tarafından tanınmayan alanlar nedeniyle
        /// geçici olarak dummy değerlerle değiştirilerek parse edilir.
        /// </summary>
        private DataTable GetSqlSchema(string sql)
        {
            // Placeholder'ları geçici dummy değerlerle değiştir (sp_describe_first_result_set parse edebilsin)
            string describeSql = sql.TrimStart();
            // A single leading semicolon is removed before the text is sent for description.
            if (describeSql.StartsWith(";")) describeSql = describeSql.Substring(1);

            // The group placeholders are replaced with valid SQL so that the text parses.
            // {GROUP_SELECT} becomes an extra string column named _GroupPlaceholder, which then
            // appears among the generated columns; {GROUP_BY} and {GROUP_ORDER} become the
            // constant 1.
            describeSql = describeSql.Replace("{GROUP_SELECT}", "'' AS _GroupPlaceholder");
            describeSql = describeSql.Replace("{GROUP_BY}", "1");
            describeSql = describeSql.Replace("{GROUP_ORDER}", "1");

            // Stored procedure için parametreleri hazırla (parametreli SQL ise)
            List<string> paramDeclarations = new List<string>();
            // Each known parameter name found anywhere in the text, by plain substring match, gets
            // a fixed type declaration. Example: a query using @WarehouseId and @StartDate gives
            // "@StartDate datetime, @WarehouseId int", in the order of this list rather than the
            // query. A parameter that is not in this list gets no declaration.
            if (describeSql.Contains("@CompanyId")) paramDeclarations.Add("@CompanyId int");
            if (describeSql.Contains("@StartDate")) paramDeclarations.Add("@StartDate datetime");
            if (describeSql.Contains("@EndDate")) paramDeclarations.Add("@EndDate datetime");
            if (describeSql.Contains("@FirmId")) paramDeclarations.Add("@FirmId int");
            if (describeSql.Contains("@WarehouseId")) paramDeclarations.Add("@WarehouseId int");
            if (describeSql.Contains("@BranchId")) paramDeclarations.Add("@BranchId int");
            if (describeSql.Contains("@CategoryId")) paramDeclarations.Add("@CategoryId int");
            if (describeSql.Contains("@ReferenceDate")) paramDeclarations.Add("@ReferenceDate datetime");
            if (describeSql.Contains("@MinBalance")) paramDeclarations.Add("@MinBalance decimal(18,2)");
            if (describeSql.Contains("@OnlyInStock")) paramDeclarations.Add("@OnlyInStock bit");
            if (describeSql.Contains("@FirmType")) paramDeclarations.Add("@FirmType nvarchar(50)");
            if (describeSql.Contains("@GroupBy")) paramDeclarations.Add("@GroupBy nvarchar(50)");
            if (describeSql.Contains("@CodeFilter")) paramDeclarations.Add("@CodeFilter nvarchar(50)");
            if (describeSql.Contains("@FirmStatus")) paramDeclarations.Add("@FirmStatus nvarchar(20)");

            // When no parameters are found, @params is sent as DBNull.
            string paramDeclaration = paramDeclarations.Count > 0 ? string.Join(", ", paramDeclarations) : null;

            using (var conn = new SqlConnection(MainForm.ConnectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand("sp_describe_first_result_set", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Ten seconds caps how long the click handler, which runs on the UI thread,
                    // waits for the server.
                    cmd.CommandTimeout = 10;
                    cmd.Parameters.AddWithValue("@tsql", describeSql);
                    cmd.Parameters.AddWithValue("@params", (object)paramDeclaration ?? DBNull.Value);

                    var dt = new DataTable();
                    using (var da = new SqlDataAdapter(cmd))
                    {
                        // Fill reads the description rows; sp_describe_first_result_set analyses
                        // the query without running it.
                        da.Fill(dt);
                    }
                    return dt;
                }
            }
        }

        /// <summary>
        /// Validates and saves the record, then opens ReportWizardForm for its menu key.
        /// </summary>
        private void BtnTest_Click(object sender, EventArgs e)
        {
            if (!ValidateForm()) return;

            // The save happens before the MenuKey check, so pressing Test with no key still stores
            // the changes and only warns afterwards.
            if (!SaveRecord()) return;

            // Test etmek için wizard'ı MenuKey ile aç
            string menuKey = txtMenuKey.Text?.Trim();
            if (string.IsNullOrEmpty(menuKey))
            {
                ShowWarning(Localization.LanguageManager.T("Report.Definition.MenuKeyRequired"));
                return;
            }

            // The wizard is shown modally and disposed when it closes.
            using (var wizard = new ReportWizardForm(menuKey))
            {
                wizard.ShowDialog();
            }
        }
    }
}
