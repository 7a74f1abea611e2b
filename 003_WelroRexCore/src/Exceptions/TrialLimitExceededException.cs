/*
 * Signals that a table's trial record limit has been reached and carries the table name, the
 * current count and the limit.
 */
using System;

namespace WelroRex.Core.Exceptions
{
    /// <summary>Deneme sürümü kayıt limitini aşıldığında fırlatılır.</summary>
    public class TrialLimitExceededException : Exception
    {
        public string EntityName { get; }
        public int CurrentCount { get; }
        public int Limit { get; }

        /// <summary>
        /// For ("Firm", 50, 50) the message reads "Trial limit: Firm tablosunda 50/50 kayıt
        /// mevcut."
        /// </summary>
        public TrialLimitExceededException(string entityName, int currentCount, int limit)
            : base($"Trial limit: {entityName} tablosunda {currentCount}/{limit} kayıt mevcut.")
        {
            EntityName = entityName;
            CurrentCount = currentCount;
            Limit = limit;
        }
    }
}
