/*
 * Supplies the pieces of a per-store member sales analysis report to the shared report base class:
 * a stored-procedure call with its parameters, a select over a result table, a sum column list and
 * a default sort. Request conditions arrive as JSON tokens keyed by name, and both parameter
 * builders turn the same date and branch keys into SQL parameters. GetSPParams always yields all
 * eight parameters named in the exec text, while GetParams adds only those the request supplied.
 * The select reads the global temporary table ##rptvipsaleanalysis, so it returns rows only once
 * that table exists.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员销售分析应用服务 
    /// </summary>
    public class RptVipSaleAnalysis1AppService : BaseReportAppService<RptVipSaleAnalysis1DTO>
    {
        private IVipSettingService _sysVipSet;
        public RptVipSaleAnalysis1AppService()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// A key counts as given only when present and non-blank after trimming; the dates and
        /// branch fall back to defaults, and the five numeric keys are filled in afterwards.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time,string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            var sqlParams = new List<SqlParameter>() { };
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // 起始日期 
                DateTime? begin_date = conditions["beginDate"].ToObject<DateTime?>();
                // Used when the text is non-blank but converts to null, so the lower bound stays
                // open.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begin_date!=null)
                {
                    beginDate = begin_date.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", beginDate));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@beginDate", new DateTime(1900, 1, 1, 0, 0, 0)));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // 结束日期
                DateTime? end_date = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (end_date != null)
                {
                    // 是否是今天
                    DateTime dt = end_date.Value;
                    // An end day of today or later, with a time supplied, is cut at that time
                    // rather than at the end of the day. A past day D becomes D 23:59:59 instead.
                    if (DateTime.Compare(dt, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = end_date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", endDate));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@endDate", new DateTime(9999, 1, 1, 0, 0, 0)));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                //发卡门店号
                sqlParams.Add(new SqlParameter("@branch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@branch_no", "%"));
            }
            // The numeric conditions are passed as trimmed strings; they are not parsed or
            // range-checked here.
            if (conditions.ContainsKey("numDays") && !string.IsNullOrEmpty(conditions["numDays"].ToObject<string>().Trim()))
            {
                //天数
                sqlParams.Add(new SqlParameter("@numDays", conditions["numDays"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("numMonths") && !string.IsNullOrEmpty(conditions["numMonths"].ToObject<string>().Trim()))
            {
                //月数
                sqlParams.Add(new SqlParameter("@numMonths", conditions["numMonths"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("numCi") && !string.IsNullOrEmpty(conditions["numCi"].ToObject<string>().Trim()))
            {
                //次数
                sqlParams.Add(new SqlParameter("@numCi", conditions["numCi"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("numMonths1") && !string.IsNullOrEmpty(conditions["numMonths1"].ToObject<string>().Trim()))
            {
                //月数维持比较
                sqlParams.Add(new SqlParameter("@numMonths1", conditions["numMonths1"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("numMonery") && !string.IsNullOrEmpty(conditions["numMonery"].ToObject<string>().Trim()))
            {
                //金额
                sqlParams.Add(new SqlParameter("@numMonery", conditions["numMonery"].ToObject<string>().Trim()));
            }
            // DBNull.Value is used instead of null because ADO.NET treats a parameter whose Value
            // is null as not supplied, and the procedure call would then lack an argument.
            foreach (var name in new[] { "@numDays", "@numMonths", "@numCi", "@numMonths1", "@numMonery" })
            {
                if (!sqlParams.Any(p => p.ParameterName == name))
                {
                    sqlParams.Add(new SqlParameter(name, DBNull.Value));
                }
            }
            return sqlParams;
        }

        /// <summary>
        /// The exec text refers to the parameters by name, so the order in which GetSPParams adds
        /// them to its list does not affect binding.
        /// </summary>
        protected override string GetSPSqlString()
        {
            // The order here must match the procedure's parameter order. Dates the caller omitted
            // are open bounds, the other omitted keys are passed as NULL.
            return "exec pr_rptvipsaleanalysis  @branch_no,@beginDate,@endDate,@numDays,@numMonths,@numCi,@numMonths1,@numMonery   ;";
        }
        /// <summary>
        /// None of the arguments are used; the query text is fixed and takes no parameters. The ##
        /// prefix makes the source a global temporary table, visible to other sessions while it
        /// exists.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder strSql = new StringBuilder();

            strSql.Append(@"
			select 
			 branch_no,branch_name,
						vip_qty,
						vip_lost_qty,
						vip_add_qty,
						vip_setci_qty,
						vip_setamt_qty,
						sum_amt,
						vip_amt,
						vip_amt_rate,
						sum_count,
						vip_count,
						vip_count_rate 
			from 
			##rptvipsaleanalysis
              ");
            return strSql.ToString();
        }

        /// <summary>
        /// Returns only an aggregate column list, with no SELECT or FROM. The two rate columns are
        /// left out because adding percentages across stores would not give an overall rate.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @" sum(vip_qty) vip_qty,sum(vip_lost_qty) vip_lost_qty,sum(vip_add_qty) vip_add_qty,sum(vip_setci_qty) vip_setci_qty,
		sum(vip_setamt_qty) vip_setamt_qty,sum(sum_amt) sum_amt,sum(vip_amt) vip_amt,sum(sum_count) sum_count,sum(vip_count) vip_count ";
        }
        /// <summary>
        /// Uses the same date and branch rules as GetSPParams, but adds a parameter only when its
        /// key is given, with no defaults and no numeric conditions. With no conditions the list is
        /// empty.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams = new List<SqlParameter>() { };
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // 起始日期
                DateTime? begin_date = conditions["beginDate"].ToObject<DateTime?>();
                // Kept when a non-blank begin date converts to null.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begin_date != null)
                {
                    beginDate = begin_date.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // 结束日期
                DateTime? end_date = conditions["endDate"].ToObject<DateTime?>();
                // Kept when a non-blank end date converts to null.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (end_date != null)
                {
                    // 是否是今天
                    DateTime dt = end_date.Value;
                    // Applies the same cut-off as GetSPParams: today or later with a time uses
                    // that time, otherwise the end date is set to 23:59:59.
                    if (DateTime.Compare(dt, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = end_date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                //发卡门店号
                sqlParams.Add(new SqlParameter("@branch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            return sqlParams;
        }

        /// <summary>
        /// Rows are ordered by store number, a column present in the select from GetSqlString.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no ";
        }

    }
}
