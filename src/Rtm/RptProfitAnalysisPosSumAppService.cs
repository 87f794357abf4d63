/*
 * Builds the SQL for a point-of-sale profit summary. Each result row covers one four-character
 * branch prefix, voucher, operator, memo and salesperson, with sale, cost, profit and per-voucher
 * payment amounts. GetSqlString joins the sales flow to branch info, daily cost prices and
 * salespeople, filters by date range and branch prefix, and splices in the clause returned by
 * GrantByBranch. GetParams supplies the named parameters. The sum string and sum dictionary total
 * the same column aliases, and both grouping and default sort use branch_no.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptProfitAnalysisPosSumAppService : BaseGroupReportAppService<RptProfitAnalysisPosSumDTO>
    {
        static ISysSettingService _sysSettingService = new SysSettingService();

        /// <summary>
        /// Both dates are cut to their first ten characters and widened to 00:00:00.000 through
        /// 23:59:59.997, so each end day is included whole; .997 is the last SQL Server datetime
        /// value before midnight. Only trans_no 'PT' or 'LP' rows are read, and a row appears only
        /// if matching daily cost, branch and salesperson rows exist. Because the text passes
        /// through string.Format with a {0} slot, any literal brace added to the SQL must be
        /// doubled.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // LEFT(branch_no,4) folds every branch number sharing its first four characters into
            // one branch, and the same prefix joins branch info and the daily cost table. Rows
            // with sale_way 'B' are negated: sheet_amt 30, real_qty 2 and cost_price 10 add -30 to
            // sale_amt, -20 to cost_amt and -10 to profit_Amt. profit_Amt is 0 for a row whose
            // sup_ly_rate is null or 0 and whose sup_sale_way is 'C'. nolq_profit_Amt is built
            // from the plain sale and cost sums, so that zero case does not apply to it.
            string sql = @"select 
                         LEFT(t_im_flow.branch_no,4) branch_no,    
                        t_bd_branch_info.branch_name, 
                        voucher_no,
                        t_im_flow.oper_id, 
                        saleman.sale_name,
                        sale_amt = sum(case when sale_way = 'B' then -sheet_amt else sheet_amt end),
                        cost_amt = sum(case when sale_way = 'B' then -real_qty else real_qty end * daysum.cost_price ), 
                       --- profit_Amt = sum(case  sale_way WHEN 'B' THEN -sheet_amt else sheet_amt end)-sum(case  sale_way WHEN 'B' THEN -real_qty else real_qty END *daysum.cost_price),	
                     SUM
					(
						CASE 
						WHEN ISNULL(t_im_flow.sup_ly_rate,0)=0 AND t_im_flow.sup_sale_way='C' THEN 0
						WHEN sale_way='B'  THEN -sheet_amt-(-real_qty*daysum.cost_price)
							 ELSE (sheet_amt-(real_qty*daysum.cost_price) ) END
					) AS profit_Amt,

                        t_im_flow.memo as memo,	
                        
                        --礼券金额
                        (case when row_number() over (partition by voucher_no order by saleman.sale_name, t_im_flow.memo) = 1 then (
							select 
								isnull(sum(case when sell_way = 'B' then -pay_amount else pay_amount end),0) as pay_amount
							from t_rm_payflow 
							where pay_way = 'SHP' and t_im_flow.voucher_no = t_rm_payflow.flow_no
							
                        ) else 0 end) as lq_amt,
                        
                        --积分金额
                        (case when row_number() over (partition by voucher_no order by saleman.sale_name, t_im_flow.memo) = 1 then (
							select 
								isnull(sum(case when sell_way = 'B' then -pay_amount else pay_amount end),0) as pay_amount
							from t_rm_payflow 
							where pay_way = 'VIP' and t_im_flow.voucher_no = t_rm_payflow.flow_no
						) else 0 end) as vip_amt,

                        sum(case when sale_way = 'B' then -sheet_amt else sheet_amt end)-
                        (case when row_number() over (partition by voucher_no order by saleman.sale_name, t_im_flow.memo) = 1 then (SELECT isnull(sum(case when sell_way = 'B' then -pay_amount else pay_amount end),0) from t_rm_payflow where (pay_way = 'SHP' or pay_way = 'VIP') and t_im_flow.voucher_no = t_rm_payflow.flow_no) else 0 end)
                        AS nolq_sale_amt,	
                        sum(case when sale_way = 'B' then -sheet_amt else sheet_amt end)-
sum(case  sale_way WHEN 'B' THEN -real_qty else real_qty END*daysum.cost_price)-
(case when row_number() over (partition by voucher_no order by saleman.sale_name, t_im_flow.memo) = 1 then (SELECT isnull(sum(case when sell_way = 'B' then -pay_amount else pay_amount end),0) from t_rm_payflow where (pay_way = 'SHP' or  pay_way = 'VIP') and t_im_flow.voucher_no = t_rm_payflow.flow_no) else 0 end)
AS nolq_profit_Amt         
                        from t_im_flow with(nolock),t_bd_branch_info with(nolock),
						t_da_jxc_daysum as daysum with(nolock),t_rm_saleman as saleman with(nolock)
                        where  daysum.branch_no = LEFT(t_im_flow.branch_no ,4)  
                        And    daysum.item_no   = t_im_flow.item_no 
                        And    daysum.oper_date = Convert(char(10),t_im_flow.oper_date,120)
                         and    LEFT(t_im_flow.branch_no,4)  = t_bd_branch_info.branch_no
                              and LEFT(t_im_flow.branch_no,4)  like @branch_no
                              and (trans_no = 'PT'   or trans_no = 'LP')
                              and t_im_flow.order_man =saleman.sale_id
                              and t_im_flow.oper_date between left(@beginDate,10)+' 00:00:00.000' and left(@endDate,10)+' 23:59:59.997'  
                                {0}                    
                        group by  LEFT(t_im_flow.branch_no,4) ,
                                  t_bd_branch_info.branch_name,
                                  voucher_no,oper_id,t_im_flow.memo,saleman.sale_name
                        ";
            // The returned text replaces {0}, after the date filter and before GROUP BY. It
            // therefore has to read as further conditions of the WHERE clause.
            StringBuilder grantSql = new StringBuilder();
            string grantStr = GrantByBranch("t_im_flow", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            grantSql.Append(grantStr);

            string returnSql = string.Format(sql, grantSql);

            return returnSql;


        }
        /// <summary>
        /// Each voucher's lq_amt and vip_amt appear on only one of its rows. row_number over
        /// voucher_no, ordered by sale_name then memo, is 1 on its first group only, and later
        /// groups get 0, so summing counts the payments once. Example: a voucher split across two
        /// salespeople with 50 paid under 'SHP' gives lq_amt 50 and 0, totalling 50. The same
        /// first-row rule governs the payments subtracted in nolq_sale_amt and nolq_profit_Amt.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_amt) AS sale_amt,SUM(cost_amt) AS cost_amt,
                     SUM(profit_Amt) AS profit_Amt,SUM(lq_amt) AS lq_amt,SUM(vip_amt) AS vip_amt,SUM(nolq_sale_amt) AS nolq_sale_amt,
                     SUM(nolq_profit_Amt) AS nolq_profit_Amt   ";
        }

        /// <summary>
        /// Keys match the query's aliases, including the mixed-case profit_Amt and nolq_profit_Amt.
        /// Each expression repeats the SUM that GetSumSqlString writes for that alias.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
            {
                {"sale_amt", new SumExpression("SUM(sale_amt)")},
                {"cost_amt", new SumExpression("SUM(cost_amt)")},
                {"profit_Amt",new SumExpression("SUM(profit_Amt)")},
                {"lq_amt", new SumExpression("SUM(lq_amt)")},
                {"vip_amt", new SumExpression("SUM(vip_amt)")},
                {"nolq_sale_amt", new SumExpression("SUM(nolq_sale_amt)")},
                {"nolq_profit_Amt", new SumExpression("SUM(nolq_profit_Amt)")},
            };
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pars = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim() ?? ""));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim() ?? ""));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                pars.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no"))
            {
                // The trailing "%" makes LIKE a prefix match: "01" matches every four-character
                // branch prefix starting with "01". An empty value becomes "%" and matches every
                // branch.
                pars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return pars;
        }

        /// <summary>
        /// Groups on the four-character branch_no the query returns, not on the full branch number.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string> { "branch_no" };
        }

        protected override List<string> GetOrderByFields()
        {
            List<string> fields = new List<string>();

            return fields;
        }

        /// <summary>
        /// The default sort uses the same truncated branch_no, while GetOrderByFields above
        /// supplies no fields.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }
}
