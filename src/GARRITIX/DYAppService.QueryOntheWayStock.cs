/*
 * Sums real_qty per item over sheet detail lines joined to their master rows, filtered by
 * transaction code, approval flag and destination branch, and only when _onTheWayQty is set.
 */
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Exception = System.Exception;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYAppService
    {
        public List<OntheWayStockModel> QueryOntheWayStock(string branchNo, List<string> itemNos)
        {
            List<OntheWayStockModel> data = new List<OntheWayStockModel>();

            // When this flag is off, the empty list is returned without querying.
            if (_onTheWayQty)
            {
                data = (from b in Repository.t_im_sheet_detail
                        join m in Repository.t_im_sheet_master on b.sheet_no equals m.sheet_no
                        where ((m.trans_no == "DI" && m.approve_flag == "0") || (m.trans_no == "DO" && m.approve_flag == "1")) && m.d_branch_no.StartsWith(branchNo) && itemNos.Contains(b.item_no.Trim())
                        group b by b.item_no into g
                        select new OntheWayStockModel
                        {
                            // Requested items with no matching lines are left out of the result
                            // rather than returned with zero.
                            item_no = g.Key.Trim(),
                            on_the_way_stock = g.Sum(c => c.real_qty)
                        }).ToList();
            }

            return data;
        }
    }
}
