// Member (Vip) points and marketing-plan reports: each report, run through the program's handler on data this
// class makes, returns the rows and the total its SQL computes from that data. The data (every key starts with QB)
// is written by VipPointsAndMarketingSeed when the class starts and deleted when it ends: two stores, a member type,
// two items, a salesman, three members, points, stored-value, gift and paid-membership flows, sales, coupons and the
// marketing, contact, birthday, full-gift and coupon-bag plans of May 2020.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Vip
{
    /// <summary>
    /// Class fixture that xUnit builds once before the first test of
    /// VipPointsAndMarketingReportTests and disposes after the last. Every test therefore reads the
    /// same seeded rows, and a test that adds rows of its own must remove them itself.
    /// </summary>
    public sealed class VipPointsAndMarketingSeed : IDisposable
    {
        public VipPointsAndMarketingSeed()
        {
            // Runs the whole script in one call. The deletes come first, so rows left behind by an
            // earlier run that never reached Dispose are cleared before the inserts, and the
            // inserts do not collide with them.
            TestDb.Exec(Sql);
        }

        public void Dispose()
        {
            // Keeps only the lines whose text, after leading spaces, starts with DELETE (ordinal,
            // so case-sensitive) and rejoins them with newlines. The INSERT lines and their
            // continuation rows, which start with a space and an opening parenthesis, are dropped.
            // A delete written in lower case or split over two lines would still run at setup but
            // would be skipped here.
            TestDb.Exec(string.Join("\n", Sql.Split('\n').Where(l => l.TrimStart().StartsWith("DELETE", StringComparison.Ordinal))));
        }

        /// <summary>
        /// Each table the script inserts into is first cleared of the same keys, by exact key lists
        /// or by LIKE 'QB%'. The t_rm_vip_info delete names only QBC01 to QBC03, so any other
        /// member a test adds survives teardown. The seeded amounts are what the expected report
        /// values in Reports are checked against.
        /// </summary>
        private const string Sql = @"
DELETE FROM t_bd_branch_info WHERE branch_no IN ('QB01','QB02');
DELETE FROM t_bd_branch_info_his WHERE branch_no = 'QB01';
DELETE FROM t_rm_vip_type WHERE type_id IN ('QBT','QBU');
DELETE FROM t_bd_item_info WHERE item_no IN ('QBI01','QBI02');
DELETE FROM t_bd_item_cls WHERE item_clsno IN ('QB1','QB101','QB2','QB201');
DELETE FROM t_bd_item_brand WHERE item_brand IN ('QBB1','QBB2');
DELETE FROM t_rm_saleman WHERE sale_id = 'QBS1';
DELETE FROM t_sys_operator WHERE oper_id = 'QBO1';
DELETE FROM t_bd_payment_info WHERE pay_way = 'QB';
DELETE FROM t_rm_vip_info WHERE card_id IN ('QBC01','QBC02','QBC03');
DELETE FROM t_rm_vip_info_spec_mombaby WHERE card_id = 'QBC01';
DELETE FROM t_rm_vip_acclist WHERE card_id LIKE 'QB%';
DELETE FROM t_rm_vip_acclist_his WHERE card_id LIKE 'QB%';
DELETE FROM t_rm_vip_savelist WHERE card_id LIKE 'QB%';
DELETE FROM t_rm_vip_savelist_his WHERE card_id LIKE 'QB%';
DELETE FROM t_rm_vip_good_flow WHERE card_id LIKE 'QB%';
DELETE FROM t_rm_giftcert_baseinfo WHERE cert_code = 'QBCT1';
DELETE FROM t_rm_gift_certificate WHERE giftcert_no LIKE 'QB%';
DELETE FROM t_rm_giftgoodsvip WHERE card_id LIKE 'QB%';
DELETE FROM t_vip_mk_plan_master WHERE plan_no = 'QBMK1';
DELETE FROM t_vip_ls_plan_master WHERE plan_no IN ('QBLS1','QBLS2');
DELETE FROM t_vip_bs_plan_master WHERE plan_no = 'BSQB1';
DELETE FROM t_rm_saleflow WHERE flow_no IN ('QBF02','QBF03','QBF04','QBF05');
DELETE FROM t_rm_payflow WHERE flow_no IN ('QBF05','QBG02');
DELETE FROM t_vip_gt_model WHERE model_no = 'QBM1';
DELETE FROM t_vip_gt_plan_master WHERE plan_no = 'QBGT1';
DELETE FROM t_vip_gt_plan_detail WHERE card_id LIKE 'QB%';
DELETE FROM t_vip_ta_flow_master WHERE sheet_no = 'QBTA1';
DELETE FROM t_vip_ta_flow_detail WHERE sheet_no = 'QBTA1';
DELETE FROM t_vip_birthday_plan_master WHERE plan_no = 'QBBP1';
DELETE FROM t_vip_birthday_plan_flow WHERE card_id LIKE 'QB%';
DELETE FROM t_rm_vipupgrade_record WHERE card_id LIKE 'QB%';
DELETE FROM t_vip_certbags_set WHERE certbags_id = 'QBCB1';
DELETE FROM t_vip_certbags_flow WHERE card_id LIKE 'QB%';
DELETE FROM t_rm_vipcumalativefullgift_master WHERE sheet_no = 'QBFG1';
DELETE FROM t_rm_vipcumalativefullgift_info WHERE card_id LIKE 'QB%';
DELETE FROM t_rm_vip_fq WHERE card_id LIKE 'QB%';
DELETE FROM t_rm_vip_plus WHERE plus_no = 'QBP1';
DELETE FROM t_rm_vip_plusflow WHERE card_id LIKE 'QB%';
INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type, isviponly, branch_clsno) VALUES ('QB01', N'乙一店', '0', '0', 'QB'), ('QB02', N'乙二店', '0', '0', 'QB');
INSERT INTO t_bd_branch_info_his (branch_no, branch_name) VALUES ('QB01', N'乙一店');
INSERT INTO t_rm_vip_type (type_id, type_name) VALUES ('QBT', N'乙银卡'), ('QBU', N'乙金卡');
INSERT INTO t_bd_item_cls (item_clsno, item_clsname) VALUES ('QB1', N'乙奶粉类'), ('QB101', N'乙一段'), ('QB2', N'乙纸品'), ('QB201', N'乙拉拉裤');
INSERT INTO t_bd_item_brand (item_brand, item_brandname) VALUES ('QBB1', N'乙甲牌'), ('QBB2', N'乙乙牌');
INSERT INTO t_bd_item_info (item_no, item_name, item_clsno, item_brand, sale_price, price, item_size, unit_no) VALUES ('QBI01', N'乙奶粉', 'QB101', 'QBB1', 100, 70, '900g', N'罐'), ('QBI02', N'乙纸尿裤', 'QB201', 'QBB2', 50, 30, 'L', N'包');
INSERT INTO t_rm_saleman (sale_id, sale_name, branch_no) VALUES ('QBS1', N'乙导购', 'QB01');
INSERT INTO t_sys_operator (oper_id, oper_name, branch_no) VALUES ('QBO1', N'乙收银', 'QB01');
INSERT INTO t_bd_payment_info (pay_way, pay_name, pay_flag) VALUES ('QB', N'乙现金', '0');
INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, card_type, branch_no, sale_id, mobile, card_status, acc_num, dec_num, consum_amt, oper_id, oper_date, vip_start_date, vip_end_date, birthday, vip_sex, vip_add, vip_tel, vip_zip) VALUES
 ('QBC01', 'QBC01', N'乙甲', 'QBT', 'QB01', 'QBS1', '13800000001', '0', 100, 20, 300, 'QBO1', '2020-04-01', '2020-04-01', '2099-12-31', '1990-05-20', 'F', N'乙路一号', '0101', '100001'),
 ('QBC02', 'QBC02', N'乙乙', 'QBT', 'QB01', 'QBS1', '13800000002', '0', 40, 0, 100, 'QBO1', '2020-04-02', '2020-04-02', '2099-12-31', '1991-06-21', 'F', N'乙路二号', '0102', '100002'),
 ('QBC03', 'QBC03', N'乙丙', 'QBU', 'QB02', NULL, '13800000003', '0', 0, 0, 0, 'QBO1', '2020-04-03', '2020-04-03', '2099-12-31', '1992-07-22', 'M', N'乙路三号', '0103', '100003');
