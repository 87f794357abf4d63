using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Domain.Core
{
    /// <summary>
    /// The checks that a sheet service runs before it writes a sheet. Each method returns false
    /// and sets err when the step must not go ahead; focus, when given, is told which field
    /// failed. The sheet services hold one instance, given to their constructor.
    /// </summary>
    public interface ISheetValidator<TMaster, TDetail>
    {
        /// <summary>
        /// Before a new sheet is saved.
        /// </summary>
        bool ValidateBeforeNewSave(TMaster master, List<TDetail> details, ref string err, FocusHelper focus = null);

        /// <summary>
        /// Before an existing sheet is saved. details holds the lines kept; the three lists hold
        /// the added, updated and deleted lines, and each may be null.
        /// </summary>
        bool ValidateBeforeUpdateSave(TMaster master, List<TDetail> details, List<TDetail> addedDetails,
            List<TDetail> updatedDetails, List<TDetail> deletedDetails, ref string err, FocusHelper focus = null);

        /// <summary>
        /// Before a sheet is approved.
        /// </summary>
        bool ValidateBeforeApprove(TMaster master, List<TDetail> details, ref string err, FocusHelper focus = null);

        /// <summary>
        /// Before the sheet with this number is deleted.
        /// </summary>
        bool ValidateBeforeDelete(string sheetNo, ref string err);

        /// <summary>
        /// Before a sheet is stopped.
        /// </summary>
        bool ValidateBeforeStop(TMaster master, List<TDetail> details, ref string err);
    }
}
