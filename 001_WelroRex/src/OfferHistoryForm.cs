/*
 * Shows every offer recorded for one firm in a read-only grid and opens a chosen one in detail.
 * The constructor keeps the firm ID, and the Load handler localizes the close button and then
 * fills the grid. A double-click reads back the focused row's ID and type text to pick which
 * OfferShowForm to open. Normal and manual offers come from two tables and are reshaped into one
 * row shape so they can share a single list.
 */
using WelroRex.Core.Entities;
using WelroRex.Data;
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using WelroRex.Helpers;

namespace WelroRex
{
    public partial class OfferHistoryForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Firm whose offers are listed; set once in the constructor and read by both queries in
        /// LoadOfferHistory.
        /// </summary>
        private int _firmID;

        public OfferHistoryForm(int firmID, string firmName)
        {
            InitializeComponent();
            _firmID = firmID;
            // Replaces the designer title with the firm name plus the localized caption.
            this.Text = $"{firmName} - {Localization.LanguageManager.T("Form.OfferHistory.Title")}";
            this.ShowInTaskbar = false;
            // Overrides the designer's fixed border so the window can be resized.
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;

            // The handler reads cells by the property names that LoadOfferHistory projects, so
            // those names must stay in step.
            gridView1.DoubleClick += GridView1_DoubleClick;
        }

        private void OfferHistoryForm_Load(object sender, EventArgs e)
        {
            ApplyLocalization();
            LoadOfferHistory();
        }

        private void ApplyLocalization()
        {
            btnClose.Text = Localization.LanguageManager.T("Common.Close");
        }

        private void LoadOfferHistory()
        {
            // Each query calls ToList before its Select, so the projection, with its translated
            // type label and "-" placeholders, runs in memory. The DateTime? cast and ID ?? 0 give
            // the normal rows the same property types as the manual rows, which Concat requires.
            // GonderimTarihi takes the mail time, else the WhatsApp time. For example, no mail and
            // WhatsApp at 14:20 gives 14:20.
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Normal teklifleri al
                var normalOffers = db.offers
                    .Where(x => x.FirmID == _firmID)
                    .OrderByDescending(x => x.OfferDate)
                    .ToList()
                    .Select(x => new
                    {
                        OfferID = x.ID ?? 0,
                        TeklifTarihi = (DateTime?)x.OfferDate,
                        TeklifTipi = Localization.LanguageManager.T("Form.Offer.TypeNormal"),
                        MailGonderim = x.MailSendTime.HasValue ? x.MailSendTime.Value.ToString("dd.MM.yyyy HH:mm") : "-",
                        MailAdres = !string.IsNullOrEmpty(x.MailSendTo) ? x.MailSendTo : "-",
                        WhatsAppGonderim = x.WhatsAppSendTime.HasValue ? x.WhatsAppSendTime.Value.ToString("dd.MM.yyyy HH:mm") : "-",
                        WhatsAppNo = !string.IsNullOrEmpty(x.WhatsAppSendTo) ? x.WhatsAppSendTo : "-",
                        GonderimTarihi = x.MailSendTime ?? x.WhatsAppSendTime
                    }).ToList();

                // Manuel teklifleri al
                var manualOffers = db.manualOffers
                    .Where(x => x.FirmID == _firmID)
                    .OrderByDescending(x => x.OfferDate)
                    .ToList()
                    .Select(x => new
                    {
                        OfferID = x.ID,
                        TeklifTarihi = x.OfferDate,
                        TeklifTipi = Localization.LanguageManager.T("Form.Offer.TypeManual"),
                        MailGonderim = x.MailSendTime.HasValue ? x.MailSendTime.Value.ToString("dd.MM.yyyy HH:mm") : "-",
                        MailAdres = !string.IsNullOrEmpty(x.MailSendTo) ? x.MailSendTo : "-",
                        WhatsAppGonderim = x.WhatsAppSendTime.HasValue ? x.WhatsAppSendTime.Value.ToString("dd.MM.yyyy HH:mm") : "-",
                        WhatsAppNo = !string.IsNullOrEmpty(x.WhatsAppSendTo) ? x.WhatsAppSendTo : "-",
                        GonderimTarihi = x.MailSendTime ?? x.WhatsAppSendTime
                    }).ToList();

                // İki listeyi birleştir ve gönderim tarihine göre sırala
                var allOffers = normalOffers.Concat(manualOffers)
                    .OrderByDescending(x => x.GonderimTarihi)
                    .ToList();

                // In the descending sort, rows with no send time compare lowest and fall to the
                // end. OrderByDescending is stable, so tied rows keep normal offers ahead of
                // manual ones, each newest offer date first. Binding creates one column per
                // projected property.
                gridControlOfferHistory.DataSource = allOffers;

                // Teklif tarihini formatla
                if (gridView1.Columns["TeklifTarihi"] != null)
                {
                    // Only TeklifTarihi holds a real date; the send-time columns are already
                    // strings in the same pattern.
                    gridView1.Columns["TeklifTarihi"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                    gridView1.Columns["TeklifTarihi"].DisplayFormat.FormatString = "dd.MM.yyyy HH:mm";
                }

                // Lokalize sütun başlıkları
                if (gridView1.Columns["OfferID"] != null)
                    gridView1.Columns["OfferID"].Caption = Localization.LanguageManager.T("Entity.Offer.OfferNo");
                if (gridView1.Columns["TeklifTipi"] != null)
                    gridView1.Columns["TeklifTipi"].Caption = Localization.LanguageManager.T("Entity.Offer.OfferType");
                if (gridView1.Columns["MailGonderim"] != null)
                    gridView1.Columns["MailGonderim"].Caption = Localization.LanguageManager.T("Entity.Offer.MailSendTime");
                if (gridView1.Columns["MailAdres"] != null)
                    gridView1.Columns["MailAdres"].Caption = Localization.LanguageManager.T("Entity.Offer.MailAddress");
                if (gridView1.Columns["WhatsAppGonderim"] != null)
                    gridView1.Columns["WhatsAppGonderim"].Caption = Localization.LanguageManager.T("Entity.Offer.WhatsAppSendTime");
                if (gridView1.Columns["WhatsAppNo"] != null)
                    gridView1.Columns["WhatsAppNo"].Caption = Localization.LanguageManager.T("Entity.Offer.WhatsAppNo");
            }
        }

