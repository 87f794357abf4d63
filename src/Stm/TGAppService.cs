/*
 * Handles one stock-movement sheet type on top of the shared business service. It maps the sheet
 * DTO onto the shared sheet master table and builds Excel exports of the sheet lines. It fills
 * purchase price, sale price and stock quantity for items through the base price and stock
 * lookups, and totals the grid footer. It also filters which items may be entered: the item-entry,
 * scan, select and import paths all share one empty where-list, and item validity is checked by
 * stock and combine flags instead. Sheet lines carry a db_no sign: "+" rows export as 入库 and every
 * other value as 出库.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using System.Data.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Runtime.CompilerServices;

namespace EVMETOR.ESHOP5.Application.Stm
{
	[BaseAdditional("TGGrid", "TGSheet")]
	public partial class TGAppService : BaseBusinessAppService<TGMasterDTO, TGDetailDTO, TGOrderDTO, TGItemDTO, t_im_sheet_master, t_im_sheet_detail>
	{
		// 转货设置
		private ITGSetting _tgSetSrv;

		// 单号
		private ISheetNoService _sheetNoSrv;

		/// <summary>
		/// 单据商品查询方法上下文是否有附属行 (获取单据明细时无库房地区，需要通过商品获取地区)
		/// </summary>
		public override bool IsItemAdditionalProps { get { return true; } }

		/// <summary>
		/// The base constructor receives the validator; the Validator property below casts it back
		/// to ITGValidator.
		/// </summary>
		public TGAppService()
			: base(new TGValidator())
		{
			// Both helpers are created here rather than injected, so every service instance has
			// its own copies.
			_tgSetSrv = new TGSetting();
			_sheetNoSrv = new SheetNoService();
		}

		/// <summary>
		/// The cast only works while the constructor passes a validator that implements
		/// ITGValidator.
		/// </summary>
		protected virtual ITGValidator Validator { get { return (ITGValidator)SheetValidator; } }




		/// <summary>
		/// Every save resets approve_flag to NotApproved and order_status to Not, so an edited
		/// sheet must be approved again. branch_flag is filled with the same value as branch_no,
		/// and the DTO's sup_no goes into supcust_no. time_stamp is copied from the DTO unchanged.
		/// </summary>
		protected override t_im_sheet_master CreateUpdateMaster(TGMasterDTO dto, string operId, string branchNo)
		{
			t_im_sheet_master obj = new t_im_sheet_master();
			obj.sheet_no = dto.sheet_no;
			obj.branch_no = dto.branch_no;
			obj.memo = dto.memo;
			obj.supcust_no = dto.sup_no;
			obj.order_man = dto.order_man;
			obj.time_stamp = dto.time_stamp;
			obj.branch_flag = dto.branch_no;
			obj.reason_no = dto.reason_no;

			obj.approve_flag = ApproveFlag.NotApproved;
			obj.order_status = OrderStatus.Not;
			obj.db_no = dto.db_no;

			return obj;
		}


		/// <summary>
		/// After a save, the caller's DTO takes the saved master's time_stamp, so a later update
		/// from the same DTO sends the current stamp.
		/// </summary>
		protected override void DealUpdateReturnMasterDTO(TGMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
		{
			mstDTO.modify_name = operName;
			mstDTO.time_stamp = master.time_stamp;
		}




		#region 获取能看到的调出调入库房

		/// <summary>
		/// 获取某个库房能查看或选择的库房编号
		/// </summary>
		/// <param name="isArea">是否按地区</param>
		/// <param name="areaNo">地区编号</param>
		/// <param name="queryParams">查询参数</param>
		/// <returns>库房查询条件列表</returns>
		public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
		{
			// Without a "type" key, or with any value other than "0", the list stays empty and no
			// branch-area condition is added. Only type "0" uses the base conditions.
			List<Expression<Func<t_bd_branch_area, bool>>> result = new List<Expression<Func<t_bd_branch_area, bool>>>();
			string type = queryParams.ContainsKey("type") ? queryParams["type"].ToObject<string>() : "";
			if ("0".Equals(type))
			{
				result.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
			}
			return result;
		}

		#endregion

		/// <summary>
		/// Returns a new empty DTO; nothing is copied from the given master.
		/// </summary>
		protected override TGMasterDTO GetMasterDTO(t_im_sheet_master master)
		{
			return new TGMasterDTO();
		}

		#region 库存调整导出相关

		/// <summary>
		/// 生成导出明细文件名
		/// </summary>
		/// <param name="sheetNo">单据编号</param>
		/// <returns>导出文件名</returns>
		public override string GenerateItemDetailsExportFileName(string sheetNo)
		{
			// The base name gets a fixed prefix, so both export names are told apart from other
			// sheet types.
			string result = base.GenerateItemDetailsExportFileName(sheetNo);
			result = "转货单" + result;
			return result;
		}

		/// <summary>
		/// 生成导出货号文件名
		/// </summary>
		/// <param name="sheetNo">单据编号</param>
		/// <returns>导出文件名</returns>
		public override string GenerateItemNoExportFileName(string sheetNo)
		{
			string result = base.GenerateItemNoExportFileName(sheetNo);
			result = "转货单" + result;
			return result;
		}

		/// <summary>
		/// 导出转货货号。由于这个可能不止一个模块使用，暂时不对外提供接口
		/// </summary>
		/// <param name="sheetNo">单据编号</param>
		/// <param name="clientPath">客户端路径</param>
		/// <param name="error">错误</param>
		/// <returns>是否成功</returns>
		public bool DealExportItemNoData(string sheetNo, ref string clientPath, ref string error)
		{
			//构造数据源
			DataTable newDataTable = new DataTable();
			//获取数据 
			bool success = Convert2ItemNoExportDataTable(sheetNo, newDataTable, ref error);
			// On failure, error is already set by the converter, and clientPath is left untouched.
			if (!success) return false;
			//设置导出的列
			SetExportCols(sheetNo, newDataTable);
			//构造文件路径
			string exportFileName = GenerateItemNoExportFileName(sheetNo);
			// Two paths name the same file: fullPath is the server location, built with a
			// backslash, and clientPath is relative to _exportDirName with a forward slash.
			string exportDir = GenerateExportDir();
			string fullPath = exportDir + "\\" + exportFileName;
			clientPath = _exportDirName + "/" + exportFileName;
			//导出
			ExcelHelper.GenerateExcel(newDataTable, fullPath);
			return true;
		}

		/// <summary>
		/// 设置导出列的列名
		/// </summary>
		/// <param name="sheetNo">单据编号</param>
		/// <param name="dt">存放导出数据的DataTable</param>
		protected void SetExportCols(string sheetNo, DataTable dt)
		{
			//设置导出
			if (dt.Rows.Count > 0)
			{
				// The renames happen only when rows exist. They require item_no and real_qty
				// columns, which the item-number converter always creates through ExportItemNoDTO.
				dt.Columns["item_no"].ColumnName = "货号";
				dt.Columns["real_qty"].ColumnName = "数量";
			}
		}

		/// <summary>
		/// 获取进货明细导出的DataTable(如果最终的dt为空，则给出错误提示）
		/// </summary>
		/// <param name="sheetNo">单据编号</param>
		/// <param name="dt">用于存放数据的DataTable</param>
		/// <param name="error">导出错误信息</param>
		/// <returns>是否成功</returns>
		public virtual bool Convert2ItemNoExportDataTable(string sheetNo, DataTable dt, ref string error)
		{
			//如果单据编号为空
			if (string.IsNullOrEmpty(sheetNo.Trim()))
			{
				// The Trim call runs before the empty check, so a null sheetNo throws instead of
				// reaching this message.
				error = "导出单据编号获取失败！";
				return false;
			}

			var details = GetDetailBySheetNo(sheetNo.Trim());
			if (details.Count == 0)
			{
				error = "没有查询到任何数据！";
				return false;
			}

			// Only item_no and real_qty are projected, so the exported sheet has just those two
			// columns. Merge adds them to the caller's table even if that table was created
			// without a schema.
			dt.Merge(details.Select(d => new ExportItemNoDTO { item_no = d.item_no, real_qty = d.real_qty }).ToDataTable());
			if (dt.Rows.Count == 0)
			{
				error = "没有查询到任何数据！";
				return false;
			}
			return true;
		}

		/// <summary>
		/// 获取进货明细导出的DataTable(如果最终的dt为空，则给出错误提示）
		/// </summary>
		/// <param name="sheetNo">单据编号</param>
		/// <param name="dt">用于存放数据的DataTable</param>
		/// <param name="error">导出错误信息</param>
		/// <returns>是否成功</returns>
		public virtual bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, ref string error)
		{
			//如果单据编号为空
			if (string.IsNullOrEmpty(sheetNo.Trim()))
			{
				error = "导出单据编号获取失败！";
				return false;
			}

			var details = GetDetailBySheetNo(sheetNo.Trim());
			if (details.Count == 0)
			{
				error = "没有查询到任何数据！";
				return false;
			}

			// The whole detail DTO is merged here, unlike the item-number export. Columns are then
			// moved so that item_no is first and the listed fields follow in positions 1 to 8 when
			// present. Columns not listed keep their relative order after them.
			dt.Merge(details.ToDataTable());
			dt.Columns["item_no"].SetOrdinal(0);
			if (dt.Columns.Contains("db_no")) dt.Columns["db_no"].SetOrdinal(1);
			if (dt.Columns.Contains("large_qty")) dt.Columns["large_qty"].SetOrdinal(2);
			if (dt.Columns.Contains("real_qty")) dt.Columns["real_qty"].SetOrdinal(3);
			if (dt.Columns.Contains("valid_price")) dt.Columns["valid_price"].SetOrdinal(4);
			if (dt.Columns.Contains("sub_amt")) dt.Columns["sub_amt"].SetOrdinal(5);
			if (dt.Columns.Contains("sale_price")) dt.Columns["sale_price"].SetOrdinal(6);
			if (dt.Columns.Contains("tax")) dt.Columns["tax"].SetOrdinal(7);
			if (dt.Columns.Contains("memo")) dt.Columns["memo"].SetOrdinal(8);

			// This second empty check covers a merge that added no rows even though details were
			// found.
			if (dt.Rows.Count == 0)
			{
				error = "没有查询到任何数据！";
				return false;
			}

			// The loop reads db_no with no Contains check, so it expects the detail table to have
			// that column. "+" becomes 入库; "-", empty and any other value become 出库.
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				if ((dt.Rows[i]["db_no"]).ToString() == "+")
				{
					dt.Rows[i]["db_no"] = "入库";
				}
				else
				{
					dt.Rows[i]["db_no"] = "出库";
				}
			}
			return true;
		}

		#endregion

		/// <summary>
		/// The two prices come from different branches. The sale price (type "2") is looked up for
		/// the logged-in branch; the price (type "3") is looked up for the branch in
		/// queryParams["branchNo"], or "" when that key is absent. An empty lookup leaves the
		/// existing field unchanged.
		/// </summary>
		public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, dynamic> queryParams)
		{
			var stockNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
			List<PriceDTO> salePriceLst = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");
			// 进货价
			List<PriceDTO> priceLst = getItemPriceBase(new List<string> { obj.item_no }, stockNo, "3");
			if (priceLst.Any())
			{
                obj.price = priceLst.First().price;
            }
			if(salePriceLst.Any())
			{
				obj.sale_price = salePriceLst.First().price;
			}
		}

		/// <summary>
		/// The stock quantity is read for queryParams["branchNo"]. Without that key, an empty
		/// branch number is passed to the lookup.
		/// </summary>
		public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, dynamic> queryParams)
		{
			var stockNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
			// 库存数量
			obj.stock_qty = getBranchStockQty(obj.item_no, stockNo);
		}

		/// <summary>
		/// queryParams must contain "loginBranchNo", since it is read without a ContainsKey check.
		/// Its value is passed to the base as the area number, and the branches are passed in
		/// to-then-from order.
		/// </summary>
		public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, dynamic> queryParams, List<string> itemNos)
		{
			string areaNo = (string)queryParams["loginBranchNo"];
			List<PriceDTO> schemePriceLst = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, areaNo);
			return schemePriceLst;
		}
	
		/// <summary>
		/// Builds a single footer row labelled 合计. For example, rows (db_no "-", sub_amt 10) and
		/// (db_no "+", sub_amt 4) give sub_amt 10, because only "-" rows add to the amount.
		/// Quantities, sale_total, tax_amt and not_tax_amt add up from every row, with null counted
		/// as 0.
		/// </summary>
		public override List<TGDetailDTO> GetFooterDTO(List<TGDetailDTO> details)
		{
			List<TGDetailDTO> footers = new List<TGDetailDTO>();
			if (details != null && details.Count > 0)
			{
				decimal large_qty_total = 0;
				decimal real_qty_total = 0;
				decimal sub_amt_total = 0;
				decimal sale_total_total = 0;
				decimal tax_amt_total = 0;
				decimal not_tax_amt_total = 0;
				decimal sale_price_total = 0;

				foreach (TGDetailDTO detail in details)
				{
					large_qty_total += detail.large_qty ?? 0;
					real_qty_total += detail.real_qty ?? 0;
					if (detail.db_no == "-")
					{
						sub_amt_total += detail.sub_amt ?? 0;
					}
					sale_total_total += detail.sale_total ?? 0;
					tax_amt_total += detail.tax_amt ?? 0;
					sale_price_total += detail.sale_price ?? 0;
					not_tax_amt_total += detail.not_tax_amt ?? 0;
				}
				TGDetailDTO footer = new TGDetailDTO();
				footer.item_no = "合计";
				footer.large_qty = large_qty_total;
				footer.real_qty = real_qty_total;
				footer.sub_amt = sub_amt_total;
				footer.sale_total = sale_total_total;
				footer.tax_amt = tax_amt_total;
				footer.not_tax_amt = not_tax_amt_total;
				footers.Add(footer);
			}

			// A null or empty list still yields one footer, carrying only the label.
			if (footers.Count == 0)
			{
				TGDetailDTO footer = new TGDetailDTO();
				footer.item_no = "合计";
				footers.Add(footer);
			}
			return footers;
		}

		#region OnItemEnter
		/// <summary>
		/// 返回OnItemEnter、Scan、SelectItem拼接单据明细或搜索商品的where条件的Expression
		/// </summary>
		/// <param name="dicQueryParams">单据选择商品的查询条件</param>
		/// <returns>返回OnItemEnter、Scan、SelectItem拼接单据明细或搜索商品的where条件的Expression</returns>
		protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
		{
			// The item-entry, scan, select and import paths all use CreateBaseWhereExpr, so they
			// share the same (empty) where-list.
			return CreateBaseWhereExpr(dicQueryParams);
		}

		protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, dynamic> queryParams, string curOperId, string curBranchNo)
		{
			var loginBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

			// Both lookups use stockNo; the "branchNo" value read above is not passed to them.
			List<PriceDTO> priceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "3");
			List<PriceDTO> salePriceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
			// The sale price is set only inside the branch where a type "3" price exists. In that
			// case it takes the first type "2" entry, so a sale entry is expected whenever a
			// purchase-type entry is found.
			if (priceLst.Any())
			{
				item.price = priceLst.First().price;
				item.sale_price = salePriceLst.First().price;
			}
		}
		#endregion

		#region Scan
		protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
		{
			return CreateBaseWhereExpr(dicQueryParams);
		}
		#endregion

		#region 请选择
		protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
		{
			return CreateBaseWhereExpr(dicQueryParams);
		}
		#endregion

		/// <summary>
		/// 刷新商品价格
		/// </summary>
		/// <param name="items">待刷新的商品</param>
		/// <param name="stockNo">库房编号</param>
		/// <param name="queryParams">传递给库房查询的附加参数</param>
		/// <param name="curOperId">当前操作员</param>
		/// <param name="curBranchNo">当前库房</param>
		public override void CompletePriceInfo(List<TGDetailDTO> items, string stockNo, Dictionary<string, dynamic> queryParams, string curOperId, string curBranchNo)
		{
			// All prices are fetched in two batched lookups rather than one lookup per item.
			List<string> itemlist = items.Select(p => p.item_no).ToList();
			var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
			var priceLst = getItemPriceBase(itemlist, stockNo, "3");
			var salePriceLst = getItemPriceBase(itemlist, stockNo, "2");
			items.ForEach(delegate (TGDetailDTO p)
			{
				var item = p.item_no;
				// Every item must have a type "3" entry, because First throws when none matches. A
				// missing sale price only leaves sale_price unchanged.
				p.price = priceLst.First(s => s.item_no == p.item_no).price;
			    PriceDTO saleObj = salePriceLst.FirstOrDefault((c) => c.item_no == p.item_no);
			    if (saleObj != null)
			    {
			        p.sale_price = saleObj.price;
			    }
			    // Each refreshed line is marked "-", the sign that the footer counts into sub_amt
			    // and that export shows as 出库.
			    p.db_no = "-";
            });
		}
		#region import
		/// <summary>
		/// 根据queryParams里的参数，返回查询goods商品导入时和库房相关的where表达式
		/// </summary>
		/// <param name="dicQueryParams">库房查询参数</param>
		/// <returns></returns>
		protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
		{
			return CreateBaseWhereExpr(dicQueryParams);
		}

		public override bool ImportChoose
		{
			get
			{
				// Returning true turns on the base class's choose behaviour for imports.
				return true;
			}
		}
		#endregion

		#region private Method
		/// <summary>
		/// 返回OnItemEnter、Scan、SelectItem、ImportGoods拼接单据明细或搜索商品的where条件的Expression
		/// </summary>
		/// <param name="dicQueryParams">单据选择商品的查询条件</param>
		/// <returns>返回OnItemEnter、Scan、SelectItem拼接单据明细或搜索商品的where条件的Expression</returns>
		private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, dynamic> dicQueryParams)
		{
			// Returns an empty list, so these paths add no item conditions of their own. Item
			// filtering instead comes from GetValidItems, CheckItemIsValid and GetExtraWhereSQL.
			List<Expression<Func<InnerItemInfo, bool>>> whereExprs = new List<Expression<Func<InnerItemInfo, bool>>>();
			return whereExprs;
		}
		#endregion
			

		#region 商品监控相关

		protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
		{
			// An item is kept when sale_flag is not "2" and it either has item_stock "1" or
			// combine_sta "1". For example, item_stock "0" with combine_sta "1" passes.
			var atos = items.Where(e => e.sale_flag != "2" && ((e.item_stock == "1") || (e.combine_sta == "1"))).ToList();
			return atos;
		}

		protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
		{
			// The checks run in a fixed order (status, then stock or combine flags, then
			// sale_flag), and the first failure sets msg and returns false.
			if (item.status != "1") {
				msg = string.Format("商品【{0}】不允许进行库存调整！", item.item_no);
				return false;
			}
			//允许捆绑商品
			if (item.item_stock != "1" && item.combine_sta != "1")
			{
				msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生库存调整业务！", item.item_no);
				return false;
			}

			if (item.sale_flag == "2")
       		{
       			msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
       			return false;
       		}
			return true;
		}
		#endregion

		#region 商品名称相关

		protected override TGItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
		{
			// Some fields change names in the mapping: purchase_spec becomes spec, purchase_tax
			// becomes tax, and avg_cost becomes cost_price.
			TGItemDTO dto = new TGItemDTO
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
				unit_no = item.unit_no,
				pro_code1 = item.pro_code1,
				pro_code2 = item.pro_code2,
				pro_code3 = item.pro_code3,
				pro_code4 = item.pro_code4,
				pro_code5 = item.pro_code5,
				pro_code6 = item.pro_code6,
				stock_type = item.stock_type,
				price = item.price,
				cost_price = item.avg_cost,
				sale_price = item.sale_price,
				product_area = item.product_area,
				valid_days = item.valid_days,
				stock_qty = item.stock_qty
			};
			return dto;
		}



		/// <summary>
		/// The steps run in a set order: prices and pro-code names are filled on the raw item
		/// before it is converted, and the resulting DTO is then adjusted by FreshItem and
		/// RefreshItemDTO. The itemDTO argument is replaced by the converted object.
		/// </summary>
		private TGItemDTO getItemsEx(string stockNo, Dictionary<string, dynamic> queryParams, string curOperId,
			string curBranchNo, TGItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt,
			DistinctInnerItemInfo item)
		{
			//刷新商品信息(原价、进价、成本价)
			CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
			//刷新商品信息(柜组、各种类型、其他的处理)
			CompleteProCodeName(item);
			//转换成itemDTO
			itemDTO = Convert2ItemDTO(item);
			if (!string.IsNullOrEmpty(discount))
			{
				// The discount is parsed with Convert.ToDecimal, so a non-numeric string throws
				// here. It is written to item.num1 after itemDTO has already been built.
				item.num1 = Convert.ToDecimal(discount);
			}
			FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
			RefreshItemDTO(itemDTO);
			return itemDTO;
		}
		
		#endregion
		
		/// <summary>
		/// 生成排序的表达式
		/// </summary>
		/// <param name="order"> 排序字段</param>
		/// <returns>排序所用的表达式</returns>
		protected override Func<TGDetailDTO, object> CreateDetailDTOOrderBy(string order)
		{
			// The base ordering is the default. The fields below replace it, and any other field
			// name keeps the base result.
			Func<TGDetailDTO, object> orderby = base.CreateDetailDTOOrderBy(order);

			switch (order)
			{
				case "sale_price": orderby = (e => e.sale_price); break;
				case "sale_total": orderby = (e => e.sale_total); break;
				case "produce_date": orderby = (e => e.produce_date); break;
				case "valid_date": orderby = (e => e.valid_date); break;
				case "product_area": orderby = (e => e.product_area); break;
				case "vip_price": orderby = (e => e.vip_price); break;
				case "item_barcode": orderby = (e => e.item_barcode); break;
			}
			return orderby;
		}

		/// <summary>
		/// 搜索商品时附加的SQL约束条件：未淘汰、管理库存且非捆绑商品
		/// </summary>
		/// <param name="dicQueryParams">查询参数</param>
		/// <returns>附加的where条件</returns>
		public override string GetExtraWhereSQL(Dictionary<string, dynamic> dicQueryParams)
		{
			// The leading " and " means the text is appended to an existing WHERE clause that uses
			// the alias ii. The condition is the same whatever parameters are passed.
			string extraWhere = " and ii.sale_flag <> '2' and ii.item_stock = '1' and ii.combine_sta <> '1'";
			return extraWhere;
		}


		/// <summary>
		/// 刷新转货商品的价格、属性信息并转换为商品DTO
		/// </summary>
		/// <param name="stockNo">欲查询商品的所属库房</param>
		/// <param name="queryParams">附加参数</param>
		/// <param name="curOperId">当前操作人</param>
		/// <param name="curBranchNo">当前所属库房</param>
		/// <param name="itemDTO">商品Dto</param>
		/// <param name="discount">折扣比</param>
		/// <param name="bFreshItem">是否固定金额/重量，再次修改(对应bool)</param>
		/// <param name="bFreshWgt">是否固定折让金额/重量（对应decFreshAmt）</param>
		/// <param name="decFreshAmt"></param>
		/// <param name="decFreshQty"></param>
		/// <returns>封装后的DTO对象</returns>
		private TGItemDTO GetItemsEx(string stockNo, Dictionary<string, dynamic> queryParams, string curOperId,
			string curBranchNo, TGItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty)
		{
			//刷新商品数据
			CompletePriceInfo_new(itemDTO, stockNo, queryParams, curOperId, curBranchNo);
			// Unlike getItemsEx, this path works directly on a DTO: prices and pro-code names are
			// filled on it, and then it is copied through Convert2ItemDTO_New.
			CompleteProCodeName_new(itemDTO);
			//转换成itemDTO
			itemDTO = Convert2ItemDTO_New(itemDTO);
			FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
			RefreshItemDTO(itemDTO);
			return itemDTO;
		}

		#region 按商品类型操作库存方法重写

		/// <summary>
		/// 将查询结果转换为STO需要存储的商品实体
		/// </summary>
		/// <param name="items">搜索返回的结果集</param>
		/// <returns>符合调拨条件的商品实体集</returns>
		private List<TGItemDTO> Convert2ItemDTO_New(List<TGItemDTO> items)
		{
			// The query is deferred and is run by ToList below. Each copy sets db_no to "-" and
			// carries box_conn_qty and build_date, but not product_area.
			var goodsItems = from item in items
							 select new TGItemDTO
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
								 unit_no = item.unit_no,
								 pro_code1 = item.pro_code1,
								 pro_code2 = item.pro_code2,
								 pro_code3 = item.pro_code3,
								 pro_code4 = item.pro_code4,
								 pro_code5 = item.pro_code5,
								 pro_code6 = item.pro_code6,
								 stock_type = item.stock_type,
								 valid_days = item.valid_days,
								 price = item.price,
								 cost_price = item.avg_cost,
								 sale_price = item.sale_price,
								 stock_qty = item.stock_qty,
								 box_conn_qty = item.box_conn_qty,
								 db_no = "-",
								 build_date = item.build_date
							 };
			return goodsItems.ToList();
		}

		/// <summary>
		/// 将查询结果转换为STO需要存储的商品实体
		/// </summary>
		/// <param name="item">搜索返回的商品</param>
		/// <returns>符合调拨条件的商品实体</returns>
		private TGItemDTO Convert2ItemDTO_New(TGItemDTO item)
		{
			// Single-item form: it copies product_area and box_conn_qty, does not copy build_date,
			// and also fixes db_no at "-".
			TGItemDTO dto = new TGItemDTO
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
				unit_no = item.unit_no,
				pro_code1 = item.pro_code1,
				pro_code2 = item.pro_code2,
				pro_code3 = item.pro_code3,
				pro_code4 = item.pro_code4,
				pro_code5 = item.pro_code5,
				pro_code6 = item.pro_code6,
				stock_type = item.stock_type,
				price = item.price,
				cost_price = item.avg_cost,
				sale_price = item.sale_price,
				product_area = item.product_area,
				valid_days = item.valid_days,
				stock_qty = item.stock_qty,
				box_conn_qty = item.box_conn_qty,
				db_no = "-",
			};
			return dto;
		}

		/// <summary>
		/// 计算商品的价格信息：进价、售价
		/// </summary>
		/// <param name="item">待计算价格的商品</param>
		/// <param name="queryParams">刷新商品价格所需的条件</param>
		/// <param name="curOperId">当前人员Id</param>
		/// <param name="curBranchNo">当前登录部门</param>
		/// <param name="stockNo">库房编号</param>
		private void CompletePriceInfo_new(TGItemDTO item, string stockNo, Dictionary<string, dynamic> queryParams, string curOperId, string curBranchNo)
		{
			// Both lookups use stockNo; the "branchNo" value is not passed to them.
			var loginBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
			List<PriceDTO> priceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "3");
			List<PriceDTO> salePriceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");

			// As in the DistinctInnerItemInfo overload, sale_price is taken only when a type "3"
			// price exists, and it reads the first type "2" entry.
			if (priceLst.Any())
			{
				item.sale_price = salePriceLst.First().price;
				item.price = priceLst.First().price;
			}
		}

		#endregion
	}
}
