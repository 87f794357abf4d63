using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Rpt
{
    /// <summary>
    /// The grid layout job (GridCommonAppService, top-level namespace EVMETOR.ESHOP5.Application): a grid's default
    /// columns cut to the operator's rights by the grid's column control, a sheet picker completed by its spec, and an
    /// operator's own layout saved, applied and recovered to the defaults.
    /// </summary>
    [Collection("web")]
    public class GridLayoutTests : System.IDisposable
    {
        private readonly WebHostFixture _web;

        public GridLayoutTests(WebHostFixture web)
        {
            _web = web;
            TestDb.Exec(@"DELETE FROM t_sys_grid_column_setting WHERE flag IN ('POGrid', 'BaseSelectSheetNo') AND operId IN ('', '9RG1');
DELETE FROM t_sys_operator WHERE oper_id = '9RG1';
INSERT INTO t_sys_operator (oper_id, oper_name, branch_no, price_grant, stock_flag, sup_grant_flag, oper_status) VALUES ('9RG1', 'Rpt clerk', '9R01', '01000', '0', '0', '1');
INSERT INTO t_sys_grid_column_setting (operId, flag, field, title, width, orderIndex, hidden, sortable, isPrint) VALUES
('', 'POGrid', 'item_no', '货号', 100, 1, '0', '1', '1'), ('', 'POGrid', 'in_price', '进价', 80, 2, '0', '1', '1'),
('', 'POGrid', 'sub_amt', '金额', 80, 3, '0', '1', '1'), ('', 'POGrid', 'stock_qty', '库存', 80, 4, '0', '1', '1'),
('', 'POGrid', 'sale_price', '售价', 80, 5, '0', '1', '1'), ('', 'BaseSelectSheetNo', 'sheet_no', '单号', 120, 1, '0', '1', '1');");
        }

        [Fact]
        public void ColumnsFollowRightsSpecsAndTheOperatorsLayout()
        {
            // a clerk with the sale price right only: no purchase price, no amount at it, no stock
            Assert.Equal(new[] { "item_no", "sale_price" }, Fields(Call("LoadGridColumns", "{\"gridFlag\":\"POGrid\",\"sheetType\":\"\",\"operId\":\"9RG1\"}")));
            Assert.Equal(new[] { "item_no", "in_price", "sub_amt", "stock_qty", "sale_price" },
                Fields(Call("LoadGridColumns", "{\"gridFlag\":\"POGrid\",\"sheetType\":\"\",\"operId\":\"1001\"}")));
            // the purchase sheet picker gets the supplier and the remark
            Assert.Equal(new[] { "sheet_no", "supply_name", "memo" },
                Fields(Call("LoadGridColumns", "{\"gridFlag\":\"BaseSelectSheetNo\",\"sheetType\":\"PI\",\"operId\":\"1001\"}")));

            JArray mine = Call("LoadGridColumns", "{\"gridFlag\":\"POGrid\",\"sheetType\":\"\",\"operId\":\"9RG1\"}");
            mine[0]["title"] = "Code";
            mine[0]["width"] = 150;
            JObject saved = Post("SaveColumnSetting", "{\"dtos\":" + mine.ToString() + ",\"gridFlag\":\"POGrid\",\"operId\":\"9RG1\",\"err\":null}");
            Assert.True((bool)saved["result"], (string)saved["out"]["err"]);
            JToken code = Call("LoadGridColumns", "{\"gridFlag\":\"POGrid\",\"sheetType\":\"\",\"operId\":\"9RG1\"}")[0];
            Assert.Equal("Code", (string)code["title"]);
            Assert.Equal(150, (int)code["width"]);

            JArray recovered = Call("RecoverDefaultColumnsSetting", "{\"gridFlag\":\"POGrid\",\"sheetType\":\"\",\"operId\":\"9RG1\"}");
            Assert.Equal("货号", (string)recovered[0]["title"]);
            Assert.Equal(0L, System.Convert.ToInt64(TestDb.Scalar("SELECT COUNT(1) FROM t_sys_grid_column_setting WHERE flag = 'POGrid' AND operId = '9RG1'")));
        }

        /// <summary>A sheet screen's reference columns: all shown by default, the operator's own choice kept, and recovered.</summary>
        [Fact]
        public void ReferenceColumnsFollowTheOperatorsChoice()
        {
            TestDb.Exec(@"DELETE FROM t_sys_sheet_referinfolist WHERE refer_no LIKE '9R%'; DELETE FROM t_sys_sheet_referinfomenuset WHERE menu_id = '9RM';
DELETE FROM t_sys_sheet_referinfooperset WHERE menu_id = '9RM';
INSERT INTO t_sys_sheet_referinfolist (refer_no, refer_name, refer_type, field) VALUES ('9RF1', '库存', '1', 'stock_qty'), ('9RF2', '进价', '1', 'in_price');
INSERT INTO t_sys_sheet_referinfomenuset (menu_id, refer_no) VALUES ('9RM', '9RF1'), ('9RM', '9RF2');");
            JArray all = Call("LoadDefaultReferenceColumns", "{\"menu_id\":\"9RM\",\"CurrentOperId\":\"9RG1\"}");
            Assert.True(all.All(c => (bool)c["isShow"]));
            JObject saved = Post("SaveReferenceConfig", "{\"configs\":[" + all.First(c => (string)c["refer_no"] == "9RF1").ToString()
                + "],\"menu_id\":\"9RM\",\"CurrentOperId\":\"9RG1\",\"err\":null}");
            Assert.True((bool)saved["result"], (string)saved["out"]["err"]);
            JArray mine = Call("LoadDefaultReferenceColumns", "{\"menu_id\":\"9RM\",\"CurrentOperId\":\"9RG1\"}");
            Assert.Equal(new[] { "9RF1" }, mine.Where(c => (bool)c["isShow"]).Select(c => (string)c["refer_no"]).ToArray());
            Assert.True((bool)Post("RecoverDefaultReferenceSetting", "{\"menuId\":\"9RM\",\"CurrentOperId\":\"9RG1\",\"err\":null}")["result"]);
            Assert.True(Call("LoadDefaultReferenceColumns", "{\"menu_id\":\"9RM\",\"CurrentOperId\":\"9RG1\"}").All(c => (bool)c["isShow"]));
        }

        public void Dispose()
        {
            TestDb.Exec(@"DELETE FROM t_sys_grid_column_setting WHERE flag IN ('POGrid', 'BaseSelectSheetNo') AND operId IN ('', '9RG1');
DELETE FROM t_sys_operator WHERE oper_id = '9RG1'; DELETE FROM t_sys_sheet_referinfolist WHERE refer_no LIKE '9R%';
DELETE FROM t_sys_sheet_referinfomenuset WHERE menu_id = '9RM'; DELETE FROM t_sys_sheet_referinfooperset WHERE menu_id = '9RM';");
        }

        private static string[] Fields(JArray columns)
        {
            return columns.Select(c => (string)c["field"]).ToArray();
        }

        private JArray Call(string method, string json)
        {
            return (JArray)Post(method, json)["result"];
        }

        private JObject Post(string method, string json)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/Application/GridCommonAppService/" + method, json, out answer);
            Assert.True(status == HttpStatusCode.OK, method + ": " + answer);
            return JObject.Parse(answer);
        }
    }
}
