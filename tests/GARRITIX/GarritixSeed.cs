// The distribution data the GARRITIX report tests read: a distribution centre G901 (warehouse G90101) and a store
// G902 (warehouse G90201) of area G9, two items of supplier G9S01, and in May 2011 the centre's approved
// distribution out (DO) and the store's distribution in (DI), a trial-goods transfer out (TO) and in (TI), a
// transfer request (AP) and the store's requisition (DY, 24 biscuits asked, 12 sent, 6 received), a picking sheet,
// the day summaries of the transfers and the store's sales of the trial goods. Every key starts with G9, and the
// rows are deleted before they are written, so the data can be made again at any time.
namespace EVMETOR.ESHOP5.Tests.GARRITIX
{
    internal static class GarritixSeed
    {
        private static readonly object Gate = new object();
        private static bool _made;

        /// <summary>Writes the data once per test run.</summary>
        public static void Ensure()
        {
            lock (Gate)
            {
                if (_made) return;
                TestDb.Exec(Sql);
                _made = true;
            }
        }

        private const string Sql = @"
DELETE FROM t_bd_branch_area WHERE branch_clsno = 'G9';
DELETE FROM t_bd_branch_info WHERE branch_no LIKE 'G9%';
DELETE FROM t_bd_item_cls WHERE item_clsno LIKE 'G9%';
DELETE FROM t_bd_item_brand WHERE item_brand = 'G9B';
DELETE FROM t_bd_item_info WHERE item_no LIKE 'G900%';
DELETE FROM t_bd_supcust_info WHERE supcust_no = 'G9S01';
DELETE FROM t_bd_base_code WHERE type_no = 'S1' AND code_id = 'G91';
DELETE FROM t_sys_operator WHERE oper_id = 'G901';
DELETE FROM t_im_branch_stock WHERE branch_no LIKE 'G9%';
DELETE FROM t_im_sheet_detail WHERE sheet_no LIKE 'G9%';
DELETE FROM t_im_sheet_master WHERE sheet_no LIKE 'G9%';
DELETE FROM t_pm_sheet_detail WHERE sheet_no LIKE 'G9%';
DELETE FROM t_pm_sheet_master WHERE sheet_no LIKE 'G9%';
DELETE FROM t_jh_sheet_detail WHERE sheet_no LIKE 'G9%';
DELETE FROM t_jh_sheet_master WHERE sheet_no LIKE 'G9%';
DELETE FROM t_da_jxc_daysum WHERE branch_no LIKE 'G9%';
DELETE FROM t_rm_saleflow WHERE flow_no LIKE 'G9%';
INSERT INTO t_bd_branch_area (branch_clsno, branch_clsname) VALUES ('G9', N'九九片区');
INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno, trade_type, branch_header, IsClose, isSupVisible)
  VALUES ('G901', N'九九配送中心', 'G9', '1', '0000', '0', '1'), ('G90101', N'九九配送仓', 'G9', '5', '0000', '0', '1'),
         ('G902', N'九九一店', 'G9', '0', '0000', '0', '1'), ('G90201', N'九九一店仓', 'G9', '5', '0000', '0', '1');
INSERT INTO t_bd_item_cls (item_clsno, item_clsname) VALUES ('G9', N'九九大类'), ('G901', N'九九中类'), ('G90101', N'九九小类');
INSERT INTO t_bd_item_brand (item_brand, item_brandname) VALUES ('G9B', N'九九牌');
INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag) VALUES ('G9S01', N'九九供应商', 'S');
INSERT INTO t_bd_base_code (type_no, code_id, code_name) VALUES ('S1', 'G91', N'九九红');
INSERT INTO t_bd_item_info (item_no, item_name, item_subno, item_subname, item_clsno, item_brand, unit_no, item_size, price, sale_price, purchase_spec, sale_tax, main_supcust, combine_sta, sale_flag, status, item_sup_flag, item_stock, pro_code1, try_flag)
  VALUES ('G900001', N'九九饼干', '99001', N'饼干', 'G90101', 'G9B', N'包', '100g', 8, 12, 6, 0, 'G9S01', '0', '0', '1', 'A', '1', 'G91', '1'),
         ('G900002', N'九九糖果', '99002', N'糖果', 'G90101', 'G9B', N'袋', '50g', 3, 5, 10, 0, 'G9S01', '0', '0', '1', 'A', '1', NULL, '0');
