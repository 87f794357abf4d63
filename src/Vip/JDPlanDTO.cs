/*
 * Holds one plan record as a flat set of public read-write properties, on top of whatever
 * BaseEntityDTO supplies. Each property passes straight through to its own private field, with no
 * checks, conversion or derived values. Because of that, the type keeps no rules of its own, and
 * callers must keep related fields consistent. The public properties use snake_case names, while
 * the backing fields use camelCase.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Domain;
    using System;

    /// <summary>
    /// Every string property reads as null until it is set, and no setter rejects null, empty or
    /// over-long values.
    /// </summary>
    public class JDPlanDTO : BaseEntityDTO
    {
        private string planNo;
        private string planName;
        private string planMemo;
        /// <summary>
        /// A non-nullable DateTime that is never assigned reads as DateTime.MinValue, not null, so
        /// callers cannot tell "unset" from a real value here.
        /// </summary>
        private System.DateTime beginDate;
        /// <summary>
        /// Nothing compares this value with beginDate, so an end earlier than the begin is stored
        /// as given.
        /// </summary>
        private System.DateTime endDate;
        private string vipType;
        private string vipTypeName;
        /// <summary>
        /// approveFlag and isApprove are separate fields, and writing one never changes the other;
        /// for example, setting is_approve to true leaves approve_flag as it was.
        /// </summary>
        private string approveFlag;
        private bool isApprove;
        private bool isStop;
        /// <summary>
        /// Nullable, so null can stand for "no value", unlike the non-nullable DateTime fields in
        /// this class.
        /// </summary>
        private System.Nullable<System.DateTime> stopDate;
        private string stopMan;
        private string stopManName;
        private string operMan;
        private string operManName;
        /// <summary>
        /// Nullable like stopDate; a null here is kept as null rather than being replaced by a
        /// default date.
        /// </summary>
        private System.Nullable<System.DateTime> confirmDate;
        private string confirmMan;
        private string confirmManName;
        /// <summary>
        /// Non-nullable like beginDate, so it defaults to DateTime.MinValue when never assigned.
        /// </summary>
        private System.DateTime operDate;
        public string plan_no
        {
            get
            {
                return this.planNo;
            }
            set
            {
                this.planNo = value;
            }
        }
        public string plan_name
        {
            get
            {
                return this.planName;
            }
            set
            {
                this.planName = value;
            }
        }
        public string plan_memo
        {
            get
            {
                return this.planMemo;
            }
            set
            {
                this.planMemo = value;
            }
        }
        public System.DateTime begin_date
        {
            get
            {
                return this.beginDate;
            }
            set
            {
                this.beginDate = value;
            }
        }
        public System.DateTime end_date
        {
            get
            {
                return this.endDate;
            }
            set
            {
                this.endDate = value;
            }
        }
        public string vip_type
        {
            get
            {
                return this.vipType;
            }
            set
            {
                this.vipType = value;
            }
        }
        public string vip_type_name
        {
            get
            {
                return this.vipTypeName;
            }
            set
            {
                this.vipTypeName = value;
            }
        }
        public string approve_flag
        {
            get
            {
                return this.approveFlag;
            }
            set
            {
                this.approveFlag = value;
            }
        }
        public bool is_approve
        {
            get
            {
                return this.isApprove;
            }
            set
            {
                this.isApprove = value;
            }
        }
        public bool is_stop
        {
            get
            {
                return this.isStop;
            }
            set
            {
                this.isStop = value;
            }
        }
        /// <summary>
        /// The class keeps no link between stop_date and is_stop, so is_stop true with a null
        /// stop_date is accepted.
        /// </summary>
        public System.Nullable<System.DateTime> stop_date
        {
            get
            {
                return this.stopDate;
            }
            set
            {
                this.stopDate = value;
            }
        }
        /// <summary>
        /// stop_man and stop_man_name are independent strings; updating one leaves the other stale
        /// unless the caller sets both.
        /// </summary>
        public string stop_man
        {
            get
            {
                return this.stopMan;
            }
            set
            {
                this.stopMan = value;
            }
        }
        public string stop_man_name
        {
            get
            {
                return this.stopManName;
            }
            set
            {
                this.stopManName = value;
            }
        }
        public string oper_man
        {
            get
            {
                return this.operMan;
            }
            set
            {
                this.operMan = value;
            }
        }
        public string oper_man_name
        {
            get
            {
                return this.operManName;
            }
            set
            {
                this.operManName = value;
            }
        }
        /// <summary>
        /// The class keeps no link between confirm_date and is_approve or approve_flag; each is set
        /// on its own.
        /// </summary>
        public System.Nullable<System.DateTime> confirm_date
        {
            get
            {
                return this.confirmDate;
            }
            set
            {
                this.confirmDate = value;
            }
        }
        public string confirm_man
        {
            get
            {
                return this.confirmMan;
            }
            set
            {
                this.confirmMan = value;
            }
        }
        public string confirm_man_name
        {
            get
            {
                return this.confirmManName;
            }
            set
            {
                this.confirmManName = value;
            }
        }
        public System.DateTime oper_date
        {
            get
            {
                return this.operDate;
            }
            set
            {
                this.operDate = value;
            }
        }
    }
}
