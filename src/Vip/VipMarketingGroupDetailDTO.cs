/*
 * Plain data holder that pairs a group's master row with its list of filter rows.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipMarketingGroupDetailDTO
    {
        public List<VipMarketingGroupFiltersDTO> details { get; set; }
        public VipMarketingGroupDTO master { get; set; }
    }
}
