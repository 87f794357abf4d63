/*
 * Builds the SQL for a stock report that totals branch stock per two-character item class, for the
 * report base class to run and page. GetSqlString puts together a SELECT whose quantity columns
 * are masked by the operator's stock-viewing rights. Settings add optional sale-value, in-transit
 * and franchise-cost parts. A "{0}" slot is left in the text and filled at the end with a WHERE
 * clause built from the request filters, the operator's branch scope and data rights. GetParams
 * supplies the @-parameters that the filter clauses name, so the two methods must test the same
 * condition keys in the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Transactions;
using System.Data.Entity;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Each result row is one item class; the totals SQL, the parameters and the default sort by
    /// item_clsno are supplied through the base class overrides.
    /// </summary>
    public class RptStockQueryBigClassAppService : BaseReportAppService<RptStockQueryBigClassDTO>
    {
        /// <summary>
        /// Setting reader used for the brand-matching flag, both in the WHERE clause and in
        /// GetParams, so they stay consistent.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();
        /// <summary>
        /// Used only to ask whether the operator has the super-grant flag when scoping branch 0000.
        /// </summary>
        private IOperGrantService operGntSrv = new OperGrantService();

        /// <summary>
        /// Returns finished SQL text; every filter value from the request is referenced as a
        /// parameter, while operator id, branch number, trade type and rights flags are written
        /// straight into the text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlstring = "";

            string stockRight = "0";//是否有查看当前机构库存数量权限
            string otherStockRight = "0";//是否有查看其他机构库存数量权限

            //当前机构
            string chk_branch_no = currentBranchNo;

            //当前登录操作员编号
            string chk_oper_id = currentOperId;


            //是否是区域经理
            string isAreaFlag = isAreaLogin ? "1" : "0";                   //不分是否是区域经理都哟获取库存

            //区域经理库存数量权限
            OperGrantService operGantService = new OperGrantService();
            // HasStockRight feeds stockRight (the current branch's quantities) and
            // HasOtherStockRight feeds otherStockRight (other branches' quantities); both flags
            // stay "0" unless the grant is found.
            bool otherStockRightExit = operGantService.HasStockRight(chk_oper_id);
            bool allStockRightExit = operGantService.HasOtherStockRight(chk_oper_id);

            if (otherStockRightExit) stockRight = "1";
            if (allStockRightExit) otherStockRight = "1";

            // Both settings default to "0"; only the value "1" switches on the in-transit columns
            // and the retail-value column with its price join.
            string has_onthewayflag = SysSettingSrv.GetSystemValByVarId("add_onthewaystock", "0", true);
            string add_sale_base_price = SysSettingSrv.GetSystemValByVarId("add_salebaseprice", "0", true);

            // awpExt is appended right after the ON clause of the branch join, so any text here
            // narrows which branch rows can join, and stock rows without a matching branch drop
            // out.
            string awpExt = "\n";
            string Look_Franchise_Stock = SysSettingSrv.GetSystemValByVarId("Look_Franchise_Stock", "0", true);
            // With Look_Franchise_Stock at "0", a branch of trade type 8 sees only its own rows,
            // e.g. branch 0102 adds "info.trade_type = '8' AND info.branch_no='0102'"; types other
            // than 0, 1 and 8 lose all type-8 branches; types 0 and 1 get no extra condition.
            if (Look_Franchise_Stock == "0")
            {
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0" && currentBranchTradeType != "1")
                {
                    awpExt = "\n AND info.trade_type <> '8' \n";
                }
                if (currentBranchTradeType == "8")
                {
                    awpExt = string.Format("\n AND info.trade_type = '8' AND info.branch_no='{0}' \n", currentBranchNo);
                }
            }

            StringBuilder sb = new StringBuilder();
            // stock_qty is left unmasked for operator 1001. For others, an area login zeroes every
            // row unless stockRight is "1"; otherwise rows whose four-character branch prefix
            // equals the current branch use stockRight, others use otherStockRight. Example:
            // branch 0101, stockRight "1", otherStockRight "0", rows of 10 in 0101 and 5 in 0102
            // give 10. stock_amt and nottax_amt price stock at avg_cost, but a type-8 login with
            // franchise viewing on values non-franchise rows at zero; nottax_amt divides by 1 plus
            // purchase_tax, treating a null tax as 0. large_qty uses the same masking on purchase
            // units: a spec of 1 or below keeps the raw quantity, else qty 24 with spec 6 gives 4.
            sb.Append(@"                                      
                        SELECT
                        item_clsno = c.item_clsno,                         
                        item_clsname = c.item_clsname,                         

                        stock_qty = 
                        case when '"+ chk_oper_id + @"' <> '1001' then
                            case '" + isAreaFlag + @"'
                            when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                            then
                            --库存数量(1001和操作员)             
                            sum(case '" + stockRight + @"'  when '1' then s.stock_qty 
                                                    when '0' then 0 end )
                        
                            when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                            then   
                            --库存数量(1001和操作员) (其它用户 自营店)   
                                 sum(
                                 case when left(s.branch_no,4) = '" + chk_branch_no + @"'
                                 then  case '" + stockRight + @"'  when '1' then s.stock_qty 
                                                    when '0' then 0 end 
                                 else   case '" + otherStockRight + @"' when '1' then s.stock_qty 
                                                    when '0' then 0 end 
                                 end
                                 )
                            end
                       else sum(s.stock_qty)
                       end,                        

                        stock_amt = SUM(s.stock_qty*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '"+ Look_Franchise_Stock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end)), 
                        nottax_amt = SUM((s.stock_qty*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + Look_Franchise_Stock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end))/(1+isnull(i.purchase_tax,0))),                       
                        --large_qty = SUM(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END),                        
                        large_qty = 
                        case when '" + chk_oper_id + @"' <> '1001' then
                            case '" + isAreaFlag + @"'
                            when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                            then
                            --库存数量(1001和操作员)             
                            sum(case '" + stockRight + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                    when '0' then 0 end )
                        
                            when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                            then   
                            --库存数量(1001和操作员) (其它用户 自营店)   
                                 sum(
                                 case when left(s.branch_no,4) = '" + chk_branch_no + @"'
                                 then  case '" + stockRight + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                    when '0' then 0 end 
                                 else   case '" + otherStockRight + @"' when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                    when '0' then 0 end 
                                 end
                                 )
                            end
                       else sum(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                       end,
                        jcstock_amt = SUM(ISNULL(jc.jcstock_qty,0)*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '"+ Look_Franchise_Stock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end)),
                        jcstock_qty = SUM(ISNULL(jc.jcstock_qty,0)),");

            //附属销售额(零售额)
            if (add_sale_base_price == "1")
                sb.Append("stpos_amt = SUM(s.stock_qty*p.sale_price),");
            else
                sb.Append("stpos_amt = 0.0000,");

            //附属在途库存
            if (has_onthewayflag == "1")
            {
                // Unlike stock_qty, sum_stock_qty never hides the in-transit part: without the
                // stock right a row still contributes isnull(on_the_way_qty,0), and only the
                // on-hand quantity is dropped.
                sb.Append(@"on_the_way_qty = sum(isnull(on_the_way_qty,0)),     --在途库存
                        --合计库存
                        sum_stock_qty = 
                        case when '" + chk_oper_id + @"' <> '1001' then
                            case '" + isAreaFlag + @"'
                            when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                            then
                            --库存数量(1001和操作员)             
                            case '" + stockRight + @"'  when '1' then sum(s.stock_qty + isnull(on_the_way_qty,0))
                                                    when '0' then sum(isnull(on_the_way_qty,0)) end 
                        
                            when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                            then   
                            --库存数量(1001和操作员) (其它用户 自营店)   
                                 sum(
                                 case when left(s.branch_no,4) = '" + chk_branch_no + @"'
                                 then  case '" + stockRight + @"'  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                    when '0' then isnull(on_the_way_qty,0) end 
                                 else   case '" + otherStockRight + @"' when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                    when '0' then isnull(on_the_way_qty,0) end 
                                 end
                                 )
                            end
                        else sum(s.stock_qty + isnull(on_the_way_qty,0))
                        end ");
            }
            else
            {
                // When in-transit is off both columns are still returned as zero, so the result
                // shape does not depend on the setting.
                sb.Append(" on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0) ");
            }

            // The jc derived table totals pending quantities (limit_qty minus real_qty) per branch
            // and item from sell_way 'A' rows in four parts: plain items without combination
            // links, component items of combine types 1 to 3, quantities converted up to a type-4
            // main item by dividing by item_qty, and mixed-sale items spread onto their elements
            // by multiplying. Example: limit 10, real 4, item_qty 2 gives 3 in the third part and
            // 12 in the fourth; an item_qty of zero or less is treated as 1. Only non-zero totals
            // join, and the join is LEFT so stock rows without pending quantities keep a null jc
            // total.
            sb.Append(@"  FROM t_im_branch_stock s with(nolock) 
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
					   INNER JOIN t_bd_branch_info info   with(nolock) ON info.branch_no=left(s.branch_no,4) " + awpExt);
            // This price join is INNER, so with retail value on, stock rows lacking a branch price
            // row for the item are left out of every total.
            if (add_sale_base_price == "1")
                sb.Append(@" INNER JOIN t_pc_branch_price p  with(nolock) ON p.branch_no = info.branch_no AND p.item_no = s.item_no ");

            // The class join uses the first two characters of the item's class, e.g. item_clsno
            // "0312" rolls up into class "03"; the brand join is what the brand data-right filter
            // later tests.
            sb.Append(@"                 
                        LEFT JOIN t_bd_item_cls c   with(nolock) ON  c.item_clsno = left(i.item_clsno,2) 
                        LEFT JOIN t_bd_item_brand b   with(nolock) ON b.item_brand = i.item_brand ");
            // OTW totals real_qty minus order_qty over approved DO sheets and approved MD sheets
            // with db_no '-' from the last 14 days whose received quantity is below the sent one.
            // DO sheets already referenced by an MD '-' with non-zero status, or referenced from
            // an MD '+' sheet, are removed. A DO sheet referenced by any MD '-' sheet is credited
            // to its own branch prefix; otherwise to branch_no when it is four characters long,
            // else to the first four of d_branch_no.
            if (has_onthewayflag == "1")
            {
                //分部自定义转货（这里sql直接复制《即时批发查询》接口的）
                //SqlServer查询转化过来的
                sb.Append(@" LEFT JOIN (
                                     select branchNo,item_no,
                                            sum((isnull(real_qty,0) - ISNULL(order_qty,0))) as on_the_way_qty
                                        from
                                        (
                                        select m.sheet_no,branch_no,d_branch_no,
                                                    --case when len(branch_no)=4 then left(branch_no,4) else left(d_branch_no,4) end branchNo,
                                                    case when (select count(mm.sheet_no) 
                                                         from t_im_sheet_master mm 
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
                                        and m.sheet_no not in  --剔除少收情况的MD已经入库情况（产生回调）
                                        (
                                            select voucher_no from t_im_sheet_master m   with(nolock) 
                                            inner join t_im_sheet_detail d   with(nolock) on m.sheet_no = d.sheet_no
                                            where trans_no = 'MD' and m.db_no = '-' and order_status <> 0
                                             union all
											select sheet_no from t_im_sheet_master  --过滤掉引用差异单MD(+)的直调出库单（因引用MD(+)单据产生的DO单据，直调入库单，不可以引用刚刚产生的DO单据，因产生差异单已经多收了，无需显示在途库存）
											where voucher_no in 
											(
											select sheet_no
											from t_im_sheet_master m
											where trans_no = 'MD' and m.db_no = '+'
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
                     
                        {0}  ");
            }
            else
            {
                // The "{0}" slot must come after every join and before GROUP BY; string.Format at
                // the end fills it, so the built text may hold no other braces.
                sb.Append(@" {0} ");
            }

            // Grouping is by the joined class only, so items whose two-character prefix has no
            // class row fall into one group with null class fields.
            sb.Append(@" GROUP BY c.item_clsno,c.item_clsname ");

            sqlstring = sb.ToString();

            //过滤条件
            StringBuilder sb_conditions = new StringBuilder();
            //查询当前机构
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Each filter here has a matching parameter in GetParams; adding a clause without
                // its parameter makes the query fail at execution.
                sb_conditions.Append(" AND s.branch_no LIKE @branch_no");
            }
            //机构分类
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sb_conditions.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }
            //商品类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb_conditions.Append(" AND i.item_clsno LIKE @item_clsno");
            }
            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // With brand_one_level_6bit at "1" the brand must match exactly, otherwise it
                // matches as a prefix through the "%" that GetParams appends.
                string old = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (old == "1")
                {
                    sb_conditions.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    sb_conditions.Append(" AND i.item_brand LIKE @item_brand");
                }
            }
            //库存下限
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                // The bound applies to each stock row before grouping, not to the class total: a
                // value that does not convert to a number adds no clause.
                if (conditions["stock_less"].ToObject<decimal?>().HasValue)
                {
                    sb_conditions.Append(" AND s.stock_qty < @stock_less");
                }
            }
            //库存上限
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                if (conditions["stock_more"].ToObject<decimal?>().HasValue)
                {
                    sb_conditions.Append(" AND s.stock_qty > @stock_more");
                }
            }
            //只显示有效库存
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                // Keeps a row if it has on-hand stock or a non-zero pending quantity; a null jc
                // total counts only through stock_qty.
                sb_conditions.Append(" AND (s.stock_qty <> 0 or jc.jcstock_qty <> 0) ");
            }
            //不显示已淘汰商品（默认，勾选显示已淘汰商品条件时不会传入）
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                // The key is only present when obsolete items are to be hidden; sale_flag '2' is
                // then excluded from the branch price when retail value is on, otherwise from the
                // item.
                if (add_sale_base_price == "1")
                    sb_conditions.Append(" AND p.sale_flag <> '2' ");
                else
                    sb_conditions.Append(" AND i.sale_flag <> '2' ");
            }

            // Lets a plain store see its sister branches under the same header instead of only
            // itself.
            bool Look_Other_Stock = SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0", true) == "1";

            var SupGrant=operGntSrv.SuperGrant_flag(currentOperId);


            //权限范围（上交）
            if (currentOperId != "1001")
            {
                // Operator 1001 gets no branch scope at all; every other login is narrowed below.
                string ssql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                if (isAreaLogin)
                {
                    // Area logins are limited to the granted branch list, to branches under header
                    // 0000, and exclude trade type 1.
                    sb_conditions.Append(@" AND info.branch_no IN(" + ssql + @") and info.branch_header='0000' and info.trade_type!='1' ");
                }
                else
                {
                    // A login at branch 0000 sees everything when the operator has the super
                    // grant; without it, the same header-0000, non-type-1 limit applies.
                    if (currentBranchNo == "0000")
                    {
                        if (!SupGrant)
                        {
                            sb_conditions.Append(@"  and info.branch_header='0000' and info.trade_type!='1'  ");
                        }
                    }
                    else
                    {
                        // A header branch sees the branches it heads plus itself only when its own
                        // trade type is 1.
                        if (IsBranchHeader(currentBranchNo))                               //总部机构只查询总部机构及下属门店
                        {
                            sb_conditions.Append($" and info.branch_no in (select branch_no from t_bd_branch_info   with(nolock) where branch_header='{currentBranchNo}' or ( trade_type='1' and branch_no='{currentBranchNo}')) ");
                        }
                        else
                        {
                            if (Look_Other_Stock) //根据是否有查看当前机构库存差异权限 判断
                            {
                                // Either the store belongs to header 0000, and then all non-type-1
                                // branches except 0000 are shown, or only non-type-1 branches
                                // sharing the store's header are shown.
                                sb_conditions.Append($" and (('0000'=(select branch_header from t_bd_branch_info   with(nolock) where branch_no='{currentBranchNo}') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='{currentBranchNo}')))"); //所属总部下的所有连锁门店及总部
                            }
                            else //只有当前机构自己
                            {
                                // Without Look_Other_Stock a store sees only its own
                                // four-character branch number.
                                sb_conditions.Append($" and info.branch_no = '{currentBranchNo}' ");
                            }
                        }
                    }
                }
            }

            //数据权限设置[大类、品牌]
            bool havePriceDataAuthorization = UsePriceDataAuthorization();
            // CheckDataGrant fills bySql with the list of allowed codes and reports whether it is
            // class-based or brand-based.
            string bySql = "";
            DataRightType AuthorizationType = DataRightType.供应链大类;
            bool haveDataGrant = CheckDataGrant(currentOperId, out AuthorizationType, out bySql);

            // Data rights only apply when price data authorization is in use; an operator without
            // any grant then gets "1=2", which returns no rows.
            if (havePriceDataAuthorization)
            {
                if (haveDataGrant)
                {
                    if (AuthorizationType == DataRightType.供应链品牌)
                    {
                        string old = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (old == "1")
                        {
                            sb_conditions.AppendFormat(" AND (b.item_brand IN({0})) ", bySql);
                        }
                        else
                        {
                            // Allowed brand codes are compared against both the first one and
                            // first two characters of the brand, so a granted code of either
                            // length matches.
                            sb_conditions.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", bySql);
                        }
                    }
                    else if (AuthorizationType == DataRightType.供应链大类)
                    {
                        // Class rights use the same one-or-two-character prefix test against the
                        // joined class number.
                        sb_conditions.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", bySql);
                    }
                }
                else
                {
                    //数据权限
                    sb_conditions.Append(" AND 1=2");
                }
            }
            // Only items flagged item_stock '1' are ever counted; all other conditions are
            // appended after it with a leading AND.
            string whSqlstring = string.Format(" WHERE 1=1 AND i.item_stock = '1' {0}", sb_conditions.ToString());
            string retSqlstring = string.Format(sqlstring, whSqlstring);

            return retSqlstring;
        }

        /// <summary>
        /// Grand totals for the footer; the in-transit and combined columns are not totalled.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,\r\n                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(nottax_amt) AS nottax_amt,SUM(stpos_amt) AS stpos_amt";
        }
        /// <summary>
        /// Mirrors the filter tests in GetSqlString, adding a "%" suffix for prefix matches, e.g.
        /// branch "01" becomes "01%" and also matches 0101 and 0102.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string old = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (old == "1")
                {
                    parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            // stock_less and stock_more are passed as decimals; the string check first skips empty
            // values, then the nullable conversion skips the rest.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                if (conditions["stock_less"].ToObject<decimal?>().HasValue)
                {
                    parms.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                }
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                if (conditions["stock_more"].ToObject<decimal?>().HasValue)
                {
                    parms.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                }
            }
            return parms;
        }
        /// <summary>
        /// Sorts by class number when the caller gives no sort.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }

        /// <summary>
        /// 是否管理员权限
        /// </summary>
        /// <returns></returns>
        public string SupGrantFlag(string CurrentOperId)
        {


            //管理员权限标识
            string SupGrant_flag = "0";
            // Reads the operator record by id; a missing operator keeps the default "0".
            var SupGrant = Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == CurrentOperId);
            if (SupGrant!=null)
            {
                SupGrant_flag = SupGrant.sup_grant_flag;//管理员权限
            }

            if (CurrentOperId== "1001")//总系统管理员
            {
                SupGrant_flag = "0";//权限允许下属机构查看
            }

            return SupGrant_flag;
        }
    }
}
