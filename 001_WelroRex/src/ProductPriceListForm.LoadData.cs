/*
 * Fills the price-list grid, newest first, with each list's price type, dates, firm, number of
 * detail lines and creation data.
 */
using System.Linq;
using WelroRex.Data;

namespace WelroRex
{
    /// <summary>
    /// Ürün Fiyat Listesi: listenin satırları (ConfigureGridColumns'un beklediği kolonlar: fiyat türü, tarihler,
    /// firma kodu ve adı, satır sayısı).
    /// </summary>
    public partial class ProductPriceListForm
    {
        protected override void LoadData()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var companyId = MainForm.ActiveCompanyId;
                var firms = context.firms.Where(f => f.CompanyId == companyId);
                // The left join with the active company's firms keeps lists that have no firm,
                // whose FirmCode and FirmName are then null. It also keeps lists whose firm
                // belongs to the company. A list pointing to another company's firm finds no match
                // and is dropped by the where clause.
                var rows = (from l in context.productPriceLists
                            join f in firms on l.FirmId equals (int?)f.ID into lf
                            from f in lf.DefaultIfEmpty()
                            where l.FirmId == null || f != null
                            orderby l.ID descending
                            select new
                            {
                                l.ID,
                                l.PriceType,
                                l.StartDate,
                                l.EndDate,
                                FirmCode = f.Code,
                                FirmName = f.Definition,
                                LineCount = context.productPriceListDetails.Count(d => d.PriceListId == l.ID),
                                l.CreateDate,
                                l.CreatedBy
                            })
                            .ToList();
                mainGridControl.DataSource = rows;
            }
        }
    }
}
