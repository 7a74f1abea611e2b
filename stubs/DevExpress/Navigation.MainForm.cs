// Part of the DevExpress stand-in (stubs/DevExpress), written from WelroRex's callers (the main window): the side
// menu (AccordionControl with groups and items, ElementClick, hit test), tabbed MDI children (XtraTabbedMdiManager),
// the menu search box (SearchControl) and the status-bar link (HyperlinkLabelControl). No DevExpress code is used.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Svg;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars.Navigation
{
    /// <summary>
    /// Imitates the DevExpress navigation controls used by a main window. AccordionControl flattens
    /// its visible groups and items into fixed-height rows whenever an element changes, then uses
    /// those rows both to paint and to hit-test clicks. XtraTabbedMdiManager rebuilds a strip of
    /// tab buttons each time an MDI child is activated, renamed or closed. SearchControl and
    /// HyperlinkLabelControl add only their properties and the link click.
    /// </summary>
    public enum ElementStyle { Group, Item }

    public enum ScrollBarMode { Default, Auto, Fluent, Touch, Hidden }

    public partial class AccordionElementImageOptions
    {
        public SvgImage SvgImage { get; set; }
        public Size SvgImageSize { get; set; }
    }

    /// <summary>The child elements of the menu or of a group; a change redraws the menu.</summary>
    public partial class AccordionControlElementCollection : IEnumerable<AccordionControlElement>
    {
        private readonly List<AccordionControlElement> items = new List<AccordionControlElement>();
        private readonly AccordionControl control;
        private readonly AccordionControlElement parent;

        internal AccordionControlElementCollection(AccordionControl control, AccordionControlElement parent)
        {
            this.control = control;
            this.parent = parent;
        }

        public int Count => items.Count;

        public void Add(AccordionControlElement element) => Insert(items.Count, element);

        public void AddRange(AccordionControlElement[] elements)
        {
            foreach (var element in elements) Add(element);
        }

        public void Insert(int index, AccordionControlElement element)
        {
            element.OwnerCollection?.items.Remove(element);
            items.Insert(Math.Min(index, items.Count), element);
            element.OwnerCollection = this;
            Changed();
        }

        public int IndexOf(AccordionControlElement element) => items.IndexOf(element);

        internal AccordionControl Control => control ?? parent?.Control;

        internal void Changed() => Control?.ElementsChanged();

        public IEnumerator<AccordionControlElement> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>A group (expands to show its elements) or an item (raises the menu's ElementClick).</summary>
    public partial class AccordionControlElement
    {
        private string text;
        private bool visible = true, expanded;
        private ElementStyle style;

        public AccordionControlElement()
        {
            Elements = new AccordionControlElementCollection(null, this);
        }

        public AccordionControlElementCollection Elements { get; }
        /// <summary>
        /// Image options are never drawn, so rows show text only, unlike DevExpress, which paints
        /// the element's SVG image.
        /// </summary>
        public AccordionElementImageOptions ImageOptions { get; } = new AccordionElementImageOptions();
        public string Name { get; set; }
        public string Text { get { return text; } set { text = value; Changed(); } }
        public bool Visible { get { return visible; } set { visible = value; Changed(); } }
        public bool Expanded { get { return expanded; } set { expanded = value; Changed(); } }
        public ElementStyle Style { get { return style; } set { style = value; Changed(); } }

        internal AccordionControlElementCollection OwnerCollection { get; set; }

        internal AccordionControl Control => OwnerCollection?.Control;

        private void Changed() => Control?.ElementsChanged();
    }

    public partial class ElementClickEventArgs : EventArgs
    {
        public ElementClickEventArgs(AccordionControlElement element)
        {
            Element = element;
        }

        public AccordionControlElement Element { get; }
    }

    public delegate void ElementClickEventHandler(object sender, ElementClickEventArgs e);

    /// <summary>What lies under a point of the menu: ItemInfo names the element's row.</summary>
    public partial class AccordionControlHitInfo
    {
        internal AccordionControlHitInfo(AccordionElementInfo itemInfo)
        {
            ItemInfo = itemInfo;
        }

        public AccordionElementInfo ItemInfo { get; }
    }

    public partial class AccordionElementInfo
    {
        internal AccordionElementInfo(AccordionControlElement element, Rectangle bounds)
        {
            Element = element;
            Bounds = bounds;
        }

        public AccordionControlElement Element { get; }
        public Rectangle Bounds { get; }
        internal int Depth { get; set; }
    }

    /// <summary>
    /// The side menu: draws its visible groups (headers that expand and collapse on a click) and items (a click
    /// raises ElementClick), indented by depth, and scrolls when they do not fit.
    /// </summary>
    public partial class AccordionControl : ScrollableControl, ISupportInitialize
    {
        private const int RowHeight = 26;
        private readonly List<AccordionElementInfo> rows = new List<AccordionElementInfo>();
        private AccordionElementInfo hot;

        public AccordionControl()
        {
            Elements = new AccordionControlElementCollection(this, null);
            AutoScroll = true;
            DoubleBuffered = true;
            BackColor = Color.FromArgb(245, 246, 248);
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
        }

        public event ElementClickEventHandler ElementClick;

        public AccordionControlElementCollection Elements { get; }
        /// <summary>
        /// ScrollBarMode is stored but never read, so the menu always uses the standard WinForms
        /// scroll bar, unlike DevExpress, where Hidden, Fluent or Touch change it.
        /// </summary>
        public ScrollBarMode ScrollBarMode { get; set; }

        public void BeginInit() { }

        public void EndInit() => ElementsChanged();

        public AccordionControlHitInfo CalcHitInfo(Point pt)
        {
            var info = rows.FirstOrDefault(r => r.Bounds.Contains(pt.X - AutoScrollPosition.X, pt.Y - AutoScrollPosition.Y));
            return new AccordionControlHitInfo(info);
        }

        internal void ElementsChanged()
        {
            rows.Clear();
            AddRows(Elements, 0);
            AutoScrollMinSize = new Size(0, rows.Count * RowHeight);
            Invalidate();
        }

        private void AddRows(AccordionControlElementCollection elements, int depth)
        {
            foreach (var element in elements)
            {
                if (!element.Visible) continue;
                rows.Add(new AccordionElementInfo(element, new Rectangle(0, rows.Count * RowHeight, int.MaxValue / 2, RowHeight)) { Depth = depth });
                if (element.Style == ElementStyle.Group && element.Expanded) AddRows(element.Elements, depth + 1);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
            using (var bold = new Font(Font, FontStyle.Bold))
            {
                foreach (var row in rows)
                {
                    var bounds = new Rectangle(0, row.Bounds.Y, ClientSize.Width, RowHeight);
                    bool group = row.Element.Style == ElementStyle.Group;
                    if (row == hot) e.Graphics.FillRectangle(SystemBrushes.ControlLight, bounds);
                    var text = (group ? (row.Element.Expanded ? "▾ " : "▸ ") : "   ") + row.Element.Text;
                    var textBounds = new Rectangle(8 + row.Depth * 14, bounds.Y, bounds.Width - 8 - row.Depth * 14, RowHeight);
                    TextRenderer.DrawText(e.Graphics, text, group && row.Depth == 0 ? bold : Font, textBounds, ForeColor,
                        TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var info = CalcHitInfo(e.Location).ItemInfo;
            if (info != hot) { hot = info; Invalidate(); }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            hot = null;
            Invalidate();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Left) return;
            var element = CalcHitInfo(e.Location).ItemInfo?.Element;
            if (element == null) return;
            ElementClick?.Invoke(this, new ElementClickEventArgs(element));
            if (element.Style == ElementStyle.Group) element.Expanded = !element.Expanded;
        }
    }
}

namespace DevExpress.XtraTab
{
    public enum ClosePageButtonShowMode { Default, InAllTabPageHeaders, InActiveTabPageHeader, InAllTabPagesAndTabControlHeader, InTabControlHeader }
}

namespace DevExpress.XtraTabbedMdi
{
    public partial class XtraTabbedMdiAppearance
    {
        public AppearanceObject Header { get; } = new AppearanceObject();
        public AppearanceObject HeaderActive { get; } = new AppearanceObject();
    }

    /// <summary>Shows the MDI children of its parent as tabs above them: a click on a tab activates the child, "×" on the active tab closes it.</summary>
    public partial class XtraTabbedMdiManager : Component, ISupportInitialize
    {
        private Form mdiParent;
        private ToolStrip strip;

        public XtraTabbedMdiManager(IContainer container)
        {
            container?.Add(this);
        }

        public XtraTabbedMdiAppearance AppearancePage { get; } = new XtraTabbedMdiAppearance();
        public DevExpress.XtraTab.ClosePageButtonShowMode ClosePageButtonShowMode { get; set; }
        public int TabPageWidth { get; set; }

        public Form MdiParent
        {
            get { return mdiParent; }
            set
            {
                if (mdiParent != null) mdiParent.MdiChildActivate -= OnChildActivate;
                mdiParent = value;
                if (value == null) return;
                // The tabs are buttons on a ToolStrip docked at the top of the parent form, not
                // the tab header that DevExpress draws itself.
                strip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden, Name = "mdiTabs" };
                value.Controls.Add(strip);
                value.MdiChildActivate += OnChildActivate;
            }
        }

        public void BeginInit() { }

        public void EndInit() { }

        private void OnChildActivate(object sender, EventArgs e)
        {
            foreach (var child in mdiParent.MdiChildren)
            {
                if (child.IsDisposed) continue;
                child.FormClosed -= OnChildClosed;
                child.FormClosed += OnChildClosed;
                child.TextChanged -= OnChildActivate;
                child.TextChanged += OnChildActivate;
            }
            Rebuild();
        }

        private void OnChildClosed(object sender, FormClosedEventArgs e)
        {
            if (mdiParent != null && mdiParent.IsHandleCreated && !mdiParent.IsDisposed) mdiParent.BeginInvoke(new Action(Rebuild));
        }

        private void Rebuild()
        {
            if (strip == null || strip.IsDisposed) return;
            strip.Items.Clear();
            foreach (var child in mdiParent.MdiChildren.Where(c => !c.IsDisposed && c.Visible))
            {
                bool active = child == mdiParent.ActiveMdiChild;
                var look = active ? AppearancePage.HeaderActive : AppearancePage.Header;
                var tab = new ToolStripButton(child.Text) { Checked = active, AutoSize = TabPageWidth <= 0, Tag = child };
                if (TabPageWidth > 0) tab.Width = TabPageWidth;
                if (look.Options.UseFont) tab.Font = look.Font;
                if (look.Options.UseBackColor) tab.BackColor = look.BackColor;
                if (look.Options.UseForeColor) tab.ForeColor = look.ForeColor;
                tab.Click += (s, e) => child.Activate();
                strip.Items.Add(tab);
                // Every mode except InTabControlHeader puts a close button after the active tab
                // only. InAllTabPageHeaders therefore gives inactive tabs no close button here,
                // unlike DevExpress.
                if (active && ClosePageButtonShowMode != DevExpress.XtraTab.ClosePageButtonShowMode.InTabControlHeader)
                {
                    var close = new ToolStripButton("×") { Tag = child };
                    close.Click += (s, e) => child.Close();
                    strip.Items.Add(close);
                }
            }
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public partial class RepositoryItemSearchControl : RepositoryItemTextEdit
    {
        public bool ShowClearButton { get; set; } = true;
    }
}

namespace DevExpress.XtraEditors
{
    /// <summary>A text box that searches: its text changes raise EditValueChanged as the user types.</summary>
    public partial class SearchControl : TextEdit
    {
        public new RepositoryItemSearchControl Properties => (RepositoryItemSearchControl)base.Properties;

        protected override RepositoryItem CreateProperties() => new RepositoryItemSearchControl();
    }

    /// <summary>A label drawn as a link; a click raises HyperlinkClick.</summary>
    public partial class HyperlinkLabelControl : LabelControl
    {
        public HyperlinkLabelControl()
        {
            ForeColor = Color.RoyalBlue;
            Cursor = Cursors.Hand;
        }

        public event HyperlinkClickEventHandler HyperlinkClick;

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            HyperlinkClick?.Invoke(this, new HyperlinkClickEventArgs { Text = Text });
        }
    }
}

namespace DevExpress.Utils
{
    public partial class HyperlinkClickEventArgs : EventArgs
    {
        public string Text { get; set; }
    }

    public delegate void HyperlinkClickEventHandler(object sender, HyperlinkClickEventArgs e);
}
