/*
 * Static helpers for DevExpress grids. One helper applies a shared, locked-down view
 * configuration. Others build unattached repository editors for columns: an ellipsis button edit,
 * a fixed four-entry lookup, an empty unit lookup and a read-only text editor. EnsureRealRow turns
 * the focused new-item row into a real item appended to the caller's IList.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using System.Collections.Generic;

namespace WelroRex.Helpers
{
    public static class GridHelper
    {
        /// <summary>
        /// Returns false unless the new-item row has focus. Otherwise it asks createNewRow for an
        /// object, passing the current list count (with 3 items it calls createNewRow(3)), appends
        /// it, and moves focus to that item's row.
        /// </summary>
        public static bool EnsureRealRow(GridControl gridControl, GridView gridView, IList dataSource, Func<int, object> createNewRow)
        {
            if (gridView.FocusedRowHandle != GridControl.NewItemRowHandle)
                return false;

            var newRow = createNewRow(dataSource.Count);
            dataSource.Add(newRow);
            // The grid must reread the list here; a list without change notifications would
            // otherwise leave the grid unaware of the new item, and the handle lookup below could
            // fail.
            gridControl.RefreshDataSource();

            // Maps the appended item's list index to a grid row handle, because handles and list
            // indices are not the same values.
            int realRowHandle = gridView.GetRowHandle(dataSource.Count - 1);
            gridView.FocusedRowHandle = realRowHandle;
            return true;
        }

        public static void ConfigureBaseGrid(GridView gridView)
        {
            // A null view is ignored rather than throwing.
            if (gridView == null) return;

            gridView.OptionsBehavior.Editable = true;

            // Editors open on mouse-up rather than on mouse-down.
            gridView.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseUp;
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsView.NewItemRowPosition = NewItemRowPosition.Bottom;
            gridView.OptionsView.ColumnAutoWidth = false;
            gridView.OptionsView.ShowFooter = false;
            gridView.OptionsView.ShowIndicator = true;
            // Filtering, sorting, grouping, column moving and the column menu are all turned off,
            // so rows appear in data-source order and the column layout is fixed.
            gridView.OptionsCustomization.AllowFilter = false;
            gridView.OptionsCustomization.AllowSort = false;
            gridView.OptionsCustomization.AllowColumnMoving = false;
            gridView.OptionsCustomization.AllowGroup = false;
            gridView.OptionsMenu.EnableColumnMenu = false;
        }

        /// <summary>
        /// Builds a text-editable ellipsis editor and attaches only the handlers that are non-null.
        /// </summary>
        public static RepositoryItemButtonEdit CreateButtonEditRepository(
            ButtonPressedEventHandler buttonClick = null,
            KeyEventHandler keyDown = null,
            CancelEventHandler validating = null
        )
        {
            var repo = new RepositoryItemButtonEdit();
            repo.TextEditStyle = TextEditStyles.Standard;
            // Removing the default buttons leaves the ellipsis as the only button.
            repo.Buttons.Clear();
            repo.Buttons.Add(new EditorButton(ButtonPredefines.Ellipsis));

            if (buttonClick != null)
                repo.ButtonClick += buttonClick;

            if (keyDown != null)
                repo.KeyDown += keyDown;

            if (validating != null)
                repo.Validating += validating;

            return repo;
        }

        /// <summary>
        /// Lookup that stores int keys 1 to 4 and shows their text. Typing is disabled, so only
        /// list entries can be chosen.
        /// </summary>
        public static RepositoryItemLookUpEdit CreateItemTypeRepository(
            CloseUpEventHandler closeUpHandler = null)
        {
            var repo = new RepositoryItemLookUpEdit
            {
                ValueMember = "Key",
                DisplayMember = "Value",
                NullText = "Mal",
                ShowHeader = false,
                ShowFooter = false,
                TextEditStyle = TextEditStyles.DisableTextEditor,
                DataSource = new List<KeyValuePair<int, string>>
                {
                    new KeyValuePair<int, string>(1, "Mal"),
                    new KeyValuePair<int, string>(2, "Hizmet"),
                    new KeyValuePair<int, string>(3, "İndirim"),
                    new KeyValuePair<int, string>(4, "Masraf")
                }
            };

            if (closeUpHandler != null)
            {
                // Removing before adding stops the handler from being attached twice. On a freshly
                // created editor the removal has no effect.
                repo.CloseUp -= closeUpHandler;
                repo.CloseUp += closeUpHandler;
            }

            return repo;
        }

        /// <summary>
        /// No DataSource is set here, so the list stays empty until one with Key and Value members
        /// is assigned. The popup resizes to fit its content.
        /// </summary>
        public static RepositoryItemLookUpEdit CreateUnitLookup()
        {
            var repo = new RepositoryItemLookUpEdit
            {
                ValueMember = "Key",
                DisplayMember = "Value",
                NullText = "",
                ShowHeader = false,
                ShowFooter = false,
                DropDownRows = 10,
                BestFitMode = DevExpress.XtraEditors.Controls.BestFitMode.BestFitResizePopup
            };
            return repo;
        }

        public static RepositoryItemTextEdit CreateReadOnlyTextRepo()
        {
            // Read-only text editor for columns that are only displayed.
            var repo = new RepositoryItemTextEdit();
            repo.ReadOnly = true;
            return repo;
        }

    }
}
