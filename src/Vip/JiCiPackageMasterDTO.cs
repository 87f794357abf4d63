using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Attributes;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Package header record. package_id holds the package type code, and package_id_name is its
    /// display name.
    /// </summary>
    public class JiCiPackageMasterDTO : BaseEntityDTO
    {
        /// <summary>
        /// 单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 套餐编号
        /// </summary>
        public string package_no { get; set; }

        /// <summary>
        /// 套餐类型
        /// </summary>

        public string package_id { get; set; }

        /// <summary>
        /// 套餐类型名称
        /// </summary>

        public string package_id_name { get; set; }

        /// <summary>
        /// 套餐名称
        /// </summary>
        public string package_name { get; set; }

        /// <summary>
        /// 次卡服务总金额
        /// </summary>
        [Precision(16, 4)]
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
        [Precision(16, 4)]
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
