/*
 * Builds the SQL text, parameter list, summary expression and default sort for a report that
 * totals member-card sales per item, and writes an operator log row when that report is exported.
 * GetSqlString and GetParams must stay in step: every named parameter the SQL text references is
 * added by GetParams under the same condition check. Sales rows are joined to card, item and
 * branch data, grouped per item in an inner query, and the grouped rows are then filtered by money
 * and count bounds in an outer query. Access rules come from the current operator, branch, area
 * login and system settings, and can narrow the result to nothing through an always-false clause.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Report service whose result rows are RptVipSaleQueryItemSumDTO, one per item that had member
    /// sales matching the filters.
    /// </summary>
    public class RptVipSaleQueryItemSumAppService : BaseReportAppService<RptVipSaleQueryItemSumDTO>
    {
        /// <summary>
        /// Card-type settings service; the only call made on it here is IsVipManageByAreaActive,
        /// whose string result is spliced into a card_type IN list.
        /// </summary>
        IVipSettingService _sysVipSet;
        public RptVipSaleQueryItemSumAppService()
            : base()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// Fills placeholder {0} with inner WHERE clauses built from the request conditions and
        /// access rules, and {1} with outer filters on the grouped totals. Every appended fragment
        /// starts with AND, so the WHERE 1=1 prefix added at the end keeps the SQL valid whatever
        /// fragments are present.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region 查询SQL
            // Inner query totals per item: sell_way 'B' rows are negated in both sums, and 'C'
            // rows add quantity but zero money. For one item with a 3-unit 30-money row of another
            // sell_way, a 'B' row of 1 unit and 10 money, and a 'C' row of 2 units and 20 money,
            // sale_qty = 3 - 1 + 2 = 4 and sale_money = 30 - 10 + 0 = 20. sale_count is the number
            // of distinct flow_no values; it is not selected outward but can still be filtered in
            // {1}.
            string _sql = @"
  SELECT item_no ,
        item_name ,
        sale_money ,
        sale_qty ,
        item_size ,
        unit_no
 FROM   ( SELECT    b.item_no ,
                    b.item_name ,
                    b.item_size ,
                    b.unit_no ,
					count(distinct a.flow_no) AS sale_count ,
                    sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
                    sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) 
          FROM      t_rm_saleflow a with(nolock)
                    join t_rm_vip_info c  with(nolock)   on c.card_id = a.card_id
                    join t_bd_item_info b  with(nolock)  on b.item_no = a.item_no
					join t_bd_branch_info bd  with(nolock)  on bd.branch_no = c.branch_no 
					left join t_rm_vip_info_spec_mombaby m with(nolock) on a.card_id = m.card_id
                    {0}
          GROUP BY  b.item_no ,
                    b.item_name ,
                    item_size ,
                    unit_no
        ) aa
{1}";
            #endregion
            #region 查询条件WHERE
            // wheresql filters source rows before grouping, while having_sql filters the derived
            // table aa after grouping, so the money and count bounds apply to per-item totals
            // rather than single sales.
            StringBuilder wheresql = new StringBuilder();
            StringBuilder having_sql = new StringBuilder();
            // A condition counts only when its key is present and its trimmed string is non-empty;
            // GetParams repeats the same test so the parameter exists exactly when the clause
            // does.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND a.oper_date <= @endDate ");
            }
            // These filters use m, which is LEFT JOINed, so once any of them is set, sales of
            // cards with no matching row in that table are dropped, because a NULL date fails the
            // comparison.
            if (conditions.ContainsKey("start_babybirth") && !string.IsNullOrEmpty(conditions["start_babybirth"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND m.baby_birthday >=@start_babybirth");
            }
            if (conditions.ContainsKey("end_babybirth") && !string.IsNullOrEmpty(conditions["end_babybirth"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND m.baby_birthday <=@end_babybirth");
            }
            if (conditions.ContainsKey("start_edc") && !string.IsNullOrEmpty(conditions["start_edc"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND m.pre_birthdate >=@start_edc");
            }
            if (conditions.ContainsKey("end_edc") && !string.IsNullOrEmpty(conditions["end_edc"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND m.pre_birthdate <=@end_edc");
            }
            // The text filters use LIKE with a value that GetParams ends in %, so they match by
            // prefix; for example card_no 88 matches 880 and 8812.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND c.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND c.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND c.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND c.branch_no LIKE @vipbranch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            // With setting brand_one_level_6bit equal to "1" the brand must match exactly,
            // otherwise it matches by prefix; GetParams reads the same setting to decide whether
            // to add %.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                if (_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true).Equals("1")) {
                    wheresql.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    wheresql.Append(" AND b.item_brand like @item_brand");
                }
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND a.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND (a.sale_man LIKE @sale_man)");
            }
            // A bound given as "0" is treated as absent, so zero cannot be used as a minimum or
            // maximum; the bound is compared with the grouped totals in the outer query.
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                having_sql.Append(" AND aa.sale_money >=@min_money");
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                having_sql.Append(" AND aa.sale_money <=@max_money");
            }
            if (conditions.ContainsKey("min_count") && !string.IsNullOrEmpty(conditions["min_count"].ToObject<string>().Trim()) && conditions["min_count"].ToObject<string>().Trim() != "0")
            {
                having_sql.Append(" AND aa.sale_count >=@min_count");
            }
            if (conditions.ContainsKey("max_count") && !string.IsNullOrEmpty(conditions["max_count"].ToObject<string>().Trim()) && conditions["max_count"].ToObject<string>().Trim() != "0")
            {
                having_sql.Append(" AND aa.sale_count <=@max_count");
            }
            // Keeps sales whose own branch has a class number starting with the given value,
            // tested per row through a correlated lookup on t_bd_branch_info.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
            }

            //数据权限
            if (currentOperId != "1001")
            {
                // This whole access block is skipped when the operator id is "1001". branchStr
                // from GetGrantBranch is spliced in as raw SQL text, once as an IN list and once
                // after branch_header =, so it must already be in SQL literal form.
                string branchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                // When sale_flag is true, the member's sale_id must equal @sale_id and the
                // card-type rules below are skipped; the branch-prefix rules further down still
                // apply.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    wheresql.Append(" and( c.sale_id = @sale_id ) ");
                }
                else  //设定的会员类型里的才显示
                {
                    // A non-empty cardTypeStr restricts results to those card types and replaces
                    // the branch-based member rules in both branches that follow.
                    string cardTypeStr = this._sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                    //总部
                    if (currentBranchNo == "0000" && isAreaLogin == true)
                    {
                        // The || short-circuits, so IsVipOnly is read only when setting
                        // vip_otherbranch_qty is not "0"; when it is read the key must be present,
                        // since it is indexed without a ContainsKey check.
                        if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                        {
                            if (!string.IsNullOrEmpty(cardTypeStr))
                            {
                                wheresql.Append(" and c.card_type in (" + cardTypeStr + ") ");
                            }
                            else
                            {
                                // With no card types the sale's branch prefix must be in
                                // branchStr, and an empty branchStr yields 1=2, which returns no
                                // rows.
                                if (!string.IsNullOrEmpty(branchStr))
                                    wheresql.Append(" AND left(a.branch_no,4) IN(" + branchStr + ")");
                                else
                                    wheresql.Append(" AND 1=2");
                            }
                        }

                    }
                    //加盟商
                    else if (currentBranchNo != "0000")
                    {
                        // Reached for any branch other than "0000"; a branch of "0000" without
                        // area login passes neither this nor the preceding branch and gets no
                        // card-type or member-branch filter here.
                        if (!string.IsNullOrEmpty(cardTypeStr))
                        {
                            wheresql.Append(" and c.card_type in (" + cardTypeStr + ") ");
                        }
                        else
                        {
                            //门店类型 0总部 1门店 2 加盟商
                            if (currentBranchTradeType == "1")
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // For trade type "1" the member's branch must be the
                                    // operator's branch or one whose branch_header is it; with
                                    // IsVipOnly "0" members of any branch marked isviponly '0' are
                                    // also kept.
                                    wheresql.Append(" AND ( bd.isviponly='0' or c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branchStr + " or (trade_type = '1' and branch_no =" + branchStr + ") ) )");
                                }
                                else
                                {
                                    wheresql.Append(" AND c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branchStr + " or (trade_type = '1' and branch_no =" + branchStr + ") )");
                                }
                            }
                            else
                            {
                                // For other trade types, IsVipOnly "0" keeps members of branches
                                // marked isviponly '0', and any other value keeps only isviponly
                                // '1' branches that are also in branchStr.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    wheresql.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    wheresql.Append(" AND bd.isviponly='1'");
                                    wheresql.Append(" AND c.branch_no IN(" + branchStr + ")");
                                }
                            }
                        }
                    }
                }

                //总部
                if (!(currentBranchNo == "0000" && isAreaLogin == true))
                {
                    // Applies to every case except "0000" with area login, which already had its
                    // branch-prefix rule above. It compares the first four characters of the
                    // sale's branch number, and an empty branchStr again forces 1=2.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(branchStr))
                        {
                            // A branch header sees sales of itself and of every branch that names
                            // it as branch_header; any other branch sees only the branches listed
                            // in branchStr.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                wheresql.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchStr + " or (trade_type = '1' and branch_no =" + branchStr + ") )");
                            }
                            else
                            {
                                wheresql.Append(" AND left(a.branch_no,4) IN(" + branchStr + ")");
                            }
                        }
                        else
                            wheresql.Append(" AND 1=2");
                    }
                }
            }

            //需要使用数据权限 
            bool useAuthDataGrant = UsePriceDataAuthorization();

            //数据权限类型，CLSNO H品类 BRAND 品牌
            DataRightType dataType = default(DataRightType);
            string clsno = "";
            // CheckDataGrant reports whether the operator has a data grant and sets dataType and
            // clsno; clsno is placed straight into IN lists, so it must be a ready-made list of
            // SQL literals.
            bool getDataGrant = CheckDataGrant(currentOperId, out dataType, out clsno);



            //如果需要使用数据权限，但是又没有找到，默认是查询不出任何记录的
            if (useAuthDataGrant)
            {
                // With authorization required but no grant found, 1=2 returns nothing; when
                // authorization is not required, no brand or class filter is added at all.
                if (getDataGrant)
                {
                    //如果获取的权限
                    //按品牌
                    if (dataType == DataRightType.Brand)
                    {
                        //一级品牌是6位的 
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);

                        //2位是一级品牌是一级品牌
                        if (brand_one_level_6bit == "1")
                        {

                            // Both placeholders take the same clsno, so an item passes when its
                            // brand, or its first two or first one characters under the other
                            // setting, appear in the granted list.
                            wheresql.AppendFormat(" AND (b.item_brand IN({0})) ", clsno);
                        }
                        else
                        {
                            wheresql.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", clsno);
                        }

                    }
                    //按品类
                    else if (dataType == DataRightType.Clsno)
                    {
                        // An item passes when the first two or the first one characters of its
                        // class number are in the granted list, so a grant of a one-character
                        // class covers every class under it.
                        wheresql.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", clsno);
                    }
                }
                else
                {
                    //如果没有获取到任何权限,并且又需要取查询权限的值，设置不让查询出任何的结果数据来。
                    wheresql.Append(" AND 1=2");
                }
            }

            #endregion

            // Empty builders give empty strings, so a request with no filters and no access rules
            // runs the query without any WHERE.
            string whereTSql = wheresql.Length > 0 ? string.Format(" WHERE 1=1 {0}", wheresql.ToString()) : "";
            // The after-grouping bounds become a WHERE on the derived table aa in the outer query
            // rather than a HAVING clause.
            string havingWhereTSql = having_sql.Length > 0 ? string.Format(" WHERE 1=1 {0}", having_sql.ToString()) : "";
            // The SQL template holds no braces other than {0} and {1}, which is what lets
            // string.Format fill it without escaping.
            string pageSql = string.Format(_sql, whereTSql, havingWhereTSql);

            return pageSql;
        }

        protected override string GetSumSqlString()
        {
            // Totals across all returned item rows, over the sale_qty and sale_money columns of
            // the outer query.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// Builds one SqlParameter for each clause GetSqlString would add, using the same key and
        /// non-empty checks; time, when given, is the moment used as the end bound for a query that
        /// reaches today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pars = new List<SqlParameter>();
            // If the value is not empty but converts to null, a fixed early date is used so the
            // lower bound keeps every row.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dVal = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue) dVal = date.Value;
                pars.Add(new SqlParameter("@beginDate", dVal));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                DateTime dVal = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    // An end date of today or later, with time supplied, is replaced by time; any
                    // earlier end date becomes that day at 23:59:59, so an end date three days ago
                    // includes sales up to one second before its midnight.
                    var otherDt = date.Value;
                    
                    //如果是当天的数据 则时间可以取当前的时间
                    if (DateTime.Compare(otherDt, DateTime.Now.Date) >= 0 && time.HasValue)  //另外一个是否大于等于当前日期
                    {
                        dVal = time.Value;//获取时间取当前时间
                    }
                    else  //设置为当天的最后时间
                    {
                        dVal = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
                pars.Add(new SqlParameter("@endDate", dVal));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trailing % turns each of these into a prefix match for the LIKE clauses.
                pars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // item_no, card_no and card_id are sent as VarChar with sizes 40, 20 and 20,
                // counting the added %, while the other text parameters take their type from the
                // value.
                SqlParameter par = new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 40);
                par.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                pars.Add(par);
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Must read the same setting as GetSqlString, so that the exact-match clause gets
                // a bare value and the LIKE clause gets a value ending in %.
                if (_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true).Equals("1"))
                {
                    pars.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    pars.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                SqlParameter par = new SqlParameter("@card_no", System.Data.SqlDbType.VarChar, 20);
                par.Value = conditions["card_no"].ToObject<string>().Trim() + "%";
                pars.Add(par);
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                SqlParameter par = new SqlParameter("@card_id", System.Data.SqlDbType.VarChar, 20);
                par.Value = conditions["card_id"].ToObject<string>().Trim() + "%";
                pars.Add(par);
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                // Bounds are converted to decimal here after the "0" check on their string form;
                // text that is not numeric fails conversion instead of being skipped.
                pars.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                pars.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("min_count") && !string.IsNullOrEmpty(conditions["min_count"].ToObject<string>().Trim()) && conditions["min_count"].ToObject<string>().Trim() != "0")
            {
                pars.Add(new SqlParameter("@min_count", conditions["min_count"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("max_count") && !string.IsNullOrEmpty(conditions["max_count"].ToObject<string>().Trim()) && conditions["max_count"].ToObject<string>().Trim() != "0")
            {
                pars.Add(new SqlParameter("@max_count", conditions["max_count"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // Added whenever sale_flag is true, even though the matching clause is only built
                // for operators other than "1001"; a missing sale_id key sends an empty string.
                pars.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : ""));
            }

            if (conditions.ContainsKey("start_babybirth") && !string.IsNullOrEmpty(conditions["start_babybirth"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["start_babybirth"].ToObject<DateTime?>();
                DateTime dVal = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue) dVal = date.Value;
                pars.Add(new SqlParameter("@start_babybirth", dVal));
            }
            // The end of each date range is pushed to 23:59:59 of that day, so a date-only input
            // covers the whole day; a non-empty value that converts to null falls back to a fixed
            // far-future date.
            if (conditions.ContainsKey("end_babybirth") && !string.IsNullOrEmpty(conditions["end_babybirth"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["end_babybirth"].ToObject<DateTime?>();
                DateTime dVal = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    dVal = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                pars.Add(new SqlParameter("@end_babybirth", dVal));
            }

            if (conditions.ContainsKey("start_edc") && !string.IsNullOrEmpty(conditions["start_edc"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["start_edc"].ToObject<DateTime?>();
                DateTime dVal = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue) dVal = date.Value;
                pars.Add(new SqlParameter("@start_edc", dVal));
            }
            if (conditions.ContainsKey("end_edc") && !string.IsNullOrEmpty(conditions["end_edc"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["end_edc"].ToObject<DateTime?>();
                DateTime dVal = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    dVal = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                pars.Add(new SqlParameter("@end_edc", dVal));
            }
            return pars;
        }

        protected override string GetDefaultSort()
        {
            // Items with the highest sales money come first unless the request asks for another
            // sort.
            return "sale_money desc";
        }


        /// <summary>
        /// 日志
        /// </summary>
        public void InsertLog(string OperId, string LoginBranchNo, ref string err)
        {
            // Writes one export entry to t_sys_operator_log, but only when open_sysfile_log is on;
            // otherwise it returns at once and err is left unchanged.
            ISysSettingService _sysSetSrv = new SysSettingService();
            bool IsOpen = _sysSetSrv.ShowSysVarId("open_sysfile_log");
            if (!IsOpen)
            {
                return;
            }

            string _modifyColumnName = "会员消费查询";
            string _description = string.Format("用户{0}，登录机构{1}在会员消费查询-商品消费汇总进行了导出操作", OperId, LoginBranchNo);
            string _modifyType = "U";
            string _ModifyValues = "";
            string __tablename = "t_rm_vip_info";

            StringBuilder strSql_ = new StringBuilder();
            // Column list and value list are built in the same order, and each column has a
            // matching named parameter in the call below.
            strSql_.AppendFormat(@"insert into t_sys_operator_log(
									oper_date,oper_id,computer_name,trans_no,
									branch_no,description,memo,modify_type,modify_values,table_name");

            strSql_.AppendFormat(") values (");
            strSql_.Append("@oper_date,@oper_id,@computer_name,@trans_no,@branch_no,@description,@memo,@modify_type,@modify_values,@table_name");
            strSql_.AppendFormat(") ");

            // The insert runs in its own transaction, committed on success; on any exception err
            // gets the full exception text and the transaction is rolled back, so the caller
            // learns of failure only through err.
            var dbTransaction = Repository.Database.BeginTransaction();
            try
            {
                // A null OperId or LoginBranchNo is sent as DBNull; computer_name is the
                // upper-cased machine name, and modify_values is cut to a width of 30 by
                // GetSubString.
                Repository.Database.ExecuteSqlCommand(strSql_.ToString(),
                    new SqlParameter("@oper_date", DateTime.Now),
                    new SqlParameter("@oper_id", (object)OperId ?? DBNull.Value),
                    new SqlParameter("@computer_name", System.Environment.MachineName.ToUpper()),
                    new SqlParameter("@trans_no", "会员消费查询-导出"),
                    new SqlParameter("@branch_no", (object)LoginBranchNo ?? DBNull.Value),
                    new SqlParameter("@description", _description),
                    new SqlParameter("@memo", "后台数据库日志"),
                    new SqlParameter("@modify_type", "U"),
                    new SqlParameter("@modify_values", GetSubString(_ModifyValues, 30)),
                    new SqlParameter("@table_name", __tablename));
                dbTransaction.Commit();//提交
            }
            catch (Exception ex)
            {
                err = ex.ToString();
                dbTransaction.Rollback();//回滚
            }
        }
        /// <summary>
        /// Cuts str to a display width of length, counting each character in the range U+4E00 to
        /// U+9FA5 as 2 and any other character as 1, and appends .. when the text does not fit.
        /// </summary>
        private string GetSubString(string str, int length)
        {
            string t_str = str;
            int sum = 0; int index = 0;

            for (int i = 0; i < t_str.Length; i++)
            {
                // Each character is tested alone; a match means it is in that range and adds 2 to
                // the running width.
                if (System.Text.RegularExpressions.Regex.IsMatch(t_str.Substring(i, 1), @"[\u4e00-\u9fa5]+"))
                {
                    sum += 2;
                }
                else
                {
                    sum++;
                }
                // index counts the characters that still fit. With length 5 and a string of two
                // Latin letters followed by two such characters, the widths run 1, 2, 4, 6, so the
                // loop stops at the fourth character and returns the first three plus ..
                if (sum <= length)
                {
                    index++;
                }
                if (sum > length)
                {
                    return t_str.Substring(0, index) + "..";
                }
            }
            // Reached only when the whole string fits within length, in which case it is returned
            // unchanged without the .. suffix.
            return t_str;
        }
    }


    /// <summary>
    /// One report row per item; the property names match the column names the report query selects,
    /// and the sale totals are nullable decimals.
    /// </summary>
    public class RptVipSaleQueryItemSumDTO : BaseReportDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_money { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }
        public string branch_name { get; set; }
    }
}
