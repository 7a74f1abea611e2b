/*
 * Lists invoices for the active company in a server-mode grid, optionally limited to a set of
 * invoice types, a date window and the user's allowed warehouses. LoadData builds a filtered query
 * on the context held in _listContext. That context lives until the next load or until the form
 * closes, because the grid keeps querying through it. Edit, delete, print and e-invoice queueing
 * act on the grid's focused or checked rows and usually reload afterwards. Per-type creation goes
 * through a dropdown menu built from the type filter, and a context-menu item opens
 * EmanetKabulProcessForm for a Satis invoice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Data.Linq;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Data;
using WelroRex.Localization;
using WelroRex.Data.ViewModels;
using WelroRex.Security;
using WelroRex.Business.Services;

namespace WelroRex.Forms
{
    /// <summary>
    /// The base list form supplies the toolbar panel, the standard buttons, the cgi context menu
    /// and the grid registered through SetGridControl. This class supplies the data query, the
    /// column setup and the record actions.
    /// </summary>
    public class InvoiceListForm : BaseListForm
    {
        /// <summary>
        /// Context behind the server-mode grid source. It must outlive LoadData because the grid
        /// runs its paging, sorting and filtering queries through it later. LoadData replaces it
        /// and FormClosing disposes it.
        /// </summary>
        private SuiteDbContext _listContext;

        private bool _showAllData = false;
        private SimpleButton _btnShowAll;
        private ComboBoxEdit _cmbYear;
        /// <summary>
        /// Null or empty means every invoice type is listed. When set, the first entry decides the
        /// title, and every entry becomes an item in the new-transaction menu.
        /// </summary>
        private List<InvoiceType> _typeFilter;
        private ToolStripMenuItem _menuEmanetKabul;
        /// <summary>
        /// Created only when a type filter exists, hence nullable along with its menu.
        /// </summary>
        private SimpleButton? _btnNewTransaction;
        private ContextMenuStrip? _newTransactionMenu;

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private SimpleButton btnSendToEInvoiceSystem;

        /// <summary>
        /// Names the Invoices permission as this form's module for the base list form.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.Invoices;

        /// <summary>
        /// No type filter, so all invoice types are listed.
        /// </summary>
        public InvoiceListForm() : this(null) { }

        /// <summary>
        /// The sequence is copied into a private list, so later changes to the caller's collection
        /// do not alter the query. It must be stored before GetListTitle and
        /// AddNewTransactionButton run below, because both read it.
        /// </summary>
        public InvoiceListForm(IEnumerable<InvoiceType> typeFilter)
        {
            if (typeFilter != null)
            {
                _typeFilter = new List<InvoiceType>(typeFilter);
            }

            // Designer controls must exist before the grid is registered with the base and before
            // the toolbar panel gets more controls.
            InitializeComponent();
            SetGridControl(gridControl1, gridView1);

            FormTitle = GetListTitle();
            ShowAutoFilterRow = true;
            MultiSelect = true;

            ShowToolbar = true;
            ShowNewButton = false; // The per-type new transaction button is used instead
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = true;

            // Adds the per-type dropdown button only when a type filter is present.
            AddNewTransactionButton();

            _cmbYear = new ComboBoxEdit
            {
                Name = "cmbYear",
                Size = new System.Drawing.Size(130, 22),
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            _cmbYear.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;

            // Entries in order are "Son 90 Gün", "Bu Yıl", each earlier year down to 2020, then
            // "Tüm Kayıtlar". LoadData matches these exact strings. For a current year Y the
            // numeric entries run Y-1, Y-2 and so on down to 2020, because "Bu Yıl" covers the
            // current year.
            _cmbYear.Properties.Items.Add("Son 90 Gün");
            _cmbYear.Properties.Items.Add("Bu Yıl");
            int currentYear = DateTime.Today.Year;
            for (int y = currentYear - 1; y >= 2020; y--)
            {
                _cmbYear.Properties.Items.Add(y.ToString());
            }
            _cmbYear.Properties.Items.Add("Tüm Kayıtlar");
            // Index 0 makes the 90-day window the initial filter.
            _cmbYear.SelectedIndex = 0;

            // Every change of selection reloads the grid with the new date window.
            _cmbYear.SelectedIndexChanged += (s, e) =>
            {
                _showAllData = _cmbYear.SelectedItem?.ToString() == "Tüm Kayıtlar";
                LoadData();
            };

            toolbarPanel.Controls.Add(_cmbYear);

            // Keeps the combo right-aligned, 8 pixels from the toolbar's right edge and 16 from
            // its top, on every layout pass. With a 1000-pixel-wide toolbar and the 130-pixel
            // combo, it sits at x = 862.
            toolbarPanel.Layout += (s, e) =>
            {
                if (_cmbYear != null)
                {
                    _cmbYear.Location = new System.Drawing.Point(toolbarPanel.ClientSize.Width - _cmbYear.Width - 8, 16);
                }
            };

            // Closing disposes the list context that the grid source depends on.
            this.FormClosing += InvoiceListForm_FormClosing;

            InitConsignmentContextMenu();
        }

        /// <summary>
        /// Appends a separator and the Emanet Kabul item to the base context menu cgi. The item is
        /// visible only while the chosen row is a Satis invoice.
        /// </summary>
        private void InitConsignmentContextMenu()
        {
            _menuEmanetKabul = new ToolStripMenuItem("Emanet Kabul Fişi Oluştur");
            _menuEmanetKabul.ForeColor = System.Drawing.Color.FromArgb(46, 125, 50);
            _menuEmanetKabul.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            _menuEmanetKabul.Click += (s, e) => OpenEmanetKabulFromInvoice();

            cgi.Items.Add(new ToolStripSeparator());
            cgi.Items.Add(_menuEmanetKabul);

            // Visibility is recomputed on each opening, using the same single-checked-or-focused
            // rule the click handler uses.
            cgi.Opening += (s, e) =>
            {
                var inv = GetFocusedOrSelectedInvoice();
                _menuEmanetKabul.Visible = inv != null && inv.InvoiceType == InvoiceType.Satis;
            };
        }

        /// <summary>
        /// Opens EmanetKabulProcessForm for the chosen invoice by ID, with 0 as its first argument.
        /// The list is reloaded only when that dialog returns OK.
        /// </summary>
        private void OpenEmanetKabulFromInvoice()
        {
            var inv = GetFocusedOrSelectedInvoice();
            // The type rule is checked here as well, so a non-Satis or missing row gets a warning
            // whatever the menu showed.
            if (inv == null || inv.InvoiceType != InvoiceType.Satis)
            {
                BravatixMessageBox.ShowWarning("Emanet kabul fişi sadece Satış Faturası için oluşturulabilir.");
                return;
            }

            using var frm = new EmanetKabulProcessForm(0, invoiceId: inv.ID);
            if (frm.ShowDialog(this) == DialogResult.OK)
            {
                LoadData();
            }
        }

        /// <summary>
        /// Picks the invoice a single-row action applies to. If exactly one row is checked, that
        /// row wins; otherwise the focused row is used. With three rows checked, for example, the
        /// focused row is returned even if it is not among them. Returns null when the view is not
        /// a GridView or nothing is focused.
        /// </summary>
        private InvoiceListViewModel? GetFocusedOrSelectedInvoice()
        {
            var view = mainGridControl.MainView as GridView;
            if (view == null) return null;

            var selected = GetSelectedInvoices();
            if (selected.Count == 1)
                return selected[0];

            // Negative handles are not data rows, so nothing is returned for them.
            if (view.FocusedRowHandle >= 0)
                return view.GetRow(view.FocusedRowHandle) as InvoiceListViewModel;

            return null;
        }

        /// <summary>
        /// The title and the e-invoice button caption follow the current language; the title also
        /// depends on the type filter.
        /// </summary>
        protected override void ApplyLocalization()
        {
            base.ApplyLocalization();
            this.Text = GetListTitle();
            btnSendToEInvoiceSystem.Text = LanguageManager.T("Form.Invoice.SendToEInvoice");
        }

        /// <summary>
        /// Rebuilds the grid source. The query is only composed here and runs later, whenever the
        /// grid pages or sorts. For that reason every filter value is captured in a local at load
        /// time.
        /// </summary>
        protected override void LoadData()
        {
            try
            {
                ShowLoading(LanguageManager.T("Form.Invoice.Loading"));

                Helpers.CompanySchema.EnsureBravatixTableNames(MainForm.ConnectionString);
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Returns 1 when either table name exists. A short-lived context does this
                    // probe, so the list context is not involved.
                    var tableExists = ctx.Database.SqlQuery<int>(@"
SELECT CASE
    WHEN EXISTS(SELECT 1 FROM sys.tables WHERE name = 'Bravatix_Invoices') THEN 1
    WHEN EXISTS(SELECT 1 FROM sys.tables WHERE name = 'invoices') THEN 1
    ELSE 0
END").FirstOrDefault() == 1;

                    // When neither table exists, shows the database name and every table whose
                    // name contains "invoice" (or "-" if none). It then returns without binding a
                    // new source.
                    if (!tableExists)
                    {
                        string dbn = ctx.Database.SqlQuery<string>("SELECT DB_NAME()").FirstOrDefault();
                        var names = ctx.Database.SqlQuery<string>("SELECT name FROM sys.tables WHERE name LIKE '%invoice%'").ToList();
                        string tbls = names != null && names.Count > 0 ? string.Join(", ", names) : "-";
                        HideLoading();
                        System.Windows.Forms.MessageBox.Show(
                            LanguageManager.T("Form.Invoice.TablesNotFound") +
                            "\nDB: " + (dbn ?? "-") + 
                            "\nTables: " + tbls + 
                            "\n\n" + LanguageManager.T("Form.Invoice.CheckConnection"),
                            LanguageManager.T("MsgTitle.Warning"), System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Warning);
                        return;
                    }
                }

                // Replaces the context the grid source queries through; the new source is bound
                // near the end of this method.
                _listContext?.Dispose();
                _listContext = new SuiteDbContext(MainForm.ConnectionString);

                IQueryable<InvoiceListViewModel> query = _listContext.invoiceListViews;

                // Without an active company, no company condition is added.
                if (MainForm.ActiveCompanyId.HasValue)
                {
                    // Copied to a local so the deferred query keeps this load's company ID,
                    // instead of reading MainForm each time the grid runs it.
                    int activeCompanyId = MainForm.ActiveCompanyId.Value;
                    query = query.Where(x => x.CompanyId == activeCompanyId);
                }

                if (_typeFilter != null && _typeFilter.Count > 0)
                {
                    // The filter compares integer codes. A filter of Satis and SatisIade becomes a
                    // list of their two enum values, which is matched against InvoiceType cast to
                    // int.
                    var typeInts = _typeFilter.Select(t => (int)t).ToList();
                    query = query.Where(x => typeInts.Contains((int)x.InvoiceType));
                }

                // A missing combo or selection falls back to the 90-day window. "Tüm Kayıtlar" and
                // any text that does not parse as a year add no date condition.
                string _yearSelection = _cmbYear?.SelectedItem?.ToString() ?? "Son 90 Gün";
                if (_yearSelection == "Son 90 Gün")
                {
                    // Default: last 90 days
                    var cutoffDate = DateTime.Today.AddDays(-90);
                    // The cutoff is midnight 90 days before today, so rows from that day through
                    // today are included.
                    query = query.Where(x => x.InvoiceDate >= cutoffDate);
                }
                else if (_yearSelection == "Bu Yıl")
                {
                    // Show records taken in current calendar year (January 1 - Today)
                    var startOfYear = new DateTime(DateTime.Today.Year, 1, 1);
                    // Starts at midnight on 1 January of the current year, with no upper bound.
                    query = query.Where(x => x.InvoiceDate >= startOfYear);
                }
                else if (_yearSelection != "Tüm Kayıtlar" && int.TryParse(_yearSelection, out int selYear))
                {
                    // Show records taken in that specific year
                    var startDate = new DateTime(selYear, 1, 1);
                    // For a selected year N, the window runs from 1 January N 00:00:00 to 31
                    // December N 23:59:59, inclusive at both ends.
                    var endDate = new DateTime(selYear, 12, 31, 23, 59, 59);
                    query = query.Where(x => x.InvoiceDate >= startDate && x.InvoiceDate <= endDate);
                }

                var scope = MainForm.ActiveDataScope;
                // A null scope, or one with full access, leaves warehouses unfiltered.
                if (scope != null && !scope.HasFullAccess)
                {
                    var allowedWarehouses = scope.AllowedWarehouseIds.ToList();
                    // Rows with no warehouse always pass; other rows must be in the allowed list,
                    // which is captured as a list at load time.
                    query = query.Where(x => x.WarehouseId == null || allowedWarehouses.Contains(x.WarehouseId.Value));
                }

                // Server-mode source: the grid fetches only the rows it needs and uses ID as the
                // row key, so ID has to identify rows uniquely in the view.
                var dataSource = new LinqServerModeSource
                {
                    KeyExpression = "ID",
                    QueryableSource = query
                };

                // Server-mode fetches happen after this method returns, outside the try block
                // below, so their failures are reported through this event.
                dataSource.ExceptionThrown += (s, ex) =>
                {
                    System.Windows.Forms.MessageBox.Show("Veri yükleme hatası:\n" + ex.Exception.Message + "\n\nInner: " + ex.Exception.InnerException?.Message, LanguageManager.T("MsgTitle.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                };

                mainGridControl.DataSource = dataSource;

                this.Text = GetListTitle();

                HideLoading();
            }
            catch (Exception ex)
            {
                // Any failure while building the source hides the loading indicator and shows the
                // message with one level of inner exception.
                HideLoading();
                System.Windows.Forms.MessageBox.Show(LanguageManager.T("Common.ErrorLoadingData") + "\n" + ex.Message + "\n\nInner: " + ex.InnerException?.Message, LanguageManager.T("MsgTitle.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Releases the list context when the form closes and clears the field, so nothing refers
        /// to the disposed context.
        /// </summary>
        private void InvoiceListForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            _listContext?.Dispose();
            _listContext = null;
        }

        /// <summary>
        /// Sets up the view: checkbox multi-selection, display-text and colour handlers, captions,
        /// order, widths and formats. Each column is looked up by field name and skipped when the
        /// view lacks it. Any error is shown, and the rest of the setup is abandoned.
        /// </summary>
        protected override void ConfigureGridColumns()
        {
            try
            {
                if (!(mainGridControl.MainView is GridView view)) return;

                view.OptionsSelection.MultiSelect = true;
                // Checkbox selection is what GetSelectedRows reports for delete, e-invoice
                // queueing and the single-checked rule.
                view.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CheckBoxRowSelect;
                view.OptionsSelection.CheckBoxSelectorColumnWidth = 35;

                // Once attached, these handlers turn enum and status codes into localized text and
                // colours for every row the grid shows.
                view.CustomColumnDisplayText += MainGridView_CustomColumnDisplayText;
                view.RowCellStyle += MainGridView_RowCellStyle;

                var colID = view.Columns["ID"];
                if (colID != null) colID.Visible = false;

                var colInvoiceNumber = view.Columns["InvoiceNumber"];
                if (colInvoiceNumber != null)
                {
                    colInvoiceNumber.Caption = LanguageManager.T("Entity.Invoice.InvoiceNumber");
                    colInvoiceNumber.VisibleIndex = 0;
                    colInvoiceNumber.Width = 130;
                }

                var colDocumentNumber = view.Columns["DocumentNumber"];
                if (colDocumentNumber != null)
                {
                    colDocumentNumber.Caption = LanguageManager.T("Form.Document.DocumentNo");
                    colDocumentNumber.VisibleIndex = 1;
                    colDocumentNumber.Width = 120;
                }

                var colInvoiceDate = view.Columns["InvoiceDate"];
                if (colInvoiceDate != null)
                {
                    colInvoiceDate.Caption = LanguageManager.T("Entity.Invoice.InvoiceDate");
                    colInvoiceDate.VisibleIndex = 2;
                    colInvoiceDate.Width = 100;
                    colInvoiceDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                    // Dates are shown day first, separated by dots, with no time part.
                    colInvoiceDate.DisplayFormat.FormatString = "dd.MM.yyyy";
                }

                var colType = view.Columns["InvoiceType"];
                if (colType != null)
                {
                    colType.Caption = LanguageManager.T("Entity.Invoice.InvoiceType");
                    colType.VisibleIndex = 3;
                    colType.Width = 140;
                }

                var colFirmName = view.Columns["FirmName"];
                if (colFirmName != null)
                {
                    colFirmName.Caption = LanguageManager.T("Entity.Invoice.FirmName");
                    colFirmName.VisibleIndex = 4;
                    colFirmName.Width = 220;
                    colFirmName.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
                }

                var colWarehouseName = view.Columns["WarehouseName"];
                if (colWarehouseName != null)
                {
                    colWarehouseName.Caption = LanguageManager.T("Entity.Warehouse.Name");
                    colWarehouseName.VisibleIndex = 5;
                    colWarehouseName.Width = 170;
                    colWarehouseName.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
                }

                var colCurrencyName = view.Columns["CurrencyName"];
                if (colCurrencyName != null)
                {
                    colCurrencyName.Caption = LanguageManager.T("Common.Currency");
                    colCurrencyName.VisibleIndex = 6;
                    colCurrencyName.Width = 100;
                    colCurrencyName.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
                }

                var colAmount = view.Columns["TotalAmount"];
                if (colAmount != null)
                {
                    colAmount.Caption = LanguageManager.T("Common.Amount");
                    colAmount.VisibleIndex = 7;
                    colAmount.Width = 100;
                    colAmount.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                    // n2 shows two decimals with group separators, following the current culture.
                    colAmount.DisplayFormat.FormatString = "n2";
                    colAmount.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
                }

                var colVat = view.Columns["VatAmount"];
                if (colVat != null)
                {
                    colVat.Caption = LanguageManager.T("Entity.Invoice.VatAmount");
                    colVat.VisibleIndex = 8;
                    colVat.Width = 100;
                    colVat.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                    colVat.DisplayFormat.FormatString = "n2";
                    colVat.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
                }

                var colGrand = view.Columns["GrandTotal"];
                if (colGrand != null)
                {
                    colGrand.Caption = LanguageManager.T("Entity.Invoice.GrandTotal");
                    colGrand.VisibleIndex = 9;
                    colGrand.Width = 120;
                    colGrand.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                    colGrand.DisplayFormat.FormatString = "n2";
                    colGrand.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
                }

                var colPaymentStatus = view.Columns["PaymentStatus"];
                if (colPaymentStatus != null)
                {
                    colPaymentStatus.Caption = LanguageManager.T("Entity.Invoice.PaymentStatus");
                    colPaymentStatus.VisibleIndex = 10;
                    colPaymentStatus.Width = 110;
                    colPaymentStatus.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
                }

                var colPaidAmount = view.Columns["PaidAmount"];
                if (colPaidAmount != null)
                {
                    colPaidAmount.Caption = LanguageManager.T("Entity.Invoice.PaidAmount");
                    colPaidAmount.VisibleIndex = 11;
                    colPaidAmount.Width = 100;
                    colPaidAmount.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                    colPaidAmount.DisplayFormat.FormatString = "n2";
                    colPaidAmount.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
                }

                var colRemainingAmount = view.Columns["RemainingAmount"];
                if (colRemainingAmount != null)
                {
                    colRemainingAmount.Caption = LanguageManager.T("Entity.Invoice.RemainingAmount");
                    colRemainingAmount.VisibleIndex = 12;
                    colRemainingAmount.Width = 100;
                    colRemainingAmount.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                    colRemainingAmount.DisplayFormat.FormatString = "n2";
                    colRemainingAmount.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
                }

                var colStatus = view.Columns["Status"];
                if (colStatus != null)
                {
                    colStatus.Caption = LanguageManager.T("Common.Status");
                    colStatus.VisibleIndex = 13;
                    colStatus.Width = 70;
                    colStatus.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
                }

                var colEDocumentStatus = view.Columns["EDocumentStatus"];
                if (colEDocumentStatus != null)
                {
                    colEDocumentStatus.Caption = LanguageManager.T("Entity.Invoice.EDocumentStatus");
                    colEDocumentStatus.VisibleIndex = 13;
                    colEDocumentStatus.Width = 120;
                    colEDocumentStatus.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
                }

                var colEDocumentId = view.Columns["EDocumentId"];
                if (colEDocumentId != null)
                {
                    colEDocumentId.Caption = LanguageManager.T("Entity.Invoice.EDocumentId");
                    colEDocumentId.VisibleIndex = 14;
                    colEDocumentId.Width = 140;
                }

                // Listed columns are hidden; names the view does not have are ignored.
                var hiddenCols = new[] { "Description", "CreateDate", "CreatedBy", "UpdateDate", "UpdatedBy", "TotalAmount", "VatAmount", "CompanyId", "FirmId", "WarehouseId", "Currency", "SourceWaybillId" };
                foreach (var colName in hiddenCols)
                {
                    var col = view.Columns[colName];
                    if (col != null) col.Visible = false;
                }

                // Newest invoices come first; in server mode the sort is applied by the query.
                if (colInvoiceDate != null)
                    colInvoiceDate.SortOrder = DevExpress.Data.ColumnSortOrder.Descending;

                view.BestFitColumns();
            }
            catch (Exception ex)
            {
                WelroRex.Helpers.BravatixMessageBox.ShowError(LanguageManager.T("Common.ErrorDuringOperation") + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// Replaces raw values with localized text for four columns. Each value is unboxed
        /// according to its type: InvoiceType directly, PaymentStatus through int, and Status as
        /// bool.
        /// </summary>
        private void MainGridView_CustomColumnDisplayText(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventArgs e)
        {
            if (e.Column.FieldName == "InvoiceType" && e.Value != null)
            {
                InvoiceType it = (InvoiceType)e.Value;
                e.DisplayText = LanguageManager.GetEnumText(it);
            }
            if (e.Column.FieldName == "Status" && e.Value != null)
            {
                bool status = (bool)e.Value;
                e.DisplayText = status ? LanguageManager.T("Common.Active") : LanguageManager.T("Common.Passive");
            }
            if (e.Column.FieldName == "PaymentStatus" && e.Value != null)
            {
                // PaymentStatus arrives boxed as an int, so it is unboxed to int before the enum
                // cast.
                PaymentStatus ps = (PaymentStatus)(int)e.Value;
                e.DisplayText = LanguageManager.GetEnumText(ps);
            }
            if (e.Column.FieldName == "EDocumentStatus")
            {
                // Null, DBNull, an empty string and any non-string value all give a blank cell,
                // because the as-cast yields null for a non-string.
                if (e.Value == null || e.Value == DBNull.Value || string.IsNullOrEmpty(e.Value as string))
                {
                    e.DisplayText = "";
                    return;
                }
                string status = e.Value.ToString();
                switch (status)
                {
                    case "PENDING": e.DisplayText = LanguageManager.T("EDocument.Status.Pending"); break;
                    case "PROCESSING": e.DisplayText = LanguageManager.T("EDocument.Status.Processing"); break;
                    case "SENT": e.DisplayText = LanguageManager.T("EDocument.Status.Sent"); break;
                    case "RETRY": e.DisplayText = LanguageManager.T("EDocument.Status.Retry"); break;
                    case "FINAL_SUCCEED": e.DisplayText = LanguageManager.T("EDocument.Status.Succeed"); break;
                    case "FINAL_FAILED": e.DisplayText = LanguageManager.T("EDocument.Status.Failed"); break;
                    // Unknown codes are shown as stored.
                    default: e.DisplayText = status; break;
                }
            }
        }

        /// <summary>
        /// Colours only the PaymentStatus and EDocumentStatus cells; values outside the listed
        /// cases keep the default colour.
        /// </summary>
        private void MainGridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            if (!(sender is GridView view)) return;
            if (e.Column.FieldName == "PaymentStatus")
            {
                // The value is read through the view by row handle and unboxed through int, as in
                // the display-text handler.
                object val = view.GetRowCellValue(e.RowHandle, "PaymentStatus");
                if (val != null)
                {
                    PaymentStatus ps = (PaymentStatus)(int)val;
                    switch (ps)
                    {
                        case PaymentStatus.Paid:
                            e.Appearance.ForeColor = System.Drawing.Color.Green;
                            break;
                        case PaymentStatus.PartiallyPaid:
                            e.Appearance.ForeColor = System.Drawing.Color.DarkOrange;
                            break;
                        case PaymentStatus.Unpaid:
                            e.Appearance.ForeColor = System.Drawing.Color.Red;
                            break;
                    }
                }
            }
            else if (e.Column.FieldName == "EDocumentStatus")
            {
                string status = view.GetRowCellValue(e.RowHandle, "EDocumentStatus") as string;
                if (string.IsNullOrEmpty(status))
                    return;

                switch (status)
                {
                    case "FINAL_SUCCEED":
                        e.Appearance.ForeColor = System.Drawing.Color.Green;
                        break;
                    case "FINAL_FAILED":
                    case "RETRY":
                        // FINAL_FAILED is red and RETRY is orange-red; the three in-flight codes
                        // below share one blue.
                        e.Appearance.ForeColor = (status == "FINAL_FAILED") ? System.Drawing.Color.Red : System.Drawing.Color.OrangeRed;
                        break;
                    case "PENDING":
                    case "PROCESSING":
                    case "SENT":
                        e.Appearance.ForeColor = System.Drawing.Color.DodgerBlue;
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the invoice editor for a new invoice of the given type and refreshes only when it
        /// returns OK.
        /// </summary>
        private void OpenNewInvoice(InvoiceType invoiceType)
        {
            using var frm = new InvoiceProcessForm(invoiceType);
            if (frm.ShowDialog(this) == DialogResult.OK) RefreshData();
        }

        /// <summary>
        /// Only the first filter entry decides the title. If it is a sales type, the sales title is
        /// used; else if it is a purchase type, the purchase title; otherwise, and with no filter,
        /// the generic list title.
        /// </summary>
        private string GetListTitle()
        {
            if (_typeFilter != null && _typeFilter.Count > 0 && _typeFilter[0].IsSales())
                return LanguageManager.T("Menu.SatisFaturalari");
            if (_typeFilter != null && _typeFilter.Count > 0 && _typeFilter[0].IsPurchase())
                return LanguageManager.T("Menu.AlisFaturalari");
            return LanguageManager.T("Form.Invoice.ListTitle");
        }

        /// <summary>
        /// Builds the "+ Yeni İşlem" dropdown with one item per filtered type, in filter order.
        /// Without a filter, no menu or button is built.
        /// </summary>
        private void AddNewTransactionButton()
        {
            if (_typeFilter == null || _typeFilter.Count == 0) return;

            _newTransactionMenu = new ContextMenuStrip();
            _newTransactionMenu.Font = new System.Drawing.Font("Tahoma", 9.5f);

            // Menu text color and SVG icon color per invoice type
            var typeColors = new Dictionary<InvoiceType, (System.Drawing.Color color, string svgHex)>
            {
                { InvoiceType.Satis,            (System.Drawing.Color.FromArgb(46, 125, 50), "#2E7D32") },   // green
                { InvoiceType.SatisIade,              (System.Drawing.Color.FromArgb(211, 47, 47), "#D32F2F") },  // red
                { InvoiceType.Alis,         (System.Drawing.Color.FromArgb(21, 101, 192), "#1565C0") },  // blue
                { InvoiceType.AlisIade,           (System.Drawing.Color.FromArgb(230, 81, 0),  "#E65100") }    // orange
            };

            // Types missing from the colour table keep the default text colour and get no icon.
            foreach (var type in _typeFilter)
            {
                // Each item captures its own type, so a click opens the editor for that type.
                var itemType = type;
                var item = new ToolStripMenuItem("  " + LanguageManager.GetEnumText(itemType));
                item.Font = new System.Drawing.Font("Tahoma", 9.5f, System.Drawing.FontStyle.Bold);
                item.Click += (s, e) => OpenNewInvoice(itemType);
                
                // Apply tint and icon if defined
                if (typeColors.TryGetValue(itemType, out var colors))
                {
                    item.ForeColor = colors.color;
                    
                    // A null icon leaves the item text-only; otherwise the coloured SVG is
                    // rendered once into an 18×18 bitmap.
                    var svg = WelroRex.Helpers.MenuIcons.GetColored("FilePlus", colors.svgHex);
                    if (svg != null)
                    {
                        var bitmap = new DevExpress.Utils.Svg.SvgBitmap(svg);
                        item.Image = bitmap.Render(new System.Drawing.Size(18, 18), null, DevExpress.Utils.DefaultBoolean.Default, DevExpress.Utils.DefaultBoolean.Default);
                    }
                }
                
                _newTransactionMenu.Items.Add(item);
            }

            _btnNewTransaction = new SimpleButton();
            _btnNewTransaction.Text = "+ Yeni İşlem  ▼";
            _btnNewTransaction.Name = "btnNewTransaction";
            _btnNewTransaction.Size = new System.Drawing.Size(150, 34);
            _btnNewTransaction.Appearance.Font = new System.Drawing.Font("Tahoma", 9.5f, System.Drawing.FontStyle.Bold);
            _btnNewTransaction.Appearance.Options.UseFont = true;
            _btnNewTransaction.Appearance.BackColor = System.Drawing.Color.FromArgb(41, 128, 185);
            _btnNewTransaction.Appearance.ForeColor = System.Drawing.Color.White;
            _btnNewTransaction.Appearance.Options.UseBackColor = true;
            _btnNewTransaction.Appearance.Options.UseForeColor = true;
            _btnNewTransaction.ImageOptions.SvgImageSize = new System.Drawing.Size(16, 16);
            var svgFile = WelroRex.Helpers.MenuIcons.GetColored("FilePlus", "#FFFFFF");
            if (svgFile != null)
                _btnNewTransaction.ImageOptions.SvgImage = svgFile;
            // The menu opens directly below the button, at its left edge, offset down by the
            // button's height.
            _btnNewTransaction.Click += (s, e) => _newTransactionMenu.Show(_btnNewTransaction, new System.Drawing.Point(0, _btnNewTransaction.Height));

            toolbarPanel.Controls.Add(_btnNewTransaction);
            // Registered in the base's priority toolbar list as well as added to the panel.
            PriorityToolbarControls.Add(_btnNewTransaction);
        }

        /// <summary>
        /// Edits only the focused row, even when several rows are checked, and refreshes after the
        /// editor returns OK.
        /// </summary>
        protected override void OnEditRecord()
        {
            if (!(mainGridControl.MainView is GridView view)) return;
            int handle = view.FocusedRowHandle;
            if (handle < 0) return;
            var viewModel = view.GetRow(handle) as InvoiceListViewModel;
            if (viewModel == null) return;
            using var frm = new InvoiceProcessForm(viewModel.ID);
            if (frm.ShowDialog(this) == DialogResult.OK) RefreshData();
        }

        /// <summary>
        /// Deletes every checked invoice in one transaction, after a fiscal-period check and a
        /// confirmation.
        /// </summary>
        protected override void OnDeleteRecord()
        {
            var selected = GetSelectedInvoices();
            if (selected.Count == 0) return;

            // Without an active company, 0 is passed as the company to the period check.
            int companyId = MainForm.ActiveCompanyId ?? 0;

            // Dönem kontrolü - tüm seçili faturaları kontrol et
            var closedPeriodInvoices = selected.Where(inv =>
                !FiscalYearService.IsPeriodOpenForDate(MainForm.ConnectionString, inv.InvoiceDate, companyId)).ToList();

            // If any checked invoice falls in a closed period, none is deleted. The warning lists
            // their invoice numbers, separated by commas.
            if (closedPeriodInvoices.Count > 0)
            {
                string invoiceList = string.Join(", ", closedPeriodInvoices.Select(i => i.InvoiceNumber));
                BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.PeriodClosed") + "\n\n" + invoiceList);
                return;
            }

            // With one row, the message names its invoice number. With several, it shows the
            // count; three rows give the confirm text followed by "(3 " and the localized record
            // word.
            var deleteMsg = selected.Count == 1
                ? LanguageManager.T("Common.DeleteConfirmMsg") + " (" + selected[0].InvoiceNumber + ")"
                : string.Format("{0} ({1} {2})", LanguageManager.T("Common.DeleteConfirmMsg"), selected.Count, LanguageManager.T("Common.Record"));

            if (BravatixMessageBox.AskDelete(deleteMsg))
            {
                try
                {
                    int totalDeleted = 0;
                    using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        // All deletes and waybill updates belong to this transaction. An exception
                        // before Commit leaves it uncommitted, and disposing it rolls the whole
                        // batch back.
                        using var tx = ctx.Database.BeginTransaction();
                        foreach (var invoice in selected)
                        {
                            // The waybill link must be read before the invoice row is removed.
                            var sourceWaybillId = ctx.invoices.Where(i => i.ID == invoice.ID).Select(i => i.SourceWaybillId).FirstOrDefault();

                            // Child rows go first, so no expense, discount or detail row is left
                            // pointing at a deleted invoice.
                            ctx.Database.ExecuteSqlCommand("DELETE FROM Bravatix_InvoiceGeneralExpenses WHERE InvoiceId = @p0", invoice.ID);
                            ctx.Database.ExecuteSqlCommand("DELETE FROM Bravatix_InvoiceGeneralDiscounts WHERE InvoiceId = @p0", invoice.ID);
                            ctx.Database.ExecuteSqlCommand("DELETE FROM Bravatix_InvoiceDetails WHERE InvoiceId = @p0", invoice.ID);
                            // Zero affected rows means the invoice was already gone. It then adds
                            // nothing to the total and skips the waybill step.
                            int affected = ctx.Database.ExecuteSqlCommand("DELETE FROM Bravatix_Invoices WHERE ID = @p0", invoice.ID);
                            totalDeleted += affected;

                            if (affected > 0 && sourceWaybillId.HasValue)
                            {
                                // The count runs after the delete, so it sees only invoices that
                                // still reference the waybill. If two checked invoices share one
                                // waybill, the first iteration finds one left and changes nothing.
                                // The second finds none and sets the waybill back to Delivered.
                                bool hasOtherLinkedInvoices = ctx.invoices.Count(i => i.SourceWaybillId == sourceWaybillId.Value) > 0;
                                if (!hasOtherLinkedInvoices)
                                {
                                    var waybill = ctx.waybills.Find(sourceWaybillId.Value);
                                    if (waybill != null)
                                    {
                                        waybill.Status = WaybillStatus.Delivered;
                                        waybill.UpdateDate = DateTime.Now;
                                        waybill.UpdatedBy = Environment.UserName;
                                        // Saved through the same context, so this change commits
                                        // or rolls back together with the deletes.
                                        ctx.SaveChanges();
                                    }
                                }
                            }
                        }
                        tx.Commit();
                    }

                    // Reloads after the commit whether or not any row was actually removed.
                    LoadData();

                    // A total of zero means every checked invoice had already been deleted.
                    if (totalDeleted == 0)
                        BravatixMessageBox.ShowInfo(LanguageManager.T("Form.Invoice.AlreadyDeleted"));
                    else
                        BravatixMessageBox.ShowSuccess(LanguageManager.T("Form.Invoice.DeleteSuccess"));
                }
                catch (Exception ex)
                {
                    // Collects up to two levels of inner exception messages for the error box.
                    string detail = ex.Message;
                    if (ex.InnerException != null)
                    {
                        detail += "\n\nInner: " + ex.InnerException.Message;
                        if (ex.InnerException.InnerException != null)
                            detail += "\n\nInner2: " + ex.InnerException.InnerException.Message;
                    }
                    BravatixMessageBox.ShowError(LanguageManager.T("Common.ErrorDuringOperation") + "\n" + detail);
                }
            }
        }

        /// <summary>
        /// Queues the checked invoices for e-invoice sending by adding outbox rows; nothing is
        /// transmitted here.
        /// </summary>
        private void btnSendToEInvoiceSystem_Click(object sender, EventArgs e)
        {
            var selected = GetSelectedInvoices();
            if (selected.Count == 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.Invoice.SelectForSend"), LanguageManager.T("MsgTitle.Warning"));
                return;
            }

            // The confirmation text receives the number of checked invoices.
            if (!BravatixMessageBox.AskQuestion(LanguageManager.T("Form.Invoice.SendToQueueConfirm", selected.Count), LanguageManager.T("MsgTitle.Confirm")))
                return;

            try
            {
                int queued = 0;
                int skipped = 0;
                DateTime now = DateTime.Now;
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var selectedIds = selected.Select(x => x.ID).ToList();
                    // Finds which checked invoices already have an outgoing INVOICE outbox row, in
                    // any status. Those are skipped, so this method adds at most one such row per
                    // invoice.
                    var existingInvoiceIds = ctx.eDocumentOutbox
                        .Where(x => x.DocumentType == "INVOICE"
                                 && x.Direction == "OUT"
                                 && x.SourceDocumentId.HasValue
                                 && selectedIds.Contains(x.SourceDocumentId.Value))
                        .Select(x => x.SourceDocumentId.Value)
                        .Distinct()
                        .ToHashSet();

                    foreach (var inv in selected)
                    {
                        if (existingInvoiceIds.Contains(inv.ID))
                        {
                            skipped++;
                            continue;
                        }

                        // A document number is taken for each queued invoice, with that invoice's
                        // date passed to the numbering helper.
                        var invDocId = Helpers.DocumentNumberator.GetNextNumber(MainForm.ConnectionString, "EDOC-INVOICE", inv.InvoiceDate, "EKF", 9, "", true);

                        // New rows start as PENDING with zero retries, and all their timestamps
                        // share the single now captured above. ClientTxnId joins the ID and that
                        // time; invoice 42 gives INV-42- followed by 14 timestamp digits.
                        ctx.eDocumentOutbox.Add(new EDocumentOutbox
                        {
                            DocumentType = "INVOICE",
                            SourceDocumentId = inv.ID,
                            DocumentUuid = Guid.NewGuid().ToString("D"),
                            DocumentId = invDocId,
                            Direction = "OUT",
                            Status = "PENDING",
                            RetryCount = 0,
                            NextRetryDate = now,
                            LastAttemptDate = null,
                            LastError = null,
                            ClientTxnId = $"INV-{inv.ID}-{now:yyyyMMddHHmmss}",
                            IntTxnId = null,
                            CreateDate = now,
                            UpdateDate = now,
                            CompanyId = MainForm.ActiveCompanyId
                        });
                        queued++;
                    }

                    // One SaveChanges writes all the new rows together.
                    ctx.SaveChanges();
                }

                // When everything was already queued, only a warning is shown and the list is not
                // reloaded.
                if (queued == 0)
                {
                    BravatixMessageBox.ShowWarning(LanguageManager.T("Form.Invoice.AlreadyQueued"), LanguageManager.T("MsgTitle.Info"));
                    return;
                }

                // The skipped count is appended only when some invoices were skipped.
                BravatixMessageBox.ShowSuccess(LanguageManager.T("Form.Invoice.QueuedSuccess", queued) +
                                          (skipped > 0 ? "\n" + LanguageManager.T("Form.Invoice.QueuedSkipped", skipped) : string.Empty),
                                          LanguageManager.T("MsgTitle.Success"));
                LoadData();
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Common.ErrorDuringOperation") + "\n\n" + ex.Message, LanguageManager.T("MsgTitle.Error"));
            }
        }

        /// <summary>
        /// Returns the checked data rows in the order GetSelectedRows reports them. Negative
        /// handles, which the grid uses for non-data rows such as group rows, are skipped.
        /// </summary>
        private List<InvoiceListViewModel> GetSelectedInvoices()
        {
            var list = new List<InvoiceListViewModel>();
            var view = mainGridControl.MainView as GridView;
            if (view == null) return list;
            foreach (var handle in view.GetSelectedRows())
            {
                if (handle >= 0)
                {
                    var row = view.GetRow(handle) as InvoiceListViewModel;
                    if (row != null) list.Add(row);
                }
            }
            return list;
        }

        /// <summary>
        /// Prints the focused invoice through a report template. Tries an active template of the
        /// matching type, creating a default one when none exists, and then opens a picker dialog.
        /// In the picker, Print goes to the print dialog and Select opens a preview.
        /// </summary>
        protected override void OnPrintRecord()
        {

            int? chosenTemplateId = null;
            bool printDirect = false;

            // Only the focused row is added, so this list holds at most one invoice.
            var selectedViewModels = new List<InvoiceListViewModel>();
            var mainView = this.mainGridControl.MainView as GridView;
            if (mainView != null)
            {
                var focused = mainView.GetFocusedRow() as InvoiceListViewModel;
                if (focused != null) selectedViewModels.Add(focused);
            }

            if (selectedViewModels.Count == 0)
            {
                WelroRex.Helpers.BravatixMessageBox.ShowWarning(LanguageManager.T("Form.Invoice.PrintSelectOne"));
                return;
            }

            ReportTemplate autoChosenTpl = null;
            List<ReportTemplate> templates = null;
            try
            {
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var distinctTypes = selectedViewModels.Select(i => i.InvoiceType).Distinct().ToList();
                    if (distinctTypes.Count == 1)
                    {
                        // The template type is "Invoice_" plus the enum name; Satis gives
                        // "Invoice_Satis".
                        string desiredType = "Invoice_" + distinctTypes[0].ToString();
                        var filtered = ctx.reportTemplates.Where(t => t.IsActive && t.Type == desiredType).ToList();
                        // With no active template of that type, a default is built from the
                        // designer's default layout and saved. If that fails, the list stays empty
                        // and the not-found message follows.
                        if (filtered.Count == 0)
                        {
                            try
                            {
                                var bytes = ReportDesignerForm.GetDefaultLayoutBytes(desiredType);
                                var newTpl = new ReportTemplate
                                {
                                    Name = desiredType + " Varsayılan",
                                    Description = "Otomatik oluşturulmuş varsayılan şablon",
                                    Type = desiredType,
                                    IsActive = true,
                                    IsDefault = true,
                                    CreatedDate = DateTime.Now,
                                    ReportLayout = bytes
                                };
                                ctx.reportTemplates.Add(newTpl);
                                ctx.SaveChanges();
                                filtered.Add(newTpl);
                            }
                            catch { }
                        }
                        if (filtered.Count > 0)
                            autoChosenTpl = filtered.FirstOrDefault(t => t.IsDefault) ?? filtered.First();
                        templates = filtered;
                    }
                    else
                    {
                        // With more than one type, every active template whose type starts with
                        // "Invoice" is offered, with none preselected.
                        templates = ctx.reportTemplates.Where(t => t.IsActive && t.Type.StartsWith("Invoice")).ToList();
                    }
                }
            }
            catch
            {
                // Any database error is treated as having no templates.
                templates = new List<ReportTemplate>();
            }

            if (templates == null || templates.Count == 0)
            {
                WelroRex.Helpers.BravatixMessageBox.ShowInfo(LanguageManager.T("Common.TemplateNotFound"));
                return;
            }


            // The picker holds a read-only grid of templates plus Print, Select, Design and Delete
            // buttons. The buttons set chosenTemplateId and printDirect, which the code after the
            // dialog reads.
            using (var form = new DevExpress.XtraEditors.XtraForm())
            {
                form.Text = LanguageManager.T("Common.SelectReportTemplate");
                form.StartPosition = FormStartPosition.CenterParent;
                form.Size = new System.Drawing.Size(800, 450);

                var grid = new DevExpress.XtraGrid.GridControl();
                grid.Dock = DockStyle.Fill;
                var view = new DevExpress.XtraGrid.Views.Grid.GridView(grid);
                grid.MainView = view;
                grid.ViewCollection.Add(view);
                view.OptionsBehavior.Editable = false;
                view.OptionsSelection.EnableAppearanceFocusedRow = true;
                view.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFullFocus;
                grid.DataSource = templates;

                // Each column tweak has its own guard, so a missing column affects only its own
                // setting.
                try { if (view.Columns["ReportLayout"] != null) view.Columns["ReportLayout"].Visible = false; } catch { }
                try
                {
                    if (view.Columns["Name"] != null)
                    {
                        view.Columns["Name"].Caption = LanguageManager.T("Common.Name");
                        view.Columns["Name"].VisibleIndex = 0;
                    }
                }
                catch { }
                try
                {
                    if (view.Columns["Description"] != null)
                    {
                        view.Columns["Description"].Caption = LanguageManager.T("Common.Description");
                        view.Columns["Description"].VisibleIndex = 1;
                    }
                }
                catch { }
                try { if (view.Columns["IsDefault"] != null) { view.Columns["IsDefault"].Caption = LanguageManager.T("Form.ReportTemplate.IsDefault"); view.Columns["IsDefault"].VisibleIndex = 2; } } catch { }

                if (autoChosenTpl != null)
                {
                    try
                    {
                        // The list index is converted to a row handle before focusing.
                        int handle = templates.FindIndex(t => t.ID == autoChosenTpl.ID);
                        if (handle >= 0)
                            view.FocusedRowHandle = view.GetRowHandle(handle);
                    }
                    catch { }
                }

                var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40 };
                var btnSelect = new SimpleButton { Text = LanguageManager.T("Common.Print"), Width = 100 };
                var btnSelectTemplate = new SimpleButton { Text = LanguageManager.T("Form.ReportTemplate.Select"), Width = 100 };
                var btnEdit = new SimpleButton { Text = LanguageManager.T("Form.ReportTemplate.Design"), Width = 120 };
                var btnDelete = new SimpleButton { Text = LanguageManager.T("Common.Delete"), Width = 100 };
                panel.Controls.AddRange(new Control[] { btnSelect, btnSelectTemplate, btnEdit, btnDelete });

                form.Controls.Add(grid);
                form.Controls.Add(panel);

                // Select chooses the template for a preview; printDirect stays false.
                btnSelectTemplate.Click += (s, e) =>
                {
                    int handle = view.FocusedRowHandle;
                    if (handle < 0) return;
                    var row = view.GetRow(handle) as ReportTemplate;
                    if (row != null)
                    {
                        chosenTemplateId = row.ID;
                        form.DialogResult = DialogResult.OK;
                        form.Close();
                    }
                };

                // Print chooses the template and also asks for direct printing.
                btnSelect.Click += (s, e) =>
                {
                    int handle = view.FocusedRowHandle;
                    if (handle < 0) return;
                    var row = view.GetRow(handle) as ReportTemplate;

                    if (row == null) return;
                    chosenTemplateId = row.ID;
                    printDirect = true;
                    form.DialogResult = DialogResult.OK;
                    form.Close();

                };

                // Opens the designer for the focused template, then rebinds the grid to the
                // designer's list for that template type, using "Invoice" when the type is null.
                btnEdit.Click += (s, e) =>
                {
                    int handle = view.FocusedRowHandle;
                    if (handle < 0) return;
                    var row = view.GetRow(handle) as ReportTemplate;
                    if (row == null) return;

                    using (var designer = new ReportDesignerForm(row.Type, row.ID))
                    {
                        designer.StartPosition = FormStartPosition.CenterParent;
                        designer.ShowDialog(form);
                    }

                    var updated = ReportDesignerForm.GetAvailableTemplates(row.Type ?? "Invoice");
                    grid.DataSource = updated;
                };

                // After confirmation, deletion only marks the template inactive, then reloads the
                // list for that type.
                btnDelete.Click += (s, e) =>
                {
                    int handle = view.FocusedRowHandle;
                    if (handle < 0) return;
                    var row = view.GetRow(handle) as ReportTemplate;
                    if (row == null) return;
                    if (!WelroRex.Helpers.BravatixMessageBox.AskQuestion(string.Format(LanguageManager.T("Form.ReportTemplate.DeleteConfirm"), row.Name), LanguageManager.T("MsgTitle.Confirm"))) return;
                    using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        var t = ctx.reportTemplates.Find(row.ID);
                        if (t != null)
                        {
                            t.IsActive = false;
                            ctx.SaveChanges();
                        }
                    }

                    var updatedList = ReportDesignerForm.GetAvailableTemplates(row.Type ?? "Invoice");
                    grid.DataSource = updatedList;
                };

                // Returns when the dialog was not accepted and no template was chosen; Print and
                // Select each set both the ID and OK.
                if (form.ShowDialog(this) != DialogResult.OK && !chosenTemplateId.HasValue)
                    return;
            }

            try
            {
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // The template is reloaded by ID, so any edits saved in the designer are used.
                    var chosen = ctx.reportTemplates.Find(chosenTemplateId.Value);
                    if (chosen == null || chosen.ReportLayout == null || chosen.ReportLayout.Length == 0)
                    {
                        WelroRex.Helpers.BravatixMessageBox.ShowError(LanguageManager.T("Common.TemplateLoadFailed"));
                        return;
                    }

                    DevExpress.XtraReports.UI.XtraReport combined = null;
                    // Each invoice gets its own report. It is loaded from the template's stored
                    // layout and fed a DataSet with one header row and that invoice's detail
                    // lines.
                    foreach (var inv in selectedViewModels)
                    {
                        var report = new DevExpress.XtraReports.UI.XtraReport();
                        try
                        {
                            var appData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                            var bravatixFolder = System.IO.Path.Combine(appData, "WelroRex", "Reports");
                            var invalid = System.IO.Path.GetInvalidFileNameChars();
                            // Characters invalid in file names become underscores, and a null name
                            // becomes "template"; a template named "A/B" maps to A_B.repx.
                            var safe = new string((chosen.Name ?? "template").Select(c => invalid.Contains(c) ? '_' : c).ToArray());
                            var localRepxPath = System.IO.Path.Combine(bravatixFolder, safe + ".repx");

                            // A matching local file only causes a log line saying the database
                            // layout is used; the file itself is never loaded. Every failure in
                            // this block is ignored.
                            if (System.IO.File.Exists(localRepxPath))
                            {
                                try
                                {
                                    var logsFolder = System.IO.Path.Combine(appData, "WelroRex", "Logs");
                                    if (!System.IO.Directory.Exists(logsFolder)) System.IO.Directory.CreateDirectory(logsFolder);
                                    var debugFile = System.IO.Path.Combine(logsFolder, "report_diagnostics.log");
                                    var msg = string.Format("{0:yyyy-MM-dd HH:mm:ss} Local report file found: {1} | Using DB layout bytes length={2}",
                                        DateTime.Now, localRepxPath, chosen.ReportLayout?.Length ?? 0) + Environment.NewLine;
                                    System.IO.File.AppendAllText(debugFile, msg);
                                }
                                catch { }
                            }
                        }
                        catch { }

                        // The layout always comes from the database bytes.
                        ReportLayoutHelper.TryLoadLayout(report, chosen.ReportLayout);

                        var ds = new System.Data.DataSet();
                        var dtInvoice = new System.Data.DataTable("Invoice");
                        dtInvoice.Columns.Add("ID", typeof(int));
                        dtInvoice.Columns.Add("InvoiceNumber", typeof(string));
                        dtInvoice.Columns.Add("InvoiceDate", typeof(DateTime));
                        dtInvoice.Columns.Add("InvoiceType", typeof(int));
                        dtInvoice.Columns.Add("FirmId", typeof(int));
                        dtInvoice.Columns.Add("CompanyId", typeof(int));
                        dtInvoice.Columns.Add("WarehouseId", typeof(int));
                        dtInvoice.Columns.Add("Currency", typeof(int));
                        dtInvoice.Columns.Add("Description", typeof(string));
                        dtInvoice.Columns.Add("Status", typeof(bool));
                        dtInvoice.Columns.Add("SourceWaybillId", typeof(int));
                        dtInvoice.Columns.Add("CreateDate", typeof(DateTime));
                        dtInvoice.Columns.Add("CreatedBy", typeof(string));
                        dtInvoice.Columns.Add("UpdateDate", typeof(DateTime));
                        dtInvoice.Columns.Add("UpdatedBy", typeof(string));

                        // Nullable fields are written as DBNull, and null strings as empty
                        // strings.
                        var row = dtInvoice.NewRow();
                        row["ID"] = inv.ID;
                        row["InvoiceNumber"] = inv.InvoiceNumber ?? string.Empty;
                        row["InvoiceDate"] = inv.InvoiceDate;
                        row["InvoiceType"] = (int)inv.InvoiceType;
                        row["FirmId"] = (object)inv.FirmId ?? DBNull.Value;
                        row["CompanyId"] = (object)inv.CompanyId ?? DBNull.Value;
                        row["WarehouseId"] = (object)inv.WarehouseId ?? DBNull.Value;
                        row["Currency"] = (object)inv.Currency ?? DBNull.Value;
                        row["Description"] = inv.Description ?? string.Empty;
                        row["Status"] = inv.Status;
                        row["SourceWaybillId"] = (object)inv.SourceWaybillId ?? DBNull.Value;
                        row["CreateDate"] = inv.CreateDate;
                        row["CreatedBy"] = inv.CreatedBy ?? string.Empty;
                        row["UpdateDate"] = (object)inv.UpdateDate ?? DBNull.Value;
                        row["UpdatedBy"] = inv.UpdatedBy ?? string.Empty;
                        dtInvoice.Rows.Add(row);

                        var dtDetails = new System.Data.DataTable("InvoiceDetails");
                        dtDetails.Columns.Add("ID", typeof(int));
                        dtDetails.Columns.Add("InvoiceId", typeof(int));
                        dtDetails.Columns.Add("LineNr", typeof(int));
                        dtDetails.Columns.Add("ItemType", typeof(int));
                        dtDetails.Columns.Add("ProductId", typeof(int));
                        dtDetails.Columns.Add("ServiceId", typeof(int));
                        dtDetails.Columns.Add("Quantity", typeof(decimal));
                        dtDetails.Columns.Add("Unit", typeof(int));
                        dtDetails.Columns.Add("UnitPrice", typeof(decimal));
                        dtDetails.Columns.Add("VatRate", typeof(decimal));
                        dtDetails.Columns.Add("Description", typeof(string));
                        dtDetails.Columns.Add("SourceWaybillDetailId", typeof(int));

                        // Detail lines are read from the database for this invoice, not taken from
                        // the grid.
                        var details = ctx.invoiceDetails.Where(d => d.InvoiceId == inv.ID).ToList();
                        foreach (var detail in details)
                        {
                            var dr = dtDetails.NewRow();
                            dr["ID"] = detail.ID;
                            dr["InvoiceId"] = detail.InvoiceId;
                            dr["LineNr"] = detail.LineNr;
                            dr["ItemType"] = detail.ItemType;
                            dr["ProductId"] = (object)detail.ProductId ?? DBNull.Value;
                            dr["ServiceId"] = (object)detail.ServiceId ?? DBNull.Value;
                            dr["Quantity"] = detail.Quantity;
                            dr["Unit"] = (object)detail.Unit ?? DBNull.Value;
                            dr["UnitPrice"] = detail.UnitPrice;
                            dr["VatRate"] = detail.VatRate;
                            dr["Description"] = detail.Description ?? string.Empty;
                            dr["SourceWaybillDetailId"] = (object)detail.SourceWaybillDetailId ?? DBNull.Value;
                            dtDetails.Rows.Add(dr);
                        }

                        ds.Tables.Add(dtInvoice);
                        ds.Tables.Add(dtDetails);
                        // The relation named Invoice_InvoiceDetails links header ID to detail
                        // InvoiceId, so the layout can bind detail bands through it.
                        ds.Relations.Add(new System.Data.DataRelation("Invoice_InvoiceDetails", 
                            dtInvoice.Columns["ID"], dtDetails.Columns["InvoiceId"]));

                        report.DataSource = ds;
                        // The report's data member is the single-row Invoice table.
                        report.DataMember = "Invoice";

                        // Each parameter is filled only when the layout defines it, each in its
                        // own guard, so one failure does not stop the others.
                        try { if (report.Parameters["InvoiceNumber"] != null) report.Parameters["InvoiceNumber"].Value = inv.InvoiceNumber ?? string.Empty; } catch { }
                        try { if (report.Parameters["InvoiceDate"] != null) report.Parameters["InvoiceDate"].Value = inv.InvoiceDate.ToString("dd.MM.yyyy"); } catch { }
                        try
                        {
                            if (report.Parameters["FirmName"] != null)
                            {
                                string firmName = string.Empty;
                                if (inv.FirmId.HasValue)
                                {
                                    // The firm lookup is limited to the active company; no match
                                    // leaves the name blank.
                                    var firm = ctx.firms.FirstOrDefault(f => f.ID == inv.FirmId.Value && f.CompanyId == MainForm.ActiveCompanyId);
                                    if (firm != null) firmName = firm.Definition;
                                }
                                report.Parameters["FirmName"].Value = firmName;
                            }
                        }
                        catch { }
                        try
                        {
                            if (report.Parameters["TotalAmount"] != null)
                            {
                                // TotalAmount is the sum of Quantity × UnitPrice over the lines; 2
                                // × 10 plus 1 × 5.5 gives 25.5. VAT and discounts are not part of
                                // this sum.
                                var detailsForTotal = ctx.invoiceDetails.Where(d => d.InvoiceId == inv.ID)
                                    .Select(d => (decimal?)(d.Quantity * d.UnitPrice)).ToList();
                                decimal total = 0m;
                                if (detailsForTotal != null && detailsForTotal.Count > 0)
                                    total = detailsForTotal.Where(x => x.HasValue).Select(x => x.Value).Sum();
                                report.Parameters["TotalAmount"].Value = total;
                            }
                        }
                        catch { }

                        // The first rendered report becomes the combined one; any later report
                        // appends its pages to it.
                        report.CreateDocument();
                        if (combined == null)
                            combined = report;
                        else
                            combined.Pages.AddRange(report.Pages);
                    }

                    if (combined != null)
                    {
                        var previewTool = new DevExpress.XtraReports.UI.ReportPrintTool(combined, false);
                        // Direct printing shows the print dialog; if that throws, the preview
                        // opens instead.
                        if (printDirect)
                        {
                             // Try direct print if hinted (e.g. 'Print' button clicked instead of 'Select')
                             try { previewTool.PrintDialog(); return; } catch { previewTool.ShowPreviewDialog(); return; }
                        }
                        previewTool.ShowPreviewDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures while building or showing reports are reported in a single message.
                WelroRex.Helpers.BravatixMessageBox.ShowError(LanguageManager.T("Common.ErrorDuringOperation") + " " + ex.Message);
            }
        }

		/// <summary>
		/// Disposes the designer components; the list context is released in the FormClosing
		/// handler instead.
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
        /// Creates the grid and the e-invoice button, puts the button into the toolbar panel beside
        /// the base buttons, and sets their fonts. The final SetChildIndex calls bring the grid to
        /// the front of the z-order, so it docks last and fills whatever space the toolbar panel
        /// leaves.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.btnSendToEInvoiceSystem = new DevExpress.XtraEditors.SimpleButton();
            this.toolbarPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();

            this.toolbarPanel.Controls.Add(this.btnSendToEInvoiceSystem);
            this.toolbarPanel.Size = new System.Drawing.Size(1000, 60);
            this.toolbarPanel.Controls.SetChildIndex(this.btnSendToEInvoiceSystem, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnNew, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnEdit, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnDelete, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnRefresh, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnPrint, 0);

            this.btnNew.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNew.Appearance.Options.UseFont = true;
            this.btnEdit.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEdit.Appearance.Options.UseFont = true;
            this.btnDelete.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnDelete.Appearance.Options.UseFont = true;
            this.btnRefresh.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnRefresh.Appearance.Options.UseFont = true;
            this.btnPrint.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnPrint.Appearance.Options.UseFont = true;

            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.Location = new System.Drawing.Point(0, 60);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(1000, 540);
            this.gridControl1.TabIndex = 2;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { this.gridView1 });

            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;

            this.btnSendToEInvoiceSystem.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSendToEInvoiceSystem.Appearance.Options.UseFont = true;
            this.btnSendToEInvoiceSystem.Location = new System.Drawing.Point(786, 13);
            this.btnSendToEInvoiceSystem.Name = "btnSendToEInvoiceSystem";
            this.btnSendToEInvoiceSystem.Size = new System.Drawing.Size(210, 34);
            this.btnSendToEInvoiceSystem.TabIndex = 5;
            this.btnSendToEInvoiceSystem.Text = "📤 E-Fatura Sistemine Gönder";
            this.btnSendToEInvoiceSystem.Click += new System.EventHandler(this.btnSendToEInvoiceSystem_Click);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 600);
            this.Controls.Add(this.gridControl1);
            this.Name = "InvoiceListForm";
            this.Text = "Fatura Listesi";
            this.Controls.SetChildIndex(this.toolbarPanel, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
