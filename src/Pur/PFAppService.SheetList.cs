/*
 * Handles sheet-list queries for t_pf_sheet_master rows. GetOrders pages the masters, projects
 * them through GetOrderDTO, can re-sort the result and turns each comma-separated branch number
 * list into branch names. QuerySheetNoList narrows the masters to approved sheets of one type and
 * hands them to Convert2SheetNoDTO, which pairs each sheet with its supplier name.
 * CompletePriceInfo sets an item's price from the valid prices for the supplier named in the query
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Dynamic;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain;


namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PFAppService

    {






        public override List<PFOrderDTO> GetOrders(List<Expression<Func<t_pf_sheet_master, bool>>> wheres,
            int? pageIndex, int? pageSize, Expression<Func<PFOrderDTO, object>> orderBy, bool asc, out int total)
        {
            if (pageIndex != null && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize != null && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<PFOrderDTO> outList = new List<PFOrderDTO>();


            // The repository sorts by oper_date descending and pages; any caller orderBy is
            // applied on top of that query.
            var q = Repository.Query(wheres, e => e.oper_date, false, pageIndex, pageSize, out total);
            var dtoQuery = this.GetOrderDTO(q);
            if (orderBy != null)
            {
                if (asc)
                {
                    dtoQuery = dtoQuery.OrderBy(orderBy);
                }
                else
                {
                    dtoQuery = dtoQuery.OrderByDescending(orderBy);
                }

            }

            var ret = dtoQuery.ToList();

            if (ret != null && ret.Count > 0)
            {
                var branchList = Repository.t_bd_branch_info.ToList();

                foreach (var item in ret)
                {
                    // Each branch number is looked up in the full branch table and the names are
                    // joined with semicolons, so "01,02" becomes "North;South" when those are the
                    // matching branch names.
                    var temp = item.branch_list.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(x => branchList.Find(y => x == y.branch_no).branch_name).Aggregate((x, y) => x + ";" + y);
                    item.branch_list = temp;
                }

                outList.AddRange(ret);
            }

            return outList;

        }

        public override List<object> QuerySheetNoList(string sheetType, string tradeType, List<Expression<Func<t_pf_sheet_master, bool>>> queryExp, int? pageIndex, int? pageSize, out int total)
        {
            // The caller's list, when given, is modified: the two filters below are appended to
            // it.
            if (queryExp == null) queryExp = new List<Expression<Func<t_pf_sheet_master, bool>>>();

            // trans_no is compared with sheetType, and only sheets whose approve_flag is "1"
            // remain.
            queryExp.Add(m => m.trans_no == sheetType);
            queryExp.Add(m => m.approve_flag == "1");

            var q = Repository.Query(queryExp, m => m.sheet_no, false, pageIndex, pageSize, out total);

            var ret = Convert2SheetNoDTO(q);
            return ret;
        }

        public override List<object> Convert2SheetNoDTO(IQueryable<t_pf_sheet_master> masters)
        {
            // Left join against supcust rows flagged "S", so a sheet with no matching supplier is
            // kept with an empty supply_name.
            var q =
            from m in masters
            join s in Repository.t_bd_supcust_info.Where(e => e.supcust_flag == "S")
            on m.supcust_no equals s.supcust_no into left
            from s in left.DefaultIfEmpty()
            select new
            {
                sheet_no = m.sheet_no,
                supply_no = m.supcust_no,
                supply_name = s == null ? "" : s.sup_name,
                start_date = m.start_date,
                end_date = m.end_date

            };
            // The anonymous rows are returned as plain objects.
            var ret = q.ToList<object>();
            return ret;
        }


        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams,
            string curOperId, string curBranchNo)
        {
            // queryParams must hold a "supplyNo" entry; the Dictionary indexer throws
            // KeyNotFoundException otherwise.
            string supplierNo = (string)(dynamic)queryParams["supplyNo"];
            var pList = this.GetValidPrice(stockNo, supplierNo, new List<string>() { item.item_no });

            // When no valid price is found, item.price keeps its existing value; otherwise the
            // first returned price is used.
            if (pList.Any())
            {
                item.price = pList.First().price;
            }

        }



    }
}
