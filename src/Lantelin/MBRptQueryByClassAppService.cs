/*
 * Builds a report over approved sheets with trans_no 'MB', grouped by item class, that sums
 * quantity, amount at valid price, amount at sale price, the tax share and the untaxed remainder.
 * The rows are limited to a date range, to the operator's branch prefix and to optional branch,
 * class and item-number prefixes. GetSqlString fills the placeholders of a SQL template with
 * filter clauses, and GetParams supplies the SqlParameter values those clauses name. Both methods
 * test each optional filter with the same condition, so every @name placed in the SQL has a
 * matching parameter. GetSumSqlString and GetDefaultSort supply the totals expression and the sort
 * column to the base report class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MBRptQueryByClassAppService : BaseReportAppService<MBRptQueryByClassDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            StringBuilder sqlBuilder = new StringBuilder();
            // tax_money takes the tax out of a tax-inclusive amount: price 11.3, qty 10 and tax
            // 0.13 give 113 * 0.13 / 1.13 = 13, so NoTax_money is 113 - 13 = 100. {0} adds the
            // optional branch filter inside the same parentheses as the {1} operator prefix, and
            // {2} and {3} add the class and item filters. item_clsname comes from a TOP 1 subquery
            // because the query groups only by item_clsno.
            sqlBuilder.Append(@"                                      
                      SELECT  t_bd_item_info.item_clsno ,
                    SUM(t_ms_sheet_detail.valid_price * t_ms_sheet_detail.real_qty
                        * t_ms_sheet_detail.tax / ( 1 + t_ms_sheet_detail.tax )) AS tax_money ,
                    SUM(t_ms_sheet_detail.real_qty) AS real_qty ,
                    SUM(t_ms_sheet_detail.valid_price * t_ms_sheet_detail.real_qty) AS mrin_money ,
                    SUM(t_ms_sheet_detail.sale_price * t_ms_sheet_detail.real_qty) AS msale_money ,
                    item_clsname = ( SELECT TOP 1
                                            item_clsname
                                     FROM   t_bd_item_cls
                                     WHERE  item_clsno = t_bd_item_info.item_clsno
                                   ),
                    (SUM(t_ms_sheet_detail.valid_price * t_ms_sheet_detail.real_qty)-SUM(t_ms_sheet_detail.valid_price * t_ms_sheet_detail.real_qty
                        * t_ms_sheet_detail.tax / ( 1 + t_ms_sheet_detail.tax ))) as NoTax_money 
            FROM    t_bd_item_info ,
                    t_ms_sheet_detail ,
                    t_ms_sheet_master
            WHERE   ( t_bd_item_info.item_no = t_ms_sheet_detail.item_no )
                    AND ( t_ms_sheet_detail.sheet_no = t_ms_sheet_master.sheet_no )
                    AND ( t_ms_sheet_master.trans_no = 'MB' )
                    AND ( t_ms_sheet_master.approve_flag = '1' )
                    AND ( t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                      AND     @endDate )
                    AND ( t_ms_sheet_master.branch_no LIKE '{1}'  {0} )
                    {2}
                    {3}
            GROUP BY t_bd_item_info.item_clsno  ");
            sql = sqlBuilder.ToString();

            string condition_branchNo = "";
            string condition_item_clsno = "";
            string condition_item_no = "";

            // A clause is added only when the key exists and its trimmed value is non-empty, which
            // is the same test GetParams uses before it adds @branch_no, @item_clsno or @item_no.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                condition_branchNo = "  AND t_ms_sheet_master.branch_no LIKE @branch_no";
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                condition_item_clsno = "  AND t_bd_item_info.item_clsno LIKE  @item_clsno";
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                condition_item_no = "  AND t_bd_item_info.item_no LIKE  @item_no";
            }

            // Both cases clear the prefix, so the operator's LIKE pattern becomes '%' and matches
            // every branch.
            if (currentOperId == "1001")
            {
                currentBranchNo = "";
            }
            if (currentBranchNo.StartsWith("0000"))
            {
                currentBranchNo = "";
            }
            // The prefix is spliced into a quoted literal rather than passed as a parameter, so
            // single quotes are doubled; prefix "01" becomes '01%'.
            string strSql = string.Format(sql, condition_branchNo, currentBranchNo.Replace("'", "''") + "%", condition_item_clsno, condition_item_no);
            return strSql;
        }

        protected override string GetSumSqlString()
        {
            // These columns are the aliases from GetSqlString's select list, except that
            // msale_money is totalled under the name sale_money.
            return @"SUM(real_qty) AS real_qty,SUM(mrin_money) AS mrin_money,SUM(tax_money) AS tax_money,
                     SUM(msale_money) AS sale_money,SUM(NoTax_money) AS NoTax_money ";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            #region 参数设置

            // dtEdate holds the begin bound and dtBdate the end bound. The defaults of 1900 and
            // 9999 leave a side open when its date is missing or null.
            DateTime dtEdate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime dtBdate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDate != null)
                    dtEdate = beginDate.Value;
            }
            paras.Add(new SqlParameter("@beginDate", dtEdate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate != null)
                {
                    DateTime stime = endDate.Value;
                    DateTime now = System.DateTime.Now;
                    // DateTime.Compare also counts the time of day. An end date at or after
                    // today's midnight uses the supplied time as the end bound when there is one.
                    if (DateTime.Compare(stime, now.Date) >= 0 && time != null)
                    {
                        dtBdate = time.Value;
                    }
                    else
                    {
                        // In every other case the bound is moved to 23:59:59 on the end date, so
                        // BETWEEN takes in the whole last day.
                        dtBdate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paras.Add(new SqlParameter("@endDate", dtBdate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns the value into a prefix match, so "01" matches every
                // branch number that starts with 01.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            #endregion
            return paras;

        }
        protected override string GetDefaultSort()
        {
            // Sorts by the grouping key, which is the one column every row of the report has.
            return "item_clsno";
        }

    }
}
