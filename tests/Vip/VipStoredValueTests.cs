// Stored value through the program's handler, on cards each test makes (balances are kept encoded, LockOper):
// a batch recharge adds the amount and its gift to the balance and writes the ledger, the payment and the points
// given; a franchise store recharges only inside its saving grant; a project recharge paid from the card lowers the
// balance and is refused beyond it, crediting the item counts of the card; a gift exchange is approved, moves
// counts from the lines to the chosen item, and refuses a negative quantity or no card; a card with a
// balance cannot be abandoned; the salesman hand-over moves the members of one salesman to another that exists;
// referral commissions go to the referrer's stored value once, or are discarded; members are changed in a batch
// (salesman, referrer, dates, credit and labels).
using System;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Vip
{
    /// <summary>
    /// The VipSeed parameter makes xUnit build that class fixture before any test runs; the
    /// constructor keeps nothing from it. The tests use salesman VS01, items VI001 and VI002 and
    /// branch VR01 without inserting them.
    /// </summary>
    [Collection("web")]
    public class VipStoredValueTests : IClassFixture<VipSeed>
    {
        private readonly WebHostFixture _web;

        public VipStoredValueTests(WebHostFixture web, VipSeed seed) { _web = web; }

        /// <summary>
        /// Every handler call goes through here with the same identity arguments, 1001 and VR01. A
        /// non-200 status fails with the service, method and answer in the message. Callers then
        /// read the return value under "result" and the handler's out parameters under "out".
        /// </summary>
        private JObject Call(string service, string method, JObject args)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/Vip/" + service + "/" + method, args.ToString(), out answer, "1001", "VR01");
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }

        /// <summary>
        /// Fills the operator fields into the given object and returns that same object, so a sheet
        /// sent twice carries them both times. err is reset to empty on each call.
        /// </summary>
        private static JObject Oper(JObject args, string branchNo = "VR01")
        {
            args["operId"] = "1001"; args["operName"] = "管理员"; args["branchNo"] = branchNo; args["branchName"] = "会员店"; args["err"] = "";
            return args;
        }

        /// <summary>
        /// Forget runs first, so rows left by an aborted run can't collide. The balance is written
        /// through AmountEncrypt because residual_amt holds the encoded form. The (object) cast
        /// lets ?? choose between a string and DBNull, which have no common type otherwise.
        /// </summary>
        private static void Card(string cardId, decimal balance, string branchNo = "VR01", string saleId = null)
        {
            Forget(cardId);
            TestDb.Exec(@"INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, card_type, branch_no, sale_id, mobile, card_status, residual_amt, oper_date)
                          VALUES (@c, @c, N'储值客', 'VQ', @b, @s, '13900000009', '0', @r, GETDATE())",
                "@c", cardId, "@b", branchNo, "@s", (object)saleId ?? DBNull.Value, "@r", LockOper.AmountEncrypt(balance));
        }

        /// <summary>
        /// The order of these deletes matters. Pay-flow rows are found through savelist flow
        /// numbers and exchange sheet numbers, so they must go before those tables are emptied.
        /// Exchange details go before their master, and the member row goes last.
        /// </summary>
        private static void Forget(string cardId)
        {
            TestDb.Exec(@"DELETE FROM t_rm_payflow WHERE flow_no IN (SELECT flow_no FROM t_rm_vip_savelist WHERE card_id = @c)
                            OR voucher_no IN (SELECT sheet_no FROM t_rm_tend_vip_conver_master WHERE card_id = @c);
                          DELETE FROM t_rm_vip_savelist WHERE card_id = @c;
                          DELETE FROM t_rm_vip_acclist WHERE card_id = @c;
                          DELETE FROM t_rm_vip_rebate WHERE card_id = @c;
                          DELETE FROM t_rm_tend_vip_conver_detail WHERE sheet_no IN (SELECT sheet_no FROM t_rm_tend_vip_conver_master WHERE card_id = @c);
                          DELETE FROM t_rm_tend_vip_conver_master WHERE card_id = @c;
                          DELETE FROM t_rm_tend_vip_info WHERE card_id = @c;
                          DELETE FROM t_rm_vip_info WHERE card_id = @c;", "@c", cardId);
        }

        private static decimal Balance(string cardId)
        {
            return LockOper.AmountDecrypt((string)TestDb.Scalar("SELECT residual_amt FROM t_rm_vip_info WHERE card_id = @c", "@c", cardId));
        }

        /// <summary>
        /// Builds one recharge line in which recharge_amt and pay_amt both equal the amount,
        /// send_amt is the gift and send_acc the points given. Nothing is sent here; the caller
        /// passes the result to Call.
        /// </summary>
        private static JObject Recharge(string cardId, decimal amount, decimal gift, string branchNo, bool franchise, decimal points = 0m)
        {
            var args = new JObject
            {
                ["oper_id"] = "1001", ["loginBranchNo"] = branchNo, ["pay_way"] = "RMB", ["memo"] = "批量充值测试", ["flowno"] = null, ["errorMsg"] = "", ["saleId"] = "VS01",
                ["rechargeLst"] = new JArray(new JObject
                {
                    ["card_id"] = cardId, ["card_no"] = cardId, ["card_type"] = "VQ", ["branch_no"] = branchNo,
                    ["recharge_amt"] = amount, ["pay_amt"] = amount, ["send_amt"] = gift, ["send_acc"] = points
                })
            };
            // Only franchise calls carry loginTradeType "2"; the grant test relies on it to reach
            // the grant check.
            if (franchise) args["loginTradeType"] = "2";
            return args;
        }

        [Fact]
        public void A_batch_recharge_adds_the_amount_and_its_gift_to_the_balance()
        {
            try
            {
                Card("VSV01", 30m);
                JObject done = Call("ValueCardBatchRechargeAppService", "BatchRecharge", Recharge("VSV01", 100m, 10m, "VR01", false, 5m));
                Assert.True((bool)done["result"], done.ToString());
                // 30 already on the card plus 100 paid plus 10 gift gives 140.
                Assert.Equal(140m, Balance("VSV01"));

                // Exactly one ledger row is expected. Its consum_amt of 110 is amount plus gift,
                // while real_amt holds only the 100 paid. Its PT flow number is what links it to
                // the RMB payment row.
                var ledger = TestDb.Table("SELECT flow_no, oper_des, consum_amt, real_amt, db_flag FROM t_rm_vip_savelist WHERE card_id = 'VSV01'");
                Assert.Equal(1, ledger.Rows.Count);
                Assert.Equal("储值卡批量充值", ledger.Rows[0]["oper_des"]);
                Assert.Equal(110m, Convert.ToDecimal(ledger.Rows[0]["consum_amt"]));
                Assert.Equal(100m, Convert.ToDecimal(ledger.Rows[0]["real_amt"]));
                string flowNo = (string)ledger.Rows[0]["flow_no"];
                Assert.StartsWith("PT", flowNo);
                Assert.Equal(100m, Convert.ToDecimal(TestDb.Scalar("SELECT pay_amount FROM t_rm_payflow WHERE flow_no = @f AND pay_way = 'RMB'", "@f", flowNo)));
                // The points row must be single. Its remain_acc equals the 5 given, which matches
                // a card created with no points.
                var points = TestDb.Table("SELECT acc_num, remain_acc, oper_des FROM t_rm_vip_acclist WHERE card_id = 'VSV01'");
                Assert.Equal("储值卡充值赠送积分", points.Rows.Cast<System.Data.DataRow>().Single()["oper_des"]);
                Assert.Equal(5m, Convert.ToDecimal(points.Rows[0]["acc_num"]));
                Assert.Equal(5m, Convert.ToDecimal(points.Rows[0]["remain_acc"]));
            }
            finally { Forget("VSV01"); }
        }

        [Fact]
        public void A_batch_recharge_of_a_card_without_a_balance_sets_its_balance()
        {
            try
            {
                Card("VSV03", 0m);
                // Card always writes an encoded zero, so the column is nulled here to reach the
                // path where there is no balance at all; the recharge must then set it to exactly
                // 100.
                TestDb.Exec("UPDATE t_rm_vip_info SET residual_amt = NULL WHERE card_id = 'VSV03'");
                JObject done = Call("ValueCardBatchRechargeAppService", "BatchRecharge", Recharge("VSV03", 100m, 0m, "VR01", false));
                Assert.True((bool)done["result"], done.ToString());
                Assert.Equal(100m, Balance("VSV03"));
            }
            finally { Forget("VSV03"); }
        }

        [Fact]
        public void A_franchise_store_recharges_only_inside_its_saving_grant()
        {
            try
            {
                Card("VSV02", 0m, "VR02");
                TestDb.Exec("DELETE FROM t_sys_saving_grant WHERE branch_no = 'VR02'");
                // With no grant row for VR02, the franchise recharge is refused and the reason
                // comes back in the errorMsg out parameter.
                JObject refused = Call("ValueCardBatchRechargeAppService", "BatchRecharge", Recharge("VSV02", 100m, 0m, "VR02", true));
                Assert.False((bool)refused["result"]);
                Assert.Contains("加盟储值授权未授权当前加盟店", (string)refused["out"]["errorMsg"]);

                // The grant runs from a year ago to a year ahead, so only its amount of 150 can
                // limit the recharges below.
                TestDb.Exec("INSERT INTO t_sys_saving_grant (branch_no, grant_amt, grant_type, begin_date, end_date) VALUES ('VR02', 150, 'm', @b, @e)",
                    "@b", DateTime.Today.AddYears(-1), "@e", DateTime.Today.AddYears(1));
                JObject done = Call("ValueCardBatchRechargeAppService", "BatchRecharge", Recharge("VSV02", 100m, 0m, "VR02", true));
                Assert.True((bool)done["result"], done.ToString());
                Assert.Equal(100m, Balance("VSV02"));

                // The second 100 alone is under 150, but with the first it makes 200. It is
                // refused, so the grant counts what the store has already recharged, and the
                // balance stays at 100.
                JObject beyond = Call("ValueCardBatchRechargeAppService", "BatchRecharge", Recharge("VSV02", 100m, 0m, "VR02", true));
                Assert.False((bool)beyond["result"]);
                Assert.Equal("当前门店储值卡充值金额超出加盟储值授权的授权金额了", (string)beyond["out"]["errorMsg"]);
                Assert.Equal(100m, Balance("VSV02"));
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_sys_saving_grant WHERE branch_no = 'VR02'");
                Forget("VSV02");
            }
        }

        /// <summary>
        /// A new project-recharge sheet (empty sheet_no) paid from the stored value (SAV) with one
        /// line, one VI002 at the whole amount.
        /// </summary>
        private JObject CfSheet(string cardId, decimal amount)
        {
            return new JObject
            {
                ["mstDTO"] = new JObject { ["sheet_no"] = "", ["card_id"] = cardId, ["pay_way"] = "SAV", ["sheet_amt"] = amount, ["sale_id"] = "VS01", ["branch_no"] = "VR01" },
                ["detDTOs"] = new JArray(new JObject { ["item_no"] = "VI002", ["num1"] = 1, ["num2"] = 1, ["sale_price"] = amount, ["old_qty"] = 0, ["old_amt"] = 0 })
            };
        }

        /// <summary>
        /// Puts the saved number into the sheet and drops the three delta lists that SaveSheet was
        /// given as nulls, so approval gets the master and lines alone.
        /// </summary>
        private JObject ApproveCf(JObject sheet, string sheetNo)
        {
            sheet["mstDTO"]["sheet_no"] = sheetNo;
            sheet.Remove("addedDetDTOs"); sheet.Remove("deletedDetDTOs"); sheet.Remove("updatedDetDTOs");
            return Call("CFAppService", "ApproveSheet", Oper(sheet));
        }

        [Fact]
        public void A_project_recharge_paid_from_the_card_lowers_the_balance_and_is_refused_beyond_it()
        {
            try
            {
                Card("VSV03", 50m);
                JObject sheet = CfSheet("VSV03", 20m);
                // The delta lists are sent explicitly as nulls for the save; ApproveCf removes
                // them again.
                sheet["addedDetDTOs"] = null; sheet["deletedDetDTOs"] = null; sheet["updatedDetDTOs"] = null;
                JObject saved = Call("CFAppService", "SaveSheet", Oper(sheet));
                string sheetNo = (string)saved["result"]["sheet_no"];
                Assert.StartsWith("CF", sheetNo);

                JObject approved = ApproveCf(sheet, sheetNo);
                Assert.True((bool)approved["result"]["isApproved"], approved.ToString());
                // Approval takes the 20 from the card's 50, leaving 30, and credits one VI002 use
                // to the card's item counts.
                Assert.Equal(30m, Balance("VSV03"));
                Assert.Equal("SAV", (string)TestDb.Scalar("SELECT pay_way FROM t_rm_payflow WHERE voucher_no = @s AND memo = '储值卡项目充值'", "@s", sheetNo));
                Assert.Equal(1m, Convert.ToDecimal(TestDb.Scalar("SELECT limit_qty FROM t_rm_tend_vip_info WHERE card_id = 'VSV03' AND item_no = 'VI002'")));

                JObject second = CfSheet("VSV03", 40m);
                second["addedDetDTOs"] = null; second["deletedDetDTOs"] = null; second["updatedDetDTOs"] = null;
                string secondNo = (string)Call("CFAppService", "SaveSheet", Oper(second))["result"]["sheet_no"];
                JObject refused = ApproveCf(second, secondNo);
                // The refused approval returns a null result, not isApproved false, with the
                // reason in the err out parameter. Balance, item count and approve_flag all stay
                // as before, so nothing is applied in part.
                Assert.Equal(JTokenType.Null, refused["result"].Type);
                Assert.Equal("储值卡余额不足！", (string)refused["out"]["err"]);
                Assert.Equal(30m, Balance("VSV03"));
                Assert.Equal(1m, Convert.ToDecimal(TestDb.Scalar("SELECT limit_qty FROM t_rm_tend_vip_info WHERE card_id = 'VSV03' AND item_no = 'VI002'")));
                Assert.Equal("0", ((string)TestDb.Scalar("SELECT approve_flag FROM t_rm_tend_vip_conver_master WHERE sheet_no = @s", "@s", secondNo)).Trim());
            }
            finally { Forget("VSV03"); }
        }

        [Fact]
        public void A_gift_exchange_is_approved_and_refuses_a_negative_quantity()
        {
            try
            {
                Card("VSV04", 0m);
                TestDb.Exec("INSERT INTO t_rm_tend_vip_info (card_id, item_no, limit_qty, real_qty, sale_price) VALUES ('VSV04', 'VI002', 5, 0, 50)");
                // The chosen item is VI001, one unit at 100, exchanged for two VI002 at 50. The
                // values balance: 2 × 50 = 100 = 1 × 100.
                var master = new JObject { ["sheet_no"] = "", ["card_id"] = "VSV04", ["pay_way"] = "RMB", ["sheet_amt"] = 0, ["sale_id"] = "VS01", ["branch_no"] = "VR01", ["ori_item_no"] = "VI001", ["ori_qty"] = 1, ["sale_price"] = 100 };
                var lines = new JArray(new JObject { ["item_no"] = "VI002", ["num2"] = 2, ["real_qty"] = 2, ["sale_price"] = 50, ["old_qty"] = 0 });
                JObject saved = Call("CCAppService", "SaveSheet", Oper(new JObject { ["mstDTO"] = master, ["detDTOs"] = lines, ["addedDetDTOs"] = null, ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = null }));
                string sheetNo = (string)saved["result"]["sheet_no"];
                Assert.StartsWith("CC", sheetNo);
                // The saved master comes back with an item name the request never sent, filled in
                // by the handler.
                Assert.Equal("一段奶粉", (string)saved["result"]["item_name"]);

                master["sheet_no"] = sheetNo;
                JObject approved = Call("CCAppService", "ApproveSheet", Oper(new JObject { ["mstDTO"] = master, ["detDTOs"] = lines }));
                Assert.True((bool)approved["result"]["isApproved"], approved.ToString());
                Assert.Equal("1", ((string)TestDb.Scalar("SELECT approve_flag FROM t_rm_tend_vip_conver_master WHERE sheet_no = @s", "@s", sheetNo)).Trim());
                Assert.Equal(2m, Convert.ToDecimal(TestDb.Scalar("SELECT real_qty FROM t_rm_tend_vip_conver_detail WHERE sheet_no = @s AND item_no = 'VI002'", "@s", sheetNo)));
                JArray left = (JArray)Call("CCAppService", "GetCCDTOBySelectedCardId", new JObject { ["card_id"] = "VSV04", ["branch_no"] = "VR01", ["tendId"] = "", ["msg"] = "" })["result"];
                // After approval the card's counts read VI002 5 − 2 = 3 and VI001 1. Sorting makes
                // the check independent of the order in which the rows come back.
                Assert.Equal(new[] { "VI001:1", "VI002:3" }, left.Select(l => (string)l["item_no"] + ":" + (decimal)l["old_qty"]).OrderBy(x => x));

                // DeepClone keeps the later edits off the approved master.
                var again = (JObject)master.DeepClone();
                again["sheet_no"] = "";
                var negative = new JArray(new JObject { ["item_no"] = "VI002", ["num2"] = -1, ["real_qty"] = -1, ["sale_price"] = 50, ["old_qty"] = 0 });
                JObject refused = Call("CCAppService", "SaveSheet", Oper(new JObject { ["mstDTO"] = again, ["detDTOs"] = negative, ["addedDetDTOs"] = null, ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = null }));
                Assert.Equal(JTokenType.Null, refused["result"].Type);
                Assert.Equal("第1行商品[VI002]数量不能为负数！", (string)refused["out"]["err"]);

                // This save reuses the valid positive lines and clears only card_id, so the
                // refusal can come only from the missing card.
                again["card_id"] = "";
                JObject noCard = Call("CCAppService", "SaveSheet", Oper(new JObject { ["mstDTO"] = again, ["detDTOs"] = lines, ["addedDetDTOs"] = null, ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = null }));
                Assert.Equal("会员卡号不能为空！", (string)noCard["out"]["err"]);
            }
            finally { Forget("VSV04"); }
        }

        [Fact]
        public void Referral_commissions_go_to_the_referrer_stored_value_once_or_are_discarded()
        {
            const string service = "RptVipFenxiaoTichengQueryExtTichengDetailAppService";
            try
            {
                Card("VSV07", 10m);
                // Leftover rows for these flow numbers are deleted before inserting. The two
                // commissions, 12 and 3, name VSV07 as referrer, start with status '0' and are
                // dated ten days back, inside the 30-day report window.
                TestDb.Exec(@"DELETE FROM t_vip_fa_plan_result WHERE flow_no IN ('VFA01', 'VFA02'); DELETE FROM t_rm_payflow WHERE flow_no IN ('VFA01', 'VFA02');
                              INSERT INTO t_vip_fa_plan_result (flow_no, Fa_status, branch_no, card_id, referer_id, deduct_amt, sale_amt, oper_date)
                              VALUES ('VFA01', '0', 'VR01', 'VC002', 'VSV07', 12, 120, @d), ('VFA02', '0', 'VR01', 'VC002', 'VSV07', 3, 30, @d);
                              INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, card_id, sell_way, sale_amount, pay_amount, pay_way, oper_date)
                              VALUES ('VFA01', 1, 'VR01', 'VC002', 'A', 120, 120, 'RMB', @d), ('VFA02', 1, 'VR01', 'VC002', 'A', 30, 30, 'RMB', @d);",
                    "@d", DateTime.Today.AddDays(-10));
                // A delegate, so the report can be read again after each change. The VFA filter
                // below ignores other rows that may fall in the same window.
                Func<JArray> report = () => (JArray)Call(service, "Query", new JObject
                {
                    ["beginPosition"] = 1, ["endPosition"] = 50, ["sort"] = null, ["asc"] = true, ["currentOperId"] = "1001", ["currentBranchNo"] = "0000",
                    ["currentBranchTradeType"] = "0", ["isAreaLogin"] = false, ["currentAreaNo"] = null, ["time"] = null,
                    ["conditions"] = new JObject { ["beginDate"] = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd"), ["endDate"] = DateTime.Today.ToString("yyyy-MM-dd"), ["IsVipOnly"] = "0", ["branch_no"] = "VR01" }
                })["result"];
                Assert.Equal(new[] { "可转储值", "可转储值" }, report().Where(r => ((string)r["flow_no"]).StartsWith("VFA")).Select(r => (string)r["fa_status"]));

                JObject stored = Call(service, "batchStored", new JObject { ["flow_nos"] = new JArray("VFA01"), ["operid"] = "1001", ["messing"] = "" });
                Assert.True((bool)stored["result"], stored.ToString());
                // The card's 10 plus the 12 commission of VFA01 gives 22; VFA02 is not touched.
                Assert.Equal(22m, Balance("VSV07"));
                // The join goes through fa_flow_no, which holds the ledger flow the commission
                // produced. Single proves exactly one credit: 12 moved in, 22 remaining.
                var paid = TestDb.Table(@"SELECT s.consum_amt, s.remain_amt FROM t_rm_vip_savelist s INNER JOIN t_vip_fa_plan_result r ON r.fa_flow_no = s.flow_no
                                          WHERE s.card_id = 'VSV07' AND s.oper_des = '分销提成转储值' AND r.flow_no = 'VFA01'").Rows.Cast<System.Data.DataRow>().Single();
                Assert.Equal(new[] { 12m, 22m }, new[] { Convert.ToDecimal(paid["consum_amt"]), Convert.ToDecimal(paid["remain_amt"]) });
                Assert.Equal("已转储值", (string)report().Single(r => (string)r["flow_no"] == "VFA01")["fa_status"]);
                // Storing VFA01 a second time is refused and leaves the balance at 22.
                Assert.False((bool)Call(service, "batchStored", new JObject { ["flow_nos"] = new JArray("VFA01"), ["operid"] = "1001", ["messing"] = "" })["result"]);
                Assert.Equal(22m, Balance("VSV07"));

                // The discard still succeeds for VFA02. The message names VFA01, which was already
                // stored and cannot be discarded.
                JObject discarded = Call(service, "batchStop", new JObject { ["flow_nos"] = new JArray("VFA01", "VFA02"), ["operid"] = "1001", ["messing"] = "" });
                Assert.Equal("废弃成功但存在存在不可废弃的单号:VFA01", (string)discarded["out"]["messing"]);
                Assert.Equal("已废弃", (string)report().Single(r => (string)r["flow_no"] == "VFA02")["fa_status"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_vip_fa_plan_result WHERE flow_no IN ('VFA01', 'VFA02'); DELETE FROM t_rm_payflow WHERE flow_no IN ('VFA01', 'VFA02')");
                Forget("VSV07");
            }
        }

        [Fact]
        public void Members_are_changed_in_a_batch_logged_and_listed_with_their_balance()
        {
            try
            {
                Card("VSV08", 30m); Card("VSV09", 0m);
                // The two cards get the same salesman, referrer, stored-value end date, credit
                // amount (guazhang) and two labels; the date is sent as a yyyy-MM-dd string.
                var args = new JObject
                {
                    ["cardIdList"] = new JArray("VSV08", "VSV09"), ["operId"] = "1001", ["branchNo"] = "VR01", ["message"] = "",
                    ["props"] = new JObject { ["sale_man"] = "VS01", ["refId"] = "VC001", ["endDateSav"] = DateTime.Today.AddYears(1).ToString("yyyy-MM-dd"),
                        ["guazhang"] = 500.5m, ["vip_label"] = new JArray("VTG1", "VTG2") }
                };
                JObject changed = Call("BatchChangeVipInfoAppService", "BatchModify", args);
                Assert.True((bool)changed["result"], changed.ToString());
                var cards = TestDb.Table("SELECT sale_id, referrer_id, sav_end_date, vip_creditamt FROM t_rm_vip_info WHERE card_id IN ('VSV08', 'VSV09')");
                Assert.All(cards.Rows.Cast<System.Data.DataRow>(), r =>
                {
                    Assert.Equal("VS01", r["sale_id"]);
                    Assert.Equal("VC001", r["referrer_id"]);
                    Assert.Equal(DateTime.Today.AddYears(1), (DateTime)r["sav_end_date"]);
                    Assert.Equal(500.5m, Convert.ToDecimal(r["vip_creditamt"]));
                });
                // 2 cards × 2 labels gives 4 tag rows.
                Assert.Equal(4, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(*) FROM t_rm_vip_info_tag WHERE card_id IN ('VSV08', 'VSV09') AND tag_id IN ('VTG1', 'VTG2')")));
                Assert.Contains("推荐人ID:VC001", (string)TestDb.Scalar("SELECT TOP 1 description FROM t_sys_operator_log WHERE trans_no = '批量修改会员信息' AND description LIKE '%VC001%' ORDER BY flow_id DESC"));

                JToken member = Call("BatchChangeVipInfoAppService", "Query", new JObject
                {
                    ["beginPosition"] = 1, ["endPosition"] = 50, ["sort"] = null, ["asc"] = true, ["conditions"] = new JObject { ["card_id"] = "VSV08" },
                    ["currentOperId"] = "1001", ["currentBranchNo"] = "0000", ["currentBranchTradeType"] = "0", ["isAreaLogin"] = false, ["currentAreaNo"] = null, ["time"] = null
                })["result"].Single();
                // The listing returns the balance decoded, as the plain text "30", and the
                // salesman's name looked up from VS01.
                Assert.Equal("30", (string)member["residual_amt"]);
                Assert.Equal("导购甲", (string)member["sale_name"]);
            }
            finally
            {
                // Forget touches neither the operator log nor the tag rows, so they are removed
                // here first.
                TestDb.Exec("DELETE FROM t_sys_operator_log WHERE trans_no = '批量修改会员信息' AND description LIKE '%VC001%'; DELETE FROM t_rm_vip_info_tag WHERE card_id IN ('VSV08', 'VSV09')");
                Forget("VSV08"); Forget("VSV09");
            }
        }

        [Fact]
        public void A_card_is_abandoned_only_without_a_balance()
        {
            try
            {
                Card("VSV05", 10m);
                var args = new JObject { ["cardIdList"] = new JArray("VSV05"), ["operId"] = "1001", ["message"] = "" };
                JObject refused = Call("BatchChangeVipInfoAppService", "AbandCard", args);
                Assert.False((bool)refused["result"]);
                Assert.Equal("会员[VSV05]有余额,请先退余额！！", (string)refused["out"]["message"]);

                // The zero must be written encoded, as the column holds only the encoded form.
                TestDb.Exec("UPDATE t_rm_vip_info SET residual_amt = @r WHERE card_id = 'VSV05'", "@r", LockOper.AmountEncrypt(0m));
                Assert.True((bool)Call("BatchChangeVipInfoAppService", "AbandCard", args)["result"]);
                Assert.Equal("3", ((string)TestDb.Scalar("SELECT card_status FROM t_rm_vip_info WHERE card_id = 'VSV05'")).Trim());
            }
            finally { Forget("VSV05"); }
        }

        [Fact]
        public void The_members_of_a_salesman_go_to_another_that_exists()
        {
            try
            {
                Card("VSV06", 0m, "VR01", "VS09");
                var args = new JObject { ["oldSaleMan"] = "VS09", ["newSaleMan"] = "VSX", ["operId"] = "1001", ["message"] = "" };
                // The new salesman is checked for existence before any member moves, and the
                // refusal names it in the message out parameter.
                JObject refused = Call("BatchChangeVipInfoAppService", "ChangeSaleManExpress", args);
                Assert.False((bool)refused["result"]);
                Assert.Equal("营业员【VSX】不存在！", (string)refused["out"]["message"]);

                args["newSaleMan"] = "VS01";
                Assert.True((bool)Call("BatchChangeVipInfoAppService", "ChangeSaleManExpress", args)["result"]);
                Assert.Equal("VS01", (string)TestDb.Scalar("SELECT sale_id FROM t_rm_vip_info WHERE card_id = 'VSV06'"));
            }
            finally { Forget("VSV06"); }
        }

        [Fact]
        public void A_project_recharge_paid_from_the_card_uses_one_of_its_uses_and_keeps_its_lines_in_order()
        {
            try
            {
                Card("VYS1", 50m);
                TestDb.Exec("UPDATE t_rm_vip_info SET use_num = 3 WHERE card_id = 'VYS1'");
                JObject sheet = CfSheet("VYS1", 20m);
                // Row ids are given against the sending order (VI002 as 2, then VI001 as 1), so
                // reading the lines back shows whether the order comes from row_id.
                sheet["detDTOs"][0]["row_id"] = 2;
                ((JArray)sheet["detDTOs"]).Add(new JObject { ["row_id"] = 1, ["item_no"] = "VI001", ["num1"] = 1, ["num2"] = 1, ["sale_price"] = 0, ["old_qty"] = 0, ["old_amt"] = 0 });
                sheet["addedDetDTOs"] = null; sheet["deletedDetDTOs"] = null; sheet["updatedDetDTOs"] = null;
                string sheetNo = (string)Call("CFAppService", "SaveSheet", Oper(sheet))["result"]["sheet_no"];
                JArray lines = (JArray)Call("CFAppService", "GetDetailDTOBySheetNo", new JObject { ["sheetNo"] = sheetNo })["result"];
                Assert.Equal(new[] { "VI001", "VI002" }, lines.Select(l => (string)l["item_no"]));
                // The cast to decimal? turns a missing row_id into null, which fails the
                // comparison instead of throwing.
                Assert.Equal(new decimal?[] { 1m, 2m }, lines.Select(l => (decimal?)l["row_id"]));

                JObject approved = ApproveCf(sheet, sheetNo);
                Assert.True((bool)approved["result"]["isApproved"], approved.ToString());
                // Approval takes one use from the card, 3 − 1 = 2.
                Assert.Equal(2m, Convert.ToDecimal(TestDb.Scalar("SELECT use_num FROM t_rm_vip_info WHERE card_id = 'VYS1'")));
            }
            finally { Forget("VYS1"); }
        }
    }
}
