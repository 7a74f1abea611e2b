// Part of the DevExpress stand-in (stubs/DevExpress): the grid's in-place editors. A cell whose column has
// a ColumnEdit (or whose row gets one through CustomRowCellEdit) is edited by an editor of that item's kind, made for
// the edit over the item itself, so the item's events (KeyDown, Validating, EditValueChanged, ButtonClick, CloseUp, ...)
// come with the active editor as the sender. Enter, Tab and Escape reach the editor's KeyDown before the grid takes
// them; a modified value is validated, then posted to the row as the editor's EditValue (a lookup posts its key). The
// focused cell shows the editor's buttons, and a click on one opens the editor and presses the button.
// No DevExpress code is used.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraEditors.Repository
{
    public partial class RepositoryItem
    {
        /// <summary>An editor of this item's kind whose Properties are this very item (null: the cell edits as text). The
        /// value an editor gives itself while it is made is not a change of the item's.</summary>
        internal BaseEdit CreateInPlaceEditor()
        {
            BaseEdit.InPlaceProperties = this;
            try
            {
                return CreateEditor();
            }
            finally
            {
                BaseEdit.InPlaceProperties = null;
            }
        }

        protected internal virtual BaseEdit CreateEditor() => null;
    }

    public partial class RepositoryItemTextEdit
    {
        protected internal override BaseEdit CreateEditor() => new TextEdit();

        protected internal override DataGridViewColumn CreateGridColumn() => new InPlaceEditColumn();
    }

    public partial class RepositoryItemMemoEdit
    {
        protected internal override BaseEdit CreateEditor() => new MemoEdit();
    }

    public partial class RepositoryItemButtonEdit
    {
        protected internal override BaseEdit CreateEditor() => new ButtonEdit();
    }

    public partial class RepositoryItemComboBox
    {
        protected internal override BaseEdit CreateEditor() => new ComboBoxEdit();
    }

    public partial class RepositoryItemLookUpEdit
    {
        protected internal override BaseEdit CreateEditor() => new LookUpEdit();
    }

    public partial class RepositoryItemSearchLookUpEdit
    {
        protected internal override BaseEdit CreateEditor() => new SearchLookUpEdit();
    }

    public partial class RepositoryItemDateEdit
    {
        protected internal override BaseEdit CreateEditor() => new DateEdit();
    }

    public partial class RepositoryItemSpinEdit
    {
        protected internal override BaseEdit CreateEditor() => new SpinEdit();
    }

    public partial class RepositoryItemCalcEdit
    {
        protected internal override BaseEdit CreateEditor() => new CalcEdit();
    }

    /// <summary>Column of the table whose cells are edited by their repository item's editor.</summary>
    internal sealed class InPlaceEditColumn : DataGridViewColumn
    {
        public InPlaceEditColumn() : base(new InPlaceEditCell())
        {
        }
    }

    /// <summary>A text cell edited by its repository item's editor, showing the editor's buttons when focused.</summary>
    internal sealed class InPlaceEditCell : DataGridViewTextBoxCell
    {
        public override Type EditType => typeof(InPlaceEditorHost);

        internal GridView View => (OwningColumn?.Tag as GridColumn)?.View;

        /// <summary>The repository item of this column's cell in a table row (the row's own, through CustomRowCellEdit).</summary>
        private RepositoryItem ItemAt(int rowIndex) => View?.GetRowCellRepositoryItem(View.HandleOfTableRow(rowIndex), (GridColumn)OwningColumn.Tag);

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            var host = (InPlaceEditorHost)DataGridView.EditingControl;
            host.Attach(ItemAt(rowIndex), View.GetRowCellValue(View.HandleOfTableRow(rowIndex), (GridColumn)OwningColumn.Tag), dataGridViewCellStyle);
        }

        public override void PositionEditingControl(bool setLocation, bool setSize, Rectangle cellBounds, Rectangle cellClip, DataGridViewCellStyle cellStyle,
            bool singleVerticalBorderAdded, bool singleHorizontalBorderAdded, bool isFirstDisplayedColumn, bool isFirstDisplayedRow)
        {
            var host = DataGridView.EditingControl;
            if (setLocation) host.Location = cellBounds.Location;
            if (setSize) host.Size = new Size(cellBounds.Width - 1, cellBounds.Height - 1);
        }

        /// <summary>The table commits the editor's EditValue (a lookup's key), not its text parsed as the cell's type.</summary>
        public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
        {
            return DataGridView?.EditingControl is InPlaceEditorHost host && host.Editor != null ? host.Editor.EditValue
                : base.ParseFormattedValue(formattedValue, cellStyle, formattedValueTypeConverter, valueTypeConverter);
        }

        public override bool KeyEntersEditMode(KeyEventArgs e)
        {
            return base.KeyEntersEditMode(e) || e.KeyCode == Keys.F2 || e.KeyCode == Keys.F4;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value,
            object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            var texts = new string[0];
            var buttons = IsInEditMode ? new Rectangle[0] : ButtonBounds(cellBounds, rowIndex, out texts);
            if (buttons.Length > 0) cellBounds.Width -= buttons.Sum(b => b.Width);
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            for (var i = 0; i < buttons.Length; i++)
            {
                ControlPaint.DrawButton(graphics, buttons[i], ButtonState.Normal);
                TextRenderer.DrawText(graphics, texts[i], cellStyle.Font, buttons[i], SystemColors.ControlText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
            }
        }

        /// <summary>The buttons an item's editor shows, right to left: a popup's arrow (null) first, then its visible buttons.</summary>
        internal static EditorButton[] ShownButtons(RepositoryItemButtonEdit item)
        {
            var buttons = item.Buttons.Where(b => b.Visible && !(item is RepositoryItemPopupBase && (b.Kind == ButtonPredefines.Combo || b.Kind == ButtonPredefines.DropDown)));
            return (item is RepositoryItemPopupBase ? new EditorButton[] { null }.Concat(buttons) : buttons).ToArray();
        }

        /// <summary>Where the cell draws its editor's buttons, right to left as the editor docks them; none unless shown.</summary>
        internal Rectangle[] ButtonBounds(Rectangle cellBounds, int rowIndex, out string[] texts)
        {
            texts = new string[0];
            if (View == null || DataGridView == null || rowIndex < 0 || !(ItemAt(rowIndex) is RepositoryItemButtonEdit item)
                || item.ReadOnly || OwningColumn.ReadOnly || !View.ShowsButtons(rowIndex, ColumnIndex))
                return new Rectangle[0];
            texts = ShownButtons(item).Select(b => b?.DisplayText ?? "▼").ToArray();
            var bounds = new Rectangle[texts.Length];
            var right = cellBounds.Right - 1;
            for (var i = 0; i < texts.Length; i++)
            {
                var width = Math.Max(18, TextRenderer.MeasureText(texts[i], DataGridView.Font).Width + 6);
                right -= width;
                bounds[i] = new Rectangle(right, cellBounds.Top + 1, width, cellBounds.Height - 3);
            }
            return bounds;
        }
    }

    /// <summary>The table's editing control: holds the editor made for one edit (disposed with the host when it ends).</summary>
    internal sealed class InPlaceEditorHost : Panel, IDataGridViewEditingControl
    {
        public BaseEdit Editor { get; private set; }

        public DataGridView EditingControlDataGridView { get; set; }

        public int EditingControlRowIndex { get; set; }

        public bool EditingControlValueChanged { get; set; }

        public Cursor EditingPanelCursor => Cursors.Default;

        public bool RepositionEditingControlOnValueChange => false;

        /// <summary>The text the table commits; the value posted to the row is the editor's EditValue.</summary>
        public object EditingControlFormattedValue
        {
            get { return Editor?.Text ?? string.Empty; }
            set { }
        }

        internal void Attach(RepositoryItem item, object value, DataGridViewCellStyle style)
        {
            Editor = item?.CreateInPlaceEditor() ?? new TextEdit();
            Editor.CausesValidation = false;
            Editor.Dock = DockStyle.Fill;
            Editor.SetInPlaceValue(value);
            Editor.EditValueChanged += (s, e) =>
            {
                // an edit begun on the new-item row adds the new row (InitNewRow) under the editor, as the user starts it
                if (EditingControlDataGridView?.CurrentCell is InPlaceEditCell cell) cell.View?.PushRow(cell.RowIndex);
                EditingControlValueChanged = true;
                EditingControlDataGridView?.NotifyCurrentCellDirty(true);
            };
            Controls.Add(Editor);
            ApplyCellStyleToEditingControl(style);
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context) => EditingControlFormattedValue;

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            Font = dataGridViewCellStyle.Font;
        }

        public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey) => !dataGridViewWantsInputKey;

        public void PrepareEditingControlForEdit(bool selectAll)
        {
            if (Editor == null) return;
            Editor.Focus();
            if (selectAll) Editor.SelectAll();
        }

        /// <summary>Enter, Tab and Escape go to the editor's KeyDown first; the grid takes them when it leaves them unhandled.</summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            var key = keyData & Keys.KeyCode;
            if (Editor != null && (key == Keys.Return || key == Keys.Tab || key == Keys.Escape))
            {
                var e = new KeyEventArgs(keyData);
                Editor.RaiseInPlaceKeyDown(e);
                if (e.Handled || IsDisposed) return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>A character typed on the cell that opened the editor goes into the editor's text.</summary>
        internal void TypeChar(char c)
        {
            var box = Editor?.Controls.OfType<TextBox>().FirstOrDefault() ?? Editor?.Controls.OfType<NumericUpDown>().SelectMany(n => n.Controls.OfType<TextBox>()).FirstOrDefault();
            if (box != null && !box.ReadOnly) box.SelectedText = c.ToString();
        }
    }
}

