/*
 * Creates the marketplace tables and the currency exchange rate table in a company database, and
 * adds exchange-rate columns to existing document tables. Each step is guarded by an existence
 * check, so running the methods again skips what already exists. EnsureMarketplaceTables runs five
 * separate commands in order. Stores come first because mappings, orders and sync logs reference
 * it by foreign key, and orders come before order lines for the same reason. Mappings also
 * reference Bravatix_Products, so that table must already exist. Both methods use the caller's
 * open connection without opening or closing it, and they run no transaction, so a failing command
 * throws while tables created earlier stay in place.
 */
using System.Data.SqlClient;

namespace WelroRex.Helpers
{
    /// <summary>
    /// Sirket veritabaninda eksik Pazaryeri ve Doviz Kuru tablolarini ve kolonlarini olusturan yardimci sinif.
    /// </summary>
    internal static partial class CompanySchema
    {
        /// <summary>Marketplace tablolarini (zaten varsa atlar) olusturur.</summary>
        internal static void EnsureMarketplaceTables(SqlConnection conn)
        {
            // Pazaryeri Magazalari tablosu
            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_MarketplaceStores]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_MarketplaceStores](
        [ID]                    [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_MarketplaceStores] PRIMARY KEY,
        [MarketplaceType]       [int] NOT NULL,
        [StoreName]             [nvarchar](200) NOT NULL,
        [SellerId]              [nvarchar](100) NULL,
        [ApiKey]                [nvarchar](500) NULL,
        [ApiSecret]             [nvarchar](500) NULL,
        [AdditionalCredential]  [nvarchar](500) NULL,
        [IsSandbox]             [bit] NOT NULL CONSTRAINT [DF_MktStores_Sandbox] DEFAULT(0),
        [ConnectionStatus]      [int] NOT NULL CONSTRAINT [DF_MktStores_ConnStatus] DEFAULT(0),
        [LastConnectionMessage] [nvarchar](1000) NULL,
        [LastConnectionDate]    [datetime] NULL,
        [DefaultWarehouseId]    [int] NULL,
        [AutoImportOrders]      [bit] NOT NULL CONSTRAINT [DF_MktStores_AutoOrders] DEFAULT(0),
        [AutoSyncStock]         [bit] NOT NULL CONSTRAINT [DF_MktStores_AutoStock] DEFAULT(0),
        [AutoSyncPrice]         [bit] NOT NULL CONSTRAINT [DF_MktStores_AutoPrice] DEFAULT(0),
        [CompanyId]             [int] NULL,
        [CreatedDate]           [datetime] NULL CONSTRAINT [DF_MktStores_CreatedDate] DEFAULT(GETDATE()),
        [CreatedBy]             [nvarchar](100) NULL,
        [ModifiedDate]          [datetime] NULL,
        [ModifiedBy]            [nvarchar](100) NULL,
        [IsDeleted]             [bit] NOT NULL CONSTRAINT [DF_MktStores_IsDeleted] DEFAULT(0)
    );
END", conn))
                cmd.ExecuteNonQuery();

            // Pazaryeri Urun Eslestirmeleri
            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_MarketplaceProductMappings]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_MarketplaceProductMappings](
        [ID]                    [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_MktProdMappings] PRIMARY KEY,
        [MarketplaceStoreId]    [int] NOT NULL,
        [ProductId]             [int] NOT NULL,
        [VariantId]             [int] NULL,
        [ExternalProductId]     [nvarchar](200) NULL,
        [ExternalBarcode]       [nvarchar](100) NULL,
        [ExternalTitle]         [nvarchar](500) NULL,
        [ExternalCategoryId]    [nvarchar](200) NULL,
        [CommissionRate]        [decimal](5,2) NULL,
        [Status]                [int] NOT NULL CONSTRAINT [DF_MktProdMap_Status] DEFAULT(0),
        [LastErrorMessage]      [nvarchar](1000) NULL,
        [LastSyncDate]          [datetime] NULL,
        [CompanyId]             [int] NULL,
        [CreatedDate]           [datetime] NULL CONSTRAINT [DF_MktProdMap_CreatedDate] DEFAULT(GETDATE()),
        [CreatedBy]             [nvarchar](100) NULL,
        [ModifiedDate]          [datetime] NULL,
        [ModifiedBy]            [nvarchar](100) NULL,
        CONSTRAINT [FK_MktProdMap_Store] FOREIGN KEY ([MarketplaceStoreId]) REFERENCES [dbo].[Bravatix_MarketplaceStores]([ID]),
        CONSTRAINT [FK_MktProdMap_Product] FOREIGN KEY ([ProductId]) REFERENCES [dbo].[Bravatix_Products]([ID])
    );
    CREATE INDEX [IX_MktProdMap_Store] ON [dbo].[Bravatix_MarketplaceProductMappings]([MarketplaceStoreId]);
    CREATE INDEX [IX_MktProdMap_Product] ON [dbo].[Bravatix_MarketplaceProductMappings]([ProductId]);
