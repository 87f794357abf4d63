/*
 * Builds the SQL text for a per-branch stock report and its bound parameters. GetSqlString
 * assembles a SELECT over t_im_branch_stock whose columns and joins depend on system settings and
 * the operator's rights. It leaves a {0} slot for the WHERE clause and a {1} slot for the
 * supplier-name expression, and fills both at the end. GetParams creates the SqlParameter for each
 * placeholder the filter adds, checking the same condition keys in the same way, so the two
 * methods must be changed together. The other overrides give BaseGroupReportAppService the summed
 * columns, the branch_no grouping and the default sort, and SupGrantFlag reads an operator flag on
 * its own.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Bas.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
   /// <summary>
   /// Report service for branch stock rows typed as RptStockQueryWSDTO; its behaviour comes from
   /// the overrides below plus SupGrantFlag.
   /// </summary>
   public class RptStockQueryWSAppService : BaseGroupReportAppService<RptStockQueryWSDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>
        /// Grant service used in GetSqlString to ask whether the operator has the super grant,
        /// which lifts the restriction to branches under header 0000.
        /// </summary>
        private IOperGrantService operGntSrv = new OperGrantService();
        #region

        /// <summary>
        /// Returns finished SQL text, not a template. The operator id, branch number, trade type
        /// and setting values are written into the text as literals, while the user's filter values
        /// stay as @ placeholders whose parameters come from GetParams. conditions is the query
        /// form keyed by field name; a key that is absent, or whose string is empty after trimming,
        /// adds no filter.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            #region
            // Decides whether sup_name shows the real supplier name or the mask '****' when {1} is
            // filled at the end.
            bool bFlag = false;
            
            IBranchService branchService = new BranchService();
            // Branch 0000 always sees supplier names; any other branch sees them only when
            // GetIsSupVisible returns the string "1".
            if (currentBranchNo == "0000" || branchService.GetIsSupVisible(currentBranchNo) == "1")
            {
                bFlag = true;
            }
            #endregion

            // These two flags are written into the SQL as the literals '0' or '1' and compared
            // there, so they must stay exactly those strings.
            string look_stock_qty = "0";
            string look_other_stock = "0";
            //1001的处理：1001是管理员查询其他门店品牌时没有数据
            string platadmount = currentOperId;
            // The operator id is compared with '1001' inside the SQL, and platadmin is compared
            // with the first four characters of each stock row's branch_no to tell own-branch rows
            // from other branches' rows.
            string platadmin = currentBranchNo;
            string platadminis = "0";
            #region
            // platadminis selects the arm of the quantity CASE. With '1' (area login), only
            // look_stock_qty counts; with '0', own-branch and other-branch rows use different
            // rights.
            if (isAreaLogin)
            {
                platadminis = "1";
            }
            else
            {
                platadminis = "0";
            }
            #endregion
            IOperGrantService Operrightsrv = new OperGrantService();
            // These are the right to see quantities of the operator's own rows and the right to
            // see other branches' quantities. They drive stock_qty, large_qty and sum_stock_qty,
            // which each repeat the same nested CASE, so a change to these rules must be made in
            // all three.
            bool lookStockQtyRight = Operrightsrv.HasStockRight(currentOperId);
            bool lookOtherStockRight = Operrightsrv.HasOtherStockRight(currentOperId);
            if (lookStockQtyRight == true)
            {
                look_stock_qty = "1";
            }
            if (lookOtherStockRight == true)
            {
                look_other_stock = "1";
            }
            #region
            string addonthewaystock; //盘点增加在途库存  
            // When add_onthewaystock is "1", the query joins the on-the-way subquery OTW and fills
            // on_the_way_qty and sum_stock_qty; otherwise both columns are constant zero.
            addonthewaystock = base.SysSettingSrv.GetSystemValByVarId("add_onthewaystock", "0", true);
            string add_salebaseprice; //进项库存查询界面加入销售价，原价库存
            // When add_salebaseprice is "1", sale_flag, the price columns and the sale_flag filter
            // read from branch prices p instead of item data i. Because p is inner joined, items
            // without a t_pc_branch_price row for the branch drop out of the report.
            add_salebaseprice = base.SysSettingSrv.GetSystemValByVarId("add_salebaseprice", "0", true);
            #endregion
            #region
            //查询分店商品物流价
           //是否覆盖门店物流价
           string  isUpdateBranchPrice = base.SysSettingSrv.GetSystemValByVarId("item_stock_bprice", "0", true);
            #endregion
            // This text is appended directly after the ON condition of the inner join to
            // t_bd_branch_info. A value starting with AND therefore becomes part of that join
            // condition and removes non-matching rows just as a WHERE filter would; the plain
            // newline default adds nothing.
            string Is_franchisee_Stock = "\n";    //加盟商门店库存是否可见
            // Look_Franchise_Stock is also written into the SQL. When it is '1' and the current
            // branch trade type is '8', avg_cost is replaced by 0 for rows of branches whose trade
            // type is not '8', which zeroes stock_amt, nottax_amt, cost_price and jcstock_amt for
            // those rows.
            string strLookFranchiseStock = base.SysSettingSrv.GetSystemValByVarId("Look_Franchise_Stock", "0", true);
            // With the setting at "0", trade types 0 and 1 get no extra condition and type 8 sees
            // only its own branch. Every other type sees no rows of type-8 branches. Any other
            // setting value adds nothing here.
            if (strLookFranchiseStock == "0")
            {
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0" && currentBranchTradeType != "1")
                {
                    Is_franchisee_Stock = "\n AND info.trade_type <> '8' \n";
                }
                if (currentBranchTradeType == "8")
                {  
                    // The current branch number is written into the join condition as a quoted
                    // literal.
                    Is_franchisee_Stock = string.Format("\n AND info.trade_type = '8' AND info.branch_no='{0}' \n", currentBranchNo);
                }
            }
            // The select list is built piece by piece. Each appended fragment ends with a comma
            // except the final on-the-way fragment, because FROM follows it.
            StringBuilder strSql = new StringBuilder();
            // DISTINCT also folds rows repeated by the left join to t_bd_item_element e, whose
            // columns are never selected.
            strSql.Append("SELECT DISTINCT");
            //商品map  商品状态
            if (add_salebaseprice == "1")
            {
                strSql.Append(" (case p.sale_flag when '0' then '正常' when '1' then '停售' when '2' then '淘汰' when '3' then '停购'  end) as sale_flag,");
            }
            else 
            {
                strSql.Append(" (case i.sale_flag when '0' then '正常' when '1' then '停售' when '2' then '淘汰' when '3' then '停购'  end) as sale_flag,");
            }

                // For operator 1001, stock_qty is the raw value. For other operators under area
                // login, only look_stock_qty decides. Without area login, rows whose branch prefix
                // equals the current branch use look_stock_qty and other rows use
                // look_other_stock; a '0' flag shows 0. Example: a non-1001 operator at branch
                // 0101 viewing a row of 0102 with look_other_stock '0' gets 0. large_qty applies
                // the same rules to the quantity in purchase units: stock 24 with purchase_spec 6
                // gives 4.0000, while a spec of 1 or of 0 or less keeps 24. nottax_amt divides the
                // amount by 1 plus purchase_tax, so 113 at tax 0.13 gives 100.
                strSql.Append(@"branch_no = s.branch_no, 
                    branch_name = dbo.fn_get_branch_name(s.branch_no), 
                    item_no = s.item_no, 
                    item_name = i.item_name,
                    --stock_qty = s.stock_qty, 
                    stock_qty = 
                    case when '" + platadmount + @"' <> '1001' then
                        case '" + platadminis + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + look_stock_qty + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                case when left(s.branch_no,4) = '" + platadmin + @"'
                                then  case '" + look_stock_qty + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                else   case '" + look_other_stock + @"' when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                end
                        
                        end
                    else s.stock_qty
                    end,
                    stock_amt = s.stock_qty*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + strLookFranchiseStock +
                                                        @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end),
                    nottax_amt = (s.stock_qty*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + strLookFranchiseStock +
                                                        @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end))/(1+isnull(i.purchase_tax,0)),
                    purchase_spec = i.purchase_spec,

                    --large_qty = (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END),
                    large_qty = 
                        case when '" + platadmount + @"' <> '1001' then
                        case '" + platadminis + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + look_stock_qty + @"'  when '1' then  (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                when '0' then 0 end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                case when left(s.branch_no,4) = '" + platadmin + @"'
                                then  case '" + look_stock_qty + @"'  when '1' then  (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end 
                                else   case '" + look_other_stock + @"' when '1' then  (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end 
                                end
                        
                        end
                    else  (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                    end,cost_price = (case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + strLookFranchiseStock +
                                                        @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end),");
            // Setting item_stock_bprice to "1" adds the stockpurchase_price column, taken from
            // fn_get_branch_price for the item and the row's branch.
            if (isUpdateBranchPrice == "1")
            {
                strSql.Append(" dbo.fn_get_branch_price(s.item_no,'price',s.branch_no)as stockpurchase_price, ");
            }
            // Each branch price falls back to the item's price when the branch value is NULL, and
            // the stock_ columns multiply it by the raw stock quantity. For example, p.sale_price
            // NULL, i.sale_price 5 and stock 10 give stock_sale 50. In the else branch every price
            // is zero except vip_price and stock_vip, which still come from the item.
            if (add_salebaseprice == "1")
                strSql.Append(@"sale_price =ISNULL(p.sale_price, i.sale_price),
                                stock_sale = s.stock_qty * ISNULL(p.sale_price, i.sale_price),
                                scheme_price=ISNULL(p.scheme_price, i.scheme_price),
                                stock_scheme=s.stock_qty * ISNULL(p.scheme_price, i.scheme_price),
                                vip_price =ISNULL(p.vip_price, i.vip_price),
                                stock_vip = s.stock_qty * ISNULL(p.vip_price, i.vip_price),
                                base_price = ISNULL(p.base_price, i.base_price), 
                                stock_base = s.stock_qty * ISNULL(p.base_price, i.base_price),");
            else
                strSql.Append("sale_price =CONVERT(NUMERIC(16,4),0),stock_sale = CONVERT(NUMERIC(16,4),0),base_price = CONVERT(NUMERIC(16,4),0),stock_base =CONVERT(NUMERIC(16,4),0),stock_scheme=CONVERT(NUMERIC(16,4),0),vip_price =ISNULL(i.vip_price,0),stock_vip = s.stock_qty * ISNULL(i.vip_price,0),");

                // sup_name is the {1} slot, filled at the end with sup.sup_name or the literal
                // '****'. pro_code1 to pro_code6 are turned into names through t_bd_base_code
                // types S1 to S6, while pro_code7 to pro_code9 are returned as stored. jcstock_qty
                // is 0 when the item has no jc row.
                strSql.Append(@"  item_subno = i.item_subno,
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
                                                        and '" + strLookFranchiseStock +
                                                        @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end),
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

            // sum_stock_qty applies the same visibility rules as stock_qty but always adds
            // on_the_way_qty. An operator without the quantity right therefore still sees the
            // on-the-way part, for example 0 + 4 = 4.
            if (addonthewaystock == "1")
            {
                strSql.Append(@" on_the_way_qty =isnull(on_the_way_qty,0),     --在途库存
                                --合计库存
                                sum_stock_qty =
                                (case when '" + platadmount + @"' <> '1001' then
                                    case '" + platadminis + @"'
                                    when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                                    then
                                    --库存数量(1001和操作员)             
                                    case '" + look_stock_qty + @"'  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                            when '0' then 0 + isnull(on_the_way_qty,0) end 
                        
                                    when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                                    then   
                                    --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                            case when left(s.branch_no,4) = '" + platadmin + @"'
                                            then  case '" + look_stock_qty + @"'  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                            when '0' then 0 + isnull(on_the_way_qty,0) end 
                                            else   case '" + look_other_stock + @"' when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                            when '0' then 0 +  isnull(on_the_way_qty,0) end 
                                            end
                        
                                    end
                                else s.stock_qty + isnull(on_the_way_qty,0)
                                end)");
            }
            else
                strSql.Append(" on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0) ");

            // The jc subquery totals limit_qty minus real_qty per branch and item from
            // t_rm_tend_luggage_info rows with sell_way 'A', in four parts. These are: items not
            // in t_bd_item_combsplit with stock_flag '1'; component items of combinations whose
            // combine_sta is 1, 2 or 3; items rolled up to a combine_sta 4 parent, divided by
            // item_qty; and mixed-sale items expanded to their elements, multiplied by item_qty. A
            // non-positive item_qty counts as 1, so 12 outstanding with item_qty 6 gives 2 for the
            // parent. Only nonzero totals are joined.
            strSql.Append(@" FROM t_im_branch_stock s with(nolock) 
                    LEFT JOIN
						(
							SELECT t.branch_no, t.item_no, convert(numeric(16,4),sum(jcqty)) as jcstock_qty FROM
							(
						--普通管理库存的商品
							SELECT a.branch_no, a.item_no, limit_qty - isnull(real_qty,0) as jcqty
							FROM t_rm_tend_luggage_info a with(nolock) WHERE NOT EXISTS(SELECT 1 FROM t_bd_item_combsplit b  with(nolock) WHERE a.item_no = b.item_no)
								and stock_flag='1' and sell_way='A'
							UNION ALL
								 
							--捆绑商品、制单拆分、制单组合的成份商品
							SELECT a.branch_no, a.item_no, limit_qty - isnull(real_qty,0) as jcqty
							FROM t_rm_tend_luggage_info a  with(nolock) 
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
							FROM t_rm_tend_luggage_info a   with(nolock) INNER JOIN t_bd_item_element c   with(nolock) ON c.comb_item_no = a.item_no AND c.branch_no = LEFT(a.branch_no,4) where sell_way='A'
						) t
							GROUP by branch_no, item_no
					) jc ON s.item_no = jc.item_no AND s.branch_no = jc.branch_no AND jc.jcstock_qty <> 0
                    INNER JOIN t_bd_item_info i   with(nolock) ON s.item_no = i.item_no
					INNER JOIN t_bd_branch_info info   with(nolock) ON info.branch_no=left(s.branch_no,4) " + Is_franchisee_Stock);
            // This is an inner join, so with add_salebaseprice on, an item needs a branch price
            // row for the branch prefix to appear.
            if (add_salebaseprice == "1")
                strSql.Append(" INNER JOIN t_pc_branch_price p  with(nolock)  ON p.branch_no = info.branch_no AND p.item_no = i.item_no ");
            // The supplier is taken from the stock row's supcust_no, falling back to the item's
            // main_supcust, and must have supcust_flag 'S'. The element join e lets the item_no
            // filter also match a combination item number; it matches on the first four characters
            // of the branch.
            strSql.Append(@"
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
                    LEFT JOIN t_bd_item_element e   with(nolock) on  e.item_no = s.item_no  and e.branch_no = left(s.branch_no,4)");
            // OTW sums real_qty minus order_qty per branch and item for approved sheets from the
            // last 14 days where real_qty exceeds order_qty; for example, real 10 and order 6 add
            // 4. A DO sheet is left out if an MD '-' sheet with order_status not 0 references it,
            // or if it references an MD '+' sheet. A counted DO sheet referenced by any MD '-'
            // sheet goes to its own branch prefix. Otherwise it goes to branch_no when that has
            // four characters, else to the d_branch_no prefix. MD '-' sheets go to the d_branch_no
            // prefix. Both branches end with {0}, so the WHERE clause comes last.
            if (addonthewaystock == "1")
                strSql.Append(@"LEFT JOIN (
                                    select branchNo,
                                                --oper_date,work_date,
                                                item_no,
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
                                        inner join t_im_sheet_detail d   with(nolock) on m.sheet_no = d.sheet_no
                                        where trans_no = 'MD' and m.db_no = '-' and order_status <> 0
                                        union all
										select sheet_no from t_im_sheet_master  --过滤掉引用差异单MD(+)的直调出库单（因引用MD(+)单据产生的DO单据，直调入库单，不可以引用刚刚产生的DO单据，因产生差异单已经多收了，无需显示在途库存）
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
                strSql.Append(" {0} ");

            // The text is later passed to string.Format, so {0} and {1} are its only slots and any
            // literal brace added to the SQL must be doubled.
            sql = strSql.ToString();

            // Each clause added here uses a parameter that GetParams adds under the same
            // condition. If a clause is added without its parameter, or the two checks differ, the
            // query refers to an undeclared variable.
            StringBuilder filter = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {     
                filter.Append(" AND s.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // This matches either the stock item or a combination item number found through e,
                // as a prefix match because GetParams appends %.
                filter.Append(" AND ( s.item_no LIKE @item_no or e.comb_item_no LiKE @item_no  )");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                filter.Append(" AND i.item_subno LIKE @item_subno");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                filter.Append(" AND i.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                //品牌编码是否取前6位
                string isBrandOneLevel6bit = base._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                // With brand_one_level_6bit set to "1", the brand must match exactly and GetParams
                // passes the value without %; otherwise it is a prefix match.
                if (isBrandOneLevel6bit == "1")
                {
                    filter.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    filter.Append(" AND i.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {         
                // This filters on the joined supplier, so whenever supcust_no is given, rows whose
                // supplier join finds nothing are dropped.
                filter.Append(" AND sup.supcust_no LIKE @supcust_no");
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                filter.Append(" AND i.item_rem LIKE @item_rem");
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                filter.Append(" AND i.item_name LIKE @item_name");
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                filter.Append(" AND i.item_supcust LIKE @item_supcust");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // ISNULL turns a missing branch_clsno into an empty string before the pattern
                // match.
                filter.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }

            // The bound is used only when the value is a non-empty string that also converts to a
            // decimal. The comparisons are strict, so stock_less 0 keeps only negative stock.
            if (conditions.ContainsKey("stock_less") && !String.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()) && conditions["stock_less"].ToObject<Decimal?>() != null)
            {
                filter.Append(" AND s.stock_qty < @stock_less");
            }
            if (conditions.ContainsKey("stock_more") && !String.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()) && conditions["stock_more"].ToObject<Decimal?>() != null)
            {

                filter.Append(" AND s.stock_qty > @stock_more");
            }
            //2017.7.5 直营店不支持库存包含接口拆分后商品，解决sql无返回，页面无反应问题
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                // Keeps rows where stock or the jc quantity is nonzero. jc.jcstock_qty is NULL
                // when there is no jc row, so only the stock counts then.
                filter.Append(" AND (s.stock_qty <> 0 or jc.jcstock_qty <> 0) ");
            }
            // Rows with sale_flag '2' are hidden only when obsolete_item is present and false;
            // without the key they stay in.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                if (add_salebaseprice == "1")
                    filter.Append(" AND p.sale_flag <> '2' ");
                else
                    filter.Append(" AND i.sale_flag <> '2' ");
            }    
           
            // Look_Other_Stock matters only below, for a branch that is neither 0000 nor a branch
            // header.
            bool isSeeOtherStock = base.SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0", true) == "1";
            //分店（门）数据授权  
            bool IsSuper = operGntSrv.SuperGrant_flag(currentOperId);
            // Besides skipping this branch restriction, operator 1001 still gets the item data
            // authorization filter further down.
            if (currentOperId != "1001") //如果是1001管理员，任何情况下数据授权都给全权
            {
                // The result is written into IN(...) as returned, so it must already be valid SQL
                // list text. It is used only in the area-login case.
                string branchNo = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                if (isAreaLogin)
                {
                    // Area login limits rows to granted branches whose branch_header is '0000' and
                    // whose trade_type is not '1'.
                    filter.Append(@" AND info.branch_no IN(" + branchNo + ") and info.branch_header='0000' and info.trade_type!='1' ");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        // At branch 0000, an operator with the super grant gets no branch limit.
                        // Other operators see only branches under header 0000 that are not trade
                        // type 1.
                        if (!IsSuper)
                        {
                            filter.Append(@"  and info.branch_header='0000' and info.trade_type!='1'  ");
                        }

                    }
                    else
                    {

                        // A branch header sees the branches it heads, plus itself when its own
                        // trade type is '1'.
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            filter.Append(@" and info.branch_no in (select branch_no from t_bd_branch_info   with(nolock) where branch_header='" + currentBranchNo + "' or ( trade_type='1' and branch_no='" + currentBranchNo + "')) ");
                        }
                        else
                        {
                            // With Look_Other_Stock on, a branch under header 0000 sees every
                            // branch except 0000 that is not trade type 1. Any branch sees
                            // non-type-1 branches sharing its header. With the setting off, only
                            // its own branch is shown.
                            if (isSeeOtherStock)
                            {
                                filter.Append("" +
                                    " and (('0000'=(select branch_header from t_bd_branch_info   with(nolock) where branch_no='" + currentBranchNo + "') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "')))");
                            }
                            else
                            {
                                filter.Append(" and info.branch_no = '" + currentBranchNo + "' ");
                            }
                        }
                    }
                }
            }
            //商品数据授权 
            DataRightType rightType;
            string strCode = "";
            // The data grant is looked up even when this switch is off, but its result is used
            // only when UsePriceDataAuthorization returns true.
            bool bUsePriceDataAuthorization = UsePriceDataAuthorization();
            bool bCheckDataGrant = CheckDataGrant(currentOperId, out rightType, out strCode);
            if (bUsePriceDataAuthorization == true)
            {
                if (bCheckDataGrant == true)
                {
                    // strCode goes straight into IN(...), so CheckDataGrant must return SQL list
                    // text. With brand_one_level_6bit set to "1", brands match exactly; otherwise
                    // the first one or two characters are matched, so brand 0305 passes with code
                    // 03 or 0. b and c are left joined, so items without a brand or class row fail
                    // these tests.
                    if (rightType == DataRightType.BrandGrant)
                    {
                        //品牌编码是否取前6位
                        string isBrandOneLevel6bit = base._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (isBrandOneLevel6bit == "1")
                        {
                            filter.AppendFormat(" AND (b.item_brand IN({0})) ", strCode);
                        }
                        else
                        {
                            filter.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", strCode);
                        }
                    }
                    else if (rightType == DataRightType.ClsGrant)
                    {
                        // The class grant works the same way, on the first one or two characters
                        // of the class number.
                        filter.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", strCode);
                    }
                }
                else
                {
                    // An operator without a data grant gets 1=2, which returns an empty report.
                    filter.Append(" AND 1=2");
                }
            }
           
            // WHERE 1=1 lets every filter fragment begin with AND; i.item_stock = '1' always
            // applies.
            string where = string.Format(" WHERE 1=1 AND i.item_stock = '1' {0}", filter.ToString());
            // Example: with bFlag false, {1} becomes '****' so every row shows that mask, and {0}
            // receives the whole WHERE text.
            string sqlString = string.Format(sql, where, bFlag == true ? "sup.sup_name" : "'****'");
            return sqlString;
        }

        /// <summary>
        /// Returns SUM expressions over the select list's column aliases. The same nine columns
        /// appear in GetSumDictionary, so adding a summed column means changing both.
        /// </summary>
        protected override string GetSumSqlString()
        {
            //合计保留字段
            StringBuilder summaryFields = new StringBuilder();
            summaryFields.Append(@"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,
                     SUM(stock_sale) AS stock_sale,SUM(stock_base) AS stock_base,SUM(nottax_amt) AS nottax_amt ,
                     SUM(stock_scheme) as stock_scheme ");
            return summaryFields.ToString();
        }

        /// <summary>
        /// Maps each summed column alias to its SUM expression; keys must match aliases produced by
        /// GetSqlString.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            Dictionary<string, SumExpression> sumDictionary = new Dictionary<string, SumExpression>
            {
                {"stock_qty", new SumExpression("SUM(stock_qty)")},
                {"jcstock_qty", new SumExpression("SUM(jcstock_qty)")},
                {"large_qty", new SumExpression("SUM(large_qty)")},
                {"stock_amt", new SumExpression("SUM(stock_amt)")},
                {"jcstock_amt", new SumExpression("SUM(jcstock_amt)")},
                {"stock_sale", new SumExpression("SUM(stock_sale)")},
                {"stock_base", new SumExpression("SUM(stock_base)")},
                {"nottax_amt", new SumExpression("SUM(nottax_amt)")},
                {"stock_scheme", new SumExpression("SUM(stock_scheme)")}
            };
            return sumDictionary;
        }

        /// <summary>
        /// Rows are grouped by branch_no only.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            List<string> GroupByFields = new List<string>
                {
                    "branch_no"
                };
            return GroupByFields;
        } 

        /// <summary>
        /// Returns an empty list, leaving branch_no from GetDefaultSort as the only sort field this
        /// class supplies.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> orderby = new List<string>();
            return orderby;
        }

        /// <summary>
        /// 检查供应商商品
        /// </summary>
        /// <param name="supcust_no">商品编号</param>
        /// <param name="supcust_flag">商品所属的类型[P 合作伙伴 S 供应商]</param>
        /// <returns>是否存在</returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository evmetorRepository = new EvmetorRepository();
            string sql = @"SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            var dt = evmetorRepository.Database.SqlQuery<t_bd_supcust_info>(sql,
              new SqlParameter("@supcust_no", supcust_no),
              new SqlParameter("@supcust_flag", supcust_flag)
              ).ToList();
            if (dt.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Builds one parameter per filter clause, under the same key checks as GetSqlString. Text
        /// values are trimmed and become LIKE patterns: a trailing % for prefix matches, and % on
        /// both sides for item_name, so 'milk' matches any name containing it.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The prefix match means 01 finds 0101, 0102 and any longer branch number starting
                // with 01.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_subno",  conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_rem",  conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                //品牌编码是否取前6位
                string isBrandOneLevel6bit = base._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (isBrandOneLevel6bit == "1")
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parameters.Add(new SqlParameter("@item_brand",conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value starting with '[' and containing ']' is cut to the text between them and
                // matched without %, so '[A12]Foo' gives 'A12'. Any other value is a prefix match.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    //能够再次选择的操作挡住
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    parameters.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    parameters.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }
          
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()) && conditions["stock_less"].ToObject<Decimal?>() != null)
            {
                parameters.Add(new SqlParameter("@stock_less", (conditions["stock_less"].ToObject<Decimal?>()).Value));
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()) && conditions["stock_more"].ToObject<Decimal?>() != null)
            {
                parameters.Add(new SqlParameter("@stock_more", (conditions["stock_more"].ToObject<Decimal?>()).Value));
            }
            return parameters;
        }

        /// <summary>
        /// Sorts by branch_no, the grouping field.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Returns the operator's sup_grant_flag from t_sys_operator. It returns "0" when no
        /// operator matches, and always "0" for operator 1001 whatever is stored.
        /// </summary>
        public string SupGrantFlag(string CurrentOperId)
        {
            //库存数量权限1001和操作员
            string sup_grant_flag;
            sup_grant_flag = "0";

            var query = this.Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == CurrentOperId);
            if (query != null)
            {
                //库存数量权限
                sup_grant_flag = query.sup_grant_flag;
            }
            if (CurrentOperId == "1001")  //1001库存数量默认显示
            {
                sup_grant_flag = "0";
            }
            return sup_grant_flag;

        }
        #endregion
    }
}
