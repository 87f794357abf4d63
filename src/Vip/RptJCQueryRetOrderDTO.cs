using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 计次退单DTO
    /// </summary>
    public class RptJCQueryRetOrderDTO : BaseReportDTO
    {

        //单据号码
        public string sheet_no { get; set; }

        /// <summary>
        /// 客户编号
        /// </summary>
        public string cust_no { get; set; }

        /// <summary>
        /// 客户姓名
        /// </summary>
        public string cust_name { get; set; }

        /// <summary>
        /// 项目编号
        /// </summary>
        public string server_id { get; set; }

        /// <summary>
        /// 项目名称
        /// </summary>
        public string server_name { get; set; }

        /// <summary>
        /// 退计次数
        /// </summary>
        public int ret_count { get; set; }

        /// <summary>
        /// 退计金额
        /// </summary>
        public decimal? ret_money { get; set; }

        /// <summary>
        /// 退单门店
        /// </summary>
        public string ret_branch_no { get; set; }

        /// <summary>
        /// 退单门店名称
        /// </summary>
        public string ret_branch_name { get; set; }

        /// <summary>
        /// 退单时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? ret_date { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string tel_no { get; set; }


        /// <summary>
        /// 销售员
        /// </summary>
        public string sale_man { get; set; }

        /// <summary>
        /// 销售员姓名
        /// </summary>
        public string sale_man_name { get; set; }

        /// <summary>
        /// 操作员编号
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 操作员名称
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string pay_way { get; set; }
    }
}
