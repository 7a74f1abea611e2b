// Stand-in for DevExpress WinForms (no registry serves it), built on System.Windows.Forms and written from
// WelroRex's callers: LayoutControl places its items' controls with their captions on the left; items with a designed
// Location keep their places (stretched to the width), items added without one stack from top to bottom, an item
// inserted beside another shares its row. No DevExpress code is used.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout.Utils;

namespace DevExpress.XtraLayout.Utils
{
    /// <summary>
    /// Imitates the DevExpress layout API on top of WinForms. LayoutControl lays out its Root group
    /// from OnLayout, which RequestLayout triggers whenever an item, collection or group changes.
    /// Groups whose items have a designed Location keep those places, stretched to the width. Other
    /// groups stack their items in rows, and an item inserted beside another joins that item's row.
    /// OnPaint then draws the group borders and the captions to the left of each control.
    /// </summary>
    public struct Padding
    {
        public Padding(int all) : this(all, all, all, all) { }

        public Padding(int left, int right, int top, int bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Right { get; set; }
        public int Top { get; set; }
        public int Bottom { get; set; }
        public int All { set { Left = Right = Top = Bottom = value; } }
        public bool IsEmpty => Left == 0 && Right == 0 && Top == 0 && Bottom == 0;
    }

    public enum LayoutVisibility { Always, Never, OnlyInCustomization, OnlyInRuntime }

    public enum InsertType { Left, Right, Top, Bottom }

    public enum LayoutMode { Regular, Flow, Table }
}

namespace DevExpress.XtraLayout
{
    public enum SizeConstraintsType { Default, SupportHorzAlignment, Custom }

    /// <summary>An item of a layout: a control with its caption, an empty space, or a group.</summary>
    public abstract partial class BaseLayoutItem : Component, ISupportInitialize
    {
        private string text = string.Empty;
        private bool textVisible = true;
        private Point location;
        private Size size;
        private LayoutVisibility visibility;

        public string Name { get; set; } = string.Empty;
        public string CustomizationFormText { get; set; }
        public bool AllowHotTrack { get; set; }
        public SizeConstraintsType SizeConstraintsType { get; set; }
        public Size MinSize { get; set; }
        public Size MaxSize { get; set; }
        /// <summary>
        /// Padding is read only for groups, through Inner, and Spacing is never read, whereas
        /// DevExpress applies Padding inside every item and Spacing around it.
        /// </summary>
        public Utils.Padding Padding { get; set; }
        public Utils.Padding Spacing { get; set; }
        public AppearanceObject AppearanceItemCaption { get; } = new AppearanceObject();
        public Size TextSize { get; set; }
        public LayoutControlGroup Parent { get; internal set; }
        public virtual LayoutControl Owner => Parent?.Owner;

        public string Text { get { return text; } set { text = value ?? string.Empty; Changed(); } }
        public bool TextVisible { get { return textVisible; } set { textVisible = value; Changed(); } }

        public Point Location
        {
            get { return location; }
            set { location = value; HasLocation = true; Changed(); }
        }

        public Size Size
        {
            get { return size; }
            set { size = value; Changed(); }
        }

        public int Width { get { return size.Width; } set { Size = new Size(value, size.Height); } }
        public int Height { get { return size.Height; } set { Size = new Size(size.Width, value); } }

        public LayoutVisibility Visibility
        {
            get { return visibility; }
            set { visibility = value; Changed(); }
        }

        public bool Visible => visibility != LayoutVisibility.Never && visibility != LayoutVisibility.OnlyInCustomization;

        /// <summary>Where the item was last placed (LayoutControl client coordinates).</summary>
        public Rectangle Bounds { get; internal set; }

        internal bool HasLocation { get; private set; }

        /// <summary>Item this one was inserted beside (it shares that item's row).</summary>
        internal BaseLayoutItem Beside { get; set; }

        public void BeginInit() { }

        public void EndInit() => Changed();

        protected void Changed() => Owner?.RequestLayout();

        internal virtual int PreferredHeight(int width)
        {
            // In this stub the Custom constraints fix only the height, and only when MaxSize and
            // MinSize heights match. Widths from MinSize and MaxSize are never applied, whereas
            // DevExpress keeps an item within both on each axis.
            if (SizeConstraintsType == SizeConstraintsType.Custom && MaxSize.Height > 0 && MaxSize.Height == MinSize.Height) return MaxSize.Height;
            return size.Height > 0 ? size.Height : 24;
        }
    }

    public partial class LayoutControlItem : BaseLayoutItem
    {
        private Control control;

        public LayoutControlItem() { }

