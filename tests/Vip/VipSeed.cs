// The member data the Vip report tests read: two stores (VR01, VR02), two classes under two top classes and two
// brands, two items, a salesman, three members (two made cards 43 and 39 days ago, one a year and a half ago;
// one has a baby 104 days old, one is expecting in 49 days), member and walk-in sales 13, 11 and 9 days ago and
// one a year and 12 days ago, two baby stages and a salesman's target for this month. Every key starts with V.
// A test class takes it as a fixture: the rows are written when the class starts (after deleting any left over)
// and deleted when it ends.
using System;
using System.Linq;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Tests.Vip
{
    public sealed class VipSeed : IDisposable
    {
        public VipSeed()
        {
            TestDb.Exec(Sql, "@t", DateTime.Today, "@month", DateTime.Today.ToString("yyyy-MM"), "@balance", LockOper.AmountEncrypt(30m));
        }

        public void Dispose()
        {
            TestDb.Exec(string.Join("\n", Sql.Split('\n').Where(l => l.TrimStart().StartsWith("DELETE", StringComparison.Ordinal))));
        }

        private const string Sql = @"
DELETE FROM t_bd_branch_info WHERE branch_no IN ('VR01','VR02');
DELETE FROM t_bd_item_cls WHERE item_clsno IN ('V1','V101','V2','V201');
DELETE FROM t_bd_item_brand WHERE item_brand IN ('VB1','VB2');
DELETE FROM t_bd_item_info WHERE item_no IN ('VI001','VI002');
DELETE FROM t_rm_vip_type WHERE type_id = 'VQ';
DELETE FROM t_rm_saleman WHERE sale_id = 'VS01';
DELETE FROM t_rm_vip_info WHERE card_id IN ('VC001','VC002','VC003');
DELETE FROM t_rm_vip_info_spec_mombaby WHERE card_id IN ('VC001','VC002');
DELETE FROM t_rm_saleflow WHERE flow_no IN ('VF001','VF002','VF003','VF004','VF005');
DELETE FROM t_vip_baby_section_set WHERE section_id IN ('VS1','VS2');
DELETE FROM t_vip_saleman_target WHERE sale_id = 'VS01';
INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type) VALUES ('VR01', N'会员一店', '3'), ('VR02', N'会员二店', '3');
INSERT INTO t_bd_item_cls (item_clsno, item_clsname) VALUES ('V1', N'奶粉'), ('V101', N'一段奶粉'), ('V2', N'纸尿裤'), ('V201', N'拉拉裤');
INSERT INTO t_bd_item_brand (item_brand, item_brandname) VALUES ('VB1', N'甲品牌'), ('VB2', N'乙品牌');
INSERT INTO t_bd_item_info (item_no, item_name, item_clsno, item_brand, sale_price, price) VALUES ('VI001', N'一段奶粉', 'V101', 'VB1', 100, 70), ('VI002', N'拉拉裤', 'V201', 'VB2', 50, 30);
INSERT INTO t_rm_vip_type (type_id, type_name, saving_flag) VALUES ('VQ', N'金卡', '1');
INSERT INTO t_rm_saleman (sale_id, sale_name, branch_no) VALUES ('VS01', N'导购甲', 'VR01');
INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, card_type, branch_no, sale_id, mobile, vip_sex, oper_date, vip_start_date, card_status, residual_amt) VALUES
 ('VC001', 'VC001', N'张一', 'VQ', 'VR01', 'VS01', '13900000001', 'F', DATEADD(day, -43, @t), DATEADD(day, -43, @t), '0', @balance),
 ('VC002', 'VC002', N'李二', 'VQ', 'VR01', 'VS01', '13900000002', 'F', DATEADD(day, -39, @t), DATEADD(day, -39, @t), '0', @balance),
 ('VC003', 'VC003', N'王三', 'VQ', 'VR02', NULL, '13900000003', 'M', DATEADD(day, -545, @t), DATEADD(day, -545, @t), '0', @balance);
INSERT INTO t_rm_vip_info_spec_mombaby (card_id, baby_birthday, baby_name, baby_sex, pre_birthdate) VALUES
 ('VC001', DATEADD(day, -104, @t), N'宝一', 'F', NULL), ('VC002', NULL, NULL, NULL, DATEADD(day, 49, @t));
INSERT INTO t_rm_saleflow (flow_no, flow_id, card_id, item_no, branch_no, oper_date, sale_qnty, sale_money, sale_price, cost_price, sell_way, sale_man, oper_id) VALUES
 ('VF001', 1, 'VC001', 'VI001', 'VR01', DATEADD(hour, 10, DATEADD(day, -13, @t)), 2, 200, 100, 70, 'A', 'VS01', '1001'),
 ('VF001', 2, 'VC001', 'VI002', 'VR01', DATEADD(hour, 10, DATEADD(day, -13, @t)), 1, 50, 50, 30, 'A', 'VS01', '1001'),
 ('VF002', 1, 'VC002', 'VI001', 'VR01', DATEADD(hour, 11, DATEADD(day, -11, @t)), 1, 100, 100, 70, 'A', 'VS01', '1001'),
 ('VF003', 1, 'VC003', 'VI002', 'VR02', DATEADD(hour, 12, DATEADD(day, -9, @t)), 3, 150, 50, 30, 'A', NULL, '1001'),
 ('VF004', 1, NULL, 'VI002', 'VR02', DATEADD(hour, 13, DATEADD(day, -9, @t)), 1, 50, 50, 30, 'A', NULL, '1001'),
 ('VF005', 1, 'VC001', 'VI001', 'VR01', DATEADD(hour, 10, DATEADD(day, -12, DATEADD(year, -1, @t))), 1, 100, 100, 70, 'A', 'VS01', '1001');
INSERT INTO t_vip_baby_section_set (section_id, section_name, section_start, section_end, time_type, preg_type) VALUES
 ('VS1', N'0-6月', 0, 180, 'D', '0'), ('VS2', N'孕期', 0, 40, 'W', '1');
INSERT INTO t_vip_saleman_target (branch_no, sale_id, time_type, plan_time, plan_type, total_money, total_profit) VALUES ('VR01', 'VS01', 'm', @month, 'W', 1000, 300);
";
    }
}
