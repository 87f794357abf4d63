using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员职业类型统计数据
    /// </summary>
    public class RptVipPolicySupportDutyProfitDTO : BaseReportDTO
    {
    }
}
