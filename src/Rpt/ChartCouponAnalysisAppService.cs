/*
 * Turns monthly coupon rows into category chart entries. Each row becomes one entry named by its
 * month number, with two values: the issued count and then the recovered count. Output keeps input
 * order, and an empty input yields an empty list.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 优惠券发放回收
    /// </summary>
    public class ChartCouponAnalysisQueryBaseDTO
    {
        /// <summary>
        /// 月份
        /// </summary>
        public int month { get; set; }

        /// <summary>
        /// 发放数
        /// </summary>
        public int sendNum { get; set; }

        /// <summary>
        /// 回收数
        /// </summary>
        public int recvNum { get; set; }
    }

    /// <summary>
    /// 优惠券发放回收
    /// </summary>
    public partial class ChartCouponAnalysisAppService : BaseCategoryChartAppService<BaseChartWithCategoryDTO, ChartCouponAnalysisQueryBaseDTO>
    {
        /// <summary>
        /// 转换结果集
        /// </summary>
        protected override List<BaseChartWithCategoryDTO> ConvertToCategoryDTO(List<ChartCouponAnalysisQueryBaseDTO> queryBaseDTO)
        {
            List<BaseChartWithCategoryDTO> listResult = new List<BaseChartWithCategoryDTO>();
            foreach (var item in queryBaseDTO)
            {
                List<decimal> values = new List<decimal>();
                // Order is positional: index 0 holds sendNum and index 1 holds recvNum, so
                // swapping these lines swaps the two series. Example: month 3 with 120 sent and 45
                // received gives name "3" and value [120, 45].
                values.Add(item.sendNum);
                values.Add(item.recvNum);
                listResult.Add(new BaseChartWithCategoryDTO { name = item.month.ToString(), value = values });
            }
            return listResult;
        }
    }
}
