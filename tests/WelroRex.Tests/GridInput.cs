using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// Enters values into a grid as the user does: the cell is focused and its in-place editor opened (the editor of the
    /// column's repository item), the text typed into it, keys pressed in it, its buttons clicked, a lookup's item picked;
    /// leaving the cell posts the value.
    /// </summary>
    public static class GridInput
    {
        /// <summary>Focuses a cell (a row handle, or GridControl.NewItemRowHandle for the empty row) and opens its editor.</summary>
        public static Control Open(GridView view, int rowHandle, string field)
        {
            // Focus moves first: the column and editor below belong to whichever row is focused,
            // and the assert stops typing into another row when the focus did not move.
            view.FocusedRowHandle = rowHandle;
            Assert.Equal(rowHandle, view.FocusedRowHandle);
            view.FocusedColumn = view.Columns[field];
            view.ShowEditor();
            // When the view reports no active editor, the control the grid's table edits with is
            // taken instead; the cell counts as editable only if one of the two exists.
            var editor = (Control)view.ActiveEditor ?? view.GridControl.Table.EditingControl;
            Assert.True(editor != null, "the cell " + field + " does not edit");
            return editor;
        }

        /// <summary>Types a text into a cell and leaves it (the value is validated and posted).</summary>
        public static void Type(GridView view, int rowHandle, string field, string text)
        {
            Open(view, rowHandle, field).Text = text;
            // The text was set from code, not typed, so the cell is marked dirty before the editor
            // closes, for the close to post it as an edit.
            view.GridControl.Table.NotifyCurrentCellDirty(true);
            view.CloseEditor();
            // Lets the handlers queued by the post run before the caller reads the row.
            Application.DoEvents();
        }

        /// <summary>Types a text into a cell and presses a key in its editor (Enter, Tab, Escape go the grid's way after the editor's).</summary>
        public static void TypeAndPress(GridView view, int rowHandle, string field, string text, Keys key)
        {
            var editor = Open(view, rowHandle, field);
            editor.Text = text;
            Press(editor, key);
        }

        /// <summary>
        /// Presses a key in a control (an editor: in its text box) as the keyboard does: the key is first offered to the
        /// control and its parents as a command or dialog key (Enter, Tab, Escape), and goes down to the control itself
        /// when none of them took it.
        /// </summary>
        public static void Press(Control control, Keys key)
        {
            // In an editor, keys go to its inner text box where it has one; otherwise to the
            // control itself.
            var target = control.Controls.OfType<TextBoxBase>().FirstOrDefault() ?? control;
            // 0x100 is the Win32 key-down message. Reading Handle creates the window if it does
            // not exist yet.
            var msg = Message.Create(target.Handle, 0x100, (IntPtr)(int)key, IntPtr.Zero);
            // PreProcessMessage is true when the control or a parent took the key as a command or
            // dialog key. OnKeyDown must not run after that, or the key would act twice.
            if (!target.PreProcessMessage(ref msg))
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new object[] { new KeyEventArgs(key) });
            Application.DoEvents();
        }

        /// <summary>Clicks the first button of a cell's editor (the "..." of a button edit).</summary>
        public static void ClickButton(GridView view, int rowHandle, string field)
        {
            var editor = (ButtonEdit)Open(view, rowHandle, field);
            // Only visible buttons count; First throws when the editor shows none.
            editor.PerformClick(editor.Properties.Buttons.First(b => b.Visible));
            Application.DoEvents();
        }

        /// <summary>Opens a lookup or combo cell's list, picks the item shown with a text and leaves the cell.</summary>
        public static void Pick(GridView view, int rowHandle, string field, string shownText)
        {
            var editor = (ComboHostEdit)Open(view, rowHandle, field);
            // Walks the list from the top until the editor shows the text.
            for (int i = 0; editor.Text != shownText; i++)
            {
                var before = editor.EditValue;
                editor.PickItem(i);                                  // as the arrow keys go down the list
                // A pick that leaves the value unchanged means the list has run out, so the loop
                // fails instead of spinning. Index 0 is exempt because the first item may already
                // be the value.
                Assert.True(i == 0 || !Equals(before, editor.EditValue), "no item shown as " + shownText);
            }
            view.CloseEditor();
            Application.DoEvents();
        }
    }
}
