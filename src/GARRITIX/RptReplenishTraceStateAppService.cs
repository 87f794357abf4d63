/*
 * Builds the SQL text and parameters for a report that traces replenishment sheets through to
 * their receipt sheets, and looks up branch lists for pickers. GetSqlString and GetParams must
 * agree: each filter clause it emits names a parameter that GetParams adds only under the same
 * non-blank condition. The two branch queries share one visibility scheme keyed on the login
 * branch, area login, operator id and a chain-store mode. That scheme is then narrowed by
 * pipe-separated trade-type lists, and each branch is joined to its apply branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Report service whose row type is RptReplenishTraceStateDTO; the base class consumes the SQL,
    /// parameters and default sort it supplies.
    /// </summary>
    public class RptReplenishTraceStateAppService : BaseReportAppService<RptReplenishTraceStateDTO>
    {
        /// <summary>
        /// Returns one SQL statement: a UNION of "DY" rows from t_pm_sheet_master and "AP" rows
        /// from t_im_sheet_master, wrapped as aa so a login-scope filter can apply to both halves
        /// at once.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Placeholders {0} and {1} take the WHERE clauses for each half, and {2} takes the
            // outer login filter. UNION, not UNION ALL, drops identical rows. The second half
            // swaps branch_no and d_branch_no so both halves share column meanings, and it derives
            // valid_date as work_date plus 30 days. voucher_no is the first t_im_sheet_master
            // sheet whose voucher_no points at this sheet, or an empty string when none does.
            string basrSql = @"
select branch_no ,d_branch_no,branch_name,dbranch_name,work_date,sheet_no,order_status,in_flag,valid_date,trans_no,voucher_no
                            from (SELECT a.branch_no,
                                 a.d_branch_no,
                                 dbo.fn_get_branch_name(a.branch_no) as branch_name,
                                 dbo.fn_get_branch_name(a.d_branch_no) as dbranch_name,
                                 a.work_date as work_date,
                                 a.sheet_no,
                               ( case a.order_status when '0' then '待处理'
                                                     when '1' then '部分发货'
                                                     when '2' then '全部发货'
                                                     when '3' then '终止' else '' end) as  order_status,
                               ( case ISNULL(a.in_flag,'0') when '0' then '未收货'
                                                when '3' then '部分收货'
                                                when '4' then '全部收货' else '' end) as in_flag,
                                 a.valid_date,trans_no,
                               isnull((select top 1 sheet_no from t_im_sheet_master with(nolock) where voucher_no=a.sheet_no),'')  as  voucher_no
                            FROM t_pm_sheet_master  a  with(nolock)
                            {0}
                            union
                            SELECT a.d_branch_no as branch_no, a.branch_no as d_branch_no,
                                 dbo.fn_get_branch_name(a.d_branch_no) as branch_name,
                                 dbo.fn_get_branch_name(a.branch_no) as dbranch_name,
                                 a.work_date as work_date,
                                 a.sheet_no,
                               ( case a.order_status when '0' then '待处理'
                                                     when '1' then '部分发货'
                                                     when '2' then '全部发货'
                                                     when '3' then '终止' else '' end) as  order_status,
                               ( case ISNULL(a.in_flag,'0') when '0' then '未收货'
                                                when '3' then '部分收货'
                                                when '4' then '全部收货' else '' end) as in_flag,
                                 a.work_date+30 as valid_date,trans_no,
                               isnull((select top 1 sheet_no from t_im_sheet_master with(nolock) where voucher_no=a.sheet_no),'')  as  voucher_no
                            FROM t_im_sheet_master  a  with(nolock)
                            {1} )aa
                     {2}";

            // sqlWhere filters the t_pm_sheet_master half, sqlWhere1 filters the t_im_sheet_master
            // half, and sqlWhere2 is never used.
            StringBuilder sqlWhere = new StringBuilder();
            StringBuilder sqlWhere1 = new StringBuilder();
            StringBuilder sqlWhere2 = new StringBuilder();
            // Both halves always get a trans_no and approve_flag clause, so the first two WHERE
            // strings are never empty.
            sqlWhere.Append(@" AND a.trans_no = 'DY'");
            sqlWhere.Append(@" AND a.approve_flag = '1'");

            sqlWhere1.Append(@" AND a.trans_no = 'AP'");
            sqlWhere1.Append(@" AND a.approve_flag = '1'");
            // A key that is present but blank adds no clause. GetParams uses the same test, so
            // @beginDate exists exactly when this clause does.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(@" AND a.work_date >= @beginDate ");
                sqlWhere1.Append(@" AND a.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(@" AND a.work_date <= @endDate ");
                sqlWhere1.Append(@" AND a.work_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no_from") && !string.IsNullOrEmpty(conditions["branch_no_from"].ToObject<string>().Trim()))
            {
                // The halves test opposite raw columns because the second half swaps them. In
                // both, branch_no_from ends up constraining the output d_branch_no and
                // branch_no_to the output branch_no.
                sqlWhere.Append(@" AND a.d_branch_no LIKE @branch_no_from");
                sqlWhere1.Append(@" AND a.branch_no LIKE @branch_no_from");
            }
            if (conditions.ContainsKey("branch_no_to") && !string.IsNullOrEmpty(conditions["branch_no_to"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(@" AND a.branch_no LIKE @branch_no_to");
                sqlWhere1.Append(@" AND a.d_branch_no LIKE @branch_no_to");
            }
            // The value arrives with a trailing "%" from GetParams, so this is a prefix match:
            // "PS01" matches "PS0123".
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(@" AND a.sheet_no LIKE @sheet_no");
                sqlWhere1.Append(@" AND a.sheet_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("order_status") && !string.IsNullOrEmpty(conditions["order_status"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(@" AND a.order_status = @order_status");
                sqlWhere1.Append(@" AND a.order_status = @order_status");
            }
            if (conditions.ContainsKey("in_flag") && !string.IsNullOrEmpty(conditions["in_flag"].ToObject<string>().Trim()))
            {
                // ISNULL maps a missing in_flag to '0', the same way the select list does, so
                // filtering on '0' also finds rows with NULL.
                sqlWhere.Append(@" AND ISNULL(a.in_flag,'0') = @in_flag"); 
                sqlWhere1.Append(@" AND ISNULL(a.in_flag,'0') = @in_flag");
            }
            // Only the t_pm_sheet_master half is limited to unexpired sheets. Its rows carry a
            // stored valid_date, while the other half computes its own.
            if (conditions.ContainsKey("isNewsQuery") && conditions["isNewsQuery"].ToObject<string>().Trim() == "1")
            {
                sqlWhere.Append(@" AND a.valid_date > GETDATE() ");
            }
            // Fetches the grant list up front even though it is used only for area logins, where
            // it is placed inside IN(...).
            string loginBranchAreaSql = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            StringBuilder sqlLoginBranch = new StringBuilder();
            // Operator "1001" gets no login-scope clause at all, so {2} stays empty and all rows
            // are returned.
            if (currentOperId != "1001")
            {


                if (isAreaLogin)
                {
                    // Compares the four-character branch prefix on either side of a row, so a row
                    // is visible if its source or its destination falls in the granted set.
                    sqlLoginBranch.Append(" AND ( left(aa.d_branch_no,4) IN(" + loginBranchAreaSql + ")  or  left(aa.branch_no,4) in (" + loginBranchAreaSql + ") )");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {

                        // For login branch "0000", a DY row is kept when its branch prefix is not
                        // a branch whose header differs from "0000". An AP row must meet that test
                        // on both branch columns.
                        sqlLoginBranch.Append("  and ((trans_no='DY' and left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000')) or (trans_no='AP' and left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' ) and left(aa.d_branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' ) ))  ");
                    }
                    else
                    {
                        // Doubles single quotes because the branch number is joined into SQL
                        // literals below rather than passed as a parameter.
                        string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");
                        //总部和配送中心登录

                        //判断headerbranch是否为'0000'直管店
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            // When the login branch is a header, rows count as in scope if either
                            // side's prefix is one of its subordinate branches, or is the login
                            // branch itself with trade_type '1'.
                            sqlLoginBranch.Append(" and ((left(aa.d_branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) or (left(aa.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) )");
                        }
                        else
                        {
                            // A branch that is not a header sees only rows where its own number is
                            // the four-character prefix of either side.
                            sqlLoginBranch.Append(" and ( left(aa.d_branch_no,4) = '" + safeBranchNo + "' or  left(aa.branch_no,4) = '" + safeBranchNo + "' ) ");
                        }
                    }

                }
            }

            // The "1=1" prefix lets every fragment start with AND. The filter clauses are not
            // empty here, but resultWhere3 becomes an empty string when no login clause was built.
            string resultWhere1 = sqlWhere.Length > 0 ? $" WHERE 1=1 {sqlWhere.ToString()}" : "";
            string resultWhere2 = sqlWhere1.Length > 0 ? $" WHERE 1=1 {sqlWhere1.ToString()}" : "";
            string resultWhere3 = sqlLoginBranch.Length > 0 ? $" WHERE 1=1 {sqlLoginBranch.ToString()}" : "";


            // Fills the three placeholders in order: t_pm clause, t_im clause, then the outer
            // login clause.
            string resultSql = string.Format(basrSql, resultWhere1, resultWhere2, resultWhere3);


            return resultSql;
        }

        /// <summary>
        /// Supplies no summary SQL for this report.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return null;
        }

        /// <summary>
        /// Rows sort by the output branch_no column of aa unless the caller picks another sort.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 生成sql参数对象集合
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Adds each parameter under exactly the condition GetSqlString uses to emit its
            // clause, so the clause set and parameter set match.
            List<SqlParameter> result = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value cannot give a date, the lower bound falls back to 1900-01-01.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime minDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    minDate = (DateTime)beginDate;
                }
                result.Add(new SqlParameter("@beginDate", minDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime maxDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later is replaced by the supplied time when one is
                    // given. Any other end date is stretched to 23:59:59 of that day, so rows
                    // dated later that day still match the <= test.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        maxDate = (DateTime)time;
                    }
                    else
                    {
                        maxDate = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                result.Add(new SqlParameter("@endDate", maxDate));
            }

            if (conditions.ContainsKey("branch_no_from") && !string.IsNullOrEmpty(conditions["branch_no_from"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns the LIKE in GetSqlString into a prefix match on the
                // trimmed input.
                result.Add(new SqlParameter("@branch_no_from", conditions["branch_no_from"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no_to") && !string.IsNullOrEmpty(conditions["branch_no_to"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_no_to", conditions["branch_no_to"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            // order_status and in_flag are compared with =, so they are passed without a wildcard.
            if (conditions.ContainsKey("order_status") && !string.IsNullOrEmpty(conditions["order_status"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@order_status", conditions["order_status"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("in_flag") && !string.IsNullOrEmpty(conditions["in_flag"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@in_flag", conditions["in_flag"].ToObject<string>().Trim()));
            }

            return result;
        }


        /// <summary>
        /// 根据机构编号查询机构信息
        /// </summary>
        public List<BranchDTO> QueryBranchById(string id, string loginTradeType, string tradeType, string filterTradeType,
            string clsNo, string branchNo, bool isArea, string areaNo, string currentOperId, string chainStoreType = "0")
        {
            // An empty or all-blank id returns null rather than an empty list.
            if (string.IsNullOrEmpty(id.Trim()))
                return null;

            // Starts with every branch not marked closed whose number contains the trimmed id
            // anywhere, not just at the start.
            var query = Repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.branch_no.Contains(id.Trim()));

            // Area logins restrict to branches whose class number begins with the area number,
            // then apply the chain-store mode.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                query = query.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                // Materialised so that Contains can be sent to the database as a list of values.
                List<string> chainStoreBranches =
                    Repository.t_bd_branch_info.Where(e => e.trade_type == "1")
                        .Select(e => e.branch_no)
                        .ToList();

                // Mode "1" keeps branches with header "0000" that are not trade_type '1' and whose
                // four-character prefix is not a trade_type '1' branch. Mode "0" keeps branches
                // that meet either the header test or the prefix test. Any other mode adds no
                // filter here.
                switch (chainStoreType)
                {
                    case "1":
                        query = query.Where(e => e.branch_header == "0000" && e.trade_type != "1" &&
                                                 !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        query = query.Where(e => e.branch_header == "0000" ||
                                                 !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else
            {
                // A non-"0000" login with trade type "1" sees its own prefix, its subordinates,
                // and every branch of trade_type '0' or '2'. Any other trade type sees only its
                // own prefix.
                if (branchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")
                    {
                        query =
                            query.Where(
                                e =>
                                    e.branch_no.Substring(0, 4) == branchNo.Trim() ||
                                    e.branch_header == branchNo.Trim() || e.trade_type == "0" || e.trade_type == "2");
                    }
                    else
                    {
                        query = query.Where(e => e.branch_no.Substring(0, 4) == branchNo.Trim());
                    }
                }
                else
                {
                    // For login "0000", operator "1001" skips the chain-store filter; every other
                    // operator gets the same mode switch as area logins.
                    if (currentOperId != "1001")
                    {
                        List<string> chainStoreBranches =
                            Repository.t_bd_branch_info.Where(e => e.trade_type == "1")
                                .Select(e => e.branch_no)
                                .ToList();

                        switch (chainStoreType)
                        {
                            case "1":
                                query = query.Where(e => e.branch_header == "0000" && e.trade_type != "1" &&
                                                         !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            case "0":
                                query = query.Where(e => e.branch_header == "0000" ||
                                                         !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(tradeType))
            {

                // Splits a pipe list, e.g. "1|2" into ["1","2"], and keeps only branches whose
                // trade_type is in that list.
                var arr = tradeType.Split('|').ToList();
                query = query.Where(s => arr.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeType))
            {
                // The exclusion list works the other way: any listed trade_type is dropped.
                var arr = filterTradeType.Split('|').ToList();
                query = query.Where(s => !arr.Contains(s.trade_type));
            }

            // When the wanted types include "5", each branch is self-joined on branch_no, rows
            // whose joined trade_type is '8' or '6' are removed, and the result is ordered by
            // branch number. The text test is a substring check, so "15" also triggers it.
            if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
            {
                query = query.Join(Repository.t_bd_branch_info, b => b.branch_no, b1 => b1.branch_no, (b, b1) => new { b, b1 })
                    .Where(h => h.b1.trade_type != "8" && h.b1.trade_type != "6").OrderBy(h => h.b.branch_no).Select(h => h.b);
            }

            // This is a left join on s.apply_branch_no against branch_no. Without a match,
            // apply_branch_no and apply_branch_name come back null.
            var data = from s in query
                       join left1 in Repository.t_bd_branch_info.Where(b => b.branch_no != "" && b.branch_no != null) on s.apply_branch_no equals left1.branch_no
                       into temp1
                       from l1 in temp1.DefaultIfEmpty()
                       select new BranchDTO
                       {
                           // Maps the branch row and its optional apply branch into the DTO; apply
                           // fields stay null when no match is found.
                           id = s.branch_no,
                           name = s.branch_name,
                           man = s.branch_man,
                           tel = s.branch_tel,
                           apply_branch_no = l1.branch_no,
                           apply_branch_name = l1.branch_name
                       };
            // Runs the composed query against the database only at this point.
            return data.ToList();
        }
        /// <summary>
        /// 机构查询
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo,
            string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex,
            int? pageSize, out int total, string currentOperId, string chainStoreType = "0")
        {

            // total is set to 1 only to satisfy the out parameter; the real count overwrites it
            // before the method returns.
            total = 1;
            var branches = Repository.t_bd_branch_info.Where(e => e.IsClose != "1");
            // The search text matches a substring of either the branch number or the branch name.
            // An empty class number adds no class filter, while a non-empty one must be a prefix
            // of branch_clsno.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                branches = branches.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                branches = branches.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }

            // Area and login visibility follow the same rules as QueryBranchById, applied here to
            // the branches query.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                branches = branches.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                List<string> chainStoreBranches =
                    Repository.t_bd_branch_info.Where(e => e.trade_type == "1")
                        .Select(e => e.branch_no)
                        .ToList();

                switch (chainStoreType)
                {
                    case "1":
                        branches = branches.Where(e => e.branch_header == "0000" && e.trade_type != "1" &&
                                                       !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        branches = branches.Where(e => e.branch_header == "0000" ||
                                                       !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else
            {
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")
                    {
                        branches =
                            branches.Where(
                                e =>
                                    e.branch_no.Substring(0, 4) == loginBranchNo.Trim() ||
                                    e.branch_header == loginBranchNo.Trim() || e.trade_type == "0" ||
                                    e.trade_type == "2");
                    }
                    else
                    {
                        branches = branches.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    if (currentOperId != "1001")
                    {
                        List<string> chainStoreBranches =
                            Repository.t_bd_branch_info.Where(e => e.trade_type == "1")
                                .Select(e => e.branch_no)
                                .ToList();

                        switch (chainStoreType)
                        {
                            case "1":
                                branches = branches.Where(e => e.branch_header == "0000" && e.trade_type != "1" &&
                                                               !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            case "0":
                                branches = branches.Where(e => e.branch_header == "0000" ||
                                                               !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                        }
                    }
                }
            }

            // contrainTradeTypes is a pipe list of trade types to keep, split and tested the same
            // way as in QueryBranchById.
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                var arr = contrainTradeTypes.Split('|').ToList();
                branches = branches.Where(s => arr.Contains(s.trade_type));
            }
            if (!String.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();

                // Instead of a plain Where, the exclusion list is applied through a join on the
                // trimmed branch number. A branch survives only if a branch row with the same
                // trimmed number has a trade_type outside the list.
                branches =
                    branches.Join(
                        Repository.t_bd_branch_info.Where(t => ((!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4) || true) && !arr.Contains(t.trade_type)),
                        q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(), (q1, r) => q1);

            }

            var data = from s in branches
                       join left1 in Repository.t_bd_branch_info.Where(b => b.branch_no != "" && b.branch_no != null) on s.apply_branch_no equals left1.branch_no
                       into temp1
                       from l1 in temp1.DefaultIfEmpty()
                       select new BranchDTO
                       {
                           id = s.branch_no,
                           name = s.branch_name,
                           man = s.branch_man,
                           tel = s.branch_tel,
                           apply_branch_no = l1.branch_no,
                           apply_branch_name = l1.branch_name
                       };
            // Counts all matches before paging, so total reports the full result size rather than
            // the size of one page.
            total = data.Count();
            if (pageIndex != null && pageSize != null)
            {
                // Pages are 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes 20.
                // Ordering by id happens only when paging, so an unpaged result has no guaranteed
                // order.
                data = data.OrderBy(i => i.id).Skip((int)pageSize * ((int)pageIndex - 1)).Take((int)pageSize);
            }
            return data.ToList();
        }
    }
}
