namespace WelroRex.Forms
{
    /// <summary>
    /// Kasa satış sepetindeki bir satır (POSCashierForm).
    /// Tutar = Miktar x Birim Fiyat (KDV hariç); KDV dahil tutar KDV oranıyla hesaplanır.
    /// </summary>
    public class POSCartItem
    {
        public int LineNr { get; set; }
        public int ProductId { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public decimal Quantity { get; set; }
        public int UnitId { get; set; }
        public string UnitName { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal VatRate { get; set; }
        public int? VariantId { get; set; }
        public string VariantDisplay { get; set; }

        /// <summary>
        /// Quantity times unit price, VAT excluded.
        /// </summary>
        public decimal LineTotal => Quantity * UnitPrice;

        /// <summary>
        /// VatRate is a percentage. For example, 2 × 10 at 18 gives 20 + 3.6 = 23.6.
        /// </summary>
        public decimal LineTotalWithVat => LineTotal + LineTotal * (VatRate / 100m);
    }
}
