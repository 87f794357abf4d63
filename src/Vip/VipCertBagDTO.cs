/*
 * Carries one record's values between layers as plain get/set properties over private fields.
 * There is no validation, default or computed value, so whatever a caller assigns is returned
 * unchanged.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Extends BaseEntityDTO, and each property below only reads or writes its own backing field.
    /// </summary>
    public class VipCertBagDTO : EVMETOR.ESHOP5.Application.Core.BaseEntityDTO
    {
        private string _certbags_id;

        public string certbags_id
        {
            get { return _certbags_id; }
            set { _certbags_id = value; }
        }
        private string _certbags_name;

        public string certbags_name
        {
            get { return _certbags_name; }
            set { _certbags_name = value; }
        }
        /// <summary>
        /// Nullable, so an absent price stays null rather than zero; readers need HasValue or
        /// GetValueOrDefault before doing arithmetic with it.
        /// </summary>
        private Nullable<decimal> _certbags_price;

        public Nullable<decimal> certbags_price
        {
            get { return _certbags_price; }
            set { _certbags_price = value; }
        }
        private string _memo;

        public string memo
        {
            get { return _memo; }
            set { _memo = value; }
        }
        private string _status;

        public string status
        {
            get { return _status; }
            set { _status = value; }
        }
        private string _oper_id;

        public string oper_id
        {
            get { return _oper_id; }
            set { _oper_id = value; }
        }
        private string _oper_name;

        public string oper_name
        {
            get { return _oper_name; }
            set { _oper_name = value; }
        }
        /// <summary>
        /// Stays null until a caller assigns a date; nothing here fills in the current time.
        /// </summary>
        private Nullable<DateTime> _oper_date;

        public Nullable<DateTime> oper_date
        {
            get { return _oper_date; }
            set { _oper_date = value; }
        }


    }
}