INSERT INTO t_rm_vip_info_spec_mombaby (card_id, baby_birthday, baby_name) VALUES ('QBC01', '2019-11-01', N'乙宝');
INSERT INTO t_rm_vip_acclist (card_id, card_no, card_type, branch_no, flow_no, oper_type, oper_des, db_flag, acc_num, remain_acc, sale_amount, oper_id, ope_date, memo) VALUES
 ('QBC01', 'QBC01', 'QBT', 'QB01', 'QBF03', '2', N'会员消费积分', '1', 25, 25, 250, 'QBO1', '2020-05-10 10:00', N'消费'),
 ('QBC01', 'QBC01', 'QBT', 'QB01', '', '2', N'积分奖励', '1', 5, 30, 0, 'QBO1', '2020-05-11 10:00', N'奖励'),
 ('QBC01', 'QBC01', 'QBT', 'QB01', '', '1', N'兑换礼品减积分', '-1', 10, 20, 0, 'QBO1', '2020-05-12 10:00', N'兑换'),
 ('QBC02', 'QBC02', 'QBT', 'QB01', 'QBF04', '2', N'会员消费积分', '1', 10, 10, 100, 'QBO1', '2020-05-13 10:00', N'消费'),
 ('QBC02', 'QBC02', 'QBT', 'QB01', '', '2', N'签到赠送积分', '1', 2, 12, 0, 'QBO1', '2020-05-14 10:00', N'签到'),
 ('QBC02', 'QBC02', 'QBT', 'QB01', 'QBV03', '6', N'积分转储值', '-1', 8, 4, 0, 'QBO1', '2020-05-20 10:00', N'转储值');
