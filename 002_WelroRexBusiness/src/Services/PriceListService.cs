/*
 * Reads and writes price lists with their lines and assignments, and picks which active list
 * applies to a firm or firm group on a given date. Every method opens its own SuiteDbContext from
 * the stored connection string. Reads use AsNoTracking, so the entities they return are detached
 * and edits to them persist only when passed back to Save. Resolution prefers a list assigned to
 * the firm, then one assigned to its group, then an unassigned list, each time by highest
 * Priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using WelroRex.Core.Entities;
using WelroRex.Data;

namespace WelroRex.Business.Services
{
    public class PriceListService
    {
        /// <summary>
        /// The only state shared between calls; no context outlives a single method.
        /// </summary>
        private readonly string _connectionString;

        public PriceListService(string connectionString)
        {
            _connectionString = connectionString;
        }

        public PriceList Load(int id)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                return ctx.priceLists.AsNoTracking().FirstOrDefault(p => p.ID == id);
            }
        }

        public List<PriceListLine> LoadLines(int priceListId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                return ctx.priceListLines.AsNoTracking()
                    .Where(l => l.PriceListId == priceListId)
                    .ToList();
            }
        }

        public List<PriceListAssignment> LoadAssignments(int priceListId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                return ctx.priceListAssignments.AsNoTracking()
                    .Where(a => a.PriceListId == priceListId)
                    .ToList();
            }
        }

        /// <summary>
        /// AddOrUpdate matches the header by its key, so it both inserts new lists and updates
        /// existing ones. The first SaveChanges gives a new header its ID before any child row is
        /// keyed to it.
        /// </summary>
        public int Save(PriceList header, List<PriceListLine> lines, List<PriceListAssignment> assignments)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                ctx.priceLists.AddOrUpdate(header);
                ctx.SaveChanges();

                var priceListId = header.ID;

                // Children are replaced, not merged: the caller must pass the complete set, and an
                // empty list removes every existing line.
                var oldLines = ctx.priceListLines.Where(l => l.PriceListId == priceListId).ToList();
                ctx.priceListLines.RemoveRange(oldLines);

                foreach (var line in lines)
                {
                    line.PriceListId = priceListId;
                    // Resetting ID makes each line insert as a new row, even when it came from
                    // LoadLines still carrying its old key.
                    line.ID = 0;
                    ctx.priceListLines.Add(line);
                }

                var oldAssignments = ctx.priceListAssignments.Where(a => a.PriceListId == priceListId).ToList();
                ctx.priceListAssignments.RemoveRange(oldAssignments);

                foreach (var assignment in assignments)
                {
                    assignment.PriceListId = priceListId;
                    assignment.ID = 0;
                    ctx.priceListAssignments.Add(assignment);
                }

                // The header is already committed, so if this call throws, the header change stays
                // while the old lines and assignments remain.
                ctx.SaveChanges();
                return priceListId;
            }
        }

        /// <summary>
        /// Lines and assignments are removed before the header, all in one SaveChanges. An unknown
        /// id finds nothing and saves nothing, without error.
        /// </summary>
        public void Delete(int id)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                var lines = ctx.priceListLines.Where(l => l.PriceListId == id).ToList();
                ctx.priceListLines.RemoveRange(lines);

                var assignments = ctx.priceListAssignments.Where(a => a.PriceListId == id).ToList();
                ctx.priceListAssignments.RemoveRange(assignments);

                var header = ctx.priceLists.FirstOrDefault(p => p.ID == id);
                if (header != null)
                    ctx.priceLists.Remove(header);

                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// A list counts as active only when IsActive is set, ListType matches, and date falls
        /// within StartDate and EndDate, both ends inclusive.
        /// </summary>
        public PriceList ResolveActivePriceList(int? firmId, string firmGroup, DateTime date, int listType = 2)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                var activeLists = ctx.priceLists.AsNoTracking()
                    .Where(p => p.IsActive
                        && p.ListType == listType
                        && p.StartDate <= date
                        && p.EndDate >= date)
                    .ToList();

                if (activeLists.Count == 0) return null;

                var activeListIds = activeLists.Select(p => p.ID).ToList();

                var assignments = ctx.priceListAssignments.AsNoTracking()
                    .Where(a => activeListIds.Contains(a.PriceListId))
                    .ToList();

                // A firm match wins over any priority. For example, with active list A (priority
                // 5) assigned to firm 7 and list B (priority 9) unassigned, firm 7 gets A.
                if (firmId.HasValue)
                {
                    var firmAssignment = assignments
                        .Where(a => a.FirmId == firmId.Value)
                        .Select(a => a.PriceListId)
                        .ToList();

                    var result = activeLists
                        .Where(p => firmAssignment.Contains(p.ID))
                        .OrderByDescending(p => p.Priority)
                        .FirstOrDefault();

                    if (result != null) return result;
                }

                if (!string.IsNullOrEmpty(firmGroup))
                {
                    // Only group rows with no FirmId count here, so a row naming both a firm and a
                    // group is matched only by the firm branch.
                    var groupAssignment = assignments
                        .Where(a => a.FirmGroup == firmGroup && !a.FirmId.HasValue)
                        .Select(a => a.PriceListId)
                        .ToList();

                    var result = activeLists
                        .Where(p => groupAssignment.Contains(p.ID))
                        .OrderByDescending(p => p.Priority)
                        .FirstOrDefault();

                    if (result != null) return result;
                }

                // Lists assigned to other firms or groups are never returned by this fallback; if
                // every active list has an assignment, the result is null.
                var assignedListIds = assignments.Select(a => a.PriceListId).Distinct().ToList();

                return activeLists
                    .Where(p => !assignedListIds.Contains(p.ID))
                    .OrderByDescending(p => p.Priority)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the first matching line, or null. With no ordering, duplicates yield an
        /// arbitrary one.
        /// </summary>
        public PriceListLine GetPriceForProduct(int priceListId, int productId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                return ctx.priceListLines.AsNoTracking()
                    .FirstOrDefault(l => l.PriceListId == priceListId && l.ItemType == 1 && l.ProductId == productId);
            }
        }

        public PriceListLine GetPriceForService(int priceListId, int serviceId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                return ctx.priceListLines.AsNoTracking()
                    .FirstOrDefault(l => l.PriceListId == priceListId && l.ItemType == 2 && l.ServiceId == serviceId);
            }
        }

        /// <summary>
        /// Ignores firms entirely. It takes the highest-priority active list that has no
        /// assignment, or else the highest-priority active list even though it is assigned.
        /// </summary>
        public Dictionary<int, decimal> GetCurrentPricesForProducts(DateTime date, int listType = 2)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                var activeLists = ctx.priceLists.AsNoTracking()
                    .Where(p => p.IsActive && p.ListType == listType && p.StartDate <= date && p.EndDate >= date)
                    .OrderByDescending(p => p.Priority)
                    .ToList();

                if (activeLists.Count == 0)
                    return new Dictionary<int, decimal>();

                // Loads every assignment row in the table, not just those for the active lists.
                var allAssignments = ctx.priceListAssignments.AsNoTracking().ToList();
                var assignedIds = allAssignments.Select(a => a.PriceListId).Distinct().ToList();

                var targetList = activeLists.FirstOrDefault(p => !assignedIds.Contains(p.ID))
                    ?? activeLists.First();

                // Lines without a ProductId are skipped because the key needs its value.
                // ToDictionary throws if two lines on the list share a ProductId.
                return ctx.priceListLines.AsNoTracking()
                    .Where(l => l.PriceListId == targetList.ID && l.ItemType == 1 && l.ProductId != null)
                    .ToDictionary(l => l.ProductId.Value, l => l.UnitPrice);
            }
        }
    }
}
