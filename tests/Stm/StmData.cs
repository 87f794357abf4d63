/*
 * Seeds the 9S stores, stock rooms, items, stock, movements and sheets the Stm tests read, and
 * deletes them again. Make runs Remove and then the Sql batch under a lock, and sets _made so that
 * a second Make before Clear does nothing. Clear runs Remove and resets the flag, so the next Make
 * inserts afresh. The shown test classes call Make in their constructors and Clear in Dispose, and
 * xUnit builds one instance per test. So the rows are rebuilt for each test, and rows a test added
 * under 9S codes are swept out with them.
 */
namespace EVMETOR.ESHOP5.Tests.Stm
{
    /// <summary>
    /// The data the stock reports read: two stores (9S01, 9S02) of the branch class 9S, two items of the class
    /// 9S01 and the brand 9SB from the supplier 9SS1, their stock, prices, places and stock targets, the stock
    /// movements of 8 April 2019 (a receipt of 10 and a loss of 2 of item 1 at store 1, a transfer-out of 1 of
    /// item 2 at store 2), the approved loss (JO) and transfer-out (OO) sheets behind them, and a stock count of
    /// store 1 that found 15 of the 16 pieces. Codes start with 9S, so the reports filtered by them see these rows
    /// only. Each test class makes them and takes them out again when it is done (Clear), so that the other
    /// modules' reports, which read every class and store, never see them.
    /// </summary>
    public static class StmData
    {
        /// <summary>
        /// The day of the seeded movements and the day after. The report tests spell the same range
        /// out in their condition strings.
        /// </summary>
        public const string Begin = "2019-04-08", End = "2019-04-09";

        /// <summary>
        /// Make and Clear lock on Gate, so reading or setting _made and running the SQL that goes
        /// with it happen as one step for concurrent callers.
        /// </summary>
        private static readonly object Gate = new object();
        /// <summary>
        /// True from a finished Make until the next Clear. While it is set, Make returns early
        /// instead of inserting the rows a second time.
        /// </summary>
        private static bool _made;

        public static void Make()
        {
            lock (Gate)
            {
                if (_made) return;
                // Clears rows left by a run that ended before Clear, so the inserts start with no
                // 9S rows present.
                Remove();
                TestDb.Exec(Sql);
                _made = true;
            }
        }

        /// <summary>Takes the data out after a test class (it is made again for the next one).</summary>
        public static void Clear()
        {
            lock (Gate)
            {
                // When Make never ran, the deletes find nothing and the flag simply stays false.
                Remove();
                _made = false;
            }
        }

