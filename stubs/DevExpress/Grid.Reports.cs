// Part of the DevExpress stand-in (stubs/DevExpress): grid members the report screens call (issue 19): the focus
// rectangle style of a view (kept, the table always marks the whole focused row).
namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DrawFocusRectStyle { None, CellFocus, RowFocus, RowFullFocus }

    public partial class GridView
    {
        public DrawFocusRectStyle FocusRectStyle { get; set; } = DrawFocusRectStyle.CellFocus;
    }
}
