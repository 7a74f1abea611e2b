/*
 * Builds a read-only grid report of one firm's account movements, titled with the firm name. The
 * constructor places the grid in the base form's report panel and leaves the rest to the Load
 * event, which calls LoadData and then ConfigureGrid. The static helpers turn invoices, cheques,
 * cash and bank movements into signed amounts and localized type texts. A positive amount raises
 * what the firm owes and a negative one lowers it. Each row carries a numeric running balance,
 * used for cell colouring, and a formatted text that the balance column shows.
 */
using System;
using System.Data.Entity;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;

namespace WelroRex
{
    public partial class CariHesapHareketRaporForm : BaseReportForm
    {
        private readonly int _firmId;
        private readonly string _firmName;

        private readonly GridControl gridControlMovements;
        private readonly GridView gridViewMovements;

        public CariHesapHareketRaporForm(int firmId, string firmName)
        {
            _firmId = firmId;
            // A null name becomes an empty string, so the stored name never holds null.
            _firmName = firmName ?? string.Empty;
            SetReportTitle(LanguageManager.T("Form.CariHesap.Movements") + " - " + _firmName);

            // The view is built for this grid, set as its MainView and added to its view
            // collection, so the grid shows this view.
            gridControlMovements = new GridControl { Dock = DockStyle.Fill };
            gridViewMovements = new GridView(gridControlMovements) { Name = "gridViewMovements" };
            gridControlMovements.MainView = gridViewMovements;
            gridControlMovements.ViewCollection.Add(gridViewMovements);

            // The grid fills the base form's report panel and is passed to the base class through
            // SetReportGrid.
            ReportContentPanel.Controls.Add(gridControlMovements);
            SetReportGrid(gridControlMovements, gridViewMovements);

            // Loading and column setup wait for the Load event instead of running during
            // construction.
            Load += CariHesapHareketRaporForm_Load;
        }

        private void CariHesapHareketRaporForm_Load(object sender, EventArgs e)
        {
            // ConfigureGrid runs after LoadData and starts by clearing every column, so the
            // visible columns always come from its own definitions.
            LoadData();
            ConfigureGrid();
        }

        private void ConfigureGrid()
        {
            // Clearing first means a repeat call adds no duplicate columns. Editing is switched
            // off because the report is view-only, and ColumnAutoWidth is off so the fixed widths
            // below apply.
            gridViewMovements.Columns.Clear();
            gridViewMovements.OptionsBehavior.Editable = false;
            gridViewMovements.OptionsBehavior.ReadOnly = true;
            gridViewMovements.OptionsView.ShowGroupPanel = false;
            gridViewMovements.OptionsView.ShowIndicator = false;
            gridViewMovements.OptionsView.ColumnAutoWidth = false;
            gridViewMovements.OptionsView.ShowAutoFilterRow = true;

            // Field names here match the MovementRow properties. Dates show day.month.year without
            // a time.
            var colDate = gridViewMovements.Columns.AddVisible("MovementDate", LanguageManager.T("Common.Date"));
            colDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            colDate.DisplayFormat.FormatString = "dd.MM.yyyy";
            colDate.Width = 95;

            var colType = gridViewMovements.Columns.AddVisible("MovementType", LanguageManager.T("Form.CariHareketRapor.MovementType"));
            colType.Width = 170;

            var colDocumentNo = gridViewMovements.Columns.AddVisible("DocumentNo", LanguageManager.T("Form.CariHareketRapor.DocumentNo"));
            colDocumentNo.Width = 140;

            var colDescription = gridViewMovements.Columns.AddVisible("Description", LanguageManager.T("Common.Description"));
            colDescription.Width = 280;

            // Debit and credit show two decimals and are right-aligned together with their
            // headers.
            var colDebit = gridViewMovements.Columns.AddVisible("Debit", LanguageManager.T("Form.CariHareketRapor.Debit"));
            colDebit.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colDebit.DisplayFormat.FormatString = "N2";
            colDebit.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colDebit.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colDebit.Width = 120;

            var colCredit = gridViewMovements.Columns.AddVisible("Credit", LanguageManager.T("Form.CariHareketRapor.Credit"));
            colCredit.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colCredit.DisplayFormat.FormatString = "N2";
            colCredit.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colCredit.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colCredit.Width = 120;

            // The balance column binds the text field RunningBalanceDisplay, so no numeric format
            // is set here. Its colour comes from RowCellStyle.
            var colBalance = gridViewMovements.Columns.AddVisible("RunningBalanceDisplay", LanguageManager.T("Common.Balance"));
            colBalance.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colBalance.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colBalance.Width = 150;

            // Removing the handler before adding it keeps exactly one subscription if
            // ConfigureGrid runs again.
            gridViewMovements.RowCellStyle -= GridViewMovements_RowCellStyle;
            gridViewMovements.RowCellStyle += GridViewMovements_RowCellStyle;
        }

