// Part of the DevExpress stand-in (stubs/DevExpress): the image combo box the feedback screen picks its type with:
// items with a shown description and a value; EditValue is the picked item's value.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Controls
{
    /// <summary>An item of an image combo box: the text shown and the value it stands for.</summary>
    public partial class ImageComboBoxItem
    {
        public ImageComboBoxItem(string description, object value)
        {
            Description = description;
            Value = value;
        }

        public string Description { get; set; }

        public object Value { get; set; }

        public override string ToString() => Description ?? string.Empty;
    }

    public partial class ImageComboBoxItemCollection : Collection<ImageComboBoxItem>
    {
        public event EventHandler Changed;

        protected override void InsertItem(int index, ImageComboBoxItem item)
        {
            base.InsertItem(index, item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public partial class RepositoryItemImageComboBox : RepositoryItemPopupBase
    {
        public RepositoryItemImageComboBox()
        {
            Items.Changed += (s, e) => OnPropertiesChanged();
        }

        public ImageComboBoxItemCollection Items { get; } = new ImageComboBoxItemCollection();
    }
}

namespace DevExpress.XtraEditors
{
    /// <summary>Combo box over ImageComboBoxItems: lists their descriptions, EditValue is the picked item's Value.</summary>
    public partial class ImageComboBoxEdit : ComboHostEdit
    {
        public ImageComboBoxEdit()
        {
            Properties.Items.Changed += (s, e) => FillItems();
        }

        public new RepositoryItemImageComboBox Properties => (RepositoryItemImageComboBox)base.Properties;

        protected override RepositoryItem CreateProperties() => new RepositoryItemImageComboBox();

        private int IndexOfValue(object value) =>
            value == null ? -1 : Properties.Items.ToList().FindIndex(i => Equals(i.Value, value));

        private void FillItems()
        {
            SetItems(Properties.Items.Select(i => i.Description ?? string.Empty));
            RefreshDisplay();
        }

        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            if (ItemCount != Properties.Items.Count) FillItems();
        }

        protected override void ShowValue()
        {
            var found = IndexOfValue(EditValue);
            Show(found, found < 0 && EditValue != null ? Convert.ToString(EditValue) : string.Empty);
        }

        protected override void OnComboPicked() => SetValueFromUser(Properties.Items[Index].Value);

        protected override void OnComboTyped() => SetValueFromUser(null);
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public partial class ItemCheckingEventArgs : System.ComponentModel.CancelEventArgs
    {
        public ItemCheckingEventArgs(int index, System.Windows.Forms.CheckState newValue, System.Windows.Forms.CheckState oldValue)
        {
            Index = index;
            NewValue = newValue;
            OldValue = oldValue;
        }

        public int Index { get; }
        public System.Windows.Forms.CheckState NewValue { get; set; }
        public System.Windows.Forms.CheckState OldValue { get; }
    }

    public delegate void ItemCheckingEventHandler(object sender, ItemCheckingEventArgs e);
}

namespace DevExpress.XtraEditors
{
    public partial class CheckedListBoxControl
    {
        private ItemCheckingEventHandler itemChecking;

        /// <summary>Raised before an item's check changes; Cancel keeps the old state.</summary>
        public event ItemCheckingEventHandler ItemChecking
        {
            add
            {
                if (itemChecking == null) box.ItemCheck += OnBoxItemChecking;
                itemChecking += value;
            }
            remove
            {
                itemChecking -= value;
                if (itemChecking == null) box.ItemCheck -= OnBoxItemChecking;
            }
        }

        private void OnBoxItemChecking(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            if (filling || e.Index < 0 || e.Index >= Items.Count) return;
            var args = new ItemCheckingEventArgs(e.Index, e.NewValue, e.CurrentValue);
            itemChecking?.Invoke(this, args);
            if (args.Cancel) e.NewValue = e.CurrentValue;
            Items[e.Index].CheckState = e.NewValue;
        }
    }
}
