/*
 * Builds the SQL and parameters for a per-branch summary of member points. GetSqlString fills a
 * fixed template: three per-card sub-queries over t_rm_vip_acclist each sum acc_num for one kind
 * of entry (consumption points, point rewards, check-in points), they are left-joined onto each
 * member row, and the outer query groups those rows by the member's branch. Filters and the
 * operator's scope rules are collected into four WHERE strings, while GetParams supplies the
 * values for the @ names those strings mention, so both methods must test the condition keys in
 * the same way. GetSumSqlString and GetDefaultSort give the total expressions and the default
 * order, and RptScoreSummaryDTO carries one grouped row.
 */
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System;
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptScoreSummaryAppService : BaseReportAppService<RptScoreSummaryDTO>
    {
        /// <summary>
        /// Card-type scope lookup, created once in the constructor and consulted only for operators
        /// other than 1001.
        /// </summary>
        IVipSettingService _sysVipSet;

        public RptScoreSummaryAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// Returns the full query text. Date, card, branch and other user filters only name
        /// parameters, while the card-type list and granted branches from the scope lookups are
        /// written into the text itself. A missing key or a blank, whitespace-only value adds no
        /// filter.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Placeholders {0} to {2} take the WHERE of the three sub-queries and {3} the WHERE of
            // the member query. Each sub-query yields at most one row per card_id, so the left
            // joins keep one row per member, and members with no matching entries get 0 through
            // ISNULL. After grouping, now_acc_num sums acc_num minus dec_num: two members at 300
            // and 50 after deductions show 350 for their branch. vip_num is COUNT(branch_no), so
            // it counts that branch's members.
            var InfoSql = @"select branch_no,
        branch_name,
        sum(acc_num) as acc_num,
        sum(dec_num) as dec_num,
        SUM(now_acc_num) as now_acc_num,
        SUM(consum_amt) as consum_amt,
        sum(accXFJF) as accXFJF,
        sum(accJFJL) as accJFJL,
        sum(accQDJF)  as  accQDJF,
        count(branch_no) as vip_num
        from(
 SELECT a.card_id ,
        a.card_no ,
        a.card_type ,
        ( dbo.fn_get_card_type_name(a.card_type) ) AS type_name ,
        a.branch_no ,
        b.branch_name ,
        a.vip_name ,
        a.vip_sex ,
        a.vip_add ,
        a.vip_zip ,
        a.vip_tel ,
        a.card_status ,
        a.vip_start_date ,
        a.vip_end_date ,
        a.sale_id,
        consum_amt = ISNULL(a.consum_amt, 0) ,
        acc_num = ISNULL(a.acc_num, 0) ,
        dec_num = ISNULL(a.dec_num, 0) ,
        now_acc_num = ISNULL(a.acc_num, 0) - ISNULL(a.dec_num, 0) ,
        ISNULL(c.accXFJF, 0) AS accXFJF ,
        ISNULL(d.accJFJL, 0) AS accJFJL ,
        ISNULL(q.accQDJF, 0) AS accQDJF,
        a.mobile
 FROM   t_rm_vip_info a
        LEFT JOIN t_bd_branch_info b ON a.branch_no = b.branch_no
        LEFT OUTER JOIN ( SELECT    a.card_id ,
                                    SUM(ISNULL(a.acc_num,0)) AS accXFJF
                          FROM      t_rm_vip_acclist a
                                    INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
                          {0}
                          GROUP BY  a.card_id
                        ) c ON a.card_id = c.card_id
        LEFT OUTER JOIN ( SELECT    a.card_id ,
                                    SUM(ISNULL(a.acc_num,0)) AS accJFJL
                          FROM      t_rm_vip_acclist a
                                    INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
                          {1}
                          GROUP BY  a.card_id
                        ) d ON a.card_id = d.card_id
        LEFT OUTER JOIN ( SELECT    a.card_id ,
                                    SUM(ISNULL(a.acc_num,0)) AS accQDJF
                          FROM      t_rm_vip_acclist a
                                    INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
                          {2}
                          GROUP BY  a.card_id
                        ) AS q ON a.card_id = q.card_id
             {3})  info   
             group by  branch_no,branch_name   ";

            // One builder per sub-query plus WhereSql for the member query. Inside the sub-queries
            // a is the acclist row and b the member row, while in the member query a is the member
            // row and b its branch, which is why each shared filter is written with b three times
            // and with a once.
            StringBuilder ConJFXFSql = new StringBuilder();
            StringBuilder ConJFJLSql = new StringBuilder();
            StringBuilder ConJFQDSql = new StringBuilder();
            StringBuilder WhereSql = new StringBuilder();
            // Each sub-query is tied to its oper_des value, so these builders are never empty and
            // their sub-queries always get a WHERE clause; the check-in sum accepts either of two
            // descriptions.
            ConJFXFSql.Append("AND a.oper_des = '会员消费积分'");
            ConJFJLSql.Append("AND a.oper_des = '积分奖励'");
            ConJFQDSql.Append("AND (a.oper_des = '签到赠送积分' or a.oper_des = '签到有礼')");

            // The date range is tested on the member row's oper_date in all four places, so it
            // selects which members take part rather than which acclist entries are summed.
            if (conditions.ContainsKey("cardbeginDate") && !string.IsNullOrEmpty(conditions["cardbeginDate"].ToObject<string>().Trim()))
            {
                ConJFXFSql.Append(" AND b.oper_date >= @beginDate ");
                ConJFJLSql.Append(" AND b.oper_date >= @beginDate ");
                ConJFQDSql.Append(" AND b.oper_date >= @beginDate ");
                WhereSql.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("cardendDate") && !string.IsNullOrEmpty(conditions["cardendDate"].ToObject<string>().Trim()))
            {
                ConJFXFSql.Append(" AND b.oper_date <= @endDate ");
                ConJFJLSql.Append(" AND b.oper_date <= @endDate ");
                ConJFQDSql.Append(" AND b.oper_date <= @endDate ");
                WhereSql.Append(" AND a.oper_date <= @endDate ");
            }
            // card_no, branch_no and card_id reach all four queries; GetParams appends %, so each
            // matches by prefix.
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                ConJFXFSql.Append(" AND b.card_no LIKE @card_no");
                ConJFJLSql.Append(" AND b.card_no LIKE @card_no");
                ConJFQDSql.Append(" AND b.card_no LIKE @card_no");
                WhereSql.Append(" AND a.card_no LIKE @card_no");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                ConJFXFSql.Append(" AND b.branch_no LIKE @branch_no");
                ConJFJLSql.Append(" AND b.branch_no LIKE @branch_no");
                ConJFQDSql.Append(" AND b.branch_no LIKE @branch_no");
                WhereSql.Append(" AND a.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                ConJFXFSql.Append(" AND b.card_id LIKE @card_id");
                ConJFJLSql.Append(" AND b.card_id LIKE @card_id");
                ConJFQDSql.Append(" AND b.card_id LIKE @card_id");
                WhereSql.Append(" AND a.card_id LIKE @card_id");
            }

            // From here on the filters reach only the member query; a member dropped here is
            // simply absent from the grouping, since the sub-queries only feed its joined totals.
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                WhereSql.Append(" AND a.card_type LIKE @card_type");
            }

            // The score bounds test the same acc_num minus dec_num that becomes now_acc_num. The
            // raw string is not trimmed here and must also convert to a decimal; GetParams uses
            // the same test, so @scoreNum1 is declared exactly when it is referenced.
            if (conditions.ContainsKey("scoreNum1") && !string.IsNullOrEmpty(conditions["scoreNum1"].ToObject<string>()) && conditions["scoreNum1"].ToObject<decimal?>().HasValue)
            {
                WhereSql.Append(" AND (ISNULL(a.acc_num, 0) - ISNULL(a.dec_num, 0)) >= @scoreNum1");
            }

            if (conditions.ContainsKey("scoreNum2") && !string.IsNullOrEmpty(conditions["scoreNum2"].ToObject<string>()) && conditions["scoreNum2"].ToObject<decimal?>().HasValue)
            {
                WhereSql.Append(" AND (ISNULL(a.acc_num, 0) - ISNULL(a.dec_num, 0)) <= @scoreNum2");
            }

            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                WhereSql.Append(" AND a.mobile LIKE @mobile");
            }

            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                WhereSql.Append(" AND  a.card_status like @card_status");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                WhereSql.Append(" AND a.sale_id LIKE @sale_man");
            }

            // Operator 1001 gets no scope filter; every other operator has the rows narrowed by
            // salesperson, card type or granted branches.
            if (currentOperId != "1001")
            {
                var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag true only members whose sale_id equals @sale_flag_id are kept,
                // and the card-type and branch rules below are skipped.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    WhereSql.Append(" and( a.sale_id = @sale_flag_id ) ");
                }
                else
                {
                    // A non-empty result is written straight into an IN list, so it has to already
                    // be SQL list text; when present it takes the place of the branch rules in
                    // both outer paths.
                    string cardTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Branch 0000 with area login: use the card types if any; otherwise, only when
                    // the system value vip_manage_by_area is 1, require the first four characters
                    // of the branch number to be in the grant list, adding 1=2 so that nothing is
                    // returned when that list is empty.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(cardTypes))
                        {
                            WhereSql.Append(" and a.card_type in (" + cardTypes + ") ");
                        }
                        else
                        {
                            var IsVipManageByArea = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0");
                            bool IsMana = IsVipManageByArea == "1";
                            if (IsMana) //是否需要根据管理范围进行控制
                            {
                                if (!string.IsNullOrEmpty(grantBranch))
                                    WhereSql.Append(" AND left(b.branch_no,4) IN(" + grantBranch + ")");
                                else
                                    WhereSql.Append(" AND 1=2");//登录用户无任何管理权限，返回空
                            }
                        }
                    }
                    else
                    {
                        // Branch 0000 without area login gets no scope filter here.
                        if (currentBranchNo != "0000")
                        {
                            if (!string.IsNullOrEmpty(cardTypes))
                            {
                                WhereSql.Append(" and a.card_type in (" + cardTypes + ") ");
                            }
                            else
                            {
                                // Trade type 1 keeps members whose branch prefix is a branch
                                // headed by the granted one or is the granted trade-type-1 branch;
                                // IsVipOnly 0 also admits any member of a branch flagged isviponly
                                // 0. IsVipOnly is read without a ContainsKey test, so callers
                                // reaching this path must supply it.
                                if (currentBranchTradeType == "1")
                                {
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    {
                                        WhereSql.Append(" AND ( b.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                                    + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                    }
                                    else
                                    {
                                        WhereSql.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                                    + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                                    }
                                }
                                else
                                {
                                    // Other trade types: IsVipOnly 0 keeps members of branches
                                    // flagged isviponly 0; any other value keeps only flagged
                                    // branches that are also in the grant list.
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    {
                                        WhereSql.Append(" AND b.isviponly='0'");
                                    }
                                    else
                                    {
                                        WhereSql.Append(" AND b.isviponly='1'");
                                        WhereSql.Append(" AND a.branch_no IN(" + grantBranch + ")");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Only the main builder can be empty, in which case {3} becomes an empty string and
            // the member query runs without a WHERE.
            var conJFXFWhere = ConJFXFSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", ConJFXFSql.ToString()) : "";
            var conJFJLWhere = ConJFJLSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", ConJFJLSql.ToString()) : "";
            var conJFQDWhere = ConJFQDSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", ConJFQDSql.ToString()) : "";
            var mainWhere = WhereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", WhereSql.ToString()) : "";

            var sql = string.Format(InfoSql, conJFXFWhere, conJFJLWhere, conJFQDWhere, mainWhere);
            return sql;
        }

        /// <summary>
        /// Returns SUM expressions over the column aliases of the GetSqlString query; vip_num and
        /// the branch columns have no entry here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return
                @"SUM(acc_num) AS acc_num,SUM(accXFJF) AS accXFJF,SUM(accJFJL) AS accJFJL,
                     SUM(accQDJF) AS accQDJF,SUM(dec_num) AS dec_num,SUM(now_acc_num) AS now_acc_num,SUM(consum_amt) AS consum_amt";
        }
        /// <summary>
        /// Declares one parameter for each @ name GetSqlString may emit, using the same key and
        /// blank tests so that every referenced name is bound. The time argument is used only for
        /// the end date.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lstParams = new List<SqlParameter>();
            if (conditions.ContainsKey("cardbeginDate") && !string.IsNullOrEmpty(conditions["cardbeginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, a fixed early fallback is bound so @beginDate
                // still exists for the filter text.
                DateTime? bdt = conditions["cardbeginDate"].ToObject<DateTime?>();
                DateTime dtCardBegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (bdt != null) dtCardBegin = (DateTime)bdt;
                lstParams.Add(new SqlParameter("@beginDate", dtCardBegin));
            }

            if (conditions.ContainsKey("cardendDate") && !string.IsNullOrEmpty(conditions["cardendDate"].ToObject<string>().Trim()))
            {
                DateTime? edt = conditions["cardendDate"].ToObject<DateTime?>();
                DateTime dtEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                // An end day of today or later is replaced by the supplied time when there is one;
                // otherwise day D becomes D 23:59:59 so the whole day is included. A null
                // conversion binds a far-future fallback.
                if (edt != null)
                {
                    DateTime dt = (DateTime)edt;
                    if (DateTime.Compare(dt, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dtEndDate = time.Value;
                    }
                    else
                    {
                        dtEndDate = ((DateTime)edt).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                lstParams.Add(new SqlParameter("@endDate", dtEndDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE values get a trailing %, so branch_no 01 becomes 01% and matches 01, 0101
                // and 0199.
                lstParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // card_id, card_no and mobile are sent as varchar of size 20, with the added %
                // counted in that size.
                var param = new SqlParameter("@card_id", System.Data.SqlDbType.VarChar, 20);
                param.Value = conditions["card_id"].ToObject<string>().Trim() + "%";
                lstParams.Add(param);
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                var param = new SqlParameter("@card_no", System.Data.SqlDbType.VarChar, 20);
                param.Value = conditions["card_no"].ToObject<string>().Trim() + "%";
                lstParams.Add(param);
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("scoreNum1") && !string.IsNullOrEmpty(conditions["scoreNum1"].ToObject<string>()) && conditions["scoreNum1"].ToObject<decimal?>().HasValue)
            {
                lstParams.Add(new SqlParameter("@scoreNum1", conditions["scoreNum1"].ToObject<decimal>()));
            }

            if (conditions.ContainsKey("scoreNum2") && !string.IsNullOrEmpty(conditions["scoreNum2"].ToObject<string>()) && conditions["scoreNum2"].ToObject<decimal?>().HasValue)
            {
                lstParams.Add(new SqlParameter("@scoreNum2", conditions["scoreNum2"].ToObject<decimal>()));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The key sale_man is bound as @sale_man, which GetSqlString compares with
                // a.sale_id.
                lstParams.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                var param = new SqlParameter("@mobile", System.Data.SqlDbType.VarChar, 20);
                param.Value = conditions["mobile"].ToObject<string>().Trim() + "%";
                lstParams.Add(param);
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@card_status", conditions["card_status"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // sale_id is read only when the key exists; otherwise an empty string is bound.
                lstParams.Add(new SqlParameter("@sale_flag_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : ""));
            }

            return lstParams;
        }
        protected override string GetDefaultSort()
        {
            // Highest current point balance first.
            return "now_acc_num desc";
        }
    }
    /// <summary>
    /// One grouped row per branch; the property names match the SQL aliases, vip_num is an integer
    /// count, and the point and amount sums are decimals.
    /// </summary>
    public class RptScoreSummaryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public decimal? acc_num { get; set; }

        public decimal? dec_num { get; set; }

        public decimal? now_acc_num { get; set; }

        public decimal? consum_amt { get; set; }
        public decimal? accXFJF { get; set; }
        public decimal? accJFJL { get; set; }
        public decimal? accQDJF { get; set; }
        public int? vip_num { get; set; }
    }
}
