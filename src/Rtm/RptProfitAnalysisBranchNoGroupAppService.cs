/*
 * Builds the SQL text, the summary-row expression and the parameter list for a profit report that
 * totals daily item sales for each store and sale way, with store area columns. GetSqlString picks
 * one of two query templates using the gross-profit setting read at construction. It then builds a
 * filter string from the request conditions and the three Grant calls and puts it into the
 * template's {0} slot. GetParams adds one SqlParameter for each placeholder GetSqlString writes,
 * using the same key checks, so the two must change together. GetSumSqlString totals the outer
 * query's columns.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 门店品牌利润分析（无大类组）
    /// </summary>
    public class RptProfitAnalysisBranchNoGroupAppService : BaseReportAppService<RptProfitAnalysisBranchDTO>
    {
        /// <summary>
        /// 是否显示毛利额系统参数（Y: 显示）
        /// </summary>
        private bool _isShow = _sysSettingService.ShowSysVarId("gross_profit_sale");

        /// <summary>
        /// Static, so it is initialized before any instance field initializer runs; that is why
        /// _isShow, declared above it, can already call it. The settings are read once per
        /// instance, so a changed setting only reaches report services created afterwards.
        /// </summary>
        private static ISysSettingService _sysSettingService = new SysSettingService();

        /// <summary>
        /// 是否显示库存
        /// </summary>
        private bool _isShowStockamt = _sysSettingService.GetSystemValByVarId("rptprofit_stockamt", "0", true) == "1";

        /// <summary>
        /// 是否需要使用历史数据库
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 获取sql字符串
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sql = "";

            // The gross-profit setting adds not_tax_inPrice, sale_tax and sale_tax_amt. It also
            // groups on b.sale_tax, so one store and sale way is split by item sale tax rate and
            // can yield several rows with the same sale way label.
            if (_isShow)
            {
                // Quantity is sold minus returned plus sent, and amount is sold minus returned.
                // With so_amt 100 and sale_tax 0.06, not_tax_inPrice is 94 and sale_tax_amt is 6.
                // Daily rows flagged 'C' with no or zero sup_ly_rate add 0 profit but still add
                // sales and cost. The not-tax amount divides by 1 plus the daily row's
                // purchase_tax when that is positive, otherwise by 1 plus the item's: 113 at 0.13
                // gives 100.0000.
                sql = @"
SELECT t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,not_tax_inPrice,sale_tax,sale_tax_amt,not_tax_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    --不含税额
					SUM
					(
						CASE WHEN ISNULL(a.purchase_tax,0)<=0 AND ISNULL(b.purchase_tax,0)<=0 THEN ROUND((a.pos_amt - a.pos_ret_amt)/2,4)
							 WHEN ISNULL(a.purchase_tax,0)<=0 THEN ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + b.purchase_tax),0),4)
							 ELSE ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + a.purchase_tax),0),4) END
					) AS not_tax_amt,
                    (SUM(a.pos_amt - a.pos_ret_amt)*(1-isnull(b.sale_tax,0))) AS not_tax_inPrice,
                    isnull(b.sale_tax,0) as sale_tax,
                    (SUM(a.pos_amt - a.pos_ret_amt)*isnull(b.sale_tax,0)) as sale_tax_amt,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                   --- SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt   
                    SUM(
						CASE WHEN ISNULL(a.sup_ly_rate,0)=0 AND a.item_sup_flag='C' THEN 0
							 ELSE (a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) END
					) AS avg_profit_amt
                
          FROM      t_da_jxc_daysum a with(nolock)
                    INNER JOIN t_bd_item_info b with(nolock) ON a.item_no = b.item_no AND ( a.pos_qty <> 0 OR a.pos_ret_qty <> 0 OR a.pos_send_qty <> 0 )
                    INNER JOIN t_bd_item_cls c with(nolock) ON b.item_clsno = c.item_clsno
                    INNER JOIN t_bd_item_brand d with(nolock) ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e with(nolock) ON a.branch_no = e.branch_no   
                    INNER JOIN t_bd_branch_area f with(nolock) on f.branch_clsno = e.branch_clsno                             
          {0}
          GROUP BY  
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,
                    b.item_sup_flag,
                    b.sale_tax                   
        ) t   ";
            }
            else
            {
                // This template has no tax split and no sale_tax grouping, and profit is sales
                // minus quantity times cost price for every row, with no exception for 'C' rows.
                // Both templates drop daily rows whose three quantities are all zero through the
                // item join condition, which holds even when no WHERE clause is added.
                sql = @"
SELECT t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_sup_flag as sale_way,not_tax_amt,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,
                    --不含税额
					SUM
					(
						CASE WHEN ISNULL(a.purchase_tax,0)<=0 AND ISNULL(b.purchase_tax,0)<=0 THEN ROUND((a.pos_amt - a.pos_ret_amt)/2,4)
							 WHEN ISNULL(a.purchase_tax,0)<=0 THEN ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + b.purchase_tax),0),4)
							 ELSE ROUND(ISNULL((a.pos_amt - a.pos_ret_amt)/(1 + a.purchase_tax),0),4) END
					) AS not_tax_amt,
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                    SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt                   
          FROM      t_da_jxc_daysum a with(nolock)
                    INNER JOIN t_bd_item_info b with(nolock) ON a.item_no = b.item_no AND ( a.pos_qty <> 0 OR a.pos_ret_qty <> 0 OR a.pos_send_qty <> 0 )
                    INNER JOIN t_bd_item_cls c with(nolock) ON b.item_clsno = c.item_clsno
                    INNER JOIN t_bd_item_brand d with(nolock) ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e with(nolock) ON a.branch_no = e.branch_no   
                    INNER JOIN t_bd_branch_area f with(nolock) on f.branch_clsno = e.branch_clsno                             
          {0}
          GROUP BY  
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,
                    b.item_sup_flag                   
        ) t   ";
            }


            // Collects the user filter fragments, each starting with AND so they can follow the
            // WHERE 1=1 added below.
            StringBuilder s = new StringBuilder();

            // A condition counts only when its key exists and its trimmed text is not empty;
            // GetParams repeats these exact tests so every placeholder gets a parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                s.Append(" AND a.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                s.Append(" AND a.oper_date <= @endDate");
            }
            // Store, store area, item and category filters use LIKE, and GetParams appends % to
            // make them prefix matches.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                s.Append(" AND e.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                s.Append(" AND ISNULL(f.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                s.Append(" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                s.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Setting value "1" makes the brand filter an exact match, and any other value,
                // default "0", a prefix match. GetParams reads the same setting to decide whether
                // to append %, so both reads must agree.
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level_6bit == "1")
                {
                    s.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    s.Append(" AND b.item_brand LIKE @item_brand");
                }

            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                s.Append(" AND b.main_supcust LIKE @supcust_no");
            }
            // Empty or "ALL" means every sale way. 'A' also matches items whose flag is NULL, just
            // as the select labels a NULL flag like 'A'.
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                s.Append(" AND ((b.item_sup_flag IS NULL AND 'A'=@sale_way) OR b.item_sup_flag = @sale_way)");
            }

            // Permission fragments are appended after the user filters and bound to the daily-row
            // alias a and the item alias b; their text is used as returned.
            var strBranch = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            s.Append(strBranch);

            var strClass = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            s.Append(strClass);

            var strBrand = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            s.Append(strBrand);

            // WHERE 1=1 lets every fragment begin with AND. With only a begin date the slot
            // becomes " WHERE 1=1  AND a.oper_date >= @beginDate"; with nothing collected it stays
            // empty and the query is unfiltered.
            string whereStr = s.Length > 0 ? string.Format(" WHERE 1=1 {0}", s.ToString()) : "";
            // string.Format fills the template's {0}. The templates hold no other braces, and a
            // literal brace added to them would make Format throw FormatException.
            var retSql = string.Format(sql, whereStr);
            return retSql;
        }

        /// <summary>
        /// 获取合计sql字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The profit rate is recomputed from the summed profit and sales, not summed from row
            // rates: rows with 10 on 100 and 30 on 100 give 40 / 200 = 0.2. The tax sums are added
            // only under the setting that puts those columns in the query, so this list must stay
            // in step with GetSqlString's columns.
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(not_tax_amt) AS not_tax_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
                     (CASE SUM(so_amt) WHEN 0 THEN 0 ELSE SUM(avg_profit_amt)/SUM(so_amt) END) AS profit_rate"
                + (_isShow ? ",SUM(not_tax_inPrice) AS not_tax_inPrice,SUM(sale_tax_amt) AS sale_tax_amt" : "");
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, System.DateTime? time)
        {
            // Mirrors GetSqlString's condition checks one for one, so each placeholder written
            // there gets exactly one parameter here.
            var parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % makes a prefix match: branch_no "01" becomes "01%" and matches
                // "0101".
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level_6bit == "1")
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcustNo = conditions["supcust_no"].ToObject<string>().Trim();
                // A code given as "[S001]Name" is cut to the text between the leading bracket and
                // the first closing bracket: IndexOf(']') is 5, so Substring(1, 4) yields "S001".
                // It is then passed without %, so LIKE matches it exactly.
                if (supcustNo.IndexOf('[') == 0 && supcustNo.Contains('[') && supcustNo.Contains(']'))
                {
                    supcustNo = supcustNo.Substring(1, supcustNo.IndexOf(']') - 1);
                    parameters.Add(new SqlParameter("@supcust_no", supcustNo));
                }
                else
                {
                    // Any other supplier text becomes a prefix match on the item's main supplier.
                    parameters.Add(new SqlParameter("@supcust_no", supcustNo + "%"));
                }
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()) && conditions["sale_way"].ToObject<string>().Trim() != "ALL")
            {
                // Passed as given, so it must be the stored flag letter such as 'A' or 'C', not
                // the label the select shows.
                parameters.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }

            return parameters;
        }

        /// <summary>
        /// 默认排序字符
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // branch_no is a column of the outer select, so rows are ordered by store number by
            // default.
            return "branch_no";
        }

    }
}
