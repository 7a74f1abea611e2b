/*
 * Fills the movement grid with every invoice line that uses this form's service. Each line is
 * joined to its invoice and, optionally, to the invoice's firm, then sorted by invoice date and
 * invoice ID. The rows are then mapped into HizmetHareketRow objects.
 */
using System.ComponentModel;
using System.Linq;
using WelroRex.Data;

namespace WelroRex
{
    public partial class HizmetHareketRaporForm
    {
        /// <summary>Hizmetin geçtiği fatura satırlarını tarih sırasıyla listeler.</summary>
        private void LoadData()
        {
            // A null active company turns off the company filter, so lines from all companies are
            // listed.
            int? companyId = MainForm.ActiveCompanyId;
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // The group join with DefaultIfEmpty keeps lines whose invoice has no matching
                // firm; their FirmName is null. Ordering by ID after date keeps the row order
                // stable for invoices on the same day.
                var lines = (from d in db.invoiceDetails
                             join i in db.invoices on d.InvoiceId equals i.ID
                             join f in db.firms on i.FirmId equals f.ID into fg
                             from f in fg.DefaultIfEmpty()
                             where d.ServiceId == _serviceId && (companyId == null || i.CompanyId == companyId)
                             orderby i.InvoiceDate, i.ID
                             select new { i.InvoiceDate, i.InvoiceType, i.InvoiceNumber, FirmName = f != null ? f.Definition : null, d.Quantity, d.UnitPrice })
                            .ToList();

                // LineTotal is quantity times unit price with no VAT applied, for example 3 ×
                // 12.50 = 37.50.
                gridControlMovements.DataSource = new BindingList<HizmetHareketRow>(lines.Select(l => new HizmetHareketRow
                {
                    MovementDate = l.InvoiceDate,
                    MovementType = GetInvoiceTypeText(l.InvoiceType),
                    DocumentNo = l.InvoiceNumber,
                    FirmName = l.FirmName,
                    Quantity = l.Quantity,
                    UnitPrice = l.UnitPrice,
                    LineTotal = l.Quantity * l.UnitPrice
                }).ToList());
            }
        }
    }
}
