/*
 * Holds one exchange rate from a source currency to a target currency, both given by ID, for one
 * date, tagged with a rate type and a category.
 */
using System;
using System.Data.SqlClient;
using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    public class ExchangeRateEntry
    {
        public int SourceCurrencyId { get; set; }
        public int TargetCurrencyId { get; set; }
        public DateTime Date { get; set; }
        public decimal Rate { get; set; }
        public ExchangeRateType RateType { get; set; }
        public ExchangeRateCategory RateCategory { get; set; }
    }
}
