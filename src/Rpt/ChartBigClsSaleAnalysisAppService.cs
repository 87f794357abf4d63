/*
 * Builds the SQL text for a net-sales-per-category chart through the same steps as the brand
 * chart, with no system setting involved. The two-character prefix join and the outer length
 * filter are fixed in the template. GetSqlString collects an optional HAVING, sales filters for
 * the subquery and branch-access filters, then formats them into the template.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// The same net-sales chart, grouped by top-level category: the first two characters of an
    /// item's category are matched against t_bd_item_cls, and only its two-character rows get listed.
    /// </summary>
    public  class ChartBigClsSaleAnalysisAppService: BaseChartAppService<BaseChartWithNotCategoryDecDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin,
            string currentAreaNo)
        {
            StringBuilder templateSql=new StringBuilder();

            string strHaving = string.Empty;
            // noZero adds a HAVING that drops categories whose net total is zero or below. A
            // category with no sales sums to 0 through ISNULL, so it is dropped as well.
            if (conditions.ContainsKey("noZero"))
            {
                bool noZero = conditions["noZero"].ToObject<bool>();
                if (noZero)
                {
                    strHaving = " having(SUM(ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0)))>0 ";
                }
            }
            // An item category 0105 is matched by its prefix 01 to category row 01, and longer
            // category rows are never listed. The filters in {0} limit only which sales are
            // summed, so categories without sales still show with 0.
            templateSql.Append(
                       @" select t_bd_item_cls.item_clsname as name,SUM(ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0)) as value
                                        from  t_bd_item_cls  
                                        left join 
                                        (
	                                        select pos_amt,pos_ret_amt,item_clsno 
                                            from  t_da_jxc_daysum 
                                            join t_bd_item_info on t_da_jxc_daysum.item_no=t_bd_item_info.item_no
	                                        where oper_date between  @beginDate and @endDate {0}
                                        ) tb1
                                        on left(tb1.item_clsno,2)=t_bd_item_cls.item_clsno
                                        where 1=1 and len(t_bd_item_cls.item_clsno)=2 {2}
                                        group by t_bd_item_cls.item_clsname {1} "
                );
            StringBuilder condtionStr = new StringBuilder();
            // Nothing is ever appended to havingStr, so {2} is always empty.
            StringBuilder havingStr = new StringBuilder();
            //默认表 t_bd_item_info
            // 默认表 t_da_jxc_daysum
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                condtionStr.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                condtionStr.Append(" AND t_bd_item_info.item_brand like @item_brand");
            }


            // The grant text is spliced into the SQL unchanged, so it must already be valid SQL.
            var strBranchInfo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch filter. Any other operator with an empty grant gets
            // 1=2, which sets every category value to 0 instead of removing rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(strBranchInfo))
                    {
                        // A header branch sees sales of branches under that header, and of the
                        // granted branch when its trade_type is 1. Any other branch sees only rows
                        // whose first four branch_no characters equal the grant.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            condtionStr.AppendFormat(@" AND left(t_da_jxc_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", strBranchInfo);
                        }
                        else
                            condtionStr.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4)={0}", strBranchInfo);
                    }
                    else
                        condtionStr.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    // For an area login at 0000, sales from granted branches count, minus any
                    // branch whose trade_type is 1.
                    if (!string.IsNullOrEmpty(strBranchInfo))
                    {
                        condtionStr.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN({0})", strBranchInfo);
                        // 4.1.6 新增排除加盟商
                        condtionStr.Append(" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        condtionStr.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    // 4.1.6 添加管理公司门店判断
                    if (!string.IsNullOrEmpty(strBranchInfo))
                    {
                        // The grant text only has to be non-empty here. Branches whose header is
                        // not 0000, or whose trade_type is 1, are excluded.
                        condtionStr.Append(" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        condtionStr.Append(" AND 1=2");
                }
            }

            // The template has no {3}, so three arguments fill it: the filters, the HAVING and the
            // empty outer filter.
            string strResult = string.Format(templateSql.ToString(), condtionStr, strHaving, havingStr);
            return strResult;

        }
 
    }

}
