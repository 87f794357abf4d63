/*
 * Lists stored-value top-ups and payments on member cards. GetSqlString returns a SELECT over the
 * stored-value ledger with a {0} slot for an optional card prefix. GetParams supplies that prefix
 * together with the date bounds the SQL always references. Rows map to MRptVipSaveComsumDTO, whose
 * typeStr labels the 0/1 type column computed here.
 */
namespace EVMETOR.ESHOP5.Application.Phone
{
    using Core;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text;

    public class MRptVipSaveComsumAppService : BasePhoneReportAppService<MRptVipSaveComsumDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, 
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder whereStr = new StringBuilder();

            // oper_type 4 and 6 map to type 0, and every other oper_type maps to 1; typeStr turns
            // these values into labels. The comma joins keep only ledger rows whose card has a vip
            // record and whose card's branch exists in t_bd_branch_info. Rows with a zero or null
            // consum_amt are dropped.
            string sqlCMDTemplate = @" SELECT 
 b.oper_type,
        b.consum_amt as save_amt ,
        b.ope_date AS oper_date ,
        (case b.oper_type WHEN 4 THEN 0 --充值
         WHEN 6 THEN 0
        else 1 end) AS type --消费
FROM    t_rm_vip_info a with(nolock) ,
        t_rm_vip_savelist b with(nolock),
		t_bd_branch_info bd with(nolock) 
 WHERE 1=1  AND a.card_id = b.card_id AND a.branch_no = bd.branch_no 
 and isnull(b.consum_amt,0)<>0 AND (@beginDate IS NULL OR b.ope_date>=@beginDate) AND (@endDate IS NULL OR b.ope_date<@endDate)  {0}";

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.card_id like @card_id");
            }



            //组织生成的sql
            var sqlCMD = string.Format(sqlCMDTemplate, whereStr);
            return sqlCMD;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> listPara = new List<SqlParameter>();

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // This is a prefix pattern, so "8800" becomes "8800%", with a fixed size of 20. It
                // uses the same test as GetSqlString, which keeps the placeholder and the
                // parameter paired.
                listPara.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
            }
            if (conditions.ContainsKey("type") && !string.IsNullOrEmpty(conditions["type"].ToObject<string>().Trim()))
            {
                var type = conditions["type"].ToObject<string>().Trim();
                // "week" covers today plus the six days before it, "month" covers 31 days, and
                // "quater" starts three calendar months back. Every end bound is tomorrow's
                // midnight and is exclusive.
                switch (type)
                {
                    case "week":
                        listPara.Add(new SqlParameter("@beginDate", DateTime.Now.AddDays(-6).Date) { SqlDbType = SqlDbType.DateTime });
                        listPara.Add(new SqlParameter("@endDate", DateTime.Now.AddDays(1).Date) { SqlDbType = SqlDbType.DateTime });
                        break;
                    case "month":
                        listPara.Add(new SqlParameter("@beginDate", DateTime.Now.AddDays(-30).Date) { SqlDbType = SqlDbType.DateTime });
                        listPara.Add(new SqlParameter("@endDate", DateTime.Now.AddDays(1).Date) { SqlDbType = SqlDbType.DateTime });
                        break;
                    case "quater":
                        listPara.Add(new SqlParameter("@beginDate", DateTime.Now.AddMonths(-3).Date) { SqlDbType = SqlDbType.DateTime });
                        listPara.Add(new SqlParameter("@endDate", DateTime.Now.AddDays(1).Date) { SqlDbType = SqlDbType.DateTime });
                        break;
                    default:
                        break;
                }
            }
            // When no period is recognised, both bounds are sent as DBNull, which disables the
            // range; the command text uses both names either way.
            if (!listPara.Any(p => p.ParameterName == "@beginDate"))
            {
                listPara.Add(new SqlParameter("@beginDate", DBNull.Value) { SqlDbType = SqlDbType.DateTime });
                listPara.Add(new SqlParameter("@endDate", DBNull.Value) { SqlDbType = SqlDbType.DateTime });
            }

            return listPara;
        }

        protected override string GetDefaultSort()
        {
            return "oper_date DESC";
        }
    }
}
