/*
 * Lists each change of a member's assigned salesman, showing the member card, the old and new
 * salesman, who made the change and when. GetSqlString builds optional filters from the request.
 * For operators other than "1001", it also adds a visibility scope drawn from sale_flag, the card
 * types returned by the vip setting service, the login branch and its trade type. GetParams binds
 * the matching parameters under the same key tests. Scope values such as granted branches and card
 * types are spliced into the SQL text, while user filters go through parameters.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSaleManQueryDetailAppService : BaseReportAppService<RptVipSaleManQueryDetailDTO>
    {
        private IVipSettingService _sysVipSet;

        public RptVipSaleManQueryDetailAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Member info is inner-joined to its flow rows, so only members with at least one flow
        /// appear. The salesman and branch joins are left joins, so a flow whose old or new
        /// salesman id has no t_rm_saleman row still shows, with null names. {0} takes the AND
        /// clauses assembled below.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = @"
					select 
						v.card_type ,
						type_name = dbo.fn_get_card_type_name(v.card_type) ,
						v.card_id ,
						v.card_no ,
						v.vip_name ,
						v.birthday ,
						v.vip_add ,
						v.vip_tel ,
						v.mobile ,
						dbo.fn_get_branch_name(v.branch_no) as branch_name,
						dbo.fn_get_oper_name(rvm.oper_id) AS oper_name,
						rvm.oper_date,
						osm.sale_id as old_sale_id, osm.sale_name as old_sale_name,   
						sm.sale_id as new_sale_id, sm.sale_name as new_sale_name 
					from t_rm_vip_info as v 
					inner join t_rm_vip_saleman_flow as rvm on v.card_id = rvm.card_id 
					left join t_rm_saleman as sm on sm.sale_id = rvm.sale_id 
					left join t_rm_saleman as osm on osm.sale_id = rvm.old_saleId 
					left join t_bd_branch_info as bd on bd.branch_no = v.branch_no 
					where 1=1 {0} 
		";
            StringBuilder strSqlWhere = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strSqlWhere.Append(" AND rvm.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strSqlWhere.Append(" AND rvm.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // This filters on the member's own sale_id in t_rm_vip_info, not on the flow's
                // salesman as the count report does.
                strSqlWhere.Append(" AND (v.sale_id LIKE @sale_man)");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strSqlWhere.Append(" AND v.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                strSqlWhere.Append(" AND v.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                strSqlWhere.Append(" AND v.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                strSqlWhere.Append(" AND v.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strSqlWhere.Append(" AND v.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                // GetParams passes oper_id without a trailing %, so this matches the exact value
                // unless the input itself holds wildcards.
                strSqlWhere.Append(" AND rvm.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("mobile") && !String.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                strSqlWhere.Append(" AND v.mobile LIKE @mobile");
            }
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Keeps members whose own branch has a branch_clsno starting with the given
                // prefix. The subquery is correlated on v.branch_no.
                strSqlWhere.Append(" AND v.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=v.branch_no and branch_clsno like @branch_clsno)");
            }
            if (currentOperId != "1001")
            {
                // The returned text is concatenated directly into IN lists and comparisons below,
                // so it must already be valid SQL text.
                string branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                // A true sale_flag restricts rows to the flow's new salesman @sale_id and skips
                // the card-type and branch scope entirely.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    strSqlWhere.Append(" and( sm.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result is spliced into an IN list and takes precedence over any
                    // branch-based scope on both login paths below.
                    string areaCardType = this._sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // At head office "0000" with area login, the card-type list wins. Failing
                    // that, the first four characters of the member's branch must be among the
                    // granted branches. A "0000" login without area login matches neither path and
                    // gets no scope clause.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!String.IsNullOrEmpty(areaCardType))
                        {
                            strSqlWhere.Append(" and v.card_type in (" + areaCardType + ") ");
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(branchNo))
                                strSqlWhere.Append(" AND left(v.branch_no,4) IN(" + branchNo + ")");
                            else
                                strSqlWhere.Append(" AND 1=2"); //如果在t_vip_manage和t_operator_branch都没有设置，则显示无数据
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        // For a store login, the card-type list again wins. Otherwise the store's
                        // trade type decides the scope.
                        if (!String.IsNullOrEmpty(areaCardType))
                        {
                            strSqlWhere.Append(" and v.card_type in (" + areaCardType + ") ");
                        }
                        else
                        {
                            // 按照门店性质匹配
                            if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly is read with the indexer and no ContainsKey test, so
                                // the request must carry it whenever this path runs. With "0",
                                // members of any branch whose isviponly is '0' are shown in
                                // addition to those of the store itself and the stores under it.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    strSqlWhere.Append(" AND ( bd.isviponly='0' or v.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branchNo + " or (trade_type = '1' and branch_no =" + branchNo + ") ) )");
                                else
                                    strSqlWhere.Append(" AND v.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branchNo + " or (trade_type = '1' and branch_no =" + branchNo + ") )");// 筛选出所有是表它自身或者它的加盟店的门店
                            }
                            else
                            {
                                // For other trade types, "0" shows only members whose branch has
                                // isviponly '0'. Any other value requires isviponly '1' and a
                                // branch in the granted list. Because bd is a left join, members
                                // whose branch_no has no branch row fail both tests and drop out.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    strSqlWhere.Append(" AND bd.isviponly='0'");
                                else
                                {
                                    strSqlWhere.Append(" AND bd.isviponly='1'");
                                    strSqlWhere.Append(" AND v.branch_no IN(" + branchNo + ")");
                                }

                            }
                        }
                    }

                }
            }
            string strWhere = strSqlWhere.Length > 0 ? string.Format(" {0}", strSqlWhere.ToString()) : "";
            string _sql = String.Format(sql, strWhere);
            return _sql;
        }


        /// <summary>
        /// Returns null, where the count report returns a SUM expression.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return null;
        }

        /// <summary>
        /// Binds each value only under the same key test that added its clause in GetSqlString.
        /// Every LIKE value except oper_id gets a trailing % for prefix matching; for example,
        /// card_no "80" matches "8001".
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {


            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? _beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (_beginDate.HasValue)
                    beginDate = _beginDate.Value;
                parameters.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? _endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (_endDate.HasValue)
                {
                    // This uses the same end bound as the count report: today or later with a time
                    // supplied uses that time, and an earlier day extends to 23:59:59.
                    if (DateTime.Compare(_endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = _endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() ?? ""));
            }

            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
           
            if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("mobile") && !String.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing sale_id key binds an empty string.
                parameters.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }


            return parameters;
        }
        protected override string GetDefaultSort()
        {
            // Groups a member's changes together, newest change first within each card.
            return "card_type,card_id,oper_date desc";
        }
    }
}
