/*
 * Counts member-to-salesman flow records per salesman per calendar day for a report built on
 * BaseReportAppService. GetSqlString and GetParams test the same condition keys in the same way,
 * so every @name placed in the WHERE text gets a matching SqlParameter. Change the two methods
 * together. The sum expression totals the daily counts, and rows sort newest day first by default.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSaleManQueryCntAppService : BaseReportAppService<RptVipSaleManQueryCntDTO>
    {
        private IVipSettingService _sysVipSet;

        public RptVipSaleManQueryCntAppService()
        {
            _sysVipSet = new VipSettingService();
        }


        /// <summary>
        /// Joins salesmen to their flow rows and groups them by salesman and day. Style 120 with
        /// varchar(10) keeps only the yyyy-mm-dd part, and sum(1) counts the rows in each group.
        /// {0} receives the optional AND clauses built below, so "where 1=1" stays valid when none
        /// of them apply.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = @"
					select sm.sale_id, sm.sale_name, convert(varchar(10),rvm.oper_date,120) as oper_date , sum(1) as vip_cnt 
					from t_rm_saleman as sm 
					inner join t_rm_vip_saleman_flow as rvm on sm.sale_id = rvm.sale_id 
					where 1=1 {0}
					group by sm.sale_id, sm.sale_name, convert(varchar(10),rvm.oper_date,120)
				";

            StringBuilder strSqlWhere = new StringBuilder();
            // A key that is present but holds only blank text adds no clause. GetParams skips the
            // same case, so no placeholder is left unbound.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strSqlWhere.Append(" AND rvm.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strSqlWhere.Append(" AND rvm.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                strSqlWhere.Append(" AND (sm.sale_id LIKE @sale_man)");
            }

            // Only operators other than "1001" can be narrowed to a single salesman. For "1001",
            // sale_flag is ignored here, although GetParams still binds @sale_id.
            if (currentOperId != "1001")
            {
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    strSqlWhere.Append(" and( sm.sale_id = @sale_id ) ");
                }
            }
            
            // The leading space keeps the first AND apart from "1=1" in the template.
            string strWhere = strSqlWhere.Length > 0 ? string.Format(" {0}", strSqlWhere.ToString()) : "";
            string _sql = String.Format(sql, strWhere);
            return _sql;
        }


        /// <summary>
        /// Totals the per-day vip_cnt column that the grouped query produces.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(vip_cnt) AS vip_cnt";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? _beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // This bound is used only if the token converts to a null DateTime. Otherwise the
                // supplied value is the lower bound.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (_beginDate.HasValue)
                    beginDate = _beginDate.Value;
                parameters.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? _endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (_endDate.HasValue)
                {
                    // An end day of today or later, with a time supplied, is capped at that time.
                    // Any earlier end day is pushed to 23:59:59 so the whole day counts; for
                    // example, an end day given as 00:00:00 becomes 23:59:59 of that day.
                    if (DateTime.Compare(_endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = _endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
              parameters.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The trailing % makes this a prefix match: "S01" matches sale_id "S01" and
                // "S010".
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing sale_id key binds an empty string.
                parameters.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }

            return parameters;
        }
        protected override string GetDefaultSort()
        {
            return "oper_date desc";
        }
    }
}
