/*
 * Builds the member sales analysis report: one SQL statement that groups each member's consumption
 * rows into a total spend, a visit count and the days since the last visit, plus the parameter
 * list that goes with it. GetSqlString and GetParams read the same condition keys with the same
 * emptiness tests, so every @name placed in the SQL has a matching parameter, and the two methods
 * must be changed together. Row filters go into an inner WHERE that runs before grouping. Filters
 * on totals and on baby dates go into an outer WHERE that runs after it. For operators other than
 * 1001, extra clauses narrow rows to the card types or branches the operator is granted, and
 * GetSumSqlString and GetDefaultSort supply the total columns and the sort order.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员销售分析
    /// </summary>
    public class RptVipSaleAnalysisAppService : BaseReportAppService<RptVipSaleAnalysisDTO>
    {
        /// <summary>
        /// Supplies the operator's member-management scope, whose result is pasted into the
        /// card_type IN list in GetSqlString.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipSaleAnalysisAppService()
        {
            // A concrete VipSettingService is built here, and the private field has no setter, so
            // the report cannot be given a different IVipSettingService.
            this._sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// Fills the template's two placeholders: {0} gets the per-row WHERE of the inner query and
        /// {1} gets the WHERE applied to grouped rows. Each appended fragment begins with AND so it
        /// can follow the fixed 1=1 start. The operator, branch, trade type and area arguments are
        /// used only to add access-scope clauses.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,string currentOperId,string currentBranchNo,string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {

            // The inner query groups consumption rows per member, and per
            // baby_birthday/pre_birthdate pair from the left join. sale_money is the SUM of
            // sale_amount, sale_count is the COUNT of non-null flow_no, and day_notconsume is the
            // number of days from the latest ope_date to now. Because the date filter sits in the
            // inner WHERE, the latest ope_date is the latest within the chosen range: a member
            // whose last visit in range was 10 days ago shows 10, even with later visits after
            // endDate.
            const string sqlTemplate = @"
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
        --oper_name,
        --sale_name,
        branch_name,
        baby_birthday,
        pre_birthdate 
 FROM   ( SELECT    c.card_type ,
                    type_name = dbo.fn_get_card_type_name(c.card_type) ,
                    SUM(a.sale_amount) AS sale_money ,
                    count(a.flow_no) AS sale_count ,
                    datediff(day,max(a.ope_date),getdate()) AS day_notconsume ,
                    c.card_id ,
                    c.card_no ,
                    c.vip_name ,
                    c.birthday ,
                    c.vip_add ,
                    c.vip_tel ,
                    c.mobile,c.oper_date as vip_date,
                    dbo.fn_get_oper_name(c.oper_id) AS oper_name,
                    --d.sale_name,
                    dbo.fn_get_branch_name(c.branch_no) AS branch_name,
					m.baby_birthday,
					m.pre_birthdate 
          FROM      t_rm_vip_acclist a  with(nolock)                  
                    join t_rm_vip_info c   with(nolock) on c.card_id = a.card_id
                    --join t_bd_item_info b  with(nolock) on b.item_no = a.item_no
					join t_bd_branch_info bd  with(nolock) on bd.branch_no = c.branch_no 
                    --left join t_rm_saleman d  with(nolock) on d.sale_id = c.sale_id
                    left join t_rm_vip_info_spec_mombaby m  with(nolock) on m.card_id = a.card_id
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
                    --d.sale_name,
                    c.branch_no,
					m.baby_birthday,
					m.pre_birthdate,
					branch_name
        ) aa
{1}";
            // Collects row conditions for the inner WHERE, which are tested against single
            // consumption rows before grouping.
            StringBuilder sbWhere = new StringBuilder();
            // Collects conditions on aa columns; totals such as sale_money and sale_count only
            // exist after GROUP BY, so they can only be tested in the outer query.
            StringBuilder sbWhere1 = new StringBuilder();

            #region 查询条件 时间
        
            // Each condition is added only when its key exists and its trimmed text is non-empty,
            // and GetParams repeats the same test, so a placeholder and its parameter always
            // appear together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The bound is inclusive; GetParams widens a past end date to the last second of
                // that day so the whole day is kept.
                sbWhere.Append(" AND a.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The LIKE filters receive a trailing % in GetParams, which makes them prefix
                // matches: card_id 12 matches 12, 120 and 1299.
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
                // branch_no filters the branch of the consumption row (a), while vipbranch_no
                // below filters the member's issuing branch (c).
                sbWhere.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.branch_no LIKE @vipbranch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_id LIKE @oper_id");
            }
            // A value of exactly "0" means no bound for the amount and count limits, but "0.00" is
            // not equal to "0" and does add a bound. The text must also convert to decimal, or to
            // int for the counts, when GetParams builds the parameter.
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                sbWhere1.Append(" AND aa.sale_money >=@min_money");
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                sbWhere1.Append(" AND aa.sale_money <=@max_money");
            }
            if (conditions.ContainsKey("min_count") && !string.IsNullOrEmpty(conditions["min_count"].ToObject<string>().Trim()) && conditions["min_count"].ToObject<string>().Trim() != "0")
            {
                sbWhere1.Append(" AND aa.sale_count >=@min_count");
            }
            if (conditions.ContainsKey("max_count") && !string.IsNullOrEmpty(conditions["max_count"].ToObject<string>().Trim()) && conditions["max_count"].ToObject<string>().Trim() != "0")
            {
                sbWhere1.Append(" AND aa.sale_count <=@max_count");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                // Prefix match on the mobile number, using the same trailing-% rule as the card
                // filters.
                sbWhere.Append(" AND c.mobile LIKE @mobile");
            }
            //绑定大类
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Keeps rows whose sale branch has a class number starting with branch_clsno; the
                // subquery is correlated on a.branch_no.
                sbWhere.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
            }
            if (conditions.ContainsKey("start_babybirth") && !string.IsNullOrEmpty(conditions["start_babybirth"].ToObject<string>().Trim()))
            {
                // Baby birthday and due date filters go to the outer query and compare against the
                // values carried through the grouping.
                sbWhere1.Append(" AND aa.baby_birthday >=@start_babybirth");
            }
            if (conditions.ContainsKey("end_babybirth") && !string.IsNullOrEmpty(conditions["end_babybirth"].ToObject<string>().Trim()))
            {
                sbWhere1.Append(" AND aa.baby_birthday <=@end_babybirth");
            }
            if (conditions.ContainsKey("start_edc") && !string.IsNullOrEmpty(conditions["start_edc"].ToObject<string>().Trim()))
            {
                sbWhere1.Append(" AND aa.pre_birthdate >=@start_edc");
            }
            if (conditions.ContainsKey("end_edc") && !string.IsNullOrEmpty(conditions["end_edc"].ToObject<string>().Trim()))
            {
                sbWhere1.Append(" AND aa.pre_birthdate <=@end_edc");
            }
            #endregion

            // Operator 1001 skips every scope clause below and sees all rows the other filters
            // allow.
            if (currentOperId != "1001")
            {
                // Granted branch list from the base class. It is pasted as text into IN (...)
                // lists and equality tests, so its contents become part of the SQL.
                string ShopManCls_No = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);//营业员职权范围
                // With sale_flag set, the member scope is just c.sale_id = @sale_id and the
                // card-type and branch rules of the else branch are skipped, though the
                // sale-branch check further down can still apply.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbWhere.Append(" and( c.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result is inserted into card_type IN (...) and then takes the
                    // place of the branch-based member scope.
                    string strVipManager_forms = this._sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);//会员管理范围
                    // Matches branch 0000 with area login. Branch 0000 without area login matches
                    // neither this test nor the next, so it gets no member scope here.
                    if (currentBranchNo == "0000" && isAreaLogin)//总部用户总部登陆
                    {
                        //根据会员管理范围和营业员职权范围确定数据范围
                        if (!string.IsNullOrEmpty(strVipManager_forms))
                        {
                            sbWhere.Append(" and c.card_type in (" + strVipManager_forms + ") ");
                        }
                        else
                        {
                            // Without a card-type scope, members are limited by the first four
                            // characters of their issuing branch; an empty grant list adds 1=2,
                            // which returns no rows.
                            if (!string.IsNullOrEmpty(ShopManCls_No))
                                sbWhere.Append(" AND left(c.branch_no,4) IN(" + ShopManCls_No + ")");
                            else
                                sbWhere.Append(" AND 1=2"); //针对查询所有会员权限控制
                        }
                    }
                    else if (currentBranchNo != "0000")//门店用户门店登陆
                    {
                        if (!string.IsNullOrEmpty(strVipManager_forms))
                        {
                            // Same card-type scope as in the head-office case whenever the
                            // operator has one.
                            sbWhere.Append(" and c.card_type in (" + strVipManager_forms + ") ");
                        }
                        else
                        {
                            // Trade type 1: the member's issuing branch must be one headed by this
                            // branch, or this branch itself when its trade type is 1.
                            if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly is indexed without ContainsKey, so on this path the
                                // key must be present or a KeyNotFoundException is thrown. With
                                // IsVipOnly 0, members of any branch flagged isviponly='0' are
                                // also included.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sbWhere.Append(" AND ( bd.isviponly='0' or c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + ShopManCls_No + " or (trade_type = '1' and branch_no =" + ShopManCls_No + ") ) )");
                                }
                                else
                                {
                                    sbWhere.Append(" AND c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + ShopManCls_No + " or (trade_type = '1' and branch_no =" + ShopManCls_No + ") )");
                                }
                            }
                            else
                            {
                                // Other trade types: IsVipOnly 0 shows members of branches not
                                // flagged vip-only. Otherwise the two clauses below combine, and
                                // members must come from a granted branch that is flagged
                                // vip-only.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sbWhere.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    sbWhere.Append(" AND bd.isviponly='1'");//新增门店只能看专属本店的会员
                                    sbWhere.Append(" AND c.branch_no IN(" + ShopManCls_No + ")");
                                }

                            }
                        }
                    }
                }

                // True for every login except branch 0000 without area login. The clause added
                // here restricts the sale branch (a.branch_no) on top of any member scope set
                // above.
                if ((currentBranchNo != "0000") || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // Applies when the system value vip_otherbranch_qty is "0" or IsVipOnly is 1.
                    // The || stops early, so IsVipOnly is read here only when that setting is not
                    // "0".
                    if (this.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")//跨店无权查看仅查询出自己有权限的门店
                    {
                        if (!string.IsNullOrEmpty(ShopManCls_No))
                        {
                            // A branch header sees sales from itself and the branches it heads;
                            // other branches see only their granted list. Both compare the first
                            // four characters of a.branch_no.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                sbWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + ShopManCls_No + " or (trade_type = '1' and branch_no =" + ShopManCls_No + ") )");
                            }
                            else
                            {
                                sbWhere.Append(" AND left(a.branch_no,4) IN(" + ShopManCls_No + ")");
                            }
                        }
                        else
                        {
                            // No granted branches while this restriction is active means no rows.
                            sbWhere.Append(" AND 1=2");
                        }
                    }
                }


            }

            // The row filter always starts with the oper_type/oper_des condition, which stays
            // even when no row filter was added.
            string _where = string.Format(" WHERE 1=1 and (a.oper_type='0' or (a.oper_type='2' and a.oper_des='会员消费积分')) {0}", sbWhere.ToString());
            // The outer WHERE is left out entirely when no total or baby-date filter was added, so
            // {1} becomes empty.
            string _where1 = sbWhere1.Length>0?string.Format(" WHERE 1=1 {0}",sbWhere1.ToString()):"";
            // Example: operator 1001 with only branch_no and min_money set gives the inner WHERE
            // 1=1 and (oper_type test) AND a.branch_no LIKE @branch_no, and the outer WHERE 1=1
            // AND aa.sale_money >=@min_money.
            string sql = string.Format(sqlTemplate, _where,_where1);

            return sql;
        
        }

        /// <summary>
        /// 总计的SQL语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Sums the two numeric report columns and keeps their column names as aliases; the
            // other columns are text or dates and have no total.
            string sql = @"SUM(sale_money) AS sale_money,SUM(sale_count) AS sale_count";

            return sql;
        }

        /// <summary>
        /// Builds one SqlParameter for each placeholder GetSqlString can emit, using the same key
        /// tests. The time argument is used only for the end date.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            #region 查询条件 时间
        
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The date is read from the condition token; if the token converts to null, the
                // fallback low date is sent instead.
                DateTime? dtBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtBeginDate.HasValue) beginDate = dtBeginDate.Value;
                parms.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtEndDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0); ;
                if (dtEndDate.HasValue)
                {
                    // An end date of today or later is replaced by time when time is given. Any
                    // other end date D becomes D 23:59:59, so without time even today runs to its
                    // last second.
                    if (DateTime.Compare(dtEndDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = dtEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match: a branch_no of 01 is sent as 01%.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // Added whenever sale_flag is true, because GetSqlString then emits @sale_id. A
                // missing or null sale_id becomes the empty string, which matches only members
                // whose sale_id is ''.
                parms.Add(new SqlParameter("@sale_id", (conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToObject<string>() : null) ?? ""));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                // Amount bounds are sent as decimal and count bounds as int, so the texts must
                // convert to those types; a min_count of 12.5 fails to convert.
                parms.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                parms.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("min_count") && !string.IsNullOrEmpty(conditions["min_count"].ToObject<string>().Trim()) && conditions["min_count"].ToObject<string>().Trim() != "0")
            {
                parms.Add(new SqlParameter("@min_count", conditions["min_count"].ToObject<int>()));
            }
            if (conditions.ContainsKey("max_count") && !string.IsNullOrEmpty(conditions["max_count"].ToObject<string>().Trim()) && conditions["max_count"].ToObject<string>().Trim() != "0")
            {
                parms.Add(new SqlParameter("@max_count", conditions["max_count"].ToObject<int>()));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("start_babybirth") && !string.IsNullOrEmpty(conditions["start_babybirth"].ToObject<string>().Trim()))
            {
                DateTime? dtBeginDate = conditions["start_babybirth"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtBeginDate.HasValue) beginDate = dtBeginDate.Value;
                parms.Add(new SqlParameter("@start_babybirth", beginDate));
            }
            if (conditions.ContainsKey("end_babybirth") && !string.IsNullOrEmpty(conditions["end_babybirth"].ToObject<string>().Trim()))
            {
                DateTime? dtEndDate = conditions["end_babybirth"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0); ;
                if (dtEndDate.HasValue)
                {
                    // Baby birthday and due date ends are widened to 23:59:59 of that day, without
                    // the time cutoff that endDate uses.
                    endDate = dtEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                   
                }
                parms.Add(new SqlParameter("@end_babybirth", endDate));
            }
            if (conditions.ContainsKey("start_edc") && !string.IsNullOrEmpty(conditions["start_edc"].ToObject<string>().Trim()))
            {
                DateTime? dtBeginDate = conditions["start_edc"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtBeginDate.HasValue) beginDate = dtBeginDate.Value;
                parms.Add(new SqlParameter("@start_edc", beginDate));
            }
            if (conditions.ContainsKey("end_edc") && !string.IsNullOrEmpty(conditions["end_edc"].ToObject<string>().Trim()))
            {
                DateTime? dtEndDate = conditions["end_edc"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0); ;
                if (dtEndDate.HasValue)
                {
                    endDate = dtEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);

                }
                parms.Add(new SqlParameter("@end_edc", endDate));
            }
            #endregion

            return parms;
        }

        /// <summary>
        /// 根据接口类型获取默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Highest total spend first.
            return "sale_money desc";
        }

    }

    /// <summary>
    /// 会员销售分析的传输对象
    /// </summary>
    public class RptVipSaleAnalysisDTO : BaseReportDTO
    {
        /// <summary>
        /// 会员ID
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 卡类型名称
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 消费金额
        /// </summary>
        public Nullable<decimal> sale_money { get; set; }
        /// <summary>
        /// 生日
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public Nullable<System.DateTime> birthday { get; set; }
        /// <summary>
        /// 会员地址
        /// </summary>
        public string vip_add { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string vip_tel { get; set; }
        /// <summary>
        /// 手机
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 开卡人员
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 最近理货员
        /// </summary>
        public string sale_name { get; set; }
        /// <summary>
        /// 发卡门店
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 消费次数
        /// </summary>
        public Nullable<int> sale_count { get; set; }
        /// <summary>
        /// 未消费天数
        /// </summary>
        public Nullable<int> day_notconsume { get; set; }
        /// <summary>
        /// 宝宝生日
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public Nullable<DateTime> baby_birthday { get; set; }
        /// <summary>
        /// 预产期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public Nullable<DateTime> pre_birthdate { get; set; }
        /// <summary>
        /// 发卡时间
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public Nullable<DateTime> vip_date { get; set; }
    }


}
