// The store back-room data the Lantelin tests use: store TL01 (the sheets) and store TL02 (the reports), an
// operator, an item class and five items: bread TLR01 (stock 20 at TL01 and at TL02), milk TLC01 and a bun
// TLC02, the breakfast bundle TLB01 (2 milk and 1 bun) and the sandwich TLP01 made at TL01 from 3 buns. Every
// key starts with TL; the rows are deleted before they are written and after each test.
using System;
using System.IO;

namespace EVMETOR.ESHOP5.Tests.Lantelin
{
    internal static class LantelinSeed
    {
        public const string Store = "TL01";

        public static void Items()
        {
            Drop();
            TestDb.Exec(@"
INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type) VALUES ('TL01', N'后厨店', '0'), ('TL02', N'报表店', '0');
INSERT INTO t_sys_operator (oper_id, oper_name) VALUES ('TLO1', N'面包师');
INSERT INTO t_bd_item_cls (item_clsno, item_clsname) VALUES ('TLRC', N'面包类');
INSERT INTO t_bd_item_info (item_no, item_name, item_subno, item_clsno, unit_no, price, sale_price, combine_sta, status, sale_flag, item_stock, day_clean)
VALUES ('TLR01', N'吐司', 'TS01', 'TLRC', N'个', 4, 8, '0', '1', '0', '1', '1'),
       ('TLC01', N'牛奶', 'TC01', 'TLRC', N'盒', 2, 3, '0', '1', '0', '1', '0'),
       ('TLC02', N'小面包', 'TC02', 'TLRC', N'个', 3, 5, '0', '1', '0', '1', '0'),
       ('TLB01', N'早餐套', 'TB01', 'TLRC', N'套', 10, 20, '1', '1', '0', '0', '0'),
       ('TLP01', N'三明治', 'TP01', 'TLRC', N'个', 9, 15, 'P', '1', '0', '0', '0');
INSERT INTO t_bd_item_combsplit (comb_item_no, item_no, item_qty) VALUES ('TLB01', 'TLC01', 2), ('TLB01', 'TLC02', 1);
INSERT INTO t_bd_item_element (branch_no, comb_item_no, item_no, item_qty) VALUES ('TL01', 'TLP01', 'TLC02', 3);
INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty, avg_cost) VALUES ('TL01', 'TLR01', 20, 4), ('TL02', 'TLR01', 20, 4);");
        }

        /// <summary>The site's export folder (web/ExportFiles), as Server.MapPath("~/ExportFiles") gives it.</summary>
        public static string ExportDir()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "web", "Web.config"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            dir = Path.Combine(dir, "web", "ExportFiles");
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Removes what Items wrote and the sheets of the two stores.</summary>
        public static void Drop()
        {
            DropSheets();
            TestDb.Exec(@"
DELETE FROM t_ms_sheet_detail WHERE sheet_no LIKE 'TLR%';
DELETE FROM t_ms_sheet_master WHERE sheet_no LIKE 'TLR%';
DELETE FROM t_im_check_detail WHERE sheet_no = 'TLRDC';
DELETE FROM t_im_check_master WHERE sheet_no = 'TLRDC';
DELETE FROM t_rm_saleflow WHERE flow_no = 'TLRF1';
DELETE FROM t_rm_payflow WHERE flow_no = 'TLRF1';
DELETE FROM t_bd_branch_info WHERE branch_no IN ('TL01','TL02');
DELETE FROM t_sys_operator WHERE oper_id = 'TLO1';
DELETE FROM t_bd_item_cls WHERE item_clsno = 'TLRC';
DELETE FROM t_bd_item_info WHERE item_no IN ('TLR01','TLC01','TLC02','TLB01','TLP01');
DELETE FROM t_bd_item_combsplit WHERE comb_item_no = 'TLB01';
DELETE FROM t_bd_item_element WHERE comb_item_no = 'TLP01';
DELETE FROM t_im_branch_stock WHERE branch_no IN ('TL01','TL02');");
        }

        /// <summary>Removes the sheets of store TL01.</summary>
        private static void DropSheets()
        {
            TestDb.Exec(@"
DELETE FROM t_ms_sheet_detail WHERE sheet_no IN (SELECT sheet_no FROM t_ms_sheet_master WHERE branch_no = 'TL01');
DELETE FROM t_ms_sheet_master WHERE branch_no = 'TL01';
DELETE FROM t_im_check_detail WHERE sheet_no IN (SELECT sheet_no FROM t_im_check_master WHERE branch_no = 'TL01');
DELETE FROM t_im_check_master WHERE branch_no = 'TL01';
DELETE FROM t_im_checkrecord_master WHERE sheet_no LIKE 'TLYP%';");
        }
    }
}