        /// <summary>
        /// Deletes each detail table before its master, because the detail rows are found through
        /// their master's branch; with the master gone first, they could no longer be matched. The
        /// last deletes go by sheet number and catch 9S sheets whatever branch they were saved at.
        /// </summary>
        public static void Remove()
        {
            // the sheets the sheet tests saved at the stores and stock rooms 9S..
            TestDb.Exec(@"
DELETE FROM t_im_sheet_detail WHERE sheet_no IN (SELECT sheet_no FROM t_im_sheet_master WHERE branch_no LIKE '9S%');
DELETE FROM t_im_check_detail WHERE sheet_no IN (SELECT sheet_no FROM t_im_check_master WHERE branch_no LIKE '9S%');
DELETE FROM t_im_check_master WHERE branch_no LIKE '9S%';
DELETE FROM t_im_checkrecord_detail WHERE sheet_no IN (SELECT sheet_no FROM t_im_checkrecord_master WHERE branch_no LIKE '9S%');
DELETE FROM t_im_checkrecord_master WHERE branch_no LIKE '9S%';
DELETE FROM t_im_check_sum WHERE branch_no LIKE '9S%';
DELETE FROM t_im_check_bak WHERE branch_no LIKE '9S%';
DELETE FROM t_im_check_init WHERE branch_no LIKE '9S%';
DELETE FROM t_pc_price_flow_detail WHERE sheet_no IN (SELECT sheet_no FROM t_pc_price_flow_master WHERE branch_no LIKE '9S%');
DELETE FROM t_pc_price_flow_master WHERE branch_no LIKE '9S%';
DELETE FROM t_im_comb_split_detail WHERE sheet_no IN (SELECT sheet_no FROM t_im_comb_split_master WHERE branch_no LIKE '9S%');
DELETE FROM t_im_comb_split_master WHERE branch_no LIKE '9S%';
DELETE FROM t_im_sheet_master WHERE branch_no LIKE '9S%';
DELETE FROM t_bd_branch_area WHERE branch_clsno LIKE '9S%';
DELETE FROM t_bd_branch_info WHERE branch_no LIKE '9S%';
DELETE FROM t_bd_item_cls WHERE item_clsno LIKE '9S%';
DELETE FROM t_bd_item_brand WHERE item_brand LIKE '9S%';
DELETE FROM t_bd_supcust_info WHERE supcust_no LIKE '9S%';
DELETE FROM t_bd_item_info WHERE item_no LIKE '9S%';
DELETE FROM t_bd_base_code WHERE code_id LIKE '9S%';
DELETE FROM t_bd_item_place WHERE branch_no LIKE '9S%';
DELETE FROM t_im_stock_target WHERE item_no LIKE '9S%';
DELETE FROM t_im_branch_stock WHERE item_no LIKE '9S%';
DELETE FROM t_im_barcode_stock WHERE item_no LIKE '9S%';
DELETE FROM t_pc_branch_price WHERE item_no LIKE '9S%';
DELETE FROM t_da_jxc_daysum WHERE item_no LIKE '9S%';
DELETE FROM t_im_flow WHERE item_no LIKE '9S%';
DELETE FROM t_im_sheet_master WHERE sheet_no LIKE '9S%';
DELETE FROM t_im_sheet_detail WHERE sheet_no LIKE '9S%';
DELETE FROM t_im_check_init WHERE sheet_no LIKE '9S%';
DELETE FROM t_im_check_sum WHERE sheet_no LIKE '9S%';");
        }

        /// <summary>
        /// Inserts all rows in one batch whose figures agree. Item 1 goes from 8 before the receipt
        /// to 18, less the loss of 2, giving the 16 in t_im_branch_stock and in its one batch
        /// 9SB0001 (cost 16 × 5 = 80). Item 2 goes from 5 to 4 after the transfer-out (4 × 8 = 32).
        /// The sheet amounts are 2 × 5 = 10 and 1 × 8 = 8, and the count's balance_qty is 15 − 16 =
        /// −1. Both stock rooms name their store in apply_branch_no.
        /// </summary>
        private const string Sql = @"
INSERT INTO t_bd_branch_area (branch_clsno, branch_clsname) VALUES ('9S', 'Stm area');
INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno, branch_header, trade_type, IsClose, isSupVisible)
VALUES ('9S01', 'Stm store 1', '9S', '0000', '0', '0', '1'), ('9S02', 'Stm store 2', '9S', '0000', '0', '0', '1');
-- the stock rooms of the two stores
INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno, branch_header, trade_type, IsClose, isSupVisible, apply_branch_no)
VALUES ('9S0101', 'Stm stock room 1', '9S', '9S01', '0', '0', '1', '9S01'), ('9S0201', 'Stm stock room 2', '9S', '9S02', '0', '0', '1', '9S02');
INSERT INTO t_bd_item_cls (item_clsno, item_clsname, cls_parent) VALUES ('9S', 'Stm class', ''), ('9S01', 'Stm subclass', '9S');
INSERT INTO t_bd_item_brand (item_brand, item_brandname) VALUES ('9SB', 'Stm brand');
INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag, sale_way, branch_grant, supcust_clsno) VALUES ('9SS1', 'Stm supplier', 'S', 'A', '0000', '');
INSERT INTO t_bd_item_info (item_no, item_subno, item_name, item_clsno, item_brand, main_supcust, unit_no, item_size, price, sale_price, vip_price, base_price,
                            purchase_spec, purchase_tax, sale_tax, item_stock, stock_type, item_sup_flag, build_date, status, sale_flag, combine_sta)
VALUES ('9SI001', '9S1', 'Stm item 1', '9S01', '9SB', '9SS1', 'pc', 'S', 5, 10, 9, 7, 4, 0, 0, '1', 'P', 'A', '2019-01-01', '1', '0', '0'),
       ('9SI002', '9S2', 'Stm item 2', '9S01', '9SB', '9SS1', 'pc', 'M', 8, 20, 18, 12, 2, 0, 0, '1', 'P', 'A', '2019-01-01', '1', '0', '0');
