/*
 * Holds one row of a daily sales report broken down by branch: the branch class and branch as
 * strings, plus one nullable decimal per payment bucket or total. Each public property is a plain
 * get/set over a private backing field, with no validation or conversion. The property names
 * mirror snake_case aliases that the query in RptSaleDailyCasherAppService also produces, such as
 * sale_cash_RMB and sum_pay_RMB_CONVERT.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
   /// <summary>
   /// Adds only data members to BaseReportDTO. There is no constructor, so every amount starts as
   /// null, not zero.
   /// </summary>
   public class RptSaleDailyBranchDTO:BaseReportDTO
    {
        private string branchClsno;
        private string branchClsname;
        private string branchNo;
        private string branchName;
        /// <summary>
        /// Amounts are Decimal? so that null stays distinct from 0. Code that adds them must handle
        /// null, because lifted decimal arithmetic yields null if either operand is null.
        /// </summary>
        private Decimal? saleCashRmb;
        private Decimal? saleCashHkd;
        private Decimal? saleCashUsd;
        private Decimal? saleBillRmb;
        private Decimal? saleCardBank;
        private Decimal? saleCardSav;
        private Decimal? saleCardSav1;
        private Decimal? saleCardShp;
        private Decimal? saleCardVip;
        private Decimal? saleCashGzh;
        private Decimal? saleCashGhk;
        private Decimal? saleChg;
        private Decimal? otherPayway;
        private Decimal? kzPayway;
        private Decimal? tradeCashRmb;
        private Decimal? sumPayRmb;
        private Decimal? sumPayRmbConvert;
        private Decimal? sumPaySj;
        private Decimal? saleWzf;
        private Decimal? saleZfb;
        private Decimal? saleWxf;
        private Decimal? saleCashDjf;
        private Decimal? saleSwx;
        private Decimal? saleSzf;
        private Decimal? saleSpaySwx;
        private Decimal? saleSpaySzf;
        private Decimal? saleSpaySup;
        /// <summary>
        /// Property names keep the report column spelling, mixed case included, rather than the
        /// camelCase of the fields. Renaming one changes the public name that anything binding by
        /// name will see.
        /// </summary>
        public string branch_clsno { get => branchClsno; set => branchClsno = value; }
        public string branch_clsname { get => branchClsname; set => branchClsname = value; }
        public string branch_no { get => branchNo; set => branchNo = value; }
        public string branch_name { get => branchName; set => branchName = value; }
        public decimal? sale_cash_RMB { get => saleCashRmb; set => saleCashRmb = value; }
        public decimal? sale_cash_HKD { get => saleCashHkd; set => saleCashHkd = value; }
        public decimal? sale_cash_USD { get => saleCashUsd; set => saleCashUsd = value; }
        public decimal? sale_bill_RMB { get => saleBillRmb; set => saleBillRmb = value; }
        public decimal? sale_card_BANK { get => saleCardBank; set => saleCardBank = value; }
        public decimal? sale_card_SAV { get => saleCardSav; set => saleCardSav = value; }
        public decimal? sale_card_SAV1 { get => saleCardSav1; set => saleCardSav1 = value; }
        public decimal? sale_card_SHP { get => saleCardShp; set => saleCardShp = value; }
        public decimal? sale_card_VIP { get => saleCardVip; set => saleCardVip = value; }
        public decimal? sale_cash_GZH { get => saleCashGzh; set => saleCashGzh = value; }
        public decimal? sale_cash_GHK { get => saleCashGhk; set => saleCashGhk = value; }
        public decimal? sale_CHG { get => saleChg; set => saleChg = value; }
        public decimal? other_payway { get => otherPayway; set => otherPayway = value; }
        public decimal? kz_payway { get => kzPayway; set => kzPayway = value; }
        public decimal? trade_cash_RMB { get => tradeCashRmb; set => tradeCashRmb = value; }
        /// <summary>
        /// These three totals sit beside the per-payment buckets above. The DTO neither computes
        /// nor cross-checks them, so each holds whatever value was assigned.
        /// </summary>
        public decimal? sum_pay_RMB { get => sumPayRmb; set => sumPayRmb = value; }
        public decimal? sum_pay_RMB_CONVERT { get => sumPayRmbConvert; set => sumPayRmbConvert = value; }
        public decimal? sum_pay_sj { get => sumPaySj; set => sumPaySj = value; }
        /// <summary>
        /// These are all lowercase here, while the cashier query aliases two of them as sale_ZFB
        /// and sale_WZF.
        /// </summary>
        public decimal? sale_wzf { get => saleWzf; set => saleWzf = value; }
        public decimal? sale_zfb { get => saleZfb; set => saleZfb = value; }
        public decimal? sale_wxf { get => saleWxf; set => saleWxf = value; }
        public decimal? sale_cash_djf { get => saleCashDjf; set => saleCashDjf = value; }
        public decimal? sale_swx { get => saleSwx; set => saleSwx = value; }
        public decimal? sale_szf { get => saleSzf; set => saleSzf = value; }
        public decimal? sale_spay_swx { get => saleSpaySwx; set => saleSpaySwx = value; }
        public decimal? sale_spay_szf { get => saleSpaySzf; set => saleSpaySzf = value; }
        public decimal? sale_spay_sup { get => saleSpaySup; set => saleSpaySup = value; }

    }
}
