/*
 * Turns the promotion summary report's filter dictionary into SQL parameters, and supplies its
 * totals select list and default sort order. A filter key yields a parameter only when it is
 * present and non-blank after trimming. Most text filters get a trailing % so they work as prefix
 * matches in a LIKE, while the two dates are widened to whole-day bounds. Parameter names must
 * line up with the placeholders in the report's SQL text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Prc
{
    public partial class RptPromotionSumQuerySummaryAppService : BaseReportAppService<RptPromotionSumQueryDTO>
    {
        /// <summary>
        /// Each aggregate is aliased back to its own column name, so a totals row carries the same
        /// field names as the detail rows.
        /// </summary>
        protected override string GetSumSqlString()
        {
            var sunSqlView = @"SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money,SUM(pre_amt) AS pre_amt,
                     SUM(send_amt) AS send_amt  ";

            return sunSqlView;
        }

        protected override string GetDefaultSort()
        {
            return "item_no asc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramList = new List<SqlParameter>();
            //优惠期间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                //开始日期
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A begin date that deserializes to null falls back to a fixed early date, so the
                // lower bound still lets every row through.
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) beginTime = beginDate.Value;
                paramList.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                //结束日期
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // The upper bound works the same way: a null end date becomes a far-future value.
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later is capped at the supplied time when one is
                    // given. Any earlier day is stretched to its last second, so day D becomes D
                    // 23:59:59 and the whole day is included.
                    if (endDate.Value.CompareTo(DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramList.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Appending % makes the store filter a prefix match; for example, branch 01
                // becomes 01% and matches 010 and 0123.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));//门店
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // The parameter is declared as VarChar of size 20, and that size includes the
                // appended %.
                SqlParameter spParam = new SqlParameter("@plan_no", SqlDbType.VarChar, 20);
                spParam.Value = conditions["plan_no"].ToObject<string>().Trim() + "%";
                paramList.Add(spParam);
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string strsupcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // Input that starts with [ and also contains ] is taken as an exact code: only the
                // text between the first [ and the first ] is kept, with no wildcard, so
                // [S01]Supplier yields S01. Any other input becomes a prefix match.
                if(strsupcust_no.IndexOf('[')==0 && strsupcust_no.Contains('[') && strsupcust_no.Contains(']'))
                {
                    strsupcust_no = strsupcust_no.Substring(1, strsupcust_no.IndexOf(']')-1);
                    paramList.Add(new SqlParameter("@supcust_no", strsupcust_no));//供应商
                }
                else
                {
                    paramList.Add(new SqlParameter("@supcust_no", strsupcust_no + "%"));//供应商
                }
                
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                SqlParameter spParam = new SqlParameter("@item_no", SqlDbType.VarChar, 40);
                spParam.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                paramList.Add(spParam);
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));//商品类别
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));//商品品牌
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));//款式方案
            }
            if (conditions.ContainsKey("rule_no") && !string.IsNullOrEmpty(conditions["rule_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@rule_no", conditions["rule_no"].ToObject<string>().Trim() + "%"));//促销计划号
            }
            return paramList;
        }
    }
}
