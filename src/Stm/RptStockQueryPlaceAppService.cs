/*
 * Builds and runs a stock report that pairs each stock row with its storage place, masks
 * quantities by operator rights, and narrows rows by branch scope and data grants. GetSqlString
 * assembles a SELECT whose WHERE clause is a {0} slot and whose supplier-name column is a {1}
 * slot, then fills both. GetParams supplies the @-variables for the same filter keys, so the two
 * must change in step. Query and QuerySum wrap that SQL in CTEs that number each item's rows by
 * place, page the list and total each item once. Both divert to stored-procedure variants when
 * IsQueryByProc is true.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Report service whose overrides supply the stock-by-place SQL, its totals expressions, the
    /// place_no grouping field and the SQL parameter list.
    /// </summary>
    public class RptStockQueryPlaceAppService : BaseGroupReportAppService<RptStockQueryPlaceDTO>
    {
        #region 查询语句

        /// <summary>
        /// Returns the complete report SQL, built in this order: read rights and system settings
        /// into string flags, append the SELECT list and the FROM and JOIN text into sb, optionally
        /// add the on-the-way join, then build sbWhere and substitute it and the supplier-name
        /// expression through string.Format. Because the final text passes through string.Format,
        /// any literal brace added to the SQL must be doubled or the format call throws.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string strSql = "";

            // Stays false unless the current branch is "0000" or GetIsSupVisible for it converts
            // to the string "1". When it is false, the {1} slot receives the literal '****', so
            // every row shows a masked supplier name while the sup join and its filter keep
            // working.
            bool isViewSupName = false;//供应商名称，精简版不查看

            BranchService branchsrv = new BranchService();
            if (currentBranchNo == "0000" || Convert.ToString(branchsrv.GetIsSupVisible(currentBranchNo))=="1")
            {
                isViewSupName = true;
            }

            //此人是否有查看库存数量权限，是否有查看其它库存数量权限 0：没有  1：有

            string strHasOperStockQtyRight = "0";
            // Rights are kept as "0"/"1" strings rather than booleans because they are spliced
            // into the SQL as quoted literals and compared inside CASE expressions on the server.
            string strOetherOperStockQtyRight = "0";
            string strIsAreaLogin = "0";

            // Compared with left(s.branch_no,4) in the masking CASE, so a row whose first four
            // characters equal the current branch counts as the operator's own branch; for
            // example, branch "0101" owns stock rows "0101" and "010102".
            string mBrandCode = currentBranchNo;
            string Oper_ID = currentOperId;

            strIsAreaLogin = isAreaLogin == true ? "1" : "0";


            //检查此操作员是否有库存权限  没有：0  有： 1
            OperGrantService opergrantSrv = new OperGrantService();
            // HasStockRight decides the rows of the operator's own branch, and all rows for an
            // area login; HasOtherStockRight decides the rows of other branches when the login is
            // not an area login. A missing right turns the matching quantity columns into 0 rather
            // than removing the rows.
            bool hasStock = opergrantSrv.HasStockRight(Oper_ID);
            bool hasOtherStock = opergrantSrv.HasOtherStockRight(Oper_ID);

            if (hasStock) strHasOperStockQtyRight = "1";
            if (hasOtherStock) strOetherOperStockQtyRight = "1";

            // With "1", the OTW subquery is joined and on_the_way_qty and sum_stock_qty are
            // computed; any other value, including the "0" default, emits both columns as numeric
            // zero.
            string add_onthewaystock = SysSettingSrv.GetSystemValByVarId("add_onthewaystock", "0", true);//参数设置：商品、物料的库存档、要货、采购-在途库存 显示
            // With "1", the sale flag, the prices and the obsolete-item filter come from the
            // per-branch price table p. Because p is INNER joined, stock rows whose branch and
            // item have no p row drop out of the report. Otherwise these values come from the item
            // record i.
            string add_salebaseprice = SysSettingSrv.GetSystemValByVarId("add_salebaseprice", "0", true);//参数设置：统一营销价格

            // Defaults to a lone newline so the text appended after the info join stays valid when
            // no trade-type condition applies.
            string addMDsql = "\n";

            string Look_Franchise_Stock = SysSettingSrv.GetSystemValByVarId("Look_Franchise_Stock", "0", true);

            // Trade type narrows rows here only when Look_Franchise_Stock is "0". Current trade
            // type "8" keeps only the current branch itself, and only if its trade_type is '8'.
            // Types "0" and "1" get no condition, and any other type, say "3", hides every branch
            // of trade_type '8'. When the setting is "1", no rows are dropped here; instead the
            // cost-based columns are zeroed.
            if (Look_Franchise_Stock == "0")
            {
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0" && currentBranchTradeType != "1")
                {
                    addMDsql = "\n AND info.trade_type <> '8' \n";
                }

                if (currentBranchTradeType == "8")
                {
                    addMDsql = string.Format("\n AND info.trade_type = '8' AND info.branch_no='{0}' \n", currentBranchNo);
                }



            }

            // large_qty converts stock into purchase units: with purchase_spec 12 and stock 30 it
            // yields 2.5000, while a spec of 1, or of zero or below, returns the stock unchanged.
            // nottax_amt divides the stock amount by 1 plus purchase_tax, with a null tax counting
            // as 0, so 113.00 at 0.13 gives 100.00.
            StringBuilder sb = new StringBuilder();
            // DISTINCT removes identical result rows, such as duplicates that arise when the
            // item-element join e matches more than one row for a stock row, since no e column is
            // selected. The cost used by stock_amt, nottax_amt, cost_price and jcstock_amt is
            // avg_cost. It is replaced by 0 when the current branch has trade type "8",
            // Look_Franchise_Stock is "1" and the row's branch is not of trade_type '8'.
            sb.Append("SELECT DISTINCT");
            // The label is read from the same source, p or i, that the obsolete-item filter checks
            // further down, so the '淘汰' rows are exactly the rows hidden when obsolete_item is
            // false.
            if (add_salebaseprice == "1")
            {
                sb.Append(" (case p.sale_flag when '0' then '正常' when '1' then '停售' when '2' then '淘汰' when '3' then '停购'  end) as sale_flag,");
            }
            else
            {
                sb.Append(" (case i.sale_flag when '0' then '正常' when '1' then '停售' when '2' then '淘汰' when '3' then '停购'  end) as sale_flag,");
            }

            // stock_qty and large_qty share one masking tree. Operator "1001" sees the real value,
            // and for an area login HasStockRight alone decides. Otherwise, rows whose first four
            // branch characters equal the current branch use HasStockRight, all other rows use
            // HasOtherStockRight, and a missing right yields 0. Example: a non-area operator at
            // branch "0101" who lacks the other-stock right sees 40 for a row of branch "010101"
            // and 0 for a row of "0201".
            sb.Append(@"stp.place_no,stp.place_name,
                    branch_no = s.branch_no, 
                    branch_name = dbo.fn_get_branch_name(s.branch_no), 
                    item_no = s.item_no, 
                    item_name = i.item_name,
                    --stock_qty = s.stock_qty, 
                    stock_qty = 
                    case when '" + currentOperId + @"' <> '1001' then
                        case '" + strIsAreaLogin + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + strHasOperStockQtyRight + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                case when left(s.branch_no,4) = '" + mBrandCode + @"'
                                then  case '" + strHasOperStockQtyRight + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                else   case '" + strOetherOperStockQtyRight + @"' when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                end
                        
                        end
                    else s.stock_qty
                    end,
                    stock_amt = s.stock_qty*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + Look_Franchise_Stock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end),
                    nottax_amt = (s.stock_qty*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + Look_Franchise_Stock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end))/(1+isnull(i.purchase_tax,0)),
                    purchase_spec = i.purchase_spec,

                    --large_qty = (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END),
                    large_qty = 
                        case when '" + currentOperId + @"' <> '1001' then
                        case '" + strIsAreaLogin + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + strHasOperStockQtyRight + @"'  when '1' then  (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                when '0' then 0 end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                case when left(s.branch_no,4) = '" + mBrandCode + @"'
                                then  case '" + strHasOperStockQtyRight + @"'  when '1' then  (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end 
                                else   case '" + strOetherOperStockQtyRight + @"' when '1' then  (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end 
                                end
                        
                        end
                    else  (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                    end," +
                    "cost_price = (case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + Look_Franchise_Stock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end)," +
                    "");

            // With unified pricing, each price prefers the branch price and falls back to the item
            // price through ISNULL, and each stock_* value is s.stock_qty times that price; for
            // example, 10 units at a branch price of 3.50 give a stock_sale of 35.00. Without it,
            // the sale and base values are fixed zeros and only vip_price, taken from the item
            // record, stays live.
            if (add_salebaseprice == "1")
                sb.Append(@"sale_price =ISNULL(p.sale_price, i.sale_price),
                                stock_sale = s.stock_qty * ISNULL(p.sale_price, i.sale_price),
                                vip_price =ISNULL(p.vip_price, i.vip_price),
                                stock_vip = s.stock_qty * ISNULL(p.vip_price, i.vip_price),
                                base_price = ISNULL(p.base_price, i.base_price), 
                                stock_base = s.stock_qty * ISNULL(p.base_price, i.base_price),");
            else
                sb.Append(@"sale_price =CONVERT(NUMERIC(16,4),0),stock_sale = CONVERT(NUMERIC(16,4),0),base_price = CONVERT(NUMERIC(16,4),0),stock_base =CONVERT(NUMERIC(16,4),0),vip_price =ISNULL(i.vip_price,0),stock_vip = s.stock_qty * ISNULL(i.vip_price,0),");


            // sup_name is the {1} format slot that is filled at the end of GetSqlString.
            // jcstock_qty comes from the jc subquery and is 0 where jc has no row, and jcstock_amt
            // prices it with the same zeroable cost as stock_amt. pro_code1 to pro_code6 are names
            // looked up in t_bd_base_code under types S1 to S6.
            sb.Append(@"  item_subno = i.item_subno,
                                item_rem = i.item_rem,
                                item_supcust = i.item_supcust,
                                unit_no = i.unit_no,
                                item_size = i.item_size,
                                --product_area = i.product_area,
                                item_clsno = i.item_clsno, 
                                item_brand = i.item_brand, 
                                branch_clsno = info.branch_clsno,
                                sup_name = {1},
                                item_clsname = c.item_clsname, 
                                item_brandname = b.item_brandname,
                                branch_clsname = ba.branch_clsname,                        
                                jcstock_amt = ISNULL(jc.jcstock_qty,0)*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + Look_Franchise_Stock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end),
                                jcstock_qty = ISNULL(jc.jcstock_qty,0),
                                pro_code1 = s1.code_name, 
                                pro_code2 = s2.code_name, 
                                pro_code3 = s3.code_name, 
                                pro_code4 = s4.code_name, 
                                pro_code5 = s5.code_name, 
                                pro_code6 = s6.code_name,
                                item_subname = i.item_subname,
                                item_englishname = i.item_englishname,");

            //在途库存
            if (add_onthewaystock == "1")
            {
                // sum_stock_qty reuses the masking tree, but only the stock part is masked; the
                // on-the-way quantity is added even when stock shows as 0. Example: stock 50 with
                // 10 on the way gives 60 with the right and 10 without it. on_the_way_qty is 0
                // where OTW has no row for the branch and item.
                sb.Append(@" on_the_way_qty =isnull(on_the_way_qty,0),     --在途库存
                                --合计库存
                                sum_stock_qty =
                                (case when '" + currentOperId + @"' <> '1001' then
                                    case '" + strIsAreaLogin + @"'
                                    when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                                    then
                                    --库存数量(1001和操作员)             
                                    case '" + strHasOperStockQtyRight + @"'  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                            when '0' then 0 + isnull(on_the_way_qty,0) end 
                        
                                    when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                                    then   
                                    --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                            case when left(s.branch_no,4) = '" + mBrandCode + @"'
                                            then  case '" + strHasOperStockQtyRight + @"'  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                            when '0' then 0 + isnull(on_the_way_qty,0) end 
                                            else   case '" + strOetherOperStockQtyRight + @"' when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                            when '0' then 0 +  isnull(on_the_way_qty,0) end 
                                            end
                        
                                    end
                                else s.stock_qty + isnull(on_the_way_qty,0)
                                end)");
            }
            else
            {
                // Emitting constant zero columns keeps det's column names the same whether or not
                // on-the-way stock is enabled.
                sb.Append(" on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0) ");
            }


            // The inner join to t_im_stock_target keeps only stock rows that have a target row for
            // their branch and item. The place master is left-joined, so an unknown place_no still
            // yields a row, with a null place_name. The jc subquery totals limit_qty minus
            // real_qty from sell_way 'A' rows in four ways: plain stock items; components of
            // combine_sta 1–3 items; components of type-4 items divided into their main item (24
            // pending at item_qty 4 becomes 6); and mixed items multiplied out to their
            // components. Totals of exactly 0 are dropped by the join condition.
            sb.Append(@" 
            FROM t_im_branch_stock s with(nolock) 
            inner JOIN t_im_stock_target st with(nolock)  on st.branch_no=s.branch_no AND s.item_no=st.item_no
            LEFT JOIN t_bd_item_place stp  with(nolock)  on st.place_no=stp.place_no
                    LEFT JOIN
						(
							SELECT t.branch_no, t.item_no, convert(numeric(16,4),sum(jcqty)) as jcstock_qty FROM
							(
						--普通管理库存的商品
							SELECT a.branch_no, a.item_no, limit_qty - isnull(real_qty,0) as jcqty
							FROM t_rm_tend_luggage_info a   with(nolock)  WHERE NOT EXISTS(SELECT 1 FROM t_bd_item_combsplit b   with(nolock) WHERE a.item_no = b.item_no)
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
					INNER JOIN t_bd_branch_info info   with(nolock) ON info.branch_no=left(s.branch_no,4) " + addMDsql);

            // This is an INNER join rather than a LEFT join, so with unified pricing only items
            // priced for the row's four-character branch appear. It must follow the info join
            // because its condition uses info.branch_no.
            if (add_salebaseprice == "1")
                sb.Append(@" INNER JOIN t_pc_branch_price p  with(nolock)  ON p.branch_no = info.branch_no AND p.item_no = i.item_no ");

            // The supplier lookup uses the stock row's supplier, falls back to the item's main
            // supplier, and is restricted to supcust_flag 'S'. When nothing matches, the sup
            // columns stay null and any supcust_no filter excludes the row. The e join serves the
            // item_no filter, which can then match the comb_item_no linked to the stock item in
            // the same four-character branch.
            sb.Append(@"
                    LEFT JOIN t_bd_item_cls c   with(nolock) ON  c.item_clsno = i.item_clsno 
                    LEFT JOIN t_bd_item_brand b   with(nolock) ON b.item_brand = i.item_brand
                    LEFT JOIN t_bd_supcust_info sup with(nolock) ON sup.supcust_no = ISNULL(s.supcust_no,i.main_supcust) AND sup.supcust_flag = 'S'
                    LEFT JOIN t_bd_branch_area ba   with(nolock) ON ba.branch_clsno = info.branch_clsno
                    LEFT JOIN t_bd_base_code s1   with(nolock) ON s1.type_no = 'S1' AND s1.code_id=i.pro_code1
                    LEFT JOIN t_bd_base_code s2   with(nolock) ON s2.type_no = 'S2' AND s2.code_id=i.pro_code2
                    LEFT JOIN t_bd_base_code s3   with(nolock) ON s3.type_no = 'S3' AND s3.code_id=i.pro_code3
                    LEFT JOIN t_bd_base_code s4   with(nolock) ON s4.type_no = 'S4' AND s4.code_id=i.pro_code4
                    LEFT JOIN t_bd_base_code s5   with(nolock) ON s5.type_no = 'S5' AND s5.code_id=i.pro_code5
                    LEFT JOIN t_bd_base_code s6   with(nolock) ON s6.type_no = 'S6' AND s6.code_id=i.pro_code6
                    LEFT JOIN t_bd_item_element e  with(nolock)  on  e.item_no = s.item_no  and e.branch_no = left(s.branch_no,4)");

            // OTW sums real_qty minus order_qty per receiving branch and item; for example, 20
            // sent and 15 received leaves 5. It reads approved DO sheets from the last 14 days
            // that received less than was sent, excluding those referenced by an MD '-' sheet
            // whose order_status is not 0 and those that reference an MD '+' sheet. It also reads
            // approved MD '-' sheets under the same quantity and date rules. The {0} WHERE slot
            // must stay last, after this join.
            if (add_onthewaystock == "1")
                sb.Append(@"LEFT JOIN (
                                    select branchNo,
                                                --oper_date,work_date,
                                                item_no,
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
                                    and m.sheet_no not in  
                                    (
                                        select voucher_no from t_im_sheet_master m   with(nolock)    --剔除少收情况的MD已经入库情况（产生回调）
                                        inner join t_im_sheet_detail d  with(nolock)  on m.sheet_no = d.sheet_no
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
                                    inner join t_im_sheet_detail d   with(nolock)  on m.sheet_no = d.sheet_no
                                    where trans_no = 'MD' and m.db_no = '-' and approve_flag = '1'
                                        and order_status <> '0'
                                        and ISNULL(order_qty,0)<ISNULL(real_qty,0)  --少收情况或者未收情况
                                        and work_date>=DATEADD(day,-14,GETDATE())  --取最近两个礼拜
                                        )temp
 
                                        group by branchNo,item_no
                                ) OTW on OTW.branchNo = info.branch_no and OTW.item_no = s.item_no 
                                {0}");
            else
                sb.Append(" {0} ");

            // strSql now holds a format template, with {0} for the WHERE clause and {1} for the
            // supplier-name expression.
            strSql = sb.ToString();
            #endregion

            #region 条件查询

            // Each predicate starts with AND so it can follow the fixed WHERE 1=1. Every @name
            // used here must be added by GetParams under the same condition, or SQL Server rejects
            // the statement for an undeclared variable. Empty or whitespace-only values add
            // neither a predicate nor a parameter.
            StringBuilder sbWhere = new StringBuilder();
            // GetParams appends %, so this is a prefix match on the full stock branch code: "01"
            // matches both "0101" and "010203".
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                //条件，专柜前缀
                sbWhere.Append(" AND s.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no")
                                  && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The same @item_no prefix matches either the stock item or a comb_item_no from
                // the e join, so searching a combination's number also lists its component stock
                // rows.
                sbWhere.Append(" AND ( s.item_no LIKE @item_no or e.comb_item_no LiKE @item_no  )");
            }
            if (conditions.ContainsKey("item_subno")
                                   && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND i.item_subno LIKE @item_subno");
            }

            // Matches every item whose class code starts with the entered value.
            if (conditions.ContainsKey("item_clsno")
                               && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND i.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand")
                               && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // With brand_one_level_6bit set to "1", the brand must match exactly and GetParams
                // adds no %; otherwise the entered value is treated as a brand-code prefix.
                // GetParams reads the same setting to choose the pattern.
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level_6bit == "1")
                {
                    sbWhere.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    sbWhere.Append(" AND i.item_brand LIKE @item_brand");
                }
            }

            if (conditions.ContainsKey("supcust_no")
                                    && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Filters on the joined supplier rather than on i.item_supcust; GetParams decides
                // whether the value is an exact number or a prefix pattern.
                sbWhere.Append(" AND sup.supcust_no LIKE @supcust_no");
            }

            if (conditions.ContainsKey("item_rem")
                                     && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND i.item_rem LIKE @item_rem");
            }

            if (conditions.ContainsKey("item_name")
                                     && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // GetParams wraps item_name in % on both sides, so this is a contains match,
                // unlike the prefix matches around it.
                sbWhere.Append(" AND i.item_name LIKE @item_name");
            }

            if (conditions.ContainsKey("item_supcust")
                                       && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND i.item_supcust LIKE @item_supcust");
            }

            if (conditions.ContainsKey("branch_clsno")
                                      && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // ISNULL lets rows with no branch class compare as an empty string. Because the
                // pattern is a non-empty value plus %, such rows never match once this filter is
                // set.
                sbWhere.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("stock_less")
                                       && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>())
                                       && conditions["stock_less"].ToObject<decimal?>() != null)
            {
                // The thresholds compare the s.stock_qty column, not the computed stock_qty, and
                // they require both a non-empty string and a value that reads as a decimal. For
                // example, stock_less 5 together with stock_more 0 keeps rows with 0 < qty < 5.
                sbWhere.Append(" AND s.stock_qty < @stock_less");
            }

            if (conditions.ContainsKey("stock_more")
                                         && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>())
                                         && conditions["stock_more"].ToObject<decimal?>() != null)
            {
                sbWhere.Append(" AND s.stock_qty > @stock_more");
            }

            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>()) //只显示有效库存
            {
                // Keeps a row when its stock is non-zero or its jc pending quantity is non-zero.
                // When jc has no row, that side is unknown and the stock test alone decides.
                sbWhere.Append(" AND (s.stock_qty <> 0 or jc.jcstock_qty <> 0) ");
            }

            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())//是否显示淘汰商品
            {
                // Rows with sale flag '2' are hidden only when obsolete_item is present and false;
                // an absent key shows them. The flag is checked on p or i to match the sale_flag
                // that is displayed.
                if (add_salebaseprice == "1")
                    sbWhere.Append(" AND p.sale_flag <> '2' ");
                else
                    sbWhere.Append(" AND i.sale_flag <> '2' ");
            }


            // Branch scoping applies to every operator except "1001". Area logins see the branches
            // returned by GetGrantBranch, inserted verbatim inside IN(...) and limited to header
            // "0000" and a trade_type other than '1'. Branch "0000" operators without super grant
            // see only branches headed by "0000" with a trade_type other than '1'; with super
            // grant they are not narrowed here.
            bool isLook_Other_Stock = SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0", true) == "1";
            bool isSuper_GrantFlag = operGntSrv.SuperGrant_flag(currentOperId);
            if (currentOperId != "1001")
            {
                string newBrand_NoList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);


                if (isAreaLogin)
                {
                    sbWhere.Append(" AND info.branch_no IN(" + newBrand_NoList + ") and info.branch_header='0000' and info.trade_type!='1' ");
                }

                //操作员总部
                else
                {
                    if (currentBranchNo == "0000") //操作员属于总部,只显示0000下属商品
                    {
                        if (!isSuper_GrantFlag)
                        {
                            sbWhere.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                        }
                    }
                    else
                    {

                        //操作员属于特许管理部，显示 特许管理部和该特许管理部下四位商场商品，商品库存次数统计表
                        if (IsBranchHeader(currentBranchNo) == true)
                        {
                            // A header branch sees every branch whose branch_header is itself,
                            // plus itself when its own trade_type is '1'.
                            sbWhere.Append(@" and info.branch_no in (select branch_no from t_bd_branch_info   with(nolock) where branch_header='" + currentBranchNo + @"' or ( trade_type='1' and branch_no='" + currentBranchNo + @"')) ");
                        }
                        else
                        {
                            //是否查看非本商场库存商品,只能查看特许管理部和该特许管理部下四位商场商品，商品库存次数统计表

                            if (isLook_Other_Stock)
                            {
                                // With Look_Other_Stock set to "1", and when the current branch's
                                // header is "0000", the operator sees every branch except "0000"
                                // whose trade_type is not '1'. Otherwise the operator sees every
                                // branch that shares the current branch's header, again excluding
                                // trade_type '1'.
                                sbWhere.Append(@" and (('0000'=(select branch_header from t_bd_branch_info   with(nolock) where branch_no='" + currentBranchNo + @"') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + @"')))");
                            }
                            else
                            {
                                // Without that setting, the operator sees only the current branch,
                                // compared with info.branch_no, which is the four-character prefix
                                // of each stock branch.
                                sbWhere.Append(@" and info.branch_no = '" + currentBranchNo + @"' ");
                            }
                        }
                    }
                }
            }
            //检查此操作员是否有商场权限 ，有包含下级商场，没有 门店


            //数据权限查询
            Boolean havePriceList = UsePriceDataAuthorization();
            DataRightType type;
            String branch_clsnoList;
            // Data grants apply only when UsePriceDataAuthorization is true, and a false flag
            // appends 1=2, which returns no rows. A 商场 grant filters on the joined brand: exactly
            // when brand_one_level_6bit is "1", otherwise by the brand's first one or two
            // characters. A 经营 grant filters on the first one or two characters of the class.
            // Example: the list '01','3' passes brand "0105" through "01" and class "3102" through
            // "3". branch_clsnoList is spliced inside IN(...) as returned.
            var flag = CheckDataGrant(currentOperId, out type, out branch_clsnoList);

            //只控制统一营销价格
            if (havePriceList)
            {
                if (flag == true)
                {
                    if (type == DataRightType.商场)
                    {
                        string add_salebaseprice_data = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);

                        if (add_salebaseprice_data == "1")
                        {
                            sbWhere.AppendFormat(" AND (b.item_brand IN({0})) ", branch_clsnoList);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", branch_clsnoList);
                        }
                    }
                    else if (type == DataRightType.经营)
                    {
                        sbWhere.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", branch_clsnoList);
                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }
            }

                // WHERE 1=1 lets every collected predicate begin with AND. i.item_stock = '1'
                // limits the report to items whose item_stock is '1', whatever the other
                // conditions are.
                string querywhere = string.Format(" WHERE 1=1 AND i.item_stock = '1' {0}", sbWhere.ToString());

            // Fills both template slots; the supplier expression is either the real sup.sup_name
            // column or the constant '****'.
            string sql = string.Format(strSql, querywhere, isViewSupName ? "sup.sup_name" : "'****'");

            return sql;
        }

        #endregion

        #region 合计
        /// <summary>
        /// The sums read the detbystock rows as ds and add a row only when ds.flag is 1. flag
        /// numbers the det rows of each item_no in place_no order. So when one item shows under
        /// places P1 and P2 with 10 units each, only the P1 row is summed and the total is 10.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"
					SUM(case when ds.flag = 1 then stock_qty else 0 end) AS stock_qty,
					SUM(case when ds.flag = 1 then jcstock_qty else 0 end) AS jcstock_qty,
					SUM(case when ds.flag = 1 then large_qty else 0 end) AS large_qty,
					SUM(case when ds.flag = 1 then stock_amt else 0 end) AS stock_amt,
					SUM(case when ds.flag = 1 then jcstock_amt else 0 end) AS jcstock_amt,
					SUM(case when ds.flag = 1 then stock_sale else 0 end) AS stock_sale,
					SUM(case when ds.flag = 1 then stock_base else 0 end) AS stock_base,
					SUM(case when ds.flag = 1 then nottax_amt else 0 end) AS nottax_amt 
				";
        }

        /// <summary>
        /// 生成报表合计数据
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public override ReportSumDTO<RptStockQueryPlaceDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptStockQueryPlaceDTO> reportData = new ReportSumDTO<RptStockQueryPlaceDTO>();

            #region 是否通过存储过程查询
            // When IsQueryByProc is true, the whole result comes from CreateReportSumProc and
            // nothing below runs.
            if (conditions.ContainsKey("IsQueryByProc") && conditions["IsQueryByProc"].ToObject<bool>())
            {
                return CreateReportSumProc(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            }
            #endregion

            // The timestamp is stored on the result and passed into QuerySum.
            reportData.time = DateTime.Now;
            DataTable dt = QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, reportData.time);
            // A null or empty table leaves total and row at their defaults.
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                // total is the COUNT(1) column of the single result row. SyncPropertyValue then
                // copies the summed columns onto row, and level is set to 0 for the totals row.
                reportData.total = SIConverter.TryInt(dr["total"]);
                SyncPropertyValue(reportData.row, dr);
                reportData.row.level = 0;
            }

            return reportData;
        }

        /// <summary>
        /// Runs the totals query for CreateReportSum. The report SQL becomes CTE det, retbystock
        /// numbers the rows of each item, detbystock re-projects the summable columns, and one row
        /// comes back with COUNT(1) as total plus the GetSumSqlString sums. The grid filter is
        /// applied against detbystock, so it can reference only the columns projected there. The
        /// query runs on its own SqlConnection, opened on the repository's connection string,
        /// inside a read-uncommitted transaction.
        /// </summary>
        private DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // Building the SQL and the parameters from the same conditions keeps each @name in the
            // WHERE clause paired with a value.
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumSql = GetSumSqlString();
            // The filter text, after GridFilter.Checked, is appended after an AND; an absent key
            // means no filter.
            string filter = string.Empty; if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            List<SqlParameter> parameters = GetParams(conditions, time);

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            // ARITHABORT is switched on for the batch and off at its end. total counts the
            // filtered detbystock rows, which is the number of rows Query pages over with the same
            // filter.
            string querySql = string.Format(@"set ARITHABORT ON;  WITH det AS({0}),
				retbystock as (select row_number() over(partition by item_no order by place_no,item_no) as flag,place_no, item_no from det where 1=1),
				detbystock AS (SELECT ROW_NUMBER() OVER(ORDER BY det.place_no ) AS rn, rs.flag, 
				det.place_no,place_name,branch_no,branch_name,det.item_no,item_name,item_subno,item_rem,item_supcust,unit_no,item_size,
				stock_qty,jcstock_qty,large_qty,stock_amt,jcstock_amt,stock_sale,stock_base,nottax_amt,
				item_clsno,item_clsname,item_brand,item_brandname,branch_clsno,branch_clsname,
				item_subname,purchase_spec,item_englishname 
				FROM det left join retbystock as rs on rs.place_no = det.place_no and rs.item_no = det.item_no WHERE 1=1  ) 
				SELECT COUNT(1) AS total {1} FROM detbystock as ds WHERE 1=1 {2} ;set ARITHABORT OFF  ",
            sql,
            !string.IsNullOrEmpty(sumSql) ? "," + sumSql : "",
            !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");

            using (SqlConnection conn = new SqlConnection(Repository.Database.Connection.ConnectionString))
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (SqlTransaction transaction = conn.BeginTransaction(IsolationLevel.ReadUncommitted))
                {
                    SqlCommand command = new SqlCommand(querySql, conn, transaction);
                    // Allows up to 360 seconds instead of the ADO.NET default of 30.
                    command.CommandTimeout = 360;
                    command.Parameters.AddRange(parameters.ToArray());
                    try
                    {
                        DataTable dt = new DataTable();
                        SqlDataAdapter adp = new SqlDataAdapter(command);
                        // Fill runs the batch and reads the result before Commit. On any exception
                        // the transaction is rolled back and the exception is rethrown to the
                        // caller.
                        adp.Fill(dt);
                        transaction.Commit();
                        return dt;
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        throw ex;
                    }
                }
            }
        }

        #endregion

        #region 查询

        /// <summary>
        /// Returns one page of report rows. The SQL is built first, so the stored-procedure path
        /// also runs GetSqlString. Otherwise the rows are numbered as rn in place_no order after
        /// the grid filter is applied, and those with rn between beginPosition and endPosition
        /// inclusive are returned; begin 51 and end 100 give the second page of 50. A null bound
        /// leaves that side open. Only the columns projected in detbystock map onto
        /// RptStockQueryPlaceDTO.
        /// </summary>
        public override List<RptStockQueryPlaceDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc
            , Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            #region 通过存储过程查询
            if (conditions.ContainsKey("IsQueryByProc") && conditions["IsQueryByProc"].ToObject<bool>())
            {
                return QueryProc(beginPosition, endPosition, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            }
            #endregion

            #region 通过EF查询
            List<SqlParameter> parameters = GetParams(conditions, time);
            string defaultSort = GetDefaultSort();
            string filter = string.Empty; if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            int startIndex = beginPosition != null && endPosition != null ? beginPosition.Value : -1;
            int size = beginPosition != null && endPosition != null ? endPosition.Value - beginPosition.Value + 1 : -1;
            var tempSort = defaultSort;
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                tempSort = sort;

            // retbystock renames its keys to rs_place_no and rs_item_no so they cannot clash with
            // det's columns, and flag lets the totals count each item once. Unlike QuerySum, this
            // projection also carries sale_flag, vip_price and stock_vip for display.
            string querySql = string.Format(@"set ARITHABORT ON;  WITH det AS({0}), 
				retbystock as (select row_number() over(partition by item_no order by place_no,item_no) as flag,place_no AS rs_place_no, item_no AS rs_item_no from det where 1=1),
				detbystock AS (SELECT ROW_NUMBER() OVER(ORDER BY det.place_no ) AS rn, rs.flag,sale_flag,det.vip_price,det.stock_vip,
				det.place_no,place_name,branch_no,branch_name,det.item_no,item_name,item_subno,item_rem,item_supcust,unit_no,item_size,
				stock_qty,jcstock_qty,large_qty,stock_amt,jcstock_amt,stock_sale,stock_base,nottax_amt,
				item_clsno,item_clsname,item_brand,item_brandname,branch_clsno,branch_clsname,
				item_subname,purchase_spec,item_englishname  
				FROM det left join retbystock as rs on rs.rs_place_no = det.place_no and rs.rs_item_no = det.item_no WHERE 1=1 {3} ) 
				SELECT * FROM detbystock as ds WHERE 1=1 {4} {5} ; 
				set ARITHABORT OFF ",
                        sql, tempSort,
                        !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
                        !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                        beginPosition != null ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                        endPosition != null ? string.Format(" AND rn <= {0}", endPosition.Value) : "");

            // The context's transaction runs at read-uncommitted and SqlQuery enlists in it.
            // ToList sits inside the try because SqlQuery is deferred, so the database call
            // happens there, before Commit.
            DbContextTransaction transaction = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);

            try
            {
                var list = Repository.Database.SqlQuery<RptStockQueryPlaceDTO>(querySql, parameters.ToArray());

                List<RptStockQueryPlaceDTO> rptlist = list.ToList();

                transaction.Commit();

                return rptlist;
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                throw ex;
            }
            finally
            {
                // Runs in finally, so the transaction is disposed on every path, after either
                // Commit or Rollback.
                if (transaction != null) transaction.Dispose();
            }


            #endregion
        }

        #endregion

        #region 合计字典

        /// <summary>
        /// Each expression zeroes the rows whose flag is above 1, keeping only the first place row
        /// of an item; for example, rows with flags 1 and 2 and stock 10 each sum to 10. Each key
        /// names the report column that its expression totals.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            var sumColumns = new Dictionary<string, SumExpression>()
            {

                { "stock_qty", new SumExpression("SUM(iif(flag>1,0,stock_qty))") },
                { "jcstock_qty", new SumExpression("SUM(iif(flag>1,0,jcstock_qty))") },
                { "large_qty", new SumExpression("SUM(iif(flag>1,0,large_qty))") },
                { "stock_amt", new SumExpression("SUM(iif(flag>1,0,stock_amt))") },
                { "jcstock_amt", new SumExpression("SUM(iif(flag>1,0,jcstock_amt))") },
                { "stock_sale", new SumExpression("SUM(iif(flag>1,0,stock_sale))") },
                { "stock_base", new SumExpression("SUM(iif(flag>1,0,stock_base))") },
                { "nottax_amt", new SumExpression("SUM(iif(flag>1,0,nottax_amt))") }

            };
            return sumColumns;

        }
        #endregion

        #region 按部门归类合计分组
        /// <summary>
        /// Rows are grouped by place_no only, so each storage place forms one group.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            List<string> groupBy = new List<string>()
                {
                     "place_no"
                };
            return groupBy;
        }

        #endregion

        #region 排序
        /// <summary>
        /// Returns an empty list, so this report contributes no ordering fields.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> orderby = new List<string>()
                {

                };
            return orderby;
        }

        #endregion

        #region 生成参数列表

        /// <summary>
        /// 供应商检查
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <param name="supcust_flag"></param>
        /// <returns></returns>
        bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository net = new EvmetorRepository();
            // Returns true when at least one supplier row has this number and flag. The values go
            // in as SQL parameters, and the whole rows are loaded only to be counted.
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";

            var iList = net.Database.SqlQuery<t_bd_supcust_info>(sql, new SqlParameter("@supcust_no", supcust_no), new SqlParameter("@supcust_flag", supcust_flag)).ToList(); ;

            if (iList.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Produces the SqlParameter list that matches the predicates GetSqlString adds, using the
        /// same keys and emptiness tests. Text filters become prefix patterns (value plus %). The
        /// exceptions are item_name, wrapped in % on both sides for a contains match, and two
        /// values that stay exact: the brand under brand_one_level_6bit "1" and a bracketed
        /// supplier number.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();


            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no")
                                  && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_name")
                                      && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_subno")
                                   && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_rem")
                                   && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_supcust")
                                 && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno")
                                   && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand")
                                   && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level_6bit == "1")
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }

            }

            if (conditions.ContainsKey("supcust_no")
                       && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                var supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // Input that starts with "[" and contains "]" yields the text between the first
                // "[" and the first "]", so "[S001]Name" becomes "S001", and LIKE without
                // wildcards then compares it exactly. Any other input becomes a prefix pattern.
                if (supcust_no.IndexOf('[') == 0
                    && supcust_no.Contains('[')
                    && supcust_no.Contains(']'))
                {
                    //说明输入了查询的供应商
                    supcust_no = supcust_no.Substring(1, (supcust_no.IndexOf(']') - 1));
                    parameters.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    parameters.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }

            }

            if (conditions.ContainsKey("branch_clsno")
                                      && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("stock_less")
                                    && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>())
                                    && conditions["stock_less"].ToObject<decimal?>() != null)
            {
                // The thresholds are sent as decimal values rather than strings, so the comparison
                // with s.stock_qty is numeric.
                parameters.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
            }

            if (conditions.ContainsKey("stock_more")
                                     && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>())
                                     && conditions["stock_more"].ToObject<decimal?>() != null)
            {
                parameters.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
            }

            return parameters;
        }
        /// <summary>
        /// place_no is also the order of the rn numbering in Query and of the flag numbering in
        /// retbystock.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "place_no";//用于前台主表格定位
        }

        #endregion
        private ISysSettingService sysSetSrv = new SysSettingService();
        /// <summary>
        /// Used by GetSqlString for the super-grant check on branch "0000" operators.
        /// </summary>
        private IOperGrantService operGntSrv = new OperGrantService();
        /// <summary>
        /// Returns the operator's sup_grant_flag from t_sys_operator, or "0" when no operator has
        /// this id. Operator "1001" always gets "0", whatever value is stored, although the lookup
        /// still runs first. A stored null comes back as null.
        /// </summary>
        public string SupGrantFlag(string CurrentOperId)
        {
            string flag = "0";
            var mOper = Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == CurrentOperId);
            if (mOper != null) { flag = mOper.sup_grant_flag; }
            if (CurrentOperId == "1001") { flag = "0"; }
            return flag;
        }
    }
}
