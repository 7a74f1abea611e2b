/*
 * Checks the Entity Framework mapping and the business services against the shared CompanyDatabase
 * fixture. One test queries every DbSet of SuiteDbContext through reflection. Others save, load,
 * change and delete firms, products and orders through FirmService, ProductService and
 * OrderService, then read the results back with a fresh context. The trial test builds a database
 * of its own and swaps the static SuiteDbContext.GetIsTrialMode hook, restoring it in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Core.Exceptions;
using WelroRex.Core.Interfaces;
using WelroRex.Data;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// Joins the CompanyDatabase collection, so this class shares one fixture database with the
    /// other classes in that collection and does not run in parallel with them.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class EntityFrameworkTests
    {
        private readonly CompanyDatabase _db;

        public EntityFrameworkTests(CompanyDatabase db)
        {
            _db = db;
        }

        [Fact]
        public void EveryDbSetReadsAPage()
        {
            // Failures are collected rather than thrown, so one run reports every DbSet that
            // cannot be read.
            var failures = new List<string>();
            using (var ctx = new SuiteDbContext(_db.ConnectionString))
            {
                // Selects each public property of the context typed DbSet<T>.
                foreach (var property in typeof(SuiteDbContext).GetProperties()
                    .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>)))
                {
                    var entityType = property.PropertyType.GetGenericArguments()[0];
                    // Queryable.Take has an overload taking an int count and one taking an
                    // expression; checking the second parameter picks the int one, which is then
                    // made generic for the entity type.
                    var take = typeof(Queryable).GetMethods().First(m => m.Name == "Take" && m.GetParameters()[1].ParameterType == typeof(int))
                        .MakeGenericMethod(entityType);
                    try
                    {
                        ((IEnumerable)take.Invoke(null, new[] { property.GetValue(ctx), (object)20 })).Cast<object>().ToList();
                    }
                    catch (Exception ex)
                    {
                        // MethodInfo.Invoke wraps errors in TargetInvocationException, so the
                        // inner exception's base message is recorded with the property name.
                        failures.Add(property.Name + ": " + (ex.InnerException ?? ex).GetBaseException().Message);
                    }
                }
            }
            Assert.Empty(failures);
        }

        [Fact]
        public void FirmIsSavedReadChangedAndDeleted()
        {
            var service = new FirmService(_db.ConnectionString);
            // An empty firm fails validation with exactly one message, the missing title.
            Assert.Equal("Firma unvani bos olamaz.", service.ValidateFirm(new Firm()).Single());

            // A new firm is inserted and SaveFirm returns its key; saving the loaded firm again
            // returns the same key.
            int id = service.SaveFirm(new Firm { Code = "F-EF-1", Definition = "İzmir Gıda A.Ş.", Status = true, CompanyId = 1 });
            Assert.True(id > 0);
            var firm = service.LoadFirm(id, 1);
            Assert.Equal("İzmir Gıda A.Ş.", firm.Definition);

            firm.Definition = "İzmir Gıda Ltd.";
            Assert.Equal(id, service.SaveFirm(firm));
            Assert.Equal("İzmir Gıda Ltd.", service.LoadFirm(id).Definition);
            // LoadFirm with a company id other than the firm's returns null, so the second
            // argument filters by company.
            Assert.Null(service.LoadFirm(id, 999));

            using (var ctx = new SuiteDbContext(_db.ConnectionString))
            {
                ctx.firms.Remove(ctx.firms.Find(id));
                ctx.SaveChanges();
            }
            // After the row is deleted directly through the context, LoadFirm returns null rather
            // than throwing.
            Assert.Null(service.LoadFirm(id));
        }

        [Fact]
        public void ProductIsSavedWithAUnitAndACategory()
        {
            var service = new ProductService(_db.ConnectionString);
            int unitId, categoryId;
            using (var ctx = new SuiteDbContext(_db.ConnectionString))
            {
                // The KG unit must already exist in the fixture database, since Single throws
                // otherwise.
                unitId = ctx.units.Single(u => u.Code == "KG").ID;
                var category = new Category { Name = "Şarküteri", CompanyId = 1 };
                ctx.categories.Add(category);
                ctx.SaveChanges();
                categoryId = category.ID;
            }

            var product = new Product { Code = "P-EF-1", Name = "Sucuk", Price = 450.75m, Status = true };
            int id = service.SaveProduct(product, null, new List<ProductUnit> { new ProductUnit { UnitId = unitId, IsBaseUnit = true } }, null);
            using (var ctx = new SuiteDbContext(_db.ConnectionString))
            {
                ctx.productCategories.Add(new ProductCategory { ProductId = id, CategoryId = categoryId, CompanyId = 1 });
                ctx.SaveChanges();
            }

            var loaded = service.LoadProduct(id);
            Assert.Equal(450.75m, loaded.Product.Price);
            Assert.Equal(unitId, loaded.Units.Single().UnitId);

            loaded.Product.Name = "Kangal Sucuk";
            // Saving again with the same unit list leaves one ProductUnit row, so the units are
            // not added a second time.
            service.SaveProduct(loaded.Product, null, new List<ProductUnit> { new ProductUnit { UnitId = unitId, IsBaseUnit = true } }, null);
            using (var ctx = new SuiteDbContext(_db.ConnectionString))
            {
                Assert.Equal("Kangal Sucuk", ctx.products.Find(id).Name);
                Assert.Equal(1, ctx.productUnits.Count(u => u.ProductId == id));
                Assert.Equal("Şarküteri", (from pc in ctx.productCategories
                                           join c in ctx.categories on pc.CategoryId equals c.ID
                                           where pc.ProductId == id
                                           select c.Name).Single());

                // The category links, units and product are removed in one SaveChanges, and the
                // Any check confirms the product is gone.
                ctx.productCategories.RemoveRange(ctx.productCategories.Where(pc => pc.ProductId == id));
                ctx.productUnits.RemoveRange(ctx.productUnits.Where(u => u.ProductId == id));
                ctx.products.Remove(ctx.products.Find(id));
                ctx.SaveChanges();
                Assert.False(ctx.products.Any(p => p.ID == id));
            }
        }

        [Fact]
        public void OrderWithTwoLinesIsNumberedSavedChangedAndQueried()
        {
            int firmId = new FirmService(_db.ConnectionString).SaveFirm(new Firm { Code = "F-EF-2", Definition = "Ankara Et", Status = true, CompanyId = 1 });
            var service = new OrderService(_db.ConnectionString);
            var model = new OrderSaveModel
            {
                OrderDate = new DateTime(2026, 12, 1),
                FirmId = firmId,
                CompanyId = 1,
                CreatedBy = "admin",
                Details = new List<OrderDetailSaveModel>
                {
                    new OrderDetailSaveModel { ItemType = "0", ProductId = 1, Quantity = 2, UnitPrice = 100m, VatRate = 20 },
                    new OrderDetailSaveModel { ItemType = "0", ProductId = 2, Quantity = 3.5m, UnitPrice = 10m, VatRate = 10 }
                }
            };

            // Each insert takes the next sequence number: 000001 for this save, then 000002 when
            // the same model, still without an OrderId, is saved again.
            var saved = service.SaveOrder(model);
            Assert.True(saved.Success, string.Join("; ", saved.Errors));
            Assert.Equal("SIP-2026-000001", saved.OrderNumber);
            var second = service.SaveOrder(model);
            Assert.Equal("SIP-2026-000002", second.OrderNumber);

            var loaded = service.LoadOrder(saved.OrderId);
            Assert.Equal(2, loaded.Details.Count);
            Assert.Equal(OrderStatus.Pending, loaded.Order.Status);

            // Setting OrderId makes the next save update the first order, and dropping the second
            // line leaves only 2 × 100 = 200.
            model.OrderId = saved.OrderId;
            model.Description = "Değişti";
            model.Details.RemoveAt(1);
            Assert.True(service.SaveOrder(model).Success);
            loaded = service.LoadOrder(saved.OrderId);
            Assert.Equal("Değişti", loaded.Order.Description);
            Assert.Equal(200m, loaded.Details.Sum(d => d.Quantity * d.UnitPrice));

            // Deleting the last detail line leaves the order itself with no lines.
            service.DeleteOrderDetail(loaded.Details.Single().ID);
            Assert.Empty(service.LoadOrder(saved.OrderId).Details);

            using (var ctx = new SuiteDbContext(_db.ConnectionString))
            {
                // Sorted by number descending, the firm's two orders come as …000002 then …000001;
                // skipping one leaves the first saved order.
                var page = ctx.orders.Where(o => o.FirmId == firmId).OrderByDescending(o => o.OrderNumber).Skip(1).Take(5).ToList();
                Assert.Equal(saved.OrderId, page.Single().ID);

                // The second order still has both lines: 3.5 × 10 = 35 at 10 % and 2 × 100 at 20
                // %, one line per rate, sorted by rate.
                var totals = ctx.orderDetails.Where(d => d.OrderId == second.OrderId)
                    .GroupBy(d => d.VatRate)
                    .Select(g => new { Rate = g.Key, Lines = g.Count(), Net = g.Sum(d => d.Quantity * d.UnitPrice) })
                    .OrderBy(g => g.Rate)
                    .ToList();
                Assert.Equal(new[] { 10m, 20m }, totals.Select(t => t.Rate));
                Assert.Equal(35m, totals[0].Net);
                Assert.Equal(1, totals[1].Lines);
            }
        }

        [Fact]
        public void TrialModeRefusesTheRowAfterTheLimit()
        {
            // Uses a separate database because the test fills a table up to the trial limit.
            string dbName = TestServer.CreateDatabase("WelroRexTrial_");
            string cs = TestServer.ConnectionString(dbName);
            WelroRex.Helpers.CompanySchema.EnsureAll(cs);
            // One multi-row INSERT of 1000 values, run twice, puts 2000 banks in through plain SQL
            // without going through SuiteDbContext.
            var values = Enumerable.Range(1, 1000).Select(i => $"(N'Banka {i}', 1)");
            using (var conn = new System.Data.SqlClient.SqlConnection(cs))
            {
                conn.Open();
                for (int part = 0; part < 2; part++)
                {
                    using (var cmd = new System.Data.SqlClient.SqlCommand(
                        "INSERT INTO Bravatix_Banks (BankName, Status) VALUES " + string.Join(",", values), conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }

            // GetIsTrialMode is a static delegate, so the previous one is kept and restored in
            // finally for other tests.
            var previous = SuiteDbContext.GetIsTrialMode;
            SuiteDbContext.GetIsTrialMode = () => true;
            try
            {
                using (var ctx = new SuiteDbContext(cs))
                {
                    ctx.banks.Add(new Bank { BankName = "Banka 2001", Status = true });
                    // Adding the 2001st row makes SaveChanges throw TrialLimitExceededException
                    // with the 2000 limit in its message.
                    var ex = Assert.Throws<TrialLimitExceededException>(() => ctx.SaveChanges());
                    Assert.Contains("2000", ex.Message);
                }
                using (var ctx = new SuiteDbContext(cs))
                {
                    // A new context still counts 2000 rows, so the refused row was not written.
                    Assert.Equal(2000, ctx.banks.Count());
                }
            }
            finally
            {
                SuiteDbContext.GetIsTrialMode = previous;
            }
        }
    }
}
