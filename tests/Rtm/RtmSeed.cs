// The retail data the Rtm tests read: one store (R201) of area R2 with two items, a salesman, a cashier and a
// member, their sales of 2011-03-05/06 (receipt lines, payments, day summaries), coupons, on-account sales, a cash
// hand-in, luggage, serial numbers, cutting, and in April converted goods, a scan-to-buy order and a takeaway
// order; February 2010 holds one archived sale. Every key starts with R2. A test class takes it as a fixture: the
// rows are written when the class starts (after deleting any left over) and deleted when it ends, so the reports
// of other modules do not meet them.
using System;
using System.Linq;

namespace EVMETOR.ESHOP5.Tests.Rtm
{
    public sealed class RtmSeed : IDisposable
    {
        /// <summary>
        /// Runs once when the fixture is created. Setup and cleanup both come from the single Sql
        /// script, so nothing else has to be called first.
        /// </summary>
        public RtmSeed()
        {
            // The whole script runs in written order, so each DELETE runs before the INSERTs below
            // it. This clears rows left by a run that never reached Dispose, so the inserts do not
            // meet old rows under the same R2 codes.
            TestDb.Exec(Sql);
        }

        /// <summary>
        /// Removes the rows again without inserting any. The statements are the same DELETEs the
        /// constructor runs first, so the tables end as they were before the class started. This
        /// includes the rows the archive and sheet tests write themselves, which the last block of
        /// the script covers.
        /// </summary>
        public void Dispose()
        {
            // Splits the script on '\n' and keeps only the lines whose first non-blank text is
            // exactly "DELETE" (ordinal, so case-sensitive). It then rejoins them with '\n' and
            // runs them in script order. INSERT lines, their VALUES and continuation rows, the
            // "--" notes and the empty first element are all dropped; that element exists because
            // the string opens with a newline. A DELETE split over two lines would run only its
            // first line, and a lowercase "delete" would not run at all. So every cleanup
            // statement must stay on one line starting with uppercase DELETE. For example, "DELETE
            // FROM t_im_flow WHERE branch_no = 'R201';" is kept, while "  VALUES ('R201', ...)" is
            // dropped.
            TestDb.Exec(string.Join("\n", Sql.Split('\n').Where(l => l.TrimStart().StartsWith("DELETE", StringComparison.Ordinal))));
        }

