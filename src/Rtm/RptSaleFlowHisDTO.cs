using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 历史销售流水 报表
    /// </summary>
    public class RptSaleFlowHisDTO : BaseReportDTO
    {
        /// <summary>
        /// 行号
        /// </summary>
        public decimal? flow_id { get; set; }

        /// <summary>
        /// 小票号
        /// </summary>
        public string flow_no { get; set; }

        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 特价类型
        /// </summary>
        public string spec_name { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 品牌编码
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 原价
        /// </summary>
        public decimal? source_price { get; set; }

        /// <summary>
        /// 原价金额
        /// </summary>
        public decimal? source_amt { get; set; }

        /// <summary>
        /// 售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 销售方式
        /// </summary>
        public string sell_way { get; set; }

        /// <summary>
        /// 进价
        /// </summary>
        public decimal? in_price { get; set; }

        /// <summary>
        /// 进价金额
        /// </summary>
        public decimal? in_amt { get; set; }

        /// <summary>
        /// 操作员编码
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 操作员名称
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 营业员编码
        /// </summary>
        public string sale_man { get; set; }

        /// <summary>
        /// 营业员名称
        /// </summary>
        public string sale_name { get; set; }

        /// <summary>
        /// 操作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 自编码
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string vip_no { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_no { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 供应商编码
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 类别编码
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 退货原因
        /// </summary>
        public string ret_memo { get; set; }

        /// <summary>
        /// 折扣
        /// </summary>
        public decimal? discount { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string item_barcode { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }

        /// <summary>
        /// 商品属性1
        /// </summary>
        public string pro_code1 { get; set; }

        /// <summary>
        /// 商品属性2
        /// </summary>
        public string pro_code2 { get; set; }

        /// <summary>
        /// 商品属性3
        /// </summary>
        public string pro_code3 { get; set; }

        /// <summary>
        /// 商品属性4
        /// </summary>
        public string pro_code4 { get; set; }

        /// <summary>
        /// 商品属性5
        /// </summary>
        public string pro_code5 { get; set; }

        /// <summary>
        /// 商品属性6
        /// </summary>
        public string pro_code6 { get; set; }

        /// <summary>
        /// 单号
        /// </summary>
        public string voucher_no { get; set; }
    }
}
