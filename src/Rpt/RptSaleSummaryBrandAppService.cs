/*
 * Builds the SQL for a per-brand sales summary report from the daily stock summary table, joined
 * to items, branches and brand names. It also supplies the totals row, default sort, parameters
 * and export tweaks that a shared report base class uses. GetSqlString places filters and
 * permission clauses into the item join, the branch join and WHERE, and GetParams supplies a value
 * for each @ name those filters use. On export, HandleExportDatas adds each brand's share of
 * sales, and HandleExcelColumnStyleDic gives that share a percent format.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleSummaryBrandAppService : BaseReportAppService<RptSaleSummaryBrandDTO>
    {
        /// <summary>
        /// Returns true to the base class's ReportUseHisdb switch for this report.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get { return true; }
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Net sales per brand are so + pos - pos returns, and quantity adds pos_send_qty. The
            // left join to the brand table keeps items whose brand has no brand row, grouping them
            // under a null name. A row counts only when at least one quantity, amount or kb_amt2
            // is non-zero. avg_rate is 0 when net sales are 0 and otherwise profit over sales.
            // Not-tax figures divide by 1 plus the row's tax rate, or the item's when that is
            // null.
            var sql = @"SELECT B.item_brand,D.item_brandname,
                              isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)   as avg_cost_amt,
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) as avg_profit_amt,
                             CASE ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0) WHEN 0 THEN 0  ELSE 
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) /ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0)  END AS avg_rate,
                             sum((isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0))/(1+isnull(a.sale_tax,b.sale_tax))) as not_tax_amt,
                             sum(A.avg_cost_amt/(1+isnull(a.purchase_tax,b.purchase_tax))) as not_tax_cost_amt,
                             isnull(sum(isnull(A.kb_amt2,0)),0) as kb_sale_amt
                        FROM t_da_jxc_daysum A with(nolock)  
	                         inner join t_bd_item_info  B with(nolock) on   A.item_no = B.item_no {0} 
                             inner join t_bd_branch_info C with(nolock) on A.branch_no = C.branch_no {1} 
                             left join t_bd_item_brand  D with(nolock) on   B.item_brand = D.item_brand
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  {2} 
                          and (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0 or isnull(A.kb_amt2,0) <> 0 )
                         GROUP BY B.item_brand,D.item_brandname ";

            // {0}, {1} and {2} receive the item-join, branch-join and WHERE fragments. Each
            // fragment begins with AND, so an empty one leaves the query as it is.
            StringBuilder sqlItem = new StringBuilder();
            StringBuilder sqlBranch = new StringBuilder();
            StringBuilder sqlOther = new StringBuilder();

            // Permission clauses from the base class for item class and brand go in ahead of the
            // user filters; the order has no effect because every fragment is ANDed.
            string sqlItemByFunc = GrantByClass("B", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType
                  , isAreaLogin, currentAreaNo);
            sqlItem.Append(sqlItemByFunc);
            string sqlBrandByFunc = GrantByBrand("B", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType
                 , isAreaLogin, currentAreaNo);
            sqlItem.Append(sqlBrandByFunc);

            // Each filter is added only when its condition is non-blank after trimming. GetParams
            // applies the same test, so each @ name has a matching parameter.
            if (conditions.ContainsKey("item_clsno") && (!string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())))
            {
                sqlItem.Append(" AND B.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && (!string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())))
            {
                sqlItem.Append(" AND B.item_brand like @item_brand ");
            }

            string sqlBranchByFunc = GrantByBranch("C", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType
                     , isAreaLogin, currentAreaNo);
            sqlBranch.Append(sqlBranchByFunc);
            if (conditions.ContainsKey("branch_no") && (!string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                sqlBranch.Append(" AND C.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("branch_area") && (!string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim())))
            {
                sqlBranch.Append(" AND C.branch_clsno like @branch_area ");
            }

            if (conditions.ContainsKey("sup_no") && (!string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim())))
            {
                sqlOther.Append(" AND A.main_sup like @sup_no ");
            }
            if (conditions.ContainsKey("sale_way") && (!string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim())))
            {
                sqlOther.Append(" AND A.item_sup_flag like @sale_way ");
            }
            // Keeps only branches whose first four characters are a branch_no of the given
            // trade_type.
            if (conditions.ContainsKey("divOrganizationType") && (!string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim())))
            {
                sqlBranch.Append(" AND LEFT(ISNULL(C.branch_no,''),4 ) in (select branch_no from t_bd_branch_info where trade_type=@trade_type)");
            }
            var strResult = string.Format(sql, sqlItem, sqlBranch, sqlOther);
            return strResult;
        }

        /// <summary>
        /// Builds the totals row. avg_rate is recomputed as total profit over total sales and is 0
        /// when sales are 0; sale_rate is not a query column and is not totalled.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,\r\n"
            + "(case SUM(so_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(so_amt) end) AS avg_rate,SUM(kb_sale_amt) AS kb_sale_amt,SUM(not_tax_amt) AS not_tax_amt,SUM(not_tax_cost_amt) AS not_tax_cost_amt";
        }

        /// <summary>
        /// Sorts by the brand code column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_brand";
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            List<SqlParameter> prms = new List<SqlParameter>();

            DateTime? tmpTime = null;
            // Missing dates leave the range open at that end.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && (!string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())))
            {
                tmpTime = conditions["beginDate"].ToObject<DateTime?>();
                if (tmpTime.HasValue) beginDate = tmpTime.Value;
            }
            prms.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && (!string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())))
            {
                tmpTime = conditions["endDate"].ToObject<DateTime?>();
                if (tmpTime.HasValue)
                {
                    // An end date of today or later, when a time is given, is capped at that time;
                    // any other end date runs to 23:59:59 of that day.
                    if (DateTime.Compare(tmpTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = tmpTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            prms.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && (!string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                prms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && (!string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())))
            {
                prms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && (!string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim())))
            {
                string suppStr = conditions["sup_no"].ToObject<string>().Trim();

                // An input of the form [code]rest passes only the bracketed code, for an exact
                // LIKE match; any other value matches by prefix.
                if (suppStr.IndexOf('[') == 0 && suppStr.Contains('[') && suppStr.Contains(']'))
                {
                    suppStr = suppStr.Substring(1, suppStr.IndexOf(']') - 1);
                    prms.Add(new SqlParameter("@sup_no", suppStr));
                }
                else
                {
                    prms.Add(new SqlParameter("@sup_no", suppStr + "%"));
                }
            }
            if (conditions.ContainsKey("item_clsno") && (!string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())))
            {
                prms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && (!string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim())))
            {
                prms.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") && (!string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim())))
            {
                prms.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") && (!string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim())))
            {
                prms.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            return prms;


        }

        /// <summary>
        /// True when at least one supplier row has the given code and flag; nulls are sent as empty
        /// strings.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository DbSession = new EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository();
            string sql = " SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> lst = DbSession.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", (object)supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", (object)supcust_flag ?? string.Empty)).ToList();
            if (lst.Count == 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// After the base handling, sets each row's sale_rate to its share of total net sales, e.g.
        /// 200 of 800 gives 0.25. Sum skips null so_amt values. A zero total gives 0 for every row,
        /// and a row with null so_amt gets null.
        /// </summary>
        protected override void HandleExportDatas(List<RptSaleSummaryBrandDTO> lst)
        {
            base.HandleExportDatas(lst);

            var sum = lst.Sum(c => c.so_amt);
            foreach (var item in lst)
            {
                item.sale_rate = sum == 0 ? 0 : item.so_amt / sum;
            }
        }
        /// <summary>
        /// Adds a 0.00% Excel format under formatSaleRate unless the base class already added one,
        /// since Dictionary.Add throws on a duplicate key. With this format a sale_rate of 0.25
        /// shows as 25.00%.
        /// </summary>
        protected override void HandleExcelColumnStyleDic(Dictionary<string, string> dic)
        {
            base.HandleExcelColumnStyleDic(dic);
            if (!dic.Keys.Contains("formatSaleRate"))
            {
                dic.Add("formatSaleRate", "0.00%");
            }
        }

    }
}
