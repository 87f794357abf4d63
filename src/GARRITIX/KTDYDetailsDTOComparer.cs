using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Common;
namespace EVMETOR.ESHOP5.Application.GARRITIX {
    /// <summary>
    /// 单据明细去重。之前的后台逻辑使用.distinct()处理，但是会出现类实例引用地址不同判定为不相等的问题，故改用LINQ扩展方法形式实现。
    /// </summary>
    public class KTDYDetailsDTOComparer : IEqualityComparer<DYKTDetailDTO> {
        /// <summary>
        /// Two details are equal when their flow_id values match; a null x or y throws here.
        /// </summary>
        public bool Equals(DYKTDetailDTO x, DYKTDetailDTO y) {
            return x.flow_id == y.flow_id;
        }
        /// <summary>
        /// The hash comes from flow_id, so equal-flow_id details always share a hash.
        /// </summary>
        public int GetHashCode(DYKTDetailDTO obj) {
            return obj.flow_id == null ? 0 : obj.flow_id.GetHashCode();
        }
    }
}
