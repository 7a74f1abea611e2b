/*
 * Lists the application areas that can be permissioned, and the actions that can be granted on
 * each area.
 */
namespace WelroRex.Security
{
    /// <summary>
    /// Uygulama yetkileri
    /// </summary>
    public enum AppPermission
    {
        /// <summary>
        /// No values are given explicitly, so Firms is 0 and each later member counts up by one.
        /// Inserting or reordering members changes the numbers of all members after that point.
        /// </summary>
        Firms,
        CurrentAccounts,
        Products,
        ManualOffer,
        Quotes,
        Orders,
        Waybills,
        Invoices,
        Cheques,
        Banks,
        Cash,
        Warehouses,
        RetailLabels,
        DatabaseSettings,
        MailSettings,
        WhatsAppSettings,
        NumberatorSettings,
        CompanySwitch,
        FormWizard,
        StockCounting,
        CurrentAccountSlips,
        StockSlips,
        AccountTransfer,
        KasaSlips,
        BankSlips,
        UserManagement,
        POSCashier,
        Branches,
        AuditLog,
        EDocumentSettings,
        Reports,
        ChartOfAccounts,
        JournalEntries,
        AccountingReports,
        KasapDefinitions,
        ApprovalWorkflow,
        Notifications,
        Representatives,
        PriceLists,
        Units,
        Categories,
        Emanet,
        Marketplace,
        ExchangeRates,
        WarehouseLocations,
        TransferOrders,
        PickingOrders,
        PutAwayOrders
    }

    /// <summary>
    /// Yetki işlemleri
    /// </summary>
    public enum PermissionAction
    {
        /// <summary>
        /// Numbered implicitly as well, from Select = 0 through Print = 4.
        /// </summary>
        Select,
        Insert,
        Update,
        Delete,
        Print
    }
}
