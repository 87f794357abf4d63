/*
 * Holds one row of a per-branch month-on-month report. For each branch it carries a set of counts
 * and money totals, and each figure is paired with a growth-rate value in a property whose name
 * ends in "basis". Every property is a plain get/set over a private backing field, with no
 * validation, rounding or computation, so each value is exactly what the code that fills the
 * object assigns. All figures are nullable, which lets a row tell an unset or absent figure (null)
 * apart from a real zero.
 */
using System;
using System.ComponentModel.DataAnnotations;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Inherits BaseReportDTO, so any members declared there travel with each row alongside the
    /// branch figures below.
    /// </summary>
    public class RptMonthOnMonthBasisBranchDTO : BaseReportDTO
    {/// <summary>
        /// 门店编号
        /// </summary>
        private string _branchNo;
        /// <summary>
        /// The branch number and name are the only non-numeric fields; both are strings and stay
        /// null until assigned.
        /// </summary>
        public string branch_no
        {
            get { return this._branchNo; }
            set { this._branchNo = value; }
        }
        /// <summary>
        /// 门店名称
        /// </summary>
        private string _branchName;
        public string branch_name
        {
            get { return this._branchName; }
            set { this._branchName = value; }
        }
        /// <summary>
        /// 新会员数量
        /// </summary>
        private System.Nullable<int> _newVips;
        /// <summary>
        /// Counts in this class use int? while money totals and growth rates use decimal?, so a
        /// count assigned here cannot carry a fractional part.
        /// </summary>
        public System.Nullable<int> new_vips
        {
            get { return this._newVips; }
            set { this._newVips = value; }
        }
        /// <summary>
        /// 新会员数量 环比增长率
        /// </summary>
        private System.Nullable<decimal> _newVipsBasis;
        /// <summary>
        /// Each growth-rate property is set independently of the figure it belongs to; nothing here
        /// derives it from new_vips, so the two can disagree if the caller sets only one. The scale
        /// (for example 0.25 versus 25 for a quarter increase) is whatever the caller stores.
        /// </summary>
        public System.Nullable<decimal> new_vipsbasis
        {
            get { return this._newVipsBasis; }
            set { this._newVipsBasis = value; }
        }
        /// <summary>
        /// 发券总数量
        /// </summary>
        private System.Nullable<int> _giftSums;
        /// <summary>
        /// gift_sums counts issued coupons, while sendgift_amount holds their money total; the two
        /// are separate properties, each with its own growth rate.
        /// </summary>
        public System.Nullable<int> gift_sums
        {
            get { return this._giftSums; }
            set { this._giftSums = value; }
        }
        /// <summary>
        /// 发券总数量 环比增长率
        /// </summary>
        private System.Nullable<decimal> _giftSumsBasis;
        public System.Nullable<decimal> gift_sumsbasis
        {
            get { return this._giftSumsBasis; }
            set { this._giftSumsBasis = value; }
        }
        /// <summary>
        /// 发放总额
        /// </summary>
        private System.Nullable<decimal> _sendgiftAmount;
        public System.Nullable<decimal> sendgift_amount
        {
            get { return this._sendgiftAmount; }
            set { this._sendgiftAmount = value; }
        }
        /// <summary>
        /// 发放总额 环比增长率
        /// </summary>
        private System.Nullable<decimal> _sendgiftAmountBasis;
        public System.Nullable<decimal> sendgift_amountbasis
        {
            get { return this._sendgiftAmountBasis; }
            set { this._sendgiftAmountBasis = value; }
        }
        /// <summary>
        /// 券使用数量
        /// </summary>
        private System.Nullable<int> _giftNums;
        /// <summary>
        /// Usage figures for all coupons here are kept apart from the member-only coupon usage
        /// figures below; the class does not check that the member figures stay within the overall
        /// ones.
        /// </summary>
        public System.Nullable<int> gift_nums
        {
            get { return this._giftNums; }
            set { this._giftNums = value; }
        }
        /// <summary>
        /// 券使用数量 环比增长率
        /// </summary>
        private System.Nullable<decimal> _giftNumsBasis;
        public System.Nullable<decimal> gift_numsbasis
        {
            get { return this._giftNumsBasis; }
            set { this._giftNumsBasis = value; }
        }
        /// <summary>
        /// 券使用金额
        /// </summary>
        private System.Nullable<decimal> _giftAmount;
        public System.Nullable<decimal> gift_amount
        {
            get { return this._giftAmount; }
            set { this._giftAmount = value; }
        }
        /// <summary>
        /// 券使用金额 环比增长率
        /// </summary>
        private System.Nullable<decimal> _giftAmountBasis;
        public System.Nullable<decimal> gift_amountbasis
        {
            get { return this._giftAmountBasis; }
            set { this._giftAmountBasis = value; }
        }
        /// <summary>
        /// 会员券使用数量
        /// </summary>
        private System.Nullable<int> _vipgiftNums;
        public System.Nullable<int> vipgift_nums
        {
            get { return this._vipgiftNums; }
            set { this._vipgiftNums = value; }
        }
        /// <summary>
        /// 会员券使用数量 环比增长率
        /// </summary>
        private System.Nullable<decimal> _vipgiftNumsBasis;
        public System.Nullable<decimal> vipgift_numsbasis
        {
            get { return this._vipgiftNumsBasis; }
            set { this._vipgiftNumsBasis = value; }
        }
        /// <summary>
        /// 会员券使用总额
        /// </summary>
        private System.Nullable<decimal> _vipgiftAmount;
        public System.Nullable<decimal> vipgift_amount
        {
            get { return this._vipgiftAmount; }
            set { this._vipgiftAmount = value; }
        }
        /// <summary>
        /// 会员券使用总额 环比增长率
        /// </summary>
        private System.Nullable<decimal> _vipgiftAmountBasis;
        public System.Nullable<decimal> vipgift_amountbasis
        {
            get { return this._vipgiftAmountBasis; }
            set { this._vipgiftAmountBasis = value; }
        }
        /// <summary>
        /// 月销售额
        /// </summary>
        private System.Nullable<decimal> _monthAmount;
        /// <summary>
        /// month_amount and sale_amount are two separate sales totals with their own growth rates;
        /// nothing here relates one to the other.
        /// </summary>
        public System.Nullable<decimal> month_amount
        {
            get { return this._monthAmount; }
            set { this._monthAmount = value; }
        }
        /// <summary>
        /// 月销售额 环比增长率
        /// </summary>
        private System.Nullable<decimal> _monthAmountBasis;
        public System.Nullable<decimal> month_amountbasis
        {
            get { return this._monthAmountBasis; }
            set { this._monthAmountBasis = value; }
        }
        /// <summary>
        /// 实际销售额
        /// </summary>
        private System.Nullable<decimal> _saleAmount;
        public System.Nullable<decimal> sale_amount
        {
            get { return this._saleAmount; }
            set { this._saleAmount = value; }
        }
        /// <summary>
        /// 实际销售额 环比增长率
        /// </summary>
        private System.Nullable<decimal> _saleAmountBasis;
        /// <summary>
        /// A null growth rate stays null on read, so consumers must handle the missing case rather
        /// than assume zero.
        /// </summary>
        public System.Nullable<decimal> sale_amountbasis
        {
            get { return this._saleAmountBasis; }
            set { this._saleAmountBasis = value; }
        }
    }
}
