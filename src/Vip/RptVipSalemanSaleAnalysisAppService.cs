/*
 * Runs the stored procedure pr_salesman_sales_analysis for a date range, a branch prefix and a
 * salesman prefix. It then reads per-salesman sales figures from ##RptVipSalemanSaleAnalysis for
 * display. GetSPParams binds all four procedure arguments on every call, filling wide defaults
 * when a condition is absent, and GetSPSqlString names them in the exec text.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSalemanSaleAnalysisAppService: BaseReportAppService<RptVipSalemanSaleAnalysisDTO>
    {
        /// <summary>
        /// Unlike the query-based reports, absent dates still bind. Missing or blank date keys
        /// leave the wide default bounds below unchanged.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            DateTime from = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime to = new DateTime(9999, 1, 1, 0, 0, 0);
            
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? _beginDate = conditions["beginDate"].ToObject<DateTime?>();
              
                if (_beginDate.HasValue)
                    from = _beginDate.Value;
              
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? _endDate = conditions["endDate"].ToObject<DateTime?>();
               
                if (_endDate.HasValue)
                {
                    // An end day of today or later, with a time supplied, uses that time. An
                    // earlier day is widened to 23:59:59 of that day.
                    if (DateTime.Compare(_endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        to = time.Value;
                    }
                    else
                    {
                        to = _endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
              
            }
          
            parameters.Add(new SqlParameter("@from", from));
            parameters.Add(new SqlParameter("@to", to));


            // Only the key's presence is checked, so an empty saleId yields "%" and matches every
            // salesman, the same as a missing key. "S1" yields "S1%".
            if (conditions.ContainsKey("saleId"))
            {
                parameters.Add(new SqlParameter("@sale_man_list", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@sale_man_list", "%"));
            }
            // branchNo follows the same rule: a missing key or an empty value binds "%".
            if (conditions.ContainsKey("branchNo"))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@branch_no", "%"));
            }

            
            return parameters;
        }

        protected override string GetSPSqlString()
        {
            // Named arguments tie each procedure parameter to the SqlParameter of the same name
            // built in GetSPParams.
            return "exec pr_salesman_sales_analysis @from=@from,@to=@to,@branch_no=@branch_no,@sale_man_list=@sale_man_list;";
        } 

        /// <summary>
        /// Reads the global temporary table ##RptVipSalemanSaleAnalysis rather than a result set
        /// returned by a query, so that table must exist on the server when this statement runs.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return @"select 	
		                branch_no,	
		                branch_name	,
		                sale_id,
		                sale_name,
		                in_sale_day,
		                sale_amt,
		                day_sale_amt,
		                cust_num,
		                item_num,
		                vip_num,
		                profit_amt,
		                ret_amt,
		                sale_branch_rate,
		                ret_rate,
		                cust_price,
		                cust_item_avg,
		                profit_rate	 
	                from ##RptVipSalemanSaleAnalysis";
        }

        protected override string GetSumSqlString()
        {
            // Returns an empty string, whereas the detail report returns null.
            return string.Empty;
        }
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }
}
