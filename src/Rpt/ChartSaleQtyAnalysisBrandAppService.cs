/*
 * Builds SQL for a per-brand sales quantity chart. It sums pos_qty plus pos_send_qty minus
 * pos_ret_qty from t_da_jxc_daysum between @beginDate and @endDate, then groups by brand name
 * through the item and brand tables. Branch, branch class, organization type and grant filters go
 * into {0}, and an optional HAVING clause goes into {1}.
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
    /// 品牌销售量分析
    /// </summary>
    public class ChartSaleQtyAnalysisBrandAppService : BaseChartAppService<BaseChartWithNotCategoryDecDTO>
    {
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSql = new StringBuilder();

            string noZero = string.Empty;
            if (conditions.ContainsKey("noZero"))
            {
                var zero = conditions["noZero"].ToObject<bool>();
                if (zero)
                {
                    // The HAVING clause is added only for a true noZero and keeps brands whose net
                    // quantity is above zero. Example: 40 sold, 0 sent and 40 returned give 0, and
                    // that brand is dropped.
                    noZero = @" having(SUM(ISNULL(pos_qty,0)+ISNULL(pos_send_qty,0)-isnull(pos_ret_qty,0)))>0 ";
                }
            }

            // The brand join compares only the first two characters of the item's brand code, so
            // item_brand 'AB12' rolls up into brand 'AB'. Because these are inner joins, items
            // whose prefix matches no brand row are left out.
            sbSql.Append(@"select t_bd_item_brand.item_brandname as name,SUM(ISNULL(pos_qty,0)+ISNULL(pos_send_qty,0)-isnull(pos_ret_qty,0)) as value from t_da_jxc_daysum 
                        join t_bd_item_info  on t_da_jxc_daysum.item_no=t_bd_item_info.item_no
                        join t_bd_item_brand on left(t_bd_item_info.item_brand,2)=t_bd_item_brand.item_brand
                        join t_bd_branch_info on t_bd_branch_info.branch_no=t_da_jxc_daysum.branch_no
                        where oper_date between  @beginDate and @endDate {0} 
                        group by t_bd_item_brand.item_brandname {1}");

            StringBuilder sbWhere = new StringBuilder();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The branch filter uses the daysum row's branch_no with LIKE, so the parameter
                // value decides whether it is an exact or pattern match.
                sbWhere.Append(" AND t_da_jxc_daysum.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_bd_branch_info.branch_clsno like @branch_clsno");
            }

            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_bd_branch_info.trade_type=@divOrganizationType");
            }

            // The grant condition is built against t_da_jxc_daysum.branch_no, the same table and
            // column as the branch filter.
            var grantBranchStr = GrantByBranch("t_da_jxc_daysum", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            sbWhere.Append(grantBranchStr);
            
            // sbWhere fills {0} and noZero fills {1}. Each is empty when its condition is absent.
            string sql = string.Format(sbSql.ToString(), sbWhere, noZero);
            return sql;
        }
    }
}
