// Tests of the SQL Server stand-in (stubs/SqlServer) for what the code runs beyond single statements: batches
// with variables and control flow, temp and ## tables, stored procedures, user functions, table-valued
// parameters and the T-SQL that PostgreSQL spells differently (PIVOT, FOR XML PATH, APPLY, xml methods).
// Each test makes its own procedures, functions and types; expected values are what SQL Server returns.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.SqlServer
{
    /// <summary>
    /// The tests need a server reachable at StandIn.ConnectionString. The setups create tables
    /// under tsqltest_ names, and the application's own SQL goes through StandIn.Renamed with the
    /// bare names it uses. Objects made inside a transaction go away with its rollback; the
    /// global-table procedure, made without one, is dropped in a finally block.
    /// </summary>
    public class SqlServerStandInProcedureTests
    {
        /// <summary>
        /// Returns an open connection that the caller owns. Every use here sits in a using block,
        /// so # tables made on it last until that block ends.
        /// </summary>
        private static SqlConnection Open()
        {
            var c = new SqlConnection(StandIn.ConnectionString);
            c.Open();
            return c;
        }

        /// <summary>
        /// When the connection has a pending local transaction, ADO.NET rejects a command whose
        /// Transaction is not that transaction. Callers inside BeginTransaction therefore pass tx.
        /// </summary>
        private static void Exec(SqlConnection c, string sql, SqlTransaction tx = null) => new SqlCommand(sql, c, tx).ExecuteNonQuery();

        /// <summary>
        /// The adapter adds one DataTable per result set, in the order the batch returns them, so
        /// Tables[0], [1] and [2] follow the SELECTs in order. Statements that return no rows, such
        /// as INSERT ... EXEC, DROP or SET, add no table. Because the connection is already open,
        /// Fill leaves it open.
        /// </summary>
        private static DataSet Fill(SqlCommand cmd)
        {
            var ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds);
            return ds;
        }

        /// <summary>
        /// Convert.ToString turns DBNull into an empty string, which is how NULL appears in the
        /// expected arrays. It formats a decimal with its stored scale in the current culture, so a
        /// numeric(16,2) twelve reads "12.00".
        /// </summary>
        private static string[] Column(DataTable t, int i = 0) => t.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[i])).ToArray();

        [Fact]
        public void Batches_with_variables_control_flow_and_table_variables()
        {
            // Phone/PhoneBasicAppService.cs CreateItemNo_WeightNo: the first free five-digit item number
            const string weightNo = @"DECLARE @i INT
                            DECLARE @itemno VARCHAR(50)
                            SET @i=0
                            WHILE @i<99999
                            BEGIN
                            SET @itemno=RIGHT('00000'+CAST(@i  AS varchar(50)),5) 
                            IF EXISTS(SELECT * FROM t_bd_item_info WHERE LEN(item_no)=5 AND ISNUMERIC(item_no)=1 AND item_no=@itemno)
                            SET @i=@i+1
                            ELSE
                            BEGIN
                            select @itemno 
                            RETURN
                            end
                            end";
            // Trace: @i=0 gives '00000', which is present, and @i=1 gives '00001', also present.
            // @i=2 gives '00002', which is absent because the stored '0002' is a different,
            // four-character string. The batch selects '00002' and RETURN ends it.
            var free = StandIn.Query("CREATE TABLE tsqltest_t_bd_item_info (item_no varchar(20)); INSERT INTO tsqltest_t_bd_item_info VALUES ('00000'), ('00001'), ('0002'), ('00003')",
                                     StandIn.Renamed(weightNo, "t_bd_item_info"));
            Assert.Equal("00002", free.Rows[0][0]);

            // Loop trace: @i values 1, 3 and 5 insert n1 1.50, n3 4.50 and n5 7.50 with ids 1 to
            // 3; even values skip through CONTINUE and 6 hits BREAK. The UPDATE doubles id 1 to
            // 3.00 and the DELETE removes id 3. @@ROWCOUNT is therefore 1, read by the very next
            // IF; any statement in between would reset it and select 'wrong'.
            var r = StandIn.Query(@"
                DECLARE @t TABLE (id int IDENTITY(1,1) PRIMARY KEY, name varchar(10), amt decimal(10,2));
                DECLARE @i int = 0, @sum decimal(10,2), @names varchar(100) = '', @last varchar(10);
                WHILE 1 = 1
                BEGIN
                    SET @i = @i + 1;
                    IF @i > 5 BREAK;
                    IF @i % 2 = 0 CONTINUE;
                    INSERT INTO @t (name, amt) VALUES ('n' + CAST(@i AS varchar(5)), @i * 1.5);
                END
                SELECT @sum = SUM(amt) FROM @t;
                SELECT @names = @names + name + ',', @last = name FROM @t ORDER BY id;
                SELECT @last = name FROM @t WHERE 1 = 0;
                UPDATE t SET amt = amt * 2 FROM @t t WHERE t.id = 1;
                DELETE FROM @t WHERE id = 3;
                IF @@ROWCOUNT = 1
                    SELECT @names AS names, @sum AS total, @last AS last, (SELECT SUM(amt) FROM @t) AS now_total, COUNT(*) AS n FROM @t
                ELSE SELECT 'wrong' AS names").Rows[0];
            Assert.Equal("n1,n3,n5,", r["names"]);      // each row adds to the value the row before left
            // 1.50 + 4.50 + 7.50, summed before the update and the delete.
            Assert.Equal(13.50m, r["total"]);
            Assert.Equal("n5", r["last"]);              // no row: the variable keeps its value
            // 3.00 for the doubled n1 plus 4.50 for n3, since n5 was deleted.
            Assert.Equal(7.50m, r["now_total"]);
            Assert.Equal(2, r["n"]);

            // a table variable lives for its batch only
            var ex = Assert.Throws<SqlException>(() => StandIn.Query("DECLARE @t TABLE (a int)", "SELECT * FROM @t"));
            // The declaring batch and the reading batch are passed as two arguments. Error 1087 is
            // SQL Server's "must declare the table variable", raised when the second batch refers
            // to @t.
            Assert.Equal(1087, ex.Number);

            // a duplicate key ends its statement only: the batch goes on, with @@ERROR set, and commits
            using (var c = Open())
            {
                // A # table belongs to the session of c, so the batch and the later SELECT must
                // run on this same connection.
                Exec(c, "CREATE TABLE #k (k int PRIMARY KEY, e int)");
                // Trace: the first insert adds k=1 and the second repeats it, failing with 2627;
                // with XACT_ABORT off, only that statement ends. The third insert stores @@ERROR,
                // still 2627 from the failed statement, and COMMIT keeps both rows. The ten-second
                // timeout makes a response that never completes fail quickly.
                var batch = new SqlCommand("BEGIN TRAN; INSERT INTO #k VALUES (1, 0); INSERT INTO #k VALUES (1, 0); INSERT INTO #k VALUES (2, @@ERROR); COMMIT", c) { CommandTimeout = 10 };
                var dup = Assert.Throws<SqlException>(() => batch.ExecuteNonQuery());
                Assert.Equal(2627, dup.Number);
                Assert.Equal(1, dup.Errors.Count);     // the response ends properly after the COMMIT (no timeout)
                // Reading 2627 from row k=2 shows that the statement after the failure ran and
                // that its row survived the COMMIT.
                Assert.Equal(2627, new SqlCommand("SELECT e FROM #k WHERE k = 2", c).ExecuteScalar());
            }
        }

        [Fact]
        public void Temp_and_global_tables_select_into_insert_exec_and_catalog_probes()
        {
            // Rtm/RptTimeSaleAppService.cs: a procedure's rows kept in a #temp table, then paged and summed
            string report = string.Format(@"set ARITHABORT ON;
                            CREATE TABLE #RptTimeSaleTemp_{5}(ahour VARCHAR(20), count int, sale_amt decimal(16,4), kl_rate DECIMAL(5,4), saleamt_rate DECIMAL(5,4), kd_amt DECIMAL(16,4),passenger_num INT,conversion DECIMAL(16,4))
                            INSERT #RptTimeSaleTemp_{5} EXEC pr_get_sale_forhour @beginDate,@endDate,@branch_no,@item_no,@item_clsno,@brand_no,@grant_str;
                            with ret as (SELECT ROW_NUMBER() OVER(ORDER BY {0} {1}) AS rn,* FROM #RptTimeSaleTemp_{5} where 1=1 {2}) select * from ret where 1=1 {3} {4}
                            SELECT  SUM(count) AS count,SUM(sale_amt) AS sale_amt,SUM(passenger_num) AS passenger_num,1.00 as saleamt_rate,1.00 as kl_rate,(case SUM(count) when 0 then 0 else SUM(sale_amt) / SUM(count) end)  as kd_amt  FROM #RptTimeSaleTemp_{5};
                            select count(1) as total from #RptTimeSaleTemp_{5} where 1=1 {2}; 
                            DROP TABLE #RptTimeSaleTemp_{5}
                            set ARITHABORT OFF", "ahour", "DESC", "", "AND rn >= 1 AND rn <= 2", "", "1");
            // Trace for branch prefix '0001' and one day: the rows at 09:10 and 09:50 (10 and 20)
            // group under '09', and the 13:00 row (5) groups under '13'. Branch 0002 fails LIKE,
            // and the next day's row fails the date range. DATEPART gives 9 and 13, prefixing '0'
            // gives '09' and '013', and RIGHT(..., 2) keeps '09' and '13'. The eight unnamed
            // columns land in the report's temp table by position.
            const string saleForHour = @"CREATE PROCEDURE pr_get_sale_forhour @beginDate varchar(10), @endDate varchar(10), @branch_no varchar(8), @item_no varchar(20),
                    @item_clsno varchar(6), @brand_no varchar(6), @grant_str varchar(200) AS
                BEGIN
                    SET NOCOUNT ON
                    CREATE TABLE #h (ahour varchar(20), cnt int, amt decimal(16,4))
                    INSERT INTO #h SELECT right('0' + CAST(DATEPART(hh, oper_date) AS varchar(2)), 2), 1, sale_amt FROM t_rm_saleflow
                        WHERE oper_date >= @beginDate AND oper_date < DATEADD(day, 1, @endDate) AND branch_no LIKE @branch_no + '%'
                    SELECT ahour, COUNT(*), SUM(amt), 0.5, 0.5, SUM(amt) / COUNT(*), COUNT(*), 1 FROM #h GROUP BY ahour
                END";
            // Both names are mapped in the report and in the procedure. The report's INSERT ...
            // EXEC then reaches the renamed procedure, and the procedure reads the renamed sales
            // table.
            string[] names = { "pr_get_sale_forhour", "t_rm_saleflow" };
            using (var c = Open())
            using (var tx = c.BeginTransaction())
            {
                // Passes tx because the connection now has a transaction; the sales table and the
                // procedure made below are rolled back at the end of the block.
                Exec(c, "CREATE TABLE tsqltest_t_rm_saleflow (branch_no varchar(8), oper_date datetime, sale_amt numeric(16,4)); INSERT INTO tsqltest_t_rm_saleflow VALUES " +
                        "('0001', '2024-03-05 09:10', 10), ('0001', '2024-03-05 09:50', 20), ('0001', '2024-03-05 13:00', 5), ('0002', '2024-03-05 10:00', 7), ('0001', '2024-03-06 11:00', 1)", tx);
                Exec(c, StandIn.Renamed(saleForHour, names), tx);
                // The format arguments sort by ahour DESC, leave both filters empty, keep rn 1 to
                // 2, and name the temp table #RptTimeSaleTemp_1.
                var cmd = new SqlCommand(StandIn.Renamed(report, names), c, tx);
                // AddWithValue sends these strings as nvarchar. SQL Server converts them to the
                // procedure's varchar parameters, and converts the date strings to datetime where
                // they meet oper_date. The four empty filters fill the signature but are unused in
                // the procedure body.
                foreach (var (n, v) in new[] { ("@beginDate", "2024-03-05"), ("@endDate", "2024-03-05"), ("@branch_no", "0001"), ("@item_no", ""), ("@item_clsno", ""), ("@brand_no", ""), ("@grant_str", "") })
                    cmd.Parameters.AddWithValue(n, v);
                // Three tables come back: the paged rows, the sums and the count.
                var ds = Fill(cmd);
                // Column 1 is read because ROW_NUMBER's rn comes before the * columns; '13' sorts
                // first under DESC.
                Assert.Equal(new[] { "13", "09" }, Column(ds.Tables[0], 1));
                // 2 + 1 rows across the two hour groups for count, and 30 + 5 = 35 for sale_amt.
                Assert.Equal(3, ds.Tables[1].Rows[0]["count"]);
                Assert.Equal(35m, ds.Tables[1].Rows[0]["sale_amt"]);
                // The count applies only the empty {2} filter, not the rn window, so both hours
                // count.
                Assert.Equal(2, ds.Tables[2].Rows[0]["total"]);
                // the procedure's own #h went when it ended
                Assert.Equal(DBNull.Value, new SqlCommand("SELECT object_id('tempdb..#h')", c, tx).ExecuteScalar());

                // Adm/AuditCenterAppService.cs and Rtm/RptTakeOutQueryAppService.cs: catalog probes
                Exec(c, @"CREATE TABLE tsqltest_sheet (sheet_no varchar(20), approve_flag char(1)); INSERT INTO tsqltest_sheet VALUES ('S1', '0');
                          SELECT sheet_no INTO #copy FROM tsqltest_sheet; IF object_id('tempdb..#copy') IS NOT NULL TRUNCATE TABLE #copy", tx);
                // object_id resolves the table made earlier in the same transaction, and
                // syscolumns finds approve_flag on it. The UPDATE of S1 gives the 1 that
                // ExecuteNonQuery returns.
                var probe = new SqlCommand("IF EXISTS(SELECT 1 FROM syscolumns WHERE name = 'approve_flag' AND id = object_id('tsqltest_sheet'))\r\n BEGIN\r\n UPDATE tsqltest_sheet SET approve_flag = '1' WHERE sheet_no=@sheet_no\r\n END", c, tx);
                probe.Parameters.AddWithValue("@sheet_no", "S1");
                Assert.Equal(1, probe.ExecuteNonQuery());
                // Type 'U' in sysobjects marks a user table, so the IF takes its first branch.
                Assert.Equal("1", new SqlCommand(@"if  exists(select 1 from sysobjects where id = OBJECT_ID('tsqltest_sheet') and type = 'U') 
											BEGIN
											 select '1'	
											end
											else 
											select '0'", c, tx).ExecuteScalar());
                // #copy got the one S1 row from SELECT ... INTO and then lost it to TRUNCATE. The
                // IF found the table through the tempdb.. prefix because # names live in tempdb.
                Assert.Equal(0, new SqlCommand("SELECT COUNT(*) FROM #copy", c, tx).ExecuteScalar());
                // The rollback removes the tables, the procedure and #copy created inside the
                // transaction.
                tx.Rollback();
            }

            // Vip/RptVipClassStatisticsAppService.cs: a procedure fills a ## table, the report reads it on another connection
            using (var c = Open())
            {
                // Made without a transaction, so it persists until the finally block drops it. The
                // procedure drops an existing ## table first because SELECT ... INTO fails when
                // its target exists. LEFT('0102', 2) gives '01', and @to is never read.
                Exec(c, @"CREATE PROCEDURE tsqltest_pr_vip_salecls_summary @from varchar(10), @to varchar(10), @cls_len int AS
                          BEGIN
                              IF object_id('tempdb..##tsqltest_RptVipClassStatistics') IS NOT NULL DROP TABLE ##tsqltest_RptVipClassStatistics
                              SELECT @from AS cond_id, LEFT('0102', @cls_len) AS item_clsno, 3 AS vip_salenum INTO ##tsqltest_RptVipClassStatistics
                          END");
                try
                {
                    // Run on c, which stays open, so the ## table the procedure creates outlives
                    // the call and stays visible to other sessions.
                    Exec(c, "exec tsqltest_pr_vip_salecls_summary @from='2024-01-01', @to='2024-01-31', @cls_len=2;");
                    // The second connection can read the global table, which a # table would not
                    // allow. Each column is filled and converted on its own, so the int 3 becomes
                    // "3".
                    using (var other = Open())
                        Assert.Equal(new[] { "2024-01-01", "01", "3" }, new[] { 0, 1, 2 }.Select(i => Convert.ToString(Fill(new SqlCommand("select cond_id, item_clsno, vip_salenum from ##tsqltest_RptVipClassStatistics", other)).Tables[0].Rows[0][i])).ToArray());
                }
                finally { Exec(c, "DROP PROCEDURE tsqltest_pr_vip_salecls_summary; DROP TABLE IF EXISTS ##tsqltest_RptVipClassStatistics"); }
            }
        }

        [Fact]
        public void Stored_procedures_exec_output_parameters_return_values_and_errors()
        {
            // CREATE PROCEDURE must be the first statement of its batch, so each procedure is
            // wrapped in EXEC('...') with its quotes doubled. Dumpvalue finds a flow_no by looking
            // for '|F1|' inside '|' + list + '|'. Because of the delimiters, F1 would not match
            // F10.
            const string procs = @"
                CREATE TABLE tsqltest_flow (flow_no varchar(10), amt int);
                INSERT INTO tsqltest_flow VALUES ('F1', 10), ('F2', 20), ('F3', 30);
                EXEC('CREATE PROCEDURE tsqltest_pr_vip_fa_plan_Dumpvalue @datastr nvarchar(200), @operid nvarchar(10), @retval nvarchar(50) OUTPUT, @retmessing nvarchar(100) OUTPUT AS
                BEGIN
                    DECLARE @n int
                    UPDATE tsqltest_flow SET amt = amt + 1 WHERE CHARINDEX(''|'' + flow_no + ''|'', ''|'' + @datastr + ''|'') > 0
                    SET @n = @@ROWCOUNT
                    IF @n = 0
                    BEGIN
                        SELECT @retval = ''1'', @retmessing = ''nothing for '' + @operid
                        RETURN 1
                    END
                    SELECT @retval = ''0'', @retmessing = CAST(@n AS varchar(5)) + '' done''
                    RETURN 0
                END');
                EXEC('CREATE PROCEDURE tsqltest_pr_batch_hx_loop @per_cnt int = 2 AS
                BEGIN
                    SET NOCOUNT ON
                    DECLARE @ret varchar(10), @rc int
                    EXEC @rc = tsqltest_pr_vip_fa_plan_Dumpvalue ''F1|F3'', ''op'', @ret OUTPUT, NULL
                    SELECT TOP (@per_cnt) flow_no, amt, @ret AS ret, @rc AS rc FROM tsqltest_flow ORDER BY amt DESC
                END');
                EXEC('CREATE PROCEDURE tsqltest_pr_check @amt int AS
                BEGIN
                    BEGIN TRY
                        IF @amt < 0 RAISERROR(''amount %d below zero'', 16, 1, @amt)
                        SELECT ''ok'' AS r
                    END TRY
                    BEGIN CATCH
                        SELECT ERROR_NUMBER() AS r, ERROR_MESSAGE() AS m
                        IF @amt < -10 THROW 50001, ''far below'', 1
                    END CATCH
                END')";
            // Everything below shares one transaction, which the block rolls back at its end.
            // Amounts changed by one call are seen by the next.
            using (var c = Open())
            using (var tx = c.BeginTransaction())
            {
                Exec(c, procs, tx);

                // Vip/RptVipFenxiaoTichengQueryExtTichengDetailAppService.cs: output parameters of a batch's EXEC
                var pars = new[] { new SqlParameter("@datastr", SqlDbType.NVarChar), new SqlParameter("@operid", SqlDbType.NVarChar),
                                   new SqlParameter("@retval", SqlDbType.NVarChar, 50), new SqlParameter("@retmessing", SqlDbType.NVarChar, 100) };
                // "F1|F2" matches F1 and F2, and the UPDATE makes them 11 and 21. @@ROWCOUNT is 2,
                // so @retval becomes '0' and @retmessing '2 done'.
                pars[0].Value = "F1|F2"; pars[1].Value = "op";
                pars[2].Direction = ParameterDirection.Output; pars[3].Direction = ParameterDirection.Output;
                var cmd = new SqlCommand("exec tsqltest_pr_vip_fa_plan_Dumpvalue @datastr,@operid,@retval out,@retmessing out", c, tx);
                cmd.Parameters.AddRange(pars);
                // The 2 is the UPDATE's row count, which reaches the client because this procedure
                // does not set NOCOUNT.
                Assert.Equal(2, cmd.ExecuteNonQuery());
                Assert.Equal("0", pars[2].Value);
                Assert.Equal("2 done", pars[3].Value);

                // Fim/DZGuideAppService.cs: a batch that starts with the procedure name; nested EXEC with a return value
                var loop = new SqlCommand("tsqltest_pr_batch_hx_loop @per_cnt", c, tx);
                loop.Parameters.AddWithValue("@per_cnt", 2);
                // Trace: the nested EXEC matches F1 and F3, raising them to 12 and 31, and returns
                // 0 with @ret '0'. The NULL argument goes to @retmessing without OUTPUT, so its
                // result is dropped. TOP 2 by amt DESC then gives F3 31 and F2 21, with F1 at 12
                // left out.
                var rows = Fill(loop).Tables[0];
                Assert.Equal(new[] { "F3", "F2" }, Column(rows));
                Assert.Equal(31, rows.Rows[0]["amt"]);
                Assert.Equal("0", rows.Rows[0]["ret"]);
                Assert.Equal(0, rows.Rows[0]["rc"]);

                // CommandType.StoredProcedure: an RPC with output parameters and the return value
                var rpc = new SqlCommand("dbo.tsqltest_pr_vip_fa_plan_Dumpvalue", c, tx) { CommandType = CommandType.StoredProcedure };
                rpc.Parameters.AddWithValue("@datastr", "none");
                rpc.Parameters.AddWithValue("@operid", "u1");
                rpc.Parameters.Add("@retval", SqlDbType.NVarChar, 50).Direction = ParameterDirection.Output;
                rpc.Parameters.Add("@retmessing", SqlDbType.NVarChar, 100).Direction = ParameterDirection.Output;
                // A ReturnValue parameter's name is not sent to the server; the parameter receives
                // the RETURN value whatever it is called.
                rpc.Parameters.Add("@rc", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                // Output and return values are filled once the call's results are consumed, which
                // ExecuteNonQuery does before it returns.
                rpc.ExecuteNonQuery();
                Assert.Equal("1", rpc.Parameters["@retval"].Value);
                Assert.Equal("nothing for u1", rpc.Parameters["@retmessing"].Value);
                Assert.Equal(1, rpc.Parameters["@rc"].Value);

                // RAISERROR inside TRY goes to CATCH; THROW from CATCH reaches the client
                var caught = Fill(new SqlCommand("EXEC tsqltest_pr_check -5", c, tx)).Tables;
                Assert.Equal(50000, caught[0].Rows[0]["r"]);
                Assert.Equal("amount -5 below zero", caught[0].Rows[0]["m"]);
                // -20 also selects in CATCH, then THROWs 50001. The command ends with an exception
                // that names the procedure.
                var thrown = Assert.Throws<SqlException>(() => new SqlCommand("EXEC tsqltest_pr_check -20", c, tx).ExecuteNonQuery());
                Assert.Equal(50001, thrown.Number);
                Assert.Equal("tsqltest_pr_check", thrown.Procedure);

                var missing = Assert.Throws<SqlException>(() => new SqlCommand("EXEC tsqltest_pr_check", c, tx).ExecuteNonQuery());
                Assert.Equal(201, missing.Number);   // expects parameter '@amt', which was not supplied
                // 2812 is the error for a procedure name that does not exist.
                Assert.Equal(2812, Assert.Throws<SqlException>(() => new SqlCommand("EXEC tsqltest_pr_none", c, tx).ExecuteNonQuery()).Number);

                // Core/BaseSheetAppService.cs GetExistProc
                var exists = new SqlCommand("SELECT COUNT(1) FROM sysobjects WHERE id = OBJECT_ID(@procName) AND type = 'P'", c, tx);
                exists.Parameters.AddWithValue("@procName", "tsqltest_pr_check");
                Assert.Equal(1, exists.ExecuteScalar());
                tx.Rollback();
                // After Rollback the transaction is finished, and a command still pointing at it
                // would be rejected. Clearing Transaction lets the command run in autocommit.
                exists.Transaction = null;
                Assert.Equal(0, exists.ExecuteScalar());   // rolled back with the transaction that made it
            }
        }

        [Fact]
        public void Scalar_and_table_valued_functions()
        {
            // The daysum rows take their year from GETDATE, so the months query's current-year
            // filter always finds them. The scalar function returns '' for an unknown branch
            // through ISNULL. The split function cuts at each separator and adds the remainder
            // only when it is not empty. A trailing separator therefore adds no blank row, and
            // '01,...,12,' gives twelve values.
            const string functions = @"
                CREATE TABLE tsqltest_t_bd_branch_info (branch_no varchar(8) PRIMARY KEY, branch_name varchar(40));
                INSERT INTO tsqltest_t_bd_branch_info VALUES ('0001', N'总店'), ('0002', 'Shop2');
                CREATE TABLE tsqltest_t_da_branch_daysum (oper_date char(10), sale_amt numeric(16,2));
                INSERT INTO tsqltest_t_da_branch_daysum VALUES (CONVERT(varchar(4), GETDATE(), 120) + '-02-01', 5), (CONVERT(varchar(4), GETDATE(), 120) + '-02-03', 7),
                    (CONVERT(varchar(4), GETDATE(), 120) + '-11-30', 1);
                EXEC('CREATE FUNCTION dbo.tsqltest_fn_get_branch_name(@branch_no varchar(8)) RETURNS varchar(40) AS
                BEGIN
                    DECLARE @name varchar(40)
                    SELECT @name = branch_name FROM tsqltest_t_bd_branch_info WHERE branch_no = @branch_no
                    RETURN ISNULL(@name, '''')
                END');
                EXEC('CREATE FUNCTION dbo.tsqltest_split(@str varchar(8000), @sep varchar(10)) RETURNS @t TABLE (col varchar(100)) AS
                BEGIN
                    DECLARE @i int
                    SET @i = CHARINDEX(@sep, @str)
                    WHILE @i >= 1
                    BEGIN
                        INSERT @t VALUES (LEFT(@str, @i - 1))
                        SET @str = SUBSTRING(@str, @i + 1, LEN(@str) - @i)
                        SET @i = CHARINDEX(@sep, @str)
                    END
                    IF @str <> '''' INSERT @t VALUES (@str)
                    RETURN
                END');
                EXEC('CREATE FUNCTION tsqltest_fn_branches(@prefix varchar(8)) RETURNS TABLE AS
                    RETURN (SELECT branch_no, branch_name AS BranchName, LEN(branch_name) AS len FROM tsqltest_t_bd_branch_info WHERE branch_no LIKE @prefix + ''%'')');";
            // Bas/OperationTVAppService.cs: twelve months from a split list, sales joined on
            const string months = @"SELECT ISNULL(a.sale_amt,0) as sale_amt 
 from dbo.split('01,02,03,04,05,06,07,08,09,10,11,12,',',') as b
left join (select SUBSTRING(oper_date,6,2) as mon,SUM(isnull(sale_amt,0)) as sale_amt
from t_da_branch_daysum WITH (NOLOCK)
where oper_date LIKE CONVERT(varchar(4),getdate(),120)+'%'
GROUP BY SUBSTRING(oper_date,6,2)
) a on b.col = a.mon

order by b.col";
            string[] names = { "split", "t_da_branch_daysum" };
            var sums = StandIn.Query(functions, StandIn.Renamed(months, names));
            // February sums 5 + 7 = 12 and November gives 1. The other months have no row, and
            // ISNULL's 0 takes the numeric scale of the SUM, printing as "0.00".
            Assert.Equal(new[] { "0.00", "12.00", "0.00", "0.00", "0.00", "0.00", "0.00", "0.00", "0.00", "0.00", "1.00", "0.00" }, Column(sums));

            // Trace: the WHERE keeps only branch 0001, and CROSS APPLY of the inline function with
            // prefix '0001' yields that branch alone. OUTER APPLY splits '0001|x' into '0001' and
            // 'x', giving two rows. The subquery counts both branches, since '000' prefixes each.
            var r = StandIn.Query(functions, @"SELECT dbo.tsqltest_fn_get_branch_name(b.branch_no) AS name, dbo.tsqltest_fn_get_branch_name('x') AS none,
                    (SELECT COUNT(*) FROM tsqltest_fn_branches('000')) AS n, f.BranchName, f.len, s.col
                FROM tsqltest_t_bd_branch_info b CROSS APPLY tsqltest_fn_branches(b.branch_no) f OUTER APPLY dbo.tsqltest_split(f.branch_no + '|x', '|') s
                WHERE dbo.tsqltest_fn_get_branch_name(b.branch_no) = N'总店' ORDER BY s.col");
            Assert.Equal(new[] { "0001", "x" }, Column(r, 5));
            Assert.Equal("总店", r.Rows[0]["name"]);
            Assert.Equal("", r.Rows[0]["none"]);
            Assert.Equal(2, r.Rows[0]["n"]);
            Assert.Equal("BranchName", r.Columns[3].ColumnName);
            // LEN counts the two characters of the branch name.
            Assert.Equal(2, r.Rows[0]["len"]);

            // GARRITIX/DOAppService.InternalPay.cs: a scalar function read on its own, as QueryReadUncommitted<string> does
            Assert.Equal("Shop2", StandIn.Query(functions, "DECLARE @b varchar(8) = '0002'; SELECT dbo.tsqltest_fn_get_branch_name(@b)").Rows[0][0]);
        }

        [Fact]
        public void Table_valued_parameters_reach_procedures()
        {
            const string setup = @"
                CREATE TYPE tsqltest_im_sheet_detail AS TABLE (sheet_no varchar(20), item_no varchar(20), real_qty numeric(16,4), produce_date datetime, row_id int);
                CREATE TABLE tsqltest_t_im_sheet_detail (sheet_no varchar(20), item_no varchar(20), real_qty numeric(16,4), produce_date datetime, row_id int);";
            // Rows whose real_qty is 0 are skipped. @total sums the whole table, so a second call
            // also counts the first call's rows.
            const string proc = @"CREATE PROCEDURE tsqltest_pr_insert_im_sheet_detail @detail tsqltest_im_sheet_detail READONLY, @total numeric(16,4) = NULL OUTPUT AS
                BEGIN
                    INSERT INTO tsqltest_t_im_sheet_detail (sheet_no, item_no, real_qty, produce_date, row_id)
                        SELECT d.sheet_no, d.item_no, d.real_qty, d.produce_date, d.row_id FROM @detail d WHERE d.real_qty <> 0
                    SELECT @total = SUM(real_qty) FROM tsqltest_t_im_sheet_detail
                END";
            // Stm/JOAppService.cs: the detail rows go as a table of string columns; SQL Server converts them
            var detail = new DataTable();
            // Columns.Add with only a name makes a string column, so every value travels as text;
            // the null in the second row becomes DBNull.
            foreach (var col in new[] { "sheet_no", "item_no", "real_qty", "produce_date", "row_id" }) detail.Columns.Add(col);
            detail.Rows.Add("JO1", "1001", "2.5", "2024-03-05", "1");
            detail.Rows.Add("JO1", "1002", "0", null, "2");
            detail.Rows.Add("JO1", "1003", "-1.25", "2024-03-06 10:00:00", "3");
            using (var c = Open())
            using (var tx = c.BeginTransaction())
            {
                Exec(c, setup, tx);
                Exec(c, proc, tx);
                // Sent as text starting with the procedure name; @total keeps its NULL default.
                var cmd = new SqlCommand("tsqltest_pr_insert_im_sheet_detail @detail", c, tx);
                cmd.Parameters.Add(new SqlParameter("@detail", SqlDbType.Structured) { Value = detail, TypeName = "tsqltest_im_sheet_detail" });
                // Rows 1001 and 1003 pass the real_qty <> 0 filter; 1002, given as "0", is
                // dropped.
                Assert.Equal(2, cmd.ExecuteNonQuery());

                // Same table type, named with its schema this time.
                var rpc = new SqlCommand("tsqltest_pr_insert_im_sheet_detail", c, tx) { CommandType = CommandType.StoredProcedure };
                rpc.Parameters.Add(new SqlParameter("@detail", SqlDbType.Structured) { Value = detail, TypeName = "dbo.tsqltest_im_sheet_detail" });
                var total = rpc.Parameters.Add("@total", SqlDbType.Decimal);
                // Precision and scale match @total's numeric(16,4), so the output comes back in
                // the declared decimal shape.
                total.Precision = 16; total.Scale = 4; total.Direction = ParameterDirection.Output;
                rpc.ExecuteNonQuery();
                // After two calls the table holds 2.5 and -1.25 twice, so the sum is 2 × (2.5 −
                // 1.25) = 2.5.
                Assert.Equal(2.5m, total.Value);

                // row_id 1 holds two 1001 rows and row_id 3 holds two 1003 rows, one of each from
                // each call.
                var rows = Fill(new SqlCommand("SELECT item_no, real_qty, produce_date FROM tsqltest_t_im_sheet_detail ORDER BY row_id, item_no", c, tx)).Tables[0];
                Assert.Equal(new[] { "1001", "1001", "1003", "1003" }, Column(rows));
                // The third row is the first 1003 row; the table type converted its strings to
                // numeric(16,4) and datetime.
                Assert.Equal(-1.25m, rows.Rows[2]["real_qty"]);
                Assert.Equal(new DateTime(2024, 3, 6, 10, 0, 0), rows.Rows[2]["produce_date"]);
                // The rollback removes the type, the table and the procedure.
                tx.Rollback();
            }
        }

        [Fact]
        public void Pivot_for_xml_apply_xml_lists_update_from_and_weekday()
        {
            // Every branch's trade_type is '3' or '8', so all pass the pivot's filter. The
            // branch_clsno values differ in length for the xml-list join, and 'A&B' exercises XML
            // escaping.
            const string tables = @"
                CREATE TABLE tsqltest_t_da_jxc_daysum (branch_no varchar(8), oper_date char(10), pos_amt numeric(16,4), pos_ret_amt numeric(16,4));
                INSERT INTO tsqltest_t_da_jxc_daysum VALUES ('0001', '2024-03-01', 10, 1), ('0002', '2024-03-01', 20, 0), ('0001', '2024-03-02', 5, 0), ('0003', '2024-03-02', 9, 0);
                CREATE TABLE tsqltest_t_bd_branch_info (branch_no varchar(8), branch_clsno varchar(8), trade_type char(1));
                INSERT INTO tsqltest_t_bd_branch_info VALUES ('0001', '01', '3'), ('0002', '0203', '8'), ('0003', '02', '3');
                CREATE TABLE tsqltest_t_rm_giftcert_sendbranch (cert_code varchar(10), branch_no varchar(8));
                INSERT INTO tsqltest_t_rm_giftcert_sendbranch VALUES ('C1', '0001'), ('C1', '0002'), ('C2', 'A&B');";
            string[] names = { "t_da_jxc_daysum", "t_bd_branch_info", "t_rm_giftcert_sendbranch" };
            // Rtm/RptBranchSaleTotalAppService.cs with two branches in the run-time IN list
            const string pivot = @"SELECT *,(ISNULL([dynamic0001],0)+ISNULL([dynamic0002],0)) AS dynamic_total FROM (select 'dynamic' + t_da_jxc_daysum.branch_no AS branch_no,oper_date,CAST((pos_amt - pos_ret_amt) as decimal(18,2)) AS pos_amt FROM dbo.t_da_jxc_daysum inner join t_bd_branch_info on dbo.t_da_jxc_daysum.branch_no=t_bd_branch_info.branch_no where 1=1 and t_bd_branch_info.trade_type IN ('3','8') ) AS p PIVOT (SUM(p.pos_amt) FOR p.branch_no IN ([dynamic0001],[dynamic0002])) AS T ORDER BY oper_date";
            // Trace: the first day gives dynamic0001 10 − 1 = 9 and dynamic0002 20. The second day
            // gives dynamic0001 5 and dynamic0003 9; dynamic0003 has no column in the IN list and
            // is dropped. PIVOT groups by oper_date, the only column left.
            var p = StandIn.Query(tables, StandIn.Renamed(pivot, names));
            // PIVOT replaces branch_no and pos_amt with one column per IN value, and the outer
            // SELECT * adds dynamic_total after them.
            Assert.Equal(new[] { "oper_date", "dynamic0001", "dynamic0002", "dynamic_total" }, p.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToArray());
            Assert.Equal(new[] { "9.00", "5.00" }, Column(p, 1));
            Assert.Equal(DBNull.Value, p.Rows[1]["dynamic0002"]);
            // 9 + 20 = 29 on the first day, and 5 + ISNULL(NULL, 0) = 5 on the second.
            Assert.Equal(new[] { "29.00", "5.00" }, Column(p, 3));
            Assert.Equal(3, StandIn.Scalar("SELECT [a1] FROM (SELECT 'A1' AS k, 3 AS v) s PIVOT (SUM(v) FOR k IN ([a1])) p"));   // matched case-insensitively

            // Phone/Vip/MMakeVipWrite.cs and Phone/Vip/MVipInfoAppService.cs: lists joined by FOR XML PATH('')
            var x = StandIn.Query(tables, StandIn.Renamed(@"SELECT c.cert_code, (select branch_no+',' from t_rm_giftcert_sendbranch s where s.cert_code=c.cert_code FOR   XML PATH('')) AS branchs,
                ISNULL((SELECT stuff((select ',' + s.branch_no FROM t_rm_giftcert_sendbranch s WHERE s.cert_code=c.cert_code ORDER BY s.branch_no DESC for xml path('')),1,1,'')),'') AS tags,
                (select s.branch_no from t_rm_giftcert_sendbranch s where s.cert_code=c.cert_code for xml path('b'), type).value('(/b/branch_no)[1]', 'varchar(8)') AS first
                FROM (SELECT 'C1' AS cert_code UNION ALL SELECT 'C2' UNION ALL SELECT 'C3') c ORDER BY c.cert_code", names));
            // Without TYPE, FOR XML PATH('') joins the unnamed values into one string with XML
            // escaping, so '&' comes back as '&amp;'. C3 has no rows, so the subquery yields NULL,
            // shown as "".
            Assert.Equal(new[] { "0001,0002,", "A&amp;B,", "" }, Column(x, 1));
            // STUFF removes the first character, the leading comma, and ORDER BY DESC puts 0002
            // first. ISNULL turns C3's NULL into ''.
            Assert.Equal(new[] { "0002,0001", "A&amp;B", "" }, Column(x, 2));
            // With TYPE the result is xml, and value() reads the first branch_no element with
            // entities decoded, giving plain 'A&B'. C3's NULL xml gives NULL.
            Assert.Equal(new[] { "0001", "A&B", "" }, Column(x, 3));

            // GARRITIX/PickingGuideAppService.cs: a comma list split through xml nodes, joined by prefix
            const string areas = @"select b.branch_no from t_bd_branch_info b left join ( select v from (select DISTINCT b.v from (select v=cast('<v>'+replace(@areas,',','</v><v>')+'</v>' as xml)) a outer apply (select v=T.C.value('.','varchar(20)') from a.v.nodes('/v') as T(C)) b) as tt) as cc
 ON left(b.branch_clsno,len(cc.v))=b.branch_clsno where cc.v is not null order by b.branch_no";
            // '01,0203' becomes <v>01</v><v>0203</v>, and nodes yields '01' and '0203'. The join
            // holds whenever a value is at least as long as branch_clsno. The two-character '01'
            // and '02' match both values, giving two rows each, while the four-character '0203'
            // matches only '0203'.
            var a = StandIn.Query(tables, "DECLARE @areas varchar(50) = '01,0203';" + StandIn.Renamed(areas, names));
            Assert.Equal(new[] { "0001", "0001", "0002", "0003", "0003" }, Column(a));   // the code compares branch_clsno with itself

            // Bas/SelfpurchaseInfoAppService.cs: UPDATE alias SET ... FROM (derived) JOIN, after SELECT @v =
            var u = StandIn.Query(tables, StandIn.Renamed(@"declare @sup_rate numeric(16,4);
				select @sup_rate = 0.00;
				select @sup_rate = 0.125 from t_bd_branch_info as s where s.branch_no = @p1;
				update b set b.branch_clsno = @p1, b.trade_type = CAST(@sup_rate * 8 AS int)
				from (select branch_no from t_bd_branch_info where (branch_clsno = @p0 or branch_no = @p0)) as a
				inner join t_bd_branch_info as b on b.branch_no = a.branch_no
				where b.branch_no <> @p2;
                select branch_no, branch_clsno, trade_type from t_bd_branch_info order by branch_no".Replace("@p0", "'02'").Replace("@p1", "'0003'").Replace("@p2", "'0001'"), names));
            // Trace: @sup_rate becomes 0.125 because branch 0003 exists. The derived table picks
            // branches whose clsno or number is '02', which is 0003 only. 0003 is not 0001, so it
            // gets clsno '0003' and trade_type CAST(0.125 × 8 AS int) = 1. The parameters were
            // inlined by Replace before renaming.
            Assert.Equal(new[] { "01", "0203", "0003" }, Column(u, 1));
            Assert.Equal(new[] { "3", "8", "1" }, Column(u, 2));

            // Common/CommonAppService.SelectItemsAndPrices.cs: the plan's week string read at the weekday counted from Monday
            var w = StandIn.Query(@"DECLARE @d datetime = '2024-01-31'; SELECT Datepart(weekday, @d + @@DateFirst - 1) AS a, SUBSTRING('0010000', Datepart(weekday, @d + @@DateFirst - 1), 1) AS b;
                SET DATEFIRST 1; SELECT DATEPART(weekday, @d) AS c, Datepart(weekday, @d + @@DateFirst - 1) AS d").Rows[0];
            // c and d come from the batch's last SELECT. With DATEFIRST 1 the weekday counts from
            // Monday, and adding @@DATEFIRST − 1 = 0 days changes nothing, so both give 3.
            Assert.Equal(3, w["c"]);
            Assert.Equal(3, w["d"]);
            // Adding @@DATEFIRST − 1 days cancels the session's first day. With DATEFIRST 7, @d +
            // 6 falls on a Tuesday, which counts 3 from Sunday, matching @d's own count from
            // Monday. The result is the same under any setting, and position 3 of the week string
            // is '1'.
            var w7 = StandIn.Query("DECLARE @d datetime = '2024-01-31'; SELECT Datepart(weekday, @d + @@DateFirst - 1) AS a, SUBSTRING('0010000', Datepart(weekday, @d + @@DateFirst - 1), 1) AS b").Rows[0];
            Assert.Equal(3, w7["a"]);                    // Wednesday is day 3 from Monday
            Assert.Equal("1", w7["b"]);
        }
    }
}
