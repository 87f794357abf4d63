using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 收银员对账 报表（收银员、付款方式、营业员汇总）
    /// </summary>
    public class RptCashierBillCasherDTO : BaseReportDTO
    {
        /// <summary>
        /// 区域编码
        /// </summary>
        public string branch_clsno { get; set; }

        /// <summary>
        /// 区域名称
        /// </summary>
        public string branch_clsname { get; set; }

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
        /// 销售类型
        /// </summary>
        public string sell_way { get; set; }

        /// <summary>
        /// 付款方式名称
        /// </summary>
        public string pay_name { get; set; }

        /// <summary>
        /// 实收金额
        /// </summary>
        public decimal? real_amt { get; set; }

        /// <summary>
        /// 折合人民币金额
        /// </summary>
        public decimal? rmb_amt { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? ret_amt { get; set; }
    }
}
