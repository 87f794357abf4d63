/*
 * Posts JSON bodies to the program's API handler through the shared web host and checks the
 * answers: a property filter, a filter on an unknown property, a two-part key lookup, a filtered
 * spreadsheet export, and grouped reports paged through the mapping they first create. xUnit
 * builds the class anew for each test, so the constructor's rows exist for every test and Dispose
 * removes them after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.Rtm;
using EVMETOR.ESHOP5.Tests.Stm;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Web
{
    /// <summary>
    /// The handler's filters ({"property": value} for a List&lt;Expression&lt;Func&lt;T, bool&gt;&gt;&gt;) and grouped-report
    /// mappings (CreateMapping's answer handed back to Query): three drivers of two stores, two package types,
    /// StmData's stock ledger and RtmSeed's sales.
    /// </summary>
    [Collection("web")]
    public class ApiHandlerArgumentTests : IClassFixture<RtmSeed>, IDisposable
    {
        /// <summary>
        /// Tail of a request body: it opens with a comma and holds the closing brace, so it goes
        /// last, after the fields of an object that was opened with {.
        /// </summary>
        private const string Login = ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":\"\",\"time\":null}";
        private readonly WebHostFixture _web;

        public ApiHandlerArgumentTests(WebHostFixture web, RtmSeed sales)
        {
            _web = web;
            // Clears the H3 rows and the StmData rows first, so the inserts below start from none.
            Dispose();
            // H301 holds H3D1 and H3D3, and H302 holds H3D2; the filter and export tests count on
            // this split.
            TestDb.Exec("INSERT INTO t_bd_travel_driver (driver_no, driver_name, branch_no, sex) VALUES ('H3D1', 'one', 'H301', '0'), ('H3D2', 'two', 'H302', '1'), ('H3D3', 'three', 'H301', '0');"
                + "INSERT INTO t_bd_base_code (type_no, code_id, code_name) VALUES ('PK', 'H31', 'box'), ('PK', 'H32', 'bag')");
            StmData.Make();
        }

        public void Dispose()
        {
            TestDb.Exec("DELETE FROM t_bd_travel_driver WHERE driver_no LIKE 'H3%'; DELETE FROM t_bd_base_code WHERE code_id LIKE 'H3%'");
            StmData.Clear();
        }

        [Fact]
        public void A_list_filtered_by_a_property_has_only_the_matching_rows()
        {
            JObject answer = Call("Rtm/DriverAppService/LoadData", "{\"whereExpressions\":{\"branch_no\":\"H301\"},\"pageIndex\":1,\"pageSize\":10,\"orderBy\":null,\"asc\":true}");
            // Sequence equality checks order, so H3D1 must come back before H3D3.
            Assert.Equal(new[] { "H3D1", "H3D3" }, answer["result"].Select(r => (string)r["driver_no"]));
            Assert.Equal(2, (int)answer["out"]["totalCount"]);
        }

        [Fact]
        public void A_filter_on_an_unknown_property_is_a_bad_argument()
        {
            string answer;
            // An unknown property must give 400, and the answer must name that property.
            Assert.Equal(HttpStatusCode.BadRequest, _web.Post("api/Rtm/DriverAppService/LoadData", "{\"whereExpressions\":{\"nope\":1},\"pageIndex\":1,\"pageSize\":10,\"orderBy\":null,\"asc\":true}", out answer));
            Assert.Contains("nope", answer);
        }

        [Fact]
        public void QueryEntity_with_a_key_reads_that_record()
        {
            JObject answer = Call("Vip/PackageTypeAppService/QueryEntity", "{\"lstWhere\":{\"type_no\":\"PK\",\"code_id\":\"H32\"}}");
            Assert.Equal("bag", (string)answer["result"]["code_name"]);
        }

        [Fact]
        public void An_export_with_a_filter_writes_only_those_rows()
        {
            JObject answer = Call("Rtm/DriverAppService/Export", "{\"exps\":{\"driver_no\":\"H3D2\"},\"columns\":[{\"field\":\"driver_no\",\"title\":\"编号\",\"orderIndex\":1}],"
                + "\"conditions\":{\"reportName\":\"h3-drivers\"},\"orderBy\":null,\"asc\":true,\"filePath\":null,\"error\":null}");
            // Walks up from the test output folder to the one holding web/Web.config, because
            // filePath is relative to its web folder. TrimEnd('/') makes GetDirectoryName drop a
            // whole folder rather than only the trailing slash.
            string webDir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(webDir, "web", "Web.config"))) webDir = Path.GetDirectoryName(webDir.TrimEnd('/'));
            string file = Path.Combine(webDir, "web", (string)answer["out"]["filePath"]);
            try
            {
                ISheet sheet;
                using (var stream = File.OpenRead(file)) sheet = WorkbookFactory.Create(stream).GetSheetAt(0);
                // GetRow gives null for rows never written, hence the filter. Only the header
                // title and H3D2 may appear, which shows the export kept one driver and one
                // column.
                List<string> texts = Enumerable.Range(0, sheet.LastRowNum + 1).Select(sheet.GetRow).Where(r => r != null).SelectMany(r => r.Cells).Select(c => c.ToString()).ToList();
                Assert.Equal(new[] { "编号", "H3D2" }, texts);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>CreateMapping's rows and subtotals come back page by page from Query with that mapping.</summary>
        [Theory]
        [InlineData("Stm/RptStockInOutAppService", "{\"beginDate\":\"2019-04-08\",\"endDate\":\"2019-04-09\",\"branch_no\":\"9S\",\"item_clsno\":\"9S\"}", 3, "in_qty")]
        [InlineData("Rtm/RptSaleAnalysisBigClassGroupAppService", "{\"beginDate\":\"2011-03-01\",\"endDate\":\"2011-03-31\",\"branch_no\":\"R201\",\"branch_clsno\":\"\",\"item_no\":\"\",\"item_clsno\":\"\",\"item_brand\":\"\",\"supcust_no\":\"\"}", 1, "sum_amt")]
        public void A_grouped_report_pages_through_its_mapping(string service, string conditions, int pageSize, string field)
        {
            string args = "\"sort\":null,\"asc\":true,\"conditions\":" + conditions + Login;
            // The mapping has one property per report row; object values are the level-1 rows and
            // carry their own field values.
            var mapping = (JObject)Call(service + "/CreateMapping", "{" + args)["result"];
            var shown = new List<JToken>();
            // With 7 entries and pageSize 3, the pages are 1, 2 and 3, holding 3, 3 and 1 rows, as
            // the next assertion expects.
            for (int page = 1; (page - 1) * pageSize < mapping.Count; page++)
            {
                var rows = (JArray)Call(service + "/Query", "{\"mapping\":" + mapping.ToString() + ",\"pageIndex\":" + page + ",\"pageSize\":" + pageSize + "," + args)["result"];
                Assert.Equal(Math.Min(pageSize, mapping.Count - (page - 1) * pageSize), rows.Count);
                shown.AddRange(rows);
            }
            // Rows come back in mapping order, with level 1 exactly where the mapping holds an
            // object.
            Assert.Equal(mapping.Properties().Select(p => p.Value.Type == JTokenType.Object ? 1 : (int?)null), shown.Select(r => (int?)r["level"]));
            // The field summed over the mapping's level-1 entries must equal its sum over the
            // other rows shown.
            Assert.Equal(mapping.Properties().Where(p => p.Value.Type == JTokenType.Object).Sum(p => (decimal)p.Value[field]),
                shown.Where(r => (int?)r["level"] != 1).Sum(r => (decimal)r[field]));
        }

        private JObject Call(string path, string json)
        {
            return Api.Call(_web, path, JObject.Parse(json));
        }
    }
}
