/*
 * Builds, but does not run, a T-SQL batch that lists import rows for the given item values at one
 * branch. Each row joins item master data with its class, brand and branch, an optional storage
 * place, branch stock, combined-item stock and branch price overrides. The item values are quoted
 * and embedded as literals, and the branch, date and operator are left as @p_ parameters that the
 * caller must bind. Which item columns are matched depends on ImportChoose and on the flag derived
 * from primaryKey. Class and brand grant fragments are appended last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UOAppService
    {
        /// <summary>
        /// Returns the SQL text only; dicQueryParams supplies optional settings, each read with its
        /// own default when the key is absent.
        /// </summary>
        protected override string GetImportString(Dictionary<string, object> dicQueryParams, List<string> lstItemNo, string currentOperId, string currentBranchNo)
        {
            string branchNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
            string TradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            // bool.Parse accepts only "true" or "false", ignoring case and surrounding whitespace,
            // so any other stored text throws FormatException here.
            bool IsBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            string BranchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            bool IsAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;
            string AreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? SIConverter.TryStr(dicQueryParams["CurrentAreaNo"]) : "";
            // Convert.ToString turns a null value into an empty string, so only a non-empty
            // requirePlace switches on the storage-place join below.
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";
            StringBuilder sb = new StringBuilder();

            // Collects the item values as a comma-separated list of quoted literals for the IN
            // filters, for example ["A1", "B'2"] gives 'A1', 'B''2' .
            StringBuilder stritemno = new StringBuilder();
            for (int i = 0; i < lstItemNo.Count; i++)
            {
                // Doubling single quotes keeps each value inside its literal; a null entry is
                // formatted as an empty literal ''.
                string item_no = lstItemNo[i] == null ? null : lstItemNo[i].Replace("'", "''");
                if (i == 0)
                {
                    stritemno.Append(String.Format("'{0}'", item_no));
                }
                else
                {
                    stritemno.Append(String.Format(", '{0}' ", item_no));
                }
            }

            StringBuilder itemPlaceSQL = new StringBuilder();
            if (!string.IsNullOrEmpty(requirePlace))
            {
                // For each item that has a stock target at the branch on an active place (status
                // '0'), takes the lowest place_no and returns that place's name for the same
                // branch.
                itemPlaceSQL.Append(@"select item_no,place.place_no,place.place_name from t_bd_item_place as place 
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
                // Placeholder row with an empty item_no, so the left join below matches no item
                // with a non-empty number and the place columns fall back to ''.
                itemPlaceSQL.Append(@"select 
									-1 as flow_id, '' as item_no, '' as place_no ,'' as place_name   
							");
            }

            // By default tax is the item's purchase tax, or 0.00 when it is null; with TaxShow on,
            // it is computed by fn_get_item_tax for the branch and date.
            String tax = "tax = isnull(item.purchase_tax,0.00),";
            if (SysSettingSrv.TaxShow())
            {
                tax = "tax = dbo.fn_get_item_tax(item.item_no,@branch_no,@date,'1',item.purchase_tax,item.sale_tax),";
            }
            // The batch copies the @p_ parameters into locals. @sbranch is varchar(4), so
            // assigning @branch_no keeps only its first four characters, and that shortened value
            // drives the branch-info and branch-price joins. Prices take the branch override when
            // one exists, otherwise the item's own value, and become 0 when the branch trade_type
            // is '8'. The cst subquery numbers the component rows of each combined item
            // (combine_sta '4') by component number and keeps the first one. That component then
            // shows the combined item's own branch stock instead of its own. "where 1=1" lets
            // every later filter start with "and".
            sb.Append(@"declare 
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
								" + tax + @"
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
								" + itemPlaceSQL.ToString() + @"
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

            if (this.ImportChoose)
            {
                // A missing primaryKey becomes 0, and a non-numeric one makes Convert.ToInt32
                // throw; the integer is mapped to a match mode by GetImportChooseFlag.
                ImportChooseFlag importChooseFlag = this.GetImportChooseFlag(Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0"));
                StringBuilder itemOrHql = new StringBuilder();
                // The always-false "1 = 2" seed lets each case append its alternatives as "or"
                // terms inside one parenthesised group.
                itemOrHql.Append("and ( 1 = 2 ");
                switch (importChooseFlag)
                {
                    case ImportChooseFlag.ItemNO:
                        itemOrHql.AppendFormat(" or item.item_no in ({0}) ", stritemno.ToString());
                        break;
                    case ImportChooseFlag.ItemSubNo:
                        itemOrHql.AppendFormat(" or item.item_subno in ({0}) ", stritemno.ToString());
                        break;
                    // Matches an item when either its number or its subno is in the list.
                    case ImportChooseFlag.ItemNoAndItemSubno:
                        itemOrHql.AppendFormat(" or item.item_no in ({0}) ", stritemno.ToString());
                        itemOrHql.AppendFormat(" or item.item_subno in ({0}) ", stritemno.ToString());
                        break;
                    case ImportChooseFlag.ItemBarcode:
                        // Matches an item if any of its barcodes is in the list; exists with top 1
                        // avoids duplicate rows when several barcodes match.
                        itemOrHql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", stritemno.ToString());
                        break;
                    case ImportChooseFlag.ItemNoAndBarcode:
                        itemOrHql.AppendFormat(" or item.item_no in ({0}) ", stritemno.ToString());
                        itemOrHql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", stritemno.ToString());
                        break;
                    // This mode matches on subno and barcode only, not on item_no.
                    case ImportChooseFlag.ItemNoSubnoAndBarcode:
                        itemOrHql.AppendFormat(" or item.item_subno in ({0}) ", stritemno.ToString());
                        itemOrHql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", stritemno.ToString());
                        break;
                    // Widest mode: number, subno or any barcode.
                    case ImportChooseFlag.ItemNoSubnoAndBarcodeBarcode:
                        itemOrHql.AppendFormat(" or item.item_no in ({0}) ", stritemno.ToString());
                        itemOrHql.AppendFormat(" or item.item_subno in ({0}) ", stritemno.ToString());
                        itemOrHql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", stritemno.ToString());
                        break;
                    // Flags not listed above fall back to matching item_no alone.
                    default:
                        itemOrHql.AppendFormat(" or item.item_no in ({0}) ", stritemno.ToString());
                        break;
                }
                itemOrHql.Append(" ) ");
                sb.Append(itemOrHql.ToString());
            }
            else
            {
                // Without ImportChoose the list is always matched against item_no only.
                sb.AppendFormat("and (item.item_no in ({0}))", stritemno.ToString());
            }

            // Permission fragments are built from the operator, branch, trade type and area
            // context. They are appended as returned, class first and then brand, and target the
            // item alias columns item_clsno and item_brand.
            String ClassGrant = this.GrantByClass("item", "item_clsno", dicQueryParams, currentOperId, currentBranchNo, TradeType, IsAreaLogin, AreaNo);
            sb.Append(ClassGrant);

            String BrandGrant = this.GrantByBrand("item", "item_brand", dicQueryParams, currentOperId, currentBranchNo, TradeType, IsAreaLogin, AreaNo);
            sb.Append(BrandGrant);

            // The caller executes this text and must supply @p_branch_no, @p_date, @p_oper_id,
            // @p_tradeType, @p_branchHeader and @p_currentBranchNo.
            return sb.ToString();
        }
    }
}
