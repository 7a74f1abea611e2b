namespace WelroRex.Forms
{
    /// <summary>
    /// Belge satırının tipi (teklif, sipariş, irsaliye, fatura detaylarındaki ItemType):
    /// 1 ürün, 2 hizmet, 3 indirim, 4 masraf.
    /// </summary>
    public enum ItemType
    {
        /// <summary>
        /// Detail rows store these numbers directly, so the values must not change.
        /// </summary>
        ProductOrService = 1,
        Service = 2,
        Discount = 3,
        Expense = 4
    }
}
