// The balance conversion through the program's handler: every member card's balance is stored encrypted
// afterwards. The balances of the cards other tests keep are put back as they were.
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.Web;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Lantelin
{
    /// <summary>
    /// Shares the "web" collection's host and is not run in parallel with the other classes of that
    /// collection.
    /// </summary>
    [Collection("web")]
    public class DataConverterTests
    {
        private readonly WebHostFixture _web;

        public DataConverterTests(WebHostFixture web)
        {
            _web = web;
        }

        [Fact]
        public void Card_balances_are_stored_encrypted()
        {
            // Card TLV1 is written fresh with a plain balance of '125.5'. The DELETE runs first so
            // a row left over from an earlier run does not collide.
            TestDb.Exec("DELETE FROM t_rm_vip_info WHERE card_id = 'TLV1'; INSERT INTO t_rm_vip_info (card_id, card_no, residual_amt) VALUES ('TLV1', 'TLV1', '125.5')");
            // The balances of every other card are read before the conversion so the finally block
            // can write them back.
            DataTable before = TestDb.Table("SELECT card_id, residual_amt FROM t_rm_vip_info WHERE card_id <> 'TLV1'");
            try
            {
                Assert.True((bool)Api.Call(_web, "Lantelin/DataConverterAppService/DataConverter", new { })["result"]);
                // The stored balance must equal what LockOper.AmountEncrypt gives for the same
                // plain text "125.5".
                Assert.Equal(LockOper.AmountEncrypt("125.5"), (string)TestDb.Scalar("SELECT residual_amt FROM t_rm_vip_info WHERE card_id = 'TLV1'"));
            }
            finally
            {
                // Runs even when an assertion fails, and writes each saved balance back by
                // card_id.
                foreach (DataRow row in before.Rows.Cast<DataRow>())
                    TestDb.Exec("UPDATE t_rm_vip_info SET residual_amt = @a WHERE card_id = @c", "@a", row["residual_amt"], "@c", row["card_id"]);
                TestDb.Exec("DELETE FROM t_rm_vip_info WHERE card_id = 'TLV1'");
            }
        }
    }
}
