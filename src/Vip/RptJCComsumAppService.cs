/*
 * Builds a report of stored-value sales grouped by branch, salesperson and return rate, with a net
 * sales amount and a commission column. GetSqlString picks one of two SQL templates from the
 * "TradeVersions" system setting, gathers the filters into a WHERE clause and puts it in the
 * template's {0} slot. GetParams reads the same condition keys under the same tests and supplies
 * the named parameters that clause refers to, so the two methods must be changed together.
 * GetSumSqlString gives the total expression and GetDefaultSort the default ordering, both over
 * the result columns, whose names match the DTO's properties.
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
	public class RptJCComsumAppService : BaseReportAppService<RptJCComsumDTO>
	{
        /// <summary>
        /// Setting reader created with each service instance; it is used only to read
        /// "TradeVersions" each time the SQL is built.
        /// </summary>
        ISysSettingService sysSetSrv = new SysSettingService();

		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
		{
            string ss = "";
            // When the setting is "B", @tc acts as a switch between rate-based and stored
            // deduction amounts; for any other value, @tc is read as a rate.
            if (sysSetSrv.GetSystemValByVarId("TradeVersions", null, true) == "B")
            {
                // real_money nets each stored sheet's Real_money against its summed sale_way 'B'
                // consumption, matched on server, sheet and branch; ISNULL counts a sheet with no
                // consumption in full. When @tc is exactly '1', tc is that net times return_rate
                // (0 if null), else the sum of deduct_amt. Example: sheets of 100 and 50 with 30
                // consumed at rate 0.1 give real_money 120 and tc 12. Because return_rate is
                // grouped on, one salesperson with two rates gets two rows.
                ss = @" 
                           select a.branch_no,
                         		d.branch_name,
                         		a.sale_man, 
                         		c.sale_name as sale_man_name,
                         		sum(a.Real_money-isnull(b.consume_amt,0)) real_money,
                         	    case when @tc='1' then sum(a.Real_money-isnull(b.consume_amt,0)) * isnull(return_rate,0) else sum(a.deduct_amt) end as tc
                           from  t_rm_vip_stored a 
                                 left join (select sheet_no,branch_no,server_no,SUM(consume_amt) AS consume_amt  from t_rm_vip_stored_saleflow 
                         				   where sale_way='B'
                         		           group by sheet_no,branch_no,server_no) as  b on a.server_no = b.server_no AND a.sheet_no=b.sheet_no  and a.branch_no = b.branch_no
                                 left join t_rm_saleman c on c.sale_id = a.sale_man 
                         		left join t_bd_branch_info d on a.branch_no = d.branch_no  
                           {0}
                           group by a.branch_no,a.sale_man,return_rate,c.sale_name,d.branch_name";
            }
            else
            {
                // tc uses @tc as the rate when it parses as a number above zero, else return_rate;
                // @tc '0.05' on a net of 200 gives 10, while '0', empty or NULL (ISNUMERIC of NULL
                // is 0) falls back to return_rate.
                ss = @" 
                            select a.branch_no,
                          		d.branch_name,
                          		a.sale_man, 
                          		c.sale_name as sale_man_name,
                          		sum(a.Real_money-isnull(b.consume_amt,0)) real_money,
                          	    sum(a.Real_money-isnull(b.consume_amt,0)) * (CASE when ISNUMERIC(@tc) = 1 and CONVERT(DECIMAL(38,18),@tc) > 0.0 then CONVERT(DECIMAL(38,18),@tc) else isnull(return_rate,0) end) tc
                            from  t_rm_vip_stored a 
                                  left join (select sheet_no,branch_no,server_no,SUM(consume_amt) AS consume_amt  from t_rm_vip_stored_saleflow 
                          				   where sale_way='B'
                          		           group by sheet_no,branch_no,server_no) as  b on a.server_no = b.server_no AND a.sheet_no=b.sheet_no  and a.branch_no = b.branch_no
                                  left join t_rm_saleman c on c.sale_id = a.sale_man 
                          		left join t_bd_branch_info d on a.branch_no = d.branch_no  
                            {0}
                            group by a.branch_no,a.sale_man,return_rate,c.sale_name,d.branch_name";
            }
         
            // The approval clause is appended first and unconditionally, so every later fragment
            // can start with AND.
            StringBuilder whereSql = new StringBuilder();
            //只查正常提交和已审核的数据
            whereSql.Append(" AND (a.approve_flag = '1' or a.approve_flag = '2') ");
            // A filter is added only when its key exists and its trimmed value is non-empty;
            // GetParams checks the same way, so each placeholder gets a parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.approve_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.approve_date <= @endDate ");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.sale_man LIKE @sale_man");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.branch_no LIKE @branch_no");
            }

            // The grant string goes straight into the SQL text: as an IN list for area login at
            // branch "0000", otherwise as a single value compared with the first four characters
            // of branch_no.
            string branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips this whole block, including the sale_flag restriction, and so
            // sees all approved rows in the other filters' range.
            if (currentOperId != "1001")
            {
                #region 权限过滤
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereSql.Append(" and( a.sale_man = @sale_id ) ");
                }
                // Branch "0000" with area login filters only when a grant list exists; branch
                // "0000" without area login gets no branch filter at all.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        whereSql.Append(" and left(a.branch_no,4) in (" + branchNo + ") ");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        if (currentBranchTradeType == "1")//大区市场
                        {
                            // Trade type "1" widens the scope to branches whose header is the
                            // granted branch, plus that branch itself when its trade_type is '1'.
                            whereSql.AppendFormat(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchNo);
                        }
                        else
                        {
                            whereSql.AppendFormat(" AND left(a.branch_no,4)={0}", branchNo);
                        }
                    }
                    else
                        //放2,避免无权限时,没有一条数据通过导出显示无权限,否则老是梗一个门店的
                        whereSql.Append(" AND 1=2");
                }
                #endregion
            }

            // Since whereSql always holds the approval clause, the WHERE 1=1 form is always
            // produced.
            string strWhere = whereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql.ToString()) : "";

            // The templates contain no other braces, so {0} is the only slot string.Format fills.
            string sql = string.Format(ss, strWhere);
            return sql;
		}

        /// <summary>
        /// Only real_money is totalled; tc is not.
        /// </summary>
        protected override string GetSumSqlString()
		{
            return "SUM(real_money) AS real_money";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no desc";
        }

        /// <summary>
        /// time is used only to cap an end date that falls on today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
		{
            List<SqlParameter> sqlParameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A missing date value falls back to 1900-01-01 so the parameter still exists for
                // the placeholder.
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
                    // An end date of today or later with time supplied uses time; otherwise
                    // 23:59:59 is added, so a past day given at midnight covers that whole day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        value = time.Value;
                    }
                    else
                        value = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                  
                sqlParameters.Add(new SqlParameter("@endDate", value));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes LIKE a prefix match: "01" matches "0102".
                sqlParameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
             
                sqlParameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            // Both templates reference @tc, so it is always added, as DBNull when the key is
            // absent.
            if (conditions.ContainsKey("tc"))
            {
                sqlParameters.Add(new SqlParameter("@tc", conditions["tc"].ToObject<string>().Trim()));
            }
            else
            {
                sqlParameters.Add(new SqlParameter("@tc", DBNull.Value));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // sale_id is read with ToString and becomes "" when missing, so @sale_id exists
                // whenever sale_flag put it into the SQL.
                sqlParameters.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }
            return sqlParameters;
		}
	}

    /// <summary>
    /// Property names match the query's column aliases; the amounts are nullable.
    /// </summary>
    public class RptJCComsumDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string sale_man { get; set; }

        public string sale_man_name { get; set; }

        public decimal? real_money { get; set; }

        public decimal? tc { get; set; }
    }
}
