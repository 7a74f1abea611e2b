using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Pazaryeri türü.
    /// 1-99=TR, 100-199=EU.
    /// </summary>
    public enum MarketplaceType
    {
        // ===== TÜRKİYE (1-99) =====

        /// <summary>Trendyol</summary>
        [Description("Trendyol")]
        Trendyol = 1,

        /// <summary>Hepsiburada</summary>
        [Description("Hepsiburada")]
        Hepsiburada = 2,

        /// <summary>N11</summary>
        [Description("N11")]
        N11 = 3,

        /// <summary>Amazon Türkiye</summary>
        [Description("Amazon TR")]
        AmazonTR = 4,

        // ===== AVRUPA (100-199) =====

        /// <summary>Amazon Avrupa (UK + EU genel)</summary>
        [Description("Amazon EU")]
        AmazonEU = 100,

        /// <summary>eBay Avrupa</summary>
        [Description("eBay")]
        Ebay = 101,

        /// <summary>Kaufland (DE/RO/BG/SK)</summary>
        [Description("Kaufland")]
        Kaufland = 102,

        /// <summary>Otto (DE, B2C+B2B)</summary>
        [Description("Otto")]
        Otto = 103,

        /// <summary>Bol.com (NL/BE)</summary>
        [Description("Bol.com")]
        BolCom = 104,

        /// <summary>Cdiscount (FR + Benelux)</summary>
        [Description("Cdiscount")]
        Cdiscount = 105,

        /// <summary>Allegro (PL/CZ/HU/RO/SK)</summary>
        [Description("Allegro")]
        Allegro = 106,

        /// <summary>Etsy</summary>
        [Description("Etsy")]
        Etsy = 107
    }
}