INSERT INTO t_rm_vip_acclist_his (card_id, card_no, card_type, branch_no, flow_no, flow_id, oper_type, oper_des, db_flag, acc_num, remain_acc, sale_amount, oper_id, ope_date, memo) VALUES
 ('QBC01', 'QBC01', 'QBT', 'QB01', 'QBH01', 1, '2', N'会员消费积分', '1', 8, 8, 80, 'QBO1', '2020-05-03 10:00', N'消费'),
 ('QBC02', 'QBC02', 'QBT', 'QB01', 'QBH02', 1, '3', N'积分付款', '-1', 3, 5, 0, 'QBO1', '2020-05-04 10:00', N'付款');
INSERT INTO t_rm_vip_savelist_his (card_id, branch_no, flow_no, db_flag, consum_amt) VALUES ('QBC01', 'QB01', 'QBH01', 1, 40);
INSERT INTO t_rm_vip_savelist (flow_no, card_id, card_no, card_type, branch_no, oper_des, db_flag, consum_amt, real_amt, oper_id, ope_date, memo) VALUES
 ('QBF03', 'QBC01', 'QBC01', 'QBT', 'QB01', N'储值卡消费', 1, 60, 60, 'QBO1', '2020-05-10 10:00', N'前台小额储值'),
 ('QBV01', 'QBC01', 'QBC01', 'QBT', 'QB01', N'储值卡充值', 1, 200, 180, 'QBO1', '2020-05-05 10:00', N'前台小额储值'),
 ('QBV02', 'QBC02', 'QBC02', 'QBT', 'QB01', N'储值卡充值', 1, 100, 100, 'QBO1', '2020-05-06 10:00', N'前台小额储值'),
 ('QBV03', 'QBC02', 'QBC02', 'QBT', 'QB01', N'积分转储值', 1, 4, 4, 'QBO1', '2020-05-20 10:00', N'积分转储值');
INSERT INTO t_rm_giftcert_baseinfo (cert_code, cert_amt, cert_type, memo) VALUES ('QBCT1', 20, '0', N'乙二十元券');
INSERT INTO t_rm_vip_good_flow (card_id, branch_no, flow_no, flow_id, item_no, item_num, vip_num, vip_cash, memo, oper_date, oper_id, sheet_no) VALUES
 ('QBC01', 'QB01', 'QBG01', 1, 'QBI01', 1, 10, 0, N'兑换礼品', '2020-05-12 10:00', 'QBO1', 'QBG01'),
 ('QBC02', 'QB01', 'QBG02', 1, 'QBCT1', 2, 30, 5, N'(兑换礼券)', '2020-05-15 10:00', 'QBO1', 'QBG02');
INSERT INTO t_vip_mk_plan_master (plan_no, plan_name, approve_flag, send_type, branch_flag, oper_date, send_begin_date, send_end_date) VALUES
 ('QBMK1', N'乙营销', '1', '11000', 'QB01', '2020-05-02', '2020-05-02', '2020-05-31');
