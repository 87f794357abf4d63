/*
 * Builds the member plan-sending report. It gives the base report service four pieces: a
 * stored-procedure call, the parameters for that call taken from the request conditions, a select
 * over the global temporary table ##RptVGSheetQuery, and a default sort on plan_no. The select
 * applies no filters of its own, so every condition reaches SQL only through GetSPParams. A
 * separate path, QuerySheetNoList, pages approved storage-card plan masters and returns only their
 * plan numbers and names.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Report rows are typed as VGSheetPlanQueryDTO through the base class's generic parameter.
    /// </summary>
    public class VGSheetPlanQueryAppService : BaseReportAppService<VGSheetPlanQueryDTO>
    {
        private EvmetorRepository _rep;
        private VipSettingService _sysVipSet;

        public VGSheetPlanQueryAppService()
        {
            // Each instance creates its own repository and member-settings service.
            _rep = new EvmetorRepository();
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// All arguments are ignored and the same text is returned for every caller, so the rows
        /// read are whatever the global temporary table holds when the select runs.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return "select * from ##RptVGSheetQuery";
           
        }

        protected override string GetSPSqlString()
        {
            // The command names eight parameters, and GetSPParams adds each of them on every
            // branch. Any name added here must also be added there, or the command fails on an
            // undeclared variable.
            return "exec pr_rm_vgsheet_query @plan_no=@plan_no,@branch_no=@branch_no,@card_id=@card_id,@card_no=@card_no,@card_type=@card_type,@beginDate=@beginDate,@endDate=@endDate,@isSend=@isSend;";
            
        }

        protected override string GetSumSqlString()
        {
            // An empty string is returned instead of a sum query.
            return "";
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            // The order of the parameters does not affect the command text, because each value is
            // bound by name.
            var parameters = new List<SqlParameter>();

            // A missing or blank beginDate, or a value that converts to null, falls back to the
            // year 1900.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime sdate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue)
                    sdate = date.Value;
                parameters.Add(new SqlParameter("@beginDate", sdate));
            }
            else
            {
                parameters.Add(new SqlParameter("@beginDate", new DateTime(1900, 1, 1, 0, 0, 0)));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var date = conditions["endDate"].ToObject<DateTime?>();
                // An endDate that is not blank but converts to null keeps the year-9999 upper
                // bound, the same as a missing endDate.
                DateTime edate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    var date1 = date.Value; var date2 = DateTime.Now;
                    // The end date, including any time part, is compared with midnight today, so
                    // an end date of today or later falls into the first branch.
                    var compareValue = DateTime.Compare(date1, date2.Date);
                    // For such a date the caller's time becomes the upper bound. If time is null,
                    // or the date is before today, the bound is the date plus 23h59m59s; a date at
                    // midnight becomes 23:59:59 of that same day.
                    if (compareValue >= 0 && time.HasValue)
                    {
                        edate = time.Value;
                    }
                    else
                    {
                        edate = date.Value; edate = edate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", edate));
            }
            else
            {
                parameters.Add(new SqlParameter("@endDate", new DateTime(9999, 1, 1, 0, 0, 0)));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value gets a trailing %, so " 01 " is sent as "01%". card_id,
                // card_no and card_type below follow the same rule, and a missing or blank value
                // sends "%" alone.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@branch_no", "%"));
            }


            //会员卡号
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@card_id", "%"));
            }

            //实体卡号
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@card_no", "%"));
            }

            //卡类型
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@card_type", "%"));
            }
            //方案号
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // The plan number is passed exactly, without a wildcard; when missing, '' is sent,
                // which selects all plans.
                parameters.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim()));
            }
            else
            {
                parameters.Add(new SqlParameter("@plan_no", string.Empty));
            }

            //是否发送方案
            if (conditions.ContainsKey("isSend") && !string.IsNullOrEmpty(conditions["isSend"].ToObject<string>().Trim()))
            {
                // Y maps to "是" and N maps to "否". Any other value, or a missing or blank one,
                // maps to '%'.
                if (conditions["isSend"].ToObject<string>().Trim() == "Y")
                    parameters.Add(new SqlParameter("@isSend", "是"));
                else if (conditions["isSend"].ToObject<string>().Trim() == "N")
                    parameters.Add(new SqlParameter("@isSend", "否"));
                else parameters.Add(new SqlParameter("@isSend", "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@isSend", "%"));
            }
            return parameters;
        }

        protected override string GetDefaultSort()
        {
            return "plan_no asc";
        }

        /// <summary>
        /// Adds an approve_flag == "1" filter to queryExp. When the caller passes a list, that is
        /// the caller's own list, so it still holds the extra filter after the call. The query is
        /// keyed on plan_no, and total receives the count the repository reports.
        /// </summary>
        public virtual List<object> QuerySheetNoList(string planNo, string tradeType, List<Expression<Func<t_rm_vipstoragecard_master, bool>>> queryExp, int? pageIndex, int? pageSize, out int total)
        {
            if (queryExp == null) queryExp = new List<Expression<Func<t_rm_vipstoragecard_master, bool>>>();

            Expression<Func<t_rm_vipstoragecard_master, bool>> eq =
                m => m.approve_flag == "1";
            queryExp.Add(eq);
            var list = Repository.Query<t_rm_vipstoragecard_master, string>(queryExp, m => m.plan_no, false, pageIndex, pageSize, out total);
            return Convert2SheetNoDTO(list);
        }
        public virtual List<object> Convert2SheetNoDTO(IQueryable<t_rm_vipstoragecard_master> masters)
        {
            // Select is applied to the query and ToList runs it, so each element is an anonymous
            // object holding only plan_no and plan_name.
            var sheetNoDTO = masters.Select(m => new { m.plan_no, m.plan_name }).ToList<object>();
            return sheetNoDTO;
        }
    }
}
