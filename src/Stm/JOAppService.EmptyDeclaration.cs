using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// (出库单)应用服务
    /// </summary>
    public partial class JOAppService : BaseBusinessAppService<JOMasterDTO, JODetailDTO,
        JOOrderDTO, JOItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
    }
}
