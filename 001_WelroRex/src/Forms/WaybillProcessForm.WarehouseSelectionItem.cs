/*
 * Declares a private nested type that pairs an integer ID with display text.
 */
using System.Windows.Forms;

namespace WelroRex.Forms
{
    public partial class WaybillProcessForm
    {
        private class WarehouseSelectionItem
        {
            public int ID { get; set; }
            public string DisplayText { get; set; }
        }
    }
}
