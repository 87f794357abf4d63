/*
 * Builds the T-SQL and parameter list for a stock report that totals branch stock per item class.
 * GetSqlString concatenates a SELECT whose quantity columns are masked by the operator's stock
 * rights. It adds optional columns and joins according to system settings, and leaves a {0}
 * placeholder that is finally filled with a WHERE clause built from the query conditions, branch
 * scoping and price data rights. GetParams must add exactly the @ parameters that this WHERE
 * clause references, so both methods test the same condition keys in the same way. GetSumSqlString
 * and GetDefaultSort supply the totals row and the default ordering to the base report class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Report service whose result rows are RptStockQueryClassDTO, one per item class.
    /// </summary>
    public class RptStockQueryClassAppService : BaseReportAppService<RptStockQueryClassDTO>
    {
        ISysSettingService sysSetSrv = new SysSettingService();
        /// <summary>
        /// Used by GetSqlString to read the super-grant flag of the current operator when deciding
        /// branch scope.
        /// </summary>
        IOperGrantService operGntSrv = new OperGrantService();
        /// <summary>
        /// Returns a finished SQL string in which operator id, branch number, trade type and
        /// setting values are spliced in as literals, while user-entered filters stay as @
        /// parameters supplied by GetParams.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            // The permission flags are kept as "0"/"1" strings because they are pasted into the
            // SQL and compared there inside CASE expressions, not evaluated in C#.
            string viewNum = "0";//是否有查看数量的权限
            string viewNumOther = "0";//是否有查看其它库存数量的权限
            string isCanViewNum = "0";//能否查看数量
            string brchNo = currentBranchNo;
            string operId = currentOperId;
            //能否查看数量
            isCanViewNum = isAreaLogin ? "1" : "0";
            OperGrantService srv = new OperGrantService();
            // Each right that is held turns the matching flag into "1"; without a right the SQL
            // contributes 0 instead of the real quantity.
            bool hasStockRight = srv.HasStockRight(operId);
            bool hasOtherStockRight = srv.HasOtherStockRight(operId);
            if (hasStockRight)
                viewNum = "1";
            if (hasOtherStockRight)
                viewNumOther = "1";
            //新品未到货统计
            string add_onthewaystock = this.SysSettingSrv.GetSystemValByVarId("add_onthewaystock", "0");
            //当价格方式为总部统一定价时，库存金额取商品表零售价，否则取门店系统零售价
            string add_officialPrice = this.SysSettingSrv.GetSystemValByVarId("add_salebaseprice", "0");

            // Defaults to a bare newline so that appending it to the branch join changes nothing
            // when no franchise restriction applies.
            string sqlStrQuery = "\n";
            //自营店是否允许查看加盟店库存。设置为否时自营店无法查看加盟店库存
            string Look_Franchise_Stock = this.SysSettingSrv.GetSystemValByVarId("Look_Franchise_Stock", "0");
            // With the setting at "0" and a current trade type other than "8" or "0", branches of
            // trade type '8' are excluded; with a current trade type of "8", only the current
            // branch is kept; with "0", nothing is added. The text is appended to the ON clause of
            // the INNER JOIN on t_bd_branch_info, so it removes stock rows.
            if (Look_Franchise_Stock == "0")
            {
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0")
                {
                    sqlStrQuery = "\n AND info.trade_type <> '8' \n";
                }
                if (currentBranchTradeType == "8")
                {
                    sqlStrQuery = string.Format("\n AND info.trade_type = '8' AND info.branch_no='{0}' \n", currentBranchNo);
                }
            }

            StringBuilder sb = new StringBuilder();
            // Quantity masking example: operator '0205', isCanViewNum '0', viewNum '1',
            // viewNumOther '0', branch '0102'. Rows whose first four characters of branch_no are
            // '0102' add their stock, while rows of other branches add 0. Operator '1001' gets the
            // plain sums. Amount columns are not masked by rights; the cost becomes 0 only when
            // the current trade type is '8', Look_Franchise_Stock is '1' and the row's branch is
            // not type '8'. nottax_amt divides by 1 plus purchase_tax, with a null tax treated as
            // 0. large_qty divides by purchase_spec unless it is 1 or not positive, e.g. 24 units
            // at spec 12 give 2.
            sb.Append(@"                                        
                    SELECT
                    item_clsno = i.item_clsno,                         
                    item_clsname = c.item_clsname,                         

                    stock_qty = 
                    case when '" + operId + @"' <> '1001' then
                        case '" + isCanViewNum + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + viewNum + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + brchNo + @"'
                                then  case '" + viewNum + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                else   case '" + viewNumOther + @"' when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                end
                                )
                        end
                    else sum(s.stock_qty)
                    end,                        

                    stock_amt = SUM(s.stock_qty*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + Look_Franchise_Stock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end)),   
                    nottax_amt = SUM((s.stock_qty*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + Look_Franchise_Stock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end))/(1+isnull(i.purchase_tax,0))),                     
                    --large_qty = SUM(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END),                        
                    large_qty = 
                    case when '" + operId + @"' <> '1001' then
                        case '" + isCanViewNum + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + viewNum + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + brchNo + @"'
                                then  case '" + viewNum + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end 
                                else   case '" + viewNumOther + @"' when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                when '0' then 0 end 
                                end
                                )
                        end
                    else sum(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                    end,
                    jcstock_amt = SUM(ISNULL(jc.jcstock_qty,0)*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + Look_Franchise_Stock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end)),
                    jcstock_qty = SUM(ISNULL(jc.jcstock_qty,0)),");
            // stpos_amt reads p.sale_price, and alias p exists only through the branch price join
            // added below under the same setting; the two checks must stay in step or the SQL will
            // reference an unknown alias.
            if (add_officialPrice == "1")
                sb.Append(@"stpos_amt = SUM(s.stock_qty*p.sale_price),");
            else
                sb.Append(@"stpos_amt = 0.0000,");

            // on_the_way_qty reads the OTW subquery joined further down under the same setting. In
            // sum_stock_qty the in-transit part is never masked, so an operator without the stock
            // right still sees in-transit quantities there. With the setting off, both columns are
            // constant zeros of the same numeric type.
            if (add_onthewaystock == "1")
            {
                sb.Append(@"on_the_way_qty = sum(isnull(on_the_way_qty,0)),     --在途库存
                    --合计库存
                    sum_stock_qty = 
                    case when '" + operId + @"' <> '1001' then
                        case '" + isCanViewNum + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + viewNum + @"'  when '1' then sum(s.stock_qty + isnull(on_the_way_qty,0))
                                                when '0' then sum(isnull(on_the_way_qty,0)) end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + brchNo + @"'
                                then  case '" + viewNum + @"'  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                else   case '" + viewNumOther + @"' when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                end
                                )
                        
                        end
                    else sum(s.stock_qty + isnull(on_the_way_qty,0))
                    end      ");
            }
            else
                sb.Append(" on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0) ");
            // The jc subquery totals limit_qty minus real_qty per branch and item for sell_way 'A'
            // rows from four sources. The first covers items with no combsplit entry and
            // stock_flag '1'. The second covers components of items whose combine_sta is 1 to 3.
            // The third moves quantities onto the main item of combine_sta '4' items by dividing
            // by item_qty. The fourth expands mixed-sale items into their element items by
            // multiplying by item_qty. An item_qty that is not positive counts as 1, so 6 units
            // with item_qty 3 give 2 in the third source and 18 in the fourth. Only non-zero
            // totals join. Branch info is matched on the first four characters of the stock
            // branch.
            sb.Append(@" FROM t_im_branch_stock s  with(nolock)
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
                    INNER JOIN t_bd_item_info i   with(nolock) ON i.item_no = s.item_no 
                    INNER JOIN t_bd_branch_info info   with(nolock) ON info.branch_no=left(s.branch_no,4)  " + sqlStrQuery);
            // Being an INNER JOIN, this drops stock rows that have no branch price record for that
            // branch and item while the setting is on.
            if (add_officialPrice == "1")
                sb.Append(" INNER JOIN t_pc_branch_price p  with(nolock) ON p.branch_no = info.branch_no AND p.item_no = s.item_no ");
            // The class join supplies item_clsname and the class data-right filter; the brand join
            // is used only by the brand data-right filter.
            sb.Append(@"
                    LEFT JOIN t_bd_item_cls c ON  c.item_clsno = i.item_clsno 
                    LEFT JOIN t_bd_item_brand b ON b.item_brand = i.item_brand ");
            // In transit means approved DO sheets and approved MD sheets with db_no '-', both with
            // real_qty above order_qty and work_date within the last 14 days. DO sheets are left
            // out when an MD '-' sheet with a non-zero order_status points to them as voucher, or
            // when they reference an MD '+' sheet. A DO sheet is attributed to the source branch
            // when an MD '-' sheet points at it, otherwise to the four-character branch_no or else
            // to the destination branch. Both branches of this if append {0}, so the WHERE clause
            // is always inserted before GROUP BY.
            if (add_onthewaystock == "1")
                sb.Append(@" LEFT JOIN (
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
                sb.Append(" {0} ");
            // item_clsname is grouped as well because it is selected without an aggregate; a class
            // with no row in t_bd_item_cls groups under a null name.
            sb.Append(" GROUP BY i.item_clsno,c.item_clsname ");
            sql = sb.ToString();

            // Every clause added here is ANDed after the fixed item_stock test, and each @ name
            // used must be produced by GetParams under the same condition.
            StringBuilder WhereSql = new StringBuilder();
            // Branch, branch class and item class filters are prefix matches, because GetParams
            // appends % to the trimmed value; "01" matches branch "0102".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                WhereSql.Append(" AND s.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                WhereSql.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                WhereSql.Append(" AND i.item_clsno LIKE @item_clsno");
            }

            // With brand_one_level_6bit at "1" the brand must match exactly, otherwise it is a
            // prefix match; GetParams reads the same setting to decide whether to add %.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                //以下设置根据商品品牌关系表设置商品品牌设置模糊查询
                string param = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (param == "1")
                {
                    WhereSql.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    WhereSql.Append(" AND i.item_brand LIKE @item_brand");
                }
            }

            // The threshold must be a non-empty string that converts to a decimal. It is tested
            // against each stock row before grouping, not against the class total.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()) && conditions["stock_less"].ToObject<decimal?>().HasValue)
            {
                WhereSql.Append(" AND s.stock_qty < @stock_less");
            }

            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()) && conditions["stock_more"].ToObject<decimal?>().HasValue)
            {
                WhereSql.Append(" AND s.stock_qty > @stock_more");
            }

            // Keeps rows that have either real stock or a non-zero amount from the jc subquery;
            // jc.jcstock_qty is null when jc did not join, and the test then depends on stock_qty
            // alone.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                WhereSql.Append(" AND (s.stock_qty <> 0 or jc.jcstock_qty <> 0) ");
            }

            // When the condition is present and false, items with sale_flag '2' are dropped, using
            // the branch price flag when that join exists. When the key is absent, no filter is
            // applied.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                if (add_officialPrice == "1")
                    WhereSql.Append(" AND p.sale_flag <> '2' ");
                else
                    WhereSql.Append(" AND i.sale_flag <> '2' ");
            }

            //其他分店权限
            bool isPurcher = this.SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0").Equals("1");
            // isPurcher comes from the Look_Other_Stock setting and isFat from the operator's
            // super-grant flag; both are read before the branch scope is chosen.
            bool isFat = operGntSrv.SuperGrant_flag(currentOperId);
            // Operator '1001' skips branch scoping entirely and sees every branch that the joins
            // keep.
            if (currentOperId != "1001")
            {
                //根据权限获取分店信息
                string branchStrNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                // Area logins are limited to the branch list from GetGrantBranch, which is pasted
                // into IN(...) as SQL text, and further to branches whose header is '0000' and
                // whose trade_type is not '1'.
                if (isAreaLogin)
                {
                    WhereSql.Append(" AND info.branch_no IN(" + branchStrNo + ") and info.branch_header='0000' and info.trade_type!='1' ");
                }
                else
                {
                    // For branch "0000", operators with the super-grant flag get no branch
                    // restriction, while others see only branches headed by '0000' that are not
                    // trade type '1'.
                    if (currentBranchNo == "0000")
                    {
                        if (!isFat)
                        {
                            WhereSql.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                        }
                    }
                    else
                    {
                        // A header branch sees the branches it heads, plus itself when its own
                        // trade_type is '1'.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            WhereSql.Append(" and info.branch_no in (select branch_no from t_bd_branch_info   with(nolock)  where branch_header='" + currentBranchNo + "' or ( trade_type='1' and branch_no='" + currentBranchNo + "')) ");
                        }
                        else
                        {
                            // With Look_Other_Stock on, a branch headed by '0000' sees every other
                            // non-'0000' branch that is not trade type '1'. Any branch also sees
                            // non-type-'1' branches that share its header. With the setting off,
                            // it sees only itself.
                            if (isPurcher)
                            {
                                WhereSql.Append(" and (('0000'=(select branch_header from t_bd_branch_info   with(nolock)  where branch_no='" + currentBranchNo + "') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "')))");
                            }
                            else
                            {
                                WhereSql.Append(" and info.branch_no = '" + currentBranchNo + "' ");
                            }
                        }
                    }
                }
            }

            #region 价格数据权限
            //价格数据权限
            bool useAuthorization = UsePriceDataAuthorization();
            // This initial value is only a placeholder, since CheckDataGrant overwrites both out
            // values.
            DataRightType rightType = DataRightType.Class;
            string rightValue = "";
            // The grant is read even when price data authorization is off, but its result is used
            // only when authorization is on.
            bool isGrant = CheckDataGrant(currentOperId, out rightType, out rightValue);
            // With authorization on and no grant for the operator, the clause 1=2 makes the report
            // return no rows.
            if (useAuthorization)
            {
                if (isGrant)
                {
                    if (rightType == DataRightType.Brand)
                    {
                        string param = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (param == "1")
                        {
                            // rightValue is placed verbatim inside IN(...), so it must already be
                            // valid SQL list text such as quoted, comma-separated codes.
                            WhereSql.AppendFormat(" AND (b.item_brand IN({0})) ", rightValue);
                        }
                        else
                        {
                            // Without the six-digit brand setting, a brand passes if its first two
                            // or first one characters are in the granted list, e.g. a grant of
                            // '12' admits brand '1203'.
                            WhereSql.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", rightValue);
                        }
                    }
                    else if (rightType == DataRightType.Class)
                    {
                        // The class right works the same way on the first two or one characters of
                        // the item class number.
                        WhereSql.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", rightValue);
                    }
                }
                else
                {
                    WhereSql.Append(" AND 1=2");
                }
            }
            #endregion

            // item_stock '1' restricts the report to items that have stock managed. The 1=1 lets
            // every collected clause begin with AND.
            string where = string.Format(" WHERE 1=1 AND i.item_stock = '1' {0}", WhereSql.ToString());

            // Substitutes the WHERE clause into the {0} placeholder that was left before GROUP BY.
            string query = string.Format(sql, where);

            return query;
        }
        /// <summary>
        /// Totals over the report's output columns; the in-transit and combined-stock columns are
        /// not included in this total.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(nottax_amt) AS nottax_amt,SUM(stpos_amt) AS stpos_amt ";
        }
        /// <summary>
        /// Builds the parameters referenced by the WHERE clause of GetSqlString. Text values are
        /// trimmed and given a trailing % wherever the SQL uses LIKE.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parm = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parm.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parm.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parm.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The same setting as in GetSqlString decides between exact and prefix matching,
                // so the parameter form and the SQL operator agree.
                string param = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (param == "1")
                {
                    parm.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parm.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            // The threshold is passed as a decimal, so it is compared numerically with stock_qty.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()) && conditions["stock_less"].ToObject<decimal?>().HasValue)
            {
                parm.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
            }

            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()) && conditions["stock_more"].ToObject<decimal?>().HasValue)
            {
                parm.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
            }

            return parm;
        }

        /// <summary>
        /// Rows are sorted by item class number unless the caller asks for another order.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }

        /// <summary>
        /// 获取操作员是否是总部、管理部、副食总部、门店管理部
        /// </summary>
        /// <param name="CurrentOperId"></param>
        /// <returns></returns>
        public string SupGrantFlag(string CurrentOperId)
        {
            // Starts from "0" so that an unknown operator id yields "0"; otherwise the stored
            // sup_grant_flag is returned as it is.
            string flag = "0";
            t_sys_operator op = Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == CurrentOperId);
            if (op != null)
            {
                flag = op.sup_grant_flag;
            }
            // Operator '1001' always gets "0", whatever is stored for it.
            if (CurrentOperId == "1001")
            {
                flag = "0";
            }
            return flag;
        }
    }
}
