/*
 * Builds a report of sheet master rows whose order_status is '3' and trans_no is 'SS', and returns
 * a list of approved sheet numbers with names. GetSqlString builds the report SELECT with lookup
 * subqueries for supplier, operator and branch names. It then appends filters for the optional
 * conditions and for the login's branch grants. GetParams supplies values for the same optional
 * placeholders, so both must test each condition key the same way. QuerySheetNoList filters sheets
 * by type, number fragment and branch, and Convert2SheetNoDTO attaches names from
 * t_bd_supcust_info.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptStopOrderQueryAppService : BaseReportAppService<RptStopOrderQueryDTO>
    {
        /// <summary>
        /// Returns the full report query, with {0} in the template replaced by a WHERE clause. Each
        /// optional filter is added only when its key exists and its trimmed string is non-empty.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The top 1 subqueries keep each name column to one value even when a lookup table
            // holds repeats; a missing match gives null. The case expression turns order_status
            // codes '0' to '3' into display labels, and any other code yields null.
            string sql = @" 
              select  
                 	t_wm_sheet_master.sheet_no, 
                 	t_wm_sheet_master.supcust_no,
                 	sup_name=(select top 1 sup_name from t_bd_supcust_info where supcust_no=t_wm_sheet_master.supcust_no),
                 	t_wm_sheet_master.order_man,   
                 	order_manname=(select top 1 oper_name from t_sys_operator where oper_id=t_wm_sheet_master.order_man), 
                 	t_wm_sheet_master.oper_id,
                 	oper_name=(select top 1 oper_name from t_sys_operator where oper_id=t_wm_sheet_master.oper_id), 
                 	t_wm_sheet_master.confirm_man, 
                 	confirm_manname=(select top 1 oper_name from t_sys_operator where oper_id=t_wm_sheet_master.confirm_man),
                 	t_wm_sheet_master.valid_date, 
                 	t_wm_sheet_master.oper_date, 
                 	t_wm_sheet_master.work_date,   
                 	--t_wm_sheet_master.order_status, 
                 	t_wm_sheet_master.branch_no,    
                 	branch_name=(select top 1 branch_name from t_bd_branch_info where branch_no=t_wm_sheet_master.branch_no),
                 	t_wm_sheet_master.approve_flag, 
                 	--isnull(t_wm_sheet_master.paid_amt,0) as paid_amt,
                 	isnull(t_wm_sheet_master.sheet_amt,0 ) as sheet_amt, 
                     (case t_wm_sheet_master.order_status when '0' then '未销售' when '1' then '部分销售' when '2' then '销售完成' when '3' then '订单终止' end) as order_status,  
                 	t_wm_sheet_master.memo 
                 from  t_wm_sheet_master 
            {0}";

            StringBuilder condition = new StringBuilder();

            // These two filters are always added, so every report row has order_status '3' and
            // trans_no 'SS', whatever conditions arrive.
            condition.Append(" AND t_wm_sheet_master.order_status = '3'");
            condition.Append(" AND t_wm_sheet_master.trans_no = 'SS'");
            //日期范围
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Placeholder names here must match the parameter names added in GetParams under
                // the same checks.
                condition.Append(" AND t_wm_sheet_master.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND t_wm_sheet_master.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The '%' suffix added in GetParams makes this a prefix match: a branch_no
                // condition of "01" matches every branch_no starting with "01".
                condition.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND t_wm_sheet_master.supcust_no like @supcust_no");
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND t_wm_sheet_master.sheet_no like @sheet_no");
            }

            // The grant string is spliced into the SQL text below, and an empty result leads to
            // "AND 1=2", which returns no rows.
            string isHaveBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips every branch restriction below, so only the optional filters
            // apply.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(isHaveBranch))
                    {
                        // For a branch header, a row is kept when the first four characters of its
                        // branch_no belong to a branch whose branch_header equals the grant, or to
                        // the granted branch itself when its trade_type is '1'. Otherwise the
                        // four-character prefix must equal the grant.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            condition.Append(" AND left(t_wm_sheet_master.branch_no,4) IN" +
                                    "( select branch_no from t_bd_branch_info where branch_header = " + isHaveBranch + " or (trade_type = '1' and branch_no =" + isHaveBranch + ") )");
                        }
                        else
                        {
                            condition.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + isHaveBranch);
                        }
                    }
                    else
                        condition.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    if (!string.IsNullOrEmpty(isHaveBranch))
                    {
                        // For an area login at "0000", the grant string is used as an IN list, and
                        // branches with trade_type '1' are then removed from it.
                        condition.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + isHaveBranch + ")");
                        condition.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        condition.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(isHaveBranch))
                    {
                        // Here the grant only has to be non-empty. A row is dropped when its
                        // prefix names a branch with a branch_header other than '0000' or with
                        // trade_type '1'.
                        condition.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        condition.Append(" AND 1=2");
                }
            }

            // Because the status and trans_no filters are always appended, condition is never
            // empty and the WHERE branch is always taken. The 1=1 lets every filter start with
            // AND.
            string strWhere = condition.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition.ToString()) : "";
            string sqlString = string.Format(sql, strWhere);

            return sqlString;
        }

        protected override string GetSumSqlString()
        {
            // Totals the report's sheet_amt column, which the query already turns from null to 0.
            return "SUM(sheet_amt) AS sheet_amt";
        }

        protected override string GetDefaultSort()
        {
            return "sheet_no asc";
        }

        /// <summary>
        /// Adds one SqlParameter for each optional filter that GetSqlString emitted. time is used
        /// only for the end date.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paraList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                // When the value converts to null, the fixed early default stays as the lower
                // bound.
                DateTime beginDate = new DateTime(1900, 01, 1, 0, 0, 0);
                if (dt != null)
                    beginDate = (DateTime)dt;
                paraList.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 01, 1, 0, 0, 0);
                if (dt != null )
                {
                    // An end date of today or later uses the supplied time as the upper bound when
                    // one is given. Earlier dates are moved to 23:59:59 of that day, so the <=
                    // filter includes the whole day.
                    if (((DateTime)dt) >= DateTime.Now.Date && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = ((DateTime)dt).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paraList.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus '%' is the prefix pattern for the like filter, so " AB "
                // becomes "AB%".
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            return paraList;
        }

        /// <summary>
        /// Returns approved sheets whose trans_no equals sheetType as anonymous sheet_no and name
        /// objects. total receives the count set by Repository.Query.
        /// </summary>
        public List<object> QuerySheetNoList(string sheetType,string loginBranchNo,
            string tradeType, string query, int? pageIndex, int? pageSize, out int total, bool isArea = false, string areaNo = null)
        {
            List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, bool>>> expressions = new List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, bool>>>()
            {
                m=>m.trans_no==sheetType
            };

            // A null or blank query adds no sheet-number filter.
            if (!string.IsNullOrWhiteSpace(query))
            {
                expressions.Add(m => m.sheet_no.Contains(query.Trim()));
            }

            // A "0000" login without isArea adds no branch filter at all. With isArea, branch_flag
            // must be in the area's granted branch list.
            if (loginBranchNo == "0000")
            {//系统管理员查询
                if (isArea ==true)
                {
                    IOperGrantService operGrantService = new OperGrantService();
                    // The list is captured by the expression and tested with Contains against
                    // branch_flag.
                    List<string> branchNoList = operGrantService.GetGrantBranch(string.Empty, "0000", isArea, areaNo).GrantBranchNoList();
                    expressions.Add(m => branchNoList.Contains(m.branch_flag)); 
                }
            }
            else
            {//门点登录查询
                expressions.Add(m => m.branch_flag == loginBranchNo);            
            }
            //只合格单据
            expressions.Add(m => m.approve_flag == "1");
            // The sheet_no sort key and the paging arguments go to Repository.Query. The oper_date
            // descending order below is applied to whatever sequence it returns.
            var sheetMasters = Repository.Query(expressions, m => m.sheet_no, false, pageIndex, pageSize, out total);

            var results = from m in sheetMasters
                          select m;

            var resultsOrder =from t in results             
                    orderby t.oper_date descending
                    select t;

            return Convert2SheetNoDTO(resultsOrder);
        }

        public List<object> Convert2SheetNoDTO(IQueryable<t_wm_sheet_master> masters)
        {
            // The left join keeps sheets that have no matching row flagged "C". Each result's
            // supcust_no field carries sup_name from the joined row, and ToList runs the query.
            return (from m in masters
                    join supcust in Repository.t_bd_supcust_info.Where(e => e.supcust_flag == "C") on m.supcust_no equals supcust.supcust_no into left1
                    from l in left1.DefaultIfEmpty()
                    select new { sheet_no = m.sheet_no, supcust_no = l.sup_name } as object
                   ).ToList();
        }
    }
}
