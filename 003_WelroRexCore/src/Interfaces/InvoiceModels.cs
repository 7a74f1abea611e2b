using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Fatura masraf kaydetme modeli (OrderExpenseSaveModel ile aynı yapı)
    /// </summary>
    public class InvoiceExpenseSaveModel
    {
        public string Description { get; set; }
        /// <summary>
        /// A separate type with no shared base, so a field added to one expense model is not added
        /// to the others.
        /// </summary>
        public int ExpenseType { get; set; }
        public decimal ExpenseValue { get; set; }
        public decimal ExpenseAmount { get; set; }
    }
}
