// Part of the DevExpress stand-in (stubs/DevExpress): grid members the warehouse screens call:
// OptionsNavigation.EnterMoveNextColumn.
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Grid
{
    /// <summary>How the focus moves in a view; EnterMoveNextColumn: Enter moves to the next column.</summary>
    public partial class GridOptionsNavigation : ViewOptionsBase
    {
        private bool enterMoveNextColumn;

        public bool EnterMoveNextColumn { get { return enterMoveNextColumn; } set { Set(ref enterMoveNextColumn, value); } }
    }
}
