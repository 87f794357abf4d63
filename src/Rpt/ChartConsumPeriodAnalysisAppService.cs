/*
 * Maps query rows of hour and count into category chart entries. Each row becomes one entry named
 * by its hour number, holding a one-element value list with the count. Row order and count are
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
    /// 消费时段分析
    /// </summary>
    public partial class ChartConsumPeriodAnalysisAppService : BaseCategoryChartAppService<BaseChartWithCategoryDTO, ChartConsumPeriodAnalysisQueryBaseDTO>
    {
        protected override List<BaseChartWithCategoryDTO> ConvertToCategoryDTO(List<ChartConsumPeriodAnalysisQueryBaseDTO> queryBaseDTO)
        {

            List<BaseChartWithCategoryDTO> listResult = new List<BaseChartWithCategoryDTO>();
            
            foreach (var item in queryBaseDTO)
            {
                List<decimal> orderNumList = new List<decimal>();
                // orderNum is an int here and is widened to decimal automatically when it is added
                // to the list.
                orderNumList.Add(item.orderNum);
                listResult.Add(new BaseChartWithCategoryDTO { name = item.hourTime.ToString(), value = orderNumList });
            }

            return listResult;
        }
    }

    public class ChartConsumPeriodAnalysisQueryBaseDTO
    {
        public int hourTime { get; set; }
        public int orderNum { get; set; }
    }
}
