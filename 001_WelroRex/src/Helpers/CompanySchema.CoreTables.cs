/*
 * Creates the company database's base tables on an already open SQL Server connection. These cover
 * firms, stock, sales and purchase documents, accounting, pricing, approvals and notifications,
 * sent as eight text batches in a fixed order. Each table block is guarded by an OBJECT_ID check,
 * so an existing table is left untouched and only missing ones are created. Indexes and, for
 * units, seed rows are added along with their table. The batches share only the connection. An
 * exception from one batch stops the method before later batches are sent, while tables already
 * created remain, so a later call continues from there.
 */
using System.Data;
using System.Data.SqlClient;

namespace WelroRex.Helpers
{
    /// <summary>
    /// Sirket veritabaninda cekirdek tablolari olusturur. Tum CREATE satirlari
    /// IF OBJECT_ID(...) IS NULL BEGIN ... END guard'i ile sarilidir; boylece
    /// birden fazla cagri idempotent olur.
    /// </summary>
    internal static partial class CompanySchema
    {
        /// <summary>
        /// The caller owns the connection and must open it first: ExecuteNonQuery on a closed
        /// SqlConnection throws InvalidOperationException, and this method neither opens nor closes
        /// it. Nothing here wraps the batches in a transaction. The method returns nothing;
        /// finishing without an exception means all eight batches ran, not that any table was new.
        /// Only a table's existence under its dbo name is checked. A table already present with
        /// fewer columns, other types or no index is kept exactly as it is and is never altered.
        /// </summary>
        internal static void EnsureCoreTables(SqlConnection conn)
        {
            // First batch: firms, categories, products, warehouses, banks, cash boxes, cheques,
            // fixed definitions, parameters and document sequences. Every key is IDENTITY(1,1), so
            // the first row of each table gets ID 1. Bravatix_Products and Bravatix_Categories
            // come before Bravatix_ProductCategories because its two foreign keys need both tables
            // to exist when its CREATE runs. Moving that block up makes a fresh database fail on
            // it. The unique pair constraint rejects linking product 5 to category 2 a second
            // time. Categories also reference themselves: ParentId must be NULL or an existing
            // category ID.
            using (var cmd = new SqlCommand(@"
-- Bravatix_Firms
IF OBJECT_ID(N'[dbo].[Bravatix_Firms]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Firms](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Firms] PRIMARY KEY,
        [Code] [nvarchar](50) NULL,
        [Definition] [nvarchar](500) NULL,
        [ShortName] [nvarchar](100) NULL,
        [ContactPerson] [nvarchar](200) NULL,
        [AuthorizedPerson] [nvarchar](200) NULL,
        [AuthorizedTitle] [nvarchar](200) NULL,
        [Email] [nvarchar](200) NULL,
        [WebAddress] [nvarchar](200) NULL,
        [GSM] [nvarchar](50) NULL,
        [Phone1] [nvarchar](50) NULL,
        [Phone2] [nvarchar](50) NULL,
        [Fax] [nvarchar](50) NULL,
        [TaxOffice] [nvarchar](100) NULL,
        [TaxNumber] [nvarchar](20) NULL,
        [Tckn] [nvarchar](20) NULL,
        [TradeRegistryNo] [nvarchar](50) NULL,
        [MersisNo] [nvarchar](50) NULL,
        [CurrencyCode] [nvarchar](10) NULL,
        [PaymentTermDays] [int] NULL,
        [RiskLimit] [decimal](18,2) NULL,
        [IsEFaturaUser] [bit] NOT NULL DEFAULT(0),
        [IsEArsivUser] [bit] NOT NULL DEFAULT(0),
        [EDocumentSenderIdentifier] [nvarchar](50) NULL,
        [EDocumentSenderAlias] [nvarchar](100) NULL,
        [EDocumentReceiverIdentifier] [nvarchar](50) NULL,
        [EDocumentReceiverAlias] [nvarchar](100) NULL,
        [Description] [nvarchar](500) NULL,
        [AccountCode] [nvarchar](50) NULL,
        [Status] [bit] NOT NULL DEFAULT(1)
    );
END

-- Bravatix_Categories
IF OBJECT_ID(N'[dbo].[Bravatix_Categories]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Categories](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Categories] PRIMARY KEY,
        [Name] [nvarchar](200) NULL,
        [Status] [bit] NOT NULL DEFAULT(1),
        [ColumnNumber] [int] NOT NULL DEFAULT(0),
        [CompanyId] [int] NULL,
        [ParentId] [int] NULL,
        CONSTRAINT [FK_Bravatix_Categories_ParentCategory] FOREIGN KEY ([ParentId]) REFERENCES [dbo].[Bravatix_Categories]([ID])
    );
    CREATE NONCLUSTERED INDEX [IX_Bravatix_Categories_ParentId] ON [dbo].[Bravatix_Categories]([ParentId]);
    CREATE NONCLUSTERED INDEX [IX_Bravatix_Categories_CompanyId] ON [dbo].[Bravatix_Categories]([CompanyId]);
END

-- Bravatix_Products
IF OBJECT_ID(N'[dbo].[Bravatix_Products]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Products](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Products] PRIMARY KEY,
        [Code] [nvarchar](50) NULL,
        [Name] [nvarchar](500) NULL,
        [Price] [decimal](18,4) NULL,
        [Unit] [nvarchar](20) NULL,
        [Status] [bit] NOT NULL DEFAULT(1),
        [MinimumStock] [decimal](18,4) NULL,
        [MaximumStock] [decimal](18,4) NULL,
        [ReorderPoint] [decimal](18,4) NULL,
        [AverageCost] [decimal](18,4) NULL,
        [SalesAccountCode] [nvarchar](50) NULL,
        [PurchaseAccountCode] [nvarchar](50) NULL,
        [InventoryAccountCode] [nvarchar](50) NULL,
        [TrackingType] [int] NOT NULL DEFAULT(0)
    );
END

-- Bravatix_ProductCategories (ürün-kategori çoklu ilişki tablosu)
IF OBJECT_ID(N'[dbo].[Bravatix_ProductCategories]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ProductCategories](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ProductCategories] PRIMARY KEY,
        [ProductId] [int] NOT NULL,
        [CategoryId] [int] NOT NULL,
        [CompanyId] [int] NULL,
        CONSTRAINT [FK_ProductCategories_Product] FOREIGN KEY ([ProductId]) REFERENCES [dbo].[Bravatix_Products]([ID]),
        CONSTRAINT [FK_ProductCategories_Category] FOREIGN KEY ([CategoryId]) REFERENCES [dbo].[Bravatix_Categories]([ID]),
        CONSTRAINT [UQ_ProductCategories_Pair] UNIQUE ([ProductId], [CategoryId])
    );
END

-- Bravatix_Warehouses
IF OBJECT_ID(N'[dbo].[Bravatix_Warehouses]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Warehouses](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Warehouses] PRIMARY KEY,
        [CompanyId] [int] NULL,
        [BranchId] [int] NULL,
        [Code] [nvarchar](50) NULL,
        [Name] [nvarchar](200) NULL,
        [IsStore] [bit] NOT NULL DEFAULT(0),
        [Address] [nvarchar](500) NULL,
        [Phone] [nvarchar](50) NULL,
        [Description] [nvarchar](500) NULL,
        [IsActive] [bit] NOT NULL DEFAULT(1),
        [CreatedDate] [datetime] NULL,
        [CreatedBy] [nvarchar](100) NULL,
        [ModifiedDate] [datetime] NULL,
        [ModifiedBy] [nvarchar](100) NULL,
        [IsDeleted] [bit] NOT NULL DEFAULT(0)
    );
END

-- Bravatix_Banks
IF OBJECT_ID(N'[dbo].[Bravatix_Banks]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Banks](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Banks] PRIMARY KEY,
        [BankName] [nvarchar](200) NULL,
        [BranchName] [nvarchar](200) NULL,
        [BranchCode] [nvarchar](50) NULL,
        [AccountNumber] [nvarchar](50) NULL,
        [IBAN] [nvarchar](50) NULL,
        [Currency] [nvarchar](10) NULL,
        [BranchId] [int] NULL,
        [Status] [bit] NOT NULL DEFAULT(1),
        [Description] [nvarchar](500) NULL,
        [AccountCode] [nvarchar](50) NULL
    );
END

-- Bravatix_CashBoxes
IF OBJECT_ID(N'[dbo].[Bravatix_CashBoxes]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_CashBoxes](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_CashBoxes] PRIMARY KEY,
        [KasaName] [nvarchar](200) NULL,
        [KasaCode] [nvarchar](50) NULL,
        [Currency] [nvarchar](10) NULL,
        [OpeningBalance] [decimal](18,2) NOT NULL DEFAULT(0),
        [Status] [bit] NOT NULL DEFAULT(1),
        [Description] [nvarchar](500) NULL,
        [AccountCode] [nvarchar](50) NULL,
        [BranchId] [int] NULL
    );
END

-- Bravatix_Cheques
IF OBJECT_ID(N'[dbo].[Bravatix_Cheques]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Cheques](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Cheques] PRIMARY KEY,
        [ChequeNumber] [nvarchar](50) NULL,
        [BankName] [nvarchar](200) NULL,
        [BranchName] [nvarchar](200) NULL,
        [AccountNumber] [nvarchar](50) NULL,
        [Amount] [decimal](18,2) NOT NULL DEFAULT(0),
        [Currency] [int] NOT NULL DEFAULT(0),
        [DueDate] [datetime] NOT NULL,
        [IssueDate] [datetime] NOT NULL,
        [ChequeType] [int] NOT NULL DEFAULT(0),
        [Status] [int] NOT NULL DEFAULT(0),
        [FirmId] [int] NULL,
        [IsEndorsed] [bit] NOT NULL DEFAULT(0),
        [EndorsedTo] [nvarchar](200) NULL,
        [PaymentDate] [datetime] NULL,
        [Description] [nvarchar](500) NULL,
        [CreateDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [UpdateDate] [datetime] NULL,
        [CreatedBy] [nvarchar](100) NULL,
        [BranchId] [int] NULL
    );
END

-- Bravatix_FixedDefinitions
IF OBJECT_ID(N'[dbo].[Bravatix_FixedDefinitions]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_FixedDefinitions](
        [Id] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_FixedDefinitions] PRIMARY KEY,
        [Code] [nvarchar](50) NULL,
        [Name] [nvarchar](200) NULL,
        [Type] [int] NOT NULL DEFAULT(0),
        [IsActive] [bit] NOT NULL DEFAULT(1),
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [UpdatedDate] [datetime] NULL,
        [IsDeleted] [bit] NOT NULL DEFAULT(0),
        [IsDefault] [bit] NOT NULL DEFAULT(0)
    );
END

-- Bravatix_Parameters
IF OBJECT_ID(N'[dbo].[Bravatix_Parameters]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Parameters](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Parameters] PRIMARY KEY,
        [Code] [nvarchar](50) NOT NULL,
        [Name] [nvarchar](100) NULL,
        [Value] [nvarchar](500) NULL,
        [Description] [nvarchar](500) NULL,
        [DataType] [nvarchar](20) NULL,
        [Group] [nvarchar](50) NULL,
        [IsActive] [bit] NOT NULL DEFAULT(1),
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [UpdatedDate] [datetime] NULL
    );
END

-- Bravatix_DocumentSequences
IF OBJECT_ID(N'[dbo].[Bravatix_DocumentSequences]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_DocumentSequences](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_DocumentSequences] PRIMARY KEY,
        [DocumentKey] [nvarchar](100) NULL,
        [Year] [int] NOT NULL DEFAULT(0),
        [LastNumber] [int] NOT NULL DEFAULT(0),
        [UpdateDate] [datetime] NOT NULL DEFAULT(GETDATE())
    );
END
", conn))
            {
                // The whole literal, with its -- comment lines and its IF ... BEGIN ... END
                // blocks, goes to the server as one batch. In it, Bravatix_Firms.RiskLimit and
                // Bravatix_CashBoxes.OpeningBalance are decimal(18,2), so 1234.567 is stored
                // rounded to 1234.57. Product price, stock limits and AverageCost are
                // decimal(18,4) and keep four places. Bit flags are NOT NULL with defaults, so a
                // firm inserted without them gets Status 1 and both e-document flags 0.
                cmd.CommandType = CommandType.Text;
                // Runs the batch synchronously under SqlCommand's default 30-second timeout and
                // ignores the returned row count. Bravatix_Cheques.DueDate and IssueDate are NOT
                // NULL with no default, so each cheque insert must supply both, while CreateDate
                // falls back to GETDATE(), the database server's clock. Bravatix_Parameters.Code
                // is required, and [Group] is bracketed because GROUP is a reserved word in T-SQL.
                // Cheque Currency is an int, unlike the nvarchar(10) Currency of firms, banks and
                // cash boxes.
                cmd.ExecuteNonQuery();
            }

            // Second batch: mail and WhatsApp settings, automatic and manual offers with their
            // details, and firm-product links. None of these tables declares a foreign key.
            // FirmID, OfferID and ProductID are NOT NULL with DEFAULT(0), so a row inserted
            // without a link stores 0 rather than NULL. Bravatix_Offers.OfferDate takes GETDATE()
            // when omitted. Bravatix_ManualOffers.OfferDate, Status and CreateDate are nullable
            // with no default and stay NULL unless the insert sets them.
            using (var cmd = new SqlCommand(@"
-- Bravatix_MailSettings
IF OBJECT_ID(N'[dbo].[Bravatix_MailSettings]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_MailSettings](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_MailSettings] PRIMARY KEY,
        [SMTP] [nvarchar](200) NULL,
        [FromMail] [nvarchar](200) NULL,
        [Port] [int] NOT NULL DEFAULT(110),
        [EnableSSL] [bit] NOT NULL DEFAULT(1),
        [Password] [nvarchar](200) NULL
    );
END

-- Bravatix_WhatsAppSettings
IF OBJECT_ID(N'[dbo].[Bravatix_WhatsAppSettings]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_WhatsAppSettings](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_WhatsAppSettings] PRIMARY KEY,
        [ApiToken] [nvarchar](500) NULL,
        [PhoneNumber] [nvarchar](50) NULL,
        [BaseUrl] [nvarchar](500) NULL,
        [IsEnabled] [bit] NOT NULL DEFAULT(1)
    );
END

-- Bravatix_Offers
IF OBJECT_ID(N'[dbo].[Bravatix_Offers]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Offers](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Offers] PRIMARY KEY,
        [FirmID] [int] NOT NULL DEFAULT(0),
        [OfferDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [MailSendTime] [datetime] NULL,
        [MailSendTo] [nvarchar](200) NULL,
        [WhatsAppSendTime] [datetime] NULL,
        [WhatsAppSendTo] [nvarchar](200) NULL
    );
END

-- Bravatix_OfferDetails
IF OBJECT_ID(N'[dbo].[Bravatix_OfferDetails]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_OfferDetails](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_OfferDetails] PRIMARY KEY,
        [OfferID] [int] NOT NULL DEFAULT(0),
        [ProductID] [int] NOT NULL DEFAULT(0),
        [Price] [decimal](18,4) NULL
    );
END

-- Bravatix_ManualOffers
IF OBJECT_ID(N'[dbo].[Bravatix_ManualOffers]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ManualOffers](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ManualOffers] PRIMARY KEY,
        [FirmID] [int] NOT NULL DEFAULT(0),
        [OfferDate] [datetime] NULL,
        [Status] [int] NULL,
        [MailSendTime] [datetime] NULL,
        [MailSendTo] [nvarchar](200) NULL,
        [WhatsAppSendTime] [datetime] NULL,
        [WhatsAppSendTo] [nvarchar](200) NULL,
        [CreateDate] [datetime] NULL
    );
END

-- Bravatix_ManualOfferDetails
IF OBJECT_ID(N'[dbo].[Bravatix_ManualOfferDetails]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ManualOfferDetails](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ManualOfferDetails] PRIMARY KEY,
        [OfferID] [int] NOT NULL DEFAULT(0),
        [ProductName] [nvarchar](500) NULL,
        [Price] [decimal](18,4) NULL,
        [Unit] [nvarchar](50) NULL,
        [ProductGroup] [nvarchar](200) NULL
    );
END

-- Bravatix_FirmProducts
IF OBJECT_ID(N'[dbo].[Bravatix_FirmProducts]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_FirmProducts](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_FirmProducts] PRIMARY KEY,
        [FirmID] [int] NOT NULL DEFAULT(0),
        [ProductID] [int] NOT NULL DEFAULT(0)
    );
END
", conn))
            {
                // A Bravatix_MailSettings row inserted with only SMTP and FromMail gets Port 110
                // and EnableSSL 1 from the column defaults. Bravatix_WhatsAppSettings.IsEnabled
                // likewise starts at 1. Manual offer details carry the product as ProductName text
                // with Unit and ProductGroup strings, not as a ProductID. Automatic offer details
                // and firm-product rows instead hold a ProductID integer.
                cmd.CommandType = CommandType.Text;
                // Reaching this call means the first batch finished. If this one throws, the first
                // batch's tables stay, batches three to eight are not sent, and the exception
                // leaves the method. A repeat call then skips every table that already exists and
                // continues with the rest.
                cmd.ExecuteNonQuery();
            }

            // Third batch: invoices, their lines, discounts, expenses and payment allocations,
            // plus bank movements. Discounts and expenses exist at two levels. Line-level rows are
            // keyed by InvoiceDetailId, and document-level rows by InvoiceId. Rates are
            // decimal(5,2), whose largest value is 999.99, so a rate of 18.5 is stored as 18.50
            // and 1000 overflows; amounts are decimal(18,2). InvoiceDetails leaves both ProductId
            // and ServiceId nullable, with ItemType defaulting to 1.
            using (var cmd = new SqlCommand(@"
-- Bravatix_Invoices
IF OBJECT_ID(N'[dbo].[Bravatix_Invoices]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Invoices](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Invoices] PRIMARY KEY,
        [InvoiceNumber] [nvarchar](50) NULL,
        [DocumentNumber] [nvarchar](100) NULL,
        [InvoiceDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [InvoiceType] [int] NOT NULL DEFAULT(0),
        [FirmId] [int] NULL,
        [CompanyId] [int] NULL,
        [WarehouseId] [int] NULL,
        [Currency] [int] NULL,
        [Description] [nvarchar](500) NULL,
        [RepresentativeId] [int] NULL,
        [Status] [bit] NOT NULL DEFAULT(1),
        [IsPriceIncludingVat] [bit] NOT NULL DEFAULT(0),
        [PaymentMethodId] [int] NULL,
        [PaymentDueDays] [int] NULL,
        [PaymentStatus] [int] NOT NULL DEFAULT(0),
        [PaidAmount] [decimal](18,2) NOT NULL DEFAULT(0),
        [SourceWaybillId] [int] NULL,
        [CreateDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](100) NULL,
        [UpdateDate] [datetime] NULL,
        [UpdatedBy] [nvarchar](100) NULL
    );
END

-- Bravatix_InvoiceDetails
IF OBJECT_ID(N'[dbo].[Bravatix_InvoiceDetails]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_InvoiceDetails](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_InvoiceDetails] PRIMARY KEY,
        [InvoiceId] [int] NOT NULL DEFAULT(0),
        [LineNr] [int] NOT NULL DEFAULT(0),
        [ItemType] [int] NOT NULL DEFAULT(1),
        [ProductId] [int] NULL,
        [ServiceId] [int] NULL,
        [Quantity] [decimal](18,4) NOT NULL DEFAULT(0),
        [Unit] [int] NULL,
        [UnitPrice] [decimal](18,4) NOT NULL DEFAULT(0),
        [VatRate] [decimal](5,2) NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL,
        [SourceWaybillDetailId] [int] NULL
    );
END

-- Bravatix_InvoiceLineDiscounts
IF OBJECT_ID(N'[dbo].[Bravatix_InvoiceLineDiscounts]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_InvoiceLineDiscounts](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_InvoiceLineDiscounts] PRIMARY KEY,
        [InvoiceDetailId] [int] NOT NULL DEFAULT(0),
        [DiscountType] [int] NULL,
        [DiscountRate] [decimal](5,2) NULL,
        [DiscountAmount] [decimal](18,2) NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL
    );
END

-- Bravatix_InvoiceLineExpenses
IF OBJECT_ID(N'[dbo].[Bravatix_InvoiceLineExpenses]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_InvoiceLineExpenses](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_InvoiceLineExpenses] PRIMARY KEY,
        [InvoiceDetailId] [int] NOT NULL DEFAULT(0),
        [ExpenseType] [int] NULL,
        [ExpenseAmount] [decimal](18,2) NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL
    );
END

-- Bravatix_InvoiceGeneralDiscounts
IF OBJECT_ID(N'[dbo].[Bravatix_InvoiceGeneralDiscounts]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_InvoiceGeneralDiscounts](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_InvoiceGeneralDiscounts] PRIMARY KEY,
        [InvoiceId] [int] NOT NULL DEFAULT(0),
        [DiscountType] [int] NULL,
        [DiscountRate] [decimal](5,2) NULL,
        [DiscountAmount] [decimal](18,2) NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL
    );
END

-- Bravatix_InvoiceGeneralExpenses
IF OBJECT_ID(N'[dbo].[Bravatix_InvoiceGeneralExpenses]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_InvoiceGeneralExpenses](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_InvoiceGeneralExpenses] PRIMARY KEY,
        [InvoiceId] [int] NOT NULL DEFAULT(0),
        [ExpenseType] [int] NULL,
        [ExpenseAmount] [decimal](18,2) NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL
    );
END

-- Bravatix_InvoicePayments
IF OBJECT_ID(N'[dbo].[Bravatix_InvoicePayments]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_InvoicePayments](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_InvoicePayments] PRIMARY KEY,
        [InvoiceId] [int] NOT NULL,
        [SourceType] [int] NOT NULL DEFAULT(1),
        [SourceId] [int] NOT NULL DEFAULT(0),
        [AllocatedAmount] [decimal](18,2) NOT NULL DEFAULT(0),
        [AllocationDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [Description] [nvarchar](500) NULL,
        [CreateDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](100) NULL
    );
END

-- Bravatix_BankMovements
IF OBJECT_ID(N'[dbo].[Bravatix_BankMovements]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_BankMovements](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_BankMovements] PRIMARY KEY,
        [BankId] [int] NOT NULL DEFAULT(0),
        [CompanyId] [int] NOT NULL DEFAULT(0),
        [MovementDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [MovementType] [int] NOT NULL DEFAULT(1),
        [SlipType] [int] NULL,
        [SlipNumber] [nvarchar](50) NULL,
        [Amount] [decimal](18,2) NOT NULL DEFAULT(0),
        [Currency] [nvarchar](10) NULL,
        [Description] [nvarchar](500) NULL,
        [KasaId] [int] NULL,
        [FirmId] [int] NULL,
        [RelatedMovementId] [int] NULL,
        [CreateDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](100) NULL
    );
END
", conn))
            {
                // Bravatix_Invoices.Status is a bit defaulting to 1. PaymentStatus is an int
                // defaulting to 0, and PaidAmount starts at 0. Invoice Currency is an int, while
                // Bravatix_BankMovements.Currency is an nvarchar(10) code, so the two columns hold
                // different types. IsPriceIncludingVat defaults to 0. InvoiceDate and CreateDate
                // both take GETDATE() when the insert omits them.
                cmd.CommandType = CommandType.Text;
                // Bravatix_InvoicePayments.InvoiceId is NOT NULL with no default, so every
                // allocation insert must name its invoice. SourceType defaults to 1 and SourceId
                // to 0. Bank movements default BankId and CompanyId to 0 and MovementType to 1
                // when omitted. KasaId, FirmId and RelatedMovementId are nullable.
                cmd.ExecuteNonQuery();
            }

            // Fourth batch: quotes, orders and waybills, each with a header, detail lines and
            // document-level expenses and discounts. Source columns run along the chain:
            // Orders.SourceQuoteId and OrderDetails.SourceQuoteDetailId, then
            // Waybills.SourceOrderId and WaybillDetails.SourceOrderDetailId. The chain ends in the
            // third batch with Invoices.SourceWaybillId and InvoiceDetails.SourceWaybillDetailId.
            // All of these are nullable and carry no foreign key. A document can therefore be
            // stored without a source, and a deleted source leaves its ID behind.
            using (var cmd = new SqlCommand(@"
-- Bravatix_Quotes
IF OBJECT_ID(N'[dbo].[Bravatix_Quotes]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Quotes](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Quotes] PRIMARY KEY,
        [QuoteNumber] [nvarchar](50) NULL,
        [QuoteDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [ValidUntilDate] [datetime] NULL,
        [DocumentType] [int] NOT NULL DEFAULT(0),
        [FirmId] [int] NULL,
        [Currency] [int] NULL,
        [RepresentativeId] [int] NULL,
        [Description] [nvarchar](500) NULL,
        [Status] [int] NOT NULL DEFAULT(0),
        [CreateDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](100) NULL,
        [UpdateDate] [datetime] NULL,
        [UpdatedBy] [nvarchar](100) NULL
    );
END

-- Bravatix_QuoteDetails
IF OBJECT_ID(N'[dbo].[Bravatix_QuoteDetails]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_QuoteDetails](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_QuoteDetails] PRIMARY KEY,
        [QuoteId] [int] NOT NULL DEFAULT(0),
        [LineNr] [int] NOT NULL DEFAULT(0),
        [ItemType] [int] NOT NULL DEFAULT(1),
        [ProductId] [int] NULL,
        [ServiceId] [int] NULL,
        [Quantity] [decimal](18,4) NOT NULL DEFAULT(0),
        [Unit] [int] NULL,
        [UnitPrice] [decimal](18,4) NOT NULL DEFAULT(0),
        [VatRate] [decimal](5,2) NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL
    );
END

-- Bravatix_QuoteGeneralExpenses
IF OBJECT_ID(N'[dbo].[Bravatix_QuoteGeneralExpenses]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_QuoteGeneralExpenses](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_QuoteGeneralExpenses] PRIMARY KEY,
        [QuoteId] [int] NOT NULL DEFAULT(0),
        [ExpenseType] [int] NULL,
        [ExpenseAmount] [decimal](18,2) NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL
    );
END

-- Bravatix_QuoteGeneralDiscounts
IF OBJECT_ID(N'[dbo].[Bravatix_QuoteGeneralDiscounts]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_QuoteGeneralDiscounts](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_QuoteGeneralDiscounts] PRIMARY KEY,
        [QuoteId] [int] NOT NULL DEFAULT(0),
        [DiscountType] [int] NULL,
        [DiscountRate] [decimal](5,2) NULL,
        [DiscountAmount] [decimal](18,2) NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL
    );
END

-- Bravatix_Orders
IF OBJECT_ID(N'[dbo].[Bravatix_Orders]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Orders](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Orders] PRIMARY KEY,
        [OrderNumber] [nvarchar](50) NULL,
        [DocumentNumber] [nvarchar](100) NULL,
        [OrderDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [DeliveryDate] [datetime] NULL,
        [DocumentType] [int] NOT NULL DEFAULT(0),
        [FirmId] [int] NULL,
        [CompanyId] [int] NULL,
        [WarehouseId] [int] NULL,
        [Currency] [int] NULL,
        [RepresentativeId] [int] NULL,
        [Description] [nvarchar](500) NULL,
        [Status] [int] NOT NULL DEFAULT(0),
        [SourceQuoteId] [int] NULL,
        [CreateDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](100) NULL,
        [UpdateDate] [datetime] NULL,
        [UpdatedBy] [nvarchar](100) NULL
    );
END

-- Bravatix_OrderDetails
IF OBJECT_ID(N'[dbo].[Bravatix_OrderDetails]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_OrderDetails](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_OrderDetails] PRIMARY KEY,
        [OrderId] [int] NOT NULL DEFAULT(0),
        [LineNr] [int] NOT NULL DEFAULT(0),
        [ItemType] [int] NOT NULL DEFAULT(1),
        [ProductId] [int] NULL,
        [ServiceId] [int] NULL,
        [Quantity] [decimal](18,4) NOT NULL DEFAULT(0),
        [ShippedQuantity] [decimal](18,4) NOT NULL DEFAULT(0),
        [Unit] [int] NULL,
        [UnitPrice] [decimal](18,4) NOT NULL DEFAULT(0),
        [VatRate] [decimal](5,2) NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL,
        [SourceQuoteDetailId] [int] NULL
    );
END

-- Bravatix_OrderGeneralExpenses
IF OBJECT_ID(N'[dbo].[Bravatix_OrderGeneralExpenses]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_OrderGeneralExpenses](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_OrderGeneralExpenses] PRIMARY KEY,
        [OrderId] [int] NOT NULL DEFAULT(0),
        [ExpenseType] [int] NULL,
        [ExpenseAmount] [decimal](18,2) NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL
    );
END

-- Bravatix_OrderGeneralDiscounts
IF OBJECT_ID(N'[dbo].[Bravatix_OrderGeneralDiscounts]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_OrderGeneralDiscounts](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_OrderGeneralDiscounts] PRIMARY KEY,
        [OrderId] [int] NOT NULL DEFAULT(0),
        [DiscountType] [int] NULL,
        [DiscountRate] [decimal](5,2) NULL,
        [DiscountAmount] [decimal](18,2) NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL
    );
END

-- Bravatix_Waybills
IF OBJECT_ID(N'[dbo].[Bravatix_Waybills]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Waybills](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Waybills] PRIMARY KEY,
        [WaybillNumber] [nvarchar](50) NULL,
        [DocumentNumber] [nvarchar](100) NULL,
        [WaybillDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [ShipmentDate] [datetime] NULL,
        [DocumentType] [int] NOT NULL DEFAULT(0),
        [FirmId] [int] NULL,
        [CompanyId] [int] NULL,
        [WarehouseId] [int] NULL,
        [Currency] [int] NULL,
        [ShippingAddress] [nvarchar](500) NULL,
        [RepresentativeId] [int] NULL,
        [Description] [nvarchar](500) NULL,
        [Status] [int] NOT NULL DEFAULT(0),
        [SourceOrderId] [int] NULL,
        [CreateDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](100) NULL,
        [UpdateDate] [datetime] NULL,
        [UpdatedBy] [nvarchar](100) NULL
    );
END

-- Bravatix_WaybillDetails
IF OBJECT_ID(N'[dbo].[Bravatix_WaybillDetails]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_WaybillDetails](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_WaybillDetails] PRIMARY KEY,
        [WaybillId] [int] NOT NULL DEFAULT(0),
        [LineNr] [int] NOT NULL DEFAULT(0),
        [ItemType] [int] NOT NULL DEFAULT(1),
        [ProductId] [int] NULL,
        [ServiceId] [int] NULL,
        [Quantity] [decimal](18,4) NOT NULL DEFAULT(0),
        [Unit] [int] NULL,
        [UnitPrice] [decimal](18,4) NOT NULL DEFAULT(0),
        [VatRate] [decimal](5,2) NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL,
        [SourceOrderDetailId] [int] NULL
    );
END

-- Bravatix_WaybillGeneralExpenses
IF OBJECT_ID(N'[dbo].[Bravatix_WaybillGeneralExpenses]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_WaybillGeneralExpenses](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_WaybillGeneralExpenses] PRIMARY KEY,
        [WaybillId] [int] NOT NULL DEFAULT(0),
        [ExpenseType] [int] NULL,
        [ExpenseAmount] [decimal](18,2) NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL
    );
END

-- Bravatix_WaybillGeneralDiscounts
IF OBJECT_ID(N'[dbo].[Bravatix_WaybillGeneralDiscounts]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_WaybillGeneralDiscounts](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_WaybillGeneralDiscounts] PRIMARY KEY,
        [WaybillId] [int] NOT NULL DEFAULT(0),
        [DiscountType] [int] NULL,
        [DiscountRate] [decimal](5,2) NULL,
        [DiscountAmount] [decimal](18,2) NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL
    );
END
", conn))
            {
                // Status is an int defaulting to 0 on quotes, orders and waybills, unlike the bit
                // Status on invoices. Bravatix_OrderDetails is the only detail table in this batch
                // with ShippedQuantity, which starts at 0 beside Quantity, both decimal(18,4). An
                // order line of 10 with 4 shipped stores 10.0000 and 4.0000.
                cmd.CommandType = CommandType.Text;
                // QuoteDetails has no source column because quotes start the chain. None of the
                // detail tables in this batch has a per-line discount or expense table like the
                // invoice ones, so line-level adjustments exist only for invoice lines here.
                // Quotes, orders and waybills each carry document-level expense and discount
                // tables keyed by their own header ID.
                cmd.ExecuteNonQuery();
            }

            // Fifth batch: units, general and per-product unit conversions, product units,
            // barcodes and retail price labels. The Bravatix_Units block also creates a CompanyId
            // index and inserts twelve default units inside the same BEGIN ... END. The seed rows
            // and index are therefore added only on the call that creates the table; an existing
            // Units table, even an empty one, gets neither. Seed rows take IsActive 1, CreatedDate
            // from GETDATE() and CompanyId NULL, and on a fresh table receive IDs 1 to 12.
            using (var cmd = new SqlCommand(@"
-- Bravatix_Units
IF OBJECT_ID(N'[dbo].[Bravatix_Units]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Units](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Units] PRIMARY KEY,
        [Code] [nvarchar](10) NOT NULL,
        [Name] [nvarchar](50) NOT NULL,
        [Description] [nvarchar](200) NULL,
        [IsActive] [bit] NOT NULL DEFAULT(1),
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CompanyId] [int] NULL
    );
    CREATE NONCLUSTERED INDEX [IX_Bravatix_Units_CompanyId] ON [dbo].[Bravatix_Units]([CompanyId]);

    -- Varsayilan birimler
    INSERT INTO [dbo].[Bravatix_Units]([Code],[Name]) VALUES
        (N'ADET',N'Adet'),(N'KG',N'Kilogram'),(N'LT',N'Litre'),
        (N'M',N'Metre'),(N'M2',N'Metrekare'),(N'M3',N'Metreküp'),
        (N'KUTU',N'Kutu'),(N'PAKET',N'Paket'),(N'KOLI',N'Koli'),
        (N'TON',N'Ton'),(N'TAKIM',N'Takım'),(N'PALET',N'Palet');
END

-- Bravatix_UnitConversions
IF OBJECT_ID(N'[dbo].[Bravatix_UnitConversions]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_UnitConversions](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_UnitConversions] PRIMARY KEY,
        [FromUnitId] [int] NOT NULL,
        [ToUnitId] [int] NOT NULL,
        [ConversionRate] [decimal](18,6) NOT NULL DEFAULT(1),
        [Description] [nvarchar](200) NULL,
        [IsActive] [bit] NOT NULL DEFAULT(1),
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE())
    );
END

-- Bravatix_ProductUnits
IF OBJECT_ID(N'[dbo].[Bravatix_ProductUnits]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ProductUnits](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ProductUnits] PRIMARY KEY,
        [ProductId] [int] NOT NULL,
        [UnitId] [int] NOT NULL,
        [IsBaseUnit] [bit] NOT NULL DEFAULT(0),
        [IsActive] [bit] NOT NULL DEFAULT(1),
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE())
    );
END

-- Bravatix_ProductUnitConversions
IF OBJECT_ID(N'[dbo].[Bravatix_ProductUnitConversions]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ProductUnitConversions](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ProductUnitConversions] PRIMARY KEY,
        [ProductId] [int] NOT NULL,
        [FromUnitId] [int] NOT NULL,
        [ToUnitId] [int] NOT NULL,
        [ConversionRate] [decimal](18,6) NOT NULL DEFAULT(1),
        [Description] [nvarchar](200) NULL,
        [IsActive] [bit] NOT NULL DEFAULT(1),
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE())
    );
END

-- Bravatix_ProductBarcodes
IF OBJECT_ID(N'[dbo].[Bravatix_ProductBarcodes]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ProductBarcodes](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ProductBarcodes] PRIMARY KEY,
        [ProductId] [int] NOT NULL,
        [UnitId] [int] NOT NULL,
        [Barcode] [nvarchar](100) NOT NULL,
        [IsActive] [bit] NOT NULL DEFAULT(1),
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE())
    );
END

-- Bravatix_RetailPrices
IF OBJECT_ID(N'[dbo].[Bravatix_RetailPrices]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_RetailPrices](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_RetailPrices] PRIMARY KEY,
        [ProductName] [nvarchar](200) NOT NULL,
        [UnitID] [int] NULL,
        [Price] [decimal](18,4) NULL,
        [FontSize] [int] NOT NULL DEFAULT(72),
        [IsActive] [bit] NOT NULL DEFAULT(1),
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE())
    );
END
", conn))
            {
                // ConversionRate is decimal(18,6) with default 1 in both conversion tables. A rate
                // of 12 is stored as 12.000000, and a row inserted without a rate gets 1.
                // Bravatix_UnitConversions holds FromUnitId and ToUnitId only.
                // Bravatix_ProductUnitConversions adds a required ProductId, so its rate belongs
                // to one product. ProductUnits marks a unit with IsBaseUnit, which defaults to 0.
                cmd.CommandType = CommandType.Text;
                // Bravatix_ProductBarcodes ties each required Barcode text to a product and a
                // unit, and no uniqueness constraint is declared on it here. Bravatix_RetailPrices
                // identifies its product by the required ProductName text rather than an ID, with
                // UnitID and Price nullable and FontSize defaulting to 72.
                cmd.ExecuteNonQuery();
            }

            // Sixth batch: stock vouchers, counts, transfer orders, location stock, picking,
            // put-away, cost layers and account slips. Voucher, transfer, picking and put-away
            // lines bracket [LineNo] because LINENO is a reserved word in T-SQL.
            // Bravatix_StockCounts and Bravatix_StockCountLines use the column names FisNo,
            // FisTarihi, Aciklama, Durum, SayimId, SiraNo and SayilanMiktar as written. Queries
            // must match them. StockVouchers.WarehouseId is NOT NULL without a default, while
            // TargetWarehouseId is nullable.
            using (var cmd = new SqlCommand(@"
-- Bravatix_StockVouchers
IF OBJECT_ID(N'[dbo].[Bravatix_StockVouchers]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_StockVouchers](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_StockVouchers] PRIMARY KEY,
        [SlipType] [int] NOT NULL DEFAULT(0),
        [VoucherNo] [nvarchar](50) NULL,
        [VoucherDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [Description] [nvarchar](500) NULL,
        [WarehouseId] [int] NOT NULL,
        [TargetWarehouseId] [int] NULL,
        [IsApproved] [bit] NOT NULL DEFAULT(0),
        [CompanyId] [int] NOT NULL DEFAULT(0),
        [CreateDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](100) NULL,
        [UpdateDate] [datetime] NULL,
        [UpdatedBy] [nvarchar](100) NULL
    );
END

-- Bravatix_StockVoucherLines
IF OBJECT_ID(N'[dbo].[Bravatix_StockVoucherLines]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_StockVoucherLines](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_StockVoucherLines] PRIMARY KEY,
        [VoucherId] [int] NOT NULL DEFAULT(0),
        [LineNo] [int] NOT NULL DEFAULT(0),
        [ProductId] [int] NOT NULL DEFAULT(0),
        [Quantity] [decimal](18,4) NOT NULL DEFAULT(0),
        [UnitPrice] [decimal](18,4) NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL
    );
END

-- Bravatix_StockCounts
IF OBJECT_ID(N'[dbo].[Bravatix_StockCounts]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_StockCounts](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_StockCounts] PRIMARY KEY,
        [FisNo] [nvarchar](50) NULL,
        [FisTarihi] [datetime] NOT NULL DEFAULT(GETDATE()),
        [Aciklama] [nvarchar](500) NULL,
        [WarehouseId] [int] NOT NULL DEFAULT(0),
        [Durum] [bit] NOT NULL DEFAULT(0),
        [CreateDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](100) NULL,
        [UpdateDate] [datetime] NULL,
        [UpdatedBy] [nvarchar](100) NULL
    );
END

-- Bravatix_StockCountLines
IF OBJECT_ID(N'[dbo].[Bravatix_StockCountLines]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_StockCountLines](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_StockCountLines] PRIMARY KEY,
        [SayimId] [int] NOT NULL DEFAULT(0),
        [SiraNo] [int] NOT NULL DEFAULT(0),
        [ProductId] [int] NOT NULL DEFAULT(0),
        [SayilanMiktar] [decimal](18,4) NOT NULL DEFAULT(0),
        [Aciklama] [nvarchar](500) NULL
    );
END

-- Bravatix_TransferOrders
IF OBJECT_ID(N'[dbo].[Bravatix_TransferOrders]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_TransferOrders](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_TransferOrders] PRIMARY KEY,
        [OrderNo] [nvarchar](50) NULL,
        [OrderDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [Status] [int] NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL,
        [SourceWarehouseId] [int] NOT NULL DEFAULT(0),
        [TargetWarehouseId] [int] NOT NULL DEFAULT(0),
        [RequestedBy] [nvarchar](100) NULL,
        [ApprovedBy] [nvarchar](100) NULL,
        [ApprovedDate] [datetime] NULL,
        [CompletedDate] [datetime] NULL,
        [StockVoucherId] [int] NULL,
        [CompanyId] [int] NOT NULL DEFAULT(0),
        [CreateDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](100) NULL,
        [UpdateDate] [datetime] NULL,
        [UpdatedBy] [nvarchar](100) NULL
    );
END

-- Bravatix_TransferOrderLines
IF OBJECT_ID(N'[dbo].[Bravatix_TransferOrderLines]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_TransferOrderLines](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_TransferOrderLines] PRIMARY KEY,
        [TransferOrderId] [int] NOT NULL DEFAULT(0),
        [LineNo] [int] NOT NULL DEFAULT(0),
        [ProductId] [int] NOT NULL DEFAULT(0),
        [Quantity] [decimal](18,4) NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL,
        [VariantId] [int] NULL,
        [SourceLocationId] [int] NULL,
        [TargetLocationId] [int] NULL
    );
END

-- Bravatix_WarehouseLocationStocks
IF OBJECT_ID(N'[dbo].[Bravatix_WarehouseLocationStocks]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_WarehouseLocationStocks](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_WarehouseLocationStocks] PRIMARY KEY,
        [ProductId] [int] NOT NULL DEFAULT(0),
        [VariantId] [int] NULL,
        [WarehouseId] [int] NOT NULL DEFAULT(0),
        [WarehouseLocationId] [int] NOT NULL DEFAULT(0),
        [Quantity] [decimal](18,4) NOT NULL DEFAULT(0),
        [CompanyId] [int] NOT NULL DEFAULT(0),
        [LastMovementDate] [datetime] NOT NULL DEFAULT(GETDATE())
    );
    CREATE UNIQUE INDEX [UQ_LocStock_Product_Location] ON [dbo].[Bravatix_WarehouseLocationStocks]([ProductId],[VariantId],[WarehouseLocationId]);
    CREATE INDEX [IX_LocStock_Location] ON [dbo].[Bravatix_WarehouseLocationStocks]([WarehouseLocationId]);
    CREATE INDEX [IX_LocStock_Warehouse] ON [dbo].[Bravatix_WarehouseLocationStocks]([WarehouseId]);
END

-- Bravatix_PickingOrders
IF OBJECT_ID(N'[dbo].[Bravatix_PickingOrders]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_PickingOrders](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_PickingOrders] PRIMARY KEY,
        [OrderNo] [nvarchar](50) NULL,
        [OrderDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [Status] [int] NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL,
        [WarehouseId] [int] NOT NULL DEFAULT(0),
        [SourceOrderId] [int] NULL,
        [RequestedBy] [nvarchar](100) NULL,
        [CompletedBy] [nvarchar](100) NULL,
        [CompletedDate] [datetime] NULL,
        [StockVoucherId] [int] NULL,
        [CompanyId] [int] NOT NULL DEFAULT(0),
        [CreateDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](100) NULL,
        [UpdateDate] [datetime] NULL,
        [UpdatedBy] [nvarchar](100) NULL
    );
END

-- Bravatix_PickingOrderLines
IF OBJECT_ID(N'[dbo].[Bravatix_PickingOrderLines]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_PickingOrderLines](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_PickingOrderLines] PRIMARY KEY,
        [PickingOrderId] [int] NOT NULL DEFAULT(0),
        [LineNo] [int] NOT NULL DEFAULT(0),
        [ProductId] [int] NOT NULL DEFAULT(0),
        [VariantId] [int] NULL,
        [RequestedQty] [decimal](18,4) NOT NULL DEFAULT(0),
        [PickedQty] [decimal](18,4) NOT NULL DEFAULT(0),
        [SourceLocationId] [int] NULL,
        [ActualLocationId] [int] NULL,
        [Description] [nvarchar](500) NULL
    );
END

-- Bravatix_PutAwayOrders
IF OBJECT_ID(N'[dbo].[Bravatix_PutAwayOrders]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_PutAwayOrders](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_PutAwayOrders] PRIMARY KEY,
        [OrderNo] [nvarchar](50) NULL,
        [OrderDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [Status] [int] NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL,
        [WarehouseId] [int] NOT NULL DEFAULT(0),
        [SourceInvoiceId] [int] NULL,
        [SourceWaybillId] [int] NULL,
        [RequestedBy] [nvarchar](100) NULL,
        [CompletedBy] [nvarchar](100) NULL,
        [CompletedDate] [datetime] NULL,
        [CompanyId] [int] NOT NULL DEFAULT(0),
        [CreateDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](100) NULL,
        [UpdateDate] [datetime] NULL,
        [UpdatedBy] [nvarchar](100) NULL
    );
END

-- Bravatix_PutAwayOrderLines
IF OBJECT_ID(N'[dbo].[Bravatix_PutAwayOrderLines]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_PutAwayOrderLines](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_PutAwayOrderLines] PRIMARY KEY,
        [PutAwayOrderId] [int] NOT NULL DEFAULT(0),
        [LineNo] [int] NOT NULL DEFAULT(0),
        [ProductId] [int] NOT NULL DEFAULT(0),
        [VariantId] [int] NULL,
        [Quantity] [decimal](18,4) NOT NULL DEFAULT(0),
        [PlacedQty] [decimal](18,4) NOT NULL DEFAULT(0),
        [SuggestedLocationId] [int] NULL,
        [ActualLocationId] [int] NULL,
        [Description] [nvarchar](500) NULL
    );
END

-- Bravatix_StockCostLayers
IF OBJECT_ID(N'[dbo].[Bravatix_StockCostLayers]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_StockCostLayers](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_StockCostLayers] PRIMARY KEY,
        [ProductId] [int] NOT NULL,
        [WarehouseId] [int] NOT NULL,
        [UnitCost] [decimal](18,4) NOT NULL DEFAULT(0),
        [OriginalQuantity] [decimal](18,4) NOT NULL DEFAULT(0),
        [RemainingQuantity] [decimal](18,4) NOT NULL DEFAULT(0),
        [SourceType] [nvarchar](20) NULL,
        [SourceDocumentId] [int] NULL,
        [MovementDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CompanyId] [int] NOT NULL DEFAULT(0),
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](100) NULL
    );
END

-- Bravatix_AccountSlips
IF OBJECT_ID(N'[dbo].[Bravatix_AccountSlips]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_AccountSlips](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_AccountSlips] PRIMARY KEY,
        [SlipNumber] [nvarchar](50) NULL,
        [SlipDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [SlipType] [int] NOT NULL DEFAULT(1),
        [Description] [nvarchar](500) NULL,
        [IsApproved] [bit] NOT NULL DEFAULT(0),
        [TotalDebit] [decimal](18,2) NOT NULL DEFAULT(0),
        [TotalCredit] [decimal](18,2) NOT NULL DEFAULT(0),
        [CreatedAt] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](100) NULL,
        [UpdatedAt] [datetime] NULL,
        [UpdatedBy] [nvarchar](100) NULL,
        [CompanyId] [int] NULL,
        [BranchId] [int] NULL
    );
END

-- Bravatix_AccountSlipLines
IF OBJECT_ID(N'[dbo].[Bravatix_AccountSlipLines]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_AccountSlipLines](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_AccountSlipLines] PRIMARY KEY,
        [SlipId] [int] NOT NULL DEFAULT(0),
        [LineNumber] [int] NOT NULL DEFAULT(0),
        [FirmId] [int] NOT NULL DEFAULT(0),
        [DebitAmount] [decimal](18,2) NOT NULL DEFAULT(0),
        [CreditAmount] [decimal](18,2) NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL
    );
END
", conn))
            {
                // The unique index on Bravatix_WarehouseLocationStocks spans ProductId, VariantId
                // and WarehouseLocationId, and WarehouseId is not part of it. SQL Server treats
                // NULLs as equal in a unique index. For product 7 at location 3, only one row with
                // VariantId NULL can exist, plus one for each distinct variant. A second insert of
                // (7, NULL, 3) fails, so that row's Quantity has to be updated instead. Like the
                // other indexes, these three are created only together with the table.
                cmd.CommandType = CommandType.Text;
                // Each Bravatix_StockCostLayers row holds a UnitCost with an OriginalQuantity and
                // a RemainingQuantity for one product and warehouse, both quantities 0 unless
                // given. Bravatix_AccountSlips stores TotalDebit and TotalCredit as plain columns
                // beside the lines' DebitAmount and CreditAmount. The schema does not derive the
                // totals from the lines, so code writing slip lines keeps them in step itself.
                // AccountSlips.SlipType defaults to 1 and IsApproved to 0.
                cmd.ExecuteNonQuery();
            }

            // Seventh batch: product attributes, options and values; lots; serial numbers; the
            // movement-to-serial link table; approval rules and requests; notification rules and
            // notifications. Bravatix_ProductAttributeValues requires ProductId and AttributeId,
            // declares no unique pair, and keeps Value as nvarchar(MAX). Options hold
            // nvarchar(500). Bravatix_StockMovementSerials has three nullable line references, to
            // voucher lines, waybill details and invoice details, plus nullable SerialNumberId and
            // LotId. Nothing here checks how many of them are filled.
            using (var cmd = new SqlCommand(@"
-- Bravatix_ProductAttributes
IF OBJECT_ID(N'[dbo].[Bravatix_ProductAttributes]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ProductAttributes](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ProductAttributes] PRIMARY KEY,
        [Name] [nvarchar](200) NULL,
        [DataType] [int] NOT NULL DEFAULT(0),
        [CategoryId] [int] NULL,
        [IsRequired] [bit] NOT NULL DEFAULT(0),
        [SortOrder] [int] NOT NULL DEFAULT(0),
        [IsActive] [bit] NOT NULL DEFAULT(1),
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE())
    );
END

-- Bravatix_ProductAttributeOptions
IF OBJECT_ID(N'[dbo].[Bravatix_ProductAttributeOptions]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ProductAttributeOptions](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ProductAttributeOptions] PRIMARY KEY,
        [AttributeId] [int] NOT NULL,
        [Value] [nvarchar](500) NULL,
        [SortOrder] [int] NOT NULL DEFAULT(0),
        [IsActive] [bit] NOT NULL DEFAULT(1)
    );
END

-- Bravatix_ProductAttributeValues
IF OBJECT_ID(N'[dbo].[Bravatix_ProductAttributeValues]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ProductAttributeValues](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ProductAttributeValues] PRIMARY KEY,
        [ProductId] [int] NOT NULL,
        [AttributeId] [int] NOT NULL,
        [Value] [nvarchar](MAX) NULL
    );
END

-- Bravatix_ProductLots
IF OBJECT_ID(N'[dbo].[Bravatix_ProductLots]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ProductLots](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ProductLots] PRIMARY KEY,
        [ProductId] [int] NOT NULL,
        [LotNumber] [nvarchar](100) NULL,
        [ProductionDate] [datetime] NULL,
        [ExpiryDate] [datetime] NULL,
        [SupplierLotNumber] [nvarchar](100) NULL,
        [Description] [nvarchar](500) NULL,
        [IsActive] [bit] NOT NULL DEFAULT(1),
        [CompanyId] [int] NOT NULL DEFAULT(0),
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](100) NULL
    );
END

-- Bravatix_ProductSerialNumbers
IF OBJECT_ID(N'[dbo].[Bravatix_ProductSerialNumbers]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ProductSerialNumbers](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ProductSerialNumbers] PRIMARY KEY,
        [ProductId] [int] NOT NULL,
        [SerialNumber] [nvarchar](200) NULL,
        [LotId] [int] NULL,
        [WarehouseId] [int] NULL,
        [Status] [int] NOT NULL DEFAULT(0),
        [Description] [nvarchar](500) NULL,
        [IsActive] [bit] NOT NULL DEFAULT(1),
        [CompanyId] [int] NOT NULL DEFAULT(0),
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](100) NULL
    );
END

-- Bravatix_StockMovementSerials
IF OBJECT_ID(N'[dbo].[Bravatix_StockMovementSerials]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_StockMovementSerials](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_StockMovementSerials] PRIMARY KEY,
        [StockVoucherLineId] [int] NULL,
        [WaybillDetailId] [int] NULL,
        [InvoiceDetailId] [int] NULL,
        [SerialNumberId] [int] NULL,
        [LotId] [int] NULL,
        [Quantity] [decimal](18,4) NOT NULL DEFAULT(0)
    );
END

-- Bravatix_ApprovalRules
IF OBJECT_ID(N'[dbo].[Bravatix_ApprovalRules]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ApprovalRules](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ApprovalRules] PRIMARY KEY,
        [RuleName] [nvarchar](250) NOT NULL,
        [DocumentType] [int] NOT NULL DEFAULT(0),
        [MinAmount] [decimal](18,2) NULL,
        [MaxAmount] [decimal](18,2) NULL,
        [ApproverType] [int] NOT NULL DEFAULT(0),
        [ApproverUserLogin] [nvarchar](100) NULL,
        [ApproverRoleName] [nvarchar](100) NULL,
        [StepOrder] [int] NOT NULL DEFAULT(1),
        [IsActive] [bit] NOT NULL DEFAULT(1),
        [Description] [nvarchar](500) NULL,
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](MAX) NULL,
        [ModifiedDate] [datetime] NULL,
        [ModifiedBy] [nvarchar](MAX) NULL
    );
END

-- Bravatix_ApprovalRequests
IF OBJECT_ID(N'[dbo].[Bravatix_ApprovalRequests]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ApprovalRequests](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ApprovalRequests] PRIMARY KEY,
        [DocumentType] [int] NOT NULL DEFAULT(0),
        [DocumentId] [int] NOT NULL DEFAULT(0),
        [DocumentNumber] [nvarchar](100) NULL,
        [DocumentAmount] [decimal](18,2) NULL,
        [ApprovalRuleId] [int] NOT NULL DEFAULT(0),
        [CurrentStepOrder] [int] NOT NULL DEFAULT(0),
        [Status] [int] NOT NULL DEFAULT(0),
        [ApproverUserLogin] [nvarchar](100) NULL,
        [ApproverRoleName] [nvarchar](100) NULL,
        [DecisionDate] [datetime] NULL,
        [DecisionNote] [nvarchar](500) NULL,
        [RequestedBy] [nvarchar](100) NULL,
        [RequestDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](MAX) NULL,
        [ModifiedDate] [datetime] NULL,
        [ModifiedBy] [nvarchar](MAX) NULL
    );
END

-- Bravatix_NotificationRules
IF OBJECT_ID(N'[dbo].[Bravatix_NotificationRules]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_NotificationRules](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_NotificationRules] PRIMARY KEY,
        [RuleName] [nvarchar](200) NULL,
        [NotificationType] [int] NOT NULL DEFAULT(0),
        [ThresholdValue] [decimal](18,2) NULL,
        [DaysBefore] [int] NULL,
        [IsActive] [bit] NOT NULL DEFAULT(1),
        [CheckIntervalMinutes] [int] NOT NULL DEFAULT(30),
        [Description] [nvarchar](500) NULL,
        [TargetUserLogin] [nvarchar](100) NULL,
        [TargetRoleName] [nvarchar](100) NULL,
        [CreatedDate] [datetime] NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](MAX) NULL,
        [ModifiedDate] [datetime] NULL,
        [ModifiedBy] [nvarchar](MAX) NULL,
        [IsDeleted] [bit] NOT NULL DEFAULT(0)
    );
END

-- Bravatix_Notifications
IF OBJECT_ID(N'[dbo].[Bravatix_Notifications]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Notifications](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Notifications] PRIMARY KEY,
        [NotificationRuleId] [int] NULL,
        [NotificationType] [int] NOT NULL DEFAULT(0),
        [Title] [nvarchar](200) NULL,
        [Message] [nvarchar](MAX) NULL,
        [Severity] [int] NOT NULL DEFAULT(0),
        [IsRead] [bit] NOT NULL DEFAULT(0),
        [UserLogin] [nvarchar](100) NULL,
        [RelatedTable] [nvarchar](100) NULL,
        [RelatedRecordId] [int] NULL,
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [IsDeleted] [bit] NOT NULL DEFAULT(0)
    );
END
", conn))
            {
                // Bravatix_ApprovalRules requires RuleName and keeps MinAmount and MaxAmount as
                // nullable decimal(18,2), with StepOrder defaulting to 1.
                // Bravatix_ApprovalRequests start CurrentStepOrder and Status at 0, so a new
                // request's step is 0 until set, while a rule's default step is 1. Both tables
                // name the approver by nullable login or role name. Their CreatedBy and ModifiedBy
                // columns are nvarchar(MAX), unlike the nvarchar(100) used elsewhere.
                cmd.CommandType = CommandType.Text;
                // Bravatix_NotificationRules defaults CheckIntervalMinutes to 30 and IsDeleted to
                // 0. Its CreatedDate is nullable yet has a GETDATE() default, unlike the other
                // CreatedDate columns in this batch, so an explicit NULL is accepted.
                // Bravatix_Notifications start with IsRead 0 and Severity 0. They point to their
                // source through RelatedTable text plus RelatedRecordId rather than a foreign key.
                cmd.ExecuteNonQuery();
            }

            // Eighth batch: price lists with lines and assignments, fiscal years and periods,
            // user-defined info codes with their entity assignments, and saved report favorites.
            // Bravatix_PriceLists requires Code and Name. StartDate and EndDate both default to
            // GETDATE(), so a list inserted without dates gets the same start and end instant.
            // PriceListLines default ItemType to 1 and DiscountRate to 0 (decimal(5,2), at most
            // 999.99). An assignment names a FirmId or a FirmGroup text, both nullable.
            using (var cmd = new SqlCommand(@"
-- Bravatix_PriceLists
IF OBJECT_ID(N'[dbo].[Bravatix_PriceLists]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_PriceLists](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_PriceLists] PRIMARY KEY,
        [Code] [nvarchar](30) NOT NULL,
        [Name] [nvarchar](200) NOT NULL,
        [ListType] [int] NOT NULL DEFAULT(0),
        [StartDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [EndDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [IsTaxIncluded] [bit] NOT NULL DEFAULT(0),
        [Priority] [int] NOT NULL DEFAULT(0),
        [IsActive] [bit] NOT NULL DEFAULT(1),
        [Description] [nvarchar](500) NULL,
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](100) NULL,
        [UpdatedDate] [datetime] NULL,
        [UpdatedBy] [nvarchar](100) NULL,
        [CompanyId] [int] NOT NULL DEFAULT(0)
    );
END

-- Bravatix_PriceListLines
IF OBJECT_ID(N'[dbo].[Bravatix_PriceListLines]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_PriceListLines](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_PriceListLines] PRIMARY KEY,
        [PriceListId] [int] NOT NULL,
        [ItemType] [int] NOT NULL DEFAULT(1),
        [ProductId] [int] NULL,
        [ServiceId] [int] NULL,
        [UnitPrice] [decimal](18,4) NOT NULL DEFAULT(0),
        [DiscountRate] [decimal](5,2) NOT NULL DEFAULT(0)
    );
END

-- Bravatix_PriceListAssignments
IF OBJECT_ID(N'[dbo].[Bravatix_PriceListAssignments]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_PriceListAssignments](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_PriceListAssignments] PRIMARY KEY,
        [PriceListId] [int] NOT NULL,
        [FirmId] [int] NULL,
        [FirmGroup] [nvarchar](100) NULL
    );
END

-- Bravatix_FiscalYears
IF OBJECT_ID(N'[dbo].[Bravatix_FiscalYears]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_FiscalYears](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_FiscalYears] PRIMARY KEY,
        [Year] [int] NOT NULL,
        [Name] [nvarchar](100) NULL,
        [StartDate] [datetime] NOT NULL,
        [EndDate] [datetime] NOT NULL,
        [Status] [int] NOT NULL DEFAULT(1),
        [ClosingEntryId] [int] NULL,
        [OpeningEntryId] [int] NULL,
        [ClosedDate] [datetime] NULL,
        [ClosedBy] [nvarchar](100) NULL,
        [CompanyId] [int] NOT NULL DEFAULT(0),
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](100) NULL,
        [UpdatedDate] [datetime] NULL,
        [UpdatedBy] [nvarchar](100) NULL
    );
END

-- Bravatix_FiscalPeriods
IF OBJECT_ID(N'[dbo].[Bravatix_FiscalPeriods]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_FiscalPeriods](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_FiscalPeriods] PRIMARY KEY,
        [FiscalYearId] [int] NOT NULL,
        [PeriodNumber] [int] NOT NULL DEFAULT(0),
        [Name] [nvarchar](100) NULL,
        [StartDate] [datetime] NOT NULL,
        [EndDate] [datetime] NOT NULL,
        [Status] [int] NOT NULL DEFAULT(1),
        [ClosedDate] [datetime] NULL,
        [ClosedBy] [nvarchar](100) NULL,
        [CompanyId] [int] NOT NULL DEFAULT(0)
    );
END

-- Bravatix_UserDefinedInfos
IF OBJECT_ID(N'[dbo].[Bravatix_UserDefinedInfos]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_UserDefinedInfos](
        [Id] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_UserDefinedInfos] PRIMARY KEY,
        [Code] [nvarchar](50) NULL,
        [Description] [nvarchar](200) NULL,
        [EntityType] [int] NOT NULL DEFAULT(0),
        [IsActive] [bit] NOT NULL DEFAULT(1),
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [UpdatedDate] [datetime] NULL,
        [IsDeleted] [bit] NOT NULL DEFAULT(0)
    );
END

-- Bravatix_UserDefinedInfoAssignments
IF OBJECT_ID(N'[dbo].[Bravatix_UserDefinedInfoAssignments]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_UserDefinedInfoAssignments](
        [Id] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_UserDefinedInfoAssignments] PRIMARY KEY,
        [EntityType] [int] NOT NULL DEFAULT(0),
        [EntityId] [int] NOT NULL DEFAULT(0),
        [UserDefinedInfoId] [int] NOT NULL DEFAULT(0),
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE())
    );
END

-- Bravatix_ReportFavorites
IF OBJECT_ID(N'[dbo].[Bravatix_ReportFavorites]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ReportFavorites](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ReportFavorites] PRIMARY KEY,
        [UserLogin] [nvarchar](100) NOT NULL,
        [CompanyId] [int] NULL,
        [ReportFormName] [nvarchar](200) NOT NULL,
        [FavoriteName] [nvarchar](200) NOT NULL,
        [FiltersJson] [nvarchar](MAX) NULL,
        [SortOrder] [int] NOT NULL DEFAULT(0),
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE())
    );
END
", conn))
            {
                // Bravatix_FiscalYears requires Year, StartDate and EndDate with no defaults.
                // Bravatix_FiscalPeriods requires FiscalYearId, StartDate and EndDate, and Status
                // defaults to 1 in both tables. No constraint here ties a period's dates to its
                // year or to other periods. ClosingEntryId, OpeningEntryId, ClosedDate and
                // ClosedBy are nullable and stay NULL until set.
                cmd.CommandType = CommandType.Text;
                // Bravatix_UserDefinedInfos and Bravatix_UserDefinedInfoAssignments name their key
                // column [Id], as Bravatix_FixedDefinitions does, while the other tables use [ID].
                // Bravatix_ReportFavorites requires UserLogin, ReportFormName and FavoriteName,
                // and keeps filters as FiltersJson text in nvarchar(MAX). This is the last batch;
                // once it returns, the method ends and the caller still holds the open connection.
                cmd.ExecuteNonQuery();
            }
        }
    }
}
