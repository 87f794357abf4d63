/*
 * Builds a chart of visit satisfaction results. satisfaction_degree on each visit record is read
 * as up to seven one-character answers, and the report gets one row per character position with
 * counts of how often the digits 1 to 4 appear there. GetSqlString builds a single WHERE clause
 * from the user's filters and the operator's branch and member permissions, and puts it into all
 * seven unioned selects. GetParams supplies the values for that clause using the same key checks
 * for dates, branch, subject and status. It also always supplies the seven row labels, taken from
 * the subject's detail records when a subject is chosen. VisitChartDTO receives each result row.
 */
using System;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VisitChartAppService : BaseReportAppService<VisitChartDTO>
    {
        /// <summary>
        /// Gives the card-type list that, when not empty, takes the place of the branch-based
        /// member limits in GetSqlString.
        /// </summary>
        IVipSettingService _sysVipSet;

        public VisitChartAppService()
            : base()
        {
            // The concrete settings service is created here, so every instance uses
            // VipSettingService.
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Returns the full report SQL. Every {0} in the template gets the same condition text, so
        /// each of the seven position blocks counts the same set of visits.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Block N reads character N of satisfaction_degree and turns each of the four digits
            // into one count column. For example, a visit with "1324" adds one to count_1 in block
            // 1, count_3 in block 2, count_2 in block 3 and count_4 in block 4. The inner joins
            // drop visits that have no matching member or member branch. Because there is no GROUP
            // BY, each block returns one row even when no visits match, and ISNULL turns those
            // empty sums into 0.
            string sql = @"
SELECT DISTINCT
        @detail1 AS satisfaction_degree ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 1, 1)
                     WHEN 1 THEN 1
                     ELSE 0
                   END), 0) AS count_1 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 1, 1)
                     WHEN 2 THEN 1
                     ELSE 0
                   END), 0) AS count_2 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 1, 1)
                     WHEN 3 THEN 1
                     ELSE 0
                   END), 0) AS count_3 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 1, 1)
                     WHEN 4 THEN 1
                     ELSE 0
                   END), 0) AS count_4
 FROM   t_rm_vip_visit as a 
		inner join t_rm_vip_info as b on b.card_id = a.card_id 
		inner join t_bd_branch_info as bd on bd.branch_no = b.branch_no 
 {0}
 UNION
 SELECT  DISTINCT
        @detail2 AS satisfaction_degree ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 2, 1)
                     WHEN 1 THEN 1
                     ELSE 0
                   END), 0) AS count_1 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 2, 1)
                     WHEN 2 THEN 1
                     ELSE 0
                   END), 0) AS count_2 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 2, 1)
                     WHEN 3 THEN 1
                     ELSE 0
                   END), 0) AS count_3 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 2, 1)
                     WHEN 4 THEN 1
                     ELSE 0
                   END), 0) AS count_4
 FROM   t_rm_vip_visit as a  
		inner join t_rm_vip_info as b on b.card_id = a.card_id 
		inner join t_bd_branch_info as bd on bd.branch_no = b.branch_no 
 {0}
 UNION
 SELECT DISTINCT
        @detail3 AS satisfaction_degree ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 3, 1)
                     WHEN 1 THEN 1
                     ELSE 0
                   END), 0) AS count_1 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 3, 1)
                     WHEN 2 THEN 1
                     ELSE 0
                   END), 0) AS count_2 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 3, 1)
                     WHEN 3 THEN 1
                     ELSE 0
                   END), 0) AS count_3 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 3, 1)
                     WHEN 4 THEN 1
                     ELSE 0
                   END), 0) AS count_4
 FROM   t_rm_vip_visit as a  
		inner join t_rm_vip_info as b on b.card_id = a.card_id 
		inner join t_bd_branch_info as bd on bd.branch_no = b.branch_no 
 {0}
 UNION
 SELECT  DISTINCT
        @detail4 AS satisfaction_degree ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 4, 1)
                     WHEN 1 THEN 1
                     ELSE 0
                   END), 0) AS count_1 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 4, 1)
                     WHEN 2 THEN 1
                     ELSE 0
                   END), 0) AS count_2 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 4, 1)
                     WHEN 3 THEN 1
                     ELSE 0
                   END), 0) AS count_3 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 4, 1)
                     WHEN 4 THEN 1
                     ELSE 0
                   END), 0) AS count_4
 FROM   t_rm_vip_visit as a  
		inner join t_rm_vip_info as b on b.card_id = a.card_id 
		inner join t_bd_branch_info as bd on bd.branch_no = b.branch_no 
 {0}
 UNION
 SELECT DISTINCT
        @detail5 AS satisfaction_degree ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 5, 1)
                     WHEN 1 THEN 1
                     ELSE 0
                   END), 0) AS count_1 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 5, 1)
                     WHEN 2 THEN 1
                     ELSE 0
                   END), 0) AS count_2 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 5, 1)
                     WHEN 3 THEN 1
                     ELSE 0
                   END), 0) AS count_3 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 5, 1)
                     WHEN 4 THEN 1
                     ELSE 0
                   END), 0) AS count_4
 FROM   t_rm_vip_visit as a  
		inner join t_rm_vip_info as b on b.card_id = a.card_id 
		inner join t_bd_branch_info as bd on bd.branch_no = b.branch_no 
 {0}
 UNION
 SELECT  DISTINCT
        @detail6 AS satisfaction_degree ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 6, 1)
                     WHEN 1 THEN 1
                     ELSE 0
                   END), 0) AS count_1 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 6, 1)
                     WHEN 2 THEN 1
                     ELSE 0
                   END), 0) AS count_2 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 6, 1)
                     WHEN 3 THEN 1
                     ELSE 0
                   END), 0) AS count_3 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 6, 1)
                     WHEN 4 THEN 1
                     ELSE 0
                   END), 0) AS count_4
 FROM   t_rm_vip_visit as a  
		inner join t_rm_vip_info as b on b.card_id = a.card_id 
		inner join t_bd_branch_info as bd on bd.branch_no = b.branch_no 
 {0}
 UNION
 SELECT  DISTINCT
        @detail7 AS satisfaction_degree ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 7, 1)
                     WHEN 1 THEN 1
                     ELSE 0
                   END), 0) AS count_1 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 7, 1)
                     WHEN 2 THEN 1
                     ELSE 0
                   END), 0) AS count_2 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 7, 1)
                     WHEN 3 THEN 1
                     ELSE 0
                   END), 0) AS count_3 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 7, 1)
                     WHEN 4 THEN 1
                     ELSE 0
                   END), 0) AS count_4
 FROM   t_rm_vip_visit as a  
		inner join t_rm_vip_info as b on b.card_id = a.card_id 
		inner join t_bd_branch_info as bd on bd.branch_no = b.branch_no 
{0}";

            // Every clause added below starts with AND, so they can be joined one after another
            // after "WHERE 1=1".
            StringBuilder sbSql = new StringBuilder();

            //开始日期
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Style 20 keeps only the yyyy-mm-dd part, so the time of day is ignored on the
                // visit side. GetParams passes a DateTime, so the comparison works on whole days.
                sbSql.Append(" AND CONVERT(VARCHAR(10), visit_date, 20) >= @beginDate ");
            }

            //截止日期
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND CONVERT(VARCHAR(10), visit_date, 20) <= @endDate ");
            }
            //门店
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This filters on the visit's branch (alias a), not the member's branch. GetParams
                // adds a trailing %, so this is a prefix match.
                sbSql.Append(" AND a.branch_no LIKE @branch_no");
            }
            //回访主题
            if (conditions.ContainsKey("subject_no")
                && !string.IsNullOrEmpty(conditions["subject_no"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND visit_subjectno LIKE @subject_no");
            }
            //回访状态
            if (conditions.ContainsKey("visit_status")
                && !string.IsNullOrEmpty(conditions["visit_status"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND visit_status LIKE @visit_status");
            }

            // This text is inserted as-is into several IN lists and equality tests below, so it
            // must already be valid SQL in those places.
            var strBranchno = base.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);


            // When the operator is "1001", all permission clauses are skipped and only the user's
            // own filters apply.
            if (currentOperId != "1001")//超级管理员查看所有
            {

                // Limiting to the operator's own members replaces the card-type and branch rules
                // in the else branch. The visit-branch check further down still applies.
                if (conditions.ContainsKey("sale_flag")
                    && conditions["sale_flag"].ToObject<bool>() == true)//是否只看自己的会员。
                {
                    sbSql.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    // When this returns a non-empty list, it wins over every branch-based member
                    // rule in both cases below.
                    string vip_card_type = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // (选到总部且账号是区域账号）                    
                    if (currentBranchNo == "0000" && isAreaLogin == true)
                    {
                        //如果有区域会员设置 
                        if (!string.IsNullOrEmpty(vip_card_type))
                        {
                            sbSql.Append(" and b.card_type in (" + vip_card_type + ") ");
                        }
                        else
                        {
                            // With no card types and no granted branches, "1=2" matches nothing,
                            // so every block returns a row of zeros.
                            if (!string.IsNullOrEmpty(strBranchno))
                                sbSql.Append(" AND left(b.branch_no,4) IN(" + strBranchno + ")");
                            else
                                sbSql.Append(" AND 1=2");
                        }
                    }
                    // 当前不选总部（正常选择机构）
                    else if (currentBranchNo != "0000")
                    {
                        #region  原来的会员查询权限
                        // When the current branch is "0000" but this is not an area login, neither
                        // case here applies. The operator can then be limited only by the
                        // visit-branch clause below.
                        if (!string.IsNullOrEmpty(vip_card_type))
                        {
                            sbSql.Append(" and b.card_type in (" + vip_card_type + ") ");
                        }
                        else
                        {
                            //只能查看自己想关的会员 
                            if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly is read directly with the indexer. It must be present
                                // in conditions on this path, and also whenever the block further
                                // down is reached.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // For IsVipOnly "0", members from branches marked isviponly
                                    // '0' are also included, besides those from branches headed by
                                    // the granted branch or from that branch itself with
                                    // trade_type '1'.
                                    sbSql.Append(@" AND ( bd.isviponly='0' or b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + strBranchno + @" or (trade_type = '1' and branch_no =" + strBranchno + ") ) )");
                                }
                                else
                                {
                                    // Otherwise members must belong to the granted branch or to a
                                    // branch it heads.
                                    sbSql.Append(@" AND b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + strBranchno + @" or (trade_type = '1' and branch_no =" + strBranchno + ") )");
                                }
                            }
                            else
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // For non-"1" trade types with IsVipOnly "0", only members of
                                    // branches not marked vip-only are visible.
                                    sbSql.Append(@" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    sbSql.Append(@" AND bd.isviponly='1'");//会员自己门店权限
                                    // Otherwise the member's branch must also be in the granted
                                    // list.
                                    sbSql.Append(" AND b.branch_no IN(" + strBranchno + ")");
                                }
                            }

                        }

                        #endregion
                    }
                }
                // This is the same as currentBranchNo != "0000" || isAreaLogin. Plain "0000"
                // logins skip the visit-branch limit.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin == true))
                {
                    // The visit-branch limit applies when the setting is "0" (also the default
                    // given here) or when IsVipOnly is "1". It is added on top of the member
                    // limits above, not instead of them.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")//是否能查看 其他门店的会员
                    {
                        if (!string.IsNullOrEmpty(strBranchno))
                        {
                            // A branch header may also see visits recorded at the branches it
                            // heads. The test uses the first four characters of a.branch_no.
                            if (this.IsBranchHeader(currentBranchNo))//总店的机构查询权限增加其他机构
                            {
                                sbSql.Append(@" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strBranchno + @" or (trade_type = '1' and branch_no =" + strBranchno + ") )");
                            }
                            else
                                sbSql.Append(" AND left(a.branch_no,4) IN(" + strBranchno + ")");
                        }
                        else
                            sbSql.Append(" AND 1=2");
                    }
                }

            }
            // With no clauses at all, {0} becomes empty and the selects cover every joined visit.
            var strCondition = sbSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbSql.ToString()) : "";

            // string.Format fills every {0} from the same argument, so all seven blocks get the
            // identical filter.
            var r = string.Format(sql, strCondition);
            return r;


        }

        /// <summary>
        /// Totals each count column over the seven position rows. The label column is left out
        /// because it cannot be summed.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(count_1) AS count_1,SUM(count_2) AS count_2,SUM(count_3) AS count_3,SUM(count_4) AS count_4";
        }
        /// <summary>
        /// time, when given, becomes the end bound for end dates of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate")
                    && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dtBbegin = conditions["beginDate"].ToObject<DateTime?>();
                // Used when beginDate parses to null. This keeps the parameter present, since the
                // SQL clause was already added under the same check.
                var beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtBbegin.HasValue)
                    beginDate = dtBbegin.Value;

                sqlParams.Add(new SqlParameter(@"@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate")
                    && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtEnd = conditions["endDate"].ToObject<DateTime?>();
                var endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtEnd.HasValue)
                {
                    // For an end date of today or later with time supplied, the end is that
                    // moment. For any other case, the end date is pushed to 23:59:59 of that day.
                    if (DateTime.Compare(dtEnd.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        endDate = time.Value;
                    else
                    {
                        endDate = dtEnd.Value;
                        endDate = endDate.AddHours(23);
                        endDate = endDate.AddMinutes(59);
                        endDate = endDate.AddSeconds(59);

                    }
                }
                sqlParams.Add(new SqlParameter(@"@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no")
                    && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % pairs with LIKE in GetSqlString. For example, "01" matches branch
                // numbers "01" and "0102".
                sqlParams.Add(new SqlParameter(@"@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            List<string> lstDetails = new List<string>();
            if (conditions.ContainsKey("subject_no")
                    && !string.IsNullOrEmpty(conditions["subject_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter(@"@subject_no", conditions["subject_no"].ToObject<string>().Trim() + "%"));
                //查询回访主题明细
                lstDetails = QuerySubjectDetails(conditions["subject_no"].ToObject<string>().Trim());
            }
            // The SQL always refers to @detail1 through @detail7, so all seven must be added. With
            // 3 details, labels 1 to 3 come from the list and 4 to 7 get the numbered default.
            // Details after the seventh are not used.
            for (int i = 1; i <= 7; i++)
            {
                string detail = string.Format("明细{0}", i);
                if (i <= lstDetails.Count)
                {
                    detail = lstDetails[i - 1];
                }

                sqlParams.Add(new SqlParameter(string.Format(@"@detail{0}", i), detail));
            }

            if (conditions.ContainsKey("visit_status")
                    && !string.IsNullOrEmpty(conditions["visit_status"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter(@"@visit_status", conditions["visit_status"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_flag")
                    && conditions["sale_flag"].ToObject<bool>() == true)
            {
                // This is added whenever sale_flag is true, including for operator "1001", whose
                // SQL has no @sale_id clause. A missing sale_id gives an empty string.
                sqlParams.Add(new SqlParameter(@"@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }

            return sqlParams;
        }

        /// <summary>
        /// 指定排序条件
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Rows are sorted by label text, not by character position. Custom detail labels can
            // therefore appear in a different order from the positions they count.
            return "satisfaction_degree asc";
        }

        /// <summary>
        /// Returns the detail labels for a subject. The query has no ORDER BY, so list order, and
        /// with it which label names which position, is the order the server returns rows. Fill
        /// opens and closes the new connection itself.
        /// </summary>
        private List<string> QuerySubjectDetails(string subjectNo)
        {
            string strSql = @"SELECT visit_detail FROM t_rm_vip_visit_detail WHERE visit_subjectno LIKE @subject_no";
            SqlCommand sqlCmd = new SqlCommand(strSql, new SqlConnection(Repository.Database.Connection.ConnectionString));
            sqlCmd.Parameters.Add(new SqlParameter(@"@subject_no", subjectNo));
            DataTable dt = new DataTable();
            SqlDataAdapter sda = new SqlDataAdapter(sqlCmd);
            sda.Fill(dt);
            List<string> list = dt.AsEnumerable().Select(e => SIConverter.TryStr(e["visit_detail"])).ToList();
            return list;
        }
    }

    /// <summary>
    /// One row of the chart: a position label and the number of visits with digits 1 to 4 at that
    /// position.
    /// </summary>
    public class VisitChartDTO : BaseReportDTO
    {
        string _SATISFACTION_DEGREE;
        /// <summary>
        /// 回访明细
        /// </summary>
        public string satisfaction_degree
        {
            get { return _SATISFACTION_DEGREE; }
            set
            {
                _SATISFACTION_DEGREE = value;

            }
        }
        int? _COUNT_1;
        /// <summary>
        /// 满意
        /// </summary>
        public int? count_1
        {
            get { return _COUNT_1; }
            set
            {
                _COUNT_1 = value;

            }
        }
        int? _COUNT_2;
        /// <summary>
        /// 一般
        /// </summary>
        public int? count_2
        {
            get { return _COUNT_2; }
            set
            {
                _COUNT_2 = value;

            }
        }
        int? _COUNT_3;
        /// <summary>
        /// 不满意
        /// </summary>
        public int? count_3
        {
            get { return _COUNT_3; }
            set
            {
                _COUNT_3 = value;

            }
        }
        int? _COUNT_4;
        /// <summary>
        /// 无相关
        /// </summary>
        public int? count_4
        {
            get { return _COUNT_4; }
            set
            {
                _COUNT_4 = value;

            }
        }
    }
}
