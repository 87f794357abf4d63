using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Account.Dto;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Core.Cache;
using EVMETOR.ESHOP5.Domain.DL;
using EVMETOR.ESHOP5.Domain.DL.Account;
using EVMETOR.ESHOP5.Domain.DL.Db;
using EVMETOR.ESHOP5.Domain.DL.Item;
using EVMETOR.ESHOP5.Domain.DL.Sale;
using EVMETOR.ESHOP5.Entity.Db;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.PublicComponent.ORMap;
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