INSERT INTO t_pc_branch_price (branch_no, item_no, price, sale_price, vip_price, base_price, sale_flag, supcust_no)
VALUES ('9S01', '9SI001', 5, 10, 9, 7, '0', '9SS1'), ('9S02', '9SI002', 8, 20, 18, 12, '0', '9SS1');
INSERT INTO t_bd_base_code (type_no, code_id, code_name) VALUES ('JO', '9S1', 'Stm damaged'), ('OO', '9S2', 'Stm used');
-- stock: 16 of item 1 in the stock room of store 1 (at 5), 4 of item 2 in that of store 2 (at 8); item 1 is below its lower limit of 20
INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty, avg_cost, cost_amt) VALUES ('9S0101', '9SI001', 16, 5, 80), ('9S0201', '9SI002', 4, 8, 32);
INSERT INTO t_im_barcode_stock (branch_no, item_no, item_barcode, produce_date, valid_date, stock_qty)
VALUES ('9S0101', '9SI001', '9SB0001', '2019-03-01', '2019-09-01', 16);
INSERT INTO t_bd_item_place (branch_no, place_no, place_name, status) VALUES ('9S0101', '9SP1', 'Stm shelf 1', '1');
INSERT INTO t_im_stock_target (branch_no, item_no, place_no, place_name, min_qty, max_qty) VALUES ('9S0101', '9SI001', '9SP1', 'Stm shelf 1', 20, 50), ('9S0201', '9SI002', NULL, NULL, 1, 10);
-- 8 April: receipt of 10 of item 1 at store 1 (daily summary), the loss sheet 9SJO1 of 2 at 5, the transfer-out 9SOO1 of 1 of item 2 at 8
INSERT INTO t_da_jxc_daysum (branch_no, item_no, oper_date, pi_qty, pi_amt, di_qty, di_amt) VALUES ('9S01', '9SI001', '2019-04-08', 10, 50, 0, 0);
INSERT INTO t_im_sheet_master (sheet_no, trans_no, db_no, branch_no, d_branch_no, approve_flag, order_status, reason_no, order_man, oper_id, oper_date, work_date, sheet_amt)
VALUES ('9SJO1', 'JO', '-', '9S01', '', '1', '0', '9S1', '1001', '1001', '2019-04-08 10:00:00', '2019-04-08 10:00:00', 10),
       ('9SOO1', 'OO', '-', '9S02', '', '1', '0', '9S2', '1001', '1001', '2019-04-08 11:00:00', '2019-04-08 11:00:00', 8);
INSERT INTO t_im_sheet_detail (sheet_no, item_no, db_no, real_qty, valid_price, price, sale_price, sub_amt, item_barcode, row_id)
VALUES ('9SJO1', '9SI001', '-', 2, 5, 5, 10, 10, '9SB0001', 1), ('9SOO1', '9SI002', '-', 1, 8, 8, 20, 8, '', 1);
INSERT INTO t_im_flow (branch_no, item_no, db_no, trans_no, voucher_no, oper_date, oper_id, pre_qnty, real_qty, price, cost_price, sale_price, combine_sta, sheet_item, item_barcode)
VALUES ('9S0101', '9SI001', '+', 'PI', '9SPI1', '2019-04-08 09:00:00', '1001', 8, 10, 5, 5, 10, '0', '9SI001', '9SB0001'),
       ('9S0101', '9SI001', '-', 'JO', '9SJO1', '2019-04-08 10:00:00', '1001', 18, 2, 5, 5, 10, '0', '9SI001', '9SB0001'),
       ('9S0201', '9SI002', '-', 'OO', '9SOO1', '2019-04-08 11:00:00', '1001', 5, 1, 8, 8, 20, '0', '9SI002', '');
-- the approved stock count 9SPD1 of the class 9S02 in stock room 1: item 1 (of another class) counted, 16 in stock, 15 found
INSERT INTO t_im_check_init (sheet_no, trans_no, branch_no, approve_flag, oper_range, check_cls, oper_id, oper_date, work_date)
VALUES ('9SPD1', 'PD', '9S0101', '1', '2', '9S02', '1001', '2019-04-08 18:00:00', '2019-04-08 18:00:00');
INSERT INTO t_im_check_sum (sheet_no, branch_no, item_no, stock_qty, check_qty, balance_qty, in_price, sale_price, process_status, row_id)
VALUES ('9SPD1', '9S0101', '9SI001', 16, 15, -1, 5, 10, '1', 1);
";
    }
}
