// Stand-in for DevExpress XtraBars (no registry serves it), written from WelroRex's callers (ManuelOfferProcessForm):
// a BarManager holding bar items and its dock controls, button items raising ItemClick, and a PopupMenu shown as a
// WinForms context menu whose entries click their items. No DevExpress code is used.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils.Menu;

namespace DevExpress.XtraBars
{
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item, BarItemLink link)
        {
            Item = item;
            Link = link;
        }

        public BarItem Item { get; }

        public BarItemLink Link { get; }
    }

    /// <summary>A command of a bar or menu; ItemClick is raised when it is clicked.</summary>
    public class BarItem : Component
    {
        public string Caption { get; set; }

        public int Id { get; set; }

        public string Name { get; set; }

        public bool Enabled { get; set; } = true;

        public BarManager Manager { get; set; }

        public event ItemClickEventHandler ItemClick;

        public void PerformClick() => OnClick(null);

        internal void OnClick(BarItemLink link) => ItemClick?.Invoke(this, new ItemClickEventArgs(this, link));
    }

    public class BarButtonItem : BarItem
    {
    }

    /// <summary>One place where an item is shown (a menu entry).</summary>
    public class BarItemLink
    {
        public BarItemLink(BarItem item)
        {
            Item = item;
        }

        public BarItem Item { get; }
    }

    /// <summary>How an item is linked into a menu (designer form).</summary>
    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item)
        {
            Item = item;
        }

        public BarItem Item { get; }
    }

    public class LinksInfo : List<LinkPersistInfo>
    {
    }

    public class BarItems : List<BarItem>
    {
    }

    public class BarDockControls : List<BarDockControl>
    {
    }

    /// <summary>The area along a form's edge where bars dock; bars are not drawn here, so it takes no room.</summary>
    public class BarDockControl : Control
    {
        public BarManager Manager { get; set; }
    }

    /// <summary>Owner of a form's bar items and menus.</summary>
    public partial class BarManager : Component, ISupportInitialize, IDXMenuManager
    {
        public BarManager()
        {
        }

        public BarManager(IContainer container)
        {
            container?.Add(this);
        }

        public BarDockControls DockControls { get; } = new BarDockControls();

        public BarItems Items { get; } = new BarItems();

        public Control Form { get; set; }

        public int MaxItemId { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            foreach (var item in Items) item.Manager = this;
        }
    }

    /// <summary>A context menu of bar items, shown at a screen point.</summary>
    public class PopupMenu : Component, ISupportInitialize
    {
        private ContextMenuStrip strip;

        public PopupMenu()
        {
        }

        public PopupMenu(IContainer container)
        {
            container?.Add(this);
        }

        public LinksInfo LinksPersistInfo { get; } = new LinksInfo();

        public BarManager Manager { get; set; }

        public string Name { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>Shows the menu at a screen point; choosing an entry clicks its item.</summary>
        public void ShowPopup(Point screenPoint)
        {
            strip?.Dispose();
            strip = new ContextMenuStrip();
            foreach (var info in LinksPersistInfo)
            {
                var link = new BarItemLink(info.Item);
                var entry = new ToolStripMenuItem(info.Item.Caption) { Enabled = info.Item.Enabled };
                entry.Click += (s, e) => link.Item.OnClick(link);
                strip.Items.Add(entry);
            }
            strip.Show(screenPoint);
        }

        public void HidePopup() => strip?.Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing) strip?.Dispose();
            base.Dispose(disposing);
        }
    }
}
