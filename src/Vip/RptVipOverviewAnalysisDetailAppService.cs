/*
 * A member detail report runs pr_vip_new_judge_vipinfo for a type, branch, condition and temp
 * table name, then reads member rows from ##RptVipOverviewAnalysisDetail into
 * RptVipOverviewAnalysisDetailDTO ordered by card_id. It returns no sum expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Core;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipOverviewAnalysisDetailAppService : BaseReportAppService<RptVipOverviewAnalysisDetailDTO>
    {
        /// <summary>
        /// All four conditions are passed through as strings, with no trimming and no NULL
        /// defaults. A parameter appears only when its key is present.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            if (conditions.ContainsKey("typeId"))
            {
                spParams.Add(new SqlParameter("@type_id", conditions["typeId"].ToObject<string>()));
            }
            if (conditions.ContainsKey("branchNo"))
            {
                // Unlike the summary reports, the branch number is sent exactly as given, with no
                // trailing %, so it is not turned into a prefix pattern.
                spParams.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>()));
            }
            if (conditions.ContainsKey("condId"))
            {
                spParams.Add(new SqlParameter("@cond_id", conditions["condId"].ToObject<string>()));
            }
            // The temp table name is forwarded as it is, in the same way the evaluation services
            // forward it to pr_vip_new_judge.
            if (conditions.ContainsKey("tempTable"))
            {
                spParams.Add(new SqlParameter("@temp_table", conditions["tempTable"].ToObject<string>()));
            }
            return spParams;
        }
        protected override string GetSPSqlString()
        {
            return "execute pr_vip_new_judge_vipinfo @type_id=@type_id,@branch_no=@branch_no,@cond_id=@cond_id,@temp_table=@temp_table;";
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The select returns member identity, contact details, three numbered sale dates plus
            // the last one, the branch and salesman, and oper_date, with no filtering in the
            // select itself.
            return @"select 
                        card_id,
                        vip_name,
                        vip_sex,
                        birthday,
                        mobile,
                        live_place,
                        saledate_one,
                        saledate_two,
                        saledate_three,
                        saledate_last,
                        branch_no,
                        branch_name,
                        oper_date,
                        sale_id,
                        sale_name
                    from ##RptVipOverviewAnalysisDetail";
        }
        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "card_id asc";
        }
    }
}
