/*
 * Builds a sales report with one row per day and branch and one amount column for each top-level
 * item category. GetSqlString, GetGridColumnsDynamic and GetDynamicSumSqlString each call
 * QueryItemCls with the same window, from the begin date to the end date at 23:59:59. Each builds
 * its column names from the returned item_clsno values. The amt_<code> aliases in the pivot query,
 * the grid fields and the SUM expressions match only while all three use the same category list
 * and the same trimming. GetParams supplies the @beginDate, @endDate, @branch_no and @oper_id
 * values that the SQL text refers to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain;
using System.Data.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Rpt
{
     #region 报表列设置：保存、显示、外聚


    /// <summary>
    /// 类型:   类
    /// 用途:   供门店当日汇总查询（品类）使用
    /// 创建时间:2018/1/18 10:17:00 
    /// </summary>
    public partial class RptBranchDailySummaryTableAppService : BaseReportAppService<BaseReportDTO>
    {

        /// <summary>
        ///  供门店当日汇总查询（品类）使用
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The end date is moved to 23:59 and then 23:59:59, so an end date of 2018-01-18 gives
            // a category lookup window ending at 2018-01-18 23:59:59. The sale rows themselves are
            // filtered by the @endDate value that GetParams computes.
            DateTime begindate = conditions["beginDate"].ToObject<DateTime>();
            DateTime enddate = conditions["endDate"].ToObject<DateTime>().AddHours(23).AddMinutes(59);
            DateTime beginTimeLong = enddate.AddSeconds(59);

            var itemClsList = QueryItemCls(begindate, beginTimeLong);

            // Placeholder {0} takes the per-category select list, {1} the PIVOT column list and
            // {2} the extra WHERE conditions. The inner query joins each sale line to the category
            // named by the first two characters of the item's category code. It signs the amount
            // by sell_way: a line with price 5 and quantity 2 adds 10, or -10 when sell_way is
            // 'B'.
            string sql = @"SELECT  oper_date,branch_no,branch_name  {0}  FROM 
    (select CONVERT(varchar(10),a.oper_date,121) oper_date,a.branch_no,dbo.fn_get_branch_name(a.branch_no) as branch_name,
   d.item_clsno,d.item_clsname ,  sum(a.sale_price*CASE  a.sell_way WHEN 'B' THEN  -a.sale_qnty ELSE a.sale_qnty end) as sale_money
     from
      t_rm_saleflow a inner join t_bd_item_info b on a.item_no=b.item_no    
 LEFT  JOIN t_rm_saleflow c ON a.flow_no=c.flow_no AND c.flow_id=1 and  a.branch_no=c.branch_no
      inner join t_bd_item_cls d on substring(b.item_clsno,1,2)=d.item_clsno
        where  1=1   and a.oper_date between @beginDate and  @endDate    {2} 
       group by CONVERT(varchar(10),a.oper_date,121),a.branch_no,d.item_clsno,d.item_clsname,dbo.fn_get_branch_name(a.branch_no)
       ) AS a    ";
            // With no categories the PIVOT clause is left out, and {0} and {1} stay empty.
            if (itemClsList != null && itemClsList.Count > 0)
            {
                sql += "   PIVOT (SUM(sale_money) FOR item_clsno IN ({1}))  a   ";
            }

            // The outer GROUP BY folds the pivoted rows, one per day, branch and category in the
            // inner result, into a single row per day and branch. ISNULL turns a category with no
            // sales that day into 0.
            sql += "    GROUP BY oper_date,branch_no,branch_name ";

            StringBuilder strWhere = new StringBuilder();
            string strWhere1 = string.Empty;
            string strWhere2 = string.Empty;
            string strWhere3 = string.Empty;
            if (itemClsList != null && itemClsList.Count > 0)
            {
                if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                {
                    // Only word characters of the requested category code are kept before it is
                    // pasted into the SQL text, so "01-A" becomes "01A". Only that one category is
                    // then pivoted and summed.
                    strWhere3 = Regex.Replace(conditions["item_clsno"].ToObject<string>().Trim(), @"[^\w]", "");
                    strWhere1 += " ,ISNULL(SUM([" + strWhere3 + "]),0) AS amt_" + strWhere3 + " ";
                    strWhere2 += "[" + strWhere3 + "],";
                }
                else
                {
                    // Each trimmed category code adds one select item and one pivot column. For
                    // example, codes "01" and "02" give " ,ISNULL(SUM([01]),0) AS amt_01 ..." and
                    // "[01],[02],", whose trailing comma is removed below.
                    itemClsList.ForEach(r => {
                        strWhere1 += " ,ISNULL(SUM([" + r.item_clsno.Trim() + "]),0) AS amt_" + r.item_clsno.Trim() + " ";
                        strWhere2 += "[" + r.item_clsno.Trim() + "],";
                    });
                }                                              
                strWhere2 = strWhere2.TrimEnd(',').ToString();
            }          
            // A filter is added only for a non-empty value, and it refers to a parameter that
            // GetParams adds under the same condition.
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND  a.oper_id=@oper_id   ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The % that GetParams appends to the value makes this a prefix match on the
                // branch code.
                strWhere.Append(" AND a.branch_no LIKE @branch_no  ");
            }          

            // The three built fragments fill {0}, {1} and {2} in that order.
            string ssql = string.Format(sql, strWhere1, strWhere2, strWhere.ToString());
            return ssql;
        }

        protected override string GetSumSqlString()
        {
            return null;
        }

        /// <summary>
        /// 默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Rows are sorted by branch code when no other sort is given.
            return "branch_no";
        }

        /// <summary>
        /// 除不定列外其它列的参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();

            // These defaults are used when a date is missing, empty or null, so both date
            // parameters are always added.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                if (beginTime != null)
                    beginDate = beginTime.Value;
            }
            parameterList.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                if (endTime != null)
                {
                    // 查询结束日期为当前时，查询结束时间取传入的时间，使查询流水与机器上流水一样
                    var tempEndDate = endTime.Value;
                    var nowDate = DateTime.Now;
                    // When the end date is today or later and a time is supplied, that time
                    // becomes the upper bound. Otherwise the end date is extended to 23:59:59, so
                    // 2018-01-18 becomes 2018-01-18 23:59:59.
                    if (DateTime.Compare(tempEndDate, nowDate.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parameterList.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A branch code of 001 is sent as 001%, to match the LIKE filter in GetSqlString.
                parameterList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameterList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameterList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim()));
            }
            return parameterList;
        }

        /// <summary>
        /// 检查供应商编码
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <param name="supcust_flag"></param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Returns true when at least one supplier row matches both the code and the flag. A
            // null input is sent as an empty string.
            var repository = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            var supcustList = repository.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();

            if (supcustList.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 动态获取列（由前台返回特殊参数进行查询）
        /// </summary>
        /// <returns></returns>
        public List<GridColumnDTO> GetGridColumnsDynamic(Dictionary<string, object> dic)
        {
            // Returns null when no dictionary or an empty one is passed.
            if (dic == null || dic.Count <= 0)
                return null;

            // The login values are read with null checks, so a missing key leaves them null or
            // false.
            string currentBranchNo = dic.ContainsKey("loginBranchNo") && dic["loginBranchNo"] != null ? dic["loginBranchNo"].ToString() : null;
            string currentBranchTradeType = dic.ContainsKey("loginTradeType") && dic["loginTradeType"] != null ? dic["loginTradeType"].ToString() : null;
            bool isAreaLogin = dic.ContainsKey("isArea") && dic["isArea"] != null && SIConverter.TryBool(dic["isArea"].ToString());
            string currentAreaNo = dic.ContainsKey("areaNo") && dic["areaNo"] != null ? dic["areaNo"].ToString() : null;
            string currentOperId = dic.ContainsKey("currentOperId") && dic["currentOperId"] != null ? dic["currentOperId"].ToString() : null;

            // beginDate and endDate must be present, since a missing key throws. The window
            // matches the one in GetSqlString, so the grid and the query see the same categories.
            DateTime begindate = Convert.ToDateTime(dic["beginDate"].ToString());
            DateTime enddate = Convert.ToDateTime(dic["endDate"].ToString()).AddHours(23).AddMinutes(59);
            DateTime beginTimeLong = enddate.AddSeconds(59);
            var itemClsList = QueryItemCls(begindate, beginTimeLong);
            List<GridColumnDTO> cols = new List<GridColumnDTO>();
            // The three fixed columns, date, branch code and branch name, use orderIndex 0 to 2
            // and match the plain columns selected by the query.
            cols.Add(new GridColumnDTO()
            {
                flag = "RptBranchDailySummaryTable",
                field = "oper_date",
                title = "日期",
                width = 110,
                align = "center",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                styler = "",
                orderIndex = 0
            });
            cols.Add(new GridColumnDTO()
            {
                flag = "RptBranchDailySummaryTable",
                field = "branch_no",
                title = "分店编码",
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
                flag = "RptBranchDailySummaryTable",
                field = "branch_name",
                title = "分店名称",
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

            // With no categories only the three fixed columns are returned.
            if (itemClsList != null && itemClsList.Count > 0)
            {
                itemClsList.ForEach(p => {
                    // The field amt_<trimmed code> matches the alias produced in GetSqlString.
                    // Every category column shares orderIndex 3, uses the amount formatter and is
                    // titled with the category name plus "金额".
                    cols.Add(new GridColumnDTO()
                    {
                        flag = "RptBranchDailySummaryTable",
                        field = "amt_" + p.item_clsno.Trim(),
                        title = p.item_clsname + "金额",
                        width = 100,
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
            }
            return cols;
        }

        protected override string GetDynamicSumSqlString(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            string currentOperId = string.Empty;
            string currentBranchNo = string.Empty;
            string currentBranchTradeType = string.Empty;
            bool isAreaLogin = false;
            string currentAreaNo = string.Empty;
            // Each login value is copied only when its key exists with a non-null value, otherwise
            // it keeps the empty or false default set above.
            if (whereCondition != null && whereCondition.Count > 0)
            {
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null)
                    currentBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null)
                    currentBranchTradeType = whereCondition["loginTradeType"].ToString();
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null)
                    isAreaLogin = SIConverter.TryBool(whereCondition["isArea"]);
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null)
                    currentAreaNo = whereCondition["areaNo"].ToString();
                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null)
                    currentOperId = whereCondition["currentOperId"].ToString();
            }


            // The same window as in GetSqlString and GetGridColumnsDynamic, so the summed aliases
            // exist in the query.
            DateTime begindate = conditions["beginDate"].ToObject<DateTime>();
            DateTime enddate = conditions["endDate"].ToObject<DateTime>().AddHours(23).AddMinutes(59);
            DateTime beginTimeLong = enddate.AddSeconds(59);
            var itemClsList = QueryItemCls(begindate, beginTimeLong);

            // With no categories the query has no amt_ columns, so an empty string is returned.
            if (itemClsList == null || itemClsList.Count <= 0)
                return string.Empty;

            string sql = " ";

            string branchNo = string.Empty;
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                branchNo = conditions["branch_no"].ToObject<string>().Trim();
            }
            
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The same word-character filter as in GetSqlString is used, so this alias matches
                // the single pivoted column.
                string itemClsNo = Regex.Replace(conditions["item_clsno"].ToObject<string>().Trim(), @"[^\w]", "");
                sql += " SUM(amt_" + itemClsNo + ") AS amt_" + itemClsNo + ",";
            }
            else {
                // One SUM per category, e.g. codes 01 and 02 give " SUM(amt_01) AS amt_01,
                // SUM(amt_02) AS amt_02," before the trailing comma is removed.
                foreach( var itemCls in itemClsList)
                {
                    sql += " SUM(amt_" + itemCls.item_clsno.Trim() + ") AS amt_" + itemCls.item_clsno.Trim() + ",";
                }
               
            }                      
            

            // The result keeps its leading space and has no trailing comma.
            sql = sql.TrimEnd(',');           
            return sql;
        }
    }
    #endregion

}
