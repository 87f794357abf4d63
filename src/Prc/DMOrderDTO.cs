/*
 * Carries a flat summary of an order: its sheet number and branch, its approve and stop flags, and
 * who entered, confirmed and stopped it and when. It has no base class and no logic; every
 * property is a getter and setter over its own private field.
 */
namespace EVMETOR.ESHOP5.Application.Prc
{
    using System;

    public class DMOrderDTO
    {
        private string _sheet_no;
        private bool _approve_flag;
        private bool _stop_flag;
        /// <summary>
        /// Nullable dates stay null until assigned.
        /// </summary>
        private DateTime? _oper_date;
        private string _oper_name;
        private string _confirm_manName;
        private DateTime? _confirm_date;
        private string _stop_manName;
        private DateTime? _stop_date;
        private string _branch_no;
        private bool _approved;

        public string sheet_no
        {
            get { return _sheet_no; }
            set { _sheet_no = value; }
        }

        /// <summary>
        /// approve_flag and approved are independent booleans; setting one leaves the other
        /// unchanged.
        /// </summary>
        public bool approve_flag
        {
            get { return _approve_flag; }
            set { _approve_flag = value; }
        }

        public bool stop_flag
        {
            get { return _stop_flag; }
            set { _stop_flag = value; }
        }

        public DateTime? oper_date
        {
            get { return _oper_date; }
            set { _oper_date = value; }
        }

        public string oper_name
        {
            get { return _oper_name; }
            set { _oper_name = value; }
        }

        public string confirm_manName
        {
            get { return _confirm_manName; }
            set { _confirm_manName = value; }
        }

        public DateTime? confirm_date
        {
            get { return _confirm_date; }
            set { _confirm_date = value; }
        }

        public string stop_manName
        {
            get { return _stop_manName; }
            set { _stop_manName = value; }
        }

        public DateTime? stop_date
        {
            get { return _stop_date; }
            set { _stop_date = value; }
        }

        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }

        /// <summary>
        /// Defaults to false, like the other flags, when the object is created.
        /// </summary>
        public bool approved
        {
            get { return _approved; }
            set { _approved = value; }
        }
    }
}
