/*
 * Builds the SQL and parameters for a per-branch summary of VIP prepaid balances, with VIP records
 * grouped by the name of their opening branch. GetSqlString returns one row per branch name, with
 * residual_amt written as the literal 0.0. GetSumSqlString supplies SUM(residual_amt) as the
 * totals expression, and GetDefaultSort orders by residual_amt descending. Filters on start date,
 * branch, card number, card type and card status are paired with parameters in GetParams under the
 * same key checks. For operators other than "1001", permission fragments restrict rows by granted
 * card types or branches.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// VIP预存余额统计表
    /// </summary>
    public class RptVipResidualAmountQueryBranchSumAppService : BaseReportVipDecryAppService<RptVipResidualAmountQueryBranchSumDTO>
    {
        /// <summary>
        /// Supplies the granted card-type list; the constructor creates it, so it is non-null for
        /// each instance.
        /// </summary>
        IVipSettingService _sysVipSet = null;
        public RptVipResidualAmountQueryBranchSumAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // VIP info is joined to branch info twice: b supplies the grouped branch_name and c
            // supplies the isviponly flag read by the permission fragments. The left joins keep
            // members whose branch code has no branch row, and those members group under a null
            // branch_name.
            string queryString = (@"
                                SELECT b.branch_name,0.0 AS residual_amt  FROM t_rm_vip_info  a
                                LEFT JOIN dbo.t_bd_branch_info b ON a.branch_no=b.branch_no 
                                LEFT JOIN t_bd_branch_info c ON a.branch_no = c.branch_no
                                {0} GROUP BY b.branch_name");
            StringBuilder sbWhere = new StringBuilder();

            // Each filter is added only when its key exists and its trimmed value is non-blank,
            // matching the test in GetParams so that placeholders and parameters stay paired.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.vip_start_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.vip_start_date <= @endDate ");
            }
            // vipbranch_no, card_type and card_status use =, so they need exact values; only
            // card_no uses LIKE, which becomes a prefix match through the % that GetParams
            // appends.
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.branch_no = @vipbranch_no ");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.card_no like @card_no ");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.card_type = @card_type ");
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.card_status = @card_status ");
            }

            // The grant list is fetched for every operator, but it is read only inside the block
            // below, which operator "1001" skips.
            var grantBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
            if (currentOperId != "1001")
            {
                // A non-empty card-type list takes priority, and the branch-based rules in the
                // else arms are then not applied.
                var grantCardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantCardType))
                    {
                        sbWhere.Append(" and a.card_type in (" + grantCardType + ") ");
                    }
                    else
                    {
                        // Here a.branch_no is compared whole against the grant list; an empty list
                        // yields AND 1=2 and no rows.
                        if (!string.IsNullOrEmpty(grantBranchNo))
                            sbWhere.Append(" AND a.branch_no IN(" + grantBranchNo + ")");
                        else
                            sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantCardType))
                    {
                        sbWhere.Append(" and a.card_type in (" + grantCardType + ") ");
                    }
                    else
                    {
                        // IsVipOnly must be present in conditions whenever this arm runs. For
                        // trade type "1", the allowed branches are those headed by grantBranchNo,
                        // plus grantBranchNo itself; IsVipOnly "0" also admits members of branches
                        // flagged isviponly='0'.
                        if (currentBranchTradeType == "1")
                        {
                            //增加VIP登记标识权限检查
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                //VIP登记门店和直属下级交易门店VIP可登记全部会员
                                sbWhere.Append(" AND ( c.isviponly='0' or a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") ) )");
                            }
                            else
                            {
                                //VIP登记门店和他下级交易门店VIP
                                sbWhere.Append(" AND a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") )");
                            }
                        }
                        else
                        {
                            // For other trade types, IsVipOnly "0" keeps members of unflagged
                            // branches; any other value keeps members of flagged branches that are
                            // also in the grant list.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                //门店可登记全部会员
                                sbWhere.Append(" AND c.isviponly='0'");
                            }
                            else
                            {
                                //本门店
                                sbWhere.Append(" AND c.isviponly='1'");
                                sbWhere.Append(" AND a.branch_no IN(" + grantBranchNo + ")" );
                            }
                        }
                    }
                }
            }
            // string.Format calls the StringBuilder's ToString; the 1=1 lets each fragment begin
            // with AND.
            var whereStr = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere) : "";
            var returnStr = string.Format(queryString, whereStr);
            return returnStr;
        }

        /// <summary>
        /// Totals are summed over the per-branch rows produced by GetSqlString.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return " SUM(residual_amt) AS residual_amt ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Used as the lower bound when a non-blank beginDate converts to null.
                var returnBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    returnBeginDate = beginDate.Value;
                paramList.Add(new SqlParameter("@beginDate", returnBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var returnEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // When the end date is today or later and the caller passes a time, that time
                    // becomes the upper bound. Otherwise the bound is 23:59:59 of the end day;
                    // e.g. an end date of yesterday gives yesterday at 23:59:59 and ignores the
                    // time argument.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        returnEndDate = time.Value;
                    }
                    else
                    {
                        returnEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                        
                }
                paramList.Add(new SqlParameter("@endDate", returnEndDate));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                // Branch, card type and card status are bound trimmed and with no wildcard, to
                // match the = comparisons.
                paramList.Add(new SqlParameter("@vipbranch_no",conditions["vipbranch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the match a prefix match, e.g. card_no "88" matches "8801".
                paramList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_status", conditions["card_status"].ToObject<string>().Trim()));
            }

            return paramList;
        }

        protected override string GetDefaultSort()
        {
            // Branches with the largest residual_amt come first.
            return "residual_amt desc";
        }
    }
}
