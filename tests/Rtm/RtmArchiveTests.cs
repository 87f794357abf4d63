// The tourist-shopping archives (drivers, narrators, reception sheets, travel agencies, guide fees of a
// reception record) and the on-account customers: each is added, listed, changed, exported to an Excel file
// under ExportFiles and deleted through the program's handler; a second add of the same code is refused.
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Rtm
{
    /// <summary>
    /// WebHostFixture is not a class fixture here, so xunit supplies it from the "web" collection.
    /// The test classes of one collection run one after another, not in parallel, which matters
    /// because the theory deletes and writes shared database rows.
    /// </summary>
    [Collection("web")]
    public class RtmArchiveTests : IClassFixture<RtmSeed>
    {
        /// <summary>
        /// Host through which each call is posted to the program's api/Rtm routes.
        /// </summary>
        private readonly WebHostFixture _web;

        /// <summary>
        /// Listing RtmSeed as a class fixture makes xunit build it once, before the first test of
        /// the class; only the web host is kept.
        /// </summary>
        public RtmArchiveTests(WebHostFixture web, RtmSeed data)
        {
            _web = web;
        }

        /// <summary>
        /// Each row gives the service, the key column, the record as JSON, the field to change, its
        /// new value, and the expected refusal message of a second insert. An empty message skips
        /// the duplicate check for that service.
        /// </summary>
        [Theory]
        [InlineData("DriverAppService", "driver_no", "{driver_no:'R2D01',driver_name:'七七司机',company:'七七车队',sex:'0',branch_no:'R201',phone:'13500000077',memo:'首次'}",
            "phone", "13511111177", "已存在编号为【R2D01】的司机！")]
        [InlineData("NarratorAppService", "narrator_no", "{narrator_no:'R2N01',narrator_name:'七七讲解员',company:'七七景区',sex:'1',branch_no:'R201',phone:'13400000077',memo:'首次'}",
            "memo", "改过", "")]
        [InlineData("ReceptionSheetNoAppService", "reception_no", "{reception_no:'R2RC01',branch_no:'R201',memo:'七七接待'}",
            "memo", "改过", "")]
        [InlineData("GZCustomerAppService", "temp_cust_no", "{temp_cust_no:'R2G02',branch_no:'R201',cust_name:'七七挂账户',cust_man:'小李',cust_tel:'13300000077'}",
            "cust_tel", "13311111177", "编码【R2G02】已存在！")]
        [InlineData("RptTravelAgencyAppService", "agency_no", "{agency_no:'R2A1',agency_name:'七七旅行社',agency_cls_no:'R2AC',province_no:'R2',contact_person:'老赵',phone:'13200000077',address:'七七路',pay_way:'RMB'}",
            "contact_person", "老钱", "已存在编号为【R2A1】的旅行社！")]
        [InlineData("RptRecordSheetGuideAppService", "guide_no", "{record_no:'R2REC01',guide_no:'R2GD01',other_fee:15}",
            "other_fee", "20", "")]
        public void An_archive_entry_is_added_listed_changed_exported_and_deleted(string service, string key, string json, string field, string changed, string duplicate)
        {
            // Newtonsoft accepts the single-quoted strings and unquoted names of these records.
            // The parsed object is sent as it is, and later it is changed in place for Modify and
            // Delete.
            JObject entry = JObject.Parse(json);
            // The record's own code, e.g. R2D01 for the driver row, identifies it in every later
            // answer and in the export.
            string code = (string)entry[key];
            // Removes rows that earlier runs left under the R2 codes in all six archive tables,
            // whichever row runs, so the first insert is never refused. The on-account delete is
            // limited to R2G02, so the customer R2G01 read by the other test stays. The agency
            // class R2AC and the province R2 are recreated because the agency record names them.
            TestDb.Exec(@"DELETE FROM t_bd_travel_driver WHERE driver_no LIKE 'R2%'; DELETE FROM t_bd_travel_narrator WHERE narrator_no LIKE 'R2%';
                          DELETE FROM t_rm_travel_reception WHERE reception_no LIKE 'R2%'; DELETE FROM t_rm_gzcustomer_temp WHERE temp_cust_no = 'R2G02';
                          DELETE FROM t_bd_travel_agency WHERE agency_no LIKE 'R2%'; DELETE FROM t_rm_record_sheet_guide WHERE record_no LIKE 'R2%';
                          DELETE FROM t_bd_travel_agency_cls WHERE agency_cls_no = 'R2AC'; DELETE FROM t_bd_province_info WHERE province_no = 'R2';
                          INSERT INTO t_bd_travel_agency_cls (agency_cls_no, agency_cls_name) VALUES ('R2AC', N'七七地接社');
                          INSERT INTO t_bd_province_info (province_no, province_name) VALUES ('R2', N'七七省')");
            // Login fields the handler takes alongside "data"; With copies them into each request.
            var login = new JObject { ["operId"] = "1001", ["operName"] = "管理员", ["branchNo"] = "0000", ["branchName"] = "总部", ["error"] = "" };

            // A successful insert answers the stored record, whose key must equal the code sent.
            JObject added = Call(service, "Insert", With(login, "data", entry));
            Assert.Equal(code, (string)added["result"][key]);
            if (duplicate.Length > 0)
            {
                JObject again = Call(service, "Insert", With(login, "data", entry));
                // A refused insert answers a null result and puts its message into out.error,
                // which must match exactly.
                Assert.Equal(JTokenType.Null, again["result"].Type);
                Assert.Equal(duplicate, (string)again["out"]["error"]);
            }

            // Changes one field of the same object, so Modify sends the whole record with the new
            // value under the same key.
            entry[field] = changed;
            JObject modified = Call(service, "Modify", With(login, "data", entry));
            // When Modify answers null, out.error becomes the failure message.
            Assert.True(modified["result"].Type != JTokenType.Null, (string)modified["out"]["error"]);
            // SingleOrDefault throws when two listed rows share the code, so exactly one row is
            // expected.
            JToken listed = List(service).SingleOrDefault(r => (string)r[key] == code);
            Assert.NotNull(listed);
            // Numeric columns come back as numbers, so the text value is parsed and compared as a
            // decimal, e.g. "20" against other_fee 20. Text columns compare as strings.
            if (listed[field].Type == JTokenType.Float || listed[field].Type == JTokenType.Integer)
                Assert.Equal(decimal.Parse(changed), (decimal)listed[field]);
            else
                Assert.Equal(changed, (string)listed[field]);

            // Export arguments with a single column, the key titled 编码, and a report name built
            // from the service, e.g. RtmDriverAppService.
            var export = new JObject
            {
                ["exps"] = null, ["orderBy"] = null, ["asc"] = null, ["filePath"] = "", ["error"] = "",
                ["columns"] = new JArray(new JObject { ["field"] = key, ["title"] = "编码", ["orderIndex"] = 1 }),
                ["conditions"] = new JObject { ["reportName"] = "Rtm" + service }
            };
            JObject exported = Call(service, "Export", export);
            // Export answers true and puts the written file's path into out.filePath.
            Assert.True((bool)exported["result"], (string)exported["out"]["error"]);
            // RtmReportEntryTests.SiteFile turns that path into the file that ExcelHelper reads
            // here. The code is then looked up under the column title 编码.
            var sheet = EVMETOR.ESHOP5.Common.ExcelHelper.GetDataTable(RtmReportEntryTests.SiteFile((string)exported["out"]["filePath"]), true);
            Assert.Contains(code, sheet.Rows.Cast<System.Data.DataRow>().Select(r => System.Convert.ToString(r["编码"])));

            // Delete takes the same record, including the changed field.
            JObject deleted = Call(service, "Delete", With(login, "data", entry));
            Assert.True((bool)deleted["result"], (string)deleted["out"]["error"]);
            // Listing again without filters shows the row is gone.
            Assert.DoesNotContain(List(service), r => (string)r[key] == code);
        }

        [Fact]
        public void An_on_account_customer_opens_with_its_stored_fields()
        {
            // The theory's cleanup never touches R2G01 and this class never writes it, so it must
            // already be in the database. The query selects it by temp_cust_no through lstWhere.
            JObject answer = Call("GZCustomerAppService", "QueryEntity", new JObject { ["lstWhere"] = new JObject { ["temp_cust_no"] = "R2G01" } });
            JToken customer = answer["result"];
            Assert.Equal("R2G01", (string)customer["temp_cust_no"]);
            Assert.Equal("R201", (string)customer["branch_no"]);
            Assert.Equal("七七公司", (string)customer["cust_name"]);
            Assert.Equal("老王", (string)customer["cust_man"]);
            Assert.Equal("13700000077", (string)customer["cust_tel"]);
        }

        private static JObject With(JObject login, string name, JToken value)
        {
            // The deep clone keeps the shared login object free of the key added for one call.
            var args = (JObject)login.DeepClone();
            args[name] = value;
            return args;
        }

        private JArray List(string service)
        {
            // All filters, paging and ordering are null, so LoadData answers every row of the
            // archive as the array in result.
            return (JArray)Call(service, "LoadData", new JObject { ["whereExpressions"] = null, ["pageIndex"] = null, ["pageSize"] = null, ["orderBy"] = null, ["asc"] = null })["result"];
        }

        private JObject Call(string service, string method, JObject args)
        {
            string answer;
            // The route is api/Rtm/{service}/{method}; the body is the JSON text of args, and the
            // reply text comes back through answer.
            HttpStatusCode status = _web.Post("api/Rtm/" + service + "/" + method, args.ToString(), out answer);
            // Any status other than OK fails with the reply text.
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }
    }
}
