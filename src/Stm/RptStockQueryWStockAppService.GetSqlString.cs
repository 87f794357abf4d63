/*
 * Builds the T-SQL text for a branch stock report. It reads system settings, branch visibility and
 * the operator's stock grants first, and these choose which CASE expressions, columns and joins
 * are spliced into one SELECT over t_im_branch_stock. That SELECT/FROM text ends in a {0}
 * placeholder. A separate WHERE is then assembled from the conditions dictionary and from branch
 * and data-right checks, and substituted into the placeholder with string.Format. Filter values
 * are referenced as @name parameters that the caller must bind, while operator, branch and setting
 * values are written straight into the text. GetOrderByFields returns an empty list.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 商品库存查询统计报表
    /// </summary>
    public partial class RptStockQueryWStockAppService
    {

        /// <summary>
        /// 根据SQL参数获取SQL命令
        /// </summary>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
                                            string currentOperId,
                                            string currentBranchNo,
                                            string currentBranchTradeType,
                                            bool isAreaLogin,
                                            string currentAreaNo)
        {

            // Holds the SELECT/FROM text with a trailing {0} slot; the WHERE clause is only filled
            // in at the end.
            string sqlStr = "";
            // isSupVis decides whether sup_name shows sup.sup_name or the literal '****'. For
            // branch "0000" the || short-circuits, so BranchService is not asked.
            bool isSupVis = false;
            BranchService branSvr = new BranchService();
            if (currentBranchNo == "0000" || branSvr.GetIsSupVisible(currentBranchNo) == "1")
            {
                isSupVis = true;
            }

            // These "1"/"0" strings are written into the SQL as literals and compared there by
            // CASE. A "0" makes the quantity columns return 0 instead of s.stock_qty.
            string stockDataLev = "0";       //库存数量权限控制
            string otherStockDataLev = "0";    //其它库存数量权限控制
            // isAreaLike picks the CASE branch. "1" (area login) checks only stockDataLev. "0"
            // compares the row's branch prefix with appBranchNo to choose between the two rights.
            string isAreaLike = "0";
            // Compared in SQL with left(s.branch_no,4), so only the first four characters of a
            // stock branch count as "own branch".
            string appBranchNo = currentBranchNo;
            string operID = currentOperId;
            isAreaLike = isAreaLogin ? "1" : "0";

            // Both grants are looked up once per call and only turned into the "1"/"0" literals
            // above; they are not used anywhere else.
            OperGrantService operGrantSrv = new OperGrantService();
            bool hasStockRight = operGrantSrv.HasStockRight(operID);
            bool hasOtherStockRight = operGrantSrv.HasOtherStockRight(operID);
            if (hasStockRight) stockDataLev = "1";
            if (hasOtherStockRight) otherStockDataLev = "1";

            //是否开启在途库存
            string sys057 = this.SysSettingSrv.GetSystemValByVarId("add_onthewaystock", "0", true);

            //是否开启零售价
            string retailPriceStatus = this.SysSettingSrv.GetSystemValByVarId("add_salebaseprice", "0", true);

            //加盟店库存   是否屏蔽 仅查看加盟店库存
            string where1 = "\r\n";

            // "0" means where1 may narrow the branch join by trade type. "1" leaves where1 empty,
            // but then the cost columns are zeroed for trade type 8 logins viewing other trade
            // types.
            string Look_Franchise_Stock_Status = sysSetSrv.GetSystemValByVarId("Look_Franchise_Stock", "0", true);   //系统设置是否显示加盟店库存
            if (Look_Franchise_Stock_Status == "0")
            {

                // With the setting at "0", the login trade type decides the filter. A login of
                // type 8 sees only its own branch. Types 0 and 1 keep where1 as a bare line break,
                // so there is no restriction. Any other type, for example "2", hides branches of
                // trade type 8.
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0" && currentBranchTradeType != "1")
                {
                    where1 = "\r\n AND info.trade_type <> '8' \r\n";
                }
                if (currentBranchTradeType == "8")
                {
                    // where1 is appended right after the INNER JOIN ... ON condition for info, so
                    // it acts as part of that join condition. Stock rows whose branch fails it are
                    // dropped.
                    where1 = "\r\n AND info.trade_type = '8' AND info.branch_no='" + currentBranchNo + "' \r\n";
                }
            }

            //拼接sql            
            StringBuilder sb = new StringBuilder();
            // no_dv_qty sums real_qty of SO sheets with delivery_status 0 or 2 for the row's
            // branch and item, or 0 when there are none. stock_qty is shown unmasked for operator
            // 1001. Otherwise it is masked by grant. Example: login 0001, stockDataLev "1",
            // otherStockDataLev "0" shows branch 000101's quantity but 0 for branch 0002.
            // cost_price, stock_amt and nottax_amt use avg_cost, or 0 in the trade type 8 case.
            // nottax_amt divides by 1+purchase_tax: 10*5/1.13 ≈ 44.25. large_qty divides by
            // purchase_spec unless it is 1 or ≤0, so 24 with spec 12 gives 2.
            sb.Append(@"SELECT DISTINCT
                    branch_no = s.branch_no, 
                    branch_name = dbo.fn_get_branch_name(s.branch_no), 
                    item_no = s.item_no, 
                    item_name = i.item_name,
					no_dv_qty = isnull((
						select sum(dt.real_qty) as qty from t_wm_sheet_master as mt 
						inner join t_wm_sheet_detail as dt on dt.sheet_no = mt.sheet_no 
						where mt.trans_no = 'SO' 
							and mt.delivery_status in('0','2') 
							and mt.branch_no = s.branch_no and dt.item_no = s.item_no 
					),0),
                    --stock_qty = s.stock_qty, 
                    stock_qty = 
                    case when '" + operID + @"' <> '1001' then
                        case '" + isAreaLike + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + stockDataLev + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                case when left(s.branch_no,4) = '" + appBranchNo + @"'
                                then  case '" + stockDataLev + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                else   case '" + otherStockDataLev + @"' when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                end
                        
                        end
                    else s.stock_qty
                    end,
                    stock_amt = s.stock_qty*(case when '" + currentBranchTradeType +
                    @"' = '8' 
                                                        and '" + Look_Franchise_Stock_Status + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end),
                    nottax_amt = (s.stock_qty*(case when '" + currentBranchTradeType +
                    @"' = '8' 
                                                        and '" + Look_Franchise_Stock_Status + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end))/(1+isnull(i.purchase_tax,0)),
                    purchase_spec = i.purchase_spec,

                    --large_qty = (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END),
                    large_qty = 
                        case when '" + operID + @"' <> '1001' then
                        case '" + isAreaLike + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + stockDataLev + @"'  when '1' then  (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                when '0' then 0 end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                case when left(s.branch_no,4) = '" + appBranchNo + @"'
                                then  case '" + stockDataLev + @"'  when '1' then  (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end 
                                else   case '" + otherStockDataLev + @"' when '1' then  (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end 
                                end
                        
                        end
                    else  (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                    end,cost_price = (case when '" + currentBranchTradeType +
                    @"' = '8' 
                                                        and '" + Look_Franchise_Stock_Status + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end),");


            //零售价

            if (retailPriceStatus == "1")
                sb.Append(@"sale_price =ISNULL(p.sale_price, i.sale_price),
                                stock_sale = s.stock_qty * ISNULL(p.sale_price, i.sale_price),
                                base_price = ISNULL(p.base_price, i.base_price), 
                                stock_base = s.stock_qty * ISNULL(p.base_price, i.base_price),");
            else
            {
                // With retail price off, the four price columns become zero constants, so the
                // column list keeps the same shape. With it on, prices come from branch price p,
                // falling back to item i. The INNER JOIN to p added later then drops items that
                // have no branch price row.
                sb.Append("sale_price =CONVERT(NUMERIC(16,4),0),stock_sale = CONVERT(NUMERIC(16,4),0),base_price = CONVERT(NUMERIC(16,4),0),stock_base =CONVERT(NUMERIC(16,4),0),");
            }



            // The trailing comma after item_subname is needed because the next fragment always
            // adds on_the_way_qty and sum_stock_qty. jcstock_qty falls back to 0 when no jc row
            // joined, and jcstock_amt uses the same zero-cost rule as stock_amt.
            sb.Append(@"  item_subno = i.item_subno,
                                item_rem = i.item_rem,
                                item_supcust = i.item_supcust,
                                unit_no = i.unit_no,
                                item_size = i.item_size,
                                item_clsno = i.item_clsno, 
                                item_brand = i.item_brand, 
                                branch_clsno = info.branch_clsno,
                                sup_name = " + (isSupVis ? "sup.sup_name" : "'****'") + @",
                                item_clsname = c.item_clsname, 
                                item_brandname = b.item_brandname,
                                branch_clsname = ba.branch_clsname,                        
                                jcstock_amt = ISNULL(jc.jcstock_qty,0)*(case when '" + currentBranchTradeType +
                    @"' = '8' 
                                                        and '" + Look_Franchise_Stock_Status + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end),
                                jcstock_qty = ISNULL(jc.jcstock_qty,0),
                                pro_code1 = s1.code_name, 
                                pro_code2 = s2.code_name, 
                                pro_code3 = s3.code_name, 
                                pro_code4 = s4.code_name, 
                                pro_code5 = s5.code_name, 
                                pro_code6 = s6.code_name,
                                item_subname=i.item_subname,");

            //是否开启了 在途查询
            if (sys057 == "1")
            {
                // on_the_way_qty comes from the OTW join added later, with 0 when the item has no
                // in-transit row. sum_stock_qty adds it to the masked stock quantity. Example:
                // stock 30 and in transit 5 give 35 when visible, but 5 when masked, because the
                // masked branch still adds in-transit. No trailing comma here, since FROM follows.
                sb.Append(@" on_the_way_qty =isnull(on_the_way_qty,0),     --在途库存
                                --合计库存
                                sum_stock_qty =
                                (case when '" + operID + @"' <> '1001' then
                                    case '" + isAreaLike + @"'
                                    when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                                    then
                                    --库存数量(1001和操作员)             
                                    case '" + stockDataLev + @"'  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                            when '0' then 0 + isnull(on_the_way_qty,0) end 
                        
                                    when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                                    then   
                                    --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                            case when left(s.branch_no,4) = '" + appBranchNo + @"'
                                            then  case '" + stockDataLev + @"'  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                            when '0' then 0 + isnull(on_the_way_qty,0) end 
                                            else   case '" + otherStockDataLev + @"' when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                            when '0' then 0 +  isnull(on_the_way_qty,0) end 
                                            end
                        
                                    end
                                else s.stock_qty + isnull(on_the_way_qty,0)
                                end)");
            }
            else
            {
                // When in-transit is off, both columns are zero constants and the OTW join is
                // never appended, so nothing references on_the_way_qty.
                sb.Append(" on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0) ");
            }

            //表名
            sb.Append(@" FROM t_im_branch_stock s with(nolock) 
                    LEFT JOIN
						(
							SELECT t.branch_no, t.item_no, convert(numeric(16,4),sum(jcqty)) as jcstock_qty FROM
							(
						    --普通管理库存的商品
							SELECT a.branch_no, a.item_no, limit_qty - isnull(real_qty,0) as jcqty
							FROM t_rm_tend_luggage_info a  with(nolock) WHERE NOT EXISTS(SELECT 1 FROM t_bd_item_combsplit b WHERE a.item_no = b.item_no)
								and stock_flag='1' and sell_way='A'
							UNION ALL
								 
							--捆绑商品的成份商品
							SELECT a.branch_no, a.item_no, limit_qty - isnull(real_qty,0) as jcqty
							FROM t_rm_tend_luggage_info a  with(nolock) INNER JOIN t_bd_item_info b  with(nolock) ON b.item_no = a.item_no 
															LEFT JOIN t_bd_item_combsplit c  with(nolock) ON b.item_no = c.item_no
															INNER JOIN t_bd_item_info d with(nolock) ON  d.item_no = c.comb_item_no AND d.combine_sta = '1' where sell_way='A'
						UNION ALL
								
						--自动转货转为主商品							   
							SELECT a.branch_no, c.comb_item_no as item_no, (limit_qty - isnull(real_qty,0)) / (case when c.item_qty > 0 then c.item_qty ELSE 1 END) as jcqty
							FROM t_rm_tend_luggage_info a  with(nolock) INNER JOIN t_bd_item_info b  with(nolock) ON b.item_no = a.item_no 
															LEFT JOIN t_bd_item_combsplit c  with(nolock) ON b.item_no = c.item_no
															INNER JOIN t_bd_item_info d  with(nolock) ON d.item_no = c.comb_item_no AND d.combine_sta = '4' where sell_way='A'
																				 
						UNION ALL
																				 
						--混售商品转化为成份商品库存
						SELECT a.branch_no, c.item_no as item_no, (limit_qty - isnull(real_qty,0)) * (case when c.item_qty > 0 then c.item_qty ELSE 1 END) as jcqty
							FROM t_rm_tend_luggage_info a  with(nolock) INNER JOIN t_bd_item_element c  with(nolock) ON c.comb_item_no = a.item_no AND c.branch_no = LEFT(a.branch_no,4) where sell_way='A'
						) t
							GROUP by branch_no, item_no
						) jc ON s.item_no = jc.item_no AND s.branch_no = jc.branch_no AND jc.jcstock_qty <> 0
                    INNER JOIN t_bd_item_info i  with(nolock) ON s.item_no = i.item_no
					INNER JOIN t_bd_branch_info info  with(nolock) ON info.branch_no=left(s.branch_no,4) " + where1 + @"
                    ");

            //零售价
            if (retailPriceStatus == "1")
                sb.Append(" INNER JOIN t_pc_branch_price p  with(nolock)  ON p.branch_no = info.branch_no AND p.item_no = i.item_no ");

            // The jc subquery above sums limit_qty - real_qty for sell_way 'A' rows in four ways.
            // Plain items with no combsplit row are taken as they are. Components under a
            // combine_sta '1' parent are also taken as they are. Parents under combine_sta '4' get
            // the amount divided by item_qty. Element items get it multiplied by item_qty, and
            // item_qty ≤ 0 counts as 1. Only nonzero sums join. The joins here are LEFT, so
            // missing lookups give NULL names. The e join lets the item_no filter match a
            // composite item number. Extra e rows produce identical output rows, which DISTINCT
            // collapses.
            sb.Append(@"
                    LEFT JOIN t_bd_item_cls c  with(nolock) ON  c.item_clsno = i.item_clsno 
                    LEFT JOIN t_bd_item_brand b  with(nolock) ON b.item_brand = i.item_brand
                    LEFT JOIN t_bd_supcust_info sup with(nolock) ON sup.supcust_no = ISNULL(s.supcust_no,i.main_supcust) AND sup.supcust_flag = 'S'
                    LEFT JOIN t_bd_branch_area ba  with(nolock) ON ba.branch_clsno = info.branch_clsno
                    LEFT JOIN t_bd_base_code s1  with(nolock) ON s1.type_no = 'S1' AND s1.code_id=i.pro_code1
                    LEFT JOIN t_bd_base_code s2  with(nolock) ON s2.type_no = 'S2' AND s2.code_id=i.pro_code2
                    LEFT JOIN t_bd_base_code s3  with(nolock) ON s3.type_no = 'S3' AND s3.code_id=i.pro_code3
                    LEFT JOIN t_bd_base_code s4  with(nolock) ON s4.type_no = 'S4' AND s4.code_id=i.pro_code4
                    LEFT JOIN t_bd_base_code s5  with(nolock) ON s5.type_no = 'S5' AND s5.code_id=i.pro_code5
                    LEFT JOIN t_bd_base_code s6  with(nolock) ON s6.type_no = 'S6' AND s6.code_id=i.pro_code6
                    LEFT JOIN t_bd_item_element e  with(nolock) on  e.item_no = s.item_no  and e.branch_no = left(s.branch_no,4)");



            // OTW sums real_qty - order_qty per branch prefix and item. It takes approved DO
            // sheets from the last 14 days with order_qty < real_qty. It excludes DO sheets cited
            // as voucher by MD(-) sheets with order_status <> 0, and DO sheets whose voucher is an
            // MD(+) sheet. A DO row counts for its source branch when an MD(-) cites it. Otherwise
            // it counts for branch_no if that is 4 characters long, else for d_branch_no. Approved
            // MD(-) rows count for d_branch_no. Example: real 10, order 7 gives 3. The {0} WHERE
            // goes after this join.
            if (sys057 == "1")
            {
                sb.Append(@"LEFT JOIN (
                                    select branchNo,
                                                --oper_date,work_date,
                                                item_no,
                                                sum((isnull(real_qty,0) - ISNULL(order_qty,0))) as on_the_way_qty   --在途只会削弱、不会增加区域登录看特定门店的库存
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
                                    from t_im_sheet_master m  with(nolock)
                                    inner join t_im_sheet_detail d  with(nolock) on m.sheet_no = d.sheet_no
                                    where trans_no = 'DO' and approve_flag = '1' 
                                    and ISNULL(order_qty,0)<ISNULL(real_qty,0)  --少收情况或者未收情况
                                    and work_date>=DATEADD(day,-14,GETDATE())  --取最近两个礼拜
                                    and m.sheet_no not in  
                                    (
                                        select voucher_no from t_im_sheet_master m  with(nolock)   --剔除少收情况的MD已经入库情况（产生回调）
                                        inner join t_im_sheet_detail d  with(nolock) on m.sheet_no = d.sheet_no
                                        where trans_no = 'MD' and m.db_no = '-' and order_status <> 0
                                        union all
										select sheet_no from t_im_sheet_master  with(nolock) --过滤掉引用差异单MD(+)的直调出库单（因引用MD(+)单据产生的DO单据，直调入库单，不可以引用刚刚产生的DO单据，因产生差异单已经多收了，无需显示在途库存）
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
                                    from t_im_sheet_master m  with(nolock)
                                    inner join t_im_sheet_detail d  with(nolock) on m.sheet_no = d.sheet_no
                                    where trans_no = 'MD' and m.db_no = '-' and approve_flag = '1'
                                        and order_status <> '0'
                                        and ISNULL(order_qty,0)<ISNULL(real_qty,0)  --少收情况或者未收情况
                                        and work_date>=DATEADD(day,-14,GETDATE())  --取最近两个礼拜
                                        )temp
 
                                        group by branchNo,item_no
                                ) OTW on OTW.branchNo = info.branch_no and OTW.item_no = s.item_no 
                                {0}");
            }
            else
            {
                // The placeholder is kept in both paths so the final string.Format always has a
                // slot for the WHERE clause.
                sb.Append(@" {0} ");
            }
            // Everything from here on only builds the WHERE fragments; sqlStr is not changed again
            // until formatting.
            sqlStr = sb.ToString();

            //----------------------------------------------------------
            StringBuilder sbWhere = new StringBuilder();
            // Each text filter is added only when its key exists and its trimmed value is
            // non-empty. The SQL uses LIKE against the parameter, so any wildcards must come from
            // the bound value.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND s.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Matches either the stock item itself or a composite item reached through the e
                // join on the item's element row.
                sbWhere.Append(" AND ( s.item_no LIKE @item_no or e.comb_item_no LiKE @item_no  )");
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND i.item_subno LIKE @item_subno");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND i.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // With brand_one_level_6bit set to "1", the brand must match exactly; otherwise it
                // is a LIKE pattern.
                string brandSix = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brandSix == "1")
                {
                    sbWhere.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    sbWhere.Append(" AND i.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Filters on the joined supplier, which comes from s.supcust_no or else the item's
                // main_supcust, and only when that supplier has supcust_flag 'S'.
                sbWhere.Append(" AND sup.supcust_no LIKE @supcust_no");
            }

            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND i.item_rem LIKE @item_rem");
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND i.item_name LIKE @item_name");
            }

            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND i.item_supcust LIKE @item_supcust");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // ISNULL makes branches without a class compare as an empty string instead of
                // NULL.
                sbWhere.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }

            // The value must be non-empty text that converts to a decimal. The comparison is
            // strict, so stock_more 5 with stock_less 10 keeps whole quantities 6 through 9.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>())
                && conditions["stock_less"].ToObject<decimal?>().HasValue)
            {
                sbWhere.Append(" AND s.stock_qty < @stock_less");
            }

            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>())
                 && conditions["stock_more"].ToObject<decimal?>().HasValue)
            {
                sbWhere.Append(" AND s.stock_qty > @stock_more");
            }
            // jc only joins when its sum is nonzero, so a NULL jc.jcstock_qty never passes "<> 0".
            // For such rows, only s.stock_qty decides.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                sbWhere.Append(" AND (s.stock_qty <> 0 or jc.jcstock_qty <> 0) ");
            }

            // The filter applies only when the key is present and false; an absent key keeps
            // obsolete items. It reads p.sale_flag only when retail price is on, because only then
            // is p joined.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                if (retailPriceStatus == "1")
                    sbWhere.Append(" AND p.sale_flag <> '2' ");
                else
                    sbWhere.Append(" AND i.sale_flag <> '2' ");
            }



            //权限过滤  23表示应该控制门店 
            //区域登录 
            //   是否开启查看其门店库存55时       -> 根据"权限范围"控制门店
            //   其它登录 --->哪些门店账户都可以看       ->根据"权限范围控制门店"

            bool isLookOtherStock = (SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0", true) == "1");
            //1、1001 单独处理-系统账户
            if (currentOperId != "1001")
            {
                // The returned text is placed directly inside IN(...), so it must already be a SQL
                // value list. Operator 1001 skips this whole block and sees every branch.
                string branchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                if (isAreaLogin)
                {
                    //区域登录
                    if (!isLookOtherStock)
                    {
                        // An area login without Look_Other_Stock is limited to its granted
                        // branches. Both area cases also require branch_header '0000' and trade
                        // type other than 1.
                        sbWhere.Append(" AND info.branch_no IN(" + branchNos + ") and info.branch_header='0000' and info.trade_type!='1' ");
                    }
                    else
                    {
                        //以下只用 （当前登录门店等于总部000） 或者 （当前登录门店不等于总部000）都不用，权限范围 已经做了权限控制；
                        sbWhere.Append(@" and info.branch_header='0000' and info.trade_type!='1'  
                                        ");
                    }
                }
                else
                {
                    // For the "0000" login that is not an area login, only the header and trade
                    // type limits apply; no granted-branch list is used.
                    if (currentBranchNo == "0000")
                    {
                        //总部000
                        sbWhere.Append(@" and info.branch_header='0000' and info.trade_type!='1'  
                                        ");
                    }
                    else
                    {
                        //非总部000的门店登录
                        //看是门店类型 子门店
                        //   能查看的其他门店一定是： 属于000+区域下的门店， 区域设置为总部直营门店 + 自己
                        //                                                            
                        //                                                            区域怎么设置 打开t_bd_branch_info 当前门店的 branch_header字段值
                        //                                                            if 000 那么 t_bd_branch_info
                        //                                                            where branch_header=自己的branch_header and 是直营门店(trade_type=0)
                        //                                                            or branch_no=自己的branch_no and t_bd_branch_info.trade_type=1 自己的branch_no
                        //                                                            else 
                        //                                                            where t_bd_branch_info.branch_header=自己的branch_header and 非6类型             
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A header branch sees every branch whose branch_header is itself,
                            // plus itself only when its own trade type is 1.
                            sbWhere.Append(@" and info.branch_no in (select branch_no from t_bd_branch_info  with(nolock) where branch_header='" +
                                                                    currentBranchNo + "' " + "or ( trade_type='1'  and branch_no='" + currentBranchNo + "')) ");
                        }
                        else
                        {
                            if (isLookOtherStock)
                            {
                                // If the login branch's header is '0000', every branch except
                                // '0000' is visible. Otherwise only branches sharing its header
                                // are visible. Trade type 1 branches are excluded in both cases.
                                sbWhere.Append(@" and (('0000'=(select branch_header from t_bd_branch_info  with(nolock) where branch_no='"
                                    + currentBranchNo + @"') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + @"')))");
                            }
                            else
                            {
                                // Without Look_Other_Stock, a non-header branch sees only its own
                                // stock.
                                sbWhere.Append(" and info.branch_no = '" + currentBranchNo + "' ");
                            }

                        }
                    }
                }
            }

            //权限过滤 23表示应该控制商品(确定当前币别进销价组的进销价)           
            bool useCtrlPrice = UsePriceDataAuthorization();
            DataRightType rightCls;
            string rights;
            // rights is written into IN({0}) as given, so it must already be a SQL value list.
            // rightCls picks brand or class matching.
            bool hasGrant = CheckDataGrant(currentOperId, out rightCls, out rights);
            // With price data control on, having no grant forces 1=2, so the query returns no
            // rows. A grant of any class other than BRAND or CLS adds no filter.
            if (useCtrlPrice)
            {
                if (hasGrant)
                {
                    if (rightCls == DataRightType.BRAND)
                    {
                        string brandSix = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandSix == "1")
                        {
                            // b comes from a LEFT JOIN, so items with no brand row give NULL and
                            // are excluded by this IN.
                            sbWhere.AppendFormat(" AND (b.item_brand IN({0})) ", rights);
                        }
                        else
                        {
                            // Matches on the first two or the first one brand characters. For
                            // example, a right '01' admits brand 0105.
                            sbWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", rights);
                        }
                    }
                    else if (rightCls == DataRightType.CLS)
                    {
                        // Same prefix rule on the class code. A right '1' admits class 1203
                        // through its first character.
                        sbWhere.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", rights);
                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }
            }
            // 1=1 lets every collected fragment start with AND. Only items with item_stock '1' are
            // ever returned, whatever the other conditions.
            string sqlWhere = string.Format(" WHERE 1=1 AND i.item_stock = '1' {0}", sbWhere.ToString());
            // Only {0} is used by the text. Because sqlStr passes through string.Format, any brace
            // in the built SQL would be read as a format item.
            string finalSql = string.Format(sqlStr, sqlWhere, isSupVis ? "sup.sup_name" : "'****'");
            return finalSql;
        }



        /// <summary>
        /// 排序字符
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetOrderByFields()
        {
            // Returns no order-by fields for this report.
            List<string> result = new List<string>
            {
            };
            return result;
        }



    }
}
