using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Attributes;
using EVMETOR.ESHOP5.Entity;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Stored service line belonging to a package. package_no links it to its header, and flow_id
    /// numbers the line.
    /// </summary>
    public class JiCiPackageDetailDTO : BaseEntityDTO
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public decimal flow_id { get; set; }

        /// <summary>
        /// 服务编号
        /// </summary>
        public string server_no { get; set; }

        /// <summary>
        /// 服务名称
        /// </summary>
        public string server_name { get; set; }

        /// <summary>
        /// 服务数量
        /// </summary>
        public decimal? server_qty { get; set; }

        /// <summary>
        /// 消费次数
        /// </summary>
        public int? consum_num { get; set; }

        /// <summary>
        /// Display text paired with consum_num.
        /// </summary>
        public string consum_name { get; set; }

        /// <summary>
        /// 会员服务金额
        /// </summary>
        public decimal? consum_amt { get; set; }

        /// <summary>
        /// 原会员服务金额
        /// </summary>
        public decimal? original_consum_amt { get; set; }

        /// <summary>
        /// 默认有效天数
        /// </summary>
        public DateTime? default_valid_date { get; set; }

        /// <summary>
        /// 卡种类
        /// </summary>
        public string card_type { get; set; }

        /// <summary>
        /// 卡种名称
        /// </summary>
        public string card_type_name { get; set; }

        /// <summary>
        /// 套餐编号
        /// </summary>
        public string package_no { get; set; }
    }
}
