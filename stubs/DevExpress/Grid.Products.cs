// Part of the DevExpress stand-in (stubs/DevExpress): grid members the product screens call:
// CustomRowCellEdit, through which a row's cell gets its own repository item (its display text comes from that item).
using System;
using System.Linq;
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
            // Check-box columns are skipped here, so their cells don't show the custom item's
            // text. DevExpress shows every cell through the item that CustomRowCellEdit gives it.
            if (item == null || item == column.ColumnEdit || Table.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn) return;
            e.Value = item.GetDisplayText(GetRowCellValue(e.RowIndex, column));
            e.FormattingApplied = true;
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public enum FixedStyle { None, Left, Right }

    public partial class GridColumn
    {
        /// <summary>Pins the column to a side of the grid: it is shown first (Left) or last (Right).</summary>
        public FixedStyle Fixed
        {
            get { return fixedStyle; }
            set
            {
                fixedStyle = value;
                if (View == null || !Visible) return;
                // This stub only moves VisibleIndex, and only when the column has a view and is
                // visible. DevExpress also keeps fixed columns in place when the rows scroll
                // sideways.
                if (value == FixedStyle.Right) VisibleIndex = View.Columns.Count;
                else if (value == FixedStyle.Left) VisibleIndex = 0;
            }
        }

        private FixedStyle fixedStyle;
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    /// <summary>Appearances of a grid view's parts; Row is the rows' font and colours.</summary>
    public partial class GridViewAppearances
    {
        public DevExpress.Utils.AppearanceObject Row { get; } = new DevExpress.Utils.AppearanceObject();
    }

    public partial class GridView
    {
        public GridViewAppearances Appearance { get; } = new GridViewAppearances();

        /// <summary>Whether the view's grid has the keyboard focus.</summary>
        public bool IsFocusedView => Grid != null && Grid.ContainsFocus;

        /// <summary>The in-place editor of the cell being edited (a cell with a repository item); else null.</summary>
        public DevExpress.XtraEditors.BaseEdit ActiveEditor => (Table?.EditingControl as DevExpress.XtraEditors.Repository.InPlaceEditorHost)?.Editor;

        /// <summary>The filter applied to the rows; setting an empty text clears the find filter.</summary>
        public string ActiveFilterString
        {
            get { return FindFilterText; }
            // DevExpress applies the value as filter criteria. This stub keeps only the LIKE texts
            // as find text and drops the other operators.
            set { ApplyFindFilter(LikeText(value ?? string.Empty)); }
        }

        /// <summary>A criteria "[A] LIKE '%x%' OR [B] LIKE '%x%'" filters as the find text x (rows with x in a column).</summary>
        private static string LikeText(string criteria)
        {
            var likes = System.Text.RegularExpressions.Regex.Matches(criteria, @"LIKE\s+'%?((?:[^']|'')*?)%?'", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (likes.Count == 0) return criteria;
            return string.Join(" ", likes.Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value.Replace("''", "'")).Distinct());
        }
    }
}
