/*
 * Produces an hourly sales series for a chart. The SQL joins a fixed list of hour slots 1 to 24 to
 * sale_money totals from t_rm_saleflow, and ConvertToCategoryDTO turns each returned row into one
 * named chart point. ChartTodaySaleAnalysisQueryBaseDTO holds the two columns the query returns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 功能描述：今日销售
    /// </summary>
    public class ChartTodaySaleAnalysisAppService : BaseCategoryChartAppService<BaseChartWithCategoryDTO, ChartTodaySaleAnalysisQueryBaseDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            StringBuilder sqlSb = new StringBuilder();
            // DATEPART(hh) yields 0 to 23, and the +1 maps it onto slots 1 to 24, so a sale at
            // 13:40 lands in slot 14. The left join plus isnull reports 0 for hours with no sales.
            // The inner join keeps only rows whose first four branch_no characters match a
            // t_bd_branch_info entry.
            sqlSb.Append(@"select tt.aHour as hourTime,isnull(t1.value,0) as saleAmt from 
						(
							(select 01 aHour
								--union all select 01
								union all select 02
								union all select 03
								union all select 04
								union all select 05
								union all select 06
								union all select 07
								union all select 08
								union all select 09
								union all select 10
								union all select 11
								union all select 12
								union all select 13
								union all select 14
								union all select 15
								union all select 16
								union all select 17
								union all select 18
								union all select 19
								union all select 20
								union all select 21
								union all select 22
								union all select 23
								union all select 24
								) tt
							left join 
							(select aHour = DATEPART(hh,oper_date)+1,value = sum(sale_money) 
							from t_rm_saleflow with(nolock)
							 join t_bd_branch_info with(nolock) on t_bd_branch_info.branch_no=left(t_rm_saleflow.branch_no,4) 
							 where t_rm_saleflow.sell_way in ('A','B','C') and t_rm_saleflow.oper_date 
							 between @beginTDate and @endTDate 
							 group by DATEPART(hh,t_rm_saleflow.oper_date)) t1 
							 on t1.aHour=tt.aHour
						)");
            StringBuilder whereSb = new StringBuilder();

            // The text holds no placeholders, so Format returns it as is. The range comes only
            // from the @beginTDate and @endTDate parameters.
            string retVal = string.Format(sqlSb.ToString(), whereSb);
            return retVal;
        }

        /// <summary>
        /// Each row becomes one point, named by its hour slot as text (slot 14 becomes "14") and
        /// holding a one-element value list. Input order is kept, and an empty input gives an empty
        /// list.
        /// </summary>
        protected override List<BaseChartWithCategoryDTO> ConvertToCategoryDTO(List<ChartTodaySaleAnalysisQueryBaseDTO> queryBaseDTO)
        {
            List<BaseChartWithCategoryDTO> retList = new List<BaseChartWithCategoryDTO>();
            foreach (var query in queryBaseDTO)
            {
                List<decimal> valueList = new List<decimal>();
                valueList.Add(query.saleAmt);
                retList.Add(new BaseChartWithCategoryDTO()
                {
                    name = query.hourTime.ToString(),
                    value = valueList
                });
            }
            return retList;
        }
    }

    /// <summary>
    /// 功能描述：查询基类
    /// </summary>
    public class ChartTodaySaleAnalysisQueryBaseDTO
    {
        /// <summary>
        /// Hour slot from 1 to 24, filled from the query's hourTime column.
        /// </summary>
        public int hourTime { get; set; }

        /// <summary>
        /// Summed sale_money for the slot; it is 0 when the hour had no sales.
        /// </summary>
        public decimal saleAmt { get; set; }
    }
}
