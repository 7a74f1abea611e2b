-- SuiteDbContext'in eşlediği, CompanySchema.EnsureAll'un oluşturmadığı tablo ve kolonlar.
-- EnsureAll'dan sonra çalışır: her adım korumalıdır.
IF OBJECT_ID(N'[dbo].[Bravatix_WarehouseLocations]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_WarehouseLocations](
        [ID]           [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_WarehouseLocations] PRIMARY KEY,
        [CompanyId]    [int] NULL,
        [WarehouseId]  [int] NOT NULL,
        [ParentId]     [int] NULL,
        [LocationType] [int] NOT NULL,
        [Code]         [nvarchar](100) NULL,
        [FullPath]     [nvarchar](500) NULL,
        [Name]         [nvarchar](200) NULL,
        [SortOrder]    [int] NOT NULL CONSTRAINT [DF_Bravatix_WarehouseLocations_SortOrder] DEFAULT(0),
        [Capacity]     [int] NULL,
        [IsActive]     [bit] NOT NULL CONSTRAINT [DF_Bravatix_WarehouseLocations_IsActive] DEFAULT(1),
        [CreatedDate]  [datetime] NULL,
        [CreatedBy]    [nvarchar](100) NULL,
        [ModifiedDate] [datetime] NULL,
        [ModifiedBy]   [nvarchar](100) NULL,
        [IsDeleted]    [bit] NOT NULL CONSTRAINT [DF_Bravatix_WarehouseLocations_IsDeleted] DEFAULT(0),
        CONSTRAINT [FK_WarehouseLocations_Warehouse] FOREIGN KEY ([WarehouseId]) REFERENCES [dbo].[Bravatix_Warehouses]([ID]),
        CONSTRAINT [FK_WarehouseLocations_Parent] FOREIGN KEY ([ParentId]) REFERENCES [dbo].[Bravatix_WarehouseLocations]([ID])
    );
    CREATE INDEX [IX_WarehouseLocations_Warehouse] ON [dbo].[Bravatix_WarehouseLocations]([WarehouseId], [ParentId]);
END
GO
IF OBJECT_ID(N'[dbo].[Bravatix_ProductWarehouseLocations]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ProductWarehouseLocations](
        [ID]                  [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ProductWarehouseLocations] PRIMARY KEY,
        [ProductId]           [int] NOT NULL,
        [VariantId]           [int] NULL,
        [WarehouseLocationId] [int] NOT NULL,
        [DefaultQuantity]     [decimal](18,2) NULL,
        [IsPrimaryLocation]   [bit] NOT NULL CONSTRAINT [DF_Bravatix_ProductWarehouseLocations_IsPrimary] DEFAULT(0),
        [CreatedDate]         [datetime] NULL,
        [CreatedBy]           [nvarchar](100) NULL,
        CONSTRAINT [FK_ProductWarehouseLocations_Product] FOREIGN KEY ([ProductId]) REFERENCES [dbo].[Bravatix_Products]([ID]),
        CONSTRAINT [FK_ProductWarehouseLocations_Location] FOREIGN KEY ([WarehouseLocationId]) REFERENCES [dbo].[Bravatix_WarehouseLocations]([ID])
    );
    CREATE INDEX [IX_ProductWarehouseLocations_Product] ON [dbo].[Bravatix_ProductWarehouseLocations]([ProductId], [VariantId]);
END
GO
IF COL_LENGTH('dbo.Bravatix_InvoiceDetails', 'VariantId') IS NULL
    ALTER TABLE [dbo].[Bravatix_InvoiceDetails] ADD [VariantId] [int] NULL;
IF COL_LENGTH('dbo.Bravatix_QuoteDetails', 'VariantId') IS NULL
    ALTER TABLE [dbo].[Bravatix_QuoteDetails] ADD [VariantId] [int] NULL;
IF COL_LENGTH('dbo.Bravatix_OrderDetails', 'VariantId') IS NULL
    ALTER TABLE [dbo].[Bravatix_OrderDetails] ADD [VariantId] [int] NULL;
IF COL_LENGTH('dbo.Bravatix_WaybillDetails', 'VariantId') IS NULL
    ALTER TABLE [dbo].[Bravatix_WaybillDetails] ADD [VariantId] [int] NULL;
IF COL_LENGTH('dbo.Bravatix_StockCountLines', 'VariantId') IS NULL
    ALTER TABLE [dbo].[Bravatix_StockCountLines] ADD [VariantId] [int] NULL;
IF COL_LENGTH('dbo.Bravatix_StockVoucherLines', 'VariantId') IS NULL
    ALTER TABLE [dbo].[Bravatix_StockVoucherLines] ADD [VariantId] [int] NULL;
IF COL_LENGTH('dbo.Bravatix_StockVoucherLines', 'WarehouseLocationId') IS NULL
    ALTER TABLE [dbo].[Bravatix_StockVoucherLines] ADD [WarehouseLocationId] [int] NULL;
IF COL_LENGTH('dbo.Bravatix_StockVoucherLines', 'TargetWarehouseLocationId') IS NULL
    ALTER TABLE [dbo].[Bravatix_StockVoucherLines] ADD [TargetWarehouseLocationId] [int] NULL;
