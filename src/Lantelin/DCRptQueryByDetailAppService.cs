/*
 * Builds the SQL and bound values for a line-level report over stock-check sheets whose trans_no
 * is 'DC'. It joins each sheet's master and detail rows with item and branch info. The base report
 * service takes the query from GetSqlString, the bound values from GetParams, the totals clause
 * from GetSumSqlString and the ordering from GetDefaultSort. GetParams always adds every @ name
 * the query uses, so the query text never changes with the filters. Blank filters fall back to a
 * match-anything pattern or a wide date range instead of removing the clause.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class DCRptQueryByDetailAppService : BaseReportAppService<DCRptQueryByDetailDTO>
    {
        /// <summary>
        /// The query text is fixed, and the conditions reach the database only as parameters built
        /// in GetParams. None of the filter values is joined into the SQL text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string resultSql = "";
            StringBuilder sql = new StringBuilder();
            // check_qty is the detail's real_qty and stock_qty is its recheck_qty. sheet_amt is
            // real_qty times in_price, balance_qty is real_qty minus recheck_qty, and pricemoney
            // is that difference times in_price. For example, real_qty 12, recheck_qty 10 and
            // in_price 3 give sheet_amt 36, balance_qty 2 and pricemoney 6. The joins are inner
            // joins written in WHERE, so a detail line whose item or branch row is missing drops
            // out. Every row carries a constant rownum of 1 inside the derived tables t and tb.
            sql.Append(@"
                   select * from (select 1 rownum,t.*  from( SELECT
                                 	t_im_check_master.sheet_no,
                                 	t_im_check_master.approve_flag,
                                 	t_im_check_master.branch_no,
                                 	t_bd_branch_info.branch_name as branch_name,
                                 	t_im_check_detail.item_no,
                                 	t_bd_item_info.item_subno as item_subno,
                                 	t_bd_item_info.item_name as item_name,
                                 	t_im_check_detail.real_qty as check_qty,
                                    t_im_check_detail.recheck_qty as stock_qty,
                                 	t_im_check_detail.in_price,
                                    t_im_check_detail.real_qty * t_im_check_detail.in_price as sheet_amt,
                                 	t_bd_item_info.item_clsno,
                                 	t_im_check_detail.in_price * (t_im_check_detail.real_qty - t_im_check_detail.recheck_qty) as pricemoney,
                                 	t_bd_item_info.unit_no,
                                 	(t_im_check_detail.real_qty - t_im_check_detail.recheck_qty) as balance_qty
                                 FROM t_im_check_master,
                                 	t_im_check_detail,
                                 	t_bd_item_info,
                                 	t_bd_branch_info
                                 WHERE  ( t_im_check_master.sheet_no = t_im_check_detail.sheet_no ) and
                                 	    (t_im_check_master.trans_no = 'DC') and
                                 	( t_im_check_detail.item_no = t_bd_item_info.item_no ) and
                                 	( t_im_check_master.branch_no = t_bd_branch_info.branch_no ) and
                                      ( t_im_check_master.oper_date between @beginDate and @endDate ) and
                                      ( t_im_check_master.sheet_no like @sheetNo ) and
                                      --( t_im_check_master.branch_no like '{0}' )   and
                                      ( t_im_check_master.branch_no like @stockNo ) and
                                      t_im_check_detail.item_no like @item_no and
                                      t_bd_item_info.item_clsno like @item_clsno) t) tb

                    ");
            resultSql = sql.ToString();
            // string.Format runs over the whole SQL text, so any literal brace added to the query
            // must be doubled or the call throws a FormatException.
            resultSql = string.Format(resultSql, currentBranchNo + "%");
            return resultSql;
        }
        /// <summary>
        /// Each SUM is aliased back to the column it totals, using the aliases of the inner select.
        /// The balance_qty and pricemoney totals are sums of the per-row differences.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(stock_qty) AS stock_qty,SUM(check_qty) AS check_qty,SUM(sheet_amt) AS sheet_amt ,SUM(balance_qty) AS balance_qty,SUM(pricemoney) AS pricemoney ";
        }

        /// <summary>
        /// Always returns six parameters: two dates and four LIKE patterns. This matches the fixed
        /// query, which references all six.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();

            // These are the far-past and far-future defaults used when a date is missing, blank or
            // converts to null. With them, BETWEEN keeps every row on that side.
            DateTime minParam = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime maxParam = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginTemp = conditions["beginDate"].ToObject<DateTime?>();
                if (beginTemp != null)
                    minParam = beginTemp.Value;
            }
            result.Add(new SqlParameter("@beginDate", minParam));


            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endTemp = conditions["endDate"].ToObject<DateTime?>();
                if (endTemp != null)
                {
                    var endDate = endTemp.Value;

                    var currentDate = DateTime.Now;

                    // currentDate.Date drops the time of day, so any end date of today or later
                    // counts here. If the caller also passes time, that moment becomes the upper
                    // bound and later rows are excluded. Otherwise the end date is moved to the
                    // last second of its day: an end date at 00:00:00 becomes 23:59:59 on the same
                    // day, so BETWEEN covers the whole day.
                    if (DateTime.Compare(endDate, currentDate.Date) >= 0 && time != null)
                    {
                        maxParam = time.Value;
                    }
                    else
                    {
                        currentDate = endTemp.Value;
                        currentDate = currentDate.AddHours(23);
                        currentDate = currentDate.AddMinutes(59);
                        maxParam = currentDate.AddSeconds(59);
                    }
                }
            }
            result.Add(new SqlParameter("@endDate", maxParam));
            // Each text filter is trimmed and given a trailing % so it matches as a prefix; " AB "
            // becomes "AB%". A missing or blank filter binds "%", which matches any non-null
            // value, so the clause stays in the query without narrowing it.
            if (conditions.ContainsKey("sheetNo") && !string.IsNullOrEmpty(conditions["sheetNo"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sheetNo", conditions["sheetNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                result.Add(new SqlParameter("@sheetNo", "%"));
            }
            // stockNo filters on the sheet master's branch_no.
            if (conditions.ContainsKey("stockNo") && !string.IsNullOrEmpty(conditions["stockNo"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@stockNo", conditions["stockNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                result.Add(new SqlParameter("@stockNo", "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                result.Add(new SqlParameter("@item_no", "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                result.Add(new SqlParameter("@item_clsno", "%"));
            }
            
            return result;
        }

        ISysSettingService sysSetSrv = new SysSettingService();
        IOperGrantService operGntSrv = new OperGrantService();

        /// <summary>
        /// Names the sort column, sheet_no, which is one of the columns the query returns.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sheet_no";
        }

    }

}
