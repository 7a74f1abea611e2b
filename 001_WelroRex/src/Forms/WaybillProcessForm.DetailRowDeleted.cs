/*
 * Recalculates the form's totals whenever a row is deleted from the detail grid.
 */
using System.Windows.Forms;

namespace WelroRex.Forms
{
    public partial class WaybillProcessForm
    {
        private void OnDetailRowDeleted(object s, DevExpress.Data.RowDeletedEventArgs e)
        {
            CalculateTotals();
        }
    }
}
