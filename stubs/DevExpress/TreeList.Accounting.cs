// Part of the DevExpress stand-in (stubs/DevExpress): the tree list the chart of accounts shows. TreeList
// hosts a DataGridView: the data source's rows as nodes (KeyFieldName / ParentFieldName), shown in tree order in the
// columns the code defines, the first column indented by level with a +/- glyph that expands or collapses the node
// (a click on the glyph); the focused node, its values, ExpandAll / CollapseAll, and the control's key and double-click
// events. No DevExpress code is used.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList.Columns
{
    /// <summary>A column of a TreeList: a field of the data source, its caption, width and place.</summary>
    public partial class TreeListColumn
    {
        public string FieldName { get; set; } = string.Empty;
        public string Caption { get; set; }
        public int Width { get; set; } = 75;
        public int VisibleIndex { get; set; } = -1;
        /// <summary>
        /// In this stub Visible has no setter and only reflects VisibleIndex, so a column is hidden
        /// by setting VisibleIndex to -1. The DevExpress column's Visible property can also be
        /// assigned.
        /// </summary>
        public bool Visible => VisibleIndex >= 0;

        public string GetCaption() => Caption ?? FieldName;

        public override string ToString() => GetCaption();
    }

    public partial class TreeListColumnCollection : Collection<TreeListColumn>
    {
        private readonly TreeList tree;

        internal TreeListColumnCollection(TreeList tree)
        {
            this.tree = tree;
        }

        public TreeListColumn this[string fieldName] =>
            this.FirstOrDefault(c => string.Equals(c.FieldName, fieldName, StringComparison.OrdinalIgnoreCase));

        protected override void InsertItem(int index, TreeListColumn item)
        {
            base.InsertItem(index, item);
            tree.LayoutChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            tree.LayoutChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            tree.LayoutChanged();
        }
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    /// <summary>A row of the tree: its data source row, its parent and children, and whether its children show.</summary>
    public partial class TreeListNode
    {
        private bool expanded;

        internal TreeListNode(TreeList tree, object row, int id)
        {
            TreeList = tree;
            Row = row;
            Id = id;
        }

        public TreeList TreeList { get; }
        public int Id { get; }
        public TreeListNode ParentNode { get; internal set; }
        public List<TreeListNode> Nodes { get; } = new List<TreeListNode>();
        public bool HasChildren => Nodes.Count > 0;
        public int Level => ParentNode == null ? 0 : ParentNode.Level + 1;

        internal object Row { get; }

        public bool Expanded
        {
            get { return expanded; }
            set
            {
                if (expanded == value) return;
                expanded = value;
                TreeList.ShowNodes();
            }
        }

        internal void SetExpanded(bool value) => expanded = value;

        /// <summary>The value of a field (or of a column's field) in this node's row.</summary>
        public object GetValue(object column)
        {
            var field = column is TreeListColumn c ? c.FieldName : Convert.ToString(column, CultureInfo.InvariantCulture);
            return TreeList.GetRowValue(Row, field);
        }

        /// <summary>
        /// No display format is applied in this stub: the value is only converted with the current
        /// culture. DevExpress formats the text by the column's format settings.
        /// </summary>
        public string GetDisplayText(object column) => Convert.ToString(GetValue(column), CultureInfo.CurrentCulture) ?? string.Empty;
    }
}

namespace DevExpress.XtraTreeList
{
    public partial class TreeListOptionsView
    {
        internal Action Changed;
        private bool showIndicator = true, autoWidth = true;

        public bool ShowIndicator { get { return showIndicator; } set { showIndicator = value; Changed?.Invoke(); } }
        public bool AutoWidth { get { return autoWidth; } set { autoWidth = value; Changed?.Invoke(); } }
    }

    public partial class TreeListOptionsBehavior
    {
        /// <summary>
        /// In this stub Editable is stored but never read, and the grid is always read-only. In
        /// DevExpress, a true value lets the user edit cells in place.
        /// </summary>
        public bool Editable { get; set; } = true;
    }

    /// <summary>Tree of the data source's rows, linked by KeyFieldName and ParentFieldName, shown with columns.</summary>
    public partial class TreeList : UserControl
    {
        private const int Indent = 16;
        private object dataSource;
        private IList list = new object[0];
        private PropertyDescriptorCollection properties = PropertyDescriptorCollection.Empty;
        private readonly List<TreeListNode> roots = new List<TreeListNode>();
        private readonly List<TreeListNode> shownNodes = new List<TreeListNode>();
        private List<TreeListColumn> shownColumns = new List<TreeListColumn>();
        private bool building;

        public TreeList()
        {
            Columns = new TreeListColumnCollection(this);
            OptionsView.Changed = ApplyOptions;
            Table = new DataGridView
            {
                Dock = DockStyle.Fill,
                AutoGenerateColumns = false,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                ReadOnly = true,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                BackgroundColor = SystemColors.Window,
                BorderStyle = BorderStyle.None,
                RowHeadersWidth = 24
            };
            Table.DataError += (s, e) => e.ThrowException = false;
            Table.CurrentCellChanged += (s, e) =>
            {
                if (!building) FocusedNodeChanged?.Invoke(this, EventArgs.Empty);
            };
            Table.CellMouseClick += (s, e) =>
            {
                if (e.RowIndex < 0 || e.RowIndex >= shownNodes.Count || e.ColumnIndex != 0) return;
                var node = shownNodes[e.RowIndex];
                if (node.HasChildren && e.X < (node.Level + 1) * Indent) node.Expanded = !node.Expanded;
            };
            Table.KeyDown += (s, e) => OnKeyDown(e);
            Table.DoubleClick += (s, e) => OnDoubleClick(e);
            Table.Click += (s, e) => OnClick(e);
            Controls.Add(Table);
            Size = new Size(400, 200);
        }

        /// <summary>
        /// This stub raises the event as a plain EventHandler with EventArgs.Empty, and not while
        /// the grid is being rebuilt. DevExpress passes FocusedNodeChangedEventArgs, which carry
        /// the old and the new node.
        /// </summary>
        public event EventHandler FocusedNodeChanged;

        /// <summary>The DataGridView that shows the nodes (tests reach it here).</summary>
        public DataGridView Table { get; }

        public TreeListColumnCollection Columns { get; }
        public TreeListOptionsView OptionsView { get; } = new TreeListOptionsView();
        public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();
        public string KeyFieldName { get; set; } = "ID";
        public string ParentFieldName { get; set; } = "ParentID";

        public object DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                RefreshDataSource();
            }
        }

        /// <summary>Every node, in tree order.</summary>
        public IEnumerable<TreeListNode> AllNodes => roots.SelectMany(Flatten);

        public int AllNodesCount => AllNodes.Count();

        /// <summary>The node of the current row; setting it shows the node (expanding its parents) and selects it.</summary>
        public TreeListNode FocusedNode
        {
            get
            {
                var row = Table.CurrentCell?.RowIndex ?? -1;
                return row >= 0 && row < shownNodes.Count ? shownNodes[row] : null;
            }
            set
            {
                if (value == null) return;
                for (var p = value.ParentNode; p != null; p = p.ParentNode) p.SetExpanded(true);
                ShowNodes();
                Select(shownNodes.IndexOf(value));
            }
        }

        public TreeListNode FindNodeByKeyID(object key) =>
            AllNodes.FirstOrDefault(n => Equals(Convert.ToString(GetRowValue(n.Row, KeyFieldName), CultureInfo.InvariantCulture), Convert.ToString(key, CultureInfo.InvariantCulture)));

        public TreeListNode FindNodeByFieldValue(string fieldName, object value) =>
            AllNodes.FirstOrDefault(n => Equals(Convert.ToString(GetRowValue(n.Row, fieldName), CultureInfo.InvariantCulture), Convert.ToString(value, CultureInfo.InvariantCulture)));

        /// <summary>Reads the data source again and rebuilds the nodes; expanded nodes and the focused key stay.</summary>
        public void RefreshDataSource()
        {
            var focusedKey = FocusedNode == null ? null : GetRowValue(FocusedNode.Row, KeyFieldName);
            var expandedKeys = new HashSet<string>(AllNodes.Where(n => n.Expanded).Select(n => KeyText(n.Row)));
            var resolved = dataSource == null ? null : ListBindingHelper.GetList(dataSource);
            list = resolved as IList ?? (resolved as IEnumerable)?.Cast<object>().ToList() ?? (IList)new object[0];
            properties = ListBindingHelper.GetListItemProperties(list);
            if (properties.Count == 0 && list.Count > 0 && list[0] != null) properties = TypeDescriptor.GetProperties(list[0]);

            roots.Clear();
            var nodes = new List<TreeListNode>();
            var byKey = new Dictionary<string, TreeListNode>();
            for (var i = 0; i < list.Count; i++)
            {
                var node = new TreeListNode(this, list[i], i);
                node.SetExpanded(expandedKeys.Contains(KeyText(list[i])));
                nodes.Add(node);
                var key = KeyText(list[i]);
                if (key != null && !byKey.ContainsKey(key)) byKey[key] = node;
            }
            foreach (var node in nodes)
            {
                var parentKey = Convert.ToString(GetRowValue(node.Row, ParentFieldName), CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(parentKey) && byKey.TryGetValue(parentKey, out var parent) && parent != node)
                {
                    node.ParentNode = parent;
                    parent.Nodes.Add(node);
                }
                else
                {
                    roots.Add(node);
                }
            }
            LayoutChanged();
            if (focusedKey != null)
            {
                var again = FindNodeByKeyID(focusedKey);
                if (again != null) FocusedNode = again;
            }
        }

        public void ExpandAll()
        {
            foreach (var node in AllNodes) node.SetExpanded(true);
            ShowNodes();
        }

        public void CollapseAll()
        {
            foreach (var node in AllNodes) node.SetExpanded(false);
            ShowNodes();
        }

        internal object GetRowValue(object row, string field)
        {
            if (row == null || string.IsNullOrEmpty(field)) return null;
            var property = properties.Find(field, true) ?? TypeDescriptor.GetProperties(row).Find(field, true);
            var value = property?.GetValue(row);
            return value == DBNull.Value ? null : value;
        }

        private string KeyText(object row) => Convert.ToString(GetRowValue(row, KeyFieldName), CultureInfo.InvariantCulture);

        private static IEnumerable<TreeListNode> Flatten(TreeListNode node) => new[] { node }.Concat(node.Nodes.SelectMany(Flatten));

        /// <summary>Rebuilds the grid's columns from the visible columns (the data source's fields when none are given).</summary>
        internal void LayoutChanged()
        {
            building = true;
            try
            {
                Table.Rows.Clear();
                Table.Columns.Clear();
                shownColumns = Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();
                if (Columns.Count == 0)
                {
                    shownColumns = properties.Cast<PropertyDescriptor>().Where(p => p.IsBrowsable)
                        .Select((p, i) => new TreeListColumn { FieldName = p.Name, Caption = p.DisplayName, VisibleIndex = i }).ToList();
                }
                foreach (var column in shownColumns)
                {
                    var type = properties.Find(column.FieldName, true)?.PropertyType;
                    var isBool = type == typeof(bool) || type == typeof(bool?);
                    DataGridViewColumn c = isBool ? new DataGridViewCheckBoxColumn() : (DataGridViewColumn)new DataGridViewTextBoxColumn();
                    c.Name = column.FieldName;
                    c.HeaderText = column.GetCaption();
                    c.Width = Math.Max(20, column.Width);
                    c.FillWeight = Math.Max(1, column.Width);
                    c.SortMode = DataGridViewColumnSortMode.NotSortable;
                    Table.Columns.Add(c);
                }
            }
            finally
            {
                building = false;
            }
            ApplyOptions();
            ShowNodes();
        }

        private void ApplyOptions()
        {
            Table.RowHeadersVisible = OptionsView.ShowIndicator;
            Table.AutoSizeColumnsMode = OptionsView.AutoWidth ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
        }

        /// <summary>Shows the nodes whose parents are all expanded, in tree order.</summary>
        internal void ShowNodes()
        {
            var focused = FocusedNode;
            building = true;
            try
            {
                shownNodes.Clear();
                foreach (var root in roots) AddShown(root);
                Table.Rows.Clear();
                foreach (var node in shownNodes)
                {
                    var values = shownColumns.Select((c, i) =>
                    {
                        var v = GetRowValue(node.Row, c.FieldName);
                        if (i > 0 || Table.Columns[i] is DataGridViewCheckBoxColumn) return v;
                        var glyph = node.HasChildren ? (node.Expanded ? "− " : "+ ") : "  ";
                        return new string(' ', node.Level * 4) + glyph + Convert.ToString(v, CultureInfo.CurrentCulture);
                    }).ToArray();
                    Table.Rows.Add(values);
                }
            }
            finally
            {
                building = false;
            }
            var index = focused == null ? -1 : shownNodes.IndexOf(focused);
            if (index < 0 && focused != null)
            {
                for (var p = focused.ParentNode; p != null && index < 0; p = p.ParentNode) index = shownNodes.IndexOf(p);
            }
            Select(index >= 0 ? index : shownNodes.Count > 0 ? 0 : -1);
        }

        private void AddShown(TreeListNode node)
        {
            shownNodes.Add(node);
            if (!node.Expanded) return;
            foreach (var child in node.Nodes) AddShown(child);
        }

        private void Select(int row)
        {
            if (row < 0 || row >= Table.RowCount || Table.ColumnCount == 0) return;
            try { Table.CurrentCell = Table[0, row]; } catch (InvalidOperationException) { }
            Table.ClearSelection();
            Table.Rows[row].Selected = true;
        }
    }
}
