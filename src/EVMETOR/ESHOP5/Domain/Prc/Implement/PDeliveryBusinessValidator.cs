using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Prc.Implement
{
    /// <summary>
    /// Base of the validators of the delivery-plan sheets. Their service base is bound to
    /// BaseBusinessDetail lines, so the inherited checks see the stored state only; the overloads
    /// typed on the sheet's own lines (which the services call) check the content as well.
    /// </summary>
    public abstract class PDeliveryBusinessValidator<TMaster, TDetail> : BaseBusinessValidator<TMaster, BaseBusinessDetail>
        where TMaster : class
        where TDetail : class
    {
        public virtual bool ValidateBeforeNewSave(TMaster master, List<TDetail> details, ref string err, FocusHelper focus = null)
        {
            return base.ValidateBeforeNewSave(master, null, ref err, focus)
                && CheckContent(master, details, ref err, focus);
        }

        public virtual bool ValidateBeforeUpdateSave(TMaster master, List<TDetail> details, List<TDetail> addedDetails,
            List<TDetail> updatedDetails, List<TDetail> deletedDetails, ref string err, FocusHelper focus = null)
        {
            if (master == null)
            {
                err = "单据不能为空";
                return false;
            }
            return CheckContent(master, details, ref err, focus)
                && base.ValidateBeforeUpdateSave(master, null, null, null, null, ref err, focus);
        }

        public virtual bool ValidateBeforeApprove(TMaster master, List<TDetail> details, ref string err, FocusHelper focus = null)
        {
            if (master == null)
            {
                err = "单据不能为空";
                return false;
            }
            return CheckContent(master, details, ref err, focus)
                && base.ValidateBeforeApprove(master, null, ref err, focus);
        }

        public virtual bool ValidateBeforeStop(TMaster master, List<TDetail> details, ref string err)
        {
            return base.ValidateBeforeStop(master, null, ref err);
        }

        /// <summary>
        /// The sheet's own rules, as in SheetContentValidator.
        /// </summary>
        protected abstract bool CheckContent(TMaster master, List<TDetail> details, ref string err, FocusHelper focus);
    }
}
