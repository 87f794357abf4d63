/*
 * Fills a reference item's stock figures and recent sales from query parameters: stock of the
 * target and source branches, the store stock list narrowed to the source branch for other-store
 * items, and the target branch's net sales over 21 days.
 */
using System.Collections.Generic;

using System.Web;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

using Newtonsoft.Json;
using System;
using System.Web.Compilation;


using System.Data;
using System.Data.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYKTAppService
    {
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, dynamic> queryParams)
        {
            // A missing key yields an empty branch number here rather than an exception.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            var fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";

            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, fromBranchNo);


            if (!string.IsNullOrWhiteSpace(fromBranchNo) && obj.isOtherStore)
            {
                obj.StoreStock = obj.StoreStock.Where(x => x.branch_no == fromBranchNo).ToList();
            }

            // Daily sales are keyed by the first four characters, so branchNo needs at least four
            // or Substring throws.
            string branchId = branchNo.Substring(0, 4);

            //起始周，周期：21天
            var wstart = DateTime.Now.AddDays(-21);

            //结束日：前一天
            var wend = DateTime.Now.AddDays(-1);

            // Both bounds carry the current time of day, so the inclusive loop gives 21 dates; run
            // on Jan 22 it covers Jan 1 through Jan 21.
            var listDays = new List<string>();

            //取区间内的天
            for (DateTime time = wstart; time.CompareTo(wend) <= 0; time = time.AddDays(1))
            {
                listDays.Add(time.ToString("yyyy-MM-dd"));
            }

            // Net sales add order, POS and POS-send quantities and subtract POS returns over those
            // dates.
            var week_sale = Repository.t_da_jxc_daysum

                .Where(p => p.item_no == obj.item_no && p.branch_no == branchId && listDays.Contains(p.oper_date))

                .Select(e => e.so_qty + e.pos_qty + e.pos_send_qty - e.pos_ret_qty).Sum();

            //01/11/2021，如果是null，默认设置为0
            if (week_sale == null)
                obj.week_sale = 0;
            else
                obj.week_sale = week_sale;
        }
    }
}
