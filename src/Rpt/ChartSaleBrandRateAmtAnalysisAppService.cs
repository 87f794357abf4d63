/*
 * Supplies the pieces BaseReportAppService needs for the home page brand sales share board. These
 * are the aggregate expression over so_amt, the default sort on item_brand, and the SQL parameters
 * built from the query conditions. Date bounds are always sent as parameters, while branch, brand
 * and class filters are sent only when given.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 
    /// 首页->品牌销售占比看板 应用服务实现
    /// </summary>
    public partial class ChartSaleBrandRateAmtAnalysisAppService : BaseReportAppService<ChartSaleBrandRateAmtAnalysisDTO>
    {
        /// <summary>
        /// 获取Sum语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Only so_amt is aggregated; the brand columns and rate get no sum.
            return "SUM(so_amt) AS so_amt";
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        /// <returns>默认排序</returns>
        protected override string GetDefaultSort()
        {
            return "item_brand";
        }

        /// <summary>
        /// 根据查询条件获取参数
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="time">当前时间</param>
        /// <returns>返回参数</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();

            //参数准备
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            // With no date conditions the range runs from 1900-01-01 to 9999-01-01, so @beginDate
            // and @endDate are always present.
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            DateTime? tempDt;
            // A key that is present but blank or whitespace counts as missing; a non-blank value
            // is converted to DateTime?, and a null result keeps the default.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                tempDt = conditions["beginDate"].ToObject<DateTime?>();
                if (tempDt.HasValue)
                    beginDate = tempDt.Value;
            }
            paramList.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                tempDt = conditions["endDate"].ToObject<DateTime?>();
                if (tempDt.HasValue)
                {
                    DateTime earlyDate = tempDt.Value;
                    DateTime lateDate = DateTime.Now;

                    // When the end date is today or later and the caller passed time, the range
                    // ends at that moment. Otherwise, including today with no time given, it ends
                    // at 23:59:59 of the given day: a midnight date becomes that day at 23:59:59.
                    if (DateTime.Compare(earlyDate, lateDate.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = tempDt.Value;
                        endDate = endDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paramList.Add(new SqlParameter("@endDate", endDate));

            //单店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch, brand and class are sent as prefix patterns: the trimmed value gets a
                // trailing %, e.g. '01' becomes '01%'. Unlike the dates, each is added only when a
                // non-blank value is given.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));

            }
            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));

            }
            //品类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));

            }

            return paramList;
        }
    }
}
