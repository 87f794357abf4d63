using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售流水 报表：微信销售流水的各列（WeiXin.RptSaleFlowDTO），加上门店销售流水另外查出的列
    /// </summary>
    public class RptSaleFlowDTO : WeiXin.RptSaleFlowDTO
    {
        /// <summary>
        /// 行号
        /// </summary>
        public decimal? flow_id { get; set; }

        /// <summary>
        /// 付款方式
        /// </summary>
        public string pay_way { get; set; }

        /// <summary>
        /// 券号
        /// </summary>
        public string giftcert_no { get; set; }

        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? not_tax_amt { get; set; }

        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt { get; set; }

        /// <summary>
        /// 税率
        /// </summary>
        public decimal? sale_tax { get; set; }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal? discount_amt { get; set; }

        /// <summary>
        /// 商品主供应商
        /// </summary>
        public string item_supcust { get; set; }

        /// <summary>
        /// 商品串码
        /// </summary>
        public string item_sn { get; set; }

        /// <summary>
        /// 商品属性7
        /// </summary>
        public string pro_code7 { get; set; }

        /// <summary>
        /// 商品属性8
        /// </summary>
        public string pro_code8 { get; set; }

        /// <summary>
        /// 商品属性9
        /// </summary>
        public string pro_code9 { get; set; }

        /// <summary>
        /// 英文名称
        /// </summary>
        public string item_englishname { get; set; }

        /// <summary>
        /// 兑换单号
        /// </summary>
        public string rdm_no { get; set; }

        /// <summary>
        /// 加工加价
        /// </summary>
        public decimal? maf_add_price { get; set; }

        /// <summary>
        /// 加工说明
        /// </summary>
        public string maf_price_memo { get; set; }

        /// <summary>
        /// 记录单号
        /// </summary>
        public string record_no { get; set; }
    }
}
