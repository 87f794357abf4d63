using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 计次剩余项目DTO
    /// </summary>
    public class RptJCQueryRemainProjectDTO : BaseReportDTO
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
        /// 付款金额
        /// </summary>
        public decimal? real_money { get; set; }

        /// <summary>
        /// 消费次数
        /// </summary>
        public int consum_count { get; set; }

        /// <summary>
        /// 剩余次数
        /// </summary>
        public int remain_count { get; set; }

        /// <summary>
        /// 营业点编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 营业点名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 营业时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 有效日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }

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
        /// 价格
        /// </summary>
        public decimal? oneprice { get; set; }
    }
}
