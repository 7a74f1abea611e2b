/*
 * Drives the program's user-management, approval-rule, pending-approval and approval-notification
 * screens end to end and checks each result both in the forms' grids and in the database. Each
 * test first sets `MainForm`'s static connection string and signed-in session, then opens a real
 * form and works its controls, which it finds by their field names. The dialogs that each click
 * raises are recorded into a message list, or answered, through `Dialogs` from the statically
 * imported `Warehouse2Tests`. The approval tests seed rules, firms and products directly through
 * `SuiteDbContext` and save quotes as a salesman, then switch the session back to the admin to
 * decide the requests. Rules a test adds are deleted in a `finally` block, so later tests on the
 * shared fixture database are not caught by them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Controls.Lookup;
using WelroRex.Core.Entities;
using WelroRex.Core.Helpers;
using WelroRex.Data;
using WelroRex.Forms;
using WelroRex.Forms.Approval;
using WelroRex.Forms.Security;
using WelroRex.Helpers;
using WelroRex.Licensing;
using WelroRex.Localization;
using WelroRex.Security;
using WelroRex.Services;
using Xunit;
using static WelroRex.Tests.Warehouse2Tests;

namespace WelroRex.Tests
{
    /// <summary>
    /// Yönetim: user management with roles, permissions and the licence's user limit, then the new user's
    /// login and authorization; approval rules, a quote above a rule's limit waiting for approval, the pending list
    /// (approve, reject, open the document) and the approval notifications. On a fresh machine's trial licence and
    /// databases set up by the program's start-up code (the first-run wizard's company and admin user).
    /// </summary>
    public class Settings3Tests : IClassFixture<FreshMachine>
    {
        /// <summary>
        /// One instance is shared by all tests of the class through `IClassFixture`, so every test
        /// except the first works on the same database and licence.
        /// </summary>
        private readonly FreshMachine machine;

        public Settings3Tests(FreshMachine machine)
        {
            this.machine = machine;
            // Expected messages are built with `LanguageManager.T` in the same language the forms
            // use, so the assertions follow the resource texts rather than literal strings.
            LanguageManager.Initialize("tr");
        }

        /// <summary>
        /// The fixture's database, which holds the first-run wizard's company and admin; the first
        /// test deliberately works in its own new database instead.
        /// </summary>
        private CompanyDatabase Db => machine.Database;

        [Fact]
        public void UserManagementCreatesAUserWithARoleOfTwoPermissionsWhoLogsInAndIsThenDeleted()
        {
            // a company's database where no user is defined yet: the trial licence allows one
            var db = new CompanyDatabase();
            // The company goes into the new, empty database, and its ID becomes the session's
            // company and is later compared with the login's choice.
            int companyId = AddCompany(db.ConnectionString, "SUBE", "Şube Ticaret");
            MainForm.ConnectionString = db.ConnectionString;
            // The session login "kurulum" is never stored in `Bravatix_Users` (the count there is
            // checked to be 0 before the first save), so the trial's one-user limit is not yet
            // used up.
            MainForm.SetAuthenticatedSession("kurulum", "Kurulum", companyId, "SUBE - Şube Ticaret");
            var messages = new List<string>();
            using (var form = new UserManagementForm { StartPosition = FormStartPosition.CenterScreen })
            {
                form.Show();
                // Lets the form's load handlers run before its grids and tabs are read.
                Application.DoEvents();

                // Roller: a role, then two of its screens' permissions
                var tabs = Field<TabControl>(form, "tabControl");
                tabs.SelectedTab = Field<TabPage>(form, "tabRoles");
                Application.DoEvents();
                // A handler that returns false for every dialog takes none of them over; the texts
                // they show still end up in `messages`, as the assertion below relies on.
                Dialogs(messages, d => false, () =>
                {
                    Field<SimpleButton>(form, "btnAddRole").PerformClick();
                    Field<TextEdit>(form, "txtRoleName").Text = "Satış Temsilcisi";
                    Field<TextEdit>(form, "txtRoleDesc").Text = "Teklif ve cari görüntüleme";
                    // This first save creates the role and gives the RoleCreated message; the
                    // second save below stores the checked permissions and gives RoleSaved, which
                    // is why the two messages come in that order.
                    Field<SimpleButton>(form, "btnSaveRole").PerformClick();
                });
                var perms = Field<GridView>(form, "viewPerms");
                // The "Select" column of a screen's row is stored as the permission key
                // `<screen>.Select`, as the query below shows for both Quotes and Firms.
                perms.SetRowCellValue(PermRow(perms, "Quotes"), "Select", true);
                perms.SetRowCellValue(PermRow(perms, "Firms"), "Select", true);
                Dialogs(messages, d => false, () => Field<SimpleButton>(form, "btnSaveRole").PerformClick());
                Assert.Equal(new[] { string.Format(LanguageManager.T("Form.UserManagement.RoleCreated"), "Satış Temsilcisi"),
                    LanguageManager.T("Form.UserManagement.RoleSaved") }, messages);
                // The query is ordered by `PermKey`, so "Firms.Select" comes first whichever row
                // was checked first.
                Assert.Equal(new[] { "Firms.Select", "Quotes.Select" }, Strings(db.ConnectionString, @"SELECT p.PermKey FROM Bravatix_RolePermissions rp
                    JOIN Bravatix_Permissions p ON p.ID = rp.PermissionID JOIN Bravatix_Roles r ON r.ID = rp.RoleID
                    WHERE r.Name = N'Satış Temsilcisi' ORDER BY p.PermKey"));

                // Kullanıcılar: an empty user name and a mismatched password are refused, then the user is created
                tabs.SelectedTab = Field<TabPage>(form, "tabUsers");
                Application.DoEvents();
                messages.Clear();
                Dialogs(messages, dialog =>
                {
                    // Only the user dialog is taken over; the validation messages it raises are
                    // not claimed and so are recorded in order.
                    if (dialog.GetType().Name != "UserEditDialog") return false;
                    // Accepting with every field empty gives UsernameRequired, and the table count
                    // proves that the refused accept wrote nothing.
                    Accept(dialog);
                    Assert.Equal(0, Count(db.ConnectionString, "Bravatix_Users"));
                    Field<TextEdit>(dialog, "txtUsername").Text = "satis";
                    Field<TextEdit>(dialog, "txtFullName").Text = "Ayşe Satış";
                    Field<TextEdit>(dialog, "txtPassword").Text = "Satis!2026";
                    // The confirmation differs from the password, so the next accept gives
                    // PasswordMismatch; the one after, with matching fields, creates the user and
                    // gives UserCreated.
                    Field<TextEdit>(dialog, "txtPasswordConfirm").Text = "Satis!2025";
                    Accept(dialog);
                    Field<TextEdit>(dialog, "txtPasswordConfirm").Text = "Satis!2026";
                    Accept(dialog);
                    return true;
                }, () => Field<SimpleButton>(form, "btnAddUser").PerformClick());
                Assert.Equal(new[] { LanguageManager.T("Form.UserManagement.UsernameRequired"), LanguageManager.T("Form.UserManagement.PasswordMismatch"),
                    string.Format(LanguageManager.T("Form.UserManagement.UserCreated"), "satis") }, messages);
                var users = Field<GridView>(form, "viewUsers");
                // One row only: the "kurulum" session login is not a stored user, so the grid
                // lists just the new user.
                Assert.Equal(1, users.RowCount);
                Assert.Equal("satis", users.GetRowCellValue(users.FocusedRowHandle, "Username"));

                // the role given to the user
                var roles = Field<CheckedListBoxControl>(form, "clbUserRoles");
                // Finds the role's item by its description; `Single` throws if the role is missing
                // or listed twice.
                roles.SetItemCheckState(Enumerable.Range(0, roles.Items.Count).Single(i => roles.Items[i].Description == "Satış Temsilcisi"), CheckState.Checked);
                messages.Clear();
                Dialogs(messages, d => false, () => Field<SimpleButton>(form, "btnSaveUserRoles").PerformClick());
                Assert.Equal(new[] { LanguageManager.T("Form.UserManagement.UserRolesSaved") }, messages);

                // changed: the full name; then its password reset
                messages.Clear();
                Dialogs(messages, dialog =>
                {
                    if (dialog.GetType().Name != "UserEditDialog") return false;
                    // The edit dialog opens on the focused user, which is the one just created.
                    Assert.Equal("satis", Field<TextEdit>(dialog, "txtUsername").Text);
                    Field<TextEdit>(dialog, "txtFullName").Text = "Ayşe Yılmaz";
                    Accept(dialog);
                    return true;
                }, () => Field<SimpleButton>(form, "btnEditUser").PerformClick());
                // The messages from the edit and the password reset are collected together, so the
                // list holds UserUpdated and then PasswordUpdated.
                Dialogs(messages, dialog =>
                {
                    if (dialog.GetType().Name != "PasswordResetDialog") return false;
                    Field<TextEdit>(dialog, "txtPassword").Text = "Yeni!2026";
                    Field<TextEdit>(dialog, "txtPasswordConfirm").Text = "Yeni!2026";
                    Accept(dialog);
                    return true;
                }, () => Field<SimpleButton>(form, "btnResetPassword").PerformClick());
                Assert.Equal(new[] { LanguageManager.T("Form.UserManagement.UserUpdated"),
                    string.Format(LanguageManager.T("Form.UserManagement.PasswordUpdated"), "satis") }, messages);
                Assert.Equal("Ayşe Yılmaz", db.Scalar("SELECT FullName FROM Bravatix_Users WHERE Username = N'satis'"));
                // The stored password is checked with `PasswordHelper.VerifyPassword`, not
                // compared as text, so the column holds the helper's stored form of the new
                // password.
                Assert.True(PasswordHelper.VerifyPassword("Yeni!2026", (string)db.Scalar("SELECT Password FROM Bravatix_Users WHERE Username = N'satis'")));

                // the user logs in with the new password and is allowed exactly the role's screens
                using (var login = new LoginForm(db.ConnectionString) { StartPosition = FormStartPosition.CenterScreen })
                {
                    login.Show();
                    Application.DoEvents();
                    var company = Field<ComboBoxEdit>(login, "cmbCompany");
                    // The company combo lists entries as "Code - Name", built from the values
                    // given to `AddCompany`.
                    company.SelectedIndex = company.Properties.Items.IndexOf("SUBE - Şube Ticaret");
                    Field<TextEdit>(login, "txtUsername").Text = "satis";
                    Field<TextEdit>(login, "txtPassword").Text = "Yeni!2026";
                    messages.Clear();
                    Dialogs(messages, d => false, () => Field<SimpleButton>(login, "btnLogin").PerformClick());
                    // An empty list means the login raised no dialog, which is why the
                    // `DialogResult` and the selected values can be checked next.
                    Assert.Empty(messages);
                    Assert.Equal(DialogResult.OK, login.DialogResult);
                    Assert.Equal("Ayşe Yılmaz", login.SelectedUserName);
                    Assert.Equal(companyId, login.SelectedCompanyId);
                    // The profile is built from the roles stored for the login. Quotes and Firms
                    // pass for their default action because only "Select" was saved; Insert on
                    // Quotes, Invoices and UserManagement are refused because the role holds no
                    // such permission.
                    var profile = AuthorizationService.BuildForUser(login.SelectedUserLogin, db.ConnectionString);
                    Assert.True(profile.HasPermission(AppPermission.Quotes));
                    Assert.True(profile.HasPermission(AppPermission.Firms));
                    Assert.False(profile.HasPermission(AppPermission.Quotes, PermissionAction.Insert));
                    Assert.False(profile.HasPermission(AppPermission.Invoices));
                    Assert.False(profile.HasPermission(AppPermission.UserManagement));
                }

                // deleted, after the program's question
                messages.Clear();
                // Both the confirmation question and the result message are recorded; the user's
                // row is gone afterwards, so the question did not stop the deletion.
                Dialogs(messages, d => false, () => Field<SimpleButton>(form, "btnDeleteUser").PerformClick());
                Assert.Equal(new[] { string.Format(LanguageManager.T("Form.UserManagement.DeleteUserConfirm"), "satis"),
                    string.Format(LanguageManager.T("Form.UserManagement.UserDeleted"), "satis") }, messages);
                Assert.Equal(0, users.RowCount);
                Assert.Equal(0, Count(db.ConnectionString, "Bravatix_Users"));
                // The user's role links disappear together with the user.
                Assert.Equal(0, Count(db.ConnectionString, "Bravatix_UserRoles"));
            }
        }

        [Fact]
        public void TrialLicenceAllowsOneActiveUserSoASecondIsRefusedBeforeItsDialog()
        {
            Assert.True(LicenseManager.IsTrial);
            // The trial licence allows one user, and the fixture's admin is already stored, so the
            // limit is reached before the button is clicked.
            Assert.Equal(1, LicenseManager.Current.MaxUsers);
            SignInAdmin();
            var messages = new List<string>();
            var opened = new List<Form>();
            using (var form = new UserManagementForm { StartPosition = FormStartPosition.CenterScreen })
            {
                form.Show();
                Application.DoEvents();
                // The admin is the first and only row of the user grid.
                Assert.Equal(FreshMachine.Admin, Field<GridView>(form, "viewUsers").GetRowCellValue(0, "Username"));
                // Every dialog that opens is collected in `opened`, and none is taken over, so any
                // message is still recorded.
                Dialogs(messages, dialog => { opened.Add(dialog); return false; }, () => Field<SimpleButton>(form, "btnAddUser").PerformClick());
            }
            // No form opened at all: the limit is checked before the user dialog is created.
            Assert.Empty(opened);
            // Both format arguments are 1 here, since one user exists and one is allowed.
            Assert.Equal(new[] { string.Format(LanguageManager.T("License.MaxUsersReached"), 1, 1) }, messages);
            Assert.Equal(1, Count(Db.ConnectionString, "Bravatix_Users"));
        }

        [Fact]
        public void ApprovalRulesAreCreatedChangedAndDeletedAndANamelessRuleIsRefused()
        {
            SignInAdmin();
            var messages = new List<string>();
            using (var list = OpenList(new ApprovalRuleListForm()))
            {
                var view = MainView(list);
                // The rules already present (whatever earlier tests left) form the baseline for
                // the row-count checks below.
                int before = view.RowCount;
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is ApprovalRuleProcessForm rule)) return false;
                    // Saving with an empty name is refused with RuleNameRequired, which is the
                    // first recorded message, and the unchanged table count shows nothing was
                    // written.
                    Click(rule, "btnSave");
                    Assert.Equal(before, Count(Db.ConnectionString, "Bravatix_ApprovalRules"));
                    Get<TextEdit>(rule, "txtRuleName").Text = "Büyük sipariş";
                    // The combo's index is the enum value cast to `int`, so the combo's items must
                    // follow the order of `ApprovalDocumentType`.
                    Get<ComboBoxEdit>(rule, "cmbDocumentType").SelectedIndex = (int)ApprovalDocumentType.Order;
                    Get<SpinEdit>(rule, "txtMinAmount").Value = 5000m;
                    Get<ComboBoxEdit>(rule, "cmbApprover").SelectedItem = FreshMachine.Admin;
                    Click(rule, "btnSave");
                    return true;
                }, () => Click(list, "btnNew"));
                Assert.Equal(LanguageManager.T("Approval.RuleNameRequired"), messages.First());
                // The list refreshes after the dialog closes, so the test waits until it shows
                // exactly one more row.
                Pump(() => view.RowCount == before + 1);
                int handle = Enumerable.Range(0, view.RowCount).Single(h => Equals(view.GetRowCellValue(h, "RuleName"), "Büyük sipariş"));
                Assert.Equal(ApprovalDocumentType.Order, view.GetRowCellValue(handle, "DocumentType"));
                Assert.Equal(5000m, view.GetRowCellValue(handle, "MinAmount"));
                Assert.Equal(FreshMachine.Admin, view.GetRowCellValue(handle, "ApproverUserLogin"));
                // The rule's ID is kept so it can be found again in the database and in the
                // refreshed grid.
                int id = (int)view.GetRowCellValue(handle, "ID");

                // changed: approved by the Admin role, from 7500 on
                view.FocusedRowHandle = handle;
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is ApprovalRuleProcessForm rule)) return false;
                    Assert.Equal("Büyük sipariş", Get<TextEdit>(rule, "txtRuleName").Text);
                    Get<SpinEdit>(rule, "txtMinAmount").Value = 7500m;
                    // Switching the approver to a role is expected to clear the single-user
                    // approver, as the `Null` check on `ApproverUserLogin` shows.
                    Get<ComboBoxEdit>(rule, "cmbApproverType").SelectedIndex = (int)ApproverType.Role;
                    Get<ComboBoxEdit>(rule, "cmbApproverRole").SelectedItem = "Admin";
                    Click(rule, "btnSave");
                    return true;
                }, () => Click(list, "btnEdit"));
                using (var ctx = new SuiteDbContext(Db.ConnectionString))
                {
                    var saved = ctx.approvalRules.Find(id);
                    Assert.Equal(7500m, saved.MinAmount);
                    Assert.Equal(ApproverType.Role, saved.ApproverType);
                    Assert.Equal("Admin", saved.ApproverRoleName);
                    Assert.Null(saved.ApproverUserLogin);
                    // `ModifiedBy` comes from the session that `SignInAdmin` set.
                    Assert.Equal(FreshMachine.Admin, saved.ModifiedBy);
                }

                // deleted, after the program's question
                Pump(() => view.RowCount == before + 1);
                view.FocusedRowHandle = Enumerable.Range(0, view.RowCount).Single(h => Equals(view.GetRowCellValue(h, "ID"), id));
                messages.Clear();
                Dialogs(messages, d => false, () => Click(list, "btnDelete"));
                // `Last` is used because the delete confirmation question is recorded before the
                // RecordDeleted message.
                Assert.Equal(LanguageManager.T("Common.RecordDeleted"), messages.Last());
                Pump(() => view.RowCount == before);
                Assert.Equal(before, view.RowCount);
                // The rule is gone from the table as well as from the grid.
                Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Bravatix_ApprovalRules WHERE ID = " + id)));
            }
        }

        [Fact]
        public void QuotesAboveTheRuleLimitWaitForApprovalAndAreApprovedOrRejectedFromThePendingList()
        {
            int companyId = SignInAdmin();
            // An approval rule for quotes from 1000 on; with no role given, `AddRule` makes the
            // fixture's admin its single approver.
            int ruleId = AddRule("Yüksek teklif", ApprovalDocumentType.Quote, 1000m);
            // The rule is removed in `finally` even if an assertion fails, so quotes saved by
            // later tests are not sent for approval.
            try
            {
                int firmId = AddFirm(companyId, "ONAY-M", "Onay Müşterisi");
                AddProduct(companyId, "ONAY-P1", "Dolap", 600m);
                AddProduct(companyId, "ONAY-P2", "Raf", 150m);

                // a salesman saves three quotes: one under the limit, two above it
                MainForm.SetAuthenticatedSession("satici", "Satış Temsilcisi", companyId, FreshMachine.CompanyName);
                // 2 × 150 = 300 stays under the 1000 limit, so the save shows no message and
                // creates no request.
                var (small, smallMessages) = SaveQuote(firmId, ("ONAY-P2", 2m));
                Assert.Empty(smallMessages);
                // 2 × 600 + 150 = 1350 is above the limit, so the save asks to submit the quote
                // and then reports that it went to the admin.
                var (first, firstMessages) = SaveQuote(firmId, ("ONAY-P1", 2m), ("ONAY-P2", 1m));
                // 600 + 3 × 150 = 1050 is above the limit as well and shows the same two messages.
                var (second, secondMessages) = SaveQuote(firmId, ("ONAY-P1", 1m), ("ONAY-P2", 3m));
                Assert.Equal(new[] { string.Format(LanguageManager.T("Approval.SubmitConfirm"), first.Number),
                    string.Format(LanguageManager.T("Approval.SubmittedSuccess"), FreshMachine.Admin) }, firstMessages);
                Assert.Equal(2, secondMessages.Count);

                using (var ctx = new SuiteDbContext(Db.ConnectionString))
                {
                    Assert.False(ctx.approvalRequests.Any(r => r.DocumentId == small.Id));
                    var request = ctx.approvalRequests.Single(r => r.DocumentId == first.Id && r.DocumentType == ApprovalDocumentType.Quote);
                    Assert.Equal(ApprovalStatus.Pending, request.Status);
                    Assert.Equal(ruleId, request.ApprovalRuleId);
                    Assert.Equal(FreshMachine.Admin, request.ApproverUserLogin);
                    Assert.Equal("satici", request.RequestedBy);
                    Assert.Equal(first.Number, request.DocumentNumber);
                    // The stored amount is at least the 1350 line sum; the quote's grand total may
                    // come out higher than that sum.
                    Assert.True(request.DocumentAmount >= 1350m, "the quote's grand total is asked about: " + request.DocumentAmount);
                }

                // the approver's notifications find both requests; a click on the toast hands on the latest one
                SignInAdmin();
                int clicked = 0;
                using (var owner = new Form())
                using (var notifications = new ApprovalNotificationService(owner, Db.ConnectionString, FreshMachine.Admin))
                {
                    // The handler stores the ID that the service hands on when the toast is
                    // clicked.
                    notifications.NotificationClicked += id => clicked = id;
                    notifications.Start();
                    notifications.TriggerCheck();
                    // The toast appears on the UI message loop, so the test waits until it is
                    // among the open forms.
                    Pump(() => Application.OpenForms.OfType<NotificationToastForm>().Any());
                    var toast = Application.OpenForms.OfType<NotificationToastForm>().Single();
                    // Both pending requests from the two quotes above the limit are counted, and
                    // the toast uses the plural text with 2.
                    Assert.Equal(2, notifications.PendingCount);
                    Assert.Equal(LanguageManager.T("Approval.PendingNotificationTitle"), toast.Title);
                    Assert.Equal(string.Format(LanguageManager.T("Approval.PendingNotificationMany"), 2), toast.Message);
                    // `OnClick` is protected, so it is invoked by reflection on the message label
                    // to act as a user's click.
                    typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(Get<LabelControl>(toast, "lblMessage"), new object[] { EventArgs.Empty });
                    // The toast is disposed once it is clicked.
                    Pump(() => toast.IsDisposed);
                }
                // The ID handed on is the request of the second quote, which is the latest one.
                Assert.Equal(RequestId(second.Id), clicked);

                // Onay Bekleyenler: approve the first, reject the second
                var messages = new List<string>();
                using (var list = OpenList(new ApprovalRequestListForm()))
                {
                    var view = MainView(list);
                    Pump(() => view.RowCount == 2);
                    // The pending list shows the newest request first, so the second quote comes
                    // before the first.
                    Assert.Equal(new[] { second.Number, first.Number }, Enumerable.Range(0, 2).Select(h => view.GetRowCellValue(h, "DocumentNumber")));
                    Decide(list, view, first.Number, "btnApprove", "Fiyat uygun", messages);
                    Decide(list, view, second.Number, "btnReject", "İskonto fazla", messages);
                    // Each decision ends with one SavedSuccessfully message.
                    Assert.Equal(Enumerable.Repeat(LanguageManager.T("Common.SavedSuccessfully"), 2), messages);
                    // The pending list empties once both requests are decided.
                    Pump(() => view.RowCount == 0);
                    Assert.Equal(0, view.RowCount);

                    using (var ctx = new SuiteDbContext(Db.ConnectionString))
                    {
                        var approved = ctx.approvalRequests.Single(r => r.DocumentId == first.Id);
                        Assert.Equal(ApprovalStatus.Approved, approved.Status);
                        Assert.Equal("Fiyat uygun", approved.DecisionNote);
                        Assert.NotNull(approved.DecisionDate);
                        Assert.Equal(ApprovalStatus.Rejected, ctx.approvalRequests.Single(r => r.DocumentId == second.Id).Status);
                        // The quote's status follows the decision on its request, while the quote
                        // under the limit stays a draft.
                        Assert.Equal(QuoteStatus.Approved, ctx.quotes.Find(first.Id).Status);
                        Assert.Equal(QuoteStatus.Rejected, ctx.quotes.Find(second.Id).Status);
                        Assert.Equal(QuoteStatus.Draft, ctx.quotes.Find(small.Id).Status);
                    }

                    // all requests, and the approved quote opened from its row
                    Click(list, "btnShowAll");
                    Pump(() => view.RowCount == 2);
                    view.FocusedRowHandle = Enumerable.Range(0, view.RowCount).Single(h => Equals(view.GetRowCellValue(h, "DocumentNumber"), first.Number));
                    string opened = null;
                    Dialogs(messages, dialog =>
                    {
                        if (!(dialog is QuoteProcessForm quote)) return false;
                        // `WaitForNumber` reads the quote number once the opened form has loaded
                        // it.
                        opened = Sales2Tests.WaitForNumber(quote, "txtQuoteNumber");
                        return true;
                    }, () => typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(Field<DevExpress.XtraGrid.GridControl>(list, "gridControl1").Table, new object[] { EventArgs.Empty }));
                    Assert.Equal(first.Number, opened);
                }
            }
            finally
            {
                // Deletes the rule this test added, whether the test passed or not.
                Exec(Db.ConnectionString, "DELETE FROM Bravatix_ApprovalRules WHERE ID = " + ruleId);
            }
        }

        [Fact]
        public void ATwoStepRuleApprovesTheQuoteOnlyAfterItsRolesStepAndAPendingQuoteIsNotSubmittedTwice()
        {
            int companyId = SignInAdmin();
            int first = AddRule("Teklif 1. adım", ApprovalDocumentType.Quote, 2000m);
            // Both rules start at 2000; the second is step 2 and is approved by the Admin role
            // instead of a user.
            int second = AddRule("Teklif 2. adım", ApprovalDocumentType.Quote, 2000m, step: 2, role: "Admin");
            try
            {
                int firmId = AddFirm(companyId, "IKI-M", "İki Adım Müşterisi");
                // One line at 2500 exceeds the 2000 limit of both steps.
                AddProduct(companyId, "IKI-P1", "Vitrin", 2500m);
                MainForm.SetAuthenticatedSession("satici", "Satış Temsilcisi", companyId, FreshMachine.CompanyName);
                var (quote, submitted) = SaveQuote(firmId, ("IKI-P1", 1m));
                // The save shows the same two messages (the submit question and the success
                // message) as a quote submitted to a single-step rule.
                Assert.Equal(2, submitted.Count);

                // saved again while its request waits: not submitted a second time
                var again = new List<string>();
                // Opens the saved quote again by its ID.
                using (var form = new QuoteProcessForm(quote.Id, false))
                {
                    Sales2Tests.ShowForm(form);
                    // Waits until the single saved line is loaded before saving, so the quote is
                    // saved with its line.
                    Pump(() => Sales2Tests.DetailView(form, "gridControlDetails").RowCount == 1);
                    Dialogs(again, d => false, () =>
                    {
                        Click(form, "btnSave");
                        Pump(() => !form.Visible);
                    });
                }
                // Saving again showed no message, so no second submission was offered for the
                // pending quote.
                Assert.Empty(again);
                // Exactly one request row exists for the quote after the second save.
                Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Bravatix_ApprovalRequests WHERE DocumentType = 0 AND DocumentId = " + quote.Id)));

                SignInAdmin();
                var messages = new List<string>();
                using (var list = OpenList(new ApprovalRequestListForm()))
                {
                    var view = MainView(list);
                    // This first approval decides step one only.
                    Decide(list, view, quote.Number, "btnApprove", "1. adım uygun", messages);
                    using (var ctx = new SuiteDbContext(Db.ConnectionString))
                    {
                        var requests = ctx.approvalRequests.Where(r => r.DocumentId == quote.Id && r.DocumentType == ApprovalDocumentType.Quote).OrderBy(r => r.ID).ToList();
                        // Ordered by ID, the step-one request is approved and a new pending
                        // request for step two follows it, linked to the second rule.
                        Assert.Equal(new[] { ApprovalStatus.Approved, ApprovalStatus.Pending }, requests.Select(r => r.Status).ToArray());
                        Assert.Equal(new[] { first, second }, requests.Select(r => r.ApprovalRuleId).ToArray());
                        Assert.Equal("Admin", requests[1].ApproverRoleName);
                        Assert.Equal(2, requests[1].CurrentStepOrder);
                        // The quote stays a draft while a step is still pending.
                        Assert.Equal(QuoteStatus.Draft, ctx.quotes.Find(quote.Id).Status);
                    }

                    // the second step waits for the Admin role, which the admin holds
                    Decide(list, view, quote.Number, "btnApprove", "2. adım uygun", messages);
                    // Both approvals end with SavedSuccessfully; the admin could decide step two
                    // because the admin holds the Admin role.
                    Assert.Equal(Enumerable.Repeat(LanguageManager.T("Common.SavedSuccessfully"), 2), messages);
                }
                using (var ctx = new SuiteDbContext(Db.ConnectionString))
                {
                    Assert.Equal(QuoteStatus.Approved, ctx.quotes.Find(quote.Id).Status);
                    // After the last step the quote is approved and every request of it is
                    // approved.
                    Assert.All(ctx.approvalRequests.Where(r => r.DocumentId == quote.Id && r.DocumentType == ApprovalDocumentType.Quote).ToList(),
                        r => Assert.Equal(ApprovalStatus.Approved, r.Status));
                }
            }
            finally
            {
                Exec(Db.ConnectionString, "DELETE FROM Bravatix_ApprovalRules WHERE ID IN (" + first + ", " + second + ")");
            }
        }

        // ---------- helpers ----------

        /// <summary>Signs the first-run wizard's admin in to its company, as the login does.</summary>
        private int SignInAdmin()
        {
            // Reads the ID of the fixture's company from its code, since the ID is only known
            // after the first-run set-up.
            int companyId = Convert.ToInt32(Db.Scalar("SELECT ID FROM Bravatix_Companies WHERE Code = N'" + FreshMachine.CompanyCode + "'"));
            MainForm.ConnectionString = Db.ConnectionString;
            // Sets the same session state that a login would leave, so screens and saves run as
            // the admin.
            MainForm.SetAuthenticatedSession(FreshMachine.Admin, "Sistem Yöneticisi", companyId, FreshMachine.CompanyName);
            return companyId;
        }

        /// <summary>A quote of the given lines saved through its screen (as the quote list opens it), with the messages it showed.</summary>
        private static ((int Id, string Number), List<string>) SaveQuote(int firmId, params (string Code, decimal Quantity)[] lines)
        {
            var messages = new List<string>();
            // A new quote form, opened the way the quote list opens one for a new quote.
            using (var form = new QuoteProcessForm(1, true))
            {
                Sales2Tests.ShowForm(form);
                // The number is read before any entry, once the form has filled it in.
                string number = Sales2Tests.WaitForNumber(form, "txtQuoteNumber");
                // Selects the firm by its ID through the firm lookup.
                Field<FirmLookupButtonEdit>(form, "lookUpFirmCode").SelectedId = firmId;
                var view = Sales2Tests.DetailView(form, "gridControlDetails");
                foreach (var line in lines)
                    Sales2Tests.EnterProduct(view, line.Code, line.Quantity);
                Dialogs(messages, d => false, () =>
                {
                    // the save goes on asynchronously: its approval question comes after the click
                    Click(form, "btnSave");
                    // The form hides once the save has finished, which is the sign of success; the
                    // approval dialogs come in before that.
                    Pump(() => !form.Visible);
                });
                // If the form is still visible the save failed, and the recorded messages explain
                // why.
                Assert.False(form.Visible, "the quote was not saved: " + string.Join(" | ", messages));
                // After the save, the private `QuoteID` field holds the stored quote's ID.
                return ((Field<int>(form, "QuoteID"), number), messages);
            }
        }

        /// <summary>Approves or rejects a request from the pending list with a note, answering the program's dialogs.</summary>
        private static void Decide(Form list, GridView view, string number, string button, string note, List<string> messages)
        {
            // The list loads its rows after it opens, so the test waits until the document's row
            // is shown.
            Pump(() => Enumerable.Range(0, view.RowCount).Any(h => Equals(view.GetRowCellValue(h, "DocumentNumber"), number)));
            view.FocusedRowHandle = Enumerable.Range(0, view.RowCount).Single(h => Equals(view.GetRowCellValue(h, "DocumentNumber"), number));
            Dialogs(messages, dialog =>
            {
                // The decision asks for a note in an input dialog; the test checks its prompt,
                // fills in the note and confirms, and every other dialog is recorded.
                if (!(dialog is KasInputForm input)) return false;
                Assert.Equal(LanguageManager.T("Approval.EnterNote"), Field<LabelControl>(input, "lblPrompt").Text);
                input.InputText = note;
                Click(input, "btnOk");
                return true;
            }, () => Click(list, button));
        }

        private int AddRule(string name, ApprovalDocumentType type, decimal minAmount, int step = 1, string role = null)
        {
            using (var ctx = new SuiteDbContext(Db.ConnectionString))
            {
                // With no role the rule names the fixture's admin as its user approver; with a
                // role, the user login stays null and the role name is used.
                var rule = new ApprovalRule
                {
                    RuleName = name, DocumentType = type, MinAmount = minAmount,
                    ApproverType = role == null ? ApproverType.User : ApproverType.Role,
                    ApproverUserLogin = role == null ? FreshMachine.Admin : null, ApproverRoleName = role,
                    StepOrder = step, IsActive = true, CreatedDate = DateTime.Now
                };
                ctx.approvalRules.Add(rule);
                ctx.SaveChanges();
                // The ID is filled in by `SaveChanges` when the row is inserted.
                return rule.ID;
            }
        }

        private int RequestId(int quoteId)
        {
            // Looks up the request row stored for the given quote ID.
            return Convert.ToInt32(Db.Scalar("SELECT ID FROM Bravatix_ApprovalRequests WHERE DocumentType = 0 AND DocumentId = " + quoteId));
        }

        private int AddFirm(int companyId, string code, string name)
        {
            using (var ctx = new SuiteDbContext(Db.ConnectionString))
            {
                // The firm is stored under the given company, so it belongs to that company's
                // data.
                var firm = new Firm { Code = code, Definition = name, Status = true, CompanyId = companyId };
                ctx.firms.Add(firm);
                ctx.SaveChanges();
                return firm.ID;
            }
        }

        private void AddProduct(int companyId, string code, string name, decimal price)
        {
            using (var ctx = new SuiteDbContext(Db.ConnectionString))
            {
                // The product is stored under the given company with a unit of "Adet".
                ctx.products.Add(new Product { Code = code, Name = name, Price = price, Unit = "Adet", Status = true, CompanyId = companyId });
                ctx.SaveChanges();
            }
        }

        private static int AddCompany(string cs, string code, string name)
        {
            using (var ctx = new SuiteDbContext(cs))
            {
                // Only code, name, active flag and creation date are set for the company.
                var company = new Company { Code = code, Name = name, IsActive = true, CreateDate = DateTime.Now };
                ctx.companies.Add(company);
                ctx.SaveChanges();
                return company.ID;
            }
        }

        /// <summary>The row of a screen's permissions (grid of the Roles tab).</summary>
        private static int PermRow(GridView perms, string permKey)
        {
            // `Single` throws if no row or more than one row has the given key.
            return Enumerable.Range(0, perms.RowCount).Single(h => Equals(perms.GetRowCellValue(h, "PermKey"), permKey));
        }

        /// <summary>Clicks a dialog's OK button (its accept button).</summary>
        private static void Accept(Form dialog)
        {
            ((SimpleButton)dialog.AcceptButton).PerformClick();
            // Lets the events raised by the click, such as validation messages or the dialog
            // closing, run before the test goes on.
            Application.DoEvents();
        }

        private static int Count(string cs, string table)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(cs))
            using (var cmd = new System.Data.SqlClient.SqlCommand("SELECT COUNT(*) FROM [" + table + "]", conn))
            {
                conn.Open();
                // The table name is placed in brackets inside a single `COUNT(*)` query.
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        private static List<string> Strings(string cs, string sql)
        {
            var values = new List<string>();
            using (var conn = new System.Data.SqlClient.SqlConnection(cs))
            using (var cmd = new System.Data.SqlClient.SqlCommand(sql, conn))
            {
                conn.Open();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read()) values.Add(reader.GetString(0));
                }
            }
            return values;
        }

        private static void Exec(string cs, string sql)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(cs))
            using (var cmd = new System.Data.SqlClient.SqlCommand(sql, conn))
            {
                conn.Open();
                // Runs a statement that returns no rows, such as the rule clean-up in the tests'
                // `finally` blocks.
                cmd.ExecuteNonQuery();
            }
        }
    }
}