        public LayoutControlItem(LayoutControl layoutControl, Control control)
        {
            Control = control;
            layoutControl?.Root.AddItem(this);
        }

        public Control Control
        {
            get { return control; }
            set { control = value; Changed(); }
        }

        internal override int PreferredHeight(int width)
        {
            if (Size.Height > 0 || (SizeConstraintsType == SizeConstraintsType.Custom && MaxSize.Height > 0)) return base.PreferredHeight(width);
            return (control?.Height ?? 20) + 4;
        }
    }

    public partial class EmptySpaceItem : BaseLayoutItem
    {
        internal override int PreferredHeight(int width) => Size.Height > 0 ? Size.Height : 10;
    }

    public partial class SimpleSeparator : BaseLayoutItem
    {
        internal override int PreferredHeight(int width) => 6;
    }

    public partial class LayoutGroupItemCollection : Collection<BaseLayoutItem>
    {
        private readonly LayoutControlGroup group;

        internal LayoutGroupItemCollection(LayoutControlGroup group)
        {
            this.group = group;
        }

        public void AddRange(BaseLayoutItem[] items)
        {
            foreach (var i in items) Add(i);
        }

        protected override void InsertItem(int index, BaseLayoutItem item)
        {
            item.Parent = group;
            base.InsertItem(index, item);
            group.Owner?.RequestLayout();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
            group.Owner?.RequestLayout();
        }
    }

    /// <summary>A group of items, with a caption and border unless GroupBordersVisible is false.</summary>
    public partial class LayoutControlGroup : BaseLayoutItem
    {
        internal LayoutControl RootOwner;

        public LayoutControlGroup()
        {
            Items = new LayoutGroupItemCollection(this);
        }

        public override LayoutControl Owner => RootOwner ?? base.Owner;

        public LayoutGroupItemCollection Items { get; }
        public bool GroupBordersVisible { get; set; } = true;
        public DefaultBoolean EnableIndentsWithoutBorders { get; set; }
        /// <summary>
        /// LayoutMode is stored but never read, so a Flow or Table group is still laid out in
        /// stacked rows, unlike DevExpress, which flows or tabulates its items.
        /// </summary>
        public LayoutMode LayoutMode { get; set; }
        public AppearanceObject AppearanceGroup { get; } = new AppearanceObject();

        public LayoutControlItem AddItem() => AddItem(string.Empty, null);

        public LayoutControlItem AddItem(string text) => AddItem(text, null);

        public LayoutControlItem AddItem(string text, Control control)
        {
            var item = new LayoutControlItem { Text = text ?? string.Empty, Control = control, TextVisible = !string.IsNullOrEmpty(text) };
            Items.Add(item);
            return item;
        }

        public BaseLayoutItem AddItem(BaseLayoutItem item)
        {
            Items.Add(item);
            return item;
        }

        /// <summary>Adds an item beside (Left/Right) or above/below (Top/Bottom) another item of the group.</summary>
        public BaseLayoutItem AddItem(BaseLayoutItem item, BaseLayoutItem baseItem, InsertType insertType)
        {
            var index = Items.IndexOf(baseItem);
            if (index < 0) return AddItem(item);
            switch (insertType)
            {
                case InsertType.Left:
                    item.Beside = baseItem.Beside;
                    baseItem.Beside = item;
                    Items.Insert(index, item);
                    break;
                case InsertType.Right:
                    item.Beside = baseItem;
                    Items.Insert(index + 1, item);
                    break;
                case InsertType.Top:
                    Items.Insert(index, item);
                    break;
                default:
                    Items.Insert(index + 1, item);
                    break;
            }
            return item;
        }

        public LayoutControlGroup AddGroup() => AddGroup(string.Empty);

        public LayoutControlGroup AddGroup(string text)
        {
            var group = new LayoutControlGroup { Text = text ?? string.Empty };
            Items.Add(group);
            return group;
        }

        public LayoutControlGroup AddGroup(LayoutControlGroup group)
        {
            Items.Add(group);
            return group;
        }

        public void BeginUpdate() => Owner?.BeginUpdate();

        public void EndUpdate() => Owner?.EndUpdate();

        internal bool ShowsBorder => GroupBordersVisible && Parent != null;

        internal int CaptionHeight => ShowsBorder && TextVisible && Text.Length > 0 ? 20 : ShowsBorder ? 6 : 0;

        internal Utils.Padding Inner => !Padding.IsEmpty ? Padding : ShowsBorder ? new Utils.Padding(6) : new Utils.Padding(4);

