using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Lantelin.Contract
{
    /// <summary>
    /// The validator of the DC count sheets, with the check of a batch input of count lines.
    /// </summary>
    public interface IDCValidator : ISheetValidator<t_im_check_master, t_im_check_detail>
    {
        /// <summary>
        /// Before count lines are added in a batch: param holds the batch number under "checkNo",
        /// which must name a count batch (t_im_check_init) that is not yet approved.
        /// </summary>
        bool ValidateBeforeBatchInputDetails(Dictionary<string, object> param, ref string err);
    }
}
