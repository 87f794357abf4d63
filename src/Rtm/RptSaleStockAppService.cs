/*
 * Builds the SQL for a report that shows, for each item, sales quantities next to stock
 * quantities, with one pair of columns per branch and a total for each side. GetSqlString,
 * GetDynamicSumSqlString and GetGridColumnsDynamic all take their branch list from QueryBranch
 * with the login branch, trade type, area flag, area number and operator. All three use the column
 * names qty_{id} and amt_{id}, so they must stay in step. GetParams supplies the @-parameters that
 * the filter clauses in GetSqlString refer to. The other overrides give the base report class
 * fixed grouping, sorting and summary settings.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

using Newtonsoft.Json.Linq;
using System.Text;
using System;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleStockAppService : BaseGroupReportAppService<RptSaleStockDTO>
    {
        /// <summary>
        /// 获取查询语句
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions
                                               , string currentOperId
                                               , string currentBranchNo
                                               , string currentBranchTradeType
                                               , bool isAreaLogin
                                               , string currentAreaNo)
        {
              // Placeholders: {0} holds the per-branch output columns and totals, {1} the
              // ISNULL(SUM(...)) column for each branch, {2} the PIVOT IN list of bracketed branch
              // codes, and {3} the extra AND filters. Table t1 pivots real_qty, the net of
              // t_im_flow rows between @beginDate and @endDate with trans_no PT, SO, FO or NO. A
              // row counts as +real_qty when db_no is '-' and as −real_qty otherwise. Table t2
              // pivots stock_qty from t_im_branch_stock. They are left joined on item_no, so rows
              // come from t1. Each pro_code column holds code_name from t_bd_base_code for types
              // S1 to S6.
              string sqlString = @"SELECT t1.item_no, t1.item_name,t1.pro_code1,t1.pro_code2,t1.pro_code3,t1.pro_code4,t1.pro_code5,t1.pro_code6 {0} 
                        FROM 
                        (select item_no ,item_name,pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6  {1}  
                        FROM
                        (
SELECT    t_bd_item_info.item_no, 
			t_bd_item_info.item_name,
            t_im_branch_stock.branch_no,   
			real_qty = isnull((select sum(CASE db_no WHEN '-' then real_qty ELSE -real_qty end) from t_im_flow where oper_date between @beginDate and @endDate  and branch_no = t_im_branch_stock.branch_no and item_no = t_bd_item_info.item_no and trans_no in('PT','SO','FO','NO')), 0),
			pro_code1 = (select  code_name   from  t_bd_base_code where  type_no = 'S1'  and  code_id = t_bd_item_info.pro_code1),
			pro_code2 = (select  code_name   from  t_bd_base_code where  type_no = 'S2'  and  code_id = t_bd_item_info.pro_code2),
			pro_code3 = (select  code_name   from  t_bd_base_code where  type_no = 'S3'  and  code_id = t_bd_item_info.pro_code3),
			pro_code4 = (select  code_name   from  t_bd_base_code where  type_no = 'S4'  and  code_id = t_bd_item_info.pro_code4),
			pro_code5 = (select  code_name   from  t_bd_base_code where  type_no = 'S5'  and  code_id = t_bd_item_info.pro_code5),
			pro_code6 = (select  code_name   from  t_bd_base_code where  type_no = 'S6'  and  code_id = t_bd_item_info.pro_code6)
    FROM t_bd_branch_info,     
         t_bd_item_info,   
         t_im_branch_stock    
   WHERE     1=1  and 
			( t_im_branch_stock.branch_no = t_bd_branch_info.branch_no ) and
			( t_im_branch_stock.item_no = t_bd_item_info.item_no ) 
              {3}
group by t_bd_item_info.item_no,
			t_bd_item_info.item_name,
			t_im_branch_stock.branch_no,
			t_bd_branch_info.branch_name,
			t_im_branch_stock.stock_qty,
			t_bd_item_info.pro_code1, 
			t_bd_item_info.pro_code2, 
			t_bd_item_info.pro_code3,
			t_bd_item_info.pro_code4,
			t_bd_item_info.pro_code5,
			t_bd_item_info.pro_code6        

                        ) as t
                        PIVOT (SUM(real_qty) FOR branch_no IN ({2})) AS t
                        GROUP BY  item_no, item_name,  pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6) as t1
                        LEFT JOIN
                        (select item_no ,item_name,pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6 {1}   
                        FROM
                        (
SELECT    t_bd_item_info.item_no, 
			t_bd_item_info.item_name,
            t_im_branch_stock.branch_no,  		
			t_im_branch_stock.stock_qty,   
			pro_code1 = (select  code_name   from  t_bd_base_code where  type_no = 'S1'  and  code_id = t_bd_item_info.pro_code1),
			pro_code2 = (select  code_name   from  t_bd_base_code where  type_no = 'S2'  and  code_id = t_bd_item_info.pro_code2),
			pro_code3 = (select  code_name   from  t_bd_base_code where  type_no = 'S3'  and  code_id = t_bd_item_info.pro_code3),
			pro_code4 = (select  code_name   from  t_bd_base_code where  type_no = 'S4'  and  code_id = t_bd_item_info.pro_code4),
			pro_code5 = (select  code_name   from  t_bd_base_code where  type_no = 'S5'  and  code_id = t_bd_item_info.pro_code5),
			pro_code6 = (select  code_name   from  t_bd_base_code where  type_no = 'S6'  and  code_id = t_bd_item_info.pro_code6)
    FROM t_bd_branch_info,     
         t_bd_item_info,   
         t_im_branch_stock    
   WHERE     1=1  and 
			( t_im_branch_stock.branch_no = t_bd_branch_info.branch_no ) and
			( t_im_branch_stock.item_no = t_bd_item_info.item_no )   
            {3}            
group by t_bd_item_info.item_no,
			t_bd_item_info.item_name,
			t_im_branch_stock.branch_no,
			t_bd_branch_info.branch_name,
			t_im_branch_stock.stock_qty,
			t_bd_item_info.pro_code1, 
			t_bd_item_info.pro_code2, 
			t_bd_item_info.pro_code3,
			t_bd_item_info.pro_code4,
			t_bd_item_info.pro_code5,
			t_bd_item_info.pro_code6      
                        ) as t
                        PIVOT (SUM(stock_qty) FOR branch_no IN ({2})) AS t 
                        GROUP BY item_no, item_name,  pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6) as t2
                        ON t2.item_no = t1.item_no";

          // strWhere collects the AND clauses for {3}. strWhere1 fills {1}, strWhere2 fills {2}
          // and strWhere3 fills {0}.
          StringBuilder strWhere = new StringBuilder();
            string strWhere1 = string.Empty;
            string strWhere2 = string.Empty;
            string strWhere3 = string.Empty;
            
            // When QueryBranch returns null or an empty list, the three branch placeholders stay
            // empty and only the filters are filled in.
            List<BranchDTO> branchDTOs = QueryBranch(currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, currentOperId);
            if (branchDTOs != null && branchDTOs.Count > 0)
            {
                // Each total starts with "(" and collects one "t1.[code]+" or "t2.[code]+" term
                // per branch. For BR0001 and BR0002 it ends as "( t1.[BR0001]+ t1.[BR0002]) AS
                // total_qty ".
                string total = "(";
                string totalAmt = "(";
                // A non-empty branch_no condition selects the columns, among the listed branches,
                // instead of the full branch list (used when none of them is listed). Entries are
                // separated by ';'. Each code is the six characters after the
                // last '[', so "Store A[BR0001]" gives "BR0001". With no '[' the first six
                // characters are taken. Each entry needs at least six characters from that point,
                // or Substring throws.
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    var ssDtr = conditions["branch_no"].ToObject<string>().Trim();
                    var arrDtr = ssDtr.Split(';');
                    foreach (var item in arrDtr)
                    {
                        ssDtr = SafeColumnName(item.Substring(item.LastIndexOf('[') + 1, 6));
                        // A code that QueryBranch did not return is skipped, so the condition can
                        // only narrow the branch list, never widen it.
                        if (!branchDTOs.Any(b => b.id.Trim() == ssDtr)) continue;
                        // The same bracketed code is used as the pivot column name, the outer SUM
                        // alias and the suffix of the output aliases.
                        strWhere1 += " ,ISNULL(SUM([" + ssDtr + "]),0) AS [" + ssDtr + "] ";
                        total += " t1.[" + ssDtr + "]+";
                        totalAmt += " t2.[" + ssDtr + "]+";
                        strWhere2 += "[" + ssDtr + "],";
                        // For BR0001 this adds ",t1.[BR0001] as qty_BR0001,t2.[BR0001] as
                        // amt_BR0001". The leading comma is needed because {0} follows pro_code6
                        // in the outer SELECT.
                        strWhere3 += ",t1.[" + ssDtr + "] as qty_" + ssDtr + ",t2.[" + ssDtr + "] as amt_" + ssDtr;
                    }

                }
                // Falls back to every branch when no branch_no condition was given or when none of
                // its codes matched a listed branch.
                if (strWhere2 == string.Empty)
                {
                    branchDTOs.ForEach(s =>
                    {
                        strWhere1 += " ,ISNULL(SUM([" + s.id.Trim() + "]),0) AS [" + s.id.Trim() + "] ";

                        total += " t1.[" + s.id.Trim() + "]+";
                        totalAmt += " t2.[" + s.id.Trim() + "]+";
                       
                        strWhere2 += "[" + s.id.Trim() + "],";
                        strWhere3 += ",t1.[" + s.id.Trim() + "] as qty_" + s.id.Trim() + ",t2.[" + s.id.Trim() + "] as amt_" + s.id.Trim();
                    });
                }
                // Removes the last separator, so "[BR0001],[BR0002]," becomes "[BR0001],[BR0002]"
                // for the PIVOT IN list.
                strWhere2 = strWhere2.TrimEnd(',').ToString();
                total = total.TrimEnd('+').ToString();
                totalAmt = totalAmt.TrimEnd('+').ToString();
                total += ") AS total_qty ";
                totalAmt += ") AS total_amt ";
               
                // Both total columns come after all per-branch columns in the SELECT list.
                strWhere3 += "," + total + "," + totalAmt;
               
            }
            // Each filter clause is added only when its key exists and its trimmed value is not
            // blank. GetParams adds the matching parameter under the same test.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" and ( t_bd_item_info.main_supcust like @supcust_no )  ");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strWhere.Append(" and ( t_bd_item_info.item_clsno like @item_clsno )  ");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                strWhere.Append(" and ( t_bd_item_info.item_brand like @item_brand )  ");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" and ( t_bd_item_info.item_no like @item_no )  ");
            }

            // GetParams sets @branch_no to the trimmed value plus '%', so this is a prefix match
            // on the branch code.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" and ( t_bd_branch_info.branch_no like @branch_no )  ");
            }

            // string.Format fills both copies of {1} and {3}, one in each derived table. Any
            // literal brace later added to sqlString must be doubled, or Format throws.
            string strZb = string.Format(sqlString,  strWhere3 ,strWhere1,strWhere2, strWhere);

            return strZb ;
        }

        /// <summary>
        /// 获取总计 统计项的语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            return null;
        }

        /// <summary>
        /// 统计项
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            Dictionary<string, SumExpression> dic = new Dictionary<string, SumExpression>();
            // The keys and SUM expressions use the real_qty and stock_qty columns that the inner
            // queries produce before pivoting.
            dic.Add("real_qty", new SumExpression("SUM(real_qty)"));
            dic.Add("stock_qty", new SumExpression("SUM(stock_qty)"));
            return dic;
        }

        /// <summary>
        /// 查询条件 SqlParameter
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ps = new List<SqlParameter>();

            // The dates are passed as trimmed strings, and SQL Server converts them when comparing
            // with oper_date. Each parameter is added only when its value is not blank.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim() ?? ""));       

            } 

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim() ?? ""));  

            }         

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_clsno", (conditions["item_clsno"].ToObject<string>().Trim() + "%")));

            }
            // Unlike the other keys, @branch_no is added whenever the key exists. A blank value
            // therefore gives the pattern "%".
            if (conditions.ContainsKey("branch_no"))
            {
                ps.Add(new SqlParameter("@branch_no", (conditions["branch_no"].ToObject<string>().Trim()  + "%")));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string s = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' and has a ']' is cut to the text between them, so
                // "[S001]Supplier" gives "S001". That code is then matched with LIKE and no
                // wildcard. Any other value becomes a prefix pattern.
                if (s.IndexOf('[') == 0 && s.Contains('[') && s.Contains(']'))
                {
                    s = s.Substring(1, s.IndexOf(']') - 1);
                    ps.Add(new SqlParameter("@supcust_no", s));
                }
                else
                {
                    ps.Add(new SqlParameter("@supcust_no", (s + "%")));
                }
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_no", (conditions["item_no"].ToObject<string>().Trim() + "%")));

            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));

            }

            return ps;
        }

        /// <summary>
        /// 分组字段
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetGroupByFields()
        {
            // Grouping is by branch_no only. Sorting defaults to item_no, because GetOrderByFields
            // returns an empty list.
            return new List<string>()
            {
              "branch_no"
            };
        }

        /// <summary>
        /// 排序字段
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetOrderByFields()
        {
            List<string> fields = new List<string>();

            return fields;
        }

        /// <summary>
        /// 默认排序条件
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        private static ISysSettingService _sysSettingService = new SysSettingService();

        /// <summary>
        /// Returns null when dic is null or empty, or when QueryBranch finds no branches. Otherwise
        /// it returns item_no and item_name followed by two columns per branch, in the order
        /// QueryBranch returns the branches.
        /// </summary>
        public List<GridColumnDTO> GetGridColumnsDynamic(Dictionary<string, object> dic)
        {
            if (dic == null)
                return null;

            if (dic.Count <= 0)
                return null;

            // A missing or null login value becomes null, and for isArea it becomes false.
            var loginBranchNo = dic.ContainsKey("loginBranchNo") && dic["loginBranchNo"] != null ? dic["loginBranchNo"].ToString() : null;
            var loginTradeType = dic.ContainsKey("loginTradeType") && dic["loginTradeType"] != null ? dic["loginTradeType"].ToString() : null;
            var isLoginArea = dic.ContainsKey("isArea") && dic["isArea"] != null && SIConverter.TryBool(dic["isArea"].ToString());
            var areaNo = dic.ContainsKey("areaNo") && dic["areaNo"] != null ? dic["areaNo"].ToString() : null;
            var currentOperId = dic.ContainsKey("currentOperId") && dic["currentOperId"] != null ? dic["currentOperId"].ToString() : null;
            // The indexer throws when beginDate or endDate is missing, and Convert.ToDateTime
            // throws when the text cannot be parsed. Adding 23 h 59 min 59 s moves an end date
            // given at midnight to the last second of that day.
            var beginDate = Convert.ToDateTime(dic["beginDate"].ToString());
            var endDate = Convert.ToDateTime(dic["endDate"].ToString());
            endDate = endDate.AddHours(23);
            endDate = endDate.AddMinutes(59);
            endDate= endDate.AddSeconds(59);
            // The arguments match the ones GetSqlString receives, so the columns line up with the
            // query only when the caller passes the same login values to both.
            var branchs = QueryBranch(loginBranchNo, loginTradeType, isLoginArea, areaNo, currentOperId);
            if (branchs == null || branchs.Count <= 0)
                return null;

            var cols = new List<GridColumnDTO>();

            cols.Add(new GridColumnDTO()
            {
                flag = "RptSaleStock",
                field = "item_no",
                title = "货号",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                styler = "",
                orderIndex = 1
            });

            cols.Add(new GridColumnDTO()
            {
                flag = "RptSaleStock",
                field = "item_name",
                title = "商品名称",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                styler = "",
                orderIndex = 2
            });    

            branchs.ForEach(p =>
            {

                // The field names qty_{id} and amt_{id} match the aliases built in GetSqlString
                // and summed in GetDynamicSumSqlString. The titles read "sales quantity" and
                // "stock quantity" after the branch name.
                cols.Add(new GridColumnDTO()
                {
                    flag = "RptSaleStock",
                    field = "qty_" + p.id.Trim(),
                    title = p.name.Trim() + "销售数量",
                    width = 120,
                    align = "left",
                    halign = "center",
                    formatter = "qty",
                    editor = "",
                    sortable = true,
                    hidden = false,
                    checkbox = false,
                    isPrint = "1",
                    styler = "",
                    orderIndex = 3
                });

                cols.Add(new GridColumnDTO()
                {
                    flag = "RptSaleStock",
                    field = "amt_" + p.id.Trim(),
                    title = p.name + "库存数量",
                    width = 120,
                    align = "left",
                    halign = "center",
                    formatter = "amount",
                    editor = "",
                    sortable = true,
                    hidden = false,
                    checkbox = false,
                    isPrint = "1",
                    styler = "",
                    orderIndex = 3
                }); 
 
            });

           

                return cols;
        }

        /// <summary>
        /// Builds the SELECT list for the summary row over the report's output columns. Missing
        /// login values in whereCondition leave the defaults of empty strings and false.
        /// </summary>
        protected override string GetDynamicSumSqlString(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {

            string currentOperId = string.Empty;
            string loginBranchNo = string.Empty;
            string loginTradeType = string.Empty;
            bool isLoginArea = false;
            string areaNo = string.Empty;

            if (whereCondition != null && whereCondition.Count > 0)
            {
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null) loginBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null) loginTradeType = whereCondition["loginTradeType"].ToString();
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null) isLoginArea = SIConverter.TryBool(whereCondition["isArea"]);
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null) areaNo = whereCondition["areaNo"].ToString();
                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null) currentOperId = whereCondition["currentOperId"].ToString();
            }

            // ToObject<DateTime> needs both beginDate and endDate in conditions, in a form that
            // converts to a date. The end date is then moved to 23:59:59 as in
            // GetGridColumnsDynamic.
            var beginDate = conditions["beginDate"].ToObject<DateTime>();
            var endDate = conditions["endDate"].ToObject<DateTime>();
            endDate = endDate.AddHours(23); //添加小时
            endDate = endDate.AddMinutes(59); //添加分钟
            endDate = endDate.AddSeconds(59); //添加秒数


            var branchs = QueryBranch(loginBranchNo, loginTradeType, isLoginArea, areaNo, currentOperId);
            if (branchs == null || branchs.Count <= 0)
                return string.Empty;

            string strSql = " ";
            // The two total columns always come first, followed by the per-branch sums.
            strSql = "SUM(total_qty) AS total_qty,SUM(total_amt) AS total_amt,";
            string strSql2 = string.Empty;
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The whole trimmed branch_no value, reduced to letters, digits and '_', becomes a
                // single column suffix when it is one of the listed branches.
                strSql2 = SafeColumnName(conditions["branch_no"].ToObject<string>().Trim());

            }
            // A blank branch_no leaves strSql2 empty, and then this matches only a branch whose
            // trimmed id is empty.
            if (branchs.Any(b => b.id.Trim() == strSql2))
            {
                    strSql += "SUM(qty_" + strSql2 + ") AS qty_" + strSql2 + ",SUM(amt_" + strSql2 + ") AS amt_" + strSql2 + ",";
                    
            }
            else
            {
                foreach (var p in branchs)
                {
                    strSql += "SUM(qty_" + p.id.Trim() + ") AS qty_" + p.id.Trim() + ",SUM(amt_" + p.id.Trim() + ") AS amt_" + p.id.Trim() + ",";  
                }
            }
            // With only BR0001 selected, the result is "SUM(total_qty) AS total_qty,SUM(total_amt)
            // AS total_amt,SUM(qty_BR0001) AS qty_BR0001,SUM(amt_BR0001) AS amt_BR0001".
            strSql = strSql.TrimEnd(',');
            return strSql;
        }

        /// <summary>
        /// 只保留可用于列名的字符
        /// </summary>
        private static string SafeColumnName(string value)
        {
            // Null and empty strings are returned unchanged.
            if (string.IsNullOrEmpty(value))
                return value;

            // char.IsLetterOrDigit also accepts non-Latin letters and digits, so those are kept.
            // Spaces, brackets and punctuation are dropped, so "BR-01 " gives "BR01".
            return new string(value.Where(ch => char.IsLetterOrDigit(ch) || ch == '_').ToArray());
        }
    }
}
