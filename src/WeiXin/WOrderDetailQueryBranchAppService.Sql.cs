/*
 * Supplies the branch-and-item variant of the shared order-line query. It passes the columns to
 * select, the grouping and a request to include the supplier filter, and
 * WOrderDetailQuerySql.Build adds the totals and the other filters.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Weixin
{
    public partial class WOrderDetailQueryBranchAppService
    {
        /// <summary>The WeChat order lines totalled by branch and item.</summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Names use MAX because they are not in GROUP BY. Each group has a single branch_no
            // and item_no, so MAX just returns the one name its join gives.
            return WOrderDetailQuerySql.Build("a.branch_no, MAX(br.branch_name) AS branch_name, a.item_no, MAX(b.item_name) AS item_name",
                "a.branch_no, a.item_no", conditions, true);
        }
    }
}
