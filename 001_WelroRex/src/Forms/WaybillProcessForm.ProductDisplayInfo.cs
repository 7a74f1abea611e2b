/*
 * Declares a private nested type that pairs a product code with its name.
 */
using System.Windows.Forms;

namespace WelroRex.Forms
{
    public partial class WaybillProcessForm
    {
        private class ProductDisplayInfo
        {
            public string Code { get; set; }
            public string Name { get; set; }
        }
    }
}
