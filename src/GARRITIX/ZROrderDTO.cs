using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 单据查询DTO
    /// </summary>
    public class ZROrderDTO
    {
        /// <summary>
        /// 单据号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 是否审核
        /// </summary>
        public bool approved { get; set; }
        /// <summary>
        /// 部门名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 供應商名稱
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 单据金額
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        /// <summary>
        /// 操作员名稱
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
        ///备注信息
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        ///审核状态
        /// </summary>
        public string audit_status { get; set; }
        /// <summary>
        ///供应商编号
        /// </summary>
        public string sup_no { get; set; }
        /// <summary>
        /// 部门类型编号
        /// </summary>
        public string branch_clsno { get; set; }
    }
}
