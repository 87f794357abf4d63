/*
 * Builds the query for a report over the live points ledger, restricted to one operation
 * (oper_type '6' with a fixed description) and joined to member and branch info, together with the
 * SqlParameter list that goes with it. GetSqlString layers three kinds of WHERE fragments: the
 * fixed operation filter, optional parameterised user filters, and, for operators other than
 * '1001', scoping text derived from granted branches, card-type settings and system settings.
 * GetParams mirrors the user filters and the sale_flag test. GetSumSqlString and GetDefaultSort
 * refer to column aliases of the same SELECT. The scoping fragments splice strings from
 * GetGrantBranch and IsVipManageByAreaActive directly into the SQL, so those strings must already
 * be valid SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptScoreSaveAppService : BaseReportAppService<RptScoreSaveDTO>
    {
        /// <summary>
        /// Created per instance in the constructor. GetSqlString uses it to fetch the card-type
        /// list that is applied when scoping by operator and branch.
        /// </summary>
        private EVMETOR.ESHOP5.Domain.Vip.Contract.IVipSettingService _sysVipSet;
        public RptScoreSaveAppService()
        {
            _sysVipSet = new Domain.Vip.Implement.VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Unlike the history query, this one reads the live ledger and save-list tables. It
            // derives branch_name from the first four characters of branch_no, counts sale_amount
            // into sub_amt for one description only, and also returns the member's vip_name and
            // mobile. Branch b is joined on the ledger row's branch so that its isviponly and
            // branch_clsno values can be filtered.
            var sql = @"
  SELECT a.flow_id ,
        a.card_id ,
        a.card_no ,
        a.card_type ,
        ( dbo.fn_get_card_type_name(a.card_type) ) AS type_name ,
        a.branch_no ,
        dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS branch_name ,
        ISNULL(a.flow_no, '') AS flow_no ,
        ( CASE a.oper_des
            WHEN '会员消费积分' THEN ISNULL(a.sale_amount, 0)
            ELSE 0
          END ) AS sub_amt ,
        a.oper_type ,
        a.oper_id ,
        dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
        a.ope_date ,
        acc_num = a.db_flag * ISNULL(a.acc_num, 0) ,
        a.oper_des ,
        a.memo ,
        ISNULL(( SELECT SUM(db_flag * consum_amt)
                 FROM   t_rm_vip_savelist
                 WHERE  t_rm_vip_savelist.flow_no = a.flow_no
                        AND t_rm_vip_savelist.card_id = a.card_id
                        AND t_rm_vip_savelist.branch_no = a.branch_no
               ), 0) AS consum_amt,d.vip_name,d.mobile  
 FROM   t_rm_vip_acclist a
        LEFT JOIN t_rm_vip_info AS d ON a.card_id = d.card_id
		LEFT JOIN t_bd_branch_info b ON a.branch_no = b.branch_no
{0}";


            StringBuilder condition = new StringBuilder();

            // Always added first, so condition is never empty and a WHERE clause is always
            // emitted. Every later fragment only narrows this set.
            condition.Append(" AND ( a.oper_type = '6' AND a.oper_des='积分转储值')");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.ope_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.ope_date <= @endDate ");
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.card_id LIKE @card_id");
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // Matches on the member record's card number (d).
                condition.Append(" AND d.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                condition.Append(" AND d.mobile LIKE @mobile");
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                // card_status is matched as a prefix, because GetParams appends '%' to the value.
                condition.Append(" AND  d.card_status like @card_status");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Filters by the class of the ledger row's branch, also as a prefix match.
                condition.Append(" AND b.branch_clsno LIKE @branch_clsno");
            }


            // Operator '1001' skips every scoping step below and sees all rows that the filters
            // above allow.
            if (currentOperId != "1001")
            {
                // Fetched once and reused in three ways: as an IN list, as the operand of '=' in
                // the branch_header subqueries, and in the emptiness test that turns scoping into
                // '1=2'. Its text is inserted into the SQL unchanged.
                var curBranchWhere = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // When sale_flag is true, members are limited to one sale_id and the card-type and
                // branch scoping of the else path is skipped. GetParams adds @sale_id under the
                // same test.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    condition.Append(" and( d.sale_id = @sale_id ) ");

                }
                else
                {
                    // When vipType is a non-empty card-type list, it is inserted directly into IN
                    // (...) on d.card_type.
                    var vipType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Branch '0000' with area login gets card-type scoping if a list came back,
                    // and otherwise member-branch scoping only when the vip_manage_by_area setting
                    // reads '1'. Branch '0000' without area login gets no member scoping in this
                    // block.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(vipType))
                        {
                            condition.Append(" and d.card_type in (" + vipType + ") ");
                        }
                        else
                        {
                            var vip_manage_by_area = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0",true) == "1";
                            if (vip_manage_by_area)

                            {

                                // An empty grant list yields '1=2', which returns no rows rather
                                // than all of them.
                                if (!string.IsNullOrEmpty(curBranchWhere))
                                    condition.Append(" AND left(d.branch_no,4) IN(" + curBranchWhere + ")");
                                else
                                    condition.Append(" AND 1=2");
                            }
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        // For any other branch, a card-type list takes priority. Without one,
                        // scoping depends on the branch trade type and on IsVipOnly.
                        if (!string.IsNullOrEmpty(vipType))
                        {
                            condition.Append(" and d.card_type in (" + vipType + ") ");
                        }
                        else
                        {
                            if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly is read here without a ContainsKey check, so
                                // conditions must carry that key whenever this path runs.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // Here curBranchWhere is used as a single value. Members
                                    // qualify when the first four characters of their branch name
                                    // a branch whose branch_header equals that value, or that
                                    // equals it with trade_type '1'. With IsVipOnly '0', rows
                                    // whose ledger branch b has isviponly '0' are also admitted.
                                    condition.Append(" AND ( b.isviponly='0' or left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + curBranchWhere + " or (trade_type = '1' and branch_no =" + curBranchWhere + ") ) )");
                                }
                                else
                                {
                                    condition.Append(" AND left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + curBranchWhere + " or (trade_type = '1' and branch_no =" + curBranchWhere + ") )");
                                }
                            }
                            else
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // For a trade type other than '1' with IsVipOnly '0', only
                                    // ledger branches marked isviponly '0' qualify, and the
                                    // member's branch is not checked.
                                    condition.Append(" AND b.isviponly='0'");
                                }
                                else
                                {
                                    // Otherwise the ledger branch must be marked isviponly '1' and
                                    // the member's full branch_no must appear in the granted list.
                                    condition.Append(" AND b.isviponly='1'");
                                    condition.Append(" AND d.branch_no IN(" + curBranchWhere + ")");
                                }
                            }
                        }
                    }
                }


                // Equivalent to currentBranchNo != '0000' || isAreaLogin. This second scope limits
                // the ledger row's branch (a), independently of the member scoping above.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // Applies when the vip_otherbranch_qty setting reads '0' or IsVipOnly is '1'.
                    // Because of short-circuiting, IsVipOnly is read only when the setting is not
                    // '0'.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0",true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(curBranchWhere))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                // Trade type '1' matches ledger branches whose first four
                                // characters name a branch headed by the granted value, or equal
                                // to it with trade_type '1'. Other trade types compare those four
                                // characters against the granted list.
                                condition.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + curBranchWhere + " or (trade_type = '1' and branch_no =" + curBranchWhere + ") )");
                            }
                            else
                            {
                                condition.Append(" AND left(a.branch_no,4) IN(" + curBranchWhere + ")");
                            }
                        }
                        else
                        {
                            // With no granted branches, '1=2' empties the result.
                            condition.Append(" AND 1=2");
                        }
                    }

                }
            }

            // Always takes the WHERE form, because the fixed operation filter was appended first.
            var where = condition.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition.ToString()) : "";

            var result = string.Format(sql, @where);
            return result;
        }

        /// <summary>
        /// Totals consum_amt and acc_num, so both names must stay aliases in the SELECT.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(consum_amt) AS consum_amt,SUM(acc_num) AS acc_num";
        }

        /// <summary>
        /// Binds the placeholders GetSqlString may emit, using the same key tests as that method.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var param = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginDate1 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    beginDate1 = beginDate.Value;
                param.Add(new SqlParameter("@beginDate", beginDate1));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // Same end-date rule as the history report: a date of today or later becomes time
                // when time is supplied, and an earlier date is extended to 23:59:59.
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var endDate1 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    if (endDate.Value >= DateTime.Now.Date && time != null)
                    {
                        endDate1 = time.Value;
                    }
                    else
                    {
                        endDate1 = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                param.Add(new SqlParameter("@endDate", endDate1));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // Typed as VarChar with size 20, so the value sent is cut to 20 characters. A
                // 20-character card_id plus '%' loses the '%' and the LIKE becomes an exact match,
                // while shorter inputs remain prefix matches.
                SqlParameter para = new SqlParameter("@card_id", System.Data.SqlDbType.VarChar, 20);
                para.Value = conditions["card_id"].ToObject<string>().Trim() + "%";
                param.Add(para);
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // Same size-20 limit and truncation as @card_id.
                SqlParameter para = new SqlParameter("@card_no", System.Data.SqlDbType.VarChar, 20);
                para.Value = conditions["card_no"].ToObject<string>().Trim() + "%";
                param.Add(para);
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                // Same size-20 limit and truncation as @card_id.
                SqlParameter para = new SqlParameter("@mobile", System.Data.SqlDbType.VarChar, 20);
                para.Value = conditions["mobile"].ToObject<string>().Trim() + "%";
                param.Add(para);
            }

            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                // Prefix pattern, as with the other LIKE filters.
                param.Add(new SqlParameter("@card_status", conditions["card_status"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Prefix pattern for the branch class filter.
                param.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // Uses the same sale_flag test as GetSqlString. A missing sale_id binds an empty
            // string, so only members with an empty sale_id match.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                param.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : ""));
            }
            return param;
        }

        /// <summary>
        /// Both sort columns are aliases in the SELECT.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "card_id asc,card_no asc";
        }
    }
}
