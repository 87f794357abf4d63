using System;
using System.Web;
using EVMETOR.ESHOP5.Application.Timingtask;
using Quartz;
using Quartz.Impl;

namespace EVMETOR.ESHOP5.Web
{
    /// <summary>
    /// The ASP.NET application: sets up what the app services need at start and schedules the timed jobs.
    /// </summary>
    public class Global : HttpApplication
    {
        private static IScheduler _scheduler;

        protected void Application_Start(object sender, EventArgs e)
        {
            System.IO.Directory.CreateDirectory(Server.MapPath("~/ExportFiles"));
            // The operators' QR codes: OperAppService maps "../../PhoneWeb/image/" from the path of its API call.
            System.IO.Directory.CreateDirectory(Server.MapPath("~/api/PhoneWeb/image"));
            _scheduler = new StdSchedulerFactory().GetScheduler().Result;
            ScheduleJobs(_scheduler);
            _scheduler.Start().Wait();
        }

        protected void Application_End(object sender, EventArgs e)
        {
            if (_scheduler != null) _scheduler.Shutdown().Wait();
        }

        /// <summary>
        /// The baby-stage coupons and the repurchase history run once a day at night; the WeChat lottery, which
        /// uploads at most five purchases a run, every minute.
        /// </summary>
        public static void ScheduleJobs(IScheduler scheduler)
        {
            Schedule<BabyMarktingJob>(scheduler, CronScheduleBuilder.DailyAtHourAndMinute(1, 0));
            Schedule<VipRepurchaseMarketingJob>(scheduler, CronScheduleBuilder.DailyAtHourAndMinute(2, 0));
            Schedule<LotteryDrawJob>(scheduler, SimpleScheduleBuilder.RepeatMinutelyForever(1));
        }

        private static void Schedule<TJob>(IScheduler scheduler, IScheduleBuilder schedule) where TJob : IJob
        {
            string name = typeof(TJob).Name;
            scheduler.ScheduleJob(JobBuilder.Create<TJob>().WithIdentity(name).Build(),
                TriggerBuilder.Create().WithIdentity(name).WithSchedule(schedule).StartNow().Build()).Wait();
        }
    }
}
