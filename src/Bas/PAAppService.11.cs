using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PAAppService : BaseSheetAppService<PAMasterDTO, PADetailDTO, PAOrderDTO, t_pc_price_auto_master, t_pc_price_auto_detail>
    {
    }
}
