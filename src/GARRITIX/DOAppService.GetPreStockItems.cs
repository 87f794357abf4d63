/*
 * Builds, for one branch and a list of item codes, each item's stock quantity next to the quantity
 * already tied up by unfinished sheets. It works only when the prompt-zero-stock setting returns
 * "1"; otherwise it returns an empty list. Pending quantities from unapproved "SO" and "DO" sheets
 * are summed per trimmed item code. They are then joined to the item master and the branch stock
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService
    {
        //遍历显示预配库商品数据
        public List<PreStockHelp> GetPreStockItems(string sheet_no, string branchNo, List<string> itemnos)
        {
            // Stays empty and is returned as-is when the setting is anything other than "1".
            List<PreStockHelp> lstStockHelp = new List<PreStockHelp>();

            //判断是否提示无库存的商品
            if (_doSetSrv.PromptPreStockZero() == "1")
            {
                //取出商品，显示库存及当前占用数量
                var SO_sendDetail = (from d in Repository.t_wm_sheet_detail//所有送出数量
                                     join m in Repository.t_wm_sheet_master on d.sheet_no equals m.sheet_no
                                     where m.trans_no == "SO"
                                     && m.branch_no.Trim() == branchNo//申请部门和送出部门相同
                                     && m.order_status.Equals("0")
                                     && m.approve_flag.Equals("0")
                                     && itemnos.Contains(d.item_no)
                                     select new
                                     {
                                         // Codes are trimmed here so that grouping and the later
                                         // joins match on trimmed values; the itemnos filter above
                                         // compares untrimmed database codes.
                                         item_no = d.item_no.Trim(),
                                         preStock_Qty = d.real_qty + (d.send_qty ?? 0)
                                     });

                //总库存占用数量计算
                var DO_Pre_Stocks = (from d in Repository.t_im_sheet_detail//所有出库数量
                                     join m in Repository.t_im_sheet_master on d.sheet_no equals m.sheet_no
                                     where m.trans_no == "DO"
                                     && m.branch_no.Trim() == branchNo
                                     && m.order_status.Equals("0")
                                     && m.approve_flag.Equals("0")
                                     && itemnos.Contains(d.item_no)
                                     && m.sheet_no != sheet_no
                                     select new
                                     {
                                         // Only real_qty counts for "DO" lines, and the sheet
                                         // given by sheet_no is excluded from this sum.
                                         item_no = d.item_no.Trim(),
                                         preStock_Qty = d.real_qty
                                     });

                // Item codes from itemnos that exist in the item master; these drive the final
                // list.
                List<string> lstIn = Repository.t_bd_item_info.Where(t => itemnos.Contains(t.item_no)).Select(t => t.item_no.Trim()).ToList();
                // Loaded into memory, so the final join runs in LINQ to Objects.
                var branchStock = Repository.t_im_branch_stock.Where(t => t.branch_no.Trim() == branchNo && itemnos.Contains(t.item_no)).ToList();//该分公司的总库存数据

                //以上两部分合并
                var AllBranchStockInfo = from a in SO_sendDetail.Concat(DO_Pre_Stocks).GroupBy(t => t.item_no)
                                         select new PreStockHelp
                                         {
                                             // Example: an SO line with real_qty 3 and null
                                             // send_qty gives 3, and a DO line of 2 on another
                                             // sheet gives 2, so item "A" totals 5.
                                             item_no = a.Key,
                                             preStock_Qty = a.Sum(qq => qq.preStock_Qty)
                                         };

                // Runs the combined query once.
                List<PreStockHelp> temp_existsStockItem = AllBranchStockInfo.ToList();

                //占用数量不存在的为0，其他情况以数据库数据为准
                lstStockHelp = (from s in lstIn
                                join ss in branchStock
                                on s equals ss.item_no.Trim()
                                join p in temp_existsStockItem
                                on s equals p.item_no into tempp
                                from pp in tempp.DefaultIfEmpty()
                                select new PreStockHelp
                                {
                                    // The inner join with branchStock drops items with no stock
                                    // row in this branch. Items with no pending lines get 0, so
                                    // "A" with stock 10 yields preStock_Qty 5 and stock_qty 10.
                                    item_no = s,
                                    preStock_Qty = pp == null ? 0 : pp.preStock_Qty,
                                    stock_qty = ss == null ? 0 : ss.stock_qty
                                }).ToList();
            }

            // One entry per matched item and stock row.
            return lstStockHelp;
        }
    }
}
