using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Attributes;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Package order row. Its money fields are plain decimals with no Precision attribute, unlike
    /// JiCiPackageMasterDTO.
    /// </summary>
    public class JiCiPackageOrderDTO : BaseEntityDTO
    {
        public string package_no { get; set; }

        /// <summary>
        /// 套餐类型
        /// </summary>
        public string package_type { get; set; }

        /// <summary>
        /// 套餐名称
        /// </summary>
        public string package_name { get; set; }

        /// <summary>
        /// 次卡服务总金额
        /// </summary>
        public decimal consum_amt { get; set; }

        /// <summary>
        /// 店号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 停用标志
        /// </summary>
        public string stop_flag { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 销售总金额
        /// </summary>
        /// 
        public decimal sale_amt { get; set; }

        /// <summary>
        /// 方式
        /// </summary>
        public string pack_way { get; set; }

        /// <summary>
        /// 是否需要审核
        /// </summary>
        public string approve_flag { get; set; }
    }
}
