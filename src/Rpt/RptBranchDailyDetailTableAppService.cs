/*
 * Builds the SQL for a daily reconciliation report by branch: sales are summed per day, cashier,
 * cash-account period, branch and top-level goods category, then pivoted into one amount column
 * per category. GetSqlString and GetGridColumnsDynamic both call QueryItemCls over the same
 * whole-day range. That way the pivot columns and the grid columns come from one category list and
 * share the "amt_" + category code naming. GetParams supplies the @beginDate, @endDate, @branch_no
 * and @oper_id values the SQL refers to. GetDynamicSumSqlString returns a column-sum list over the
 * same amt_ aliases.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 机构日对账明细报表AppService
    /// </summary>
    public partial class RptBranchDailyDetailTableAppService : BaseReportAppService<BaseReportDTO>
    {
        /// <summary>
        /// 获取Sql语句(必须指定列别名 如：a.goods_qty AS goodsQty)
        /// </summary>
        /// <param name="conditions">参数</param>
        /// <returns>返回SqlString</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Both keys are read without a presence check, so the caller must supply beginDate and
            // endDate here, unlike GetParams, which falls back to defaults.
            DateTime beginDate = conditions["beginDate"].ToObject<DateTime>();
            DateTime tmpEndDate = conditions["endDate"].ToObject<DateTime>();
            // Stretches a date-only end value to 23:59:59 of that day, so the category lookup
            // covers the whole last day.
            tmpEndDate = tmpEndDate.AddHours(23).AddMinutes(59);
            DateTime endDate = tmpEndDate.AddSeconds(59);
            //商品类别
            List<t_bd_item_cls> itemCls = QueryItemCls(beginDate, endDate);

            // {0} receives the outer amount columns, {1} the pivot column list and {2} the extra
            // AND filters. In the inner query, rows with sell_way 'B' negate the quantity, so they
            // subtract from sale_money. Items join their category through the first two characters
            // of item_clsno, and a sale belongs to a cash-account row when it is made by the same
            // cashier between start_time and oper_date.
            string mainSql = @"
SELECT  oper_id, start_time,end_time,oper_date1,oper_date,branch_no,branch_name   {0}  FROM 
(select CONVERT(varchar(10),a.oper_date,121) oper_date1,a.oper_id,e.oper_date,e.start_time,e.end_time,a.branch_no,dbo.fn_get_branch_name(a.branch_no) 
  as branch_name,d.item_clsno,d.item_clsname , sum(a.sale_price*CASE  a.sell_way WHEN 'B' THEN  -a.sale_qnty ELSE a.sale_qnty end) as sale_money   
  from  t_rm_saleflow a inner join t_rm_pos_account e on e.cashier_id=a.oper_id
and  a.oper_date>=e.start_time  and a.oper_date<=e.oper_date
inner join t_bd_item_info b on a.item_no=b.item_no  
inner join t_bd_item_cls d on substring(b.item_clsno,1,2)=d.item_clsno
where 1=1   and a.oper_date between @beginDate and  @endDate  
    {2} 
group by CONVERT(varchar(10),a.oper_date,121),a.oper_id,e.oper_date, e.start_time,e.end_time,d.item_clsno,d.item_clsname,
a.branch_no,dbo.fn_get_branch_name(a.branch_no)) a ";

            // The PIVOT, and with it {1}, is added only when categories exist; otherwise
            // string.Format never meets a {1} placeholder.
            if (itemCls != null && itemCls.Count > 0)
            {
                mainSql += "  PIVOT (SUM(sale_money) FOR item_clsno IN ({1}))  a     ";
            }

            // After the PIVOT, rows are still split by item_clsname, each holding a value only in
            // its own category column. This outer GROUP BY, together with the SUM in {0}, merges
            // them into one row per day, cashier and account period.
            mainSql += " GROUP BY oper_date1,oper_date,branch_no,branch_name,oper_id, start_time,end_time   ";

            var whereSql = new StringBuilder();

            //截取列名
            string strWhere1 = string.Empty;
            // Pivot IN-list, for example "[01],[02]" for categories 01 and 02.
            string strWhere2 = string.Empty;
            string itemClsClauseA = string.Empty;
            //如果是pivot动态转行或列
            //如果查询时类别不为空，则只要一种类别的数据
            if (itemCls != null && itemCls.Count > 0)
            {
                // With a category filter, only that code is pivoted and summed. For t = "01", {0}
                // becomes " ,ISNULL(SUM([01]),0) AS [amt_01] " and {1} becomes "[01]".
                if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                {
                    var t = conditions["item_clsno"].ToObject<string>().Trim();
                    strWhere1 = strWhere1 + " ,ISNULL(SUM(" + QuoteName(t) + "),0) AS " + QuoteName("amt_" + t) + " ";
                    strWhere2 = strWhere2 + QuoteName(t) + ",";

                }
                else //多类别
                {
                    // Without a filter, each category from QueryItemCls gets a column. For 01 and
                    // 02, {0} becomes " ,ISNULL(SUM([01]),0) AS amt_01  ,ISNULL(SUM([02]),0) AS
                    // amt_02 ". ISNULL turns a category with no sales into 0.
                    itemCls.ForEach(r =>
                    {
                        strWhere1 = strWhere1 + " ,ISNULL(SUM([" + r.item_clsno.Trim() + "]),0) AS amt_" + r.item_clsno.Trim() + " ";
                        strWhere2 = strWhere2 + "[" + r.item_clsno.Trim() + "],";

                    });
                }

               // Drops the trailing comma left by the loop so the IN-list is valid.
               strWhere2 = strWhere2.TrimEnd(',').ToString();
                
            }
           

            // These filters are added under the same conditions GetParams uses to add @oper_id and
            // @branch_no, so each referenced parameter exists.
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND  a.oper_id=@oper_id   ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The branch match is a prefix match, because GetParams appends '%' to the branch
                // code.
                whereSql.Append(" AND a.branch_no LIKE @branch_no  ");
            }
            // Any filters are inserted at {2}, right after the date range in the inner WHERE.
            string sqlString = string.Format(mainSql, strWhere1, strWhere2, whereSql);
            return sqlString;
        }

        /// <summary>
        /// 将名称转为带方括号的Sql标识符
        /// </summary>
        /// <param name="name">名称</param>
        /// <returns>Sql标识符</returns>
        private static string QuoteName(string name)
        {
            // Wraps a name in square brackets and doubles any closing bracket, so "a]b" becomes
            // "[a]]b]"; null gives "[]".
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// 获取总数量与总金额的sqlString
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Returns null, so no fixed totals query is supplied.
            return null;
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Sorts by the branch_no column produced by the outer select.
            return "branch_no";
        }

        /// <summary>
        /// 如果Sql中包含参数 重写这个方法 对应界面的查询条件
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns>返回sql所需参数</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Builds the parameter values for the SQL from GetSqlString; the date bounds are
            // always added, the rest only when their condition is non-blank.
            List<SqlParameter> para = new List<SqlParameter>();

            //账单起始时间
            DateTime beginDate = new DateTime(1900, 01, 01, 00, 00, 00);
            // A missing or blank beginDate falls back to 1900-01-01, leaving the lower bound
            // effectively open.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tmpBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tmpBeginDate != null)
                    beginDate = (DateTime)tmpBeginDate;
            }
            para.Add(new SqlParameter("@beginDate", beginDate));

            //账单结束时间
            DateTime endDate = new DateTime(9999, 01, 01, 00, 00, 00);
            // A missing or blank endDate falls back to 9999-01-01.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tmpEndDate = conditions["endDate"].ToObject<DateTime?>();
                if (tmpEndDate != null)
                {
                    // If the end date is today or later and a time is given, that time is used as
                    // the cutoff instead of the end of the day.
                    if (System.DateTime.Compare(Convert.ToDateTime(tmpEndDate), DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // A past end date is extended to 23:59:59 of that day, the same extension
                        // GetSqlString applies.
                        endDate = (DateTime)tmpEndDate;
                        endDate = endDate.AddHours(23).AddMinutes(59);
                        endDate = endDate.AddSeconds(59);
                    }
                }
            }
            para.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' turns the LIKE in GetSqlString into a "starts with" match on
                // branch code.
                para.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                // Cashier id is matched exactly, without wildcards.
                para.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim()));
            }
            return para;
        }

        /// <summary>
        /// 送货供应商是否存在
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <param name="supcust_flag"></param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Opens its own repository and runs a parameterised lookup on supplier code and flag;
            // null arguments are sent as empty strings.
            EvmetorRepository repo = new EvmetorRepository();
            string sqlText = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> list = repo.Database.SqlQuery<t_bd_supcust_info>(sqlText,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList<t_bd_supcust_info>();
            // Returns true as soon as at least one matching row exists.
            if (list.Count == 0)
            {
                return false;
            }
            else return true;
        }

        /// <summary>
        /// 重写该方法可以动态返回列，也可以返回空串
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        public List<GridColumnDTO> GetGridColumnsDynamic(Dictionary<string, object> dic)
        {
            // Returns null for a null or empty dictionary, so callers get no column list at all in
            // that case.
            if (dic == null || dic.Count <= 0) return null;
            #region 
            string loginBranchNo = (dic.ContainsKey("loginBranchNo") && dic["loginBranchNo"] != null) ? dic["loginBranchNo"].ToString() : null;
            string loginTradeType = (dic.ContainsKey("loginTradeType") && dic["loginTradeType"] != null) ? dic["loginTradeType"].ToString() : null;
            bool isAreaLogin = dic.ContainsKey("isArea") && dic["isArea"] != null && SIConverter.TryBool(dic["isArea"].ToString());
            string currentAreaNo = (dic.ContainsKey("areaNo") && dic["areaNo"] != null) ? dic["areaNo"].ToString() : null;
            string currentOperId = (dic.ContainsKey("currentOperId") && dic["currentOperId"] != null) ? dic["currentOperId"].ToString() : null;
            // beginDate and endDate must be present and convertible from their string form, or
            // Convert.ToDateTime throws.
            DateTime beginDate = Convert.ToDateTime(dic["beginDate"].ToString());
            DateTime tmpEndDate =Convert.ToDateTime(dic["endDate"].ToString());
            // Uses the same whole-day extension as GetSqlString, so QueryItemCls returns the same
            // categories and the columns line up with the pivoted SQL.
            tmpEndDate = tmpEndDate.AddHours(23).AddMinutes(59);
            DateTime endDate = tmpEndDate.AddSeconds(59);
            //商品类别
            List<t_bd_item_cls> itemCls = QueryItemCls(beginDate, endDate);
            #endregion
            List<GridColumnDTO> cols = new List<GridColumnDTO>();
            #region 固定列
            // The fixed columns' field names match the aliases selected by the outer query in
            // GetSqlString.
            cols.Add(new GridColumnDTO() { flag = "RptBranchDailyDetailTable", field = "oper_date1", title = "日期", align = "center", halign = "center", orderIndex = 0, formatter = "", editor = "", sortable = true, hidden = false, checkbox = false, styler = "", isPrint = "1", width = 110, });
            cols.Add(new GridColumnDTO() { flag = "RptBranchDailyDetailTable", field = "branch_no", title = "分店编码", align = "left", halign = "center", orderIndex = 1, formatter = "", editor = "", sortable = true, hidden = false, checkbox = false, styler = "", isPrint = "1", width = 100, });
            cols.Add(new GridColumnDTO() { flag = "RptBranchDailyDetailTable", field = "branch_name", title = "分店名称", align = "left", halign = "center", orderIndex = 2, formatter = "", editor = "", sortable = true, hidden = false, checkbox = false, styler = "", isPrint = "1", width = 100, });
            cols.Add(new GridColumnDTO() { flag = "RptBranchDailyDetailTable", field = "oper_id", title = "收银员", align = "left", halign = "center", orderIndex = 2, formatter = "", editor = "", sortable = true, hidden = false, checkbox = false, styler = "", isPrint = "1", width = 100, });
            cols.Add(new GridColumnDTO() { flag = "RptBranchDailyDetailTable", field = "oper_date", title = "对账时间", align = "left", halign = "center", orderIndex = 2, formatter = "datetime", editor = "", sortable = true, hidden = false, checkbox = false, styler = "", isPrint = "1", width = 135, });
            cols.Add(new GridColumnDTO() { flag = "RptBranchDailyDetailTable", field = "start_time", title = "首笔时间", align = "left", halign = "center", orderIndex = 2, formatter = "datetime", editor = "", sortable = true, hidden = false, checkbox = false, styler = "", isPrint = "1", width = 135, });
            cols.Add(new GridColumnDTO() { flag = "RptBranchDailyDetailTable", field = "end_time", title = "末笔时间", align = "left", halign = "center", orderIndex = 2, formatter = "datetime", editor = "", sortable = true, hidden = false, checkbox = false, styler = "", isPrint = "1", width = 135, });
            // One amount column is added per category, with field "amt_" plus the trimmed code,
            // matching the SQL alias. Its title is the category name followed by "金额".
            if (itemCls != null && itemCls.Count > 0)
                itemCls.ForEach(p => cols.Add(new GridColumnDTO() { flag = "RptBranchDailyDetailTable", field = "amt_" + p.item_clsno.Trim(), title = p.item_clsname + "金额", align = "left", halign = "center", orderIndex = 3, editor = "", sortable = true, hidden = false, checkbox = false, styler = "", isPrint = "1", width = 100, formatter = "amount" }));
            #endregion
            return cols;
        }

        /// <summary>
        /// 动态查询总数量，总金额
        /// </summary>
        /// <param name="conditions">条件</param>
        /// <param name="whereCondition">查询权限条件</param>
        /// <returns>返回SqlString</returns>
        protected override string GetDynamicSumSqlString(Dictionary<string, JToken> conditions,Dictionary<string, object> whereCondition)
        {
            // Permission values start empty and are overwritten only for keys that are present and
            // non-null.
            string currentOperId = string.Empty;
            string loginBranchNo = string.Empty;
            string loginTradeType = string.Empty;
            bool isAreaLogin = false;
            string currentAreaNo = string.Empty;
            if (whereCondition != null && whereCondition.Count > 0)
            {
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null) loginBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null) loginTradeType = whereCondition["loginTradeType"].ToString();
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null) isAreaLogin = SIConverter.TryBool(whereCondition["isArea"]);
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null) currentAreaNo = whereCondition["areaNo"].ToString();
                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null) currentOperId = whereCondition["currentOperId"].ToString();
            }

            // Uses the same whole-day range as GetSqlString, so the summed aliases match the
            // pivoted columns.
            DateTime beginDate = conditions["beginDate"].ToObject<DateTime>();
            DateTime tmpEndDate = conditions["endDate"].ToObject<DateTime>();
            tmpEndDate = tmpEndDate.AddHours(23).AddMinutes(59);
            DateTime endDate = tmpEndDate.AddSeconds(59);
            //商品类别
            List<t_bd_item_cls> itemCls = QueryItemCls(beginDate, endDate);
            // With no categories there are no amt_ columns to sum, so an empty string is returned.
            if (itemCls == null || itemCls.Count <= 0) return string.Empty;
            string itemClsClauseA = " ";
            string branchNoClause = string.Empty;
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                branchNoClause = conditions["branch_no"].ToObject<string>().Trim();
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // With a category filter, only its column is summed, for example " SUM([amt_01])
                // AS [amt_01],".
                itemClsClauseA += " SUM(" + QuoteName("amt_" + conditions["item_clsno"].ToObject<string>().Trim()) + ") AS " + QuoteName("amt_" + conditions["item_clsno"].ToObject<string>().Trim()) + ",";
            }
            else
            {
                foreach (t_bd_item_cls p in itemCls)
                {
                    // Otherwise each category contributes a term, giving " SUM(amt_01) AS amt_01,
                    // SUM(amt_02) AS amt_02," before trimming.
                    itemClsClauseA += " SUM(amt_" + p.item_clsno.Trim() + ") AS amt_" + p.item_clsno.Trim() + ",";
                }
            }
            // Removes the final comma so the result is a plain comma-separated select list.
            itemClsClauseA = itemClsClauseA.TrimEnd(',');
            return itemClsClauseA;
        }
    }
}
