/*
 * Builds the SQL text for a per-branch sales chart, where each branch name is paired with its POS
 * sales minus POS returns, summed from t_da_jxc_daysum between @beginDate and @endDate.
 * GetSqlString fills a fixed template with four parts: item filters inside the subquery, an
 * optional HAVING clause, an optional join to t_bd_item_info, and branch filters on the outer
 * query. Only SQL text is returned, so every @-named parameter it mentions needs a value of the
 * same name when the query runs.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    using EVMETOR.ESHOP5.Domain.Core;
    using EVMETOR.ESHOP5.Infrastructure;
    using EVMETOR.ESHOP5.Common;

    /// <summary>
    /// 门店销售分析
    /// </summary>
    public class ChartBranchSaleAnalysisAppService : BaseChartAppService<BaseChartWithNotCategoryDecDTO>
    {
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSql = new StringBuilder();

            // noZero stays empty unless the condition is present and true. When it is true, the
            // HAVING clause keeps only branches whose net amount is above zero, which drops
            // branches with no daysum rows, since ISNULL turns their amounts into 0.
            string noZero = string.Empty;
            if (conditions.ContainsKey("noZero"))
            {
                var zero = conditions["noZero"].ToObject<bool>();
                if (zero)
                {
                    noZero = @" having(SUM(ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0)))>0 ";
                }
            }

            string joinStr = string.Empty;

            // The item table is joined only when an item class or brand filter is given, because
            // those filters name t_bd_item_info columns. Both values are trimmed first, so a value
            // made only of spaces counts as absent.
            if ((conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                || (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())))
            {
                joinStr = " join t_bd_item_info on t_da_jxc_daysum.item_no=t_bd_item_info.item_no";
            }

            // Placeholders: {0} item filters in the subquery WHERE, {1} HAVING, {2} item join, {3}
            // branch filters. The left join keeps branches with no sales rows. Branches with
            // trade_type 2, 5 or 6 are excluded. Example: pos_amt 500 and pos_ret_amt 20 give a
            // value of 480.
            sbSql.Append(@" select t_bd_branch_info.branch_name as name,SUM(ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0)) as value
                                        from  t_bd_branch_info  
                                        left join 
                                        (
	                                        select sum(isnull(pos_amt,0)) as pos_amt ,sum(isnull(pos_ret_amt,0)) as pos_ret_amt,branch_no 
                                            from  t_da_jxc_daysum 
                                            --join t_bd_item_info on t_da_jxc_daysum.item_no=t_bd_item_info.item_no
                                            {2}
	                                        where oper_date between  @beginDate and @endDate {0}
                                            group by branch_no
                                        ) tb1
                                        on tb1.branch_no=t_bd_branch_info.branch_no
                                        where t_bd_branch_info.trade_type not in ('2','5','6') {3}
                                        group by t_bd_branch_info.branch_name {1} ");

            // There are two builders because item filters must sit inside the subquery, where
            // t_bd_item_info is joined. Branch filters apply to t_bd_branch_info in the outer
            // query.
            StringBuilder sbWhereBrandCls = new StringBuilder();
            StringBuilder sbWhereBranch = new StringBuilder();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE is used, so the @branch_no value decides whether the match is exact or by
                // pattern.
                sbWhereBranch.Append(" AND t_bd_branch_info.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhereBrandCls.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhereBrandCls.Append(" AND t_bd_item_info.item_brand like @item_brand");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sbWhereBranch.Append(" AND t_bd_branch_info.branch_clsno like @branch_clsno");
            }

            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                sbWhereBranch.Append(" AND t_bd_branch_info.trade_type=@divOrganizationType");
            }


            // The grant condition is built against t_bd_branch_info.branch_no and goes into the
            // outer filters, so it limits which branches are listed.
            var grantBranchStr = GrantByBranch("t_bd_branch_info", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            sbWhereBranch.Append(grantBranchStr);

            // Arguments fill {0} to {3} by position, so reordering them moves each fragment to a
            // different slot in the template.
            string sql = string.Format(sbSql.ToString(), sbWhereBrandCls, noZero, joinStr, sbWhereBranch);
            return sql;
        }
    }
}
