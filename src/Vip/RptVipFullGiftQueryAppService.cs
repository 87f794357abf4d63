/*
 * Builds the report of member accumulation-gift plans. Each plan master row is joined to the
 * per-member quantity rows, the member, the member type and the member's branch. Filters are
 * written into two slots that string.Format fills in: {0} for the WHERE clause and {1} appended to
 * the INNER JOIN condition on branch. GetParams mirrors the non-blank tests in GetSqlString,
 * adding @sale_id when sale_flag is true. GetSumSqlString names sums over the five quantity
 * columns. Because the branch join is INNER and depends on the member's branch, a plan with no
 * member rows, or a member whose branch is not found, drops out of the result.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员搜集赠送礼品报表
    /// </summary>
    public class RptVipFullGiftQueryAppService : BaseReportAppService<RptVipFullGiftQueryDTO>
    {
        /// <summary>
        /// Asked in GetSqlString for the card types the current operator may see; it is set once in
        /// the constructor.
        /// </summary>
        private IVipSettingService _sysVipSet = null;
        public RptVipFullGiftQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // approve_flag '1' is shown as audited, '2' as not audited, and any other value as
            // terminated. Null quantities become 0. Any literal brace added to this text must be
            // doubled, because it passes through string.Format.
            string sqlString = @"select m.sheet_no,m.begin_date,m.end_date,
            (case m.approve_flag when '1' then '已审核' when '2' then '未审核' else '已终止' end) as approve_flag,f.card_id,i.card_no,i.vip_name,
             t.type_name,i.mobile,isnull(f.acc_qty,0) as acc_qty,
            isnull(f.dec_qty,0) as dec_qty,isnull(f.gift_qty,0) as gift_qty,
            isnull(f.gaway_qty,0) as gaway_qty,isnull(f.re_gift_qty,0) as re_gift_qty,m.p_approve_flag,sheet_memo
            from t_rm_vipcumalativefullgift_master m 
            left join t_rm_vip_fq f on m.sheet_no=f.plan_no 
            left join t_rm_vip_info i on f.card_id=i.card_id
            left join t_rm_vip_type t on i.card_type=t.type_id
            INNER JOIN t_bd_branch_info b with(nolock)  ON i.branch_no = b.branch_no {1}
            where 1=1 {0}";

            StringBuilder sqlWhere = new StringBuilder();
            // Restrictions collected here go into the branch join condition, not the WHERE clause.
            StringBuilder sqlBranchWhere = new StringBuilder();
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // GetParams appends "%" to sheet_no, so this matches plan numbers starting with
                // the given text.
                sqlWhere.Append(" AND m.sheet_no LIKE @sheet_no");
            }

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND m.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND m.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND f.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND i.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND i.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The sale_man condition filters on the member's sale_id as a prefix match, not an
                // exact one.
                sqlWhere.Append(" AND i.sale_id LIKE @sale_man");
            }
            //0.全部-过滤审批未提交的资料，1。审批通过，2。未审批，3。已终止
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                // A status outside "0" to "3" adds no filter. Status "3" tests p_approve_flag,
                // while the other statuses test approve_flag.
                string cardStatus = conditions["card_status"].ToObject<string>().Trim();
                if (cardStatus == "0") //全部
                    sqlWhere.Append(" AND m.approve_flag<>'0' "); //已提交
                else if (cardStatus == "1") //已审批
                    sqlWhere.Append(" AND m.approve_flag='1' ");
                else if (cardStatus == "2") //未审批
                    sqlWhere.Append(" AND m.approve_flag='2' ");
                else if (cardStatus == "3") //已终止
                    sqlWhere.Append(" AND m.p_approve_flag='1' ");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                // Exact match: GetParams adds no "%" to the mobile value.
                sqlWhere.Append(" AND i.mobile = @mobile");
            }
            // Assigned only inside the restricted path below; operator "1001" never reads it.
            string grantBraches;

            //非admin用户需要过滤分店
            if (currentOperId != "1001")
            {
                grantBraches = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // When sale_flag is true, only members whose sale_id equals @sale_id are kept.
                // This replaces every card-type and branch restriction below. A sale_flag token
                // that cannot convert to bool throws.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sqlWhere.Append(" and( i.sale_id = @sale_id ) ");
                }
                else
                {
                        // Non-empty card types replace branch restrictions. The result is pasted
                        // between "in (" and ")", so it must already be SQL list text.
                        string cardTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                        //30-User Area Login
                        if (currentBranchNo == "0000" && isAreaLogin)
                        {
                            if (!string.IsNullOrEmpty(cardTypes))
                            {
                                sqlWhere.Append(" and i.card_type in (" + cardTypes + ") ");
                            }
                            else
                            {
                                // Compares the member's full branch number against the grant list.
                                // An empty list adds "1=2", so the inner join matches nothing and
                                // no rows come back.
                                if (!string.IsNullOrEmpty(grantBraches))
                                    sqlBranchWhere.Append(" AND i.branch_no IN(" + grantBraches + ")");
                                else
                                    sqlBranchWhere.Append(" AND 1=2");
                            }
                        }
                        else if (currentBranchNo != "0000")
                        {
                            // Reached for any branch other than "0000"; an operator at "0000"
                            // without area login gets no restriction here.
                            if (!string.IsNullOrEmpty(cardTypes))
                            {
                                sqlWhere.Append(" and i.card_type in (" + cardTypes + ") ");
                            }
                            else
                            {
                                if (currentBranchTradeType == "1")//framlise
                                {
                                    // IsVipOnly must be present on this path; it is indexed
                                    // without a ContainsKey check, so a missing key throws.
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    {
                                        // A member's branch passes if it is not VIP-only, or if
                                        // its first four characters name a branch headed by the
                                        // grant value or that value itself with trade type '1'.
                                        // The grant value is used with "=", so it acts as a single
                                        // branch value here.
                                        sqlBranchWhere.Append(" AND ( b.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBraches + " or (trade_type = '1' and branch_no =" + grantBraches + ") ) )");
                                    }
                                    else
                                    {
                                        // Same branch set as above, but compared with the full
                                        // branch number and without the VIP-only exception.
                                        sqlBranchWhere.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBraches + " or (trade_type = '1' and branch_no =" + grantBraches + ") )");
                                    }
                                }
                                else
                                {
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    {
                                        // Members of branches that are not VIP-only pass; the
                                        // grant list is not consulted in this case.
                                        sqlBranchWhere.Append(" AND b.isviponly='0'");
                                    }
                                    else
                                    {
                                        sqlBranchWhere.Append(" AND b.isviponly='1'");
                                        sqlBranchWhere.Append(" AND b.branch_no IN(" + grantBraches + ")");
                                    }
                                }
                            }
                        }
                }
            }

            // Added for every operator, including "1001". It sits in the INNER JOIN condition, so
            // it filters rows just as a WHERE test would.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlBranchWhere.Append(" AND b.branch_no LIKE @branch_no");
            }
            
            // {0} receives the WHERE filters and {1} the join filters; empty builders leave the
            // plain join and "where 1=1".
            string str = string.Format(sqlString, sqlWhere.ToString(), sqlBranchWhere.ToString());

            return str;
        }


        protected override string GetSumSqlString()
        {
            // The aliases match the isnull-wrapped quantity columns selected in GetSqlString, so
            // each total adds zeros instead of nulls.
            return @"sum(acc_qty) as acc_qty,sum(dec_qty) as dec_qty,sum(gift_qty) as gift_qty,
                    sum(gaway_qty) as gaway_qty,sum(re_gift_qty) as re_gift_qty";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" makes the sheet_no LIKE a prefix match; card, type, branch and
                // sale_man values below get the same treatment.
                sqlParams.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["beginDate"].ToObject<DateTime?>();
                // If the token converts to null, the lower bound falls back to 1900-01-01
                // midnight.
                DateTime dt = new DateTime(1900, 1, 1, 0, 0, 0);
                if (d != null) dt = (DateTime)d;
                sqlParams.Add(new SqlParameter("@beginDate", dt));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["endDate"].ToObject<DateTime?>();
                DateTime dt = new DateTime(9999, 1, 1, 0, 0, 0);
                if (d != null)
                {
                    DateTime ed = (DateTime)d;//查询条件时间
                    DateTime now = DateTime.Now;
                    // An end date of today or later, with a time supplied, uses that time as the
                    // bound. Otherwise the day is stretched to 23:59:59, so rows stamped later
                    // that day still match.
                    if (DateTime.Compare(ed, now.Date) >= 0 && time != null) //查询截至时间>=系统时间 ，并且传入时间
                    {
                        dt = (DateTime)time;
                    }
                    else{
                        dt = (DateTime)d;
                        dt = dt.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", dt));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                // Passed without "%", to match the "=" test in GetSqlString.
                sqlParams.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing sale_id key gives an empty string, so only members whose sale_id is
                // empty would match.
                string saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                sqlParams.Add(new SqlParameter("@sale_id", saleId));
            }
            return sqlParams;
        }

        protected override string GetDefaultSort()
        {
            // Rows are grouped by member type name, then card id, then member name.
            return "type_name,card_id,vip_name";
        }
    }

    /// <summary>
    /// One row of the accumulation-gift report; property names match the column aliases selected in
    /// GetSqlString.
    /// </summary>
    public class RptVipFullGiftQueryDTO : BaseReportDTO
    {

        public string sheet_no { get; set; }

        public string approve_flag { get; set; }

        public string type_name { get; set; }

        public string card_id { get; set; }

        public string card_no { get; set; }

        public string vip_name { get; set; }

        public string mobile { get; set; }
        /// <summary>
        /// Only the two plan dates use this converter for JSON output; the other properties use
        /// default serialization.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? begin_date { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? end_date { get; set; }
        public string p_approve_flag { get; set; }
        public decimal? acc_qty { get; set; }
        public decimal? dec_qty { get; set; }
        public decimal? gift_qty { get; set; }
        public decimal? gaway_qty { get; set; }
        public decimal? re_gift_qty { get; set; }
        public string sheet_memo { get; set; }
    }
}
