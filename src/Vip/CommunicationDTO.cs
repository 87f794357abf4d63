/*
 * Base DTOs the sheet services exchange with the front end: the master carries approval, operator
 * and confirmer fields plus an abstract primary_key, and the detail carries flow_id, the default
 * detail sort key. Both dates serialize through EvmetorDateTimeConverter.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary> 前台显示的汇总单 表头 </summary>
    public abstract class CommunicationMasterDTO : BaseEntityDTO
    {
        /// <summary>
        /// SaveSheet treats an empty value here as a sheet that was never saved.
        /// </summary>
        public abstract string primary_key { get; }

        public bool isApproved { get; set; }//审核完毕
        public string approve_flag { get; set; }//审核标记
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }//通过日期-制单日期
        public string oper_man { get; set; }//通过人-制单人
        public string oper_manName { get; set; }//通过人-制单人名称
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? confirm_date { get; set; }//审核日期
        public string confirm_man { get; set; }//审核人
        public string confirm_manName { get; set; }//审核人名称

    }

    /// <summary> 前台显示的汇总单 表体 </summary>
    public abstract class CommunicationDetailDTO : BaseEntityDTO
    {
        public decimal flow_id { get; set; }//流水号
    }
}
