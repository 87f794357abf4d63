using System;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
 

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Row of a stored-sheet selection list. oper_date is read and written through
    /// EvmetorDateTimeConverter rather than Json.NET's default date handling.
    /// </summary>
    public class BaseSelectStoredsSheetDTO
    {

        /// <summary>
        /// order_status
        /// </summary>
        public string order_status { get; set; }        
        /// <summary>
        /// sheet_no
        /// </summary>       
        public string sheet_no { get; set; }
        /// <summary>
        /// branch_no
        /// </summary>       
        public string branch_no { get; set; }
        /// <summary>
        /// oper_date
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// oper_id
        /// </summary>       
        public string oper_id { get; set; }
    }
}
