/*
 * Seeds the two firm-account reports and rebuilds the document list views. The aging report and
 * the account statement total each invoice the same way: its VAT-inclusive lines of item types 1
 * and 2, plus general expenses, minus general discounts. Both count invoice types 1 and 12 as
 * raising the firm's balance and types 11 and 2 as lowering it. They are stored through
 * SeedReportDefinition and called from EnsureReportDefinitions. EnsureViews drops a fixed set of
 * views, then creates or alters each list view through DropAndCreateView.
 */
using System;
using System.Data.SqlClient;

namespace WelroRex.Helpers
{
    /// <summary>
    /// Firma bazında veritabanı şeması yönetimi (tablolar, sütunlar, indeksler, view'lar).
    /// </summary>
    internal static partial class CompanySchema
    {
        private static void SeedBakiyeYaslandirmaReport(SqlConnection conn)
        {
            // PaymentAdj brings in payments and slips: cash and bank movement type 1 subtracts its
            // amount, type 2 adds it, and account slip lines add debit minus credit. These
            // adjustments enter TotalBalance but no bucket, so the buckets sum to the invoice
            // balance only. The invoice above plus a type 1 cash movement of 400 gives
            // TotalBalance 600 while Bucket31_60 stays 1,000. Firms whose total is zero are left
            // out, and rows are ordered by absolute total, largest first.
            string sql = @"
;WITH InvoiceTotals AS (
    SELECT i.FirmId, i.InvoiceDate, i.InvoiceType,
           (SELECT ISNULL(SUM(CASE WHEN d2.ItemType IN (1,2) THEN d2.Quantity * d2.UnitPrice * (1 + d2.VatRate/100.0) ELSE 0 END),0)
            FROM Bravatix_InvoiceDetails d2 WHERE d2.InvoiceId = i.ID)
           + ISNULL((SELECT SUM(ge.ExpenseAmount) FROM Bravatix_InvoiceGeneralExpenses ge WHERE ge.InvoiceId = i.ID), 0)
           - ISNULL((SELECT SUM(gd.DiscountAmount) FROM Bravatix_InvoiceGeneralDiscounts gd WHERE gd.InvoiceId = i.ID), 0)
           AS GrandTotal
    FROM Bravatix_Invoices i WHERE i.FirmId IS NOT NULL AND i.InvoiceDate <= @RefDate
),
FirmInvoiceSummary AS (
    SELECT FirmId,
           SUM(CASE WHEN InvoiceType IN (1,12) THEN GrandTotal WHEN InvoiceType IN (11,2) THEN -GrandTotal ELSE 0 END) AS InvoiceBalance,
           SUM(CASE WHEN DATEDIFF(DAY, InvoiceDate, @RefDate) <= 30 THEN CASE WHEN InvoiceType IN (1,12) THEN GrandTotal WHEN InvoiceType IN (11,2) THEN -GrandTotal ELSE 0 END ELSE 0 END) AS Bucket0_30,
           SUM(CASE WHEN DATEDIFF(DAY, InvoiceDate, @RefDate) BETWEEN 31 AND 60 THEN CASE WHEN InvoiceType IN (1,12) THEN GrandTotal WHEN InvoiceType IN (11,2) THEN -GrandTotal ELSE 0 END ELSE 0 END) AS Bucket31_60,
           SUM(CASE WHEN DATEDIFF(DAY, InvoiceDate, @RefDate) BETWEEN 61 AND 90 THEN CASE WHEN InvoiceType IN (1,12) THEN GrandTotal WHEN InvoiceType IN (11,2) THEN -GrandTotal ELSE 0 END ELSE 0 END) AS Bucket61_90,
           SUM(CASE WHEN DATEDIFF(DAY, InvoiceDate, @RefDate) > 90 THEN CASE WHEN InvoiceType IN (1,12) THEN GrandTotal WHEN InvoiceType IN (11,2) THEN -GrandTotal ELSE 0 END ELSE 0 END) AS Bucket90Plus
    FROM InvoiceTotals GROUP BY FirmId
),
PaymentAdj AS (
    SELECT FirmId, SUM(Adj) AS TotalAdj FROM (
        SELECT km.FirmId, SUM(CASE WHEN km.MovementType=1 THEN -km.Amount WHEN km.MovementType=2 THEN km.Amount ELSE 0 END) AS Adj
        FROM Bravatix_CashBoxMovements km WHERE km.FirmId IS NOT NULL AND km.MovementDate <= @RefDate GROUP BY km.FirmId
        UNION ALL
        SELECT bm.FirmId, SUM(CASE WHEN bm.MovementType=1 THEN -bm.Amount WHEN bm.MovementType=2 THEN bm.Amount ELSE 0 END)
        FROM Bravatix_BankMovements bm WHERE bm.FirmId IS NOT NULL AND bm.MovementDate <= @RefDate GROUP BY bm.FirmId
        UNION ALL
        SELECT asl.FirmId, SUM(asl.DebitAmount - asl.CreditAmount)
        FROM Bravatix_AccountSlipLines asl INNER JOIN Bravatix_AccountSlips ash ON asl.SlipId = ash.ID
        WHERE asl.FirmId IS NOT NULL AND ash.SlipDate <= @RefDate GROUP BY asl.FirmId
    ) x GROUP BY FirmId
)
SELECT f.Code AS FirmCode, f.Definition AS FirmName,
       ISNULL(fis.InvoiceBalance, 0) + ISNULL(pa.TotalAdj, 0) AS TotalBalance,
       ISNULL(fis.Bucket0_30, 0) AS Bucket0_30, ISNULL(fis.Bucket31_60, 0) AS Bucket31_60,
       ISNULL(fis.Bucket61_90, 0) AS Bucket61_90, ISNULL(fis.Bucket90Plus, 0) AS Bucket90Plus
FROM Bravatix_Firms f
LEFT JOIN FirmInvoiceSummary fis ON fis.FirmId = f.ID
LEFT JOIN PaymentAdj pa ON pa.FirmId = f.ID
WHERE f.Status = 1
  AND (ISNULL(fis.InvoiceBalance, 0) + ISNULL(pa.TotalAdj, 0)) <> 0
  AND 1=1
ORDER BY ABS(ISNULL(fis.InvoiceBalance, 0) + ISNULL(pa.TotalAdj, 0)) DESC";

            // RefDate has no SqlCondition because @RefDate is used directly throughout the query.
            // FirmType is marked PostFilter and carries no SQL condition. MinBalance compares the
            // absolute total, so a value of 500 keeps firms at +600 and −600 alike.
            string parametersJson = @"[
{""Key"":""RefDate"",""Label"":""Report.ReferenceDate"",""Type"":""DateEdit"",""DataType"":""datetime"",""Required"":false,""DefaultValue"":""Today""},
{""Key"":""FirmType"",""Label"":""Report.FirmType"",""Type"":""ComboBox"",""DataType"":""int"",""Required"":false,""DefaultValue"":""0"",""ComboItems"":[""Report.FirmTypeAll"",""Report.FirmTypeCustomer"",""Report.FirmTypeSupplier""],""PostFilter"":true},
{""Key"":""MinBalance"",""Label"":""Report.MinBalance"",""Type"":""SpinEdit"",""DataType"":""decimal"",""Required"":false,""DefaultValue"":""0"",""SqlCondition"":""AND ABS(ISNULL(fis.InvoiceBalance, 0) + ISNULL(pa.TotalAdj, 0)) >= @MinBalance""}
]";