INSERT INTO t_rm_giftgoodsvip (card_id, plan_no, item_no, gift_flag, gift_nums) VALUES ('QBC01', 'QBMK1', 'QBI01', '0', 2);
INSERT INTO t_rm_gift_certificate (giftcert_no, cert_code, gift_type, plan_no, card_id, status, gift_money, flow_no, oper_date, begin_date, end_date, pay_branch) VALUES
 ('QBG1', 'QBCT1', '0', 'QBMK1', 'QBC01', '1', 20, NULL, '2020-05-02', '2020-05-02', '2099-12-31', 'QB01'),
 ('QBG2', 'QBCT1', '0', 'QBMK1', 'QBC02', '3', 20, 'QBF02', '2020-05-02', '2020-05-02', '2099-12-31', 'QB01'),
 ('QBG3', 'QBCT1', '0', 'QBLS1', 'QBC01', '1', 20, NULL, '2020-05-03', '2020-05-03', '2099-12-31', 'QB01'),
 ('QBG4', 'QBCT1', '0', 'BSQB1', 'QBC01', '3', 20, 'QBF04', '2020-05-04', '2020-05-04', '2099-12-31', 'QB01'),
 ('QBG5', 'QBCT1', '0', 'BSQB1', 'QBC01', '1', 20, NULL, '2020-05-04', '2020-05-04', '2099-12-31', 'QB01'),
 ('QBG6', 'QBCT1', '0', 'BSQB1', 'QBC02', '1', 20, NULL, '2020-05-04', '2020-05-04', '2099-12-31', 'QB01');
INSERT INTO t_vip_ls_plan_master (plan_no, plan_name, approve_flag, vip_type, branch_flag, usedcert_num, oper_date, oper_man, begin_date, end_date) VALUES
 ('QBLS1', N'乙送券一', '1', 'QBT', 'QB01', 3, '2020-05-03', 'QBO1', '2020-05-03', '2020-05-31'),
 ('QBLS2', N'乙送券二', '0', 'ALL', 'QB01', 4, '2020-05-04', 'QBO1', '2020-05-04', '2020-05-31');
INSERT INTO t_vip_bs_plan_master (plan_no, plan_name, approve_flag, vip_type, oper_date) VALUES ('BSQB1', N'乙生日券', '1', 'QBT', '2020-05-04');
INSERT INTO t_rm_saleflow (flow_no, flow_id, card_id, card_no, item_no, branch_no, oper_date, sale_qnty, sale_money, sale_price, source_price, cost_price, sell_way, sale_man, oper_id, shift_no, spec_flag, item_barcode, produce_date, valid_date) VALUES
 ('QBF02', 1, 'QBC02', 'QBC02', 'QBI01', 'QB01', '2020-05-08 10:00', 1, 100, 100, 100, 70, 'A', 'QBS1', 'QBO1', '1', NULL, 'QBI01', '2020-01-01', '2021-01-01'),
 ('QBF03', 1, 'QBC01', 'QBC01', 'QBI01', 'QB01', '2020-05-10 10:00', 2, 200, 100, 100, 70, 'A', 'QBS1', 'QBO1', '1', 'VPS', 'QBI01', '2020-01-01', '2021-01-01'),
 ('QBF03', 2, 'QBC01', 'QBC01', 'QBI02', 'QB01', '2020-05-10 10:00', 1, 50, 50, 50, 30, 'A', 'QBS1', 'QBO1', '1', 'VPS', 'QBI02', '2020-01-01', '2021-01-01'),
 ('QBF04', 1, 'QBC02', 'QBC02', 'QBI01', 'QB01', '2020-05-13 10:00', 1, 100, 100, 100, 70, 'A', 'QBS1', 'QBO1', '1', 'VPS', 'QBI01', '2020-01-01', '2021-01-01'),
 ('QBF05', 1, 'QBC03', 'QBC03', 'QBI02', 'QB02', '2020-05-16 10:00', 1, 50, 50, 50, 30, 'B', NULL, 'QBO1', '1', 'VPS', 'QBI02', '2020-01-01', '2021-01-01');
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, card_id, pay_way, pay_amount, sale_amount, sale_man, sell_way, oper_id, oper_date) VALUES
 ('QBF05', 1, 'QB02', 'QBC03', 'QB', 30, 30, 'QBS1', 'A', 'QBO1', '2020-05-16 10:00'),
 ('QBG02', 1, 'QB01', 'QBC02', 'QB', 5, 5, NULL, 'A', 'QBO1', '2020-05-15 10:00');
