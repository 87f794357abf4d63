/*
 * Holds the fields of a coupon sheet record as a plain mutable container: number, memo, date
 * range, type code, entry, confirmation and stop details, display name and status flags. Each
 * property is a direct get/set over its own private field, with no validation or cross-field
 * logic, so values come back exactly as set. Compared with VBOrderDTO it has no title, cycle,
 * amount or limit.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VSOrderDTO
    {
        #region 私有变量

        /// <summary>
        /// Fields that are never set keep C# defaults: null for strings, DateTime.MinValue for
        /// BeginDate, EndDate and OperDate, and false for both flags.
        /// </summary>
        private string sheetNo;
        private string sheetMemo;
        private DateTime beginDate;
        private DateTime endDate;
        private string vipType;
        private DateTime operDate;
        private string operMan;
        private DateTime? confirmDate;
        private string confirmMan;
        private DateTime? stopDate;
        private string stopMan;
        private string dayTypeName;
        private bool isApproved;
        private bool isStopped;

        #endregion

        /// <summary>
        /// 优惠券单号
        /// </summary>
        public string SheetNo
        {
            get { return sheetNo; }
            set { sheetNo = value; }
        }

        /// <summary>
        /// 单据列明
        /// </summary>
        public string SheetMemo
        {
            get { return sheetMemo; }
            set { sheetMemo = value; }
        }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime BeginDate
        {
            get { return beginDate; }
            // BeginDate is not compared with EndDate, so any pair is stored unchanged.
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
        /// 优惠券类型  N -- 新用户  A --不限  D -- 指定日期
        /// </summary>
        public string VipType
        {
            get { return vipType; }
            // Any string is accepted, not only the codes listed above.
            set { vipType = value; }
        }

        /// <summary>
        /// 领取单期
        /// </summary>
        public DateTime OperDate
        {
            get { return operDate; }
            set { operDate = value; }
        }

        /// <summary>
        /// 领取人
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
            // Nullable, so null can stand for not yet confirmed; nothing ties this date to
            // IsApproved.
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
            // Nullable like ConfirmDate; setting it to null does not reset IsStopped.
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

        /// <summary>
        /// 优惠券类型
        /// </summary>
        public string DayTypeName
        {
            get { return dayTypeName; }
            set { dayTypeName = value; }
        }

        public bool IsApproved
        {
            get { return isApproved; }
            // Set separately from ConfirmDate and StopDate; the class does not keep the flags and
            // the dates in step.
            set { isApproved = value; }
        }

        public bool IsStopped
        {
            get { return isStopped; }
            set { isStopped = value; }
        }
    }
}
