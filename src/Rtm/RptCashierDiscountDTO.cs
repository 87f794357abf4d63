using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 收银员优惠汇总 报表
    /// </summary>
    public class RptCashierDiscountDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 收银员编码
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 收银员名称
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sum_qty { get; set; }

        /// <summary>
        /// 原价金额
        /// </summary>
        public decimal? source_amt { get; set; }

        /// <summary>
        /// 实收金额
        /// </summary>
        public decimal? real_amt { get; set; }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal? pre_amt { get; set; }

        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? give_amt { get; set; }
    }
}
