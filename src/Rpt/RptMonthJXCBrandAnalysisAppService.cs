/*
 * Builds the SQL for a monthly stock-flow report, with one row per branch and brand. Rows of
 * t_da_jxc_month are joined to the item, brand and branch tables, grouped by branch and brand, and
 * summed into the columns that RptMonthJXCBrandAnalysisDTO holds. GetSqlString picks one of two
 * SELECT templates by a system setting. It then builds a WHERE clause from the request conditions,
 * the branch grant and brand data rights, and puts it into the template's {0} slot. GetParams must
 * supply a SqlParameter for each @ name GetSqlString emits, under the same tests, because the two
 * methods check the conditions separately. GetSumSqlString and GetDefaultSort give the base report
 * class its totals column list and its sort column.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// 月度-进销存按品牌分析
    /// </summary>
    public class RptMonthJXCBrandAnalysisAppService : BaseReportAppService<RptMonthJXCBrandAnalysisDTO>
    {
        #region Method

        /// <summary>
        /// Gets the sql string.
        /// </summary>
        /// <param name="conditions">The conditions.</param>
        /// <param name="currentOperId">The current oper id.</param>
        /// <param name="currentBranchNo">The current branch no.</param>
        /// <param name="currentBranchTradeType">Type of the current branch trade.</param>
        /// <param name="isAreaLogin">if set to <c>true</c> [is area login].</param>
        /// <param name="currentAreaNo">The current area no.</param>
        /// <returns>String </returns>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Default template. The four tables are listed comma-style and are joined only by the
            // predicates GetSqlString appends, so the {0} slot must receive them. Opening stock
            // and stocktake columns (init_*, settle_*, nottax_amt) count only items with
            // item_stock '1'. diff_cost_amt is init + pi + mi + cost_change + oo_cost − avg_cost −
            // mo_cost − settle: 100 + 50 + 20 + 0 + 0 − 60 − 10 − 95 gives 5. profit_amt is
            // (avg_profit_amt + kb_amt2) / (pos_amt + so_amt), and 0 when that sum is 0: (30 + 10)
            // / (150 + 50) gives 0.200000.
            string sqlfirst = @"SELECT a.branch_no,   
                                 branch_name=(select top 1 t_bd_branch_info.branch_name from t_bd_branch_info where t_bd_branch_info.branch_no=a.branch_no),
                                 t_bd_branch_info.branch_clsno as branch_clsno,
                                 ( select top 1 branch_clsname from t_bd_branch_area where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) as branch_clsname, 
                                 c.item_brand as brand,
                                 c.item_brandname as brandname,
                                 SUM(a.cost_price) as cost_price, 
			                     SUM((case when b.item_stock='1' then isnull(init_qty,0) else 0 end )) as init_qty,
			                     SUM((case when b.item_stock='1' then isnull(init_amt,0) else 0 end )) as init_amt,
                                 SUM((case when b.item_stock='1' then isnull(init_amt2,0) else 0 end )) as init_amt2,
	                             SUM(a.pi_qty ) as pi_qty,
                                 SUM(a.pi_amt ) as pi_amt,
	                             SUM(a.so_qty) as so_qty,
                                 SUM(a.so_amt) as so_amt,
                                 SUM(a.mi_qty) as mi_qty,   
                                 SUM(a.mi_amt) as mi_amt, 
                                 SUM(a.oo_qty) as oo_qty,   
                                 SUM(a.oo_amt) as oo_amt, 
                                 SUM(a.avg_cost_amt) as avg_cost_amt,  
                                 SUM(isnull(a.avg_cost_amt,0) /(1 + b.purchase_tax))  avg_cost_amt_notax, 
                                 --SUM(a.avg_profit_amt) as avg_profit_amt, 
                                 (SUM(a.avg_profit_amt)+SUM(isnull(a.kb_amt2,0))) as avg_profit_amt,
                                 SUM((case when b.item_stock='1' then settle_qty else 0 end )) as settle_qty,  
			                     SUM((case when b.item_stock='1' then settle_amt else 0 end )) as settle_amt,  
 			                     SUM((case when b.item_stock='1' then settle_amt2 else 0 end )) as settle_amt2, 
                                 SUM((case when b.item_stock='1' then (settle_amt/(1+isnull(b.purchase_tax,0))) else 0 end )) as nottax_amt, 
			                     SUM(a.pos_price) as pos_price,
			                     SUM(b.sale_price) as sale_price,
			                     SUM(a.mo_qty) as mo_qty,   
                                 SUM(a.mo_amt) as mo_amt, 
			                     SUM(a.pos_qty) as pos_qty,
                                 SUM(a.pos_amt) as pos_amt,
                                 SUM(cost_change_amt) as cost_change_amt,
                                 SUM(isnull(a.oo_cost_amt,0)) as oo_cost_amt,
                                 SUM(isnull(a.mo_cost_amt,0)) as mo_cost_amt,
                                 SUM(isnull(a.mi_qty,0) * isnull(a.cost_price,0)) as mi_cost_amt,
                                 SUM(((case when b.item_stock='1' then isnull(a.init_amt,0) else 0 end ) + a.pi_amt + a.mi_amt + a.cost_change_amt + isnull(a.oo_cost_amt,0) - a.avg_cost_amt  - isnull(a.mo_cost_amt,0) ) - (case when b.item_stock='1' then isnull(a.settle_amt,0) else 0 end ) ) as diff_cost_amt, 
                                 adj_amt=SUM(cost_change_amt), 
                                 compute_settle_amt=SUM((case when b.item_stock='1' then isnull(a.settle_amt,0) else 0 end )- ((case when b.item_stock='1' then isnull(a.init_amt,0) else 0 end )+a.pi_amt - a.avg_cost_amt +a.mi_amt - a.mo_amt + a.oo_amt))
                                 , kb_sale_amt=SUM(isnull(a.kb_amt2,0))
                                 ,cast(case SUM(isnull(a.pos_amt,0)+isnull(a.so_amt,0)) when 0 then 0
                                 else  SUM(isnull(a.avg_profit_amt,0)+isnull(a.kb_amt2,0))/SUM(isnull(a.pos_amt,0)+isnull(a.so_amt,0))
                                 end as decimal(18,6)) as profit_amt
                FROM t_da_jxc_month a,
                t_bd_item_info b,
                t_bd_item_brand c,
                t_bd_branch_info
                {0}
                group by a.branch_no,branch_name,branch_clsno,c.item_brand,c.item_brandname";

            // The system value jxc_settle_amt2_new, with default "0", selects the template, and
            // only "1" switches to the branch-price variant.
            bool jxc_settle_amt2_new = _sysSetSrv.GetSystemValByVarId("jxc_settle_amt2_new", "0", true) == "1";
            if (jxc_settle_amt2_new)
            {
                // Same columns and grouping as the default, except that settle_amt2 is settle_qty
                // times the branch's sale_price from t_pc_branch_price, falling back to the item's
                // sale_price when the branch has no price row. The left join keeps month rows
                // without a branch price. If t_pc_branch_price held several rows for one branch
                // and item, each month row would be counted once per match.
                sqlfirst = @"SELECT a.branch_no,   
                                 branch_name=(select top 1 t_bd_branch_info.branch_name from t_bd_branch_info where t_bd_branch_info.branch_no=a.branch_no),
                                 t_bd_branch_info.branch_clsno as branch_clsno,
                                 ( select top 1 branch_clsname from t_bd_branch_area where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) as branch_clsname, 
                                 c.item_brand as brand,
                                 c.item_brandname as brandname,
                                 SUM(a.cost_price) as cost_price, 
			                     SUM((case when b.item_stock='1' then isnull(init_qty,0) else 0 end )) as init_qty,
			                     SUM((case when b.item_stock='1' then isnull(init_amt,0) else 0 end )) as init_amt,
                                 SUM((case when b.item_stock='1' then isnull(init_amt2,0) else 0 end )) as init_amt2,
	                             SUM(a.pi_qty ) as pi_qty,
                                 SUM(a.pi_amt ) as pi_amt,
	                             SUM(a.so_qty) as so_qty,
                                 SUM(a.so_amt) as so_amt,
                                 SUM(a.mi_qty) as mi_qty,   
                                 SUM(a.mi_amt) as mi_amt, 
                                 SUM(a.oo_qty) as oo_qty,   
                                 SUM(a.oo_amt) as oo_amt, 
                                 SUM(a.avg_cost_amt) as avg_cost_amt,  
                                 SUM(isnull(a.avg_cost_amt,0) /(1 + b.purchase_tax))  avg_cost_amt_notax, 
                                 --SUM(a.avg_profit_amt) as avg_profit_amt, 
                                 (SUM(a.avg_profit_amt)+SUM(isnull(a.kb_amt2,0))) as avg_profit_amt,
                                 SUM((case when b.item_stock='1' then settle_qty else 0 end )) as settle_qty,  
			                     SUM((case when b.item_stock='1' then settle_amt else 0 end )) as settle_amt,  
 			                     SUM((case when b.item_stock='1' then (isnull(pc.sale_price,b.sale_price)*settle_qty) else 0 end )) as settle_amt2, 
                                 SUM((case when b.item_stock='1' then (settle_amt/(1+isnull(b.purchase_tax,0))) else 0 end )) as nottax_amt, 
			                     SUM(a.pos_price) as pos_price,
			                     SUM(b.sale_price) as sale_price,
			                     SUM(a.mo_qty) as mo_qty,   
                                 SUM(a.mo_amt) as mo_amt, 
			                     SUM(a.pos_qty) as pos_qty,
                                 SUM(a.pos_amt) as pos_amt,
                                 SUM(cost_change_amt) as cost_change_amt,
                                 SUM(isnull(a.oo_cost_amt,0)) as oo_cost_amt,
                                 SUM(isnull(a.mo_cost_amt,0)) as mo_cost_amt,
                                 SUM(isnull(a.mi_qty,0) * isnull(a.cost_price,0)) as mi_cost_amt,
                                 SUM(((case when b.item_stock='1' then isnull(a.init_amt,0) else 0 end ) + a.pi_amt + a.mi_amt + a.cost_change_amt + isnull(a.oo_cost_amt,0) - a.avg_cost_amt  - isnull(a.mo_cost_amt,0) ) - (case when b.item_stock='1' then isnull(a.settle_amt,0) else 0 end ) ) as diff_cost_amt, 
                                 adj_amt=SUM(cost_change_amt), 
                                 compute_settle_amt=SUM((case when b.item_stock='1' then isnull(a.settle_amt,0) else 0 end )- ((case when b.item_stock='1' then isnull(a.init_amt,0) else 0 end )+a.pi_amt - a.avg_cost_amt +a.mi_amt - a.mo_amt + a.oo_amt))
                                 , kb_sale_amt=SUM(isnull(a.kb_amt2,0))
                                 ,cast(case SUM(isnull(a.pos_amt,0)+isnull(a.so_amt,0)) when 0 then 0
                                 else  SUM(isnull(a.avg_profit_amt,0)+isnull(a.kb_amt2,0))/SUM(isnull(a.pos_amt,0)+isnull(a.so_amt,0))
                                 end as decimal(18,6)) as profit_amt
                FROM t_da_jxc_month a
				left join t_pc_branch_price pc  on a.branch_no=pc.branch_no and a.item_no=pc.item_no ,
                t_bd_item_info b,
                t_bd_item_brand c,
                t_bd_branch_info
                {0}
                group by a.branch_no,branch_name,branch_clsno,c.item_brand,c.item_brandname";
            }

            // Collects the AND clauses. The first three are the join predicates for the
            // comma-listed tables and must always be present, or the FROM list becomes a cross
            // product.
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(" AND a.item_no = b.item_no");
            stringBuilder.Append(" AND a.branch_no = t_bd_branch_info.branch_no");
            stringBuilder.Append(" AND b.item_brand=c.item_brand");
            // A condition filters only when its key is present and its trimmed value is non-blank,
            // and GetParams binds each emitted @ name under the same test. month is compared for
            // equality with oper_date.
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                stringBuilder.Append(" AND a.oper_date = @month");
            }

            // branch_no is a comma list that is inlined as quoted literals instead of a parameter,
            // with single quotes in each item doubled; for example A01,B'2 becomes IN
            // ('A01','B''2'). Items are not trimmed one by one, so "A01, B02" keeps the leading
            // space in ' B02'.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                var branch_no = conditions["branch_no"].ToObject<string>().Trim();
                string[] arr = branch_no.Split(',');
                branch_no = "";
                foreach (string item in arr)
                {
                    branch_no += "'" + item.Replace("'", "''") + "',";
                }
                branch_no = branch_no.TrimEnd(',');
                stringBuilder.Append(" AND a.branch_no in (" + branch_no + ") ");
            }
            // item_brand and branch_area are prefix matches because GetParams appends % to the
            // trimmed value. isnull turns a null column into an empty string before the LIKE.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                stringBuilder.Append(" AND isnull(c.item_brand, '') like @item_brand ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                stringBuilder.Append(" AND isnull(t_bd_branch_info.branch_clsno, '') like @branch_area ");
            }

            // Only the value 1 adds the item_stock filter, and any other non-blank value leaves
            // items unfiltered.
            if (conditions.ContainsKey("item_stock") && !string.IsNullOrEmpty(conditions["item_stock"].ToObject<string>().Trim()))
            {
                if (conditions["item_stock"].ToObject<string>().Trim().Equals("1"))
                {
                    stringBuilder.Append(" AND b.item_stock = @item_stock ");
                }
            }
            // Any non-blank value other than 1 excludes items whose sale_flag is '2'. A value of
            // 1, or a blank or absent condition, adds no filter.
            if (conditions.ContainsKey("eliminate") && !string.IsNullOrEmpty(conditions["eliminate"].ToObject<string>().Trim()))
            {
                if (!conditions["eliminate"].ToObject<string>().Trim().Equals("1"))
                {
                    stringBuilder.Append(" AND b.sale_flag<>'2' ");
                }
            }

            // Appends the branch grant clause on alias a's branch_no column, based on the current
            // operator, branch, trade type and area.
            string authSqlCondition = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            stringBuilder.Append(authSqlCondition);

            // Brand data rights apply only when price data authorization is on. An operator
            // without a grant gets 1=2, which returns no rows. An operator whose level is Brand is
            // limited to the brand codes in dataNo, which are inlined as given. Other levels add
            // no clause here.
            bool dataAuth = UsePriceDataAuthorization();
            DataRightType dataLevel;
            string dataNo = string.Empty;
            bool hasPermission = CheckDataGrant(currentOperId, out dataLevel, out dataNo);
            if (dataAuth)
            {
                if (hasPermission)
                {
                    if (dataLevel == DataRightType.Brand)
                    {
                        // When brand_one_level_6bit is "1", the full brand code must be in the
                        // list. Otherwise a brand matches if its first two or its first one
                        // characters are in the list; for example, code 0305 matches a grant of 03
                        // or of 0.
                        var bita = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (bita == "1")
                        {
                            stringBuilder.AppendFormat(" AND (b.item_brand IN({0})) ", dataNo);
                        }
                        else
                        {
                            stringBuilder.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataNo);
                        }
                    }
                }
                else
                {
                    stringBuilder.Append(" AND 1=2");
                }
            }

            // The builder always holds the join predicates, so a WHERE 1=1 clause is always
            // produced with the AND clauses after it. The result fills {0}, ahead of the group by.
            string sqlsecond = stringBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", stringBuilder.ToString()) : "";
            var sqlString = string.Format(sqlfirst, sqlsecond);
            return sqlString;
        }

        /// <summary>
        /// Refers to the column aliases produced by GetSqlString, not to table columns. profit_amt,
        /// cost_price, pos_price, sale_price, adj_amt and compute_settle_amt have no total here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(init_qty) AS init_qty,SUM(init_amt) AS init_amt,SUM(init_amt2) AS init_amt2,SUM(pi_qty) AS pi_qty,
SUM(pi_amt) AS pi_amt,SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(pos_qty) AS pos_qty,SUM(pos_amt) AS pos_amt,
SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_cost_amt_notax) AS avg_cost_amt_notax,SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,
SUM(oo_qty) AS oo_qty,SUM(oo_amt) AS oo_amt,SUM(settle_qty) AS settle_qty,SUM(settle_amt) AS settle_amt,SUM(settle_amt2) AS settle_amt2,
SUM(cost_change_amt) AS cost_change_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(nottax_amt) AS nottax_amt,
SUM(mo_cost_amt) AS mo_cost_amt,SUM(mi_cost_amt) as mi_cost_amt,SUM(oo_cost_amt) AS oo_cost_amt,SUM(diff_cost_amt) AS diff_cost_amt,SUM(kb_sale_amt) AS kb_sale_amt";
        }

        /// <summary>
        /// brand is the alias of c.item_brand in both templates.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "brand";
        }

        /// <summary>
        /// Gets the params.
        /// </summary>
        /// <param name="conditions">The conditions.</param>
        /// <param name="time">The time.</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            // Adds parameters only for names that GetSqlString emits, under the same presence and
            // non-blank tests. branch_no needs none because it is inlined. @month carries the
            // trimmed string as given.
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE into a prefix match, so area 01 matches 01, 0102
                // and so on; item_brand works the same way.
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_stock") && !string.IsNullOrEmpty(conditions["item_stock"].ToObject<string>().Trim()))
            {
                if (conditions["item_stock"].ToObject<string>().Trim().Equals("1"))
                {
                    parameters.Add(new SqlParameter("@item_stock", conditions["item_stock"].ToObject<string>().Trim()));
                }
            }
            return parameters;
        }

        #endregion Method
    }
}
