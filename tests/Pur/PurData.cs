/*
 * Creates and clears one fixed data set for the purchasing and pricing report tests through
 * TestDb. Make calls Remove before it runs the Sql text, so it can follow a run that left rows
 * behind, and Remove on its own undoes Make. Remove works only by PU-prefixed codes, so rows that
 * other tests make under other codes stay untouched. The Sql rows are tied together by code: the
 * items name the class, brand and supplier, the sheets name the store and the items, and the sale
 * and payment rows share the flow number PUF1.
 */
namespace EVMETOR.ESHOP5.Tests.Pur
{
    /// <summary>
    /// The data the purchasing and pricing report tests read: the store PU01 of the area PU, two items of the class
    /// PU01 and the brand PUB from the supplier PUS1, an approved purchase (PI, 1 April 2019), return (RO, 2 April)
    /// and order (PO), a referral commission, a gift certificate paid at the till, a promotion sheet (DM), a
    /// promotion plan and the sale made under it, and a direct-delivery markup row. Codes start with PU and the days
    /// lie in April 2019, so the reports filtered by them see these rows only. Each report test makes them and
    /// takes them out again.
    /// </summary>
    public static class PurData
    {
        /// <summary>
        /// Can be called while an earlier set still exists, because Remove runs first and the
        /// inserts never meet rows with the same codes.
        /// </summary>
        public static void Make()
        {
            Remove();
            // The whole Sql text goes in one call, and its base rows (area, store, classes, brand,
            // suppliers, items) come ahead of the sheets that name them. Sales PUF1 and PUF2 both
            // name plan PUPL1. Its flow row and the DM sheet PUDM1 both price PUI1 at 7, against
            // the item's sale_price of 8.
            TestDb.Exec(Sql);
        }

