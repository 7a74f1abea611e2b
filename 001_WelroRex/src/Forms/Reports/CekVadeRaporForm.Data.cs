/*
 * Lists the company's cheques in due-date order with the days left until a reference date. The
 * database query applies the currency and minimum-amount filters. It also left-joins the firm name
 * and the type, status and currency names from fixed definitions. The incoming/outgoing filter
 * then runs in memory by matching words in the normalized type name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using WelroRex.Data;

namespace WelroRex.Forms.Reports
{
    public partial class CekVadeRaporForm
    {
        /// <summary>
        /// Çek/senetler vade sırasıyla; kalan gün referans tarihine göre. Tip filtresi: 1 = gelen (müşteri), 2 = verilen (firma).
        /// </summary>
        private void LoadData()
        {
            // The reference date is cut to midnight and RemainingDays uses the due date's date
            // part too. A due date five days after the reference gives 5, and overdue cheques give
            // negative values.
            var refDate = _filterRefDate.DateTime.Date;
            var typeIdx = _filterChequeType.SelectedIndex;
            var minAmount = _filterMinBalance.Value;
            // A null id means no currency filter.
            var currencyId = GetSelectedCurrencyId(_filterCurrency);

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var companyId = MainForm.ActiveCompanyId;
                var cheques = context.cheques.Where(c => c.CompanyId == companyId);
                if (currencyId.HasValue)
                    cheques = cheques.Where(c => c.Currency == currencyId.Value);
                // A minimum of 0 or less applies no amount filter. The test uses the raw cheque
                // amount.
                if (minAmount > 0)
                    cheques = cheques.Where(c => c.Amount >= minAmount);
                var firms = context.firms.Where(f => f.CompanyId == companyId);

                // Every join is a left join, so cheques without a firm or definition stay listed
                // with empty names. A cheque with no currency definition shows TRY.
                var list = cheques
                    .GroupJoin(firms, c => c.FirmId, f => (int?)f.ID, (c, fg) => new { c, fg })
                    .SelectMany(x => x.fg.DefaultIfEmpty(), (x, f) => new { x.c, FirmName = f != null ? f.Definition : string.Empty })
                    .GroupJoin(context.fixedDefinitions, x => x.c.ChequeType, t => t.Id, (x, tg) => new { x.c, x.FirmName, tg })
                    .SelectMany(x => x.tg.DefaultIfEmpty(), (x, t) => new { x.c, x.FirmName, TypeName = t != null ? t.Name : string.Empty })
                    .GroupJoin(context.fixedDefinitions, x => x.c.Status, s => s.Id, (x, sg) => new { x.c, x.FirmName, x.TypeName, sg })
                    .SelectMany(x => x.sg.DefaultIfEmpty(), (x, s) => new { x.c, x.FirmName, x.TypeName, StatusName = s != null ? s.Name : string.Empty })
                    .GroupJoin(context.fixedDefinitions, x => x.c.Currency, cur => cur.Id, (x, cg) => new { x.c, x.FirmName, x.TypeName, x.StatusName, cg })
                    .SelectMany(x => x.cg.DefaultIfEmpty(), (x, cur) => new
                    {
                        x.c.ChequeNumber,
                        x.c.DueDate,
                        x.c.Amount,
                        x.FirmName,
                        x.TypeName,
                        x.StatusName,
                        CurrencyCode = cur != null ? cur.Code : "TRY"
                    })
                    .OrderBy(x => x.DueDate)
                    .ToList();

                var rows = list
                    .Where(x =>
                    {
                        // Direction is decided from text, not ids. Index 1 keeps type names
                        // containing "musteri" or "gelen", and index 2 keeps those containing
                        // "firma", "verilen" or "giden". Every other index keeps all cheques.
                        var type = NormalizeText(x.TypeName);
                        if (typeIdx == 1) return type.Contains("musteri") || type.Contains("gelen");
                        if (typeIdx == 2) return type.Contains("firma") || type.Contains("verilen") || type.Contains("giden");
                        return true;
                    })
                    .Select(x => new ChequeRow
                    {
                        DueDate = x.DueDate,
                        ChequeNo = x.ChequeNumber,
                        FirmName = x.FirmName,
                        Amount = x.Amount,
                        CurrencyCode = x.CurrencyCode,
                        TypeName = x.TypeName,
                        StatusName = x.StatusName,
                        RemainingDays = (x.DueDate.Date - refDate).Days
                    })
                    .ToList();

                _gridControl.DataSource = new BindingList<ChequeRow>(rows);
            }
        }
    }
}
