/*
 * Shows a company's orders in a read-only, server-mode grid and launches the dialogs that create,
 * edit, delete, convert or pick from them. The constructor builds the extra toolbar buttons and
 * the grid's right-click hook. LoadData rebuilds a fresh context and a filtered LINQ query on
 * every call and hands it to a LinqServerModeSource, so the grid pulls rows lazily through
 * _listContext for as long as it is bound. Each action reads rows back from the grid as
 * OrderListViewModel, opens a modal form or calls a service, and reloads the grid when that step
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Data.ViewModels;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Services;
using WelroRex.Security;

namespace WelroRex.Forms
{
    /// <summary>
    /// Sipariş Listesi Formu
    /// </summary>
    public partial class OrderListForm : BaseListForm
    {
        /// <summary>
        /// Kept as a field rather than a local because the server-mode source keeps querying it
        /// after LoadData returns; it is replaced on each reload and disposed when the form closes.
        /// </summary>
        private SuiteDbContext _listContext;
        /// <summary>
        /// False means only orders from the last 90 days are listed; the "show all" button flips
        /// it.
        /// </summary>
        private bool _showAllData = false;
        private SimpleButton _btnShowAll;
        private SimpleButton _btnNewTransaction;
        private ContextMenuStrip _newTransactionMenu;

        /// <summary>
        /// Ties the form to the Orders permission through the base list form's FormModule override.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.Orders;

        public OrderListForm()
        {
            // Must run first so that gridControl1 and gridView1 exist before they are handed to
            // the base class.
            InitializeComponent();

            SetGridControl(gridControl1, gridView1);

            // Form ayarları
            this.FormTitle = LanguageManager.T("Form.Order.ListTitle");
            this.ShowAutoFilterRow = true;
            this.MultiSelect = true;
            this.ShowToolbar = true;
            // The plain new-record button is hidden because AddNewTransactionButton adds a
            // dropdown that asks for the order type first.
            this.ShowNewButton = false;  // "Yeni" butonu kaldırıldı, "Yeni İşlem" dropdown kullanılıyor
            this.ShowEditButton = true;
            this.ShowDeleteButton = true;
            this.ShowRefreshButton = true;
            this.ShowPrintButton = true;

            // "Yeni İşlem" dropdown butonu
            AddNewTransactionButton();

            // "Tüm Veriler" toggle butonu
            _btnShowAll = new SimpleButton();
            _btnShowAll.Text = "Tüm Kayıtlar";
            _btnShowAll.Name = "btnShowAll";
            _btnShowAll.Size = new System.Drawing.Size(115, 34);
            _btnShowAll.Location = new System.Drawing.Point(610, 13);
            _btnShowAll.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            _btnShowAll.Appearance.Options.UseFont = true;
            // Each click inverts the date filter, relabels the button with the mode the next click
            // switches to, and rebuilds the query.
            _btnShowAll.Click += (s, e) =>
            {
                _showAllData = !_showAllData;
                _btnShowAll.Text = _showAllData ? "Son 90 Gün" : "Tüm Kayıtlar";
                LoadData();
            };
            this.toolbarPanel.Controls.Add(_btnShowAll);

            // Grid Context Menu - Sağ tık menüsü
            SetupGridContextMenu();
        }

        /// <summary>
        /// Builds the grid's data source without loading rows; the company, 90-day and warehouse
        /// filters are all composed into one IQueryable, so the server-mode source can apply them
        /// when it fetches a page.
        /// </summary>
        protected override void LoadData()
        {
            try
            {
                ShowLoading(LanguageManager.T("Form.Order.Loading"));

                // OrderService kullanmak yerine direkt context'ten read-only liste context'i oluştur
                // Bu sayede tracked entity conflict sorunu olmaz
                Helpers.CompanySchema.EnsureBravatixTableNames(MainForm.ConnectionString);

                // Dispose old context if exists
                _listContext?.Dispose();
                // The old context is disposed before the new one is assigned, so at most one list
                // context is open per form.
                _listContext = new SuiteDbContext(MainForm.ConnectionString);

                // Tablo varlık kontrolü
                var tableExists = _listContext.Database.SqlQuery<int>(
                    "SELECT CASE WHEN OBJECT_ID(N'dbo.Bravatix_Orders', N'U') IS NOT NULL OR OBJECT_ID(N'dbo.orders', N'U') IS NOT NULL THEN 1 ELSE 0 END").FirstOrDefault();

                // The SQL returns 1 when either order table exists; FirstOrDefault yields 0 on no
                // rows, so an empty result also ends here with a warning and leaves the grid
                // unbound.
                if (tableExists == 0)
                {
                    // Tablo henüz oluşturulmamış - boş grid göster
                    this.HideLoading();
                    Helpers.BravatixMessageBox.ShowWarning(LanguageManager.T("Form.Order.TableNotFound"), LanguageManager.T("MsgTitle.Warning"));
                    return;
                }

                var query = _listContext.orderListViews.AsQueryable();

                // Firma filtresi
                if (MainForm.ActiveCompanyId.HasValue)
                {
                    // Applied only when a company is active; with no active company, orders of
                    // every company are listed.
                    query = query.Where(x => x.CompanyId == MainForm.ActiveCompanyId);
                }

                // Filter by date range (last 90 days unless "show all" is on)
                if (!_showAllData)
                {
                    // DateTime.Today is midnight, so the cutoff is midnight 90 days back: an order
                    // dated 89 days ago is kept, one dated 91 days ago is dropped.
                    var cutoff = DateTime.Today.AddDays(-90);
                    query = query.Where(x => x.OrderDate >= cutoff);
                }

                // Veri kapsamı filtresi - Depo'ya göre
                var scope = MainForm.ActiveDataScope;
                if (scope != null && !scope.HasFullAccess)
                {
                    var allowedWarehouses = scope.AllowedWarehouseIds.ToList();
                    // Orders with no warehouse pass for every scope. The allowed IDs are copied to
                    // a List so that Contains can be translated into the SQL query.
                    query = query.Where(x => x.WarehouseId == null || allowedWarehouses.Contains(x.WarehouseId.Value));
                }

                // KeyExpression names the view's unique ID property, which the server-mode source
                // uses to identify and re-fetch rows page by page.
                var serverModeSource = new DevExpress.Data.Linq.LinqServerModeSource
                {
                    KeyExpression = "ID",
                    QueryableSource = query
                };

                mainGridControl.DataSource = serverModeSource;

                this.HideLoading();
            }
            catch (Exception ex)
            {
                // The loading indicator is hidden on the failure path too. When there is no inner
                // exception, the text after "Inner:" is empty, because concatenating a null string
                // adds nothing.
                this.HideLoading();
                Helpers.BravatixMessageBox.ShowError(LanguageManager.T("Form.Order.LoadError") + "\n" + ex.Message + "\n\nInner: " + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// Releases the context that the server-mode source reads from; clearing the field lets a
        /// later LoadData's null-conditional dispose skip it.
        /// </summary>
        private void OrderListForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Dispose context on form close
            _listContext?.Dispose();
            _listContext = null;
        }

        /// <summary>
        /// Each column is looked up by field name and changed only if it exists, so a field missing
        /// from the view is skipped instead of throwing. Visible columns get indexes 0 to 8 in a
        /// fixed order.
        /// </summary>
        protected override void ConfigureGridColumns()
        {
            try
            {
                var view = mainGridControl.MainView as GridView;
                if (view == null) return;

                // Ana grid çoklu seçim ayarları
                view.OptionsSelection.MultiSelect = true;
                // Checkbox selection lets GetSelectedOrders return several rows for deletion,
                // while edit and convert still act on the focused row.
                view.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CheckBoxRowSelect;
                view.OptionsSelection.CheckBoxSelectorColumnWidth = 35;

                // CustomColumnDisplayText event handler
                view.CustomColumnDisplayText += MainGridView_CustomColumnDisplayText;

                // ID kolonunu gizle
                var idColumn = view.Columns["ID"];
                // ID is kept in the view as the server-mode key but hidden from users.
                if (idColumn != null) idColumn.Visible = false;

                // Sipariş No
                var orderNoCol = view.Columns["OrderNumber"];
                if (orderNoCol != null)
                {
                    orderNoCol.Caption = LanguageManager.T("Entity.Order.OrderNumber");
                    orderNoCol.VisibleIndex = 0;
                    orderNoCol.Width = 130;
                }

                // Belge No
                var docNoCol = view.Columns["DocumentNumber"];
                if (docNoCol != null)
                {
                    docNoCol.Caption = LanguageManager.T("Form.Document.DocumentNo");
                    docNoCol.VisibleIndex = 1;
                    docNoCol.Width = 120;
                }

                // Tarih
                var dateCol = view.Columns["OrderDate"];
                if (dateCol != null)
                {
                    dateCol.Caption = LanguageManager.T("Common.Date");
                    dateCol.VisibleIndex = 2;
                    dateCol.Width = 100;
                    dateCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                    dateCol.DisplayFormat.FormatString = "dd.MM.yyyy";
                }

                // Teslimat Tarihi
                var deliveryDateCol = view.Columns["DeliveryDate"];
                if (deliveryDateCol != null)
                {
                    deliveryDateCol.Caption = LanguageManager.T("Entity.Order.DeliveryDate");
                    deliveryDateCol.VisibleIndex = 3;
                    deliveryDateCol.Width = 100;
                    deliveryDateCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                    deliveryDateCol.DisplayFormat.FormatString = "dd.MM.yyyy";
                }

                // Belge Tipi (UI binding: DocumentType enum)
                var docTypeCol = view.Columns["DocumentType"];
                if (docTypeCol != null)
                {
                    docTypeCol.Caption = LanguageManager.T("Common.Type");
                    docTypeCol.VisibleIndex = 4;
                    docTypeCol.Width = 120;
                }

                // Firma Adı
                var firmNameCol = view.Columns["FirmName"];
                if (firmNameCol != null)
                {
                    firmNameCol.Caption = LanguageManager.T("Common.Firm");
                    firmNameCol.VisibleIndex = 5;
                    firmNameCol.Width = 220;
                    firmNameCol.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Near;
                }

                // Depo Adı
                var warehouseNameCol = view.Columns["WarehouseName"];
                if (warehouseNameCol != null)
                {
                    warehouseNameCol.Caption = LanguageManager.T("Common.Warehouse");
                    warehouseNameCol.VisibleIndex = 6;
                    warehouseNameCol.Width = 170;
                    warehouseNameCol.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Near;
                }

                // Para Birimi (UI binding: Currency)
                var currCol = view.Columns["CurrencyName"];
                if (currCol != null)
                {
                    currCol.Caption = LanguageManager.T("Common.Currency");
                    currCol.VisibleIndex = 7;
                    currCol.Width = 100;
                    currCol.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Near;
                }

                // Durum (UI binding: Status)
                var statusCol = view.Columns["Status"];
                if (statusCol != null)
                {
                    statusCol.Caption = LanguageManager.T("Common.Status");
                    statusCol.VisibleIndex = 8;
                    statusCol.Width = 130;
                    statusCol.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
                }

                // Gizli kolonlar (Tüm Alanlar)
                string[] hiddenColumns = {
                    // Açıklama
                    "Description",
                    // Oluşturma/Güncelleme bilgileri
                    "CreateDate", "CreatedBy", "UpdateDate", "UpdatedBy",
                    // İlişki alanları
                    "SourceQuoteId", "CompanyId", "FirmId", "WarehouseId", "Currency"
                };

                // Field names absent from the view are ignored because of the null check.
                foreach (var colName in hiddenColumns)
                {
                    var col = view.Columns[colName];
                    if (col != null) col.Visible = false;
                }

                // Sıralama: Tarihe göre azalan
                if (dateCol != null)
                    dateCol.SortOrder = DevExpress.Data.ColumnSortOrder.Descending;

                // Runs after the captions are set, so the widths fit the localized headers and the
                // loaded cells.
                view.BestFitColumns();
            }
            catch (Exception ex)
            {
                WelroRex.Helpers.BravatixMessageBox.ShowError(LanguageManager.T("Common.GridConfigError") + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// Replaces the raw values of the two enum columns with localized names; other columns keep
        /// their default text. A null value leaves the text unchanged, because the cast would fail.
        /// </summary>
        private void MainGridView_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            if (e.Column.FieldName == "DocumentType" && e.Value != null)
            {
                e.DisplayText = LanguageManager.GetEnumText((DocumentType)e.Value);
            }
            if (e.Column.FieldName == "Status" && e.Value != null)
            {
                e.DisplayText = LanguageManager.GetEnumText((OrderStatus)e.Value);
            }
        }

        /// <summary>
        /// Makes one menu item per non-return DocumentType value; each item opens an empty order
        /// form of that type.
        /// </summary>
        private void AddNewTransactionButton()
        {
            // Context menu oluştur
            _newTransactionMenu = new ContextMenuStrip();
            _newTransactionMenu.Font = new Font("Tahoma", 9.5f);

            var orderTypes = Enum.GetValues(typeof(DocumentType)).Cast<DocumentType>()
                .Where(t => !t.IsReturn())
                .ToArray();

            // The colour and icon arrays are indexed by position in orderTypes: the first type
            // takes the first entry and the second takes the second. A third type would fall back
            // to black text and the default icon colour.
            var menuColors = new[] { Color.FromArgb(46, 125, 50), Color.FromArgb(21, 101, 192) };
            var menuHex = new[] { "#2E7D32", "#1565C0" };

            for (int i = 0; i < orderTypes.Length; i++)
            {
                // Copied into a local inside the loop so each item's click lambda captures its own
                // type value.
                int docTypeValue = (int)orderTypes[i];
                // DocumentType.Satis gets the first label; any other non-return type gets the
                // second.
                string typeName = orderTypes[i] == DocumentType.Satis
                    ? "Satış Siparişi" : "Alış Siparişi";

                var item = new ToolStripMenuItem("  " + typeName);
                item.ForeColor = i < menuColors.Length ? menuColors[i] : Color.Black;
                item.Font = new Font("Tahoma", 9.5f, FontStyle.Bold);
                item.Click += (s, args) => OpenNewOrder(docTypeValue);

                // Renkli ikon ekle
                string hex = i < menuHex.Length ? menuHex[i] : "#1976D2";
                var icon = MenuIcons.GetColored("FilePlus", hex);
                if (icon != null)
                {
                    // The coloured SVG is rendered once to an 18x18 bitmap, because a
                    // ToolStripMenuItem shows a raster image.
                    var bmp = new DevExpress.Utils.Svg.SvgBitmap(icon);
                    item.Image = bmp.Render(new System.Drawing.Size(18, 18), null);
                }

                _newTransactionMenu.Items.Add(item);
            }

            // "Yeni İşlem" butonu
            _btnNewTransaction = new SimpleButton();
            _btnNewTransaction.Text = "+ Yeni İşlem  ▼";
            _btnNewTransaction.Name = "btnNewTransaction";
            _btnNewTransaction.Size = new System.Drawing.Size(150, 34);
            _btnNewTransaction.Appearance.Font = new System.Drawing.Font("Tahoma", 9.5F, System.Drawing.FontStyle.Bold);
            _btnNewTransaction.Appearance.Options.UseFont = true;
            _btnNewTransaction.Appearance.BackColor = System.Drawing.Color.FromArgb(41, 128, 185);
            _btnNewTransaction.Appearance.ForeColor = System.Drawing.Color.White;
            _btnNewTransaction.Appearance.Options.UseBackColor = true;
            _btnNewTransaction.Appearance.Options.UseForeColor = true;
            _btnNewTransaction.ImageOptions.SvgImageSize = new System.Drawing.Size(16, 16);
            var plusIcon = WelroRex.Helpers.MenuIcons.GetColored("FilePlus", "#FFFFFF");
            if (plusIcon != null) _btnNewTransaction.ImageOptions.SvgImage = plusIcon;
            _btnNewTransaction.Click += (s, args) =>
            {
                // Opens the menu at the button's lower-left corner: x is 0 and y is the button's
                // height, so it drops down right under the button.
                _newTransactionMenu.Show(_btnNewTransaction, new System.Drawing.Point(0, _btnNewTransaction.Height));
            };

            // Toolbar'a ekle
            this.toolbarPanel.Controls.Add(_btnNewTransaction);

            // Registers the button in the base class's PriorityToolbarControls collection.
            PriorityToolbarControls.Add(_btnNewTransaction);
        }

        /// <summary>
        /// Takes the document type as an int, which the menu items build from the enum. The grid is
        /// refreshed only when the dialog returns OK, so a cancelled form costs no reload.
        /// </summary>
        private void OpenNewOrder(int documentTypeValue)
        {
            // The same constructor receives an order ID in OnEditRecord; here it gets the document
            // type, with the second argument true instead of false.
            using (var frm = new OrderProcessForm(documentTypeValue, true, false))
            {
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        /// <summary>
        /// Acts only on the focused row, not on the checkbox selection. A negative handle, meaning
        /// no data row, or a row that is not an OrderListViewModel ends the method quietly.
        /// </summary>
        protected override void OnEditRecord()
        {
            var view = mainGridControl.MainView as GridView;
            if (view == null) return;

            int focusedRowHandle = view.FocusedRowHandle;
            if (focusedRowHandle < 0) return;

            var order = view.GetRow(focusedRowHandle) as OrderListViewModel;
            if (order == null) return;

            using (var frm = new OrderProcessForm(order.ID, false, false))
            {
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        /// <summary>
        /// Checks every selected order before deleting any; if even one falls in a closed period,
        /// none are deleted and the blocking order numbers are listed.
        /// </summary>
        protected override void OnDeleteRecord()
        {
            var selectedOrders = GetSelectedOrders();
            if (selectedOrders.Count == 0) return;

            // DÖNEM KONTROLÜ: Kapalı dönemdeki sipariş silinemez
            int companyId2 = MainForm.ActiveCompanyId.GetValueOrDefault();
            // With no active company, GetValueOrDefault passes 0 as the company ID.
            var closedOrders = selectedOrders.Where(o => !FiscalYearService.IsPeriodOpenForDate(MainForm.ConnectionString, o.OrderDate, companyId2)).ToList();
            if (closedOrders.Count > 0)
            {
                var names = string.Join(", ", closedOrders.Select(o => o.OrderNumber));
                Helpers.BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.PeriodClosed") + "\n\n" + names);
                return;
            }

            string confirmMessage;
            if (selectedOrders.Count == 1)
            {
                confirmMessage = string.Format(LanguageManager.T("Form.Order.DeleteConfirm"), selectedOrders[0].OrderNumber);
            }
            else
            {
                // For several rows the message reads like "<confirm text> (3 <record word>)",
                // built from the selection count.
                confirmMessage = string.Format("{0} ({1} {2})", LanguageManager.T("Common.DeleteConfirmMsg"), selectedOrders.Count, LanguageManager.T("Common.Record"));
            }

            // Onay mesajı
            if (Helpers.BravatixMessageBox.AskDelete(confirmMessage))
            {
                try
                {
                    int successCount = 0;

                    // A separate short-lived context is used so that the deletes do not touch the
                    // list context the grid is reading from.
                    using (var context = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        foreach (var order in selectedOrders)
                        {
                            // An order removed by someone else since the list loaded gives null
                            // here and is skipped without counting.
                            var sourceOrder = context.orders.Find(order.ID);
                            if (sourceOrder != null)
                            {
                                // Details, expenses and discounts keyed by this OrderId are
                                // removed together with the order, and all changes go to the
                                // database in the single SaveChanges below.
                                var details = context.orderDetails.Where(d => d.OrderId == order.ID).ToList();
                                context.orderDetails.RemoveRange(details);

                                var expenses = context.orderGeneralExpenses.Where(e => e.OrderId == order.ID).ToList();
                                context.orderGeneralExpenses.RemoveRange(expenses);

                                var discounts = context.orderGeneralDiscounts.Where(d => d.OrderId == order.ID).ToList();
                                context.orderGeneralDiscounts.RemoveRange(discounts);

                                context.orders.Remove(sourceOrder);
                                successCount++;
                            }
                        }
                        context.SaveChanges();
                    }

                    // The grid is reloaded even if nothing was found, so that stale rows
                    // disappear.
                    LoadData();

                    // For example, if three orders are selected and two still exist, successCount
                    // is 2 and the success message is shown; only when none exist is the not-found
                    // notice shown.
                    if (successCount == 0)
                    {
                        Helpers.BravatixMessageBox.ShowInfo(LanguageManager.T("Common.RecordNotFound"));
                    }
                    else
                    {
                        Helpers.BravatixMessageBox.ShowSuccess(LanguageManager.T("Form.Order.DeleteSuccess"));
                    }
                }
                catch (Exception ex)
                {
                    Helpers.BravatixMessageBox.ShowError(LanguageManager.T("Form.Order.DeleteError") + "\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// GridView'da seçili olan tüm siparişleri döndürür
        /// </summary>
        private List<OrderListViewModel> GetSelectedOrders()
        {
            // Always returns a list, empty when there is no grid view or no selection, so callers
            // only check Count.
            var result = new List<OrderListViewModel>();
            var gridView = mainGridControl.MainView as GridView;

            if (gridView == null) return result;

            // Seçili satırları al
            int[] selectedRows = gridView.GetSelectedRows();

            if (selectedRows == null || selectedRows.Length == 0)
                return result;

            foreach (int rowHandle in selectedRows)
            {
                // Negative handles do not refer to data rows, so they are skipped.
                if (rowHandle >= 0)
                {
                    var order = gridView.GetRow(rowHandle) as OrderListViewModel;
                    if (order != null)
                    {
                        result.Add(order);
                    }
                }
            }

            return result;
        }

        protected override void ApplyLocalization()
        {
            // The base runs first so that the overrides here win over its texts.
            base.ApplyLocalization();
            this.Text = LanguageManager.T("Form.Order.ListTitle");
            btnConvertToWaybill.Text = LanguageManager.T("Form.Order.ConvertToWaybill");
        }

        /// <summary>
        /// Public so it can be called from outside the form as well as from the toolbar button; it
        /// works on the focused row only.
        /// </summary>
        public void ConvertToWaybill()
        {
            var gridView = mainGridControl.MainView as GridView;
            if (gridView == null) return;

            // Odaklı siparişi al
            int focusedRowHandle = gridView.FocusedRowHandle;
            if (focusedRowHandle < 0)
            {
                WelroRex.Helpers.BravatixMessageBox.ShowWarning(LanguageManager.T("Form.Order.SelectForConvert"));
                return;
            }

            var order = gridView.GetRow(focusedRowHandle) as OrderListViewModel;
            if (order == null) return;

            // Eğer sipariş zaten irsaliyeye dönüştürülmüşse uyarı ver
            if (order.Status == OrderStatus.ConvertedToWaybill)
            {
                WelroRex.Helpers.BravatixMessageBox.ShowWarning(LanguageManager.T("Form.Order.AlreadyConverted"));
                return;
            }

            if (WelroRex.Helpers.BravatixMessageBox.AskQuestion(string.Format(LanguageManager.T("Form.Order.ConvertToWaybillConfirm"), order.OrderNumber), LanguageManager.T("Form.Order.ConvertToWaybill")))
            {
                // The waybill form gets the order ID with both flags true. The list is reloaded
                // only on OK, so that the changed status shows up.
                using (var frm = new WaybillProcessForm(order.ID, true, true))
                {
                    if (frm.ShowDialog(this) == DialogResult.OK)
                    {
                        LoadData();
                    }
                }
            }
        }

        /// <summary>
        /// Designer click hook that only forwards to ConvertToWaybill.
        /// </summary>
        private void btnConvertToWaybill_Click(object sender, EventArgs e)
        {
            ConvertToWaybill();
        }

        /// <summary>
        /// Grid sağ tık menüsü kurulumu
        /// </summary>
        private void SetupGridContextMenu()
        {
            // Attaches to the main view found when the form is built; if the main view is not a
            // GridView, no context menu items are added.
            var view = mainGridControl.MainView as GridView;
            if (view == null) return;

            view.PopupMenuShowing += GridView_PopupMenuShowing;
        }

        /// <summary>
        /// Grid sağ tık menüsü açılırken
        /// </summary>
        private void GridView_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e)
        {
            // Sadece satır üzerindeyken göster
            if (e.MenuType != GridMenuType.Row) return;

            // Only right-clicks on rows that map to an OrderListViewModel get the extra item;
            // other menus are left unchanged.
            var view = sender as GridView;
            var order = view?.GetRow(e.HitInfo.RowHandle) as OrderListViewModel;
            if (order == null) return;

            var menu = e.Menu;

            // Piking Order Oluştur
            var pickingMenu = new DXMenuItem(LanguageManager.T("Form.PickingOrder.CreateFromOrder"), (s, ev) =>
            {
                CreatePickingOrderFromOrder(order);
            });
            menu.Items.Add(pickingMenu);
        }

        /// <summary>
        /// Siparişten Piking Order oluştur
        /// </summary>
        private void CreatePickingOrderFromOrder(OrderListViewModel order)
        {
            // Stops without contacting the service if the user declines.
            if (!WelroRex.Helpers.BravatixMessageBox.AskQuestion(
                string.Format(LanguageManager.T("Form.PickingOrder.CreateFromOrderConfirm"), order.OrderNumber)))
                return;

            try
            {
                var service = new PickingOrderService(MainForm.ConnectionString);
                // Gets back the new picking order's ID, which is shown in the success message.
                int pickingOrderId = service.CreateFromOrder(order.ID, MainForm.ActiveUserLogin);
                WelroRex.Helpers.BravatixMessageBox.ShowSuccess(
                    string.Format(LanguageManager.T("Form.PickingOrder.CreateFromOrderSuccess"), pickingOrderId));
            }
            catch (InvalidOperationException ex)
            {
                // InvalidOperationException messages are shown as warnings and any other failure
                // as an error; in both cases the list is not reloaded.
                WelroRex.Helpers.BravatixMessageBox.ShowWarning(ex.Message);
            }
            catch (Exception ex)
            {
                WelroRex.Helpers.BravatixMessageBox.ShowError(ex.Message);
            }
        }
    }
}
