using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 积分流水报表数据网格
    /// </summary>
    public class RptScoreFlowGridColumnCtrl : BaseGridColumnCtrl
    {
    }
}
