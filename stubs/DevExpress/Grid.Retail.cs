// Part of the DevExpress stand-in (stubs/DevExpress): grid members the retail screens call:
// RowCellClick, raised when a data cell is clicked with the mouse. No DevExpress code is used.
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Grid
{
    /// <summary>A click on a data cell: the row, the column, the cell's value and the mouse.</summary>
    public partial class RowCellClickEventArgs : MouseEventArgs
    {
        public RowCellClickEventArgs(MouseEventArgs e, int rowHandle, GridColumn column, object cellValue)
            : base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
        {
            RowHandle = rowHandle;
            Column = column;
            CellValue = cellValue;
        }

        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object CellValue { get; }
        public bool Handled { get; set; }
    }

    public delegate void RowCellClickEventHandler(object sender, RowCellClickEventArgs e);

    public partial class GridView
    {
        private RowCellClickEventHandler rowCellClick;
        private bool rowCellClickWired;

        /// <summary>Raised when a data cell is clicked (the table's cell mouse click).</summary>
        public event RowCellClickEventHandler RowCellClick
        {
            add
            {
                rowCellClick += value;
                if (!rowCellClickWired && Table != null)
                {
                    rowCellClickWired = true;
                    Table.CellMouseClick += TableCellMouseClick;
                }
            }
            remove { rowCellClick -= value; }
        }

        private void TableCellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (rowCellClick == null || !IsDataRow(e.RowIndex) || e.ColumnIndex < 0 || e.ColumnIndex >= shown.Count) return;
            var column = shown[e.ColumnIndex];
            var p = Grid.PointToClient(Table.PointToScreen(Table.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false).Location));
            var mouse = new MouseEventArgs(e.Button, e.Clicks, p.X + e.X, p.Y + e.Y, e.Delta);
            // Nothing here reads Handled after the handlers run. In DevExpress, Handled set to
            // true stops the grid's own processing of the click.
            rowCellClick(this, new RowCellClickEventArgs(mouse, e.RowIndex, column, GetRowCellValue(e.RowIndex, column)));
        }
    }
}
