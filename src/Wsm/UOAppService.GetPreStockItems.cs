/*
 * Builds, per item, the quantity still pending on open documents for one branch, alongside that
 * branch's stock, but only when the pre-stock prompt setting is "1". Open SO lines (real plus sent
 * quantity) and open DO lines (real quantity) are merged and summed per trimmed item number. That
 * total is attached to each item that exists both in item info and in the branch stock table.
 * Otherwise an empty list is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UOAppService
    {
        public List<PreStockHelp> GetPreStockItems(string sheet_no,string branchNo,List<string> itemnos )
        {
            List<PreStockHelp> result = new List<PreStockHelp>(); 
            // Any setting value other than "1" skips every query, and the caller gets an empty
            // list.
            if (_ssSetSrv.PromptPreStockZero() == "1")
            {
                #region  从交易单据获取在途数量表 wm_sheet
                // The current sheet is excluded so its own lines are not counted as pending. A
                // null send_qty counts as 0: real 5, sent null gives 5.
                var wmSheet = Repository.t_wm_sheet_detail
                              .Join(Repository.t_wm_sheet_master,
                              td => td.sheet_no,
                              tm => tm.sheet_no,
                              (td, tm) => new
                              {
                                  d = td,
                                  m = tm
                              })
                            .Where(x => x.m.trans_no == "SO" && x.m.branch_no.Trim() == branchNo && x.m.order_status.Equals("0") && x.m.approve_flag.Equals("0") && itemnos.Contains(x.d.item_no) && x.m.sheet_no != sheet_no)
                            .Select(qq => new { item_no = qq.d.item_no.Trim(), preStock_Qty = qq.d.real_qty + (qq.d.send_qty ?? 0) });
                #endregion

                #region 从交易单据获取在途数量表 WM_DO
                // Unlike the SO query, no sheet is excluded here, and only real_qty counts.
                var poSheet = Repository.t_im_sheet_detail
                              .Join(Repository.t_im_sheet_master,
                              td => td.sheet_no,
                              tm => tm.sheet_no,
                              (td, tm) => new
                              {
                                  d = td,
                                  m = tm
                              })
                            .Where(x => x.m.trans_no == "DO" && x.m.branch_no.Trim() == branchNo && x.m.order_status.Equals("0") && x.m.approve_flag.Equals("0") && itemnos.Contains(x.d.item_no))
                            .Select(qq => new { item_no = qq.d.item_no.Trim(), preStock_Qty = qq.d.real_qty });
                #endregion

                #region 查询商品清单是否有记录
                List<string> spbhs = Repository.t_bd_item_info.Where(t => itemnos.Contains(t.item_no)).Select(t => t.item_no.Trim()).ToList();
                #endregion

                var stockList = Repository.t_im_branch_stock.Where(t => t.branch_no.Trim() == branchNo && itemnos.Contains(t.item_no)).ToList();

                // If an item has SO 5 and DO 3 pending, its trimmed item_no groups both rows into
                // one total of 8.
                var t7 = from t1 in wmSheet.Concat(poSheet).GroupBy(t => t.item_no)
                         select new PreStockHelp
                         {
                             item_no = t1.Key,
                             preStock_Qty = t1.Sum(qq => qq.preStock_Qty),
                         };
                // The query runs here, so the joins below run in memory.
                var t4 = t7.ToList();
                // The inner join drops any item that has no stock row in the branch. The left join
                // gives 0 pending when an item has no open sheet.
                var s = from ss in spbhs
                        join tb_stock in stockList on ss equals tb_stock.item_no.Trim()
                        join p in t4 on ss equals p.item_no into temp
                        from pp in temp.DefaultIfEmpty()
                        select new PreStockHelp { item_no = ss, preStock_Qty = pp == null ? 0 : pp.preStock_Qty, stock_qty = tb_stock == null ? 0 : tb_stock.stock_qty };

                result = s.ToList();
            }

            return result;
        }
    }
}
