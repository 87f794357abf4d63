/*
 * Holds one row of sales-monitor figures for the phone report, mostly plain nullable decimals,
 * plus one VIP margin share that is computed on read.
 */
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class MSaleMonitorDTO : BasePhoneReportDTO//销售监控
    {
        public decimal? pay_amount { get; set; }//实收
        public decimal? ring_radio { get; set; }//环比
        public decimal? prev_month_radio { get; set; }//同比
        
        public decimal? profit_amt { get; set; }//毛利
        public decimal? profit_rate { get; set; }//毛利率
        public decimal? vip_profit_amt { get; set; }//VIP毛利
        /// <summary>
        /// Share of gross profit that comes from VIP sales: 0 when either amount is 0, otherwise
        /// null if either is null; for example, 30 of 120 gives 0.25.
        /// </summary>
        public decimal? vip_profit_rate { get { if (vip_profit_amt == 0 || profit_amt == 0) { return 0; } return vip_profit_amt / profit_amt; } }//VIP毛率
        
        public decimal? all_sheet_cnt { get; set; }//单数
        public decimal? vip_sheet_cnt { get; set; }//VIP单数
        public decimal? vip_sheet_rate { get; set; }//VIP单占比
        public decimal? avg_sheet_cnt { get; set; }//交易件数


    }
}
