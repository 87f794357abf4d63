/*
 * Equality comparer for LliaoOutDetailDTO rows that treats two rows as equal when their flow_id
 * values match.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
   public  class LliaoOutDetailsDTOComparer : IEqualityComparer<LliaoOutDetailDTO>
    {
       /// <summary>
       /// Both arguments must be non-null; a null throws NullReferenceException.
       /// </summary>
       public bool Equals(LliaoOutDetailDTO x, LliaoOutDetailDTO y)
       {
           return x.flow_id == y.flow_id;
       }

       public int GetHashCode(LliaoOutDetailDTO obj)
       {
           return obj.ToString().GetHashCode();
       }
    }
}
