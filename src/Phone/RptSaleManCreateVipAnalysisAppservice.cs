/*
 * Builds a report that counts member cards per branch, grouped by branch code and name, for
 * records whose oper_date lies between the begin and end parameters. GetSqlString only adds the
 * branch-rights condition to a fixed query. GetParams supplies the two dates, which the query
 * always references.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Phone;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Text;
using System;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptSaleManCreateVipAnalysisAppservice : BasePhoneReportAppService<RptSaleManCreateVipAnalysisDTO>
    {


        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string exceSql = "";
            StringBuilder strWhere = new StringBuilder();


            // Dates are compared as full datetimes, not by day, so the 23:59:59 end time set in
            // GetParams is what brings in the whole final day. count(vip.card_id) skips rows whose
            // card_id is null.
            exceSql = @"select vip.branch_no,bran.branch_name,count( vip.card_id) as vip_nums  
                                  from t_rm_vip_info vip inner join t_bd_branch_info bran on vip.branch_no=bran.branch_no
                                  WHERE 1=1 AND vip.oper_date>=@beginDate and vip.oper_date <= @endDate {0}
                                  group by vip.branch_no,bran.branch_name";

            // The branch-rights condition is written against the vip alias, so the table must keep
            // that alias.
            string condPrice = GrantByBranch("vip", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere.Append(condPrice);

            var strSql = string.Format(exceSql, strWhere);
            return strSql;

        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {

            // Both keys must be present, or the request fails with an exception before any SQL
            // runs. A key present with a blank value passes this check but adds no parameter.
            if (!conditions.ContainsKey("beginDate") || !conditions.ContainsKey("endDate") )
            {
                throw new Exception("请选择时间条件进行查询！");
            }

            DateTime? curDate = DateTime.Now;
            var param = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                var dbBeginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue)
                    dbBeginTime = beginTime.Value;
                param.Add(new SqlParameter("@beginDate", dbBeginTime) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                var dbEndTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // An end at or after now is capped at the time captured when the method
                    // started. A past bare date at midnight becomes 23:59:59 that day, while a
                    // past end with a time keeps it.
                    if (DateTime.Compare(endTime.Value, DateTime.Now) >= 0 && curDate != null)
                    {
                        dbEndTime = curDate.Value;
                    }
                    else
                    {
                        if (endTime.Value.TimeOfDay.Ticks > 0)
                            dbEndTime = endTime.Value;
                        else
                            dbEndTime = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                param.Add(new SqlParameter("@endDate", dbEndTime) { SqlDbType = System.Data.SqlDbType.DateTime });
            }



            return param;
        }

        protected override string GetDefaultSort()
        {
            return string.Empty;
        }

        public RptSaleManCreateVipAnalysisAppservice()
        {
        }
    }
}
