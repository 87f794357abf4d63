/*
 * Builds the SQL text and parameters for a report that lists promotion plan flow rows together
 * with their rule, item, class and brand details, filtered by the caller's conditions.
 * GetSqlString fills the {0} slot of a fixed SELECT with a WHERE clause built from condition keys,
 * then appends the branch restriction from GrantByBranch. GetParams supplies the matching
 * SqlParameter objects, testing the same keys the same way, so every @name placed in the SQL has a
 * value. A change to a condition test in one method must be mirrored in the other, or the query
 * will reference a missing parameter.
 */
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    ///  促销方案-门店明细表
    /// </summary>
    public  class RptPromotionPlanQueryAppService :  Core.BaseReportAppService<RptPromotionPlanQueryDTO>
    {
        /// <summary>
        /// Returns the full query text; filters are only appended when their condition key exists
        /// and its trimmed text is non-empty, the same test GetParams uses to add the parameter.
        /// </summary>
        protected override string GetSqlString(
           Dictionary<string, JToken> conditions,string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // plan_price is only filled for the five listed rule codes: it takes the first 'R%'
            // detail value that shares a row_id with an 'ITEM%' detail whose value equals the
            // row's item_no. Master and rule are comma-joined here, so their join conditions live
            // in the WHERE text placed at {0}.
            string sqlString = @" 
              SELECT t_rm_plan_flow.plan_no ,approve_flag =(case approve_flag when '1' then '已审核' when '2'  then '已终止' else  '未审核' end),
                                 t_rm_plan_flow.plan_name ,t_rm_plan_flow.plan_desc ,t_rm_plan_rule.rule_describe,t_rm_plan_flow.rule_no,
		                         t_rm_plan_flow.begin_date ,t_rm_plan_flow.end_date ,t_rm_plan_flow.week ,	t_rm_plan_flow.begin_time,t_rm_plan_flow.end_time,
		                         t_rm_plan_flow.group_no, item_clsno=t_rm_plan_flow.cls_no ,item_clsname = (select c.item_clsname from t_bd_item_cls c where t_rm_plan_flow.cls_no = c.item_clsno),
		                         item_brand =t_rm_plan_flow.brand_no ,item_brandname = (select b.item_brandname from t_bd_item_brand b where t_rm_plan_flow.brand_no = b.item_brand),
		                         t_rm_plan_flow.item_no ,item_name = a.item_name,item_subno = a.item_subno, item_size = a.item_size,t_rm_plan_flow.rate ,t_rm_plan_flow.ex_amt ,
		                         t_rm_plan_flow.amt, t_rm_plan_flow.qty,t_rm_plan_flow.sale_price ,t_rm_plan_flow.price ,t_rm_plan_flow.limit,	t_rm_plan_flow.limit_vip
                                 ,case when t_rm_plan_flow.rule_no IN ('PEI','PGI','PQI','PSI','PVI') then
                                    (select top 1 cast(ds.rule_val as numeric(16,4)) from t_rm_plan_detail dd,t_rm_plan_detail ds
                                     where dd.plan_no = t_rm_plan_flow.plan_no 
                                    and dd.rule_para like 'ITEM%' and dd.rule_val = t_rm_plan_flow.item_no
                                    and ds.plan_no = t_rm_plan_flow.plan_no  
                                    and ds.rule_para like 'R%'
                                    and ds.row_id = dd.row_id)
                                  else
                                    null
                                 end as plan_price, 
                                 a. purchase_spec,--箱数转换
                                 a.product_area -- 产地                 
                FROM t_rm_plan_flow left join t_bd_item_info a on t_rm_plan_flow.item_no = a.item_no, t_rm_plan_master,t_rm_plan_rule {0}";
            var whereSql = new StringBuilder();
            // These join conditions are appended unconditionally and first, because without them
            // t_rm_plan_master and t_rm_plan_rule would multiply every flow row.
            whereSql.Append(
                @" AND t_rm_plan_master.plan_no = t_rm_plan_flow.plan_no and t_rm_plan_master.rule_no= t_rm_plan_rule.rule_no and  t_rm_plan_master.range_flag=t_rm_plan_rule.range_flag ");
            // The flow rule code is the rule code with range_flag appended, so rule_no 'AB' with
            // range_flag 'C' matches a flow row whose rule_no is 'ABC'.
            whereSql.Append(" AND t_rm_plan_flow.rule_no=(t_rm_plan_rule.rule_no+t_rm_plan_rule.range_flag)");
            //时间条件
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())
                && conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // With both dates set, a plan matches when its period lies inside, covers, starts
                // within or ends within the range; for a filter of days 1–10, a plan running days
                // 5–20 passes through the third clause.
                whereSql.Append(" AND ((t_rm_plan_flow.begin_date>=@beginDate and t_rm_plan_flow.end_date   <=@endDate  ) or (t_rm_plan_flow.begin_date<=@beginDate and t_rm_plan_flow.end_date   >=@endDate ) or (t_rm_plan_flow.begin_date>=@beginDate and t_rm_plan_flow.begin_date <=@endDate  ) or (t_rm_plan_flow.end_date>=@beginDate and t_rm_plan_flow.end_date   <=@endDate  ) )");
            }
            else if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Only a start date: keeps plans that begin or end on or after it.
                whereSql.Append(" AND ((t_rm_plan_flow.begin_date>=@beginDate) or (t_rm_plan_flow.end_date>=@beginDate) )");
            }
            else if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // Only an end date: keeps plans that begin or end on or before it.
                whereSql.Append(" AND ((t_rm_plan_flow.end_date   <=@endDate  ) or (t_rm_plan_flow.begin_date <=@endDate  ) )");
            }

            // Names of parameters for the approve_flag IN list; @approve_flag is always present
            // and GetParams always binds it to '1'.
            List<string> strlist = new List<string>();  
            strlist.Add("@approve_flag");
           
            if (conditions.ContainsKey("stop_flag") && !string.IsNullOrEmpty(conditions["stop_flag"].ToObject<string>().Trim()))
            {
                // Adds the requested stop flag as a second accepted approve_flag value next to
                // '1'.
                strlist.Add("@stop_flag");
            }

            // The list always holds @approve_flag, so this clause is always appended.
            if (strlist.Any())
            {
                whereSql.Append(" AND t_rm_plan_master.approve_flag in (" + string.Join(",", strlist) + ")");
            }
            //规则编号
            if (conditions.ContainsKey("rule_no") && !string.IsNullOrEmpty(conditions["rule_no"].ToObject<string>().Trim()))
            {
                // GetParams appends '%' to this value, making it a prefix match; isnull turns a
                // NULL column into '', which a non-empty prefix never matches.
                whereSql.Append(" AND isnull(t_rm_plan_flow.rule_no,'') like @rule_no");
            }
            //方案单号
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND isnull(t_rm_plan_flow.plan_no,'') like @plan_no");
            }
            //---------机构编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch filtering is done through the plan's branch list, keeping plans that have
                // at least one branch whose code starts with the given text.
                whereSql.Append(" AND exists(select 1 from t_rm_plan_branch where t_rm_plan_branch.plan_no = t_rm_plan_master.plan_no and isnull(t_rm_plan_branch.branch_no,'') like @branch_no )");
            }
            //商品类别
            if (conditions.ContainsKey("cls_no") && !string.IsNullOrEmpty(conditions["cls_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND isnull(t_rm_plan_flow.cls_no,'') like  @cls_no");
            }
            //商品品牌
            if (conditions.ContainsKey("brand_no") && !string.IsNullOrEmpty(conditions["brand_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND isnull(t_rm_plan_flow.brand_no,'') like @brand_no");
            }
            //商品规模等级 --包段录入范围
            if (conditions.ContainsKey("range_flag") && !string.IsNullOrEmpty(conditions["range_flag"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND isnull(t_rm_plan_flow.range_flag,'') like @range_flag");
            }
            //商品
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // When system setting cx_clsbrand_query is "1", an item also matches plans defined
                // only by class or brand.
                var intSqss = SysSettingSrv.GetSystemValByVarId("cx_clsbrand_query", "0", true);
                if (intSqss.Equals("1"))
                {
                    // A plan class matches when it equals the leading part of the item's class of
                    // the same length: plan cls_no '01' and item class '0102' gives substring
                    // '01', a match. Brands are compared the same way, and empty plan codes are
                    // excluded so they cannot match everything.
                    whereSql.Append(@" AND (
										(isnull(t_rm_plan_flow.item_no,'') like @item_no  and isnull(t_rm_plan_flow.item_no,'')<>'')

										or (isnull(t_rm_plan_flow.cls_no,'') like      
											substring (
												(select top 1 item_clsno from t_bd_item_info where item_no like @item_no),1,len(isnull(t_rm_plan_flow.cls_no,''))
											) and isnull(t_rm_plan_flow.cls_no,'')<>'')

										or (isnull(t_rm_plan_flow.brand_no,'') like  
											substring (
												(select top 1 t_bd_item_info.item_brand from t_bd_item_info where item_no like @item_no),1,len(isnull(t_rm_plan_flow.brand_no,''))				
											) and isnull(t_rm_plan_flow.brand_no,'')<>'')

									) ");
                }
                else
                {
                    whereSql.Append(" AND isnull(t_rm_plan_flow.item_no,'') like @item_no");
                }
            }
            // The branch restriction is appended last, after all condition filters.
            string granSql = GrantByBranch("t_rm_plan_master", "plan_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereSql.Append(granSql);
            // whereSql already holds the join conditions, so the WHERE 1=1 branch is always the
            // one taken.
            string whereString = whereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql.ToString()) : "";
            string sqlStr = string.Format(sqlString, whereString);
            return sqlStr;
        }

        /// <summary>
        /// Returns an extra AND clause limiting plan_no to plans linked to branches the operator
        /// may see, or an empty string for operator "1001".
        /// </summary>
        protected override string GrantByBranch(string tableAlias, string columnAlias,
           Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var builder = new StringBuilder();
            // The branch value returned here is inserted directly into the SQL text below rather
            // than passed as a parameter.
            var operIdAreaBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                // Opens the plan_no subquery; every path below adds its filter inside it and the
                // closing parenthesis is appended at the end.
                builder.AppendFormat(" and {0}.{1} in ( select plan_no from t_rm_plan_branch where 1=1 ", tableAlias, columnAlias);
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(operIdAreaBranch))
                    {
                        // For a header branch, allowed branch codes are those whose branch_header
                        // equals the value, plus the branch itself when its trade_type is '1'; the
                        // first four characters of t_rm_plan_branch.branch_no are compared.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            builder.Append(" AND left(isnull(t_rm_plan_branch.branch_no,''),4) IN( select branch_no from t_bd_branch_info where branch_header = " + operIdAreaBranch + " or (trade_type = '1' and branch_no =" + operIdAreaBranch + ") )");
                        }
                        else
                        {
                            // A non-header branch only sees plans linked to branch codes whose
                            // first four characters equal the value.
                            builder.Append(" AND left(isnull(t_rm_plan_branch.branch_no,''),4)=" + operIdAreaBranch);
                        }
                    }
                    else
                        builder.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(operIdAreaBranch))
                    {
                        // In an area login the value is placed inside IN(...) as a list of branch
                        // codes.
                        builder.Append(" AND left(isnull(t_rm_plan_branch.branch_no,''),4) IN(" + operIdAreaBranch + ")");
                    }
                    else
                        builder.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(operIdAreaBranch))
                    {
                        // At head office without area login, plans linked to branches that have a
                        // header other than '0000' are excluded.
                        builder.Append(" AND left(isnull(t_rm_plan_branch.branch_no,''),4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' )");
                    }
                    else
                        builder.Append(" AND 1=2");
                }
                builder.Append(" ) ");
            }

            return builder.ToString();
        }

        /// <summary>
        /// An empty string means this report has no summary query.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "";
        }

        protected override string GetDefaultSort()
        {
            // Used when the caller gives no sort order.
            return "plan_no asc";
        }

        /// <summary>
        /// Builds parameters for the names GetSqlString may emit; each block repeats that method's
        /// key-present-and-non-blank test.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,
            System.DateTime? time)
        {
            var sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<System.DateTime?>();
                // If the begin date token converts to null, 1900-01-01 is used instead.
                System.DateTime beginDateV = new System.DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) beginDateV = beginDate.Value;
                sqlParams.Add(new SqlParameter("@beginDate", beginDateV));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<System.DateTime?>();
                //最后一天23:59:59:997

                System.DateTime endDateV = new System.DateTime(9999, 1, 1, 0, 0, 0);
                // Moves the end date to 23:59:59.997 of that day so rows stamped anywhere on the
                // last day pass the <= @endDate tests; .997 is the latest time SQL Server datetime
                // holds before rounding up to the next day.
                endDateV = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(997);

                sqlParams.Add(new SqlParameter("@endDate", endDateV));
            }

            //已审核加已终止
            sqlParams.Add(new SqlParameter("@approve_flag", "1"));
            // A supplied stop flag is bound trimmed; otherwise '1' is bound.
            if (conditions.ContainsKey("stop_flag") && !string.IsNullOrEmpty(conditions["stop_flag"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@stop_flag", conditions["stop_flag"].ToObject<string>().Trim()));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@stop_flag", "1"));
            }

            if (conditions.ContainsKey("rule_no") && !string.IsNullOrEmpty(conditions["rule_no"].ToObject<string>().Trim()))
            {
                // Trailing '%' turns the LIKE into a prefix match: " PE " becomes "PE%". Wildcard
                // characters typed by the user are passed through unchanged.
                sqlParams.Add(new SqlParameter("@rule_no", conditions["rule_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("cls_no") && !string.IsNullOrEmpty(conditions["cls_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@cls_no", conditions["cls_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("brand_no") && !string.IsNullOrEmpty(conditions["brand_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@brand_no", conditions["brand_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("range_flag") && !string.IsNullOrEmpty(conditions["range_flag"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@range_flag", conditions["range_flag"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            // The list may hold parameters not named in the SQL, such as @stop_flag when no stop
            // flag was requested.
            return sqlParams;

        }
    }
}
