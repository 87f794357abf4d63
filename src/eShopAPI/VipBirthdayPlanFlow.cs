/*
 * A flat record for one VipBirthdayPlanFlow entry, sent in the list of an upload request. It holds
 * identifying strings for the plan, card, branch and flow, plus the operation time. The properties
 * only get and set their fields, with no checks, trimming or defaults.
 */
using System;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    public class VipBirthdayPlanFlow
    {
        private string _plan_no;
        public string plan_no
        {
            get
            {
                return this._plan_no;
            }
            set
            {
                this._plan_no = value;
            }
        }

        private string _card_id;
        public string card_id
        {
            get
            {
                return this._card_id;
            }
            set
            {
                this._card_id = value;
            }
        }

        private string _branch_no;
        public string branch_no
        {
            get
            {
                return this._branch_no;
            }
            set
            {
                this._branch_no = value;
            }
        }

        private string _flow_no;
        public string flow_no
        {
            get
            {
                return this._flow_no;
            }
            set
            {
                this._flow_no = value;
            }
        }

        /// <summary>
        /// This is a non-nullable DateTime, so a record whose time was never set carries
        /// DateTime.MinValue instead of null.
        /// </summary>
        private DateTime _oper_date;
        public DateTime oper_date
        {
            get
            {
                return this._oper_date;
            }
            set
            {
                this._oper_date = value;
            }
        }
    }
}