            // Only the 61–90 and over-90 buckets have colour rules, and only for positive values.
            string columnsJson = @"[
{""Field"":""FirmCode"",""Caption"":""Report.AgingBalance.FirmCode"",""Width"":100},
{""Field"":""FirmName"",""Caption"":""Report.AgingBalance.FirmName"",""Width"":250},
{""Field"":""TotalBalance"",""Caption"":""Report.AgingBalance.TotalBalance"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":130,""Alignment"":""Far"",""SummaryType"":""Sum"",""SummaryFormat"":""{0:N2}""},
{""Field"":""Bucket0_30"",""Caption"":""Report.AgingBalance.Col0_30"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":110,""Alignment"":""Far"",""SummaryType"":""Sum"",""SummaryFormat"":""{0:N2}""},
{""Field"":""Bucket31_60"",""Caption"":""Report.AgingBalance.Col31_60"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":110,""Alignment"":""Far"",""SummaryType"":""Sum"",""SummaryFormat"":""{0:N2}""},
{""Field"":""Bucket61_90"",""Caption"":""Report.AgingBalance.Col61_90"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":110,""Alignment"":""Far"",""SummaryType"":""Sum"",""SummaryFormat"":""{0:N2}"",""ColorRule"":{""SourceField"":""Bucket61_90"",""Positive"":{""ForeColor"":""DarkOrange"",""Bold"":true}}},
{""Field"":""Bucket90Plus"",""Caption"":""Report.AgingBalance.Col90Plus"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":110,""Alignment"":""Far"",""SummaryType"":""Sum"",""SummaryFormat"":""{0:N2}"",""ColorRule"":{""SourceField"":""Bucket90Plus"",""Positive"":{""ForeColor"":""Firebrick"",""Bold"":true}}}
]";

