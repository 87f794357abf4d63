/*
 * Builds the query, parameters and default sort for a report of member card operations from
 * t_rm_vip_operlist, joined to member, card type, branch and operator rows. GetSqlString puts a
 * WHERE clause into the {0} slot. That clause comes from optional filters and, unless the operator
 * id is "1001", from branch, area and card type scope. GetParams supplies the @ parameters for the
 * same condition keys, so the two methods must change together. No totals expression is given, and
 * rows default to newest operation first.
 */
using Newtonsoft.Json;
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
    public class RptVipCardOperateQueryAppService : BaseReportAppService<RptVipCardOperateQueryDTO>
    {

        /// <summary>
        /// Created in the constructor; only IsVipManageByAreaActive is called, and its result
        /// serves as a card type list.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptVipCardOperateQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The INNER JOIN drops operations whose card_id has no row in t_rm_vip_info. The LEFT
            // joins keep operations with no type, branch or operator match, leaving type_name,
            // branch_name or oper_name null. ope_date is renamed oper_date, the name that
            // GetDefaultSort and the DTO use.
            String sql = @"
SELECT  a.card_id ,
        a.card_no ,
        c.[type_name] ,
        a.oper_des ,
        a.new_cardno ,
        b.vip_name ,
        a.ope_date AS oper_date ,
        d.branch_name,
        u.oper_name
FROM    t_rm_vip_operlist a
        INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
        LEFT OUTER JOIN t_rm_vip_type c ON a.card_type = c.[type_id]
        LEFT OUTER JOIN t_bd_branch_info d ON a.branch_no = d.branch_no
        LEFT OUTER JOIN t_sys_operator u ON a.oper_id=u.oper_id
{0}";

            // Joins are in the FROM clause here, so sbWhere can stay empty; then no WHERE is
            // added.
            StringBuilder sbWhere = new StringBuilder();
            // Each filter is added only when the key is present and its trimmed text is non-empty,
            // the same test GetParams uses before adding the parameter.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.branch_no LIKE @branch_no");
            }
            // oper_type is a prefix match as well, because GetParams appends %.
            if (conditions.ContainsKey("oper_type") && !String.IsNullOrEmpty(conditions["oper_type"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_type LIKE @oper_type");
            }

            if (currentOperId != "1001")
            {
                // The granted-branch text is spliced directly into the SQL below, and an empty
                // value leads to " AND 1=2", an empty report.
                string strWhere = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag true, only operations on members whose sale_id equals @sale_id
                // are kept and the type and branch scope is skipped; the branch check further down
                // still runs.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbWhere.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty card type list replaces the branch scope and filters on the
                    // member's card_type.
                    string strWhereType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For branch "0000" with area login, d.branch_no must start with a granted
                    // value; operations with no matching branch row have a null d.branch_no and
                    // drop out.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(strWhereType))
                        {
                            sbWhere.Append(" and b.card_type in (" + strWhereType + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(strWhere))
                                sbWhere.Append(" AND left(d.branch_no,4) IN(" + strWhere + ")");
                            else
                                sbWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(strWhereType))
                        {
                            sbWhere.Append(" and b.card_type in (" + strWhereType + ") ");
                        }
                        else
                        {

                            // With trade type "1", operations are allowed when the first four
                            // characters of a.branch_no name a branch headed by strWhere or the
                            // trade type "1" branch equal to it; IsVipOnly "0" also allows
                            // branches with isviponly '0'. IsVipOnly must be present, as the
                            // indexer throws otherwise.
                            if (currentBranchTradeType == "1")
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sbWhere.Append(" AND ( d.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strWhere + " or (trade_type = '1' and branch_no =" + strWhere + ") ) )");
                                }
                                else
                                {
                                    sbWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strWhere + " or (trade_type = '1' and branch_no =" + strWhere + ") )");
                                }
                            }
                            else
                            {
                                // For other trade types, IsVipOnly "0" keeps branches with
                                // isviponly '0'; any other value requires isviponly '1' and a
                                // branch_no in strWhere.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sbWhere.Append(" AND d.isviponly='0'");
                                }
                                else//门店登录，应该看门店会员
                                {
                                    sbWhere.Append(" AND d.isviponly='1'");
                                    sbWhere.Append(" AND a.branch_no IN(" + strWhere + ")");
                                }
                            }

                        }
                    }
                }

                // A second scope on the operation's own branch runs for any branch other than
                // "0000", or for "0000" with area login.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // It is added when vip_otherbranch_qty is "0" or IsVipOnly is "1"; otherwise
                    // operations at other branches pass this step unfiltered.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")//设置中店と店之间的会员信息是否共享
                    {
                        if (!string.IsNullOrEmpty(strWhere))
                        {
                            // Here the widening to branches under a header depends on
                            // currentBranchTradeType, not on IsBranchHeader.
                            if (currentBranchTradeType == "1")
                            {
                                sbWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strWhere + " or (trade_type = '1' and branch_no =" + strWhere + ") )");
                            }
                            else
                            {
                                sbWhere.Append(" AND left(a.branch_no,4) IN(" + strWhere + ")");
                            }
                        }
                        else
                        {
                            sbWhere.Append(" AND 1=2");
                        }
                    }
                }
            }
            // With nothing appended the query has no WHERE at all; otherwise "1=1" lets every
            // fragment begin with AND.
            string strWhereTemp = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            string strSql = string.Format(sql, strWhereTemp);
            return strSql;
        }

        protected override string GetSumSqlString()
        {
            // The query returns no amount columns, so there is nothing to total.
            return null;
        }

        /// <summary>
        /// Builds parameters for the same keys and tests as GetSqlString; time, when supplied,
        /// replaces an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A beginDate that converts to null keeps this fallback value.
                DateTime bDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    bDate = beginDate.Value;
                ps.Add(new SqlParameter("@beginDate", bDate));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime eDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    //结束时间点设置为当天时，设置为系统时间
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)//time.HasValue是为了兼容调用GetParams不给第二参数时的做法
                    {
                        // An end date on or after today, with a time supplied, ends at that time
                        // instead of the end of the day.
                        eDate = time.Value;
                    }
                    else
                    {
                        // Earlier end dates are moved to 23:59:59 so the whole day's operations
                        // are included.
                        eDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                ps.Add(new SqlParameter("@endDate", eDate));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % makes a prefix match: "12" becomes "12%" and matches any branch_no
                // beginning with 12.
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_type") && !String.IsNullOrEmpty(conditions["oper_type"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@oper_type", conditions["oper_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // Added whenever sale_flag is true because the SQL then refers to @sale_id; a
                // missing sale_id key gives an empty string.
                ps.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }
            return ps;
        }

        protected override string GetDefaultSort()
        {
            // Newest operations first, sorting on the oper_date alias.
            return "oper_date desc";
        }
    }

    /// <summary>
    /// One operation row; property names match the query's column aliases, and null text columns
    /// come from unmatched LEFT joins.
    /// </summary>
    public class RptVipCardOperateQueryDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string type_name { get; set; }
        public string oper_des { get; set; }
        public string new_cardno { get; set; }
        public string vip_name { get; set; }
        public DateTime? oper_date { get; set; }
        public string branch_name { get; set; }
        public string oper_name { get; set; }
    }
}
