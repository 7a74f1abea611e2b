// Part of the DevExpress stand-in (stubs/DevExpress): chart members the sales report screen calls:
// a chart's series and their points (argument, value), cleared and refilled by the report's UpdateChart.
using System.Collections.Generic;

namespace DevExpress.XtraCharts
{
    /// <summary>One point of a series: its argument (the label on the X axis) and its values.</summary>
    public partial class SeriesPoint
    {
        public SeriesPoint(object argument, params double[] values)
        {
            Argument = argument;
            Values = values ?? new double[0];
        }

        public object Argument { get; }

        public double[] Values { get; }
    }

    public partial class SeriesPointCollection : List<SeriesPoint>
    {
    }

    /// <summary>A named series of points.</summary>
    public partial class Series
    {
        public string Name { get; set; }

        public SeriesPointCollection Points { get; } = new SeriesPointCollection();
    }

    public partial class SeriesCollection : List<Series>
    {
    }

    public partial class ChartControl
    {
        public SeriesCollection Series { get; } = new SeriesCollection();
    }
}
