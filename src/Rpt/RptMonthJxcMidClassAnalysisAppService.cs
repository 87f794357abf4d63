/*
 * Builds the SQL for a monthly report over t_da_jxc_month that sums stock-movement quantities and
 * amounts into one row per store and four-character item class prefix, joining item, brand, store
 * and supplier tables. GetSqlString picks one of two query texts by a system setting, fills its
 * {0} placeholder with a WHERE clause built from the request conditions plus store and
 * data-permission filters, and returns the finished text. GetParams reads the same condition keys
 * and produces the @-parameters that WHERE clause refers to, so the two methods must stay in step
 * key by key. GetSumSqlString supplies total expressions over the query's column aliases, and
 * GetDefaultSort names the sort column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Report service whose rows are typed as RptMonthJXCAnalysisDTO. Each column alias produced by
    /// the query and by the total expressions has to line up with that row type.
    /// </summary>
    public class RptMonthJXCMidClassAnalysisAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptMonthJXCAnalysisDTO>
    {
        /// <summary>
        /// Returns the chosen query text with {0} replaced by the WHERE clause. Beyond the existing
        /// notes, diff_cost_amt is opening amount (stock items only) plus pi_amt, mi_amt,
        /// cost_change_amt and oo_cost_amt, minus avg_cost_amt, mo_cost_amt and closing amount. For
        /// example, 100+50+0+0+0-60-0-80 gives 10. nottax_amt divides closing amount by
        /// 1+purchase_tax, so 113 at tax 0.13 gives 100. The avg_profit_amt column already includes
        /// kb_amt2.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each store and class prefix gets one row; kb_sale_amt sums kb_amt2 over its items.
            // Opening and closing quantities and amounts count only items with
            // item_stock='1'. profit_amt is (avg_profit_amt + kb_amt2) divided by (pos_amt +
            // so_amt), and it is 0 when sales total 0. For example, 30 / 120 gives 0.250000.
            string sql = @" SELECT a.branch_no,
                                 t_bd_branch_info.branch_clsno as branch_clsno,
                                 ( select top 1 branch_clsname from t_bd_branch_area where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) 
                                 as branch_clsname, 
                                 
			                   left(b.item_clsno,4) as  item_clsno,
			                    item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = left(b.item_clsno,4)),
                                 branch_name=(select top 1 t_bd_branch_info.branch_name from t_bd_branch_info where t_bd_branch_info.branch_no=a.branch_no),
                                  sum(a.cost_price) as cost_price ,
			                     sum((case when b.item_stock='1' then isnull(init_qty,0) else 0 end )) as init_qty ,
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
                                 --isnull(sum (a.avg_profit_amt),0) as avg_profit_amt, 
                                 (sum(isnull(a.avg_profit_amt,0))+sum(isnull(a.kb_amt2,0))) as avg_profit_amt,
                                 sum((case when b.item_stock='1' then isnull(settle_qty,0) else 0 end )) as settle_qty,  
			                     sum((case when b.item_stock='1' then isnull(settle_amt,0) else 0 end )) as settle_amt,  
 			                     sum((case when b.item_stock='1' then isnull(settle_amt2,0) else 0 end )) as settle_amt2,  
                                 sum((case when b.item_stock='1' then isnull((settle_amt/(1+isnull(b.purchase_tax,0))),0 ) else 0 end )) as nottax_amt,
			                     isnull(sum (a.pos_price ),0) as pos_price,
			                     isnull(sum (a.mo_qty),0) as mo_qty,   
                                 isnull(sum (a.mo_amt),0) as mo_amt, 
			                     isnull(sum (a.pos_qty),0) as pos_qty,
                                 isnull(sum (a.pos_amt),0) as pos_amt,
                                 isnull(sum (cost_change_amt),0) as cost_change_amt,
                                 isnull(SUM(isnull(a.oo_cost_amt,0)),0) as oo_cost_amt,
                                 isnull(SUM(isnull(a.mo_cost_amt,0)),0) as mo_cost_amt,
                                 isnull(SUM(isnull(a.mi_qty,0) * isnull(a.cost_price,0)),0) as mi_cost_amt,
                                 isnull(SUM(((case when b.item_stock='1' then isnull(a.init_amt,0) else 0 end ) + a.pi_amt + a.mi_amt + a.cost_change_amt + isnull(a.oo_cost_amt,0) 
										- a.avg_cost_amt  - isnull(a.mo_cost_amt,0) ) - (case when b.item_stock='1' then isnull(a.settle_amt,0) else 0 end) ),0) as diff_cost_amt, 
                                 isnull(sum (cost_change_amt),0) as adj_amt, 
                                 isnull(sum ((case when b.item_stock='1' then isnull(a.settle_amt,0) else 0 end)- ((case when b.item_stock='1' then isnull(a.init_amt,0) else 0 end)+a.pi_amt - a.avg_cost_amt +a.mi_amt - a.mo_amt + a.oo_amt)),0) as compute_settle_amt
                                 , kb_sale_amt=SUM(isnull(a.kb_amt2,0))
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
 GROUP BY a.branch_no,branch_name, left(b.item_clsno,4) ,branch_clsno";

            // Setting jxc_settle_amt2_new falls back to "0" here. Only the exact value "1"
            // switches to the second query text, and any other value keeps the first.
            bool isUesPriceSet = _sysSetSrv.GetSystemValByVarId("jxc_settle_amt2_new", "0", true) == "1";
            if (isUesPriceSet)
            {
                // Same columns, joins and grouping as the first text, apart from settle_amt2 and
                // one extra join. For stock items, settle_amt2 here is settle_qty times the store
                // price from t_pc_branch_price for that store and item, falling back to
                // b.sale_price when there is no store price. For example, 5 units at 12.00 give
                // 60.00. Keep both texts in step, including the {0} placeholder, so that the WHERE
                // clause and the total expressions fit either one.
                sql = @" SELECT a.branch_no,
                                 t_bd_branch_info.branch_clsno as branch_clsno,
                                 ( select top 1 branch_clsname from t_bd_branch_area where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) 
                                 as branch_clsname, 
                                 
			                   left(b.item_clsno,4) as  item_clsno,
			                    item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = left(b.item_clsno,4)),
                                 branch_name=(select top 1 t_bd_branch_info.branch_name from t_bd_branch_info where t_bd_branch_info.branch_no=a.branch_no),
                                  sum(a.cost_price) as cost_price ,
			                     sum((case when b.item_stock='1' then isnull(init_qty,0) else 0 end )) as init_qty ,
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
                                 --isnull(sum (a.avg_profit_amt),0) as avg_profit_amt, 
                                 (sum(isnull(a.avg_profit_amt,0))+sum(isnull(a.kb_amt2,0))) as avg_profit_amt,
                                 sum((case when b.item_stock='1' then isnull(settle_qty,0) else 0 end )) as settle_qty,  
			                     sum((case when b.item_stock='1' then isnull(settle_amt,0) else 0 end )) as settle_amt,  
 			                     sum((case when b.item_stock='1' then isnull((isnull(pc.sale_price,b.sale_price)*settle_qty),0) else 0 end )) as settle_amt2,  
                                 sum((case when b.item_stock='1' then isnull((settle_amt/(1+isnull(b.purchase_tax,0))),0 ) else 0 end )) as nottax_amt,
			                     isnull(sum (a.pos_price ),0) as pos_price,
			                     isnull(sum (a.mo_qty),0) as mo_qty,   
                                 isnull(sum (a.mo_amt),0) as mo_amt, 
			                     isnull(sum (a.pos_qty),0) as pos_qty,
                                 isnull(sum (a.pos_amt),0) as pos_amt,
                                 isnull(sum (cost_change_amt),0) as cost_change_amt,
                                 isnull(SUM(isnull(a.oo_cost_amt,0)),0) as oo_cost_amt,
                                 isnull(SUM(isnull(a.mo_cost_amt,0)),0) as mo_cost_amt,
                                 isnull(SUM(isnull(a.mi_qty,0) * isnull(a.cost_price,0)),0) as mi_cost_amt,
                                 isnull(SUM(((case when b.item_stock='1' then isnull(a.init_amt,0) else 0 end ) + a.pi_amt + a.mi_amt + a.cost_change_amt + isnull(a.oo_cost_amt,0) 
										- a.avg_cost_amt  - isnull(a.mo_cost_amt,0) ) - (case when b.item_stock='1' then isnull(a.settle_amt,0) else 0 end) ),0) as diff_cost_amt, 
                                 isnull(sum (cost_change_amt),0) as adj_amt, 
                                 isnull(sum ((case when b.item_stock='1' then isnull(a.settle_amt,0) else 0 end)- ((case when b.item_stock='1' then isnull(a.init_amt,0) else 0 end)+a.pi_amt - a.avg_cost_amt +a.mi_amt - a.mo_amt + a.oo_amt)),0) as compute_settle_amt
                                 , kb_sale_amt=SUM(isnull(a.kb_amt2,0))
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
 GROUP BY a.branch_no,branch_name, left(b.item_clsno,4) ,branch_clsno";
            }
            //组织查询条件
            //查询已设置的条件
            StringBuilder wherebuilder = new StringBuilder();
            // These four conditions are appended on every call, so the builder is never empty and
            // the final clause always begins with WHERE 1=1 followed by them.
            wherebuilder.Append(" AND b.item_no = a.item_no");
            // Excludes items whose class code is shorter than four characters, so each grouped
            // left(b.item_clsno,4) prefix is a full four characters long.
            wherebuilder.Append(" AND len(b.item_clsno) >= 4");
            wherebuilder.Append(" AND t_bd_branch_info.branch_no =a.branch_no ");
            wherebuilder.Append(" AND c.item_brand=b.item_brand");
            //月份
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                // Exact match of oper_date against the trimmed month string. GetParams binds
                // @month under the same condition.
                wherebuilder.Append(" AND a.oper_date = @month");
            }
            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                //支持多门店查询
                var _nos = conditions["branch_no"].ToObject<string>().Trim();
                // Each comma-separated store number gets its own indexed parameter name. For
                // example, "001,002" becomes "@branch_no0,@branch_no1,", and the trailing comma is
                // then cut. GetParams splits the same string the same way, so @branch_noN holds
                // the Nth entry.
                var _nosArray = _nos.Split(',');
                _nos = "";
                for (int _i = 0; _i < _nosArray.Length; _i++)
                {
                    // Entries are not trimmed one by one. An empty entry, such as the one after a
                    // trailing comma in "001,", still gets a name, and GetParams binds it to an
                    // empty string.
                    _nos = $"{_nos}@branch_no{_i},";
                }
                _nos = _nos.TrimEnd(',');
                // The IN list holds only parameter names. The store numbers themselves travel as
                // parameter values.
                wherebuilder.Append($" AND a.branch_no in ({_nos}) ");
            }
            //商品
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Prefix match, because GetParams appends % to the value. For example, "1001"
                // matches any item number starting with 1001. A % or _ inside the value also acts
                // as a wildcard.
                wherebuilder.Append(" AND a.item_no like @item_no ");
            }
            //供应商
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                // The supplier matched is the store-specific main supplier from
                // t_bd_branch_mainsup when one exists, otherwise the item's main_supcust. The
                // inner join keeps only suppliers whose supcust_flag is 'S', even when no supplier
                // filter is given.
                wherebuilder.Append(" AND cc.supcust_no LIKE @sup_no");
            }

            //小类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Filters on the item's full class code by prefix, not on the four-character
                // prefix used for grouping. A longer code such as "010203" therefore narrows to
                // part of a group.
                wherebuilder.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            //经营区域
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // A store with no class code is compared as an empty string. It can match only an
                // empty pattern, and empty conditions are skipped, so such stores drop out
                // whenever this filter is set.
                wherebuilder.Append(" AND isnull(t_bd_branch_info.branch_clsno, '') like @branch_area ");
            }

            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Prefix match on the brand code, with a null brand treated as an empty string, as
                // in the area filter.
                wherebuilder.Append(" AND isnull(c.item_brand, '') like @item_brand ");
            }

            //进销存显示库存商品
            if (conditions.ContainsKey("item_stock") && !string.IsNullOrEmpty(conditions["item_stock"].ToObject<string>().Trim()))
            {
                //只能勾选，不能不选
                if (conditions["item_stock"].ToObject<string>().Trim().Equals("1"))
                {
                    // Only the value "1" adds this filter. Any other non-empty value adds nothing,
                    // so the report then includes non-stock items too. GetParams binds @item_stock
                    // under the same "1" test.
                    wherebuilder.Append(" AND b.item_stock = @item_stock ");
                }
            }
            //剔除m配货中心的样品和淘汰
            if (conditions.ContainsKey("eliminate") && !string.IsNullOrEmpty(conditions["eliminate"].ToObject<string>().Trim()))
            {
                // The filter is added only when the condition is present, non-empty and not "1".
                // It then drops items whose sale_flag is '2'. The value "1" or a missing condition
                // keeps them, and no parameter is needed because the literal is in the text.
                if (!conditions["eliminate"].ToObject<string>().Trim().Equals("1"))
                {
                    wherebuilder.Append(" AND b.sale_flag<>'2' ");
                }
            }



            //数据权限
            string branch_where = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The returned text is appended as is, after the other AND clauses, so it has to be
            // either empty or start with its own AND. It is built against alias a and column
            // branch_no.
            wherebuilder.Append(branch_where);


            //条件，默认权限
            var isOpenPriceGrant = UsePriceDataAuthorization();
            Domain.Admin.Contract.DataRightType type;
            string controlClsNoStr;
            // type says whether the operator's data right is by brand or by item class.
            // controlClsNoStr is placed straight into an IN list below, so it must already be a
            // comma-separated list of SQL literals.
            bool hasDataRight = CheckDataGrant(currentOperId, out type, out controlClsNoStr);
            // The brand and class filters apply only when price data authorization is switched on.
            // When it is off, no data-right filter is added at all.
            if (isOpenPriceGrant)
            {
                //大类权限
                if (hasDataRight)
                {
                    if (type == Domain.Admin.Contract.DataRightType.Barnd) //品牌权限
                    {
                        // When brand_one_level_6bit is "1", brands match the allowed list exactly.
                        // Otherwise a brand matches if its first two or its first one character
                        // are in the list. For example, brand "1003" passes with "10" or with "1"
                        // in the list.
                        var brandOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandOneLevel == "1")
                            wherebuilder.AppendFormat(" AND (b.item_brand IN({0})) ", controlClsNoStr);
                        else
                            wherebuilder.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", controlClsNoStr);
                    }
                    else if (type == Domain.Admin.Contract.DataRightType.ItemCls) //商品类型权限
                    {
                        // Same one- or two-character prefix rule, applied to the item class code.
                        // For example, class "0102" passes with "01" or with "0" in the list.
                        wherebuilder.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", controlClsNoStr);
                    }
                }
                else
                {
                    // Always false, so the query returns no rows at all when authorization is on
                    // but the operator has no data right. An empty report comes back instead of an
                    // error.
                    wherebuilder.Append(" AND 1=2"); //表示没有权限，应该报错，或者返回空值
                }
            }

            // Because the four fixed conditions are always appended, the empty-string branch is
            // never taken here. The resulting text reads like " WHERE 1=1  AND b.item_no =
            // a.item_no ...".
            string whereString = wherebuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", wherebuilder.ToString()) : "";

            //添加select
            string newSql = string.Format(sql, whereString);
            // string.Format treats every brace as a placeholder. The query texts must therefore
            // contain no literal { or } other than {0}, or formatting throws a FormatException.
            return newSql;
        }

        /// <summary>
        /// Each expression sums one alias produced by the query, so the names must match the
        /// aliases in both query texts. cost_price, pos_price, adj_amt, compute_settle_amt and
        /// profit_amt are not summed here, so totals for them come from nowhere in this list.
        /// </summary>
        protected override string GetSumSqlString()
        {
            //业务自定义字段汇总语句
            return @"SUM(init_qty) AS init_qty,SUM(init_amt) AS init_amt,SUM(init_amt2) AS init_amt2,SUM(pi_qty) AS pi_qty,
SUM(pi_amt) AS pi_amt,SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(pos_qty) AS pos_qty,SUM(pos_amt) AS pos_amt,
SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_cost_amt_notax) AS avg_cost_amt_notax,SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,
SUM(oo_qty) AS oo_qty,SUM(oo_amt) AS oo_amt,SUM(settle_qty) AS settle_qty,SUM(settle_amt) AS settle_amt,SUM(settle_amt2) AS settle_amt2,
SUM(cost_change_amt) AS cost_change_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(nottax_amt) AS nottax_amt,
SUM(mo_cost_amt) AS mo_cost_amt,SUM(mi_cost_amt) AS mi_cost_amt,SUM(oo_cost_amt) AS oo_cost_amt,SUM(diff_cost_amt) AS diff_cost_amt,SUM(kb_sale_amt) AS kb_sale_amt";
        }

        /// <summary>
        /// Orders rows by the store's class code alias from the query. Rows of stores in the same
        /// class keep no defined order among themselves.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_clsno";
        }

        /// <summary>
        /// Mirrors the condition checks in GetSqlString key by key and trims values the same way.
        /// Each parameter is added exactly when its placeholder was written into the WHERE clause,
        /// because a placeholder without a value, or a mismatched name, makes the query fail.
        /// </summary>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> sqlParameters = new List<System.Data.SqlClient.SqlParameter>();

            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                // The month travels as the trimmed string and is compared to oper_date in SQL. Its
                // format therefore has to match what that column holds.
                sqlParameters.Add(new System.Data.SqlClient.SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trims and splits in the same order as GetSqlString, so index _i here names the
                // same entry as @branch_no{_i} there.
                var _nosArray = conditions["branch_no"].ToObject<string>().Trim().Split(',');
                for (int _i = 0; _i < _nosArray.Length; _i++)
                {
                    sqlParameters.Add(new System.Data.SqlClient.SqlParameter("@branch_no" + _i, _nosArray[_i]));
                }
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The appended % turns the LIKE into a prefix match. The same suffix is added for
                // supplier, class, area and brand below.
                sqlParameters.Add(new System.Data.SqlClient.SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new System.Data.SqlClient.SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new System.Data.SqlClient.SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new System.Data.SqlClient.SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new System.Data.SqlClient.SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            //进销存显示库存商品
            if (conditions.ContainsKey("item_stock") && !string.IsNullOrEmpty(conditions["item_stock"].ToObject<string>().Trim()))
            {
                //只能勾选，不能不选
                if (conditions["item_stock"].ToObject<string>().Trim().Equals("1"))
                {
                    // The bound value is always "1", since this branch runs only for that value,
                    // matching the b.item_stock = @item_stock clause.
                    sqlParameters.Add(new System.Data.SqlClient.SqlParameter("@item_stock", conditions["item_stock"].ToObject<string>().Trim()));
                }
            }

            // The list is empty when no condition is set. The eliminate filter and the permission
            // filters use literals or inserted lists, so they never add entries here.
            return sqlParameters;
        }
    }
}
