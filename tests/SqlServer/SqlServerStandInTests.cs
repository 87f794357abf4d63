// Tests of the SQL Server stand-in (stubs/SqlServer): the unchanged SqlClient and EF6 against it, and the
// T-SQL translation rules, one test per construct group. Expected values are what SQL Server returns.
// They need the stand-in running (bash stubs/SqlServer/run.sh start); ESHOP5_SQLSERVER may give another
// connection string.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.SqlServer
{
    /// <summary>
    /// Maps the table that the EF test creates with raw SQL. Each property name matches a column
    /// name, so no column attributes are needed.
    /// </summary>
    [Table("tsqltest_goods")]
    public class TestGoods
    {
        /// <summary>
        /// Identity key: EF leaves id out of the INSERT and reads the generated value back into the
        /// entity after SaveChanges.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)] public int id { get; set; }
        public string item_name { get; set; }
        public decimal price { get; set; }
        public bool enabled { get; set; }
        public DateTime? oper_date { get; set; }
    }

    public class TestGoodsContext : DbContext
    {
        /// <summary>
        /// A null initializer stops EF6 from creating or checking the database on first use. The
        /// test creates and drops tsqltest_goods itself.
        /// </summary>
        static TestGoodsContext() { Database.SetInitializer<TestGoodsContext>(null); }
        public TestGoodsContext() : base(StandIn.ConnectionString) { }
        public DbSet<TestGoods> Goods { get; set; }
    }

    /// <summary>
    /// Result shape for Database.SqlQuery. EF fills it by matching column names, so the raw SQL has
    /// to alias its columns to codeName and qty.
    /// </summary>
    public class ItemRow { public string codeName { get; set; } public int qty { get; set; } }

    internal static class StandIn
    {
        /// <summary>
        /// The environment variable replaces the whole default connection string when it is set.
        /// </summary>
        public static string ConnectionString =>
            Environment.GetEnvironmentVariable("ESHOP5_SQLSERVER") ?? "Data Source=127.0.0.1,1433;Initial Catalog=ESHOP5;User ID=sa;Password=eshop5;";

        /// <summary>Runs the batches in one transaction that is rolled back, and returns the last result set.</summary>
        public static DataTable Query(params string[] batches)
        {
            // Every batch runs on one connection inside one transaction. Each result set becomes
            // another table in the same DataSet, and the last table added is returned. The
            // rollback means fixture tables never outlive a call, so every test can create
            // tsqltest_item again.
            using (var c = new SqlConnection(ConnectionString))
            {
                c.Open();
                using (var tx = c.BeginTransaction())
                {
                    var ds = new DataSet();
                    // SqlClient rejects a command on a connection with an open transaction unless
                    // the command is given that transaction, so each command gets tx.
                    foreach (var b in batches) new SqlDataAdapter(new SqlCommand(b, c, tx)).Fill(ds);
                    tx.Rollback();
                    return ds.Tables[ds.Tables.Count - 1];
                }
            }
        }

        /// <summary>
        /// First column of the first row of the last result set.
        /// </summary>
        public static object Scalar(string sql) => Query(sql).Rows[0][0];

        /// <summary>A SQL text of the project, with its tables renamed to the test's own.</summary>
        public static string Renamed(string sql, params string[] tables)
        {
            // The \b boundaries stop a name from matching inside a longer identifier, because
            // underscores are word characters. A dot or bracket before the name still counts as a
            // boundary, so dbo.t_rm_vip_rebate becomes dbo.tsqltest_t_rm_vip_rebate and
            // [t_rm_vip_saveset] becomes [tsqltest_t_rm_vip_saveset].
            foreach (var t in tables) sql = Regex.Replace(sql, @"\b" + t + @"\b", "tsqltest_" + t);
            return sql;
        }
    }

    public class SqlServerStandInTests
    {
        /// <summary>
        /// Three rows whose values drive the expected results below. item_clsno is '0101', '0102'
        /// and '02'. qty is 10, NULL and 5. flag is 1, 0 and 1. status is '1', '0' and NULL. Only
        /// 1001 and 1002 have dates.
        /// </summary>
        private const string Fixture = @"
            CREATE TABLE tsqltest_item (item_no varchar(20) NOT NULL PRIMARY KEY, item_name nvarchar(50) NULL, item_clsno varchar(6) NULL,
                price numeric(16,4) NOT NULL DEFAULT ((0)), qty int NULL, flag bit NOT NULL DEFAULT ((1)), status char(1) NULL, oper_date datetime NULL,
                build_date char(8) NULL);
            INSERT INTO tsqltest_item (item_no, item_name, item_clsno, price, qty, flag, status, oper_date, build_date) VALUES
                ('1001', N'苹果', '0101', 3.5, 10, 1, '1', '2024-03-05 13:04:05.123', '20240305'),
                ('1002', N'香蕉', '0102', 2.25, NULL, 0, '0', '2024-02-29 00:00:00', '20240229'),
                ('2001', 'Pear', '02', 10, 5, 1, NULL, NULL, NULL)";

        [Fact]
        public void SqlClient_parameters_types_output_transactions_and_errors()
        {
            using (var c = new SqlConnection(StandIn.ConnectionString))
            {
                c.Open();
                // The table is created outside any transaction, so it persists until the finally
                // block drops it. A leftover table from an earlier run is dropped first.
                new SqlCommand("DROP TABLE IF EXISTS tsqltest_item;" + Fixture, c).ExecuteNonQuery();
                try
                {
                    // LIKE '01%' matches 1001 and 1002, so the UPDATE touches two rows. 1001 goes
                    // from 10 to 11, and 1002 stays NULL because NULL + 1 is NULL. The count of
                    // qty > 1 is then 11 and 5, which gives 2.
                    var cmd = new SqlCommand("UPDATE tsqltest_item SET qty = qty + @d WHERE item_clsno LIKE @cls; SELECT @n = COUNT(*) FROM tsqltest_item WHERE qty > @d", c);
                    cmd.Parameters.Add("@d", SqlDbType.Int).Value = 1;
                    cmd.Parameters.Add("@cls", SqlDbType.VarChar, 10).Value = "01%";
                    var n = cmd.Parameters.Add("@n", SqlDbType.Int);
                    n.Direction = ParameterDirection.Output;
                    // The connection now has a transaction, so the command has to be enlisted in
                    // it before it runs.
                    using (var tx = c.BeginTransaction(IsolationLevel.ReadUncommitted))
                    {
                        cmd.Transaction = tx;
                        Assert.Equal(2, cmd.ExecuteNonQuery());   // the UPDATE's rows; a SELECT is not counted
                        // An output parameter's Value is only filled once the command has
                        // executed.
                        Assert.Equal(2, n.Value);
                        tx.Rollback();
                    }
                    // 10 rather than 11 shows that the rollback undid the UPDATE.
                    Assert.Equal(10, new SqlCommand("SELECT qty FROM tsqltest_item WHERE item_no = '1001'", c).ExecuteScalar());

                    var ds = new DataSet();
                    // Each column checks one SQL type's CLR mapping: numeric and money to decimal,
                    // bit to bool, date to DateTime, bigint to long, float to double,
                    // uniqueidentifier to Guid, and binary to byte[]. qty * 2 is 10 * 2 = 20.
                    new SqlDataAdapter(@"SELECT item_name, price, flag, oper_date, CAST(oper_date AS date) AS d, CAST(1 AS bigint) AS big, CAST(2.5 AS float) AS f,
                        CAST(7 AS money) AS m, CAST('6F9619FF-8B86-D011-B42D-00C04FC964FF' AS uniqueidentifier) AS g, 0x0102 AS bin, qty * 2
                        FROM tsqltest_item WHERE item_no = '1001'; SELECT COUNT(*) FROM tsqltest_item", c).Fill(ds);
                    var r = ds.Tables[0].Rows[0];
                    Assert.Equal("苹果", r["item_name"]);
                    Assert.Equal(3.5m, r["price"]);
                    Assert.Equal(true, r["flag"]);
                    Assert.Equal(new DateTime(2024, 3, 5, 13, 4, 5, 123), r["oper_date"]);
                    Assert.Equal(new DateTime(2024, 3, 5), r["d"]);
                    Assert.Equal(1L, r["big"]);
                    Assert.Equal(2.5, r["f"]);
                    Assert.Equal(7m, r["m"]);
                    Assert.Equal(Guid.Parse("6F9619FF-8B86-D011-B42D-00C04FC964FF"), r["g"]);
                    Assert.Equal(new byte[] { 1, 2 }, r["bin"]);
                    // DataTable gives the unnamed column the default name Column1.
                    Assert.Equal(20, r["Column1"]);                      // no name, as SQL Server
                    // The second SELECT of the same command is filled as a second table.
                    Assert.Equal(3, ds.Tables[1].Rows[0][0]);            // COUNT(*) is int

                    // '1001' already exists as the primary key, so SQL Server's duplicate-key
                    // error number is expected.
                    var ex = Assert.Throws<SqlException>(() => new SqlCommand("INSERT INTO tsqltest_item (item_no) VALUES ('1001')", c).ExecuteNonQuery());
                    Assert.Equal(2627, ex.Number);
                    // Querying a table that does not exist must give the matching SQL Server error
                    // number.
                    Assert.Equal(208, Assert.Throws<SqlException>(() => new SqlCommand("SELECT * FROM tsqltest_none", c).ExecuteScalar()).Number);
                }
                finally { new SqlCommand("DROP TABLE tsqltest_item", c).ExecuteNonQuery(); }
            }
        }

        [Fact]
        public void EntityFramework_saves_queries_pages_and_runs_raw_sql()
        {
            using (var c = new SqlConnection(StandIn.ConnectionString))
            {
                c.Open();
                // The table is built and the connection closed before the context opens its own
                // connection. The money column maps to the decimal price property.
                new SqlCommand(@"DROP TABLE IF EXISTS tsqltest_goods; CREATE TABLE [dbo].[tsqltest_goods]([id] [int] IDENTITY(1,1) NOT NULL, [item_name] [nvarchar](50) NULL,
                    [price] [money] NOT NULL, [enabled] [bit] NOT NULL, [oper_date] [datetime] NULL, CONSTRAINT [PK_tsqltest_goods] PRIMARY KEY CLUSTERED ([id] ASC))", c).ExecuteNonQuery();
            }
            try
            {
                using (var db = new TestGoodsContext())
                {
                    var a = new TestGoods { item_name = "苹果", price = 3.5m, enabled = true, oper_date = new DateTime(2024, 3, 5) };
                    db.Goods.Add(a);
                    db.Goods.Add(new TestGoods { item_name = "香蕉", price = 1.25m, enabled = false });
                    db.Goods.Add(new TestGoods { item_name = "Pear", price = 2m, enabled = true });
                    Assert.Equal(3, db.SaveChanges());
                    // The table was just recreated, so the first identity value is 1.
                    Assert.Equal(1, a.id);                                 // identity read back through scope_identity()

                    a.price = 4m;
                    // Single runs a query to load Pear, and Remove marks it for deletion. Together
                    // with the price change that makes two changes.
                    db.Goods.Remove(db.Goods.Single(x => x.item_name == "Pear"));
                    Assert.Equal(2, db.SaveChanges());

                    Assert.Equal("苹果", db.Goods.Single(x => x.item_name.StartsWith("苹") && x.enabled).item_name);
                    // EF6 requires an OrderBy before Skip. Ordered by id, the rows are 苹果 then 香蕉,
                    // so skipping one leaves 香蕉.
                    Assert.Equal(new[] { "香蕉" }, db.Goods.OrderBy(x => x.id).Skip(1).Take(5).Select(x => x.item_name).ToArray());
                    // Only 苹果 has an oper_date, and its price is now 4.
                    Assert.Equal(4m, db.Goods.Where(x => x.oper_date != null).Sum(x => x.price));

                    // @p0 is 2, the id of 香蕉. Its price of 1.25 casts to the int 1.
                    var rows = db.Database.SqlQuery<ItemRow>("SELECT item_name AS codeName, CAST(price AS int) AS qty FROM tsqltest_goods WHERE id = @p0", 2).ToList();
                    Assert.Equal("香蕉", rows.Single().codeName);
                    Assert.Equal(1, rows.Single().qty);                   // CONVERT to int truncates
                    // After the delete, only 苹果 at 4 and 香蕉 at 1.25 remain, and both are above 1.
                    Assert.Equal(2, db.Database.ExecuteSqlCommand("UPDATE tsqltest_goods SET item_name = item_name + '!' WHERE price > @p0", 1));
                }
            }
            finally
            {
                using (var c = new SqlConnection(StandIn.ConnectionString)) { c.Open(); new SqlCommand("DROP TABLE tsqltest_goods", c).ExecuteNonQuery(); }
            }
        }

        [Fact]
        public void Isnull_strings_and_implicit_conversions()
        {
            // Every column reads the 1002 row: qty NULL, status '0', clsno '0102', build_date
            // '20240229', flag 0. Strings compared with or used beside numbers are converted to
            // the number's type.
            var r = StandIn.Query(Fixture, @"DECLARE @blank varchar(10) = ''; SELECT ISNULL(qty, '') AS a, ISNULL(status, 0) AS b, LEFT(item_clsno, 2) + '-' + RIGHT(item_no, 2) AS c,
                LEN('ab  ') AS d, CHARINDEX('B', 'abc') AS e, SUBSTRING(build_date, 5, 2) AS f, N'中' + item_name AS g,
                CASE WHEN flag = 1 THEN '' ELSE 5 END AS h, (SELECT COUNT(*) FROM tsqltest_item WHERE item_no > 1500) AS i,
                (SELECT COUNT(*) FROM tsqltest_item WHERE status = 1) AS j, LEFT(build_date, 4) + '-' + SUBSTRING(build_date, 5, 2) AS k,
                ISNULL(qty, 2.7) AS l, (SELECT ISNULL(d.n, 0.0) FROM (SELECT SUM(CASE WHEN flag = 1 THEN 1 ELSE 0 END) AS n FROM tsqltest_item WHERE 1 = 0) d) AS m,
                (SELECT COUNT(*) FROM tsqltest_item WHERE oper_date <> '') AS n,
                CASE WHEN (SELECT item_clsno FROM tsqltest_item WHERE item_no = '2001') > 0 THEN (SELECT item_clsno FROM tsqltest_item WHERE item_no = '2001') ELSE 0 END AS o,
                (SELECT MIN(price * item_clsno) FROM tsqltest_item) AS p, item_clsno / 4 AS q, 1 - status AS r, item_clsno % 100 AS u,
                (SELECT COUNT(*) FROM tsqltest_item WHERE oper_date BETWEEN ' ' AND '2024-03-01') AS s, (SELECT COUNT(*) FROM tsqltest_item WHERE qty > @blank) AS t
                FROM tsqltest_item WHERE item_no = '1002'").Rows[0];
            Assert.Equal(0, r["a"]);
            Assert.Equal("0", r["b"]);
            Assert.Equal("01-02", r["c"]);
            // LEN ignores trailing spaces, so 'ab  ' has length 2.
            Assert.Equal(2, r["d"]);
            // CHARINDEX finds 'B' in 'abc' at position 2, so the comparison is case-insensitive.
            Assert.Equal(2, r["e"]);
            Assert.Equal("02", r["f"]);
            Assert.Equal("中香蕉", r["g"]);
            // flag is 0, so the ELSE branch is taken. The CASE takes int from 5 over ''.
            Assert.Equal(5, r["h"]);
            // item_no is converted to int, and only 2001 is greater than 1500.
            Assert.Equal(1, r["i"]);
            // status '1' converts to 1 and matches, '0' does not, and the NULL status fails the
            // comparison.
            Assert.Equal(1, r["j"]);
            Assert.Equal("2024-02", r["k"]);
            Assert.Equal(2, r["l"]);                                   // ISNULL has its first argument's type
            // SUM over no rows is NULL. ISNULL keeps the SUM's int type, so the result is int 0,
            // not 0.0.
            Assert.Equal(0, r["m"]);
            Assert.Equal(2, r["n"]);                                   // '' is 1900-01-01
            Assert.Equal(2, r["o"]);                                   // int outranks the subquery's varchar
            // The products are 3.5 * 101 = 353.5, 2.25 * 102 = 229.5 and 10 * 2 = 20, so the
            // minimum is 20.
            Assert.Equal(20m, r["p"]);                                 // a varchar operand takes the number's type
            // '0102' becomes 102, and integer division by 4 gives 25.
            Assert.Equal(25, r["q"]);
            Assert.Equal(1, r["r"]);
            // 102 % 100 is 2. For r above, 1 - '0' is 1.
            Assert.Equal(2, r["u"]);
            Assert.Equal(1, r["s"]);                                   // ' ' is 1900-01-01 between dates
            Assert.Equal(2, r["t"]);                                   // a string variable '' is 0 beside an int
        }

        [Fact]
        public void Subquery_of_a_grouped_query_uses_the_grouped_expression()
        {
            // Rtm/RptCustomerConsumeBranchAppService.cs: the outer group's LEFT(col, n), qualified, beside the inner table's own column
            var t = StandIn.Query(Fixture, @"SELECT LEFT(item_clsno, 2) AS cls, COUNT(*) AS n,
                (SELECT COUNT(*) FROM tsqltest_item x WHERE LEFT(tsqltest_item.item_clsno, 2) = LEFT(item_clsno, 2) AND x.flag = 1) AS on_sale
                FROM tsqltest_item GROUP BY LEFT(item_clsno, 2) ORDER BY cls");
            // Group 01 holds 1001 and 1002, and only 1001 has flag 1. Group 02 holds 2001, which
            // has flag 1.
            Assert.Equal(new[] { "01:2:1", "02:1:1" }, t.Rows.Cast<DataRow>().Select(x => x["cls"] + ":" + x["n"] + ":" + x["on_sale"]).ToArray());
        }

        [Fact]
        public void Unions_and_inserts_convert_to_the_type_of_higher_precedence()
        {
            // The union's column is datetime, so '' converts to 1900-01-01 in the second row.
            var t = StandIn.Query(Fixture, "SELECT oper_date FROM tsqltest_item WHERE item_no = '1002' UNION ALL SELECT ''");
            Assert.Equal(new DateTime(1900, 1, 1), t.Rows[1][0]);
            // int outranks varchar, so '02' becomes 2 beside qty 5.
            t = StandIn.Query(Fixture, "SELECT item_clsno AS v FROM tsqltest_item WHERE item_no = '2001' UNION ALL SELECT qty FROM tsqltest_item WHERE item_no = '2001'");
            Assert.Equal(new object[] { 2, 5 }, t.Rows.Cast<DataRow>().Select(x => x["v"]).ToArray());
            // Rpt/ChartMonthDaySaleAnalysisAppService.cs: a varchar column inserted into an int column
            var r = StandIn.Query(Fixture, @"DECLARE @t TABLE (id int, d datetime, f float);
                INSERT INTO @t SELECT item_clsno, '', '' FROM tsqltest_item WHERE item_no = '1001'; SELECT * FROM @t").Rows[0];
            Assert.Equal(101, r["id"]);
            Assert.Equal(new DateTime(1900, 1, 1), r["d"]);
            Assert.Equal(0.0, r["f"]);
        }

        [Fact]
        public void Rowversion_is_set_on_every_insert_and_update()
        {
            // A timestamp column is filled by the server on every insert and update. The batch
            // snapshots the stamps into #before, updates only row 1, and joins the two sets.
            var t = StandIn.Query(@"CREATE TABLE tsqltest_rv (id int NOT NULL PRIMARY KEY, memo varchar(10) NULL, time_stamp timestamp NOT NULL);
                INSERT INTO tsqltest_rv (id, memo) VALUES (1, 'a'), (2, 'b');
                SELECT id, time_stamp INTO #before FROM tsqltest_rv;
                UPDATE tsqltest_rv SET memo = 'c' WHERE id = 1;
                SELECT r.id, b.time_stamp AS old_stamp, r.time_stamp AS new_stamp FROM tsqltest_rv r JOIN #before b ON b.id = r.id ORDER BY r.id");
            var stamps = t.Rows.Cast<DataRow>().Select(x => (byte[])x["new_stamp"]).ToArray();
            Assert.All(stamps, s => Assert.Equal(8, s.Length));
            // Row 1 was updated, so its stamp changed. Row 2 was not, so its stamp is the same.
            Assert.NotEqual(stamps[0], (byte[])t.Rows[0]["old_stamp"]);
            Assert.Equal(stamps[1], (byte[])t.Rows[1]["old_stamp"]);
            // Rowversion bytes are big-endian, so they are reversed before BitConverter reads them
            // on a little-endian machine. The later update gives row 1 the larger value.
            Assert.True(BitConverter.ToUInt64(stamps[0].Reverse().ToArray(), 0) > BitConverter.ToUInt64(stamps[1].Reverse().ToArray(), 0));
        }

        [Fact]
        public void Convert_styles_and_casts()
        {
            // varchar(10) cuts style 120 down to the date part. Style 114 uses a colon before the
            // milliseconds, and the default style pads single-digit days and hours with a space.
            var r = StandIn.Query(@"DECLARE @d datetime = '2024-03-05 13:04:05.123';
                SELECT CONVERT(varchar(10), @d, 120) AS a, CONVERT(varchar(19), @d, 20) AS b, CONVERT(varchar(23), @d, 121) AS c,
                CONVERT(char(10), @d, 111) AS d, CONVERT(varchar(8), @d, 112) AS e, CONVERT(varchar(12), @d, 114) AS f,
                CONVERT(numeric(16,4), '1.23456') AS g, CONVERT(int, 2.7) AS h, CONVERT(varchar(10), 12.50) AS i,
                CAST('20240105' AS datetime) AS j, CAST(3 AS decimal(18,2)) AS k, CONVERT(varchar(20), @d) AS l,
                CONVERT(varchar(200), CONVERT(varbinary(200), '0000.02'), 2) AS m, CAST(CONVERT(varbinary(200), '303030302E3032', 2) AS varchar(100)) AS n").Rows[0];
            Assert.Equal("2024-03-05", r["a"]);
            Assert.Equal("2024-03-05 13:04:05", r["b"]);
            Assert.Equal("2024-03-05 13:04:05.123", r["c"]);
            Assert.Equal("2024/03/05", r["d"]);
            Assert.Equal("20240305", r["e"]);
            Assert.Equal("13:04:05:123", r["f"]);
            // Converting to numeric(16,4) rounds 1.23456 to 1.2346. In contrast, CONVERT to int
            // truncates 2.7 to 2.
            Assert.Equal(1.2346m, r["g"]);
            Assert.Equal(2, r["h"]);
            // The literal 12.50 keeps its scale of 2 when converted to text.
            Assert.Equal("12.50", r["i"]);
            Assert.Equal(new DateTime(2024, 1, 5), r["j"]);
            Assert.Equal(3.00m, r["k"]);
            Assert.Equal("Mar  5 2024  1:04PM", r["l"]);
            // Style 2 writes the bytes of '0000.02' as hex without a 0x prefix. The next column
            // parses that hex back into the same text.
            Assert.Equal("303030302E3032", r["m"]);                    // binary as hex (style 2) and back
            Assert.Equal("0000.02", r["n"]);
        }

        [Fact]
        public void Date_functions()
        {
            // DATEDIFF counts boundaries crossed, not elapsed time. From Feb 28 23:00 to Mar 1
            // 01:00 two midnights are crossed, which gives 2, and Dec 31 to Jan 1 crosses one
            // month boundary.
            var r = StandIn.Query(@"DECLARE @d datetime = '2024-01-31 10:30:00';
                SELECT DATEADD(month, 1, @d) AS a, DATEADD(dd, -1, '2024-03-01') AS b, DATEDIFF(day, '2024-02-28 23:00', '2024-03-01 01:00') AS c,
                DATEDIFF(month, '2023-12-31', '2024-01-01') AS d, DATEDIFF(year, @d, '2025-01-01') AS e, DATEPART(weekday, @d) AS f, @@DATEFIRST AS g,
                YEAR(@d) * 10000 + MONTH(@d) * 100 + DAY(@d) AS h, DATEPART(hh, @d) AS i, @d - 1 AS j,
                DAY(DATEADD(mm, 1, @d) - DAY(DATEADD(mm, 1, @d))) AS k, DATEDIFF(day, GETDATE(), DATEADD(day, 2, GETDATE())) AS l").Rows[0];
            // Adding a month to Jan 31 gives Feb 29 in leap-year 2024, kept within the month's
            // last day.
            Assert.Equal(new DateTime(2024, 2, 29, 10, 30, 0), r["a"]);
            Assert.Equal(new DateTime(2024, 2, 29), r["b"]);
            Assert.Equal(2, r["c"]);
            Assert.Equal(1, r["d"]);
            Assert.Equal(1, r["e"]);
            Assert.Equal(4, r["f"]);                                   // Wednesday, with DATEFIRST 7
            Assert.Equal(7, r["g"]);
            Assert.Equal(20240131, r["h"]);
            Assert.Equal(10, r["i"]);
            // Subtracting an int from a datetime subtracts that many days.
            Assert.Equal(new DateTime(2024, 1, 30, 10, 30, 0), r["j"]);
            // DATEADD gives Feb 29, and subtracting DAY(Feb 29) = 29 days lands on Jan 31.
            Assert.Equal(31, r["k"]);                                  // last day of the month
            Assert.Equal(2, r["l"]);
        }

        [Fact]
        public void Math_functions_keep_their_argument_type()
        {
            // Vip/RptVipStructuralAnalysisQueryMomAppService.cs: CEILING of an int expression is an int
            var r = StandIn.Query(Fixture, @"SELECT CEILING((280 - DATEDIFF(day, GETDATE(), DATEADD(day, 100, GETDATE()))) / 7) AS a, FLOOR(qty / 4) AS b,
                ROUND(1234, -2) AS c, ABS(-qty) AS d, SIGN(-qty) AS e, POWER(2, 10) AS f, CEILING(price) AS g, FLOOR(1.5e0) AS h,
                ROUND(CAST(2.345 AS real), 1) AS i, CEILING(item_clsno) AS j, ROUND(price, 1, 1) AS k
                FROM tsqltest_item WHERE item_no = '1001'").Rows[0];
            Assert.Equal(25, r["a"]);
            Assert.Equal(2, r["b"]);
            Assert.Equal(1200, r["c"]);
            Assert.Equal(10, r["d"]);
            Assert.Equal(-1, r["e"]);
            Assert.Equal(1024, r["f"]);
            // CEILING of numeric 3.5 stays numeric, which gives 4. FLOOR of the float 1.5e0 stays
            // float, which gives 1.0.
            Assert.Equal(4m, r["g"]);
            Assert.Equal(1.0, r["h"]);
            // A real argument yields a real, so the expected value is the float 2.3.
            Assert.Equal(2.3f, r["i"]);
            Assert.Equal(101.0, r["j"]);                               // a string converts to float
            // The third argument 1 truncates instead of rounding, and 3.5 is already exact at one
            // decimal.
            Assert.Equal(3.5m, r["k"]);
        }

        [Fact]
        public void Top_nolock_brackets_cte_paging_and_null_order()
        {
            // SET statements return no result set, so the last table is the paged SELECT. Ordering
            // status ASC puts NULL first: 2001 (NULL), then 1002 ('0'), then 1001 ('1').
            var t = StandIn.Query(Fixture, @"set ARITHABORT ON;  WITH det AS(SELECT TOP 10 [i].[item_no], i.status FROM [dbo].[tsqltest_item] AS [i] WITH(NOLOCK)),
                ret AS (SELECT ROW_NUMBER() OVER(ORDER BY status ASC) AS rn, * FROM det WHERE 1=1 ) SELECT * FROM ret WHERE 1=1  AND rn >= 1 AND rn <= 2 ; set ARITHABORT OFF ");
            Assert.Equal(new[] { "2001", "1002" }, t.Rows.Cast<DataRow>().Select(x => (string)x["item_no"]).ToArray());   // NULL sorts first
            // ROW_NUMBER returns bigint.
            Assert.Equal(1L, t.Rows[0]["rn"]);
            // No price exceeds 100, so NOT EXISTS holds. Ordering by price DESC puts 2001 at 10
            // first.
            Assert.Equal("2001", StandIn.Scalar(Fixture + "; SELECT TOP 1 item_no FROM tsqltest_item WITH(NOLOCK) WHERE NOT EXISTS(SELECT TOP 1 1 FROM tsqltest_item x WHERE x.price > 100) ORDER BY price DESC, item_no"));
            // '[香]%' is a one-character class. It matches 香蕉, and the N'%果%' pattern matches 苹果.
            Assert.Equal(new[] { "1001", "1002" }, StandIn.Query(Fixture, "SELECT item_no FROM tsqltest_item WHERE item_name LIKE N'%果%' OR item_name LIKE '[香]%' ORDER BY item_no").Rows.Cast<DataRow>().Select(x => (string)x[0]).ToArray());
        }

        [Fact]
        public void Project_report_sql_texts_run()
        {
            const string tables = @"
                CREATE TABLE t_rm_vip_saveset (branch_no varchar(8), viptype_list varchar(200), start_amt numeric(16,2), send_amt numeric(16,2), begin_date datetime, end_date datetime);
                INSERT INTO t_rm_vip_saveset VALUES ('ALL', '01|02', 100, 10, DATEADD(day, -1, GETDATE()), DATEADD(day, 1, GETDATE())),
                    ('0001', 'ALL', 50, 30, GETDATE(), GETDATE()), ('0001', '1', 50, 99, GETDATE(), GETDATE()), ('0001', 'ALL', 50, 77, '2000-01-01', '2000-12-31');
                CREATE TABLE t_rm_vip_rebate (card_id varchar(20), send_flag char(1), inverse_flag char(1), send_date datetime, oper_type char(1));
                INSERT INTO t_rm_vip_rebate VALUES ('A1', '0', NULL, GETDATE(), 'A'), ('A2', '0', '1', GETDATE(), 'A'), ('A3', '0', '0', DATEADD(day, 1, GETDATE()), 'A');
                CREATE TABLE t_da_jxc_month (oper_date char(6), item_no varchar(20), avg_profit_amt numeric(16,4));
                CREATE TABLE t_bd_item_info (item_no varchar(20), item_clsno varchar(6));
                CREATE TABLE t_bd_item_cls (item_clsno varchar(6), item_clsname varchar(40));
                CREATE TABLE t_da_sale_target (year_month varchar(7), code_id varchar(6), profit_amt numeric(16,4), time_type char(1), plan_type char(1));
                INSERT INTO t_da_jxc_month VALUES ('202403', '1', 5), ('202403', '2', 7), ('202404', '1', 100);
                INSERT INTO t_bd_item_info VALUES ('1', '0101'), ('2', '02');
                INSERT INTO t_bd_item_cls VALUES ('01', N'水果'), ('02', N'其他');
                INSERT INTO t_da_sale_target VALUES ('2024-03', '01', 50, '0', '1'), ('2024-05', '02', 20, '0', '1')";
            // Each of these names in the texts below gets the tsqltest_ prefix.
            string[] names = { "t_rm_vip_saveset", "t_rm_vip_rebate", "t_da_jxc_month", "t_bd_item_info", "t_bd_item_cls", "t_da_sale_target" };

            // Vip/ValueCardBatchRechargeAppService.cs (non-vip branch, vip type given)
            string saveset = @"select max(send_amt) from [t_rm_vip_saveset] where 1=1  and (branch_no='ALL' or branch_no like @BranchNo)  and ( viptype_list='ALL' or charindex('|' + @VipType + '|','|'+rtrim(viptype_list)+'|') > 0 )  and start_amt <= @RechareAmt    and datediff(day,getdate(),begin_date) <=0 and datediff(day,getdate(),end_date) >=0   ";
            // Adm/LogInAppService_Back.cs
            string rebate = @"SELECT distinct card_id FROM dbo.t_rm_vip_rebate
			WHERE send_flag='0' AND ISNULL(inverse_flag,'0')='0' AND CONVERT(VARCHAR(10),send_date,121)<=CONVERT(VARCHAR(10),GETDATE(),121) AND oper_type='A'";
            // Phone/ChartItemClsTargetAnalysisAppService.cs (monthly profit, no extra condition)
            string target = @"SELECT SUM(target_amt) AS target_amt,SUM(sale_amt) AS sale_amt from(select a.year_month,a.code_id,b.item_clsname as cls_name,a.profit_amt as target_amt,
    isnull(
    (	
        Select sum(avg_profit_amt) 
        from t_da_jxc_month e with(nolock)
        inner join t_bd_item_info f with(nolock) on e.item_no=f.item_no
        where (left(e.oper_date,4)+'-'+substring(e.oper_date,5,2)) = a.year_month and left(f.item_clsno,LEN(b.item_clsno)) = b.item_clsno
    ),0.00) as sale_amt 
    from t_da_sale_target a with(nolock)
    inner join t_bd_item_cls b with(nolock) on a.code_id=b.item_clsno
    where a.time_type='0' and a.plan_type='1' ) SS";

            using (var c = new SqlConnection(StandIn.ConnectionString))
            {
                c.Open();
                // Everything runs in one transaction that is rolled back, so the renamed tables
                // never persist.
                using (var tx = c.BeginTransaction(IsolationLevel.ReadUncommitted))
                {
                    new SqlCommand(StandIn.Renamed(tables, names), c, tx).ExecuteNonQuery();
                    var cmd = new SqlCommand(StandIn.Renamed(saveset, names), c, tx);
                    cmd.Parameters.AddRange(new[] { new SqlParameter("@RechareAmt", 120m), new SqlParameter("@BranchNo", "0001%"), new SqlParameter("@VipType", "01") });
                    // Only the first two saveset rows qualify. The 'ALL' row with '01|02' gives
                    // 10, and the '0001' row with 'ALL' dated today gives 30. The '1' row fails
                    // the '|01|' search, and the 2000 row is out of date range. The maximum is 30.
                    Assert.Equal(30m, cmd.ExecuteScalar());

                    var cards = new DataTable();
                    new SqlDataAdapter(new SqlCommand(StandIn.Renamed(rebate, names), c, tx)).Fill(cards);
                    // A2 has inverse_flag '1', and A3 is sent tomorrow. A1's NULL flag counts as
                    // '0'. Style 121 cut to 10 characters compares dates only.
                    Assert.Equal(new[] { "A1" }, cards.Rows.Cast<DataRow>().Select(x => (string)x[0]).ToArray());

                    var sums = new DataTable();
                    new SqlDataAdapter(new SqlCommand(StandIn.Renamed(target, names), c, tx)).Fill(sums);
                    // The targets 50 and 20 sum to 70. Only 2024-03 with class 01 has month data,
                    // from item 1 with class 0101. That gives 5, and the other row's NULL becomes
                    // 0.00.
                    Assert.Equal(70m, sums.Rows[0]["target_amt"]);
                    Assert.Equal(5m, sums.Rows[0]["sale_amt"]);
                    tx.Rollback();
                }
            }
        }
    }
}
