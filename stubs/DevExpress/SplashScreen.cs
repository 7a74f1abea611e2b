// Part of the DevExpress stand-in (stubs/DevExpress): the wait form that SplashScreenManager shows over a form while it loads.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraWaitForm;

namespace DevExpress.XtraSplashScreen
{
    /// <summary>
    /// Shows one wait form at a time, centred over its parent, until CloseForm. DevExpress runs it on a thread of its
    /// own; here it is an ordinary form on the UI thread, painted at once so that it is seen while the caller works.
    /// </summary>
    public partial class SplashScreenManager : Component
    {
        private static SplashScreenManager current;
        private Form form;

        /// <summary>The manager of the open wait form, or null when none is open.</summary>
        public static SplashScreenManager Default => current;

        public bool IsSplashFormVisible => form != null && !form.IsDisposed && form.Visible;

        /// <summary>The open wait form (tests read its texts here).</summary>
        public Form SplashForm => form;

        public static void ShowForm(Type splashFormType) => ShowForm(null, splashFormType, true, true, false);

        public static void ShowForm(Form parentForm, Type splashFormType) => ShowForm(parentForm, splashFormType, true, true, false);

        public static void ShowForm(Form parentForm, Type splashFormType, bool useFadeIn, bool useFadeOut, bool throwExceptionIfAlreadyOpened)
        {
            if (splashFormType == null) throw new ArgumentNullException(nameof(splashFormType));
            if (current != null)
            {
                if (throwExceptionIfAlreadyOpened) throw new InvalidOperationException("The splash form has already been opened.");
                return;
            }

            var splash = (Form)Activator.CreateInstance(splashFormType);
            splash.ShowInTaskbar = false;
            splash.StartPosition = FormStartPosition.Manual;
            var shown = parentForm != null && parentForm.Visible && !parentForm.IsDisposed;
            var area = shown ? parentForm.RectangleToScreen(parentForm.ClientRectangle) : Screen.PrimaryScreen.WorkingArea;
            splash.Location = new Point(area.Left + (area.Width - splash.Width) / 2, area.Top + (area.Height - splash.Height) / 2);

            current = new SplashScreenManager { form = splash };
            // a tab of the MDI window (an MDI child) cannot own a window: its MDI parent does
            var owner = shown ? (parentForm.IsMdiChild ? parentForm.MdiParent : parentForm) : null;
            if (owner != null) splash.Show(owner);
            else splash.Show();
            splash.Refresh();
        }

        public static void CloseForm() => CloseForm(true);

        public static void CloseForm(bool throwExceptionIfAlreadyClosed)
        {
            var manager = current;
            if (manager == null)
            {
                if (throwExceptionIfAlreadyClosed) throw new InvalidOperationException("The splash form has already been closed.");
                return;
            }
            current = null;
            if (manager.form != null && !manager.form.IsDisposed)
            {
                manager.form.Close();
                manager.form.Dispose();
            }
            manager.form = null;
        }

        public void SetWaitFormCaption(string caption)
        {
            if (form is WaitForm wait)
            {
                wait.SetCaption(caption);
                wait.Refresh();
            }
        }

        public void SetWaitFormDescription(string description)
        {
            if (form is WaitForm wait)
            {
                wait.SetDescription(description);
                wait.Refresh();
            }
        }

        public void SendCommand(Enum cmd, object arg)
        {
            (form as WaitForm)?.ProcessCommand(cmd, arg);
        }
    }
}

namespace DevExpress.XtraWaitForm
{
    /// <summary>Base of the forms SplashScreenManager shows while the program works.</summary>
    public partial class WaitForm : XtraForm
    {
        public WaitForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ControlBox = false;
        }

        public virtual void SetCaption(string caption)
        {
        }

        public virtual void SetDescription(string description)
        {
        }

        public virtual void ProcessCommand(Enum cmd, object arg)
        {
        }
    }

    /// <summary>A moving bar with a caption and a description under it.</summary>
    public partial class ProgressPanel : Panel
    {
        private readonly Label caption;
        private readonly Label description;
        private readonly ProgressBar bar;

        public ProgressPanel()
        {
            BackColor = SystemColors.Window;
            Padding = new Padding(12);
            description = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 20 };
            caption = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 22, Font = new Font(Font, FontStyle.Bold) };
            bar = new ProgressBar { Dock = DockStyle.Top, Style = ProgressBarStyle.Marquee, Height = 14, MarqueeAnimationSpeed = 30 };
            Controls.Add(bar);
            Controls.Add(description);
            Controls.Add(caption);
        }

        public string Caption
        {
            get { return caption.Text; }
            set { caption.Text = value; }
        }

        public string Description
        {
            get { return description.Text; }
            set { description.Text = value; }
        }

        public bool ShowCaption
        {
            get { return caption.Visible; }
            set { caption.Visible = value; }
        }

        public bool ShowDescription
        {
            get { return description.Visible; }
            set { description.Visible = value; }
        }
    }
}
