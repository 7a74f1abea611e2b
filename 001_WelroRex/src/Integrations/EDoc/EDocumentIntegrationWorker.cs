/*
 * Runs a background loop that exchanges e-documents with a provider client and keeps local outbox,
 * inbox, status-history and alias-cache tables in step with it. Start launches one runner task,
 * which wakes every 30 seconds and runs each job whose own due time has passed: session renewal,
 * outbox sending, incoming pulls with invoice auto-matching, read marking, status queries and
 * alias refresh. Each job opens short-lived SuiteDbContext instances rather than sharing one, and
 * status strings stored on the rows carry work from one job to the next. Dispose cancels the
 * shared token and waits briefly for the runner to stop.
 */
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Data.ViewModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelroRex.Integrations.EDoc
{
    /// <summary>
    /// Owns a single runner task and the token source that stops it. Status values written here are
    /// what later queries select on: SENT outbox rows feed QueryStatusAsync, and PENDING inbox read
    /// marks feed MarkReadAsync.
    /// </summary>
    internal sealed class EDocumentIntegrationWorker : IDisposable
    {
        private readonly string _connectionString;
        /// <summary>
        /// When null, inbox rows and firm lookups fall back to MainForm.ActiveCompanyId each time
        /// they need a company.
        /// </summary>
        private readonly int? _companyId;
        private readonly IEDocumentProviderClient _providerClient;
        private readonly CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Stays null until Start runs, which is how Start ignores repeated calls.
        /// </summary>
        private Task _runner;

        public EDocumentIntegrationWorker(string connectionString, int? companyId = null, IEDocumentProviderClient providerClient = null)
        {
            _connectionString = connectionString;
            _companyId = companyId;
            // Without an injected client, the factory builds one from the same connection string
            // and company, so worker and client point at the same database.
            _providerClient = providerClient ?? EDocumentProviderClientFactory.Create(connectionString, _companyId);
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public void Start()
        {
            // Repeated calls after the first return early, so at most one loop runs per instance.
            if (_runner != null) return;

            // Task.Run keeps the loop off the caller's thread, and the token lets Dispose end it.
            _runner = Task.Run(() => RunAsync(_cancellationTokenSource.Token));
        }

        private async Task RunAsync(CancellationToken cancellationToken)
        {
            // Every due time starts at the current time, so each job runs on the first pass.
            DateTime now = DateTime.Now;
            DateTime nextOutbox = now;
            DateTime nextIncoming = now;
            DateTime nextReadMark = now;
            DateTime nextStatus = now;
            DateTime nextAlias = now;
            DateTime nextSession = now;

            while (!cancellationToken.IsCancellationRequested)
            {
                // Due times are only checked on each 30-second wake, so a job set for 1 minute
                // actually repeats after one to about one and a half minutes.
                now = DateTime.Now;

                try
                {
                    // The session is renewed first so that the jobs later in the same pass run
                    // against a live session.
                    if (now >= nextSession)
                    {
                        await _providerClient.EnsureSessionAsync(cancellationToken).ConfigureAwait(false);
                        // Each next-due time is only moved forward after its job returns normally.
                        // If a job throws, the catch below skips the rest of that pass, and the
                        // failed job runs again on the next tick about 30 seconds later.
                        nextSession = now.AddMinutes(30);
                    }

                    if (now >= nextOutbox)
                    {
                        await ProcessOutboxAsync(cancellationToken).ConfigureAwait(false);
                        nextOutbox = now.AddMinutes(1);
                    }

                    if (now >= nextIncoming)
                    {
                        await PullIncomingAsync(cancellationToken).ConfigureAwait(false);
                        nextIncoming = now.AddMinutes(15);
                    }

                    if (now >= nextReadMark)
                    {
                        await MarkReadAsync(cancellationToken).ConfigureAwait(false);
                        nextReadMark = now.AddMinutes(1);
                    }

                    if (now >= nextStatus)
                    {
                        await QueryStatusAsync(cancellationToken).ConfigureAwait(false);
                        nextStatus = now.AddHours(4);
                    }

                    if (now >= nextAlias)
                    {
                        await RefreshAliasCacheAsync(cancellationToken).ConfigureAwait(false);
                        nextAlias = now.AddHours(2);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is logged with its text cut to 2000 characters, and the loop
                    // carries on rather than ending the runner.
                    EDocumentDiagnostics.Log("Worker.Run", "loop-exception error=" + EDocumentDiagnostics.Trim(ex.ToString(), 2000));
                }

                // When the token is cancelled this delay throws, and because it sits outside the
                // try the exception ends RunAsync. Dispose waits on that ending.
                await Task.Delay(TimeSpan.FromSeconds(30), cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Works in two phases. First it claims up to 20 due rows by setting them to PROCESSING in
        /// a single save. Then it sends each one and records the result in a fresh context, so
        /// every row's outcome is saved on its own.
        /// </summary>
        private async Task ProcessOutboxAsync(CancellationToken cancellationToken)
        {
            DateTime now;
            List<EDocumentOutbox> pending;

            using (SuiteDbContext context = new SuiteDbContext(_connectionString))
            {
                now = DateTime.Now;
                // PENDING rows and RETRY rows whose NextRetryDate has passed or is null are due.
                // Ordering by ID sends older rows first.
                pending = context.Set<EDocumentOutbox>()
                    .Where(x => (x.Status == "PENDING" || x.Status == "RETRY") && (x.NextRetryDate == null || x.NextRetryDate <= now))
                    .OrderBy(x => x.ID)
                    .Take(20)
                    .ToList();

                foreach (EDocumentOutbox item in pending)
                {
                    item.Status = "PROCESSING";
                    item.LastAttemptDate = now;
                    item.UpdateDate = now;
                }

                // This save marks the batch as PROCESSING before any send, so the next pass's
                // query does not select these rows again while they are in flight.
                context.SaveChanges();
            }

            EDocumentDiagnostics.Log("Worker.Outbox", string.Format("batch-selected count={0}", pending.Count));

            foreach (EDocumentOutbox item in pending)
            {
                // On cancellation the loop stops before the next send. Rows already sent keep the
                // results saved for them.
                if (cancellationToken.IsCancellationRequested) break;
                EDocumentDiagnostics.Log("Worker.Outbox",
                    string.Format("send-start outboxId={0}, status={1}, retryCount={2}, type={3}, uuid={4}",
                        item.ID, item.Status, item.RetryCount, item.DocumentType, item.DocumentUuid));

                ProviderSendResult result;
                try
                {
                    result = await _providerClient.SendAsync(item, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    EDocumentDiagnostics.Log("Worker.Outbox",
                        string.Format("send-exception outboxId={0}, error={1}", item.ID, EDocumentDiagnostics.Trim(ex.ToString(), 1200)));
                    // A throwing send is turned into an ordinary failure result, so one bad item
                    // counts as a failed attempt and the rest of the batch is still sent.
                    result = new ProviderSendResult { IsSuccess = false, ErrorMessage = ex.Message };
                }

                EDocumentDiagnostics.Log("Worker.Outbox",
                    string.Format("send-result outboxId={0}, success={1}, final={2}, txnId={3}, error={4}",
                        item.ID, result.IsSuccess, result.IsFinal, result.ProviderTxnId, EDocumentDiagnostics.Trim(result.ErrorMessage, 1200)));
                using (SuiteDbContext context = new SuiteDbContext(_connectionString))
                {
                    // The row is reloaded by ID instead of reusing the claimed entity, because the
                    // first context has already been disposed. If the row has since been removed,
                    // the item is skipped.
                    EDocumentOutbox record = context.Set<EDocumentOutbox>().FirstOrDefault(x => x.ID == item.ID);
                    if (record == null) continue;

                    // Every attempt counts, successful or not, and the provider's txn id, error
                    // code and message overwrite the earlier values, even when they are null.
                    record.RetryCount++;
                    record.IntTxnId = result.ProviderTxnId;
                    record.ErrorCode = result.ErrorCode;
                    record.LastError = result.ErrorMessage;
                    record.UpdateDate = DateTime.Now;

                    if (result.IsSuccess)
                    {
                        // A success that the provider reports as final ends the row. Otherwise it
                        // becomes SENT and waits for QueryStatusAsync to settle it.
                        record.Status = result.IsFinal ? "FINAL_SUCCEED" : "SENT";
                        record.NextRetryDate = null;
                    }
                    else
                    {
                        // Backoff grows by 2 minutes per attempt, capped at 30. For example, a
                        // third failed attempt gives RetryCount 3 and a retry 6 minutes later.
                        // When the count reaches 10 the row becomes FINAL_FAILED with no retry
                        // date.
                        bool isFinal = record.RetryCount >= 10;
                        record.Status = isFinal ? "FINAL_FAILED" : "RETRY";
                        record.NextRetryDate = isFinal ? (DateTime?)null : DateTime.Now.AddMinutes(Math.Min(30, record.RetryCount * 2));
                    }

                    context.SaveChanges();
                    EDocumentDiagnostics.Log("Worker.Outbox",
                        string.Format("db-update outboxId={0}, status={1}, retryCount={2}, nextRetry={3}",
                            record.ID, record.Status, record.RetryCount, record.NextRetryDate.HasValue ? record.NextRetryDate.Value.ToString("yyyy-MM-dd HH:mm:ss") : "null"));
                }
            }
        }

        private async Task PullIncomingAsync(CancellationToken cancellationToken)
        {
            // Invoices are pulled before despatch advices. If the invoice pull throws, despatch
            // advices wait for the next run.
            await PullIncomingByTypeAsync("INVOICE", cancellationToken).ConfigureAwait(false);
            await PullIncomingByTypeAsync("DESPATCHADVICE", cancellationToken).ConfigureAwait(false);
        }

        private async Task PullIncomingByTypeAsync(string documentType, CancellationToken cancellationToken)
        {
            // Pages through the provider 100 documents at a time. A full page of 100 asks for
            // another, while a page of 37, for example, ends the loop once it is stored.
            bool pullMore = true;
            while (pullMore && !cancellationToken.IsCancellationRequested)
            {
                IReadOnlyList<ProviderIncomingDocument> incoming = await _providerClient.PullIncomingAsync(documentType, 100, cancellationToken).ConfigureAwait(false);

                pullMore = incoming.Count >= 100;

                // An empty page means nothing is left to store.
                if (incoming.Count == 0) break;

                using (SuiteDbContext context = new SuiteDbContext(_connectionString))
                {
                    foreach (ProviderIncomingDocument item in incoming)
                    {
                        // A document is new only if no inbox row exists with the same type and
                        // UUID. Existing rows are left untouched, so pulling the same page again
                        // adds nothing.
                        bool exists = context.Set<EDocumentInbox>()
                            .Any(x => x.DocumentType == item.DocumentType && x.DocumentUuid == item.DocumentUuid);

                        if (!exists)
                        {
                            // TICARI FATURA onay deadline hesapla: fatura tarihi + 8 gun
                            string profileId = item.ProfileId;
                            // Only the TICARIFATURA profile, compared without regard to case, gets
                            // a deadline, and only when an issue date is present. An invoice
                            // issued on the 1st gets a deadline on the 9th at the same time of
                            // day.
                            DateTime? responseDeadline = null;
                            if (string.Equals(profileId, "TICARIFATURA", StringComparison.OrdinalIgnoreCase) && item.IssueDate.HasValue)
                                responseDeadline = item.IssueDate.Value.AddDays(8);

                            // New rows start with read mark PENDING, so MarkReadAsync reports them
                            // to the provider. Response status is PENDING only for TICARIFATURA.
                            // Direction defaults to IN when the provider leaves it blank.
                            context.Set<EDocumentInbox>().Add(new EDocumentInbox()
                            {
                                DocumentType = item.DocumentType,
                                DocumentUuid = item.DocumentUuid,
                                DocumentId = item.DocumentId,
                                Direction = string.IsNullOrWhiteSpace(item.Direction) ? "IN" : item.Direction,
                                SenderVkn = item.SenderVkn,
                                ReceiverVkn = item.ReceiverVkn,
                                IssueDate = item.IssueDate,
                                HeaderJson = item.HeaderJson,
                                ContentPath = item.ContentPath,
                                ReadMarkStatus = "PENDING",
                                ProfileId = profileId,
                                ResponseStatus = string.Equals(profileId, "TICARIFATURA", StringComparison.OrdinalIgnoreCase) ? "PENDING" : null,
                                ResponseDeadline = responseDeadline,
                                SenderTitle = item.SenderTitle,
                                TotalAmount = item.TotalAmount,
                                CurrencyCode = item.CurrencyCode,
                                CreateDate = DateTime.Now,
                                UpdateDate = DateTime.Now,
                                CompanyId = _companyId ?? MainForm.ActiveCompanyId
                            });
                        }
                    }
                    // Saving before auto-matching lets the match query find the rows just inserted
                    // in this same page.
                    context.SaveChanges();

                    // Auto-match: gelen fatura tutari + firma + tarih uyumu
                    if (string.Equals(documentType, "INVOICE", StringComparison.OrdinalIgnoreCase))
                        TryAutoMatchInvoices(context, incoming);
                }
            }
        }

        /// <summary>
        /// For each incoming invoice that has an amount, an issue date and a sender tax number,
        /// finds an inbox row that is still unmatched. It then looks up the firm with that tax
        /// number in the current company and links the first purchase invoice (InvoiceType.Alis) of
        /// that firm on the same date whose grand total is within 1 percent of the amount.
        /// </summary>
        private void TryAutoMatchInvoices(SuiteDbContext context, IReadOnlyList<ProviderIncomingDocument> incoming)
        {
            try
            {
                foreach (ProviderIncomingDocument item in incoming)
                {
                    // Documents missing any of the three matching inputs are skipped, not failed.
                    if (!item.TotalAmount.HasValue || !item.IssueDate.HasValue || string.IsNullOrWhiteSpace(item.SenderVkn))
                        continue;

                    EDocumentInbox inboxRecord = context.Set<EDocumentInbox>()
                        .FirstOrDefault(x => x.DocumentType == item.DocumentType && x.DocumentUuid == item.DocumentUuid && x.MatchedInvoiceId == null);
                    // A null here means the row already has a match or was never stored, so
                    // earlier links are never overwritten.
                    if (inboxRecord == null) continue;

                    var companyId = _companyId ?? MainForm.ActiveCompanyId;
                    Firm firm = context.firms.FirstOrDefault(f => f.TaxNumber == item.SenderVkn && f.CompanyId == companyId);
                    if (firm == null) continue;

                    // Only the calendar date is kept, so the comparison is against invoices dated
                    // on that day.
                    DateTime issueDate = item.IssueDate.Value.Date;
                    decimal totalAmount = item.TotalAmount.Value;
                    // For an amount of 1000, the tolerance is 10, so grand totals from 990 through
                    // 1010 match.
                    decimal tolerance = totalAmount * 0.01m; // 1% tolerans

                    InvoiceListViewModel matched = context.invoiceListViews
                        .FirstOrDefault(inv => inv.FirmId == firm.ID
                            && inv.InvoiceDate == issueDate
                            && inv.GrandTotal >= totalAmount - tolerance && inv.GrandTotal <= totalAmount + tolerance
                            && inv.InvoiceType == InvoiceType.Alis);

                    if (matched != null)
                    {
                        inboxRecord.MatchedInvoiceId = matched.ID;
                        inboxRecord.UpdateDate = DateTime.Now;
                    }
                }

                // All links found for the page are saved together once the loop ends.
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed here, so a matching failure does not undo the
                // inbox rows already saved or stop the pull loop.
                EDocumentDiagnostics.Log("Worker.AutoMatch", "error=" + EDocumentDiagnostics.Trim(ex.ToString(), 500));
            }
        }

        private async Task MarkReadAsync(CancellationToken cancellationToken)
        {
            await MarkReadByTypeAsync("INVOICE", cancellationToken).ConfigureAwait(false);
            await MarkReadByTypeAsync("DESPATCHADVICE", cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes up to 100 inbox rows of one type whose read mark is PENDING, reports them to the
        /// provider, then marks them SENT. If the provider call throws, nothing is updated and the
        /// same rows are picked again on the next pass.
        /// </summary>
        private async Task MarkReadByTypeAsync(string documentType, CancellationToken cancellationToken)
        {
            List<EDocumentInbox> pending;
            using (SuiteDbContext context = new SuiteDbContext(_connectionString))
            {
                pending = context.Set<EDocumentInbox>()
                    .Where(x => x.DocumentType == documentType && x.ReadMarkStatus == "PENDING")
                    .OrderBy(x => x.ID)
                    .Take(100)
                    .ToList();
            }

            // Returning early when there are no rows avoids calling the provider with an empty
            // list.
            if (pending.Count == 0) return;

            await _providerClient.MarkAsReadAsync(documentType, pending, cancellationToken).ConfigureAwait(false);

            using (SuiteDbContext context = new SuiteDbContext(_connectionString))
            {
                // The rows are reloaded by ID in a new context, because the entities loaded
                // earlier belong to a disposed context and would not be tracked.
                List<int> ids = pending.Select(x => x.ID).ToList();
                List<EDocumentInbox> updates = context.Set<EDocumentInbox>().Where(x => ids.Contains(x.ID)).ToList();
                foreach (EDocumentInbox record in updates)
                {
                    record.ReadMarkStatus = "SENT";
                    record.UpdateDate = DateTime.Now;
                }
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Asks the provider about up to 200 outbox rows still in SENT or STATUS_PENDING. Each
        /// result updates the row's status and adds a history entry.
        /// </summary>
        private async Task QueryStatusAsync(CancellationToken cancellationToken)
        {
            List<EDocumentOutbox> checking;
            using (SuiteDbContext context = new SuiteDbContext(_connectionString))
            {
                checking = context.Set<EDocumentOutbox>()
                    .Where(x => x.Status == "SENT" || x.Status == "STATUS_PENDING")
                    .OrderBy(x => x.ID)
                    .Take(200)
                    .ToList();
            }

            // With nothing to check, or nothing returned, no context is opened for writing.
            if (checking.Count == 0) return;

            IReadOnlyList<ProviderStatusResult> statuses = await _providerClient.QueryStatusAsync(checking, cancellationToken).ConfigureAwait(false);
            if (statuses.Count == 0) return;

            using (SuiteDbContext context = new SuiteDbContext(_connectionString))
            {
                foreach (ProviderStatusResult status in statuses)
                {
                    // Results are matched back by document type and UUID, not by ID. A result with
                    // no matching row is ignored.
                    EDocumentOutbox record = context.Set<EDocumentOutbox>().FirstOrDefault(x => x.DocumentType == status.DocumentType && x.DocumentUuid == status.DocumentUuid);
                    if (record == null) continue;

                    // Only a final result settles the row, as FINAL_SUCCEED or FINAL_FAILED. Any
                    // other result moves it to STATUS_PENDING, which the next status query selects
                    // again.
                    record.Status = status.IsFinal ? (status.IsSuccess ? "FINAL_SUCCEED" : "FINAL_FAILED") : "STATUS_PENDING";
                    // A blank txn id from the provider keeps the one already stored.
                    record.IntTxnId = string.IsNullOrWhiteSpace(status.ProviderTxnId) ? record.IntTxnId : status.ProviderTxnId;
                    record.UpdateDate = DateTime.Now;

                    // A history row is added for every result, including repeated non-final ones,
                    // so the history records each poll.
                    context.Set<EDocumentStatusHistory>().Add(new EDocumentStatusHistory()
                    {
                        DocumentType = record.DocumentType,
                        DocumentUuid = record.DocumentUuid,
                        DocumentId = record.DocumentId,
                        Direction = record.Direction,
                        StatusCode = status.StatusCode,
                        StatusDescription = status.StatusDescription,
                        GibStatusCode = status.GibStatusCode,
                        GibStatusDescription = status.GibStatusDescription,
                        IntTxnId = status.ProviderTxnId,
                        StatusDate = status.StatusDate == DateTime.MinValue ? DateTime.Now : status.StatusDate,
                        CreateDate = DateTime.Now
                    });
                }
                // All row updates and history entries for the batch are saved together.
                context.SaveChanges();
            }
        }

        private async Task RefreshAliasCacheAsync(CancellationToken cancellationToken)
        {
            await RefreshAliasByTypeAsync("INVOICE", cancellationToken).ConfigureAwait(false);
            await RefreshAliasByTypeAsync("DESPATCHADVICE", cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches one document type's alias list, removes duplicates in memory, bulk-copies the
        /// rows into a temporary staging table, and merges them into the alias cache table. Cache
        /// rows the provider no longer returns are left as they are.
        /// </summary>
        private async Task RefreshAliasByTypeAsync(string documentType, CancellationToken cancellationToken)
        {
            IReadOnlyList<ProviderAliasRecord> aliases = await _providerClient.RefreshAliasesAsync(documentType, cancellationToken).ConfigureAwait(false);
            // An empty response returns before anything is staged or merged, so the cache is
            // unchanged.
            if (aliases.Count == 0) return;

            // Duplicate keys keep the last record in provider order. If two records share Vkn,
            // type, alias type and alias, the values of the later one win.
            List<ProviderAliasRecord> dedupedAliases = aliases
                .GroupBy(a => Tuple.Create(a.Vkn, a.DocumentType, a.AliasType, a.Alias))
                .Select(g => g.Last())
                .ToList();

            DateTime now = DateTime.Now;
            // The column names match the staging table below, and each column is mapped by name
            // for the bulk copy.
            DataTable dt = new DataTable();
            dt.Columns.Add("Vkn", typeof(string));
            dt.Columns.Add("DocumentType", typeof(string));
            dt.Columns.Add("AliasType", typeof(string));
            dt.Columns.Add("Alias", typeof(string));
            dt.Columns.Add("Title", typeof(string));
            dt.Columns.Add("Unit", typeof(string));
            dt.Columns.Add("RegisterTime", typeof(DateTime));
            dt.Columns.Add("IsActive", typeof(bool));
            dt.Columns.Add("LastSyncDate", typeof(DateTime));

            foreach (ProviderAliasRecord a in dedupedAliases)
            {
                DataRow row = dt.NewRow();
                // Null values become DBNull, which is how a DataTable row holds a database null.
                row["Vkn"] = (object)a.Vkn ?? DBNull.Value;
                row["DocumentType"] = (object)a.DocumentType ?? DBNull.Value;
                row["AliasType"] = (object)a.AliasType ?? DBNull.Value;
                row["Alias"] = (object)a.Alias ?? DBNull.Value;
                row["Title"] = (object)a.Title ?? DBNull.Value;
                row["Unit"] = (object)a.Unit ?? DBNull.Value;
                row["RegisterTime"] = a.RegisterTime.HasValue ? (object)a.RegisterTime.Value : DBNull.Value;
                row["IsActive"] = a.IsActive;
                // Every row from one refresh gets the same sync time.
                row["LastSyncDate"] = now;
                dt.Rows.Add(row);
            }

            // The staging table is a temporary # table, which exists only in this connection's
            // session. That is why the create, the bulk copy and the merge all use this single
            // open connection.
            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(_connectionString))
            {
                conn.Open();
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(
                    "CREATE TABLE #AliasStaging (" +
                    "    Vkn NVARCHAR(32) COLLATE DATABASE_DEFAULT NOT NULL," +
                    "    DocumentType NVARCHAR(32) COLLATE DATABASE_DEFAULT NOT NULL," +
                    "    AliasType NVARCHAR(8) COLLATE DATABASE_DEFAULT NOT NULL," +
                    "    Alias NVARCHAR(256) COLLATE DATABASE_DEFAULT NOT NULL," +
                    "    Title NVARCHAR(500) COLLATE DATABASE_DEFAULT NULL," +
                    "    Unit NVARCHAR(32) COLLATE DATABASE_DEFAULT NULL," +
                    "    RegisterTime DATETIME NULL," +
                    "    IsActive BIT NOT NULL," +
                    "    LastSyncDate DATETIME NOT NULL)", conn))
                {
                    cmd.ExecuteNonQuery();
                }

                using (System.Data.SqlClient.SqlBulkCopy bulkCopy = new System.Data.SqlClient.SqlBulkCopy(conn))
                {
                    bulkCopy.DestinationTableName = "#AliasStaging";
                    bulkCopy.ColumnMappings.Add("Vkn", "Vkn");
                    bulkCopy.ColumnMappings.Add("DocumentType", "DocumentType");
                    bulkCopy.ColumnMappings.Add("AliasType", "AliasType");
                    bulkCopy.ColumnMappings.Add("Alias", "Alias");
                    bulkCopy.ColumnMappings.Add("Title", "Title");
                    bulkCopy.ColumnMappings.Add("Unit", "Unit");
                    bulkCopy.ColumnMappings.Add("RegisterTime", "RegisterTime");
                    bulkCopy.ColumnMappings.Add("IsActive", "IsActive");
                    bulkCopy.ColumnMappings.Add("LastSyncDate", "LastSyncDate");
                    bulkCopy.WriteToServer(dt);
                }

                // The merge key is Vkn, DocumentType, AliasType and Alias. Matches have their
                // descriptive fields and sync date overwritten, and new keys are inserted.
                // ROW_NUMBER keeps a single staged row per key so that MERGE never meets the same
                // target row twice.
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(
                    ";WITH Deduped AS (" +
                    "    SELECT *, ROW_NUMBER() OVER (PARTITION BY Vkn, DocumentType, AliasType, Alias ORDER BY (SELECT NULL)) AS _rn" +
                    "    FROM #AliasStaging" +
                    ")" +
                    "MERGE [dbo].[Bravatix_EDocumentAliasCaches] AS T" +
                    " USING (SELECT Vkn, DocumentType, AliasType, Alias, Title, Unit, RegisterTime, IsActive, LastSyncDate FROM Deduped WHERE _rn = 1) AS S" +
                    " ON T.Vkn = S.Vkn AND T.DocumentType = S.DocumentType AND T.AliasType = S.AliasType AND T.Alias = S.Alias" +
                    " WHEN MATCHED THEN" +
                    "    UPDATE SET T.Title = S.Title, T.Unit = S.Unit, T.RegisterTime = S.RegisterTime, T.IsActive = S.IsActive, T.LastSyncDate = S.LastSyncDate" +
                    " WHEN NOT MATCHED THEN" +
                    "    INSERT (Vkn, DocumentType, AliasType, Alias, Title, Unit, RegisterTime, IsActive, LastSyncDate)" +
                    "    VALUES (S.Vkn, S.DocumentType, S.AliasType, S.Alias, S.Title, S.Unit, S.RegisterTime, S.IsActive, S.LastSyncDate);", conn))
                {
                    // The merge gets 60 seconds instead of the default command timeout.
                    cmd.CommandTimeout = 60;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Cancels first so that the pending delay or the loop check wakes the runner, then waits
        /// at most 3 seconds for it. The runner may still be running when this returns.
        /// </summary>
        public void Dispose()
        {
            _cancellationTokenSource.Cancel();
            try
            {
                // The wait can throw if the runner ended through cancellation or a fault. The
                // empty catch lets disposal go on regardless.
                _runner?.Wait(TimeSpan.FromSeconds(3));
            }
            catch
            {
            }
            // The token source is disposed only after the cancel and the wait.
            _cancellationTokenSource.Dispose();
        }
    }
}
