using System;
using System.IO;
using System.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Rpt
{
    public class ScratchGrid
    {
        [Fact]
        public void Run()
        {
            TestDb.Exec(@"DELETE FROM t_sys_grid_column_setting WHERE flag = 'POGrid'; DELETE FROM t_sys_operator WHERE oper_id = '9RO1';
INSERT INTO t_sys_operator (oper_id, oper_name, price_grant, stock_flag, sup_grant_flag, oper_status) VALUES ('9RO1', 'Rpt clerk', '01000', '0', '0', '1');
INSERT INTO t_sys_grid_column_setting (operId, flag, field, title, width, orderIndex, hidden, sortable, isPrint) VALUES
('', 'POGrid', 'item_no', '货号', 100, 1, '0', '1', '1'), ('', 'POGrid', 'in_price', '进价', 80, 2, '0', '1', '1'),
('', 'POGrid', 'sub_amt', '金额', 80, 3, '0', '1', '1'), ('', 'POGrid', 'stock_qty', '库存', 80, 4, '0', '1', '1'), ('', 'POGrid', 'sale_price', '售价', 80, 5, '0', '1', '1');");
            var svc = new GridCommonAppService();
            using (var w = new StreamWriter("/tmp/rpt/scratchgrid.txt"))
            {
                w.WriteLine(JsonConvert.SerializeObject(svc.LoadGridColumns("POGrid", "", "9RO1").Select(c => c.field)));
                w.WriteLine(JsonConvert.SerializeObject(svc.LoadGridColumns("POGrid", "", "1001").Select(c => c.field)));
                string err = null;
                var cols = svc.LoadGridColumns("POGrid", "", "9RO1");
                cols[0].width = 150; cols[0].title = "Code";
                w.WriteLine(svc.SaveColumnSetting(cols, "POGrid", "9RO1", ref err) + " " + err);
                w.WriteLine(JsonConvert.SerializeObject(svc.LoadGridColumns("POGrid", "", "9RO1")));
                w.WriteLine(JsonConvert.SerializeObject(svc.RecoverDefaultColumnsSetting("POGrid", "", "9RO1").Select(c => c.title)));
            }
        }
    }
}
