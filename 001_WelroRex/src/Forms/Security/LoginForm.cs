/*
 * Shows a borderless login dialog that checks a username and password against active user accounts
 * and lets the user pick an active company and an interface language. It closes with OK only when
 * every check passes. The constructor builds the controls, loads the logo and language list, and
 * hooks up dragging; the company list and the remembered username load later, in the Load handler.
 * On login the form validates input, authenticates, rehashes the stored password when the verifier
 * asks for it, saves the chosen language on the account, asks the session manager for a free slot
 * and stores the username in the INI file. After an OK result the caller reads the four Selected
 * properties.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using WelroRex.Core.Entities;
using WelroRex.Core.Helpers;
using WelroRex.Data;
using WelroRex.Helpers;
using System;
using System.Drawing;
using System.Linq;

namespace WelroRex.Forms.Security
{
    public class LoginForm : XtraForm
    {
        /// <summary>
        /// Connection string for every SuiteDbContext this form opens: the company query at load
        /// and the user lookup at login.
        /// </summary>
        private readonly string _connectionString;

        // Pencere tasima icin WinAPI
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ReleaseCapture();
        /// <summary>
        /// Sent with HT_CAPTION by OnFormDrag so Windows treats a press on the form as a press on a
        /// title bar, which a borderless form lacks.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HT_CAPTION = 0x2;

        private System.ComponentModel.IContainer components;
        private PanelControl topAccent;
        private PictureEdit pictureLogo;
        private LabelControl lblSubtitle;
        private SimpleButton btnClose;
        private PanelControl separatorLine;
        private LabelControl lblUsername;
        private TextEdit txtUsername;
        private LabelControl lblPassword;
        private TextEdit txtPassword;
        private LabelControl lblCompany;
        private ComboBoxEdit cmbCompany;
        private LabelControl lblLanguage;
        private ComboBoxEdit cmbLanguage;
        private SimpleButton btnLogin;
        private SimpleButton btnCancel;
        private LabelControl lblVersion;

        /// <summary>
        /// Set only inside a successful credential check in BtnLogin_Click; the caller reads these
        /// after the dialog returns OK.
        /// </summary>
        public string SelectedUserLogin { get; private set; }
        public string SelectedUserName { get; private set; }
        public int SelectedCompanyId { get; private set; }
        public string SelectedCompanyName { get; private set; }

        /// <summary>
        /// Active companies in the same order as cmbCompany's items, so a combo index is also an
        /// index into this list; BtnLogin_Click relies on that.
        /// </summary>
        private System.Collections.Generic.List<Company> _companies = new System.Collections.Generic.List<Company>();

        // Supported languages
        private static readonly string[] LanguageCodes = { "tr", "en", "de" };
        // Labels shown to user — kept in sync with LanguageCodes index
        private static readonly string[] LanguageNames = { "Türkçe", "English", "Deutsch" };

        public LoginForm(string connectionString)
        {
            // InitializeComponent must run before the calls after it, because they touch controls
            // it creates.
            _connectionString = connectionString;
            InitializeComponent();
            this.Icon = Properties.Resources.AppIcon;
            LoadHeaderLogo();
            InitializeLanguageSelector();
            EnableFormDrag();
            // Company and username loading runs when the form is first shown, not during
            // construction.
            this.Load += LoginForm_Load;
        }

        // Drop shadow
        protected override System.Windows.Forms.CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                cp.ClassStyle |= 0x00020000; // CS_DROPSHADOW
                return cp;
            }
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // With FormBorderStyle.None there is no system frame. The rectangle is drawn one pixel
            // inside the edges, so on a 420x476 form it runs from (0,0) to (419,475) and stays
            // visible.
            base.OnPaint(e);
            // Ince gri kenar cizgisi
            using (var pen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(210, 210, 210), 1))
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
        }

        private void EnableFormDrag()
        {
            // Ust bolgedeki kontroller ve formun kendisi ile pencere tasinabilir
            pictureLogo.MouseDown += OnFormDrag;
            lblSubtitle.MouseDown += OnFormDrag;
            separatorLine.MouseDown += OnFormDrag;
            this.MouseDown += OnFormDrag;
        }

        private void OnFormDrag(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only the left button starts a drag. ReleaseCapture drops the mouse capture the
            // control took on MouseDown, so the simulated caption press can start Windows' own
            // move loop.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                ReleaseCapture();
                SendMessage(Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
            }
        }

        private void LoadHeaderLogo()
        {
            try
            {
                string logoPath = System.IO.Path.Combine(
                    AppDomain.CurrentDomain.BaseDirectory, "Resources", "welrorex-logo.svg");

                if (System.IO.File.Exists(logoPath))
                {
                    byte[] svgBytes = System.IO.File.ReadAllBytes(logoPath);
                    using (var ms = new System.IO.MemoryStream(svgBytes))
                    {
                        // The image is built while the stream is still open, and the using block
                        // disposes the stream afterwards. A missing file or any read or parse
                        // error leaves the logo empty, because the catch ignores it.
                        var svgImage = DevExpress.Utils.Svg.SvgImage.FromStream(ms);
                        pictureLogo.EditValue = svgImage;
                    }
                }
            }
            catch { }
        }

        // Initialize Language Selector
        private void InitializeLanguageSelector()
        {
            cmbLanguage.Properties.Items.AddRange(LanguageNames);
            // Preselect the language that is already active
            cmbLanguage.SelectedIndex = Array.IndexOf(LanguageCodes, Localization.LanguageManager.CurrentLanguage);
            // IndexOf returns -1 when the current language code is not in LanguageCodes, and that
            // case falls back to the first entry. The handler is attached only after this, so the
            // preselection does not re-initialize the language manager.
            if (cmbLanguage.SelectedIndex < 0) cmbLanguage.SelectedIndex = 0;

            // Switch UI language instantly on every change
            cmbLanguage.SelectedIndexChanged += CmbLanguage_SelectedIndexChanged;
        }

        // Fires when user picks a different language
        private void CmbLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Guards against a cleared selection before indexing LanguageCodes. A valid index
            // switches the global language and relabels this form at once.
            if (cmbLanguage.SelectedIndex < 0 || cmbLanguage.SelectedIndex >= LanguageCodes.Length) return;
            Localization.LanguageManager.Initialize(LanguageCodes[cmbLanguage.SelectedIndex]);
            ApplyLocalization();
        }

        // Apply Localization — refresh every label on this form from the active language
        private void ApplyLocalization()
        {
            // Only these seven texts are translated; the subtitle, close glyph and version label
            // keep their designer text.
            this.Text = Localization.LanguageManager.T("Form.Login.Title");
            lblUsername.Text = Localization.LanguageManager.T("Form.Login.Username");
            lblPassword.Text = Localization.LanguageManager.T("Form.Login.Password");
            lblCompany.Text = Localization.LanguageManager.T("Form.Login.Company");
            lblLanguage.Text = Localization.LanguageManager.T("Form.Login.Language");
            btnLogin.Text = Localization.LanguageManager.T("Form.Login.LoginButton");
            btnCancel.Text = Localization.LanguageManager.T("Form.Login.CancelButton");
        }

        private void LoginForm_Load(object sender, EventArgs e)
        {
            // Companies and the saved username load first, then ApplyLocalization replaces the
            // designer's Turkish captions with the active language.
            LoadCompanies();
            LoadLastUsername();
            ApplyLocalization();

            // Username'i okuduysak password'a odakla, yoksa username'a odakla
            if (string.IsNullOrEmpty(txtUsername.Text))
            {
                txtUsername.Focus();
            }
            else
            {
                txtPassword.Focus();
            }
        }

        /// <summary>
        /// Son girilen username'i INI dosyasından okur
        /// </summary>
        private void LoadLastUsername()
        {
            try
            {
                var iniFile = new IniFile(Program.GetIniFilePath());
                string lastUsername = iniFile.Read("Kullanici_Ayarlari", "SonKullanici");

                // Blank or whitespace-only values are ignored, which leaves the username box
                // empty; any read failure is swallowed.
                if (!string.IsNullOrWhiteSpace(lastUsername))
                {
                    txtUsername.Text = lastUsername;
                }
            }
            catch { /* Ignore if INI file doesn't exist */ }
        }

        /// <summary>
        /// Giris basarili olunca username'i INI dosyasina kaydet
        /// </summary>
        private void SaveLastUsername(string username)
        {
            try
            {
                var iniFile = new IniFile(Program.GetIniFilePath());
                // Called only after authentication and the session check pass, so a failed login
                // never overwrites the remembered name.
                iniFile.Write("Kullanici_Ayarlari", "SonKullanici", username);
            }
            catch { /* Silently fail if can't write */ }
        }

        private void LoadCompanies()
        {
            using (var db = new SuiteDbContext(_connectionString))
            {
                // Only active companies, ordered by Code and then Name. This query is not wrapped
                // in a try, so a database error escapes the Load handler.
                _companies = db.companies
                    .Where(x => x.IsActive)
                    .OrderBy(x => x.Code)
                    .ThenBy(x => x.Name)
                    .ToList();
            }

            // Repeats the designer setting so the user can only pick from the list, not type free
            // text.
            cmbCompany.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            cmbCompany.Properties.Items.Clear();

            foreach (var c in _companies)
            {
                // Example: Code A1 and Name Main give "A1 - Main", while a blank Code shows just
                // the name. BtnLogin_Click builds SelectedCompanyName the same way.
                string label = string.IsNullOrWhiteSpace(c.Code) ? c.Name : $"{c.Code} - {c.Name}";
                cmbCompany.Properties.Items.Add(label);
            }

            // With no active companies nothing is selected, and BtnLogin_Click then stops at the
            // company check.
            if (_companies.Count > 0)
                cmbCompany.SelectedIndex = 0;
        }

        private void BtnLogin_Click(object sender, EventArgs e)
        {
            // The username is trimmed but the password is kept as typed; a password of only spaces
            // is still rejected below.
            string username = txtUsername.Text?.Trim();
            string password = txtPassword.Text ?? string.Empty;

            if (string.IsNullOrWhiteSpace(username))
            {
                BravatixMessageBox.ShowWarning(Localization.LanguageManager.T("Validation.UsernameRequired"));
                txtUsername.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(password))
            {
                BravatixMessageBox.ShowWarning(Localization.LanguageManager.T("Validation.PasswordRequired"));
                txtPassword.Focus();
                return;
            }

            // The range check also covers an empty company list, where SelectedIndex stays -1.
            if (cmbCompany.SelectedIndex < 0 || cmbCompany.SelectedIndex >= _companies.Count)
            {
                BravatixMessageBox.ShowWarning(Localization.LanguageManager.T("Validation.SelectCompany"));
                return;
            }

            var selectedCompany = _companies[cmbCompany.SelectedIndex];

            // Authenticate BEFORE checking session limit so that locked/inactive accounts
            // receive a proper error message instead of the misleading "limit reached" notice.
            using (var db = new SuiteDbContext(_connectionString))
            {
                // Only active accounts match, and an unknown name gets the same message as a wrong
                // password.
                var user = db.userAccounts
                    .FirstOrDefault(x => x.IsActive && x.Username == username);

                bool needsRehash;
                // When user is null the || short-circuits and the early return follows, so
                // needsRehash is never read while unassigned.
                if (user == null || !PasswordHelper.VerifyPasswordWithMigration(password, user.Password, out needsRehash))
                {
                    BravatixMessageBox.ShowWarning(Localization.LanguageManager.T("Validation.InvalidCredentials"),
                        Localization.LanguageManager.T("MsgTitle.LoginFailed"));
                    txtPassword.SelectAll();
                    txtPassword.Focus();
                    return;
                }

                // Migrate plain text password to hashed
                if (needsRehash)
                {
                    // A failed save here is ignored and login still proceeds; the database keeps
                    // the old stored value.
                    user.Password = PasswordHelper.HashPassword(password);
                    user.UpdateDate = DateTime.Now;
                    try { db.SaveChanges(); } catch { /* Silently fail */ }
                }

                // Save selected language preference for this user
                string selectedLang = cmbLanguage.SelectedIndex >= 0 && cmbLanguage.SelectedIndex < LanguageCodes.Length
                    ? LanguageCodes[cmbLanguage.SelectedIndex]
                    : "tr";

                // The chosen language, or "tr" when the combo has no valid selection, becomes the
                // account's saved preference. It is written only when it differs, and a save error
                // is ignored.
                if (user.Language != selectedLang)
                {
                    user.Language = selectedLang;
                    try { db.SaveChanges(); } catch { /* Silently fail */ }
                }

                // If the user picked a different language from what was loaded at startup,
                // re-initialize now so the rest of this session speaks their language
                if (Localization.LanguageManager.CurrentLanguage != selectedLang)
                {
                    Localization.LanguageManager.Initialize(selectedLang);
                }

                SelectedUserLogin = user.Username;
                // The display name falls back to the username when FullName is blank.
                SelectedUserName = string.IsNullOrWhiteSpace(user.FullName) ? user.Username : user.FullName;
                SelectedCompanyId = selectedCompany.ID;
                SelectedCompanyName = string.IsNullOrWhiteSpace(selectedCompany.Code)
                    ? selectedCompany.Name
                    : $"{selectedCompany.Code} - {selectedCompany.Name}";
            }

            // Check session limit AFTER successful authentication.
            if (!Licensing.SessionManager.CanLogin(_connectionString, out int currentSessions, out int maxSessions))
            {
                // Format argument 0 is the maximum and 1 the current count. Returning here keeps
                // the dialog open, but the Selected properties and the language set above keep
                // their new values.
                BravatixMessageBox.ShowWarning(
                    string.Format(Localization.LanguageManager.T("License.MaxSessionsReached"), maxSessions, currentSessions));
                return;
            }

            // Save username for next login (INI file)
            SaveLastUsername(SelectedUserLogin);

            // An OK result tells the caller the Selected properties are valid; Close then ends the
            // modal loop.
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        // Cancel — form is being closed from UI
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Shared by btnCancel, the close button and the Esc key through CancelButton.
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out the controls, batching property changes between BeginInit/EndInit
        /// and SuspendLayout/ResumeLayout. FormBorderStyle.None is why OnPaint draws a border and
        /// OnFormDrag handles moving. AcceptButton makes Enter run BtnLogin_Click, and
        /// btnLogin.AllowFocus false keeps focus in the input fields.
        /// </summary>
        private void InitializeComponent()
        {
            topAccent = new PanelControl();
            pictureLogo = new PictureEdit();
            lblSubtitle = new LabelControl();
            btnClose = new SimpleButton();
            separatorLine = new PanelControl();
            lblUsername = new LabelControl();
            txtUsername = new TextEdit();
            lblPassword = new LabelControl();
            txtPassword = new TextEdit();
            lblCompany = new LabelControl();
            cmbCompany = new ComboBoxEdit();
            lblLanguage = new LabelControl();
            cmbLanguage = new ComboBoxEdit();
            btnLogin = new SimpleButton();
            btnCancel = new SimpleButton();
            ((System.ComponentModel.ISupportInitialize)topAccent).BeginInit();
            ((System.ComponentModel.ISupportInitialize)pictureLogo.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)separatorLine).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtUsername.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtPassword.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)cmbCompany.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)cmbLanguage.Properties).BeginInit();
            SuspendLayout();
            //
            // topAccent
            //
            topAccent.Appearance.BackColor = Color.FromArgb(37, 99, 201);
            topAccent.Appearance.Options.UseBackColor = true;
            topAccent.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            topAccent.Dock = System.Windows.Forms.DockStyle.Top;
            topAccent.Location = new Point(0, 0);
            topAccent.Name = "topAccent";
            topAccent.Size = new Size(420, 4);
            topAccent.TabIndex = 0;
            topAccent.TabStop = false;
            //
            // btnClose
            //
            btnClose.Appearance.BackColor = Color.White;
            btnClose.Appearance.ForeColor = Color.FromArgb(160, 160, 160);
            btnClose.Appearance.Font = new Font("Segoe UI", 9f);
            btnClose.Appearance.Options.UseBackColor = true;
            btnClose.Appearance.Options.UseForeColor = true;
            btnClose.Appearance.Options.UseFont = true;
            btnClose.AppearanceHovered.BackColor = Color.FromArgb(232, 17, 35);
            btnClose.AppearanceHovered.ForeColor = Color.White;
            btnClose.AppearanceHovered.Options.UseBackColor = true;
            btnClose.AppearanceHovered.Options.UseForeColor = true;
            btnClose.ButtonStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            btnClose.Location = new Point(380, 8);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(32, 28);
            btnClose.TabIndex = 99;
            btnClose.TabStop = false;
            btnClose.Text = "✕";
            btnClose.Click += btnCancel_Click;
            //
            // pictureLogo
            //
            pictureLogo.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            pictureLogo.Properties.ShowCameraMenuItem = DevExpress.XtraEditors.Controls.CameraMenuItemVisibility.Auto;
            pictureLogo.Properties.SizeMode = DevExpress.XtraEditors.Controls.PictureSizeMode.Zoom;
            pictureLogo.Location = new Point(90, 24);
            pictureLogo.Name = "pictureLogo";
            pictureLogo.Size = new Size(240, 65);
            pictureLogo.TabIndex = 0;
            pictureLogo.TabStop = false;
            //
            // lblSubtitle
            //
            lblSubtitle.Appearance.Font = new Font("Segoe UI", 8.25f);
            lblSubtitle.Appearance.ForeColor = Color.FromArgb(150, 150, 150);
            lblSubtitle.Appearance.Options.UseFont = true;
            lblSubtitle.Appearance.Options.UseForeColor = true;
            lblSubtitle.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            lblSubtitle.AutoSizeMode = LabelAutoSizeMode.None;
            lblSubtitle.Location = new Point(40, 92);
            lblSubtitle.Name = "lblSubtitle";
            lblSubtitle.Size = new Size(340, 18);
            lblSubtitle.TabIndex = 0;
            lblSubtitle.Text = "İ Ş L E T M E   Y Ö N E T İ M   S İ S T E M İ";
            //
            // separatorLine
            //
            separatorLine.Appearance.BackColor = Color.FromArgb(230, 230, 230);
            separatorLine.Appearance.Options.UseBackColor = true;
            separatorLine.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            separatorLine.Location = new Point(40, 118);
            separatorLine.Name = "separatorLine";
            separatorLine.Size = new Size(340, 1);
            separatorLine.TabIndex = 0;
            separatorLine.TabStop = false;
            //
            // lblUsername
            //
            lblUsername.Appearance.Font = new Font("Segoe UI", 9f);
            lblUsername.Appearance.ForeColor = Color.FromArgb(80, 80, 80);
            lblUsername.Appearance.Options.UseFont = true;
            lblUsername.Appearance.Options.UseForeColor = true;
            lblUsername.Location = new Point(40, 138);
            lblUsername.Name = "lblUsername";
            lblUsername.Size = new Size(73, 15);
            lblUsername.TabIndex = 0;
            lblUsername.Text = "Kullanıcı Adı";
            //
            // txtUsername
            //
            txtUsername.Location = new Point(40, 157);
            txtUsername.Name = "txtUsername";
            txtUsername.Properties.Appearance.Font = new Font("Segoe UI", 11f);
            txtUsername.Properties.Appearance.Options.UseFont = true;
            txtUsername.Size = new Size(340, 28);
            txtUsername.TabIndex = 1;
            //
            // lblPassword
            //
            lblPassword.Appearance.Font = new Font("Segoe UI", 9f);
            lblPassword.Appearance.ForeColor = Color.FromArgb(80, 80, 80);
            lblPassword.Appearance.Options.UseFont = true;
            lblPassword.Appearance.Options.UseForeColor = true;
            lblPassword.Location = new Point(40, 195);
            lblPassword.Name = "lblPassword";
            lblPassword.Size = new Size(28, 15);
            lblPassword.TabIndex = 0;
            lblPassword.Text = "Şifre";
            //
            // txtPassword
            //
            txtPassword.Location = new Point(40, 214);
            txtPassword.Name = "txtPassword";
            txtPassword.Properties.Appearance.Font = new Font("Segoe UI", 11f);
            txtPassword.Properties.Appearance.Options.UseFont = true;
            txtPassword.Properties.PasswordChar = '*';
            txtPassword.Size = new Size(340, 28);
            txtPassword.TabIndex = 2;
            //
            // lblCompany
            //
            lblCompany.Appearance.Font = new Font("Segoe UI", 9f);
            lblCompany.Appearance.ForeColor = Color.FromArgb(80, 80, 80);
            lblCompany.Appearance.Options.UseFont = true;
            lblCompany.Appearance.Options.UseForeColor = true;
            lblCompany.Location = new Point(40, 252);
            lblCompany.Name = "lblCompany";
            lblCompany.Size = new Size(36, 15);
            lblCompany.TabIndex = 0;
            lblCompany.Text = "Şirket";
            //
            // cmbCompany
            //
            cmbCompany.Location = new Point(40, 271);
            cmbCompany.Name = "cmbCompany";
            cmbCompany.Properties.Appearance.Font = new Font("Segoe UI", 11f);
            cmbCompany.Properties.Appearance.Options.UseFont = true;
            cmbCompany.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            cmbCompany.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            cmbCompany.Size = new Size(340, 28);
            cmbCompany.TabIndex = 3;
            //
            // lblLanguage
            //
            lblLanguage.Appearance.Font = new Font("Segoe UI", 9f);
            lblLanguage.Appearance.ForeColor = Color.FromArgb(80, 80, 80);
            lblLanguage.Appearance.Options.UseFont = true;
            lblLanguage.Appearance.Options.UseForeColor = true;
            lblLanguage.Location = new Point(40, 309);
            lblLanguage.Name = "lblLanguage";
            lblLanguage.Size = new Size(15, 15);
            lblLanguage.TabIndex = 0;
            lblLanguage.Text = "Dil";
            //
            // cmbLanguage
            //
            cmbLanguage.Location = new Point(40, 328);
            cmbLanguage.Name = "cmbLanguage";
            cmbLanguage.Properties.Appearance.Font = new Font("Segoe UI", 11f);
            cmbLanguage.Properties.Appearance.Options.UseFont = true;
            cmbLanguage.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            cmbLanguage.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            cmbLanguage.Size = new Size(340, 28);
            cmbLanguage.TabIndex = 4;
            //
            // btnLogin
            //
            btnLogin.AllowFocus = false;
            btnLogin.Appearance.BackColor = Color.FromArgb(37, 99, 201);
            btnLogin.Appearance.Font = new Font("Segoe UI", 11f, FontStyle.Bold);
            btnLogin.Appearance.ForeColor = Color.White;
            btnLogin.Appearance.Options.UseBackColor = true;
            btnLogin.Appearance.Options.UseFont = true;
            btnLogin.Appearance.Options.UseForeColor = true;
            btnLogin.AppearanceHovered.BackColor = Color.FromArgb(30, 80, 170);
            btnLogin.AppearanceHovered.ForeColor = Color.White;
            btnLogin.AppearanceHovered.Options.UseBackColor = true;
            btnLogin.AppearanceHovered.Options.UseForeColor = true;
            btnLogin.AppearancePressed.BackColor = Color.FromArgb(20, 65, 140);
            btnLogin.AppearancePressed.ForeColor = Color.White;
            btnLogin.AppearancePressed.Options.UseBackColor = true;
            btnLogin.AppearancePressed.Options.UseForeColor = true;
            btnLogin.Location = new Point(40, 378);
            btnLogin.Name = "btnLogin";
            btnLogin.Size = new Size(340, 44);
            btnLogin.TabIndex = 5;
            btnLogin.Text = "Giriş Yap";
            btnLogin.Click += BtnLogin_Click;
            //
            // btnCancel
            //
            btnCancel.AllowFocus = false;
            btnCancel.Appearance.BackColor = Color.White;
            btnCancel.Appearance.Font = new Font("Segoe UI", 9f);
            btnCancel.Appearance.ForeColor = Color.FromArgb(140, 140, 140);
            btnCancel.Appearance.Options.UseBackColor = true;
            btnCancel.Appearance.Options.UseFont = true;
            btnCancel.Appearance.Options.UseForeColor = true;
            btnCancel.AppearanceHovered.ForeColor = Color.FromArgb(37, 99, 201);
            btnCancel.AppearanceHovered.Options.UseForeColor = true;
            btnCancel.ButtonStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new Point(155, 432);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(110, 28);
            btnCancel.TabIndex = 6;
            btnCancel.Text = "Vazgeç";
            btnCancel.Click += btnCancel_Click;
            //
            // lblVersion
            //
            lblVersion = new LabelControl();
            lblVersion.Appearance.Font = new Font("Segoe UI", 9f);
            lblVersion.Appearance.ForeColor = Color.FromArgb(120, 120, 120);
            lblVersion.Appearance.Options.UseFont = true;
            lblVersion.Appearance.Options.UseForeColor = true;
            lblVersion.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            lblVersion.AutoSizeMode = LabelAutoSizeMode.None;
            lblVersion.Location = new Point(40, 458);
            lblVersion.Name = "lblVersion";
            lblVersion.Size = new Size(340, 14);
            lblVersion.TabIndex = 0;
            lblVersion.Text = "v" + System.Windows.Forms.Application.ProductVersion;
            //
            // LoginForm
            //
            AcceptButton = btnLogin;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = Color.White;
            CancelButton = btnCancel;
            ClientSize = new Size(420, 476);
            Controls.Add(topAccent);
            Controls.Add(btnClose);
            Controls.Add(pictureLogo);
            Controls.Add(lblSubtitle);
            Controls.Add(separatorLine);
            Controls.Add(lblUsername);
            Controls.Add(txtUsername);
            Controls.Add(lblPassword);
            Controls.Add(txtPassword);
            Controls.Add(lblCompany);
            Controls.Add(cmbCompany);
            Controls.Add(lblLanguage);
            Controls.Add(cmbLanguage);
            Controls.Add(btnLogin);
            Controls.Add(btnCancel);
            Controls.Add(lblVersion);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Icon = Properties.Resources.AppIcon;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LoginForm";
            ShowInTaskbar = true;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Kullanıcı Girişi";
            ((System.ComponentModel.ISupportInitialize)topAccent).EndInit();
            ((System.ComponentModel.ISupportInitialize)pictureLogo.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)separatorLine).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtUsername.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtPassword.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)cmbCompany.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)cmbLanguage.Properties).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
