/*
 * Overrides two operations of the service. QuerySheetNoList appends filters for sheet type,
 * approval and, optionally, status to the caller's filter list. It then runs one paged query
 * sorted by sheet_no and hands the results to one of three converters.
 * Convert2ItemDetailExportDataTable lets the base method fill an export table first. It then makes
 * sure four item columns exist and fills them from item records matched by item_no.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService
    {
        /// <summary>获取单据编号列表</summary>
        /// <param name="sheetType"></param>
        /// <param name="tradeType"></param>
        /// <param name="queryExp"></param>
        /// <returns></returns>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType, List<Expression<Func<t_pm_sheet_master, bool>>> queryExp, int? pageIndex, int? pageSize, out int total, bool loadAllStatus = false)
        {
            IQueryable<t_pm_sheet_master> queryMasters;
            // A null list is replaced so filters can be appended; a non-null list is changed in
            // place, so the caller's list keeps the added filters.
            if (queryExp == null) queryExp = new List<Expression<Func<t_pm_sheet_master, bool>>>();
            queryExp.Add(m => m.trans_no == sheetType);

            // Only sheets with approve_flag "1" are returned, whatever loadAllStatus is.
            queryExp.Add(m => m.approve_flag == "1");
            if (!loadAllStatus)
            {
                queryExp.Add(m => m.order_status == "0" || m.order_status == "1");
            }
            // Results are ordered by sheet_no, and Repository.Query also sets total for the
            // paging.
            queryMasters = Repository.Query(queryExp, m => m.sheet_no, false, pageIndex, pageSize, out total);
            if (!loadAllStatus)
            {
                // With the status filter on, type "YX" goes to Convert2SheetNoDTONoLimitDate and
                // every other type goes to Convert2SheetNoDTO.
                if (sheetType== "YX")
                {
                    return Convert2SheetNoDTONoLimitDate(queryMasters);
                }
                else {
                    return Convert2SheetNoDTO(queryMasters);
                }
            }
            else
            {
                // When all statuses are loaded, the converter is given the condition "all".
                return Convert2SheetNoDTOByWhere(queryMasters, "all");
            }
        }

		/// <summary>
		/// 绑定物资的名称等数据
		/// </summary>
		/// <param name="sheetNo"></param>
		/// <param name="dt"></param>
		/// <param name="error"></param>
		/// <returns></returns>
		public override bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, ref string error)
		{
			// Extra columns are added only after the base export succeeds; on failure, false is
			// returned and the error from the base is left as it is.
			if (base.Convert2ItemDetailExportDataTable(sheetNo, dt, ref error))
			{
				//添加额外需要的列
				if (dt != null && dt.Columns.Contains("item_no"))
				{
					DataColumn itemName = new DataColumn("item_name");
					// An existing column is reused instead of added again, which avoids a
					// duplicate-name error, and the variable then points at the table's own
					// column.
					if (!dt.Columns.Contains("item_name"))
					{
						dt.Columns.Add(itemName);
					}
					else
					{
						itemName = dt.Columns["item_name"];
					}
					DataColumn unitNo = new DataColumn("unit_no");
					if (!dt.Columns.Contains("unit_no"))
					{
						dt.Columns.Add(unitNo);
					}
					else
					{
						unitNo = dt.Columns["unit_no"];
					}
					DataColumn itemSize = new DataColumn("item_size");
					if (!dt.Columns.Contains("item_size"))
					{
						dt.Columns.Add(itemSize);
					}
					else
					{
						itemSize = dt.Columns["item_size"];
					}
					DataColumn itemSupcust = new DataColumn("item_supcust");
					if (!dt.Columns.Contains("item_supcust"))
					{
						dt.Columns.Add(itemSupcust);
					}
					else
					{
						itemSupcust = dt.Columns["item_supcust"];
					}
					//设置位置
					for (int i = 0; i < dt.Columns.Count; i++)
					{
						// item_name is moved to just after item_no, so item_no at index 2 puts
						// item_name at index 3.
						if (dt.Columns[i].ColumnName == "item_no") itemName.SetOrdinal(i + 1); //物资明细里物资编码放到名称前面
						if (dt.Columns[i].ColumnName == "item_no") itemName.SetOrdinal(i + 1); //物资明细里物资编码放到名称前面
					}

					//查询物资名称
					var itemFilter = new
					{
						itemNos = new List<string>()
					};
					// Distinct, non-blank item numbers are collected so that one query can fetch
					// every matching item.
					foreach (DataRow row in dt.Rows)
					{
						if (row["item_no"] != null && !string.IsNullOrWhiteSpace(row["item_no"].ToString()) && !itemFilter.itemNos.Contains(row["item_no"].ToString()))
							itemFilter.itemNos.Add(row["item_no"].ToString());
					}
					var itemList = Repository.t_bd_item_info.Where(p => itemFilter.itemNos.Contains(p.item_no)).Select(p => new {
						item_name = p.item_name,
						item_no = p.item_no,
						unit_no = p.unit_no,
						item_size = p.item_size,
						item_supcust = p.item_supcust,
					}).ToList();
					if (itemList != null && itemList.Count > 0)
					{
						
						foreach (DataRow row in dt.Rows)
						{
							var iItem = itemList.FirstOrDefault(i => i.item_no == row["item_no"].ToString());
							// A row is filled only when a matching item with a non-blank name
							// exists; other rows keep the values the base wrote.
							if (row["item_no"] != null && !string.IsNullOrWhiteSpace(row["item_no"].ToString()) && iItem!=null && !string.IsNullOrWhiteSpace(iItem.item_name))
							{
								//物资名称
								row["item_name"] = iItem.item_name;
								row["unit_no"] = iItem.unit_no;
								row["item_size"] = iItem.item_size;
								row["item_supcust"] = iItem.item_supcust;
							}
						}
					}
				}
				// The result is true even when no item matched or the table has no item_no column.
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
