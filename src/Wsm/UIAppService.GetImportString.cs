/*
 * Builds the text of a T-SQL batch that imports item rows for a list of item keys, using a
 * dictionary of query parameters; the method does not run it. The batch declares local variables
 * from @p_branch_no, @p_date, @p_oper_id, @p_tradeType, @p_branchHeader and @p_currentBranchNo, so
 * whoever runs it must bind those parameters. First a quoted key list is built, then a place
 * subquery and a tax expression chosen by settings are spliced into a fixed select. Then a key
 * filter shaped by ImportChoose and GetImportChooseFlag is added, and the grant clauses from
 * GrantByClass and GrantByBrand are appended last.
 */
#region

using System;
using System.Collections.Generic;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

#endregion

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UIAppService
    {

        /// <summary>
        /// Every piece appended after the fixed select begins with "and", so it extends the "where
        /// 1=1" clause whatever number of pieces follow.
        /// </summary>
        protected override string GetImportString(Dictionary<string, object> dicQueryParams, List<string> lstItemNo,
            string currentOperId, string currentBranchNo)
        {
            var strBranchNo = dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"].TryStr() : "";
            // TradeType defaults to "0" when the key is absent and is passed on to both grant
            // builders below.
            var strTradeType = dicQueryParams.ContainsKey("TradeType") ? dicQueryParams["TradeType"].TryStr() : "0";
            // A missing key gives false; when the key is present, TryStr is given "false" as its
            // fallback before Parse<bool>.
            var isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague")
                ? dicQueryParams["IsBranchLeague"].TryStr("false").Parse<bool>()
                : false;
            var branchHeader = dicQueryParams.ContainsKey("BranchHeader")
                ? dicQueryParams["BranchHeader"].TryStr()
                : "0000";
            var isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin")
                ? dicQueryParams["IsAreaLogin"].TryStr("false").Parse<bool>()
                : false;
            var currentAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo")
                ? dicQueryParams["CurrentAreaNo"].TryStr()
                : "";
            // Convert.ToString turns a null value into an empty string, and an empty requirePlace
            // selects the placeholder subquery further down.
            var requirePlace = dicQueryParams.ContainsKey("requirePlace")
                ? Convert.ToString(dicQueryParams["requirePlace"])
                : "";
            // sb collects the whole batch, while str holds only the comma-separated quoted key
            // list that every IN clause below reuses.
            var sb = new StringBuilder();
            var str = new StringBuilder();

            for (var i = 0; i < lstItemNo.Count; i++)
            {
                // Null keys become empty strings and single quotes are doubled, so a key O'B is
                // written as 'O''B' inside the literal.
                var strItemNo = (lstItemNo[i] ?? string.Empty).Replace("'", "''");
                // For keys A, B, C the list reads 'A', 'B' , 'C' because only the first entry is
                // written without a leading comma.
                if (i == 0)
                {
                    str.Append(string.Format("'{0}'", strItemNo));
                    continue;
                }
                str.Append(string.Format(", '{0}' ", strItemNo));
            }


            var sb_requirePlace = new StringBuilder();
            // 需求库位
            if (!string.IsNullOrEmpty(requirePlace))
            {
                // For each item this picks the lowest place_no among the stock targets of
                // @branch_no whose place has status '0', then joins back to t_bd_item_place to
                // fetch that place's name.
                sb_requirePlace.Append(
                    @"select item_no,place.place_no,place.place_name from t_bd_item_place as place 
							inner join (
								select 
									item_no, min(tg.place_no) as place_no   
								from t_im_stock_target as tg
								inner join t_bd_item_place as place on place.branch_no = tg.branch_no and place.place_no = tg.place_no 
								where tg.branch_no = @branch_no and place.[status] = '0'
								group by item_no 
							) as a on a.place_no = place.place_no and place.branch_no = @branch_no 
						"
                );
            }
            else
            {
                // This one-row select keeps the left join on tg well-formed when no place is
                // required, so place_no and place_name fall back to empty strings.
                sb_requirePlace.Append(
                    @"select 
								-1 as flow_id, '' as item_no, '' as place_no ,'' as place_name   
						"
                );
            }


            // The trailing comma is part of both tax strings because the text is spliced into the
            // middle of the column list.
            string strTax = "tax = isnull(item.purchase_tax,0.00),";

            // When TaxShow is true, tax comes from dbo.fn_get_item_tax, evaluated for the item at
            // @branch_no on @date.
            if (SysSettingSrv.TaxShow())
            {
                strTax = "tax = dbo.fn_get_item_tax(item.item_no,@branch_no,@date,'1',item.purchase_tax,item.sale_tax),";
            }


            // @sbranch copies @branch_no and drives the branch and branch-price joins. Each price
            // column uses the branch price row if one exists; otherwise it is 0 for a branch whose
            // trade_type is '8', or else the item's own price. stock_qty takes cst first and falls
            // back to the branch stock. cst maps the lowest-numbered component of each combined
            // item (combine_sta '4') to that combined item's stock at @branch_no.
            sb.Append(
                    @"declare 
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
							" + strTax + @"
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
							" + sb_requirePlace.ToString() + @"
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
						where 1=1 ");

            // With ImportChoose on, the primaryKey parameter (default "0") selects the columns the
            // keys are matched against; with it off, only item_no is matched.
            if (ImportChoose)
            {
                var strPrimaryKey = dicQueryParams.ContainsKey("primaryKey")
                    ? Convert.ToString(dicQueryParams["primaryKey"])
                    : "0";
                // Convert.ToInt32 throws a FormatException on a non-numeric primaryKey string, so
                // the whole build fails in that case.
                var primaryKey = Convert.ToInt32(strPrimaryKey);
                ImportChooseFlag flag = GetImportChooseFlag(primaryKey);

                // The group opens with "1 = 2" so that each case can add its tests as "or"
                // branches; the group is false unless one of them matches.
                var where = new StringBuilder();
                where.Append("and ( 1 = 2 ");
                // Case _1 matches item_no, _2 matches item_subno, _3 matches both, _4 matches
                // barcodes, _5 matches item_no or barcode, _6 matches item_subno or barcode, and
                // _7 matches all three.
                switch (flag)
                {
                    case ImportChooseFlag._1:
                        where.AppendFormat(" or item.item_no in ({0}) ", str.ToString());
                        break;
                    case ImportChooseFlag._2:
                        where.AppendFormat(" or item.item_subno in ({0}) ", str.ToString());
                        break;
                    case ImportChooseFlag._3:
                        where.AppendFormat(" or item.item_no in ({0}) ", str.ToString());
                        where.AppendFormat(" or item.item_subno in ({0}) ", str.ToString());
                        break;
                    // The barcode test uses exists against t_bd_item_barcode, so an item with
                    // several matching barcodes still yields one row.
                    case ImportChooseFlag._4:
                        where.AppendFormat(@" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ",
                            str.ToString());
                        break;
                    case ImportChooseFlag._5:
                        where.AppendFormat(" or item.item_no in ({0}) ", str.ToString());
                        where.AppendFormat(@" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ",
                            str.ToString());
                        break;
                    case ImportChooseFlag._6:
                        where.AppendFormat(" or item.item_subno in ({0}) ", str.ToString());
                        where.AppendFormat(@" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ",
                            str.ToString());
                        break;
                    case ImportChooseFlag._7:
                        where.AppendFormat(" or item.item_no in ({0}) ", str.ToString());
                        where.AppendFormat(" or item.item_subno in ({0}) ", str.ToString());
                        where.AppendFormat(@" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ",
                            str.ToString());
                        break;
                    // Any flag outside the listed cases falls back to matching item_no only, the
                    // same as case _1.
                    default:
                        where.AppendFormat(" or item.item_no in ({0}) ", str.ToString());
                        break;
                }
                where.Append(" ) ");
                // The closing parenthesis has to be appended before the group is added to sb, or
                // the grant clauses would end up inside the "or" group.
                sb.Append(where.ToString());
            }
            else
            {
                // This branch uses no flag and matches the key list against item_no alone.
                sb.AppendFormat("and (item.item_no in ({0}))", str.ToString());
            }


            // The returned class restriction is appended verbatim and is keyed on the item alias
            // and its item_clsno column, with the trade type and area-login values passed through.
            string strItemGrantClass = GrantByClass("item", "item_clsno", dicQueryParams, currentOperId,
                currentBranchNo, strTradeType, isAreaLogin, currentAreaNo);
            sb.Append(strItemGrantClass);

            // The brand restriction is built the same way on the item_brand column and takes the
            // same operator, branch and area arguments.
            string strItemGrantBrand = GrantByBrand("item", "item_brand", dicQueryParams, currentOperId,
                currentBranchNo, strTradeType, isAreaLogin, currentAreaNo);


            sb.Append(strItemGrantBrand);


            // The string is returned as built, and its @p_ parameters still need values bound by
            // the caller.
            return sb.ToString();
        }
    }
}
