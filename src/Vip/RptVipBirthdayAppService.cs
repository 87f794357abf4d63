/*
 * Builds the member birthday report. GetSqlString selects members whose card_status is '0', with
 * their branch name and points balance. It narrows them by a birthday window chosen by dateType,
 * by optional card type, branch and calendar-flag filters, and by the operator's access scope.
 * Members whose bth_flag is null or '0' are matched on the stored birthday as is. Members with '1'
 * are matched against lunar month and day values that Common.ChineseCalendar computes for the same
 * window from DateTime.Now. GetParams fills only the three parameterized filters; the birthday
 * windows are written as literals. GetSumSqlString names the total columns.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
namespace EVMETOR.ESHOP5.Application.Vip
{
    using Common = EVMETOR.ESHOP5.Common;
    public class RptVipBirthdayAppService : BaseReportAppService<RptVipBirthdayDTO>
    {
        // 当前登陆操作员对会员信息查询的方式
        private IVipSettingService _sysVipSet = null;

        public RptVipBirthdayAppService()
        {
            // The setting service is read only for operators other than 1001 who are not in
            // sale_flag mode.
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 设置查询sql语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region 拼接查询sql字符串
            // A null bth_flag is labelled as the first calendar. now_acc_num treats null points as
            // 0, so acc_num 500 with dec_num null gives 500. The branch name is looked up from the
            // first four characters of branch_no. Alias b from the left join is used by the scope
            // clauses.
            string sql = @"
SELECT  ( CASE ISNULL(a.bth_flag, '0')
            WHEN '0' THEN '公历'
            WHEN '1' THEN '农历'
            ELSE ''
          END ) AS bth_flagname ,
        a.card_id ,
        a.card_no ,
        dbo.fn_get_card_type_name(a.card_type) AS card_type ,
        a.vip_name ,
        a.vip_sex ,
        a.vip_add ,
        a.live_place ,
        a.vip_zip ,
        a.vip_tel ,
        a.vip_email ,
        a.vip_tax ,
        a.card_status ,
        a.oper_id ,
        a.oper_date ,
        a.vip_start_date ,
        a.vip_end_date ,
        a.birthday ,
        a.mobile ,
        a.memo ,
        a.branch_no ,
        dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS branch_name ,
        ISNULL(a.acc_num,0) - ISNULL(a.dec_num,0)  AS now_acc_num ,
        ISNULL(a.acc_num, 0) AS acc_num ,
        ISNULL(a.dec_num, 0) AS dec_num
FROM    t_rm_vip_info a
        LEFT JOIN t_bd_branch_info b ON a.branch_no = b.branch_no
{0}";

            #endregion

            #region 构建查询sql的where条件

            var sb = new StringBuilder();
            // This clause is always present, so the final SQL always has a WHERE; the leading AND
            // follows "WHERE 1=1 ".
            sb.Append("AND a.card_status = '0'");

            // 生日日期类型
            if (conditions.ContainsKey("dateType") && !string.IsNullOrEmpty(conditions["dateType"].ToObject<string>().Trim()))
            {
                // 年度类型
                var dateType = conditions["dateType"].ToObject<string>().Trim();
                // An unrecognised dateType adds no birthday filter, and each case adds nothing
                // when its own key is missing or blank.
                switch (dateType)
                {
                    // 按月份
                    case "month":
                        {
                            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
                            {
                                // month must be 1 to 12; any other value makes the DateTime
                                // constructor throw ArgumentOutOfRangeException.
                                int month = conditions["month"].ToObject<int>();          //月份
                                DateTime now = DateTime.Now;                            //当前日期
                                DateTime dt = new DateTime(now.Year, month, 1);                         //指定月份的第1日
                                DateTime dt2 = new DateTime(now.Year, month, DateTime.DaysInMonth(now.Year, month));                   //指定月份的最后1日
                                EVMETOR.ESHOP5.Common.ChineseCalendar cd1 = new EVMETOR.ESHOP5.Common.ChineseCalendar(dt);
                                EVMETOR.ESHOP5.Common.ChineseCalendar cd2 = new EVMETOR.ESHOP5.Common.ChineseCalendar(dt2);

                                // Members on the stored calendar match by month alone. Lunar
                                // members have their birthday moved into the year given by the
                                // first lunar string, via DATEADD/DATEDIFF, and must fall
                                // inclusively between the lunar dates of this year's first and
                                // last day of that month. For month 3, that window runs from the
                                // lunar date of March 1 to the lunar date of March 31.
                                sb.AppendFormat(@" AND ((DATEPART(MONTH,a.birthday)={0} AND ISNULL(a.bth_flag,'0')='0')
                                                        OR (DATEADD(YEAR,DATEDIFF(YEAR,a.birthday,'{1}'),a.birthday) >= '{1}' AND DATEADD(YEAR,DATEDIFF(YEAR,a.birthday,'{1}'),a.birthday) <= '{2}' AND ISNULL(a.bth_flag,'0')='1'))",
                                                     month, string.Format("{0}-{1}-{2} 00:00:00.000", cd1.ChineseYear, cd1.ChineseMonth, cd1.ChineseDay), string.Format("{0}-{1}-{2} 23:59:59.000", cd2.ChineseYear, cd2.ChineseMonth, cd2.ChineseDay));
                            }
                        }
                        break;
                    // 指定几月几日
                    case "day":
                        {
                            if (conditions.ContainsKey("day") && !string.IsNullOrEmpty(conditions["day"].ToObject<string>().Trim()))
                            {
                                int day = 1;
                                int month = 1;
                                // The value is expected as "month-day"; anything without exactly
                                // two parts separated by "-" leaves January 1, and each part
                                // passes 1 as the fallback to TryInt.
                                string[] dayStr = conditions["day"].ToObject<string>().Trim().Split('-');
                                if (dayStr.Length == 2)
                                {
                                    month = Common.SIConverter.TryInt(dayStr[0], 1);
                                    day = Common.SIConverter.TryInt(dayStr[1], 1);
                                }
                                // An impossible pair such as 2-30 throws here.
                                DateTime dt = new DateTime(DateTime.Now.Year, month, day);
                                EVMETOR.ESHOP5.Common.ChineseCalendar cd = new Common.ChineseCalendar(dt);
                                // Input "5-20" matches flag-0 members born on May 20 and flag-1
                                // members whose stored month and day equal the lunar date of this
                                // year's May 20.
                                sb.AppendFormat(@" AND ((DATEPART(MONTH,a.birthday)={0} AND DATEPART(DAY,a.birthday)={1} AND ISNULL(a.bth_flag,'0')='0') 
                                                        OR ( DATEPART(MONTH, a.birthday)={2} AND DATEPART(DAY,a.birthday)={3} AND ISNULL(a.bth_flag,'0')='1'))", month, day, cd.ChineseMonth, cd.ChineseDay);

                            } 
                        }
                        break;
                    // 天数区间
                    case "diffToday":
                        {
                            if (conditions.ContainsKey("dayRange") && !string.IsNullOrEmpty(conditions["dayRange"].ToObject<string>().Trim()))
                            {
                                int days = conditions["dayRange"].ToObject<int>();
                                DateTime now1 = DateTime.Now;
                                string beginDate = new DateTime(now1.Year, now1.Month, now1.Day).ToString("MM-dd");
                                // The end is today plus days in MM-dd form, so it can wrap past
                                // year end to a smaller value than the begin.
                                string endDate = now1.AddDays(days).ToString("MM-dd");
                                //设为农历时的区间
                                Common.ChineseCalendar cd1 = new Common.ChineseCalendar(now1);
                                Common.ChineseCalendar cd2 = new Common.ChineseCalendar(now1.AddDays(days));
                                // Lunar month and day are zero-padded so they compare as text
                                // against the MM-dd cut from the birthday.
                                string cBeginDate =cd1.ChineseMonth.ToString("00")+"-"+ cd1.ChineseDay.ToString("00");
                                string cEndDate = cd2.ChineseMonth.ToString("00") + "-" + cd2.ChineseDay.ToString("00");
                                // Style 121 gives yyyy-mm-dd, and the right five characters give
                                // mm-dd. A plain between covers windows inside one year. When
                                // begin >= end and days > 0, the window wraps and is split in two.
                                // For today 12-28 and days 7, the begin is "12-28" and the end
                                // "01-04", so the match is 12-28..12-31 or 01-01..01-04. With days
                                // 0 the wrap test is off and only today's month-day matches.
                                sb.AppendFormat(@" and (
                          (
                           (
                            (right(convert(char(10),a.birthday,121),5) between '{0}' and '{1}') or 
                             (( '{0}' >= '{1}' and {4}>0 ) and 
                              (
                               (right(convert(char(10),a.birthday,121),5) between '{0}' and '12-31') or
                               (right(convert(char(10),a.birthday,121),5) between '01-01' and '{1}')
                              )
                             )
                            ) AND isnull(a.bth_flag,'0')='0' 
                          ) OR
                          (
                           (
                            (right(convert(char(10),a.birthday,121),5) between '{2}' and '{3}') or 
                             (
                              ('{2}' >= '{3}' and {4}>0 ) and 
                               (
                                (right(convert(char(10),a.birthday,121),5) between '{2}' and '12-31') or
                                (right(convert(char(10),a.birthday,121),5) between '01-01' and '{3}')
                               )
                              )
                             ) AND isnull(a.bth_flag,'0')='1' 
                            )
                          ) ", beginDate, endDate, cBeginDate,cEndDate,days);
                            } 
                        }
                        break;
                }
            }

            // 会员类型
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                // GetParams appends %, making card_type a prefix match.
                sb.Append(" AND a.card_type LIKE @card_type");
            }
            // 会员卡发卡门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.branch_no LIKE @branch_no");
            }
            // 阳历和农历
            if (conditions.ContainsKey("bthFlag") && !string.IsNullOrEmpty(conditions["bthFlag"].ToObject<string>().Trim()))
            {
                // An exact match, since GetParams adds no wildcard.
                sb.Append(" AND a.bth_flag = @bthFlag");
            }

            // 如果当前登陆操作员为管理员，则查询所有数据， 反之，则根据所属门店查询相关数据
            if (currentOperId != "1001")
            {
                // 当前登陆操作员 根据权限分配设置可以查询数据的发卡门店
                var grantBranchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                // 促销员
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // Single quotes are doubled to keep the literal closed, and a missing sale_id
                    // key becomes an empty string. This path skips all branch and area scoping.
                    sb.AppendFormat(" and( a.sale_id = '{0}' ) ", Convert.ToString(conditions.ContainsKey("sale_id") ? conditions["sale_id"] : null).Replace("'", "''"));
                }
                else
                {
                    // 会员管理是否按地区
                    var areaMng = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                    // 总部地区操作员 且 登陆的门店为总部
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        // 会员管理是否按地区
                        if (!string.IsNullOrEmpty(areaMng))
                        {
                            // A non-empty area setting replaces branch scoping with a card type
                            // list. With branch 0000 and no area login, no scope clause is added
                            // at all.
                            sb.Append(" and a.card_type in (" + areaMng + ") ");
                        }
                        else
                        {
                            // Here the branch number comes from the joined branch row b, so a
                            // member with no matching branch row has null and is left out. An
                            // empty grant list adds 1=2, which returns no rows.
                            if (!string.IsNullOrEmpty(grantBranchNos)) sb.Append(" AND left(b.branch_no,4) IN(" + grantBranchNos + ")"); else sb.Append(" AND 1=2");
                            
                        }
                    }
                    // 低层门店操作员
                    else if (currentBranchNo != "0000")
                    {
                        // 是否会员管理按地区管理
                        if (!string.IsNullOrEmpty(areaMng))
                        {
                            // The same card type restriction as for the area operator at branch
                            // 0000.
                            sb.Append(" and a.card_type in (" + areaMng + ") "); 
                        }
                        else
                        {
                            // 如果当前登陆门店是加盟模式
                            if (currentBranchTradeType == "1")
                            {
                                // 精准查询 + 专卖店
                                // 会员共享共享到总部 可以查出总部的会员
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // IsVipOnly must be present in conditions, or the indexer
                                    // throws KeyNotFoundException. grantBranchNos is compared with
                                    // =, so it must hold a single value on this path.
                                    sb.Append(" AND ( b.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNos + " or (trade_type = '1' and branch_no =" + grantBranchNos + ") ) )");
                                }
                                else
                                {
                                    // 精准查询 + 联盟店
                                    sb.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNos + " or (trade_type = '1' and branch_no =" + grantBranchNos + ") )");
                                }
                            }
                            else
                            {
                                // 会员共享共享到总部
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // Only the shared flag of the member's branch is checked; the
                                    // grant list is not applied.
                                    sb.Append(" AND b.isviponly='0'");
                                }
                                // 会员共享不共享到总部
                                else
                                {
                                    sb.Append(" AND b.isviponly='1'");
                                    // This compares the full branch_no with the grant list, not
                                    // its first four characters.
                                    sb.Append(" AND a.branch_no IN(" + grantBranchNos + ")");
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            // Because of the fixed card_status clause the builder is never empty here, so the
            // WHERE branch is always taken.
            var sql2 = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            var retSql = string.Format(sql, sql2);

            return retSql;
        }

        /// <summary>
        /// 获取统计数sql字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // These sum the output aliases of the select list, so now_acc_num totals the already
            // computed differences.
            return "SUM(acc_num) AS acc_num,SUM(dec_num) AS dec_num,SUM(now_acc_num) AS now_acc_num";
        }

        /// <summary>
        /// 设置查询参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Only the branch, card type and bthFlag clauses use parameters; the birthday windows
            // were written into the SQL as literals.
            var retList = new List<SqlParameter>();
            // 会员卡发卡门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // 会员类型
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            // 阳历和农历
            if (conditions.ContainsKey("bthFlag") && !string.IsNullOrEmpty(conditions["bthFlag"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@bthFlag", conditions["bthFlag"].ToObject<string>().Trim()));
            }

            return retList;
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // birthday sorts on the full date including the year, so rows are ordered by birth
            // year first, not by month and day.
            return "birthday asc,card_id asc,vip_name asc";
        }
    }
}
