namespace WelroRex.Forms
{
    partial class OrderProcessForm : WelroRex.Forms.Base.BaseProcessForm
    {
        private System.ComponentModel.IContainer components = null;
        private int FindAnchorRowHandle(DevExpress.XtraGrid.Views.Grid.GridView view, int rowHandle)
        {
            for (var i = rowHandle; i >= 0; i--)
            {
                var row = view.GetRow(i) as WelroRex.Core.Entities.OrderDetail;
                if (row == null) continue;
                if (IsProductOrService(row.ItemType)) return i;
                if (!IsAdjustment(row.ItemType)) break;
            }

            return -1;
        }

        private int FindLastAdjustmentHandle(DevExpress.XtraGrid.Views.Grid.GridView view, int anchorHandle)
        {
            var last = anchorHandle;
            for (var i = anchorHandle + 1; i < view.RowCount; i++)
            {
                var row = view.GetRow(i) as WelroRex.Core.Entities.OrderDetail;
                if (row == null) continue;
                if (!IsAdjustment(row.ItemType)) break;
                last = i;
            }

            return last;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

    }
}
