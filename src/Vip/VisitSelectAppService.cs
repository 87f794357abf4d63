/*
 * Builds the SQL for a report of VIP return visits: each visit row is joined to the member's card,
 * the branch where the visit was recorded, the branch that owns the card, and the visit subject,
 * and status codes and satisfaction digits are turned into text labels. GetSqlString writes the
 * WHERE text, GetParams supplies the matching parameters, and GetDefaultSort gives the ordering;
 * all three override BaseReportAppService hooks. The first two test the same condition keys in the
 * same way, so every placeholder in the SQL gets a parameter. Rows are narrowed by operator,
 * branch, area login, card-type setting and a system setting, unless the operator id is "1001".
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 3.1.3回访统计查询
    /// </summary>
    public class VisitSelectAppService : BaseReportAppService<VisitSelectDTO>
    {
        /// <summary>
        /// 系统参数服务
        /// </summary>
        private Domain.Vip.Contract.IVipSettingService _sysVipSet;

        /// <summary>
        /// 构造函数
        /// </summary>
        public VisitSelectAppService()
        {
            // The service is created here and is used only in GetSqlString, to read a card-type
            // list that replaces the branch-based member filter when it is not empty.
            _sysVipSet = new Domain.Vip.Implement.VipSettingService();
        }

        /// <summary>
        /// sql查询语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin">是否地区登录</param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override String GetSqlString(Dictionary<String, JToken> conditions, String currentOperId, String currentBranchNo, String currentBranchTradeType, Boolean isAreaLogin, String currentAreaNo)
        {
            // The tables are joined with commas, so the join conditions live in the WHERE text
            // placed at {0}. Each character of satisfaction_degree feeds one column: a value
            // starting "1342" gives 很满意, 还需改进, 不满 and 一般 for columns 1 to 4. Any other digit, or a
            // missing position, gives NULL, as does a visit_status other than 1 to 3. Style 20 cut
            // to 10 characters returns the date as yyyy-mm-dd.
            const String sqlFormat = @"
SELECT  A.card_id ,
        bd.branch_name ,
        B.vip_name ,
        c.visit_subject ,
        CONVERT(VARCHAR(10), A.visit_date, 20) AS visit_date ,
        A.branch_no ,
        A.buy_emporium ,
        A.visit_content ,
        A.visit_type ,
        A.visit_oper_id ,
        CASE A.visit_status
          WHEN 1 THEN '未回访'
          WHEN 2 THEN '回访成功'
          WHEN 3 THEN '回访失败'
        END AS visit_status ,
        A.visit_id ,
        CASE SUBSTRING(A.satisfaction_degree, 1, 1)
          WHEN 1 THEN '很满意'
          WHEN 2 THEN '一般'
          WHEN 3 THEN '还需改进'
          WHEN 4 THEN '不满'
        END AS satisfaction_degree_1 ,
        CASE SUBSTRING(A.satisfaction_degree, 2, 1)
          WHEN 1 THEN '很满意'
          WHEN 2 THEN '一般'
          WHEN 3 THEN '还需改进'
          WHEN 4 THEN '不满'
        END AS satisfaction_degree_2 ,
        CASE SUBSTRING(A.satisfaction_degree, 3, 1)
          WHEN 1 THEN '很满意'
          WHEN 2 THEN '一般'
          WHEN 3 THEN '还需改进'
          WHEN 4 THEN '不满'
        END AS satisfaction_degree_3 ,
        CASE SUBSTRING(A.satisfaction_degree, 4, 1)
          WHEN 1 THEN '很满意'
          WHEN 2 THEN '一般'
          WHEN 3 THEN '还需改进'
          WHEN 4 THEN '不满'
        END AS satisfaction_degree_4 ,
        CASE SUBSTRING(A.satisfaction_degree, 5, 1)
          WHEN 1 THEN '很满意'
          WHEN 2 THEN '一般'
          WHEN 3 THEN '还需改进'
          WHEN 4 THEN '不满'
        END AS satisfaction_degree_5 ,
        CASE SUBSTRING(A.satisfaction_degree, 6, 1)
          WHEN 1 THEN '很满意'
          WHEN 2 THEN '一般'
          WHEN 3 THEN '还需改进'
          WHEN 4 THEN '不满'
        END AS satisfaction_degree_6 ,
        CASE SUBSTRING(A.satisfaction_degree, 7, 1)
          WHEN 1 THEN '很满意'
          WHEN 2 THEN '一般'
          WHEN 3 THEN '还需改进'
          WHEN 4 THEN '不满'
        END AS satisfaction_degree_7
FROM    t_rm_vip_visit AS A ,
        t_rm_vip_info AS B ,
        t_bd_branch_info as bd ,
		t_bd_branch_info as v_bd, 
        t_rm_vip_visit_master c
{0}";

            // The four join conditions come first and are always present; without them the FROM
            // list would pair every row with every other row.
            StringBuilder strWhere = new StringBuilder();
            strWhere.Append(" AND A.branch_no = bd.branch_no");
            strWhere.Append(" AND A.visit_subjectno = c.visit_subjectno");
            strWhere.Append(" AND a.card_id = B.card_id ");
            strWhere.Append(" AND b.branch_no = v_bd.branch_no");

            // The left side is yyyy-mm-dd text. Compared with a datetime parameter, SQL Server
            // turns it back into a datetime at midnight, so an end bound of 23:59:59 on a day
            // includes that whole day.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                strWhere.Append(" AND CONVERT(VARCHAR(10), A.visit_date, 20) >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                strWhere.Append(" AND CONVERT(VARCHAR(10), A.visit_date, 20) <= @endDate ");
            }
            // These filters use LIKE with a parameter that GetParams ends with '%', so they are
            // prefix matches: branch_no "01" also finds "0101".
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                strWhere.Append(" AND A.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("subject_no") && !String.IsNullOrEmpty(conditions["subject_no"].ToObject<String>().Trim()))
            {
                strWhere.Append(" AND c.visit_subjectno LIKE @subject_no");
            }

            if (conditions.ContainsKey("visit_status") && !String.IsNullOrEmpty(conditions["visit_status"].ToObject<String>().Trim()))
            {
                strWhere.Append(" AND A.visit_status LIKE @visit_status");
            }

            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<String>().Trim()))
            {
                strWhere.Append(" AND A.card_id LIKE @card_id");
            }

            // Operator id "1001" skips every filter in this block, including the sale_flag and
            // branch scope rules.
            if (currentOperId != "1001")
            {
                // The returned text is written directly into IN (...) lists and "=" comparisons
                // below, so it must already be valid SQL list text. When it is empty, the branches
                // that need it add "1=2" and the query returns no rows.
                String strBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag true, only cards whose sale_id equals @sale_id are kept, and
                // GetParams adds @sale_id under the same test. The card-type and branch rules in
                // the else part are skipped, but the other-branch rule further down still runs.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<Boolean>())
                {
                    //只查跟自己相关的(专属导购)
                    strWhere.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result is used as a card_type IN list and takes the place of the
                    // branch-based rules in both login cases.
                    String cardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin,currentAreaNo);
                    // Branch "0000" with area login restricts the card's branch, by its first four
                    // characters, to the granted branches. Branch "0000" without area login adds
                    // nothing in this part.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        //地区登录
                        if (!String.IsNullOrEmpty(cardType))
                        {
                            strWhere.Append(" and b.card_type in (" + cardType + ") ");
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(strBranch))
                                strWhere.Append(" AND left(b.branch_no,4) IN(" + strBranch + ")");
                            else
                                strWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        // A normal branch login. The code below reads conditions["IsVipOnly"]
                        // without checking the key, so the caller must always send it on this
                        // path.
                        if (!String.IsNullOrEmpty(cardType))
                        {
                            strWhere.Append(" and b.card_type in (" + cardType + ") ");
                        }
                        else
                        {
                            // Trade type "1" keeps cards from branches whose branch_header is
                            // strBranch, or from strBranch itself when its trade_type is '1'. With
                            // IsVipOnly "0", cards from any branch flagged isviponly '0' are kept
                            // as well.
                            if (currentBranchTradeType == "1")
                            {
                                if (conditions["IsVipOnly"].ToObject<String>().Trim() == "0")
                                {
                                    strWhere.Append(" AND ( v_bd.isviponly='0' or b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + strBranch + " or (trade_type = '1' and branch_no =" + strBranch + ") ) )");
                                }
                                else
                                {
                                    strWhere.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + strBranch + " or (trade_type = '1' and branch_no =" + strBranch + ") )");
                                }
                            }
                            else
                            {
                                // Other trade types: IsVipOnly "0" keeps only cards whose branch
                                // is flagged isviponly '0'. Any other value keeps flagged '1'
                                // branches that are also among the granted branches.
                                if (conditions["IsVipOnly"].ToObject<String>().Trim() == "0")
                                {
                                    strWhere.Append(" AND v_bd.isviponly='0'");
                                }
                                else
                                {
                                    strWhere.Append(" AND v_bd.isviponly='1'");
                                    strWhere.Append(" AND b.branch_no IN(" + strBranch + ")");
                                }
                            }
                        }

                    }
                }
                //是否可以查看其他门店会员卡
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // This limits the visit's own branch (a.branch_no), not the card's branch. It
                    // applies when vip_otherbranch_qty is "0" (the default when unset) or when
                    // IsVipOnly is "1". Only the first four characters of the visit branch are
                    // compared.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<String>().Trim() == "1")
                    {
                        if (!String.IsNullOrEmpty(strBranch))
                        {
                            // A header branch is widened to the branches under it, using the same
                            // subquery as the trade type "1" rule.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                strWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strBranch + " or (trade_type = '1' and branch_no =" + strBranch + ") )");
                            }
                            else
                            {
                                strWhere.Append(" AND left(a.branch_no,4) IN(" + strBranch + ")");
                            }
                        }
                        else
                            strWhere.Append(" AND 1=2");
                    }
                }
            }

            // strWhere is never empty, because the join conditions are always appended, so this
            // always yields "WHERE 1=1" followed by the fragments; 1=1 lets every fragment start
            // with AND.
            String strLeaseWhere = strWhere.Length > 0 ? String.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";
            String strSql = String.Format(sqlFormat, strLeaseWhere);
            return strSql;
        }
        /// <summary>
        /// 根据查询条件返回查询语句
        /// </summary>
        /// <returns></returns>
        protected override String GetSumSqlString()
        {
            // This report has no totals query; null is returned.
            return null;
        }
        /// <summary>
        /// 获取会员信息查询参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<String, JToken> conditions, DateTime? time)
        {
            // Each parameter is added under the same key and non-blank test that GetSqlString uses
            // to write its placeholder.
            List<SqlParameter> paras = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that converts to null falls back to the earliest bound, so it does not
                // narrow the range.
                DateTime? begin = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if(begin!=null)beginDate = (DateTime)begin;
                paras.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? end = conditions["endDate"].ToObject<DateTime?>();
                // If the value converts to null, the far-future default leaves the range
                // open-ended.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (end != null)
                {
                    // An end day of today or later, when the caller passes time, uses that moment
                    // as the bound. An earlier day D becomes D 23:59:59. If time is null, a future
                    // end day also takes the 23:59:59 form.
                    if (((DateTime)end).Date.CompareTo(DateTime.Now.Date) >= 0 && time != null)
                    {
                        //结束查询时间为当前时间当天,则对比时间为当前时间
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = ((DateTime)end).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // The trailing '%' makes the LIKE filters prefix matches. The value is trimmed
                // first, so extra spaces do not break the match.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("subject_no") && !String.IsNullOrEmpty(conditions["subject_no"].ToObject<String>().Trim()))
            {
                paras.Add(new SqlParameter("@subject_no", conditions["subject_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("visit_status") && !String.IsNullOrEmpty(conditions["visit_status"].ToObject<String>().Trim()))
            {
                paras.Add(new SqlParameter("@visit_status", conditions["visit_status"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<String>().Trim()))
            {
                paras.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<Boolean>())
            {
                // When sale_id is missing, an empty string is sent, so only cards with an empty
                // sale_id match.
                paras.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }
            return paras;
        }
        /// <summary>
        /// 排序字段
        /// </summary>
        /// <returns></returns>
        protected override String GetDefaultSort()
        {
            // Visit id ascending is the default ordering for this report.
            return "visit_id asc";
        }
        /// <summary>
        /// 根据回访明细编号获取回访主题
        /// </summary>
        /// <param name="subjectNo"></param>
        /// <returns></returns>
        public List<String> QuerySubjectDetails(String subjectNo)
        {
            // The subject number is passed unchanged with no '%' added, so this LIKE works as an
            // exact match unless the caller includes wildcards itself.
            List<String> list = Repository.Database.SqlQuery<String>("SELECT visit_detail FROM t_rm_vip_visit_detail WHERE visit_subjectno LIKE @subject_no", new SqlParameter("@subject_no", subjectNo)).ToList();
            return list;
        }
    }

    /// <summary>
    /// Row shape for the report. The property names match the SELECT aliases so rows map by name.
    /// visit_status, visit_content, buy_emporium, visit_oper_id and visit_id are selected, but no
    /// property for them is declared in this class.
    /// </summary>
    public class VisitSelectDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public String branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public String branch_name { get; set; }
        /// <summary>
        /// 回访日期
        /// </summary>
        public string visit_date { get; set; }
        /// <summary>
        /// 回访类型
        /// </summary>
        public string visit_type { get; set; }
        /// <summary>
        /// 回访主题
        /// </summary>
        public string visit_subject { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public String card_id { get; set; }
        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// satisfaction_degree_1 满意度1
        /// </summary>
        public string satisfaction_degree_1 { get; set; }

        /// <summary>
        /// satisfaction_degree_2 满意度2
        /// </summary>
        public string satisfaction_degree_2 { get; set; }

        /// <summary>
        /// satisfaction_degree_3 满意度3
        /// </summary>
        public string satisfaction_degree_3 { get; set; }

        /// <summary>
        /// satisfaction_degree_4 满意度4
        /// </summary>
        public string satisfaction_degree_4 { get; set; }

        /// <summary>
        /// satisfaction_degree_5 满意度5
        /// </summary>
        public string satisfaction_degree_5 { get; set; }

        /// <summary>
        /// satisfaction_degree_6 满意度6
        /// </summary>
        public string satisfaction_degree_6 { get; set; }

        /// <summary>
        /// satisfaction_degree_7 满意度7
        /// </summary>
        public string satisfaction_degree_7 { get; set; }
    }
}
