/*
 * Totals quantity, purchase value, tax and sale value per item across approved 'MB' sheets in a
 * date range. The caller's branch prefix restricts the sheets, and optional branch, item class and
 * item prefixes narrow them further. GetSqlString fills four placeholders in a grouped query, and
 * GetParams supplies the dates and the filter patterns under the same key tests. GetSumSqlString
 * totals the aggregated columns by alias, and item_no is the default sort.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core; 
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Lantelin
{
    //***********************************************************
    ///<summary>门店商品分类月报表---MBRptQueryByItemAppService</summary>
    ///<date>2018-04-22 14:45:10</date>
    //***********************************************************
    public class MBRptQueryByItemAppService :
        BaseReportAppService<MBRptQueryByItemDTO>
    {
        #region 成员变量
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();
        #endregion

        #region 方法
        /// <summary>获取sql</summary>
        /// <param name="conditions">查询条件，Key:条件名，Value:条件值</param>
        /// <returns>sql</returns>                
        /// <date>2018/4/22</date>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,string currentOperId,string currentBranchNo,string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            string sql = "";
            // In the query below, tax_money takes the tax share of a tax-inclusive amount: price
            // 11.3, quantity 1 and tax 0.13 give 11.3 × 0.13 / 1.13 = 1.3. sale_money multiplies
            // the summed quantity by sale_price, which is allowed only because sale_price is a
            // GROUP BY column.
            StringBuilder sb = new StringBuilder();
            // Rows are grouped by item plus tax, sale_price and scheme_price, so an item sold at
            // two sale prices or two tax rates comes out as two rows. Only sheets with
            // approve_flag '1' are counted, and there is no approval slot. Slots: {1} branch
            // prefix literal, {0} branch filter, {2} item class, {3} item.
            sb.Append(@"                                      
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
                          AND ( t_ms_sheet_master.trans_no = 'MB' )
                        )
                    AND ( t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                      AND    @endDate )
                    AND ( t_ms_sheet_master.branch_no LIKE '{1}'  {0} )
                    {2}
                    {3}
            GROUP BY t_bd_item_info.item_no ,
                    t_bd_item_info.item_subno ,
                    t_bd_item_info.item_name ,
                    t_bd_item_info.item_clsno ,
                    t_ms_sheet_detail.tax ,
                    t_ms_sheet_detail.sale_price ,
                    t_bd_item_info.scheme_price ");
            // The template still holds its slots here; it is complete only after string.Format
            // below.
            sql = sb.ToString();

            //*****限制查询条件            
            string branch_noCondition = "";
            string item_clsnoCondition = "";
            string item_noCondition = "";
         
            
          
            // The test must match GetParams exactly, so @branch_no is sent whenever this fragment
            // is used.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Sits beside the prefix literal in the same parentheses, so both branch tests
                // must hold.
                branch_noCondition = "  AND t_ms_sheet_master.branch_no LIKE @branch_no";
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Item class filtering applies before grouping, so it removes whole items rather
                // than adjusting totals.
                item_clsnoCondition = "  AND t_bd_item_info.item_clsno LIKE  @item_clsno";
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Item number is a prefix match, so one input can cover several items and several
                // result rows.
                item_noCondition = "  AND t_bd_item_info.item_no LIKE  @item_no";
            }
            //******最后非参数查询部分

            if (currentOperId == "1001") {
                // Operator id 1001 clears the prefix, making slot {1} the pattern '%' for every
                // branch.
                currentBranchNo = "";
            }

            #region 防止仓库查询总部数据
            // A branch number starting with 0000 also clears the prefix; currentBranchNo must not
            // be null when StartsWith runs.
            if (currentBranchNo.StartsWith("0000")) {
                currentBranchNo = "";
            }
            #endregion

            // Arguments fill {0} to {3} in order. Quotes in the prefix are doubled because it is
            // placed inside a quoted SQL literal, and % makes it match by prefix.
            sql = string.Format(sql, branch_noCondition,  currentBranchNo.Replace("'", "''") + "%",item_clsnoCondition,item_noCondition);

            return sql;
        }

        /// <summary>获取示SUM的SQL字符串</summary>
        /// <returns>示SUM的SQL字符串</returns>
        /// <date>2018/4/22</date>
        protected override string GetSumSqlString()
        {
            // Totals the four aggregated columns by their aliases. tax, sale_price and
            // scheme_price are per-row values and are not summed.
            return "SUM(real_qty) AS real_qty,SUM(mrin_money) AS mrin_money,SUM(tax_money) AS tax_money,\r\n                     SUM(sale_money) AS sale_money ";
        }
        /// <summary>获取查询参数</summary>
        /// <param name="conditions">查询条件，Key:条件名，Value:条件值</param>
        /// <returns>查询参数</returns>                
        /// <date>2018/4/22</date>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // These defaults stand whenever a date is missing, blank or converts to null.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            // Only non-blank input is converted; the parsed value keeps any time of day it has.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                    beginDate = dt.Value;
            }
            // The begin date is always sent because the WHERE clause always uses it.
            parameters.Add(new SqlParameter("@beginDate", beginDate));

            // The end date follows the same rules as in the other report parameter builders.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    DateTime endDay = dt.Value;
                    // Today or a later day, together with a supplied time, ends the range at that
                    // time.
                    if (DateTime.Compare(endDay, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // Rows stamped after this moment are excluded even when the requested day
                        // is in the future.
                        endDate = time.Value;
                    }
                    else
                    {
                        // A past day runs to its last whole second, 23:59:59.
                        endDate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            // @endDate is required by the template on every call.
            parameters.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trimmed branch input plus % gives a prefix pattern, e.g. 01 becomes 01%.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Sent only under the same test that put @item_clsno into the text.
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Sent only under the same test that put @item_no into the text.
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }

        /// <summary>获取默认排序字段</summary>
        /// <returns>排序字段</returns>
        /// <date>2015/1/12</date>
        protected override string GetDefaultSort()
        {
            // item_no is the trimmed alias in the select list and a GROUP BY column, so it is
            // present on every row.
            return "item_no";
        }
        #endregion


    }
}
