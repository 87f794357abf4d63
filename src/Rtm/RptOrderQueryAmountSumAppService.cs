/*
 * Builds the SQL for an order-payment report. Each order sale-flow row is paired with its
 * payment-flow rows twice: once by its own flow number, and once by the number in other2 for rows
 * whose other1 is '1' or '2'. GetSqlString builds one filter string from the request conditions
 * and inserts it into both halves of the UNION ALL. GetParams adds a parameter for each
 * placeholder that string uses, keyed off the same condition checks. These overrides also give
 * BaseReportAppService a default sort and an aggregate over the signed order_amt column.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptOrderQueryAmountSumAppService : BaseReportAppService<RptOrderQueryAmountSumDTO>
    {
        /// <summary>
        /// The shown flow_no is chosen per row. other1=2 with sell_way 'B', or other1=1 with
        /// sell_way other than 'B', shows other2; anything else, including no payment row, shows
        /// the order's own flow_no. order_amt is positive when sell_way is null or 'A' and negated
        /// otherwise, so an order of 50 with sell_way 'B' reports -50. pay_way labels 'A' and
        /// missing as collection, 'B' as refund, and other codes as NULL. tot_date is out_date only
        /// when other2 is non-empty. is_tot maps empty other1 to unsettled, '1' to settled and
        /// anything else to returned.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The first half joins payment rows whose flow_no equals the order's flow_no. The
            // second joins those whose flow_no equals other2 and keeps only orders with other1 '1'
            // or '2', so such an order can appear in both halves. string.Format fills each {0}
            // with the same filter text, so any literal brace added to this SQL must be doubled.
            // Grouping the outer query by every output column merges identical rows, whichever
            // half produced them.
            string sqlString = @" 
select flow_no,branch_no,branch_name,oper_id,oper_name,sale_name,oper_date,cust_no,cust_name,cust_addr,cust_tel,order_amt,out_date,tot_date,memo,pay_way,pay_name,is_tot,other1,other2
from (
SELECT  
        (CASE WHEN t_rm_order_saleflow.other1=2 AND t_rm_payflow.sell_way='B' THEN other2 
        WHEN t_rm_order_saleflow.other1=1 AND t_rm_payflow.sell_way!='B' THEN other2
        ELSE t_rm_order_saleflow.flow_no END) AS flow_no,
        pay_name= (SELECT TOP 1 pay_name FROM dbo.t_bd_payment_info WHERE pay_way=t_rm_payflow.pay_way AND pay_flag='0'),
        t_rm_order_saleflow.branch_no ,
        t_bd_branch_info.branch_name ,
  --     oper_id= (select top 1 oper_id from t_rm_payflow x where flow_no=( 
	--	   (CASE WHEN t_rm_order_saleflow.other1=2 AND t_rm_payflow.sell_way='B' THEN other2 
	--	   WHEN t_rm_order_saleflow.other1=1 AND t_rm_payflow.sell_way!='B' THEN other2
	--	   ELSE t_rm_order_saleflow.flow_no END))
   --    ),
		t_rm_payflow.oper_id,
    --   oper_name= (select top 1 t_sys_operator.oper_name 
	--	from t_rm_payflow as y
    --    LEFT JOIN t_sys_operator on y.oper_id=t_sys_operator.oper_id
    --    where flow_no=( 
	--		(CASE WHEN t_rm_order_saleflow.other1=2 AND t_rm_payflow.sell_way='B' THEN other2 
	--		WHEN t_rm_order_saleflow.other1=1 AND t_rm_payflow.sell_way!='B' THEN other2
	--		ELSE t_rm_order_saleflow.flow_no END))
   --     ),
		oper_name,
        t_rm_saleman.sale_name,
        t_rm_payflow.oper_date ,
        t_rm_order_saleflow.cust_no ,
        t_rm_order_saleflow.cust_name ,
        t_rm_order_saleflow.cust_addr ,
        t_rm_order_saleflow.cust_tel ,
        ( CASE WHEN t_rm_payflow.sell_way is null or t_rm_payflow.sell_way = 'A' THEN t_rm_order_saleflow.order_amt ELSE -t_rm_order_saleflow.order_amt END ) AS order_amt ,
        (CASE isnull(t_rm_payflow.sell_way,'') WHEN 'A' THEN '收款' 
                                               when 'B' then '退款' 
                                               when '' then '收款' 
                                               END)  AS pay_way,
        t_rm_order_saleflow.out_date ,
        ( CASE LEN(ISNULL(t_rm_order_saleflow.other2, '')) WHEN 0 THEN NULL ELSE t_rm_order_saleflow.out_date END ) AS tot_date ,
        t_rm_order_saleflow.memo ,
        ( CASE ISNULL(t_rm_order_saleflow.other1, '') WHEN '' THEN '未结' WHEN '1' THEN '已结' ELSE '已退' END ) AS is_tot ,
        t_rm_order_saleflow.other1 ,
        t_rm_order_saleflow.other2 
FROM    t_rm_order_saleflow 
        LEFT JOIN t_rm_payflow ON ( t_rm_payflow.flow_no = t_rm_order_saleflow.flow_no ) 
		  LEFT JOIN t_sys_operator on t_rm_payflow.oper_id=t_sys_operator.oper_id
        left join t_rm_saleman on (t_rm_order_saleflow.sale_man = t_rm_saleman.sale_id) 
        LEFT JOIN t_bd_branch_info ON (t_rm_order_saleflow.branch_no = t_bd_branch_info.branch_no) 
where 1=1
{0}
union all 
SELECT  
        (CASE WHEN t_rm_order_saleflow.other1=2 AND t_rm_payflow.sell_way='B' THEN other2 
        WHEN t_rm_order_saleflow.other1=1 AND t_rm_payflow.sell_way!='B' THEN other2
        ELSE t_rm_order_saleflow.flow_no END) AS flow_no,
        pay_name= (SELECT TOP 1 pay_name FROM dbo.t_bd_payment_info WHERE pay_way=t_rm_payflow.pay_way AND pay_flag='0'),
        t_rm_order_saleflow.branch_no ,
        t_bd_branch_info.branch_name ,
     --  oper_id= (select top 1 oper_id from t_rm_payflow x where flow_no=( 
	--	   (CASE WHEN t_rm_order_saleflow.other1=2 AND t_rm_payflow.sell_way='B' THEN other2 
	--	   WHEN t_rm_order_saleflow.other1=1 AND t_rm_payflow.sell_way!='B' THEN other2
	--	   ELSE t_rm_order_saleflow.flow_no END))
   --    ),
		t_rm_payflow.oper_id,
  --     oper_name= (select top 1 t_sys_operator.oper_name 
	--	from t_rm_payflow as y
   --     LEFT JOIN t_sys_operator on y.oper_id=t_sys_operator.oper_id
   --     where flow_no=( 
	--		(CASE WHEN t_rm_order_saleflow.other1=2 AND t_rm_payflow.sell_way='B' THEN other2 
	--		WHEN t_rm_order_saleflow.other1=1 AND t_rm_payflow.sell_way!='B' THEN other2
	--		ELSE t_rm_order_saleflow.flow_no END))
   --     ),
		oper_name,
        t_rm_saleman.sale_name,
        t_rm_payflow.oper_date ,
        t_rm_order_saleflow.cust_no ,
        t_rm_order_saleflow.cust_name ,
        t_rm_order_saleflow.cust_addr ,
        t_rm_order_saleflow.cust_tel ,
        ( CASE WHEN t_rm_payflow.sell_way is null or t_rm_payflow.sell_way = 'A' THEN t_rm_order_saleflow.order_amt ELSE -t_rm_order_saleflow.order_amt END ) AS order_amt ,
        (CASE isnull(t_rm_payflow.sell_way,'') WHEN 'A' THEN '收款' 
                                               when 'B' then '退款' 
                                               when '' then '收款' 
                                               END)  AS pay_way,
        t_rm_order_saleflow.out_date ,
        ( CASE LEN(ISNULL(t_rm_order_saleflow.other2, '')) WHEN 0 THEN NULL ELSE t_rm_order_saleflow.out_date END ) AS tot_date ,
        t_rm_order_saleflow.memo ,
        ( CASE ISNULL(t_rm_order_saleflow.other1, '') WHEN '' THEN '未结' WHEN '1' THEN '已结' ELSE '已退' END ) AS is_tot ,
        t_rm_order_saleflow.other1 ,
        t_rm_order_saleflow.other2 
FROM    t_rm_order_saleflow 
        LEFT JOIN t_rm_payflow ON ( t_rm_payflow.flow_no = t_rm_order_saleflow.other2) 
		 LEFT JOIN t_sys_operator on t_rm_payflow.oper_id=t_sys_operator.oper_id
        left join t_rm_saleman on (t_rm_order_saleflow.sale_man = t_rm_saleman.sale_id) 
        LEFT JOIN t_bd_branch_info ON (t_rm_order_saleflow.branch_no = t_bd_branch_info.branch_no) 
where 1=1 and t_rm_order_saleflow.other1 in('1','2')
{0}
) t1 
group by flow_no,branch_no,branch_name,oper_id,oper_name,sale_name,oper_date,cust_no,cust_name,cust_addr,cust_tel,order_amt,pay_way,out_date,tot_date,memo,pay_way,pay_name,is_tot,other1,other2

";


        // Each clause starts with AND so it can follow the 'where 1=1' in each half.
        StringBuilder builder = new StringBuilder();
            // Both date filters test the payment row's oper_date. Once either date is given,
            // orders with no joined payment row (null oper_date) drop out.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_payflow.oper_date  >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_payflow.oper_date  <= @endDate ");
            }
            // This clause is added every time. The null test keeps orders that matched no payment
            // row, while matched rows must have flow_id 1.
            builder.Append(" AND (t_rm_payflow.flow_id is null or t_rm_payflow.flow_id = 1) ");
            // Likewise drops matched payment rows whose pay_way is 'DJF' but keeps orders with no
            // payment row.
            builder.Append(" AND (t_rm_payflow.pay_way is null or t_rm_payflow.pay_way!='DJF') ");
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
            // Filters on the same computed flow number the SELECT shows, so the search matches the
            // flow_no value the report displays rather than only the stored one.
            builder.Append("   AND   (CASE WHEN t_rm_order_saleflow.other1=2 AND t_rm_payflow.sell_way='B' THEN other2 ");
            builder.Append("    WHEN t_rm_order_saleflow.other1=1 AND t_rm_payflow.sell_way!='B' THEN other2 ");
            builder.Append("   ELSE t_rm_order_saleflow.flow_no END) LIKE @sheet_no  ");
        }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                // This tests the order's oper_id, while the report shows the payment row's
                // oper_id.
                builder.Append(" AND t_rm_order_saleflow.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_order_saleflow.branch_no LIKE @branch_no");
            }

            // GrantByBranch gets the order table and its branch column. Its result goes after the
            // request filters, so it also lands in both halves.
            var grantSer = this.GrantByBranch("t_rm_order_saleflow", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            builder.Append(grantSer);
            var condition = builder.ToString();
            // The filter is substituted twice, so a parameter name can appear twice in the final
            // text; one SqlParameter per name serves both uses.
            var sqlCondition = string.Format(sqlString, condition);
            return sqlCondition;
        }

        protected override string GetDefaultSort()
        {
            // flow_no here is the computed output column, not the table column.
            return "flow_no";
        }

        /// <summary>
        /// Each key is tested with the same ContainsKey and non-blank check as in GetSqlString, so
        /// a parameter exists exactly when its clause was appended. time is used only for the end
        /// date.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Used only if the conversion yields no value, leaving the lower bound effectively
                // open.
                var preDate = new DateTime(1900, 01, 01, 00, 00, 00);
                if (beginDate.HasValue)
                    preDate = beginDate.Value;
                sqlParams.Add(new SqlParameter("@beginDate", preDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // Likewise an effectively open upper bound when the conversion yields no value.
                var nowDate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endDate.HasValue)
                {
                    //本机数据时间和服务器时间不一致的处理办法
                    //查询结束日期大于等于今天时，则使用服务器当前时间（使用截取的时间，因为小时和宏观不够整数）
                    var inputEndDate = endDate.Value;
                    var nowDateTime = DateTime.Now;
                    // Comparing with nowDateTime.Date makes any end date on the current day or
                    // later qualify. Then, if the caller passed a time, that time becomes the
                    // bound and rows stamped after it are excluded.
                    if (DateTime.Compare(inputEndDate, nowDateTime.Date) >= 0 && time != null)
                    {
                        nowDate = time.Value;
                    }
                    else
                    {
                        // Otherwise a bare day entered as the end date, time 00:00:00, becomes
                        // 23:59:59 of that day, so that day's rows are included.
                        nowDate = endDate.Value;
                        nowDate = nowDate.AddHours(23);
                        nowDate = nowDate.AddMinutes(59);
                        nowDate = nowDate.AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", nowDate));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes LIKE a prefix match: sheet_no '123' becomes '123%' and
                // matches '12345'.
                sqlParams.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The same prefix pattern applies to branch_no, so '01' matches '0105'.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                // oper_id is prefix-matched the same way against the order's oper_id column.
                sqlParams.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));

            }
            return sqlParams;
        }

        protected override string GetSumSqlString()
        {
            // order_amt is already signed per row, so refunds subtract: rows of 100 and -30 sum to
            // 70.
            return "SUM(order_amt) AS order_amt";
        }
    }
}
