// Part of the DevExpress stand-in (stubs/DevExpress): layout members the product screens call: Add on a
// group, the table-layout options of groups and items (held; the stand-in places items by their designed locations
// and rows), AllowCustomization.
using System.Collections.Generic;
using System.Windows.Forms;

namespace DevExpress.XtraLayout
{
    public partial class ColumnDefinition
    {
        public SizeType SizeType { get; set; } = SizeType.AutoSize;
        public double Width { get; set; }
    }

    public partial class RowDefinition
    {
        public SizeType SizeType { get; set; } = SizeType.AutoSize;
        public double Height { get; set; }
    }

    /// <summary>The columns and rows of a group in LayoutMode.Table.</summary>
    public partial class OptionsTableLayoutGroup
    {
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
    }

    /// <summary>The cell of an item in its group's table layout.</summary>
    public partial class OptionsTableLayoutItem
    {
        public int ColumnIndex { get; set; }
        public int RowIndex { get; set; }
        public int ColumnSpan { get; set; } = 1;
        public int RowSpan { get; set; } = 1;
    }

    public abstract partial class BaseLayoutItem
    {
        public OptionsTableLayoutItem OptionsTableLayoutItem { get; } = new OptionsTableLayoutItem();
    }

    public partial class LayoutControlGroup
    {
        public OptionsTableLayoutGroup OptionsTableLayoutGroup { get; } = new OptionsTableLayoutGroup();

        /// <summary>Adds an item at the end of the group.</summary>
        public BaseLayoutItem Add(BaseLayoutItem item) => AddItem(item);
    }

    public partial class LayoutControl
    {
        /// <summary>Whether the user may rearrange the layout at run time (the stand-in offers no customization).</summary>
        public bool AllowCustomization { get; set; }
    }
}
