/*
 * Builds the SQL for a salesman commission detail report over t_vip_saleman_deduct_result, with
 * RptSaleManDeductDetailDTO as the shape of one row. The class overrides four hooks of
 * BaseReportAppService: GetSqlString returns the row query with an optional WHERE clause,
 * GetParams returns the SqlParameters that clause names, GetSumSqlString returns the total
 * columns, and GetDefaultSort returns the ordering. GetSqlString and GetParams test the same three
 * keys of conditions with the same rule, so each placeholder put in the SQL has a matching
 * parameter.
 */
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSaleManDeductDetailAppService
        : BaseReportAppService<RptSaleManDeductDetailDTO>
    {
        /// <summary>
        /// Returns the query with the WHERE clause spliced in at {0}; only placeholder names enter
        /// the SQL text, and the filter values travel separately through GetParams.
        /// </summary>
        protected override string GetSqlString(
            Dictionary<string, JToken> conditions,
            string currentOperId,
            string currentBranchNo,
            string currentBranchTradeType, 
            bool isAreaLogin,
            string currentAreaNo)
        {
            // LEFT JOINs keep result rows whose salesman or scheme is missing, leaving sale_name
            // or deduct_name NULL. The flag CASEs turn '0' into 否 and any other value, NULL
            // included, into 是. project_name is empty when saleplan_id is NULL or 0, otherwise
            // looked up by flow_id, and that subquery must find at most one row. difference_sum is
            // end_goal minus current_sum, e.g. 1000 - 800 = 200, and is NULL if either side is
            // NULL.
            var sql = @" 
              SELECT a.sale_id,a.month_date,a.deduct_no,
                     (CASE a.ladder_flag WHEN '0' THEN '否' ELSE '是' END) AS ladder_flag,
                     (CASE a.saleplan_flag WHEN '0' THEN '否' ELSE '是' END) AS saleplan_flag,
                     project_name=CASE WHEN ISNULL(a.saleplan_id,0)=0 THEN '' ELSE (SELECT project_name FROM t_vip_saleman_target WHERE flow_id = a.saleplan_id) END,
                     a.start_goal,a.end_goal,
                     (CASE deduct_way WHEN '0' THEN '按每会员提成金额' WHEN '1' THEN '按每会员提成比率' ELSE '固定金额' end) AS deduct_way,
                     a.current_sum,a.deduct_num,a.deduct_rate,a.deduct_amt,b.sale_name,c.deduct_name,(a.end_goal-a.current_sum) as difference_sum 
                     FROM t_vip_saleman_deduct_result a 
                     LEFT JOIN t_rm_saleman b ON a.sale_id=b.sale_id
                     LEFT JOIN t_vip_saleman_deduct_type c ON a.deduct_no = c.deduct_no 
            {0}";

            // Collects AND-prefixed filters; a key counts only if present and non-blank after
            // trimming, the same test GetParams applies.
            var where = new System.Text.StringBuilder();

            if (conditions.ContainsKey("date") 
                && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.month_date = @date ");
            }

            // LIKE together with the % that GetParams appends makes this a prefix match.
            if (conditions.ContainsKey("sale_id") 
                && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.sale_id like @sale_id ");
            }
            
            if (conditions.ContainsKey("deduct_no") 
                && !string.IsNullOrEmpty(conditions["deduct_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.deduct_no like @deduct_no");
            }

            // The 1=1 lets every filter begin with AND. With no filters the clause is empty and
            // all rows come back; with only a date it is " WHERE 1=1  AND a.month_date = @date ".
            var whereString = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            var execSql = string.Format(sql,whereString);

            return execSql;
        }

        /// <summary>
        /// These names must match the SELECT aliases, since difference_sum exists only as a
        /// computed column there; SUM ignores NULL values.
        /// </summary>
        protected override string GetSumSqlString()
        {
            //求合计
            var sumSql = @"SUM(current_sum) AS current_sum,SUM(deduct_num) AS deduct_num,
                     SUM(deduct_amt) AS deduct_amt,SUM(difference_sum) AS difference_sum ";
            return sumSql;
        }

        /// <summary>
        /// Ascending sale_id keeps each salesman's rows together.
        /// </summary>
        protected override string GetDefaultSort()
        {
            //添加默认排序
            return "sale_id asc";
        }

        /// <summary>
        /// Adding a filter to GetSqlString without adding its parameter here, or the reverse,
        /// leaves a placeholder unbound or a parameter unreferenced.
        /// </summary>
        protected override List<SqlParameter> GetParams(
            Dictionary<string, JToken> conditions,
            System.DateTime? time)
        {
            var paramList = new List<SqlParameter>();

            if (conditions.ContainsKey("date") 
                && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                var date = conditions["date"].ToObject<string>();
                paramList.Add(new SqlParameter("@date", date));
            }

            if (conditions.ContainsKey("sale_id") 
                && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
            {
                // Trimmed and suffixed with %, so " 01 " becomes "01%" and matches 01, 010 or
                // 0123.
                paramList.Add(new SqlParameter("@sale_id", conditions["sale_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("deduct_no") 
                && !string.IsNullOrEmpty(conditions["deduct_no"].ToObject<string>().Trim()))
            {                
               paramList.Add(new SqlParameter("@deduct_no", conditions["deduct_no"].ToObject<string>().Trim() + "%"));
            }
            
            return paramList;
        }
    }

    /// <summary>
    /// Property names are spelled like the query's column aliases; the flags and deduct_way hold
    /// the labels made in SQL, not their codes, and nullable decimals keep a NULL amount apart from
    /// zero.
    /// </summary>
    public class RptSaleManDeductDetailDTO : BaseReportDTO
    {
        private string saleId;
        private string saleName;
        private string monthDate;
        private string deductNo;
        private string ladderFlag;
        private string saleplanFlag;
        private string projectName;
        private decimal? startGoal;
        private decimal? endGoal;
        private string deductWay;
        private decimal? currentSum;
        private decimal? deductNum;
        private decimal? deductRate;
        private decimal? deductAmt;
        private string deductName;
        private decimal? differenceSum;
    
        //员工编号
        public string sale_id
        {
            get { return saleId; }
            set { saleId = value; }
        }

        //姓名
        public string sale_name
        {
            get { return saleName; }
            set { saleName = value; }
        }

        //月份
        public string month_date
        {
            get { return monthDate; }
            set { monthDate = value; }
        }

        //计算方案编号
        public string deduct_no
        {
            get { return deductNo; }
            set { deductNo = value; }
        }

        //阶梯标志
        public string ladder_flag
        {
            get { return ladderFlag; }
            set { ladderFlag = value; }
        }

        //销售方案标志
        public string saleplan_flag
        {
            get { return saleplanFlag; }
            set { saleplanFlag = value; }
        }

        //销售方案
        public string project_name
        {
            get { return projectName; }
            set { projectName = value; }
        }

        //目标起点值
        public decimal? start_goal
        {
            get { return startGoal; }
            set { startGoal = value; }
        }

        //目标结束值
        public decimal? end_goal
        {
            get { return endGoal; }
            set { endGoal = value; }
        }

        //计算方式
        public string deduct_way
        {
            get { return deductWay; }
            set { deductWay = value; }
        }

        //当前累计值
        public decimal? current_sum
        {
            get { return currentSum; }
            set { currentSum = value; }
        }

        //累计会员数
        public decimal? deduct_num
        {
            get { return deductNum; }
            set { deductNum = value; }
        }

        //提成比率
        public decimal? deduct_rate
        {
            get { return deductRate; }
            set { deductRate = value; }
        }

        //提成金额
        public decimal? deduct_amt
        {
            get { return deductAmt; }
            set { deductAmt = value; }
        }

        //计算方案名称
        public string deduct_name
        {
            get { return deductName; }
            set { deductName = value; }
        }

        //差额
        public decimal? difference_sum
        {
            // Holds end_goal minus current_sum as computed in SQL; nothing here recomputes it.
            get { return differenceSum; }
            set { differenceSum = value; }
        }
    }
}
