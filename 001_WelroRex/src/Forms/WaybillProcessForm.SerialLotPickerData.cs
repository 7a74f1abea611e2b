/*
 * Holds serial and lot picks: chosen serial IDs, new serial number strings, and pairs of lot ID
 * and quantity. Each list starts empty, not null.
 */
using DevExpress.XtraEditors;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WelroRex.Forms
{
    public partial class WaybillProcessForm
    {
        public class SerialLotPickerData
        {
            public List<int> SelectedSerialIds { get; set; } = new List<int>();
            public List<string> NewSerialNumbers { get; set; } = new List<string>();
            public List<(int lotId, decimal quantity)> LotSelections { get; set; } = new List<(int, decimal)>();
        }
    }
}
