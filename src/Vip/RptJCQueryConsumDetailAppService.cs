/*
 * Lists single consumption records of stored-value items, with customer, service name, operator,
 * consuming and charging branches, a unit price and the consumed amount. GetSqlString fills the
 * template's {0} with a WHERE clause that holds both the join conditions for the comma-listed
 * tables and the optional filters and scope limits. GetParams builds the named parameters from the
 * same condition keys under the same tests. GetSumSqlString totals count and amount, and
 * GetDefaultSort orders by sheet number, newest first.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.UI;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
	public class RptJCQueryConsumDetailAppService : BaseReportAppService<RptJCQueryConsumDetailDTO>
	{
		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The server_id column holds the code_name looked up in t_bd_base_code of type 'JC',
            // not the raw id. oneprice is 0 when stored_flag is 1 to 4, otherwise real_money /
            // tot_num rounded to 4 places, with tot_num 0 giving 0 instead of dividing by zero.
            // consum_amt is consume_count times that price: real_money 300, tot_num 12, count 2
            // gives 25 and 50.0000. Only the operator table is left-joined; t2, t3 and t4 are
            // joined through the WHERE clause.
            string ss = @" 
select  t1.sheet_no,t2.cust_no,t2.cust_name,t3.server_name,
		(SELECT top 1 t_bd_base_code.code_name FROM t_bd_base_code WHERE ( t_bd_base_code.type_no ='JC' )and  t_bd_base_code.code_id = t3.server_id) server_id,
		t1.consume_count consum_count,t2.tel_no,t1.memo,t1.branch_no as consum_branch_no,t4.branch_name as consum_branch_name,t1.sale_man,t1.oper_date as consum_date,
		sale_man_name = (select sale_name from t_rm_saleman where sale_id = t1.sale_man ),t1.approve_date,
		t_sys_operator.oper_id,
		t_sys_operator.oper_name
        ,oneprice = (CASE ISNULL(t3.stored_flag,0) WHEN '1' THEN  0 WHEN '2' THEN  0 WHEN '3' THEN 0 WHEN '4' THEN  0 ELSE case t2.tot_num when 0 then 0 else round(t2.real_money / t2.tot_num,4) end END)
        ,t2.branch_no as charge_branch_no
        ,(select top 1 branch_name from  t_bd_branch_info where branch_no=t2.branch_no) as charge_branch_name
        , Convert(decimal(18,4),t1.consume_count*(CASE ISNULL(t3.stored_flag,0) WHEN '1' THEN  0 WHEN '2' THEN  0 WHEN '3' THEN 0 WHEN '4' THEN  0 ELSE case t2.tot_num when 0 then 0 else round(t2.real_money / t2.tot_num,4) end END)) as consum_amt
from    t_rm_vip_stored_saleflow t1 left join t_sys_operator on t1.oper_id = t_sys_operator.oper_id,
		t_rm_vip_stored t2,
		t_rm_vip_storedInfo t3,
        t_bd_branch_info t4

{0}";

            // These join conditions must always be appended; without them t2, t3 and t4 would
            // cross-join with every saleflow row.
            StringBuilder whereSql = new StringBuilder();
            //默认过滤条件
            whereSql.Append(" AND t1.sheet_no = t2.sheet_no");
            whereSql.Append(" AND t2.server_no = t3.server_no");
            // A service definition with branch_no 'ALL' matches a stored sheet from any branch;
            // any other definition must match the sheet's branch.
            whereSql.Append(" AND (t2.branch_no = t3.branch_no or t3.branch_no ='ALL')");
            whereSql.Append(" AND t1.branch_no = t4.branch_no");

            // Each optional filter is added only for a present, non-blank value, mirroring
            // GetParams so placeholders and parameters stay paired.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t1.approve_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t1.approve_date <= @endDate ");
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t2.cust_name LIKE @cust_name");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t1.sheet_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("tel_no") && !string.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t2.tel_no LIKE @tel_no");
            }
            if (conditions.ContainsKey("server_id") && !string.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t3.server_id LIKE @server_id");
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t2.server_no LIKE @server_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t1.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t1.oper_id LIKE @oper_id");
            }

            // The grant string is used directly as SQL text: an IN list for area login at branch
            // "0000", else a single value compared with the first four characters of t1.branch_no.
            string branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Assigned and read only in the inner branch below.
            string minCrossSetting;
            // Operator "1001" bypasses all scope filtering, including the sale_flag restriction.
            if (currentOperId != "1001")
            {
                #region 权限过滤
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereSql.Append(" and( t1.sale_man = @sale_id ) ");
                }
                // Branch "0000" without area login falls through with no branch limit.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        whereSql.Append(" and left(t1.branch_no,4) in (" + branchNo + ") ");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        if (currentBranchTradeType == "1")//大区市场
                        {
                            whereSql.AppendFormat(" AND left(t1.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchNo);
                        }
                        else
                        {
                            // The "pos_cross_jc" setting is read only for a branch with grants
                            // whose trade type is not "1".
                            minCrossSetting = _sysSetSrv.GetSystemValByVarId("pos_cross_jc", "0", true);
                            // With trade type "3" and setting "1", scope becomes every branch
                            // headed by '0000' with trade_type other than '1' and '8', regardless
                            // of the granted branch.
                            if (currentBranchTradeType == "3" && minCrossSetting == "1")//专卖允许互相购买控制                            
                            {
                                whereSql.AppendFormat(" AND left(t1.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = '0000' and trade_type != '1' and trade_type!='8') ");
                            }
                            else
                            {
                                whereSql.AppendFormat(" AND left(t1.branch_no,4)={0}", branchNo);
                            }
                        }
                    }
                    else
                        //放2,避免无权限时,没有一条数据通过导出显示无权限,否则老是梗一个门店的
                        whereSql.Append(" AND 1=2");
                }
                #endregion
            }

            // whereSql always holds the join conditions, so the WHERE 1=1 form is always used.
            string strWhere = whereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql.ToString()) : "";

            string sql = string.Format(ss, strWhere);
            return sql;
		}

        /// <summary>
        /// The aliases refer to the outer query's columns, so both sums use the computed counts and
        /// amounts.
        /// </summary>
        protected override string GetSumSqlString()
		{
            return @"sum(consum_count) as consum_count,sum(consum_amt) as consum_amt";
        }

        protected override string GetDefaultSort()
        {
            return "sheet_no desc";
        }

        /// <summary>
        /// time only replaces the end bound when the end date is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
		{
            List<SqlParameter> sqlParameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A missing date value falls back to 1900-01-01 so @beginDate still has a value.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime value = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    value = (DateTime)beginDate;
                sqlParameters.Add(new SqlParameter("@beginDate", value));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime value = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // A past end date given at midnight is extended to 23:59:59 of that day, so
                    // the whole day is included.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        value = time.Value;
                    }
                    else
                        value = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                  
                sqlParameters.Add(new SqlParameter("@endDate", value));
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@cust_name", conditions["cust_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                //为了解决单号重复的问题
                SqlParameter sheetNoParemeter = new SqlParameter("@sheet_no", System.Data.SqlDbType.VarChar, 20);
                // Trimmed input plus % gives a prefix LIKE. The parameter is typed VarChar of size
                // 20 instead of being inferred as NVarChar.
                sheetNoParemeter.Value = conditions["sheet_no"].ToObject<string>().Trim() + "%";
                sqlParameters.Add(sheetNoParemeter);
            }
            if (conditions.ContainsKey("tel_no") && !string.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                //开启记录数量加密后MD5加密的手机号自动转换为varchar类型，这里做相应转换
                SqlParameter telNoParemeter = new SqlParameter("@tel_no", System.Data.SqlDbType.VarChar, 20);
                // Also typed VarChar, sized 20, with % appended for a prefix match.
                telNoParemeter.Value = conditions["tel_no"].ToObject<string>().Trim() + "%";
                sqlParameters.Add(telNoParemeter);

            }
            if (conditions.ContainsKey("server_id") && !string.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                // Prefix match on the raw server id, not on the code_name shown in the server_id
                // column.
                sqlParameters.Add(new SqlParameter("@server_id", conditions["server_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@server_no", conditions["server_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // Added under the same sale_flag test that puts @sale_id into the SQL; a missing
                // sale_id becomes "".
                sqlParameters.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }
            return sqlParameters;
        }
    }
}
