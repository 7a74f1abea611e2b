namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Fiş tipi
    /// </summary>
    public enum JournalEntryType
    {
        /// <summary>
        /// Mahsup
        /// </summary>
        Mahsup = 1,

        /// <summary>
        /// Tahsil
        /// </summary>
        Tahsil = 2,

        /// <summary>
        /// Tediye
        /// </summary>
        Tediye = 3,

        /// <summary>
        /// Açılış
        /// </summary>
        Acilis = 4,

        /// <summary>
        /// Kapanış
        /// </summary>
        Kapanis = 5
    }
}
