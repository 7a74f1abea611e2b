// Part of the DevExpress stand-in (stubs/DevExpress): the tree list the category list shows (issue 10, products):
// a TreeView over a flat data source whose rows link to their parent through KeyFieldName / ParentFieldName; each node
// shows its row's visible column values, the first one first; FocusedNode, GetValue, ExpandAll / CollapseAll.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
    public partial class TreeListOptionsView
    {
        public bool ShowIndicator { get; set; } = true;
        public bool AutoWidth { get; set; } = true;
    }

    public partial class TreeListOptionsBehavior
    {
        public bool Editable { get; set; } = true;
    }

    /// <summary>Hierarchical list: the rows of DataSource as nodes under their parent rows.</summary>
    public partial class TreeList : UserControl
    {
        private readonly TreeView tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false, FullRowSelect = true };
        private object dataSource;

        public TreeList()
        {
            Columns = new TreeListColumnCollection();
            Controls.Add(tree);
            tree.DoubleClick += (s, e) => OnDoubleClick(e);
            tree.KeyDown += (s, e) => OnKeyDown(e);
        }

        public TreeListOptionsView OptionsView { get; } = new TreeListOptionsView();
        public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();
        public TreeListColumnCollection Columns { get; }
        public string KeyFieldName { get; set; } = "ID";
        public string ParentFieldName { get; set; } = "ParentID";

        public object DataSource
        {
            get { return dataSource; }
            set { dataSource = value; RefreshDataSource(); }
        }

        /// <summary>The nodes at the top of the tree.</summary>
        public IList<TreeListNode> Nodes => tree.Nodes.Cast<TreeNode>().Select(n => (TreeListNode)n.Tag).ToList();

        public TreeListNode FocusedNode
        {
            get { return tree.SelectedNode?.Tag as TreeListNode; }
            set { tree.SelectedNode = value?.TreeNode; }
        }

        /// <summary>Rebuilds the nodes from the data source, keeping the focused row where it still stands.</summary>
        public void RefreshDataSource()
        {
            object focusedKey = FocusedNode?.GetValue(KeyFieldName);
            tree.BeginUpdate();
            try
            {
                tree.Nodes.Clear();
                var rows = dataSource == null ? new List<object>() : ((IEnumerable)ListBindingHelper.GetList(dataSource, null)).Cast<object>().ToList();
                var nodes = rows.Select(r => new TreeListNode(this, r)).ToList();
                var byKey = new Dictionary<object, TreeListNode>();
                foreach (var node in nodes)
                {
                    var key = node.GetValue(KeyFieldName);
                    if (key != null && !byKey.ContainsKey(key)) byKey[key] = node;
                }
                foreach (var node in nodes)
                {
                    var parentKey = node.GetValue(ParentFieldName);
                    TreeListNode parent;
                    if (parentKey != null && byKey.TryGetValue(parentKey, out parent) && parent != node) parent.TreeNode.Nodes.Add(node.TreeNode);
                    else tree.Nodes.Add(node.TreeNode);
                }
                if (focusedKey != null && byKey.ContainsKey(focusedKey)) tree.SelectedNode = byKey[focusedKey].TreeNode;
                else if (tree.Nodes.Count > 0) tree.SelectedNode = tree.Nodes[0];
            }
            finally
            {
                tree.EndUpdate();
            }
        }

        public void ExpandAll() => tree.ExpandAll();

        public void CollapseAll() => tree.CollapseAll();

        internal string NodeText(TreeListNode node)
        {
            var shown = Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();
            var values = shown.Select(c => Convert.ToString(node.GetValue(c.FieldName))).ToList();
            if (values.Count == 0) return string.Empty;
            var rest = values.Skip(1).Where(v => !string.IsNullOrEmpty(v)).ToList();
            return rest.Count == 0 ? values[0] : values[0] + "   (" + string.Join(" · ", rest) + ")";
        }
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    public partial class TreeListColumn
    {
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public int Width { get; set; } = 75;
        public int VisibleIndex { get; set; } = -1;
        public bool Visible => VisibleIndex >= 0;
    }

    public partial class TreeListColumnCollection : Collection<TreeListColumn>
    {
        public TreeListColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName);
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    /// <summary>One row of the tree list.</summary>
    public partial class TreeListNode
    {
        private readonly TreeList owner;

        internal TreeListNode(TreeList owner, object row)
        {
            this.owner = owner;
            Row = row;
            TreeNode = new TreeNode { Tag = this };
            TreeNode.Text = owner.NodeText(this);
        }

        internal TreeNode TreeNode { get; }

        internal object Row { get; }

        public TreeListNode ParentNode => TreeNode.Parent?.Tag as TreeListNode;

        public IList<TreeListNode> Nodes => TreeNode.Nodes.Cast<TreeNode>().Select(n => (TreeListNode)n.Tag).ToList();

        /// <summary>The value of the row's field (a column's FieldName or any property of the row).</summary>
        public object GetValue(string fieldName)
        {
            if (Row == null || string.IsNullOrEmpty(fieldName)) return null;
            var property = TypeDescriptor.GetProperties(Row).Find(fieldName, true);
            var value = property?.GetValue(Row);
            return value == DBNull.Value ? null : value;
        }

        public object GetValue(TreeListColumn column) => GetValue(column?.FieldName);
    }
}
