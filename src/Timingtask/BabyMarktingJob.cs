/*
 * Quartz job that issues birthday-based gift certificates to VIP members, and never runs
 * concurrently with itself. It loads the currently valid plans, then the times belonging to those
 * plans, then the certificates belonging to those times; if any stage is empty the run ends and
 * nothing is written. For each plan, time and certificate it picks members according to the plan's
 * cal_type and turns them into certificate records. All records are collected in memory and
 * inserted only at the end, each with a number from a stored procedure.
 */
using System;
using Quartz;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Common;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Timingtask
{
    [DisallowConcurrentExecution]
    public partial class BabyMarktingJob : IJob
    {
        /// <summary>
        /// A single repository is shared by every query and save during a run, and is created fresh
        /// with each job instance.
        /// </summary>
        EvmetorRepository repository = new EvmetorRepository();

        /// <summary>
        /// Quartz entry point; the exception is logged at debug level and rethrown so the scheduler
        /// also sees the failure.
        /// </summary>
        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            try
            {
                ExecuteBabyMarktingSentGift();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.ToString());
                throw;
            }
        }

        private void ExecuteBabyMarktingSentGift()
        {
            var validPlans = GetValidBabyMarktingPlans();
            if (validPlans.Count == 0)
            {
                return;
            }
            var planNos = validPlans.Select(u => u.plan_no).ToList();
            var times = GetTimeOfPlans(planNos);
            if (times.Count == 0)
            {
                return;
            }
            var timeGuids = times.Select(u => u.time_guid).ToList();
            var certs = GetCertOfTimes(timeGuids);
            if (certs.Count == 0)
            {
                return;
            }

            List<t_rm_gift_certificate> giftCerts = new List<t_rm_gift_certificate>();
            foreach (var plan in validPlans)
            {
                // Times are matched to their plan by plan_no, so a time whose plan_no is not among
                // the valid plans is never used.
                var thisTimes = times.Where(u => u.plan_no == plan.plan_no).ToList();
                foreach (var time in thisTimes)
                {
                    // 计算日期，生日区间
                    // 范围设置为空，则无赠券
                    if (plan.cal_type == cal_type.birthRange && string.IsNullOrEmpty(time.birth_range))
                    {
                        continue;
                    }
                    var certsOfTime = certs.Where(u => u.time_guid == time.time_guid);
                    // 礼券
                    foreach (var cert in certsOfTime)
                    {
                        // Only the counters that the plan's cal_type needs are set, and the rest
                        // stay 0; every member query gets planNos, the numbers of all valid plans,
                        // not only the current one.
                        int curbeforeDays = 0, birthBeforeDays = 0, lastyearafterDays = 0;
                        List<t_rm_vip_info> vipInfos;
                        // 当前生日
                        if (plan.cal_type == cal_type.birthdate)
                        {
                            birthBeforeDays = time.birth_days;
                            vipInfos = GetVipInfos(plan.vip_type, birthBeforeDays, planNos);
                        }
                        else if (plan.cal_type == cal_type.birthRange) // 生日区间
                        {
                            // birth_range is read as "begin,end": for example "3,6" gives
                            // beginFrom 3 and endAt 6.
                            var temp = time.birth_range.Split(',');
                            int beginFrom = SIString.TryInt(temp[0]);
                            int endAt = SIString.TryInt(temp[1]);
                            // 提前发送天数
                            birthBeforeDays = cert.pre_day;
                            vipInfos = GetVipInfosForRange(plan.vip_type, beginFrom, endAt, birthBeforeDays, planNos);
                        }
                        else
                        {
                            // 当前生日
                            if (plan.cal_type == cal_type.currentbirthdate)
                            {
                                curbeforeDays = time.birth_days;
                            }
                            // 去年生日后
                            else if (plan.cal_type == cal_type.lastyearbirthdate)
                            {
                                // If cal_type matches neither branch, both counters stay 0 and the
                                // query still runs with only cert.pre_day.
                                lastyearafterDays = time.birth_days;
                            }
                            // 提前发送天数
                            birthBeforeDays = cert.pre_day;
                            vipInfos = GetVipInfos(plan.vip_type, curbeforeDays, lastyearafterDays, birthBeforeDays, planNos);
                        }

                        // Results accumulate across all plans, times and certificates, and are
                        // written only once the loops finish.
                        giftCerts.AddRange(GetCertOfSendGiftToVip(cert, vipInfos));
                    }
                }
            }

            // 添加礼券至数据库
            if (giftCerts.Count > 0)
                AddCert(giftCerts);
        }


        /// <summary>
        /// Yields at most one plan per vip_type: approved plans whose begin/end window contains
        /// today, with the date compared as yyyy-mm-dd text (style 20), ranked by confirm_date
        /// descending with only rn 1 kept. For example, two approved plans for one vip_type
        /// confirmed on different days leave only the later one.
        /// </summary>
        private List<t_vip_bs_plan_master> GetValidBabyMarktingPlans()
        {
            var sqlQuery = repository.Database
                  .SqlQuery<t_vip_bs_plan_master>(@"select  *  from (
  select *,ROW_NUMBER() over(partition by vip_type order by confirm_date desc) as rn 
  from t_vip_bs_plan_master
  where  begin_date <= convert(varchar(10), getdate(), 20) and end_date >= convert(varchar(10), getdate(), 20) 
  and approve_flag=1 ) a
  where a.rn <=1;  ");
            return sqlQuery.ToList();
        }



        /// <summary>
        /// 获取卡券码
        /// </summary>
        /// <param name="cert_code"></param>
        /// <returns></returns>
        private string GetGiftNo(string cert_code)
        {
            var newGiftNo = string.Empty;


            // The branch is fixed at "0000"; the third parameter is a varchar(40) output that
            // receives the number generated by pr_vip_get_gift_no.
            var paras = new List<SqlParameter>()
            {
                new SqlParameter("@branch_no","0000"),
                new SqlParameter("@cert_code",cert_code),
                new SqlParameter("@newGiftNo",SqlDbType.VarChar,40)
            };
            paras[2].Direction = ParameterDirection.Output;

            var result = repository.Database.ExecuteSqlCommand("exec pr_vip_get_gift_no @branch_no,@cert_code,@newGiftNo output", paras.ToArray());
            // If the procedure leaves the output as DBNull, ToString gives an empty string, the
            // same result as the null case.
            newGiftNo = paras[2].Value != null ? paras[2].Value.ToString() : string.Empty; ;
            return newGiftNo;
        }


        /// <summary>
        /// 获取礼券类型
        /// </summary>
        /// <param name="cert_code"></param>
        /// <returns></returns>
        private string GetGiftType(string cert_code)
        {
            // Looks up the base info by its key cert_code; an empty string is returned when no row
            // exists.
            var baseInfo = repository.t_rm_giftcert_baseinfo.Find(cert_code);
            if (baseInfo != null)
            {
                return baseInfo.cert_type;
            }

            return string.Empty;
        }


        public void AddCert(List<t_rm_gift_certificate> entities)
        {
            if (entities.Count == 0)
            {
                // An empty list returns before any stored-procedure call or save.
                return; ;
            }
            foreach (var entity in entities)
            {
                // The number is fetched per entity right before its insert, so each record gets
                // its own procedure call.
                entity.giftcert_no = GetGiftNo(entity.cert_code); // 卡券号码格式:cert_code  giftcert_no

                repository.Add<t_rm_gift_certificate>(entity);
                // Save runs once per entity, so each insert is committed separately and rows saved
                // earlier stay if a later one throws.
                if (repository.Save() > 0)
                {
                }
                else
                {
                }
            }
        }
    }
}
