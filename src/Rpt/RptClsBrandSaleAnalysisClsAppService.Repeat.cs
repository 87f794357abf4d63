/*
 * Gives the category report its totals columns, its default sort on item_clsno and its SQL
 * parameters. @operdate is always added and falls back to today. @branch_no, @branch_area and
 * @item_clsno_len are added only when their condition is present and not blank.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 商品销售分析-商类 服务实现
    /// </summary>
    public class RptClsBrandSaleAnalysisClsAppService : BaseReportAppService<RptClsBrandSaleAnalysisClsDTO>
    {
        /// <summary>
        /// 统计字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Only the additive base figures are totalled. Derived growth values and ratios are
            // omitted, since summing them per row would not give the ratio of the totals.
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
            return "item_clsno";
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
            // A missing or blank business date becomes today as yyyy-MM-dd; a given date is kept
            // untrimmed.
            if (conditions.ContainsKey("operdate") && !String.IsNullOrEmpty(conditions["operdate"].ToObject<string>().Trim()))
            {
                operdate = conditions["operdate"].ToObject<string>();
            }
            else
            {
                operdate = DateTime.Now.ToString("yyyy-MM-dd");
            }
            // @operdate is added unconditionally because every date window in the query refers to
            // it.
            outParams.Add(new SqlParameter("@operdate", operdate));

            //分店编码
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The appended % makes the branch code a LIKE prefix, e.g. 01 becomes 01%.
                outParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }

            //分店地区
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                outParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim()+"%"));
            }

            //商类长度
            if (conditions.ContainsKey("item_clsno_len") && !String.IsNullOrEmpty(conditions["item_clsno_len"].ToObject<string>().Trim()))
            {
                // The level is doubled into the prefix length the category query cuts item class
                // codes to, e.g. 2 becomes 4. Text that is not a whole number makes
                // Convert.ToInt32 throw a FormatException.
                outParams.Add(new SqlParameter("@item_clsno_len", (conditions.Keys.Contains("item_clsno_len") == true ? Convert.ToInt32(conditions["item_clsno_len"].ToObject<string>()) * 2 : 2)));
            }

            return outParams;
        }
    }
}
