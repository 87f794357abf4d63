/*
 * Supplies the pieces of the store member-consumption share report to the BaseReportAppService
 * pipeline: a stored-procedure call with its parameters, a query over the global temporary table
 * ##RptVipConsumeAnalysis, a totals-row select list and a default sort column. GetSPParams turns
 * the user's condition dictionary into the nine named parameters that the EXEC text in
 * GetSPSqlString references, using a default whenever a condition is missing or blank. The query
 * and totals text compute member-to-total ratios rounded to four decimals, and return 0 instead of
 * dividing by zero.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 门店会员消费占比-服务
    /// </summary>
    public class RptVipConsumeAnalysisAppService : BaseReportAppService<RptVipConsumeAnalysisDTO> {

        /// <summary>
        /// 报表主体sql
        /// </summary>
        /// <param name="conditions">用户录入的条件</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="currentBranchNo">当前门店</param>
        /// <param name="currentBranchTradeType">当前门店的经营类型</param>
        /// <param name="isAreaLogin">是否片区登录</param>
        /// <param name="currentAreaNo">当前片区编码</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each share column divides a member figure by its total, guarded by case ... when 0
            // so a store with a zero total yields 0 instead of a divide-by-zero error; for example
            // vip_saleamt 250 over sum_saleamt 1000 gives 0.25. price_stretch_rate compares member
            // and overall ticket price the same way, and isnull turns a missing branch_vipqty into
            // 0.
            string sqlstr = @"select branch_no, branch_name,
                            sum_vipnum, sale_vipnum, 
                            case sum_vipnum when 0 then 0 else round(sale_vipnum/sum_vipnum,4) end as sale_share,
                            sum_saleamt, vip_saleamt, 
                            case sum_saleamt when 0 then 0 else round(vip_saleamt/sum_saleamt,4) end as vip_saleamt_share,
                            sum_salenum,vip_salenum,
                            case sum_salenum when 0 then 0 else round(vip_salenum/sum_salenum,4) end as vip_salenum_share,
                            sum_tradnum,vip_tradnum,
                            case sum_tradnum when 0 then 0 else round(vip_tradnum/sum_tradnum,4) end as vip_tradnum_share,
                            sum_sheetprice,vip_sheetprice,isnull(branch_vipqty,0) as branch_vipqty,
                            case sum_sheetprice when 0 then 0 else round(vip_sheetprice/sum_sheetprice,4) end as price_stretch_rate
                        from ##RptVipConsumeAnalysis ";

            return sqlstr;
        }

        /// <summary>
        /// 获取默认的排序方式
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort() {
            // Must name a column of the main query's result, here the store code.
            return "branch_no";
        }


        /// <summary>
        /// 获取合计行的SQL
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // A bare select list with no FROM clause. Total ratios are recomputed from summed
            // numerators and denominators instead of averaging per-store shares: stores with 1 of
            // 2 and 99 of 100 members buying give 100/102 = 0.9804, not 0.745. The isnull wrappers
            // make an all-null sum count as 0.
            string Sql =
            @"sum(sum_vipnum) as sum_vipnum,
                    sum(sale_vipnum) as sale_vipnum,
                    case when isnull(sum(sum_vipnum),0)=0 then 0 else round(isnull(sum(sale_vipnum),0)/isnull(sum(sum_vipnum),0),4) end as sale_share,
                    sum(sum_saleamt) as sum_saleamt,
                    sum(vip_saleamt) as vip_saleamt,
                    case when isnull(sum(sum_saleamt),0)=0 then 0 else round(isnull(sum(vip_saleamt),0)/isnull(sum(sum_saleamt),0),4) end as vip_saleamt_share,
                    sum(sum_salenum) as sum_salenum,
                    sum(vip_salenum) as vip_salenum,
                    case when isnull(sum(sum_salenum),0)=0 then 0 else round(isnull(sum(vip_salenum),0)/isnull(sum(sum_salenum),0),4) end as vip_salenum_share,
                    sum(sum_tradnum) as sum_tradnum,
                    sum(vip_tradnum) as vip_tradnum,
                    sum(branch_vipqty) as branch_vipqty,
                    case when isnull(sum(sum_tradnum),0)=0 then 0 else round(isnull(sum(vip_tradnum),0)/isnull(sum(sum_tradnum),0),4) end as vip_tradnum_share";
            return Sql;
        }

        /// <summary>
        /// 返回存储过程执行语句
        /// </summary>
        /// <returns>若返回为null或空，则默认直接显示报表DataTable.Rows.Count = 0</returns>
        protected override string GetSPSqlString()
        {
            // Every @name here must be supplied by GetSPParams, which adds all nine on every call;
            // the itemBrand condition feeds @itemBrandNo.
            string sqlstr = @" EXEC dbo.pr_vip_analysis_of_consumption @from = @beginDate, @to = @endDate, @branch_no = @branchNo, @babyage_from = @sectionBegin, @babyage_to = @sectionEnd,@item_clsno=@itemClsNo,@item_brandno=@itemBrandNo,@item_no=@itemNo,@item_name=@itemName";
            return sqlstr;
        }

        /// <summary>
        /// 为业务逻辑层参数赋值
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> queryParams = new List<SqlParameter>();

            // Wide default bounds, used when no begin or end date is entered.
            DateTime nullADate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime nullBDate = new DateTime(9999, 1, 1, 0, 0, 0);

            #region 参数赋值

            // A missing key, a null value or whitespace-only text keeps the default, and so does a
            // date that converts to null.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDate.HasValue)
                    nullADate = beginDate.Value;
            }
            queryParams.Add(new SqlParameter("@beginDate", nullADate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim())) {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate.HasValue) {
                    DateTime endDay = endDate.Value;
                    DateTime nowDate = DateTime.Now;
                    int result = DateTime.Compare(endDay, nowDate.Date);
                    // When the end date is today or later and a time is supplied, that time
                    // becomes the upper bound; otherwise the chosen day is extended to 23:59:59 so
                    // the whole day is included, e.g. an end date of yesterday at midnight becomes
                    // yesterday 23:59:59.
                    if (result >= 0 && time.HasValue) {
                        nullBDate = time.Value;
                    } else {
                        endDay = endDate.Value;
                        endDay = endDay.AddHours(23);
                        endDay = endDay.AddMinutes(59);
                        nullBDate = endDay.AddSeconds(59);
                    }
                }
            }
            queryParams.Add(new SqlParameter("@endDate", nullBDate));

            // Section bounds pass through as trimmed text with no wildcard, or as an empty string
            // when not entered.
            if (conditions.ContainsKey("sectionBegin") && !string.IsNullOrEmpty(conditions["sectionBegin"].ToObject<string>()?.Trim()))
            {
                queryParams.Add(new SqlParameter("@sectionBegin", conditions["sectionBegin"].ToObject<string>().Trim()));
            }
            else
            {
                queryParams.Add(new SqlParameter("@sectionBegin", string.Empty));
            }
            if (conditions.ContainsKey("sectionEnd") && !string.IsNullOrEmpty(conditions["sectionEnd"].ToObject<string>()?.Trim()))
            {
                queryParams.Add(new SqlParameter("@sectionEnd", conditions["sectionEnd"].ToObject<string>().Trim()));
            }
            else
            {
                queryParams.Add(new SqlParameter("@sectionEnd", string.Empty));
            }

            // Code filters become prefix patterns in SQL LIKE syntax: a branch code "01" becomes
            // "01%", and an absent value becomes "%" alone, which matches every code. The item
            // class, brand, item code and item name below follow the same rule.
            if (conditions.ContainsKey("branchNo") && !string.IsNullOrEmpty(conditions["branchNo"].ToObject<string>()?.Trim()))
            {
                queryParams.Add(new SqlParameter("@branchNo", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                queryParams.Add(new SqlParameter("@branchNo", "%"));
            }

            if (conditions.ContainsKey("itemClsNo") && !string.IsNullOrEmpty(conditions["itemClsNo"].ToObject<string>()?.Trim()))
            {
                queryParams.Add(new SqlParameter("@itemClsNo", conditions["itemClsNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                queryParams.Add(new SqlParameter("@itemClsNo", "%"));
            }

            // The condition key is itemBrand while the parameter is @itemBrandNo.
            if (conditions.ContainsKey("itemBrand") && !string.IsNullOrEmpty(conditions["itemBrand"].ToObject<string>()?.Trim()))
            {
                queryParams.Add(new SqlParameter("@itemBrandNo", conditions["itemBrand"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                queryParams.Add(new SqlParameter("@itemBrandNo", "%"));
            }

            if (conditions.ContainsKey("itemNo") && !string.IsNullOrEmpty(conditions["itemNo"].ToObject<string>()?.Trim()))
            {
                queryParams.Add(new SqlParameter("@itemNo", conditions["itemNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                queryParams.Add(new SqlParameter("@itemNo", "%"));
            }

            if (conditions.ContainsKey("itemName") && !string.IsNullOrEmpty(conditions["itemName"].ToObject<string>()?.Trim()))
            {
                queryParams.Add(new SqlParameter("@itemName", conditions["itemName"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                queryParams.Add(new SqlParameter("@itemName", "%"));
            }

            #endregion 参数赋值

            // Order in the list need not follow the EXEC text, because the parameters are bound by
            // name.
            return queryParams;
        }
    }
}
