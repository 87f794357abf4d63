/*
 * Builds the item-class summary for sheets whose trans_no is 'MK' and whose approve_flag is '1',
 * summing quantity, tax-inclusive amount, tax portion, amount without tax and sale amount per item
 * class within a date range. GetSqlString returns the SELECT text with optional LIKE filters for
 * branch, item class and item, plus a branch-prefix restriction for the operator. GetParams builds
 * the matching SqlParameter list using the same condition tests, so each filter clause naming
 * @branch_no, @item_clsno or @item_no appears exactly when its parameter is added. GetSumSqlString
 * and GetDefaultSort supply the totals expression and the sort column.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MKRptQueryByClassAppService : BaseReportAppService<MKRptQueryByClassDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string _select = "";
            StringBuilder sbFormat = new StringBuilder();
            // tax_money takes the tax share out of a tax-inclusive amount: price 11.30, quantity
            // 10 and tax 0.13 give 113 × 0.13 / 1.13 = 13, and NoTax_money is 113 − 13 = 100. {0}
            // receives the branch filter, {1} the operator's branch prefix as a quoted literal,
            // {2} the class filter and {3} the item filter.
            sbFormat.Append(@"                                      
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
                    AND ( t_ms_sheet_master.trans_no = 'MK' )
                    AND ( t_ms_sheet_master.approve_flag = '1' )
                    AND ( t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                      AND     @endDate )
                    AND ( t_ms_sheet_master.branch_no LIKE '{1}'  {0} )
                    {2}
                    {3}
            GROUP BY t_bd_item_info.item_clsno  ");

            _select = sbFormat.ToString();

            string branch = "";
            string item_class = "";
            string item = "";

            // A clause is added only when the key exists and its trimmed value is non-blank.
            // GetParams uses the same test before adding the parameter the clause names, so
            // changing one test alone leaves a clause and its parameter out of step.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                branch = "  AND t_ms_sheet_master.branch_no LIKE @branch_no";
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                item_class = "  AND t_bd_item_info.item_clsno LIKE  @item_clsno";
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                item = "  AND t_bd_item_info.item_no LIKE  @item_no";
            }
            // Operator 1001 has its branch cleared, so the prefix below becomes '%' and matches
            // every branch. For other operators, branch "01" gives LIKE '01%', which also matches
            // longer numbers that start with 01.
            if (currentOperId == "1001")
            {
                currentBranchNo = "";
            }
            // The branch prefix is inlined as a literal, not a parameter, so single quotes are
            // doubled (O'B becomes O''B); a null branch becomes an empty prefix.
            string sql = string.Format(_select, branch, (currentBranchNo ?? "").Replace("'", "''") + "%", item_class, item);

            return sql;
        }

        /// <summary>
        /// These totals refer to the grouped query's column aliases. msale_money is summed under
        /// the name sale_money, while the other totals keep their names.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(mrin_money) AS mrin_money,SUM(tax_money) AS tax_money,
                     SUM(msale_money) AS sale_money,SUM(NoTax_money) AS NoTax_money ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lstSqlParam = new List<SqlParameter>();

            // Extreme default bounds leave a missing or blank date open on that side of the
            // BETWEEN.
            DateTime BeginDate = new System.DateTime(1900, 1, 1, 0, 0, 0);
            DateTime EndDate = new System.DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                if (date.HasValue)
                    BeginDate = date.Value;
            }
            lstSqlParam.Add(new SqlParameter("@beginDate", BeginDate));


            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                if (date.HasValue)
                {
                    DateTime end = date.Value;
                    DateTime now = DateTime.Now;
                    // If the end date is today or later (compared with local midnight) and a time
                    // is supplied, that time becomes the upper bound. Otherwise 23:59:59 is added,
                    // so a past date D covers everything up to D 23:59:59.
                    if (System.DateTime.Compare(end, now.Date) >= 0 && time.HasValue)
                    {
                        EndDate = time.Value;
                    }
                    else
                    {
                        EndDate = (DateTime)date;
                        EndDate = EndDate.AddHours(23.0);
                        EndDate = EndDate.AddMinutes(59.0);
                        EndDate = EndDate.AddSeconds(59.0);
                    }
                }
            }

            lstSqlParam.Add(new SqlParameter("@endDate", EndDate));


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes each filter a prefix match: branch "01" becomes "01%",
                // which matches both 01 and 0101.
                lstSqlParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lstSqlParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                lstSqlParam.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

           

            return lstSqlParam;
        }

        /// <summary>
        /// Rows are ordered by class number unless another sort is requested.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }
    }
}
