/*
 * Builds a per-item summary of approved sheets whose trans_no is 'RE', limited to a date range and
 * optionally narrowed by branch, item class and item number prefixes. GetSqlString produces the
 * grouped SELECT with up to three optional filter clauses. GetParams binds the date bounds and the
 * values those clauses refer to. GetSumSqlString gives totals over the result's aliased columns,
 * and GetDefaultSort names the ordering column. GetSqlString and GetParams test the same condition
 * keys in the same way, so each added clause gets its parameter bound and no extra filter
 * parameter is sent.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// Column aliases in the query match property names of LliaoBackRptQueryByItemDTO, such as
    /// real_qty, mrin_money, tax_money and item_clsname.
    /// </summary>
    public class LliaoBackRptQueryByItemAppService : BaseReportAppService<LliaoBackRptQueryByItemDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();

        /// <summary>
        /// Returns the SQL text with its three filter slots filled. Each slot is either empty or a
        /// constant AND clause using a named LIKE parameter, so condition values reach the database
        /// only as parameters and never as SQL text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            StringBuilder sbSql = new StringBuilder();
            // Joins item, sheet detail and sheet master, keeping master rows with approve_flag '1'
            // and trans_no 'RE' whose oper_date lies between the bound dates. Rows group per item
            // and also per tax and sale_price, so an item sold at two prices yields two rows.
            // tax_money takes the tax inside a tax-inclusive amount: price 11.3, quantity 10 and
            // tax 0.13 give 113 × 0.13 / 1.13 = 13. sale_money multiplies summed quantity by
            // sale_price, which is allowed because sale_price is a grouping column.
            sbSql.Append(@"
                        SELECT  RTRIM(t_bd_item_info.item_no) AS item_no ,
                    RTRIM(t_bd_item_info.item_subno) AS item_subno ,
                    t_bd_item_info.item_name ,
                    t_bd_item_info.item_clsno ,
                    SUM(t_ms_sheet_detail.real_qty) AS real_qty ,
                    SUM(t_ms_sheet_detail.valid_price * t_ms_sheet_detail.real_qty) AS mrin_money ,
                    t_ms_sheet_detail.tax ,
                    t_ms_sheet_detail.sale_price ,
                    t_bd_item_info.scheme_price ,
                    SUM(t_ms_sheet_detail.valid_price * t_ms_sheet_detail.real_qty
                        * t_ms_sheet_detail.tax / ( 1 + t_ms_sheet_detail.tax )) AS tax_money ,
                    item_clsname = ( SELECT TOP 1
                                            item_clsname
                                     FROM   t_bd_item_cls
                                     WHERE  item_clsno = t_bd_item_info.item_clsno
                                   ),
                    SUM(t_ms_sheet_detail.real_qty) * t_ms_sheet_detail.sale_price as sale_money
            FROM    t_bd_item_info ,
                    t_ms_sheet_detail ,
                    t_ms_sheet_master
            WHERE   ( t_bd_item_info.item_no = t_ms_sheet_detail.item_no )
                    AND ( t_ms_sheet_detail.sheet_no = t_ms_sheet_master.sheet_no )
                    AND ( ( t_ms_sheet_master.approve_flag = '1' )
                          AND ( t_ms_sheet_master.trans_no = 'RE' )
                        )
                    AND ( t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                      AND    @endDate )
                     {0}
                    {1}
                    {2}
            GROUP BY t_bd_item_info.item_no ,
                    t_bd_item_info.item_subno ,
                    t_bd_item_info.item_name ,
                    t_bd_item_info.item_clsno ,
                    t_ms_sheet_detail.tax ,
                    t_ms_sheet_detail.sale_price ,
                    t_bd_item_info.scheme_price ");

            sql = sbSql.ToString();
            string branchCondition = "";
            string clsCondition = "";
            string itemCondition = "";
            //部门条件
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Added only for a non-blank branch_no; GetParams binds @branch_no with a trailing
                // %, making this a prefix match on the master's branch.
                branchCondition = "  AND t_ms_sheet_master.branch_no LIKE @branch_no";
            }
            //分类条件
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                clsCondition = "  AND t_bd_item_info.item_clsno LIKE  @item_clsno";
            }
            //商品条件
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Item number and class filters follow the same rule: each matches a prefix, and
                // each is added only when its key holds non-blank text.
                itemCondition = "  AND t_bd_item_info.item_no LIKE  @item_no";
            }
            // Fills {0}, {1} and {2} in order with the branch, class and item clauses; the
            // template has no other braces, so any literal brace added to it must be doubled.
            string result = string.Format(sql, branchCondition, clsCondition, itemCondition);
            return result;
        }

        /// <summary>
        /// Totals are written against the aliases real_qty, mrin_money, tax_money and sale_money
        /// from GetSqlString's select list, so renaming one of those aliases requires the same
        /// change here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(mrin_money) AS mrin_money,SUM(tax_money) AS tax_money,
                     SUM(sale_money) AS sale_money ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // These fixed bounds apply when a date condition is absent or blank, leaving that side
            // of the range effectively open.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            // A non-blank beginDate is used as given, so a date with no time part starts at
            // midnight and includes that whole day.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? query_date = conditions["beginDate"].ToObject<DateTime?>();
                if (query_date != null)
                    beginDate = query_date.Value;
            }
            paramList.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? query_date = conditions["endDate"].ToObject<DateTime?>();
                if (query_date != null)
                {
                    DateTime oper_date = (DateTime)query_date;
                    // When the end day is today or later and a time was passed in, that time
                    // becomes the upper bound instead of a future end of day.
                    if (DateTime.Compare(oper_date, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;//获取服务器当前时间
                    }
                    else
                    {
                        // Otherwise the bound is 23:59:59 on the given day, so an end day D covers
                        // sheets dated up to D 23:59:59; a future day also lands here when time is
                        // null.
                        endDate = ((DateTime)query_date).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paramList.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Each filter value is trimmed and given a trailing % for prefix matching: a
                // branch_no of " 01 " binds "01%", which matches 01, 0101 and 012.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            return paramList;
        }

        /// <summary>
        /// item_no here is the alias of the trimmed item number in the select list.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }
    }
}