        /// <summary>
        /// The figures agree across tables, so a change to one row needs its partners changed too.
        /// The coupon of 10 is shared 0.3/0.7, which gives the settlement sheets 3 (FB) and 7 (FS).
        /// The salesman commission rows are 36 × 0.05 = 1.8 and −12 × 0.05 = −0.6, using the
        /// sale_rate of 0.05 set near the end. Their profit_amt values are 36 − 3 × 8 = 12 and −(12
        /// − 8) = −4. The discount of 9 is (15 − 12) × 3. For the stored-value top-up, 100 paid
        /// plus 20 given equals 120. Flow 0001 takes 40 for a sale of 36, which leaves the 4 in the
        /// D row.
        /// </summary>
        private const string Sql = @"
DELETE FROM t_bd_branch_area WHERE branch_clsno = 'R2';
DELETE FROM t_bd_branch_info WHERE branch_no IN ('R201','R202');
DELETE FROM t_bd_item_cls WHERE item_clsno IN ('R2','R201','R20101');
DELETE FROM t_bd_item_brand WHERE item_brand = 'R2B';
DELETE FROM t_bd_item_info WHERE item_no IN ('R200001','R200002');
DELETE FROM t_bd_supcust_info WHERE supcust_no = 'R2S01';
DELETE FROM t_rm_saleman WHERE sale_id = 'R201';
DELETE FROM t_sys_operator WHERE oper_id = 'R201';
DELETE FROM t_rm_vip_info WHERE card_id = 'R2V001';
DELETE FROM t_pc_branch_price WHERE branch_no IN ('R201','R202');
DELETE FROM t_im_branch_stock WHERE branch_no IN ('R201','R202');
DELETE FROM t_rm_saleflow WHERE flow_no LIKE 'R2%';
DELETE FROM t_bd_payment_info WHERE pay_way IN ('RMB','LEV','LEP','ZR2');
DELETE FROM t_sys_pos_status WHERE pos_id = '0001';
DELETE FROM t_rm_operator_log WHERE branch_no = 'R201';
DELETE FROM t_rm_order_saleflow WHERE branch_no = 'R201';
DELETE FROM t_rm_vip_stored WHERE branch_no = 'R201';
DELETE FROM t_rm_vip_savelist WHERE flow_no LIKE 'R2%';
DELETE FROM t_vip_certbags_flow WHERE branch_no = 'R201';
DELETE FROM t_rm_payflow WHERE flow_no LIKE 'R2%';
DELETE FROM t_rm_daysum WHERE branch_no IN ('R201','R202');
DELETE FROM t_da_jxc_daysum WHERE branch_no IN ('R201','R202');
DELETE FROM t_da_saleman_daysum WHERE branch_no IN ('R201','R202');
DELETE FROM t_da_saleman_deduct_flow WHERE branch_no IN ('R201','R202');
INSERT INTO t_bd_branch_area (branch_clsno, branch_clsname) VALUES ('R2', N'七七片区');
INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno, trade_type, branch_header, IsClose, isSupVisible) VALUES ('R201', N'七七一店', 'R2', '0', '0000', '0', '1');
INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno, trade_type, branch_header, IsClose, isSupVisible) VALUES ('R202', N'七七加盟店', 'R2', '3', '0000', '0', '1');
INSERT INTO t_bd_item_cls (item_clsno, item_clsname) VALUES ('R2', N'七七大类'), ('R201', N'七七中类'), ('R20101', N'七七小类');
INSERT INTO t_bd_item_brand (item_brand, item_brandname) VALUES ('R2B', N'七七牌');
INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag) VALUES ('R2S01', N'七七供应商', 'S');
INSERT INTO t_bd_item_info (item_no, item_name, item_subno, item_subname, item_clsno, item_brand, unit_no, item_size, price, sale_price, purchase_spec, sale_tax, main_supcust, combine_sta, sale_flag, status)
  VALUES ('R200001', N'七七饼干', '77001', N'饼干', 'R20101', 'R2B', N'包', '100g', 8, 12, 1, 0.2, 'R2S01', '0', '0', '1'),
         ('R200002', N'七七糖果', '77002', N'糖果', 'R20101', 'R2B', N'袋', '50g', 3, 5, 1, 0.2, 'R2S01', '0', '0', '1');
INSERT INTO t_rm_saleman (sale_id, sale_name, branch_no, sale_status) VALUES ('R201', N'七七营业员', 'R201', '0');
INSERT INTO t_sys_operator (oper_id, oper_name, branch_no, cashier_flag, oper_status) VALUES ('R201', N'七七收银员', 'R201', '1', '0');
INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, branch_no, card_status) VALUES ('R2V001', 'R2V001', N'七七会员', 'R201', '0');
INSERT INTO t_pc_branch_price (branch_no, item_no, price, sale_price, supcust_no, sale_flag) VALUES ('R201', 'R200001', 8, 12, 'R2S01', '0'), ('R201', 'R200002', 3, 5, 'R2S01', '0');
INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty, avg_cost) VALUES ('R201', 'R200001', 20, 8), ('R201', 'R200002', 10, 3);
-- flow 77...01: sale of 3 biscuits at 12 (source 15) and a gift candy, member card, salesman R201
INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, sell_way, sale_qnty, sale_price, source_price, sale_money, oper_id, sale_man, oper_date, card_id, card_no, item_barcode)
  VALUES ('R20100011103050001', 1, 'R201', 'R200001', 'A', 3, 12, 15, 36, 'R201', 'R201', '2011-03-05 10:00:00', 'R2V001', 'R2V001', 'R200001'),
         ('R20100011103050001', 2, 'R201', 'R200002', 'C', 1, 0, 5, 0, 'R201', 'R201', '2011-03-05 10:00:00', 'R2V001', 'R2V001', 'R200002'),
         ('R20100011103050002', 1, 'R201', 'R200001', 'B', 1, 12, 15, 12, 'R201', 'R201', '2011-03-05 15:00:00', NULL, NULL, 'R200001');
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, pay_way, sell_way, pay_amount, sale_amount, coin_no, coin_rate, oper_id, sale_man, oper_date, card_id, card_no, pay_flag)
  VALUES ('R20100011103050001', 1, 'R201', 'RMB', 'A', 40, 36, 'RMB', 1, 'R201', 'R201', '2011-03-05 10:00:00', 'R2V001', 'R2V001', '0'),
         ('R20100011103050001', 2, 'R201', 'RMB', 'D', 4, 0, 'RMB', 1, 'R201', 'R201', '2011-03-05 10:00:00', 'R2V001', 'R2V001', '0'),
         ('R20100011103050002', 1, 'R201', 'RMB', 'B', 12, 12, 'RMB', 1, 'R201', 'R201', '2011-03-05 15:00:00', NULL, NULL, '0');
