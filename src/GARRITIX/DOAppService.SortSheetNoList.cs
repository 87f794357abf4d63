/*
 * Reorders a list of dynamic records by one named column and returns the list. Each accepted sort
 * name reads the member of the same name from every element at runtime, and the sort runs
 * ascending or descending by the flag. Any other name leaves the input as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService
    {
        //排序显示单据列表
        public List<dynamic> SortSheetNoList(List<dynamic> dtos, string sort = null, bool asc = false)
        {
            // A null or empty sort returns the caller's list instance unchanged, even when dtos is
            // null.
            if (!string.IsNullOrEmpty(sort))
            {
                // Matching is exact and case-sensitive, so "Sheet_No" or an unlisted column falls
                // through and the original order is kept.
                switch (sort)
                {
                    case "sheet_no":
                        // Keys are dynamic, so each element must carry this member and values must
                        // be mutually comparable; otherwise the sort fails at runtime. OrderBy is
                        // stable, so records with equal keys keep their input order.
                        if (asc) dtos = dtos.OrderBy(e => e.sheet_no).ToList();
                        else dtos = dtos.OrderByDescending(e => e.sheet_no).ToList();
                        break;
                    case "order_status":
                        if (asc) dtos = dtos.OrderBy(e => e.order_status).ToList();
                        else dtos = dtos.OrderByDescending(e => e.order_status).ToList();
                        break;
                    case "branch_name":
                        if (asc) dtos = dtos.OrderBy(e => e.branch_name).ToList();
                        else dtos = dtos.OrderByDescending(e => e.branch_name).ToList();
                        break;
                    case "d_branch_name":
                        if (asc) dtos = dtos.OrderBy(e => e.d_branch_name).ToList();
                        else dtos = dtos.OrderByDescending(e => e.d_branch_name).ToList();
                        break;
                    case "Used_VoucherText":
                        if (asc) dtos = dtos.OrderBy(e => e.Used_VoucherText).ToList();
                        else dtos = dtos.OrderByDescending(e => e.Used_VoucherText).ToList();
                        break;
                    case "memo":
                        if (asc) dtos = dtos.OrderBy(e => e.memo).ToList();
                        else dtos = dtos.OrderByDescending(e => e.memo).ToList();
                        break;
                    case "Used_Voucher":
                        if (asc) dtos = dtos.OrderBy(e => e.Used_Voucher).ToList();
                        else dtos = dtos.OrderByDescending(e => e.Used_Voucher).ToList();
                        break;
                    case "oper_date":
                        if (asc) dtos = dtos.OrderBy(e => e.oper_date).ToList();
                        else dtos = dtos.OrderByDescending(e => e.oper_date).ToList();
                        break;
                    case "supply_name":
                        if (asc) dtos = dtos.OrderBy(e => e.supply_name).ToList();
                        else dtos = dtos.OrderByDescending(e => e.supply_name).ToList();
                        break;
                    case "oper_id":
                        if (asc) dtos = dtos.OrderBy(e => e.oper_id).ToList();
                        else dtos = dtos.OrderByDescending(e => e.oper_id).ToList();
                        break;
                }
            }
            // A matched column returns a new list, so the input list itself is never reordered in
            // place.
            return dtos;
        }


    }
}
