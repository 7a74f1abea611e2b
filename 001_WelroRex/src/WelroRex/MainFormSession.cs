using System;
using System.Linq;
using DevExpress.XtraEditors;
using WelroRex.Data;
using WelroRex.Security;

namespace WelroRex
{
    // MainForm's files are not compiled yet (they enter the build last, as they name every screen), but the screens
    // already read MainForm's session: the connection string (src/MainForm.cs) and the signed-in user, company and
    // authorization (src/Forms/MainForm.cs). Until then this file holds those members, copied unchanged from those
    // two files; delete this file when they are compiled.
    public partial class MainForm : XtraForm
    {
        public static string ConnectionString = "";

        public static string ActiveUserName { get; private set; }
        public static string ActiveUserLogin { get; private set; }
        public static int? ActiveCompanyId { get; private set; }
        public static string ActiveCompanyName { get; private set; }
        public static AuthorizationProfile ActiveProfile { get; private set; }
        public static DataScope ActiveDataScope { get; private set; }
        public static WelroRex.Core.Entities.CompanySettings ActiveCompanySettings { get; private set; }
        public static WelroRex.Services.ApprovalNotificationService ApprovalNotificationServiceInstance { get; private set; }

        public static void SetAuthenticatedSession(string userLogin, string userName, int companyId, string companyName)
        {
            ActiveUserLogin = userLogin;
            ActiveUserName = userName;
            ActiveCompanyId = companyId;
            ActiveCompanyName = companyName;
            SuiteDbContext.GetActiveUserLogin = () => ActiveUserLogin;
            SuiteDbContext.GetActiveCompanyId = () => ActiveCompanyId;
            LoadCompanySettings();
        }

        public static void LoadCompanySettings()
        {
            if (!ActiveCompanyId.HasValue || string.IsNullOrEmpty(ConnectionString))
            {
                ActiveCompanySettings = new WelroRex.Core.Entities.CompanySettings();
                return;
            }

            try
            {
                using (var db = new SuiteDbContext(ConnectionString))
                {
                    var settings = db.companySettings.FirstOrDefault(s => s.CompanyId == ActiveCompanyId.Value);
                    if (settings == null)
                    {
                        settings = new WelroRex.Core.Entities.CompanySettings
                        {
                            CompanyId = ActiveCompanyId.Value,
                            CreatedBy = ActiveUserLogin
                        };
                        db.companySettings.Add(settings);
                        db.SaveChanges();
                    }
                    ActiveCompanySettings = settings;
                }
            }
            catch
            {
                ActiveCompanySettings = new WelroRex.Core.Entities.CompanySettings();
            }
        }
    }
}
