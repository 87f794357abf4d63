/*
 * Builds the reserved-milk plan report. GetSqlString selects each plan with its item name, card
 * number, holder name and a text form of plan_state. It then adds a WHERE clause made of condition
 * filters plus branch, card-type or branch-flag limits. GetParams supplies values for the
 * placeholders those filters use, appending % for LIKE filters. The constructor creates the VIP
 * settings service that GetSqlString consults for card-type limits, and GetSumSqlString and
 * GetDefaultSort use the select aliases, so renaming an alias means changing them too.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using System;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    //预定奶统计
    public class RptReserveMilkAppService : BaseReportAppService<RptReserveMilkDTO>
    {
        /// <summary>
        /// This card-type lookup is used only for operators other than 1001.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptReserveMilkAppService()
        {
            // Each report instance creates its own settings service here.
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Fills the {0} in sqlstr with the WHERE clause through string.Format, so any literal
        /// brace added to the SQL text must be doubled.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
           bool isAreaLogin, string currentAreaNo)
        {
            // plan_state values 0 and 1 map to two text labels, and every other value gets the
            // third label, so any new state shows under that third label.
            string sqlstr = @"SELECT a.id as Id, a.card_id AS VipCardId,c.card_no AS VipCardNo,c.vip_name AS VipName,a.item_no AS ItemNo,b.item_name AS ItemName,
                                       a.unit_price AS UnitPrice,a.total_price AS TotalPrice,a.item_quantity AS ItemQuantity,a.left_quantity AS LeftQuantity,
                                       a.used_quantity AS UsedQuantity,a.begin_date AS BeginDate,a.end_date AS EndDate,
                        ( case  a.plan_state  when 0 then '正常' when  1 then '暂停' else '退订' end ) AS PlanState
                                       FROM t_rm_vip_reserve_milk_plan a
                                       LEFT JOIN dbo.t_bd_item_info b ON a.item_no=b.item_no
                                       LEFT JOIN dbo.t_rm_vip_info c ON a.card_id=c.card_id 
  LEFT JOIN dbo.t_bd_branch_info d on d.branch_no=a.branch_no {0}
                                       ";

            StringBuilder conbuilder = new StringBuilder();
            // beginDate and endDate bound different columns. A plan is kept only when it starts on
            // or after beginDate and ends on or before endDate, so plans that overlap either edge
            // of the range drop out.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                conbuilder.Append(" AND a.begin_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conbuilder.Append(" AND a.end_date <= @endDate ");
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                conbuilder.Append(" AND a.card_id LIKE @card_id");
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                conbuilder.Append(" AND c.card_no LIKE @card_no");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                conbuilder.Append(" AND a.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                conbuilder.Append(" AND a.sale_id LIKE @sale_man");
            }

            // plan_state gets a prefix LIKE: an input of 1 is sent as 1%, which matches any state
            // whose text begins with 1.
            if (conditions.ContainsKey("plan_state") && !string.IsNullOrEmpty(conditions["plan_state"].ToObject<string>().Trim()))
            {
                conbuilder.Append(" AND a.plan_state LIKE @plan_state");
            }

            //权限控制
            if (!string.IsNullOrWhiteSpace(currentBranchNo) && currentBranchNo != "0000")
            {
                // Any logged-in branch other than 0000 is limited to its own plans here,
                // regardless of the operator checks below. The branch number is spliced into the
                // SQL text.
                conbuilder.Append(" AND a.branch_no='" + currentBranchNo + "'");
            }

            string authority = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);


            if (currentOperId != "1001")
            {
                //会员分类管理已启用
                string vipCardType;

                // A non-empty result is a card-type list that is spliced into an IN clause. For
                // both login kinds it replaces the branch-based limits.
                vipCardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                // Branch 0000 without area login gets no further limit.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(vipCardType))
                    {
                        conbuilder.Append(" and c.card_type in (" + vipCardType + ") ");
                    }
                    else
                    {
                        // Area login with no card types keeps plans whose four-character branch
                        // prefix is in the grant. When the grant is empty, it keeps none.
                        if (!string.IsNullOrEmpty(authority))
                            conbuilder.Append(" AND left(a.branch_no,4) IN(" + authority + ")");
                        else
                            conbuilder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(vipCardType))
                    {
                        conbuilder.Append(" and c.card_type in (" + vipCardType + ") ");
                    }
                    else
                    {
                        // IsVipOnly is read without a presence check, so callers must send it on
                        // this path; the dictionary indexer throws when it is missing. A value of
                        // 0 keeps plans from branches flagged isviponly 0, with no grant check.
                        // Any other value keeps plans from branches flagged 1 whose full branch
                        // number is in the grant.
                        if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                        {
                            conbuilder.Append(" AND d.isviponly='0'");
                        }
                        else
                        {
                            conbuilder.Append(" AND d.isviponly='1'");

                            if (!string.IsNullOrEmpty(authority))
                                conbuilder.Append(" AND a.branch_no IN(" + authority + ")");
                            else
                                conbuilder.Append(" AND 1=2");
                        }
                    }
                }
            }

            // With no filters the placeholder becomes empty and the query has no WHERE. Otherwise
            // 1=1 lets every piece start with AND.
            string tempSql = conbuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", conbuilder.ToString()) : "";

            string finalSql = string.Format(sqlstr, tempSql);

            return finalSql;

        }

        /// <summary>
        /// Aggregates over the select aliases, so these names must match them, not the table
        /// columns.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(TotalPrice) AS TotalPrice,SUM(ItemQuantity) AS ItemQuantity,
                     SUM(LeftQuantity) AS LeftQuantity,SUM(UsedQuantity) AS UsedQuantity";
        }

        /// <summary>
        /// Creates a parameter for each placeholder GetSqlString can add, using the same presence
        /// tests.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ret = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                // Used only when the date converts to null.
                DateTime temp = new DateTime(1900, 1, 1, 0, 0, 0);

                if (date != null)
                    temp = date.Value;
                ret.Add(new SqlParameter("@beginDate", temp));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                DateTime temp = new DateTime(9999, 1, 1, 0, 0, 0);

                if (date != null)
                {
                    // The end date is used as given, with no end-of-day extension. A date at 00:00
                    // therefore excludes plans that end later that same day.
                    temp = date.Value;
                }

                ret.Add(new SqlParameter("@endDate", temp));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("plan_state") && !string.IsNullOrEmpty(conditions["plan_state"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@plan_state", conditions["plan_state"].ToObject<string>().Trim() + "%"));
            }

            return ret;
        }

        /// <summary>
        /// Sorts by the BeginDate alias, latest start first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "BeginDate desc";
        }
    }
}
