/*
 * Builds the stock movement report for one product. Invoice lines and stock voucher lines are read
 * from the database and turned into report rows, each with a signed stock change. The rows are
 * sorted by date, given a running stock total and bound to the grid. Variant labels come from the
 * product's variants and their group values, loaded once per call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WelroRex.Core.Entities;
using WelroRex.Data;

namespace WelroRex
{
    public partial class StokHareketRaporForm
    {
        /// <summary>
        /// Ürünün fatura satırlarını ve depo fişi satırlarını tarih sırasıyla listeler; her satırda stok etkisi ve
        /// o ana kadarki stok (StockHelper'ın bakiyesiyle aynı kurallar: depolar arası aktarım toplamı değiştirmez).
        /// </summary>
        private void LoadData()
        {
            // Null means no active company, in which case both queries below include every
            // company's documents.
            int? companyId = MainForm.ActiveCompanyId;
            var rows = new List<StokHareketRow>();

            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // ToList runs before ToDictionary, so the maps are built in memory; variants are
                // keyed by ID for a per-row lookup.
                var variants = db.productVariants.Where(v => v.ProductId == _productId).ToList().ToDictionary(v => v.ID);
                var groupIds = db.productVariantGroups.Where(g => g.ProductId == _productId).Select(g => g.ID).ToList();
                // Maps group value IDs to their text, limited to this product's groups.
                var valueMap = db.productVariantGroupValues.Where(v => groupIds.Contains(v.GroupId)).ToList().ToDictionary(v => v.ID, v => v.Value);

                // The left join on firms keeps invoices that have no firm, whose FirmName is then
                // null; invoices without a warehouse are left out.
                var invoiceLines = (from d in db.invoiceDetails
                                    join i in db.invoices on d.InvoiceId equals i.ID
                                    join f in db.firms on i.FirmId equals f.ID into fg
                                    from f in fg.DefaultIfEmpty()
                                    where d.ProductId == _productId && i.WarehouseId != null
                                          && (companyId == null || i.CompanyId == companyId)
                                    select new { i.InvoiceDate, i.InvoiceType, i.InvoiceNumber, FirmName = f != null ? f.Definition : null, d.Quantity, d.UnitPrice, d.VariantId })
                                   .ToList();

                foreach (var l in invoiceLines)
                {
                    // LineTotal is quantity times unit price; StockChange takes its sign from the
                    // invoice type, so the same quantity can add to or remove from stock.
                    rows.Add(new StokHareketRow
                    {
                        MovementDate = l.InvoiceDate,
                        MovementType = GetInvoiceTypeText(l.InvoiceType),
                        DocumentNo = l.InvoiceNumber,
                        FirmName = l.FirmName,
                        VariantCode = VariantLabel(l.VariantId, variants, valueMap),
                        Quantity = l.Quantity,
                        UnitPrice = l.UnitPrice,
                        LineTotal = l.Quantity * l.UnitPrice,
                        StockChange = GetStockChange(l.InvoiceType, l.Quantity)
                    });
                }

                // Voucher lines carry no firm, so FirmName stays empty for these rows.
                var voucherLines = (from l in db.stockVoucherLines
                                    join v in db.stockVouchers on l.VoucherId equals v.ID
                                    where l.ProductId == _productId && (companyId == null || v.CompanyId == companyId)
                                    select new { v.VoucherDate, v.SlipType, v.VoucherNo, l.Quantity, l.UnitPrice, l.VariantId })
                                   .ToList();

                foreach (var l in voucherLines)
                {
                    rows.Add(new StokHareketRow
                    {
                        MovementDate = l.VoucherDate,
                        MovementType = GetFisTuruText(l.SlipType),
                        DocumentNo = l.VoucherNo,
                        VariantCode = VariantLabel(l.VariantId, variants, valueMap),
                        Quantity = l.Quantity,
                        UnitPrice = l.UnitPrice,
                        LineTotal = l.Quantity * l.UnitPrice,
                        StockChange = GetStockVoucherChange(l.SlipType, l.Quantity)
                    });
                }
            }

            // OrderBy is stable, so rows on the same date keep their load order, with invoices
            // before vouchers.
            rows = rows.OrderBy(r => r.MovementDate).ToList();
            // The total starts from zero, so RunningStock reflects only the movements loaded here:
            // changes of +10, -3 and +5 give 10, 7 and 12.
            decimal running = 0;
            foreach (var row in rows)
            {
                running += row.StockChange;
                row.RunningStock = running;
            }

            gridControlMovements.DataSource = new BindingList<StokHareketRow>(rows);
        }

        private string VariantLabel(int? variantId, Dictionary<int, ProductVariant> variants, Dictionary<int, string> valueMap)
        {
            ProductVariant variant;
            // Returns an empty label when variants are hidden, when the row has no variant, or
            // when the variant ID is not one of this product's variants.
            if (!_showVariants || !variantId.HasValue || !variants.TryGetValue(variantId.Value, out variant))
                return string.Empty;
            return BuildVariantLabel(variant.Code, variant.ValueCombination, valueMap);
        }
    }
}
