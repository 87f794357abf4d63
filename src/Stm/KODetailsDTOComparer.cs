using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 门店要货明细相关算法/比较器等操作
    /// </summary>
    public class KODetailsDTOComparer : System.Collections.Generic.IEqualityComparer<KODetailDTO> 
    {
        /// <summary>
        /// 比较依据
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(KODetailDTO x, KODetailDTO y)
        {
            // Two detail lines count as the same only when their flow_id values match; all other
            // fields are ignored. A null x or y throws, because the code reads flow_id from both
            // without a null check.
            return x.flow_id == y.flow_id;
        }

        /// <summary>
        /// 对象转换为哈希值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(KODetailDTO obj)
        {
            return obj.flow_id.GetHashCode();
        } 
    }
}