INSERT INTO t_rm_daysum (branch_no, item_no, item_brand, oper_date, sale_qty, sale_amt, ret_qty, ret_amt, giv_qty, giv_amt, dct_amount)
  VALUES ('R201', 'R200001', 'R2B', '2011-03-05', 3, 36, 1, 12, 0, 0, 9),
         ('R201', 'R200002', 'R2B', '2011-03-05', 0, 0, 0, 0, 1, 5, 0);
INSERT INTO t_da_jxc_daysum (branch_no, item_no, oper_date, branch_clsno, pos_qty, pos_amt, pos_ret_qty, pos_ret_amt, pos_send_qty, pos_send_amt, pos_dct_amt, cost_price, avg_cost_amt, avg_profit_amt, so_qty, so_amt, sale_tax, purchase_tax, sale_price)
  VALUES ('R201', 'R200001', '2011-03-05', 'R2', 3, 36, 1, 12, 0, 0, 9, 8, 16, 8, 0, 0, 0.2, 0.1, 12),
         ('R201', 'R200002', '2011-03-05', 'R2', 0, 0, 0, 0, 1, 5, 0, 3, 3, -3, 0, 0, 0.2, 0.1, 5),
         ('R202', 'R200001', '2011-03-05', 'R2', 2, 24, 0, 0, 0, 0, 0, 8, 16, 8, 0, 0, 0.2, 0.1, 12);

INSERT INTO t_bd_payment_info (pay_way, pay_name, pay_flag, rate, pay_memo, jk_flag, jf_flag) VALUES
  ('RMB', N'人民币', '0', 1, N'系统默认', '1', '1'), ('LEV', N'零钱包存款', '0', 1, N'系统默认', '0', '0'),
  ('LEP', N'零钱包支付', '0', 1, N'系统默认', '0', '0'), ('ZR2', N'七七券', '0', 1, N'七七', '0', '0');
INSERT INTO t_sys_pos_status (pos_id, pos_desc) VALUES ('0001', N'一号机');
-- change to the wallet (LEV) on the sale, a wallet payment (LEP), a coupon (ZR2), points exchange and a stored-value top-up
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, pay_way, sell_way, pay_amount, sale_amount, coin_no, coin_rate, oper_id, sale_man, oper_date, card_id, card_no, pay_flag, memo, voucher_no, pay_card, com_no, rdm_no)
  VALUES ('R20100011103050001', 3, 'R201', 'LEV', 'A', 1.5, 0, 'RMB', 1, 'R201', 'R201', '2011-03-05 10:00:00', 'R2V001', 'R2V001', '0', NULL, NULL, NULL, NULL, NULL),
         ('R20100011103050003', 1, 'R201', 'LEP', 'A', 6, 6, 'RMB', 1, 'R201', 'R201', '2011-03-06 11:00:00', 'R2V001', 'R2V001', '0', NULL, NULL, 'R2V001', NULL, NULL),
         ('R20100011103050004', 1, 'R201', 'ZR2', 'A', 20, 20, 'RMB', 1, 'R201', 'R201', '2011-03-06 12:00:00', 'R2V001', 'R2V001', '0', N'积分兑换', NULL, 'R2P001', 'CR2', 'RR2'),
         ('R201000111030500051', 1, 'R201', 'RMB', 'A', 100, 120, 'RMB', 1, 'R201', 'R201', '2011-03-06 13:00:00', 'R2V001', 'R2V001', '0', N'储值卡充值', 'R2JC0001', NULL, NULL, NULL);
