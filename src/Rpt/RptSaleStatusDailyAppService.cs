/*
 * Builds the SQL for a per-store daily sales report. For each four-character branch prefix and
 * operation date, it totals purchase, wholesale and net retail amounts from t_da_jxc_daysum, along
 * with a transaction count, an average ticket and gross profit. GetSqlString picks one of two
 * query texts by a system setting, then fills its {0} placeholder with a branch filter derived
 * from the operator's login and granted branches. GetParams supplies the @beginDate, @endDate and
 * @branch_no values that both query texts reference. GetSumSqlString and GetDefaultSort override
 * BaseReportAppService members for the totals row and the ordering.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Text;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 销售情况日报表(分门店) 服务
    /// </summary>
    public class RptSaleStatusDailyAppService : BaseReportAppService<RptSaleStatusDailyDTO>
    {
        /// <summary>
        /// 销售情况日报表(分门店) 查询SQL
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSql1 = new StringBuilder();
            // The setting saleDaily_NYDSF is read with default "0". Only the value "1" switches
            // pos_sumsheet to the t_da_branch_kd source below; any other value keeps the payflow
            // count.
            bool flag = _sysSetSrv.GetSystemValByVarId("saleDaily_NYDSF", "0", true) == "1";

            if (!flag)
            {
                // Here pos_sumsheet counts t_rm_payflow rows with flow_id 1, a sell_way other than
                // 'B', and a six-character branch_no whose first four characters equal the daysum
                // branch_no, on the same day (convert style 121 cut to char(10) gives yyyy-mm-dd).
                // Subquery a gets the rights filter at {0}, while b applies only the date and
                // pattern filters; the inner join on prefix and date keeps only b rows that match
                // a. Rows whose five measures are all zero are dropped. avg_price returns 0
                // instead of dividing by a zero count, e.g. pos_amt 1000 over 40 tickets gives 25.
                sbSql1.Append(@"
                    SELECT 
	                     SUBSTRING(a.branch_no,1,4) as branch_no,
	                     (select branch_name from t_bd_branch_info where branch_no = SUBSTRING(a.branch_no,1,4))  branch_name,
	                     a.oper_date as oper_date,
	                     SUM( a.pi_amt) as pi_amt,	                    
	                     SUM(a.so_amt) as so_amt,	                    
	                     SUM(a.pos_amt) as pos_amt,
                         SUM(a.pos_amt) as sale_sum,
	                     SUM(a.pos_sumsheet) as pos_sumsheet,
	                     (case SUM(pos_sumsheet) when 0 then 0 else SUM(a.pos_amt)/ SUM(a.pos_sumsheet) END) as  avg_price,
	                     SUM( b.avg_profit_amt) as avg_profit_amt

                    FROM  
                    (	
	                    SELECT LEFT(cc.branch_no,4) branch_no,
		                       cc.oper_date,
		                       SUM(cc.pi_amt) pi_amt,		                      
		                       SUM(cc.so_amt) so_amt,		                       
		                       SUM(cc.pos_amt) pos_amt,
		                       SUM(cc.pos_sumsheet) pos_sumsheet 
	                    FROM 
                        ( 
			                    SELECT 
				                    t_da_jxc_daysum.branch_no as branch_no,
		                           t_da_jxc_daysum.oper_date oper_date,
		                            sum(pi_amt) pi_amt,		                          
		                            sum(so_amt) so_amt,		                           
		                            sum(pos_amt-pos_ret_amt) pos_amt,
		                            (
					                    SELECT count( 1) 
					                    FROM t_rm_payflow 
					                    WHERE sell_way <> 'B' and LEFT(branch_no,4) =  t_da_jxc_daysum.branch_no  
										AND LEN(branch_no)=6 AND flow_id=1
					                        AND convert(char(10),oper_date,121) = t_da_jxc_daysum.oper_date
				                    ) pos_sumsheet
				
		                        FROM dbo.t_da_jxc_daysum
		                        WHERE 1=1  	
				                    AND t_da_jxc_daysum.oper_date between @beginDate and @endDate
		                            AND  branch_no  like @branch_no
		                            {0} 
							   GROUP BY t_da_jxc_daysum.branch_no,oper_date
	         
	                     )cc
	                    GROUP BY LEFT(cc.branch_no,4),cc.oper_date

                    ) a,
                    (
	                    SELECT 
		                    LEFT(branch_no,4) branch_no,oper_date,
		                    sum(avg_profit_amt) as avg_profit_amt 
	                    FROM  t_da_jxc_daysum  
	                    WHERE branch_no like @branch_no 
	                        AND (oper_date between @beginDate and @endDate ) 
	                    GROUP BY LEFT(branch_no,4),oper_date
                    )b

                    WHERE 1=1  
	                    AND LEFT(a.branch_no,4) = LEFT(b.branch_no,4) 
	                    AND (a.pi_amt <>0  or a.so_amt <> 0  or a.pos_amt <> 0 or a.pos_sumsheet <> 0 or b.avg_profit_amt <> 0 )
                        AND a.oper_date = b.oper_date 	  

                    GROUP BY SUBSTRING(a.branch_no,1,4),a.oper_date
            ");
            }
            else
            {
                // This is the same query except for pos_sumsheet, which sums kd_sale plus kd_send
                // from t_da_branch_kd for the exact branch_no and oper_date of each daysum row. A
                // day with no t_da_branch_kd row therefore yields NULL rather than 0.
                sbSql1.Append(@"
                    SELECT 
	                     SUBSTRING(a.branch_no,1,4) as branch_no,
	                     (select branch_name from t_bd_branch_info where branch_no = SUBSTRING(a.branch_no,1,4))  branch_name,
	                     a.oper_date as oper_date,
	                     SUM( a.pi_amt) as pi_amt,	                    
	                     SUM(a.so_amt) as so_amt,	                    
	                     SUM(a.pos_amt) as pos_amt,
                         SUM(a.pos_amt) as sale_sum,
	                     SUM(a.pos_sumsheet) as pos_sumsheet,
	                     (case SUM(pos_sumsheet) when 0 then 0 else SUM(a.pos_amt)/ SUM(a.pos_sumsheet) END) as  avg_price,
	                     SUM( b.avg_profit_amt) as avg_profit_amt

                    FROM  
                    (	
	                    SELECT LEFT(cc.branch_no,4) branch_no,
		                       cc.oper_date,
		                       SUM(cc.pi_amt) pi_amt,		                      
		                       SUM(cc.so_amt) so_amt,		                       
		                       SUM(cc.pos_amt) pos_amt,
		                       SUM(cc.pos_sumsheet) pos_sumsheet 
	                    FROM 
                        ( 
			                    SELECT 
				                    t_da_jxc_daysum.branch_no as branch_no,
		                           t_da_jxc_daysum.oper_date oper_date,
		                            sum(pi_amt) pi_amt,		                          
		                            sum(so_amt) so_amt,		                           
		                            sum(pos_amt-pos_ret_amt) pos_amt,
		                            (					                   
							SELECT SUM(kd_sale+kd_send) FROM t_da_branch_kd 
							where branch_no=t_da_jxc_daysum.branch_no 
							and oper_date=t_da_jxc_daysum.oper_date
				                    ) pos_sumsheet
				
		                        FROM dbo.t_da_jxc_daysum
		                        WHERE 1=1  	
				                    AND t_da_jxc_daysum.oper_date between @beginDate and @endDate
		                            AND  branch_no  like @branch_no
		                            {0} 
							   GROUP BY t_da_jxc_daysum.branch_no,oper_date
	         
	                     )cc
	                    GROUP BY LEFT(cc.branch_no,4),cc.oper_date

                    ) a,
                    (
	                    SELECT 
		                    LEFT(branch_no,4) branch_no,oper_date,
		                    sum(avg_profit_amt) as avg_profit_amt 
	                    FROM  t_da_jxc_daysum  
	                    WHERE branch_no like @branch_no 
	                        AND (oper_date between @beginDate and @endDate ) 
	                    GROUP BY LEFT(branch_no,4),oper_date
                    )b

                    WHERE 1=1  
	                    AND LEFT(a.branch_no,4) = LEFT(b.branch_no,4) 
	                    AND (a.pi_amt <>0  or a.so_amt <> 0  or a.pos_amt <> 0 or a.pos_sumsheet <> 0 or b.avg_profit_amt <> 0 )
                        AND a.oper_date = b.oper_date 	  

                    GROUP BY SUBSTRING(a.branch_no,1,4),a.oper_date
            ");
            }
            // The text holds one {0} placeholder inside subquery a's WHERE, filled at the end with
            // the rights filter. It must contain no other braces, since string.Format would treat
            // them as format items.
            var sql = sbSql1.ToString();

            StringBuilder sbSqlWhere = new StringBuilder();
            // branchNos comes from GetGrantBranch and is inserted into the SQL text as is, not as
            // a parameter, so it must already be valid SQL for the = and IN uses below.
            string branchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator 1001 gets no extra filter and sees every branch matching @branch_no.
            if (currentOperId != "1001")    
            {
                // For a store login, an empty granted list turns the filter into AND 1=2, which
                // returns no rows.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        // A header branch sees branches whose branch_header equals branchNos, plus
                        // the branch numbered branchNos itself when its trade_type is '1'. Any
                        // other store sees only its own prefix.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbSqlWhere.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchNos);
                        }
                        else
                        {
                            sbSqlWhere.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4)={0}", branchNos);
                        }
                    }
                    else
                        sbSqlWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    // An area login at 0000 is limited to the granted list, minus every branch
                    // with trade_type '1'.
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        sbSqlWhere.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN({0})", branchNos);
                        sbSqlWhere.Append(@" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");                            
                    }
                    else
                        sbSqlWhere.Append(" AND 1=2");
                }             

                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        // For a plain 0000 login, branchNos only decides between this filter and
                        // 1=2. The filter excludes any prefix listed in t_bd_branch_info with a
                        // branch_header other than '0000' or with trade_type '1'.
                        sbSqlWhere.Append(@" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        sbSqlWhere.Append(" AND 1=2");
                }
               
            }


            // When no condition was appended, sbSqlWhere is empty and {0} becomes an empty string,
            // leaving only the date and @branch_no filters.
            string detailSql = string.Format(sql, sbSqlWhere);
            


         
            return detailSql;
        }

        /// <summary>
        /// 获取统计总计SQL
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Totals cover only the summed amount and count columns; avg_price, branch_name and
            // oper_date get no total value here.
            string sumSql = @"SUM(pi_amt) AS pi_amt,SUM(so_amt) AS so_amt,
            SUM(pos_amt) AS pos_amt,SUM(sale_sum) AS sale_sum,  SUM(pos_sumsheet) AS pos_sumsheet, SUM(avg_profit_amt) AS avg_profit_amt   ";
            return sumSql;
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Rows sort by branch prefix, then by date.
            return "branch_no,oper_date";
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pars = new List<SqlParameter>();
      
            //时间
            DateTime bd = new System.DateTime(1900, 1, 1, 0, 0, 0);
            // The defaults span a very wide range so that a missing bound does not narrow the
            // BETWEEN filters.
            DateTime ed = new System.DateTime(9999, 1, 1, 0, 0, 0);
            // A missing, null or blank value keeps the wide default, so an empty range means all dates.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                // ToObject<DateTime?> parses the JSON value; a null result leaves the default in
                // place.
                var beginDateV = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDateV != null)
                    bd = beginDateV.Value;
            }
            pars.Add(new SqlParameter("@beginDate", bd));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                var endDateV = conditions["endDate"].ToObject<DateTime?>();
                if (endDateV != null)
                {
                    var v = endDateV.Value;
                    // An end date of today or later is capped at the supplied time. Otherwise the
                    // end is pushed to 23:59:59 of the chosen day so that BETWEEN includes the
                    // whole day; for example, an end date at midnight becomes that day's 23:59:59.
                    if (v >= DateTime.Now.Date && time != null)
                    {
                        ed = time.Value;
                    }
                    else
                    {
                        ed = endDateV.Value;
                        ed = ed.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            // All three parameters are always added, because both query texts reference each of
            // them.
            pars.Add(new SqlParameter("@endDate", ed));
            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // The trimmed branch code becomes a prefix pattern: "01" gives "01%", matching
                // that code and every branch number starting with it.
                pars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            else
            {
                // '%%' matches any non-null branch_no, so no branch narrowing applies.
                pars.Add(new SqlParameter("@branch_no", "%%"));
            }
            return pars;
        }

    }
}