INSERT INTO t_vip_gt_model (model_no, model_name, talk_type, status) VALUES ('QBM1', N'乙回访', '1', '1');
INSERT INTO t_vip_gt_plan_master (plan_no, plan_name, mk_no, model_no, approve_flag, talk_content, begin_date, end_date, oper_date, oper_man) VALUES
 ('QBGT1', N'乙沟通', 'QBMK1', 'QBM1', '1', N'回访', '2020-05-01', '2020-05-31', '2020-05-01', 'QBO1');
INSERT INTO t_vip_gt_plan_detail (plan_no, card_id, talk_status) VALUES ('QBGT1', 'QBC01', '2'), ('QBGT1', 'QBC02', '0');
INSERT INTO t_vip_ta_flow_master (sheet_no, plan_no, sale_id, approve_flag, oper_date, oper_man) VALUES ('QBTA1', 'QBGT1', 'QBS1', '1', '2020-05-02', 'QBO1');
INSERT INTO t_vip_ta_flow_detail (sheet_no, card_id, talk_date, talk_type, talk_status, talk_result) VALUES ('QBTA1', 'QBC01', '2020-05-02 09:00', '1', '2', N'已回访');
INSERT INTO t_vip_birthday_plan_master (plan_no, plan_name, approve_flag, vip_type, oper_date) VALUES ('QBBP1', N'乙生日', 1, 'QBT', '2020-05-01');
INSERT INTO t_vip_birthday_plan_flow (plan_no, card_id, branch_no, flow_no, oper_date) VALUES ('QBBP1', 'QBC01', 'QB01', 'QBF03', '2020-05-10 10:00'), ('QBBP1', 'QBC02', 'QB01', 'QBF04', '2020-05-13 10:00');
INSERT INTO t_rm_vipupgrade_record (card_id, old_cardtype, new_cardtype, upgrade_type, oper_date) VALUES ('QBC03', 'QBT', 'QBU', '1', '2020-05-07 10:00');
INSERT INTO t_vip_certbags_set (certbags_id, certbags_name, certbags_price, status) VALUES ('QBCB1', N'乙券包', 30, '1');
INSERT INTO t_vip_certbags_flow (certbags_id, card_id, branch_no, flow_no, item_no, item_name, certbags_price, sale_num, oper_id, oper_date) VALUES
 ('QBCB1', 'QBC03', 'QB02', 'QBF05', 'QBI02', N'乙纸尿裤', 30, 1, 'QBO1', '2020-05-16 10:00');
INSERT INTO t_rm_vipcumalativefullgift_master (sheet_no, approve_flag, p_approve_flag, buy_qty, gift_qty, oper_branch, oper_date, oper_man, begin_date, end_date, sheet_memo) VALUES
 ('QBFG1', '1', '1', 5, 1, 'QB01', '2020-05-01', 'QBO1', '2020-05-01', '2020-05-31', N'满五赠一');
INSERT INTO t_rm_vipcumalativefullgift_info (sheet_no, card_id, item_no, get_nums, get_branchno, oper_id, oper_date) VALUES
 ('QBFG1', 'QBC01', 'QBI01', 2, 'QB01', 'QBO1', '2020-05-10 10:00'), ('QBFG1', 'QBC01', 'QBI01', 1, 'QB01', 'QBO1', '2020-05-11 10:00');
INSERT INTO t_rm_vip_fq (card_id, plan_no, acc_qty, dec_qty, gift_qty, gaway_qty, re_gift_qty, oper_date) VALUES
 ('QBC01', 'QBFG1', 10, 5, 2, 2, 0, '2020-05-11'), ('QBC02', 'QBFG1', 3, 0, 0, 0, 0, '2020-05-13');
INSERT INTO t_rm_vip_plus (plus_no, plus_name, sale_price, return_rate, valid_days) VALUES ('QBP1', N'乙付费会员', 99, 0.1, 365);
INSERT INTO t_rm_vip_plusflow (flow_no, card_id, card_no, card_type, branch_no, plus_no, sale_amt, real_amt, return_amt, sale_man, sell_way, oper_id, oper_date, begin_date, end_date) VALUES
 ('QBP01', 'QBC01', 'QBC01', 'QBT', 'QB01', 'QBP1', 99, 99, 9.9, 'QBS1', 'A', 'QBO1', '2020-05-05 10:00', '2020-05-05', '2021-05-05'),
 ('QBP02', 'QBC02', 'QBC02', 'QBT', 'QB01', 'QBP1', 99, 90, 9.9, 'QBS1', 'A', 'QBO1', '2020-05-06 10:00', '2020-05-06', '2021-05-06');
