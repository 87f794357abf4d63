/*
 * Builds the SQL text and parameters for a report of sales per store and day. A store is the first
 * four characters of branch_no. Each row carries the amount, receipt count, member receipts,
 * passenger-flow conversion and ratios against that day's total over all stores. GetSqlString
 * fills string.Format placeholders with WHERE fragments, and GetParams supplies the matching @
 * parameters. Both test each condition key the same way (key present and trimmed value non-empty),
 * so every @name written into the SQL has a value. A system setting decides whether the item_rate
 * column and its two extra joins are generated, which changes how many placeholders must be
 * filled.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Every column alias in the final SELECT of GetSqlString has a same-named property on
    /// RptCustomerConsumeBranchDTO. The inner column sell_count is not selected and has no such
    /// property, so a new output column needs a property of the same name.
    /// </summary>
    public class RptCustomerConsumeBranchAppService : BaseReportAppService<RptCustomerConsumeBranchDTO>
    {
        /// <summary>
        /// 查询时是否访问历史库
        /// </summary>
        protected override bool ReportUseHisdb { get { return true; } }
        #region 方法
        /// <summary>
        /// 构造报表的查询 sql
        /// </summary>
        /// <param name="conditions">条件</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="currentBranchNo">当前门店</param>
        /// <param name="currentBranchTradeType">当前门店的门店类型</param>
        /// <param name="isAreaLogin">是否为区域管理员登录</param>
        /// <param name="currentAreaNo">当前区域</param>
        /// <returns>查询sql</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Only the value "1" turns the item-rate columns on; any other value returned for
            // is_item_rate leaves them off.
            var sys_Item_Rate =this._sysSetSrv.GetSystemValByVarId("is_item_rate","0", true) == "1";

            // These three fragments stay empty when the setting is off. sSql then contains no {3}
            // or {4} placeholders, which is why the three-argument string.Format further down is
            // enough in that case.
            var itemRateSql = string.Empty;
            var itemRateFiledString = string.Empty;
            var itemRateWhereString = string.Empty;
            if (sys_Item_Rate)
            {
                // e counts distinct (receipt, item) pairs on 'A' rows and f on 'B' rows, per store
                // and day. The CONVERT makes the subtraction decimal so the division keeps its
                // fraction. For example, e=30, f=3 and sell_count=12 give (30-3)/12 = 2.25.
                itemRateSql = @"((ISNULL(e.item_count,0)- CONVERT(decimal, ISNULL(f.item_count,0)))/sell_count) as item_rate,";
                // Counts 'A' rows with flow_id = 1 minus 'B' rows with flow_id = 1 for the store
                // and day; item_rate divides by this. Because {0} excludes sell_way 'B', the
                // subtracted part adds nothing in this query.
                itemRateFiledString = @"SUM(case when sell_way = 'A' and flow_id = 1 then 1 else 0 end) - SUM(case when sell_way = 'B' and flow_id = 1 then 1 else 0 end) as sell_count,";
                // e and f, read through {3} and {4}, group by receipt, item, branch_no and day.
                // The inner CASE yields 1 for every group, so the outer count is the number of
                // distinct (receipt, item) pairs per 4-character store code and day.
                itemRateWhereString = @"left join 
							(
							select count(main.item_count) as item_count,left(main.branch_no,4) as branch_no,oper_date from 
							(select case when COUNT(item_no) >= 1 then 1 else 0 end as item_count,flow_no,item_no,branch_no,CONVERT(varchar(10),oper_date,120) as oper_date 
							from t_rm_saleflow  WITH(nolock)
							{3}
							group by flow_no,item_no,branch_no,CONVERT(varchar(10),oper_date,120)) main group by left(main.branch_no,4),main.oper_date
							) e on b.branch_no= left(e.branch_no,4) and a.oper_date=e.oper_date

							left join 
							(
							select count(main.item_count) as item_count,left(main.branch_no,4) as branch_no, oper_date from 
							(select case when COUNT(item_no) >= 1 then 1 else 0 end as item_count,flow_no,item_no,branch_no,CONVERT(varchar(10),oper_date,120) as oper_date 
							from t_rm_saleflow  WITH(nolock)
							{4}
							group by flow_no,item_no,branch_no,CONVERT(varchar(10),oper_date,120)) main group by left(main.branch_no,4),main.oper_date
							) f on b.branch_no= left(f.branch_no,4) and a.oper_date=f.oper_date ";
            }

            // Rows start from a, which has one row per day with totals over all stores (filter
            // {2}). It is left joined to b, which has one row per store and day (filter {0}), so
            // each store-day row carries its day total. c supplies the store name and class
            // through the four-character code, and d supplies sale_qty for joint_rate. {1} is the
            // final WHERE, and {3} and {4} sit inside itemRateWhereString. Any literal brace added
            // to this SQL must be doubled, or string.Format will fail.
            string sSql = @" 
                     SELECT c.branch_no,
                            c.branch_name,
                            c.branch_clsno,
                            (select top 1 branch_clsname from t_bd_branch_area where branch_clsno = c.branch_clsno) as branch_clsname,
                            b.oper_date,
                            b.pos_amt,
                            b.pos_qty,
							b.vip_pos_qty,
                            a.sum_qty as sum_qty,
                            a.sum_amt as sum_amt,
							" + itemRateSql + @"
                            (case isnull(b.pos_qty,0) when 0 then 0 else d.sale_qty / b.pos_qty end)  as joint_rate,
                            (case isnull(a.sum_amt,0) when 0 then 0 else b.pos_amt / a.sum_amt end)  as amt_rate,
                            (case isnull(a.sum_qty,0) when 0 then 0 else (b.pos_qty * 1.00) / (a.sum_qty * 1.00) end)  as qty_rate,
                            (case isnull(b.pos_qty,0) when 0 then 0 else b.pos_amt / b.pos_qty end)  as avg_price, 
		                    b.passenger_num,
		                    conversion=(case b.passenger_num when 0 then 1.00 else (b.pos_qty*1.00)/(b.passenger_num*1.00) end)
                            FROM 
                            (
                                select 
                                CONVERT(varchar(10),oper_date,120) as oper_date,
                                sum(case sell_way when 'A' then sale_money when 'B' then -sale_money else 0 end) as sum_amt,
                                COUNT(DISTINCT flow_no) as sum_qty
                                from t_rm_saleflow WITH(nolock)
                                left join t_bd_branch_info WITH(nolock) on (t_bd_branch_info.branch_no = left(t_rm_saleflow.branch_no,4))
                                 {2}
                                group by CONVERT(varchar(10),oper_date,120)
                            ) a   
                            left join 
                            (

								select 
                                CONVERT(varchar(10),oper_date,120) as oper_date,
                                left(branch_no,4) as branch_no,
								" + itemRateFiledString + @"
                                sum(case sell_way when 'A' then sale_money WHEN 'B' THEN -sale_money else 0 end) as pos_amt,
                                COUNT(DISTINCT flow_no) as pos_qty,
SUM(CASE WHEN ISNULL(card_id,'')<>'' THEN  (CASE WHEN FLOW_ID = 1 THEN CASE sell_way WHEN 'A' THEN 1 WHEN 'C' THEN 1 ELSE -1 END ELSE 0 END) ELSE 0 end) AS vip_pos_qty,
								isnull((select SUM(passenger_num) from t_sys_passenger_flow where CONVERT(varchar(10),t_rm_saleflow.oper_date,120)=currentdate and left(t_rm_saleflow.branch_no,4)=branch_no),0) as passenger_num                            
                                from t_rm_saleflow WITH(nolock)
                                 {0}
                                group by left(branch_no,4),CONVERT(varchar(10),oper_date,120)
                                
                            )  b on a.oper_date = b.oper_date
                            left join t_bd_branch_info c WITH(nolock) on (c.branch_no = b.branch_no)
                            left join t_da_branch_daysum d WITH(nolock) on (d.oper_date = b.oper_date and d.branch_no = b.branch_no)
							" + itemRateWhereString + @"{1}";

            // strWhere becomes {0} (store-day subquery b) and strWhere0 becomes {2} (day totals
            // a). Both start with the return exclusion, so neither is ever empty.
            StringBuilder strWhere = new StringBuilder();
            StringBuilder strWhere0 = new StringBuilder();
            // 没有退货
            strWhere.Append(" AND t_rm_saleflow.sell_way != 'B' ");
            strWhere0.Append(" AND t_rm_saleflow.sell_way != 'B' ");

            // These feed {3} and {4} (the e and f joins) and only ever receive the date range. The
            // sell_way restriction is added when they are formatted.
            StringBuilder aStrWhere = new StringBuilder();
            StringBuilder bStrWhere = new StringBuilder();
            // This presence-and-non-empty test must match the one in GetParams. If a clause names
            // @beginDate without the parameter being added, the query cannot run.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
                strWhere0.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
                aStrWhere.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
                bStrWhere.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
                strWhere0.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
                aStrWhere.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
                bStrWhere.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
            }

            // The store, POS and permission filters go only into strWhere, so a's day totals still
            // cover every store. For example, a store with pos_amt 2000 on a day whose total is
            // 10000 gets amt_rate 0.2.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_rm_saleflow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Matches characters 5 to 8 of flow_no. GetParams appends "%", so the entered
                // value works as a prefix.
                strWhere.Append(" AND substring(t_rm_saleflow.flow_no,5,4) LIKE @pos_no");
            }

            // 允许查看的门店权限
            var notAllowOperBranchCondition = GrantByBranch("t_rm_saleflow", "branch_no",
                 conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The permission fragment from GrantByBranch restricts b only; the day totals in a are
            // not narrowed by it.
            strWhere.Append(notAllowOperBranchCondition);

            StringBuilder strWhere1 = new StringBuilder();
            // Rows from a whose day found no b row have a NULL b.branch_no, and LEN(NULL) > 0 is
            // not true, so this removes them. It also removes rows whose store code is empty.
            // Since this clause is always appended, c is never empty here.
            strWhere1.Append("  and LEN(b.branch_no)>0 ");
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND c.branch_clsno like @branch_clsno");
            }
            // The WHERE 1=1 prefix lets every appended fragment start with AND. strWhere and
            // strWhere0 are never empty, so a and bs are always real WHERE clauses.
            string a = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";
            string c = strWhere1.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere1.ToString()) : "";
            string bs = strWhere0.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere0.ToString()) : "";
            // The argument count must match the placeholders: five when the item-rate SQL is
            // included, three otherwise.
            if (sys_Item_Rate)
            {
                // With no begin or end date, aStrWhere and bStrWhere are empty. cs and ds then
                // become "", so e and f read every row with no sell_way restriction.
                string cs = aStrWhere.Length > 0 ? string.Format(" WHERE 1=1 {0} AND sell_way = 'A' ", aStrWhere.ToString()) : "";
                string ds = bStrWhere.Length > 0 ? string.Format(" WHERE 1=1 {0} AND sell_way = 'B' ", bStrWhere.ToString()) : "";
                string s = string.Format(sSql, a, c, bs, cs, ds);

                return s;
            }
            else
            {
                string s = string.Format(sSql, a, c, bs);

                return s;
            }
        }

        /// <summary>
        /// Unlike GetSqlString, this always includes item_rate and the e and f joins. It starts
        /// from the per-store subquery a and joins the day totals b, so the aliases are swapped. No
        /// returns are excluded, there is no LEN filter, and e and f are grouped by the full
        /// branch_no before being joined on its first four characters.
        /// </summary>
        protected string GetSqlStringOld(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sSql = @" 
                     SELECT c.branch_no,
                            c.branch_name,
                            c.branch_clsno,
                          ( select top 1 branch_clsname from t_bd_branch_area where branch_clsno = c.branch_clsno) as branch_clsname,
                            a.oper_date,
                            a.pos_amt,
                            a.pos_qty,
							a.vip_pos_qty,
                            b.sum_qty as sum_qty,
                            b.sum_amt as sum_amt,
							((ISNULL(e.item_count,0)- CONVERT(decimal, ISNULL(f.item_count,0)))/sell_count) as item_rate,
                            (case isnull(a.pos_qty,0) when 0 then 0 else d.sale_qty / a.pos_qty end)  as joint_rate,
                            (case isnull(b.sum_amt,0) when 0 then 0 else a.pos_amt / b.sum_amt end)  as amt_rate,
                            (case isnull(b.sum_qty,0) when 0 then 0 else (a.pos_qty * 1.00) / (b.sum_qty * 1.00) end)  as qty_rate,
                            (case isnull(a.pos_qty,0) when 0 then 0 else a.pos_amt / a.pos_qty end)  as avg_price, 
		                    a.passenger_num,
		                    conversion=(case a.passenger_num when 0 then 1.00 else (a.pos_qty*1.00)/(a.passenger_num*1.00) end)
                            FROM 
                            (
                                select 
                                CONVERT(varchar(10),oper_date,120) as oper_date,
                                left(branch_no,4) as branch_no,
								SUM(case when sell_way = 'A' and flow_id = 1 then 1 else 0 end) - SUM(case when sell_way = 'B' and flow_id = 1 then 1 else 0 end) as sell_count,
                                sum(case sell_way when 'A' then sale_money WHEN 'B' THEN -sale_money else 0 end) as pos_amt,
                                COUNT(DISTINCT flow_no) as pos_qty,
SUM(CASE WHEN ISNULL(card_id,'')<>'' THEN  (CASE WHEN FLOW_ID = 1 THEN CASE sell_way WHEN 'A' THEN 1 WHEN 'C' THEN 1 ELSE -1 END ELSE 0 END) ELSE 0 end) AS vip_pos_qty,
								isnull((select SUM(passenger_num) from t_sys_passenger_flow where CONVERT(varchar(10),t_rm_saleflow.oper_date,120)=currentdate and left(t_rm_saleflow.branch_no,4)=branch_no),0) as passenger_num                            
                                from t_rm_saleflow WITH(nolock)
                                 {0}
                                group by left(branch_no,4),CONVERT(varchar(10),oper_date,120)
                            ) a   
                            left join 
                            (
                                select 
                                CONVERT(varchar(10),oper_date,120) as oper_date,
                                sum(case sell_way when 'A' then sale_money when 'B' then -sale_money else 0 end) as sum_amt,
                                COUNT(DISTINCT flow_no) as sum_qty
                                from t_rm_saleflow WITH(nolock)
                                left join t_bd_branch_info WITH(nolock) on (t_bd_branch_info.branch_no = left(t_rm_saleflow.branch_no,4))
                                 {2}
                                group by CONVERT(varchar(10),oper_date,120)
                            )  b on a.oper_date = b.oper_date
                            left join t_bd_branch_info c WITH(nolock) on (c.branch_no = a.branch_no)
                            left join t_da_branch_daysum d WITH(nolock) on (d.oper_date = a.oper_date and d.branch_no = a.branch_no)
							left join 
							(
							select count(main.item_count) as item_count,main.branch_no,oper_date from 
							(select case when COUNT(item_no) >= 1 then 1 else 0 end as item_count,flow_no,item_no,branch_no,CONVERT(varchar(10),oper_date,120) as oper_date 
							from t_rm_saleflow  WITH(nolock)
							{3}
							group by flow_no,item_no,branch_no,CONVERT(varchar(10),oper_date,120)) main group by main.branch_no,main.oper_date
							) e on a.branch_no= left(e.branch_no,4) and a.oper_date=e.oper_date

							left join 
							(
							select count(main.item_count) as item_count,main.branch_no, oper_date from 
							(select case when COUNT(item_no) >= 1 then 1 else 0 end as item_count,flow_no,item_no,branch_no,CONVERT(varchar(10),oper_date,120) as oper_date 
							from t_rm_saleflow  WITH(nolock)
							{4}
							group by flow_no,item_no,branch_no,CONVERT(varchar(10),oper_date,120)) main group by main.branch_no,main.oper_date
							) f on a.branch_no= left(f.branch_no,4) and a.oper_date=f.oper_date
                            {1}";

            // Here strWhere0 (day totals, {2}) gets only the date range and no return exclusion,
            // so it stays empty when no dates are given.
            StringBuilder strWhere = new StringBuilder();
            StringBuilder strWhere0 = new StringBuilder();

            StringBuilder aStrWhere = new StringBuilder();
            StringBuilder bStrWhere = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
                strWhere0.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
                aStrWhere.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
                bStrWhere.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
                strWhere0.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
                aStrWhere.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
                bStrWhere.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_rm_saleflow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND substring(t_rm_saleflow.flow_no,5,4) LIKE @pos_no");
            }

            // 允许查看的门店权限
            var notAllowOperBranchCondition = GrantByBranch("t_rm_saleflow", "branch_no",
                 conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere.Append(notAllowOperBranchCondition);

            StringBuilder strWhere1 = new StringBuilder();
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND c.branch_clsno like @branch_clsno");
            }
           
            string a = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";
            // strWhere1 has no fixed clause in this method, so c is empty unless branch_clsno is
            // given.
            string c = strWhere1.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere1.ToString()) : "";
            string bs = strWhere0.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere0.ToString()) : "";
            string cs = aStrWhere.Length > 0 ? string.Format(" WHERE 1=1 {0} AND sell_way = 'A' ", aStrWhere.ToString()) : "";
            string ds = bStrWhere.Length > 0 ? string.Format(" WHERE 1=1 {0} AND sell_way = 'B' ", bStrWhere.ToString()) : "";
            // This SQL always contains {0} to {4}, so all five arguments are always passed, even
            // when some are empty strings.
            string s = string.Format(sSql, a, c, bs, cs, ds);

            return s;
        }

        /// <summary>
        /// Only additive columns are summed here. Ratios such as amt_rate, qty_rate and conversion
        /// are not in this list, because a sum of ratios has no meaning.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(pos_amt) AS pos_amt,SUM(pos_qty) AS pos_qty,SUM(passenger_num) AS passenger_num,SUM(vip_pos_qty) AS vip_pos_qty ";
        }

        protected override string GetDefaultSort()
        {
            // Names a column of the final SELECT in GetSqlString, which is the four-character
            // store code taken from c.
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();

            DateTime? endDate;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                // If the non-empty text does not convert to a DateTime value, the lower bound
                // falls back to 1900-01-01, which in effect imposes no start limit.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue)
                    beginDate = date.Value;
                paras.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                endDate = conditions["endDate"].ToObject<DateTime?>();
                // If the end value does not convert, the upper bound is 9999-01-01, which in
                // effect imposes no end limit.
                DateTime dt = new DateTime(9999, 1, 1, 0, 0, 0);
                // The report time is used only when the end date is today or later, a time was
                // passed, and the end date is still after now. For example, with now at 10:00 and
                // time at 09:55, an end of today 23:59:59 becomes 09:55, while an end of today
                // 00:00 stays 00:00.
                if (endDate.HasValue)
                {
                    //如果是查当日营业则改为报表生成时间
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // This caps the range at the given report time so that rows after it are
                        // left out.
                        dt = time.Value;
                        //如果截止日期是当前时间则查截止日期
                        if (DateTime.Compare(endDate.Value, DateTime.Now) < 0)
                        {
                            dt = endDate.Value;
                        }
                    }
                    else
                    {
                        // This covers past end dates and calls made without a time; the entered
                        // end value is used as it is.
                        dt = endDate.Value;
                    }
                }

                paras.Add(new SqlParameter("@endDate", dt));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trimmed value plus "%" gives a prefix match on the full branch_no. For example,
                // "01" matches every code starting with "01".
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() +"%"));
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // This is matched against characters 5 to 8 of flow_no, so a shorter value matches
                // every POS code that starts with it.
                paras.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // This is matched against c.branch_clsno in the final WHERE, so classes whose
                // codes begin with the value are kept.
                paras.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            return paras;
        }
        #endregion
    }
}
