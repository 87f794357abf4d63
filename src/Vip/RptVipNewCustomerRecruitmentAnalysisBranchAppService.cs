/*
 * Builds one SQL query for a branch-level report on newly registered members and their purchases,
 * and supplies the matching parameters, sort and total columns to the report base class.
 * GetSqlString fills three placeholders in a fixed query with filter fragments built from the
 * request conditions and the caller's access scope. GetParams must add a parameter for each @name
 * those fragments reference, under the same condition tests. Each metric is computed per
 * four-character branch number in its own derived table. Those tables are joined on branch_no, and
 * missing values become zero.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Report service whose rows map onto RptVipNewCustomerRecruitmentAnalysisBranchDTO by column
    /// alias, so every alias in the query must keep the name of a DTO property.
    /// </summary>
    public class RptVipNewCustomerRecruitmentAnalysisBranchAppService : BaseReportAppService<RptVipNewCustomerRecruitmentAnalysisBranchDTO>
    {
        /// <summary>
        /// Supplies the member card types the operator may manage. It is created once in the
        /// constructor and used only by GetSqlString.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipNewCustomerRecruitmentAnalysisBranchAppService()
        {
            this._sysVipSet = new EVMETOR.ESHOP5.Domain.Vip.Implement.VipSettingService();
        }

        /// <summary>
        /// Returns the finished SQL text with {0} set to filters on registered members (alias v),
        /// {1} set to filters on sale flows (alias a, plus v for card type), and {2} set to filters
        /// on the outer branch rows.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region sql
            // Every derived table a to k left joins its aggregate onto the branch table filtered
            // to LEN(branch_no)=4, so each such branch gets a row even with no data. Sale rows are
            // grouped by LEFT(branch_no,4), which folds longer sale branch numbers into their
            // four-character parent. Members count when their card_id is among the members
            // matching {0}. Sell way 'A' counts as a sale, 'B' as a return, and 'C' adds nothing
            // to amounts. Because String.Format fills the placeholders, any literal brace added
            // here must be doubled.
            string sql = @"
                
                SELECT l.branch_no,l.branch_name,isnull(a.new_vip_num,0) as new_vip_num,
                       isnull(b.new_vip_bind_num,0) as new_vip_bind_num,isnull(c.onesale_num,0) as onesale_num,
                       case when isnull(a.new_vip_num,0)=0 then 0 else round(convert(decimal(16,4),isnull(c.onesale_num,0))/isnull(a.new_vip_num,0),4) end as onesale_rate,
                       isnull(e.onesale_amt,0.0) as onesale_amt,isnull(f.onesale_saleamt,0.0) as onesale_saleamt,
                       isnull(g.onesale_salenum,0.0) as onesale_salenum,isnull(h.onesale_retamt,0.0) as onesale_retamt,
                       isnull(i.onesale_retnum,0.0) as onesale_retnum,
                	   isnull(j.cust_price,0.0) as cust_price,isnull(k.cust_avg_price,0.0) as cust_avg_price
                FROM 
                (
				SELECT i.branch_no,x.new_vip_num FROM t_bd_branch_info i LEFT JOIN (
                SELECT ISNULL(branch_no,'未知') AS branch_no,COUNT(DISTINCT card_id) AS new_vip_num
                FROM 
				     t_rm_vip_info v
                 where 1=1
                 {0}
                GROUP BY v.branch_no
                ) AS x  ON i.branch_no = x.branch_no WHERE len(i.branch_no)=4) AS a,
                --新增会员绑定数
                (
				SELECT i.branch_no,x.new_vip_bind_num FROM t_bd_branch_info i LEFT JOIN(
                SELECT ISNULL(branch_no,'未知') AS branch_no,SUM(CASE when ISNULL(v.openid,'')='' THEN 0 ELSE 1 end) AS new_vip_bind_num
                FROM t_rm_vip_info v
                 where 1=1
                 {0}
                GROUP BY v.branch_no
				 ) AS x ON x.branch_no = i.branch_no WHERE LEN(i.branch_no)=4
                ) AS b,
                --一购人数
                (
				SELECT i.branch_no,x.onesale_num FROM t_bd_branch_info i LEFT JOIN (
                SELECT f.branch_no,COUNT(DISTINCT f.card_id) AS onesale_num
                FROM 
                (
                SELECT a.flow_no,left(a.branch_no,4) as branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v
                WHERE a.card_id=v.card_id
                {1}
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                 where 1=1
                 {0}
                )
                GROUP BY f.branch_no
				) AS x ON x.branch_no = i.branch_no WHERE LEN(i.branch_no)=4
                ) AS c,
                --一购金额
                (
				SELECT i.branch_no,onesale_amt FROM t_bd_branch_info i LEFT JOIN(
                SELECT f.branch_no,sum(CASE f.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -f.sale_money WHEN 'A' THEN f.sale_money ELSE 0 end) AS onesale_amt
                FROM 
                (
                SELECT a.flow_no,LEFT(a.branch_no,4) AS branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v
                WHERE a.card_id=v.card_id 
                 {1}
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                  where  1=1
                   {0}
                )
                GROUP BY f.branch_no
				) AS x ON x.branch_no = i.branch_no WHERE LEN(i.branch_no)=4
                ) AS e,
                --消费金额
                (
				SELECT i.branch_no,onesale_saleamt FROM t_bd_branch_info i LEFT JOIN(
                SELECT f.branch_no,sum(CASE f.sell_way WHEN 'A' THEN f.sale_money ELSE 0 end) AS onesale_saleamt
                FROM 
                (
                SELECT a.flow_no,LEFT(a.branch_no,4) AS branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v
                WHERE a.card_id=v.card_id 
                 {1} 
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                  where 1=1  {0}
                )
                GROUP BY f.branch_no
				) AS x ON x.branch_no = i.branch_no WHERE LEN(i.branch_no)=4
                ) AS f,
                --消费次数
                (
				SELECT i.branch_no,x.onesale_salenum FROM t_bd_branch_info i LEFT JOIN(
                SELECT f.branch_no,count(DISTINCT f.flow_no) AS onesale_salenum
                FROM 
                (
                SELECT a.flow_no,LEFT(a.branch_no,4) AS branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v
                WHERE a.card_id=v.card_id
                 {1}
                AND a.sell_way='A'
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                  where 1=1
                   {0}
                )
                GROUP BY f.branch_no
				) AS x ON x.branch_no = i.branch_no WHERE LEN(i.branch_no)=4
                ) AS g,
                --退货金额
                (
				SELECT i.branch_no,onesale_retamt FROM t_bd_branch_info i LEFT JOIN(
                SELECT f.branch_no,sum(CASE f.sell_way WHEN 'B' THEN f.sale_money ELSE 0 end) AS onesale_retamt
                FROM 
                (
                SELECT a.flow_no,LEFT(a.branch_no,4) AS branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v
                WHERE a.card_id=v.card_id
                 {1}
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                  where 1=1
                  {0}
                )
                GROUP BY f.branch_no
				) AS x ON x.branch_no = i.branch_no WHERE LEN(i.branch_no)=4
                ) AS h,
                --退货次数
                (
				SELECT i.branch_no,onesale_retnum FROM t_bd_branch_info i LEFT JOIN(
                SELECT f.branch_no,sum(CASE f.sell_way WHEN 'B' THEN 1 ELSE 0 end) AS onesale_retnum
                FROM 
                (
                SELECT a.flow_no,LEFT(a.branch_no,4) AS branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v
                WHERE a.card_id=v.card_id
                 {1}
                AND a.flow_id=1
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                  where 1=1
                  {0}
                )
                GROUP BY f.branch_no
				) AS x ON x.branch_no = i.branch_no WHERE LEN(i.branch_no)=4
                ) AS i,
                --客单价
                (
				SELECT i.branch_no,cust_price FROM t_bd_branch_info i LEFT JOIN(
                SELECT a.branch_no,(CASE WHEN (ISNULL(c.onesale_salenum,0)+ISNULL(d.onesale_retnum,0))=0 THEN 0 ELSE ((ISNULL(a.onesale_saleamt,0))-(ISNULL(b.onesale_retamt,0)))/(c.onesale_salenum+d.onesale_retnum) end) AS cust_price
                FROM (
                SELECT f.branch_no,sum(CASE f.sell_way WHEN 'A' THEN f.sale_money ELSE 0 end) AS onesale_saleamt
                FROM 
                (
                SELECT a.flow_no,LEFT(a.branch_no,4) AS branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v
                WHERE a.card_id=v.card_id
                {1} 
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                  where 1=1 
                  {0}
                )
                GROUP BY f.branch_no
                ) AS a,
                (
                SELECT f.branch_no,sum(CASE f.sell_way WHEN 'B' THEN f.sale_money ELSE 0 end) AS onesale_retamt
                FROM 
                (
                SELECT a.flow_no,LEFT(a.branch_no,4) AS branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v
                WHERE a.card_id=v.card_id
                 {1} 
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                  where 1=1 
                   {0}
                )
                GROUP BY f.branch_no
                ) AS b,
                (
                SELECT f.branch_no,count(DISTINCT f.flow_no) AS onesale_salenum
                FROM 
                (
                SELECT a.flow_no,LEFT(a.branch_no,4) AS branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v
                WHERE a.card_id=v.card_id
                 {1}  
                AND a.sell_way='A'
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                  where 1=1 
                  {0}
                )
                GROUP BY f.branch_no
                ) AS c,
                (
                SELECT f.branch_no,sum(CASE f.sell_way WHEN 'B' THEN 1 ELSE 0 end) AS onesale_retnum
                FROM 
                (
                SELECT a.flow_no,LEFT(a.branch_no,4) AS branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v
                WHERE a.card_id=v.card_id
                 {1}
                AND a.flow_id=1
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                  where 1=1 
                   {0}
                )
                GROUP BY f.branch_no
                ) AS d
                WHERE a.branch_no =b.branch_no AND b.branch_no = c.branch_no AND c.branch_no =d.branch_no
				) AS x ON x.branch_no = i.branch_no WHERE LEN(i.branch_no)=4
                ) AS j,
                --客均价
                (
				SELECT i.branch_no,cust_avg_price FROM t_bd_branch_info i LEFT JOIN(
                SELECT a.branch_no,(CASE WHEN (ISNULL(c.onesale_num,0))=0 THEN 0 ELSE ((ISNULL(a.onesale_saleamt,0))-(ISNULL(b.onesale_retamt,0)))/(c.onesale_num) end) AS cust_avg_price
                FROM (
                SELECT f.branch_no,sum(CASE f.sell_way WHEN 'A' THEN f.sale_money ELSE 0 end) AS onesale_saleamt
                FROM 
                (
                SELECT a.flow_no,LEFT(a.branch_no,4) AS branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v
                WHERE a.card_id=v.card_id
                 {1}
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                  where 1=1 
                      {0}
                )
                GROUP BY f.branch_no
                ) AS a,
                (
                SELECT f.branch_no,sum(CASE f.sell_way WHEN 'B' THEN f.sale_money ELSE 0 end) AS onesale_retamt
                FROM 
                (
                SELECT a.flow_no,LEFT(a.branch_no,4) AS branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v
                WHERE a.card_id=v.card_id 
                 {1}
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                  where 1=1 
                  {0}
                )
                GROUP BY f.branch_no
                ) AS b,
                (
                SELECT f.branch_no,COUNT(DISTINCT f.card_id) AS onesale_num
                FROM 
                (
                SELECT a.flow_no,LEFT(a.branch_no,4) AS branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v
                WHERE a.card_id=v.card_id
                 {1}
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                  where 1=1 
                  {0}
                )
                GROUP BY f.branch_no
                ) AS c
                WHERE a.branch_no =b.branch_no AND b.branch_no = c.branch_no
				) AS x ON x.branch_no = i.branch_no WHERE LEN(i.branch_no)=4
                ) AS k
                RIGHT join
                dbo.t_bd_branch_info AS l ON k.branch_no = l.branch_no
                WHERE a.branch_no=b.branch_no 
                  AND b.branch_no=c.branch_no 
                  AND c.branch_no=e.branch_no 
                  AND e.branch_no=f.branch_no 
                  AND f.branch_no=g.branch_no 
                  AND g.branch_no=h.branch_no 
                  AND h.branch_no=i.branch_no 
                  AND i.branch_no=j.branch_no 
                  AND j.branch_no=k.branch_no
                  {2}
				";
            #endregion
            // Three filter buffers. vipWhere feeds {0}, saleflowWhere feeds {1} and
            // bymallquerrywhere feeds {2}. A buffer left empty leaves its placeholder blank, and
            // the query still runs because each slot follows a complete WHERE clause.
            StringBuilder vipWhere = new StringBuilder();
            StringBuilder saleflowWhere = new StringBuilder();
            StringBuilder bymallquerrywhere = new StringBuilder();
            // Applies the start date to both the member registration date and the sale date, so
            // new members and their purchases come from the same window. GetParams runs the
            // identical test, so @beginDate is referenced only when it is also supplied.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                vipWhere.Append(" AND v.oper_date >= @beginDate ");
                saleflowWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            // Sets the end-of-window bound. Its parameter value may be replaced with the report
            // time or with the end of that day, as GetParams shows.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                vipWhere.Append(" AND v.oper_date <= @endDate ");
                saleflowWhere.Append(" AND a.oper_date <= @endDate ");
            }
            // Branch filtering applies to members by their own branch_no and to the outer rows by
            // a.branch_no. It does not reach sale flows, so a member's purchases in other branches
            // still count toward the member's branch.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                vipWhere.Append(" AND v.branch_no LIKE @branch_no ");
                bymallquerrywhere.Append(" AND a.branch_no LIKE @branch_no");
            }
            // Always appended, so branches whose trade_type is '2' never appear as report rows,
            // even with no branch condition given.
            bymallquerrywhere.Append(" AND a.branch_no NOT IN (SELECT branch_no from t_bd_branch_info WHERE trade_type = '2')");
            //查询授权门店和大店代表的小店---------------------
            string grantbranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
            // Holds the comma-separated card-type list that is inserted directly into IN (...).
            // Empty means no card-type scope applies, and the code falls back to branch grants.
            string activevipmana = "";
            // Operator "1001" skips every access restriction below, so that operator sees all card
            // types and all sale branches.
            if (currentOperId != "1001")
            {
                // The call runs once for any other operator. Its result decides between card-type
                // scoping and branch-grant scoping in both branches below.
                activevipmana = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                // Area login at branch "0000" with card types applies them to both members and
                // sales. Without card types, only sales are limited to the granted branches.
                // Branch "0000" without area login falls through both tests and gets no
                // restriction.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!String.IsNullOrEmpty(activevipmana))
                    {
                        vipWhere.Append(" and v.card_type in (" + activevipmana + ") ");
                        saleflowWhere.Append(" and v.card_type in (" + activevipmana + ") ");
                    }
                    else
                    {
                        // With no granted branches, AND 1=2 removes every sale row. All sale-based
                        // columns then become 0 through the ISNULL calls in the outer select,
                        // while member counts are still reported.
                        if (!String.IsNullOrEmpty(grantbranch))
                        {
                            saleflowWhere.Append(" AND left(a.branch_no,4) IN(" + grantbranch + ")");
                        }
                        else
                        {
                            saleflowWhere.Append(" AND 1=2");
                        }
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    // A non-"0000" branch gets the same card-type rule. Only the fallback differs,
                    // and in that fallback the member counts in {0} stay unrestricted.
                    if (!String.IsNullOrEmpty(activevipmana))       //调用会员权限
                    {
                        vipWhere.Append(" and v.card_type in (" + activevipmana + ") ");
                        saleflowWhere.Append(" and v.card_type in (" + activevipmana + ") ");
                    }
                    else
                    {
                        // For trade type "1", sales are allowed for branches whose branch_header
                        // equals grantbranch, plus the branch itself when its trade_type is '1'.
                        // grantbranch is placed unquoted into both comparisons here, unlike the IN
                        // list in the other path.
                        if (currentBranchTradeType == "1") //当前门店为大店
                        {
                            saleflowWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantbranch + " or (trade_type = '1' and branch_no =" + grantbranch + ") )");
                        }
                        else
                        {
                            saleflowWhere.Append(" AND left(a.branch_no,4) IN(" + grantbranch + ")");
                        }
                    }
                }
            }
            // Turns each buffer into the string for its placeholder. An empty buffer yields an
            // empty string, which keeps the WHERE clauses syntactically complete.
            string vipCondition = vipWhere.Length > 0 ? vipWhere.ToString() : "";
            string saleflowCondition = saleflowWhere.Length > 0 ? saleflowWhere.ToString() : "";
            string bymallquerrywhere1 = bymallquerrywhere.Length > 0 ? bymallquerrywhere.ToString() : "";
            // Placeholder order must match the query: vip filters to {0} (many subqueries),
            // sale-flow filters to {1} (every sale subquery) and outer filters to {2} (once, after
            // the join conditions).
            sql = String.Format(sql, vipCondition, saleflowCondition, bymallquerrywhere1);
            return sql;
        }

        /// <summary>
        /// Select-list fragment of totals over the report's column aliases. It sums the count and
        /// amount columns only. onesale_rate, cust_price and cust_avg_price are ratios and are
        /// absent, so renaming any summed alias in the main query means changing it here as well.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(new_vip_num) AS new_vip_num,sum(new_vip_bind_num) as new_vip_bind_num,
                     sum(onesale_num) as onesale_num,sum(onesale_amt) as onesale_amt,sum(onesale_saleamt) as onesale_saleamt,
                     sum(onesale_salenum) as onesale_salenum,sum(onesale_retamt) as onesale_retamt,sum(onesale_retnum) as onesale_retnum";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, a far-past fallback start is bound instead, so
                // the lower bound still excludes nothing.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime begindate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    begindate = beginDate.Value;
                sqlParams.Add(new SqlParameter("@beginDate", begindate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime enddate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later, with time given, is replaced by time itself.
                    // The window then ends at that moment rather than later in the day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        enddate = time.Value;
                    }
                    else
                    {
                        // An earlier end date is widened to the last second of that day, so a
                        // date-only value at midnight keeps that whole day. For example, a day's
                        // 00:00:00 becomes 23:59:59 of the same day.
                        enddate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", enddate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Adds a trailing % so the LIKE tests match by prefix. For example, "01" becomes
                // "01%", which matches branches "0101" and "0102" as well as "01".
                sqlParams.Add(new SqlParameter("@branch_no",conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            return sqlParams;
        }

        /// <summary>
        /// Rows are ordered by the branch_no column, so output follows the branch number as text.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no asc";
        }
    }
}
