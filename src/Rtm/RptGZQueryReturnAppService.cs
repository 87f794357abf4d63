/*
 * Builds the SQL text and parameters for a detail report over t_rm_gzcustomer that returns only
 * rows whose pay_flag is '1', with one output row per table row. GetSqlString turns the optional
 * filters in the conditions dictionary, plus a branch-permission fragment from the base class,
 * into a WHERE clause. GetParams builds the SqlParameter list from the same dictionary using the
 * same presence checks, so every @name written into the text gets a value. GetSumSqlString and
 * GetDefaultSort give the base report class its totals expression and default sort column. Adding
 * or removing a filter means changing both filter methods together.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Data.SqlClient;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 回款明细查询
    /// </summary>
    public class RptGZQueryReturnAppService : BaseReportAppService<RptGZQueryReturnDTO>
    {
        /// <summary>
        /// Returns the finished statement text. A filter is added only when its key exists and its
        /// trimmed string value is non-empty, which is the same test GetParams applies before it
        /// adds the matching parameter.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
                                  string currentBranchNo, string currentBranchTradeType,
                                  bool isAreaLogin, string currentAreaNo)
        {
            // cust_tel keeps only the part before the first '/'. For '123/456', CHARINDEX gives 4,
            // and SUBSTRING from position 0 with length 4 yields the three characters '123'. A
            // value without '/' passes through unchanged. oper_id falls back to the row's own
            // oper_id when pay_oper is NULL. {0} receives the WHERE clause built below.
            const string sql = @" 
SELECT  flow_no ,
        temp_cust_no AS cust_no ,
        cust_name ,
        cust_man ,
        oper_date ,
        sale_amt ,
        ( CASE WHEN ISNULL(pay_flag, '0') = '0' THEN '未回款' ELSE '已回款' END ) AS pay_flag ,
        pay_no ,
        pay_amt ,
        pay_date ,
        ISNULL(pay_oper, oper_id) AS oper_id
		,(case  
		when CHARINDEX('/',t_rm_gzcustomer.cust_tel)>0 
		then isnull(substring(t_rm_gzcustomer.cust_tel,0,CHARINDEX('/',t_rm_gzcustomer.cust_tel)),'') 
		else t_rm_gzcustomer.cust_tel 
		end) as cust_tel

FROM    t_rm_gzcustomer
{0}";
            // Starts with the pay_flag filter, which every query carries whatever other conditions
            // are supplied.
            var where = new StringBuilder();
            where.Append(" AND t_rm_gzcustomer.pay_flag='1' ");//查询回款信息必须传回款状态
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // When cb_hkdate is true, the range tests pay_date instead of oper_date. The
                // end-date branch below makes the same choice, so both bounds always test the same
                // column.
                if (conditions.ContainsKey("cb_hkdate") && conditions["cb_hkdate"].ToObject<bool>())
                {
                    where.Append(" AND t_rm_gzcustomer.pay_date >= @beginDate ");
                }
                else
                {
                    where.Append(" AND t_rm_gzcustomer.oper_date >= @beginDate ");
                }
            }
            //结束日期 
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                if (conditions.ContainsKey("cb_hkdate") && conditions["cb_hkdate"].ToObject<bool>())
                {
                    where.Append(" AND t_rm_gzcustomer.pay_date <= @endDate ");
                }
                else
                {
                    where.Append(" AND t_rm_gzcustomer.oper_date <= @endDate ");
                }

            }
            //单据编号
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_gzcustomer.flow_no LIKE @flow_no");
            }
            //回款流水号
            if (conditions.ContainsKey("pay_no") && !string.IsNullOrEmpty(conditions["pay_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_gzcustomer.pay_no LIKE @pay_no");
            }
            //门店号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND LEFT(t_rm_gzcustomer.branch_no,4)=@branch_no");
            }
            //经手人
            if (conditions.ContainsKey("cust_man") && !string.IsNullOrEmpty(conditions["cust_man"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_gzcustomer.cust_man LIKE @cust_man");
            }
            //客户名称
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_gzcustomer.cust_name LIKE @cust_name");
            }
            //客户代码
            if (conditions.ContainsKey("cust_no") && !string.IsNullOrEmpty(conditions["cust_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_gzcustomer.temp_cust_no LIKE @cust_no");
            }
            //用户权限过滤
            //公共方法
            var filterByUserGrant = GrantByBranch("t_rm_gzcustomer", "branch_no", conditions,
                currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            where.Append(filterByUserGrant);
            // "1=1" lets every appended fragment, including whatever GrantByBranch returns, begin
            // with AND without special handling for the first one.
            var whereString = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            // The WHERE text replaces the {0} placeholder at the end of the SELECT.
            var result = string.Format(sql, whereString);

            return result;
        }
        /// <summary>
        /// Aggregate expressions over the two amount columns. Their aliases match column names the
        /// detail query outputs.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_amt) AS sale_amt,SUM(pay_amt) AS pay_amt";
        }
        /// <summary>
        /// The default ordering is flow_no, a column the detail query outputs.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return @"flow_no";
        }
        /// <summary>
        /// Supplies values for the placeholders GetSqlString writes, under the same key checks.
        /// LIKE values get a trailing '%' so they match by prefix: flow_no 'AB1' becomes 'AB1%' and
        /// matches 'AB100' and 'AB1X'. The time argument affects only the end bound.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var result = new List<SqlParameter>();
            DateTime? dtQ;

            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dtQ = conditions["beginDate"].ToObject<DateTime?>();
                // If the token converts to a null DateTime?, the start falls back to this fixed
                // early date. The parameter is still added, so the @beginDate already written into
                // the SQL always has a value.
                var bDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtQ != null)
                {
                    bDateTime = (DateTime)dtQ;
                }
                result.Add(new SqlParameter("@beginDate", bDateTime));
            }
            //结束日期 
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dtQ = conditions["endDate"].ToObject<DateTime?>();
                // Fixed late default, kept only when conversion yields null.
                var eDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtQ != null)
                {
                    DateTime dt = (DateTime)dtQ;
                    // If the end date is today or later (by the server clock) and time is given,
                    // the bound becomes that time, so the range stops at that moment. An earlier
                    // day, or any day when time is null, is extended to the end of that day.
                    if (DateTime.Compare(dt, DateTime.Now.Date) >= 0 && time != null)
                    {
                        eDateTime = (DateTime)time;
                    }
                    else
                    {
                        // Adds 23:59:59 to the converted value, so a date at midnight becomes the
                        // last whole second of that day. A value that already carries a time of
                        // day is shifted by the same amount.
                        eDateTime = ((DateTime)dtQ).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                result.Add(new SqlParameter("@endDate", eDateTime));
            }
            //订单编号
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }

            //门店号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // No '%' is added here because the SQL compares this value for equality with the
                // first four characters of branch_no. '0001' therefore matches a stored '000105',
                // and a trimmed value longer than four characters matches no row.
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }

            //客户代码
            if (conditions.ContainsKey("cust_no") && !string.IsNullOrEmpty(conditions["cust_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@cust_no", conditions["cust_no"].ToObject<string>().Trim() + "%"));
            }
            //客户名称
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@cust_name", conditions["cust_name"].ToObject<string>().Trim() + "%"));
            }
            //经手人
            if (conditions.ContainsKey("cust_man") && !string.IsNullOrEmpty(conditions["cust_man"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@cust_man", conditions["cust_man"].ToObject<string>().Trim() + "%"));
            }
            //回款流水
            if (conditions.ContainsKey("pay_no") && !string.IsNullOrEmpty(conditions["pay_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@pay_no", conditions["pay_no"].ToObject<string>().Trim() + "%"));
            }

            return result;
        }
    }

    /// <summary>
    /// 公共表
    /// </summary>
    public class RptGZQueryReturnDTO : BaseReportDTO
    {
        /// <summary>
        /// 销售单号
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 销售时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 销售员
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 销售员名称
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 回款金额
        /// </summary>
        public decimal? pay_amt { get; set; }
        /// <summary>
        /// 回款单号
        /// </summary>
        public string pay_no { get; set; }
        /// <summary>
        /// 客户代码
        /// </summary>
        public string cust_no { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string cust_name { get; set; }
        /// <summary>
        /// 经手人
        /// </summary>
        public string cust_man { get; set; }
        /// <summary>
        /// 回款时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string cust_tel { get; set; }
    }
}
