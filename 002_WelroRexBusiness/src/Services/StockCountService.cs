/*
 * Loads, validates and saves stock count headers with their lines, opening a new SuiteDbContext on
 * the stored connection string for each call. SaveStockCount first runs ValidateStockCount and
 * throws its message if there is one. Inside a single transaction it then either inserts a new
 * header or updates an existing unapproved one, and in both cases it adds every line DTO under the
 * header's ID. Once a count has been saved with approve set to true, later saves of it are
 * rejected.
 */
using System;
using System.Data.Entity;
using System.Linq;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Core.Models;
using WelroRex.Data;

namespace WelroRex.Business.Services
{
    public class StockCountService : IStockCountService
    {
        private readonly string _connectionString;

        public StockCountService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Returns null when no count has this ID; lines and warehouse are eagerly included because
        /// the context is disposed before the caller reads the result.
        /// </summary>
        public StockCount LoadStockCount(int countId)
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                return context.stockCounts
                    .Include(c => c.Satirlar)
                    .Include(c => c.Warehouse)
                    .FirstOrDefault(c => c.ID == countId);
            }
        }

        /// <summary>
        /// A header ID of 0 means insert and any other value updates that row; the saved header's
        /// ID is returned. An exception before Commit leaves the transaction uncommitted when it is
        /// disposed.
        /// </summary>
        public int SaveStockCount(StockCount header, System.Collections.Generic.List<StockCountLineDto> lines, bool approve)
        {
            var validationError = ValidateStockCount(header, lines);
            if (!string.IsNullOrEmpty(validationError))
                throw new InvalidOperationException(validationError);

            using (var context = new SuiteDbContext(_connectionString))
            using (var transaction = context.Database.BeginTransaction())
            {
                StockCount entity;

                if (header.ID == 0)
                {
                    entity = new StockCount
                    {
                        FisNo = header.FisNo,
                        FisTarihi = header.FisTarihi,
                        Aciklama = header.Aciklama,
                        WarehouseId = header.WarehouseId,
                        CompanyId = header.CompanyId,
                        Durum = approve,
                        CreateDate = DateTime.Now,
                        CreatedBy = header.CreatedBy
                    };
                    context.stockCounts.Add(entity);
                    // This early save makes the database assign entity.ID, which every new line
                    // below needs as its SayimId.
                    context.SaveChanges();
                }
                else
                {
                    entity = context.stockCounts.Find(header.ID);
                    if (entity == null)
                        throw new InvalidOperationException("Sayım fişi bulunamadı.");

                    // Durum stores the approve flag, so a count saved as approved is locked
                    // against any further save.
                    if (entity.Durum)
                        throw new InvalidOperationException("Onaylanmış sayım fişi güncellenemez.");

                    // Remove existing lines
                    var existingLines = context.stockCountLines.Where(l => l.SayimId == entity.ID).ToList();
                    // Lines are replaced wholesale rather than matched, so any line left out of
                    // the new list is gone after the save.
                    context.stockCountLines.RemoveRange(existingLines);
                    context.SaveChanges();

                    // CompanyId and CreatedBy keep their original values on update; only the
                    // fields below are overwritten.
                    entity.FisNo = header.FisNo;
                    entity.FisTarihi = header.FisTarihi;
                    entity.Aciklama = header.Aciklama;
                    entity.WarehouseId = header.WarehouseId;
                    entity.Durum = approve;
                    entity.UpdateDate = DateTime.Now;
                    entity.UpdatedBy = header.UpdatedBy;
                }

                foreach (var lineDto in lines)
                {
                    var line = new StockCountLine
                    {
                        SayimId = entity.ID,
                        SiraNo = lineDto.SiraNo,
                        ProductId = lineDto.ProductId,
                        SayilanMiktar = lineDto.SayilanMiktar,
                        Aciklama = lineDto.Aciklama
                    };
                    context.stockCountLines.Add(line);
                }

                context.SaveChanges();
                transaction.Commit();
                return entity.ID;
            }
        }

        /// <summary>
        /// Returns the message of the first rule that fails, or null when all pass. Header rules
        /// run first, then each line in list order, then the duplicate check, so a line with
        /// ProductId 0 is reported ahead of a duplicate.
        /// </summary>
        public string ValidateStockCount(StockCount header, System.Collections.Generic.List<StockCountLineDto> lines)
        {
            if (string.IsNullOrWhiteSpace(header.FisNo))
                return "Fiş numarası boş olamaz.";

            if (header.FisTarihi == default(DateTime))
                return "Fiş tarihi seçilmelidir.";

            if (header.WarehouseId <= 0)
                return "Depo seçilmelidir.";

            if (lines == null || lines.Count == 0)
                return "En az bir satır girilmelidir.";

            foreach (var line in lines)
            {
                if (line.ProductId <= 0)
                    return $"Satır {line.SiraNo}: Ürün seçilmelidir.";

                // A counted quantity of zero is accepted; only negative values fail.
                if (line.SayilanMiktar < 0)
                    return $"Satır {line.SiraNo}: Sayılan miktar negatif olamaz.";
            }

            // Check for duplicate products
            var duplicates = lines.GroupBy(l => l.ProductId)
                                  .Where(g => g.Count() > 1)
                                  .ToList();
            // For example, two lines with ProductId 5 form one group of count 2, which makes the
            // whole count fail regardless of their quantities.
            if (duplicates.Any())
                return "Aynı ürün birden fazla satırda kullanılamaz.";

            return null;
        }
    }
}
