using System;
using System.Collections.Generic;
using System.Linq;
using WelroRex.Data;

namespace WelroRex.Integrations.EDoc
{
    /// <summary>
    /// Builds the e-document provider client for a company. Configuration problems are reported by
    /// returning a NullEDocumentProviderClient that carries a user-facing message, not by throwing.
    /// </summary>
    internal static class EDocumentProviderClientFactory
    {
        /// <summary>
        /// Checks run in a fixed order: company, active setting, environment type, then
        /// credentials. The first failing check returns its own message. When companyId is null, no
        /// database context is opened.
        /// </summary>
        public static IEDocumentProviderClient Create(string connectionString, int? companyId)
        {
            if (!companyId.HasValue)
            {
                return new NullEDocumentProviderClient("Aktif şirket seçilmediği için E-Fatura sistemi yapılandırması yüklenemedi.");
            }

            // The context is disposed when this block ends. The provider client is given the
            // connection string rather than this context, so it does not depend on it staying
            // open.
            using (var db = new SuiteDbContext(connectionString))
            {
                // The setting is read untracked, so it is detached from the context. The query has
                // no ordering, so if a company has several active settings, which one is returned
                // is not fixed here.
                var setting = db.Set<Core.Entities.EDocumentProviderSetting>()
                    .AsNoTracking()
                    .FirstOrDefault(x => x.CompanyId == companyId.Value && x.IsActive);

                if (setting == null)
                {
                    return new NullEDocumentProviderClient("Bu şirket için E-Fatura sistemi ayarı bulunamadı. Lütfen şirket bazlı test/prod ayarını kaydedin.");
                }

                // A blank environment is rejected before the credentials are checked. A setting
                // missing both reports only this message.
                if (string.IsNullOrWhiteSpace(setting.EnvironmentType))
                {
                    return new NullEDocumentProviderClient("E-Fatura ortam bilgisi (TEST/PROD) boş bırakılamaz.");
                }

                // All four fields must be non-blank. If any one is empty or whitespace, the single
                // combined message is returned, without saying which field failed.
                if (string.IsNullOrWhiteSpace(setting.ServiceUrl) ||
                    string.IsNullOrWhiteSpace(setting.UserName) ||
                    string.IsNullOrWhiteSpace(setting.Password) ||
                    string.IsNullOrWhiteSpace(setting.SenderIdentifier))
                {
                    return new NullEDocumentProviderClient("E-Fatura sistemi ayarları eksik. Servis URL, kullanıcı, şifre ve gönderici bilgilerini kontrol edin.");
                }

                // Reached only after every check above passes, so the client receives a setting
                // with URL, user, password and sender filled in.
                return CreateByProviderType(connectionString, setting);
            }
        }

        /// <summary>
        /// Unlike Create, this checks only for null. Environment and credential fields go straight
        /// to provider selection, so the caller is responsible for validating them.
        /// </summary>
        public static IEDocumentProviderClient CreateFromSetting(
            string connectionString, WelroRex.Core.Entities.EDocumentProviderSetting setting)
        {
            if (setting == null)
            {
                return new NullEDocumentProviderClient("E-Belge ayarı bulunamadı.");
            }

            return CreateByProviderType(connectionString, setting);
        }

        /// <summary>
        /// Shared by both public entry points. It picks the concrete client from the setting's
        /// provider type.
        /// </summary>
        private static IEDocumentProviderClient CreateByProviderType(
            string connectionString, WelroRex.Core.Entities.EDocumentProviderSetting setting)
        {
            // A null ProviderType falls back to IZIBIZ, and the value is trimmed and upper-cased,
            // so " izibiz " matches. The invariant culture keeps "izibiz" from becoming "İZİBİZ"
            // under a Turkish culture, which would fail the comparison.
            var providerType = (setting.ProviderType ?? "IZIBIZ").Trim().ToUpperInvariant();

            if (providerType == "IZIBIZ")
                return new IzibizRestEDocumentProviderClient(connectionString, setting);

            // The message shows the normalized name, so a stored " abc" is reported as "ABC".
            return new NullEDocumentProviderClient("Bilinmeyen e-belge sağlayıcı tipi: " + providerType);
        }
    }

