/*
 * Fills in defaults on a detail row the grid has just created: the next line number, an item type,
 * a quantity and a VAT rate.
 */
using System.Linq;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Forms.Base;
using WelroRex.Helpers;

namespace WelroRex.Forms
{
    public partial class WaybillProcessForm : BaseProcessForm
    {
        private void OnDetailInitNewRow(object s, InitNewRowEventArgs e)
        {
            GridView gridView = s as GridView;
            WaybillDetail waybillDetail = ((gridView != null) ? gridView.GetRow(e.RowHandle) : null) as WaybillDetail;
            // Stops when the sender is not a GridView or the row is not a WaybillDetail.
            if (waybillDetail == null)
            {
                return;
            }
            // The new row is left out so its own number doesn't count. Rows numbered 1, 2 and 5
            // give the new row 6, and an empty list gives 1 through DefaultIfEmpty(0).
            int maxLineNr2 = (from d in detailsList
                              where d != waybillDetail
                              select d.LineNr).DefaultIfEmpty(0).Max();
            waybillDetail.LineNr = maxLineNr2 + 1;
            if (waybillDetail.ItemType == 0)
            {
                // A pending item type is used once and then cleared, and 1 is used when none is
                // pending.
                int num = this._pendingNewRowItemType.HasValue ? this._pendingNewRowItemType.Value : 1;
                waybillDetail.ItemType = num;
                this._pendingNewRowItemType = null;
            }
            if (waybillDetail.Quantity == 0m)
            {
                waybillDetail.Quantity = 1m;
            }
            // Only zero values are replaced, so values already set on the row stay.
            if (waybillDetail.VatRate == 0m)
            {
                waybillDetail.VatRate = ParameterHelper.GetDefaultVatRate();
            }
        }
    }
}
