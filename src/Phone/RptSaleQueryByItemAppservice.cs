/*
 * Builds the per-item sales report query for the phone report base class and supplies its SQL
 * parameters. GetSqlString sums daily sales, returns and gifts per item from t_rm_daysum over a
 * date range. It adds optional branch, branch-area and keyword filters, a branch grant filter and
 * a brand or class data-right filter, then an optional whitelisted ORDER BY. GetParams must
 * produce a parameter for each @name the text uses. For @branch_no and @branchArea it always
 * produces one, and for @search it produces one only when the matching condition is present.
 * GetSumSqlString and GetDefaultSort give the total row expressions and the default order.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptSaleQueryByItemAppservice : BasePhoneReportAppService<RptSaleQueryByItemDTO>
    {
        /// <summary>
        /// Case-insensitive whitelist of sortable columns, matching the SELECT aliases, so a client
        /// sortField can be copied into ORDER BY only when it is one of these names.
        /// </summary>
        private static readonly HashSet<string> AllowedSortFields = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "item_no", "item_name", "item_subno", "sale_qty", "sale_amt", "ret_qty", "ret_amt", "giv_qty"
        };

        #region BasePhoneReportAppService
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
          bool isAreaLogin,
          string currentAreaNo)
        {
            // yyyy-MM-dd strings for the date range. They stay empty when the condition is absent
            // or blank.
            string BeginDate = "";
            string EndDate = "";
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginDate2 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) beginDate2 = beginDate.Value;
                BeginDate = beginDate.Value.ToString("yyyy-MM-dd");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                EndDate = endDate.Value.ToString("yyyy-MM-dd");
            }
            var summPass = "";
            var grantSrv = new OperGrantService();
            var authSqlBuilder = new StringBuilder();
            var sortSqlBuilder = new StringBuilder();
            var sqlBuilder = new StringBuilder();
            // Nested ISNULLs make each total 0 both for null rows and for an empty group.
            sqlBuilder.Append(@"SELECT rm.item_no,item.item_name,item.item_subno,ISNULL(SUM(ISNULL(rm.sale_qty,0)),0)   as sale_qty,");
            sqlBuilder.Append(@"ISNULL(SUM(ISNULL(rm.sale_amt,0)),0)   as sale_amt ,ISNULL(SUM(ISNULL(rm.ret_qty,0)),0)   as ret_qty, ");
            sqlBuilder.Append(@"ISNULL(SUM(ISNULL(rm.ret_amt,0)),0)   as ret_amt ,SUM(isnull(rm.giv_qty,0)) as giv_qty  ");
            sqlBuilder.Append(@" FROM	t_rm_daysum rm with(nolock) ");
            sqlBuilder.Append(@"inner join	t_bd_item_info item with(nolock) on rm.item_no=item.item_no ");
            // Branch info is joined on the first four characters of the sale row's branch number,
            // so sub-branch rows roll up to their four-character parent.
            sqlBuilder.Append(@"inner join	t_bd_branch_info info with(nolock) on info.branch_no=LEFT(rm.branch_no,4) ");
            sqlBuilder.Append(@"WHERE rm.oper_date between '" + BeginDate + @"' and '" + EndDate + @"'");
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends '%' to the value, so this is a prefix match. For example,
                // "0001" becomes "0001%".
                sqlBuilder.Append(@" AND info.branch_no LIKE @branch_no ");
            }
            if (conditions.ContainsKey("branchArea") && !string.IsNullOrEmpty(conditions["branchArea"].ToObject<string>().Trim()))
            {
                sqlBuilder.Append(@" AND info.branch_clsno LIKE @branchArea ");
            }
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                // Matches the keyword anywhere in item number, sub-number, name or remark, or in
                // any barcode of the item, because GetParams wraps it as %keyword%.
                sqlBuilder.Append(@" AND (( rm.item_no LIKE @search ) or (item.item_subno LIKE @search) or (item.item_name LIKE @search) or (item.item_rem LIKE @search)  or exists(select 1 from t_bd_item_barcode bar where bar.item_no=rm.item_no and bar.item_barcode like @search) )  ");
            }
            // {1} takes the grant and data-right conditions before GROUP BY, and {0} takes the
            // optional ORDER BY after it. This is filled by the string.Format near the end of the
            // method.
            sqlBuilder.Append(@" {1} group by   rm.item_no,item.item_name,item.item_subno {0}");
            //是否显示下级机构内容
            var grantSqlBuilder = GrantByBranch("rm", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The branch grant text comes from the base class and targets the rm alias's branch_no
            // column.
            authSqlBuilder.Append(grantSqlBuilder);

            DataRightType dataRightType;
            string authStr;
            var grantflag = UsePriceDataAuthorization();
            var hashGrant = CheckDataGrant(currentOperId, out dataRightType, out authStr);
            // Data-right filtering applies only when price data authorization is on. An operator
            // without a data grant then gets "1=2", which returns no rows.
            if (grantflag)
            {
                if (hashGrant)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        // The system value decides brand matching. "1" needs an exact brand code,
                        // and any other value, including the default "0", matches on the brand
                        // code's first two or first one characters.
                        var sysFlag = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (sysFlag == "1")
                        {
                            // authStr goes inside IN(...) as given, so it must already be a SQL
                            // value list.
                            authSqlBuilder.AppendFormat(" AND (item.item_brand IN({0})) ", authStr);
                        }
                        else
                        {
                            authSqlBuilder.AppendFormat(" AND (left(item.item_brand,2) IN({0}) OR  left(item.item_brand,1) IN({0})) ", authStr);
                        }
                    }
                    else if (dataRightType == DataRightType.Class)
                    {
                        // Class rights match the item class code on its first two or first one
                        // characters, the same way as the non-exact brand rule.
                        authSqlBuilder.AppendFormat(" AND (left(item.item_clsno,2) IN({0}) OR left(item.item_clsno,1) IN({0})) ", authStr);
                    }
                }
                else
                {
                    authSqlBuilder.Append(" AND 1=2");
                }
            }

            // Sorting is added only when sortDirect and sortField are both non-blank and the field
            // passes the whitelist. Otherwise {0} stays empty.
            if (conditions.ContainsKey("sortDirect") && !string.IsNullOrEmpty(conditions["sortDirect"].ToObject<string>().Trim()) &&
        conditions.ContainsKey("sortField") && !string.IsNullOrEmpty(conditions["sortField"].ToObject<string>().Trim()) &&
        AllowedSortFields.Contains(conditions["sortField"].ToObject<string>().Trim())
        )
            {
                // A sortDirect of "1" gives ASC and any other value gives DESC. For example,
                // sortField "sale_qty" with sortDirect "0" gives "ORDER BY sale_qty DESC".
                sortSqlBuilder.Clear().Append(string.Format("{0} {1} {2}", "ORDER BY", conditions["sortField"].ToObject<string>().Trim(), (conditions["sortDirect"].ToObject<string>().Trim() == "1" ? "ASC" : "DESC")));

            }

            // The builders' text is substituted as arguments, not used as a format string, so
            // braces inside authStr cannot break the formatting.
            string strSql = string.Format(sqlBuilder.ToString(), sortSqlBuilder, authSqlBuilder);
            return strSql;
        }

        protected override string GetSumSqlString()
        {
            // Aggregates the report's output columns for a totals row. giv_qty is not summed here.
            return @"SUM(sale_qty) as sale_qty,SUM(sale_amt) as sale_amt,SUM(ret_qty) as ret_qty,SUM(ret_amt) as ret_amt";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // today is set from DateTime.Now, so its HasValue check below is always true.
            var now = DateTime.Now;
            DateTime? today = now;
            var code = new List<SqlParameter>();
            if (conditions.ContainsKey("flag") && !string.IsNullOrEmpty(conditions["flag"].ToObject<string>().Trim()))
            {
                code.Add(new SqlParameter("@flag", conditions["flag"].ToObject<string>().Trim() ?? ""));
            }
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginDate2 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) beginDate2 = beginDate.Value;
                // A begin date that converts to null falls back to 1900-01-01 midnight.
                code.Add(new SqlParameter("@beginDate", beginDate2) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var endDate2 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date at or after the current moment is replaced by the current time.
                    if (DateTime.Compare(endDate.Value, DateTime.Now) >= 0 && today.HasValue)
                    {
                        //如果结束日期大于等于当天日期,则直接用当前时间替换
                        endDate2 = today.Value;
                    }
                    else
                    {
                        // A past end date that carries a time is kept as is. One at exactly
                        // midnight is pushed to 23:59:59 of that day, so the whole day is
                        // included.
                        if (endDate.Value.TimeOfDay.Ticks > 0)
                        {
                            endDate2 = endDate.Value;
                        }
                        else
                        {
                            endDate2 = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                code.Add(new SqlParameter("@endDate", endDate2) { SqlDbType = System.Data.SqlDbType.DateTime });
            }


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The value is declared as VarChar of size 8, and that size includes the appended
                // '%'.
                code.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%') { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            else
            {
                // When no branch is given, '%' is passed, which matches any branch number.
                code.Add(new SqlParameter("@branch_no", "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            if (conditions.ContainsKey("branchArea") && !string.IsNullOrEmpty(conditions["branchArea"].ToObject<string>().Trim()))
            {
                code.Add(new SqlParameter("@branchArea", conditions["branchArea"].ToObject<string>().Trim() + '%') { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            else
            {
                code.Add(new SqlParameter("@branchArea", "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                // The keyword is wrapped in '%' on both sides for a contains match, with size 50
                // including both wildcards.
                code.Add(new SqlParameter("@search", '%' + conditions["search"].ToObject<string>().Trim() + '%') { SqlDbType = System.Data.SqlDbType.VarChar, Size = 50 });
            }
            return code;
        }

        protected override string GetDefaultSort()
        {
            // Default ordering text is descending sale amount.
            return " sale_amt desc";
        }
        #endregion
    }
}
