using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 用于同一业务单据，进行带上条款等信息的时候，Merge那么多业务单据明细 时候的对比类
    /// </summary>
    public class ZIDetailsDTOComparer : IEqualityComparer<ZIDetailDTO>
    {
        /// <summary>
        /// 本次的比较就是因为需要支持带上进行条款，将不同明细
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(ZIDetailDTO x, ZIDetailDTO y)
        {
            // Two lines count as the same line whenever their flow_id values match, whatever else
            // differs, so a merge using this comparer treats them as one.
            return x.flow_id == y.flow_id; //如果能保持同一个对象就能保持同一条数据
        }

        public int GetHashCode(ZIDetailDTO obj)
        {
            return obj.flow_id.GetHashCode();
        }
    }
}
