/*
 * Stores dated exchange rates between currency ids, looks them up, and reads currency definitions.
 * Every method that touches data opens its own SuiteDbContext from the stored connection string
 * and disposes it before returning. Lookups try a direct source-to-target row for the calendar
 * day, then the reverse pair inverted. GetRateOrLatest adds a fallback to the most recent earlier
 * row. Writes upsert by source, target, day, category and company, stamping time and the active
 * user login, while currency records come from fixed definitions of Type 3.
 */
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Data;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace WelroRex.Services
{
    /// <summary>
    /// Currency service - multi-currency exchange rate management and conversion
    /// </summary>
    public class CurrencyService : ICurrencyService
    {
        /// <summary>
        /// Only the connection string is kept, so no context or tracked entity is shared between
        /// calls.
        /// </summary>
        private readonly string _connectionString;

        public CurrencyService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Get exchange rate for a specific date. Tries both directions.
        /// </summary>
        public decimal? GetRate(int sourceCurrencyId, int targetCurrencyId, DateTime date)
        {
            // Identical ids return 1 without querying, whether or not the id exists.
            if (sourceCurrencyId == targetCurrencyId)
                return 1m;

            using (var context = new SuiteDbContext(_connectionString))
            {
                // The time part is dropped and compared against TruncateTime(RateDate), so a row
                // stored at any time that day matches. Neither category nor company is filtered,
                // so rows of any category or company qualify.
                var rateDate = date.Date;

                // Direct rate: source→target
                var rate = context.currencyExchangeRates
                    .Where(r => r.SourceCurrencyId == sourceCurrencyId &&
                                r.TargetCurrencyId == targetCurrencyId &&
                                DbFunctions.TruncateTime(r.RateDate) == rateDate)
                    .Select(r => (decimal?)r.Rate)
                    .FirstOrDefault();

                // Projecting to decimal? makes FirstOrDefault yield null when no row exists, so a
                // missing row is told apart from a stored value.
                if (rate.HasValue)
                    return rate;

                // Reverse rate: target→source, then invert
                var reverseRate = context.currencyExchangeRates
                    .Where(r => r.SourceCurrencyId == targetCurrencyId &&
                                r.TargetCurrencyId == sourceCurrencyId &&
                                DbFunctions.TruncateTime(r.RateDate) == rateDate)
                    .Select(r => (decimal?)r.Rate)
                    .FirstOrDefault();

                // A stored zero is skipped because inverting it would divide by zero; a reverse
                // rate of 0.5 gives 2.
                if (reverseRate.HasValue && reverseRate.Value != 0)
                    return 1m / reverseRate.Value;

                // Null means neither direction has a row for that day, and callers must handle it.
                return null;
            }
        }

        /// <summary>
        /// Get rate, falling back to latest available rate before the given date
        /// </summary>
        public decimal? GetRateOrLatest(int sourceCurrencyId, int targetCurrencyId, DateTime date)
        {
            // The short-circuit also keeps the fallback queries from running for a currency paired
            // with itself.
            if (sourceCurrencyId == targetCurrencyId)
                return 1m;

            // The exact-day lookup runs first in its own context, so a same-day row always wins
            // over older ones.
            var rate = GetRate(sourceCurrencyId, targetCurrencyId, date);
            if (rate.HasValue)
                return rate;

            using (var context = new SuiteDbContext(_connectionString))
            {
                // RateDate < rateDate compares raw values against midnight. For a date of 10 March
                // 15:00, a row at 9 March 18:00 qualifies, but one at 10 March 08:00 does not;
                // that day was already covered by GetRate.
                var rateDate = date.Date;

                // Direct rate, latest before date
                var latestDirect = context.currencyExchangeRates
                    .Where(r => r.SourceCurrencyId == sourceCurrencyId &&
                                r.TargetCurrencyId == targetCurrencyId &&
                                r.RateDate < rateDate)
                    .OrderByDescending(r => r.RateDate)
                    .Select(r => (decimal?)r.Rate)
                    .FirstOrDefault();

                // An older direct row is returned even when a newer reverse row exists. With
                // direct on 1 March and reverse on 9 March, the 1 March rate wins.
                if (latestDirect.HasValue)
                    return latestDirect;

                // Reverse rate, latest before date
                var latestReverse = context.currencyExchangeRates
                    .Where(r => r.SourceCurrencyId == targetCurrencyId &&
                                r.TargetCurrencyId == sourceCurrencyId &&
                                r.RateDate < rateDate)
                    .OrderByDescending(r => r.RateDate)
                    .Select(r => (decimal?)r.Rate)
                    .FirstOrDefault();

                // Same zero guard as the exact-day reverse lookup.
                if (latestReverse.HasValue && latestReverse.Value != 0)
                    return 1m / latestReverse.Value;

                return null;
            }
        }

        /// <summary>
        /// Save or update an exchange rate (upsert by date + source + target + companyId)
        /// </summary>
        public CurrencyExchangeRate SaveRate(int sourceCurrencyId, int targetCurrencyId,
            DateTime date, decimal rate, ExchangeRateType rateType, int? companyId,
            ExchangeRateCategory rateCategory = ExchangeRateCategory.ForexSelling)
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                // New rows are stored at midnight, which the exact equality in SaveRatesBatch
                // relies on to find them again.
                var rateDate = date.Date;

                var existing = context.currencyExchangeRates
                    .FirstOrDefault(r => r.SourceCurrencyId == sourceCurrencyId &&
                                         r.TargetCurrencyId == targetCurrencyId &&
                                         DbFunctions.TruncateTime(r.RateDate) == rateDate &&
                                         r.RateCategory == rateCategory &&
                                         r.CompanyId == companyId);

                if (existing != null)
                {
                    // Only rate, type and update audit fields change; key fields and creation
                    // audit stay as stored.
                    existing.Rate = rate;
                    existing.RateType = rateType;
                    existing.UpdateDate = DateTime.Now;
                    // GetActiveUserLogin is invoked only if set; otherwise the audit field is
                    // null.
                    existing.UpdatedBy = SuiteDbContext.GetActiveUserLogin?.Invoke();
                }
                else
                {
                    existing = new CurrencyExchangeRate
                    {
                        SourceCurrencyId = sourceCurrencyId,
                        TargetCurrencyId = targetCurrencyId,
                        RateDate = rateDate,
                        Rate = rate,
                        RateType = rateType,
                        RateCategory = rateCategory,
                        CompanyId = companyId,
                        CreateDate = DateTime.Now,
                        CreatedBy = SuiteDbContext.GetActiveUserLogin?.Invoke()
                    };
                    // The same instance is returned in both branches, after SaveChanges has
                    // written it.
                    context.currencyExchangeRates.Add(existing);
                }

                context.SaveChanges();
                return existing;
            }
        }

        /// <summary>
        /// Batch save exchange rates
        /// </summary>
        public void SaveRatesBatch(List<ExchangeRateEntry> entries, int? companyId)
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                // One timestamp and one login are taken for the whole batch, so every row touched
                // gets identical audit values.
                var now = DateTime.Now;
                var userLogin = SuiteDbContext.GetActiveUserLogin?.Invoke();

                foreach (var entry in entries)
                {
                    // The key parts are copied into locals so the query expression captures plain
                    // values.
                    var rateDate = entry.Date.Date;
                    var entryCategory = entry.RateCategory;
                    // This matches RateDate exactly, so it finds only rows stored at midnight, as
                    // both save paths write them. Entries added earlier in this loop are not saved
                    // yet and this database query does not see them, so two entries with the same
                    // key each add a row.
                    var existing = context.currencyExchangeRates
                        .FirstOrDefault(r => r.SourceCurrencyId == entry.SourceCurrencyId &&
                                             r.TargetCurrencyId == entry.TargetCurrencyId &&
                                             r.RateDate == rateDate &&
                                             r.RateCategory == entryCategory &&
                                             r.CompanyId == companyId);

                    // The found entity is tracked by this context, so these assignments are
                    // written by the final SaveChanges.
                    if (existing != null)
                    {
                        existing.Rate = entry.Rate;
                        existing.RateType = entry.RateType;
                        existing.UpdateDate = now;
                        existing.UpdatedBy = userLogin;
                    }
                    else
                    {
                        context.currencyExchangeRates.Add(new CurrencyExchangeRate
                        {
                            SourceCurrencyId = entry.SourceCurrencyId,
                            TargetCurrencyId = entry.TargetCurrencyId,
                            RateDate = rateDate,
                            Rate = entry.Rate,
                            RateType = entry.RateType,
                            RateCategory = entry.RateCategory,
                            CompanyId = companyId,
                            CreateDate = now,
                            CreatedBy = userLogin
                        });
                    }
                }

                // All inserts and updates from the batch go out in one SaveChanges. An empty list
                // reaches here with nothing to write.
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Get rates within a date range
        /// </summary>
        public List<CurrencyExchangeRate> GetRates(int sourceCurrencyId, int targetCurrencyId, DateTime fromDate, DateTime toDate)
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                // Both bounds are midnight, so rows written by this service are included on the
                // from and to days alike. A row later on toDate with a time part falls outside.
                var from = fromDate.Date;
                var to = toDate.Date;
                // Only the direct pair is read, with no reverse inversion, and the newest rows
                // come first.
                return context.currencyExchangeRates
                    .Where(r => r.SourceCurrencyId == sourceCurrencyId &&
                                r.TargetCurrencyId == targetCurrencyId &&
                                r.RateDate >= from && r.RateDate <= to)
                    .OrderByDescending(r => r.RateDate)
                    .ToList();
            }
        }

        /// <summary>
        /// Get all rates for a specific date (for management UI)
        /// </summary>
        public List<CurrencyExchangeRate> GetAllRatesForDate(DateTime date, int? companyId)
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                // Every pair and category stored for that day and company is returned.
                var rateDate = date.Date;
                return context.currencyExchangeRates
                    .Where(r => DbFunctions.TruncateTime(r.RateDate) == rateDate &&
                                r.CompanyId == companyId)
                    .ToList();
            }
        }

        /// <summary>
        /// Delete a specific exchange rate
        /// </summary>
        public void DeleteRate(int exchangeRateId)
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                // A missing id does nothing and raises no error.
                var rate = context.currencyExchangeRates.Find(exchangeRateId);
                if (rate != null)
                {
                    context.currencyExchangeRates.Remove(rate);
                    context.SaveChanges();
                }
            }
        }

        #region Currency Lookup

        /// <summary>
        /// Get active currency definitions from FixedDefinitions (Type=3)
        /// </summary>
        public List<CurrencyInfo> GetActiveCurrencies()
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                // Type 3 rows are treated as currencies; inactive or deleted ones are left out,
                // and the rest are sorted by Code.
                return context.fixedDefinitions
                    .Where(fd => fd.Type == 3 && fd.IsActive && !fd.IsDeleted)
                    .OrderBy(fd => fd.Code)
                    .Select(fd => new CurrencyInfo
                    {
                        Id = fd.Id,
                        Code = fd.Code,
                        Name = fd.Name,
                        IsDefault = fd.IsDefault
                    })
                    .ToList();
            }
        }

        /// <summary>
        /// Get the base currency for a company (resolves CurrencyCode to CurrencyInfo)
        /// </summary>
        public CurrencyInfo GetBaseCurrency(int companyId)
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                var company = context.companies.Find(companyId);
                // Null is returned when the company is missing or has no CurrencyCode.
                if (company == null || string.IsNullOrEmpty(company.CurrencyCode))
                    return null;

                // The code must match an active, non-deleted Type 3 definition, or the result is
                // null.
                var fd = context.fixedDefinitions
                    .FirstOrDefault(f => f.Type == 3 && f.Code == company.CurrencyCode && f.IsActive && !f.IsDeleted);

                if (fd == null) return null;

                return new CurrencyInfo
                {
                    Id = fd.Id,
                    Code = fd.Code,
                    Name = fd.Name,
                    IsDefault = fd.IsDefault
                };
            }
        }

        /// <summary>
        /// Convert amount from source to target using given exchange rate
        /// </summary>
        public decimal ConvertToBaseCurrency(decimal amount, decimal exchangeRate)
        {
            // The rate is multiplied, so it must be target units per source unit. Math.Round
            // defaults to banker's rounding: 12.345 gives 12.34 and 12.355 gives 12.36.
            return Math.Round(amount * exchangeRate, 2);
        }

        #endregion
    }
}
