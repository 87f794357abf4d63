/*
 * Builds the text of a T-SQL batch that lists one purchase-order import row per matching item,
 * with price, stock, tax, storage place, supplier and attribute names. The query dictionary
 * supplies branch, trade type and login flags, and lstItemNo supplies the codes to import. The
 * codes are matched by item number, sub number or barcode, depending on ImportChoose and
 * GetImportChooseFlag. Class and brand grant filters from GrantByClass and GrantByBrand are
 * appended next, then a restriction on item.direct chosen from the branch's trade type. The batch
 * reads @p_branch_no, @p_date, @p_oper_id, @p_tradeType, @p_branchHeader and @p_currentBranchNo,
 * so whoever runs it must bind them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购订单
    /// </summary>
    public partial class ZOAppService


    {
        /// <summary>
        /// 获取导入字符串
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="lstItemNo"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <returns></returns>
        protected override string GetImportString(Dictionary<string, dynamic> dicQueryParams, List<string> lstItemNo, string currentOperId, string currentBranchNo)
        {
            // Used only for the branch lookup near the end; it is never written into the SQL text.
            string stockNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
            //交易类型
            string tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            //是否加盟商登陆标志（true，false）
            bool isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            //供应商商登陆头代码
            string branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            //是否地区用户登陆（true， false）
            bool isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;
            // Passed to the class and brand grant helpers together with isAreaLogin.
            string currentAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? SIConverter.TryStr(dicQueryParams["CurrentAreaNo"]) : "";
            // Only tested for empty or not below; its content never reaches the SQL.
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";
            // Collects the whole batch; the main WHERE is left open so every later piece starts
            // with its own "and".
            var strQry = new StringBuilder();

            // Builds the quoted, comma-separated list used in every IN clause below. For example,
            // ["A1", null, "B'2"] gives 'A1', '' , 'B''2' . With an empty list the builder stays
            // empty and the clauses become in (), which T-SQL rejects, so at least one code is
            // needed.
            var stbItemNo = new StringBuilder();
            for (int i = 0; i < lstItemNo.Count; i++)
            {
                // A null code becomes an empty literal, and each single quote is doubled so the
                // code stays inside its T-SQL string literal.
                var itemnoItem = (lstItemNo[i] ?? "").Replace("'", "''");
                if (i == 0)
                {
                    stbItemNo.Append(String.Format("'{0}'", itemnoItem));
                }
                else
                {
                    stbItemNo.Append(String.Format(", '{0}' ", itemnoItem));
                }
            }
            // Derived table joined as tg in the main query, giving each item its place_no and
            // place_name.
            var placeQuery = new StringBuilder();

            if (!string.IsNullOrEmpty(requirePlace))
            {
                // For each item, picks the lowest place_no among the stock-target places of
                // @branch_no whose place status is '0', then joins back to t_bd_item_place for
                // that place's name.
                placeQuery.Append(@"select item_no,place.place_no,place.place_name from t_bd_item_place as place 
							inner join (
								select 
									item_no, min(tg.place_no) as place_no   
								from t_im_stock_target as tg
								inner join t_bd_item_place as place on place.branch_no = tg.branch_no and place.place_no = tg.place_no 
								where tg.branch_no = @branch_no and place.[status] = '0'
								group by item_no 
							) as a on a.place_no = place.place_no and place.branch_no = @branch_no 
						");
            }
            else
            {
                // A single row with empty item_no, so the left join finds no place for normal
                // items and place_no and place_name fall back to '' through isnull.
                placeQuery.Append(@" select item_no='',place_no='',place_name='' 
						");
            }

            // Spliced into the middle of the select list, so it must end with a comma. By default
            // tax is the item's purchase_tax or 0.00; with the TaxShow setting on,
            // dbo.fn_get_item_tax computes it from the item, @branch_no and @date.
            var taxShow = "tax = isnull(item.purchase_tax,0.00),";
            if (SysSettingSrv.TaxShow())
            {
                taxShow = "tax = dbo.fn_get_item_tax(item.item_no,@branch_no,@date,'1',item.purchase_tax,item.sale_tax),";
            }

            #region
            // @sbranch keeps the requested branch for the branch-info and branch-price joins.
            // @branch_no switches to @gbranch_no when trade type is '1', or to the header when the
            // header is non-empty and not '0000'; stock and places then come from that branch. In
            // that case #temp_items_grant is filled with that branch's self items of status '1'.
            // An empty table puts no limit on items. Price and sale price prefer t_pc_branch_price
            // and otherwise fall back to the item values, or 0 for a branch of trade_type '8'.
            // Combined items ('4') take the stock of their first component by item_no.
            strQry.Append(
                                      @"declare 
						@branch_no varchar(8), @sbranch varchar(4), @date varchar(10), @oper_id varchar(4)  
						select @branch_no = @p_branch_no, @date = @p_date, @oper_id = @p_oper_id   
						select @sbranch = @branch_no;						
						
						declare @trade_type char(1),@branch_header varchar(4), @gbranch_no varchar(4) 
						select @trade_type = @p_tradeType, @branch_header = @p_branchHeader, @gbranch_no = @p_currentBranchNo;

						if object_id('tempdb..#temp_items_grant') is not null
							DROP TABLE #temp_items_grant
						CREATE TABLE #temp_items_grant(item_no varchar(40))
						
						if(@trade_type = '1' or (isnull(@branch_header,'')!='' and @branch_header != '0000'))
						begin 
							select @branch_no = case when @trade_type = '1' then @gbranch_no else @branch_header end;
							insert into #temp_items_grant(item_no) 
							select item_no from t_bd_item_self as its where its.branch_no = @gbranch_no and its.[status] = '1'
						end 
						
						select sheet_no='',
							item_no=item.item_no,row_id=-1.00,flow_id=-1.00,
							item_subno,item_rem,item_supcust,
							item_englishname=isnull(item_englishname,''),
							item_name,
							unit_no,
							item_size,
							item_clsname = cls.item_clsname,
							item_brandname = brand.item_brandname,
							purchase_spec = isnull(item.purchase_spec,0.00),spec = isnull(item.purchase_spec,0.00),
							large_qty=0.00,
							real_qty=0.00,
							package_ratio = isnull(item.package_ratio, 0),
							send_qty=0.00,item_price=item.price,
							not_tax_amt = 0.00,
							po_large_qty=0.00,po_real_qty=0.00,po_price=0.00,po_send_qty=0.00,pf_price=0.00,
							" + taxShow + @"
							price = isnull( pc.price, case when branch.trade_type = '8' then 0 else item.price end) ,
							memo = '',
							sub_amt=0.00,cost_price=isnull(st.avg_cost,0.00),
							sale_price =isnull( pc.sale_price, case when branch.trade_type = '8' then 0 else item.sale_price end) ,
							sale_total=0.00,
							tax_amt=0.00,cost_amt=0.00,
							place_no = isnull(tg.place_no,''),
							place_name = isnull(tg.place_name,''),
							product_area = isnull(item.product_area,''),
							stock_qty = (case when cst.stock_qty is null then isnull( st.stock_qty, 0.00) else cst.stock_qty end),
							combine_sta = isnull(item.combine_sta,'0'),
							box_conn_qty = isnull(item.box_conn_qty,'1'),
							avg_rate = 0.00,produce_date=null,valid_date=null,
							item_barcode='',stock_type=isnull(item.stock_type,'0'),
							valid_days=isnull(item.valid_days,'0'), 
							pro_code1=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=item.pro_code1),''),
							pro_code2=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=item.pro_code2),''),
							pro_code3=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=item.pro_code3),''),
							pro_code4=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=item.pro_code4),''),
							pro_code5=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=item.pro_code5),''),
							pro_code6=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=item.pro_code6),''),
							pro_code7=isnull(item.pro_code7,''),
							pro_code8=isnull(item.pro_code8,''),
							pro_code9=isnull(item.pro_code9,''),
							supcust_no=isnull(sup.supcust_no,'') ,
							sup_name=isnull(sup.sup_name,'')     
						from t_bd_item_info as item 
						inner join t_bd_item_cls as cls on cls.item_clsno = item.item_clsno 
						inner join t_bd_item_brand as brand on brand.item_brand = item.item_brand 
						inner join t_bd_branch_info as branch on branch.branch_no = @sbranch  
						LEFT JOIN t_bd_supcust_info AS sup ON sup.supcust_no=item.main_supcust
						left join 
						(
							" + placeQuery.ToString() + @"
						) as tg on tg.item_no = item.item_no 
						left join 
						(
							select stock_qty as stock_qty, avg_cost, st.item_no 
							from t_im_branch_stock as st 
							where st.branch_no = @branch_no
						) as st on st.item_no = item.item_no 
						left join (
							select a.item_no, a.stock_qty 
							from (
								select 
								row_number() over(partition by cs.comb_item_no order by cs.item_no) as flag, cs.comb_item_no, cs.item_no, st.stock_qty as stock_qty 
								from t_bd_item_combsplit as cs 
								inner join t_bd_item_info as item on item.combine_sta = '4' and cs.comb_item_no = item.item_no 
								inner join t_im_branch_stock as st on st.branch_no = @branch_no and item.item_no = st.item_no 
							) as a where a.flag = 1 
						) as cst on cst.item_no = item.item_no 
						left join (
							select pc.item_no, pc.price, pc.sale_price, pc.sale_flag  
							from t_pc_branch_price as pc 
							where pc.branch_no = @sbranch 
						) as pc on pc.item_no = item.item_no 
						where 1=1 
							and (0=(select count(1) from #temp_items_grant) or exists(select item_no from #temp_items_grant as ig where ig.item_no = item.item_no) )
							and (pc.sale_flag is null or (pc.sale_flag <> '2' and pc.sale_flag <> '3')) 
							");
            #endregion

            // Each case ORs conditions into a group that starts as "1 = 2", so the group is false
            // until a match condition is added.
            if (ImportChoose)
            {
                // Defaults to "0" when the key is absent; non-numeric text makes Convert.ToInt32
                // throw.
                var primaryKey = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0");
                ImportChooseFlag flag = this.GetImportChooseFlag(primaryKey);
                var strIn = new StringBuilder();
                strIn.Append(@"and ( 1 = 2 ");
                switch (flag)
                {
                    // Each mode adds one condition for each code field it covers, all using the
                    // same code list; the combined modes accept an item if any listed field
                    // matches.
                    case ImportChooseFlag.ItemNo:
                        strIn.AppendFormat(" or item.item_no in ({0}) ", stbItemNo.ToString());
                        break;
                    case ImportChooseFlag.ItemSubNo:
                        strIn.AppendFormat(" or item.item_subno in ({0}) ", stbItemNo.ToString());
                        break;
                    case ImportChooseFlag.ItemNo_ItemSubNo:
                        strIn.AppendFormat(" or item.item_no in ({0}) ", stbItemNo.ToString());
                        strIn.AppendFormat(" or item.item_subno in ({0}) ", stbItemNo.ToString());
                        break;
                    case ImportChooseFlag.ItemBarCode:
                        // Matches items through any of their barcodes in t_bd_item_barcode, not
                        // the item's own columns.
                        strIn.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", stbItemNo.ToString());
                        break;
                    case ImportChooseFlag.ItemNo_ItemBarCode:
                        strIn.AppendFormat(" or item.item_no in ({0}) ", stbItemNo.ToString());
                        strIn.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", stbItemNo.ToString());
                        break;
                    case ImportChooseFlag.ItemSubNo_ItemBarCode:
                        strIn.AppendFormat(" or item.item_subno in ({0}) ", stbItemNo.ToString());
                        strIn.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", stbItemNo.ToString());
                        break;
                    case ImportChooseFlag.ItemNo_ItemSubNo_ItemBarCode:
                        strIn.AppendFormat(" or item.item_no in ({0}) ", stbItemNo.ToString());
                        strIn.AppendFormat(" or item.item_subno in ({0}) ", stbItemNo.ToString());
                        strIn.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", stbItemNo.ToString());
                        break;
                    // An unrecognised flag falls back to matching item numbers only.
                    default:
                        strIn.AppendFormat(" or item.item_no in ({0}) ", stbItemNo.ToString());
                        break;
                }
                strIn.Append(@" ) ");
                strQry.Append(strIn.ToString());
            }
            else
            {
                // Without ImportChoose, codes are matched against item numbers only.
                strQry.AppendFormat("and (item.item_no in ({0}))", stbItemNo.ToString());
            }

            // The returned class restriction is appended as is, after the item-code filter.
            var groupClass = GrantByClass("item", "item_clsno", dicQueryParams, currentOperId, currentBranchNo, tradeType, isAreaLogin, currentAreaNo);
            strQry.Append(groupClass);

            // The brand restriction is appended after the class restriction in the same way.
            var groupBrand = GrantByBrand("item", "item_brand", dicQueryParams, currentOperId, currentBranchNo, tradeType, isAreaLogin, currentAreaNo);
            strQry.Append(groupBrand);

            var directs = string.Empty;
            // branchNo must be at least four characters long and its first four must match a
            // branch. A shorter value makes Substring throw. With no match, the
            // trade_type checks below match nothing.
            var branchInfo = Repository.t_bd_branch_info.Where(t => t.branch_no == stockNo.Substring(0, 4)).FirstOrDefault();
            // For head office ("0000") or area login, the direct list depends on
            // BranchInOutByCenter. If it is on, trade_type "0" gives 0,2,3, trade_type "3" gives
            // 1,2,3, and any other type adds no filter. If it is off, the list is 0,2,3 whatever
            // the type. For any other branch, only a non-league login with trade_type "3" gets
            // 1,2.
            if (currentBranchNo == "0000" || isAreaLogin)
            {
                if (_poSetSrv.BranchInOutByCenter())
                {
                    if (branchInfo?.trade_type == "0")
                    {
                        directs = "0,2,3";
                    }
                    if (branchInfo?.trade_type == "3")
                    {
                        directs = "1,2,3";
                    }
                }
                else
                {
                    directs = "0,2,3";
                }
            }
            else
            {
                if (!isBranchLeague && branchInfo?.trade_type == "3")
                {
                    directs = "1,2";
                }
            }
            // An empty directs adds nothing, leaving item.direct unrestricted; the values are
            // written as unquoted numbers.
            if (!string.IsNullOrEmpty(directs))
            {
                strQry.Append(" and item.direct in (" + directs + ") ");
            }

            // Returns the SQL text only; executing it and binding the @p_ parameters happen
            // elsewhere.
            return strQry.ToString();
        }
    }
}
