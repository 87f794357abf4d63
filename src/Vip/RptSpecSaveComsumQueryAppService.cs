/*
 * Builds the report query for stored-value card consumption: rows from t_rm_vip_savelist joined to
 * the operating branch, the card and its card type. The base report service asks this class for
 * the SQL text, a sum expression, the parameters and a default sort. GetSqlString appends a WHERE
 * clause from optional filters and, for operators other than "1001", from branch and card-type
 * scoping. GetParams must add one SqlParameter for each placeholder that GetSqlString emits, under
 * the same key tests, so the two methods have to be changed together.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 特权卡消费统计表 AppService
    /// </summary>
    public class RptSpecSaveComsumQueryAppService : BaseReportAppService<RptSpecSaveComsumQueryDTO>
    {

        /// <summary>
        /// Settings service whose IsVipManageByAreaActive result, a text list of card type ids, is
        /// spliced into an IN list when it is non-empty; created once per instance in the
        /// constructor.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptSpecSaveComsumQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 获取SQL
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The {0} slot receives the whole WHERE clause through string.Format, so the template
            // must contain no other braces. consum_amt is multiplied by db_flag, so a row with
            // db_flag -1 and amount 50 reports -50. Inner joins drop rows whose branch or card is
            // missing, while the left join keeps cards with an unknown type.
            string sql = @"SELECT 
                                 a.card_id,
                                 c.card_no,
                                 card_type=d.[type_name],
                                 a.branch_no AS oper_branch_no,
                                 bd.branch_name AS oper_branch_name,
                                 a.oper_type,
                                 oper_name=(SELECT TOP 1 oper_name FROM t_sys_operator with(nolock) WHERE a.oper_id=oper_id),
                                 a.ope_date,
                                 a.flow_no,
                                 consum_amt=db_flag*a.consum_amt,
                                 a.oper_des,
                                 a.memo,
                                 c.vip_name,
                                 branch_no = c.branch_no,
                                 branch_name = (SELECT branch_name FROM t_bd_branch_info with(nolock) WHERE branch_no = c.branch_no)
                            FROM t_rm_vip_savelist a with(nolock)
                            INNER JOIN t_bd_branch_info bd with(nolock) ON a.branch_no = bd.branch_no
                            INNER JOIN t_rm_vip_info c with(nolock) ON a.card_id=c.card_id
                            LEFT JOIN t_rm_vip_type d with(nolock) ON c.card_type=d.[type_id]
                           {0}";
            StringBuilder sbSqlWhere = new StringBuilder();
            // Base filter, always present: the row must have specsav_flag '1' (null counts as '0')
            // and a non-zero amount. AND binds tighter than OR, so it also needs oper_type '5', or
            // oper_type '4' with db_flag -1. Because this is always appended, the builder is never
            // empty at the end.
            sbSqlWhere.Append(" AND ISNULL(a.specsav_flag,'0')='1' AND ISNULL(a.consum_amt, 0) <> 0  AND (oper_type='5' or oper_type='4' and db_flag=-1) ");
            // Each optional filter is added only when its key exists and its trimmed text is
            // non-empty. GetParams repeats exactly this test, so a placeholder never appears
            // without its parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbSqlWhere.Append(" AND a.ope_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbSqlWhere.Append(" AND a.ope_date <= @endDate ");
            }
            // GetParams appends "%" to these values, so each LIKE is a prefix match: card_id "88"
            // matches "88012" but not "1880".
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbSqlWhere.Append(@" AND c.card_id LIKE @card_id");
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbSqlWhere.Append(@" AND c.card_no LIKE @card_no");
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbSqlWhere.Append(@" AND c.card_type LIKE @card_type");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbSqlWhere.Append(@" AND c.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_branch_no") && !string.IsNullOrEmpty(conditions["oper_branch_no"].ToObject<string>().Trim()))
            {
                sbSqlWhere.Append(@" AND a.branch_no LIKE @oper_branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sbSqlWhere.Append(@" AND a.oper_id LIKE @oper_id");
            }

            // Operator "1001" skips all scoping below and sees every row that passes the filters
            // above.
            if (currentOperId != "1001")
            {
                // grantBranch is spliced as raw text into IN lists and also into "branch_header ="
                // comparisons, so its format must be valid SQL in both places.
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag true, the card is restricted to cards whose sale_id equals
                // @sale_flag_id, and the card-type and card-branch scoping in the else branch is
                // skipped. The operating-branch block further down still applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbSqlWhere.Append(@" and( c.sale_id = @sale_flag_id ) ");
                }
                else
                {
                    // A non-empty card-type list replaces the card-branch restriction in both
                    // login cases below.
                    string qxsmCardTypeIds = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                    // 默认：登录分公司-只显示分公司下的卡(即重新登录)
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        // Area login at "0000": without a card-type list, cards are limited by the
                        // first four characters of their branch_no. An empty grantBranch appends
                        // 1=2, so the report returns no rows.
                        if (!string.IsNullOrEmpty(qxsmCardTypeIds))
                        {
                            sbSqlWhere.Append(" and c.card_type in (" + qxsmCardTypeIds + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(grantBranch))
                                sbSqlWhere.Append(" AND left(c.branch_no,4) IN(" + grantBranch + ")");
                            else
                                sbSqlWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        // Any branch other than "0000" takes this path. A "0000" login without
                        // area login gets no card scoping here and also skips the operating-branch
                        // block below.
                        if (!string.IsNullOrEmpty(qxsmCardTypeIds))
                        {
                            sbSqlWhere.Append(" and c.card_type in (" + qxsmCardTypeIds + ") ");
                        }
                        else
                        {
                            #region 卡零售店查询
                            // 条件是部分及以下网点查询，则需要增加判断部门及部门下的网点
                            if (currentBranchTradeType == "1")
                            {
                                // 是否直属卡
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // Trade type "1": cards whose branch prefix is a branch headed
                                    // by grantBranch, or a trade_type '1' branch equal to it.
                                    // IsVipOnly "0" also admits rows whose operating branch has
                                    // isviponly '0'. The IsVipOnly key must exist, because the
                                    // dictionary indexer is used without ContainsKey.
                                    sbSqlWhere.Append(
                                        " AND ( bd.isviponly='0' or left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                }
                                else
                                {
                                    sbSqlWhere.Append(
                                        " AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                                }
                            }
                            else
                            {
                                // 是否直属卡
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // Other trade types with IsVipOnly "0" filter only on the
                                    // operating branch flag, not on the card's branch.
                                    sbSqlWhere.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    // IsVipOnly other than "0" requires the isviponly '1' flag and
                                    // an exact card branch_no in grantBranch; this is not the
                                    // four-character prefix used elsewhere.
                                    sbSqlWhere.Append(" AND bd.isviponly='1'");
                                    sbSqlWhere.Append(" AND c.branch_no IN(" + grantBranch + ")");
                                }
                            }
                            #endregion
                        }
                    }
                }
                // 默认：登录地区-根据参数[vip_otherbranch_qty]确实是否只显示登录网点的会员(即重新登录)
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // Scopes the operating branch a.branch_no, on top of any card scoping, when
                    // the system value vip_otherbranch_qty (default "0") is "0" or IsVipOnly is
                    // "1". IsVipOnly is read here even when sale_flag is set.
                    if ((SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0")
                        || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        // An empty grantBranch appends 1=2 instead, so nothing is returned.
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            #region 卡零售店查询
                            if (currentBranchTradeType == "1")
                            {
                                sbSqlWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                            else
                            {
                                sbSqlWhere.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                            }
                            #endregion
                        }
                        else
                        {
                            sbSqlWhere.Append(" AND 1=2");
                        }
                    }
                }
            }

            // The base filter makes the length always positive, so a WHERE is always produced.
            // "1=1" lets every fragment start with AND.
            string strWhere = sbSqlWhere.Length > 0
                ? string.Format(" WHERE 1=1 {0}", sbSqlWhere.ToString())
                : "";

            return string.Format(sql, strWhere);
        }

        /// <summary>
        /// Sums the output alias consum_amt, so debits and credits net against each other through
        /// the db_flag sign.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(consum_amt) AS consum_amt";
        }

        /// <summary>
        /// time, when given, is the upper bound used for an end date that is today or later. The
        /// parameter set must match the placeholders chosen in GetSqlString.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A beginDate whose text is non-empty but converts to null falls back to the fixed
                // early default.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime tempBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);

                if (beginDate.HasValue)
                    tempBeginDate = beginDate.Value;

                parms.Add(new SqlParameter("@beginDate", tempBeginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The end bound is the fixed far-future default if conversion yields null. An end
                // date on or after today's date uses time when it has a value. Any other day is
                // stretched to 23:59:59 of that day, so a midnight end date includes that whole
                // day up to the last whole second.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime tempEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    DateTime tempDate = endDate.Value;
                    if ((DateTime.Compare(tempDate, DateTime.Now.Date) >= 0) && time.HasValue)
                    {
                        tempEndDate = time.Value;
                    }
                    else
                    {
                        tempEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", tempEndDate));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The trimmed value plus "%" forms the prefix pattern for the matching LIKE.
                parms.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_branch_no") && !string.IsNullOrEmpty(conditions["oper_branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@oper_branch_no", conditions["oper_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            // Added under the same sale_flag test as the SQL, though the SQL uses it only for
            // operators other than "1001". A missing or null sale_id binds an empty string, which
            // matches only cards whose sale_id is empty.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                string saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                parms.Add(new SqlParameter("@sale_flag_id", saleId));
            }
            return parms;
        }
        /// <summary>
        /// 定义默认排序列名
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Newest operations first; rows with the same time are ordered by card id.
            return "ope_date DESC,card_id ASC";
        }
    }
}
