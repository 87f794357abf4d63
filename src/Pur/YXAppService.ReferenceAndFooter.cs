/*
 * Computes the outstanding quantity of an item across YX purchase sheets, builds the totals row
 * for a detail grid, and supplies the filter used when an item is entered. The uncollected lookup
 * joins detail rows to their sheet header and sums in memory. The footer always returns exactly
 * one row labelled "合计", filled with totals only when there are details.
 */
#region

using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

#endregion

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class YXAppService


    {

        //更新【参照时】的信息：未收量
        public override void UpdateUncollectedForReferenceInfo(ReferenceInfoDTO obj, string BranchNo, string itemNo,Dictionary<string, object> queryParams)
        {
            // Only the date part is kept, so a sheet whose valid_date is today still counts as
            // valid.
            var date = System.DateTime.Now.Date;
            var grouped1 = (from a in Repository.t_pm_sheet_detail
                            join b in Repository.t_pm_sheet_master on a.sheet_no equals b.sheet_no
                            where (b.branch_no == BranchNo)
                            && (a.item_no == itemNo)
                            && (b.approve_flag == "1")
                            && (b.trans_no == "YX")
                            && (b.order_status != "3")
                            && (b.valid_date >= date)
                            select new { a, b }).Select(p => new { uncollected = p.a.real_qty - p.a.order_qty }).ToList();
            // Each matching row adds real_qty minus order_qty, e.g. real 10 and order 4 adds 6;
            // with no matching rows the sum is zero.
            obj.uncollected = grouped1.Sum(p => p.uncollected);
        }
        public override List<YXDetailDTO> GetFooterDTO(List<YXDetailDTO> details)
        {
            var resultList = new List<YXDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal large_qty = 0;
                decimal real_qty = 0;
                decimal send_qty = 0;
                decimal sub_amt = 0;
                decimal sale_total = 0;
                decimal tax_amt = 0;
                foreach (var item in details)
                {
                    // A null quantity or amount counts as zero, so rows with real_qty 3 and null
                    // give a footer real_qty of 3.
                    large_qty = large_qty + item.large_qty.GetValueOrDefault(0);
                    real_qty = real_qty + item.real_qty.GetValueOrDefault(0);
                    send_qty = send_qty + item.send_qty.GetValueOrDefault(0);
                    sub_amt = sub_amt + item.sub_amt.GetValueOrDefault(0);
                    sale_total = sale_total + item.sale_total.GetValueOrDefault(0);
                    tax_amt = tax_amt + item.tax_amt.GetValueOrDefault(0);
                }
                var footer = new YXDetailDTO() { item_no = "合计", large_qty = large_qty, real_qty = real_qty, send_qty = send_qty, sub_amt = sub_amt, sale_total = sale_total, tax_amt = tax_amt };
                resultList.Add(footer);
            }
            // Reached with an empty list only when details is null or empty, giving a label-only
            // footer.
            if (resultList.Count == 0)
            {
                var footer = new YXDetailDTO() { item_no = "合计" };
                resultList.Add(footer);
            }
            return resultList;
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            // Item-enter filtering uses exactly the same conditions as the base query.
            return CreateBaseWhereExpr(dicQueryParams);
        }
    }
}
