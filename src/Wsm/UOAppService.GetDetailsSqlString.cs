/*
 * Builds the detail query for a sales-order sheet and prepares imported item lines before they are
 * shown. The SQL builder counts origin-detail rows to choose its source table, then chains CTEs
 * for detail rows, item data, storage place, branch stock and derived amounts, numbering the rows
 * with an ordering supplied by the caller. The import hooks read a system setting to decide
 * whether to refresh prices. For batch-tracked items they also copy batch data from a
 * barcode-stock list. A price refresh passes a single line through the list-based
 * CompletePriceInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UOAppService
    {

		protected override string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
		{
			var sbSql = new StringBuilder();
			// Counts the sheet's rows in the origin detail table without waiting on locks. A null
			// sheetNo is sent as "", so the parameter value is never null.
			var cnt = Repository.QueryReadUncommitted<int?>("select count(1) as cnt from t_wm_sheet_detail_origin where sheet_no = @sheet_no;",
				new SqlParameter[] { new SqlParameter("@sheet_no", sheetNo ?? "") }).FirstOrDefault();
			var tg = new StringBuilder();
			if (!string.IsNullOrWhiteSpace(branchNo))
			{
				// With a branch, each item on a detail line gets the smallest place_no among its
				// stock-target places that are active (status '0') in that branch, and the place
				// name is joined back by that number. Items with no such place produce no tg row
				// and end up with empty place fields through the later left join.
				tg.Append(@"select flow_id, item_no,place.place_no,place.place_name from t_bd_item_place as place 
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
				// Without a branch, every detail line gets an empty place number and name, so the
				// tg CTE keeps the same columns for the join in result.
				tg.Append(@"select 
								dt.flow_id, dt.item_no, '' as place_no ,'' as place_name   
							from dt 
						");
			}

			// This FROM clause is spliced into the dt CTE, so every later CTE reads detail lines
			// from whichever table is chosen here.
			string tb = "from t_wm_sheet_detail_origin as dt ";
			// Only an exact count of zero switches to t_wm_sheet_detail. Any origin row keeps the
			// origin table, and a null result from FirstOrDefault also keeps it.
			if (cnt == 0)
			{
				tb = "from t_wm_sheet_detail as dt ";
			}

			// Page bounds work like this: page 3 with size 20 gives start_id 41 and end_id 60, and
			// an index of 0 or below is treated as page 1 (1 to size). dt keeps only lines whose
			// master has trans_no 'SO'. result inner-joins item, so a line without an item_info
			// row is dropped, while missing place or stock become '' or 0 through left joins.
			// pro_code1 to pro_code6 are shown as names looked up by type S1 to S6. pro_code7 to
			// pro_code9 are returned as raw values.
			sbSql.Append(@"declare @sheet_no varchar(20), @pageIndex int, @pageSize int;
					declare @start_id int, @end_id int;
					select @sheet_no = @p_sheet_no, @pageIndex = @p_pageIndex, @pageSize = @p_pageSize  
					select @start_id = ((case when @pageIndex <= 0 then 0 else @pageIndex-1 end) * @pageSize)+1, @end_id = (case when @pageIndex <= 0 then 1 else @pageIndex end) * @pageSize 
					;with dt as
					(
						select 
							mt.branch_no, mt.sheet_no,
							flow_id, item_no, orgi_price, valid_price, order_qty, real_qty, large_qty, sub_amt, tax, cost_price, 
							send_qty, sale_price, dt.memo, dt.num1, come_num, memo1, memo2, row_id, item_barcode, produce_date, dt.valid_date
						" + tb + @"
						inner join t_wm_sheet_master as mt on mt.sheet_no = dt.sheet_no 
						where mt.trans_no = 'SO' and mt.sheet_no = @sheet_no 
					),
					item as (
						select dt.flow_id, item.item_no, item.item_subno, item.item_englishname, item.item_name, item.unit_no, item.item_size, 
						item.item_clsno, item.item_brand, cls.item_clsname, brand.item_brandname, item.purchase_spec, item.package_ratio, item.price,
						item.product_area, item.combine_sta, item.box_conn_qty, item.stock_type, item.valid_days, item.item_rem, item.item_supcust,
						item.pro_code1,item.pro_code2,item.pro_code3,item.pro_code4,item.pro_code5,item.pro_code6,item.pro_code7,item.pro_code8,item.pro_code9,
						item.vip_price,item.main_supcust,item.base_price,item.not_sale_days       
						from dt 
						inner join t_bd_item_info as item on dt.item_no = item.item_no 
						left join t_bd_item_cls as cls on cls.item_clsno = item.item_clsno 
						left join t_bd_item_brand as brand on brand.item_brand = item.item_brand 
					),
					tg as (
						" + tg.ToString() + @"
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
							item_name=isnull(item_name,''),not_sale_days=isnull(item.not_sale_days,'0'),
							unit_no=isnull(unit_no,''),
							item_size=isnull(item_size,''),
							item_clsno=isnull(item_clsno,''),
							item_clsname=isnull(item_clsname,''),
							item_brand=isnull(item_brand,''),
							item_brandname=isnull(item_brandname,''),
							main_supcust=isnull(main_supcust,''),
							purchase_spec=isnull(purchase_spec,1),
							large_qty=isnull(dt.large_qty,0.00),
							real_qty=isnull(dt.real_qty,0.00),
							package_ratio=isnull(package_ratio,0),
							send_qty=isnull(send_qty,0.00),
							tax=isnull(dt.tax,0.00),num1=isnull(dt.num1,0.00),
							valid_price=isnull(dt.valid_price,0.00),
							memo=isnull(memo,''),base_price=isnull(item.price,0.00),
							sub_amt=isnull(sub_amt,0.00),price=isnull(item.price,0.00),
							sale_price=isnull(sale_price,0.00),cost_price=isnull(dt.cost_price,0.00),
							sale_total=isnull(dt.sale_price,0.00) * isnull(dt.real_qty,0.00),
							tax_amt = ( isnull(dt.sub_amt,0.00) * isnull(dt.tax,0.00) / (1+isnull(dt.tax,0.00)) ),
							place_no = isnull(tg.place_no,''),vip_price=isnull(item.vip_price,0.00),
							place_name = isnull(tg.place_name,''),orgi_price=isnull(dt.orgi_price,0.00),
							product_area = isnull(product_area,''),item_price=isnull(item.base_price,0.00),
							stock_qty=isnull(st.stock_qty,0.00),
							combine_sta=isnull(combine_sta,'0'),
							box_conn_qty=isnull(box_conn_qty,'1'),
							produce_date=dt.produce_date,valid_date=dt.valid_date,
							item_barcode=isnull(dt.item_barcode,''),stock_type=isnull(item.stock_type,'0'),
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
						from dt 
						inner join item on item.item_no = dt.item_no and item.flow_id = dt.flow_id 
						left join tg on tg.item_no = dt.item_no and tg.flow_id = dt.flow_id 
						left join st on st.item_no = dt.item_no and st.flow_id = dt.flow_id 
					),
					sort as (
						select row_number() over( " + orderBy + @" ) as id,rs.flow_id  
						from result as rs 
					) 
					select 
					rs.flow_id,sort.id,sheet_no,rs.item_no, row_id, item_clsno,item_brand,main_supcust,
					item_subno,item_englishname,item_name,unit_no,item_size,item_clsname,item_brandname,
					spec=purchase_spec,item_rem,item_supcust,purchase_spec=purchase_spec,
					large_qty,real_qty,package_ratio,send_qty,vip_price,item_price,not_sale_days,
					tax,price,memo,sub_amt,sale_price,base_price,rs.num1,total_qty=rs.real_qty + rs.send_qty,
					sale_total,tax_amt,place_no,place_name,sale_amt=(rs.real_qty + rs.send_qty) * rs.sale_price,
					product_area,stock_qty,cost_price,cost_amt=cost_price*real_qty,not_tax_amt=0.00,
					retail_price = (case when sale_price = 0 then 0 else (valid_price / sale_price) end),
					combine_sta,box_conn_qty,valid_price,orgi_price,orgi_amt=(real_qty + send_qty) * orgi_price,
					produce_date,valid_date,item_barcode,stock_type,valid_days,com_price=valid_price * purchase_spec,
					orgi_large_qty=0.00,orgi_real_qty=0.00,presell_qty=0.00,orgi_send_qty=0.00,preStock_Qty=0.00,
					send_amt=send_qty * price,untaxed_income=sub_amt / (1+tax),difference_price=sale_total - sub_amt,
					avg_rate= case when sale_total = 0 then 0 else ((sale_total - sub_amt) / sale_total) end,
					pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6,pro_code7,pro_code8,pro_code9  
					from [result] as rs inner join sort on sort.flow_id = rs.flow_id 
					where 1=1  order by id asc 
					");

			// The derived columns work like this: tax_amt is sub_amt*tax/(1+tax), so 113 at tax
			// 0.13 gives 13, and untaxed_income gives 100. retail_price and avg_rate return 0 when
			// sale_price or sale_total is 0, which avoids division by zero.
			return sbSql.ToString();
		}
        /// <summary>
        /// 获取商品页面之前操作
        /// </summary>
        /// <param name="dicQueryParams">查询条件对象</param>
        /// <param name="detDTO">订单明细返回对象</param>
        /// <param name="currentOperId">当前操作人</param>
        /// <param name="currentBranchNo">当前部门编码</param>
        protected override void GetImportItemBefore(Dictionary<string, object> dicQueryParams, SODetailDTO detDTO, 
													string currentOperId, string currentBranchNo)
        {
            // Prices are refreshed only when the setting SO_import_price equals "1", and its
            // default "0" leaves imported prices as they are. The stock number comes from the
            // branchNo query key, or "" when that key is absent.
            bool isImportPrice = _sysSetSrv.GetSystemValByVarId("SO_import_price", "0", true) == "1";
            string stockNo = Convert.ToString(dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"] : "");
            if (isImportPrice)
            {
                RefreshImportPrice(detDTO, stockNo, dicQueryParams, currentOperId, currentBranchNo);
            }
        }
        protected override void GetImportItemBefore(Dictionary<string, object> dicQueryParams, SODetailDTO detDTO, 
													string currentOperId, string currentBranchNo, List<t_im_barcode_stock> lst)
        {
            // This uses the same setting check as the shorter overload. The refresh runs before
            // batch selection, so batch fields are filled after the price is set.
            bool isImportPrice = _sysSetSrv.GetSystemValByVarId("SO_import_price", "0", true) == "1";
            string stockNo = Convert.ToString(dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"] : "");
            if (isImportPrice)
            {
                RefreshImportPrice(detDTO, stockNo, dicQueryParams, currentOperId, currentBranchNo);
            }

            //销售 - 如果是批次才需要用到以下代码
            if (detDTO.stock_type == "P")
            {
                // For batch items, this keeps only barcode-stock rows for the same item that have
                // positive stock, latest valid_date first. For example, rows expiring in March and
                // June with stock 5 and 0 leave only March. If no rows remain, the line's barcode
                // and dates stay unchanged.
                var arttryLst = lst.Where(t => t.item_no == detDTO.item_no && t.stock_qty > 0).OrderByDescending(t => t.valid_date).ToList();
                if (arttryLst.Count > 0)
                {
                    detDTO.item_barcode = arttryLst[0].item_barcode;
                    detDTO.produce_date = arttryLst[0].produce_date;
                    detDTO.valid_date = arttryLst[0].valid_date;
                }
            }
        }
		/// <summary>
		/// 导入最新售价
		/// </summary>
        protected void RefreshImportPrice(SODetailDTO detDTO, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // The single detail is wrapped in a one-element list so that the list-based
            // CompletePriceInfo, which is shared with multi-line callers, can fill its price
            // fields.
            var detDTOs = new List<SODetailDTO> { detDTO };
            CompletePriceInfo(detDTOs, stockNo, queryParams, curOperId, curBranchNo);
            detDTO = detDTOs[0];
        }
	}
}
