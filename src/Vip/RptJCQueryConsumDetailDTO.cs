using System;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    #region DTO
    /// <summary>
    /// One row per card consumption. The store that charged the card (charge_branch_*) is kept
    /// apart from the store where it was consumed (consum_branch_*). consum_count is a plain int,
    /// while oneprice and consum_amt are nullable. consum_date is written through
    /// EvmetorDateTimeConverter.
    /// </summary>
    public class RptJCQueryConsumDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// 单据号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 顾客编号
        /// </summary>
        public string cust_no { get; set; }
        /// <summary>
        /// 顾客名称
        /// </summary>
        public string cust_name { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string server_id { get; set; }
        /// <summary>
        /// 储值卡名称
        /// </summary>
        public string server_name { get; set; }
        /// <summary>
        /// 消费次数
        /// </summary>
        public int consum_count { get; set; }
        /// <summary>
        /// 消费门店编号
        /// </summary>
        public string consum_branch_no { get; set; }
        /// <summary>
        /// 消费门店名称
        /// </summary>
        public string consum_branch_name { get; set; }
        /// <summary>
        /// 消费日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? consum_date { get; set; }
        /// <summary>
        /// 手机号
        /// </summary>
        public string tel_no { get; set; }
        /// <summary>
        /// 销售人员
        /// </summary>
        public string sale_man { get; set; }
        /// <summary>
        /// 销售人员名称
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
        /// 疗程单价
        /// </summary>
        public decimal? oneprice { get; set; }
        /// <summary>
        /// 充值门店编号
        /// </summary>
        public string charge_branch_no { get; set; }
        /// <summary>
        /// 充值门店名称
        /// </summary>
        public string charge_branch_name { get; set; }
        /// <summary>
        /// 消费金额
        /// </summary>
        public decimal? consum_amt { get; set; }
    }

    #endregion
}
