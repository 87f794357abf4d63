/*
 * Builds the SQL, parameter list and default sort for a report of birthday-plan flow records. Each
 * flow row is joined to its member, its plan master and its branch. GetSqlString and GetParams
 * test the same condition keys with the same non-blank rule, so each @name written into the WHERE
 * text gets a matching parameter from GetParams; changing the test in only one of them leaves a
 * parameter unbound or unused. The operator-based restrictions are pasted into the SQL text
 * directly and add no parameters. No totals expression is supplied.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 生日计划礼品赠送统计
    /// </summary>
    public class RptVBSheetResultQueryAppService : BaseReportAppService<RptVBSheetResultQueryDTO>
    {
        /// <summary>
        /// Asked in GetSqlString for the card types the current operator may see; it is set once in
        /// the constructor.
        /// </summary>
        private IVipSettingService _sysVipSet = null;
        public RptVBSheetResultQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Every optional filter is appended as " AND ..." so that the fixed "where 1=1" prefix
        /// keeps the clause valid whether zero or many filters are present.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlString = @" select flow.plan_no,planMater.plan_name,flow.card_id,vip.card_no,vip.vip_name,flow.branch_no,branchInfo.branch_name,flow.flow_no,flow.oper_date 
                            from t_vip_birthday_plan_flow flow
                            left join t_rm_vip_info vip on flow.card_id=vip.card_id
                            left join t_vip_birthday_plan_master planMater on flow.plan_no=planMater.plan_no
                            left join  t_bd_branch_info branchInfo ON branchInfo.branch_no=flow.branch_no ";

            StringBuilder sqlWhere = new StringBuilder();
            // A key that is present but holds only whitespace is treated as absent, so it adds no
            // SQL and, in GetParams, no parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND flow.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND flow.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // GetParams appends "%" to the value, so this is a prefix match: card_id "123"
                // matches "12345" but not "0123".
                sqlWhere.Append(" AND flow.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND vip.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND vip.card_type LIKE @card_type");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND flow.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND flow.plan_no LIKE @plan_no");
            }

            // Fetched for every operator, but only read in the restricted paths below.
            string grantBraches = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

            //非admin用户需要过滤分店
            if (currentOperId != "1001")
            {
                // The result is pasted between "in (" and ")", so it must already be SQL list
                // text; when it is non-empty, the card-type restriction replaces any branch
                // restriction.
                string cardTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                //30-User Area Login
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    // For an area login at branch "0000", an empty grant list adds "1=2", which
                    // returns no rows rather than every row.
                    if (!string.IsNullOrEmpty(cardTypes))
                    {
                        sqlWhere.Append(" and vip.card_type in (" + cardTypes + ") ");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(grantBraches))
                            sqlWhere.Append(" AND left(flow.branch_no,4) IN(" + grantBraches + ")");
                        else
                            sqlWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    // Reached for any branch other than "0000"; an operator at "0000" without area
                    // login falls past both tests and gets no extra restriction.
                    if (!string.IsNullOrEmpty(cardTypes))
                    {
                        sqlWhere.Append(" and vip.card_type in (" + cardTypes + ") ");
                    }
                    else
                    {
                        if(currentBranchTradeType=="1")//framlise
                        {
                            // IsVipOnly is read without a ContainsKey check, so callers must
                            // supply it whenever this path is taken; a missing key throws
                            // KeyNotFoundException.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // The grant value is compared with "=" here, so it is used as a
                                // single branch value. A row passes if its branch is not VIP-only,
                                // or if its first four characters name a branch headed by that
                                // value or that value itself with trade type '1'.
                                sqlWhere.Append(" AND ( branchInfo.isviponly='0' or left(flow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBraches + " or (trade_type = '1' and branch_no =" + grantBraches + ") ) )");
                            }
                            else
                            {
                                sqlWhere.Append(" AND left(flow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBraches + " or (trade_type = '1' and branch_no =" + grantBraches + ") )");
                            }
                        }
                        else
                        {
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                sqlWhere.Append(" AND branchInfo.isviponly='0'");
                            }
                            else
                            {
                                sqlWhere.Append(" AND branchInfo.isviponly='1'");
                                // Unlike the franchise path, this compares the full flow branch
                                // number against the grant list, not its first four characters.
                                sqlWhere.Append(" AND flow.branch_no IN(" + grantBraches + ")");
                            }
                        }
                    }
                }
            }

            // sqlWhere is empty or starts with " AND", so the joined text stays valid either way.
            return sqlString +" where 1=1  "+sqlWhere;
        }


        protected override string GetSumSqlString()
        {
            // An empty string means this report supplies no totals expression.
            return string.Empty;
        }

        /// <summary>
        /// time is an optional cutoff used for the end date when the requested end date is today or
        /// later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["beginDate"].ToObject<DateTime?>();
                // If the token converts to null, the lower bound falls back to 1900-01-01
                // midnight, which keeps almost every row.
                DateTime dt = new DateTime(1900, 1, 1, 0, 0, 0);
                if (d != null) dt = (DateTime)d;
                sqlParams.Add(new SqlParameter("@beginDate", dt));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["endDate"].ToObject<DateTime?>();
                // Fallback upper bound used only when the end date converts to null.
                DateTime dt = new DateTime(9999, 1, 1, 0, 0, 0);
                if (d != null)
                {
                    DateTime ed = (DateTime)d;//查询条件时间
                    DateTime now = DateTime.Now;
                    // Compared against midnight today, so an end date of today or any later day
                    // uses the supplied time as the upper bound. Otherwise, for example, a past
                    // day at 00:00:00 becomes that day at 23:59:59, so rows stamped later that day
                    // still match.
                    if (DateTime.Compare(ed, now.Date) >=0 && time != null) //查询截至时间>=系统时间 ，并且传入时间
                    {
                        dt = (DateTime)time;
                    }
                    else
                    {
                        dt = (DateTime)d;
                        dt = dt.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                        
                }
                sqlParams.Add(new SqlParameter("@endDate", dt));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns each LIKE in GetSqlString into a prefix match; the same
                // applies to the parameters below.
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

            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }

            return sqlParams;
        }

        protected override string GetDefaultSort()
        {
            // Newest flow records come first unless the caller chooses another sort.
            return "  oper_date desc ";
        }
    }

    /// <summary>
    /// One row of the birthday-plan report; property names match the column names selected in
    /// GetSqlString.
    /// </summary>
    public class RptVBSheetResultQueryDTO : BaseReportDTO
    {
        public string plan_no { get; set; }

        public string plan_name { get; set; }

        public string card_id { get; set; }

        public string card_no { get; set; }

        public string vip_name { get; set; }

        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string flow_no { get; set; }
        public DateTime? oper_date { get; set; }
    }
}
