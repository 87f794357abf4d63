/*
 * Builds a sales summary report, per branch and item, from daily stock-movement totals, with
 * optional masking of supplier names. GetSqlString and GetParams read the same condition keys, so
 * every @name placed in the SQL gets a matching SqlParameter. The other overrides give the base
 * report class its summed columns, its grouping field and its default sort. Query runs the base
 * query and can then drop subtotal rows. RptWsmSaleSummaryColumnCtrl adds the amount and price
 * grid columns that the operator's price rights allow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptWsmSaleSummaryAppService : BaseGroupReportAppService<RptWsmSaleSummaryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // This flag only chooses what fills placeholder {1} at the end: the real supplier name
            // function, or the literal '****'. It is true for branch "0000" or when
            // GetIsSupVisible returns "1".
            bool showSupMainSup = false;
            BranchService branchSrv = new BranchService();
            if (currentBranchNo == "0000" || branchSrv.GetIsSupVisible(currentBranchNo) == "1")//总部或者供应商商品显示开关为1
            {
                showSupMainSup = true;
            }
            System.Text.StringBuilder strSql = new System.Text.StringBuilder(); //基础查询语句
            // Placeholders {0} (WHERE clause) and {1} (supplier name expression) are filled by
            // string.Format at the end, so any literal brace added to this SQL would break
            // formatting. sum_qty adds gifted quantity and subtracts returns, but sum_amt leaves
            // gift amounts out. Example: so 2, pos 3, gift 1, return 1 gives sale_qty 5 and
            // sum_qty 5. not_tax_amt divides net sales by 1 + sale_tax, so net 113 at tax 0.13
            // gives 100 and tax_amt 13.
            strSql.Append(@"
SELECT 
t_bd_branch_info.branch_no,t_bd_branch_info.branch_name,b.item_no,   
b.item_name as item_name,
ROUND(sum(e.so_qty)+SUM(e.pos_qty),4) as sale_qty,   
ROUND(sum(e.so_amt)+SUM(e.pos_amt),4) as sale_amt,   
ROUND(sum(e.pos_ret_qty),4) as ret_qty,   --去除赠送退货影响
ROUND(sum(e.pos_ret_amt),4) as ret_amt,   
ROUND(sum(e.pos_send_qty),4) as giv_qty,   
ROUND(sum(e.pos_send_amt),4) as giv_amt,  
ROUND(sum(e.pos_dct_amt),4) as pre_amt,
ROUND(sum(e.so_qty)+SUM(e.pos_qty)+sum(e.pos_send_qty)-sum(e.pos_ret_qty),4) as sum_qty,
round(sum(e.so_amt)+SUM(e.pos_amt)-sum(e.pos_ret_amt),4) as sum_amt,
g.sale_price as sale_branch_price,g.price,b.item_subno,   
b.item_subname,b.unit_no,b.item_size,b.item_clsno as item_clsno,
c.item_clsname as item_clsname,b.item_brand,d.item_brandname as item_brandname,
(case b.combine_sta when '0' then '普通商品' when '1' then '捆绑商品' when '2' then '制单拆分' 
WHEN '3' then '制单组合' when '4' then '自动转货' when 'A' then '混售商品' when 'P' then '自动加工'  end) 
AS combine_sta,
f.branch_clsno,f.branch_clsname,pro_code1 = s1.code_name, pro_code2 = s2.code_name,
pro_code3 = s3.code_name,pro_code4 = s4.code_name,pro_code5 = s5.code_name,pro_code6 = s6.code_name,
round(sum(isnull((e.pos_amt+e.so_amt - e.pos_ret_amt)/(1 + isnull(b.sale_tax,1)),0)),4) as not_tax_amt,  --不含税金额
round(sum((e.pos_amt+e.so_amt - e.pos_ret_amt) - (isnull((e.pos_amt+e.so_amt  - e.pos_ret_amt)/(1 + isnull(b.sale_tax,1)),0))),4) as tax_amt,    --税额
b.sale_tax,  --税率
(case 
when g.sale_flag ='0' then '正常' 
when g.sale_flag ='1' then '停售' 
when g.sale_flag ='2' then '淘汰' 
when g.sale_flag ='3' then '停购' 
else '其他' end ) as sale_flag ,--商品状态
b.main_supcust,
{1} as sup_name
FROM t_da_jxc_daysum e"); 

            // The item filters appended next carry no WHERE, so they extend this inner join's ON
            // clause. Items that fail them drop every matching sales row.
            strSql.Append(@" inner join t_bd_item_info b on e.item_no = b.item_no ");

            // The class and brand grant fragments are appended straight into the ON clause, so any
            // non-empty fragment has to fit after the join condition.
            string strGrantByClass = this.GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strSql.Append(strGrantByClass);
            string strGrantByBrand = this.GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strSql.Append(strGrantByBrand);
            //商品细码（精确查询）
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                // GetParams adds a trailing % to this value, so LIKE here matches the sub-number
                // as a prefix.
                strSql.Append(" AND b.item_subno LIKE @item_subno");
            }
            //商品类别（精确查询）
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The class number is also passed with a trailing %, so one class value matches it
                // and every class whose number starts with it.
                strSql.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            //商品品牌（1级头（前2位）左确查询）
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The same setting is read again in GetParams: "1" gives an equality match with
                // the raw value, and anything else gives a prefix LIKE with a trailing %. Both
                // places must keep agreeing, or the operator and the parameter will not fit.
                string brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level_6bit == "1")
                {
                    strSql.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    strSql.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Filters on the item's main supplier by prefix, since the parameter ends with %.
                strSql.Append(" AND b.main_supcust LIKE @supcust_no");
            }
            //商品属性（精确匹配）
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                // This parameter gets no %, so LIKE acts as an exact match unless the value itself
                // holds wildcard characters.
                strSql.Append(" AND b.combine_sta LIKE @combine_sta");
            }
            //门店
            strSql.Append(@" inner join t_bd_branch_info on t_bd_branch_info.branch_no = e.branch_no ");
            //门店分类
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // This goes into the branch join's ON clause. ISNULL turns a null class into an
                // empty string, so a branch with no class is left out by any non-empty pattern
                // ending in %.
                strSql.Append(" AND ISNULL(t_bd_branch_info.branch_clsno,'') LIKE @branch_clsno");
            }
            //业态过滤
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // The first four characters of the sales row's branch number must be a branch
                // whose trade_type equals @trade_type. The price join below uses the same
                // four-character prefix.
                strSql.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }

            // Every join here is a LEFT JOIN, so missing brand, class, code, area or price rows
            // give nulls instead of dropping sales. The WHERE text goes into {0}, before GROUP BY.
            // Each non-aggregated column in the SELECT must also be listed in GROUP BY, so a new
            // plain column needs adding in both places.
            strSql.Append(@" left join t_bd_item_brand d on b.item_brand=d.item_brand
                left join t_bd_item_cls c on c.item_clsno = b.item_clsno
                LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=b.pro_code1
                LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=b.pro_code2
                LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=b.pro_code3
                LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=b.pro_code4
                LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=b.pro_code5
                LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=b.pro_code6      
                left join t_bd_branch_area f on f.branch_clsno = t_bd_branch_info.branch_clsno   
                left join t_pc_branch_price g on g.branch_no = left(e.branch_no,4) and g.item_no=e.item_no
                {0}
                GROUP BY g.sale_flag,b.combine_sta,f.branch_clsno,f.branch_clsname,t_bd_branch_info.branch_no,t_bd_branch_info.branch_name,b.item_no,b.item_name,g.sale_price,g.price,
                b.item_subno,b.item_subname,b.unit_no,b.item_size,b.item_clsno,c.item_clsname,b.item_brand,d.item_brandname,s1.code_name,s2.code_name,s3.code_name, s4.code_name,s5.code_name,s6.code_name,b.sale_tax,b.main_supcust");

            // Conditions on the daily-sum table are collected apart from the join filters so they
            // can go into the {0} slot as a real WHERE clause.
            StringBuilder strWhere = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND e.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND e.oper_date <= @endDate ");
            }
            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch matching is by prefix, so a short branch number also takes in every
                // branch whose number starts with it.
                strWhere.Append(" AND e.branch_no LIKE @branch_no");
            }
            //商品ID
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND e.item_no LIKE @item_no");
            }

            // The branch grant fragment is appended like the other AND conditions, so it goes
            // inside the WHERE wrapper built next.
            string strGrantByBranch = this.GrantByBranch("e", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere.Append(strGrantByBranch);
            // "WHERE 1=1" lets each collected fragment begin with AND. When nothing was collected,
            // {0} becomes empty and the query has no WHERE clause.
            string strWhr = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";
            // {0} gets the WHERE text. {1} gets either the supplier name function call or the
            // quoted '****', so sup_name is masked when showSupMainSup is false.
            string strSql2 = string.Format(strSql.ToString(), strWhr, showSupMainSup ? "dbo.fn_get_sup_name(b.main_supcust, 'S')" : "'****'");
            return strSql2;
        }

        /// <summary>
        /// These names must match the column aliases in GetSqlString's SELECT. Only the nine
        /// quantity and amount columns are summed; the tax columns are not.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string strSql = @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
            return strSql;
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Lists the same nine columns as GetSumSqlString, keyed by alias, each paired with its
            // SUM expression.
            Dictionary<string, SumExpression> dic = new Dictionary<string, SumExpression>() 
            {
                {"sale_qty", new SumExpression("SUM(sale_qty)")},
                {"sale_amt", new SumExpression("SUM(sale_amt)")},
                {"ret_qty", new SumExpression("SUM(ret_qty)")},
                {"ret_amt", new SumExpression("SUM(ret_amt)")},
                {"giv_qty", new SumExpression("SUM(giv_qty)")},
                {"giv_amt", new SumExpression("SUM(giv_amt)")},
                {"pre_amt", new SumExpression("SUM(pre_amt)")},
                {"sum_qty", new SumExpression("SUM(sum_qty)")},
                {"sum_amt", new SumExpression("SUM(sum_amt)")},
            };
            return dic;
        }

        protected override List<string> GetGroupByFields()
        {
            // branch_no is the only grouping field given to the base report.
            List<string> groupByFields = new List<string>() { "branch_no" };
            return groupByFields;
        }

        protected override List<string> GetOrderByFields()
        {
            // Returns no order-by fields.
            List<string> orderByFields = new List<string>();
            return orderByFields;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            // Each block uses the same key and non-empty test as GetSqlString. If the two drift
            // apart, the SQL names a parameter that is never supplied, or the reverse.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the text is present but parses to null, the fixed early fallback keeps the
                // lower bound from excluding anything.
                DateTime beginDateVal = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) beginDateVal = beginDate.Value;
                param.Add(new SqlParameter("@beginDate", beginDateVal));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDateVal = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later uses the given time when there is one. Any
                    // other end date is pushed to 23:59:59 of that day, so the whole day is
                    // included by the <= in the SQL.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        endDateVal = time.Value;
                    else
                        endDateVal = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                param.Add(new SqlParameter("@endDate", endDateVal));
            }
            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE in the WHERE clause into a prefix match on branch
                // number.
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //商品ID
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            //商品细码
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            //商品类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            //商品品牌（1级头（前2位）左确查询）
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level_6bit == "1")
                {
                    // With the setting at "1", the raw value is passed for the equality match
                    // built in GetSqlString.
                    param.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    param.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            //门店分类
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            //业态过滤
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // The organisation-type condition is bound under the name @trade_type, which the
                // subquery in GetSqlString uses.
                param.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            //商品属性（精确匹配）
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                // No % is added here, matching the exact-match comment on the SQL side.
                param.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }

            // Runs after every condition-based parameter above has been added to the list.
            FilterExactQueryFields(conditions, param);
            return param;
        }

        protected override string GetDefaultSort()
        {
            // Rows sort by branch number when the caller gives no sort.
            return "branch_no";
        }
        public override List<RptWsmSaleSummaryDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            List<RptWsmSaleSummaryDTO> list = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            // Sum lines show when hasSum is missing or null; otherwise they show only when its
            // string value is exactly "1".
            bool isShowSumLine = !conditions.ContainsKey("hasSum") || conditions["hasSum"] == null ? true : conditions["hasSum"].ToObject<string>() == "1";
            if (!isShowSumLine)
                list.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
            return list;
        }
    }
    public class RptWsmSaleSummaryColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// The else-if chain means only the first matching right counts. HighestAndLowestPrice adds
        /// all eight columns, CostPrice adds all but the purchase price column, and SalePrice adds
        /// only the purchase price column. An operator with none of these gets no extra columns.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {

            // orderIndex, not the order of the Add calls, holds each column's position value. All
            // eight share the flag "RptWsmSaleSummary" and the amount formatter.
            var c15 = new t_sys_grid_column_setting() { flag = "RptWsmSaleSummary", field = "sale_branch_price", title = "零售价", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            var c19 = new t_sys_grid_column_setting() { flag = "RptWsmSaleSummary", field = "sale_amt", title = "销售金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 21, operId = "" };
            var c22 = new t_sys_grid_column_setting() { flag = "RptWsmSaleSummary", field = "ret_amt", title = "退货金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 24, operId = "" };
            var c24 = new t_sys_grid_column_setting() { flag = "RptWsmSaleSummary", field = "giv_amt", title = "赠送金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 26, operId = "" };
            var c26 = new t_sys_grid_column_setting() { flag = "RptWsmSaleSummary", field = "sum_amt", title = "金额小计", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 28, operId = "" };
            var c26_1 = new t_sys_grid_column_setting() { flag = "RptWsmSaleSummary", field = "not_tax_amt", title = "不含税金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 30, operId = "" };
            var c26_2 = new t_sys_grid_column_setting() { flag = "RptWsmSaleSummary", field = "tax_amt", title = "税额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 31, operId = "" };
            var c26_3 = new t_sys_grid_column_setting() { flag = "RptWsmSaleSummary", field = "price", title = "进价", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 32, operId = "" };
            // Looks up the operator's price rights once. The list is then checked from the
            // broadest right downward.
            OperGrantService oper = new OperGrantService();
            List<PriceGrantType> pris = oper.GetPriceRights(operId);
            if (pris.Contains(PriceGrantType.HighestAndLowestPrice))
            {
                cols.Add(c19);
                cols.Add(c22);
                cols.Add(c24);
                cols.Add(c26);
                cols.Add(c15);
                cols.Add(c26_1);
                cols.Add(c26_2);
                cols.Add(c26_3);
            }
            else if (pris.Contains(PriceGrantType.CostPrice))//成本价
            {
                cols.Add(c19);
                cols.Add(c22);
                cols.Add(c24);
                cols.Add(c26);
                cols.Add(c15);
                cols.Add(c26_1);
                cols.Add(c26_2);
            }
            else if (pris.Contains(PriceGrantType.SalePrice))//售价
            {
                cols.Add(c26_3);
            }
        }
    }
}