INSERT INTO t_sys_operator (oper_id, oper_name, branch_no, oper_status) VALUES ('G901', N'九九拣货员', 'G901', '0');
INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty, avg_cost) VALUES ('G90101', 'G900001', 100, 8), ('G90101', 'G900002', 50, 3), ('G90201', 'G900001', 20, 8);
-- DO: the centre sends 12 biscuits at 10 and 20 candies at 4 to the store
INSERT INTO t_im_sheet_master (sheet_no, trans_no, branch_no, d_branch_no, approve_flag, order_status, in_flag, work_date, oper_date, oper_id, confirm_man, order_man, sheet_amt, branch_flag, db_no)
  VALUES ('G9DO0001', 'DO', 'G901', 'G902', '1', '0', '0', '2011-05-10', '2011-05-10 09:00:00', 'G901', 'G901', 'G901', 200, 'G901', '-'),
         ('G9DI0001', 'DI', 'G901', 'G902', '1', '0', '0', '2011-05-11', '2011-05-11 09:00:00', 'G901', 'G901', 'G901', 120, 'G902', '+'),
         ('G9TO0001', 'TO', 'G901', 'G902', '1', '0', '0', '2011-05-12', '2011-05-12 09:00:00', 'G901', 'G901', 'G901', 30, 'G901', '-'),
         ('G9TI0001', 'TI', 'G901', 'G902', '1', '0', '0', '2011-05-12', '2011-05-12 10:00:00', 'G901', 'G901', 'G901', 20, 'G902', '+'),
         ('G9AP0001', 'AP', 'G901', 'G902', '1', '0', '0', '2011-05-13', '2011-05-13 09:00:00', 'G901', 'G901', 'G901', 20, 'G901', '-');
INSERT INTO t_im_sheet_detail (sheet_no, item_no, real_qty, large_qty, order_qty, valid_price, price, sale_price, sub_amt, tax, num1, item_barcode)
  VALUES ('G9DO0001', 'G900001', 12, 2, 12, 10, 8, 12, 120, 0, 0, 'G900001'), ('G9DO0001', 'G900002', 20, 2, 20, 4, 3, 5, 80, 0, 0, 'G900002'),
         ('G9DI0001', 'G900001', 12, 2, 12, 10, 8, 12, 120, 0, 0, 'G900001'),
         ('G9TO0001', 'G900001', 3, 0, 3, 10, 8, 12, 30, 0, 0, 'G900001'),
         ('G9TI0001', 'G900001', 2, 0, 2, 10, 8, 12, 20, 0, 0, 'G900001'),
         ('G9AP0001', 'G900002', 5, 0, 5, 4, 3, 5, 20, 0, 2, 'G900002');
-- DY: the store asks the centre for 24 biscuits at 10; 12 were sent, 6 came in
INSERT INTO t_pm_sheet_master (sheet_no, trans_no, branch_no, d_branch_no, approve_flag, order_status, in_flag, work_date, oper_date, valid_date, oper_id, confirm_man, order_man, sheet_amt, branch_flag)
  VALUES ('G9DY0001', 'DY', 'G902', 'G901', '1', '1', '3', '2011-05-09', '2011-05-09 09:00:00', '2099-12-31', 'G901', 'G901', 'G901', 240, 'G902');
INSERT INTO t_pm_sheet_detail (sheet_no, item_no, item_name, real_qty, order_qty, come_num, large_qty, valid_price, sale_price, sub_amt, tax, item_barcode)
  VALUES ('G9DY0001', 'G900001', N'九九饼干', 24, 12, 6, 4, 10, 12, 240, 0, 'G900001');
-- JH: G901 picks 300 biscuits for the store
INSERT INTO t_jh_sheet_master (sheet_no, trans_no, branch_no, order_man, approve_flag, work_date, oper_date, oper_id)
  VALUES ('G9JH0001', 'JH', 'G901', 'G901', '1', '2011-05-10', '2011-05-10 08:00:00', 'G901');
INSERT INTO t_jh_sheet_detail (sheet_no, branch_no, d_branch_no, item_no, real_qty, order_qty, voucher_no)
  VALUES ('G9JH0001', 'G901', 'G902', 'G900001', 300, 300, 'G9DO0001');
-- day summaries: the store took 12 biscuits in at 120 (cost 8), the centre sent them out at 120
INSERT INTO t_da_jxc_daysum (branch_no, item_no, oper_date, branch_clsno, di_qty, di_amt, mi_qty, mi_amt, do_qty, do_amt, mo_qty, mo_amt, cost_price)
  VALUES ('G902', 'G900001', '2011-05-11', 'G9', 12, 120, 0, 0, 0, 0, 0, 0, 8), ('G901', 'G900001', '2011-05-10', 'G9', 0, 0, 0, 0, 12, 120, 0, 0, 8);
-- the store sells 2 trial biscuits at 12 and takes one back
INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, sell_way, sale_qnty, sale_price, source_price, sale_money, oper_id, oper_date)
  VALUES ('G90200011105150001', 1, 'G902', 'G900001', 'A', 2, 12, 12, 24, 'G901', '2011-05-15 10:00:00'),
         ('G90200011105150002', 1, 'G902', 'G900001', 'B', 1, 12, 12, 12, 'G901', '2011-05-15 11:00:00');
";
    }
}
