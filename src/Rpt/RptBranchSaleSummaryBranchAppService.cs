/*
 * Supplies the pieces of a branch-level sales summary through base-class overrides, with
 * ReportUseHisdb set to true. GetBranchSqlString builds a statement that loads the permitted
 * branches, with their area names, into the temp table #branch. It narrows them by an area prefix
 * and by the text GrantByBranch returns for the current operator. GetParams binds the date range
 * and whichever optional filters are present. The sum members total five amount columns, grouped
 * by branch_no. checkSupplyNo checks a supplier code and flag against t_bd_supcust_info.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptBranchSaleSummaryBranchAppService : BaseGroupReportAppService<RptBranchSaleSummaryBranchDTO>
    {
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }
        protected override string GetBranchSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string branchFormat = "";
                     // SELECT INTO creates #branch. The inner join keeps only branches whose
                     // branch_clsno has a row in t_bd_branch_area. The closing semicolon ends the
                     // statement, so more SQL can follow it.
                     branchFormat = @"SELECT branch_no, branch_name, a.branch_clsno, b.branch_clsname
                        INTO #branch
                        FROM t_bd_branch_info a 
                        INNER JOIN t_bd_branch_area b ON a.branch_clsno = b.branch_clsno {0};";

            StringBuilder conditionContent = new StringBuilder();
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                conditionContent.Append(" AND a.branch_clsno LIKE @branch_area");
            }
            // Permission filter on a.branch_no for the current operator. Its text is appended
            // after the area filter.
            string temp1 = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            conditionContent.Append(temp1);
            

            // WHERE 1=1 is emitted only when some filter text exists, so appended fragments can
            // begin with AND. With no filters, {0} becomes empty and every joined branch is kept.
            string whereClasues = conditionContent.Length > 0 ? string.Format(" WHERE 1=1 {0}", conditionContent.ToString()) : "";
            string sqlString = string.Format(branchFormat, whereClasues);
            return sqlString;
        }
        /// <summary>
        /// Lists the same five columns that GetSumDictionary maps.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_cost_amt_notax) AS avg_cost_amt_notax,SUM(avg_profit_amt) AS avg_profit_amt";
        }
        protected override string GetDefaultSort()
        {
            return "branch_no ";
        }

        /// <summary>
        /// Both date bounds are always bound. They default to the far values below, and the end
        /// date is chosen as in the other report services: time for today or later, otherwise
        /// 23:59:59 of that day. Text filters are bound only when non-blank and get a trailing %
        /// for a prefix match.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ret = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                    beginDate = dt.Value;
            }
            ret.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            ret.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["sup_no"].ToObject<string>().Trim();
                // A value starting with [ is taken as an exact code. The text between the first [
                // and the first ] is bound without %, so [S01]Shop binds S01 and []x binds an
                // empty string. Any other value is bound as a prefix, so S01 becomes S01%.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    ret.Add(new SqlParameter("@sup_no", supcust_no));
                }
                else
                {
                    ret.Add(new SqlParameter("@sup_no", supcust_no + "%"));
                }
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }


            return ret;
        }


        /// <summary>
        ///判断供应商
        /// </summary>
        /// <param name="supcust_no">门店供应商编码</param>
        /// <param name="supcust_flag">门店供应商类型</param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Returns true when at least one t_bd_supcust_info row has both this code and this
            // flag. A null argument is sent as an empty string. Each call creates its own
            // repository and runs one query.
            EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository repository = new EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository();
            string strSql = "SELECT * FROM t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<EVMETOR.ESHOP5.Entity.t_bd_supcust_info> rel = repository.Database.SqlQuery<EVMETOR.ESHOP5.Entity.t_bd_supcust_info>(strSql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
            if (rel.Count == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Maps each output column to the SQL aggregate that totals it. The keys are the five
        /// columns named in GetSumSqlString.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>
            {
                { "so_qty",new SumExpression("SUM(so_qty)") },
                { "so_amt", new SumExpression("SUM(so_amt)") },
                { "avg_cost_amt", new SumExpression("SUM(avg_cost_amt)") },
                { "avg_cost_amt_notax", new SumExpression("SUM(avg_cost_amt_notax)") },
                { "avg_profit_amt", new SumExpression("SUM(avg_profit_amt)") }
            };
        }
        /// <summary>
        /// Rows are grouped by branch_no alone.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            List<string> ret = new List<string>
            {
                "branch_no"
            };
            return ret;
        }
        /// <summary>
        /// No extra ordering fields are given; GetDefaultSort supplies branch_no.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> ret = new List<string>
            {
            };
            return ret;
        }
    

    }

}
