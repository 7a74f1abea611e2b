/*
 * Loads and saves manual offers, each a header with a firm and a date plus detail rows, and
 * rescales detail prices by a percentage in memory. Loading reads without change tracking and
 * resolves the firm only within the company returned by SuiteDbContext.GetActiveCompanyId. Saving
 * either updates an existing offer and replaces its details, or inserts a new offer first to
 * obtain its ID. In both cases the supplied detail objects are then added as new rows.
 * ApplyPriceChange works only on the list it is given and never reaches the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Data;

namespace WelroRex.Business.Services
{
    public class ManuelOfferService : IManuelOfferService
    {
        private readonly string _connectionString;

        public ManuelOfferService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Returns null when the offer is missing; Firm can be null when no firm with that ID
        /// belongs to the active company.
        /// </summary>
        public ManuelOfferLoadResult LoadManuelOffer(int offerId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                var offer = ctx.manualOffers
                    .AsNoTracking()
                    .FirstOrDefault(o => o.ID == offerId);

                if (offer == null)
                    return null;

                var details = ctx.manualOfferDetails
                    .AsNoTracking()
                    .Where(d => d.OfferID == offerId)
                    .ToList();

                // When no active-company delegate is set, companyId stays null instead of
                // throwing.
                int? companyId = SuiteDbContext.GetActiveCompanyId?.Invoke();
                var firm = ctx.firms
                    .AsNoTracking()
                    .FirstOrDefault(f => f.ID == offer.FirmID && f.CompanyId == companyId);

                return new ManuelOfferLoadResult
                {
                    Offer = offer,
                    Details = details,
                    Firm = firm
                };
            }
        }

        public int SaveManuelOffer(int? offerId, int firmId, DateTime offerDate,
            List<ManualOfferDetail> details)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                ManualOffer offer;

                // A null or non-positive ID is treated as a new offer.
                if (offerId.HasValue && offerId.Value > 0)
                {
                    offer = ctx.manualOffers.FirstOrDefault(o => o.ID == offerId.Value);
                    if (offer == null)
                        throw new InvalidOperationException("Guncellenmek istenen teklif bulunamadi. ID: " + offerId.Value);

                    offer.FirmID = firmId;
                    offer.OfferDate = offerDate;

                    var existingDetails = ctx.manualOfferDetails.Where(d => d.OfferID == offerId.Value).ToList();
                    // The removal and the re-inserted details are committed together by the final
                    // SaveChanges.
                    ctx.manualOfferDetails.RemoveRange(existingDetails);
                }
                else
                {
                    offer = new ManualOffer
                    {
                        FirmID = firmId,
                        OfferDate = offerDate,
                        CreateDate = DateTime.Now
                    };
                    ctx.manualOffers.Add(offer);
                    // The offer is saved first so that its generated ID exists before the detail
                    // rows point at it.
                    ctx.SaveChanges();
                }

                if (details != null)
                {
                    foreach (var detail in details)
                    {
                        // Clearing the ID makes each detail insert as a new row even if it came
                        // from an earlier load; note that this changes the caller's objects.
                        detail.ID = null;
                        detail.OfferID = offer.ID;
                        ctx.manualOfferDetails.Add(detail);
                    }
                }

                ctx.SaveChanges();
                return offer.ID;
            }
        }

        public List<ManualOfferDetail> ApplyPriceChange(List<ManualOfferDetail> details,
            decimal changePercent, bool isIncrease)
        {
            if (details == null || details.Count == 0)
                return details;

            // A 10% increase gives a multiplier of 1.10, turning 25.00 into 27.50; a 10% decrease
            // gives 0.90, turning it into 22.50.
            decimal multiplier = isIncrease
                ? (1 + (changePercent / 100m))
                : (1 - (changePercent / 100m));

            foreach (var detail in details)
            {
                // Prices without a value are left as they are. The list is changed in place and
                // the same instance is returned, and Math.Round uses its default to-even midpoint
                // rule at two decimals.
                if (detail.Price.HasValue)
                    detail.Price = Math.Round(detail.Price.Value * multiplier, 2);
            }

            return details;
        }
    }
}
