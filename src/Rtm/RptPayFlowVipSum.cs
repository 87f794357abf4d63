/*
 * Builds a per-branch summary of stored-value card top-ups from the pay-flow table, grouped by the
 * first four characters of the branch code, with each result row mapped onto RptPayFlowVipSumDTO.
 * GetSqlString adds a WHERE condition for each filter found in the conditions dictionary.
 * GetParams must add a parameter for exactly the same set of keys, because every @name written
 * into the SQL needs a matching SqlParameter. Both methods test each key with the same "present
 * and not blank after trimming" check, and the two stay in step only while those checks match.
 * GetSumSqlString and GetDefaultSort supply the totals expression and the sort column to the base
 * report service.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// \zh-cn{销售统计报表} 充值统计，按储值卡模式
    /// </summary>
    public class RptPayFlowVipSumDTO : BaseReportDTO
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
        /// 销售金额-充值成功的部分
        /// </summary>
        public decimal? sale_amount
        {
            get; set;
        }

        /// <summary>
        /// 销售数量-赠送部分
        /// </summary>
        public decimal? send_amount
        {
            get; set;
        }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? pay_amount
        {
            get; set;
        }

        /// <summary>
        /// 大类代码
        /// </summary>
        public string branch_clsno
        {
            get; set;
        }

        /// <summary>
        /// 大类名称
        /// </summary>
        public string branch_clsname
        {
            get; set;
        }
    }

    /// <summary>
    /// \zh-cn{销售统计报表} 储值卡充值统计，按储值卡模式
    /// </summary>
    public class RptPayFlowVipSumAppService : BaseReportAppService<RptPayFlowVipSumDTO>
    {
        /// <summary>
        /// Returns true unconditionally, so the base service's ReportUseHisdb behaviour is switched
        /// on for every run of this report, whatever the conditions.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the full query text with {0} replaced by a WHERE clause. Because the memo filter
        /// is appended unconditionally, the builder is never empty at the format step and the
        /// clause always exists.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
           
            // The WHERE clause lands at {0} inside the inner query, so filters act on raw pay-flow
            // records before grouping. branch_no is cut to four characters, so branches 010101 and
            // 010102 roll up under 0101. With a matching savelist row, pay_amount takes real_amt
            // and sale_amount takes consum_amt. Without one, both fall back to the pay-flow
            // sale_amount, and send_amount is NULL, which SUM skips. Example: real_amt 100,
            // consum_amt 120 and db_flag 1 give pay 100, sale 120 and send 20.
            string sqlString = @"	SELECT branch_no ,branch_name,branch_clsno,branch_clsname,SUM(pay_amount) pay_amount,SUM(sale_amount) sale_amount,SUM(send_amount) send_amount FROM 
				(SELECT 
                         LEFT(t_rm_payflow.branch_no,4) branch_no,   
                         t_bd_branch_info.branch_name,                        
						 isnull((t_rm_vip_savelist.real_amt),(t_rm_payflow.sale_amount)) as pay_amount,                          
					     isnull((t_rm_vip_savelist.consum_amt),(t_rm_payflow.sale_amount)) as sale_amount,                         
                         t_bd_branch_info.branch_clsno,
                         t_bd_branch_area.branch_clsname as branch_clsname 
              ,send_amount=   t_rm_vip_savelist.db_flag * (t_rm_vip_savelist.consum_amt-t_rm_vip_savelist.real_amt) 

                    FROM t_rm_payflow with(nolock)
                    left join t_bd_branch_info with(nolock) on t_bd_branch_info.branch_no = LEFT(t_rm_payflow.branch_no,4)
                    LEFT JOIN t_sys_operator with(nolock) ON t_rm_payflow.oper_id = t_sys_operator.oper_id
                    LEFT JOIN t_rm_vip_info with(nolock) ON t_rm_vip_info.card_id = t_rm_payflow.card_id
                    LEFT JOIN t_bd_payment_info with(nolock) ON t_bd_payment_info.pay_way = t_rm_payflow.pay_way AND (t_bd_payment_info.pay_flag='0' OR t_bd_payment_info.pay_flag='6')
                    LEFT JOIN t_rm_vip_savelist with(nolock) ON t_rm_vip_savelist.flow_no = t_rm_payflow.flow_no AND (oper_des='储值卡充值' or oper_des='储值卡反冲' OR oper_des = '储值卡批量充值' OR oper_des = '批量制卡(预存金额)') 
                    LEFT JOIN t_bd_branch_area with(nolock) ON t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno
                   {0}
                    -- AND  t_rm_payflow.memo in  ('储值卡充值','批量制卡(预存金额)','储值卡批量充值')
                    ) x
                    GROUP BY branch_no,branch_name,branch_clsno,branch_clsname
                    ";

            // Collects AND-prefixed conditions; each one appended here needs a parameter added
            // under the same key test in GetParams.
            StringBuilder stringBuilder = new StringBuilder();
            
           

            // Both date bounds compare oper_date against values that GetParams prepares, including
            // the end-of-day widening of the upper bound.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                //时间范围--》时间
                stringBuilder.Append(" AND t_rm_payflow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                //时间范围--》时间
                stringBuilder.Append(" AND t_rm_payflow.oper_date <= @endDate ");
            }

            // Always appended, so only records whose memo is one of these three top-up kinds are
            // counted, whatever the other conditions are.
            stringBuilder.Append(" AND  t_rm_payflow.memo in  ('储值卡充值','批量制卡(预存金额)','储值卡批量充值') ");
            
            // The condition key is branch_no2 but the placeholder is @branch_no; GetParams maps
            // the same key to that name, so the two must change together.
            if (conditions.ContainsKey("branch_no2") && !string.IsNullOrEmpty(conditions["branch_no2"].ToObject<string>().Trim()))
            {
                //店铺代码
                stringBuilder.Append(" AND t_rm_payflow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                //经手人代码
                stringBuilder.Append(" AND t_rm_payflow.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                //销售人
                stringBuilder.Append(" AND t_rm_payflow.sale_man LIKE @sale_man");
            }
            // One @vip_no parameter is used twice, so a single prefix matches either the card
            // number or the card id.
            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                //会员卡号
                stringBuilder.Append(" AND (t_rm_payflow.card_no LIKE @vip_no OR t_rm_payflow.card_id LIKE @vip_no)");
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                //流水号
                stringBuilder.Append(" AND t_rm_payflow.flow_no LIKE @flow_no");
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                //销售方式
                stringBuilder.Append(" AND t_rm_payflow.sell_way = @sell_way");
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                //付款方式
                stringBuilder.Append(" AND t_rm_payflow.pay_way = @pay_way");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                //分类代码
                stringBuilder.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            // Characters five to eight of flow_no are compared. For a flow_no beginning "AB120034"
            // the tested value is "0034", which a pos_no of "00" matches as a prefix.
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                //收银POS号
                stringBuilder.Append(" AND RIGHT(LEFT(t_rm_payflow.flow_no,8),4) LIKE @pos_no");
            }
            if (conditions.ContainsKey("pay_card") && !string.IsNullOrEmpty(conditions["pay_card"].ToObject<string>().Trim()))
            {
                //付款卡号
                stringBuilder.Append(" AND t_rm_payflow.pay_card LIKE @pay_card");
            }

            // The branch restriction from GrantByBranch depends on the current operator, branch
            // and area login, and is appended after all user filters into the same WHERE clause.
            string grantWhere = GrantByBranch("t_rm_payflow", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            stringBuilder.Append(grantWhere);

            // The 1=1 lets every collected condition start with AND.
            string whereWithWhere = stringBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", stringBuilder.ToString()) : "";

            string resultSql = string.Format(sqlString, whereWithWhere);

            return resultSql;
        }

        /// <summary>
        /// Expression list over the grouped output columns that totals the three amounts across all
        /// branch rows.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return " SUM(pay_amount) AS pay_amount,SUM(sale_amount) AS sale_amount,SUM(send_amount) AS send_amount  ";
        }

        /// <summary>
        /// Default ordering uses the four-character branch code produced by the inner query.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Builds parameters for exactly the keys that GetSqlString turned into conditions. A key
        /// handled in only one of the two methods leaves either a placeholder without a value or an
        /// extra parameter.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paraList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to no date, the lower bound keeps the early fixed default
                // below, which admits effectively every record.
                DateTime? conditionTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dateTimeBegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (conditionTime.HasValue)
                    dateTimeBegin = conditionTime.Value;
                paraList.Add(new SqlParameter("@beginDate", dateTimeBegin));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? conditionTime = conditions["endDate"].ToObject<DateTime?>();
                // An unreadable end date becomes 9999-01-01, so the upper bound has no effect. An
                // end date given as a bare day is widened to the end of that day.
                DateTime dateTimeEnd = new DateTime(9999, 1, 1, 0, 0, 0);
                if (conditionTime.HasValue)
                {
                    dateTimeEnd = conditionTime.Value;
                    // A bare day at 00:00:00 becomes 23:59:59.997 of that same day. Adding one day
                    // and taking off 3 ms lands on the last value SQL Server's datetime type can
                    // hold before the next midnight.
                    if (dateTimeEnd.TimeOfDay == TimeSpan.Zero)
                        dateTimeEnd = dateTimeEnd.AddDays(1).AddMilliseconds(-3);
                }
                paraList.Add(new SqlParameter("@endDate", dateTimeEnd));
            }
            
            // Each LIKE filter gets the trimmed input plus a trailing %, so it is a prefix match:
            // "01" becomes "01%" and matches both 0101 and 0102.
            if (conditions.ContainsKey("branch_no2") && !string.IsNullOrEmpty(conditions["branch_no2"].ToObject<string>().Trim()))
            {
                //店铺代码模糊查询
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no2"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                //经手人代码模糊查询
                paraList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                //销售人代码模糊查询
                paraList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                //会员卡号模糊查询
                paraList.Add(new SqlParameter("@vip_no", SqlDbType.VarChar, 20) { Value = conditions["vip_no"].ToObject<string>().Trim() + "%" });
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                //流水号模糊查询
                paraList.Add(new SqlParameter("@flow_no", SqlDbType.VarChar, 20) { Value = conditions["flow_no"].ToObject<string>().Trim() + "%" });
            }
            // sell_way and pay_way are exact matches, so no % is appended to them.
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                //销售方式精确查询
                paraList.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                //付款方式精确查询
                paraList.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }
            // This prefix applies to t_bd_branch_info.branch_clsno, which belongs to the
            // four-character parent branch joined in the query and not to the raw pay-flow branch.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                //分类代码模糊查询
                paraList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                //收银POS号模糊查询
                paraList.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_card") && !string.IsNullOrEmpty(conditions["pay_card"].ToObject<string>().Trim()))
            {
                //付款卡号模糊查询
                paraList.Add(new SqlParameter("@pay_card", SqlDbType.VarChar, 20) { Value = conditions["pay_card"].ToObject<string>().Trim() + "%" });
            }
            return paraList;
        }
    }

}
