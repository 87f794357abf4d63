/*
 * Treats two detail lines as equal exactly when their flow_id values are equal, and hashes by
 * flow_id to stay consistent.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    using System.Collections.Generic;

    public class TGDetailsDTOComparer:IEqualityComparer<TGDetailDTO>
    {
        public bool Equals(TGDetailDTO x, TGDetailDTO y)
        {
            return x.flow_id==y.flow_id;

        }


        public int GetHashCode(TGDetailDTO obj)
        {
            return obj.flow_id.GetHashCode();
                   
        }


    }
}
