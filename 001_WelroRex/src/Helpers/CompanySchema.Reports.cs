/*
 * Brings the company database up to date for product stock fields, point-of-sale favourites,
 * report permissions and stored report definitions. Every T-SQL batch is guarded by an existence
 * check or keyed on a unique value, so running it again adds nothing twice. Each public method
 * that takes a connection string opens its own connection and hands it to an internal overload;
 * those overloads expect the caller to pass an already-open connection. A report definition is a
 * row holding a SQL query plus JSON for its filters and columns. EnsureReportDefinitions creates
 * that table, upserts each built-in report by menu key through SeedReportDefinition, and finally
 * patches one stored filter text.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace WelroRex.Helpers
{
    internal static partial class CompanySchema
    {
        /// <summary>Ürün stok/maliyet alanlarını ekler.</summary>
        internal static void EnsureProductStockFields(SqlConnection conn)
        {
            // COL_LENGTH returns NULL only when the column is missing, so each ALTER runs at most
            // once and existing data is left alone. The new columns are nullable, so existing rows
            // get NULL rather than a default. Both indexes are filtered on Status = 1, so only
            // rows with that status are indexed by name and by code.
            const string sql = @"
IF COL_LENGTH(N'dbo.Bravatix_Products', N'MinimumStock') IS NULL
    ALTER TABLE [dbo].[Bravatix_Products] ADD [MinimumStock] [decimal](18,4) NULL;

IF COL_LENGTH(N'dbo.Bravatix_Products', N'MaximumStock') IS NULL
    ALTER TABLE [dbo].[Bravatix_Products] ADD [MaximumStock] [decimal](18,4) NULL;

IF COL_LENGTH(N'dbo.Bravatix_Products', N'ReorderPoint') IS NULL
    ALTER TABLE [dbo].[Bravatix_Products] ADD [ReorderPoint] [decimal](18,4) NULL;

IF COL_LENGTH(N'dbo.Bravatix_Products', N'AverageCost') IS NULL
    ALTER TABLE [dbo].[Bravatix_Products] ADD [AverageCost] [decimal](18,4) NULL;

IF COL_LENGTH(N'dbo.Bravatix_Products', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_Products] ADD [CompanyId] INT NULL;

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Bravatix_Products_Name' AND object_id = OBJECT_ID('dbo.Bravatix_Products'))
    CREATE INDEX [IX_Bravatix_Products_Name] ON [dbo].[Bravatix_Products]([Name]) WHERE [Status] = 1;

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Bravatix_Products_Code' AND object_id = OBJECT_ID('dbo.Bravatix_Products'))
    CREATE INDEX [IX_Bravatix_Products_Code] ON [dbo].[Bravatix_Products]([Code]) WHERE [Status] = 1;
";
            // ExecuteNonQuery needs conn to be open already; this overload neither opens nor
            // closes it.
            using (var cmd = new SqlCommand(sql, conn)) { cmd.CommandType = CommandType.Text; cmd.ExecuteNonQuery(); }
        }

        /// <summary>
        /// Opens a connection from the string and runs the open-connection overload. The using
        /// block disposes the connection even if the batch throws.
        /// </summary>
        public static void EnsurePOSFavorites(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString)) { conn.Open(); EnsurePOSFavorites(conn); }
        }
        /// <summary>
        /// Creates the favourites table only when it is absent. An existing table is not altered,
        /// so column changes made here do not reach databases that already have it.
        /// </summary>
        internal static void EnsurePOSFavorites(SqlConnection conn)
        {
            // The unique constraint on (SlotIndex, CompanyId) lets each company map a slot to one
            // product only. Inserting a second row for the same slot and company fails, so writers
            // must update or delete the existing row instead.
            const string sql = @"
IF OBJECT_ID(N'dbo.Bravatix_POSFavorites', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_POSFavorites] (
        [ID]        INT IDENTITY(1,1) NOT NULL,
        [SlotIndex] INT NOT NULL,
        [ProductId] INT NOT NULL,
        [CompanyId] INT NOT NULL,
        CONSTRAINT [PK_Bravatix_POSFavorites] PRIMARY KEY CLUSTERED ([ID]),
        CONSTRAINT [UQ_Bravatix_POSFavorites_Slot] UNIQUE ([SlotIndex], [CompanyId])
    );
END
";
            using (var cmd = new SqlCommand(sql, conn)) { cmd.CommandType = CommandType.Text; cmd.ExecuteNonQuery(); }
        }

        public static void EnsureReportPermissions(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString)) { conn.Open(); EnsureReportPermissions(conn); }
        }
        internal static void EnsureReportPermissions(SqlConnection conn)
        {
            // The table variable is the one list both INSERTs read, so adding a key there both
            // registers and grants it. The first INSERT adds only keys not yet present. The second
            // pairs roles named Admin with those keys and skips pairs already linked, so reruns
            // insert nothing. If no Admin role exists, the permissions are still added but nothing
            // is granted.
            const string sql = @"
DECLARE @perms TABLE (PermKey NVARCHAR(80), Description NVARCHAR(256));
INSERT INTO @perms VALUES
  (N'Reports.Select', N'Raporlar - Görüntüleme'),
  (N'Reports.Insert', N'Raporlar - Yeni kayıt'),
  (N'Reports.Update', N'Raporlar - Düzenleme'),
  (N'Reports.Delete', N'Raporlar - Silme');

INSERT INTO [dbo].[Bravatix_Permissions]([PermKey],[Description])
SELECT p.PermKey, p.Description FROM @perms p
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_Permissions] WHERE [PermKey] = p.PermKey);

INSERT INTO [dbo].[Bravatix_RolePermissions]([RoleID],[PermissionID])
SELECT r.ID, p.ID
FROM [dbo].[Bravatix_Roles] r
CROSS JOIN [dbo].[Bravatix_Permissions] p
WHERE r.Name = N'Admin'
  AND p.PermKey IN (SELECT PermKey FROM @perms)
  AND NOT EXISTS (
    SELECT 1 FROM [dbo].[Bravatix_RolePermissions] rp
    WHERE rp.RoleID = r.ID AND rp.PermissionID = p.ID
  );
";
            using (var cmd = new SqlCommand(sql, conn)) { cmd.CommandType = CommandType.Text; cmd.ExecuteNonQuery(); }
        }

        public static void EnsureReportDefinitions(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString)) { conn.Open(); EnsureReportDefinitions(conn); }
        }
        /// <summary>
        /// Creates the definition table, upserts the built-in reports, then patches one stored
        /// filter; conn must be open.
        /// </summary>
        internal static void EnsureReportDefinitions(SqlConnection conn)
        {
            // The MenuKey index is created inside the same BEGIN block, so it is made only
            // together with the table; an existing table that lacks it does not get it here. On
            // insert, IsActive defaults to 1, SortOrder to 0, and CreatedDate is stamped by the
            // server.
            const string createSql = @"
IF OBJECT_ID('dbo.Bravatix_ReportDefinitions','U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ReportDefinitions](
        [ID]              INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ReportDefinitions] PRIMARY KEY,
        [Name]            NVARCHAR(200) NOT NULL,
        [Description]     NVARCHAR(500) NULL,
        [Category]        NVARCHAR(100) NULL,
        [SqlQuery]        NVARCHAR(MAX) NOT NULL,
        [FiltersJson]     NVARCHAR(MAX) NULL,
        [ColumnsJson]     NVARCHAR(MAX) NULL,
        [ReportLayoutXml] VARBINARY(MAX) NULL,
        [IsActive]        BIT NOT NULL DEFAULT(1),
        [SortOrder]       INT NOT NULL DEFAULT(0),
        [MenuKey]         NVARCHAR(100) NULL,
        [DataScopeMode]   NVARCHAR(50) NULL,
        [PostProcessType] NVARCHAR(50) NULL,
        [CreatedDate]     DATETIME NOT NULL DEFAULT(GETDATE()),
        [ModifiedDate]    DATETIME NULL
    );
    CREATE NONCLUSTERED INDEX [IX_ReportDefinitions_MenuKey] ON [dbo].[Bravatix_ReportDefinitions]([MenuKey]);
END
";
            using (var cmd = new SqlCommand(createSql, conn)) { cmd.ExecuteNonQuery(); }

            SeedKdvReport(conn);
            SeedStokDurumReport(conn);
            SeedSatisAnaliziReport(conn);
            SeedBakiyeYaslandirmaReport(conn);
            SeedCariEkstreReport(conn);

            // Runs after the seeds, so it sees the CariEkstre row as they left it. It only touches
            // rows whose filters still contain ia.InvoiceDate, so once no such text remains, later
            // runs change nothing.
            FixCariEkstreDateAlias(conn);
        }

        /// <summary>
        /// Var olan Cari Ekstre kaydını yama: FiltersJson'daki "ia.InvoiceDate" koşulunu
        /// "i.InvoiceDate" olarak düzeltir.
        /// Idempotent: yalnız ia.InvoiceDate kalıntısı varsa düzeltir.
        /// </summary>
        private static void FixCariEkstreDateAlias(SqlConnection conn)
        {
            // REPLACE rewrites every occurrence in the text. The LIKE guard keeps ModifiedDate
            // from being restamped when there is nothing to change.
            const string sql = @"
UPDATE [dbo].[Bravatix_ReportDefinitions]
SET [FiltersJson] = REPLACE([FiltersJson], 'ia.InvoiceDate', 'i.InvoiceDate'),
    [ModifiedDate] = GETDATE()
WHERE [MenuKey] = 'CariEkstre'
  AND [FiltersJson] LIKE '%ia.InvoiceDate%'";
            using (var cmd = new SqlCommand(sql, conn)) { cmd.ExecuteNonQuery(); }
        }

        /// <summary>
        /// Upserts one report definition keyed by menuKey. A new key inserts an active row; an
        /// existing key has its query, JSON and metadata overwritten with the values passed here.
        /// </summary>
        private static void SeedReportDefinition(SqlConnection conn,
            string menuKey, string name, string description, string category,
            string sqlQuery, string filtersJson, string columnsJson,
            string dataScopeMode, string postProcessType, int sortOrder)
        {
            // The UPDATE branch sets neither IsActive nor ReportLayoutXml, so a report switched
            // off or given a layout keeps that state across reruns. Query, filters and columns, by
            // contrast, are replaced by the seeded text every time. CreatedDate is set only on
            // insert and ModifiedDate only on update.
            const string sql = @"
IF NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_ReportDefinitions] WHERE [MenuKey] = @MenuKey)
    INSERT INTO [dbo].[Bravatix_ReportDefinitions]
        ([Name],[Description],[Category],[SqlQuery],[FiltersJson],[ColumnsJson],[IsActive],[SortOrder],[MenuKey],[DataScopeMode],[PostProcessType])
    VALUES
        (@Name,@Description,@Category,@SqlQuery,@FiltersJson,@ColumnsJson,1,@SortOrder,@MenuKey,@DataScopeMode,@PostProcessType)
ELSE
    UPDATE [dbo].[Bravatix_ReportDefinitions]
    SET [Name]=@Name, [Description]=@Description, [Category]=@Category,
        [SqlQuery]=@SqlQuery, [FiltersJson]=@FiltersJson, [ColumnsJson]=@ColumnsJson,
        [DataScopeMode]=@DataScopeMode, [PostProcessType]=@PostProcessType,
        [SortOrder]=@SortOrder, [ModifiedDate]=GETDATE()
    WHERE [MenuKey]=@MenuKey;
";
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddWithValue("@MenuKey", menuKey);
                cmd.Parameters.AddWithValue("@Name", name);
                // Null optional arguments are sent as DBNull.Value so the column is stored as SQL
                // NULL; a parameter whose value is a bare null counts as not supplied.
                cmd.Parameters.AddWithValue("@Description", (object)description ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Category", (object)category ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@SqlQuery", sqlQuery);
                cmd.Parameters.AddWithValue("@FiltersJson", (object)filtersJson ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@ColumnsJson", (object)columnsJson ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@SortOrder", sortOrder);
                cmd.Parameters.AddWithValue("@DataScopeMode", (object)dataScopeMode ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@PostProcessType", (object)postProcessType ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Seeds the VAT summary per VAT rate, counting only lines of item type 1 or 2. Example at
        /// rate 20: a type 1 line of 10 × 5 gives SalesBase 50 and SalesVAT 10. A type 12 line of 2
        /// × 5 gives PurchaseBase −10 and PurchaseVAT −2. NetVAT is then 10 − (−2) = 12.
        /// </summary>
        private static void SeedKdvReport(SqlConnection conn)
        {
            // PurchaseBase/Vat: tip 11 eklenir, tip 12 düşülür. SalesBase/Vat: tip 1 eklenir, tip 2 düşülür.
            string sqlQuery = @"
SELECT d.VatRate,
       SUM(CASE WHEN i.InvoiceType IN (11) THEN d.Quantity * d.UnitPrice ELSE 0 END)
       - SUM(CASE WHEN i.InvoiceType IN (12) THEN d.Quantity * d.UnitPrice ELSE 0 END) AS PurchaseBase,
       SUM(CASE WHEN i.InvoiceType IN (11) THEN d.Quantity * d.UnitPrice * d.VatRate / 100.0 ELSE 0 END)
       - SUM(CASE WHEN i.InvoiceType IN (12) THEN d.Quantity * d.UnitPrice * d.VatRate / 100.0 ELSE 0 END) AS PurchaseVAT,
       SUM(CASE WHEN i.InvoiceType IN (1) THEN d.Quantity * d.UnitPrice ELSE 0 END)
       - SUM(CASE WHEN i.InvoiceType IN (2) THEN d.Quantity * d.UnitPrice ELSE 0 END) AS SalesBase,
       SUM(CASE WHEN i.InvoiceType IN (1) THEN d.Quantity * d.UnitPrice * d.VatRate / 100.0 ELSE 0 END)
       - SUM(CASE WHEN i.InvoiceType IN (2) THEN d.Quantity * d.UnitPrice * d.VatRate / 100.0 ELSE 0 END) AS SalesVAT,
       SUM(CASE WHEN i.InvoiceType IN (1) THEN d.Quantity * d.UnitPrice * d.VatRate / 100.0 ELSE 0 END)
       - SUM(CASE WHEN i.InvoiceType IN (2) THEN d.Quantity * d.UnitPrice * d.VatRate / 100.0 ELSE 0 END)
       - (SUM(CASE WHEN i.InvoiceType IN (11) THEN d.Quantity * d.UnitPrice * d.VatRate / 100.0 ELSE 0 END)
          - SUM(CASE WHEN i.InvoiceType IN (12) THEN d.Quantity * d.UnitPrice * d.VatRate / 100.0 ELSE 0 END)) AS NetVAT
FROM Bravatix_InvoiceDetails d
INNER JOIN Bravatix_Invoices i ON d.InvoiceId = i.ID
WHERE d.ItemType IN (1,2) AND 1=1";

            // Each SqlCondition starts with AND and uses the query's alias i, so renaming that
            // alias breaks the filters. EndDate is compared with the day after the chosen date, so
            // invoices at any time on the end date are still included.
            string filtersJson = @"[
{""Key"":""StartDate"",""Label"":""Report.StartDate"",""Type"":""DateEdit"",""DataType"":""datetime"",""Required"":false,""DefaultValue"":""YearStart"",""SqlCondition"":""AND i.InvoiceDate >= @StartDate""},
{""Key"":""EndDate"",""Label"":""Report.EndDate"",""Type"":""DateEdit"",""DataType"":""datetime"",""Required"":false,""DefaultValue"":""Today"",""SqlCondition"":""AND i.InvoiceDate < DATEADD(DAY, 1, @EndDate)""},
{""Key"":""WarehouseId"",""Label"":""Report.Warehouse"",""Type"":""SearchLookup"",""DataType"":""int"",""Required"":false,""SqlCondition"":""AND i.WarehouseId = @WarehouseId"",""LookupSource"":{""Sql"":""SELECT ID, Name FROM Bravatix_Warehouses WHERE IsActive=1 ORDER BY Name"",""DisplayMember"":""Name"",""ValueMember"":""ID"",""DataScopeFilter"":""Warehouse""}}
]";

            // Field names must match the query's column aliases. NetVAT is coloured by its own
            // sign: Firebrick when positive, SeaGreen when negative.
            string columnsJson = @"[
{""Field"":""VatRate"",""Caption"":""Report.VatReport.VatRate"",""FormatType"":""Numeric"",""FormatString"":""N0"",""Width"":90,""Alignment"":""Near""},
{""Field"":""PurchaseBase"",""Caption"":""Report.VatReport.PurchaseBase"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":130,""Alignment"":""Far"",""SummaryType"":""Sum"",""SummaryFormat"":""{0:N2}""},
{""Field"":""PurchaseVAT"",""Caption"":""Report.VatReport.PurchaseVAT"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":130,""Alignment"":""Far"",""SummaryType"":""Sum"",""SummaryFormat"":""{0:N2}""},
{""Field"":""SalesBase"",""Caption"":""Report.VatReport.SalesBase"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":130,""Alignment"":""Far"",""SummaryType"":""Sum"",""SummaryFormat"":""{0:N2}""},
{""Field"":""SalesVAT"",""Caption"":""Report.VatReport.SalesVAT"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":130,""Alignment"":""Far"",""SummaryType"":""Sum"",""SummaryFormat"":""{0:N2}""},
{""Field"":""NetVAT"",""Caption"":""Report.VatReport.NetVAT"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":130,""Alignment"":""Far"",""SummaryType"":""Sum"",""SummaryFormat"":""{0:N2}"",""ColorRule"":{""SourceField"":""NetVAT"",""Positive"":{""ForeColor"":""Firebrick"",""Bold"":true},""Negative"":{""ForeColor"":""SeaGreen"",""Bold"":true}}}
]";

            // GROUP BY and ORDER BY are appended here, so the stored SqlQuery ends with them. The
            // report uses the Warehouse data scope and sort order 5.
            SeedReportDefinition(conn, "KdvRaporu", "KDV Raporu", null, "Finans",
                sqlQuery + "\nGROUP BY d.VatRate\nORDER BY d.VatRate",
                filtersJson, columnsJson, "Warehouse", null, 5);
        }

        private static void SeedStokDurumReport(SqlConnection conn)
        {
            // Invoice types 11 and 2 add quantity; types 1 and 12 subtract it. Slip types 2 and 4
            // add and types 1 and 3 subtract. Type 5 subtracts at the source warehouse while the
            // second SlipStock branch adds the same quantity at TargetWarehouseId. So moving 10
            // units from A to B yields A −10 and B +10; with no target, only the −10 remains. A
            // NULL @CompanyId includes every company. The CROSS JOIN lists every active product in
            // every active warehouse, showing missing stock as 0. StockValue is stock ×
            // AverageCost, e.g. 12 × 3.5 = 42.
            string sqlQuery = @"
;WITH InvoiceStock AS (
    SELECT d.ProductId, i.WarehouseId,
           SUM(CASE WHEN i.InvoiceType IN (11,2) THEN d.Quantity
                    WHEN i.InvoiceType IN (1,12) THEN -d.Quantity ELSE 0 END) AS Qty
    FROM Bravatix_InvoiceDetails d
    INNER JOIN Bravatix_Invoices i ON d.InvoiceId = i.ID
    WHERE d.ProductId IS NOT NULL AND i.WarehouseId IS NOT NULL
          AND (@CompanyId IS NULL OR i.CompanyId = @CompanyId)
    GROUP BY d.ProductId, i.WarehouseId
),
SlipStock AS (
    SELECT l.ProductId, v.WarehouseId,
           SUM(CASE WHEN v.SlipType IN (2,4) THEN l.Quantity
                    WHEN v.SlipType IN (1,3) THEN -l.Quantity
                    WHEN v.SlipType = 5 THEN -l.Quantity ELSE 0 END) AS Qty
    FROM Bravatix_StockVoucherLines l
    INNER JOIN Bravatix_StockVouchers v ON l.VoucherId = v.ID
    WHERE (@CompanyId IS NULL OR v.CompanyId = @CompanyId)
    GROUP BY l.ProductId, v.WarehouseId
    UNION ALL
    SELECT l.ProductId, v.TargetWarehouseId AS WarehouseId, SUM(l.Quantity) AS Qty
    FROM Bravatix_StockVoucherLines l
    INNER JOIN Bravatix_StockVouchers v ON l.VoucherId = v.ID
    WHERE v.SlipType = 5 AND v.TargetWarehouseId IS NOT NULL
          AND (@CompanyId IS NULL OR v.CompanyId = @CompanyId)
    GROUP BY l.ProductId, v.TargetWarehouseId
),
AllStock AS (
    SELECT ProductId, WarehouseId, SUM(Qty) AS TotalStock
    FROM (SELECT ProductId, WarehouseId, Qty FROM InvoiceStock UNION ALL SELECT ProductId, WarehouseId, Qty FROM SlipStock) x
    GROUP BY ProductId, WarehouseId
)
SELECT p.Code AS ProductCode, p.Name AS ProductName, w.Name AS WarehouseName,
       ISNULL(s.TotalStock, 0) AS CurrentStock,
       ISNULL(p.MinimumStock, 0) AS MinStock,
       ISNULL(p.AverageCost, 0) AS AverageCost,
       ISNULL(s.TotalStock, 0) * ISNULL(p.AverageCost, 0) AS StockValue
FROM Bravatix_Products p
CROSS JOIN Bravatix_Warehouses w
LEFT JOIN AllStock s ON s.ProductId = p.ID AND s.WarehouseId = w.ID
WHERE p.Status = 1 AND w.IsActive = 1 AND 1=1";

            // The category filter uses EXISTS, so a product in several categories still gives one
            // row per warehouse. OnlyInStock defaults to true; when applied it drops the zero rows
            // the CROSS JOIN produces but keeps negative stock.
            string filtersJson = @"[
{""Key"":""WarehouseId"",""Label"":""Report.Warehouse"",""Type"":""SearchLookup"",""DataType"":""int"",""Required"":false,""SqlCondition"":""AND w.ID = @WarehouseId"",""LookupSource"":{""Sql"":""SELECT ID, Name FROM Bravatix_Warehouses WHERE IsActive=1 ORDER BY Name"",""DisplayMember"":""Name"",""ValueMember"":""ID"",""DataScopeFilter"":""Warehouse""}},
{""Key"":""CategoryId"",""Label"":""Report.Category"",""Type"":""SearchLookup"",""DataType"":""int"",""Required"":false,""SqlCondition"":""AND EXISTS (SELECT 1 FROM Bravatix_ProductCategories pc WHERE pc.ProductId = p.ID AND pc.CategoryId = @CategoryId)"",""LookupSource"":{""Sql"":""SELECT ID, Name FROM Bravatix_Categories WHERE Status=1 ORDER BY Name"",""DisplayMember"":""Name"",""ValueMember"":""ID""}},
{""Key"":""OnlyInStock"",""Label"":""Report.OnlyInStock"",""Type"":""CheckEdit"",""DataType"":""bool"",""Required"":false,""DefaultValue"":""true"",""SqlCondition"":""AND ISNULL(s.TotalStock, 0) <> 0"",""ApplyWhenTrue"":true}
]";

            string columnsJson = @"[
{""Field"":""ProductCode"",""Caption"":""Report.StockStatus.ProductCode"",""Width"":100},
{""Field"":""ProductName"",""Caption"":""Report.StockStatus.ProductName"",""Width"":250},
{""Field"":""WarehouseName"",""Caption"":""Report.StockStatus.WarehouseName"",""Width"":130},
{""Field"":""CurrentStock"",""Caption"":""Report.StockStatus.CurrentStock"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":110,""Alignment"":""Far""},
{""Field"":""MinStock"",""Caption"":""Report.StockStatus.MinStock"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":100,""Alignment"":""Far""},
{""Field"":""AverageCost"",""Caption"":""Report.StockStatus.AverageCost"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":110,""Alignment"":""Far""},
{""Field"":""StockValue"",""Caption"":""Report.StockStatus.StockValue"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":130,""Alignment"":""Far"",""SummaryType"":""Sum"",""SummaryFormat"":""{0:N2}""}
]";

            SeedReportDefinition(conn, "StokDurum", "Stok Durum Raporu", null, "Stok",
                sqlQuery + "\nORDER BY p.Name, w.Name", filtersJson, columnsJson, "Warehouse", null, 3);
        }

        /// <summary>
        /// Seeds the sales analysis. Only invoice type 1 is counted, so returns are not subtracted,
        /// and the grouping is chosen at run time.
        /// </summary>
        private static void SeedSatisAnaliziReport(SqlConnection conn)
        {
            // The {GROUP_SELECT}, {GROUP_BY} and {GROUP_ORDER} placeholders leave this text
            // invalid SQL until the GroupBy replacements are substituted. COUNT(DISTINCT i.ID)
            // counts an invoice once however many lines it has. Dividing by 100.0 avoids integer
            // division: a line of 10 × 5 at rate 20 gives TotalAmount 50, VatAmount 10 and
            // GrandTotal 60.
            string sqlQuery = @"
SELECT {GROUP_SELECT},
       COUNT(DISTINCT i.ID) AS InvoiceCount,
       SUM(d.Quantity) AS TotalQuantity,
       SUM(d.Quantity * d.UnitPrice) AS TotalAmount,
       SUM(d.Quantity * d.UnitPrice * d.VatRate / 100.0) AS VatAmount,
       SUM(d.Quantity * d.UnitPrice * (1 + d.VatRate / 100.0)) AS GrandTotal
FROM Bravatix_InvoiceDetails d
INNER JOIN Bravatix_Invoices i ON d.InvoiceId = i.ID
LEFT JOIN Bravatix_Firms f ON i.FirmId = f.ID
LEFT JOIN Bravatix_Products p ON d.ProductId = p.ID
LEFT JOIN Bravatix_Services sv ON d.ServiceId = sv.ID
WHERE i.InvoiceType IN (1) AND d.ItemType IN (1,2) AND 1=1
GROUP BY {GROUP_BY}
ORDER BY {GROUP_ORDER}";

            // GroupBy's ComboItems and TemplateReplacements match by position, and the default 0
            // selects the first. Index 0 groups by year and zero-padded month (month 3 becomes
            // '03'). Index 1 groups by firm code and definition; index 2 by product code and
            // product or service name. Both of the last two order by grand total, descending.
            string filtersJson = @"[
{""Key"":""StartDate"",""Label"":""Report.StartDate"",""Type"":""DateEdit"",""DataType"":""datetime"",""Required"":false,""DefaultValue"":""YearStart"",""SqlCondition"":""AND i.InvoiceDate >= @StartDate""},
{""Key"":""EndDate"",""Label"":""Report.EndDate"",""Type"":""DateEdit"",""DataType"":""datetime"",""Required"":false,""DefaultValue"":""Today"",""SqlCondition"":""AND i.InvoiceDate < DATEADD(DAY, 1, @EndDate)""},
{""Key"":""GroupBy"",""Label"":""Report.GroupBy"",""Type"":""ComboBox"",""DataType"":""int"",""Required"":false,""DefaultValue"":""0"",""ComboItems"":[""Report.GroupByPeriod"",""Report.GroupByCustomer"",""Report.GroupByProduct""],""TemplateReplacements"":[{""{GROUP_SELECT}"":""YEAR(i.InvoiceDate) AS GroupKey1, RIGHT('0'+CAST(MONTH(i.InvoiceDate) AS VARCHAR),2) AS GroupKey2"",""{GROUP_BY}"":""YEAR(i.InvoiceDate), MONTH(i.InvoiceDate)"",""{GROUP_ORDER}"":""YEAR(i.InvoiceDate), MONTH(i.InvoiceDate)""},{""{GROUP_SELECT}"":""f.Code AS GroupKey1, f.Definition AS GroupKey2"",""{GROUP_BY}"":""f.Code, f.Definition"",""{GROUP_ORDER}"":""SUM(d.Quantity * d.UnitPrice * (1 + d.VatRate / 100.0)) DESC""},{""{GROUP_SELECT}"":""ISNULL(p.Code,N'') AS GroupKey1, ISNULL(p.Name, sv.Name) AS GroupKey2"",""{GROUP_BY}"":""ISNULL(p.Code,N''), ISNULL(p.Name, sv.Name)"",""{GROUP_ORDER}"":""SUM(d.Quantity * d.UnitPrice * (1 + d.VatRate / 100.0)) DESC""}]},
{""Key"":""WarehouseId"",""Label"":""Report.Warehouse"",""Type"":""SearchLookup"",""DataType"":""int"",""Required"":false,""SqlCondition"":""AND i.WarehouseId = @WarehouseId"",""LookupSource"":{""Sql"":""SELECT ID, Name FROM Bravatix_Warehouses WHERE IsActive=1 ORDER BY Name"",""DisplayMember"":""Name"",""ValueMember"":""ID"",""DataScopeFilter"":""Warehouse""}}
]";

            string columnsJson = @"[
{""Field"":""GroupKey1"",""Caption"":""Report.SalesAnalysis.Year"",""Width"":100},
{""Field"":""GroupKey2"",""Caption"":""Report.SalesAnalysis.Month"",""Width"":250},
{""Field"":""InvoiceCount"",""Caption"":""Report.SalesAnalysis.InvoiceCount"",""FormatType"":""Numeric"",""FormatString"":""N0"",""Width"":90,""Alignment"":""Far""},
{""Field"":""TotalQuantity"",""Caption"":""Report.SalesAnalysis.TotalQuantity"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":110,""Alignment"":""Far""},
{""Field"":""TotalAmount"",""Caption"":""Report.SalesAnalysis.TotalAmount"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":130,""Alignment"":""Far"",""SummaryType"":""Sum"",""SummaryFormat"":""{0:N2}""},
{""Field"":""VatAmount"",""Caption"":""Report.SalesAnalysis.VatAmount"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":130,""Alignment"":""Far"",""SummaryType"":""Sum"",""SummaryFormat"":""{0:N2}""},
{""Field"":""GrandTotal"",""Caption"":""Report.SalesAnalysis.GrandTotal"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":130,""Alignment"":""Far"",""SummaryType"":""Sum"",""SummaryFormat"":""{0:N2}""}
]";

            SeedReportDefinition(conn, "SatisAnalizi", "Satış Analizi Raporu", null, "Satis",
                sqlQuery, filtersJson, columnsJson, "Warehouse", null, 4);
        }
    }
}
