/*
 * Builds the bank movement report. One query takes the movements in the date range and inner-joins
 * them to the company's banks, narrowed by branch scope and the optional bank selection. It
 * left-joins the firm name and falls back to the bank's currency. Currency filtering and row
 * shaping then run in memory. Incoming amounts fill BankIn and outgoing ones fill BankOut. The
 * type text comes from the slip type when that is a defined BankSlipType.
 */
using System;
using System.ComponentModel;
using System.Linq;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Localization;

namespace WelroRex.Forms.Reports
{
    public partial class BankaRaporForm
    {
        /// <summary>
        /// Banka hareketleri tarih aralığında (giriş = tahsilat, çıkış = ödeme), seçili banka ve para birimine göre.
        /// </summary>
        private void LoadData()
        {
            var startDate = _filterStartDate.DateTime.Date;
            // The end date moves to the next midnight and is compared with <, so movements at any
            // time on the selected end day are included.
            var endDate = _filterEndDate.DateTime.Date.AddDays(1);
            // A null or DBNull selection means all banks of the company.
            var bankId = _filterBank.EditValue == null || _filterBank.EditValue == DBNull.Value ? (int?)null : Convert.ToInt32(_filterBank.EditValue);
            var currencyCode = GetSelectedCurrencyCode(_filterCurrency);

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var companyId = MainForm.ActiveCompanyId;
                var banks = context.banks.Where(b => b.CompanyId == companyId);
                var scope = MainForm.ActiveDataScope;
                // With a limited scope, only banks whose branch is in the allowed list remain, and
                // banks without a branch drop out. Full access or a null list keeps every company
                // bank.
                if (scope != null && !scope.HasFullAccess && scope.AllowedBranchIds != null)
                {
                    var allowedIds = scope.AllowedBranchIds;
                    banks = banks.Where(b => b.BranchId.HasValue && allowedIds.Contains(b.BranchId.Value));
                }
                if (bankId.HasValue)
                    banks = banks.Where(b => b.ID == bankId.Value);
                var firms = context.firms.Where(f => f.CompanyId == companyId);

                // The inner join drops movements whose bank was filtered out. The firm join is a
                // left join, so a movement without a firm keeps an empty firm name.
                var movements = context.bankMovements
                    .Where(m => m.MovementDate >= startDate && m.MovementDate < endDate)
                    .Join(banks, m => m.BankId, b => b.ID, (m, b) => new { m, b })
                    .GroupJoin(firms, x => x.m.FirmId, f => (int?)f.ID, (x, fg) => new { x.m, x.b, fg })
                    .SelectMany(x => x.fg.DefaultIfEmpty(), (x, f) => new
                    {
                        x.m.ID,
                        x.m.MovementDate,
                        x.m.MovementType,
                        x.m.SlipType,
                        x.m.Amount,
                        x.m.Description,
                        Currency = x.m.Currency ?? x.b.Currency,
                        x.b.BankName,
                        FirmName = f != null ? f.Definition : string.Empty
                    })
                    .OrderBy(x => x.MovementDate)
                    .ThenBy(x => x.ID)
                    .ToList();

                // An empty selection keeps every row. Otherwise a currency still null after the
                // bank fallback counts as TRY, so choosing TRY also keeps such rows. MovementType
                // 1 fills BankIn and 2 fills BankOut. Any other value leaves both at 0 and,
                // without a defined slip type, is labelled as payment.
                var rows = movements
                    .Where(m => string.IsNullOrEmpty(currencyCode) || string.Equals(m.Currency ?? "TRY", currencyCode, StringComparison.OrdinalIgnoreCase))
                    .Select(m => new BankRow
                    {
                        MovementDate = m.MovementDate,
                        BankName = m.BankName,
                        MovementType = m.SlipType.HasValue && Enum.IsDefined(typeof(BankSlipType), m.SlipType.Value)
                            ? LanguageManager.GetEnumText((BankSlipType)m.SlipType.Value)
                            : m.MovementType == 1 ? LanguageManager.T("Form.BankaFis.Collection") : LanguageManager.T("Form.BankaFis.Payment"),
                        FirmName = m.FirmName,
                        Description = m.Description,
                        Currency = string.IsNullOrEmpty(m.Currency) ? "TRY" : m.Currency,
                        BankIn = m.MovementType == 1 ? m.Amount : 0m,
                        BankOut = m.MovementType == 2 ? m.Amount : 0m
                    })
                    .ToList();

                _gridControl.DataSource = new BindingList<BankRow>(rows);
            }
        }
    }
}
