using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.Common;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Application.Core.Service;
using Microsoft.CSharp.RuntimeBinder;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Infrastructure.Utilities;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 批发应用服务层
    /// </summary>
    public partial class USAppService : WholesaleBusinessAppService<Dto.SSMasterDTO, Dto.SSDetailDTO, Dto.SSOrderDTO, Dto.SSItemDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
    }
}
