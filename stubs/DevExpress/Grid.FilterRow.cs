// Stand-in for DevExpress WinForms (no registry serves it), built on System.Windows.Forms and written from
// WelroRex's callers: the grid's auto filter row (GridView.OptionsView.ShowAutoFilterRow), a text box under each
// column's header; a row is shown while its shown text in every column contains what was typed in that column's box
// (case-insensitive), together with the find panel's search. No DevExpress code is used.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Grid
{
    public partial class GridView
    {
        private readonly Dictionary<GridColumn, TextBox> filterBoxes = new Dictionary<GridColumn, TextBox>();
        private bool filterRowWired, filterBoxesToPlace;

        /// <summary>True when the filter row is off, or the row's shown text in each column contains that column's typed text.</summary>
        private bool MatchesAutoFilter(int listIndex)
        {
            if (!OptionsView.ShowAutoFilterRow) return true;
            foreach (var filter in filterBoxes)
            {
                if (filter.Value.Text.Length == 0) continue;
                var text = GetDisplayText(listIndex, filter.Key, GetListValue(listIndex, filter.Key));
                if (text == null || text.IndexOf(filter.Value.Text, StringComparison.CurrentCultureIgnoreCase) < 0) return false;
            }
            return true;
        }

        /// <summary>Puts a filter box under each shown column's header while the filter row is on (the headers grow to hold them).</summary>
        private void ApplyAutoFilterRow()
        {
            var on = OptionsView.ShowAutoFilterRow && OptionsView.ShowColumnHeaders;
            foreach (var column in filterBoxes.Keys.Where(c => !on || !shown.Contains(c)).ToList())
            {
                filterBoxes[column].Dispose();
                filterBoxes.Remove(column);
            }
            if (!on)
            {
                Table.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
                return;
            }
            foreach (var column in shown.Where(c => !filterBoxes.ContainsKey(c)))
            {
                // Every column gets a plain text box here, whereas DevExpress's auto filter row
                // edits each column's filter with an editor of that column's kind.
                var box = new TextBox { BorderStyle = BorderStyle.FixedSingle, Name = "filter" + column.FieldName };
                box.TextChanged += (s, e) => RefreshData();
                filterBoxes.Add(column, box);
                Table.Controls.Add(box);
            }
            if (filterBoxes.Count == 0) return;
            if (!filterRowWired)
            {
                filterRowWired = true;
                Table.ColumnWidthChanged += (s, e) => PlaceFilterBoxesLater();
                Table.ColumnDisplayIndexChanged += (s, e) => PlaceFilterBoxesLater();
                Table.Scroll += (s, e) => PlaceFilterBoxes();
                Table.Layout += (s, e) => PlaceFilterBoxesLater();
                Table.CellPainting += PaintCaptionAboveFilterBox;
            }
            Table.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            Table.ColumnHeadersHeight = TextRenderer.MeasureText("Ag", Table.Font).Height + 8 + filterBoxes.Values.First().PreferredHeight;
            PlaceFilterBoxesLater();
        }

        /// <summary>Places the boxes once the columns have settled (a layout change moves every column many times).</summary>
        private void PlaceFilterBoxesLater()
        {
            if (filterBoxesToPlace) return;
            if (!Table.IsHandleCreated) return;                 // its first layout on screen places them
            filterBoxesToPlace = true;
            Table.BeginInvoke((Action)(() => { filterBoxesToPlace = false; PlaceFilterBoxes(); }));
        }

        /// <summary>A header's caption is drawn in the part of the header above its filter box.</summary>
        private void PaintCaptionAboveFilterBox(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex != -1 || e.ColumnIndex < 0 || filterBoxes.Count == 0) return;
            var caption = new Rectangle(e.CellBounds.X + 3, e.CellBounds.Y + 2, e.CellBounds.Width - 6, e.CellBounds.Height - filterBoxes.Values.First().PreferredHeight - 4);
            e.Paint(e.ClipBounds, e.PaintParts & ~DataGridViewPaintParts.ContentForeground);
            TextRenderer.DrawText(e.Graphics, Convert.ToString(e.FormattedValue), e.CellStyle.Font, caption, e.CellStyle.ForeColor,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            e.Handled = true;
        }

        private void PlaceFilterBoxes()
        {
            foreach (var filter in filterBoxes)
            {
                var index = shown.IndexOf(filter.Key);
                var header = index >= 0 && index < Table.ColumnCount ? Table.GetCellDisplayRectangle(index, -1, false) : Rectangle.Empty;
                filter.Value.Visible = header.Width > 4;
                if (filter.Value.Visible) filter.Value.Bounds = new Rectangle(header.X + 1, header.Bottom - filter.Value.PreferredHeight - 1, header.Width - 2, filter.Value.PreferredHeight);
            }
        }
    }
}
