using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售员小票汇总分析 报表
    /// </summary>
    public class RptCustomerConsumeSaleManTotalDTO : BaseReportDTO
    {
        /// <summary>
        /// 营业员编码
        /// </summary>
        public string sale_id { get; set; }

        /// <summary>
        /// 营业员名称
        /// </summary>
        public string sale_name { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? pos_amt { get; set; }

        /// <summary>
        /// 小票数
        /// </summary>
        public int? pos_qty { get; set; }

        /// <summary>
        /// 会员小票数
        /// </summary>
        public int? vip_pos_qty { get; set; }

        /// <summary>
        /// 小票总数
        /// </summary>
        public int? sum_qty { get; set; }

        /// <summary>
        /// 销售总金额
        /// </summary>
        public decimal? sum_amt { get; set; }

        /// <summary>
        /// 连带率
        /// </summary>
        public decimal? joint_rate { get; set; }

        /// <summary>
        /// 金额占比
        /// </summary>
        public decimal? amt_rate { get; set; }

        /// <summary>
        /// 小票占比
        /// </summary>
        public decimal? qty_rate { get; set; }

        /// <summary>
        /// 客单价
        /// </summary>
        public decimal? avg_price { get; set; }
    }
}
