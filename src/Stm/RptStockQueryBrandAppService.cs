/*
 * Builds the by-brand stock report query and its parameters. GetSqlString assembles one T-SQL
 * SELECT over t_im_branch_stock with item, branch, brand, class, outstanding-quantity, optional
 * price and optional in-transit joins, and leaves a "{0}" placeholder that is then filled with a
 * WHERE clause built from the report conditions, branch rules and data rights. GetParams must add
 * a SqlParameter for exactly the @-names that GetSqlString writes, so both test each condition the
 * same way. GetSumSqlString and GetDefaultSort supply the totals expression and the sort column to
 * BaseReportAppService. SupGrantFlag separately reads an operator's sup_grant_flag.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EvmetorAdmin = EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 库存查询-按品牌查询报表
    /// </summary>
    public class RptStockQueryBrandAppService : BaseReportAppService<RptStockQueryBrandDTO>
    {
        /// <summary>
        /// SysSettingService
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();
        /// <summary>
        /// Only used for SuperGrant_flag in GetSqlString; the stock-right checks use their own
        /// OperGrantService instance.
        /// </summary>
        private IOperGrantService operGntSrv = new OperGrantService();

        /// <summary>
        /// Returns finished SQL text, with all operator flags and branch numbers written in as
        /// quoted literals, so SQL Server evaluates the permission CASE branches as constants. User
        /// filters are left as @-parameters whose values come from GetParams.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";

            // The flags are kept as "0"/"1" strings because they are concatenated into the SQL
            // CASE expressions as literals such as '1'.
            string branchCountAuth = "0";  // 只能查看自己的库存
            string otherBranchCountAuth = "0";  //是否可以查看其他门店的库存
            string areaCountAuth = "0";  //是否是区域经理登录
            string currBranchNo = currentBranchNo; // 用户的门店
            string currOperId = currentOperId;

            // 判断是否是区域经理登录
            areaCountAuth = isAreaLogin ? "1" : "0";
            // These two rights decide which stock rows contribute their quantity and which
            // contribute 0 in stock_qty, large_qty and sum_stock_qty.
            OperGrantService operGrantServ = new OperGrantService();
            bool hasStockRight = operGrantServ.HasStockRight(currOperId);
            bool hasOtherStockRight = operGrantServ.HasOtherStockRight(currOperId);

            // 查询权限判断
            // 区域经理等其他人员查看权限不进行判断

            if (hasStockRight) { branchCountAuth = "1"; }
            if (hasOtherStockRight) { otherBranchCountAuth = "1"; }

            // Both settings default to "0". A value of "1" for add_onthewaystock adds the OTW join
            // and the in-transit columns, and a value of "1" for add_salebaseprice adds the price
            // join and a real stpos_amt.
            string onTheWayStock = this.SysSettingSrv.GetSystemValByVarId("add_onthewaystock", "0", true);
            string saleBasePrice = this.SysSettingSrv.GetSystemValByVarId("add_salebaseprice", "0", true);

            // Appended directly after the INNER JOIN to t_bd_branch_info, so any condition placed
            // here becomes part of that join's ON clause. The default "\n" adds nothing.
            var branchTradeTypeApp = "\n";
            var lookFranchiseStock = this.SysSettingSrv.GetSystemValByVarId("Look_Franchise_Stock", "0", true);
            // The trade type restriction applies only when Look_Franchise_Stock is "0". A current
            // trade type of "8" sees only its own branch, and only if that branch is also type
            // '8'. Types "0" and "1" get no restriction. Any other type, for example "2", has all
            // type '8' branches removed.
            if (lookFranchiseStock == "0")
            {
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0" && currentBranchTradeType != "1")
                {
                    branchTradeTypeApp = "\n AND info.trade_type <> '8' \n";
                }
                if (currentBranchTradeType == "8")
                {
                    branchTradeTypeApp = string.Format("\n AND info.trade_type = '8' AND info.branch_no='{0}' \n", currentBranchNo);
                }
            }

            // For stock_qty, operator '1001' gets a plain sum. For anyone else on an area login,
            // every row counts only if branchCountAuth is '1'. Otherwise, rows whose first four
            // branch characters equal the current branch use branchCountAuth and all other rows
            // use otherBranchCountAuth. Example: branch '0001' with only the own-stock right: a
            // row for '000102' adds its qty and a row for '0002' adds 0.
            var sbSql = new StringBuilder();
            // The amounts use avg_cost, which is replaced by 0 when the current trade type is '8',
            // Look_Franchise_Stock is '1' and the row's branch is not type '8'. nottax_amt divides
            // each row amount by 1 plus purchase_tax, with a null tax read as 0. large_qty follows
            // the same rights as stock_qty but converts each row to purchase units: a stock of 24
            // with a purchase_spec of 6 gives 4, and a spec of 1 or ≤0 keeps 24.
            sbSql.Append(@"                                        
                    SELECT
                    item_brand = i.item_brand,                         
                    item_brandname = b.item_brandname,   
                      
                    stock_qty = 
                    case when '" + currOperId + @"' <> '1001' then
                        case '" + areaCountAuth + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + branchCountAuth + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + currBranchNo + @"'
                                then  case '" + branchCountAuth + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                else  case '" + otherBranchCountAuth + @"' when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                end
                                )
                        end
                    else sum(s.stock_qty)
                    end,
                    stock_amt = SUM(s.stock_qty*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + lookFranchiseStock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end)),   
                    nottax_amt = SUM((s.stock_qty*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + lookFranchiseStock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end))/(1+isnull(i.purchase_tax,0))), 
                    --large_qty = SUM(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END),                        
                    large_qty = 
                        case when '" + currOperId + @"' <> '1001' then
                        case '" + areaCountAuth + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + branchCountAuth + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + currBranchNo + @"'
                                then  case '" + branchCountAuth + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                when '0' then 0 end 
                                else  case '" + otherBranchCountAuth + @"' when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end 
                                end
                                )
                        end
                    else sum((CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END))
                    end,
                    jcstock_amt = SUM(ISNULL(jc.jcstock_qty,0)*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + lookFranchiseStock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end)),  
                    jcstock_qty = SUM(ISNULL(jc.jcstock_qty,0)),");

            // stpos_amt refers to alias p, which exists only when the same setting adds the
            // t_pc_branch_price join below. These two checks must stay in step.
            if (saleBasePrice == "1")
                sbSql.Append(@"stpos_amt = SUM(s.stock_qty*p.sale_price),");
            else
                sbSql.Append(@"stpos_amt = 0.0000,");

            // on_the_way_qty comes from the OTW subquery joined below under the same setting.
            // sum_stock_qty adds stock and in-transit quantity under the same rights as stock_qty,
            // except that a missing stock right zeroes only the stock part, so in-transit quantity
            // is still counted.
            if (onTheWayStock == "1")
            {
                sbSql.Append(@"on_the_way_qty = sum(isnull(on_the_way_qty,0)),     --在途库存
                    --合计库存
                    sum_stock_qty = 
                    case when '" + currOperId + @"' <> '1001' then
                        case '" + areaCountAuth + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + branchCountAuth + @"'  when '1' then sum(s.stock_qty + isnull(on_the_way_qty,0))
                                                when '0' then sum(isnull(on_the_way_qty,0)) end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + currBranchNo + @"'
                                then  case '" + branchCountAuth + @"'  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                else   case '" + otherBranchCountAuth + @"' when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                end
                                )
                        
                        end
                    else sum(s.stock_qty + isnull(on_the_way_qty,0))
                    end ");
            }
            else
            {
                // Typed zeros keep the same output columns whether or not in-transit stock is
                // enabled.
                sbSql.Append(" on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0) ");
            }


            // Subquery jc gives, per branch and item, the outstanding quantity limit_qty minus
            // real_qty from sell_way 'A' rows. Plain items count as they are, component items of
            // combine_sta 1/2/3 items count directly, combine_sta '4' links move the quantity to
            // the main item divided by item_qty (12 becomes 2 when item_qty is 6), and element
            // rows expand to components multiplied by item_qty. Totals of zero are dropped in the
            // join, so ISNULL turns them into 0.
            sbSql.Append(@" FROM t_im_branch_stock s  with(nolock)
                    LEFT JOIN
						 (
						  SELECT t.branch_no, t.item_no, convert(numeric(16,4),sum(jcqty)) as jcstock_qty FROM
						 (
						 --普通管理库存的商品
							SELECT a.branch_no, a.item_no, limit_qty - isnull(real_qty,0) as jcqty
							FROM t_rm_tend_luggage_info a   with(nolock) WHERE NOT EXISTS(SELECT 1 FROM t_bd_item_combsplit b   with(nolock) WHERE a.item_no = b.item_no)
							   and stock_flag='1' and sell_way='A'
							UNION ALL
							 
							--捆绑商品、制单拆分、制单组合的成份商品
							SELECT a.branch_no, a.item_no, limit_qty - isnull(real_qty,0) as jcqty
							FROM t_rm_tend_luggage_info a   with(nolock) 

							where sell_way='A'
								AND EXISTS(SELECT 1 FROM  t_bd_item_combsplit d  with(nolock)
 														 INNER JOIN t_bd_item_info b with(nolock) ON b.item_no = d.comb_item_no 
  																		AND (b.combine_sta = '1'  or b.combine_sta = '2' or b.combine_sta = '3') 
 							 WHERE d.item_no = a.item_no)

							UNION ALL
								
						--自动转货转为主商品	   
							SELECT a.branch_no, c.comb_item_no as item_no, (limit_qty - isnull(real_qty,0)) / (case when c.item_qty > 0 then c.item_qty ELSE 1 END) as jcqty
							FROM t_rm_tend_luggage_info a   with(nolock)  INNER JOIN t_bd_item_info b   with(nolock)  ON b.item_no = a.item_no 
															LEFT JOIN t_bd_item_combsplit c   with(nolock)  ON b.item_no = c.item_no
															INNER JOIN t_bd_item_info d   with(nolock)  ON d.item_no = c.comb_item_no AND d.combine_sta = '4' where sell_way='A'
																 
											
							union all
																 
						--混售商品转化为成份商品库存
							SELECT a.branch_no, c.item_no as item_no, (limit_qty - isnull(real_qty,0)) * (case when c.item_qty > 0 then c.item_qty ELSE 1 END) as jcqty
								FROM t_rm_tend_luggage_info a   with(nolock)  INNER JOIN t_bd_item_element c   with(nolock)  ON c.comb_item_no = a.item_no AND c.branch_no = LEFT(a.branch_no,4) where sell_way='A'
							) t
								GROUP by branch_no, item_no
						) jc ON s.item_no = jc.item_no AND s.branch_no = jc.branch_no AND jc.jcstock_qty <> 0
                    INNER JOIN t_bd_item_info i   with(nolock)  ON i.item_no = s.item_no 
                    INNER JOIN t_bd_branch_info info   with(nolock)  ON info.branch_no=left(s.branch_no,4)  "
                    + branchTradeTypeApp);

            // An INNER join, so stock rows with no price row for that branch and item are left out
            // of the report when price-based amounts are on.
            if (saleBasePrice == "1")
                sbSql.Append(@" INNER JOIN t_pc_branch_price p  with(nolock) ON p.branch_no = info.branch_no AND p.item_no = s.item_no ");

            // b supplies item_brandname and the brand data-right test, and c is needed by the
            // class data-right test. Both are left joins, so items without a brand or class stay
            // in the report.
            sbSql.Append(@"
                    LEFT JOIN t_bd_item_cls c   with(nolock) ON  c.item_clsno = i.item_clsno 
                    LEFT JOIN t_bd_item_brand b   with(nolock) ON b.item_brand = i.item_brand ");


            // OTW sums real_qty minus order_qty for approved DO lines from the last 14 days where
            // real exceeds order. It excludes sheets referenced by an MD '-' sheet with nonzero
            // order_status, and sheets whose voucher is an MD '+' sheet. It also adds approved MD
            // '-' lines credited to d_branch_no. A DO sheet referenced by any MD '-' sheet is
            // credited to its branch_no prefix, and otherwise to branch_no when that is four
            // characters long, else to d_branch_no. "{0}" marks where the WHERE clause goes.
            if (onTheWayStock == "1")
                sbSql.Append(@"  LEFT JOIN (
                                    select branchNo,item_no,
                                        sum((isnull(real_qty,0) - ISNULL(order_qty,0))) as on_the_way_qty
                                    from
                                    (
                                    select m.sheet_no,branch_no,d_branch_no,
                                                --case when len(branch_no)=4 then left(branch_no,4) else left(d_branch_no,4) end branchNo,
                                                case when (select count(mm.sheet_no) 
                                                        from t_im_sheet_master mm   with(nolock) 
                                                        where mm.voucher_no = m.sheet_no and mm.trans_no = 'MD' and mm.db_no = '-'
                                                        )>0 
                                                then LEFT(m.branch_no,4) 
                                                else
                                                    case when len(branch_no)=4 then left(branch_no,4) else left(d_branch_no,4) end
                                                end as branchNo,
                                                oper_date,work_date,
                                    item_no,order_qty,real_qty,large_qty,
                                    num1,item_barcode
                                    from t_im_sheet_master m   with(nolock) 
                                    inner join t_im_sheet_detail d   with(nolock) on m.sheet_no = d.sheet_no
                                    where trans_no = 'DO' and approve_flag = '1' 
                                    and ISNULL(order_qty,0)<ISNULL(real_qty,0)  --少收情况或者未收情况
                                    and work_date>=DATEADD(day,-14,GETDATE())  --取最近两个礼拜
                                    and m.sheet_no not in  
                                    (
                                        select voucher_no from t_im_sheet_master m   --剔除少收情况的MD已经入库情况（产生回调）
                                        inner join t_im_sheet_detail d on m.sheet_no = d.sheet_no
                                        where trans_no = 'MD' and m.db_no = '-' and order_status <> 0
                                        union all
										select sheet_no from t_im_sheet_master   with(nolock)  --过滤掉引用差异单MD(+)的直调出库单（因引用MD(+)单据产生的DO单据，直调入库单，不可以引用刚刚产生的DO单据，因产生差异单已经多收了，无需显示在途库存）
										where voucher_no in 
										(
										select sheet_no
										from t_im_sheet_master m
										where trans_no = 'MD' and db_no = '+'
										)
                                    )

                                    union all

                                    select m.sheet_no,branch_no,d_branch_no,
                                            left(d_branch_no,4) as branchNo,
                                            oper_date,work_date,
                                    item_no,order_qty,real_qty,large_qty,
                                    num1,item_barcode 
                                    from t_im_sheet_master m   with(nolock) 
                                    inner join t_im_sheet_detail d   with(nolock) on m.sheet_no = d.sheet_no
                                    where trans_no = 'MD' and m.db_no = '-' and approve_flag = '1'
                                        and order_status <> '0'
                                        and ISNULL(order_qty,0)<ISNULL(real_qty,0)  --少收情况或者未收情况
                                        and work_date>=DATEADD(day,-14,GETDATE())  --取最近两个礼拜
                                        )temp
 
                                        group by branchNo,item_no
                                ) OTW on OTW.branchNo = info.branch_no and OTW.item_no = s.item_no 
                  
                    {0}");
            else
                sbSql.Append(@" {0} ");

            // One result row per brand code and name. It comes after the "{0}" placeholder so the
            // WHERE clause lands before GROUP BY.
            sbSql.Append(" GROUP BY i.item_brand,b.item_brandname ");

            // sql still holds the "{0}" placeholder at this point. It is filled by string.Format
            // at the end, so the SQL text must contain no other braces.
            sql = sbSql.ToString();

            // Each fragment starts with AND, because it is appended after "WHERE 1=1 AND
            // i.item_stock = '1'".
            StringBuilder sbWhere = new StringBuilder();

            // This is a prefix match, because GetParams appends '%'. For example, "0001" also
            // matches sub-branches such as "000101".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND s.branch_no LIKE @branch_no");
            }

            // ISNULL turns a missing branch class into '', which never matches a non-empty prefix
            // pattern, so those branches are filtered out.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND i.item_clsno LIKE @item_clsno");
            }

            // With brand_one_level_6bit set to "1" the brand must match exactly. Otherwise it is a
            // prefix match. GetParams reads the same setting to decide whether to add '%'.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                var brandOneLev6Bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brandOneLev6Bit == "1")
                {
                    sbWhere.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    sbWhere.Append(" AND i.item_brand LIKE @item_brand");
                }
            }


            // Both stock bounds apply to each stock row before grouping, not to the brand totals.
            // They are added only when the value is non-empty and converts to a decimal.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()) &&
                 conditions["stock_less"].ToObject<decimal?>().HasValue)
            {
                sbWhere.Append(" AND s.stock_qty < @stock_less");
            }

            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()) &&
               conditions["stock_more"].ToObject<decimal?>().HasValue)
            {
                sbWhere.Append(" AND s.stock_qty > @stock_more");
            }


            // When there is no outstanding quantity, jc is null and the OR falls back to stock_qty
            // alone.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                sbWhere.Append(" AND (s.stock_qty <> 0 or jc.jcstock_qty <> 0) ");
            }

            // Only an explicit false removes sale_flag '2' items, and a missing key applies no
            // filter. The price row's flag is used when the price join exists, otherwise the
            // item's flag.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                if (saleBasePrice == "1")
                    sbWhere.Append(" AND p.sale_flag <> '2' ");
                else
                    sbWhere.Append(" AND i.sale_flag <> '2' ");
            }
            {

                // Look_Other_Stock widens a non-header branch's view in the branch rules below,
                // and bSuper lets branch '0000' see every branch.
                bool bLookOtherStock = ("1" == this.SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0", true));
                bool bSuper = operGntSrv.SuperGrant_flag(currentOperId);
                // 增加门店权限判定

                if (currentOperId != "1001")
                {
                    // The result is inserted inside IN(...), so it must be a list of SQL values.
                    string strSqlBranchCheck = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

                    if (isAreaLogin)
                    {
                        // An area login sees only the granted branches that are under header
                        // '0000' and are not trade type '1'.
                        sbWhere.Append(" AND info.branch_no IN(" + strSqlBranchCheck + ") and info.branch_header='0000' and info.trade_type!='1' ");
                    }
                    else
                    {
                        //可以查看另外的总部门店的库存
                        //当前门店为总部且没有查看所有门店的权限，则只能查看总部的
                        if (currentBranchNo == "0000")
                        {
                            // Without the super grant, branch '0000' is limited to branches under
                            // header '0000' with trade type not '1'. With the super grant no
                            // branch filter is added.
                            if (!bSuper)
                            {
                                sbWhere.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                            }
                        }
                        else
                        {
                            // A header branch sees the branches it heads, and also itself when its
                            // own trade type is '1'.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                //总部替仓，直调，门店帮配、安装、增值
                                sbWhere.Append(" and info.branch_no in (select branch_no from t_bd_branch_info   with(nolock) where branch_header='" + currentBranchNo + @"' or ( trade_type='1' and branch_no='" + currentBranchNo + @"')) ");
                            }
                            else
                            {
                                // When the current branch's header is '0000', every branch except
                                // '0000' with trade type not '1' is visible. In every case,
                                // branches that share the current branch's header and are not type
                                // '1' are also visible.
                                if (bLookOtherStock)
                                {
                                    // 判断：当前门店为总部，则查看自营门店，否则查看当前门店与总部下的门店
                                    sbWhere.Append(" and (('0000'=(select branch_header from t_bd_branch_info   with(nolock) where branch_no='" + currentBranchNo + @"') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + @"')))");
                                }
                                else
                                {
                                    // info.branch_no holds the four-character branch, so this
                                    // covers all stock locations whose number starts with the
                                    // current branch.
                                    sbWhere.Append(" and info.branch_no = '" + currentBranchNo + @"' ");
                                }
                            }
                        }
                    }
                }
            }
            // CheckDataGrant is always called, but its result is applied only when price data
            // authorization is on.
            bool bUsePriceDataAuth = this.UsePriceDataAuthorization();

            DataRightType rightTyp;
            string authContants = "";
            // 同时满足权限控制
            bool bGrant = CheckDataGrant(currentOperId, out rightTyp, out authContants);
            if (bUsePriceDataAuth)
            {

                // No grant empties the report through 1=2. Right types other than Brand and
                // ItemCls add no filter.
                if (bGrant)
                {
                    if (rightTyp == DataRightType.Brand)
                    {
                        // authContants is inserted into IN(...) as given. In 6-bit mode the whole
                        // brand code must be listed. Otherwise the brand's first two characters or
                        // its first character must be listed.
                        var brandOneLev6Bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandOneLev6Bit == "1")
                            sbWhere.AppendFormat(" AND (b.item_brand IN({0})) ", authContants);
                        else
                            sbWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", authContants);
                    }
                    else if (rightTyp == DataRightType.ItemCls)
                    {
                        // Items without a class have a null c.item_clsno, which fails both IN
                        // tests, so they are excluded.
                        sbWhere.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", authContants);
                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }

            }

            // Only items with item_stock '1' are ever reported.
            var whereConditions = string.Format(" WHERE 1=1 AND i.item_stock = '1' {0}", sbWhere.ToString());
            // Fills the "{0}" placeholder left in sql with the finished WHERE clause.
            var sqlResult = string.Format(sql, whereConditions);

            return sqlResult;
        }


        /// <summary>
        /// Totals use the result column aliases. on_the_way_qty and sum_stock_qty have no total.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(nottax_amt) AS nottax_amt,SUM(stpos_amt) AS stpos_amt ";
        }


        /// <summary>
        /// Each parameter is added under the same test GetSqlString uses for its fragment, so every
        /// @-name in the SQL gets exactly one value.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            var sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' turns the LIKE into a prefix match.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // This must read the same setting as GetSqlString, because the exact match expects
                // no '%'.
                var brandOneLev6Bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brandOneLev6Bit == "1")
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + '%'));
                }
            }


            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()) &&
                 conditions["stock_less"].ToObject<decimal?>().HasValue)
            {
                // Passed as a decimal so the comparison with stock_qty is numeric.
                sqlParams.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
            }

            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()) &&
               conditions["stock_more"].ToObject<decimal?>().HasValue)
            {
                sqlParams.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
            }



            return sqlParams;
        }

        protected override string GetDefaultSort()
        {
            // Names a result column, so it must stay one of the aliases the SELECT produces.
            return "item_brand";
        }


        /// <summary>
        ///  1=补货此商品一定要二级部门确认，0=补货此商品三级部门可直接确认
        /// </summary>
        /// <param name="CurrentOperId"></param>
        /// <returns></returns>
        public string SupGrantFlag(string CurrentOperId)
        {
            // Stays "0" when no operator row matches.
            string supGrantFlag = "0";
            var tSysOperator = this.Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == CurrentOperId);
            if (tSysOperator != null)
            {
                supGrantFlag = tSysOperator.sup_grant_flag;
            }

            // Operator '1001' always gets "0", whatever is stored for it.
            if (CurrentOperId == "1001")
            {
                supGrantFlag = "0";
            }
            return supGrantFlag;
        }
    }
}
