/*
 * Builds the SQL, parameters, totals expression and default sort for a per-member sales summary
 * that joins sale flow rows to item, member and branch rows. GetSqlString puts a WHERE clause into
 * the {0} slot of a grouped query. That clause is built from the optional filter conditions, the
 * caller's branch and area scope, and item brand or class rights. GetParams builds the matching @
 * parameters from the same condition keys, so a filter added in one method needs its parameter
 * added in the other. GetSumSqlString names the summed columns, GetDefaultSort orders by card_id,
 * and the DTO at the end holds one result row.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipCanSumAppService : BaseReportAppService<RptVipCanSumDTO>
    {
        /// <summary>
        /// Created in the constructor; only its IsVipManageByAreaActive result is used, as a card
        /// type list for an IN filter.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptVipCanSumAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// The tables are listed with commas rather than joined, so every join predicate has to be
        /// in the WHERE text built here, which fills the {0} placeholder.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // sale_money nets rows by sell_way: with a sale_money of 50, a 'B' row adds -50, a 'C'
            // row adds 0 and any other way adds 50. discount_amt is signed quantity times the
            // price cut, so 2 units marked down from 10 to 8 add 4, or -4 when sell_way is 'B'.
            // Grouping by member gives one line per card.
            string sql = @"
   SELECT a.card_type ,
        type_name = dbo.fn_get_card_type_name(a.card_type) ,
        SUM(( CASE b.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -b.sale_money ELSE b.sale_money END )) AS sale_money ,
        SUM(( CASE b.sell_way WHEN 'B' THEN -b.sale_qnty ELSE b.sale_qnty END ) * ( b.source_price - b.sale_price )) AS discount_amt ,
        a.card_id ,
        a.card_no ,
        a.vip_name ,
        a.birthday ,
        a.vip_add ,
        a.vip_tel ,
        a.mobile ,
        dbo.fn_get_oper_name(a.oper_id) AS oper_name
 FROM   t_rm_saleflow AS b ,
        t_bd_item_info AS c ,
        t_rm_vip_info AS a,
		t_bd_branch_info as bd 
{0}
GROUP BY a.card_type ,
        a.card_id ,
        a.card_no ,
        a.vip_name ,
        a.birthday ,
        a.vip_add ,
        a.vip_tel ,
        a.mobile ,
        a.oper_id";


            StringBuilder sbWhere = new StringBuilder();
            // These three equalities join sales to items, members and the member's branch; without
            // them the comma-listed tables would form a cross product.
            sbWhere.Append(" AND b.item_no = c.item_no");
            sbWhere.Append(" AND b.card_id = a.card_id");
            sbWhere.Append(" AND bd.branch_no = a.branch_no");
            // Each optional filter is added only when its key exists and its trimmed text is
            // non-empty; GetParams uses the same test, so each @ name used here gets a parameter.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.oper_date <= @endDate ");
            }
            // These LIKE filters match prefixes because GetParams appends % to each value.
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.card_id LIKE @card_id");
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
                sbWhere.Append(" AND b.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.oper_id LIKE @oper_id");
            }


            // The scope filters below apply only when the operator id is not "1001"; for that id
            // only the filters above and the rights check limit the rows.
            if (currentOperId != "1001")
            {
                // GetGrantBranch's text is spliced directly into IN lists and equality comparisons
                // below, and an empty value leads to " AND 1=2", which returns no rows.
                string strWhere = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag true, only members whose sale_id equals @sale_id are kept and the
                // area and branch scope in the else branch is skipped; the shared-member check
                // further down still runs.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbWhere.Append(" and( a.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result is used as a card type list and replaces the branch-based
                    // scope.
                    string strWhereType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Branch "0000" with area login filters members by the first four characters
                    // of their branch_no; "0000" without area login gets no member scope here.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(strWhereType))
                        {
                            sbWhere.Append(" and a.card_type in (" + strWhereType + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(strWhere))
                                sbWhere.Append(" AND left(a.branch_no,4) IN(" + strWhere + ")");
                            else
                                sbWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(strWhereType))
                        {
                            sbWhere.Append(" and a.card_type in (" + strWhereType + ") ");
                        }
                        else
                        {
                            // With trade type "1", members of branches whose branch_header equals
                            // strWhere, or of the trade type "1" branch equal to it, are allowed;
                            // IsVipOnly "0" also admits branches with isviponly '0'. The IsVipOnly
                            // key must be present, as the indexer throws otherwise.
                            if (currentBranchTradeType == "1")
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sbWhere.Append(" AND ( bd.isviponly='0' or a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + strWhere + " or (trade_type = '1' and branch_no =" + strWhere + ") ) )");
                                }
                                else
                                {
                                    sbWhere.Append(" AND a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + strWhere + " or (trade_type = '1' and branch_no =" + strWhere + ") )");
                                }
                            }
                            else
                            {
                                // For other trade types, IsVipOnly "0" keeps members of branches
                                // with isviponly '0'; any other value keeps only isviponly '1'
                                // members from the granted branches.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sbWhere.Append(" AND bd.isviponly='0'");
                                }
                                else//门店登录，应该看门店会员
                                {
                                    sbWhere.Append(" AND bd.isviponly='1'");
                                    sbWhere.Append(" AND a.branch_no IN(" + strWhere + ")");
                                }
                            }
                        }
                    }
                }

                // This second scope filters on the sale's branch (b.branch_no) rather than the
                // member's, for any branch other than "0000" or for "0000" with area login.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // It is added when vip_otherbranch_qty is "0" or IsVipOnly is "1"; otherwise
                    // sales at other branches are not filtered here.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")//设置中店と店之间的会员信息是否共享 
                    {
                        if (!string.IsNullOrEmpty(strWhere))
                        {
                            // For a branch header, sales at any branch under it count, compared on
                            // the first four characters of the sale's branch_no.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                sbWhere.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strWhere + " or (trade_type = '1' and branch_no =" + strWhere + ") )");
                            }
                            else
                            {
                                sbWhere.Append(" AND left(b.branch_no,4) IN(" + strWhere + ")");
                            }
                        }
                        else
                        {
                            sbWhere.Append(" AND 1=2");
                        }
                    }
                }
            }
            // 权限设置 start
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            // ClassRight is only a starting value; CheckDataGrant overwrites both right and
            // oper_str through its out parameters.
            DataRightType right = DataRightType.ClassRight;
            string oper_str = string.Empty;
            // 如果数据统计分析不需要数据权限，则不处理权限
            if (usePriceDataAuthorization)
            {
                //判断是否设置权限
                bool flag = CheckDataGrant(currentOperId, out right, out oper_str);
                // oper_str is placed as is into every IN list below, so it must already be a valid
                // SQL value list.
                if (flag)
                {
                    //判断权限，取相应品牌或类小权限
                    if (right == DataRightType.BrandRight)
                    {
                        //获取参数
                        string v = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // With brand_one_level_6bit "1" the whole item_brand must be in the list;
                        // otherwise a match on its first two or first one characters is enough.
                        if (v == "1")
                        {
                            sbWhere.AppendFormat(" AND (c.item_brand IN({0})) ", oper_str);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", oper_str);
                        }
                    }
                    else if (right == DataRightType.ClassRight)
                    {
                        // Class rights match on the first two or first one characters of
                        // item_clsno.
                        sbWhere.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", oper_str);
                    }
                }
                else
                {
                    // Rights are in use but CheckDataGrant returned false, so no rows pass.
                    sbWhere.Append(" AND 1=2");
                }
            }
            // 权限设置 end
            string strWhereTemp = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            // sbWhere always holds the join predicates, so the " WHERE 1=1" prefix is always used;
            // "1=1" lets every fragment begin with AND.
            string strSql = string.Format(sql, strWhereTemp);
            return strSql;
        }

        protected override string GetSumSqlString()
        {
            // The aliases match the sale_money and discount_amt columns produced by GetSqlString.
            return "SUM(sale_money) AS sale_money,SUM(discount_amt) AS discount_amt";
        }

        /// <summary>
        /// Builds parameters for the same keys and emptiness tests as GetSqlString; time, when
        /// supplied, replaces an end date of today or later.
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
                        // rather than at the end of the day.
                        eDate = time.Value;
                    }
                    else
                    {
                        // Earlier end dates are moved to 23:59:59 on that day so that day's sales
                        // are included.
                        eDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                ps.Add(new SqlParameter("@endDate", eDate));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus %: "12" becomes "12%", which matches any branch_no
                // starting with 12.
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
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
                // @sale_id is added whenever sale_flag is true because the SQL then refers to it;
                // a missing sale_id key gives an empty string.
                ps.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }
            return ps;
        }

        protected override string GetDefaultSort()
        {
            return "card_id";
        }
    }

    /// <summary>
    /// One summary row; property names match the query's column aliases.
    /// </summary>
    public class RptVipCanSumDTO : BaseReportDTO
    {
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public Nullable<decimal> sale_money { get; set; }
        public Nullable<decimal> discount_amt { get; set; }
        public string type_name { get; set; }
        public string card_id { get; set; }

        /// <summary>
        /// birthday goes through EvmetorDateTimeConverter instead of the default date format.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<DateTime> birthday { get; set; }
        public string vip_add { get; set; }
        public string vip_tel { get; set; }
        public string mobile { get; set; }
        public string oper_name { get; set; }
    }
}
