using EVMETOR.ESHOP5.Application.Core;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Application.Phone.Vip
{
    /// <summary>
    /// 按单(会员)
    /// </summary>
    public class MRptVipSaleDTO: BasePhoneReportDTO
    {
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 交易流水
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 实付金额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        ///商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? item_price { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal? number { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? item_amount { get; set; }
    }
}
