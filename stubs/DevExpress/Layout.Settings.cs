// Part of the DevExpress stand-in (stubs/DevExpress): layout and grid members the settings screens call:
// the caption's place of a layout item (TextLocation) and the grid view's repaint (Invalidate).
namespace DevExpress.Utils
{
    public enum Locations { Default, Left, Top, Right, Bottom }
}

namespace DevExpress.XtraLayout
{
    public partial class LayoutControlItem
    {
        /// <summary>Where the caption stands; the stand-in lays captions out to the left of the control.</summary>
        public DevExpress.Utils.Locations TextLocation { get; set; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public partial class GridView
    {
        /// <summary>Repaints the rows (cell appearances may have changed).</summary>
        public void Invalidate() => InvalidateTable();
    }
}
