/*
 * Builds one SQL query that summarises item stock per branch, plus the parameters that go with it,
 * for the base report class. GetSqlString reads system settings and the operator's stock rights.
 * It puts them into the SQL text as quoted literals, adds optional columns and joins, and then
 * fills the query's single {0} placeholder with a WHERE clause. Each parameterised condition in
 * that WHERE clause has a matching SqlParameter built by GetParams from the same conditions
 * dictionary, so the two methods must apply identical checks. GetSumSqlString and GetDefaultSort
 * name columns that the query itself produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.AutoMapper;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Supplies the base report class with the SQL text, its parameters, a totals expression and a
    /// default sort for a per-branch stock summary.
    /// </summary>
    public class RptStockQueryBranchAppService : Core.BaseReportAppService<RptStockQueryBranchDTO>
    {
        /// <summary>
        /// Read only for the "brand_one_level_6bit" setting; the other settings go through the
        /// inherited SysSettingSrv.
        /// </summary>
        ISysSettingService sysSetSrv = new SysSettingService();
        /// <summary>
        /// Used only for SuperGrant_flag when the WHERE clause is built.
        /// </summary>
        IOperGrantService operGntSrv = new OperGrantService();

        /// <summary>
        /// Returns complete SQL text with the WHERE clause already inserted; only the values
        /// appended with @ names stay as parameters for GetParams to supply.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region sql语句
            string strSql = "";
            string auth_flag = "0";//库存权限
            string ota_flag = "0";//其它库存权限
            string auth_flag2 = "0";//库存数量权限：总部控制，区域有权限等于当前分店
            string currentOperBranchNo = currentBranchNo;//当前操作员所在门店
            string currentOperId1 = currentOperId;
            // Area login sets this to "1", so every branch's quantity is gated by auth_flag alone.
            // With "0", rows of the operator's own branch use auth_flag and all other rows use
            // ota_flag.
            auth_flag2 = isAreaLogin ? "1" : "0";
            var operGrantSrv = new OperGrantService();
            // Each right becomes a "1"/"0" text flag written into the SQL CASE expressions, where
            // '1' yields the real quantity and '0' yields 0.
            var hasAuth = operGrantSrv.HasStockRight(currentOperId1);
            var hasOtherAuth = operGrantSrv.HasOtherStockRight(currentOperId1);
            if (hasAuth)
                auth_flag = "1";
            if (hasOtherAuth)
                ota_flag = "1";
            // Features are switched on only when a setting equals "1" exactly; the default "0" or
            // any other value leaves them off.
            var add_onthewaystock = SysSettingSrv.GetSystemValByVarId("add_onthewaystock", "0", true);
            var add_salebaseprice = SysSettingSrv.GetSystemValByVarId("add_salebaseprice", "0", true);
            // This text is appended right after the ON clause of the INNER JOIN to info, so its
            // AND joins that condition and drops non-matching rows; the default newline adds
            // nothing.
            string tradeTypeFilter = "\n";
            string lookFranchiseStock = SysSettingSrv.GetSystemValByVarId("Look_Franchise_Stock", "0", true);
            if (lookFranchiseStock == "0")
            {
                // Only applies when Look_Franchise_Stock is "0". For example, trade type "5" hides
                // branches of type '8', while trade type "8" keeps only the operator's own branch,
                // and only if that branch is of type '8'.
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0" && currentBranchTradeType != "1")
                {
                    tradeTypeFilter = "\n AND info.trade_type <> '8' \n";
                }
                if (currentBranchTradeType == "8")
                {
                    tradeTypeFilter = string.Format("\n AND info.trade_type = '8' AND info.branch_no='{0}' \n", currentBranchNo);
                }
            }

            // The column list always ends with either the on-the-way block or the zero columns,
            // and neither has a trailing comma, so every optional column added before them must
            // end with a comma.
            StringBuilder strSql1 = new StringBuilder();

            // For operator "1001" the quantity is a plain sum. Otherwise, with auth_flag2 '0', an
            // operator at branch "0101" who has the stock right but not the other-stock right sees
            // real quantities for "010101" and 0 for "0202". Cost columns are zeroed when the
            // current trade type is '8', Look_Franchise_Stock is '1', and the row's branch type is
            // not '8'. For tax 0.13, an amount of 113 gives nottax_amt 100. large_qty divides by
            // purchase_spec unless the spec is 1 or less: 24 with spec 12 gives 2.0000.
            strSql1.Append(@"  
                    SELECT
                    branch_no = s.branch_no,                         
                    branch_name = dbo.fn_get_branch_name(s.branch_no),  
                    stock_qty = 
                    case when '" + currentOperId1 + @"' <> '1001' then
                        case '" + auth_flag2 + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + auth_flag + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                case when left(s.branch_no,4) = '" + currentOperBranchNo + @"'
                                then  sum(case '" + auth_flag + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end )
                                else   sum(case '" + ota_flag + @"' when '1' then s.stock_qty 
                                                when '0' then 0 end )
                                end
                        
                        end
                    else sum(s.stock_qty)
                    end,
                       
                    stock_amt = SUM(s.stock_qty*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + lookFranchiseStock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end)),     
                    nottax_amt = SUM((s.stock_qty*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + lookFranchiseStock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end))/(1+isnull(i.purchase_tax,0))),
                    --large_qty = SUM(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END),                        
                    large_qty = 
                    case when '" + currentOperId1 + @"' <> '1001' then
                        case '" + auth_flag2 + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + auth_flag + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                case when left(s.branch_no,4) = '" + currentOperBranchNo + @"'
                                then  sum(case '" + auth_flag + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                when '0' then 0 end )
                                else   sum(case '" + ota_flag + @"' when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end )
                                end
                        
                        end
                    else sum(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                    end,


                    jcstock_amt = SUM(ISNULL(jc.jcstock_qty,0)*(case when '" + currentBranchTradeType + @"' = '8' 
                                                        and '" + lookFranchiseStock + @"' = '1' and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end)),
                    jcstock_qty = SUM(ISNULL(jc.jcstock_qty,0)),");
            // Uses alias p, which exists only through the price join added under the same setting;
            // that join is inner, so items without a branch price row drop out of the whole
            // result.
            if (add_salebaseprice == "1")
            {
                strSql1.Append("stpos_amt = SUM(s.stock_qty*p.sale_price),");
            }
            if (add_onthewaystock == "1")
            {
                // In-transit quantity is always included in sum_stock_qty, and only the on-hand
                // part is gated: with no stock right, 5 on hand and 3 on the way give 3.
                strSql1.Append(@"on_the_way_qty = sum(isnull(on_the_way_qty,0)),     --在途库存
                    --合计库存
                    sum_stock_qty = 
                    case when '" + currentOperId1 + @"' <> '1001' then
                        case '" + auth_flag2 + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + auth_flag + @"'  when '1' then sum(s.stock_qty + isnull(on_the_way_qty,0))
                                                when '0' then sum(isnull(on_the_way_qty,0)) end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                case when left(s.branch_no,4) = '" + currentOperBranchNo + @"'
                                then  case '" + auth_flag + @"'  when '1' then sum(s.stock_qty + isnull(on_the_way_qty,0))
                                                when '0' then sum(isnull(on_the_way_qty,0)) end 
                                else   case '" + ota_flag + @"' when '1' then sum(s.stock_qty + isnull(on_the_way_qty,0))
                                                when '0' then sum(isnull(on_the_way_qty,0)) end 
                                end
                        
                        end
                    else sum(s.stock_qty + isnull(on_the_way_qty,0))
                    end  ");
            }
            else {
                // Zero columns keep the result shape the same whether or not in-transit stock is
                // enabled.
                strSql1.Append(@" on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0) ");
            }
            // The jc subquery nets limit_qty minus real_qty per branch and item over four sell_way
            // 'A' sources. Plain items are counted directly. Items found as components of
            // combine_sta 1 to 3 items are also counted directly. Items linked to combine_sta '4'
            // items are divided by item_qty. Items from t_bd_item_element are multiplied by
            // item_qty. For example, limit 10 and real 4 give 6, then 3 if divided by 2 or 12 if
            // multiplied by 2; a zero or negative item_qty counts as 1. Rows netting to 0 are not
            // joined.
            strSql1.Append(@"   FROM t_im_branch_stock s with(nolock)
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
					   INNER JOIN t_bd_branch_info info   with(nolock) ON info.branch_no=left(s.branch_no,4)
                        " + tradeTypeFilter + @" ");
            // Placed after the info join because its ON clause refers to info.branch_no.
            if (add_salebaseprice == "1")
                strSql1.Append(@" INNER JOIN t_pc_branch_price p  with(nolock) ON p.branch_no = info.branch_no AND p.item_no = s.item_no ");
            // The supplier is the stock row's supcust_no, falling back to the item's main
            // supplier; only suppliers flagged 'S' match, otherwise sup columns are null.
            strSql1.Append(@"
                    LEFT JOIN t_bd_item_cls c with(nolock) ON  c.item_clsno = i.item_clsno 
                    LEFT JOIN t_bd_item_brand b with(nolock) ON b.item_brand = i.item_brand
                    LEFT JOIN t_bd_supcust_info sup with(nolock) ON sup.supcust_no = ISNULL(s.supcust_no,i.main_supcust) AND sup.supcust_flag = 'S' ");
            // In transit is real_qty minus order_qty over the last 14 days, counting only approved
            // lines where order_qty is below real_qty: 10 sent and 7 received gives 3. DO sheets
            // are excluded if an MD '-' sheet with order_status not 0 references them, or if their
            // voucher is an MD '+' sheet. A DO referenced by an MD '-' sheet is charged to its own
            // branch_no; otherwise it goes to branch_no if that is four characters long, else to
            // d_branch_no. MD '-' lines are charged to d_branch_no. Either way the code is cut to
            // four characters to match info.branch_no.
            if (add_onthewaystock == "1")
                strSql1.Append(@"  LEFT JOIN (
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
                                    from t_im_sheet_master m  with(nolock)
                                    inner join t_im_sheet_detail d  with(nolock) on m.sheet_no = d.sheet_no
                                    where trans_no = 'DO' and approve_flag = '1' 
                                    and ISNULL(order_qty,0)<ISNULL(real_qty,0)  --少收情况或者未收情况
                                    and work_date>=DATEADD(day,-14,GETDATE())  --取最近两个礼拜
                                    and m.sheet_no not in  
                                    (
                                        select voucher_no from t_im_sheet_master m   with(nolock)      --剔除少收情况的MD已经入库情况（产生回调）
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
                                    from t_im_sheet_master m  with(nolock)
                                    inner join t_im_sheet_detail d  with(nolock) on m.sheet_no = d.sheet_no
                                    where trans_no = 'MD' and m.db_no = '-' and approve_flag = '1'
                                        and order_status <> '0'
                                        and ISNULL(order_qty,0)<ISNULL(real_qty,0)  --少收情况或者未收情况
                                        and work_date>=DATEADD(day,-14,GETDATE())  --取最近两个礼拜
                                        )temp
 
                                        group by branchNo,item_no
                                ) OTW on OTW.branchNo = info.branch_no and OTW.item_no = s.item_no 
                   
                    {0} ");
            else
                strSql1.Append(@" {0} ");
            // Comes after the {0} placeholder, so the WHERE filters individual stock rows before
            // they are grouped into one row per s.branch_no; left(s.branch_no,4) in the CASEs is
            // allowed because it derives from the grouped column.
            strSql1.Append(" GROUP BY s.branch_no");

            // strSql still holds the {0} placeholder, which is filled at the end of the method.
            strSql = strSql1.ToString();
            #endregion

            #region 查询条件
            // Every @ name appended here must have its parameter added by GetParams under the same
            // test, or the query fails with an undeclared variable.
            StringBuilder strbConditions = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                //分店编码
                strbConditions.Append(" AND s.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                //分店分类
                strbConditions.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                //商品分类
                strbConditions.Append(" AND i.item_clsno LIKE @item_clsno");
            }

            // Setting "1" makes the brand an exact match; otherwise it is a prefix match.
            // GetParams reads the same setting to decide whether to append "%".
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                //商品品牌
                var brand6Bit2level = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand6Bit2level == "1")
                {
                    strbConditions.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    strbConditions.Append(" AND i.item_brand LIKE @item_brand");
                }
            }

            // The value must be non-empty and convert to a decimal; it is compared with each stock
            // row's own quantity, not with the branch total.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()) && conditions["stock_less"].ToObject<decimal?>().HasValue)
            {
                //库存数量 <
                strbConditions.Append(" AND s.stock_qty < @stock_less");
            }

            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()) && conditions["stock_more"].ToObject<decimal?>().HasValue)
            {
                //库存数量 >
                strbConditions.Append(" AND s.stock_qty > @stock_more");
            }

            // A stock row without a jc match has a null jcstock_qty, so it stays only if its own
            // stock_qty is non-zero.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                //只查有效库存
                strbConditions.Append(" AND (s.stock_qty <> 0 or jc.jcstock_qty <> 0) ");
            }

            // Applies only when the key is present and false; it then checks the branch price's
            // sale_flag if prices are joined, otherwise the item's.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                //不含已淘汰的商品
                if (add_salebaseprice == "1")
                    strbConditions.Append(" AND p.sale_flag <> '2' ");
                else
                    strbConditions.Append(" AND i.sale_flag <> '2' ");
            }

            // Compares exactly against the code that GetParams extracts from the brackets.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()))
            {
                //供应商编码
                strbConditions.Append(" AND sup.supcust_no = @supcust_no ");
            }

            // Both values only matter for operators other than "1001", who get no branch
            // restriction here.
            var showOtherStock = SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0", true) == "1";
            var HaveSuperGrant = operGntSrv.SuperGrant_flag(currentOperId);
            //总部操作员只能查看管理分店的信息；非总部操作员特殊处理
            if (currentOperId != "1001")
            {
                // The returned string is spliced unquoted into IN(...), so it must already be a
                // comma-separated list of quoted SQL literals.
                var CdGrantBranch2 = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                //区域经理
                if (isAreaLogin)
                {
                    strbConditions.Append(" AND info.branch_no IN(" + CdGrantBranch2 + ") and info.branch_header='0000' and info.trade_type!='1' ");
                }
                //直营店
                else
                {
                    // At branch "0000", a super grant removes the branch restriction entirely.
                    if (currentBranchNo == "0000")
                    {
                        if (!HaveSuperGrant)
                        {
                            strbConditions.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                        }
                    }
                    else
                    {
                        // For a header branch, the result covers the branches under it plus the
                        // branch itself when its trade_type is '1'.
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            strbConditions.Append(" and info.branch_no in (select branch_no from t_bd_branch_info   with(nolock) where branch_header='" + currentBranchNo + "' or ( trade_type='1' and branch_no='" + currentBranchNo + "')) ");
                        }
                        else
                        {
                            // With Look_Other_Stock on, the result covers branches sharing the
                            // operator's branch_header that are not trade type '1'. If that header
                            // is "0000", it also covers every branch except "0000" that is not
                            // trade type '1'.
                            if (showOtherStock)
                            {
                                strbConditions.Append(" and (('0000'=(select branch_header from t_bd_branch_info   with(nolock) where branch_no='" + currentBranchNo + "') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "')))");
                            }
                            else
                            {
                                strbConditions.Append(" and info.branch_no = '" + currentBranchNo + @"' ");
                            }
                        }
                    }
                }
            }

            //商品权限
            var brandPer = UsePriceDataAuthorization();//品牌分类权限
            DataRightType type = default(DataRightType);
            string grantstr = null;
            // grantstr is spliced into IN(...) lists, so it must be quoted SQL literals.
            bool blnGetGrant = CheckDataGrant(currentOperId, out type, out grantstr);
            if (brandPer)
            {
                if (blnGetGrant)
                {
                    if (type == DataRightType.BrandRight)
                    {
                        var brand6Bit2level = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand6Bit2level == "1")
                        {
                            // In the prefix mode, a granted code matches brands whose first one or
                            // two characters equal it.
                            strbConditions.AppendFormat(" AND (b.item_brand IN({0})) ", grantstr);
                        }
                        else
                        {
                            strbConditions.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", grantstr);
                        }
                    }
                    else if (type == DataRightType.GoodsRight)
                    {
                        strbConditions.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", grantstr);
                    }
                }
                else
                {
                    // With the permission scheme on but no grant found, 1=2 makes the report
                    // return no rows.
                    strbConditions.Append(" AND 1=2");
                }
            }

            // 1=1 lets every appended condition start with AND; only items with item_stock '1' are
            // ever included.
            string strWhere = string.Format(@" WHERE 1=1 AND i.item_stock = '1' {0}", strbConditions.ToString());
            // string.Format treats braces as format items, so any literal brace added to the SQL
            // text must be doubled, or the call throws FormatException.
            var result =string.Format(strSql,strWhere);
            #endregion

            return result;
        }

        /// <summary>
        /// Lists aggregate expressions over six of the query's columns; stpos_amt, on_the_way_qty
        /// and sum_stock_qty are not totalled.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(nottax_amt) AS nottax_amt ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            // Parameters are added only under the same conditions that made GetSqlString emit
            // their @ names.
            List<SqlParameter> dynamicParams = new List<SqlParameter>();
            #region 赋查询参数值
            // A trailing "%" turns LIKE into a prefix match: "01" becomes "01%" and matches "0101"
            // and "010203".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                dynamicParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                dynamicParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                dynamicParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                var brand6Bit2level = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand6Bit2level == "1")
                {
                    dynamicParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    dynamicParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            // The string check rejects an empty value before it is converted to decimal.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()) && conditions["stock_less"].ToObject<decimal?>().HasValue)
            {
                dynamicParams.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
            }

            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()) && conditions["stock_more"].ToObject<decimal?>().HasValue)
            {
                dynamicParams.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                var supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // This takes the text between the first '[' and the next ']': "Sup [S001]" gives
                // "S001". Without '[', the whole string is kept. Without ']', the rest is kept
                // as it is.
                supcust_no = supcust_no.Substring(supcust_no.IndexOf('[') + 1);
                if (supcust_no.IndexOf(']') >= 0)
                    supcust_no = supcust_no.Remove(supcust_no.IndexOf(']'));
                dynamicParams.Add(new SqlParameter("@supcust_no", supcust_no));
            }
            #endregion

            return dynamicParams;
        }

        /// <summary>
        /// Sorts on the branch_no column alias of the query.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 用户是否有供应商库存权限
        /// </summary>
        /// <param name="CurrentOperId"></param>
        /// <returns></returns>
        public string SupGrantFlag(string CurrentOperId)
        {
            // Defaults to "0" when no operator row exists, and is forced to "0" for operator
            // "1001" whatever the stored flag says.
            string sup_grant_flag = "0";
            var oper = Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == CurrentOperId);
            if (oper != null)
            {
                sup_grant_flag = oper.sup_grant_flag;
            }
            if (CurrentOperId == "1001")
            {
                sup_grant_flag = "0";
            }
            return sup_grant_flag;
        }
    }
}
