using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One report row per store format, store and date, with each payment method's takings held in
    /// its own nullable column. The date is kept as a string, so sorting and comparing go by text,
    /// not by calendar value.
    /// </summary>
    public class RptSaleDailyDateDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店业态编号
        /// </summary>
        public string branch_clsno { get; set; }
        /// <summary>
        /// 门店业态名称
        /// </summary>
        public string branch_clsname { get; set; }
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 日期
        /// </summary>
        public string oper_date { get; set; }
        /// <summary>
        /// 交易现金RMB
        /// </summary>
        public decimal? sale_cash_RMB { get; set; }

        /// <summary>
        /// 交易现金HKD
        /// </summary>
        public decimal? sale_cash_HKD { get; set; }

        /// <summary>
        /// 交易现金USD
        /// </summary>
        public decimal? sale_cash_USD { get; set; }
        /// <summary>
        /// 交易TT(银联卡支付)
        /// </summary>
        public decimal? sale_bill_RMB { get; set; }

        /// <summary>
        /// 交易银行卡
        /// </summary>
        public decimal? sale_card_BANK { get; set; }

        /// <summary>
        /// 交易储值卡(余额支付)
        /// </summary>
        public decimal? sale_card_SAV { get; set; }
        /// <summary>
        /// 交易储值卡
        /// </summary>
        public decimal? sale_card_SAV1 { get; set; }
        /// <summary>
        /// 交易积分
        /// </summary>
        public decimal? sale_card_SHP { get; set; }
        /// <summary>
        /// 交易优惠券
        /// </summary>
        public decimal? sale_card_VIP { get; set; }

        /// <summary>
        /// 交易微信支付
        /// </summary>
        public decimal? sale_cash_GZH { get; set; }

        /// <summary>
        /// 交易港币折人民币
        /// </summary>
        public decimal? sale_cash_GHK { get; set; }
        /// <summary>
        /// 零钱充值
        /// </summary>
        public decimal? sale_CHG { get; set; }
        /// <summary>
        /// 其他支付方式
        /// </summary>
        public decimal? other_payway { get; set; }
        /// <summary>
        /// 交易现金RMB
        /// </summary>
        public decimal? trade_cash_RMB { get; set; }
        /// <summary>
        /// 应收金额
        /// </summary>
        public decimal? sum_pay_RMB { get; set; }
        /// <summary>
        /// 应收金额
        /// </summary>
        public decimal? sum_pay_RMB_CONVERT { get; set; }
        /// <summary>
        /// 实收金额
        /// </summary>
        public decimal? sum_pay_sj { get; set; }
        /// <summary>
        /// 微信支付
        /// </summary>
        public decimal? sale_wzf { get; set; }
        /// <summary>
        /// 支付宝支付
        /// </summary>
        public decimal? sale_zfb { get; set; }
        /// <summary>
        /// 微信支付
        /// </summary>
        public decimal? sale_wxf { get; set; }
        /// <summary>
        /// 调整金额
        /// </summary>
        public decimal? sale_cash_djf { get; set; }
        /// <summary>
        /// These amounts have no summary and are nullable like those above. Null means no value,
        /// which is not the same as zero. Lifted addition returns null when any operand is null, so
        /// 10m + null is null. A total built from these columns needs ?? 0 on each one. LINQ Sum,
        /// by contrast, skips null values.
        /// </summary>
        public decimal? sale_swx { get; set; }
        public decimal? sale_szf { get; set; }
        public decimal? sale_spay_swx { get; set; }
        public decimal? sale_spay_szf { get; set; }
        public decimal? sale_spay_sup { get; set; }
        public decimal? sale_bd { get; set; }
        public decimal? sale_dz { get; set; }
        public decimal? sale_el { get; set; }
        public decimal? sale_jd { get; set; }
        public decimal? sale_mt { get; set; }


    }
}
