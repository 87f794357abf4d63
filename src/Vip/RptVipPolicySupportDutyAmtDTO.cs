using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员政策支持情况(职业类型)-销售额
    /// </summary>
    public class RptVipPolicySupportDutyAmtDTO : BaseReportDTO
    {
    }
}
