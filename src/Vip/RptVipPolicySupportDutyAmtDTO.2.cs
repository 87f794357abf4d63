using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPolicySupportDutyAmtDTO : BaseReportDTO
    {
    }
}
