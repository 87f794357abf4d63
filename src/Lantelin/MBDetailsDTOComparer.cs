/*
 * Compares detail rows by flow_id alone, for any API that takes an IEqualityComparer of
 * MBDetailDTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;


namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MBDetailsDTOComparer : IEqualityComparer<MBDetailDTO>
    {
        public bool Equals(MBDetailDTO x, MBDetailDTO y)
        {
            // Throws if either argument is null.
            return x.flow_id == y.flow_id;
           
        }

        public int GetHashCode(MBDetailDTO obj)
        {
            return obj.ToString().GetHashCode();
            
        }

    }
}
