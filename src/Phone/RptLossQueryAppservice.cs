/*
 * Builds the SQL text for a report over stock sheets whose master row has trans_no 'JO'. It sums
 * quantity and quantity × valid_price, counting only detail lines whose master db_no is '-'.
 * GetSqlString reads the date range and report type from the JSON conditions. It then builds a
 * WHERE fragment from the operator's branch scope and the optional branch and keyword filters, and
 * passes it to GetSumSql (grouped by branch) or GetDetailSql (grouped by item). GetParams supplies
 * the @branch_no and @query values that the fragment names, using the same non-blank tests, so a
 * filter added to one method needs its counterpart in the other.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 报损查询
    /// </summary>
    public class RptLossQueryAppservice : BasePhoneReportAppService<RptLossQueryTDO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
           string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Both dates stay empty when the key is missing or blank, and are then concatenated as
            // they are into the work_date range below.
            string starDate = ""; string endDate = "";
            // The value is trimmed and tested as a string first, then parsed as a DateTime and
            // reduced to yyyy-MM-dd, so any time of day sent by the client is dropped.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var tmp = conditions["beginDate"].ToObject<DateTime?>();
                starDate = tmp.Value.ToString("yyyy-MM-dd");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var tmp = conditions["endDate"].ToObject<DateTime?>();
                endDate = tmp.Value.ToString("yyyy-MM-dd");
            }

            var sql = string.Empty;
            StringBuilder sbWhere = new StringBuilder();
            // Without a type key the report is grouped by branch; any value other than "main"
            // selects the per-item query.
            string type = conditions.ContainsKey("type") ? conditions["type"].ToObject<string>().Trim() : "main";  //默认按分店汇总

            // The result is only tested for emptiness or inserted as is into the SQL text below,
            // either after = or inside IN(...).
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator 1001 gets no branch-scope filter; every other operator falls into one of
            // three cases, and in each an empty grant adds " AND 1=2", so no rows come back.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A header branch sees the branches whose branch_header equals the grant,
                        // plus the granted branch itself when its trade_type is '1'. All tests use
                        // the first four characters of C.branch_no, so a sub-branch number such as
                        // 000101 is checked as 0001.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbWhere.Append(" AND left(C.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            sbWhere.Append(" AND left(C.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                        sbWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    // Area login at head office: only the granted branches, minus any branch with
                    // trade_type '1'.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sbWhere.Append(" AND left(C.branch_no,4) IN(" + grantBranch + ")");
                        sbWhere.Append(" AND left(C.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                    }
                    else
                        sbWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")  //总部
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Plain head office login: the grant is only checked for emptiness;
                        // branches whose header is not 0000 and all trade_type '1' branches are
                        // left out.
                        sbWhere.Append(" AND left(C.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        sbWhere.Append(" AND 1=2");
                }
            }
            // The range covers whole days, from 00:00:00 on the start date to 23:59:59 on the end
            // date.
            sbWhere.Append("AND C.work_date between '" + starDate + " 00:00:00' and '" + endDate + " 23:59:59'");
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Exact match on the full branch number; the value comes from GetParams.
                sbWhere.Append(" and C.branch_no=@branch_no ");
            }
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                // One @query parameter serves all four LIKE tests; GetParams wraps it in %, so a
                // match anywhere in item number, sub number, remark or name keeps the line.
                sbWhere.Append(" AND (A.item_no like @query or  b.item_subno like @query or b.item_rem like @query or B.item_name like @query ) ");
            }

            #region 按分店汇总
            if (type.Equals("main"))
            {
                sql = GetSumSql(sbWhere.ToString());
            }
            #endregion
            #region 按商品汇总
            else
            {
                sql = GetDetailSql(sbWhere.ToString());
            }
            #endregion
            return sql;
        }

        /// <summary>
        /// Adds a parameter only when its key is present and non-blank after trimming, the same
        /// test GetSqlString uses before writing the matching placeholder.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
            {
                // A trailing % is appended, so an input of 01 becomes 01%.
                list.Add(new SqlParameter("@sale_id", conditions["sale_id"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                // Wrapped in % on both sides, so milk becomes %milk%.
                list.Add(new SqlParameter("@query", "%" + conditions["query"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 100 });
            }

            return list;

        }

        /// <summary>
        /// 按商品汇总
        /// </summary>
        /// <returns></returns>
        public string GetDetailSql(string sbWhere)
        {
            // Lines whose master db_no is not '-' add 0 to both sums but still form groups.
            // Because reason_no, purchase_tax and branch name are also grouping keys, one item can
            // yield several rows, for example one per branch it appears in.
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT a.item_no,b.item_name, ");
            sb.Append("SUM(case when C.db_no='-' then (A.real_qty) else 0 end) as real_qty,");
            sb.Append("SUM(case when C.db_no='-' then (A.real_qty*(a.valid_price)) else 0 end) as sub_amt ");
            sb.Append("FROM t_im_sheet_detail A with(nolock) INNER JOIN t_bd_item_info B with(nolock) ");
            sb.Append("ON A.item_no = B.item_no INNER JOIN t_im_sheet_master C with(nolock) ");
            sb.Append("ON A.sheet_no = C.sheet_no INNER JOIN t_bd_branch_info D with(nolock) ");
            sb.Append("ON left(C.branch_no,4)= D.branch_no INNER JOIN t_bd_branch_info E with(nolock) ");
            sb.Append("ON (LEFT(C.branch_no,4)=E.branch_no) ");
            sb.Append(" WHERE C.trans_no = 'JO' ");
            // The fragment begins with its own AND, so it is appended right after the trans_no
            // test; a blank fragment is skipped.
            if (!string.IsNullOrWhiteSpace(sbWhere))
            {
                sb.Append(sbWhere);
            }
            sb.Append(" group by a.item_no,b.item_name,C.reason_no,b.purchase_tax,E.branch_name  ");
            return sb.ToString();

        }

        /// <summary>
        /// 按分店汇总
        /// </summary>
        public string GetSumSql(string sbWhere)
        {
            // Returns the branch number and name under item_no and item_name, so both modes fill
            // the same DTO columns; reason_no and purchase_tax are grouping keys too, so one
            // branch can span several rows.
            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT C.branch_no as item_no,E.branch_name AS item_name,");
            sb.Append("SUM(case when C.db_no='-' then (A.real_qty) else 0 end) as real_qty,");
            sb.Append("SUM(case when C.db_no='-' then (A.real_qty*(a.valid_price)) else 0 end) as sub_amt ");
            sb.Append("FROM t_im_sheet_detail A with(nolock) INNER JOIN t_bd_item_info B with(nolock) ");
            sb.Append("ON A.item_no = B.item_no INNER JOIN t_im_sheet_master C with(nolock) ");
            sb.Append("ON A.sheet_no = C.sheet_no INNER JOIN t_bd_branch_info D with(nolock) ");
            // D joins on the full branch number while E joins on its first four characters, so a
            // line is kept only if both its branch and that four-character parent exist in branch
            // info.
            sb.Append("ON C.branch_no= D.branch_no INNER JOIN t_bd_branch_info E with(nolock)  ");
            sb.Append("ON (LEFT(C.branch_no,4)=E.branch_no) ");
            sb.Append("WHERE C.trans_no = 'JO' ");


            if (!string.IsNullOrWhiteSpace(sbWhere))
            {
                sb.Append(sbWhere);
            }

            sb.Append("group by C.branch_no,D.branch_name,C.reason_no,b.purchase_tax,E.branch_name ");

            return sb.ToString();

        }

        /// <summary>
        /// No default sort column is supplied.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }

    }
}
