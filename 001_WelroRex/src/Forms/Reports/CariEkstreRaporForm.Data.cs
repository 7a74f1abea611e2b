/*
 * Builds a firm's account statement. Invoices, cheques, cash, bank and account-slip lines are
 * gathered into one MovementEntry list, each with a signed amount. Positive values go to the debit
 * column and negative values to the credit column. The list is filtered and ordered, then entries
 * before the start date fold into an opening-balance row. Each in-range entry becomes a row
 * carrying the running balance. Invoice and cheque signs come from GetSignedInvoiceAmount and
 * GetSignedChequeAmount, while the other sources compute the sign inline. The return value counts
 * the grid rows, including the opening row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Localization;

namespace WelroRex.Forms.Reports
{
    public partial class CariEkstreRaporForm
    {
        /// <summary>
        /// Firmanın hareketlerini (fatura, çek, kasa, banka, cari fiş) toplar; başlangıç tarihinden önceki hareketler
        /// devir bakiyesi olur, aralıktaki hareketler yürüyen bakiyeyle listelenir. Para birimi seçiliyse yalnızca o
        /// para birimindeki hareketler (ve para birimi taşımayanlar) alınır. Listelenen satır sayısını döndürür.
        /// </summary>
        private int LoadData(int firmId, DateTime startDate, DateTime endDate)
        {
            // A null code means no currency filter.
            var currencyCode = GetSelectedCurrencyCode(_filterCurrency);
            var entries = new List<MovementEntry>();

            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Fixed definitions of type 3 serve as the currency lookup from id to code. codeOf
                // returns null for a missing or unknown id, and a null code later passes any
                // currency filter.
                var currencies = db.fixedDefinitions.Where(fd => fd.Type == 3).ToList().ToDictionary(fd => fd.Id, fd => fd.Code);
                Func<int?, string> codeOf = id => id.HasValue && currencies.TryGetValue(id.Value, out var code) ? code : null;

                // SortOrder orders sources that share a date: invoices 1, cheques 2, cash 3, bank
                // 4, slips 5. DocumentNo prefers DocumentNumber and falls back to InvoiceNumber.
                foreach (var i in db.invoiceListViews.Where(i => i.FirmId == firmId).ToList())
                {
                    entries.Add(new MovementEntry
                    {
                        SortOrder = 1,
                        MovementDate = i.InvoiceDate,
                        MovementType = LanguageManager.GetEnumText(i.InvoiceType),
                        DocumentNo = string.IsNullOrEmpty(i.DocumentNumber) ? i.InvoiceNumber : i.DocumentNumber,
                        Description = i.Description,
                        SignedAmount = GetSignedInvoiceAmount(i.InvoiceType, i.GrandTotal),
                        CurrencyCode = codeOf(i.Currency)
                    });
                }

                // Type and status names come from left joins on fixed definitions. A cheque
                // without a matching definition still yields an entry, with that name missing.
                var cheques = (from c in db.cheques
                               where c.FirmId == firmId
                               join t in db.fixedDefinitions on c.ChequeType equals t.Id into types
                               from t in types.DefaultIfEmpty()
                               join s in db.fixedDefinitions on c.Status equals s.Id into statuses
                               from s in statuses.DefaultIfEmpty()
                               select new { c.IssueDate, c.ChequeNumber, c.Amount, c.Currency, c.Description, TypeName = t.Name, StatusName = s.Name })
                              .ToList();
                foreach (var c in cheques)
                {
                    entries.Add(new MovementEntry
                    {
                        SortOrder = 2,
                        MovementDate = c.IssueDate,
                        MovementType = c.TypeName,
                        DocumentNo = c.ChequeNumber,
                        Description = c.Description,
                        SignedAmount = GetSignedChequeAmount(c.TypeName, c.StatusName, c.Amount),
                        CurrencyCode = codeOf(c.Currency)
                    });
                }

                // Cash entries carry no currency code, so they pass any currency filter. Type 1
                // lowers the balance by the amount and type 2 raises it. Other types give 0, are
                // labelled as payment, and are dropped later.
                foreach (var k in db.cashBoxMovements.Where(k => k.FirmId == firmId).ToList())
                {
                    entries.Add(new MovementEntry
                    {
                        SortOrder = 3,
                        MovementDate = k.MovementDate,
                        MovementType = LanguageManager.T(k.MovementType == 1 ? "Form.CariHareketRapor.KasaCollection" : "Form.CariHareketRapor.KasaPayment"),
                        DocumentNo = k.SlipNumber,
                        Description = k.Description,
                        SignedAmount = k.MovementType == 1 ? -k.Amount : k.MovementType == 2 ? k.Amount : 0m
                    });
                }

                // Bank entries use the same sign rule as cash but keep their own currency text,
                // with blank text treated as no currency.
                foreach (var b in db.bankMovements.Where(b => b.FirmId == firmId).ToList())
                {
                    entries.Add(new MovementEntry
                    {
                        SortOrder = 4,
                        MovementDate = b.MovementDate,
                        MovementType = LanguageManager.T(b.MovementType == 1 ? "Form.CariHareketRapor.BankCollection" : "Form.CariHareketRapor.BankPayment"),
                        DocumentNo = b.SlipNumber,
                        Description = b.Description,
                        SignedAmount = b.MovementType == 1 ? -b.Amount : b.MovementType == 2 ? b.Amount : 0m,
                        CurrencyCode = string.IsNullOrWhiteSpace(b.Currency) ? null : b.Currency
                    });
                }

                // Slip lines are inner-joined to their headers. Each line signs as debit minus
                // credit, so debit 100 and credit 30 give +70. A blank line description falls back
                // to the header description. No currency is set, so these lines pass any filter.
                var slipLines = (from l in db.accountSlipLines
                                 join s in db.accountSlips on l.SlipId equals s.ID
                                 where l.FirmId == firmId
                                 select new { s.SlipDate, s.SlipType, s.SlipNumber, l.Description, HeaderDescription = s.Description, l.DebitAmount, l.CreditAmount })
                                .ToList();
                foreach (var l in slipLines)
                {
                    entries.Add(new MovementEntry
                    {
                        SortOrder = 5,
                        MovementDate = l.SlipDate,
                        MovementType = LanguageManager.GetEnumText(l.SlipType),
                        DocumentNo = l.SlipNumber,
                        Description = string.IsNullOrWhiteSpace(l.Description) ? l.HeaderDescription : l.Description,
                        SignedAmount = l.DebitAmount - l.CreditAmount
                    });
                }
            }

            // Entries with a zero amount are dropped. When a currency is chosen, entries with a
            // matching code (case-insensitive) or no code are kept. The running balance depends on
            // this date-then-SortOrder ordering.
            var selected = entries
                .Where(x => x.SignedAmount != 0)
                .Where(x => currencyCode == null || x.CurrencyCode == null || string.Equals(x.CurrencyCode, currencyCode, StringComparison.OrdinalIgnoreCase))
                .OrderBy(x => x.MovementDate).ThenBy(x => x.SortOrder)
                .ToList();

            // The opening balance sums every kept entry strictly before startDate. For example, a
            // +1000 invoice and a -400 collection before the range give 600, shown as a debit row
            // dated startDate. A zero opening balance adds no row.
            decimal balance = selected.Where(x => x.MovementDate < startDate).Sum(x => x.SignedAmount);
            var rows = new List<EkstreRow>();
            if (balance != 0)
            {
                rows.Add(new EkstreRow
                {
                    MovementDate = startDate,
                    MovementType = LanguageManager.T("Report.CariEkstre.OpeningBalance"),
                    Debit = balance > 0 ? balance : 0m,
                    Credit = balance < 0 ? -balance : 0m,
                    RunningBalance = balance,
                    BalanceDisplay = FormatBalance(balance),
                    CurrencyCode = currencyCode
                });
            }

            // Entries after endDate are neither listed nor included in any balance.
            foreach (var entry in selected.Where(x => x.MovementDate >= startDate && x.MovementDate <= endDate))
            {
                // The balance carries on from the opening value, so an opening 600 followed by a
                // -200 payment shows 400 on that row.
                balance += entry.SignedAmount;
                // Entries without their own code show the selected code, which is null when no
                // currency is chosen.
                rows.Add(new EkstreRow
                {
                    MovementDate = entry.MovementDate,
                    MovementType = entry.MovementType,
                    DocumentNo = entry.DocumentNo,
                    Description = entry.Description,
                    Debit = entry.SignedAmount > 0 ? entry.SignedAmount : 0m,
                    Credit = entry.SignedAmount < 0 ? -entry.SignedAmount : 0m,
                    RunningBalance = balance,
                    BalanceDisplay = FormatBalance(balance),
                    CurrencyCode = entry.CurrencyCode ?? currencyCode
                });
            }

            _gridControl.DataSource = new BindingList<EkstreRow>(rows);
            return rows.Count;
        }
    }
}
