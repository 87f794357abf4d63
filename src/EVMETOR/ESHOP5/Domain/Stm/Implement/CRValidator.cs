/*
 * Checks CR count sheets. CheckContent chains the branch, batch-number and count-line rules and
 * stops at the first that fails. ValidateBeforeApprove fills a missing batch number from the saved
 * sheet before handing over to the base check. ValidateBeforeBatchInputDetails takes a batch
 * number from a parameter dictionary and checks it against t_im_check_init; it rejects a blank,
 * unknown or approved batch. Each database read opens its own repository, reads without tracking,
 * and disposes the repository before going on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Stm.Implement
{
    /// <summary>
    /// 盘点单 (CR): the branch, the count batch and count lines with an item and no negative count; and the
    /// batch input check.
    /// </summary>
    public class CRValidator : SheetContentValidator<t_im_check_master, t_im_check_detail>, ICRValidator
    {
        protected override bool CheckContent(t_im_check_master master, List<t_im_check_detail> details, ref string err, FocusHelper focus)
        {
            return SheetRules.Required(master.branch_no, "branch_no", "机构不能为空！", ref err, focus)
                && SheetRules.Required(master.check_no, "check_no", "盘点批号不能为空！", ref err, focus)
                && SheetRules.ItemLines(details, d => d.item_no, d => d.real_qty, d => d.in_price, ref err, focus, priceField: "in_price");
        }

        /// <summary>
        /// The approval head (CRAppService.CreateApproveMaster) carries the branch but not the count
        /// batch, which stays the saved sheet's: the rules are checked with that batch.
        /// </summary>
        public override bool ValidateBeforeApprove(t_im_check_master master, List<t_im_check_detail> details, ref string err, FocusHelper focus = null)
        {
            // Only an empty batch number is filled. The value is written into the caller's master
            // object, so the caller still sees it afterward. A sheet_no with no saved row leaves
            // check_no null.
            if (master != null && string.IsNullOrEmpty(master.check_no))
            {
                using (var repository = new EvmetorRepository())
                {
                    master.check_no = repository.t_im_check_master.AsNoTracking().Where(e => e.sheet_no == master.sheet_no)
                        .Select(e => e.check_no).FirstOrDefault();
                }
            }
            return base.ValidateBeforeApprove(master, details, ref err, focus);
        }

        public virtual bool ValidateBeforeBatchInputDetails(Dictionary<string, object> param, ref string err)
        {
            object value;
            // A null dictionary or a missing key reads as no batch. A non-string value is
            // converted, so the number 5 becomes "5".
            string checkNo = param != null && param.TryGetValue("checkNo", out value) ? Convert.ToString(value) : null;
            if (string.IsNullOrWhiteSpace(checkNo))
            {
                err = "盘点批号不能为空！";
                return false;
            }
            // The number is trimmed before the lookup, so a padded " X1 " matches a stored
            // sheet_no of "X1".
            checkNo = checkNo.Trim();
            using (var repository = new EvmetorRepository())
            {
                // Only approve_flag is selected, because the batch's existence and approval are
                // all this check needs.
                var batch = repository.t_im_check_init.AsNoTracking().Where(e => e.sheet_no == checkNo)
                    .Select(e => new { e.approve_flag }).FirstOrDefault();
                if (batch == null)
                {
                    err = string.Format("盘点批号[{0}]不存在！", checkNo);
                    return false;
                }
                // A null approve_flag counts as not approved. Only a batch whose trimmed flag
                // equals ApproveFlag.Approved blocks batch input.
                if ((batch.approve_flag ?? string.Empty).Trim() == ApproveFlag.Approved)
                {
                    err = string.Format("盘点批号[{0}]已审核，不能再录入盘点明细！", checkNo);
                    return false;
                }
            }
            return true;
        }
    }
}
