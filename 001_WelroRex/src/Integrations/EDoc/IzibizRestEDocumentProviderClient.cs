/*
 * Sends outgoing e-invoices and e-despatch advices to the e-document provider's REST API. It also
 * reads back their statuses, unread incoming documents, user aliases and rendered document views.
 * Every call except login goes through SendAsync, which logs in through EnsureSessionAsync when
 * the cached Bearer token is missing or expired and retries once after a 401; SendJsonAsync turns
 * the answer into a JsonReply. Outgoing documents are built from invoice or waybill rows in the
 * database, written as UBL-TR XML and base64-encoded into a JSON envelope by DocumentBody. The
 * token, its expiry and the HttpClient are instance state shared by all calls until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelroRex.Core.Entities;
using WelroRex.Data;

namespace WelroRex.Integrations.EDoc
{
    /// <summary>
    /// İzibiz REST e-belge istemcisi. Adres, kullanıcı ve gönderici bilgisi şirketin e-belge ayarından
    /// (Bravatix_EDocumentProviderSettings.ServiceUrl) gelir; çağrılar {ServiceUrl}/v1/... altındadır:
    ///   POST auth/token                                   oturum (Bearer token)
    ///   POST documents/outgoing                           giden belge (UBL-TR, base64)
    ///   POST documents/outgoing/status                    giden belgelerin durumları
    ///   GET  documents/incoming?documentType=&amp;limit=&amp;unread=true    okunmamış gelen belgeler
    ///   POST documents/incoming/mark-read                 gelen belgeleri okundu işaretle
    ///   POST documents/incoming/{uuid}/response           uygulama yanıtı (KABUL / RED)
    ///   GET  documents/{outgoing|incoming}/{uuid}/view    belge görüntüsü (HTML)
    ///   GET  users/aliases?documentType=                  mükellef (alias) listesi
    ///   GET  users/check?vkn=&amp;documentType=            tek mükellef sorgusu
    /// </summary>
    internal sealed class IzibizRestEDocumentProviderClient : IEDocumentProviderClientExtended, IDisposable
    {
        /// <summary>
        /// Element names are built from these namespaces. The document root declares the cbc and
        /// cac prefixes so that child elements serialize with those prefixes instead of repeating
        /// namespace URIs.
        /// </summary>
        private static readonly XNamespace UblInvoice = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
        private static readonly XNamespace UblDespatch = "urn:oasis:names:specification:ubl:schema:xsd:DespatchAdvice-2";
        private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        private static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";

        /// <summary>
        /// This is only used to open SuiteDbContext in BuildOutgoingDocument and
        /// GetDocumentViewAsync.
        /// </summary>
        private readonly string _connectionString;
        private readonly EDocumentProviderSetting _setting;
        private readonly HttpClient _http;
        /// <summary>
        /// Only EnsureSessionAsync sets these two fields. Before the first login the token is null,
        /// which makes SendAsync log in.
        /// </summary>
        private string _token;
        private DateTime _tokenExpiry;

        public IzibizRestEDocumentProviderClient(string connectionString, EDocumentProviderSetting setting)
        {
            _connectionString = connectionString;
            _setting = setting ?? throw new ArgumentNullException(nameof(setting));
            // A single HttpClient with a 60-second timeout serves every request made by this
            // instance.
            _http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        }

        public ProviderCapability SupportedCapabilities =>
            ProviderCapability.EFatura | ProviderCapability.EIrsaliye | ProviderCapability.ApplicationResponse |
            ProviderCapability.DocumentView | ProviderCapability.CheckUser;

        private string BaseUrl
        {
            get
            {
                // BaseUrl is read on every request, so a blank ServiceUrl fails at the first call
                // rather than at construction. Trailing slashes are stripped before "/v1/" is
                // appended, so a URL with or without a final '/' gives the same base.
                if (string.IsNullOrWhiteSpace(_setting.ServiceUrl))
                    throw new InvalidOperationException("E-Fatura servis adresi (ServiceUrl) boş.");
                return _setting.ServiceUrl.Trim().TrimEnd('/') + "/v1/";
            }
        }

        /// <summary>
        /// Login posts the user name, password and environment type straight through _http rather
        /// than SendAsync. It therefore carries no Bearer header and cannot recurse into another
        /// login.
        /// </summary>
        public async Task EnsureSessionAsync(CancellationToken cancellationToken)
        {
            var body = new JObject
            {
                ["username"] = _setting.UserName,
                ["password"] = _setting.Password,
                ["environment"] = _setting.EnvironmentType
            };

            using (var response = await _http.PostAsync(BaseUrl + "auth/token", JsonContent(body), cancellationToken).ConfigureAwait(false))
            {
                // The body is read before the status check so that a failed login can be logged
                // and turned into a readable message.
                string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    EDocumentDiagnostics.Log("Izibiz.Session", "login-failed status=" + (int)response.StatusCode + " body=" + EDocumentDiagnostics.Trim(text, 500));
                    throw new InvalidOperationException(ErrorText(response, text));
                }

                JObject json = JObject.Parse(text);
                _token = (string)json["token"];
                // The token is treated as expiring 60 seconds early, but it is kept for at least
                // 60 seconds. A missing expiresIn counts as 1800, which gives 1740 seconds; an
                // expiresIn of 90 gives max(60, 30) = 60 seconds.
                int expiresIn = (int?)json["expiresIn"] ?? 1800;
                _tokenExpiry = DateTime.Now.AddSeconds(Math.Max(60, expiresIn - 60));
                EDocumentDiagnostics.Log("Izibiz.Session", "login-ok user=" + _setting.UserName);
            }
        }

        /// <summary>
        /// Failures while building the document, such as a missing source row or tax number, are
        /// caught and returned as a non-final "BUILD" error. HTTP errors come back through
        /// PostDocumentAsync.
        /// </summary>
        public async Task<ProviderSendResult> SendAsync(EDocumentOutbox outboxRecord, CancellationToken cancellationToken)
        {
            JObject body;
            try
            {
                body = BuildOutgoingDocument(outboxRecord);
            }
            catch (Exception ex)
            {
                EDocumentDiagnostics.Log("Izibiz.Send", "build-failed outboxId=" + outboxRecord.ID + " error=" + EDocumentDiagnostics.Trim(ex.Message, 500));
                return new ProviderSendResult { IsSuccess = false, IsFinal = false, ErrorCode = "BUILD", ErrorMessage = ex.Message };
            }

            return await PostDocumentAsync(body, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Bağlantıyı denemek için sağlayıcıya örnek (test) bir fatura gönderir; alıcı gönderenin kendisidir.
        /// </summary>
        public async Task<ProviderSendResult> SendSampleInvoiceAsync(CancellationToken cancellationToken)
        {
            // The single test line works out to net 100, VAT 20 and payable 120.
            var lines = new List<UblLine>
            {
                new UblLine { Name = "Örnek Ürün", Quantity = 1m, UnitPrice = 100m, VatRate = 20m }
            };
            string uuid = Guid.NewGuid().ToString("D");
            // The document number is "TST", then the four-digit year, then day, hour, minute,
            // second and tenth of a second: 16 characters in all.
            string documentId = "TST" + DateTime.Now.ToString("yyyy") + DateTime.Now.ToString("ddHHmmssf");
            // Sender and receiver are both SenderIdentifier, so the test invoice is addressed to
            // the account itself. It has profile TEMELFATURA, no receiver alias and no tax office.
            XDocument ubl = BuildInvoiceUbl(uuid, documentId, DateTime.Today, "TEMELFATURA", "TRY",
                _setting.SenderIdentifier, "Örnek Gönderici", _setting.SenderIdentifier, "Örnek Alıcı", lines, null);
            JObject body = DocumentBody("INVOICE", uuid, documentId, _setting.SenderIdentifier, null, "TEMELFATURA",
                DateTime.Today, "TRY", lines.Sum(l => l.Total), ubl, "SAMPLE-" + DateTime.Now.ToString("yyyyMMddHHmmss"));
            return await PostDocumentAsync(body, cancellationToken).ConfigureAwait(false);
        }

        private async Task<ProviderSendResult> PostDocumentAsync(JObject body, CancellationToken cancellationToken)
        {
            // A failed post is never final, so the outbox record can be sent again. The error code
            // and message are passed on from JsonReply.
            var reply = await SendJsonAsync(HttpMethod.Post, "documents/outgoing", body, cancellationToken).ConfigureAwait(false);
            if (!reply.IsSuccess)
            {
                return new ProviderSendResult
                {
                    IsSuccess = false,
                    IsFinal = false,
                    ErrorCode = reply.ErrorCode,
                    ErrorMessage = reply.ErrorMessage
                };
            }

            // A missing "final" flag in the reply counts as not final, and the provider's txnId is
            // kept for later status queries.
            return new ProviderSendResult
            {
                IsSuccess = true,
                IsFinal = (bool?)reply.Json["final"] ?? false,
                ProviderTxnId = (string)reply.Json["txnId"]
            };
        }

        public async Task<IReadOnlyList<ProviderStatusResult>> QueryStatusAsync(IReadOnlyList<EDocumentOutbox> outboxRecords, CancellationToken cancellationToken)
        {
            var results = new List<ProviderStatusResult>();
            // Records without a UUID are skipped. The rest are grouped by document type, and each
            // type gets one status request listing all of its UUIDs.
            foreach (var group in outboxRecords.Where(x => !string.IsNullOrWhiteSpace(x.DocumentUuid)).GroupBy(x => x.DocumentType))
            {
                var body = new JObject
                {
                    ["documentType"] = group.Key,
                    ["uuids"] = new JArray(group.Select(x => x.DocumentUuid))
                };
                var reply = await SendJsonAsync(HttpMethod.Post, "documents/outgoing/status", body, cancellationToken).ConfigureAwait(false);
                // A failed request is logged and its group is skipped without throwing, so those
                // records are simply missing from the returned list.
                if (!reply.IsSuccess)
                {
                    EDocumentDiagnostics.Log("Izibiz.Status", "query-failed type=" + group.Key + " error=" + EDocumentDiagnostics.Trim(reply.ErrorMessage, 500));
                    continue;
                }

                foreach (JObject item in (reply.Json["items"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    // Missing flags default to false and a missing statusDate becomes the current
                    // local time. Each result takes its DocumentType from the group, not from the
                    // item.
                    results.Add(new ProviderStatusResult
                    {
                        DocumentType = group.Key,
                        DocumentUuid = (string)item["uuid"],
                        DocumentId = (string)item["documentId"],
                        StatusCode = (string)item["status"],
                        StatusDescription = (string)item["statusDescription"],
                        GibStatusCode = (string)item["gibStatusCode"],
                        GibStatusDescription = (string)item["gibStatusDescription"],
                        ProviderTxnId = (string)item["txnId"],
                        IsFinal = (bool?)item["final"] ?? false,
                        IsSuccess = (bool?)item["success"] ?? false,
                        StatusDate = (DateTime?)item["statusDate"] ?? DateTime.Now
                    });
                }
            }
            return results;
        }

        public async Task<IReadOnlyList<ProviderIncomingDocument>> PullIncomingAsync(string documentType, int limit, CancellationToken cancellationToken)
        {
            // Only unread documents are requested. The document type is URL-escaped and the limit
            // is sent as given.
            string path = "documents/incoming?documentType=" + Uri.EscapeDataString(documentType) + "&limit=" + limit + "&unread=true";
            var reply = await SendJsonAsync(HttpMethod.Get, path, null, cancellationToken).ConfigureAwait(false);
            // A failed pull is logged and returns an empty list, the same result as when nothing
            // unread is waiting.
            if (!reply.IsSuccess)
            {
                EDocumentDiagnostics.Log("Izibiz.Incoming", "pull-failed type=" + documentType + " error=" + EDocumentDiagnostics.Trim(reply.ErrorMessage, 500));
                return new List<ProviderIncomingDocument>();
            }

            var list = new List<ProviderIncomingDocument>();
            foreach (JObject item in (reply.Json["items"] as JArray ?? new JArray()).OfType<JObject>())
            {
                // HeaderJson keeps the whole item as compact JSON. ContentPath stays null,
                // Direction is fixed to "IN", and the provider's payableAmount becomes
                // TotalAmount.
                list.Add(new ProviderIncomingDocument
                {
                    DocumentType = documentType,
                    DocumentUuid = (string)item["uuid"],
                    DocumentId = (string)item["documentId"],
                    Direction = "IN",
                    SenderVkn = (string)item["senderVkn"],
                    ReceiverVkn = (string)item["receiverVkn"],
                    IssueDate = (DateTime?)item["issueDate"],
                    HeaderJson = item.ToString(Formatting.None),
                    ContentPath = null,
                    ProfileId = (string)item["profileId"],
                    SenderTitle = (string)item["senderTitle"],
                    TotalAmount = (decimal?)item["payableAmount"],
                    CurrencyCode = (string)item["currencyCode"]
                });
            }
            EDocumentDiagnostics.Log("Izibiz.Incoming", string.Format("pulled type={0} count={1}", documentType, list.Count));
            return list;
        }

        /// <summary>
        /// All given UUIDs are marked read in one request. Unlike the pull, a failure here throws.
        /// </summary>
        public async Task MarkAsReadAsync(string documentType, IReadOnlyList<EDocumentInbox> inboxRecords, CancellationToken cancellationToken)
        {
            var body = new JObject
            {
                ["documentType"] = documentType,
                ["uuids"] = new JArray(inboxRecords.Select(x => x.DocumentUuid))
            };
            var reply = await SendJsonAsync(HttpMethod.Post, "documents/incoming/mark-read", body, cancellationToken).ConfigureAwait(false);
            if (!reply.IsSuccess)
                throw new InvalidOperationException(reply.ErrorMessage);
        }

        public async Task<IReadOnlyList<ProviderAliasRecord>> RefreshAliasesAsync(string documentType, CancellationToken cancellationToken)
        {
            // A failed alias refresh is logged and yields an empty list instead of throwing.
            var reply = await SendJsonAsync(HttpMethod.Get, "users/aliases?documentType=" + Uri.EscapeDataString(documentType), null, cancellationToken).ConfigureAwait(false);
            if (!reply.IsSuccess)
            {
                EDocumentDiagnostics.Log("Izibiz.Alias", "refresh-failed type=" + documentType + " error=" + EDocumentDiagnostics.Trim(reply.ErrorMessage, 500));
                return new List<ProviderAliasRecord>();
            }
            return ReadAliases(reply.Json, documentType);
        }

        public async Task<ProviderSendResponseResult> SendResponseAsync(EDocumentInbox inboxRecord, string responseType, string description, CancellationToken cancellationToken)
        {
            var body = new JObject
            {
                ["documentType"] = inboxRecord.DocumentType,
                ["responseType"] = responseType,
                ["description"] = description
            };
            // The response goes to the UUID-specific path with the record's own document type. A
            // txnId is read only on success, because the reply's Json is null on failure.
            var reply = await SendJsonAsync(HttpMethod.Post, "documents/incoming/" + Uri.EscapeDataString(inboxRecord.DocumentUuid) + "/response", body, cancellationToken).ConfigureAwait(false);
            return new ProviderSendResponseResult
            {
                IsSuccess = reply.IsSuccess,
                ErrorMessage = reply.ErrorMessage,
                ProviderTxnId = reply.IsSuccess ? (string)reply.Json["txnId"] : null
            };
        }

        public async Task<ProviderCheckUserResult> CheckUserAsync(string vkn, string documentType, CancellationToken cancellationToken)
        {
            // A null vkn or document type is sent as an empty query value. A failed check throws.
            string path = "users/check?vkn=" + Uri.EscapeDataString(vkn ?? "") + "&documentType=" + Uri.EscapeDataString(documentType ?? "");
            var reply = await SendJsonAsync(HttpMethod.Get, path, null, cancellationToken).ConfigureAwait(false);
            if (!reply.IsSuccess)
                throw new InvalidOperationException(reply.ErrorMessage);
            // The registration flags count only active aliases, and only those whose type is
            // exactly "INVOICE" or "DESPATCHADVICE", whatever type was requested.
            var aliases = ReadAliases(reply.Json, documentType);
            return new ProviderCheckUserResult
            {
                Vkn = vkn,
                IsEFaturaRegistered = aliases.Any(a => a.IsActive && a.DocumentType == "INVOICE"),
                IsEIrsaliyeRegistered = aliases.Any(a => a.IsActive && a.DocumentType == "DESPATCHADVICE"),
                Aliases = aliases
            };
        }

        public async Task<ProviderDocumentViewResult> GetDocumentViewAsync(string documentType, string uuid, string viewFormat, CancellationToken cancellationToken)
        {
            // The view is fetched as incoming only when the local inbox holds a record with the
            // same type and UUID. Otherwise it is fetched as outgoing.
            string direction = "outgoing";
            using (var db = new SuiteDbContext(_connectionString))
            {
                if (db.eDocumentInbox.Any(x => x.DocumentType == documentType && x.DocumentUuid == uuid))
                    direction = "incoming";
            }

            string path = "documents/" + direction + "/" + Uri.EscapeDataString(uuid) + "/view?documentType=" + Uri.EscapeDataString(documentType) + "&format=" + Uri.EscapeDataString(viewFormat ?? "HTML");
            // This calls SendAsync directly because the body is raw HTML or PDF bytes rather than
            // JSON. On failure the bytes are decoded as UTF-8 only to build the error message.
            using (var response = await SendAsync(HttpMethod.Get, path, null, cancellationToken).ConfigureAwait(false))
            {
                byte[] content = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    return new ProviderDocumentViewResult { IsSuccess = false, ErrorMessage = ErrorText(response, Encoding.UTF8.GetString(content)) };
                }

                // Only a format of "PDF", in any letter case, gives ".pdf"; every other format,
                // including null, is saved as ".html".
                string extension = string.Equals(viewFormat, "PDF", StringComparison.OrdinalIgnoreCase) ? ".pdf" : ".html";
                // The file is written to <temp>\WelroRex\EDocument\<uuid><extension>.
                // File.WriteAllBytes replaces an earlier file for the same UUID, and the bytes are
                // also returned in Content.
                string folder = Path.Combine(Path.GetTempPath(), "WelroRex", "EDocument");
                Directory.CreateDirectory(folder);
                string filePath = Path.Combine(folder, uuid + extension);
                File.WriteAllBytes(filePath, content);
                return new ProviderDocumentViewResult
                {
                    IsSuccess = true,
                    ContentType = response.Content.Headers.ContentType?.MediaType,
                    ContentFormat = viewFormat,
                    FilePath = filePath,
                    Content = content
                };
            }
        }

        private static List<ProviderAliasRecord> ReadAliases(JObject json, string documentType)
        {
            var list = new List<ProviderAliasRecord>();
            // A reply without an items array gives an empty list. A missing documentType falls
            // back to the requested one, and a missing active flag counts as active.
            foreach (JObject item in (json["items"] as JArray ?? new JArray()).OfType<JObject>())
            {
                list.Add(new ProviderAliasRecord
                {
                    Vkn = (string)item["vkn"],
                    DocumentType = (string)item["documentType"] ?? documentType,
                    AliasType = (string)item["aliasType"],
                    Alias = (string)item["alias"],
                    Title = (string)item["title"],
                    Unit = (string)item["unit"],
                    RegisterTime = (DateTime?)item["registerTime"],
                    IsActive = (bool?)item["active"] ?? true
                });
            }
            return list;
        }

        private JObject BuildOutgoingDocument(EDocumentOutbox outbox)
        {
            // Every outgoing document must point to its source invoice or waybill row; without
            // one, the build fails.
            if (!outbox.SourceDocumentId.HasValue)
                throw new InvalidOperationException("Giden belgenin kaynak kaydı yok (SourceDocumentId).");

            using (var db = new SuiteDbContext(_connectionString))
            {
                // Only "DESPATCHADVICE", in any letter case, is built as a waybill. Every other
                // type is built from the invoices table.
                bool despatch = string.Equals(outbox.DocumentType, "DESPATCHADVICE", StringComparison.OrdinalIgnoreCase);
                int sourceId = outbox.SourceDocumentId.Value;
                int? firmId;
                int? companyId;
                DateTime issueDate;
                bool priceIncludesVat = false;
                List<UblLine> lines;

                if (despatch)
                {
                    var waybill = db.waybills.AsNoTracking().FirstOrDefault(x => x.ID == sourceId)
                        ?? throw new InvalidOperationException("İrsaliye bulunamadı: " + sourceId);
                    firmId = waybill.FirmId;
                    companyId = waybill.CompanyId;
                    issueDate = waybill.WaybillDate;
                    // Detail rows are loaded in LineNr order and then mapped to UblLine in memory,
                    // so line IDs in the UBL follow LineNr.
                    lines = db.waybillDetails.AsNoTracking().Where(d => d.WaybillId == sourceId).OrderBy(d => d.LineNr).ToList()
                        .Select(d => new UblLine { Name = d.Description, Quantity = d.Quantity, UnitPrice = d.UnitPrice, VatRate = d.VatRate }).ToList();
                }
                else
                {
                    var invoice = db.invoices.AsNoTracking().FirstOrDefault(x => x.ID == sourceId)
                        ?? throw new InvalidOperationException("Fatura bulunamadı: " + sourceId);
                    firmId = invoice.FirmId;
                    companyId = invoice.CompanyId;
                    issueDate = invoice.InvoiceDate;
                    priceIncludesVat = invoice.IsPriceIncludingVat;
                    lines = db.invoiceDetails.AsNoTracking().Where(d => d.InvoiceId == sourceId).OrderBy(d => d.LineNr).ToList()
                        .Select(d => new UblLine { Name = d.Description, Quantity = d.Quantity, UnitPrice = d.UnitPrice, VatRate = d.VatRate }).ToList();
                }

                // Only invoices can set this flag. Gross prices are turned into net prices, for
                // example 120 at 20% VAT becomes 120 / 1.2 = 100.
                if (priceIncludesVat)
                {
                    foreach (var line in lines)
                        line.UnitPrice = line.UnitPrice / (1m + line.VatRate / 100m);
                }

                var firm = firmId.HasValue ? db.firms.AsNoTracking().FirstOrDefault(f => f.ID == firmId.Value) : null;
                // The receiver's tax number is required for both document types. A missing firm or
                // a blank number stops the build.
                if (firm == null || string.IsNullOrWhiteSpace(firm.TaxNumber))
                    throw new InvalidOperationException("Alıcı cari hesabın vergi numarası (VKN/TCKN) yok.");

                // Without a company the sender name is null, and Party writes it as an empty Name
                // element.
                string companyName = companyId.HasValue
                    ? db.companies.AsNoTracking().Where(c => c.ID == companyId.Value).Select(c => c.Name).FirstOrDefault()
                    : null;

                // The receiver alias comes from the local alias cache: the first active "PK" alias
                // stored for the firm's tax number and exactly this document type.
                var receiverAlias = db.eDocumentAliasCache.AsNoTracking()
                    .Where(a => a.Vkn == firm.TaxNumber && a.DocumentType == outbox.DocumentType && a.AliasType == "PK" && a.IsActive)
                    .Select(a => a.Alias)
                    .FirstOrDefault();
                // Waybills always use TEMELIRSALIYE. Invoices use TICARIFATURA when a cached
                // receiver alias exists and TEMELFATURA otherwise.
                string profileId = despatch ? "TEMELIRSALIYE" : (receiverAlias != null ? "TICARIFATURA" : "TEMELFATURA");

                XDocument ubl = despatch
                    ? BuildDespatchUbl(outbox.DocumentUuid, outbox.DocumentId, issueDate, _setting.SenderIdentifier, companyName, firm.TaxNumber, firm.Definition, lines)
                    : BuildInvoiceUbl(outbox.DocumentUuid, outbox.DocumentId, issueDate, profileId, "TRY", _setting.SenderIdentifier, companyName, firm.TaxNumber, firm.Definition, lines, firm.TaxOffice);

                // The envelope's payable amount is the unrounded sum of line totals, rounded to 2
                // decimals.
                return DocumentBody(outbox.DocumentType, outbox.DocumentUuid, outbox.DocumentId, firm.TaxNumber, receiverAlias, profileId,
                    issueDate, "TRY", Math.Round(lines.Sum(l => l.Total), 2), ubl, outbox.ClientTxnId);
            }
        }

        private JObject DocumentBody(string documentType, string uuid, string documentId, string receiverVkn, string receiverAlias,
            string profileId, DateTime issueDate, string currencyCode, decimal payableAmount, XDocument ubl, string clientTxnId)
        {
            // Sender VKN and alias always come from the settings. The content is the XML
            // declaration plus the unformatted XML, because XDocument.ToString leaves out the
            // declaration; this text is UTF-8 encoded and then base64-encoded.
            return new JObject
            {
                ["documentType"] = documentType,
                ["uuid"] = uuid,
                ["documentId"] = documentId,
                ["senderVkn"] = _setting.SenderIdentifier,
                ["senderAlias"] = _setting.SenderGbAlias,
                ["receiverVkn"] = receiverVkn,
                ["receiverAlias"] = receiverAlias,
                ["profileId"] = profileId,
                ["issueDate"] = issueDate.ToString("yyyy-MM-dd"),
                ["currencyCode"] = currencyCode,
                ["payableAmount"] = payableAmount,
                ["clientTxnId"] = clientTxnId,
                ["content"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(ubl.Declaration + ubl.ToString(SaveOptions.DisableFormatting)))
            };
        }

        private static XDocument BuildInvoiceUbl(string uuid, string documentId, DateTime issueDate, string profileId, string currencyCode,
            string senderVkn, string senderName, string receiverVkn, string receiverName, List<UblLine> lines, string receiverTaxOffice)
        {
            // Both totals are summed from unrounded line values and then rounded once to 2
            // decimals with Math.Round's default to-even rule, so 12.345 becomes 12.34. Per-line
            // amounts are rounded on their own, and unit prices are written unrounded.
            decimal lineTotal = Math.Round(lines.Sum(l => l.Net), 2);
            decimal vatTotal = Math.Round(lines.Sum(l => l.Vat), 2);
            // With no discounts or charges, TaxExclusiveAmount equals LineExtensionAmount, and
            // both TaxInclusiveAmount and PayableAmount are the line total plus VAT. Each line
            // gets a 1-based ID, unit code C62 and one KDV tax subtotal.
            var root = new XElement(UblInvoice + "Invoice",
                new XAttribute(XNamespace.Xmlns + "cbc", Cbc),
                new XAttribute(XNamespace.Xmlns + "cac", Cac),
                new XElement(Cbc + "UBLVersionID", "2.1"),
                new XElement(Cbc + "CustomizationID", "TR1.2"),
                new XElement(Cbc + "ProfileID", profileId),
                new XElement(Cbc + "ID", documentId),
                new XElement(Cbc + "UUID", uuid),
                new XElement(Cbc + "IssueDate", issueDate.ToString("yyyy-MM-dd")),
                new XElement(Cbc + "InvoiceTypeCode", "SATIS"),
                new XElement(Cbc + "DocumentCurrencyCode", currencyCode),
                new XElement(Cbc + "LineCountNumeric", lines.Count),
                Party("AccountingSupplierParty", senderVkn, senderName, null),
                Party("AccountingCustomerParty", receiverVkn, receiverName, receiverTaxOffice),
                new XElement(Cac + "TaxTotal", Amount("TaxAmount", vatTotal, currencyCode)),
                new XElement(Cac + "LegalMonetaryTotal",
                    Amount("LineExtensionAmount", lineTotal, currencyCode),
                    Amount("TaxExclusiveAmount", lineTotal, currencyCode),
                    Amount("TaxInclusiveAmount", lineTotal + vatTotal, currencyCode),
                    Amount("PayableAmount", lineTotal + vatTotal, currencyCode)),
                lines.Select((l, i) => new XElement(Cac + "InvoiceLine",
                    new XElement(Cbc + "ID", i + 1),
                    new XElement(Cbc + "InvoicedQuantity", new XAttribute("unitCode", "C62"), Num(l.Quantity)),
                    Amount("LineExtensionAmount", Math.Round(l.Net, 2), currencyCode),
                    new XElement(Cac + "TaxTotal",
                        Amount("TaxAmount", Math.Round(l.Vat, 2), currencyCode),
                        new XElement(Cac + "TaxSubtotal",
                            Amount("TaxAmount", Math.Round(l.Vat, 2), currencyCode),
                            new XElement(Cbc + "Percent", Num(l.VatRate)),
                            new XElement(Cac + "TaxCategory", new XElement(Cac + "TaxScheme", new XElement(Cbc + "Name", "KDV"), new XElement(Cbc + "TaxTypeCode", "0015"))))),
                    new XElement(Cac + "Item", new XElement(Cbc + "Name", l.Name ?? "")),
                    new XElement(Cac + "Price", Amount("PriceAmount", l.UnitPrice, currencyCode)))));
            // The explicit declaration is what DocumentBody puts in front of the serialized XML.
            return new XDocument(new XDeclaration("1.0", "UTF-8", null), root);
        }

        private static XDocument BuildDespatchUbl(string uuid, string documentId, DateTime issueDate, string senderVkn, string senderName,
            string receiverVkn, string receiverName, List<UblLine> lines)
        {
            // The despatch advice carries only quantities and item names: no prices, taxes or tax
            // office.
            var root = new XElement(UblDespatch + "DespatchAdvice",
                new XAttribute(XNamespace.Xmlns + "cbc", Cbc),
                new XAttribute(XNamespace.Xmlns + "cac", Cac),
                new XElement(Cbc + "UBLVersionID", "2.1"),
                new XElement(Cbc + "CustomizationID", "TR1.2.1"),
                new XElement(Cbc + "ProfileID", "TEMELIRSALIYE"),
                new XElement(Cbc + "ID", documentId),
                new XElement(Cbc + "UUID", uuid),
                new XElement(Cbc + "IssueDate", issueDate.ToString("yyyy-MM-dd")),
                new XElement(Cbc + "DespatchAdviceTypeCode", "SEVK"),
                new XElement(Cbc + "LineCountNumeric", lines.Count),
                Party("DespatchSupplierParty", senderVkn, senderName, null),
                Party("DeliveryCustomerParty", receiverVkn, receiverName, null),
                lines.Select((l, i) => new XElement(Cac + "DespatchLine",
                    new XElement(Cbc + "ID", i + 1),
                    new XElement(Cbc + "DeliveredQuantity", new XAttribute("unitCode", "C62"), Num(l.Quantity)),
                    new XElement(Cac + "Item", new XElement(Cbc + "Name", l.Name ?? "")))));
            return new XDocument(new XDeclaration("1.0", "UTF-8", null), root);
        }

        private static XElement Party(string role, string vkn, string name, string taxOffice)
        {
            // An identifier of exactly 11 characters is labelled TCKN. Anything else, including
            // null or empty, is labelled VKN.
            string scheme = (vkn ?? "").Length == 11 ? "TCKN" : "VKN";
            return new XElement(Cac + role,
                new XElement(Cac + "Party",
                    new XElement(Cac + "PartyIdentification", new XElement(Cbc + "ID", new XAttribute("schemeID", scheme), vkn)),
                    new XElement(Cac + "PartyName", new XElement(Cbc + "Name", name ?? "")),
                    taxOffice == null ? null : new XElement(Cac + "PartyTaxScheme", new XElement(Cac + "TaxScheme", new XElement(Cbc + "Name", taxOffice)))));
        }

        private static XElement Amount(string name, decimal value, string currencyCode)
        {
            return new XElement(Cbc + name, new XAttribute("currencyID", currencyCode), Num(value));
        }

        private static string Num(decimal value)
        {
            // Trailing zeros are dropped and at most 8 decimals are kept, using invariant culture:
            // 12.50 becomes "12.5" and 100 becomes "100".
            return value.ToString("0.########", CultureInfo.InvariantCulture);
        }

        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, JObject body, CancellationToken cancellationToken)
        {
            // The client logs in before the request when there is no token yet or the early expiry
            // time has passed.
            if (string.IsNullOrEmpty(_token) || DateTime.Now >= _tokenExpiry)
                await EnsureSessionAsync(cancellationToken).ConfigureAwait(false);

            HttpResponseMessage response = await _http.SendAsync(CreateRequest(method, path, body), cancellationToken).ConfigureAwait(false);
            // On a 401 the first response is disposed, a fresh login is done and a new request
            // message is built, because a request message cannot be sent twice. There is only one
            // retry; a second 401 is returned to the caller unchanged.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                response.Dispose();
                await EnsureSessionAsync(cancellationToken).ConfigureAwait(false);
                response = await _http.SendAsync(CreateRequest(method, path, body), cancellationToken).ConfigureAwait(false);
            }
            return response;
        }

        private HttpRequestMessage CreateRequest(HttpMethod method, string path, JObject body)
        {
            // Each request takes the current token and BaseUrl at the time it is built, so a retry
            // picks up the token from a new login.
            var request = new HttpRequestMessage(method, BaseUrl + path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
            if (body != null)
                request.Content = JsonContent(body);
            return request;
        }

        /// <summary>
        /// Non-success statuses are turned into a failed JsonReply rather than an exception.
        /// Network errors and timeouts from HttpClient are not caught here.
        /// </summary>
        private async Task<JsonReply> SendJsonAsync(HttpMethod method, string path, JObject body, CancellationToken cancellationToken)
        {
            using (var response = await SendAsync(method, path, body, cancellationToken).ConfigureAwait(false))
            {
                string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    // The error code is the JSON "code" field when the body has one. Otherwise it
                    // is the numeric status, for example "500". Non-JSON bodies are ignored.
                    string code = null;
                    try
                    {
                        code = (string)JObject.Parse(text)["code"];
                    }
                    catch (JsonException)
                    {
                    }
                    return new JsonReply { IsSuccess = false, ErrorCode = code ?? ((int)response.StatusCode).ToString(), ErrorMessage = ErrorText(response, text) };
                }
                // An empty success body gives an empty JObject, so callers can index it and get
                // nulls. A non-empty success body must be a JSON object.
                return new JsonReply { IsSuccess = true, Json = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text) };
            }
        }

        private static string ErrorText(HttpResponseMessage response, string text)
        {
            try
            {
                // The JSON "message" field is preferred. Without it the text falls back to the
                // status line, such as "HTTP 503 Service Unavailable".
                string message = (string)JObject.Parse(text)["message"];
                if (!string.IsNullOrWhiteSpace(message))
                    return message;
            }
            catch (JsonException)
            {
            }
            return "HTTP " + (int)response.StatusCode + " " + response.ReasonPhrase;
        }

        private static StringContent JsonContent(JObject body)
        {
            // Every JSON body is sent compact, UTF-8 encoded, with content type application/json.
            return new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
        }

        public void Dispose()
        {
            // Disposing ends the shared HttpClient; no further calls can be made on this instance.
            _http.Dispose();
        }

        /// <summary>
        /// Json is set only on success; ErrorCode and ErrorMessage are set only on failure.
        /// </summary>
        private sealed class JsonReply
        {
            public bool IsSuccess { get; set; }
            public JObject Json { get; set; }
            public string ErrorCode { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// The amounts are computed and never stored: 2 × 50 at 20% gives Net 100, Vat 20 and Total
        /// 120.
        /// </summary>
        private sealed class UblLine
        {
            public string Name { get; set; }
            public decimal Quantity { get; set; }
            public decimal UnitPrice { get; set; }
            public decimal VatRate { get; set; }
            public decimal Net => Quantity * UnitPrice;
            public decimal Vat => Net * VatRate / 100m;
            public decimal Total => Net + Vat;
        }
    }
}
