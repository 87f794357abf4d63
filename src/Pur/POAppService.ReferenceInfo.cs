/*
 * Purchase-order overrides that fill a ReferenceInfoDTO with prices, the latest approved PI
 * purchase, branch stock, open PO quantity and history prices, and that also prefix export file
 * names, build a totals row and pick the item filter. Each Update method writes its results
 * straight into the passed obj and leaves fields it finds no data for unchanged. Most of them read
 * the branch from the "branchNo" entry of queryParams rather than from the login branch argument.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Transactions;
using System;
using System.Linq.Expressions;
using System.Data.Entity.Core.Objects;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
namespace EVMETOR.ESHOP5.Application.Pur
{
	public partial class POAppService
	{
		//采购订单特有的处理【销售价，参考价，最近价等】
		public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, dynamic> queryParams)
		{
			// A missing "branchNo" or "supplyNo" key yields an empty string instead of throwing;
			// this branch value also scopes the last-price query below.
			string pricing_type = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
			string c_company_no = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
			{
				//获取价格
				List<PriceDTO> prices = GetValidPrice(pricing_type,c_company_no, new List<string>() { obj.item_no });

				//获取销售价格，暂时方案（先采用基础资料的价格字段）
				List<PriceDTO> SalePrice = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");

				// Only the first returned price is used; with no match obj.price keeps whatever it
				// already held.
				if (prices.Any())
				{
					obj.price = prices.First().price;

				}

				//获取售价
				if (SalePrice.Any())
				{
					obj.sale_price = SalePrice.First().price;
				}


				//最近价格(只取PI进货单的价格)
				var last_sql = @"select top 1 b.real_qty,b.valid_price,a.work_date  from t_pm_sheet_master a  with(nolock) 
						left join t_pm_sheet_detail b with(nolock)  on  a.sheet_no=b.sheet_no

						where b.item_no=@item_no and a.approve_flag='1'  and trans_no='PI'  and a.branch_no = @branch_no " +
												  @"
						order by a.work_date desc ";
				// Top 1 ordered by work_date desc returns the newest approved PI line for this
				// item at the branch; null item or branch is sent as an empty string.
				var lastList = Repository.Database.SqlQuery<RefInfoDto>(last_sql,
					new SqlParameter("@item_no", obj.item_no ?? ""),
					new SqlParameter("@branch_no", pricing_type ?? "")).ToList();
				// With no approved PI history the three last_* fields stay untouched.
				if (lastList.Count > 0)
				{
					var item = lastList.FirstOrDefault();
					obj.last_qty = item.real_qty;//最近价数量
					obj.last_valid_price = item.valid_price;//最近价
					obj.last_date = item.work_date;//最近价日期
				}
			}
		}

		public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, dynamic> queryParams)
		{
			string pricing_type = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
			//得到门店库存
			obj.stock_qty = getBranchStockQty(obj.item_no, pricing_type);
		}

		public override void UpdateUncollectedForReferenceInfo(ReferenceInfoDTO obj, string BranchNo,string itemNo, Dictionary<string, dynamic> queryParams)
		{
			//得到在途：还有数量没有到货的PO
			var scheduleDate = DateTime.Now.Date;
			StringBuilder str = new StringBuilder();
			str.Append(" select isnull(sum(isnull(a.real_qty,0)-isnull(a.order_qty,0)),0) from t_pm_sheet_detail a with(nolock) inner join t_pm_sheet_master b with(nolock) on a.sheet_no = b.sheet_no ");
			// Counts only approved PO sheets whose order_status is not '3' and whose valid_date is
			// today or later, for this branch and item.
			str.Append(" where b.approve_flag='1' and b.trans_no='PO' and b.order_status<>'3' and b.branch_no=@branch_no and b.valid_date >=@date and a.item_no=@item_no ");
			SqlParameter[] parameter = new SqlParameter[]
			{
				new SqlParameter("@branch_no", BranchNo),
				new SqlParameter("@item_no", itemNo),
				new SqlParameter("@date", scheduleDate)
			};
			obj.uncollected = Repository.Database.SqlQuery<decimal>(str.ToString(), parameter).FirstOrDefault();
		}
		/// <summary>
		/// Unlike the other methods, the keys here are read by the indexer, so a missing "itemNo",
		/// "branchNo" or "SupcustNo" throws.
		/// </summary>
		public override void UpdateHistoryPriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, dynamic> queryParams)
		{
			//获取历史价格
			string itemNo = queryParams["itemNo"].ToObject<string>();
			string branchNo = queryParams["branchNo"].ToObject<string>();
			string supcustNo = queryParams["SupcustNo"].ToObject<string>();

			//采购订单载入的是 采购进货单的历史价格
			string transNo = "PI";

			//region 采购订单历史价格
			obj.HistoryPrice = GetHistoryPrice(itemNo, transNo, supcustNo, branchNo);
			//endregion
		}

		/// <summary>
		/// The base name is built first and then prefixed, so the prefix always stays in front of
		/// whatever the base produces.
		/// </summary>
		public override string GenerateItemDetailsExportFileName(string sheetNo)
		{
			var fileName = base.GenerateItemDetailsExportFileName(sheetNo);//明细访问需要加这个文件
			fileName = "采购订单" + fileName;
			return fileName;
		}

		public override string GenerateItemNoExportFileName(string sheetNo)
		{
			var fileName = base.GenerateItemNoExportFileName(sheetNo);//按品号需要加这个文件
			fileName = "采购订单" + fileName;
			return fileName;
		}

		/// <summary>
		/// Always returns exactly one row labelled "合计"; a null or empty list gives a row with only
		/// that label and no totals.
		/// </summary>
		public override List<PODetailDTO> GetFooterDTO(List<PODetailDTO> details)
		{
			List<PODetailDTO> footList = new List<PODetailDTO>();
			//汇总
			if (details != null && details.Count > 0)
			{
				decimal sum_large_qty = 0;//大包装数量
				decimal sum_real_qty = 0;//数量
				decimal sum_send_qty = 0;//实数
				decimal sum_sub_amt = 0;//实际金额
				decimal sum_sale_total = 0;//实际售价
				decimal sum_tax_amt = 0;//税额
				decimal sum_stock_qty = 0;//库存
				foreach (var item in details)
				{
					// Null fields count as zero, so real_qty values 2, null and 3 total 5.
					sum_large_qty = sum_large_qty + (item.large_qty == null ? 0 : item.large_qty.Value);
					sum_real_qty = sum_real_qty + (item.real_qty == null ? 0 : item.real_qty.Value);
					sum_send_qty = sum_send_qty + (item.send_qty == null ? 0 : item.send_qty.Value);
					sum_sub_amt = sum_sub_amt + (item.sub_amt == null ? 0 : item.sub_amt.Value);
					sum_sale_total = sum_sale_total + (item.sale_total == null ? 0 : item.sale_total.Value);
					sum_tax_amt = sum_tax_amt + (item.tax_amt == null ? 0 : item.tax_amt.Value);
					sum_stock_qty = sum_stock_qty + (item.stock_qty == null ? 0 : item.stock_qty.Value);
				}
				var itemFoot = new PODetailDTO();
				itemFoot.item_no = "合计";
				itemFoot.large_qty = sum_large_qty;
				itemFoot.real_qty = sum_real_qty;
				itemFoot.send_qty = sum_send_qty;
				itemFoot.sub_amt = sum_sub_amt;
				itemFoot.sale_total = sum_sale_total;
				itemFoot.tax_amt = sum_tax_amt;
				itemFoot.stock_qty = sum_stock_qty;
				footList.Add(itemFoot);
			}

			if (footList.Count == 0)
			{
				//默认合计行
				var itemFoot = new PODetailDTO();
				itemFoot.item_no = "合计";
				footList.Add(itemFoot);
			}
			return footList;
		}

		/// <summary>
		/// Purchase orders add no item filters of their own on item entry and use the base filter
		/// list unchanged.
		/// </summary>
		protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, dynamic> dicQueryParams)
		{
			return CreateBaseWhereExpr(dicQueryParams);
		}
	}
}
