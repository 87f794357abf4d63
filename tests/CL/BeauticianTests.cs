/*
 * Tests adding, editing, finding and removing technician types, technicians and service types
 * through the CL services. Each answer carries a State, 0 where success is expected, and a
 * Message. Before each test the constructor deletes every TB-prefixed row in the three tables, so
 * codes can be reused. The tests cover refusing a duplicate code, refusing to remove a type while
 * a technician uses it, keeping a technician's status through an edit, and failing when the code
 * to remove does not exist.
 */
using System.Linq;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.CL
{
    [Collection("web")]
    public class BeauticianTests : System.IDisposable
    {
        private readonly WebHostFixture _web;

        public BeauticianTests(WebHostFixture web)
        {
            _web = web;
            TestDb.Exec(@"DELETE FROM t_cl_beautician_info WHERE beautician_no LIKE 'TB%'; DELETE FROM t_cl_beautician_type WHERE type_no LIKE 'TB%';
                DELETE FROM t_cl_service_type WHERE type_no LIKE 'TB%';");
        }

        [Fact]
        public void TechnicianTypesAndTechniciansAreKeptAndAUsedTypeIsNotRemoved()
        {
            // The first add succeeds.
            Assert.Equal(0, (int)Api.Call(_web, "CL/BeauticianTypeAppService/Add", new { typeNo = "TB1", typeName = "高级技师", memo = "" })["result"]["State"]);
            // The same code again is expected to come back with State 2 and the duplicate-code
            // message.
            var dup = Api.Call(_web, "CL/BeauticianTypeAppService/Add", new { typeNo = "TB1", typeName = "别名", memo = "" })["result"];
            Assert.Equal(2, (int)dup["State"]);
            Assert.Equal("类型编码与已有数据重复，请重新输入。", (string)dup["Message"]);
            Assert.Equal(0, (int)Api.Call(_web, "CL/BeauticianTypeAppService/Update", new { typeNo = "TB1", typeName = "资深技师", memo = "m" })["result"]["State"]);
            // The search for "TB" is expected to find exactly the one type, with its updated name.
            var page = Api.Call(_web, "CL/BeauticianTypeAppService/Search", new { search = "TB", pager = new { PageIndex = 1, PageSize = 10 } })["result"]["Data"];
            Assert.Equal(1, (int)page["Total"]);
            Assert.Equal("资深技师", (string)page["Rows"][0]["type_name"]);

            var technician = new { beautician_no = "TB01", beautician_name = "小王", type_no = "TB1" };
            Assert.Equal(0, (int)Api.Call(_web, "CL/BeauticianInfoAppService/Add", new { beautician = technician })["result"]["State"]);
            Assert.Equal("小王", (string)Api.Call(_web, "CL/BeauticianInfoAppService/Find", new { beauticianNo = "TB01" })["result"]["Data"]["beautician_name"]);
            // The type can't be removed while TB01 belongs to it. Removing the technician first
            // lets the type removal succeed, so this order is required.
            var refused = Api.Call(_web, "CL/BeauticianTypeAppService/Remove", new { typeNo = "TB1" })["result"];
            Assert.Equal("该技师类型下存在技师信息，不允许删除。", (string)refused["Message"]);
            Assert.Equal(0, (int)Api.Call(_web, "CL/BeauticianInfoAppService/Remove", new { beauticianNo = "TB01" })["result"]["State"]);
            Assert.Equal(0, (int)Api.Call(_web, "CL/BeauticianTypeAppService/Remove", new { typeNo = "TB1" })["result"]["State"]);
        }

        [Fact]
        public void ServiceTypesAreAddedFoundAndRemoved()
        {
            Assert.Equal(0, (int)Api.Call(_web, "CL/ServiceTypeAppService/Add", new { typeNo = "TB9", typeName = "美甲", memo = "" })["result"]["State"]);
            Assert.Equal("美甲", (string)Api.Call(_web, "CL/ServiceTypeAppService/Find", new { typeNo = "TB9" })["result"]["Data"]["type_name"]);
            Assert.Equal(0, (int)Api.Call(_web, "CL/ServiceTypeAppService/Remove", new { typeNo = "TB9" })["result"]["State"]);
            // A Find with an empty code is expected to answer State 1.
            Assert.Equal(1, (int)Api.Call(_web, "CL/ServiceTypeAppService/Find", new { typeNo = "" })["result"]["State"]);
        }

        [Fact]
        public void AnEnabledTechnicianStaysEnabledAfterAnEdit()
        {
            // Inserts the type directly so the technician add below has a type to refer to.
            TestDb.Exec("INSERT INTO t_cl_beautician_type (type_no, type_name) VALUES ('TB2', N'技师')");
            Assert.Equal(0, (int)Api.Call(_web, "CL/BeauticianInfoAppService/Add", new { beautician = new { beautician_no = "TB02", beautician_name = "小李", type_no = "TB2", status = "0" } })["result"]["State"]);
            // Find returns the status as display text rather than the "0" code that was added.
            var shown = Api.Call(_web, "CL/BeauticianInfoAppService/Find", new { beauticianNo = "TB02" })["result"]["Data"];
            // Sends the found record back unchanged.
            Assert.Equal(0, (int)Api.Call(_web, "CL/BeauticianInfoAppService/Update", new { beautician = shown })["result"]["State"]);
            // After the round trip the technician must still show as enabled.
            Assert.Equal("启用", (string)Api.Call(_web, "CL/BeauticianInfoAppService/Find", new { beauticianNo = "TB02" })["result"]["Data"]["status"]);
        }

        [Theory]
        [InlineData("BeauticianInfoAppService", "beauticianNo")]
        [InlineData("BeauticianTypeAppService", "typeNo")]
        [InlineData("ServiceTypeAppService", "typeNo")]
        public void RemovingACodeThatIsGoneAnswersAFailure(string service, string argument)
        {
            // A JObject is used so the argument name can differ per service. TB99 is never
            // created, so Remove must answer a non-zero State.
            var answer = Api.Call(_web, "CL/" + service + "/Remove", new JObject { [argument] = "TB99" })["result"];
            Assert.NotEqual(0, (int)answer["State"]);
        }

        public void Dispose() { Api.Cleanup(); }
    }
}
