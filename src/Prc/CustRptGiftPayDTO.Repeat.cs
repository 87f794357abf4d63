using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// One row of the gift card payment report. Property names must equal the query's column
    /// aliases so the columns map by name.
    /// </summary>
    public class CustRptGiftPayDTO : BaseReportDTO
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
        /// 流水号
        /// </summary>
        public string flow_no { get; set; }

        /// <summary>
        /// 操作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 销售发生金额
        /// </summary>
        public decimal? sale_amount { get; set; }

        /// <summary>
        /// 销售方式
        /// </summary>
        public string sell_way { get; set; }

        /// <summary>
        /// Signed amount in the base currency: negative for returns and change, 0 for gifts and for
        /// GIF returns, scaled by coin_rate.
        /// </summary>
        public decimal? pay_amount { get; set; }

        /// <summary>
        /// 支付方式名称
        /// </summary>
        public string pay_name { get; set; }

        /// <summary>
        /// 折算率
        /// </summary>
        public decimal? coin_rate { get; set; }

        /// <summary>
        /// 储值卡号
        /// </summary>
        public string pay_card { get; set; }

        /// <summary>
        /// 会员编码
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 会员姓名
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 操作人编码
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 操作人名称
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 凭证号
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 门店业态编码
        /// </summary>
        public string branch_clsno { get; set; }

        /// <summary>
        /// 门店业态名称
        /// </summary>
        public string branch_clsname { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 自用字段
        /// </summary>
        public string other1 { get; set; }
        /// <summary>
        /// 随机订单号
        /// </summary>
        public string rdm_no { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 赠送日期
        /// </summary>
        public string send_date { get; set; }
    }


}
