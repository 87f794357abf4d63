/*
 * Builds the SQL text for a pie chart that counts sale flows for each VIP card type. It joins sale
 * flows to items, VIP cards, card types and branches, and drops every flow that has any row with
 * sell_way 'B'. It keeps only flows whose operation date falls between @beginDate and @endDate.
 * Optional filters and the branch grant condition go into the inner query through the {0} slot.
 * The method returns text only, so the caller must bind @beginDate, @endDate and every named
 * parameter that a filter adds.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

/// <summary>
/// 日期：2017-09-20
/// 功能：会员消费次数分布饼状图应用服务实现
/// 修改日期                修改人            修改内容
/// </summary>
namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Chart service whose rows have a name (the card type name) and an integer value (the flow
    /// count).
    /// </summary>
    public class ChartVipSaleRateAnalysisAppService : BaseChartAppService<BaseChartWithNotCategoryIntDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner DISTINCT on (type_name, flow_no) counts a flow once even when it holds
            // many item rows, so COUNT(1) gives flows per type, not sale lines. Branches join on
            // the first four characters of the sale's branch_no. CONVERT style 20 cut to 10
            // characters gives a yyyy-mm-dd string, so the date range is compared as text and the
            // time of day is ignored.
            StringBuilder sqlString = new StringBuilder(@"select type_name as name,COUNT(1) as value from 
                                (select distinct t_rm_vip_type.type_name,t_rm_saleflow.flow_no from t_rm_saleflow 
                                join t_bd_item_info  on t_rm_saleflow.item_no=t_bd_item_info.item_no
                                join t_rm_vip_info on t_rm_saleflow.card_id=t_rm_vip_info.card_id
                                join t_rm_vip_type on t_rm_vip_info.card_type=t_rm_vip_type.[type_id]
                                join t_bd_branch_info on t_bd_branch_info.branch_no=left(t_rm_saleflow.branch_no,4)
                                where not exists (select 8 from t_rm_saleflow b where sell_way='B' and t_rm_saleflow.flow_no=b.flow_no) 
                                and (CONVERT(varchar(10),t_rm_saleflow.oper_date,20) between @beginDate and @endDate ) {0} ) tb
                       group by type_name");
            StringBuilder sqlCondition = new StringBuilder();
            // Each filter is added only when its key exists and its trimmed value is not empty.
            // Each fragment starts with " AND", so it chains after the date clause inside the
            // inner query.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND t_rm_saleflow.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND t_bd_item_info.item_brand like @item_brand");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND t_bd_branch_info.branch_clsno like @branch_clsno");
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Trade type is an exact match, unlike the prefix-style LIKE filters above it.
                sqlCondition.Append(" AND t_bd_branch_info.trade_type=@divOrganizationType");
            }

            //功能权限过滤
            string grantCondition = GrantByBranch("t_rm_saleflow", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The grant fragment is appended last, so it also limits rows before the grouping.
            sqlCondition.Append(grantCondition);
            // Only {0} appears in the template, so the condition text is what fills the query.
            string sql = string.Format(sqlString.ToString(),  sqlCondition,currentBranchNo);
            return sql;
        }
    }
}
