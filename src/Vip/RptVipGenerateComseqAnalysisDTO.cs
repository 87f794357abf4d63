using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 营销小执行综合分析表返回对象
    /// </summary>
    public class RptVipGenerateComseqAnalysisDTO : BaseReportDTO
    {
        /// <summary>
        /// 执行单
        /// </summary>
        public int cond_id { get; set; }
        /// <summary>
        /// 柜组代码
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 柜组名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 营 业 额
        /// </summary>
        public decimal cust_amount { get; set; }
        /// <summary>
        /// 上期营 业 额
        /// </summary>
        public decimal cust_amount_last { get; set; }
        /// <summary>
        /// 营 业 额 环 比
        /// </summary>
        public decimal cust_amount_rate { get; set; }
        /// <summary>
        /// 营 业 数 量
        /// </summary>
        public decimal cust_qty { get; set; }
        /// <summary>
        /// 上期营 业 数 量
        /// </summary>
        public decimal cust_qty_last { get; set; }
        /// <summary>
        /// 营 业 数 量 环 比
        /// </summary>
        public decimal cust_qty_rate { get; set; }
        /// <summary>
        /// 小 票 数
        /// </summary>
        public decimal cust_num { get; set; }
        /// <summary>
        /// 上期小 票 数
        /// </summary>
        public decimal cust_num_last { get; set; }
        /// <summary>
        /// 小 票 数 环 比
        /// </summary>
        public decimal cust_num_rate { get; set; }
        /// <summary>
        /// 客 单 价
        /// </summary>
        public decimal? cust_price { get; set; }
        /// <summary>
        /// 上期客 单 价
        /// </summary>
        public decimal? cust_price_last { get; set; }
        /// <summary>
        /// 客 单 价 环 比
        /// </summary>
        public decimal? cust_price_rate { get; set; }
        /// <summary>
        /// 会 员 数
        /// </summary>
        public decimal vip_num { get; set; }
        /// <summary>
        /// 上期会 员 数
        /// </summary>
        public decimal vip_num_last { get; set; }
        /// <summary>
        /// 会 员 数 环 比
        /// </summary>
        public decimal vip_num_rate { get; set; }
        /// <summary>
        /// 会 员 消 费 单 数
        /// </summary>
        public decimal vip_ct_num { get; set; }
        /// <summary>
        /// 上期会 员 消 费 单 数
        /// </summary>
        public decimal vip_ct_num_last { get; set; }
        /// <summary>
        /// 会 员 消 费 单 数 环 比
        /// </summary>
        public decimal vip_ct_num_rate { get; set; }
        /// <summary>
        /// 非 会 员 消费 单 数
        /// </summary>
        public decimal nvip_ct_num { get; set; }
        /// <summary>
        /// 上期非 会 员 消费 单 数
        /// </summary>
        public decimal nvip_ct_num_last { get; set; }
        /// <summary>
        /// 非 会 员 消费 单 数 环 比
        /// </summary>
        public decimal nvip_ct_num_rate { get; set; }
        /// <summary>
        /// 会 员 消 费 额
        /// </summary>
        public decimal vip_amount { get; set; }
        /// <summary>
        /// 上期会 员 消 费 额
        /// </summary>
        public decimal vip_amount_last { get; set; }
        /// <summary>
        /// 会 员 消 费 额 环 比
        /// </summary>
        public decimal vip_amount_rate { get; set; }
        /// <summary>
        /// 非 会 员 消费 额
        /// </summary>
        public decimal notvip_amount { get; set; }
        /// <summary>
        /// 上期非 会 员 消费 额
        /// </summary>
        public decimal notvip_amount_last { get; set; }
        /// <summary>
        /// 非 会 员 消费 额 环 比
        /// </summary>
        public decimal notvip_amount_rate { get; set; }
        /// <summary>
        /// 会 员 消 费 数 量
        /// </summary>
        public decimal vip_cust_qty { get; set; }
        /// <summary>
        /// 上期会 员 消 费 数 量
        /// </summary>
        public decimal vip_cust_qty_last { get; set; }
        /// <summary>
        /// 会 员 消 费 数 量 环 比
        /// </summary>
        public decimal vip_cust_qty_rate { get; set; }
        /// <summary>
        /// 非 会 员 消费 数 量
        /// </summary>
        public decimal notvip_cust_qty { get; set; }
        /// <summary>
        /// 上期非 会 员 消费 数 量
        /// </summary>
        public decimal notvip_cust_qty_last { get; set; }
        /// <summary>
        /// 非 会 员 消费 数 量 环 比
        /// </summary>
        public decimal notvip_cust_qty_rate { get; set; }
        /// <summary>
        /// 会 员 客 单 价
        /// </summary>
        public decimal? vip_cust_price { get; set; }
        /// <summary>
        /// 上期会 员 客 单 价
        /// </summary>
        public decimal? vip_cust_price_last { get; set; }
        /// <summary>
        /// 会 员 客 单 价 环 比
        /// </summary>
        public decimal? vip_cust_price_rate { get; set; }
        /// <summary>
        /// 非 会 员 消费 客 单 价
        /// </summary>
        public decimal? notvip_cust_price { get; set; }
        /// <summary>
        /// 上期非 会 员 消费 客 单 价
        /// </summary>
        public decimal? notvip_cust_price_last { get; set; }
        /// <summary>
        /// 非 会 员 消费 客 单 价 环 比
        /// </summary>
        public decimal? notvip_cust_price_rate { get; set; }
    }
}
