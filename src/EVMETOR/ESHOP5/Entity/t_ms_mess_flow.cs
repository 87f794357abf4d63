/*
 * Logs messages sent to a mobile number, with card_id, cust_name, region, memo, operator and
 * oper_date. Rows are keyed by mobile plus send_date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_ms_mess_flow
    {
        [Key, Column(Order = 0)]
        public string mobile { get; set; }
        /// <summary>
        /// send_date is non-nullable and part of the key. Two messages to the same mobile with an
        /// equal send_date would share a key and clash.
        /// </summary>
        [Key, Column(Order = 1)]
        public DateTime send_date { get; set; }
        public string card_id { get; set; }
        public string cust_name { get; set; }
        public string memo { get; set; }
        public string mess { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string region { get; set; }
    }
}