        internal override int PreferredHeight(int width)
        {
            if (Items.Any(i => i.HasLocation) || Size.Height > 0 && Items.Count == 0)
            {
                var designed = Items.Where(i => i.Visible).Select(i => i.Location.Y + i.Size.Height).DefaultIfEmpty(0).Max();
                return Math.Max(designed, Size.Height > 0 && !Items.Any(i => i.HasLocation) ? Size.Height : 0) + CaptionHeight + Inner.Top + Inner.Bottom;
            }
            var inner = width - Inner.Left - Inner.Right;
            return LayoutControl.FlowHeight(this, inner) + CaptionHeight + Inner.Top + Inner.Bottom;
        }
    }

    /// <summary>Lays out its Root group's items and draws their captions and group borders.</summary>
    public partial class LayoutControl : ContainerControl, IStyleController, ISupportInitialize
    {
        private LayoutControlGroup root;
        private int updating;
        private bool laying;

        public LayoutControl()
        {
            Root = new LayoutControlGroup { Name = "Root", GroupBordersVisible = false };
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            AutoScroll = true;
        }

        public LayoutControlGroup Root
        {
            get { return root; }
            set
            {
                if (root != null) root.RootOwner = null;
                root = value;
                if (root != null) root.RootOwner = this;
                RequestLayout();
            }
        }

        /// <summary>
        /// AllowCustomizationMenu is stored only, so no right-click customization menu ever
        /// appears, unlike DevExpress, which shows one when it is true.
        /// </summary>
        public bool AllowCustomizationMenu { get; set; }
        public OptionsCustomizationForm OptionsCustomizationForm { get; } = new OptionsCustomizationForm();

        public LayoutControlItem AddItem(string text, Control control) => Root.AddItem(text, control);

        public LayoutControlItem AddItem(string text) => Root.AddItem(text);

        public LayoutControlGroup AddGroup(string text) => Root.AddGroup(text);

        public void BeginUpdate() => updating++;

        public void EndUpdate()
        {
            updating = Math.Max(0, updating - 1);
            RequestLayout();
        }

        public void BeginInit() => BeginUpdate();

        public void EndInit() => EndUpdate();

        /// <summary>
        /// BestFit only lays the items out again at their current sizes, whereas DevExpress resizes
        /// them to fit their content.
        /// </summary>
        public void BestFit() => RequestLayout();

        /// <summary>Every item of the layout, groups included.</summary>
        public IEnumerable<BaseLayoutItem> AllItems() => Walk(root);

        private static IEnumerable<BaseLayoutItem> Walk(LayoutControlGroup group)
        {
            foreach (var item in group.Items)
            {
                yield return item;
                if (item is LayoutControlGroup g) foreach (var i in Walk(g)) yield return i;
            }
        }

        internal void RequestLayout()
        {
            if (updating == 0 && !laying && IsHandleCreated) PerformLayout();
            Invalidate();
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            if (laying || updating > 0 || root == null) return;
            laying = true;
            try
            {
                var width = ClientSize.Width;
                var height = root.PreferredHeight(width);
                // items taller than the control leave room for the vertical scroll bar (Mono keeps it inside ClientSize)
                if (height > ClientSize.Height) height = root.PreferredHeight(width -= SystemInformation.VerticalScrollBarWidth);
                var area = new Rectangle(AutoScrollPosition, new Size(width, ClientSize.Height));
                root.Bounds = new Rectangle(area.X, area.Y, area.Width, Math.Max(height, area.Height));
                Place(root, root.Bounds);
                AutoScrollMinSize = new Size(0, height);
            }
            finally
            {
                laying = false;
            }
        }

        private void Place(LayoutControlGroup group, Rectangle bounds)
        {
            var pad = group.Inner;
            var inner = new Rectangle(bounds.X + pad.Left, bounds.Y + group.CaptionHeight + pad.Top,
                Math.Max(0, bounds.Width - pad.Left - pad.Right), Math.Max(0, bounds.Height - group.CaptionHeight - pad.Top - pad.Bottom));
            var items = group.Items.ToList();
            foreach (var item in items.Where(i => !i.Visible)) Hide(item);
            var visible = items.Where(i => i.Visible).ToList();
            var labelWidth = LabelWidth(visible);
            if (visible.Any(i => i.HasLocation))
            {
                var designWidth = Math.Max(1, visible.Max(i => i.Location.X + i.Size.Width));
                var scale = inner.Width / (double)designWidth;
                foreach (var item in visible)
                {
                    var x = inner.X + (int)(item.Location.X * scale);
                    var r = new Rectangle(x, inner.Y + item.Location.Y, inner.X + (int)((item.Location.X + item.Size.Width) * scale) - x, item.Size.Height > 0 ? item.Size.Height : item.PreferredHeight(inner.Width));
                    PlaceItem(item, r, labelWidth);
                }
                return;
            }
            var y = inner.Y;
            for (var i = 0; i < visible.Count;)
            {
                var row = new List<BaseLayoutItem> { visible[i++] };
                while (i < visible.Count && visible[i].Beside != null && row.Contains(visible[i].Beside)) row.Add(visible[i++]);
                var width = inner.Width / row.Count;
                var height = row.Max(r => r.PreferredHeight(width));
                for (var k = 0; k < row.Count; k++)
                {
                    PlaceItem(row[k], new Rectangle(inner.X + k * width, y, k == row.Count - 1 ? inner.Right - (inner.X + k * width) : width, height), row.Count > 1 ? -1 : labelWidth);
                }
                y += height + 2;
            }
        }

