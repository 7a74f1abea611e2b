/*
 * Entity Framework 6 context that maps the application's entities and list views to SQL Server
 * tables, and wraps every save with audit logging, creator/modifier stamping and an optional
 * per-type row limit. A save first runs OnBeforeSaveChanges, which stamps BaseEntity fields and
 * builds in-memory audit entries from the change tracker. CheckTrialLimits then runs and can abort
 * the save before anything is written. The real save follows; after it, insert entries read their
 * store-generated IDs, and all audit entries are written as AuditLog rows in a second base save.
 * The static hooks for user, company and trial mode are read on each save; when they are left
 * null, saves still go through, with a null user and company and no limit. EnsureSchemaUpdates is
 * a separate static entry point that adds missing tables, columns, seed rows and the invoice list
 * view to an existing database.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using WelroRex.Core.Entities;
using WelroRex.Core.Exceptions;
using WelroRex.Data.ViewModels;

namespace WelroRex.Data
{
    /// <summary>
    /// Each instance owns one change tracker and one connection, but the static members below are
    /// process-wide. A value set through GetActiveUserLogin, GetActiveCompanyId, GetIsTrialMode or
    /// TrialRecordLimit therefore applies to every context, on any thread. The hooks are invoked on
    /// every save rather than captured at construction, so swapping a delegate changes what
    /// contexts that already exist record. _trialTrackedTypes is matched against the exact runtime
    /// type of each added entity, so a subclass of a listed type is not counted.
    /// </summary>
    public class SuiteDbContext : DbContext
    {
        /// <summary>Audit trail ve BaseEntity interceptor icin aktif kullanici login'i.</summary>
        public static Func<string> GetActiveUserLogin { get; set; }

        /// <summary>Audit trail icin aktif sirket ID'si.</summary>
        public static Func<int?> GetActiveCompanyId { get; set; }

        /// <summary>Deneme modu kontrolu. True doner ise kayit limiti uygulanir.</summary>
        public static Func<bool> GetIsTrialMode { get; set; }

        /// <summary>Deneme modunda izin verilen maksimum kayit sayisi. Varsayilan: 2000</summary>
        public static int TrialRecordLimit { get; set; } = 2000;

        /// <summary>Deneme modunda kayit limiti uygulanan varlik tipleri.
        /// Sadece bu tiplere girilen kayitlar limite dahil edilir.</summary>
        private static readonly HashSet<Type> _trialTrackedTypes = new HashSet<Type>
        {
            typeof(Firm), typeof(Product), typeof(Service),
            typeof(Invoice), typeof(Quote), typeof(Order), typeof(Waybill), typeof(Cheque),
            typeof(StockVoucher), typeof(StockCount), typeof(AccountSlip),
            typeof(CashBoxMovement), typeof(BankMovement),
            typeof(JournalEntry), typeof(ChartOfAccount),
            typeof(Category), typeof(Warehouse), typeof(Bank), typeof(CashBox),
            typeof(Representative), typeof(PriceList)
        };

        /// <summary>
        /// Maps each limited type to the name passed to TrialLimitExceededException. Every type in
        /// _trialTrackedTypes has an entry here. CheckTrialLimits falls back to the CLR type name
        /// for any type missing from this map, so a type added to the tracked set without a name
        /// here is still checked but reported by its raw class name.
        /// </summary>
        private static readonly Dictionary<Type, string> _entityDisplayNames = new Dictionary<Type, string>
        {
            { typeof(Firm), "Cari Hesap" },
            { typeof(Product), "Ürün" },
            { typeof(Service), "Hizmet" },
            { typeof(Invoice), "Fatura" },
            { typeof(Quote), "Teklif" },
            { typeof(Order), "Sipariş" },
            { typeof(Waybill), "İrsaliye" },
            { typeof(Cheque), "Çek/Senet" },
            { typeof(StockVoucher), "Stok Fişi" },
            { typeof(StockCount), "Sayım Fişi" },
            { typeof(AccountSlip), "Cari Fiş" },
            { typeof(CashBoxMovement), "Kasa Hareketi" },
            { typeof(BankMovement), "Banka Hareketi" },
            { typeof(JournalEntry), "Muhasebe Fişi" },
            { typeof(ChartOfAccount), "Hesap Planı" },
            { typeof(Category), "Kategori" },
            { typeof(Warehouse), "Depo" },
            { typeof(Bank), "Banka" },
            { typeof(CashBox), "Kasa" },
            { typeof(Representative), "Temsilci" },
            { typeof(PriceList), "Fiyat Listesi" }
        };

        /// <summary>
        /// The string is handed straight to DbContext, which accepts either a full connection
        /// string or a connection name. No database work happens here: EF builds the model through
        /// OnModelCreating on first use and caches it per context type. EnsureSchemaUpdates creates
        /// its own short-lived instance through this same constructor.
        /// </summary>
        public SuiteDbContext(string connectionString) : base(connectionString) { }

        #region İşletme (Firm)
        /// <summary>
        /// DbSet property names are lowercase and do not decide table names. OnModelCreating maps
        /// most entity types to explicit table names and removes the pluralizing convention.
        /// </summary>
        public DbSet<Firm> firms { get; set; }
        #endregion

        #region İşletme Detayları
        public DbSet<Company> companies { get; set; }
        public DbSet<CompanySettings> companySettings { get; set; }
        #endregion

        #region Ürün / Hizmet / Fatura / Teklif
        public DbSet<Category> categories { get; set; }
        public DbSet<Product> products { get; set; }
        public DbSet<ProductCategory> productCategories { get; set; }
        public DbSet<Service> services { get; set; }
        public DbSet<Offer> offers { get; set; }
        public DbSet<OfferDetail> offersDetails { get; set; }
        public DbSet<MailSetting> mailSettings { get; set; }
        public DbSet<WhatsAppSetting> whatsappSettings { get; set; }
        public DbSet<ManualOffer> manualOffers { get; set; }
        public DbSet<ManualOfferDetail> manualOfferDetails { get; set; }

        public DbSet<FirmProduct> firmProducts { get; set; }
        public DbSet<Warehouse> warehouses { get; set; }
        public DbSet<Bank> banks { get; set; }
        public DbSet<CashBox> cashBoxes { get; set; }
        public DbSet<CashBoxMovement> cashBoxMovements { get; set; }
        public DbSet<Cheque> cheques { get; set; }
        public DbSet<FixedDefinition> fixedDefinitions { get; set; }
        /// <summary>
        /// Invoices are also read through vw_InvoiceList, which EnsureSchemaUpdates rewrites. That
        /// view totals each invoice's detail lines. For example, two lines of quantity 2 at unit
        /// price 50 with VatRate 20 give SubTotal 200, VatTotal 40 and GrandTotal 240. With
        /// PaidAmount 100, RemainingAmount is 140.
        /// </summary>
        public DbSet<Invoice> invoices { get; set; }
        public DbSet<InvoiceDetail> invoiceDetails { get; set; }
        public DbSet<InvoiceLineDiscount> invoiceLineDiscounts { get; set; }
        public DbSet<InvoiceLineExpense> invoiceLineExpenses { get; set; }
        public DbSet<InvoiceGeneralDiscount> invoiceGeneralDiscounts { get; set; }
        public DbSet<InvoiceGeneralExpense> invoiceGeneralExpenses { get; set; }
        /// <summary>
        /// Allocation rows that link an invoice to a payment source. EnsureSchemaUpdates creates
        /// their table when it is absent, with a foreign key to invoices and separate indexes on
        /// InvoiceId and on SourceType plus SourceId.
        /// </summary>
        public DbSet<InvoicePayment> invoicePayments { get; set; }

        // Unit & Conversion
        public DbSet<Unit> units { get; set; }
        public DbSet<UnitConversion> unitConversions { get; set; }
        public DbSet<ProductUnit> productUnits { get; set; }
        public DbSet<ProductUnitConversion> productUnitConversions { get; set; }
        public DbSet<ProductBarcode> productBarcodes { get; set; }
        public DbSet<RetailPrice> retailPrices { get; set; }

        // Product Price Lists
        public DbSet<ProductPriceList> productPriceLists { get; set; }
        public DbSet<ProductPriceListDetail> productPriceListDetails { get; set; }

        // Report Templates
        public DbSet<ReportTemplate> reportTemplates { get; set; }

        // Parameters & Sequences
        public DbSet<Parameter> parameters { get; set; }
        public DbSet<DocumentSequence> documentSequences { get; set; }

        // Customer Users
        public DbSet<Core.Entities.UserAccount> userAccounts { get; set; }
        public DbSet<BankMovement> bankMovements { get; set; }
        public DbSet<Quote> quotes { get; set; }
        public DbSet<QuoteDetail> quoteDetails { get; set; }
        public DbSet<QuoteGeneralExpense> quoteGeneralExpenses { get; set; }
        public DbSet<QuoteGeneralDiscount> quoteGeneralDiscounts { get; set; }
        public DbSet<Order> orders { get; set; }
        public DbSet<OrderDetail> orderDetails { get; set; }
        public DbSet<OrderGeneralExpense> orderGeneralExpenses { get; set; }
        public DbSet<OrderGeneralDiscount> orderGeneralDiscounts { get; set; }
        public DbSet<Waybill> waybills { get; set; }
        public DbSet<WaybillDetail> waybillDetails { get; set; }
        public DbSet<WaybillGeneralExpense> waybillGeneralExpenses { get; set; }
        public DbSet<WaybillGeneralDiscount> waybillGeneralDiscounts { get; set; }
        /// <summary>
        /// vw_InvoiceList joins these outbox rows to invoices. For each invoice it takes the single
        /// row with the highest ID whose SourceDocumentId equals the invoice ID and whose
        /// DocumentType is INVOICE. Older outbox rows for the same invoice are therefore ignored in
        /// the list.
        /// </summary>
        public DbSet<EDocumentOutbox> eDocumentOutbox { get; set; }
        public DbSet<EDocumentInbox> eDocumentInbox { get; set; }
        public DbSet<EDocumentStatusHistory> eDocumentStatusHistory { get; set; }
        public DbSet<EDocumentAliasCache> eDocumentAliasCache { get; set; }
        public DbSet<EDocumentProviderSetting> eDocumentProviderSettings { get; set; }
        public DbSet<StockCount> stockCounts { get; set; }
        public DbSet<StockCountLine> stockCountLines { get; set; }
        public DbSet<StockVoucher> stockVouchers { get; set; }
        public DbSet<StockVoucherLine> stockVoucherLines { get; set; }
        public DbSet<ConsignmentReceipt> consignmentReceipts { get; set; }
        public DbSet<ConsignmentReceiptLine> consignmentReceiptLines { get; set; }
        public DbSet<ConsignmentDelivery> consignmentDeliveries { get; set; }
        public DbSet<ConsignmentDeliveryLine> consignmentDeliveryLines { get; set; }
        
        public DbSet<WarehouseLocation> warehouseLocations { get; set; }
        public DbSet<ProductWarehouseLocation> productWarehouseLocations { get; set; }
        public DbSet<TransferOrder> transferOrders { get; set; }
        public DbSet<TransferOrderLine> transferOrderLines { get; set; }
        /// <summary>
        /// OnModelCreating puts a unique index over product, variant and location on this set. At
        /// most one stock row can exist per combination, so code that adjusts stock has to update
        /// the existing row rather than add a second one.
        /// </summary>
        public DbSet<WarehouseLocationStock> warehouseLocationStocks { get; set; }
        
        // Picking & Put-Away Orders
        public DbSet<PickingOrder> pickingOrders { get; set; }
        public DbSet<PickingOrderLine> pickingOrderLines { get; set; }
        public DbSet<PutAwayOrder> putAwayOrders { get; set; }
        public DbSet<PutAwayOrderLine> putAwayOrderLines { get; set; }
        
        // Account Slips (Cari Fiş Modülü)
        public DbSet<AccountSlip> accountSlips { get; set; }
        public DbSet<AccountSlipLine> accountSlipLines { get; set; }
        public DbSet<Branch> branches { get; set; }
        
        /// <summary>
        /// Filled only by the second base save inside SaveChanges and SaveChangesAsync.
        /// OnBeforeSaveChanges skips AuditLog entries, and that second save bypasses the override,
        /// so audit rows never produce audit rows of their own.
        /// </summary>
        public DbSet<AuditLog> auditLogs { get; set; }
        
        // Product Attributes & Variants
        public DbSet<ProductAttribute> productAttributes { get; set; }
        public DbSet<ProductAttributeOption> productAttributeOptions { get; set; }
        public DbSet<ProductAttributeValue> productAttributeValues { get; set; }
        public DbSet<ProductVariantGroup> productVariantGroups { get; set; }
        public DbSet<ProductVariantGroupValue> productVariantGroupValues { get; set; }
        public DbSet<ProductVariant> productVariants { get; set; }
        // Variant Şablonları
        public DbSet<VariantTemplate> variantTemplates { get; set; }
        public DbSet<VariantTemplateGroup> variantTemplateGroups { get; set; }
        public DbSet<VariantTemplateGroupValue> variantTemplateGroupValues { get; set; }
        
        // Tax & VAT Management
        public DbSet<TaxZone> taxZones { get; set; }
        public DbSet<TaxZoneCountry> taxZoneCountries { get; set; }
        public DbSet<TaxClass> taxClasses { get; set; }
        public DbSet<CustomerTaxCategory> customerTaxCategories { get; set; }
        public DbSet<TaxRule> taxRules { get; set; }
        public DbSet<ViesValidationLog> viesValidationLogs { get; set; }
        public DbSet<FirmTaxRegistration> firmTaxRegistrations { get; set; }
        
        // Firm Addresses & Countries (Avrupa adres yönetimi)
        public DbSet<FirmAddress> firmAddresses { get; set; }
        public DbSet<Country> countries { get; set; }
        
        // Lot & Seri Numaralari
        public DbSet<ProductLot> productLots { get; set; }
        public DbSet<ProductSerialNumber> productSerialNumbers { get; set; }
        /// <summary>
        /// EnsureSchemaUpdates adds WaybillDetailId and InvoiceDetailId to this table and makes
        /// StockVoucherLineId nullable. A serial or lot row may therefore point at an invoice or
        /// waybill line without any stock voucher line.
        /// </summary>
        public DbSet<StockMovementSerial> stockMovementSerials { get; set; }

        // Rapor Sablonlari
        public DbSet<ReportDefinition> reportDefinitions { get; set; }
        public DbSet<ReportFavorite> reportFavorites { get; set; }

        // Onay Mekanizmasi
        public DbSet<ApprovalRule> approvalRules { get; set; }
        /// <summary>
        /// EnsureSchemaUpdates can create both approval tables from scratch. On an existing rules
        /// table it adds ApproverType and ApproverRoleName and makes ApproverUserLogin nullable, so
        /// a rule can name a role instead of a user.
        /// </summary>
        public DbSet<ApprovalRequest> approvalRequests { get; set; }

        // Stok Maliyetlendirme (FIFO Cost Layers)
        public DbSet<StockCostLayer> stockCostLayers { get; set; }

        // Bildirim Sistemi
        public DbSet<NotificationRule> notificationRules { get; set; }
        /// <summary>
        /// EnsureSchemaUpdates creates the notification rule and notification tables when they are
        /// missing. Both have an IsDeleted flag defaulting to 0. It also seeds the four
        /// Notifications permission keys and grants them to the Admin role.
        /// </summary>
        public DbSet<Notification> notifications { get; set; }

        // Temsilci/Plasiyer Yönetimi
        public DbSet<Representative> representatives { get; set; }
        public DbSet<FirmRepresentative> firmRepresentatives { get; set; }

        // Fiyat Listesi Yönetimi
        public DbSet<PriceList> priceLists { get; set; }
        public DbSet<PriceListLine> priceListLines { get; set; }
        public DbSet<PriceListAssignment> priceListAssignments { get; set; }

        // Kullanici Tanimli Alanlar (UDF)
        public DbSet<UserDefinedInfo> userDefinedInfos { get; set; }
        public DbSet<UserDefinedInfoAssignment> userDefinedInfoAssignments { get; set; }

        // Pazaryeri Entegrasyonu
        public DbSet<MarketplaceStore> marketplaceStores { get; set; }
        public DbSet<MarketplaceProductMapping> marketplaceProductMappings { get; set; }
        public DbSet<MarketplaceOrder> marketplaceOrders { get; set; }
        public DbSet<MarketplaceOrderLine> marketplaceOrderLines { get; set; }
        public DbSet<MarketplaceSyncLog> marketplaceSyncLogs { get; set; }

        // Döviz Kurları
        public DbSet<CurrencyExchangeRate> currencyExchangeRates { get; set; }

        // Geri Bildirim
        public DbSet<Feedback> feedbacks { get; set; }

        // Muhasebe
        public DbSet<ChartOfAccount> chartOfAccounts { get; set; }
        public DbSet<JournalEntry> journalEntries { get; set; }
        public DbSet<JournalEntryLine> journalEntryLines { get; set; }
        public DbSet<FiscalYear> fiscalYears { get; set; }
        /// <summary>
        /// EnsureSchemaUpdates creates the fiscal year and period tables. Each period carries a
        /// FiscalYearId enforced by a plain foreign key, so SQL Server refuses to delete a year
        /// while periods still reference it.
        /// </summary>
        public DbSet<FiscalPeriod> fiscalPeriods { get; set; }
        #endregion

        #region View Models
        /// <summary>
        /// These sets read SQL views rather than tables, and OnModelCreating gives each one ID as
        /// its key because EF requires a key on every entity. OnBeforeSaveChanges ignores any
        /// entity whose namespace contains ViewModels, so these get neither stamping nor audit
        /// rows.
        /// </summary>
        public DbSet<InvoiceListViewModel> invoiceListViews { get; set; }
        public DbSet<WaybillListViewModel> waybillListViews { get; set; }
        public DbSet<OrderListViewModel> orderListViews { get; set; }
        public DbSet<QuoteListViewModel> quoteListViews { get; set; }
        public DbSet<CariHesapListViewModel> cariHesapListViews { get; set; }
        #endregion

        /// <summary>
        /// Runs once per context type, when EF first builds the model; the result is cached, so
        /// changes here only take effect in a new process. The method does four things. It sets
        /// table names explicitly. It configures the stock voucher, transfer, picking and put-away
        /// relations to warehouses and locations with cascade delete off. It adds one unique index.
        /// It gives exchange rates six decimal places.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this removal, EF would pluralize the class name of any entity left to
            // convention, e.g. Product to Products. With it, an entity that has no ToTable call
            // and no Table attribute is stored under its bare class name.
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.PluralizingTableNameConvention>();

            // GetTableName keeps a separate copy of many of these names for audit rows. Renaming a
            // table here without changing the matching entry there leaves audit rows naming the
            // old table.
            modelBuilder.Entity<Firm>().ToTable("Bravatix_Firms");
            modelBuilder.Entity<Company>().ToTable("Bravatix_Companies");
            modelBuilder.Entity<CompanySettings>().ToTable("Bravatix_CompanySettings");
            modelBuilder.Entity<Category>().ToTable("Bravatix_Categories");
            modelBuilder.Entity<Product>().ToTable("Bravatix_Products");
            modelBuilder.Entity<Service>().ToTable("Bravatix_Services");
            modelBuilder.Entity<Offer>().ToTable("Bravatix_Offers");
            modelBuilder.Entity<OfferDetail>().ToTable("Bravatix_OfferDetails");
            modelBuilder.Entity<MailSetting>().ToTable("Bravatix_MailSettings");
            modelBuilder.Entity<WhatsAppSetting>().ToTable("Bravatix_WhatsAppSettings");
            modelBuilder.Entity<ManualOffer>().ToTable("Bravatix_ManualOffers");
            modelBuilder.Entity<ManualOfferDetail>().ToTable("Bravatix_ManualOfferDetails");
            modelBuilder.Entity<FirmProduct>().ToTable("Bravatix_FirmProducts");
            modelBuilder.Entity<Warehouse>().ToTable("Bravatix_Warehouses");
            modelBuilder.Entity<Bank>().ToTable("Bravatix_Banks");
            modelBuilder.Entity<CashBox>().ToTable("Bravatix_CashBoxes");
            modelBuilder.Entity<CashBoxMovement>().ToTable("Bravatix_CashBoxMovements");
            modelBuilder.Entity<Cheque>().ToTable("Bravatix_Cheques");
            modelBuilder.Entity<FixedDefinition>().ToTable("Bravatix_FixedDefinitions");
            modelBuilder.Entity<UserDefinedInfo>().ToTable("Bravatix_UserDefinedInfos");
            modelBuilder.Entity<UserDefinedInfoAssignment>().ToTable("Bravatix_UserDefinedInfoAssignments");
            modelBuilder.Entity<Invoice>().ToTable("Bravatix_Invoices");
            modelBuilder.Entity<InvoiceDetail>().ToTable("Bravatix_InvoiceDetails");
            modelBuilder.Entity<InvoiceLineDiscount>().ToTable("Bravatix_InvoiceLineDiscounts");
            modelBuilder.Entity<InvoiceLineExpense>().ToTable("Bravatix_InvoiceLineExpenses");
            modelBuilder.Entity<InvoiceGeneralDiscount>().ToTable("Bravatix_InvoiceGeneralDiscounts");
            modelBuilder.Entity<InvoiceGeneralExpense>().ToTable("Bravatix_InvoiceGeneralExpenses");
            modelBuilder.Entity<Unit>().ToTable("Bravatix_Units");
            modelBuilder.Entity<UnitConversion>().ToTable("Bravatix_UnitConversions");
            modelBuilder.Entity<ProductUnit>().ToTable("Bravatix_ProductUnits");
            modelBuilder.Entity<ProductUnitConversion>().ToTable("Bravatix_ProductUnitConversions");
            modelBuilder.Entity<ProductBarcode>().ToTable("Bravatix_ProductBarcodes");
            modelBuilder.Entity<RetailPrice>().ToTable("Bravatix_RetailPrices");
            modelBuilder.Entity<ProductPriceList>().ToTable("Bravatix_ProductPriceLists");
            modelBuilder.Entity<ProductPriceListDetail>().ToTable("Bravatix_ProductPriceListDetails");
            modelBuilder.Entity<ReportTemplate>().ToTable("Bravatix_ReportTemplates");
            modelBuilder.Entity<ReportDefinition>().ToTable("Bravatix_ReportDefinitions");
            modelBuilder.Entity<ReportFavorite>().ToTable("Bravatix_ReportFavorites");
            modelBuilder.Entity<Parameter>().ToTable("Bravatix_Parameters");
            modelBuilder.Entity<DocumentSequence>().ToTable("Bravatix_DocumentSequences");
            modelBuilder.Entity<Core.Entities.UserAccount>().ToTable("Bravatix_Users");
            modelBuilder.Entity<BankMovement>().ToTable("Bravatix_BankMovements");
            modelBuilder.Entity<Quote>().ToTable("Bravatix_Quotes");
            modelBuilder.Entity<QuoteDetail>().ToTable("Bravatix_QuoteDetails");
            modelBuilder.Entity<QuoteGeneralExpense>().ToTable("Bravatix_QuoteGeneralExpenses");
            modelBuilder.Entity<QuoteGeneralDiscount>().ToTable("Bravatix_QuoteGeneralDiscounts");
            modelBuilder.Entity<Order>().ToTable("Bravatix_Orders");
            modelBuilder.Entity<OrderDetail>().ToTable("Bravatix_OrderDetails");
            modelBuilder.Entity<OrderGeneralExpense>().ToTable("Bravatix_OrderGeneralExpenses");
            modelBuilder.Entity<OrderGeneralDiscount>().ToTable("Bravatix_OrderGeneralDiscounts");
            modelBuilder.Entity<Waybill>().ToTable("Bravatix_Waybills");
            modelBuilder.Entity<WaybillDetail>().ToTable("Bravatix_WaybillDetails");
            modelBuilder.Entity<WaybillGeneralExpense>().ToTable("Bravatix_WaybillGeneralExpenses");
            modelBuilder.Entity<WaybillGeneralDiscount>().ToTable("Bravatix_WaybillGeneralDiscounts");
            modelBuilder.Entity<EDocumentOutbox>().ToTable("Bravatix_EDocumentOutboxes");
            modelBuilder.Entity<EDocumentInbox>().ToTable("Bravatix_EDocumentInboxes");
            modelBuilder.Entity<EDocumentStatusHistory>().ToTable("Bravatix_EDocumentStatusHistory");
            modelBuilder.Entity<EDocumentAliasCache>().ToTable("Bravatix_EDocumentAliasCaches");
            modelBuilder.Entity<EDocumentProviderSetting>().ToTable("Bravatix_EDocumentProviderSettings");
            modelBuilder.Entity<StockCount>().ToTable("Bravatix_StockCounts");
            modelBuilder.Entity<StockCountLine>().ToTable("Bravatix_StockCountLines");
            modelBuilder.Entity<StockVoucher>().ToTable("Bravatix_StockVouchers");
            modelBuilder.Entity<StockVoucherLine>().ToTable("Bravatix_StockVoucherLines");
            
            // Stok Fisi Iliskileri
            modelBuilder.Entity<StockVoucher>()
                .HasRequired(f => f.Warehouse)
                .WithMany()
                .HasForeignKey(f => f.WarehouseId)
                .WillCascadeOnDelete(false);
                
            // A voucher always has a source warehouse and may have a target one, and both keys
            // point at Warehouse. If both cascaded, SQL Server would reject the schema for
            // multiple cascade paths. With neither cascading, a warehouse that a voucher still
            // references cannot be deleted.
            modelBuilder.Entity<StockVoucher>()
                .HasOptional(f => f.TargetWarehouse)
                .WithMany()
                .HasForeignKey(f => f.TargetWarehouseId)
                .WillCascadeOnDelete(false);

            // Stok Maliyetlendirme (FIFO)
            modelBuilder.Entity<StockCostLayer>().ToTable("Bravatix_StockCostLayers");

            // Locations and product-location links get their own tables; their relations are
            // configured just below.
            modelBuilder.Entity<WarehouseLocation>().ToTable("Bravatix_WarehouseLocations");
            modelBuilder.Entity<ProductWarehouseLocation>().ToTable("Bravatix_ProductWarehouseLocations");

            // Locations form a tree through ParentId, where a root has ParentId null. Cascade is
            // off because SQL Server does not allow a cascading self-reference, so children have
            // to be moved or removed before their parent can be deleted.
            modelBuilder.Entity<WarehouseLocation>()
                .HasOptional(l => l.Parent)
                .WithMany(l => l.Children)
                .HasForeignKey(l => l.ParentId)
                .WillCascadeOnDelete(false);

            // Each location belongs to exactly one warehouse. WithMany() without an argument means
            // Warehouse exposes no collection of its locations; queries have to start from the
            // location side.
            modelBuilder.Entity<WarehouseLocation>()
                .HasRequired(l => l.Warehouse)
                .WithMany()
                .HasForeignKey(l => l.WarehouseId)
                .WillCascadeOnDelete(false);

            // Voucher lines may name a source location and a target location, both optional and
            // both non-cascading. Deleting a location that voucher lines still reference therefore
            // fails in the database instead of removing those lines.
            modelBuilder.Entity<StockVoucherLine>()
                .HasOptional(l => l.WarehouseLocation)
                .WithMany()
                .HasForeignKey(l => l.WarehouseLocationId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<StockVoucherLine>()
                .HasOptional(l => l.TargetWarehouseLocation)
                .WithMany()
                .HasForeignKey(l => l.TargetWarehouseLocationId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<TransferOrder>().ToTable("Bravatix_TransferOrders");
            modelBuilder.Entity<TransferOrderLine>().ToTable("Bravatix_TransferOrderLines");

            // A transfer order requires both a source and a target warehouse. Two required keys to
            // the same table are the case that forces cascade off on both; otherwise SQL Server
            // reports multiple cascade paths when the tables are created.
            modelBuilder.Entity<TransferOrder>()
                .HasRequired(t => t.SourceWarehouse)
                .WithMany()
                .HasForeignKey(t => t.SourceWarehouseId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<TransferOrder>()
                .HasRequired(t => t.TargetWarehouse)
                .WithMany()
                .HasForeignKey(t => t.TargetWarehouseId)
                .WillCascadeOnDelete(false);

            // StockVoucherId is optional, so a transfer order can be saved before any voucher is
            // linked. The relation is one-way: a voucher has no navigation listing its transfer
            // orders.
            modelBuilder.Entity<TransferOrder>()
                .HasOptional(t => t.StockVoucher)
                .WithMany()
                .HasForeignKey(t => t.StockVoucherId)
                .WillCascadeOnDelete(false);

            // Line-level locations are optional and independent, so a transfer line may name a
            // source location, a target location, both or neither.
            modelBuilder.Entity<TransferOrderLine>()
                .HasOptional(l => l.SourceLocation)
                .WithMany()
                .HasForeignKey(l => l.SourceLocationId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<TransferOrderLine>()
                .HasOptional(l => l.TargetLocation)
                .WithMany()
                .HasForeignKey(l => l.TargetLocationId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<WarehouseLocationStock>().ToTable("Bravatix_WarehouseLocationStocks");
            // A second row with the same ProductId, VariantId and WarehouseLocationId fails on
            // insert with a unique-key violation naming UQ_LocStock_Product_Location. If VariantId
            // is nullable, SQL Server treats NULLs as equal in a unique index, so a product
            // without a variant can hold only one row per location.
            modelBuilder.Entity<WarehouseLocationStock>()
                .HasIndex(s => new { s.ProductId, s.VariantId, s.WarehouseLocationId })
                .IsUnique()
                .HasName("UQ_LocStock_Product_Location");

            // Picking & Put-Away Orders
            modelBuilder.Entity<PickingOrder>().ToTable("Bravatix_PickingOrders");
            modelBuilder.Entity<PickingOrderLine>().ToTable("Bravatix_PickingOrderLines");
            // Every picking order must reference a warehouse. Like all warehouse keys here, it
            // does not cascade, so deleting the warehouse is refused while picking orders point at
            // it.
            modelBuilder.Entity<PickingOrder>()
                .HasRequired(p => p.Warehouse)
                .WithMany()
                .HasForeignKey(p => p.WarehouseId)
                .WillCascadeOnDelete(false);
            // StockVoucherId is optional, so a picking order can be saved without a voucher.
            modelBuilder.Entity<PickingOrder>()
                .HasOptional(p => p.StockVoucher)
                .WithMany()
                .HasForeignKey(p => p.StockVoucherId)
                .WillCascadeOnDelete(false);
            // SourceLocationId and ActualLocationId are two independent optional keys to
            // WarehouseLocation. They may point at the same location, at different ones, or be
            // null.
            modelBuilder.Entity<PickingOrderLine>()
                .HasOptional(l => l.SourceLocation)
                .WithMany()
                .HasForeignKey(l => l.SourceLocationId)
                .WillCascadeOnDelete(false);
            modelBuilder.Entity<PickingOrderLine>()
                .HasOptional(l => l.ActualLocation)
                .WithMany()
                .HasForeignKey(l => l.ActualLocationId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<PutAwayOrder>().ToTable("Bravatix_PutAwayOrders");
            modelBuilder.Entity<PutAwayOrderLine>().ToTable("Bravatix_PutAwayOrderLines");
            // Put-away orders mirror picking orders: a required, non-cascading warehouse key on
            // the header, and optional location keys on the lines.
            modelBuilder.Entity<PutAwayOrder>()
                .HasRequired(p => p.Warehouse)
                .WithMany()
                .HasForeignKey(p => p.WarehouseId)
                .WillCascadeOnDelete(false);
            // SuggestedLocationId and ActualLocationId are independent, so they can differ or
            // either can be null. Neither cascades, so a location still referenced by a put-away
            // line cannot be deleted.
            modelBuilder.Entity<PutAwayOrderLine>()
                .HasOptional(l => l.SuggestedLocation)
                .WithMany()
                .HasForeignKey(l => l.SuggestedLocationId)
                .WillCascadeOnDelete(false);
            modelBuilder.Entity<PutAwayOrderLine>()
                .HasOptional(l => l.ActualLocation)
                .WithMany()
                .HasForeignKey(l => l.ActualLocationId)
                .WillCascadeOnDelete(false);

            // Account Slips (Cari Fiş Modülü)
            modelBuilder.Entity<AccountSlip>().ToTable("Bravatix_AccountSlips");
            modelBuilder.Entity<AccountSlipLine>().ToTable("Bravatix_AccountSlipLines");

            // Product Attributes & Variants
            modelBuilder.Entity<ProductAttribute>().ToTable("Bravatix_ProductAttributes");
            modelBuilder.Entity<ProductAttributeOption>().ToTable("Bravatix_ProductAttributeOptions");
            modelBuilder.Entity<ProductAttributeValue>().ToTable("Bravatix_ProductAttributeValues");
            modelBuilder.Entity<ProductVariantGroup>().ToTable("Bravatix_ProductVariantGroups");
            modelBuilder.Entity<ProductVariantGroupValue>().ToTable("Bravatix_ProductVariantGroupValues");
            modelBuilder.Entity<ProductVariant>().ToTable("Bravatix_ProductVariants");
            // Variant Şablonları
            modelBuilder.Entity<VariantTemplate>().ToTable("Bravatix_VariantTemplates");
            modelBuilder.Entity<VariantTemplateGroup>().ToTable("Bravatix_VariantTemplateGroups");
            modelBuilder.Entity<VariantTemplateGroupValue>().ToTable("Bravatix_VariantTemplateGroupValues");

            // Lot & Seri Numaralari
            modelBuilder.Entity<ProductLot>().ToTable("Bravatix_ProductLots");
            modelBuilder.Entity<ProductSerialNumber>().ToTable("Bravatix_ProductSerialNumbers");
            modelBuilder.Entity<StockMovementSerial>().ToTable("Bravatix_StockMovementSerials");

            modelBuilder.Entity<Branch>().ToTable("Bravatix_Branches");
            modelBuilder.Entity<AuditLog>().ToTable("Bravatix_AuditLogs");

            // Onay Mekanizmasi
            modelBuilder.Entity<ApprovalRule>().ToTable("Bravatix_ApprovalRules");
            modelBuilder.Entity<ApprovalRequest>().ToTable("Bravatix_ApprovalRequests");

            // Bildirim Sistemi
            modelBuilder.Entity<NotificationRule>().ToTable("Bravatix_NotificationRules");
            modelBuilder.Entity<Notification>().ToTable("Bravatix_Notifications");

            // Temsilci/Plasiyer Yönetimi
            modelBuilder.Entity<Representative>().ToTable("Bravatix_Representatives");
            modelBuilder.Entity<FirmRepresentative>().ToTable("Bravatix_FirmRepresentatives");

            // Fiyat Listesi Yönetimi
            modelBuilder.Entity<PriceList>().ToTable("Bravatix_PriceLists");
            modelBuilder.Entity<PriceListLine>().ToTable("Bravatix_PriceListLines");
            modelBuilder.Entity<PriceListAssignment>().ToTable("Bravatix_PriceListAssignments");

            // Muhasebe
            modelBuilder.Entity<ChartOfAccount>().ToTable("Bravatix_ChartOfAccounts");
            modelBuilder.Entity<JournalEntry>().ToTable("Bravatix_JournalEntries");
            modelBuilder.Entity<JournalEntryLine>().ToTable("Bravatix_JournalEntryLines");

            // Tax & VAT Management
            modelBuilder.Entity<TaxZone>().ToTable("Bravatix_TaxZones");
            modelBuilder.Entity<TaxZoneCountry>().ToTable("Bravatix_TaxZoneCountries");
            modelBuilder.Entity<TaxClass>().ToTable("Bravatix_TaxClasses");
            modelBuilder.Entity<CustomerTaxCategory>().ToTable("Bravatix_CustomerTaxCategories");
            modelBuilder.Entity<TaxRule>().ToTable("Bravatix_TaxRules");
            modelBuilder.Entity<ViesValidationLog>().ToTable("Bravatix_ViesValidationLogs");
            modelBuilder.Entity<FirmTaxRegistration>().ToTable("Bravatix_FirmTaxRegistrations");

            // Firm Addresses & Countries
            modelBuilder.Entity<FirmAddress>().ToTable("Bravatix_FirmAddresses");
            modelBuilder.Entity<Country>().ToTable("Bravatix_Countries");

            // Pazaryeri Entegrasyonu
            modelBuilder.Entity<MarketplaceStore>().ToTable("Bravatix_MarketplaceStores");
            modelBuilder.Entity<MarketplaceProductMapping>().ToTable("Bravatix_MarketplaceProductMappings");
            modelBuilder.Entity<MarketplaceOrder>().ToTable("Bravatix_MarketplaceOrders");
            modelBuilder.Entity<MarketplaceOrderLine>().ToTable("Bravatix_MarketplaceOrderLines");
            modelBuilder.Entity<MarketplaceSyncLog>().ToTable("Bravatix_MarketplaceSyncLogs");

            // Döviz Kurları
            modelBuilder.Entity<CurrencyExchangeRate>().ToTable("Bravatix_CurrencyExchangeRates");
            // EF6 maps decimal to decimal(18,2) by default, which would round a rate such as
            // 1.234567 to 1.23. Precision 18,6 keeps all six fractional digits.
            modelBuilder.Entity<CurrencyExchangeRate>().Property(r => r.Rate).HasPrecision(18, 6);

            // Döviz desteği decimal precision tanımları
            modelBuilder.Entity<Invoice>().Property(i => i.ExchangeRate).HasPrecision(18, 6);
            // The document headers get the same six-place precision, so an exchange rate stored on
            // a quote, order or waybill carries the same digits as CurrencyExchangeRate.Rate.
            modelBuilder.Entity<Quote>().Property(q => q.ExchangeRate).HasPrecision(18, 6);
            modelBuilder.Entity<Order>().Property(o => o.ExchangeRate).HasPrecision(18, 6);
            modelBuilder.Entity<Waybill>().Property(w => w.ExchangeRate).HasPrecision(18, 6);

            // View Models
            modelBuilder.Entity<InvoiceListViewModel>().ToTable("vw_InvoiceList").HasKey(x => x.ID);
            // Each list model maps to a view named vw_ followed by the list name, keyed on ID.
            // EnsureSchemaUpdates rewrites the definition of vw_InvoiceList, and the view's column
            // names have to keep matching the properties of InvoiceListViewModel for reads to
            // succeed.
            modelBuilder.Entity<WaybillListViewModel>().ToTable("vw_WaybillList").HasKey(x => x.ID);
            modelBuilder.Entity<OrderListViewModel>().ToTable("vw_OrderList").HasKey(x => x.ID);
            modelBuilder.Entity<QuoteListViewModel>().ToTable("vw_QuoteList").HasKey(x => x.ID);
            modelBuilder.Entity<CariHesapListViewModel>().ToTable("vw_CariHesapList").HasKey(x => x.ID);

            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// Deneme modunda kayit limitini kontrol eder.
        /// Sadece yeni kayitlarda (INSERT) kontrol yapilir.
        /// </summary>
        private void CheckTrialLimits()
        {
            // With no delegate assigned, or with the delegate returning false, no limit applies at
            // all. The delegate is called on every save, so trial status can change without
            // recreating contexts.
            if (GetIsTrialMode == null || !GetIsTrialMode())
                return;

            // Yeni eklenen kayitlardaki tipleri bul
            var addedTypes = ChangeTracker.Entries()
                .Where(e => e.State == EntityState.Added && _trialTrackedTypes.Contains(e.Entity.GetType()))
                .Select(e => e.Entity.GetType())
                .Distinct()
                .ToList();

            // Only types with at least one Added entry in this save are checked, each once thanks
            // to Distinct, and each type is counted separately. With the default limit of 2000, a
            // database holding 2000 firms and 10 products refuses a save that adds a firm but
            // accepts one that adds only products. Modified and Deleted entries never trigger the
            // check.
            foreach (var type in addedTypes)
            {
                // Bu tipteki mevcut kayit sayisi
                int currentCount = CountEntities(type);
                // The comparison uses the rows already stored, not stored plus pending: 2000
                // stored rows throw, while 1999 let the save through. Because CountEntities yields
                // 0 on failure, which is below any positive limit, a failed count never blocks the
                // save.
                if (currentCount >= TrialRecordLimit)
                {
                    string displayName = _entityDisplayNames.TryGetValue(type, out var name) ? name : type.Name;
                    // The throw happens before base.SaveChanges, so nothing from this save reaches
                    // the database. The collected audit entries are discarded with the stack. The
                    // BaseEntity stamps already set by OnBeforeSaveChanges stay on the tracked
                    // objects.
                    throw new TrialLimitExceededException(displayName, currentCount, TrialRecordLimit);
                }
            }
        }

        /// <summary>
        /// Belirli tipteki mevcut kayit sayisini doner. Hata olursa 0 doner.
        /// </summary>
        private int CountEntities(Type entityType)
        {
            try
            {
                // Queryable.Count is generic and the type is only known at run time. The
                // one-parameter overload is therefore found by reflection, closed over entityType,
                // and invoked with the non-generic Set(entityType) as its source. The query runs
                // as a COUNT over the whole table with no company or IsDeleted filter, so
                // soft-deleted rows and rows of every company are included.
                return (int)typeof(Queryable).GetMethods().First(m => m.Name == "Count" && m.GetParameters().Length == 1)
                    .MakeGenericMethod(entityType).Invoke(null, new object[] { Set(entityType) });
            }
            catch
            {
                // Any exception ends up here, whether from the lookup, from the connection, or
                // from the query wrapped by Invoke.
                return 0;
            }
        }

        /// <summary>
        /// SaveChanges çagrilirken audit kayitlarini olusturur. Yeni kayitlarin ID'leri
        /// kayittan sonra belli oldugu icin audit kayitlari ikinci bir kayitla yazilir.
        /// </summary>
        public override int SaveChanges()
        {
            // Audit entries have to be collected before the save. Once base.SaveChanges runs,
            // saved entries become Unchanged or Detached and the original values of updates and
            // deletes are gone.
            var auditEntries = OnBeforeSaveChanges();
            // The trial check runs after auditing, so it sees the same DetectChanges result. If it
            // throws, the exception leaves this method before anything is written.
            CheckTrialLimits();

            // This call goes to DbContext directly, so it does not re-enter this override. Its
            // return value, the number of state entries written, is what the caller receives;
            // audit rows are not added into it.
            int result = base.SaveChanges();

            if (auditEntries.Count > 0)
            {
                // Yeni kaydedilen entity'lerin ID'leri artik bilinir
                foreach (var entry in auditEntries.Where(e => e.Action == "Insert"))
                {
                    // An inserted row's identity is only known after the save, so RecordId and
                    // NewValues are taken now. At this point the entry is Unchanged and its
                    // current values include the generated ID. GetEntityId yields null for types
                    // without an int property named ID.
                    entry.RecordId = GetEntityId(entry.EntityEntry);
                    entry.NewValues = SerializeProperties(entry.EntityEntry, EntityState.Added);
                }

                // Writes one AuditLog per collected entry. UserLogin and CompanyId were read once
                // before the save, so all rows of one batch share them. Timestamp uses local
                // DateTime.Now, evaluated per row.
                foreach (var entry in auditEntries)
                {
                    auditLogs.Add(new AuditLog
                    {
                        UserLogin = entry.UserLogin,
                        Action = entry.Action,
                        TableName = entry.TableName,
                        RecordId = entry.RecordId,
                        OldValues = entry.OldValues,
                        NewValues = entry.NewValues,
                        ChangedColumns = entry.ChangedColumns,
                        Timestamp = DateTime.Now,
                        CompanyId = entry.CompanyId
                    });
                }

                // The second save also calls the base method, so audit rows are neither audited
                // nor trial-checked. It runs after the first save has been written; if it throws,
                // the exception reaches the caller with the business changes already in the
                // database and no audit rows.
                base.SaveChanges();
            }

            return result;
        }

        /// <summary>
        /// SaveChanges ile ayni audit mantiginin async versiyonu.
        /// </summary>
        public override async System.Threading.Tasks.Task<int> SaveChangesAsync(System.Threading.CancellationToken cancellationToken)
        {
            // Same order as SaveChanges. Audit capture and the trial check run synchronously
            // before the first await, including the count query. Because this is an async method,
            // a trial limit exception still reaches the caller through the returned task rather
            // than as a direct throw.
            var auditEntries = OnBeforeSaveChanges();
            CheckTrialLimits();

            // The token is passed to both saves. A cancellation that takes effect during the
            // second save leaves the business rows written and the audit rows unsaved.
            int result = await base.SaveChangesAsync(cancellationToken);

            if (auditEntries.Count > 0)
            {
                // Insert IDs are read after the await for the same reason as in SaveChanges. The
                // two methods repeat the same post-save steps, so a change to one has to be made
                // in the other as well.
                foreach (var entry in auditEntries.Where(e => e.Action == "Insert"))
                {
                    entry.RecordId = GetEntityId(entry.EntityEntry);
                    entry.NewValues = SerializeProperties(entry.EntityEntry, EntityState.Added);
                }

                foreach (var entry in auditEntries)
                {
                    auditLogs.Add(new AuditLog
                    {
                        UserLogin = entry.UserLogin,
                        Action = entry.Action,
                        TableName = entry.TableName,
                        RecordId = entry.RecordId,
                        OldValues = entry.OldValues,
                        NewValues = entry.NewValues,
                        ChangedColumns = entry.ChangedColumns,
                        Timestamp = DateTime.Now,
                        CompanyId = entry.CompanyId
                    });
                }

                // Awaited, so the returned task completes only after the audit rows are written or
                // the second save fails.
                await base.SaveChangesAsync(cancellationToken);
            }

            return result;
        }

        /// <summary>
        /// Redirects to the token overload with CancellationToken.None, so callers of either async
        /// overload go through the same audit and trial path.
        /// </summary>
        public override Task<int> SaveChangesAsync()
        {
            return SaveChangesAsync(System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// SaveChanges çalışmadan önce değişen entity'leri tespit eder ve AuditLog kayıtları oluşturur.
        /// Returns the list of audit entries to be saved AFTER the main operation completes.
        /// </summary>
        private List<AuditEntry> OnBeforeSaveChanges()
        {
            // Forces EF to compare its snapshots now, so each entry's State reflects property
            // edits made on plain objects. The loop below relies on Modified states and on
            // OriginalValues differing from CurrentValues.
            ChangeTracker.DetectChanges();
            // Each hook is read once per save. A null delegate yields null, so stamps and audit
            // rows then carry a null user or company.
            var userLogin = GetActiveUserLogin?.Invoke();
            var companyId = GetActiveCompanyId?.Invoke();
            var auditEntries = new List<AuditEntry>();

            // Entries() covers every tracked entity in any state. BaseEntity stamping happens
            // before the Unchanged/Detached filter below, but it only acts on Added and Modified
            // entries, so other entities are left as they are.
            foreach (var entry in ChangeTracker.Entries())
            {
                // AuditLog'un kendisini tekrar loglamayalım
                if (entry.Entity is AuditLog) continue;

                // View Model olan entity'leri atla (EF sınıf namespace kontrolü ile)
                var ns = entry.Entity.GetType().Namespace ?? "";
                // Namespace is null for types in the global namespace, hence the empty fallback.
                // Any type whose namespace merely contains the text ViewModels is skipped,
                // wherever it is declared.
                if (ns.Contains("ViewModels")) continue;

                // Stamping edits the entity objects after DetectChanges has already run.
                // base.SaveChanges runs change detection again when automatic detection is on,
                // which is how these later edits reach the database in the same save.
                if (entry.Entity is BaseEntity baseEntity)
                {
                    if (entry.State == EntityState.Added)
                    {
                        // Creator fields that a caller already filled are kept. Only an empty
                        // CreatedBy and a null CreatedDate are set, so rows added with explicit
                        // creator values keep them.
                        if (string.IsNullOrEmpty(baseEntity.CreatedBy))
                            baseEntity.CreatedBy = userLogin;
                        if (baseEntity.CreatedDate == null)
                            baseEntity.CreatedDate = DateTime.Now;
                    }
                    // Modifier fields are always overwritten, so a ModifiedBy or ModifiedDate set
                    // by the caller is replaced by the active user and the current local time.
                    if (entry.State == EntityState.Modified)
                    {
                        baseEntity.ModifiedBy = userLogin;
                        baseEntity.ModifiedDate = DateTime.Now;
                    }
                }

                // Audit log oluştururken Unchanged entity'leri atla (FK navigasyonlarından gelen)
                if (entry.State == EntityState.Unchanged || entry.State == EntityState.Detached)
                    continue;

                // The table name is resolved before the switch, so every audit row carries it,
                // including Delete rows. Types not listed in GetTableName fall back to their class
                // name.
                var tableName = GetTableName(entry);
                var auditEntry = new AuditEntry
                {
                    EntityEntry = entry,
                    UserLogin = userLogin,
                    CompanyId = companyId,
                    TableName = tableName
                };

                // Unchanged and Detached entries were skipped above, so only Added, Modified and
                // Deleted reach this switch. The default branch drops any other state without an
                // audit row.
                switch (entry.State)
                {
                    case EntityState.Added:
                        // Insert entries leave RecordId, OldValues, NewValues and ChangedColumns
                        // empty here. The save overrides fill RecordId and NewValues after the
                        // save; OldValues and ChangedColumns stay null for inserts.
                        auditEntry.Action = "Insert";
                        // PrimaryKey henüz atanmamış olabilir, SaveChanges sonrası güncellenecek
                        break;

                    case EntityState.Modified:
                        // Only properties whose original and current values differ are kept. A
                        // Modified entry whose values all equal the originals, e.g. a field set
                        // from 5 back to 5, yields an empty dictionary.
                        var changedProps = GetChangedProperties(entry);
                        // In C#, continue inside a switch moves to the next foreach iteration, so
                        // an entry without real changes is never added to the list.
                        if (changedProps.Count == 0) continue; // Hiç gerçek değişiklik yoksa atla

                        // SoftDelete durumu: IsDeleted false->true degisimi anlamina gelir
                        var isSoftDeleted = changedProps.ContainsKey("IsDeleted")
                            && true.Equals(entry.CurrentValues["IsDeleted"]);

                        // A soft delete is an update that sets IsDeleted to true. It is logged as
                        // Delete, but unlike a hard Delete it carries old and new values of every
                        // changed column. Setting IsDeleted back to false logs Update, since the
                        // current value is then false. true.Equals matches only a boxed bool true,
                        // so a null IsDeleted counts as not deleted.
                        auditEntry.Action = isSoftDeleted ? "Delete" : "Update";
                        auditEntry.RecordId = GetEntityId(entry);
                        // OldValues and NewValues hold only the changed columns, as JSON objects
                        // keyed by property name. Changing Price from 10 to 12 and Name from A to
                        // B gives {"Price":10,"Name":"A"} and {"Price":12,"Name":"B"}, with
                        // ChangedColumns Price,Name.
                        auditEntry.OldValues = JsonConvert.SerializeObject(
                            changedProps.ToDictionary(k => k.Key, v => v.Value.Item1));
                        auditEntry.NewValues = JsonConvert.SerializeObject(
                            changedProps.ToDictionary(k => k.Key, v => v.Value.Item2));
                        auditEntry.ChangedColumns = string.Join(",", changedProps.Keys);
                        break;

                    case EntityState.Deleted:
                        // A hard delete stores every property of the row as loaded in OldValues
                        // and leaves NewValues and ChangedColumns null.
                        auditEntry.Action = "Delete";
                        auditEntry.RecordId = GetEntityId(entry);
                        auditEntry.OldValues = SerializeProperties(entry, EntityState.Deleted);
                        break;

                    default:
                        continue;
                }

                // Entries are collected in change tracker order, and the save overrides write them
                // as AuditLog rows in the same order.
                auditEntries.Add(auditEntry);
            }

            return auditEntries;
        }

        private static int? GetEntityId(System.Data.Entity.Infrastructure.DbEntityEntry entry)
        {
            try
            {
                // Only a property named exactly ID is used, with case-sensitive matching, so a key
                // named Id or a composite key yields null. The as int? cast also gives null for
                // non-int keys such as long or Guid, and any exception while reading values ends
                // in the same null.
                var idProp = entry.CurrentValues.PropertyNames.FirstOrDefault(p => p == "ID");
                if (idProp != null)
                    return entry.CurrentValues[idProp] as int?;
            }
            catch { }
            return null;
        }

        private static string GetTableName(System.Data.Entity.Infrastructure.DbEntityEntry entry)
        {
            // Lazy-loading proxies are generated subclasses in the DynamicProxies namespace.
            // Stepping to BaseType turns a proxy of Product back into Product, so the dictionary
            // lookup finds it.
            var entityType = entry.Entity.GetType();

            // Dynamic Proxy sınıflarını atla (EF tarafından oluşturulan)
            if (entityType.Namespace == "System.Data.Entity.DynamicProxies")
                entityType = entityType.BaseType;

            // The dictionary is built anew on every call, once per audited entry. It covers only
            // part of the mapped types; Offer or InvoiceLineDiscount, for example, fall through to
            // their class names.
            var tableNames = new Dictionary<Type, string>
            {
                { typeof(Firm), "Bravatix_Firms" },
                { typeof(Company), "Bravatix_Companies" },
                { typeof(Category), "Bravatix_Categories" },
                { typeof(Product), "Bravatix_Products" },
                { typeof(Service), "Bravatix_Services" },
                { typeof(Invoice), "Bravatix_Invoices" },
                { typeof(InvoiceDetail), "Bravatix_InvoiceDetails" },
                { typeof(Order), "Bravatix_Orders" },
                { typeof(OrderDetail), "Bravatix_OrderDetails" },
                { typeof(Waybill), "Bravatix_Waybills" },
                { typeof(WaybillDetail), "Bravatix_WaybillDetails" },
                { typeof(Quote), "Bravatix_Quotes" },
                { typeof(QuoteDetail), "Bravatix_QuoteDetails" },
                { typeof(Warehouse), "Bravatix_Warehouses" },
                { typeof(Bank), "Bravatix_Banks" },
                { typeof(CashBox), "Bravatix_CashBoxes" },
                { typeof(CashBoxMovement), "Bravatix_CashBoxMovements" },
                { typeof(BankMovement), "Bravatix_BankMovements" },
                { typeof(Cheque), "Bravatix_Cheques" },
                { typeof(FixedDefinition), "Bravatix_FixedDefinitions" },
                { typeof(UserAccount), "Bravatix_Users" },
                { typeof(AccountSlip), "Bravatix_AccountSlips" },
                { typeof(AccountSlipLine), "Bravatix_AccountSlipLines" },
                { typeof(Branch), "Bravatix_Branches" },
                { typeof(StockVoucher), "Bravatix_StockVouchers" },
                { typeof(StockVoucherLine), "Bravatix_StockVoucherLines" },
                { typeof(StockCount), "Bravatix_StockCounts" },
                { typeof(StockCountLine), "Bravatix_StockCountLines" },
                { typeof(DocumentSequence), "Bravatix_DocumentSequences" },
                { typeof(Parameter), "Bravatix_Parameters" },
                { typeof(ReportTemplate), "Bravatix_ReportTemplates" },
                { typeof(ProductAttribute), "Bravatix_ProductAttributes" },
                { typeof(ProductAttributeOption), "Bravatix_ProductAttributeOptions" },
                { typeof(ProductAttributeValue), "Bravatix_ProductAttributeValues" },
                { typeof(ProductLot), "Bravatix_ProductLots" },
                { typeof(ProductSerialNumber), "Bravatix_ProductSerialNumbers" },
                { typeof(StockMovementSerial), "Bravatix_StockMovementSerials" },
                { typeof(ApprovalRule), "Bravatix_ApprovalRules" },
                { typeof(ApprovalRequest), "Bravatix_ApprovalRequests" },
                { typeof(NotificationRule), "Bravatix_NotificationRules" },
                { typeof(Notification), "Bravatix_Notifications" },
                { typeof(StockCostLayer), "Bravatix_StockCostLayers" },
                { typeof(PriceList), "Bravatix_PriceLists" },
                { typeof(PriceListLine), "Bravatix_PriceListLines" },
                { typeof(PriceListAssignment), "Bravatix_PriceListAssignments" }
            };

            if (tableNames.TryGetValue(entityType, out string tableName))
                return tableName;

            // An unlisted type is logged under its bare class name, e.g. OfferDetail rather than a
            // table name.
            return entityType.Name;
        }

        /// <summary>
        /// Modified durumdaki entity'de orijinal ve guncel degeri farkli olan alanlari doner.
        /// </summary>
        private static Dictionary<string, Tuple<object, object>> GetChangedProperties(System.Data.Entity.Infrastructure.DbEntityEntry entry)
        {
            var changes = new Dictionary<string, Tuple<object, object>>();

            // Property names come from OriginalValues, which list the entity's mapped properties
            // and no navigation properties. A changed reference therefore shows up only through a
            // foreign key property, when the entity has one.
            foreach (var propName in entry.OriginalValues.PropertyNames)
            {
                var originalValue = entry.OriginalValues[propName];
                var currentValue = entry.CurrentValues[propName];

                // object.Equals handles null on either side and compares boxed values by value.
                // For example, 10.0m and 10.00m count as equal, while null against an empty string
                // counts as a change.
                if (!object.Equals(originalValue, currentValue))
                {
                    // Item1 is the original value and Item2 the current one; OnBeforeSaveChanges
                    // splits them into the OldValues and NewValues JSON.
                    changes[propName] = Tuple.Create(originalValue, currentValue);
                }
            }

            return changes;
        }

        private static string SerializeProperties(System.Data.Entity.Infrastructure.DbEntityEntry entry, EntityState state)
        {
            try
            {
                // For Deleted entries, the original values are the row as it was read. For
                // inserts, read after the save, the current values are used, and they include the
                // generated key.
                var values = state == EntityState.Deleted ? entry.OriginalValues : entry.CurrentValues;
                var dict = new Dictionary<string, object>();
                foreach (var propName in values.PropertyNames)
                {
                    dict[propName] = values[propName];
                }
                // JSON.NET writes the dictionary as one object whose keys are property names, with
                // DateTime values in its default ISO 8601 format.
                return JsonConvert.SerializeObject(dict);
            }
            catch
            {
                // A failure anywhere, including a value JSON.NET cannot serialize, leaves the
                // audit column null instead of failing the save.
                return null;
            }
        }

        /// <summary>
        /// Static and separate from normal saves. It opens its own short-lived context on the given
        /// connection and sends one T-SQL batch. That batch adds missing columns and tables, seeds
        /// permissions and a parameter, and rewrites vw_InvoiceList. Every step except the view
        /// rewrite checks for its object first, so calling it on each start changes nothing on an
        /// up-to-date database beyond reapplying the same view definition.
        /// </summary>
        public static void EnsureSchemaUpdates(string connectionString)
        {
            // Any error, from connecting or from the SQL, is written to trace and then rethrown,
            // so callers still see the failure. Columns are added one by one under their own
            // checks, except the cost layer currency columns: when CurrencyCode is missing,
            // OriginalUnitCost, CurrencyCode and ExchangeRate are added together.
            try
            {
                // The whole script is one batch, so all T-SQL variables share one scope. That is
                // why each Admin role lookup uses its own variable name; declaring the same
                // variable twice in a batch is an error. Permission seeding runs only when the
                // permissions table exists, and it grants the new keys to a role named Admin, if
                // there is one, without duplicating existing grants.
                using (var context = new SuiteDbContext(connectionString))
                {
                    // ALTER VIEW must be the only statement in its batch, so it is wrapped in
                    // EXEC, with the inner quotes doubled as in ''INVOICE''. The rewrite requires
                    // vw_InvoiceList to exist already. The STOCK_COSTING_METHOD parameter is
                    // inserted with value 1 only when no row with that code exists, so a value
                    // already chosen is never reset.
                    context.Database.ExecuteSqlCommand(@"
                        IF COL_LENGTH('Bravatix_StockMovementSerials', 'WaybillDetailId') IS NULL
                        BEGIN
                            ALTER TABLE Bravatix_StockMovementSerials ADD WaybillDetailId INT NULL;
                        END

                        IF COL_LENGTH('Bravatix_StockMovementSerials', 'InvoiceDetailId') IS NULL
                        BEGIN
                            ALTER TABLE Bravatix_StockMovementSerials ADD InvoiceDetailId INT NULL;
                        END

                        -- StockVoucherLineId nullable yapmali: fatura/irsaliye satirlari stok fisi olmadan seri/lot kaydedebilir
                        IF EXISTS (
                            SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                            WHERE TABLE_NAME = 'Bravatix_StockMovementSerials' AND COLUMN_NAME = 'StockVoucherLineId' AND IS_NULLABLE = 'NO'
                        )
                        BEGIN
                            ALTER TABLE Bravatix_StockMovementSerials ALTER COLUMN StockVoucherLineId INT NULL;
                        END

                        -- Onay Mekanizmasi: Tablolari olustur
                        IF OBJECT_ID('Bravatix_ApprovalRules', 'U') IS NULL
                        BEGIN
                            CREATE TABLE [dbo].[Bravatix_ApprovalRules](
                                [ID]                INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ApprovalRules] PRIMARY KEY,
                                [RuleName]          NVARCHAR(250) NOT NULL,
                                [DocumentType]      INT NOT NULL,
                                [MinAmount]         DECIMAL(18,2) NULL,
                                [MaxAmount]         DECIMAL(18,2) NULL,
                                [ApproverType]      INT NOT NULL DEFAULT(0),
                                [ApproverUserLogin] NVARCHAR(100) NULL,
                                [ApproverRoleName]  NVARCHAR(100) NULL,
                                [StepOrder]         INT NOT NULL DEFAULT(1),
                                [IsActive]          BIT NOT NULL DEFAULT(1),
                                [Description]       NVARCHAR(500) NULL,
                                [CreatedDate]       DATETIME NOT NULL DEFAULT(GETDATE()),
                                [CreatedBy]         NVARCHAR(100) NULL,
                                [ModifiedDate]      DATETIME NULL,
                                [ModifiedBy]        NVARCHAR(100) NULL
                            );
                        END

                        -- ApproverType ve ApproverRoleName kolonlarini ekle (rol bazli onay destegi)
                        IF NOT EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('Bravatix_ApprovalRules') AND name = 'ApproverType')
                            ALTER TABLE [dbo].[Bravatix_ApprovalRules] ADD [ApproverType] INT NOT NULL DEFAULT(0);

                        IF NOT EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('Bravatix_ApprovalRules') AND name = 'ApproverRoleName')
                            ALTER TABLE [dbo].[Bravatix_ApprovalRules] ADD [ApproverRoleName] NVARCHAR(100) NULL;

                        -- ApproverUserLogin artik nullable (rol bazli kurallarda bos olabilir)
                        IF EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('Bravatix_ApprovalRules') AND name = 'ApproverUserLogin' AND is_nullable = 0)
                            ALTER TABLE [dbo].[Bravatix_ApprovalRules] ALTER COLUMN [ApproverUserLogin] NVARCHAR(100) NULL;

                        IF OBJECT_ID('Bravatix_ApprovalRequests', 'U') IS NULL
                        BEGIN
                            CREATE TABLE [dbo].[Bravatix_ApprovalRequests](
                                [ID]                INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ApprovalRequests] PRIMARY KEY,
                                [DocumentType]      INT NOT NULL,
                                [DocumentId]        INT NOT NULL,
                                [DocumentNumber]    NVARCHAR(100) NULL,
                                [DocumentAmount]    DECIMAL(18,2) NULL,
                                [ApprovalRuleId]    INT NOT NULL,
                                [CurrentStepOrder]  INT NOT NULL DEFAULT(1),
                                [Status]            INT NOT NULL DEFAULT(0),
                                [ApproverUserLogin] NVARCHAR(100) NULL,
                                [ApproverRoleName]  NVARCHAR(100) NULL,
                                [DecisionDate]      DATETIME NULL,
                                [DecisionNote]      NVARCHAR(500) NULL,
                                [RequestedBy]       NVARCHAR(100) NULL,
                                [RequestDate]       DATETIME NOT NULL DEFAULT(GETDATE()),
                                [CreatedDate]       DATETIME NOT NULL DEFAULT(GETDATE()),
                                [CreatedBy]         NVARCHAR(100) NULL,
                                [ModifiedDate]      DATETIME NULL,
                                [ModifiedBy]        NVARCHAR(100) NULL
                            );
                        END

                        -- ApprovalRequests tablosuna ApproverRoleName kolonu ekle
                        IF OBJECT_ID('Bravatix_ApprovalRequests', 'U') IS NOT NULL
                        AND NOT EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('Bravatix_ApprovalRequests') AND name = 'ApproverRoleName')
                            ALTER TABLE [dbo].[Bravatix_ApprovalRequests] ADD [ApproverRoleName] NVARCHAR(100) NULL;

                        -- Bildirim Sistemi: Tablolari olustur
                        IF OBJECT_ID('Bravatix_NotificationRules', 'U') IS NULL
                        BEGIN
                            CREATE TABLE [dbo].[Bravatix_NotificationRules](
                                [ID]                    INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_NotificationRules] PRIMARY KEY,
                                [RuleName]              NVARCHAR(250) NOT NULL,
                                [NotificationType]      INT NOT NULL,
                                [ThresholdValue]        DECIMAL(18,2) NULL,
                                [DaysBefore]            INT NULL,
                                [IsActive]              BIT NOT NULL DEFAULT(1),
                                [CheckIntervalMinutes]  INT NOT NULL DEFAULT(30),
                                [Description]           NVARCHAR(500) NULL,
                                [TargetUserLogin]       NVARCHAR(100) NULL,
                                [TargetRoleName]        NVARCHAR(100) NULL,
                                [CreatedDate]           DATETIME NULL DEFAULT(GETDATE()),
                                [CreatedBy]             NVARCHAR(100) NULL,
                                [ModifiedDate]          DATETIME NULL,
                                [ModifiedBy]            NVARCHAR(100) NULL,
                                [IsDeleted]             BIT NOT NULL DEFAULT(0)
                            );
                        END

                        IF OBJECT_ID('Bravatix_Notifications', 'U') IS NULL
                        BEGIN
                            CREATE TABLE [dbo].[Bravatix_Notifications](
                                [ID]                    INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Notifications] PRIMARY KEY,
                                [NotificationRuleId]    INT NULL,
                                [NotificationType]      INT NOT NULL,
                                [Title]                 NVARCHAR(250) NOT NULL,
                                [Message]               NVARCHAR(1000) NULL,
                                [Severity]              INT NOT NULL DEFAULT(0),
                                [IsRead]                BIT NOT NULL DEFAULT(0),
                                [UserLogin]             NVARCHAR(100) NULL,
                                [RelatedTable]          NVARCHAR(100) NULL,
                                [RelatedRecordId]       INT NULL,
                                [CreatedDate]           DATETIME NOT NULL DEFAULT(GETDATE()),
                                [IsDeleted]             BIT NOT NULL DEFAULT(0)
                            );
                        END

                        -- Bildirim izinlerini ekle
                        IF OBJECT_ID('Bravatix_Permissions', 'U') IS NOT NULL
                        BEGIN
                            IF NOT EXISTS (SELECT 1 FROM Bravatix_Permissions WHERE PermKey = 'Notifications.Select')
                                INSERT INTO Bravatix_Permissions (PermKey, Description) VALUES ('Notifications.Select', N'Bildirimler — Görüntüleme');
                            IF NOT EXISTS (SELECT 1 FROM Bravatix_Permissions WHERE PermKey = 'Notifications.Insert')
                                INSERT INTO Bravatix_Permissions (PermKey, Description) VALUES ('Notifications.Insert', N'Bildirimler — Ekleme');
                            IF NOT EXISTS (SELECT 1 FROM Bravatix_Permissions WHERE PermKey = 'Notifications.Update')
                                INSERT INTO Bravatix_Permissions (PermKey, Description) VALUES ('Notifications.Update', N'Bildirimler — Düzenleme');
                            IF NOT EXISTS (SELECT 1 FROM Bravatix_Permissions WHERE PermKey = 'Notifications.Delete')
                                INSERT INTO Bravatix_Permissions (PermKey, Description) VALUES ('Notifications.Delete', N'Bildirimler — Silme');

                            -- Admin rolune bildirim izinlerini otomatik ata
                            DECLARE @notifAdminRoleId INT = (SELECT TOP 1 ID FROM Bravatix_Roles WHERE [Name] = N'Admin');
                            IF @notifAdminRoleId IS NOT NULL
                            BEGIN
                                INSERT INTO Bravatix_RolePermissions (RoleID, PermissionID)
                                SELECT @notifAdminRoleId, p.ID FROM Bravatix_Permissions p
                                WHERE p.PermKey LIKE 'Notifications.%'
                                AND NOT EXISTS (
                                    SELECT 1 FROM Bravatix_RolePermissions rp WHERE rp.RoleID = @notifAdminRoleId AND rp.PermissionID = p.ID
                                );
                            END
                        END

                        -- Onay Mekanizmasi: ApprovalWorkflow izinlerini ekle (yoksa)
                        IF OBJECT_ID('Bravatix_Permissions', 'U') IS NOT NULL
                        BEGIN
                            IF NOT EXISTS (SELECT 1 FROM Bravatix_Permissions WHERE PermKey = 'ApprovalWorkflow.Select')
                                INSERT INTO Bravatix_Permissions (PermKey, Description) VALUES ('ApprovalWorkflow.Select', N'Onay Kuralları — Görüntüleme');
                            IF NOT EXISTS (SELECT 1 FROM Bravatix_Permissions WHERE PermKey = 'ApprovalWorkflow.Insert')
                                INSERT INTO Bravatix_Permissions (PermKey, Description) VALUES ('ApprovalWorkflow.Insert', N'Onay Kuralları — Ekleme');
                            IF NOT EXISTS (SELECT 1 FROM Bravatix_Permissions WHERE PermKey = 'ApprovalWorkflow.Update')
                                INSERT INTO Bravatix_Permissions (PermKey, Description) VALUES ('ApprovalWorkflow.Update', N'Onay Kuralları — Düzenleme');
                            IF NOT EXISTS (SELECT 1 FROM Bravatix_Permissions WHERE PermKey = 'ApprovalWorkflow.Delete')
                                INSERT INTO Bravatix_Permissions (PermKey, Description) VALUES ('ApprovalWorkflow.Delete', N'Onay Kuralları — Silme');

                            -- Admin rolune otomatik ata
                            DECLARE @adminRoleId INT = (SELECT TOP 1 ID FROM Bravatix_Roles WHERE [Name] = N'Admin');
                            IF @adminRoleId IS NOT NULL
                            BEGIN
                                INSERT INTO Bravatix_RolePermissions (RoleID, PermissionID)
                                SELECT @adminRoleId, p.ID FROM Bravatix_Permissions p
                                WHERE p.PermKey LIKE 'ApprovalWorkflow.%'
                                AND NOT EXISTS (
                                    SELECT 1 FROM Bravatix_RolePermissions rp WHERE rp.RoleID = @adminRoleId AND rp.PermissionID = p.ID
                                );
                            END
                        END

                        -- Stok Maliyetlendirme: FIFO Cost Layers tablosu
                        IF OBJECT_ID('Bravatix_StockCostLayers', 'U') IS NULL
                        BEGIN
                            CREATE TABLE [dbo].[Bravatix_StockCostLayers](
                                [ID]                INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_StockCostLayers] PRIMARY KEY,
                                [ProductId]         INT NOT NULL,
                                [WarehouseId]       INT NOT NULL,
                                [UnitCost]          DECIMAL(18,6) NOT NULL,
                                [OriginalUnitCost]  DECIMAL(18,6) NULL,
                                [CurrencyCode]      NVARCHAR(10) NULL,
                                [ExchangeRate]      DECIMAL(18,6) NULL,
                                [OriginalQuantity]  DECIMAL(18,4) NOT NULL,
                                [RemainingQuantity] DECIMAL(18,4) NOT NULL,
                                [SourceType]        NVARCHAR(20) NULL,
                                [SourceDocumentId]  INT NULL,
                                [MovementDate]      DATETIME NOT NULL,
                                [CompanyId]         INT NOT NULL DEFAULT 0,
                                [CreatedDate]       DATETIME NOT NULL DEFAULT GETDATE(),
                                [CreatedBy]         NVARCHAR(100) NULL
                            );
                            CREATE NONCLUSTERED INDEX [IX_StockCostLayers_Product] ON [dbo].[Bravatix_StockCostLayers] ([ProductId], [CompanyId], [RemainingQuantity]);
                            CREATE NONCLUSTERED INDEX [IX_StockCostLayers_Date] ON [dbo].[Bravatix_StockCostLayers] ([MovementDate]);
                        END

                        -- StockCostLayers: Döviz kolonları (v2)
                        IF NOT EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('Bravatix_StockCostLayers') AND name = 'CurrencyCode')
                        BEGIN
                            ALTER TABLE [dbo].[Bravatix_StockCostLayers] ADD [OriginalUnitCost] DECIMAL(18,6) NULL;
                            ALTER TABLE [dbo].[Bravatix_StockCostLayers] ADD [CurrencyCode] NVARCHAR(10) NULL;
                            ALTER TABLE [dbo].[Bravatix_StockCostLayers] ADD [ExchangeRate] DECIMAL(18,6) NULL;
                        END

                        -- Stok Maliyetlendirme: Varsayilan parametre (yoksa ekle)
                        IF NOT EXISTS (SELECT 1 FROM Bravatix_Parameters WHERE Code = 'STOCK_COSTING_METHOD')
                        BEGIN
                            INSERT INTO Bravatix_Parameters (Code, Name, Value, Description, DataType, [Group], IsActive, CreatedDate)
                            VALUES ('STOCK_COSTING_METHOD', N'Stok Maliyetlendirme Yöntemi', '1',
                                    N'1 = Ağırlıklı Ortalama, 2 = FIFO', 'int', 'Stok', 1, GETDATE());
                        END

                        -- Mali Yıl tablosu
                        IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'Bravatix_FiscalYears')
                        BEGIN
                            CREATE TABLE Bravatix_FiscalYears (
                                ID INT IDENTITY(1,1) PRIMARY KEY,
                                [Year] INT NOT NULL,
                                Name NVARCHAR(100),
                                StartDate DATE NOT NULL,
                                EndDate DATE NOT NULL,
                                Status INT NOT NULL DEFAULT 1,
                                ClosingEntryId INT NULL,
                                OpeningEntryId INT NULL,
                                ClosedDate DATETIME NULL,
                                ClosedBy NVARCHAR(50) NULL,
                                CompanyId INT NOT NULL,
                                CreatedDate DATETIME NOT NULL DEFAULT GETDATE(),
                                CreatedBy NVARCHAR(50),
                                UpdatedDate DATETIME NULL,
                                UpdatedBy NVARCHAR(50)
                            );
                        END

                        -- Mali Dönem tablosu
                        IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'Bravatix_FiscalPeriods')
                        BEGIN
                            CREATE TABLE Bravatix_FiscalPeriods (
                                ID INT IDENTITY(1,1) PRIMARY KEY,
                                FiscalYearId INT NOT NULL,
                                PeriodNumber INT NOT NULL,
                                Name NVARCHAR(100),
                                StartDate DATE NOT NULL,
                                EndDate DATE NOT NULL,
                                Status INT NOT NULL DEFAULT 1,
                                ClosedDate DATETIME NULL,
                                ClosedBy NVARCHAR(50) NULL,
                                CompanyId INT NOT NULL,
                                CONSTRAINT FK_FiscalPeriods_FiscalYear FOREIGN KEY (FiscalYearId) REFERENCES Bravatix_FiscalYears(ID)
                            );
                        END

                        -- Fiyat Listesi tablolari
                        IF OBJECT_ID('Bravatix_PriceLists', 'U') IS NULL
                        BEGIN
                            CREATE TABLE [dbo].[Bravatix_PriceLists](
                                [ID]              INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_PriceLists] PRIMARY KEY,
                                [Code]            NVARCHAR(30) NOT NULL,
                                [Name]            NVARCHAR(200) NOT NULL,
                                [ListType]        INT NOT NULL DEFAULT(2),
                                [StartDate]       DATETIME NOT NULL,
                                [EndDate]         DATETIME NOT NULL,
                                [IsTaxIncluded]   BIT NOT NULL DEFAULT(0),
                                [Priority]        INT NOT NULL DEFAULT(0),
                                [IsActive]        BIT NOT NULL DEFAULT(1),
                                [Description]     NVARCHAR(500) NULL,
                                [CreatedDate]     DATETIME NOT NULL DEFAULT(GETDATE()),
                                [CreatedBy]       NVARCHAR(100) NULL,
                                [UpdatedDate]     DATETIME NULL,
                                [UpdatedBy]       NVARCHAR(100) NULL,
                                [CompanyId]       INT NOT NULL DEFAULT(0)
                            );
                        END

                        IF OBJECT_ID('Bravatix_PriceListLines', 'U') IS NULL
                        BEGIN
                            CREATE TABLE [dbo].[Bravatix_PriceListLines](
                                [ID]              INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_PriceListLines] PRIMARY KEY,
                                [PriceListId]     INT NOT NULL,
                                [ItemType]        INT NOT NULL DEFAULT(1),
                                [ProductId]       INT NULL,
                                [ServiceId]       INT NULL,
                                [UnitPrice]       DECIMAL(18,6) NOT NULL DEFAULT(0),
                                [DiscountRate]    DECIMAL(18,2) NOT NULL DEFAULT(0),
                                CONSTRAINT [FK_PriceListLines_PriceList] FOREIGN KEY ([PriceListId]) REFERENCES [Bravatix_PriceLists]([ID])
                            );
                        END

                        IF OBJECT_ID('Bravatix_PriceListAssignments', 'U') IS NULL
                        BEGIN
                            CREATE TABLE [dbo].[Bravatix_PriceListAssignments](
                                [ID]              INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_PriceListAssignments] PRIMARY KEY,
                                [PriceListId]     INT NOT NULL,
                                [FirmId]          INT NULL,
                                [FirmGroup]       NVARCHAR(100) NULL,
                                CONSTRAINT [FK_PriceListAssignments_PriceList] FOREIGN KEY ([PriceListId]) REFERENCES [Bravatix_PriceLists]([ID])
                            );
                        END

                        -- Fiyat Listesi izinleri
                        IF OBJECT_ID('Bravatix_Permissions', 'U') IS NOT NULL
                        BEGIN
                            IF NOT EXISTS (SELECT 1 FROM Bravatix_Permissions WHERE PermKey = 'PriceLists.Select')
                                INSERT INTO Bravatix_Permissions (PermKey, Description) VALUES ('PriceLists.Select', N'Fiyat Listeleri — Görüntüleme');
                            IF NOT EXISTS (SELECT 1 FROM Bravatix_Permissions WHERE PermKey = 'PriceLists.Insert')
                                INSERT INTO Bravatix_Permissions (PermKey, Description) VALUES ('PriceLists.Insert', N'Fiyat Listeleri — Ekleme');
                            IF NOT EXISTS (SELECT 1 FROM Bravatix_Permissions WHERE PermKey = 'PriceLists.Update')
                                INSERT INTO Bravatix_Permissions (PermKey, Description) VALUES ('PriceLists.Update', N'Fiyat Listeleri — Düzenleme');
                            IF NOT EXISTS (SELECT 1 FROM Bravatix_Permissions WHERE PermKey = 'PriceLists.Delete')
                                INSERT INTO Bravatix_Permissions (PermKey, Description) VALUES ('PriceLists.Delete', N'Fiyat Listeleri — Silme');

                            DECLARE @plAdminRoleId INT = (SELECT TOP 1 ID FROM Bravatix_Roles WHERE [Name] = N'Admin');
                            IF @plAdminRoleId IS NOT NULL
                            BEGIN
                                INSERT INTO Bravatix_RolePermissions (RoleID, PermissionID)
                                SELECT @plAdminRoleId, p.ID FROM Bravatix_Permissions p
                                WHERE p.PermKey LIKE 'PriceLists.%'
                                AND NOT EXISTS (
                                    SELECT 1 FROM Bravatix_RolePermissions rp WHERE rp.RoleID = @plAdminRoleId AND rp.PermissionID = p.ID
                                );
                            END
                        END

                        -- F1: Fatura Odeme Takibi - Bravatix_Invoices tablosuna PaymentStatus ve PaidAmount ekle
                        IF NOT EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('Bravatix_Invoices') AND name = 'PaymentStatus')
                        BEGIN
                            ALTER TABLE Bravatix_Invoices ADD PaymentStatus INT NOT NULL DEFAULT 0;
                        END

                        IF NOT EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('Bravatix_Invoices') AND name = 'PaidAmount')
                        BEGIN
                            ALTER TABLE Bravatix_Invoices ADD PaidAmount DECIMAL(18,2) NOT NULL DEFAULT 0;
                        END

                        -- F1: Bravatix_InvoicePayments eslestirme tablosu
                        IF NOT EXISTS (SELECT 1 FROM sys.tables WHERE name = 'Bravatix_InvoicePayments')
                        BEGIN
                            CREATE TABLE Bravatix_InvoicePayments (
                                ID              INT IDENTITY(1,1) PRIMARY KEY,
                                InvoiceId       INT NOT NULL,
                                SourceType      INT NOT NULL,
                                SourceId        INT NOT NULL,
                                AllocatedAmount DECIMAL(18,2) NOT NULL,
                                AllocationDate  DATETIME NOT NULL,
                                Description     NVARCHAR(500) NULL,
                                CreateDate      DATETIME NOT NULL DEFAULT GETDATE(),
                                CreatedBy       NVARCHAR(100) NULL,
                                CONSTRAINT FK_InvoicePayments_Invoice FOREIGN KEY (InvoiceId) REFERENCES Bravatix_Invoices(ID)
                            );
                        END

                        IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_InvoicePayments_InvoiceId' AND object_id = OBJECT_ID('Bravatix_InvoicePayments'))
                            CREATE NONCLUSTERED INDEX IX_InvoicePayments_InvoiceId ON Bravatix_InvoicePayments(InvoiceId);

                        IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_InvoicePayments_Source' AND object_id = OBJECT_ID('Bravatix_InvoicePayments'))
                            CREATE NONCLUSTERED INDEX IX_InvoicePayments_Source ON Bravatix_InvoicePayments(SourceType, SourceId);

                        -- vw_InvoiceList: Odeme durumu + EDocument kolonlari ile guncelle
                        EXEC('
                        ALTER VIEW dbo.vw_InvoiceList AS
                        SELECT
                            i.ID, i.InvoiceNumber, i.InvoiceDate, i.InvoiceType,i.DocumentNumber,
                            i.FirmId, f.Definition AS FirmName, f.TaxNumber AS FirmTaxNumber,
                            i.WarehouseId, w.Name AS WarehouseName,
                            i.Currency AS CurrencyId, fd.Name AS CurrencyName,
                            i.Description, i.Status, i.SourceWaybillId, i.CompanyId,
                            i.CreateDate, i.CreatedBy, i.UpdateDate, i.UpdatedBy,
                            ISNULL((SELECT SUM(d.Quantity * d.UnitPrice)
                                    FROM Bravatix_InvoiceDetails d WHERE d.InvoiceId = i.ID), 0) AS SubTotal,
                            ISNULL((SELECT SUM(d.Quantity * d.UnitPrice * d.VatRate / 100)
                                    FROM Bravatix_InvoiceDetails d WHERE d.InvoiceId = i.ID), 0) AS VatTotal,
                            ISNULL((SELECT SUM(d.Quantity * d.UnitPrice * (1 + d.VatRate / 100))
                                    FROM Bravatix_InvoiceDetails d WHERE d.InvoiceId = i.ID), 0) AS GrandTotal,
                            i.PaymentStatus,
                            i.PaidAmount,
                            ISNULL((SELECT SUM(d.Quantity * d.UnitPrice * (1 + d.VatRate / 100))
                                    FROM Bravatix_InvoiceDetails d WHERE d.InvoiceId = i.ID), 0) - ISNULL(i.PaidAmount, 0) AS RemainingAmount,
                            edoc.Status AS EDocumentStatus,
                            edoc.DocumentId AS EDocumentId
                        FROM Bravatix_Invoices i
                        LEFT JOIN Bravatix_Firms f ON i.FirmId = f.ID
                        LEFT JOIN Bravatix_Warehouses w ON i.WarehouseId = w.ID
                        LEFT JOIN Bravatix_FixedDefinitions fd ON i.Currency = fd.Id AND fd.Type = 3
                        OUTER APPLY (
                            SELECT TOP 1 o.Status, o.DocumentId
                            FROM Bravatix_EDocumentOutboxes o
                            WHERE o.SourceDocumentId = i.ID AND o.DocumentType = ''INVOICE''
                            ORDER BY o.ID DESC
                        ) edoc
                        ');
                    ");
                }
            }
            catch (Exception ex)
            {
                // Writes the full exception text, stack trace included, to the configured trace
                // listeners before rethrowing.
                System.Diagnostics.Trace.TraceError(ex.ToString());
                // A bare throw keeps the original stack trace for the caller, unlike throw ex.
                throw;
            }
        }

        // Audit Entry Helper Class
        private class AuditEntry
        {
            /// <summary>
            /// The live change tracker entry is kept so that insert entries can read their
            /// generated ID and values after the first save. It is never written to the AuditLog
            /// row.
            /// </summary>
            public System.Data.Entity.Infrastructure.DbEntityEntry EntityEntry { get; set; }
            public string UserLogin { get; set; }
            /// <summary>
            /// Copied from GetActiveCompanyId once per save; null when the hook is unset.
            /// </summary>
            public int? CompanyId { get; set; }
            /// <summary>
            /// One of Insert, Update or Delete. The save overrides match on the literal Insert to
            /// decide which entries need post-save values.
            /// </summary>
            public string Action { get; set; }
            public string TableName { get; set; }
            /// <summary>
            /// Null for inserts until after the first save, and null for any type without an int
            /// property named ID.
            /// </summary>
            public int? RecordId { get; set; }
            /// <summary>
            /// JSON text: only the changed columns for updates and soft deletes, the whole row for
            /// hard deletes, and null for inserts.
            /// </summary>
            public string OldValues { get; set; }
            public string NewValues { get; set; }
            /// <summary>
            /// Comma-separated changed property names, set only for updates and soft deletes.
            /// </summary>
            public string ChangedColumns { get; set; }
        }
    }
}
