using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Adm
{
    /// <summary>Calls a service method through the program's start and returns its answer (status 200 required).</summary>
    internal static class Api
    {
        public static JObject Call(WebHostFixture web, string path, object args, string operId = "1001", string branchNo = "0000")
        {
            string answer;
            HttpStatusCode status = web.Post("api/" + path, JObject.FromObject(args).ToString(), out answer, operId, branchNo);
            Assert.True(status == HttpStatusCode.OK, path + ": " + answer);
            return JObject.Parse(answer);
        }
    }
}
