/*
 * Builds the whole query for a stock report grouped by supplier, together with its parameters,
 * totals expression and default sort, on top of BaseReportAppService. GetSqlString reads operator
 * rights, branch attributes and several system settings, and assembles a SELECT whose quantity
 * columns are switched on or off by those rights. It leaves a {0} slot and then fills it with a
 * WHERE clause built from the request and from the operator's branch and data scope. GetParams
 * supplies the value for each @name those filters use and mirrors each test. SupGrantFlag
 * separately reports an operator's supplier-grant flag.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;



namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 报表-库存查询-按供应商查询应用服务
    /// </summary>
    public class RptStockQuerySupplyAppService : BaseReportAppService<RptStockQuerySupplyDTO>
    {
        ISysSettingService sysSetSrv = new SysSettingService();
        /// <summary>
        /// Used in GetSqlString to ask whether the operator holds super grant, which lifts the
        /// head-office branch restriction.
        /// </summary>
        IOperGrantService operGntSrv = new OperGrantService();
        
        /// <summary>
        /// The SELECT list, joins and GROUP BY are assembled first around a {0} placeholder, and
        /// only at the end is the WHERE clause formatted into it, so the SQL text must contain no
        /// other braces.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            // Supplier names are shown only to head-office branch 0000 or to a branch for which
            // GetIsSupVisible returns 1; everyone else gets the literal **** in sup_name.
            bool isgetSupplyNo = false;
            BranchService branchService = new BranchService();

            if (currentBranchNo == "0000")
            {
                isgetSupplyNo = true;
            }
            else
            {
                if (branchService.GetIsSupVisible(currentBranchNo) == "1")
                {
                    isgetSupplyNo = true;
                }
            }
            
            // The rights and login mode become the strings 1 or 0 and are spliced into the SQL as
            // literals, so the CASE expressions below pick one path for the whole query rather
            // than per row.
            string stockCondition = "0";
            string stockOtherCondition = "0";
            string isareaLogin = "0";
            string currentBranch = currentBranchNo;
            string currentOper = currentOperId;

            if (isAreaLogin)
                isareaLogin = "1";
            else
                isareaLogin = "0";

            OperGrantService operGrantService = new OperGrantService();
            // The own-stock right gates rows whose branch starts with the current branch code; the
            // other-stock right gates the remaining rows and is consulted only for non-area
            // logins.
            bool hasStockRight = operGrantService.HasStockRight(currentOper);

            bool HasOtherSTockRight = operGrantService.HasOtherStockRight(currentOper);

            if (hasStockRight)
                stockCondition = "1";

            if (HasOtherSTockRight)
                stockOtherCondition = "1";

            // add_onthewaystock adds the in-transit columns and join, add_salebaseprice adds the
            // sale-price amount and the branch price join, and Look_Franchise_Stock decides how
            // branches of trade type 8 are filtered and costed; each defaults to 0.
            string needtransit = SysSettingSrv.GetSystemValByVarId("add_onthewaystock", "0", true);
            string isUsePrice = SysSettingSrv.GetSystemValByVarId("add_salebaseprice", "0", true);
            // Stays a bare newline, adding no filter, unless Look_Franchise_Stock is 0. In that
            // case a current branch of trade type 8 sees only itself, trade type 0 sees
            // everything, and any other type has trade type 8 branches removed.
            string OBSOLETE = "\n";
            string look_Franchise_Stock = SysSettingSrv.GetSystemValByVarId("Look_Franchise_Stock", "0", true);
            if (look_Franchise_Stock == "0")
            {
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0")
                {
                    OBSOLETE = "\n AND info.trade_type <> '8' \n";
                }

                if (currentBranchTradeType == "8")
                {
                    OBSOLETE = string.Format("\n AND info.trade_type = '8' AND info.branch_no='{0}' \n", currentBranchNo);
                }
            }
            // sup_name falls back to a fixed text when no supplier row with flag S matches.
            // stock_qty: operator 1001 always gets the plain sum; for an area login each row
            // counts only with the own-stock right; otherwise rows whose first four branch
            // characters equal the current branch use the own-stock right and the rest use the
            // other-stock right, and a denied row adds 0. Example: branch 0102 holding only the
            // own right sums rows of 010201 but adds 0 for 030101.
            StringBuilder sb_sql = new StringBuilder();

            //基本SQL串
            sb_sql.Append(@"                                        
                    SELECT
                    supcust_no = sup.supcust_no,                         
                    sup_name =" + (isgetSupplyNo ? "ISNULL( (SELECT sup_name FROM dbo.t_bd_supcust_info with(nolock) WHERE supcust_no=sup.supcust_no AND supcust_flag = 'S'),'异常供应商')" : "'****'") + @",                             

                    stock_qty = 
                    case when '" + currentOper + @"' <> '1001' then
                        case '" + isareaLogin + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + stockCondition + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + currentBranch + @"'
                                then  case '" + stockCondition + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                else   case '" + stockOtherCondition + @"' when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                end
                                )
                        end
                    else sum(s.stock_qty)
                    end,                        

                    stock_amt = SUM(s.stock_qty*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + look_Franchise_Stock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end)),   
                    nottax_amt = SUM((s.stock_qty*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + look_Franchise_Stock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end))/(1+isnull(i.purchase_tax,0))),                     
                    --large_qty = SUM(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END),                        
                    large_qty = 
                    case when '" + currentOper + @"' <> '1001' then
                        case '" + isareaLogin + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + stockCondition + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + currentBranch + @"'
                                then  case '" + stockCondition + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end 
                                else   case '" + stockOtherCondition + @"' when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                when '0' then 0 end 
                                end
                                )
                        end
                    else sum(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                    end,
                    jcstock_amt = SUM(ISNULL(jc.jcstock_qty,0)*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + look_Franchise_Stock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end)),
                    jcstock_qty = SUM(ISNULL(jc.jcstock_qty,0)),");

            // With add_salebaseprice at 1, stpos_amt is quantity times the branch sale price from
            // the price table joined later; otherwise it is a constant zero so the column always
            // exists.
            if (isUsePrice == "1")
                sb_sql.Append(@"stpos_amt = SUM(s.stock_qty*p.sale_price),");
            else
                sb_sql.Append(@"stpos_amt = 0.0000,");

            // on_the_way_qty sums pending in-transit quantity from the OTW join; sum_stock_qty
            // adds it to stock and gates only the stock part by the stock_qty rights, so a denied
            // operator still sees the in-transit part. Without the setting both columns are zero.
            // This is the last select item, so neither path ends with a comma.
            if (needtransit == "1")
            {
                sb_sql.Append(@"on_the_way_qty = sum(isnull(on_the_way_qty,0)),     --在途库存
                    --合计库存
                    sum_stock_qty = 
                    case when '" + currentOper + @"' <> '1001' then
                        case '" + isareaLogin + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + stockCondition + @"'  when '1' then sum(s.stock_qty + isnull(on_the_way_qty,0))
                                                when '0' then sum(isnull(on_the_way_qty,0)) end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + currentBranch + @"'
                                then  case '" + stockCondition + @"'  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                else   case '" + stockOtherCondition + @"' when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                end
                                )
                        
                        end
                    else sum(s.stock_qty + isnull(on_the_way_qty,0))
                    end      ");
            }
            else
                sb_sql.Append(" on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0) ");

            // jc holds, per branch and item, the non-zero sum of limit_qty minus real_qty from
            // t_rm_tend_luggage_info rows with sell_way A. Its four parts take items with
            // stock_flag 1 absent from t_bd_item_combsplit; components of a combined item with
            // combine_sta 1, 2 or 3; rows moved onto their combine_sta 4 combined item, divided by
            // item_qty (6 / 3 = 2); and combined items from t_bd_item_element expanded onto
            // components of the same four-character branch, multiplied by item_qty (6 × 3 = 18).
            // The OBSOLETE text follows the branch join.
            sb_sql.Append(@" FROM t_im_branch_stock s  with(nolock) 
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
							FROM t_rm_tend_luggage_info a   with(nolock) INNER JOIN t_bd_item_info b   with(nolock) ON b.item_no = a.item_no 
														LEFT JOIN t_bd_item_combsplit c   with(nolock) ON b.item_no = c.item_no
														INNER JOIN t_bd_item_info d   with(nolock) ON d.item_no = c.comb_item_no AND d.combine_sta = '4' where sell_way='A'
																 
							UNION ALL
																 
							--混售商品转化为成份商品库存
							SELECT a.branch_no, c.item_no as item_no, (limit_qty - isnull(real_qty,0)) * (case when c.item_qty > 0 then c.item_qty ELSE 1 END) as jcqty
								FROM t_rm_tend_luggage_info a   with(nolock) INNER JOIN t_bd_item_element c   with(nolock) ON c.comb_item_no = a.item_no AND c.branch_no = LEFT(a.branch_no,4) where sell_way='A'
							) t
								GROUP by branch_no, item_no
						) jc ON s.item_no = jc.item_no AND s.branch_no = jc.branch_no AND jc.jcstock_qty <> 0
                       INNER JOIN t_bd_item_info i   with(nolock) ON s.item_no = i.item_no
					   INNER JOIN t_bd_branch_info info   with(nolock) ON info.branch_no=left(s.branch_no,4) " + OBSOLETE);

            // Inner join, so with prices enabled, stock rows lacking a t_pc_branch_price row for
            // their four-character branch and item drop out of every total.
            if (isUsePrice == "1")
                sb_sql.Append(" INNER JOIN t_pc_branch_price p  with(nolock)  ON p.branch_no = info.branch_no AND p.item_no = s.item_no ");


            // The supplier comes from the stock row's supcust_no, or from the item's main_supcust
            // when that is null; the aliases c and b are needed later by the data-authorization
            // filters.
            sb_sql.Append(@"                
                    LEFT JOIN t_bd_item_cls c with(nolock) ON  c.item_clsno = i.item_clsno 
                    LEFT JOIN t_bd_item_brand b with(nolock) ON b.item_brand = i.item_brand
                    LEFT JOIN t_bd_supcust_info sup with(nolock) ON sup.supcust_no = ISNULL(s.supcust_no,i.main_supcust) AND sup.supcust_flag = 'S' ");

            // OTW sums real_qty minus order_qty per branch and item for approved sheets of the
            // last 14 days where real_qty exceeds order_qty; real 10 and order 7 leaves 3. A DO
            // sheet counts toward its own branch's first four characters when an MD - sheet
            // references it, else toward branch_no if four characters long, else d_branch_no. DO
            // sheets referenced by an MD - with non-zero order_status, or referencing an MD +
            // sheet, are excluded; approved MD - sheets with non-zero status count toward
            // d_branch_no. Both paths end in the {0} slot.
            if (needtransit == "1")
                sb_sql.Append(@" LEFT JOIN (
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
                                        select voucher_no from t_im_sheet_master m   with(nolock)     --剔除少收情况的MD已经入库情况（产生回调）
                                        inner join t_im_sheet_detail d   with(nolock) on m.sheet_no = d.sheet_no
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
                    {0} ");
            else
                sb_sql.Append(" {0} ");

            // Grouping only by supplier number merges all items and branches of one supplier into
            // one row, and rows with no matching supplier fall into a single NULL group.
            sb_sql.Append(@" GROUP BY sup.supcust_no ");

            sql = sb_sql.ToString();

            //条件SQL
            StringBuilder conditionSql = new StringBuilder();
            // Each filter is appended under the same test GetParams uses for that key, so every
            // @name in the text has a value; changing one test without the other leaves a
            // parameter missing or unused.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND s.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND i.item_clsno LIKE @item_clsno");
            }
            // Matches the parameter shape from GetParams: with brand_one_level_6bit at 1 the brand
            // is compared with = and no %, otherwise with LIKE and a trailing %.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string str_sql1 = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (str_sql1 == "1")
                {
                    conditionSql.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    conditionSql.Append(" AND i.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND ( s.item_no LIKE @item_no   )");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND i.item_subno LIKE @item_subno");
            }
            // A bracketed supplier input arrives without %, so this LIKE then needs the whole
            // supplier number to match.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND sup.supcust_no LIKE @supcust_no");
            }


            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND i.item_rem LIKE @item_rem");
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND i.item_name LIKE @item_name");
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND i.item_supcust LIKE @item_supcust");
            }
            // Stock bounds apply to each branch stock row before grouping, not to supplier totals:
            // stock_more 5 drops a row of 3 even if the supplier's total is 50.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToString()) && conditions["stock_less"].ToObject<Nullable<decimal>>().HasValue)
            {
                conditionSql.Append(" AND s.stock_qty < @stock_less");
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToString()) && conditions["stock_more"].ToObject<Nullable<decimal>>().HasValue)
            {
                conditionSql.Append(" AND s.stock_qty > @stock_more");
            }

            // Keeps rows where either the stock quantity or the jc quantity is non-zero.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                conditionSql.Append(" AND (s.stock_qty <> 0 or jc.jcstock_qty <> 0) ");
            }


            // Removes items with sale_flag 2, read from the branch price when prices are joined
            // and from the item otherwise.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                if (isUsePrice == "1")
                    conditionSql.Append(" AND p.sale_flag <> '2' ");
                else
                    conditionSql.Append(" AND i.sale_flag <> '2' ");
            }


            // Branch scope, skipped entirely for operator 1001. Area logins see the granted
            // branches that report to 0000 and are not trade type 1. Head office 0000 sees
            // branches under 0000 that are not trade type 1, unless the operator has super grant,
            // which removes the limit.
            bool isLookOtherBranch = SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0", true) == "1";
            bool superUser = operGntSrv.SuperGrant_flag(currentOperId);
            if (currentOperId != "1001")
            {
                // The returned range is inserted as is inside IN(...) and is used only for area
                // logins.
                string range = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                if (isAreaLogin)
                {
                    conditionSql.Append(" AND info.branch_no IN(" + range + ") and info.branch_header='0000' and info.trade_type!='1' ");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        if (!superUser)
                        {
                            conditionSql.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                        }
                    }
                    else
                    {
                        // A branch that heads others sees the branches it heads, plus itself when
                        // its own trade type is 1.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            conditionSql.Append(" and info.branch_no in (select branch_no from t_bd_branch_info   with(nolock) where branch_header='" + currentBranchNo + "' or ( trade_type='1' and branch_no='" + currentBranchNo + "')) ");
                        }
                        else
                        {
                            // With Look_Other_Stock at 1, a plain branch sees non-type-1 branches
                            // sharing its header, and when its header is 0000 also every
                            // non-type-1 branch other than 0000; otherwise it sees only itself.
                            if (isLookOtherBranch)
                            {

                                conditionSql.Append(@" and (('0000'=(select branch_header from t_bd_branch_info   with(nolock) where branch_no='" + currentBranchNo + @"') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + @"')))");
                            }
                            else
                            {
                                conditionSql.Append(" and info.branch_no = '" + currentBranchNo + @"' ");
                            }

                        }
                    }
                }
            }

            // CheckDataGrant always runs, but its result matters only when
            // UsePriceDataAuthorization is on. Then a missing grant adds 1=2 and the report comes
            // back empty. A Brand grant restricts b.item_brand to the grant list, exactly when
            // brand_one_level_6bit is 1 or else by its first one or two characters. A Cls grant
            // restricts the first one or two characters of c.item_clsno, and any other grant type
            // adds nothing.
            bool useAuthorization = UsePriceDataAuthorization();
            DataRightType grantType = default(DataRightType);
            string grantValue = null;
            bool grantChk = CheckDataGrant(currentOperId, out grantType, out grantValue);

            if (useAuthorization)
            {
                if (grantChk)
                {

                    if (grantType == DataRightType.Brand)
                    {
                        string str_sql1 = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (str_sql1 == "1")
                        {
                            conditionSql.AppendFormat(" AND (b.item_brand IN({0})) ", grantValue);
                        }
                        else
                        {
                            conditionSql.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", grantValue);
                        }
                    }
                    else if (grantType == DataRightType.Cls)
                    {
                        conditionSql.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", grantValue);
                    }

                }
                else
                {
                    conditionSql.Append(" AND 1=2");
                }
            }

            // item_stock 1 is required for every row; starting with WHERE 1=1 lets every filter
            // begin with AND.
            string condStr = string.Format(" WHERE 1=1  AND i.item_stock = '1' {0}", conditionSql.ToString());
            
            // Fills the single {0} slot, which sits after the joins and before GROUP BY.
            string result = string.Format(sql, condStr);


            return result;
        }

        /// <summary>
        /// Totals sum the per-supplier columns under their own names; sup_name, on_the_way_qty and
        /// sum_stock_qty are not totalled.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(nottax_amt) AS nottax_amt,SUM(stpos_amt) AS stpos_amt "; 
        }
        /// <summary>
        /// Returns true when t_bd_supcust_info has at least one row with both the given number and
        /// flag, via a parameterised query.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository _evmetorRepository = new EvmetorRepository();
            string sql = @"SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            var supcustInfo = _evmetorRepository.Database.SqlQuery<t_bd_supcust_info>(sql, new SqlParameter("@supcust_no", supcust_no), new SqlParameter("@supcust_flag", supcust_flag)).ToList();
            if (supcustInfo.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
            
        }
        /// <summary>
        /// Builds the values for the filters GetSqlString writes, trimming text and appending % for
        /// prefix LIKE matches, so item_no 1002 becomes 1002%.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var listPara = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                listPara.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                listPara.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            // As on the SQL side, brand_one_level_6bit at 1 passes the brand exactly and otherwise
            // as a prefix.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string str_sql1 = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (str_sql1 == "1")
                {
                    listPara.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    listPara.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                listPara.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                listPara.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                listPara.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supplyNo = conditions["supcust_no"].ToObject<string>().Trim();
                // Input beginning with [ and containing ] is cut to the text between them: [S001]
                // gives Substring(1, 5 - 1) = S001, passed without %, and text after the first ]
                // is dropped. Other input, such as S0, becomes the prefix S0%.
                if (supplyNo.IndexOf('[') == 0 && supplyNo.Contains('[') && supplyNo.Contains(']'))
                {
                    supplyNo = supplyNo.Substring(1, supplyNo.IndexOf(']') - 1);
                    listPara.Add(new SqlParameter("@supcust_no", supplyNo));
                }
                else
                    listPara.Add(new SqlParameter("@supcust_no", supplyNo + "%"));
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                listPara.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                listPara.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                listPara.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            // Bounds are passed as decimals with no %; HasValue has already ruled out null before
            // the non-nullable conversion.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToString()) && conditions["stock_less"].ToObject<Nullable<decimal>>().HasValue)
            {
                listPara.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToString()) && conditions["stock_more"].ToObject<Nullable<decimal>>().HasValue)
            {
                listPara.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal>()));
            }

            return listPara;
        }
        /// <summary>
        /// Default ordering is by supcust_no, the column the query groups on.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "supcust_no";
        }

        /// <summary>
        /// Returns the operator's sup_grant_flag from t_sys_operator, 0 when no operator matches,
        /// and always 0 for operator 1001 whatever is stored.
        /// </summary>
        public string SupGrantFlag(string CurrentOperId)
        {
            string SUP_GRANT_FLAG = "0";
            var t_sys_oper = this.Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == CurrentOperId);
            if (t_sys_oper != null)
            {
                SUP_GRANT_FLAG = t_sys_oper.sup_grant_flag;
            }
            if (CurrentOperId == "1001")
            {
                SUP_GRANT_FLAG = "0";
            }
            return SUP_GRANT_FLAG;
        }
    }
}
