/*
 * Builds pending presale quantities per item for one branch. Open, unapproved SO sheet lines have
 * their real and sent quantities summed per trimmed item number. The totals are then left-joined
 * in memory onto the item numbers found in item info, so each listed item gets a total, or 0 if it
 * has no pending orders.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UOAppService
    {
        /// <summary>
        /// 获取指定商品的预售信息
        /// </summary>
        /// <param name="branchNo">门店号</param>
        /// <param name="itemnos">商品集合</param>
        /// <returns></returns>
        public List<PresellHelp> GetPresellItems(string branchNo, List<string> itemnos)
        {
            //存储结果数据
            List<PresellHelp> listData = new List<PresellHelp>();

            // When presale display is off, the list comes back empty rather than holding zeros.
            if (_ssSetSrv.SODisplayPresale())
            {
                //查询数据
                var queryable = Repository.t_wm_sheet_detail.Join(Repository.t_wm_sheet_master, t => t.sheet_no, t => t.sheet_no, (t, t1) => new
                {
                    d = t,
                    m = t1
                }).Where(t => t.m.trans_no == "SO" && t.m.branch_no.Trim() == branchNo && t.m.order_status.Equals("0") && t.m.approve_flag.Equals("0") && itemnos.Contains(t.d.item_no))
                .Select(t => new { item_no = t.d.item_no, presell_qty = (t.d.real_qty ?? 0) + (t.d.send_qty ?? 0) });
                // Requested numbers that are missing from item info are dropped from the result.
                // Trimming makes these numbers match the trimmed group keys.
                var temp = Repository.t_bd_item_info.Where(t => itemnos.Contains(t.item_no)).Select(t => t.item_no.Trim()).ToList();
                // Null quantities count as 0. For example, rows (2, null) and (1, 3) for one item
                // sum to 6.
                var temp2 = queryable.GroupBy(t => t.item_no.Trim()).Select(t1 => new PresellHelp { item_no= t1.Key, presell_qty = t1.Sum(qq => qq.presell_qty) }).ToList();
                //1进行左链接查询，有数据的话显示数据没有sum为0
                listData= (from p in temp
                           join tt in temp2 on p equals tt.item_no into temppp
                           from pp in temppp.DefaultIfEmpty()
                           select new PresellHelp { item_no=p,presell_qty= pp == null ? 0 : pp.presell_qty}).ToList();
            }

            return listData;
        }
    }
}
