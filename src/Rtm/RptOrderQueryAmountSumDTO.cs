/*
 * Holds one row of an order query report as a flat set of settable properties with no logic of its
 * own, and derives from BaseReportDTO.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// \zh-cn{进货订单查询-数量}
    /// </summary>
    public class RptOrderQueryAmountSumDTO : BaseReportDTO
    {
        /// <summary>
        /// 部门代码
        /// </summary>
        public string branch_no
        {
            get;set;
        }

        /// <summary>
        /// 店铺名称
        /// </summary>
        public string branch_name
        {
            get; set;
        }

        public string flow_no
        {
            get; set;
        }

        /// <summary>
        /// This property, out_date and tot_date are the three DateTime? fields, and all of them are
        /// read and written through EvmetorDateTimeConverter instead of Json.NET's default date
        /// handling, so every date column in the row uses the JSON form that converter defines.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date
        {
            get; set;
        }

        public string oper_id
        {
            get; set;
        }

        public string oper_name
        {
            get; set;
        }

        public string cust_no
        {
            get; set;
        }

        public string cust_name
        {
            get; set;
        }

        public string cust_addr
        {
            get; set;
        }

        public string cust_tel
        {
            get; set;
        }

        /// <summary>
        /// decimal? lets the amount stay null when no value is set, which stays distinct from an
        /// amount of zero.
        /// </summary>
        public decimal? order_amt
        {
            get; set;
        }

        public string pay_way
        {
            get; set;
        }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? out_date
        {
            get; set;
        }

        public string is_tot
        {
            get; set;
        }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? tot_date
        {
            get; set;
        }

        public string other2
        {
            get; set;
        }
        
        public string memo
        {
            get; set;
        }

        /// <summary>
        /// 付款方式名称
        /// </summary>
        public string pay_name
        {
            get; set;
        }

        /// <summary>
        /// 销售人名称
        /// </summary>
        public string sale_name
        {
            get; set;
        }

    }

}
