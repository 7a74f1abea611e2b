/*
 * Saves stock vouchers and their lines in one database transaction. SaveVoucher runs
 * ValidateVoucher first, then creates or updates the header, replaces every line, and, only when
 * approving, writes serial/lot movements and location balance changes line by line. Editing an
 * existing voucher removes its old lines and their serial/lot movements before the new lines are
 * inserted, and an approved voucher cannot be edited. The stock direction of every line comes from
 * the slip type through StockVoucherHelper.GetStokCarpani.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Core.Models;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Localization;

namespace WelroRex.Services
{
    /// <summary>
    /// Stok fişleri (sayım eksiği/fazlası, fire, üretimden giriş, depolar arası aktarım): yükleme, doğrulama, kayıt.
    /// Onaylanan fiş seri/lot hareketlerini ve (lokasyon takibi açıksa) lokasyon bakiyelerini günceller.
    /// </summary>
    public class StockVoucherService : IStockVoucherService
    {
        private readonly string _connectionString;

        public StockVoucherService(string connectionString)
        {
            _connectionString = connectionString;
        }

        public StockVoucher LoadVoucher(int voucherId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                // Both location navigations are loaded eagerly because the context is disposed
                // before the voucher is returned.
                return ctx.stockVouchers
                    .Include(v => v.Lines.Select(l => l.WarehouseLocation))
                    .Include(v => v.Lines.Select(l => l.TargetWarehouseLocation))
                    .FirstOrDefault(v => v.ID == voucherId);
            }
        }

        public int SaveVoucher(StockVoucher header, List<StockVoucherLineDto> lines, bool approve, Dictionary<int, SerialLotData> serialLotData)
        {
            // Validation stops at the first problem, and its localized message becomes the
            // exception text before any database work is done.
            var errors = ValidateVoucher(header, lines);
            if (!string.IsNullOrEmpty(errors))
                throw new InvalidOperationException(errors);

            // Every SaveChanges below runs inside this transaction; if anything throws before
            // Commit, disposing the transaction rolls all of it back.
            using (var ctx = new SuiteDbContext(_connectionString))
            using (var tx = ctx.Database.BeginTransaction())
            {
                StockVoucher entity;
                if (header.ID == 0)
                {
                    entity = new StockVoucher
                    {
                        SlipType = header.SlipType,
                        CompanyId = header.CompanyId,
                        CreateDate = DateTime.Now,
                        CreatedBy = header.CreatedBy
                    };
                    ctx.stockVouchers.Add(entity);
                }
                else
                {
                    entity = ctx.stockVouchers.Find(header.ID);
                    if (entity == null) throw new InvalidOperationException(LanguageManager.T("Validation.RecordNotFound"));
                    // An approved voucher is rejected here, so through this method approval cannot
                    // be undone.
                    if (entity.IsApproved)
                        throw new InvalidOperationException(LanguageManager.T("Form.StokFis.OnlyDraftCanEdit"));

                    // Serial/lot movements are found by line ID, so they are deleted while the old
                    // IDs are still known. The lines are removed next, and the new lines get fresh
                    // IDs below.
                    var oldLines = ctx.stockVoucherLines.Where(l => l.VoucherId == entity.ID).ToList();
                    foreach (var old in oldLines)
                        StockHelper.DeleteSerialLotMovements(ctx, stockVoucherLineId: old.ID);
                    ctx.stockVoucherLines.RemoveRange(oldLines);
                    entity.UpdateDate = DateTime.Now;
                    entity.UpdatedBy = header.UpdatedBy;
                }

                entity.VoucherNo = header.VoucherNo;
                entity.VoucherDate = header.VoucherDate;
                entity.Description = header.Description;
                entity.WarehouseId = header.WarehouseId;
                // Only transfers keep a target warehouse; for every other slip type it is cleared
                // even if the header carries one.
                entity.TargetWarehouseId = header.SlipType == StockVoucherType.DepoAktarim ? header.TargetWarehouseId : null;
                entity.IsApproved = approve;
                // This save gives a new voucher its ID, which the lines below need for VoucherId.
                ctx.SaveChanges();

                var settings = MainForm.ActiveCompanySettings;
                // Missing company settings count as location tracking turned off.
                bool locationEnabled = settings != null && settings.LocationTrackingEnabled;
                var locationService = new LocationStockService(_connectionString);
                decimal multiplier = StockVoucherHelper.GetStokCarpani(entity.SlipType);

                foreach (var dto in lines.OrderBy(l => l.LineNo))
                {
                    var line = new StockVoucherLine
                    {
                        VoucherId = entity.ID,
                        LineNo = dto.LineNo,
                        ProductId = dto.ProductId,
                        Quantity = dto.Quantity,
                        UnitPrice = dto.UnitPrice,
                        Description = dto.Description,
                        WarehouseLocationId = dto.WarehouseLocationId,
                        TargetWarehouseLocationId = entity.SlipType == StockVoucherType.DepoAktarim ? dto.TargetWarehouseLocationId : null
                    };
                    ctx.stockVoucherLines.Add(line);
                    // Saving after each line gives line.ID a value before serial/lot movements
                    // that refer to it are written.
                    ctx.SaveChanges();

                    // A draft stores only its lines; serial/lot data and location balances are
                    // left untouched.
                    if (!approve) continue;

                    // Serial/lot data is keyed by the line's LineNo, not by its database ID.
                    if (serialLotData != null && serialLotData.TryGetValue(dto.LineNo, out var data) && data != null)
                    {
                        StockHelper.SaveSerialLotMovements(ctx, line.ID, dto.ProductId, entity.WarehouseId, multiplier > 0,
                            data.SelectedSerialIds, data.NewSerialNumbers,
                            data.LotSelections.Select(x => (x.LotId, x.Quantity)).ToList());
                    }

                    if (locationEnabled)
                    {
                        if (dto.WarehouseLocationId.HasValue)
                        {
                            // The sign of the multiplier alone decides the direction: positive
                            // increases the source location by Quantity, zero or negative
                            // decreases it.
                            if (multiplier > 0)
                                locationService.Increase(ctx, dto.ProductId, null, entity.WarehouseId, dto.WarehouseLocationId.Value, dto.Quantity, entity.CompanyId);
                            else
                                locationService.Decrease(ctx, dto.ProductId, null, entity.WarehouseId, dto.WarehouseLocationId.Value, dto.Quantity, entity.CompanyId);
                        }
                        // A transfer also adds the same quantity to the target location, whatever
                        // the source-side branch did, but only when a target location is given.
                        if (entity.SlipType == StockVoucherType.DepoAktarim && entity.TargetWarehouseId.HasValue && dto.TargetWarehouseLocationId.HasValue)
                        {
                            locationService.Increase(ctx, dto.ProductId, null, entity.TargetWarehouseId.Value, dto.TargetWarehouseLocationId.Value, dto.Quantity, entity.CompanyId);
                        }
                    }
                }

                // This final save stores the location changes made after the last line was saved;
                // the voucher ID is returned once the transaction commits.
                ctx.SaveChanges();
                tx.Commit();
                return entity.ID;
            }
        }

        /// <summary>
        /// Checks run in a fixed order (voucher number, warehouse, transfer target, line count,
        /// then each line), and only the first failure is reported; null means the voucher is
        /// valid.
        /// </summary>
        public string ValidateVoucher(StockVoucher header, List<StockVoucherLineDto> lines)
        {
            if (string.IsNullOrWhiteSpace(header.VoucherNo))
                return LanguageManager.T("Validation.SlipNoRequired");

            if (header.WarehouseId <= 0)
                return LanguageManager.T("Validation.SelectWarehouse");

            if (header.SlipType == StockVoucherType.DepoAktarim)
            {
                if (!header.TargetWarehouseId.HasValue || header.TargetWarehouseId.Value <= 0)
                    return LanguageManager.T("Validation.SelectTargetWarehouse");
                // A transfer into the same warehouse it comes from is rejected.
                if (header.TargetWarehouseId.Value == header.WarehouseId)
                    return LanguageManager.T("Validation.SourceTargetWarehouseSame");
            }

            if (lines == null || lines.Count == 0)
                return LanguageManager.T("Validation.AtLeastOneRow");

            // Each line's message is formatted with its LineNo, so the first bad row in list order
            // is the one named.
            foreach (var line in lines)
            {
                if (line.ProductId <= 0)
                    return string.Format(LanguageManager.T("Validation.InvalidProductOnRow"), line.LineNo);
                if (line.Quantity <= 0)
                    return string.Format(LanguageManager.T("Validation.QuantityMustBePositiveOnRow"), line.LineNo);
            }

            return null;
        }
    }
}
