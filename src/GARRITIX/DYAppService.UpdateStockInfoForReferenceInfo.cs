/*
 * Fills a reference-info object with stock and sales figures for one item. It sets current stock
 * at the target branch and stock at the source branch when permitted, and drops the source branch
 * from the per-store stock list. It also sums sales over a 21-day window and approved DY sheet
 * quantities for yesterday and for seven days ago. Both branch numbers are read from queryParams,
 * and the sales and sheet queries use only the first four characters of the branch number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using Gma.QrCodeNet.Encoding.Net35.Windows.Forms;
using System.Net.Http;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYAppService
    {
        /// <summary>
        /// 计算，查询商品的当前库存、其他门店库存、前21日（昨日起算倒推）的销量、DY单昨日数量、DY单7日前数量信息
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, dynamic> queryParams)
        {
            // A missing key gives an empty string, but the later Substring(0, 4) needs branchNo to
            // have at least four characters.
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");
            var fromBranchNo = Convert.ToString(queryParams.ContainsKey("fromBranchNo") ? queryParams["fromBranchNo"] : "");
            string itemNo = obj.item_no;
            obj.stock_qty = getBranchStockQty(itemNo, branchNo);
            // Source-branch stock is shown when the login branch starts with "0000", when the
            // source branch is "0000", or when the system variable is on; otherwise it is 0.
            if (loginBranchNo.Substring(0, 4) == "0000" || fromBranchNo == "0000" || _sysSetSrv.ShowSysVarId("Show_Othor_Stock"))
            {
                obj.other_stock = getBranchStockQty(itemNo, fromBranchNo);
            }
            else
            {
                obj.other_stock = 0;
            }
            if (!string.IsNullOrWhiteSpace(fromBranchNo) && obj.isOtherStore)
            {
                // Keeps every store entry except the source branch's own.
                obj.StoreStock = obj.StoreStock.Where(a =>
                {
                    if (a.branch_no != fromBranchNo)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }).ToList();
            }

            string branchId = branchNo.Substring(0, 4);
            // The window runs from 21 days ago through yesterday, one step per day, giving 21
            // yyyy-MM-dd strings that are matched against oper_date as text.
            DateTime fromTime = DateTime.Now.AddDays(-21);
            DateTime endTime = DateTime.Now.AddDays(-1);
            List<string> listDays = new List<string>();
            for (var dt = fromTime; dt <= endTime; dt = dt.AddDays(1))
            {
                listDays.Add(dt.ToString("yyyy-MM-dd"));
            }
            // Sales are order, POS and POS-send quantities minus POS returns. Sum over no rows
            // yields null, which the check below turns into 0.
            decimal? week_sale = Repository.t_da_jxc_daysum
                 .Where(p => p.item_no == obj.item_no && p.branch_no == branchId && listDays.Contains(p.oper_date))
                 .Select(p => (p.so_qty  + p.pos_qty + p.pos_send_qty - p.pos_ret_qty)).Sum();
            if (!week_sale.HasValue)
                obj.week_sale = 0;
            else
                obj.week_sale = week_sale;
            //昨日
            DateTime yesterday = DateTime.Now.AddDays(-1);
            // Truncating to midnight makes the window start at the beginning of yesterday.
            yesterday = yesterday.Date;
            // DiffHours from 0 to 24 covers yesterday's midnight through today's midnight
            // inclusive. Only approved DY sheets ("1") at the branch prefix count.
            decimal? yesterdaycun = Repository.t_pm_sheet_detail
                  .Join(
                    Repository.t_pm_sheet_master,
                      sd => sd.sheet_no,
                      sm => sm.sheet_no,
                      (sd, sm) => new { a = sd, b = sm })
                     .Where(p => (DbFunctions.DiffHours(yesterday, p.b.oper_date) <= 24) && (DbFunctions.DiffHours(yesterday, p.b.oper_date) >= 0 && p.b.branch_no == branchId && p.a.item_no == obj.item_no && p.b.trans_no == "DY" && p.b.approve_flag == "1"))
                     .Select(p => p.a.real_qty).Sum();
            if(!yesterdaycun.HasValue)
                obj.yesterday = 0;
            else
                obj.yesterday = yesterdaycun;
          

            //7日前
            DateTime seven_ago = DateTime.Now.AddDays(-7);
            seven_ago = seven_ago.Date;
            // Same query as yesterday's, shifted to the day seven days ago.
            decimal? xiaoliang = Repository.t_pm_sheet_detail
                  .Join(
                    Repository.t_pm_sheet_master,
                      sd => sd.sheet_no,
                      sm => sm.sheet_no,
                     (sd, sm) => new { a = sd, b = sm }
                     )
                     .Where(p =>
                        (DbFunctions.DiffHours(seven_ago, p.b.oper_date) <= 24)
                        && (DbFunctions.DiffHours(seven_ago, p.b.oper_date) >= 0)
                        && p.b.branch_no == branchId
                        && p.a.item_no == obj.item_no
                        && p.b.trans_no == "DY"
                        && p.b.approve_flag == "1")
                     .Select(p => p.a.real_qty).Sum();
            if(!xiaoliang.HasValue)
                obj.seven_ago = 0;
            else
                obj.seven_ago = xiaoliang;
        }
    }
}