    /// <summary>
    /// Sağlayıcı gönderim sonucunu taşıyan iç yardımcı model.
    /// </summary>
    internal sealed class ProviderSendResult
    {
        public bool IsSuccess { get; set; }
        public bool IsFinal { get; set; }
        public string ProviderTxnId { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Tek bir belge GIB durum bilgisini taşır.
    /// </summary>
    internal sealed class ProviderStatusResult
    {
        public string DocumentType { get; set; }            // "EFATURA" | "EIRSALIYE"
        public string DocumentUuid { get; set; }            // ETTN
        public string DocumentId { get; set; }
        public string StatusCode { get; set; }
        public string StatusDescription { get; set; }
        public string GibStatusCode { get; set; }
        public string GibStatusDescription { get; set; }
        public string ProviderTxnId { get; set; }
        public bool IsFinal { get; set; }
        public bool IsSuccess { get; set; }
        /// <summary>
        /// This is non-nullable, so a result built without setting it carries DateTime.MinValue.
        /// </summary>
        public DateTime StatusDate { get; set; }
    }

    /// <summary>
    /// Sağlayıcının gelen belge listesinden okunan belge modeli.
    /// </summary>
    internal sealed class ProviderIncomingDocument
    {
        public string DocumentType { get; set; }            // "EFATURA" | "EIRSALIYE"
        public string DocumentUuid { get; set; }            // ETTN
        public string DocumentId { get; set; }
        public string Direction { get; set; }
        public string SenderVkn { get; set; }               // Gönderen VKN
        public string ReceiverVkn { get; set; }             // Alıcı VKN
        /// <summary>
        /// Nullable, unlike StatusDate, so a missing issue date stays null instead of becoming a
        /// default date.
        /// </summary>
        public DateTime? IssueDate { get; set; }
        public string HeaderJson { get; set; }
        public string ContentPath { get; set; }
        public string ProfileId { get; set; }
        public string SenderTitle { get; set; }
        public decimal? TotalAmount { get; set; }
        public string CurrencyCode { get; set; }
    }

    /// <summary>
    /// Mükellef sorgusundan dönen tek bir alias kaydı.
    /// </summary>
    internal sealed class ProviderAliasRecord
    {
        public string Vkn { get; set; }
        public string DocumentType { get; set; }          // "EFATURA" | "EIRSALIYE"
        public string AliasType { get; set; }
        public string Alias { get; set; }
        public string Title { get; set; }
        public string Unit { get; set; }
        public DateTime? RegisterTime { get; set; }
        /// <summary>
        /// Defaults to false unless the code that builds the record sets it.
        /// </summary>
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// Gönderim yanıtının iç yardımcı modeli.
    /// </summary>
    internal sealed class ProviderSendResponseResult
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        public string ProviderTxnId { get; set; }
    }

    /// <summary>
    /// Mükellef sorgusunun sonucu.
    /// </summary>
    internal sealed class ProviderCheckUserResult
    {
        public string Vkn { get; set; }
        public bool IsEFaturaRegistered { get; set; }
        public bool IsEIrsaliyeRegistered { get; set; }
        /// <summary>
        /// Left null unless assigned, so readers should not assume an empty list when no aliases
        /// were set.
        /// </summary>
        public IReadOnlyList<ProviderAliasRecord> Aliases { get; set; }
    }

    /// <summary>
    /// Belge görüntüleme/indirme yanıtları için iç model.
    /// </summary>
    internal sealed class ProviderDocumentViewResult
    {
        public bool IsSuccess { get; set; }
        public string ContentType { get; set; }
        public string ContentFormat { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// Raw bytes sit alongside FilePath, so a view result can carry content, a path, or both.
        /// </summary>
        public byte[] Content { get; set; }
        public string ErrorMessage { get; set; }
    }
}
