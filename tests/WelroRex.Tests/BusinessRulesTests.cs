/*
 * Checks the validators of AccountSlipService and JournalEntryService by calling them directly on
 * in-memory headers and lines. Each returns null when the input is accepted and otherwise the
 * message for the rule it broke.
 */
using System;
using System.Collections.Generic;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Core.Models;
using Xunit;

namespace WelroRex.Tests
{
    public class SlipValidationTests
    {
        [Fact]
        public void AccountSlipNeedsDateFirmAndAmountAndBalancedTransfer()
        {
            var service = new AccountSlipService("unused");
            var debit = new AccountSlipLineDto { LineNumber = 1, FirmId = 3, DebitAmount = 100m };
            var credit = new AccountSlipLineDto { LineNumber = 2, FirmId = 4, CreditAmount = 60m };
            var header = new AccountSlip { SlipDate = new DateTime(2026, 1, 5), SlipType = AccountSlipType.DebitNote };

            Assert.Null(service.ValidateAccountSlip(header, new List<AccountSlipLineDto> { debit }));
            // A header with no date fails on the date even though its line is valid.
            Assert.Equal("Fiş tarihi seçilmelidir.", service.ValidateAccountSlip(new AccountSlip(), new List<AccountSlipLineDto> { debit }));
            // The second line has an amount but no firm, and the message names it by its
            // LineNumber.
            Assert.Equal("Satır 2: Firma seçilmelidir.", service.ValidateAccountSlip(header,
                new List<AccountSlipLineDto> { debit, new AccountSlipLineDto { LineNumber = 2, CreditAmount = 1m } }));

            header.SlipType = AccountSlipType.Transfer;
            // As a transfer, debit 100 against credit 60 is rejected; raising the same credit
            // instance to 100 makes the totals equal and the slip valid.
            Assert.StartsWith("Virman fişinde", service.ValidateAccountSlip(header, new List<AccountSlipLineDto> { debit, credit }));
            credit.CreditAmount = 100m;
            Assert.Null(service.ValidateAccountSlip(header, new List<AccountSlipLineDto> { debit, credit }));
        }

        [Fact]
        public void JournalEntryLinesMustBalanceAndBeOneSided()
        {
            var service = new JournalEntryService("unused");
            var header = new JournalEntry { EntryDate = new DateTime(2026, 1, 5) };
            var lines = new List<JournalEntryLineDto>
            {
                new JournalEntryLineDto { AccountId = 1, DebitAmount = 250m },
                new JournalEntryLineDto { AccountId = 2, CreditAmount = 200m }
            };

            // 250 debit against 200 credit fails the totals rule.
            Assert.StartsWith("Borç toplamı", service.ValidateJournalEntry(header, lines));
            lines[1].CreditAmount = 250m;
            Assert.Null(service.ValidateJournalEntry(header, lines));
            lines[0].CreditAmount = 1m;
            // With 1 added on the debit line's credit side, totals are 250 against 251, yet this
            // message is the one-sided rule, so that rule is reported ahead of the totals.
            Assert.Equal("Bir satırda hem borç hem alacak girilemez.", service.ValidateJournalEntry(header, lines));
        }
    }
}
