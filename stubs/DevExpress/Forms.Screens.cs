// Part of the DevExpress stand-in (stubs/DevExpress): form members the shared screen classes call.
namespace DevExpress.XtraEditors
{
    public partial class XtraForm
    {
        private bool closeBox = true;

        /// <summary>Shows the title bar's close button (WinForms shows it with the whole control box).</summary>
        public bool CloseBox
        {
            get { return closeBox; }
            set
            {
                closeBox = value;
                ControlBox = value;
            }
        }
    }
}
