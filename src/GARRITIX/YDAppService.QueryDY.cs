/*
 * Sums, per requested item, the quantity still outstanding on approved sheet lines whose master is
 * for the branch's first four characters and is still valid today.
 */
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.GARRITIX;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json;
using System;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class YDAppService
    {
        public List<KTStockModel> QueryDY(string dBranchNo,List<string> itemNos)
        {
            IQueryable<KTStockModel> q;
            // Formatting and reparsing now as a short date drops the time, so sheets whose
            // valid_date is today still match.
            var dt = DateTime.Parse(DateTime.Now.ToString("d"));
            // dBranchNo needs at least four characters or Substring throws. A line with real_qty
            // 10 and null order_qty adds 10. Items with no outstanding quantity are left out of
            // the result.
            q = Repository.t_pm_sheet_detail.Join(Repository.t_pm_sheet_master, p => p.sheet_no, m => m.sheet_no, (p, m) => new
            {
                p,m
            }).Where(p => p.m.approve_flag == "1" && p.m.d_branch_no == dBranchNo.Substring(0,4) && p.m.valid_date >= dt && itemNos.Contains(p.p.item_no) && p.p.real_qty > (p.p.order_qty == null ? 0 : p.p.order_qty) ).GroupBy(p => p.p.item_no, p => p.p).Select(k=>new KTStockModel { item_no= k.Key,dyqty= k.Sum(e=>e.real_qty - (e.order_qty == null ? 0 : e.order_qty)) });
            // The query runs against the database only here.
            return q.ToList();
        }
    }
}
