using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 库存供应商统计
    /// </summary>
    public partial class RptStockQuerySupplyDTO : BaseReportDTO
    {
    }
}
