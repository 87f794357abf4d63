/*
 * Builds the category report query. Each class in t_bd_item_cls whose code has the requested
 * length is left-joined to three grouped subqueries over daily sales rows: the month of @operdate
 * (B), the same month a year earlier (C) and the previous month (D). Item class codes are cut to
 * that length in the join, so sales roll up to the class at the chosen level. GetSqlString adds
 * request filters, branch rights and data rights, and GetParams supplies @operdate, the optional
 * branch filters and an @item_clsno_len that is always present. The file also declares the row DTO
 * with the class code and name.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 品类汇总--应用服务。
    /// </summary>
    public class RptClsBrandSaleAnalysisClsAppService : BaseReportAppService<RptClsBrandSaleAnalysisClsDTO>
    {

        #region 构建sql语句
        /// <summary>
        /// 获取需要查询的sql
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The text is later used as a format string: {0}, {1} and {2} each receive the same
            // WHERE clause, so literal braces in the SQL must be doubled. The "and a.oper_date"
            // lines after each placeholder rely on that clause starting with WHERE 1=1. Each month
            // window starts at the first day of @operdate's month, found by subtracting the day
            // number minus one, e.g. day 17 minus 16 days.
            StringBuilder sbSql = new StringBuilder();
            // Every growth value and rate uses the same zero-base rule. With a base of 0 the
            // growth is the current figure and the rate is 1 or 0; otherwise the rate is (current
            // - base) / base, so 90 against 60 gives 30 and 0.5. soposRate tests the
            // wholesale-inclusive amount before dividing, so an amount of 0 gives 0 instead of a
            // divide-by-zero error. substring(b.item_clsno, 1, @item_clsno_len) maps each item to
            // its class at that level: with length 4, an item class 010203 joins class 0102. The
            // outer where keeps only classes of exactly that length that have nonzero sales.
            sbSql.Append(@"select 
	                               --品类编码
	                               A.item_clsno, 
	                               --品类名称
	                               A.item_clsname,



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
	                               when 0 then isnull(B.thisMonth_amt,0)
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
	                               when 0 then  isnull(B.thisMonth_profitamt,0) 
	                               else ( isnull(B.thisMonth_profitamt,0) - isnull(C.sameMonth_profitamt,0))
	                               end as samemonth_paratVal,

	                               --毛利同比增长率
                                   case isnull(C.sameMonth_profitamt,0) 
	                               when 0 then (case isnull(B.thisMonth_profitamt,0) when 0 then 0 else 1 end ) 
	                               else ( isnull(B.thisMonth_profitamt,0) - isnull(C.sameMonth_profitamt,0)) /  isnull(C.sameMonth_profitamt,0)  
	                               end as samemonth_parat,


                                   --本月毛利率
	                               case isnull(B.thisMonth_soposAmt,0)
	                               when 0 then 0
	                               else isnull(B.thisMonth_profit_rate,0)/isnull(B.thisMonth_soposAmt,0) end as thisMonth_soposRate,

	                               --上月毛利率
	                               case isnull(D.prevMonth_soposAmt,0)
	                               when 0 then 0
	                               else isnull(D.prevMonth_profit_rate,0)/isnull(D.prevMonth_soposAmt,0) end as prevMonth_soposRate,

	                               --上年毛利率
	                               case isnull(C.sameMonth_soposAmt,0)
	                               when 0 then 0
	                               else isnull(C.sameMonth_profit_rate,0)/isnull(C.sameMonth_soposAmt,0) end as sameMonth_soposRate

                    from t_bd_item_cls A
	                    left join (
			                       select c.item_clsno,
					                      ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0))), 0) AS thisMonth_amt ,--销售金额
					                      ISNULL(SUM((ISNULL(avg_cost_amt,0)-(ISNULL(a.pos_send_qty,0)*ISNULL(a.cost_price,0))   )), 0) AS thisCost_amt ,--销售成本
					                      ISNULL(SUM(ISNULL(a.pos_qty,0) + ISNULL(a.pos_send_qty,0)- ISNULL(a.pos_ret_qty,0)), 0) AS thisMonth_qty,--销售数量
					                      ISNULL( SUM(ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) - ( ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0) ) * ISNULL(a.cost_price,0) ),0) 
					                      AS thisMonth_profitamt,--销售毛利
                                          ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0)+ISNULL(so_amt,0))), 0) AS thisMonth_soposAmt,--金额（包含批发）
					                      SUM(ISNULL(avg_profit_amt,0)) AS thisMonth_profit_rate --毛利（包含批发）
				                      from t_da_jxc_daysum a 
					                       left join t_bd_item_info b on a.item_no = b.item_no
					                       left join t_bd_item_cls c  on c.item_clsno = substring(b.item_clsno,1,@item_clsno_len)
					                       left join t_bd_branch_info d on a.branch_no=d.branch_no
				                      {0} 
                                           and a.oper_date >= convert(char(10),dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate),120)
                                           and a.oper_date <  convert(char(10),dateAdd(month,1,dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate)),120)
                                      group by c.item_clsno 
			                      ) as B 
	                    on A.item_clsno = B.item_clsno
	                    left join (
			                       select c.item_clsno,
					                     ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0))), 0) AS sameMonth_amt ,--销售金额
					                     ISNULL(SUM((ISNULL(avg_cost_amt,0)-(ISNULL(a.pos_send_qty,0)*ISNULL(a.cost_price,0))   )), 0) AS sameCost_amt ,--销售成本
					                     ISNULL(SUM(ISNULL(a.pos_qty,0) + ISNULL(a.pos_send_qty,0)- ISNULL(a.pos_ret_qty,0)), 0) AS sameMonth_qty,--销售数量
					                     ISNULL( SUM(ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) - ( ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0) ) * ISNULL(a.cost_price,0) ),0) 
					                     AS sameMonth_profitamt,--毛利
                                         ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0)+ISNULL(so_amt,0))), 0) AS sameMonth_soposAmt,--金额（包含批发）
					                     SUM(ISNULL(avg_profit_amt,0)) AS sameMonth_profit_rate --毛利（包含批发）
			                       from t_da_jxc_daysum a 
					                    left join t_bd_item_info b on a.item_no = b.item_no
					                    left join t_bd_item_cls c  on c.item_clsno = substring(b.item_clsno,1,@item_clsno_len)
					                    left join t_bd_branch_info d on a.branch_no=d.branch_no
			                       {1} 
                                        and a.oper_date >= convert(char(10),dateAdd(Year,-1,dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate)),120)
                                        and a.oper_date <  convert(char(10),dateAdd(Year,-1,dateAdd(month,1,dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate))),120)
                                   group by c.item_clsno 
			                    ) as C 
	                    on A.item_clsno = C.item_clsno
	                    left join (
			                       select c.item_clsno,
					                     ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0))), 0) AS prevMonth_amt ,
					                     ISNULL(SUM((ISNULL(avg_cost_amt,0)-(ISNULL(a.pos_send_qty,0)*ISNULL(a.cost_price,0))   )), 0) AS prevCost_amt ,--销售成本
					                     ISNULL(SUM(ISNULL(a.pos_qty,0) + ISNULL(a.pos_send_qty,0)- ISNULL(a.pos_ret_qty,0)), 0)  AS prevMonth_qty,
					                     ISNULL( SUM(ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) - ( ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0) ) * ISNULL(a.cost_price,0) ),0) 
			    		                     AS prevMonth_profitamt,
                                         ISNULL(SUM((ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0)+ISNULL(so_amt,0))), 0) AS prevMonth_soposAmt,--金额（包含批发）
					                     SUM(ISNULL(avg_profit_amt,0)) AS prevMonth_profit_rate --毛利（包含批发）
			                       from t_da_jxc_daysum a 
					                    left join t_bd_item_info b on a.item_no = b.item_no
					                    left join t_bd_item_cls c  on c.item_clsno = substring(b.item_clsno,1,@item_clsno_len)
					                    left join t_bd_branch_info d on a.branch_no=d.branch_no
			                       {2} 
                                        and a.oper_date >= convert(char(10),dateAdd(month,-1,convert(char(10),dateAdd(day,  -(DATEPART(day, @operdate) - 1), @operdate),120)),120)
                                        and a.oper_date < convert(char(10),dateAdd(day,  -(DATEPART(day, @operdate) - 1), @operdate),120)
                                   group by c.item_clsno 
			                     ) as D 
	                    on A.item_clsno = D.item_clsno
                    where len(A.item_clsno) = @item_clsno_len  
                          and ((thisMonth_qty IS NOT NULL AND thisMonth_qty<>0) 
                                OR (prevMonth_qty IS NOT NULL AND prevMonth_qty<>0) 
                                OR (sameMonth_amt IS NOT NULL AND sameMonth_amt<>0)) ");

            // Holds AND clauses for the three subqueries, where a, b and d name the daily row, the
            // item and the branch.
            StringBuilder sbWhere = new StringBuilder();

            // Emitted under the same test GetParams uses to add @branch_no, so the clause never
            // refers to a missing parameter.
            if (conditions.Keys.Contains("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.branch_no like @branch_no ");
            }
            // Prefix match on the branch class code via the % added in GetParams.
            if (conditions.Keys.Contains("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND d.branch_clsno like @branch_area ");
            }

            // The accessible-branch text is placed into the SQL as it stands. An empty result adds
            // 1=2 in every non-admin case below, so no rows come back.
            string branchGrant = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // Operator id 1001 gets no branch clauses; other operators are filtered by the branch
            // they are logged in at.
            if (currentOperId != "1001")
            {
                // Outside branch 0000, a branch header sees branches whose branch_header equals
                // the granted value, plus the trade_type 1 branch with that number. Any other
                // branch sees only its granted number.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchGrant))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbWhere.AppendFormat(" AND a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchGrant);
                        }
                        else 
                        { 
                            sbWhere.AppendFormat(" AND a.branch_no={0}", branchGrant);
                        }
                    }
                    else sbWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    // Branch 0000 with an area login: the granted list limits rows, and trade_type
                    // 1 branches are excluded.
                    if (!string.IsNullOrEmpty(branchGrant))
                    {
                        sbWhere.AppendFormat(" AND a.branch_no IN({0})", branchGrant);
                        sbWhere.Append(" AND a.branch_no NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else sbWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    // Branch 0000 otherwise: the list is only checked for emptiness, and branches
                    // with a header other than 0000 or with trade_type 1 are excluded.
                    if (!string.IsNullOrEmpty(branchGrant))
                    {
                        sbWhere.Append(" AND a.branch_no NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else sbWhere.Append(" AND 1=2");
                }
            }

            DataRightType type; string val;
            bool usePriceAuthority = UsePriceDataAuthorization();
            // CheckDataGrant fills type and val through out parameters. It runs even when data
            // authorization is off, in which case its result is ignored.
            bool checkBrandGrant = CheckDataGrant(currentOperId, out type, out val);
            // With authorization on, an operator without a grant gets 1=2 and an empty report.
            // Grant types other than BrandAuth and CategoryAuth add nothing.
            if (usePriceAuthority)
            {
                if (checkBrandGrant)
                {
                    if (type == DataRightType.BrandAuth)
                    {
                        // A value of 1 for brand_one_level_6bit means exact brand codes; otherwise
                        // brands match on their first two or first one characters.
                        var isOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (isOneLevel == "1")
                        {
                            sbWhere.AppendFormat(" AND (b.item_brand IN({0})) ", val);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", val);
                        }

                    }
                    else if (type == DataRightType.CategoryAuth)
                    {
                        // This clause goes onto the outer query rather than the subqueries. It
                        // extends the trailing where and tests the report's own class code
                        // A.item_clsno, so it must be appended after the full query text.
                        sbSql.AppendFormat(" AND (left(A.item_clsno,2) IN({0}) OR left(A.item_clsno,1) IN({0})) ", val);
                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }
            }

            // With no clauses the text is WHERE 1=1 alone. Either way it begins the WHERE that the
            // date bounds in each subquery extend.
            string strWhere = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : " WHERE 1=1";
            // The same condition fills all three subqueries, so the current, last-year and
            // previous-month figures are filtered alike.
            var sql = string.Format(sbSql.ToString(), strWhere, strWhere, strWhere);

            return sql;
        }
        /// <summary>
        /// Totals sum only the twelve additive base figures; growth values and ratios are not
        /// summable and stay out.
        /// </summary>
        protected override string GetSumSqlString()
        {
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
                    SUM(sameMonth_profitamt) AS sameMonth_profitamt"
            ;
        }
        /// <summary>
        /// Default sort is the class code column of the outer select.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }
        #endregion

        #region 获取条件参数
        /// <summary>
        /// 获取查询SQL的条件参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Built per call. @operdate and @item_clsno_len are always added because the query
            // uses both unconditionally.
            var pars = new List<SqlParameter>();
            string day;
            // A missing or blank business date becomes today as yyyy-MM-dd; a given one is passed
            // untrimmed.
            if (conditions.ContainsKey("operdate") && !string.IsNullOrEmpty(conditions["operdate"].ToObject<string>().Trim())) 
                day = conditions["operdate"].ToObject<string>();
            else
                day = DateTime.Now.ToString("yyyy-MM-dd");

            pars.Add(new SqlParameter("@operdate",day));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) 
            {
                // The % turns the branch code into a LIKE prefix, e.g. 01 becomes 01%.
                pars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            // The level is doubled into a prefix length: 3 becomes 6, and a missing or blank level
            // gives 2. Text that is not a whole number makes Convert.ToInt32 throw.
            bool hasClsnoLen = conditions.ContainsKey("item_clsno_len") && !string.IsNullOrEmpty(conditions["item_clsno_len"].ToObject<string>().Trim());
            pars.Add(new SqlParameter("@item_clsno_len", hasClsnoLen ? Convert.ToInt32(conditions["item_clsno_len"].ToObject<string>()) * 2 : 2));
            return pars;
        }
        #endregion
    }

    /// <summary>
    /// 用于呈现报表列表的DTO类。
    /// </summary>
    public class RptClsBrandSaleAnalysisClsDTO : RptClsBrandSaleAnalysisBaseDTO
    {

        public string item_clsno { get; set; }

        public string  item_clsname { get; set; }
    }
}
