/*
 * Builds SQL and parameters for a pie chart of net VIP payment amount per card type, read from
 * t_rm_payflow. Payment rows with sell_way 'B' subtract, and the label shows the type name with
 * the total to two decimals. GetSqlString writes the date range into the SQL as literal text and
 * adds an EXISTS item check only when item class or brand filters are given. GetParams builds
 * @beginDate, @endDate and the LIKE values. Only in GetParams can a current-day range end at the
 * passed time instead of the end of the day.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

/// <summary>
/// 日期：2017-09-20
/// 功能：会员消费金额分布饼状图应用服务实现
/// 修改日期                修改人            修改内容
/// </summary>
namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class ChartVipSaleRateAmtAnalysisAppService : BaseChartAppService<BaseChartWithNotCategoryDecDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Placeholders: {0} branch and grant filters, {2}/{3} payment date range, {6} item
            // filter. Branch rows join on the first four characters of the payment's branch_no.
            // Payments whose memo is one of the two listed values are excluded. Example: 300 paid
            // and a 'B' row of 50 give 250, labelled with 【250.00元】.
            StringBuilder sqlString = new StringBuilder(@"select (RTRIM(t_rm_vip_type.type_name)+' 【'+convert(varchar(20),convert(decimal(16,2),SUM((case sell_way when 'B' then -1 else 1 end)*ISNULL(pay_amount,0))))+'元】') as name,SUM((case sell_way when 'B' then -1 else 1 end)*ISNULL(pay_amount,0)) as value 
from t_rm_payflow with(nolock)
                                join t_rm_vip_info with(nolock) on t_rm_payflow.card_id=t_rm_vip_info.card_id
                                join t_rm_vip_type with(nolock) on t_rm_vip_info.card_type=t_rm_vip_type.[type_id]
                                join t_bd_branch_info with(nolock) on t_bd_branch_info.branch_no=left(t_rm_payflow.branch_no,4)
                                where 
                                -- (select 8 from t_rm_saleflow with(nolock) join t_bd_item_info with(nolock) on t_rm_saleflow.item_no=t_bd_item_info.item_no where t_rm_payflow.flow_no=t_rm_saleflow.flow_no and t_rm_saleflow.oper_date between '{4}' and '{5}' {1})
                                --and 
                       t_rm_payflow.oper_date between '{2}' and '{3}'  {0} {6}
                       and isnull(t_rm_payflow.memo,'') not in('储值卡充值','批量制卡(预存金额)')
                       group by t_rm_vip_type.type_name");

            // Payment-level filters collected here go straight into {0}.
            StringBuilder sqlCondition = new StringBuilder();
            // Item-level filters collected here can only reach the query through the EXISTS check,
            // because the outer query has no item table.
            StringBuilder itemCondition = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND t_rm_payflow.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                itemCondition.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                itemCondition.Append(" AND t_bd_item_info.item_brand like @item_brand");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND t_bd_branch_info.branch_clsno like @branch_clsno");
            }

            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND t_bd_branch_info.trade_type=@divOrganizationType");
            }

            //功能权限过滤
            string grantCondition = GrantByBranch("t_rm_payflow", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The grant condition is built against t_rm_payflow.branch_no and joins the
            // payment-level filters.
            sqlCondition.Append(grantCondition);

            DateTime? nowTime = DateTime.Now;
            // These defaults give an open range when a date is missing, blank or null.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            DateTime? tmpDate;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                tmpDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tmpDate.HasValue)
                    beginDate = tmpDate.Value;
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                tmpDate = conditions["endDate"].ToObject<DateTime?>();
                if (tmpDate.HasValue)
                {
                    DateTime? nowTim = tmpDate.Value;
                    // Adding 23 hours, 59 minutes and 59 seconds moves the end day to its last
                    // second. The minute format used later writes it as 23:59.
                    nowTim = nowTim.Value.AddHours(23);
                    nowTim = nowTim.Value.AddMinutes(59);
                    endDate = nowTim.Value.AddSeconds(59);
                }
            }
            // Empty when there are no item filters, so {6} adds nothing. Otherwise a payment is
            // kept only if its flow has a sale row in the same range that matches every item
            // filter.
            string itemFilter = itemCondition.Length > 0
                ? string.Format(" and exists (select 8 from t_rm_saleflow with(nolock) join t_bd_item_info with(nolock) on t_rm_saleflow.item_no=t_bd_item_info.item_no where t_rm_payflow.flow_no=t_rm_saleflow.flow_no and t_rm_saleflow.oper_date between '{0}' and '{1}' {2})", beginDate.ToString("yyyy-MM-dd HH:mm"), endDate.ToString("yyyy-MM-dd HH:mm"), itemCondition)
                : "";
            // Argument order: 0 payment filters, 1 item filters, 2 and 3 the range, 4 and 5 the
            // range again, 6 itemFilter. Reordering them would move fragments into the wrong
            // slots.
            string sql = string.Format(sqlString.ToString(), sqlCondition, itemCondition, beginDate.ToString("yyyy-MM-dd HH:mm"), endDate.ToString("yyyy-MM-dd HH:mm"), beginDate.ToString("yyyy-MM-dd HH:mm"), endDate.ToString("yyyy-MM-dd HH:mm"), itemFilter);
            return sql;
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            DateTime? tmpDate;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                tmpDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tmpDate.HasValue)
                    beginDate = tmpDate.Value;
            }
            paramList.Add(new SqlParameter("@beginDate", System.Data.SqlDbType.NVarChar, 50));
            paramList[0].Value = beginDate.ToString("yyyy-MM-dd HH:mm");
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                tmpDate = conditions["endDate"].ToObject<DateTime?>();
                if (tmpDate.HasValue)
                {
                    DateTime dt = tmpDate.Value;
                    DateTime now = DateTime.Now;
                    // An end day of today or later, with a supplied time, makes the range end at
                    // that time. Otherwise it ends at 23:59:59 of the end day. Example: end day
                    // yesterday gives yesterday 23:59 after formatting.
                    if (DateTime.Compare(dt, now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // The variable now is reused here to hold the end day while the hours,
                        // minutes and seconds are added.
                        now = tmpDate.Value;
                        now = now.AddHours(23);
                        now = now.AddMinutes(59);
                        endDate = now.AddSeconds(59);
                    }
                }
            }

            paramList.Add(new SqlParameter("@endDate", System.Data.SqlDbType.NVarChar, 50));
            paramList[1].Value = endDate.ToString("yyyy-MM-dd HH:mm");

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % makes these LIKE values match by prefix. Example: 'B02' also
                // matches 'B0201'.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // The organization type is compared with = in the SQL, so it gets no %.
                paramList.Add(new SqlParameter("@divOrganizationType", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            return paramList;
        }
    }
}
