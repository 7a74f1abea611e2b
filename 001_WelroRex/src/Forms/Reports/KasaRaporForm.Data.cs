/*
 * Produces the cash report for a date range. It shows either individual movements or, in view mode
 * 1, monthly totals per cash box and currency. Cash boxes are narrowed by company,
 * ApplyBranchScope, an optional box and an optional currency. Movements are then inner-joined to
 * those boxes, with a left join for the firm name, and shaped into CashRow objects in memory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WelroRex.Data;
using WelroRex.Localization;

namespace WelroRex.Forms.Reports
{
    public partial class KasaRaporForm
    {
        /// <summary>
        /// Kasa hareketleri (giriş = tahsilat, çıkış = ödeme) tarih aralığında; 0 = detay, 1 = kasa bazında aylık toplam.
        /// </summary>
        private void LoadData(int viewMode)
        {
            var startDate = _filterStartDate.DateTime.Date;
            // The end moves to the next midnight and is compared with <, so the whole end day is
            // included.
            var endDate = _filterEndDate.DateTime.Date.AddDays(1);
            // A null or DBNull selection means all cash boxes in scope.
            var kasaId = _filterKasa.EditValue == null || _filterKasa.EditValue == DBNull.Value ? (int?)null : Convert.ToInt32(_filterKasa.EditValue);
            var currencyCode = GetSelectedCurrencyCode(_filterCurrency);

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var companyId = MainForm.ActiveCompanyId;
                var kasalar = context.cashBoxes
                    .Where(k => k.CompanyId == companyId)
                    .ApplyBranchScope(MainForm.ActiveDataScope, k => k.BranchId);
                if (kasaId.HasValue)
                    kasalar = kasalar.Where(k => k.ID == kasaId.Value);
                // The currency filter compares the box's stored Currency inside the query, so it
                // removes every movement of a non-matching box.
                if (!string.IsNullOrEmpty(currencyCode))
                    kasalar = kasalar.Where(k => k.Currency == currencyCode);
                var firms = context.firms.Where(f => f.CompanyId == companyId);

                // The inner join keeps only movements of boxes that survived the filters. Ordering
                // by ID after date keeps same-date rows stable.
                var movements = context.cashBoxMovements
                    .Where(m => m.MovementDate >= startDate && m.MovementDate < endDate)
                    .Join(kasalar, m => m.KasaId, k => k.ID, (m, k) => new { m, k })
                    .GroupJoin(firms, x => x.m.FirmId, f => (int?)f.ID, (x, fg) => new { x.m, x.k, fg })
                    .SelectMany(x => x.fg.DefaultIfEmpty(), (x, f) => new
                    {
                        x.m.ID,
                        x.m.MovementDate,
                        x.m.MovementType,
                        x.m.Amount,
                        x.m.Description,
                        x.k.KasaName,
                        x.k.Currency,
                        FirmName = f != null ? f.Definition : string.Empty
                    })
                    .OrderBy(x => x.MovementDate)
                    .ThenBy(x => x.ID)
                    .ToList();

                // MovementType 1 fills CashIn and 2 fills CashOut, and any other value leaves both
                // at 0. YearMonth uses the yyyy-MM format, so it sorts chronologically as text and
                // serves as the monthly grouping key.
                var rows = movements.Select(m => new CashRow
                {
                    MovementDate = m.MovementDate,
                    KasaName = m.KasaName,
                    MovementType = m.MovementType == 1 ? LanguageManager.T("Form.BankaFis.Collection") : LanguageManager.T("Form.BankaFis.Payment"),
                    FirmName = m.FirmName,
                    Description = m.Description,
                    CurrencyCode = string.IsNullOrEmpty(m.Currency) ? "TRY" : m.Currency,
                    CashIn = m.MovementType == 1 ? m.Amount : 0m,
                    CashOut = m.MovementType == 2 ? m.Amount : 0m,
                    YearMonth = m.MovementDate.ToString("yyyy-MM")
                }).ToList();

                if (viewMode == 1)
                {
                    // Rows are grouped by month, box and currency. For example, receipts of 100
                    // and 50 and a payment of 30 in one box and month give one row with CashIn 150
                    // and CashOut 30. Summary rows leave date, type, firm and description empty.
                    rows = rows
                        .GroupBy(r => new { r.YearMonth, r.KasaName, r.CurrencyCode })
                        .OrderBy(g => g.Key.YearMonth).ThenBy(g => g.Key.KasaName)
                        .Select(g => new CashRow
                        {
                            YearMonth = g.Key.YearMonth,
                            KasaName = g.Key.KasaName,
                            CurrencyCode = g.Key.CurrencyCode,
                            CashIn = g.Sum(r => r.CashIn),
                            CashOut = g.Sum(r => r.CashOut)
                        })
                        .ToList();
                }

                _gridControl.DataSource = new BindingList<CashRow>(rows);
            }
        }
    }
}
