/*
 * Builds the SQL for a per-branch sales summary report from the daily stock summary table, along
 * with the totals row, default sort and parameters that a shared report base class consumes.
 * GetSqlString assembles the query from the filter conditions and permission clauses, and
 * GetParams supplies a parameter for each @ name that query text can refer to. GetSumSqlString
 * sums the query's columns into a totals row. When the system setting on_chg_amt is "1",
 * GetSqlString and GetSumSqlString both add change-amount columns, so the setting is read in each
 * and the two must agree.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleSummaryBranchAppService : BaseReportAppService<RptSaleSummaryBranchDTO>
    {
        /// <summary>
        /// Reads system settings; it is created once per service in the constructor and used to
        /// test on_chg_amt.
        /// </summary>
        Domain.Admin.Contract.ISysSettingService _sysSetSrv;

        /// <summary>
        /// Returns true to the base class's ReportUseHisdb switch for this report.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get { return true; }
        }

        public RptSaleSummaryBranchAppService()
        {
            _sysSetSrv = new SysSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var onChgAmtSql = string.Empty;
            var chgWhere = string.Empty;

            // With on_chg_amt set to "1", adds the change-amount columns and the join that feeds
            // them; otherwise both strings stay empty and the query keeps only its base columns.
            if (_sysSetSrv.GetSystemValByVarId("on_chg_amt", "0", true) == "1")
            {
                // MAX, not SUM, because the joined W value is one figure per branch repeated on
                // every daily row of that branch, so summing would multiply it by the row count.
                onChgAmtSql = "	,MAX(isnull(W.chg_amount,0)) as chg_amount  ";
                // actual_saleAmt is net sales minus change amount, e.g. sales 1000 and change 15
                // give 985.
                onChgAmtSql += " ,sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) )-MAX(isnull(W.chg_amount,0)) as actual_saleAmt  ";
                // Totals CHG payment flows per four-character branch prefix within the date range,
                // adding pay_amount for sell_way A, subtracting it for B or D and counting other
                // sell_way values as 0. A branch with no such flows gets null, which isnull turns
                // into 0.
                chgWhere = " left join (SELECT left(branch_no,4)as branch_no, " +
                                                                 " chg_amount= sum(case " +
                                                                                                    "			 when sell_way='A' then isnull(pay_amount,0) " +
                                                                                                    "			 when (sell_way='B' or sell_way='D') then isnull(-pay_amount,0) " +
                                                                                                    "			 else 0 end )   " +
                                                                " FROM t_rm_payflow " +
                                                                " where pay_way='CHG' and (CONVERT(varchar(10),oper_date,20) between @beginDate and @endDate )  " +
                                                                " group by left(branch_no,4)) W on a.branch_no=w.branch_no ";
            }

            // Net sales per branch are so + pos - pos returns, and quantity also adds
            // pos_send_qty. string.Format fills {0}, {1} and {2} with the item, branch and other
            // filters; since B and C are inner joins, a condition in their ON clause drops rows
            // just as WHERE would. ao_amt sums approved AO cash sheets signed by inout_flag, one
            // row per branch, so it also needs MAX. avg_rate is 0 when net sales are 0, e.g.
            // profit 30 on sales 120 gives 0.25. Not-tax figures divide by 1 plus the row's tax
            // rate, or the item's when that is null, e.g. 113 at 0.13 gives 100.
            var sql = @"SELECT a.branch_no,C.branch_name,
                                sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)) as so_qty,
                                sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ) as so_amt,
                             isnull(sum(A.avg_cost_amt),0)   as avg_cost_amt,
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) as avg_profit_amt,
                             MAX(isnull(ao_amt,0)) AS ao_amt,
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) - MAX(isnull(ao_amt,0)) AS profitamt,
                             CASE ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0) WHEN 0 THEN 0  ELSE 
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) / ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0)  END AS avg_rate,
                             sum((isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0))/(1+isnull(a.sale_tax,b.sale_tax))) as not_tax_amt,  --不含税销售金额
                             sum(A.avg_cost_amt/(1+isnull(a.purchase_tax,b.purchase_tax))) as not_tax_cost_amt,          --不含税销售成本
                             isnull(sum(isnull(A.kb_amt2,0)),0) as kb_sale_amt " + onChgAmtSql + @"
                        FROM t_da_jxc_daysum A with(nolock)  
						" + chgWhere + @"
						INNER join t_bd_item_info B with(nolock) on B.item_no = a.item_no {0} 
						INNER join t_bd_branch_info C with(nolock) on a.branch_no = C.branch_no {1}
						LEFT join (SELECT a.branch_no,ao_amt = sum(case a.trans_no when 'AO' then (fee_amount*inout_flag) Else 0 end) 
									FROM t_fm_cash_master a with(nolock) INNER join t_fm_cash_detail b on a.sheet_no = b.sheet_no
									WHERE a.approve_flag='1' and CONVERT(varchar(10),a.work_date,121) between @beginDate and @endDate 
								group by a.branch_no) D on A.branch_no = D.branch_no
						
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate ) and not (A.pos_qty = 0 and pos_amt = 0 and pos_ret_qty = 0 and pos_send_qty = 0 and so_qty = 0 and so_amt = 0 ) {2}
						GROUP BY A.branch_no,C.branch_name ";

            // Hold the fragments for {0} (item join), {1} (branch join) and {2} (WHERE). Each
            // fragment starts with AND, so an empty builder leaves the query unchanged.
            StringBuilder sqlItem = new StringBuilder();
            StringBuilder sqlBranch = new StringBuilder();
            StringBuilder sqlOther = new StringBuilder();

            // Each optional filter is added only when its condition is present and non-blank after
            // trimming. GetParams uses the same test to add the matching parameter, so every @
            // name written here has a value.
            if (conditions.ContainsKey("item_clsno") && (!string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())))
            {
                sqlItem.Append(" AND B.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && (!string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())))
            {
                sqlItem.Append(" AND B.item_brand like @item_brand ");
            }
            // Permission clauses from the base class, limiting item classes and brands for the
            // current operator, branch or area login, are appended to the item join.
            string sqlItemByFunc = GrantByClass("B", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType
                  , isAreaLogin, currentAreaNo);
            sqlItem.Append(sqlItemByFunc);
            string sqlBrandByFunc = GrantByBrand("B", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType
                 , isAreaLogin, currentAreaNo);
            sqlItem.Append(sqlBrandByFunc);

            if (conditions.ContainsKey("branch_area") && (!string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim())))
            {
                sqlBranch.Append(" AND C.branch_clsno like @branch_area ");
            }
            // The branch permission clause for alias C goes into the branch join before the user's
            // branch filter.
            string sqlBranchByFunc = GrantByBranch("C", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType
                     , isAreaLogin, currentAreaNo);
            sqlBranch.Append(sqlBranchByFunc);
            if (conditions.ContainsKey("branch_no") && (!string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                sqlBranch.Append(" AND C.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("sup_no") && (!string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim())))
            {
                sqlOther.Append(" AND A.main_sup like @sup_no ");
            }
            if (conditions.ContainsKey("sale_way") && (!string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim())))
            {
                sqlOther.Append(" AND A.item_sup_flag like @sale_way ");
            }
            // Keeps only branches whose first four characters are a branch_no with the given
            // trade_type, which is supplied as @trade_type.
            if (conditions.ContainsKey("divOrganizationType") && (!string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim())))
            {
                sqlBranch.Append(" AND LEFT(ISNULL(C.branch_no,''),4 ) in (select branch_no from t_bd_branch_info where trade_type=@trade_type)");
            }
            // Only the builders' fixed SQL text is formatted in; condition values reach the
            // database solely as parameters.
            var strResult = string.Format(sql, sqlItem, sqlBranch, sqlOther);
            return strResult;
        }

        /// <summary>
        /// Builds the select list for the totals row. avg_rate is recomputed from summed profit
        /// over summed sales rather than added up per row, e.g. rows 10/100 and 30/100 give 0.2.
        /// The chg columns are added only under the same on_chg_amt test as in GetSqlString,
        /// because only then does the result contain them.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string onChgAmtSql = string.Empty;
            if (_sysSetSrv.GetSystemValByVarId("on_chg_amt", "0", true) == "1")
            {
                onChgAmtSql = " ,SUM(chg_amount) as chg_amount,SUM(actual_saleAmt) as actual_saleAmt ";
            }
            return "SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,\r\n"
            + "(case SUM(so_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(so_amt) end) AS avg_rate,SUM(ao_amt) AS ao_amt,SUM(profitamt) AS profitamt,SUM(kb_sale_amt) AS kb_sale_amt,SUM(not_tax_amt) AS not_tax_amt,SUM(not_tax_cost_amt) AS not_tax_cost_amt" + onChgAmtSql;
        }

        /// <summary>
        /// Sorts by branch_no, a column the query selects.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }


        /// <summary>
        /// Builds the parameters for the query. The dates are always added, and every other
        /// parameter only when its condition is non-blank. Text values get a trailing % so that
        /// LIKE matches by prefix, e.g. branch_no 01 matches 0101.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            List<SqlParameter> prms = new List<SqlParameter>();

            DateTime? tmpTime = null;
            // These defaults leave the range open at either end when a date is missing or blank.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && (!string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())))
            {
                tmpTime = conditions["beginDate"].ToObject<DateTime?>();
                if (tmpTime.HasValue) beginDate = tmpTime.Value;
            }
            prms.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && (!string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())))
            {
                tmpTime = conditions["endDate"].ToObject<DateTime?>();
                if (tmpTime.HasValue)
                {
                    // An end date of today or later, when a time is given, uses that time as the
                    // upper bound. Any other end date is stretched to 23:59:59 of that day so the
                    // whole day counts.
                    if (DateTime.Compare(tmpTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = tmpTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            prms.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && (!string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                prms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && (!string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())))
            {
                prms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && (!string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim())))
            {
                string suppStr = conditions["sup_no"].ToObject<string>().Trim();

                // A value that starts with [ and contains ] is taken as an exact code: the text
                // between the first [ and the first ]. For example, [S001]Name gives S001 with no
                // wildcard; any other value gets a trailing % for a prefix match.
                if (suppStr.IndexOf('[') == 0 && suppStr.Contains('[') && suppStr.Contains(']'))
                {
                    suppStr = suppStr.Substring(1, suppStr.IndexOf(']') - 1);
                    prms.Add(new SqlParameter("@sup_no", suppStr));
                }
                else
                {
                    prms.Add(new SqlParameter("@sup_no", suppStr + "%"));
                }
            }
            if (conditions.ContainsKey("item_clsno") && (!string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())))
            {
                prms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && (!string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim())))
            {
                prms.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") && (!string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim())))
            {
                prms.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") && (!string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim())))
            {
                // Passed without a wildcard, since the query compares trade_type with =.
                prms.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            return prms;


        }

        /// <summary>
        /// Returns whether any supplier row has this code and flag; null arguments are sent as
        /// empty strings.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository DbSession = new EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository();
            string sql = " SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> lst = DbSession.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", (object)supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", (object)supcust_flag ?? string.Empty)).ToList();
            if (lst.Count == 0)
            {
                return false;
            }
            return true;
        }
    }
}
