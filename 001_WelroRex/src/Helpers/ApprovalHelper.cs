using System;
using System.Windows.Forms;
using WelroRex.Core.Entities;
using WelroRex.Business.Services;
using WelroRex.Data;
using WelroRex.Localization;

namespace WelroRex.Helpers
{
    /// <summary>
    /// Belge kaydedilmeden önce onay kontrolü ve gönderimi için ortak yardımcı.
    /// </summary>
    public static class ApprovalHelper
    {
        /// <summary>
        /// Onay sürecini kontrol eder. Belge için yeni bir onay kaydı oluşturulduysa true döner.
        /// Onay gerekmiyorsa, onay zaten bekliyorsa, kullanıcı vazgeçerse veya hata olursa false döner.
        /// </summary>
        public static bool TrySubmitForApproval(ApprovalDocumentType docType, int documentId, string documentNumber, decimal? documentAmount)
        {
            // Any exception is logged and shown, then false is returned, so the caller goes on to
            // save the document without approval.
            try
            {
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Onay gerekli mi? (Parametrelerden kontrol)
                    if (!ApprovalService.RequiresApproval(ctx, docType, documentAmount))
                        return false; // Onay gerekmiyor, normal kaydet

                    // Bu belge için onay kaydı var mı?
                    var existingStatus = ApprovalService.GetDocumentApprovalStatus(ctx, docType, documentId);

                    // Only a pending record stops a new submission. No record, or an approved,
                    // rejected or cancelled one, leads to asking the user again.
                    if (existingStatus == ApprovalStatus.Pending)
                        return false; // Onay kaydı zaten bekliyor, yeniden gönderme

                    // Önce kullanıcıya sor
                    if (!BravatixMessageBox.AskQuestion(
                        string.Format(LanguageManager.T("Approval.SubmitConfirm"), documentNumber),
                        LanguageManager.T("Approval.SubmitTitle")))
                    {
                        return false; // Kullanıcı vazgeçti
                    }

                    // Onay kaydı OLUŞTUR
                    var approval = ApprovalService.SubmitForApproval(ctx, docType, documentId, documentNumber, documentAmount, MainForm.ActiveUserLogin);
                    // A null result saves nothing and falls through to return false.
                    if (approval != null)
                    {
                        // The approval record is persisted only here, before the notification
                        // check is triggered.
                        ctx.SaveChanges();

                        // Onay bildirimini hemen tetikle
                        MainForm.ApprovalNotificationServiceInstance?.TriggerCheck();

                        // Bildirim gönderildi mesajı
                        string approverName = ApprovalService.GetApproverDisplayText(approval);
                        BravatixMessageBox.ShowInfo(
                            string.Format(LanguageManager.T("Approval.SubmittedSuccess"), approverName),
                            LanguageManager.T("Approval.SubmitTitle"));

                        return true; // Onay kaydı oluşturuldu, belge kaydetme engellenir
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error("ApprovalHelper", ex);
                // Hata olursa onaysız kaydet
                BravatixMessageBox.ShowError(LanguageManager.T("Approval.SubmitError") + "\n" + ex.Message, null);
            }
            return false;
        }

        /// <summary>
        /// Belgenin onay durumu metnini döndürür (form üzerinde gösterim için)
        /// </summary>
        public static string GetApprovalStatusText(ApprovalDocumentType docType, int documentId)
        {
            // All errors become empty text, so showing the status on the form never throws.
            try
            {
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var status = ApprovalService.GetDocumentApprovalStatus(ctx, docType, documentId);
                    // No approval record, an unknown status and any exception all yield the same
                    // empty text.
                    if (!status.HasValue) return "";
                    switch (status.Value)
                    {
                        case ApprovalStatus.Pending: return LanguageManager.T("Approval.StatusPending");
                        case ApprovalStatus.Approved: return LanguageManager.T("Approval.StatusApproved");
                        case ApprovalStatus.Rejected: return LanguageManager.T("Approval.StatusRejected");
                        case ApprovalStatus.Cancelled: return LanguageManager.T("Approval.StatusCancelled");
                        default: return "";
                    }
                }
            }
            catch
            {
                return "";
            }
        }
    }
}
