/*
 * Reports, for each operator named as order_man on t_jh_sheet_master sheets, the summed real_qty
 * and a commission of (quantity / 100) × rate. GetSqlString writes the rate from the Commission
 * condition into the SELECT text. It builds a WHERE clause from dates, branch, buyer and the
 * login's branch scope, and fills that clause into the {0} slot before GROUP BY. GetParams
 * supplies the @values the clause refers to.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ISHOP4.BLL;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
  public  class RptPickerCommissionAppService: BaseReportAppService<RptPickerCommissionDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // commission_amount is (real_qty / 100) × rate, summed per operator, so 500 units at
            // rate 2 give 10. The rate is literal SQL text, not a parameter.
            string reSQL = @"SELECT c.oper_id,c.oper_name,SUM(b.real_qty) as pick_qty,SUM((b.real_qty/100)*";
            //分解佣金比例
            if (conditions.ContainsKey("Commission")
                && (!string.IsNullOrEmpty(conditions["Commission"].ToObject<string>().Trim())))
            {
                // Commission is passed to SIString.TryDec with 0.01m as its second argument, and
                // the text of the returned decimal is appended. A missing or blank Commission uses
                // 0.01.
                reSQL += SIString.TryDec(conditions["Commission"], 0.01m).ToString();
            }
            else
            {
                reSQL += "0.01";
            }

            // The LEFT JOINs keep sheets that have no detail lines or no matching operator. Those
            // without an operator group under a null oper_id and oper_name. Lines with no detail
            // add nothing to the sums, because SUM skips nulls.
            reSQL += @") as commission_amount FROM dbo.t_jh_sheet_master a
                            LEFT JOIN dbo.t_jh_sheet_detail b ON a.sheet_no=b.sheet_no
                            LEFT JOIN dbo.t_sys_operator c ON a.order_man=c.oper_id
                            {0} group by c.oper_id,c.oper_name";

            StringBuilder sbwhere = new StringBuilder();
            if (conditions.ContainsKey("beginDate")
                 && (!string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())))
            {
                sbwhere.Append(@" AND a.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate")
              && (!string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())))
            {
                sbwhere.Append(@" AND a.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no")
                && (!string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                sbwhere.Append(@" AND a.branch_no LIKE @branch_no");
            }
            // buyer is compared with = against order_man, the same column the rows are grouped by.
            if (conditions.ContainsKey("buyer")
                && (!string.IsNullOrEmpty(conditions["buyer"].ToObject<string>().Trim())))
            {
                sbwhere.Append(@" AND a.order_man = @buyer");
            }
            //权限控制
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch restriction. The other scopes test left(a.branch_no,4),
            // so a sub-branch's sheets count under its four-character parent code.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    sbwhere.Append(@" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                }
                else
                {
                    // Login 0000 sees sheets whose four-character branch code is not listed as
                    // headed by a branch other than 0000.
                    if (currentBranchNo == "0000")
                    {
                        sbwhere.Append(
                            @"  and (left(a.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000'))  ");
                    }
                    else
                    {
                        // Doubling single quotes keeps the code inside the quoted literals it is
                        // spliced into. A null branch code becomes an empty string.
                        string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");
                        // A heading branch sees the branches it heads, plus its own code when that
                        // branch has trade_type 1.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbwhere.Append(
                                @" and left(a.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" +
                                safeBranchNo + "' or ( trade_type='1' and branch_no='" +
                                safeBranchNo + "')) ");
                        }
                        else
                        {
                            // A store login sees only sheets whose first four branch-code
                            // characters equal its code.
                            sbwhere.Append(" and left(a.branch_no,4) = '" + safeBranchNo + "' ");
                        }
                    }
                }
            }
            // With no condition and operator 1001, the clause is empty, so there is no WHERE at
            // all and every sheet is grouped.
            string wheresrc = sbwhere.Length > 0
                ? string.Format(" WHERE 1=1 {0}", sbwhere.ToString())
                : "";
            string rawsql = string.Format(reSQL, wheresrc);
            return rawsql;
        }

        /// <summary>
        /// The totals row re-sums both numeric columns of the per-operator rows.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string sumSQL = @"SUM(pick_qty) AS pick_qty,SUM(commission_amount) AS commission_amount";
            return sumSQL;
        }

        protected override string GetDefaultSort()
        {
            return "oper_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lst = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate")
                 && (!string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())))
            {
                DateTime? _beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime _beginDate = new DateTime(1900, 1, 1, 0, 0, 0); ;
                if (_beginTime != null) _beginDate = _beginTime.Value;
                lst.Add(new SqlParameter("@beginDate", _beginDate));
            }
            if (conditions.ContainsKey("endDate")
                && (!string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())))
            {
                //前台传值是不包含时分秒
                DateTime? _endTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime _endDate = new DateTime(9999, 1, 1, 0, 0, 0); ;
                if (_endTime != null)
                {
                    //日期不早于当天，则可以传入具体时间，比如小时分钟秒，否则是当天23点59分59秒
                    if (DateTime.Compare(_endTime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        _endDate = time.Value;
                    }
                    else
                    {
                        _endDate = _endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                lst.Add(new SqlParameter("@endDate", _endDate));
            }
            if (conditions.ContainsKey("branch_no")
                && (!string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                // The trailing % makes a prefix match, so 01 also matches 0101.
                lst.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("buyer")
                && (!string.IsNullOrEmpty(conditions["buyer"].ToObject<string>().Trim())))
            {
                // buyer gets no wildcard, because the query compares it with =.
                lst.Add(new SqlParameter("@buyer", conditions["buyer"].ToObject<string>().Trim()));
            }
            return lst;
        }
    }
}
