/*
 * Brings a company database up to the schema and seed data the application expects, using scripts
 * that can be run repeatedly because every table, column, index and row is created only when
 * missing. One method creates the role and permission tables, seeds the default roles and the
 * module permission keys, and links the 'admin' user to the Admin role. Another adds branches,
 * user-to-branch links and BranchId columns, and a third adds the audit log table and more
 * permission keys. The branch and audit scripts write into Bravatix_Permissions, Bravatix_Roles
 * and Bravatix_RolePermissions, so EnsureRolesAndPermissions must have run on the database first.
 * Each public overload that takes a connection string opens its own connection and passes it to
 * the SqlConnection overload of the same name.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace WelroRex.Helpers
{
    /// <summary>
    /// Hedef firma veritabanına, uygulamanın çalışması için ihtiyaç duyulan
    /// yardımcı tabloları (Bravatix_Roles, Bravatix_Permissions, Bravatix_RolePermissions,
    /// Bravatix_UserRoles) eksikse oluşturur. İdempotent (IF NOT EXISTS) yazılmıştır.
    /// </summary>
    internal static partial class CompanySchema
    {
        /// <summary>Bravatix_Roles / Bravatix_Permissions / Bravatix_RolePermissions / Bravatix_UserRoles eksikse oluştur.</summary>
        internal static void EnsureRolesAndPermissions(SqlConnection conn)
        {
            // The batch runs in a fixed order: create the four tables, add the Admin and Kullanıcı
            // system roles, clear old-format permissions, seed the module keys, grant them to
            // Admin, then link the 'admin' user. Bravatix_UserRoles has a foreign key to
            // Bravatix_Users, and the last insert reads that table, so Bravatix_Users must already
            // exist. The permission-clearing step is gated only on 'Invoices.Select' being absent.
            // On a new database both tables are empty and the delete does nothing. Otherwise every
            // grant, including grants to roles other than Admin, is removed, and only Admin's
            // grants are rebuilt further down.
            const string sql = @"
-- Rol tablosu
IF OBJECT_ID(N'[dbo].[Bravatix_Roles]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Roles](
        [ID]          [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Roles] PRIMARY KEY,
        [Name]        [nvarchar](64) NOT NULL,
        [Description] [nvarchar](256) NULL,
        [IsSystem]    [bit] NOT NULL CONSTRAINT [DF_Bravatix_Roles_IsSystem] DEFAULT(0),
        [CreateDate]  [datetime] NOT NULL CONSTRAINT [DF_Bravatix_Roles_CreateDate] DEFAULT(GETDATE())
    );
    CREATE UNIQUE INDEX [UX_Bravatix_Roles_Name] ON [dbo].[Bravatix_Roles]([Name]);
END

-- İzin tablosu (AppPermission enum değerleriyle eşleşir)
IF OBJECT_ID(N'[dbo].[Bravatix_Permissions]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Permissions](
        [ID]          [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Permissions] PRIMARY KEY,
        [PermKey]     [nvarchar](64) NOT NULL,
        [Description] [nvarchar](256) NULL
    );
    CREATE UNIQUE INDEX [UX_Bravatix_Permissions_PermKey] ON [dbo].[Bravatix_Permissions]([PermKey]);
END

-- Rol-İzin ilişkisi
IF OBJECT_ID(N'[dbo].[Bravatix_RolePermissions]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_RolePermissions](
        [RoleID]       [int] NOT NULL,
        [PermissionID] [int] NOT NULL,
        CONSTRAINT [PK_Bravatix_RolePermissions] PRIMARY KEY ([RoleID], [PermissionID]),
        CONSTRAINT [FK_RolePerms_Role] FOREIGN KEY ([RoleID]) REFERENCES [Bravatix_Roles]([ID]) ON DELETE CASCADE,
        CONSTRAINT [FK_RolePerms_Perm] FOREIGN KEY ([PermissionID]) REFERENCES [Bravatix_Permissions]([ID]) ON DELETE CASCADE
    );
END

-- Kullanıcı-Rol ilişkisi
IF OBJECT_ID(N'[dbo].[Bravatix_UserRoles]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_UserRoles](
        [UserID] [int] NOT NULL,
        [RoleID] [int] NOT NULL,
        CONSTRAINT [PK_Bravatix_UserRoles] PRIMARY KEY ([UserID], [RoleID]),
        CONSTRAINT [FK_UserRoles_User] FOREIGN KEY ([UserID]) REFERENCES [Bravatix_Users]([ID]) ON DELETE CASCADE,
        CONSTRAINT [FK_UserRoles_Role] FOREIGN KEY ([RoleID]) REFERENCES [Bravatix_Roles]([ID]) ON DELETE CASCADE
    );
END

-- Varsayılan roller (sistem rolleri)
IF NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_Roles] WHERE [Name] = N'Admin')
    INSERT INTO [dbo].[Bravatix_Roles]([Name],[Description],[IsSystem]) VALUES(N'Admin', N'Tüm yetkilere sahip yönetici', 1);

IF NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_Roles] WHERE [Name] = N'Kullanıcı')
    INSERT INTO [dbo].[Bravatix_Roles]([Name],[Description],[IsSystem]) VALUES(N'Kullanıcı', N'Temel kullanıcı', 1);

-- ─── Geçiş: eski düz format varsa sil (Module.Action formatına geç) ────────
-- Eğer 'Invoices.Select' yoksa eski formatdayız → temizle ve yeniden seed et
IF NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_Permissions] WHERE PermKey = N'Invoices.Select')
BEGIN
    DELETE FROM [dbo].[Bravatix_RolePermissions];
    DELETE FROM [dbo].[Bravatix_Permissions];
END

-- ─── İzinler: Module.Action formatı ─────────────────────────────────────────
-- Modüller ve aksiyonları (Select/Insert/Update/Delete/Print)
-- Ayarlar modülleri sadece Select alır (erişim izni)
DECLARE @perms TABLE (PermKey NVARCHAR(80), Description NVARCHAR(256));
INSERT INTO @perms VALUES
  -- Cari
  (N'Firms.Select',               N'Cari — Görüntüleme'),
  (N'Firms.Insert',               N'Cari — Yeni kayıt'),
  (N'Firms.Update',               N'Cari — Düzenleme'),
  (N'Firms.Delete',               N'Cari — Silme'),
  (N'Firms.Print',                N'Cari — Yazdırma'),
  -- Cari Hesaplar
  (N'CurrentAccounts.Select',     N'Cari Hesaplar — Görüntüleme'),
  (N'CurrentAccounts.Insert',     N'Cari Hesaplar — Yeni fiş'),
  (N'CurrentAccounts.Update',     N'Cari Hesaplar — Düzenleme'),
  (N'CurrentAccounts.Delete',     N'Cari Hesaplar — Silme'),
  (N'CurrentAccounts.Print',      N'Cari Hesaplar — Yazdırma'),
  -- Ürünler
  (N'Products.Select',            N'Ürün/Hizmet — Görüntüleme'),
  (N'Products.Insert',            N'Ürün/Hizmet — Yeni kayıt'),
  (N'Products.Update',            N'Ürün/Hizmet — Düzenleme'),
  (N'Products.Delete',            N'Ürün/Hizmet — Silme'),
  (N'Products.Print',             N'Ürün/Hizmet — Yazdırma / Fiyat listesi'),
  -- Manuel Teklif
  (N'ManualOffer.Select',         N'Manuel Teklif — Görüntüleme'),
  (N'ManualOffer.Insert',         N'Manuel Teklif — Yeni teklif'),
  (N'ManualOffer.Update',         N'Manuel Teklif — Düzenleme'),
  (N'ManualOffer.Delete',         N'Manuel Teklif — Silme'),
  (N'ManualOffer.Print',          N'Manuel Teklif — Yazdırma / PDF'),
  -- Teklifler
  (N'Quotes.Select',              N'Teklifler — Görüntüleme'),
  (N'Quotes.Insert',              N'Teklifler — Yeni teklif'),
  (N'Quotes.Update',              N'Teklifler — Düzenleme'),
  (N'Quotes.Delete',              N'Teklifler — Silme'),
  (N'Quotes.Print',               N'Teklifler — Yazdırma'),
  -- Siparişler
  (N'Orders.Select',              N'Siparişler — Görüntüleme'),
  (N'Orders.Insert',              N'Siparişler — Yeni sipariş'),
  (N'Orders.Update',              N'Siparişler — Düzenleme'),
  (N'Orders.Delete',              N'Siparişler — Silme'),
  (N'Orders.Print',               N'Siparişler — Yazdırma'),
  -- İrsaliyeler
  (N'Waybills.Select',            N'İrsaliyeler — Görüntüleme'),
  (N'Waybills.Insert',            N'İrsaliyeler — Yeni irsaliye'),
  (N'Waybills.Update',            N'İrsaliyeler — Düzenleme'),
  (N'Waybills.Delete',            N'İrsaliyeler — Silme'),
  (N'Waybills.Print',             N'İrsaliyeler — Yazdırma'),
  -- Faturalar
  (N'Invoices.Select',            N'Faturalar — Görüntüleme'),
  (N'Invoices.Insert',            N'Faturalar — Yeni fatura'),
  (N'Invoices.Update',            N'Faturalar — Düzenleme'),
  (N'Invoices.Delete',            N'Faturalar — Silme / İptal'),
  (N'Invoices.Print',             N'Faturalar — Yazdırma / PDF'),
  -- Çek/Senet
  (N'Cheques.Select',             N'Çek/Senet — Görüntüleme'),
  (N'Cheques.Insert',             N'Çek/Senet — Yeni kayıt'),
  (N'Cheques.Update',             N'Çek/Senet — Düzenleme'),
  (N'Cheques.Delete',             N'Çek/Senet — Silme'),
  (N'Cheques.Print',              N'Çek/Senet — Yazdırma'),
  -- Bankalar
  (N'Banks.Select',               N'Bankalar — Görüntüleme'),
  (N'Banks.Insert',               N'Bankalar — Yeni banka'),
  (N'Banks.Update',               N'Bankalar — Düzenleme'),
  (N'Banks.Delete',               N'Bankalar — Silme'),
  (N'Banks.Print',                N'Bankalar — Yazdırma'),
  -- Banka Fişleri
  (N'BankSlips.Select',           N'Banka Fişleri — Görüntüleme'),
  (N'BankSlips.Insert',           N'Banka Fişleri — Yeni fiş'),
  (N'BankSlips.Update',           N'Banka Fişleri — Düzenleme'),
  (N'BankSlips.Delete',           N'Banka Fişleri — Silme'),
  (N'BankSlips.Print',            N'Banka Fişleri — Yazdırma'),
  -- POS Kasası
  (N'POSCashier.Select',          N'POS Kasası — Ekrana erişim'),
  (N'POSCashier.Insert',          N'POS Kasası — Satış yapma'),
  (N'POSCashier.Update',          N'POS Kasası — Düzeltme'),
  (N'POSCashier.Delete',          N'POS Kasası — İptal/silme'),
  (N'POSCashier.Print',           N'POS Kasası — Fiş yazdırma'),
  -- Kasalar
  (N'Cash.Select',                N'Kasalar — Görüntüleme'),
  (N'Cash.Insert',                N'Kasalar — Yeni kasa'),
  (N'Cash.Update',                N'Kasalar — Düzenleme'),
  (N'Cash.Delete',                N'Kasalar — Silme'),
  (N'Cash.Print',                 N'Kasalar — Yazdırma'),
  -- Kasa Fişleri
  (N'KasaSlips.Select',           N'Kasa Fişleri — Görüntüleme'),
  (N'KasaSlips.Insert',           N'Kasa Fişleri — Yeni fiş'),
  (N'KasaSlips.Update',           N'Kasa Fişleri — Düzenleme'),
  (N'KasaSlips.Delete',           N'Kasa Fişleri — Silme'),
  (N'KasaSlips.Print',            N'Kasa Fişleri — Yazdırma'),
  -- Depolar
  (N'Warehouses.Select',          N'Depolar — Görüntüleme'),
  (N'Warehouses.Insert',          N'Depolar — Yeni depo'),
  (N'Warehouses.Update',          N'Depolar — Düzenleme'),
  (N'Warehouses.Delete',          N'Depolar — Silme'),
  (N'Warehouses.Print',           N'Depolar — Yazdırma'),
  -- Stok Sayımı
  (N'StockCounting.Select',       N'Stok Sayımı — Görüntüleme'),
  (N'StockCounting.Insert',       N'Stok Sayımı — Yeni sayım fişi'),
  (N'StockCounting.Update',       N'Stok Sayımı — Düzenleme'),
  (N'StockCounting.Delete',       N'Stok Sayımı — Silme'),
  (N'StockCounting.Print',        N'Stok Sayımı — Yazdırma'),
  -- Stok Fişleri
  (N'StockSlips.Select',          N'Stok Fişleri — Görüntüleme'),
  (N'StockSlips.Insert',          N'Stok Fişleri — Yeni fiş'),
  (N'StockSlips.Update',          N'Stok Fişleri — Düzenleme'),
  (N'StockSlips.Delete',          N'Stok Fişleri — Silme'),
  (N'StockSlips.Print',           N'Stok Fişleri — Yazdırma'),
  -- Cari Hesap Fişleri
  (N'CurrentAccountSlips.Select', N'Cari Hesap Fişleri — Görüntüleme'),
  (N'CurrentAccountSlips.Insert', N'Cari Hesap Fişleri — Yeni fiş'),
  (N'CurrentAccountSlips.Update', N'Cari Hesap Fişleri — Düzenleme'),
  (N'CurrentAccountSlips.Delete', N'Cari Hesap Fişleri — Silme'),
  (N'CurrentAccountSlips.Print',  N'Cari Hesap Fişleri — Yazdırma'),
  -- Virman
  (N'AccountTransfer.Select',     N'Virman — Görüntüleme'),
  (N'AccountTransfer.Insert',     N'Virman — Yeni virman'),
  (N'AccountTransfer.Delete',     N'Virman — Silme'),
  -- Raf Etiketleri
  (N'RetailLabels.Select',        N'Raf Etiketleri — Erişim'),
  (N'RetailLabels.Print',         N'Raf Etiketleri — Yazdırma'),
  -- Ayarlar (sadece erişim)
  (N'DatabaseSettings.Select',    N'Veritabanı Ayarları — Erişim'),
  (N'MailSettings.Select',        N'E-posta Ayarları — Erişim'),
  (N'WhatsAppSettings.Select',    N'WhatsApp Ayarları — Erişim'),
  (N'NumberatorSettings.Select',  N'Numaratör Ayarları — Erişim'),
  (N'CompanySwitch.Select',       N'Şirket Değiştirme — Erişim'),
  (N'FormWizard.Select',          N'Form Tasarımı — Erişim'),
  (N'UserManagement.Select',      N'Kullanıcı Yönetimi — Görüntüleme'),
  (N'UserManagement.Insert',      N'Kullanıcı Yönetimi — Kullanıcı ekleme'),
  (N'UserManagement.Update',      N'Kullanıcı Yönetimi — Rol/izin değiştirme'),
  (N'UserManagement.Delete',      N'Kullanıcı Yönetimi — Kullanıcı silme'),
  -- Birimler
  (N'Units.Select',               N'Birimler — Görüntüleme'),
  (N'Units.Insert',               N'Birimler — Yeni birim'),
  (N'Units.Update',               N'Birimler — Düzenleme'),
  (N'Units.Delete',               N'Birimler — Silme'),
  (N'Units.Print',                N'Birimler — Yazdırma'),
  -- Kategoriler
  (N'Categories.Select',          N'Kategoriler — Görüntüleme'),
  (N'Categories.Insert',          N'Kategoriler — Yeni kategori'),
  (N'Categories.Update',          N'Kategoriler — Düzenleme'),
  (N'Categories.Delete',          N'Kategoriler — Silme'),
  (N'Categories.Print',           N'Kategoriler — Yazdırma'),
  -- Depo Lokasyonları
  (N'WarehouseLocations.Select',  N'Depo Lokasyonları — Görüntüleme'),
  (N'WarehouseLocations.Insert',  N'Depo Lokasyonları — Yeni lokasyon'),
  (N'WarehouseLocations.Update',  N'Depo Lokasyonları — Düzenleme'),
  (N'WarehouseLocations.Delete',  N'Depo Lokasyonları — Silme'),
  (N'WarehouseLocations.Print',   N'Depo Lokasyonları — Yazdırma'),
  -- Emanet Takip
  (N'Emanet.Select',              N'Emanet Takip — Görüntüleme'),
  (N'Emanet.Insert',              N'Emanet Takip — Yeni emanet fişi'),
  (N'Emanet.Update',              N'Emanet Takip — Düzenleme'),
  (N'Emanet.Delete',              N'Emanet Takip — Silme'),
  (N'Emanet.Print',               N'Emanet Takip — Yazdırma'),
  -- Transfer Emirleri
  (N'TransferOrders.Select',      N'Transfer Emirleri — Görüntüleme'),
  (N'TransferOrders.Insert',      N'Transfer Emirleri — Yeni transfer emri'),
  (N'TransferOrders.Update',      N'Transfer Emirleri — Düzenleme'),
  (N'TransferOrders.Delete',      N'Transfer Emirleri — Silme'),
  (N'TransferOrders.Print',       N'Transfer Emirleri — Yazdırma'),
  -- Toplama Emirleri
  (N'PickingOrders.Select',       N'Toplama Emirleri — Görüntüleme'),
  (N'PickingOrders.Insert',       N'Toplama Emirleri — Yeni toplama emri'),
  (N'PickingOrders.Update',       N'Toplama Emirleri — Düzenleme'),
  (N'PickingOrders.Delete',       N'Toplama Emirleri — Silme'),
  (N'PickingOrders.Print',        N'Toplama Emirleri — Yazdırma'),
  -- Yerleştirme Emirleri
  (N'PutAwayOrders.Select',       N'Yerleştirme Emirleri — Görüntüleme'),
  (N'PutAwayOrders.Insert',       N'Yerleştirme Emirleri — Yeni yerleştirme emri'),
  (N'PutAwayOrders.Update',       N'Yerleştirme Emirleri — Düzenleme'),
  (N'PutAwayOrders.Delete',       N'Yerleştirme Emirleri — Silme'),
  (N'PutAwayOrders.Print',        N'Yerleştirme Emirleri — Yazdırma'),
  -- Temsilciler
  (N'Representatives.Select',     N'Temsilciler — Görüntüleme'),
  (N'Representatives.Insert',     N'Temsilciler — Yeni temsilci'),
  (N'Representatives.Update',     N'Temsilciler — Düzenleme'),
  (N'Representatives.Delete',     N'Temsilciler — Silme'),
  (N'Representatives.Print',      N'Temsilciler — Yazdırma'),
  -- Pazaryeri
  (N'Marketplace.Select',         N'Pazaryeri — Görüntüleme'),
  (N'Marketplace.Insert',         N'Pazaryeri — Yeni mağaza'),
  (N'Marketplace.Update',         N'Pazaryeri — Düzenleme'),
  (N'Marketplace.Delete',         N'Pazaryeri — Silme'),
  (N'Marketplace.Print',          N'Pazaryeri — Yazdırma'),
  -- Döviz Kurları
  (N'ExchangeRates.Select',       N'Döviz Kurları — Görüntüleme'),
  (N'ExchangeRates.Insert',       N'Döviz Kurları — Yeni kur'),
  (N'ExchangeRates.Update',       N'Döviz Kurları — Düzenleme'),
  (N'ExchangeRates.Delete',       N'Döviz Kurları — Silme'),
  (N'ExchangeRates.Print',        N'Döviz Kurları — Yazdırma'),
  -- Onay Mekanizması
  (N'ApprovalWorkflow.Select',    N'Onay Kuralları — Görüntüleme'),
  (N'ApprovalWorkflow.Insert',    N'Onay Kuralları — Ekleme'),
  (N'ApprovalWorkflow.Update',    N'Onay Kuralları — Düzenleme'),
  (N'ApprovalWorkflow.Delete',    N'Onay Kuralları — Silme');

INSERT INTO [dbo].[Bravatix_Permissions]([PermKey],[Description])
SELECT p.PermKey, p.Description FROM @perms p
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_Permissions] WHERE [PermKey] = p.PermKey);

-- Admin rolüne tüm izinleri ver
INSERT INTO [dbo].[Bravatix_RolePermissions]([RoleID],[PermissionID])
SELECT r.ID, p.ID
FROM [dbo].[Bravatix_Roles] r
CROSS JOIN [dbo].[Bravatix_Permissions] p
WHERE r.Name = N'Admin'
  AND NOT EXISTS (
    SELECT 1 FROM [dbo].[Bravatix_RolePermissions] rp
    WHERE rp.RoleID = r.ID AND rp.PermissionID = p.ID
  );

-- admin kullanıcısına Admin rolü ata
INSERT INTO [dbo].[Bravatix_UserRoles]([UserID],[RoleID])
SELECT u.ID, r.ID
FROM [dbo].[Bravatix_Users] u
CROSS JOIN [dbo].[Bravatix_Roles] r
WHERE u.Username = N'admin' AND r.Name = N'Admin'
  AND NOT EXISTS (
    SELECT 1 FROM [dbo].[Bravatix_UserRoles] ur
    WHERE ur.UserID = u.ID AND ur.RoleID = r.ID
  );
";
            // The command uses the caller's connection, which must already be open. The using
            // block disposes only the command, and the connection stays open for the caller. No
            // transaction is attached to the command. If a statement fails partway through, the
            // statements that already completed stay applied. Because every step checks before it
            // writes, running the method again picks up from where it stopped.
            using (var cmd = new SqlCommand(sql, conn))
            {
                // The script is sent as one text batch. This lets the DECLAREd table variable
                // @perms live across the IF blocks and the later INSERT ... SELECT. It would not
                // survive if the statements were split into separate commands.
                cmd.CommandType = CommandType.Text;
                // The affected-row count is ignored. The method's only outcome is success or a
                // SqlException. Seeding only adds permission keys that are missing and never
                // updates them, so changing a description in the script does not change an
                // existing row. A later run grants Admin every row in Bravatix_Permissions,
                // including keys that other methods seeded.
                cmd.ExecuteNonQuery();
            }
        }

        // ────────────────────────────────────────────────────────────────────
        // Şube tabloları — Bravatix_Branches, Bravatix_UserBranches + BranchId sütunları
        // ────────────────────────────────────────────────────────────────────

        /// <summary>
        /// Bravatix_Branches ve Bravatix_UserBranches tablolarını eksikse oluşturur.
        /// Var olan şirketlere şube + kullanıcı bazlı şube erişimi geriye
        /// uyumlu olarak ekler.
        /// </summary>
        public static void EnsureBranchTables(string connectionString)
        {
            // The connection lives only for this one call. The using block closes and disposes it
            // when the call returns, and also when the schema script throws.
            using (var conn = new System.Data.SqlClient.SqlConnection(connectionString))
            {
                // The SqlConnection overload expects an open connection and does not open one
                // itself. That is why Open must come before the call.
                conn.Open();
                // Passing a SqlConnection makes the compiler pick the internal overload, so this
                // is not a recursive call to the string version.
                EnsureBranchTables(conn);
            }
        }

        /// <summary>
        /// This overload runs the branch script on a connection the caller owns. It can be called
        /// alongside the other Ensure methods on one shared open connection.
        /// </summary>
        internal static void EnsureBranchTables(SqlConnection conn)
        {
            // The tables Bravatix_Users, Bravatix_Companies, Bravatix_Warehouses,
            // Bravatix_CashBoxes, Bravatix_Banks, Bravatix_Cheques and Bravatix_AccountSlips must
            // already exist, because the script alters or reads all of them. The @ubCreated flag
            // is set only when Bravatix_UserBranches is created during this run. On that first
            // run, every active user is linked to every branch of every company. On later runs,
            // users are linked only to branches of companies listed in @newBranches. @newBranches
            // has to be filled before the MERKEZ insert, because afterwards the NOT EXISTS test is
            // false for those companies. For example, with companies 1, 2 and 3 where only company
            // 3 has no branch, @newBranches becomes {3}, a MERKEZ branch is created for 3, and
            // active users receive links only to company 3's branches.
            const string sql = @"
-- ─── Şube tablosu ────────────────────────────────────────────────────────────
IF OBJECT_ID(N'[dbo].[Bravatix_Branches]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Branches](
        [ID]          [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Branches] PRIMARY KEY,
        [CompanyId]   [int] NOT NULL,
        [Code]        [nvarchar](32) NOT NULL,
        [Name]        [nvarchar](128) NOT NULL,
        [IsActive]    [bit] NOT NULL CONSTRAINT [DF_Bravatix_Branches_IsActive] DEFAULT(1),
        [CreateDate]  [datetime] NOT NULL CONSTRAINT [DF_Bravatix_Branches_CreateDate] DEFAULT(GETDATE()),
        [UpdateDate]  [datetime] NULL
    );
    CREATE UNIQUE INDEX [UX_Bravatix_Branches_CompanyId_Code] ON [dbo].[Bravatix_Branches]([CompanyId], [Code]);
    CREATE INDEX [IX_Bravatix_Branches_CompanyId] ON [dbo].[Bravatix_Branches]([CompanyId]);
END

-- ─── Kullanıcı-Şube ilişki tablosu ──────────────────────────────────────────
DECLARE @ubCreated bit = 0;
IF OBJECT_ID(N'[dbo].[Bravatix_UserBranches]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_UserBranches](
        [UserID]   [int] NOT NULL,
        [BranchID] [int] NOT NULL,
        CONSTRAINT [PK_Bravatix_UserBranches] PRIMARY KEY ([UserID], [BranchID]),
        CONSTRAINT [FK_UserBranches_User]   FOREIGN KEY ([UserID])   REFERENCES [Bravatix_Users]([ID])    ON DELETE CASCADE,
        CONSTRAINT [FK_UserBranches_Branch] FOREIGN KEY ([BranchID]) REFERENCES [Bravatix_Branches]([ID]) ON DELETE CASCADE
    );
    SET @ubCreated = 1;
END

-- ─── Mevcut tablolara BranchId sütunu ekle ──────────────────────────────────
IF COL_LENGTH(N'dbo.Bravatix_Warehouses', N'BranchId') IS NULL
    ALTER TABLE [dbo].[Bravatix_Warehouses] ADD [BranchId] [int] NULL;

IF COL_LENGTH(N'dbo.Bravatix_CashBoxes', N'BranchId') IS NULL
    ALTER TABLE [dbo].[Bravatix_CashBoxes] ADD [BranchId] [int] NULL;

IF COL_LENGTH(N'dbo.Bravatix_Banks', N'BranchId') IS NULL
    ALTER TABLE [dbo].[Bravatix_Banks] ADD [BranchId] [int] NULL;

IF COL_LENGTH(N'dbo.Bravatix_Cheques', N'BranchId') IS NULL
    ALTER TABLE [dbo].[Bravatix_Cheques] ADD [BranchId] [int] NULL;

IF COL_LENGTH(N'dbo.Bravatix_Cheques', N'FirmId') IS NULL
    ALTER TABLE [dbo].[Bravatix_Cheques] ADD [FirmId] [int] NULL;

IF COL_LENGTH(N'dbo.Bravatix_Cheques', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_Cheques] ADD [CompanyId] [int] NULL;

IF COL_LENGTH(N'dbo.Bravatix_AccountSlips', N'BranchId') IS NULL
    ALTER TABLE [dbo].[Bravatix_AccountSlips] ADD [BranchId] [int] NULL;

-- ─── Index'ler ───────────────────────────────────────────────────────────────
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_Warehouses_BranchId')
    CREATE INDEX [IX_Bravatix_Warehouses_BranchId] ON [dbo].[Bravatix_Warehouses]([BranchId]);

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_CashBoxes_BranchId')
    CREATE INDEX [IX_Bravatix_CashBoxes_BranchId] ON [dbo].[Bravatix_CashBoxes]([BranchId]);

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_Banks_BranchId')
    CREATE INDEX [IX_Bravatix_Banks_BranchId] ON [dbo].[Bravatix_Banks]([BranchId]);

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_Cheques_BranchId')
    CREATE INDEX [IX_Bravatix_Cheques_BranchId] ON [dbo].[Bravatix_Cheques]([BranchId]);

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_AccountSlips_BranchId')
    CREATE INDEX [IX_Bravatix_AccountSlips_BranchId] ON [dbo].[Bravatix_AccountSlips]([BranchId]);

-- ─── Varsayılan Merkez şubesi oluştur (her şirket için) ─────────────────────
DECLARE @newBranches TABLE (CompanyId int);
INSERT INTO @newBranches(CompanyId)
SELECT c.ID FROM [dbo].[Bravatix_Companies] c
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_Branches] b WHERE b.CompanyId = c.ID);
INSERT INTO [dbo].[Bravatix_Branches]([CompanyId],[Code],[Name],[IsActive])
SELECT c.ID, N'MERKEZ', N'Merkez Şube', 1
FROM [dbo].[Bravatix_Companies] c
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_Branches] b WHERE b.CompanyId = c.ID);

-- ─── Sahipsiz depoları Merkez şubesine ata ──────────────────────────────────
EXEC(N'UPDATE w SET w.BranchId = b.ID
FROM [dbo].[Bravatix_Warehouses] w
JOIN [dbo].[Bravatix_Branches] b ON b.CompanyId = w.CompanyId AND b.Code = N''MERKEZ''
WHERE w.BranchId IS NULL;');

-- ─── Aktif kullanıcıları ilk kurulumda / yeni şubelere ata (geriye uyumluluk)
INSERT INTO [dbo].[Bravatix_UserBranches]([UserID],[BranchID])
SELECT u.ID, b.ID
FROM [dbo].[Bravatix_Users] u
CROSS JOIN [dbo].[Bravatix_Branches] b
WHERE u.IsActive = 1
  AND (@ubCreated = 1 OR b.CompanyId IN (SELECT CompanyId FROM @newBranches))
  AND NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_UserBranches] ub WHERE ub.UserID = u.ID AND ub.BranchID = b.ID);

-- ─── Branches izinleri seed ─────────────────────────────────────────────────
IF NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_Permissions] WHERE PermKey = N'Branches.Select')
BEGIN
    INSERT INTO [dbo].[Bravatix_Permissions]([PermKey],[Description]) VALUES
        (N'Branches.Select', N'Şube Yönetimi — Görüntüleme'),
        (N'Branches.Insert', N'Şube Yönetimi — Yeni şube'),
        (N'Branches.Update', N'Şube Yönetimi — Düzenleme'),
        (N'Branches.Delete', N'Şube Yönetimi — Silme');

    -- Admin rolüne yeni izinleri ver
    INSERT INTO [dbo].[Bravatix_RolePermissions]([RoleID],[PermissionID])
    SELECT r.ID, p.ID
    FROM [dbo].[Bravatix_Roles] r
    CROSS JOIN [dbo].[Bravatix_Permissions] p
    WHERE r.Name = N'Admin'
      AND p.PermKey LIKE N'Branches.%'
      AND NOT EXISTS (
        SELECT 1 FROM [dbo].[Bravatix_RolePermissions] rp
        WHERE rp.RoleID = r.ID AND rp.PermissionID = p.ID
      );
END
";
            // The branch script runs on the caller's connection. Only the command is disposed, and
            // the connection's open state does not change.
            using (var cmd = new SqlCommand(sql, conn))
            {
                // The script is one text batch, so @ubCreated and @newBranches stay in scope from
                // where they are declared to the user-branch insert that reads them.
                cmd.CommandType = CommandType.Text;
                // The new BranchId columns are nullable, and the script adds no foreign keys for
                // them. Only warehouses are given the company's MERKEZ branch, through the EXEC'd
                // UPDATE. That UPDATE is run through EXEC so it compiles separately, after the
                // ALTER earlier in the batch may have added w.BranchId. A column added in the same
                // batch is not visible when the batch is compiled. Cash boxes, banks, cheques and
                // account slips keep NULL BranchId values. The Branches permission block is gated
                // on 'Branches.Select' alone.
                cmd.ExecuteNonQuery();
            }
        }

        // ────────────────────────────────────────────────────────────────────
        // Audit Log tabloları — Bravatix_AuditLogs
        // ────────────────────────────────────────────────────────────────────

        /// <summary>
        /// Bravatix_AuditLogs tablosunu eksikse oluşturur.
        /// Var olan şirketlere işlem geçmişi desteği ekler.
        /// </summary>
        public static void EnsureAuditLog(string connectionString)
        {
            // The connection is opened just for this call and is disposed when the using block
            // ends, whether the script succeeds or throws.
            using (var conn = new System.Data.SqlClient.SqlConnection(connectionString))
            {
                // The connection must be open here, because the SqlConnection overload sends its
                // command without opening it.
                conn.Open();
                // This resolves to the internal SqlConnection overload, not back to this
                // string-based method.
                EnsureAuditLog(conn);
            }
        }

        /// <summary>
        /// This overload creates the audit log table and seeds its permission keys on an open
        /// connection owned by the caller. It relies on the role and permission tables from
        /// EnsureRolesAndPermissions.
        /// </summary>
        internal static void EnsureAuditLog(SqlConnection conn)
        {
            // ID is a bigint identity, unlike the int keys in the other tables. The three indexes
            // serve lookups by table and record, by time with the newest first, and by user over
            // time. Each permission block checks only its Select key. If EnsureRolesAndPermissions
            // later clears permissions because 'Invoices.Select' is missing, the AuditLog and
            // EDocumentSettings keys are deleted too. Running this method again recreates them,
            // because their gate is their absence. The same applies to the Branches keys in
            // EnsureBranchTables. Each block grants its new keys to the Admin role, and NOT EXISTS
            // keeps the composite primary key of Bravatix_RolePermissions from being duplicated.
            const string sql = @"
-- ─── Audit Log tablosu ──────────────────────────────────────────────────────
IF OBJECT_ID(N'[dbo].[Bravatix_AuditLogs]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_AuditLogs](
        [ID]             [bigint] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_AuditLogs] PRIMARY KEY,
        [UserLogin]      [nvarchar](100) NULL,
        [Action]         [nvarchar](10) NOT NULL,
        [TableName]      [nvarchar](128) NOT NULL,
        [RecordId]       [int] NULL,
        [OldValues]      [nvarchar](max) NULL,
        [NewValues]      [nvarchar](max) NULL,
        [ChangedColumns] [nvarchar](500) NULL,
        [Timestamp]      [datetime] NOT NULL CONSTRAINT [DF_Bravatix_AuditLog_Timestamp] DEFAULT(GETDATE()),
        [CompanyId]      [int] NULL
    );

    CREATE INDEX [IX_AuditLog_Table_Record] ON [dbo].[Bravatix_AuditLogs]([TableName], [RecordId]);
    CREATE INDEX [IX_AuditLog_Timestamp] ON [dbo].[Bravatix_AuditLogs]([Timestamp] DESC);
    CREATE INDEX [IX_AuditLog_User] ON [dbo].[Bravatix_AuditLogs]([UserLogin], [Timestamp] DESC);
END

-- ─── AuditLog izinleri seed ───────────────────────────────────────────────
IF NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_Permissions] WHERE PermKey = N'AuditLog.Select')
BEGIN
    INSERT INTO [dbo].[Bravatix_Permissions]([PermKey],[Description]) VALUES
        (N'AuditLog.Select', N'İşlem Geçmişi — Görüntüleme');

    -- Admin rolüne yeni izni ver
    INSERT INTO [dbo].[Bravatix_RolePermissions]([RoleID],[PermissionID])
    SELECT r.ID, p.ID
    FROM [dbo].[Bravatix_Roles] r
    CROSS JOIN [dbo].[Bravatix_Permissions] p
    WHERE r.Name = N'Admin'
      AND p.PermKey = N'AuditLog.Select'
      AND NOT EXISTS (
        SELECT 1 FROM [dbo].[Bravatix_RolePermissions] rp
        WHERE rp.RoleID = r.ID AND rp.PermissionID = p.ID
      );
END

-- ─── EDocumentSettings izinleri seed ───────────────────────────────────────
IF NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_Permissions] WHERE PermKey = N'EDocumentSettings.Select')
BEGIN
    INSERT INTO [dbo].[Bravatix_Permissions]([PermKey],[Description]) VALUES
        (N'EDocumentSettings.Select', N'E-Belge Ayarları — Görüntüleme'),
        (N'EDocumentSettings.Update', N'E-Belge Ayarları — Düzenleme');

    -- Admin rolüne yeni izinleri ver
    INSERT INTO [dbo].[Bravatix_RolePermissions]([RoleID],[PermissionID])
    SELECT r.ID, p.ID
    FROM [dbo].[Bravatix_Roles] r
    CROSS JOIN [dbo].[Bravatix_Permissions] p
    WHERE r.Name = N'Admin'
      AND p.PermKey IN (N'EDocumentSettings.Select', N'EDocumentSettings.Update')
      AND NOT EXISTS (
        SELECT 1 FROM [dbo].[Bravatix_RolePermissions] rp
        WHERE rp.RoleID = r.ID AND rp.PermissionID = p.ID
      );
END
";
            // The command is disposed at the end of the using block, and the caller's connection
            // stays open for any later Ensure calls.
            using (var cmd = new SqlCommand(sql, conn))
            {
                // The script is sent as a single text batch, so each IF ... BEGIN ... END block
                // and its Admin grant run together in one round trip.
                cmd.CommandType = CommandType.Text;
                // The result is either success or a SqlException, and the affected-row count is
                // not used. If the Admin role does not exist, the grant inserts add nothing, but
                // the permission rows are still created.
                cmd.ExecuteNonQuery();
            }
        }

        // ────────────────────────────────────────────────────────────────────
        // Ürün Stok/Ölçüm alanları — Perde / Güneşlik / Panel / Menfez
        // ────────────────────────────────────────────────────────────────────

        /// <summary>
        /// Bravatix_Products tablosuna perde/güneşlik/ölçüm/fiyatlandırma alanlarını ekler.
        /// </summary>
        public static void EnsureProductStockFields(string connectionString)
        {
            // The connection opened here is owned by this wrapper and is disposed when the using
            // block exits, including on failure.
            using (var conn = new SqlConnection(connectionString))
            {
                // The SqlConnection overload this wrapper calls expects an open connection, so the
                // connection is opened before that call.
                conn.Open();
                // Passing the SqlConnection selects the connection-based overload of
                // EnsureProductStockFields, which makes the schema changes for the product table.
                EnsureProductStockFields(conn);
            }
        }
    }
}
