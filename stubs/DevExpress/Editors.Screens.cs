// Part of the DevExpress stand-in (stubs/DevExpress): editor members the shared screen classes call: the
// drop-down's close-up arguments and the multi-choice combo CheckedComboBoxEdit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Controls
{
    public enum PopupCloseMode { Normal, Cancel, Immediate, ButtonClick, CloseUpKey }

    /// <summary>Raised when a drop-down closes: the value it closes with, and whether the editor takes it.</summary>
    public partial class CloseUpEventArgs : EventArgs
    {
        public CloseUpEventArgs(object value) : this(value, true)
        {
        }

        public CloseUpEventArgs(object value, bool acceptValue) : this(value, acceptValue, PopupCloseMode.Normal)
        {
        }

        public CloseUpEventArgs(object value, bool acceptValue, PopupCloseMode closeMode)
        {
            Value = value;
            AcceptValue = acceptValue;
            CloseMode = closeMode;
        }

        public object Value { get; set; }
        public bool AcceptValue { get; set; }
        public PopupCloseMode CloseMode { get; }
    }

    public delegate void CloseUpEventHandler(object sender, CloseUpEventArgs e);

    /// <summary>An item of a CheckedComboBoxEdit's list: a value, its text and whether it is checked.</summary>
    public partial class CheckedListBoxItem
    {
        public CheckedListBoxItem()
        {
        }

        public CheckedListBoxItem(object value) : this(value, Convert.ToString(value, CultureInfo.CurrentCulture))
        {
        }

        public CheckedListBoxItem(object value, string description) : this(value, description, CheckState.Unchecked)
        {
        }

        public CheckedListBoxItem(object value, string description, CheckState checkState)
        {
            Value = value;
            Description = description;
            CheckState = checkState;
        }

        public object Value { get; set; }
        public string Description { get; set; }
        public CheckState CheckState { get; set; }
        public bool Enabled { get; set; } = true;

        public override string ToString() => Description ?? Convert.ToString(Value, CultureInfo.CurrentCulture);
    }

    public partial class CheckedListBoxItemCollection : Collection<CheckedListBoxItem>
    {
        public event EventHandler Changed;

        public CheckedListBoxItem Add(object value, string description)
        {
            var item = new CheckedListBoxItem(value, description);
            Add(item);
            return item;
        }

        public CheckedListBoxItem Add(object value, string description, CheckState checkState, bool enabled)
        {
            var item = new CheckedListBoxItem(value, description, checkState) { Enabled = enabled };
            Add(item);
            return item;
        }

        public void AddRange(CheckedListBoxItem[] items)
        {
            foreach (var i in items) Add(i);
        }

        protected override void InsertItem(int index, CheckedListBoxItem item)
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
    /// <summary>Settings of a CheckedComboBoxEdit: its items (Items, or the rows of DataSource with ValueMember and
    /// DisplayMember), the "select all" item and the separator of the checked values in EditValue.</summary>
    public partial class RepositoryItemCheckedComboBoxEdit : RepositoryItemPopupBase
    {
        private object dataSource;
        private string valueMember = string.Empty;
        private string displayMember = string.Empty;

        public RepositoryItemCheckedComboBoxEdit()
        {
            Items.Changed += (s, e) => OnPropertiesChanged();
            TextEditStyle = TextEditStyles.DisableTextEditor;
        }

        public CheckedListBoxItemCollection Items { get; } = new CheckedListBoxItemCollection();
        public object DataSource { get { return dataSource; } set { dataSource = value; OnPropertiesChanged(); } }
        public string ValueMember { get { return valueMember; } set { valueMember = value ?? string.Empty; OnPropertiesChanged(); } }
        public string DisplayMember { get { return displayMember; } set { displayMember = value ?? string.Empty; OnPropertiesChanged(); } }
        public bool SelectAllItemVisible { get; set; } = true;
        public string SelectAllItemCaption { get; set; } = "(Select All)";
        public int DropDownRows { get; set; } = 7;
        public char SeparatorChar { get; set; } = ',';

        /// <summary>The items to choose from: Items, else one per row of DataSource.</summary>
        public List<CheckedListBoxItem> GetChoices()
        {
            if (dataSource == null) return Items.ToList();
            var choices = new List<CheckedListBoxItem>();
            var rows = ListBindingHelper.GetList(dataSource) as IEnumerable ?? dataSource as IEnumerable;
            if (rows == null) return choices;
            foreach (var row in rows)
            {
                var value = Member(row, valueMember);
                var text = Member(row, string.IsNullOrEmpty(displayMember) ? valueMember : displayMember);
                choices.Add(new CheckedListBoxItem(value, Convert.ToString(text, CultureInfo.CurrentCulture)));
            }
            return choices;
        }

        private static object Member(object row, string member)
        {
            if (row == null || string.IsNullOrEmpty(member)) return row;
            return TypeDescriptor.GetProperties(row).Find(member, true)?.GetValue(row);
        }

        /// <summary>The values named in an EditValue ("1, 3, 4").</summary>
        public List<string> SplitValues(object editValue)
        {
            var text = editValue == null || editValue == DBNull.Value ? string.Empty : Convert.ToString(editValue, CultureInfo.CurrentCulture);
            return text.Split(new[] { SeparatorChar }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).Where(v => v.Length > 0).ToList();
        }

        public override string GetDisplayText(object editValue)
        {
            var values = SplitValues(editValue);
            if (values.Count == 0) return NullText;
            var choices = GetChoices();
            var texts = values.Select(v => choices.FirstOrDefault(c => ValueText(c.Value) == v)?.Description ?? v);
            return string.Join(SeparatorChar + " ", texts);
        }

        internal static string ValueText(object value) => Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
    }
}

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// Combo whose drop-down is a list of check boxes; EditValue is the checked items' values joined by
    /// Properties.SeparatorChar ("1, 3"), or null when none is checked.
    /// </summary>
    public partial class CheckedComboBoxEdit : PopupBaseEdit
    {
        private readonly GlyphButton arrow;
        private Form popup;
        private CheckedListBox list;
        private bool filling;

        public CheckedComboBoxEdit()
        {
            arrow = new GlyphButton("▼", 18);
            arrow.Click += (s, e) => { if (popup != null && popup.Visible) ClosePopup(); else ShowPopup(); };
            Controls.Add(arrow);
            Inner.BringToFront();
            Box.ReadOnly = true;
            Box.Click += (s, e) => { if (!Properties.ReadOnly) ShowPopup(); };
        }

        public new RepositoryItemCheckedComboBoxEdit Properties => (RepositoryItemCheckedComboBoxEdit)base.Properties;

        protected override RepositoryItem CreateProperties() => new RepositoryItemCheckedComboBoxEdit();

        protected override void ShowValue()
        {
            ShowText(Properties.GetDisplayText(EditValue));
        }

        protected override void OnBoxTextChanged(string text)
        {
        }

        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            Box.ReadOnly = true;
            arrow.Enabled = !Properties.ReadOnly;
            SyncEditValueWithItems();
            RefreshDisplay();
        }

        /// <summary>Values of the checked items.</summary>
        public List<object> GetCheckedValues()
        {
            var values = Properties.SplitValues(EditValue);
            return Properties.GetChoices().Where(c => values.Contains(RepositoryItemCheckedComboBoxEdit.ValueText(c.Value))).Select(c => c.Value).ToList();
        }

        /// <summary>Checks exactly the given values, as the user would.</summary>
        public void SetCheckedValues(IEnumerable<object> values)
        {
            var texts = values.Select(RepositoryItemCheckedComboBoxEdit.ValueText).ToList();
            var picked = Properties.GetChoices().Where(c => texts.Contains(RepositoryItemCheckedComboBoxEdit.ValueText(c.Value))).ToList();
            SetValueFromUser(picked.Count == 0 ? null : string.Join(Properties.SeparatorChar + " ", picked.Select(c => RepositoryItemCheckedComboBoxEdit.ValueText(c.Value))));
            RefreshDisplay();
        }

        public void CheckAll() => SetCheckedValues(Properties.GetChoices().Select(c => c.Value));

        public override void ShowPopup()
        {
            if (Properties.ReadOnly || !IsHandleCreated) return;
            if (popup == null)
            {
                list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false, BorderStyle = BorderStyle.FixedSingle };
                list.ItemCheck += List_ItemCheck;
                popup = new Form { FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual, TopMost = true };
                popup.Controls.Add(list);
                popup.Deactivate += (s, e) => ClosePopup();
            }
            filling = true;
            try
            {
                list.Items.Clear();
                var choices = Properties.GetChoices();
                var values = Properties.SplitValues(EditValue);
                if (Properties.SelectAllItemVisible) list.Items.Add(Properties.SelectAllItemCaption, choices.Count > 0 && values.Count == choices.Count);
                foreach (var c in choices) list.Items.Add(c, values.Contains(RepositoryItemCheckedComboBoxEdit.ValueText(c.Value)));
            }
            finally
            {
                filling = false;
            }
            var rows = Math.Max(1, Math.Min(list.Items.Count, Properties.DropDownRows));
            popup.Bounds = new Rectangle(PointToScreen(new Point(0, Height)), new Size(Width, rows * (list.ItemHeight + 2) + 6));
            OnPopup();
            popup.Show(FindForm());
            list.Focus();
        }

        private void List_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (filling) return;
            filling = true;
            try
            {
                var offset = Properties.SelectAllItemVisible ? 1 : 0;
                if (offset == 1 && e.Index == 0)
                {
                    for (var i = 1; i < list.Items.Count; i++) list.SetItemChecked(i, e.NewValue == CheckState.Checked);
                }
                var picked = new List<object>();
                for (var i = offset; i < list.Items.Count; i++)
                {
                    var isChecked = i == e.Index ? e.NewValue == CheckState.Checked : list.GetItemChecked(i);
                    if (isChecked) picked.Add(((CheckedListBoxItem)list.Items[i]).Value);
                }
                // In this stub every check in the drop-down sets EditValue at once. DevExpress's
                // checked combo drop-down shows OK and Cancel buttons by default and takes the
                // checks only when it is closed with OK.
                SetCheckedValues(picked);
            }
            finally
            {
                filling = false;
            }
        }

        public override void ClosePopup()
        {
            if (popup == null || !popup.Visible) return;
            popup.Hide();
            OnCloseUp();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) popup?.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace DevExpress.XtraEditors
{
    public partial class SplitContainerControl
    {
        private BorderStyles borderStyles;
        private int wantedPosition;
        private bool placing, movedWired;

        /// <summary>
        /// A position set before the container has its size (designer code sets it first) would be cut to the default
        /// size; it is kept and applied again once the container is large enough, until the user moves the splitter.
        /// </summary>
        private void SetSplitterPosition(int value)
        {
            if (!movedWired)
            {
                movedWired = true;
                SplitterMoved += (s, e) => { if (!placing) wantedPosition = 0; };
            }
            wantedPosition = value;
            ApplyWantedPosition();
        }

        private void ApplyWantedPosition()
        {
            if (wantedPosition <= 0 || placing) return;
            var length = Orientation == Orientation.Vertical ? Width : Height;
            var max = length - SplitterWidth - Panel2MinSize;
            if (max < Panel1MinSize) return;
            placing = true;
            try
            {
                SplitterDistance = Math.Max(Panel1MinSize, Math.Min(wantedPosition, max));
            }
            finally
            {
                placing = false;
            }
            if (SplitterDistance == wantedPosition) wantedPosition = 0;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            ApplyWantedPosition();
        }

        /// <summary>The container's border in DevExpress terms (NoBorder hides it).</summary>
        public new BorderStyles BorderStyle
        {
            get { return borderStyles; }
            set
            {
                borderStyles = value;
                base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
            }
        }
    }
}

namespace DevExpress.XtraEditors
{
    public partial class SimpleButton
    {
        private Padding contentPadding;

        /// <summary>
        /// Kept, not applied: a DevExpress button centres its caption whatever its padding, while Mono's button draws no
        /// text at all when the padding leaves less than a line's height (the edit screens' 39-pixel buttons with 10).
        /// </summary>
        public new Padding Padding
        {
            get { return contentPadding; }
            set { contentPadding = value; }
        }
    }
}
