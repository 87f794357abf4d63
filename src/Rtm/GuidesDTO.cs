/*
 * Carries one guide record as string fields for identity, class, sex, branch, phone, memo,
 * operator and pay way, plus a nullable operation date. Each property only forwards to its private
 * field, so under default Json.NET settings the snake_case property names are the JSON keys, and
 * no value is checked or normalized on the way in or out.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
namespace EVMETOR.ESHOP5.Application.Rtm 
{
    /// <summary>
    /// Unlike DriverDTO, this type has no base class, so it carries only the members declared here.
    /// </summary>
    public class GuidesDTO
    {
        private string guideNo;

        public string guide_no 
        {
            get { return guideNo; }
            set { this.guideNo = value; }
        }
        private string guideName;

        public string guide_name 
        {
            get { return guideName; }
            set { this.guideName = value; }
        }
        private string guideClsNo;

        public string guide_cls_no 
        {
            get { return guideClsNo; }
            set { this.guideClsNo = value; }
        }
        private string guideClsName;

        public string guide_cls_name 
        {
            get { return guideClsName; }
            set { this.guideClsName = value; }
        }
        private string sexValue;

        public string sex 
        {
            get { return sexValue; }
            set { this.sexValue = value; }
        }
        private string branchNo;

        public string branch_no 
        {
            get { return branchNo; }
            set { this.branchNo = value; }
        }
        private string phoneNumber;

        public string phone 
        {
            get { return phoneNumber; }
            set { this.phoneNumber = value; }
        }
        private string memoText;

        public string memo 
        {
            get { return memoText; }
            set { this.memoText = value; }
        }
        private string operId;

        public string oper_id 
        {
            get { return operId; }
            set { this.operId = value; }
        }
        /// <summary>
        /// pay_way is a free-form string, and this class does not restrict it to any set of allowed
        /// values.
        /// </summary>
        private string payWay;

        public string pay_way 
        {
            get { return payWay; }
            set { this.payWay = value; }
        }
        private DateTime? operDate;

        /// <summary>
        /// Uses the same converter as DriverDTO's oper_date, so dates on both types are read and
        /// written the same way.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date 
        {
            get { return operDate; }
            set { this.operDate = value; }
        }
    }
}
