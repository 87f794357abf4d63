/*
 * Builds the T‑SQL batch that loads item rows for importing into a customer sales sheet. It reads
 * options from the query dictionary and quotes the item codes into an IN list. It then assembles a
 * query that joins item, class, brand, branch, stock, branch price and, optionally, storage place
 * data. The query filters on the codes by item number, sub code and/or barcode, as the import
 * choice selects, and class and brand grant clauses are appended last. The caller must bind the
 * @p_branch_no, @p_date, @p_oper_id, @p_tradeType, @p_branchHeader and @p_currentBranchNo
 * parameters before running the text.
 */
using Quartz;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Wsm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL.Wsm;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Transactions;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 客户销售单
    /// </summary>
    public partial class SSAppService


    {
        #region 商品导入，必须重写方法
        protected override string GetImportString(Dictionary<string, object> dicQueryParams, List<string> lstItemNo, string currentOperId, string currentBranchNo)
        {
            string branchNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr((dynamic)dicQueryParams["branchNo"]) : "";
            string tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr((dynamic)dicQueryParams["TradeType"]) : "0";
            // A missing key gives false; a present value goes through bool.Parse, which accepts
            // only "true" or "false" in any letter case and throws FormatException on other text.
            bool isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr((dynamic)dicQueryParams["IsBranchLeague"], "false")) : false;
            string branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr((dynamic)dicQueryParams["BranchHeader"]) : "0000";
            bool isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr((dynamic)dicQueryParams["IsAreaLogin"], "false")) : false;
            string currentAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? SIConverter.TryStr((dynamic)dicQueryParams["CurrentAreaNo"]) : "";
            // Any non-empty text turns on the place lookup below, so even "0" or "false" enables
            // it.
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString((dynamic)dicQueryParams["requirePlace"]) : ""; //是否需要查位置


            var sb = new StringBuilder();
            var sbNoList = new StringBuilder();
            // Builds a comma-separated list of quoted literals, e.g. ["A1", "B'2"] becomes 'A1',
            // 'B''2' with no leading comma.
            for (int i = 0; i < lstItemNo.Count; i++)
            {
                // Doubling single quotes keeps each code inside its SQL literal; a null entry
                // becomes the empty literal ''.
                var str = (lstItemNo[i] ?? string.Empty).Replace("'", "''");
                //拼接字符串
                if (i == 0)
                {
                    sbNoList.Append(string.Format("'{0}'", str));
                }
                else
                {
                    sbNoList.Append(string.Format(", '{0}' ", str));
                }
            }

            var sbPlace = new StringBuilder();
            if (!string.IsNullOrEmpty(requirePlace))
            {
                // For each item, picks the smallest place_no among the branch's stock targets
                // whose place has status '0'. It then joins back to t_bd_item_place to fetch that
                // place's name.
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
                // Gives the derived table tg the same columns as the place query, so the outer SQL
                // stays unchanged; its single row has an empty item_no.
                sbPlace.Append(@"select 
									-1 as flow_id, '' as item_no, '' as place_no ,'' as place_name   
						");
            }

            //税额计算
            string taxFormulaSql = "tax = isnull(item.purchase_tax,0.00),";
            // With tax display on, tax comes from dbo.fn_get_item_tax for the branch and date;
            // otherwise it is the item's purchase_tax, or 0.
            if (SysSettingSrv.TaxShow())
                taxFormulaSql = "tax = dbo.fn_get_item_tax(item.item_no,@branch_no,@date,'1',item.purchase_tax,item.sale_tax),";

            // Assigning @branch_no to varchar(4) @sbranch keeps its first four characters, e.g.
            // '00010001' gives '0001'. Branch info and branch prices use @sbranch, while stock and
            // place use @branch_no. Prices prefer the t_pc_branch_price row; failing that, they
            // are 0 for a branch with trade_type '8', and otherwise the item's own price. In cst,
            // row_number keeps one split row per combined item (combine_sta '4'), the one with the
            // lowest component code. That component's stock_qty is then the combined item's branch
            // stock instead of its own.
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
							" + taxFormulaSql + @"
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

            //区分根据编号及条码搜索
            if (ImportChoose)
            {
                //选中单选项
                ImportChooseFlag importFlag = GetImportChooseFlag(Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString((dynamic)dicQueryParams["primaryKey"]) : "0"));
                //区分根据编号及条码搜索
                StringBuilder sbChooseSql = new StringBuilder();
                // Seeding the group with the false test 1 = 2 lets every case add its conditions
                // with a leading "or".
                sbChooseSql.Append(@"and ( 1 = 2 ");
                // The mode comes from the "primaryKey" entry, converted with Convert.ToInt32; a
                // missing key is read as 0.
                switch (importFlag)
                {
                    case ImportChooseFlag.所有选中项://默认选中
                        // Matches only item codes.
                        sbChooseSql.AppendFormat(" or item.item_no in ({0}) ", sbNoList.ToString());

                        break;

                    case ImportChooseFlag.子编码:
                        // Matches only sub codes.
                        sbChooseSql.AppendFormat(" or item.item_subno in ({0}) ", sbNoList.ToString());
                        break;

                    case ImportChooseFlag.子编码与商品编号:
                        // A code matching either the item number or the sub code selects the item.
                        sbChooseSql.AppendFormat(" or item.item_no in ({0}) ", sbNoList.ToString());
                        sbChooseSql.AppendFormat(" or item.item_subno in ({0}) ", sbNoList.ToString());
                        break;

                    case ImportChooseFlag.物理条码:
                        // The barcode match uses exists, so an item with several matching barcodes
                        // still returns one row.
                        sbChooseSql.AppendFormat(
                            @" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) "
                            , sbNoList.ToString());
                        break;


                    case ImportChooseFlag.商品编码与物理条码:
                        // Matches item numbers or physical barcodes.
                        sbChooseSql.AppendFormat(" or item.item_no in ({0}) ", sbNoList.ToString());
                        sbChooseSql.AppendFormat(
                            @" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) "
                            , sbNoList.ToString());
                        break;

                    case ImportChooseFlag.子编码与物理条码:
                        // Matches sub codes or physical barcodes.
                        sbChooseSql.AppendFormat(" or item.item_subno in ({0}) ", sbNoList.ToString());
                        sbChooseSql.AppendFormat(
                            @" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) "
                            , sbNoList.ToString());
                        break;

                    case ImportChooseFlag.物理条码和商品编码和子编码:
                        // Accepts a code found as an item number, sub code or physical barcode.
                        sbChooseSql.AppendFormat(" or item.item_no in ({0}) ", sbNoList.ToString());
                        sbChooseSql.AppendFormat(" or item.item_subno in ({0}) ", sbNoList.ToString());
                        sbChooseSql.AppendFormat(
                           @" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) "
                           , sbNoList.ToString());
                        break;
                    default:
                        // An unlisted mode falls back to matching item numbers.
                        sbChooseSql.AppendFormat(" or item.item_no in ({0}) ", sbNoList.ToString());
                        break;
                }
                // Closes the group opened with 1 = 2, so the or-conditions stay together under the
                // preceding "where 1=1" and the grant clauses appended later.
                sbChooseSql.Append(@" ) ");
                sb.Append(sbChooseSql.ToString());
            }
            else
            {
                // With import choice off, only item numbers are matched, whatever primaryKey
                // holds.
                sb.AppendFormat("and (item.item_no in ({0}))", sbNoList.ToString());
            }

            //组装授权串
            string classGrant = GrantByClass("item", "item_clsno", dicQueryParams, currentOperId, currentBranchNo, tradeType, isAreaLogin, currentAreaNo);
            // The class grant text is appended as is, after the code filter, and refers to the
            // query's "item" alias and its item_clsno column.
            sb.Append(classGrant);

            // The brand grant text is appended the same way, referring to item.item_brand, with
            // the same operator, branch, trade type and area inputs.
            string brandGrant = GrantByBrand("item", "item_brand", dicQueryParams, currentOperId, currentBranchNo, tradeType, isAreaLogin, currentAreaNo);
            sb.Append(brandGrant);

            // The batch declares its local variables before the select, so it must run as one
            // command with all @p_ parameters bound.
            return sb.ToString();
        }
        #endregion
    }
}
