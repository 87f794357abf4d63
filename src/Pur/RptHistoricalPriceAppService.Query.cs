using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// The query of the historical price report: each price at which an item came in from a
    /// supplier on the approved purchase sheets (PI) of the period, beside the item's archive
    /// purchase price. The filters are the ones GetParams supplies; the branches are those the
    /// operator may query.
    /// </summary>
    public partial class RptHistoricalPriceAppService
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var where = new StringBuilder(" WHERE c.trans_no = 'PI' AND c.approve_flag = '1'");
            if (HasCondition(conditions, "beginDate")) where.Append(" AND c.work_date >= @beginDate");
            if (HasCondition(conditions, "endDate")) where.Append(" AND c.work_date <= @endDate");
            if (HasCondition(conditions, "item_no")) where.Append(" AND b.item_no LIKE @item_no");
            if (HasCondition(conditions, "branch_no")) where.Append(" AND c.branch_no LIKE @branch_no");
            if (HasCondition(conditions, "item_clsno")) where.Append(" AND i.item_clsno LIKE @item_clsno");
            if (HasCondition(conditions, "supcust_no")) where.Append(" AND c.supcust_no LIKE @supcust_no");
            if (HasCondition(conditions, "branch_area")) where.Append(" AND LEFT(c.branch_no, 4) IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno LIKE @branch_area)");
            if (HasCondition(conditions, "order_man")) where.Append(" AND c.order_man = @order_man");
            if (currentOperId != "1001")
            {
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                where.Append(string.IsNullOrEmpty(grantBranch) ? " AND 1=2" : " AND LEFT(c.branch_no, 4) IN (" + grantBranch + ")");
            }
            return @"SELECT DISTINCT c.supcust_no, a.sup_name, b.item_no, i.item_name, i.unit_no, i.item_size, b.valid_price, i.price
                    FROM t_pm_sheet_master c
                        INNER JOIN t_pm_sheet_detail b ON b.sheet_no = c.sheet_no
                        INNER JOIN t_bd_item_info i ON i.item_no = b.item_no
                        LEFT JOIN t_bd_supcust_info a ON a.supcust_no = c.supcust_no AND a.supcust_flag = 'S'" + where;
        }

        private static bool HasCondition(Dictionary<string, JToken> conditions, string key)
        {
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }
    }
}
