/*
 * Turns item and stock data into printable grid column definitions and into pages of selectable
 * items. LoadDynamicPrintCols reads a DataTable's column names, some of which carry a branch
 * number before a '|', and gives each column a branch-based title. LoadSelectItems picks a class,
 * brand or supplier query and either caps it with a system setting or pages it. It then removes
 * duplicates, converts the rows to DTOs and sorts them in memory. GetItemsByClsNo narrows the
 * shared base query to item classes that start with the given prefix.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Quartz;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Web;
using System.Linq;
using System.Linq.Expressions;
using System.Drawing.Imaging;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DivisionOfGoodsGuideAppService
    {

        /// <summary>
        /// Appends one PrintGridColumnDTO to cols for each usable column of dt, so a table with no
        /// columns adds nothing. orderIndex is the column's position in dt, counting skipped
        /// columns, so the indices can have gaps.
        /// </summary>
        public void LoadDynamicPrintCols(string page_id,decimal temp_no,DataTable dt, List<PrintGridColumnDTO> cols)
        {
            if (dt.Columns.Count > 0)
            {
                string formatStr = "";
                string align = "left";
                List<Entity.t_bd_branch_info> branchList = GetBranchList();
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    var field = dt.Columns[i].ColumnName;
                    string title = string.Empty;
                    // Any column whose name contains item_no or item_name gets no print column at
                    // all.
                    if (field.Contains("item_no") || field.Contains("item_name"))
                        continue;
                    // Branch columns are named "<branch_no>|<kind>". For "B01|dy_qty", Split gives
                    // ["B01", "dy_qty"], so strs[1] is "dy_qty", not the branch number. Each check
                    // runs in turn, and a later match overwrites title. When no branch matches,
                    // FirstOrDefault returns null and the title is just the suffix text. Names
                    // that match none of the four patterns keep an empty title.
                    if (field.Contains("|stock_qty"))
                    {
                        var strs = field.Split('|');
                        if (strs.Length > 0)
                        {
                            title = branchList.Where(t => t.branch_no == strs[1]).Select(t => t.branch_name).FirstOrDefault() + "库存数量";
                        }
                    }
                    if (field.Contains("|dy_stock_qty"))
                    {
                        var strs = field.Split('|');
                        if (strs.Length > 0)
                        {
                            title = branchList.Where(t => t.branch_no == strs[1]).Select(t => t.branch_name).FirstOrDefault() + "库存数量";
                        }
                    }
                    if (field.Contains("|dy_qty"))
                    {
                        var strs = field.Split('|');
                        if (strs.Length > 0)
                        {
                            title = branchList.Where(t => t.branch_no == strs[1]).Select(t => t.branch_name).FirstOrDefault() + "要货数量";
                        }
                    }

                    if (field.Contains("|bt_qty"))
                    {
                        var strs = field.Split('|');
                        if (strs.Length > 0)
                        {
                            title = branchList.Where(t => t.branch_no == strs[1]).Select(t => t.branch_name).FirstOrDefault() + "配送数量";
                        }
                    }
                    // Every column whose name contains "qty", branch-based or not, gets the "qty"
                    // formatter and right alignment.
                    if (field.Contains("qty"))
                    {
                        formatStr = "qty";
                        align = "right"; //设置为右对齐
                    }
                    else
                    {
                        formatStr = "";
                    }

                    PrintGridColumnDTO col = new PrintGridColumnDTO()
                    {
                        temp_no = temp_no,
                        field = field,
                        title = title,
                        width = 100,
                        align = align,
                        halign = "center",
                        formatter = formatStr,
                        hidden = false,
                        orderIndex = i
                    };
                    cols.Add(col);
                }
            }
        }

        /// <summary>
        /// Returns items for the tree node id of the given type ("cls", "brand" or "supply"). When
        /// both pageIndex and pageSize are given, total is the distinct match count before paging.
        /// Sorting from dicQueryParams runs in memory after paging, so it reorders only the rows
        /// already fetched.
        /// </summary>
        public List<BaseItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<BaseItemDTO> itemDTOs = new List<BaseItemDTO>();
            total = 0;
            IQueryable<InnerItemInfo> queryableItems = null;
            switch (type)
            {
                case "cls":
                    queryableItems = GetItemsByClsNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    queryableItems = GetItemsByBrandNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    queryableItems = GetItemsBySupplyNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }
            // Without paging, the raw query is capped at the pop_pagesize_set setting, 200 by
            // default. The first N rows by item_no are taken before duplicates are removed, so
            // fewer than N items can come back. A setting of 0 or less removes the cap.
            if(!pageIndex.HasValue || !pageSize.HasValue)
            {
                //最多加载N条
                string setting_value = _sysSetSrv.GetSystemValByVarId("pop_pagesize_set", "200", true);
                if (Convert.ToInt32(setting_value) > 0)
                {
                    queryableItems = queryableItems.OrderBy(p => p.item_no).Take(Convert.ToInt32(setting_value));
                }
            }
            
            var queryDistinctInneritemInfos = DistinctQueryableItems(queryableItems);
            IQueryable<DistinctInnerItemInfo> distinctIitemInfos = queryDistinctInneritemInfos;
            // Pages are 1-based. With pageIndex 3 and pageSize 20, the query skips 40 distinct
            // rows and takes the next 20, ordered by item_no.
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                total = queryDistinctInneritemInfos.Count();
                distinctIitemInfos = queryDistinctInneritemInfos.OrderBy(i => i.item_no)
                    .Skip(pageSize.Value * (pageIndex.Value - 1))
                    .Take(pageSize.Value);
            }
            var itemInfos = Convert2ItemDTO(distinctIitemInfos);
            if (dicQueryParams.ContainsKey("sort"))
            {
                var sortName = string.Empty;
                if (dicQueryParams["sort"] != null)
                {
                    sortName = Convert.ToString(dicQueryParams["sort"]);
                }
                // The order value is read through dynamic ToObject<string>(), so it is expected to
                // be a JSON token. Any value other than "asc", including null, sorts in descending
                // order.
                var order = dicQueryParams["order"] != null ? ((dynamic)dicQueryParams["order"]).ToObject<string>() : "";
                bool orderAsc = order == "asc";
                if (!string.IsNullOrEmpty(sortName))
                {
                    switch (sortName)
                    {
                        case "item_no":
                            {
                                if (orderAsc)
                                    itemInfos = itemInfos.OrderBy(e => e.item_no).ToList();
                                else
                                    itemInfos = itemInfos.OrderByDescending(e => e.item_no).ToList();
                            }
                            break;
                        case "item_subno":
                            {
                                if (orderAsc)
                                    itemInfos = itemInfos.OrderBy(e => e.item_subno).ToList();
                                else
                                    itemInfos = itemInfos.OrderByDescending(e => e.item_subno).ToList();
                            }
                            break;
                        case "item_name":
                            {
                                if (orderAsc)
                                    itemInfos = itemInfos.OrderBy(e => e.item_name).ToList();
                                else
                                    itemInfos = itemInfos.OrderByDescending(e => e.item_name).ToList();
                            }
                            break;
                        case "unit_no":
                            {
                                if (orderAsc)
                                    itemInfos = itemInfos.OrderBy(e => e.unit_no).ToList();
                                else
                                    itemInfos = itemInfos.OrderByDescending(e => e.unit_no).ToList();
                            }
                            break;
                        case "item_size":
                            {
                                if (orderAsc)
                                    itemInfos = itemInfos.OrderBy(e => e.item_size).ToList();
                                else
                                    itemInfos = itemInfos.OrderByDescending(e => e.item_size).ToList();
                            }
                            break;
                        case "item_rem":
                            {
                                if (orderAsc)
                                    itemInfos = itemInfos.OrderBy(e => e.item_rem).ToList();
                                else
                                    itemInfos = itemInfos.OrderByDescending(e => e.item_rem).ToList();
                            }
                            break;
                        case "price":
                            {
                                if (orderAsc)
                                    itemInfos = itemInfos.OrderBy(e => e.price).ToList();
                                else
                                    itemInfos = itemInfos.OrderByDescending(e => e.price).ToList();
                            }
                            break;
                        case "stock_qty":
                            {
                                if (orderAsc)
                                    itemInfos = itemInfos.OrderBy(e => e.stock_qty).ToList();
                                else
                                    itemInfos = itemInfos.OrderByDescending(e => e.stock_qty).ToList();
                            }
                            break;

                        // An unrecognised sort column falls back to sorting by item_no in the
                        // requested direction.
                        default:
                            {
                                if (orderAsc)
                                    itemInfos = itemInfos.OrderBy(e => e.item_no).ToList();
                                else
                                    itemInfos = itemInfos.OrderByDescending(e => e.item_no).ToList();
                            }
                            break;
                    }

                }
            }
            if (itemInfos != null && itemInfos.Count > 0)
            {
                // total is the number of rows actually returned, or when paging the full
                // distinct match count.
                if (!pageIndex.HasValue || !pageSize.HasValue)
                    total = itemInfos.Count;
                itemDTOs.AddRange(itemInfos);
            }
            return itemDTOs;
        }

        /// <summary>
        /// Starts from the shared base query filtered by stock, query parameters, operator and
        /// branch. It then keeps only items whose class number begins with the trimmed id.
        /// </summary>
        protected IQueryable<InnerItemInfo> GetItemsByClsNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> queryableItems;

            queryableItems = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            
            // An id that is empty or all spaces leaves the base query unfiltered. Otherwise " 01 "
            // trims to "01", and the query keeps class numbers such as "0102", comparing the first
            // two characters.
            if (!string.IsNullOrEmpty(id.Trim()))
                queryableItems = queryableItems.Where(i => i.item_clsno.Substring(0, id.Trim().Length) == id.Trim());

            return queryableItems;
        }

       
    }
}
