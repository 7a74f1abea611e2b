// Part of the DevExpress stand-in (stubs/DevExpress): chart-control members the report screens' base class calls.
using System.ComponentModel;

namespace DevExpress.XtraCharts
{
    public partial class ChartControl : ISupportInitialize
    {
        private Diagram diagram;

        public Legend Legend { get; } = new Legend();

        public Diagram Diagram
        {
            get { return diagram; }
            set { diagram = value; Invalidate(); }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            Invalidate();
        }
    }
}
