/*
 * Builds a per-salesperson report of newly registered members and how those members bought and
 * returned goods, as SQL Server query text plus its parameters. GetSqlString fills three
 * placeholders in one large query: {0} narrows the member rows in t_rm_vip_info, {1} narrows the
 * joined t_rm_saleflow rows, and {2} narrows the final salesperson list. Those filters come from
 * the request conditions and from the operator's branch or card-type scope. GetParams reads the
 * same condition keys with the same tests, so each @ parameter the text names is supplied.
 * GetSumSqlString and GetDefaultSort give the total columns and the default order.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One report row per salesperson. Each property name equals a column alias selected by the
    /// query in the service below; counts are int, and money, rate and price values are nullable
    /// decimals.
    /// </summary>
    public class RptVipNewCustomerRecruitmentAnalysisSaleManDTO : BaseReportDTO
    {
        /// <summary>
        /// 业务员姓名
        /// </summary>
        public string sale_name { get; set; }

        /// <summary>
        /// 业务员编号
        /// </summary>
        public string sale_id { get; set; }

        /// <summary>
        /// 新增会员数
        /// </summary>
        public int new_vip_num { get; set; }

        /// <summary>
        /// 新增会员绑定数
        /// </summary>
        public int new_vip_bind_num { get; set; }

        /// <summary>
        /// 一购人数
        /// </summary>
        public int onesale_num { get; set; }

        /// <summary>
        /// 一购率
        /// </summary>
        public decimal? onesale_rate { get; set; }

        /// <summary>
        /// 一购金额
        /// </summary>
        public decimal? onesale_amt { get; set; }

        /// <summary>
        /// 一购消费金额
        /// </summary>
        public decimal? onesale_saleamt { get; set; }

        /// <summary>
        /// 一购消费次数
        /// </summary>
        public int onesale_salenum { get; set; }

        /// <summary>
        /// 一购退货金额
        /// </summary>
        public decimal? onesale_retamt { get; set; }

        /// <summary>
        /// 一购退货次数
        /// </summary>
        public int onesale_retnum { get; set; }

        /// <summary>
        /// 客单价
        /// </summary>
        public decimal? cust_price { get; set; }

        /// <summary>
        /// 客均价
        /// </summary>
        public decimal? cust_avg_price { get; set; }


    }

    /// <summary>
    /// Report service for the salesperson breakdown. It overrides the hooks that produce query
    /// text, total columns, parameters and sort order, and it holds a settings service used to find
    /// the operator's card-type scope.
    /// </summary>
    public class RptVipNewCustomerRecruitmentAnalysisSaleManAppService : BaseReportAppService<RptVipNewCustomerRecruitmentAnalysisSaleManDTO>
    {
        /// <summary>
        /// Used only in GetSqlString, to get the card-type list that limits which members and flows
        /// an operator's query covers.
        /// </summary>
        IVipSettingService _sysVipSet;
        public RptVipNewCustomerRecruitmentAnalysisSaleManAppService()
        {
            // The concrete VipSettingService is created here rather than passed in, so every
            // instance of this service uses it.
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Returns the finished query text. It collects filter fragments into three builders and
        /// formats them into the template's {0}, {1} and {2}. Date and salesperson filters depend
        /// only on the conditions; the scope filter depends on operator, branch, trade type and
        /// area login. Each fragment either names an @ parameter that GetParams adds under the same
        /// test, or inlines a literal list.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region sql

            // Eleven derived tables, a to k, each take t_rm_saleman LEFT JOIN an aggregate grouped
            // by sale_id. So each salesperson appears in every one, with NULL where nothing
            // matched, and isnull in the outer SELECT turns that into 0. Comma joins on sale_id
            // with l, the salesperson table, give one row per salesperson. Flow-based tables keep
            // only cards the {0} member subquery returns. Inside j and k the parts are
            // inner-joined, so a salesperson missing from any part, e.g. with no 'A' flows, gets 0
            // for that price.
            string sql = @"
                
                     SELECT l.sale_name,l.sale_id,isnull(a.new_vip_num,0) as new_vip_num,isnull(b.new_vip_bind_num,0) as new_vip_bind_num,isnull(c.onesale_num,0) as onesale_num,
                       case when isnull(a.new_vip_num,0)=0 then 0 else round(convert(decimal(16,4),isnull(c.onesale_num,0))/isnull(a.new_vip_num,0),4) end as onesale_rate,
                       isnull(e.onesale_amt,0) as onesale_amt,isnull(f.onesale_saleamt,0) as onesale_saleamt,isnull(g.onesale_salenum,0) as onesale_salenum,isnull(h.onesale_retamt,0) as onesale_retamt,isnull(i.onesale_retnum,0) as onesale_retnum,
                	   isnull(j.cust_price,0) as cust_price,isnull(k.cust_avg_price,0) as cust_avg_price
                FROM 
                (
				SELECT s.sale_id,new_vip_num FROM dbo.t_rm_saleman s LEFT JOIN (
                SELECT ISNULL(sale_id,'未知') AS sale_id,COUNT(DISTINCT card_id) AS new_vip_num
                FROM t_rm_vip_info v
                where 1=1
                {0}
                GROUP BY v.sale_id
				) AS x ON x.sale_id=s.sale_id
                ) AS a,
                --新增会员绑定数
                (
				SELECT s.sale_id,new_vip_bind_num FROM dbo.t_rm_saleman s LEFT JOIN (
                SELECT ISNULL(sale_id,'未知') AS sale_id,SUM(CASE when ISNULL(v.openid,'')='' THEN 0 ELSE 1 end) AS new_vip_bind_num
                FROM t_rm_vip_info v
                where 1=1
                {0}
                GROUP BY v.sale_id
				) AS x ON x.sale_id=s.sale_id
                ) AS b,
                --一购人数
                (
				SELECT s.sale_id,onesale_num FROM dbo.t_rm_saleman s LEFT JOIN (
                SELECT f.sale_id,COUNT(DISTINCT f.card_id) AS onesale_num
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 dbo.t_rm_saleman s
                WHERE a.card_id=v.card_id AND v.sale_id=s.sale_id
                {1}
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                 where  1=1
                 {0}
                )
                GROUP BY f.sale_id
				) AS x ON x.sale_id=s.sale_id
                ) AS c,
                --一购金额
                (
				SELECT s.sale_id,onesale_amt FROM dbo.t_rm_saleman s LEFT JOIN (
                SELECT f.sale_id,sum(CASE f.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -f.sale_money WHEN 'A' THEN f.sale_money ELSE 0 end) AS onesale_amt
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 dbo.t_rm_saleman s
                WHERE a.card_id=v.card_id AND v.sale_id=s.sale_id
                {1}
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                 where 1=1
                 {0}
                )
                GROUP BY f.sale_id
				) AS x ON x.sale_id = s.sale_id
                ) AS e,
                --消费金额
                (
				SELECT s.sale_id,onesale_saleamt FROM dbo.t_rm_saleman s LEFT JOIN (
                SELECT f.sale_id,sum(CASE f.sell_way WHEN 'A' THEN f.sale_money ELSE 0 end) AS onesale_saleamt
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 dbo.t_rm_saleman s
                WHERE a.card_id=v.card_id AND v.sale_id=s.sale_id
                {1}
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                 where  1=1
                 {0}
                )
                GROUP BY f.sale_id
				) AS x ON x.sale_id = s.sale_id
                ) AS f,
                --消费次数
                (
				SELECT s.sale_id,onesale_salenum FROM dbo.t_rm_saleman s LEFT JOIN (
                SELECT f.sale_id,count(DISTINCT f.flow_no) AS onesale_salenum
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 dbo.t_rm_saleman s
                WHERE a.card_id=v.card_id AND v.sale_id=s.sale_id
                {1}
                AND a.sell_way='A'
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                 where  1=1
                 {0}
                )
                GROUP BY f.sale_id
				) AS x ON x.sale_id = s.sale_id
                ) AS g,
                --退货金额
                (
				SELECT s.sale_id,onesale_retamt FROM dbo.t_rm_saleman s LEFT JOIN (
                SELECT f.sale_id,sum(CASE f.sell_way WHEN 'B' THEN f.sale_money ELSE 0 end) AS onesale_retamt
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 dbo.t_rm_saleman s
                WHERE a.card_id=v.card_id AND v.sale_id=s.sale_id
                {1}
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                 where  1=1
                 {0}
                )
                GROUP BY f.sale_id
				) AS x ON x.sale_id = s.sale_id
                ) AS h,
                --退货次数
                (
				SELECT s.sale_id,onesale_retnum FROM dbo.t_rm_saleman s LEFT JOIN (
                SELECT f.sale_id,sum(CASE f.sell_way WHEN 'B' THEN 1 ELSE 0 end) AS onesale_retnum
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 dbo.t_rm_saleman s
                WHERE a.card_id=v.card_id AND v.sale_id=s.sale_id
                {1}
                AND a.flow_id=1
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                 where  1=1
                 {0}
                )
                GROUP BY f.sale_id
				) AS x ON x.sale_id = s.sale_id
                ) AS i,
                --客单价
                (
				SELECT s.sale_id,cust_price FROM dbo.t_rm_saleman s LEFT JOIN (
                SELECT a.sale_id,(CASE WHEN (ISNULL(c.onesale_salenum,0)+ISNULL(d.onesale_retnum,0))=0 THEN 0 ELSE ((ISNULL(a.onesale_saleamt,0))-(ISNULL(b.onesale_retamt,0)))/(c.onesale_salenum+d.onesale_retnum) end) AS cust_price
                FROM (
                
                SELECT f.sale_id,sum(CASE f.sell_way WHEN 'A' THEN f.sale_money ELSE 0 end) AS onesale_saleamt
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 dbo.t_rm_saleman s
                WHERE a.card_id=v.card_id AND v.sale_id=s.sale_id
                {1}
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                 where  1=1
                 {0}
                )
                GROUP BY f.sale_id
                ) AS a,
                (
                SELECT f.sale_id,sum(CASE f.sell_way WHEN 'B' THEN f.sale_money ELSE 0 end) AS onesale_retamt
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 dbo.t_rm_saleman s
                WHERE a.card_id=v.card_id AND v.sale_id=s.sale_id
                {1}
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                 where  1=1
                 {0}
                )
                GROUP BY f.sale_id
                ) AS b,
                (
                SELECT f.sale_id,count(DISTINCT f.flow_no) AS onesale_salenum
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 dbo.t_rm_saleman s
                WHERE a.card_id=v.card_id AND v.sale_id=s.sale_id
                {1}
                AND a.sell_way='A'
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                 where  1=1
                 {0}
                )
                GROUP BY f.sale_id
                ) AS c,
                (
                SELECT f.sale_id,sum(CASE f.sell_way WHEN 'B' THEN 1 ELSE 0 end) AS onesale_retnum
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 dbo.t_rm_saleman s
                WHERE a.card_id=v.card_id AND v.sale_id=s.sale_id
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
                GROUP BY f.sale_id
                ) AS d
                WHERE a.sale_id =b.sale_id AND b.sale_id = c.sale_id AND c.sale_id =d.sale_id
				) AS x ON x.sale_id = s.sale_id
                ) AS j,
                --客均价
                (
				SELECT s.sale_id,cust_avg_price FROM dbo.t_rm_saleman s LEFT JOIN (
                SELECT a.sale_id,(CASE WHEN (ISNULL(c.onesale_num,0))=0 THEN 0 ELSE ((ISNULL(a.onesale_saleamt,0))-(ISNULL(b.onesale_retamt,0)))/(c.onesale_num) end) AS cust_avg_price
                FROM (
                SELECT f.sale_id,sum(CASE f.sell_way WHEN 'A' THEN f.sale_money ELSE 0 end) AS onesale_saleamt
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 dbo.t_rm_saleman s
                WHERE a.card_id=v.card_id AND v.sale_id=s.sale_id
                {1}
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                 where 1=1
                 {0}
                )
                GROUP BY f.sale_id
                ) AS a,
                (
                SELECT f.sale_id,sum(CASE f.sell_way WHEN 'B' THEN f.sale_money ELSE 0 end) AS onesale_retamt
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 dbo.t_rm_saleman s
                WHERE a.card_id=v.card_id AND v.sale_id=s.sale_id
                {1}
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                 where  1=1
                 {0}
                )
                GROUP BY f.sale_id
                ) AS b,
                (
                SELECT f.sale_id,COUNT(DISTINCT f.card_id) AS onesale_num
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,v.sale_id
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 dbo.t_rm_saleman s
                WHERE a.card_id=v.card_id AND v.sale_id=s.sale_id
                {1}
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT card_id
                 FROM t_rm_vip_info v
                 where 1=1
                 {0}
                )
                GROUP BY f.sale_id
                ) AS c
                WHERE a.sale_id =b.sale_id AND b.sale_id = c.sale_id
				) AS x ON x.sale_id = s.sale_id
                ) AS k,
                dbo.t_rm_saleman AS l
                WHERE a.sale_id=b.sale_id 
                  AND b.sale_id=c.sale_id 
                  AND c.sale_id=e.sale_id
                  AND e.sale_id=f.sale_id 
                  AND f.sale_id=g.sale_id 
                  AND g.sale_id=h.sale_id 
                  AND h.sale_id=i.sale_id 
                  AND i.sale_id=j.sale_id 
                  AND j.sale_id=k.sale_id
				  AND k.sale_id=l.sale_id
                  {2}
                  ";

            #endregion

            // Fragments for {0}: conditions on member rows, alias v in t_rm_vip_info.
            System.Text.StringBuilder saleWhere = new System.Text.StringBuilder();
            // Fragments for {1}: conditions on sale flow rows, alias a, plus v for the member
            // joined to each flow.
            System.Text.StringBuilder flowWhere = new System.Text.StringBuilder();
            // Fragments for {2}: conditions on the final salesperson table l.
            System.Text.StringBuilder sale2Where = new System.Text.StringBuilder();

            // A begin date narrows member rows by v.oper_date and flow rows by a.oper_date. A
            // missing key or a blank string adds nothing, which matches the test GetParams uses
            // before adding @beginDate.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                saleWhere.Append(" AND v.oper_date >= @beginDate ");
                flowWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            // Works the same as the begin date, with @endDate as an inclusive upper bound on both
            // oper_date columns.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                saleWhere.Append(" AND v.oper_date <= @endDate ");
                flowWhere.Append(" AND a.oper_date <= @endDate ");
            }
            // The salesperson filter is applied at all three levels, so members, flows and the
            // final list all use the prefix pattern GetParams builds for @sale_id.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                saleWhere.Append(" AND v.sale_id LIKE @sale_id");
                flowWhere.Append(" AND v.sale_id LIKE @sale_id");
                sale2Where.Append(" AND l.sale_id LIKE @sale_id");
            }
            // Branch list for the operator, from the base class. It is spliced into IN (...) text
            // below, so it must already be a SQL list fragment.
            string branchWhere = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
            // An operator id of "1001" skips the whole scope block, so only the date and
            // salesperson filters apply.
            if (currentOperId != "1001")
            {
                // Card-type list for the operator's scope. When it is non-empty, it is inlined
                // into card_type IN (...) on both member and flow rows and takes the place of any
                // branch restriction.
                string vip_manage = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                // Area login at branch "0000" gets the card-type scope if one exists, otherwise a
                // branch restriction on flows. Branch "0000" without area login falls through both
                // cases and gets no scope filter.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(vip_manage))
                    {
                        saleWhere.Append(" and v.card_type in ("+ vip_manage + ") ");
                        flowWhere.Append(" and v.card_type in (" + vip_manage + ") ");
                    }
                    else
                    {
                        // With no granted branches, " AND 1=2" removes every flow row. All
                        // purchase metrics then come out 0, while the member counts, which use
                        // only saleWhere, are still reported.
                        if (!string.IsNullOrEmpty(branchWhere))
                            flowWhere.Append(" AND left(a.branch_no,4) IN(" + branchWhere + ")");
                        else
                            flowWhere.Append(" AND 1=2");
                    }
                        
                }
                else if (currentBranchNo != "0000")
                {
                    // Any other branch follows the same card-type rule first, then falls back to a
                    // branch restriction on flows.
                    if (!string.IsNullOrEmpty(vip_manage))
                    {
                        saleWhere.Append(" and v.card_type in (" + vip_manage + ") ");
                        flowWhere.Append(" and v.card_type in (" + vip_manage + ") ");
                    }
                    else
                    {
                        // Trade type "1" widens the match to branches whose branch_header equals
                        // branchWhere, plus branchWhere itself when it has trade_type '1'. Here
                        // branchWhere is compared with =, so it must be a single value.
                        if (currentBranchTradeType == "1")
                        {
                            flowWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchWhere + " or (trade_type = '1' and branch_no =" + branchWhere + ") )");
                        }
                        else
                        {
                            // Other trade types match flows whose first four branch_no characters
                            // are in the granted list.
                            flowWhere.Append(" AND left(a.branch_no,4) IN(" + branchWhere + ")");
                        }
                    }
                       
                }
            }
            // An empty builder yields an empty string, so the placeholder disappears and each
            // "where 1=1" or final join condition still parses.
            string saleCondition = saleWhere.Length > 0 ? saleWhere.ToString() : "";
            string flowCondition = flowWhere.Length > 0 ? flowWhere.ToString() : "";
            string sale2Condition = sale2Where.Length > 0 ? sale2Where.ToString() : "";
            // string.Format treats every brace pair in the template as a placeholder, so any
            // literal brace added to the SQL must be written doubled.
            string queryString = string.Format(sql, saleCondition, flowCondition,sale2Condition);

            // Per salesperson the query yields onesale_rate = onesale_num / new_vip_num rounded to
            // 4 places, e.g. 3 / 8 = 0.3750, or 0 when there are no new members. onesale_amt adds
            // sell_way 'A' money and subtracts 'B' money, e.g. A 100 and B 30 give 70.
            // onesale_salenum counts distinct 'A' flow numbers, and onesale_retnum counts 'B' rows
            // among flow_id=1 rows. cust_price = (sale amount - return amount) / (sales +
            // returns), e.g. (500 - 100) / (3 + 1) = 100. cust_avg_price divides the same
            // difference by onesale_num, e.g. 400 / 2 = 200.
            return queryString;
        }

        /// <summary>
        /// Total-row columns. Only counts and amounts are summed, since a sum of per-salesperson
        /// rates or prices would not be the rate or price of the totals. The aliases match the row
        /// columns.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(new_vip_num) AS new_vip_num,sum(new_vip_bind_num) as new_vip_bind_num,
                     sum(onesale_num) as onesale_num,sum(onesale_amt) as onesale_amt,sum(onesale_saleamt) as onesale_saleamt,
                     sum(onesale_salenum) as onesale_salenum,sum(onesale_retamt) as onesale_retamt,sum(onesale_retnum) as onesale_retnum";
        }

        /// <summary>
        /// Builds the parameters that the filter fragments reference. Each key is tested exactly as
        /// in GetSqlString, so a parameter is added only when its name appears in the text. time is
        /// used only for an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Default used only when the value converts to null; it puts no real lower limit
                // on oper_date.
                DateTime begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    begin = beginDate.Value;
                parameters.Add(new SqlParameter("@beginDate", begin));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Default used only when the value converts to null, which leaves the upper bound
                // effectively open.
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later is replaced by the supplied time when there is
                    // one, so rows up to that moment are included.
                    if (DateTime.Compare(endDate.Value,System.DateTime.Now.Date) >=0 && time.HasValue)
                    {
                        end = time.Value;
                    }
                    else
                    {
                        // Earlier end dates, or today with no time supplied, are pushed 23:59:59
                        // later so that day's rows are included. For example, an end date with no
                        // time part becomes the same day at 23:59:59. Rows later than that within
                        // the last second are still excluded by the <= test.
                        end = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", end));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The trimmed value plus % makes a prefix LIKE match. For example, "S01" becomes
                // "S01%" and matches S01 and S012; a % or _ typed in the value also acts as a
                // wildcard.
                parameters.Add(new SqlParameter("@sale_id", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            return parameters;
        }

        /// <summary>
        /// Default ordering of report rows, by salesperson id ascending.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sale_id asc";
        }
    }
}
