/*
 * Carries a reception record: its number, branch, memo and the operator who made it. The operation
 * time is serialized through EvmetorDateTimeConverter instead of the default JSON date handling.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class ReceptionDTO : BaseEntityDTO
    {
        public string reception_no
        {
            get;
            set;
        }

        public string branch_no
        {
            get;
            set;
        }

        public string branch_name
        {
            get;
            set;
        }

        public string memo
        {
            get;
            set;
        }

        public string oper_id
        {
            get;
            set;
        }

        /// <summary>
        /// 操作时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date
        {
            get;
            set;
        }
    }
}
