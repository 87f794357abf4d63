/*
 * Builds and runs a VIP report grouped by card type, in two forms. The sales form hands its SQL,
 * parameters, total columns and default order to the base class through overrides; the profit form
 * is run by this class itself. Both SQL builders turn the same condition dictionary into WHERE
 * fragments with named placeholders that GetParams fills, and they apply the same store and
 * brand/class permission rules. GetProfitSqlString yields an inner query that QueryProfit wraps
 * for sorting and row-number paging. QueryProfitSum wraps the same query for a row count and
 * column totals, which CreateProfitReportSum copies into a summary DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    using Common = EVMETOR.ESHOP5.Common;
    public class RptVipPolicySupportVipTypeAppService : BaseReportAppService<RptVipPolicySupportVipTypeAmtDTO>
    {
        /// <summary>
        /// Supplies the list of VIP card types the operator may see; both SQL builders use it
        /// during the store-permission step.
        /// </summary>
        private EVMETOR.ESHOP5.Domain.Vip.Contract.IVipSettingService _sysVipSet;

        public RptVipPolicySupportVipTypeAppService()
        {
            // Created directly here rather than passed in, so every instance of this service gets
            // its own settings service.
            _sysVipSet = new Domain.Vip.Implement.VipSettingService();
        }

        /// <summary>
        /// 获取毛利额sql脚本
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        private string GetProfitSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Placeholder {0} receives the per-card WHERE and GROUP BY, and {1} receives the outer
            // WHERE and GROUP BY. The inner query yields one row per card, and the outer query
            // rolls those rows up per card type. Sales with sell_way 'C' add 0, and 'B' rows
            // subtract. For one card with a sale of 100 and a 'B' row of 30, total_amt is 70. Per
            // card, count is 1 and num is the number of distinct flow numbers, so after summing,
            // count is the number of cards and num is the number of flows.
            string sql = @"
                select a.card_type,sum(isnull(a.count,0)) count,sum(isnull(a.total_amt,0)) total_amt,sum(isnull(a.prof_amt,0)) prof_amt,sum(isnull(a.num,0)) num from(
          		select  x.card_id,
          			    t.type_name AS card_type, 
          count = count(distinct x.card_id),
          	total_amt= sum(case z.sell_way when 'C' then 0 WHEN 'B' THEN -sale_money  else z.sale_money end), 								
          	prof_amt=sum(case z.sell_way when 'C' then 0 WHEN 'B' THEN -(z.sale_money - z.sale_qnty * z.cost_price)  else z.sale_money - z.sale_qnty * z.cost_price end) ,
          	num=count(distinct z.flow_no)
          
          from t_rm_vip_info x left join t_rm_saleflow z on x.card_id = z.card_id
          left join t_bd_item_info i on z.item_no=i.item_no
          left join t_rm_vip_type t on x.card_type=t.type_id
          {0} )a {1}
            ";
            // sbWhere collects filters on the card and sale rows inside the subquery; sbWhereOut
            // collects filters on the per-card totals outside it.
            StringBuilder sbWhere = new StringBuilder();
            StringBuilder sbWhereOut = new StringBuilder();

            // The amount range is tested against each card's own total before the rows are summed
            // per type. With amtbegin 500, a card whose total_amt is 450 is dropped, even if its
            // type's total is far higher.
            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                sbWhereOut.Append(" and isnull(a.total_amt,0) >= @amtbegin");
            }
            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                sbWhereOut.Append(" and isnull(a.total_amt,0) <= @amtend");
            }
            // The GROUP BY is always appended, so whereOutStr is never empty. With no amount
            // limits it becomes " WHERE 1=1  group by a.card_type".
            sbWhereOut.Append(" group by a.card_type ");

            // These conditions sit on the left-joined sale table. A card with no sale row has a
            // null oper_date, fails the comparison and drops out whenever a date limit is given.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND z.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND z.oper_date <= @endDate ");
            }
            // With both ends given, a card matches when either end of the range falls inside its
            // validity period. A card valid from March to June matches a range from May to August,
            // because the start of the range lies inside the card's period. With one end given,
            // only that end is tested.
            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()) && conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND (@jfbegin BETWEEN x.vip_start_date AND x.vip_end_date OR @jfend BETWEEN x.vip_start_date AND x.vip_end_date) ");
            }
            else if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND @jfbegin BETWEEN x.vip_start_date AND x.vip_end_date ");
            }
            else if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND @jfend BETWEEN x.vip_start_date AND x.vip_end_date ");
            }
            // The condition key is "sex", but the SQL placeholder is @vip_sex; GetParams uses the
            // same mapping.
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND x.vip_sex = @vip_sex ");
            }
            // ROUND with a nonzero third argument truncates, so a year difference of 37 becomes
            // 30. The age limits therefore compare whole decades. A null birthday counts as 0.
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND (isnull(ROUND(year(getdate())-year(x.birthday),-1,-1),0)) >= @agebegin ");
            }
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND (isnull(ROUND(year(getdate())-year(x.birthday),-1,-1),0)) <= @ageend ");
            }
            #region 处理门店权限
            // Operator "1001" skips the store-permission block entirely. Any other operator is
            // limited either by card type or by branch.
            if (currentOperId != "1001")
            {
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // When this returns a non-empty list, the limit is by card type and branch limits
                // are not applied. The text is inserted into the SQL as it stands, so it must
                // already be a valid SQL value list.
                string VipCardTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                // Only branch "0000" combined with an area login reaches this case. Branch "0000"
                // without an area login gets no store limit at all.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(VipCardTypes))
                    {
                        sbWhere.Append(" and x.card_type in (" + VipCardTypes + ") ");
                    }
                    else
                    {
                        // With an area login, the limit is by the first four characters of the
                        // sale's branch number. An empty grant list adds "1=2", so the query
                        // returns no rows.
                        if (!string.IsNullOrEmpty(grantBranch)) sbWhere.Append(" AND left(z.branch_no,4) IN(" + grantBranch + ")");
                        else sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(VipCardTypes))
                    {
                        sbWhere.Append(" and x.card_type in (" + VipCardTypes + ") ");
                    }
                    else
                    {
                        // For trade type "1", the limit covers branches whose header equals
                        // grantBranch, plus the branch itself when its own trade type is '1'.
                        // grantBranch is inserted as a single SQL value here.
                        if (currentBranchTradeType == "1")
                        {
                            sbWhere.Append(" AND z.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            sbWhere.Append(" AND z.branch_no IN(" + grantBranch + ")");
                        }
                    }


                }
            }
            #endregion
            #region 处理本土品牌权限
            DataRightType dataRightType = default(DataRightType);
            string valueIDs = null;
            // Brand and class limits apply only when this setting is on. When it is off, no item
            // limit is added, whatever the operator's grant.
            bool isUpr = this.UsePriceDataAuthorization();//是否参数【售价是否使用数据权限】
            // This call reports whether the operator has a data grant, and through its out
            // arguments returns the grant kind and the SQL-ready list of IDs used below.
            bool isDataRight = this.CheckDataGrant(currentOperId, out dataRightType, out valueIDs);
            if (isUpr)
            {
                if (isDataRight)
                {
                    // valueIDs is inserted into an IN list, so it must already be SQL-formatted.
                    if (dataRightType == DataRightType.Brand)
                    {
                        // When setting "brand_one_level_6bit" is "1", brands are matched on the
                        // full code. Otherwise a brand matches when its first two or first one
                        // characters are in the list.
                        string switch_value = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (switch_value == "1")
                        {
                            sbWhere.AppendFormat(" AND (i.item_brand IN({0})) ", valueIDs);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", valueIDs);
                        }
                    }
                    else if (dataRightType == DataRightType.Cls)
                    {
                        // Classes are always matched on their first two or first one characters.
                        sbWhere.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", valueIDs);
                    }
                }
                else
                {
                    // When the setting is on but the operator has no data grant, "1=2" hides every
                    // row.
                    sbWhere.Append(" AND 1=2");
                }
            }
            #endregion 处理本土品牌权限

            // The GROUP BY goes last because everything appended before it must be WHERE text. The
            // grouping yields one row per card, and the outer query relies on that to count cards.
            sbWhere.Append(" group by t.type_name,x.card_id");
            string whereStr = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            string whereOutStr = sbWhereOut.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhereOut.ToString()) : "";
            // The result still contains @-placeholders. It must be run with the list from
            // GetParams for the same conditions.
            string resultSql = string.Format(sql, whereStr, whereOutStr);
            return resultSql;
        }

        /// <summary>
        /// 获取销售额sql脚本
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Placeholders {0} and {1} both receive the same sales WHERE. {0} filters the sale
            // rows; {1} filters the subquery that totals each card's money, so both use the same
            // dates and permissions. {3} keeps only cards whose total is inside the amount range.
            // {2} holds the join and VIP conditions for the comma-joined outer tables and the
            // final grouping. In sale_qnty, 'C' rows count their quantity but add 0 to sale_money.
            // 'B' rows subtract both.
            string sql = @"
                select t.type_name as card_type,item_brandname=(select top 1 item_brandname from t_bd_item_brand WHERE item_brand = c.item_brand),sum(a.sale_qnty) as sale_qnty,c.unit_no,sum(a.sale_money) as sale_money,i.sup_name as main_supcust
                from(
                	select  card_id,
                		t_rm_saleflow.item_no,
                		--sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_qnty else sale_qnty end) as sale_qnty,
                		sum(case sell_way WHEN 'B' THEN -sale_qnty else sale_qnty end) as sale_qnty,
                		sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as sale_money
                	from t_rm_saleflow left join t_bd_item_info c on c.item_no= t_rm_saleflow.item_no 
                	 {0} 
                	 and card_id in ( 
                    select card_id from (
                    select card_id,sum(case sell_way when 'C' then 0  WHEN 'B' THEN -sale_money else sale_money end) as smoney from t_rm_saleflow
                    left join t_bd_item_info c on c.item_no= t_rm_saleflow.item_no 
                     {1}
                    group by card_id
                    ) filtercard {3}
                )
                	group by card_id,t_rm_saleflow.item_no
                ) a,t_rm_vip_info b,t_bd_item_info c,dbo.t_rm_vip_type t,t_bd_supcust_info i
{2}
            ";
            // sbWhere applies to t_rm_saleflow joined with c; sbWhereCondition applies to the
            // outer tables a, b, c, t and i; sbWhereFilter applies to each card's total smoney.
            StringBuilder sbWhere = new StringBuilder();
            StringBuilder sbWhereCondition = new StringBuilder();
            StringBuilder sbWhereFilter = new StringBuilder();
            // With amtbegin 500, a card whose smoney in the period is 450 is left out of the
            // card_id IN list. None of its sales then reach the report.
            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                sbWhereFilter.Append(" and isnull(smoney,0) >= @amtbegin");
            }
            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                sbWhereFilter.Append(" and isnull(smoney,0) <= @amtend");
            }

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND oper_date <= @endDate ");
            }
            #region 处理门店权限
            if (currentOperId != "1001")
            {
                // Same permission rules as the profit query. Card-type limits go to
                // sbWhereCondition because the VIP table b exists only in the outer query. Branch
                // limits go to sbWhere, which the sale rows use.
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                string VipCardTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(VipCardTypes))
                    {
                        sbWhereCondition.Append(" and b.card_type in (" + VipCardTypes + ") ");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(grantBranch)) sbWhere.Append(" AND left(t_rm_saleflow.branch_no,4) IN(" + grantBranch + ")");
                        else sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(VipCardTypes))
                    {
                        sbWhereCondition.Append(" and b.card_type in (" + VipCardTypes + ") ");
                    }
                    else
                    {
                        if (currentBranchTradeType == "1")
                        {
                            sbWhere.Append(" AND t_rm_saleflow.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            sbWhere.Append(" AND t_rm_saleflow.branch_no IN(" + grantBranch + ")");
                        }
                    }

                }
            }
            #endregion
            #region 处理本土品牌权限
            DataRightType dataRightType = default(DataRightType);
            string valueIDs = null;
            bool isUpr = this.UsePriceDataAuthorization();//是否参数【售价是否使用数据权限】
            bool isDataRight = this.CheckDataGrant(currentOperId, out dataRightType, out valueIDs);
            // Here c is the item table joined inside both sale subqueries, so these item limits go
            // to sbWhere and filter both the sale rows and the card totals.
            if (isUpr)
            {
                if (isDataRight)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        string switch_value = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (switch_value == "1")
                        {
                            sbWhere.AppendFormat(" AND (c.item_brand IN({0})) ", valueIDs);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", valueIDs);
                        }
                    }
                    else if (dataRightType == DataRightType.Cls)
                    {
                        sbWhere.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", valueIDs);
                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }
            }
            #endregion 处理本土品牌权限
            // These join conditions are always added, because the outer FROM lists its tables with
            // commas and has no ON clauses.
            sbWhereCondition.Append(" AND a.card_id=b.card_id");
            sbWhereCondition.Append(" AND a.item_no=c.item_no");
            sbWhereCondition.Append(" and b.card_type=t.type_id");
            sbWhereCondition.Append(" and c.main_supcust=i.supcust_no");
            // The validity, sex and age tests use the VIP table b, so they filter only in the
            // outer query. They do not affect which cards pass the amount filter.
            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()) && conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                sbWhereCondition.Append(" AND (@jfbegin BETWEEN b.vip_start_date AND b.vip_end_date OR @jfend BETWEEN b.vip_start_date AND b.vip_end_date) ");
            }
            else if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                sbWhereCondition.Append(" AND @jfbegin BETWEEN b.vip_start_date AND b.vip_end_date ");
            }
            else if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                sbWhereCondition.Append(" AND @jfend BETWEEN b.vip_start_date AND b.vip_end_date ");
            }
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                sbWhereCondition.Append(" AND b.vip_sex = @vip_sex ");
            }
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                sbWhereCondition.Append(" AND (isnull(ROUND(year(getdate())-year(b.birthday),-1,-1),0)) >= @agebegin ");
            }
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                sbWhereCondition.Append(" AND (isnull(ROUND(year(getdate())-year(b.birthday),-1,-1),0)) <= @ageend ");
            }

            // The report has one row per card type, brand, unit and main supplier. The brand name
            // is looked up per row with a TOP 1 subquery.
            sbWhereCondition.Append(" group by t.type_name,c.item_brand,c.unit_no,i.sup_name");
            string whereStr = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            string whereConditionStr = sbWhereCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhereCondition.ToString()) : "";
            string whereFilter = sbWhereFilter.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhereFilter.ToString()) : "";
            // whereStr is passed twice so that {0} and {1} get the same text.
            string resultSql = string.Format(sql, whereStr, whereStr, whereConditionStr, whereFilter);
            return resultSql;
        }

        /// <summary>
        /// 获取销售额汇总列sql
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Columns of the totals row for the sales report. The names must match the sale_qnty
            // and sale_money columns produced by GetSqlString.
            return "SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// 获取毛利汇总列sql
        /// </summary>
        /// <returns></returns>
        protected string GetProfitSumSqlString()
        {
            // QueryProfitSum places these after "COUNT(1) AS total", so the names must match the
            // columns of GetProfitSqlString.
            return "sum(count) as count,SUM(total_amt) AS total_amt,SUM(prof_amt) AS prof_amt,sum(num) as num";
        }

        /// <summary>
        /// 获取查询sql条件
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each parameter is added under the same presence test the SQL builders use. Every
            // placeholder in the SQL then has a value, and no value is added without its
            // placeholder.
            List<SqlParameter> result = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the conversion gives no value, the earliest fallback date is used, so there
                // is no lower bound in effect.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDT = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    beginDT = beginDate.Value;
                result.Add(new SqlParameter("@beginDate", beginDT));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDT = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // When the end date is today or later and a time is given, the query runs up
                    // to that moment. Otherwise the end date is stretched to 23:59:59 of that day.
                    // QueryProfitSum passes null, so its end date always becomes the end of the
                    // day.
                    if (System.DateTime.Compare(endDate.Value, System.DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDT = time.Value;
                    }
                    else
                    {
                        endDT = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                result.Add(new SqlParameter("@endDate", endDT));
            }
            // The validity start is used as given, but the validity end below is stretched to
            // 23:59:59, so a range ending on some day covers that whole day.
            if (conditions.ContainsKey("jfbegin") && !string.IsNullOrEmpty(conditions["jfbegin"].ToObject<string>().Trim()))
            {
                DateTime? jfbegin = conditions["jfbegin"].ToObject<DateTime?>();
                DateTime jfbeginDT = new DateTime(1900, 1, 1, 0, 0, 0);
                if (jfbegin.HasValue)
                    jfbeginDT = jfbegin.Value;
                result.Add(new SqlParameter("@jfbegin", jfbeginDT));
            }
            if (conditions.ContainsKey("jfend") && !string.IsNullOrEmpty(conditions["jfend"].ToObject<string>().Trim()))
            {
                DateTime? jfend = conditions["jfend"].ToObject<DateTime?>();
                DateTime jfendDT = new DateTime(9999, 1, 1, 0, 0, 0);
                if (jfend.HasValue)
                    jfendDT = jfend.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                result.Add(new SqlParameter("@jfend", jfendDT));
            }
            // The value is passed untrimmed, even though the presence test trims it.
            if (conditions.ContainsKey("sex") && !string.IsNullOrEmpty(conditions["sex"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@vip_sex", conditions["sex"].ToObject<string>()));
            }
            // Age and amount values are converted to decimal. A string that is not a number makes
            // ToObject throw here, before any SQL runs.
            if (conditions.ContainsKey("agebegin") && !string.IsNullOrEmpty(conditions["agebegin"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@agebegin", conditions["agebegin"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("ageend") && !string.IsNullOrEmpty(conditions["ageend"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@ageend", conditions["ageend"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("amtbegin") && !string.IsNullOrEmpty(conditions["amtbegin"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@amtbegin", conditions["amtbegin"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("amtend") && !string.IsNullOrEmpty(conditions["amtend"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@amtend", conditions["amtend"].ToObject<decimal>()));
            }
            return result;
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Default order of the sales report: highest sale money first.
            return "sale_money desc";
        }

        /// <summary>
        /// 获取默认毛利额排序
        /// </summary>
        /// <returns></returns>
        protected string GetProfitDefaultSort()
        {
            // Default order of the profit report. It carries its own "desc" because QueryProfit
            // adds no direction when no sort is given.
            return "total_amt desc";
        }

        /// <summary>
        /// 获取汇总信息
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        public ReportSumDTO<RptVipPolicySupportVipTypeProfitDTO> CreateProfitReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The DTO is returned even when the query gives no rows; then only its time is set.
            ReportSumDTO<RptVipPolicySupportVipTypeProfitDTO> sum = new ReportSumDTO<RptVipPolicySupportVipTypeProfitDTO>();
            DataTable dt = QueryProfitSum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];

                // total is COUNT(1) over the grouped query, which is the number of card-type rows
                // after the grid filter, not the number of cards.
                sum.total = dr["total"].TryInt();

                // Copies the values of the single result row, with the SUM columns from
                // GetProfitSumSqlString, into sum.row. level is set to 0 afterwards.
                SyncPropertyValue(sum.row, dr);
                
                sum.row.level = 0;
            }
            // The time is set after the query, so it marks when the totals were read.
            sum.time = System.DateTime.Now;
            return sum;
        }

        /// <summary>
        /// 获取销售数据总条数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        private DataTable QueryProfitSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Same inner query and parameters as QueryProfit, so the totals cover exactly the rows
            // the grid can page through.
            string saleSql = GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumSql = GetProfitSumSqlString();
            string filter = string.Empty;

            // The grid filter text goes through GridFilter.Checked. It is then added as an AND on
            // the wrapped rows, so it can only use the output columns of the inner query.
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            List<SqlParameter> parameters = GetParams(conditions, null);

            if (string.IsNullOrEmpty(saleSql))
            {
                throw new ArgumentNullException("sql查询语句", Common.Message.ArgNull);
            }
            // The inner query becomes the CTE det. The count and sums are taken over det after the
            // grid filter. ARITHABORT is switched on for this batch and off again at its end.
            string sql = string.Format(
    @"set ARITHABORT ON;  WITH det AS({0}) SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2} ;set ARITHABORT OFF  ",
                saleSql,
                !string.IsNullOrEmpty(sumSql) ? "," + sumSql : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : ""
                );

            // This method opens its own connection from the repository's connection string rather
            // than using the repository's context. It disposes the connection in the finally
            // block.
            SqlConnection conn = new SqlConnection(Repository.Database.Connection.ConnectionString);
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            // Read-uncommitted lets the report read without waiting on locks held by concurrent
            // writes. It may include changes that are not yet committed.
            SqlTransaction tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                SqlCommand comm = new SqlCommand(sql, conn, tran);
                // The timeout is 360 seconds, because the query scans sale rows for every card.
                comm.CommandTimeout = 360;
                //添加参数
                comm.Parameters.AddRange(parameters.ToArray());

                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter(comm);
                da.Fill(dt);

                // Nothing is written here; the commit only ends the transaction after the adapter
                // has filled the table.
                tran.Commit();

                return dt;
            }
            catch (Exception ex)
            {
                // On failure the transaction is rolled back and the exception is thrown again. The
                // finally block still disposes the transaction and the connection.
                tran.Rollback();
                throw ex;
            }
            finally
            {
                tran?.Dispose();
                conn.Dispose();
            }
        }

        /// <summary>
        /// 查询报表数据
        /// </summary>
        /// <param name="beginPosition"></param>
        /// <param name="endPosition"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public List<RptVipPolicySupportVipTypeProfitDTO> QueryProfit(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // The time is passed through, so an end date of today or later stops at that moment,
            // as GetParams applies it.
            string saleSql = GetProfitSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> parameters = GetParams(conditions, time);
            string defaultSort = GetProfitDefaultSort();
            string filter = string.Empty;

            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(saleSql))
            {
                throw new ArgumentNullException("sql查询语句", Common.Message.ArgNull);
            }
            string orderStr = defaultSort;
            // A caller's sort is used only when it has just letters, digits and underscores,
            // because it is placed into ORDER BY as text. Otherwise "total_amt desc" is used. ASC
            // or DESC is added only when a sort string was given.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) orderStr = sort;
            // The grid filter is applied before ROW_NUMBER, so rn counts only the rows that pass
            // it. The bounds are inclusive: begin 21 and end 40 return the second page of 20. A
            // missing bound leaves that side open.
            string sql = string.Format(
                @"set ARITHABORT ON;  WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; set ARITHABORT OFF ",
                saleSql,
                orderStr,
                !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : ""
                );

            // The read runs in a read-uncommitted transaction on the repository's own database.
            // The handle is committed on success and rolled back on failure.
            var handle = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                // SqlQuery maps result columns to DTO properties by name. The extra rn column from
                // the paging wrapper is returned with each row.
                var query = Repository.Database.SqlQuery<RptVipPolicySupportVipTypeProfitDTO>(sql, parameters.ToArray());
                List<RptVipPolicySupportVipTypeProfitDTO> rets = query.ToList();

                handle.Commit();

                return rets;
            }
            catch (Exception e)
            {
                handle.Rollback();
                throw e;
            }
            finally
            {
                handle?.Dispose();
            }
        }
    }
}
