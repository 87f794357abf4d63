/*
 * Holds one driver record as plain string fields plus a nullable operation date, each private
 * field exposed through a pass-through property. With default Json.NET settings, the snake_case
 * property names are the JSON keys written and read. No property checks or transforms its value,
 * so nulls and empty strings pass through unchanged.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
namespace EVMETOR.ESHOP5.Application.Rtm 
{
    /// <summary>
    /// Inherits from BaseEntityDTO, so any members declared there sit alongside these driver
    /// fields.
    /// </summary>
    public class DriverDTO : BaseEntityDTO
    {
        private string driverNo;

        public string driver_no 
        {
            get { return driverNo; }
            set { this.driverNo = value; }
        }
        private string driverName;

        public string driver_name 
        {
            get { return driverName; }
            set { this.driverName = value; }
        }
        private string companyName;

        /// <summary>
        /// The public name is company while the backing field is companyName, and the property name
        /// is the one that becomes the JSON key.
        /// </summary>
        public string company 
        {
            get { return companyName; }
            set { this.companyName = value; }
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
        private string branchName;

        public string branch_name 
        {
            get { return branchName; }
            set { this.branchName = value; }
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
        /// Nullable, so an absent date stays null instead of defaulting to DateTime.MinValue.
        /// </summary>
        private DateTime? operDate;

        /// <summary>
        /// Date reading and writing for this one property goes through EvmetorDateTimeConverter
        /// rather than Json.NET's default date handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date 
        {
            get { return operDate; }
            set { this.operDate = value; }
        }
    }
}
