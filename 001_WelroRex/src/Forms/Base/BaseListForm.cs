using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid.Columns;
using DevExpress.Data;
using WelroRex.Security;
using WelroRex.Forms.Security;
using WelroRex.Localization;
using WelroRex.Helpers;

namespace WelroRex.Forms.Base
{
    /// <summary>
    /// Temel liste formu - tüm liste formları bu formdan türetilir.
    /// Modern ERP tasarımı, CRUD işlemleri ve toolbar butonları içerir.
    /// </summary>
    public class BaseListForm : BaseForm
    {
        protected DevExpress.XtraGrid.GridControl mainGridControl;
        protected DevExpress.XtraGrid.Views.Grid.GridView mainGridView;
        private ToolStripMenuItem _menuAuditHistory;
        private ToolStripMenuItem _menuExportExcel;
        private ToolStripMenuItem _menuExportPdf;
        
        private System.ComponentModel.IContainer components = null;

        // Entity tip adı → denetim tablosu adı
        private static readonly Dictionary<string, string> _auditTableMap = new Dictionary<string, string>
        {
            { "Firm", "Bravatix_Firms" },
            { "Company", "Bravatix_Companies" },
            { "Category", "Bravatix_Categories" },
            { "Product", "Bravatix_Products" },
            { "Service", "Bravatix_Services" },
            { "Invoice", "Bravatix_Invoices" },
            { "InvoiceDetail", "Bravatix_InvoiceDetails" },
            { "Order", "Bravatix_Orders" },
            { "OrderDetail", "Bravatix_OrderDetails" },
            { "Waybill", "Bravatix_Waybills" },
            { "WaybillDetail", "Bravatix_WaybillDetails" },
            { "Quote", "Bravatix_Quotes" },
            { "QuoteDetail", "Bravatix_QuoteDetails" },
            { "Warehouse", "Bravatix_Warehouses" },
            { "Bank", "Bravatix_Banks" },
            { "CashBox", "Bravatix_CashBoxes" },
            { "CashBoxMovement", "Bravatix_CashBoxMovements" },
            { "BankMovement", "Bravatix_BankMovements" },
            { "Cheque", "Bravatix_Cheques" },
            { "FixedDefinition", "Bravatix_FixedDefinitions" },
            { "UserAccount", "Bravatix_Users" },
            { "AccountSlip", "Bravatix_AccountSlips" },
            { "AccountSlipLine", "Bravatix_AccountSlipLines" },
            { "Branch", "Bravatix_Branches" },
            { "StockVoucher", "Bravatix_StockVouchers" },
            { "StockVoucherLine", "Bravatix_StockVoucherLines" },
            { "StockCount", "Bravatix_StockCounts" },
            { "StockCountLine", "Bravatix_StockCountLines" },
            { "DocumentSequence", "Bravatix_DocumentSequences" },
            { "Parameter", "Bravatix_Parameters" },
            { "ReportTemplate", "Bravatix_ReportTemplates" },
            { "ApprovalRule", "Bravatix_ApprovalRules" },
            { "ApprovalRequest", "Bravatix_ApprovalRequests" },
            { "InvoiceListViewModel", "Bravatix_Invoices" },
            { "OrderListViewModel", "Bravatix_Orders" },
            { "WaybillListViewModel", "Bravatix_Waybills" },
            { "QuoteListViewModel", "Bravatix_Quotes" },
            { "CariHesapListViewModel", "Bravatix_Firms" }
        };

        // Properties
        public virtual bool MultiSelect { get; set; } = false;
        public virtual bool ShowAutoFilterRow { get; set; } = true;
        
        // Toolbar Properties
        public virtual bool ShowNewButton { get; set; } = true;
        public virtual bool ShowEditButton { get; set; } = true;
        public virtual bool ShowDeleteButton { get; set; } = true;
        public virtual bool ShowRefreshButton { get; set; } = true;
        public virtual bool ShowPrintButton { get; set; } = false;
        public virtual bool ShowToolbar { get; set; } = true; // Genel olarak toolbar gizle/goster
        public virtual bool ShowExportExcelButton { get; set; } = true;
        protected System.Windows.Forms.ContextMenuStrip cgi = new ContextMenuStrip();
        protected System.Collections.Generic.List<System.Windows.Forms.Control> PriorityToolbarControls = new System.Collections.Generic.List<System.Windows.Forms.Control>();
        public virtual string FormTitle { get; set; } = "Liste";
        
