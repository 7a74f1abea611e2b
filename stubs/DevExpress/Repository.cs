// Stand-in for DevExpress WinForms (no registry serves it), built on System.Windows.Forms and written from
// WelroRex's callers: editor settings (RepositoryItem*), shared by the editors (their Properties) and by the grid's
// in-place editors (GridColumn.ColumnEdit), with the editor buttons, items and masks. No DevExpress code is used.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

namespace DevExpress.XtraEditors.Controls
{
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

    public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }

    public enum ButtonPredefines
    {
        Glyph, Ellipsis, Combo, DropDown, Delete, Plus, Minus, Search, Clear, OK, Close, Undo, Redo,
        Up, Down, Left, Right, SpinUp, SpinDown, SpinLeft, SpinRight, Separator
    }

    public partial class EditorButton
    {
        public EditorButton() : this(ButtonPredefines.Ellipsis) { }

        public EditorButton(ButtonPredefines kind)
        {
            Kind = kind;
        }

        public EditorButton(ButtonPredefines kind, string caption) : this(kind)
        {
            Caption = caption;
        }

        public ButtonPredefines Kind { get; set; }
        public string Caption { get; set; } = string.Empty;
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public object Tag { get; set; }
        public string ToolTip { get; set; }
        public int Width { get; set; } = -1;

        /// <summary>Text drawn on the button: the caption, else a sign for its kind.</summary>
        public string DisplayText
        {
            get
            {
                if (!string.IsNullOrEmpty(Caption)) return Caption;
                // DevExpress draws each button kind with a skin glyph image, while this stub
                // paints a plain text sign, so a Search button shows "?" and other unlisted kinds
                // show "...".
                switch (Kind)
                {
                    case ButtonPredefines.Combo:
                    case ButtonPredefines.DropDown:
                    case ButtonPredefines.Down: return "▼";
                    case ButtonPredefines.Up: return "▲";
                    case ButtonPredefines.Plus: return "+";
                    case ButtonPredefines.Minus: return "-";
                    case ButtonPredefines.Delete:
                    case ButtonPredefines.Clear:
                    case ButtonPredefines.Close: return "×";
                    case ButtonPredefines.Search: return "?";
                    case ButtonPredefines.OK: return "✓";
                    default: return "...";
                }
            }
        }
    }

    public partial class EditorButtonCollection : Collection<EditorButton>
    {
        public event EventHandler Changed;

        public void AddRange(EditorButton[] buttons)
        {
            foreach (var b in buttons) Items.Add(b);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void InsertItem(int index, EditorButton item) { base.InsertItem(index, item); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void ClearItems() { base.ClearItems(); Changed?.Invoke(this, EventArgs.Empty); }
    }

    public partial class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button)
        {
            Button = button;
        }

        public EditorButton Button { get; }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    /// <summary>Items of a combo box editor.</summary>
    public partial class ComboBoxItemCollection : Collection<object>
    {
        private int updating;

        public event EventHandler Changed;

        public void AddRange(object[] items)
        {
            foreach (var i in items) Items.Add(i);
            OnChanged();
        }

        public void AddRange(ICollection items)
        {
            foreach (var i in items) Items.Add(i);
            OnChanged();
        }

        public void BeginUpdate() => updating++;

        public void EndUpdate()
        {
            if (--updating <= 0) { updating = 0; OnChanged(); }
        }

        private void OnChanged()
        {
            if (updating == 0) Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void InsertItem(int index, object item) { base.InsertItem(index, item); OnChanged(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); OnChanged(); }
        protected override void SetItem(int index, object item) { base.SetItem(index, item); OnChanged(); }
        protected override void ClearItems() { base.ClearItems(); OnChanged(); }
    }

    public partial class LookUpColumnInfo
    {
        public LookUpColumnInfo() { }

        public LookUpColumnInfo(string fieldName) : this(fieldName, fieldName) { }

        public LookUpColumnInfo(string fieldName, string caption)
        {
            FieldName = fieldName;
            Caption = caption;
        }

        public LookUpColumnInfo(string fieldName, string caption, int width) : this(fieldName, caption)
        {
            Width = width;
        }

        public string FieldName { get; set; }
        public string Caption { get; set; }
        public int Width { get; set; } = 20;
        public bool Visible { get; set; } = true;
        public FormatType FormatType { get; set; }
        public string FormatString { get; set; }
        public HorzAlignment Alignment { get; set; }
    }

    public partial class LookUpColumnInfoCollection : Collection<LookUpColumnInfo>
    {
        public void AddRange(LookUpColumnInfo[] columns)
        {
            foreach (var c in columns) Add(c);
        }

        public LookUpColumnInfo this[string fieldName]
        {
            get
            {
                foreach (var c in this)
                {
                    if (string.Equals(c.FieldName, fieldName, StringComparison.OrdinalIgnoreCase)) return c;
                }
                return null;
            }
        }
    }
}

namespace DevExpress.XtraEditors.Mask
{
    public enum MaskType { None, DateTime, DateTimeAdvancingCaret, Numeric, RegEx, Regular, Simple, Custom }

    public partial class MaskProperties
    {
        public MaskType MaskType { get; set; }
        public string EditMask { get; set; } = string.Empty;
        public bool UseMaskAsDisplayFormat { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>
    /// Settings of an editor. An editor owns one (its Properties) and applies it whenever a setting changes; a grid column
    /// uses one as its in-place editor (ColumnEdit) and asks it for display texts, for a cell type and for the editor of
    /// an edit (Grid.InPlaceEditors.cs).
    /// </summary>
    public partial class RepositoryItem : Component, ISupportInitialize
    {
        private bool readOnly;
        private int initializing;

        public RepositoryItem()
        {
            Appearance.Changed += (s, e) => OnPropertiesChanged();
            DisplayFormat.Changed += (s, e) => OnPropertiesChanged();
            EditFormat.Changed += (s, e) => OnPropertiesChanged();
        }

        /// <summary>Raised when a setting changes (not while between BeginInit and EndInit).</summary>
        public event EventHandler PropertiesChanged;

        /// <summary>Raised (sender = the editor) when the value of any editor using these settings changes.</summary>
        public event EventHandler EditValueChanged;

        public event CancelEventHandler Validating;

        public string Name { get; set; }
        public object Tag { get; set; }
        /// <summary>
        /// In this stub, only properties with a backing field that calls OnPropertiesChanged raise
        /// PropertiesChanged. Plain auto-properties such as AutoHeight, BorderStyle,
        /// AllowNullInput, Name and Tag change without notice, so an editor already built from
        /// these settings does not see them.
        /// </summary>
        public bool AutoHeight { get; set; } = true;
        public BorderStyles BorderStyle { get; set; }
        public DefaultBoolean AllowNullInput { get; set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public AppearanceObject AppearanceReadOnly { get; } = new AppearanceObject();
        public AppearanceObject AppearanceFocused { get; } = new AppearanceObject();
        public AppearanceObject AppearanceDisabled { get; } = new AppearanceObject();
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public FormatInfo EditFormat { get; } = new FormatInfo();

        public bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; OnPropertiesChanged(); }
        }

        public void BeginInit() => initializing++;

        public void EndInit()
        {
            if (--initializing <= 0)
            {
                initializing = 0;
                OnPropertiesChanged();
            }
        }

        public void BeginUpdate() => BeginInit();

        public void EndUpdate() => EndInit();

        protected void OnPropertiesChanged()
        {
            if (initializing == 0) PropertiesChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseEditValueChanged(object editor) => EditValueChanged?.Invoke(editor, EventArgs.Empty);

        internal void RaiseValidating(object editor, CancelEventArgs e) => Validating?.Invoke(editor, e);

        /// <summary>The text shown for a value (grid cells, read-only display).</summary>
        public virtual string GetDisplayText(object editValue)
        {
            return DisplayFormat.GetDisplayText(editValue);
        }

        /// <summary>Grid column that edits cells with these settings; a text column unless a subclass knows better.</summary>
        protected internal virtual DataGridViewColumn CreateGridColumn()
        {
            // Grid cells here are System.Windows.Forms DataGridView columns, not DevExpress's own
            // grid cells. Any item that does not override this method is edited as a plain text
            // box in the grid.
            return new DataGridViewTextBoxColumn();
        }
    }

    public partial class RepositoryItemTextEdit : RepositoryItem
    {
        private int maxLength;
        private char passwordChar;
        private bool useSystemPasswordChar;
        private CharacterCasing characterCasing;
        private string nullText = string.Empty;
        private string nullValuePrompt = string.Empty;

        public int MaxLength { get { return maxLength; } set { maxLength = value; OnPropertiesChanged(); } }
        public char PasswordChar { get { return passwordChar; } set { passwordChar = value; OnPropertiesChanged(); } }
        public bool UseSystemPasswordChar { get { return useSystemPasswordChar; } set { useSystemPasswordChar = value; OnPropertiesChanged(); } }
        public CharacterCasing CharacterCasing { get { return characterCasing; } set { characterCasing = value; OnPropertiesChanged(); } }
        public string NullText { get { return nullText; } set { nullText = value ?? string.Empty; OnPropertiesChanged(); } }
        public string NullValuePrompt { get { return nullValuePrompt; } set { nullValuePrompt = value ?? string.Empty; OnPropertiesChanged(); } }
        public bool NullValuePromptShowForEmptyValue { get; set; }
        public MaskProperties Mask { get; } = new MaskProperties();

        /// <summary>Typed text as the value: a number under a numeric mask, a date under a date mask, else the text.</summary>
        public virtual object ParseEditText(string text)
        {
            // Typed text becomes the value only by these rules: a decimal under a numeric mask, or
            // a date under a date mask, first by the exact mask and then by a free parse. Text
            // that does not parse is passed back as the string.
            if (Mask.MaskType == MaskType.Numeric)
            {
                if (string.IsNullOrWhiteSpace(text)) return null;
                return decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out var d) ? (object)d : text;
            }
            if (Mask.MaskType == MaskType.DateTime || Mask.MaskType == MaskType.DateTimeAdvancingCaret)
            {
                if (string.IsNullOrWhiteSpace(text)) return null;
                if (DateTime.TryParseExact(text, Mask.EditMask, CultureInfo.CurrentCulture, DateTimeStyles.None, out var dt)) return dt;
                return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out dt) ? (object)dt : text;
            }
            return text;
        }

        /// <summary>Text shown in the editor for a value while it is edited.</summary>
        public virtual string GetEditText(object value)
        {
            if (value == null || value == DBNull.Value) return string.Empty;
            if (!EditFormat.IsEmpty) return EditFormat.GetDisplayText(value);
            // A value that is not IFormattable, or a mask the value's ToString rejects with a
            // FormatException, falls through to a plain current-culture conversion.
            if (Mask.MaskType != MaskType.None && !string.IsNullOrEmpty(Mask.EditMask) && value is IFormattable f)
            {
                try { return f.ToString(Mask.EditMask, CultureInfo.CurrentCulture); } catch (FormatException) { }
            }
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        public override string GetDisplayText(object editValue)
        {
            if (editValue == null || editValue == DBNull.Value) return NullText;
            if (DisplayFormat.IsEmpty && Mask.UseMaskAsDisplayFormat) return GetEditText(editValue);
            return base.GetDisplayText(editValue);
        }
    }

    public partial class RepositoryItemMemoEdit : RepositoryItemTextEdit
    {
        public ScrollBars ScrollBars { get; set; } = ScrollBars.Vertical;
        public bool WordWrap { get; set; } = true;
    }

    public partial class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        private TextEditStyles textEditStyle;

        public RepositoryItemButtonEdit() : this(true)
        {
        }

        /// <summary>A repository item made on its own (a grid column's editor) comes with one button, as DevExpress's does.</summary>
        internal RepositoryItemButtonEdit(bool defaultButton)
        {
            Buttons.Changed += (s, e) => OnPropertiesChanged();
            if (defaultButton && GetType() == typeof(RepositoryItemButtonEdit)) Buttons.Add(new EditorButton());
        }

        public event ButtonPressedEventHandler ButtonClick;

        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();

        public TextEditStyles TextEditStyle { get { return textEditStyle; } set { textEditStyle = value; OnPropertiesChanged(); } }

        internal void RaiseButtonClick(object editor, ButtonPressedEventArgs e) => ButtonClick?.Invoke(editor, e);
    }

    public partial class RepositoryItemPopupBase : RepositoryItemButtonEdit
    {
        public event EventHandler Popup;
        public event CloseUpEventHandler CloseUp;

        internal void RaisePopup(object editor) => Popup?.Invoke(editor, EventArgs.Empty);
        internal void RaiseCloseUp(object editor, CloseUpEventArgs e) => CloseUp?.Invoke(editor, e);
    }

    public partial class RepositoryItemComboBox : RepositoryItemPopupBase
    {
        public RepositoryItemComboBox()
        {
            Items.Changed += (s, e) => OnPropertiesChanged();
        }

        public event EventHandler SelectedIndexChanged;

        public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
        /// <summary>
        /// DropDownRows and Sorted are stored only. In this stub, setting them raises no
        /// PropertiesChanged.
        /// </summary>
        public int DropDownRows { get; set; } = 7;
        public bool Sorted { get; set; }

        internal void RaiseSelectedIndexChanged(object editor) => SelectedIndexChanged?.Invoke(editor, EventArgs.Empty);
    }

    /// <summary>Settings shared by LookUpEdit and SearchLookUpEdit: a data source whose ValueMember is the value and
    /// whose DisplayMember is shown.</summary>
    public partial class RepositoryItemLookUpEditBase : RepositoryItemPopupBase
    {
        private object dataSource;
        private string valueMember = string.Empty;
        private string displayMember = string.Empty;

        public object DataSource { get { return dataSource; } set { dataSource = value; OnPropertiesChanged(); } }
        public string ValueMember { get { return valueMember; } set { valueMember = value ?? string.Empty; OnPropertiesChanged(); } }
        public string DisplayMember { get { return displayMember; } set { displayMember = value ?? string.Empty; OnPropertiesChanged(); } }
        /// <summary>
        /// ShowHeader, ShowFooter and DropDownRows are stored without raising PropertiesChanged,
        /// unlike DataSource and the two members.
        /// </summary>
        public bool ShowHeader { get; set; } = true;
        public bool ShowFooter { get; set; } = true;
        public int DropDownRows { get; set; } = 7;
        public LookUpColumnInfoCollection Columns { get; } = new LookUpColumnInfoCollection();

        /// <summary>Rows of the data source, as a list.</summary>
        public IList GetRows()
        {
            if (dataSource == null) return new object[0];
            var list = ListBindingHelper.GetList(dataSource) as IList;
            if (list != null) return list;
            var rows = new List<object>();
            if (dataSource is IEnumerable e) foreach (var r in e) rows.Add(r);
            return rows;
        }

        public object GetRowValue(object row, string member)
        {
            if (row == null) return null;
            if (string.IsNullOrEmpty(member)) return row;
            var pd = TypeDescriptor.GetProperties(row).Find(member, true);
            return pd?.GetValue(row);
        }

        /// <summary>The data-source row whose ValueMember equals the value, or null.</summary>
        public object GetDataSourceRowByKeyValue(object keyValue)
        {
            if (keyValue == null || keyValue == DBNull.Value) return null;
            foreach (var row in GetRows())
            {
                // Matching goes row by row through ValuesEqual, so a key of another type still
                // matches after conversion. For example, the string "5" finds a row whose
                // ValueMember is the int 5.
                if (ValuesEqual(GetRowValue(row, ValueMember), keyValue)) return row;
            }
            return null;
        }

        public object GetDisplayValueByKeyValue(object keyValue)
        {
            var row = GetDataSourceRowByKeyValue(keyValue);
            return row == null ? null : GetRowValue(row, string.IsNullOrEmpty(DisplayMember) ? ValueMember : DisplayMember);
        }

        public override string GetDisplayText(object editValue)
        {
            if (editValue == null || editValue == DBNull.Value) return NullText;
            var display = GetDisplayValueByKeyValue(editValue);
            return display == null ? base.GetDisplayText(editValue) : Convert.ToString(display, CultureInfo.CurrentCulture);
        }

        /// <summary>Fills Columns from the data source's properties.</summary>
        public void PopulateColumns()
        {
            Columns.Clear();
            var list = ListBindingHelper.GetList(dataSource);
            foreach (PropertyDescriptor pd in ListBindingHelper.GetListItemProperties(list))
            {
                Columns.Add(new LookUpColumnInfo(pd.Name, pd.DisplayName));
            }
        }

        internal static bool ValuesEqual(object a, object b)
        {
            if (a == null || b == null) return a == b;
            if (Equals(a, b)) return true;
            try
            {
                return Equals(a, Convert.ChangeType(b, a.GetType(), CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                return string.Equals(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture));
            }
        }
    }

    public partial class RepositoryItemLookUpEdit : RepositoryItemLookUpEditBase
    {
    }

    public partial class RepositoryItemSearchLookUpEdit : RepositoryItemLookUpEditBase
    {
        /// <summary>Grid view describing the popup's columns.</summary>
        public XtraGrid.Views.Grid.GridView View { get; set; } = new XtraGrid.Views.Grid.GridView();
    }

    public partial class RepositoryItemDateEdit : RepositoryItemPopupBase
    {
        public RepositoryItemDateEdit()
        {
            Mask.EditMask = "d";
        }

        public DateTime MinValue { get; set; } = DateTime.MinValue;
        public DateTime MaxValue { get; set; } = DateTime.MinValue;
        public RepositoryItemButtonEdit CalendarTimeProperties { get; } = new RepositoryItemButtonEdit(false);

        /// <summary>Custom format of the date picker: the display or edit mask, else the short date.</summary>
        public string GetDateFormat()
        {
            if (!string.IsNullOrEmpty(DisplayFormat.FormatString)) return DisplayFormat.FormatString == "d" ? CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern : DisplayFormat.FormatString;
            if (!string.IsNullOrEmpty(Mask.EditMask) && Mask.EditMask != "d") return Mask.EditMask;
            return CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        }

        public override string GetDisplayText(object editValue)
        {
            if (editValue is DateTime dt) return dt.ToString(GetDateFormat(), CultureInfo.CurrentCulture);
            return base.GetDisplayText(editValue);
        }
    }

    public partial class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        private decimal minValue, maxValue, increment = 1m;
        private bool isFloatValue = true;

        public decimal MinValue { get { return minValue; } set { minValue = value; OnPropertiesChanged(); } }
        public decimal MaxValue { get { return maxValue; } set { maxValue = value; OnPropertiesChanged(); } }
        public decimal Increment { get { return increment; } set { increment = value; OnPropertiesChanged(); } }
        public bool IsFloatValue { get { return isFloatValue; } set { isFloatValue = value; OnPropertiesChanged(); } }

        /// <summary>Decimal places shown: from the display/edit format or mask ("N2", "n4"), else 2 for float values.</summary>
        public int GetDecimalPlaces()
        {
            foreach (var f in new[] { EditFormat.FormatString, DisplayFormat.FormatString, Mask.EditMask })
            {
                if (!string.IsNullOrEmpty(f) && f.Length >= 2 && "NnFfCc".IndexOf(f[0]) >= 0 && int.TryParse(f.Substring(1), out var places))
                    return places;
            }
            return isFloatValue ? 2 : 0;
        }
    }

    public partial class RepositoryItemCalcEdit : RepositoryItemSpinEdit
    {
    }

    public partial class RepositoryItemCheckEdit : RepositoryItem
    {
        private string caption = string.Empty;

        public string Caption { get { return caption; } set { caption = value ?? string.Empty; OnPropertiesChanged(); } }
        public object ValueChecked { get; set; } = true;
        public object ValueUnchecked { get; set; } = false;
        public object ValueGrayed { get; set; }
        public bool AllowGrayed { get; set; }

        /// <summary>
        /// The grid text for a check item here is a tick for ValueChecked and empty otherwise.
        /// Grids built by this stub use CreateGridColumn's check box column instead.
        /// </summary>
        public override string GetDisplayText(object editValue) => Equals(editValue, ValueChecked) ? "✓" : string.Empty;

        protected internal override DataGridViewColumn CreateGridColumn()
        {
            return new DataGridViewCheckBoxColumn { TrueValue = ValueChecked, FalseValue = ValueUnchecked, ThreeState = AllowGrayed };
        }
    }

    public partial class RepositoryItemToggleSwitch : RepositoryItemCheckEdit
    {
        private string onText = "On", offText = "Off";

        public string OnText { get { return onText; } set { onText = value ?? string.Empty; OnPropertiesChanged(); } }
        public string OffText { get { return offText; } set { offText = value ?? string.Empty; OnPropertiesChanged(); } }
        public bool ShowText { get; set; } = true;
    }

    /// <summary>Repository items a grid holds for its columns.</summary>
    public partial class RepositoryItemCollection : Collection<RepositoryItem>
    {
        public void AddRange(RepositoryItem[] items)
        {
            foreach (var i in items) Add(i);
        }
    }
}
