/*
 * Carries one category row of the stock summary: class name, summed quantity and summed cost
 * value, each nullable.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 库存查询分类汇总DTO
    /// </summary>
    public class RptStockQueryForClsDTO : BasePhoneReportDTO
    {
        public string item_clsname { get; set; }

        public decimal? stock_qty { get; set; }

        public decimal? stock_amt { get; set; }
    }
}
