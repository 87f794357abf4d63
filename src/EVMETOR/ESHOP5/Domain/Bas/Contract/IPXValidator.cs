using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Bas.Contract
{
    /// <summary>
    /// The validator of the PX price sheets, which also looks up the prices a sheet starts from.
    /// </summary>
    public interface IPXValidator : ISheetValidator<t_pc_price_flow_master, t_pc_price_flow_detail>
    {
        /// <summary>
        /// The purchase, wholesale and sale prices of the known items at the branch, in the
        /// order asked.
        /// </summary>
        List<PXPriceDTO> GetPXPriceList(List<string> itemNos, string branchNo);
    }
}
