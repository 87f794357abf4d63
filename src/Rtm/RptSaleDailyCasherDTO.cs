/*
 * Holds one report row: text identifiers and names for a branch class, a branch and an operator,
 * followed by a set of nullable decimal amounts, each labelled by a payment way, currency or
 * total. Every member is a property backed by a private field, with no logic in any getter or
 * setter, so values come back exactly as they were put in. Nothing here computes, checks or rounds
 * an amount. The sum fields are stored beside their parts rather than derived from them, and no
 * rule ties the two together.
 */
using System;
using System.Data.Sql;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Extends BaseReportDTO and adds only the fields below. No constructor is declared here, so
    /// every string and amount this class adds starts as null on a new instance.
    /// </summary>
    public class RptSaleDailyCasherDTO : BaseReportDTO
    {   

        /// <summary>
        /// The identifying fields are plain strings with no length, format or null checks, and an
        /// empty string and null stay distinct values.
        /// </summary>
        private System.String _branch_clsno;

        /// <summary>
        /// This property and every one below follow the same pattern: a direct read or write of the
        /// matching private field, with no notification or other side effect.
        /// </summary>
        public System.String branch_clsno
        {
            get { return _branch_clsno; }
            set { _branch_clsno = value; }
        }
        private System.String _branch_clsname;

        public System.String branch_clsname
        {
            get { return _branch_clsname; }
            set { _branch_clsname = value; }
        }
        private System.String _branch_no;

        public System.String branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }
        private System.String _branch_name;

        public System.String branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }
        private System.String _oper_id;

        public System.String oper_id
        {
            get { return _oper_id; }
            set { _oper_id = value; }
        }
        private System.String _oper_name;

        public System.String oper_name
        {
            get { return _oper_name; }
            set { _oper_name = value; }
        }
        /// <summary>
        /// From here on, each amount is a nullable decimal, so null (never assigned) stays distinct
        /// from 0 (assigned as zero). Code that adds these values must decide how to treat null,
        /// because in C# lifted addition 5 + null yields null rather than 5.
        /// </summary>
        private System.Decimal? _sale_cash_RMB;

        public System.Decimal? sale_cash_RMB
        {
            get { return _sale_cash_RMB; }
            set { _sale_cash_RMB = value; }
        }
        private System.Decimal? _sale_cash_HKD;

        public System.Decimal? sale_cash_HKD
        {
            get { return _sale_cash_HKD; }
            set { _sale_cash_HKD = value; }
        }
        private System.Decimal? _sale_cash_USD;

        public System.Decimal? sale_cash_USD
        {
            get { return _sale_cash_USD; }
            set { _sale_cash_USD = value; }
        }
        private System.Decimal? _sale_bill_RMB;

        public System.Decimal? sale_bill_RMB
        {
            get { return _sale_bill_RMB; }
            set { _sale_bill_RMB = value; }
        }
        private System.Decimal? _sale_card_BANK;

        public System.Decimal? sale_card_BANK
        {
            get { return _sale_card_BANK; }
            set { _sale_card_BANK = value; }
        }
        private System.Decimal? _sale_card_SAV;

        public System.Decimal? sale_card_SAV
        {
            get { return _sale_card_SAV; }
            set { _sale_card_SAV = value; }
        }
        private System.Decimal? _sale_card_SAV1;

        public System.Decimal? sale_card_SAV1
        {
            get { return _sale_card_SAV1; }
            set { _sale_card_SAV1 = value; }
        }
        private System.Decimal? _sale_card_SHP;

        public System.Decimal? sale_card_SHP
        {
            get { return _sale_card_SHP; }
            set { _sale_card_SHP = value; }
        }
        private System.Decimal? _sale_card_VIP;

        public System.Decimal? sale_card_VIP
        {
            get { return _sale_card_VIP; }
            set { _sale_card_VIP = value; }
        }
        private System.Decimal? _sale_cash_GZH;

        public System.Decimal? sale_cash_GZH
        {
            get { return _sale_cash_GZH; }
            set { _sale_cash_GZH = value; }
        }
        private System.Decimal? _sale_cash_GHK;

        public System.Decimal? sale_cash_GHK
        {
            get { return _sale_cash_GHK; }
            set { _sale_cash_GHK = value; }
        }
        private System.Decimal? _sale_cash_JiCi;

        public System.Decimal? sale_cash_JiCi
        {
            get { return _sale_cash_JiCi; }
            set { _sale_cash_JiCi = value; }
        }
        /// <summary>
        /// sale_CHG is stored as given with no sign rule, and this class never subtracts it from
        /// the other amounts.
        /// </summary>
        private System.Decimal? _sale_CHG;

        public System.Decimal? sale_CHG
        {
            get { return _sale_CHG; }
            set { _sale_CHG = value; }
        }
        /// <summary>
        /// other_payway is an independent field that is neither filled from nor checked against the
        /// named amounts around it.
        /// </summary>
        private System.Decimal? _other_payway;

        public System.Decimal? other_payway
        {
            get { return _other_payway; }
            set { _other_payway = value; }
        }
        private System.Decimal? _trade_cash_RMB;

        public System.Decimal? trade_cash_RMB
        {
            get { return _trade_cash_RMB; }
            set { _trade_cash_RMB = value; }
        }
        /// <summary>
        /// sum_pay_RMB is stored, not computed. If sale_cash_RMB is 100 and sale_card_BANK is 50,
        /// this field still reads whatever was last assigned, or null if nothing was.
        /// </summary>
        private System.Decimal? _sum_pay_RMB;

        public System.Decimal? sum_pay_RMB
        {
            get { return _sum_pay_RMB; }
            set { _sum_pay_RMB = value; }
        }
        /// <summary>
        /// No conversion happens here and this class holds no rate, so any value put in
        /// sum_pay_RMB_CONVERT must arrive already worked out.
        /// </summary>
        private System.Decimal? _sum_pay_RMB_CONVERT;

        public System.Decimal? sum_pay_RMB_CONVERT
        {
            get { return _sum_pay_RMB_CONVERT; }
            set { _sum_pay_RMB_CONVERT = value; }
        }
        /// <summary>
        /// sum_pay_sj is likewise a stored value with no link to the fields above it.
        /// </summary>
        private System.Decimal? _sum_pay_sj;

        public System.Decimal? sum_pay_sj
        {
            get { return _sum_pay_sj; }
            set { _sum_pay_sj = value; }
        }
        private System.Decimal? _sale_wzf;

        public System.Decimal? sale_wzf
        {
            get { return _sale_wzf; }
            set { _sale_wzf = value; }
        }
        private System.Decimal? _sale_zfb;

        public System.Decimal? sale_zfb
        {
            get { return _sale_zfb; }
            set { _sale_zfb = value; }
        }
        private System.Decimal? _sale_wxf;

        public System.Decimal? sale_wxf
        {
            get { return _sale_wxf; }
            set { _sale_wxf = value; }
        }
        private System.Decimal? _sale_cash_djf;

        public System.Decimal? sale_cash_djf
        {
            get { return _sale_cash_djf; }
            set { _sale_cash_djf = value; }
        }
        private System.Decimal? _sale_swx;

        public System.Decimal? sale_swx
        {
            get { return _sale_swx; }
            set { _sale_swx = value; }
        }
        private System.Decimal? _sale_szf;

        public System.Decimal? sale_szf
        {
            get { return _sale_szf; }
            set { _sale_szf = value; }
        }
        /// <summary>
        /// The sale_spay_ amounts are three separate fields with no shared total kept in step with
        /// them.
        /// </summary>
        private System.Decimal? _sale_spay_swx;

        public System.Decimal? sale_spay_swx
        {
            get { return _sale_spay_swx; }
            set { _sale_spay_swx = value; }
        }
        private System.Decimal? _sale_spay_szf;

        public System.Decimal? sale_spay_szf
        {
            get { return _sale_spay_szf; }
            set { _sale_spay_szf = value; }
        }
        private System.Decimal? _sale_spay_sup;

        public System.Decimal? sale_spay_sup
        {
            get { return _sale_spay_sup; }
            set { _sale_spay_sup = value; }
        }
        /// <summary>
        /// spay_sum is not derived from the sale_spay_ fields. For example, setting sale_spay_swx
        /// to 10 and sale_spay_szf to 20 leaves it null until it is assigned.
        /// </summary>
        private System.Decimal? _spay_sum;

        public System.Decimal? spay_sum
        {
            get { return _spay_sum; }
            set { _spay_sum = value; }
        }
        

    }
}
