/*
 * Builds the parameterized SQL for a report that lists active member cards with their baby profile
 * rows, joined to card type, branch and salesperson name. GetSqlString assembles the query text
 * from the request conditions and the caller's login scope. GetParams supplies the values for the
 * @ placeholders, testing each optional condition the same way so that a placeholder appears in
 * the SQL only when its parameter is also added. GetDefaultSort gives the fallback ordering and
 * GetSumSqlString supplies no total expression.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 特殊会员查询
    /// </summary>
    public class RptVipMombabySpecQueryAppService : BaseReportAppService<RptVipMombabySpecQueryDTO>
    {

        #region Private字段
        /// <summary>
        /// Consulted in GetSqlString for a card-type list which, when non-empty, is used instead of
        /// the branch-based scope filter.
        /// </summary>
        private IVipSettingService _sysVipSet;
        #endregion
        public RptVipMombabySpecQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        #region Protected Methods
        /// <summary>
        /// Returns the full SELECT with "{0}" replaced by a WHERE clause. Every fragment begins
        /// with " and" or " AND", so the fragments chain after "where 1=1". Text filters use LIKE,
        /// with the trailing "%" added by GetParams.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin = false, string currentAreaNo = null)
        {
            //搜索查询语句
            StringBuilder sbSqlStr = new StringBuilder();
            // baby_age counts month boundaries crossed, not completed months, so a baby born on
            // the last day of a month shows 1 on the next day. now_acc treats a null accumulated
            // or deducted value as zero: 500 accumulated with a null deduction gives 500. baby_sex
            // maps 'F' to 女 and every other value, including null, to 男.
            sbSqlStr.Append(@"SELECT 
                        i.card_id AS card_id,
                        i.card_no AS card_no,i.sale_id,sale_name=(SELECT  sale_name  FROM  t_rm_saleman WHERE sale_id=i.sale_id),
                        t.type_name AS card_type,
                        b.branch_name AS branch_name,
                        i.vip_name AS vip_name,
                        i.mobile as mobile,
                        s.baby_name AS baby_name,
                        s.baby_zjm AS baby_zjm,
                        CASE WHEN s.baby_sex = 'F' THEN '女' ELSE '男' END AS baby_sex,
                        s.baby_birthday AS baby_birthday,
                        DATEDIFF(month,baby_birthday,GETDATE()) AS baby_age,
                        s.diaper_brand AS diaper_brand,
                        s.first_milk AS first_milk,
                        s.second_milk AS second_milk,
                        s.third_milk AS third_milk,
                        s.pre_birthdate AS pre_birthdate,
                        isnull(i.acc_num,0) - isnull(i.dec_num,0) AS now_acc
                        FROM t_rm_vip_info_spec_mombaby s 
                        inner JOIN t_rm_vip_info i ON s.card_id = i.card_id
                        inner JOIN t_bd_branch_info b ON b.branch_no = i.branch_no
                        inner JOIN t_rm_vip_type t ON t.type_id = i.card_type
                    {0}  ");

            StringBuilder sbParamStr = new StringBuilder();

            //会员卡状态
            sbParamStr.Append(" and i.card_status=0");

            // A key that is present but blank or whitespace is treated the same as an absent key.
            if (conditions.ContainsKey("baby_name") && !String.IsNullOrEmpty(conditions["baby_name"].ToObject<String>().Trim()))
            {
                sbParamStr.Append(" and s.baby_name LIKE @baby_name");
            }

            if (conditions.ContainsKey("baby_ZJM") && !String.IsNullOrEmpty(conditions["baby_ZJM"].ToObject<String>().Trim()))
            {
                sbParamStr.Append(" AND  s.baby_zjm LIKE @baby_ZJM");
            }

            if (conditions.ContainsKey("baby_sex") && !String.IsNullOrEmpty(conditions["baby_sex"].ToObject<String>().Trim()))
            {
                var sex = conditions["baby_sex"].ToObject<String>();
                // The value "A" adds no condition, so both sexes are returned; GetParams skips
                // @baby_sex on the same test.
                if (sex != "A")
                {
                    sbParamStr.Append(" AND s.baby_sex=@baby_sex");
                }
            }

            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                // Moves each birthday into the current year before comparing.
                // DATEDIFF(YEAR,GETDATE(),baby_birthday) is negative for past years: for a baby
                // born three years ago it gives -3, which is negated to 3, and DATEADD lands on
                // this year's birthday. The row passes when that day is on or after @beginDate, so
                // the range matches birthdays by month and day, not by birth date.
                sbParamStr.Append(" AND DATEDIFF(DAY,@beginDate,DATEADD(YEAR,-DATEDIFF(YEAR,GETDATE(),baby_birthday),baby_birthday))>=0 ");
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                // Uses the same shift as the begin filter; together the two keep this year's
                // birthday between the two parameters inclusive.
                sbParamStr.Append(" AND DATEDIFF(DAY,@endDate,DATEADD(YEAR,-DATEDIFF(YEAR,GETDATE(),baby_birthday),baby_birthday))<=0");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // GetParams appends "%", so a prefix such as "01" also matches any longer branch
                // number that starts with it.
                sbParamStr.Append(" AND i.branch_no like @branch_no");
            }

            // Operator 1001 skips all of the scope filtering below and sees every card that passes
            // the other conditions.
            if (currentOperId != "1001")
            {
                // The comma-separated result is spliced directly into the IN(...) lists below.
                String branchNosStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                // With sale_flag set, only the chosen salesperson's cards are shown, and the
                // card-type and branch scoping is skipped.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbParamStr.Append(" and( i.sale_id = @sale_id ) ");
                }
                else
                {
                    String strCardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Login branch 0000 without an area login falls through both tests and gets no
                    // scope filter.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(strCardType))
                        {
                            // A non-empty card-type list takes precedence over branch scoping.
                            sbParamStr.Append(" and i.card_type in (" + strCardType + ") ");
                        }
                        else
                        {
                            // An empty grant list adds 1=2, so the query returns no rows instead
                            // of rows from every branch.
                            if (!string.IsNullOrEmpty(branchNosStr))
                                sbParamStr.Append(" AND left(b.branch_no,4) IN(" + branchNosStr + ")");
                            else
                                sbParamStr.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(strCardType))
                        {
                            sbParamStr.Append(" and i.card_type in (" + strCardType + ") ");
                        }
                        else
                        {
                            // This path requires an IsVipOnly key in conditions, because indexing
                            // a missing key throws KeyNotFoundException. For trade type "1", the
                            // first four characters of the card's branch must match a branch whose
                            // header or own number is in the grant list. IsVipOnly "0" also admits
                            // any branch flagged isviponly '0'.
                            if (currentBranchTradeType == "1")
                            {
                                if (conditions["IsVipOnly"].ToObject<String>().Trim() == "0")
                                {
                                    sbParamStr.Append(" AND ( b.isviponly='0' or left(i.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header IN("
                                        + branchNosStr + ") or (trade_type = '1' and branch_no IN(" + branchNosStr + ")) ) )");  
                                }
                                else
                                { 
                                    sbParamStr.Append(" AND left(i.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header IN("
                                        + branchNosStr + ") or (trade_type = '1' and branch_no IN(" + branchNosStr + ")) )");
                                }
                            }
                            else
                            {
                                // IsVipOnly "0" admits cards from any isviponly '0' branch with no
                                // grant check. Any other value requires an isviponly '1' branch
                                // that is also in the grant list.
                                if (conditions["IsVipOnly"].ToObject<String>().Trim() == "0")
                                {
                                    sbParamStr.Append(" AND b.isviponly='0'");
                                }
                                else
                                {
                                    sbParamStr.Append(" AND b.isviponly='1'");
                                    sbParamStr.Append(" AND i.branch_no IN(" + branchNosStr + ")");
                                }
                            }
                        }
                    }
                }
            }

            // sbParamStr always holds the card_status condition at this point, so the WHERE text
            // is always produced.
            String whereStr = sbParamStr.Length > 0 ? string.Format("where 1=1 {0}", sbParamStr.ToString()) : "";
            String strSql = string.Format(sbSqlStr.ToString(), whereStr);
            return strSql;
        }

        protected override string GetSumSqlString()
        {
            //合计
            return "";
        }

        protected override string GetDefaultSort()
        {
            // Rows with the same birthday are ordered by card_id, then by vip_name.
            return "baby_birthday asc,card_id asc,vip_name asc";
        }

        /// <summary>
        /// Adds one SqlParameter for each condition that GetSqlString turned into a placeholder,
        /// using the same presence-and-blank tests; the time argument is not read here.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback lower bound, used if the token converts to a null date.
                DateTime beginTime = new DateTime(1900, 01, 01);
                if (beginDate.HasValue) beginTime = beginDate.Value;
                list.Add(new SqlParameter("@beginDate", beginTime));
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback upper bound, used if the token converts to a null date; a given end
                // date is passed as is, with no end-of-day widening.
                DateTime endTime = new DateTime(9999, 01, 01);
                if (endDate.HasValue)
                {
                    endTime = endDate.Value;
                }
                list.Add(new SqlParameter("@endDate", endTime));
            }

            if (conditions.ContainsKey("baby_name") && !String.IsNullOrEmpty(conditions["baby_name"].ToObject<String>().Trim()))
            {
                // The trailing "%" turns the LIKE in GetSqlString into a prefix match, so "ab"
                // also matches "abc".
                list.Add(new SqlParameter("@baby_name", conditions["baby_name"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("baby_ZJM") && !String.IsNullOrEmpty(conditions["baby_ZJM"].ToObject<String>().Trim()))
            {
                list.Add(new SqlParameter("@baby_ZJM", conditions["baby_ZJM"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("baby_sex") && !String.IsNullOrEmpty(conditions["baby_sex"].ToObject<String>().Trim()))
            {
                var sex = conditions["baby_sex"].ToObject<String>();
                // Skips @baby_sex for "A", matching the omitted condition in GetSqlString.
                if (sex != "A")
                {
                    list.Add(new SqlParameter("@baby_sex", conditions["baby_sex"].ToObject<String>().Trim()));
                }
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // Without a sale_id key, the value is an empty string, which matches only cards
                // whose sale_id is empty.
                list.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }

            return list;
        }

        #endregion


    }
}
