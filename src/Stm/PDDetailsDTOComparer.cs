using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 门店盘点DTO相关比较器
    /// </summary>
    public class PDDetailsDTOComparer : IEqualityComparer<PDDetailDTO>
    {
        #region IEqualityComparer<T> implement interface
        /// <summary>
        /// 比较函数
        /// </summary>
        /// <param name="x">比较对象</param>
        /// <param name="y">比较对象</param>
        /// <returns>比较结果</returns>
        public bool Equals(PDDetailDTO x, PDDetailDTO y)
        {
            // Two details are equal when their flow_id matches, whatever the other fields hold.
            return x.flow_id == y.flow_id;
        }

        /// <summary>
        /// 获的一个键
        /// </summary>
        /// <param name="obj">获取对象</param>
        /// <returns>返回的一个key</returns>
        public int GetHashCode(PDDetailDTO obj)
        {
            // x or y being null throws in Equals and obj being null throws here.
            return obj.flow_id.GetHashCode();
        }
        #endregion
    }
}
