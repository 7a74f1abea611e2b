/*
 * Lists the cash box slips of the active company in a grid and lets the user add, edit or delete
 * them. LoadData joins each movement to its cash box and optional firm, limits the cash boxes to
 * the user's allowed branches, and binds the flat KasaFisRow list to the grid;
 * ConfigureGridColumns then fixes which columns show and how. The base list's own New button is
 * hidden and replaced by a dropdown that opens the collection/payment dialog or one of two
 * transfer dialogs. Every dialog that closes with OK triggers RefreshData, and deleting a slip
 * also removes its invoice payment links and recalculates those invoices afterwards.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows.Forms;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;
using WelroRex.Services;

namespace WelroRex
{
    /// <summary>
    /// Kasa Fişleri (CashBoxMovement) listeleme formu.
    /// </summary>
    public class KasaFisListForm : BaseListForm
    {
        /// <summary>
        /// Ties this list to the KasaSlips permission value exposed to the base form.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.KasaSlips;

        /// <summary>
        /// Flat row bound to the grid; each property name matches a column name used in
        /// ConfigureGridColumns, so renaming one breaks the lookup there.
        /// </summary>
        private class KasaFisRow
        {
            public int ID { get; set; }
            public string SlipNumber { get; set; }
            public int KasaId { get; set; }
            public string KasaName { get; set; }
            public DateTime MovementDate { get; set; }
            /// <summary>
            /// Raw type value: the menu passes 1 for a collection and 2 for a payment, and LoadData
            /// treats 2 as payment and anything else as collection.
            /// </summary>
            public int MovementType { get; set; }
            public string MovementTypeText { get; set; }
            /// <summary>
            /// Null when the movement has no matching firm, because of the left join in LoadData.
            /// </summary>
            public string FirmName { get; set; }
            public decimal Amount { get; set; }
            public string Description { get; set; }
        }

        private ContextMenuStrip _newMovementMenu;
        private SimpleButton _btnNewMovement;
        private System.ComponentModel.IContainer components;

        public KasaFisListForm()
        {
            InitializeComponent();

            // The grid is built in code rather than in InitializeComponent and handed to the base
            // through SetGridControl.
            GridControl gridControl = new GridControl();
            var gridView = new DevExpress.XtraGrid.Views.Grid.GridView(gridControl);
            gridControl.Dock = DockStyle.Fill;
            gridControl.MainView = gridView;
            this.Controls.Add(gridControl);
            SetGridControl(gridControl, gridView);
            // Moving the grid to z-order index 0 makes WinForms dock it last, so its Fill takes
            // only the space left after the toolbar and other docked controls.
            this.Controls.SetChildIndex(gridControl, 0);

            FormTitle = LanguageManager.T("Form.KasaFis.ListTitle");
            ShowAutoFilterRow = true;
            MultiSelect = false;
            ShowToolbar = true;

            // The base New button stays hidden; the dropdown button added below takes its place.
            ShowNewButton = false;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;

            // Yeni fiş butonu: dropdown menu (tahsilat, ödeme ve transfer türleri).
            AddNewMovementButton();
        }

        private void AddNewMovementButton()
        {
            _newMovementMenu = new ContextMenuStrip();
            // All four items share this font and size; each item then sets its own bold font and
            // colour.
            _newMovementMenu.Font = new System.Drawing.Font("Tahoma", 9.5f);

            // Tahsilat
            var menuTahsilat = new ToolStripMenuItem("  " + LanguageManager.T("Form.Kasa.MakeCollection"));
            menuTahsilat.Font = new System.Drawing.Font("Tahoma", 9.5f, System.Drawing.FontStyle.Bold);
            menuTahsilat.ForeColor = System.Drawing.Color.FromArgb(46, 125, 50);
            var icon1 = MenuIcons.GetColored("FilePlus", "#2E7D32");
            // If no icon is found the item just shows without an image; the SVG is rendered to an
            // 18x18 bitmap because a ToolStripMenuItem takes a bitmap image.
            if (icon1 != null) { var b = new DevExpress.Utils.Svg.SvgBitmap(icon1); menuTahsilat.Image = b.Render(new System.Drawing.Size(18, 18)); }
            menuTahsilat.Click += (s, args) =>
            {
                // Type 1 is the collection movement.
                OpenNewMovement(1);
            };
            _newMovementMenu.Items.Add(menuTahsilat);

            // Ödeme
            var menuOdeme = new ToolStripMenuItem("  " + LanguageManager.T("Form.Kasa.MakePayment"));
            menuOdeme.Font = new System.Drawing.Font("Tahoma", 9.5f, System.Drawing.FontStyle.Bold);
            menuOdeme.ForeColor = System.Drawing.Color.FromArgb(211, 47, 47);
            var icon2 = MenuIcons.GetColored("FilePlus", "#D32F2F");
            if (icon2 != null) { var b = new DevExpress.Utils.Svg.SvgBitmap(icon2); menuOdeme.Image = b.Render(new System.Drawing.Size(18, 18)); }
            menuOdeme.Click += (s, args) =>
            {
                // Type 2 is the payment movement, the only value LoadData labels as payment.
                OpenNewMovement(2);
            };
            _newMovementMenu.Items.Add(menuOdeme);

            // Transferler (Kasa -> Banka, Kasa -> Kasa)
            var menuCashToBank = new ToolStripMenuItem("  " + LanguageManager.T("Form.AccountTransfer.CashToBank"));
            menuCashToBank.Font = new System.Drawing.Font("Tahoma", 9.5f, System.Drawing.FontStyle.Bold);
            menuCashToBank.ForeColor = System.Drawing.Color.FromArgb(21, 101, 192);
            var iconTransfer = MenuIcons.GetColored("FilePlus", "#1565C0");
            if (iconTransfer != null) { var b = new DevExpress.Utils.Svg.SvgBitmap(iconTransfer); menuCashToBank.Image = b.Render(new System.Drawing.Size(18, 18)); }
            menuCashToBank.Click += (s, args) =>
            {
                // Opens the transfer dialog with argument 0, the cash-to-bank case.
                OpenCashToBank();
            };
            _newMovementMenu.Items.Add(menuCashToBank);

            var menuCashToCash = new ToolStripMenuItem("  " + LanguageManager.T("Form.AccountTransfer.CashToCash"));
            menuCashToCash.Font = new System.Drawing.Font("Tahoma", 9.5f, System.Drawing.FontStyle.Bold);
            menuCashToCash.ForeColor = System.Drawing.Color.FromArgb(142, 68, 173);
            var iconCash = MenuIcons.GetColored("FilePlus", "#8E44AD");
            if (iconCash != null) { var b = new DevExpress.Utils.Svg.SvgBitmap(iconCash); menuCashToCash.Image = b.Render(new System.Drawing.Size(18, 18)); }
            menuCashToCash.Click += (s, args) =>
            {
                // Opens the same transfer dialog with argument 3, the cash-to-cash case.
                OpenCashToCash();
            };
            _newMovementMenu.Items.Add(menuCashToCash);

            _btnNewMovement = new SimpleButton();
            _btnNewMovement.Text = "+ " + LanguageManager.T("Form.KasaFis.NewSlip") + "  ▼";
            _btnNewMovement.Name = "btnNewMovement";
            _btnNewMovement.Size = new System.Drawing.Size(160, 34);
            _btnNewMovement.Appearance.Font = new System.Drawing.Font("Tahoma", 9.5f, System.Drawing.FontStyle.Bold);
            _btnNewMovement.Appearance.Options.UseFont = true;
            _btnNewMovement.Appearance.BackColor = System.Drawing.Color.FromArgb(41, 128, 185);
            _btnNewMovement.Appearance.ForeColor = System.Drawing.Color.White;
            _btnNewMovement.Appearance.Options.UseBackColor = true;
            _btnNewMovement.Appearance.Options.UseForeColor = true;
            _btnNewMovement.ImageOptions.SvgImageSize = new System.Drawing.Size(16, 16);
            var icon3 = MenuIcons.GetColored("FilePlus", "#FFFFFF");
            if (icon3 != null) _btnNewMovement.ImageOptions.SvgImage = icon3;
            _btnNewMovement.Click += (s, args) =>
            {
                // The menu opens at (0, Height) relative to the button, so it drops down just
                // under its left edge.
                _newMovementMenu.Show(_btnNewMovement, new System.Drawing.Point(0, _btnNewMovement.Height));
            };
            toolbarPanel.Controls.Add(_btnNewMovement);
            // The button is added both to the toolbar panel and to the base's priority control
            // list.
            PriorityToolbarControls.Add(_btnNewMovement);
        }

        /// <summary>Kasa secimi yap, KasaTahsilatOdemeForm modal ac.</summary>
        private void OpenNewMovement(int movementType)
        {
            // Chooses which cash box the new slip belongs to, then opens the dialog for it.
            int? kasaId = null;
            string kasaName = null;

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Only active cash boxes of the active company are offered.
                var q = context.cashBoxes.Where(k => k.Status == true && k.CompanyId == MainForm.ActiveCompanyId);
                var scope = MainForm.ActiveDataScope;
                // Users without full access see only cash boxes in their allowed branches, plus
                // those with no branch at all.
                if (scope != null && !scope.HasFullAccess && scope.AllowedBranchIds != null)
                {
                    var allowedIds = scope.AllowedBranchIds;
                    q = q.Where(k => k.BranchId == null || allowedIds.Contains(k.BranchId.Value));
                }

                var kasalar = q.OrderBy(k => k.KasaName).ToList();

                // With no cash box at all there is nothing to post to, so the user is warned and
                // no dialog opens.
                if (kasalar.Count == 0)
                {
                    ShowWarning(LanguageManager.T("Validation.NoKasaDefined"));
                    return;
                }

                // One cash box is picked directly. With several, the box of the selected grid row
                // is used, and if no row is selected the first box by name is taken.
                if (kasalar.Count == 1)
                {
                    kasaId = kasalar[0].ID;
                    kasaName = kasalar[0].KasaName;
                }
                else
                {
                    var selected = GetSelectedRecord<KasaFisRow>();
                    if (selected != null)
                    {
                        kasaId = selected.KasaId;
                        kasaName = selected.KasaName;
                    }
                    else
                    {
                        kasaId = kasalar[0].ID;
                        kasaName = kasalar[0].KasaName;
                    }
                }
            }

            if (!kasaId.HasValue) return;

            // The dialog gets the cash box id, its name and the movement type from the menu.
            using (var form = new KasaTahsilatOdemeForm(kasaId.Value, kasaName, movementType))
            {
                form.StartPosition = FormStartPosition.CenterParent;
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        private void OpenCashToBank()
        {
            using (var form = new AccountTransferForm(0))
            {
                form.StartPosition = FormStartPosition.CenterParent;
                if (form.ShowDialog(this) == DialogResult.OK)
                    RefreshData();
            }
        }

        private void OpenCashToCash()
        {
            using (var form = new AccountTransferForm(3))
            {
                form.StartPosition = FormStartPosition.CenterParent;
                if (form.ShowDialog(this) == DialogResult.OK)
                    RefreshData();
            }
        }

        protected override void LoadData()
        {
            // Schema check for the active connection runs before any query against the tables
            // below.
            KasaProcessForm.EnsureSchemaForActiveConnection();

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Unlike OpenNewMovement, this query has no Status filter, so movements of
                // inactive cash boxes still appear.
                var kasaQuery = context.cashBoxes.Where(k => k.CompanyId == MainForm.ActiveCompanyId);
                var scope = MainForm.ActiveDataScope;
                if (scope != null && !scope.HasFullAccess && scope.AllowedBranchIds != null)
                {
                    // Same branch rule as in OpenNewMovement: allowed branches plus cash boxes
                    // with no branch.
                    var allowedIds = scope.AllowedBranchIds.ToList();
                    kasaQuery = kasaQuery.Where(k => k.BranchId == null || allowedIds.Contains(k.BranchId.Value));
                }

                // Inner join on the filtered cash boxes drops movements of other companies and
                // disallowed branches; the firm join is a left join, so movements with no firm
                // keep a null FirmName.
                var rows = (from m in context.cashBoxMovements
                            join k in kasaQuery on m.KasaId equals k.ID
                            join f in context.firms on m.FirmId equals f.ID into fj
                            from f in fj.DefaultIfEmpty()
                            orderby m.MovementDate descending, m.ID descending
                            select new KasaFisRow
                            {
                                ID = m.ID,
                                SlipNumber = m.SlipNumber,
                                KasaId = m.KasaId,
                                KasaName = k.KasaName,
                                MovementDate = m.MovementDate,
                                MovementType = m.MovementType,
                                FirmName = f != null ? f.Definition : null,
                                Amount = m.Amount,
                                Description = m.Description
                            }).ToList();

                // The type label is set in memory after ToList, because Entity Framework cannot
                // translate the LanguageManager call into SQL.
                foreach (var row in rows)
                {
                    row.MovementTypeText = row.MovementType == 2
                        ? LanguageManager.T("Form.KasaFis.Payment")
                        : LanguageManager.T("Form.KasaFis.Collection");
                }

                // Wrapped in a BindingList so the grid binds to a list it can track for changes.
                mainGridControl.DataSource = new System.ComponentModel.BindingList<KasaFisRow>(rows);
            }
        }

        protected override void ConfigureGridColumns()
        {
            // Base setup runs first; the columns below are added after it.
            base.ConfigureGridColumns();

            if (mainGridView == null) return;

            mainGridView.Columns.AddVisible("ID", "ID");
            mainGridView.Columns.AddVisible("SlipNumber", LanguageManager.T("Form.KasaFis.SlipNumber"));
            mainGridView.Columns.AddVisible("KasaName", LanguageManager.T("Form.KasaFis.Kasa"));
            mainGridView.Columns.AddVisible("MovementDate", LanguageManager.T("Form.KasaFis.Date"));
            mainGridView.Columns.AddVisible("MovementTypeText", LanguageManager.T("Form.KasaFis.Type"));
            mainGridView.Columns.AddVisible("FirmName", LanguageManager.T("Form.KasaFis.FirmName"));
            mainGridView.Columns.AddVisible("Amount", LanguageManager.T("Form.KasaFis.Amount"));
            mainGridView.Columns.AddVisible("Description", LanguageManager.T("Form.KasaFis.Description"));

            // Tum kolonlari gizle, sadece listedekileri sirayla goster.
            string[] visibleCols = new[] { "SlipNumber", "KasaName", "MovementDate", "MovementTypeText", "FirmName", "Amount", "Description" };
            // All columns are hidden first, then only the names in visibleCols are shown again in
            // that order, so visible order follows the array and not the order columns were added.
            foreach (DevExpress.XtraGrid.Columns.GridColumn col in mainGridView.Columns)
                col.Visible = false;
            int idx = 0;
            foreach (var name in visibleCols)
            {
                var col = mainGridView.Columns[name];
                // A name with no matching column is skipped without using up an index, so the
                // remaining columns stay numbered 0, 1, 2 and so on.
                if (col != null) { col.Visible = true; col.VisibleIndex = idx++; }
            }

            // Ham ID gizli kalsin (DB referansi olarak lazim).
            var idCol = mainGridView.Columns["ID"];
            // ID is not in visibleCols, so it stays hidden, but the value stays in the row for
            // edit and delete.
            if (idCol != null) idCol.Visible = false;

            var mdCol = mainGridView.Columns["MovementDate"];
            if (mdCol != null)
            {
                mdCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                // Shows dates as day.month.year, for example 05.03.2024, with no time part.
                mdCol.DisplayFormat.FormatString = "dd.MM.yyyy";
                mdCol.Width = 100;
            }

            var amtCol = mainGridView.Columns["Amount"];
            if (amtCol != null)
            {
                // N2 gives two decimals with group separators, for example 1234.5 shows as
                // 1,234.50 in an English culture; cell and header are right-aligned.
                amtCol.DisplayFormat.FormatString = "N2";
                amtCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                amtCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
                amtCol.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            }
        }

        protected override void OnEditRecord()
        {
            // Edit works on the single selected row; with none selected the user is warned.
            var selected = GetSelectedRecord<KasaFisRow>();
            if (selected == null)
            {
                ShowWarning(LanguageManager.T("BaseList.SelectEditRecord"));
                return;
            }

            // This constructor takes the slip ID as well, unlike the one used for a new slip, so
            // the dialog opens that existing movement.
            using (var form = new KasaTahsilatOdemeForm(selected.ID, selected.KasaId, selected.KasaName, selected.MovementType))
            {
                form.StartPosition = FormStartPosition.CenterParent;
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        protected override void OnDeleteRecord()
        {
            var selected = GetSelectedRecord<KasaFisRow>();
            if (selected == null)
            {
                ShowWarning(LanguageManager.T("BaseList.SelectDeleteRecord"));
                return;
            }

            // Nothing is deleted unless the user confirms; the message shows the slip ID.
            if (!BravatixMessageBox.AskDelete(LanguageManager.T("Form.KasaFis.DeleteConfirm", selected.ID), null))
                return;

            // Work runs inside TryExecute with a delete error message; if anything throws, the
            // info message and refresh below are skipped.
            TryExecute(() =>
            {
                // Bagli InvoicePayment kayitlari varsa dealloc yap - fatura bakiyesi geri acilsin.
                var paymentService = new InvoicePaymentService(MainForm.ConnectionString);
                List<int> invoiceIds;
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                using (var tx = context.Database.BeginTransaction())
                {
                    // The record is read again by ID; if another user has already deleted it, the
                    // lambda returns before Commit, so the transaction ends without changes.
                    var existing = context.cashBoxMovements.Find(selected.ID);
                    if (existing == null)
                    {
                        ShowWarning(LanguageManager.T("Common.RecordNotFound"));
                        return;
                    }
                    // Invoice payment links point to this slip through source type CashBox and the
                    // movement ID.
                    var paymentLinks = context.invoicePayments
                        .Where(p => p.SourceType == PaymentSourceType.CashBox && p.SourceId == selected.ID).ToList();
                    // Invoice IDs are kept before the links are removed; Distinct means an invoice
                    // paid twice from this slip, say two links to invoice 7, is recalculated only
                    // once.
                    invoiceIds = paymentLinks.Select(p => p.InvoiceId).Distinct().ToList();
                    context.invoicePayments.RemoveRange(paymentLinks);
                    context.cashBoxMovements.Remove(existing);
                    // Links and movement are saved in one transaction, so either both go or
                    // neither does.
                    context.SaveChanges();
                    tx.Commit();
                }
                // Recalculation runs after the commit and outside the transaction, through the
                // service's own connection string, so it sees the links already gone.
                foreach (var invoiceId in invoiceIds)
                {
                    paymentService.RecalculatePaymentStatus(invoiceId);
                }

                ShowInfo(LanguageManager.T("Common.RecordDeleted"));
                RefreshData();
            }, LanguageManager.T("Form.KasaFis.DeleteError"));
        }

        /// <summary>
        /// Disposes the designer container when present, then lets the base form dispose the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets only the base size, name and caption; the grid and the toolbar button are built in
        /// the constructor.
        /// </summary>
        protected void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.ClientSize = new System.Drawing.Size(1073, 568);
            this.Name = "KasaFisListForm";
            this.Text = "Kasa Fişleri";
            this.ResumeLayout(false);
        }
    }
}
