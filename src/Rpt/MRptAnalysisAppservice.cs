using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 历史销量分析
    /// </summary>
    public class MRptAnalysisAppservice:BaseAppService
    {
    }
}
