using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Stm.Implement
{
    /// <summary>
    /// OO sheet: the branch, a reason when the OO setting asks for one, and item lines.
    /// </summary>
    public class OOValidator : SheetContentValidator<t_im_sheet_master, t_im_sheet_detail>, IOOValidator
    {
        protected override bool CheckContent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string err, FocusHelper focus)
        {
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && (!_setting.ReasonMust() || SheetRules.Required(master.reason_no, "reason_no", "原因不能为空！", ref err, focus))
                && SheetRules.ItemLines(details, d => d.item_no, d => d.real_qty, d => d.valid_price, ref err, focus);
        }

        private readonly IOOSetting _setting;

        public OOValidator() : this(new OOSetting())
        {
        }

        /// <summary>
        /// With the OO settings to consult (whether a reason is required).
        /// </summary>
        public OOValidator(IOOSetting setting)
        {
            _setting = setting;
        }
    }
}