        private void GridViewMovements_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            // Only balance cells are styled. Every other column keeps the default look.
            if (e.Column == null || e.Column.FieldName != "RunningBalanceDisplay")
                return;

            // Handles with no MovementRow behind them are left unstyled.
            var row = gridViewMovements.GetRow(e.RowHandle) as MovementRow;
            if (row == null)
                return;

            // A positive balance, which the firm owes, is bold firebrick. A negative balance is
            // bold sea green. An exact zero keeps the default style.
            if (row.RunningBalance > 0)
            {
                e.Appearance.ForeColor = Color.Firebrick;
                e.Appearance.Font = new Font("Tahoma", 8.5f, FontStyle.Bold);
                return;
            }

            if (row.RunningBalance < 0)
            {
                e.Appearance.ForeColor = Color.SeaGreen;
                e.Appearance.Font = new Font("Tahoma", 8.5f, FontStyle.Bold);
            }

        }

        /// <summary>
        /// Sales invoices and purchase returns add to the balance, while purchase invoices and
        /// sales returns reduce it. A 1,000 sales invoice gives +1000 and a 1,000 purchase invoice
        /// gives -1000. Any other type gives 0.
        /// </summary>
        private static decimal GetSignedInvoiceAmount(InvoiceType invoiceType, decimal grandTotal)
        {
            switch (invoiceType)
            {
                case InvoiceType.Satis: return grandTotal;
                case InvoiceType.Alis: return -grandTotal;
                case InvoiceType.SatisIade: return -grandTotal;
                case InvoiceType.AlisIade: return grandTotal;
                default: return 0;
            }
        }

        /// <summary>
        /// Zero amounts, and cheques whose status excludes them, give 0. The normalized type is
        /// checked for "gelen" first, so a received cheque of 500 gives -500. "verilen" or "giden"
        /// gives +500, and any other type gives 0.
        /// </summary>
        private static decimal GetSignedChequeAmount(string chequeTypeName, string chequeStatusName, decimal amount)
        {
            if (amount == 0) return 0;
            if (!IsChequeAffectingBalance(chequeStatusName)) return 0;

            string normalizedType = NormalizeText(chequeTypeName);
            if (normalizedType.Contains("gelen")) return -amount;
            if (normalizedType.Contains("verilen") || normalizedType.Contains("giden")) return amount;

            return 0;
        }

        /// <summary>
        /// Type 1, a collection, lowers the balance and type 2, a payment, raises it: 250 collected
        /// gives -250. Other codes and zero amounts give 0.
        /// </summary>
        private static decimal GetSignedKasaAmount(int movementType, decimal amount)
        {
            if (amount == 0) return 0;

            switch (movementType)
            {
                case 1: return -amount; // Tahsilat
                case 2: return amount;  // Ödeme
                default: return 0;
            }
        }

        /// <summary>
        /// A null or blank status counts toward the balance. Otherwise the status is excluded when
        /// its normalized text contains any keyword below. For example, "Karşılıksız" normalizes to
        /// "karsiliksiz" and is excluded.
        /// </summary>
        private static bool IsChequeAffectingBalance(string chequeStatusName)
        {
            string normalizedStatus = NormalizeText(chequeStatusName);
            if (string.IsNullOrWhiteSpace(normalizedStatus))
                return true;

            // The keywords are lowercase ASCII because they are matched against NormalizeText
            // output.
            string[] excludedKeywords =
            {
                "iade",
                "karsiliksiz",
                "iptal",
                "protesto",
                "zayi"
            };

            return !excludedKeywords.Any(x => normalizedStatus.Contains(x));
        }

