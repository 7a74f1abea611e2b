// Part of the DevExpress stand-in (stubs/DevExpress): editor members the product screens call: combo box
// items, the lookup's search mode, the spin editor's EditMask, the list box, the form's icon options.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraEditors.Controls
{
    public enum SearchMode { OnlyInPopup, AutoComplete, AutoFilter, AutoSearch }

    /// <summary>An item of a combo box: shows its value.</summary>
    public partial class ComboBoxItem
    {
        public ComboBoxItem() { }

        public ComboBoxItem(object value)
        {
            Value = value;
        }

        public object Value { get; set; }

        public override string ToString() => Convert.ToString(Value);
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public partial class RepositoryItemLookUpEdit
    {
        public DevExpress.XtraEditors.Controls.SearchMode SearchMode { get; set; }
    }

    public partial class RepositoryItemSpinEdit
    {
        /// <summary>The edit mask (the same as Mask.EditMask).</summary>
        public string EditMask
        {
            get { return Mask.EditMask; }
            set { Mask.EditMask = value ?? string.Empty; OnPropertiesChanged(); }
        }
    }
}

namespace DevExpress.XtraEditors
{
    /// <summary>A list of items to pick one from.</summary>
    public partial class ListBoxControl : ListBox
    {
    }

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

        /// <summary>
        /// This stub only stores the SVG image, while DevExpress shows it as the window icon.
        /// </summary>
        public DevExpress.Utils.Svg.SvgImage SvgImage { get; set; }
    }

    public partial class XtraForm
    {
        private FormIconOptions iconOptions;

        public FormIconOptions IconOptions => iconOptions ?? (iconOptions = new FormIconOptions(this));
    }
}

namespace DevExpress.XtraEditors
{
    /// <summary>Designer code brackets a group's set-up with BeginInit / EndInit: layout waits until EndInit.</summary>
    public partial class GroupControl : System.ComponentModel.ISupportInitialize
    {
        void System.ComponentModel.ISupportInitialize.BeginInit() => SuspendLayout();

        void System.ComponentModel.ISupportInitialize.EndInit() => ResumeLayout(true);
    }
}

namespace DevExpress.XtraTab
{
    /// <summary>Designer code brackets the tab control's set-up with BeginInit / EndInit: layout waits until EndInit.</summary>
    public partial class XtraTabControl : System.ComponentModel.ISupportInitialize
    {
        void System.ComponentModel.ISupportInitialize.BeginInit() => SuspendLayout();

        void System.ComponentModel.ISupportInitialize.EndInit() => ResumeLayout(true);
    }
}
