// Part of the DevExpress stand-in (stubs/DevExpress): repository-item members the shared screen classes call:
// the key events every editor passes on to its Properties, and the lookup's best-fit mode.
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Controls
{
    public enum BestFitMode { None, BestFit, BestFitResizePopup }
}

namespace DevExpress.XtraEditors.Repository
{
    public partial class RepositoryItem
    {
        /// <summary>Raised (sender = the editor) when a key goes down in any editor using these settings.</summary>
        public event KeyEventHandler KeyDown;

        public event KeyEventHandler KeyUp;

        public event KeyPressEventHandler KeyPress;

        internal void RaiseKeyDown(object editor, KeyEventArgs e) => KeyDown?.Invoke(editor, e);

        internal void RaiseKeyUp(object editor, KeyEventArgs e) => KeyUp?.Invoke(editor, e);

        internal void RaiseKeyPress(object editor, KeyPressEventArgs e) => KeyPress?.Invoke(editor, e);
    }

    public partial class RepositoryItemLookUpEditBase
    {
        public BestFitMode BestFitMode { get; set; }
    }
}

namespace DevExpress.XtraEditors
{
    public partial class BaseEdit
    {
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            properties.RaiseKeyDown(this, e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            properties.RaiseKeyUp(this, e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            properties.RaiseKeyPress(this, e);
        }
    }
}
