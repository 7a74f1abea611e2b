/*
 * Shows the active company's waybills in a grid that reads its rows from the database page by
 * page, and offers the actions on them: creating a waybill of a chosen document type, editing,
 * deleting, queuing for the e-despatch outbox and converting to an invoice. LoadData builds a
 * filtered query on a context held in _listContext, which stays open because the grid keeps
 * querying it. Each new load replaces and disposes that context, and it is disposed again when the
 * form closes. The create, edit and convert actions open modal process forms and reload the list
 * only when the dialog returns OK. Deleting and queuing use short-lived contexts of their own.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraEditors;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Data.ViewModels;
using WelroRex.Localization;
using System.Collections.Generic;
using System.Drawing;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using System.Data.Entity;

namespace WelroRex.Forms
{
    /// <summary>
    /// Builds on the base list form's toolbarPanel, mainGridControl and button flags, and adds
    /// three toolbar buttons and a dropdown menu of its own.
    /// </summary>
    public class WaybillListForm : BaseListForm
    {

        /// <summary>
        /// Context behind the grid's data source; it is replaced on each LoadData and disposed on
        /// FormClosing.
        /// </summary>
        private SuiteDbContext _listContext;
        /// <summary>
        /// False keeps the 90-day date window; the toggle button flips it.
        /// </summary>
        private bool _showAllData = false;
        private SimpleButton _btnShowAll;
        private SimpleButton _btnSendToEDespatch;
        private SimpleButton _btnNewTransaction;
        /// <summary>
        /// Holds one item per DocumentType value and is shown under the new-transaction button.
        /// </summary>
        private ContextMenuStrip _newTransactionMenu;

        protected override global::WelroRex.Security.AppPermission? FormModule => global::WelroRex.Security.AppPermission.Waybills;

        #region Constructor

        public WaybillListForm()
        {
            // Must run first: it creates gridControl1 and gridView1, which SetGridControl
            // receives, and puts btnConvertToInvoice on toolbarPanel.
            InitializeComponent();
            SetGridControl(gridControl1, gridView1);
            FormTitle = LanguageManager.T("Form.Waybill.ListTitle");
            ShowAutoFilterRow = true;
            MultiSelect = true; // Çoklu seçim aktif

            // ===== BUTON GÖRÜNÜRLÜĞÜ =====
            ShowToolbar = true;
            // The dropdown from AddNewTransactionButton takes the place of the plain New button.
            ShowNewButton = false;    // Yeni İşlem dropdown butonu kullanılıyor
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = true;

            AddNewTransactionButton();  // Yeni İşlem dropdown ekle

            // Tüm Kayıtlar Toggle butonu - Yeni İşlem butonundan SONRA eklenmeli
            _btnShowAll = new SimpleButton();
            _btnShowAll.Text = "Tüm Kayıtlar";
            _btnShowAll.Name = "btnShowAll";
            _btnShowAll.Size = new System.Drawing.Size(115, 34);
            // The fixed positions set the two buttons side by side: the toggle spans x 610 to 725
            // and the e-despatch button starts at 735, a 10-pixel gap.
            _btnShowAll.Location = new System.Drawing.Point(610, 13);
            _btnShowAll.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            _btnShowAll.Appearance.Options.UseFont = true;
            _btnShowAll.Click += (s, e) =>
            {
                // The caption names the mode a click would switch to, so while all records are
                // shown it offers the 90-day view. The list is then reloaded with the new filter.
                _showAllData = !_showAllData;
                _btnShowAll.Text = _showAllData ? "Son 90 Gün" : "Tüm Kayıtlar";
                LoadData();
            };
            toolbarPanel.Controls.Add(_btnShowAll);

            // E-İrsaliye Kuyruğa Ekle butonu
            _btnSendToEDespatch = new SimpleButton();
            _btnSendToEDespatch.Text = LanguageManager.T("EDocument.SendToEIrsaliye");
            _btnSendToEDespatch.Name = "btnSendToEDespatch";
            _btnSendToEDespatch.Size = new System.Drawing.Size(170, 34);
            _btnSendToEDespatch.Location = new System.Drawing.Point(735, 13);
            _btnSendToEDespatch.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            _btnSendToEDespatch.Appearance.Options.UseFont = true;
            _btnSendToEDespatch.Click += btnSendToEDespatch_Click;
            toolbarPanel.Controls.Add(_btnSendToEDespatch);

            // The list context is released here rather than in Dispose.
            this.FormClosing += WaybillListForm_FormClosing;
        }

        #endregion

        /// <summary>
        /// Checks that a waybill table exists, replaces the list context, and composes the company,
        /// date and warehouse filters into one query. The grid then sorts, filters and pages that
        /// query on the server. Any failure hides the loading panel and shows the error text
        /// instead of throwing.
        /// </summary>
        protected override void LoadData()
        {
            try
            {
                ShowLoading(LanguageManager.T("Form.Waybill.Loading"));

                // Aktif firma şemasına göre tablo adlarını güncelle
                Helpers.CompanySchema.EnsureBravatixTableNames(MainForm.ConnectionString);

                // A throwaway context is used for the check, so no list context is created when
                // neither table exists.
                using (var checkContext = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // OBJECT_ID with type 'U' matches only user tables, and the query yields 1 if
                    // either name exists. FirstOrDefault gives 0 if no row comes back.
                    var irsTableExists = checkContext.Database.SqlQuery<int>(
                        "SELECT CASE WHEN OBJECT_ID(N'dbo.Bravatix_Waybills', N'U') IS NOT NULL OR OBJECT_ID(N'dbo.waybills', N'U') IS NOT NULL THEN 1 ELSE 0 END"
                    ).FirstOrDefault();

                    // On 0 it warns and returns, leaving the previous grid source and _listContext
                    // untouched.
                    if (irsTableExists == 0)
                    {
                        HideLoading();
                        BravatixMessageBox.ShowWarning(LanguageManager.T("Form.Waybill.TableNotFound"), LanguageManager.T("MsgTitle.Warning"));
                        return;
                    }
                }

                // Disposes the previous load's context before the new one is opened; the new
                // source built below queries only the new context.
                _listContext?.Dispose();

                _listContext = new SuiteDbContext(MainForm.ConnectionString);

                // Each filter below is added as a Where on this IQueryable, so all of them become
                // part of one SQL query.
                System.Linq.IQueryable<WaybillListViewModel> query = _listContext.waybillListViews;

                if (MainForm.ActiveCompanyId.HasValue)
                {
                    // Reading the value into a local makes the expression capture a plain int.
                    int activeCompanyId = MainForm.ActiveCompanyId.Value;
                    query = query.Where(x => x.CompanyId == activeCompanyId);
                }

                // Varsayılan: Son 90 gün (performans için)
                // Tüm Kayıtlar aktifse: Tüm kayıtlar
                if (!_showAllData)
                {
                    // DateTime.Today is midnight, so the cutoff is midnight 90 days back, and a
                    // waybill dated exactly on that day is kept.
                    var cutoffDate = DateTime.Today.AddDays(-90);
                    query = query.Where(x => x.WaybillDate >= cutoffDate);
                }

                // Depo bazlı yetki filtreleme (IDOR koruması)
                var dataScope = MainForm.ActiveDataScope;
                // No scope, or a scope with full access, adds no warehouse filter. Otherwise only
                // rows with no warehouse or with an allowed warehouse id pass; with an empty
                // allowed list, only warehouse-less rows remain.
                if (dataScope != null && !dataScope.HasFullAccess)
                {
                    // Taking the ids into a list lets Contains translate to an SQL IN over them.
                    var allowedWarehouses = dataScope.AllowedWarehouseIds.ToList();
                    query = query.Where(x => x.WarehouseId == null || allowedWarehouses.Contains(x.WarehouseId.Value));
                }

                // Server mode fetches rows on demand and runs sorting and filtering in the
                // database. KeyExpression "ID" is the column it uses to tell rows apart.
                var source = new DevExpress.Data.Linq.LinqServerModeSource
                {
                    KeyExpression = "ID",
                    QueryableSource = query
                };

                mainGridControl.DataSource = source;
                HideLoading();
            }
            catch (Exception ex)
            {
                HideLoading();
                // Appends the inner exception message, which is blank when there is none.
                BravatixMessageBox.ShowError($"{LanguageManager.T("Form.Waybill.LoadError")}\n{ex.Message}\n\nInner: {ex.InnerException?.Message}");
            }
        }

        private void WaybillListForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            _listContext?.Dispose();
            _listContext = null;
        }

        /// <summary>
        /// Looks up columns by view-model property name; a name that is not found returns null and
        /// is skipped, so a missing column does not stop the rest. Errors are shown in a message,
        /// not thrown.
        /// </summary>
        protected override void ConfigureGridColumns()
        {
            try
            {
                var view = mainGridControl.MainView as GridView;
                if (view == null) return;

                view.OptionsSelection.MultiSelect = true;
                // Checkbox selection adds a 35-pixel check column. GetSelectedRows in
                // GetSelectedWaybills reads the rows ticked there.
                view.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CheckBoxRowSelect;
                view.OptionsSelection.CheckBoxSelectorColumnWidth = 35;

                view.CustomColumnDisplayText += MainGridView_CustomColumnDisplayText;

                var idCol = view.Columns["ID"];
                if (idCol != null) idCol.Visible = false;

                var waybillNoCol = view.Columns["WaybillNumber"];
                if (waybillNoCol != null)
                {
                    waybillNoCol.Caption = LanguageManager.T("Entity.Waybill.WaybillNumber");
                    // VisibleIndex 0 to 8 fixes the order of the nine shown columns, starting with
                    // the waybill number.
                    waybillNoCol.VisibleIndex = 0;
                    waybillNoCol.Width = 130;
                }

                var documentNoCol = view.Columns["DocumentNumber"];
                if (documentNoCol != null)
                {
                    documentNoCol.Caption = LanguageManager.T("Form.Document.DocumentNo");
                    documentNoCol.VisibleIndex = 1;
                    documentNoCol.Width = 120;
                }

                var waybillDateCol = view.Columns["WaybillDate"];
                if (waybillDateCol != null)
                {
                    waybillDateCol.Caption = LanguageManager.T("Common.Date");
                    waybillDateCol.VisibleIndex = 2;
                    waybillDateCol.Width = 100;
                    waybillDateCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                    // Shows dates as day.month.year, for example 05.03.2021, with no time part.
                    waybillDateCol.DisplayFormat.FormatString = "dd.MM.yyyy";
                }

                var shipmentDateCol = view.Columns["ShipmentDate"];
                if (shipmentDateCol != null)
                {
                    shipmentDateCol.Caption = LanguageManager.T("Entity.Waybill.ShipmentDate");
                    shipmentDateCol.VisibleIndex = 3;
                    shipmentDateCol.Width = 100;
                    shipmentDateCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                    shipmentDateCol.DisplayFormat.FormatString = "dd.MM.yyyy";
                }

                var documentTypeCol = view.Columns["DocumentType"];
                if (documentTypeCol != null)
                {
                    documentTypeCol.Caption = LanguageManager.T("Common.Type");
                    documentTypeCol.VisibleIndex = 4;
                    documentTypeCol.Width = 120;
                }

                var firmNameCol = view.Columns["FirmName"];
                if (firmNameCol != null)
                {
                    firmNameCol.Caption = LanguageManager.T("Common.Firm");
                    firmNameCol.VisibleIndex = 5;
                    firmNameCol.Width = 220;
                    firmNameCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
                }

                var warehouseNameCol = view.Columns["WarehouseName"];
                if (warehouseNameCol != null)
                {
                    warehouseNameCol.Caption = LanguageManager.T("Common.Warehouse");
                    warehouseNameCol.VisibleIndex = 6;
                    warehouseNameCol.Width = 170;
                    warehouseNameCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
                }

                var currencyCol = view.Columns["CurrencyName"];
                if (currencyCol != null)
                {
                    currencyCol.Caption = LanguageManager.T("Common.Currency");
                    currencyCol.VisibleIndex = 7;
                    currencyCol.Width = 100;
                    currencyCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
                }

                var statusCol = view.Columns["Status"];
                if (statusCol != null)
                {
                    statusCol.Caption = LanguageManager.T("Common.Status");
                    statusCol.VisibleIndex = 8;
                    statusCol.Width = 130;
                    statusCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
                }

                // Keys, audit fields and raw ids stay in the data source but are hidden from view.
                var colsToHide = new[] { "Description", "CreateDate", "CreatedBy", "UpdateDate", "UpdatedBy", "SourceOrderId", "ShippingAddress", "CompanyId", "FirmId", "WarehouseId", "Currency" };
                foreach (var colName in colsToHide)
                {
                    var col = view.Columns[colName];
                    if (col != null) col.Visible = false;
                }

                // Newest waybills first by default; in server mode the sort runs in the database.
                if (waybillDateCol != null) waybillDateCol.SortOrder = DevExpress.Data.ColumnSortOrder.Descending;

                view.BestFitColumns();
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Common.GridConfigError") + "\n" + ex.Message);
            }
        }


        /// <summary>
        /// Replaces the raw DocumentType and Status values with localized enum text. The value may
        /// arrive as the enum itself or as its int; an int such as 2 is cast to the enum before
        /// lookup. Any other value type keeps the grid's default text.
        /// </summary>
        private void MainGridView_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            if (e.Column.FieldName == "DocumentType" && e.Value != null)
            {
                if (e.Value is DocumentType docType)
                {
                    e.DisplayText = LanguageManager.GetEnumText(docType);
                }
                else if (e.Value is int docTypeValue)
                {
                    e.DisplayText = LanguageManager.GetEnumText((DocumentType)docTypeValue);
                }
            }

            if (e.Column.FieldName == "Status" && e.Value != null)
            {
                if (e.Value is WaybillStatus statusEnum)
                {
                    e.DisplayText = LanguageManager.GetEnumText(statusEnum);
                }
                else if (e.Value is int statusValue)
                {
                    e.DisplayText = LanguageManager.GetEnumText((WaybillStatus)statusValue);
                }
            }
        }

        #region Yeni İşlem Dropdown

        /// <summary>
        /// Adds one menu item per DocumentType value, in the order Enum.GetValues returns them. The
        /// first four items take the four colors by index, and later ones fall back to black text
        /// and a blue icon. Finally it builds the dropdown-style button that opens the menu.
        /// </summary>
        private void AddNewTransactionButton()
        {
            // Yeni İşlem ana dropdown menüsü
            _newTransactionMenu = new ContextMenuStrip();
            _newTransactionMenu.Font = new System.Drawing.Font("Tahoma", 9.5f);

            // Renkler + ikonlar
            var docTypes = (DocumentType[])Enum.GetValues(typeof(DocumentType));
            var menuColors = new[] {
                Color.FromArgb(46, 125, 50),   // Yeşil
                Color.FromArgb(211, 47, 47),    // Kırmızı
                Color.FromArgb(21, 101, 192),   // Mavi
                Color.FromArgb(230, 81, 0),     // Turuncu
            };
            var svgColors = new[] { "#2E7D32", "#D32F2F", "#1565C0", "#E65100" };
            for (int i = 0; i < docTypes.Length; i++)
            {
                // Declared inside the loop, so each click lambda captures its own value rather
                // than the last one.
                var docTypeValue = (int)docTypes[i];
                var menuItem = new ToolStripMenuItem("  " + LanguageManager.GetEnumText(docTypes[i]));
                menuItem.ForeColor = i < menuColors.Length ? menuColors[i] : Color.Black;
                menuItem.Font = new Font("Tahoma", 9.5f, FontStyle.Bold);
                menuItem.Click += (s, args) => OpenNewWaybill(docTypeValue);
                // SVG ikonlu dropdown item
                var svgC = i < svgColors.Length ? svgColors[i] : "#1976D2";
                var iconSvg = MenuIcons.GetColored("FilePlus", svgC);
                // When no icon comes back, the item is shown without an image.
                if (iconSvg != null)
                {
                    var bmp = new DevExpress.Utils.Svg.SvgBitmap(iconSvg);
                    menuItem.Image = bmp.Render(new Size(18, 18), null, DevExpress.Utils.DefaultBoolean.Default, DevExpress.Utils.DefaultBoolean.Default);
                }
                _newTransactionMenu.Items.Add(menuItem);
            }

            // Yeni İşlem SimpleButton - dropdown buton tarzı
            _btnNewTransaction = new SimpleButton();
            _btnNewTransaction.Text = "+ Yeni İşlem  ▼";
            _btnNewTransaction.Name = "btnNewTransaction";
            _btnNewTransaction.Size = new System.Drawing.Size(150, 34);
            _btnNewTransaction.Appearance.Font = new Font("Tahoma", 9.5f, FontStyle.Bold);
            _btnNewTransaction.Appearance.Options.UseFont = true;
            _btnNewTransaction.Appearance.BackColor = Color.FromArgb(41, 128, 185);
            _btnNewTransaction.Appearance.ForeColor = Color.White;
            _btnNewTransaction.Appearance.Options.UseBackColor = true;
            _btnNewTransaction.Appearance.Options.UseForeColor = true;
            _btnNewTransaction.ImageOptions.SvgImageSize = new Size(16, 16);
            var newTxSvg = MenuIcons.GetColored("FilePlus", "#FFFFFF");
            if (newTxSvg != null) _btnNewTransaction.ImageOptions.SvgImage = newTxSvg;
            _btnNewTransaction.Click += (s, args) =>
            {
                // Opens the menu just under the button: the y offset equals the button height, 34
                // pixels.
                _newTransactionMenu.Show(
                    _btnNewTransaction,
                    new System.Drawing.Point(0, _btnNewTransaction.Height)
                );
            };

            // Toolbar'a ekle
            toolbarPanel.Controls.Add(_btnNewTransaction);

            // PriorityToolbarControls'a ekle - Form genişlese bile görünür kalır
            PriorityToolbarControls.Add(_btnNewTransaction);
        }

        /// <summary>
        /// İrsaliye işlemini aç
        /// </summary>
        private void OpenNewWaybill(int documentTypeValue)
        {
            // Only an OK result reloads the list; cancelling leaves the grid as it was.
            using (var form = new WaybillProcessForm(documentTypeValue, true, false))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        #endregion

        /// <summary>
        /// Edits the focused row only, not the checked rows.
        /// </summary>
        protected override void OnEditRecord()
        {
            var view = mainGridControl.MainView as GridView;
            if (view == null) return;

            var rowHandle = view.FocusedRowHandle;
            // A negative handle, such as no focus or the auto filter row, means there is no data
            // row to edit.
            if (rowHandle < 0) return;

            var waybill = view.GetRow(rowHandle) as WaybillListViewModel;
            if (waybill == null) return;

            // The first argument here is the waybill ID, whereas OpenNewWaybill passes a document
            // type value in the same position, and the first flag differs.
            using (var form = new WaybillProcessForm(waybill.ID, false, false))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        /// <summary>
        /// Deletes every checked waybill. If any of them falls in a closed fiscal period, nothing
        /// is deleted, the user is told which ones, and no confirmation is asked.
        /// </summary>
        protected override void OnDeleteRecord()
        {
            var selectedWaybills = GetSelectedWaybills();

            if (selectedWaybills.Count == 0) return;

            // Dönem kilidi kontrolü
            int deleteCompanyId = MainForm.ActiveCompanyId ?? 0;
            // Each waybill is checked against its own WaybillDate, one service call per selected
            // row.
            var lockedWaybills = selectedWaybills
                .Where(w => !Business.Services.FiscalYearService.IsPeriodOpenForDate(
                    MainForm.ConnectionString, w.WaybillDate, deleteCompanyId))
                .ToList();

            if (lockedWaybills.Count > 0)
            {
                // Lists the blocked waybill numbers comma-separated after the message.
                var lockedNumbers = string.Join(", ", lockedWaybills.Select(w => w.WaybillNumber));
                BravatixMessageBox.ShowWarning(
                    LanguageManager.T("Validation.PeriodClosed") + $"\n\n{lockedNumbers}");
                return;
            }

            // A single waybill is named in the prompt; several are summarized as a count.
            var confirmMessage = selectedWaybills.Count == 1
                ? string.Format(LanguageManager.T("Form.Waybill.DeleteConfirm"), selectedWaybills[0].WaybillNumber)
                : $"{LanguageManager.T("Common.DeleteConfirmMsg")} ({selectedWaybills.Count} {LanguageManager.T("Common.Record")})";

            if (BravatixMessageBox.AskDelete(confirmMessage))
            {
                try
                {
                    int deletedCount = 0;
                    // All removals and order updates go through one context and one SaveChanges,
                    // so the whole batch is saved together.
                    using (var context = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        foreach (var waybill in selectedWaybills)
                        {
                            // Find returns null for a row already removed elsewhere; that row is
                            // skipped and not counted.
                            var waybillToDelete = context.waybills.Find(waybill.ID);
                            if (waybillToDelete != null)
                            {
                                // İrsaliye silinirken siparişin sevk miktarlarını geri al
                                var deletedWaybillDetails = context.waybillDetails.Where(d => d.WaybillId == waybill.ID).ToList();
                                foreach (var detail in deletedWaybillDetails)
                                {
                                    if (detail.SourceOrderDetailId.HasValue)
                                    {
                                        var orderDetail = context.orderDetails.Find(detail.SourceOrderDetailId.Value);
                                        if (orderDetail != null)
                                        {
                                            // Returns the shipped amount to the order line,
                                            // floored at zero. Example: shipped 5 and a waybill
                                            // quantity of 8 give -3, which becomes 0.
                                            orderDetail.ShippedQuantity -= detail.Quantity;
                                            if (orderDetail.ShippedQuantity < 0) orderDetail.ShippedQuantity = 0;
                                        }
                                    }
                                }

                                // Lines, expenses and discounts are removed along with the waybill
                                // header, which is removed last.
                                context.waybillDetails.RemoveRange(deletedWaybillDetails);

                                var deletedWaybillExpenses = context.waybillGeneralExpenses.Where(e => e.WaybillId == waybill.ID).ToList();
                                context.waybillGeneralExpenses.RemoveRange(deletedWaybillExpenses);

                                var deletedWaybillDiscounts = context.waybillGeneralDiscounts.Where(d => d.WaybillId == waybill.ID).ToList();
                                context.waybillGeneralDiscounts.RemoveRange(deletedWaybillDiscounts);

                                // Siparişin durumunu güncelle
                                if (waybillToDelete.SourceOrderId.HasValue)
                                {
                                    var order = context.orders.Find(waybillToDelete.SourceOrderId.Value);
                                    if (order != null)
                                    {
                                        // This query returns the already-tracked order-line
                                        // entities, whose ShippedQuantity was just lowered above,
                                        // so the status uses the rolled-back amounts.
                                        var orderDetails = context.orderDetails.Where(d => d.OrderId == waybillToDelete.SourceOrderId.Value).ToList();
                                        bool hasAnyShipped = orderDetails.Any(d => d.ShippedQuantity > 0);
                                        // Example: two lines of quantity 10 shipped 10 and 4 give
                                        // PartiallyShipped. An order with no lines is never
                                        // complete and has nothing shipped, so it falls to
                                        // Pending.
                                        bool allComplete = orderDetails.Count > 0 && orderDetails.All(d => d.ShippedQuantity >= d.Quantity);

                                        if (allComplete)
                                        {
                                            order.Status = OrderStatus.Shipped;
                                        }
                                        else if (hasAnyShipped)
                                        {
                                            order.Status = OrderStatus.PartiallyShipped;
                                        }
                                        else
                                        {
                                            order.Status = OrderStatus.Pending;
                                        }
                                        order.UpdateDate = DateTime.Now;
                                        order.UpdatedBy = Environment.UserName;
                                    }
                                }

                                context.waybills.Remove(waybillToDelete);
                                deletedCount++;
                            }
                        }
                        context.SaveChanges();
                    }

                    // Rebuilds the query and source so the deleted rows leave the grid.
                    LoadData();

                    // A count of zero means none of the selected waybills still existed.
                    if (deletedCount == 0)
                        BravatixMessageBox.ShowInfo(LanguageManager.T("Common.RecordNotFound"));
                    else
                        BravatixMessageBox.ShowSuccess(LanguageManager.T("Form.Waybill.DeleteSuccess"));
                }
                catch (Exception ex)
                {
                    BravatixMessageBox.ShowError(LanguageManager.T("Form.Waybill.DeleteError") + "\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Collects the rows ticked in the checkbox column, skipping negative handles and rows that
        /// are not list view models. Returns an empty list when the main view is not a GridView.
        /// </summary>
        private List<WaybillListViewModel> GetSelectedWaybills()
        {
            var result = new List<WaybillListViewModel>();

            var view = mainGridControl.MainView as GridView;
            if (view == null) return result;

            var selectedRows = view.GetSelectedRows();
            foreach (var rowHandle in selectedRows)
            {
                if (rowHandle >= 0)
                {
                    var waybill = view.GetRow(rowHandle) as WaybillListViewModel;
                    if (waybill != null)
                    {
                        result.Add(waybill);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Queues only the focused waybill, not the checked ones, as a pending DESPATCHADVICE
        /// outbox record after the user confirms.
        /// </summary>
        private void btnSendToEDespatch_Click(object sender, EventArgs e)
        {
            var view = mainGridControl.MainView as GridView;
            if (view == null) return;

            var rowHandle = view.FocusedRowHandle;
            if (rowHandle < 0)
            {
                BravatixMessageBox.ShowWarning(
                    LanguageManager.T("EDocument.SelectAtLeastOneRecord"),
                    LanguageManager.T("MsgTitle.Warning"));
                return;
            }

            var waybill = view.GetRow(rowHandle) as WaybillListViewModel;
            if (waybill == null) return;

            // Onay al
            var confirmed = BravatixMessageBox.AskQuestion(
                string.Format(LanguageManager.T("Form.Waybill.SendToEDespatchConfirm"), waybill.WaybillNumber),
                LanguageManager.T("MsgTitle.Confirm"));

            if (!confirmed) return;

            try
            {
                var now = DateTime.Now;

                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Zaten kuyruklanmış mı kontrol et
                    var alreadyQueued = db.eDocumentOutbox.Any(
                        x => x.DocumentType == "DESPATCHADVICE" &&
                             x.Direction == "OUT" &&
                             x.SourceDocumentId.HasValue &&
                             x.SourceDocumentId.Value == waybill.ID);

                    if (alreadyQueued)
                    {
                        BravatixMessageBox.ShowWarning(
                            LanguageManager.T("Form.Waybill.AlreadyQueued"),
                            LanguageManager.T("MsgTitle.Info"));
                        return;
                    }

                    // Takes the next number of the e-despatch numbering series, using the
                    // waybill's date.
                    var docId = Helpers.DocumentNumberator.GetNextNumber(
                        MainForm.ConnectionString, "EDOC-DESPATCH", waybill.WaybillDate, "EIR", 9, "", true);

                    // The record starts PENDING with no retries, and a next-retry time of now so
                    // it is due at once. The ClientTxnId joins the waybill ID with a timestamp to
                    // the second; for example, waybill 42 gives "DSP-42-" followed by 14 digits.
                    var outboxRecord = new EDocumentOutbox
                    {
                        DocumentType = "DESPATCHADVICE",
                        SourceDocumentId = waybill.ID,
                        DocumentUuid = Guid.NewGuid().ToString("D"),
                        DocumentId = docId,
                        Direction = "OUT",
                        Status = "PENDING",
                        RetryCount = 0,
                        NextRetryDate = now,
                        LastAttemptDate = null,
                        LastError = null,
                        ClientTxnId = $"DSP-{waybill.ID}-{now:yyyyMMddHHmmss}",
                        IntTxnId = null,
                        CreateDate = now,
                        UpdateDate = now,
                        CompanyId = MainForm.ActiveCompanyId
                    };

                    db.eDocumentOutbox.Add(outboxRecord);
                    db.SaveChanges();
                }

                BravatixMessageBox.ShowSuccess(
                    LanguageManager.T("Form.Waybill.QueuedSuccess"),
                    LanguageManager.T("MsgTitle.Success"));
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(
                    LanguageManager.T("Common.ErrorDuringOperation") + "\n\n" + ex.Message,
                    LanguageManager.T("MsgTitle.Error"));
            }
        }

        /// <summary>
        /// Re-applies translated captions to this form's title and its extra buttons.
        /// </summary>
        protected override void ApplyLocalization()
        {
            base.ApplyLocalization();
            Text = LanguageManager.T("Form.Waybill.ListTitle");
            btnConvertToInvoice.Text = LanguageManager.T("Form.Waybill.ConvertToInvoice");
            // The null check covers any call made before the constructor has created this button.
            if (_btnSendToEDespatch != null)
                _btnSendToEDespatch.Text = LanguageManager.T("EDocument.SendToEIrsaliye");
        }

        /// <summary>
        /// Converts the focused waybill into an invoice through a modal InvoiceProcessForm. It
        /// refuses rows whose status is already ConvertedToInvoice, and reloads only when the
        /// invoice form returns OK.
        /// </summary>
        public void ConvertToInvoice()
        {
            var view = mainGridControl.MainView as GridView;
            if (view == null) return;

            var rowHandle = view.FocusedRowHandle;
            if (rowHandle < 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.Waybill.SelectForConvert"));
                return;
            }

            var waybill = view.GetRow(rowHandle) as WaybillListViewModel;
            if (waybill == null) return;

            // The status is read from the grid row as loaded, not re-read from the database.
            if (waybill.Status == WaybillStatus.ConvertedToInvoice)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.Waybill.AlreadyConverted"));
                return;
            }

            if (BravatixMessageBox.AskQuestion(string.Format(LanguageManager.T("Form.Waybill.ConvertToInvoiceConfirm"), waybill.WaybillNumber), LanguageManager.T("Form.Waybill.ConvertToInvoice")))
            {
                using (var form = new InvoiceProcessForm(waybill.ID, true, true))
                {
                    if (form.ShowDialog(this) == DialogResult.OK)
                    {
                        LoadData();
                    }
                }
            }
        }

        /// <summary>
        /// Releases the designer's component container, then the base form's resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Fields created and wired by InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraEditors.SimpleButton btnConvertToInvoice;

        /// <summary>
        /// Creates the grid and the convert button and places that button on the toolbar at x 880.
        /// Each SetChildIndex call with index 0 moves a control to the front, so the last control
        /// moved ends up foremost. The grid is moved to the front last, so it is laid out after the
        /// toolbar and its Fill dock takes the remaining space.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.btnConvertToInvoice = new DevExpress.XtraEditors.SimpleButton();

            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.toolbarPanel.SuspendLayout();
            this.SuspendLayout();

            // toolbarPanel
            this.toolbarPanel.Controls.Add(this.btnConvertToInvoice);
            this.toolbarPanel.Size = new System.Drawing.Size(1000, 60);
            this.toolbarPanel.Controls.SetChildIndex(this.btnConvertToInvoice, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnNew, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnEdit, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnDelete, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnRefresh, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnPrint, 0);

            // gridControl1
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.Location = new System.Drawing.Point(0, 60);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(1000, 540);
            this.gridControl1.TabIndex = 2;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { this.gridView1 });

            // gridView1
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;

            // btnConvertToInvoice
            this.btnConvertToInvoice.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnConvertToInvoice.Appearance.Options.UseFont = true;
            this.btnConvertToInvoice.Location = new System.Drawing.Point(880, 13);
            this.btnConvertToInvoice.Name = "btnConvertToInvoice";
            this.btnConvertToInvoice.Size = new System.Drawing.Size(120, 30);
            this.btnConvertToInvoice.TabIndex = 6;
            this.btnConvertToInvoice.Text = "Faturaya Dönüştür";
            this.btnConvertToInvoice.Click += new System.EventHandler(this.btnConvertToInvoice_Click);

            // WaybillListForm
            this.Controls.Add(this.gridControl1);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 600);
            this.Name = "WaybillListForm";
            this.Text = "İrsaliye Listesi";

            this.Controls.SetChildIndex(this.toolbarPanel, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);

            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.toolbarPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }



        /// <summary>
        /// Forwards the button click to ConvertToInvoice, which other code can also call.
        /// </summary>
        private void btnConvertToInvoice_Click(object sender, EventArgs e)
        {
            ConvertToInvoice();
        }

        #endregion


    }
}
