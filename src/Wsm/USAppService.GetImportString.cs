/*
 * Builds, without running it, the T-SQL batch that loads full item rows for a list of imported
 * item codes. Options are read from the query dictionary, and the codes are turned into a quoted
 * IN list. A place subquery and a tax expression are chosen, then spliced into one SELECT over
 * item info joined to class, brand, branch, place, stock, combination stock and branch price. A
 * filter on the codes follows, and the class and brand grant clauses are appended last. The batch
 * expects parameters named @p_branch_no, @p_date, @p_oper_id, @p_tradeType, @p_branchHeader and
 * @p_currentBranchNo from whoever executes it.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class USAppService
     	{

        #region ImportChoose
        /// <summary>
        /// lstItemNo must hold at least one entry, because every filter branch below writes its
        /// values into an IN (...) list.
        /// </summary>
        protected override string GetImportString(Dictionary<string, object> dicQueryParams, List<string> lstItemNo, string currentOperId, string currentBranchNo)
        {
            string branchNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
            string tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            // bool.Parse accepts only "true" or "false" in any letter case. A present but
            // different value, such as "1", throws instead of falling back to false.
            bool isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            string branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            bool isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;
            string currentAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? SIConverter.TryStr(dicQueryParams["CurrentAreaNo"]) : "";
            // A non-empty requirePlace selects the place-lookup subquery below. Its actual value
            // is not used anywhere else.
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";

            StringBuilder stringBuilder = new StringBuilder();

            StringBuilder sbItemNos = new StringBuilder();
            // The list items are comma-separated and single-quoted. For example, ["A01", "O'K"]
            // becomes "'A01', 'O''K' ", and each later item carries a trailing space that SQL
            // ignores.
            for (int i = 0; i < lstItemNo.Count; i++)
            {
                // Null entries become '' and each single quote is doubled, so the value stays
                // inside its SQL string literal.
                string itemNo = (lstItemNo[i] ?? string.Empty).Replace("'", "''");
                if (i == 0)
                {
                    sbItemNos.Append(string.Format("'{0}'", itemNo));
                }
                else
                {
                    sbItemNos.Append(string.Format(", '{0}' ", itemNo));
                }
            }
            //柜组
            StringBuilder sbPlace = new StringBuilder();
            if (!string.IsNullOrEmpty(requirePlace))
            {
                // The inner query takes, for each item, the smallest place_no among the branch's
                // stock targets whose place has status '0'. The outer join then fetches that
                // place's name, giving at most one place per item.
                sbPlace.Append(@"select item_no,place.place_no,place.place_name from t_bd_item_place as place 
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
                // A single dummy row with an empty item_no is used here. It keeps the later "left
                // join ... as tg" valid, and matched columns resolve to '' through the isnull
                // calls on tg. flow_id is not read by the outer query.
                sbPlace.Append(@"select 
									-1 as flow_id, '' as item_no, '' as place_no ,'' as place_name   
						");
            }

            //未税零售价
            string taxSql = "tax = isnull(item.purchase_tax,0.00),";
            // When the system setting says prices include tax, the tax column comes from
            // dbo.fn_get_item_tax for the branch and date. Otherwise it is the item's
            // purchase_tax, or 0.00.
            if (this.SysSettingSrv.TaxShow())//含税
            {
                taxSql = "tax = dbo.fn_get_item_tax(item.item_no,@branch_no,@date,'1',item.purchase_tax,item.sale_tax),";
            }

            // The batch copies the @p_ parameters into local variables. @sbranch is the same
            // branch used for the branch row and branch prices. Prices use the branch price row
            // when present; otherwise they are 0 for a branch with trade_type '8' and the item's
            // own price for any other branch. stock_qty prefers the combination-stock row, taken
            // from the combination item with combine_sta '4' and matched on its first component by
            // item_no, then falls back to the branch stock or 0. The trailing "where 1=1" lets
            // every later condition begin with "and".
            stringBuilder.Append(@"declare 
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
							" + taxSql + @"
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
							" + sbPlace.ToString() + @"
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

            // 加入导单过滤条件
            //和商品信息中nvarchar类型的字段(如item_name)比较时，record set后面不用跟N
            if (base.ImportChoose)
            {
                // A missing primaryKey becomes 0. A present value that is not an integer string
                // makes Convert.ToInt32 throw.
                int primaryKey = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0");
                // The flag decides which item columns, barcodes or both are matched against the
                // imported codes.
                ImportChooseFlag importChooseFlag = this.GetImportChooseFlag(primaryKey);
                StringBuilder sb = new StringBuilder();
                // The group is opened with a false "1 = 2", so each case can simply add "or"
                // clauses. The closing parenthesis is appended after the switch.
                sb.Append(@"and ( 1 = 2 ");
                #region 过滤逻辑
                // The same quoted code list is reused in every clause. For ItemNoOrItemSubno, the
                // codes 'A01' and 'B02' match an item whose item_no or item_subno is either of
                // them.
                switch (importChooseFlag)
                {
                    case ImportChooseFlag.ItemNo:
                        sb.AppendFormat(" or item.item_no in ({0}) ", sbItemNos.ToString());
                        break;
                    case ImportChooseFlag.ItemSubno:
                        sb.AppendFormat(" or item.item_subno in ({0}) ", sbItemNos.ToString());
                        break;
                    case ImportChooseFlag.ItemNoOrItemSubno:
                        sb.AppendFormat(" or item.item_no in ({0}) ", sbItemNos.ToString());
                        sb.AppendFormat(" or item.item_subno in ({0}) ", sbItemNos.ToString());
                        break;
                    case ImportChooseFlag.Barcode:
                        // Barcode matching checks t_bd_item_barcode through EXISTS, so an item
                        // with several matching barcodes still produces one row from the main
                        // select.
                        sb.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemNos.ToString());
                        break;
                    case ImportChooseFlag.ItemNoOrBarcode:
                        sb.AppendFormat(" or item.item_no in ({0}) ", sbItemNos.ToString());
                        sb.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemNos.ToString());
                        break;
                    case ImportChooseFlag.ItemSubnoOrBarcode:
                        sb.AppendFormat(" or item.item_subno in ({0}) ", sbItemNos.ToString());
                        sb.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemNos.ToString());
                        break;
                    case ImportChooseFlag.ItemNoOrItemSubnoOrBarcode:
                        sb.AppendFormat(" or item.item_no in ({0}) ", sbItemNos.ToString());
                        sb.AppendFormat(" or item.item_subno in ({0}) ", sbItemNos.ToString());
                        sb.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemNos.ToString());
                        break;
                    // Any flag value not listed above falls back to matching on item_no alone, the
                    // same filter used when ImportChoose is off.
                    default:
                        sb.AppendFormat(" or item.item_no in ({0}) ", sbItemNos.ToString());
                        break;
                }
                #endregion
                sb.Append(" ) ");
                stringBuilder.Append(sb.ToString());
            }
            else
                stringBuilder.AppendFormat("and (item.item_no in ({0}))", sbItemNos.ToString());


            //分类授权
            string byClass = GrantByClass("item", "item_clsno", dicQueryParams, currentOperId, currentBranchNo, tradeType, isAreaLogin, currentAreaNo);
            // The class grant text is concatenated directly after the item filter, with no
            // separator or "and" added here.
            stringBuilder.Append(byClass);

            //品牌授权
            string byBrand = GrantByBrand("item", "item_brand", dicQueryParams, currentOperId, currentBranchNo, tradeType, isAreaLogin, currentAreaNo);
            // The brand grant text is likewise concatenated unchanged, so it also ends up inside
            // the same WHERE clause.
            stringBuilder.Append(byBrand);

            // Only SQL text is returned. The caller must bind the @p_ parameters declared at the
            // top of the batch before executing it.
            return stringBuilder.ToString();
        }
        #endregion
    }
}
