/*
 * Builds the SQL text for a report that sums quantity and amount per item class, with one pair of
 * columns per branch laid out side by side, and the select list for its summary row. GetSqlString
 * and GetDynamicSumSqlString both call QueryBranch to get the branches the login may see, and both
 * keep only the chosen branches that are in that scope. This keeps the qty_/amt_ aliases from the
 * first in step with the SUM list the second builds. Branch codes are cut from ';'-separated
 * entries and placed into the SQL text. Dates, class and area stay as named parameters.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptSaleClassSummaryHorRowAppService
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Dates are compared as text: CONVERT style 20 cut to 10 characters yields yyyy-mm-dd,
            // so between includes the whole end day. Quantity adds so_qty, pos_qty and
            // pos_send_qty and subtracts pos_ret_qty, with each null taken as 0; amount uses the
            // matching amt fields.
            string sql = @"SELECT t1.item_clsno,t1.item_clsname {0} 
                        FROM 
                        (SELECT item_clsno,item_clsname {1}  
                        FROM
                        (SELECT c.item_clsno,c.item_clsname,a.branch_no,
                        (ISNULL(a.so_qty,0)+ISNULL(a.pos_qty,0)+ISNULL(a.pos_send_qty,0)-ISNULL(a.pos_ret_qty,0)) as qty
                        FROM t_da_jxc_daysum a
                         LEFT JOIN t_bd_item_info i ON i.item_no = a.item_no 
		                 LEFT JOIN t_bd_item_cls c ON c.item_clsno = i.item_clsno 
		                 LEFT JOIN t_bd_branch_info b ON b.branch_no = a.branch_no  
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate ) {3}
                        ) as t
                        PIVOT (SUM(qty) FOR branch_no IN ({2})) AS t
                        GROUP BY item_clsno,item_clsname) as t1
                        LEFT JOIN
                        (SELECT item_clsno,item_clsname {1}   
                        FROM
                        (SELECT c.item_clsno,c.item_clsname,a.branch_no,
                        (ISNULL(a.so_amt,0)+ISNULL(a.pos_amt,0)+ISNULL(a.pos_send_amt,0)-ISNULL(a.pos_ret_amt,0)) as amt
                        FROM t_da_jxc_daysum a
                         LEFT JOIN t_bd_item_info i ON i.item_no = a.item_no 
		                 LEFT JOIN t_bd_item_cls c ON c.item_clsno = i.item_clsno 
		                 LEFT JOIN t_bd_branch_info b ON b.branch_no = a.branch_no 
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate ) {3}
                        ) as t
                        PIVOT (SUM(amt) FOR branch_no IN ({2})) AS t 
                        GROUP BY item_clsno,item_clsname) as t2
                        ON t2.item_clsno = t1.item_clsno";

            // bilder collects the AND filters for {3}; strWhere1, strWhere2 and strWhere3 hold
            // {1}, {2} and {0}; total_qty and total_amt build the two sums that end strWhere3.
            StringBuilder bilder = new StringBuilder();
            string strWhere1 = string.Empty;
            string strWhere2 = string.Empty;
            string strWhere3 = string.Empty;
            string total_qty = string.Empty;
            string total_amt = string.Empty;

            //列
            var branches = QueryBranch(currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, currentOperId);
            // With no branches in scope, every column part stays an empty string.
            if (branches != null && branches.Count > 0)
            {
                total_qty = "(";
                total_amt = "(";
                // A chosen branch list narrows the login scope for the columns; without it, or
                // when none of the chosen branches is in scope, every branch in scope gets a pair
                // of columns (the branch filter below then leaves no rows).
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    var str = conditions["branch_no"].ToObject<string>().Trim();
                    string[] v = str.Split(';');
                    string outer;
                    foreach (var c in v)
                    {
                        // The code is the four characters after the last '[', so "Shop A[0001]"
                        // gives "0001". An entry that fails IsSafeCode or is not among the scoped
                        // branches adds no column.
                        outer = c.Substring(c.LastIndexOf('[') + 1, 4);
                        if (!IsSafeCode(outer) || !branches.Any(b => b.id.Trim() == outer)) continue;
                        //内部一级表头列
                        strWhere1 += " ,ISNULL(SUM([" + outer + "]),0) AS [" + outer + "] ";
                        // For chosen codes 0001 and 0002, the loop yields strWhere2
                        // "[0001],[0002]," and total_qty "( t1.[0001]+ t1.[0002]+"; the trailing
                        // separators are trimmed below.
                        total_qty += " t1.[" + outer + "]+";
                        total_amt += " t2.[" + outer + "]+";
                        strWhere2 += "[" + outer + "],";
                        strWhere3 += ",t1.[" + outer + "] as qty_" + outer + ",t2.[" + outer + "] as amt_" + outer + "";
                    }
                }
                if (strWhere2 == string.Empty)
                {
                    branches.ForEach(c =>
                    {
                        strWhere1 += " ,ISNULL(SUM([" + c.id.Trim() + "]),0) AS [" + c.id.Trim() + "] ";
                        total_qty += " t1.[" + c.id.Trim() + "]+";
                        total_amt += " t2.[" + c.id.Trim() + "]+";
                        strWhere2 += "[" + c.id.Trim() + "],";
                        strWhere3 += ",t1.[" + c.id.Trim() + "] as qty_" + c.id.Trim() + ",t2.[" + c.id.Trim() + "] as amt_" + c.id.Trim() + "";
                    });
                }
                // Trimming gives "( t1.[0001]+ t1.[0002]) AS total_qty ". The totals then follow
                // the per-branch qty_/amt_ columns, which is the set of aliases
                // GetDynamicSumSqlString sums.
                strWhere2 = strWhere2.TrimEnd(',').ToString();
                total_qty = total_qty.TrimEnd('+').ToString();
                total_amt = total_amt.TrimEnd('+').ToString();
                total_qty = total_qty + ") AS total_qty ";
                total_amt = total_amt + ") AS total_amt ";
                strWhere3 = strWhere3 + "," + total_qty + "," + total_amt;
            }

            // The value bound to @item_clsno is matched with LIKE, so any wildcards in it apply.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                bilder.Append(" AND i.item_clsno like @item_clsno");
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                bilder.Append(" AND b.branch_clsno like @branch_area ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                var str = conditions["branch_no"].ToObject<string>().Trim();
                string[] v = str.Split(';');
                var disStr = string.Empty;
                string outer;
                foreach (var c in v)
                {
                    // Parsing and the scope check repeat the column loop above, so the rows kept
                    // match the columns emitted.
                    outer = c.Substring(c.LastIndexOf('[') + 1, 4);
                    if (!IsSafeCode(outer) || !branches.Any(b => b.id.Trim() == outer)) continue;
                    disStr += "'" + outer + "',";
                }
                outer = disStr.TrimEnd(',').ToString();
                // With no chosen branch in scope, NULL matches no row.
                bilder.Append(" AND b.branch_no in (" + (outer == string.Empty ? "NULL" : outer) + ") ");
            }

            // The parts are placed by position: strWhere3 into {0}, strWhere1 into {1}, strWhere2
            // into {2} and the filter text into {3}.
            string querySql = string.Format(sql, strWhere3, strWhere1, strWhere2, bilder);
            return querySql;
        }

        /// <summary>
        /// Accepts only non-empty strings made entirely of letters or digits, so codes holding
        /// brackets, quotes or spaces are dropped before they reach the SQL text.
        /// </summary>
        private static bool IsSafeCode(string code)
        {
            return !string.IsNullOrEmpty(code) && code.All(char.IsLetterOrDigit);
        }


        /// <summary>
        /// 获取默认排序字段，如 :item_no
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // item_clsno is a column of the outer select list built in GetSqlString.
            return "item_clsno";
        }



        /// <summary>
        /// Returns open branches (IsClose not "1") whose trade_type is not "5", narrowed by the
        /// login. An area login keeps branches whose branch_clsno starts with areaNo; otherwise the
        /// login branch code, its trade type and the operator id pick the filter. Each result
        /// carries its apply branch from a left join, and a non-empty branchlist keeps only the
        /// codes parsed from its entries.
        /// </summary>
        public List<BranchDTO> QueryBranch(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string currentOperId, string branchlist = "")
        {
            var repository = new EvmetorRepository();

            var t1 = repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.trade_type != "5");

            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                t1 = t1.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
            }
            else
            {
                // A login branch other than "0000" sees branches whose first four characters equal
                // its code. Trade type "1" also adds branches headed by it and those of trade type
                // "0" or "2".
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")
                    {
                        t1 = t1.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim() || e.trade_type == "0" || e.trade_type == "2");
                    }
                    else
                    {
                        t1 = t1.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    // Under "0000", operator "1001" keeps only the base filter. Any other operator
                    // gets header-"0000" branches that are not trade type "1" and whose
                    // four-character prefix is no trade-type-"1" branch number. That list is
                    // loaded by ToList first and then used by Contains in the query.
                    if (currentOperId != "1001")
                    {
                        //集团总部和加工作坊-->门店
                        var chainStoreBranches = repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                        t1 = t1.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                    }
                }
            }
            var t2 = repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null);
            // GroupJoin with SelectMany and DefaultIfEmpty forms a left join on apply_branch_no,
            // so a branch with no matching apply branch is still returned.
            var rs = t1.GroupJoin(t2,
                t => t.apply_branch_no,
                b => b.branch_no,
                (t, l1) => new { t = t, left1 = l1 })
                .SelectMany(
                ht => ht.left1.DefaultIfEmpty<t_bd_branch_info>(),
         (ht, l1) => new BranchDTO
         {
             id = ht.t.branch_no,
             name = ht.t.branch_name,
             man = ht.t.branch_man,
             tel = ht.t.branch_tel,
             apply_branch_no = l1.branch_no,
             apply_branch_name = l1.branch_name
         });
            var branchLst = new List<string>();
            if (!string.IsNullOrEmpty(branchlist))
            {
                var str = branchlist.Split(';');
                foreach (var s in str)
                {
                    // Uses the same parsing as the report: the four characters after the last '['.
                    var d = s.Substring(s.LastIndexOf('[') + 1, 4);
                    branchLst.Add(d);
                }
                rs = rs.Where(a => branchLst.Contains(a.id));
            }
            return rs.ToList();
        }

        #region 动态获取列
        #endregion 动态获取列

        #region 合计行
        /// <summary>
        /// Reads the login context from whereCondition, leaving missing or null keys empty or
        /// false, and fetches the same branch scope as GetSqlString. It returns an empty string
        /// when that scope is empty. Otherwise the result is a SUM select list over the aliases the
        /// report query produces.
        /// </summary>
        protected override string GetDynamicSumSqlString(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            string currentOperId = string.Empty;
            string currentBranchNo = string.Empty;
            string currentBranchTradeType = string.Empty;
            bool isAreaLogin = false;
            string currentAreaNo = string.Empty;
            if (whereCondition != null && whereCondition.Count > 0)
            {
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null) currentBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null) currentBranchTradeType = whereCondition["loginTradeType"].ToString();
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null) isAreaLogin = EVMETOR.ESHOP5.Common.SIConverter.TryBool(whereCondition["isArea"]);
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null) currentAreaNo = whereCondition["areaNo"].ToString();
                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null) currentOperId = whereCondition["currentOperId"].ToString();
            }
            var branches = QueryBranch(currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, currentOperId);
            if (branches == null || branches.Count <= 0) return string.Empty;
            var sumSql = "SUM(total_qty) AS total_qty,SUM(total_amt) AS total_amt,";
            string disChioce = string.Empty;
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                disChioce = conditions["branch_no"].ToObject<string>().Trim();
            }
            // Chosen branches in scope take precedence over the scope here as well, so the summary
            // columns follow the same list as the query columns.
            if (!string.IsNullOrEmpty(disChioce))
            {
                var branch = disChioce.Split(';');
                foreach (var c in branch)
                {
                    // For "Shop A[0001]" in scope, this adds "SUM(qty_0001) AS
                    // qty_0001,SUM(amt_0001) AS amt_0001,".
                    var outer = c.Substring(c.LastIndexOf('[') + 1, 4);
                    if (!IsSafeCode(outer) || !branches.Any(b => b.id.Trim() == outer)) continue;
                    sumSql += "SUM(qty_" + outer + ") AS qty_" + outer + ",SUM(amt_" + outer + ") AS amt_" + outer + ",";
                }
            }
            else
            {
                foreach (var c in branches)
                {
                    sumSql += "SUM(qty_" + c.id.Trim() + ") AS qty_" + c.id.Trim() + ",SUM(amt_" + c.id.Trim() + ") AS amt_" + c.id.Trim() + ",";
                }
            }
            // Removes the trailing comma, so with no branch columns added the result holds only
            // the two totals.
            sumSql = sumSql.TrimEnd(',');
            return sumSql;
        }
        #endregion
    }
}