END", conn))
                cmd.ExecuteNonQuery();

            // Pazaryeri Siparisleri (baslik)
            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_MarketplaceOrders]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_MarketplaceOrders](
        [ID]                    [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_MktOrders] PRIMARY KEY,
        [MarketplaceStoreId]    [int] NOT NULL,
        [ExternalOrderNumber]   [nvarchar](100) NOT NULL,
        [ExternalPackageNumber] [nvarchar](100) NULL,
        [OrderDate]             [datetime] NOT NULL,
        [ExternalStatus]        [int] NOT NULL CONSTRAINT [DF_MktOrders_Status] DEFAULT(0),
        [CustomerName]          [nvarchar](200) NULL,
        [CustomerPhone]         [nvarchar](50) NULL,
        [CustomerEmail]         [nvarchar](200) NULL,
        [ShippingAddress]       [nvarchar](500) NULL,
        [ShippingCity]          [nvarchar](100) NULL,
        [ShippingDistrict]      [nvarchar](100) NULL,
        [InvoiceName]           [nvarchar](200) NULL,
        [TaxNumber]             [nvarchar](20) NULL,
        [TaxOffice]             [nvarchar](100) NULL,
        [InvoiceAddress]        [nvarchar](500) NULL,
        [TotalAmount]           [decimal](18,2) NOT NULL CONSTRAINT [DF_MktOrders_Total] DEFAULT(0),
        [DiscountAmount]        [decimal](18,2) NOT NULL CONSTRAINT [DF_MktOrders_Discount] DEFAULT(0),
        [ShippingCost]          [decimal](18,2) NOT NULL CONSTRAINT [DF_MktOrders_Shipping] DEFAULT(0),
        [CommissionAmount]      [decimal](18,2) NOT NULL CONSTRAINT [DF_MktOrders_Commission] DEFAULT(0),
        [CargoCompany]          [nvarchar](100) NULL,
        [CargoTrackingNumber]   [nvarchar](100) NULL,
        [CargoDeadline]         [datetime] NULL,
        [InternalOrderId]       [int] NULL,
        [InternalInvoiceId]     [int] NULL,
        [FirmId]                [int] NULL,
        [RawJson]               [ntext] NULL,
        [CompanyId]             [int] NULL,
        [CreatedDate]           [datetime] NULL CONSTRAINT [DF_MktOrders_CreatedDate] DEFAULT(GETDATE()),
        [CreatedBy]             [nvarchar](100) NULL,
        [ModifiedDate]          [datetime] NULL,
        [ModifiedBy]            [nvarchar](100) NULL,
        CONSTRAINT [FK_MktOrder_Store] FOREIGN KEY ([MarketplaceStoreId]) REFERENCES [dbo].[Bravatix_MarketplaceStores]([ID])
    );
    CREATE INDEX [IX_MktOrder_Store] ON [dbo].[Bravatix_MarketplaceOrders]([MarketplaceStoreId]);
    CREATE UNIQUE INDEX [UX_MktOrder_ExtOrderNo] ON [dbo].[Bravatix_MarketplaceOrders]([MarketplaceStoreId], [ExternalOrderNumber]);
    CREATE INDEX [IX_MktOrder_Date] ON [dbo].[Bravatix_MarketplaceOrders]([OrderDate] DESC);
    CREATE INDEX [IX_MktOrder_Status] ON [dbo].[Bravatix_MarketplaceOrders]([ExternalStatus]);
