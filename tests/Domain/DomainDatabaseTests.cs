/*
 * Calls the Admin and Common domain services straight against the test database: SheetNoService
 * numbering and OperGrantService rights. Each test deletes the rows under its own keys before it
 * starts and again in a finally block, so a failed assertion leaves nothing behind.
 */
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Domain
{
    /// <summary>The rules of the Admin and Common domain services that answer from the database.</summary>
    [Collection("web")]
    public class DomainDatabaseTests
    {
        [Fact]
        public void Sheet_numbers_run_on_per_sheet_type_and_branch()
        {
            // Clearing the counters first makes numbering start at 1 even after an interrupted
            // run.
            TestDb.Exec("DELETE FROM t_sys_sheetno_flow WHERE branch_no IN ('9D01', '9D02')");
            try
            {
                var numbers = new SheetNoService();
                // A number is the type code, then the branch, then an 8-digit counter. The counter
                // is kept per pair of type and branch, so QY on 9D01 and QX on 9D02 each start
                // again at 1.
                Assert.Equal("QX9D0100000001", numbers.GetSheetNo("QX", "9D01"));
                Assert.Equal("QX9D0100000002", numbers.GetSheetNo("QX", "9D01"));
                Assert.Equal("QY9D0100000001", numbers.GetSheetNo("QY", "9D01"));
                Assert.Equal("QX9D0200000001", numbers.GetSheetNo("QX", "9D02"));
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_sys_sheetno_flow WHERE branch_no IN ('9D01', '9D02')");
            }
        }

        [Fact]
        public void A_super_operator_has_every_right_and_a_limited_one_only_what_is_granted()
        {
            TestDb.Exec("DELETE FROM t_sys_operator WHERE oper_id IN ('9D71', '9D72'); DELETE FROM t_sys_oper_data_grant WHERE oper_id = '9D72'");
            // 9D71 has sup_grant_flag 1. 9D72 has price_grant 01000 and two data grants, of which
            // only the one with data_grant 1 shows up in its rights.
            TestDb.Exec("INSERT INTO t_sys_operator (oper_id, oper_name, sup_grant_flag, price_grant) VALUES ('9D71', N'超级', '1', '00000'), ('9D72', N'店员', '0', '01000');" +
                        "INSERT INTO t_sys_oper_data_grant (oper_id, data_type, data_no, data_grant) VALUES ('9D72', '0', '01', '1'), ('9D72', '1', 'B9', '0')");
            try
            {
                var grants = new OperGrantService();
                // The super operator gets All as a price right, a single All data right and the
                // stock right.
                Assert.Contains(PriceGrantType.All, grants.GetPriceRights("9D71"));
                Assert.Equal(DataRightType.All, grants.GetDataRights("9D71").Single().dataRightType);
                Assert.True(grants.HasStockRight("9D71"));

                // 9D72's price_grant yields the Sale right alone. Its class grant lists only "01",
                // and it has no stock right.
                Assert.Equal(PriceGrantType.Sale, Assert.Single(grants.GetPriceRights("9D72")));
                DataRight classes = grants.GetDataRights("9D72").Single();
                Assert.Equal(DataRightType.Class, classes.dataRightType);
                Assert.Equal(new[] { "01" }, classes.typeList);
                Assert.False(grants.HasStockRight("9D72"));
                // An operator with no row at all gets the single right None.
                Assert.Equal(PriceGrantType.None, Assert.Single(grants.GetPriceRights("9D73")));
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_sys_operator WHERE oper_id IN ('9D71', '9D72'); DELETE FROM t_sys_oper_data_grant WHERE oper_id = '9D72'");
            }
        }
    }
}
