/*
 * Collects a bug report, suggestion or license request with an optional screenshot and some
 * gathered context, then tries to file it as a Jira issue. The constructor builds the window.
 * SetupForm lays out the controls and ends by calling FillAutoInfo, which fills read-only labels.
 * Capture, paste and file import all go through SetScreenshot, which keeps the encoded bytes in
 * _screenshotData beside the displayed image. BtnSend_Click validates the input, builds a Feedback
 * entity and sends it. Each outcome of the send step then passes the entity to SaveFeedbackToDb
 * with a Sent or Failed status.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Licensing;
using WelroRex.Services;

namespace WelroRex.Forms.Feedback
{
    /// <summary>
    /// Geri bildirim gönderme formu - Hata bildirimi, öneri ve lisans talebi.
    /// </summary>
    public class FeedbackForm : XtraForm
    {
        private ImageComboBoxEdit cmbType;
        private TextEdit txtTitle;
        private MemoEdit txtDescription;
        private PictureEdit picScreenshot;
        private SimpleButton btnCapture;
        private SimpleButton btnPaste;
        private SimpleButton btnBrowse;
        private SimpleButton btnRemoveImage;
        private LabelControl lblVersion;
        private LabelControl lblMachineId;
        private LabelControl lblUser;
        private LabelControl lblCompany;
        private SimpleButton btnSend;
        private SimpleButton btnCancel;

        /// <summary>
        /// Encoded screenshot bytes, PNG or JPEG as chosen by SetScreenshot; null when no image is
        /// attached. These bytes, not picScreenshot.Image, are what BtnSend_Click puts on the
        /// entity.
        /// </summary>
        private byte[] _screenshotData;

        /// <summary>
        /// Window properties are set before SetupForm adds the controls and reads the database for
        /// the labels.
        /// </summary>
        public FeedbackForm()
        {
            InitializeComponent();
            SetupForm();
        }

        /// <summary>
        /// Sets only window-level properties: a fixed 600x620 dialog centred on its parent, with no
        /// taskbar entry and no minimize or maximize box; all controls are added in SetupForm.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.Text = "Geri Bildirim Gönder";
            this.Size = new Size(600, 620);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;

            this.ResumeLayout(false);
        }

        /// <summary>
        /// Stacks rows down the form using a running y. Labels sit at x=15 and are 130 wide, and
        /// editors sit at x=145 and are 420 wide. After each row, y grows by the row's height plus
        /// a gap, e.g. 35 for one-line rows and 130 after the 120-high memo.
        /// </summary>
        private void SetupForm()
        {
            int y = 15;
            int labelWidth = 130;
            int controlX = 145;
            int controlWidth = 420;

            // Tür
            this.Controls.Add(new LabelControl { Text = "Bildirim Türü:", Location = new Point(15, y + 3), AutoSizeMode = LabelAutoSizeMode.None, Width = labelWidth });
            cmbType = new ImageComboBoxEdit
            {
                Location = new Point(controlX, y),
                Width = controlWidth
            };
            // Each item's value is a FeedbackType, and BtnSend_Click casts EditValue straight back
            // to FeedbackType, so items must keep enum values.
            cmbType.Properties.Items.Add(new ImageComboBoxItem("Hata Bildirimi", FeedbackType.Bug));
            cmbType.Properties.Items.Add(new ImageComboBoxItem("Öneri", FeedbackType.Suggestion));
            cmbType.Properties.Items.Add(new ImageComboBoxItem("Lisans Talebi", FeedbackType.License));
            // Preselecting Bug gives that cast a value even if the user never touches the combo.
            cmbType.EditValue = FeedbackType.Bug;
            this.Controls.Add(cmbType);

            y += 35;

            // Başlık
            this.Controls.Add(new LabelControl { Text = "Başlık:", Location = new Point(15, y + 3), AutoSizeMode = LabelAutoSizeMode.None, Width = labelWidth });
            txtTitle = new TextEdit
            {
                Location = new Point(controlX, y),
                Width = controlWidth
            };
            // Caps the typed title at 200 characters.
            txtTitle.Properties.MaxLength = 200;
            this.Controls.Add(txtTitle);

            y += 35;

            // Açıklama
            this.Controls.Add(new LabelControl { Text = "Açıklama:", Location = new Point(15, y + 3), AutoSizeMode = LabelAutoSizeMode.None, Width = labelWidth });
            txtDescription = new MemoEdit
            {
                Location = new Point(controlX, y),
                Size = new Size(controlWidth, 120)
            };
            this.Controls.Add(txtDescription);

            y += 130;

            // Ekran Görüntüsü
            this.Controls.Add(new LabelControl { Text = "Ekran Görüntüsü:", Location = new Point(15, y + 3), AutoSizeMode = LabelAutoSizeMode.None, Width = labelWidth });

            // The four buttons share one row, each placed at the previous x plus its width plus 5:
            // x=145, 250, 335 and 420.
            btnCapture = new SimpleButton { Text = "Ekranı Yakala", Location = new Point(controlX, y), Width = 100 };
            btnCapture.Click += BtnCapture_Click;
            this.Controls.Add(btnCapture);

            btnPaste = new SimpleButton { Text = "Yapıştır", Location = new Point(controlX + 105, y), Width = 80 };
            btnPaste.Click += BtnPaste_Click;
            this.Controls.Add(btnPaste);

            btnBrowse = new SimpleButton { Text = "Dosyadan", Location = new Point(controlX + 190, y), Width = 80 };
            btnBrowse.Click += BtnBrowse_Click;
            this.Controls.Add(btnBrowse);

            btnRemoveImage = new SimpleButton { Text = "Kaldır", Location = new Point(controlX + 275, y), Width = 70 };
            // Clears both the shown image and the bytes, so a removed screenshot is not sent. The
            // handler only runs on click, by which time picScreenshot exists.
            btnRemoveImage.Click += (s, e) => { picScreenshot.Image = null; _screenshotData = null; };
            // Starts disabled; the EditValueChanged handler on picScreenshot turns it on when an
            // image is present.
            btnRemoveImage.Enabled = false;
            this.Controls.Add(btnRemoveImage);

            y += 35;

            picScreenshot = new PictureEdit
            {
                Location = new Point(controlX, y),
                Size = new Size(controlWidth, 150),
                Properties =
                {
                    SizeMode = DevExpress.XtraEditors.Controls.PictureSizeMode.Zoom,
                    ShowMenu = false
                }
            };
            picScreenshot.EditValueChanged += (s, e) => { btnRemoveImage.Enabled = picScreenshot.Image != null; };
            this.Controls.Add(picScreenshot);

            // 150 for the picture box plus a 10 pixel gap.
            y += 160;

            // Otomatik bilgiler
            var group = new DevExpress.XtraEditors.GroupControl
            {
                Text = "Otomatik Bilgiler",
                Location = new Point(15, y),
                Size = new Size(controlX + controlWidth - 15, 70)
            };

            // The group is 550 wide (145 + 420 − 15), so its right edge lines up with the editors
            // at x=565. Inside it, the four labels form a 2x2 grid at x 15 and 275, on rows 25 and
            // 45.
            lblVersion = new LabelControl { Location = new Point(15, 25), AutoSizeMode = LabelAutoSizeMode.None, Width = 250 };
            lblMachineId = new LabelControl { Location = new Point(275, 25), AutoSizeMode = LabelAutoSizeMode.None, Width = 250 };
            lblUser = new LabelControl { Location = new Point(15, 45), AutoSizeMode = LabelAutoSizeMode.None, Width = 250 };
            lblCompany = new LabelControl { Location = new Point(275, 45), AutoSizeMode = LabelAutoSizeMode.None, Width = 250 };

            group.Controls.AddRange(new Control[] { lblVersion, lblMachineId, lblUser, lblCompany });
            this.Controls.Add(group);

            y += 80;

            // Butonlar
            btnSend = new SimpleButton
            {
                Text = "Gönder",
                Location = new Point(controlX + controlWidth - 180, y),
                Width = 90,
                Appearance = { BackColor = Color.FromArgb(0, 122, 204), ForeColor = Color.White }
            };
            btnSend.Click += BtnSend_Click;
            this.Controls.Add(btnSend);

            // Send starts at x=385 (565 − 180) and is 90 wide; Cancel starts at x=480 and is 85
            // wide, so the pair ends at the editors' right edge, 565.
            btnCancel = new SimpleButton
            {
                Text = "İptal",
                Location = new Point(controlX + controlWidth - 85, y),
                Width = 85
            };
            // Closes without setting DialogResult; only a successful send sets OK.
            btnCancel.Click += (s, e) => this.Close();
            this.Controls.Add(btnCancel);

            // Runs last because it writes into the labels created above.
            FillAutoInfo();
        }

        /// <summary>
        /// Each lookup has its own try, so a failing machine ID or database read only turns that
        /// one label into "-". The user login comes from a delegate and also shows "-" when the
        /// delegate is unset or returns null.
        /// </summary>
        private void FillAutoInfo()
        {
            lblVersion.Text = "Versiyon: " + Application.ProductVersion;
            lblUser.Text = "Kullanıcı: " + (SuiteDbContext.GetActiveUserLogin?.Invoke() ?? "-");

            try
            {
                var machineId = HardwareFingerprint.GetMachineId();
                lblMachineId.Text = "Machine ID: " + machineId;
            }
            catch
            {
                lblMachineId.Text = "Machine ID: -";
            }

            try
            {
                // Opens a short-lived context just for the company name; it is disposed when the
                // block ends.
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var companyId = SuiteDbContext.GetActiveCompanyId?.Invoke();
                    if (companyId.HasValue)
                    {
                        // Find looks the company up by key; a missing row leaves company null and
                        // the label shows "-".
                        var company = context.companies.Find(companyId.Value);
                        lblCompany.Text = "Firma: " + (company?.Name ?? "-");
                    }
                    else
                    {
                        lblCompany.Text = "Firma: -";
                    }
                }
            }
            catch
            {
                lblCompany.Text = "Firma: -";
            }
        }

        /// <summary>
        /// Hides the dialog and waits 300 ms on the UI thread so the dialog is not in the capture.
        /// The finally block shows it again even if capturing fails.
        /// </summary>
        private void BtnCapture_Click(object sender, EventArgs e)
        {
            this.Visible = false;
            System.Threading.Thread.Sleep(300);

            try
            {
                // Only the primary screen is captured, at its full bounds, e.g. a 1920x1080 bitmap
                // for a 1920x1080 display.
                var bounds = Screen.PrimaryScreen.Bounds;
                var bmp = new Bitmap(bounds.Width, bounds.Height);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.CopyFromScreen(Point.Empty, Point.Empty, bounds.Size);
                }
                // The bitmap is not disposed here because SetScreenshot keeps it as the displayed
                // image.
                SetScreenshot(bmp);
            }
            catch (Exception ex)
            {
                AppLogger.Error("FeedbackForm", "Ekran yakalama hatası: " + ex.Message);
            }
            finally
            {
                this.Visible = true;
            }
        }

        private void BtnPaste_Click(object sender, EventArgs e)
        {
            if (Clipboard.ContainsImage())
            {
                var img = Clipboard.GetImage();
                // SetScreenshot needs a Bitmap, so a clipboard image of another Image type is
                // copied into a new Bitmap.
                SetScreenshot(img as Bitmap ?? new Bitmap(img));
            }
            else
            {
                XtraMessageBox.Show("Panoda görüntü bulunamadı.", "Bilgi", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Filter = "Görüntü Dosyaları|*.png;*.jpg;*.jpeg;*.bmp;*.gif";
                dlg.Title = "Ekran Görüntüsü Seç";
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // Image.FromFile keeps the file open until the image is disposed, so a
                        // Bitmap copy is made inside the using and the file is released
                        // afterwards.
                        using (var img = Image.FromFile(dlg.FileName))
                        {
                            SetScreenshot(new Bitmap(img));
                        }
                    }
                    catch (Exception ex)
                    {
                        XtraMessageBox.Show("Dosya okunamadı: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Encodes to PNG first. If that is over 2 MB (2,097,152 bytes), it empties the same stream
        /// and re-encodes as JPEG at quality 70, e.g. a 3 MB PNG is replaced by the JPEG bytes. The
        /// JPEG result is kept whatever its size. The preview always shows the original bitmap,
        /// whichever format was stored.
        /// </summary>
        private void SetScreenshot(Bitmap bmp)
        {
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Png);
                _screenshotData = ms.ToArray();

                // Çok büyükse JPEG olarak sıkıştır
                if (_screenshotData.Length > 2 * 1024 * 1024) // 2MB
                {
                    ms.SetLength(0);
                    // First throws when no JPEG encoder is registered; that exception leaves
                    // SetScreenshot before the preview is updated.
                    var encoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                    var encoderParams = new EncoderParameters(1);
                    encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 70L);
                    bmp.Save(ms, encoder, encoderParams);
                    _screenshotData = ms.ToArray();
                }
            }

            picScreenshot.Image = bmp;
        }

        /// <summary>
        /// Title and description are checked before anything is built, so a failed check returns
        /// without saving anything.
        /// </summary>
        private async void BtnSend_Click(object sender, EventArgs e)
        {
            // Validasyon
            if (string.IsNullOrWhiteSpace(txtTitle.Text))
            {
                XtraMessageBox.Show("Lütfen bir başlık girin.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtTitle.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(txtDescription.Text))
            {
                XtraMessageBox.Show("Lütfen bir açıklama girin.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtDescription.Focus();
                return;
            }

            // Relies on the combo holding a FeedbackType value.
            var feedbackType = (FeedbackType)cmbType.EditValue;

            // Feedback nesnesini oluştur
            var feedback = new Core.Entities.Feedback
            {
                FeedbackType = feedbackType,
                Title = txtTitle.Text.Trim(),
                Description = txtDescription.Text.Trim(),
                Screenshot = _screenshotData,
                AppVersion = Application.ProductVersion,
                UserLogin = SuiteDbContext.GetActiveUserLogin?.Invoke(),
                CreatedDate = DateTime.Now
            };

            // Machine ID
            try
            {
                // If the fingerprint lookup throws, MachineId stays unset and sending continues.
                feedback.MachineId = HardwareFingerprint.GetMachineId();
            }
            catch { }

            // Firma bilgisi
            try
            {
                // Repeats the company lookup from FillAutoInfo, but stores null instead of "-"
                // when there is no active company or no matching row.
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var companyId = SuiteDbContext.GetActiveCompanyId?.Invoke();
                    if (companyId.HasValue)
                    {
                        var company = context.companies.Find(companyId.Value);
                        feedback.CompanyName = company?.Name;
                    }
                }
            }
            catch { }

            // Lisans talebi ise ek bilgi
            if (feedbackType == FeedbackType.License)
            {
                // Built from MachineId, so the text ends right after the prefix when the machine
                // ID lookup failed.
                feedback.LicenseInfo = "MachineId: " + feedback.MachineId;
            }

            // Gönder
            btnSend.Enabled = false;
            // Both buttons stay disabled during the await, so the request cannot be submitted
            // twice or the dialog closed mid-send. The finally block re-enables them on every
            // path, including the early return.
            btnCancel.Enabled = false;
            btnSend.Text = "Gönderiliyor...";

            try
            {
                // A null service means the Jira settings are missing. The feedback is then saved
                // as Failed and the dialog stays open.
                var jiraService = JiraService.CreateFromConfig();

                if (jiraService == null)
                {
                    // Jira ayarları yapılandırılmamış - localde kaydet
                    feedback.Status = FeedbackStatus.Failed;
                    feedback.ErrorMessage = "Jira ayarları yapılandırılmamış. Lütfen ayarlardan Jira bağlantısını yapılandırın.";
                    SaveFeedbackToDb(feedback);

                    XtraMessageBox.Show(
                        "Jira bağlantı ayarları yapılandırılmamış.\n" +
                        "Bildiriminiz lokal olarak kaydedildi.\n\n" +
                        "Ayarlar → Geri Bildirim Ayarları'ndan yapılandırabilirsiniz.",
                        "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Awaiting keeps the UI responsive. Code after the await resumes on the UI thread,
                // so it can touch the controls.
                var result = await jiraService.CreateIssueAsync(feedback);

                if (result.Success)
                {
                    feedback.Status = FeedbackStatus.Sent;
                    feedback.JiraIssueKey = result.IssueKey;
                    feedback.JiraIssueUrl = result.IssueUrl;
                    feedback.SentDate = DateTime.Now;
                    SaveFeedbackToDb(feedback);

                    XtraMessageBox.Show(
                        "Bildiriminiz başarıyla gönderildi!\n\nJira Issue: " + result.IssueKey,
                        "Başarılı", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // Only this path closes the dialog. On failure the input stays in place, and
                    // each retry builds a new entity, so every attempt is saved as its own row.
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
                else
                {
                    feedback.Status = FeedbackStatus.Failed;
                    feedback.ErrorMessage = result.ErrorMessage;
                    SaveFeedbackToDb(feedback);

                    AppLogger.Error("FeedbackForm", "Jira gönderim hatası: " + result.ErrorMessage);
                    XtraMessageBox.Show(
                        "Bildirim gönderilemedi:\n" + result.ErrorMessage + "\n\nBildiriminiz lokal olarak kaydedildi.",
                        "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions thrown while creating the service or sending the issue. The
                // entity is saved as Failed with the exception text.
                feedback.Status = FeedbackStatus.Failed;
                feedback.ErrorMessage = ex.Message;
                SaveFeedbackToDb(feedback);

                AppLogger.Error("FeedbackForm", "Beklenmeyen hata: " + ex.Message);
                XtraMessageBox.Show(
                    "Beklenmeyen bir hata oluştu:\n" + ex.Message + "\n\nBildiriminiz lokal olarak kaydedildi.",
                    "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                btnSend.Enabled = true;
                btnCancel.Enabled = true;
                btnSend.Text = "Gönder";
            }
        }

        /// <summary>
        /// Returns without writing when there is no connection string. Database errors are logged
        /// and swallowed, so no caller learns whether the row was written.
        /// </summary>
        private void SaveFeedbackToDb(Core.Entities.Feedback feedback)
        {
            try
            {
                if (string.IsNullOrEmpty(MainForm.ConnectionString))
                    return;

                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    context.feedbacks.Add(feedback);
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error("FeedbackForm", "DB kayıt hatası: " + ex.Message);
            }
        }
    }
}
