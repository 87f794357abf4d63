using System;
using EVMETOR.ESHOP5.Common;
using Newtonsoft;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// POS价格调整单主表 DTO
    /// </summary>
    public class PAOrderDTO
    {
        /// <summary>
        /// 单据编号 
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 调价单标记（0,待审核;1,已审核
        /// </summary>
        public string approved { get; set; }

        /// <summary>
        /// 暂停标记（0,否;1,是） 
        /// </summary>
        public string stoped { get; set; }

        /// <summary>
        /// 机构编号
        /// </summary>
        public string branch_clsno { get; set; }

        /// <summary>
        /// 机构名称
        /// </summary>
        public string branch_clsname { get; set; }

        /// <summary>
        /// 操作人姓名 
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 操作日期 
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 审核人姓名 
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 备注 
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 审核日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? confirm_date { get; set; }
    }
}
