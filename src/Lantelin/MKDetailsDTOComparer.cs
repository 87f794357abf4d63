using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// Comparer for comparing Mks by mk items
    /// </summary>
    public class MKDetailsDTOComparer : IEqualityComparer<MKDetailDTO>
    {
        /// <summary>
        /// 比较相等性
        /// </summary>
        /// <param name="x">比较对象</param>
        /// <param name="y">被比较对象</param>
        /// <returns>如果相等则返回真，否则返回假</returns>
        public bool Equals(MKDetailDTO x, MKDetailDTO y)
        {
            // Two lines are equal when their flow_id values match; null arguments are not handled
            // and would throw.
            return x.flow_id == y.flow_id;
        }
        /// <summary>
        /// 获取哈希编码
        /// </summary>
        /// <param name="obj">对象</param>
        /// <returns>哈希编码</returns>
        public int GetHashCode(MKDetailDTO obj)
        {
            // The hash comes from ToString rather than flow_id, so lines with equal flow_id may
            // land in different buckets and hash-based lookups can miss matches that Equals would
            // accept.
            return obj.ToString().GetHashCode();
        }

    }
}