        // Security Module Mapping
        protected virtual AppPermission? FormModule => null;

        public BaseListForm()
        {
            InitializeComponent();
            InitializeBaseForm();
        }

        protected virtual void InitializeBaseForm()
        {
            this.CloseBox = false; // Standart kapatmayı kapat
            this.ShowInTaskbar = false;
            this.FormBorderStyle = FormBorderStyle.Sizable; // MDI child formları için Sizable kullan
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Size = new System.Drawing.Size(1000, 600);
            this.KeyPreview = true;

            // Load eventini bağla (Designer'da bağlanmamış olabilir)
            this.Load += BaseListForm_Load;
            this.MouseDown += BaseListForm_MouseDown;
            this.KeyDown += BaseListForm_KeyDown;
        }

        protected virtual void InitializeGrid()
        {
            if (mainGridView != null)
            {
                // Grid View Ayarları (Modern Flat Görünüm)
                mainGridView.OptionsView.ShowAutoFilterRow = ShowAutoFilterRow;
                mainGridView.OptionsSelection.MultiSelect = MultiSelect;
                mainGridView.OptionsView.ShowGroupPanel = false; // Genelde false daha temiz
                mainGridView.OptionsBehavior.Editable = false; // Default read-only
                mainGridView.DoubleClick += MainGridView_DoubleClick;

                // ID kolonu sola dayalı olsun
                if (mainGridView.Columns["ID"] != null)
                {
                    mainGridView.Columns["ID"].AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
                    mainGridView.Columns["ID"].AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
                }
            }

            if (mainGridControl != null)
            {
                // Grid Control Ayarları (Embedded Navigator)
                mainGridControl.UseEmbeddedNavigator = true;
                mainGridControl.EmbeddedNavigator.Buttons.First.Visible = true;
                mainGridControl.EmbeddedNavigator.Buttons.PrevPage.Visible = true;
                mainGridControl.EmbeddedNavigator.Buttons.Prev.Visible = true;
                mainGridControl.EmbeddedNavigator.Buttons.Next.Visible = true;
                mainGridControl.EmbeddedNavigator.Buttons.NextPage.Visible = true;
                mainGridControl.EmbeddedNavigator.Buttons.Last.Visible = true;

                // Edit butonları her zaman kapalı (toolbar kullanılıyor)
                mainGridControl.EmbeddedNavigator.Buttons.Append.Visible = false;     // NEW
                mainGridControl.EmbeddedNavigator.Buttons.Remove.Visible = false;      // DELETE
                mainGridControl.EmbeddedNavigator.Buttons.Edit.Visible = false;        // EDIT
                mainGridControl.EmbeddedNavigator.Buttons.EndEdit.Visible = false;    // UPDATE
                mainGridControl.EmbeddedNavigator.Buttons.CancelEdit.Visible = false; // CANCEL

                // Buton görünüm ayarları - Büyük butonlar, büyük kalın yazı
                mainGridControl.EmbeddedNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
                mainGridControl.EmbeddedNavigator.TextStringFormat = LanguageManager.T("BaseList.RecordFormat");

                // Büyük kalın yazı
                DevExpress.Utils.AppearanceObject appearance = mainGridControl.EmbeddedNavigator.Buttons.Appearance;
                appearance.Font = new System.Drawing.Font(appearance.Font.FontFamily, 12F, System.Drawing.FontStyle.Bold);
                appearance.Options.UseFont = true;
            }

            // Context menu'yü başlat
            InitializeContextMenu();
        }

