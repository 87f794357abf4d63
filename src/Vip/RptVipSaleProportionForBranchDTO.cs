/*
 * One row of the per-branch member sales report, with property names matching the columns the
 * branch proportion query selects.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSaleProportionForBranchDTO:BaseReportDTO
    {
        //门店编号
        public string branch_no { get; set; }
        //门店名称
        public string branch_name { get; set; }
        //销售金额
        public decimal sale_money { get; set; }
        //会员销售额
        public decimal vip_salemoney { get; set; }
        //会员销售占比
        public decimal vip_percent { get; set; }
    }
}
