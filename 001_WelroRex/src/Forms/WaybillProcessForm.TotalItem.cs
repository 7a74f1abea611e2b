/*
 * Declares a nested type that pairs a text label with a decimal amount.
 */
using System.Windows.Forms;

namespace WelroRex.Forms
{
    public partial class WaybillProcessForm
    {
        public class TotalItem
        {
            public string Label { get; set; }
            public decimal Amount { get; set; }
        }
    }
}
