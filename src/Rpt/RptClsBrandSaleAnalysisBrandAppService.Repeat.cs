/*
 * Supplies the brand report's pieces apart from the query text: the columns for the totals row,
 * the default sort on item_brand, and the SQL parameters built from the request conditions.
 * @operdate is always added and falls back to today. The other parameters are added only when
 * their condition is present and not blank.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 商品销售分析-商牌 服务实现
    /// </summary>
    public class RptClsBrandSaleAnalysisBrandAppService : BaseReportAppService<RptClsBrandSaleAnalysisBrandDTO>
    {
        /// <summary>
        /// 统计字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Only the twelve base figures are summed. Growth values and ratios are absent because
            // a sum of per-row ratios would not equal the ratio of the summed figures.
            return @"
                    SUM(thisMonth_qty) AS thisMonth_qty,
                    SUM(prevMonth_qty) AS prevMonth_qty,
                    SUM(sameMonth_qty) AS sameMonth_qty,
                    SUM(thisMonth_amt) AS thisMonth_amt,
                    SUM(prevMonth_amt) AS prevMonth_amt,
                    SUM(sameMonth_amt) AS sameMonth_amt,
                    SUM(thisCost_amt) AS thisCost_amt,
                    SUM(prevCost_amt) AS prevCost_amt,
                    SUM(sameCost_amt) AS sameCost_amt,

                    SUM(thisMonth_profitamt) AS thisMonth_profitamt,
                    SUM(prevMonth_profitamt) AS prevMonth_profitamt,
                    SUM(sameMonth_profitamt) AS sameMonth_profitamt";
        }

        /// <summary>
        /// 获取默认的排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "item_brand";
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> outParams = new List<SqlParameter>();

            //业务日期参数
            string operdate;
            // The check trims the value, but the stored date is the untrimmed text. A missing or
            // blank date becomes today's date as yyyy-MM-dd.
            if (conditions.ContainsKey("operdate") && !String.IsNullOrEmpty(conditions["operdate"].ToObject<string>().Trim()))
            {
                operdate = conditions["operdate"].ToObject<string>();
            }
            else
            {
                operdate = DateTime.Now.ToString("yyyy-MM-dd");
            }
            outParams.Add(new SqlParameter("@operdate", operdate));

            //分店编码
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the code into a prefix for a LIKE match, so 01 matches
                // every branch code beginning with 01.
                outParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }

            //分店地区
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Same prefix rule for the branch class code.
                outParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim()+"%"));
            }

            return outParams;
        }
    }
}
