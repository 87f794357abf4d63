/*
 * Builds and runs a sales report that totals daily stock-movement rows per branch and item over a
 * date range, then rolls them up by the first two characters of the item class number.
 * GetSqlString and GetSqlStringSum fill the same SQL template shape with permission and condition
 * clauses, and GetParams supplies the matching named parameters, so every clause added in one must
 * get its parameter in the other under the same test. Query stores the sort column and direction
 * in fields before it builds the paged SQL. CreateReportSum runs the totals query through
 * QuerySum, and the export hooks add each class's share of sales and a percent format.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Overrides the base report hooks (SQL, parameters, sort, totals and export handling) for rows
    /// of type RptSaleSummaryBigClassDTO.
    /// </summary>
    public class RptSaleSummaryBigClassAppService : BaseReportAppService<RptSaleSummaryBigClassDTO>
    {
        /// <summary>
        /// Sort column for the ROW_NUMBER ordering; only Query sets it and GetSqlString reads it,
        /// so Query must assign it before building the SQL. Null or a value failing
        /// IsSafeSortColumn falls back to item_clsno.
        /// </summary>
        private string sort;
        /// <summary>
        /// Sort direction paired with sort: true gives ASC, false gives DESC, and false is its
        /// value until Query sets it.
        /// </summary>
        private bool asc;

        protected override bool ReportUseHisdb { get { return true; } }  //修改成其它代码的时候 也要注意

        /// <summary>
        /// Fills the paged template: {0} takes item class and brand clauses on B, {1} branch
        /// clauses on C, {2} sale clauses on A inside the det CTE, {3} the sort column and {4} the
        /// direction. det sums each branch, item and tax-rate combination over the dates, keeping
        /// only daily rows with some nonzero quantity, amount or kb_amt2, so a changed tax rate
        /// splits an item into two det rows. The outer query groups by class prefix and numbers
        /// rows as rn for paging. Since string.Format is used, the template may hold no other
        /// braces.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region SQL语句

            //拉查询模板

            #region 按品类查询销售统计数据

            string sql =
                      @" ;WITH det AS(
		
SELECT         A.branch_no,A.item_no,A.sale_tax,A.purchase_tax,
                              isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)   as avg_cost_amt,
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) as avg_profit_amt,
                             CASE ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0) WHEN 0 THEN 0  ELSE 
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) /ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0)  END AS avg_rate,                             
                        
                             isnull(sum(isnull(A.kb_amt2,0)),0) as kb_sale_amt
                        FROM t_da_jxc_daysum A with(nolock)  
                         WHERE (A.oper_date between @beginDate and @endDate )  
                             {2}
                              and (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0 or isnull(A.kb_amt2,0) <> 0 )
                              GROUP BY A.branch_no,item_no,sale_tax,A.purchase_tax 
)  

SELECT * FROM (
SELECT ROW_NUMBER() OVER(ORDER BY {3} {4}) AS rn,* FROM (
SELECT 

 left(B.item_clsno,2) as item_clsno,dbo.fn_get_cls_name(left(B.item_clsno,2)) as item_clsname,
                             SUM(so_qty)so_qty,
                            SUM(so_amt)   so_amt,
                            SUM(avg_cost_amt)   avg_cost_amt,
                            SUM(avg_profit_amt)  avg_profit_amt,
                          CASE ISNULL(SUM(det.so_amt), 0) WHEN 0 THEN 0  ELSE 
                             isnull(sum(det.avg_profit_amt),0) /ISNULL(SUM(det.so_amt), 0)  END AS avg_rate,
                             
                         SUM(so_amt/(1+isnull(det.sale_tax,b.sale_tax))) as not_tax_amt,  --不含税销售金额
                          SUM(   det.avg_cost_amt/(1+isnull(det.purchase_tax,b.purchase_tax))) as not_tax_cost_amt,   --不含税成本金额


                             SUM( kb_sale_amt)kb_sale_amt
                        FROM  det  with(nolock)  
	                         left join t_bd_item_info  B with(nolock) on  det.item_no = B.item_no 
                             left join t_bd_branch_info C with(nolock) on left(det.branch_no,4) = C.branch_no 
                             left join t_bd_item_cls  D with(nolock) on   B.item_clsno = D.item_clsno                       
                             where 1=1 {0}{1}
                        GROUP BY left(B.item_clsno,2)
) x)ret
";
            #endregion

            #endregion

            //拼接权限
            StringBuilder sbLimitClass = new StringBuilder();
            // Branch clauses land in the outer WHERE after 1=1, next to the joined branch table C,
            // so each piece starts with AND.
            StringBuilder sbLimitBranch = new StringBuilder();
            // Clauses here go into {2} inside the det CTE, where only the daily table A is in
            // scope, so they may refer only to A's columns.
            StringBuilder sbLimitSale = new StringBuilder();


            //1.是否有品类权限
            string classlimit = GrantByClass("B", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The permission clause from GrantByClass goes in first, and the user's own class and
            // brand filters follow it, each opening with AND.
            sbLimitClass.Append(classlimit);   //品类权限



            //2.是否有品牌权限
            string brandlimit = GrantByBrand("B", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The brand permission shares sbLimitClass because both class and brand refer to the
            // item table B.
            sbLimitClass.Append(brandlimit);   //品牌权限


            //品类权限
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Pairs with @item_clsno, which GetParams builds with a trailing %, so a value of
                // 01 matches every class number starting with 01.
                sbLimitClass.Append(" AND B.item_clsno like @item_clsno");
            }


            //品牌权限
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Pairs with @item_brand, a prefix match built in GetParams.
                sbLimitClass.Append(" AND B.item_brand like @item_brand ");
            }


            //分店权限
            string branchlimit = GrantByBranch("C", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // C is joined on the first four characters of det.branch_no, so branch permissions are
            // checked against that four-character head.
            sbLimitBranch.Append(branchlimit);


            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Prefix match on the branch's class through @branch_area.
                sbLimitBranch.Append(" AND C.branch_clsno like @branch_area ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // C.branch_no is the four-character head of the sale's branch, so @branch_no (the
                // input plus %) is matched against that head.
                sbLimitBranch.Append(" AND C.branch_no like @branch_no");
            }



            ///销售供应商类别
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                // Filters daily rows before aggregation; @sup_no is either an exact code cut from
                // a bracketed value or a prefix with %, as GetParams decides.
                sbLimitSale.Append(" AND A.main_sup like @sup_no ");
            }

            //销售方式
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                // Prefix match through @sale_way on the daily row's item_sup_flag.
                sbLimitSale.Append(" AND A.item_sup_flag like @sale_way ");
            }

            //组织类型权限
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Keeps rows whose branch head is itself a branch of the chosen trade type; ISNULL
                // turns a missing branch join into an empty string for the comparison.
                sbLimitBranch.Append(" AND LEFT(ISNULL(C.branch_no,''),4 ) in (select branch_no from t_bd_branch_info where trade_type=@trade_type)");
            }



            // A sort name failing IsSafeSortColumn falls back to item_clsno: so_amt passes the
            // pattern, while "so_amt desc" or a dotted name fails it.
            string result = string.Format(sql, sbLimitClass, sbLimitBranch, sbLimitSale, IsSafeSortColumn(sort) ? sort : "item_clsno", asc ? "ASC" : "DESC");

            return result;
        }

        /// <summary>
        /// Accepts only a letter or underscore followed by letters, digits or underscores, so the
        /// value goes into ORDER BY as one bare identifier; null and empty return false.
        /// </summary>
        private static bool IsSafeSortColumn(string column)
        {
            return !string.IsNullOrEmpty(column) && Regex.IsMatch(column, "^[A-Za-z_][A-Za-z0-9_]*$");
        }

        /// <summary>
        /// Builds the totals query from the same det CTE and filters, but the outer SELECT returns
        /// COUNT(1) as total, which is the number of class groups, with the sums from
        /// GetSumSqlString in {3}. Tax-free amounts divide by one plus det's rate, or the item's
        /// rate when det has none: so_amt 113 at sale_tax 0.13 gives 100. The derived table is
        /// aliased det, so filters that QuerySum appends act on class-level columns.
        /// </summary>
        protected string GetSqlStringSum(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region SQL语句

            //拉查询模板

            #region 按品类查询销售统计数据

            string sql =
                      @" ;WITH det AS(
		
SELECT         A.branch_no,A.item_no,A.sale_tax,A.purchase_tax,
                              isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)   as avg_cost_amt,
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) as avg_profit_amt,
                             CASE ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0) WHEN 0 THEN 0  ELSE 
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) /ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0)  END AS avg_rate,
                             
                        
                             isnull(sum(isnull(A.kb_amt2,0)),0) as kb_sale_amt
                        FROM t_da_jxc_daysum A with(nolock)  
                         WHERE (A.oper_date between @beginDate and @endDate )  
                             {2}
                              and (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0 or isnull(A.kb_amt2,0) <> 0 )
                              GROUP BY A.branch_no,item_no,sale_tax,A.purchase_tax 
)  

SELECT  COUNT(1) AS total 
		,{3}	 from (
SELECT left(B.item_clsno,2) as item_clsno,dbo.fn_get_cls_name(left(B.item_clsno,2)) as item_clsname,
                             SUM(so_qty)so_qty,
                            SUM(so_amt)   so_amt,
                            SUM(avg_cost_amt)   avg_cost_amt,
                            SUM(avg_profit_amt)  avg_profit_amt,
                          CASE ISNULL(SUM(det.so_amt), 0) WHEN 0 THEN 0  ELSE 
                             isnull(sum(det.avg_profit_amt),0) /ISNULL(SUM(det.so_amt), 0)  END AS avg_rate,
                             
                         SUM(so_amt/(1+isnull(det.sale_tax,b.sale_tax))) as not_tax_amt,  --不含税销售金额
                          SUM(   det.avg_cost_amt/(1+isnull(det.purchase_tax,b.purchase_tax))) as not_tax_cost_amt,   --不含税成本金额


                             SUM( kb_sale_amt)kb_sale_amt
                        FROM  det  with(nolock)  
	                         left join t_bd_item_info  B with(nolock) on  det.item_no = B.item_no 
                             left join t_bd_branch_info C with(nolock) on left(det.branch_no,4) = C.branch_no   
                             left join t_bd_item_cls  D with(nolock) on   B.item_clsno = D.item_clsno                       
                             where 1=1 {0}{1}
                        GROUP BY left(B.item_clsno,2)
) det
";
            #endregion

            #endregion

            //拼接权限
            StringBuilder sbLimitClass = new StringBuilder();
            // Same split as in GetSqlString, with branch clauses on C for {1} and sale clauses on
            // A for {2}; the two methods must change together.
            StringBuilder sbLimitBranch = new StringBuilder();
            StringBuilder sbLimitSale = new StringBuilder();


            //1.是否有品类权限
            string classlimit = GrantByClass("B", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbLimitClass.Append(classlimit);   //品类权限

            //2.是否有品牌权限
            string brandlimit = GrantByBrand("B", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbLimitClass.Append(brandlimit);   //品牌权限
            //品类权限
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbLimitClass.Append(" AND B.item_clsno like @item_clsno");
            }


            //品牌权限
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbLimitClass.Append(" AND B.item_brand like @item_brand ");
            }


            //分店权限
            string branchlimit = GrantByBranch("C", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbLimitBranch.Append(branchlimit);


            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sbLimitBranch.Append(" AND C.branch_clsno like @branch_area ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbLimitBranch.Append(" AND C.branch_no like @branch_no");
            }

            ///销售供应商类别
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sbLimitSale.Append(" AND A.main_sup like @sup_no ");
            }

            //销售方式
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                sbLimitSale.Append(" AND A.item_sup_flag like @sale_way ");
            }

            //组织类型权限
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Needs @trade_type, which GetParams adds from the same divOrganizationType value.
                sbLimitBranch.Append(" AND LEFT(ISNULL(C.branch_no,''),4 ) in (select branch_no from t_bd_branch_info where trade_type=@trade_type)");
            }

            // Here {3} receives the sum list rather than a sort column, so sort and asc play no
            // part in the totals.
            string result = string.Format(sql, sbLimitClass, sbLimitBranch, sbLimitSale, this.GetSumSqlString());

            return result;
        }

        /// <summary>
        /// Sums the per-class columns. avg_rate is recomputed from summed profit and sales rather
        /// than by adding class rates, so 10 of 100 and 30 of 100 give 40/200 = 0.2. A zero sales
        /// total yields 0 instead of a division by zero.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,\r\n" +
            "(case SUM(so_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(so_amt) end) AS avg_rate,SUM(kb_sale_amt) AS kb_sale_amt,SUM(not_tax_amt) AS not_tax_amt,SUM(not_tax_cost_amt) AS not_tax_cost_amt";
        }

        protected override string GetDefaultSort()
        {
            // Matches the column that GetSqlString falls back to when sort fails IsSafeSortColumn.
            return "item_clsno";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            #region 取出查询参数，设置查询条件

            List<SqlParameter> sqlparams = new List<SqlParameter>();

            // Without a begin date the range opens at the year 1900.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var a = conditions["beginDate"].ToObject<DateTime?>();
                if (a.HasValue)
                    beginDate = a.Value;
            }
            sqlparams.Add(new SqlParameter("@beginDate", beginDate));

            // Without an end date the range runs to the year 9999.
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var a = conditions["endDate"].ToObject<DateTime?>();
                if (a.HasValue)
                {
                    // An end day of today or later, with a captured time, is capped at that moment
                    // rather than the end of the day; CreateReportSum passes DateTime.Now here.
                    if (DateTime.Compare(a.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        var b = a.Value;
                        // Otherwise the end day is extended to 23:59:59 so BETWEEN covers that
                        // whole day.
                        endDate = b.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
            }
            sqlparams.Add(new SqlParameter("@endDate", endDate));


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the LIKE a prefix match, so 01 matches 0101 and 0102.
                sqlparams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                var value = conditions["sup_no"].ToObject<string>().Trim();
                // "[" "]"都有的是  选择器选择的  只有"["的是 用户手动输入的 需要截取
                if (value.IndexOf('[') == 0 && value.Contains(']') && value.Contains('['))
                {
                    // A value such as [S01]Name becomes S01 with no %, so LIKE matches that code
                    // only and the text after ] is dropped. Any other input, including one with [
                    // not at the start, gets a trailing % instead.
                    value = value.Substring(1, value.IndexOf(']') - 1);
                    sqlparams.Add(new SqlParameter("@sup_no", value));
                }
                else
                {
                    sqlparams.Add(new SqlParameter("@sup_no", value + "%"));
                }
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Used with = rather than LIKE, so no % is added.
                sqlparams.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            return sqlparams;
            #endregion
        }

        /// <summary>
        /// Runs after the base export handling and fills sale_rate, which no SQL here selects, as
        /// each row's share of the so_amt total over the rows in lst. Sum skips nulls: rows of 30
        /// and 70 give 0.3 and 0.7, a zero total gives 0 for every row, and a row with a null
        /// so_amt gets null.
        /// </summary>
        protected override void HandleExportDatas(List<RptSaleSummaryBigClassDTO> lst)
        {
            base.HandleExportDatas(lst);

            //处理导出时需要特殊处理的数据
            var total = lst.Sum(c => c.so_amt);

            foreach (var rpt in lst)
            {
                rpt.sale_rate = total == 0 ? 0 : rpt.so_amt / total;
            }
        }

        protected override void HandleExcelColumnStyleDic(Dictionary<string, string> dic)
        {
            base.HandleExcelColumnStyleDic(dic);

            // Adds the key only when it is absent, since Dictionary.Add throws on a duplicate key;
            // the format 0.00% shows 0.3 as 30.00%.
            if (!dic.Keys.Contains("formatSaleRate"))
            {
                dic.Add("formatSaleRate", "0.00%");
            }
        }

        /// <summary>
        /// Returns the totals row and group count, and the stored-procedure flag hands everything
        /// to CreateReportSumProc. Otherwise the current time is stored in result.time before
        /// querying so GetParams can cap the end date with it. When no row comes back, the result
        /// carries only that time.
        /// </summary>
        public override ReportSumDTO<RptSaleSummaryBigClassDTO> CreateReportSum(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            ReportSumDTO<RptSaleSummaryBigClassDTO> result = new ReportSumDTO<RptSaleSummaryBigClassDTO>();

            if (conditions.ContainsKey("IsQueryByProc") && conditions["IsQueryByProc"].ToObject<bool>()) //存储过程单独处理
            {
                return CreateReportSumProc(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            }

            result.time = DateTime.Now;
            DataTable dt = QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, result.time);
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                // total is the COUNT(1) of class groups from GetSqlStringSum.
                result.total = row["total"].TryInt();
                this.SyncPropertyValue(result.row, row);


                // Set after SyncPropertyValue so the copy from the row cannot replace it.
                result.row.level = 0;
            }
            return result;
        }

        //查询合计行sql
        private DataTable QuerySum(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // Only this path uses GetSqlStringSum, so totals never depend on the sort fields.
            var sql = GetSqlStringSum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sum = GetSumSqlString();

            string filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            List<SqlParameter> parameters = GetParams(conditions, time);

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // The filter follows WHERE 1=1 after the derived table det, so it removes class rows
            // before COUNT and the sums. ARITHABORT is switched on for the batch and off again at
            // its end because the setting stays with the session.
            var querySql = string.Format("set ARITHABORT ON;  {0}  WHERE 1=1 {1} ;set ARITHABORT OFF  ", sql, !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");
            // Runs before the connection string is read from Repository.Database, in the same
            // order Query uses.
            base.UseHisDb(conditions, currentOperId);
            // A separate SqlConnection is built from the repository's connection string and opened
            // here, because BeginTransaction needs an open connection.
            SqlConnection con = new SqlConnection(Repository.Database.Connection.ConnectionString);
            if (con.State != ConnectionState.Open)
            {
                con.Open();
            }
            // Read-uncommitted matches the nolock hints in the SQL, and the using block disposes
            // the transaction on every path.
            using (SqlTransaction trans = con.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    SqlCommand sm = new SqlCommand(querySql, con, trans);

                    // Timeout is in seconds, and the parameters must be attached before Fill
                    // executes the command.
                    sm.CommandTimeout = 360;
                    sm.Parameters.AddRange(parameters.ToArray());

                    DataTable dataTable = new DataTable();
                    SqlDataAdapter sda = new SqlDataAdapter(sm);
                    // Fill executes the command; the table has exactly one row because the outer
                    // SELECT aggregates without GROUP BY.
                    sda.Fill(dataTable);
                    trans.Commit();
                    return dataTable;
                }
                catch (Exception e)
                {

                    // The exception is rethrown after the rollback, so callers still see the
                    // failure.
                    trans.Rollback();
                    throw e;

                }
            }
        }
        /// <summary>
        /// Pages the class rows, and the stored-procedure flag hands off to QueryProc.
        /// </summary>
        public override List<RptSaleSummaryBigClassDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // Stores sort and asc first, because GetSqlString reads these fields rather than
            // taking them as arguments.
            this.sort = sort;
            this.asc = asc;
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);


            if (conditions.ContainsKey("IsQueryByProc") && conditions["IsQueryByProc"].ToObject<bool>())
            {
                return QueryProc(beginPosition, endPosition, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            }

            List<SqlParameter> parameters = GetParams(conditions, time);
            string defaultSort = GetDefaultSort();

            #region 取出查询参数，设置查询条件

            string filter = string.Empty;
            // The grid filter goes into the outer WHERE over ret, so it can refer to any class-row
            // column, including rn.
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            #endregion

            #region 查询语句处理

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            int begin = beginPosition.HasValue && endPosition.HasValue ? beginPosition.Value : -1;
            int offset = beginPosition.HasValue && endPosition.HasValue ? endPosition.Value - beginPosition.Value + 1 : -1;
            string sortStr = defaultSort;
            if (!string.IsNullOrEmpty(sort)) sortStr = sort;

            // Paging tests rn against each bound separately: begin 21 and end 40 return rows 21 to
            // 40 of the sort order, and a missing bound leaves that side open.
            var querySql = string.Format("set ARITHABORT ON; {0}  WHERE 1=1 {1} {2} {3} ; set ARITHABORT OFF ",
                sql,
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : ""
                );

            #endregion
            // Must run before Repository.Database is used for the transaction and the query.
            base.UseHisDb(conditions, currentOperId);
            // Read-uncommitted transaction on the repository's own connection, committed after the
            // list is read and disposed in finally.
            var trans = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                // SqlQuery maps result columns to DTO properties by name, and ToList runs the
                // query inside the open transaction.
                var list = Repository.Database.SqlQuery<RptSaleSummaryBigClassDTO>(querySql, parameters.ToArray()).ToList();
                trans.Commit();
                return list;
            }
            catch (Exception e)
            {
                trans.Rollback();
                throw e;
            }
            finally
            {
                if (trans != null) trans.Dispose();
            }


        }
    }

    /// <summary>
    /// Result row for one class prefix; its property names match the SQL column aliases, which is
    /// how query results are mapped onto it.
    /// </summary>
    public class RptSaleSummaryBigClassDTO : BaseReportDTO, IKBDTO
    {
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }

        /// <summary>
        /// Net quantity: sales-order, POS and POS send quantities, minus POS returns, summed from
        /// the daily table.
        /// </summary>
        public decimal? so_qty { get; set; }
        /// <summary>
        /// Net amount: sales-order plus POS amounts minus POS return amounts; POS sends add to
        /// so_qty but have no amount term.
        /// </summary>
        public decimal? so_amt { get; set; }
        public decimal? avg_cost_amt { get; set; }
        /// <summary>
        /// Includes kb_amt2, which det adds to the daily avg_profit_amt.
        /// </summary>
        public decimal? avg_profit_amt { get; set; }
        /// <summary>
        /// Profit divided by sales for the class, or 0 when sales are 0.
        /// </summary>
        public decimal? avg_rate { get; set; }
        /// <summary>
        /// Not selected by any SQL here; only HandleExportDatas fills it.
        /// </summary>
        public decimal? sale_rate { get; set; }
        /// <summary>
        /// Sales amount divided by one plus the sale tax rate, computed row by row over det.
        /// </summary>
        public decimal? not_tax_amt { get; set; }
        public decimal? not_tax_cost_amt { get; set; }
        /// <summary>
        /// Sum of kb_amt2 from the daily table; the same amount is also counted in avg_profit_amt.
        /// </summary>
        public decimal? kb_sale_amt { get; set; }
    }
}
