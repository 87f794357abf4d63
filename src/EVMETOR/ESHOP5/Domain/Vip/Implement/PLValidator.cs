using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Vip.Implement
{
    /// <summary>
    /// 会员加价方案 (PL): the branch, a period that does not end before it starts, and item lines with no
    /// negative plus price. A plan stopped by its stop flag is not stopped again.
    /// </summary>
    public class PLValidator : SheetContentValidator<t_rm_vip_plusmaster, t_rm_vip_plusdetail>
    {
        protected override bool CheckContent(t_rm_vip_plusmaster master, List<t_rm_vip_plusdetail> details, ref string err, FocusHelper focus)
        {
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.Period(master.start_date, master.end_date, "end_date", ref err, focus)
                && SheetRules.ItemLines(details, d => d.item_no, null, d => d.plus_price, ref err, focus, priceField: "plus_price");
        }

        public override bool ValidateBeforeStop(t_rm_vip_plusmaster master, List<t_rm_vip_plusdetail> details, ref string err)
        {
            if (!base.ValidateBeforeStop(master, details, ref err))
                return false;
            t_rm_vip_plusmaster stored = FindStoredMaster(master.sheet_no);
            if (stored != null && (stored.stop_flag ?? string.Empty).Trim() == "1")
            {
                err = "单据已被终止,无法进行操作！";
                return false;
            }
            return true;
        }
    }
}
