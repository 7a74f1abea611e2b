// Stand-in for DevExpress WinForms (no registry serves it), written from WelroRex's callers: the editors of the
// "Kasap İşlemleri" screens (ProductListForm, ManuelOfferProcessForm): RadioGroup with its items, CalcEdit, and the
// MenuManager an editor names. No DevExpress code is used.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.Utils.Menu
{
    /// <summary>What gives an editor its context menus (a BarManager).</summary>
    public interface IDXMenuManager
    {
    }
}

namespace DevExpress.XtraEditors.Controls
{
    /// <summary>One choice of a RadioGroup: the value it stands for and the text shown.</summary>
    public class RadioGroupItem
    {
        private string description;

        public RadioGroupItem()
        {
        }

        public RadioGroupItem(object value, string description)
        {
            Value = value;
            this.description = description;
        }

        public object Value { get; set; }

        public string Description
        {
            get { return description; }
            set { description = value; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public bool Enabled { get; set; } = true;

        internal event EventHandler Changed;
    }

    public class RadioGroupItemCollection : IEnumerable<RadioGroupItem>
    {
        private readonly List<RadioGroupItem> items = new List<RadioGroupItem>();

        public event EventHandler Changed;

        public int Count => items.Count;

        public RadioGroupItem this[int index] => items[index];

        public void Add(RadioGroupItem item)
        {
            items.Add(item);
            item.Changed += (s, e) => OnChanged();
            OnChanged();
        }

        public void AddRange(RadioGroupItem[] range)
        {
            foreach (var item in range) Add(item);
        }

        public void Clear()
        {
            items.Clear();
            OnChanged();
        }

        public int GetItemIndexByValue(object value) => items.FindIndex(i => Equals(i.Value, value));

        private void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);

        public IEnumerator<RadioGroupItem> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public partial class RepositoryItemRadioGroup : RepositoryItem
    {
        private int columns;

        public RepositoryItemRadioGroup()
        {
            Items.Changed += (s, e) => OnPropertiesChanged();
        }

        public RadioGroupItemCollection Items { get; } = new RadioGroupItemCollection();

        /// <summary>Choices per row; 0 puts them all in one row.</summary>
        public int Columns
        {
            get { return columns; }
            set { columns = value; OnPropertiesChanged(); }
        }
    }
}

namespace DevExpress.XtraEditors
{
    /// <summary>A group of radio buttons, one per item; EditValue is the chosen item's Value.</summary>
    public partial class RadioGroup : BaseEdit
    {
        private readonly List<RadioButton> buttons = new List<RadioButton>();

        public new RepositoryItemRadioGroup Properties => (RepositoryItemRadioGroup)base.Properties;

        protected override RepositoryItem CreateProperties() => new RepositoryItemRadioGroup();

        protected override Control CreateInner() => new TableLayoutPanel { BackColor = Color.Transparent };

        protected override bool AutoHeight => false;

        public int SelectedIndex
        {
            get { return Properties.Items.GetItemIndexByValue(EditValue); }
            set { EditValue = value >= 0 && value < Properties.Items.Count ? Properties.Items[value].Value : null; }
        }

        public event EventHandler SelectedIndexChanged;

        protected override void OnEditValueChanged()
        {
            base.OnEditValueChanged();
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            var panel = (TableLayoutPanel)Inner;
            panel.SuspendLayout();
            foreach (var b in buttons)
            {
                panel.Controls.Remove(b);
                b.Dispose();
            }
            buttons.Clear();
            var items = Properties.Items;
            var cols = Properties.Columns > 0 ? Properties.Columns : Math.Max(1, items.Count);
            var rows = Math.Max(1, (items.Count + cols - 1) / cols);
            panel.ColumnStyles.Clear();
            panel.RowStyles.Clear();
            panel.ColumnCount = cols;
            panel.RowCount = rows;
            for (var c = 0; c < cols; c++) panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / cols));
            for (var r = 0; r < rows; r++) panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / rows));
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var button = new RadioButton { Text = item.Description, AutoSize = false, Dock = DockStyle.Fill, Enabled = item.Enabled && !Properties.ReadOnly, Tag = item };
                button.CheckedChanged += (s, e) => { if (button.Checked && !Syncing) SetValueFromUser(item.Value); };
                buttons.Add(button);
                panel.Controls.Add(button, i % cols, i / cols);
            }
            panel.ResumeLayout();
            RefreshDisplay();
        }

        protected override void ShowValue()
        {
            foreach (var b in buttons) b.Checked = Equals(((RadioGroupItem)b.Tag).Value, EditValue);
        }
    }

    /// <summary>Number editor whose drop-down is a calculator in DevExpress; here the number is typed (as in SpinEdit).</summary>
    public partial class CalcEdit : SpinEdit
    {
        public new RepositoryItemCalcEdit Properties => (RepositoryItemCalcEdit)base.Properties;

        protected override RepositoryItem CreateProperties() => new RepositoryItemCalcEdit();

        protected override bool HostsButton(ButtonPredefines kind) => kind == ButtonPredefines.Combo;
    }

    public abstract partial class BaseEdit
    {
        /// <summary>The component that gives the editor its context menus.</summary>
        public DevExpress.Utils.Menu.IDXMenuManager MenuManager { get; set; }
    }
}
