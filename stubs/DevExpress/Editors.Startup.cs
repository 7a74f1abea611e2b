// Part of the DevExpress stand-in (see Editors.cs): the picture editor and SVG image used by the start-up screens (login, first-run setup).
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Controls
{
    public enum PictureSizeMode { Clip, Stretch, Zoom, StretchHorizontal, StretchVertical, Squeeze }

    public enum CameraMenuItemVisibility { Auto, Always, Never }
}

namespace DevExpress.XtraEditors.Repository
{
    public partial class RepositoryItemPictureEdit : RepositoryItem
    {
        private PictureSizeMode sizeMode;

        public PictureSizeMode SizeMode { get { return sizeMode; } set { sizeMode = value; OnPropertiesChanged(); } }
        public bool ShowMenu { get; set; } = true;
        public CameraMenuItemVisibility ShowCameraMenuItem { get; set; }
    }
}

namespace DevExpress.XtraEditors
{
    /// <summary>Shows an image (EditValue / Image) in a PictureBox sized by Properties.SizeMode. An SvgImage value is
    /// kept as the value; it is not drawn (the stand-in has no SVG renderer).</summary>
    public partial class PictureEdit : BaseEdit
    {
        public new RepositoryItemPictureEdit Properties => (RepositoryItemPictureEdit)base.Properties;

        protected PictureBox Box => (PictureBox)Inner;

        protected override Control CreateInner() => new PictureBox { SizeMode = PictureBoxSizeMode.Zoom };

        protected override RepositoryItem CreateProperties() => new RepositoryItemPictureEdit();

        protected override bool AutoHeight => false;

        protected override Size DefaultSize => new Size(100, 96);

        public Image Image
        {
            get { return EditValue as Image; }
            set { EditValue = value; }
        }

        protected override void ShowValue()
        {
            Box.Image = EditValue as Image;
        }

        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            Box.BorderStyle = Properties.BorderStyle == BorderStyles.NoBorder ? BorderStyle.None : BorderStyle.FixedSingle;
            Box.SizeMode = ToBoxMode(Properties.SizeMode);
        }

        private static PictureBoxSizeMode ToBoxMode(PictureSizeMode mode)
        {
            switch (mode)
            {
                case PictureSizeMode.Clip: return PictureBoxSizeMode.Normal;
                case PictureSizeMode.Stretch:
                case PictureSizeMode.StretchHorizontal:
                case PictureSizeMode.StretchVertical: return PictureBoxSizeMode.StretchImage;
                default: return PictureBoxSizeMode.Zoom;
            }
        }
    }
}

namespace DevExpress.XtraEditors
{
    /// <summary>Designer code brackets a panel's set-up with BeginInit / EndInit: layout waits until EndInit.</summary>
    public partial class PanelControl : ISupportInitialize
    {
        void ISupportInitialize.BeginInit() => SuspendLayout();

        void ISupportInitialize.EndInit() => ResumeLayout(true);
    }
}

namespace DevExpress.Utils.Svg
{
    /// <summary>An SVG document read from a stream; Width and Height come from the root element when given.</summary>
    public partial class SvgImage
    {
        private SvgImage(XmlDocument document)
        {
            Document = document;
            var root = document.DocumentElement;
            Width = ReadLength(root?.GetAttribute("width"));
            Height = ReadLength(root?.GetAttribute("height"));
        }

        public XmlDocument Document { get; }

        public double Width { get; }

        public double Height { get; }

        public static SvgImage FromStream(Stream stream)
        {
            var document = new XmlDocument { XmlResolver = null };
            document.Load(stream);
            return new SvgImage(document);
        }

        private static double ReadLength(string text)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            var digits = text.TrimEnd('p', 'x', 't', 'm', 'c', 'i', 'n', '%', ' ');
            return double.TryParse(digits, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : 0;
        }
    }
}