INSERT INTO t_rm_vip_savelist (flow_no, branch_no, card_id, card_no, oper_des, real_amt, consum_amt, send_amt, pay_num, oper_id, oper_date, db_flag) VALUES ('R201000111030500051', 'R201', 'R2V001', 'R2V001', N'储值卡充值', 100, 120, 20, 120, 'R201', '2011-03-06 13:00:00', 1);
INSERT INTO t_rm_operator_log (branch_no, cashier_no, oper_date, oper_type, money) VALUES ('R201', 'R201', '2011-03-05 09:00:00', 'DEL', 12), ('R201', 'R201', '2011-03-05 09:30:00', 'DEL', 5), ('R201', 'R201', '2011-03-05 09:40:00', 'PRC', 3);
INSERT INTO t_rm_order_saleflow (flow_no, branch_no, cust_no, cust_name, cust_tel, cust_addr, order_amt, out_date, sale_man, memo, other1, other2, oper_date)
  VALUES ('R20100011103050006', 'R201', 'CR201', N'七七订货人', '13800000077', N'七七路', 50, '2011-03-10', 'R201', N'订蛋糕', '', '', '2011-03-06 14:00:00');
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, pay_way, sell_way, pay_amount, sale_amount, coin_no, coin_rate, oper_id, sale_man, oper_date, pay_flag, memo)
  VALUES ('R20100011103050006', 1, 'R201', 'RMB', 'A', 50, 50, 'RMB', 1, 'R201', 'R201', '2011-03-06 14:00:00', '0', 'ORD_PAY');
INSERT INTO t_rm_vip_stored (sheet_no, branch_no, card_id, cust_no, cust_name, tel_no, pay_way, tot_money, real_money, approve_flag, oper_id, sale_man, oper_date, memo)
  VALUES ('R2JC0001', 'R201', 'R2V001', 'R2V001', N'七七会员', '13900000077', 'RMB', 120, 100, '1', 'R201', 'R201', '2011-03-06 13:00:00', N'计次');
INSERT INTO t_vip_certbags_flow (flow_no, branch_no, card_id, certbags_id, certbags_price, item_no, item_name, oper_date, oper_id, sale_num) VALUES ('R20100011103050004', 'R201', 'R2V001', 'CBR2', 20, 'R200001', N'七七饼干', '2011-03-06 12:00:00', 'R201', 1);
-- coupon sharing: a cash coupon of code R2C shared 30% by the store and 70% by the supplier, used on the sale
DELETE FROM t_rm_giftcert_preferentialflow WHERE branch_no = 'R201';
DELETE FROM t_rm_gift_certificate WHERE cert_code = 'R2C';
DELETE FROM t_rm_giftcert_baseinfo WHERE cert_code = 'R2C';
DELETE FROM t_rm_giftcert_usebranch WHERE cert_code = 'R2C';
DELETE FROM t_rm_giftcert_shareset WHERE cert_code = 'R2C';
DELETE FROM t_fm_recpay_ft_detail WHERE sheet_no LIKE 'R2FB%';
DELETE FROM t_fm_recpay_ft_master WHERE sheet_no LIKE 'R2FB%';
INSERT INTO t_rm_giftcert_baseinfo (cert_code, cert_type, share_type, cert_amt) VALUES ('R2C', '0', '2', 10);
INSERT INTO t_rm_gift_certificate (giftcert_no, cert_code, gift_money, status) VALUES ('R2C000001', 'R2C', 10, '1');
INSERT INTO t_rm_giftcert_usebranch (branch_no, cert_code, share_rate) VALUES ('R201', 'R2C', 0.3);
INSERT INTO t_rm_giftcert_shareset (cert_code, supcust_no, share_rate) VALUES ('R2C', 'R2S01', 0.7);
INSERT INTO t_rm_giftcert_preferentialflow (flow_no, flow_id, giftcert_no, branch_no, oper_date, preferential_amt) VALUES ('R20100011103050001', 1, 'R2C000001', 'R201', '2011-03-05 10:00:00', 10);
-- approved settlements of that coupon: store side (FB) and supplier side (FS)
INSERT INTO t_fm_recpay_ft_master (sheet_no, trans_no, branch_no, branch_flag, supcust_no, approve_flag, oper_date, sheet_amt) VALUES
  ('R2FB0001', 'FB', 'R201', 'R201', NULL, '1', '2011-03-07 09:00:00', 3), ('R2FB0002', 'FS', 'R201', 'R201', 'R2S01', '1', '2011-03-07 09:00:00', 7);
