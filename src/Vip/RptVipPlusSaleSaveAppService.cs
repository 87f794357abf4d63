/*
 * Builds the listing of VIP plus-flow records from t_rm_vip_plusflow, one row per flow with the
 * member, card type name, branch, plus code and salesperson. It also supplies the parameters,
 * totals and default order for BaseReportAppService. GetParams and GetSqlString use the same
 * key-present-and-not-blank tests, so every @name written into the WHERE text has a value.
 * GetSqlString appends ordinary filters to sbWhere and branch-scope predicates to sbJoinOn, and
 * both end up after 'WHERE 1=1'.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPlusSaleSaveAppService : BaseReportAppService<RptVipPlusSaleSaveDTO>
    {
        /// <summary>
        /// Tells whether VIP management by area is active for the operator; a non-empty answer
        /// makes member scope a card-type list.
        /// </summary>
        private IVipSettingService _sysVipSet;//vip设置服务接口

        public RptVipPlusSaleSaveAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Text conditions become trimmed prefix patterns with '%'; e.g. plus_no "P1" matches
        /// "P100". Dates become whole-day bounds: a past end date D gives D 23:59:59, and an end
        /// date of today or later with time given gives time.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                // Lower bound used only when the date conversion yields null.
                DateTime sb = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    sb = (DateTime)date;
                }
                ps.Add(new SqlParameter("@beginDate", sb));
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                DateTime se = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    if (DateTime.Compare(((DateTime)date), DateTime.Now.Date) >= 0 && time != null)
                    {
                        se = (DateTime)time;
                    }
                    else
                    {
                        // Midnight plus 23h 59m 59s, so the inclusive <= covers the whole chosen
                        // day.
                        se = ((DateTime)date).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                ps.Add(new SqlParameter("@endDate", se));
            }

            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !String.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plus_no") && !String.IsNullOrEmpty(conditions["plus_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@plus_no", conditions["plus_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !String.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            // @sale_id is added only when sale_flag is true, the same condition under which
            // GetSqlString can write v.sale_id = @sale_id.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>() == true)
            {
                string saleId = conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToObject<string>() : "";
                // A missing key and a JSON null both end up as the empty string, which matches
                // only members whose sale_id is an empty string.
                ps.Add(new SqlParameter("@sale_id", saleId ?? ""));
            }

            return ps;
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // sbWhere fills {0} and sbJoinOn fills {1}, so both sets of predicates sit in the
            // WHERE clause. real_amt is kept for sell_way 'A' and negated for any other value,
            // while sale_amt is never negated. For example, a flow with real_amt 100 shows 100
            // when 'A' and -100 otherwise. The oper_id column carries the operator's name, and
            // plus_name takes one matching name from t_rm_vip_plus.
            string sql = @" SELECT t.[type_name] as card_type, f.card_id, f.card_no, v.vip_name, v.mobile, f.flow_no, 
                                f.branch_no, b.branch_name, f.sale_amt, 
                                (case when f.sell_way = 'A' then f.real_amt else -f.real_amt end )as  real_amt, 
                                f.memo,
	                            f.plus_no, plus_name=(select top 1 plus_name from t_rm_vip_plus where plus_no = f.plus_no),
                                f.oper_date, oper_id=(SELECT oper_name FROM t_sys_operator WHERE oper_id = f.oper_id),
                                s.sale_id as sale_man,s.sale_name,f.begin_date,f.end_date,f.return_flowno 
                            FROM t_rm_vip_plusflow f
                            INNER JOIN t_rm_vip_info v ON v.card_id = f.card_id
                            LEFT JOIN t_rm_vip_type t ON t.[type_id] = v.card_type
                            LEFT JOIN t_bd_branch_info b ON b.branch_no = f.branch_no
                            LEFT JOIN t_rm_saleman s ON f.sale_man = s.sale_id
                            WHERE 1=1 {0} {1}";
            // Predicates on the flow f and member v, written into {0}.
            StringBuilder sbWhere = new StringBuilder();
            // Branch-scope predicates on b, written into {1} after sbWhere. Because they land in
            // WHERE, a predicate on b drops flows whose branch has no row in t_bd_branch_info,
            // even though b is LEFT JOINed.
            StringBuilder sbJoinOn = new StringBuilder();
            // Dates filter f.oper_date, the time of the plus flow itself.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND f.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND f.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND v.card_id LIKE @card_id");
            }

            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND v.card_no LIKE @card_no");
            }

            if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND v.card_type LIKE @card_type");
            }

            if (conditions.ContainsKey("mobile") && !String.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND v.mobile LIKE @mobile");
            }

            if (conditions.ContainsKey("plus_no") && !String.IsNullOrEmpty(conditions["plus_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND f.plus_no LIKE @plus_no");
            }

            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND f.oper_id LIKE @oper_id");
            }

            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no filters the flow's branch f.branch_no; vipbranch_no below filters the
                // member's branch v.branch_no.
                sbWhere.Append(" AND f.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Correlated on f.branch_no: the flow's branch must have a branch_clsno starting
                // with the given prefix.
                sbWhere.Append(" AND f.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=f.branch_no AND branch_clsno LIKE @branch_clsno)");
            }
            if (conditions.ContainsKey("vipbranch_no") && !String.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND v.branch_no LIKE @vipbranch_no");
            }

            #region 数据权限
            // Scope rules apply only to operators whose id is not "1001"; branch "0000" without
            // area login adds none either.
            if (currentOperId != "1001")
            {
                // The result is pasted verbatim inside IN(...) and after '=', so it must already
                // be SQL list text.
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false); //先取得此人能操作的机构权限

                // sale_flag limits rows to members whose v.sale_id equals @sale_id and skips all
                // branch scope.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>() == true)
                {
                    //按会员对应的营业员进行查询
                    sbWhere.Append(" and( v.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty vipTypeStr goes into v.card_type in (...); when it is empty,
                    // scope is taken from branch b instead.
                    string vipTypeStr = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    if (currentBranchNo == "0000" && isAreaLogin)//卡管区域做区域查询
                    {
                        if (!String.IsNullOrEmpty(vipTypeStr))
                        {
                            sbWhere.Append(" and v.card_type in (" + vipTypeStr + ") ");
                        }
                        else
                        {
                            // Area login keeps only flows at granted branches, compared on the
                            // whole branch number. No granted branches gives 1=2 and an empty
                            // list.
                            if (!String.IsNullOrEmpty(grantBranch))
                                sbJoinOn.Append(" AND b.branch_no IN(" + grantBranch + ")");
                            else
                                sbJoinOn.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")//非总部账号进行机构权限控制
                    {
                        if (!String.IsNullOrEmpty(vipTypeStr))
                        {
                            sbWhere.Append(" and v.card_type in (" + vipTypeStr + ") ");
                        }
                        else if (currentBranchTradeType == "1") //委托方，可查看自己及其下属合作方的数据
                        {
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")//不包含非会员
                            {
                                // IsVipOnly "0" keeps flows at isviponly='0' branches, or at
                                // branches whose first four characters are headed by grantBranch
                                // (or are grantBranch itself with trade_type "1"). IsVipOnly is
                                // read without a ContainsKey test, so requests on this path must
                                // carry it.
                                sbJoinOn.Append(" AND ( b.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                            }
                            else //包含非会员
                            {
                                // Otherwise only flows at branches headed by grantBranch, or at
                                // grantBranch itself when its trade_type is "1", are kept.
                                sbJoinOn.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                        }
                        else //合作方，可查看自己及其所有上级委托方的数据
                        {
                            // Other trade types: IsVipOnly "0" keeps flows at isviponly='0'
                            // branches of any number. Otherwise it keeps only isviponly='1'
                            // branches that are granted.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")//不包含非会员
                            {
                                sbJoinOn.Append(" AND b.isviponly='0'");
                            }
                            else //包含非会员
                            {
                                sbJoinOn.Append(" AND b.isviponly='1'");
                                sbJoinOn.Append(" AND b.branch_no IN(" + grantBranch + ")");
                            }
                        }
                    }
                }
            }
            #endregion

            // Empty builders leave their slots blank, so with no conditions and no scope
            // predicates the query lists every plus flow.
            return String.Format(sql, sbWhere.ToString(), sbJoinOn.ToString());
        }

        protected override string GetSumSqlString()
        {
            // Totals line: sums sale_amt and the signed real_amt over the listed flows.
            return "SUM(sale_amt) AS sale_amt, SUM(real_amt) AS real_amt";
        }

        protected override string GetDefaultSort()
        {
            // The default order groups the list by card type name, then card number, then flow
            // number.
            return "card_type, card_no, flow_no";
        }
    }
}
