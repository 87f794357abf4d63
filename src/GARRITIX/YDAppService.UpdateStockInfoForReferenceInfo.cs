/*
 * Fills a ReferenceInfoDTO with stock and recent sales figures. It reads branchNo and fromBranchNo
 * from queryParams, using an empty string for a missing key, and looks up stock for each through
 * getBranchStockQty. When ordering from another store, that store is dropped from StoreStock.
 * Finally it sums the net sales of the past 21 days for the item.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class YDAppService
    {
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            //商品库存
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString((dynamic)queryParams["branchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString((dynamic)queryParams["fromBranchNo"]) : "";

            //分店库存
            obj.stock_qty = this.getBranchStockQty(obj.item_no, branchNo);
            //其他门店库存
            obj.other_stock = this.getBranchStockQty(obj.item_no, fromBranchNo);

            //如果是选其他门店进行订货则不显示全部门店
            if (!string.IsNullOrWhiteSpace(fromBranchNo) && obj.isOtherStore)
            {
                obj.StoreStock = obj.StoreStock.Where(s => s.branch_no != Convert.ToString(fromBranchNo)).ToList();
            }
            // Daily sums are matched on the first four characters of branchNo. A shorter or
            // empty value is used whole.
            string branchId = branchNo.Length >= 4 ? branchNo.Substring(0, 4) : branchNo;

            // Both bounds keep the current time of day, so each step lands at the same time and
            // the inclusive loop yields 21 day strings, from 21 days ago through yesterday.
            var startDate = DateTime.Now.AddDays(-21);
            var endDate = DateTime.Now.AddDays(-1);
            List<string> listDays = new List<string>();
            for (var dt = startDate; dt.CompareTo(endDate) <= 0; dt = dt.AddDays(1))
            {
                // Days are matched as text, so this format has to match oper_date in the stored
                // rows.
                listDays.Add(dt.ToString("yyyy-MM-dd"));
            }

            // Net quantity per row is sales order plus POS plus POS send, minus POS returns.
            obj.week_sale = Repository.t_da_jxc_daysum.Where(p => p.item_no == obj.item_no && p.branch_no == branchId && listDays.Contains(p.oper_date))
                                                .Select(p => p.so_qty + p.pos_qty + p.pos_send_qty - p.pos_ret_qty)
                                                .Sum();
            // A sum over no matching rows can come back null; zero is stored instead.
            if (obj.week_sale == null) obj.week_sale = 0;
        }
    }
}
