/*
 * Builds a report of sales-flow totals per member and per sale, counting only t_rm_saleflow lines
 * with spec_flag 'VPS'. GetSqlString first works on individual sale lines in an inner query,
 * joining them to member, item and member-branch rows. It filters those lines by the optional
 * conditions, the operator's branch rights and price-data authorization, then groups them by
 * member, flow_no and oper_date. An outer WHERE then filters the grouped totals by money range.
 * GetParams supplies the values for the named placeholders. GetSumSqlString and GetDefaultSort
 * give the base report class its totals columns and its ordering, with the largest sale_money
 * first.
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
    /// 会员营销明细查询
    /// </summary>
    public class RptVipPlusSaleVipDetailAppService : BaseReportAppService<RptVipPlusSaleVipDetailDTO>
    {

        /// <summary>
        /// Returns the card types an operator may see when VIP management by area is active. A
        /// non-empty result replaces the member-branch rules in GetSqlString, but not the
        /// selling-branch rule added after them.
        /// </summary>
        private IVipSettingService _sysVipSet;

        /// <summary>
        /// Creates its own VipSettingService, so no setting service is passed in from outside.
        /// </summary>
        public RptVipPlusSaleVipDetailAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 获取查询sql
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前登录用户</param>
        /// <param name="currentBranchNo">当前登录门店</param>
        /// <param name="currentBranchTradeType">当前门店的交易类型 0-总部，1-门店，2-配货中心</param>
        /// <param name="isAreaLogin">是否是使用区域账号登录</param>
        /// <param name="currentAreaNo">当前区域账号登录的区域编号</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query aa produces one row per member and sale (flow_no with oper_date). A
            // 'C' line adds no money; a 'B' line subtracts both money and quantity; any other
            // sell_way adds both. For example, lines of 30 ('A') and 10 ('B') in one flow give
            // sale_money 20. A 'C' line adds 0 money but still adds its quantity to sale_qty.
            // oper_dtdate is the member record's own oper_date, separate from the sale's
            // oper_date.
            string sql_tmp = @"
 SELECT card_type ,
        type_name ,
        oper_date,
        sale_money ,
        sale_qty ,
        card_id ,
        card_no ,
        vip_name ,
        birthday ,
        vip_add ,
        vip_tel ,
        mobile ,
        oper_name ,
        flow_no,
        branch_name,
        oper_dtdate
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
                    c.mobile ,
                    dbo.fn_get_oper_name(c.oper_id) AS oper_name,
                    dbo.fn_get_branch_name(c.branch_no) AS branch_name,
                    c.oper_date as oper_dtdate
          FROM      t_rm_saleflow a ,
                    t_rm_vip_info c ,
                    t_bd_item_info b,
					t_bd_branch_info as bd 
                    {0}
          GROUP BY  c.card_type ,
                    c.card_id ,
                    c.card_no ,
                    c.vip_name ,
                    c.birthday ,
                    c.vip_add ,
                    c.vip_tel ,
                    c.mobile ,
                    c.oper_id ,
                    a.flow_no,
                    a.oper_date,
                    c.branch_no,
                    c.oper_date
        ) aa
{1}";
            // sb fills the inner WHERE ({0}) and filters individual sale lines. sbHaving fills the
            // outer WHERE ({1}) and filters the grouped totals.
            StringBuilder sb = new StringBuilder();
            StringBuilder sbHaving = new StringBuilder();
            // Only sale lines whose spec_flag is 'VPS' are counted.
            sb.Append(" AND a.spec_flag='VPS' ");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both date bounds are inclusive and apply to the sale line's a.oper_date.
                sb.Append(@" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND a.oper_date <= @endDate ");
            }
            // These three conditions are the join rules for the comma-separated FROM list, so they
            // are appended unconditionally. Without them every sale line would be paired with
            // every member, item and branch row.
            sb.Append(" AND c.card_id = a.card_id");
            sb.Append(" AND b.item_no = a.item_no");
            // bd is the member's home branch (c.branch_no), not the selling branch. The isviponly
            // checks below therefore test the member's branch record.
            sb.Append(" AND bd.branch_no = c.branch_no");
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND c.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND c.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND c.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no filters the selling branch (a.branch_no). vipbranch_no below filters
                // the member's branch (c.branch_no).
                sb.Append(@" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND c.branch_no LIKE @vipbranch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND b.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND a.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND (a.sale_man LIKE @sale_man)");
            }
            // Money limits compare against the summed sale_money, so they go into the outer WHERE
            // on aa. An empty value or 0 means no limit. For example, a min_money of 100 keeps
            // only sales whose net total is at least 100.
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim())
                        && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                sbHaving.Append(@" AND aa.sale_money >=@min_money");
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim())
                        && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                sbHaving.Append(@" AND aa.sale_money <=@max_money");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND c.mobile LIKE @mobile");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // The subquery is correlated to a.branch_no, so it only asks whether the selling
                // branch has a class number starting with the given text.
                sb.Append(@" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
            }
            ///当前操作员不是系统管理员,需要根据操作员的数据权限进行筛选
            if (currentOperId != "1001")
            {
                // grantBranch is the operator's permitted branch list from the base class. Its
                // text is placed into the SQL exactly as returned, so it must already be valid SQL
                // list syntax.
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag on, only members whose salesman equals @sale_id remain, and the
                // member-branch rules below are skipped. The selling-branch rule after them still
                // applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sb.Append(@" and( c.sale_id = @sale_id ) ");
                }
                else
                {
                    // Area-managed card types take priority. When this list is non-empty, only
                    // those member card types are shown and no member-branch rule is added.
                    string card_type = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(card_type))
                        {
                            sb.Append(" and c.card_type in (" + card_type + ") ");
                        }
                        else
                        {
                            // An area account at branch 0000 sees members whose branch code starts
                            // with a granted branch. An empty grant list gives 1=2 and therefore
                            // no rows.
                            if (!string.IsNullOrEmpty(grantBranch))
                                sb.Append(" AND left(c.branch_no,4) IN(" + grantBranch + ")");
                            else
                                sb.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(card_type))
                        {
                            sb.Append(" and c.card_type in (" + card_type + ") ");
                        }
                        else
                        {
                            // Trade type 1 is a store, per the parameter docs. On this path
                            // conditions must contain IsVipOnly, because it is read without a
                            // ContainsKey check.
                            if (currentBranchTradeType == "1")
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // IsVipOnly 0 also admits members of branches marked
                                    // isviponly='0'. The other members must belong to a branch
                                    // whose header is grantBranch, or to the store grantBranch
                                    // itself.
                                    sb.Append(" AND ( bd.isviponly='0' or c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = "
                                        + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                }
                                else
                                {
                                    sb.Append(" AND c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = "
                                        + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                                }
                            }
                            else
                            {
                                // For other trade types, IsVipOnly 0 shows only members of
                                // branches marked isviponly='0'. Any other value requires
                                // isviponly='1' and a member branch in grantBranch.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sb.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    sb.Append(" AND bd.isviponly='1'");
                                    sb.Append(" AND c.branch_no IN(" + grantBranch + ")");
                                }
                            }
                        }
                    }
                }
                // This rule restricts the selling branch and is added on top of the member rules
                // above. It applies to any branch other than 0000 and to area accounts at 0000,
                // even when sale_flag is on.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // The system value vip_otherbranch_qty is read with a default of "0". When it
                    // is "0", or IsVipOnly is "1", only sales made at granted branches count,
                    // judged by the first four characters of a.branch_no. That path also requires
                    // IsVipOnly to be present in conditions.
                    string qty0 = base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true);
                    if (qty0 == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            // A branch header sees sales from every branch whose header is
                            // grantBranch, plus the store grantBranch itself. Any other branch
                            // sees only its granted list.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                sb.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                            else
                            {
                                sb.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                            }
                        }
                        else
                        {
                            // An empty grant list adds 1=2, so no sale lines match.
                            sb.Append(" AND 1=2");
                        }
                    }
                }
            }
            ///判断当前登录账户是否使用了数据授权的行为，如果使用了，则需要根据权限组加上数据范围
            bool usePriceDataAuth = UsePriceDataAuthorization();
            DataRightType dataRightType = default(DataRightType);
            string dataRangeScope = null;
            // CheckDataGrant always runs, but its outputs are used only when price-data
            // authorization is on. A false result then adds 1=2, so nothing is shown.
            bool checkFlag = CheckDataGrant(currentOperId, out dataRightType, out dataRangeScope);
            if (usePriceDataAuth)
            {
                if (checkFlag)
                {
                    // For brand scope, brand_one_level_6bit set to "1" requires an exact brand
                    // match. Otherwise a brand matches when its first one or two characters are in
                    // the scope. Category scope compares the first one or two characters of
                    // item_clsno. Other right types add no condition. dataRangeScope is inserted
                    // exactly as returned, so it must already be valid SQL list text.
                    if (dataRightType == DataRightType.Brand)
                    {
                        string brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);//“品牌是否全部一级”为1：是  0：否
                        if (brand_one_level_6bit == "1")
                        {
                            sb.AppendFormat(" AND (b.item_brand IN({0})) ", dataRangeScope);
                        }
                        else
                            sb.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRangeScope);
                    }
                    else if (dataRightType == DataRightType.Category)
                        sb.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRangeScope);
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }

            // sb always holds the join conditions, so the inner WHERE is always written. The outer
            // WHERE appears only when a money limit was given; otherwise {1} is left empty.
            string where_clauses = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            string having_clauses = sbHaving.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbHaving.ToString()) : "";
            string sql_string = string.Format(sql_tmp, where_clauses,having_clauses);

            return sql_string;
        }


        /// <summary>
        /// 获取合计行
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals over the report rows, using the sale_money and sale_qty values already signed
            // by sell_way inside aa.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // A placeholder that GetSqlString writes needs the matching parameter from this
            // method, so the key tests here follow the ones used there.
            List<SqlParameter> spList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank value that converts to null falls back to the fixed early date
                // below, so the lower bound then filters nothing.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) beginDateTime = beginDate.Value;
                spList.Add(new SqlParameter("@beginDate", beginDateTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // When the end day is today or later and time was passed, time is the upper limit.
                // Otherwise the day runs to 23:59:59. For example, an end day of yesterday becomes
                // yesterday at 23:59:59. A null conversion keeps the far-future fallback.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDateTime = time.Value;
                    }
                    else
                        endDateTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                spList.Add(new SqlParameter("@endDate", endDateTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Text filters become prefix patterns. A branch_no of 01 is sent as 01%, which
                // matches every selling branch starting with 01.
                spList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                spList.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                spList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                spList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                spList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                spList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                spList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                spList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                spList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim() + "%"))
            {
                spList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim())
                    && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                // Money limits are converted to decimal and skipped when blank or "0", which
                // matches when GetSqlString writes the outer WHERE condition.
                spList.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim())
                    && conditions["max_money"].ToObject<string>().Trim()!="0")
            {
                spList.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                spList.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                spList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // The salesman value is passed as given, with no wildcard. It becomes an empty
                // string when sale_id is missing. The SQL compares it with =.
                spList.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }
            return spList;
        }

        /// <summary>
        /// 获取默认排序规则
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Ordering used when the caller gives no sort: the largest net sale total comes first.
            return @"sale_money desc";
        }
    }
}
