// Stand-in for DevExpress WinForms (no registry serves it), written from WelroRex's callers (OfferHistoryForm): the
// form's icon options. No DevExpress code is used.
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    /// <summary>The form's icon: an image (shown as the window icon) or an SVG image.</summary>
    public partial class FormIconOptions
    {
        private readonly Form form;
        private Image image;

        internal FormIconOptions(Form form)
        {
            this.form = form;
        }

        public Image Image
        {
            get { return image; }
            set
            {
                image = value;
                if (value is Bitmap bitmap) form.Icon = Icon.FromHandle(bitmap.GetHicon());
            }
        }

        public DevExpress.Utils.Svg.SvgImage SvgImage { get; set; }
    }

    public partial class XtraForm
    {
        private FormIconOptions iconOptions;

        public FormIconOptions IconOptions => iconOptions ?? (iconOptions = new FormIconOptions(this));
    }
}
