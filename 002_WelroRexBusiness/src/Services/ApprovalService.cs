/*
 * Runs multi-step approval workflows for documents, driven by active ApprovalRule rows that are
 * matched by document type and an optional amount range and taken in ascending StepOrder.
 * SubmitForApproval cancels any pending requests for the document and opens a request for the
 * first matching step. Approve closes the current request and opens the next step's request, if
 * one matches, so a document builds one request row per step. Every method works on a
 * caller-supplied context and never calls SaveChanges, so the caller must save to persist
 * additions and status changes. Role membership is read directly with ADO.NET from user and role
 * tables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Data.Entity;
using System.Data.SqlClient;
using WelroRex.Core.Entities;
using WelroRex.Data;

namespace WelroRex.Business.Services
{
    public static class ApprovalService
    {
        public static List<ApprovalRule> GetMatchingRules(SuiteDbContext context, ApprovalDocumentType docType, decimal? amount)
        {
            // The type filter and step ordering run in the database, and the amount filter runs in
            // memory on the loaded list.
            var rules = context.approvalRules
                .Where(r => r.IsActive && r.DocumentType == docType)
                .OrderBy(r => r.StepOrder)
                .ToList();

            // Bounds are inclusive and a null bound is open. Example: a rule with Min 1000 and Max
            // 5000 matches 5000 but not 5000.01. A null amount skips range filtering, so every
            // active rule of the type matches.
            if (amount.HasValue)
            {
                rules = rules.Where(r =>
                    (!r.MinAmount.HasValue || amount.Value >= r.MinAmount.Value) &&
                    (!r.MaxAmount.HasValue || amount.Value <= r.MaxAmount.Value)
                ).ToList();
            }

            return rules;
        }

        public static bool RequiresApproval(SuiteDbContext context, ApprovalDocumentType docType, decimal? amount)
        {
            // True when at least one active rule matches, which is the same test SubmitForApproval
            // uses to decide whether to create a request.
            return GetMatchingRules(context, docType, amount).Any();
        }

        public static ApprovalRequest SubmitForApproval(SuiteDbContext context, ApprovalDocumentType docType, int documentId, string documentNumber, decimal? documentAmount, string requestedBy)
        {
            var rules = GetMatchingRules(context, docType, documentAmount);
            // Returns null when no rule matches, meaning the document needs no approval.
            if (!rules.Any())
                return null;

            // Earlier pending requests are marked Cancelled first so that a resubmitted document
            // has only the new request pending.
            CancelPendingRequests(context, docType, documentId);

            var firstRule = rules.First();
            var request = new ApprovalRequest
            {
                DocumentType = docType,
                DocumentId = documentId,
                DocumentNumber = documentNumber,
                DocumentAmount = documentAmount,
                ApprovalRuleId = firstRule.ID,
                CurrentStepOrder = firstRule.StepOrder,
                Status = ApprovalStatus.Pending,
                RequestedBy = requestedBy,
                RequestDate = DateTime.Now,
                CreatedDate = DateTime.Now,
                CreatedBy = requestedBy
            };

            // Only one of the role or user field is filled, and the other is nulled;
            // CanUserApprove and GetApproverDisplayText rely on which one is set.
            if (firstRule.ApproverType == ApproverType.Role)
            {
                request.ApproverRoleName = firstRule.ApproverRoleName;
                request.ApproverUserLogin = null;
            }
            else
            {
                request.ApproverUserLogin = firstRule.ApproverUserLogin;
                request.ApproverRoleName = null;
            }

            // Added to the context only; it gets an ID and is persisted when the caller saves.
            context.approvalRequests.Add(request);

            string approverDisplay = firstRule.ApproverType == ApproverType.Role
                ? "[Rol: " + firstRule.ApproverRoleName + "]"
                : firstRule.ApproverUserLogin;
            Trace.TraceInformation("[ApprovalService] " + string.Format("Onay talebi oluşturuldu: {0} #{1} -> {2}", docType, documentNumber, approverDisplay));

            return request;
        }

        /// <summary>
        /// Returns true only when this approval completes the chain. It returns false both when a
        /// next-step request was created and when the request is missing or not Pending.
        /// </summary>
        public static bool Approve(SuiteDbContext context, int requestId, string approverUserLogin, string note)
        {
            var request = context.approvalRequests.Find(requestId);
            if (request == null || request.Status != ApprovalStatus.Pending)
                return false;

            request.Status = ApprovalStatus.Approved;
            request.DecisionDate = DateTime.Now;
            request.DecisionNote = note;
            // The login of the user who decided overwrites the approver field, so on a role-based
            // request it now holds that user.
            request.ApproverUserLogin = approverUserLogin;
            request.ModifiedBy = approverUserLogin;
            request.ModifiedDate = DateTime.Now;

            Trace.TraceInformation("[ApprovalService] " + string.Format("Onaylandı: {0} #{1} by {2}", request.DocumentType, request.DocumentNumber, approverUserLogin));

            // Finds later steps by StepOrder greater than the current one and applies the same
            // inclusive amount-range filter as GetMatchingRules, against the amount stored on the
            // request.
            var nextRules = context.approvalRules
                .Where(r => r.IsActive && r.DocumentType == request.DocumentType && r.StepOrder > request.CurrentStepOrder)
                .OrderBy(r => r.StepOrder)
                .ToList();

            if (request.DocumentAmount.HasValue)
            {
                nextRules = nextRules.Where(r =>
                    (!r.MinAmount.HasValue || request.DocumentAmount.Value >= r.MinAmount.Value) &&
                    (!r.MaxAmount.HasValue || request.DocumentAmount.Value <= r.MaxAmount.Value)
                ).ToList();
            }

            // Only the lowest remaining StepOrder gets a new Pending request; later steps are
            // reached by approving each one in turn.
            if (nextRules.Any())
            {
                var nextRule = nextRules.First();
                var nextRequest = new ApprovalRequest
                {
                    DocumentType = request.DocumentType,
                    DocumentId = request.DocumentId,
                    DocumentNumber = request.DocumentNumber,
                    DocumentAmount = request.DocumentAmount,
                    ApprovalRuleId = nextRule.ID,
                    CurrentStepOrder = nextRule.StepOrder,
                    Status = ApprovalStatus.Pending,
                    RequestedBy = request.RequestedBy,
                    RequestDate = DateTime.Now,
                    CreatedDate = DateTime.Now,
                    CreatedBy = approverUserLogin
                };

                if (nextRule.ApproverType == ApproverType.Role)
                {
                    nextRequest.ApproverRoleName = nextRule.ApproverRoleName;
                    nextRequest.ApproverUserLogin = null;
                }
                else
                {
                    nextRequest.ApproverUserLogin = nextRule.ApproverUserLogin;
                    nextRequest.ApproverRoleName = null;
                }

                context.approvalRequests.Add(nextRequest);

                string nextDisplay = nextRule.ApproverType == ApproverType.Role
                    ? "[Rol: " + nextRule.ApproverRoleName + "]"
                    : nextRule.ApproverUserLogin;
                Trace.TraceInformation("[ApprovalService] " + string.Format("Sonraki adım: {0} #{1} -> {2}", request.DocumentType, request.DocumentNumber, nextDisplay));

                return false;
            }

            return true;
        }

        /// <summary>
        /// Silently does nothing when the request is missing or not Pending. No further steps are
        /// created, so a rejection ends the chain.
        /// </summary>
        public static void Reject(SuiteDbContext context, int requestId, string approverUserLogin, string note)
        {
            var request = context.approvalRequests.Find(requestId);
            if (request == null || request.Status != ApprovalStatus.Pending)
                return;

            request.Status = ApprovalStatus.Rejected;
            request.DecisionDate = DateTime.Now;
            request.DecisionNote = note;
            request.ApproverUserLogin = approverUserLogin;
            request.ModifiedBy = approverUserLogin;
            request.ModifiedDate = DateTime.Now;

            Trace.TraceInformation("[ApprovalService] " + string.Format("Reddedildi: {0} #{1} by {2}", request.DocumentType, request.DocumentNumber, approverUserLogin));
        }

        /// <summary>
        /// Only Pending requests for this document change status, and ModifiedBy is not set here.
        /// Nothing is saved until the caller saves.
        /// </summary>
        public static void CancelPendingRequests(SuiteDbContext context, ApprovalDocumentType docType, int documentId)
        {
            var pending = context.approvalRequests
                .Where(r => r.DocumentType == docType && r.DocumentId == documentId && r.Status == ApprovalStatus.Pending)
                .ToList();

            foreach (var req in pending)
            {
                req.Status = ApprovalStatus.Cancelled;
                req.ModifiedDate = DateTime.Now;
            }
        }

        /// <summary>
        /// Sums requests addressed directly to the login and Pending requests addressed to any of
        /// the user's roles; the role query is skipped when the user has no roles.
        /// </summary>
        public static int GetPendingCount(SuiteDbContext context, string userLogin)
        {
            int directCount = context.approvalRequests
                .Count(r => r.ApproverUserLogin == userLogin && r.Status == ApprovalStatus.Pending);

            var userRoles = GetUserRoles(context.Database.Connection.ConnectionString, userLogin);
            if (!userRoles.Any())
                return directCount;

            int roleCount = context.approvalRequests
                .Count(r => r.ApproverRoleName != null && r.Status == ApprovalStatus.Pending && userRoles.Contains(r.ApproverRoleName));

            return directCount + roleCount;
        }

        /// <summary>
        /// A request targeted at a specific user ignores roles entirely, and role membership is
        /// checked only when no user login is set; any non-Pending status is always false.
        /// </summary>
        public static bool CanUserApprove(SuiteDbContext context, ApprovalRequest request, string userLogin)
        {
            if (request.Status != ApprovalStatus.Pending)
                return false;

            if (!string.IsNullOrEmpty(request.ApproverUserLogin))
                return string.Equals(request.ApproverUserLogin, userLogin, StringComparison.OrdinalIgnoreCase);

            if (!string.IsNullOrEmpty(request.ApproverRoleName))
            {
                var userRoles = GetUserRoles(context.Database.Connection.ConnectionString, userLogin);
                return userRoles.Contains(request.ApproverRoleName);
            }

            return false;
        }

        public static ApprovalStatus? GetDocumentApprovalStatus(SuiteDbContext context, ApprovalDocumentType docType, int documentId)
        {
            // The newest request by ID reflects the current state, for example Pending while a
            // later step is open; returns null when the document was never submitted.
            var latestRequest = context.approvalRequests
                .Where(r => r.DocumentType == docType && r.DocumentId == documentId)
                .OrderByDescending(r => r.ID)
                .FirstOrDefault();

            return latestRequest?.Status;
        }

        public static List<ApprovalRequest> GetDocumentHistory(SuiteDbContext context, ApprovalDocumentType docType, int documentId)
        {
            // Includes cancelled, rejected and approved rows as well as pending ones, one row per
            // step or submission, in request-time order.
            return context.approvalRequests
                .Where(r => r.DocumentType == docType && r.DocumentId == documentId)
                .OrderBy(r => r.RequestDate)
                .ToList();
        }

        /// <summary>
        /// Returns an empty list on any database error, after tracing it, so role-based checks then
        /// treat the user as having no roles instead of throwing.
        /// </summary>
        private static List<string> GetUserRoles(string connectionString, string userLogin)
        {
            var roles = new List<string>();
            try
            {
                using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand(@"
                        SELECT r.[Name]
                        FROM Bravatix_Roles r
                        JOIN Bravatix_UserRoles ur ON ur.RoleID = r.ID
                        JOIN Bravatix_Users u ON u.ID = ur.UserID
                        WHERE u.Username = @login", conn))
                    {
                        // The login is passed as a parameter instead of concatenated into the SQL
                        // text.
                        cmd.Parameters.AddWithValue("@login", userLogin);
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                                roles.Add(reader.GetString(0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("[ApprovalService.GetUserRoles] " + ex.Message);
            }
            return roles;
        }

        /// <summary>
        /// The role name in brackets takes precedence; otherwise the user login, or an empty string
        /// when neither is set.
        /// </summary>
        public static string GetApproverDisplayText(ApprovalRequest request)
        {
            if (!string.IsNullOrEmpty(request.ApproverRoleName))
                return "[" + request.ApproverRoleName + "]";
            return request.ApproverUserLogin ?? "";
        }
    }
}
