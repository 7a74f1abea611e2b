// Part of the DevExpress stand-in (stubs/DevExpress): the chart's legend, diagram and axes (DevExpress.XtraCharts) that
// the report screens' base class sets up; the series and their drawing come with the report screens that add them.
using DevExpress.Utils;

namespace DevExpress.XtraCharts
{
    public partial class Legend
    {
        public DefaultBoolean Visibility { get; set; } = DefaultBoolean.Default;
    }

    /// <summary>The area the series are drawn in.</summary>
    public abstract partial class Diagram
    {
    }

    public partial class AxisLabel
    {
        /// <summary>Text of an axis value, such as "{V:N0}".</summary>
        public string TextPattern { get; set; } = "{V}";
    }

    public partial class AxisBase
    {
        public AxisLabel Label { get; } = new AxisLabel();
    }

    public partial class AxisX : AxisBase
    {
    }

    public partial class AxisY : AxisBase
    {
    }

    /// <summary>A diagram with an X (argument) and a Y (value) axis.</summary>
    public partial class XYDiagram : Diagram
    {
        public AxisX AxisX { get; } = new AxisX();
        public AxisY AxisY { get; } = new AxisY();
    }
}
