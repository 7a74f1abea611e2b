/*
 * Sets the contract for an electronic document provider client. The client opens a session, sends
 * outbox records and queries their status, pulls incoming documents and marks them read, and
 * refreshes alias lists. Every operation is asynchronous and takes a CancellationToken. An
 * extended contract adds application responses, taxpayer checks and document views, and a flags
 * enum lets a client report which features it offers.
 */
using WelroRex.Core.Entities;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace WelroRex.Integrations.EDoc
{
    /// <summary>
    /// E-belge sağlayıcı istemcisi
    /// </summary>
    internal interface IEDocumentProviderClient
    {
        /// <summary>
        /// A combination of ProviderCapability flags, so a single value can list several supported
        /// features at once.
        /// </summary>
        ProviderCapability SupportedCapabilities { get; }

        Task EnsureSessionAsync(CancellationToken cancellationToken);

        Task<ProviderSendResult> SendAsync(EDocumentOutbox outboxRecord, CancellationToken cancellationToken);

        /// <summary>
        /// Takes a batch of outbox records and returns status results as a read-only list.
        /// </summary>
        Task<IReadOnlyList<ProviderStatusResult>> QueryStatusAsync(IReadOnlyList<EDocumentOutbox> outboxRecords, CancellationToken cancellationToken);

        /// <summary>
        /// limit caps how many incoming documents of the given type one call fetches.
        /// </summary>
        Task<IReadOnlyList<ProviderIncomingDocument>> PullIncomingAsync(string documentType, int limit, CancellationToken cancellationToken);

        Task MarkAsReadAsync(string documentType, IReadOnlyList<EDocumentInbox> inboxRecords, CancellationToken cancellationToken);

        Task<IReadOnlyList<ProviderAliasRecord>> RefreshAliasesAsync(string documentType, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Uygulama yanıtı, mükellef sorgulama ve belge görüntüleme destekleyen sağlayıcı istemcisi
    /// </summary>
    internal interface IEDocumentProviderClientExtended : IEDocumentProviderClient
    {
        Task<ProviderSendResponseResult> SendResponseAsync(EDocumentInbox inboxRecord, string responseType, string description, CancellationToken cancellationToken);

        Task<ProviderCheckUserResult> CheckUserAsync(string vkn, string documentType, CancellationToken cancellationToken);

        Task<ProviderDocumentViewResult> GetDocumentViewAsync(string documentType, string uuid, string viewFormat, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Sağlayıcının desteklediği özellikler
    /// </summary>
    [Flags]
    internal enum ProviderCapability
    {
        /// <summary>
        /// The values are powers of two, so they combine with the | operator: EFatura | EArsiv is
        /// 5. None (0) means no capability.
        /// </summary>
        None = 0,
        EFatura = 1,
        EIrsaliye = 2,
        EArsiv = 4,
        ApplicationResponse = 8,
        DocumentView = 16,
        CheckUser = 32
    }
}
