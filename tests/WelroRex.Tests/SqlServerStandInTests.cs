/*
 * Checks the SQL Server the tests run against through SqlClient: login, DDL, parameters, queries,
 * errors, transactions, types and bulk copy. The login tests use master, and every other test
 * first creates a database of its own with TestServer.CreateDatabase. Open, Exec and Scalar keep
 * every statement of a test on one open connection, so temporary tables and transactions begun on
 * it stay visible to the later commands of that test. Each test then asserts returned values, CLR
 * types or SqlException numbers.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>The SQL Server stand-in (stubs/SqlServer) as SqlClient sees it: login, DDL, parameters, queries,
    /// errors, transactions and types. Each test works in a database of its own.</summary>
    public class SqlServerStandInTests
    {
        /// <summary>
        /// Returns an already opened connection. The caller owns it and disposes it through its
        /// using block.
        /// </summary>
        static SqlConnection Open(string database)
        {
            var conn = new SqlConnection(TestServer.ConnectionString(database));
            conn.Open();
            return conn;
        }

        /// <summary>
        /// tx must be passed while a local transaction is pending on conn, because SqlClient
        /// refuses to run a command whose Transaction does not match the connection's open
        /// transaction.
        /// </summary>
        static object Scalar(SqlConnection conn, string sql, SqlTransaction tx = null)
        {
            using (var cmd = new SqlCommand(sql, conn, tx))
                return cmd.ExecuteScalar();
        }

        /// <summary>
        /// Same transaction rule as Scalar. The row count is discarded, so callers that need it
        /// build their own SqlCommand.
        /// </summary>
        static void Exec(SqlConnection conn, string sql, SqlTransaction tx = null)
        {
            using (var cmd = new SqlCommand(sql, conn, tx))
                cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The unique constraint on Code is what makes a second insert of the same Code fail with
        /// error 2627 in the errors test. IDENTITY(1,1) numbers the rows 1, 2, 3… in insert order,
        /// and the join test relies on that numbering.
        /// </summary>
        const string CustomersTable =
            "CREATE TABLE [dbo].[Customers] ([ID] int IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Customers] PRIMARY KEY, " +
            "[Code] nvarchar(20) NOT NULL CONSTRAINT [UQ_Customers_Code] UNIQUE, [Name] nvarchar(100) NOT NULL)";

        // ---- login ----

        [Fact]
        public void LoginWithTheRightPasswordOpensMaster()
        {
            using (var conn = Open("master"))
            {
                Assert.Equal("master", conn.Database);
                // Checks the version string reported at login against the prefix 13.
                Assert.StartsWith("13.", conn.ServerVersion);
                Assert.Equal("master", Scalar(conn, "SELECT DB_NAME()"));
            }
        }

        [Fact]
        public void LoginWithAWrongPasswordFailsWith18456()
        {
            // Pooling is off, so Open makes its own login instead of going through a connection
            // pool.
            var cs = new SqlConnectionStringBuilder(TestServer.ConnectionString("master")) { Password = "wrong-" + TestServer.Password, Pooling = false };
            var e = Assert.Throws<SqlException>(() => new SqlConnection(cs.ConnectionString).Open());
            // 18456 is SQL Server's login-failed error number.
            Assert.Equal(18456, e.Number);
        }

        // ---- databases, identity, parameters ----

        [Fact]
        public void CreatedDatabaseHasAnIdAndTakesIdentityInsertsWithParameters()
        {
            // The new name is looked up from master, and DB_ID must come back as an int, not as
            // null.
            string db = TestServer.CreateDatabase("StandIn_");
            using (var master = Open("master"))
            using (var cmd = new SqlCommand("SELECT DB_ID(@name)", master))
            {
                cmd.Parameters.AddWithValue("@name", db);
                Assert.IsType<int>(cmd.ExecuteScalar());
            }
            using (var conn = Open(db))
            {
                Exec(conn, CustomersTable);
                for (int i = 1; i <= 2; i++)
                {
                    // Both statements run in one batch, so SCOPE_IDENTITY still sees the identity
                    // value the insert just generated. The loop expects 1 and then 2.
                    using (var cmd = new SqlCommand("INSERT INTO [dbo].[Customers] ([Code], [Name]) VALUES (@code, @name); SELECT SCOPE_IDENTITY();", conn))
                    {
                        cmd.Parameters.AddWithValue("@code", "C" + i);
                        // The non-ASCII name checks that nvarchar parameters round-trip.
                        cmd.Parameters.AddWithValue("@name", "Müşteri " + i);
                        object id = cmd.ExecuteScalar();
                        Assert.IsType<decimal>(id); // numeric(38,0), as SQL Server gives it
                        Assert.Equal(i, Convert.ToInt32(id));
                    }
                }
                // COUNT(*) comes back as a boxed int, so the direct cast works.
                Assert.Equal(2, (int)Scalar(conn, "SELECT COUNT(*) FROM Customers"));
            }
        }

        // ---- queries ----

        [Fact]
        public void TopOrderByAndJoinReturnTheRightRowsAndNames()
        {
            string db = TestServer.CreateDatabase("StandIn_");
            using (var conn = Open(db))
            {
                Exec(conn, CustomersTable);
                Exec(conn, "CREATE TABLE Orders (ID int IDENTITY PRIMARY KEY, CustomerId int NOT NULL REFERENCES Customers(ID), Total decimal(18,2) NOT NULL)");
                // Identity numbering makes A = 1, B = 2 and C = 3, which the CustomerId values in
                // the Orders insert refer to.
                Exec(conn, "INSERT INTO Customers (Code, Name) VALUES (N'A', N'İade Ltd'), (N'B', N'Beta'), (N'C', N'Gamma')");
                Exec(conn, "INSERT INTO Orders (CustomerId, Total) VALUES (1, 10), (2, 30), (3, 20), (2, 5)");
                // The totals are 10 (A), 30 (B), 20 (C) and 5 (B). Sorted descending, TOP (2)
                // keeps 30 for Beta and 20 for Gamma, so a third Read must return false.
                const string sql = "SELECT TOP (2) c.Name, o.Total AS OrderTotal FROM dbo.Orders o INNER JOIN dbo.Customers c ON c.ID = o.CustomerId ORDER BY o.Total DESC";
                using (var cmd = new SqlCommand(sql, conn))
                using (var r = cmd.ExecuteReader())
                {
                    // The column names come from the alias OrderTotal and from the bare column
                    // Name, not from the table prefixes.
                    Assert.Equal("Name", r.GetName(0));
                    Assert.Equal("OrderTotal", r.GetName(1));
                    Assert.True(r.Read());
                    Assert.Equal("Beta", r.GetString(0));
                    Assert.Equal(30m, r.GetDecimal(1));
                    Assert.True(r.Read());
                    Assert.Equal("Gamma", r.GetString(0));
                    Assert.False(r.Read());
                }
                // The pattern is lowercase while the stored name starts with a dotted capital İ.
                // Exactly one match is expected under the database's default collation.
                Assert.Equal(1, (int)Scalar(conn, "SELECT COUNT(*) FROM Customers WHERE Name LIKE N'%iade%'"));
            }
        }

        // ---- errors ----

        [Fact]
        public void DuplicateKeyFailsWith2627AndMissingTableWith208()
        {
            string db = TestServer.CreateDatabase("StandIn_");
            using (var conn = Open(db))
            {
                Exec(conn, CustomersTable);
                Exec(conn, "INSERT INTO Customers (Code, Name) VALUES ('X1', 'One')");
                // The failing insert must raise SqlException and leave the connection usable for
                // the next command.
                var dup = Assert.Throws<SqlException>(() => Exec(conn, "INSERT INTO Customers (Code, Name) VALUES ('X1', 'Two')"));
                Assert.Equal(2627, dup.Number);
                // 208 is the invalid-object-name error.
                var missing = Assert.Throws<SqlException>(() => Exec(conn, "SELECT * FROM dbo.NoSuchTable"));
                Assert.Equal(208, missing.Number);
                // Only the first insert is stored. Neither failure adds or removes a row.
                Assert.Equal(1, (int)Scalar(conn, "SELECT COUNT(*) FROM Customers"));
            }
        }

        // ---- transactions ----

        [Fact]
        public void RolledBackTransactionLeavesNoRow()
        {
            string db = TestServer.CreateDatabase("StandIn_");
            using (var conn = Open(db))
            {
                Exec(conn, CustomersTable);
                // Serializable is requested explicitly; the second transaction uses the default
                // level.
                using (var tx = conn.BeginTransaction(IsolationLevel.Serializable))
                {
                    Exec(conn, "INSERT INTO Customers (Code, Name) VALUES ('T1', 'Temp')", tx);
                    // Inside the transaction its own uncommitted insert is visible, giving 1.
                    Assert.Equal(1, (int)Scalar(conn, "SELECT COUNT(*) FROM Customers", tx));
                    tx.Rollback();
                }
                // After Rollback the command runs without tx, because the connection no longer has
                // a pending transaction. The count drops back to 0.
                Assert.Equal(0, (int)Scalar(conn, "SELECT COUNT(*) FROM Customers"));
                using (var tx = conn.BeginTransaction())
                {
                    Exec(conn, "INSERT INTO Customers (Code, Name) VALUES ('T2', 'Kept')", tx);
                    tx.Commit();
                }
                // Only the committed row remains, so the count is 1.
                Assert.Equal(1, (int)Scalar(conn, "SELECT COUNT(*) FROM Customers"));
            }
        }

        // ---- types ----

        [Fact]
        public void DecimalsDatesAndFlagsComeBackWithTheirClrTypes()
        {
            string db = TestServer.CreateDatabase("StandIn_");
            // The time has whole seconds, so it round-trips exactly through datetime's
            // 1/300-second precision and compares equal to the value read back.
            var when = new DateTime(2024, 2, 29, 13, 45, 30);
            using (var conn = Open(db))
            {
                Exec(conn, "CREATE TABLE Lines (ID int IDENTITY PRIMARY KEY, Price decimal(18,2) NOT NULL, VatRate decimal(5,2) NOT NULL, " +
                           "Created datetime NOT NULL, DueDate date NULL, IsPaid bit NOT NULL DEFAULT 0, Kind tinyint NOT NULL)");
                using (var cmd = new SqlCommand("INSERT INTO Lines (Price, VatRate, Created, DueDate, IsPaid, Kind) VALUES (@p, @v, @c, @d, @paid, @k)", conn))
                {
                    cmd.Parameters.AddWithValue("@p", 1234.56m);
                    // AddWithValue infers the SQL type from the CLR value: decimal for 18m, Bit
                    // for true, TinyInt for a byte.
                    cmd.Parameters.AddWithValue("@v", 18m);
                    cmd.Parameters.AddWithValue("@c", when);
                    // The type is set to Date explicitly; AddWithValue on a DateTime would infer
                    // DateTime. The value read back is midnight of that day.
                    cmd.Parameters.Add("@d", SqlDbType.Date).Value = when.Date;
                    cmd.Parameters.AddWithValue("@paid", true);
                    cmd.Parameters.AddWithValue("@k", (byte)3);
                    Assert.Equal(1, cmd.ExecuteNonQuery());
                }
                // The worked value is 1234.56 × 18 / 100 = 22222.08 / 100 = 222.2208. Assert.Equal
                // on decimals compares values, so any extra trailing zeros in the result's scale
                // do not matter.
                using (var cmd = new SqlCommand("SELECT Price, Price * VatRate / 100 AS Vat, Created, DueDate, IsPaid, Kind FROM Lines WHERE IsPaid = 1", conn))
                using (var r = cmd.ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal(1234.56m, r.GetDecimal(0));
                    Assert.Equal(222.2208m, r.GetDecimal(1));
                    // GetDataTypeName returns the server type name, which the assertion expects to
                    // be datetime.
                    Assert.Equal("datetime", r.GetDataTypeName(2));
                    Assert.Equal(when, r.GetDateTime(2));
                    Assert.Equal(when.Date, r.GetDateTime(3));
                    Assert.True(r.GetBoolean(4));
                    Assert.Equal((byte)3, r.GetByte(5));
                }
                // SqlDataAdapter.Fill builds the DataTable columns from the result's metadata.
                // These assertions check the CLR type chosen for decimal, datetime and bit.
                var table = new DataTable();
                using (var adapter = new SqlDataAdapter("SELECT Price, Created, IsPaid FROM Lines", conn))
                    adapter.Fill(table);
                Assert.Equal(typeof(decimal), table.Columns["Price"].DataType);
                Assert.Equal(typeof(DateTime), table.Columns["Created"].DataType);
                Assert.Equal(typeof(bool), table.Columns["IsPaid"].DataType);
            }
        }
        // ---- bulk copy ----

        [Fact]
        public void BulkCopyFillsATempTableThatAMergeCopiesOn()
        {
            string db = TestServer.CreateDatabase("StandIn_");
            var when = new DateTime(2025, 12, 31, 23, 59, 58);
            using (var conn = Open(db))
            {
                // Code is UNIQUE, so the merge matches each staging row to at most one Aliases row
                // by Code.
                Exec(conn, "CREATE TABLE Aliases (ID int IDENTITY PRIMARY KEY, Code int NOT NULL UNIQUE, Name nvarchar(50) NULL, Rate decimal(18,4) NULL, Since datetime NULL, Active bit NOT NULL)");
                Exec(conn, "INSERT INTO Aliases (Code, Name, Active) VALUES (2, N'eski', 0)");
                // The temp table lives in this connection's session only, which is why SqlBulkCopy
                // below is given the same connection. COLLATE DATABASE_DEFAULT makes Name take the
                // current database's collation instead of tempdb's.
                Exec(conn, "CREATE TABLE #Staging (Code int NOT NULL, Name nvarchar(50) COLLATE DATABASE_DEFAULT NULL, Rate decimal(18,4) NULL, Since datetime NULL, Active bit NOT NULL)");
                var rows = new DataTable();
                rows.Columns.Add("Code", typeof(int)); rows.Columns.Add("Name", typeof(string)); rows.Columns.Add("Rate", typeof(decimal));
                rows.Columns.Add("Since", typeof(DateTime)); rows.Columns.Add("Active", typeof(bool));
                rows.Rows.Add(1, "Çağrı Işık", 12.3456m, when, true);
                rows.Rows.Add(2, "yeni", -0.5m, when.Date, true);
                // DBNull.Value in a row is written as SQL NULL, which the nullable columns accept.
                rows.Rows.Add(3, DBNull.Value, DBNull.Value, DBNull.Value, false);
                // SqlBulkCopy(conn) uses the already open connection, so it can see #Staging.
                using (var bulk = new SqlBulkCopy(conn) { DestinationTableName = "#Staging" })
                {
                    // The mappings pair source and destination columns by name rather than by
                    // ordinal.
                    foreach (DataColumn c in rows.Columns) bulk.ColumnMappings.Add(c.ColumnName, c.ColumnName);
                    bulk.WriteToServer(rows);
                }
                using (var cmd = new SqlCommand("SELECT Code, Name, Rate, Since, Active FROM #Staging ORDER BY Code", conn))
                using (var r = cmd.ExecuteReader())
                {
                    Assert.True(r.Read());
                    // The indexer returns boxed values, and the array comparison checks each value
                    // together with its CLR type.
                    Assert.Equal(new object[] { 1, "Çağrı Işık", 12.3456m, when, true }, new[] { r[0], r[1], r[2], r[3], r[4] });
                    Assert.True(r.Read());
                    Assert.Equal(-0.5m, r.GetDecimal(2));
                    Assert.True(r.Read());
                    Assert.True(r.IsDBNull(1) && r.IsDBNull(2) && r.IsDBNull(3));
                    Assert.False(r.GetBoolean(4));
                }
                // The leading semicolon ends any previous statement, as a WITH clause requires.
                // ROW_NUMBER keeps one staging row per Code, so MERGE never matches a target row
                // twice. Code 2 exists, so Name and Active are updated while Rate and Since stay
                // unchanged. Codes 1 and 3 are inserted, giving 3 rows.
                Exec(conn, ";WITH S AS (SELECT *, ROW_NUMBER() OVER (PARTITION BY Code ORDER BY (SELECT NULL)) AS _rn FROM #Staging) " +
                           "MERGE [dbo].[Aliases] AS T USING (SELECT Code, Name, Rate, Since, Active FROM S WHERE _rn = 1) AS S ON T.Code = S.Code " +
                           "WHEN MATCHED THEN UPDATE SET T.Name = S.Name, T.Active = S.Active " +
                           "WHEN NOT MATCHED THEN INSERT (Code, Name, Rate, Since, Active) VALUES (S.Code, S.Name, S.Rate, S.Since, S.Active);");
                // The generic Assert.Equal compares the boxed int from Scalar with 3 through
                // Equals, so no cast is needed.
                Assert.Equal(3, Scalar(conn, "SELECT COUNT(*) FROM Aliases"));
                Assert.Equal("yeni", Scalar(conn, "SELECT Name FROM Aliases WHERE Code = 2"));
                Assert.Equal(when, Scalar(conn, "SELECT Since FROM Aliases WHERE Code = 1"));
            }
        }
    }
}
