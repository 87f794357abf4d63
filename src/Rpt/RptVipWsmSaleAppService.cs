/*
 * Builds the SQL text and the parameter list for a report of VIP members' purchase totals, which
 * adds up two sales sources for each card. GetSqlString fills three placeholders in one fixed
 * query: {0} filters the t_wm_sheet_master rows paid with 'CZP', {1} filters the t_rm_saleflow
 * rows, and {2} filters the joined member rows. GetParams supplies values for the @-named
 * placeholders that those fragments may contain, so both methods must test each condition key in
 * the same way; a placeholder appended without its parameter fails when the query runs. Operator,
 * branch and item-authorization restrictions are written straight into the SQL text rather than
 * passed as parameters.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptVipWsmSaleAppService : BaseReportAppService<RptVipWsmSaleDTO>
    {

        /// <summary>
        /// Creates the VipSettingService that GetSqlString queries for the card-type list used to
        /// restrict members by area.
        /// </summary>
        public RptVipWsmSaleAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Returns the report query with every filter spliced in. Each filter lands in the fragment
        /// whose table aliases it uses. Filters from the request come first, then operator and
        /// branch scope (skipped for operator "1001"), then item authorization.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {   
            // Each member row joins two per-card aggregates. 'sheet' sums detail sub_amt and
            // counts distinct sheet_no. 'sale' counts sell_way 'C' as 0 and negates 'B', and
            // counts distinct flow_no. Totals add both sides with NULL taken as 0. The CASE picks
            // the smaller day count, which is the most recent purchase from either side: sheet 10
            // and sale 3 gives 3, sheet 10 with no sale gives 10, and neither gives 0. The final
            // WHERE drops members with no positive count on either side.
            string sqlString = @"SELECT 
v.card_id ,v.card_no ,v.vip_name ,v.birthday ,v.vip_add ,
v.vip_tel ,v.mobile,v.card_type ,type_name = dbo.fn_get_card_type_name(v.card_type),
dbo.fn_get_oper_name(v.oper_id) AS oper_name,d.sale_name,
dbo.fn_get_branch_name(v.branch_no) AS branch_name,
(ISNULL(sheet.sale_money,0)+ISNULL(sale.sale_money,0)) AS sale_money,
(ISNULL(sheet.sale_count,0)+ISNULL(sale.sale_count,0)) AS sale_count,
CASE WHEN sheet.day_notconsume IS NULL AND sale.day_notconsume IS NULL THEN 0
WHEN sheet.day_notconsume IS NULL THEN sale.day_notconsume
WHEN sale.day_notconsume IS NOT NULL AND sheet.day_notconsume> sale.day_notconsume THEN sale.day_notconsume
ELSE sheet.day_notconsume END AS day_notconsume

FROM t_rm_vip_info v
LEFT JOIN 
(
	SELECT a.car_id,SUM(d.sub_amt) AS sale_money ,count(distinct a.sheet_no) AS sale_count ,
	datediff(day,max(a.oper_date),getdate()) AS day_notconsume
	FROM t_wm_sheet_master a 
	left join t_wm_sheet_detail d on a.sheet_no=d.sheet_no
    left join t_bd_item_info b on b.item_no = d.item_no
	WHERE 1=1  AND a.pay_way='CZP' AND a.car_id IS NOT NULL AND a.car_id <> ''
	{0}
	GROUP BY  a.car_id
) sheet ON v.card_id=sheet.car_id
LEFT JOIN 
(
	SELECT a.card_id,
	SUM(( CASE a.sell_way  WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END )) AS sale_money ,
	count(distinct a.flow_no) AS sale_count ,datediff(day,max(a.oper_date),getdate()) AS day_notconsume
	FROM t_rm_saleflow a
    left join t_bd_item_info b on b.item_no = a.item_no
	WHERE 1=1 AND a.card_id IS NOT NULL AND a.card_id <> ''  
	{1}
	GROUP BY  a.card_id
) sale ON v.card_id=sale.card_id
LEFT JOIN t_bd_branch_info bd on bd.branch_no = v.branch_no 
LEFT join t_rm_saleman d on d.sale_id = v.sale_id
WHERE (sale.sale_count>0 OR sheet.sale_count>0) {2}";
            // condiWmSaleSql fills {0}, where a is the sheet master, d its detail and b the item.
            // condiSaleSql fills {1}, where a is the sale flow and b the item. condiSql fills {2}
            // with aliases v, bd, d, sheet and sale available.
            StringBuilder condiWmSaleSql = new StringBuilder();//销售条件
            StringBuilder condiSaleSql = new StringBuilder();
            StringBuilder condiSql = new StringBuilder(); // 条件
            // A filter is added only when its key exists and its trimmed value is non-empty.
            // GetParams repeats this exact test to decide whether to create the matching
            // parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The date range is applied inside both subqueries, so the sums, the counts and
                // day_notconsume all come only from purchases in the range.
                condiWmSaleSql.Append(" AND a.oper_date >= @beginDate ");
                condiSaleSql.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condiWmSaleSql.Append(" AND a.oper_date <= @endDate ");
                condiSaleSql.Append(" AND a.oper_date <= @endDate ");
            }
            // GetParams appends "%" to these values, so every LIKE here is a prefix match: card_no
            // "88" matches "8801".
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                condiSql.Append(" AND v.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                condiSql.Append(" AND v.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                condiSql.Append(" AND v.card_type LIKE @card_type");
            }
            // branch_no limits where the purchase happened. vipbranch_no, further down, limits the
            // member's own branch in the outer query.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                condiWmSaleSql.Append(" AND a.branch_no LIKE @branch_no");
                condiSaleSql.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                condiSql.Append(" AND v.branch_no LIKE @vipbranch_no");
            }
            // Sheet items come from the detail table d, while sale-flow rows carry item_no
            // directly on a.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                condiWmSaleSql.Append(" AND d.item_no LIKE @item_no");
                condiSaleSql.Append(" AND a.item_no LIKE @item_no");
            }
            // Class and brand filters use the item table b, which is joined into both subqueries.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                condiWmSaleSql.Append(" AND b.item_clsno LIKE @item_clsno");
                condiSaleSql.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                condiWmSaleSql.Append(" AND b.item_brand LIKE @item_brand");
                condiSaleSql.Append(" AND b.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                condiWmSaleSql.Append(" AND a.oper_id LIKE @oper_id");
                condiSaleSql.Append(" AND a.oper_id LIKE @oper_id");
            }
            // Only sale-flow rows record a salesman, so "1=2" empties the sheet aggregate. A
            // member then shows only when matching sale-flow purchases exist.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                condiWmSaleSql.Append(" AND 1=2");
                condiSaleSql.Append(" AND (a.sale_man LIKE @sale_man)");
            }
            // A value of exactly "0" means no bound, and GetParams uses the same test. "0.00" is
            // not equal to "0", so it would be applied as a bound of zero. The bounds compare the
            // combined totals of both sources.
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                condiSql.Append(" AND (ISNULL(sheet.sale_money,0)+ISNULL(sale.sale_money,0)) >=@min_money");
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                condiSql.Append(" AND (ISNULL(sheet.sale_money,0)+ISNULL(sale.sale_money,0)) <=@max_money");
            }
            if (conditions.ContainsKey("min_count") && !string.IsNullOrEmpty(conditions["min_count"].ToObject<string>().Trim()) && conditions["min_count"].ToObject<string>().Trim() != "0")
            {
                condiSql.Append(" AND (ISNULL(sheet.sale_count,0)+ISNULL(sale.sale_count,0)) >=@min_count");
            }
            if (conditions.ContainsKey("max_count") && !string.IsNullOrEmpty(conditions["max_count"].ToObject<string>().Trim()) && conditions["max_count"].ToObject<string>().Trim() != "0")
            {
                condiSql.Append(" AND (ISNULL(sheet.sale_count,0)+ISNULL(sale.sale_count,0)) <=@max_count");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                condiSql.Append(" AND v.mobile LIKE @mobile");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // The correlated subquery keeps purchases whose branch's class starts with the
                // given prefix.
                condiWmSaleSql.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
                condiSaleSql.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
            }

            // Scope restrictions apply to every operator id other than "1001". GetGrantBranch's
            // result is later spliced into IN lists and after "=", so it must already be valid SQL
            // text.
            if (currentOperId != "1001")
            {
                //是否分公司或门店登录
                string grantBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // When sale_flag is set, only members assigned to the given sale_id are kept, and
                // the card-type and branch rules below are skipped. Single quotes are doubled
                // because the value is embedded as a literal. A missing sale_id gives v.sale_id =
                // ''.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    condiSql.AppendFormat(" and( v.sale_id = '{0}' ) ", (conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : "").Replace("'", "''"));
                }
                else
                {
                    // A non-empty vipCardType is placed verbatim inside "in (...)", so it must
                    // already be a valid SQL value list.
                    var vipCardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For an area login, the card-type list takes precedence. Otherwise the first
                    // four characters of the member's branch must appear in the granted list, and
                    // with no grant nothing matches. Branch "0000" without area login matches
                    // neither branch here, so no member restriction is added.
                    if (currentBranchNo == "0000" && isAreaLogin) //大区登录
                    {
                        if (!string.IsNullOrEmpty(vipCardType))
                        {
                            condiSql.Append(" and v.card_type in (" + vipCardType + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(grantBranchNo))
                                condiSql.Append(" AND left(v.branch_no,4) IN(" + grantBranchNo + ")");
                            else
                                condiSql.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {

                        // For a branch login, a configured card-type list again replaces the
                        // branch rules. Otherwise the rule depends on the branch's trade type.
                        if (!string.IsNullOrEmpty(vipCardType))
                        {
                            condiSql.Append(" and v.card_type in (" + vipCardType + ") ");
                        }
                        else
                        {
                            // For trade type "1", members are kept if they belong to a branch
                            // headed by the granted branch, or to the granted branch itself when
                            // its trade_type is '1'. IsVipOnly is read without a ContainsKey
                            // check, so the request must carry it on this path. "0" also admits
                            // members of any branch flagged isviponly '0'.
                            if (currentBranchTradeType == "1")
                            {
                                // 如果是UI勾上'包含本店会员'时
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    condiSql.Append(" AND ( bd.isviponly='0' or v.branch_no IN( select branch_no from t_bd_branch_info where branch_header = "
                                                    + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") ) )");
                                }
                                else
                                {
                                    condiSql.Append(" AND v.branch_no IN( select branch_no from t_bd_branch_info where branch_header = "
                                                    + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") )");
                                }
                            }
                            else
                            {
                                // For other trade types, "0" keeps members whose home branch has
                                // isviponly '0'. Any other value requires isviponly '1' and a
                                // member branch in the granted list.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    condiSql.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    condiSql.Append(" AND bd.isviponly='1'");
                                    condiSql.Append(" AND v.branch_no IN(" + grantBranchNo + ")");
                                }
                            }
                        }
                    }
                }

                //根据门店权限，查看不同交易门店的数据
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    //不允许异店异卡查看会员所在门店以外门店交易数据时，只可以查看自己门店的消费销售数据
                    //（负责门店包括下属的主分店）
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        // This block runs when the "vip_otherbranch_qty" setting (default "0") is
                        // "0" or IsVipOnly is "1". It limits purchases by the first four
                        // characters of their branch. A header branch admits the branches it heads
                        // plus itself; any other branch admits only the granted list.
                        if (!string.IsNullOrEmpty(grantBranchNo))
                        {
                            if (IsBranchHeader(currentBranchNo))
                            {
                                condiWmSaleSql.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                                + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") )");
                                condiSaleSql.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                                + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") )");
                            }
                            else
                            {
                                condiWmSaleSql.Append(" AND left(a.branch_no,4) IN(" + grantBranchNo + ")");
                                condiSaleSql.Append(" AND left(a.branch_no,4) IN(" + grantBranchNo + ")");
                            }
                        }
                        else
                        {
                            // With no granted branch, both sources are emptied. The outer WHERE
                            // then needs a positive count, so the report returns no rows.
                            condiWmSaleSql.Append(" AND 1=2");
                            condiSaleSql.Append(" AND 1=2");
                        }
                    }
                }
            }

            //是否启用商品授权
            var useAuthirize = UsePriceDataAuthorization();
            // These hold CheckDataGrant's out results: which kind of item right applies and the
            // SQL list of values it grants.
            DataRightType dataRightType = default(DataRightType);
            String accessData = null;
            var dataFlag = CheckDataGrant(currentOperId, out dataRightType, out accessData);
            //商品查询
            if (useAuthirize)
            {
                // Item authorization applies only when UsePriceDataAuthorization is on. Failing
                // the grant check empties both sources. Right types other than brand and cls add
                // no filter.
                if (dataFlag)
                {
                    if (dataRightType == DataRightType.brand)
                    {
                        //判断品牌是否生效一级商类
                        string brandOneLevel6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // When "brand_one_level_6bit" is "1", brands must match exactly. Otherwise
                        // a brand passes if its first two or first one characters are listed:
                        // "A12" passes when accessData holds 'A1' or 'A'. accessData is inserted
                        // verbatim at each {0}.
                        if (brandOneLevel6Bit == "1")
                        {
                            condiWmSaleSql.AppendFormat(" AND (b.item_brand IN({0})) ", accessData);
                            condiSaleSql.AppendFormat(" AND (b.item_brand IN({0})) ", accessData);
                        }
                        else
                        {
                            condiWmSaleSql.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", accessData);
                            condiSaleSql.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", accessData);
                        }
                    }
                    else if (dataRightType == DataRightType.cls)
                    {
                        // Class rights use the same one- or two-character prefix rule on
                        // item_clsno.
                        condiWmSaleSql.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", accessData);
                        condiSaleSql.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", accessData);
                    }
                }
                else
                {
                    condiWmSaleSql.Append(" AND 1=2");
                    condiSaleSql.Append(" AND 1=2");
                }
            }
            // Empty builders format to nothing. With no filters the query keeps only its base
            // WHERE on sale counts.
            var sql = string.Format(sqlString, condiWmSaleSql, condiSaleSql, condiSql);
            return sql;
        }


        /// <summary>
        /// Builds one parameter for each placeholder GetSqlString may emit, using the same key
        /// tests. time is the query moment passed by the caller and is used only to cap the end
        /// date.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams = new List<SqlParameter>();
            DateTime? dateTime;
            if (conditions.ContainsKey("beginDate") && (!string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())))
            {
                // If the date token converts to null, the start falls back to midnight on
                // 1900-01-01.
                dateTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime time1 = new DateTime(1900, 01, 01, 0, 0, 0);
                if (dateTime != null) time1 = dateTime.Value;
                sqlParams.Add(new SqlParameter("@beginDate", time1));
            }
            if (conditions.ContainsKey("endDate") && (!string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())))
            {

                // An end date of today or later becomes the supplied query time, so the range
                // stops at that moment. An earlier date, or a missing time, becomes that day plus
                // 23:59:59. A null conversion falls back to 9999-01-01.
                dateTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime time2 = new DateTime(9999, 01, 01, 0, 0, 0);
                if (dateTime != null)
                {
                    var searchTime = dateTime.Value;
                    var nowTime = DateTime.Now;
                    // DateTime.Now is local time. Its Date part is compared with the requested end
                    // date, time of day included.
                    if (DateTime.Compare(searchTime, nowTime.Date) >= 0 && time != null)  //查询期间含当天则将到期时间转换为查询时间
                    {
                        time2 = time.Value;
                    }
                    else
                    {
                        nowTime = dateTime.Value;
                        time2 = nowTime.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", time2));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Text filters are trimmed and given a trailing "%" to form the prefix patterns
                // that the LIKE clauses expect.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // sale_man is referenced only in the sale-flow fragment, because the sheet
                // fragment is replaced by "1=2".
                sqlParams.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            // Money bounds become decimal parameters and count bounds become Int32. The same "0"
            // test as GetSqlString keeps parameters and placeholders in step.
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                sqlParams.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                sqlParams.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("min_count") && !string.IsNullOrEmpty(conditions["min_count"].ToObject<string>().Trim()) && conditions["min_count"].ToObject<string>().Trim() != "0")
            {
                sqlParams.Add(new SqlParameter("@min_count", conditions["min_count"].ToObject<Int32>()));
            }
            if (conditions.ContainsKey("max_count") && !string.IsNullOrEmpty(conditions["max_count"].ToObject<string>().Trim()) && conditions["max_count"].ToObject<string>().Trim() != "0")
            {
                sqlParams.Add(new SqlParameter("@max_count", conditions["max_count"].ToObject<Int32>()));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));

            }
            // The list holds only parameters whose filters were emitted, so no placeholder in the
            // SQL lacks a value.
            return sqlParams;
        }

    }

    public partial class RptVipWsmSaleDTO : BaseReportDTO
    {

    }
}
