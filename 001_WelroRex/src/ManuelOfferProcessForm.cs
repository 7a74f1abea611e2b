/*
 * Builds a manual price offer for one firm and delivers it as a PDF. The user picks a firm and
 * adds product rows to `list`, the in-memory collection bound to the grid. Price changes for
 * checked groups, saving through `ManuelOfferService`, PDF drawing and sending all work on that
 * same list. `FirmId`, `firmName`, `_OfferId` and `pdfFilePath` carry state between the buttons.
 * Email and WhatsApp both need a PDF first, so they call `EnsurePdfAvailable`, which builds one on
 * demand. `_OfferId` is read by `LoadData` during Load, so a caller editing an existing offer must
 * set it before the form is shown.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Data;
using WelroRex.Helpers;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Windows.Forms;

namespace WelroRex
{
    public partial class ManuelOfferProcessForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Zero means no firm is chosen yet, which `btnCreatePdf_Click` rejects. It is set by the
        /// firm picker or by a loaded offer, and every firm lookup in this form pairs it with
        /// `MainForm.ActiveCompanyId`.
        /// </summary>
        public int FirmId;
        /// <summary>
        /// A value above zero marks an existing offer. `LoadData` loads it, save updates it instead
        /// of creating a new one, and only then are the email and WhatsApp send times written back.
        /// After a save it holds the id returned by the service.
        /// </summary>
        public int _OfferId;
        /// <summary>
        /// This same instance is the grid's `DataSource`. Adding, deleting and price changes modify
        /// it in place and then call `RefreshDataSource`, so replacing it without rebinding would
        /// leave the grid showing the old list.
        /// </summary>
        private List<ManualOfferDetail> list = new List<ManualOfferDetail>();
        /// <summary>
        /// Used for the PDF file name and header, the email subject and body, and the WhatsApp
        /// text. It is re-read from the database before each of those, so it follows the firm's
        /// current definition.
        /// </summary>
        private string firmName = string.Empty;
        private string firmPhone = string.Empty;
        /// <summary>
        /// Path of the last generated PDF, and null until one is made. Email and WhatsApp reuse the
        /// file as long as it still exists on disk, and only the Create PDF button rebuilds it
        /// unconditionally.
        /// </summary>
        private string pdfFilePath;

        public ManuelOfferProcessForm()
        {
            InitializeComponent();
            // Closing through this button skips saving, and changes held only in `list` are
            // discarded.
            btnExit.Click += (s, e) => Close();
        }

        /// <summary>
        /// Opens the firm picker modally and, on OK, takes the id and display name from it. It then
        /// reads the firm's definition and GSM from the database, restricted to the active company.
        /// If that query finds nothing, `FirmId` has already changed while `firmName` and
        /// `firmPhone` keep their previous values.
        /// </summary>
        private void buttonEdit1_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            using (FirmListForSelect firmListForm = new FirmListForSelect())
            {
                firmListForm.StartPosition = FormStartPosition.CenterParent;
                if (firmListForm.ShowDialog(this) == DialogResult.OK)
                {
                    int selectedFirmaIDValue = firmListForm.SeciliFirmaID;
                    this.FirmId = selectedFirmaIDValue;
                    this.btnEditFirm.Text = firmListForm.SeciliFirmaAdi;
                    
                    // Firma bilgilerini yükle
                    using (var db = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        var firma = db.firms.FirstOrDefault(f => f.ID == this.FirmId && f.CompanyId == MainForm.ActiveCompanyId);
                        if (firma != null)
                        {
                            firmName = firma.Definition;
                            firmPhone = firma.GSM ?? string.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Texts are localized before `LoadData`, so a loaded offer appears on an already
        /// translated form.
        /// </summary>
        private void ManuelOfferProcessForm_Load(object sender, EventArgs e)
        {
            ApplyLocalization();
            LoadData();
        }

        #region Lokalizasyon

        private void ApplyLocalization()
        {
            this.Text = Localization.LanguageManager.T("Form.ManuelOffer.FormTitle");
            btnSave.Text = Localization.LanguageManager.T("Common.Save");
            btnExit.Text = Localization.LanguageManager.T("Common.Cancel");
            btnCreatePdf.Text = Localization.LanguageManager.T("Form.ManuelOffer.CreatePdf");
            btnSendEmail.Text = Localization.LanguageManager.T("Form.ManuelOffer.SendEmail");
            btnAddProduct.Text = Localization.LanguageManager.T("Form.ManuelOffer.AddProduct");
            labelControl1.Text = Localization.LanguageManager.T("Form.ManuelOffer.FirmSelection");
            labelControl3.Text = Localization.LanguageManager.T("Form.ManuelOffer.ProductSelection");
            labelProductGroup.Text = Localization.LanguageManager.T("Form.ManuelOffer.ProductGroup");
            labelControl2.Text = Localization.LanguageManager.T("Form.ManuelOffer.OfferDate");
            labelControl4.Text = Localization.LanguageManager.T("Form.ManuelOffer.Price");
            labelControl5.Text = Localization.LanguageManager.T("Form.ManuelOffer.Unit");
            groupControl1.Text = Localization.LanguageManager.T("Form.ManuelOffer.PriceSettings");
            labelPriceChange.Text = Localization.LanguageManager.T("Form.ManuelOffer.PriceChange");
            btnDecreasePrice.Text = Localization.LanguageManager.T("Form.ManuelOffer.DecreasePrice");
            btnIncreasePrice.Text = Localization.LanguageManager.T("Form.ManuelOffer.IncreasePrice");
            labelGroupFilter.Text = Localization.LanguageManager.T("Form.ManuelOffer.GroupFilter");
            gridColumnProductGroup.Caption = Localization.LanguageManager.T("Form.ManuelOffer.ProductGroup");
            gridColumnProductName.Caption = Localization.LanguageManager.T("Form.ManuelOffer.ProductName");
            Unit.Caption = Localization.LanguageManager.T("Form.ManuelOffer.Unit");
            gridColumnPrice.Caption = Localization.LanguageManager.T("Form.ManuelOffer.Price");
            bbiSil.Caption = Localization.LanguageManager.T("Common.Delete");
            btnSendWhatsApp.Text = Localization.LanguageManager.T("Form.ManuelOffer.WhatsApp");
            checkedComboBoxGroups.Properties.SelectAllItemCaption = Localization.LanguageManager.T("Form.ManuelOffer.SelectAll");
            // The radio group must already contain at least two items from the designer, otherwise
            // these indexed accesses throw. The price methods tell the items apart by the value
            // "yuzde", not by position.
            radioGroupPriceType.Properties.Items[0].Description = Localization.LanguageManager.T("Form.ManuelOffer.NumericTL");
            radioGroupPriceType.Properties.Items[1].Description = Localization.LanguageManager.T("Form.ManuelOffer.PercentageType");
        }

        #endregion

        /// <summary>
        /// For a new offer (`_OfferId` of zero or less), or when the service returns null, the
        /// empty list and today's date stay in place. Otherwise firm, rows and date come from the
        /// loaded result.
        /// </summary>
        private void LoadData()
        {
            DateTime? offerDate = null;
            if (_OfferId > 0)
            {
                ManuelOfferService manuelOfferService = new ManuelOfferService(MainForm.ConnectionString);
                ManuelOfferLoadResult loadResult = manuelOfferService.LoadManuelOffer(_OfferId);

                if (loadResult != null)
                {
                    this.FirmId = loadResult.Offer.FirmID;
                    if (loadResult.Firm != null)
                    {
                        this.btnEditFirm.Text = loadResult.Firm.Definition;
                        firmName = loadResult.Firm.Definition;
                        firmPhone = loadResult.Firm.GSM ?? string.Empty;
                    }

                    // Replaced before the grid binding below, so the grid is bound directly to the
                    // loaded detail rows.
                    this.list = loadResult.Details;
                    offerDate = loadResult.Offer.OfferDate;
                }
            }

            // A null date, or no loaded offer, falls back to the current date and time; save later
            // keeps only the date part.
            this.deOfferDate.DateTime = offerDate ?? DateTime.Now;
            gridControlList.DataSource = this.list;
            gridControlList.RefreshDataSource();
        }

        /// <summary>
        /// Only the product group is validated. An empty name, empty unit or zero price still
        /// produces a row, though zero-price rows are later skipped by the price adjustments.
        /// </summary>
        private void btnAddProduct_Click(object sender, EventArgs e)
        {
            if (cmbProductGroup.SelectedItem == null || string.IsNullOrEmpty(cmbProductGroup.Text))
            {
                BravatixMessageBox.Show(Localization.LanguageManager.T("Form.ManuelOffer.SelectProductGroup"), Localization.LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            ManualOfferDetail item = new ManualOfferDetail();
            item.ProductName = tbProductName.Text;
            item.Price = cePrice.Value;
            item.Unit = teUnit.Text;
            // The group is stored as the combo's display text. The price buttons match it exactly
            // against the checked values of `checkedComboBoxGroups`, so both controls must use the
            // same strings for a row to be adjusted.
            item.ProductGroup = cmbProductGroup.Text;

            list.Add(item);
            gridControlList.RefreshDataSource();
        }

        /// <summary>
        /// A right click first moves focus to the row under the cursor, because `DeleteRow` acts on
        /// the focused row. The popup is then shown at the screen cursor position, and clicks
        /// outside data rows open nothing.
        /// </summary>
        private void gridView1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo hitInfo = gridView1.CalcHitInfo(e.Location);
                if (hitInfo.InRow)
                {
                    gridView1.FocusedRowHandle = hitInfo.RowHandle;
                    popupMenu1.ShowPopup(System.Windows.Forms.Control.MousePosition);
                }
            }
        }

        private void bbiSil_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            DeleteRow();
        }

        /// <summary>
        /// Negative row handles are not data rows, so nothing is removed for them. The row object
        /// is removed from `list` by reference and the grid is refreshed to drop it.
        /// </summary>
        private void DeleteRow()
        {
            int focusedRow = gridView1.FocusedRowHandle;
            if (focusedRow >= 0)
            {
                ManualOfferDetail item = gridView1.GetRow(focusedRow) as ManualOfferDetail;
                if (item != null)
                {
                    list.Remove(item);
                }
                gridControlList.RefreshDataSource();
            }
        }

        /// <summary>
        /// Adjusts every row whose group is checked and whose price is above zero, then rounds the
        /// result to a whole number with `Math.Round`'s default to-even midpoint rule. For example,
        /// 150 with 10 percent gives 150 + 1500/100 = 165, and 150 with a fixed 7.5 gives 157.5,
        /// which rounds to 158.
        /// </summary>
        private void btnIncreasePrice_Click(object sender, EventArgs e)
        {
            const int yuzdeCarpan = 100;

            // A zero change amount is refused with a message before any group check, so the list
            // is left untouched.
            if (spinEditPriceChange.Value > 0)
            {
                List<string> selectedGroups = GetSelectedGroups();

                if (selectedGroups.Count == 0)
                {
                    BravatixMessageBox.Show(Localization.LanguageManager.T("Form.ManuelOffer.SelectAtLeastOneGroup"), Localization.LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // The exact string "yuzde" selects the percentage mode; any other radio value is
                // treated as a fixed amount added to the price.
                bool isPercentage = radioGroupPriceType.EditValue.ToString() == "yuzde";

                foreach (var item in list)
                {
                    if (selectedGroups.Contains(item.ProductGroup))
                    {
                        // A null price fails this comparison just as zero does, so rows without a
                        // price, or reduced to zero by a decrease, are never raised again.
                        if (item.Price > 0)
                        {
                            if (isPercentage)
                            {
                                item.Price = item.Price + ((item.Price * spinEditPriceChange.Value) / yuzdeCarpan);
                            }
                            else
                            {
                                item.Price = item.Price + spinEditPriceChange.Value;
                            }

                            item.Price = Math.Round(item.Price.Value, 0);
                        }
                    }
                }
                gridControlList.RefreshDataSource();
            }
            else
            {
                BravatixMessageBox.Show(Localization.LanguageManager.T("Form.ManuelOffer.EnterValidIncreaseAmount"));
            }
        }

        /// <summary>
        /// Mirrors the increase but subtracts, then rounds and clamps at zero. For example, 150
        /// with 10 percent gives 135, 150 with a fixed 200 gives -50 and becomes 0, and a
        /// percentage above 100 also ends at 0.
        /// </summary>
        private void btnDecreasePrice_Click(object sender, EventArgs e)
        {
            const int yuzdeCarpan = 100;

            if (spinEditPriceChange.Value > 0)
            {
                List<string> selectedGroups = GetSelectedGroups();

                if (selectedGroups.Count == 0)
                {
                    BravatixMessageBox.Show(Localization.LanguageManager.T("Form.ManuelOffer.SelectAtLeastOneGroup"), Localization.LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                bool isPercentage = radioGroupPriceType.EditValue.ToString() == "yuzde";

                foreach (var item in list)
                {
                    if (selectedGroups.Contains(item.ProductGroup))
                    {
                        if (item.Price > 0)
                        {
                            if (isPercentage)
                            {
                                item.Price = item.Price - ((item.Price * spinEditPriceChange.Value) / yuzdeCarpan);
                            }
                            else
                            {
                                item.Price = item.Price - spinEditPriceChange.Value;
                            }

                            // The clamp keeps prices from going negative. Since the increase skips
                            // rows at zero, a row clamped here stays at zero until its price is
                            // edited by hand.
                            item.Price = Math.Max(0, Math.Round(item.Price.Value, 0));
                        }
                    }
                }
                gridControlList.RefreshDataSource();
            }
            else
            {
                BravatixMessageBox.Show(Localization.LanguageManager.T("Form.ManuelOffer.EnterValidDecreaseAmount"));
            }
        }

        /// <summary>
        /// Collects the values, not the display texts, of the checked items as strings, in list
        /// order. An empty result makes both price buttons stop with a warning.
        /// </summary>
        private List<string> GetSelectedGroups()
        {
            List<string> selectedGroups = new List<string>();

            foreach (CheckedListBoxItem item in checkedComboBoxGroups.Properties.Items)
            {
                if (item.CheckState == CheckState.Checked)
                {
                    selectedGroups.Add(item.Value.ToString());
                }
            }

            return selectedGroups;
        }

        #region Kaydet, PDF, Email, WhatsApp

        /// <summary>
        /// A null id tells the service to create a new offer; otherwise the existing one is
        /// updated. Only the date part of the offer date is passed, and the returned id is stored
        /// before the form closes.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            ManuelOfferService manuelOfferService = new ManuelOfferService(MainForm.ConnectionString);

            int? offerIdParam = _OfferId > 0 ? _OfferId : (int?)null;

            int offerId = manuelOfferService.SaveManuelOffer(
                offerIdParam,
                FirmId,
                deOfferDate.DateTime.Date,
                list);

            _OfferId = offerId;

            BravatixMessageBox.Show(Localization.LanguageManager.T("Form.ManuelOffer.SaveSuccess"));
            this.Close();
        }

        /// <summary>
        /// Requires a chosen firm and at least one row. It then refreshes the firm name from the
        /// database so the file name and header match the stored firm. The PDF is generated, and if
        /// the file exists it is opened with the program associated with .pdf. Any failure,
        /// including from the database, is shown as a PDF error message.
        /// </summary>
        private void btnCreatePdf_Click(object sender, EventArgs e)
        {
            if (FirmId == 0)
            {
                BravatixMessageBox.Show(Localization.LanguageManager.T("Validation.SelectFirm"), Localization.LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (list == null || list.Count == 0)
            {
                BravatixMessageBox.Show(Localization.LanguageManager.T("Form.ManuelOffer.AddAtLeastOneProduct"), Localization.LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var firma = db.firms.FirstOrDefault(f => f.ID == FirmId && f.CompanyId == MainForm.ActiveCompanyId);
                    if (firma != null)
                    {
                        firmName = firma.Definition;
                        firmPhone = firma.GSM ?? string.Empty;
                    }
                }

                pdfFilePath = GeneratePdf();

                BravatixMessageBox.Show(Localization.LanguageManager.T("Form.ManuelOffer.PdfCreated"), Localization.LanguageManager.T("MsgTitle.Success"), MessageBoxButtons.OK, MessageBoxIcon.Information);

                if (File.Exists(pdfFilePath))
                {
                    System.Diagnostics.Process.Start(pdfFilePath);
                }
            }
            catch (Exception ex)
            {
                BravatixMessageBox.Show(Localization.LanguageManager.T("Form.ManuelOffer.PdfError") + ": " + ex.Message, Localization.LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Draws the offer on A4 pages with PdfSharp and saves it under a "WelroRex" folder in the
        /// user's temp directory. The file name combines the sanitized firm name with a timestamp
        /// to the second, so two PDFs made within the same second for the same firm share a path
        /// and the later one replaces the earlier. Returns the full path.
        /// </summary>
        private string GeneratePdf()
        {
            // Spaces and every character invalid in file names become underscores. For example, "A
            // B/C" turns into "A_B_C".
            string safeFirmName = firmName.Replace(" ", "_");
            foreach (char invalidChar in Path.GetInvalidFileNameChars())
            {
                safeFirmName = safeFirmName.Replace(invalidChar, '_');
            }
            string fileName = string.Format("Manuel_Teklif_{0}_{1:yyyyMMdd_HHmmss}.pdf", safeFirmName, DateTime.Now);
            string tempPath = Path.Combine(Path.GetTempPath(), "WelroRex");

            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            string filePath = Path.Combine(tempPath, fileName);

            PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument();
            document.Info.Title = Localization.LanguageManager.T("Form.ManuelOffer.PdfDocTitle");

            PdfSharp.Pdf.PdfPage page = document.AddPage();
            // 210 by 297 millimetres is A4, about 595.3 by 841.9 points, which all the positions
            // below use as their unit.
            page.Width = PdfSharp.Drawing.XUnit.FromMillimeter(210);
            page.Height = PdfSharp.Drawing.XUnit.FromMillimeter(297);

            PdfSharp.Drawing.XGraphics gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);

            PdfSharp.Drawing.XFont fontBaslik = new PdfSharp.Drawing.XFont("Arial", 16, PdfSharp.Drawing.XFontStyleEx.Bold);
            PdfSharp.Drawing.XFont fontNormal = new PdfSharp.Drawing.XFont("Arial", 11, PdfSharp.Drawing.XFontStyleEx.Bold);
            PdfSharp.Drawing.XFont fontTable = new PdfSharp.Drawing.XFont("Arial", 10, PdfSharp.Drawing.XFontStyleEx.Regular);
            PdfSharp.Drawing.XFont fontSmall = new PdfSharp.Drawing.XFont("Arial", 9, PdfSharp.Drawing.XFontStyleEx.Regular);

            // Vertical cursor in points from the top edge. Each block draws at the cursor and then
            // advances it by a fixed height.
            double yPosition = 40;

            // Başlık
            gfx.DrawString(Localization.LanguageManager.T("Form.ManuelOffer.PdfHeader"), fontBaslik, PdfSharp.Drawing.XBrushes.Black,
                new PdfSharp.Drawing.XRect(0, yPosition, page.Width.Point, 0), PdfSharp.Drawing.XStringFormats.TopCenter);
            yPosition += 40;

            // Firma Bilgisi
            gfx.DrawString(string.Format(Localization.LanguageManager.T("Form.ManuelOffer.PdfFirmLabel"), firmName), fontNormal,
                PdfSharp.Drawing.XBrushes.Black, 50, yPosition);
            yPosition += 20;

            // Tarih
            gfx.DrawString(string.Format(Localization.LanguageManager.T("Form.ManuelOffer.PdfDateLabel"), deOfferDate.DateTime.ToString("dd.MM.yyyy")), fontTable,
                PdfSharp.Drawing.XBrushes.Black, 50, yPosition);
            yPosition += 30;

            // Tablo Başlığı - 4 Kolon
            double x1 = 50;
            // With 50-point side margins the table is about 495.3 points wide. Column two takes 45
            // percent (about 222.9) and columns three and four take 20 percent each (about 99.1),
            // after a fixed 50-point order column.
            double tableWidth = page.Width.Point - 100;
            double col1Width = 50;
            double col2Width = tableWidth * 0.45;
            double col3Width = tableWidth * 0.20;
            double col4Width = tableWidth * 0.20;

            // Başlık satırı
            gfx.DrawRectangle(new PdfSharp.Drawing.XSolidBrush(PdfSharp.Drawing.XColor.FromArgb(230, 230, 230)), x1, yPosition, tableWidth, 25);
            gfx.DrawRectangle(PdfSharp.Drawing.XPens.Black, x1, yPosition, tableWidth, 25);
            gfx.DrawString(Localization.LanguageManager.T("Form.ManuelOffer.PdfColOrder"), fontNormal, PdfSharp.Drawing.XBrushes.Black, new PdfSharp.Drawing.XRect(x1, yPosition + 5, col1Width, 25), PdfSharp.Drawing.XStringFormats.Center);
            gfx.DrawString(Localization.LanguageManager.T("Form.ManuelOffer.PdfColProduct"), fontNormal, PdfSharp.Drawing.XBrushes.Black, new PdfSharp.Drawing.XRect(x1 + col1Width, yPosition + 5, col2Width, 25), PdfSharp.Drawing.XStringFormats.CenterLeft);
            gfx.DrawString(Localization.LanguageManager.T("Form.ManuelOffer.PdfColUnit"), fontNormal, PdfSharp.Drawing.XBrushes.Black, new PdfSharp.Drawing.XRect(x1 + col1Width + col2Width, yPosition + 5, col3Width, 25), PdfSharp.Drawing.XStringFormats.Center);
            gfx.DrawString(Localization.LanguageManager.T("Form.ManuelOffer.PdfColPrice"), fontNormal, PdfSharp.Drawing.XBrushes.Black, new PdfSharp.Drawing.XRect(x1 + col1Width + col2Width + col3Width, yPosition + 5, col4Width, 25), PdfSharp.Drawing.XStringFormats.Center);
            yPosition += 25;

            // Tablo İçeriği
            int lineNumber = 1;
            foreach (var item in list)
            {
                // Sayfa sonu kontrolü
                if (yPosition > page.Height.Point - 80)
                {
                    page = document.AddPage();
                    page.Width = PdfSharp.Drawing.XUnit.FromMillimeter(210);
                    page.Height = PdfSharp.Drawing.XUnit.FromMillimeter(297);
                    gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
                    yPosition = 40;
                }

                gfx.DrawRectangle(PdfSharp.Drawing.XPens.Black, x1, yPosition, tableWidth, 20);
                gfx.DrawString(lineNumber.ToString(), fontTable, PdfSharp.Drawing.XBrushes.Black, new PdfSharp.Drawing.XRect(x1, yPosition + 3, col1Width, 20), PdfSharp.Drawing.XStringFormats.Center);
                gfx.DrawString(item.ProductName ?? "", fontTable, PdfSharp.Drawing.XBrushes.Black, new PdfSharp.Drawing.XRect(x1 + col1Width + 5, yPosition + 3, col2Width - 10, 20), PdfSharp.Drawing.XStringFormats.CenterLeft);
                gfx.DrawString(item.Unit ?? "", fontTable, PdfSharp.Drawing.XBrushes.Black, new PdfSharp.Drawing.XRect(x1 + col1Width + col2Width, yPosition + 3, col3Width, 20), PdfSharp.Drawing.XStringFormats.Center);
                // The price is shown with two decimals in the current culture's number format. A
                // row with a null price would throw here and abort the whole PDF.
                gfx.DrawString(((double)item.Price.Value).ToString("N2"), fontTable, PdfSharp.Drawing.XBrushes.Black, new PdfSharp.Drawing.XRect(x1 + col1Width + col2Width + col3Width, yPosition + 3, col4Width, 20), PdfSharp.Drawing.XStringFormats.Center);
                yPosition += 20;
                lineNumber++;
            }

            // Alt Bilgi
            yPosition = page.Height.Point - 50;
            gfx.DrawString(string.Format(Localization.LanguageManager.T("Form.ManuelOffer.PdfFooter"), DateTime.Now.ToString("dd.MM.yyyy HH:mm")), fontSmall,
                PdfSharp.Drawing.XBrushes.Gray, new PdfSharp.Drawing.XRect(0, yPosition, page.Width.Point, 0), PdfSharp.Drawing.XStringFormats.TopCenter);

            document.Save(filePath);
            return filePath;
        }

        /// <summary>
        /// Sends the current PDF to the firm's stored email addresses using the first mail settings
        /// row. Each step that lacks data stops with a warning: no PDF, no settings, no firm email,
        /// or no valid address. The user confirms the recipient list before anything is sent, and
        /// any exception ends in a single error message.
        /// </summary>
        private void btnSendEmail_Click(object sender, EventArgs e)
        {
            if (!EnsurePdfAvailable())
            {
                return;
            }

            try
            {
                MailSetting mailSetting;
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    mailSetting = db.mailSettings.FirstOrDefault();
                }

                if (mailSetting == null)
                {
                    BravatixMessageBox.Show(Localization.LanguageManager.T("Form.Offer.MailSettingsNotFound"), Localization.LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                string firmEmail;
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    firmEmail = db.firms
                        .FirstOrDefault(f => f.ID == FirmId && f.CompanyId == MainForm.ActiveCompanyId)?.Email ?? string.Empty;
                }

                if (string.IsNullOrWhiteSpace(firmEmail))
                {
                    BravatixMessageBox.Show(Localization.LanguageManager.T("Form.Offer.FirmEmailNotFound"), Localization.LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                var message = new MailMessage();
                message.From = new MailAddress(mailSetting.FromMail);

                // Birden fazla e-posta adresini destekle
                var emailAdresleri = firmEmail
                    .Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                var gecerliEmailler = new List<string>();
                var gecersizEmailler = new List<string>();

                foreach (var emailAdres in emailAdresleri)
                {
                    var temizEmail = emailAdres.Trim();
                    if (!string.IsNullOrWhiteSpace(temizEmail))
                    {
                        try
                        {
                            // `MailAddressCollection.Add` throws `FormatException` for a malformed
                            // address. Such addresses are collected and reported rather than
                            // aborting the send.
                            message.To.Add(temizEmail);
                            gecerliEmailler.Add(temizEmail);
                        }
                        catch (FormatException)
                        {
                            gecersizEmailler.Add(temizEmail);
                        }
                    }
                }

                if (gecerliEmailler.Count == 0)
                {
                    BravatixMessageBox.Show(Localization.LanguageManager.T("Form.Offer.NoValidEmail"), Localization.LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                if (gecersizEmailler.Count > 0)
                {
                    BravatixMessageBox.Show(Localization.LanguageManager.T("Form.Offer.InvalidEmailsSkipped") + ":\n" + string.Join(", ", gecersizEmailler), Localization.LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                // Kullanıcıdan onay al
                var onayMesaj = gecerliEmailler.Count == 1
                    ? string.Format(Localization.LanguageManager.T("Form.Offer.EmailConfirmSingle"), gecerliEmailler[0])
                    : string.Format(Localization.LanguageManager.T("Form.Offer.EmailConfirmMultiple"), gecerliEmailler.Count, string.Join("\n", gecerliEmailler));

                // Declining returns before the attachment is opened, so nothing is sent and no
                // time is recorded.
                if (!BravatixMessageBox.AskQuestion(onayMesaj, Localization.LanguageManager.T("Form.Offer.SendEmail")))
                {
                    return;
                }

                message.Subject = string.Format(Localization.LanguageManager.T("Form.ManuelOffer.EmailSubject"), firmName);
                message.Body = string.Format(Localization.LanguageManager.T("Form.ManuelOffer.EmailBody"), firmName);

                Attachment attachment = new Attachment(pdfFilePath);
                message.Attachments.Add(attachment);

                // The sender address doubles as the SMTP user name, with the port and SSL flag
                // taken from the same settings row.
                SmtpClient smtpClient = new SmtpClient(mailSetting.SMTP, mailSetting.Port)
                {
                    Credentials = new System.Net.NetworkCredential(mailSetting.FromMail, mailSetting.Password),
                    EnableSsl = mailSetting.EnableSSL
                };

                smtpClient.Send(message);
                BravatixMessageBox.Show(Localization.LanguageManager.T("Form.Offer.EmailSentSuccess") + "\n" + Localization.LanguageManager.T("Form.Offer.Recipients") + ": " + string.Join(", ", gecerliEmailler), Localization.LanguageManager.T("MsgTitle.Success"), MessageBoxButtons.OK, MessageBoxIcon.Information);

                // The send time is recorded only for an offer that already has an id. A new offer
                // that has not been saved yet is still mailed, but nothing is written.
                if (_OfferId > 0)
                {
                    using (var db = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        var offer = db.manualOffers.FirstOrDefault(o => o.ID == _OfferId);
                        if (offer != null)
                        {
                            offer.MailSendTime = DateTime.Now;
                            db.SaveChanges();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BravatixMessageBox.Show(Localization.LanguageManager.T("Form.Offer.EmailSendError") + ": " + ex.Message, Localization.LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnSendWhatsApp_Click(object sender, EventArgs e)
        {
            if (!EnsurePdfAvailable())
            {
                return;
            }

            try
            {
                string firmPhoneValue;
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var firm = db.firms.FirstOrDefault(f => f.ID == FirmId && f.CompanyId == MainForm.ActiveCompanyId);
                    if (firm == null)
                    {
                        BravatixMessageBox.Show(Localization.LanguageManager.T("Form.Offer.FirmNotFound"), Localization.LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    firmPhoneValue = firm.GSM ?? string.Empty;
                    firmName = firm.Definition;
                    firmPhone = firmPhoneValue;
                }

                if (string.IsNullOrWhiteSpace(firmPhoneValue))
                {
                    BravatixMessageBox.Show(Localization.LanguageManager.T("Form.Offer.FirmPhoneNotFound"), Localization.LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                string originalPhoneFormat = firmPhoneValue;
                firmPhoneValue = NormalizePhoneNumber(firmPhoneValue);

                // After normalization a usable number is "+" plus at least 11 digits. For example,
                // "0555 000 00 00" becomes "+905550000000" (13 characters), while a bare 9-digit
                // number fails this check.
                if (string.IsNullOrEmpty(firmPhoneValue) || firmPhoneValue.Length < 12)
                {
                    if (BravatixMessageBox.AskQuestion(
                        Localization.LanguageManager.T("Form.Offer.InvalidPhoneNumber") + "\n\n" +
                        Localization.LanguageManager.T("Common.Firm") + ": " + firmName + "\n" +
                        Localization.LanguageManager.T("Form.Offer.Phone") + ": " + originalPhoneFormat + "\n\n" +
                        Localization.LanguageManager.T("Form.Offer.CheckPhoneNumber") + "\n" +
                        Localization.LanguageManager.T("Form.Offer.PhoneFormat") + "\n\n" +
                        Localization.LanguageManager.T("Form.Offer.EditFirmInfo"),
                        Localization.LanguageManager.T("Form.Offer.InvalidPhoneTitle")))
                    {
                        // If the user agrees, the firm edit form opens modally for this firm, then
                        // the firm is queried again. In both branches the method returns without
                        // opening WhatsApp, so the user must press the button again.
                        using (var db = new SuiteDbContext(MainForm.ConnectionString))
                        {
                            var firm = db.firms.FirstOrDefault(f => f.ID == FirmId && f.CompanyId == MainForm.ActiveCompanyId);
                            if (firm != null)
                            {
                                // Firma düzenleme ekranını aç
                                CariHesapProcessForm detailsfirmProcessForm = new CariHesapProcessForm();
                                detailsfirmProcessForm.FirmID = FirmId;
                                detailsfirmProcessForm.ShowDialog();

                                // Düzenlemeden sonra firma bilgilerini yeniden al
                                firm = db.firms.FirstOrDefault(f => f.ID == FirmId && f.CompanyId == MainForm.ActiveCompanyId);
                                if (firm != null)
                                {
                                    firmName = firm.Definition;
                                    firmPhone = firm.GSM ?? string.Empty;
                                }
                            }
                        }
                    }
                    return;
                }

                // The localized text is percent-encoded so spaces and symbols survive as a query
                // value in the URI below.
                string whatsAppMesaj = Uri.EscapeDataString(string.Format(Localization.LanguageManager.T("Form.ManuelOffer.WhatsAppMessage"), firmName));
                string whatsAppUrl = "whatsapp://send?phone=" + firmPhoneValue + "&text=" + whatsAppMesaj;

                // `UseShellExecute` lets Windows pass the custom URI to whichever application is
                // registered for the `whatsapp` scheme. If none is registered, the resulting
                // exception lands in the catch below.
                System.Diagnostics.Process.Start(new ProcessStartInfo
                {
                    FileName = whatsAppUrl,
                    UseShellExecute = true
                });

                // The file is put on the clipboard as a file drop list, the same form Explorer
                // uses when copying files, so pasting attaches the PDF itself rather than its
                // path.
                StringCollection dosyalar = new StringCollection();
                dosyalar.Add(pdfFilePath);
                Clipboard.SetFileDropList(dosyalar);

                BravatixMessageBox.Show(Localization.LanguageManager.T("Form.Offer.WhatsAppOpenedClipboard"), Localization.LanguageManager.T("MsgTitle.Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);

                // As with email, the send time is stored only for an already saved offer.
                if (_OfferId > 0)
                {
                    using (var db = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        var offer = db.manualOffers.FirstOrDefault(o => o.ID == _OfferId);
                        if (offer != null)
                        {
                            offer.WhatsAppSendTime = DateTime.Now;
                            db.SaveChanges();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BravatixMessageBox.Show(Localization.LanguageManager.T("Form.Offer.WhatsAppError") + ": " + ex.Message, Localization.LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region Yardımcı Metodlar

        /// <summary>
        /// Returns true at once when the remembered PDF still exists. Otherwise it asks the user,
        /// refreshes the firm data, and generates a new file. It returns false when the user
        /// declines or generation throws, and callers then stop without sending.
        /// </summary>
        private bool EnsurePdfAvailable()
        {
            if (string.IsNullOrEmpty(pdfFilePath) || !File.Exists(pdfFilePath))
            {
                bool onay = BravatixMessageBox.AskQuestion(Localization.LanguageManager.T("Form.Offer.PdfNotCreated"), Localization.LanguageManager.T("Form.Offer.CreatePdf"));
                if (onay)
                {
                    try
                    {
                        using (var db = new SuiteDbContext(MainForm.ConnectionString))
                        {
                            var firm = db.firms.FirstOrDefault(f => f.ID == FirmId && f.CompanyId == MainForm.ActiveCompanyId);
                            if (firm != null)
                            {
                                firmName = firm.Definition;
                                firmPhone = firm.GSM ?? string.Empty;
                            }
                        }

                        pdfFilePath = GeneratePdf();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        BravatixMessageBox.Show(Localization.LanguageManager.T("Form.ManuelOffer.PdfError") + ": " + ex.Message, Localization.LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps only the digits and adds a leading "+". Eleven digits starting with 0 get a "9" in
        /// front. Ten digits not starting with 9 get "90" in front, so "5550000000" becomes
        /// "+905550000000". All other lengths pass through unchanged, for example twelve digits
        /// such as "905550000000". A null, blank or digit-free input returns an empty string.
        /// </summary>
        private static string NormalizePhoneNumber(string rawPhone)
        {
            if (string.IsNullOrWhiteSpace(rawPhone))
            {
                return string.Empty;
            }

            StringBuilder digitsOnly = new StringBuilder();
            foreach (char c in rawPhone)
            {
                if (char.IsDigit(c))
                {
                    digitsOnly.Append(c);
                }
            }

            string normalized = digitsOnly.ToString();

            if (string.IsNullOrEmpty(normalized))
            {
                return string.Empty;
            }

            // 0xxxxxxxxxx -> 9 + 0 + xxxxxxxxxx = 905xxxxxxxxx
            if (normalized.StartsWith("0") && normalized.Length == 11)
            {
                normalized = "9" + normalized;
            }
            else if (normalized.Length == 10 && !normalized.StartsWith("9"))
            {
                normalized = "90" + normalized;
            }

            return "+" + normalized;
        }

        #endregion
    }
}
