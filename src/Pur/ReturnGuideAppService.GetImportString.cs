/*
 * Builds the text of a T-SQL batch that loads item rows, with stock, price, tax and place columns,
 * for the item codes being imported into a return guide. It reads options from the query
 * dictionary, turns the item codes into a quoted IN list, and picks the place and tax pieces. It
 * then appends the main select and a chain of WHERE conditions: code matching chosen by the import
 * flag, class and brand grant text from inherited helpers, and a direct filter based on the
 * storage branch's trade type. The method only returns text, which refers to @p_branch_no,
 * @p_date, @p_oper_id, @p_tradeType, @p_branchHeader and @p_currentBranchNo, so the caller must
 * bind those when it runs the batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ReturnGuideAppService
    {
        protected override string GetImportString(Dictionary<string, object> dicQueryParams, List<string> lstItemNo, string currentOperId, string currentBranchNo)
        {
            // Each option falls back to a default when its key is absent; the first four
            // characters of stockNo later select the storage branch row, so branchNo is expected
            // to hold at least four characters.
            string stockNo = dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"].TryStr() : "";
            string tradeType = dicQueryParams.ContainsKey("TradeType") ? dicQueryParams["TradeType"].TryStr() : "0";
            bool isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? dicQueryParams["IsBranchLeague"].TryStr("false").Parse<bool>() : false;
            string branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? dicQueryParams["BranchHeader"].TryStr() : "0000";
            bool isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? dicQueryParams["IsAreaLogin"].TryStr("false").Parse<bool>() : false;
            string currentAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? dicQueryParams["CurrentAreaNo"].TryStr() : "";
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";

            StringBuilder sbSql = new StringBuilder();
            StringBuilder sbItem = new StringBuilder();

            // lstItemNo is expected to be non-empty, because this list fills every IN clause
            // below; for example ["A01", "O'K"] becomes 'A01', 'O''K' with the quote doubled.
            for (int i = 0; i < lstItemNo.Count; i++)
            {
                // A null entry becomes an empty literal, and doubling single quotes keeps a code
                // containing a quote inside its literal.
                var item = (lstItemNo[i] ?? string.Empty).Replace("'", "''");
                if (i == 0)
                {
                    sbItem.Append(string.Format("'{0}'", item));
                }
                else
                {
                    sbItem.Append(string.Format(", '{0}' ", item));
                }
            }

            var place_sql = new StringBuilder();
            if (!string.IsNullOrEmpty(requirePlace))
            {
                place_sql.Append(@"select item_no,place.place_no,place.place_name from t_bd_item_place as place 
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
                place_sql.Append(@" select item_no='',place_no='',place_name='' 
						");
            }
            // By default tax is the item's purchase tax or 0.00; when TaxShow returns true, it is
            // computed per item by dbo.fn_get_item_tax from branch, date and both tax rates.
            string tax = @"tax = isnull(item.purchase_tax,0.00),";
            if (SysSettingSrv.TaxShow())
            {
                tax = @"tax = dbo.fn_get_item_tax(item.item_no,@branch_no,@date,'1',item.purchase_tax,item.sale_tax),";
            }
            // @sbranch keeps the branch as passed in, while @branch_no may be switched to the
            // current branch (trade type '1') or to a branch header other than '0000'. Branch info
            // and branch prices use @sbranch; stock, places and the combination stock use the
            // switched @branch_no. When the switch happens, #temp_items_grant holds the current
            // branch's own items with status '1', and the final condition keeps all items if that
            // table is empty, or only the listed items if it has rows. For combinations with
            // combine_sta '4', row_number keeps one split row per combination, so the component
            // with the lowest item_no reports the combination's branch stock instead of its own.
            // Price falls back to 0 for a branch with trade_type '8', otherwise to the item's base
            // price.
            sbSql.Append(@"declare 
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
							" + tax + @"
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
							pro_code9=isnull(item.pro_code9,'')    
						from t_bd_item_info as item 
						inner join t_bd_item_cls as cls on cls.item_clsno = item.item_clsno 
						inner join t_bd_item_brand as brand on brand.item_brand = item.item_brand 
						inner join t_bd_branch_info as branch on branch.branch_no = @sbranch  
						left join 
						(
							" + place_sql.ToString() + @"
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
							");


            // sbWhere is seeded with the always-false 1 = 2, so each case can add its matches with
            // "or" and the group stays false if a case adds nothing. For example, the Both flag
            // gives and ( 1 = 2 or item.item_no in (...) or item.item_subno in (...) ).
            if (this.ImportChoose)
            {
                // A missing primaryKey is read as 0 and passed to GetImportChooseFlag, which maps
                // it to a matching flag.
                var primaryKey = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0");
                ImportChooseFlag choose = GetImportChooseFlag(primaryKey);
                StringBuilder sbWhere = new StringBuilder();
                sbWhere.Append("and ( 1 = 2 ");
                switch (choose)
                {
                    case ImportChooseFlag.ItemNo:
                        sbWhere.AppendFormat(" or item.item_no in ({0}) ", sbItem.ToString());
                        break;
                    case ImportChooseFlag.SubNo:
                        sbWhere.AppendFormat(" or item.item_subno in ({0}) ", sbItem.ToString());
                        break;
                    case ImportChooseFlag.Both:
                        sbWhere.AppendFormat(" or item.item_no in ({0}) ", sbItem.ToString());
                        sbWhere.AppendFormat(" or item.item_subno in ({0}) ", sbItem.ToString());
                        break;
                    // Barcode matching uses exists on t_bd_item_barcode, so an item with several
                    // matching barcodes still yields one row.
                    case ImportChooseFlag.BarcodeNo:
                        sbWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItem.ToString());
                        break;
                    case ImportChooseFlag.ItemNuBa:
                        sbWhere.AppendFormat(" or item.item_no in ({0}) ", sbItem.ToString());
                        sbWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItem.ToString());
                        break;
                    case ImportChooseFlag.SubNuBa:
                        sbWhere.AppendFormat(" or item.item_subno in ({0}) ", sbItem.ToString());
                        sbWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItem.ToString());
                        break;
                    case ImportChooseFlag.All:
                        sbWhere.AppendFormat(" or item.item_no in ({0}) ", sbItem.ToString());
                        sbWhere.AppendFormat(" or item.item_subno in ({0}) ", sbItem.ToString());
                        sbWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItem.ToString());
                        break;
                    // Any other flag matches by item number only, the same as the ItemNo case.
                    default:
                        sbWhere.AppendFormat(" or item.item_no in ({0}) ", sbItem.ToString());
                        break;
                }
                sbWhere.Append(" ) ");
                sbSql.Append(sbWhere.ToString());
            }
            else
            {//直接拼接sql
                // Without the import choice, codes are matched only against item.item_no.
                sbSql.AppendFormat("and (item.item_no in ({0}))", sbItem.ToString());
            }

            // The class and brand grant texts are appended straight after the existing conditions
            // with no added connector, so each helper's result has to be empty or begin with its
            // own "and".
            var grantByClassStr = GrantByClass("item", "item_clsno", dicQueryParams, currentOperId, currentBranchNo, tradeType, isAreaLogin, currentAreaNo);
            sbSql.Append(grantByClassStr);

            var grantByBrandStr = GrantByBrand("item", "item_brand", dicQueryParams, currentOperId, currentBranchNo, tradeType, isAreaLogin, currentAreaNo);
            sbSql.Append(grantByBrandStr);

            string directStr = string.Empty;
            // FirstOrDefault gives the storage branch row, whose trade_type decides which direct
            // values are allowed below.
            var storageBranchInfo = this.Repository.t_bd_branch_info
                .Where(t => t.branch_no == stockNo.Substring(0, 4))
                .FirstOrDefault();
            // The head office ("0000") or an area login with BranchInOutByCenter on allows direct
            // 0,2,3 for a storage branch of trade type "0" and 1,2,3 for type "2" or "3". With
            // that setting off, 0,2,3 applies. For example, a head office login with a storage
            // branch of type "2" appends and item.direct in (1,2,3).
            if (currentBranchNo == "0000" || isAreaLogin)
            {
                if (_poSetSrv.BranchInOutByCenter())
                {
                    if (storageBranchInfo.trade_type == "0")
                    {
                        directStr = "0,2,3";
                    }
                    if (storageBranchInfo.trade_type == "3" || storageBranchInfo.trade_type == "2")
                    {
                        directStr = "1,2,3";
                    }
                }
                else
                {
                    directStr = "0,2,3";
                }
            }
            else
            {
                // For other branches, a filter is added only when the branch is not a league
                // branch and the storage type is "2" or "3". Because && short-circuits,
                // storageBranchInfo is not read when isBranchLeague is true.
                if (!isBranchLeague && (storageBranchInfo.trade_type == "3" || storageBranchInfo.trade_type == "2"))
                {
                    directStr = "1,2,3";
                }
            }

            // An empty directStr, such as a non-head-office branch whose storage type is "0",
            // leaves direct unfiltered.
            if (!string.IsNullOrEmpty(directStr))
            {
                sbSql.Append($" and item.direct in ({directStr}) ");
            }


            return sbSql.ToString();
        }
    }
}
