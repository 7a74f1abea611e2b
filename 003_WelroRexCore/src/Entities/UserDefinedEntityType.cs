namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Kullanıcı tanımlı varlık tipi - Hangi varlıklar için kullanılabileceğini belirler
    /// </summary>
    public static class UserDefinedEntityType
    {
        /// <summary>Cari (Firma)</summary>
        public const int Cari = 1;

        /// <summary>Stok (Ürün)</summary>
        public const int Stok = 2;

        /// <summary>Hizmet</summary>
        public const int Hizmet = 3;
    }
}
