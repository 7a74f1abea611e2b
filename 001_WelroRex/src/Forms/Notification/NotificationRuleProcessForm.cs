/*
 * Builds and runs a dialog for adding or editing one notification rule, laid out with a DevExpress
 * LayoutControl. The constructor builds every editor, fills the type list from the
 * NotificationType enum and fills the user list from active user accounts. Changing the type shows
 * or hides the threshold and days fields and sets a hint text. On Load, a positive RecordId pulls
 * the stored rule into the editors. SaveRecord validates the name, then updates that rule or
 * inserts a new one in a short-lived SuiteDbContext.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using System;
using System.Data.Entity;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex.Forms.Notification
{
    /// <summary>
    /// Bildirim Kuralı Ekleme/Düzenleme Formu.
    /// NotificationType'a göre alanlar dinamik olarak gösterilir/gizlenir.
    /// Ana bileşen: DevExpress LayoutControl
    /// </summary>
    public class NotificationRuleProcessForm : BaseProcessForm
    {
        #region Override

        /// <summary>
        /// ApplyLocalization replaces this default with the localized title.
        /// </summary>
        public override string FormTitle { get; set; } = "Bildirim Kuralı";

        #endregion

        #region Değişkenler

        // Form 1: Bildirim Kuralı
        private TextEdit txtRuleName;
        /// <summary>
        /// Item positions follow Enum.GetValues order, so the selected index doubles as a position
        /// into the enum's value list.
        /// </summary>
        private ComboBoxEdit cmbNotificationType;

        // Form 2: Parametreler
        private SpinEdit spThresholdValue;
        /// <summary>
        /// Visible only for AccountBalanceWarning.
        /// </summary>
        private SpinEdit spDaysBefore;
        /// <summary>
        /// Integer minutes, 1 to 1440, so the interval can range from one minute to one day.
        /// </summary>
        private SpinEdit spCheckInterval;

        // Form 3: Durum
        private ToggleSwitch toggleActive;

        // Form 4: Açıklama
        private MemoEdit txtDescription;

        // Form 5: Hedef Atama
        private ComboBoxEdit cmbTargetUser;
        private TextEdit txtTargetRole;

        private LayoutControl layoutControl;

        // Dinamik form göstergeleri
        private LabelControl lblTypeHint;
        /// <summary>
        /// The threshold and days layout items are kept as fields so UpdateFieldVisibility can
        /// switch them between Always and Never.
        /// </summary>
        private LayoutControlItem liThreshold;
        private LayoutControlItem liDays;
        /// <summary>
        /// Holds the hint label; its caption is hidden in BuildUI so the hint spans the row.
        /// </summary>
        private LayoutControlItem liHint;

        #endregion

        #region Yapıcı Metot

        public NotificationRuleProcessForm()
        {
            // Everything is built in code, so the editors exist before Load copies record data
            // into them.
            BuildUI();
        }

        #endregion

        #region UI Oluşturma

        private void BuildUI()
        {
            this.Size = new Size(520, 520);
            this.MinimumSize = new Size(480, 480);
            this.StartPosition = FormStartPosition.CenterParent;

            layoutControl = new LayoutControl { Dock = DockStyle.Fill };

            // ===== Form 1: Bildirim Kuralı =====
            txtRuleName = new TextEdit();
            cmbNotificationType = new ComboBoxEdit();
            // HideTextEditor makes this a pick-only list, so SelectedIndex always comes from the
            // list, or is -1 when nothing is selected.
            cmbNotificationType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;

            // NotificationType enum değerlerini sırasıyla ekle
            foreach (NotificationType type in Enum.GetValues(typeof(NotificationType)))
            {
                // Each display name is added in the enum's value order, which
                // GetSelectedNotificationType depends on to turn an index back into a type.
                cmbNotificationType.Properties.Items.Add(NotificationRuleListForm.GetNotificationTypeName(type));
            }
            // Set before the handler is attached, so no event fires here; UpdateFieldVisibility is
            // called explicitly at the end of BuildUI instead.
            cmbNotificationType.SelectedIndex = 0;
            cmbNotificationType.SelectedIndexChanged += (s, e) => UpdateFieldVisibility();

            // ===== Form 2: Parametreler =====
            spThresholdValue = new SpinEdit();
            // N2 shows two decimals; no MinValue is set, so only the upper bound of 999999999 is
            // enforced.
            spThresholdValue.Properties.EditMask = "N2";
            spThresholdValue.Properties.MaxValue = 999999999;

            spDaysBefore = new SpinEdit();
            spDaysBefore.Properties.MaxValue = 365;
            spDaysBefore.Properties.MinValue = 0;
            // IsFloatValue false keeps the value whole, so Convert.ToInt32 in SaveRecord receives
            // an integer.
            spDaysBefore.Properties.IsFloatValue = false;

            spCheckInterval = new SpinEdit();
            spCheckInterval.Properties.MaxValue = 1440;
            spCheckInterval.Properties.MinValue = 1;
            spCheckInterval.Properties.IsFloatValue = false;
            // New rules default to a 30-minute check interval.
            spCheckInterval.EditValue = 30;

            // ===== Form 3: Durum =====
            toggleActive = new ToggleSwitch();
            // New rules start active.
            toggleActive.IsOn = true;

            // ===== Form 4: Açıklama =====
            txtDescription = new MemoEdit();
            txtDescription.Properties.MaxLength = 500;

            // ===== Form 5: Hedef Atama =====
            cmbTargetUser = new ComboBoxEdit();
            // Standard style lets the user type a login that is not in the list, which also
            // matters when LoadUsers leaves the list empty.
            cmbTargetUser.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;

            txtTargetRole = new TextEdit();

            // Kullanıcıları yükle
            LoadUsers();

            // Tip ipucu etiketi
            lblTypeHint = new LabelControl();
            lblTypeHint.AutoSizeMode = LabelAutoSizeMode.Vertical;
            lblTypeHint.Appearance.ForeColor = Color.Gray;
            // Keeps the label's font family but switches it to 8.5 pt italic.
            lblTypeHint.Appearance.Font = new Font(lblTypeHint.Font.FontFamily, 8.5f, FontStyle.Italic);

            // ===== Layout'a ekle =====
            layoutControl.AddItem(LanguageManager.T("Notification.ColRuleName"), txtRuleName);
            layoutControl.AddItem(LanguageManager.T("Notification.ColType"), cmbNotificationType);
            liHint = layoutControl.AddItem("", lblTypeHint);
            liHint.TextVisible = false;
            liThreshold = layoutControl.AddItem(LanguageManager.T("Notification.ColThreshold"), spThresholdValue);
            liDays = layoutControl.AddItem(LanguageManager.T("Notification.ColDaysBefore"), spDaysBefore);
            layoutControl.AddItem(LanguageManager.T("Notification.ColInterval"), spCheckInterval);
            layoutControl.AddItem(LanguageManager.T("Common.Status"), toggleActive);
            layoutControl.AddItem(LanguageManager.T("Notification.ColTargetUser"), cmbTargetUser);
            layoutControl.AddItem(LanguageManager.T("Notification.ColTargetRole"), txtTargetRole);

            // The description item gets a custom minimum height of 80 pixels so the memo is not
            // squeezed to one line.
            var liDesc = layoutControl.AddItem(LanguageManager.T("Common.Description"), txtDescription);
            liDesc.SizeConstraintsType = SizeConstraintsType.Custom;
            liDesc.MinSize = new Size(0, 80);

            // Layout'u forma ekle
            this.Controls.Add(layoutControl);
            // Bringing the fill-docked control to the front makes WinForms dock it last, so it
            // takes only the space left by other docked controls.
            layoutControl.BringToFront();

            // Form yüklendiğinde kayıt düzenleme verisini hazırla
            this.Load += NotificationRuleProcessForm_Load;

            // İlk görünüm güncelle
            UpdateFieldVisibility();
        }

        /// <summary>
        /// Kullanıcıları (UserAccount) ComboBoxEdit'e yükler.
        /// </summary>
        private void LoadUsers()
        {
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Sorted by FullName but shows Username, so the list order may not look
                    // alphabetical by the visible text.
                    var users = context.userAccounts
                        .Where(u => u.IsActive)
                        .OrderBy(u => u.FullName)
                        .Select(u => u.Username)
                        .ToList();

                    foreach (var user in users)
                    {
                        cmbTargetUser.Properties.Items.Add(user);
                    }
                }
            }
            catch
            {
                // Kullanıcı listesi yüklenemezse sessizce devam et
            }
        }

        /// <summary>
        /// NotificationType seçimine göre alanların görünürlüğünü günceller.
        /// </summary>
        private void UpdateFieldVisibility()
        {
            // Works on the current combo index even during BuildUI, which is why the layout-item
            // and label references below are null-checked.
            var selectedType = GetSelectedNotificationType();

            // Eşik değeri: yalnızca TotalBalance için gösterilir
            var showThreshold = selectedType == NotificationType.AccountBalanceWarning;

            // Gün önce: Cheque, Invoice, Order için gösterilir
            var showDays = selectedType == NotificationType.ChequeMaturity
                        || selectedType == NotificationType.InvoiceDueDate
                        || selectedType == NotificationType.OrderDeliveryDate;

            // Hidden fields keep their values, and SaveRecord still writes them.
            if (liThreshold != null)
                liThreshold.Visibility = showThreshold
                    ? DevExpress.XtraLayout.Utils.LayoutVisibility.Always
                    : DevExpress.XtraLayout.Utils.LayoutVisibility.Never;

            if (liDays != null)
                liDays.Visibility = showDays
                    ? DevExpress.XtraLayout.Utils.LayoutVisibility.Always
                    : DevExpress.XtraLayout.Utils.LayoutVisibility.Never;

            // Hint metni güncelle
            if (lblTypeHint != null)
            {
                // For example, choosing ChequeMaturity shows the days field, hides the threshold
                // field and sets the cheque hint; any other enum value without a case clears the
                // hint.
                switch (selectedType)
                {
                    case NotificationType.StockMinLevel:
                        lblTypeHint.Text = LanguageManager.T("Notification.HintStockMin");
                        break;
                    case NotificationType.ChequeMaturity:
                        lblTypeHint.Text = LanguageManager.T("Notification.HintCheque");
                        break;
                    case NotificationType.AccountBalanceWarning:
                        lblTypeHint.Text = LanguageManager.T("Notification.HintBalance");
                        break;
                    case NotificationType.InvoiceDueDate:
                        lblTypeHint.Text = LanguageManager.T("Notification.HintInvoice");
                        break;
                    case NotificationType.OrderDeliveryDate:
                        lblTypeHint.Text = LanguageManager.T("Notification.HintOrder");
                        break;
                    default:
                        lblTypeHint.Text = "";
                        break;
                }
            }
        }

        /// <summary>
        /// ComboBox'tan seçili NotificationType'ı döndürür.
        /// </summary>
        private NotificationType GetSelectedNotificationType()
        {
            // Enum.GetValues returns values sorted by their numeric value, matching the order used
            // in BuildUI.
            var types = Enum.GetValues(typeof(NotificationType));
            // An index of -1 (nothing selected) or one past the list falls back to StockMinLevel.
            if (cmbNotificationType.SelectedIndex >= 0 && cmbNotificationType.SelectedIndex < types.Length)
            {
                return (NotificationType)types.GetValue(cmbNotificationType.SelectedIndex);
            }
            return NotificationType.StockMinLevel;
        }

        #endregion

        #region Veri Yükleme

        private void NotificationRuleProcessForm_Load(object sender, EventArgs e)
        {
            // A RecordId of zero or less means a new rule, so the BuildUI defaults stay in place.
            if (RecordId > 0)
            {
                try
                {
                    using (var context = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        // Find looks up the rule by primary key.
                        var record = context.notificationRules.Find(RecordId);
                        if (record == null)
                        {
                            ShowError(LanguageManager.T("Common.RecordNotFound"));
                            // Closing here means the dialog never shows for a rule that no longer
                            // exists.
                            this.Close();
                            return;
                        }

                        txtRuleName.Text = record.RuleName;
                        // The numeric enum value is used as the combo index, so the round trip
                        // with GetSelectedNotificationType matches only when the enum values run
                        // 0, 1, 2 and so on.
                        cmbNotificationType.SelectedIndex = (int)record.NotificationType;
                        // Null threshold and days show as 0; saving will then store 0 rather than
                        // null.
                        spThresholdValue.EditValue = record.ThresholdValue ?? 0;
                        spDaysBefore.EditValue = record.DaysBefore ?? 0;
                        spCheckInterval.EditValue = record.CheckIntervalMinutes;
                        toggleActive.IsOn = record.IsActive;
                        txtDescription.Text = record.Description;
                        // A login not in the loaded user list can still be shown because the combo
                        // allows free text.
                        cmbTargetUser.Text = record.TargetUserLogin ?? "";
                        txtTargetRole.Text = record.TargetRoleName ?? "";
                    }

                    // Needed when the index stays at 0: SelectedIndexChanged then does not fire,
                    // and the fields would keep their previous visibility.
                    UpdateFieldVisibility();
                }
                catch (Exception ex)
                {
                    // On a load error the form stays open with whatever values were set before the
                    // failure.
                    ShowError($"{LanguageManager.T("Common.ErrorLoadingData")} {ex.Message}");
                }
            }
        }

        #endregion

        #region Kaydetme

        /// <summary>
        /// Returns false to keep the dialog open after a validation or lookup failure; exceptions
        /// from SaveChanges are not caught here.
        /// </summary>
        protected override bool SaveRecord()
        {
            // Doğrulama
            if (string.IsNullOrWhiteSpace(txtRuleName.Text))
            {
                ShowWarning(LanguageManager.T("Notification.RuleNameRequired"));
                txtRuleName.Focus();
                return false;
            }

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                NotificationRule entity;

                // Edit mode loads and updates the tracked entity; otherwise a new entity is added
                // first and filled below, so one SaveChanges either updates or inserts.
                if (RecordId > 0)
                {
                    entity = context.notificationRules.Find(RecordId);
                    if (entity == null)
                    {
                        ShowError(LanguageManager.T("Common.RecordNotFound"));
                        return false;
                    }
                }
                else
                {
                    entity = new NotificationRule();
                    context.notificationRules.Add(entity);
                }

                entity.RuleName = txtRuleName.Text.Trim();
                entity.NotificationType = GetSelectedNotificationType();
                // Convert.ToDecimal and ToInt32 turn a null EditValue into 0.
                entity.ThresholdValue = Convert.ToDecimal(spThresholdValue.EditValue);
                entity.DaysBefore = Convert.ToInt32(spDaysBefore.EditValue);
                entity.CheckIntervalMinutes = Convert.ToInt32(spCheckInterval.EditValue);
                entity.IsActive = toggleActive.IsOn;
                entity.Description = txtDescription.Text?.Trim();
                // Blank or whitespace-only target values are stored as null, which Load shows
                // again as an empty string.
                entity.TargetUserLogin = string.IsNullOrWhiteSpace(cmbTargetUser.Text) ? null : cmbTargetUser.Text.Trim();
                entity.TargetRoleName = string.IsNullOrWhiteSpace(txtTargetRole.Text) ? null : txtTargetRole.Text.Trim();

                context.SaveChanges();
            }

            return true;
        }

        #endregion

        #region Dil Yönetimi

        protected override void ApplyLocalization()
        {
            FormTitle = LanguageManager.T("Notification.RuleProcessTitle");
            // The window caption is set from the localized title so the two stay in step.
            this.Text = FormTitle;
        }

        #endregion
    }
}
