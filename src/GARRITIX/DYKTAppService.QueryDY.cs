/*
 * Returns, per requested item, the still-open quantity on approved sheets for the branch group
 * that includes the given store. It only reads data. A system setting chooses whether sheets whose
 * order_status is "2" are left out.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ISHOP4.BLL;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYKTAppService
    {
      
        /// <summary>
        /// 根据商品编码查询门店断药断货商品
        /// </summary>
        public List<KTStockModel>  QueryDY(string dBranchNo, List<string> itemNos)
        {
          
            // Reads setting "dy_sheet_one" with default "0". Only the exact value "1" selects the
            // stricter query.
            string ktvalue = base.sysSetSrv.GetSystemValByVarId("dy_sheet_one", "0",true);
            IQueryable<KTStockModel> kt;
            // Takes today's date at midnight, so sheets whose valid_date is today still match.
            var dt = DateTime.Parse(DateTime.Now.ToString("d"));
            if (ktvalue == "1")
            {
               
               // Keeps a sheet only if the first four characters of its d_branch_no equal those of
               // dBranchNo. A null order_qty counts as 0. Example: real_qty 10 with order_qty 4
               // adds 6, and with null adds 10.
               kt = Repository.t_pm_sheet_detail.Join(Repository.t_pm_sheet_master,
                     p => p.sheet_no, m => m.sheet_no,
                     (p, m) => new { p, m }).
                     Where(item => item.m.approve_flag=="1"&&item.m.d_branch_no.Substring(0,4)==dBranchNo.Substring(0, 4) 
                         && item.m.valid_date >=dt && itemNos.Contains(item.p.item_no) && item.p.real_qty >(item.p.order_qty == null ? 0 : item.p.order_qty)
                         && item.m.order_status != "2").
                         GroupBy(p => p.p.item_no, p => p.p).
                         Select(item => new KTStockModel
                         {
                             item_no = item.Key,
                             dyqty = item.Sum(e => e.real_qty - (e.order_qty == null ? 0 : e.order_qty))
                         });
            }
            else
            { 
                // Same query as above, but without the order_status filter. An empty itemNos list
                // yields an empty result.
                kt = Repository.t_pm_sheet_detail.Join(Repository.t_pm_sheet_master,
                      p => p.sheet_no, m => m.sheet_no,
                      (p, m) => new { p, m }).
                      Where(item => item.m.approve_flag == "1"&&item.m.d_branch_no.Substring(0, 4) == dBranchNo.Substring(0, 4) 
                          && item.m.valid_date >= dt && itemNos.Contains(item.p.item_no) && item.p.real_qty > (item.p.order_qty == null ? 0 : item.p.order_qty)).
                          GroupBy(p => p.p.item_no, p => p.p).
                          Select(item => new KTStockModel
                          {
                              item_no = item.Key,
                              dyqty = item.Sum(e => e.real_qty - (e.order_qty == null ? 0 : e.order_qty))
                          });
            }
            // The database query runs here, not when kt is built.
            return kt.ToList();
        }
    }
}
