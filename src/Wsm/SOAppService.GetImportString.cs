/*
 * Builds the T-SQL text that loads item rows for importing into an outbound (SO) sheet. It reads
 * options from the query dictionary and turns the item codes into a quoted IN list. It then picks
 * a place subquery and a tax expression and appends one large select over item, class, brand,
 * branch, stock, combined-item stock and branch prices. A where clause follows, matching the codes
 * and adding the class and brand grant filters. The caller must bind @p_branch_no, @p_date,
 * @p_oper_id, @p_tradeType, @p_branchHeader and @p_currentBranchNo, which the text copies into
 * local variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.PublicComponent;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    ///SO 出库开单
    /// </summary>
    public partial class SOAppService
    {
        //导入出库商品加载sql
        protected override string GetImportString(Dictionary<string, object> dicQueryParams, List<string> lstItemNo, string currentOperId, string currentBranchNo)
        {

            // Each option falls back to its default when the key is absent, for example TradeType
            // "0" and BranchHeader "0000".
            string branchNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
            string tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            // bool.Parse accepts only "true" or "false", ignoring case and surrounding white
            // space, and throws FormatException for any other text. The same applies to
            // IsAreaLogin below.
            bool IsBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            string BranchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            bool isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;
            string currentAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? SIConverter.TryStr(dicQueryParams["CurrentAreaNo"]) : "";
            // Any non-empty value turns on the place lookup below; the value itself is not read
            // again.
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";
            

          
            StringBuilder sbResult = new StringBuilder();
            StringBuilder sbItemNo = new StringBuilder();
            // Joins the codes into the body of a SQL IN list. For example, ["A01", "O'K"] becomes
            // 'A01', 'O''K' with a trailing space. An empty list leaves the string empty.
            for (int i = 0; i < lstItemNo.Count; i++)
            {
                // A null entry becomes an empty literal. Doubling single quotes keeps each code
                // inside its own quoted literal.
                string itemNoEach = (lstItemNo[i] ?? "").Replace("'", "''");
                if (i == 0)
                {
                    sbItemNo.Append(string.Format("'{0}'", itemNoEach));
                }
                else
                {
                    sbItemNo.Append(string.Format(", '{0}' ", itemNoEach));
                }
            }
            StringBuilder sb_place_where = new StringBuilder();
			// Chooses the derived table that the main query left-joins as tg. It must expose
			// item_no, place_no and place_name.
			if (!string.IsNullOrEmpty(requirePlace))
			{
				// Picks, per item, the lowest place_no among active places stocked at this branch.
				// The result is joined back by place_no and this branch, so places listed for other
				// branches with the same place_no do not add rows.
				sb_place_where.Append(@"select item_no,place.place_no,place.place_name from t_bd_item_place as place 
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
				// With no place requested, this single constant row keeps tg's columns available
				// to the main select. For items it does not join, place_no and place_name come out
				// as '' through isnull.
				sb_place_where.Append(@"select 
								-1 as flow_id, '' as item_no, '' as place_no ,'' as place_name   
						");

			}


			// The default tax is the item's purchase tax, or 0.00 if that is null. The trailing
			// comma is needed because the text is spliced into the select list just before price.
			var sql_tax = "tax = isnull(item.purchase_tax,0.00),";
			if (SysSettingSrv.TaxShow())
			{
				// When the tax setting is on, the tax comes from the database function for this
				// branch and @date, also given the purchase and sale tax.
				sql_tax = "tax = dbo.fn_get_item_tax(item.item_no,@branch_no,@date,'1',item.purchase_tax,item.sale_tax),";
			}

			// @sbranch is a copy of @branch_no, used for the branch-info and branch-price joins.
			// For price, base_price, valid_price and sale_price, a branch price row wins if
			// present; otherwise they fall back to the item master price, or 0 when the branch
			// trade_type is '8'. stock_qty takes the cst value when present, else branch stock,
			// else 0. In cst, row_number keeps only one split row per combined item (combine_sta
			// '4'), so several components cannot multiply result rows. "where 1=1" lets every
			// later filter begin with "and".
			sbResult.Append(

		   $@"declare 
						@branch_no varchar(8), @sbranch varchar(4), @date varchar(10), @oper_id varchar(4)  
						select @branch_no = @p_branch_no, @date = @p_date, @oper_id = @p_oper_id   
						select @sbranch = @branch_no;						
						
						declare @trade_type char(1),@branch_header varchar(4), @gbranch_no varchar(4) 
						select @trade_type = @p_tradeType, @branch_header = @p_branchHeader, @gbranch_no = @p_currentBranchNo;

						select sheet_no='',
							item_no=item.item_no,row_id=-1.00,flow_id=-1.00,
							item_subno,item_rem,item_supcust,
							item_englishname=isnull(item_englishname,''),
							item_name, unit_no,
							item_size,main_supcust,
							item_clsno = cls.item_clsno, item_clsname = cls.item_clsname,
							item_brand = brand.item_brand, item_brandname = brand.item_brandname,
							purchase_spec = isnull(item.purchase_spec,0.00),spec = isnull(item.purchase_spec,0.00),
							large_qty=0.00,vip_price=isnull(item.vip_price,0.00),
							real_qty=0.00,sale_amt=0.00,num1=1.00,orgi_amt=0.00,
							package_ratio = isnull(item.package_ratio, 0),
							send_qty=0.00,item_price=item.price,com_price=isnull(item.base_price,0.00) * isnull(purchase_spec,0.00),
							not_tax_amt = 0.00,total_qty=0.00,orgi_price=isnull(item.base_price,0.00),
							po_large_qty=0.00,po_real_qty=0.00,po_price=0.00,po_send_qty=0.00,pf_price=0.00,
							{ sql_tax }
							price = isnull( pc.price, case when branch.trade_type = '8' then 0 else item.price end) ,
							base_price = isnull( pc.base_price, case when branch.trade_type = '8' then 0 else item.base_price end) ,
							valid_price = isnull( pc.base_price, case when branch.trade_type = '8' then 0 else item.base_price end) ,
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
							{ sb_place_where.ToString() }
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
							select pc.item_no, pc.price, pc.base_price, pc.sale_price, pc.sale_flag  
							from t_pc_branch_price as pc 
							where pc.branch_no = @sbranch 
						) as pc on pc.item_no = item.item_no 
						where 1=1 
						");

            // In choose mode, the flag looked up for the relation key decides which code columns
            // the imported codes are compared against.
            if (ImportChoose)
            {
                // A missing primaryKey becomes 0. Convert.ToInt32 throws FormatException if the
                // value is not numeric text.
                var relationPrimaryKey = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0");
                var flag = this.GetImportChooseFlag(relationPrimaryKey);
                StringBuilder sbWhere = new StringBuilder();
                sbWhere.Append("and ( 1 = 2 ");
                switch (flag)
                {
                    case ImportChooseFlag.ItemNo:
                        sbWhere.AppendFormat(" or item.item_no in ({0}) ", sbItemNo.ToString());
                        break;
                    case ImportChooseFlag.ItemSubNo:
                        sbWhere.AppendFormat(" or item.item_subno in ({0}) ", sbItemNo.ToString());
                        break;
                    // The flags combine bitwise, so each combination has its own case. For
                    // ItemNo|ItemSubNo and the list 'A01', this yields and ( 1 = 2 or item.item_no
                    // in ('A01') or item.item_subno in ('A01') ).
                    case ImportChooseFlag.ItemNo | ImportChooseFlag.ItemSubNo:
                        sbWhere.AppendFormat(" or item.item_no in ({0}) ", sbItemNo.ToString());
                        sbWhere.AppendFormat(" or item.item_subno in ({0}) ", sbItemNo.ToString());
                        break;
                    case ImportChooseFlag.ItemBarcode:
                        // A barcode is matched through exists rather than a join, so an item with
                        // several matching barcodes still yields a single row.
                        sbWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemNo.ToString());
                        break;
                    case ImportChooseFlag.ItemBarcode | ImportChooseFlag.ItemNo:
                        sbWhere.AppendFormat(" or item.item_no in ({0}) ", sbItemNo.ToString());
                        sbWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemNo.ToString());
                        break;
                    case ImportChooseFlag.ItemBarcode | ImportChooseFlag.ItemSubNo:
                        sbWhere.AppendFormat(" or item.item_subno in ({0}) ", sbItemNo.ToString());
                        sbWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemNo.ToString());
                        break;
                    case ImportChooseFlag.ItemBarcode | ImportChooseFlag.ItemNo | ImportChooseFlag.ItemSubNo:
                        sbWhere.AppendFormat(" or item.item_no in ({0}) ", sbItemNo.ToString());
                        sbWhere.AppendFormat(" or item.item_subno in ({0}) ", sbItemNo.ToString());
                        sbWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemNo.ToString());
                        break;
                    // Any flag value not listed above, including no bits set, falls back to
                    // matching by item_no only.
                    default:
                        sbWhere.AppendFormat(" or item.item_no in ({0}) ", sbItemNo.ToString());
                        break;
                }
                sbWhere.Append(" ) ");
                sbResult.Append(sbWhere.ToString());

            }
            else
            {
                // Outside choose mode, the codes are compared with item_no only.
                sbResult.AppendFormat("and (item.item_no in ({0}))", sbItemNo.ToString());
            }

            // Appends the class-grant filter text for alias "item" and column item_clsno. It is
            // built from the operator, branch, trade type and area login values read above.
            string clsString = GrantByClass("item", "item_clsno" , dicQueryParams , currentOperId, currentBranchNo , tradeType, isAreaLogin, currentAreaNo);
            sbResult.Append(clsString);

            // The brand-grant filter follows the same pattern on item_brand. Both filters are
            // appended after the code match, so they further narrow its rows.
            string brandString = GrantByBrand("item", "item_brand", dicQueryParams, currentOperId, currentBranchNo, tradeType, isAreaLogin, currentAreaNo);
            sbResult.Append(brandString);
            return sbResult.ToString();

        }
        
    }

}