        private void GridView1_DoubleClick(object sender, EventArgs e)
        {
            // A negative handle means no data row is focused.
            var rowHandle = gridView1.FocusedRowHandle;
            if (rowHandle < 0) return;

            var offerIDValue = gridView1.GetRowCellValue(rowHandle, "OfferID");
            var teklifTipiValue = gridView1.GetRowCellValue(rowHandle, "TeklifTipi");
            
            // A normal offer stored without an ID arrives as 0 and passes this check.
            if (offerIDValue == null || offerIDValue == DBNull.Value)
            {
                BravatixMessageBox.Show(Localization.LanguageManager.T("Form.OfferHistory.InvalidOffer"));
                return;
            }

            int offerID;
            // Parsing the cell's text accepts any value whose string form is an integer.
            if (!int.TryParse(offerIDValue.ToString(), out offerID))
            {
                BravatixMessageBox.Show(Localization.LanguageManager.T("Form.OfferHistory.InvalidOfferId"));
                return;
            }

            string teklifTipi = teklifTipiValue?.ToString() ?? "Normal";
            // The cell holds translated text, so the match reuses the key that labeled manual rows
            // during loading. Any other text, including the "Normal" fallback, opens as a normal
            // offer.
            bool isManual = teklifTipi == Localization.LanguageManager.T("Form.Offer.TypeManual");

            var offerForm = isManual ? new OfferShowForm(offerID, true) : new OfferShowForm(offerID);
            // Modal with this form as owner, so the history stays blocked until the detail window
            // closes.
            offerForm.ShowDialog(this);
        }

        /// <summary>
        /// Wired to btnClose in the designer.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
