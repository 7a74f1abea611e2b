/*
 * Shows price lists in a read-only grid fed by a server-mode LINQ source, with a toolbar toggle
 * that adds inactive lists to the query. LoadData builds a fresh database context and query on
 * each call, and that context stays open while the grid reads from it, until the next load or form
 * closing disposes it. ConfigureGridColumns hides every column outside a fixed set, orders the
 * rest, sets captions, widths and date formats, and hooks a display-text handler for the list
 * type. New and edit open PriceListProcessForm as a dialog and refresh only when it returns OK,
 * while delete asks for confirmation and then calls PriceListService inside TryExecute.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.Data.Linq;
using WelroRex.Data;
using WelroRex.Core.Entities;
using WelroRex.Forms.Base;
using WelroRex.Business.Services;
using WelroRex.Helpers;
using WelroRex.Security;

namespace WelroRex.Forms.PriceList
{
    /// <summary>
    /// Fiyat listesi liste ekranı
    /// </summary>
    public partial class PriceListListForm : BaseListForm
    {
        /// <summary>
        /// Context behind the current server-mode source; it has to outlive LoadData because the
        /// grid queries through it on demand, so it is disposed only when replaced or when the form
        /// closes.
        /// </summary>
        private SuiteDbContext _listContext;
        /// <summary>
        /// While false, only rows with IsActive set are queried; the toolbar button flips it.
        /// </summary>
        private bool _showPassive = false;
        private SimpleButton _btnShowPassive;

        protected override AppPermission? FormModule => AppPermission.PriceLists;

        public PriceListListForm()
        {
            InitializeComponent();
            
            SetGridControl(gridControlList, gridView1);
            
            FormTitle = "Fiyat Listeleri";
            ShowAutoFilterRow = true;
            MultiSelect = false;
            
            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;
            ShowExportExcelButton = true;
            
            // Ek butonlar
            _btnShowPassive = new SimpleButton
            {
                Text = "Pasif Dahil",
                Name = "btnShowPassive",
                Size = new System.Drawing.Size(105, 34),
                Location = new System.Drawing.Point(335, 13),
                Appearance = { Font = new System.Drawing.Font("Tahoma", 9f), Options = { UseFont = true } }
            };
            // Each click flips the filter, relabels the button with the mode the next click
            // switches to, and reloads; e.g. the first click sets _showPassive to true, the text
            // becomes "Sadece Aktif", and the IsActive filter is dropped.
            _btnShowPassive.Click += (s, e) => 
            { 
                _showPassive = !_showPassive; 
                _btnShowPassive.Text = _showPassive ? "Sadece Aktif" : "Pasif Dahil";
                LoadData(); 
            };
            toolbarPanel.Controls.Add(_btnShowPassive);

            // Form kapatılırken DbContext'i temizle
            this.FormClosing += (s, e) =>
            {
                // Setting the field to null after disposal keeps a later ?.Dispose from touching
                // an already disposed context.
                _listContext?.Dispose();
                _listContext = null;
            };
        }

        protected override void LoadData()
        {
            // The previous context is disposed before a new one is built, so repeated loads do not
            // pile up open contexts.
            _listContext?.Dispose();
            _listContext = new SuiteDbContext(MainForm.ConnectionString);
            
            var query = _listContext.priceLists.AsQueryable();
            
            // The filter is added to the IQueryable, so it is translated into the database query
            // rather than applied in memory.
            if (!_showPassive)
                query = query.Where(p => p.IsActive);

            // KeyExpression names ID as the row key the server-mode source uses to page and locate
            // rows.
            var serverModeSource = new LinqServerModeSource
            {
                KeyExpression = "ID",
                QueryableSource = query
            };
            
            mainGridControl.DataSource = serverModeSource;
        }

        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();

            // Array order also sets the display order in the loop below.
            string[] visibleColumns = { "ID", "Code", "Name", "ListType", "StartDate", "EndDate", "IsTaxIncluded", "Priority", "IsActive" };

            foreach (GridColumn col in mainGridView.Columns)
                col.Visible = visibleColumns.Contains(col.FieldName);

            // idx advances only for columns that exist, so a missing field leaves no gap; if
            // ListType were absent, StartDate would take index 3.
            int idx = 0;
            foreach (string name in visibleColumns)
            {
                var col = mainGridView.Columns[name];
                if (col != null) col.VisibleIndex = idx++;
            }

            var colId = mainGridView.Columns["ID"];
            if (colId != null) { colId.Width = 60; colId.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center; }

            var colCode = mainGridView.Columns["Code"];
            if (colCode != null) { colCode.Caption = "Kod"; colCode.Width = 100; }

            var colName = mainGridView.Columns["Name"];
            if (colName != null) { colName.Caption = "Ad"; colName.Width = 250; }

            var colListType = mainGridView.Columns["ListType"];
            if (colListType != null) { colListType.Caption = "Tür"; colListType.Width = 80; }

            var colStartDate = mainGridView.Columns["StartDate"];
            if (colStartDate != null) { colStartDate.Caption = "Başlangıç"; colStartDate.Width = 110; colStartDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime; colStartDate.DisplayFormat.FormatString = "dd.MM.yyyy"; }

            var colEndDate = mainGridView.Columns["EndDate"];
            if (colEndDate != null) { colEndDate.Caption = "Bitiş"; colEndDate.Width = 110; colEndDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime; colEndDate.DisplayFormat.FormatString = "dd.MM.yyyy"; }

            var colTax = mainGridView.Columns["IsTaxIncluded"];
            if (colTax != null) { colTax.Caption = "KDV Dahil"; colTax.Width = 80; }

            var colPriority = mainGridView.Columns["Priority"];
            if (colPriority != null) { colPriority.Caption = "Öncelik"; colPriority.Width = 70; }

            var colActive = mainGridView.Columns["IsActive"];
            if (colActive != null) { colActive.Caption = "Aktif"; colActive.Width = 60; }

            // Unsubscribing first keeps a single handler attached even if ConfigureGridColumns
            // runs more than once.
            mainGridView.CustomColumnDisplayText -= GridView_CustomColumnDisplayText;
            mainGridView.CustomColumnDisplayText += GridView_CustomColumnDisplayText;
        }

        private void GridView_CustomColumnDisplayText(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventArgs e)
        {
            // Only a value of 1 shows as "Alış"; any other number, such as 0 or 2, shows as
            // "Satış". Null values keep the grid's default text.
            if (e.Column.FieldName == "ListType" && e.Value != null)
            {
                int typeValue = Convert.ToInt32(e.Value);
                e.DisplayText = typeValue == 1 ? "Alış" : "Satış";
            }
        }

        protected override void OnNewRecord()
        {
            using (var frm = new PriceListProcessForm())
            {
                frm.StartPosition = FormStartPosition.CenterParent;
                // The grid reloads only when the dialog reports OK; cancelling leaves the list as
                // it was.
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        protected override void OnEditRecord()
        {
            var record = GetSelectedRecord<WelroRex.Core.Entities.PriceList>();
            if (record == null)
            {
                ShowWarning("Lütfen bir fiyat listesi seçin.");
                return;
            }

            using (var frm = new PriceListProcessForm(record.ID))
            {
                frm.StartPosition = FormStartPosition.CenterParent;
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        protected override void OnDeleteRecord()
        {
            var record = GetSelectedRecord<WelroRex.Core.Entities.PriceList>();
            if (record == null)
            {
                ShowWarning("Lütfen bir fiyat listesi seçin.");
                return;
            }

            // Declining the confirmation returns before any service call is made.
            if (!BravatixMessageBox.AskDelete($"'{record.Name}' fiyat listesi silinecek. Emin misiniz?"))
                return;

            // Delete and refresh run together inside TryExecute with the given error text; if
            // Delete throws, RefreshData is skipped.
            TryExecute(() =>
            {
                new PriceListService(MainForm.ConnectionString).Delete(record.ID);
                RefreshData();
            }, "Fiyat listesi silinirken hata oluştu.");
        }

        protected override void ApplyLocalization()
        {
        }
    }
}
