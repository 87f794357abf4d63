/*
 * Builds the brand report query from every brand in t_bd_item_brand. Each brand is left-joined to
 * three grouped subqueries over daily sales rows: the month of @operdate (B), the same month a
 * year earlier (C) and the previous month (D). The outer select turns these into quantities,
 * amounts, costs, profits, growth values and rates per brand. GetSqlString assembles one condition
 * from the request filters, the operator's branch rights and brand or category data rights, and
 * places that same text into each subquery. GetParams supplies the @operdate, @branch_no and
 * @branch_area values that the query and condition refer to.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Base.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 品牌销售分析.品牌
    /// </summary>
    public class RptClsBrandSaleAnalysisBrandAppService : BaseReportAppService<RptClsBrandSaleAnalysisBrandDTO>
    {
        #region 重写方法
        /// <summary>
        /// 条件SQL
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The text built here is later used as a format string whose {0}, {1} and {2} each
            // receive the same condition, so any literal brace added to the SQL must be doubled.
            // Each placeholder is followed by "and a.oper_date", which is why the condition always
            // starts with WHERE 1=1. dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate)
            // steps back to the first of the month, e.g. day 17 minus 16 days gives day 1. B runs
            // from there to the next month's first day, C covers that range one year back, and D
            // covers the month before.
            StringBuilder sb = new StringBuilder();
            #region SQL
            // Every source figure is wrapped in isnull because a brand with no rows in a subquery
            // gets nulls from the left join. A growth value falls back to the current figure when
            // the base is 0. A rate is (current - base) / base, or 1 or 0 when the base is 0:
            // current 120 and previous 100 give 20 and 0.2, current 5 and previous 0 give 5 and 1.
            // The final where keeps a brand only if this or last month's quantity, or last year's
            // amount, is nonzero.
            sb.Append(@"select 
	                               --品牌编码
	                               A.item_brand, 
	                               --品牌名称
	                               A.item_brandname,



	                               --本月数量
                                   isnull(B.thisMonth_qty,0) as thisMonth_qty,
	                               --上月数量
                                   isnull(D.prevMonth_qty,0) AS prevMonth_qty,
	                               --上年数量
                                   isnull(C.sameMonth_qty,0) as sameMonth_qty,

	                               --数量环比增长值（月）
                                   case isnull(D.prevMonth_qty,0) 
	                               when 0 then isnull(B.thisMonth_qty,0)
	                               else ( isnull(B.thisMonth_qty,0) - isnull(D.prevMonth_qty,0)) 
	                               end as thismonth_growQty,

	                               --数量环比增长率（月）
                                   case isnull(D.prevMonth_qty,0) 
	                               when 0 then (case isnull(B.thisMonth_qty,0) when 0 then 0 else 1 end ) 
	                               else ( isnull(B.thisMonth_qty,0) - isnull(D.prevMonth_qty,0)) /  isnull(D.prevMonth_qty,0)  
	                               end as thismonth_rateQty,

	   
	                               --数量同比增长值（年）
                                   case isnull(C.sameMonth_qty,0) 
	                               when 0 then isnull(B.thisMonth_qty,0)
	                               else ( isnull(B.thisMonth_qty,0) - isnull(C.sameMonth_qty,0)) 
	                               end as samemonth_growQty,

	                               --数量同比增长率（年）
                                   case isnull(C.sameMonth_qty,0) 
	                               when 0 
	                               then (case isnull(B.thisMonth_qty,0) when 0 then 0 else 1 end ) 
	                               else ( isnull(B.thisMonth_qty,0) - isnull(C.sameMonth_qty,0)) /  isnull(C.sameMonth_qty,0)  
	                               end as samemonth_rateQty,

	   

	   
	                               --本月金额
                                   isnull(B.thisMonth_amt,0) as thisMonth_amt,
	                               --上月金额
                                   isnull(D.prevMonth_amt,0) AS prevMonth_amt,
	                               --上年金额
                                   isnull(C.sameMonth_amt,0) as sameMonth_amt,
	   
	                               --金额环比增长值（月）
                                   case isnull(D.prevMonth_amt,0) 
	                               when 0 then  isnull(B.thisMonth_amt,0)
	                               else ( isnull(B.thisMonth_amt,0) - isnull(D.prevMonth_amt,0))
	                               end as thismonth_growAmt,
	                               --金额环比增长率（月）
                                   case isnull(D.prevMonth_amt,0) 
	                               when 0 then (case isnull(B.thisMonth_amt,0) when 0 then 0 else 1 end ) 
	                               else ( isnull(B.thisMonth_amt,0) - isnull(D.prevMonth_amt,0)) /  isnull(D.prevMonth_amt,0)  
	                               end as thismonth_ratAmt,

	                               --金额同比增长值（年）
                                   case isnull(C.sameMonth_amt,0) 
	                               when 0 then isnull(B.thisMonth_amt,0)
	                               else ( isnull(B.thisMonth_amt,0) - isnull(C.sameMonth_amt,0))  
	                               end as samemonth_growAmt,
	                               --金额同比增长率（年）
                                   case isnull(C.sameMonth_amt,0) 
	                               when 0 
	                               then (case isnull(B.thisMonth_amt,0) when 0 then 0 else 1 end ) 
	                               else ( isnull(B.thisMonth_amt,0) - isnull(C.sameMonth_amt,0)) /  isnull(C.sameMonth_amt,0)  
	                               end as samemonth_ratAmt,

	   

	                               --本月成本
	                               isnull(B.thisCost_amt,0) as thisCost_amt,
	                               --上月成本
	                               isnull(D.prevCost_amt,0) as prevCost_amt,
	                               --上年成本
	                               isnull(C.sameCost_amt,0) as sameCost_amt,




	                               --本月毛利
                                   isnull(B.thisMonth_profitamt,0) as thisMonth_profitamt, 
	                               --上月毛利
                                   isnull(D.prevMonth_profitamt,0) AS prevMonth_profitamt,
	                               --上年毛利
                                   isnull(C.sameMonth_profitamt,0) as sameMonth_profitamt,

	   
	                               --毛利环比增长值
                                   case isnull(D.prevMonth_profitamt,0) 
	                               when 0 then isnull(B.thisMonth_profitamt,0)
	                               else ( isnull(B.thisMonth_profitamt,0) - isnull(D.prevMonth_profitamt,0))  
	                               end as thismonth_paratVal,

	                               --毛利环比增长率
                                   case isnull(D.prevMonth_profitamt,0) 
	                               when 0 then (case isnull(B.thisMonth_profitamt,0) when 0 then 0 else 1 end ) 
	                               else ( isnull(B.thisMonth_profitamt,0) - isnull(D.prevMonth_profitamt,0)) /  isnull(D.prevMonth_profitamt,0)  
	                               end as thismonth_parat,

	                               --毛利同比增长值
                                   case isnull(C.sameMonth_profitamt,0) 
	                               when 0 then isnull(B.thisMonth_profitamt,0)
	                               else ( isnull(B.thisMonth_profitamt,0) - isnull(C.sameMonth_profitamt,0))
	                               end as samemonth_paratVal,

	                               --毛利同比增长率
                                   case isnull(C.sameMonth_profitamt,0) 
	                               when 0 then (case isnull(B.thisMonth_profitamt,0) when 0 then 0 else 1 end ) 
	                               else ( isnull(B.thisMonth_profitamt,0) - isnull(C.sameMonth_profitamt,0)) /  isnull(C.sameMonth_profitamt,0)  
	                               end as samemonth_parat,


                                   --本月毛利率
	                               case isnull(B.thisMonth_profit_rate,0)
	                               when 0 then 0
	                               else isnull(isnull(B.thisMonth_profit_rate,0)/nullif(isnull(B.thisMonth_soposAmt,0),0),0) end as thisMonth_soposRate,

	                               --上月毛利率
	                               case isnull(D.prevMonth_profit_rate,0)
	                               when 0 then 0
	                               else isnull(isnull(D.prevMonth_profit_rate,0)/nullif(isnull(D.prevMonth_soposAmt,0),0),0) end as prevMonth_soposRate,

	                               --上年毛利率
	                               case isnull(C.sameMonth_profit_rate,0)
	                               when 0 then 0
	                               else isnull(isnull(C.sameMonth_profit_rate,0)/nullif(isnull(C.sameMonth_soposAmt,0),0),0) end as sameMonth_soposRate

                    from t_bd_item_brand A
	                    left join (
			                      select c.item_brand,
				                      ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0))), 0) AS thisMonth_amt ,--销售金额
				                      ISNULL(SUM((ISNULL(avg_cost_amt,0)-(ISNULL(a.pos_send_qty,0)*ISNULL(a.cost_price,0))   )), 0) AS thisCost_amt ,--销售成本
				                      ISNULL(SUM(ISNULL(a.pos_qty,0) + ISNULL(a.pos_send_qty,0)- ISNULL(a.pos_ret_qty,0)), 0) AS thisMonth_qty,--销售数量
				                      ISNULL( SUM(ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) - ( ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0) ) * ISNULL(a.cost_price,0) ),0) 
				                      AS thisMonth_profitamt,--销售毛利
                                      ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0)+ISNULL(so_amt,0))), 0) AS thisMonth_soposAmt,--金额（包含批发）
				                      SUM(ISNULL(avg_profit_amt,0)) AS thisMonth_profit_rate --毛利（包含批发）
		                              from t_da_jxc_daysum a 
				                       left join t_bd_item_info b on a.item_no = b.item_no
				                       left join t_bd_item_brand c  on c.item_brand = b.item_brand
				                       left join t_bd_branch_info d on a.branch_no=d.branch_no
		                              {0} 
                                       and a.oper_date >= convert(char(10),dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate),120)
                                       and a.oper_date <  convert(char(10),dateAdd(month,1,dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate)),120)
                                  group by c.item_brand 
		                      ) as B 
	                    on A.item_brand = B.item_brand
	                    left join (
			                       select c.item_brand,
				                     ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0))), 0) AS sameMonth_amt ,--销售金额
				                     ISNULL(SUM((ISNULL(avg_cost_amt,0)-(ISNULL(a.pos_send_qty,0)*ISNULL(a.cost_price,0))   )), 0) AS sameCost_amt ,--销售成本
				                     ISNULL(SUM(ISNULL(a.pos_qty,0) + ISNULL(a.pos_send_qty,0)- ISNULL(a.pos_ret_qty,0)), 0) AS sameMonth_qty,--销售数量
				                     ISNULL( SUM(ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) - ( ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0) ) * ISNULL(a.cost_price,0) ),0) 
				                     AS sameMonth_profitamt,--毛利
                                     ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0)+ISNULL(so_amt,0))), 0) AS sameMonth_soposAmt,--金额（包含批发）
				                     SUM(ISNULL(avg_profit_amt,0)) AS sameMonth_profit_rate --毛利（包含批发）
	                               from t_da_jxc_daysum a 
				                    left join t_bd_item_info b on a.item_no = b.item_no
				                    left join t_bd_item_brand c  on c.item_brand = b.item_brand
				                    left join t_bd_branch_info d on a.branch_no=d.branch_no
	                               {1} 
                                    and a.oper_date >= convert(char(10),dateAdd(Year,-1,dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate)),120)
                                    and a.oper_date <  convert(char(10),dateAdd(Year,-1,dateAdd(month,1,dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate))),120)
                               group by c.item_brand 
		                    ) as C 
	                    on A.item_brand = C.item_brand
	                    left join (
			                       select c.item_brand,
				                     ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0))), 0) AS prevMonth_amt ,
				                     ISNULL(SUM((ISNULL(avg_cost_amt,0)-(ISNULL(a.pos_send_qty,0)*ISNULL(a.cost_price,0))   )), 0) AS prevCost_amt ,--销售成本
				                     ISNULL(SUM(ISNULL(a.pos_qty,0) + ISNULL(a.pos_send_qty,0)- ISNULL(a.pos_ret_qty,0)), 0)  AS prevMonth_qty,
				                     ISNULL( SUM(ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) - ( ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0) ) * ISNULL(a.cost_price,0) ),0) 
				    		                     AS prevMonth_profitamt,
                                     ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0)+ISNULL(so_amt,0))), 0) AS prevMonth_soposAmt,--金额（包含批发）
				                     SUM(ISNULL(avg_profit_amt,0)) AS prevMonth_profit_rate --毛利（包含批发）
	                               from t_da_jxc_daysum a 
				                    left join t_bd_item_info b on a.item_no = b.item_no
				                    left join t_bd_item_brand c  on c.item_brand = b.item_brand
				                    left join t_bd_branch_info d on a.branch_no=d.branch_no
	                               {2} 
                                    and a.oper_date >= convert(char(10),dateAdd(month,-1,convert(char(10),dateAdd(day,  -(DATEPART(day, @operdate) - 1), @operdate),120)),120)
                                    and a.oper_date < convert(char(10),dateAdd(day,  -(DATEPART(day, @operdate) - 1), @operdate),120)
                               group by c.item_brand 
		                     ) as D 
	                    on A.item_brand = D.item_brand

                    where ((thisMonth_qty IS NOT NULL AND thisMonth_qty<>0) OR (prevMonth_qty IS NOT NULL AND prevMonth_qty<>0) OR (sameMonth_amt IS NOT NULL AND sameMonth_amt<>0)) ");
            #endregion
            #region 条件
            // Collects the text shared by all three subqueries. It may refer to a, b and d because
            // each subquery uses those aliases for the daily rows, the item and the branch.
            StringBuilder sbCondition = new StringBuilder();
            // Emitted under the same test GetParams uses to add @branch_no, so the placeholder and
            // its value are always both present or both absent.
            if (conditions.Keys.Contains("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.branch_no like @branch_no ");
            }
            // Filters on the branch class code, matched as a prefix through the % that GetParams
            // appends.
            if (conditions.Keys.Contains("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND d.branch_clsno like @branch_area ");
            }
            #endregion

            #region 权限相关代码
            //总部的操作员、门店的单据员都要根据操作员是否是地区来判定
            string grantedBranchList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true); //可访问门店列表

            // The default admin operator skips branch filtering entirely. For other operators, the
            // accessible-branch text from GetGrantBranch is inserted into the SQL as it stands,
            // and an empty result adds 1=2 so the report returns no rows.
            if (currentOperId != Domain.Base.Contract.Constant.DefaultAdminUserID)
            {
                // Outside headquarters, a branch header sees branches whose branch_header equals
                // the granted value, plus a trade_type 1 branch with that exact number. Any other
                // branch sees only rows whose branch number equals the granted value.
                if (currentBranchNo != BranchConst.HeadQuarters)
                {
                    if (!string.IsNullOrEmpty(grantedBranchList))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbCondition.AppendFormat(@" AND a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantedBranchList);
                        }
                        else
                        {
                            // Here the granted value is compared with = rather than IN, so it
                            // stands for a single branch.
                            sbCondition.AppendFormat(" AND a.branch_no={0}", grantedBranchList);
                        }

                    }
                    else
                        sbCondition.Append(" AND 1=2");
                }
                else if (currentBranchNo == BranchConst.HeadQuarters && isAreaLogin)
                {
                    // Headquarters with an area login: rows are limited to the granted list, and
                    // trade_type 1 branches are excluded.
                    if (!string.IsNullOrEmpty(grantedBranchList))
                    {
                        sbCondition.AppendFormat(" AND a.branch_no IN({0})", grantedBranchList);
                        sbCondition.Append(" AND a.branch_no NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        sbCondition.Append(" AND 1=2");

                }
                else if (currentBranchNo == BranchConst.HeadQuarters)
                {
                    // Plain headquarters login: the granted list is only tested for emptiness.
                    // Rows from branches with a header other than 0000, or of trade_type 1, are
                    // left out.
                    if (!string.IsNullOrEmpty(grantedBranchList))
                        sbCondition.Append(" AND a.branch_no NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    else
                        sbCondition.Append(" AND 1=2");
                }
            }
            #endregion

            #region 品牌权限
            // Only a starting value; CheckDataGrant overwrites both grantType and grantContent
            // through its out parameters.
            DataRightType grantType = new DataRightType();
            string grantContent = "";
            bool usePriceDataAuth = UsePriceDataAuthorization();
            // CheckDataGrant runs whether or not data authorization is enabled, but its result
            // only matters when usePriceDataAuth is true.
            bool checkDataGrant = CheckDataGrant(currentOperId, out grantType, out grantContent);
            string brandOneLevel;
            // With data authorization on, an operator without a grant gets 1=2 and no rows. A
            // grant of a type other than Brand or Category adds no filter.
            if (usePriceDataAuth)
            {
                if (checkDataGrant)
                {
                    // Brand grants filter on the item's brand code b.item_brand, so items are kept
                    // or dropped before the B, C and D groupings.
                    if (grantType == DataRightType.Brand)
                    {
                        // This setting decides how brand codes in grantContent are matched. A
                        // value of 1 means exact codes; anything else (default 0) matches the
                        // first two or first one characters of the item's brand.
                        brandOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandOneLevel == "1")
                        {
                            sbCondition.AppendFormat(" AND (b.item_brand IN({0})) ", grantContent);
                        }
                        else
                        {
                            sbCondition.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", grantContent);
                        }
                    }
                    else if (grantType == DataRightType.Category)
                    {
                        // Category grants match the first two or first one characters of the
                        // item's class code, filtering the daily rows before they are grouped by
                        // brand.
                        sbCondition.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", grantContent);
                    }

                }
                else
                {
                    sbCondition.Append(" AND 1=2");
                }
            }
            #endregion

            // With no collected clauses the result is just WHERE 1=1; otherwise the AND clauses
            // follow it.
            string sql = string.Format(sbCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition.ToString()) : "WHERE 1=1");
            // The same condition fills all three subqueries, so current, last-year and
            // previous-month figures are restricted alike.
            string sqlStr = string.Format(sb.ToString(), sql, sql, sql);
            return sqlStr;
        }

        /// <summary>
        /// 合计SQL
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals cover only the twelve base figures. Growth values and ratios are left out
            // because summing per-row ratios would not give the ratio of the totals.
            return @"
                    SUM(thisMonth_qty) AS thisMonth_qty,
                    SUM(prevMonth_qty) AS prevMonth_qty,
                    SUM(sameMonth_qty) AS sameMonth_qty,
                    SUM(thisMonth_amt) AS thisMonth_amt,
                    SUM(prevMonth_amt) AS prevMonth_amt,
                    SUM(sameMonth_amt) AS sameMonth_amt,
                    SUM(thisCost_amt) AS thisCost_amt,
                    SUM(prevCost_amt) AS prevCost_amt,
                    SUM(sameCost_amt) AS sameCost_amt,

                    SUM(thisMonth_profitamt) AS thisMonth_profitamt,
                    SUM(prevMonth_profitamt) AS prevMonth_profitamt,
                    SUM(sameMonth_profitamt) AS sameMonth_profitamt";
        }

        /// <summary>
        /// Default sort column; it names a column of the outer select.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_brand";
        }
        /// <summary>
        /// 查询条件参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Built fresh per call; only @operdate is always present.
            List<System.Data.SqlClient.SqlParameter> lstParams = new List<System.Data.SqlClient.SqlParameter>();

            string operdate;
            // Today's date as yyyy-MM-dd is used when no business date is given or it is blank.
            // Otherwise the text is passed untrimmed, and SQL Server converts it where the date
            // functions use it.
            if (conditions.ContainsKey("operdate") && !string.IsNullOrEmpty(conditions["operdate"].ToObject<string>().Trim()))
            {
                operdate = conditions["operdate"].ToObject<string>();
            }
            else
            {
                operdate = DateTime.Now.ToString("yyyy-MM-dd");
            }
            lstParams.Add(new System.Data.SqlClient.SqlParameter("@operdate", operdate));
            // Added only when the query text contains the matching LIKE clause. The % makes the
            // code a prefix, e.g. 01 becomes 01% and matches 0101 and 0123.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                lstParams.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // Same prefix rule for the branch class code matched against d.branch_clsno.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                lstParams.Add(new System.Data.SqlClient.SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            return lstParams;
        }
        #endregion
    }
}
