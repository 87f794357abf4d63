/*
 * Builds a per-branch, per-salesman report over stored-value consumption rows, with a
 * rate-weighted column. GetSqlString builds a WHERE clause from the optional request conditions
 * and the operator's branch scope, and puts it into the {0} slot of a grouped query. GetParams
 * supplies the named parameters that those clauses use, checking the same conditions, so a clause
 * and its parameter must be added or left out together. GetSumSqlString and GetDefaultSort give
 * the totals expression and the default order. RptJCConBillDTO holds one result row, and its
 * properties carry the query's column aliases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptJCConBillAppService : BaseReportAppService<RptJCConBillDTO>
    {
        /// <summary>
        /// 实现基类方法，获取具体报表SQL
        /// </summary>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The tc column multiplies each group's consume_amt sum by a rate. The rate is @tc
            // when it is numeric and above zero, otherwise the salesman's return_rate, or 0 when
            // no salesman row joins. Example: a sum of 200 with @tc '0.05' gives 10, and with @tc
            // '0' and return_rate 0.1 it gives 20. The inner join to t_rm_vip_stored keeps only
            // rows whose sheet has a nonzero tot_num. return_rate is in the GROUP BY so it can be
            // used outside the aggregate.
            var strSql = @" 
select t1.branch_no,t3.branch_name,
       t1.sale_man,t4.sale_name as sale_man_name,
       SUM(t1.consume_amt) as real_money,
       SUM(t1.consume_amt) * (CASE when ISNUMERIC(@tc) = 1 and CONVERT(DECIMAL(38,18),@tc) > 0.0 then CONVERT(DECIMAL(38,18),@tc) else isnull(return_rate,0) end) tc
  from  t_rm_vip_stored_saleflow t1 
  INNER JOIN   t_rm_vip_stored t2 ON t1.sheet_no  = t2.sheet_no and t2.tot_num <> 0 
  INNER JOIN t_bd_branch_info t3 ON t1.branch_no = t3.branch_no 
Left join  t_rm_saleman  t4 On t1.sale_man  = t4.sale_id
  {0}

group by   t1.branch_no,t3.branch_name,t1.sale_man,t4.sale_name ,t4.return_rate";
            StringBuilder sbWhere = new StringBuilder();
            // This clause is always appended first, so the builder is never empty. It keeps only
            // rows with approve_flag '1' and sale_way 'A'.
            sbWhere.Append(" AND (t1.approve_flag = '1' ) AND (t1.sale_way='A') ");//消费销售状态 
            // The date bounds compare oper_date with @beginDate and @endDate, which GetParams adds
            // under the same non-empty check.
            if(conditions.ContainsKey("beginDate")&&!string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())){
                sbWhere.Append(" AND t1.oper_date >= "+" @beginDate ");
            }
            if(conditions.ContainsKey("endDate")&&!string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())){
                sbWhere.Append(" AND t1.oper_date <= "+" @endDate ");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // This is a prefix match, because GetParams appends % to the trimmed value. For
                // example, 'S0' matches S01 and S02.
                sbWhere.Append(" AND t1.sale_man LIKE @sale_man");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t1.branch_no LIKE @branch_no");
            }
            // The grant string is inserted below as raw SQL text, either inside IN(...) or after
            // =, so its value must read as valid SQL in those positions.
            string branchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch scoping and no sale_flag restriction.
            if (currentOperId != "1001")
            {
                // Limits rows to one salesman. @sale_id comes from the sale_id condition, or is an
                // empty string when that condition is absent.
                if(conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbWhere.Append(" and( t1.sale_man = @sale_id ) ");
                }
                // With branch 0000 and an area login, an empty grant string adds no branch filter.
                // Branch 0000 without an area login is not filtered at all.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        sbWhere.Append(" and left(t1.branch_no,4) in (" + branchStr + ") ");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    // Any other branch with an empty grant string gets AND 1=2, so the report
                    // returns no rows.
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        // For trade type '1', the first four characters of branch_no must name a
                        // branch headed by the granted branch, or the granted branch itself when
                        // its trade_type is '1'.
                        if (currentBranchTradeType == "1")
                        {
                            sbWhere.AppendFormat(" AND left(t1.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchStr);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND left(t1.branch_no,4)={0}", branchStr);
                        }
                    }
                    else sbWhere.Append(" AND 1=2");
                }
            }
            // WHERE 1=1 lets every collected clause begin with AND. The finished text fills the
            // {0} slot of strSql.
            string strWhere = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) :"";
            string reStr = string.Format(strSql, strWhere);
            
            return reStr;
        }

        protected override string GetSumSqlString()
        {
            // Only real_money is totalled; tc is not included in the totals.
            return "SUM(real_money) AS real_money";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no desc";
        }
        /// <summary>
        /// 报表SQL对应参数。
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time">当天查询的实际结束时间</param>
        /// <returns></returns>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pList = new List<SqlParameter>();
            DateTime? currentDate;
            // Each date is read only when its condition holds non-blank text, matching the check
            // in GetSqlString.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                currentDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the date converts to no value, this fixed early default becomes the lower
                // bound.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (currentDate.HasValue)
                {
                    beginDate = currentDate.Value;
                }
                pList.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                currentDate = conditions["endDate"].ToObject<DateTime?>();
                // If the end date converts to no value, this fixed far-future default becomes the
                // upper bound.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (currentDate.HasValue)
                {
                    //大于等于当前系统日期
                    if (DateTime.Compare(currentDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        //在查询结束时间加23小时、59分、59秒
                        endDate = currentDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                pList.Add(new SqlParameter("@endDate", endDate));
            }
            
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus % feeds the LIKE prefix match on t1.branch_no.
                pList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            // @tc is always added because the query text always references it. The default "0"
            // fails the greater-than-zero test in the SQL, so each salesman's return_rate is used
            // instead.
            if (conditions.ContainsKey("tc") && !string.IsNullOrEmpty(conditions["tc"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@tc", conditions["tc"].ToObject<string>().Trim()));
            }
            else
            {
                pList.Add(new SqlParameter("@tc", "0"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // This is added whenever sale_flag is true, so the salesman clause in GetSqlString
                // always has its parameter.
                pList.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }
            return pList;
        }
    }

    /// <summary>
    /// 金储销售单报表DTO
    /// </summary>
    public class RptJCConBillDTO : BaseReportDTO
    {
        /// <summary>
        /// Backing fields for one report row. Their properties match the query aliases branch_no,
        /// branch_name, sale_man, sale_man_name, real_money and tc.
        /// </summary>
        private string _branch_no;
        private string _branch_name;
        private string _sale_man;
        private string _sale_man_name;
        private decimal? _real_money;
        private decimal? _tc;
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }
        /// <summary>
        /// 营业员
        /// </summary>
        public string sale_man
        {
            get { return _sale_man; }
            set { _sale_man = value; }
        }
        /// <summary>
        /// Filled from a left join, so it is null when no salesman row matches sale_man.
        /// </summary>
        public string sale_man_name
        {
            get { return _sale_man_name; }
            set { _sale_man_name = value; }
        }
        public decimal? real_money
        {
            get { return _real_money; }
            set { _real_money = value; }
        }
        public decimal? tc
        {
            get { return _tc; }
            set { _tc = value; }
        }
    }
}
