using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 积分换礼统计
    /// </summary>
    public class RptScoreGiftSumDTO : BaseReportDTO
    {
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public int? item_num { get; set; }
        /// <summary>
        /// 消费额
        /// </summary>
        public decimal? vip_num { get; set; }
        /// <summary>
        /// 会员号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 会员卡类型
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        ///手机
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 兑换金额
        /// </summary>
        public decimal? vip_cash { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string pay_type { get; set; }
    }
}
