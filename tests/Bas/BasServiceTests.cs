/*
 * Checks the service-trade store data through the web host: services and their branches,
 * technician schedules, shift definitions, service goods and appointment settings. The constructor
 * runs before every test. It recreates branch T841 with technician TT41 and exactly one shift,
 * whose flow_id the schedule tests read back. Most tests save through one endpoint, then read back
 * through a second endpoint or straight from the tables. The appointment tests clear the setting
 * tables child first before inserting. Dispose runs Api.Cleanup after each test.
 */
using System;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Bas
{
    /// <summary>The service trade's store data: services, technician schedules, appointment settings.</summary>
    [Collection("web")]
    public class BasServiceTests : System.IDisposable
    {
        private readonly WebHostFixture _web;

        public BasServiceTests(WebHostFixture web)
        {
            _web = web;
            // The service and its branch links are removed because the test saves TSV1 as new.
            // TT41's schedule rows and T841's shifts are cleared so nothing from earlier runs
            // shows.
            TestDb.Exec(@"DELETE FROM t_bd_branch_info WHERE branch_no = 'T841';
                INSERT INTO t_bd_branch_info (branch_no, branch_name) VALUES ('T841', N'服务店');
                DELETE FROM t_bd_service_info WHERE service_id = 'TSV1'; DELETE FROM t_bd_service_branch WHERE service_id = 'TSV1';
                DELETE FROM t_bd_technician_info WHERE technician_no = 'TT41'; DELETE FROM t_bd_technician_cla WHERE technician_no = 'TT41';
                DELETE FROM t_bd_base_classes WHERE branch_no = 'T841';
                INSERT INTO t_bd_technician_info (technician_no, technician_name, branch_no, job) VALUES ('TT41', N'赵技师', 'T841', '1');
                INSERT INTO t_bd_base_classes (branch_no, class_name) VALUES ('T841', N'早班');");
        }

        [Fact]
        public void ServiceIsSavedForItsBranchesAndListed()
        {
            var service = new { service_id = "TSV1", service_name = "洗剪吹", service_status = "0", group_id = "" };
            // branches holds T841 and the add and delete lists are empty. The resulting link row
            // is read from the table below.
            var saved = Api.Call(_web, "Bas/ServiceInfoAppService/SaveServiceInfo", new
            {
                isAdd = true, curBranchNo = "0000", err = "", serviceinfo = service,
                branches = new[] { new { branch_no = "T841" } }, addBranches = new object[0], delBranches = new object[0]
            });
            Assert.True((bool)saved["result"], (string)saved["out"]["err"]);
            // One link row, for T841, is expected for TSV1.
            Assert.Equal("T841", TestDb.Scalar("SELECT branch_no FROM t_bd_service_branch WHERE service_id = 'TSV1'"));
            // Reads the saved service back by its id.
            var found = Api.Call(_web, "Bas/ServiceInfoAppService/FindServiceInfoById", new { serviceid = "TSV1" })["result"];
            Assert.Equal("洗剪吹", (string)found["service_name"]);
        }

        [Fact]
        public void TechnicianScheduleIsSavedAndShownForItsWeek()
        {
            // flow_id of the one shift made in the constructor; it is sent as class_id.
            decimal classId = Convert.ToDecimal(TestDb.Scalar("SELECT flow_id FROM t_bd_base_classes WHERE branch_no = 'T841'"));
            var day = new DateTime(2026, 3, 2);
            // One shift for TT41 on that day.
            var schedule = new { technician_no = "TT41", cla_date = day, class_id = classId };
            var saved = Api.Call(_web, "Bas/ScheduleManageAppService/SaveScheduleManage", new { schedule, err = "" });
            Assert.True((bool)saved["result"], (string)saved["out"]["err"]);
            // Loading the same day that was scheduled gives TT41's row with the shift's name.
            var week = (JArray)Api.Call(_web, "Bas/ScheduleManageAppService/LoadTechnicianClass", new { branchNo = "T841", cla_date = day, err = "" })["result"];
            var row = week.Single(r => (string)r["technician_no"] == "TT41");
            Assert.Equal("早班", (string)row["class_name"]);
        }

        [Fact]
        public void TechnicianScheduledInAnotherWeekStillShowsWithBlankShifts()
        {
            decimal classId = Convert.ToDecimal(TestDb.Scalar("SELECT flow_id FROM t_bd_base_classes WHERE branch_no = 'T841'"));
            var schedule = new { technician_no = "TT41", cla_date = new DateTime(2026, 3, 2), class_id = classId };
            Assert.True((bool)Api.Call(_web, "Bas/ScheduleManageAppService/SaveScheduleManage", new { schedule, err = "" })["result"]);
            // The day loaded is 14 days after the scheduled one, in another week. TT41 still gets
            // a row, with class_name empty rather than missing.
            var week = (JArray)Api.Call(_web, "Bas/ScheduleManageAppService/LoadTechnicianClass", new { branchNo = "T841", cla_date = new DateTime(2026, 3, 16), err = "" })["result"];
            Assert.Equal("", (string)week.Single(r => (string)r["technician_no"] == "TT41")["class_name"]);
        }
    

        [Fact]
        public void ShiftsAreDefinedPerBranch()
        {
            // A shift with no time ranges; all three time lists are empty.
            var shift = new { branch_no = "T841", class_name = "晚班", class_del = "0" };
            var saved = Api.Call(_web, "Bas/ScheduleDefineAppService/SaveScheduleInfo", new
            {
                isAdd = true, curBranchNo = "T841", err = "", classinfo = shift,
                times = new object[0], addTimes = new object[0], delTimes = new object[0]
            });
            Assert.True((bool)saved["result"], (string)saved["out"]["err"]);
            var shifts = (JArray)Api.Call(_web, "Bas/ScheduleDefineAppService/FindScheduleByBranchNo", new { branchNo = "T841" })["result"];
            // T841 now has the constructor's shift and the new one. Ordering descending on whether
            // the name is 早班 puts that shift first (true sorts above false), so the check does not
            // depend on the order returned.
            Assert.Equal(new[] { "早班", "晚班" }, shifts.Select(x => (string)x["class_name"]).OrderByDescending(x => x == "早班").ToArray());
        }

        [Fact]
        public void ServiceItemsAreKeptWithTheirGoodsName()
        {
            // The goods row must exist because the list shows item_name, which the insert below
            // does not send.
            TestDb.Exec(@"DELETE FROM t_bd_service_item WHERE item_no = 'TSI1'; DELETE FROM t_bd_item_info WHERE item_no = 'TSI1';
                INSERT INTO t_bd_item_info (item_no, item_name) VALUES ('TSI1', N'洗发水');");
            var saved = Api.Call(_web, "Bas/ServiceItemAppService/Insert", new { data = new { item_no = "TSI1", item_unit = "ml" }, operId = "1001", operName = "admin", branchNo = "0000", branchName = "", error = "" });
            Assert.Equal("TSI1", (string)saved["result"]["item_no"]);
            // query TSI is expected to reach TSI1.
            var list = (JArray)Api.Call(_web, "Bas/ServiceItemAppService/LoadData", new { query = "TSI", pageIndex = (int?)null, pageSize = (int?)null, orderBy = (object)null, asc = (bool?)null, totalCount = 0 })["result"];
            Assert.Equal("洗发水", (string)list.Single(x => (string)x["item_no"] == "TSI1")["item_name"]);
            // BatchDelById removes the saved service item by its item_no.
            Assert.True((bool)Api.Call(_web, "Bas/ServiceItemAppService/BatchDelById", new { ids = new[] { "TSI1" } })["result"]);
        }
    

        [Fact]
        public void AppointmentSettingOfABranchIsSavedWithItsTimesAndServices()
        {
            // The child tables are deleted before t_bd_appointment_set because their rows are
            // found through its flow_id. T841 is also set to trade_type 0.
            TestDb.Exec(@"UPDATE t_bd_branch_info SET trade_type = '0' WHERE branch_no = 'T841';
                DELETE FROM t_bd_appointment_service WHERE flow_id IN (SELECT flow_id FROM t_bd_appointment_set WHERE branch_no = 'T841');
                DELETE FROM t_bd_appointment_week WHERE time_no IN (SELECT time_no FROM t_bd_appointment_time WHERE flow_id IN (SELECT flow_id FROM t_bd_appointment_set WHERE branch_no = 'T841'));
                DELETE FROM t_bd_appointment_time WHERE flow_id IN (SELECT flow_id FROM t_bd_appointment_set WHERE branch_no = 'T841');
                DELETE FROM t_bd_appointment_set WHERE branch_no = 'T841';");
            // One slot from 09:00 to 12:00 on week_no 1. The ids go as 0 because the set has no
            // flow_id yet.
            var times = new[] { new { time_no = 0m, begin_time = "09:00", end_time = "12:00", week_no = 1m, week_val = "1" } };
            var services = new[] { new { flow_no = 0m, flow_id = 0m, service_id = "S1" } };
            var set = new { flow_id = 0m, app_qty = 2, app_interval = 30, app_arrive = 10, auto_confirm = "1", branch_no = "T841" };
            // The set, its time slots and its services are saved in one Insert call.
            var saved = Api.Call(_web, "Bas/SubscribeSettingAppService/Insert", new { curBranchNo = "T841", err = "", set, times, services, addServcies = new object[0], delServices = new object[0] });
            Assert.True((bool)saved["result"], (string)saved["out"]["err"]);
            var branches = (JArray)Api.Call(_web, "Bas/SubscribeSettingAppService/LoadData", new { query = "T841", pageIndex = (int?)null, pageSize = (int?)null, orderBy = (object)null, asc = (bool?)null, total = 0 })["result"];
            // has_set reads 1 once the branch has a setting. Single expects the query T841 to
            // match one branch only.
            Assert.Equal("1", (string)branches.Single()["has_set"]);
            // The slot is read straight from the tables through the set's flow_id.
            Assert.Equal("09:00", TestDb.Scalar("SELECT t.begin_time FROM t_bd_appointment_time t JOIN t_bd_appointment_set s ON s.flow_id = t.flow_id WHERE s.branch_no = 'T841'"));
        }

        [Fact]
        public void AppointmentSettingIsCopiedToAnotherBranchWithEachSlotsWeekday()
        {
            // T842 gets trade_type 0 like T841. The settings of both branches are cleared, so the
            // copy starts from none.
            TestDb.Exec(@"DELETE FROM t_bd_branch_info WHERE branch_no = 'T842';
                INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type) VALUES ('T842', N'服务二店', '0');
                DELETE FROM t_bd_appointment_service WHERE flow_id IN (SELECT flow_id FROM t_bd_appointment_set WHERE branch_no IN ('T841', 'T842'));
                DELETE FROM t_bd_appointment_week WHERE time_no IN (SELECT time_no FROM t_bd_appointment_time WHERE flow_id IN (SELECT flow_id FROM t_bd_appointment_set WHERE branch_no IN ('T841', 'T842')));
                DELETE FROM t_bd_appointment_time WHERE flow_id IN (SELECT flow_id FROM t_bd_appointment_set WHERE branch_no IN ('T841', 'T842'));
                DELETE FROM t_bd_appointment_set WHERE branch_no IN ('T841', 'T842');");
            // Two slots, on week_no 1 and 3, so the copy must keep each slot's own weekday.
            var times = new[] { new { time_no = 0m, begin_time = "09:00", end_time = "12:00", week_no = 1m, week_val = "1" }, new { time_no = 0m, begin_time = "13:00", end_time = "18:00", week_no = 3m, week_val = "3" } };
            var set = new { flow_id = 0m, app_qty = 2, app_interval = 30, app_arrive = 10, auto_confirm = "1", branch_no = "T841" };
            Assert.True((bool)Api.Call(_web, "Bas/SubscribeSettingAppService/Insert", new { curBranchNo = "T841", err = "", set, times, services = new[] { new { flow_no = 0m, flow_id = 0m, service_id = "S1" } }, addServcies = new object[0], delServices = new object[0] })["result"]);
            // BatchCopy copies T841's setting to each branch listed.
            var copied = Api.Call(_web, "Bas/SubscribeSettingAppService/BatchCopy", new { refBranchNo = "T841", branches = new[] { new { branch_no = "T842" } }, err = "" });
            Assert.True((bool)copied["result"], (string)copied["out"]["err"]);
            // Matching begin_time 13:00 picks the second slot at T842, whose week_no must be 3,
            // not the first slot's 1.
            Assert.Equal(3m, (decimal)TestDb.Scalar(@"SELECT w.week_no FROM t_bd_appointment_week w JOIN t_bd_appointment_time t ON t.time_no = w.time_no
                JOIN t_bd_appointment_set s ON s.flow_id = t.flow_id WHERE s.branch_no = 'T842' AND t.begin_time = '13:00'"));
        }

        /// <summary>
        /// Runs after every test of this class.
        /// </summary>
        public void Dispose() { Api.Cleanup(); }
    }
}
