/*
 * Builds the SQL for a monthly stock-movement report grouped by branch and item category, plus the
 * parameters and totals list that go with it. GetSqlString picks one of two SELECT templates by a
 * system setting. It then assembles a WHERE clause from the request conditions, branch grants and
 * category data grants, and formats that clause into the template's {0} slot. GetParams must add
 * one SqlParameter for each placeholder GetSqlString writes, using the same condition checks, so
 * the two methods have to change together.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptMonthJXCClassAnalysisAppService : BaseReportAppService<RptMonthJXCClassAnalysisDTO>
    {
        /// <summary>
        /// The three source tables are listed comma-separated in FROM with no ON clauses, so their
        /// joins exist only as the first two WHERE fragments appended below. compute_settle_amt is
        /// closing minus (opening + purchases − sales cost + transfers in − transfers out + other),
        /// with opening and closing counted as zero for non-stock items. For example, closing 100,
        /// opening 100, purchases 50, sales cost 40, in 10, out 20 and other 0 give 100 − 100 = 0.
        /// mi_cost_amt prices transfers in at each row's cost_price, e.g. 4 × 2.5 = 10.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // kb_sale_amt sums kb_amt2 like the other amounts, giving one row per branch and
            // category. Opening
            // (init_*) and closing (settle_*) figures count only for items with item_stock '1';
            // other items add 0. profit_amt is (profit + kb_amt2) / (pos_amt + so_amt), e.g. (30 +
            // 5) / (80 + 20) = 0.35, and it is 0 when sales total 0. diff_cost_amt is opening +
            // purchases + transfers in + cost changes + other cost − sales cost − transfer-out
            // cost − closing. For example, 100 + 50 + 10 + 0 + 0 − 40 − 20 − 100 = 0.
            // avg_cost_amt_notax removes purchase tax, so 113 at tax 0.13 gives 100.
            var sqlTpl = @"SELECT a.branch_no,   
                                 branch_name=(select top 1 t_bd_branch_info.branch_name from t_bd_branch_info where t_bd_branch_info.branch_no=a.branch_no),
                                 t_bd_branch_info.branch_clsno as branch_clsno,
                                 ( select top 1 branch_clsname from t_bd_branch_area where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) as branch_clsname, 
			                     b.item_clsno,
                                 item_clsname=(select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = b.item_clsno),
                                 SUM(a.cost_price) as cost_price, 
			                     SUM((case when b.item_stock='1' then isnull(init_qty,0) else 0 end ))  as init_qty,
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
                                 SUM( isnull(a.avg_cost_amt,0) /(1 + b.purchase_tax))  avg_cost_amt_notax, 
                                 --SUM(a.avg_profit_amt) as avg_profit_amt, 
                                 (SUM(isnull(a.avg_profit_amt,0))+SUM(isnull(a.kb_amt2,0))) as avg_profit_amt,
                                 SUM((case when b.item_stock='1' then settle_qty else 0 end )) as settle_qty,  
			                     SUM((case when b.item_stock='1' then settle_amt else 0 end )) as settle_amt,  
 			                     SUM((case when b.item_stock='1' then settle_amt2 else 0 end )) as settle_amt2,  
                                 SUM((case when b.item_stock='1' then (settle_amt/(1+ isnull(b.purchase_tax,0))) else 0 end )) as nottax_amt,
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
                                 ,kb_sale_amt=SUM(isnull(a.kb_amt2,0))
                                 ,cast(case SUM(isnull(a.pos_amt,0)+isnull(a.so_amt,0)) when 0 then 0
                                 else  SUM(isnull(a.avg_profit_amt,0)+isnull(a.kb_amt2,0))/SUM(isnull(a.pos_amt,0)+isnull(a.so_amt,0))
                                 end as decimal(18,6)) as profit_amt
                FROM t_da_jxc_month a,
                t_bd_item_info b,
                t_bd_branch_info
                {0}
                group by a.branch_no,branch_name,branch_clsno,b.item_clsno";

            // The setting is read with "0" as its default, so the first template stays in force
            // unless jxc_settle_amt2_new is exactly "1".
            var useNewSetSaleAmt2 = this._sysSetSrv.GetSystemValByVarId("jxc_settle_amt2_new", "0", true) == "1";
            if (useNewSetSaleAmt2)
            {
                // Same columns as the first template except settle_amt2. Here it is recomputed as
                // the branch price from t_pc_branch_price times settle_qty, falling back to the
                // item's sale_price when no branch price matches. For example, no branch price,
                // sale_price 5 and settle_qty 10 give 50. The LEFT JOIN keeps month rows that have
                // no branch price.
                sqlTpl = @"SELECT a.branch_no,   
                                 branch_name=(select top 1 t_bd_branch_info.branch_name from t_bd_branch_info where t_bd_branch_info.branch_no=a.branch_no),
                                 t_bd_branch_info.branch_clsno as branch_clsno,
                                 ( select top 1 branch_clsname from t_bd_branch_area where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) as branch_clsname, 
			                     b.item_clsno,
                                 item_clsname=(select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = b.item_clsno),
                                 SUM(a.cost_price) as cost_price, 
			                     SUM((case when b.item_stock='1' then isnull(init_qty,0) else 0 end ))  as init_qty,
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
                                 SUM( isnull(a.avg_cost_amt,0) /(1 + b.purchase_tax))  avg_cost_amt_notax, 
                                 --SUM(a.avg_profit_amt) as avg_profit_amt, 
                                 (SUM(isnull(a.avg_profit_amt,0))+SUM(isnull(a.kb_amt2,0))) as avg_profit_amt,
                                 SUM((case when b.item_stock='1' then settle_qty else 0 end )) as settle_qty,  
			                     SUM((case when b.item_stock='1' then settle_amt else 0 end )) as settle_amt,  
 			                     SUM((case when b.item_stock='1' then (isnull(pc.sale_price,b.sale_price)*settle_qty) else 0 end )) as settle_amt2,  
                                 SUM((case when b.item_stock='1' then (settle_amt/(1+ isnull(b.purchase_tax,0))) else 0 end )) as nottax_amt,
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
                                 ,kb_sale_amt=SUM(isnull(a.kb_amt2,0))
                                 ,cast(case SUM(isnull(a.pos_amt,0)+isnull(a.so_amt,0)) when 0 then 0
                                 else  SUM(isnull(a.avg_profit_amt,0)+isnull(a.kb_amt2,0))/SUM(isnull(a.pos_amt,0)+isnull(a.so_amt,0))
                                 end as decimal(18,6)) as profit_amt
                FROM t_da_jxc_month a
				left join t_pc_branch_price pc  on a.branch_no=pc.branch_no and a.item_no=pc.item_no
				,
                t_bd_item_info b,
                t_bd_branch_info
                {0}
                group by a.branch_no,branch_name,branch_clsno,b.item_clsno";
            }

            var sbTpl = new StringBuilder();
            // Each fragment starts with " AND" so it can follow the "1=1" added at the end. These
            // two join fragments are always present; without them the comma-listed tables would be
            // cross-joined.
            sbTpl.Append(" AND a.item_no = b.item_no");
            sbTpl.Append(" AND a.branch_no = t_bd_branch_info.branch_no");
            // A condition counts only when its key exists and its trimmed value is non-empty.
            // GetParams repeats the same tests, so each placeholder written here gets its
            // parameter there.
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                sbTpl.Append(" AND a.oper_date = @month");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A comma list becomes numbered placeholders: "001,002" yields
                // "@branch_no0,@branch_no1" once the trailing comma is trimmed. Only the whole
                // value is trimmed, so spaces around individual codes stay in the bound values.
                var convVal = conditions["branch_no"].ToObject<string>().Trim();
                var valArr = convVal.Split(',');
                convVal = "";
                for (var idx = 0; idx < valArr.Length; idx++)
                {
                    convVal += "@branch_no" + idx + ",";
                }
                convVal = convVal.TrimEnd(',');
                sbTpl.Append($" AND a.branch_no in ({convVal}) ");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // GetParams appends "%" to the value, making this a prefix match on the category
                // code. branch_area below works the same way against branch_clsno, with a null
                // branch_clsno compared as an empty string.
                sbTpl.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sbTpl.Append(" AND isnull(t_bd_branch_info.branch_clsno, '') like @branch_area ");
            }

            #region 是否库存管理商品
            if (conditions.ContainsKey("item_stock") && !string.IsNullOrEmpty(conditions["item_stock"].ToObject<string>().Trim()))
            {
                // Only the value "1" restricts the report to stock-managed items. Any other
                // non-empty value adds no filter, and GetParams then adds no @item_stock.
                if (conditions["item_stock"].ToObject<string>().Trim().Equals("1"))
                {
                    sbTpl.Append(" AND b.item_stock = @item_stock ");
                }
            }
            #endregion

            if (conditions.ContainsKey("eliminate") && !string.IsNullOrEmpty(conditions["eliminate"].ToObject<string>().Trim()))
            {
                // This condition works the other way round. "1" keeps every sale_flag, and so does
                // an absent or empty value. Any other non-empty value drops items whose sale_flag
                // is '2'. The literal needs no parameter.
                if (!conditions["eliminate"].ToObject<string>().Trim().Equals("1"))
                {
                    sbTpl.Append(" AND b.sale_flag<>'2' ");
                }
            }

            // The branch restriction for the current operator and login context comes back as a
            // text fragment bound to alias "a" and column branch_no. It is appended as is.
            var sbByJxc = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbTpl.Append(sbByJxc);

            // CheckDataGrant runs whether or not price data authorization is on, but its results
            // count only when it is on. A denied operator then gets "1=2", which returns no rows.
            // Partial jurisdiction keeps categories whose first two or first one characters appear
            // in allPri, which is placed inside IN(...) as is. Any other right type adds no
            // category limit.
            var useDataGrant = UsePriceDataAuthorization();
            DataRightType dataRightType = default(DataRightType);
            string allPri = null;
            var canPromotion = CheckDataGrant(currentOperId, out dataRightType, out allPri);
            if (useDataGrant)
            {
                if (canPromotion)
                {
                    if (dataRightType == DataRightType.PartialJurisdiction)
                    {
                        sbTpl.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", allPri);
                    }
                }
                else
                {
                    sbTpl.Append(" AND 1=2");
                }
            }

            // sbTpl always holds the two join fragments, so the result is always " WHERE 1=1 AND
            // a.item_no = b.item_no ...". That text fills the {0} slot of whichever template was
            // chosen.
            var theWhere = sbTpl.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbTpl.ToString()) : "";
            var sqlString = string.Format(sqlTpl, theWhere);

            return sqlString;
        }

        /// <summary>
        /// Sums the report's output column names, not table columns, so each name must match an
        /// alias in GetSqlString's SELECT. profit_amt, a per-row ratio, is not in the list. Neither
        /// are cost_price, pos_price, sale_price, adj_amt and compute_settle_amt.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string sumSqlTpl = @"SUM(init_qty) AS init_qty,SUM(init_amt) AS init_amt,SUM(init_amt2) AS init_amt2,SUM(pi_qty) AS pi_qty,
SUM(pi_amt) AS pi_amt,SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(pos_qty) AS pos_qty,SUM(pos_amt) AS pos_amt,
SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_cost_amt_notax) AS avg_cost_amt_notax,SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,
SUM(oo_qty) AS oo_qty,SUM(oo_amt) AS oo_amt,SUM(settle_qty) AS settle_qty,SUM(settle_amt) AS settle_amt,SUM(settle_amt2) AS settle_amt2,
SUM(cost_change_amt) AS cost_change_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(nottax_amt) AS nottax_amt,
SUM(mo_cost_amt) AS mo_cost_amt,SUM(mi_cost_amt) as mi_cost_amt,SUM(oo_cost_amt) AS oo_cost_amt,SUM(diff_cost_amt) AS diff_cost_amt,SUM(kb_sale_amt) AS kb_sale_amt";
            return sumSqlTpl;
        }

        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }

        /// <summary>
        /// Builds the values for the placeholders GetSqlString writes; time is not used. Each
        /// condition is re-read and trimmed exactly as there, so a parameter is added only where
        /// its placeholder was emitted.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameterList = new List<SqlParameter>();
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                // month is bound as trimmed text and compared for equality with a.oper_date.
                parameterList.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                var valArr = conditions["branch_no"].ToObject<string>().Trim().Split(',');
                for (var idx = 0; idx < valArr.Length; idx++)
                {
                    // The index matches the one used to name the placeholder: "001,002" binds
                    // @branch_no0 = "001" and @branch_no1 = "002".
                    parameterList.Add(new SqlParameter("@branch_no" + idx, valArr[idx]));
                }
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The trailing % makes the LIKE a prefix match: "01" matches "01", "0102" and so
                // on.
                parameterList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parameterList.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            #region 是否库存管理商品
            if (conditions.ContainsKey("item_stock") && !string.IsNullOrEmpty(conditions["item_stock"].ToObject<string>().Trim()))
            {
                if (conditions["item_stock"].ToObject<string>().Trim().Equals("1"))
                {
                    // Bound only when the value is "1", the same case in which GetSqlString writes
                    // @item_stock, so the bound value is always "1".
                    parameterList.Add(new SqlParameter("@item_stock", conditions["item_stock"].ToObject<string>().Trim()));
                }
            }
            #endregion

            return parameterList;
        }
    }
}
