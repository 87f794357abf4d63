/*
 * Builds the SQL and parameters for a report that totals approved 'ME' sheet detail lines per item
 * class over a date range. It matches the 'RE' class report except for that type code.
 * GetSqlString fills three format slots with optional branch, item-class and item LIKE clauses.
 * GetParams supplies the date bounds plus one parameter per clause under the same key tests, so
 * the two must be edited together. GetSumSqlString and GetDefaultSort refer to columns of the
 * grouped result.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class LliaoOutRptQueryByClassAppService : Core.BaseReportAppService<LliaoOutRptQueryByClassDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();
 
        /// <summary>
        /// Builds the query text only; the operator, branch, trade-type and area arguments are not
        /// consulted.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlStr = "";
            StringBuilder sb = new StringBuilder();
            // Joins item info, detail and master rows. Each item class gets totals of quantity,
            // valid_price value, sale_price value, backed-out tax and the value net of tax. Tax is
            // treated as included in valid_price: with tax 0.17 and a line worth 117, tax_money is
            // 117*0.17/1.17 = 17 and NoTax_money is 100. item_clsname uses TOP 1, so duplicate
            // class rows still give one name.
            sb.Append(
                        @"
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
                    AND ( t_ms_sheet_master.trans_no = 'ME' )
                    AND ( t_ms_sheet_master.approve_flag = '1' )
                    AND ( t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                      AND     @endDate )
                     {0}
                    {1}
                    {2}
            GROUP BY t_bd_item_info.item_clsno  ");
            sqlStr = sb.ToString();
            string branchStr = "";
            string itemclsno = "";
            string itemno = "";


            // Each optional clause uses the same presence-and-nonblank test as GetParams, which
            // guarantees that its @parameter exists.
            if (conditions.ContainsKey("branch_no")
               && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                branchStr = "  AND t_ms_sheet_master.branch_no LIKE @branch_no";
            }
            if (conditions.ContainsKey("item_clsno")
              && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                itemclsno =
                    "  AND t_bd_item_info.item_clsno LIKE  @item_clsno";
            }
            if (conditions.ContainsKey("item_no")
             && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                itemno =
                    "  AND t_bd_item_info.item_no LIKE  @item_no";
            }
            // Slots that stay empty simply drop out of the WHERE clause.
            string result = string.Format(sqlStr, branchStr, itemclsno,itemno);
            return result;
        }

        /// <summary>
        /// 获取统计SqlString
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals across classes; msale_money is summed under the name sale_money.
            return @"SUM(real_qty) AS real_qty,SUM(mrin_money) AS mrin_money,SUM(tax_money) AS tax_money,
                     SUM(msale_money) AS sale_money,SUM(NoTax_money) AS NoTax_money ";
        }

        /// <summary>
        /// 获取查询条件
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramsList = new List<SqlParameter>();
            // Wide defaults keep BETWEEN valid when a bound is missing or blank.
            DateTime minTime = new DateTime(1900, 1, 1, 0, 0, 0), maxTime = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                if (date != null)
                    minTime = date.Value;
            }
            paramsList.Add(new SqlParameter("@beginDate", minTime));

            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();

                if (date != null)
                {
                    DateTime tempDate = date.Value;
                    DateTime now = DateTime.Now;
                    // The full end value is compared against today's midnight, so an end date of
                    // today or later switches to the supplied time when one is given. Otherwise
                    // 23:59:59 is added, and a midnight date then covers its whole day.
                    if (DateTime.Compare(tempDate, now.Date) >= 0 && time != null)
                    {
                        maxTime = time.Value;
                    }
                    else
                    {
                        tempDate = date.Value;
                        tempDate = tempDate.AddHours(23);
                        tempDate = tempDate.AddMinutes(59);
                        maxTime = tempDate.AddSeconds(59);
                    }
                }
            }
            paramsList.Add(new SqlParameter("@endDate", maxTime));

            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % gives a prefix match, e.g. "01" becomes "01%".
                paramsList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno")
              && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The class number is prefix-matched too, so code "10" matches 10, 1001 and so on.
                paramsList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no")
             && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            return paramsList;
        }

        /// <summary>
        /// Sorts by item class number, the grouping key.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }
    }
}
