/*
 * Builds the SQL for a sales summary grouped by top-level item class, limited to sale lines linked
 * to rows in t_order_bill_weixin, along with the parameters, totals fragment and default sort that
 * the base report service uses. GetSqlString builds an inner aggregate query with a {0} slot and
 * fills that slot last with a WHERE clause. GetParams must supply a SqlParameter for every @name
 * the SQL text uses, so both methods test the same condition keys in the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class RptSaleAnalysisBigClassTotalWeixinAppService : BaseReportAppService<RptSaleAnalysisBigClassTotalWeixinDTO>
    { 
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder strSQl = new StringBuilder();
            // The outer select works out sum_qty and sum_amt as sales minus returns; for example,
            // 10 sold and 2 returned give a sum_qty of 8. The sale and return columns count only
            // sell_way 'A' and 'B', while other sell_way values still add into pre_amt,
            // not_tax_amt and tax_amt. not_tax_amt divides sale_money by 1 plus sale_tax, and
            // tax_amt is what remains: 113 at a rate of 0.13 splits into 100 and 13, and both are
            // negated for 'B'. A null rate counts as 0. DISTINCT keeps one sale line from being
            // counted once for each matching pay row or bill row.
            strSQl.Append(@"
                select         cls.item_clsno,
                               cls.item_clsname,
	                           cls.sale_qty,
	                           cls.sale_amt,
	                           cls.ret_qty,
	                           cls.ret_amt,
                               cls.pre_amt,                  
                               (cls.sale_qty - cls.ret_qty) as sum_qty,                               
	                           (cls.sale_amt - cls.ret_amt ) as sum_amt,
                               cls.not_tax_amt,            --不含税金额 
	                           cls.tax_amt                 --税额 
                        FROM
                        ( SELECT
                               c.item_clsno,
	                           c.item_clsname,                              
                               round(sum(case a.sell_way when 'A' then a.sale_qnty else 0 end),4) as sale_qty,   
                               round(sum(case a.sell_way when 'A' then a.sale_money else 0 end),4) as sale_amt,   
                               round(sum(case a.sell_way when 'B' then a.sale_qnty else 0 end),4) as ret_qty,
                               round(sum(case a.sell_way when 'B' then a.sale_money else 0 end),4) as ret_amt,   
                               round(sum(case a.sell_way when 'B' then 0 else ((a.source_price-a.sale_price)*a.sale_qnty) end),4) as pre_amt,
                               round(sum(case a.sell_way when 'B' then -(a.sale_money/(1 + isnull(t_bd_item_info.sale_tax,0))) else (a.sale_money/(1 + isnull(t_bd_item_info.sale_tax,0))) end ),4) as not_tax_amt,
                               round(sum(case a.sell_way when 'B' then -(a.sale_money-(a.sale_money/(1 + isnull(t_bd_item_info.sale_tax,0)))) else (a.sale_money-(a.sale_money/(1 + isnull(t_bd_item_info.sale_tax,0)))) end ),4) as tax_amt
                          FROM (select distinct a.flow_no, a.flow_id, a.item_no,a.branch_no,a.oper_date,a.sell_way,a.sale_money,a.sale_qnty,a.source_price,a.sale_price
FROM t_rm_saleflow a with(nolock)
inner JOIN t_rm_payflow pay with(nolock) ON a.flow_no = pay.flow_no
inner JOIN t_order_bill_weixin wx with(nolock) ON pay.flow_no = wx.source_id or pay.voucher_no=wx.source_id ) a");
            // The GrantByClass and GrantByBrand text is appended straight after this ON condition,
            // so whatever those calls return becomes part of the item join.
            strSQl.Append(" inner join t_bd_item_info with(nolock) on a.item_no = t_bd_item_info.item_no ");

            string itemClass = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strSQl.Append(itemClass);

            string itemBrand = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strSQl.Append(itemBrand);

            // This filter also extends the item join condition. GetParams appends %, so a value of
            // 03 also keeps classes such as 0301.
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                strSQl.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            // Because this is an inner join, sale lines whose branch_no has no branch record are
            // dropped. The branch filters below extend this ON clause.
            strSQl.Append(" inner join t_bd_branch_info on t_bd_branch_info.branch_no = a.branch_no ");

            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<String>().Trim()))
            {
                strSQl.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("divOrganizationType") && !String.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<String>().Trim()))
            {
                // Keeps a branch when the branch numbered by its first four characters has the
                // requested trade_type; for example, 00010002 passes if branch 0001 matches.
                strSQl.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }

            // Rolls each item up to the class whose code is the first two characters of its own
            // class code, so 0305 is counted under 03. The left join keeps items that have no such
            // class and groups them under a null class. The {0} slot receives the WHERE clause, so
            // no other brace may appear in this text or in the grant strings, or string.Format
            // throws.
            strSQl.Append(@" left join t_bd_item_cls c with(nolock) on c.item_clsno = LEFT(t_bd_item_info.item_clsno,2)
                            {0}
                               GROUP BY 
                               c.item_clsno,
	                           c.item_clsname                              
                        ) cls ");

            StringBuilder strWhere = new StringBuilder();

            // Date and branch filters go into a WHERE clause inside the inner query, after all the
            // joins, because they test columns of the sale-line subquery a.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                strWhere.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                strWhere.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                strWhere.Append(" AND a.branch_no LIKE @branch_no ");
            }
            string authBranch = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere.Append(authBranch);

            // 1=1 lets every appended fragment start with AND. When no filter applies, the clause
            // is empty and the query runs over every linked sale line.
            string whereClause = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";

            string strSql = string.Format(strSQl.ToString(), whereClause);
            return strSql;
        }
        /// <summary>
        /// The totals fragment covers seven columns; not_tax_amt and tax_amt are not among them.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }
        /// <summary>
        /// Each parameter is added under the same key test that GetSqlString uses, so every
        /// placeholder present in the SQL gets a value. Dates and LIKE values are adjusted rather
        /// than passed through as given.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                // If the token converts to a null DateTime, the start falls back to 1900, which
                // sets no practical lower limit.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dtBeginDate = new DateTime(1900, 01, 01, 00, 00, 00);
                if (beginDate.HasValue)
                    dtBeginDate = beginDate.Value;
                paramList.Add(new SqlParameter("@beginDate", dtBeginDate));
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime dtEndDate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endDate.HasValue)
                {
                    // An end day of today or later is cut off at time when the caller passes one.
                    // Any other end day is widened to 23:59:59 so the whole day counts. A null
                    // value falls back to the year 9999.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    { 
                        dtEndDate = time.Value;
                    }
                    else
                    {
                        dtEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramList.Add(new SqlParameter("@endDate", dtEndDate));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                // The trailing % turns each of these three filters into a prefix match.
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<String>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") && !String.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<String>().Trim()))
            {
                // trade_type gets no %, because the SQL compares it with = through IN.
                paramList.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<String>().Trim()));
            }
            return paramList;
        }

        protected override string GetDefaultSort()
        {
            // Sorting uses the top-level class code from the outer select.
            return "item_clsno";
        }
    }
}
