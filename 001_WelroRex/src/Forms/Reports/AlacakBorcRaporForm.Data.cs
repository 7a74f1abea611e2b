/*
 * Builds the receivable/payable report from the company's non-zero current-account balances. The
 * query reads the rows. Filtering by direction and minimum size happens in memory. Each balance is
 * then split into a receivable or a payable column, and the rows are bound to the grid.
 */
using System;
using System.ComponentModel;
using System.Linq;
using WelroRex.Data;
using WelroRex.Localization;

namespace WelroRex.Forms.Reports
{
    public partial class AlacakBorcRaporForm
    {
        /// <summary>
        /// Cari bakiyeler (vw_CariHesapList: fatura, çek, kasa ve cari fiş hareketleri); bakiye &gt; 0 borçlu cari = alacağımız,
        /// bakiye &lt; 0 alacaklı cari = borcumuz. Yön filtresi: 1 = alacak, 2 = borç.
        /// </summary>
        private void LoadData()
        {
            // Index 0 applies no direction filter, 1 keeps only positive balances and 2 keeps only
            // negative ones.
            var direction = _filterDirection.SelectedIndex;
            var minBalance = _filterMinBalance.Value;

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var companyId = MainForm.ActiveCompanyId;
                // Zero balances are dropped in the database query, so a firm with a zero balance
                // never appears, even with a minimum of 0.
                var firms = context.cariHesapListViews
                    .Where(f => f.CompanyId == companyId && f.BalanceAmount != 0)
                    .OrderBy(f => f.Definition)
                    .ToList();

                // The minimum is compared with the absolute value. For example, a balance of -500
                // passes a minimum of 300 and shows as Payable 500 while NetBalance stays -500.
                // Since zeros are already excluded, the payable label only ever reaches negative
                // balances.
                var rows = firms
                    .Where(f => direction != 1 || f.BalanceAmount > 0)
                    .Where(f => direction != 2 || f.BalanceAmount < 0)
                    .Where(f => Math.Abs(f.BalanceAmount) >= minBalance)
                    .Select(f => new RPRow
                    {
                        FirmCode = f.Code,
                        FirmName = f.Definition,
                        Receivable = f.BalanceAmount > 0 ? f.BalanceAmount : 0m,
                        Payable = f.BalanceAmount < 0 ? -f.BalanceAmount : 0m,
                        NetBalance = f.BalanceAmount,
                        BalanceType = f.BalanceAmount > 0
                            ? LanguageManager.T("Report.ReceivablePayable.DirectionReceivable")
                            : LanguageManager.T("Report.ReceivablePayable.DirectionPayable")
                    })
                    .ToList();

                _gridControl.DataSource = new BindingList<RPRow>(rows);
            }
        }
    }
}
