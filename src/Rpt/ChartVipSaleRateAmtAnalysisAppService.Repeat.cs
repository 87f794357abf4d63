/*
 * Builds SQL and parameters for a chart of net VIP payment amount per card type, read from
 * t_rm_payflow. Rows with sell_way 'B' count as negative, and each label carries the type name
 * plus the formatted total. GetSqlString writes the date range into the SQL as literal text and,
 * when item class or brand filters exist, adds an EXISTS check against sale rows. GetParams builds
 * @beginDate, @endDate and the LIKE values. GetSqlString always uses the end of the end day, while
 * GetParams can use the time argument for a current-day range.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 会员销售占比分析
    /// </summary>
    public class ChartVipSaleRateAmtAnalysisAppService : BaseChartAppService<BaseChartWithNotCategoryDecDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSql = new StringBuilder();
            // Example: a type with payments of 300 and a 'B' row of 50 gets value 250 and a label
            // of the trimmed type name followed by 【250.00元】. Branch rows are joined on the first
            // four characters of the payment's branch_no. Rows whose memo is one of the two listed
            // values are excluded. Placeholders: {0} branch filters, {2}/{3} date range, {6} item
            // filter.
            sbSql.Append(@"select (RTRIM(t_rm_vip_type.type_name)+' 【'+convert(varchar(20),convert(decimal(16,2),SUM((case sell_way when 'B' then -1 else 1 end)*ISNULL(pay_amount,0))))+'元】') as name,SUM((case sell_way when 'B' then -1 else 1 end)*ISNULL(pay_amount,0)) as value 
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

            StringBuilder sbWhere = new StringBuilder();
            // Item filters are collected here and keep a payment whose sale has such an item
            // ({6}); the placeholder {1} appears only inside the SQL comment.
            StringBuilder sbItemWhere = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This filter applies to the payment row's own branch_no and not to the
                // four-character prefix used by the branch join.
                sbWhere.Append(" AND t_rm_payflow.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbItemWhere.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbItemWhere.Append(" AND t_bd_item_info.item_brand like @item_brand");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_bd_branch_info.branch_clsno like @branch_clsno");
            }

            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_bd_branch_info.trade_type=@divOrganizationType");
            }

            // The grant condition is built against t_rm_payflow.branch_no, the same column as the
            // branch filter.
            var grantBranchStr = GrantByBranch("t_rm_payflow", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            sbWhere.Append(grantBranchStr);

            // These defaults stand when a date is missing, blank or null, which leaves that end of
            // the range open.
            DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var begin = conditions["beginDate"].ToObject<DateTime?>();
                if (begin.HasValue)
                    beginTime = begin.Value;
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var end = conditions["endDate"].ToObject<DateTime?>();
                if (end.HasValue)
                {
                    // The end day is pushed to 23:59:59 so that the whole day is covered. The
                    // "yyyy-MM-dd HH:mm" format used later drops the seconds, so day D is written
                    // as D 23:59.
                    endTime = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
            }
            // When there are no item filters this is empty, so {6} adds nothing and payments are
            // not restricted by item. The sale-row check reuses the same date bounds as the
            // payment range.
            string itemFilter = sbItemWhere.Length > 0
                ? string.Format(" and exists (select 8 from t_rm_saleflow with(nolock) join t_bd_item_info with(nolock) on t_rm_saleflow.item_no=t_bd_item_info.item_no where t_rm_payflow.flow_no=t_rm_saleflow.flow_no and t_rm_saleflow.oper_date between '{0}' and '{1}' {2})", beginTime.ToString("yyyy-MM-dd HH:mm"), endTime.ToString("yyyy-MM-dd HH:mm"), sbItemWhere)
                : "";
            // Argument order: 0 sbWhere, 1 sbItemWhere, 2 and 3 the payment range, 4 and 5 the
            // same range again, 6 itemFilter. Both dates are formatted to minutes.
            string sql = string.Format(sbSql.ToString(), sbWhere, sbItemWhere, beginTime.ToString("yyyy-MM-dd HH:mm"), endTime.ToString("yyyy-MM-dd HH:mm"), beginTime.ToString("yyyy-MM-dd HH:mm"), endTime.ToString("yyyy-MM-dd HH:mm"), itemFilter);
            return sql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();

            DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var begin = conditions["beginDate"].ToObject<DateTime?>();
                if (begin.HasValue)
                    beginTime = begin.Value;
            }
            paramList.Add(new SqlParameter("@beginDate", SqlDbType.NVarChar, 50));
            paramList[0].Value = beginTime.ToString("yyyy-MM-dd HH:mm");
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var end = conditions["endDate"].ToObject<DateTime?>();
                if (end.HasValue)
                {
                    DateTime today = DateTime.Now;
                    // When the end day is today or later and a time is supplied, that time becomes
                    // the end instead of the end of the day. Example: an end day of today with
                    // time 14:30 ends the range at 14:30 today.
                    if (DateTime.Compare(end.Value, today.Date) >= 0 && time.HasValue) //为当天
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paramList.Add(new SqlParameter("@endDate", SqlDbType.NVarChar, 50));
            paramList[1].Value = endTime.ToString("yyyy-MM-dd HH:mm");

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % is appended, so LIKE matches by prefix: 'A01' matches 'A01' and
                // 'A0123'.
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
                // The organization type is compared with = in the SQL, so no % is appended.
                paramList.Add(new SqlParameter("@divOrganizationType", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            return paramList;
        }
    }
}
