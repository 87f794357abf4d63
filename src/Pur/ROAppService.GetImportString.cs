/*
 * Builds the text of a T-SQL batch that lists items for import into a purchase order sheet; the
 * batch is returned, not run. Query options are read from the dictionary, the item codes are
 * quoted into an IN list, and a place subquery and a tax expression are chosen. A fixed select is
 * then extended with "and" filters: the item match set by the import choose flag, the class and
 * brand grant fragments, and an item.direct list picked from the target branch's trade type. The
 * caller must bind @p_branch_no, @p_date, @p_oper_id, @p_tradeType, @p_branchHeader and
 * @p_currentBranchNo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;


namespace EVMETOR.ESHOP5.Application.Pur
{
	///<summary>
	/// 采购订货单的应用层实现
	///</summary>
	public partial class ROAppService
	{
		protected override string GetImportString(Dictionary<string, object> dicQueryParams, List<string> lstItemNo, string currentOperId, string currentBranchNo)
		{
			// This value is used only to find the branch row whose trade type picks the direct
			// filter further down.
			var stockNo = dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"].TryStr() : "";
			var tradeType = dicQueryParams.ContainsKey("TradeType") ? dicQueryParams["TradeType"].TryStr() : "0";
			// bool.Parse accepts only true or false in any letter case and throws FormatException
			// on other text; a missing key gives false.
			var isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(dicQueryParams["IsBranchLeague"].TryStr("false")) : false;
			// With the default "0000" the batch skips the branch header switch unless the trade
			// type is '1'.
			var branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? dicQueryParams["BranchHeader"].TryStr() : "0000";

			var isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(dicQueryParams["IsAreaLogin"].TryStr("false")) : false;
			var curAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? dicQueryParams["CurrentAreaNo"].TryStr() : "";
			// Only whether this value is empty matters; the value itself never enters the SQL.
			var requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";

			var result = new StringBuilder();

			var sb_item_no = new StringBuilder();
			for (int i = 0; i < lstItemNo.Count; i++)
			{
				// Null codes become empty, and single quotes are doubled before wrapping; ["A1",
				// "B'2"] becomes 'A1', 'B''2' with a trailing space.
				var item_no = (lstItemNo[i] ?? "").Replace("'", "''");
				if (i == 0)
				{
					sb_item_no.Append(string.Format("'{0}'", item_no));
				}
				else
				{
					sb_item_no.Append(string.Format(", '{0}' ", item_no));
				}
			}
			var sb_place = new StringBuilder();
			// With a required place, each item gets the smallest place_no among @branch_no stock
			// targets whose place status is '0', joined back for its name.
			if (!string.IsNullOrEmpty(requirePlace))
			{
				sb_place.Append(@"select item_no,place.place_no,place.place_name from t_bd_item_place as place 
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
				// One dummy row with an empty item_no; the left join then matches only an item
				// whose item_no is empty, so the place columns fall back to '' through isnull.
				sb_place.Append(@" select item_no='',place_no='',place_name='' 
						");
			}


			// By default the purchase tax of the item is used, or 0 when it is null.
			var tax = "tax = isnull(item.purchase_tax,0.00),";

			// When the setting is on, tax is computed per item, branch and date by
			// fn_get_item_tax.
			if (SysSettingSrv.TaxShow())
				tax = "tax = dbo.fn_get_item_tax(item.item_no,@branch_no,@date,'1',item.purchase_tax,item.sale_tax),";

			// @sbranch keeps the passed branch, while @branch_no switches to the current branch
			// for trade type '1' or to a non-"0000" header; stock reads use @branch_no, prices and
			// branch info use @sbranch. The grant table is filled only in that switched case, and
			// an empty table lifts the restriction. For a branch of trade type '8' with no branch
			// price, both prices are 0. The cst join gives the first component, by item_no, of a
			// combine_sta '4' item that item's stock. Rows whose branch sale_flag is '2' or '3'
			// are dropped. "where 1=1" lets every later fragment start with "and".
			result.Append(string.Concat(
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

                            item_clsno = cls.item_clsno,
							item_brand = brand.item_brand,

							purchase_spec = isnull(item.purchase_spec,0.00),spec = isnull(item.purchase_spec,0.00),
							large_qty=0.00,
							real_qty=0.00,
							package_ratio = isnull(item.package_ratio, 0),
							send_qty=0.00,item_price=item.price,
							not_tax_amt = 0.00,
							po_large_qty=0.00,po_real_qty=0.00,po_price=0.00,po_send_qty=0.00,pf_price=0.00,
							", tax, @"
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
							", sb_place.ToString(), @"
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
							"));

			if (this.ImportChoose)
			{
				// A missing key gives "0"; Convert.ToInt32 throws on text that is not a whole
				// number.
				var entity = dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0";
				var idQuery = Convert.ToInt32(entity);
				var item = this.GetImportChooseFlag(idQuery);
				// Starting from the false "1 = 2" lets each chosen column test join with "or";
				// ItemSubno gives "and ( 1 = 2 or item.item_subno in ('A1') ) ".
				var sb = new StringBuilder("and ( 1 = 2 ");
				switch (item)
				{
					case ImportChooseFlag.ItemNo:       //统一进货品编码
						sb.AppendFormat(" or item.item_no in ({0}) ", sb_item_no.ToString());
						break;
					case ImportChooseFlag.ItemSubno:    //货号
						sb.AppendFormat(" or item.item_subno in ({0}) ", sb_item_no.ToString());
						break;
					case ImportChooseFlag.ItemNoAndItemSubno:    //货号 & 统一货品编码
						sb.AppendFormat(" or item.item_no in ({0}) ", sb_item_no.ToString());
						sb.AppendFormat(" or item.item_subno in ({0}) ", sb_item_no.ToString());
						break;
					case ImportChooseFlag.ItemNoAndItemBarCode:    //统一货品编码 & 商品条形码
						// Barcodes are matched through t_bd_item_barcode, so an item qualifies if
						// any of its barcodes is in the same list.
						sb.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sb_item_no.ToString());
						break;
					case ImportChooseFlag.ItemNoAndSubNoAndItemBarCode:    //统一货品编码 &  货号  & 商品条形码
						sb.AppendFormat(" or item.item_no in ({0}) ", sb_item_no.ToString());
						sb.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sb_item_no.ToString());
						break;
					case ImportChooseFlag.ItemSubNoAndItemBarCode:    //货号 & 商品条形码
						sb.AppendFormat(" or item.item_subno in ({0}) ", sb_item_no.ToString());
						sb.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sb_item_no.ToString());
						break;
					case ImportChooseFlag.ItemSubNoAndItemNoAndItemBarCode:    //货号 & 商品条形码 & 统一货品编码
						sb.AppendFormat(" or item.item_no in ({0}) ", sb_item_no.ToString());
						sb.AppendFormat(" or item.item_subno in ({0}) ", sb_item_no.ToString());
						sb.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sb_item_no.ToString());
						break;

					// Any other flag value matches on item_no, as when import choose is off.
					default:
						sb.AppendFormat(" or item.item_no in ({0}) ", sb_item_no.ToString());
						break;
				}
				sb.Append(" ) ");

				result.Append(sb.ToString());
			}
			else
				result.AppendFormat("and (item.item_no in ({0}))", sb_item_no.ToString());

			// The class and brand grant fragments are appended as returned, scoped by operator,
			// branch, trade type and area.
			var classSql = GrantByClass("item", "item_clsno", dicQueryParams, currentOperId, currentBranchNo, tradeType, isAreaLogin, curAreaNo);
			result.Append(classSql);

			var brandSql = GrantByBrand("item", "item_brand", dicQueryParams, currentOperId, currentBranchNo, tradeType, isAreaLogin, curAreaNo);
			result.Append(brandSql);

			var directs = string.Empty;
			// stockNo must have at least four characters or Substring throws; with no matching
			// branch, branchInfo is null and none of the trade type tests below match.
			var branchInfo = this.Repository.t_bd_branch_info.Where(t => t.branch_no == stockNo.Substring(0, 4)).FirstOrDefault();

			// Head office or area login: with center purchasing, trade type "0" allows directs
			// 0,2,3 and types "2" and "3" allow 1,2, while other types add no filter; without it,
			// 0,2,3 applies to every branch.
			if (currentBranchNo == "0000" || isAreaLogin)
			{
				if (_poSetSrv.BranchInOutByCenter()) //是否按供应中心的方式进行采购
				{
					if (branchInfo?.trade_type == "0")
					{
						directs = "0,2,3";
					}
					//品牌商   供应商
					if (branchInfo?.trade_type == "3" || branchInfo?.trade_type == "2")
					{
						directs = "1,2";
					}
				}
				else
				{
					directs = "0,2,3";
				}
			}
			else
			{
				//供应商
				if (!isBranchLeague && (branchInfo?.trade_type == "3" || branchInfo?.trade_type == "2"))
				{
					directs = "1,2,3";
				}
			}
			
			// An empty list means no restriction on item.direct.
			if (!string.IsNullOrEmpty(directs))
			{
				result.Append(" and item.direct in (" + directs + ") ");
			}

			var qresult = result.ToString();

			return qresult;
		}
	}
}
