/*
 * Treats two LliaoBackDetailDTO records as equal when their flow_id values match, for collections
 * and LINQ calls that take an IEqualityComparer.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class LliaoBackDetailsDTOComparer : IEqualityComparer<LliaoBackDetailDTO>
    {
        public bool Equals(LliaoBackDetailDTO x, LliaoBackDetailDTO y)
        {
            // Both arguments must be non-null, since flow_id is read from each without a check.
            return x.flow_id == y.flow_id;
        }

        public int GetHashCode(LliaoBackDetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }
}