        private static string GetInvoiceTypeText(InvoiceType type)
        {
            return LanguageManager.T("Form.CariHareketRapor.Invoice") + " - " + LanguageManager.GetEnumText(type);
        }

        /// <summary>
        /// Unknown codes fall back to the generic cash label.
        /// </summary>
        private static string GetKasaMovementTypeText(int movementType)
        {
            switch (movementType)
            {
                case 1: return LanguageManager.T("Form.CariHareketRapor.KasaCollection");
                case 2: return LanguageManager.T("Form.CariHareketRapor.KasaPayment");
                default: return LanguageManager.T("Form.CariHareketRapor.Kasa");
            }
        }

        /// <summary>
        /// Uses the same sign rule as cash movements: type 1 is negative, type 2 is positive, and
        /// anything else is 0.
        /// </summary>
        private static decimal GetSignedBankAmount(int movementType, decimal amount)
        {
            if (amount == 0) return 0;

            switch (movementType)
            {
                case 1: return -amount; // Tahsilat
                case 2: return amount;  // Ödeme
                default: return 0;
            }
        }

        private static string GetBankMovementTypeText(int movementType)
        {
            switch (movementType)
            {
                case 1: return LanguageManager.T("Form.CariHareketRapor.BankCollection");
                case 2: return LanguageManager.T("Form.CariHareketRapor.BankPayment");
                default: return LanguageManager.T("Form.CariHareketRapor.Bank");
            }
        }

        private static string GetAccountSlipTypeText(AccountSlipType type)
        {
            return LanguageManager.GetEnumText(type);
        }

        /// <summary>
        /// With no status, the description is returned as it is, even if it is null or blank. With
        /// no description, only the status part is shown. Otherwise the two are joined.
        /// </summary>
        private static string BuildChequeDescription(string status, string description)
        {
            if (string.IsNullOrWhiteSpace(status))
                return description;

            if (string.IsNullOrWhiteSpace(description))
                return LanguageManager.T("Common.Status") + ": " + status;

            return LanguageManager.T("Common.Status") + ": " + status + " - " + description;
        }

        /// <summary>
        /// Zero returns the fixed text "0,00". Any other value shows its absolute amount in
        /// current-culture N2 plus a suffix. For example, -1234.5 gives the N2 text of 1234.5
        /// followed by the Common.Credit text in parentheses. Positive values get Common.Debt
        /// instead.
        /// </summary>
        private static string FormatBalance(decimal balance)
        {
            if (balance == 0) return "0,00";

            string number = Math.Abs(balance).ToString("N2");
            string suffix = balance > 0 ? LanguageManager.T("Common.Debt") : LanguageManager.T("Common.Credit");
            return number + " (" + suffix + ")";
        }

        /// <summary>
        /// Null or blank input gives an empty string. Otherwise the text is trimmed and lowercased,
        /// and Turkish letters are folded to ASCII so Contains checks match either spelling. For
        /// example, "Verilen Çek" becomes "verilen cek".
        /// </summary>
        private static string NormalizeText(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            return value
                .Trim()
                .ToLowerInvariant()
                .Replace("ı", "i")
                .Replace("İ", "i")
                .Replace("ğ", "g")
                .Replace("ü", "u")
                .Replace("ş", "s")
                .Replace("ö", "o")
                .Replace("ç", "c");
        }

        /// <summary>
        /// An intermediate movement holding one signed amount, before it is split into debit and
        /// credit.
        /// </summary>
        private class MovementEntry
        {
            public int SortOrder { get; set; }
            public int RefId { get; set; }
            public DateTime MovementDate { get; set; }
            public string MovementTypeText { get; set; }
            public string DocumentNo { get; set; }
            public string Description { get; set; }
            public decimal SignedAmount { get; set; }
        }

        /// <summary>
        /// One grid row whose property names are the FieldNames bound in ConfigureGrid.
        /// RunningBalance stays numeric for colouring, and RunningBalanceDisplay is the text shown.
        /// </summary>
        private class MovementRow
        {
            public DateTime MovementDate { get; set; }
            public string MovementType { get; set; }
            public string DocumentNo { get; set; }
            public string Description { get; set; }
            public decimal Debit { get; set; }
            public decimal Credit { get; set; }
            public decimal RunningBalance { get; set; }
            public string RunningBalanceDisplay { get; set; }
        }
    }
}
