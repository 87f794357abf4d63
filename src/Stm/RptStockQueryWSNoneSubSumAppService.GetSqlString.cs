/*
 * Builds the SQL text for a branch stock report used when the operator has no subordinate-branch
 * rights, and adds two small repository lookups on suppliers and operators. GetSqlString first
 * reads system settings and the operator's stock rights. It writes them as literals into a SELECT
 * over t_im_branch_stock, joined to item, branch, price, category and code tables. It then builds
 * a WHERE clause from the request conditions, branch grants and data rights, and puts that clause
 * into the {0} slot. Filter values from conditions enter only as @name placeholders, while
 * operator, branch and setting values are written straight into the text. checkSupplyNo and
 * SupGrantFlag query the repository directly and are not called by GetSqlString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Web;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;




namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockQueryWSNoneSubSumAppService
    {

        //没有下级权限的情况下使用
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sql = "";
            bool boolSuppNameVisble = false;//供应商名称 打印出来

            BranchService branchSrv = new BranchService();
            // The || short-circuits, so for branch "0000" GetIsSupVisible is never asked. Any
            // other branch shows supplier names only when that call returns "1"; otherwise
            // sup_name comes out as '****'.
            if (currentBranchNo == "0000" || branchSrv.GetIsSupVisible(currentBranchNo) == "1")
            {
                boolSuppNameVisble = true;
            }


            // These flags are kept as "0"/"1" strings rather than bools because they are spliced
            // into the SQL as quoted literals and compared inside CASE expressions there.
            string stockControl = "0";   //是否有库存控制权
            string otherStockControl = "0";//是否有其他库存控制权
            string areaControl = "0";//是否是区域经理
            string currentLoginBranchNo = currentBranchNo;
            string userno = currentOperId;
            areaControl = isAreaLogin ? "1" : "0";

            OperGrantService operGrantSrv = new EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService();
            // Both rights are looked up for every operator, including "1001", even though the
            // generated CASE expressions ignore them for that operator.
            bool hasStockRight = operGrantSrv.HasStockRight(userno);
            bool hasOtherStockRight = operGrantSrv.HasOtherStockRight(userno);

            if (hasStockRight) stockControl = "1";
            if (hasOtherStockRight) otherStockControl = "1";

            // Each setting defaults to "0" when unset. The add_salebaseprice setting decides both
            // which table sale_flag is read from and whether t_pc_branch_price is joined at all,
            // so every place that tests it must stay in step.
            var str_add_onthewaystock = base.SysSettingSrv.GetSystemValByVarId("add_onthewaystock", "0", true);
            var str_add_salebaseprice = base.SysSettingSrv.GetSystemValByVarId("add_salebaseprice", "0", true);

            //对于加盟门店 库存查询  默认只能看到总部数据 除非开启权限
            var joinStoreBranch = "\n";
            var look_joinstore_stock = base.SysSettingSrv.GetSystemValByVarId("Look_Franchise_Stock", "0", true);
            // This fragment is appended to the join condition on t_bd_branch_info. With the
            // setting at "0", a branch whose trade type is not "8", "0" or "1" loses rows of trade
            // type '8'. A trade type "8" branch sees only its own branch. Trade types "0" and "1"
            // keep the bare newline and get no restriction. With the setting at anything but "0",
            // no branch is restricted.
            if (look_joinstore_stock == "0")
            {
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0" && currentBranchTradeType != "1")
                {
                    joinStoreBranch = "\n AND info.trade_type <> '8' \n";
                }
                if (currentBranchTradeType == "8")
                {
                    joinStoreBranch = string.Format("\n AND info.trade_type = '8' AND info.branch_no='{0}' \n", currentBranchNo);
                }
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT");
            // sale_flag must come from p when the price setting is "1", because p is joined only
            // in that case; referencing p otherwise would make the SQL fail. The same rule governs
            // the obsolete_item filter below.
            if (str_add_salebaseprice == "1")
            {
                sb.Append(" (case p.sale_flag when '0' then '正常' when '1' then '停售' when '2' then '淘汰' when '3' then '停购'  end) as sale_flag,");
            }
            else
            {
                sb.Append(" (case i.sale_flag when '0' then '正常' when '1' then '停售' when '2' then '淘汰' when '3' then '停购'  end) as sale_flag,");
            }
            // For any operator but "1001", stock_qty is masked to 0 unless allowed. Area logins
            // use stockControl for every row. Other logins use stockControl for rows whose first
            // four branch characters equal the login branch, and otherStockControl for the rest.
            // Example: login branch "0001", stockControl "1", otherStockControl "0": a row of
            // branch "000102" shows its quantity, a row of "000201" shows 0. stock_amt and
            // cost_price become 0 only when the login trade type is "8", Look_Franchise_Stock is
            // "1" and the row's branch is not type '8'. nottax_amt divides by 1 plus purchase_tax,
            // so 113 at 0.13 gives 100. large_qty applies the same masking; a purchase_spec of 1
            // or below zero keeps stock_qty, else 24 / 6 gives 4.
            sb.Append(@"
                    branch_no = s.branch_no, 
                    branch_name = dbo.fn_get_branch_name(s.branch_no), 
                    item_no = s.item_no, 
                    item_name = i.item_name,
                    --stock_qty = s.stock_qty,   --原来
                    stock_qty = 
                    case when '" + currentOperId + @"' <> '1001' then
                        case '" + areaControl + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + stockControl + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                case when left(s.branch_no,4) = '" + currentLoginBranchNo + @"'
                                then  case '" + stockControl + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                else   case '" + otherStockControl + @"' when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                end
                        
                        end
                    else s.stock_qty
                    end, 
                    stock_amt = s.stock_qty*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + look_joinstore_stock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end),
                    nottax_amt = (s.stock_qty*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + look_joinstore_stock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end))/(1+isnull(i.purchase_tax,0)),
                    purchase_spec = i.purchase_spec,

                    --large_qty = (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END),
                    large_qty = case when '" + currentOperId + @"' <> '1001' then
                        case '" + areaControl + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + stockControl + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                case when left(s.branch_no,4) = '" + currentLoginBranchNo + @"'
                                then  case '" + stockControl + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end 
                                else   case '" + otherStockControl + @"' when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                when '0' then 0 end 
                                end
                        
                        end
                    else (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                    end,
                    cost_price = (case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + look_joinstore_stock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end),");

            // With branch prices on, each price falls back to the item's own price through ISNULL
            // when the branch price is null, and each stock_ column multiplies stock_qty by that
            // price. Without them, the sale, base and scheme amounts are fixed zeros, and only the
            // vip columns use the item price, with null treated as 0.
            if (str_add_salebaseprice == "1")
                sb.Append(@"sale_price =ISNULL(p.sale_price, i.sale_price),
                                        stock_sale = s.stock_qty * ISNULL(p.sale_price, i.sale_price),
                                scheme_price=ISNULL(p.scheme_price, i.scheme_price),
                                stock_scheme=s.stock_qty * ISNULL(p.scheme_price, i.scheme_price),
                                vip_price =ISNULL(p.vip_price, i.vip_price),
                                stock_vip = s.stock_qty * ISNULL(p.vip_price, i.vip_price),
                                        base_price = ISNULL(p.base_price, i.base_price), 
                                        stock_base = s.stock_qty * ISNULL(p.base_price, i.base_price)," );
            else
                sb.Append(@"sale_price =CONVERT(NUMERIC(16,4),0),stock_sale = CONVERT(NUMERIC(16,4),0),base_price = CONVERT(NUMERIC(16,4),0),stock_base =CONVERT(NUMERIC(16,4),0),stock_scheme= CONVERT(NUMERIC(16,4),0),vip_price =ISNULL(i.vip_price, 0),stock_vip = s.stock_qty * ISNULL(i.vip_price, 0),");
            // The supplier column is chosen in C#, so the SQL either reads sup.sup_name or returns
            // the literal '****' for every row. jcstock_amt uses the same zero-cost rule as
            // stock_amt, and jcstock_qty is 0 when the jc subquery has no row for the item.
            sb.Append(@" item_subno = i.item_subno,
                    item_rem = i.item_rem,
                    item_supcust = i.item_supcust,
                    unit_no = i.unit_no,
                    item_size = i.item_size,
                    item_clsno = i.item_clsno, 
                    item_brand = i.item_brand, 
                    branch_clsno = info.branch_clsno,
                    sup_name = " + (boolSuppNameVisble ? "sup.sup_name" : "'****'") + @",
                    item_clsname = c.item_clsname, 
                    item_brandname = b.item_brandname,
                    branch_clsname = ba.branch_clsname,                        
                    jcstock_amt = ISNULL(jc.jcstock_qty,0)*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + look_joinstore_stock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end),
                    jcstock_qty = ISNULL(jc.jcstock_qty,0),
                    pro_code1 = s1.code_name, 
                    pro_code2 = s2.code_name, 
                    pro_code3 = s3.code_name, 
                    pro_code4 = s4.code_name, 
                    pro_code5 = s5.code_name, 
                    pro_code6 = s6.code_name,
                    pro_code7 = i.pro_code7, 
                    pro_code8 = i.pro_code8, 
                    pro_code9 = i.pro_code9,
                    item_subname = i.item_subname,
                    item_englishname = i.item_englishname,");

            //如果开启在途库存
            if (str_add_onthewaystock == "1")
            {
                //在途库存
                sb.Append(@"  on_the_way_qty = isnull(on_the_way_qty,0),     --在途库存
                            --合计库存
                            sum_stock_qty = 
                            case when '" + currentOperId + @"' <> '1001' then
                                case '" + areaControl + @"'
                                when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                                then
                                --库存数量(1001和操作员)             
                                case '" + stockControl + @"'  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                        when '0' then 0 + isnull(on_the_way_qty,0) end 
                        
                                when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                                then   
                                --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                        case when left(s.branch_no,4) = '" + currentLoginBranchNo + @"'
                                        then  case '" + stockControl + @"'  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                        when '0' then 0 + isnull(on_the_way_qty,0) end 
                                        else   case '" + otherStockControl + @"' when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                        when '0' then 0 +  isnull(on_the_way_qty,0) end 
                                        end
                        
                                end
                            else s.stock_qty + isnull(on_the_way_qty,0)
                            end");
            }
            else
                sb.Append(" on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0) ");

            // with(nolock) reads without shared locks, so figures may include uncommitted changes.
            // The jc subquery sums limit_qty minus real_qty from t_rm_tend_luggage_info rows with
            // sell_way 'A' across four cases. The first is plain items absent from
            // t_bd_item_combsplit with stock_flag '1'. The second is items that are components of
            // items with combine_sta 1, 2 or 3. The third moves quantity to the combined item with
            // combine_sta '4', divided by item_qty, so 12 with item_qty 6 gives 2. The fourth
            // spreads it to element items, multiplied, so 3 with item_qty 4 gives 12. Zero sums
            // are dropped by the join. Branch info is matched on the first four characters of
            // s.branch_no.
            sb.Append(@" FROM t_im_branch_stock s  with(nolock)
                    LEFT JOIN
						(
							SELECT t.branch_no, t.item_no, convert(numeric(16,4),sum(jcqty)) as jcstock_qty FROM
							(
							--普通管理库存的商品
								SELECT a.branch_no, a.item_no, limit_qty - isnull(real_qty,0) as jcqty
								FROM t_rm_tend_luggage_info a  with(nolock) WHERE NOT EXISTS(SELECT 1 FROM t_bd_item_combsplit b WHERE a.item_no = b.item_no)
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
					INNER JOIN t_bd_branch_info info with(nolock)  ON info.branch_no=left(s.branch_no,4) " + joinStoreBranch + @"");
            // This is an INNER JOIN, so with branch prices on, any stock row without a
            // t_pc_branch_price row for its branch and item drops out of the report entirely.
            if (str_add_salebaseprice == "1")
            {
                sb.Append(@" INNER JOIN t_pc_branch_price p  with(nolock) ON p.branch_no = info.branch_no AND p.item_no = s.item_no ");
            }
            // The supplier is taken from the stock row's supcust_no, or from the item's
            // main_supcust when that is null, and only matches suppliers with flag 'S'. The
            // t_bd_item_element join is what lets the item_no filter also match a combined item
            // number.
            sb.Append(@"
                    LEFT JOIN t_bd_item_cls c with(nolock)  ON  c.item_clsno = i.item_clsno 
                    LEFT JOIN t_bd_item_brand b with(nolock)  ON b.item_brand = i.item_brand
                    LEFT JOIN t_bd_supcust_info sup with(nolock) ON sup.supcust_no = ISNULL(s.supcust_no,i.main_supcust) AND sup.supcust_flag = 'S'
                    LEFT JOIN t_bd_branch_area ba  with(nolock) ON ba.branch_clsno = info.branch_clsno 
                    LEFT JOIN t_bd_base_code s1  with(nolock) ON s1.type_no = 'S1' AND s1.code_id=i.pro_code1
                    LEFT JOIN t_bd_base_code s2  with(nolock) ON s2.type_no = 'S2' AND s2.code_id=i.pro_code2
                    LEFT JOIN t_bd_base_code s3  with(nolock) ON s3.type_no = 'S3' AND s3.code_id=i.pro_code3
                    LEFT JOIN t_bd_base_code s4  with(nolock) ON s4.type_no = 'S4' AND s4.code_id=i.pro_code4
                    LEFT JOIN t_bd_base_code s5  with(nolock) ON s5.type_no = 'S5' AND s5.code_id=i.pro_code5
                    LEFT JOIN t_bd_base_code s6  with(nolock) ON s6.type_no = 'S6' AND s6.code_id=i.pro_code6                   
                    LEFT JOIN t_bd_item_element e  with(nolock) on  e.item_no = s.item_no  and e.branch_no = left(s.branch_no,4) ");
            // In-transit quantity is real_qty minus order_qty per branch and item, so real 10
            // against order 7 adds 3. It comes from approved 'DO' sheets with order_qty below
            // real_qty and a work_date in the last 14 days. Sheets referenced by an 'MD' '-' sheet
            // with nonzero order_status are excluded, as are sheets whose voucher is an 'MD' '+'
            // sheet. A 'DO' sheet referenced by an 'MD' '-' sheet is credited to the first four
            // characters of its own branch_no; otherwise a four-character branch_no is used, else
            // d_branch_no. Approved 'MD' '-' sheets with order_status other than '0' are added
            // under the first four characters of d_branch_no.
            if (str_add_onthewaystock == "1")
            {
                sb.Append(@" LEFT JOIN (
                                    select branchNo,item_no,
                                        sum((isnull(real_qty,0) - ISNULL(order_qty,0))) as on_the_way_qty
                                    from
                                    (
                                    select m.sheet_no,branch_no,d_branch_no,
                                            --case when len(branch_no)=4 then left(branch_no,4) else left(d_branch_no,4) end branchNo,
                                                case when (select count(mm.sheet_no) 
                                                        from t_im_sheet_master mm  with(nolock)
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
                                        select voucher_no from t_im_sheet_master m   with(nolock)  --剔除少收情况的MD已经入库情况（产生回调）
                                        inner join t_im_sheet_detail d  with(nolock) on m.sheet_no = d.sheet_no
                                        where trans_no = 'MD' and m.db_no = '-' and order_status <> 0
                                        union all
										select sheet_no from t_im_sheet_master  with(nolock)  --过滤掉引用差异单MD(+)的直调出库单（因引用MD(+)单据产生的DO单据，直调入库单，不可以引用刚刚产生的DO单据，因产生差异单已经多收了，无需显示在途库存）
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
                sb.Append(" {0} ");
            // At this point the text holds a single {0} slot for the WHERE clause, filled by
            // string.Format at the end. Any other brace in the text built so far would be read as
            // a format item too.
            sql = sb.ToString();

            //分支Id
            var sbWhere = new StringBuilder();
            // Each optional filter is added only when its key is present and the value is not
            // blank after trimming. Only the @name placeholder enters the text, so values never
            // change the SQL shape here.
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(@" AND s.branch_no LIKE @branch_no");
            }
            // The item number matches either the stock item itself or, through the element join,
            // the combined item it belongs to.
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(@" AND ( s.item_no LIKE @item_no or e.comb_item_no LiKE @item_no  )");
            }
            if (conditions.ContainsKey("item_subno") && !String.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(@" AND i.item_subno LIKE @item_subno");
            }
            //商品类别
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(@" AND i.item_clsno LIKE @item_clsno");
            }
            //商品品牌
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                //是否统计六位品牌 最新
                var six_branch = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                // With six-bit brands on, the brand must match exactly; otherwise LIKE is used, so
                // a pattern passed in @item_brand can match a family of brands.
                if (six_branch == "1")
                {
                    //如果开启六位品牌统计则 生效
                    sbWhere.Append(@" AND i.item_brand = @item_brand");
                }
                else
                {
                    sbWhere.Append(@" AND i.item_brand LIKE @item_brand");
                }
            }
            //主要供应商--revised  
            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(@" AND sup.supcust_no LIKE @supcust_no");
            }

            //值货类型
            if (conditions.ContainsKey("item_rem") && !String.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                sbWhere.Append(@" AND i.item_rem LIKE @item_rem");
            }
            //商品名称
            if (conditions.ContainsKey("item_name") && !String.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                sbWhere.Append(@" AND i.item_name LIKE @item_name");
            }
            //商品规格
            if (conditions.ContainsKey("item_supcust") && !String.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                sbWhere.Append(@" AND i.item_supcust LIKE @item_supcust");
            }
            //门店类别
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // ISNULL lets branches with no class still be compared against the pattern; a null
                // class would otherwise never satisfy LIKE.
                sbWhere.Append(@" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }
            //库存量小于
            if (conditions.ContainsKey("stock_less") && !String.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()) && conditions["stock_less"].ToObject<decimal?>().HasValue)
            {
                // The stock bounds are applied only when the value is a non-empty string that
                // converts to a decimal, and they test the raw s.stock_qty, not the masked column
                // shown in the output.
                sbWhere.Append(@" AND s.stock_qty < @stock_less");
            }
            //库存量大于
            if (conditions.ContainsKey("stock_more") && !String.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()) && conditions["stock_more"].ToObject<decimal?>().HasValue)
            {
                sbWhere.Append(@" AND s.stock_qty > @stock_more");
            }
            //只显示有效库存
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                // When jc has no row, jc.jcstock_qty is null and that half of the OR is not true,
                // so such rows stay only if s.stock_qty is nonzero.
                sbWhere.Append(" AND (s.stock_qty <> 0 or jc.jcstock_qty <> 0) ");
            }
            // The filter runs only when the key is present and false. It then drops sale_flag '2'
            // from the same table sale_flag is displayed from; an absent key leaves every flag in.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                if (str_add_salebaseprice == "1")
                    sbWhere.Append(" AND p.sale_flag <> '2' ");
                else
                    sbWhere.Append(" AND i.sale_flag <> '2' ");
            }

            // isSuperGrant is read for every operator but only matters when an operator other than
            // "1001" logs in at branch "0000" without an area login.
            bool visableOtherBranch = base.SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0", true) == "1";
            bool isSuperGrant = operGntSrv.SuperGrant_flag(currentOperId);//超级权限
            // Operator "1001" skips every branch restriction below. Everyone else falls into
            // exactly one of five cases, chosen by area login, branch "0000", branch-header status
            // and the Look_Other_Stock setting.
            if (currentOperId != "1001")
            {
                //不是超级管理员才进行分店权限控制
                string branchGrant = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                if (isAreaLogin)
                {
                    // Area logins see only the branches GetGrantBranch returns, further limited to
                    // header '0000' and trade type other than '1'. That return value is spliced
                    // into IN(...) as is.
                    sbWhere.Append(string.Format(" AND info.branch_no IN({0}) and info.branch_header='0000' and info.trade_type!='1' ", branchGrant));
                }
                else
                {
                    // At branch "0000", an operator with the super-grant flag gets no branch
                    // limit; anyone else is limited to header '0000' branches that are not trade
                    // type '1'.
                    if (currentBranchNo == "0000")
                    {
                        if (!isSuperGrant)
                        {
                            sbWhere.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                        }
                    }
                    else
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A header branch sees the branches it heads, plus itself when its own
                            // trade type is '1'.
                            sbWhere.Append(" and info.branch_no in (select branch_no from t_bd_branch_info where branch_header='" + currentBranchNo + "' or ( trade_type='1' and branch_no='" + currentBranchNo + "')) ");
                        }
                        else
                        {
                            // With Look_Other_Stock on, a branch whose header is '0000' sees every
                            // non-'0000' branch that is not trade type '1'. A branch under another
                            // header sees the non-'1' branches sharing that header. With the
                            // setting off, only its own branch is shown.
                            if (visableOtherBranch)
                            {
                                //查看所有分店库存
                                sbWhere.Append(" and (('0000'=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "')))");
                            }
                            else
                            {
                                sbWhere.Append(" and info.branch_no = '" + currentBranchNo + "' ");
                            }
                        }
                    }
                }
            }
            /*******************商品价格权限******************/
            //获取系统设置商品权限是否同时设定价格权限
            bool useDataAuthorization = UsePriceDataAuthorization();

            //判断操作员是否启用商品查询的选项
            DataRightType dataRightType;
            string dataRightConditions;
            // CheckDataGrant is called even when price data authorization is off; its result is
            // then ignored and no data-right filter is added.
            var checkResult = CheckDataGrant(currentOperId, out dataRightType, out dataRightConditions);

            // dataRightConditions is spliced into IN(...) as is, so it must already be a valid SQL
            // list. A data-right type other than Brand or ItemClass adds no filter.
            if (useDataAuthorization)
            {
                if (checkResult)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        //是否统计六位品牌 最新
                        var six_branch1 = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (six_branch1 == "1")
                        {
                            sbWhere.AppendFormat(" AND (b.item_brand IN({0})) ", dataRightConditions);
                        }
                        else
                        {
                            // Without six-bit brands, a brand passes if its first two or first one
                            // characters are in the list, so brand "0312" passes on "03" or on
                            // "0".
                            sbWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightConditions);
                        }
                    }
                    else if (dataRightType == DataRightType.ItemClass)
                    {
                        // Item classes follow the same two-or-one-character prefix rule, so class
                        // "1205" passes when "12" or "1" is in the list.
                        sbWhere.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", dataRightConditions);
                    }
                }
                else
                {
                    // A failed data-grant check, with authorization on, makes the WHERE always
                    // false, so the report comes back empty.
                    sbWhere.Append(" AND 1=2");
                }
            }
            /******************************************************************/
            string where = string.Format(" WHERE 1=1  AND i.item_stock = '1' {0}", sbWhere.ToString());

            // The WHERE starts with 1=1 so that every appended condition can begin with AND, and
            // i.item_stock = '1' always limits the report to stock-managed items. Only {0} appears
            // in the text, so only the WHERE string is substituted.
            string result = string.Format(sql, where, boolSuppNameVisble ? "sup.sup_name" : "'****'");
            return result;
        }


        /// <summary>
        /// 检查供应商是否存在
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <param name="supcust_flag"></param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // The check is true as soon as any supplier row has both the given number and flag.
            // Both values are passed as SqlParameters, so they do not change the SQL text.
            EvmetorRepository Repository = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> list = Repository.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no),
                new SqlParameter("@supcust_flag", supcust_flag)
                ).ToList<t_bd_supcust_info>();
            if (list.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }



        public string SupGrantFlag(string CurrentOperId)
        {
            string SupGrant_flag = "0";
            // When no operator has this id, the flag stays "0". Otherwise the stored
            // sup_grant_flag is returned exactly as read, which may itself be null.
            var opFlag = this.Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == CurrentOperId);
            if (opFlag != null)
            {
                SupGrant_flag = opFlag.sup_grant_flag;
            }

            // Operator "1001" always gets "0", whatever its stored flag says, because this check
            // runs after the lookup and overrides its result.
            if (CurrentOperId == "1001")
            {
                SupGrant_flag = "0";
            }
            return SupGrant_flag;
        }
    }
}
