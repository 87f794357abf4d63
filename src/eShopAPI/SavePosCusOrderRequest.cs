using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// Carries three independent lists, and nothing in this type keeps them consistent.
    /// saleFlowParam and payFlowParam rows both hold flow_id, flow_no and branch_no, which is the
    /// only key they share. cusOrderParam has no flow or branch field at all, so an order row
    /// cannot be tied to its sale rows from this data alone. In saleFlowParam only flow_id is
    /// non-nullable; prices, quantity, money, discount and dates are nullable, so an absent value
    /// stays distinct from zero. payFlowParam is the reverse. Its sale_amount, coin_rate,
    /// pay_amount and oper_date are value types, so an unset amount reads as 0 and an unset
    /// oper_date as DateTime.MinValue. A list that is not supplied is null, which is not the same
    /// as an empty list.
    /// </summary>
    public class SavePosCusOrderRequest : ApiRequest
    {
        /// <summary>
        /// 销售流水
        /// </summary>
        public List<saleFlowParam> dtSaleFlow { get; set; }
        /// <summary>
        /// 客户预订单
        /// </summary>
        public List<cusOrderParam> dtCusOrder { get; set; }
        /// <summary>
        /// 付款流水
        /// </summary>
        public List<payFlowParam> dtPayFlow { get; set; }
    }

    /// <summary>
    /// 销售流水
    /// </summary>
    public class saleFlowParam
    {
        /// <summary>
        /// 流水标识
        /// </summary>
        public decimal flow_id { get; set; }
        /// <summary>
        /// 流水单号
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 发生店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 货号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 原价
        /// </summary>
        public decimal? source_price { get; set; }
        /// <summary>
        /// 售价
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 销量
        /// </summary>
        public decimal? sale_qnty { get; set; }
        /// <summary>
        /// 销售额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 销售方式
        /// </summary>
        public string sell_way { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 营业员
        /// </summary>
        public string sale_man { get; set; }
        /// <summary>
        /// 小票机号
        /// </summary>
        public string counter_no { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal? pref_amt { get; set; }
        /// <summary>
        /// 进货价
        /// </summary>
        public decimal? in_price { get; set; }
        /// <summary>
        /// 专柜标志
        /// </summary>
        public string spec_flag { get; set; }
        /// <summary>
        /// 卡号ID
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        public DateTime? produce_date { get; set; }
        /// <summary>
        /// 到期日期
        /// </summary>
        public DateTime? valid_date { get; set; }
    }
    /// <summary>
    /// 客户预订单
    /// </summary>
    public class cusOrderParam
    {      
        /// <summary>
        /// 客户编号
        /// </summary>
        public string cust_no { get; set; }
        /// <summary>
        /// 客户姓名
        /// </summary>
        public string cust_name { get; set; }
        /// <summary>
        /// 客户地址
        /// </summary>
        public string cust_addr { get; set; }
        /// <summary>
        /// 客户电话
        /// </summary>
        public string cust_tel { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? order_amt { get; set; }
        /// <summary>
        /// 交货日期
        /// </summary>
        public DateTime? out_date { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
    /// <summary>
    /// 付款流水
    /// </summary>
    public class payFlowParam
    {
        /// <summary>
        /// 流水表标识
        /// </summary>
        public decimal flow_id { get; set; }
        /// <summary>
        /// 流水单号
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 需收款金额
        /// </summary>
        public decimal sale_amount {  get; set; }
        /// <summary>
        /// 发生店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 付款方式
        /// </summary>
        public string pay_way { get; set; }
        /// <summary>
        /// 销售方式
        /// </summary>
        public string sell_way { get; set; }
        /// <summary>
        /// 付款币种
        /// </summary>
        public string coin_no { get; set; }
        /// <summary>
        /// 兑换比率
        /// </summary>
        public decimal coin_rate { get; set; }
        /// <summary>
        /// 收款金额
        /// </summary>
        public decimal pay_amount { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        public DateTime oper_date { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 小票机号
        /// </summary>
        public string counter_no { get; set; }
        /// <summary>
        /// 营业员
        /// </summary>
        public string sale_man { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
}
