// Stand-in for DevExpress XtraGrid (no registry serves it), written from WelroRex's callers (ProductListForm): when a
// cell's editor buttons show. The stand-in's cells hold no editor buttons, so the setting is kept for the callers that
// read it. No DevExpress code is used.
namespace DevExpress.XtraGrid.Views.Base
{
    public enum ShowButtonModeEnum { Default, ShowAlways, ShowForFocusedRow, ShowForFocusedCell, ShowOnlyInEditor }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public partial class GridOptionsView
    {
        private DevExpress.XtraGrid.Views.Base.ShowButtonModeEnum showButtonMode;

        public DevExpress.XtraGrid.Views.Base.ShowButtonModeEnum ShowButtonMode { get { return showButtonMode; } set { Set(ref showButtonMode, value); } }
    }
}