        private void InitializeContextMenu()
        {
            // Menü Denetim Geçmişi
            _menuAuditHistory = new ToolStripMenuItem(LanguageManager.T("Common.AuditHistory"));
            _menuAuditHistory.Click += MenuAuditHistory_Click;
            cgi.Items.Add(_menuAuditHistory);

            // Admin check for AuditLog
            if (MainForm.ActiveProfile != null && !MainForm.ActiveProfile.HasPermission(AppPermission.AuditLog))
            {
                _menuAuditHistory.Visible = false;
            }

            cgi.Items.Add(new ToolStripSeparator());

            // Menü Excel'e Ver
            _menuExportExcel = new ToolStripMenuItem(LanguageManager.T("Common.ExportExcel"));
            _menuExportExcel.Click += (s, e) => OnExportExcel();
            cgi.Items.Add(_menuExportExcel);

            // Menü PDF'e Ver
            _menuExportPdf = new ToolStripMenuItem(LanguageManager.T("Common.ExportPdf"));
            _menuExportPdf.Click += (s, e) => OnExportPdf();
            cgi.Items.Add(_menuExportPdf);

            // Grid View için sağ tık eventi bağla
            if (mainGridView != null)
            {
                mainGridView.MouseUp += GridView_ContextMenu_MouseUp;
            }
        }

        private void GridView_ContextMenu_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Right)
                return;

            // Sağ tık yapılan hücreyi bul
            GridHitInfo hitInfo = mainGridView.CalcHitInfo(e.Location);
            
            // Eğer satır üzerinde tıkladıysa, o satırı seç ve Denetim Geçmişi'ni aktif et
            if (hitInfo.InRow)
            {
                mainGridView.FocusedRowHandle = hitInfo.RowHandle;
                _menuAuditHistory.Visible = MainForm.ActiveProfile == null || MainForm.ActiveProfile.HasPermission(AppPermission.AuditLog);
            }
            else
            {
                // Boş alana tıkladıysa Denetim Geçmişi gizle
                _menuAuditHistory.Visible = false;
            }

