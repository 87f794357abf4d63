/*
 * Builds the T-SQL batch text that returns one pre-filled purchase-order detail row for each
 * requested item, without running it. Query parameters supply the branch, trade type, branch
 * header and area options, and the item codes become a quoted IN list. The method then picks a
 * storage-place subquery and a tax expression and splices both into a main select over item,
 * class, brand, branch, supplier, stock and branch-price data. To that select it appends, in
 * order, the item-matching filter for the current import mode, the class and brand grant filters,
 * and a filter on item.direct chosen from the branch's trade type.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购订货单
    /// </summary>
    public partial class POAppService
    {

        protected override string GetImportString(System.Collections.Generic.Dictionary<string, object> dicQueryParams, List<string> lstItemNo, string currentOperId, string currentBranchNo)
        {

            // The first four characters of stockNo are used later to look up the branch record
            // that drives the direct filter.
            var stockNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
            var iTradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            var isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            var branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            var isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;
            var currentAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? SIConverter.TryStr(dicQueryParams["CurrentAreaNo"]) : "";

            // Any non-empty requirePlace value switches on the storage-place lookup.
            var requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";
            // Read once here. When true, the codes are matched according to the import mode chosen
            // further down; when false, they match item_no only.
            bool importChoose = ImportChoose;
            StringBuilder sb = new StringBuilder();
            StringBuilder sbITem = new StringBuilder();
            for (int i = 0; i < lstItemNo.Count; i++)
            {
                // Doubling single quotes keeps each code a valid T-SQL string literal, and null
                // entries become empty strings. For example, B'2 becomes B''2.
                string item = (lstItemNo[i] ?? "").Replace("'", "''");
                // Only the first code is written without a leading comma, so ["A1","B'2"] gives
                // 'A1', 'B''2'.
                if (i == 0)
                {
                    sbITem.Append(string.Format("'{0}'", item));
                }
                else
                {
                    sbITem.Append(string.Format(", '{0}' ", item));
                }
            }

            StringBuilder sbplace = new StringBuilder();

            if (!string.IsNullOrEmpty(requirePlace))
            {
                // For each item it keeps the lowest place_no among this branch's stock-target
                // places whose place status is '0', then returns that place's number and name.
                sbplace.Append(@"select item_no,place.place_no,place.place_name from t_bd_item_place as place 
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
                // A single row of empty strings keeps the later left join valid, so the place
                // columns fall back to '' through isnull.
                sbplace.Append(@" select item_no='',place_no='',place_name='' 
						");
            }
            // By default tax is the item's purchase_tax, or 0 when that is null.
            string strTax = "tax = isnull(item.purchase_tax,0.00),";
            // When tax display is on, fn_get_item_tax receives the item, the branch, the date, '1'
            // and both of the item's tax rates.
            if (SysSettingSrv.TaxShow())
            {
                strTax = "tax = dbo.fn_get_item_tax(item.item_no,@branch_no,@date,'1',item.purchase_tax,item.sale_tax),";
            }
            // @sbranch keeps the requested branch and is used for the branch and price joins.
            // @branch_no may be switched to the current branch (trade type '1') or to the branch
            // header, and it drives the stock joins. #temp_items_grant is filled only in that
            // switched case; if it stays empty the grant check passes every item. The
            // combined-item join keeps, for each item with combine_sta '4', its lowest-numbered
            // split row and gives that row's item_no the combined item's stock, and stock_qty
            // prefers this value over the item's own stock. Rows with branch price sale_flag '2'
            // or '3' are excluded.
            sb.Append(@"declare 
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
                            item.measure_flag,
							item_clsname = cls.item_clsname,
							item_brandname = brand.item_brandname,
							purchase_spec = isnull(item.purchase_spec,0.00),spec = isnull(item.purchase_spec,0.00),
							large_qty=0.00,
							real_qty=0.00,
							package_ratio = isnull(item.package_ratio, 0),
							send_qty=0.00,item_price=item.price,
							not_tax_amt = 0.00,
							po_large_qty=0.00,po_real_qty=0.00,po_price=0.00,po_send_qty=0.00,pf_price=0.00,
							" + strTax + @"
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
							" + sbplace.ToString() + @"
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

            // The appended condition must start with "and" because the select above already ends
            // in a where clause.
            if (importChoose)
            {
                // A missing primaryKey becomes "0", which is then converted to an integer to
                // select the import mode.
                var importflag = GetImportChooseFlag(Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0"));
                var importWhere = new StringBuilder();
                // Starting from the always-false "1 = 2" lets each mode add its matches as plain
                // "or" branches. The code list can therefore match item_no, item_subno, a barcode
                // in t_bd_item_barcode, or several of these at once.
                importWhere.Append("and ( 1 = 2 ");
                switch (importflag)
                {
                    case ImportChooseFlag.jbf:
                        importWhere.AppendFormat(" or item.item_no in ({0}) ", sbITem.ToString());
                        break;
                    case ImportChooseFlag.jc:
                        importWhere.AppendFormat(" or item.item_subno in ({0}) ", sbITem.ToString());
                        break;
                    case ImportChooseFlag.jc_jbf:
                        importWhere.AppendFormat(" or item.item_no in ({0}) ", sbITem.ToString());
                        importWhere.AppendFormat(" or item.item_subno in ({0}) ", sbITem.ToString());
                        break;
                    case ImportChooseFlag.tm:
                        importWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbITem.ToString());
                        break;
                    case ImportChooseFlag.tm_jbf:
                        importWhere.AppendFormat(" or item.item_no in ({0}) ", sbITem.ToString());
                        importWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbITem.ToString());
                        break;
                    case ImportChooseFlag.tm_jc:
                        importWhere.AppendFormat(" or item.item_subno in ({0}) ", sbITem.ToString());
                        importWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbITem.ToString());
                        break;
                    case ImportChooseFlag.tm_jc_jbf:
                        importWhere.AppendFormat(" or item.item_no in ({0}) ", sbITem.ToString());
                        importWhere.AppendFormat(" or item.item_subno in ({0}) ", sbITem.ToString());
                        importWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbITem.ToString());
                        break;
                    default:
                        // Any mode not listed here matches on item_no only, the same as jbf.
                        importWhere.AppendFormat(" or item.item_no in ({0}) ", sbITem.ToString());
                        break;
                }
                importWhere.Append(" ) ");
                sb.Append(importWhere.ToString());
            }
            else
            {
                // Without the import-choose option, the codes are compared with item_no only.
                sb.AppendFormat("and (item.item_no in ({0}))", sbITem.ToString());
            }
            // Class and brand restrictions come from the shared grant helpers. They receive the
            // operator, branch, trade type and area-login context and return SQL fragments that
            // are appended as is.
            string strByClass = GrantByClass("item", "item_clsno", dicQueryParams, currentOperId, currentBranchNo, iTradeType, isAreaLogin, currentAreaNo);
            sb.Append(strByClass);
            string strByBrand = GrantByBrand("item", "item_brand", dicQueryParams, currentOperId, currentBranchNo, iTradeType, isAreaLogin, currentAreaNo);
            sb.Append(strByBrand);

            string strDirect = string.Empty;
            // Looks up the branch by the first four characters of branchNo. When no branch
            // matches, branch is null and the trade_type checks below do not match.
            var branch = Repository.t_bd_branch_info.FirstOrDefault(t => t.branch_no == stockNo.Substring(0, 4));

            // For the center branch "0000" or an area login, the allowed direct values depend on
            // whether branch in/out goes through the center. Trade type "0" gives 0,2,3 and "3"
            // gives 1,2,3; any other trade type adds no filter. When it does not go through the
            // center, the values are always 0,2,3.
            if (currentBranchNo == "0000" || isAreaLogin)
            {
                if (_poSetSrv.BranchInOutByCenter())
                {
                    if (branch?.trade_type == "0")
                    {
                        strDirect = "0,2,3";
                    }
                    if (branch?.trade_type == "3")
                    {
                        strDirect = "1,2,3";
                    }
                }
                else
                {
                    strDirect = "0,2,3";
                }
            }
            else
            {
                // For other branches, only a non-league branch with trade type "3" is limited to
                // 1,2; every other case leaves strDirect empty.
                if (!isBranchLeague && branch?.trade_type == "3")
                {
                    strDirect = "1,2";
                }
            }

            if (!string.IsNullOrEmpty(strDirect))
            {
                // An empty strDirect appends nothing, so item.direct is then unrestricted.
                sb.Append(" and item.direct in (" + strDirect + ") ");
            }
            return sb.ToString();
        }

    }
}
