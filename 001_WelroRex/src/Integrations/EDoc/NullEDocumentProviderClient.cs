/*
 * Stands in for an e-document provider when none is configured. Every operation completes
 * synchronously without I/O and reports no capabilities. Send, response and document-view calls
 * fail with one shared error message. Status, incoming, alias and user lookups return empty or
 * negative results. Session and mark-as-read calls do nothing, and no cancellation token is
 * observed.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelroRex.Core.Entities;

namespace WelroRex.Integrations.EDoc
{
    internal sealed class NullEDocumentProviderClient : IEDocumentProviderClientExtended
    {
        /// <summary>
        /// Set once in the constructor and shared by every failing result, so all failures from one
        /// instance carry the same text.
        /// </summary>
        private readonly string _errorMessage;

        public NullEDocumentProviderClient(string errorMessage = null)
        {
            // Null, empty or whitespace-only input falls back to the built-in message, so the
            // field is never blank.
            _errorMessage = string.IsNullOrWhiteSpace(errorMessage)
                ? "E-Fatura sistemi provider yapılandırılmadı."
                : errorMessage;
        }

        public ProviderCapability SupportedCapabilities => ProviderCapability.None;

        public Task EnsureSessionAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        public Task<ProviderSendResult> SendAsync(EDocumentOutbox outboxRecord, CancellationToken cancellationToken)
        {
            // Fails without touching the outbox record; the result is flagged neither successful
            // nor final and carries the shared message.
            return Task.FromResult(new ProviderSendResult
            {
                IsSuccess = false,
                IsFinal = false,
                ErrorMessage = _errorMessage
            });
        }

        public Task<IReadOnlyList<ProviderStatusResult>> QueryStatusAsync(IReadOnlyList<EDocumentOutbox> outboxRecords, CancellationToken cancellationToken)
        {
            // A new empty list on each call, so no status is reported for any of the given
            // records, however many are passed.
            return Task.FromResult<IReadOnlyList<ProviderStatusResult>>(new List<ProviderStatusResult>());
        }

        public Task<IReadOnlyList<ProviderIncomingDocument>> PullIncomingAsync(string documentType, int limit, CancellationToken cancellationToken)
        {
            return Task.FromResult<IReadOnlyList<ProviderIncomingDocument>>(new List<ProviderIncomingDocument>());
        }

        public Task MarkAsReadAsync(string documentType, IReadOnlyList<EDocumentInbox> inboxRecords, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        public Task<IReadOnlyList<ProviderAliasRecord>> RefreshAliasesAsync(string documentType, CancellationToken cancellationToken)
        {
            return Task.FromResult<IReadOnlyList<ProviderAliasRecord>>(new List<ProviderAliasRecord>());
        }

        public Task<ProviderSendResponseResult> SendResponseAsync(EDocumentInbox inboxRecord, string responseType, string description, CancellationToken cancellationToken)
        {
            return Task.FromResult(new ProviderSendResponseResult
            {
                IsSuccess = false,
                ErrorMessage = _errorMessage
            });
        }

        public Task<ProviderCheckUserResult> CheckUserAsync(string vkn, string documentType, CancellationToken cancellationToken)
        {
            // Echoes the queried VKN back unchanged but reports it as registered for neither
            // document type, with no aliases, regardless of documentType.
            return Task.FromResult(new ProviderCheckUserResult
            {
                Vkn = vkn,
                IsEFaturaRegistered = false,
                IsEIrsaliyeRegistered = false,
                Aliases = new List<ProviderAliasRecord>()
            });
        }

        public Task<ProviderDocumentViewResult> GetDocumentViewAsync(string documentType, string uuid, string viewFormat, CancellationToken cancellationToken)
        {
            return Task.FromResult(new ProviderDocumentViewResult
            {
                IsSuccess = false,
                ErrorMessage = _errorMessage
            });
        }
    }
}
