using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Timingtask
{
    /// <summary>
    /// What the baby-stage marketing job reads: the time bands and coupons of the plans, the members a band
    /// reaches today, and the coupons made for them. A member is reached through the baby record
    /// (t_rm_vip_info_spec_mombaby) of an active card (card_status '0') of the plan's member type. The baby's
    /// age in days counts, as the baby-age reports count it, from the birth, or for an expectant mother
    /// (birth_flag 0) from 280 days before the due date. A member given a coupon of these plans within the band's
    /// window (today, or since the member entered a birth range) is not given another.
    /// </summary>
    public partial class BabyMarktingJob
    {
        private const string BirthDays = "(CASE s.birth_flag WHEN 0 THEN DATEDIFF(DAY,s.pre_birthdate,DATEADD(d,280,GETDATE())) ELSE DATEDIFF(DAY,s.baby_birthday,GETDATE()) END)";
        private const string Today = "CONVERT(varchar(10),GETDATE(),120)";
        private const string BirthdayThisYear = "DATEADD(YEAR,DATEDIFF(YEAR,s.baby_birthday,GETDATE()),s.baby_birthday)";

        /// <summary>时间段: the time bands of the plans.</summary>
        private List<t_vip_bs_plan_time> GetTimeOfPlans(List<string> planNos)
        {
            return repository.t_vip_bs_plan_time.Where(t => planNos.Contains(t.plan_no)).ToList();
        }

        /// <summary>礼券: the coupons of the time bands.</summary>
        private List<t_vip_bs_plan_cert> GetCertOfTimes(List<string> timeGuids)
        {
            return repository.t_vip_bs_plan_cert.Where(c => timeGuids.Contains(c.time_guid)).ToList();
        }

        /// <summary>按出生日期: members whose baby is <paramref name="birthBeforeDays"/> days old today.</summary>
        private List<t_rm_vip_info> GetVipInfos(string vipType, int birthBeforeDays, List<string> planNos)
        {
            return GetVipInfos(vipType, BirthDays + " = @days", Today, planNos, new SqlParameter("@days", birthBeforeDays));
        }

        /// <summary>
        /// 当前生日 / 去年生日后: members whose coupon falls due <paramref name="birthBeforeDays"/> days from today,
        /// the due day being <paramref name="curbeforeDays"/> days before the baby's birthday of this year, or
        /// <paramref name="lastyearafterDays"/> days after its birthday of last year.
        /// </summary>
        private List<t_rm_vip_info> GetVipInfos(string vipType, int curbeforeDays, int lastyearafterDays, int birthBeforeDays, List<string> planNos)
        {
            string due = lastyearafterDays > 0
                ? "DATEDIFF(DAY,DATEADD(YEAR,-1," + BirthdayThisYear + "),GETDATE()) = @days"
                : "DATEDIFF(DAY,GETDATE()," + BirthdayThisYear + ") = @days";
            int days = lastyearafterDays > 0 ? lastyearafterDays - birthBeforeDays : curbeforeDays + birthBeforeDays;
            return GetVipInfos(vipType, "s.baby_birthday IS NOT NULL AND " + due, Today, planNos, new SqlParameter("@days", days));
        }

        /// <summary>
        /// 生日区间: members whose baby, <paramref name="birthBeforeDays"/> days from today, is between
        /// <paramref name="beginFrom"/> and <paramref name="endAt"/> days old; once per range.
        /// </summary>
        private List<t_rm_vip_info> GetVipInfosForRange(string vipType, int beginFrom, int endAt, int birthBeforeDays, List<string> planNos)
        {
            return GetVipInfos(vipType, BirthDays + " + @pre BETWEEN @begin AND @end",
                "DATEADD(DAY,@begin-@pre-" + BirthDays + "," + Today + ")", planNos,
                new SqlParameter("@pre", birthBeforeDays), new SqlParameter("@begin", beginFrom), new SqlParameter("@end", endAt));
        }

        private List<t_rm_vip_info> GetVipInfos(string vipType, string due, string since, List<string> planNos, params SqlParameter[] values)
        {
            var parameters = new List<SqlParameter>(values) { new SqlParameter("@vip_type", vipType) };
            var names = new List<string>();
            for (int i = 0; i < planNos.Count; i++)
            {
                names.Add("@plan_no" + i);
                parameters.Add(new SqlParameter("@plan_no" + i, planNos[i]));
            }
            string sql = "SELECT v.* FROM t_rm_vip_info v JOIN t_rm_vip_info_spec_mombaby s ON s.card_id = v.card_id"
                + " WHERE v.card_type = @vip_type AND v.card_status = '0' AND " + due
                + " AND NOT EXISTS (SELECT 1 FROM t_rm_gift_certificate g WHERE g.card_id = v.card_id AND g.plan_no IN ("
                + string.Join(",", names) + ") AND g.oper_date >= " + since + ")";
            return repository.Database.SqlQuery<t_rm_vip_info>(sql, parameters.ToArray()).ToList();
        }

        /// <summary>
        /// The coupons of <paramref name="cert"/> for the members: send_num each (one when not set), usable
        /// (status 1, checked by number), worth the coupon type's amount, valid over the coupon type's dates
        /// (from today when it has no start), given by head office for the plan. Their numbers come in AddCert.
        /// </summary>
        private List<t_rm_gift_certificate> GetCertOfSendGiftToVip(t_vip_bs_plan_cert cert, List<t_rm_vip_info> vipInfos)
        {
            var giftCerts = new List<t_rm_gift_certificate>();
            var baseInfo = repository.t_rm_giftcert_baseinfo.Find(cert.cert_code);
            if (baseInfo == null || vipInfos.Count == 0)
            {
                return giftCerts;
            }
            string giftType = GetGiftType(cert.cert_code);
            int count = cert.send_num.HasValue ? (int)cert.send_num.Value : 1;
            DateTime now = DateTime.Now;
            foreach (var vip in vipInfos)
            {
                for (int i = 0; i < count; i++)
                {
                    giftCerts.Add(new t_rm_gift_certificate
                    {
                        cert_code = cert.cert_code,
                        plan_no = cert.plan_no,
                        card_id = vip.card_id,
                        gift_type = giftType,
                        gift_money = baseInfo.cert_amt,
                        begin_date = baseInfo.begin_date ?? now.Date,
                        end_date = baseInfo.end_date,
                        status = "1",
                        controlflag = "1",
                        send_branch = "0000",
                        oper_date = now
                    });
                }
            }
            return giftCerts;
        }
    }
}
