// Part of the DevExpress stand-in (stubs/DevExpress): editor members the accounting screens call: the
// progress bar of the year-end closing (ProgressBarControl with Properties.Maximum and Position), its log's
// ScrollToCaret, the fiscal year's SpinEdit.ValueChanged and the splitter between the fiscal years and their periods.
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Repository
{
    public partial class RepositoryItemProgressBar : RepositoryItem
    {
        private int minimum, maximum = 100;

        public int Minimum { get { return minimum; } set { minimum = value; OnPropertiesChanged(); } }
        public int Maximum { get { return maximum; } set { maximum = value; OnPropertiesChanged(); } }
    }
}

namespace DevExpress.XtraEditors
{
    /// <summary>Progress bar: Position between Properties.Minimum and Properties.Maximum (EditValue is the position).</summary>
    public partial class ProgressBarControl : BaseEdit
    {
        public ProgressBarControl()
        {
            base.EditValue = 0;
        }

        public new RepositoryItemProgressBar Properties => (RepositoryItemProgressBar)base.Properties;

        protected ProgressBar Bar => (ProgressBar)Inner;

        protected override Control CreateInner() => new ProgressBar { Style = ProgressBarStyle.Continuous };

        protected override RepositoryItem CreateProperties() => new RepositoryItemProgressBar();

        public int Position
        {
            get { return EditValue == null || EditValue == DBNull.Value ? 0 : Convert.ToInt32(EditValue); }
            set { EditValue = value; }
        }

        protected override void ShowValue()
        {
            Bar.Value = Math.Min(Bar.Maximum, Math.Max(Bar.Minimum, Position));
        }

        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            Bar.Minimum = Math.Min(Properties.Minimum, Properties.Maximum);
            Bar.Maximum = Math.Max(Properties.Minimum, Properties.Maximum);
            ShowValue();
        }
    }
}

namespace DevExpress.XtraEditors
{
    public partial class SpinEdit
    {
        /// <summary>Raised when the number changes (from the user or from code), after EditValueChanged.</summary>
        public event EventHandler ValueChanged;

        protected override void OnEditValueChanged()
        {
            base.OnEditValueChanged();
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public partial class MemoEdit
    {
        public void ScrollToCaret() => Box.ScrollToCaret();
    }

    /// <summary>Splitter that resizes the control docked before it.</summary>
    public partial class SplitterControl : Splitter
    {
    }
}
