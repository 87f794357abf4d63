/*
 * Builds the T-SQL text and the parameter list for a per-item stock report, through the hooks that
 * BaseReportAppService lets it override. GetSqlString builds an inner grouped SELECT over branch
 * stock rows with two format slots: {0} for the WHERE clause and {1} for the supplier-name
 * expression. It then wraps that SELECT as derived table B and adds an average price column.
 * Operator rights and system settings are read first and written into the text as quoted
 * constants, so each SQL CASE branch is settled before the query runs. GetParams must add a
 * parameter for each filter GetSqlString appends, under the same test, or the query refers to an
 * undeclared variable.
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

namespace EVMETOR.ESHOP5.Application.Ixviro
{
    /// <summary>
    /// Report service whose rows are RptStockQueryItemDTO. Besides the SQL hooks it has a private
    /// supplier lookup and a public query for an operator's sup_grant_flag.
    /// </summary>
    public class RptStockQueryItemAppService : BaseReportAppService<RptStockQueryItemDTO>
    {
        /// <summary>
        /// Reads brand_one_level_6bit, which picks exact or prefix brand matching in both
        /// GetSqlString and GetParams; other settings come through base.SysSettingSrv.
        /// </summary>
        ISysSettingService sysSetSrv = new SysSettingService();
        /// <summary>
        /// Used for SuperGrant_flag, which lifts the header-0000 branch limit for an operator
        /// logged in at branch 0000.
        /// </summary>
        IOperGrantService operGntSrv = new OperGrantService();
        /// <summary>
        /// Returns the full report SQL with the WHERE clause and supplier expression already
        /// formatted in; filter values are bound from GetParams. Operator id, branch number, trade
        /// type and rights are written into the SQL as quoted literals rather than as parameters.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlStr = "";
            bool supGrant = false;
            // Supplier names are shown only at branch 0000 or at a branch for which
            // GetIsSupVisible returns "1"; otherwise slot {1} becomes the literal '****'.
            var branchSrv = new BranchService();
            if ((currentBranchNo == "0000") || (branchSrv.GetIsSupVisible(currentBranchNo) == "1"))
                supGrant = true;

            // Rights are held as "0"/"1" strings because they are written into SQL as CASE
            // selectors such as case '1' when '1' then s.stock_qty, so the SQL text itself settles
            // the permission test.
            var stockVisiable = "0";
            var otherStockVisiable = "0";
            var isAreaLoginStr = "0";
            var CurentBranchNo = currentBranchNo;
            var CurentOpertorId = currentOperId;
            isAreaLoginStr = isAreaLogin ? "1" : "0";
            var oerGntSrv = new OperGrantService();
            // The stock right covers rows of the operator's own branch, and every row on an area
            // login. The other-stock right covers rows of other branches on a non-area login.
            var canStock = oerGntSrv.HasStockRight(CurentOpertorId);
            var hasOtherStockRight = oerGntSrv.HasOtherStockRight(CurentOpertorId);
            if (canStock) stockVisiable = "1";
            if (hasOtherStockRight) otherStockVisiable = "1";

            // With "1", adds on-the-way columns and the OTW join; any other value yields zero
            // columns and no join.
            string add_onthewaystock = base.SysSettingSrv.GetSystemValByVarId("add_onthewaystock", "0");
            // With "1", each item needs a t_pc_branch_price row for its branch (inner join), and
            // the obsolete filter reads that row's sale_flag.
            string add_salebaseprice = base.SysSettingSrv.GetSystemValByVarId("add_salebaseprice", "0");
            // A bare newline leaves the branch join unrestricted. This text is appended right
            // after the ON clause of the t_bd_branch_info inner join, so any AND it adds filters
            // rows.
            string tmpbranchsql = "\n";
            string Look_Franchise_Stock = base.SysSettingSrv.GetSystemValByVarId("Look_Franchise_Stock", "0");
            // With Look_Franchise_Stock "0", a type 8 branch sees only itself, and types other
            // than 0, 1 and 8 cannot see type 8 branches; types 0 and 1 stay unrestricted. With
            // "1", no join filter is added; instead cost columns are zeroed for a type 8 viewer on
            // non-8 branches.
            if (Look_Franchise_Stock == "0")
            {
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0" && currentBranchTradeType != "1")  //非加盟店看 门店和配送中心和总部
                {
                    tmpbranchsql = "\n AND info.trade_type <> '8' \n";
                }
                if (currentBranchTradeType == "8")  //加盟店只能看自己
                {
                    // The current branch number is written into the filter, so a type 8 viewer
                    // keeps only rows whose four-character branch is its own.
                    tmpbranchsql = String.Format("\n AND info.trade_type = '8' AND info.branch_no='{0}' \n", currentBranchNo);
                }
            }

            StringBuilder strSumBuider = new StringBuilder();
            // average_price is stock_amt/stock_qty with a zero guard. For example, 150 over 30
            // gives 5, and a stock_qty of 0 gives 0 instead of a divide error.
            strSumBuider.Append(@"   Select *, (case when B.stock_qty = 0 then 0   
                      else B.stock_amt/B.stock_qty  end) as average_price
                     FROM (");

            strSumBuider.Append(@"                              
                    SELECT");
            // Maps sale_flag 0 to 3 to display text; other codes give NULL. stock_vip is vip_price
            // times the masked quantity also used for stock_qty. Operator 1001 sums all rows; an
            // area login sums them only with the stock right. Other logins apply the stock right
            // to rows whose left(s.branch_no,4) is the current branch and the other-stock right to
            // the rest. Example: at branch 0101 with only the stock right, rows 0101=8 and 0202=5
            // give 8. sale_price prefers the pc branch price over the item price.
            strSumBuider.Append(string.Concat(@" (case i.sale_flag when '0' then '正常' when '1' then '停售' when '2' then '淘汰' when '3' then '停购'  end) as sale_flag,i.vip_price,stock_vip =i.vip_price*(case when ", $"'{currentOperId}'", @" ", @"<> '1001' then
                        case ", $"'{isAreaLoginStr}'", @"
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case ", $"'{stockVisiable}'", @"  when '1' then s.stock_qty 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = ", $"'{CurentBranchNo}'", @"
                                then  case ", $"'{stockVisiable}'", @"  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                else   case ", $"'{otherStockVisiable}'", @"
                                when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                end
                                )
                        end
                    else sum(s.stock_qty)
                    end), i.price,i.base_price,isnull(pc.sale_price,i.sale_price) sale_price,"));

            // {1} is filled by string.Format at the end with sup.sup_name or '****'. sup.sup_name
            // is in GROUP BY, so either form is valid.
            strSumBuider.Append(@"item_no = s.item_no, 
                    sup_name = {1},
                    item_name = i.item_name,
                    item_subno = i.item_subno,
                    item_rem = i.item_rem,
                    item_supcust = i.item_supcust,
                    unit_no = i.unit_no,
                    item_size = i.item_size,
                    item_clsno = i.item_clsno, 
                    item_brand = i.item_brand, 
                    item_clsname = c.item_clsname, 
                    item_brandname = b.item_brandname,
                    purchase_spec = i.purchase_spec, 
                    stock_qty = ");

            // stock_qty repeats the masking above. large_qty applies it to
            // stock_qty/purchase_spec: 24 units with spec 12 give 2, and a spec of 1 or below 1
            // keeps units. stock_amt, nottax_amt and jcstock_amt use unmasked quantities times
            // avg_cost; the cost is forced to 0 only for a type 8 viewer under
            // Look_Franchise_Stock '1' on rows of non-8 branches. nottax_amt removes purchase_tax
            // per row: 10 at cost 11.3 with tax 0.13 gives 113/1.13 = 100.
            strSumBuider.Append(string.Concat(@"
                    case when ", $"'{currentOperId}'", @" <> '1001' then
                        case ", $"'{isAreaLoginStr}'", @"
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case ", $"'{stockVisiable}'", @"  when '1' then s.stock_qty 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = ", $"'{CurentBranchNo}'", @"
                                then  case ", $"'{stockVisiable}'", @"  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                else   case ", $"'{otherStockVisiable}'", @" when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                end
                                )
                        end
                    else sum(s.stock_qty)
                    end,

                    stock_amt = SUM(s.stock_qty*(case when ", $"'{currentBranchTradeType}'", @" = '8' 
                                                        and ", $"'{Look_Franchise_Stock}'", @" = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end)),     
                    nottax_amt = SUM((s.stock_qty*(case when ", $"'{currentBranchTradeType}'", @" = '8' 
                                                        and ", $"'{Look_Franchise_Stock}'", @" = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end))/(1+isnull(i.purchase_tax,0))),
                    --large_qty = SUM(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END),                        
                    large_qty = 
                        case when ", $"'{currentOperId}'", @" <> '1001' then
                        case ", $"'{isAreaLoginStr}'", @"
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case ", $"'{stockVisiable}'", @"  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = ", $"'{CurentBranchNo}'", @"
                                then  case ", $"'{stockVisiable}'", @"  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                when '0' then 0 end 
                                else   case ", $"'{otherStockVisiable}'", @" when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end 
                                end
                                )
                        end
                    else sum(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                    end,

                    jcstock_amt = SUM(ISNULL(jc.jcstock_qty,0)*(case when ", $"'{currentBranchTradeType}'", @" = '8' 
                                                        and ", $"'{Look_Franchise_Stock}'", @" = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end)),
                    jcstock_qty = sum(isnull(jc.jcstock_qty,0)),
                    pro_code1 = s1.code_name, 
                    pro_code2 = s2.code_name, 
                    pro_code3 = s3.code_name, 
                    pro_code4 = s4.code_name, 
                    pro_code5 = s5.code_name, 
                    pro_code6 = s6.code_name,
                    item_subname = i.item_subname,
                    item_englishname = i.item_englishname,"));

            // sum_stock_qty is stock plus on-the-way quantity. on_the_way_qty itself is never
            // masked, so when stock is hidden only the on-the-way part remains. Example: own stock
            // 8 hidden with 3 on the way gives 3.
            if (add_onthewaystock == "1")
            {
                strSumBuider.Append(@"on_the_way_qty = sum(isnull(on_the_way_qty,0)),     --在途库存
                    --合计库存
                    sum_stock_qty = 
                    case when '" + currentOperId + @"' <> '1001' then
                        case " + $"'{isAreaLoginStr}'" + @"
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case " + $"'{stockVisiable}'" + @"  when '1' then sum(s.stock_qty + isnull(on_the_way_qty,0))
                                                when '0' then sum(isnull(on_the_way_qty,0)) end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + CurentBranchNo + @"'
                                then  case " + $"'{stockVisiable}'" + @"  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                else   case " + $"'{otherStockVisiable}'" + @" when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                end
                                )
                        end
                    else sum(s.stock_qty + isnull(on_the_way_qty,0))
                    end");
            }
            else
            {
                // Constant zero columns keep the output columns the same whether or not on-the-way
                // stock is enabled, so GetSumSqlString and the outer select see one shape.
                strSumBuider.Append(" on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0) ");
            }

            // jc sums limit_qty minus real_qty per branch and item over t_rm_tend_luggage_info
            // rows with sell_way 'A'. It draws on four sources: items not in t_bd_item_combsplit
            // with stock_flag '1'; components of combine_sta 1, 2 or 3 items; items moved to a
            // combine_sta 4 main item, divided by item_qty; and t_bd_item_element components,
            // multiplied by item_qty. An item_qty of 0 or less counts as 1. Example: remaining 6
            // with item_qty 3 gives 2 on the main item, or 18 on each component. The join drops
            // zero totals.
            strSumBuider.Append(string.Concat(@" FROM t_im_branch_stock s with(nolock) 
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
 left join t_pc_branch_price pc with(nolock) ON s.item_no = pc.item_no and left(s.branch_no,4)=pc.branch_no
                    LEFT JOIN t_bd_supcust_info sup with(nolock) ON sup.supcust_no = i.main_supcust AND sup.supcust_flag = 'S'
					INNER JOIN t_bd_branch_info info   with(nolock) ON info.branch_no=left(s.branch_no,4) ", tmpbranchsql));
            // Being an inner join, this drops stock rows whose item has no branch price at that
            // branch.
            if (add_salebaseprice == "1")
                strSumBuider.Append(" INNER JOIN t_pc_branch_price p  with(nolock)  ON p.branch_no = info.branch_no AND p.item_no = i.item_no ");
            // Property codes pro_code1 to pro_code6 are looked up in t_bd_base_code under types S1
            // to S6. The e join lets the item_no filter also match e.comb_item_no, so a search by
            // combination number finds the stock rows of its element items.
            strSumBuider.Append(@"
                    LEFT JOIN t_bd_item_cls c   with(nolock) ON  c.item_clsno = i.item_clsno 
                    LEFT JOIN t_bd_item_brand b   with(nolock) ON b.item_brand = i.item_brand
                    LEFT JOIN t_bd_base_code s1   with(nolock) ON s1.type_no = 'S1' AND s1.code_id=i.pro_code1
                    LEFT JOIN t_bd_base_code s2   with(nolock) ON s2.type_no = 'S2' AND s2.code_id=i.pro_code2
                    LEFT JOIN t_bd_base_code s3   with(nolock) ON s3.type_no = 'S3' AND s3.code_id=i.pro_code3
                    LEFT JOIN t_bd_base_code s4   with(nolock) ON s4.type_no = 'S4' AND s4.code_id=i.pro_code4
                    LEFT JOIN t_bd_base_code s5   with(nolock) ON s5.type_no = 'S5' AND s5.code_id=i.pro_code5
                    LEFT JOIN t_bd_base_code s6   with(nolock) ON s6.type_no = 'S6' AND s6.code_id=i.pro_code6      
                    LEFT JOIN t_bd_item_element e   with(nolock) on  e.item_no = s.item_no  and e.branch_no = left(s.branch_no,4) ");
            // OTW sums real_qty minus order_qty per branch and item, for example 10 minus 7 gives
            // 3, over approved sheets of the last 14 days where order_qty is below real_qty. It
            // takes DO sheets, except those cited as voucher_no by an MD '-' sheet with nonzero
            // order_status and those whose own voucher_no is an MD '+' sheet. It also takes MD '-'
            // sheets with order_status not '0'. A DO sheet cited by any MD '-' sheet counts for
            // left(branch_no,4), otherwise for a four-character branch_no, else
            // left(d_branch_no,4); MD sheets count for left(d_branch_no,4).
            if (add_onthewaystock == "1")
            {
                strSumBuider.Append(@" LEFT JOIN (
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
                                        select voucher_no from t_im_sheet_master m   with(nolock)    --剔除少收情况的MD已经入库情况（产生回调）
                                        inner join t_im_sheet_detail d   with(nolock)  on m.sheet_no = d.sheet_no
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
            }
            else
            {
                // {0} must appear on both paths because it receives the WHERE clause;
                // string.Format ignores unused arguments, so without it condStr would be silently
                // dropped.
                strSumBuider.Append(@" {0} ");
            }
            // Lists every non-aggregated column of the inner SELECT, including sup.sup_name for
            // slot {1}. A column added to the select list must be added here too, or SQL Server
            // rejects the query.
            strSumBuider.Append(@" GROUP BY i.sale_flag,i.price,i.base_price,    isnull(pc.sale_price,i.sale_price),i.vip_price,s.item_no,i.item_name,i.item_subno,i.item_rem,i.item_supcust,sup.sup_name,
                    i.unit_no,i.item_size,i.item_clsno,i.item_brand,c.item_clsname,b.item_brandname,s1.code_name,s2.code_name,s3.code_name,s4.code_name,
                    s5.code_name,s6.code_name,i.item_subname,i.purchase_spec,i.item_englishname ");
            sqlStr = strSumBuider.ToString();

            StringBuilder sqlBuilder = new StringBuilder();

            // Each filter below is added only when its key exists and its trimmed value is not
            // empty. GetParams uses the same test before adding the matching parameter, so the two
            // must change together.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlBuilder.Append(@" AND ( s.item_no LIKE @item_no or e.comb_item_no LiKE @item_no  )");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlBuilder.Append(@" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlBuilder.Append(@" AND i.item_subno LIKE @item_subno");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlBuilder.Append(@" AND i.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // brand_one_level_6bit "1" switches to exact equality, and GetParams then passes
                // the value without a trailing %.
                string oneLevelBrand = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (oneLevelBrand == "1")
                {
                    sqlBuilder.Append(@" AND i.item_brand = @item_brand");
                }
                else
                {
                    sqlBuilder.Append(@" AND i.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlBuilder.Append(@" AND sup.supcust_no LIKE @supcust_no");
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                sqlBuilder.Append(@" AND i.item_rem LIKE @item_rem");
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                sqlBuilder.Append(@" AND i.item_name LIKE @item_name");
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                sqlBuilder.Append(@" AND i.item_supcust LIKE @item_supcust");
            }
            // stock_less and stock_more also need a value that converts to decimal. They apply in
            // WHERE to each stock row's own s.stock_qty before grouping, not to the reported
            // total: rows of 5 and 5 both pass stock_less 6, and the item shows 10.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()) && conditions["stock_less"].ToObject<decimal?>().HasValue)
            {
                sqlBuilder.Append(@" AND s.stock_qty < @stock_less");
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()) && conditions["stock_more"].ToObject<decimal?>().HasValue)
            {
                sqlBuilder.Append(@" AND s.stock_qty > @stock_more");
            }
            // Keeps rows that have stock or a nonzero jc quantity; jc totals of 0 were already
            // removed by the join.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                sqlBuilder.Append(@" AND (s.stock_qty <> 0 or jc.jcstock_qty <> 0) ");
            }
            // Items with sale_flag '2' are excluded only when obsolete_item is present and false;
            // without the key they stay. The flag is read from the branch price row when that join
            // is active.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                if (add_salebaseprice == "1") sqlBuilder.Append(" AND p.sale_flag <> '2' ");
                else sqlBuilder.Append(" AND i.sale_flag <> '2' ");
            }

            // With "1", a branch that heads no others may also see branches under the same header;
            // see the branch limits below.
            var Look_Other_Stock = base.SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1";

            var isSuperGrand = operGntSrv.SuperGrant_flag(currentOperId);

            // Operator 1001 gets no branch limit. An area login is limited to branches from
            // GetGrantBranch that sit under header 0000 and are not trade type 1. At branch 0000
            // without SuperGrant_flag, the operator sees header-0000 branches other than type 1,
            // and with the flag sees all. A header branch sees the branches it heads, plus itself
            // when its trade type is 1. Other branches see only themselves unless Look_Other_Stock
            // is set.
            if (currentOperId != "1001")
            {
                // Built for every operator other than 1001 but read only on area login, where the
                // returned text goes inside IN(...) as it is.
                string sqlBranchList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                if (isAreaLogin)
                {
                    sqlBuilder.Append($" AND info.branch_no IN({sqlBranchList}) and info.branch_header='0000' and info.trade_type!='1' ");
                }
                else
                {
                    //总店
                    if (currentBranchNo == "0000")
                    {
                        if (!isSuperGrand)
                        {
                            sqlBuilder.Append($"  and info.branch_header='0000' and info.trade_type!='1'  ");
                        }
                    }
                    else
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sqlBuilder.Append($" and info.branch_no in (select branch_no from t_bd_branch_info   with(nolock) where branch_header='{currentBranchNo}' or ( trade_type='1' and branch_no='{currentBranchNo}')) ");
                        }
                        else
                        {
                            if (Look_Other_Stock)
                            {
                                // A branch whose header is 0000 sees every branch except 0000. Any
                                // branch also sees branches sharing its header. Both parts leave
                                // out trade type 1.
                                sqlBuilder.Append($" and (('0000'=(select branch_header from t_bd_branch_info   with(nolock) where branch_no='{currentBranchNo}') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='{currentBranchNo}')))");
                            }
                            else
                            {
                                sqlBuilder.Append($" and info.branch_no = '{currentBranchNo}' ");
                            }
                        }
                    }
                }
            }

            //数据权限
            var priceAuthorization = UsePriceDataAuthorization();
            DataRightType dataRightType = default(DataRightType);
            string dataRightValue = null;
            // When price data authorization is on, an operator without a data grant gets AND 1=2
            // and an empty report. A Brand or Cls grant matches brand or class against
            // dataRightValue, which is written in as the IN list; other grant types add nothing.
            // When authorization is off, the grant result is ignored.
            var grant = CheckDataGrant(currentOperId, out dataRightType, out dataRightValue);
            if (priceAuthorization)
            {
                if (grant)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        string oneLevelBrand = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (oneLevelBrand == "1")
                        {
                            sqlBuilder.AppendFormat(@" AND (b.item_brand IN({0})) ", dataRightValue);
                        }
                        else
                        {
                            // Without one-level brands, a brand passes when its first two or first
                            // one characters are in the list. So a right of 'A' covers brand
                            // 'A123', and a right of 'AB' covers 'AB9'.
                            sqlBuilder.AppendFormat(@" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightValue);
                        }
                    }
                    else if (dataRightType == DataRightType.Cls)
                    {
                        // Classes match the same way on their first two or first one characters.
                        sqlBuilder.AppendFormat(@" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", dataRightValue);
                    }
                }
                else
                {
                    sqlBuilder.Append(" AND 1=2");
                }
            }
            // i.item_stock = '1' is required on every run; the filters follow 1=1 so each can
            // start with AND.
            string condStr = string.Format(@" WHERE 1=1 AND i.item_stock = '1' {0}", sqlBuilder.ToString());

            // ") B" closes the derived table opened by the outer Select. Format puts the WHERE
            // text in {0} and the supplier expression in {1}, so SQL added to the template must
            // not contain other braces.
            string lastSql = string.Format(sqlStr + ") B", condStr, (supGrant ? "sup.sup_name" : "'****'")
                );
            return lastSql;
        }

        /// <summary>
        /// Totals over the derived table's columns; each name here must be a column alias that
        /// GetSqlString produces.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(nottax_amt)  AS nottax_amt  ";
        }

        /// <summary>
        /// 核实供应商/顾客是否存在
        /// </summary>
        /// <param name="supcust_no">供应商/顾客编号</param>
        /// <param name="supcust_flag">S:供应商/C:顾客</param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Returns true when at least one supplier/customer row matches both number and flag;
            // both values are passed as SqlParameters.
            var db = new EvmetorRepository();
            var checkListSql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            var checkList = db.Database.SqlQuery<t_bd_supcust_info>(checkListSql, new SqlParameter("@supcust_no", supcust_no), new SqlParameter("@supcust_flag", supcust_flag)).ToList();
            if (checkList.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Builds the parameters for the filters GetSqlString adds, under the same key and
        /// non-empty tests. Most text values become prefix patterns (value plus %); item_name
        /// becomes a contains pattern (% on both sides).
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parms = new List<SqlParameter>();
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string oneLevelBrand = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (oneLevelBrand == "1")
                {
                    parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                var supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' and contains ']' is cut to the text between the
                // brackets and matched with no wildcard, so '[S01]Acme' gives 'S01'. Any other
                // value gets a trailing % for a prefix match.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    parms.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    parms.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }
            // Passed as a decimal so the comparison with s.stock_qty is numeric.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()) && conditions["stock_less"].ToObject<decimal?>().HasValue)
            {
                parms.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()) && conditions["stock_more"].ToObject<decimal?>().HasValue)
            {
                parms.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            return parms;
        }

        protected override string GetDefaultSort()
        {
            // Default sort column; item_no is an output column of B.
            return "item_no";
        }


        //超级查询权限

        public  string SupGrantFlag(string CurrentOperId)
        {
            // Stays "0" when no operator has this id, and operator 1001 gets "0" whatever its
            // stored flag.
            string curentGrantFlag = "0";
            var oper = Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == CurrentOperId);
            if (oper != null)
            {
                curentGrantFlag = oper.sup_grant_flag;
            }
            //超级操作员默认全部拥有超级查询权限
            if (CurrentOperId == "1001")
            {
                curentGrantFlag = "0";
            }
            return curentGrantFlag;
        }

    }
}
