/*
 * Builds the by-item report of approved combined-item sheets. GetSqlString returns fixed T-SQL
 * with placeholders for the date range, branch, item class and item. GetParams fills those
 * placeholders from the request conditions, matched by name, so the two methods must keep the same
 * parameter names. GetSumSqlString gives totals over the query's column aliases, and
 * GetDefaultSort names the alias to order by. Every text filter is a prefix LIKE, and a missing or
 * blank condition becomes "%", which matches any non-null value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MCRptQueryByItemAppService : BaseReportAppService<MCRptQueryByItemDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();

        /// <summary>
        /// The SQL text never changes; all filtering enters through SqlParameters. Item info is
        /// joined on item_no = comb_item_no, so the item columns describe the combined item each
        /// sheet produces. Rows are grouped per combined item, sheet and tax rate, so each group
        /// has one master row, and SUM(DISTINCT com_item_qty) counts that sheet's quantity once
        /// instead of once per detail line. tax_money takes the tax out of an amount that already
        /// includes it: price 10, qty 2 and tax 0.13 give 20 × 0.13 / 1.13 ≈ 2.30.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.Append(@"                                      
                        SELECT  RTRIM(t_bd_item_info.item_no) AS item_no ,
                    t_bd_item_info.item_subno ,
                    t_bd_item_info.item_name ,
                    RTRIM(t_bd_item_info.item_clsno) AS item_clsno ,
                    SUM(t_ms_sheet_detail.real_qty) AS real_qty ,
                    SUM(t_ms_sheet_detail.valid_price * t_ms_sheet_detail.real_qty) AS mrin_money ,
                    t_ms_sheet_detail.tax ,
                    SUM(t_ms_sheet_detail.valid_price * t_ms_sheet_detail.real_qty
                        * t_ms_sheet_detail.tax / ( 1 + t_ms_sheet_detail.tax )) AS tax_money ,
                    item_clsname = ( SELECT TOP 1
                                            item_clsname
                                     FROM   t_bd_item_cls
                                     WHERE  item_clsno = t_bd_item_info.item_clsno
                                   ) ,
                    SUM(DISTINCT t_ms_sheet_master.com_item_qty) AS com_item_qty ,
                    RTRIM(t_ms_sheet_master.comb_item_no) AS comb_item_no ,
                    comb_item_name = ( SELECT   item_name
                                       FROM     t_bd_item_info
                                       WHERE    item_no = t_ms_sheet_master.comb_item_no
                                     )
            FROM    t_bd_item_info ,
                    t_ms_sheet_detail ,
                    t_ms_sheet_master
            WHERE   ( t_bd_item_info.item_no = t_ms_sheet_master.comb_item_no )
                    AND ( t_ms_sheet_detail.sheet_no = t_ms_sheet_master.sheet_no )
                    AND ( ( t_ms_sheet_master.approve_flag = '1' )
                          AND ( t_ms_sheet_master.trans_no IN ( 'MC', 'MS' ) )
                        )
                     AND ( t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                      AND     @endDate )
                    AND (t_ms_sheet_master.branch_no LIKE @branch_no )
                    --AND t_ms_sheet_master.branch_no LIKE '002%'
                    AND t_bd_item_info.item_clsno LIKE @item_clsno
                    AND t_ms_sheet_master.comb_item_no LIKE @item_no
            GROUP BY t_ms_sheet_master.comb_item_no ,t_ms_sheet_master.sheet_no,
                    t_bd_item_info.item_no ,
                    t_bd_item_info.item_subno ,
                    t_bd_item_info.item_name ,
                    t_bd_item_info.item_clsno ,
                    t_ms_sheet_detail.tax ");
            sql = sqlBuilder.ToString();
            return sql;
        }

        /// <summary>
        /// These aggregates reuse the aliases from GetSqlString's select list, so renaming an alias
        /// there means changing it here too.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(com_item_qty) AS com_item_qty, SUM(real_qty) AS real_qty,SUM(mrin_money) AS mrin_money,SUM(tax_money) AS tax_money";
        }

        /// <summary>
        /// Adds one parameter for every placeholder in the query on every path, so no name is left
        /// unbound. Dates fall back to fixed outer bounds. Text filters are trimmed and given a
        /// trailing "%" for prefix matching, e.g. branch_no " 01 " becomes "01%".
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            // A whitespace-only value counts as absent. Only a non-blank value is converted to a
            // date.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var d = conditions["beginDate"].ToObject<DateTime?>();
                if (d.HasValue)
                    beginDate = d.Value;
            }
            parms.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var d = conditions["endDate"].ToObject<DateTime?>();
                if (d.HasValue)
                {
                    // If the end day is today or later and the caller passes time, the range stops
                    // at that moment. Otherwise the day is pushed to 23:59:59, because BETWEEN is
                    // inclusive and a bare date would drop everything after midnight. So a past
                    // day D becomes D 23:59:59, and a value that already has a time of day is
                    // moved forward by the same amount.
                    if (DateTime.Compare(d.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = d.Value;
                        endDate = endDate.AddHours(23);
                        endDate = endDate.AddMinutes(59);
                        endDate = endDate.AddSeconds(59);
                    }
                }
            }
            parms.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {

                parms.Add(new SqlParameter("@branch_no", "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {

                parms.Add(new SqlParameter("@item_clsno", "%"));
            }
            // The query compares this against comb_item_no, so the prefix selects combined items.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {

                parms.Add(new SqlParameter("@item_no", "%"));
            }
            return parms;
        }

        /// <summary>
        /// Must name a column alias of the query; on these rows item_no holds the combined item
        /// code.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

    }
}
