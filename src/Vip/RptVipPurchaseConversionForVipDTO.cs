using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员消费转化统计表传输类
    /// </summary>
    public class RptVipPurchaseConversionForVipDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 卡类型
        /// </summary>
        public string card_type { get; set; }
        /// <summary>
        /// 卡种类
        /// </summary>
        public string card_type_name { get; set; }
        /// <summary>
        /// 会员电话
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 导购
        /// </summary>
        public string sale_id { get; set; }
        /// <summary>
        /// 导购姓名
        /// </summary>
        public string sale_name { get; set; }
        /// <summary>
        /// 是否绑定openid
        /// </summary>
        public string openid { get; set; }
        /// <summary>
        /// 累计消费金额
        /// </summary>
        public decimal consum_amt { get; set; }
        /// <summary>
        /// 第一次购买日期
        /// </summary>
        public DateTime? saledate_one { get; set; }
        /// <summary>
        /// 第一次购买单号
        /// </summary>
        public string saleone_flowno { get; set; }
        /// <summary>
        /// 第一次购买金额
        /// </summary>
        public decimal? saleone_saleamt { get; set; }
        /// <summary>
        /// 第二次购买日期
        /// </summary>
        public DateTime? saledate_two { get; set; }
        /// <summary>
        /// 第二次购买单号
        /// </summary>
        public string saletwo_flowno { get; set; }
        /// <summary>
        /// 第二次购买金额
        /// </summary>
        public decimal? saletwo_saleamt { get; set; }
        /// <summary>
        /// 第三次购买日期
        /// </summary>
        public DateTime? saledate_three { get; set; }
        /// <summary>
        /// 第三次购买单号
        /// </summary>
        public string salethree_flowno { get; set; }
        /// <summary>
        /// 第三次购买金额
        /// </summary>
        public decimal? salethree_saleamt { get; set; }
        /// <summary>
        /// 第四次购买日期
        /// </summary>
        public DateTime? saledate_for { get; set; }
        /// <summary>
        /// 第四次购买单号
        /// </summary>
        public string salefour_flowno { get; set; }
        /// <summary>
        /// 第四次购买金额
        /// </summary>
        public decimal? salefour_saleamt { get; set; }
        /// <summary>
        /// 最后一次购买日期
        /// </summary>
        public DateTime? saledate_last { get; set; }
    }
}
