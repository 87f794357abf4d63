/*
 * Computes the outstanding presale quantity per item for one branch, and only when the presale
 * display setting is on. Detail rows of SO sheets for that branch, where neither order_status nor
 * approve_flag is "0", are summed per item. Those sums are then left-joined onto the requested
 * item numbers found in the item table, so items with no open orders report 0.
 */
using System;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm;
using Newtonsoft.Json;
using System.Web;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Serialization;
using System.Web.Security;

namespace EVMETOR.ESHOP5.Application.Wsm {
    /// <summary>
    /// 批发销售订单应用服务
    /// </summary>
    public partial class SOAppService
 {

        /// <summary>
        /// 批发订货会预售数量应用实现
        /// </summary>
        /// <returns></returns>
        public List<PresellHelp> GetPresellItems(string branchNo, List<string> itemnos) {
            List<PresellHelp> list = new List<PresellHelp>();
            // With the setting off, the method returns an empty list rather than null.
            if (_ssSetSrv.SODisplayPresale()) {
                var billItems = (from d in Repository.t_wm_sheet_detail
                                 join m in Repository.t_wm_sheet_master
                                 on d.sheet_no equals m.sheet_no
                                 where m.trans_no == "SO" && m.branch_no.Trim() == branchNo
                                 && m.order_status!="0" && m.approve_flag!="0"
                                 && itemnos.Contains(d.item_no)
                                 select new
                                 {
                                     // Per row, for example, require_qty 10 plus real_qty 2 minus
                                     // send_qty 5 gives 7.
                                     item_no = d.item_no,
                                     presell_qty = (d.require_qty + d.real_qty) - d.send_qty
                                 });
                // Requested numbers missing from the item table get no entry in the result.
                var itemnoList = Repository.t_bd_item_info.Where(t => itemnos.Contains(t.item_no)).Select(t => t.item_no.Trim()).ToList();//只计算批发订单包含的商品
               
                // Rows of one item add up, so rows of 7 and 3 give 10.
                var groupItems = billItems.GroupBy(t => t.item_no).Select(t => new PresellHelp() {
                    item_no = t.Key, presell_qty = t.Sum(qq => qq.presell_qty)
                });
                // Materializing here makes the following join run in memory.
                var list_Temp = groupItems.ToList();
                // Gives one entry per item number in itemnoList, falling back to 0 when no summed
                // quantity matches it.
                list = itemnoList.GroupJoin(
                        list_Temp,
                        s =>s,
                        p => p.item_no,
                            (s, tempp) => new {
                                s = s,
                                tempp = tempp
                            }).SelectMany(
                        a => a.tempp.DefaultIfEmpty(),//如果是null则直接有默认值
                        (a, pp) => new PresellHelp() {
                            item_no = a.s,
                            presell_qty = pp == null ? 0 : pp.presell_qty//如果是null则自定义为0
                        }).ToList();
            }
            return list;
        }
    }

}
