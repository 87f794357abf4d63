/*
 * Builds the SQL for an item-level sales summary report: for each item it totals sold quantity,
 * sales amount, cost, profit and margin from daily summary rows over a date range, adds tax-free
 * amounts, and turns six code columns into names. GetSqlString fills three placeholders with item,
 * branch and daily-row filters, and GetParams supplies the @-parameters those filters name. Both
 * methods test each condition key in the same way, so a clause is emitted only when its parameter
 * also exists; changing one without the other leaves SQL Server with an undeclared variable.
 * GetSumSqlString gives the totals line and GetDefaultSort the row order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Report service over the daily summary table; its overrides only return SQL text, parameters
    /// or settings, and none of them runs a query except checkSupplyNo.
    /// </summary>
    public class RptSaleSummaryItemAppService : BaseReportAppService<RptSaleSummaryItemDTO>
    {
        /// <summary>
        /// 报表相应的sql语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin, string currentAreaNo)
        {
            // The inner query groups by item, its descriptive and code-name columns, and also by
            // the effective sale tax (the row's, else the item's), so one item can yield several
            // rows when its tax differs across days. Quantity adds so, POS and POS send quantities
            // less returns, while amount leaves out any send amount; profit adds kb_amt2. Margin
            // is profit over amount, or 0 when the amount sums to 0. Tax-free figures divide each
            // row by 1 plus its rate, so 113 at 0.13 gives 100. The outer filter drops groups
            // whose four totals are all 0.
            string sqlString = @"select * from (
                        SELECT A.item_no,B.item_name,B.unit_no,B.item_size,B.item_subno,B.sale_price,
                              isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)   as avg_cost_amt,
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) as avg_profit_amt,
                             CASE ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0) WHEN 0 THEN 0  ELSE 
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) /ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0)  END AS avg_rate,

                             sum((isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0))/(1+isnull(a.sale_tax,b.sale_tax))) as not_tax_amt,
                             sum(A.avg_cost_amt/(1+isnull(a.purchase_tax,b.purchase_tax))) as not_tax_cost_amt

                             ,isnull(sum(isnull(A.kb_amt2,0)),0) as kb_sale_amt,
                             isnull(a.sale_tax,b.sale_tax) as sale_tax,

							 s1.code_name as pro_code1,
							 s2.code_name as pro_code2,
							 s3.code_name as pro_code3,
							 s4.code_name as pro_code4,
							 s5.code_name as pro_code5,
							 s6.code_name as pro_code6,
							 B.pro_code7,B.pro_code8,B.pro_code9

                        FROM t_da_jxc_daysum A with(nolock)   
	                         inner join t_bd_item_info  B with(nolock) on   A.item_no = B.item_no {0} 
                             inner join t_bd_branch_info C with(nolock) on A.branch_no = C.branch_no {1}

							 LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id = B.pro_code1 
							 LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id = B.pro_code2	
							 LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id = B.pro_code3 
							 LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id = B.pro_code4 
							 LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id = B.pro_code5 
							 LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id = B.pro_code6
 
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  
                               {2} 
                               and (isnull(A.pos_qty,0) <> 0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0 or isnull(A.kb_amt2,0) <> 0 )
                        GROUP BY A.item_no,B.item_name,B.unit_no,B.item_size,isnull(a.sale_tax,b.sale_tax),B.item_subno,B.sale_price,
								s1.code_name,
								s2.code_name,
								s3.code_name,
								s4.code_name,
								s5.code_name,
								s6.code_name,
								B.pro_code7,B.pro_code8,B.pro_code9) AA where  (so_qty<>0 or so_amt<>0 or avg_cost_amt<>0 or avg_profit_amt<>0 )";

            //区域节点权限、品牌节点权限等等，仅商品按大类查询存在权限
            System.Text.StringBuilder item_stringBuidler = new System.Text.StringBuilder();
            // Filters collected here fill {1}, appended to the branch join's ON clause; because
            // that join is inner, they drop non-matching rows just as a WHERE clause would.
            System.Text.StringBuilder branch_stringBuidler = new System.Text.StringBuilder();
            // Daily-row filters fill {2}, after the date test in the WHERE clause.
            System.Text.StringBuilder item_branch_stringBuidler = new System.Text.StringBuilder();
            System.Text.StringBuilder item_branch_stringBuidler2 = new System.Text.StringBuilder();

            //按大类权限
            string classString = GrantByClass("B", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType,isAreaLogin,currentAreaNo);
            // Item filters fill {0} in the item join's ON clause; each clause appended below
            // starts with AND, so it chains after the join condition.
            item_stringBuidler.Append(classString);

            //按品牌权限
            string brandString = GrantByBrand("B", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType,isAreaLogin,currentAreaNo);
            item_stringBuidler.Append(brandString);

            //判断查询条件
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // GetParams adds a trailing % to each of these LIKE values, so '01' matches any
                // code starting with 01, such as 0102.
                item_stringBuidler.Append(" AND B.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                item_stringBuidler.Append(" AND B.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                item_stringBuidler.Append(" AND B.item_no like @item_no");
            }

            //单位门店权限
            string branchString = GrantByBranch("C", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType,isAreaLogin,currentAreaNo);
            branch_stringBuidler.Append(branchString);

            //判断查询条件
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                branch_stringBuidler.Append(" AND C.branch_clsno like @branch_area ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                branch_stringBuidler.Append(" AND C.branch_no like @branch_no");
            }

            //判断查询条件
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                // @sup_no is either an exact code or a prefix pattern, depending on how GetParams
                // parses the input.
                item_branch_stringBuidler.Append(" AND A.main_sup like @sup_no ");
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                item_branch_stringBuidler.Append(" AND A.item_sup_flag like @sale_way ");
            }

            // Keeps branches whose first four characters of branch_no equal the branch_no of some
            // branch with the given trade type, so branch 0001A2 passes when branch 0001 has that
            // trade type.
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                branch_stringBuidler.Append(" AND LEFT(ISNULL(C.branch_no,''),4 ) in (select branch_no from t_bd_branch_info where trade_type=@trade_type)");
            }

            // The three builders fill {0}, {1} and {2} in that order; any literal brace added to
            // the SQL text must be doubled, or Format throws.
            string mySqlString = string.Format(sqlString, item_stringBuidler, branch_stringBuidler, item_branch_stringBuidler);

            return mySqlString;
        }

        /// <summary>
        /// 获取合计sql
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {

            // Totals over the report's result columns. The margin is recomputed from the summed
            // profit and amount rather than added up row by row: rows of 10/100 and 30/100 give
            // 40/200 = 0.2, not 0.1 + 0.3.
            string sumSqlString = @"SUM(so_qty) AS so_qty
,SUM(so_amt) AS so_amt
,SUM(avg_cost_amt) AS avg_cost_amt
,SUM(avg_profit_amt) AS avg_profit_amt
,(case SUM(so_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(so_amt) end) AS avg_rate
,SUM(kb_sale_amt) AS kb_sale_amt,SUM(not_tax_amt) AS not_tax_amt,SUM(not_tax_cost_amt) AS not_tax_cost_amt";
            return sumSqlString;

        }

        protected override string GetDefaultSort()
        {
            // Sorts by the result column item_no, which repeats when one item has rows for several
            // tax rates.
            return "item_no";
        }


        /// <summary>
        /// 获取参数列表
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parmsList = new List<SqlParameter>();

            // These defaults cover the whole usable range, so a missing or blank date leaves that
            // side of the range open.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            DateTime? tmp2;
            // The query compares the yyyy-mm-dd text of oper_date against these datetime values,
            // so SQL Server converts that text to midnight of its day before comparing.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                tmp2 = conditions["beginDate"].ToObject<DateTime?>();
                if (tmp2.HasValue)
                    beginDate = tmp2.Value;
            }
            parmsList.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                tmp2 = conditions["endDate"].ToObject<DateTime?>();
                if (tmp2.HasValue)
                {
                    DateTime theDate = tmp2.Value;
                    // When the end date is today or later and a time is supplied, that time
                    // becomes the upper bound.
                    if (DateTime.Compare(theDate, DateTime.Now.Date) >= 0 && time != null)
                    {//endDate大于等于当天时，查询宿主服务器时间
                        endDate = time.Value;
                    }
                    else
                    {
                        // Otherwise the bound is 23:59:59 of the end day; that day's rows, which
                        // compare as midnight, fall inside it.
                        endDate = tmp2.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parmsList.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Each text condition is trimmed and given a trailing % for a prefix match, in
                // step with the LIKE clauses built in GetSqlString.
                parmsList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + @"%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parmsList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + @"%"));
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["sup_no"].ToObject<string>().Trim();
                // Input such as [S01]Name yields S01 with no wildcard, so LIKE matches that code
                // only, apart from any wildcard characters inside it.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {//为供应商输入框时，查询指定供应商的记录
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    parmsList.Add(new SqlParameter("@sup_no", supcust_no));
                }
                else
                {//为品牌编号输入框时，按关联供应商查询记录
                    parmsList.Add(new SqlParameter("@sup_no", supcust_no + @"%"));
                }
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parmsList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + @"%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parmsList.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + @"%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parmsList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + @"%"));
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                parmsList.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim() + @"%"));
            }

            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Passed without a %, because it is compared with = inside the IN subquery.
                parmsList.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            return parmsList;
        }

        /// <summary>
        /// 是否为供应商编号还是品牌编号
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <param name="supcust_flag"></param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Returns true when t_bd_supcust_info has at least one row with both this code and
            // this flag; null arguments are sent as empty strings.
            EvmetorRepository _evmetorRepository = new EvmetorRepository();

            string queryString = @"SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";

            List<t_bd_supcust_info> list = _evmetorRepository.Database.SqlQuery<t_bd_supcust_info>(queryString,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
            if (list.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Fixed at true for this report, whatever the conditions.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }
    }
}
