// The supplier ranking's Excel export through the program's handler, on RptData: the file under web/ExportFiles
// holds the ranked suppliers in the grid's order and the totals row.
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Rpt
{
    [Collection("web")]
    public class RptExportTests : IClassFixture<RptDataFixture>
    {
        private readonly WebHostFixture _web;

        public RptExportTests(WebHostFixture web) { _web = web; }

        [Fact]
        public void Supplier_ranking_export_writes_the_suppliers_and_the_total()
        {
            JArray rows;
            List<string[]> file = ExportedFile.ExportReport(_web, "Rpt", "RptSupplierSaleRankingTopAppService", JObject.Parse(RptReportTests.Conditions),
                ExportedFile.Columns("supcust_no", "供应商", "sale_amt", "销售金额"), out rows);
            Assert.Equal(new[] { "供应商", "销售金额" }, file[0]);
            Assert.Equal(rows.Select(r => (string)r["supcust_no"]), file.Skip(1).Take(rows.Count).Select(c => c[0]));
            Assert.Equal(rows.Count + 2, file.Count);
            Assert.Equal(60m, ExportedFile.Number(file.Last()[1]));
        }
    }
}
