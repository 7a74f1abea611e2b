namespace WelroRex.Forms
{
    /// <summary>
    /// Belge formlarındaki döviz seçim kutusunun bir satırı (Bravatix_FixedDefinitions, Type = Currency).
    /// </summary>
    public class CurrencyItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }

        /// <summary>
        /// The combo box displays this text, so Name is what the user sees.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
