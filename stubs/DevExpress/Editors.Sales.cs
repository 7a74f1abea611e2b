// Part of the DevExpress stand-in (stubs/DevExpress): editor members the sales screens call:
// the panels of a SplitContainerControl as SplitGroupPanel, which the designer code of the document forms
// (quote, waybill) brackets with ISupportInitialize.BeginInit/EndInit.
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    /// <summary>One panel of a SplitContainerControl: its controls, its caption, its layout.</summary>
    public partial class SplitGroupPanel : ISupportInitialize
    {
        private readonly SplitterPanel panel;

        internal SplitGroupPanel(SplitterPanel panel)
        {
            this.panel = panel;
        }

        public Control.ControlCollection Controls => panel.Controls;

        public string Text
        {
            get { return panel.Text; }
            set { panel.Text = value; }
        }

        public void SuspendLayout()
        {
            panel.SuspendLayout();
        }

        public void ResumeLayout(bool performLayout)
        {
            panel.ResumeLayout(performLayout);
        }

        public void ResumeLayout()
        {
            panel.ResumeLayout();
        }

        public void BeginInit()
        {
            panel.SuspendLayout();
        }

        public void EndInit()
        {
            panel.ResumeLayout(true);
        }
    }

    public partial class SplitContainerControl
    {
        private SplitGroupPanel groupPanel1, groupPanel2;

        public new SplitGroupPanel Panel1 => groupPanel1 ?? (groupPanel1 = new SplitGroupPanel(base.Panel1));

        public new SplitGroupPanel Panel2 => groupPanel2 ?? (groupPanel2 = new SplitGroupPanel(base.Panel2));
    }
}

namespace DevExpress.Utils.Svg
{
    /// <summary>Gives the colours an SVG image is drawn with (a skin's palette).</summary>
    public interface ISvgPaletteProvider
    {
    }

    public partial class SvgBitmap
    {
        /// <summary>Draws the image at the size given; a palette, when given, is the skin's (the stand-in has none).</summary>
        public System.Drawing.Image Render(System.Drawing.Size size, ISvgPaletteProvider paletteProvider)
        {
            return Render(size);
        }
    }
}
