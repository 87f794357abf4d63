/*
 * Builds the SQL text for a chart of net sales per brand over a date range, where each name/value
 * row is a brand and its summed sales less returns. GetSqlString fills a template with four
 * pieces: sales filters inside the subquery, an optional HAVING that drops non-positive totals, an
 * outer brand-row filter, and the join rule. The brand_one_level_6bit setting picks the last two.
 * The operator's branch access becomes further subquery filters before the text is returned.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class ChartBigBrandSaleAnalysisAppService : BaseChartAppService<BaseChartWithNotCategoryDecDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, 
            string currentBranchNo, 
            string currentBranchTradeType, 
            bool isAreaLogin,
            string currentAreaNo)
        {
            StringBuilder templateSql = new StringBuilder();

            string strHaving = string.Empty;
            // With noZero set, brands whose net total is zero or below are dropped. Because ISNULL
            // turns a brand without sales into 0, those brands disappear too.
            if (conditions.ContainsKey("noZero"))
            {
                bool noZero = conditions["noZero"].ToObject<bool>();
                if (noZero)
                {
                    strHaving = " having(SUM(ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0)))>0 ";
                }
            }
            // The filters ({0}) sit inside the subquery so that a left join still keeps brands
            // without sales; {2} keeps, in the default mode, only the two-character brand rows.
            templateSql.Append(
                       @" select t_bd_item_brand.item_brandname as name,SUM(ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0)) as value
                                        from  t_bd_item_brand  
                                        left join 
                                        (
	                                        select pos_amt,pos_ret_amt,item_brand 
                                            from  t_da_jxc_daysum 
                                            join t_bd_item_info on t_da_jxc_daysum.item_no=t_bd_item_info.item_no
	                                        where oper_date between  @beginDate and @endDate {0}
                                        ) tb1
                                        on  {3} 
                                        where 1=1 {2}
                                        group by t_bd_item_brand.item_brandname {1} "
                   );
            ISysSettingService l_SysSetService = new SysSettingService();
            // When the setting is off, a sale's brand code is cut to its first two characters, so
            // an item brand 0103 counts under brand row 01. When it is on, codes must match
            // exactly.
            bool run = l_SysSetService.ShowSysVarId("brand_one_level_6bit");
            string strOnBrand = "left(tb1.item_brand,2)=t_bd_item_brand.item_brand";
            if (run) //品牌二级模式 true 判断:第二级  false 判断 第一级
            {
                strOnBrand = "tb1.item_brand=t_bd_item_brand.item_brand";
            }

            StringBuilder condtionStr = new StringBuilder();
            StringBuilder havingStr = new StringBuilder();
            // The length filter reaches the outer where through {2}, so it narrows which brand
            // rows are listed, not which sales are counted. In exact-match mode every brand row is
            // listed.
            if (!run)
            {
                havingStr.Append(" and len(t_bd_item_brand.item_brand)=2");
            }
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


            // The grant text is spliced into the SQL as it is, so it must already be a valid SQL
            // value or list.
            var strBranchInfo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips every branch filter below. For anyone else, an empty grant adds
            // 1=2; since the filters sit inside the subquery, every brand is then listed at 0
            // rather than no rows, unless noZero removes them.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(strBranchInfo))
                    {
                        // For a header branch, sales count from branches under that header, plus
                        // the granted branch itself when its trade_type is 1. Any other branch
                        // matches on the first four characters of branch_no.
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
                        // Here the grant text is only tested for emptiness. Sales from branches
                        // whose header is not 0000, or whose trade_type is 1, are excluded.
                        condtionStr.Append(" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        condtionStr.Append(" AND 1=2");
                }
            }

            // Placeholder order matters: {0} takes the filters, {1} the HAVING, {2} the outer
            // brand filter and {3} the join rule.
            string strResult = string.Format(templateSql.ToString(), condtionStr, strHaving, havingStr, strOnBrand);
            return strResult;

        }

    }
}
