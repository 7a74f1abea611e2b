// Part of the DevExpress stand-in (stubs/DevExpress), written from WelroRex's callers: report members the warehouse
// location label (WarehouseLocationListForm) calls: a page size set in report units, DevExpress.Drawing's
// margins, and XRLine. No DevExpress code is used.
using System.Drawing;
using DevExpress.Drawing.Printing;
using DevExpress.XtraPrinting;

namespace DevExpress.Drawing
{
    /// <summary>Page margins in report units; they stand for the report's own DXMargins.</summary>
    public class DXMargins
    {
        public DXMargins(float left, float right, float top, float bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        public float Left { get; set; }
        public float Right { get; set; }
        public float Top { get; set; }
        public float Bottom { get; set; }

        public static implicit operator DevExpress.XtraReports.UI.DXMargins(DXMargins margins) =>
            margins == null ? null : new DevExpress.XtraReports.UI.DXMargins((int)margins.Left, (int)margins.Right, (int)margins.Top, (int)margins.Bottom);
    }
}

namespace DevExpress.XtraReports.UI
{
    /// <summary>A horizontal line across the control's width (drawn as its top border).</summary>
    public partial class XRLine : XRControl
    {
        public XRLine()
        {
            Borders = BorderSide.Top;
        }
    }
}
