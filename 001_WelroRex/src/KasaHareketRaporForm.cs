/*
 * Produces a read-only movement report for one cash box, with a running balance. When the form
 * loads, LoadData reads the box's opening balance and its movements, and looks up firm names for
 * the active company. Movements are ordered by date and then ID, and each one is turned into a
 * display row with inflow, outflow and the cumulative balance. Only after that is the grid's
 * column layout built by ConfigureGrid. A cell-style handler then colours the balance column by
 * sign, using the numeric balance kept on every row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;

namespace WelroRex
{
    /// <summary>
    /// Report form that shows the cash movements of a single cash box in a grid hosted in the base
    /// report panel.
    /// </summary>
    public class KasaHareketRaporForm : BaseReportForm
    {
        private readonly int _kasaId;
        private readonly string _kasaName;
        private readonly GridControl gridControlMovements;
        private readonly GridView gridViewMovements;

        public KasaHareketRaporForm(int kasaId, string kasaName)
        {
            _kasaId = kasaId;
            // Stored as a non-null string; it is only used to build the window title.
            _kasaName = kasaName ?? string.Empty;

            SetReportTitle(LanguageManager.T("Form.Kasa.CashMovements") + " - " + _kasaName);

            gridControlMovements = new GridControl { Dock = DockStyle.Fill };
            gridViewMovements = new GridView(gridControlMovements) { Name = "gridViewMovements" };
            gridControlMovements.MainView = gridViewMovements;
            gridControlMovements.ViewCollection.Add(gridViewMovements);
            ReportContentPanel.Controls.Add(gridControlMovements);

            SetReportGrid(gridControlMovements, gridViewMovements);

            // Data is not read in the constructor; it is loaded when the Load event fires.
            Load += KasaHareketRaporForm_Load;
        }

        private void KasaHareketRaporForm_Load(object sender, EventArgs e)
        {
            // LoadData must run first: ConfigureGrid clears and rebuilds the columns after the
            // data source is already bound.
            LoadData();
            ConfigureGrid();
        }

        private void LoadData()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // A missing cash box yields an opening balance of zero instead of an exception.
                var openingBalance = context.cashBoxes
                    .FirstOrDefault(x => x.ID == _kasaId)
                    ?.OpeningBalance ?? 0m;

                var companyId = MainForm.ActiveCompanyId;
                // Only firms of the active company can supply a name; the query is composed into
                // the join below rather than run on its own.
                var firms = context.firms.Where(ff => ff.CompanyId == companyId);

                // The GroupJoin plus DefaultIfEmpty works as a left join. A movement with no
                // matching firm in the active company is still listed, with an empty FirmName.
                // ThenBy(ID) gives a stable order for movements on the same date, which the
                // running balance depends on.
                var rows = context.cashBoxMovements
                    .Where(km => km.KasaId == _kasaId)
                    .GroupJoin(
                        firms,
                        km => km.FirmId,
                        f => f.ID,
                        (km, firmGroup) => new { km, firmGroup })
                    .SelectMany(
                        x => x.firmGroup.DefaultIfEmpty(),
                        (x, firm) => new
                        {
                            x.km.ID,
                            x.km.MovementDate,
                            x.km.MovementType,
                            x.km.Amount,
                            x.km.Description,
                            FirmName = firm != null ? firm.Definition : string.Empty
                        })
                    .OrderBy(x => x.MovementDate)
                    .ThenBy(x => x.ID)
                    .ToList();

                var result = new List<KasaMovementRow>();
                // The running balance starts from the opening balance and accumulates each
                // movement's signed amount in list order.
                var runningBalance = openingBalance;

                // A synthetic first row carries the opening balance. A positive value shows as
                // inflow and a negative one as outflow, so an opening balance of -200 appears as
                // Outflow 200 with a balance of - 200.00. Its date is DateTime.MinValue.
                result.Add(new KasaMovementRow
                {
                    MovementDate = DateTime.MinValue,
                    MovementType = LanguageManager.T("Form.KasaHareket.Opening"),
                    DocumentNo = LanguageManager.T("Form.KasaHareket.Opening").ToUpperInvariant(),
                    FirmName = string.Empty,
                    Description = LanguageManager.T("Form.KasaHareket.OpeningBalance"),
                    Inflow = openingBalance > 0 ? openingBalance : 0m,
                    Outflow = openingBalance < 0 ? Math.Abs(openingBalance) : 0m,
                    RunningBalance = runningBalance,
                    RunningBalanceDisplay = FormatBalance(runningBalance)
                });

                foreach (var row in rows)
                {
                    // Example: with an opening balance of 100, a type 1 movement of 50 gives a
                    // balance of 150, and a following type 2 movement of 30 gives 120.
                    var signedAmount = GetSignedAmount(row.MovementType, row.Amount);
                    runningBalance += signedAmount;

                    result.Add(new KasaMovementRow
                    {
                        MovementDate = row.MovementDate,
                        MovementType = row.MovementType == 1 ? LanguageManager.T("Form.BankaFis.Collection") : LanguageManager.T("Form.BankaFis.Payment"),
                        DocumentNo = "KASA",
                        FirmName = row.FirmName,
                        Description = row.Description,
                        Inflow = signedAmount > 0 ? signedAmount : 0m,
                        Outflow = signedAmount < 0 ? Math.Abs(signedAmount) : 0m,
                        RunningBalance = runningBalance,
                        RunningBalanceDisplay = FormatBalance(runningBalance)
                    });
                }

                // Binding a new list each time replaces any earlier data source.
                gridControlMovements.DataSource = new BindingList<KasaMovementRow>(result);
            }
        }

        private void ConfigureGrid()
        {
            gridViewMovements.Columns.Clear();
            gridViewMovements.OptionsBehavior.Editable = false;
            gridViewMovements.OptionsBehavior.ReadOnly = true;
            gridViewMovements.OptionsView.ShowGroupPanel = false;
            gridViewMovements.OptionsView.ShowIndicator = false;
            gridViewMovements.OptionsView.ColumnAutoWidth = false;
            gridViewMovements.OptionsView.ShowAutoFilterRow = true;

            var dateColumn = gridViewMovements.Columns.AddVisible("MovementDate", LanguageManager.T("Common.Date"));
            dateColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            dateColumn.DisplayFormat.FormatString = "dd.MM.yyyy";
            dateColumn.Width = 95;

            gridViewMovements.Columns.AddVisible("MovementType", LanguageManager.T("Common.Type")).Width = 120;
            gridViewMovements.Columns.AddVisible("DocumentNo", LanguageManager.T("Form.CariHareketRapor.DocumentNo")).Width = 90;
            gridViewMovements.Columns.AddVisible("FirmName", LanguageManager.T("Form.CariHesap.ListTitle")).Width = 200;
            gridViewMovements.Columns.AddVisible("Description", LanguageManager.T("Common.Description")).Width = 220;

            var inflowColumn = gridViewMovements.Columns.AddVisible("Inflow", LanguageManager.T("Form.KasaHareket.Inflow"));
            inflowColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            inflowColumn.DisplayFormat.FormatString = "N2";
            inflowColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            inflowColumn.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            inflowColumn.Width = 110;

            var outflowColumn = gridViewMovements.Columns.AddVisible("Outflow", LanguageManager.T("Form.KasaHareket.Outflow"));
            outflowColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            outflowColumn.DisplayFormat.FormatString = "N2";
            outflowColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            outflowColumn.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            outflowColumn.Width = 110;

            // The column is bound to the preformatted string, so its filter and sort work on text.
            // The numeric RunningBalance stays on the row only for colouring.
            var balanceColumn = gridViewMovements.Columns.AddVisible("RunningBalanceDisplay", LanguageManager.T("Common.Balance"));
            balanceColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            balanceColumn.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            balanceColumn.Width = 130;

            // Removing the handler before adding it keeps a single subscription if ConfigureGrid
            // runs more than once.
            gridViewMovements.RowCellStyle -= GridViewMovements_RowCellStyle;
            gridViewMovements.RowCellStyle += GridViewMovements_RowCellStyle;
        }

        /// <summary>
        /// Styles only the balance cells. The numeric balance is read from the bound row: positive
        /// balances are bold green, negative ones bold red, and zero keeps the default look.
        /// </summary>
        private void GridViewMovements_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            if (e.Column == null || e.Column.FieldName != "RunningBalanceDisplay")
            {
                return;
            }

            var row = gridViewMovements.GetRow(e.RowHandle) as KasaMovementRow;
            if (row == null)
            {
                return;
            }

            if (row.RunningBalance > 0)
            {
                e.Appearance.ForeColor = Color.SeaGreen;
                e.Appearance.Font = new Font("Tahoma", 8.5F, FontStyle.Bold);
            }
            else if (row.RunningBalance < 0)
            {
                e.Appearance.ForeColor = Color.Firebrick;
                e.Appearance.Font = new Font("Tahoma", 8.5F, FontStyle.Bold);
            }
        }

        /// <summary>
        /// Returns the amount as-is for type 1 and negated for type 2. Any other type, or a zero
        /// amount, contributes nothing to the balance.
        /// </summary>
        private static decimal GetSignedAmount(int movementType, decimal amount)
        {
            if (amount == 0)
            {
                return 0;
            }

            return movementType == 1 ? amount : movementType == 2 ? -amount : 0;
        }

        /// <summary>
        /// Zero returns the fixed text "0,00". Any other value is written as a sign, a space and
        /// the absolute value in N2 under the current culture. For example, -1234.5 becomes "-
        /// 1,234.50" under a culture that groups with commas and uses a dot for decimals.
        /// </summary>
        private static string FormatBalance(decimal balance)
        {
            if (balance == 0)
            {
                return "0,00";
            }

            var abs = Math.Abs(balance).ToString("N2");
            return (balance > 0 ? "+" : "-") + " " + abs;
        }

        /// <summary>
        /// Flat row that the grid binds to. It holds the localized type text and the split
        /// inflow/outflow, plus the balance both as a number and as the display string.
        /// </summary>
        private class KasaMovementRow
        {
            public DateTime MovementDate { get; set; }
            public string MovementType { get; set; }
            public string DocumentNo { get; set; }
            public string FirmName { get; set; }
            public string Description { get; set; }
            public decimal Inflow { get; set; }
            public decimal Outflow { get; set; }
            public decimal RunningBalance { get; set; }
            public string RunningBalanceDisplay { get; set; }
        }
    }
}
