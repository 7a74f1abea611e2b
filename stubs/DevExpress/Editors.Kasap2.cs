// Stand-in for DevExpress XtraEditors (no registry serves it), written from WelroRex's callers (ProductListForm): the
// items of a CheckedComboBoxEdit added with their check state, and the values of the checked items. As in the
// original, the items' check states and the editor's EditValue stay in step: a change of EditValue (the user's or the
// code's) checks exactly the items it names, and items added checked are put into EditValue. No DevExpress code is used.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Controls
{
    public partial class CheckedListBoxItemCollection
    {
        public CheckedListBoxItem Add(object value, CheckState checkState)
        {
            var item = new CheckedListBoxItem(value, null, checkState);
            Add(item);
            return item;
        }

        /// <summary>Values of the checked items, in their order.</summary>
        public List<object> GetCheckedValues()
        {
            return this.Where(i => i.CheckState == CheckState.Checked).Select(i => i.Value).ToList();
        }
    }
}

namespace DevExpress.XtraEditors
{
    public partial class CheckedComboBoxEdit
    {
        protected override void OnEditValueChanged()
        {
            if (Properties.DataSource == null)
            {
                var values = Properties.SplitValues(EditValue);
                foreach (var item in Properties.Items)
                    item.CheckState = values.Contains(RepositoryItemCheckedComboBoxEdit.ValueText(item.Value)) ? CheckState.Checked : CheckState.Unchecked;
            }
            base.OnEditValueChanged();
        }

        /// <summary>Puts the items that are checked into EditValue (items added or checked by the code).</summary>
        private void SyncEditValueWithItems()
        {
            if (Properties.DataSource != null || Properties.Items.Count == 0) return;
            var checkedTexts = Properties.Items.GetCheckedValues().Select(RepositoryItemCheckedComboBoxEdit.ValueText).ToList();
            if (checkedTexts.SequenceEqual(Properties.SplitValues(EditValue))) return;
            EditValue = checkedTexts.Count == 0 ? null : string.Join(Properties.SeparatorChar + " ", checkedTexts);
        }
    }
}
