// Stand-in for DevExpress WinForms (no registry serves it), built on System.Windows.Forms and written from
// WelroRex's callers: GridControl hosts a DataGridView in virtual mode that GridView drives: the data source's rows in
// the columns the code defines, row handles, focused row, cell values, selection, sorting, the find panel, footer
// summaries, in-place editors from the columns' repository items and the events the program handles.
// No DevExpress code is used.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid
{
    /// <summary>Grid: a find panel, a DataGridView and a summary footer, driven by its MainView (a GridView).</summary>
    public partial class GridControl : UserControl, ISupportInitialize
    {
        public const int InvalidRowHandle = int.MinValue;
        public const int NewItemRowHandle = int.MinValue + 1;
        public const int AutoFilterRowHandle = int.MinValue + 2;

        private object dataSource;
        private string dataMember = string.Empty;
        private BaseView mainView;

        public GridControl()
        {
            Table = new DataGridView
            {
                Dock = DockStyle.Fill,
                VirtualMode = true,
                AutoGenerateColumns = false,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToOrderColumns = true,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                BackgroundColor = SystemColors.Window,
                BorderStyle = BorderStyle.None,
                EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2,
                RowHeadersWidth = 24,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize
            };
            Table.DataError += (s, e) => e.ThrowException = false;
            FindBox = new TextBox { Dock = DockStyle.Fill };
            FindPanel = new Panel { Dock = DockStyle.Top, Height = 28, Padding = new Padding(4), Visible = false };
            FindPanel.Controls.Add(FindBox);
            Footer = new Panel { Dock = DockStyle.Bottom, Height = 22, Visible = false, BackColor = SystemColors.Control };
            Controls.Add(Table);
            Controls.Add(FindPanel);
            Controls.Add(Footer);
            Size = new Size(400, 200);
        }

        /// <summary>The DataGridView that shows the rows (tests and views reach it here).</summary>
        public DataGridView Table { get; }

        internal TextBox FindBox { get; }
        internal Panel FindPanel { get; }
        internal Panel Footer { get; }

        public object DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                (mainView as GridView)?.OnDataSourceChanged();
            }
        }

        public string DataMember
        {
            get { return dataMember; }
            set
            {
                dataMember = value ?? string.Empty;
                (mainView as GridView)?.OnDataSourceChanged();
            }
        }

        public BaseView MainView
        {
            get
            {
                if (mainView == null) MainView = new GridView();
                return mainView;
            }
            set
            {
                if (mainView == value) return;
                mainView = value;
                if (value != null)
                {
                    if (!ViewCollection.Contains(value)) ViewCollection.Add(value);
                    value.Attach(this);
                }
            }
        }

        public BaseView DefaultView => MainView;

        internal BaseView MainViewOrNull => mainView;

        public BaseView FocusedView
        {
            get { return MainView; }
            set { MainView = value; }
        }

        public ViewRepositoryCollection ViewCollection { get; } = new ViewRepositoryCollection();

        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();

        public void RefreshDataSource() => (mainView as GridView)?.RefreshData();

        public void ForceInitialize() => (mainView as GridView)?.LayoutChanged();

        public void BeginUpdate() => Table.SuspendLayout();

        public void EndUpdate()
        {
            Table.ResumeLayout();
            RefreshDataSource();
        }

        public void BeginInit() { }

        public void EndInit() => ForceInitialize();

        public sealed class ViewRepositoryCollection : Collection<BaseView>
        {
            public void AddRange(BaseView[] views)
            {
                foreach (var v in views) if (!Contains(v)) Add(v);
            }
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public partial class OptionsColumn
    {
        internal Action Changed;
        private bool allowEdit = true, readOnly, fixedWidth, allowFocus = true;
        private DefaultBoolean allowSort = DefaultBoolean.Default;

        public bool AllowEdit { get { return allowEdit; } set { allowEdit = value; Changed?.Invoke(); } }
        public bool ReadOnly { get { return readOnly; } set { readOnly = value; Changed?.Invoke(); } }
        public bool FixedWidth { get { return fixedWidth; } set { fixedWidth = value; Changed?.Invoke(); } }
        public DefaultBoolean AllowSort { get { return allowSort; } set { allowSort = value; Changed?.Invoke(); } }
        /// <summary>
        /// Raises Changed but is read nowhere, so the column can still take the current cell. In
        /// DevExpress, false keeps focus off the column's cells.
        /// </summary>
        public bool AllowFocus { get { return allowFocus; } set { allowFocus = value; Changed?.Invoke(); } }
        /// <summary>
        /// These three are stored only: the table lets the user resize and drag every column, and
        /// it always shows the header text. In DevExpress, false stops resizing, stops moving or
        /// hides the caption.
        /// </summary>
        public bool AllowSize { get; set; } = true;
        public bool AllowMove { get; set; } = true;
        public bool ShowCaption { get; set; } = true;
    }

    public partial class OptionsColumnFilter
    {
        public bool AllowFilter { get; set; } = true;
        public bool AllowAutoFilter { get; set; } = true;
    }

    /// <summary>Total shown in the footer under a column (Sum, Count, Average, Min, Max) with a format such as "{0:n2}".</summary>
    public partial class GridColumnSummaryItem
    {
        public GridColumnSummaryItem() { }

        public GridColumnSummaryItem(SummaryItemType summaryType, string fieldName, string displayFormat)
        {
            SummaryType = summaryType;
            FieldName = fieldName;
            DisplayFormat = displayFormat;
        }

        internal Action Changed;
        private SummaryItemType summaryType = SummaryItemType.None;

        public SummaryItemType SummaryType { get { return summaryType; } set { summaryType = value; Changed?.Invoke(); } }
        public string FieldName { get; set; }
        public string DisplayFormat { get; set; }
        public object Tag { get; set; }
        public object SummaryValue { get; internal set; }

        public string SummaryText
        {
            get
            {
                if (SummaryType == SummaryItemType.None || SummaryValue == null) return string.Empty;
                var format = string.IsNullOrEmpty(DisplayFormat) ? "{0}" : DisplayFormat;
                try { return string.Format(CultureInfo.CurrentCulture, format.Contains("{") ? format : "{0:" + format + "}", SummaryValue); }
                catch (FormatException) { return Convert.ToString(SummaryValue, CultureInfo.CurrentCulture); }
            }
        }
    }

    /// <summary>A column of a GridView: a field of the data source (or an unbound value), its caption, format and editor.</summary>
    public partial class GridColumn
    {
        private string fieldName = string.Empty, caption;
        private int visibleIndex = -1, width = 75;
        private RepositoryItem columnEdit;
        private ColumnSortOrder sortOrder;

        public GridColumn()
        {
            OptionsColumn.Changed = OnChanged;
            AppearanceCell.Changed += (s, e) => View?.InvalidateTable();
            DisplayFormat.Changed += (s, e) => View?.InvalidateTable();
            SummaryItem.Changed = () => View?.RefreshFooter();
        }

        public GridView View { get; internal set; }
        public string Name { get; set; } = string.Empty;
        public object Tag { get; set; }
        public int MinWidth { get; set; } = 20;
        public int AbsoluteIndex => View == null ? -1 : View.Columns.IndexOf(this);
        /// <summary>
        /// Stored only: this stub never groups rows by it, and IsGroupRow is always false.
        /// DevExpress groups the view by each column whose GroupIndex is zero or more.
        /// </summary>
        public int GroupIndex { get; set; } = -1;
        /// <summary>
        /// Stored only: the header cells get no tool tip from it here. DevExpress shows it when the
        /// pointer rests on the column header.
        /// </summary>
        public string ToolTip { get; set; }
        /// <summary>
        /// Stored only: no expression is evaluated here, so an unbound column's values come only
        /// from CustomUnboundColumnData or from earlier sets. DevExpress computes the column's
        /// values from this expression.
        /// </summary>
        public string UnboundExpression { get; set; }
        public Type UnboundDataType { get; set; }
        public UnboundColumnType UnboundType { get; set; }
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
        public OptionsColumnFilter OptionsFilter { get; } = new OptionsColumnFilter();
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();
        public GridColumnSummaryItem SummaryItem { get; } = new GridColumnSummaryItem();

        public string FieldName
        {
            get { return fieldName; }
            set { fieldName = value ?? string.Empty; OnChanged(); }
        }

        public string Caption
        {
            get { return caption ?? fieldName; }
            set { caption = value; OnChanged(); }
        }

        public string GetCaption() => Caption;

        public bool Visible
        {
            get { return visibleIndex >= 0; }
            set
            {
                if (value == Visible) return;
                VisibleIndex = value ? (View == null ? 0 : View.Columns.Count(c => c.Visible)) : -1;
            }
        }

        public int VisibleIndex
        {
            get { return visibleIndex; }
            set { visibleIndex = value < 0 ? -1 : value; OnChanged(); }
        }

        public int Width
        {
            get { return width; }
            set { width = value; OnChanged(); }
        }

        public RepositoryItem ColumnEdit
        {
            get { return columnEdit; }
            set { columnEdit = value; OnChanged(); }
        }

        public ColumnSortOrder SortOrder
        {
            get { return sortOrder; }
            set { sortOrder = value; View?.ApplyRows(); }
        }

        public int SortIndex { get; set; } = -1;

        /// <summary>Value type of the column: the unbound type, else the data source property's type.</summary>
        public Type ColumnType
        {
            get
            {
                switch (UnboundType)
                {
                    case UnboundColumnType.Integer: return typeof(int);
                    case UnboundColumnType.Decimal: return typeof(decimal);
                    case UnboundColumnType.DateTime: return typeof(DateTime);
                    case UnboundColumnType.String: return typeof(string);
                    case UnboundColumnType.Boolean: return typeof(bool);
                    case UnboundColumnType.Object: return UnboundDataType ?? typeof(object);
                }
                return View?.GetProperty(this)?.PropertyType ?? UnboundDataType ?? typeof(object);
            }
        }

        public bool IsUnbound => UnboundType != UnboundColumnType.Bound || (View != null && View.GetProperty(this) == null);

        private void OnChanged() => View?.LayoutChanged();

        public override string ToString() => Caption;
    }

    public partial class GridColumnCollection : Collection<GridColumn>
    {
        private readonly GridView view;

        internal GridColumnCollection(GridView view)
        {
            this.view = view;
        }

        /// <summary>The column showing a field (or named so), or null.</summary>
        public GridColumn this[string fieldName] => ColumnByFieldName(fieldName) ?? ColumnByName(fieldName);

        public GridColumn ColumnByFieldName(string fieldName) =>
            this.FirstOrDefault(c => string.Equals(c.FieldName, fieldName, StringComparison.OrdinalIgnoreCase));

        public GridColumn ColumnByName(string name) =>
            this.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.Ordinal));

        public GridColumn AddField(string fieldName)
        {
            var column = new GridColumn { FieldName = fieldName, Name = "col" + fieldName };
            Add(column);
            return column;
        }

        public GridColumn AddVisible(string fieldName)
        {
            var column = AddField(fieldName);
            column.Visible = true;
            return column;
        }

        public GridColumn AddVisible(string fieldName, string caption)
        {
            var column = AddVisible(fieldName);
            column.Caption = caption;
            return column;
        }

        public void AddRange(GridColumn[] columns)
        {
            foreach (var c in columns) Add(c);
        }

        protected override void InsertItem(int index, GridColumn item)
        {
            item.View = view;
            base.InsertItem(index, item);
            view.LayoutChanged();
        }

        protected override void RemoveItem(int index)
        {
            this[index].View = null;
            base.RemoveItem(index);
            view.LayoutChanged();
        }

        protected override void ClearItems()
        {
            foreach (var c in this) c.View = null;
            base.ClearItems();
            view.LayoutChanged();
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    /// <summary>A view of a grid's data (GridView is the one the program uses).</summary>
    public abstract partial class BaseView : Component, ISupportInitialize
    {
        public string Name { get; set; } = string.Empty;

        public GridControl GridControl
        {
            get { return Grid; }
            set
            {
                if (value == null) return;
                if (value.MainViewOrNull == null) value.MainView = this;
                else Attach(value);
            }
        }

        protected GridControl Grid { get; private set; }

        internal virtual void Attach(GridControl grid)
        {
            Grid = grid;
        }

        public virtual void BeginInit() { }

        public virtual void EndInit() { }

        public abstract void RefreshData();
    }

    public partial class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
        {
            PrevFocusedRowHandle = prevFocusedRowHandle;
            FocusedRowHandle = focusedRowHandle;
        }

        public int PrevFocusedRowHandle { get; }
        public int FocusedRowHandle { get; }
    }

    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    public partial class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(int rowHandle, GridColumn column, object value)
        {
            RowHandle = rowHandle;
            Column = column;
            Value = value;
        }

        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object Value { get; }
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public partial class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public GridColumn Column { get; internal set; }
        public object Value { get; internal set; }
        public string DisplayText { get; set; }
        public int ListSourceRowIndex { get; internal set; }
        public int RowHandle { get; internal set; }
        public bool IsForGroupRow => false;
    }

    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);

    public partial class CustomColumnDataEventArgs : EventArgs
    {
        public GridColumn Column { get; internal set; }
        public int ListSourceRowIndex { get; internal set; }
        public object Row { get; internal set; }
        public bool IsGetData { get; internal set; }
        public bool IsSetData => !IsGetData;
        public object Value { get; set; }
    }

    public delegate void CustomColumnDataEventHandler(object sender, CustomColumnDataEventArgs e);
}