END", conn))
                cmd.ExecuteNonQuery();

            // Pazaryeri Siparis Kalemleri
            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_MarketplaceOrderLines]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_MarketplaceOrderLines](
        [ID]                    [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_MktOrderLines] PRIMARY KEY,
        [MarketplaceOrderId]    [int] NOT NULL,
        [LineNr]                [int] NOT NULL CONSTRAINT [DF_MktOrderLines_LineNr] DEFAULT(1),
        [ExternalProductId]     [nvarchar](200) NULL,
        [ExternalBarcode]       [nvarchar](100) NULL,
        [ProductName]           [nvarchar](500) NULL,
        [Quantity]              [decimal](18,4) NOT NULL CONSTRAINT [DF_MktOrderLines_Qty] DEFAULT(0),
        [UnitPrice]             [decimal](18,4) NOT NULL CONSTRAINT [DF_MktOrderLines_Price] DEFAULT(0),
        [DiscountAmount]        [decimal](18,2) NOT NULL CONSTRAINT [DF_MktOrderLines_Disc] DEFAULT(0),
        [VatRate]               [decimal](5,2) NOT NULL CONSTRAINT [DF_MktOrderLines_Vat] DEFAULT(0),
        [LineTotal]             [decimal](18,2) NOT NULL CONSTRAINT [DF_MktOrderLines_Total] DEFAULT(0),
        [ProductId]             [int] NULL,
        [VariantId]             [int] NULL,
        CONSTRAINT [FK_MktOrderLine_Order] FOREIGN KEY ([MarketplaceOrderId]) REFERENCES [dbo].[Bravatix_MarketplaceOrders]([ID])
    );
    CREATE INDEX [IX_MktOrderLine_Order] ON [dbo].[Bravatix_MarketplaceOrderLines]([MarketplaceOrderId]);
END", conn))
                cmd.ExecuteNonQuery();

            // Marketplace Sync Logs
            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_MarketplaceSyncLogs]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_MarketplaceSyncLogs](
        [ID]                    [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_MktSyncLogs] PRIMARY KEY,
        [MarketplaceStoreId]    [int] NOT NULL,
        [Direction]             [int] NOT NULL,
        [EntityType]            [int] NOT NULL,
        [Status]                [int] NOT NULL CONSTRAINT [DF_MktSyncLogs_Status] DEFAULT(0),
        [StartDate]             [datetime] NOT NULL CONSTRAINT [DF_MktSyncLogs_StartDate] DEFAULT(GETDATE()),
        [EndDate]               [datetime] NULL,
        [TotalCount]            [int] NOT NULL CONSTRAINT [DF_MktSyncLogs_TotalCount] DEFAULT(0),
        [SuccessCount]          [int] NOT NULL CONSTRAINT [DF_MktSyncLogs_SuccessCount] DEFAULT(0),
        [ErrorCount]            [int] NOT NULL CONSTRAINT [DF_MktSyncLogs_ErrorCount] DEFAULT(0),
        [ErrorDetails]          [ntext] NULL,
        [CompanyId]             [int] NULL,
        [CreatedBy]             [nvarchar](100) NULL,
        CONSTRAINT [FK_MktSyncLog_Store] FOREIGN KEY ([MarketplaceStoreId]) REFERENCES [dbo].[Bravatix_MarketplaceStores]([ID])
    );
    CREATE INDEX [IX_MktSyncLog_Store] ON [dbo].[Bravatix_MarketplaceSyncLogs]([MarketplaceStoreId], [StartDate] DESC);
