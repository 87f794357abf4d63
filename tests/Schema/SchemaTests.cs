// The schema of db/ as the SQL Server stand-in loads it: every entity of the EF model maps onto its table,
// EF writes a sheet with server-assigned line keys, and the functions of db/30_functions.sql follow their
// rules. Needs the stand-in running (bash stubs/SqlServer/run.sh start). Each test works in a transaction
// that is rolled back, so it leaves no rows behind.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Schema
{
    /// <summary>
    /// Not in the "web" collection: each test opens its own EvmetorRepository and needs no web
    /// host.
    /// </summary>
    public class SchemaTests
    {
        /// <summary>
        /// Reflection handle on Queryable.Take(source, int count). Matching on an int second
        /// parameter leaves exactly one overload for Single. MakeGenericMethod closes it over
        /// entity types known only at run time.
        /// </summary>
        private static readonly MethodInfo Take = typeof(Queryable).GetMethods()
            .Single(m => m.Name == "Take" && m.GetParameters()[1].ParameterType == typeof(int));

        /// <summary>Runs the fixture batch and then each query in one transaction that is rolled back.</summary>
        private static List<T> Scalars<T>(string fixture, params string[] queries)
        {
            // One repository and one transaction cover the fixture and all the queries, so the
            // queries see the fixture rows.
            using (var repository = new EvmetorRepository())
            using (DbContextTransaction tran = repository.Database.BeginTransaction())
            {
                // A null or empty fixture skips the batch, as the date and text tests do.
                if (!string.IsNullOrEmpty(fixture))
                    repository.Database.ExecuteSqlCommand(fixture);
                // Each query must yield exactly one row, or Single throws. ToList runs every query
                // before the rollback, because a lazy Select would otherwise run after it.
                List<T> result = queries.Select(q => repository.Database.SqlQuery<T>(q).Single()).ToList();
                // The rollback undoes the fixture, so no rows stay behind.
                tran.Rollback();
                return result;
            }
        }

        [Fact]
        public void Every_entity_of_the_model_reads_from_its_table()
        {
            // Collects the classes of the model's namespace whose names start with t_ or mess_t_.
            List<Type> entities = typeof(t_bd_item_info).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && t.Namespace == typeof(t_bd_item_info).Namespace
                            && (t.Name.StartsWith("t_", StringComparison.Ordinal) || t.Name.StartsWith("mess_t_", StringComparison.Ordinal)))
                .ToList();
            // Makes sure the scan found the model, so an empty list cannot pass the later check
            // unnoticed.
            Assert.True(entities.Count > 250);
            // Failures are collected instead of thrown, so one run reports every broken entity.
            var failed = new List<string>();
            using (var repository = new EvmetorRepository())
            {
                foreach (Type entity in entities)
                {
                    try
                    {
                        // Builds Take(1) over the entity's untracked set. The enumeration then
                        // sends a single-row SELECT that names every mapped column, so a missing
                        // table or column throws here.
                        var query = (IQueryable)Take.MakeGenericMethod(entity).Invoke(null, new object[] { repository.Set(entity).AsNoTracking(), 1 });
                        IEnumerator rows = query.GetEnumerator();
                        // Disposes the enumerator if it is disposable, which closes the data
                        // reader before the next entity.
                        using (rows as IDisposable)
                            rows.MoveNext();
                    }
                    catch (Exception ex)
                    {
                        // GetBaseException gives the innermost message, the database's own error,
                        // which names the table or column at fault.
                        failed.Add(entity.Name + ": " + (ex.GetBaseException().Message));
                    }
                }
            }
            Assert.Empty(failed);
            // The one setting that code reads without a fallback (Adm/AuditBaseSetAppService) ships with the schema.
            using (var repository = new EvmetorRepository())
                Assert.NotNull(repository.t_sys_system.FirstOrDefault(p => p.sys_var_id == "TradeVersions"));
        }

        [Fact]
        public void Every_entity_is_keyed_as_its_table()
        {
            // Walks up from the test binaries to the first folder that holds db/10_tables.sql.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "db", "10_tables.sql"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            // Each CREATE TABLE block runs up to a line starting with ");". Its PRIMARY KEY column
            // list is stripped of brackets and spaces, so "[sheet_no], [row_id]" becomes
            // "sheet_no,row_id". A table without a key maps to "".
            Dictionary<string, string> keys = Regex.Matches(File.ReadAllText(Path.Combine(dir, "db", "10_tables.sql")), @"CREATE TABLE \[dbo\]\.\[(\w+)\] \((.*?)\n\);", RegexOptions.Singleline)
                .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => Regex.Match(m.Groups[2].Value, @"PRIMARY KEY \(([^)]*)\)").Groups[1].Value.Replace("[", "").Replace("]", "").Replace(" ", ""));
            using (var repository = new EvmetorRepository())
            {
                // Compares the key of each store-side entity type, its columns joined by commas in
                // key order, with the table's key. Order matters, and keys[...] throws for a type
                // with no CREATE TABLE.
                List<string> differ = ((IObjectContextAdapter)repository).ObjectContext.MetadataWorkspace.GetItems<EntityType>(DataSpace.SSpace)
                    .Where(t => keys[t.Name] != string.Join(",", t.KeyMembers.Select(k => k.Name))).Select(t => t.Name).OrderBy(n => n).ToList();
                // Keyless tables (EF needs a key): the stored-value ledger and rebates have several rows per flow, a serial number may stand twice (the bad-serial report).
                Assert.Equal(new[] { "t_im_item_sn", "t_rm_vip_rebate", "t_rm_vip_savelist" }, differ);
            }
        }

        [Fact]
        public void A_sheet_saved_through_EF_gets_line_keys_from_the_server_and_defaults_for_what_EF_leaves_out()
        {
            using (var repository = new EvmetorRepository())
            using (DbContextTransaction tran = repository.Database.BeginTransaction())
            {
                // The master goes in together with two details whose flow_id is not set.
                repository.t_pm_sheet_master.Add(new t_pm_sheet_master { sheet_no = "PO900100000001", branch_no = "9001", approve_flag = "0", oper_date = new DateTime(2024, 3, 5) });
                var first = new t_pm_sheet_detail { sheet_no = "PO900100000001", item_no = "SCH001", real_qty = 2m, valid_price = 1.25m };
                var second = new t_pm_sheet_detail { sheet_no = "PO900100000001", item_no = "SCH002", real_qty = 1m, valid_price = 3m };
                repository.t_pm_sheet_detail.Add(first);
                repository.t_pm_sheet_detail.Add(second);
                // One SaveChanges inserts all three rows inside the open transaction.
                repository.SaveChanges();

                Assert.True(first.flow_id > 0);
                // The server assigns the line keys in the order the details were added, so the
                // second key is the first plus one.
                Assert.Equal(first.flow_id + 1, second.flow_id);
                Assert.Equal(2, repository.t_pm_sheet_detail.Count(d => d.sheet_no == "PO900100000001"));
                // t_rm_saleflow has columns that only the SQL text uses; an EF insert leaves them out and they read 0.
                repository.t_rm_saleflow.Add(new t_rm_saleflow { flow_no = "SCHFLOW1", flow_id = 1m, item_no = "SCH001" });
                repository.SaveChanges();
                // The sum is 0 only if both columns read 0. If either were NULL the sum would be
                // NULL and SqlQuery<decimal> would fail.
                Assert.Equal(0m, repository.Database.SqlQuery<decimal>("SELECT sale_qnty + sale_money FROM t_rm_saleflow WHERE flow_no = 'SCHFLOW1'").Single());
                tran.Rollback();
            }
        }

        /// <summary>
        /// Shared fixture: SCHBOX (combine_sta '4') holds 10 × SCH001. SCH001 has price rows at
        /// 9001 and at 900101, where price and sale_flag are NULL, and stock at both, where 900101
        /// has no avg_cost. SCH002 has no branch rows and no taxes.
        /// </summary>
        private const string Items = @"
            INSERT INTO t_bd_item_info (item_no, item_name, item_clsno, item_brand, price, sale_price, base_price, vip_price, sale_flag, purchase_tax, sale_tax, combine_sta)
            VALUES ('SCH001', N'苹果', '0101', 'B1', 2, 3, 2.5, 2.8, '1', 0.13, 0.09, '0'),
                   ('SCH002', N'香蕉', '0201', 'B2', 4, 6, 5, 5.5, '1', NULL, NULL, '0'),
                   ('SCHBOX', N'苹果箱', '0101', 'B1', 20, 30, 25, 28, '1', 0.13, 0.09, '4');
            INSERT INTO t_bd_item_combsplit (comb_item_no, item_no, item_qty) VALUES ('SCHBOX', 'SCH001', 10);
            INSERT INTO t_pc_branch_price (branch_no, item_no, price, sale_price, sale_flag) VALUES ('9001', 'SCH001', 1.8, 2.9, '2');
            INSERT INTO t_pc_branch_price (branch_no, item_no, price, sale_price, sale_flag) VALUES ('900101', 'SCH001', NULL, 2.7, NULL);
            INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty, avg_cost) VALUES ('9001', 'SCH001', 5, 1.9);
            INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty, avg_cost) VALUES ('900101', 'SCH001', 7, NULL);";

        [Fact]
        public void Name_lookups_find_the_name_by_code_and_give_null_for_an_unknown_code()
        {
            const string fixture = @"
                INSERT INTO t_bd_branch_info (branch_no, branch_name) VALUES ('9001', N'测试店');
                INSERT INTO t_sys_operator (oper_id, oper_name) VALUES ('9901', N'张三');
                INSERT INTO t_rm_vip_type (type_id, type_name) VALUES ('S1', N'金卡');
                INSERT INTO t_bd_supcust_info (supcust_no, supcust_flag, sup_name) VALUES ('S900', 'S', N'供应商甲');
                INSERT INTO t_bd_supcust_info (supcust_no, supcust_flag, sup_name) VALUES ('C900', 'C', N'客户乙');
                INSERT INTO t_bd_item_cls (item_clsno, item_clsname) VALUES ('01', N'水果');
                INSERT INTO t_bd_item_brand (item_brand, item_brandname) VALUES ('B1', N'品牌一');
                INSERT INTO t_rm_vip_info (card_id, vip_name) VALUES ('V900', N'李四');
                INSERT INTO t_sys_sheet_no (sheet_id, sheet_name) VALUES ('PI', N'采购入库单');" + Items;
            // Each lookup is called once with a known code and, where a null is expected, with an
            // unknown or mismatched one.
            List<string> names = Scalars<string>(fixture,
                "SELECT dbo.fn_get_branch_name('9001')", "SELECT dbo.fn_get_branch_name('9002')",
                "SELECT dbo.fn_get_oper_name('9901')", "SELECT dbo.fn_get_card_type_name('S1')",
                "SELECT dbo.fn_get_sup_name('S900', 'S')", "SELECT dbo.fn_get_sup_name('C900', 'S')",
                "SELECT dbo.fn_get_cls_name(LEFT('0101', 2))", "SELECT dbo.fn_get_brand_name('B1')",
                "SELECT dbo.fn_get_item_name('SCH002')", "SELECT dbo.fn_get_vip_name('V900')",
                "SELECT dbo.fn_get_sheet_name('PI', N'备注')", "SELECT dbo.fn_get_sheet_name('ZZ', N'备注')", "SELECT dbo.fn_get_sheet_name('ZZ', NULL)");
            // 9002 is unknown, and C900 is a customer asked for as supplier 'S', so both give
            // null. The class comes from LEFT('0101', 2) = '01'. For the unknown sheet type ZZ,
            // fn_get_sheet_name falls back to its second argument, or to the id itself when that
            // is NULL.
            Assert.Equal(new[] { "测试店", null, "张三", "金卡", "供应商甲", null, "水果", "品牌一", "香蕉", "李四", "采购入库单", "备注", "ZZ" }, names);
        }

        [Fact]
        public void Prices_come_from_the_branch_then_its_store_then_the_item()
        {
            List<decimal?> prices = Scalars<decimal?>(Items,
                "SELECT dbo.fn_get_branch_price('SCH001', 'sale_price', '900101')",   // the branch's own row
                "SELECT dbo.fn_get_branch_price('SCH001', 'price', '900101')",        // empty there: the store's row
                "SELECT dbo.fn_get_branch_price('SCH001', 'base_price', '9001')",     // not kept per branch: the item's
                "SELECT dbo.fn_get_branch_price('SCH002', 'sale_price', '9001')",
                "SELECT dbo.fn_get_branch_price('SCH001', 'no_such_price', '9001')",
                "SELECT dbo.fn_get_item_price('SCH001', 'sale_price', '9001', '1')",
                "SELECT dbo.fn_get_sale_price('SCH003', '9001')",
                "SELECT dbo.fn_get_item_price_base('SCH001', '9001', '0')",
                "SELECT dbo.fn_get_item_price_base('SCH001', '9001', '1')",
                "SELECT dbo.fn_get_item_price_base('SCH001', '9001', '2')",
                "SELECT dbo.fn_get_item_price_base('SCH001', '9001', '3')",
                "SELECT dbo.fn_get_item_price_base('SCH001', '9001', 'X')",           // no special price: the sale price
                "SELECT dbo.fn_get_avg_cost('SCH001', '900101')",                    // no cost at the branch: the store's
                "SELECT dbo.fn_get_avg_cost('SCH002', '9001')",                      // no stock row: the purchase price
                "SELECT dbo.fn_get_avg_cost('SCH003', '9001')");
            // Trace: 2.7 is 900101's own sale price and 1.8 its store's price. 2.5 is the item's
            // base price and 6 SCH002's item sale price. An unknown column gives null and an
            // unknown item 0. The base-price codes give '0' 1.8 (branch price), '1' 2.5 (item base
            // price), '2' 2.9 (branch sale price), '3' 1.9 (the avg cost at 9001) and 'X' 2.9. Avg
            // cost gives 1.9 from the store, 4 as SCH002's purchase price and 0 for an unknown
            // item.
            Assert.Equal(new decimal?[] { 2.7m, 1.8m, 2.5m, 6m, null, 2.9m, 0m, 1.8m, 2.5m, 2.9m, 1.9m, 2.9m, 1.9m, 4m, 0m }, prices);

            List<string> flags = Scalars<string>(Items,
                "SELECT dbo.fn_get_item_saleflag('SCH001', 'sale_flag', '900101')", "SELECT dbo.fn_get_item_saleflag('SCH002', 'sale_flag', '9001')");
            // 900101's own sale_flag is NULL, so store 9001's '2' applies. SCH002 has no branch
            // row and takes the item's '1'.
            Assert.Equal(new[] { "2", "1" }, flags);
        }

        [Fact]
        public void The_special_price_is_that_of_a_running_approved_promotion_on_todays_weekday_at_the_store()
        {
            // SCHP1 runs everywhere, SCHP2 only at 9002, SCHP3 is not approved and SCHP4 has no
            // weekday set. All four run from yesterday to tomorrow, so the result does not depend
            // on the run date.
            const string plan = @"
                INSERT INTO t_rm_plan_master (plan_no, rule_no, approve_flag, begin_date, end_date, week, vip_type)
                VALUES ('SCHP1', 'PS', '1', DATEADD(day, -1, GETDATE()), DATEADD(day, 1, GETDATE()), '1111111', 'ALL'),
                       ('SCHP2', 'PS', '1', DATEADD(day, -1, GETDATE()), DATEADD(day, 1, GETDATE()), '1111111', 'ALL'),
                       ('SCHP3', 'PS', '0', DATEADD(day, -1, GETDATE()), DATEADD(day, 1, GETDATE()), '1111111', 'ALL'),
                       ('SCHP4', 'PS', '1', DATEADD(day, -1, GETDATE()), DATEADD(day, 1, GETDATE()), '0000000', 'ALL');
                INSERT INTO t_rm_plan_detail (plan_no, row_id, rule_para, rule_val, stop_flag)
                VALUES ('SCHP1', 1, 'ITEM', 'SCH001', '0'), ('SCHP1', 1, 'R1', '2.2', '0'),
                       ('SCHP2', 1, 'ITEM', 'SCH001', '0'), ('SCHP2', 1, 'R1', '1.5', '0'),
                       ('SCHP3', 1, 'ITEM', 'SCH001', '0'), ('SCHP3', 1, 'R1', '1.0', '0'),
                       ('SCHP4', 1, 'ITEM', 'SCH001', '0'), ('SCHP4', 1, 'R1', '1.1', '0');
                INSERT INTO t_rm_plan_branch (plan_no, branch_no) VALUES ('SCHP2', '9002');";
            List<decimal> prices = Scalars<decimal>(Items + plan,
                "SELECT dbo.fn_get_spec_price('SCH001', '9001')",       // SCHP2 runs at store 9002 only, SCHP3 is not approved, SCHP4 not today
                "SELECT dbo.fn_get_spec_price('SCH001', '9002')",
                "SELECT dbo.fn_get_spec_price('SCH002', '9001')",
                "SELECT dbo.fn_get_item_price_base('SCH001', '9002', 'X')");
            // At 9001 only SCHP1 applies, giving 2.2. At 9002 both SCHP1 and SCHP2 apply and the
            // answer is SCHP2's 1.5. SCH002 has no plan and gets 0. Base code 'X' at 9002 gives
            // the special price of 1.5.
            Assert.Equal(new[] { 2.2m, 1.5m, 0m, 1.5m }, prices);
        }

        [Fact]
        public void Tax_stock_conversion_and_count_range_rules()
        {
            // Count sheets by class list (range '2'), by brand list (range '3') and with range '0'
            // and no list.
            const string counts = @"
                INSERT INTO t_im_check_init (sheet_no, oper_range, check_cls) VALUES ('SCHC1', '2', '01,'), ('SCHC2', '3', 'B2,B3'), ('SCHC3', '0', '');";
            List<decimal> numbers = Scalars<decimal>(Items,
                "SELECT dbo.fn_get_item_tax('SCH001', '9001', '2024-03-05', '1', 0.17, 0.06)",
                "SELECT dbo.fn_get_item_tax('SCH001', '9001', '2024-03-05', '0', 0.17, 0.06)",
                "SELECT dbo.fn_get_item_tax('SCH001', '9001', '', '1', NULL, NULL)",       // the item's own rate
                "SELECT dbo.fn_get_item_tax('SCH002', '9001', '', '0', NULL, NULL)",
                "SELECT dbo.fn_get_stock_qty2('9001%', 'SCH001', 'S900')",
                "SELECT dbo.fn_get_stock_qty2('900101%', 'SCH001', NULL)",
                "SELECT dbo.fn_get_stock_qty2('9001%', 'SCH002', NULL)");
            // Flag '1' picks the first passed rate (0.17) and '0' the second (0.06). With NULL
            // rates, SCH001 falls back to its own 0.13, and SCH002, which has no taxes, gives 0.
            // Stock 12 is 5 + 7, both branches matching '9001%'. '900101%' gives 7, and SCH002 has
            // no stock, giving 0.
            Assert.Equal(new[] { 0.17m, 0.06m, 0.13m, 0m, 12m, 7m, 0m }, numbers);

            List<string> codes = Scalars<string>(Items + counts,
                "SELECT dbo.fn_get_conver_item('SCH001')", "SELECT dbo.fn_get_conver_item('SCH002')",
                "SELECT dbo.fn_get_many_checksum('SCHC1', '01,', 'SCH001')", "SELECT dbo.fn_get_many_checksum('SCHC1', '01,', 'SCH002')",
                "SELECT dbo.fn_get_many_checksum('SCHC2', 'B2,B3,', 'SCH002')", "SELECT dbo.fn_get_many_checksum('SCHC2', 'B2,B3,', 'SCH001')",
                "SELECT dbo.fn_get_many_checksum('SCHC3', ',', 'SCH001')", "SELECT dbo.fn_get_many_checksum('SCHNONE', '01,', 'SCH001')");
            // SCH001 maps to SCHBOX, the combined item holding it, while SCH002 maps to itself.
            // Items inside the sheet's class or brand list give "0" and items outside give "1":
            // SCH001's class 01 and SCH002's brand B2 are in, and SCH002 and SCH001 in the other
            // case are out. Range '0' gives "0", and an unknown sheet gives null.
            Assert.Equal(new[] { "SCHBOX", "SCH002", "0", "1", "0", "1", "0", null }, codes);
        }

        [Fact]
        public void Day_boundaries_mnemonic_codes_and_list_splitting()
        {
            List<DateTime> days = Scalars<DateTime>(null,
                "SELECT dbo.fn_get_time('2024-02-29 13:45:10', 0)", "SELECT dbo.fn_get_time('2024-02-29 13:45:10', 1)");
            // Flag 0 gives the start of the day and 1 gives 23:59:59.997, the last datetime value
            // of that day.
            Assert.Equal(new[] { new DateTime(2024, 2, 29), new DateTime(2024, 2, 29, 23, 59, 59, 997) }, days);

            List<string> codes = Scalars<string>(null,
                "SELECT dbo.f_get_zjm(N'苹果')", "SELECT dbo.f_get_zjm(N'可口可乐 500ml')", "SELECT dbo.f_get_zjm(N'八宝粥-希')", "SELECT dbo.f_get_zjm(N'')");
            // Chinese characters become the capital initials of their pinyin, and Latin letters
            // and digits are kept in capitals. The space and '-' are dropped, and an empty name
            // gives "".
            Assert.Equal(new[] { "PG", "KKKL500ML", "BBZX", "" }, codes);

            List<string> lists = Scalars<string>(null,
                "SELECT STUFF((SELECT ',' + col FROM dbo.split('01,02,,03,', ',') FOR XML PATH('')), 1, 1, '')",
                "SELECT CAST(COUNT(*) AS varchar(10)) FROM dbo.split('01,02,03,04,05,06,07,08,09,10,11,12,', ',')",
                "SELECT STUFF((SELECT ',' + col FROM fn_split_STR('F1|F2', '|') FOR XML PATH('')), 1, 1, '')");
            // split drops empty items, the one between the double comma and the one after the
            // trailing comma, so twelve codes give 12 rows. STUFF with FOR XML PATH joins the rows
            // with commas and cuts the leading one.
            Assert.Equal(new[] { "01,02,03", "12", "F1,F2" }, lists);
        }
    }
}
