// The three timed jobs, each run as the program's start schedules it (Global.ScheduleJobs) and fired
// through that scheduler. Needs the SQL Server stand-in and, for the lottery, the micro-store stand-in
// (bash stubs/run-servers.sh start). Rows are made under keys of the tests' own and removed afterwards.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using EVMETOR.ESHOP5.Web;
using Newtonsoft.Json.Linq;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Timingtask
{
    public class ScheduledJobsTests
    {
        /// <summary>
        /// The micro-store's base address. The lottery tests write it into the wsd_url setting and
        /// also read its stub endpoints directly.
        /// </summary>
        private const string StoreUrl = "http://127.0.0.1:18092/";

        /// <summary>
        /// Schedules the jobs as the start does, holds back their own triggers, fires <paramref name="jobName"/>
        /// once through the scheduler and waits for it to finish.
        /// </summary>
        private static void RunScheduledJob(string jobName)
        {
            // A fresh instance name on each call means the factory builds a scheduler of its own,
            // rather than handing back one it already holds under that name.
            var properties = new NameValueCollection { ["quartz.scheduler.instanceName"] = "test-" + Guid.NewGuid().ToString("N") };
            IScheduler scheduler = new StdSchedulerFactory(properties).GetScheduler().Result;
            try
            {
                // Lets the program register its jobs and triggers on this scheduler, just as it
                // does at start, so the job under test runs with its real setup.
                Global.ScheduleJobs(scheduler);
                // Every registered trigger is paused before Start. Otherwise a trigger that is due
                // could run a job alongside, or instead of, the manual run. The one-off trigger
                // that TriggerJob creates later is not covered by these pauses.
                foreach (TriggerKey key in scheduler.GetTriggerKeys(GroupMatcher<TriggerKey>.AnyGroup()).Result)
                    scheduler.PauseTrigger(key).Wait();
                // The listener is added before Start and matched only to this job's key. Its event
                // is therefore the completion of this job and no other.
                var done = new JobDone(jobName);
                scheduler.ListenerManager.AddJobListener(done, KeyMatcher<JobKey>.KeyEquals(new JobKey(jobName)));
                scheduler.Start().Wait();
                scheduler.TriggerJob(new JobKey(jobName)).Wait();
                // Waits at most 60 seconds for JobWasExecuted. A timeout fails the test with the
                // job's name.
                Assert.True(done.Finished.Wait(TimeSpan.FromSeconds(60)), jobName + " did not run");
                // The listener receives a null error when the job finished without throwing a
                // JobExecutionException.
                Assert.Null(done.Error);
            }
            finally
            {
                // Shutdown(true) waits for running jobs to complete. This way neither the next run
                // nor the test's cleanup overlaps a job still writing.
                scheduler.Shutdown(true).Wait();
            }
        }

        /// <summary>
        /// Captures the outcome of one job execution and signals it across threads to the test
        /// thread waiting in RunScheduledJob.
        /// </summary>
        private sealed class JobDone : IJobListener
        {
            public readonly ManualResetEventSlim Finished = new ManualResetEventSlim();
            public JobExecutionException Error;

            /// <summary>
            /// The listener manager keys listeners by name, so the name is derived from the job to
            /// keep it distinct.
            /// </summary>
            public JobDone(string name) { Name = name + "-done"; }
            public string Name { get; }
            public Task JobToBeExecuted(IJobExecutionContext context, CancellationToken token = default(CancellationToken)) { return Task.CompletedTask; }
            public Task JobExecutionVetoed(IJobExecutionContext context, CancellationToken token = default(CancellationToken)) { return Task.CompletedTask; }
            public Task JobWasExecuted(IJobExecutionContext context, JobExecutionException error, CancellationToken token = default(CancellationToken))
            {
                // Error is stored before Set, so the waiting thread sees it as soon as Wait
                // returns.
                Error = error;
                Finished.Set();
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Replaces a system variable. A null value leaves the row absent. The entry cached under
        /// the same id is then dropped, so a cached copy does not outlive the row.
        /// </summary>
        private static void Setting(string id, string value)
        {
            TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = @id", "@id", id);
            if (value != null)
                TestDb.Exec("INSERT INTO t_sys_system (sys_var_id, sys_var_name, sys_var_value) VALUES (@id, @id, @v)", "@id", id, "@v", value);
            HttpRuntime.Cache.Remove(id);
        }

        /// <summary>
        /// Deletes the issued certificates and plan rows first and the member rows last. It covers
        /// only the TJBS keys this test creates, and runs both before and after the test.
        /// </summary>
        private static void CleanBaby()
        {
            TestDb.Exec("DELETE FROM t_rm_gift_certificate WHERE cert_code = 'TJBS01'");
            TestDb.Exec("DELETE FROM t_vip_bs_plan_cert WHERE plan_no = 'TJBS0001'");
            TestDb.Exec("DELETE FROM t_vip_bs_plan_time WHERE plan_no = 'TJBS0001'");
            TestDb.Exec("DELETE FROM t_vip_bs_plan_master WHERE plan_no = 'TJBS0001'");
            TestDb.Exec("DELETE FROM t_rm_giftcert_baseinfo WHERE cert_code = 'TJBS01'");
            TestDb.Exec("DELETE FROM t_rm_vip_info_spec_mombaby WHERE card_id LIKE 'TJBS%'");
            TestDb.Exec("DELETE FROM t_rm_vip_info WHERE card_id LIKE 'TJBS%'");
        }

        [Fact]
        public void Baby_marketing_gives_the_plan_coupons_to_members_whose_baby_reaches_the_band_today_once()
        {
            // Cleaning first removes leftovers of an earlier run that stopped before its finally
            // block.
            CleanBaby();
            try
            {
                DateTime today = DateTime.Today;
                // The certificate type is valid from yesterday to 30 days ahead. Its end date is
                // the one expected on every issued certificate.
                TestDb.Exec("INSERT INTO t_rm_giftcert_baseinfo (cert_code, cert_amt, cert_type, validity_type, send_status, begin_date, end_date) VALUES ('TJBS01', 20, '0', '1', '0', @b, @e)",
                    "@b", today.AddDays(-1), "@e", today.AddDays(30));
                // The plan is approved, runs from yesterday to tomorrow and targets vip_type 'TJ'.
                TestDb.Exec("INSERT INTO t_vip_bs_plan_master (plan_no, plan_name, approve_flag, begin_date, end_date, cal_type, vip_type, confirm_date, oper_date) VALUES ('TJBS0001', 'baby', '1', @b, @e, 0, 'TJ', @now, @now)",
                    "@b", today.AddDays(-1), "@e", today.AddDays(1), "@now", DateTime.Now);
                TestDb.Exec("INSERT INTO t_vip_bs_plan_time (time_guid, plan_no, birth_days) VALUES ('TJBS-T30', 'TJBS0001', 30)");
                // One band, for babies 30 days old, with pre_day 0 and send_num 2. Each matching
                // member should therefore get two certificates of type TJBS01.
                TestDb.Exec("INSERT INTO t_vip_bs_plan_cert (plan_no, time_guid, cert_code, pre_day, send_num) VALUES ('TJBS0001', 'TJBS-T30', 'TJBS01', 0, 2)");
                // Only TJBS0001 (type TJ, baby born 30 days ago) fits. TJBS0002's baby is 31 days
                // old, and TJBS0003 is of type TX.
                foreach (var member in new[] { Tuple.Create("TJBS0001", "TJ", 30), Tuple.Create("TJBS0002", "TJ", 31), Tuple.Create("TJBS0003", "TX", 30) })
                {
                    TestDb.Exec("INSERT INTO t_rm_vip_info (card_id, card_type, card_status, vip_name) VALUES (@c, @t, '0', @c)", "@c", member.Item1, "@t", member.Item2);
                    TestDb.Exec("INSERT INTO t_rm_vip_info_spec_mombaby (card_id, birth_flag, baby_birthday) VALUES (@c, '1', @d)", "@c", member.Item1, "@d", today.AddDays(-member.Item3));
                }

                // The job runs twice. Finding exactly two certificates afterwards shows that the
                // second run gave nothing new to a member already served today.
                RunScheduledJob("BabyMarktingJob");
                RunScheduledJob("BabyMarktingJob");

                var certs = TestDb.Table("SELECT giftcert_no, card_id, plan_no, gift_money, gift_type, status, end_date FROM t_rm_gift_certificate WHERE cert_code = 'TJBS01' ORDER BY giftcert_no");
                // The numbers are the certificate code followed by a six-digit sequence. For
                // example, TJBS01 plus 000001 gives TJBS01000001.
                Assert.Equal(new[] { "TJBS01000001", "TJBS01000002" }, certs.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["giftcert_no"]).ToArray());
                foreach (System.Data.DataRow row in certs.Rows)
                {
                    Assert.Equal("TJBS0001", row["card_id"]);
                    Assert.Equal("TJBS0001", row["plan_no"]);
                    Assert.Equal(20m, Convert.ToDecimal(row["gift_money"]));
                    Assert.Equal("0", row["gift_type"]);
                    Assert.Equal("1", row["status"]);
                    // The end date is taken from the certificate type's end_date, not from the
                    // plan.
                    Assert.Equal(today.AddDays(30), Convert.ToDateTime(row["end_date"]));
                }
            }
            finally
            {
                CleanBaby();
            }
        }

        [Fact]
        public void Repurchase_history_is_not_processed_without_its_value_added_function()
        {
            try
            {
                // With no vafunc_19 row, the job must leave vip_proc_his_data untouched at '1', as
                // checked below.
                Setting("vafunc_19", null);
                Setting("vip_proc_his_data", "1");

                RunScheduledJob("VipRepurchaseMarketingJob");

                Assert.Equal("1", TestDb.Scalar("SELECT sys_var_value FROM t_sys_system WHERE sys_var_id = 'vip_proc_his_data'"));
            }
            finally
            {
                Setting("vip_proc_his_data", null);
            }
        }

        /// <summary>
        /// Removes only the TESTSHOP draw and the TJLD members and purchases these lottery tests
        /// create.
        /// </summary>
        private static void CleanLottery()
        {
            TestDb.Exec("DELETE FROM t_wx_lottery_draw_info WHERE shopid = 'TESTSHOP'");
            TestDb.Exec("DELETE FROM t_wx_lottery_draw_info_temp WHERE card_id LIKE 'TJLD%'");
            TestDb.Exec("DELETE FROM t_rm_vip_info WHERE card_id LIKE 'TJLD%'");
        }

        [Fact]
        public void Lottery_uploads_the_draws_each_purchase_earns_and_drops_purchases_below_the_lowest_tier()
        {
            CleanLottery();
            // An open id unique to this run, so uploads the store recorded in other runs are
            // filtered out of the check.
            string openId = "tj-open-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                // Points the job at the store stub for shop TESTSHOP and clears the other two
                // settings so they cannot alter the run.
                Setting("timely_wx_lottery", null);
                Setting("wsd_url", StoreUrl);
                Setting("member_code_test", null);
                Setting("wx_shopid", "TESTSHOP");
                // Primes the store stub with shop TESTSHOP and draw id 7701, the same id as the
                // draw row inserted below.
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                    client.UploadString(StoreUrl + "stub/awardorderinfo", "PUT", "{\"shopid\":\"TESTSHOP\",\"id\":7701}");
                DateTime now = DateTime.Now;
                // Two tiers are set: 50 spent earns award 11 once, and 100 spent earns award 12
                // three times. Tiers three to six are zero.
                TestDb.Exec("INSERT INTO t_wx_lottery_draw_info (id, shopid, award_name, typeflag, onlineoroffline, useflag, starttime, endtime, award_id, fullmoney, num, award_id2, fullmoney2, num2, num3, num4, num5, num6)"
                    + " VALUES (7701, 'TESTSHOP', 'draw', 1, 1, '1', @b, @e, 11, 50, 1, 12, 100, 3, 0, 0, 0, 0)", "@b", now.AddDays(-1), "@e", now.AddDays(1));
                TestDb.Exec("INSERT INTO t_rm_vip_info (card_id, card_status, openid) VALUES ('TJLD0001', '0', @o)", "@o", openId);
                // Two purchases: 150 reaches the 100 tier, so it should yield award 12 with num 3;
                // 40 is below the lowest tier of 50.
                TestDb.Exec("INSERT INTO t_wx_lottery_draw_info_temp (flow_no, card_id, oper_date, sale_amount) VALUES ('TJLDF1', 'TJLD0001', @d, 150)", "@d", now.AddMinutes(-5));
                TestDb.Exec("INSERT INTO t_wx_lottery_draw_info_temp (flow_no, card_id, oper_date, sale_amount) VALUES ('TJLDF2', 'TJLD0001', @d, 40)", "@d", now.AddMinutes(-4));

                RunScheduledJob("LotteryDrawJob");

                // Both purchases are gone afterwards. The uploaded one and the one below every
                // tier are removed alike.
                Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_wx_lottery_draw_info_temp WHERE card_id = 'TJLD0001'")));
                string state;
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                    state = client.DownloadString(StoreUrl + "stub/state");
                var uploads = JObject.Parse(state)["awardNums"].Where(a => (string)a["openid"] == openId).ToList();
                Assert.NotEmpty(uploads);
                // Every upload for this open id is award 12 with num 3. None is for award 11, and
                // none comes from the 40 purchase.
                Assert.All(uploads, a =>
                {
                    Assert.Equal("TESTSHOP", (string)a["shopid"]);
                    Assert.Equal(7701, (long)a["id"]);
                    Assert.Equal(12, (long)a["awardId"]);
                    Assert.Equal(3, (int)a["num"]);
                });
            }
            finally
            {
                CleanLottery();
                // Only the two settings given values here are cleared. The others were already
                // left absent at the start.
                foreach (string id in new[] { "wsd_url", "wx_shopid" })
                    Setting(id, null);
            }
        }

        [Fact]
        public void Lottery_reaches_newer_purchases_past_older_ones_it_cannot_upload()
        {
            CleanLottery();
            string openId = "tj-open-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                Setting("timely_wx_lottery", null);
                Setting("wsd_url", StoreUrl);
                Setting("member_code_test", null);
                Setting("wx_shopid", "TESTSHOP");
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                    client.UploadString(StoreUrl + "stub/awardorderinfo", "PUT", "{\"shopid\":\"TESTSHOP\",\"id\":7702}");
                DateTime now = DateTime.Now;
                // Only one tier is set here: 60 spent passes the 50 threshold and earns award 11
                // once.
                TestDb.Exec("INSERT INTO t_wx_lottery_draw_info (id, shopid, award_name, typeflag, onlineoroffline, useflag, starttime, endtime, award_id, fullmoney, num, award_id2, fullmoney2, num2, num3, num4, num5, num6)"
                    + " VALUES (7702, 'TESTSHOP', 'draw', 1, 1, '1', @b, @e, 11, 50, 1, 0, 0, 0, 0, 0, 0, 0)", "@b", now.AddDays(-1), "@e", now.AddDays(1));
                // five older purchases of a member the micro-store does not know (no messenger id), then one of a member it knows
                TestDb.Exec("INSERT INTO t_rm_vip_info (card_id, card_status, openid) VALUES ('TJLD0002', '0', NULL), ('TJLD0003', '0', @o)", "@o", openId);
                // The five purchases, at 9 down to 5 minutes ago, are all older than TJLDF3, made
                // one minute ago.
                for (int i = 1; i <= 5; i++)
                    TestDb.Exec("INSERT INTO t_wx_lottery_draw_info_temp (flow_no, card_id, oper_date, sale_amount) VALUES (@f, 'TJLD0002', @d, 60)", "@f", "TJLDN" + i, "@d", now.AddMinutes(-10 + i));
                TestDb.Exec("INSERT INTO t_wx_lottery_draw_info_temp (flow_no, card_id, oper_date, sale_amount) VALUES ('TJLDF3', 'TJLD0003', @d, 60)", "@d", now.AddMinutes(-1));

                RunScheduledJob("LotteryDrawJob");

                // The newer purchase is uploaded and removed even though the five older ones stay
                // in the table unsent.
                Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_wx_lottery_draw_info_temp WHERE card_id = 'TJLD0003'")));
                Assert.Equal(5, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_wx_lottery_draw_info_temp WHERE card_id = 'TJLD0002'")));
                string state;
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                    state = client.DownloadString(StoreUrl + "stub/state");
                // The upload for this run's open id carries draw 7702 and award 11, the only tier
                // configured.
                Assert.Contains(JObject.Parse(state)["awardNums"], a => (string)a["openid"] == openId && (long)a["id"] == 7702 && (long)a["awardId"] == 11);
            }
            finally
            {
                CleanLottery();
                foreach (string id in new[] { "wsd_url", "wx_shopid" })
                    Setting(id, null);
            }
        }
    }
}
