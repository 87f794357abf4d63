/*
 * Builds and returns the text of a T-SQL batch that lists item master rows for import into a
 * requisition sheet, each with price, tax, stock, place, licence, supplier and code columns.
 * Options come from the query dictionary, and the requested codes are joined into one quoted list.
 * A place subquery and a tax expression are formatted into the base query, whose "where 1=1" lets
 * each later filter be appended as an "and" clause in a fixed order: code match, class grant,
 * brand grant, direct-flow and trial-item filters. The caller must bind the @p_ parameters that
 * the batch reads.
 */
#region 编译器生成的类 - 禁止修改
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Data.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using System.Net.Http;



#endregion
namespace EVMETOR.ESHOP5.Application.Pur
{
    ///<summary>
    ///要货单应用层 - 基于领域应用层
    ///</summary>
    public partial class PIAppService
    {
        protected override string GetImportString(Dictionary<string, object> dicQueryParams, List<string> lstItemNo, string currentOperId, string currentBranchNo)
        {
            var stockNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
            // This local is only handed to GrantByClass and GrantByBrand; the batch takes its own
            // trade type from @p_tradeType.
            var tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            // A value that is neither "true" nor "false" (case-insensitive) makes bool.Parse
            // throw; a missing key gives false.
            var isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            var branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            var isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;
            var currentAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? SIConverter.TryStr(dicQueryParams["CurrentAreaNo"]) : "";
            // Any non-empty value switches the place columns from blanks to a real place lookup.
            var requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";
            var sqlStr = new StringBuilder();

            var itemNos = new StringBuilder();
            // Produces a comma-separated list of quoted literals; for example ["A1", "B'2"]
            // becomes "'A1', 'B''2' ". The same list feeds every "in (...)" clause below.
            for (int k = 0; k < lstItemNo.Count; k++)
            {
                // A null entry becomes an empty literal, and each single quote is doubled so it
                // stays inside its SQL literal.
                string itemNoStr = (lstItemNo[k] ?? string.Empty).Replace("'", "''");
                if (k == 0)
                {
                    itemNos.Append(string.Format("'{0}'", itemNoStr));
                    continue;
                }
                itemNos.Append(string.Format(", '{0}' ", itemNoStr));
            }

            //去到寻货至
            StringBuilder placInfo = new StringBuilder();
            if (!string.IsNullOrEmpty(requirePlace))
            {
                // For each item, takes the lowest place_no among stock targets of @branch_no whose
                // place status is '0', then joins back to get that place's name. The batch may
                // already have switched @branch_no to another branch before this subquery runs.
                placInfo.Append(@"select item_no,place.place_no,place.place_name from t_bd_item_place as place 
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
                // A single row whose item_no is blank, so in practice the left join matches no
                // item and isnull turns the place columns into empty strings.
                placInfo.Append(@" select item_no='',place_no='',place_name='' 
						");
            }
            //税率
            var tax = "tax = isnull(item.purchase_tax,0.00),";//税率 
            // When tax display is on, the tax column comes from dbo.fn_get_item_tax for the branch
            // and date; otherwise it is the item's purchase tax, or 0. Both versions end with a
            // comma because {0} sits between two select columns.
            if (base.SysSettingSrv.TaxShow())
            {
                tax = "tax = dbo.fn_get_item_tax(item.item_no,@branch_no,@date,'1',item.purchase_tax,item.sale_tax),";
            }

            // @sbranch keeps the first four characters of the requested branch for branch info and
            // branch prices. @branch_no is switched to @gbranch_no when trade type is '1', or to a
            // branch header that is set and is not '0000'. Stock and place lookups then use the
            // switched branch, and #temp_items_grant collects that branch's self-owned items with
            // status '1'. When the temp table is empty, no item restriction applies. Price and
            // sale price use the branch price, or the item price when there is none (0 when the
            // branch trade_type is '8'). Rows whose branch sale_flag is '2' or '3' are dropped.
            sqlStr.AppendFormat(@"declare 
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
                            item_clsno = cls.item_clsno,
							item_brandname = brand.item_brandname,
                            item_brand = brand.item_brand,
							purchase_spec = isnull(item.purchase_spec,0.00),spec = isnull(item.purchase_spec,0.00),
							large_qty=0.00,
							real_qty=0.00,
							package_ratio = isnull(item.package_ratio, 0),
							send_qty=0.00,item_price=item.price,
							not_tax_amt = 0.00,
							po_large_qty=0.00,po_real_qty=0.00,po_price=0.00,po_send_qty=0.00,pf_price=0.00,
							{0}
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
							valid_days=isnull(item.valid_days,'0'), licenceType=isnull(lic.[type_name],''),licence = '',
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
						left join (
							select ib.item_brand,lt.[type_name]
							from t_bd_item_brand as ib 
							inner join t_bd_licence_type as lt on ib.licence_type = lt.type_no
						) as lic on lic.item_brand = item.item_brand 
						left join 
						(
							{1}
						) as tg on tg.item_no = item.item_no 
						left join 
						(
							select stock_qty as stock_qty, avg_cost, item_no 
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
							", tax, placInfo.ToString()); //0:税率 1:去到寻货至表

            #region 根据选择条码导入 或 范围内商品列表导入
            //如果商品导入方式设置为'条码' 
            if (this.ImportChoose)
            {

                // A missing key gives 0; a non-numeric value makes Convert.ToInt32 throw.
                var primaryKey = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0");
                var importChooseFlag = GetImportChooseFlag(primaryKey);

                StringBuilder sInnerSql = new StringBuilder();
                // Starts with a false term so every case can add its matches as "or" clauses. For
                // example, Barcode with ["690"] gives "and ( 1 = 2 or exists(...
                // barcode.item_barcode in ('690')) ) ".
                sInnerSql.Append("and ( 1 = 2 ");
                switch (importChooseFlag)
                {
                    case ImportChooseFlag.None: //内码
                        sInnerSql.AppendFormat(" or item.item_no in ({0}) ", itemNos.ToString());
                        break;
                    case ImportChooseFlag.Suffix://后缀码
                        sInnerSql.AppendFormat(" or item.item_subno in ({0}) ", itemNos.ToString());
                        break;
                    case ImportChooseFlag.YJSFHZML: // 内码,后缀码
                        sInnerSql.AppendFormat(" or item.item_no in ({0}) ", itemNos.ToString());
                        sInnerSql.AppendFormat(" or item.item_subno in ({0}) ", itemNos.ToString());
                        break;
                    case ImportChooseFlag.Barcode://条码
                        // Matches an item when any of its rows in t_bd_item_barcode carries one of
                        // the given codes.
                        sInnerSql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", itemNos.ToString());
                        break;
                    case ImportChooseFlag.YJHZ://原始码
                        sInnerSql.AppendFormat(" or item.item_no in ({0}) ", itemNos.ToString());
                        sInnerSql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", itemNos.ToString());
                        break;
                    case ImportChooseFlag.YJSH://原始后缀码
                        sInnerSql.AppendFormat(" or item.item_subno in ({0}) ", itemNos.ToString()); //后缀码
                        sInnerSql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", itemNos.ToString());
                        break;
                    case ImportChooseFlag.YJHZM://原始后缀码内码
                        sInnerSql.AppendFormat(" or item.item_no in ({0}) ", itemNos.ToString());
                        sInnerSql.AppendFormat(" or item.item_subno in ({0}) ", itemNos.ToString());
                        sInnerSql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", itemNos.ToString());
                        break;
                    // Any flag value not listed here falls back to matching on item_no.
                    default: //内码
                        sInnerSql.AppendFormat(" or item.item_no in ({0}) ", itemNos.ToString());
                        break;
                }
                sInnerSql.Append(" ) ");
                sqlStr.Append(sInnerSql.ToString());
            }
            else
            {
                // Without the import choice, the codes are matched against item_no only.
                sqlStr.AppendFormat("and (item.item_no in ({0}))", itemNos.ToString());
            }
            #endregion

            #region 根据商品类别设置商品范围
            // The returned fragment is appended as is, directly after the code filter, so it
            // becomes part of the same where clause.
            var groupByClass = GrantByClass("item", "item_clsno", dicQueryParams, currentOperId, currentBranchNo, tradeType, isAreaLogin, currentAreaNo);//商品类别
            sqlStr.Append(groupByClass);
            #endregion

            #region 根据品牌设置商品范围
            var groupByBrand = GrantByBrand("item", "item_brand", dicQueryParams, currentOperId, currentBranchNo, tradeType, isAreaLogin, currentAreaNo);//商品品牌
            sqlStr.Append(groupByBrand);
            #endregion

            #region 根据商品所属分店和流向设置商品范围
            string directStr = string.Empty;
            // The branch is looked up by the first four characters of stockNo. If no branch is
            // found, every trade_type comparison below is false.
            var branch = this.Repository.t_bd_branch_info.FirstOrDefault(t => t.branch_no == stockNo.Substring(0, 4));
            // This covers the head office branch "0000" or an area login. Other logins fall to the
            // else branch.
            if (currentBranchNo == "0000" || isAreaLogin == true) //1.门店(总部/区域端)开单(直配) 
            {
                // With this setting on, retail type "0" gets directions 0,2,3 and wholesale type
                // "3" gets 1,2,3. Any other type, or a missing branch, leaves directStr empty and
                // adds no direction filter.
                if (_poSetSrv.BranchInOutByCenter())//(下级)门店出入库由总部负责
                {
                    if (branch?.trade_type == "0")
                    {//零售门店可以看到中心自有 配送  直配	
                        directStr = "0,2,3";
                    }
                    if (branch?.trade_type == "3")
                    {//批发门店可以看到中心自有 配送 直配
                        directStr = "1,2,3";
                    }
                }
                else//(下级)门店出入库由门店负责
                {
                    directStr = "0,2,3";//直营/联营 配送/直配 出库要货
                }
            }
            else
            { //2.门店(区域端)开单(配送)
                // Only non-league requests from a branch of type "3" or "2" are limited; every
                // other case adds no direction filter.
                if (!isBranchLeague && (branch?.trade_type == "3" || branch?.trade_type == "2"))//区域端看要货门店的经营性质
                {//配送门店看商品的供应商(中心/区域端),批发门店看商品主档的所属分店		
                    directStr = "1,2,3";
                }
            }

            // For example, directStr "1,2,3" appends " and item.direct in (1,2,3) ".
            if (!string.IsNullOrEmpty(directStr))
            {
                sqlStr.Append(" and item.direct in (" + directStr + ") ");
            }

            //根据单据设置 参数判断是否有过滤 （进货仓不能要货试吃品）
            var querySet = _sysSrv.GetSystemValByVarId("pi_trial_warehouse", "0", true).Equals("1");

            // The setting pi_trial_warehouse defaults to "0", and the filter is applied only when
            // it reads "1".
            if (querySet)
            {
                if (!string.IsNullOrEmpty(stockNo))
                {
                    // This lookup uses the full stockNo, unlike the four-character lookup above. A
                    // missing branch yields an empty trade type, so no filter is added.
                    var tradeTypes = this.Repository.t_bd_branch_info.FirstOrDefault(a => a.branch_no == stockNo)?.trade_type ?? string.Empty;

                    // For a branch of trade type "6", only items with try_flag '1' remain.
                    if (tradeTypes.Equals("6"))
                    {
                        sqlStr.Append(" and item.try_flag='1' ");
                    }

                }

            }




            #endregion

            // The text ends with the last appended filter and has no ordering clause.
            return sqlStr.ToString();
        }


    }
}
