using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// The WHERE clause of the period stock-movement reports over t_da_jxc_daysum whose query text
    /// (SumTypeSql) leaves {0} for it: the period, then each filter whose condition is given, the
    /// same tests their GetParams use to add @item_brand (exact), @branch_no, @item_clsno,
    /// @item_no, @sup_no and @branch_area (prefixes), then the operator's branch and item rights.
    /// </summary>
    internal static class DaysumReportFilter
    {
        public static string Where(Dictionary<string, JToken> conditions, string grants)
        {
            var where = new StringBuilder("WHERE 1=1 AND t_da_jxc_daysum.oper_date>=@beginDate AND t_da_jxc_daysum.oper_date<=@endDate");
            if (Given(conditions, "item_brand")) where.Append(" AND t_bd_item_info.item_brand = @item_brand");
            if (Given(conditions, "branch_no")) where.Append(" AND t_da_jxc_daysum.branch_no like @branch_no");
            if (Given(conditions, "item_clsno")) where.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            if (Given(conditions, "item_no")) where.Append(" AND t_da_jxc_daysum.item_no like @item_no");
            if (Given(conditions, "sup_no")) where.Append(" AND cc.supcust_no like @sup_no");
            if (Given(conditions, "branch_area")) where.Append(" AND isnull(t_bd_branch_info.branch_clsno, '') like @branch_area");
            where.Append(grants);
            return where.ToString();
        }

        public static bool Given(Dictionary<string, JToken> conditions, string key)
        {
            return conditions.ContainsKey(key) && conditions[key] != null && conditions[key].Type != JTokenType.Null
                && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }
    }

    public partial class RptDaysumAnalysisSumAppService
    {
        /// <summary>The period query (SumTypeSql) with the filters and the operator's rights.</summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string grants = GrantByBranch("t_da_jxc_daysum", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            return string.Format(SumTypeSql(), DaysumReportFilter.Where(conditions, grants));
        }
    }

    public partial class RptFreshItemJXCAnalysisSumAppService
    {
        /// <summary>The period query (SumTypeSql) with the filters and the operator's rights.</summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string grants = GrantByBranch("t_da_jxc_daysum", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            return string.Format(SumTypeSql(), DaysumReportFilter.Where(conditions, grants));
        }
    }

    public partial class RptFreshItemJXCAnalysisClassMAppService
    {
        /// <summary>The period query by middle class (SumTypeSql) with the filters and the operator's rights.</summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string grants = GrantByBranch("t_da_jxc_daysum", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            return string.Format(SumTypeSql(), DaysumReportFilter.Where(conditions, grants));
        }
    }
}
