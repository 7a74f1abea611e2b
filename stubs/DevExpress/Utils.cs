// Stand-in for DevExpress WinForms (no registry serves it), built on System.Windows.Forms and written from
// WelroRex's callers: appearance, formatting and the small enums shared by editors, grid and layout
// (DevExpress.Utils, DevExpress.Data), the error provider and the chart placeholder. No DevExpress code is used.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }

    public enum HorzAlignment { Default, Near, Center, Far }

    public enum VertAlignment { Default, Top, Center, Bottom }

    public enum WordWrap { Default, Wrap, NoWrap }

    public enum FormatType { None, Numeric, DateTime, Custom }

    public enum EditorShowMode { Default, MouseDown, MouseUp, Click, MouseDownFocused }

    /// <summary>Format type and string of a displayed value (column DisplayFormat, editor DisplayFormat/EditFormat).</summary>
    public partial class FormatInfo
    {
        private FormatType formatType;
        private string formatString = string.Empty;

        public event EventHandler Changed;

        public FormatType FormatType
        {
            get { return formatType; }
            set { formatType = value; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public string FormatString
        {
            get { return formatString; }
            set { formatString = value ?? string.Empty; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public bool IsEmpty => formatType == FormatType.None || string.IsNullOrEmpty(formatString);

        /// <summary>
        /// The format string is applied whatever FormatType holds, whereas DevExpress leaves a
        /// value unformatted when FormatType is None.
        /// </summary>
        public string GetDisplayText(object value)
        {
            if (value == null || value == DBNull.Value) return string.Empty;
            if (!string.IsNullOrEmpty(formatString))
            {
                try
                {
                    if (formatString.Contains("{")) return string.Format(CultureInfo.CurrentCulture, formatString, value);
                    if (value is IFormattable f) return f.ToString(formatString, CultureInfo.CurrentCulture);
                }
                catch (FormatException) { }
            }
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }

    public partial class TextOptions
    {
        private HorzAlignment hAlignment;
        private VertAlignment vAlignment;
        private WordWrap wordWrap;

        internal event EventHandler Changed;

        public HorzAlignment HAlignment { get { return hAlignment; } set { hAlignment = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public VertAlignment VAlignment { get { return vAlignment; } set { vAlignment = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public WordWrap WordWrap { get { return wordWrap; } set { wordWrap = value; Changed?.Invoke(this, EventArgs.Empty); } }

        public ContentAlignment ToContentAlignment()
        {
            var h = hAlignment == HorzAlignment.Center ? 1 : hAlignment == HorzAlignment.Far ? 2 : 0;
            var v = vAlignment == VertAlignment.Top ? 0 : vAlignment == VertAlignment.Bottom ? 2 : 1;
            return (ContentAlignment)(1 << (v * 4 + h));
        }

        public DataGridViewContentAlignment ToGridAlignment() => (DataGridViewContentAlignment)(int)ToContentAlignment();
    }

    public partial class AppearanceOptions
    {
        public bool UseFont { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseBackColor { get; set; }
        public bool UseBorderColor { get; set; }
        public bool UseTextOptions { get; set; }
        public bool UseImage { get; set; }
    }

    /// <summary>Font, colours and text options; the owning control applies them when they change.</summary>
    public partial class AppearanceObject
    {
        private Font font;
        private Color foreColor, backColor, backColor2, borderColor;

        public event EventHandler Changed;

        public AppearanceObject()
        {
            TextOptions.Changed += (s, e) => { Options.UseTextOptions = true; OnChanged(); };
        }

        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public TextOptions TextOptions { get; } = new TextOptions();

        public Font Font
        {
            get { return font ?? Control.DefaultFont; }
            set { font = value; Options.UseFont = value != null; OnChanged(); }
        }

        public Color ForeColor { get { return foreColor; } set { foreColor = value; Options.UseForeColor = !value.IsEmpty; OnChanged(); } }
        public Color BackColor { get { return backColor; } set { backColor = value; Options.UseBackColor = !value.IsEmpty; OnChanged(); } }
        public Color BackColor2 { get { return backColor2; } set { backColor2 = value; OnChanged(); } }
        public Color BorderColor { get { return borderColor; } set { borderColor = value; Options.UseBorderColor = !value.IsEmpty; OnChanged(); } }

        /// <summary>Size added to the control's font size (LabelControl uses it for headings).</summary>
        public int FontSizeDelta { get; set; }
        public FontStyle FontStyleDelta { get; set; }

        public bool HasFont => font != null;

        protected void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);

        /// <summary>Puts the set parts of this appearance on a control.</summary>
        public void ApplyTo(Control control)
        {
            if (font != null) control.Font = font;
            if (FontSizeDelta != 0 || FontStyleDelta != FontStyle.Regular)
            {
                // from the set font or the parent's, not the control's own (which holds the deltas already applied)
                var baseFont = font ?? control.Parent?.Font ?? Control.DefaultFont;
                control.Font = new Font(baseFont.FontFamily, baseFont.Size + FontSizeDelta, baseFont.Style | FontStyleDelta);
            }
            if (!foreColor.IsEmpty) control.ForeColor = foreColor;
            if (!backColor.IsEmpty) control.BackColor = backColor;
        }

        /// <summary>Puts the set parts of this appearance on a grid cell style.</summary>
        public void ApplyTo(DataGridViewCellStyle style)
        {
            if (font != null) style.Font = font;
            if (!foreColor.IsEmpty) style.ForeColor = foreColor;
            if (!backColor.IsEmpty) { style.BackColor = backColor; style.SelectionBackColor = ControlPaint.Dark(backColor, 0.1f); }
            if (TextOptions.HAlignment != HorzAlignment.Default) style.Alignment = TextOptions.ToGridAlignment();
        }

        /// <summary>
        /// Only the font, fore colour and back colour are copied here; DevExpress's Assign also
        /// copies the text options, the Use flags, the second back colour and the border colour.
        /// </summary>
        public void Assign(AppearanceObject source)
        {
            font = source.font;
            foreColor = source.foreColor;
            backColor = source.backColor;
            OnChanged();
        }

        /// <summary>
        /// The text options, the Use flags and the size and style deltas keep their values here;
        /// DevExpress's Reset restores every setting.
        /// </summary>
        public void Reset()
        {
            font = null;
            foreColor = backColor = backColor2 = borderColor = Color.Empty;
            OnChanged();
        }
    }
}

namespace DevExpress.Data
{
    public enum SummaryItemType { Sum, Min, Max, Count, Average, Custom, None }

    public enum ColumnSortOrder { None, Ascending, Descending }

    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
    public enum ErrorType { None, Default, Information, Warning, Critical, User1, User2, User3 }

    /// <summary>Shows an error icon and tooltip beside a control.</summary>
    public partial class DXErrorProvider : ErrorProvider
    {
        public DXErrorProvider() { }

        public DXErrorProvider(IContainer container) : base(container) { }

        /// <summary>
        /// HasErrors stays true once any error has been set, even after every control's text is
        /// cleared, until ClearErrors runs; in DevExpress it reflects the errors currently set.
        /// </summary>
        public bool HasErrors { get; private set; }

        /// <summary>
        /// The error type is ignored, so every error shows the single ErrorProvider icon, whereas
        /// DevExpress picks the icon by type.
        /// </summary>
        public void SetError(Control control, string errorText, ErrorType errorType)
        {
            SetError(control, errorText);
        }

        public new void SetError(Control control, string errorText)
        {
            base.SetError(control, errorText ?? string.Empty);
            HasErrors |= !string.IsNullOrEmpty(errorText);
        }

        public void ClearErrors()
        {
            Clear();
            HasErrors = false;
        }
    }
}

namespace DevExpress.XtraCharts
{
    /// <summary>Chart area; its series drawing comes with the report screens that use it.</summary>
    public partial class ChartControl : Control
    {
    }
}
