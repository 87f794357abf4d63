/*
 * Builds the SQL text and parameters for a report that totals sale quantity, sale amount and
 * deduct amount from t_vip_fa_plan_result for each branch, referring member card and item (number,
 * name, unit and size), and adds deduct_rate as the deduct share of sales. GetSqlString collects
 * an AND clause for each filled condition, and GetParams binds the same placeholders under the
 * same presence test. Scope clauses come next, from granted branches, the member-by-area setting
 * and a system setting, followed by the brand or department data grant. GetSumSqlString and
 * GetDefaultSort depend on the aliases sale_qty, sale_amt, deduct_amt and card_id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using Newtonsoft.Json;
using System.Data.SqlClient;
using Newtonsoft.Json.Serialization;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;
using Newtonsoft.Json.Converters;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// member resale brokerage report
    /// </summary>
    public class RptVipFenxiaoTichengQueryItemTichengAppService : BaseReportAppService<RptVipFenxiaoTichengQueryItemTichengDTO>
    {
        /// <summary>
        /// Built in the constructor. IsVipManageByAreaActive is used to get a card type list that
        /// replaces branch-based member scope when it is non-empty.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptVipFenxiaoTichengQueryItemTichengAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Puts the accumulated strWhere text into {0} of baseSql. User conditions are
        /// parameterized. Member and sale-branch scope are added only for operators other than
        /// "1001", and the data-grant filter is added for every operator. Granted branches, card
        /// types and grant values are written into the SQL text as they come.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Groups by item instead of brand, so there is no join to the brand table. Inner joins
            // still drop rows without a matching branch, item, member or member type. For example,
            // a group with sales summing to 0 gets deduct_rate 1, and one with 8 on 200 gets 0.04.
            var baseSql = @"
        SELECT t_vip_fa_plan_result.branch_no,t_bd_branch_info.branch_name,t_rm_vip_info.card_id,t_rm_vip_info.card_no,
		    t_rm_vip_info.vip_name,t_rm_vip_type.[type_name] as card_type,
            t_bd_item_info.item_no,t_bd_item_info.item_name,t_bd_item_info.unit_no,t_bd_item_info.item_size,
            SUM(sale_qty) as sale_qty,SUM(t_vip_fa_plan_result.sale_amt) as sale_amt,
		    SUM(deduct_amt) as deduct_amt,
		    deduct_rate=(case when SUM(isnull(t_vip_fa_plan_result.sale_amt,0))=0 then 1 else SUM(deduct_amt)/ SUM(isnull(t_vip_fa_plan_result.sale_amt,0)) end)
            from t_vip_fa_plan_result join t_bd_branch_info on t_vip_fa_plan_result.branch_no=t_bd_branch_info.branch_no
            join t_bd_item_info on t_bd_item_info.item_no=t_vip_fa_plan_result.item_no
            join t_rm_vip_info on t_vip_fa_plan_result.referer_id=t_rm_vip_info.card_id
            join t_rm_vip_type on t_rm_vip_info.card_type=t_rm_vip_type.[type_id]
        WHERE 1=1 {0}
        GROUP BY t_vip_fa_plan_result.branch_no,t_bd_branch_info.branch_name,t_rm_vip_info.card_id,t_rm_vip_info.card_no,t_rm_vip_info.vip_name,t_rm_vip_type.[type_name],t_bd_item_info.item_no,t_bd_item_info.item_name,t_bd_item_info.unit_no,t_bd_item_info.item_size";

            var strWhere = new StringBuilder();
            // Each filter is added only when its key is present and its trimmed text is non-empty,
            // the same test GetParams applies before it adds the parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_vip_fa_plan_result.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_vip_fa_plan_result.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match: GetParams appends %, so "02" covers every branch number beginning
                // with "02".
                strWhere.Append(" AND t_vip_fa_plan_result.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_vip_fa_plan_result.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                // Exact match on member type, with no wildcard in the parameter.
                strWhere.Append(" AND t_rm_vip_info.card_type=@vip_type");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND  t_vip_fa_plan_result.referer_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_rm_vip_info.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // The parameter is %value%, so a partial plan number found anywhere matches.
                strWhere.Append(" AND t_vip_fa_plan_result.plan_no LIKE @plan_no");
            }

            // Operator "1001" skips branch and member scope. Its rows are limited only by the
            // conditions and the data-grant filter.
            if (currentOperId != "1001")
            {
                // Granted branch list. An empty value turns several paths below into 1=2, which
                // yields an empty report.
                var gantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // sale_flag true limits members to the given sale_id, with quotes doubled; if
                // sale_id is absent it compares against ''. In that case the member scope below is
                // skipped, but the sale-branch scope still runs.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    strWhere.AppendFormat(" and( t_rm_vip_info.sale_id = '{0}' ) ", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]).Replace("'", "''") : "");
                }
                else
                {
                    // When non-empty, this card type list replaces the branch-based member scope
                    // for both login kinds below.
                    var vipType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For branch "0000" with area login, a member's home branch prefix of four
                    // characters must be granted. For "0000" without area login, no member scope
                    // is added.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(vipType))
                        {
                            strWhere.Append(" and t_rm_vip_info.card_type in (" + vipType + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(gantBranch))
                                strWhere.Append(" AND left(t_rm_vip_info.branch_no,4) IN(" + gantBranch + ")");
                            else
                                strWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(vipType))
                        {
                            strWhere.Append(" and t_rm_vip_info.card_type in (" + vipType + ") ");
                        }
                        else
                        {
                            // Chain login: the member's four-character home branch must be headed
                            // by the granted branch, or be that branch with trade_type '1'.
                            // gantBranch is compared with =, so it is treated as one value.
                            if (currentBranchTradeType == "1")//当前登录机构为连锁
                            {
                                // IsVipOnly has no ContainsKey guard, so the conditions must
                                // include it on this path.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")  //专营连锁不显示
                                {
                                    // IsVipOnly "0" keeps isviponly '0' branches and, in addition,
                                    // members from the granted chain.
                                    if (!string.IsNullOrEmpty(gantBranch))
                                        strWhere.Append(" AND ( t_bd_branch_info.isviponly='0' or left(t_rm_vip_info.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + gantBranch + " or (trade_type = '1' and branch_no =" + gantBranch + ") ) )");
                                    else
                                        strWhere.Append(" AND t_bd_branch_info.isviponly='0'");
                                }
                                else  //专营连锁显示
                                {
                                    if (!string.IsNullOrEmpty(gantBranch))
                                        strWhere.Append(" AND left(t_rm_vip_info.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + gantBranch + " or (trade_type = '1' and branch_no =" + gantBranch + ") )");
                                    else
                                        strWhere.Append(" AND 1=2");
                                }
                            }
                            else
                            {
                                // Non-chain login: IsVipOnly "0" keeps isviponly '0' branches
                                // only. Otherwise it keeps isviponly '1' branches whose members'
                                // exact home branch is granted.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    strWhere.Append(" AND t_bd_branch_info.isviponly='0'");
                                }
                                else
                                {
                                    strWhere.Append(" AND t_bd_branch_info.isviponly='1'");
                                    if (!string.IsNullOrEmpty(gantBranch))
                                        strWhere.Append(" AND t_rm_vip_info.branch_no IN(" + gantBranch + ")");
                                    else
                                        strWhere.Append(" AND 1=2");
                                }
                            }
                        }
                    }
                }

                // Adds a scope on the sale row's own branch, on top of the member scope, for
                // non-"0000" logins and for "0000" area logins.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {

                    //如果为门店登录，并开启了会员只能由本店开卡 表达式返回0返回本店数据
                    if ((SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0") || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        // Applied when vip_otherbranch_qty is "0" or IsVipOnly is "1". When the
                        // setting is "0", the || stops before IsVipOnly is read.
                        if (!string.IsNullOrEmpty(gantBranch))
                        {
                            if (currentBranchTradeType == "1")//当前登录机构为连锁
                            {
                                // The four-character sale branch prefix must be a branch under the
                                // granted header, or the granted branch itself with trade_type
                                // '1'.
                                strWhere.Append(" AND left(t_vip_fa_plan_result.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + gantBranch + " or (trade_type = '1' and branch_no =" + gantBranch + ") )");
                            }
                            else
                            {
                                strWhere.Append(" AND left(t_vip_fa_plan_result.branch_no,4) IN(" + gantBranch + ")");
                            }
                        }
                        else
                        {
                            strWhere.Append(" AND 1=2");
                        }
                    }
                }
            }

            #region 权限过滤

            // The grant check runs for everyone but is used only when UsePriceDataAuthorization is
            // on. An ungranted operator then gets 1=2.
            var useDataAuthorization = UsePriceDataAuthorization();
            DataRightType type;
            string value;
            var isAble = CheckDataGrant(currentOperId, out type, out value);
            if (useDataAuthorization)
            {
                if (isAble)
                {
                    if (type == DataRightType.Brand)
                    {
                        //品牌6
                        var brand6 = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // With the setting at "1", whole brand codes must be granted. Otherwise a
                        // two- or one-character prefix is enough, so brand "0507" passes for '05'
                        // or '0'.
                        if (brand6 == "1")
                        {
                            strWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", value);
                        }
                        else
                        {
                            strWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", value);
                        }
                    }
                    else if (type == DataRightType.Dept)
                    {
                        // Item class prefixes are checked the same way, so class "0610" passes for
                        // '06' or '0'. Grant types other than Brand and Dept add nothing.
                        strWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", value);
                    }
                }
                else
                {
                    strWhere.Append(" AND 1=2");
                }
            }

            #endregion

            var W = strWhere.ToString();
            // An empty W leaves just WHERE 1=1, so every joined row is returned.
            string strSql = string.Format(baseSql, W);
            return strSql;
        }
        /// <summary>
        /// Totals divide summed deduct amount by summed sales instead of averaging row rates. For
        /// example, 10 on 100 and 30 on 100 give 40 / 200 = 0.2. A zero sales total gives 1.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(deduct_amt) AS deduct_amt,
                     (case  when SUM(sale_amt)=0 then 1 else SUM(deduct_amt)/SUM(sale_amt) end) as  deduct_rate";
        }
        protected override string GetDefaultSort()
        {
            return "card_id";
        }
        /// <summary>
        /// Creates the values for the placeholders GetSqlString emits, gated by the same key test.
        /// time replaces the end-of-day bound when the end date is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams = new List<SqlParameter>();
            DateTime? dt;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the begin date converts to null, a fixed early date is bound instead.
                dt = conditions["beginDate"].ToObject<DateTime?>();
                DateTime _time = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt.HasValue)
                {
                    _time = dt.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", _time));

            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dt = conditions["endDate"].ToObject<DateTime?>();
                // If the end date converts to null, a fixed far-future date is bound instead.
                DateTime _endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dt.HasValue)
                {
                    // Today or a later end date, with time supplied, ends the range at time.
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        _endDateTime = time.Value;
                    }
                    else
                    {
                        // Earlier end dates run to 23:59:59 of that day so the <= comparison
                        // includes the whole day.
                        _endDateTime = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", _endDateTime));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Trimmed values get a trailing % to match the LIKE clauses as prefixes; the same
                // holds for class, brand, branch, card id and card number.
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
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                // Bound without a wildcard because the clause uses =.
                sqlParams.Add(new SqlParameter("@vip_type", conditions["vip_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // Wrapped in % on both sides for a match anywhere in the plan number.
                sqlParams.Add(new SqlParameter("@plan_no", "%"+conditions["plan_no"].ToObject<string>().Trim()+"%"));
            }
            return sqlParams;
        }
        /// <summary>
        /// Looks up t_bd_supcust_info by number and flag, sending null arguments as empty strings.
        /// It returns true when one or more rows come back. Each call creates a fresh repository.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            var _rep = new EvmetorRepository();
            //查询供应商信息
            string supcutNoSql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no"
                                    + " AND supcust_flag=@supcust_flag ";
            var supcust_opers = _rep.Database.SqlQuery<t_bd_supcust_info>(supcutNoSql,
                new SqlParameter("@supcust_no", supcust_no ?? ""),
                new SqlParameter("@supcust_flag", supcust_flag ?? "")).ToList();
            if (supcust_opers.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
