// Part of the DevExpress stand-in (stubs/DevExpress): grid members the accounting screens call: the new-item
// row of an editable view over a list that takes new items (OptionsView.NewItemRowPosition): an empty row after the
// data rows, focused as GridControl.NewItemRowHandle; a value typed into it adds an item to the list (AddNewRow), raises
// InitNewRow and goes into the new row; a handler of the change may close the editor. A footer total
// shows as soon as its summary type is set. The focus rectangle style and the active editor.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DrawFocusRectStyle { None, CellFocus, RowFocus, RowFullFocus }

    public partial class InitNewRowEventArgs : EventArgs
    {
        public InitNewRowEventArgs(int rowHandle)
        {
            RowHandle = rowHandle;
        }

        public int RowHandle { get; }
    }

    public delegate void InitNewRowEventHandler(object sender, InitNewRowEventArgs e);

    public partial class GridView
    {
        /// <summary>Raised when a row has been added through the new-item row (or AddNewRow); the row is focused.</summary>
        public event InitNewRowEventHandler InitNewRow;

        public DrawFocusRectStyle FocusRectStyle { get; set; } = DrawFocusRectStyle.CellFocus;

        /// <summary>The new-item row shows when it is asked for, the view is editable and its list takes new items.</summary>
        internal bool NewItemRowShown =>
            Table != null && OptionsView.NewItemRowPosition != NewItemRowPosition.None && OptionsBehavior.Editable
            && !OptionsBehavior.ReadOnly && list is IBindingList bindingList && bindingList.AllowNew;

        /// <summary>Rows of the table beyond the data rows (the new-item row).</summary>
        internal int NewItemRowCount => NewItemRowShown ? 1 : 0;

        /// <summary>The row handle of a row of the table: the new-item row's handle for the row after the data rows.</summary>
        internal int HandleOfTableRow(int index) =>
            index == rows.Count && NewItemRowShown ? GridControl.NewItemRowHandle : index;

        /// <summary>The row a value typed into a table row goes to: typed into the new-item row, a new row first.</summary>
        internal int PushRow(int index)
        {
            if (HandleOfTableRow(index) != GridControl.NewItemRowHandle) return index;
            AddNewRow();
            return focusedRowHandle;
        }

        private bool pushing;

        /// <summary>Computes the footer's totals again (a column's summary type changed).</summary>
        internal void RefreshFooter() => UpdateFooter();

        /// <summary>
        /// Takes a value the table's editor commits (into a new row when typed into the new-item row). The value is
        /// posted as in DevExpress, so CloseEditor / UpdateCurrentRow called by the handlers of the change do not end
        /// the table's edit again (which would post the same value again, and again).
        /// </summary>
        private void PushValue(DataGridViewCellValueEventArgs e)
        {
            if (e.ColumnIndex >= shown.Count || pushing) return;
            // an in-place editor posts its EditValue (a lookup its key), and only when the user changed it
            var value = e.Value;
            if (Table.EditingControl is DevExpress.XtraEditors.Repository.InPlaceEditorHost host)
            {
                if (host.Editor == null || !host.Editor.IsModified) return;
                value = host.Editor.EditValue;
                host.Editor.IsModified = false;
            }
            pushing = true;
            try
            {
                SetRowCellValue(PushRow(e.RowIndex), shown[e.ColumnIndex], value);
            }
            finally
            {
                pushing = false;
            }
        }

        /// <summary>Focuses the new-item row (its table row, when the table shows it).</summary>
        internal void FocusNewItemRow()
        {
            if (Table.ColumnCount > 0 && rows.Count < Table.RowCount)
            {
                var col = Table.CurrentCell?.ColumnIndex ?? FirstVisibleTableColumn();
                if (col >= 0 && (Table.CurrentCell == null || Table.CurrentCell.RowIndex != rows.Count))
                {
                    try { Table.CurrentCell = Table[col, rows.Count]; } catch (InvalidOperationException) { }
                }
            }
            SetFocused(GridControl.NewItemRowHandle);
        }

        /// <summary>Adds a new item to the list, focuses its row and raises InitNewRow.</summary>
        public void AddNewRow()
        {
            if (!(list is IBindingList bindingList) || !bindingList.AllowNew) return;
            object row;
            building = true;
            try
            {
                row = bindingList.AddNew();
                (bindingList as ICancelAddNew)?.EndNew(list.IndexOf(row));
            }
            finally
            {
                building = false;
            }
            ApplyRows();
            var handle = GetRowHandle(list.IndexOf(row));
            FocusedRowHandle = handle;
            InitNewRow?.Invoke(this, new InitNewRowEventArgs(handle));
        }
    }
}
