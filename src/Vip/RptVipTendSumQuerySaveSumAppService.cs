/*
 * Supplies the query pieces for the VIP trend summary report's promotion-content scheme on top of
 * BaseReportAppService: the SUM column list, the default sort, and SQL parameters built from the
 * request conditions. GetParams adds a parameter only for each condition key that is present and
 * not blank, so the parameter list varies with what the request sends. The optional time argument
 * only caps the end date.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using Newtonsoft.Json.Linq;
using System.Data.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员趋势分析汇总表-节日-促销内容查询方案
    /// </summary>
    public partial class RptVipTendSumQuerySaveSumAppService : BaseReportAppService<RptVipTendSumQuerySaveSumDTO>
    {
        private IVipSettingService _sysVipSet;

        /// <summary>
        /// Each service instance creates its own VipSettingService and keeps it in _sysVipSet.
        /// </summary>
        public RptVipTendSumQuerySaveSumAppService()
        {
                _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 拿到统计column语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The aliases keep the summed columns named like the DTO's real_qty and num1
            // properties.
            return @"SUM(real_qty) AS real_qty,SUM(num1) AS num1";
        }

        /// <summary>
        /// 根据条件拿到参数对象集合
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns>参数对象集合</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // A blank or whitespace beginDate adds no @beginDate parameter at all; a value that
            // parses to null falls back to the fixed earliest value, so the parameter still
            // exists.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime queryBeginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue) queryBeginTime = beginTime.Value;
                paramList.Add(new SqlParameter("@beginDate", queryBeginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime queryEndTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // If the requested end day is today or later and a time is given, that time is
                    // the end bound. Otherwise the end is 23:59:59 of the requested day, so an end
                    // date given as midnight still covers that whole day.
                    if (endTime.Value.Date >= DateTime.Now.Date && time.HasValue)
                    {
                        queryEndTime = time.Value;
                    }
                    else
                    {
                        queryEndTime = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramList.Add(new SqlParameter("@endDate", queryEndTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % is the SQL Server LIKE wildcard, so a branch code of 01 matches
                // every code that starts with 01.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Unlike @branch_no, this parameter gets an explicit VarChar type and a size of
                // 40; @card_id below uses a size of 20.
                SqlParameter paramItemNo = new SqlParameter("@item_no", SqlDbType.VarChar, 40);
                paramItemNo.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                paramList.Add(paramItemNo);
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                SqlParameter paramCardType = new SqlParameter("@card_id", SqlDbType.VarChar, 20);
                paramCardType.Value = conditions["card_id"].ToObject<string>().Trim() + "%";
                paramList.Add(paramCardType);
            }
            return paramList;
        }
        /// <summary>
        /// 获取默认的排序方法(JS命名的字段)
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "branch_no desc";
        }
    }
}
