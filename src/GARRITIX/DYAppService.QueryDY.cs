/*
 * Sums, for each requested item, the quantity still open on approved sheets that are valid for the
 * branch, treating a missing ordered quantity as zero. A system setting can switch to a stricter
 * query that also skips masters whose order_status is "2".
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYAppService

    {
        

        /// <summary>
        /// The branch must have at least four characters, because only its first four are compared
        /// with d_branch_no.
        /// </summary>
        public List<KTStockModel> QueryDY(string dBranchNo, List<string> itemNos)
        {
            // Only the exact value "1" turns on the stricter query.
            string dsValue = sysSetSrv.GetSystemValByVarId("dy_sheet_one", "0", true);
            // Midnight today, so sheets whose valid_date is today still match.
            DateTime dt = DateTime.Parse(DateTime.Now.ToString("d"));
            // Lines with real_qty 5 and order_qty 5 are dropped. A line with real_qty 10 and a
            // null order_qty adds 10 to the sum.
            var qs = from p in Repository.t_pm_sheet_detail
                     join m in Repository.t_pm_sheet_master on p.sheet_no equals m.sheet_no
                     where m.approve_flag == "1" && m.d_branch_no == dBranchNo.Substring(0, 4) && m.valid_date >= dt && itemNos.Contains(p.item_no)
                     && p.real_qty > (p.order_qty == null ? 0 : p.order_qty)
                     group p by p.item_no into k
                     select new KTStockModel
                     {
                         item_no = k.Key,
                         dyqty = k.Sum(e => e.real_qty - (e.order_qty == null?0: e.order_qty))
                     };
            // The query is deferred, so replacing it here means the first version never runs.
            if (dsValue == "1") {
                qs = from p in Repository.t_pm_sheet_detail
                     join m in Repository.t_pm_sheet_master on p.sheet_no equals m.sheet_no
                     where m.approve_flag == "1" && m.d_branch_no == dBranchNo.Substring(0, 4) && m.valid_date >= dt && itemNos.Contains(p.item_no)
                     && p.real_qty > (p.order_qty == null ? 0 : p.order_qty) && m.order_status != "2"
                     group p by p.item_no into k
                     select new KTStockModel
                     {
                         item_no = k.Key,
                         dyqty = k.Sum(e => e.real_qty - (e.order_qty == null ? 0 : e.order_qty))
                     };
            }

            // Runs the query: one model per item with a positive open total.
            return qs.ToList();
        }
    }

}
