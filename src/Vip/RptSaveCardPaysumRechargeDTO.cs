using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 储值卡充值统计 
    /// </summary>
    public class RptSaveCardPaysumRechargeDTO : BaseReportDTO
    {
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 企业卡号
        /// </summary>
        public string card_no { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 归属门店
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 消费总计
        /// </summary>
        public decimal? consum_amt { get; set; }

        /// <summary>
        /// 实收总计
        /// </summary>
        public decimal? real_amt { get; set; }

        /// <summary>
        /// 当前储值卡余额
        /// </summary>
        public decimal? remain_amt { get; set; }

        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? send_amt { get; set; }

        /// <summary>
        /// 导购员号
        /// </summary>
        public string sale_id { get; set; }

        /// <summary>
        /// 导购员名
        /// </summary>
        public string sale_name { get; set; }

        /// <summary>
        /// 充值导购员
        /// </summary>
        public string recharge_sale_name { get; set; }

        /// <summary>
        /// 储值操作类型
        /// </summary>
        public string oper_des { get; set; }

        /// <summary>
        /// 操作员名
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 经办时间
        /// </summary>
        public string oper_date { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string pay_way { get; set; }

        /// <summary>
        /// 支付名称
        /// </summary>
        public string pay_name { get; set; }

        /// <summary>
        /// 售卡门店号
        /// </summary>
        public string fakabranch_no { get; set; }

        /// <summary>
        /// 卡种类型名称
        /// </summary>
        public string type_name { get; set; }

    }
}
