using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// The sale figures of the home page, from the POS sale flow (t_rm_saleflow: sell_way "A" a
    /// sale, "B" a return, others not counted). A dateFlag names the period: "1" the last seven
    /// days, "2" this month, "3" this year, anything else today. An empty branch, or "0000",
    /// covers every branch; another branch covers its own number and warehouses.
    /// </summary>
    public interface IHomeSheetService
    {
        /// <summary>Sales and gross profit (sales less cost_price times quantity) of the days from beginDate to endDate.</summary>
        SaleStatistic SaleStatistics(DateTime beginDate, DateTime endDate, string branchNo);

        /// <summary>The same for the period dateFlag names.</summary>
        SaleStatistic SaleStatistics(string operId, string dateFlag, string branchNo);

        /// <summary>The ten items that lost most by selling below cost in the period.</summary>
        List<LossDTO> GetLossList(string operId, string dateFlag, string branchNo);

        /// <summary>The cashiers by takings in the period, largest first.</summary>
        List<PosOperateDTO> GetPosOperateList(string operId, string dateFlag, string branchNo);
    }
}
