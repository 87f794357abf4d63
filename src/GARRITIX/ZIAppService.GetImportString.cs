/*
 * Builds the text of a T-SQL batch that loads item rows for import into an acceptance sheet, with
 * one row per matched item and default zero quantities and amounts. Query options come from the
 * dictionary, and the item codes are quoted into a list. A place subquery and a tax expression are
 * chosen and placed into one large SELECT. Filters are then appended in order: which item codes to
 * match, class and brand grants, delivery direction and trial goods. The batch reads @p_branch_no,
 * @p_date, @p_oper_id, @p_tradeType, @p_branchHeader and @p_currentBranchNo, so whoever runs the
 * returned text must bind all six.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 验收单
    /// </summary>
    public partial class ZIAppService
    {
        /// <summary>
        /// 商品资料导入--SQL语句
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="lstItemNo"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <returns></returns>
        protected override string GetImportString(Dictionary<string, object> dicQueryParams, List<string> lstItemNo, string currentOperId, string currentBranchNo)
        {
            // A missing key gives an empty stock branch, and later steps treat that as no
            // trial-goods filter. The two flags go through bool.Parse, so any stored text other
            // than true or false (in any case) throws FormatException.
            var stockNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
            var tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            var IsBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            var branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            var isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;
            var areaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? SIConverter.TryStr(dicQueryParams["CurrentAreaNo"]) : "";
            //需求地点编号
            var requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";
            StringBuilder sbSql = new StringBuilder();
            //处理商品参照
            StringBuilder sbItemRef = new StringBuilder();
            // Joins the codes into the body of a SQL IN list. For example ["A01", "O'K"] becomes
            // 'A01', 'O''K'. Doubling each single quote keeps a code inside its literal, and a
            // null entry becomes ''.
            for (int i = 0; i < lstItemNo.Count; i++)
            {
                var t = (lstItemNo[i] ?? string.Empty).Replace("'", "''");
                if (i == 0)
                {
                    sbItemRef.Append(string.Format("'{0}'", t));
                }
                else
                {
                    sbItemRef.Append(string.Format(", '{0}' ", t));
                }
            }
            StringBuilder Sbitemrequireplace = new StringBuilder();
            // With a demand place, each item gets the smallest place_no among its stock targets at
            // @branch_no whose place has status '0'. The outer join then brings back that place's
            // name.
            if (!string.IsNullOrEmpty(requirePlace))
            {
                //需求地点操作
                Sbitemrequireplace.Append(
                    @"select item_no,place.place_no,place.place_name from t_bd_item_place as place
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
                // A one-row placeholder with an empty item_no, so the left join tg finds no match
                // for real items and place_no and place_name fall back to '' through isnull.
                Sbitemrequireplace.Append(" select item_no='',place_no='',place_name=''\r\n" +
                                                        "						");
            }
            // The text ends with a comma because it is dropped into the SELECT list just before
            // the price column. The date-aware database function replaces the plain purchase tax
            // only when TaxShow is on.
            var strTax = "tax = isnull(item.purchase_tax,0.00),";
            if (SysSettingSrv.TaxShow())
            {
                strTax = "tax = dbo.fn_get_item_tax(item.item_no,@branch_no,@date,'1',item.purchase_tax,item.sale_tax),";
            }
            // @sbranch keeps the original branch for the branch join and the branch prices. If the
            // trade type is '1', or the branch header is set and is not '0000', @branch_no
            // switches to the current branch (trade type '1') or to the header. The temp table
            // then gets that branch's self items with status '1'. An empty temp table lets every
            // item through. Stock comes from @branch_no, and the combination join supplies, for
            // the first component of each type-'4' combined item, the combined item's stock. Rows
            // whose branch price sale_flag is '2' or '3' are dropped. The WHERE clause ends open,
            // so every later fragment begins with "and".
            sbSql.AppendFormat(@"declare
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
							", strTax, Sbitemrequireplace.ToString());
            // In choose mode, primaryKey picks which item columns the codes are matched against. A
            // missing key means 0, and text that is not an integer makes Convert.ToInt32 throw.
            if (this.ImportChoose)
            {
                var primaryKey = Convert.ToString(dicQueryParams.ContainsKey("primaryKey") ? dicQueryParams["primaryKey"] : "0");
                ImportChooseFlag flag = GetImportChooseFlag(Convert.ToInt32(primaryKey));
                StringBuilder sbItems = new StringBuilder();
                // The group starts as false (1 = 2), so each case only appends "or" alternatives.
                // A row passes if any of them matches.
                sbItems.Append("and ( 1 = 2 ");
                switch (flag)  //商品编号或商品编号加助记或商品编号加条码或商品编号加助记加条码
                {
                    case ImportChooseFlag.ByItemNo:
                        sbItems.AppendFormat(" or item.item_no in ({0}) ", sbItemRef.ToString());
                        break;
                    case ImportChooseFlag.NoItemNo:
                        sbItems.AppendFormat(" or item.item_subno in ({0}) ", sbItemRef.ToString());
                        break;
                    case ImportChooseFlag.NoBarCode:
                        sbItems.AppendFormat(" or item.item_no in ({0}) ", sbItemRef.ToString());
                        sbItems.AppendFormat(" or item.item_subno in ({0}) ", sbItemRef.ToString());
                        break;
                    case ImportChooseFlag.ByBarCode:
                        // A code matches through the barcode table when any barcode of the item is
                        // in the list.
                        sbItems.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemRef.ToString());
                        break;
                    case ImportChooseFlag.HelpItemAndByBarCode:
                        sbItems.AppendFormat(" or item.item_no in ({0}) ", sbItemRef.ToString());
                        sbItems.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemRef.ToString());
                        break;
                    case ImportChooseFlag.HelpItemNoNoItemNo:
                        sbItems.AppendFormat(" or item.item_subno in ({0}) ", sbItemRef.ToString());
                        sbItems.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemRef.ToString());
                        break;
                    // For example, the codes 'A','B' give: and ( 1 = 2 or item.item_no in ('A',
                    // 'B') or item.item_subno in ('A', 'B') or exists(... barcode in ('A', 'B'))
                    // ).
                    case ImportChooseFlag.All:
                        sbItems.AppendFormat(" or item.item_no in ({0}) ", sbItemRef.ToString());
                        sbItems.AppendFormat(" or item.item_subno in ({0}) ", sbItemRef.ToString());
                        sbItems.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemRef.ToString());
                        break;
                    // Any other flag value falls back to matching item_no only, the same as
                    // ByItemNo.
                    default:
                        sbItems.AppendFormat(" or item.item_no in ({0}) ", sbItemRef.ToString());
                        break;
                }
                sbItems.Append(" ) ");
                sbSql.Append(sbItems.ToString());
            }
            else
            {
                // Without choose mode, only item_no is matched.
                sbSql.AppendFormat("and (item.item_no in ({0}))", sbItemRef.ToString());
            }
            #region ..品类权限
            // The returned text is appended directly after the previous condition, and it uses the
            // "item" alias from the main query.
            var strGrantItemClass = GrantByClass("item", "item_clsno", dicQueryParams, currentOperId, currentBranchNo, tradeType, isAreaLogin, areaNo);
            sbSql.Append(strGrantItemClass);
            #endregion

            #region ..品牌权限
            var strGrantItemBrand = GrantByBrand("item", "item_brand", dicQueryParams, currentOperId, currentBranchNo, tradeType, isAreaLogin, areaNo);
            sbSql.Append(strGrantItemBrand);
            #endregion
            var sbDirect = string.Empty;
            var dboTBranchInfo = Repository.t_bd_branch_info;
            // The branch is looked up by the first four characters of the stock branch number. Its
            // trade_type drives the direction filter below.
            var expBranchInfo = dboTBranchInfo.Where(t => t.branch_no == stockNo.Substring(0, 4)).FirstOrDefault();
            #region 配置方式

            // The head office ("0000") and area logins with centre-routed in/out keep directions
            // 0,2,3 for trade type "0" and 1,2,3 for trade type "3". Other trade types get no
            // direction filter. Without centre routing the list is always 0,2,3.
            if (currentBranchNo == "0000" || isAreaLogin)
            {
                if (_poSetSrv.BranchInOutByCenter())
                {
                    if (expBranchInfo.trade_type == "0")
                    {
                        sbDirect = "0,2,3";
                    }
                    if (expBranchInfo.trade_type == "3")
                    {
                        sbDirect = "1,2,3";
                    }
                }
                else
                {
                    sbDirect = "0,2,3";
                }
            }
            else
            {
                // A non-head branch that is not a league branch gets 1,2,3 for trade types "2" and
                // "3". League branches and other types stay unfiltered.
                if (!IsBranchLeague)
                {
                    if (expBranchInfo.trade_type == "3" || expBranchInfo.trade_type == "2")
                    {
                        sbDirect = "1,2,3";
                    }
                }
            }
            // An empty list means the item's direction is not restricted.
            if (!string.IsNullOrEmpty(sbDirect))
            {
                sbSql.Append(" and item.direct in (" + sbDirect + ") ");
            }

            #endregion

            // The system value pi_trial_warehouse defaults to "0". Only the value "1" turns on the
            // trial-goods rule.
            var trialGoodsControl = _sysSrv.GetSystemValByVarId("pi_trial_warehouse", "0", true).Equals("1");
            if (trialGoodsControl)
            {
                if (!string.IsNullOrEmpty(stockNo))
                {
                    // Unlike the earlier lookup, this one matches the full stock branch number. A
                    // branch that is not found gives an empty trade type, so no filter is added.
                    var branchTradeType = Repository.t_bd_branch_info.FirstOrDefault(m => m.branch_no.Equals(stockNo))?.trade_type ?? string.Empty;
                    if (branchTradeType.Equals("6"))
                    {
                        // A branch with trade type "6" may import only items marked try_flag '1'.
                        sbSql.Append(" and item.try_flag='1' ");
                    }
                }
            }
            // The result is the SQL text with every filter applied. Its @p_ variables are still
            // unbound.
            return sbSql.ToString();
        }
    }
}
