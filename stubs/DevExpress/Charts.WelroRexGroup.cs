// Part of the DevExpress stand-in (stubs/DevExpress): the dashboard's charts: a series made with its view
// type (bars or a line), and the chart drawing its series plainly: a legend, a value axis from zero, one group of
// bars or one line per series over the points' arguments. Points added or cleared redraw the chart.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraCharts
{
    /// <summary>
    /// This stub has only bars and lines, while DevExpress's ViewType also names pies, areas and
    /// many other chart kinds.
    /// </summary>
    public enum ViewType
    {
        Bar,
        Line
    }

    public partial class SeriesPointCollection
    {
        internal Series Owner { get; set; }

        public new void Add(SeriesPoint point)
        {
            base.Add(point);
            Owner?.OnPointsChanged();
        }

        public new void Clear()
        {
            base.Clear();
            Owner?.OnPointsChanged();
        }
    }

    public partial class Series
    {
        public Series()
        {
            Points.Owner = this;
        }

        public Series(string name, ViewType viewType) : this()
        {
            Name = name;
            ViewType = viewType;
        }

        public ViewType ViewType { get; set; }

        internal ChartControl Chart { get; set; }

        internal void OnPointsChanged() => Chart?.Invalidate();
    }

    public partial class SeriesCollection
    {
        internal ChartControl Owner { get; set; }

        public new void Add(Series series)
        {
            base.Add(series);
            if (Owner != null)
            {
                series.Chart = Owner;
                Owner.Invalidate();
            }
        }
    }

    public partial class ChartControl
    {
        private static readonly Color[] Palette =
        {
            Color.FromArgb(41, 128, 185), Color.FromArgb(231, 76, 60), Color.FromArgb(39, 174, 96),
            Color.FromArgb(243, 156, 18), Color.FromArgb(142, 68, 173), Color.FromArgb(22, 160, 133)
        };

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);
            Series.Owner = this;
            foreach (var s in Series)
                s.Chart = this;
        }

        /// <summary>
        /// Dates always show as month and two-digit year here, while DevExpress formats arguments
        /// by the axis's own settings.
        /// </summary>
        private static string ArgumentText(object argument) =>
            argument is DateTime d ? d.ToString("MM.yy", CultureInfo.CurrentCulture) : Convert.ToString(argument, CultureInfo.CurrentCulture);

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.Clear(BackColor == Color.Empty ? Color.White : BackColor);
            var series = Series.ToList();
            var font = Font;
            var area = new Rectangle(8, 8, Width - 16, Height - 16);

            // Legend along the top
            if (Legend.Visibility != Utils.DefaultBoolean.False && series.Count > 0)
            {
                int x = area.Left;
                for (int i = 0; i < series.Count; i++)
                {
                    using (var b = new SolidBrush(Palette[i % Palette.Length]))
                        g.FillRectangle(b, x, area.Top + 3, 10, 10);
                    var name = series[i].Name ?? string.Empty;
                    TextRenderer.DrawText(g, name, font, new Point(x + 14, area.Top), ForeColor);
                    x += 24 + TextRenderer.MeasureText(name, font).Width;
                }
                area = new Rectangle(area.Left, area.Top + 20, area.Width, area.Height - 20);
            }

            var arguments = new List<string>();
            foreach (var s in series)
                foreach (var p in s.Points)
                {
                    var text = ArgumentText(p.Argument);
                    if (!arguments.Contains(text)) arguments.Add(text);
                }
            // Only the first value of each point is drawn, and the scale always runs from zero up
            // to the largest value, while DevExpress picks its own axis range.
            double max = series.SelectMany(s => s.Points).Select(p => p.Values.Length > 0 ? p.Values[0] : 0).DefaultIfEmpty(0).Max();
            if (max <= 0) max = 1;
            // The axis labels use this fixed number format, and the axis label's TextPattern is
            // not read here, unlike in DevExpress.
            string maxText = max.ToString("#,0.##", CultureInfo.CurrentCulture);
            int axisWidth = TextRenderer.MeasureText(maxText, font).Width + 6;
            int labelHeight = font.Height + 4;
            var plot = new Rectangle(area.Left + axisWidth, area.Top, area.Width - axisWidth, area.Height - labelHeight);
            if (plot.Width <= 4 || plot.Height <= 4) return;

            // Value axis: zero, half, top
            using (var grid = new Pen(Color.Gainsboro))
            {
                for (int i = 0; i <= 2; i++)
                {
                    int y = plot.Bottom - plot.Height * i / 2;
                    g.DrawLine(grid, plot.Left, y, plot.Right, y);
                    var value = (max * i / 2).ToString("#,0.##", CultureInfo.CurrentCulture);
                    TextRenderer.DrawText(g, value, font, new Rectangle(area.Left, y - font.Height / 2, axisWidth - 4, font.Height), ForeColor, TextFormatFlags.Right);
                }
            }
            g.DrawLine(Pens.Gray, plot.Left, plot.Top, plot.Left, plot.Bottom);
            if (arguments.Count == 0) return;

            float slot = (float)plot.Width / arguments.Count;
            for (int a = 0; a < arguments.Count; a++)
            {
                var labelRect = new Rectangle((int)(plot.Left + a * slot), plot.Bottom + 2, (int)slot, labelHeight);
                TextRenderer.DrawText(g, arguments[a], font, labelRect, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.EndEllipsis);
            }

            var bars = series.Where(s => s.ViewType == ViewType.Bar).ToList();
            for (int i = 0; i < series.Count; i++)
            {
                var s = series[i];
                var color = Palette[i % Palette.Length];
                var points = s.Points
                    .Select(p => new { Slot = arguments.IndexOf(ArgumentText(p.Argument)), Value = p.Values.Length > 0 ? p.Values[0] : 0 })
                    .ToList();
                if (s.ViewType == ViewType.Bar)
                {
                    int barIndex = bars.IndexOf(s);
                    float barWidth = slot * 0.7f / bars.Count;
                    using (var b = new SolidBrush(color))
                        foreach (var p in points)
                        {
                            // Negative values are drawn as zero height here, while DevExpress
                            // draws them below the zero line.
                            float h = (float)(Math.Max(0, p.Value) / max * plot.Height);
                            float x = plot.Left + p.Slot * slot + slot * 0.15f + barIndex * barWidth;
                            g.FillRectangle(b, x, plot.Bottom - h, Math.Max(1, barWidth - 1), h);
                        }
                }
                else
                {
                    var line = points
                        .Select(p => new PointF(plot.Left + p.Slot * slot + slot / 2, plot.Bottom - (float)(Math.Max(0, p.Value) / max * plot.Height)))
                        .ToArray();
                    using (var pen = new Pen(color, 2))
                    {
                        if (line.Length > 1) g.DrawLines(pen, line);
                        foreach (var pt in line) g.DrawEllipse(pen, pt.X - 2, pt.Y - 2, 4, 4);
                    }
                }
            }
        }
    }
}