END", conn))
                cmd.ExecuteNonQuery();
        }

        /// <summary>Doviz Kuru ve belgelere kur kolonlarini ekler (yoksa olusturur).</summary>
        internal static void EnsureCurrencyExchangeRateTables(SqlConnection conn)
        {
            // A single batch creates the rate table if it is absent. If the table exists but has
            // no RateCategory column (COL_LENGTH returns NULL), the column is added as NOT NULL
            // with default 1, so existing rows get category 1, and the unique key is rebuilt to
            // include it. This lets rates for the same currency pair, date and company be stored
            // once per category. SQL Server unique indexes treat NULLs as equal, so each key
            // allows at most one row with a NULL CompanyId. The batch then adds nullable
            // ExchangeRate (six decimals) and BaseCurrencyAmount (two decimals) columns to
            // invoices, quotes, orders and waybills, and existing rows keep NULL.
            using (SqlCommand cmd = new SqlCommand(@"
-- Döviz Kuru tablosu
IF OBJECT_ID(N'[dbo].[Bravatix_CurrencyExchangeRates]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_CurrencyExchangeRates](
        [ID]                    [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_CurrencyExchangeRates] PRIMARY KEY,
        [SourceCurrencyId]      [int] NOT NULL,
        [TargetCurrencyId]      [int] NOT NULL,
        [Rate]                  [decimal](18,6) NOT NULL,
        [RateDate]              [date] NOT NULL,
        [RateType]              [int] NOT NULL DEFAULT(0),
        [RateCategory]          [int] NOT NULL DEFAULT(1),
        [CompanyId]             [int] NULL,
        [CreateDate]            [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy]             [nvarchar](100) NULL,
        [UpdateDate]            [datetime] NULL,
        [UpdatedBy]             [nvarchar](100) NULL
    );
    CREATE UNIQUE INDEX [UX_Bravatix_CurrencyExchangeRates_Key] ON [dbo].[Bravatix_CurrencyExchangeRates]([SourceCurrencyId], [TargetCurrencyId], [RateDate], [RateCategory], [CompanyId]);
    CREATE INDEX [IX_Bravatix_CurrencyExchangeRates_Date] ON [dbo].[Bravatix_CurrencyExchangeRates]([RateDate]);
END

-- RateCategory kolonu ekle (mevcut tablolar için)
IF COL_LENGTH(N'dbo.Bravatix_CurrencyExchangeRates', N'RateCategory') IS NULL
BEGIN
    ALTER TABLE [dbo].[Bravatix_CurrencyExchangeRates] ADD [RateCategory] [int] NOT NULL DEFAULT(1);
    -- Eski unique index'i kaldır ve RateCategory dahil yenisini oluştur
    IF EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'UX_Bravatix_CurrencyExchangeRates_Key' AND object_id = OBJECT_ID(N'dbo.Bravatix_CurrencyExchangeRates'))
        DROP INDEX [UX_Bravatix_CurrencyExchangeRates_Key] ON [dbo].[Bravatix_CurrencyExchangeRates];
    CREATE UNIQUE INDEX [UX_Bravatix_CurrencyExchangeRates_Key] ON [dbo].[Bravatix_CurrencyExchangeRates]([SourceCurrencyId], [TargetCurrencyId], [RateDate], [RateCategory], [CompanyId]);
END

-- Belge tablolarına ExchangeRate ve BaseCurrencyAmount kolonları
IF COL_LENGTH(N'dbo.Bravatix_Invoices', N'ExchangeRate') IS NULL
    ALTER TABLE [dbo].[Bravatix_Invoices] ADD [ExchangeRate] DECIMAL(18,6) NULL;
IF COL_LENGTH(N'dbo.Bravatix_Invoices', N'BaseCurrencyAmount') IS NULL
    ALTER TABLE [dbo].[Bravatix_Invoices] ADD [BaseCurrencyAmount] DECIMAL(18,2) NULL;

IF COL_LENGTH(N'dbo.Bravatix_Quotes', N'ExchangeRate') IS NULL
    ALTER TABLE [dbo].[Bravatix_Quotes] ADD [ExchangeRate] DECIMAL(18,6) NULL;
IF COL_LENGTH(N'dbo.Bravatix_Quotes', N'BaseCurrencyAmount') IS NULL
    ALTER TABLE [dbo].[Bravatix_Quotes] ADD [BaseCurrencyAmount] DECIMAL(18,2) NULL;

IF COL_LENGTH(N'dbo.Bravatix_Orders', N'ExchangeRate') IS NULL
    ALTER TABLE [dbo].[Bravatix_Orders] ADD [ExchangeRate] DECIMAL(18,6) NULL;
IF COL_LENGTH(N'dbo.Bravatix_Orders', N'BaseCurrencyAmount') IS NULL
    ALTER TABLE [dbo].[Bravatix_Orders] ADD [BaseCurrencyAmount] DECIMAL(18,2) NULL;

IF COL_LENGTH(N'dbo.Bravatix_Waybills', N'ExchangeRate') IS NULL
    ALTER TABLE [dbo].[Bravatix_Waybills] ADD [ExchangeRate] DECIMAL(18,6) NULL;
IF COL_LENGTH(N'dbo.Bravatix_Waybills', N'BaseCurrencyAmount') IS NULL
    ALTER TABLE [dbo].[Bravatix_Waybills] ADD [BaseCurrencyAmount] DECIMAL(18,2) NULL;
", conn))
                cmd.ExecuteNonQuery();
        }
    }
}
