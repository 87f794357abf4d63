/*
 * Maps query rows of hour and amount into category chart entries. Each row becomes one entry named
 * by its hour number, holding a one-element value list with the amount. Row order and count are
 * kept, and an empty input gives an empty list.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    using EVMETOR.ESHOP5.Domain.Core;
    using EVMETOR.ESHOP5.Infrastructure;

    using Newtonsoft.Json.Linq;

    /// <summary>
    /// 消费时段销售金额分析
    /// </summary>
    public partial class ChartConsumPeriodAmtAnalysisAppService : BaseCategoryChartAppService<BaseChartWithCategoryDTO, ChartConsumPeriodAmtAnalysisQueryBaseDTO>
    {
        protected override List<BaseChartWithCategoryDTO> ConvertToCategoryDTO(List<ChartConsumPeriodAmtAnalysisQueryBaseDTO> queryBaseDTO)
        {

            List<BaseChartWithCategoryDTO> listResult = new List<BaseChartWithCategoryDTO>();
            
            foreach (var item in queryBaseDTO)
            {
                // The value is a list because the category DTO carries a list of numbers for each
                // name. Here the list only ever holds one.
                List<decimal> orderNumList = new List<decimal>();
                orderNumList.Add(item.orderNum);
                listResult.Add(new BaseChartWithCategoryDTO { name = item.hourTime.ToString(), value = orderNumList });
            }

            return listResult;
        }
    }

    public class ChartConsumPeriodAmtAnalysisQueryBaseDTO
    {
        public int hourTime { get; set; }
        public decimal orderNum { get; set; }
    }
}
