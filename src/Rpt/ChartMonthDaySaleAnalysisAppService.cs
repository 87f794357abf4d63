/*
 * Builds the data for the home page chart of daily sales in the current month. GetSqlString
 * returns a T-SQL batch for the base chart service to run. ConvertToCategoryDTO turns each
 * resulting row into one chart point named by its day, with a single sales value. The batch adds a
 * zero row for every day of the month, so days with no sales still get a point.
 */
using EVMETOR.ISHOP4.BLL;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 
    /// 首页->报表展示->本月按日报表 应用服务实现
    /// </summary>
    public class ChartMonthDaySaleAnalysisAppService : EVMETOR.ESHOP5.Application.Core.BaseCategoryChartAppService<BaseChartWithCategoryDTO, ChartMonthDaySaleAnalysisQueryBaseDTO>
    {
        /// <summary>
        /// 获取Sql语句
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员ID</param>
        /// <param name="currentBranchNo">当前分店编号</param>
        /// <param name="currentBranchTradeType">当前门店的交易模式</param>
        /// <param name="isAreaLogin">是否区域登录模式</param>
        /// <param name="currentAreaNo">区域编码</param>
        /// <returns>返回Sql语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //声明
            StringBuilder sb = new StringBuilder();

            #region SQL
            // The batch copies t_rm_saleflow into table TB and fills a table variable with one
            // zero-amount row per day of this month. It unions both, keeps rows whose yyyy-MM
            // matches today, and sums per month and day. The day count comes from
            // dateadd(mm,1,getdate()) minus day(getdate()), which is the last day of this month:
            // on the 15th of a 28-day month, one month later minus 15 days lands on day 28, giving
            // 28 rows. Result labels read month-day, e.g. '2-05'.
            sb.Append(@"--模拟销售流水数据表
					 create table [TB]([id] int,[daytime] datetime,[saleAmt] numeric(18, 4))
					 --添加销售流水数据
					 insert [TB]
					 select com_no,oper_date,sale_money from t_rm_saleflow
 
					--声明空白销售流水数据
					DECLARE @tbnull TABLE(id INT,[daytime] DATETIME,[saleAmt] numeric(18, 4))
					--递增变量
					DECLARE @day INT
					SET @day=0
					--当月天数
					DECLARE @days INT
					SELECT @days= day(dateadd(mm,1,getdate())-day(getdate()))

					--循环插入空白数据
					WHILE (@day<@days)
					BEGIN
					SET @day=@day+1
					INSERT INTO @tbnull
							( id, daytime, saleAmt )
					VALUES  ( 1,CONVERT(DATETIME,CONVERT(VARCHAR(8),GETDATE(),120)+RIGHT('00'+@day,2)),0)
					END;
					 --合并数据
					 WITH data AS
					 (
						SELECT * FROM TB
						UNION ALL 
						SELECT * FROM @tbnull
					 )

					 SELECT CAST(MONTH([daytime]) AS VARCHAR(4))+'-'+RIGHT('00'+CAST(DAY([daytime]) AS VARCHAR(4)),2) AS [daytime],
						SUM([saleAmt]) AS saleAmt FROM data
						WHERE  CONVERT(VARCHAR(7),[daytime],120)=CONVERT(VARCHAR(7),GETDATE(),120)
						GROUP BY MONTH([daytime]),DAY([daytime])

					DROP TABLE TB");
            #endregion

            //处理查询条件
            StringBuilder sbFilter = new StringBuilder();

            //格式化SQL
            string sql = string.Format(sb.ToString(), sbFilter);

            // The batch has no {0} placeholder, so string.Format returns it unchanged; any literal
            // brace added to the SQL must be doubled, or Format will throw.
            return sql;
        }

        /// <summary>
        /// 将基础查询DTO转为分类查询的DTO
        /// </summary>
        /// <param name="queryBaseDTO">查询基础DTO</param>
        /// <returns>返回分类查询DTO</returns>
        protected override List<BaseChartWithCategoryDTO> ConvertToCategoryDTO(List<ChartMonthDaySaleAnalysisQueryBaseDTO> queryBaseDTO)
        {
            List<BaseChartWithCategoryDTO> lstReturnData = new List<BaseChartWithCategoryDTO>();

            // Rows become chart points in the order the query returned them; an empty input list
            // gives an empty result.
            foreach (ChartMonthDaySaleAnalysisQueryBaseDTO item in queryBaseDTO)
            {
                // value is a list so a category point can hold several series; this chart fills
                // exactly one, the day's sales amount.
                List<decimal>  value = new List<decimal>();
                value.Add(item.saleAmt);
                // The point's name is the day number as text, e.g. dayTime 5 gives "5".
                lstReturnData.Add(new BaseChartWithCategoryDTO { name = item.dayTime.ToString(), value = value});
            }

            return lstReturnData;
        }
    }

    /// <summary>
    /// 首页->报表展示->本月按日报表 查询条件实体
    /// </summary>
    public class ChartMonthDaySaleAnalysisQueryBaseDTO
    {
        /// <summary>
        /// 时间
        /// </summary>
        public int dayTime { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal saleAmt { get; set; }
    }
}
