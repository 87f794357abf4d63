/*
 * Lists VIP member rows for a card type, with contact details, sale dates, branch and salesperson.
 * GetSPParams passes the cardType and tempTable conditions through as @card_type and @temp_table.
 * These match the named arguments of the stored-procedure call in GetSPSqlString. GetSqlString
 * reads the rows from the global temp table ##RptVipStructureComparedAnalysisDetail, ordered by
 * card_id by default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 客户结构对比分析详细报表
    /// </summary>
    public class RptVipStructureComparedAnalysisDetailAppService : BaseReportAppService<RptVipStructureComparedAnalysisDetailDTO>
    {
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> sps = new List<SqlParameter>();

            if (conditions.ContainsKey("cardType"))
            {
                // Unlike the comparison report, values go through as given, neither trimmed nor
                // given a trailing %. A missing key simply leaves the parameter out.
                sps.Add(new SqlParameter("@card_type", conditions["cardType"].ToObject<string>()));
            }
            if (conditions.ContainsKey("tempTable"))
            {
                sps.Add(new SqlParameter("@temp_table", conditions["tempTable"].ToObject<string>()));
            }
            return sps;
        }

        protected override string GetSPSqlString()
        {
            // The argument names must stay in step with the parameters added in GetSPParams.
            return @"execute pr_vip_structure_report_active_vipinfo @card_type=@card_type,@temp_table=@temp_table;";
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The columns are read as stored, and no ratios or derived values are computed here.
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
                    from ##RptVipStructureComparedAnalysisDetail";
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
