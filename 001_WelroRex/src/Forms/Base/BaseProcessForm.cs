/*
 * Base dialog for editing or viewing one record. It supplies the bottom button bar, keyboard
 * shortcuts, permission-driven read-only mode, unsaved-change prompts and an optional
 * approve/reject step, while subclasses plug in LoadData, ValidateForm, SaveRecord and the other
 * virtual hooks. On Load it checks the active profile's Insert or Update right, builds the
 * localized title and loads data, then defers hooking change events so that loading never sets
 * IsDirty. Saving runs ValidateForm then SaveRecord; on success it clears IsDirty and closes with
 * DialogResult.OK, while cancel and user closes ask for confirmation when IsDirty is set.
 * Shortcuts find buttons by name and click them through reflection, and SaveHandlerWasCalled tells
 * whether a save handler actually ran. The approval controls stay hidden until LoadApprovalStatus
 * is called, which the base does only after processing a decision.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Business.Services;
using System;
using System.Data.Entity;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace WelroRex.Forms.Base;

/// <summary>
/// Tüm entity formları için temel form sınıfı
/// Ortak fonksiyonellik: kaydet/iptal, form modları, doğrulama
/// </summary>
public partial class BaseProcessForm : DevExpress.XtraEditors.XtraForm
{
    /// <summary>
    /// Kayıt ID'si (yeni kayıt için 0)
    /// </summary>
    public int RecordId { get; set; } = 0;

    /// <summary>
    /// Yeni kayıt mı?
    /// </summary>
    public bool IsNewRecord => RecordId == 0;

    /// <summary>
    /// Form başlığı (alt sınıflarda belirlenir)
    /// </summary>
    public virtual string FormTitle { get; set; } = "Kayıt İşlemleri";

    /// <summary>
    /// Yeni kayıt mı formları için?
    /// RecordId == 0 ile eşdeğerdir.
    /// </summary>
    public virtual bool IsNewForm => IsNewRecord;

    /// <summary>
    /// Kaydedilmemiş değişiklik var mı?
    /// </summary>
    protected bool IsDirty { get; set; }

    /// <summary>
    /// Veri yalnızca görüntüleme modunda mı?
    /// </summary>
    public virtual bool IsReadOnly { get; set; } = false;

    /// <summary>
    /// Form için gerekli modül izni (alt sınıflarda override edilir)
    /// </summary>
    protected virtual AppPermission? FormModule => null;

    /// <summary>
    /// Form için yardım anahtarı (alt sınıflarda override edilir)
    /// </summary>
    protected virtual string? FormHelpKey => null;

    /// <summary>
    /// "Kaydet" butonu tetiklendiğinde flag'i işaretler.
    /// </summary>
    protected void NotifySaveHandlerCalled()
    {
        // Lets an override of btnSave_Click that does not call the base handler still set the
        // flag. Without it, TryInvokeNamedButtonClick would find the flag still false after
        // PerformClick and run btnSave_Click a second time through reflection.
        SaveHandlerWasCalled = true;
    }

    /// <summary>
    /// Bekleyen onay talebinin ID'si
    /// </summary>
    private int? _pendingApprovalRequestId;

    /// <summary>
    /// Onaylanabilir doküman tipi (alt sınıflarda override edilir)
    /// </summary>
    protected virtual ApprovalDocumentType? ApprovalDocType => null;

    /// <summary>
    /// Onaylanabilir doküman ID'si (alt sınıflarda override edilir)
    /// </summary>
    protected virtual int ApprovalDocumentId => 0;

    /// <summary>
    /// Dirty tracking'in aktif olup olmadığı
    /// </summary>
    private bool _dirtyTrackingEnabled = false;

    /// <summary>
    /// PerformClick sonrasında kaydet handler'ının gerçekten çağrılıp
    /// çağrılmadığını ayırt etmek için kullanılır.
    /// </summary>
    protected bool SaveHandlerWasCalled;

    public BaseProcessForm()
    {
        // The designer layout is built first so panelBottom and the buttons exist before
        // InitializeBaseForm adjusts the window and wires the Load and KeyDown handlers.
        InitializeComponent();
        InitializeBaseForm();
    }

    public BaseProcessForm(int recordId) : this()
    {
        // RecordId is assigned only after the parameterless constructor finishes, so IsNewRecord
        // is still true during InitializeBaseForm. Mode-dependent work therefore belongs in Load,
        // where the title and the permission check read it. Passing 0 gives a new-record form.
        RecordId = recordId;
    }

    /// <summary>
    /// Form başlatma işlemleri
    /// </summary>
    protected virtual void InitializeBaseForm()
    {
        // Standart form ayarları
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.Sizable;
        MaximizeBox = true;
        MinimizeBox = false;
        ShowInTaskbar = false;
        // Size is the outer window size and replaces the designer's 1078x600 client size; a
        // subclass constructor body runs later and can set its own.
        Size = new Size(800, 600);

        // Klavye kısayolları
        KeyPreview = true;
        // Load is subscribed rather than overridden, so BaseProcessForm_Load runs inside
        // base.OnLoad in the OnLoad override below, before EnsureBottomPanel.
        Load += BaseProcessForm_Load;
        KeyDown += BaseProcessForm_KeyDown;
    }

    /// <summary>
    /// Alt sınıflarda override edilmeli - Veri yükleme
    /// </summary>
    protected virtual void LoadData()
    {
    }

    /// <summary>
    /// Alt sınıflarda override edilmeli - Form doğrulama
    /// </summary>
    protected virtual bool ValidateForm()
    {
        // The default accepts everything. An override returning false stops btnSave_Click before
        // SaveRecord, and the base shows no message.
        return true;
    }

    /// <summary>
    /// Alt sınıflarda override edilmeli - Kaydet işlemi
    /// </summary>
    protected virtual bool SaveRecord()
    {
        // Returning false leaves the form open and IsDirty unchanged; only true triggers the
        // success message, DialogResult.OK and Close. With this default a form that does not
        // override it never closes by saving.
        return false;
    }

    /// <summary>
    /// Alt sınıflarda override edilmeli - Form temizleme
    /// </summary>
    protected virtual void ClearForm()
    {
    }

    /// <summary>
    /// Alt sınıflarda override edilmeli - Sadece okunabilir mod
    /// </summary>
    protected virtual void SetReadOnlyMode()
    {
    }

    private void BaseProcessForm_Load(object sender, EventArgs e)
    {
        // --- Yetki Kontrolü ---
        if (FormModule.HasValue && MainForm.ActiveProfile != null)
        {
            // A new record needs Insert rights and an existing one Update rights; lacking the
            // right switches to read-only instead of refusing to open. No check runs when the form
            // declares no module or no profile is active, and then IsReadOnly keeps whatever the
            // caller set.
            PermissionAction requiredAction = IsNewForm ? PermissionAction.Insert : PermissionAction.Update;
            if (!MainForm.ActiveProfile.HasPermission(FormModule.Value, requiredAction))
            {
                IsReadOnly = true;
            }
        }

        // A blank FormTitle falls back to a localized default. For example, FormTitle "Stok" on a
        // new record yields "Stok - " followed by the NewSuffix text.
        string title = string.IsNullOrWhiteSpace(FormTitle) ? LanguageManager.T("BaseProcess.FormTitle") : FormTitle;
        title += IsNewForm ? " - " + LanguageManager.T("BaseProcess.NewSuffix") : " - " + LanguageManager.T("BaseProcess.EditSuffix");
        this.Text = title;

        // Help is shown only when the form supplies a help key; the F1 shortcut applies the same
        // test.
        if (btnHelp != null)
            btnHelp.Visible = !string.IsNullOrWhiteSpace(FormHelpKey);

        // Base button captions are set before the subclass ApplyLocalization, so an override can
        // still replace them, and both run before LoadData.
        ApplyBaseProcessLocalization();
        ApplyLocalization();
        LoadData();

        // dirty tracking'i veri yüklemesinden sonra başlat (yükleme sırasında dirty kaydetmeyi önle)
        this.BeginInvoke(new System.Action(() =>
        {
            // Runs when the queued call is processed, after SetReadOnlyMode below and the rest of
            // the Load sequence, so values set by those steps also stay unmarked. Only controls
            // that exist at this moment get hooked.
            HookDirtyTracking(this);
            _dirtyTrackingEnabled = true;
        }));

        // Read-only mode is applied after LoadData so the subclass hook sees loaded controls. It
        // was decided earlier, either by the permission check or by the caller.
        if (IsReadOnly)
        {
            SetReadOnlyMode();
        }

    }

    private void ApplyBaseProcessLocalization()
    {
        if (btnSave != null) btnSave.Text = LanguageManager.T("Common.Save");
        if (btnCancel != null) btnCancel.Text = LanguageManager.T("Common.Cancel");
        if (btnClose != null) btnClose.Text = LanguageManager.T("Common.Close");
    }

    protected virtual void ApplyLocalization()
    {
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        // Runs after base.OnLoad has raised Load, so controls that subclass Load handlers add are
        // included when reordering.
        EnsureBottomPanel();
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        // Layout passes also reorder, because controls can be added after Load.
        EnsureBottomPanel();
    }

    /// <summary>
    /// Re-entrancy guard: SendToBack raises a layout pass, which calls OnLayout and would otherwise
    /// re-enter EnsureBottomPanel.
    /// </summary>
    private bool _ensuringBottomPanel;

    private void EnsureBottomPanel()
    {
        if (_ensuringBottomPanel)
            return;

        if (panelBottom == null)
            return;

        // In WinForms docking the control at the highest index docks first. Keeping panelBottom
        // last therefore lets it claim the bottom edge before any Fill-docked content added by
        // subclasses. When it is already last nothing is done, which also ends the layout loop.
        if (Controls.IndexOf(panelBottom) == Controls.Count - 1)
            return; // zaten en altta

        _ensuringBottomPanel = true;
        try
        {
            panelBottom.SendToBack();
        }
        finally
        {
            _ensuringBottomPanel = false;
        }
    }

    /// <summary>
    /// The tests are checked in order, so Ctrl+S matches before the plain-key branches. Save
    /// shortcuts are ignored in read-only mode, while Escape always goes through btnCancel_Click,
    /// which skips the unsaved-changes prompt when read-only. Handled keys are suppressed so the
    /// focused editor never receives them.
    /// </summary>
    private void BaseProcessForm_KeyDown(object sender, KeyEventArgs e)
    {
        // Ctrl+S = Kaydet
        if (e.Control && e.KeyCode == Keys.S && !IsReadOnly)
        {
            // Clicking the real button keeps any handler a subclass attached to it. The base
            // handler runs directly only when no control named btnSave could be clicked.
            if (!TryInvokeNamedButtonClick("btnSave"))
            {
                InvokeFallbackSave();
            }
            e.Handled = true;
            e.SuppressKeyPress = true;
        }
        // F2 = Kaydet (alternatif)
        else if (e.KeyCode == Keys.F2 && !IsReadOnly)
        {
            if (!TryInvokeNamedButtonClick("btnSave"))
            {
                InvokeFallbackSave();
            }
            e.Handled = true;
            e.SuppressKeyPress = true;
        }
        // F1 = Yardım
        else if (e.KeyCode == Keys.F1)
        {
            // F1 is left unhandled when there is no help key, so it still reaches the focused
            // control.
            if (!string.IsNullOrWhiteSpace(FormHelpKey))
            {
                btnHelp_Click(this, EventArgs.Empty);
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }
        // ESC = İptal
        else if (e.KeyCode == Keys.Escape)
        {
            btnCancel_Click(this, EventArgs.Empty);
            e.Handled = true;
            e.SuppressKeyPress = true;
        }
        // Ctrl+N = Yeni kayıt
        else if (e.Control && e.KeyCode == Keys.N)
        {
            // Either name for the new-record button is accepted. If neither exists,
            // InvokeFallbackNew looks for a btnNew_Click method or resets the form itself.
            if (!TryInvokeNamedButtonClick("btnNew") && !TryInvokeNamedButtonClick("btnYeni"))
            {
                InvokeFallbackNew();
            }
            e.Handled = true;
            e.SuppressKeyPress = true;
        }
    }

    /// <summary>
    /// btnSave_Click'i doğrudan çağırır; hata oluşursa false döner.
    /// </summary>
    protected bool InvokeFallbackSave()
    {
        // True means btnSave_Click returned without throwing, not that a save happened. Failed
        // validation, a false SaveRecord and errors caught inside btnSave_Click all still return
        // true. An exception from ValidateForm, which runs outside that handler's try block, gives
        // false.
        try
        {
            btnSave_Click(this, EventArgs.Empty);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Formun btnNew_Click isminde bir handler'ı varsa onu çağırır,
    /// yoksa formu temizleyip RecordId'yi ve başlığını sıfırlar.
    /// </summary>
    private void InvokeFallbackNew()
    {
        // Any exception, including one from ClearForm, is swallowed, so Ctrl+N then does nothing
        // visible.
        try
        {
            // The handler is looked up on the runtime type, including non-public methods, so a
            // subclass can provide btnNew_Click without having a button named btnNew.
            MethodInfo? btnNewMethod = this.GetType().GetMethod("btnNew_Click", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (btnNewMethod != null)
            {
                btnNewMethod.Invoke(this, new object[] { this, EventArgs.Empty });
                return;
            }

            // Without such a method the form is reset to new-record mode: the subclass ClearForm
            // empties the controls, RecordId 0 makes IsNewForm true, and the title is rebuilt with
            // the new-record suffix.
            ClearForm();
            RecordId = 0;
            string title = string.IsNullOrWhiteSpace(FormTitle) ? LanguageManager.T("BaseProcess.FormTitle") : FormTitle;
            this.Text = title + " - " + LanguageManager.T("BaseProcess.NewSuffix");
        }
        catch
        {
        }
    }

    /// <summary>
    /// Returns true when a click reached the named control or, for btnSave, when btnSave_Click ran
    /// in its place. Any exception is swallowed and reported as false, so the caller can try its
    /// own fallback.
    /// </summary>
    protected bool TryInvokeNamedButtonClick(string name)
    {
        try
        {
            Control? btn = FindControlRecursive(this, name);
            if (btn == null) return false;

            bool isSaveButton = string.Equals(name, "btnSave", StringComparison.OrdinalIgnoreCase);

            // PerformClick is found by reflection, so any control type exposing such a method
            // works, not only standard buttons.
            MethodInfo? method = btn.GetType().GetMethod(
                "PerformClick",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            if (method != null)
            {
                // The flag is cleared first so that afterwards it shows whether this particular
                // click reached btnSave_Click or NotifySaveHandlerCalled. A button whose Click is
                // not wired to the save handler leaves it false.
                SaveHandlerWasCalled = false;
                method.Invoke(btn, null);

                // In that case the base save handler runs directly so Ctrl+S still saves. If the
                // handler cannot be found, false lets the key handler call InvokeFallbackSave.
                if (isSaveButton && !SaveHandlerWasCalled)
                {
                    MethodInfo? fallbackSave = this.GetType().GetMethod(
                        "btnSave_Click",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                    if (fallbackSave != null)
                    {
                        fallbackSave.Invoke(this, new object[] { this, EventArgs.Empty });
                        return true;
                    }

                    return false;
                }

                return true;
            }

            // PerformClick metodu olmayan butonlar için doğrudan IButtonControl üzerinden dene
            if (btn is IButtonControl ibc)
            {
                // Used when no PerformClick method was found; success is assumed once the call
                // returns.
                ibc.PerformClick();
                return true;
            }

            MethodInfo? handler = this.GetType().GetMethod(
                    "btnSave_Click",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            // Last resort for save only: a matching control that cannot be clicked still gets the
            // base save handler. Any other name returns false.
            if (isSaveButton && handler != null)
            {
                handler.Invoke(this, new object[] { this, EventArgs.Empty });
                return true;
            }
        }
        catch
        {
        }

        return false;
    }

    /// <summary>
    /// Depth-first, case-insensitive search that tests the parent itself first and returns the
    /// first match. With duplicate names, the control earliest in Controls order wins.
    /// </summary>
    private Control? FindControlRecursive(Control parent, string name)
    {
        if (parent == null) return null;
        if (string.Equals(parent.Name, name, StringComparison.OrdinalIgnoreCase)) return parent;
        foreach (Control ctrl in parent.Controls)
        {
            var found = FindControlRecursive(ctrl, name);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// Kaydet düğmesi tıklama
    /// </summary>
    protected virtual void btnSave_Click(object sender, EventArgs e)
    {
        // Set before validation so a shortcut click counts as handled even when validation fails;
        // otherwise TryInvokeNamedButtonClick would run the save again.
        SaveHandlerWasCalled = true;
        // Doğrulama
        if (!ValidateForm())
            return;

        // Captured before SaveRecord because SaveRecord may assign RecordId, which would flip
        // IsNewForm before the message is chosen.
        bool wasNew = IsNewForm;
        try
        {
            if (SaveRecord())
            {
                ResetDirty();
                ShowInfo(wasNew ? LanguageManager.T("BaseProcess.SaveSuccess") : LanguageManager.T("BaseProcess.UpdateSuccess"));
                // DialogResult is set before Close so OnFormClosing treats this as a decided
                // close; IsDirty is already cleared above.
                DialogResult = DialogResult.OK;
                Close();
            }
        }
        catch (WelroRex.Core.Exceptions.TrialLimitExceededException lex)
        {
            string msgTpl = LanguageManager.T("License.TrialLimitReached");
            // The localized template receives the entity name as argument 0 and the limit as
            // argument 1.
            string limitMsg = string.Format(msgTpl, lex.EntityName, lex.Limit);
            ShowWarning(limitMsg);
        }
        catch (Exception ex)
        {
            // Any other failure keeps the form open with its data and IsDirty intact, and appends
            // the exception message to the localized prefix.
            ShowError(LanguageManager.T("BaseProcess.SaveError") + " " + ex.Message);
        }
    }

    /// <summary>
    /// İptal düğmesi tıklama
    /// </summary>
    protected virtual void btnCancel_Click(object sender, EventArgs e)
    {
        // There is no prompt in read-only mode or when nothing has changed since tracking began.
        if (IsDirty && !IsReadOnly)
        {
            if (!ShowConfirmation(LanguageManager.T("BaseProcess.UnsavedChangesConfirm")))
                return;
        }

        // With DialogResult set, OnFormClosing prompts again only if an earlier X or Alt+F4 close
        // was declined.
        DialogResult = DialogResult.Cancel;
        Close();
    }

    // WM_CLOSE (X / Alt+F4) sonucu seçilmeden geldi mi; modal formda çerçeve DialogResult'u Cancel yapar
    private bool _closeWithoutResult;

    protected override void WndProc(ref Message m)
    {
        // Recorded before base.WndProc handles the message, since OnFormClosing runs after that
        // point and could no longer tell an X or Alt+F4 close from a Cancel set by code.
        if (m.Msg == 0x0010) _closeWithoutResult = DialogResult == DialogResult.None;
        base.WndProc(ref m);
    }

    /// <summary>
    /// Kaydedilmemiş değişiklik varken kapatma kontrolü
    /// </summary>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Only user closes without a chosen result prompt; shutdown, owner closing and code closes
        // that set DialogResult pass straight through. Declining cancels the close and skips
        // base.OnFormClosing, so FormClosing handlers do not run.
        if (e.CloseReason == CloseReason.UserClosing && (DialogResult == DialogResult.None || _closeWithoutResult))
        {
            if (IsDirty && !IsReadOnly)
            {
                if (!ShowConfirmation(LanguageManager.T("BaseProcess.UnsavedChangesConfirm")))
                {
                    e.Cancel = true;
                    return;
                }
            }
        }

        base.OnFormClosing(e);
    }

    /// <summary>
    /// Kapat düğmesi tıklama
    /// </summary>
    protected virtual void btnClose_Click(object sender, EventArgs e)
    {
        // Unlike btnCancel_Click, this never asks about unsaved changes itself. With DialogResult
        // set, OnFormClosing prompts only if an earlier X or Alt+F4 close was declined.
        DialogResult = DialogResult.Cancel;
        Close();
    }

    /// <summary>
    /// Yardım düğmesi tıklama
    /// </summary>
    protected virtual void btnHelp_Click(object sender, EventArgs e)
    {
        // Nothing is shown when no content is found for the key. The help window is modal, owned
        // by this form and disposed on return.
        string helpContent = WelroRex.Helpers.HelpForm.LoadHelpContent(FormHelpKey);
        if (!string.IsNullOrWhiteSpace(helpContent))
        {
            using var helpForm = new WelroRex.Helpers.HelpForm(LanguageManager.T("BaseProcess.HelpTitle"), helpContent);
            helpForm.ShowDialog(this);
        }
    }

    // ==================== ONAY SÜRECİ (APPROVAL WORKFLOW) ====================

    /// <summary>
    /// Mevcut dokümanın onay durumunu yükler ve UI'ı günceller.
    /// Alt sınıflar ApprovalDocType ve ApprovalDocumentId'yi override etmeli.
    /// </summary>
    protected void LoadApprovalStatus()
    {
        // Without a document type or a saved document ID (0 or less), the approval controls are
        // hidden and no database call is made.
        if (!ApprovalDocType.HasValue || ApprovalDocumentId <= 0)
        {
            btnApprove.Visible = false;
            btnReject.Visible = false;
            lblApprovalStatus.Visible = false;
            return;
        }

        try
        {
            using var context = new SuiteDbContext(MainForm.ConnectionString);
            var status = ApprovalService.GetDocumentApprovalStatus(context, ApprovalDocType.Value, ApprovalDocumentId);

            // Cleared here so that, when the buttons are shown below, they always refer to the
            // request found in this call.
            _pendingApprovalRequestId = null;

            // A null status hides the label as well as the buttons.
            if (!status.HasValue)
            {
                btnApprove.Visible = false;
                btnReject.Visible = false;
                lblApprovalStatus.Visible = false;
                return;
            }

            lblApprovalStatus.Visible = true;
            // A status outside these four cases keeps the label visible with its previous text and
            // color.
            switch (status.Value)
            {
                case ApprovalStatus.Pending:
                    lblApprovalStatus.Text = LanguageManager.T("Approval.StatusPending");
                    lblApprovalStatus.Appearance.ForeColor = Color.FromArgb(255, 152, 0);
                    break;
                case ApprovalStatus.Approved:
                    lblApprovalStatus.Text = LanguageManager.T("Approval.StatusApproved");
                    lblApprovalStatus.Appearance.ForeColor = Color.FromArgb(35, 140, 65);
                    break;
                case ApprovalStatus.Rejected:
                    lblApprovalStatus.Text = LanguageManager.T("Approval.StatusRejected");
                    lblApprovalStatus.Appearance.ForeColor = Color.FromArgb(220, 53, 69);
                    break;
                case ApprovalStatus.Cancelled:
                    lblApprovalStatus.Text = LanguageManager.T("Approval.StatusCancelled");
                    lblApprovalStatus.Appearance.ForeColor = Color.Gray;
                    break;
            }

            // Onay butonlarını göster/gizle
            if (status.Value == ApprovalStatus.Pending)
            {
                // If several pending requests match, the one with the highest ID is taken as the
                // current one.
                var pendingRequest = context.approvalRequests
                    .Where(r => r.DocumentType == ApprovalDocType.Value
                        && r.DocumentId == ApprovalDocumentId
                        && r.Status == ApprovalStatus.Pending)
                    .OrderByDescending(r => r.ID)
                    .FirstOrDefault();

                // Buttons appear only for a pending request the active user may decide on, and its
                // ID is stored for ProcessApprovalDecision. Every other path hides them.
                if (pendingRequest != null
                    && ApprovalService.CanUserApprove(context, pendingRequest, MainForm.ActiveUserLogin))
                {
                    _pendingApprovalRequestId = pendingRequest.ID;
                    btnApprove.Visible = true;
                    btnReject.Visible = true;
                    return;
                }
            }

            btnApprove.Visible = false;
            btnReject.Visible = false;
        }
        catch (Exception ex)
        {
            // Errors are logged rather than shown, and all approval controls are hidden, so the
            // form stays usable without them.
            AppLogger.Error("BaseProcessForm.LoadApprovalStatus", ex);
            btnApprove.Visible = false;
            btnReject.Visible = false;
            lblApprovalStatus.Visible = false;
        }
    }

    /// <summary>
    /// Onayla butonu
    /// </summary>
    protected virtual void btnApprove_Click(object sender, EventArgs e)
    {
        ProcessApprovalDecision(approve: true);
    }

    /// <summary>
    /// Reddet butonu
    /// </summary>
    protected virtual void btnReject_Click(object sender, EventArgs e)
    {
        ProcessApprovalDecision(approve: false);
    }

    /// <summary>
    /// Onay/Red kararını işle
    /// </summary>
    private void ProcessApprovalDecision(bool approve)
    {
        // Does nothing unless LoadApprovalStatus stored a request this user may decide on.
        if (!_pendingApprovalRequestId.HasValue)
            return;

        string actionName = approve
            ? LanguageManager.T("Approval.ApproveAction")
            : LanguageManager.T("Approval.RejectAction");

        // The user must confirm the input dialog; the note entered there is passed to the service
        // with the decision.
        var (confirmed, note) = WelroRex.Helpers.BravatixMessageBox.AskInput(
            LanguageManager.T("Approval.EnterNote"),
            actionName);

        if (!confirmed)
            return;

        try
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                bool allCompleted = false;

                if (approve)
                {
                    // The decision is saved first. Only when Approve returns true is the request
                    // reloaded with Find and handed to OnApprovalCompleted, and a second
                    // SaveChanges then persists whatever the override changed through the same
                    // context.
                    allCompleted = ApprovalService.Approve(
                        context, _pendingApprovalRequestId.Value, MainForm.ActiveUserLogin, note);
                    context.SaveChanges();

                    // Doküman durumunu güncelle (son kademe onaylandıysa)
                    if (allCompleted)
                    {
                        var request = context.approvalRequests.Find(_pendingApprovalRequestId.Value);
                        if (request != null)
                        {
                            OnApprovalCompleted(context, request);
                        }
                        context.SaveChanges();
                    }
                }
                else
                {
                    // A rejection always reaches OnApprovalRejected, whereas approval waits for
                    // allCompleted. The second SaveChanges again persists the override's changes.
                    ApprovalService.Reject(
                        context, _pendingApprovalRequestId.Value, MainForm.ActiveUserLogin, note);
                    context.SaveChanges();

                    var request = context.approvalRequests.Find(_pendingApprovalRequestId.Value);
                    if (request != null)
                    {
                        OnApprovalRejected(context, request);
                    }
                    context.SaveChanges();
                }
            }

            WelroRex.Helpers.BravatixMessageBox.ShowSuccess(LanguageManager.T("Common.SavedSuccessfully"));
            // Reloading refreshes the label to the new state and recomputes button visibility for
            // it.
            LoadApprovalStatus();
        }
        catch (Exception ex)
        {
            // A failure in the service or either SaveChanges leaves the stored request ID and the
            // buttons as they were. Changes already committed by the first SaveChanges are not
            // rolled back.
            WelroRex.Helpers.BravatixMessageBox.ShowError(LanguageManager.T("Common.ErrorDuringOperation") + "\n" + ex.Message);
        }
    }

    /// <summary>
    /// Onay tamamlandığında alt sınıf tarafından override edilebilir.
    /// </summary>
    protected virtual void OnApprovalCompleted(SuiteDbContext context, ApprovalRequest request)
    {
    }

    /// <summary>
    /// Red edildiğinde alt sınıf tarafından override edilebilir.
    /// </summary>
    protected virtual void OnApprovalRejected(SuiteDbContext context, ApprovalRequest request)
    {
    }

    // ==================== DİRTY TRACKING ====================

    /// <summary>
    /// Tüm kontrollere dirty tracking event'leri bağlar
    /// </summary>
    private void HookDirtyTracking(Control parent)
    {
        // Walks the control tree as it is at call time; editors added later are not tracked.
        // BaseEdit covers the DevExpress editors through EditValueChanged, and grids are tracked
        // only when their main view is a GridView.
        foreach (Control ctrl in parent.Controls)
        {
            if (ctrl is BaseEdit edit)
            {
                edit.EditValueChanged += OnControlValueChanged;
            }
            else if (ctrl is GridControl gridCtrl)
            {
                if (gridCtrl.MainView is GridView gv)
                {
                    // Both in-cell edits and committed row updates mark the form dirty.
                    gv.CellValueChanged += (s, e) => MarkDirty();
                    gv.RowUpdated += (s, e) => MarkDirty();
                }
            }
            // Recursive - child controls
            if (ctrl.HasChildren)
            {
                HookDirtyTracking(ctrl);
            }
        }
    }

    private void OnControlValueChanged(object sender, EventArgs e)
    {
        MarkDirty();
    }

    /// <summary>
    /// Veri değiştirildiğini işaretler (kaydet/iptal ile karar verilir)
    /// </summary>
    protected void MarkDirty()
    {
        // Calls made before tracking is enabled are ignored, including any a subclass makes from
        // LoadData.
        if (_dirtyTrackingEnabled)
            IsDirty = true;
    }

    /// <summary>
    /// Kayıt başarılı olduktan sonra çağrılır
    /// </summary>
    protected void ResetDirty()
    {
        // The base calls this only from btnSave_Click after a successful SaveRecord; subclasses
        // can call it after saving by other means.
        IsDirty = false;
    }

    // ==================== YARDIMCI METODLAR ====================

    /// <summary>
    /// Hata mesajı göster
    /// </summary>
    protected void ShowError(string message, string title = null)
    {
        WelroRex.Helpers.BravatixMessageBox.ShowError(message, title);
    }

    /// <summary>
    /// Bilgi mesajı göster
    /// </summary>
    protected void ShowInfo(string message, string title = null)
    {
        WelroRex.Helpers.BravatixMessageBox.ShowInfo(message, title);
    }

    /// <summary>
    /// Uyarı mesajı göster
    /// </summary>
    protected void ShowWarning(string message, string title = null)
    {
        WelroRex.Helpers.BravatixMessageBox.ShowWarning(message, title);
    }

    /// <summary>
    /// Onay mesajı göster (Evet/Hayır)
    /// </summary>
    protected bool ShowConfirmation(string message, string title = null)
    {
        // Returns true when the user answers yes; the unsaved-changes prompts let the close go
        // ahead only on true.
        return WelroRex.Helpers.BravatixMessageBox.AskQuestion(message, title);
    }

    /// <summary>
    /// Form içindeki tüm TextEdit kontrollerini temizle
    /// </summary>
    protected void ClearTextEdits()
    {
        // Despite the summary, ClearControlRecursive handles several editor types, not just
        // TextEdit.
        foreach (Control ctrl in Controls)
        {
            ClearControlRecursive(ctrl);
        }
    }

    private void ClearControlRecursive(Control control)
    {
        // For each control the first matching type in this order wins, and its children are
        // visited afterwards whatever matched.
        if (control is TextEdit textEdit)
            textEdit.Text = string.Empty;
        else if (control is MemoEdit memoEdit)
            memoEdit.Text = string.Empty;
        else if (control is ComboBoxEdit comboEdit)
            comboEdit.SelectedIndex = -1;
        else if (control is CheckEdit checkEdit)
            checkEdit.Checked = false;
        else if (control is DateEdit dateEdit)
            dateEdit.EditValue = null;

        // Recursive - child controls
        foreach (Control child in control.Controls)
        {
            ClearControlRecursive(child);
        }
    }

    /// <summary>
    /// Formu salt okunur moda al
    /// </summary>
    protected void SetAllControlsReadOnly(bool readOnly = true)
    {
        // Only BaseEdit editors are affected; buttons, grids and other controls are left as they
        // are.
        foreach (Control ctrl in Controls)
        {
            SetControlReadOnlyRecursive(ctrl, readOnly);
        }
    }

    private void SetControlReadOnlyRecursive(Control control, bool readOnly)
    {
        if (control is BaseEdit baseEdit)
        {
            // Passing false restores edit mode through the same walk.
            baseEdit.Properties.ReadOnly = readOnly;
        }

        // Recursive - child controls
        foreach (Control child in control.Controls)
        {
            SetControlReadOnlyRecursive(child, readOnly);
        }
    }

    /// <summary>
    /// Metin kutusu boş mu kontrol et
    /// </summary>
    protected bool IsNullOrEmpty(string value, string fieldName)
    {
        // Returns true for null, empty or whitespace-only text after warning the user, so
        // validation code uses it as a failure test. fieldName is inserted into the localized
        // FieldRequired message.
        if (string.IsNullOrWhiteSpace(value))
        {
            ShowWarning(LanguageManager.T("Validation.FieldRequired", fieldName));
            return true;
        }
        return false;
    }
}
