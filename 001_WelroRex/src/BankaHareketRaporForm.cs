/*
 * Builds a read-only grid report of one bank's movements, with a running balance and the name of
 * the firm that belongs to the active company. The constructor creates the grid and registers it
 * with the base report form. The form's Load event then fills the grid and defines its columns.
 * LoadData reads the movements ordered by date and ID, turns each amount into a signed value, adds
 * it to the balance and binds the rows as a list of the private row class. ConfigureGrid adds
 * columns whose field names match that class, and a cell-style handler colors the balance cell by
 * its sign.
 */
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data.Entity;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex
{
    public class BankaHareketRaporForm : BaseReportForm
    {
        private readonly int _bankId;
        private readonly string _bankName;
        private readonly DevExpress.XtraGrid.GridControl gridControlMovements;
        private readonly GridView gridViewMovements;

        public BankaHareketRaporForm(int bankId, string bankName)
        {
            _bankId = bankId;
            // A null bank name is stored as empty, so the title still reads the localized caption
            // followed by " - ".
            _bankName = bankName ?? string.Empty;
            SetReportTitle(LanguageManager.T("Form.Bank.BankMovements") + " - " + _bankName);

            gridControlMovements = new DevExpress.XtraGrid.GridControl { Dock = DockStyle.Fill };
            gridViewMovements = new GridView(gridControlMovements) { Name = "gridViewMovements" };
            gridControlMovements.MainView = gridViewMovements;
            gridControlMovements.ViewCollection.Add(gridViewMovements);
            ReportContentPanel.Controls.Add(gridControlMovements);
            SetReportGrid(gridControlMovements, gridViewMovements);

            // The data and the columns are built only when the form loads, not in the constructor.
            Load += BankaHareketRaporForm_Load;
        }

        private void BankaHareketRaporForm_Load(object sender, EventArgs e)
        {
            // The data is bound first and the columns come after; ConfigureGrid clears the view's
            // columns and adds its own.
            LoadData();
            ConfigureGrid();
        }

        private void LoadData()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var companyId = MainForm.ActiveCompanyId;
                // Only firms of the active company can match a movement. A movement with no firm,
                // or with a firm of another company, gets an empty FirmName.
                var firms = context.firms.Where(f => f.CompanyId == companyId);

                // GroupJoin with SelectMany and DefaultIfEmpty forms a left outer join, so
                // movements without a matching firm are kept. The firm ID is cast to int? so its
                // key type matches FirmId. Ordering by date, then ID, gives a fixed order to
                // same-day movements, so the running balance comes out the same on every run.
                var rows = context.bankMovements
                    .Where(m => m.BankId == _bankId)
                    .GroupJoin(
                        firms,
                        m => m.FirmId,
                        f => (int?)f.ID,
                        (m, firmGroup) => new { m, firmGroup })
                    .SelectMany(
                        joined => joined.firmGroup.DefaultIfEmpty(),
                        (joined, firm) => new
                        {
                            joined.m.ID,
                            joined.m.MovementDate,
                            joined.m.MovementType,
                            joined.m.SlipType,
                            joined.m.Amount,
                            joined.m.Description,
                            FirmName = firm != null ? firm.Definition : string.Empty
                        })
                    .OrderBy(x => x.MovementDate)
                    .ThenBy(x => x.ID)
                    .ToList();

                // The balance starts at zero, so it sums only this bank's listed movements, with
                // no opening amount.
                var runningBalance = 0m;
                var result = new List<BankaMovementRow>();

                foreach (var row in rows)
                {
                    // Example: a collection of 100 (type 1) and then a payment of 30 (type 2) give
                    // balances of 100 and 70. The first row shows Inflow 100 and the second shows
                    // Outflow 30. Any other type adds nothing and shows zero in both columns.
                    var signedAmount = GetSignedAmount(row.MovementType, row.Amount);
                    runningBalance += signedAmount;

                    result.Add(new BankaMovementRow
                    {
                        MovementDate = row.MovementDate,
                        MovementTypeText = GetMovementTypeText(row.SlipType, row.MovementType),
                        FirmName = row.FirmName,
                        Description = row.Description,
                        Inflow = signedAmount > 0 ? signedAmount : 0m,
                        Outflow = signedAmount < 0 ? Math.Abs(signedAmount) : 0m,
                        RunningBalance = runningBalance,
                        RunningBalanceDisplay = FormatBalance(runningBalance)
                    });
                }

                gridControlMovements.DataSource = new BindingList<BankaMovementRow>(result);
            }
        }

        private void ConfigureGrid()
        {
            // Clearing first means a repeated call rebuilds the columns and does not add them
            // twice.
            gridViewMovements.Columns.Clear();
            gridViewMovements.OptionsBehavior.Editable = false;
            gridViewMovements.OptionsBehavior.ReadOnly = true;
            gridViewMovements.OptionsView.ShowGroupPanel = false;
            gridViewMovements.OptionsView.ShowIndicator = false;
            gridViewMovements.OptionsView.ColumnAutoWidth = false;
            gridViewMovements.OptionsView.ShowAutoFilterRow = true;

            var dateCol = gridViewMovements.Columns.AddVisible("MovementDate", LanguageManager.T("Common.Date"));
            dateCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            // Only the day, month and year are shown, even when the value holds a time.
            dateCol.DisplayFormat.FormatString = "dd.MM.yyyy";
            dateCol.Width = 95;

            gridViewMovements.Columns.AddVisible("MovementTypeText", LanguageManager.T("Common.Type")).Width = 160;
            gridViewMovements.Columns.AddVisible("FirmName", LanguageManager.T("Form.CariHesap.ListTitle")).Width = 200;
            gridViewMovements.Columns.AddVisible("Description", LanguageManager.T("Common.Description")).Width = 220;

            // Inflow and Outflow are decimals, shown as N2 and right-aligned. Each row fills only
            // one of them.
            GridColumn inflowCol = gridViewMovements.Columns.AddVisible("Inflow", LanguageManager.T("Form.KasaHareket.Inflow"));
            inflowCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            inflowCol.DisplayFormat.FormatString = "N2";
            inflowCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            inflowCol.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            inflowCol.Width = 110;

            GridColumn outflowCol = gridViewMovements.Columns.AddVisible("Outflow", LanguageManager.T("Form.KasaHareket.Outflow"));
            outflowCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            outflowCol.DisplayFormat.FormatString = "N2";
            outflowCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            outflowCol.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            outflowCol.Width = 110;

            // This column binds to the pre-formatted string, not the decimal. Its sorting and
            // filtering therefore work on text, while the cell color is read from RunningBalance
            // on the row object.
            GridColumn balanceCol = gridViewMovements.Columns.AddVisible("RunningBalanceDisplay", LanguageManager.T("Common.Balance"));
            balanceCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            balanceCol.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            balanceCol.Width = 130;

            // Removing the handler before adding it keeps a single subscription if ConfigureGrid
            // runs more than once.
            gridViewMovements.RowCellStyle -= GridViewMovements_RowCellStyle;
            gridViewMovements.RowCellStyle += GridViewMovements_RowCellStyle;
        }

        private void GridViewMovements_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            // Only the balance column gets custom styling. All other cells keep the default look.
            if (e.Column == null || e.Column.FieldName != "RunningBalanceDisplay")
            {
                return;
            }

            // GetRow returns the object bound at that handle. If that object is not a
            // BankaMovementRow, the cell is left as it is.
            if (!(gridViewMovements.GetRow(e.RowHandle) is BankaMovementRow row))
            {
                return;
            }

            // A positive balance is shown green and bold, a negative one red and bold, and exactly
            // zero keeps the default look.
            if (row.RunningBalance > 0)
            {
                e.Appearance.ForeColor = Color.SeaGreen;
                e.Appearance.Font = new Font("Tahoma", 8.5f, FontStyle.Bold);
            }
            else if (row.RunningBalance < 0)
            {
                e.Appearance.ForeColor = Color.Firebrick;
                e.Appearance.Font = new Font("Tahoma", 8.5f, FontStyle.Bold);
            }
        }

        /// <summary>
        /// A slip type that is defined in BankSlipType takes priority over the movement type.
        /// Otherwise types 1 and 2 map to collection and payment. Example: slipType null with
        /// movementType 2 gives the payment text, and movementType 5 gives the text "5".
        /// </summary>
        private static string GetMovementTypeText(int? slipType, int movementType)
        {
            if (slipType.HasValue && Enum.IsDefined(typeof(BankSlipType), slipType.Value))
            {
                return LanguageManager.GetEnumText((BankSlipType)slipType.Value);
            }

            switch (movementType)
            {
                case 2:
                    return LanguageManager.T("Form.BankaFis.Payment");
                case 1:
                    return LanguageManager.T("Form.BankaFis.Collection");
                default:
                    return movementType.ToString();
            }
        }

        /// <summary>
        /// Type 1 counts as money coming in and type 2 as money going out. Every other type counts
        /// as zero.
        /// </summary>
        private static decimal GetSignedAmount(int movementType, decimal amount)
        {
            switch (movementType)
            {
                case 1:
                    return amount;
                case 2:
                    return -amount;
                default:
                    return 0m;
            }
        }

        /// <summary>
        /// Zero returns the fixed text "0,00". Other values are formatted as N2 in the current
        /// culture, with a sign and a space in front. For example, -1234.5 under en-US becomes "-
        /// 1,234.50".
        /// </summary>
        private static string FormatBalance(decimal balance)
        {
            if (balance == 0)
            {
                return "0,00";
            }

            string formatted = Math.Abs(balance).ToString("N2");
            return (balance > 0 ? "+" : "-") + " " + formatted;
        }

        /// <summary>
        /// The property names must match the FieldName strings in ConfigureGrid. RunningBalance has
        /// no column of its own but is read for the cell coloring.
        /// </summary>
        private class BankaMovementRow
        {
            public DateTime MovementDate { get; set; }
            public string MovementTypeText { get; set; }
            public string FirmName { get; set; }
            public string Description { get; set; }
            public decimal Inflow { get; set; }
            public decimal Outflow { get; set; }
            public decimal RunningBalance { get; set; }
            public string RunningBalanceDisplay { get; set; }
        }
    }
}
