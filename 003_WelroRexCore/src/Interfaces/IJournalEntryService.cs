using System.Collections.Generic;
using WelroRex.Core.Entities;
using WelroRex.Core.Models;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Yevmiye fişi (JournalEntry) servis interface'i.
    /// frmJournalEntry ekranı için iş mantığı.
    /// </summary>
    public interface IJournalEntryService
    {
        /// <summary>ID'ye göre fiş yükler.</summary>
        JournalEntry LoadJournalEntry(int entryId);

        /// <summary>Fiş hatlarını yükler.</summary>
        List<JournalEntryLine> LoadJournalEntryLines(int entryId);

        /// <summary>Fiş kaydeder (insert/update).</summary>
        int SaveJournalEntry(JournalEntry header, List<JournalEntryLineDto> lines, string userLogin, int companyId);

        /// <summary>Kaydet öncesi validation. Dengeli borç/alacak kontrol eder.</summary>
        string ValidateJournalEntry(JournalEntry header, List<JournalEntryLineDto> lines);

        /// <summary>Fiş sistem kaynağında oluşturulmuş mu? (kilitli kontrolü)</summary>
        bool IsSourceGenerated(int entryId);
    }
}
