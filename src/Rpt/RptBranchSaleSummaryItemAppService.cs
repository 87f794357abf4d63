/*
 * Builds the SQL and parameters for a per-branch, per-item sales summary over t_da_jxc_daysum,
 * which a generic report base class runs, totals and sorts. GetSqlString picks one of two query
 * templates and fills its four placeholders with filter, branch-right and data-right fragments.
 * GetParams supplies values for exactly the @ names those fragments use, under the same
 * key-present and non-blank tests. The two methods must stay in step, because a fragment added
 * without its parameter makes the query fail. GetSumSqlString and GetDefaultSort refer to aliases
 * that the templates produce.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchSaleSummaryItemAppService : BaseReportAppService<RptBranchSaleSummaryItemDTO>
    {

        /// <summary>
        /// Always reports true to the base class for this report; the base class decides what the
        /// flag switches.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }


        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // contain ends up true only when not_contain_ws is present and true. That selects the
            // first template, which counts only the pos_* columns and ignores so_qty and so_amt.
            var contain = false;
            if (conditions.ContainsKey("not_contain_ws") && conditions["not_contain_ws"].ToObject<bool>()) contain = conditions["not_contain_ws"].ToObject<bool>();
            var sql = "";
            if (contain)
            {
                // In both templates, {0} is the general where clause, {1} holds branch conditions
                // on the C join, {2} item conditions on the B join and {3} supplier conditions on
                // the cc join. The supplier comes from t_bd_branch_mainsup, keyed by the first
                // four characters of the branch number, and falls back to the item's main_supcust;
                // only supcust_flag 'S' rows match. Cost without tax divides each row's cost
                // before summing, so 113 with purchase_tax 0.13 gives 100. Here a group is kept
                // only if its average cost or profit is non-zero.
                sql = @"SELECT * from (
                        SELECT A.branch_no as branch_no,C.branch_name,A.item_no,B.item_name,
                             isnull(sum(isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(pos_amt - pos_ret_amt ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)  as avg_cost_amt,  
                             ISNULL(sum(isnull(A.avg_cost_amt,0)/(1 + B.purchase_tax)),0)  as avg_cost_amt_notax,     
                             isnull(sum(A.avg_profit_amt),0) as avg_profit_amt,B.item_subname
                        FROM t_da_jxc_daysum A with(nolock) 
						inner join t_bd_branch_info C on A.branch_no = C.branch_no {1}
	                    inner join t_bd_item_info  B on  A.item_no = B.item_no {2}
                            LEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no=left(a.branch_no,4) AND bb.item_no=a.item_no
						INNER JOIN t_bd_supcust_info cc ON cc.supcust_no = ISNULL(bb.supcust_no,b.main_supcust) AND cc.supcust_flag='S' {3}
                        WHERE (A.oper_date between convert(varchar(10), @beginDate, 120) and convert(varchar(10), @endDate, 120) ) {0} 
						and (isnull(A.pos_qty,0) <> 0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0)
                              GROUP BY A.branch_no,C.branch_name,A.item_no,B.item_name,B.item_subname  ) AA where  ( avg_cost_amt<>0 or avg_profit_amt<>0 )";
            }
            else
            {
                // Same shape as the first template, except that so_qty and so_amt also add the
                // A.so_qty and A.so_amt columns and the row filter admits those too. The outer
                // filter keeps a group if its quantity, amount, cost or profit is non-zero.
                sql = @"SELECT * from (
                        SELECT A.branch_no as branch_no,C.branch_name,A.item_no,B.item_name,
                             isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)  as avg_cost_amt, 
                             ISNULL(sum(isnull(A.avg_cost_amt,0)/(1 + B.purchase_tax)),0)  as avg_cost_amt_notax,     
                             isnull(sum(A.avg_profit_amt),0) as avg_profit_amt,B.item_subname
                        FROM t_da_jxc_daysum A with(nolock) 
						inner join t_bd_branch_info C on A.branch_no = C.branch_no {1} 
	                    inner join t_bd_item_info  B on  A.item_no = B.item_no {2} 
                            LEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no=left(a.branch_no,4) AND bb.item_no=a.item_no
						INNER JOIN t_bd_supcust_info cc ON cc.supcust_no = ISNULL(bb.supcust_no,b.main_supcust) AND cc.supcust_flag='S' {3}
                        WHERE (A.oper_date between convert(varchar(10), @beginDate, 120) and convert(varchar(10), @endDate, 120) ) {0}
						and (isnull(A.pos_qty,0) <> 0  or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0)
                              GROUP BY A.branch_no,C.branch_name,A.item_no,B.item_name,B.item_subname  ) AA where  (so_qty<>0 or so_amt<>0 or avg_cost_amt<>0 or avg_profit_amt<>0 )";//只请求出表里有的数据，将门店商品数据连接条件limit去掉
            }

            // sbwhere is never appended to, so {0} is always empty. Each other builder collects '
            // AND ...' text for the join it is placed in. A filter is added only when its key
            // exists and its trimmed text is non-empty, which matches the tests in GetParams.
            StringBuilder sbwhere = new StringBuilder();
            StringBuilder sborg = new StringBuilder();
            StringBuilder sbitem = new StringBuilder();
            StringBuilder sbsupplier = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sborg.Append(" AND C.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbitem.Append(" AND B.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sbsupplier.Append(" AND cc.supcust_no like @sup_no ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbitem.Append(" AND B.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sborg.Append(" AND C.branch_clsno like @branch_area ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbitem.Append(" AND B.item_no like @item_no");
            }



            // Branch-right conditions from the base class are tied to A.branch_no and placed with
            // the branch join.
            var grantWhereString = GrantByBranch("A", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            sborg.Append(grantWhereString);
            DataRightType rightType = new DataRightType();
            var cls = "";
            //检查操作员是否有区域或类别权限。
            var isHasPriceGrant = UsePriceDataAuthorization();
            var result = CheckDataGrant(currentOperId, out rightType, out cls);
            if (isHasPriceGrant) //启用权限控制进销存报表
            {

                if (result)////当前操作员在权限控制表里有值的时候 user_input_right(用户输入权限控制表)
                {
                    // cls is inserted verbatim inside IN(...), so it must already be a SQL list.
                    // When brand_one_level_6bit is "1", brands must match exactly. Otherwise a
                    // brand matches when its first one or two characters are in the list, and
                    // categories always match in that prefix way.
                    if (rightType == DataRightType.Brand)
                    {
                        var brand = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand == "1")
                        {
                            sbitem.AppendFormat(" AND (B.item_brand IN({0})) ", cls);
                        }
                        else
                        {
                            sbitem.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", cls);
                        }

                    }
                    else if (rightType == DataRightType.Category)
                    {
                        sbitem.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", cls);
                    }
                }
                else //权限控制表有值并且当前登录的操作员没有权限 则变货和区域无查询权限
                {
                    // With authorization on and no entry for the operator, this always-false
                    // condition returns no rows instead of unrestricted data.
                    sbitem.Append(" AND 1=2");
                }
            }
            // The four fragments replace {0} to {3} in argument order. The templates contain no
            // other braces, so string.Format leaves the rest of the text unchanged.
            var retSql = string.Format(sql, sbwhere, sborg, sbitem, sbsupplier);



            return retSql;
        }
        /// <summary>
        /// 对于某些需要重新计算的合计，可以在这里进行覆盖
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The totals refer to the aliases the inner query produces, so renaming a column in
            // the templates means changing this list as well.
            return "SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_cost_amt_notax) AS avg_cost_amt_notax,SUM(avg_profit_amt) AS avg_profit_amt";
        }

        protected override string GetDefaultSort()
        {
            // Sorts by branch and then by item, two of the grouping columns.
            return "branch_no,item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // These open-ended defaults keep the between condition true when a date is missing or
            // blank.
            DateTime beginSaleDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endSaleDate = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var date = conditions["beginDate"].ToObject<DateTime?>();
                if (date != null) beginSaleDate = date.Value;
            }
            sqlParams.Add(new SqlParameter("@beginDate", beginSaleDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var date = conditions["endDate"].ToObject<DateTime?>();
                // An end date of today or later, when a time is given, uses that time; an earlier
                // end date is stretched to 23:59:59 of that day. The query converts both
                // parameters to yyyy-mm-dd text, so only the date part reaches the comparison.
                if (date != null)
                {
                    var dateAdd = date.Value;
                    var dateNow = DateTime.Now;
                    if (DateTime.Compare(dateAdd, dateNow.Date) >= 0 && time != null)
                    {
                        endSaleDate = time.Value;
                    }
                    else
                    {
                        endSaleDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

            }
            sqlParams.Add(new SqlParameter("@endDate", endSaleDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match: a trimmed value such as 01 becomes 01%, which matches every branch
                // number starting with 01. Brand, class, area and item number get the same %
                // suffix.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                var supno = conditions["sup_no"].ToObject<string>().Trim();
                // A value that starts with '[' and contains ']' is cut to the text between the
                // first '[' and the first ']' and sent without %. So '[S01]Name' matches only S01,
                // and '[]' yields an empty string. Any other value is a prefix match.
                if (supno.IndexOf('[') == 0 && supno.Contains('[') && supno.Contains(']'))
                {
                    supno = supno.Substring(1, supno.IndexOf(']') - 1);
                    sqlParams.Add(new SqlParameter("@sup_no", supno));
                }
                else
                {
                    sqlParams.Add(new SqlParameter("@sup_no", supno + "%"));
                }
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            return sqlParams;

        }
        //检查供应商是否存在  如果查询供应商输入的供应商编号不存在   则查不到数据  请输入存在的供应商编号

        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository evmetorRepositor = new EvmetorRepository();
            string SupNoSql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<EVMETOR.ESHOP5.Entity.t_bd_supcust_info> SupNoSqllist = evmetorRepositor.Database.SqlQuery<EVMETOR.ESHOP5.Entity.t_bd_supcust_info>(SupNoSql,
                new SqlParameter("@supcust_no", supcust_no ?? ""),
                new SqlParameter("@supcust_flag", supcust_flag ?? "")).ToList();

            if (SupNoSqllist.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }

        }
    }
}
