// Part of the DevExpress stand-in (stubs/DevExpress): editor members the settings screens call: the user
// screen's checked lists of roles and branches (CheckedListBoxControl) and the backup screen's progress bar title
// (ProgressBarControl's Properties.ShowTitle).
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Repository
{
    public partial class RepositoryItemProgressBar
    {
        /// <summary>Shows the position as a percentage on the bar (the WinForms bar has no text: kept as a setting).</summary>
        public bool ShowTitle { get; set; }
    }
}

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// A list of items with check boxes: Items holds CheckedListBoxItem (value, text, check state); checking an item on
    /// screen or through SetItemCheckState changes the item's CheckState.
    /// </summary>
    public partial class CheckedListBoxControl : Control
    {
        private readonly CheckedListBox box = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
        private bool filling;

        public CheckedListBoxControl()
        {
            Items.Changed += (s, e) => Fill();
            box.ItemCheck += (s, e) =>
            {
                if (!filling && e.Index >= 0 && e.Index < Items.Count) Items[e.Index].CheckState = e.NewValue;
            };
            Controls.Add(box);
        }

        public CheckedListBoxItemCollection Items { get; } = new CheckedListBoxItemCollection();

        public void SetItemCheckState(int index, CheckState state)
        {
            Items[index].CheckState = state;
            box.SetItemCheckState(index, state);
        }

        public CheckState GetItemCheckState(int index) => Items[index].CheckState;

        private void Fill()
        {
            filling = true;
            try
            {
                box.BeginUpdate();
                box.Items.Clear();
                foreach (var item in Items) box.Items.Add(item, item.CheckState);
                box.EndUpdate();
            }
            finally
            {
                filling = false;
            }
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    /// <summary>When an editor raises EditValueChanged: at once (Default) or after a pause in typing (Buffered).</summary>
    public enum EditValueChangedFiringMode { Default, Buffered }
}

namespace DevExpress.XtraEditors.Repository
{
    public partial class RepositoryItem
    {
        /// <summary>Kept as a setting: the stand-in raises EditValueChanged at once in both modes.</summary>
        public EditValueChangedFiringMode EditValueChangedFiringMode { get; set; }
    }
}
