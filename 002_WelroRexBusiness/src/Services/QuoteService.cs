/*
 * Loads a quote together with its detail, general discount and general expense rows; saves a quote
 * and replaces all of its child rows in one database transaction; deletes a single detail row; and
 * checks save input. Each public method opens its own SuiteDbContext from the stored connection
 * string and disposes it before returning, so no context or tracked entity is shared between
 * calls. SaveQuote calls ValidateQuote first and opens a context only when no errors come back.
 * For a new quote with a blank number, SaveQuote gets the next number from the SQL Server
 * numberator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Core.Numbering;
using WelroRex.Data;

namespace WelroRex.Business.Services
{
    /// <summary>
    /// Teklif iş operasyonları — veri erişim katmanı ve numara üretimi.
    /// </summary>
    public class QuoteService : IQuoteService
    {
        /// <summary>
        /// Every method builds a fresh SuiteDbContext from this string, so the service keeps no
        /// open connection between calls.
        /// </summary>
        private readonly string _connectionString;

        public QuoteService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Belirtilen ID'ye sahip teklifi ilişkili verileriyle birlikte getirir.
        /// </summary>
        public QuoteLoadResult LoadQuote(int quoteId)
        {
            // Runs four separate no-tracking queries on one context: first the header, then
            // details, discounts and expenses filtered by QuoteId. The returned entities are not
            // tracked, and the context is disposed before the caller receives them.
            using (var context = new SuiteDbContext(_connectionString))
            {
                var quote = context.quotes
                    .AsNoTracking()
                    .FirstOrDefault(q => q.ID == quoteId);

                // A missing quote returns null and skips the three child queries, so callers must
                // check for null rather than catch an exception.
                if (quote == null)
                    return null;

                var details = context.quoteDetails
                    .AsNoTracking()
                    .Where(d => d.QuoteId == quoteId)
                    .ToList();

                var discounts = context.quoteGeneralDiscounts
                    .AsNoTracking()
                    .Where(d => d.QuoteId == quoteId)
                    .ToList();

                var expenses = context.quoteGeneralExpenses
                    .AsNoTracking()
                    .Where(e => e.QuoteId == quoteId)
                    .ToList();

                return new QuoteLoadResult
                {
                    Quote = quote,
                    Details = details,
                    Discounts = discounts,
                    Expenses = expenses
                };
            }
        }

        /// <summary>
        /// Teklifi kaydeder (transaction ile). Yeni ise ekler, mevcut ise günceller.
        /// Detay, indirim ve masraf satırlarını da kaydeder.
        /// </summary>
        public QuoteSaveResult SaveQuote(QuoteSaveModel model)
        {
            // Validation runs before any context is opened; failures come back as a result with
            // Success false instead of an exception.
            var validationErrors = ValidateQuote(model);
            if (validationErrors.Count > 0)
            {
                return new QuoteSaveResult
                {
                    Success = false,
                    Errors = validationErrors
                };
            }

            using (var context = new SuiteDbContext(_connectionString))
            {
                // One transaction covers the header save, the deletion of old child rows and the
                // insertion of new ones, so an exception anywhere in the try block undoes all of
                // them together.
                using (var transaction = context.Database.BeginTransaction())
                {
                    try
                    {
                        // QuoteId = 0 veya null ise yeni kayıt
                        bool isNew = model.QuoteId == null || model.QuoteId.Value == 0;

                        Quote quote;

                        // isNew is true when QuoteId is null or 0; any other value is treated as
                        // an existing record to load and update.
                        if (isNew)
                        {
                            var quoteNumber = model.QuoteNumber;
                            // A number is generated only when the caller passes a null, empty or
                            // whitespace number; a supplied number is stored as given, and this
                            // method does not check it for uniqueness.
                            if (string.IsNullOrWhiteSpace(quoteNumber))
                            {
                                quoteNumber = GenerateQuoteNumber(model.QuoteDate, model.CompanyId);
                            }

                            // Currency is parsed with int.Parse, so "" gives null and "2" gives 2,
                            // while non-numeric text throws a FormatException that the catch below
                            // turns into a failed result. A null Status becomes 0 cast to
                            // QuoteStatus.
                            quote = new Quote
                            {
                                QuoteNumber = quoteNumber,
                                QuoteDate = model.QuoteDate,
                                DocumentType = (DocumentType)model.QuoteType,
                                FirmId = model.FirmId,
                                Currency = !string.IsNullOrEmpty(model.Currency)
                                    ? int.Parse(model.Currency)
                                    : (int?)null,
                                Description = model.Description,
                                Status = (QuoteStatus)model.Status.GetValueOrDefault(),
                                ValidUntilDate = model.ValidUntilDate,
                                CreateDate = DateTime.Now,
                                CreatedBy = model.CreatedBy
                            };

                            context.quotes.Add(quote);
                        }
                        else
                        {
                            // Find returns a tracked entity, so the assignments below are written
                            // by the next SaveChanges. An unknown ID throws, and the catch block
                            // returns that message as the error.
                            quote = context.quotes.Find(model.QuoteId.Value)
                                ?? throw new InvalidOperationException(
                                    string.Format("Teklif bulunamadı: ID={0}", model.QuoteId.Value));

                            quote.QuoteDate = model.QuoteDate;
                            quote.DocumentType = (DocumentType)model.QuoteType;
                            quote.FirmId = model.FirmId;
                            quote.Currency = !string.IsNullOrEmpty(model.Currency)
                                ? int.Parse(model.Currency)
                                : (int?)null;
                            quote.Description = model.Description;
                            quote.Status = (QuoteStatus)model.Status.GetValueOrDefault();
                            quote.ValidUntilDate = model.ValidUntilDate;
                            quote.UpdateDate = DateTime.Now;
                            quote.UpdatedBy = model.UpdatedBy;

                            // On update, a blank QuoteNumber keeps the stored number; numbers are
                            // never regenerated for existing quotes.
                            if (!string.IsNullOrWhiteSpace(model.QuoteNumber))
                            {
                                quote.QuoteNumber = model.QuoteNumber;
                            }
                        }

                        // The header is saved before any child row is built, so that quote.ID
                        // holds the stored key when the child rows copy it as their QuoteId.
                        context.SaveChanges();

                        // Mevcut detayları temizle (update senaryosunda)
                        if (!isNew)
                        {
                            // On update, every existing detail, discount and expense row of the
                            // quote is deleted and then rebuilt from the model's lists. Any row
                            // missing from the model is therefore gone after the save.
                            var existingDetails = context.quoteDetails
                                .Where(d => d.QuoteId == quote.ID)
                                .ToList();
                            context.quoteDetails.RemoveRange(existingDetails);

                            var existingDiscounts = context.quoteGeneralDiscounts
                                .Where(d => d.QuoteId == quote.ID)
                                .ToList();
                            context.quoteGeneralDiscounts.RemoveRange(existingDiscounts);

                            var existingExpenses = context.quoteGeneralExpenses
                                .Where(e => e.QuoteId == quote.ID)
                                .ToList();
                            context.quoteGeneralExpenses.RemoveRange(existingExpenses);

                            // The deletions are saved as their own step before the new rows are
                            // added.
                            context.SaveChanges();
                        }

                        // Detay satırlarını ekle
                        foreach (var detail in model.Details)
                        {
                            // Details cannot be empty here, because validation requires at least
                            // one row. Unit and ItemType are parsed with int.Parse: a null or
                            // empty ItemType becomes 0, "1" becomes 1, and non-numeric text throws
                            // and rolls back the whole save.
                            context.quoteDetails.Add(new QuoteDetail
                            {
                                QuoteId = quote.ID,
                                ProductId = detail.ProductId,
                                ServiceId = detail.ServiceId,
                                Quantity = detail.Quantity,
                                Unit = !string.IsNullOrEmpty(detail.Unit)
                                    ? int.Parse(detail.Unit)
                                    : (int?)null,
                                UnitPrice = detail.UnitPrice,
                                VatRate = detail.VatRate,
                                Description = detail.Description,
                                ItemType = detail.ItemType == null || detail.ItemType == ""
                                    ? 0
                                    : int.Parse(detail.ItemType)
                            });
                        }

                        // Genel indirim satırlarını ekle
                        foreach (var discount in model.Discounts)
                        {
                            // The model's DiscountValue is stored in the DiscountRate column, and
                            // DiscountAmount is copied across unchanged.
                            context.quoteGeneralDiscounts.Add(new QuoteGeneralDiscount
                            {
                                QuoteId = quote.ID,
                                Description = discount.Description,
                                DiscountType = discount.DiscountType,
                                DiscountRate = discount.DiscountValue,
                                DiscountAmount = discount.DiscountAmount
                            });
                        }

                        // Genel masraf satırlarını ekle
                        foreach (var expense in model.Expenses)
                        {
                            context.quoteGeneralExpenses.Add(new QuoteGeneralExpense
                            {
                                QuoteId = quote.ID,
                                Description = expense.Description,
                                ExpenseType = expense.ExpenseType,
                                ExpenseAmount = expense.ExpenseAmount
                            });
                        }

                        // All inserted child rows are written in one SaveChanges, then committed.
                        // The result carries the quote's ID and its final number, which is the
                        // generated one when the caller left the number blank.
                        context.SaveChanges();
                        transaction.Commit();

                        return new QuoteSaveResult
                        {
                            Success = true,
                            QuoteId = quote.ID,
                            QuoteNumber = quote.QuoteNumber
                        };
                    }
                    catch (Exception ex)
                    {
                        // Rollback undoes the header change and the child deletions. Only the
                        // top-level exception message is returned; inner exception details are not
                        // included in Errors.
                        transaction.Rollback();

                        return new QuoteSaveResult
                        {
                            Success = false,
                            Errors = new List<string> { ex.Message }
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Teklif detay satırını siler.
        /// </summary>
        public void DeleteQuoteDetail(int detailId)
        {
            // First checks whether any order detail has SourceQuoteDetailId equal to this ID. If
            // one does, it throws; the exception is not caught here and reaches the caller.
            using (var context = new SuiteDbContext(_connectionString))
            {
                // Siparişe dönüştürülmüş mü kontrol et
                var isLinked = context.orderDetails
                    .AsNoTracking()
                    .Any(od => od.SourceQuoteDetailId == detailId);

                if (isLinked)
                {
                    throw new InvalidOperationException("Bu teklif satırı siparişe dönüştürülmüş, silinemez.");
                }

                var detail = context.quoteDetails.Find(detailId);
                // An ID that matches no detail row is ignored without an error.
                if (detail != null)
                {
                    context.quoteDetails.Remove(detail);
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Teklif verisini validasyon kurallarına göre doğrular.
        /// </summary>
        public List<string> ValidateQuote(QuoteSaveModel model)
        {
            // Collects every failed rule instead of stopping at the first one; an empty list means
            // the model passed.
            var errors = new List<string>();

            if (model.QuoteDate == default(DateTime))
            {
                errors.Add("Teklif tarihi boş olamaz.");
            }

            // A null FirmId and a FirmId of 0 both count as no firm selected.
            if (!model.FirmId.HasValue || model.FirmId.Value == 0)
            {
                errors.Add("Firma seçilmelidir.");
            }

            if (model.Details == null || model.Details.Count == 0)
            {
                errors.Add("En az bir detay satırı olmalıdır.");
            }

            // Row numbers in the messages are 1-based: a zero Quantity in Details[0] produces a
            // message for row 1.
            if (model.Details != null)
            {
                for (int i = 0; i < model.Details.Count; i++)
                {
                    var detail = model.Details[i];
                    // Zero and negative quantities are both rejected.
                    if (detail.Quantity <= 0)
                    {
                        errors.Add(string.Format("Satır {0}: Miktar sıfırdan büyük olmalıdır.", i + 1));
                    }

                    // Only ItemType "1" needs a ProductId and only "2" needs a ServiceId. Any
                    // other value, including null, skips both checks.
                    if (detail.ItemType == "1") // 1 = Ürün
                    {
                        if (!detail.ProductId.HasValue || detail.ProductId.Value == 0)
                        {
                            errors.Add(string.Format("Satır {0}: Ürün seçilmelidir.", i + 1));
                        }
                    }
                    else if (detail.ItemType == "2") // 2 = Hizmet
                    {
                        if (!detail.ServiceId.HasValue || detail.ServiceId.Value == 0)
                        {
                            errors.Add(string.Format("Satır {0}: Hizmet seçilmelidir.", i + 1));
                        }
                    }
                }
            }

            return errors;
        }

        /// <summary>
        /// Requests the next number under key "QUOTE" with a yearly reset, start 1 and step 1. The
        /// scope is per company, for example company 5 gives "COMPANY:5", or "GLOBAL" when no
        /// company is given. The numberator receives the connection string, not SaveQuote's open
        /// context or transaction.
        /// </summary>
        private string GenerateQuoteNumber(DateTime date, int? companyId)
        {
            var numerator = new SqlServerDocumentNumberator();
            var result = numerator.GetNext(_connectionString, new DocumentNumberRequest
            {
                DocumentKey = "QUOTE",
                CompanyId = companyId,
                DocumentDate = date,
                ScopeKey = companyId.HasValue ? $"COMPANY:{companyId.Value}" : "GLOBAL",
                DefaultTemplate = "TKL-{YYYY}-{SEQ:6}",
                ResetPolicy = DocumentNumberResetPolicy.Yearly,
                StartNumber = 1,
                Step = 1
            });
            // Only the Number from the numberator's result is returned to SaveQuote.
            return result.Number;
        }
    }
}