namespace DevExpress.XtraEditors
{
    public abstract partial class BaseEdit
    {
        /// <summary>Settings an editor made for a grid cell takes instead of its own, while it is made (RepositoryItem.CreateInPlaceEditor).</summary>
        [ThreadStatic]
        internal static RepositoryItem InPlaceProperties;

        /// <summary>Shows the cell's value as the editor's value, not as a change of the user's.</summary>
        internal void SetInPlaceValue(object value)
        {
            editValue = value == DBNull.Value ? null : value;
            RefreshDisplay();
            IsModified = false;
        }

        internal void RaiseInPlaceKeyDown(KeyEventArgs e) => OnKeyDown(e);

        protected override void Dispose(bool disposing)
        {
            if (disposing) properties.PropertiesChanged -= PropertiesChangedHandler;
            base.Dispose(disposing);
        }
    }

    public partial class ButtonEdit
    {
        private void ButtonsChangedHandler(object sender, EventArgs e) => BuildButtons();

        protected override void Dispose(bool disposing)
        {
            if (disposing) Properties.Buttons.Changed -= ButtonsChangedHandler;
            base.Dispose(disposing);
        }
    }

    public partial class SpinEdit
    {
        public override void SelectAll() => Spin.Select(0, Spin.Text.Length);
    }

