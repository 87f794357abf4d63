using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService : PurchaseBusinessAppService<PIMasterDTO, PIDetailDTO, PIOrderDTO, PIItemDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
    }
}