            // Context menu'yü göster
            cgi.Show(Control.MousePosition);
        }

        private void MenuAuditHistory_Click(object sender, EventArgs e)
        {
            if (mainGridView == null || mainGridView.FocusedRowHandle < 0)
                return;

            var row = mainGridView.GetFocusedRow();
            if (row == null)
                return;

            int id;
            string tableName;

            // Dynamic type (DataRowView, anonymous types)
            if (row is System.Data.DataRowView rowView)
            {
                if (!rowView.Row.Table.Columns.Contains("ID"))
                    return;

                var idVal = rowView["ID"];
                if (idVal == null || idVal == DBNull.Value)
                    return;

                if (idVal is int intVal) id = intVal;
                else if (int.TryParse(idVal.ToString(), out int parsedId)) id = parsedId;
                else return;

                tableName = GetAuditTableNameFromForm();
                string mappedTableName;
                if (tableName != null && _auditTableMap.TryGetValue(tableName, out mappedTableName))
                    tableName = mappedTableName;
            }
            else
            {
                var entityType = row.GetType();
                var idProperty = entityType.GetProperty("ID");
                if (idProperty == null)
                    return;

                var idValue = idProperty.GetValue(row);
                if (idValue == null)
                    return;

                if (idValue is int intIdValue) id = intIdValue;
                else if (int.TryParse(idValue.ToString(), out int parsedIntId)) id = parsedIntId;
                else return;

                // EF proxy tiplerini normalize et (DynamicProxies → base type)
                var baseType = entityType;
                if (baseType.Namespace == "System.Data.Entity.DynamicProxies")
                    baseType = baseType.BaseType;

                tableName = GetAuditTableName(baseType);
            }

            using (var frm = new AuditLogListForm(tableName, id))
            {
                frm.StartPosition = FormStartPosition.CenterParent;
                frm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Entity tipinden denetim tablosu adını çözer.
        /// </summary>
        private static string GetAuditTableName(Type entityType)
        {
            string tableName;
            if (_auditTableMap.TryGetValue(entityType.Name, out tableName))
                return tableName;
            return entityType.Name; // fallback
        }

        /// <summary>Dynamic type'lardan form adı ile tablo adı türetir.</summary>
        protected virtual string GetAuditTableNameFromForm()
        {
            return this.GetType().Name.Replace("ListForm", "");
        }

        protected virtual void LoadData()
        {
            // Override in child forms - Load data here
        }

        protected virtual void RefreshData()
        {
            // Önce focused kayıt ID'sini al
            object focusedId = null;
            if (mainGridView != null && mainGridView.FocusedRowHandle >= 0)
            {
                var row = mainGridView.GetFocusedRow();
                if (row != null)
                {
                    var idProp = row.GetType().GetProperty("ID");
                    if (idProp != null)
                        focusedId = idProp.GetValue(row);
                }
            }

            // Show loading
            ShowLoading();

            try
            {
                LoadData();

                // Kullanıcı sıralama yapmadıysa varsayılan sıralamayı uygula
                ApplyDefaultSort();
            }
            catch (Exception ex)
            {
                ShowError(LanguageManager.T("BaseList.RefreshError") + " " + ex.Message);
                return;
            }
            finally
            {
                HideLoading();
            }

            // ID ile focused kaydı bul ve seç
            FocusRowById(focusedId);
        }

        /// <summary>
        /// Belirli ID'li kaydı bul ve focus et
        /// </summary>
        protected void FocusRowById(object recordId)
        {
            if (recordId == null || mainGridView == null)
                return;

            int handle = mainGridView.LocateByValue("ID", recordId);
            if (handle != GridControl.InvalidRowHandle)
            {
                mainGridView.FocusedRowHandle = handle;
                mainGridView.ClearSelection();
                mainGridView.SelectRow(handle);
                mainGridView.MakeRowVisible(handle);
            }
        }

        /// <summary>
        /// Yükleme animasyonunu göster (form üzerinde)
        /// </summary>
        private void ShowLoading()
        {
            BravatixLoadingForm.BeginLoading(this, "Yukleniyor...");
        }

        /// <summary>
        /// Yükleme animasyonunu gizle
        /// </summary>
        private void HideLoading()
        {
            BravatixLoadingForm.EndLoading();
        }

        protected virtual void ConfigureGridColumns()
        {
            // Override in child forms - Customize columns (Width, Visible, Format)
        }

        protected virtual void OnNewRecord()
        {
            // Override in child forms
        }

        protected virtual void OnEditRecord()
        {
            if (mainGridView == null || mainGridView.FocusedRowHandle < 0)
            {
                XtraMessageBox.Show(LanguageManager.T("BaseList.SelectEditRecord"), LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Override in child forms
        }

        protected virtual void OnDeleteRecord()
        {
            if (mainGridView == null || mainGridView.FocusedRowHandle < 0)
            {
                XtraMessageBox.Show(LanguageManager.T("BaseList.SelectDeleteRecord"), LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Override in child forms
        }

        protected virtual void OnPrintRecord()
        {
            // Override in child forms
            ShowInfo(LanguageManager.T("BaseProcess.PrintNotImplemented"));
        }

        /// <summary>
        /// Grid'deki tüm verileri Excel'e aktar
        /// </summary>
        protected virtual void OnExportExcel()
        {
            if (mainGridControl == null)
                return;

            string formTitle = string.IsNullOrEmpty(this.FormTitle) ? "Liste" : this.FormTitle;
            ExportManager.ExportGridToXlsx(mainGridControl, formTitle, this);
        }

        /// <summary>
        /// Grid'deki tüm verileri PDF'e aktar
        /// </summary>
        protected virtual void OnExportPdf()
        {
            if (mainGridControl == null)
                return;

            string formTitle = string.IsNullOrEmpty(this.FormTitle) ? "Liste" : this.FormTitle;
            ExportManager.ExportGridToPdf(mainGridControl, formTitle, this);
        }

        protected virtual T GetSelectedRecord<T>() where T : class
        {
            if (mainGridView == null || mainGridView.FocusedRowHandle < 0)
                return null;

            var record = mainGridView.GetFocusedRow();
            return record as T;
        }

        protected virtual object[] GetSelectedRecords()
        {
            if (mainGridView != null && MultiSelect)
            {
                var selectedRows = mainGridView.GetSelectedRows();
                var records = new object[selectedRows.Length];
                for (int i = 0; i < selectedRows.Length; i++)
                {
                    records[i] = mainGridView.GetRow(selectedRows[i]);
                }
                return records;
            }
            return new object[0];
        }

        private void BaseListForm_Load(object sender, EventArgs e)
        {
            this.Text = FormTitle;
            
            // 1. Toolbar butonlarını Profile göre gizle/göster
            ConfigureToolbar();

            // 2. Toolbar ve diger controller'lari lokalize et
            ApplyToolbarLocalization();
            ApplyLocalization();

            // 3. Grid'i event handler'lariyla birlikte yapilandir (LoadData'dan ONCE)
            InitializeGrid();

            // 4. Modern yükleme: Form önce boyansın, sonra veriyi ShowLoading içinde yükle
            this.BeginInvoke(new Action(LoadDataAfterShown));
        }

        /// <summary>
        /// Form gösterildikten sonra veriyi yükler.
        /// </summary>
        private void LoadDataAfterShown()
        {
            ShowLoading();
            try
            {
                LoadData();
            }
            catch (Exception ex)
            {
                HideLoading();
                ShowError(LanguageManager.T("BaseList.RefreshError") + " " + ex.Message);
                return;
            }
            finally
            {
                HideLoading();
            }

            // 5. Kullanıcı sıralama yapmadıysa ID DESC sıralama (en yeni kayıt başta)
            ApplyDefaultSort();

            // 5.5 Kolon yapilandirmasi: Visible/Width/Format LoadData sonrasi uygulanir
            // (grid kolonlari artik var oldugu icin).
            ConfigureGridColumns();

            // 6. Grid kolon caption'lari
            ApplyGridLocalization();

            // 6.5 Durum kolonu ayarlari
            try
            {
                ApplyStatusColumnSettings();
            }
            catch { }

            // 7. Focus ilk satira
            try
            {
                if (mainGridView != null && mainGridView.RowCount > 0)
                {
                    mainGridView.FocusedRowHandle = 0;
                    mainGridView.MakeRowVisible(0);
                }
            }
            catch { }
        }

        private void ConfigureToolbar()
        {
            if (toolbarPanel == null) return;

            toolbarPanel.Visible = ShowToolbar;

            // Yenile butonu her zaman gorunur (CanLoad yetkisi olan herkes yenileyebilir)
            btnRefresh.Visible = ShowRefreshButton;

            if (FormModule.HasValue && MainForm.ActiveProfile != null)
            {
                var profile = MainForm.ActiveProfile;
                var module = FormModule.Value;

                // Her CRUD butonu ilgili aksiyon yetkisini gerektirir
                btnNew.Visible = ShowNewButton && profile.HasPermission(module, PermissionAction.Insert);
                btnEdit.Visible = ShowEditButton && profile.HasPermission(module, PermissionAction.Update);
                btnDelete.Visible = ShowDeleteButton && profile.HasPermission(module, PermissionAction.Delete);
                btnPrint.Visible = ShowPrintButton && profile.HasPermission(module, PermissionAction.Print);

                btnExportExcel.Visible = ShowExportExcelButton;
            }
            else
            {
                btnNew.Visible = ShowNewButton;
                btnEdit.Visible = ShowEditButton;
                btnDelete.Visible = ShowDeleteButton;
                btnPrint.Visible = ShowPrintButton;
                btnExportExcel.Visible = ShowExportExcelButton;
            }

            // Check for any hidden priority controls
            foreach (var ctrl in PriorityToolbarControls)
            {
                if (ctrl != null && !toolbarPanel.Controls.Contains(ctrl))
                {
                    toolbarPanel.Controls.Add(ctrl);
                }
            }

            RearrangeToolbarButtons();
        }
        
        protected void RearrangeToolbarButtons()
        {
            if (toolbarPanel == null) return;
            
            var predefinedButtons = new System.Windows.Forms.Control[] 
            { 
                btnNew, btnEdit, btnDelete, btnRefresh, btnPrint, btnExportExcel 
            };
            
            var allVisibleControls = new System.Collections.Generic.List<System.Windows.Forms.Control>();
            
            // Add priority controls first
            foreach (var ctrl in PriorityToolbarControls)
            {
                if (ctrl != null && ctrl.Visible) allVisibleControls.Add(ctrl);
            }
            
            // Add predefined buttons
            foreach (var btn in predefinedButtons)
            {
                if (btn != null && btn.Visible) allVisibleControls.Add(btn);
            }
            
            // Add any other extra controls
            foreach (System.Windows.Forms.Control ctrl in toolbarPanel.Controls)
            {
                if (ctrl.Visible && !allVisibleControls.Contains(ctrl))
                {
                    allVisibleControls.Add(ctrl);
                }
            }
            
            int x = 10;
            foreach (var ctrl in allVisibleControls)
            {
                // Dikeyde ortala, yatayda yan yana diz
                int y = (60 - ctrl.Height) / 2;
                ctrl.Location = new System.Drawing.Point(x, y);
                x += ctrl.Width + 6;
            }
        }

        private void btnNew_Click(object sender, EventArgs e)
        {
            OnNewRecord();
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            OnEditRecord();
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            OnDeleteRecord();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            RefreshData();
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
            OnPrintRecord();
        }

        private void btnExportExcel_Click(object sender, EventArgs e)
        {
            OnExportExcel();
        }

        private void MainGridView_DoubleClick(object sender, EventArgs e)
        {
            OnEditRecord();
        }

        private bool HasFormPermission(PermissionAction action)
        {
            if (!FormModule.HasValue || MainForm.ActiveProfile == null)
                return true;
            return MainForm.ActiveProfile.HasPermission(FormModule.Value, action);
        }

        /// <summary>
        /// Üst alana sürükleyerek formu taşıma
        /// </summary>
        private void BaseListForm_MouseDown(object sender, MouseEventArgs e)
        {
            const int WM_NCLBUTTONDOWN = 0xA1;
            const int HTCAPTION = 0x2;

            if (e.Button == MouseButtons.Left && e.Y <= 30)
            {
                Message m = Message.Create(this.Handle, WM_NCLBUTTONDOWN,
                    new IntPtr(HTCAPTION), IntPtr.Zero);
                DefWndProc(ref m);
            }
        }

        #region Keyboard Shortcuts

        /// <summary>
        /// Keyboard kısayolları - Profesyonel masaüstü davranışı
        /// F5 = Yenile, Delete = Sil, Insert/Ctrl+N = Yeni, F2/Enter = Düzenle, Ctrl+F = Filtre, Ctrl+E = Excel, Esc = Seçimi Temizle
        /// </summary>
        private void BaseListForm_KeyDown(object sender, KeyEventArgs e)
        {
            // F5 = Yenile
            if (e.KeyCode == Keys.F5)
            {
                RefreshData();
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            // Insert veya Ctrl+N = Yeni
            if (e.KeyCode == Keys.Insert || (e.Control && e.KeyCode == Keys.N))
            {
                if (ShowNewButton && HasFormPermission(PermissionAction.Insert))
                {
                    OnNewRecord();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
                return;
            }

            // F2 veya Enter = Düzenle
            if (e.KeyCode == Keys.F2 || (e.KeyCode == Keys.Return))
            {
                if (ShowEditButton && mainGridView != null && mainGridView.FocusedRowHandle >= 0)
                {
                    OnEditRecord();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
                return;
            }

            // Delete = Sil
            if (e.KeyCode == Keys.Delete)
            {
                if (ShowDeleteButton && HasFormPermission(PermissionAction.Delete) && mainGridView != null && mainGridView.FocusedRowHandle >= 0)
                {
                    OnDeleteRecord();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
                return;
            }

            // Ctrl+F = Filtre alanına odaklan
            if (e.Control && e.KeyCode == Keys.F)
            {
                if (mainGridView != null && ShowAutoFilterRow)
                {
                    mainGridView.FocusedColumn = mainGridView.VisibleColumns[0];
                    mainGridView.ShowFilterEditor(mainGridView.VisibleColumns[0]);
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
                return;
            }

            // Ctrl+E = Excel'e aktar
            if (e.Control && e.KeyCode == Keys.E)
            {
                if (ShowExportExcelButton)
                {
                    OnExportExcel();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
                return;
            }

            // Escape = Seçimi temizle
            if (e.KeyCode == Keys.Escape)
            {
                if (mainGridView != null)
                {
                    mainGridView.ClearSelection();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
                return;
            }
        }
        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            
            // Toolbar için Header renginden
            using (var headerBrush = new System.Drawing.SolidBrush(BackColor))
            {
                e.Graphics.FillRectangle(headerBrush, 0, 0, Width, 30);
            }

            // Content alanı için beyaz arka plan
            using (var contentBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White))
            {
                e.Graphics.FillRectangle(contentBrush, 0, 30, Width, Height - 30);
            }
        }

        private void ApplyToolbarLocalization()
        {
            if (toolbarPanel == null) return;

            if (btnNew != null) btnNew.Text = "➕ " + LanguageManager.T("Common.New");
            if (btnEdit != null) btnEdit.Text = "✏ " + LanguageManager.T("Common.Edit");
            if (btnDelete != null) btnDelete.Text = "🗑 " + LanguageManager.T("Common.Delete");
            if (btnRefresh != null) btnRefresh.Text = "🔄 " + LanguageManager.T("Common.Refresh");
            if (btnPrint != null) btnPrint.Text = "🖨 " + LanguageManager.T("Common.Print");
            if (btnExportExcel != null) btnExportExcel.Text = "📊 " + LanguageManager.T("Common.ExportExcel");
            if (_menuAuditHistory != null) _menuAuditHistory.Text = LanguageManager.T("Common.AuditHistory");
        }

        protected virtual void ApplyLocalization()
        {
            // Child formlar kendi lokalizasyonlarını override ederek uygular.
        }

        protected virtual void ApplyGridLocalization()
        {
            // Grid column caption'larını lokalize eden base-level hook.
        }

        /// <summary>
        /// Generic "Durum" (boolean Status) kolonu için sabit lokalize caption + custom display text +
        /// read-only edit uygular. Tüm master listelerde aynı görünüm.
        /// </summary>
        private void ApplyStatusColumnSettings()
        {
            if (mainGridView == null || mainGridControl == null)
                return;

            DevExpress.XtraEditors.Repository.RepositoryItemTextEdit sharedStatusEdit = null;

            foreach (GridColumn column in mainGridView.Columns)
            {
                if (column == null || string.IsNullOrWhiteSpace(column.FieldName))
                    continue;

                if (!string.Equals(column.FieldName, "Status", StringComparison.OrdinalIgnoreCase))
                    continue;

                column.Caption = LanguageManager.T("BaseList.StatusColumn");
                column.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
                column.Width = Math.Max(column.Width, 80);

                // Sabit read-only edit — kolon bool olmasına rağmen gösterim metin (Aktif/Pasif)
                try
                {
                    if (sharedStatusEdit == null)
                    {
                        sharedStatusEdit = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
                        sharedStatusEdit.ReadOnly = true;
                        mainGridControl.RepositoryItems.Add(sharedStatusEdit);
                    }
                    column.ColumnEdit = sharedStatusEdit;
                }
                catch { /* ignore — default editor kullanılır */ }
            }

            mainGridView.CustomColumnDisplayText -= BaseListForm_CustomColumnDisplayText;
            mainGridView.CustomColumnDisplayText += BaseListForm_CustomColumnDisplayText;
        }

        private void BaseListForm_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            if (e.Column == null || string.IsNullOrWhiteSpace(e.Column.FieldName) || e.Value == null)
                return;

            if (string.Equals(e.Column.FieldName, "Status", StringComparison.OrdinalIgnoreCase))
            {
                if (e.Value is bool isActive)
                {
                    e.DisplayText = isActive
                        ? LanguageManager.T("BaseList.StatusActive")
                        : LanguageManager.T("BaseList.StatusPassive");
                }
            }
        }

        #region DevExpress Grid Event Handlers

        protected void SetGridControl(DevExpress.XtraGrid.GridControl gridControl, DevExpress.XtraGrid.Views.Grid.GridView gridView)
        {
            mainGridControl = gridControl;
            mainGridView = gridView;
        }

        /// <summary>
        /// ID kolonu varsa kayıtları ID'ye göre azalan sıralar (en yeni kayıt başta).
        /// </summary>
        protected void ApplyDefaultSort()
        {
            try
            {
                if (mainGridView == null) return;
                var idCol = mainGridView.Columns["ID"];
                if (idCol == null) return;
                idCol.SortOrder = DevExpress.Data.ColumnSortOrder.Descending;
            }
            catch { }
        }

        #endregion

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
        /// Designer support - do not edit the contents of this method
        /// </summary>
        protected Panel toolbarPanel;
        protected SimpleButton btnNew;
        protected SimpleButton btnEdit;
        protected SimpleButton btnDelete;
        protected SimpleButton btnRefresh;
        protected SimpleButton btnPrint;
        protected SimpleButton btnExportExcel;

        protected void InitializeComponent()
        {
            this.toolbarPanel = new System.Windows.Forms.Panel();
            this.btnExportExcel = new DevExpress.XtraEditors.SimpleButton();
            this.btnPrint = new DevExpress.XtraEditors.SimpleButton();
            this.btnRefresh = new DevExpress.XtraEditors.SimpleButton();
            this.btnDelete = new DevExpress.XtraEditors.SimpleButton();
            this.btnEdit = new DevExpress.XtraEditors.SimpleButton();
            this.btnNew = new DevExpress.XtraEditors.SimpleButton();
            this.toolbarPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolbarPanel
            // 
            this.toolbarPanel.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
            this.toolbarPanel.Controls.Add(this.btnExportExcel);
            this.toolbarPanel.Controls.Add(this.btnPrint);
            this.toolbarPanel.Controls.Add(this.btnRefresh);
            this.toolbarPanel.Controls.Add(this.btnDelete);
            this.toolbarPanel.Controls.Add(this.btnEdit);
            this.toolbarPanel.Controls.Add(this.btnNew);
            this.toolbarPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.toolbarPanel.Location = new System.Drawing.Point(0, 0);
            this.toolbarPanel.Name = "toolbarPanel";
            this.toolbarPanel.Padding = new System.Windows.Forms.Padding(10);
            this.toolbarPanel.Size = new System.Drawing.Size(1000, 60);
            this.toolbarPanel.TabIndex = 0;
            // 
            // btnExportExcel
            // 
            this.btnExportExcel.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnExportExcel.Appearance.Options.UseFont = true;
            this.btnExportExcel.Location = new System.Drawing.Point(606, 13);
            this.btnExportExcel.Name = "btnExportExcel";
            this.btnExportExcel.Size = new System.Drawing.Size(120, 34);
            this.btnExportExcel.TabIndex = 5;
            this.btnExportExcel.Text = "📊 Excele Aktar";
            this.btnExportExcel.Click += new System.EventHandler(this.btnExportExcel_Click);
            // 
            // btnPrint
            // 
            this.btnPrint.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnPrint.Appearance.Options.UseFont = true;
            this.btnPrint.Location = new System.Drawing.Point(490, 13);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new System.Drawing.Size(110, 34);
            this.btnPrint.TabIndex = 4;
            this.btnPrint.Text = "🖨 Yazdır";
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnRefresh.Appearance.Options.UseFont = true;
            this.btnRefresh.Location = new System.Drawing.Point(374, 13);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(110, 34);
            this.btnRefresh.TabIndex = 3;
            this.btnRefresh.Text = "🔄 Yenile";
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnDelete.Appearance.Options.UseFont = true;
            this.btnDelete.Location = new System.Drawing.Point(258, 13);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(110, 34);
            this.btnDelete.TabIndex = 2;
            this.btnDelete.Text = "🗑 Sil";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnEdit.Appearance.Options.UseFont = true;
            this.btnEdit.Location = new System.Drawing.Point(142, 13);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(110, 34);
            this.btnEdit.TabIndex = 1;
            this.btnEdit.Text = "✏ Düzenle";
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // btnNew
            // 
            this.btnNew.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnNew.Appearance.Options.UseFont = true;
            this.btnNew.Location = new System.Drawing.Point(26, 13);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(110, 34);
            this.btnNew.TabIndex = 0;
            this.btnNew.Text = "➕ Yeni";
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
            // 
            // BaseListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 600);
            this.Controls.Add(this.toolbarPanel);
            this.Name = "BaseListForm";
            this.Text = "BaseListForm";
            this.toolbarPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
