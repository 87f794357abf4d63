/*
 * Turns a branch-area query into a list of area DTOs, filtered by the "type" and "pid" request
 * parameters, and builds a one-row totals footer for detail lines. Each parameter is read by
 * calling ToObject<string>() dynamically, so a missing key becomes an empty string. The two
 * methods share no state.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYAppService
    {
        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, object> queryParams)
        {
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            string pid = queryParams.ContainsKey("pid") ? ((dynamic)queryParams["pid"]).ToObject<string>() : "";
            if (!string.IsNullOrEmpty(type))
            {
                // When type is "1" and no pid is given, only top-level areas (empty or null
                // parent) are kept; any other type value adds no filter.
                if ("1".Equals(type) && string.IsNullOrEmpty(pid))
                {
                    query = query.Where(p => p.branch_cls_parent == null || p.branch_cls_parent == "");
                }
            }
            // A pid filters to its direct children whatever the type is, and it also stops the
            // top-level filter above from running.
            if (!string.IsNullOrEmpty(pid))
            {
                query = query.Where(p => p.branch_cls_parent == pid);
            }
            var tempResult = query.Distinct().Select(c => new BranchAreaDTO
            {
                id = c.branch_clsno.Trim(),
                name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                pid = c.branch_cls_parent.Trim(),
            });
            return tempResult.ToList();
        }


        public override List<DYDetailDTO> GetFooterDTO(List<DYDetailDTO> details)
        {
            var footerList = new List<DYDetailDTO>(); //合计区
            // A null or empty list skips the sums, and the block below then adds a totals row that
            // has only its label, so the result always holds exactly one row.
            if (details != null && details.Count > 0)
            {
                decimal? large_qty = 0;
                decimal? real_qty = 0;
                decimal? send_qty = 0;
                decimal? sub_amt = 0;
                decimal? sale_total = 0;
                decimal? tax_amt = 0;
                foreach (var temp in details)
                {
                    // Null fields count as zero, so the totals are never null after the loop.
                    large_qty += temp.large_qty ?? 0;
                    real_qty += temp.real_qty ?? 0;
                    send_qty += temp.send_qty ?? 0;
                    sub_amt += temp.sub_amt ?? 0;
                    sale_total += temp.sale_total ?? 0;
                    tax_amt += temp.tax_amt ?? 0;
                }
                var totalDetail = new DYDetailDTO(); //合计行
                totalDetail.item_no = "合计";
                totalDetail.large_qty = large_qty;
                totalDetail.real_qty = real_qty;
                totalDetail.send_qty = send_qty;
                totalDetail.sub_amt = sub_amt;
                totalDetail.sale_total = sale_total;
                totalDetail.tax_amt = tax_amt;
                footerList.Add(totalDetail);
            }
            if (footerList.Count == 0) {
                var totalDetail = new DYDetailDTO(); //合计行
                totalDetail.item_no = "合计";
                footerList.Add(totalDetail);
            }
            return footerList;
        }

    }
}
