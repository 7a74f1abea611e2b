/*
 * Maps permissions to license module names and decides whether the current license covers a
 * permission. A permission missing from the table counts as Base. Base and Admin are allowed
 * without consulting the license. Other modules need LicenseManager.Current: with no license they
 * are denied, a license with a null or empty module list allows every module, and otherwise the
 * module name must appear in that list.
 */
using System.Collections.Generic;
using WelroRex.Security;

namespace WelroRex.Licensing
{
    /// <summary>
    /// Yetkilerin (AppPermission) lisans modüllerine eşlemesi. Ana pencere, lisansın kapsamadığı modüle ait
    /// menü öğelerini gizler. "Base" ve "Admin" her lisansta vardır.
    /// </summary>
    public static class LicenseModuleMap
    {
        public const string Base = "Base";
        public const string Finance = "Finance";
        public const string EDocument = "EDocument";
        public const string POS = "POS";
        public const string Reports = "Reports";
        public const string Admin = "Admin";

        /// <summary>Lisansta yer alabilecek modüller.</summary>
        public static readonly string[] AvailableModules = { Base, Finance, EDocument, POS, Reports, Admin };

        /// <summary>
        /// Permissions not listed here fall to Base. For example, Cash maps to "Finance", while a
        /// permission absent from the table maps to "Base".
        /// </summary>
        private static readonly Dictionary<AppPermission, string> PermissionModules = new Dictionary<AppPermission, string>
        {
            { AppPermission.Cheques, Finance },
            { AppPermission.Banks, Finance },
            { AppPermission.Cash, Finance },
            { AppPermission.CurrentAccountSlips, Finance },
            { AppPermission.AccountTransfer, Finance },
            { AppPermission.KasaSlips, Finance },
            { AppPermission.BankSlips, Finance },
            { AppPermission.ChartOfAccounts, Finance },
            { AppPermission.JournalEntries, Finance },
            { AppPermission.AccountingReports, Finance },
            { AppPermission.ExchangeRates, Finance },
            { AppPermission.EDocumentSettings, EDocument },
            { AppPermission.POSCashier, POS },
            { AppPermission.RetailLabels, POS },
            { AppPermission.Reports, Reports },
            { AppPermission.DatabaseSettings, Admin },
            { AppPermission.MailSettings, Admin },
            { AppPermission.WhatsAppSettings, Admin },
            { AppPermission.NumberatorSettings, Admin },
            { AppPermission.CompanySwitch, Admin },
            { AppPermission.UserManagement, Admin },
            { AppPermission.Branches, Admin },
            { AppPermission.AuditLog, Admin },
            { AppPermission.FormWizard, Admin },
            { AppPermission.ApprovalWorkflow, Admin },
            { AppPermission.Notifications, Admin }
        };

        /// <summary>Yetkinin ait olduğu modül; eşlenmemiş yetkiler "Base" modülündedir.</summary>
        public static string GetModule(AppPermission permission)
        {
            string module;
            // For example, Reports yields "Reports", and any unlisted permission yields Base.
            return PermissionModules.TryGetValue(permission, out module) ? module : Base;
        }

        /// <summary>Yetkinin modülü geçerli lisansta var mı. Modül listesi olmayan lisans tüm modülleri kapsar.</summary>
        public static bool IsModuleAllowed(AppPermission permission)
        {
            var module = GetModule(permission);
            // This check comes before the license lookup, so Base and Admin permissions stay
            // allowed even when no license is loaded.
            if (module == Base || module == Admin)
                return true;

            var license = LicenseManager.Current;
            // Without a loaded license, every Finance, EDocument, POS and Reports permission is
            // denied.
            if (license == null)
                return false;
            if (license.Modules == null || license.Modules.Count == 0)
                return true;
            // List<string>.Contains compares ordinally and case-sensitively, so a "finance" entry
            // would not match "Finance".
            return license.Modules.Contains(module);
        }
    }
}
