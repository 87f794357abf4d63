/*
 * Checks the handler's answers for bad routes and for a plain call: an unknown service or method
 * gives 404, a body that is not JSON gives 400, and a known method answers 200 with its return
 * value under result.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Web
{
    [Collection("web")]
    public class ApiHandlerTests
    {
        private readonly WebHostFixture _web;

        public ApiHandlerTests(WebHostFixture web) { _web = web; }

        [Fact]
        public void UnknownServiceOrMethodGivesErrorAnswer()
        {
            string answer;
            Assert.Equal(HttpStatusCode.NotFound, _web.Post("api/Adm/NoSuchAppService/Query", "{}", out answer));
            Assert.Contains("unknown service", (string)JObject.Parse(answer)["error"]);
            Assert.Equal(HttpStatusCode.NotFound, _web.Post("api/eShopAPI/ApiRequest/NoSuchMethod", "{}", out answer));
            Assert.Equal(HttpStatusCode.BadRequest, _web.Post("api/eShopAPI/ApiRequest/ToString", "not json", out answer));
        }

        [Fact]
        public void KnownMethodAnswersItsResult()
        {
            string answer;
            Assert.Equal(HttpStatusCode.OK, _web.Post("api/eShopAPI/ApiRequest/ToString", "{}", out answer));
            // ToString here is object's own, so the result is the service's full type name.
            Assert.Equal("EVMETOR.ESHOP5.Application.eShopAPI.ApiRequest", (string)JObject.Parse(answer)["result"]);
        }
    }
}
