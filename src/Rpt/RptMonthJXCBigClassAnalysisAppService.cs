/*
 * Builds the SQL text and the matching parameters for a monthly purchase-sale-stock report. It
 * totals the month's rows per branch and per item big class, where the big class is the first two
 * characters of the item class number. GetSqlString chooses one of two query templates based on a
 * system setting. It then builds a WHERE clause from the request conditions, branch grants and
 * price data rights, and puts that clause into the template's {0} slot. GetParams repeats the same
 * condition checks so that each @name placeholder written into the SQL gets a SqlParameter of the
 * same name. GetSumSqlString supplies the totals over the query's output columns, and
 * GetDefaultSort names the ordering column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 进销存报表 大类进销存统计
    /// </summary>
   public class RptMonthJXCBigClassAnalysisAppService : BaseReportAppService<RptMonthJXCAnalysisDTO>
    {

        /// <summary>
        /// Returns the finished report query for the given conditions and operator context; all
        /// user values except the data-right list reach the SQL as @ placeholders that GetParams
        /// must fill.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Default template, grouped by branch, branch class and two-character item class.
            // Opening and closing stock columns (init_*, settle_*, nottax_amt) count only items
            // whose item_stock is '1'. profit_amt is (avg_profit_amt + kb_amt2) divided by
            // (pos_amt + so_amt), or 0 when that sales sum is 0. For example, a profit of 30 with
            // kb 0 over pos 80 and so 20 gives 0.300000. The supplier join prefers the
            // branch-specific main supplier and falls back to the item's main_supcust; because it
            // is an inner join, rows whose supplier is not flagged 'S' drop out.
            string sqlString = @" SELECT a.branch_no,
                                 t_bd_branch_info.branch_clsno as branch_clsno,
                                 ( select top 1 branch_clsname from t_bd_branch_area where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) 
                                 as branch_clsname, 
                                 
			                   left(b.item_clsno,2) as  item_clsno,
			                   item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = left(b.item_clsno,2)),
                                 branch_name=(select top 1 t_bd_branch_info.branch_name from t_bd_branch_info where t_bd_branch_info.branch_no=a.branch_no),
                                  sum(a.cost_price) as cost_price ,
			                     sum((case when b.item_stock='1' then isnull( init_qty,0) else 0 end )) as init_qty ,
			                     sum((case when b.item_stock='1' then isnull(init_amt,0) else 0 end )) as init_amt,
                                 sum((case when b.item_stock='1' then isnull(init_amt2,0) else 0 end )) as init_amt2,
	                             isnull(sum(a.pi_qty ),0) as pi_qty,
                                 isnull(sum(a.pi_amt) ,0) as pi_amt,
	                              isnull(sum(a.so_qty),0) as so_qty,
                                 isnull(sum(a.so_amt),0) as so_amt,
                                 isnull(sum (a.mi_qty),0) as mi_qty,   
                                 isnull(sum (a.mi_amt),0) as mi_amt, 
                                 isnull(sum (a.oo_qty),0) as oo_qty,   
                                isnull(sum ( a.oo_amt),0) as oo_amt, 
                                isnull(sum ( a.avg_cost_amt),0) as avg_cost_amt,   
                                 sum( isnull(a.avg_cost_amt,0) /(1 + b.purchase_tax))  avg_cost_amt_notax, 
                                 isnull(sum(a.avg_profit_amt + a.kb_amt2),0) as avg_profit_amt,
                                 sum((case when b.item_stock='1' then isnull(settle_qty,0) else 0 end )) as settle_qty,  
			                     sum((case when b.item_stock='1' then isnull(settle_amt,0) else 0 end )) as settle_amt,  
 			                     sum((case when b.item_stock='1' then isnull(settle_amt2,0) else 0 end )) as settle_amt2,
                                 sum((case when b.item_stock='1' then isnull((settle_amt/(1+isnull(b.purchase_tax,0))),0) else 0 end )) as nottax_amt,     
			                     isnull(sum (a.pos_price ),0) as pos_price,
			                     isnull(sum (a.mo_qty),0) as mo_qty,   
                                 isnull(sum (a.mo_amt),0) as mo_amt, 
			                     isnull(sum (a.pos_qty),0) as pos_qty,
                                 isnull(sum (a.pos_amt),0) as pos_amt,
                                 isnull(sum (cost_change_amt),0) as cost_change_amt,
                                 isnull(SUM(isnull(a.oo_cost_amt,0)) ,0) as oo_cost_amt,
                                 isnull(SUM(isnull(a.mo_cost_amt,0)) ,0)  as mo_cost_amt,
                                 isnull(SUM(isnull(a.mi_qty,0) * isnull(a.cost_price,0)) ,0)  as mi_cost_amt,
                                 isnull(SUM(((case when b.item_stock='1' then isnull(init_amt,0) else 0 end ) + a.pi_amt + a.mi_amt + a.cost_change_amt + isnull(a.oo_cost_amt,0) - a.avg_cost_amt  - isnull(a.mo_cost_amt,0) ) - (case when b.item_stock='1' then isnull(a.settle_amt,0) else 0 end ) ) ,0)  as diff_cost_amt, 
                                 isnull(sum (cost_change_amt),0) as adj_amt, 
                                 isnull(sum ((case when b.item_stock='1' then isnull(a.settle_amt,0) else 0 end )- ((case when b.item_stock='1' then isnull(a.init_amt,0) else 0 end )+a.pi_amt - a.avg_cost_amt +a.mi_amt - a.mo_amt + a.oo_amt)),0) as compute_settle_amt
                                 ,isnull(sum(a.kb_amt2),0) as kb_sale_amt
                                 ,cast(case SUM(isnull(a.pos_amt,0)+isnull(a.so_amt,0)) when 0 then 0
                                 else  SUM(isnull(a.avg_profit_amt,0)+isnull(a.kb_amt2,0))/SUM(isnull(a.pos_amt,0)+isnull(a.so_amt,0))
                                 end as decimal(18,6)) as profit_amt
                 FROM t_da_jxc_month a 
                      INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
                      INNER JOIN t_bd_item_brand c ON c.item_brand=b.item_brand
                      INNER JOIN t_bd_branch_info ON t_bd_branch_info.branch_no = a.branch_no
				      LEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no = a.branch_no AND bb.item_no=a.item_no
					  INNER JOIN t_bd_supcust_info cc ON cc.supcust_no = ISNULL(bb.supcust_no,b.main_supcust) AND cc.supcust_flag='S'
          {0}
 GROUP BY a.branch_no,branch_name, left(b.item_clsno,2) ,branch_clsno";

            // The setting is read with a default of "0", so only an explicit "1" switches to the
            // alternate template.
            var jxcSalePriceNew = _sysSetSrv.GetSystemValByVarId(Domain.Common.Contract.SystemSetPropertyEnum.jxc_settle_amt2_new, "0") == "1";

            if (jxcSalePriceNew)
            {
                // Alternate template, identical except for settle_amt2. Here settle_amt2 is
                // recomputed as closing quantity times the branch price from t_pc_branch_price,
                // falling back to the item's own sale_price when no branch price exists. For
                // example, with no branch price, a sale_price of 5 and a settle_qty of 10,
                // settle_amt2 is 50.
                sqlString = @" SELECT a.branch_no,
                                 t_bd_branch_info.branch_clsno as branch_clsno,
                                 ( select top 1 branch_clsname from t_bd_branch_area where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) 
                                 as branch_clsname, 
                                 
			                   left(b.item_clsno,2) as  item_clsno,
			                   item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = left(b.item_clsno,2)),
                                 branch_name=(select top 1 t_bd_branch_info.branch_name from t_bd_branch_info where t_bd_branch_info.branch_no=a.branch_no),
                                  sum(a.cost_price) as cost_price ,
			                     sum((case when b.item_stock='1' then isnull( init_qty,0) else 0 end )) as init_qty ,
			                     sum((case when b.item_stock='1' then isnull(init_amt,0) else 0 end )) as init_amt,
                                 sum((case when b.item_stock='1' then isnull(init_amt2,0) else 0 end )) as init_amt2,
	                             isnull(sum(a.pi_qty ),0) as pi_qty,
                                 isnull(sum(a.pi_amt) ,0) as pi_amt,
	                              isnull(sum(a.so_qty),0) as so_qty,
                                 isnull(sum(a.so_amt),0) as so_amt,
                                 isnull(sum (a.mi_qty),0) as mi_qty,   
                                 isnull(sum (a.mi_amt),0) as mi_amt, 
                                 isnull(sum (a.oo_qty),0) as oo_qty,   
                                isnull(sum ( a.oo_amt),0) as oo_amt, 
                                isnull(sum ( a.avg_cost_amt),0) as avg_cost_amt,   
                                 sum( isnull(a.avg_cost_amt,0) /(1 + b.purchase_tax))  avg_cost_amt_notax, 
                                 isnull(sum(a.avg_profit_amt + a.kb_amt2),0) as avg_profit_amt,
                                 sum((case when b.item_stock='1' then isnull(settle_qty,0) else 0 end )) as settle_qty,  
			                     sum((case when b.item_stock='1' then isnull(settle_amt,0) else 0 end )) as settle_amt,  
 			                     sum((case when b.item_stock='1' then isnull((isnull(pc.sale_price,b.sale_price)*settle_qty),0) else 0 end )) as settle_amt2,
                                 sum((case when b.item_stock='1' then isnull((settle_amt/(1+isnull(b.purchase_tax,0))),0) else 0 end )) as nottax_amt,     
			                     isnull(sum (a.pos_price ),0) as pos_price,
			                     isnull(sum (a.mo_qty),0) as mo_qty,   
                                 isnull(sum (a.mo_amt),0) as mo_amt, 
			                     isnull(sum (a.pos_qty),0) as pos_qty,
                                 isnull(sum (a.pos_amt),0) as pos_amt,
                                 isnull(sum (cost_change_amt),0) as cost_change_amt,
                                 isnull(SUM(isnull(a.oo_cost_amt,0)) ,0) as oo_cost_amt,
                                 isnull(SUM(isnull(a.mo_cost_amt,0)) ,0)  as mo_cost_amt,
                                 isnull(SUM(isnull(a.mi_qty,0) * isnull(a.cost_price,0)) ,0)  as mi_cost_amt,
                                 isnull(SUM(((case when b.item_stock='1' then isnull(init_amt,0) else 0 end ) + a.pi_amt + a.mi_amt + a.cost_change_amt + isnull(a.oo_cost_amt,0) - a.avg_cost_amt  - isnull(a.mo_cost_amt,0) ) - (case when b.item_stock='1' then isnull(a.settle_amt,0) else 0 end ) ) ,0)  as diff_cost_amt, 
                                 isnull(sum (cost_change_amt),0) as adj_amt, 
                                 isnull(sum ((case when b.item_stock='1' then isnull(a.settle_amt,0) else 0 end )- ((case when b.item_stock='1' then isnull(a.init_amt,0) else 0 end )+a.pi_amt - a.avg_cost_amt +a.mi_amt - a.mo_amt + a.oo_amt)),0) as compute_settle_amt
                                 ,isnull(sum(a.kb_amt2),0) as kb_sale_amt
                                 ,cast(case SUM(isnull(a.pos_amt,0)+isnull(a.so_amt,0)) when 0 then 0
                                 else  SUM(isnull(a.avg_profit_amt,0)+isnull(a.kb_amt2,0))/SUM(isnull(a.pos_amt,0)+isnull(a.so_amt,0))
                                 end as decimal(18,6)) as profit_amt
                 FROM t_da_jxc_month a 
				left join t_pc_branch_price pc  on a.branch_no=pc.branch_no and a.item_no=pc.item_no
                      INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
                      INNER JOIN t_bd_item_brand c ON c.item_brand=b.item_brand
                      INNER JOIN t_bd_branch_info ON t_bd_branch_info.branch_no = a.branch_no
				      LEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no = a.branch_no AND bb.item_no=a.item_no
					  INNER JOIN t_bd_supcust_info cc ON cc.supcust_no = ISNULL(bb.supcust_no,b.main_supcust) AND cc.supcust_flag='S'
          {0}
 GROUP BY a.branch_no,branch_name, left(b.item_clsno,2) ,branch_clsno";
            }
            // Collects filter fragments, each starting with " AND", so they can follow the "WHERE
            // 1=1" prefix in any combination.
            StringBuilder builder = new StringBuilder();

            // Each filter applies only when its key is present and its trimmed value is non-empty;
            // GetParams uses the same test so placeholders and parameters stay paired.
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                builder.Append(" AND a.oper_date = @month");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                var branch_no = conditions["branch_no"].ToObject<string>().Trim();
                // A comma list becomes one numbered placeholder per entry. For example, "01,02,03"
                // becomes "@branch_no0,@branch_no1,@branch_no2". Empty entries such as in "01,,02"
                // still get a placeholder, and GetParams binds an empty string for them.
                string[] b_no = branch_no.Split(',');
                branch_no = "";
                for (int idx = 0; idx < b_no.Length; idx++)
                {
                    branch_no = branch_no + "@branch_no" + idx + ",";
                }
                // Drops the comma left after the last placeholder so the IN list is valid SQL.
                branch_no = branch_no.TrimEnd(',');
                builder.Append($" AND a.branch_no in ({branch_no}) ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // GetParams appends "%" to this value, so the LIKE filters here and below are
                // prefix matches.
                builder.Append(" AND a.item_no like @item_no ");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                builder.Append(" AND cc.supcust_no LIKE @sup_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                builder.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // A null branch class is compared as an empty string, so such branches can match
                // only a pattern that matches ''.
                builder.Append(" AND isnull(t_bd_branch_info.branch_clsno, '') like @branch_area ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                builder.Append(" AND isnull(c.item_brand, '') like @item_brand ");
            }
            // Only the value "1" adds a stock-item filter; any other value adds neither SQL nor a
            // parameter.
            if (conditions.ContainsKey("item_stock") && !string.IsNullOrEmpty(conditions["item_stock"].ToObject<string>().Trim()))
            {
                if ((conditions["item_stock"].ToObject<string>().Trim()).Equals("1"))
                {
                    builder.Append(" AND b.item_stock = @item_stock ");
                }
            }
            // Items with sale_flag '2' are excluded only when eliminate is given and is not "1".
            // This uses a literal, so no parameter is needed.
            if (conditions.ContainsKey("eliminate") && !string.IsNullOrEmpty(conditions["eliminate"].ToObject<string>().Trim()))
            {
                if (!(conditions["eliminate"].ToObject<string>().Trim()).Equals("1"))
                {
                    builder.Append(" AND b.sale_flag<>'2' ");
                }
            }
       
            #region 加入权限sql语句

            // Appends whatever branch-restriction fragment GrantByBranch returns for alias a and
            // column branch_no, after the user filters.
            var grantByBranch = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo,
                currentBranchTradeType, isAreaLogin, currentAreaNo);
            builder.Append(grantByBranch);

            var isUseAuth = UsePriceDataAuthorization();
            DataRightType rightType;
            string dataRight;
            // Reports whether the operator has a data grant, and through the out values gives its
            // kind and the list of allowed codes.
            var flag = CheckDataGrant(currentOperId, out rightType, out dataRight);
            // When price data authorization is on but the operator has no grant, "1=2" makes the
            // query return no rows.
            if (isUseAuth && !flag)
            {
                builder.Append(" AND 1=2");
            }

            if (isUseAuth && flag)
            {



                // For a PieceArea grant, the allowed codes restrict item brands. dataRight is
                // inserted into IN(...) as given, so it has to be a ready SQL list of literals.
                if (rightType == DataRightType.PieceArea)
                {
                    var brandOneLevel6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit");
                    // With brand_one_level_6bit set to "1", the whole brand code must be in the
                    // list. Otherwise its first two or first one characters must be in it; for
                    // example, brand "0312" passes if the list holds '03' or '0'.
                    if (brandOneLevel6Bit == "1")
                    {
                        builder.AppendFormat(" AND (b.item_brand IN({0})) ", dataRight);
                    }
                    else
                    {
                        builder.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ",
                        dataRight);
                    }



                }
                else if (rightType == DataRightType.Category)
                {
                    // For a Category grant, the first two or first one characters of the item
                    // class number must be in the allowed list.
                    builder.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ",
                        dataRight);
                }
            }
            #endregion



            // When no fragment was added, {0} is replaced with an empty string and the query runs
            // without a WHERE clause.
            string whereString = builder.Length > 0 ? string.Format(" WHERE 1=1 {0}", builder.ToString()) : "";
            // The template contains no other braces, so {0} is the only slot string.Format fills.
            string formatedSqlString = string.Format(sqlString, whereString);
            return formatedSqlString;

        }

        /// <summary>
        /// 求和字段sql语句
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Total-row aggregates over the grouped query's output column names. Derived columns
            // such as profit_amt, cost_price, pos_price, adj_amt and compute_settle_amt are not
            // summed here.
            return @"SUM(init_qty) AS init_qty,SUM(init_amt) AS init_amt,SUM(init_amt2) AS init_amt2,SUM(pi_qty) AS pi_qty,
SUM(pi_amt) AS pi_amt,SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(pos_qty) AS pos_qty,SUM(pos_amt) AS pos_amt,
SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_cost_amt_notax) AS avg_cost_amt_notax,SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,
SUM(oo_qty) AS oo_qty,SUM(oo_amt) AS oo_amt,SUM(settle_qty) AS settle_qty,SUM(settle_amt) AS settle_amt,SUM(settle_amt2) AS settle_amt2,
SUM(cost_change_amt) AS cost_change_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(nottax_amt) AS nottax_amt,
SUM(mo_cost_amt) AS mo_cost_amt,SUM(mi_cost_amt) as mi_cost_amt,SUM(oo_cost_amt) AS oo_cost_amt,SUM(diff_cost_amt) AS diff_cost_amt,SUM(kb_sale_amt) AS kb_sale_amt";
        }


        protected override string GetDefaultSort()
        {
            // Orders by branch class, a column present in both templates' output.
            return "branch_clsno";
        }
        /// <summary>
        /// 参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Builds parameters in step with GetSqlString; for every placeholder added there under
            // a condition, the same condition adds a parameter with the same name here.
            List<SqlParameter> param = new List<SqlParameter>();
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                // The month text is bound as a string and compared with a.oper_date as it stands.
                param.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The split and indexes match GetSqlString, so @branch_noN lines up with entry N.
                // Entries are not trimmed one by one, so "01, 02" binds " 02".
                string[] b_no = conditions["branch_no"].ToObject<string>().Trim().Split(',');
                for (int idx = 0; idx < b_no.Length; idx++)
                {
                    param.Add(new SqlParameter("@branch_no" + idx, b_no[idx]));
                }
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" makes the LIKE a prefix match; for example, "1001" becomes
                // "1001%".
                param.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_stock") && !string.IsNullOrEmpty(conditions["item_stock"].ToObject<string>().Trim()))
            {
                // Mirrors the SQL side, which adds @item_stock only for "1", so the bound value is
                // always "1".
                if ((conditions["item_stock"].ToObject<string>().Trim()).Equals("1"))
                {
                    param.Add(new SqlParameter("@item_stock", conditions["item_stock"].ToObject<string>().Trim()));
                }
            }
            return param;
        }
    }
}
