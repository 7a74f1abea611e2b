/*
 * Loads, validates, saves and deletes sales orders together with their detail lines, general
 * discounts and general expenses. LoadOrder, SaveOrder, DeleteOrderDetail and ConvertFromQuote
 * each open their own SuiteDbContext from the stored connection string. SaveOrder is the central
 * path: it runs ValidateOrder, then inside one transaction writes the order header, replaces the
 * child rows, recomputes the status with UpdateOrderStatus and commits. ConvertFromQuote maps a
 * quote and its children into an OrderSaveModel and passes it to SaveOrder, so converted quotes go
 * through the same validation and transaction. Detail lines referenced by waybill details are
 * protected from deletion in both DeleteOrderDetail and SaveOrder.
 */
namespace WelroRex.Business.Services
{
    using WelroRex.Core.Entities;
    using WelroRex.Core.Interfaces;
    using WelroRex.Data;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    public class OrderService : IOrderService
    {
        /// <summary>
        /// Connection string used for every context this service opens and passed to the document
        /// numberator when an order number must be generated.
        /// </summary>
        private readonly string _connectionString;

        public OrderService(string connectionString)
        {
            this._connectionString = connectionString;
        }

        /// <summary>
        /// Returns null when no order has the given ID; otherwise the header and its three child
        /// lists are loaded with AsNoTracking, so changes made to the returned objects are not
        /// tracked by the disposed context.
        /// </summary>
        public OrderLoadResult LoadOrder(int orderId)
        {
            using (SuiteDbContext context = new SuiteDbContext(this._connectionString))
            {
                Order order = context.orders.AsNoTracking().FirstOrDefault(o => o.ID == orderId);
                if (order == null)
                {
                    return null;
                }
                return new OrderLoadResult
                {
                    Order = order,
                    Details = context.orderDetails.AsNoTracking().Where(d => d.OrderId == orderId).ToList(),
                    Discounts = context.orderGeneralDiscounts.AsNoTracking().Where(d => d.OrderId == orderId).ToList(),
                    Expenses = context.orderGeneralExpenses.AsNoTracking().Where(e => e.OrderId == orderId).ToList()
                };
            }
        }

        /// <summary>
        /// Failures are reported through the result rather than thrown: validation errors return
        /// before any database work, and any exception inside the transaction is rolled back and
        /// turned into a single error message, so callers must check Success.
        /// </summary>
        public OrderSaveResult SaveOrder(OrderSaveModel model)
        {
            List<string> errors = this.ValidateOrder(model);
            if (errors.Count > 0)
            {
                return new OrderSaveResult
                {
                    Success = false,
                    Errors = errors
                };
            }

            using (SuiteDbContext context = new SuiteDbContext(this._connectionString))
            {
                using (DbContextTransaction transaction = context.Database.BeginTransaction())
                {
                    try
                    {
                        Order order;
                        // A null or zero OrderId both mean a new order; any other value must match
                        // an existing row or the save fails.
                        bool isNew = model.OrderId == null || model.OrderId.Value == 0;

                        if (isNew)
                        {
                            string orderNumber = model.OrderNumber;
                            // A caller-supplied number is kept as is; only a blank or whitespace
                            // number triggers automatic numbering.
                            if (string.IsNullOrWhiteSpace(orderNumber))
                            {
                                orderNumber = this.GenerateOrderNumber(model.OrderDate, model.CompanyId);
                            }

                            order = new Order
                            {
                                OrderNumber = orderNumber,
                                OrderDate = model.OrderDate,
                                DocumentType = (DocumentType)model.OrderType,
                                FirmId = model.FirmId,
                                WarehouseId = model.WarehouseId,
                                Currency = string.IsNullOrEmpty(model.Currency) ? null : (int?)int.Parse(model.Currency),
                                Description = model.Description,
                                Status = (OrderStatus)(model.Status ?? 0),
                                SourceQuoteId = model.SourceQuoteId,
                                CompanyId = model.CompanyId,
                                CreateDate = DateTime.Now,
                                CreatedBy = model.CreatedBy
                            };

                            context.orders.Add(order);
                        }
                        else
                        {
                            // Find returns a tracked entity, so the assignments below are written
                            // by the next SaveChanges; a missing order throws and ends in
                            // rollback.
                            order = context.orders.Find(model.OrderId.Value);
                            if (order == null)
                            {
                                throw new InvalidOperationException("Sipariş bulunamadı: ID=" + model.OrderId.Value);
                            }

                            order.OrderDate = model.OrderDate;
                            order.DocumentType = (DocumentType)model.OrderType;
                            order.FirmId = model.FirmId;
                            order.WarehouseId = model.WarehouseId;
                            order.Currency = string.IsNullOrEmpty(model.Currency) ? null : (int?)int.Parse(model.Currency);
                            order.Description = model.Description;
                            // A null status in the model keeps the stored status instead of
                            // resetting it.
                            order.Status = model.Status.HasValue ? (OrderStatus)model.Status : order.Status;
                            order.UpdateDate = DateTime.Now;
                            order.UpdatedBy = model.UpdatedBy;

                            // On update a blank number leaves the existing order number unchanged.
                            if (!string.IsNullOrWhiteSpace(model.OrderNumber))
                            {
                                order.OrderNumber = model.OrderNumber;
                            }
                        }

                        // Saved before any child row is built so a new order has its ID, which
                        // every detail, discount and expense below uses as OrderId.
                        context.SaveChanges();

                        // Düzenlemede mevcut alt kayıtları sil ve yeniden ekle
                        if (!isNew)
                        {
                            // Editing replaces children wholesale; detail IDs are collected first
                            // so waybill lines pointing at them can be found.
                            var detailIds = context.orderDetails
                                .Where(d => d.OrderId == order.ID)
                                .Select(d => d.ID)
                                .ToList();

                            // IDs of this order's detail lines already copied into waybills; these
                            // rows must survive the replacement.
                            var linkedWaybillDetails = context.waybillDetails
                                .AsNoTracking()
                                .Where(wd => wd.SourceOrderDetailId != null && detailIds.Contains(wd.SourceOrderDetailId.Value))
                                .Select(wd => wd.SourceOrderDetailId.Value)
                                .ToList();

                            // Filtering happens in memory after ToList. Example: details 10, 11
                            // and 12 with a waybill line pointing at 11 leave 10 and 12 to delete
                            // and keep 11, which stays alongside the rows added from the model
                            // below.
                            var detailsToDelete = context.orderDetails
                                .Where(d => d.OrderId == order.ID)
                                .ToList()
                                .Where(d => !linkedWaybillDetails.Contains(d.ID))
                                .ToList();
                            context.orderDetails.RemoveRange(detailsToDelete);

                            var discountsToDelete = context.orderGeneralDiscounts
                                .Where(d => d.OrderId == order.ID)
                                .ToList();
                            context.orderGeneralDiscounts.RemoveRange(discountsToDelete);

                            var expensesToDelete = context.orderGeneralExpenses
                                .Where(e => e.OrderId == order.ID)
                                .ToList();
                            context.orderGeneralExpenses.RemoveRange(expensesToDelete);

                            // Deletions are saved before the new rows are added, so the removal
                            // queries above never see the rows inserted below.
                            context.SaveChanges();
                        }

                        // Detaylar
                        foreach (OrderDetailSaveModel d in model.Details)
                        {
                            // Every model line is inserted as a new row; an empty Unit becomes
                            // null and an empty ItemType becomes 0, while non-numeric text makes
                            // int.Parse throw and the save roll back.
                            context.orderDetails.Add(new OrderDetail
                            {
                                OrderId = order.ID,
                                ProductId = d.ProductId,
                                ServiceId = d.ServiceId,
                                Quantity = d.Quantity,
                                Unit = string.IsNullOrEmpty(d.Unit) ? null : (int?)int.Parse(d.Unit),
                                UnitPrice = d.UnitPrice,
                                VatRate = d.VatRate,
                                Description = d.Description,
                                ItemType = string.IsNullOrEmpty(d.ItemType) ? 0 : int.Parse(d.ItemType),
                                ShippedQuantity = d.ShippedQuantity,
                                SourceQuoteDetailId = d.SourceQuoteDetailId
                            });
                        }

                        // Genel İskontolar
                        foreach (OrderDiscountSaveModel d in model.Discounts)
                        {
                            // The model's DiscountValue is stored in the entity's DiscountRate
                            // column.
                            context.orderGeneralDiscounts.Add(new OrderGeneralDiscount
                            {
                                OrderId = order.ID,
                                Description = d.Description,
                                DiscountType = d.DiscountType,
                                DiscountRate = d.DiscountValue,
                                DiscountAmount = d.DiscountAmount
                            });
                        }

                        // Genel Masraflar
                        foreach (OrderExpenseSaveModel e in model.Expenses)
                        {
                            context.orderGeneralExpenses.Add(new OrderGeneralExpense
                            {
                                OrderId = order.ID,
                                Description = e.Description,
                                ExpenseType = e.ExpenseType,
                                ExpenseAmount = e.ExpenseAmount
                            });
                        }

                        // Children must be saved before UpdateOrderStatus, which queries the
                        // database rather than the context's pending additions.
                        context.SaveChanges();

                        // Sipariş durumunu hesapla
                        this.UpdateOrderStatus(context, order);
                        // Persists the recomputed status inside the same transaction before it is
                        // committed.
                        context.SaveChanges();

                        // Commit happens only after every step succeeded, so a failure anywhere
                        // leaves neither header nor child changes behind.
                        transaction.Commit();

                        return new OrderSaveResult
                        {
                            Success = true,
                            OrderId = order.ID,
                            OrderNumber = order.OrderNumber
                        };
                    }
                    catch (Exception ex)
                    {
                        // Undoes every SaveChanges made inside this transaction, including a newly
                        // inserted order header.
                        transaction.Rollback();
                        return new OrderSaveResult
                        {
                            Success = false,
                            Errors = new List<string> { ex.Message }
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Unlike SaveOrder this throws on failure and uses no explicit transaction; an unknown
        /// detailId is silently ignored.
        /// </summary>
        public void DeleteOrderDetail(int detailId)
        {
            using (SuiteDbContext context = new SuiteDbContext(this._connectionString))
            {
                // İrsaliyeye dönüştürülmüş satır kontrolü
                if (context.waybillDetails.AsNoTracking().Any(wd => wd.SourceOrderDetailId == detailId))
                {
                    throw new InvalidOperationException("Bu sipariş satırı irsaliyeye dönüştürülmüş, silinemez.");
                }

                OrderDetail detail = context.orderDetails.Find(detailId);
                if (detail != null)
                {
                    int orderId = detail.OrderId;
                    context.orderDetails.Remove(detail);
                    context.SaveChanges();

                    // The order's status is recomputed after removal because the deleted line may
                    // have been the only unshipped or only shipped one.
                    Order order = context.orders.Find(orderId);
                    if (order != null)
                    {
                        this.UpdateOrderStatus(context, order);
                        context.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Builds an order from a quote and saves it through SaveOrder; this context stays open
        /// while SaveOrder opens and uses its own.
        /// </summary>
        public OrderSaveResult ConvertFromQuote(int quoteId, string createdBy, int? companyId)
        {
            using (SuiteDbContext context = new SuiteDbContext(this._connectionString))
            {
                Quote quote = context.quotes
                    .AsNoTracking()
                    .FirstOrDefault(q => q.ID == quoteId);
                // A missing quote returns a failure result without throwing, matching SaveOrder's
                // error style.
                if (quote == null)
                {
                    return new OrderSaveResult
                    {
                        Success = false,
                        Errors = new List<string> { "Teklif bulunamadı." }
                    };
                }

                List<QuoteDetail> quoteDetails = context.quoteDetails
                    .AsNoTracking()
                    .Where(d => d.QuoteId == quoteId)
                    .ToList();

                List<QuoteGeneralDiscount> quoteDiscounts = context.quoteGeneralDiscounts
                    .AsNoTracking()
                    .Where(d => d.QuoteId == quoteId)
                    .ToList();

                List<QuoteGeneralExpense> quoteExpenses = context.quoteGeneralExpenses
                    .AsNoTracking()
                    .Where(e => e.QuoteId == quoteId)
                    .ToList();

                // The order date is today's date with no time part, and every detail starts with
                // ShippedQuantity 0, so UpdateOrderStatus leaves the new order Pending whatever
                // Status is set here.
                OrderSaveModel model = new OrderSaveModel
                {
                    OrderDate = DateTime.Now.Date,
                    OrderType = (int)quote.DocumentType,
                    FirmId = quote.FirmId,
                    Currency = quote.Currency?.ToString(),
                    Description = quote.Description,
                    Status = 1,
                    OrderStatus = 0,
                    SourceQuoteId = quoteId,
                    CompanyId = companyId,
                    CreatedBy = createdBy,
                    Details = quoteDetails.Select(d => new OrderDetailSaveModel
                    {
                        ProductId = d.ProductId,
                        ServiceId = d.ServiceId,
                        Quantity = d.Quantity,
                        Unit = d.Unit?.ToString(),
                        UnitPrice = d.UnitPrice,
                        VatRate = d.VatRate,
                        Description = d.Description,
                        ItemType = d.ItemType.ToString(),
                        ShippedQuantity = 0,
                        SourceQuoteDetailId = d.ID
                    }).ToList(),
                    Discounts = quoteDiscounts.Select(d => new OrderDiscountSaveModel
                    {
                        Description = d.Description,
                        DiscountType = d.DiscountType.GetValueOrDefault(),
                        DiscountValue = d.DiscountRate.GetValueOrDefault(),
                        DiscountAmount = d.DiscountAmount
                    }).ToList(),
                    Expenses = quoteExpenses.Select(e => new OrderExpenseSaveModel
                    {
                        Description = e.Description,
                        ExpenseType = e.ExpenseType.GetValueOrDefault(),
                        ExpenseAmount = e.ExpenseAmount
                    }).ToList()
                };

                // The mapped model goes through the same validation as a manual order, so a quote
                // without a firm or without lines yields a failure result.
                return this.SaveOrder(model);
            }
        }

        /// <summary>
        /// Collects every problem instead of stopping at the first, so the caller can show all
        /// messages at once; an empty list means valid.
        /// </summary>
        public List<string> ValidateOrder(OrderSaveModel model)
        {
            List<string> errors = new List<string>();

            // An unset DateTime equals default(DateTime), which is how a missing date is detected.
            if (model.OrderDate == default(DateTime))
            {
                errors.Add("Sipariş tarihi boş olamaz.");
            }

            // A FirmId of 0 is treated as no firm selected, the same as null.
            if (!model.FirmId.HasValue || model.FirmId.Value == 0)
            {
                errors.Add("Firma seçilmelidir.");
            }

            if (model.Details == null || model.Details.Count == 0)
            {
                errors.Add("En az bir detay satırı olmalıdır.");
            }

            // Checked separately from the emptiness test so a null list gets only the single
            // message above and skips the per-row checks.
            if (model.Details != null)
            {
                for (int i = 0; i < model.Details.Count; i++)
                {
                    OrderDetailSaveModel d = model.Details[i];
                    if (d.Quantity <= 0)
                    {
                        // Messages number rows from 1. Example: a zero quantity on the second line
                        // gives the row prefix with 2.
                        errors.Add("Satır " + (i + 1) + ": Miktar sıfırdan büyük olmalıdır.");
                    }
                    // ItemType "1" requires a product and "2" a service; any other value gets only
                    // the quantity check.
                    if (d.ItemType == "1" && (!d.ProductId.HasValue || d.ProductId.Value == 0))
                    {
                        errors.Add("Satır " + (i + 1) + ": Ürün seçilmelidir.");
                    }
                    if (d.ItemType == "2" && (!d.ServiceId.HasValue || d.ServiceId.Value == 0))
                    {
                        errors.Add("Satır " + (i + 1) + ": Hizmet seçilmelidir.");
                    }
                }
            }

            return errors;
        }

        /// <summary>
        /// Reads the saved detail rows, so callers must SaveChanges first; it only sets
        /// order.Status and leaves saving to the caller.
        /// </summary>
        private void UpdateOrderStatus(SuiteDbContext context, Order order)
        {
            List<OrderDetail> details = context.orderDetails.Where(d => d.OrderId == order.ID).ToList();

            // An order with no lines is Pending.
            if (details.Count == 0)
            {
                order.Status = OrderStatus.Pending;
                return;
            }

            // Example: quantities 5 and 3 with shipped 5 and 0 give allShipped false and
            // anyShipped true, so PartiallyShipped; shipped 5 and 3 give Shipped; shipped 0 and 0
            // give Pending.
            bool allShipped = details.All(d => d.ShippedQuantity >= d.Quantity);
            bool anyShipped = details.Any(d => d.ShippedQuantity > 0);

            if (allShipped)
            {
                order.Status = OrderStatus.Shipped;
                return;
            }

            order.Status = anyShipped ? OrderStatus.PartiallyShipped : OrderStatus.Pending;
        }

        /// <summary>
        /// The number is scoped per company when a company is given and globally otherwise, resets
        /// yearly, starts at 1 and steps by 1; the template is passed as the default for the
        /// numberator.
        /// </summary>
        private string GenerateOrderNumber(DateTime date, int? companyId)
        {
            return new WelroRex.Core.Numbering.SqlServerDocumentNumberator().GetNext(
                this._connectionString,
                new WelroRex.Core.Numbering.DocumentNumberRequest
                {
                    DocumentKey = "ORDER",
                    CompanyId = companyId,
                    DocumentDate = date,
                    ScopeKey = companyId.HasValue ? "COMPANY:" + companyId.Value : "GLOBAL",
                    DefaultTemplate = "SIP-{YYYY}-{SEQ:6}",
                    ResetPolicy = WelroRex.Core.Numbering.DocumentNumberResetPolicy.Yearly,
                    StartNumber = 1,
                    Step = 1
                }).Number;
        }
    }
}
