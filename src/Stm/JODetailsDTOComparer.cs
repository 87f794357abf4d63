/*
 * Treats two outbound-sheet detail DTOs as equal when their flow_id values match, so hashing
 * collections and Distinct key details by flow_id alone.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Stm
{
  /// <summary>
  /// 出库单的流水号比较
  /// </summary>
  public class JODetailsDTOComparer : IEqualityComparer<JODetailDTO>
  {
    #region Implementation of IEqualityComparer<in JODetailDTO>

    public bool Equals(JODetailDTO x, JODetailDTO y)
    {
      return x.flow_id == y.flow_id;
    }

    public int GetHashCode(JODetailDTO obj)
    {
      // Hashes only flow_id, matching Equals, so equal details always land in the same bucket.
      return obj.flow_id.GetHashCode();
    }

    #endregion
  }
}
