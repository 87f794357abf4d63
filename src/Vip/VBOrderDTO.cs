/*
 * Holds the fields of a plan record as a mutable data carrier with no behaviour of its own:
 * number, title, memo, date range, cycle, type code, entry, confirmation and stop details, display
 * names, amount and limit. Every property reads and writes its own private backing field directly.
 * Nothing is validated, converted or derived, and the properties share no state, so callers can
 * fill the object in any order.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VBOrderDTO
    {
        #region 私有变量

        /// <summary>
        /// Fields that are never set keep C# defaults: null for strings, DateTime.MinValue for
        /// non-nullable dates, 0 for decimals and false for flags.
        /// </summary>
        private string planNo;
        private string planName;
        private string planMemo;
        private DateTime beginDate;
        private DateTime endDate;
        private string weeks;
        private string vipType;
        private DateTime operDate;
        private string operMan;
        /// <summary>
        /// Confirmation and stop dates are nullable, so null can mark a missing confirmation or
        /// stop. BeginDate, EndDate and OperDate cannot be null.
        /// </summary>
        private DateTime? confirmDate;
        private string confirmMan;
        private DateTime? stopDate;
        private string stopMan;
        private string planTypeName;
        private string dayTypeName;
        private decimal discountValue;
        private decimal maxNum;
        private bool isApproved;
        private bool isStopped;

        #endregion

        /// <summary>
        /// 单据编号
        /// </summary>
        public string PlanNo
        {
            get { return planNo; }
            set { planNo = value; }
        }

        /// <summary>
        /// 活动标题
        /// </summary>
        public string PlanName
        {
            get { return planName; }
            set { planName = value; }
        }

        /// <summary>
        /// 活动说明
        /// </summary>
        public string PlanMemo
        {
            get { return planMemo; }
            set { planMemo = value; }
        }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime BeginDate
        {
            get { return beginDate; }
            // BeginDate is not checked against EndDate, so an inverted range is stored as given.
            set { beginDate = value; }
        }

        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime EndDate
        {
            get { return endDate; }
            set { endDate = value; }
        }

        /// <summary>
        /// 活动周期
        /// </summary>
        public string Weeks
        {
            get { return weeks; }
            // The cycle is kept as free text; no format is parsed or enforced here.
            set { weeks = value; }
        }

        /// <summary>
        /// 优惠券类型  N -- 新用户  A --不限  D -- 指定日期
        /// </summary>
        public string VipType
        {
            get { return vipType; }
            // The setter accepts any string, including null or codes other than those listed
            // above.
            set { vipType = value; }
        }

        /// <summary>
        /// 录入日期
        /// </summary>
        public DateTime OperDate
        {
            get { return operDate; }
            set { operDate = value; }
        }

        /// <summary>
        /// 录入人
        /// </summary>
        public string OperMan
        {
            get { return operMan; }
            set { operMan = value; }
        }

        /// <summary>
        /// 审核日期
        /// </summary>
        public DateTime? ConfirmDate
        {
            get { return confirmDate; }
            set { confirmDate = value; }
        }

        /// <summary>
        /// 审核人
        /// </summary>
        public string ConfirmMan
        {
            get { return confirmMan; }
            set { confirmMan = value; }
        }

        /// <summary>
        /// 停用日期
        /// </summary>
        public DateTime? StopDate
        {
            get { return stopDate; }
            set { stopDate = value; }
        }

        /// <summary>
        /// 停用人
        /// </summary>
        public string StopMan
        {
            get { return stopMan; }
            set { stopMan = value; }
        }

        public string PlanTypeName
        {
            get { return planTypeName; }
            set { planTypeName = value; }
        }

        public string DayTypeName
        {
            get { return dayTypeName; }
            set { dayTypeName = value; }
        }

        /// <summary>
        /// 优惠券金额
        /// </summary>
        public decimal DiscountValue
        {
            get { return discountValue; }
            // There is no sign or range check, so a negative amount is stored as given.
            set { discountValue = value; }
        }

        /// <summary>
        /// 最大领取数额
        /// </summary>
        public decimal MaxNum
        {
            get { return maxNum; }
            // Declared as decimal, so fractional values such as 2.5 are accepted; zero is the
            // value when unset.
            set { maxNum = value; }
        }

        public bool IsApproved
        {
            get { return isApproved; }
            // This flag is independent of ConfirmDate and ConfirmMan: setting it does not fill
            // them, and filling them does not set it.
            set { isApproved = value; }
        }

        public bool IsStopped
        {
            get { return isStopped; }
            // This flag is likewise independent of StopDate and StopMan, and nothing here keeps
            // the flag and those fields in step.
            set { isStopped = value; }
        }
    }
}
