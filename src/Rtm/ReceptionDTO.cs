/*
 * Carries a reception record's number, branch, memo, operator and operation time through plain
 * pass-through properties.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class ReceptionDTO : BaseEntityDTO
    {
        private string _reception_no;
        private string _branch_no;
        private string _branch_name;
        private string _memo;
        private string _oper_id;
        private DateTime? _oper_date;
        public string reception_no { get => _reception_no; set => _reception_no = value; }
        public string branch_no { get => _branch_no; set => _branch_no = value; }
        public string branch_name { get => _branch_name; set => _branch_name = value; }
        public string memo { get => _memo; set => _memo = value; }
        public string oper_id { get => _oper_id; set => _oper_id = value; }
        /// <summary>
        /// oper_date is nullable, so a missing time stays null. Its JSON form is read and written
        /// through EvmetorDateTimeConverter instead of the default date handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get => _oper_date; set => _oper_date = value; }
    }
}
