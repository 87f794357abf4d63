using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.PublicComponent.Comm;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 类别销售汇总表-横表
    /// </summary>
    public class RptSaleClassSummaryHorRowAppService : BaseReportAppService<BaseReportDTO>
    {
        /// <summary>
        /// 获取过滤条件sql语句
        /// </summary>
        /// <param name="conditions">过滤条件集合</param>
        /// <param name="currentOperId">当前登陆人员Id</param>
        /// <param name="currentBranchNo">当前登陆人员所属门店</param>
        /// <param name="currentBranchTradeType">当前登陆人员所属门店类型</param>
        /// <param name="isAreaLogin">是否通过区域登陆</param>
        /// <param name="currentAreaNo">当前区域</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Both halves pivot the same daysum rows by branch, one summing net quantity and one
            // net amount. They are joined on category, so t1 gives qty_ columns and t2 gives amt_
            // columns. Placeholders: {0} select list, {1} per-branch SUMs, {2} pivot branch list,
            // {3} extra filters.
            string sqlFormat = @"SELECT t1.item_clsno,t1.item_clsname {0} 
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

            StringBuilder sb = new StringBuilder();
            string strWhere1 = string.Empty;
            string strWhere2 = string.Empty;
            string strWhere3 = string.Empty;

            //首先获取登陆人能看得到的门店
            List<BranchDTO> listBranchs = QueryBranch(currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, currentOperId, "");

            // If the login sees no branches, {0}, {1} and {2} stay empty and the PIVOT IN list is
            // empty, so the SQL will not run. The branch filter also only builds columns inside
            // this check.
            if (listBranchs != null && listBranchs.Count > 0)
            {
                string branch_no;
                string total_qty = "(";
                string total_amt = "(";
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) 
                {
                    branch_no = conditions["branch_no"].ToObject<string>().Trim();
                    string[] arrBranchs = branch_no.Split(';');
                    foreach (var v in arrBranchs)
                    {
                        // Branch entries are taken as four characters after the last '['; a code
                        // of another length is cut or makes Substring throw, and an entry with no
                        // '[' is read from its start. SafeBranchNo keeps only letters, digits and
                        // '_' because the code is put straight into SQL text.
                        branch_no = SafeBranchNo(v.Substring(v.LastIndexOf('[') + 1, 4));
                        strWhere1 += " ,ISNULL(SUM([" + branch_no + "]),0) AS [" + branch_no + "] ";
                        total_qty += " t1.[" + branch_no + "]+";
                        total_amt += " t2.[" + branch_no + "]+";
                        strWhere2 += "[" + branch_no + "],";
                        strWhere3 += ",t1.[" + branch_no + "] as qty_" + branch_no + ",t2.[" + branch_no + "] as amt_" + branch_no;
                    }
                }
                else 
                {
                    // With no branch filter, every branch visible to the login becomes a column.
                    // This must match the branch set used in GetGridColumnsDynamic and
                    // GetDynamicSumSqlString, or grid fields and SQL columns drift apart.
                    listBranchs.ForEach((r) => 
                    {
                        strWhere1 += " ,ISNULL(SUM([" + r.id.Trim() + "]),0) AS [" + r.id.Trim() + "] ";
                        total_qty += " t1.[" + r.id.Trim() + "]+";
                        total_amt += " t2.[" + r.id.Trim() + "]+";
                        strWhere2 += "[" + r.id.Trim() + "],";
                        strWhere3 += ",t1.[" + r.id.Trim() + "] as qty_" + r.id.Trim() + ",t2.[" + r.id.Trim() + "] as amt_" + r.id.Trim();
                    });
                }

                strWhere2 = strWhere2.TrimEnd(',').ToString();
                // Each branch added a trailing '+', so the last one is trimmed. For branches 0001
                // and 0002 this gives "( t1.[0001]+ t1.[0002]) AS total_qty".
                total_qty = total_qty.TrimEnd('+').ToString();
                total_amt = total_amt.TrimEnd('+').ToString();
                total_qty += ") AS total_qty ";
                total_amt += ") AS total_amt ";
                strWhere3 += "," + total_qty + "," + total_amt;
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND i.item_clsno like @item_clsno");
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.branch_clsno like @branch_area ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                string branch_no = conditions["branch_no"].ToObject<string>().Trim();
                string[] arrBranchs = branch_no.Split(';');
                branch_no = string.Empty;
                foreach (var v in arrBranchs)
                {
                    // The same four-character rule as the column build is used here, so the IN
                    // filter names the same branches as the pivot columns.
                    branch_no += "'" + SafeBranchNo(v.Substring(v.LastIndexOf('[') + 1, 4)) + "',";
                }
                branch_no = branch_no.TrimEnd(',').ToString();
                sb.Append(" AND b.branch_no in (" + branch_no + ") ");
            }

            // The placeholder order must match sqlFormat: strWhere3 goes to {0}, strWhere1 to {1},
            // strWhere2 to {2}, and the filters to {3}.
            string strSql = string.Format(sqlFormat, strWhere3, strWhere1, strWhere2, sb);

            return strSql;
        }
        /// <summary>
        /// 获取汇总sql语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // There is no fixed totals SQL here; totals come from GetDynamicSumSqlString.
            return null;
        }
        /// <summary>
        /// 默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // Open bounds used when a date is missing. The SQL compares
            // CONVERT(varchar(10),...,20) text to these parameters.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["beginDate"].ToObject<DateTime?>();
                if (d != null)
                {
                    beginDate = (DateTime)d;
                }
            }
            sqlParams.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["endDate"].ToObject<DateTime?>();
                if (d != null)
                {
                    // When the end date is today or later and a time is given, that time caps the
                    // range instead of end of day.
                    if ((DateTime)d >= DateTime.Now.Date && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        // This makes the range cover the whole end day, for example 2.3 becomes
                        // 2.3 23:59:59.
                        endDate = ((DateTime)d).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            sqlParams.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                string branchNo = conditions["branch_no"].ToObject<string>().Trim();
                string[] arrBranchs = branchNo.Split(';');
                branchNo = string.Empty;
                foreach (var v in arrBranchs)
                {
                    // This value is built without SafeBranchNo. The SQL shown here never uses
                    // @branch_no, because the branch filter is inlined.
                    branchNo += v.Substring(v.LastIndexOf('[') + 1, 4) + ",";
                }
                branchNo = branchNo.TrimEnd(',').ToString();
                sqlParams.Add(new SqlParameter("@branch_no", branchNo));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The trailing '%' turns the category filter into a prefix match for LIKE. The
                // same applies to branch_area below.
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            return sqlParams;
        }
        /// <summary>
        /// GetGridColumnsDynamic
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        public List<GridColumnDTO> GetGridColumnsDynamic(Dictionary<string, object> dic)
        {
            if (dic == null || dic.Count <= 0) return null;
            string loginBranchNo = !dic.ContainsKey("loginBranchNo") || dic["loginBranchNo"] == null ? null : dic["loginBranchNo"].ToString();
            string loginTradeType = !dic.ContainsKey("loginTradeType") || dic["loginTradeType"] == null ? null : dic["loginTradeType"].ToString();
            bool isArea = dic.ContainsKey("isArea") && dic["isArea"] != null && SIConverter.TryBool(dic["isArea"].ToString());
            string areaNo = !dic.ContainsKey("areaNo") || dic["areaNo"] == null ? null : dic["areaNo"].ToString();
            string currentOperId = !dic.ContainsKey("currentOperId") || dic["currentOperId"] == null ? null : dic["currentOperId"].ToString();
            string branchNo = string.Empty;
            // The chosen branch text is passed to QueryBranch here. The SQL builders pass ""
            // instead and parse the text themselves, so both paths must yield the same branches in
            // the same order.
            if (dic.ContainsKey("branch_no") && !string.IsNullOrEmpty(dic["branch_no"].ToString().Trim()))
            {
                branchNo = dic["branch_no"].ToString().Trim();
            }
            List<BranchDTO> listBranchs = QueryBranch(loginBranchNo, loginTradeType, isArea, areaNo, currentOperId, branchNo);
            if (listBranchs == null || listBranchs.Count <= 0) return null;
            List<GridColumnDTO> cols = new List<GridColumnDTO>();
            cols.Add(new GridColumnDTO { flag = "RptSaleClassSummaryHorRow", field = "item_clsno", title = "类别", width = 110, align = "left", halign = "center", formatter = "", editor = "", sortable = true, hidden = false, checkbox = false, isPrint = "1", styler = "", orderIndex = 0 });
            cols.Add(new GridColumnDTO { flag = "RptSaleClassSummaryHorRow", field = "item_clsname", title = "类别名称", width = 130, align = "left", halign = "center", formatter = "", editor = "", sortable = true, hidden = false, checkbox = false, isPrint = "1", styler = "", orderIndex = 1 });
            listBranchs.ForEach((p) =>
            {
                // Field names qty_/amt_ plus the trimmed id must match the aliases built in
                // GetSqlString and GetDynamicSumSqlString.
                cols.Add(new GridColumnDTO { flag = "RptSaleClassSummaryHorRow", field = "qty_" + p.id.Trim(), title = p.name + "销量", width = 100, align = "left", halign = "center", formatter = "qty", editor = "", sortable = true, hidden = false, checkbox = false, isPrint = "1", styler = "", orderIndex = 3 });
                cols.Add(new GridColumnDTO { flag = "RptSaleClassSummaryHorRow", field = "amt_" + p.id.Trim(), title = p.name + "金额", width = 100, align = "left", halign = "center", formatter = "amount", editor = "", sortable = true, hidden = false, checkbox = false, isPrint = "1", styler = "", orderIndex = 3 });
            });

            return cols;
        }
        protected override string GetDynamicSumSqlString(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            string operId = string.Empty;
            string loginBranchNo = string.Empty;
            string loginTradeType = string.Empty;
            bool isArea = false;
            string areaNo = string.Empty;
            if (whereCondition != null && whereCondition.Count > 0)
            {
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null) loginBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null) loginTradeType = whereCondition["loginTradeType"].ToString();
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null) isArea = SIConverter.TryBool(whereCondition["isArea"]);
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null) areaNo = whereCondition["areaNo"].ToString();
                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null) operId = whereCondition["currentOperId"].ToString();
            }
            List<BranchDTO> listBranchs = QueryBranch(loginBranchNo, loginTradeType, isArea, areaNo, operId, "");//首先获取登陆人能看得到的门店
            // An empty string is returned when the login sees no branches.
            if (listBranchs == null || listBranchs.Count <= 0) return string.Empty;
            // Sums the total columns and every per-branch qty_/amt_ column of the main query to
            // form the totals row. The trailing comma is trimmed at the end.
            string StrTotalSql = "SUM(total_qty) AS total_qty,SUM(total_amt) AS total_amt,";
            string branch_no = string.Empty;
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                branch_no = conditions["branch_no"].ToObject<string>().Trim();
            }
            if (!string.IsNullOrEmpty(branch_no))
            {
                string[] arrBranchs = branch_no.Split(';');
                foreach (var v in arrBranchs)
                {
                    // Branches are parsed the same way as in GetSqlString, so the aliases line up
                    // with the main query's columns.
                    branch_no = SafeBranchNo(v.Substring(v.LastIndexOf('[') + 1, 4));
                    StrTotalSql = StrTotalSql + "SUM(qty_" + branch_no + ") AS qty_" + branch_no + ",SUM(amt_" + branch_no + ") AS amt_" + branch_no + ",";
                }
            }
            else
            {
                foreach (BranchDTO dto in listBranchs)
                {
                    StrTotalSql = StrTotalSql + "SUM(qty_" + dto.id.Trim() + ") AS qty_" + dto.id.Trim() + ",SUM(amt_" + dto.id.Trim() + ") AS amt_" + dto.id.Trim() + ",";
                }
            }
            StrTotalSql = StrTotalSql.TrimEnd(',');

            return StrTotalSql;
        }
        /// <summary>
        /// 门店编号只保留字母、数字和下划线
        /// </summary>
        /// <param name="code">门店编号</param>
        /// <returns></returns>
        private static string SafeBranchNo(string code)
        {
            // Any other character is dropped, so a code such as "00'1" becomes "001".
            return new string(code.Where(ch => char.IsLetterOrDigit(ch) || ch == '_').ToArray());
        }
    }
}
