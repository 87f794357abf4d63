/*
 * Builds the SQL for a report of member-card sales summed by item brand, and the parameter list
 * that goes with it, for the base report service to run. GetSqlString fills a fixed query template
 * with a WHERE clause. That clause comes from the request's conditions, the caller's branch and
 * card-type permissions, and price data authorization. GetParams supplies a SqlParameter for each
 * @name placeholder that GetSqlString adds, so both must test the same conditions in the same way.
 * GetSumSqlString and GetDefaultSort give the totals expression and the default ordering.
 * InsertLog writes an operator log row for an export when system file logging is on, trimming a
 * value through GetSubString.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;


namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Each report row carries one brand code, its name, and the signed quantity and money summed
    /// over the matching sales.
    /// </summary>
    public class RptVipSaleQueryBrandAppService : BaseReportAppService<RptVipSaleQueryBrandDTO>
    {
        /// <summary>
        /// VIP settings service used by GetSqlString to fetch the card-type list that can replace
        /// the branch-based card restriction.
        /// </summary>
        private Domain.Vip.Contract.IVipSettingService _sysVipSet;
        public RptVipSaleQueryBrandAppService()
        {
            _sysVipSet = new Domain.Vip.Implement.VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
                                               string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Sales flow rows (a) are joined to items (b), member cards (d) and the card's branch
            // (bd) through WHERE predicates rather than ON clauses; m is left joined so cards
            // without such a record still count. Rows with sell_way 'B' subtract quantity and
            // money, and 'C' rows add quantity but no money. Example: a sale of 3 units for 30
            // plus a 'B' row of 1 unit for 10 gives sale_qty 2 and sale_money 20.
            string template = @"
SELECT  b.item_brand ,
        dbo.fn_get_brand_name(b.item_brand) AS item_brandname ,
        sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
        sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)
FROM    t_rm_saleflow a with(nolock) left join t_rm_vip_info_spec_mombaby m with(nolock) on m.card_id=a.card_id ,
        t_bd_item_info b with(nolock),
        t_rm_vip_info d with(nolock),
		t_bd_branch_info as bd with(nolock)
{0}
GROUP BY b.item_brand";

            StringBuilder where = new StringBuilder();

            StringBuilder whereOut = new StringBuilder();


            // An optional filter is added only when its key exists and its trimmed text is
            // non-empty; GetParams uses the same test, so no placeholder appears without its
            // parameter. A present key must hold a string, since a JSON null would reach Trim as
            // null.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.oper_date <= @endDate ");
            }

            where.Append(" AND d.card_id = a.card_id");

            where.Append(" AND b.item_no = a.item_no");
            where.Append(" AND bd.branch_no = d.branch_no");
            // Card, branch, item, operator and salesman filters use LIKE with a trailing % added
            // in GetParams, so they match by prefix: branch_no '01' also matches '0101'.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND d.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND d.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                where.Append(" AND d.card_type LIKE @card_type");
            }
            // branch_no filters the branch where the sale happened, while vipbranch_no below
            // filters the branch the card belongs to.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND d.branch_no LIKE @vipbranch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Setting brand_one_level_6bit '1' means an exact brand match, anything else a
                // prefix LIKE; GetParams reads the same setting to decide whether to append %, so
                // both places must change together.
                if (_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true).Equals("1"))
                {
                    where.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    where.Append(" AND b.item_brand like @item_brand");
                }
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                where.Append(" AND (a.sale_man LIKE @sale_man)");
            }
            // Keeps sales whose branch has a branch class starting with the given prefix.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
            }

            // Any filter on m drops sales whose card has no mother-baby record, because
            // comparisons with the NULLs from the left join are never true.
            if (conditions.ContainsKey("start_babybirth") && !string.IsNullOrEmpty(conditions["start_babybirth"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.baby_birthday >=@start_babybirth");
            }
            if (conditions.ContainsKey("end_babybirth") && !string.IsNullOrEmpty(conditions["end_babybirth"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.baby_birthday <=@end_babybirth");
            }
            if (conditions.ContainsKey("start_edc") && !string.IsNullOrEmpty(conditions["start_edc"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.pre_birthdate >=@start_edc");
            }
            if (conditions.ContainsKey("end_edc") && !string.IsNullOrEmpty(conditions["end_edc"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.pre_birthdate <=@end_edc");
            }

            // Operator 1001 skips every branch and card-type restriction below; all other
            // operators get them.
            if (currentOperId != "1001")
            { //门店的数据权限
                // Comma-separated list of branches the operator may see, placed directly into IN
                // (...) or = comparisons below; where the code checks for an empty list it adds
                // AND 1=2 instead.
                string grantBranchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);


                // With sale_flag true, only cards whose sale_id equals the supplied sale_id
                // qualify, with single quotes doubled for the literal. A missing sale_id gives
                // sale_id = '', and none of the card rules in the else branch are added.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>() == true)
                {
                    where.AppendFormat(" and( d.sale_id = '{0}' ) ", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString().Replace("'", "''") : "");
                }

                else
                {
                    // When this card-type list is non-empty, it takes the place of the
                    // branch-based card restriction in both branches below.
                    string IsVipManageByActive = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                    // A 0000 login without area login adds no card restriction in this block.
                    if (currentBranchNo == "0000" && isAreaLogin == true)
                    { //用户是0000登录时，看不到其他机构卡
                        // The || short-circuits, so IsVipOnly is read only when
                        // vip_otherbranch_qty is not '0', and then the key must exist.
                        if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                        {
                            if (!string.IsNullOrEmpty(IsVipManageByActive))
                            {
                                where.Append(" and d.card_type in (" + IsVipManageByActive + ") ");
                            }
                            else
                            {
                                // Without a card-type list, the first four characters of the
                                // sale's branch must be in the grant list; an empty list returns
                                // nothing.
                                if (!string.IsNullOrEmpty(grantBranchStr))
                                    where.Append(" AND left(a.branch_no,4) IN(" + grantBranchStr + ")");
                                else
                                    where.Append(" AND 1=2");
                            }
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        // For other branches, cards are limited by card type if a list exists,
                        // otherwise by the card's branch according to currentBranchTradeType and
                        // IsVipOnly, which must be present on this path.
                        if (!string.IsNullOrEmpty(IsVipManageByActive))
                        {
                            where.Append(" and d.card_type in (" + IsVipManageByActive + ") ");
                        }
                        else
                        {
                            //连锁总部权限
                            if (currentBranchTradeType == "1")
                            {
                                // Trade type '1' allows cards from branches whose header is the
                                // granted branch, or the granted branch itself when it has trade
                                // type '1'. With IsVipOnly '0', cards of branches flagged
                                // isviponly '0' also qualify. The = comparisons treat
                                // grantBranchStr as one value.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    where.Append(" AND ( bd.isviponly='0' or d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchStr + " or (trade_type = '1' and branch_no =" + grantBranchStr + ") ) )");
                                }
                                else
                                {
                                    where.Append(" AND d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchStr + " or (trade_type = '1' and branch_no =" + grantBranchStr + ") )");
                                }
                            }
                            else
                            {
                                // Other trade types with IsVipOnly '0' allow only cards whose
                                // branch has isviponly '0'; otherwise they allow cards from
                                // branches flagged '1' that are also in the granted list.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    where.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    where.Append(" AND bd.isviponly='1'");
                                    where.Append(" AND d.branch_no IN(" + grantBranchStr + ")");
                                }
                            }
                        }
                    }
                }
                // Apart from the card rules above, the sale's branch is restricted in every case
                // except a 0000 login without area login. left(a.branch_no,4) compares only the
                // first four characters of the sale branch with the allowed codes.
                if (!(currentBranchNo == "0000" && isAreaLogin == false))
                {
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantBranchStr))
                        {
                            // For a header branch, the allowed set is its child branches plus
                            // itself when it has trade type '1'; for any other branch it is the
                            // grant list itself. An empty grant list yields AND 1=2, an empty
                            // report.
                            if (IsBranchHeader(currentBranchNo))
                                where.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchStr + " or (trade_type = '1' and branch_no =" + grantBranchStr + ") )");
                            else
                                where.Append(" AND left(a.branch_no,4) IN(" + grantBranchStr + ")");
                        }
                        else
                        {
                            where.Append(" AND 1=2");
                        }
                    }
                }
            }

            // When price data authorization is on but no data right is configured, AND 1=2 empties
            // the report; when it is off, no item restriction is added.
            var usePriceDataAuthorization = this.UsePriceDataAuthorization();

            Domain.Admin.Contract.DataRightType dataRight = default(Domain.Admin.Contract.DataRightType);
            string grantSession = null;
            // CheckDataGrant reports through out parameters which kind of right applies and
            // grantSession, a list placed into the IN (...) clauses below.
            var isSetDataRight = base.CheckDataGrant(currentOperId, out dataRight, out grantSession);

            if (usePriceDataAuthorization)
            {
                if (isSetDataRight)
                {
                    // Only company and item rights add a clause; any other kind adds nothing here.
                    if (dataRight == Domain.Admin.Contract.DataRightType.company)
                    {
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // With brand_one_level_6bit '1', brand codes must be in the list exactly.
                        // Otherwise a brand qualifies when its first one or two characters are
                        // listed, so a granted '1' covers brands '1', '12' and '123'.
                        if (brand_one_level_6bit == "1")
                        {
                            where.AppendFormat(" AND (b.item_brand IN({0})) ", grantSession);
                        }
                        else
                        {
                            where.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", grantSession);
                        }
                    }
                    else if (dataRight == Domain.Admin.Contract.DataRightType.item)
                    {
                        where.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", grantSession);
                    }
                }
                else
                {
                    where.Append(" AND 1=2");
                }
            }

            // Since the join predicates are always appended, this always produces ' WHERE 1=1 AND
            // ...'; the 1=1 lets every clause begin with AND.
            string whereStr = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            string whereOutStr = whereOut.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereOut.ToString()) : "";


            // The WHERE text goes into {0} of the template, between the FROM list and GROUP BY.
            string sqlString = string.Format(template, whereStr, whereOutStr);

            return sqlString;

        }

        /// <summary>
        /// Sums the per-brand quantity and money columns of the grouped result into overall totals.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// Creates one SqlParameter for each placeholder GetSqlString adds, under the same key and
        /// non-empty tests. time is an optional cut-off used only for the end date.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If conversion yields no value, the fixed lower bound below is used, so the
                // placeholder still has a parameter.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    beginTime = beginDate.Value;
                parameterList.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // If conversion yields no value, the bound stays at the fixed far-future default.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, when time is supplied, uses that time as the
                    // upper bound. Any other end date is moved to 23:59:59 of that day so the
                    // whole day counts: an end date D at midnight becomes D 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                parameterList.Add(new SqlParameter("@endDate", endTime));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE in GetSqlString into a prefix match.
                parameterList.Add(new SqlParameter("@branch_no", (conditions["branch_no"].ToObject<string>().Trim() + "%")));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                parameterList.Add(new SqlParameter("@vipbranch_no", (conditions["vipbranch_no"].ToObject<string>().Trim() + "%")));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // item_no is sent as VarChar(40), and the appended % counts toward those 40
                // characters when the value is sent.
                SqlParameter param = new SqlParameter("@item_no", SqlDbType.VarChar, 40);
                param.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                parameterList.Add(param);
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameterList.Add(new SqlParameter("@item_clsno", (conditions["item_clsno"].ToObject<string>().Trim() + "%")));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Reads the same setting as GetSqlString: the plain value for '=', the value plus
                // % for LIKE. The two reads must agree, or the exact match would look for a
                // literal %.
                if (_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true).Equals("1"))
                {
                    parameterList.Add(new SqlParameter("@item_brand", (conditions["item_brand"].ToObject<string>().Trim())));
                }
                else
                {
                    parameterList.Add(new SqlParameter("@item_brand", (conditions["item_brand"].ToObject<string>().Trim() + "%")));
                }
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameterList.Add(new SqlParameter("@oper_id", (conditions["oper_id"].ToObject<string>().Trim() + "%")));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parameterList.Add(new SqlParameter("@sale_man", (conditions["sale_man"].ToObject<string>().Trim() + "%")));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // card_no and card_id are VarChar(20), with the appended % inside that
                // 20-character size.
                SqlParameter param = new SqlParameter("@card_no", SqlDbType.VarChar, 20);
                param.Value = conditions["card_no"].ToObject<string>().Trim() + "%";
                parameterList.Add(param);
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                SqlParameter param = new SqlParameter("@card_id", SqlDbType.VarChar, 20);
                param.Value = conditions["card_id"].ToObject<string>().Trim() + "%";
                parameterList.Add(param);
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parameterList.Add(new SqlParameter("@card_type", (conditions["card_type"].ToObject<string>().Trim() + "%")));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameterList.Add(new SqlParameter("@branch_clsno", (conditions["branch_clsno"].ToObject<string>().Trim() + "%")));
            }

            if (conditions.ContainsKey("start_babybirth") && !string.IsNullOrEmpty(conditions["start_babybirth"].ToObject<string>().Trim()))
            {
                // Baby birthday and expected-date bounds follow the sale-date pattern: the start
                // is used as given and the end is moved to 23:59:59, with fixed outer bounds when
                // conversion gives no value. Unlike endDate, no cut-off time applies.
                DateTime? start_babybirth = conditions["start_babybirth"].ToObject<DateTime?>();
                DateTime start_babybirthTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (start_babybirth.HasValue)
                    start_babybirthTime = start_babybirth.Value;
                parameterList.Add(new SqlParameter("@start_babybirth", start_babybirthTime));
            }
            if (conditions.ContainsKey("end_babybirth") && !string.IsNullOrEmpty(conditions["end_babybirth"].ToObject<string>().Trim()))
            {
                DateTime? end_babybirth = conditions["end_babybirth"].ToObject<DateTime?>();
                DateTime end_babybirthTime = new DateTime(9999, 1, 1, 0, 0, 0);

                if (end_babybirth.HasValue)
                {
                    end_babybirthTime = end_babybirth.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }

                parameterList.Add(new SqlParameter("@end_babybirth", end_babybirthTime));
            }
            if (conditions.ContainsKey("start_edc") && !string.IsNullOrEmpty(conditions["start_edc"].ToObject<string>().Trim()))
            {
                DateTime? start_edc = conditions["start_edc"].ToObject<DateTime?>();
                DateTime start_edcTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (start_edc.HasValue)
                    start_edcTime = start_edc.Value;
                parameterList.Add(new SqlParameter("@start_edc", start_edcTime));
            }
            if (conditions.ContainsKey("end_edc") && !string.IsNullOrEmpty(conditions["end_edc"].ToObject<string>().Trim()))
            {
                DateTime? end_edc = conditions["end_edc"].ToObject<DateTime?>();
                DateTime end_edcTime = new DateTime(9999, 1, 1, 0, 0, 0);

                if (end_edc.HasValue)
                {
                    end_edcTime = end_edc.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }

                parameterList.Add(new SqlParameter("@end_edc", end_edcTime));
            }
            return parameterList;
        }

        /// <summary>
        /// Default ordering of the grouped rows is by ascending brand code.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_brand asc";
        }

        /// <summary>
        /// Writes one operator log row for an export of this report, only when the open_sysfile_log
        /// setting is on. Failures do not throw: err receives the exception text and the
        /// transaction is rolled back. On success, err keeps the value passed in.
        /// </summary>
        public void InsertLog(string OperId, string LoginBranchNo, ref string err)
        {
            Domain.Admin.Contract.ISysSettingService setService = new Domain.Admin.Implement.SysSettingService();
            bool open_sysfile_log = setService.ShowSysVarId("open_sysfile_log");
            if (!open_sysfile_log)
                return;

            string mod_menu_name = "会员消费查询";
            string description = String.Format("用户{0}，登录机构{1}在会员消费查询-品牌汇总进行了导出操作", OperId, LoginBranchNo);
            string modify_type = "U";
            string modify_values = "";
            string table_name = "t_rm_vip_info";


            StringBuilder log_sql = new StringBuilder();

            // The ten column names must stay in the order of the ten values passed to
            // ExecuteSqlCommand. Entity Framework turns the {0}..{9} markers into command
            // parameters, so the values are not pasted into the SQL text.
            log_sql.AppendFormat(@"insert into t_sys_operator_log(
									oper_date,oper_id,computer_name,trans_no,
									branch_no,description,memo,modify_type,modify_values,table_name");
            log_sql.AppendFormat(") values (");

            log_sql.Append("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}");
            log_sql.AppendFormat(") ");
            var scope1 = Repository.Database.BeginTransaction();
            try
            {
                // Values in column order are the local time, operator, upper-cased machine name, a
                // fixed transaction label, login branch, the description above, a fixed memo, 'U',
                // the trimmed modify_values and the table name; a null operator or branch is
                // stored as an empty string.
                Repository.Database.ExecuteSqlCommand(log_sql.ToString(),
                   System.DateTime.Now, OperId ?? "", System.Environment.MachineName.ToUpper(), "会员消费查询-导出",
                   LoginBranchNo ?? "", description, "后台数据库日志", "U", GetSubString(modify_values, 30), table_name
                   );
                scope1.Commit();
            }
            catch (Exception ex)
            {
                err = ex.ToString();
                scope1.Rollback();
            }
        }

        /// <summary>
        /// Cuts str so its width fits length, counting each CJK ideograph in U+4E00–U+9FA5 as 2 and
        /// any other character as 1, and appends .. when it cuts; j counts the characters that
        /// still fit. Example with length 30: 'abc' is returned unchanged. Sixteen ideographs reach
        /// width 30 after 15, and the 16th makes 32, so the first 15 plus '..' are returned. An
        /// empty string comes back empty.
        /// </summary>
        private string GetSubString(string str, int length)
        {
            string temp = str;
            int clength = 0, j = 0;
            for (int i = 0; i < temp.Length; i++)
            {
                if (Regex.IsMatch(temp.Substring(i, 1), "[\\u4e00-\\u9fa5]+"))
                    clength += 2;
                else
                    clength++;
                if (clength <= length) j++;
                if (clength > length)
                    return temp.Substring(0, j) + "..";
            }
            return temp;
        }
    }
}
