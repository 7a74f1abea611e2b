// Part of the DevExpress stand-in (stubs/DevExpress): grid members the warehouse screens call (issue 11):
// CustomRowCellEdit, through which a row's cell gets its own repository item (same shape as issue 10's).
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Grid
{
    public partial class CustomRowCellEditEventArgs : EventArgs
    {
        public int RowHandle { get; internal set; }
        public GridColumn Column { get; internal set; }
        public object CellValue { get; internal set; }
        public RepositoryItem RepositoryItem { get; set; }
    }

    public delegate void CustomRowCellEditEventHandler(object sender, CustomRowCellEditEventArgs e);

    public partial class GridView
    {
        private CustomRowCellEditEventHandler customRowCellEdit;
        private bool customRowCellEditWired;

        /// <summary>Asks for the repository item of one cell; the cell shows its value through that item.</summary>
        public event CustomRowCellEditEventHandler CustomRowCellEdit
        {
            add
            {
                customRowCellEdit += value;
                if (!customRowCellEditWired && Table != null)
                {
                    customRowCellEditWired = true;
                    Table.CellFormatting += FormatCustomRowCell;
                }
            }
            remove { customRowCellEdit -= value; }
        }

        /// <summary>The repository item of a cell: the one CustomRowCellEdit gives, else the column's.</summary>
        public RepositoryItem GetRowCellRepositoryItem(int rowHandle, GridColumn column)
        {
            var args = new CustomRowCellEditEventArgs
            {
                RowHandle = rowHandle,
                Column = column,
                CellValue = GetRowCellValue(rowHandle, column),
                RepositoryItem = column?.ColumnEdit
            };
            customRowCellEdit?.Invoke(this, args);
            return args.RepositoryItem;
        }

        private void FormatCustomRowCell(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (customRowCellEdit == null || e.RowIndex < 0 || e.RowIndex >= RowCount || e.ColumnIndex >= shown.Count) return;
            var column = shown[e.ColumnIndex];
            var item = GetRowCellRepositoryItem(e.RowIndex, column);
            if (item == null || item == column.ColumnEdit || Table.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn) return;
            e.Value = item.GetDisplayText(GetRowCellValue(e.RowIndex, column));
            e.FormattingApplied = true;
        }
    }
}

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

        /// <summary>The in-place editor being edited, when it is one of the stand-in's editors; else null.</summary>
        public DevExpress.XtraEditors.BaseEdit ActiveEditor => Table?.EditingControl as DevExpress.XtraEditors.BaseEdit;
    }
}
