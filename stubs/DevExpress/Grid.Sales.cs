// Part of the DevExpress stand-in (stubs/DevExpress): grid members the sales screens call (issue 13):
// OptionsNavigation (the same shape as issue 11's Grid.Warehouse.cs; one of the two goes at the merge).
namespace DevExpress.XtraGrid.Views.Grid
{
    /// <summary>How the focus moves in a view; EnterMoveNextColumn: Enter moves to the next column.</summary>
    public partial class GridOptionsNavigation : ViewOptionsBase
    {
        private bool enterMoveNextColumn;

        public bool EnterMoveNextColumn { get { return enterMoveNextColumn; } set { Set(ref enterMoveNextColumn, value); } }
    }

    public partial class GridView
    {
        public GridOptionsNavigation OptionsNavigation { get; } = new GridOptionsNavigation();
    }
}
