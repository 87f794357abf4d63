/*
 * Builds the SQL for a report that totals, per member card, the sale-flow rows flagged 'VPS',
 * alongside the card holder's details, salesperson, card branch and card date. GetSqlString fills
 * the query's placeholders with a WHERE clause made of optional filters, operator and branch
 * scoping, and data-authorization rules. GetParams supplies the SqlParameter values for the
 * @-names those filters use, so a filter added to one method needs its matching entry in the
 * other. GetSumSqlString and GetDefaultSort give the totals expression and the default ordering
 * over the outer query's columns.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Report service whose rows are RptVipPlusSaleVipSumDTO, one per member card that has matching
    /// sale lines.
    /// </summary>
    public class RptVipPlusSaleVipSumAppService : BaseReportAppService<RptVipPlusSaleVipSumDTO>
    {
        /// <summary>
        /// Settings service queried for the card-type list used when members are managed by area;
        /// it is created once in the constructor.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptVipPlusSaleVipSumAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Returns the full report SQL text; filter values are not inlined here but referenced as
        /// @-parameters that GetParams must supply under the same conditions.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} receives the WHERE clause inside the grouped subquery, so every filter limits
            // which sale lines are summed before grouping; {1} goes after the derived table aa.
            // Because string.Format fills these, any literal brace added to the SQL must be
            // doubled. sale_money counts sell_way 'C' as 0, negates 'B' and adds the rest: lines
            // of 100 (other), 30 ('B') and 50 ('C') give 70. sale_count counts distinct flow_no,
            // so several item lines of one flow count once, and day_notconsume is the days since
            // the latest matching line.
            string sql = @"
SELECT card_type ,
        type_name ,
        sale_money ,
        sale_count ,
        day_notconsume ,
        card_id ,
        card_no ,
        vip_name ,
        birthday ,
        vip_add ,
        vip_tel ,
        mobile ,
        oper_name,
        sale_name,
        branch_name,
        oper_date
 FROM   ( SELECT    c.card_type ,
                    type_name = dbo.fn_get_card_type_name(c.card_type) ,
                    SUM(( CASE a.sell_way  WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END )) AS sale_money ,
                    count(distinct a.flow_no) AS sale_count ,
                    datediff(day,max(a.oper_date),getdate()) AS day_notconsume ,
                    c.card_id ,
                    c.card_no ,
                    c.vip_name ,
                    c.birthday ,
                    c.vip_add ,
                    c.vip_tel ,
                    c.mobile ,
                    dbo.fn_get_oper_name(c.oper_id) AS oper_name,
                    d.sale_name,
                    dbo.fn_get_branch_name(c.branch_no) AS branch_name,
                    c.oper_date
          FROM      t_rm_saleflow a
                    join t_rm_vip_info c  on c.card_id = a.card_id
                    join t_bd_item_info b on b.item_no = a.item_no
					join t_bd_branch_info bd on bd.branch_no = c.branch_no 
                    left join t_rm_saleman d on d.sale_id = c.sale_id
                    {0}
          GROUP BY  c.card_type ,
                    c.card_id ,
                    c.card_no ,
                    c.vip_name ,
                    c.birthday ,
                    c.vip_add ,
                    c.vip_tel ,
                    c.mobile ,
                    c.oper_id,
                    d.sale_name,
                    c.branch_no,
                    c.oper_date
        ) aa
{1}";
            StringBuilder sbWhere = new StringBuilder();
            StringBuilder vipInfowhe = new StringBuilder();
            // Every query is limited to 'VPS' sale lines; this also leaves sbWhere non-empty, so
            // the WHERE clause is always emitted.
            sbWhere.Append(" AND a.spec_flag='VPS' ");
            #region 过滤
            // Each optional filter is added only when its key exists and its trimmed string is
            // non-empty, the same test GetParams uses before adding the parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The LIKE filters receive values ending in '%' from GetParams, so they match by
                // prefix.
                sbWhere.Append(" AND c.card_id LIKE @card_id");
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.branch_no LIKE @vipbranch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.item_brand LIKE @item_brand");
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_id LIKE @oper_id");
            }

            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.mobile LIKE @mobile");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Filters by branch class through a subquery on t_bd_branch_info matched to the
                // sale line's branch.
                sbWhere.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND (a.sale_man LIKE @sale_man)");
            }
            #endregion 过滤
            // Operator and branch scoping below is skipped entirely when currentOperId is "1001";
            // all other operators get at least one of these restrictions.
            if (currentOperId != "1001")
            {
                // Comma-separated list of branches the operator is granted; it is spliced directly
                // into IN(...) lists and comparisons below.
                string grantBranchvip = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag set, only cards whose sale_id equals @sale_id are shown, and none
                // of the branch scoping in the else branch applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbWhere.Append(" and( c.sale_id = @sale_id ) ");
                }
                else
                {
                    //是否启用区域会员 如果启用区域会员管理（Y） 如果无区域会员则为空
                    string condition = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // When currentBranchNo is "0000" with an area login, an area card-type list
                    // wins; otherwise cards are limited by the first four characters of their
                    // branch, and an empty grant list yields 1=2, returning no rows.
                    if (currentBranchNo == "0000" && isAreaLogin == true)
                    {
                        if (!string.IsNullOrEmpty(condition))
                        {
                            sbWhere.Append(" and c.card_type in (" + condition + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(grantBranchvip))
                                sbWhere.Append(" AND left(c.branch_no,4) IN(" + grantBranchvip + ")");
                            else
                                sbWhere.Append(" AND 1=2");
                        }
                    }
                    else
                    {
                        // For any other branch, a non-empty area card-type list again takes
                        // precedence over the branch rules.
                        if (currentBranchNo != "0000")//分公司
                        {
                            if (!string.IsNullOrEmpty(condition))
                            {
                                sbWhere.Append(" and c.card_type in (" + condition + ") ");
                            }
                            else
                            {
                                //总公司登陆且总公司不为独立销售公司,改为连锁总部查看连锁总部下的直属销售类型会员
                                if (currentBranchTradeType == "1")
                                {
                                    // The IsVipOnly key is read with the indexer without a
                                    // ContainsKey check, so it must be present whenever this path
                                    // (and the one below) runs. "0" also admits cards from
                                    // branches with isviponly '0'.
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    {
                                        // Admits cards whose branch has the granted branch as
                                        // header, or is that branch itself with trade_type '1'.
                                        sbWhere.Append(" AND ( bd.isviponly='0' or c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchvip + " or (trade_type = '1' and branch_no =" + grantBranchvip + ") ) )");
                                    }
                                    else
                                    {
                                        sbWhere.Append(" AND c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchvip + " or (trade_type = '1' and branch_no =" + grantBranchvip + ") )");
                                    }
                                }
                                else
                                {
                                    // For branches with another trade type, IsVipOnly selects
                                    // branches by their isviponly flag, and "1" also limits cards
                                    // to the granted branches.
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    {
                                        sbWhere.Append(" AND bd.isviponly='0'");
                                    }
                                    else
                                    {
                                        sbWhere.Append(" AND bd.isviponly='1'");
                                        //如果是跨职能则只有上级判断同时；上级登入也判断上级以下机构
                                        sbWhere.Append(" AND c.branch_no IN(" + grantBranchvip + ")");
                                    }
                                }
                            }
                        }
                    }
                    // A second restriction, on the sale line's branch rather than the card's,
                    // applies whenever currentBranchNo is not "0000", and for "0000" only with an
                    // area login.
                    if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                    {
                        // Applies when the system value vip_otherbranch_qty is "0" (its default
                        // here) or IsVipOnly is "1"; otherwise sales at other branches stay
                        // visible.
                        if (_sysSetSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                        {
                            if (!string.IsNullOrEmpty(grantBranchvip))
                            {
                                // A header branch also sees sales from the branches it heads; any
                                // other branch sees only its granted list.
                                if (IsBranchHeader(currentBranchNo))
                                {
                                    //同时查看下级机构的 上级机构也能够查看到
                                    sbWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchvip + " or (trade_type = '1' and branch_no =" + grantBranchvip + ") )");
                                }
                                else
                                {
                                    //否则，一律按本门店
                                    sbWhere.Append(" AND left(a.branch_no,4) IN(" + grantBranchvip + ")");
                                }
                            }
                            else
                            {
                                // No granted branches means no rows.
                                sbWhere.Append(" AND 1=2");
                            }
                        }
                    }
                }
            }
            //数据权限
            bool isUsePriceAuth = UsePriceDataAuthorization();
            // Filled by CheckDataGrant: the kind of data right and the list of allowed codes used
            // in the IN(...) clauses below.
            DataRightType rightType;
            string useRight;
            bool isGrant = CheckDataGrant(currentOperId, out rightType, out useRight);
            // Data authorization is only enforced when the price data authorization setting is on;
            // without a grant the query returns nothing.
            if (isUsePriceAuth)//使用数据授权管理
            {
                if (isGrant)//有授权
                {
                    // Right types other than brand or category add no extra filter.
                    if (rightType == DataRightType.byBrand)//按品牌授权
                    {
                        //参数：品牌6位编码
                        string useOneLevelBrand = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        //判断有没有使用品牌表的一级编码
                        if (useOneLevelBrand == "1")//使用品牌表的一级编码判断
                        {
                            // With the one-level brand setting "1", the brand code must appear in
                            // the allowed list exactly.
                            sbWhere.AppendFormat(" AND (b.item_brand IN({0})) ", useRight);
                        }
                        else //2位，4位的一级编码判断
                        {
                            // Otherwise the first two or the first one character of the brand must
                            // be in the list, so allowed codes of either length match.
                            sbWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", useRight);
                        }
                    }
                    else if (rightType == DataRightType.byCategory)
                    {
                        // Category rights match the first two or first one character of the item
                        // class against the allowed codes.
                        sbWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", useRight);
                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }
            }
            // The inner clause starts with 1=1 so each appended fragment can begin with AND.
            string sbWheresql = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            // The clause for the outer query is built the same way and becomes an empty string
            // when nothing was appended for it.
            string vipInfowhesql = vipInfowhe.Length > 0 ? string.Format(" WHERE 1=1 {0}", vipInfowhe.ToString()) : "";
            string result = string.Format(sql, sbWheresql, vipInfowhesql);
            return result;
        }

        /// <summary>
        /// Totals row expression over the outer query's sale_money and sale_count columns.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_money) AS sale_money, SUM(sale_count) AS sale_count";
        }

        /// <summary>
        /// Builds parameters for exactly the filters GetSqlString emitted, using the same key
        /// checks; time is the cut-off used for an end date that is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();
            DateTime? tempDate;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value cannot be read as a date, a far-past default keeps the lower bound
                // open.
                tempDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tempDate.HasValue)
                    beginDate = tempDate.Value;
                result.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                tempDate = conditions["endDate"].ToObject<DateTime?>();
                // A far-future default keeps the upper bound open when the value does not convert
                // to a date.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tempDate.HasValue)
                {
                    // An end date of today or later, with time supplied, uses time as the cut-off;
                    // otherwise the date is extended to 23:59:59 of that day so the whole day is
                    // included, since oper_date is compared with <=.
                    if (System.DateTime.Compare(tempDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = tempDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                result.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing '%' turns each LIKE filter into a prefix match, so "01" matches "01",
                // "012" and "0199".
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            // @sale_id is added whenever sale_flag is true; it becomes an empty string when
            // sale_id is missing or null.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                string saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                result.Add(new SqlParameter("@sale_id", saleId));
            }

            return result;
        }

        /// <summary>
        /// Rows are ordered by largest net sale amount first unless the caller supplies another
        /// order.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sale_money desc";
        }
    }
}
