/*
 * Builds a phone report of points movements on member cards. GetSqlString returns a SELECT over
 * the points ledger whose {0} slot is filled with an optional card filter and branch-permission
 * clauses, and GetParams returns the matching parameters. Both methods test card_id the same way,
 * so the @card_id placeholder and its parameter always come as a pair. @beginDate and @endDate are
 * referenced unconditionally, so GetParams always supplies both.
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

    public class MRptVipIntegralRecordAppService : BasePhoneReportAppService<MRptVipIntegralRecordDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder whereStr = new StringBuilder();

            // Signed points are db_flag times acc_num with null read as 0; for example, db_flag -1
            // and acc_num 50 give -50. Rows whose product is zero are dropped. A null @beginDate
            // or @endDate turns that bound off, and @endDate is exclusive.
            string sqlCMDTemplate = @"  SELECT 
                                a.card_id ,
                                a.card_no ,
                                a.oper_type ,
                                a.ope_date as date ,
                                integral = a.db_flag * ISNULL(a.acc_num, 0) ,
                                a.oper_des as type
                         FROM   t_rm_vip_acclist a
                                LEFT JOIN t_rm_vip_info AS d ON a.card_id = d.card_id
		                        LEFT JOIN t_bd_branch_info b ON a.branch_no = b.branch_no
                                LEFT JOIN  t_rm_vip_info  w ON a.card_id = w.card_id
                         WHERE 1=1 and a.db_flag * ISNULL(a.acc_num, 0) <> 0 AND (@beginDate IS NULL OR a.ope_date>=@beginDate) AND (@endDate IS NULL OR a.ope_date<@endDate) {0}";


            // A blank or whitespace-only card_id adds no filter. Any other value is matched as a
            // prefix through the LIKE pattern built in GetParams.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.card_id like @card_id");
            }

            #region 数据权限控制

            //特别规定，管理员登录以为，只能查前台门店的还有总公司的，不可查看微商城，线下货主单卷的。
            string grantBranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch clause at all. For every other operator, an empty
            // grant list appends 1=2, which returns no rows. Only the first four characters of the
            // ledger row's branch_no are compared.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchs))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // grantBranchs is spliced in as SQL text. A row passes when its branch
                            // has that value as branch_header, or when it is that branch itself
                            // with trade_type '1'.
                            whereStr.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchs + " or (trade_type = '1' and branch_no =" + grantBranchs + ") )");
                        }
                        else
                        {
                            whereStr.Append(" AND left(a.branch_no,4)=" + grantBranchs);
                        }
                    }
                    else
                        whereStr.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantBranchs))
                    {
                        // Because grantBranchs lands inside IN(...), it must be a comma-separated
                        // list of literals. Rows in any trade_type '1' branch are excluded even
                        // when they are granted.
                        whereStr.Append(" AND left(a.branch_no,4) IN(" + grantBranchs + ")");
                        whereStr.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        whereStr.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchs))
                    {
                        // Here the grant list is only checked for emptiness. Rows are kept unless
                        // their branch has a branch_header other than '0000' or a trade_type of
                        // '1'.
                        whereStr.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        whereStr.Append(" AND 1=2");
                }
            }
            #endregion

            //组织生成的sql
            var sqlCMD = string.Format(sqlCMDTemplate, whereStr);
            return sqlCMD;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> listPara = new List<SqlParameter>();

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The trimmed input plus '%' forms a prefix pattern, so "8800" becomes "8800%".
                // The size is fixed at 20.
                listPara.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
            }

            if (conditions.ContainsKey("type") && !string.IsNullOrEmpty(conditions["type"].ToObject<string>().Trim()))
            {
                var type = conditions["type"].ToObject<string>().Trim();
                // Every recognised period starts at a midnight and ends at tomorrow's midnight,
                // which is exclusive. "week" covers today plus the six days before it, "month"
                // covers 31 days, and "quater" starts three calendar months back. Any other value
                // adds nothing here.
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
            // With no recognised period, both bounds are sent as DBNull, so the IS NULL tests in
            // the SQL switch the range off.
            if (!listPara.Any(p => p.ParameterName == "@beginDate"))
            {
                listPara.Add(new SqlParameter("@beginDate", DBNull.Value) { SqlDbType = SqlDbType.DateTime });
                listPara.Add(new SqlParameter("@endDate", DBNull.Value) { SqlDbType = SqlDbType.DateTime });
            }

            return listPara;
        }


        /// <summary>
        /// This must name a SELECT alias; "date" is the alias given to a.ope_date.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "date desc";
        }
    }
}
