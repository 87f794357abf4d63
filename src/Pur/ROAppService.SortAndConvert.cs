/*
 * Sorts, copies and queries the detail lines of a goods return sheet held as ROItemDTO rows.
 * SortList orders an in-memory list by a caller-chosen column. The two conversion methods build
 * fresh ROItemDTO objects from source rows, turning purchase_spec into spec, purchase_tax into tax
 * and avg_cost into cost_price. GetItemsEx chains the single-item conversion with attribute name
 * completion and the fresh-item adjustments, and reports a failed attribute lookup through its ref
 * message instead of throwing. GetDetailsSqlString returns a T-SQL batch that reads one RO sheet's
 * lines with item, stock, location and licence data and numbers them by a supplied ordering.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Pur;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Transactions;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 商品退货单
    /// </summary>
    public partial class ROAppService
    {
        ///<summary>
        ///按指定列对商品进行排序
        ///</summary>
        protected override List<ROItemDTO> SortList(List<ROItemDTO> items, Dictionary<string, dynamic> dicQueryParams)
        {
            string colName;
            Func<ROItemDTO, object> SortFunc;
            if (dicQueryParams.ContainsKey("sort"))
            {
                // A sort value that is present but null falls back to item_no. Any other value is
                // turned into text, so a value such as a number becomes its digits and then
                // matches no case below.
                colName = dicQueryParams["sort"] == null ? "item_no" : Convert.ToString(dicQueryParams["sort"]);
                // When sort is given, the order key must also exist, because the indexer is read
                // directly. Its value is read through a dynamic ToObject<string>() call, and a
                // null value becomes an empty string.
                dynamic strOrder = dicQueryParams["order"] == null ? "" : dicQueryParams["order"].ToObject<string>();
                // Only the exact lowercase text asc sorts ascending. Empty, Asc, DESC or any other
                // value sorts descending.
                bool isAsc = strOrder == "asc";
                SortFunc = null;

                // Each selector returns the property as object. The default comparer then compares
                // the runtime values, so text columns sort as strings and price, stock_qty or
                // build_date sort by their own type's comparison.
                switch (colName)
                {
                    case "item_no":
                        SortFunc = e => e.item_no;
                        break;
                    case "item_subno":
                        SortFunc = e => e.item_subno;
                        break;
                    case "item_name":
                        SortFunc = e => e.item_name;
                        break;
                    case "unit_no":
                        SortFunc = e => e.unit_no;
                        break;
                    case "item_size":
                        SortFunc = e => e.item_size;
                        break;
                    case "item_rem":
                        SortFunc = e => e.item_rem;
                        break;
                    case "price":
                        SortFunc = e => e.price;
                        break;
                    case "sale_price":
                        SortFunc = e => e.sale_price;
                        break;
                    case "stock_qty":
                        SortFunc = e => e.stock_qty;
                        break;
                    case "build_date":
                        SortFunc = e => e.build_date;
                        break;
                    // An unknown column name does not fail. It sorts by item_no in the requested
                    // direction.
                    default:
                        SortFunc = e => e.item_no;
                        break;

                }
                // A new list is returned and the caller's list is not reordered. OrderBy and
                // OrderByDescending are stable, so rows with equal keys keep their incoming order.
                if (isAsc)
                {
                    items = items.OrderBy(SortFunc).ToList();
                }
                else
                {
                    items = items.OrderByDescending(SortFunc).ToList();
                }
            }
            else
            {
                // With no sort key at all, the list is ordered by item_no ascending, whatever
                // order holds.
                SortFunc = e => e.item_no;
                items = items.OrderBy(SortFunc).ToList();
            }

            return items;
        }

        /// <summary>
        /// Projects every row into a new ROItemDTO and leaves the source rows unchanged; an empty
        /// list gives an empty list. Unlike Convert2ItemDTO_new, it copies build_date and keeps
        /// item_price exactly as it is, even when null. Fields not listed, such as real_qty, keep
        /// their defaults.
        /// </summary>
        private List<ROItemDTO> Convert2ItemDTO_New(List<ROItemDTO> items)
        {
            var result = items.Select(
                item => new ROItemDTO()
                {
                    item_no = item.item_no,
                    item_name = item.item_name,
                    item_rem = item.item_rem,
                    item_supcust = item.item_supcust,
                    item_subno = item.item_subno,
                    item_size = item.item_size,
                    item_price = item.item_price,
                    spec = item.purchase_spec,
                    tax = item.purchase_tax,
                    item_brandname = item.item_brandname,
                    item_clsname = item.item_clsname,
                    item_brand = item.item_brand,
                    item_clsno = item.item_clsno,
                    unit_no = item.unit_no,
                    valid_days = item.valid_days,
                    pro_code1 = item.pro_code1,
                    pro_code2 = item.pro_code2,
                    pro_code3 = item.pro_code3,
                    pro_code4 = item.pro_code4,
                    pro_code5 = item.pro_code5,
                    pro_code6 = item.pro_code6,
                    pro_code7 = item.pro_code7,
                    pro_code8 = item.pro_code8,
                    pro_code9 = item.pro_code9,
                    stock_type = item.stock_type,
                    price = item.price,
                    cost_price = item.avg_cost,
                    sale_price = item.sale_price,
                    stock_qty = item.stock_qty,
                    place_no = item.place_no,
                    place_name = item.place_name,
                    package_ratio = item.package_ratio,
                    box_conn_qty = item.box_conn_qty,
                    build_date = item.build_date
                }
                ).ToList();

            return result;
        }

        /// <summary>
        /// Builds the output DTO for one source item and hands it back through itemDTO, replacing
        /// whatever object the caller passed in. A failed CompleteProCodeName_new call appends text
        /// of the form previous;获取商品自定义属性失败:error to msg. For example, an empty msg and the error
        /// timeout give ;获取商品自定义属性失败:timeout, and processing then continues with the item as it
        /// stands.
        /// </summary>
        private void GetItemsEx(ref ROItemDTO itemDTO, ref string msg, bool isProCodeOpen, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty, ROItemDTO item)
        {
            if (isProCodeOpen)
            {
                try
                {
                    // Runs on the source item before it is copied, so any change it makes reaches
                    // the pro_code fields of the new DTO.
                    this.CompleteProCodeName_new(item);
                }
                catch (Exception ex)
                {
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }
            }
            itemDTO = Convert2ItemDTO_new(item);
            // For weighed fresh items the quantity comes from decFreshQty. It is set before
            // FreshItem and RefreshItemDTO run, so both see it. Otherwise real_qty keeps the
            // default left by the conversion.
            if (bFreshItem && bFreshWgt)
            {
                itemDTO.real_qty = decFreshQty;
            }

            // FreshItem receives the amount and both flags even when bFreshItem is false, and
            // RefreshItemDTO runs last on the adjusted DTO.
            FreshItem(itemDTO,
                bFreshItem,
                decFreshAmt,
                bFreshWgt);

            RefreshItemDTO(itemDTO);
        }

        /// <summary>
        /// Uses the same field mapping as Convert2ItemDTO_New, except that a null item_price
        /// becomes 0.00 and build_date is not copied.
        /// </summary>
        private ROItemDTO Convert2ItemDTO_new(ROItemDTO item)
        {
            ROItemDTO itemDTO = new ROItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price ?? 0.00m,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                valid_days = item.valid_days,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
                package_ratio = item.package_ratio,
                item_brandname = item.item_brandname,
                item_clsname = item.item_clsname,
                item_brand = item.item_brand,
                item_clsno = item.item_clsno,
                box_conn_qty = item.box_conn_qty
            };
            return itemDTO;
        }

        /// <summary>
        /// 获取指定参数的SQL语句。（根据详情数据获取）
        /// </summary>
        /// <param name="dicParams"></param>
        /// <param name="sheetNo"></param>
        /// <param name="branchNo"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        protected override string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            // The returned text expects the caller to bind @p_sheet_no, @p_pageIndex and
            // @p_pageSize, plus @p_branch_no when branchNo is not blank. Lines whose item is
            // missing from t_bd_item_info are dropped by an inner join. Missing stock, place or
            // licence data become 0 or empty strings instead.
            StringBuilder sbSql = new StringBuilder();
            // sb_tg holds the body of the tg CTE and is spliced into the main query text, so its
            // columns must stay flow_id, item_no, place_no and place_name.
            StringBuilder sb_tg = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(branchNo))
            {
                // Each detail line gets the smallest place_no among the item's stock targets at
                // the sheet's branch, counting only places of @p_branch_no with status '0'. That
                // place's name is then joined back. Lines with no such place get no row here and
                // end up with empty place columns through the later left join.
                sb_tg.Append($@"select flow_id, item_no,place.place_no,place.place_name from t_bd_item_place as place 
							inner join (
								select 
									dt.flow_id, tg.item_no, min(tg.place_no) as place_no   
								from dt 
								inner join t_im_stock_target as tg on tg.branch_no = dt.branch_no and tg.item_no = dt.item_no 
								inner join t_bd_item_place as place on place.branch_no = tg.branch_no and place.place_no = tg.place_no 
								where 1=1 and place.branch_no = @p_branch_no and place.[status] = '0'
								group by tg.item_no,dt.flow_id  
							) as a on a.place_no = place.place_no and place.branch_no = @p_branch_no 
						");
            }
            else
            {
                // Without a branch, every line gets empty place columns and no location lookup is
                // made.
                sb_tg.Append(@"select 
									dt.flow_id, dt.item_no, '' as place_no ,'' as place_name   
							from dt 
						");
            }

            #region 定义SqlServer

            // Only detail lines of the given sheet whose master has trans_no RO are read. Every
            // later CTE joins on flow_id as well as item_no, so an item listed twice keeps
            // separate stock, place and licence rows. orderBy is inserted raw inside row_number()
            // over(...), so it must be a full order by clause over result columns. For page
            // bounds, page 3 of size 20 gives ids 41 to 60, and a page index of 0 or less counts
            // as page 1.
            sbSql.Append($@"declare @sheet_no varchar(20), @pageIndex int, @pageSize int;
					declare @start_id int, @end_id int;
					select @sheet_no = @p_sheet_no, @pageIndex = @p_pageIndex, @pageSize = @p_pageSize  
					select @start_id = ((case when @pageIndex <= 0 then 0 else @pageIndex-1 end) * @pageSize)+1, @end_id = (case when @pageIndex <= 0 then 1 else @pageIndex end) * @pageSize 
					;with dt as
					(
						select 
							mt.branch_no,
							flow_id, dt.sheet_no, item_no, row_id, 
							order_qty, large_qty, real_qty, send_qty, 
							orgi_price, valid_price, sub_amt, tax, sale_price, come_num, dt.memo, 
							produce_date, item_barcode, dt.valid_date, licence
						from t_pm_sheet_detail as dt 
						inner join t_pm_sheet_master as mt on mt.sheet_no = dt.sheet_no 
						where mt.trans_no = 'RO' and mt.sheet_no = @sheet_no 
					),
					item as (
						select dt.flow_id, item.item_no, item.item_subno, item.item_englishname, item.item_name, item.unit_no, item.item_size, 
						cls.item_clsno, brand.item_brand, cls.item_clsname, brand.item_brandname, item.purchase_spec, item.package_ratio, item.price,
						item.product_area, item.combine_sta, item.box_conn_qty, item.stock_type, item.valid_days, item.item_rem, item.item_supcust,
						item.pro_code1,item.pro_code2,item.pro_code3,item.pro_code4,item.pro_code5,item.pro_code6,item.pro_code7,item.pro_code8,item.pro_code9   
						from dt 
						inner join t_bd_item_info as item on dt.item_no = item.item_no 
						left join t_bd_item_cls as cls on cls.item_clsno = item.item_clsno 
						left join t_bd_item_brand as brand on brand.item_brand = item.item_brand 
					),
					lic as (
						select ib.item_brand,lt.[type_name], item.flow_id 
						from item 
						inner join t_bd_item_brand as ib on ib.item_brand = item.item_brand 
						inner join t_bd_licence_type as lt on ib.licence_type = lt.type_no
					),
					tg as (
						{sb_tg}
					),
					st as (
						select dt.flow_id, stock_qty as stock_qty, avg_cost, st.item_no 
						from dt 
						inner join t_im_branch_stock as st on st.branch_no = dt.branch_no and st.item_no = dt.item_no 
					),
					[result] as ( 
						select 		
							item_no = dt.item_no, row_id, dt.flow_id,  
							item_subno,item_rem,item_supcust,sheet_no,
							item_englishname=isnull(item_englishname,''),
							item_name=isnull(item_name,''),
							unit_no=isnull(unit_no,''),
							item_size=isnull(item_size,''),

							item_clsname=isnull(item.item_clsname,''),
							item_brandname=isnull(item.item_brandname,''),

                            item_clsno=isnull(item.item_clsno,''),
							item_brand=isnull(item.item_brand,''),

							purchase_spec=isnull(purchase_spec,1),
							large_qty=isnull(dt.large_qty,0.00),
							real_qty=isnull(dt.real_qty,0.00),
							package_ratio=isnull(package_ratio,0),
							send_qty=isnull(send_qty,0.00),
							tax=isnull(dt.tax,0.00),
							price=isnull(dt.valid_price,0.00),
							valid_price = isnull(dt.valid_price,0.00),
							memo=isnull(memo,''),item_price=isnull(item.price,0.00),
							sub_amt=isnull(sub_amt,0.00),
							sale_price=isnull(sale_price,0.00),cost_price=isnull(st.avg_cost,0.00),
							sale_total=isnull(dt.sale_price,0.00) * isnull(dt.real_qty,0.00),
							tax_amt = ( isnull(dt.sub_amt,0.00) * isnull(dt.tax,0.00) / (1+isnull(dt.tax,0.00)) ),
							place_no = isnull(tg.place_no,''),
							place_name = isnull(tg.place_name,''),
							product_area = isnull(product_area,''),
							stock_qty=isnull(st.stock_qty,0.00),
							combine_sta=isnull(combine_sta,'0'),
							box_conn_qty=isnull(box_conn_qty,'1'),
							licence = isnull(dt.licence,''),
							produce_date=dt.produce_date,valid_date=dt.valid_date,
							item_barcode=isnull(dt.item_barcode,''),stock_type=isnull(item.stock_type,'0'),
							valid_days=isnull(item.valid_days,'0'),licenceType=isnull(lic.[type_name],''),
							pro_code1=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=item.pro_code1),''),
							pro_code2=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=item.pro_code2),''),
							pro_code3=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=item.pro_code3),''),
							pro_code4=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=item.pro_code4),''),
							pro_code5=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=item.pro_code5),''),
							pro_code6=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=item.pro_code6),''),
							pro_code7=isnull(item.pro_code7,''),
							pro_code8=isnull(item.pro_code8,''),
							pro_code9=isnull(item.pro_code9,'') 
						from dt 
						inner join item on item.item_no = dt.item_no and item.flow_id = dt.flow_id 
						left join tg on tg.item_no = dt.item_no and tg.flow_id = dt.flow_id 
						left join st on st.item_no = dt.item_no and st.flow_id = dt.flow_id 
						left join lic on lic.item_brand = item.item_brand and lic.flow_id = item.flow_id 
					),
					sort as (
						select row_number() over( {orderBy} ) as id,rs.flow_id  
						from result as rs 
					) 
					select 
					rs.flow_id,sort.id,sheet_no,rs.item_no, row_id, 
					item_subno,item_englishname,item_name,unit_no,item_size,item_clsname,item_brandname,item_clsno,item_brand,
					spec = purchase_spec,item_rem,item_supcust,
					large_qty,real_qty,package_ratio,send_qty,
					tax,price,memo,sub_amt,sale_price,item_price,
					sale_total,tax_amt,place_no,place_name,
					product_area,stock_qty,cost_price,cost_amt=cost_price*real_qty,
					combine_sta,box_conn_qty,licenceType,
					produce_date,valid_date,item_barcode,stock_type,valid_days,
					not_tax_amt = (valid_price * real_qty / (1 + tax) ),
					po_large_qty=0.00,po_real_qty=0.00,po_price=0.00,po_send_qty=0.00,pf_price=0.00,
					licence,send_amt=send_qty * price,untaxed_income=sub_amt / (1+tax),difference_price=sale_total - sub_amt,
					avg_rate= case when sale_total = 0 then 0 else ((sale_total - sub_amt) / sale_total) end,
					pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6,pro_code7,pro_code8,pro_code9  
					from [result] as rs inner join sort on sort.flow_id = rs.flow_id 
					where 1=1 order by id asc
					");
            // tax_amt is sub_amt*tax/(1+tax), so 113 at a tax of 0.13 gives 13, and
            // untaxed_income, sub_amt/(1+tax), gives 100. difference_price is sale_total minus
            // sub_amt, and avg_rate divides that by sale_total, or is 0 when sale_total is 0. So
            // sale_total 150 and sub_amt 120 give 30 and 0.2. pro_code1 to pro_code6 become names
            // from t_bd_base_code types S1 to S6, while pro_code7 to pro_code9 stay raw codes. The
            // po_ columns are always zero.
            return sbSql.ToString();
            #endregion
        }
    }
}
