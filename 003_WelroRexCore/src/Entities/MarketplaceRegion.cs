/*
 * Groups marketplace types into a Turkish list of four and a European list of eight, and picks one
 * list or both by a tax mode string.
 */
using System.Linq;

namespace WelroRex.Core.Entities
{
    public static class MarketplaceRegion
    {
        public static readonly MarketplaceType[] TR = new[]
        {
            MarketplaceType.Trendyol,
            MarketplaceType.Hepsiburada,
            MarketplaceType.N11,
            MarketplaceType.AmazonTR
        };

        public static readonly MarketplaceType[] EU = new[]
        {
            MarketplaceType.AmazonEU,
            MarketplaceType.Ebay,
            MarketplaceType.Kaufland,
            MarketplaceType.Otto,
            MarketplaceType.BolCom,
            MarketplaceType.Cdiscount,
            MarketplaceType.Allegro,
            MarketplaceType.Etsy
        };

        /// <summary>
        /// The match is exact and case-sensitive. "EU" and "TR" return the shared static arrays
        /// themselves, so writing into the result changes them for later callers. Null, "eu" or any
        /// other text gets a new twelve-item array with the TR entries first.
        /// </summary>
        public static MarketplaceType[] GetByTaxMode(string taxMode)
        {
            if (taxMode == "EU") return EU;
            if (taxMode == "TR") return TR;
            return TR.Concat(EU).ToArray();
        }
    }
}
