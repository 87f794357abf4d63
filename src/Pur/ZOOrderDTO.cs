using System;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// One row in the order list. Amount and date go through the project's own JSON converters, so
    /// their output format is set there.
    /// </summary>
    public class ZOOrderDTO
    {
        /// <summary>
        /// 单号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 审核状态
        /// </summary>
        public bool approved { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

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
        ///  经办人
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        ///  日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<System.DateTime> oper_date { get; set; }

        /// <summary>
        /// 生鲜销订人
        /// </summary>
        public string confirm_manName { get; set; }
        /// <summary>
        /// 订货单状态 0,1,2,3
        /// </summary>
        public string order_status { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { get; set; }
        /// <summary>
        /// 供应商号
        /// </summary>
        public string sup_no { get; set; }
        /// <summary>
        /// 门店分类号
        /// </summary>
        public string branch_clsno { get; set; }

        /// <summary>
        /// 申购员
        /// </summary>
        public string orderman_name { get; set; }
    }

}
