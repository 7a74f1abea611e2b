/*
 * Lists product price-list headers in the grid supplied by the designer. New and edit actions open
 * ProductPriceListProcessForm and reload the list only when that dialog returns OK. Delete asks
 * for confirmation, then removes the header and all its detail lines in one database transaction.
 * The toolbar, column set-up and data loading are driven by BaseListForm through the overrides
 * below.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Data;
using WelroRex.Core.Entities;
using WelroRex.Security;
using WelroRex.Helpers;

namespace WelroRex
{
    /// <summary>
    /// Ürün Fiyat Listesi Formu - Master/Detail yapısı
    /// </summary>
    public partial class ProductPriceListForm : BaseListForm
    {
        public ProductPriceListForm()
        {
            InitializeComponent();
            // Passes the designer-created grid and view to the base list form before any grid or
            // toolbar option below is set.
            SetGridControl(gridControl1, gridView1);

            FormTitle = LanguageManager.T("Form.ProductPriceList.Title");

            // Grid özellikleri
            ShowAutoFilterRow = true;
            MultiSelect = false;

            // Toolbar butonları
            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            // Printing is turned off for this list, even though the designer styles a print
            // button.
            ShowPrintButton = false;
        }

        /// <summary>
        /// Ties the form to the Products permission, not to a separate price-list permission.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.Products;

        protected override void ApplyLocalization()
        {
            this.Text = LanguageManager.T("Form.ProductPriceList.Title");
        }

        protected override void ConfigureGridColumns()
        {
            // The base configuration runs first so the captions and hidden columns set below take
            // precedence; each column is checked for null because the row source may not supply
            // it.
            base.ConfigureGridColumns();

            // Kolonları yapılandır
            if (mainGridView.Columns["PriceType"] != null)
            {
                mainGridView.Columns["PriceType"].Caption = LanguageManager.T("Entity.ProductPriceList.PriceType");
            }
            if (mainGridView.Columns["StartDate"] != null)
            {
                mainGridView.Columns["StartDate"].Caption = LanguageManager.T("Common.StartDate");
                mainGridView.Columns["StartDate"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                // Shows the date as two-digit day and month and four-digit year, separated by
                // dots, with no time part.
                mainGridView.Columns["StartDate"].DisplayFormat.FormatString = "dd.MM.yyyy";
            }
            if (mainGridView.Columns["EndDate"] != null)
            {
                mainGridView.Columns["EndDate"].Caption = LanguageManager.T("Common.EndDate");
                mainGridView.Columns["EndDate"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                mainGridView.Columns["EndDate"].DisplayFormat.FormatString = "dd.MM.yyyy";
            }
            if (mainGridView.Columns["FirmCode"] != null)
            {
                mainGridView.Columns["FirmCode"].Caption = LanguageManager.T("Entity.Firm.Code");
            }
            if (mainGridView.Columns["FirmName"] != null)
            {
                mainGridView.Columns["FirmName"].Caption = LanguageManager.T("Entity.Firm.Name");
            }
            if (mainGridView.Columns["LineCount"] != null)
            {
                mainGridView.Columns["LineCount"].Caption = LanguageManager.T("Common.LineCount");
            }
            if (mainGridView.Columns["CreateDate"] != null)
            {
                // Audit columns stay in the row data but are hidden from users.
                mainGridView.Columns["CreateDate"].Visible = false;
            }
            if (mainGridView.Columns["CreatedBy"] != null)
            {
                mainGridView.Columns["CreatedBy"].Visible = false;
            }
        }

        protected override void OnNewRecord()
        {
            using (var processForm = new ProductPriceListProcessForm())
            {
                if (processForm.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    // Without OK, for example when the dialog is cancelled, the grid is left as it
                    // is.
                    RefreshData();
                }
            }
        }

        protected override void OnEditRecord()
        {
            var id = mainGridView.GetFocusedRowCellValue("ID");
            if (id == null)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.SelectRecordToEdit"));
                return;
            }

            // The boxed cell value is converted to int; for example, a value of 42 opens the
            // dialog for record 42.
            using (var processForm = new ProductPriceListProcessForm(Convert.ToInt32(id)))
            {
                if (processForm.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        protected override void OnDeleteRecord()
        {
            var id = mainGridView.GetFocusedRowCellValue("ID");
            // Price type and firm name are read only to fill the confirmation text; if either is
            // null, that placeholder is left empty.
            var priceType = mainGridView.GetFocusedRowCellValue("PriceType")?.ToString();
            var firmName = mainGridView.GetFocusedRowCellValue("FirmName")?.ToString();

            if (id == null)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.SelectRecordToDelete"));
                return;
            }

            if (!BravatixMessageBox.AskDelete(string.Format(LanguageManager.T("Validation.ConfirmDeletePriceList"), firmName, priceType)))
                return;

            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var idValue = Convert.ToInt32(id);
                    // Re-reading by key catches a row that was deleted after the grid was last
                    // loaded.
                    var entity = context.productPriceLists.Find(idValue);

                    if (entity == null)
                    {
                        BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.RecordNotFound"));
                        return;
                    }

                    // ÖNCELİKLE DETAYLARI MANUEL SİL - Cascade delete'e güvenme
                    var details = context.productPriceListDetails
                        .Where(x => x.PriceListId == idValue)
                        .ToList();

                    // If either SaveChanges throws, the transaction is disposed without Commit and
                    // rolls back, so detail lines are never removed without their header.
                    using (var transaction = context.Database.BeginTransaction())
                    {
                        context.productPriceListDetails.RemoveRange(details);
                        // Detail deletions are saved before the header is removed, so no detail
                        // row still points at the header when it goes.
                        context.SaveChanges();
                        context.productPriceLists.Remove(entity);

                        context.SaveChanges();
                        transaction.Commit();
                    }

                    // FirmId can still be read here because the removed entity object stays in
                    // memory after commit.
                    System.Diagnostics.Trace.WriteLine($"[ProductPriceList] Deleted Header={idValue}, LineCount={details.Count}, FirmId={entity.FirmId}");
                }

                // Shown and refreshed only after the context is disposed, and never on the
                // record-not-found path, which returns earlier.
                BravatixMessageBox.ShowSuccess(LanguageManager.T("Common.RecordDeleted"));
                RefreshData();
            }
            catch (Exception ex)
            {
                // Any failure in lookup, deletion or commit ends here, and the grid is not
                // refreshed.
                BravatixMessageBox.ShowError(string.Format(LanguageManager.T("Validation.DeleteError"), ex.Message));
            }
        }
    }
}