";
    }

    /// <summary>
    /// Joining the "web" collection keeps these tests from running in parallel with other classes
    /// in that collection, which share the same web host and database.
    /// </summary>
    [Collection("web")]
    public class VipPointsAndMarketingReportTests : IClassFixture<VipPointsAndMarketingSeed>
    {
        /// <summary>
        /// Web host shared across the collection; every report request in this class goes through
        /// its Post method.
        /// </summary>
        private readonly WebHostFixture _web;

        public VipPointsAndMarketingReportTests(WebHostFixture web) { _web = web; }

        /// <summary>Each report with its own conditions (narrowed to this class's keys), the rows it answers and one
        /// field with its value in the total row, or in the first row where the report has no totals (first: true).</summary>
        public static IEnumerable<object[]> Reports()
        {
            // Card filter prefix used by most reports, matching the seeded cards QBC01 to QBC03
            // and no others.
            const string card = "{\"card_id\":\"QB\"}";
            // Two point-to-coupon plans match QBLS, and the first row must carry 3. That is
            // QBLS1's usedcert_num; QBLS2 has 4.
            yield return R("LsPlan", 2, "usedcert_num", "3", "{\"plan_no\":\"QBLS\"}", true);
            // Two coupons, QBG1 and QBG2, were issued under the marketing plan QBMK1.
            yield return R("PreMarketEffectGiftEffect", 2, "send_num", "2", "{\"plan_no\":\"QBMK\"}");
            yield return R("PreMarketEffectVipNoSaleMan", 1, "sale_amount", "100", "{\"plan_no\":\"QBMK\"}");
            yield return R("PreMarketEffectVipSaleMan", 1, "gift_cnt", "2", "{\"plan_no\":\"QBMK\"}");
            // The extra card_no condition narrows the plan to QBC02, whose seeded talk_status is
            // '0'. The expected "0" parses as a decimal, so the field is compared as a number.
            yield return R("RptCommunicationPlan", 1, "talk_status", "0", "{\"plan_no\":\"QBGT\",\"card_no\":\"QBC02\"}", true);
            yield return R("RptCommunicationPlanDetail", 1, "talk_result", "已回访", "{\"plan_no\":\"QBGT\"}", true);
            yield return R("RptCommunicationPlanSummary", 1, "task_done_count", "1", "{\"plan_no\":\"QBGT\"}", true);
            // The six current point rows summed with db_flag as the sign give 25+5−10+10+2−8 = 24.
            yield return R("RptScoreFlow", 6, "acc_num", "24", card);
            // The two gift-exchange rows spend 10 and 30 points, 40 in total. Their item counts, 1
            // and 2, give the 3 expected by RptScoreGiftSum.
            yield return R("RptScoreGiftDetail", 2, "vip_num", "40", card);
            yield return R("RptScoreGiftSum", 2, "item_num", "3", card);
            // Consumption points in the current list: 25 for QBC01 plus 10 for QBC02 gives 35,
            // over the three seeded members.
            yield return R("RptScoreQuery", 3, "accXFJF", "35", card);
            // Only QBV03 moves points into stored value, with a consum_amt of 4.
            yield return R("RptScoreSave", 1, "consum_amt", "4", card);
            // The two deduction rows (db_flag -1) take 10 and 8 points, 18 in total.
            yield return R("RptScoreSum", 2, "dec_num", "18", card);
            // Seeded member balances 100 + 40 + 0 give 140.
            yield return R("RptScoreSummary", 2, "acc_num", "140", card);
            // The two history rows carry sale amounts of 80 and 0, 80 in total.
            yield return R("RptScoreQueryHis", 2, "sub_amt", "80", card);
            // Two birthday-plan flows exist, QBF03 and QBF04. The test expects QBF04 in the first
            // row, so it also checks the order the report returns.
            yield return R("RptVBSheetResultQuery", 2, "flow_no", "QBF04", "{\"plan_no\":\"QBBP\"}", true);
            yield return R("RptVipAutoUpgrateQuery", 1, "upgradeName", "按累计积分升级", card, true);
            yield return R("RptVipBSPlanWithoutPlanStatistics", 2, "sent_cert_count", "1", card, true);
            yield return R("RptVipBSPlanWithPlanStatistics", 2, "usable_cert_count", "2", card, true);
            yield return R("RptVipCertBagSale", 1, "sale_num", "1", card);
            // QBC01's sale QBF03 is 200 + 50 = 250. QBC01 is the card whose contact detail is
            // status '2'. This report takes planNo rather than plan_no.
            yield return R("RptVipCommunicatePlanRepurchaseAnalysis", 1, "re_sale_amt", "250", "{\"planNo\":\"QBGT\"}", true);
            // QBC01 collected 2 and then 1 gift under QBFG1.
            yield return R("RptVipCumalativeFullGiftQuery", 2, "get_nums", "3", card);
            // Accumulated quantities 10 for QBC01 and 3 for QBC02 give 13.
            yield return R("RptVipFullGiftQuery", 2, "acc_qty", "13", "{\"sheet_no\":\"QBFG\"}");
            // QBG3 is the only coupon issued under QBLS1.
            yield return R("RptVipLsPanEffectQuery", 1, "giftcert_no", "QBG3", "{\"plan_no\":\"QBLS\"}", true);
            yield return R("RptVipPlusSaleBrand", 2, "sale_money", "300", card);
            yield return R("RptVipPlusSaleClass", 2, "sale_qty", "3", card);
            yield return R("RptVipPlusSaleItemDetail", 4, "sale_money", "300", card);
            yield return R("RptVipPlusSaleItemSum", 2, "sale_qty", "3", card);
            yield return R("RptVipPlusSaleVipDetail", 3, "sale_money", "300", card);
            yield return R("RptVipPlusSaleVipSum", 3, "sale_money", "300", card);
            // Paid-membership real amounts 99 + 90 give 189 across the two plus flows.
            yield return R("RptVipPlusSaleManPercentageDetail", 2, "real_amt", "189", "{\"branch_no\":\"QB\"}");
            // The two return amounts of 9.9 each sum to 19.8. The total is compared as a decimal,
            // so 19.80 from the server also passes.
            yield return R("RptVipPlusSaleManPercentageSum", 1, "dpfm_amt", "19.8", "{\"branch_no\":\"QB\"}");
            yield return R("RptVipPlusSaleSave", 2, "real_amt", "189", card);
            // The two top-ups of QBC01 and QBC02, by consum_amt, give 200 + 100 = 300. The real
            // amounts would give 280.
            yield return R("RptVipSavePlanStatistic", 1, "save_amt", "300", "{\"branch_no\":\"QB\"}");
            yield return R("RptVipSavePlanSummary", 1, "retain_amt", "240", "{\"branch_no\":\"QB\"}", true);
        }

        /// <summary>
        /// Packs one theory case in the parameter order of
        /// Report_returns_the_rows_and_total_its_sql_computes. Positions must match because
        /// MemberData passes the array items by position.
        /// </summary>
        private static object[] R(string report, int rows, string field, string value, string conditions, bool first = false)
        {
            return new object[] { report, rows, field, value, conditions, first };
        }

        private static string Conditions(string own)
        {
            // Defaults for every report: the whole of May 2020 and IsVipOnly "0". Every seeded
            // flow date falls inside this range.
            var c = new JObject { ["beginDate"] = "2020-05-01", ["endDate"] = "2020-05-31", ["IsVipOnly"] = "0" };
            // Merge replaces default values with the report's own where keys clash and adds the
            // rest. For example, {"card_id":"QB","IsVipOnly":"1"} gives
            // {"beginDate":"2020-05-01","endDate":"2020-05-31","IsVipOnly":"1","card_id":"QB"}.
            c.Merge(JObject.Parse(own));
            // Serialized without indentation because the result is spliced directly into a
            // hand-built JSON request body.
            return c.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Posts args to api/Vip/{service}/{method} with operator 1001 and branch 0000, and returns
        /// the answer's result property.
        /// </summary>
        private JToken Call(string service, string method, string args)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/Vip/" + service + "/" + method, args, out answer, "1001", "0000");
            // The response body is included in the assertion message, so a failed call shows the
            // server's error rather than just a status code.
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            // If the answer is not JSON, Parse throws here; if it has no result property, callers
            // get null and fail when they index it.
            return JObject.Parse(answer)["result"];
        }

        [Theory]
        [MemberData(nameof(Reports))]
        public void Report_returns_the_rows_and_total_its_sql_computes(string report, int rows, string field, string value, string own, bool first)
        {
            // Report names map to services by appending AppService; for example, LsPlan becomes
            // LsPlanAppService.
            string service = report + "AppService";
            string conditions = Conditions(own);
            // CreateReportSum returns the row count as total, the totals row as row, and a time
            // value that the following Query call sends back.
            JToken sum = Call(service, "CreateReportSum", "{\"conditions\":" + conditions + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}");
            Assert.Equal(rows, (int)sum["total"]);
            // Requests positions 1 to 50, so a report with more than 50 matching rows would fail
            // the count below. The seeded data yields at most six per report.
            JToken page = Call(service, "Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + conditions
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":\"" + (string)sum["time"] + "\"}");
            // The page count must equal the summed total, which checks that the paging query and
            // the summing query select the same rows.
            Assert.Equal(rows, page.Count());
            // Reports flagged first have no totals row worth checking, so their first data row is
            // read instead.
            JToken answer = first ? page.First[field] : sum["row"][field];
            decimal expected;
            // Numeric expectations are compared as decimals, so "3" matches 3 or 3.00. A string
            // answer also passes when it converts, because the JToken cast to decimal parses
            // strings. Non-numeric expectations such as QBF04 are compared as exact strings.
            if (decimal.TryParse(value, out expected)) Assert.Equal(expected, (decimal)answer);
            else Assert.Equal(value, (string)answer);
        }

        /// <summary>
        /// Fetches the first 50 rows without calling CreateReportSum first, sending a null time.
        /// Used by the facts that check a single row.
        /// </summary>
        private JToken Page(string service, string own)
        {
            return Call(service, "Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + Conditions(own)
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":null}");
        }

        [Fact]
        public void Score_range_counts_a_null_deduction_as_zero()
        {
            // The finally block is needed because the seed's teardown deletes members only by the
            // QBC keys, so QBZ01 would otherwise stay in the database.
            try
            {
                // A member with 50 points and a NULL dec_num. The QBZ prefix keeps the seeded QBC
                // cards out of the result.
                TestDb.Exec(@"INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, card_type, branch_no, card_status, acc_num, dec_num, oper_date)
                              VALUES ('QBZ01', 'QBZ01', N'乙零', 'QBT', 'QB01', '0', 50, NULL, '2020-04-05')");
                // The score range 10 to 60 includes 50. Single fails if the member is missing or
                // matched more than once.
                JToken card = Page("RptScoreQueryAppService", "{\"card_id\":\"QBZ\",\"scoreNum1\":\"10\",\"scoreNum2\":\"60\"}").Single();
                // 50 − 0 = 50. A NULL deduction that was not treated as zero would leave the
                // balance null or drop the row.
                Assert.Equal(50m, (decimal)card["now_acc_num"]);
            }
            finally { TestDb.Exec("DELETE FROM t_rm_vip_info WHERE card_id = 'QBZ01'"); }
        }

        [Fact]
        public void Repurchase_rows_name_their_communication_plan()
        {
            // Single requires exactly one repurchase row for the QBGT plans, matching the theory's
            // row count of 1.
            JToken row = Page("RptVipCommunicatePlanRepurchaseAnalysisAppService", "{\"planNo\":\"QBGT\"}").Single();
            Assert.Equal("QBGT1", (string)row["plan_no"]);
        }

        [Fact]
        public void Plus_sales_report_at_a_store_login_leaves_out_the_other_stores_sales()
        {
            // both plus-price sales were made at QB01; QB02's operator, a store without member counters, sees none
            string answer;
            // Logs in as the seeded cashier at QB02, both in the body and in Post's last two
            // arguments. IsVipOnly "1" overrides the default "0" through Merge.
            HttpStatusCode status = _web.Post("api/Vip/RptVipPlusSaleSaveAppService/Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":"
                + Conditions("{\"card_id\":\"QB\",\"IsVipOnly\":\"1\"}") + ",\"currentOperId\":\"QBO1\",\"currentBranchNo\":\"QB02\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":null}",
                out answer, "QBO1", "QB02");
            // Checks only the status here; a failure message shows the raw answer.
            Assert.True(status == HttpStatusCode.OK, answer);
            // An empty result array is expected, although the seed holds plus-price sales for the
            // QB cards.
            Assert.Empty(JObject.Parse(answer)["result"]);
        }
    }
}
