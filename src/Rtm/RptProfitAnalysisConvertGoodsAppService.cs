/*
 * Produces the combined-item profit report. GetSPSqlString runs stored procedure
 * pr_rpt_combine_item_total with the date, branch, item, class, supplier, brand and operator
 * parameters that GetSPParams builds. GetSqlString reads ##RptConvertGoodsTotal, keeps rows with
 * positive sale_qty, derives profit amount and rate for the sale, pos and so figures, and limits
 * rows to the branches the operator may see. GetSumSqlString recomputes totals-row rates from
 * summed amounts, and GetDefaultSort orders by branch and then combined item.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptProfitAnalysisConvertGoodsAppService : BaseReportAppService<RptProfitAnalysisConvertGoodsDTO>
    {

        protected override string GetSPSqlString()
        {
            string sql = @"exec pr_rpt_combine_item_total @date_from=@from,@date_to=@to,@branch_no=@branch_no,@item_no=@item_no,
                        @item_clsno=@item_clsno,@supcust_no=@supcust_no,@item_brand=@item_brand,@branch_clsno=@branch_clsno,@operid=@operid;";
            return sql;
        }



        /// <summary>
        /// Returns the row query with a branch-rights clause appended. The clause compares only the
        /// first four characters of branch_no.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each profit column is amount minus cost rounded to 2 places, and each rate guards
            // against a zero amount. For example, sale_amt 200 and sale_cost_amt 150 give
            // sale_profit_amt 50 and sale_profit_rate 0.25.
            string sql = @"select branch_no, branch_name, comb_item_no, comb_item_name, avg_cost,proportion,
		                item_no, item_name,sale_qty,sale_amt,sale_cost_amt,sale_profit_amt=ROUND((sale_amt-sale_cost_amt),2),sale_profit_rate=ROUND((case sale_amt when 0 then 0 else ((sale_amt-sale_cost_amt)/sale_amt) end),2) ,
                        pos_qty, pos_amt, pos_cost_amt,pos_profit_amt=ROUND((pos_amt-pos_cost_amt),2),pos_profit_rate=ROUND((case pos_amt when 0 then 0 else ((pos_amt-pos_cost_amt)/pos_amt) end),2),
		                so_qty, so_amt, so_cost_amt,so_profit_amt=ROUND((so_amt-so_cost_amt),2),so_profit_rate=ROUND((case so_amt when 0 then 0 else ((so_amt-so_cost_amt)/so_amt) end),2),main_supcust, sup_name
                        from ##RptConvertGoodsTotal where 1=1 and sale_qty>0
                     ";
            //增加对门店是否有权限
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo,true);
            // Operator 1001 gets no branch restriction at all.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // Area logins are limited to the code list returned by GetGrantBranch,
                    // inserted into IN(...) as returned.
                    sql += @" AND left(branch_no,4) IN("+ grantBranch + ") ";
                }
                else
                {
                    // Branch 0000 sees the branches whose branch_header is 0000.
                    if (currentBranchNo == "0000")
                    {
                        sql += @"  and left(branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='0000')  ";
                    }
                    else
                    {
                        // Single quotes are doubled because the branch code is written into the
                        // SQL text as a literal. A null branch becomes an empty string.
                        string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");
                        // A header branch sees the branches it heads, plus itself when its
                        // trade_type is 1. Any other branch sees only its own code.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sql += @" and left(branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='"+safeBranchNo+"' or ( trade_type='1' and branch_no='"+safeBranchNo+ "')) ";
                        }
                        else
                        {
                            sql += @" and left(branch_no,4) = '" + safeBranchNo + "' ";
                        }
                    }
                }
            }
            return sql;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no, comb_item_no";
        }

        /// <summary>
        /// Rates are recomputed from the summed amounts rather than summed. For rows with amount
        /// 100 and cost 90, and amount 300 and cost 150, the total rate is (400-240)/400 = 0.4, not
        /// the average of 0.1 and 0.5.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(sale_cost_amt) AS sale_cost_amt,
                    SUM(pos_qty) AS pos_qty,SUM(pos_amt) AS pos_amt,SUM(pos_cost_amt) AS pos_cost_amt,
                    SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(so_cost_amt) AS so_cost_amt,
                    SUM(sale_profit_amt) as sale_profit_amt,SUM(pos_profit_amt) as pos_profit_amt,
                    SUM(so_profit_amt) as so_profit_amt,ROUND((case SUM(sale_amt) when 0 then 0 else ((SUM(sale_amt)-SUM(sale_cost_amt))/SUM(sale_amt)) end),2) as sale_profit_rate,
                    ROUND((case SUM(pos_amt) when 0 then 0 else ((SUM(pos_amt)-SUM(pos_cost_amt))/SUM(pos_amt)) end),2) as pos_profit_rate,
                    ROUND((case SUM(so_amt) when 0 then 0 else ((SUM(so_amt)-SUM(so_cost_amt))/SUM(so_amt)) end),2) as so_profit_rate";
        }

        /// <summary>
        /// Parameters for the stored procedure. Date bounds are always passed; the other filters
        /// are passed only when their key is present.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Without a begin or end date the range stays open, using these fixed early and late
            // bounds.
            DateTime from = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime to = new DateTime(9999, 1, 1, 0, 0, 0);

            //日期
            if (conditions.ContainsKey("beginDate"))
            {
                DateTime? begindate = conditions["beginDate"].ToObject<DateTime?>();
                if (begindate != null)
                    from = (DateTime)begindate;
            }
            parameters.Add(new SqlParameter("@from", from));

            if (conditions.ContainsKey("endDate"))
            {
                DateTime? enddate = conditions["endDate"].ToObject<DateTime?>();
                // An end date of today or later uses the caller's time when one is given, so the
                // range stops at that moment. Otherwise the range runs to 23:59:59 of the end
                // date.
                if (enddate != null)
                {
                    //前后两种情况，一种是最后结束时间是今天,取系统时间秒;另一种是往前查,就直接给时间23:59:59
                    if (DateTime.Compare((DateTime)enddate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        to = (DateTime)time;
                    }
                    else
                    {
                        to = ((DateTime)enddate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parameters.Add(new SqlParameter("@to", to));

            // Branch, branch class, item and item class are prefix matches: the trimmed value gets
            // a trailing %.
            if (conditions.ContainsKey("branch_no"))
            {
                //由地区查询传进来的
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno"))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no"))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno"))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand"))
            {
                // When setting brand_one_level_6bit is 1 the brand is matched exactly; any other
                // value makes it a prefix match.
                string brand6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand6bit == "1")
                {//6位码查询
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no"))
            {
                string supcustVal = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with [ and contains ] passes only the text between the first
                // [ and the first ] as an exact code, so [S01]Supplier gives S01. Any other value
                // becomes a prefix match, so S01 gives S01%.
                if (supcustVal.IndexOf('[') == 0 && supcustVal.Contains('[') && supcustVal.Contains(']'))
                {
                    supcustVal = supcustVal.Substring(1, supcustVal.IndexOf(']') - 1);
                    parameters.Add(new SqlParameter("@supcust_no", supcustVal));
                }
                else
                {
                    parameters.Add(new SqlParameter("@supcust_no", supcustVal + "%"));
                }
            }
            // The operator id is always passed, even when no other filter is.
            parameters.Add(new SqlParameter("@operid", currentOperId));

            return parameters;
        }
        
    }
}