    public partial class ComboBoxEdit
    {
        private void ItemsChangedHandler(object sender, EventArgs e) => FillItems();

        protected override void Dispose(bool disposing)
        {
            if (disposing) Properties.Items.Changed -= ItemsChangedHandler;
            base.Dispose(disposing);
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public partial class GridView
    {
        /// <summary>Whether a table cell shows its editor's buttons (OptionsView.ShowButtonMode; Default: the focused cell).</summary>
        internal bool ShowsButtons(int tableRow, int tableColumn)
        {
            var current = Table.CurrentCell;
            switch (OptionsView.ShowButtonMode)
            {
                case ShowButtonModeEnum.ShowAlways: return true;
                case ShowButtonModeEnum.ShowOnlyInEditor: return false;
                case ShowButtonModeEnum.ShowForFocusedRow: return current != null && current.RowIndex == tableRow;
                default: return current != null && current.RowIndex == tableRow && current.ColumnIndex == tableColumn;
            }
        }

        private void WireInPlaceEditors(DataGridView t)
        {
            // a modified editor is validated (its Validating, with the editor as the sender) before its value is posted
            t.CellValidating += (s, e) =>
            {
                if (t.EditingControl is InPlaceEditorHost host && host.Editor != null && host.Editor.IsModified && !host.Editor.DoValidate()) e.Cancel = true;
            };
            // the key that opened the editor (the table begins the edit, the character comes to the table)
            t.KeyPress += (s, e) =>
            {
                if (char.IsControl(e.KeyChar) || !t.IsCurrentCellInEditMode) return;
                if (!(t.EditingControl is InPlaceEditorHost host)) return;
                host.TypeChar(e.KeyChar);
                e.Handled = true;
            };
            // the focused cell draws its editor's buttons: a focus move redraws the cells that have editors
            t.CurrentCellChanged += (s, e) => { if (t.Columns.OfType<InPlaceEditColumn>().Any()) t.Invalidate(); };
            t.CellMouseClick += (s, e) =>
            {
                if (e.Button != MouseButtons.Left || e.RowIndex < 0 || e.ColumnIndex < 0 || !(t[e.ColumnIndex, e.RowIndex] is InPlaceEditCell cell)) return;
                var bounds = t.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
                var hit = Array.FindIndex(cell.ButtonBounds(new Rectangle(Point.Empty, bounds.Size), e.RowIndex, out _), b => b.Contains(e.Location));
                if (hit < 0 || !(t.IsCurrentCellInEditMode || t.BeginEdit(true)) || !(t.EditingControl is InPlaceEditorHost host) || !(host.Editor is ButtonEdit edit)) return;
                var button = InPlaceEditCell.ShownButtons(edit.Properties)[hit];
                if (button != null) edit.PerformClick(button);
                else (edit as PopupBaseEdit)?.ShowPopup();
            };
        }

    }
}
