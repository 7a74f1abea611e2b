// Stand-in for DevExpress XtraGrid (no registry serves it), written from WelroRex's callers (ManuelOfferProcessForm):
// the view's navigation options. No DevExpress code is used.
namespace DevExpress.XtraGrid.Views.Grid
{
    /// <summary>How the focus moves in a view; AutoFocusNewRow: a row added through the new-item row takes the focus.</summary>
    public partial class GridOptionsNavigation : ViewOptionsBase
    {
        private bool autoFocusNewRow;

        public bool AutoFocusNewRow { get { return autoFocusNewRow; } set { Set(ref autoFocusNewRow, value); } }
    }

    public partial class GridView
    {
        public GridOptionsNavigation OptionsNavigation { get; } = new GridOptionsNavigation();
    }
}
