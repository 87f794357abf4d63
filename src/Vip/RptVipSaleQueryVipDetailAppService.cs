/*
 * Builds the SQL text and parameter list for a member sales detail report, with one row per member
 * and sales flow number, and writes an audit entry when the report is exported. GetSqlString fills
 * a fixed template. Filters on raw sales rows go into the inner query's WHERE, placeholder {0}.
 * Filters on the summed money or on the left-joined mother-and-baby columns go into the outer
 * WHERE, placeholder {1}. GetParams repeats the same key tests to bind each @name that
 * GetSqlString emitted, so the two methods must be changed together. InsertLog writes one row to
 * the operator log inside a transaction and uses GetSubString to shorten the logged value.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// (会员消费分析)会员明细查询
    /// </summary>
    public class RptVipSaleQueryVipDetailAppService : BaseReportAppService<RptVipSaleQueryVipDetailDTO>
    {
        /// <summary>
        /// 会员卡参数设置DAO接口实现
        /// </summary>
        private IVipSettingService _sysVipSet = null;
        /// <summary>
        /// Creates the member settings service. GetSqlString asks it for the card types that
        /// area-based member management allows for the current login.
        /// </summary>
        public RptVipSaleQueryVipDetailAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 获取导出数据的SQL脚本
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前登录人</param>
        /// <param name="currentBranchNo">当前登录机构</param>
        /// <param name="currentBranchTradeType">当前登录机构商事形态</param>
        /// <returns>SQL脚本</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Inner query: sums per member and flow number. Rows with sell_way 'C' add 0 to the
            // money, 'B' rows are negated, and any other value adds as-is. Quantity negates only
            // 'B' rows. For example, a normal row of 100 and a 'B' row of 30 in one flow give
            // sale_money 70. The four tables are listed comma-joined with no ON clauses, so the
            // join conditions appended below are what relate them.
            string strSqls = @"
 SELECT card_type ,
        type_name ,
        oper_date,
        sale_money ,
        sale_qty ,
        aa.card_id ,
        card_no ,
        vip_name ,
        birthday ,
        vip_add ,
        vip_tel ,
        mobile ,
        vip_date,
        --oper_name ,
        flow_no,
        branch_name,
        m.baby_birthday,
        m.pre_birthdate 
 FROM   ( SELECT    c.card_type ,
                    type_name = dbo.fn_get_card_type_name(c.card_type) ,
                    a.flow_no ,
                    a.oper_date,
                    sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) ,
                    sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
                    c.card_id ,
                    c.card_no ,
                    c.vip_name ,
                    c.birthday ,
                    c.vip_add ,
                    c.vip_tel ,
                    c.mobile ,c.oper_date as vip_date,
                    --dbo.fn_get_oper_name(c.oper_id) AS oper_name,
                    bd.branch_name  
          FROM      t_rm_saleflow a  with(nolock) ,
                    t_rm_vip_info c  with(nolock),
                    t_bd_item_info b with(nolock),
					t_bd_branch_info as bd  with(nolock)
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
                    --c.oper_id ,
                    a.flow_no,
                    a.oper_date,
                    c.branch_no,
					bd.branch_name
        ) aa 
        left join t_rm_vip_info_spec_mombaby m  with(nolock) on m.card_id = aa.card_id 
{1}";
            // sql holds conditions on the inner tables (a, b, c, bd). sql2 holds conditions on
            // aa.sale_money and on m, because those columns exist only in the outer query.
            StringBuilder sql = new StringBuilder();
            StringBuilder sql2 = new StringBuilder();
            #region 查询条件
            // Each optional filter is added only when its key exists and its trimmed text is
            // non-empty. GetParams applies the same test, so the placeholder and its parameter
            // appear together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sql.Append(" AND a.oper_date >= @beginDate ");
            }
            // The bound value is end-of-day or the passed-in current time, not midnight (see
            // GetParams), so sales on the last day are included.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sql.Append(" AND a.oper_date <= @endDate ");
            }
            // These join conditions are appended unconditionally. As a result sql is never empty,
            // and the inner query always gets a WHERE. Without them the comma join would pair
            // every sales row with every member, item and branch.
            sql.Append(" AND c.card_id = a.card_id");
            sql.Append(" AND b.item_no = a.item_no");
            sql.Append(" AND bd.branch_no = c.branch_no");
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // LIKE is used with a pattern that GetParams builds by appending "%". A card_id
                // condition of "123" therefore matches every id that starts with 123.
                sql.Append(" AND c.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sql.Append(" AND c.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sql.Append(" AND c.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no filters the branch where the sale happened (a). vipbranch_no below
                // filters the branch the member belongs to (c).
                sql.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sql.Append(" AND c.branch_no LIKE @vipbranch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sql.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sql.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The brand_one_level_6bit setting chooses an exact match or a prefix LIKE.
                // GetParams reads the same setting to decide whether to append "%", so both places
                // must keep using the same key.
                if (this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true).Equals("1"))
                {
                    sql.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    sql.Append(" AND b.item_brand like @item_brand");
                }
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sql.Append(" AND a.oper_id LIKE @oper_id");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // sale_man filters the salesperson on the sales row. ss_sale_man further down
                // filters the sale_id stored on the member record instead.
                sql.Append(" AND (a.sale_man LIKE @sale_man)");
            }

            // Money bounds test the summed sale_money of a group, so they go to the outer WHERE. A
            // bound of "0" is treated as no bound, in the same way as an empty one.
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim())
                && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                sql2.Append(" AND aa.sale_money >=@min_money");
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim())
                && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                sql2.Append(" AND aa.sale_money <=@max_money");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sql.Append(" AND c.mobile LIKE @mobile");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Keeps only sales from branches whose branch class starts with the given prefix.
                // The subquery is correlated to the row's own branch_no.
                sql.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
            }
            // Baby birthday and due date conditions test columns of the left-joined m table.
            // Members with no m row have NULL there, so any of these filters drops them from the
            // result.
            if (conditions.ContainsKey("start_babybirth") && !string.IsNullOrEmpty(conditions["start_babybirth"].ToObject<string>().Trim()))
            {
                sql2.Append(" AND m.baby_birthday >=@start_babybirth");
            }
            if (conditions.ContainsKey("end_babybirth") && !string.IsNullOrEmpty(conditions["end_babybirth"].ToObject<string>().Trim()))
            {
                sql2.Append(" AND m.baby_birthday <=@end_babybirth");
            }
            if (conditions.ContainsKey("start_edc") && !string.IsNullOrEmpty(conditions["start_edc"].ToObject<string>().Trim()))
            {
                sql2.Append(" AND m.pre_birthdate >=@start_edc");
            }
            if (conditions.ContainsKey("end_edc") && !string.IsNullOrEmpty(conditions["end_edc"].ToObject<string>().Trim()))
            {
                sql2.Append(" AND m.pre_birthdate <=@end_edc");
            }

            //导购查询
            if (conditions.ContainsKey("ss_sale_man") && !string.IsNullOrEmpty(conditions["ss_sale_man"].ToObject<string>().Trim()))
            {
                // Matches the member's sale_id by prefix. The sale_flag path below matches it
                // exactly through @sale_id.
                sql.Append(" AND (c.sale_id LIKE @ss_sale_man)");
            }
            #endregion

            //除超级用户，登录权限控制
            if (currentOperId != "1001")
            {
                //获得“授权机构”、“大类权限”、“品牌权限”
                string grantBranch = base.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                // With sale_flag true, scope is limited to members whose sale_id equals @sale_id,
                // and the card-type and branch scoping of the else branch is skipped. The
                // sales-branch restriction further down still applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    //“导购号查询”
                    sql.Append(" and( c.sale_id = @sale_id ) ");
                }
                else
                {
                    // The returned text is inserted verbatim inside IN ( ), so it must already be
                    // a complete SQL value list. An empty result means the card-type restriction
                    // is not used and branch rules apply instead.
                    string stractive = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // The IsVipOnly key is read here and below without a ContainsKey check.
                    // Callers on these paths must send it.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        //区、市登陆
                        if (this.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" ||//允许跨机构查询
                            conditions["IsVipOnly"].ToObject<string>().Trim() == "1")//专柜会员
                        {
                            // A card-type list, when present, takes the place of the branch
                            // restriction. Otherwise grantBranch limits the sale's branch by its
                            // first four characters. An empty grantBranch adds 1=2, so the query
                            // returns no rows.
                            if (!string.IsNullOrEmpty(stractive))
                            {
                                sql.Append(" and c.card_type in (" + stractive + ") ");
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(grantBranch))
                                    sql.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                                else
                                    sql.Append(" AND 1=2");
                            }
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        //门店登陆
                        if (!string.IsNullOrEmpty(stractive))//地区门店登陆
                        {
                            sql.Append(" and c.card_type in (" + stractive + ") ");
                        }
                        else
                        {
                            // Trade type "1": members must belong to a branch whose branch_header
                            // equals grantBranch, or to the trade-type-1 branch equal to
                            // grantBranch itself. With IsVipOnly "0", members of any branch
                            // flagged isviponly='0' are also let in. grantBranch is concatenated
                            // unquoted, so it must carry its own quoting.
                            if (currentBranchTradeType == "1")//总部登陆
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sql.Append(" AND ( bd.isviponly='0' or c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " +
                                   grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                }
                                else
                                {
                                    sql.Append(" AND c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " +
                                   grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                                }
                            }
                            else//门店登陆
                            {
                                // IsVipOnly "0" keeps only members of branches flagged
                                // isviponly='0'. Any other value keeps members of isviponly='1'
                                // branches that are also within grantBranch.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sql.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    sql.Append(" AND bd.isviponly='1'");
                                    sql.Append(" AND c.branch_no IN(" + grantBranch + ")");
                                }
                            }
                        }
                    }
                }
                // Runs in addition to the branch above, for every login except branch "0000"
                // without area login. It restricts the branch of the sale itself, so a row must
                // pass both this restriction and the member-side conditions.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    if (this.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" ||//允许跨机构查询
                        conditions["IsVipOnly"].ToObject<string>().Trim() == "1")//专柜会员
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            // When the current branch is a branch header, the granted list is
                            // widened to every branch under that header, plus the trade-type-1
                            // branch equal to grantBranch. Otherwise the first four characters of
                            // the sale's branch must be in grantBranch directly.
                            if (this.IsBranchHeader(currentBranchNo))
                            {
                                //总部级别的营销中心
                                sql.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " +
                                   grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                            else
                            {
                                sql.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                            }
                        }
                        else
                        {
                            sql.Append(" AND 1=2");
                        }
                    }
                }

            }
            //大类权限控制
            bool usePriceDataAuthorization = this.UsePriceDataAuthorization();
            DataRightType rightType;
            string value;
            // This block lies outside the operator "1001" check, so it runs for every operator.
            // CheckDataGrant fills rightType and value through out parameters. value is spliced
            // into IN ( ) lists and must already be a SQL value list.
            bool checkDataResult = CheckDataGrant(currentOperId, out rightType, out value);
            if (usePriceDataAuthorization)
            {
                // When price data authorization is on and the grant check fails, 1=2 hides all
                // rows. When the setting is off, no item restriction is added at all.
                if (checkDataResult)
                {
                    if (rightType == DataRightType.Brand)
                    {
                        string systemval = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (systemval == "1")
                        {
                            sql.AppendFormat(" AND (b.item_brand IN({0})) ", value);
                        }
                        else
                        {
                            // Prefix match on brands. A brand code "0123" passes if "01" or "0" is
                            // in the list. The class rule below applies the same two- and
                            // one-character test to item_clsno.
                            sql.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", value);
                        }
                    }
                    else if (rightType == DataRightType.Class)
                    {
                        sql.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", value);
                    }
                }
                else
                {
                    sql.Append(" AND 1=2");
                }
            }

            // s1 is never empty because of the join conditions. The "1=1" lets every appended
            // condition begin with AND.
            var s1 = sql.Length > 0 ? string.Format(" WHERE 1=1 {0}",
                   sql.ToString()) : "";
            // With no outer filters s2 is empty, so {1} becomes nothing and the outer query has no
            // WHERE.
            var s2 = sql2.Length > 0 ? string.Format(" WHERE 1=1 {0}",
                   sql2.ToString()) : "";
            // string.Format fills {0} and {1}. The template must contain no other braces, or the
            // formatting would fail or misplace the text.
            var sqlStr = string.Format(strSqls, s1, s2);
            return sqlStr;
        }

        protected override string GetSumSqlString()
        {
            // Totals expression over the outer result columns sale_qty and sale_money. The column
            // names must match the aliases in the GetSqlString template.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// 获取导出数据的SQL参数列表
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="time">系统当前时间</param>
        /// <returns>SQL参数列表</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Every placeholder that GetSqlString emits needs a parameter here with the same name.
            // Otherwise SQL Server rejects the query because the variable is undeclared.
            List<SqlParameter> parameters = new List<SqlParameter>();
            DateTime? tempDateTime;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // ToObject converts the text to a date; text that is not a date makes the
                // conversion throw. 1900-01-01 is used only if the conversion yields no value.
                tempDateTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime val = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tempDateTime.HasValue)
                    val = tempDateTime.Value;
                parameters.Add(new SqlParameter("@beginDate", val));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                tempDateTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime val = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tempDateTime.HasValue)
                {
                    // If the end date is today or later and the caller passed time, the bound
                    // becomes that time. Otherwise it is the given day at 23:59:59, so a past day
                    // D covers sales up to D 23:59:59.
                    if (DateTime.Compare(tempDateTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        val = time.Value;
                    }
                    else
                    {
                        val = tempDateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", val));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns the LIKE in GetSqlString into a prefix match. The other
                // LIKE parameters below are built the same way.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Declared as VarChar of size 40 rather than inferred from the value. card_no,
                // card_id and mobile below use size 20.
                var item_no = new SqlParameter("@item_no", SqlDbType.VarChar, 40);
                item_no.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                parameters.Add(item_no);
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Must read the same setting as GetSqlString. An exact-match query with a "%"
                // value, or a LIKE without one, would return the wrong rows.
                if (this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true).Equals("1"))
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                var card_no = new SqlParameter("@card_no", SqlDbType.VarChar, 20);
                card_no.Value = conditions["card_no"].ToObject<string>().Trim() + "%";
                parameters.Add(card_no);
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                var card_id = new SqlParameter("@card_id", SqlDbType.VarChar, 20);
                card_id.Value = conditions["card_id"].ToObject<string>().Trim() + "%";
                parameters.Add(card_id);
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim() + "%"))
            {
                parameters.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim())
                && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                // The money text is converted to decimal; a non-numeric string makes ToObject
                // throw. The "0" test matches GetSqlString, so no parameter is bound for a zero
                // bound.
                parameters.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim())
                && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                parameters.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                var mobile = new SqlParameter("@mobile", SqlDbType.VarChar, 20);
                mobile.Value = conditions["mobile"].ToObject<string>().Trim() + "%";
                parameters.Add(mobile);
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            /*孕婴模式*/
            if (conditions.ContainsKey("start_babybirth") && !string.IsNullOrEmpty(conditions["start_babybirth"].ToObject<string>().Trim()))
            {
                tempDateTime = conditions["start_babybirth"].ToObject<DateTime?>();
                DateTime val = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tempDateTime.HasValue)
                    val = tempDateTime.Value;
                parameters.Add(new SqlParameter("@start_babybirth", val));
            }
            if (conditions.ContainsKey("end_babybirth") && !string.IsNullOrEmpty(conditions["end_babybirth"].ToObject<string>().Trim()))
            {
                tempDateTime = conditions["end_babybirth"].ToObject<DateTime?>();
                DateTime val = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tempDateTime.HasValue)
                {
                    // Baby birthday and due date upper bounds always extend to 23:59:59 of the
                    // given day. Unlike endDate, they do not use the passed-in time.
                    val = tempDateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                parameters.Add(new SqlParameter("@end_babybirth", val));
            }
            if (conditions.ContainsKey("start_edc") && !string.IsNullOrEmpty(conditions["start_edc"].ToObject<string>().Trim()))
            {
                tempDateTime = conditions["start_edc"].ToObject<DateTime?>();
                DateTime val = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tempDateTime.HasValue)
                    val = tempDateTime.Value;
                parameters.Add(new SqlParameter("@start_edc", val));
            }
            if (conditions.ContainsKey("end_edc") && !string.IsNullOrEmpty(conditions["end_edc"].ToObject<string>().Trim()))
            {
                tempDateTime = conditions["end_edc"].ToObject<DateTime?>();
                DateTime val = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tempDateTime.HasValue)
                {
                    val = tempDateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                parameters.Add(new SqlParameter("@end_edc", val));
            }


            //导购查询
            if (conditions.ContainsKey("ss_sale_man") && !string.IsNullOrEmpty(conditions["ss_sale_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@ss_sale_man", conditions["ss_sale_man"].ToObject<string>().Trim() + "%"));
            }

            //导购号查询
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // Bound whenever sale_flag is true. A missing or null sale_id binds an empty
                // string, which matches only members whose sale_id is empty.
                parameters.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ?
                    conditions["sale_id"].ToString() : ""));
            }

            return parameters;
        }
        /// <summary>
        /// 默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // flow_no is a column of the outer result, so the newest flow numbers come first when
            // no other sort is given.
            return "flow_no desc";
        }

        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="OperId"></param>
        /// <param name="LoginBranchNo"></param>
        /// <param name="err"></param>
        public void InsertLog(string OperId, string LoginBranchNo, ref string err)
        {
            // A new settings service is created per call. When the open_sysfile_log switch is off,
            // nothing is written and err is left unchanged.
            ISysSettingService syssetingservice = new SysSettingService();
            bool open_sysfile_log = syssetingservice.ShowSysVarId("open_sysfile_log");
            if (!open_sysfile_log)
            {
                return;
            }
            string opertypename = "会员消费查询";
            // Records who exported and from which login branch. The text is passed as a parameter,
            // not spliced into the SQL.
            string description = string.Format("用户{0}，登录机构{1}在" + opertypename + "-会员消费明细进行了导出操作", OperId, LoginBranchNo);
            string modify_type = "U";
            // oper_value is empty, so GetSubString returns it unchanged and modify_values is
            // stored empty.
            string oper_value = "";
            string table_name = "t_rm_vip_info";
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat(@"insert into t_sys_operator_log(
									oper_date,oper_id,computer_name,trans_no,
									branch_no,description,memo,modify_type,modify_values,table_name");
            sql.AppendFormat(") values (");
            sql.Append("@oper_date,@oper_id,@computer_name,@trans_no,@branch_no,@description,@memo,@modify_type,@modify_values,@table_name");
            sql.AppendFormat(") ");

            // On failure the exception text goes into err and the transaction is rolled back. On
            // success err is untouched, so callers detect failure by checking err.
            var tran = this.Repository.Database.BeginTransaction();
            try
            {
                this.Repository.Database.ExecuteSqlCommand(sql.ToString(),
                    new SqlParameter("@oper_date", DateTime.Now),
                    new SqlParameter("@oper_id", OperId ?? ""),
                    new SqlParameter("@computer_name", Environment.MachineName.ToUpper()),
                    new SqlParameter("@trans_no", "会员消费查询-导出"),
                    new SqlParameter("@branch_no", LoginBranchNo ?? ""),
                    new SqlParameter("@description", description),
                    new SqlParameter("@memo", "后台数据库日志"),
                    new SqlParameter("@modify_type", modify_type),
                    new SqlParameter("@modify_values", GetSubString(oper_value, 30)),
                    new SqlParameter("@table_name", table_name));
                tran.Commit();
            }
            catch (Exception e)
            {
                err = e.ToString();
                tran.Rollback();
            }
        }

        private string GetSubString(string str, int length)
        {
            string temp = str;
            int tempLength = 0;
            int tempSubLength = 0;
            for (int i = 0; i < temp.Length; i++)
            {
                // Each character is tested on its own, so the + in the pattern matches one
                // character at a time.
                if (System.Text.RegularExpressions.Regex.IsMatch(temp.Substring(i, 1), @"[\u4e00-\u9fa5]+"))
                {
                    tempLength += 2;
                }
                else
                {
                    tempLength += 1;
                }
                if (tempLength <= length)
                {
                    tempSubLength += 1;
                }
                if (tempLength > length)
                {
                    // The ".." is added after the cut, so the result can be up to two units wider
                    // than length.
                    return temp.Substring(0, tempSubLength) + "..";
                }
            }
            return str;
        }
    }
}
