/*
 * Flat row for listing one order sheet, with number, approval flag, branch, amount, operator,
 * dates and status text. Unlike GFMasterDTO it has no base class, and Json.NET handles sheet_amt
 * through EvmetorDecimalConverter and both dates through EvmetorDateTimeConverter.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Fim
{    
    public class GFOrderDTO
    {
        public string sheet_no { get; set; }

        public bool approved { get; set; }

        public string branch_name { get; set; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public Nullable<decimal> sheet_amt { get; set; }

        public string oper_name { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<DateTime> oper_date { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<DateTime> work_date { get; set; }

        public string confirm_manName { get; set; }

        public string memo { get; set; }

        public string order_status { get; set; }

        public string scheme_name { get; set; }
    }
}