INSERT INTO t_fm_recpay_ft_detail (sheet_no, voucher_no, giftcert_no, preferential_amt, share_type, share_rate, share_amt) VALUES
  ('R2FB0001', 'R20100011103050001', 'R2C000001', 10, '2', 0.3, 3), ('R2FB0002', 'R20100011103050001', 'R2C000001', 10, '2', 0.7, 7);
-- on-account (挂账) customers: one sale on account still open, one paid back
DELETE FROM t_rm_gzcustomer WHERE branch_no = 'R201';
DELETE FROM t_rm_gzcustomer_payflow WHERE flow_no LIKE 'R2%';
DELETE FROM t_rm_gzcustomer_temp WHERE temp_cust_no LIKE 'R2%';
INSERT INTO t_rm_gzcustomer_temp (temp_cust_no, branch_no, cust_name, cust_man, cust_tel, cust_addr) VALUES ('R2G01', 'R201', N'七七公司', N'老王', '13700000077', N'七七路');
INSERT INTO t_rm_gzcustomer (flow_no, branch_no, temp_cust_no, cust_name, cust_man, cust_tel, sale_amt, pay_amt, pay_flag, oper_id, oper_date, pay_no, pay_date, pay_oper) VALUES
  ('R20100011103050007', 'R201', 'R2G01', N'七七公司', N'老王', '13700000077', 80, 0, '0', 'R201', '2011-03-06 15:00:00', NULL, NULL, NULL),
  ('R20100011103050008', 'R201', 'R2G01', N'七七公司', N'老王', '13700000077', 60, 60, '1', 'R201', '2011-03-06 16:00:00', 'R2HK0001', '2011-03-08 10:00:00', 'R201');
INSERT INTO t_rm_gzcustomer_payflow (flow_no, pay_no, pay_way, pay_amount, oper_date) VALUES ('R20100011103050008', 'R2HK0001', 'RMB', 60, '2011-03-08 10:00:00');
-- cash hand-in sheet, approved: cashier R201 hands in 100 in cash for 2011-03-05
DELETE FROM t_rm_payin_detail WHERE sheet_no LIKE 'R2JK%';
DELETE FROM t_rm_payin_master WHERE sheet_no LIKE 'R2JK%';
INSERT INTO t_rm_payin_master (sheet_no, trans_no, branch_no, branch_flag, approve_flag, selldate, payin_date, sheet_amt, oper_id, oper_date, confirm_man, work_date) VALUES ('R2JK0001', 'JK', 'R201', 'R201', '1', '2011-03-05', '2011-03-05', 100, 'R201', '2011-03-05 20:00:00', 'R201', '2011-03-05 20:05:00');
INSERT INTO t_rm_payin_detail (sheet_no, casher_id, pay_way, amount, rate, par_value, row_id) VALUES ('R2JK0001', 'R201', 'RMB', 100, 1, 100, 1);
-- luggage: 5 biscuits left in storage (A, real_qty = picked so far), 2 of them picked up the next day (B)
DELETE FROM t_rm_tend_luggage_info WHERE branch_no = 'R201';
INSERT INTO t_rm_tend_luggage_info (flow_no, branch_no, item_no, item_barcode, limit_qty, real_qty, sell_way, oper_id, oper_date, card_no, cust_name, cust_tel, memo, other2, sale_man, sale_price) VALUES
  ('R2LG0001', 'R201', 'R200001', 'R200001', 5, 2, 'A', 'R201', '2011-03-05 11:00:00', 'R2V001', N'七七会员', '13900000077', N'寄存', NULL, 'R201', 12),
  ('R2LG0002', 'R201', 'R200001', 'R200001', 2, 2, 'B', 'R201', '2011-03-06 11:00:00', 'R2V001', N'七七会员', '13900000077', N'提货', 'R2LG0001', 'R201', 12);
-- history: one old sale line
DELETE FROM t_rm_saleflow_his WHERE branch_no = 'R201';
DELETE FROM t_rm_payflow_his WHERE flow_no LIKE 'R2%';
DELETE FROM t_bd_branch_info_his WHERE branch_no = 'R201';
INSERT INTO t_bd_branch_info_his (branch_no, branch_name) VALUES ('R201', N'七七一店');
INSERT INTO t_rm_saleflow_his (flow_no, flow_id, branch_no, item_no, sell_way, sale_qnty, sale_price, source_price, sale_money, oper_id, sale_man, oper_date, card_id, card_no)
  VALUES ('R20100011002010001', 1, 'R201', 'R200001', 'A', 2, 11, 12, 22, 'R201', 'R201', '2010-02-01 10:00:00', NULL, NULL);
