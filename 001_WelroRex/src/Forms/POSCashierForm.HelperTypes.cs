namespace WelroRex.Forms
{
    public partial class POSCashierForm : DevExpress.XtraEditors.XtraForm
    {
        private class FavoriteSlot
        {
            public int SlotIndex { get; set; }
            /// <summary>
            /// Nullable, so a slot can exist with no product id assigned.
            /// </summary>
            public int? ProductId { get; set; }
            public string ProductCode { get; set; }
            public string ProductName { get; set; }
        }

        /// <summary>
        /// Members take implicit values 0 to 2, so an unassigned PaymentPanel defaults to Method.
        /// </summary>
        private enum PaymentPanel
        {
            Method,
            Cash,
            Card
        }

        /// <summary>
        /// Values are explicit and start at 1, so default(PaymentMethod), which is 0, matches no
        /// named member.
        /// </summary>
        private enum PaymentMethod
        {
            Nakit = 1,
            KrediKarti = 2,
            AcikHesap = 3
        }

        private class WarehouseSelectionItem
        {
            public int ID { get; set; }
            public string DisplayText { get; set; }
        }
    }
}
