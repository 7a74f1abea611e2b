/*
 * Runs a borderless, three-step first-run wizard: a welcome page, then company code and name, then
 * the first user's login and password. All three steps share one content panel, and ShowStep
 * clears and rebuilds it each time, with _currentStep recording which page is shown. Next
 * validates the current page before moving on. On the last page it calls ApplySetup, which in one
 * SQL transaction renames the first company row, creates the user if it does not exist, grants the
 * Admin role and sets the SETUP_COMPLETED parameter. The static IsFirstRun lets a caller check,
 * before showing the wizard, whether the users table is still empty.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using WelroRex.Helpers;
using WelroRex.Localization;
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WelroRex.Properties;

namespace WelroRex.Forms.Security
{
    public class FirstRunSetupForm : XtraForm
    {
        /// <summary>
        /// Used by ApplySetup for the single connection and transaction that writes every setup
        /// change.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Index of the page shown, from 0 to TotalSteps - 1; ShowStep sets it, and both validation
        /// and navigation branch on it.
        /// </summary>
        private int _currentStep;
        /// <summary>
        /// Decides when Next becomes Finish and supplies the total shown in the step indicator;
        /// ShowStep's switch handles exactly indexes 0 to 2.
        /// </summary>
        private const int TotalSteps = 3;

        private PanelControl topAccent;
        private PictureEdit pictureLogo;
        private LabelControl lblTitle;
        private PanelControl separatorLine;
        private LabelControl lblStepIndicator;
        private SimpleButton btnNext;
        private SimpleButton btnBack;
        private SimpleButton btnCancel;
        private Panel pnlContent;

        /// <summary>
        /// These editor fields are replaced each time their step is rebuilt. After the user moves
        /// past a step, the field still points at the control removed from the panel, which is how
        /// ApplySetup can read company values while the user step is shown.
        /// </summary>
        private TextEdit txtCompanyCode;
        private TextEdit txtCompanyName;

        /// <summary>
        /// Assigned only when BuildUserStep runs, so they are null until the last page is first
        /// shown.
        /// </summary>
        private TextEdit txtUsername;
        private TextEdit txtFullName;
        private TextEdit txtPassword;
        private TextEdit txtPasswordConfirm;

        /// <summary>
        /// SendMessage and ReleaseCapture are used only by OnFormDrag, so the window can be moved
        /// without a title bar.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();
        /// <summary>
        /// Non-client left-button-down message and the hit-test code for the caption; together they
        /// make Windows treat a click as a drag of the title bar.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HT_CAPTION = 0x2;

        /// <summary>
        /// Builds the fixed controls once, then shows page 0. The connection string is used only
        /// when the setup is saved.
        /// </summary>
        public FirstRunSetupForm(string connectionString)
        {
            _connectionString = connectionString;
            BuildUI();
            ShowStep(0);
        }

        /// <summary>
        /// Adds one extra class-style bit to the window class parameters the base form returns.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get { var cp = base.CreateParams; cp.ClassStyle |= 0x00020000; return cp; }
        }

        /// <summary>
        /// With FormBorderStyle.None there is no frame, so a 1-pixel grey outline is drawn by hand;
        /// Width - 1 and Height - 1 keep the right and bottom edges of the rectangle inside the
        /// client area.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var pen = new Pen(Color.FromArgb(210, 210, 210), 1))
            {
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            }
        }

        /// <summary>
        /// Releasing the mouse capture and posting a caption click hands the drag to Windows, which
        /// then moves the window. Only the left button starts a move.
        /// </summary>
        private void OnFormDrag(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) { ReleaseCapture(); SendMessage(Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0); }
        }

        /// <summary>
        /// Creates the parts that stay for every step: accent strip, close button, logo, title,
        /// separator, step indicator, content panel and the three navigation buttons. Only
        /// pnlContent's children change later.
        /// </summary>
        private void BuildUI()
        {
            // Layout is suspended while all controls are created and positioned, then resumed once
            // at the end.
            SuspendLayout();
            Text = LanguageManager.T("Setup.Title");
            ClientSize = new Size(500, 520);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.White;
            ShowInTaskbar = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Icon = Resources.AppIcon;

            var accentBlue = Color.FromArgb(37, 99, 201);
            var dark = Color.FromArgb(50, 50, 50);
            // One font object is shared by the close, Back and Cancel buttons.
            var closeFont = new Font("Segoe UI", 9F);

            // Top accent
            topAccent = new PanelControl { Dock = DockStyle.Top, Size = new Size(500, 4), TabStop = false };
            topAccent.Appearance.BackColor = accentBlue;
            topAccent.Appearance.Options.UseBackColor = true;
            topAccent.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;

            // Close button
            var btnClose = new SimpleButton { Location = new Point(460, 8), Size = new Size(32, 28), Text = "✕", TabStop = false };
            btnClose.Appearance.BackColor = Color.White;
            btnClose.Appearance.ForeColor = Color.FromArgb(160, 160, 160);
            btnClose.Appearance.Font = closeFont;
            btnClose.Appearance.Options.UseBackColor = true;
            btnClose.Appearance.Options.UseForeColor = true;
            btnClose.Appearance.Options.UseFont = true;
            btnClose.AppearanceHovered.BackColor = Color.FromArgb(232, 17, 35);
            btnClose.AppearanceHovered.ForeColor = Color.White;
            btnClose.AppearanceHovered.Options.UseBackColor = true;
            btnClose.AppearanceHovered.Options.UseForeColor = true;
            btnClose.ButtonStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            // Closing through the cross gives the same Cancel result as the Cancel button, so
            // callers only have to test for OK.
            btnClose.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };

            // Logo
            pictureLogo = new PictureEdit
            {
                Location = new Point(130, 20),
                Size = new Size(240, 55),
                TabStop = false
            };
            pictureLogo.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            pictureLogo.Properties.SizeMode = DevExpress.XtraEditors.Controls.PictureSizeMode.Zoom;
            // The logo, title and empty form area all start a window drag, because the form has no
            // caption bar.
            pictureLogo.MouseDown += OnFormDrag;
            LoadLogo();

            // Title
            lblTitle = new LabelControl
            {
                Location = new Point(40, 82),
                Size = new Size(420, 22)
            };
            lblTitle.Appearance.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            lblTitle.Appearance.ForeColor = dark;
            lblTitle.Appearance.Options.UseFont = true;
            lblTitle.Appearance.Options.UseForeColor = true;
            lblTitle.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            lblTitle.AutoSizeMode = LabelAutoSizeMode.Vertical;
            lblTitle.MouseDown += OnFormDrag;

            // Separator
            separatorLine = new PanelControl { Location = new Point(40, 110), Size = new Size(420, 1), TabStop = false };
            separatorLine.Appearance.BackColor = Color.FromArgb(230, 230, 230);
            separatorLine.Appearance.Options.UseBackColor = true;
            separatorLine.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;

            // Step indicator
            lblStepIndicator = new LabelControl
            {
                Location = new Point(40, 118),
                Size = new Size(420, 16)
            };
            lblStepIndicator.Appearance.Font = new Font("Segoe UI", 8.25f);
            lblStepIndicator.Appearance.ForeColor = Color.FromArgb(150, 150, 150);
            lblStepIndicator.Appearance.Options.UseFont = true;
            lblStepIndicator.Appearance.Options.UseForeColor = true;
            lblStepIndicator.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            lblStepIndicator.AutoSizeMode = LabelAutoSizeMode.Vertical;

            // Content panel
            pnlContent = new Panel
            {
                Location = new Point(40, 140),
                Size = new Size(420, 300),
                BackColor = Color.White
            };

            // Buttons
            btnBack = new SimpleButton { Location = new Point(40, 458), Size = new Size(120, 40), Text = LanguageManager.T("Setup.Back") };
            btnBack.Appearance.Font = closeFont;
            btnBack.Appearance.Options.UseFont = true;
            btnBack.Click += (s, e) => NavigateBack();

            btnNext = new SimpleButton { Location = new Point(300, 458), Size = new Size(160, 40), Text = LanguageManager.T("Setup.Next") };
            btnNext.Appearance.BackColor = accentBlue;
            btnNext.Appearance.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            btnNext.Appearance.ForeColor = Color.White;
            btnNext.Appearance.Options.UseBackColor = true;
            btnNext.Appearance.Options.UseFont = true;
            btnNext.Appearance.Options.UseForeColor = true;
            btnNext.AppearanceHovered.BackColor = Color.FromArgb(30, 80, 170);
            btnNext.AppearanceHovered.ForeColor = Color.White;
            btnNext.AppearanceHovered.Options.UseBackColor = true;
            btnNext.AppearanceHovered.Options.UseForeColor = true;
            btnNext.Click += (s, e) => NavigateNext();

            btnCancel = new SimpleButton { Location = new Point(170, 458), Size = new Size(120, 40), Text = LanguageManager.T("Common.Cancel") };
            btnCancel.Appearance.BackColor = Color.White;
            btnCancel.Appearance.ForeColor = Color.FromArgb(140, 140, 140);
            btnCancel.Appearance.Font = closeFont;
            btnCancel.Appearance.Options.UseBackColor = true;
            btnCancel.Appearance.Options.UseForeColor = true;
            btnCancel.Appearance.Options.UseFont = true;
            btnCancel.ButtonStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            btnCancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };

            // The close button is added only here and not kept in a field; nothing else refers to
            // it.
            Controls.AddRange(new Control[]
            {
                topAccent, btnClose, pictureLogo, lblTitle,
                separatorLine, lblStepIndicator, pnlContent,
                btnBack, btnCancel, btnNext
            });

            MouseDown += OnFormDrag;

            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Loads the logo from a file beside the executable. If the file is missing or cannot be
        /// parsed, the exception is swallowed and the picture stays empty, so the wizard still
        /// opens.
        /// </summary>
        private void LoadLogo()
        {
            try
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "welrorex-logo.svg");
                if (File.Exists(path))
                {
                    // The whole file is read into memory first, so the file handle is released
                    // before the image is parsed.
                    using (var fs = new MemoryStream(File.ReadAllBytes(path)))
                    {
                        pictureLogo.EditValue = DevExpress.Utils.Svg.SvgImage.FromStream(fs);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The only entry point for changing pages. It records the index, rebuilds the panel and
        /// then updates the buttons and indicator. Returning to a page creates new, empty editors
        /// for it, and the username goes back to its default.
        /// </summary>
        private void ShowStep(int step)
        {
            _currentStep = step;
            // Clearing removes the previous page's controls from the panel, but the text box
            // fields still reference them.
            pnlContent.Controls.Clear();

            switch (step)
            {
                case 0: BuildWelcomeStep(); break;
                case 1: BuildCompanyStep(); break;
                case 2: BuildUserStep(); break;
            }

            // Back is hidden on the welcome page, so NavigateBack's lower-bound check only guards
            // against a direct call.
            btnBack.Visible = step > 0;
            btnBack.Text = LanguageManager.T("Setup.Back");
            // With TotalSteps = 3, indexes 0 and 1 show Next and index 2 shows Finish.
            btnNext.Text = step < TotalSteps - 1 ? LanguageManager.T("Setup.Next") : LanguageManager.T("Setup.Finish");
            // The format string gets a 1-based page number and the total, so index 1 gives the
            // arguments 2 and 3.
            lblStepIndicator.Text = string.Format(LanguageManager.T("Setup.StepIndicator"), step + 1, TotalSteps);
        }

        /// <summary>
        /// Informational page with no inputs; ValidateCurrentStep's default case lets it pass.
        /// </summary>
        private void BuildWelcomeStep()
        {
            lblTitle.Text = LanguageManager.T("Setup.WelcomeTitle");

            var lblInfo = MkLabel(LanguageManager.T("Setup.WelcomeMessage"), 0, 10, 420, 60, true);
            lblInfo.Appearance.Font = new Font("Segoe UI", 10F);
            lblInfo.Appearance.Options.UseFont = true;
            pnlContent.Controls.Add(lblInfo);

            var lblSteps = MkLabel(LanguageManager.T("Setup.WelcomeSteps"), 0, 80, 420, 160, true);
            lblSteps.Appearance.Font = new Font("Segoe UI", 9.5F);
            lblSteps.Appearance.ForeColor = Color.FromArgb(90, 90, 90);
            lblSteps.Appearance.Options.UseFont = true;
            lblSteps.Appearance.Options.UseForeColor = true;
            pnlContent.Controls.Add(lblSteps);
        }

        /// <summary>
        /// The company code box is 200 wide, and the name box takes the full 420 panel width.
        /// </summary>
        private void BuildCompanyStep()
        {
            lblTitle.Text = LanguageManager.T("Setup.CompanyTitle");

            // Each field uses a label at y + 3 and an editor at y + 22. After the 50-pixel hint,
            // rows are 60 pixels apart.
            int y = 10;
            var inputFont = new Font("Segoe UI", 11F);

            var lblHint = MkLabel(LanguageManager.T("Setup.CompanyInfo"), 0, y, 420, 40, true);
            lblHint.Appearance.Font = new Font("Segoe UI", 9F);
            lblHint.Appearance.ForeColor = Color.FromArgb(100, 100, 100);
            lblHint.Appearance.Options.UseFont = true;
            lblHint.Appearance.Options.UseForeColor = true;
            pnlContent.Controls.Add(lblHint);

            y += 50;
            pnlContent.Controls.Add(MkLabel(LanguageManager.T("Setup.CompanyCode"), 0, y + 3, 120, 18));
            txtCompanyCode = new TextEdit { Location = new Point(0, y + 22), Size = new Size(200, 28) };
            txtCompanyCode.Properties.Appearance.Font = inputFont;
            txtCompanyCode.Properties.Appearance.Options.UseFont = true;
            txtCompanyCode.Properties.MaxLength = 32;
            // Codes are upper-cased while typing; ApplySetup upper-cases again with the invariant
            // culture before saving.
            txtCompanyCode.Properties.CharacterCasing = CharacterCasing.Upper;
            pnlContent.Controls.Add(txtCompanyCode);

            y += 60;
            pnlContent.Controls.Add(MkLabel(LanguageManager.T("Setup.CompanyName"), 0, y + 3, 200, 18));
            txtCompanyName = new TextEdit { Location = new Point(0, y + 22), Size = new Size(420, 28) };
            txtCompanyName.Properties.Appearance.Font = inputFont;
            txtCompanyName.Properties.Appearance.Options.UseFont = true;
            txtCompanyName.Properties.MaxLength = 128;
            pnlContent.Controls.Add(txtCompanyName);
        }

        /// <summary>
        /// The fields follow the same 60-pixel pattern: y runs 10, 60, 120, 180 and 240. The
        /// confirm box then sits at 262 and ends at 290, inside the 300-pixel panel.
        /// </summary>
        private void BuildUserStep()
        {
            lblTitle.Text = LanguageManager.T("Setup.UserTitle");

            int y = 10;
            var inputFont = new Font("Segoe UI", 11F);

            var lblHint = MkLabel(LanguageManager.T("Setup.UserInfo"), 0, y, 420, 40, true);
            lblHint.Appearance.Font = new Font("Segoe UI", 9F);
            lblHint.Appearance.ForeColor = Color.FromArgb(100, 100, 100);
            lblHint.Appearance.Options.UseFont = true;
            lblHint.Appearance.Options.UseForeColor = true;
            pnlContent.Controls.Add(lblHint);

            y += 50;
            pnlContent.Controls.Add(MkLabel(LanguageManager.T("Form.Login.Username"), 0, y + 3, 200, 18));
            // Pre-filled with a default username, which the user can change.
            txtUsername = new TextEdit { Location = new Point(0, y + 22), Size = new Size(200, 28), Text = "admin" };
            txtUsername.Properties.Appearance.Font = inputFont;
            txtUsername.Properties.Appearance.Options.UseFont = true;
            txtUsername.Properties.MaxLength = 64;
            pnlContent.Controls.Add(txtUsername);

            y += 60;
            pnlContent.Controls.Add(MkLabel(LanguageManager.T("Setup.FullName"), 0, y + 3, 200, 18));
            txtFullName = new TextEdit { Location = new Point(0, y + 22), Size = new Size(420, 28) };
            txtFullName.Properties.Appearance.Font = inputFont;
            txtFullName.Properties.Appearance.Options.UseFont = true;
            txtFullName.Properties.MaxLength = 128;
            pnlContent.Controls.Add(txtFullName);

            y += 60;
            pnlContent.Controls.Add(MkLabel(LanguageManager.T("Form.Login.Password"), 0, y + 3, 200, 18));
            txtPassword = new TextEdit { Location = new Point(0, y + 22), Size = new Size(200, 28) };
            txtPassword.Properties.Appearance.Font = inputFont;
            txtPassword.Properties.Appearance.Options.UseFont = true;
            // Both password boxes mask their input. Their text is compared exactly and is not
            // trimmed.
            txtPassword.Properties.PasswordChar = '●';
            txtPassword.Properties.MaxLength = 256;
            pnlContent.Controls.Add(txtPassword);

            y += 60;
            pnlContent.Controls.Add(MkLabel(LanguageManager.T("Setup.PasswordConfirm"), 0, y + 3, 200, 18));
            txtPasswordConfirm = new TextEdit { Location = new Point(0, y + 22), Size = new Size(200, 28) };
            txtPasswordConfirm.Properties.Appearance.Font = inputFont;
            txtPasswordConfirm.Properties.Appearance.Options.UseFont = true;
            txtPasswordConfirm.Properties.PasswordChar = '●';
            txtPasswordConfirm.Properties.MaxLength = 256;
            pnlContent.Controls.Add(txtPasswordConfirm);
        }

        /// <summary>
        /// Moving back does not validate, so the user can leave a half-filled page.
        /// </summary>
        private void NavigateBack()
        {
            if (_currentStep > 0)
                ShowStep(_currentStep - 1);
        }

        /// <summary>
        /// Next on any page first validates it. Before the last page it only advances. On the last
        /// page it saves, and closes with OK only if ApplySetup reports success; on failure the
        /// wizard stays open on the same page.
        /// </summary>
        private void NavigateNext()
        {
            if (!ValidateCurrentStep())
                return;

            if (_currentStep < TotalSteps - 1)
            {
                ShowStep(_currentStep + 1);
            }
            else
            {
                if (ApplySetup())
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
        }

        /// <summary>
        /// Returns false after showing a warning and focusing the first bad field. Checks stop at
        /// the first failure. The null-conditional accesses cover editors whose page has never been
        /// built.
        /// </summary>
        private bool ValidateCurrentStep()
        {
            switch (_currentStep)
            {
                case 1:
                    // Whitespace-only input counts as empty, matching the Trim applied when the
                    // value is saved.
                    if (string.IsNullOrWhiteSpace(txtCompanyCode?.Text))
                    {
                        BravatixMessageBox.ShowWarning(LanguageManager.T("Setup.CompanyCodeRequired"));
                        txtCompanyCode?.Focus();
                        return false;
                    }
                    if (string.IsNullOrWhiteSpace(txtCompanyName?.Text))
                    {
                        BravatixMessageBox.ShowWarning(LanguageManager.T("Setup.CompanyNameRequired"));
                        txtCompanyName?.Focus();
                        return false;
                    }
                    return true;

                case 2:
                    if (string.IsNullOrWhiteSpace(txtUsername?.Text))
                    {
                        BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.UsernameRequired"));
                        txtUsername?.Focus();
                        return false;
                    }
                    if (string.IsNullOrWhiteSpace(txtPassword?.Text))
                    {
                        BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.PasswordRequired"));
                        txtPassword?.Focus();
                        return false;
                    }
                    // txtPassword is known to be non-null here, because the check above would have
                    // returned otherwise.
                    if (txtPassword.Text != txtPasswordConfirm?.Text)
                    {
                        BravatixMessageBox.ShowWarning(LanguageManager.T("Setup.PasswordMismatch"));
                        txtPasswordConfirm?.Focus();
                        return false;
                    }
                    return true;

                // Page 0 has no inputs, so it always passes.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Runs four statements on one connection inside one transaction and commits only after all
        /// of them succeed. Any exception skips Commit and is reported in an error box, returning
        /// false. Disposing the connection then discards the uncommitted work.
        /// </summary>
        private bool ApplySetup()
        {
            try
            {
                using (var conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    // Every command below is created with this transaction; a command on this
                    // connection without it would be rejected while the transaction is open.
                    var tx = conn.BeginTransaction();

                    // 1) Company record (UPDATE - existing first record)
                    using (var cmd = new SqlCommand(@"
UPDATE [dbo].[Bravatix_Companies]
SET [Code] = @code, [Name] = @name, [UpdateDate] = GETDATE()
WHERE [ID] = (SELECT TOP(1) [ID] FROM [dbo].[Bravatix_Companies] ORDER BY [ID]);", conn, tx))
                    {
                        // The UPDATE targets the row with the lowest ID. If the table has no rows,
                        // nothing is updated and no error is raised.
                        cmd.Parameters.AddWithValue("@code", txtCompanyCode.Text.Trim().ToUpperInvariant());
                        cmd.Parameters.AddWithValue("@name", txtCompanyName.Text.Trim());
                        cmd.ExecuteNonQuery();
                    }

                    // 2) Admin user — INSERT only if no user with this name exists
                    var username = txtUsername.Text.Trim();
                    var password = txtPassword.Text;
                    var fullName = txtFullName.Text.Trim();

                    // If the username already exists, no row is inserted, and that user's stored
                    // password and full name are left unchanged. The role assignment and setup
                    // flag below still run.
                    using (var cmd = new SqlCommand(@"
IF NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_Users] WHERE [Username] = @username)
    INSERT INTO [dbo].[Bravatix_Users]([Username],[Password],[FullName],[IsActive],[Language])
    VALUES(@username, @password, @fullname, 1, N'tr');", conn, tx))
                    {
                        cmd.Parameters.AddWithValue("@username", username);
                        // Only the helper's hash of the password is passed to the database, never
                        // the typed text.
                        cmd.Parameters.AddWithValue("@password", Core.Helpers.PasswordHelper.HashPassword(password));
                        // A blank full name is stored as NULL rather than an empty string.
                        cmd.Parameters.AddWithValue("@fullname", string.IsNullOrWhiteSpace(fullName) ? (object)DBNull.Value : fullName);
                        cmd.ExecuteNonQuery();
                    }

                    // 3) Assign Admin role
                    using (var cmd = new SqlCommand(@"
INSERT INTO [dbo].[Bravatix_UserRoles]([UserID],[RoleID])
SELECT u.ID, r.ID
FROM [dbo].[Bravatix_Users] u
CROSS JOIN [dbo].[Bravatix_Roles] r
WHERE u.Username = @username AND r.Name = N'Admin'
  AND NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_UserRoles] ur WHERE ur.UserID = u.ID AND ur.RoleID = r.ID);", conn, tx))
                    {
                        // Links the user to every role named Admin. The NOT EXISTS clause makes a
                        // rerun add no duplicate rows, and if no Admin role exists nothing is
                        // inserted.
                        cmd.Parameters.AddWithValue("@username", username);
                        cmd.ExecuteNonQuery();
                    }

                    // 4) SETUP_COMPLETED flag
                    using (var cmd = new SqlCommand(@"
IF NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_Parameters] WHERE [Code] = N'SETUP_COMPLETED')
    INSERT INTO [dbo].[Bravatix_Parameters]([Code],[Name],[Value],[DataType],[Group])
    VALUES(N'SETUP_COMPLETED', N'İlk Kurulum Tamamlandı', N'1', N'bool', N'System');
ELSE
    UPDATE [dbo].[Bravatix_Parameters] SET [Value] = N'1' WHERE [Code] = N'SETUP_COMPLETED';", conn, tx))
                    {
                        // Inserts the parameter if absent and otherwise sets its value to 1, so
                        // running setup again leaves a single row.
                        cmd.ExecuteNonQuery();
                    }

                    // Nothing written above is kept unless this line is reached.
                    tx.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                // The exception message is added below the localized error text; the form stays
                // open so the user can correct the input and retry.
                BravatixMessageBox.ShowError(LanguageManager.T("Setup.SaveError") + "\n\n" + ex.Message);
                return false;
            }
        }

        // --- Helpers ---
        private static LabelControl MkLabel(string text, int x, int y, int w, int h = 18, bool wordWrap = false)
        {
            // Fixed width with vertical auto-size, so wrapped text grows the label downward. The
            // height argument defaults to 18 for single-line captions.
            var lbl = new LabelControl { Text = text, Location = new Point(x, y), AutoSizeMode = LabelAutoSizeMode.Vertical, Size = new Size(w, h) };
            lbl.Appearance.Font = new Font("Segoe UI", 9F);
            lbl.Appearance.ForeColor = Color.FromArgb(80, 80, 80);
            lbl.Appearance.Options.UseFont = true;
            lbl.Appearance.Options.UseForeColor = true;
            if (wordWrap)
            {
                lbl.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
                lbl.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            }
            return lbl;
        }

        /// <summary>
        /// Opens its own connection, separate from the form's instance state, and counts the users.
        /// It returns true only when the count is zero.
        /// </summary>
        public static bool IsFirstRun(string connectionString)
        {
            try
            {
                using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand("SELECT COUNT(*) FROM [dbo].[Bravatix_Users]", conn))
                    {
                        // Any existing user, whoever created it, counts as setup already done.
                        if (Convert.ToInt32(cmd.ExecuteScalar()) > 0)
                            return false;
                    }
                    return true;
                }
            }
            catch
            {
                // If the connection or query fails, the result is false, so a failure here never
                // opens the wizard.
                return false;
            }
        }
    }
}
