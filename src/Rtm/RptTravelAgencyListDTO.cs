/*
 * Holds one travel agency record's fields as a plain data object derived from BaseEntityDTO. Each
 * of its 17 string properties wraps its own private backing field. There is no logic, validation
 * or dependency between properties, so the object only carries values between whatever fills it
 * and whatever reads it.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;
using System.Data.Entity;
using System.Linq.Expressions;
using Newtonsoft.Json;
using System.Data.Common;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptTravelAgencyListDTO : BaseEntityDTO
    {
        /// <summary>
        /// Backing fields default to null, so an unassigned property reads back null rather than an
        /// empty string.
        /// </summary>
        private string _agency_no;
        private string _agency_name;
        private string _agency_cls_no;
        private string _agency_cls_name;
        private string _memo;
        private string _province_no;
        private string _province_name;
        private string _address;
        private string _contact_person;
        private string _phone;
        private string _bank_name;
        private string _bank_address;
        private string _bank_cardno;
        private string _pay_way;
        private string _pay_name;
        private string _parent_agency_no;
        private string _parent_agency_name;




        /// <summary>
        /// Setters store the value unchanged: null, empty and whitespace strings are all kept, and
        /// nothing trims them or changes their case.
        /// </summary>
        public string agency_no
        {
            get { return this._agency_no; }
            set { this._agency_no = value; }
        }
        public string agency_name
        {
            get { return this._agency_name; }
            set { this._agency_name = value; }
        }
        public string agency_cls_no
        {
            get { return this._agency_cls_no; }
            set { this._agency_cls_no = value; }
        }
        /// <summary>
        /// Stored independently of agency_cls_no; setting one never updates the other.
        /// </summary>
        public string agency_cls_name
        {
            get { return this._agency_cls_name; }
            set { this._agency_cls_name = value; }
        }
        public string memo
        {
            get { return this._memo; }
            set { this._memo = value; }
        }
        public string province_no
        {
            get { return this._province_no; }
            set { this._province_no = value; }
        }
        public string province_name
        {
            get { return this._province_name; }
            set { this._province_name = value; }
        }
        public string address
        {
            get { return this._address; }
            set { this._address = value; }
        }
        public string contact_person
        {
            get { return this._contact_person; }
            set { this._contact_person = value; }
        }
        public string phone
        {
            get { return this._phone; }
            set { this._phone = value; }
        }
        public string bank_name
        {
            get { return this._bank_name; }
            set { this._bank_name = value; }
        }
        public string bank_address
        {
            get { return this._bank_address; }
            set { this._bank_address = value; }
        }
        /// <summary>
        /// Held as a string, so leading zeros and separators in a card number survive unchanged.
        /// </summary>
        public string bank_cardno
        {
            get { return this._bank_cardno; }
            set { this._bank_cardno = value; }
        }
        public string pay_way
        {
            get { return this._pay_way; }
            set { this._pay_way = value; }
        }
        public string pay_name
        {
            get { return this._pay_name; }
            set { this._pay_name = value; }
        }
        /// <summary>
        /// Just a string field; nothing here links it to another RptTravelAgencyListDTO or checks
        /// that the referenced agency exists.
        /// </summary>
        public string parent_agency_no
        {
            get { return this._parent_agency_no; }
            set { this._parent_agency_no = value; }

        }
        /// <summary>
        /// Set independently of parent_agency_no, so the two can disagree if only one is filled.
        /// </summary>
        public string parent_agency_name
        {
            get { return this._parent_agency_name; }
            set { this._parent_agency_name = value; }

        }
    }
}
