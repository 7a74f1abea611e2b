/*
 * Declares a nested type that holds a type label, a description and a decimal amount, with no
 * behaviour of its own.
 */
using System.Data.Entity;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Data;
using WelroRex.Helpers;

namespace WelroRex.Forms
{
    public partial class WaybillProcessForm
    {
        public class ExpenseDiscountItem
        {
            public string Type { get; set; }
            public string Description { get; set; }
            public decimal Amount { get; set; }
        }
    }
}
