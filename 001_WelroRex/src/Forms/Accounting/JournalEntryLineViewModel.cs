/*
 * Holds one journal entry line for grid binding, with ID, line number, account id, code and name,
 * debit and credit amounts, description and an optional firm id, each a property that raises
 * PropertyChanged whenever it is set.
 */
using System.ComponentModel;

namespace WelroRex.Forms.Accounting
{
    /// <summary>
    /// Grid binding için yevmiye kaydı satırı view model.
    /// </summary>
    public class JournalEntryLineViewModel : INotifyPropertyChanged
    {
        private int _id;
        private int _lineNr;
        private int _accountId;
        private string _accountCode;
        private string _accountName;
        private decimal _debitAmount;
        private decimal _creditAmount;
        private string _description;
        /// <summary>
        /// Nullable, so a line can carry no firm.
        /// </summary>
        private int? _firmId;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter calls this with a literal name that has to match its property for a bound
        /// grid to refresh the right cell; it fires even when the new value equals the old one.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public int ID
        {
            get => _id;
            set { _id = value; OnPropertyChanged("ID"); }
        }

        public int LineNr
        {
            get => _lineNr;
            set { _lineNr = value; OnPropertyChanged("LineNr"); }
        }

        public int AccountId
        {
            get => _accountId;
            set { _accountId = value; OnPropertyChanged("AccountId"); }
        }

        public string AccountCode
        {
            get => _accountCode;
            set { _accountCode = value; OnPropertyChanged("AccountCode"); }
        }

        public string AccountName
        {
            get => _accountName;
            set { _accountName = value; OnPropertyChanged("AccountName"); }
        }

        public decimal DebitAmount
        {
            get => _debitAmount;
            set { _debitAmount = value; OnPropertyChanged("DebitAmount"); }
        }

        public decimal CreditAmount
        {
            get => _creditAmount;
            set { _creditAmount = value; OnPropertyChanged("CreditAmount"); }
        }

        public string Description
        {
            get => _description;
            set { _description = value; OnPropertyChanged("Description"); }
        }

        public int? FirmId
        {
            get => _firmId;
            set { _firmId = value; OnPropertyChanged("FirmId"); }
        }
    }
}