        /// <summary>
        /// Each DELETE filters one table on its own column and looks up no other table. A master
        /// and its detail rows are therefore both found, whichever of them goes first.
        /// </summary>
        public static void Remove()
        {
            // Every row the Sql text inserts matches one of these filters, because each insert
            // gives the filtered column a value that begins with PU.
            TestDb.Exec(@"
DELETE FROM t_bd_branch_area WHERE branch_clsno LIKE 'PU%';
DELETE FROM t_bd_branch_info WHERE branch_no LIKE 'PU%';
DELETE FROM t_bd_item_cls WHERE item_clsno LIKE 'PU%';
DELETE FROM t_bd_item_brand WHERE item_brand LIKE 'PU%';
DELETE FROM t_bd_supcust_info WHERE supcust_no LIKE 'PU%';
DELETE FROM t_bd_item_info WHERE item_no LIKE 'PU%';
DELETE FROM t_pm_sheet_master WHERE sheet_no LIKE 'PU%';
DELETE FROM t_pm_sheet_detail WHERE sheet_no LIKE 'PU%';
DELETE FROM t_vip_fa_plan_result WHERE flow_no LIKE 'PU%';
DELETE FROM t_vip_fa_plan_master WHERE plan_no LIKE 'PU%';
DELETE FROM t_rm_vip_info WHERE card_id LIKE 'PU%';
DELETE FROM t_rm_vip_type WHERE type_id LIKE 'PU%';
DELETE FROM t_rm_saleflow WHERE flow_no LIKE 'PU%';
DELETE FROM t_rm_payflow WHERE flow_no LIKE 'PU%';
DELETE FROM t_rm_gift_certificate WHERE giftcert_no LIKE 'PU%';
DELETE FROM t_rm_certificate_detail WHERE giftcert_no LIKE 'PU%';
DELETE FROM t_rm_giftcert_baseinfo WHERE cert_code LIKE 'PU%';
DELETE FROM t_dm_sheet_master WHERE sheet_no LIKE 'PU%';
DELETE FROM t_dm_sheet_detail WHERE sheet_no LIKE 'PU%';
DELETE FROM t_rm_plan_master WHERE plan_no LIKE 'PU%';
DELETE FROM t_rm_plan_branch WHERE plan_no LIKE 'PU%';
DELETE FROM t_rm_plan_detail WHERE plan_no LIKE 'PU%';
DELETE FROM t_rm_plan_flow WHERE plan_no LIKE 'PU%';
DELETE FROM t_rm_plan_rule WHERE rule_no LIKE 'PU%';
DELETE FROM t_custom_scheme_detail WHERE item_no LIKE 'PU%';");
        }

        /// <summary>
        /// Figures the reports can be checked against. Purchase PUPI1 holds 10 × 5 = 50 and 4 × 10
        /// = 40. Return PURO1 holds 2 × 5 = 10. Order PUPO1 asked for 10 and holds 8 × 5 = 40. The
        /// referral's 1.6 is 16 × 0.1. Sale PUF1 sold 3 at 8 = 24 less a pre_amt of 4, which gives
        /// the 20 that payflow PUF1 pays with certificate PUG1. The markup row's scheme_dif_amt of
        /// 5 is 30 − 25.
        /// </summary>
        private const string Sql = @"
INSERT INTO t_bd_branch_area (branch_clsno, branch_clsname) VALUES ('PU', 'Pur area');
INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno, branch_header, trade_type, IsClose, isSupVisible) VALUES ('PU01', 'Pur store', 'PU', '0000', '0', '0', '1');
INSERT INTO t_bd_item_cls (item_clsno, item_clsname, cls_parent, item_flag) VALUES ('PU', 'Pur class', '', '0'), ('PU01', 'Pur subclass', 'PU', '0');
INSERT INTO t_bd_item_brand (item_brand, item_brandname) VALUES ('PUB', 'Pur brand');
INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag, sale_way, branch_grant, supcust_clsno)
VALUES ('PUS1', 'Pur supplier', 'S', 'A', '0000', ''), ('PUC1', 'Pur card client', 'C', 'A', '0000', '');
INSERT INTO t_bd_item_info (item_no, item_subno, item_name, item_clsno, item_brand, main_supcust, unit_no, item_size, price, sale_price,
                            purchase_tax, sale_tax, purchase_spec, item_stock, item_sup_flag, build_date, status, sale_flag, combine_sta)
VALUES ('PUI1', 'PU1', 'Pur item 1', 'PU01', 'PUB', 'PUS1', 'pc', 'S', 5, 8, 0.13, 0.13, 1, '1', 'A', '2019-01-01', '1', '0', '0'),
       ('PUI2', 'PU2', 'Pur item 2', 'PU01', 'PUB', 'PUS1', 'pc', 'M', 10, 15, 0.13, 0.13, 2, '1', 'A', '2019-01-01', '1', '0', '0');
-- purchase 1 April: item 1 10 at 5 (1 free), item 2 4 at 10; return 2 April: item 1 2 at 5; order 1 April, due 2 April: item 1 10, 8 come
INSERT INTO t_pm_sheet_master (sheet_no, trans_no, branch_no, supcust_no, approve_flag, order_status, work_date, oper_date, valid_date, order_man, oper_id)
VALUES ('PUPI1', 'PI', 'PU01', 'PUS1', '1', '0', '2019-04-01', '2019-04-01', '2019-04-01', '1001', '1001'),
       ('PURO1', 'RO', 'PU01', 'PUS1', '1', '0', '2019-04-02', '2019-04-02', '2019-04-02', '1001', '1001'),
       ('PUPO1', 'PO', 'PU01', 'PUS1', '1', '1', '2019-04-01', '2019-04-01', '2019-04-02', '1001', '1001');
INSERT INTO t_pm_sheet_detail (sheet_no, item_no, real_qty, order_qty, send_qty, valid_price, orgi_price, sale_price, tax, sub_amt)
VALUES ('PUPI1', 'PUI1', 10, 0, 1, 5, 5, 8, 0.13, 50), ('PUPI1', 'PUI2', 4, 0, 0, 10, 10, 15, 0.13, 40),
       ('PURO1', 'PUI1', 2, 0, 0, 5, 5, 8, 0.13, 10), ('PUPO1', 'PUI1', 8, 10, 0, 5, 5, 8, 0.13, 40);
-- the member PUV1 referred a purchase of item 1 for 16, earning 1.6
INSERT INTO t_rm_vip_type (type_id, type_name) VALUES ('PUT', 'Pur member type');
INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, branch_no, card_type, card_status, vip_date, oper_date)
VALUES ('PUV1', 'PUV1', 'Pur member', 'PU01', 'PUT', '0', '2019-03-01', '2019-03-01');
INSERT INTO t_vip_fa_plan_master (plan_no, push_way) VALUES ('PUFP1', '0');
INSERT INTO t_vip_fa_plan_result (flow_no, branch_no, card_id, referer_id, item_no, plan_no, oper_date, sale_qty, sale_amt, deduct_amt, deduct_rate, Fa_status)
VALUES ('PUFA1', 'PU01', 'PUV2', 'PUV1', 'PUI1', 'PUFP1', '2019-04-01 10:00:00', 2, 16, 1.6, 0.1, '0');
-- the client PUC1's gift certificate PUG1 (20) paid a sale of item 1 on 1 April; the member's certificate PUG2 (30) is unused
INSERT INTO t_rm_giftcert_baseinfo (cert_code, cert_amt, cert_clsno) VALUES ('PUCC', 20, 'PU');
INSERT INTO t_rm_gift_certificate (giftcert_no, cert_code, gift_money, gift_type, status, card_id, send_branch, plan_no, oper_date, begin_date, end_date, oper_id)
VALUES ('PUG1', 'PUCC', 20, '1', '1', 'PUC1', 'PU01', 'PUGP', '2019-04-01', '2019-04-01', '2019-12-31', '1001'),
       ('PUG2', 'PUCC', 30, '1', '0', 'PUV1', 'PU01', 'PUGP', '2019-04-01', '2019-04-01', '2019-12-31', '1001');