        /// <summary>Height of a group's items stacked in rows.</summary>
        internal static int FlowHeight(LayoutControlGroup group, int width)
        {
            var visible = group.Items.Where(i => i.Visible).ToList();
            var height = 0;
            for (var i = 0; i < visible.Count;)
            {
                var row = new List<BaseLayoutItem> { visible[i++] };
                while (i < visible.Count && visible[i].Beside != null && row.Contains(visible[i].Beside)) row.Add(visible[i++]);
                height += row.Max(r => r.PreferredHeight(width / row.Count)) + 2;
            }
            return height;
        }

        private int LabelWidth(IEnumerable<BaseLayoutItem> items)
        {
            var width = 0;
            foreach (var item in items.OfType<LayoutControlItem>().Where(ShowsText))
            {
                width = Math.Max(width, item.TextSize.Width > 0 ? item.TextSize.Width : TextRenderer.MeasureText(item.Text, Font).Width);
            }
            return width;
        }

        private static bool ShowsText(BaseLayoutItem item) => item.TextVisible && item.Text.Length > 0;

        private void PlaceItem(BaseLayoutItem item, Rectangle r, int labelWidth)
        {
            item.Bounds = r;
            if (item is LayoutControlGroup group)
            {
                Place(group, r);
                return;
            }
            var control = (item as LayoutControlItem)?.Control;
            if (control == null) return;
            if (control.Parent != this) Controls.Add(control);
            control.Visible = true;
            var text = ShowsText(item) ? (labelWidth < 0 ? TextRenderer.MeasureText(item.Text, Font).Width : labelWidth) + 6 : 0;
            control.Bounds = new Rectangle(r.X + 2 + text, r.Y + 2, Math.Max(0, r.Width - 4 - text), Math.Max(0, r.Height - 4));
        }

        private static void Hide(BaseLayoutItem item)
        {
            if (item is LayoutControlItem i && i.Control != null) i.Control.Visible = false;
            if (item is LayoutControlGroup g) foreach (var child in g.Items) Hide(child);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (root != null) PaintGroup(e.Graphics, root);
        }

        private void PaintGroup(Graphics g, LayoutControlGroup group)
        {
            if (group.ShowsBorder)
            {
                var r = group.Bounds;
                var top = r.Y + (group.CaptionHeight > 6 ? 9 : 2);
                ControlPaint.DrawBorder(g, new Rectangle(r.X + 1, top, r.Width - 2, r.Bottom - top - 1), SystemColors.ControlDark, ButtonBorderStyle.Solid);
                if (group.CaptionHeight > 6)
                {
                    var size = TextRenderer.MeasureText(group.Text, Font);
                    var caption = new Rectangle(r.X + 8, r.Y + 2, size.Width + 4, size.Height);
                    using (var brush = new SolidBrush(BackColor)) g.FillRectangle(brush, caption);
                    TextRenderer.DrawText(g, group.Text, new Font(Font, FontStyle.Bold), caption, ForeColor, TextFormatFlags.Left);
                }
            }
            foreach (var item in group.Items.Where(i => i.Visible))
            {
                if (item is LayoutControlGroup child)
                {
                    PaintGroup(g, child);
                }
                else if (item is LayoutControlItem control && ShowsText(item) && control.Control != null)
                {
                    var r = item.Bounds;
                    var textBounds = new Rectangle(r.X + 2, r.Y + 2, control.Control.Left - r.X - 4, r.Height > 40 ? 20 : r.Height - 4);
                    var font = item.AppearanceItemCaption.HasFont ? item.AppearanceItemCaption.Font : Font;
                    var color = item.AppearanceItemCaption.ForeColor.IsEmpty ? ForeColor : item.AppearanceItemCaption.ForeColor;
                    TextRenderer.DrawText(g, item.Text, font, textBounds, color, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                }
            }
        }
    }
}
