/*
 * Supplies the totals expression, default sort and SQL parameters for an order-detail report, plus
 * a check that a supplier number exists with a given flag. GetParams turns each non-blank filter
 * into a named parameter. Most filters get a trailing "%" for prefix matching, item_name is
 * wrapped in "%" on both sides, and order_state and pick_mode are first mapped to single
 * characters. Date parameters are added only when their filters are present. The item_brand
 * pattern depends on a system setting read through the instance's settings service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Weixin
{
    public partial class WOrderDetailQueryClassAppService : BaseReportAppService<WOrderDetailQueryClassDTO>
    {
        /// <summary>
        /// Created with each service instance; GetParams reads the brand-matching setting through
        /// it on every call.
        /// </summary>
        ISysSettingService sysSetSrv = new SysSettingService();
        IOperGrantService operGntSrv = new OperGrantService();

        protected override string GetSumSqlString()
        {
            // ISNULL makes each total 0 rather than NULL when no rows match.
            return @"ISNULL(SUM(real_qty),0) AS real_qty,
                     ISNULL(SUM(total_amt),0) AS total_amt,ISNULL(SUM(discount),0) AS discount ";
        }
        /// <summary>
        /// 验证供应商编号是否合法
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Uses a new repository on each call. Full rows are loaded, but only their count
            // decides the result.
            EvmetorRepository rep = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            SqlParameter[] paramArray = new SqlParameter[]
            {
                new SqlParameter("@supcust_no",supcust_no),
                new SqlParameter("@supcust_flag",supcust_flag)
            };

            var Data = rep.Database.SqlQuery<Entity.t_bd_supcust_info>(sql, paramArray).ToList();
            // Both number and flag must match, so an existing number stored under another flag
            // returns false.
            if (Data.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds parameters only for supplied filters; the matching SQL must reference exactly
        /// these names.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var result = new List<SqlParameter>();
            DateTime? myBeginDate;


            // The begin date is added only when supplied. The 1900 fallback applies only if the
            // value parses to null.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                myBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime begindate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (myBeginDate.HasValue)
                    begindate = myBeginDate.Value;
                result.Add(new SqlParameter("@beginDate", begindate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The same variable is reused to hold the parsed end date.
                myBeginDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (myBeginDate.HasValue)
                {
                    // This compares with the current moment, not today's date. A date-only end
                    // equal to today is earlier than now and takes the else branch, becoming
                    // 23:59:59. Only an end at or after now, with a time supplied, is replaced by
                    // that time.
                    if (DateTime.Compare(myBeginDate.Value, DateTime.Now) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // An end with a time of day is kept as given, e.g. 18:30. A midnight end
                        // is extended to 23:59:59 of that day.
                        if (myBeginDate.Value.TimeOfDay.Ticks > 0)
                        {
                            endDate = myBeginDate.Value;
                        }
                        else
                            endDate = myBeginDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                result.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Contains match: "ab" becomes "%ab%".
                result.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The setting falls back to "0". Only "1" sends the exact brand value; anything
                // else sends a prefix pattern.
                string itembrand = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (itembrand == "1")
                {
                    result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));

                }
                else
                {
                    result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_id") && !string.IsNullOrEmpty(conditions["order_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@order_id", conditions["order_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_person") && !string.IsNullOrEmpty(conditions["order_person"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@order_person", conditions["order_person"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("address") && !string.IsNullOrEmpty(conditions["address"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@address", conditions["address"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_state") && !string.IsNullOrEmpty(conditions["order_state"].ToObject<string>().Trim()))
            {
                string order_state = conditions["order_state"].ToObject<string>().Trim();

                // The comparison is case-sensitive: only "y" maps to "1", and any other non-blank
                // value, such as "Y" or "n", maps to "0". The parameter then becomes "1%" or "0%".
                if (order_state == "y")
                {
                    order_state = "1"; //已审核
                }
                else
                {
                    order_state = "0"; //未审核
                }
                result.Add(new SqlParameter("@order_state", order_state + "%"));

            }
            if (conditions.ContainsKey("pick_mode") && !string.IsNullOrEmpty(conditions["pick_mode"].ToObject<string>().Trim()))
            {
                string income_mode = conditions["pick_mode"].ToObject<string>().Trim();
                // Only exactly "self" maps to "0"; any other non-blank value maps to "1", giving
                // "0%" or "1%".
                if (income_mode == "self")
                {
                    income_mode = "0"; //自取
                }
                else
                {
                    income_mode = "1"; //配送
                }
                result.Add(new SqlParameter("@pick_mode", income_mode + "%"));
            }
            
            return result;
        }

        /// <summary>
        /// 由子类实现如何获取默认排序方式
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Returns a bare column name with no sort direction.
            return "item_clsno";
        }
    }
}
