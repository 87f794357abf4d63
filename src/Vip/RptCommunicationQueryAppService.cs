using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// The reports on the member contact plans (t_vip_gt_plan_master p, member t_rm_vip_info vi).
    /// The subclass gives the query and appends GetWhereString to it; the plan and member filters
    /// of the where clause and their parameters come from here.
    /// </summary>
    public abstract class RptCommunicationQueryAppService<TReportDTO> : BaseReportAppService<TReportDTO> where TReportDTO : BaseReportDTO, new()
    {
        /// <summary>
        /// " where 1=1" with the filters given: plan_no and mk_no (prefix) on the plan, the plan
        /// period overlapping beginDate..endDate, card_no and sale_id (prefix) on the member, and
        /// the operator's branches on the member's branch.
        /// </summary>
        public virtual string GetWhereString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var where = new StringBuilder(" where 1=1");
            if (HasCondition(conditions, "plan_no")) where.Append(" and p.plan_no LIKE @plan_no");
            if (HasCondition(conditions, "mk_no")) where.Append(" and p.mk_no LIKE @mk_no");
            if (HasCondition(conditions, "beginDate")) where.Append(" and p.end_date >= @beginDate");
            if (HasCondition(conditions, "endDate")) where.Append(" and p.begin_date <= @endDate");
            if (HasCondition(conditions, "card_no")) where.Append(" and vi.card_no LIKE @card_no");
            if (HasCondition(conditions, "sale_id")) where.Append(" and vi.sale_id LIKE @sale_id");
            where.Append(GrantByBranch("vi", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            return where.ToString();
        }

        /// <summary>The parameters of the filters of GetWhereString.</summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            var parameters = new List<SqlParameter>();
            foreach (string key in new[] { "plan_no", "mk_no", "card_no", "sale_id" })
            {
                if (HasCondition(conditions, key)) parameters.Add(new SqlParameter("@" + key, GetExactOrPartParam(conditions[key].ToObject<string>(), false)));
            }
            if (HasCondition(conditions, "beginDate")) parameters.Add(new SqlParameter("@beginDate", GetConditionValue<DateTime>(conditions, "beginDate")));
            if (HasCondition(conditions, "endDate")) parameters.Add(new SqlParameter("@endDate", GetConditionValue<DateTime>(conditions, "endDate").Date.AddDays(1).AddSeconds(-1)));
            return parameters;
        }

        private bool HasCondition(Dictionary<string, JToken> conditions, string key)
        {
            return !string.IsNullOrWhiteSpace(GetConditionValue<string>(conditions, key));
        }
    }
}
