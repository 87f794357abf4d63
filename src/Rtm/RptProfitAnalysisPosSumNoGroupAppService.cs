/*
 * Builds the SQL, parameters and total expressions for a point-of-sale profit report with one row
 * per voucher, operator, memo and salesperson inside each four-character branch prefix.
 * GetSqlString produces the detail query and puts a branch-visibility filter into its {0} slot.
 * That filter is chosen from the operator id, the login branch and the area flag. GetParams
 * supplies the @beginDate, @endDate and @branch_no values the query reads, and GetSumSqlString and
 * GetSumDictionary total the query's aliases. Those aliases must stay in step with the field names
 * in RptProfitAnalysisPosSumNoGroupGridColumnCtrl.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using System.Text;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 利润分析查询（不机构汇总）AppServcie
    /// </summary>
    public class RptProfitAnalysisPosSumNoGroupAppService : BaseGroupReportAppService<RptProfitAnalysisPosSumDTO>
    {
        private static ISysSettingService _sysSettingService = new SysSettingService();
        /// <summary>
        /// 获取SQL查询字符串
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员Id</param>
        /// <param name="currentBranchNo">当前机构号</param>
        /// <param name="currentBranchTradeType">当前机构交易类型</param>
        /// <param name="isAreaLogin">是否为区域帐号登录</param>
        /// <param name="currentAreaNo">当前区域号</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {  
             // Cost comes from the t_da_jxc_daysum row for the same branch prefix, item and
             // yyyy-mm-dd day, and only trans_no 'PT' or 'LP' rows count. Rows with sale_way 'B'
             // are negated: returning 3 units at 10.00 with cost price 6.00 adds -30.00 sale,
             // -18.00 cost and -12.00 profit. Profit is 0 when sup_ly_rate is null or 0 and
             // sup_sale_way is 'C'. Window functions run after GROUP BY, so row_number() = 1
             // charges a voucher's SHP and VIP payments to its first group only, and the nolq
             // columns subtract them once.
             string sql = @"select 
                         LEFT(t_im_flow.branch_no,4) branch_no,    
                        t_bd_branch_info.branch_name, 
                        voucher_no,
                        t_im_flow.oper_id, 
                        saleman.sale_name,
                        sale_amt = sum(case when sale_way = 'B' then -sheet_amt else sheet_amt end),
                        cost_amt = sum(case when sale_way = 'B' then -real_qty else real_qty end * daysum.cost_price ), 
                       -- profit_Amt = sum(case  sale_way WHEN 'B' THEN -sheet_amt else sheet_amt end)-sum(case  sale_way WHEN 'B' THEN -real_qty else real_qty END *daysum.cost_price),	
                        SUM
					(
						CASE 
						WHEN ISNULL(t_im_flow.sup_ly_rate,0)=0 AND t_im_flow.sup_sale_way='C' THEN 0
						WHEN sale_way='B'  THEN -sheet_amt-(-real_qty*daysum.cost_price)
							 ELSE (sheet_amt-(real_qty*daysum.cost_price) ) END
					) AS profit_Amt,
                        t_im_flow.memo as memo,	
                        (case when row_number() over (partition by voucher_no order by saleman.sale_name, t_im_flow.memo) = 1 then (select isnull(sum(pay_amount),0) from t_rm_payflow where pay_way = 'SHP' and t_im_flow.voucher_no = t_rm_payflow.flow_no) else 0 end) as lq_amt,
                        (case when row_number() over (partition by voucher_no order by saleman.sale_name, t_im_flow.memo) = 1 then (select isnull(sum(pay_amount),0) from t_rm_payflow where pay_way = 'VIP' and t_im_flow.voucher_no = t_rm_payflow.flow_no) else 0 end) as vip_amt,
                        sum(case when sale_way = 'B' then -sheet_amt else sheet_amt end)-
                        (case when row_number() over (partition by voucher_no order by saleman.sale_name, t_im_flow.memo) = 1 then (SELECT isnull(sum(pay_amount),0) from t_rm_payflow where (pay_way = 'SHP' or pay_way = 'VIP') and t_im_flow.voucher_no = t_rm_payflow.flow_no) else 0 end)
                        AS nolq_sale_amt,	
                        sum(case when sale_way = 'B' then -sheet_amt else sheet_amt end)-
                        sum(case  sale_way WHEN 'B' THEN -real_qty else real_qty END*daysum.cost_price)-
                        (case when row_number() over (partition by voucher_no order by saleman.sale_name, t_im_flow.memo) = 1 then (SELECT isnull(sum(pay_amount),0) from t_rm_payflow where (pay_way = 'SHP' or  pay_way = 'VIP') and t_im_flow.voucher_no = t_rm_payflow.flow_no) else 0 end)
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

            // Holds the extra AND conditions for {0}. It stays empty when the operator id is
            // "1001", so that operator sees every branch matching @branch_no.
            StringBuilder sbWhereClause = new StringBuilder();

            // The grant text is spliced into the SQL as it stands: as a single value after = and
            // as an IN list for area logins, so it must already read as valid SQL in those places.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                // Any login branch other than "0000": an empty grant appends AND 1=2, which
                // returns no rows.
                if (currentBranchNo != "0000")//门店||总部 
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (this.IsBranchHeader(currentBranchNo))//总部
                        {
                            // A header branch sees branches whose branch_header equals the grant,
                            // plus the granted branch itself when its trade_type is '1'.
                            sbWhereClause.AppendFormat(" AND left(t_im_flow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        }
                        else
                        {
                            sbWhereClause.AppendFormat(" AND left(t_im_flow.branch_no,4)={0}", grantBranch);
                        }
                    }
                    else sbWhereClause.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)//区域登陆
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Area login on "0000": restricts to the granted list, then drops every
                        // trade_type '1' branch, even one in that list.
                        sbWhereClause.AppendFormat(" AND left(t_im_flow.branch_no,4) IN({0})", grantBranch);
                        sbWhereClause.Append(" AND left(t_im_flow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else sbWhereClause.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")//管理人员
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Here the grant is only tested for being non-empty. The NOT IN keeps
                        // branches whose branch_header is '0000' and whose trade_type is not '1'.
                        sbWhereClause.Append(" AND left(t_im_flow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");

                    }
                    else sbWhereClause.Append(" AND 1=2");
                }
            }

            // The clause lands after the fixed date filter. That filter spans from midnight of the
            // day in the first ten characters of @beginDate to 23:59:59.997 of the @endDate day,
            // the last value datetime can hold before the next day.
            string formateSqlString = string.Format(sql, sbWhereClause);
            return formateSqlString;
        }

        /// <summary>
        /// 获取SQL查询字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Summary-row totals. Each SUM names a GetSqlString alias, including the capital A in
            // profit_Amt, so renaming a column means changing it here and in GetSumDictionary too.
            string sumSqlString = string.Format(@"SUM(sale_amt) AS sale_amt,SUM(cost_amt) AS cost_amt,
                     SUM(profit_Amt) AS profit_Amt,SUM(lq_amt) AS lq_amt,SUM(vip_amt) AS vip_amt,SUM(nolq_sale_amt) AS nolq_sale_amt,
                     SUM(nolq_profit_Amt) AS nolq_profit_Amt   ");
            return sumSqlString;
        }

        /// <summary>
        /// 获取求数表达式字典
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Keys repeat the aliases with the same aggregates as GetSumSqlString; all seven must
            // match that list.
            return new Dictionary<string, SumExpression>
            {
                {"sale_amt", new SumExpression("SUM(sale_amt)")},
                {"cost_amt", new SumExpression("SUM(cost_amt)")},
                {"profit_Amt", new SumExpression("SUM(profit_Amt)")},
                {"lq_amt", new SumExpression("SUM(lq_amt)")},
                {"vip_amt", new SumExpression("SUM(vip_amt)")},
                {"nolq_sale_amt", new SumExpression("SUM(nolq_sale_amt)")},
                {"nolq_profit_Amt", new SumExpression("SUM(nolq_profit_Amt)")}
            };
        }

        /// <summary>
        /// 获取查询参数
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="time">含税日期</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // A value is added only when its key is present and non-blank after trimming. The
            // query always reads @beginDate and @endDate, so callers must send both.
            List<SqlParameter> dbParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dbParams.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim() ?? ""));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dbParams.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim() ?? ""));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                dbParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                dbParams.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no"))
            {
                // A trailing % feeds the LIKE on the branch prefix, so "01" matches every prefix
                // starting 01 and an empty value matches all. Unlike the dates, the key alone is
                // enough to add this parameter.
                dbParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return dbParams;
        }

        /// <summary>
        /// 获取分组字段集合
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetGroupByFields()
        {
            // branch_no here is the four-character prefix alias from the detail query.
            return new List<string> { "branch_no" };
        }

        /// <summary>
        /// 获取排序字段集合
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetOrderByFields()
        {
            // Returns no fields, leaving branch_no from GetDefaultSort as the only sort field this
            // class names.
            List<string> ret = new List<string>();
            return ret;
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }
}
