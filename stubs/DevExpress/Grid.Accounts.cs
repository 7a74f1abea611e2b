// Stand-in for DevExpress WinForms: the grid members the current-account screens call (account slip lines, firm
// addresses): the row context menu a view builds in PopupMenuShowing, and InitNewRow for rows added to the view.
// No DevExpress code is used.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.Utils.Menu
{
    /// <summary>An item of a grid's context menu: a caption and what a click does.</summary>
    public partial class DXMenuItem
    {
        public DXMenuItem() { }

        public DXMenuItem(string caption) => Caption = caption;

        public DXMenuItem(string caption, EventHandler click) : this(caption)
        {
            if (click != null) Click += click;
        }

        public string Caption { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool BeginGroup { get; set; }
        public object Tag { get; set; }

        public event EventHandler Click;

        public void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public partial class DXMenuItemCollection : Collection<DXMenuItem>
    {
    }

    /// <summary>A context menu built by the program; shown as a ContextMenuStrip.</summary>
    public partial class DXPopupMenu
    {
        public DXMenuItemCollection Items { get; } = new DXMenuItemCollection();

        public string Caption { get; set; }

        internal ContextMenuStrip ToStrip()
        {
            var strip = new ContextMenuStrip();
            foreach (var item in Items.Where(i => i.Visible))
            {
                if (item.BeginGroup && strip.Items.Count > 0) strip.Items.Add(new ToolStripSeparator());
                var source = item;
                var menuItem = new ToolStripMenuItem(item.Caption) { Enabled = item.Enabled, Tag = item };
                menuItem.Click += (s, e) => source.PerformClick();
                strip.Items.Add(menuItem);
            }
            return strip;
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum GridMenuType { User, Summary, Column, Group, Row, AutoFilter }

    public partial class GridViewMenu : DXPopupMenu
    {
        public GridViewMenu(GridView view) => View = view;

        public GridView View { get; }
    }

    public partial class PopupMenuShowingEventArgs : EventArgs
    {
        public PopupMenuShowingEventArgs(GridMenuType menuType, GridViewMenu menu, GridHitInfo hitInfo)
        {
            MenuType = menuType;
            Menu = menu;
            HitInfo = hitInfo;
        }

        public GridMenuType MenuType { get; }
        public GridViewMenu Menu { get; }
        public GridHitInfo HitInfo { get; }
        public bool Allow { get; set; } = true;
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    public partial class GridView
    {
        private PopupMenuShowingEventHandler popupMenuShowing;
        private bool popupWired;

        /// <summary>Raised on a right click in the grid: the handler fills the menu, which is then shown.</summary>
        public event PopupMenuShowingEventHandler PopupMenuShowing
        {
            add
            {
                popupMenuShowing += value;
                if (popupWired) return;
                popupWired = true;
                MouseUp += (s, e) =>
                {
                    if (e.Button != MouseButtons.Right || Grid == null) return;
                    var menu = ShowPopupMenu(e.Location);
                    if (menu != null) menu.ToStrip().Show(Grid, e.Location);
                };
            }
            remove { popupMenuShowing -= value; }
        }

        /// <summary>Builds the context menu for a point of the grid (null when it has no items or was not allowed).</summary>
        public GridViewMenu ShowPopupMenu(System.Drawing.Point point)
        {
            var hit = CalcHitInfo(point);
            if (hit.InRow) FocusedRowHandle = hit.RowHandle;
            var menu = new GridViewMenu(this);
            var args = new PopupMenuShowingEventArgs(hit.InRow ? GridMenuType.Row : hit.InColumn ? GridMenuType.Column : GridMenuType.User, menu, hit);
            popupMenuShowing?.Invoke(this, args);
            return args.Allow && menu.Items.Count > 0 ? menu : null;
        }

        /// <summary>Tells the handlers of InitNewRow that the view added a row.</summary>
        public void RaiseInitNewRow(int rowHandle) => InitNewRow?.Invoke(this, new InitNewRowEventArgs(rowHandle));
    }
}
