/*
 * A WinForms list screen for quotes, built on BaseListForm with a DevExpress grid bound in server
 * mode to the quote list view. LoadData rebuilds a query-backed data source on each refresh, by
 * default limited to the last 90 days, which a toolbar button can switch off. ConfigureGridColumns
 * sets captions, order and formats, and a display-text handler shows the enum columns through
 * LanguageManager. Edit, new, delete and convert-to-order actions open modal process forms or
 * change the database, then reload the grid. The delete path first blocks on closed fiscal
 * periods, then removes each quote's child rows together with the quote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Data.ViewModels;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Security;
using WelroRex.Localization;

namespace WelroRex.Forms
{

    public class QuoteListForm : BaseListForm
    {
        /// <summary>
        /// Kept as a field rather than in a using block because the server-mode source set up in
        /// LoadData queries it on demand while the grid is bound; LoadData disposes the previous
        /// instance before creating the next.
        /// </summary>
        private SuiteDbContext _listContext;
        private DevExpress.XtraEditors.SimpleButton _btnShowAll;
        /// <summary>
        /// False by default, meaning only quotes from the last 90 days are loaded; the show-all
        /// button flips it.
        /// </summary>
        private bool _showAllData;
        private DevExpress.XtraEditors.SimpleButton _btnNewTransaction;

        /// <summary>
        /// Reports the Quotes permission module to the base form.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.Quotes;

        public QuoteListForm()
        {
            // Must run before SetGridControl, since gridControl1 and gridView1 are only created
            // inside InitializeComponent.
            InitializeComponent();
            SetGridControl(gridControl1, gridView1);

            FormTitle = LanguageManager.T("Form.Quote.ListTitle");
            ShowAutoFilterRow = true;
            MultiSelect = true;
            ShowToolbar = true;
            // The base New button is hidden; new quotes are created through the button added by
            // AddNewTransactionButton instead.
            ShowNewButton = false;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = true;

            AddNewTransactionButton();

            _btnShowAll = new DevExpress.XtraEditors.SimpleButton();
            _btnShowAll.Text = "Tüm Kayıtlar";
            _btnShowAll.Name = "btnShowAll";
            _btnShowAll.Size = new System.Drawing.Size(115, 34);
            _btnShowAll.Location = new System.Drawing.Point(610, 13);
            _btnShowAll.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            _btnShowAll.Appearance.Options.UseFont = true;
            // Each click flips the date filter, switches the caption to name the other mode, and
            // reloads so the grid matches the new flag.
            _btnShowAll.Click += (s, e) =>
            {
                _showAllData = !_showAllData;
                _btnShowAll.Text = _showAllData ? "Son 90 Gün" : "Tüm Kayıtlar";
                LoadData();
            };

            toolbarPanel.Controls.Add(_btnShowAll);
        }

        /// <summary>
        /// Each call makes a fresh context, checks that a quote table exists, and binds a new
        /// server-mode source over the (optionally date-filtered) quote list view.
        /// </summary>
        protected override void LoadData()
        {
            try
            {
                ShowLoading(LanguageManager.T("Form.Quote.Loading"));
                // Called before the context is built, on every load, with the same connection
                // string the context uses.
                Helpers.CompanySchema.EnsureBravatixTableNames(MainForm.ConnectionString);

                _listContext?.Dispose();
                _listContext = new SuiteDbContext(MainForm.ConnectionString);

                // OBJECT_ID yields non-null when a user table by that name exists, so the query
                // returns 1 if either table name is present and 0 if neither is.
                int tableExists = _listContext.Database.SqlQuery<int>("SELECT CASE WHEN OBJECT_ID(N'dbo.Bravatix_Quotes', N'U') IS NOT NULL OR OBJECT_ID(N'dbo.quotes', N'U') IS NOT NULL THEN 1 ELSE 0 END").FirstOrDefault();

                if (tableExists == 0)
                {
                    HideLoading();
                    BravatixMessageBox.ShowWarning(LanguageManager.T("Form.Quote.TableNotFound"), LanguageManager.T("MsgTitle.Warning"));
                    // Loading is hidden before the warning so the indicator does not stay over the
                    // dialog; no data source is assigned on this path.
                    return;
                }

                var query = _listContext.quoteListViews.AsQueryable();

                // [SON-90-GÜN] Varsayılan: son 90 gün
                if (!_showAllData)
                {
                    // Today is midnight, so the cutoff is midnight 90 days earlier, and because
                    // the filter uses >= a quote dated exactly on that day is still shown. Holding
                    // it in a local lets the query translate it as a parameter.
                    var cutoff = System.DateTime.Today.AddDays(-90);
                    query = query.Where(x => x.QuoteDate >= cutoff);
                }

                // Server mode does not load all rows: the grid sends paging, sorting and filtering
                // to the query as the user works, and the ID key tells it which row is which
                // across those requests.
                var ds = new DevExpress.Data.Linq.LinqServerModeSource
                {
                    KeyExpression = "ID",
                    QueryableSource = query
                };

                mainGridControl.DataSource = ds;

                HideLoading();
            }
            catch (Exception ex)
            {
                HideLoading();
                // If the exception has no inner exception, the null message concatenates as empty
                // text after the "Inner:" label.
                BravatixMessageBox.ShowError(LanguageManager.T("Form.Quote.LoadError") + "\n" + ex.Message + "\n\nInner: " + (ex.InnerException?.Message), null);
            }
        }

        private void QuoteListForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            _listContext?.Dispose();
            _listContext = null;
        }

        /// <summary>
        /// Columns are looked up by field name, and any column the view does not have is simply
        /// skipped, so each block here is independent of the others.
        /// </summary>
        protected override void ConfigureGridColumns()
        {
            try
            {
                if (!(mainGridControl.MainView is GridView gridView))
                    return;

                // Multi-select etkinleştir
                gridView.OptionsSelection.MultiSelect = true;
                // Checkbox selection is what lets GetSelectedQuotes return several rows for a bulk
                // delete.
                gridView.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CheckBoxRowSelect;
                gridView.OptionsSelection.CheckBoxSelectorColumnWidth = 35;

                // CustomColumnDisplayText - DocumentType ve Status için
                gridView.CustomColumnDisplayText += MainGridView_CustomColumnDisplayText;

                // ID kolonu gizle
                var colId = gridView.Columns["ID"];
                if (colId != null)
                    colId.Visible = false;

                // Teklif No
                var colNo = gridView.Columns["QuoteNumber"];
                if (colNo != null)
                {
                    colNo.Caption = LanguageManager.T("Entity.Quote.QuoteNumber");
                    // Visible indexes 0 through 6 across the following blocks fix the
                    // left-to-right order: number, date, valid-until, type, firm, currency,
                    // status.
                    colNo.VisibleIndex = 0;
                    colNo.Width = 130;
                }

                // Tarih
                var colDate = gridView.Columns["QuoteDate"];
                if (colDate != null)
                {
                    colDate.Caption = LanguageManager.T("Common.Date");
                    colDate.VisibleIndex = 1;
                    colDate.Width = 100;
                    colDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                    colDate.DisplayFormat.FormatString = "dd.MM.yyyy";
                }

                // Geçerlilik Tarihi
                var colValidUntil = gridView.Columns["ValidUntilDate"];
                if (colValidUntil != null)
                {
                    colValidUntil.Caption = LanguageManager.T("Entity.Quote.ValidUntil");
                    colValidUntil.VisibleIndex = 2;
                    colValidUntil.Width = 100;
                    colValidUntil.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                    colValidUntil.DisplayFormat.FormatString = "dd.MM.yyyy";
                }

                // Belge Tipi
                var colDocType = gridView.Columns["DocumentType"];
                if (colDocType != null)
                {
                    colDocType.Caption = LanguageManager.T("Common.Type");
                    colDocType.VisibleIndex = 3;
                    colDocType.Width = 120;
                }

                // Firma
                var colFirm = gridView.Columns["FirmName"];
                if (colFirm != null)
                {
                    colFirm.Caption = LanguageManager.T("Common.Firm");
                    colFirm.VisibleIndex = 4;
                    colFirm.Width = 220;
                    colFirm.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
                }

                // Döviz
                var colCurrency = gridView.Columns["CurrencyName"];
                if (colCurrency != null)
                {
                    colCurrency.Caption = LanguageManager.T("Common.Currency");
                    colCurrency.VisibleIndex = 5;
                    colCurrency.Width = 100;
                    colCurrency.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
                }

                // Durum
                var colStatus = gridView.Columns["Status"];
                if (colStatus != null)
                {
                    colStatus.Caption = LanguageManager.T("Common.Status");
                    colStatus.VisibleIndex = 6;
                    colStatus.Width = 120;
                    colStatus.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
                }

                // Gizli kolonlar
                var hiddenCols = new[] { "Description", "CreateDate", "CreatedBy", "UpdateDate", "UpdatedBy", "FirmId", "Currency" };
                foreach (var colName in hiddenCols)
                {
                    var col = gridView.Columns[colName];
                    if (col != null) col.Visible = false;
                }

                // Sıralama
                if (colDate != null)
                {
                    // Newest quotes first. In server mode this sort is sent to the database query.
                    colDate.SortOrder = DevExpress.Data.ColumnSortOrder.Descending;
                }

                gridView.BestFitColumns();
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Common.GridConfigError") + "\n" + ex.Message, null);
            }
        }

        private void MainGridView_CustomColumnDisplayText(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventArgs e)
        {
            // Both checks run on every cell, but only one can match a given column; a null value
            // keeps the grid's default text.
            if (e.Column.FieldName == "DocumentType" && e.Value != null)
            {
                // Casts the raw cell value straight to the enum, so the column must carry a value
                // that unboxes to DocumentType; the same holds for QuoteStatus below.
                var docType = (DocumentType)e.Value;
                e.DisplayText = LanguageManager.GetEnumText(docType);
            }

            if (e.Column.FieldName == "Status" && e.Value != null)
            {
                var status = (QuoteStatus)e.Value;
                e.DisplayText = LanguageManager.GetEnumText(status);
            }
        }

        /// <summary>
        /// Builds the bold blue new-quote button, adds it to the toolbar and registers it in the
        /// base form's PriorityToolbarControls list.
        /// </summary>
        private void AddNewTransactionButton()
        {
            _btnNewTransaction = new DevExpress.XtraEditors.SimpleButton();
            _btnNewTransaction.Text = "+ " + LanguageManager.T("Form.Quote.NewQuote");
            _btnNewTransaction.Name = "btnNewTransaction";
            _btnNewTransaction.Size = new System.Drawing.Size(150, 34);
            _btnNewTransaction.Appearance.Font = new System.Drawing.Font("Tahoma", 9.5F, System.Drawing.FontStyle.Bold);
            _btnNewTransaction.Appearance.Options.UseFont = true;
            _btnNewTransaction.Appearance.BackColor = System.Drawing.Color.FromArgb(41, 128, 185);
            _btnNewTransaction.Appearance.ForeColor = System.Drawing.Color.White;
            _btnNewTransaction.Appearance.Options.UseBackColor = true;
            _btnNewTransaction.Appearance.Options.UseForeColor = true;
            _btnNewTransaction.ImageOptions.SvgImageSize = new System.Drawing.Size(16, 16);

            var icon = Helpers.MenuIcons.GetColored("FilePlus", "#FFFFFF");
            // If no icon is returned the button keeps only its text.
            if (icon != null) _btnNewTransaction.ImageOptions.SvgImage = icon;

            // Always passes the literal 1 to OpenNewQuote.
            _btnNewTransaction.Click += (s, args) => OpenNewQuote(1);
            toolbarPanel.Controls.Add(_btnNewTransaction);
            PriorityToolbarControls.Add(_btnNewTransaction);
        }

        /// <summary>
        /// Opens the process form modally with the given value and true, and refreshes the list
        /// only when it closes with OK.
        /// </summary>
        private void OpenNewQuote(int documentTypeValue)
        {
            using (var frm = new QuoteProcessForm(documentTypeValue, true))
            {
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        /// <summary>
        /// Acts on the focused row only, not the checkbox selection; a negative handle (no row, or
        /// a group row) or a row of another type does nothing.
        /// </summary>
        protected override void OnEditRecord()
        {
            if (!(mainGridControl.MainView is GridView gridView)) return;

            int focusedRow = gridView.FocusedRowHandle;
            if (focusedRow < 0) return;

            var quote = gridView.GetRow(focusedRow) as QuoteListViewModel;
            if (quote == null) return;

            // Passes the quote's ID and false, where OpenNewQuote passes its value and true.
            using (var frm = new QuoteProcessForm(quote.ID, false))
            {
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        /// <summary>
        /// All-or-nothing on period locks: if any selected quote is dated in a closed period,
        /// nothing is deleted and every blocked quote number is listed.
        /// </summary>
        protected override void OnDeleteRecord()
        {
            var selected = GetSelectedQuotes();
            if (selected.Count == 0) return;

            // [DONEM-KILIDI] Kapalı dönem tekliflerini kontrol et
            int dCompanyId = MainForm.ActiveCompanyId ?? 0;
            var locked = selected.Where(q => !WelroRex.Business.Services.FiscalYearService.IsPeriodOpenForDate(
                MainForm.ConnectionString, q.QuoteDate, dCompanyId)).ToList();
            if (locked.Count > 0)
            {
                string lockedNos = string.Join(", ", locked.Select(q => q.QuoteNumber));
                BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.PeriodClosed") + "\n\n" + lockedNos, null);
                return;
            }

            // One quote gets a message naming its number; several get the generic message with the
            // count, e.g. three rows give the text followed by "(3 ...)".
            string msg = selected.Count == 1
                ? string.Format(LanguageManager.T("Form.Quote.DeleteConfirm"), selected[0].QuoteNumber)
                : $"{LanguageManager.T("Common.DeleteConfirmMsg")} ({selected.Count} {LanguageManager.T("Common.Record")})";

            if (!BravatixMessageBox.AskDelete(msg, null))
                return;

            try
            {
                int deletedCount = 0;

                // One context for the whole batch so every removal is written by a single
                // SaveChanges call at the end.
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    foreach (var quote in selected)
                    {
                        // A quote already gone from the database is skipped and not counted, so
                        // deletedCount can be lower than the selection size.
                        var entity = ctx.quotes.Find(quote.ID);
                        if (entity != null)
                        {
                            // Detayları sil
                            var details = ctx.quoteDetails.Where(d => d.QuoteId == quote.ID).ToList();
                            ctx.quoteDetails.RemoveRange(details);

                            // Genel masrafları sil
                            var expenses = ctx.quoteGeneralExpenses.Where(e => e.QuoteId == quote.ID).ToList();
                            ctx.quoteGeneralExpenses.RemoveRange(expenses);

                            // Genel iskontoları sil
                            var quoteDiscounts = ctx.quoteGeneralDiscounts.Where(d => d.QuoteId == quote.ID).ToList();
                            ctx.quoteGeneralDiscounts.RemoveRange(quoteDiscounts);

                            // Details, general expenses and general discounts are marked for
                            // removal before the quote itself, so no child rows of a deleted quote
                            // remain.
                            ctx.quotes.Remove(entity);
                            deletedCount++;
                        }
                    }
                    ctx.SaveChanges();
                }

                // Reloads instead of RefreshData, so a new context and data source replace the
                // ones bound before the delete.
                LoadData();

                // Zero deletions means every selected quote had already vanished, so an info
                // message is shown instead of success.
                if (deletedCount == 0)
                    BravatixMessageBox.ShowInfo(LanguageManager.T("Common.RecordNotFound"), null);
                else
                    BravatixMessageBox.ShowSuccess(LanguageManager.T("Form.Quote.DeleteSuccess"), null);
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Form.Quote.DeleteError") + "\n" + ex.Message, null);
            }
        }

        /// <summary>
        /// Returns an empty list, never null, when the view is not a GridView or nothing is
        /// selected.
        /// </summary>
        private List<QuoteListViewModel> GetSelectedQuotes()
        {
            var result = new List<QuoteListViewModel>();

            if (!(mainGridControl.MainView is GridView gridView))
                return result;

            int[] selectedRows = gridView.GetSelectedRows();
            foreach (int rowHandle in selectedRows)
            {
                // Negative handles are group or special rows with no data record, so they are left
                // out.
                if (rowHandle >= 0)
                {
                    var quote = gridView.GetRow(rowHandle) as QuoteListViewModel;
                    if (quote != null)
                        result.Add(quote);
                }
            }

            return result;
        }

        protected override void ApplyLocalization()
        {
            // The base runs first, then the title and the convert button caption are set from this
            // form's own keys.
            base.ApplyLocalization();
            this.Text = LanguageManager.T("Form.Quote.ListTitle");
            btnConvertToOrder.Text = LanguageManager.T("Form.Quote.ConvertToOrder");
        }

        /// <summary>
        /// Works on the focused row, like editing; it warns when no row is focused and refuses
        /// quotes whose status is already ConvertedToOrder.
        /// </summary>
        public void ConvertToOrder()
        {
            if (!(mainGridControl.MainView is GridView gridView)) return;

            int focusedRow = gridView.FocusedRowHandle;
            if (focusedRow < 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.Quote.SelectForConvert"), null);
                return;
            }

            var quote = gridView.GetRow(focusedRow) as QuoteListViewModel;
            if (quote == null) return;

            if (quote.Status == QuoteStatus.ConvertedToOrder)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.Quote.AlreadyConverted"), null);
                return;
            }

            if (BravatixMessageBox.AskQuestion(string.Format(LanguageManager.T("Form.Quote.ConvertToOrderConfirm"), quote.QuoteNumber), LanguageManager.T("Form.Quote.ConvertToOrder")))
            {
                // The order form gets the quote ID and two true flags; the list reloads only when
                // that form returns OK, so a cancelled conversion leaves the grid as it was.
                using (var frm = new OrderProcessForm(quote.ID, true, true))
                {
                    if (frm.ShowDialog(this) == DialogResult.OK)
                    {
                        LoadData();
                    }
                }
            }
        }

        // Designer Methods

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        /// <summary>
        /// Created and wired in InitializeComponent; its caption is replaced by the localized text
        /// in ApplyLocalization.
        /// </summary>
        private DevExpress.XtraEditors.SimpleButton btnConvertToOrder;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Releases designer components only on an explicit dispose, not on finalization, then
            // lets the base form clean up.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.btnConvertToOrder = new DevExpress.XtraEditors.SimpleButton();
            this.toolbarPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // toolbarPanel
            // 
            this.toolbarPanel.Controls.Add(this.btnConvertToOrder);
            this.toolbarPanel.Size = new System.Drawing.Size(1000, 60);
            this.toolbarPanel.Controls.SetChildIndex(this.btnConvertToOrder, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnNew, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnEdit, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnDelete, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnRefresh, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnPrint, 0);

            // Set Font for Hardcoded Buttons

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
            // 
            // gridControl1
            // 
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.Location = new System.Drawing.Point(0, 60);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(1000, 540);
            this.gridControl1.TabIndex = 2;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            // 
            // btnConvertToOrder
            // 
            this.btnConvertToOrder.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnConvertToOrder.Appearance.Options.UseFont = true;
            this.btnConvertToOrder.Location = new System.Drawing.Point(880, 13);
            this.btnConvertToOrder.Name = "btnConvertToOrder";
            this.btnConvertToOrder.Size = new System.Drawing.Size(120, 30);
            this.btnConvertToOrder.TabIndex = 6;
            this.btnConvertToOrder.Text = "Siparişe Dönüştür";
            this.btnConvertToOrder.Click += new System.EventHandler(this.btnConvertToOrder_Click);
            // 
            // QuoteListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 600);
            this.Controls.Add(this.gridControl1);
            this.Name = "QuoteListForm";
            this.Text = "Teklif Listesi";
            this.Controls.SetChildIndex(this.toolbarPanel, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Wired in InitializeComponent; forwards to the public ConvertToOrder so the same action
        /// can be started from outside the form.
        /// </summary>
        private void btnConvertToOrder_Click(object sender, EventArgs e)
        {
            ConvertToOrder();
        }
    }

}
