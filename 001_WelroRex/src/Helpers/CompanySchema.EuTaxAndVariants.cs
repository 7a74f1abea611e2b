/*
 * Brings the database schema up to date for EU tax handling and for product variants, and it can
 * be run again on a database that already has these changes. Each step runs its own batch that
 * checks for a column with COL_LENGTH or for a table with OBJECT_ID before changing anything. The
 * exceptions are the two reporting views, which are dropped and rebuilt on every run. No
 * transaction wraps the steps, so if one throws, the earlier steps stay applied, and a later run
 * skips past them. Steps run in a fixed order because later tables and views depend on objects
 * created earlier.
 */
using System.Data.SqlClient;

namespace WelroRex.Helpers
{
    internal static partial class CompanySchema
    {
        /// <summary>
        /// Runs every EU tax step on a connection the caller has already opened and still owns.
        /// Bravatix_Companies, Bravatix_Firms, Bravatix_Products, Bravatix_Services,
        /// Bravatix_Invoices, Bravatix_InvoiceDetails and Bravatix_FirmAddresses must already
        /// exist, because the steps alter them, reference them through foreign keys, or read them
        /// in views.
        /// </summary>
        internal static void EnsureEuTaxTables(SqlConnection conn)
        {
            // TaxMode is NOT NULL with a named default, so when the column is first added, SQL
            // Server fills every existing company row with 'TR'. CountryCode below works the same
            // way.
            using (SqlCommand cmd = new SqlCommand(@"IF COL_LENGTH('dbo.Bravatix_Companies', 'TaxMode') IS NULL
    ALTER TABLE [dbo].[Bravatix_Companies] ADD [TaxMode] NVARCHAR(5) NOT NULL CONSTRAINT [DF_Companies_TaxMode] DEFAULT('TR');", conn))
            {
                cmd.ExecuteNonQuery();
            }

            using (SqlCommand cmd = new SqlCommand(@"IF COL_LENGTH('dbo.Bravatix_Companies', 'CountryCode') IS NULL
    ALTER TABLE [dbo].[Bravatix_Companies] ADD [CountryCode] NVARCHAR(2) NOT NULL CONSTRAINT [DF_Companies_CountryCode] DEFAULT('TR');", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // CurrencyCode has no default and allows nulls, so company rows that already exist get
            // NULL here.
            using (SqlCommand cmd = new SqlCommand(@"IF COL_LENGTH('dbo.Bravatix_Companies', 'CurrencyCode') IS NULL
    ALTER TABLE [dbo].[Bravatix_Companies] ADD [CurrencyCode] NVARCHAR(10) NULL;", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // TaxZones has a foreign key to Bravatix_Companies(ID), so creating it fails unless
            // the company table exists. That table is also altered at the start of this method.
            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_TaxZones]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_TaxZones](
        [ID]          [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_TaxZones] PRIMARY KEY,
        [Name]        [nvarchar](100) NOT NULL,
        [Description] [nvarchar](500) NULL,
        [CompanyId]   [int] NOT NULL,
        [IsActive]    [bit] NOT NULL CONSTRAINT [DF_TaxZones_IsActive] DEFAULT(1),
        [CreatedDate] [datetime] NOT NULL CONSTRAINT [DF_TaxZones_CreatedDate] DEFAULT(GETDATE()),
        CONSTRAINT [FK_TaxZones_Company] FOREIGN KEY ([CompanyId]) REFERENCES [dbo].[Bravatix_Companies]([ID])
    );
END", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // Has to run after the TaxZones step, because every zone country row references a zone
            // through FK_TZC_TaxZone.
            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_TaxZoneCountries]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_TaxZoneCountries](
        [ID]          [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_TaxZoneCountries] PRIMARY KEY,
        [TaxZoneId]   [int] NOT NULL,
        [CountryCode] [char](2) NOT NULL,
        [CountryName] [nvarchar](100) NOT NULL,
        CONSTRAINT [FK_TZC_TaxZone] FOREIGN KEY ([TaxZoneId]) REFERENCES [dbo].[Bravatix_TaxZones]([ID])
    );
END", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // The existence check looks for the constraint name in
            // INFORMATION_SCHEMA.TABLE_CONSTRAINTS without filtering by table. The DROP then
            // targets Bravatix_TaxZoneCountries. Once no constraint of that name is left, this
            // step does nothing on later runs.
            using (SqlCommand cmd = new SqlCommand(@"IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS WHERE CONSTRAINT_NAME = 'UQ_TZC_Country')
    ALTER TABLE [dbo].[Bravatix_TaxZoneCountries] DROP CONSTRAINT [UQ_TZC_Country];", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // Tax classes are scoped per company through CompanyId. IsDefault defaults to 0, and
            // nothing in this step limits how many classes per company may have it set.
            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_TaxClasses]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_TaxClasses](
        [ID]        [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_TaxClasses] PRIMARY KEY,
        [Name]      [nvarchar](100) NOT NULL,
        [Code]      [nvarchar](20) NOT NULL,
        [IsDefault] [bit] NOT NULL CONSTRAINT [DF_TaxClasses_IsDefault] DEFAULT(0),
        [CompanyId]  [int] NOT NULL,
        [IsActive]  [bit] NOT NULL CONSTRAINT [DF_TaxClasses_IsActive] DEFAULT(1),
        CONSTRAINT [FK_TaxClasses_Company] FOREIGN KEY ([CompanyId]) REFERENCES [dbo].[Bravatix_Companies]([ID])
    );
END", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // The four seed rows are inserted inside the same BEGIN...END as CREATE TABLE, so they
            // go in only when the table is first created, and reruns never duplicate them. This
            // table has no CompanyId, so the codes DOMESTIC, EU_B2B, EU_B2C and THIRD_COUNTRY are
            // shared by all companies.
            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_CustomerTaxCategories]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_CustomerTaxCategories](
        [ID]          [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_CustomerTaxCategories] PRIMARY KEY,
        [Name]        [nvarchar](100) NOT NULL,
        [Code]        [nvarchar](20) NOT NULL,
        [Description] [nvarchar](500) NULL
    );

    INSERT INTO [dbo].[Bravatix_CustomerTaxCategories] ([Name], [Code], [Description]) VALUES
        (N'Yurt İçi',        'DOMESTIC',      N'Aynı ülke içi satışlar'),
        (N'AB B2B',          'EU_B2B',        N'AB içi işletmeler arası - Reverse Charge uygulanır'),
        (N'AB B2C',          'EU_B2C',        N'AB içi tüketiciye satış - OSS kapsamında'),
        (N'Üçüncü Ülke',    'THIRD_COUNTRY', N'AB dışı ülkelere ihracat');
END", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // Must come after the zone, class and customer category tables, because a rule holds
            // foreign keys to all three plus the company. Rate is decimal(5,2), so it holds
            // percentages up to 999.99 with two decimals, for example 19.00.
            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_TaxRules]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_TaxRules](
        [ID]                    [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_TaxRules] PRIMARY KEY,
        [TaxZoneId]             [int] NOT NULL,
        [TaxClassId]            [int] NOT NULL,
        [CustomerTaxCategoryId] [int] NOT NULL,
        [Rate]                  [decimal](5,2) NOT NULL,
        [Priority]              [int] NOT NULL CONSTRAINT [DF_TaxRules_Priority] DEFAULT(0),
        [ValidFrom]             [date] NULL,
        [ValidTo]               [date] NULL,
        [InvoiceText]           [nvarchar](500) NULL,
        [IsReverseCharge]       [bit] NOT NULL CONSTRAINT [DF_TaxRules_IsRC] DEFAULT(0),
        [CompanyId]             [int] NOT NULL,
        [IsActive]              [bit] NOT NULL CONSTRAINT [DF_TaxRules_IsActive] DEFAULT(1),
        CONSTRAINT [FK_TaxRules_Zone]     FOREIGN KEY ([TaxZoneId])             REFERENCES [dbo].[Bravatix_TaxZones]([ID]),
        CONSTRAINT [FK_TaxRules_Class]    FOREIGN KEY ([TaxClassId])            REFERENCES [dbo].[Bravatix_TaxClasses]([ID]),
        CONSTRAINT [FK_TaxRules_Category] FOREIGN KEY ([CustomerTaxCategoryId]) REFERENCES [dbo].[Bravatix_CustomerTaxCategories]([ID]),
        CONSTRAINT [FK_TaxRules_Company]  FOREIGN KEY ([CompanyId])             REFERENCES [dbo].[Bravatix_Companies]([ID])
    );
END", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // References Bravatix_Firms(ID), so every logged VAT check must belong to an existing
            // firm. ValidationDate defaults to the server time when the row is inserted.
            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_ViesValidationLogs]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ViesValidationLogs](
        [ID]              [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ViesValidationLogs] PRIMARY KEY,
        [FirmId]          [int] NOT NULL,
        [VatId]           [nvarchar](20) NOT NULL,
        [IsValid]         [bit] NOT NULL,
        [CompanyName]     [nvarchar](200) NULL,
        [CompanyAddress]  [nvarchar](500) NULL,
        [ValidationDate]  [datetime] NOT NULL CONSTRAINT [DF_ViesLogs_Date] DEFAULT(GETDATE()),
        [ResponseXml]     [nvarchar](max) NULL,
        CONSTRAINT [FK_ViesLogs_Firm] FOREIGN KEY ([FirmId]) REFERENCES [dbo].[Bravatix_Firms]([ID])
    );
END", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // The index on FirmId is created in the same batch as the table, so it exists exactly
            // when the table does.
            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_FirmTaxRegistrations]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_FirmTaxRegistrations](
        [ID]          [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_FirmTaxRegistrations] PRIMARY KEY,
        [FirmId]      [int] NOT NULL,
        [CountryCode] [char](2) NOT NULL,
        [VatId]       [nvarchar](20) NULL,
        [TaxNumber]   [nvarchar](30) NULL,
        [ValidFrom]   [date] NULL,
        [IsActive]    [bit] NOT NULL CONSTRAINT [DF_FirmTaxReg_IsActive] DEFAULT(1),
        CONSTRAINT [FK_FirmTaxReg_Firm] FOREIGN KEY ([FirmId]) REFERENCES [dbo].[Bravatix_Firms]([ID])
    );
    CREATE INDEX [IX_FirmTaxReg_FirmId] ON [dbo].[Bravatix_FirmTaxRegistrations]([FirmId]);
END", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // TaxClassId on products, and on services below, is a nullable int with no foreign
            // key. Existing rows get NULL, and the database does not check the value against
            // Bravatix_TaxClasses.
            using (SqlCommand cmd = new SqlCommand(@"IF COL_LENGTH('dbo.Bravatix_Products', 'TaxClassId') IS NULL
    ALTER TABLE [dbo].[Bravatix_Products] ADD [TaxClassId] INT NULL;", conn))
            {
                cmd.ExecuteNonQuery();
            }

            using (SqlCommand cmd = new SqlCommand(@"IF COL_LENGTH('dbo.Bravatix_Services', 'TaxClassId') IS NULL
    ALTER TABLE [dbo].[Bravatix_Services] ADD [TaxClassId] INT NULL;", conn))
            {
                cmd.ExecuteNonQuery();
            }

            using (SqlCommand cmd = new SqlCommand(@"IF COL_LENGTH('dbo.Bravatix_Firms', 'VatId') IS NULL
    ALTER TABLE [dbo].[Bravatix_Firms] ADD [VatId] NVARCHAR(20) NULL;", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // Like the TaxClassId columns, CustomerTaxCategoryId on firms is nullable and has no
            // foreign key to Bravatix_CustomerTaxCategories.
            using (SqlCommand cmd = new SqlCommand(@"IF COL_LENGTH('dbo.Bravatix_Firms', 'CustomerTaxCategoryId') IS NULL
    ALTER TABLE [dbo].[Bravatix_Firms] ADD [CustomerTaxCategoryId] INT NULL;", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // The invoice detail columns TaxRuleId, InvoiceTaxText and IsReverseCharge must exist
            // before the views below are created, because both view definitions read them.
            using (SqlCommand cmd = new SqlCommand(@"IF COL_LENGTH('dbo.Bravatix_InvoiceDetails', 'TaxRuleId') IS NULL
    ALTER TABLE [dbo].[Bravatix_InvoiceDetails] ADD [TaxRuleId] INT NULL;", conn))
            {
                cmd.ExecuteNonQuery();
            }

            using (SqlCommand cmd = new SqlCommand(@"IF COL_LENGTH('dbo.Bravatix_InvoiceDetails', 'InvoiceTaxText') IS NULL
    ALTER TABLE [dbo].[Bravatix_InvoiceDetails] ADD [InvoiceTaxText] NVARCHAR(500) NULL;", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // IsReverseCharge is NOT NULL with default 0, so all detail lines that already exist
            // are marked as not reverse charge when the column is added.
            using (SqlCommand cmd = new SqlCommand(@"IF COL_LENGTH('dbo.Bravatix_InvoiceDetails', 'IsReverseCharge') IS NULL
    ALTER TABLE [dbo].[Bravatix_InvoiceDetails] ADD [IsReverseCharge] BIT NOT NULL CONSTRAINT [DF_InvDet_IsRC] DEFAULT(0);", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // The view is dropped and then recreated on every run, so changes to its SELECT take
            // effect. CREATE VIEW must be the only statement in its T-SQL batch, which is why the
            // drop and the create are two separate commands.
            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[vw_EuVatSummaryByZone]', N'V') IS NOT NULL DROP VIEW [dbo].[vw_EuVatSummaryByZone];", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // Groups detail lines by zone, country, tax class, customer category, invoice type,
            // and year and month. Inner joins keep only lines whose TaxRuleId matches a rule whose
            // zone, class and category all exist. COUNT(DISTINCT i.ID) counts each invoice once
            // even when it has several lines. As an example, a line with Quantity 3, UnitPrice 50
            // and VatRate 20 adds 150 to NetTotal and 30 to VatTotal. HasReverseCharge is 1 if any
            // line in the group is flagged.
            using (SqlCommand cmd = new SqlCommand(@"
CREATE VIEW [dbo].[vw_EuVatSummaryByZone] AS
SELECT
    z.Name AS ZoneName,
    tzc.CountryCode,
    tzc.CountryName,
    tc.Name AS TaxClassName,
    cat.Name AS CustomerCategory,
    i.InvoiceType,
    YEAR(i.InvoiceDate) AS InvoiceYear,
    MONTH(i.InvoiceDate) AS InvoiceMonth,
    COUNT(DISTINCT i.ID) AS InvoiceCount,
    SUM(d.Quantity * d.UnitPrice) AS NetTotal,
    SUM(d.Quantity * d.UnitPrice * d.VatRate / 100) AS VatTotal,
    MAX(CAST(d.IsReverseCharge AS INT)) AS HasReverseCharge
FROM Bravatix_InvoiceDetails d
JOIN Bravatix_Invoices i ON d.InvoiceId = i.ID
JOIN Bravatix_TaxRules r ON d.TaxRuleId = r.ID
JOIN Bravatix_TaxZones z ON r.TaxZoneId = z.ID
OUTER APPLY (
    SELECT TOP 1 a.CountryCode FROM Bravatix_FirmAddresses a
    WHERE a.FirmId = i.FirmId AND a.Status = 1
    ORDER BY CASE WHEN a.AddressType = 1 THEN 0 ELSE 1 END, a.IsDefault DESC
) fa
LEFT JOIN Bravatix_TaxZoneCountries tzc ON tzc.TaxZoneId = z.ID AND tzc.CountryCode = fa.CountryCode
JOIN Bravatix_TaxClasses tc ON r.TaxClassId = tc.ID
JOIN Bravatix_CustomerTaxCategories cat ON r.CustomerTaxCategoryId = cat.ID
WHERE d.TaxRuleId IS NOT NULL
GROUP BY z.Name, tzc.CountryCode, tzc.CountryName, tc.Name, cat.Name,
         i.InvoiceType, YEAR(i.InvoiceDate), MONTH(i.InvoiceDate);", conn))
            {
                // In the OUTER APPLY, the firm's country comes from its active addresses (Status
                // 1). An AddressType 1 address comes first, then a default one. For example,
                // between a default type 2 address and a non-default type 1 address, the type 1
                // address wins. If the firm has no active address, the row still appears under its
                // zone, with null CountryCode and CountryName.
                cmd.ExecuteNonQuery();
            }

            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[vw_EuReverseChargeInvoices]', N'V') IS NOT NULL DROP VIEW [dbo].[vw_EuReverseChargeInvoices];", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // Lists each reverse-charge detail line along with its invoice, firm and firm VAT id.
            // Because the firm join is an inner join, lines whose invoice has no matching firm are
            // left out. LineTotal is Quantity times UnitPrice, so 3 × 50 gives 150.
            using (SqlCommand cmd = new SqlCommand(@"
CREATE VIEW [dbo].[vw_EuReverseChargeInvoices] AS
SELECT
    i.ID AS InvoiceId,
    i.InvoiceNumber,
    i.InvoiceDate,
    i.InvoiceType,
    f.Definition AS FirmName,
    f.VatId AS FirmVatId,
    fa.CountryCode AS FirmCountry,
    d.ID AS DetailId,
    d.ProductId,
    d.ServiceId,
    d.Quantity,
    d.UnitPrice,
    d.VatRate,
    d.InvoiceTaxText,
    d.Quantity * d.UnitPrice AS LineTotal,
    i.CompanyId
FROM Bravatix_InvoiceDetails d
JOIN Bravatix_Invoices i ON d.InvoiceId = i.ID
JOIN Bravatix_Firms f ON i.FirmId = f.ID
OUTER APPLY (
    SELECT TOP 1 a.CountryCode FROM Bravatix_FirmAddresses a
    WHERE a.FirmId = f.ID AND a.Status = 1
    ORDER BY CASE WHEN a.AddressType = 1 THEN 0 ELSE 1 END, a.IsDefault DESC
) fa
WHERE d.IsReverseCharge = 1;", conn))
            {
                // FirmCountry is picked with the same address order as the summary view, and it is
                // null when the firm has no active address.
                cmd.ExecuteNonQuery();
            }

            // The quote, order and waybill detail tables get the same three tax columns as invoice
            // details. Table names come only from this fixed array before they are put into the
            // SQL text.
            string[] docTables = { "Bravatix_QuoteDetails", "Bravatix_OrderDetails", "Bravatix_WaybillDetails" };
            foreach (var tbl in docTables)
            {
                // Each column has its own COL_LENGTH check, so a table that already has some of
                // the columns gets only the missing ones. The IsReverseCharge default here has no
                // name, so SQL Server generates one.
                using (SqlCommand cmd = new SqlCommand($@"IF COL_LENGTH('dbo.{tbl}', 'TaxRuleId') IS NULL
    ALTER TABLE [dbo].[{tbl}] ADD [TaxRuleId] INT NULL;
IF COL_LENGTH('dbo.{tbl}', 'InvoiceTaxText') IS NULL
    ALTER TABLE [dbo].[{tbl}] ADD [InvoiceTaxText] NVARCHAR(500) NULL;
IF COL_LENGTH('dbo.{tbl}', 'IsReverseCharge') IS NULL
    ALTER TABLE [dbo].[{tbl}] ADD [IsReverseCharge] BIT NOT NULL DEFAULT(0);", conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        // --- Varyant Şablonları tabloları ---
        public static void EnsureVariantTemplateTables(string connectionString)
        {
            // This overload opens and disposes its own connection, then delegates to the overload
            // that takes a SqlConnection.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                EnsureVariantTemplateTables(conn);
            }
        }

        /// <summary>
        /// Creates the template header, group and value tables in that order, because each table
        /// references the one before it. CompanyId on templates allows nulls and has no foreign
        /// key.
        /// </summary>
        internal static void EnsureVariantTemplateTables(SqlConnection conn)
        {
            // Şablon başlığı tablosu
            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_VariantTemplates]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_VariantTemplates](
        [ID]          [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_VariantTemplates] PRIMARY KEY,
        [Name]        [nvarchar](200) NOT NULL,
        [IsActive]    [bit] NOT NULL CONSTRAINT [DF_VT_IsActive] DEFAULT(1),
        [CreatedDate] [datetime] NOT NULL CONSTRAINT [DF_VT_CreatedDate] DEFAULT(GETDATE()),
        [CompanyId]   [int] NULL
    );
END", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // Şablon grupları (Renk, Beden, Sertlik...)
            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_VariantTemplateGroups]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_VariantTemplateGroups](
        [ID]         [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_VariantTemplateGroups] PRIMARY KEY,
        [TemplateId] [int] NOT NULL,
        [Name]       [nvarchar](100) NOT NULL,
        [SortOrder]  [int] NOT NULL CONSTRAINT [DF_VTG_SortOrder] DEFAULT(0),
        CONSTRAINT [FK_VTGroup_Template] FOREIGN KEY ([TemplateId])
            REFERENCES [dbo].[Bravatix_VariantTemplates]([ID]) ON DELETE CASCADE
    );
    CREATE INDEX [IX_VTGroups_TemplateId] ON [dbo].[Bravatix_VariantTemplateGroups]([TemplateId]);
END", conn))
            {
                // Groups reference templates with ON DELETE CASCADE. Deleting a template removes
                // its groups, and through the cascade on the next table, their values as well.
                cmd.ExecuteNonQuery();
            }

            // Şablon grup değerleri (Kırmızı/IE/42...)
            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_VariantTemplateGroupValues]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_VariantTemplateGroupValues](
        [ID]              [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_VariantTemplateGroupValues] PRIMARY KEY,
        [TemplateGroupId] [int] NOT NULL,
        [Value]           [nvarchar](100) NOT NULL,
        [SortOrder]       [int] NOT NULL CONSTRAINT [DF_VTGV_SortOrder] DEFAULT(0),
        CONSTRAINT [FK_VTGroupValue_Group] FOREIGN KEY ([TemplateGroupId])
            REFERENCES [dbo].[Bravatix_VariantTemplateGroups]([ID]) ON DELETE CASCADE
    );
    CREATE INDEX [IX_VTGroupValues_GroupId] ON [dbo].[Bravatix_VariantTemplateGroupValues]([TemplateGroupId]);
END", conn))
            {
                // The index on TemplateGroupId is created only together with the table.
                cmd.ExecuteNonQuery();
            }
        }

        // --- Ürün Varyant tabloları ---
        internal static void EnsureProductVariantTables(SqlConnection conn)
        {
            // HasVariants is NOT NULL with default 0, so existing products start out with no
            // variants. The default constraint gets a name generated by SQL Server.
            using (SqlCommand cmd = new SqlCommand(@"
IF COL_LENGTH(N'dbo.Bravatix_Products', N'HasVariants') IS NULL
    ALTER TABLE [dbo].[Bravatix_Products] ADD [HasVariants] BIT NOT NULL DEFAULT 0;", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // Variant groups reference products without ON DELETE CASCADE, so a product that still
            // has variant groups cannot be deleted until those groups are removed.
            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_ProductVariantGroups]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ProductVariantGroups](
        [ID]          [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ProductVariantGroups] PRIMARY KEY,
        [ProductId]   [int] NOT NULL,
        [Name]        [nvarchar](100) NOT NULL,
        [SortOrder]   [int] NOT NULL CONSTRAINT [DF_PVG_SortOrder] DEFAULT(0),
        [IsActive]    [bit] NOT NULL CONSTRAINT [DF_PVG_IsActive] DEFAULT(1),
        [CreatedDate] [datetime] NOT NULL CONSTRAINT [DF_PVG_CreatedDate] DEFAULT(GETDATE()),
        CONSTRAINT [FK_PVG_Product] FOREIGN KEY ([ProductId])
            REFERENCES [dbo].[Bravatix_Products]([ID])
    );
    CREATE INDEX [IX_PVG_ProductId] ON [dbo].[Bravatix_ProductVariantGroups]([ProductId]);
END", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // Runs after the group table because each value references a group. There is no
            // cascade, so a group cannot be deleted while it still has values.
            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_ProductVariantGroupValues]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ProductVariantGroupValues](
        [ID]          [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ProductVariantGroupValues] PRIMARY KEY,
        [GroupId]     [int] NOT NULL,
        [Value]       [nvarchar](100) NOT NULL,
        [SortOrder]   [int] NOT NULL CONSTRAINT [DF_PVGV_SortOrder] DEFAULT(0),
        [IsActive]    [bit] NOT NULL CONSTRAINT [DF_PVGV_IsActive] DEFAULT(1),
        CONSTRAINT [FK_PVGV_Group] FOREIGN KEY ([GroupId])
            REFERENCES [dbo].[Bravatix_ProductVariantGroups]([ID])
    );
    CREATE INDEX [IX_PVGV_GroupId] ON [dbo].[Bravatix_ProductVariantGroupValues]([GroupId]);
END", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // Variants reference the product directly, not the groups or values. Price is nullable
            // decimal(18,4), and Code and Barcode are optional.
            using (SqlCommand cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_ProductVariants]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ProductVariants](
        [ID]               [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ProductVariants] PRIMARY KEY,
        [ProductId]        [int] NOT NULL,
        [ValueCombination] [nvarchar](200) NOT NULL,
        [Code]             [nvarchar](50) NULL,
        [Barcode]          [nvarchar](100) NULL,
        [Price]            [decimal](18,4) NULL,
        [IsActive]         [bit] NOT NULL CONSTRAINT [DF_PV_IsActive] DEFAULT(1),
        [CreatedDate]      [datetime] NOT NULL CONSTRAINT [DF_PV_CreatedDate] DEFAULT(GETDATE()),
        CONSTRAINT [FK_PV_Product] FOREIGN KEY ([ProductId])
            REFERENCES [dbo].[Bravatix_Products]([ID])
    );
    CREATE INDEX [IX_PV_ProductId] ON [dbo].[Bravatix_ProductVariants]([ProductId]);
END", conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        // --- Marketplace tables ---
        public static void EnsureMarketplaceTables(string connectionString)
        {
            // Like the variant template wrapper, this opens and disposes its own connection and
            // delegates to the overload that takes a SqlConnection.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                EnsureMarketplaceTables(conn);
            }
        }
    }
}
