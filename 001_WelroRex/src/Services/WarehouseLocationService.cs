/*
 * Manages a per-warehouse tree of storage locations and the links between products and those
 * locations, through an Entity Framework context. Each public method opens its own short-lived
 * context from the stored connection string, so returned entities are detached and any navigation
 * data must be included up front. Every location row caches a FullPath, which joins the codes from
 * the root down to itself with dashes. Saving a location recomputes its path and then rewrites the
 * paths of all its descendants. Locations are soft-deleted through IsDeleted, while product
 * assignments are removed outright.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using WelroRex.Core.Entities;
using WelroRex.Data;

namespace WelroRex.Services
{
    public class WarehouseLocationService
    {
        /// <summary>
        /// No context outlives a single call, so the service tracks no entities between calls.
        /// </summary>
        private readonly string _connectionString;

        public WarehouseLocationService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Includes inactive locations but not soft-deleted ones. A child's FullPath begins with
        /// its parent's, so ordering by path keeps each branch together.
        /// </summary>
        public List<WarehouseLocation> GetLocationsByWarehouse(int warehouseId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
                return ctx.warehouseLocations
                    .Where(l => l.WarehouseId == warehouseId && !l.IsDeleted)
                    .OrderBy(l => l.FullPath)
                    .ToList();
        }

        /// <summary>
        /// Same ordering and filtering as above, also leaving out locations with IsActive false.
        /// </summary>
        public List<WarehouseLocation> GetActiveLocationsByWarehouse(int warehouseId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
                return ctx.warehouseLocations
                    .Where(l => l.WarehouseId == warehouseId && !l.IsDeleted && l.IsActive)
                    .OrderBy(l => l.FullPath)
                    .ToList();
        }

        /// <summary>
        /// A null parentId selects the warehouse's root locations. Siblings are ordered by
        /// SortOrder, with Code breaking ties.
        /// </summary>
        public List<WarehouseLocation> GetChildren(int warehouseId, int? parentId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
                return ctx.warehouseLocations
                    .Where(l => l.WarehouseId == warehouseId && l.ParentId == parentId && !l.IsDeleted)
                    .OrderBy(l => l.SortOrder).ThenBy(l => l.Code)
                    .ToList();
        }

        /// <summary>
        /// Unlike the list methods, soft-deleted rows are returned too; an unknown ID gives null.
        /// Warehouse and Parent are included because the context is disposed before the caller can
        /// read them.
        /// </summary>
        public WarehouseLocation GetLocation(int locationId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
                return ctx.warehouseLocations
                    .Include(l => l.Warehouse)
                    .Include(l => l.Parent)
                    .FirstOrDefault(l => l.ID == locationId);
        }

        /// <summary>
        /// Handles both insert (ID 0) and update, and returns the location's ID after saving.
        /// </summary>
        public int SaveLocation(WarehouseLocation location)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                // The path comes from the parent chain stored in the database, not from any path
                // the caller supplied.
                location.FullPath = ComputeFullPath(ctx, location.WarehouseId, location.ParentId, location.Code);

                // Codes must be unique among non-deleted siblings under the same parent in the
                // same warehouse. For a new location the ID is 0, so every existing sibling
                // counts.
                var existing = ctx.warehouseLocations
                    .FirstOrDefault(l => l.WarehouseId == location.WarehouseId
                                      && l.ParentId == location.ParentId
                                      && l.Code == location.Code
                                      && l.ID != location.ID
                                      && !l.IsDeleted);
                if (existing != null)
                    throw new InvalidOperationException($"Bu seviyede '{location.Code}' kodu zaten mevcut.");

                if (location.ID == 0)
                {
                    ctx.warehouseLocations.Add(location);
                }
                else
                {
                    // Changes are copied onto the tracked row instead of attaching the caller's
                    // object, so fields not listed below, such as IsDeleted and WarehouseId, keep
                    // their stored values.
                    var db = ctx.warehouseLocations.Find(location.ID);
                    if (db == null) throw new InvalidOperationException("Lokasyon bulunamadı.");
                    // Walks up from the requested parent through stored ParentIds; reaching this
                    // location's own ID means the move would create a loop. Example: with A(1) >
                    // B(2) > C(3), moving A under C visits 3, then 2, then 1, and throws.
                    int? ancestorId = location.ParentId;
                    while (ancestorId != null)
                    {
                        if (ancestorId.Value == location.ID)
                            throw new InvalidOperationException("Lokasyon kendisinin veya alt lokasyonunun altına taşınamaz.");
                        int currentId = ancestorId.Value;
                        ancestorId = ctx.warehouseLocations
                            .Where(l => l.ID == currentId)
                            .Select(l => l.ParentId)
                            .FirstOrDefault();
                    }
                    db.Code         = location.Code;
                    db.Name         = location.Name;
                    db.LocationType = location.LocationType;
                    db.ParentId     = location.ParentId;
                    db.FullPath     = location.FullPath;
                    db.SortOrder    = location.SortOrder;
                    db.Capacity     = location.Capacity;
                    db.IsActive     = location.IsActive;
                    db.ModifiedDate = DateTime.Now;
                }

                // The save must come before the descendant pass, because UpdateChildFullPaths
                // re-reads codes and parent links from the database and has to see this location's
                // new values.
                ctx.SaveChanges();

                // Alt lokasyonları da güncelle
                if (location.ID > 0)
                    UpdateChildFullPaths(ctx, location.ID);

                // For an insert, the returned ID is whatever the context set on the entity during
                // the save.
                return location.ID;
            }
        }

        public void DeleteLocation(int locationId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                // An unknown ID is ignored. An already deleted row passes the checks and is marked
                // deleted again.
                var entity = ctx.warehouseLocations.Find(locationId);
                if (entity == null) return;

                // Only non-deleted children block deletion, while any assignment row blocks it.
                bool hasChildren = ctx.warehouseLocations.Any(l => l.ParentId == locationId && !l.IsDeleted);
                if (hasChildren)
                    throw new InvalidOperationException("Bu lokasyonun alt lokasyonları var. Önce onları siliniz.");

                bool hasProducts = ctx.productWarehouseLocations.Any(p => p.WarehouseLocationId == locationId);
                if (hasProducts)
                    throw new InvalidOperationException("Bu lokasyona atanmış ürünler var. Önce atamaları kaldırınız.");

                // The row stays in the table; list methods hide it through the IsDeleted filter.
                entity.IsDeleted    = true;
                entity.ModifiedDate = DateTime.Now;
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Product is included both for the caller and for ordering by product name.
        /// </summary>
        public List<ProductWarehouseLocation> GetProductsByLocation(int locationId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
                return ctx.productWarehouseLocations
                    .Include(p => p.Product)
                    .Where(p => p.WarehouseLocationId == locationId)
                    .OrderBy(p => p.Product.Name)
                    .ToList();
        }

        /// <summary>
        /// Filters on the related location's warehouse, so assignments in other warehouses or to
        /// soft-deleted locations are left out.
        /// </summary>
        public List<ProductWarehouseLocation> GetLocationsByProduct(int productId, int warehouseId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
                return ctx.productWarehouseLocations
                    .Include(p => p.WarehouseLocation)
                    .Where(p => p.ProductId == productId
                             && p.WarehouseLocation.WarehouseId == warehouseId
                             && !p.WarehouseLocation.IsDeleted)
                    .OrderBy(p => p.WarehouseLocation.FullPath)
                    .ToList();
        }

        public void AssignProductToLocation(ProductWarehouseLocation assignment)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                // A duplicate means the same product, location and variant, so one product may sit
                // in a location under several variants.
                bool exists = ctx.productWarehouseLocations.Any(p =>
                    p.ProductId == assignment.ProductId &&
                    p.WarehouseLocationId == assignment.WarehouseLocationId &&
                    p.VariantId == assignment.VariantId);
                if (exists) throw new InvalidOperationException("Bu ürün zaten bu lokasyona atanmış.");

                // The caller's object itself becomes the inserted row.
                ctx.productWarehouseLocations.Add(assignment);
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Hard delete; a missing ID is a no-op.
        /// </summary>
        public void RemoveProductFromLocation(int assignmentId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                var entity = ctx.productWarehouseLocations.Find(assignmentId);
                if (entity != null)
                {
                    ctx.productWarehouseLocations.Remove(entity);
                    ctx.SaveChanges();
                }
            }
        }

        // ================================================================
        // YARDIMCI
        // ================================================================

        private string ComputeFullPath(SuiteDbContext ctx, int warehouseId, int? parentId, string code)
        {
            // A root location's path is just its code. Example: codes A, 01 and 03 nested in that
            // order give A-01-03.
            if (parentId == null) return code;

            var parts = new List<string> { code };
            int? currentParentId = parentId;
            while (currentParentId != null)
            {
                var parent = ctx.warehouseLocations
                    .Where(l => l.ID == currentParentId.Value)
                    .Select(l => new { l.Code, l.ParentId })
                    .FirstOrDefault();
                // If a parent row is missing, the walk stops and the path holds only the levels
                // found so far. Soft-deleted ancestors are not filtered and still add their codes.
                if (parent == null) break;
                parts.Insert(0, parent.Code);
                currentParentId = parent.ParentId;
            }
            return string.Join("-", parts);
        }

        private void UpdateChildFullPaths(SuiteDbContext ctx, int parentId)
        {
            // Depth-first: each child's path is recomputed, then its own children are visited
            // before the next sibling.
            var children = ctx.warehouseLocations.Where(l => l.ParentId == parentId && !l.IsDeleted).ToList();
            foreach (var child in children)
            {
                // Only codes and parent links are read, not FullPath, so path changes not yet
                // saved in this pass do not affect the result.
                child.FullPath = ComputeFullPath(ctx, child.WarehouseId, child.ParentId, child.Code);
                UpdateChildFullPaths(ctx, child.ID);
            }
            // Each level's path changes are saved once its subtree is done; a level with no
            // children skips the save.
            if (children.Any()) ctx.SaveChanges();
        }
    }
}
