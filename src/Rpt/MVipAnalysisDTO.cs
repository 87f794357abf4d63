/*
 * Carries one row of VIP analysis figures, filled by MVipAnalysisAppservice.Query from the stored
 * procedure result; every field is a nullable decimal, so missing values stay null.
 */
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class MVipAnalysisDTO : BasePhoneReportDTO
    {
        public decimal? new_vip { get; set; }//新会员
        public decimal? vip_pay { get; set; }//会员消费
        public decimal? newvip_pay { get; set; }//新会员消费
        public decimal? recharge_amt { get; set; }//卡充值额
        public decimal? consume_amt { get; set; }//卡消费额
        public decimal? newconsume_amt { get; set; }//新会员卡消费

    }
}
