/*
 * Shows an offer as a PDF and lets the user email it, share it through WhatsApp, print it or save
 * a copy. One of three constructors fills `_offerModel`: from the caller for a new offer, from the
 * offer service by offer ID, or from the manual offer and firm tables by manual offer ID. The Load
 * handler then settles the final `pdfFilePath`. For opened offers it builds a fresh PDF in a
 * TempPDF folder; for new offers it expects the file already in the PDF folder. The email and
 * WhatsApp handlers each save the offer once and record where it was sent, and the closing handler
 * deletes the temporary PDF of opened offers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Core.Models;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Localization;

namespace WelroRex
{
    public partial class OfferShowForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Holds the firm name, email, phone and date that every handler reads; it stays null when
        /// a lookup fails or the manual constructor gets `isManuel` false, and the Load handler
        /// then closes the form.
        /// </summary>
        private OfferModel _offerModel;
        /// <summary>
        /// Set first by the load methods, then replaced in the Load handler; the viewer, the email
        /// attachment, the save dialog and the clipboard all read this same path, and the closing
        /// handler deletes it for opened offers.
        /// </summary>
        private string pdfFilePath;
        /// <summary>
        /// Acts as the "already stored" flag for SaveOfferToDatabase, and gives the offer ID that
        /// UpdateMailSendInfo and UpdateWhatsAppSendInfo write to when the offer is not a manual
        /// one.
        /// </summary>
        private int? _savedOfferID = null;  // ✅ Kaydedilen teklif ID'si
        /// <summary>
        /// True for offers opened by ID; it makes the Load handler build the PDF in TempPDF and
        /// makes the closing handler delete that file.
        /// </summary>
        private bool _isHistoricalOffer = false;  // ✅ Tarihsel teklif mi? (Offer ID ile açılmış)
        /// <summary>
        /// When true, the manual PDF generator is used and send records go to the manual offer
        /// through `_manuelOfferID`.
        /// </summary>
        private bool _isManuelOffer = false;  // ✅ Manuel teklif mi?
        private int? _manuelOfferID = null;  // ✅ Manuel teklif ID'si
        /// <summary>
        /// Built in every constructor before any load call, because LoadExistingOffer and the send
        /// handlers use it.
        /// </summary>
        private readonly OfferService _offerService;  // ✅ Service katmanı

        /// <summary>
        /// New-offer path: the model comes from the caller, no ID is set, so the first successful
        /// send stores the offer through SaveOfferToDatabase.
        /// </summary>
        public OfferShowForm(OfferModel offerModel)
        {
            InitializeComponent();
            _offerService = new OfferService(MainForm.ConnectionString);
            // OfferModel'i aldık
            _offerModel = offerModel;

            // Formun kapatılmadan önce PDF'yi temizlemesi için event ekliyoruz
            this.FormClosing += OfferShowForm_FormClosing;
        }

        // ✅ Offer ID ile açılan form (imzalı PDF göstermek için)
        public OfferShowForm(int offerID)
        {
            InitializeComponent();
            _offerService = new OfferService(MainForm.ConnectionString);
            // Set before loading so that a send from an existing offer finds an ID, skips the save
            // and updates this offer's send record instead.
            _savedOfferID = offerID;

            // Offer tablosundan veri yükle
            LoadExistingOffer(offerID);

            // Formun kapatılmadan önce PDF'yi temizlemesi için event ekliyoruz
            this.FormClosing += OfferShowForm_FormClosing;
        }

        // ✅ Manuel teklif ID ile açılan form
        public OfferShowForm(int manuelOfferID, bool isManuel)
        {
            InitializeComponent();
            _offerService = new OfferService(MainForm.ConnectionString);

            // With `isManuel` false nothing is loaded, `_offerModel` stays null and the Load
            // handler closes the form at once.
            if (isManuel)
            {
                _manuelOfferID = manuelOfferID;
                _isManuelOffer = true;
                // ManuelOffer tablosundan veri yükle
                LoadExistingManuelOffer(manuelOfferID);
            }

            // Formun kapatılmadan önce PDF'yi temizlemesi için event ekliyoruz
            this.FormClosing += OfferShowForm_FormClosing;
        }

        // ✅ Offer tablosundan mevcut teklifi yükle
        private void LoadExistingOffer(int offerID)
        {
            // A null result means no offer with this ID; the flag and path below are then left
            // unset.
            _offerModel = _offerService.LoadExistingOffer(offerID);
            if (_offerModel == null)
            {
                BravatixMessageBox.Show(LanguageManager.T("Form.Offer.OfferNotFound"));
                Close();
                return;
            }

            _isHistoricalOffer = true;

            // PDF yolu
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            // A provisional path only; the Load handler swaps it for a unique file inside TempPDF
            // before the PDF is built.
            pdfFilePath = Path.Combine(directory, $"{_offerModel.FirmName} Fiyat Teklifi.pdf");
        }

        // ✅ ManuelOffer tablosundan mevcut teklifi yükle
        private void LoadExistingManuelOffer(int manuelOfferID)
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Takes the first manual offer with the ID, or null when none exists.
                var offer = context.manualOffers.FirstOrDefault(x => x.ID == manuelOfferID);
                if (offer == null)
                {
                    BravatixMessageBox.Show(LanguageManager.T("Form.Offer.ManuelOfferNotFound"));
                    Close();
                    return;
                }

                // Firma bilgisini al - CompanyId filtresiyle
                var firma = context.firms.FirstOrDefault(x => x.ID == offer.FirmID && x.CompanyId == MainForm.ActiveCompanyId);
                if (firma == null)
                {
                    BravatixMessageBox.Show(LanguageManager.T("Form.Offer.FirmNotFound"));
                    Close();
                    return;
                }

                // Only contact details and the date are copied here; the offer lines for the PDF
                // are read by PdfGeneratorManuel from the manual offer ID. A missing offer date
                // falls back to the current time.
                _offerModel = new OfferModel
                {
                    FirmId = firma.ID,
                    FirmName = firma.Definition,
                    EmailAdres = firma.Email,
                    FirmPhone = firma.GSM,
                    OfferDate = offer.OfferDate ?? DateTime.Now
                };

                _isHistoricalOffer = true;

                // PDF yolu
                string directory = AppDomain.CurrentDomain.BaseDirectory;
                pdfFilePath = Path.Combine(directory, $"{_offerModel.FirmName} Fiyat Teklifi.pdf");
            }
        }

        private void OfferShowForm_Load(object sender, EventArgs e)
        {
            // Runs before the null check so that the texts are set even on a form that is about to
            // close.
            ApplyLocalization();

            // Covers every failed lookup and the manual constructor called with `isManuel` false.
            if (_offerModel == null)
            {
                Close();
                return;
            }

            // 🔹 Firma adını LabelControl'e yazdır
            lblFirmName.Text = _offerModel.FirmName;

            string directory = AppDomain.CurrentDomain.BaseDirectory;

            // Opened offers get a freshly built PDF; new offers reuse the file that is expected to
            // already exist in the PDF folder.
            if (_isHistoricalOffer)
            {
                // Geçmiş teklif: TempPDF klasöründe geçici oluştur
                string tempPDFFolder = Path.Combine(directory, "TempPDF");
                if (!Directory.Exists(tempPDFFolder))
                {
                    Directory.CreateDirectory(tempPDFFolder);
                }
                // `DateTime.Now.Ticks` counts 100-nanosecond steps, so two openings of the same
                // firm's offer get different file names and do not write over a file that another
                // open form's viewer may still hold.
                string uniqueSuffix = DateTime.Now.Ticks.ToString();
                pdfFilePath = Path.Combine(tempPDFFolder, $"{_offerModel.FirmName} Fiyat Teklifi {uniqueSuffix}.pdf");

                // Manuel teklif için özel PDF generator kullan
                if (_isManuelOffer && _manuelOfferID.HasValue)
                {
                    // The manual generator receives the ID and reads its own data, while the
                    // standard one below receives the loaded model.
                    var pdfGeneratorManuel = new PdfGeneratorManuel();
                    pdfGeneratorManuel.GeneratePdf(_manuelOfferID.Value, pdfFilePath);
                }
                else
                {
                    // Normal teklif için standart PDF generator
                    var pdfGenerator = new PdfGenerator();
                    pdfGenerator.GeneratePdf(_offerModel, pdfFilePath);
                }
            }
            else
            {
                // Yeni teklif: PDF klasöründe kalıcı oluştur
                string PDFFolder = Path.Combine(directory, "PDF");
                if (!Directory.Exists(PDFFolder))
                {
                    Directory.CreateDirectory(PDFFolder);
                }
                // No PDF is built on this path; if no file exists at this name, EnsurePdfAvailable
                // warns and the viewer stays empty.
                pdfFilePath = Path.Combine(PDFFolder, $"{_offerModel.FirmName} Fiyat Teklifi.pdf");
            }

            // Loading is skipped when the file is missing, so the user sees one warning and not a
            // viewer exception.
            if (EnsurePdfAvailable())
            {
                pdfViewer1.LoadDocument(pdfFilePath);
            }
        }

        private void btnOfferSend_Click(object sender, EventArgs e)
        {
            // An empty address stops the send before any database or SMTP work.
            if (string.IsNullOrEmpty(_offerModel.EmailAdres))
            {
                BravatixMessageBox.Show(LanguageManager.T("Form.Offer.NoEmailAddress"));
                return;
            }

            try
            {
                // Mail server ayarlarını veritabanından al
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Takes the first mail settings row; host, port, sender and password all come
                    // from it.
                    var mailSettings = context.mailSettings.FirstOrDefault();

                    string smtpHost = mailSettings.SMTP;
                    int smtpPort = mailSettings.Port;
                    // SSL is switched on for every send, whatever the stored settings are.
                    bool enableSsl = true;
                    string senderEmail = mailSettings.FromMail;
                    string senderPassword = mailSettings.Password;
                    string recipientEmail = _offerModel.EmailAdres;
                    string subject = "Ornek Firma  - Fiyat Teklifi";
                    // The firm name is joined into the HTML as it stands, with no escaping.
                    string body = @"
                                    <!DOCTYPE html>
                                    <html lang=""tr"">
                                    <head>
                                        <meta charset=""UTF-8"">
                                        <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
                                    </head>
                                    <body style=""font-family: Arial, sans-serif; line-height: 1.5; margin: 20px; padding: 20px; border: 1px solid #ccc;"">
                                        <p>Sayın <span style=""font-weight: bold;"">" + _offerModel.FirmName + @"</span>,</p>

                                        <p style=""margin-bottom: 20px;"">
                                            Size sunduğumuz fiyat teklifimizi ekte bulabilirsiniz. Teklifimizin detayları için dosyayı incelemenizi rica ederiz.
                                        </p>

                                        <p style=""margin-bottom: 20px;"">
                                            Herhangi bir sorunuz olursa, lütfen bizimle iletişime geçmekten çekinmeyin.
                                        </p>

                                        <p style=""margin-bottom: 30px;"">İyi çalışmalar dileriz.</p>

                                        <div style=""border-top: 1px solid #ccc; padding-top: 10px; display: flex; align-items: center;"">
                                            <img src=""https://ornekfirma.example/logo.png"" alt=""Ornek Firma Logo"" style=""width: 150px; height: auto; margin-right: 15px;"">
                                    <img src=""https://ornekfirma.example/cows.png""  style=""width: 100px; height: auto; margin-right: 15px;"">

                                    <div>
                                                <div style=""font-size: 24px; font-weight: bold; color: #1a237e;"">WelroRex</div>
                                                <p style=""margin: 0;"">Adres: Örnek Mah., Deneme Cd. No:1, 00000 Örnekşehir</p>
                                                <p style=""margin: 0;"">Tel: 0000 000 0000</p>
                                                <p style=""margin: 0;"">E-Mail: <a href=""mailto:muhasebe@ornekfirma.example"">muhasebe@ornekfirma.example</a></p>
                                            </div>
                                        </div>
                                    </body>
                                    </html>
                                    ";

                    // Mail mesajını oluştur
                    using (MailMessage mailMessage = new MailMessage())
                    {
                        // The sender address from the settings is both the From address and the
                        // SMTP user name below.
                        mailMessage.From = new MailAddress(senderEmail);

                        // ✅ Birden fazla email adresi desteği (virgül, noktalı virgül veya boşlukla ayrılmış)
                        string[] emailAddresses = recipientEmail.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                        // The field may hold several addresses; for example two addresses
                        // separated by a semicolon and a space give two entries, because the empty
                        // piece between the separators is dropped.
                        List<string> validEmails = new List<string>();
                        List<string> invalidEmails = new List<string>();

                        foreach (string email in emailAddresses)
                        {
                            string trimmedEmail = email.Trim();
                            if (!string.IsNullOrWhiteSpace(trimmedEmail))
                            {
                                try
                                {
                                    // Adding a malformed address throws FormatException, so each
                                    // entry is kept or set aside one at a time and one bad address
                                    // does not stop the rest.
                                    mailMessage.To.Add(trimmedEmail);
                                    validEmails.Add(trimmedEmail);
                                }
                                catch (FormatException)
                                {
                                    invalidEmails.Add(trimmedEmail);
                                }
                            }
                        }

                        // ✅ Geçersiz email uyarısı
                        if (invalidEmails.Count > 0)
                        {
                            // Only a warning: the send goes on with the valid addresses.
                            BravatixMessageBox.Show(
                                $"{LanguageManager.T("Form.Offer.InvalidEmailsSkipped")}:\n" +
                                string.Join(", ", invalidEmails),
                                LanguageManager.T("MsgTitle.Warning"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                        }

                        // ✅ Hiç geçerli email yoksa gönderme
                        if (mailMessage.To.Count == 0)
                        {
                            // Reached when every entry was malformed, so nothing is sent and
                            // nothing is saved.
                            BravatixMessageBox.Show(
                                LanguageManager.T("Form.Offer.NoValidEmail"),
                                LanguageManager.T("MsgTitle.Error"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                            return;
                        }

                        // ✅ Kullanıcıya onay sor - gönderilecek adresleri göster
                        string confirmMessage = validEmails.Count == 1
                            ? string.Format(LanguageManager.T("Form.Offer.EmailConfirmSingle"), validEmails[0])
                            : string.Format(LanguageManager.T("Form.Offer.EmailConfirmMultiple"), validEmails.Count, string.Join("\n", validEmails));

                        // The message shows one address on its own, or the count plus one address
                        // per line; a No answer ends the send before any SMTP work.
                        if (!BravatixMessageBox.AskQuestion(confirmMessage, LanguageManager.T("MsgTitle.Confirm")))
                        {
                            return; // Kullanıcı iptal etti
                        }

                        mailMessage.Subject = subject;
                        mailMessage.Body = body;
                        mailMessage.IsBodyHtml = true; //  HTML Body yap
                                                       // Attachment Ekle
                        Attachment attachment = new Attachment(pdfFilePath);
                        // The attachment reads `pdfFilePath` when the message is sent, so the file
                        // must still be on disk at that moment.
                        mailMessage.Attachments.Add(attachment);
                        // SMTP ayarları, veritabanından aldığım mailSettings değerlerine göre yapıldı
                        using (SmtpClient smtp = new SmtpClient(smtpHost, smtpPort))
                        {
                            // The credentials come straight from the mail settings row.
                            smtp.Credentials = new NetworkCredential(senderEmail, senderPassword);
                            smtp.EnableSsl = enableSsl;
                            try
                            {
                                smtp.Send(mailMessage);
                                // The success message comes first, then the save, then the send
                                // record. The save has to come before UpdateMailSendInfo, because
                                // for a new offer that is where `_savedOfferID` is first set. The
                                // full recipient text is recorded, not only the valid addresses.
                                BravatixMessageBox.Show(LanguageManager.T("Form.Offer.EmailSentSuccess"));

                                // ✅ Teklif başarıyla gönderildi - şimdi Offer tablosuna kaydet (henüz kaydedilmemişse)
                                SaveOfferToDatabase();

                                // ✅ Gönderilen adresi MailSend alanına kaydet
                                UpdateMailSendInfo(recipientEmail);
                            }
                            catch (Exception ex)
                            {
                                // An SMTP failure skips the save and the send record, so a new
                                // offer is stored only after a successful send.
                                BravatixMessageBox.Show($"{LanguageManager.T("MsgTitle.Error")} : {ex.Message}");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches errors from the settings lookup and from building the message, such as a
                // missing settings row or a bad sender address.
                BravatixMessageBox.Show($"{LanguageManager.T("MsgTitle.Error")}: {ex.Message}");
            }
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
            // Prints whatever document the viewer holds.
            pdfViewer1.Print();
        }

        private void btnSavePdf_Click(object sender, EventArgs e)
        {
            // Stops before the dialog opens when the file is gone, so the copy below always has a
            // source.
            if (!EnsurePdfAvailable())
            {
                return;
            }

            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Filter = "PDF Dosyası (*.pdf)|*.pdf";
                // The suggested name is the current file name, which for opened offers includes
                // the tick suffix.
                saveFileDialog.FileName = Path.GetFileName(pdfFilePath); // Geçici dosya adını yeniden kullan
                // On OK the file is copied with overwrite on, so an existing file of that name is
                // replaced without another prompt.
                if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    try
                    {
                        // PDF'yi seçilen konuma kopyala
                        File.Copy(pdfFilePath, saveFileDialog.FileName, true);
                        BravatixMessageBox.Show(
                            LanguageManager.T("Form.Offer.PdfSaved"),
                            LanguageManager.T("MsgTitle.Info"),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                    }
                    catch (Exception ex)
                    {
                        BravatixMessageBox.Show(
                            $"{LanguageManager.T("Form.Offer.PdfSaveError")}: {ex.Message}",
                            LanguageManager.T("MsgTitle.Error"),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                }
            }
        }

        private void btnSendWhatsApp_Click(object sender, EventArgs e)
        {
            // The PDF has to exist because its path is put on the clipboard for pasting.
            if (!EnsurePdfAvailable())
            {
                return;
            }

            try
            {
                // ✅ Telefon numarası kontrolü
                string firmPhone = GetTargetPhoneNumber();
                // A missing phone stops the handler before anything is launched or saved.
                if (string.IsNullOrWhiteSpace(firmPhone))
                {
                    BravatixMessageBox.Show(
                        LanguageManager.T("Form.Offer.FirmPhoneNotFound"),
                        LanguageManager.T("MsgTitle.Error"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }

                // ✅ Telefon numarasını normalize et ve kontrol et
                string originalPhone = firmPhone;
                // The original text is kept so the error message can show the number as it was
                // stored.
                firmPhone = NormalizePhoneNumber(firmPhone);

                // A normalized number has a plus sign and its digits; for example "12345" becomes
                // "+12345", six characters, and is rejected, while an 11-digit number starting
                // with 0 becomes 13 characters and passes.
                if (string.IsNullOrEmpty(firmPhone) || firmPhone.Length < 12)
                {
                    BravatixMessageBox.Show(
                        $"{LanguageManager.T("Form.Offer.InvalidPhoneNumber")}\n\n" +
                        $"{LanguageManager.T("Common.Firm")}: {_offerModel.FirmName}\n" +
                        $"{LanguageManager.T("Form.Offer.Phone")}: {originalPhone}\n\n" +
                        $"{LanguageManager.T("Form.Offer.CheckPhoneNumber")}\n" +
                        $"{LanguageManager.T("Form.Offer.PhoneFormat")}",
                        LanguageManager.T("Form.Offer.InvalidPhoneTitle"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }

                // The message is URI-escaped so spaces, line breaks and Turkish letters survive in
                // the query string.
                string encodedText = Uri.EscapeDataString(
                    $"Merhaba,\n\n" +
                    $"{_offerModel.FirmName} için hazırladığımız fiyat teklifini ekte bulabilirsiniz.\n\n" +
                    $"Herhangi bir sorunuz olursa lütfen bizimle iletişime geçin.\n\n" +
                    $"İyi günler dileriz.");

                // WhatsApp URL scheme - hem telefon hem metin
                string whatsappUrl = $"whatsapp://send?phone={firmPhone}&text={encodedText}";

                // WhatsApp'ı aç
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = whatsappUrl,
                    UseShellExecute = true
                });

                // Clipboard'a PDF dosyasını yapıştır
                System.Collections.Specialized.StringCollection files = new System.Collections.Specialized.StringCollection();
                // The PDF goes on the clipboard as a file drop list, so the paste below attaches
                // the file and not its path as text.
                files.Add(pdfFilePath);
                Clipboard.SetFileDropList(files);

                // Biraz bekle (WhatsApp Web'in yüklenmesi için - Web'de 5-7 saniye gerekebilir)
                System.Threading.Thread.Sleep(3000);
                
                // WhatsApp penceresini foreground'a getir
                var processes = System.Diagnostics.Process.GetProcessesByName("WhatsApp");
                // Looks first for a desktop WhatsApp process, then for Chrome, Edge and Firefox in
                // that order, and takes the first name that has any process.
                if (processes.Length == 0)
                {
                    // WhatsApp Desktop yoksa WhatsApp Web tarayıcıda açılır
                    processes = System.Diagnostics.Process.GetProcessesByName("chrome");
                    if (processes.Length == 0)
                        processes = System.Diagnostics.Process.GetProcessesByName("msedge");
                    if (processes.Length == 0)
                        processes = System.Diagnostics.Process.GetProcessesByName("firefox");
                }

                if (processes.Length > 0)
                {
                    // Only the first matching process is used; its handle is zero when it has no
                    // main window, and then the focus change and pause are skipped.
                    IntPtr handle = processes[0].MainWindowHandle;
                    if (handle != IntPtr.Zero)
                    {
                        SetForegroundWindow(handle);
                        // The short pause lets the window take focus before Ctrl+V is sent to
                        // whatever window is active; the save and the WhatsApp send record then
                        // run no matter where the paste landed.
                        System.Threading.Thread.Sleep(500);
                    }
                }

                // Ctrl+V ile yapıştır
                SendKeys.SendWait("^v");

                // ✅ Teklif başarıyla açıldı - şimdi Offer tablosuna kaydet (henüz kaydedilmemişse)
                SaveOfferToDatabase();

                // ✅ Gönderilen numarayı WhatsApp alanına kaydet
                UpdateWhatsAppSendInfo(firmPhone);
            }
            catch (Exception ex)
            {
                // Any exception from launching, the clipboard, the window search or the paste ends
                // up here, and then the save and the send record are skipped.
                BravatixMessageBox.Show(
                    $"{LanguageManager.T("Form.Offer.AutoPasteFailed")}\r\n\r\n" +
                    $"{LanguageManager.T("Form.Offer.PdfCopiedToClipboard")}\r\n\r\n" +
                    $"{LanguageManager.T("MsgTitle.Error")}: {ex.Message}",
                    LanguageManager.T("MsgTitle.Error"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Win32 call that brings the found WhatsApp or browser window to the front before the
        /// paste.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private string GetTargetPhoneNumber()
        {
            // Returns an empty string when there is no model or no phone, which the caller treats
            // as a missing number.
            return _offerModel?.FirmPhone ?? string.Empty;
        }

        private async Task<string> SendPdfViaWhatsAppAsync()
        {
            WhatsAppSetting settings;

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                settings = context.whatsappSettings.FirstOrDefault();
            }

            if (settings == null || !settings.IsEnabled)
            {
                throw new InvalidOperationException(LanguageManager.T("Form.Offer.WhatsAppSettingsNotFound"));
            }

            if (string.IsNullOrWhiteSpace(settings.BaseUrl))
            {
                throw new InvalidOperationException(LanguageManager.T("Form.Offer.WhatsAppUrlNotDefined"));
            }

            if (!Uri.IsWellFormedUriString(settings.BaseUrl, UriKind.Absolute))
            {
                throw new InvalidOperationException(LanguageManager.T("Form.Offer.WhatsAppUrlInvalid"));
            }

            if (string.IsNullOrWhiteSpace(settings.ApiToken))
            {
                throw new InvalidOperationException(LanguageManager.T("Form.Offer.WhatsAppTokenNotDefined"));
            }

            string targetPhone = !string.IsNullOrWhiteSpace(_offerModel?.FirmPhone) ? _offerModel.FirmPhone : settings.PhoneNumber;
            targetPhone = NormalizePhoneNumber(targetPhone);

            if (string.IsNullOrWhiteSpace(targetPhone))
            {
                throw new InvalidOperationException(LanguageManager.T("Form.Offer.PhoneNumberNotFound"));
            }

            byte[] pdfBytes = File.ReadAllBytes(pdfFilePath);
            string fileName = Path.GetFileName(pdfFilePath);

            using (var httpClient = new HttpClient())
            {
                httpClient.Timeout = TimeSpan.FromSeconds(30);

                using (var formData = new MultipartFormDataContent())
                {
                    formData.Add(new StringContent(settings.ApiToken), "token");
                    formData.Add(new StringContent(targetPhone), "to");
                    formData.Add(new StringContent(fileName), "filename");
                    formData.Add(new StringContent($"{_offerModel.FirmName} fiyat teklifimiz ektedir."), "caption");

                    var fileContent = new ByteArrayContent(pdfBytes);
                    fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/pdf");
                    formData.Add(fileContent, "document", fileName);

                    var response = await httpClient.PostAsync(settings.BaseUrl, formData);

                    if (!response.IsSuccessStatusCode)
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        throw new InvalidOperationException($"WhatsApp servisi hata döndürdü ({response.StatusCode}): {responseBody}");
                    }
                }
            }

            return targetPhone;
        }

        /// <summary>
        /// Keeps only the digits and adds Turkey's country code where it is missing. For example
        /// "0500 000 00 00" gives "05000000000", eleven digits starting with 0, so "9" is added and
        /// the result is "+905000000000". Ten digits not starting with 9 get "90" added. Other
        /// lengths keep their digits as they are, so a number with its country code already there
        /// only gains the plus sign.
        /// </summary>
        private static string NormalizePhoneNumber(string rawPhone)
        {
            if (string.IsNullOrWhiteSpace(rawPhone))
            {
                return string.Empty;
            }

            // Telefon numarasından tüm özel karakterleri temizle (sadece rakamlar kalsın)
            StringBuilder cleanedPhone = new StringBuilder();
            foreach (char c in rawPhone)
            {
                // `char.IsDigit` also accepts Unicode decimal digits from other scripts, not only
                // 0 to 9.
                if (char.IsDigit(c))
                {
                    cleanedPhone.Append(c);
                }
            }

            string digits = cleanedPhone.ToString();

            if (string.IsNullOrEmpty(digits))
            {
                return string.Empty;
            }

            // Türkiye ülke kodu kontrolü ve düzeltme
            if (digits.StartsWith("0") && digits.Length == 11)
            {
                // 05XX XXX XXXX formatından 905XX XXX XXXX formatına çevir
                digits = "9" + digits; // Başına 9 ekle
            }
            else if (digits.Length == 10 && !digits.StartsWith("9"))
            {
                // 5XX XXX XXXX formatından 905XX XXX XXXX formatına çevir
                digits = "90" + digits; // Başına 90 ekle
            }

            // Başına + ekle
            return "+" + digits;
        }

        // ✅ Kaydedilen teklif ID'sini tutacak alan zaten mevcut (_savedOfferID)

        private void SaveOfferToDatabase()
        {
            // Makes the save happen only once per form: opened offers come in with an ID, and new
            // offers get one after their first successful save.
            if (_savedOfferID.HasValue)
            {
                return; // Zaten kaydedilmiş
            }

            try
            {
                // Whatever SaveOffer returns becomes the ID that later send records are written
                // to.
                _savedOfferID = _offerService.SaveOffer(_offerModel);
            }
            catch (Exception ex)
            {
                // A failed save leaves the ID null, so the next send tries again and the send
                // record for this one is skipped.
                BravatixMessageBox.Show($"{LanguageManager.T("Form.Offer.SaveError")}: {ex.Message}");
            }
        }

        private void UpdateMailSendInfo(string emailAddress)
        {
            try
            {
                // Manual offers take priority and are updated by their own ID, with the flag
                // telling the service which table is meant.
                if (_isManuelOffer && _manuelOfferID.HasValue)
                {
                    _offerService.UpdateMailSendInfo(_manuelOfferID.Value, emailAddress, isManuelOffer: true);
                }
                else if (_savedOfferID.HasValue)
                {
                    // With no manual ID and no saved ID, for example after a failed save, nothing
                    // is recorded and no message is shown.
                    _offerService.UpdateMailSendInfo(_savedOfferID.Value, emailAddress, isManuelOffer: false);
                }
            }
            catch (Exception ex)
            {
                BravatixMessageBox.Show($"{LanguageManager.T("Form.Offer.MailSendInfoSaveError")}: {ex.Message}");
            }
        }

        private void UpdateWhatsAppSendInfo(string phoneNumber)
        {
            try
            {
                // Same order as the mail record: the manual ID first, then the saved offer ID,
                // otherwise nothing.
                if (_isManuelOffer && _manuelOfferID.HasValue)
                {
                    _offerService.UpdateWhatsAppSendInfo(_manuelOfferID.Value, phoneNumber, isManuelOffer: true);
                }
                else if (_savedOfferID.HasValue)
                {
                    _offerService.UpdateWhatsAppSendInfo(_savedOfferID.Value, phoneNumber, isManuelOffer: false);
                }
            }
            catch (Exception ex)
            {
                BravatixMessageBox.Show($"{LanguageManager.T("Form.Offer.WhatsAppSendInfoSaveError")}: {ex.Message}");
            }
        }

        private bool EnsurePdfAvailable()
        {
            // A blank path or a missing file both count as unavailable, and the warning is shown
            // here so callers only need to return.
            if (string.IsNullOrWhiteSpace(pdfFilePath) || !File.Exists(pdfFilePath))
            {
                BravatixMessageBox.Show(
                    LanguageManager.T("Form.Offer.PdfFileNotFound"),
                    LanguageManager.T("MsgTitle.Warning"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        private void ApplyLocalization()
        {
            // Replaces the captions set in the designer with texts in the active language; it is
            // called from the Load handler.
            this.Text = LanguageManager.T("Form.OfferShow.FormTitle");
            btnOfferSend.Text = LanguageManager.T("Form.OfferShow.SendOffer");
            btnSendWhatsApp.Text = LanguageManager.T("Form.OfferShow.SendWhatsApp");
            btnPrint.Text = LanguageManager.T("Common.Print");
            btnSavePdf.Text = LanguageManager.T("Form.OfferShow.SavePdf");
        }

        /// <summary>
        /// Runs on every close, including the closes started from the load methods and the Load
        /// handler.
        /// </summary>
        private void OfferShowForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Tüm dosya handle'larını serbest bırak
            try
            {
                // The viewer holds the file open, so it is closed first; otherwise the delete
                // below could fail on a locked file.
                pdfViewer1.CloseDocument();
            }
            catch
            {
                // PDF viewer kapatma hataları göz önüne alınmayacak
            }

            // Historical offer ise geçici PDF'yi sil
            if (_isHistoricalOffer && !string.IsNullOrWhiteSpace(pdfFilePath) && File.Exists(pdfFilePath))
            {
                try
                {
                    // A failed delete is ignored, so the file can remain in TempPDF; new offers'
                    // PDFs in the PDF folder are never deleted here.
                    File.Delete(pdfFilePath);
                }
                catch
                {
                    // Dosya silinemezse yok sayılır
                }
            }
            // Regular offer ise PDF dosyası kalıyor, kullanıcı kendi klasöründe bulabilir
        }
    }
}
