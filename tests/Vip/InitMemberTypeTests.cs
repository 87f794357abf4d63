/*
 * Checks that one Insert gives two stores the same default member level, and that deleting one
 * store's row leaves the other's in place. The setup and finally blocks both remove the 9ZM stores
 * and type 9Z, so reruns start clean.
 */
using System.Linq;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.Web;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Vip
{
    /// <summary>The default member level is kept per store (t_vip_init_member_type keyed by branch_no): two stores take one level, one is deleted.</summary>
    [Collection("web")]
    public class InitMemberTypeTests
    {
        private readonly WebHostFixture _web;

        public InitMemberTypeTests(WebHostFixture web) { _web = web; }

        [Fact]
        public void Two_stores_get_the_same_default_level_and_one_is_deleted()
        {
            const string path = "Vip/OLVipInitMemberTypeAppService/";
            // Deletes the earlier rows before inserting the two stores and the member type, so the
            // inserts cannot clash with a run that stopped midway.
            TestDb.Exec(@"DELETE FROM t_vip_init_member_type WHERE branch_no IN ('9ZM1','9ZM2'); DELETE FROM t_bd_branch_info WHERE branch_no IN ('9ZM1','9ZM2');
                DELETE FROM t_rm_vip_type WHERE type_id = '9Z';
                INSERT INTO t_bd_branch_info (branch_no, branch_name) VALUES ('9ZM1', N'一店'), ('9ZM2', N'二店');
                INSERT INTO t_rm_vip_type (type_id, type_name) VALUES ('9Z', N'金卡');");
            try
            {
                // A single Insert lists both stores. An empty error means both were accepted.
                var inserted = Api.Call(_web, path + "Insert", new { data = new { type_id = "9Z", branchNoList = new[] { "9ZM1", "9ZM2" } }, operId = "1001", operName = "", branchNo = "0000", branchName = "", error = "" });
                Assert.Equal("", (string)inserted["out"]["error"]);
                // Deletes only the 9ZM1 row, identified by both its store and its type.
                var deleted = Api.Call(_web, path + "Delete", new { data = new { branch_no = "9ZM1", type_id = "9Z" }, operId = "1001", operName = "", branchNo = "0000", branchName = "", error = "" });
                Assert.True((bool)deleted["result"], (string)deleted["out"]["error"]);
                // After the delete, the only row left for type 9Z should be store 9ZM2's.
                Assert.Equal("9ZM2", TestDb.Scalar("SELECT branch_no FROM t_vip_init_member_type WHERE type_id = '9Z'"));
            }
            finally
            {
                TestDb.Exec(@"DELETE FROM t_vip_init_member_type WHERE branch_no IN ('9ZM1','9ZM2'); DELETE FROM t_bd_branch_info WHERE branch_no IN ('9ZM1','9ZM2');
                    DELETE FROM t_rm_vip_type WHERE type_id = '9Z';");
            }
        }
    }
}
