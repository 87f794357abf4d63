using System;
using System.IO;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Rpt
{
    [Collection("web")]
    public class ScratchAll
    {
        private readonly WebHostFixture _web;
        public ScratchAll(WebHostFixture web) { _web = web; }

        [Fact]
        public void RunAll()
        {
            RptData.Make();
            var asm = typeof(EVMETOR.ESHOP5.Application.ReferenceColumnDTO).Assembly;
            var types = asm.GetTypes().Where(t => t.Namespace == "EVMETOR.ESHOP5.Application.Rpt" && t.IsClass && !t.IsAbstract && t.IsPublic && t.Name.EndsWith("Service", StringComparison.OrdinalIgnoreCase) || (t.Namespace == "EVMETOR.ESHOP5.Application.Rpt" && t.Name.EndsWith("Appservice"))).OrderBy(t => t.Name).ToList();
            string cond = File.Exists("/tmp/rpt/cond.json") ? File.ReadAllText("/tmp/rpt/cond.json") : "{\"beginDate\":\"2024-01-01\",\"endDate\":\"2024-01-31\"}";
            string only = Environment.GetEnvironmentVariable("RPT_ONLY");
            using (var w = new StreamWriter("/tmp/rpt/scratch.txt"))
            {
                foreach (var t in types)
                {
                    if (!string.IsNullOrEmpty(only) && !only.Split(',').Contains(t.Name)) continue;
                    string answer;
                    bool phone = t.BaseType != null && (t.BaseType.Name.StartsWith("BasePhone") || t.BaseType.Name.StartsWith("BaseChart") || t.BaseType.Name.StartsWith("BaseCategoryChart"));
                    string args = phone
                        ? "{\"conditions\":" + cond + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}"
                        : "{\"beginPosition\":1,\"endPosition\":20,\"sort\":null,\"asc\":true,\"conditions\":" + cond + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\"}";
                    var st = _web.Post("api/Rpt/" + t.Name + "/Query", args, out answer);
                    w.WriteLine("== " + t.Name + " [" + (t.BaseType == null ? "" : t.BaseType.Name) + "] Query " + (int)st + " " + (answer.Length > 600 ? answer.Substring(0, 600) : answer));
                    if (!phone || t.BaseType.Name.StartsWith("BasePhone"))
                    {
                        string a2 = phone ? args : "{\"conditions\":" + cond + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\"}";
                        st = _web.Post("api/Rpt/" + t.Name + "/CreateReportSum", a2, out answer);
                        w.WriteLine("   Sum " + (int)st + " " + (answer.Length > 600 ? answer.Substring(0, 600) : answer));
                    }
                    w.Flush();
                }
            }
        }
    }
}
