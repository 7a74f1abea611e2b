/*
 * Builds one account-movement statement for the firm in _firmId. Five sources are merged:
 * invoices, cheques, cash box movements, bank movements and account slip lines. Each source is
 * read into memory, and each row becomes a MovementEntry with a source rank and a signed amount.
 * The per-type helper methods decide the sign, with positive meaning debit and negative meaning
 * credit. The merged entries are then sorted, zero amounts are dropped, and a running balance is
 * added to each grid row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Localization;

namespace WelroRex
{
    public partial class CariHesapHareketRaporForm
    {
        /// <summary>
        /// Firmanın faturalarını, çeklerini, kasa ve banka hareketlerini ve cari fiş satırlarını tarih sırasıyla
        /// toplar ve yürüyen bakiyeyle gösterir (pozitif = borç, negatif = alacak).
        /// </summary>
        private void LoadData()
        {
            // All five sources are collected into this list first, so that the sort and the
            // running balance can span them all.
            var entries = new List<MovementEntry>();
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // ToList runs before the projection, so the helper calls such as
                // GetInvoiceTypeText run in memory and are never sent to the database. The
                // document number falls back to the invoice number when it is empty.
                var invoices = context.invoiceListViews.Where(i => i.FirmId == _firmId).ToList();
                entries.AddRange(invoices.Select(i => new MovementEntry
                {
                    SortOrder = 1,
                    RefId = i.ID,
                    MovementDate = i.InvoiceDate,
                    MovementTypeText = GetInvoiceTypeText(i.InvoiceType),
                    DocumentNo = string.IsNullOrEmpty(i.DocumentNumber) ? i.InvoiceNumber : i.DocumentNumber,
                    Description = i.Description,
                    SignedAmount = GetSignedInvoiceAmount(i.InvoiceType, i.GrandTotal)
                }));

                // Two left joins look up the cheque type name and the status name in
                // fixedDefinitions. Because of DefaultIfEmpty, a cheque without a matching
                // definition still appears, with a null name.
                var cheques = (from c in context.cheques
                               where c.FirmId == _firmId
                               join t in context.fixedDefinitions on c.ChequeType equals t.Id into types
                               from t in types.DefaultIfEmpty()
                               join s in context.fixedDefinitions on c.Status equals s.Id into statuses
                               from s in statuses.DefaultIfEmpty()
                               select new { c.ID, c.IssueDate, c.ChequeNumber, c.Amount, c.Description, TypeName = t.Name, StatusName = s.Name })
                              .ToList();
                // The cheque sign is derived from the type and status names rather than from ids,
                // so a cheque with a null name relies on how GetSignedChequeAmount handles null.
                entries.AddRange(cheques.Select(c => new MovementEntry
                {
                    SortOrder = 2,
                    RefId = c.ID,
                    MovementDate = c.IssueDate,
                    MovementTypeText = c.TypeName,
                    DocumentNo = c.ChequeNumber,
                    Description = BuildChequeDescription(c.StatusName, c.Description),
                    SignedAmount = GetSignedChequeAmount(c.TypeName, c.StatusName, c.Amount)
                }));

                var kasa = context.cashBoxMovements.Where(k => k.FirmId == _firmId).ToList();
                entries.AddRange(kasa.Select(k => new MovementEntry
                {
                    SortOrder = 3,
                    RefId = k.ID,
                    MovementDate = k.MovementDate,
                    MovementTypeText = GetKasaMovementTypeText(k.MovementType),
                    DocumentNo = k.SlipNumber,
                    Description = k.Description,
                    SignedAmount = GetSignedKasaAmount(k.MovementType, k.Amount)
                }));

                var bank = context.bankMovements.Where(b => b.FirmId == _firmId).ToList();
                entries.AddRange(bank.Select(b => new MovementEntry
                {
                    SortOrder = 4,
                    RefId = b.ID,
                    MovementDate = b.MovementDate,
                    MovementTypeText = GetBankMovementTypeText(b.MovementType),
                    DocumentNo = b.SlipNumber,
                    Description = b.Description,
                    SignedAmount = GetSignedBankAmount(b.MovementType, b.Amount)
                }));

                // This inner join drops any slip line whose header is missing. The firm filter
                // uses the line's FirmId, so one slip can contribute lines for several firms.
                var slipLines = (from l in context.accountSlipLines
                                 join s in context.accountSlips on l.SlipId equals s.ID
                                 where l.FirmId == _firmId
                                 select new { l.ID, s.SlipDate, s.SlipType, s.SlipNumber, l.Description, HeaderDescription = s.Description, l.DebitAmount, l.CreditAmount })
                                .ToList();
                // The line description falls back to the slip header description when it is blank.
                // The sign is debit minus credit; for example, debit 0 and credit 250 gives -250.
                entries.AddRange(slipLines.Select(l => new MovementEntry
                {
                    SortOrder = 5,
                    RefId = l.ID,
                    MovementDate = l.SlipDate,
                    MovementTypeText = GetAccountSlipTypeText(l.SlipType),
                    DocumentNo = l.SlipNumber,
                    Description = string.IsNullOrWhiteSpace(l.Description) ? l.HeaderDescription : l.Description,
                    SignedAmount = l.DebitAmount - l.CreditAmount
                }));
            }

            // The balance starts at zero, with no opening balance, so it covers only the movements
            // loaded here.
            decimal runningBalance = 0m;
            var rows = new List<MovementRow>();
            foreach (var entry in entries.Where(x => x.SignedAmount != 0)
                .OrderBy(x => x.MovementDate).ThenBy(x => x.SortOrder).ThenBy(x => x.RefId))
            {
                runningBalance += entry.SignedAmount;
                // The signed amount is split into two non-negative columns. 150 becomes Debit 150
                // and Credit 0, while -80 becomes Debit 0 and Credit 80. The balance keeps its
                // sign, and FormatBalance produces its display text.
                rows.Add(new MovementRow
                {
                    MovementDate = entry.MovementDate,
                    MovementType = entry.MovementTypeText,
                    DocumentNo = entry.DocumentNo,
                    Description = entry.Description,
                    Debit = entry.SignedAmount > 0 ? entry.SignedAmount : 0m,
                    Credit = entry.SignedAmount < 0 ? -entry.SignedAmount : 0m,
                    RunningBalance = runningBalance,
                    RunningBalanceDisplay = FormatBalance(runningBalance)
                });
            }

            gridControlMovements.DataSource = new BindingList<MovementRow>(rows);
        }
    }
}
