/*
 * Builds the dashboard's chart row: a 300-pixel top-docked panel holding a one-row, three-column
 * table split 40/30/30, with one chart per cell. BuildChartRow creates the series and stores them
 * and the charts in fields of the partial class; no data points are added here. CreateChart wraps
 * each chart in a titled group box and places it in the given column.
 */
using System.Windows.Forms;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using WelroRex.Localization;

namespace WelroRex.Forms.Dashboard
{
    public partial class DashboardForm
    {
        /// <summary>
        /// Grafik satırı: son 12 ay satış/alış trendi, bu ayın en çok satılan ürünleri, önümüzdeki 4 haftanın çek vadeleri.
        /// </summary>
        private Panel BuildChartRow()
        {
            var pnl = new Panel { Dock = DockStyle.Top, Height = 300, Padding = new Padding(8, 4, 8, 4) };
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 1 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40f));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30f));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30f));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            // ── Satış / Alış Trendi (son 12 ay)
            _seriesSales = new Series(LanguageManager.T("Dashboard.SeriesSales"), ViewType.Line);
            _seriesPurchase = new Series(LanguageManager.T("Dashboard.SeriesPurchase"), ViewType.Line);
            // The trend chart is the only one given two series, so it is the only chart whose
            // legend is shown.
            _chartSalesTrend = CreateChart(table, 0, LanguageManager.T("Dashboard.ChartSalesTrend"), _seriesSales, _seriesPurchase);

            // ── En Çok Satılan Ürünler (bu ay)
            _seriesTopProducts = new Series(LanguageManager.T("Dashboard.SeriesAmount"), ViewType.Bar);
            _chartTopProducts = CreateChart(table, 1, LanguageManager.T("Dashboard.ChartTopProducts"), _seriesTopProducts);

            // ── Çek Vadeleri (önümüzdeki 4 hafta)
            _seriesCheques = new Series(LanguageManager.T("Dashboard.SeriesAmount"), ViewType.Bar);
            _chartCheques = CreateChart(table, 2, LanguageManager.T("Dashboard.ChartCheques"), _seriesCheques);

            pnl.Controls.Add(table);
            return pnl;
        }

        private ChartControl CreateChart(TableLayoutPanel parent, int col, string title, params Series[] series)
        {
            var gbox = new GroupControl { Text = title, Dock = DockStyle.Fill, Margin = new Padding(4) };
            var chart = new ChartControl { Dock = DockStyle.Fill };
            chart.BeginInit();
            // The legend appears only with more than one series; the single-series top-products
            // and cheque charts have none.
            chart.Legend.Visibility = series.Length > 1 ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False;
            foreach (var s in series)
                chart.Series.Add(s);
            // An XY diagram is set explicitly, which suits both the line and the bar series used
            // here.
            chart.Diagram = new XYDiagram();
            chart.EndInit();
            gbox.Controls.Add(chart);
            // The row argument is always 0 because the table has a single row.
            parent.Controls.Add(gbox, col, 0);
            return chart;
        }
    }
}
