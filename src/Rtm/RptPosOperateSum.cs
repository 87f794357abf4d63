/*
 * Counts selected POS operations in the operator log per branch, cashier and operation type, and
 * sums their money. GetSqlString restricts rows to seven operation codes and adds optional date,
 * branch, cashier and type filters. It also appends the branch grant from GrantByBranch and turns
 * each code into a readable label in the output. GetParams supplies one parameter for each filter
 * added, using the same key checks. Each result row maps onto RptPosOperateSumDTO, and the base
 * report service uses GetSumSqlString and GetDefaultSort for totals and ordering.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    #region POS操作统计
    /// <summary>
    /// \zh-cn{POS操作统计}
    /// </summary>
    public class RptPosOperateSumDTO : BaseReportDTO
    {
        /// <summary>
        /// 部门代码
        /// </summary>
        public string branch_no
        {
            get;set;
        }

        /// <summary>
        /// 部门名称
        /// </summary>
        public string branch_name
        {
            get; set;
        }

        /// <summary>
        /// 收银员代码
        /// </summary>
        public string cashier_no
        { 
            get; set;
        }

        /// <summary>
        /// 收银员名称
        /// </summary>
        public string cashier_name
        {
            get; set;
        }

        /// <summary>
        /// pos操作类型
        /// </summary>
        public string oper_type
        {
            get; set;
        }

        /// <summary>
        /// 操作次数
        /// </summary>
        public int? num
        {
            get; set;
        }

        /// <summary>
        /// 操作金额
        /// </summary>
        public decimal? price
        {
            get; set;
        }
    }
    #endregion

    /// <summary>
    /// This service does not override ReportUseHisdb, so the base class default applies, unlike the
    /// pay-flow report.
    /// </summary>
    public class RptPosOperateSumAppService : BaseReportAppService<RptPosOperateSumDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            // Because the WHERE clause admits only the seven listed codes, every row gets a CASE
            // label and none is NULL. Grouping is still by the raw code, and num counts the log
            // rows in each group. cashier_name comes from t_sys_operator joined on cashier_no, so
            // it is NULL when no operator row matches.
            string sqlString = @" 
                            select l.branch_no,branch_name,cashier_no,cashier_name = oper_name,
                            oper_type = 
                            case l.oper_type  when 'GDJ' then '前台挂单'
                                              when 'DDJ' then '删除挂单'
                                              when 'GIV' then '赠送操作'
                                              when 'PRC' then '前台改价'
                                              when 'DEL' then '删除商品'
                                              when 'ALD' then '整单取消'
                                              when 'RET' then '前台退货'
                            end
                            ,
                            COUNT(l.oper_type) as num ,  --同一笔，多个商品也算一次
                            SUM(money) as price
                            from t_rm_operator_log l
                            left join t_bd_branch_info b on b.branch_no = l.branch_no
                            left join t_sys_operator o on o.oper_id = l.cashier_no
                            {0}
                            group by l.branch_no,branch_name,cashier_no,oper_name,l.oper_type

                         ";

            StringBuilder stringBuilder = new StringBuilder();

            // Always appended, so the WHERE clause is never empty and only these seven codes reach
            // the CASE above; a new code must be added both here and in the CASE.
            stringBuilder.Append(" AND l.oper_type in ('GDJ','DDJ','DEL','ALD','GIV','PRC','RET') ");

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                //时间范围--》时间
                stringBuilder.Append(" AND l.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                //时间范围--》时间
                stringBuilder.Append(" AND l.oper_date <= @endDate ");
            }
            // Here the key is branch_no itself, not branch_no2 as in the pay-flow report.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                //店铺代码
                stringBuilder.Append(" AND l.branch_no LIKE @branch_no");
            }
            // The oper_id condition filters the cashier column of the log.
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                //经手人代码
                stringBuilder.Append(" AND l.cashier_no LIKE @oper_id");
            }
            // The caller passes a raw code such as "GDJ", which is compared exactly against the
            // stored code and not against the label shown in the output.
            if (conditions.ContainsKey("oper_type") && !string.IsNullOrEmpty(conditions["oper_type"].ToObject<string>().Trim()))
            {
                //POS操作类型
                stringBuilder.Append(" AND l.oper_type = @oper_type");
            }

            // The grant condition is qualified with the log alias l.
            string grantWhere = GrantByBranch("l", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            stringBuilder.Append(grantWhere);

            string whereWithWhere = stringBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", stringBuilder.ToString()) : "";

            string resultSql = string.Format(sqlString, whereWithWhere);

            return resultSql;
        }

        /// <summary>
        /// Only price gets a total; num has none.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(price) AS price";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Parameters are added under the same key tests as the conditions in GetSqlString. Unlike
        /// the pay-flow report, the time argument is used here to cap an end date that lies in the
        /// future.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paraList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? conditionTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dateTimeBegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (conditionTime.HasValue)
                    dateTimeBegin = conditionTime.Value;
                paraList.Add(new SqlParameter("@beginDate", dateTimeBegin));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? conditionTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime dateTimeEnd = new DateTime(9999, 1, 1, 0, 0, 0);
                if (conditionTime.HasValue)
                {
                    // An end date at or after the current moment is replaced by time when one is
                    // given. For example, asking up to tomorrow with time set to now gives a cap
                    // of now. Without time, the date falls through to the rules below.
                    if (DateTime.Compare(conditionTime.Value, DateTime.Now) >= 0 && time.HasValue)
                    {
                        dateTimeEnd = time.Value;
                    }
                    else
                    {
                        // An end date with a time part is used as given; a bare day at 00:00:00 is
                        // widened to 23:59:59 of that same day.
                        if (conditionTime.Value.TimeOfDay.Ticks > 0)
                        {
                            dateTimeEnd = conditionTime.Value;
                        }
                        else
                        {
                            dateTimeEnd = conditionTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                paraList.Add(new SqlParameter("@endDate", dateTimeEnd));
            }
            
            // Branch and cashier filters become prefix patterns with a trailing %, while oper_type
            // stays an exact value.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                //店铺代码模糊查询
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                //经手人代码模糊查询
                paraList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_type") && !string.IsNullOrEmpty(conditions["oper_type"].ToObject<string>().Trim()))
            {
                //POS操作类型精确查询
                paraList.Add(new SqlParameter("@oper_type",conditions["oper_type"].ToObject<string>().Trim()));
            }
            return paraList;
        }
    }



}
