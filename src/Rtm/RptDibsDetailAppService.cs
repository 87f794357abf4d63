/*
 * Builds the stored-value card flow detail report, with one row per t_rm_payflow entry of pay_way
 * LEP or LEV plus its card, branch and operator data. It also supplies the LIKE and date
 * parameters that go with it. GetSqlString collects every condition in one builder, including a
 * branch restriction derived from the operator's grant, and places it into the single {0} slot as
 * the WHERE clause. GetParams adds a value for each filter under the same key test. No totals row
 * is defined, and rows sort by operation time.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;

using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// AppService层  仅是对Domain层的一个包装，不建议增加业务逻辑operLogService
    /// 命名规范 实体类+AppService
    /// </summary>
    public class RptDibsDetailAppService : BaseReportAppService<RptDibsDetailDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // pay_way shows one label for LEV rows and the other for everything else, which after
            // the filter below means LEP. card_type_name comes from a database function on the
            // card type.
            string f_sqlString = @"SELECT	flow_no,
		                                   a.branch_no ,
		                                   branch_name ,
		                                   pay_way =(CASE pay_way WHEN 'LEV' THEN '存入' ELSE '使用' END ),
		                                   a.card_id ,
		                                   a.card_no , 
		                                   card_type ,
		                                   a.oper_date ,
		                                   a.oper_id, 
		                                   card_type_name= dbo.fn_get_card_type_name(t_rm_vip_info.card_type),
		                                   pay_amount, a.memo  		
                                 FROM  t_rm_payflow a
                                             left join t_rm_vip_info on a.card_id=t_rm_vip_info.card_id
                                             left join t_bd_branch_info on t_bd_branch_info.branch_no = a.branch_no
                              -- WHERE 1=1  AND ( a.pay_way in ( 'LEP','LEV')) 
                                    {0}
                     
                              ";

            StringBuilder sb = new StringBuilder();
            // The pay_way filter is always present, so the builder is never empty and the WHERE
            // 1=1 prefix is always produced.
            sb.Append(" AND ( a.pay_way in ( 'LEP','LEV')) ");
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date <= @endDate ");
            }
            // Card, type, sheet and operator filters all use LIKE, and GetParams appends % so they
            // match by prefix; sheet_no is matched against flow_no.
            if (conditions.ContainsKey("card_id") &&
                !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") &&
                !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") &&
                !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_vip_info.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("sheet_no") &&
                !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.flow_no LIKE @sheet_no");
            }

            if (conditions.ContainsKey("oper_id") &&
                !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_id LIKE @oper_id ");
            }

            // Branch limits apply to every operator except "1001". For a branch other than "0000",
            // the first four characters of branch_no must equal the grant text; for "0000" with
            // area login, they must be in the grant list. An empty grant appends 1=2, which
            // returns no rows, and branch "0000" without area login gets no branch limit. The
            // grant is spliced in as SQL text, not as a parameter.
            var condition = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(condition))
                        sb.Append(" AND left(a.branch_no,4)=" + condition);
                    else
                        sb.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(condition))
                        sb.Append(" AND left(a.branch_no,4) IN(" + condition + ")");
                    else
                        sb.Append(" AND 1=2");
                }
            }

            string where = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            // Only slot {0} exists, so the whole WHERE text replaces it at the end of the query.
            string result = string.Format(f_sqlString, where);

            return result;
        }

        protected override string GetSumSqlString()
        {
            // Returns null; this report defines no sum expressions.
            return null;
        }

        protected override string GetDefaultSort()
        {
            // Default order is by operation time.
            return "oper_date";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {

            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Dates are passed as DateTime values here, and each is added only when
                // GetSqlString added its clause. A null conversion keeps the far-past default.
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt != null)
                {
                    beginDate = (DateTime)dt;
                }
                parameters.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999,1,1,0,0,0);
                if (dt!=null) {
                    DateTime selectDate = (DateTime)dt;
                    DateTime now = DateTime.Now;
                    // An end day of today or later with a caller time ends at that time. Earlier
                    // days end at 23:59:59, so the <= bound includes the whole day.
                    if (DateTime.Compare(selectDate,now.Date)>=0 && time!=null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = ((DateTime)dt).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("card_id") &&
                !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // Each text filter is trimmed and suffixed with %, so card "88" matches "881" and
                // "8800".
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("card_no") &&
                !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("card_type") &&
                !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") &&
                !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("oper_id") &&
                !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }

    }
}
