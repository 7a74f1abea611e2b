/*
 * Lists the manual offers given to firms of the active company, newest first, with each offer's
 * line count and summed price, and lets the user add, edit or delete them. LoadData builds the
 * rows by joining offers to firms. ConfigureGridColumns then titles and formats the columns by the
 * anonymous-type property names. The New and Edit handlers open ManuelOfferProcessForm modally and
 * reload the list when it closes. Delete asks for confirmation, then removes an offer's detail
 * lines together with the offer.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex
{
    /// <summary>
    /// Manuel teklif listesi (menü «Kasap İşlemleri › Manuel Teklif»): aktif şirketin firmalarına verilmiş manuel
    /// teklifler; Yeni/Düzenle ManuelOfferProcessForm'u açar, Sil teklifi satırlarıyla siler.
    /// </summary>
    public class ManuelOfferListForm : BaseListForm
    {
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;

        protected override AppPermission? FormModule => AppPermission.KasapDefinitions;

        public ManuelOfferListForm()
        {
            InitializeListComponents();
            SetGridControl(gridControl1, gridView1);

            FormTitle = LanguageManager.T("Form.ManuelOffer.ListTitle");
            ShowAutoFilterRow = true;
            // Single selection matches the edit and delete handlers, which act only on the focused
            // row.
            MultiSelect = false;
            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;
        }

        private void InitializeListComponents()
        {
            gridControl1 = new DevExpress.XtraGrid.GridControl();
            gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            ((System.ComponentModel.ISupportInitialize)gridControl1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridView1).BeginInit();
            SuspendLayout();

            gridControl1.Dock = DockStyle.Fill;
            gridControl1.MainView = gridView1;
            gridControl1.Name = "gridControl1";
            gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridView1 });
            gridView1.GridControl = gridControl1;
            gridView1.Name = "gridView1";
            gridView1.OptionsBehavior.Editable = false;
            gridView1.OptionsView.ShowGroupPanel = false;

            ClientSize = new Size(1000, 600);
            Controls.Add(gridControl1);
            // Child index 0 puts the grid at the top of the z-order, so with Dock Fill it takes
            // whatever space the form's other docked controls leave.
            Controls.SetChildIndex(gridControl1, 0);
            Name = "ManuelOfferListForm";
            Text = LanguageManager.T("Form.ManuelOffer.ListTitle");

            ((System.ComponentModel.ISupportInitialize)gridControl1).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridView1).EndInit();
            ResumeLayout(false);
        }

        protected override void LoadData()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var companyId = MainForm.ActiveCompanyId;
                // The inner join keeps only offers whose firm belongs to the active company; an
                // offer whose firm row is missing is dropped as well.
                var rows = (from o in context.manualOffers
                            join f in context.firms on o.FirmID equals f.ID
                            where f.CompanyId == companyId
                            orderby o.ID descending
                            select new
                            {
                                o.ID,
                                o.OfferDate,
                                FirmCode = f.Code,
                                FirmName = f.Definition,
                                LineCount = context.manualOfferDetails.Count(d => d.OfferID == o.ID),
                                Total = context.manualOfferDetails.Where(d => d.OfferID == o.ID).Sum(d => d.Price) ?? 0m,
                                o.MailSendTime,
                                o.WhatsAppSendTime
                            })
                            .ToList();
                mainGridControl.DataSource = rows;
            }
        }

        /// <summary>
        /// Captions and formats are looked up by field name, so these names must match the property
        /// names of the rows built in LoadData.
        /// </summary>
        protected override void ConfigureGridColumns()
        {
            // The base setup runs first, and the captions and formats below are applied on top of
            // it.
            base.ConfigureGridColumns();
            SetCaption("OfferDate", "Form.ManuelOffer.OfferDate");
            SetCaption("FirmCode", "Entity.Firm.Code");
            SetCaption("FirmName", "Entity.Firm.Name");
            SetCaption("LineCount", "Common.LineCount");
            SetCaption("Total", "Form.ManuelOffer.Price");
            SetCaption("MailSendTime", "Form.ManuelOffer.MailSendTime");
            SetCaption("WhatsAppSendTime", "Form.ManuelOffer.WhatsAppSendTime");
            var totalCol = mainGridView.Columns["Total"];
            if (totalCol != null)
            {
                totalCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                totalCol.DisplayFormat.FormatString = "N2";
            }
            var dateCol = mainGridView.Columns["OfferDate"];
            if (dateCol != null)
            {
                dateCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                dateCol.DisplayFormat.FormatString = "dd.MM.yyyy";
            }
        }

        /// <summary>
        /// A field with no matching column is skipped, so a renamed property leaves its column
        /// untitled rather than throwing.
        /// </summary>
        private void SetCaption(string field, string key)
        {
            var col = mainGridView.Columns[field];
            if (col != null)
                col.Caption = LanguageManager.T(key);
        }

        protected override void OnNewRecord()
        {
            using (var form = new ManuelOfferProcessForm())
            {
                form.StartPosition = FormStartPosition.CenterParent;
                form.ShowDialog(this);
            }
            // The list is reloaded however the dialog closed, so saved changes appear without
            // checking the dialog result.
            RefreshData();
        }

        protected override void OnEditRecord()
        {
            var id = mainGridView.GetFocusedRowCellValue("ID");
            if (id == null)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.SelectRecordToEdit"));
                return;
            }

            using (var form = new ManuelOfferProcessForm())
            {
                // The offer ID is set before ShowDialog, so it is already in place when the dialog
                // loads.
                form._OfferId = Convert.ToInt32(id);
                form.StartPosition = FormStartPosition.CenterParent;
                form.ShowDialog(this);
            }
            RefreshData();
        }

        protected override void OnDeleteRecord()
        {
            var id = mainGridView.GetFocusedRowCellValue("ID");
            // The firm name only fills the confirmation text; if it is null, string.Format shows
            // it as empty.
            var firmName = mainGridView.GetFocusedRowCellValue("FirmName")?.ToString();
            if (id == null)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.SelectRecordToDelete"));
                return;
            }

            if (!BravatixMessageBox.AskDelete(string.Format(LanguageManager.T("Form.ManuelOffer.DeleteConfirm"), firmName)))
                return;

            TryExecute(() =>
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var offerId = Convert.ToInt32(id);
                    var offer = context.manualOffers.Find(offerId);
                    // An offer that is already gone ends the delete silently, with no message and
                    // no refresh.
                    if (offer == null)
                        return;
                    // Detail lines are marked for removal before the offer, and both go out in the
                    // single SaveChanges below.
                    context.manualOfferDetails.RemoveRange(context.manualOfferDetails.Where(d => d.OfferID == offerId));
                    context.manualOffers.Remove(offer);
                    context.SaveChanges();
                }
                ShowInfo(LanguageManager.T("Common.RecordDeleted"));
                RefreshData();
            }, LanguageManager.T("Validation.DeleteError"));
        }
    }
}