INSERT INTO t_rm_certificate_detail (giftcert_no, branchno, send_branch, card_id, gift_money, faceamt, quantity, operdate, oper_id)
VALUES ('PUG1', 'PU01', 'PU01', 'PUC1', 20, 20, 1, '2019-04-01', '1001');
INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, oper_date, oper_id, sale_price, sale_qnty, sale_money, source_price, sell_way, plan_no, pre_amt)
VALUES ('PUF1', 1, 'PU01', 'PUI1', '2019-04-01 10:00:00', '1001', 8, 3, 20, 8, 'A', 'PUPL1', 4),
       ('PUF2', 1, 'PU01', 'PUI1', '2019-04-01 11:00:00', '1001', 8, 1, 0, 8, 'C', 'PUPL1', 0);
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, oper_id, oper_date, pay_way, pay_card, pay_amount, sale_amount, coin_rate, sell_way, pay_flag)
VALUES ('PUF1', 1, 'PU01', '1001', '2019-04-01 10:00:00', 'SHP', 'PUG1', 20, 20, 1, 'A', '1');
-- the promotion sheet PUDM1 (1 April) prices item 1 at 7 and plans to sell 10
INSERT INTO t_dm_sheet_master (sheet_no, trans_no, branch_no, approve_flag, oper_date, work_date, start_date, end_date, oper_id)
VALUES ('PUDM1', 'DM', 'PU01', '1', '2019-04-01', '2019-04-01', '2019-04-01', '2019-04-30', '1001');
INSERT INTO t_dm_sheet_detail (sheet_no, item_no, row_id, spec_saleprice, old_saleprice, limit_qty, pre_saleqty, sup_rate)
VALUES ('PUDM1', 'PUI1', 1, 7, 8, 0, 10, 0);
-- the promotion plan PUPL1 (rule PUX over items) at PU01 for April: item 1 at 7
INSERT INTO t_rm_plan_rule (rule_no, range_flag, rule_describe) VALUES ('PUX', 'I', 'Pur special price');
INSERT INTO t_rm_plan_master (plan_no, plan_name, rule_no, range_flag, approve_flag, begin_date, end_date, vip_type, oper_date)
VALUES ('PUPL1', 'Pur plan', 'PUX', 'I', '1', '2019-04-01', '2019-04-30', 'ALL', '2019-03-30');
INSERT INTO t_rm_plan_branch (plan_no, branch_no) VALUES ('PUPL1', 'PU01');
INSERT INTO t_rm_plan_detail (plan_no, row_id, rule_para, rule_val) VALUES ('PUPL1', 1, 'ITEM', 'PUI1'), ('PUPL1', 1, 'R1', '7');
INSERT INTO t_rm_plan_flow (plan_no, plan_name, rule_no, range_flag, item_no, begin_date, end_date, sale_price, price, qty, amt, rate, ex_amt)
VALUES ('PUPL1', 'Pur plan', 'PUXI', 'I', 'PUI1', '2019-04-01', '2019-04-30', 8, 7, 0, 0, 0, 0);
-- direct-delivery markup: PU01 took 3 of item 1 for 30, sold 2, settled 25
INSERT INTO t_custom_scheme_detail (branch_no, item_no, oper_date, real_qty, sheet_amt, pos_qty, scheme_settle_amt, scheme_dif_amt)
VALUES ('PU01', 'PUI1', '2019-04-01', 3, 30, 2, 25, 5);";
    }
}
