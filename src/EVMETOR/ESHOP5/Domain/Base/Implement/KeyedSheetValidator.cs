/*
 * Validates sheets that are keyed by their own number, in a fixed order. A new save checks the
 * master for null and then CheckContent. An update or approval repeats that and then requires the
 * stored sheet, found through KeyOf and FindStored, to exist and be neither approved nor stopped.
 * Delete and stop only look up the stored sheet. Subclasses supply the five abstract members.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Domain.Base.Implement
{
    /// <summary>
    /// Base of the validators of the sheets that are keyed by a number of their own (plan_no,
    /// rebate_no, package_no ...) rather than by sheet_no. It holds the same stored-state checks
    /// as BaseBusinessValidator, looked up by that key, and checks the sheet's own content first.
    /// </summary>
    public abstract class KeyedSheetValidator<TMaster, TDetail> : ISheetValidator<TMaster, TDetail>
        where TMaster : class
        where TDetail : class
    {
        public virtual bool ValidateBeforeNewSave(TMaster master, List<TDetail> details, ref string err, FocusHelper focus = null)
        {
            // Because a null master is rejected here, CheckContent can rely on a non-null master.
            if (master == null)
            {
                err = "单据不能为空";
                return false;
            }
            return CheckContent(master, details, ref err, focus);
        }

        public virtual bool ValidateBeforeUpdateSave(TMaster master, List<TDetail> details, List<TDetail> addedDetails,
            List<TDetail> updatedDetails, List<TDetail> deletedDetails, ref string err, FocusHelper focus = null)
        {
            // Content is checked first, so the database is read only when the content passes.
            return ValidateBeforeNewSave(master, details, ref err, focus)
                && CheckStoredOpen(master, "单据已审核，不能修改！", ref err);
        }

        public virtual bool ValidateBeforeApprove(TMaster master, List<TDetail> details, ref string err, FocusHelper focus = null)
        {
            return ValidateBeforeNewSave(master, details, ref err, focus)
                && CheckStoredOpen(master, "单据已审核，不能重复审核！", ref err);
        }

        public virtual bool ValidateBeforeDelete(string sheetNo, ref string err)
        {
            // Deletion refuses approved sheets but not stopped ones; the key is trimmed before the
            // lookup.
            TMaster stored = string.IsNullOrWhiteSpace(sheetNo) ? null : FindStored(sheetNo.Trim());
            if (stored == null)
            {
                err = "单据已被删除，请刷新！";
                return false;
            }
            if (IsApproved(stored))
            {
                err = "单据已被审核，不允许删除该单据！";
                return false;
            }
            return true;
        }

        public virtual bool ValidateBeforeStop(TMaster master, List<TDetail> details, ref string err)
        {
            // Stopping refuses only missing or already stopped sheets, so an approved sheet can
            // still be stopped.
            string key = master == null ? null : KeyOf(master);
            TMaster stored = string.IsNullOrWhiteSpace(key) ? null : FindStored(key.Trim());
            if (stored == null)
            {
                err = "单据已被删除，请刷新！";
                return false;
            }
            if (IsStopped(stored))
            {
                err = "单据已被终止,无法进行操作！";
                return false;
            }
            return true;
        }

        /// <summary>The sheet's own key (plan_no, rebate_no ...).</summary>
        protected abstract string KeyOf(TMaster master);

        /// <summary>The stored master with this key, or null.</summary>
        protected abstract TMaster FindStored(string key);

        /// <summary>
        /// Called only with the stored master after its null check, so it never receives null.
        /// </summary>
        protected abstract bool IsApproved(TMaster stored);

        protected abstract bool IsStopped(TMaster stored);

        /// <summary>The sheet's own rules, as in SheetContentValidator.</summary>
        protected abstract bool CheckContent(TMaster master, List<TDetail> details, ref string err, FocusHelper focus);

        /// <summary>
        /// The checks run in order, blank key, missing, approved, then stopped, and the first
        /// failure sets err; a sheet that is both approved and stopped reports approvedMessage.
        /// </summary>
        private bool CheckStoredOpen(TMaster master, string approvedMessage, ref string err)
        {
            string key = KeyOf(master);
            if (string.IsNullOrWhiteSpace(key))
            {
                err = "单据号为空！";
                return false;
            }
            TMaster stored = FindStored(key.Trim());
            if (stored == null)
            {
                err = "单据已被删除，请刷新！";
                return false;
            }
            if (IsApproved(stored))
            {
                err = approvedMessage;
                return false;
            }
            if (IsStopped(stored))
            {
                err = "单据已被终止,无法进行操作！";
                return false;
            }
            return true;
        }
    }
}
