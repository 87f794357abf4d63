/*
 * Builds the SQL and parameters for a member consumption summary: one row per member card with net
 * sale money, the number of distinct sale flows, days since the last purchase, and member,
 * salesperson, branch and mother-baby fields. GetSqlString turns the conditions dictionary, system
 * settings, the operator's branch grants and data rights into two WHERE clauses. The first filters
 * individual sale rows inside the grouped subquery; the second filters the aggregated rows outside
 * it. Every placeholder GetSqlString emits needs a matching SqlParameter from GetParams, which
 * repeats the same key-present-and-non-blank tests, so the two methods must change together.
 * InsertLog records an export in the operator log when logging is switched on, and uses
 * GetSubString to trim the stored value by display width.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{

    /// <summary>
    /// 会员消费查询AppService
    /// </summary>
    public class RptVipSaleQueryVipSumAppService : BaseReportAppService<RptVipSaleQueryVipSumDTO>
    {
        /// <summary>
        /// Vip setting service. It is only asked, through IsVipManageByAreaActive, for the
        /// card-type list that can replace branch-based member filtering.
        /// </summary>
        private IVipSettingService _sysVipSet;

        /// <summary>
        /// Creates the concrete VipSettingService directly, so each app-service instance gets its
        /// own.
        /// </summary>
        public RptVipSaleQueryVipSumAppService()
        {
            _sysVipSet = new EVMETOR.ESHOP5.Domain.Vip.Implement.VipSettingService();
        }

        /// <summary>
        /// 获取Sql
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="currentBranchNo">当前机构</param>
        /// <param name="currentBranchTradeType">当前机构经销类型</param>
        /// <param name="isAreaLogin">登录状态是否区域</param>
        /// <param name="currentAreaNo">机构是区域时的区域编号</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query groups sale flow rows per member card. For sale_money, sell_way 'C'
            // adds 0, 'B' subtracts the amount and any other value adds it; rows of 100, 30 ('B')
            // and 50 ('C') give 70. sale_count counts distinct flow_no, so several item lines on
            // one flow count once. {0} takes row-level filters on aliases a, b, c, d and bd; {1}
            // takes filters on the aggregated alias aa. The inner joins drop sales with no
            // matching member, item or branch; the left joins keep members with no salesperson or
            // mother-baby row, leaving those columns null.
            string baseSql = @"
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
        vip_date,
        oper_name,
        sale_name,
        branch_name,
        baby_birthday,
        pre_birthdate 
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
                    c.mobile ,c.oper_date as vip_date,
                    dbo.fn_get_oper_name(c.oper_id) AS oper_name,
                    d.sale_name,
                    bd.branch_name,
					m.baby_birthday,
					m.pre_birthdate 
          FROM      t_rm_saleflow a  with(nolock) 
                    --,t_rm_vip_info c ,
                    --t_bd_item_info b,
                    --t_rm_saleman d
                    join t_rm_vip_info c  with(nolock)   on c.card_id = a.card_id
                    join t_bd_item_info b  with(nolock)  on b.item_no = a.item_no
					join t_bd_branch_info bd  with(nolock)  on bd.branch_no = c.branch_no 
                    left join t_rm_saleman d  with(nolock)  on d.sale_id = c.sale_id
                    left join t_rm_vip_info_spec_mombaby m  with(nolock)  on m.card_id = a.card_id
                    --left join t_rm_saleflow s on c.card_id=s.card_id
                    {0}
          GROUP BY  c.card_type ,
                    c.card_id ,
                    c.card_no ,
                    c.vip_name ,
                    c.birthday ,
                    c.vip_add ,
                    c.vip_tel ,
                    c.mobile ,
                    c.oper_date, 
                    c.oper_id,
                    d.sale_name,
                    bd.branch_name,
					m.baby_birthday,
					m.pre_birthdate
        ) aa
{1}";
            // Row-level predicates go here and end up inside the subquery, before GROUP BY.
            StringBuilder _sbCondition = new StringBuilder();
            // Predicates on aggregated columns (money, count, baby dates) go here and end up
            // outside the subquery, because aa.sale_money and aa.sale_count only exist after
            // grouping.
            StringBuilder _sbCondition1 = new StringBuilder();
            //按照单据日期(以流水日期为主)查询、按照消费日期(以会员消费日期为主)统计查询
            if (_sysSetSrv.GetSystemValByVarId("clo_vip_date", "0", true).Equals("0"))
            {
                // The date range is applied only when setting clo_vip_date reads "0" (its
                // default). Otherwise a.oper_date is not restricted at all, even though GetParams
                // still adds @beginDate and @endDate.
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    _sbCondition.Append(" AND a.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    _sbCondition.Append(" AND a.oper_date <= @endDate ");
                }
            }

            // The LIKE filters become prefix matches because GetParams appends '%' to the value; a
            // card_id of "88" matches "8801".
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                _sbCondition.Append(" AND c.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                _sbCondition.Append(" AND c.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                _sbCondition.Append(" AND c.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no filters on the branch of the sale row, while vipbranch_no below
                // filters on the member's own branch in c.
                _sbCondition.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                _sbCondition.Append(" AND c.branch_no LIKE @vipbranch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                _sbCondition.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Item class filters on the item table b, reached through the inner join on
                // item_no.
                _sbCondition.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // With brand_one_level_6bit set to "1", the brand must match exactly and GetParams
                // passes the value as is. Otherwise it is a LIKE with '%' appended. Both methods
                // read the same setting, so the SQL and the parameter stay in step.
                if (_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true).Equals("1"))
                {
                    _sbCondition.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    _sbCondition.Append(" AND b.item_brand like @item_brand");
                }
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                // oper_id and sale_man filter on columns of the sale row itself.
                _sbCondition.Append(" AND a.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                _sbCondition.Append(" AND (a.sale_man LIKE @sale_man)");
            }
            if (conditions.ContainsKey("fk_sale_man") && !string.IsNullOrEmpty(conditions["fk_sale_man"].ToObject<string>().Trim()))
            {
                // fk_sale_man filters through the left-joined salesperson d. Members with no
                // salesperson have a null d.sale_id and drop out whenever this filter is given.
                _sbCondition.Append(" AND (d.sale_id LIKE @fk_sale_man)");
            }
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                // The money and count bounds go into the outer clause. A value of "0" counts as
                // not set, so zero cannot be used as a bound: min_money "0" with max_money "500"
                // yields only sale_money <= 500.
                _sbCondition1.Append(" AND aa.sale_money >=@min_money");
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                _sbCondition1.Append(" AND aa.sale_money <=@max_money");
            }
            if (conditions.ContainsKey("min_count") && !string.IsNullOrEmpty(conditions["min_count"].ToObject<string>().Trim()) && conditions["min_count"].ToObject<string>().Trim() != "0")
            {
                _sbCondition1.Append(" AND aa.sale_count >=@min_count");
            }
            if (conditions.ContainsKey("max_count") && !string.IsNullOrEmpty(conditions["max_count"].ToObject<string>().Trim()) && conditions["max_count"].ToObject<string>().Trim() != "0")
            {
                _sbCondition1.Append(" AND aa.sale_count <=@max_count");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                _sbCondition.Append(" AND c.mobile LIKE @mobile");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Correlated subquery that keeps a sale row only when its own branch has a
                // branch_clsno starting with the given prefix.
                _sbCondition.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
            }
            if (conditions.ContainsKey("start_babybirth") && !string.IsNullOrEmpty(conditions["start_babybirth"].ToObject<string>().Trim()))
            {
                // The baby birthday and expected-date bounds compare against left-joined
                // mother-baby columns. Members with no such row have nulls there and are excluded
                // whenever any of these bounds is given.
                _sbCondition1.Append(" AND aa.baby_birthday >=@start_babybirth");
            }
            if (conditions.ContainsKey("end_babybirth") && !string.IsNullOrEmpty(conditions["end_babybirth"].ToObject<string>().Trim()))
            {
                _sbCondition1.Append(" AND aa.baby_birthday <=@end_babybirth");
            }
            if (conditions.ContainsKey("start_edc") && !string.IsNullOrEmpty(conditions["start_edc"].ToObject<string>().Trim()))
            {
                _sbCondition1.Append(" AND aa.pre_birthdate >=@start_edc");
            }
            if (conditions.ContainsKey("end_edc") && !string.IsNullOrEmpty(conditions["end_edc"].ToObject<string>().Trim()))
            {
                _sbCondition1.Append(" AND aa.pre_birthdate <=@end_edc");
            }
            if (conditions.ContainsKey("ss_sale_man") && !string.IsNullOrEmpty(conditions["ss_sale_man"].ToObject<string>().Trim()))
            {
                // ss_sale_man matches the member's salesperson id in c directly, so unlike
                // fk_sale_man it does not depend on a row existing in t_rm_saleman.
                _sbCondition.Append(" AND (c.sale_id LIKE @ss_sale_man)");
            }
            // Operator "1001" skips every branch and card-type restriction below; any other
            // operator gets them.
            if (currentOperId != "1001")
            {
                // The grant text is spliced into the SQL both inside IN(...) lists and after "=",
                // so its form has to suit both uses.
                string grantBranchSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // When sale_flag is true, only members whose salesperson equals @sale_id are kept,
                // and the card-type and member-branch block is skipped. The sale-branch block
                // further down still applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    _sbCondition.Append(" and( c.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result is placed verbatim into a card_type IN list and takes the
                    // place of the member-branch conditions.
                    string allCardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    //区域管理
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        //是否允许查看非会员消费记录
                        if (_sysSetSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                        {
                            // Area login path. It applies only when vip_otherbranch_qty is "0" or
                            // IsVipOnly is "1"; otherwise no member filter is added here.
                            // IsVipOnly must be present in conditions whenever the setting is not
                            // "0". With neither card types nor grants, "1=2" returns no rows.
                            if (!string.IsNullOrEmpty(allCardType))
                            {
                                _sbCondition.Append(string.Format(" and c.card_type in ({0}) ", allCardType));
                            }
                            else
                            {
                                //区域对应的服务机构
                                if (!string.IsNullOrEmpty(grantBranchSql))
                                    _sbCondition.Append(" AND left(a.branch_no,4) IN(" + grantBranchSql + ")");
                                else
                                    _sbCondition.Append(" AND 1=2");
                            }
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        // Branch login path. Card types win when present; otherwise the branch's
                        // trade type decides. IsVipOnly must be present in conditions on this
                        // path.
                        if (!string.IsNullOrEmpty(allCardType))
                        {
                            _sbCondition.Append(string.Format(" and c.card_type in ({0}) ", allCardType));
                        }
                        else
                        {
                            //单个机构
                            //加盟商或者直营门店等登录结算款主体
                            if (currentBranchTradeType == "1")
                            {
                                // For trade type "1", IsVipOnly "0" also admits members whose own
                                // branch has isviponly '0'. Any other IsVipOnly value keeps only
                                // members registered at branches headed by the granted branch, or
                                // at the granted branch itself when its trade_type is '1'.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    _sbCondition.Append(" AND ( bd.isviponly='0' or c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchSql + " or (trade_type = '1' and branch_no =" + grantBranchSql + ") ) )");
                                }
                                else
                                {
                                    _sbCondition.Append(" AND c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchSql + " or (trade_type = '1' and branch_no =" + grantBranchSql + ") )");
                                }
                            }
                            else
                            {
                                //非加盟商
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // For other trade types, IsVipOnly "0" keeps members from
                                    // branches with isviponly '0' and applies no grant list.
                                    // Otherwise the member's branch must have isviponly '1' and be
                                    // in the granted list.
                                    _sbCondition.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    _sbCondition.Append(" AND bd.isviponly='1'");
                                    _sbCondition.Append(" AND c.branch_no IN(" + grantBranchSql + ")");
                                }
                            }
                        }
                    }
                }
                // Second restriction, on the branch of the sale row. It applies to every branch
                // login and to area logins; login "0000" without area login skips it. It is ANDed
                // with the member-side conditions above and uses the same setting and IsVipOnly
                // gate.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    if (_sysSetSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantBranchSql))
                        {
                            // Compares only the first four characters of a.branch_no, so a sale at
                            // "010102" matches a grant of "0101". A branch header also admits its
                            // sub-branches and itself.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                _sbCondition.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchSql + " or (trade_type = '1' and branch_no =" + grantBranchSql + ") )");
                            }
                            else
                            {
                                _sbCondition.Append(" AND left(a.branch_no,4) IN(" + grantBranchSql + ")");
                            }
                        }
                        else
                        {
                            // With no granted branches, this clause forces an empty result.
                            _sbCondition.Append(" AND 1=2");
                        }
                    }
                }
            }

            DataRightType dataRightType;
            string itemValues = null;
            // UsePriceDataAuthorization decides whether data rights apply at all. CheckDataGrant
            // is still called either way and fills dataRightType and itemValues.
            bool priceDataGrant = UsePriceDataAuthorization();
            //数据权限
            bool isCheckedOk = CheckDataGrant(currentOperId, out dataRightType, out itemValues);
            if (priceDataGrant)
            {
                // A failed rights check adds "1=2", so the query returns nothing rather than
                // unfiltered data. A passed check with any other right type adds no condition.
                if (isCheckedOk)
                {
                    if (dataRightType == DataRightType.BrandAuth)
                    {
                        // Brand rights read the same brand_one_level_6bit setting as the brand
                        // filter above.
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_one_level_6bit == "1")
                        {
                            // itemValues is placed verbatim into the IN list, so it must already
                            // be a quoted, comma-separated list.
                            _sbCondition.AppendFormat(" AND (b.item_brand IN({0})) ", itemValues);
                        }
                        else
                        {
                            // Matches the first two or the first one character of item_brand, so a
                            // list entry can be a one- or two-character brand prefix: brand "A3x"
                            // matches entry "A3" or "A".
                            _sbCondition.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", itemValues);
                        }
                    }
                    else if (dataRightType == DataRightType.ItemClassAuth)
                    {
                        // Item class rights use the same one- or two-character prefix rule on
                        // item_clsno.
                        _sbCondition.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", itemValues);
                    }
                }
                else
                {
                    _sbCondition.Append(" AND 1=2");
                }
            }
            // "WHERE 1=1" lets every fragment begin with AND. An empty builder produces no WHERE
            // at all.
            string wh1 = _sbCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", _sbCondition.ToString()) : "";
            string wh2 = _sbCondition1.Length > 0 ? string.Format(" WHERE 1=1 {0}", _sbCondition1.ToString()) : "";
            // {0} and {1} are the only braces in baseSql. A literal brace added to the SQL text
            // would make string.Format throw.
            string s = string.Format(baseSql, wh1, wh2);
            return s;
        }

        /// <summary>
        /// 获取求和Sql
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Returns the select list for the totals row. Summing sale_count adds up each member's
            // distinct-flow count.
            return "SUM(sale_money) AS sale_money,SUM(sale_count) AS sale_count";
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="time">单据时分秒时间</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Parameters are matched by name, so their order here does not matter. Each one must
            // exist whenever GetSqlString emits its placeholder; extra ones are harmless.
            List<SqlParameter> sps = new List<SqlParameter>();
            DateTime? dtm;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank value that converts to null falls back to 1900-01-01.
                dtm = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtm.HasValue)
                    beginDate = dtm.Value;

                sps.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The else below belongs to the inner if. An end date of today or later, with a
                // time supplied, uses that exact time. Any other end date is stretched to 23:59:59
                // of its day, so the whole day is included. A null conversion keeps 9999-01-01.
                dtm = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtm.HasValue)
                    if (dtm.Value >= DateTime.Now.Date && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = dtm.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                sps.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The '%' suffix turns the LIKE in GetSqlString into a prefix match.
                sps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sps.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Typed explicitly as VarChar(40); the appended '%' counts toward that size.
                SqlParameter sp = new SqlParameter("@item_no", SqlDbType.VarChar, 40);
                sp.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                sps.Add(sp);
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sps.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Must follow the same brand_one_level_6bit test as GetSqlString: exact value for
                // "=", '%' suffix for LIKE.
                if (_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true).Equals("1"))
                {
                    sps.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    sps.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sps.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sps.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("fk_sale_man") && !string.IsNullOrEmpty(conditions["fk_sale_man"].ToObject<string>().Trim()))
            {
                sps.Add(new SqlParameter("@fk_sale_man", conditions["fk_sale_man"].ToObject<string>().Trim() + "%"));
            }            
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // card_no, card_id and mobile are typed as VarChar(20), including the appended
                // '%'.
                SqlParameter sp = new SqlParameter("@card_no", SqlDbType.VarChar, 20);
                sp.Value = conditions["card_no"].ToObject<string>().Trim() + "%";
                sps.Add(sp);
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                SqlParameter sp = new SqlParameter("@card_id", SqlDbType.VarChar, 20);
                sp.Value = conditions["card_id"].ToObject<string>().Trim() + "%";
                sps.Add(sp);
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sps.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            // The bounds use the same "0 means unset" rule as GetSqlString and are converted to
            // decimal for money and int for counts.
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                sps.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                sps.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("min_count") && !string.IsNullOrEmpty(conditions["min_count"].ToObject<string>().Trim()) && conditions["min_count"].ToObject<string>().Trim() != "0")
            {
                sps.Add(new SqlParameter("@min_count", conditions["min_count"].ToObject<int>()));
            }
            if (conditions.ContainsKey("max_count") && !string.IsNullOrEmpty(conditions["max_count"].ToObject<string>().Trim()) && conditions["max_count"].ToObject<string>().Trim() != "0")
            {
                sps.Add(new SqlParameter("@max_count", conditions["max_count"].ToObject<int>()));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                SqlParameter sp = new SqlParameter("@mobile", SqlDbType.VarChar, 20);
                sp.Value = conditions["mobile"].ToObject<string>().Trim() + "%";
                sps.Add(sp);
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sps.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            // Baby and expected-date starts fall back to 1900-01-01 when the value converts to
            // null.
            if (conditions.ContainsKey("start_babybirth") && !string.IsNullOrEmpty(conditions["start_babybirth"].ToObject<string>().Trim()))
            {
                dtm = conditions["start_babybirth"].ToObject<DateTime?>();
                DateTime start_babybirth = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtm.HasValue)
                    start_babybirth = dtm.Value;

                sps.Add(new SqlParameter("@start_babybirth", start_babybirth));
            }
            if (conditions.ContainsKey("end_babybirth") && !string.IsNullOrEmpty(conditions["end_babybirth"].ToObject<string>().Trim()))
            {
                // End bounds are stretched to 23:59:59 of their day; unlike endDate, they never
                // use the supplied time.
                dtm = conditions["end_babybirth"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtm.HasValue)
                {

                    endDate = dtm.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                sps.Add(new SqlParameter("@end_babybirth", endDate));
            }

            if (conditions.ContainsKey("start_edc") && !string.IsNullOrEmpty(conditions["start_edc"].ToObject<string>().Trim()))
            {
                dtm = conditions["start_edc"].ToObject<DateTime?>();
                DateTime start_babybirth = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtm.HasValue)
                    start_babybirth = dtm.Value;

                sps.Add(new SqlParameter("@start_edc", start_babybirth));
            }
            if (conditions.ContainsKey("ss_sale_man") && !string.IsNullOrEmpty(conditions["ss_sale_man"].ToObject<string>().Trim()))
            {
                sps.Add(new SqlParameter("@ss_sale_man", conditions["ss_sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("end_edc") && !string.IsNullOrEmpty(conditions["end_edc"].ToObject<string>().Trim()))
            {
                dtm = conditions["end_edc"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtm.HasValue)
                {
                    endDate = dtm.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                sps.Add(new SqlParameter("@end_edc", endDate));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing or null sale_id becomes an empty string, so the SQL then compares
                // c.sale_id to ''. It is added whenever sale_flag is true, even for operator
                // "1001", whose SQL has no @sale_id.
                string saleId = conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToObject<string>() : "";
                sps.Add(new SqlParameter("@sale_id", saleId ?? ""));
            }


            return sps;
        }

        /// <summary>
        /// 获取排序条件
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Default ordering puts the members with the highest net spend first.
            return "sale_money desc";
        }
        /// <summary>
        /// 获取是否启用打印导出控制参数
        /// </summary>
        public string NoPrintExport
        {
            get
            {
                // Read on every access with "0" as the default; nothing is cached.
                string EnableTotal = _sysSetSrv.GetSystemValByVarId("no_print_export", "0", true);
                return EnableTotal;
            }
        }

        /// <summary>
        /// Writes one operator-log row for an export. Nothing happens, and err is left unchanged,
        /// when open_sysfile_log is off. Failures are caught rather than thrown, so the caller has
        /// to inspect err.
        /// </summary>
        public void InsertLog(string OperId, string LoginBranchNo, ref string err)
        {
            ISysSettingService serv = new SysSettingService();
            bool OpenSysLog = serv.ShowSysVarId("open_sysfile_log");
            if (!OpenSysLog) return;

            string OperFunc = "会员消费查询";
            string OperDescription = string.Format("用户{0}，登录机构{1}在会员消费查询-会员消费情况进行了导出操作", OperId, LoginBranchNo);
            string ModifyType = "U";
            string ModifyValue = "";
            string TabName = "t_rm_vip_info";

            StringBuilder updSql = new StringBuilder();
            // Ten column names, which must line up with the ten parameters passed below.
            updSql.AppendFormat(@"insert into t_sys_operator_log(
									oper_date,oper_id,computer_name,trans_no,
									branch_no,description,memo,modify_type,modify_values,table_name");
            updSql.AppendFormat(") values (");
            updSql.Append("@oper_date,@oper_id,@computer_name,@trans_no,@branch_no,@description,@memo,@modify_type,@modify_values,@table_name");
            updSql.AppendFormat(") ");

            // The insert runs in its own transaction on Repository.Database.
            var trans = Repository.Database.BeginTransaction();
            try
            {
                Repository.Database.ExecuteSqlCommand(updSql.ToString(),
                    new SqlParameter("@oper_date", DateTime.Now),
                    new SqlParameter("@oper_id", OperId ?? ""),
                    new SqlParameter("@computer_name", Environment.MachineName.ToUpper()),
                    new SqlParameter("@trans_no", OperFunc + "-导出"),
                    new SqlParameter("@branch_no", LoginBranchNo ?? ""),
                    new SqlParameter("@description", OperDescription),
                    new SqlParameter("@memo", "后台数据库日志"),
                    new SqlParameter("@modify_type", "U"),
                    new SqlParameter("@modify_values", GetSubString(ModifyValue, 30)),
                    new SqlParameter("@table_name", TabName));
                trans.Commit();
            }
            catch (Exception e)
            {
                // Stores the full exception text in err, then rolls back.
                err = e.ToString();
                trans.Rollback();
            }
        }

        /// <summary>
        /// 截取一定长度的字符串
        /// </summary>
        /// <param name="str">需要截取的字符串</param>
        /// <param name="length">需要截取的长度</param>
        private string GetSubString(string str, int length)
        {
            string temp = str;
            int j = 0;
            int l = 0;
            for (int i = 0; i < temp.Length; i++)
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(temp.Substring(i, 1), @"[\u4e00-\u9fa5]+"))
                {
                    j = j + 2;
                }
                else
                {
                    j = j + 1;
                }
                if (j <= length)
                {
                    l = l + 1;

                }
                if (j > length)
                {
                    return temp.Substring(0, l) + "..";
                }
            }
            return temp;
        }
    }
}