            SeedReportDefinition(conn, "BakiyeYaslandirma", "Bakiye Yaşlandırma Raporu", null, "Cari", sql, parametersJson, columnsJson, null, null, 2);
        }

        /// <summary>
        /// Seeds the firm account statement: every movement of one firm as its own row, with signed
        /// amounts split into Debit and Credit. Unapproved account slips get a draft prefix in
        /// their description.
        /// </summary>
        private static void SeedCariEkstreReport(SqlConnection conn)
        {
            // Rows come from invoices (SortOrder 1), cheques (2), cash and bank movements (3) and
            // account slip lines (4). Ordering by date and then SortOrder puts a same-day invoice
            // first. A positive signed amount becomes Debit and a negative one Credit, so a type 2
            // invoice of 300 shows Credit 300. RunningBalance and BalanceDisplay come back as 0
            // and empty text; the query does not compute them. Cheque types are signed by name
            // patterns, with unmatched types giving 0. Cheques whose status name matches any of
            // four patterns are excluded; a cheque with no status is kept.
            string sql = @"
;WITH InvoiceAmounts AS (
    SELECT i.ID, i.FirmId, i.InvoiceDate, i.InvoiceType, i.InvoiceNumber, i.Description,
           (SELECT ISNULL(SUM(CASE WHEN d2.ItemType IN (1,2) THEN d2.Quantity * d2.UnitPrice * (1 + d2.VatRate/100.0) ELSE 0 END),0)
            FROM Bravatix_InvoiceDetails d2 WHERE d2.InvoiceId = i.ID)
           + ISNULL((SELECT SUM(ge.ExpenseAmount) FROM Bravatix_InvoiceGeneralExpenses ge WHERE ge.InvoiceId = i.ID), 0)
           - ISNULL((SELECT SUM(gd.DiscountAmount) FROM Bravatix_InvoiceGeneralDiscounts gd WHERE gd.InvoiceId = i.ID), 0)
           AS GrandTotal
    FROM Bravatix_Invoices i
    WHERE i.FirmId = @FirmId AND 1=1
)
SELECT SortOrder, MovementDate, MovementType, DocumentNo, [Description],
       CASE WHEN SignedAmount > 0 THEN SignedAmount ELSE 0 END AS Debit,
       CASE WHEN SignedAmount < 0 THEN ABS(SignedAmount) ELSE 0 END AS Credit,
       CAST(0 AS DECIMAL(18,2)) AS RunningBalance, N'' AS BalanceDisplay
FROM (
    SELECT 1 AS SortOrder, ia.InvoiceDate AS MovementDate,
           N'Fatura - ' + CASE ia.InvoiceType WHEN 1 THEN N'Satış' WHEN 2 THEN N'Satış İade' WHEN 11 THEN N'Alış' WHEN 12 THEN N'Alış İade' END AS MovementType,
           ia.InvoiceNumber AS DocumentNo, ia.Description,
           CASE WHEN ia.InvoiceType IN (1,12) THEN ia.GrandTotal WHEN ia.InvoiceType IN (11,2) THEN -ia.GrandTotal ELSE 0 END AS SignedAmount
    FROM InvoiceAmounts ia

    UNION ALL

    SELECT 2, c.IssueDate, N'Çek - ' + ISNULL(ct.Name, N''), c.ChequeNumber, c.Description,
           CASE WHEN ct.Name LIKE N'%Gelen%' OR ct.Name LIKE N'%Müşteri%' THEN -c.Amount WHEN ct.Name LIKE N'%Verilen%' OR ct.Name LIKE N'%Giden%' OR ct.Name LIKE N'%Firma%' THEN c.Amount ELSE 0 END
    FROM Bravatix_Cheques c
    LEFT JOIN Bravatix_FixedDefinitions ct ON c.ChequeType = ct.Id
    LEFT JOIN Bravatix_FixedDefinitions cs ON c.Status = cs.Id
    WHERE c.FirmId = @FirmId AND 1=1
      AND (cs.Name IS NULL OR (cs.Name NOT LIKE N'%iade%' AND cs.Name NOT LIKE N'%karşılıksız%' AND cs.Name NOT LIKE N'%iptal%' AND cs.Name NOT LIKE N'%protesto%'))

    UNION ALL

    SELECT 3, km.MovementDate,
           CASE km.MovementType WHEN 1 THEN N'Kasa Tahsilat' WHEN 2 THEN N'Kasa Ödeme' ELSE N'Kasa' END,
           ISNULL(k.KasaName, N'KASA'), km.Description,
           CASE km.MovementType WHEN 1 THEN -km.Amount WHEN 2 THEN km.Amount ELSE 0 END
    FROM Bravatix_CashBoxMovements km LEFT JOIN Bravatix_CashBoxes k ON km.KasaId = k.ID
    WHERE km.FirmId = @FirmId AND 1=1

    UNION ALL

    SELECT 3, bm.MovementDate,
           CASE bm.MovementType WHEN 1 THEN N'Banka Tahsilat' WHEN 2 THEN N'Banka Ödeme' ELSE N'Banka' END,
           ISNULL(b.BankName, N'BANKA'), bm.Description,
           CASE bm.MovementType WHEN 1 THEN -bm.Amount WHEN 2 THEN bm.Amount ELSE 0 END
    FROM Bravatix_BankMovements bm LEFT JOIN Bravatix_Banks b ON bm.BankId = b.ID
    WHERE bm.FirmId = @FirmId AND 1=1

    UNION ALL

    SELECT 4, ash.SlipDate, N'Hesap Fişi', ash.SlipNumber,
           CASE WHEN ash.IsApproved = 0 THEN N'(Taslak) ' ELSE N'' END + ISNULL(ash.Description,N'')
           + CASE WHEN asl.Description IS NOT NULL AND asl.Description <> N'' THEN N' - ' + asl.Description ELSE N'' END,
           asl.DebitAmount - asl.CreditAmount
    FROM Bravatix_AccountSlipLines asl INNER JOIN Bravatix_AccountSlips ash ON asl.SlipId = ash.ID
    WHERE asl.FirmId = @FirmId AND 1=1
) movements
ORDER BY MovementDate, SortOrder";

            // FirmId is required, and its SqlCondition is empty because every branch already
            // filters on @FirmId. The date SqlCondition uses alias i inside InvoiceAmounts.
            // SqlConditionAlt holds semicolon-separated conditions for the cheque, cash, bank and
            // slip branches, in that order and each with that branch's alias. Together they match
            // the five 1=1 markers in the query.
            string parametersJson = @"[
{""Key"":""FirmId"",""Label"":""Report.CariEkstre.Firm"",""Type"":""SearchLookup"",""DataType"":""int"",""Required"":true,""SqlCondition"":"""",""LookupSource"":{""Sql"":""SELECT ID, Code, Definition FROM Bravatix_Firms WHERE Status=1 ORDER BY Definition"",""DisplayMember"":""Definition"",""ValueMember"":""ID"",""Columns"":[{""Field"":""Code"",""Caption"":""Entity.Firm.Code"",""Width"":80},{""Field"":""Definition"",""Caption"":""Entity.Firm.Definition"",""Width"":200}]}},
{""Key"":""StartDate"",""Label"":""Report.StartDate"",""Type"":""DateEdit"",""DataType"":""datetime"",""Required"":false,""DefaultValue"":""YearStart"",""SqlCondition"":""AND i.InvoiceDate >= @StartDate"",""SqlConditionAlt"":""AND c.IssueDate >= @StartDate;AND km.MovementDate >= @StartDate;AND bm.MovementDate >= @StartDate;AND ash.SlipDate >= @StartDate""},
{""Key"":""EndDate"",""Label"":""Report.EndDate"",""Type"":""DateEdit"",""DataType"":""datetime"",""Required"":false,""DefaultValue"":""Today"",""SqlCondition"":""AND i.InvoiceDate < DATEADD(DAY, 1, @EndDate)"",""SqlConditionAlt"":""AND c.IssueDate < DATEADD(DAY, 1, @EndDate);AND km.MovementDate < DATEADD(DAY, 1, @EndDate);AND bm.MovementDate < DATEADD(DAY, 1, @EndDate);AND ash.SlipDate < DATEADD(DAY, 1, @EndDate)""}
]";

            // SortOrder and RunningBalance are hidden. The visible BalanceDisplay column is
            // coloured by the sign of RunningBalance: Firebrick when positive, SeaGreen when
            // negative.
            string columnsJson = @"[
{""Field"":""SortOrder"",""Caption"":"""",""Width"":0,""Visible"":false},
{""Field"":""MovementDate"",""Caption"":""Common.Date"",""FormatType"":""DateTime"",""FormatString"":""dd.MM.yyyy"",""Width"":95},
{""Field"":""MovementType"",""Caption"":""Form.CariHareketRapor.MovementType"",""Width"":170},
{""Field"":""DocumentNo"",""Caption"":""Form.CariHareketRapor.DocumentNo"",""Width"":140},
{""Field"":""Description"",""Caption"":""Common.Description"",""Width"":280},
{""Field"":""Debit"",""Caption"":""Form.CariHareketRapor.Debit"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":120,""Alignment"":""Far"",""SummaryType"":""Sum"",""SummaryFormat"":""{0:N2}""},
{""Field"":""Credit"",""Caption"":""Form.CariHareketRapor.Credit"",""FormatType"":""Numeric"",""FormatString"":""N2"",""Width"":120,""Alignment"":""Far"",""SummaryType"":""Sum"",""SummaryFormat"":""{0:N2}""},
{""Field"":""BalanceDisplay"",""Caption"":""Common.Balance"",""Width"":150,""Alignment"":""Far"",""ColorRule"":{""SourceField"":""RunningBalance"",""Positive"":{""ForeColor"":""Firebrick"",""Bold"":true},""Negative"":{""ForeColor"":""SeaGreen"",""Bold"":true}}},
{""Field"":""RunningBalance"",""Caption"":"""",""Width"":0,""Visible"":false}
]";

            // RunningBalance is stored as this report's PostProcessType. Its sort order of 1 is
            // the lowest among the seeded reports.
            SeedReportDefinition(conn, "CariEkstre", "Cari Hesap Ekstre Raporu", null, "Cari", sql, parametersJson, columnsJson, null, "RunningBalance", 1);
        }

        /// <summary>
        /// Opens and disposes its own connection around the open-connection overload.
        /// </summary>
        public static void EnsureViews(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                EnsureViews(conn);
            }
        }

        /// <summary>
        /// Needs an open connection. The drop batch removes seven views when present, and none of
        /// them is recreated here. The create calls that follow can be rerun because each becomes
        /// CREATE OR ALTER.
        /// </summary>
        internal static void EnsureViews(SqlConnection conn)
        {
            using (var cmd = new SqlCommand(@"
IF OBJECT_ID('dbo.vw_FirmList', 'V') IS NOT NULL DROP VIEW dbo.vw_FirmList;
IF OBJECT_ID('dbo.vw_ProductList', 'V') IS NOT NULL DROP VIEW dbo.vw_ProductList;
IF OBJECT_ID('dbo.vw_StockMovements', 'V') IS NOT NULL DROP VIEW dbo.vw_StockMovements;
IF OBJECT_ID('dbo.vw_AccountSlips', 'V') IS NOT NULL DROP VIEW dbo.vw_AccountSlips;
IF OBJECT_ID('dbo.vw_ChequeList', 'V') IS NOT NULL DROP VIEW dbo.vw_ChequeList;
IF OBJECT_ID('dbo.vw_KasaMovements', 'V') IS NOT NULL DROP VIEW dbo.vw_KasaMovements;
IF OBJECT_ID('dbo.vw_BankMovements', 'V') IS NOT NULL DROP VIEW dbo.vw_BankMovements;", conn))
            {
                cmd.ExecuteNonQuery();
            }

            // Yeni view'lar
            CreateView_InvoiceList(conn);
            CreateView_OrderList(conn);
            CreateView_WaybillList(conn);
            CreateView_QuoteList(conn);
            CreateView_CariHesapList(conn);
        }

        /// <summary>
        /// Rewriting the header to CREATE OR ALTER VIEW redefines the view in place whether or not
        /// it exists. Replace changes every occurrence, so a view text should contain "CREATE VIEW"
        /// only in its header.
        /// </summary>
        private static void DropAndCreateView(SqlConnection conn, string viewName, string createSql)
        {
            using (var cmd = new SqlCommand(createSql.Replace("CREATE VIEW", "CREATE OR ALTER VIEW"), conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Defines the invoice list: header fields with firm, warehouse and currency names, totals
        /// from the detail lines, the unpaid remainder and e-document state.
        /// </summary>
        private static void CreateView_InvoiceList(SqlConnection conn)
        {
            // These totals take every detail line regardless of ItemType and ignore general
            // expenses and discounts, unlike the report totals. One line of 2 × 50 at VatRate 18
            // gives SubTotal 100 and VatTotal 18. RemainingAmount is the grand total minus
            // PaidAmount and is NULL when PaidAmount is NULL. Currency names come from fixed
            // definitions of Type 3. The outbox join yields one row per matching Invoice entry, so
            // an invoice appears once per entry, or once with NULL e-document columns when it has
            // none.
            string sql = @"
CREATE VIEW dbo.vw_InvoiceList AS
SELECT
    i.ID, i.InvoiceNumber, i.DocumentNumber, i.InvoiceDate, i.InvoiceType,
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
            FROM Bravatix_InvoiceDetails d WHERE d.InvoiceId = i.ID), 0) - i.PaidAmount AS RemainingAmount,
    edoc.Status AS EDocumentStatus,
    edoc.DocumentId AS EDocumentId
FROM Bravatix_Invoices i
LEFT JOIN Bravatix_Firms f ON i.FirmId = f.ID
LEFT JOIN Bravatix_Warehouses w ON i.WarehouseId = w.ID
LEFT JOIN Bravatix_FixedDefinitions fd ON i.Currency = fd.Id AND fd.Type = 3
LEFT JOIN Bravatix_EDocumentOutboxes edoc ON edoc.SourceDocumentId = i.ID AND edoc.DocumentType = 'Invoice'";

            DropAndCreateView(conn, "vw_InvoiceList", sql);
        }

        /// <summary>
        /// Defines the order list with firm, warehouse and currency names. The LEFT JOINs keep
        /// orders lacking any of them, with NULL names.
        /// </summary>
        private static void CreateView_OrderList(SqlConnection conn)
        {
            string sql = @"
CREATE VIEW dbo.vw_OrderList AS
SELECT
    o.ID, o.OrderNumber, o.DocumentNumber, o.OrderDate, o.DeliveryDate, o.DocumentType, o.Status,
    o.FirmId, f.Definition AS FirmName,
    o.WarehouseId, w.Name AS WarehouseName,
    o.Currency AS CurrencyId, fd.Name AS CurrencyName,
    o.Description, o.SourceQuoteId, o.CompanyId, o.CreateDate, o.CreatedBy
FROM Bravatix_Orders o
LEFT JOIN Bravatix_Firms f ON o.FirmId = f.ID
LEFT JOIN Bravatix_Warehouses w ON o.WarehouseId = w.ID
LEFT JOIN Bravatix_FixedDefinitions fd ON o.Currency = fd.Id AND fd.Type = 3";

            DropAndCreateView(conn, "vw_OrderList", sql);
        }

        /// <summary>
        /// Waybill list built the same way, carrying the shipment date and SourceOrderId.
        /// </summary>
        private static void CreateView_WaybillList(SqlConnection conn)
        {
            string sql = @"
CREATE VIEW dbo.vw_WaybillList AS
SELECT
    wb.ID, wb.WaybillNumber, wb.DocumentNumber, wb.WaybillDate, wb.ShipmentDate, wb.DocumentType, wb.Status,
    wb.FirmId, f.Definition AS FirmName,
    wb.WarehouseId, w.Name AS WarehouseName,
    wb.Currency AS CurrencyId, fd.Name AS CurrencyName,
    wb.Description, wb.SourceOrderId, wb.CompanyId, wb.CreateDate, wb.CreatedBy
FROM Bravatix_Waybills wb
LEFT JOIN Bravatix_Firms f ON wb.FirmId = f.ID
LEFT JOIN Bravatix_Warehouses w ON wb.WarehouseId = w.ID
LEFT JOIN Bravatix_FixedDefinitions fd ON wb.Currency = fd.Id AND fd.Type = 3";

            DropAndCreateView(conn, "vw_WaybillList", sql);
        }

        /// <summary>
        /// Quote list without warehouse or CompanyId columns; only firm and currency names are
        /// joined in.
        /// </summary>
        private static void CreateView_QuoteList(SqlConnection conn)
        {
            string sql = @"
CREATE VIEW dbo.vw_QuoteList AS
SELECT
    q.ID, q.QuoteNumber, q.QuoteDate, q.ValidUntilDate, q.DocumentType, q.Status,
    q.FirmId, f.Definition AS FirmName,
    q.Currency AS CurrencyId, fd.Name AS CurrencyName,
    q.Description, q.CreateDate, q.CreatedBy
FROM Bravatix_Quotes q
LEFT JOIN Bravatix_Firms f ON q.FirmId = f.ID
LEFT JOIN Bravatix_FixedDefinitions fd ON q.Currency = fd.Id AND fd.Type = 3";

            DropAndCreateView(conn, "vw_QuoteList", sql);
        }
    }
}
