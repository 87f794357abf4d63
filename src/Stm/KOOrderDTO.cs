using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// This is one row of the requisition order list. Its property names match the field values of
    /// the query grid columns, such as sheet_amt, order_qty and sale_amt.
    /// </summary>
    public class KOOrderDTO
    {
        /// <summary>
        /// 单据编号
        /// </summary> 
        public string sheet_no { get; set; }
        /// <summary>
        /// 审核标识
        /// </summary>
        public bool approved { get; set; }
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 区域名称
        /// </summary>
        public string d_branch_name { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 单据金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public Nullable<decimal> sheet_amt { get; set; }
        /// <summary>
        /// 申请人
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 申请人姓名
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 申请时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<DateTime> oper_date { get; set; }

        /// <summary>
        /// 要货状态
        /// </summary>
        public string order_status{ get; set; }
        /// <summary>
        /// 确认人
        /// </summary>
        public string confirm_manName { get; set; }
        public string memo { get; set; }
        /// <summary>
        /// 原因代码
        /// </summary>
        public string reason_no { get; set; }
        /// <summary>
        /// 原因名称
        /// </summary>
        public string reason_name { get; set; }

        /// <summary>
        /// 单据审核状态
        /// </summary>
        public string audit_status { get; set; } 

        /// <summary>
        /// The query grid shows order_qty only when the is_ko_orderqty setting is "1". The value is
        /// still carried when that column is hidden.
        /// </summary>
        public decimal? order_qty { get; set; }
        /// <summary>
        /// sale_amt appears in the list only when the is_ko_saleamt setting is "1" and the operator
        /// can see sale prices.
        /// </summary>
        public decimal? sale_amt { get; set; }
    }
}
