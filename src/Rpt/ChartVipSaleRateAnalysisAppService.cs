/*
 * Builds SQL that counts sale flows per VIP card type from t_rm_saleflow between @beginDate and
 * @endDate. An inner DISTINCT reduces the rows to one per type and flow before counting. Branch,
 * item class, brand, branch class, organization type and grant filters are all collected into {0}
 * of the inner query.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 会员销售占比分析
    /// </summary>
    public class ChartVipSaleRateAnalysisAppService : BaseChartAppService<BaseChartWithNotCategoryIntDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSql = new StringBuilder();
            // A flow with three matching item lines still counts once for its type. Flows that
            // have any 'B' row are left out entirely. oper_date is cut to its first ten characters
            // in style 20, so only the date part is compared with the parameters. Branch rows join
            // on the first four characters of the sale's branch_no.
            sbSql.Append(@"select type_name as name,COUNT(1) as value from 
                                (select distinct t_rm_vip_type.type_name,t_rm_saleflow.flow_no from t_rm_saleflow 
                                join t_bd_item_info  on t_rm_saleflow.item_no=t_bd_item_info.item_no
                                join t_rm_vip_info on t_rm_saleflow.card_id=t_rm_vip_info.card_id
                                join t_rm_vip_type on t_rm_vip_info.card_type=t_rm_vip_type.[type_id]
                                join t_bd_branch_info on t_bd_branch_info.branch_no=left(t_rm_saleflow.branch_no,4)
                                where not exists (select 8 from t_rm_saleflow b where sell_way='B' and t_rm_saleflow.flow_no=b.flow_no) 
                                and (CONVERT(varchar(10),t_rm_saleflow.oper_date,20) between @beginDate and @endDate ) {0} ) tb
                       group by type_name");

            // All filters share one builder because the item, branch and sale tables are all
            // joined inside the same inner query.
            StringBuilder sbWhere = new StringBuilder();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_rm_saleflow.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Item filters sit in the same WHERE, so a flow is counted when at least one of
                // its lines matches them.
                sbWhere.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_bd_item_info.item_brand like @item_brand");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_bd_branch_info.branch_clsno like @branch_clsno");
            }

            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_bd_branch_info.trade_type=@divOrganizationType");
            }

            // The permission filter names t_rm_saleflow, a table this query joins, so the
            // generated condition must resolve against the query's tables.
            var grantBranchStr = GrantByBranch("t_rm_saleflow", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            sbWhere.Append(grantBranchStr);

            // Only {0} appears in the template, and it receives the collected filters.
            string sql = string.Format(sbSql.ToString(), sbWhere, currentBranchNo);
            return sql;
        }
    }
}
