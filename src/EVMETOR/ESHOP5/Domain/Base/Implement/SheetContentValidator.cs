using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Domain.Base.Implement
{
    /// <summary>
    /// Base of the sheet validators that check the sheet's own content (required head fields,
    /// its lines) before a save or an approval, on top of the stored-state checks of
    /// BaseBusinessValidator. The content is checked first, so a sheet that is wrong in itself
    /// is refused without a database read.
    /// </summary>
    public abstract class SheetContentValidator<TMaster, TDetail> : BaseBusinessValidator<TMaster, TDetail>
        where TMaster : class
        where TDetail : class
    {
        public override bool ValidateBeforeNewSave(TMaster master, List<TDetail> details, ref string err, FocusHelper focus = null)
        {
            return base.ValidateBeforeNewSave(master, details, ref err, focus)
                && CheckContent(master, details, ref err, focus);
        }

        public override bool ValidateBeforeUpdateSave(TMaster master, List<TDetail> details, List<TDetail> addedDetails,
            List<TDetail> updatedDetails, List<TDetail> deletedDetails, ref string err, FocusHelper focus = null)
        {
            if (master == null)
            {
                err = "单据不能为空";
                return false;
            }
            return CheckContent(master, details, ref err, focus)
                && base.ValidateBeforeUpdateSave(master, details, addedDetails, updatedDetails, deletedDetails, ref err, focus);
        }

        public override bool ValidateBeforeApprove(TMaster master, List<TDetail> details, ref string err, FocusHelper focus = null)
        {
            if (master == null)
            {
                err = "单据不能为空";
                return false;
            }
            return CheckApproveContent(master, details, ref err, focus)
                && base.ValidateBeforeApprove(master, details, ref err, focus);
        }

        /// <summary>
        /// The content rules at approval, on the head the sheet builds for its approval (which may carry fewer fields
        /// than the saved head): the save rules unless the sheet says otherwise.
        /// </summary>
        protected virtual bool CheckApproveContent(TMaster master, List<TDetail> details, ref string err, FocusHelper focus)
        {
            return CheckContent(master, details, ref err, focus);
        }

        /// <summary>
        /// The sheet's own rules: true when the head and the kept lines may be saved or approved;
        /// otherwise false with the reason in err and the failing field in focus.
        /// </summary>
        protected abstract bool CheckContent(TMaster master, List<TDetail> details, ref string err, FocusHelper focus);
    }
}