INSERT INTO t_rm_payflow_his (flow_no, flow_id, oper_id, pay_way, sell_way, sale_amount, voucher_no) VALUES ('R20100011002010001', 1, 'R201', 'RMB', 'A', 22, NULL);
-- serial numbers: the same serial sold twice
DELETE FROM t_im_item_sn WHERE branch_no = 'R201';
INSERT INTO t_im_item_sn (item_sn, item_no, branch_no, oper_type, oper_date) VALUES ('R2SN0001', 'R200001', 'R201', 'A', '2011-03-05 10:00:00'), ('R2SN0001', 'R200001', 'R201', 'A', '2011-03-06 10:00:00');
-- salesman day summaries and commissions
INSERT INTO t_da_saleman_daysum (branch_no, sale_id, item_no, oper_date, pos_qty, pos_amt, pos_ret_qty, pos_ret_amt, pos_send_qty, pos_send_amt, pos_dct_amt, cost_price)
  VALUES ('R201', 'R201', 'R200001', '2011-03-05', 3, 36, 1, 12, 0, 0, 9, 8), ('R201', 'R201', 'R200002', '2011-03-05', 0, 0, 0, 0, 1, 5, 0, 3);
INSERT INTO t_da_saleman_deduct_flow (branch_no, sale_id, sale_man, item_no, flow_no, oper_date, pos_qty, pos_amt, pos_ret_qty, pos_ret_amt, pos_send_qty, cost_price, profit_amt, deduct_type, deduct_qty, deduct_amt)
  VALUES ('R201', 'R201', 'R201', 'R200001', 'R20100011103050001', '2011-03-05 10:00:00', 3, 36, 0, 0, 0, 8, 12, '1', 3, 1.8),
         ('R201', 'R201', 'R201', 'R200001', 'R20100011103050002', '2011-03-05 15:00:00', 0, 0, 1, 12, 0, 8, -4, '1', -1, -0.6);
-- day summary of the store for the joint rate
DELETE FROM t_da_branch_daysum WHERE branch_no = 'R201';
INSERT INTO t_da_branch_daysum (branch_no, oper_date, sale_amt, sale_qty) VALUES ('R201', '2011-03-05', 36, 3);
-- stock movements of the sale (t_im_flow, PT) for the salesman profit and POS margin reports
DELETE FROM t_im_flow WHERE branch_no = 'R201';
INSERT INTO t_im_flow (branch_no, item_no, trans_no, voucher_no, sale_way, real_qty, sheet_amt, cost_price, price, sale_price, order_man, oper_id, oper_date, sale_date, memo, db_no)
  VALUES ('R201', 'R200001', 'PT', 'R20100011103050001', 'A', 3, 36, 8, 8, 12, 'R201', 'R201', '2011-03-05 10:00:00', '2011-03-05 10:00:00', NULL, '-'),
         ('R201', 'R200001', 'PT', 'R20100011103050002', 'B', 1, 12, 8, 8, 12, 'R201', 'R201', '2011-03-05 15:00:00', '2011-03-05 15:00:00', NULL, '+');
