/*
 * Supplies, through overrides of BaseReportAppService, the SQL text, parameters, totals columns
 * and default sort for a report of VIP card points-flow rows, plus the row DTO. GetSqlString and
 * GetParams check the same condition keys in the same way, so every @name that GetSqlString writes
 * into the WHERE text gets a parameter from GetParams. GetSqlString also adds visibility clauses
 * for the current operator, built from granted branches and VIP system settings. Those clauses
 * contain literal values rather than parameters.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Report service for the points flow. It reads t_rm_vip_acclist rows joined to card and branch
    /// info, and returns them as RptScoreFlowDTO rows.
    /// </summary>
    public class RptScoreFlowAppService : BaseReportAppService<RptScoreFlowDTO>
    {
        /// <summary>
        /// Source of the card-type distribution list that GetSqlString puts into a card_type IN
        /// (...) clause.
        /// </summary>
        private IVipSettingService _sysVipSet;

        /// <summary>
        /// Creates its own VipSettingService, so no setting service is passed in.
        /// </summary>
        public RptScoreFlowAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin = false, string currentAreaNo = "")
        {
            // Both d and w join t_rm_vip_info on card_id. The card_status filter uses w and every
            // other card filter uses d. acc_num takes its sign from db_flag. consum_amt sums the
            // signed save-list amounts for the same flow_no, card_id and branch_no, and ISNULL
            // turns a flow with no save-list rows into 0. sub_amt is non-zero only for the two
            // oper_des labels in its CASE.
            string sqlTemp = @"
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
            WHEN '会员消费' THEN ISNULL(a.sale_amount, 0)
            ELSE 0
          END ) AS sub_amt ,
        a.oper_type ,
        a.oper_id ,
        dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
        a.ope_date ,
        acc_num = a.db_flag * ISNULL(a.acc_num, 0) ,
        remain_acc = ISNULL(a.remain_acc, 0) ,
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
        LEFT JOIN  t_rm_vip_info  w ON a.card_id = w.card_id
{0}";

            // Every fragment appended here starts with AND. The builder is later placed after
            // "WHERE 1=1", which makes the first AND valid.
            StringBuilder sb = new StringBuilder();

            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.ope_date >= @beginDate ");
            }

            //结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.ope_date <= @endDate ");
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // GetParams adds a trailing % to the LIKE values, so this is a prefix match. For
                // example, card_id "12" becomes "12%".
                sb.Append(" AND a.card_id LIKE @card_id");
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND d.card_no LIKE @card_no");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("father_card") && !string.IsNullOrEmpty(conditions["father_card"].ToObject<string>().Trim()))
            {
                // One @father_card parameter serves both sides of the OR. This matches cards whose
                // father_card or whose own card_id starts with the value.
                sb.Append(" AND ( d.father_card LIKE @father_card or d.card_id like @father_card ) ");
            }

            if (conditions.ContainsKey("referrer_id") && !string.IsNullOrEmpty(conditions["referrer_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND d.referrer_id LIKE @referrer_id");
            }

            // Only the codes 2, 3, 4, 5 and 7 add a clause, and any other code leaves the flow
            // type unfiltered. Code 2 excludes the two oper_des labels that codes 5 and 7 select.
            if (conditions.ContainsKey("oper_type") && !string.IsNullOrEmpty(conditions["oper_type"].ToObject<string>().Trim()))
            {
                var oper_type = conditions["oper_type"].ToObject<string>().Trim();
                switch (oper_type)
                {
                    case "2": sb.Append(" AND (a.oper_type ='2' AND a.oper_des <> '积分奖励' AND a.oper_des <> '签到赠送积分')"); break;
                    case "3": sb.Append(" AND ( a.oper_type = '3' AND a.oper_des = '积分付款')"); break;
                    // Code 4 is the only case joined with OR. It matches oper_type '1' together
                    // with one extra oper_des label, whatever that row's oper_type is.
                    case "4": sb.Append(" AND (a.oper_type = '1' OR  a.oper_des='兑换礼品减积分')"); break;
                    case "5": sb.Append(" AND ( a.oper_type = '2' AND a.oper_des='积分奖励')"); break;
                    case "7": sb.Append(" AND ( a.oper_type = '2' AND a.oper_des='签到赠送积分')"); break;
                    default: break;
                }
            }

            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sb.Append(" AND d.mobile LIKE @mobile");
            }

            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                sb.Append(" AND w.card_status like @card_status");
            }


            //仓库分类，品牌分类
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.branch_clsno LIKE @branch_clsno");
            }

            // Operator 1001 gets none of the visibility clauses below and sees every row the other
            // filters allow.
            if (currentOperId != "1001")
            {
                // Granted branch numbers are written straight into IN (...) lists and =
                // comparisons below. An empty result leads to "1=2" in several places, which
                // returns no rows.
                string headerBranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                // When sale_flag is true, the only visibility rule is the card's sale_id. All
                // card-type and branch rules in the else branch are skipped.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sb.Append(" and( d.sale_id = @sale_id ) ");
                }
                else
                {
                    //【系统设置】会员管理，根据类型分配 VIP_RENEW_BY_CARDTYPE
                    string cardTypeDistList = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                    //如果是总部的区域操作员，进入组织
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        // A non-empty card-type list replaces the branch rule. cardTypeDistList
                        // must already be a comma-separated SQL value list, because it is put into
                        // IN (...) as it stands.
                        if (!string.IsNullOrEmpty(cardTypeDistList))
                        {
                            sb.Append(" and d.card_type in (" + cardTypeDistList + ") ");
                        }
                        else
                        {
                            //【系统设置】允许总部操作员、区域管理员、区域操作员管理其他营业员会员 VIP_MANAGE_BY_AREA
                            bool isManageByArea = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0", true) == "1";
                            // If vip_manage_by_area is not "1", this path adds no branch clause,
                            // so the area operator is limited only by the later
                            // vip_otherbranch_qty block.
                            if (isManageByArea)
                            {
                                if (!string.IsNullOrEmpty(headerBranchs))
                                    sb.Append(" AND left(d.branch_no,4) IN(" + headerBranchs + ")");
                                else
                                    sb.Append(" AND 1=2");
                            }
                        }
                    }
                    else if (currentBranchNo != "0000")//其它操作员
                    {
                        //根据类型分配
                        if (!string.IsNullOrEmpty(cardTypeDistList))
                        {
                            sb.Append(" and d.card_type in (" + cardTypeDistList + ") ");
                        }
                        else
                        {
                            // Trade type "1" resolves the allowed card branches with a subquery on
                            // t_bd_branch_info. In that subquery headerBranchs is compared with =,
                            // so it is used as a single value, whereas other places use it as an
                            // IN list.
                            if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly "0" widens the trade-type-1 rule with OR to any card
                                // whose branch row has isviponly '0'.
                                if (conditions.ContainsKey("IsVipOnly") && conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    //都属于加盟，并且是我可以管理的加盟
                                    sb.Append(" AND ( b.isviponly='0' or left(d.branch_no,4) IN(" +
                                    " select branch_no from t_bd_branch_info where branch_header = " + headerBranchs + " or (trade_type = '1' and branch_no =" + headerBranchs + ") ) )");
                                }
                                else
                                {
                                    sb.Append(" AND left(d.branch_no,4) IN(" +
                                    " select branch_no from t_bd_branch_info where branch_header = " + headerBranchs + " or (trade_type = '1' and branch_no =" + headerBranchs + ") )");
                                }
                            }
                            else //直营
                            {
                                // Without trade type "1", IsVipOnly "0" filters only on the branch
                                // flag. Any other value also requires the card's own branch_no to
                                // be in the granted list.
                                if (conditions.ContainsKey("IsVipOnly") && conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    //都属于直营，不判断orgid
                                    sb.Append(" AND b.isviponly='0'");
                                }
                                else
                                {
                                    sb.Append(" AND b.isviponly='1'");
                                    //只能管理本机构的
                                    if (!string.IsNullOrEmpty(headerBranchs))
                                        sb.Append(" AND d.branch_no IN(" + headerBranchs + ")");
                                    else
                                        sb.Append(" AND 1=2");
                                }
                            }
                        }
                    }

                    //【系统设置】允许管理其它机构会员(单位) VIP_OTHERBRANCH_QTY =1 IsVipOnly =1
                    if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                    {
                        // This block runs for every non-1001 operator outside branch 0000, and for
                        // area logins at 0000. A branch-0000 operator who is not an area login
                        // skips it. It fires when vip_otherbranch_qty is "0" or IsVipOnly is "1".
                        // It filters the flow's own branch (a.branch_no), while the earlier rules
                        // filter the card's branch (d.branch_no), and both are joined with AND.
                        if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || (conditions.ContainsKey("IsVipOnly") && conditions["IsVipOnly"].ToObject<string>().Trim() == "1"))
                        {
                            if (!string.IsNullOrEmpty(headerBranchs))
                            {
                                if (currentBranchTradeType == "1")
                                {
                                    sb.Append(" AND left(a.branch_no,4) IN(" +
                                    " select branch_no from t_bd_branch_info where branch_header = " + headerBranchs + " or (trade_type = '1' and branch_no =" + headerBranchs + ") )");
                                }
                                else
                                {
                                    sb.Append(" AND left(a.branch_no,4) IN(" + headerBranchs + ")");
                                }
                            }
                            else
                            {
                                sb.Append(" AND 1=2");
                            }
                        }

                    }

                }

            }

            // With no conditions at all, the template gets an empty string and the query has no
            // WHERE clause.
            string conditionSql = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";

            string result = string.Format(sqlTemp, conditionSql);

            return result;
        }

        /// <summary>
        /// Column list for the totals row. The names must match the sub_amt and acc_num aliases of
        /// the SELECT.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sub_amt) AS sub_amt,SUM(acc_num) AS acc_num";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();

            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the token does not convert to a date, the lower bound falls back to an early
                // fixed date, so the filter still has a value to compare against.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime date = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null) date = (DateTime)beginDate;
                paras.Add(new SqlParameter("@beginDate", date));
            }

            //结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime date = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An endDate of today or later, with time supplied, uses time as the bound. An
                    // earlier endDate at midnight becomes 23:59:59 of that day, which keeps the
                    // whole day inside the range.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                        date = (DateTime)time;
                    else
                        date = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);//23:59:59
                }
                paras.Add(new SqlParameter("@endDate", date));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Like the other LIKE parameters, this one adds a trailing % for a prefix match.
                // Parameters without an explicit type take theirs from the string value.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // card_id, card_no, mobile and father_card are sent as VarChar with size 20. The
                // others are built from the string value alone.
                SqlParameter parameter = new SqlParameter("@card_id", System.Data.SqlDbType.VarChar, 20);
                parameter.Value = conditions["card_id"].ToObject<string>().Trim() + "%";
                paras.Add(parameter);
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                SqlParameter parameter = new SqlParameter("@card_no", System.Data.SqlDbType.VarChar, 20);
                parameter.Value = conditions["card_no"].ToObject<string>().Trim() + "%";
                paras.Add(parameter);
            }

            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                SqlParameter parameter = new SqlParameter("@mobile", System.Data.SqlDbType.VarChar, 20);
                parameter.Value = conditions["mobile"].ToObject<string>().Trim() + "%";
                paras.Add(parameter);
            }

            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@card_status", conditions["card_status"].ToObject<string>().Trim() + "%"));
            }


            //仓库分类
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("father_card") && !string.IsNullOrEmpty(conditions["father_card"].ToObject<string>().Trim()))
            {
                SqlParameter parameter = new SqlParameter("@father_card", System.Data.SqlDbType.VarChar, 20);
                parameter.Value = conditions["father_card"].ToObject<string>().Trim() + "%";
                paras.Add(parameter);
            }

            if (conditions.ContainsKey("referrer_id") && !string.IsNullOrEmpty(conditions["referrer_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@referrer_id", conditions["referrer_id"].ToObject<string>().Trim() + "%"));
            }

            // @sale_id is added only when sale_flag is true, which is the only case where
            // GetSqlString writes "d.sale_id = @sale_id". A missing sale_id is sent as an empty
            // string.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                string saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                paras.Add(new SqlParameter("@sale_id", saleId ?? ""));
            }

            return paras;
        }

        /// <summary>
        /// Default ORDER BY text, sorting by card_id and then by card_no.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "card_id asc,card_no asc";
        }
    }

    /// <summary>
    /// One report row. Property names match the SELECT column aliases, and the amount columns are
    /// nullable decimals.
    /// </summary>
    public class RptScoreFlowDTO : BaseReportDTO
    {
        public string card_no { get; set; }

        public string vip_name { get; set; }

        public string flow_no { get; set; }

        public decimal? sub_amt { get; set; }

        public decimal? acc_num { get; set; }

        public string oper_des { get; set; }

        public string type_name { get; set; }

        public string card_id { get; set; }

        public string oper_name { get; set; }

        /// <summary>
        /// ope_date is serialized through EvmetorDateTimeConverter rather than the default JSON
        /// date format.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? ope_date { get; set; }

        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string memo { get; set; }

        public decimal? remain_acc { get; set; }

        public string mobile { get; set; }
    }
}