namespace DevExpress.Data
{
    public partial class RowDeletedEventArgs : EventArgs
    {
        public RowDeletedEventArgs(int rowHandle, object row)
        {
            RowHandle = rowHandle;
            Row = row;
        }

        public int RowHandle { get; }
        public object Row { get; }
    }

    public delegate void RowDeletedEventHandler(object sender, RowDeletedEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public partial class GridHitInfo
    {
        public int RowHandle { get; internal set; } = GridControl.InvalidRowHandle;
        public GridColumn Column { get; internal set; }
        public bool InRow { get; internal set; }
        public bool InRowCell { get; internal set; }
        public bool InColumn { get; internal set; }
        public bool InColumnPanel => InColumn;
        public bool InDataRow => InRow;
        public Point HitPoint { get; internal set; }
        public bool IsValid => true;
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum NewItemRowPosition { None, Top, Bottom }

    public enum GridMultiSelectMode { RowSelect, CellSelect, CheckBoxRowSelect }

    /// <summary>Options of a view; a change is applied to the grid at once.</summary>
    public abstract partial class ViewOptionsBase
    {
        internal Action Changed;

        protected void Set<T>(ref T field, T value)
        {
            field = value;
            Changed?.Invoke();
        }
    }

    public partial class GridOptionsView : ViewOptionsBase
    {
        private bool showGroupPanel = true, columnAutoWidth = true, showAutoFilterRow, showIndicator = true, showFooter, showColumnHeaders = true, rowAutoHeight, enableAppearanceEvenRow;
        private NewItemRowPosition newItemRowPosition;

        /// <summary>
        /// Stored only: no group panel is drawn here. DevExpress shows the panel for dragging
        /// column headers to group by above the headers while this is true.
        /// </summary>
        public bool ShowGroupPanel { get { return showGroupPanel; } set { Set(ref showGroupPanel, value); } }
        public bool ColumnAutoWidth { get { return columnAutoWidth; } set { Set(ref columnAutoWidth, value); } }
        public bool ShowAutoFilterRow { get { return showAutoFilterRow; } set { Set(ref showAutoFilterRow, value); } }
        public bool ShowIndicator { get { return showIndicator; } set { Set(ref showIndicator, value); } }
        public bool ShowFooter { get { return showFooter; } set { Set(ref showFooter, value); } }
        public bool ShowColumnHeaders { get { return showColumnHeaders; } set { Set(ref showColumnHeaders, value); } }
        public bool RowAutoHeight { get { return rowAutoHeight; } set { Set(ref rowAutoHeight, value); } }
        /// <summary>
        /// Read nowhere here, so even rows keep the normal colors. DevExpress paints them with the
        /// view's even-row appearance while this is true.
        /// </summary>
        public bool EnableAppearanceEvenRow { get { return enableAppearanceEvenRow; } set { Set(ref enableAppearanceEvenRow, value); } }
        public NewItemRowPosition NewItemRowPosition { get { return newItemRowPosition; } set { Set(ref newItemRowPosition, value); } }
        public DefaultBoolean ColumnHeaderAutoHeight { get; set; } = DefaultBoolean.Default;
        /// <summary>
        /// These two are stored only: the table always draws its cell borders. In DevExpress, false
        /// hides the horizontal or vertical grid lines.
        /// </summary>
        public bool ShowHorizontalLines { get; set; } = true;
        public bool ShowVerticalLines { get; set; } = true;
    }

    public partial class GridOptionsBehavior : ViewOptionsBase
    {
        private bool editable = true, readOnly;

        public bool Editable { get { return editable; } set { Set(ref editable, value); } }
        public bool ReadOnly { get { return readOnly; } set { Set(ref readOnly, value); } }
        public DefaultBoolean AllowAddRows { get; set; } = DefaultBoolean.Default;
        public DefaultBoolean AllowDeleteRows { get; set; } = DefaultBoolean.Default;
        public bool AutoPopulateColumns { get; set; } = true;
        public bool AutoSelectAllInEditor { get; set; } = true;
        /// <summary>
        /// Stored only: the table starts editing on a keystroke or F2 (its EditMode) whatever this
        /// holds. In DevExpress, this picks the mouse action that opens a cell's editor.
        /// </summary>
        public DevExpress.Utils.EditorShowMode EditorShowMode { get; set; }
    }

    public partial class GridOptionsSelection : ViewOptionsBase
    {
        private bool multiSelect;

        public bool MultiSelect { get { return multiSelect; } set { Set(ref multiSelect, value); } }
        /// <summary>
        /// Stored only: the table selects whole rows whatever mode is set, and it has no check box
        /// column. In DevExpress, CellSelect selects single cells and CheckBoxRowSelect adds a
        /// column of check boxes, sized by CheckBoxSelectorColumnWidth.
        /// </summary>
        public GridMultiSelectMode MultiSelectMode { get; set; }
        /// <summary>
        /// These two are stored only: the table's selection colors still mark the focused row and
        /// cell. In DevExpress, false paints them like other rows.
        /// </summary>
        public bool EnableAppearanceFocusedRow { get; set; } = true;
        public bool EnableAppearanceFocusedCell { get; set; } = true;
        public int CheckBoxSelectorColumnWidth { get; set; }
    }

    public partial class ColumnViewOptionsFind : ViewOptionsBase
    {
        private bool alwaysVisible;

        public bool AlwaysVisible { get { return alwaysVisible; } set { Set(ref alwaysVisible, value); } }
        public bool AllowFindPanel { get; set; } = true;
        /// <summary>
        /// These three are stored only: the find panel here is a bare text box with no Find or
        /// Clear button and no prompt text. DevExpress shows these by these settings.
        /// </summary>
        public bool ShowFindButton { get; set; } = true;
        public bool ShowClearButton { get; set; } = true;
        public string FindNullPrompt { get; set; } = string.Empty;
    }

    public partial class GridOptionsCustomization : ViewOptionsBase
    {
        public bool AllowGroup { get; set; } = true;
        public bool AllowFilter { get; set; } = true;
        public bool AllowSort { get; set; } = true;
        /// <summary>
        /// These two are stored only: the table lets the user move and resize columns whatever they
        /// hold. In DevExpress, false stops column moving or resizing.
        /// </summary>
        public bool AllowColumnMoving { get; set; } = true;
        public bool AllowColumnResizing { get; set; } = true;
        public bool AllowQuickHideColumns { get; set; } = true;
    }

    public partial class RowCellStyleEventArgs : EventArgs
    {
        public int RowHandle { get; internal set; }
        public GridColumn Column { get; internal set; }
        public object CellValue { get; internal set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    public delegate void RowCellStyleEventHandler(object sender, RowCellStyleEventArgs e);

    public partial class RowStyleEventArgs : EventArgs
    {
        public int RowHandle { get; internal set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public bool HighPriority { get; set; }
    }

    public delegate void RowStyleEventHandler(object sender, RowStyleEventArgs e);

    /// <summary>
    /// Tabular view of the grid's data source. Row handles are positions in the shown (found and sorted) rows; the data
    /// source's own index of a row is its list-source index.
    /// </summary>
    public partial class GridView : BaseView
    {
        private IList list = new object[0];
        private PropertyDescriptorCollection properties = PropertyDescriptorCollection.Empty;
        private readonly List<int> rows = new List<int>();
        private readonly Dictionary<Tuple<int, GridColumn>, object> unboundValues = new Dictionary<Tuple<int, GridColumn>, object>();
        private List<GridColumn> shown = new List<GridColumn>();
        private IBindingList boundList;
        private int focusedRowHandle = GridControl.InvalidRowHandle;
        private string findFilterText = string.Empty;
        private bool tableWired, building;
        private int updating;

        public GridView()
        {
            Columns = new GridColumnCollection(this);
            OptionsView.Changed = ApplyOptions;
            OptionsBehavior.Changed = ApplyOptions;
            OptionsSelection.Changed = ApplyOptions;
            OptionsFind.Changed = ApplyOptions;
        }

        public GridView(GridControl grid) : this()
        {
            GridControl = grid;
        }

        public event FocusedRowChangedEventHandler FocusedRowChanged;
        public event CellValueChangedEventHandler CellValueChanged;
        public event CellValueChangedEventHandler CellValueChanging;
        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;
        public event CustomColumnDataEventHandler CustomUnboundColumnData;
        public event RowCellStyleEventHandler RowCellStyle;
        public event RowStyleEventHandler RowStyle;
        public event RowDeletedEventHandler RowDeleted;
        public event EventHandler DoubleClick;
        public event EventHandler Click;
        public event KeyEventHandler KeyDown;
        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseUp;
        public event CancelEventHandler ShowingEditor;
        public event EventHandler ShownEditor;
        public event EventHandler HiddenEditor;

        public GridColumnCollection Columns { get; }
        public GridOptionsView OptionsView { get; } = new GridOptionsView();
        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();
        public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();
        public ColumnViewOptionsFind OptionsFind { get; } = new ColumnViewOptionsFind();
        public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();

        private DataGridView Table => Grid?.Table;

        /// <summary>Rows shown (after find filter); the same as DataRowCount here (no grouping).</summary>
        public int RowCount => rows.Count;

        public int DataRowCount => rows.Count;

        public int SelectedRowsCount => GetSelectedRows().Length;

        public int RowHeight
        {
            get { return Table?.RowTemplate.Height ?? 20; }
            set { if (Table != null && value > 0) Table.RowTemplate.Height = value; }
        }

        public string FindFilterText => findFilterText;

        internal override void Attach(GridControl grid)
        {
            base.Attach(grid);
            if (grid.MainViewOrNull != this) return;
            if (!tableWired)
            {
                tableWired = true;
                WireTable();
            }
            OnDataSourceChanged();
        }

        // ---- data ----

        internal void OnDataSourceChanged()
        {
            if (boundList != null) boundList.ListChanged -= BoundListChanged;
            boundList = null;
            var source = Grid?.DataSource;
            object resolved = source == null ? null : ListBindingHelper.GetList(source, Grid.DataMember);
            if (resolved is IList l)
            {
                list = l;
            }
            else if (resolved is IEnumerable e)
            {
                list = e.Cast<object>().ToList();
            }
            else
            {
                list = resolved == null ? new object[0] : new[] { resolved };
            }
            properties = ListBindingHelper.GetListItemProperties(list);
            if (properties.Count == 0 && list.Count > 0 && list[0] != null) properties = TypeDescriptor.GetProperties(list[0]);
            boundList = list as IBindingList;
            if (boundList != null) boundList.ListChanged += BoundListChanged;
            unboundValues.Clear();
            if (Columns.Count == 0 && OptionsBehavior.AutoPopulateColumns && properties.Count > 0) PopulateColumns();
            else LayoutChanged();
        }

        private void BoundListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                var handle = GetRowHandle(e.NewIndex);
                if (handle >= 0) RefreshRow(handle);
            }
            else if (!building)
            {
                RefreshData();
            }
        }

        internal PropertyDescriptor GetProperty(GridColumn column) =>
            string.IsNullOrEmpty(column.FieldName) ? null : properties.Find(column.FieldName, true);

        public override void RefreshData()
        {
            var focusedListIndex = IsDataRow(focusedRowHandle) ? rows[focusedRowHandle] : -1;
            ApplyRows();
            var handle = focusedListIndex >= 0 ? GetRowHandle(focusedListIndex) : GridControl.InvalidRowHandle;
            if (handle < 0 && rows.Count > 0) handle = Math.Min(Math.Max(focusedRowHandle, 0), rows.Count - 1);
            FocusedRowHandle = handle;
        }

        /// <summary>Recomputes the shown rows: the find filter and the filter row, then the sort order.</summary>
        internal void ApplyRows()
        {
            rows.Clear();
            var words = findFilterText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < list.Count; i++)
            {
                if ((words.Length == 0 || words.All(w => MatchesFind(i, w))) && MatchesAutoFilter(i)) rows.Add(i);
            }
            // Only the first column in Columns with a sort order is used, and SortIndex is not
            // read. DevExpress sorts by every sorted column in SortIndex order. For example, with
            // two sorted columns, the earlier one in Columns alone decides the order here.
            var sortColumn = Columns.FirstOrDefault(c => c.SortOrder != ColumnSortOrder.None);
            if (sortColumn != null)
            {
                var keyed = rows.Select(i => new { i, key = GetListValue(i, sortColumn) }).ToList();
                var comparer = Comparer<object>.Create(CompareValues);
                keyed = sortColumn.SortOrder == ColumnSortOrder.Ascending
                    ? keyed.OrderBy(k => k.key, comparer).ToList()
                    : keyed.OrderByDescending(k => k.key, comparer).ToList();
                rows.Clear();
                rows.AddRange(keyed.Select(k => k.i));
            }
            if (Table != null && Table.ColumnCount > 0)
            {
                building = true;
                try
                {
                    Table.RowCount = rows.Count + NewItemRowCount;
                    Table.Invalidate();
                }
                finally
                {
                    building = false;
                }
            }
            UpdateFooter();
        }

        private static int CompareValues(object a, object b)
        {
            if (a == null || a == DBNull.Value) return b == null || b == DBNull.Value ? 0 : -1;
            if (b == null || b == DBNull.Value) return 1;
            if (a is IComparable ca && a.GetType() == b.GetType()) return ca.CompareTo(b);
            return string.Compare(Convert.ToString(a, CultureInfo.CurrentCulture), Convert.ToString(b, CultureInfo.CurrentCulture), StringComparison.CurrentCultureIgnoreCase);
        }

        private bool MatchesFind(int listIndex, string word)
        {
            foreach (var column in Columns.Where(c => c.Visible))
            {
                var text = GetDisplayText(listIndex, column, GetListValue(listIndex, column));
                if (text != null && text.IndexOf(word, StringComparison.CurrentCultureIgnoreCase) >= 0) return true;
            }
            return false;
        }

        /// <summary>Shows only the rows whose shown texts contain every word of the text (the find panel's search).</summary>
        public void ApplyFindFilter(string text)
        {
            findFilterText = text ?? string.Empty;
            if (Grid != null && Grid.FindBox.Text != findFilterText) Grid.FindBox.Text = findFilterText;
            RefreshData();
        }

        public void ShowFindPanel()
        {
            if (Grid != null) Grid.FindPanel.Visible = true;
        }

        public void HideFindPanel()
        {
            if (Grid != null && !OptionsFind.AlwaysVisible) Grid.FindPanel.Visible = false;
            ApplyFindFilter(string.Empty);
        }

        private object GetListValue(int listIndex, GridColumn column)
        {
            if (listIndex < 0 || listIndex >= list.Count) return null;
            var row = list[listIndex];
            var property = GetProperty(column);
            if (property != null && column.UnboundType == UnboundColumnType.Bound) return property.GetValue(row);
            var key = Tuple.Create(listIndex, column);
            unboundValues.TryGetValue(key, out var stored);
            var e = new CustomColumnDataEventArgs { Column = column, ListSourceRowIndex = listIndex, Row = row, IsGetData = true, Value = stored };
            CustomUnboundColumnData?.Invoke(this, e);
            return e.Value;
        }

        private void SetListValue(int listIndex, GridColumn column, object value)
        {
            var row = list[listIndex];
            var property = GetProperty(column);
            if (property != null && column.UnboundType == UnboundColumnType.Bound)
            {
                if (property.IsReadOnly) return;
                property.SetValue(row, ConvertTo(value, property.PropertyType, row is DataRowView));
                (row as IEditableObject)?.EndEdit();
                return;
            }
            unboundValues[Tuple.Create(listIndex, column)] = value;
            CustomUnboundColumnData?.Invoke(this, new CustomColumnDataEventArgs { Column = column, ListSourceRowIndex = listIndex, Row = row, IsGetData = false, Value = value });
        }

        private static object ConvertTo(object value, Type type, bool dbNull)
        {
            if (value == null || value == DBNull.Value || (value is string s && s.Length == 0 && type != typeof(string)))
                return dbNull ? DBNull.Value : null;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value)) return value;
            try
            {
                if (target.IsEnum) return Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target), CultureInfo.CurrentCulture));
                return Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
            }
            catch (Exception)
            {
                return TypeDescriptor.GetConverter(target).ConvertFrom(null, CultureInfo.CurrentCulture, value);
            }
        }

        private string GetDisplayText(int listIndex, GridColumn column, object value)
        {
            string text;
            if (column.ColumnEdit != null) text = column.ColumnEdit.GetDisplayText(value);
            else if (!column.DisplayFormat.IsEmpty || !string.IsNullOrEmpty(column.DisplayFormat.FormatString)) text = column.DisplayFormat.GetDisplayText(value);
            else text = value == null || value == DBNull.Value ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture);
            if (CustomColumnDisplayText == null) return text;
            var e = new CustomColumnDisplayTextEventArgs { Column = column, Value = value, DisplayText = text, ListSourceRowIndex = listIndex, RowHandle = GetRowHandle(listIndex) };
            CustomColumnDisplayText(this, e);
            return e.DisplayText;
        }

        // ---- rows and cells ----

        public bool IsDataRow(int rowHandle) => rowHandle >= 0 && rowHandle < rows.Count;

        public bool IsValidRowHandle(int rowHandle) => IsDataRow(rowHandle);

        public bool IsNewItemRow(int rowHandle) => rowHandle == GridControl.NewItemRowHandle;

        public bool IsGroupRow(int rowHandle) => false;

        public int GetRowHandle(int listSourceRowIndex) => rows.IndexOf(listSourceRowIndex) is int h && h >= 0 ? h : GridControl.InvalidRowHandle;

        public int GetDataSourceRowIndex(int rowHandle) => IsDataRow(rowHandle) ? rows[rowHandle] : -1;

        public int GetVisibleRowHandle(int rowVisibleIndex) => IsDataRow(rowVisibleIndex) ? rowVisibleIndex : GridControl.InvalidRowHandle;

        public object GetRow(int rowHandle) => IsDataRow(rowHandle) ? list[rows[rowHandle]] : null;

        public DataRow GetDataRow(int rowHandle) => (GetRow(rowHandle) as DataRowView)?.Row;

        public object GetFocusedRow() => GetRow(FocusedRowHandle);

        public DataRow GetFocusedDataRow() => GetDataRow(FocusedRowHandle);

        public object GetRowCellValue(int rowHandle, GridColumn column) =>
            column == null || !IsDataRow(rowHandle) ? null : GetListValue(rows[rowHandle], column);

        public object GetRowCellValue(int rowHandle, string fieldName) => GetRowCellValue(rowHandle, ColumnFor(fieldName));

        public string GetRowCellDisplayText(int rowHandle, GridColumn column) =>
            column == null || !IsDataRow(rowHandle) ? string.Empty : GetDisplayText(rows[rowHandle], column, GetRowCellValue(rowHandle, column));

        public string GetRowCellDisplayText(int rowHandle, string fieldName) => GetRowCellDisplayText(rowHandle, ColumnFor(fieldName));

        public object GetFocusedRowCellValue(GridColumn column) => GetRowCellValue(FocusedRowHandle, column);

        public object GetFocusedRowCellValue(string fieldName) => GetRowCellValue(FocusedRowHandle, fieldName);

        public void SetRowCellValue(int rowHandle, GridColumn column, object value)
        {
            if (column == null || !IsDataRow(rowHandle)) return;
            // Raised here with the new value before each SetRowCellValue, changes made by code
            // included. DevExpress raises CellValueChanging while the user changes a value in an
            // open editor.
            CellValueChanging?.Invoke(this, new CellValueChangedEventArgs(rowHandle, column, value));
            SetListValue(rows[rowHandle], column, value);
            RefreshRow(rowHandle);
            CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(rowHandle, column, value));
            UpdateFooter();
        }

        public void SetRowCellValue(int rowHandle, string fieldName, object value) => SetRowCellValue(rowHandle, ColumnFor(fieldName), value);

        public void SetFocusedRowCellValue(string fieldName, object value) => SetRowCellValue(FocusedRowHandle, fieldName, value);

        public void SetFocusedRowCellValue(GridColumn column, object value) => SetRowCellValue(FocusedRowHandle, column, value);

        /// <summary>The column of a field; a bound field without a column gets a hidden one.</summary>
        private GridColumn ColumnFor(string fieldName)
        {
            var column = Columns.ColumnByFieldName(fieldName);
            if (column == null && properties.Find(fieldName, true) != null)
            {
                column = new GridColumn { FieldName = fieldName, View = this };
            }
            return column;
        }

        public int LocateByValue(string fieldName, object value)
        {
            var column = ColumnFor(fieldName);
            for (var h = 0; h < rows.Count && column != null; h++)
            {
                if (RepositoryItemLookUpEditBase.ValuesEqual(GetRowCellValue(h, column), value)) return h;
            }
            return GridControl.InvalidRowHandle;
        }

        public void RefreshRow(int rowHandle)
        {
            if (Table != null && rowHandle >= 0 && rowHandle < Table.RowCount) Table.InvalidateRow(rowHandle);
        }

        public void DeleteRow(int rowHandle)
        {
            if (!IsDataRow(rowHandle)) return;
            var row = GetRow(rowHandle);
            building = true;
            try
            {
                if (row is DataRowView view) view.Delete();
                else if (!list.IsReadOnly && !list.IsFixedSize) list.RemoveAt(rows[rowHandle]);
                else return;
            }
            finally
            {
                building = false;
            }
            unboundValues.Clear();
            RowDeleted?.Invoke(this, new RowDeletedEventArgs(rowHandle, row));
            RefreshData();
        }

        public void DeleteSelectedRows()
        {
            foreach (var h in GetSelectedRows().OrderByDescending(h => h)) DeleteRow(h);
        }

        // ---- focus and selection ----

        public int FocusedRowHandle
        {
            get { return focusedRowHandle; }
            set
            {
                if (value == GridControl.NewItemRowHandle && NewItemRowShown) { FocusNewItemRow(); return; }
                var handle = IsDataRow(value) ? value : GridControl.InvalidRowHandle;
                if (Table != null && handle >= 0 && Table.ColumnCount > 0 && handle < Table.RowCount)
                {
                    var col = Table.CurrentCell?.ColumnIndex ?? FirstVisibleTableColumn();
                    if (col >= 0 && (Table.CurrentCell == null || Table.CurrentCell.RowIndex != handle))
                    {
                        try { Table.CurrentCell = Table[col, handle]; } catch (InvalidOperationException) { }
                    }
                    if (!OptionsSelection.MultiSelect)
                    {
                        Table.ClearSelection();
                        Table.Rows[handle].Selected = true;
                    }
                }
                else if (Table != null && handle < 0 && Table.CurrentCell != null && rows.Count == 0)
                {
                    try { Table.CurrentCell = null; } catch (InvalidOperationException) { }
                }
                SetFocused(handle);
            }
        }

        private int FirstVisibleTableColumn()
        {
            foreach (DataGridViewColumn c in Table.Columns) if (c.Visible) return c.Index;
            return -1;
        }

        private void SetFocused(int handle)
        {
            if (handle == focusedRowHandle) return;
            var previous = focusedRowHandle;
            focusedRowHandle = handle;
            FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(previous, handle));
        }

        public GridColumn FocusedColumn
        {
            get { return Table?.CurrentCell == null ? null : Table.Columns[Table.CurrentCell.ColumnIndex].Tag as GridColumn; }
            set
            {
                var index = shown.IndexOf(value);
                var row = focusedRowHandle == GridControl.NewItemRowHandle && NewItemRowShown ? rows.Count : focusedRowHandle;
                if (Table != null && index >= 0 && row >= 0 && row < Table.RowCount) Table.CurrentCell = Table[index, row];
            }
        }

        public int[] GetSelectedRows()
        {
            if (Table == null || !OptionsSelection.MultiSelect) return IsDataRow(focusedRowHandle) ? new[] { focusedRowHandle } : new int[0];
            return Table.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).Where(IsDataRow).OrderBy(h => h).ToArray();
        }

        public void SelectRow(int rowHandle)
        {
            if (Table != null && rowHandle >= 0 && rowHandle < Table.RowCount) Table.Rows[rowHandle].Selected = true;
        }

        public void UnselectRow(int rowHandle)
        {
            if (Table != null && rowHandle >= 0 && rowHandle < Table.RowCount) Table.Rows[rowHandle].Selected = false;
        }

        public void ClearSelection() => Table?.ClearSelection();

        public void SelectAll() => Table?.SelectAll();

        public bool IsRowSelected(int rowHandle) => GetSelectedRows().Contains(rowHandle);

        public void MakeRowVisible(int rowHandle)
        {
            if (Table != null && rowHandle >= 0 && rowHandle < Table.RowCount && !Table.Rows[rowHandle].Displayed)
                Table.FirstDisplayedScrollingRowIndex = rowHandle;
        }

        public void MoveFirst() => FocusedRowHandle = 0;

        public void MoveLast() => FocusedRowHandle = rows.Count - 1;

        public void MoveNext() => FocusedRowHandle = Math.Min(rows.Count - 1, focusedRowHandle + 1);

        public void MovePrev() => FocusedRowHandle = Math.Max(0, focusedRowHandle - 1);

        // ---- editing ----

        public bool IsEditing => Table != null && Table.IsCurrentCellInEditMode;

        public void ShowEditor() => Table?.BeginEdit(true);

        public void HideEditor() => Table?.CancelEdit();

        public void CloseEditor()
        {
            if (!pushing) Table?.EndEdit();
        }

        public bool PostEditor() => Table == null || Table.CommitEdit(DataGridViewDataErrorContexts.Commit);

        public bool UpdateCurrentRow()
        {
            if (!pushing) Table?.EndEdit();
            // Always returns true here, with no row validation. DevExpress's UpdateCurrentRow
            // returns false when the row fails validation.
            return true;
        }

        // ---- layout ----

        public void PopulateColumns()
        {
            building = true;
            try
            {
                Columns.Clear();
                var index = 0;
                foreach (PropertyDescriptor p in properties)
                {
                    if (!p.IsBrowsable) continue;
                    var column = new GridColumn { FieldName = p.Name, Caption = p.DisplayName, Name = "col" + p.Name };
                    Columns.Add(column);
                    column.VisibleIndex = index++;
                }
            }
            finally
            {
                building = false;
            }
            LayoutChanged();
        }

        public void BestFitColumns()
        {
            if (Table != null && !OptionsView.ColumnAutoWidth) Table.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
        }

        /// <summary>
        /// Both are empty in this stub, because it shows no group rows. In DevExpress they expand
        /// or collapse every group row.
        /// </summary>
        public void ExpandAllGroups() { }

        public void CollapseAllGroups() { }

        public void BeginUpdate() => updating++;

        public void EndUpdate()
        {
            updating = Math.Max(0, updating - 1);
            if (updating == 0) LayoutChanged();
        }

        public void BeginDataUpdate() => BeginUpdate();

        public void EndDataUpdate() => EndUpdate();

        public override void EndInit() => LayoutChanged();

        internal void InvalidateTable() => Table?.Invalidate();

        /// <summary>Rebuilds the grid's columns from the view's visible columns and shows the rows.</summary>
        public void LayoutChanged()
        {
            if (Table == null || building || updating > 0) return;
            building = true;
            try
            {
                Table.CancelEdit();
                Table.RowCount = 0;
                Table.Columns.Clear();
                shown = Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();
                foreach (var column in shown)
                {
                    Table.Columns.Add(CreateTableColumn(column));
                }
            }
            finally
            {
                building = false;
            }
            ApplyOptions();
            RefreshData();
        }

        private DataGridViewColumn CreateTableColumn(GridColumn column)
        {
            var edit = column.ColumnEdit;
            var c = edit != null ? edit.CreateGridColumn() : ColumnType(column) == typeof(bool) ? new DataGridViewCheckBoxColumn() : (DataGridViewColumn)new DataGridViewTextBoxColumn();
            c.Name = string.IsNullOrEmpty(column.Name) ? column.FieldName : column.Name;
            c.HeaderText = column.Caption;
            c.Tag = column;
            c.MinimumWidth = Math.Max(2, column.MinWidth);
            c.Width = Math.Max(c.MinimumWidth, column.Width);
            c.FillWeight = Math.Max(1, column.Width);
            c.SortMode = column.OptionsColumn.AllowSort != DefaultBoolean.False ? DataGridViewColumnSortMode.Programmatic : DataGridViewColumnSortMode.NotSortable;
            if (c is DataGridViewTextBoxColumn)
            {
                var type = Nullable.GetUnderlyingType(column.ColumnType) ?? column.ColumnType;
                c.ValueType = type == typeof(object) ? typeof(string) : type;
            }
            column.AppearanceCell.ApplyTo(c.DefaultCellStyle);
            if (column.AppearanceCell.TextOptions.HAlignment == HorzAlignment.Default && IsNumber(column.ColumnType))
                c.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            column.AppearanceHeader.ApplyTo(c.HeaderCell.Style);
            if (c.SortMode != DataGridViewColumnSortMode.NotSortable && column.SortOrder != ColumnSortOrder.None)
                c.HeaderCell.SortGlyphDirection = column.SortOrder == ColumnSortOrder.Ascending ? SortOrder.Ascending : SortOrder.Descending;
            return c;
        }

        private static Type ColumnType(GridColumn column) => Nullable.GetUnderlyingType(column.ColumnType) ?? column.ColumnType;

        private static bool IsNumber(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type == typeof(decimal) || type == typeof(double) || type == typeof(float) || type == typeof(int) || type == typeof(long) || type == typeof(short);
        }

        private bool IsEditable(GridColumn column)
        {
            return OptionsBehavior.Editable && !OptionsBehavior.ReadOnly && column.OptionsColumn.AllowEdit && !column.OptionsColumn.ReadOnly
                && !(column.ColumnEdit?.ReadOnly ?? false);
        }

        private void ApplyOptions()
        {
            if (Table == null) return;
            Table.MultiSelect = OptionsSelection.MultiSelect;
            Table.RowHeadersVisible = OptionsView.ShowIndicator;
            Table.ColumnHeadersVisible = OptionsView.ShowColumnHeaders;
            Table.AutoSizeRowsMode = OptionsView.RowAutoHeight ? DataGridViewAutoSizeRowsMode.AllCells : DataGridViewAutoSizeRowsMode.None;
            Table.ReadOnly = false;
            foreach (DataGridViewColumn c in Table.Columns)
            {
                var column = (GridColumn)c.Tag;
                c.ReadOnly = !IsEditable(column);
                c.AutoSizeMode = OptionsView.ColumnAutoWidth && !column.OptionsColumn.FixedWidth ? DataGridViewAutoSizeColumnMode.Fill : DataGridViewAutoSizeColumnMode.None;
            }
            Grid.FindPanel.Visible = OptionsFind.AlwaysVisible || findFilterText.Length > 0;
            ApplyAutoFilterRow();
            Grid.Footer.Visible = OptionsView.ShowFooter;
            if (Table.ColumnCount > 0 && Table.RowCount != rows.Count + NewItemRowCount) ApplyRows();
            UpdateFooter();
        }

        // ---- the DataGridView ----

        private void WireTable()
        {
            var t = Table;
            t.CellValueNeeded += (s, e) =>
            {
                if (e.ColumnIndex < shown.Count) e.Value = GetRowCellValue(e.RowIndex, shown[e.ColumnIndex]);
            };
            t.CellValuePushed += (s, e) => PushValue(e);
            t.CellFormatting += FormatCell;
            t.CurrentCellChanged += (s, e) =>
            {
                if (!building && t.CurrentCell != null) SetFocused(HandleOfTableRow(t.CurrentCell.RowIndex));
            };
            t.CurrentCellDirtyStateChanged += (s, e) =>
            {
                if (t.CurrentCell is DataGridViewCheckBoxCell || t.CurrentCell is DataGridViewComboBoxCell) t.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            t.CellBeginEdit += (s, e) =>
            {
                var cancel = new CancelEventArgs();
                ShowingEditor?.Invoke(this, cancel);
                e.Cancel = cancel.Cancel;
            };
            t.EditingControlShowing += (s, e) => ShownEditor?.Invoke(this, EventArgs.Empty);
            t.CellEndEdit += (s, e) => HiddenEditor?.Invoke(this, EventArgs.Empty);
            t.ColumnHeaderMouseClick += (s, e) =>
            {
                if (e.Button != MouseButtons.Left || e.ColumnIndex >= shown.Count) return;
                var column = shown[e.ColumnIndex];
                if (column.OptionsColumn.AllowSort == DefaultBoolean.False || !OptionsCustomization.AllowSort) return;
                var order = column.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
                foreach (var other in Columns) if (other != column) other.SortOrder = ColumnSortOrder.None;
                column.SortOrder = order;
                foreach (DataGridViewColumn c in t.Columns) c.HeaderCell.SortGlyphDirection = SortOrder.None;
                t.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection = order == ColumnSortOrder.Ascending ? SortOrder.Ascending : SortOrder.Descending;
                RefreshData();
            };
            t.DoubleClick += (s, e) => DoubleClick?.Invoke(this, new MouseEventArgs(MouseButtons.Left, 2, Grid.PointToClient(Control.MousePosition).X, Grid.PointToClient(Control.MousePosition).Y, 0));
            t.Click += (s, e) => Click?.Invoke(this, e);
            t.KeyDown += (s, e) => KeyDown?.Invoke(this, e);
            t.MouseDown += (s, e) => MouseDown?.Invoke(this, Translate(e));
            t.MouseUp += (s, e) => MouseUp?.Invoke(this, Translate(e));
            t.ColumnWidthChanged += (s, e) => Grid.Footer.Invalidate();
            t.Scroll += (s, e) => Grid.Footer.Invalidate();
            Grid.Footer.Paint += PaintFooter;
            // Filters at every keystroke. DevExpress's find panel by default waits a moment after
            // typing (FindDelay) before it filters.
            Grid.FindBox.TextChanged += (s, e) => { if (Grid.FindBox.Text != findFilterText) ApplyFindFilter(Grid.FindBox.Text); };
            WireInPlaceEditors(t);
        }

        private MouseEventArgs Translate(MouseEventArgs e)
        {
            var p = Grid.PointToClient(Table.PointToScreen(e.Location));
            return new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta);
        }

        private void FormatCell(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex >= shown.Count || !IsDataRow(e.RowIndex)) return;
            var column = shown[e.ColumnIndex];
            var cell = Table.Columns[e.ColumnIndex];
            if (!(cell is DataGridViewCheckBoxColumn))
            {
                e.Value = GetDisplayText(rows[e.RowIndex], column, e.Value);
                e.FormattingApplied = true;
            }
            if (RowStyle != null)
            {
                var rowArgs = new RowStyleEventArgs { RowHandle = e.RowIndex };
                RowStyle(this, rowArgs);
                rowArgs.Appearance.ApplyTo(e.CellStyle);
            }
            if (RowCellStyle != null)
            {
                var args = new RowCellStyleEventArgs { RowHandle = e.RowIndex, Column = column, CellValue = GetRowCellValue(e.RowIndex, column) };
                RowCellStyle(this, args);
                args.Appearance.ApplyTo(e.CellStyle);
                if (!args.Appearance.ForeColor.IsEmpty) e.CellStyle.SelectionForeColor = args.Appearance.ForeColor;
            }
        }

        /// <summary>Where a point of the grid control lies: which row and column.</summary>
        public GridHitInfo CalcHitInfo(Point point)
        {
            var info = new GridHitInfo { HitPoint = point };
            if (Table == null) return info;
            var p = Table.PointToClient(Grid.PointToScreen(point));
            var hit = Table.HitTest(p.X, p.Y);
            if (hit.ColumnIndex >= 0 && hit.ColumnIndex < shown.Count) info.Column = shown[hit.ColumnIndex];
            if (hit.Type == DataGridViewHitTestType.ColumnHeader) info.InColumn = true;
            if (hit.RowIndex >= 0 && IsDataRow(hit.RowIndex))
            {
                info.RowHandle = hit.RowIndex;
                info.InRow = true;
                info.InRowCell = hit.Type == DataGridViewHitTestType.Cell;
            }
            return info;
        }

        public GridHitInfo CalcHitInfo(int x, int y) => CalcHitInfo(new Point(x, y));

        // ---- summaries ----

        private void UpdateFooter()
        {
            foreach (var column in Columns)
            {
                var item = column.SummaryItem;
                if (item.SummaryType == SummaryItemType.None) continue;
                var source = string.IsNullOrEmpty(item.FieldName) ? column : ColumnFor(item.FieldName) ?? column;
                item.SummaryValue = Summarize(item.SummaryType, source);
            }
            Grid?.Footer.Invalidate();
        }

        private object Summarize(SummaryItemType type, GridColumn column)
        {
            if (type == SummaryItemType.Count) return rows.Count;
            // Min and Max here see only values that convert to decimal, so a date column gives
            // null. DevExpress takes the least and greatest of any comparable values, such as
            // dates.
            var values = new List<decimal>();
            foreach (var i in rows)
            {
                var v = GetListValue(i, column);
                if (v == null || v == DBNull.Value) continue;
                try { values.Add(Convert.ToDecimal(v, CultureInfo.CurrentCulture)); } catch (Exception) { }
            }
            switch (type)
            {
                case SummaryItemType.Sum: return values.Sum();
                case SummaryItemType.Average: return values.Count == 0 ? 0m : values.Average();
                case SummaryItemType.Min: return values.Count == 0 ? (object)null : values.Min();
                case SummaryItemType.Max: return values.Count == 0 ? (object)null : values.Max();
                default: return null;
            }
        }

        private void PaintFooter(object sender, PaintEventArgs e)
        {
            for (var i = 0; i < shown.Count && i < Table.ColumnCount; i++)
            {
                var text = shown[i].SummaryItem.SummaryText;
                if (text.Length == 0) continue;
                var r = Table.GetColumnDisplayRectangle(i, false);
                if (r.Width <= 0) continue;
                var width = Math.Max(r.Width - 4, TextRenderer.MeasureText(text, Table.Font).Width + 4);
                var bounds = new Rectangle(Math.Max(0, r.Right - 4 - width) + Table.Left, 2, width, Grid.Footer.Height - 4);
                TextRenderer.DrawText(e.Graphics, text, Table.Font, bounds, SystemColors.ControlText, TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }
    }
}
