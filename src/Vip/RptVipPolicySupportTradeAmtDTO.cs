using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// IDC202006021613会员政策支持报表-(交易金额维度)
    /// </summary>
    public class RptVipPolicySupportTradeAmtDTO : BaseReportDTO
    {
    }
}
