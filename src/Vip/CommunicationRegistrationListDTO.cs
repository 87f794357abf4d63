/*
 * Holds one communication registration sheet as a list row: sheet number, sale and plan
 * identifiers, approval state, and who handled it and when. Every property reads and writes its
 * backing field directly, with no checks or conversions, so values come back exactly as they were
 * set.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class CommunicationRegistrationListDTO : BaseEntityDTO
    {
        private string _sheet_no;
        private string _sale_id;
        private string _sale_name;
        private string _plan_no;
        /// <summary>
        /// approved and approve_flag are stored separately, and nothing here keeps them in step, so
        /// whoever fills the object must set both.
        /// </summary>
        private bool _approved;
        private string _approve_flag;
        /// <summary>
        /// The dates are nullable, so either one can be left empty.
        /// </summary>
        private DateTime? _oper_date;
        private string _oper_man;
        private DateTime? _confirm_date;
        private string _confirm_man;

        public string sheet_no
        {
            get { return _sheet_no; }
            set { _sheet_no = value; }
        }
        public string sale_id
        {
            get { return _sale_id; }
            set { _sale_id = value; }
        }
        public string sale_name
        {
            get { return _sale_name; }
            set { _sale_name = value; }
        }
        public string plan_no
        {
            get { return _plan_no; }
            set { _plan_no = value; }
        }
        public bool approved
        {
            get { return _approved; }
            set { _approved = value; }
        }
        public string approve_flag
        {
            get { return _approve_flag; }
            set { _approve_flag = value; }
        }
        public DateTime? oper_date
        {
            get { return _oper_date; }
            set { _oper_date = value; }
        }
        public string oper_man
        {
            get { return _oper_man; }
            set { _oper_man = value; }
        }
        public DateTime? confirm_date
        {
            get { return _confirm_date; }
            set { _confirm_date = value; }
        }
        public string confirm_man
        {
            get { return _confirm_man; }
            set { _confirm_man = value; }
        }
    }
}
