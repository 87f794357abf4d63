/*
 * Holds the header of a promotion plan: its identity, validity dates, applicable weekdays and
 * member types, and the records of who created, confirmed and stopped it. Every property simply
 * stores and returns its field. Start, end and operation dates are non-nullable, so an unset one
 * reads as DateTime.MinValue. Confirmation and stop dates are nullable, so null marks a step that
 * has not happened. The class does not check that begin_date is not after end_date, or that
 * confirm_man accompanies confirm_date.
 */
using System;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// MPlanMaster
    /// </summary>
    public class PlanMaster
    {
        private string _plan_no;
        private string _plan_name;
        private string _plan_memo;
        private DateTime _begin_date;
        private DateTime _end_date;
        private string _week;
        private string _vip_type;
        private DateTime _oper_date;
        private string _oper_man;
        private DateTime? _confirm_date;
        private string _confirm_man;
        private DateTime? _stop_date;
        private string _stop_man;
        private string _approve_flag;
        private string _rule_no;
        private string _range_flag;
        private string _oper_branch;

        /// <summary>
        /// 促銷單號
        /// </summary>
        public string plan_no
        {
            get { return _plan_no; }
            set { _plan_no = value; }
        }

        /// <summary>
        /// 促銷名稱
        /// </summary>
        public string plan_name
        {
            get { return _plan_name; }
            set { _plan_name = value; }
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string plan_memo
        {
            get { return _plan_memo; }
            set { _plan_memo = value; }
        }

        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime begin_date
        {
            // Non-nullable DateTime that defaults to DateTime.MinValue. Its time-of-day part is
            // kept as given, not truncated.
            get { return _begin_date; }
            set { _begin_date = value; }
        }

        /// <summary>
        /// 截止日期
        /// </summary>
        public DateTime end_date
        {
            // Stored independently of begin_date. An end earlier than the start is accepted here.
            get { return _end_date; }
            set { _end_date = value; }
        }

        /// <summary>
        /// 适用星期
        /// </summary>
        public string week
        {
            // The weekday selection is an unparsed string, and its encoding is left to the code
            // that reads it.
            get { return _week; }
            set { _week = value; }
        }

        /// <summary>
        /// 适用会员类别
        /// </summary>
        public string vip_type
        {
            get { return _vip_type; }
            set { _vip_type = value; }
        }

        /// <summary>
        /// 操作日期
        /// </summary>
        public DateTime oper_date
        {
            // Non-nullable, unlike confirm_date and stop_date, so an unset object still reports
            // DateTime.MinValue here.
            get { return _oper_date; }
            set { _oper_date = value; }
        }

        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_man
        {
            get { return _oper_man; }
            set { _oper_man = value; }
        }

        /// <summary>
        /// 审核日期
        /// </summary>
        public DateTime? confirm_date
        {
            // Nullable: null means not yet confirmed. Setting it does not change approve_flag or
            // confirm_man.
            get { return _confirm_date; }
            set { _confirm_date = value; }
        }

        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man
        {
            get { return _confirm_man; }
            set { _confirm_man = value; }
        }

        /// <summary>
        /// 终止日期
        /// </summary>
        public DateTime? stop_date
        {
            // Nullable. It is set separately from stop_man, with no rule that both are filled
            // together.
            get { return _stop_date; }
            set { _stop_date = value; }
        }

        /// <summary>
        /// 终止人
        /// </summary>
        public string stop_man
        {
            get { return _stop_man; }
            set { _stop_man = value; }
        }

        /// <summary>
        /// 审核标志
        /// </summary>
        public string approve_flag
        {
            // The flag is a string whose allowed values are not defined in this class.
            get { return _approve_flag; }
            set { _approve_flag = value; }
        }

        /// <summary>
        /// 规则编码
        /// </summary>
        public string rule_no
        {
            // Shares its name and type with PlanRule.rule_no, but no code here connects the two
            // objects.
            get { return _rule_no; }
            set { _rule_no = value; }
        }

        /// <summary>
        /// 适用范围
        /// </summary>
        public string range_flag
        {
            get { return _range_flag; }
            set { _range_flag = value; }
        }

        /// <summary>
        /// 操作门店
        /// </summary>
        public string oper_branch
        {
            get { return _oper_branch; }
            set { _oper_branch = value; }
        }
    }
}
