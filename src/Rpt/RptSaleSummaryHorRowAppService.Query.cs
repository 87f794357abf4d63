/*
 * Builds the SQL for a horizontal sales summary report: one row per item, with a quantity and an
 * amount column for each store plus two totals. GetSqlString first asks QueryBranch for the stores
 * the login may manage. It narrows them to the stores chosen in the request and turns them into
 * pivot column names, select expressions and total sums. It then adds item and store filters and
 * fills the placeholders of a template that pivots net quantities and net amounts separately and
 * joins the two pivots on item_no. GetSumSqlString and GetDefaultSort supply the summary query and
 * default sort column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Linq;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptSaleSummaryHorRowAppService
    {
        #region ---查询Report SQL -----


        /// <summary>
        /// 获取SQL
        /// </summary>
        /// <param name="conditions">请求的参数</param>
        /// <param name="currentOperId">操作员号</param>
        /// <param name="currentBranchNo">门店号</param>
        /// <param name="currentBranchTradeType">门店类型</param>
        /// <param name="isAreaLogin">是否区域码登录</param>
        /// <param name="currentAreaNo">门店号，如果是区域登录，则为区域号</param>
        /// <returns>完整SQL</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Placeholders: {0} takes the outer per-store qty_/amt_ columns and totals, {1} the
            // ISNULL(SUM(...)) list, {2} the bracketed store numbers for PIVOT IN, and {3} extra
            // AND conditions; {1}, {2} and {3} each appear in both pivots. Net values add order,
            // POS and POS delivery figures and subtract POS returns, counting null as 0. Dates
            // compare the first 10 characters of style-20 text (yyyy-mm-dd) inclusively, so
            // @beginDate and @endDate must use that form.
            string sqlStr = "SELECT t1.item_no,t1.item_name,t1.unit_no {0} \r\n" +
                        "                        FROM \r\n" +
                        "                        (SELECT item_no,item_name,unit_no {1}  \r\n" +
                        "                        FROM\r\n" +
                        "                        (SELECT i.item_no,i.item_name,i.unit_no,a.branch_no,\r\n" +
                        "                        (ISNULL(a.so_qty,0)+ISNULL(a.pos_qty,0)+ISNULL(a.pos_send_qty,0)-ISNULL(a.pos_ret_qty,0)) as qty\r\n" +
                        "                        FROM t_da_jxc_daysum a\r\n" +
                        "                        LEFT JOIN t_bd_item_info i ON i.item_no = a.item_no \r\n" +
                        "                        LEFT JOIN t_bd_branch_info b ON b.branch_no = a.branch_no \r\n" +
                        "                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate ) {3}\r\n" +
                        "                        ) as t\r\n" +
                        "                        PIVOT (SUM(qty) FOR branch_no IN ({2})) AS t\r\n" +
                        "                        GROUP BY item_no,item_name,unit_no) as t1\r\n" +
                        "                        LEFT JOIN\r\n" +
                        "                        (SELECT item_no,item_name,unit_no {1}   \r\n" +
                        "                        FROM\r\n" +
                        "                        (SELECT i.item_no,i.item_name,i.unit_no,a.branch_no,\r\n" +
                        "                        (ISNULL(a.so_amt,0)+ISNULL(a.pos_amt,0)+ISNULL(a.pos_send_amt,0)-ISNULL(a.pos_ret_amt,0)) as amt\r\n" +
                        "                        FROM t_da_jxc_daysum a\r\n" +
                        "                        LEFT JOIN t_bd_item_info i ON i.item_no = a.item_no \r\n" +
                        "                        LEFT JOIN t_bd_branch_info b ON b.branch_no = a.branch_no \r\n" +
                        "                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate ) {3}\r\n" +
                        "                        ) as t\r\n" +
                        "                        PIVOT (SUM(amt) FOR branch_no IN ({2})) AS t \r\n" +
                        "                        GROUP BY item_no,item_name,unit_no) as t2\r\n" +
                        "                        ON t2.item_no = t1.item_no";

            // Collects the AND conditions that fill {3}.
            StringBuilder sb = new StringBuilder();

            // Despite their names these hold column lists, not conditions: strWhere1 fills {1},
            // strWhere2 fills {2} and strWhere3 fills {0}.
            string strWhere1 = string.Empty;
            string strWhere2 = string.Empty;
            string strWhere3 = string.Empty;
            // Stores the login may manage; every pivot column comes from this list, and if it is
            // null or empty all column strings stay empty.
            List<BranchDTO> branches = QueryBranch(currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, currentOperId);
            if (branches != null && branches.Count > 0)
            {
                // Totals grow as "( t1.[a]+ t1.[b]+", and the trailing plus is removed later.
                string total_qty = "(";
                string total_amt = "(";
                // When stores are chosen, the columns follow the chosen entries the user manages
                // instead of the managed list; if he manages none of them, the managed list keeps
                // the PIVOT valid and the store filter below leaves no rows.
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    // The value is a semicolon-separated list, and each entry carries a store
                    // number after its last '['.
                    string[] strs = conditions["branch_no"].ToObject<string>().Trim().Split(';');
                    string id = string.Empty;
                    foreach (var item in strs)
                    {
                        // Takes the four characters after the last '[' and keeps only letters,
                        // digits and underscores, so no bracket or quote from the request reaches
                        // the SQL text. Example: "Shop[0012]" gives "0012". Without '[' the first
                        // four characters are taken; fewer than four characters from that point
                        // throws ArgumentOutOfRangeException.
                        id = CleanBranchId(item.Substring(item.LastIndexOf('[') + 1, 4));
                        // Skips stores outside the managed list, so a request cannot add columns
                        // for other stores.
                        if (!branches.Any(b => b.id.Trim() == id)) continue;
                        strWhere1 = strWhere1 + " ,ISNULL(SUM([" + id + "]),0) AS [" + id + "] ";
                        total_qty = total_qty + " t1.[" + id + "]+";
                        total_amt = total_amt + " t2.[" + id + "]+";
                        strWhere2 = strWhere2 + "[" + id + "],";
                        // For store 0012 this adds ",t1.[0012] as qty_0012,t2.[0012] as amt_0012"
                        // to the outer select.
                        strWhere3 = strWhere3 + ",t1.[" + id + "] as qty_" + id + ",t2.[" + id + "] as amt_" + id;
                    }
                }
                // Still empty when nothing was chosen or no chosen entry passed the managed-store
                // check.
                if (strWhere2 == string.Empty)
                {
                    // Falls back to one quantity/amount column pair per managed store, each id
                    // trimmed.
                    branches.ForEach(r => 
                    {
                        strWhere1 = strWhere1 + " ,ISNULL(SUM([" + r.id.Trim() + "]),0) AS [" + r.id.Trim() + "] ";
                        total_qty = total_qty + " t1.[" + r.id.Trim() + "]+";
                        total_amt = total_amt + " t2.[" + r.id.Trim() + "]+";
                        strWhere2 = strWhere2 + "[" + r.id.Trim() + "],";
                        strWhere3 = strWhere3 + ",t1.[" + r.id.Trim() + "] as qty_" + r.id.Trim() + ",t2.[" + r.id.Trim() + "] as amt_" + r.id.Trim();
                    });
                }
                // With stores 0012 and 0013, strWhere2 becomes "[0012],[0013]" and total_qty
                // becomes "( t1.[0012]+ t1.[0013]) AS total_qty", appended after the per-store
                // columns.
                strWhere2 = strWhere2.TrimEnd(',').ToString();
                total_qty = total_qty.TrimEnd('+').ToString();
                total_amt = total_amt.TrimEnd('+').ToString();
                total_qty = total_qty + ") AS total_qty ";
                total_amt = total_amt + ") AS total_amt ";
                strWhere3 = strWhere3 + "," + total_qty + "," + total_amt;
            }

            // Each filter is added only when its key is present and not blank; the value is not
            // written into the text but referenced through a like parameter of the same name.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND i.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND i.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND i.item_no like @item_no");
            }
            // Matches the store's class number, the same field QueryBranch uses for area logins.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.branch_clsno like @branch_area ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Parses the chosen stores exactly as the column loop does, so filter and columns
                // use identical ids.
                string[] strs = conditions["branch_no"].ToObject<string>().Trim().Split(';');
                string ids = string.Empty;
                foreach (var item in strs)
                {
                    string id = CleanBranchId(item.Substring(item.LastIndexOf('[') + 1, 4));
                    // Each kept id is quoted, giving "'0012','0013'" once the trailing comma is
                    // removed.
                    if (branches.Any(b => b.id.Trim() == id)) ids = ids + "'" + id + "',";
                }
                ids = ids.TrimEnd(',').ToString();
                // Limits the source rows to the chosen stores the user manages, using the same
                // cleaned ids as the columns; with none of them, NULL matches no row.
                sb.Append(" AND b.branch_no in (" + (ids == string.Empty ? "NULL" : ids) + ") ");
            }

            // string.Format fills every occurrence of a placeholder, so both pivots receive the
            // same columns and filters.
            string strSql = string.Format(sqlStr, strWhere3, strWhere1, strWhere2, sb);
            return strSql;
        }

        /// <summary>
        /// 门店编号只保留字母、数字和下划线
        /// </summary>
        private static string CleanBranchId(string id)
        {
            // char.IsLetterOrDigit also accepts non-ASCII letters and digits; the result may be
            // shorter than four characters.
            return new string(id.Where(ch => char.IsLetterOrDigit(ch) || ch == '_').ToArray());
        }


        /// <summary>
        /// 取统计
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // No summary SQL is supplied for this report.
            return null;
        }
        /// <summary>
        /// 没有sort默认的排序列
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Sorting falls back to item_no, a column of the outer select.
            return "item_no";
        }


        #endregion


        #region --判断供应商-----
        #endregion


        #region --根据用户登录取得可管理的门店列表-----

        /// <summary>
        /// Returns the open stores the login may see as BranchDTO entries, each left-joined to
        /// stores that name it in apply_branch_no. An area login with a non-blank area number sees
        /// only stores of that class; other logins are filtered by store number, operator and trade
        /// type.
        /// </summary>
        public List<BranchDTO> QueryBranch(string loginBranchNo, string loginTradeType, bool isArea
            , string areaNo, string currentOperId)
        {
            EvmetorRepository repo = new EvmetorRepository();
            // Closed stores and trade type 5 are excluded in every case.
            IQueryable<t_bd_branch_info> listQuery_result = repo.t_bd_branch_info
                .Where(b => b.IsClose != "1" && b.trade_type != "5"); //只展示开业门店

            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                //按区域查询,只取自己录入的门店数据。其他区域的门店不会被查出来。
                listQuery_result = listQuery_result.Where(e => e.branch_clsno == areaNo.Trim());
            }
            else
            {
                // A store login sees stores whose number starts with its own four characters; a
                // trade type 1 login also sees stores it heads and all stores of trade type 0 or
                // 2.
                if (loginBranchNo.Trim() != "0000")
                {
                    //非管理员登录
                    if (loginTradeType == "1")
                    {
                        listQuery_result = listQuery_result.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim()
                        || e.branch_header == loginBranchNo.Trim() || e.trade_type == "0" || e.trade_type == "2");
                    }
                    else
                    {
                        listQuery_result = listQuery_result.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    // Under 0000, operator 1001 keeps the full open list; other operators see only
                    // stores headed by 0000 that are not trade type 1 and whose number does not
                    // start with a trade type 1 store number.
                    if (currentOperId != "1001")
                    {
                        // Loaded into memory first, then used as a Contains list inside the store
                        // query.
                        var chainStoreBranches = repo.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                        listQuery_result = listQuery_result.Where(e => e.branch_header == "0000" && e.trade_type != "1" 
                        && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                    }
                }
            }

            //判断是否是相关联门店
            var query = (from branch in listQuery_result
                         join child in repo.t_bd_branch_info
                .Where(s => s.apply_branch_no != "" && s.apply_branch_no != null)
            on branch.branch_no equals child.apply_branch_no into left1
                         from l1 in left1.DefaultIfEmpty()
                         select new BranchDTO
                         {
                             // A store with several linked stores appears once per link, so the
                             // same id can repeat; with no link, the apply fields come from no
                             // row.
                             id = branch.branch_no,
                             name = branch.branch_name,
                             man = branch.branch_man,
                             tel = branch.branch_tel,
                             apply_branch_no = l1.branch_no,
                             apply_branch_name = l1.branch_name
                         });
            // The query runs here against the repository created above.
            return query.ToList();
        }

        #endregion





    }
}
