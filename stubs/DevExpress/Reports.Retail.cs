// Part of the DevExpress stand-in (stubs/DevExpress): what the shelf labels (RetailLabelForm) call on reports
//: a control's BeforePrint event and DevExpress.Drawing's DXFont. No DevExpress code is used.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.Drawing.Printing;
using DevExpress.XtraEditors;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Parameters;

namespace DevExpress.XtraReports.UI
{
    public partial class XRControl
    {
        /// <summary>Raised when the control is about to be laid out on a page; Cancel leaves it out.</summary>
        public event CancelEventHandler BeforePrint;

        /// <summary>Raises BeforePrint; true when a handler cancelled the control's printing.</summary>
        internal bool CancelledBeforePrint()
        {
            if (BeforePrint == null) return false;
            var e = new CancelEventArgs();
            BeforePrint(this, e);
            return e.Cancel;
        }
    }
}

namespace DevExpress.Drawing
{
    [Flags]
    public enum DXFontStyle { Regular = 0, Bold = 1, Italic = 2, Underline = 4, Strikeout = 8 }

    /// <summary>A font given by name, size in points and style; it stands for a System.Drawing font.</summary>
    public partial class DXFont
    {
        public DXFont(string name, float size, DXFontStyle style = DXFontStyle.Regular)
        {
            Name = name;
            Size = size;
            Style = style;
        }

        public string Name { get; }
        public float Size { get; }
        public DXFontStyle Style { get; }

        public static implicit operator Font(DXFont font) =>
            font == null ? null : new Font(font.Name, font.Size, (FontStyle)(int)font.Style);
    }
}
