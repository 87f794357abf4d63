// The wholesale rankings' Excel export through the program's handler, on WsmReportRows: the file under
// web/ExportFiles holds the customer's row with the margin the export works out (profit over sales before returns)
// and the totals row last.
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Wsm
{
    [Collection("web")]
    public class WsmExportTests : IClassFixture<WsmReportRows>
    {
        private readonly WebHostFixture _web;

        public WsmExportTests(WebHostFixture web, WsmReportRows rows) { _web = web; }

        [Theory]
        [InlineData("RptWholesaleRankingByAmtAppService", "sml_amt", 40)]
        [InlineData("RptWholesaleRankingByNumAppService", "sub_qty", 10)]
        public void Ranking_export_writes_the_customer_its_margin_and_the_total(string service, string counted, decimal total)
        {
            var conditions = new JObject { ["beginDate"] = WsmReportRows.Day, ["endDate"] = WsmReportRows.Day + " 23:59:59", ["supcust_no"] = "9WC1" };
            JArray rows;
            List<string[]> file = ExportedFile.ExportReport(_web, "Wsm", service, conditions,
                ExportedFile.Columns("supcust_no", "客户", "profit_per", "毛利率", counted, "数"), out rows);
            JToken row = Assert.Single(rows);
            Assert.Equal(3, file.Count);
            Assert.Equal("9WC1", file[1][0]);
            decimal margin = (decimal)row["avg_amt"] / (decimal)row["sub_amt"] * 100;
            Assert.Equal(margin.ToString("0.00") + "%", file[1][1]);
            Assert.Equal(total, ExportedFile.Number(file[2][2]));
        }
    }
}