-- fresh cutting (现切, XQ): 10 kg cut into 9.5 kg
DELETE FROM t_im_sheet_detail WHERE sheet_no LIKE 'R2XQ%';
DELETE FROM t_im_sheet_master WHERE sheet_no LIKE 'R2XQ%';
INSERT INTO t_im_sheet_master (sheet_no, trans_no, branch_no, approve_flag, oper_id, oper_date) VALUES ('R2XQ0001', 'XQ', 'R201', '1', 'R201', '2011-03-05 08:00:00');
INSERT INTO t_im_sheet_detail (sheet_no, item_no, db_no, real_qty, order_qty, row_id) VALUES ('R2XQ0001', 'R200001', '-', 10, 9.5, 1);
-- visitors counted at the door in the sale's hour
DELETE FROM t_sys_passenger_flow WHERE branch_no = 'R201';
INSERT INTO t_sys_passenger_flow (branch_no, currentdate, passenger_num) VALUES ('R201', '2011-03-05 10:20:00', 4);
-- April: converted goods (a whole item R200009 cut into the part R200003, half of it per part), a scan-to-buy
-- order and a takeaway order
DELETE FROM t_bd_item_info WHERE item_no IN ('R200003','R200009');
DELETE FROM t_bd_item_combsplit WHERE comb_item_no = 'R200009';
DELETE FROM wxasf_order_master WHERE orderno LIKE 'R2%';
DELETE FROM wxasf_order_detail WHERE orderno LIKE 'R2%';
DELETE FROM waimai_order_detail WHERE orderno LIKE 'R2%';
DELETE FROM waimai_order_master WHERE orderno LIKE 'R2%';
INSERT INTO t_bd_item_info (item_no, item_name, item_clsno, item_brand, unit_no, price, sale_price, purchase_spec, main_supcust, combine_sta, sale_flag, status)
  VALUES ('R200009', N'七七整鱼', 'R20101', 'R2B', N'条', 20, 30, 1, 'R2S01', '4', '0', '1'),
         ('R200003', N'七七鱼段', 'R20101', 'R2B', N'份', 10, 18, 1, 'R2S01', '0', '0', '1');
INSERT INTO t_bd_item_combsplit (comb_item_no, item_no, item_qty) VALUES ('R200009', 'R200003', 0.5);
INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty, avg_cost) VALUES ('R201', 'R200009', 4, 20);
INSERT INTO t_da_jxc_daysum (branch_no, item_no, oper_date, branch_clsno, pos_qty, pos_amt, pos_ret_qty, pos_ret_amt, pos_send_qty, pos_send_amt, so_qty, so_amt, cost_price)
  VALUES ('R201', 'R200003', '2011-04-05', 'R2', 4, 72, 1, 18, 0, 0, 2, 30, 10);
INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, sell_way, sale_qnty, sale_price, source_price, sale_money, oper_id, sale_man, oper_date, card_id, card_no)
  VALUES ('R201SMGO1104050001', 1, 'R201', 'R200001', 'A', 2, 12, 12, 24, 'R201', 'R201', '2011-04-05 09:00:00', 'R2V001', 'R2V001');
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, pay_way, sell_way, pay_amount, sale_amount, coin_no, coin_rate, oper_id, oper_date, card_id, card_no, pay_flag, orderno)
  VALUES ('R201SMGO1104050001', 1, 'R201', 'RMB', 'A', 24, 24, 'RMB', 1, 'R201', '2011-04-05 09:00:00', 'R2V001', 'R2V001', '0', 'R2WX0001');
INSERT INTO wxasf_order_master (orderno, branch_no, pay_type, tot_amt, check_status, operdate, paystatus) VALUES ('R2WX0001', 'R201', 'WX', 24, '1', '2011-04-05 08:59:00', 1);
INSERT INTO wxasf_order_detail (orderno) VALUES ('R2WX0001');
INSERT INTO waimai_order_master (orderno, ch_billno, ch_state, ch_branchno, contact, mobile, dt_operdate, vch_operID, diningtime, ch_memberno, vch_address, back_reason, vch_memo, ch_payflag, ch_paymode, ch_payno, note)
  VALUES ('R2WM0001', 'R2B0001', '2', 'R201', N'张三', '13600000077', '2011-04-06 12:00:00', 'R201', '2011-04-06 12:30:00', 'R2V001', N'七七路1号', NULL, N'少辣', '1', N'微信', 'R2PAY01', NULL);
INSERT INTO waimai_order_detail (orderno, ch_dishno, num_num, num_price) VALUES ('R2WM0001', 'R200001', 2, 12), ('R2WM0001', 'R200002', 1, 5);
-- the salesman commission rate the commission reports show (销售提成比例)
DELETE FROM t_sys_system WHERE sys_var_id = 'sale_rate';
INSERT INTO t_sys_system (sys_var_id, sys_var_name, sys_var_value) VALUES ('sale_rate', N'提成比例', '0.05');
-- rows the archive and sheet tests write under R2 codes of their own
DELETE FROM t_bd_travel_agency_cls WHERE agency_cls_no = 'R2AC';
DELETE FROM t_bd_province_info WHERE province_no = 'R2';
DELETE FROM t_bd_base_code WHERE type_no = 'IN' AND code_id LIKE 'R2%';
DELETE FROM t_sys_sheetno_flow WHERE branch_no = 'R201';
";
    }
}
