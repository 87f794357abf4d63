/*
 * Builds the SQL for a salesman commission summary report from the same result table and joins as
 * the detail report, with RptSaleManDeductSumDTO as the row shape. It overrides the same four
 * BaseReportAppService hooks, and its filters, their key test and its parameter building match the
 * detail report. The row query keeps only the identifying columns, the flags, project_name and
 * deduct_amt, so the totals cover deduct_amt alone.
 */
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSaleManDeductSumAppService
        : BaseReportAppService<RptSaleManDeductSumDTO>
    {
        protected override string GetSqlString(
            Dictionary<string, JToken> conditions,
            string currentOperId,
            string currentBranchNo,
            string currentBranchTradeType, 
            bool isAreaLogin,
            string currentAreaNo)
        {
            // Same joins, flag labels and project_name lookup as the detail query, but without
            // goals, counts, rates or the computed difference; a row is still one result record,
            // not a per-salesman aggregate.
            var sql = @" 
              SELECT a.sale_id,a.month_date,a.deduct_no,
                     (CASE a.ladder_flag WHEN '0' THEN '否' ELSE '是' END) AS ladder_flag,
                     (CASE a.saleplan_flag WHEN '0' THEN '否' ELSE '是' END) AS saleplan_flag,
                     project_name=CASE WHEN ISNULL(a.saleplan_id,0)=0 THEN '' ELSE (SELECT project_name FROM t_vip_saleman_target WHERE flow_id = a.saleplan_id) END,
                     a.deduct_amt,b.sale_name,c.deduct_name
                     FROM t_vip_saleman_deduct_result a 
                     LEFT JOIN t_rm_saleman b ON a.sale_id=b.sale_id
                     LEFT JOIN t_vip_saleman_deduct_type c ON a.deduct_no = c.deduct_no
            {0}";

            var where = new System.Text.StringBuilder();

            if (conditions.ContainsKey("date") 
                && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.month_date = @date ");
            }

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

            // An empty builder yields an empty clause and every row; otherwise "WHERE 1=1" is
            // followed by the AND filters.
            var whereString = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            var execSql = string.Format(sql,whereString);

            return execSql;
        }

        /// <summary>
        /// Only deduct_amt is totalled, because it is the only numeric column this query selects.
        /// </summary>
        protected override string GetSumSqlString()
        {
            //求合计
            var sumSql = @"SUM(deduct_amt) AS deduct_amt";
            return sumSql;
        }

        protected override string GetDefaultSort()
        {
            //添加默认排序
            return "sale_id asc";
        }

        /// <summary>
        /// Must add a parameter for exactly the filters GetSqlString added, using the same
        /// present-and-non-blank test.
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
                // Appending % gives a prefix match, e.g. "A1" matches A1 and A15.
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
    /// Row shape for the summary; its property names follow the query's aliases, and deduct_amt
    /// stays nullable so NULL differs from zero.
    /// </summary>
    public class RptSaleManDeductSumDTO : BaseReportDTO
    {
        private string saleId;
        private string saleName;
        private string monthDate;
        private string deductNo;
        private string ladderFlag;
        private string saleplanFlag;
        private string projectName;
        private decimal? deductAmt;
        private string deductName;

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
    }
}
